/*
 * Decides, one file at a time, whether a file's access rules are worth reporting, and passes any
 * resulting FileAccessNode to the PermissionsStore. Scan first drops files by attribute and by a
 * name or extension exclusion list. It then reads the file's FileSecurity and flags the file in
 * three cases: its rules are protected from inheritance, a checked SID pattern is granted at least
 * its threshold rights, or its items differ from the parent folder's container-scoped items by
 * more than the supplied access rules explain. The first check that needs a node creates it, and
 * later checks add to that same node. The threshold table is built on the first call and kept on
 * the instance. CompleteFile runs in a finally block, so a node built before an exception, and the
 * owner-report entry, are still handed on. StringSetting at the end is a small holder of two
 * strings.
 */
using Corvus.Globbing;
using PermissionsReporter.Model;
using static PermissionsReporter.Core.ActiveDirectory.AdHelper;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Immutable;
using static PermissionsReporter.Core.FileSystem.AccessControl;

/// <summary>
/// Encapsulates the logic for evaluating permissions on project items
/// </summary>
public sealed partial class FilePermissionsScanner(PermissionsStore? dataProcessor, PermissionsCollector? permissionsAnalyzer)
{
    /// <summary>
    /// Both dependencies are required, and field initializers run as part of the primary
    /// constructor, so a null argument throws as soon as the scanner is constructed.
    /// </summary>
    private readonly PermissionsStore store = dataProcessor ?? throw new ArgumentNullException(nameof(dataProcessor));
    private readonly PermissionsCollector collector = permissionsAnalyzer ?? throw new ArgumentNullException(nameof(permissionsAnalyzer));

    // Pre-parsed exclusion patterns — immutable, thread-safe, computed once in constructor
    private readonly ExtensionExclusionFilter exclusionFilter =
        new(PermissionsReporter.Model.Project.Instance.FilePermissionsExcludedExtensions);

    // Cached SID→threshold conditions — computed once on first file, reused for all subsequent files
    private ImmutableDictionary<string, FileSystemRights>? overExposedThresholds;
    /// <summary>
    /// Set before the table is built, so after the first call a null overExposedThresholds means
    /// there are no checked patterns, not that the table has yet to be computed.
    /// </summary>
    private bool thresholdsComputed;

    /// <summary>
    /// Processes the file permissions
    /// </summary>
    [SuppressMessage("Design", "MA0051:Method is too long")]
    public void
        Scan(
            Views.FolderNode folder, 
            string path, 
            PermissionsReporter.Core.FileSystem.FileFinder file, 
            List<PermissionsReporter.Model.PermissionsItem> parentItems, 
            List<AccessRuleEntry> accessRules,
            ref List<PermissionsReporter.Model.PermissionsItem>? inheritedParentItems,
            PermissionsReporter.Model.Project project)
    {
        // Declared outside the try so the finally block can pass on whatever was gathered; each
        // stays null when an early return or an exception comes before it is assigned.
        FileSecurity? security = null;
        FileAccessNode? node = null;
        SecurityIdentifier? owner = null;

        try
        {
            // A true result means a system, hidden or temporary filter excluded the file. The
            // return still runs CompleteFile with all nulls, which does nothing unless the file
            // owner report is enabled.
            if (is_file_processable(file, project))
                return;

            // The toggle comes from the project passed in, but the patterns come from
            // Project.Instance and were parsed once, when this scanner was constructed.
            if (project.FilePermissionsExcludeByExtension && IsExcludedFile(file.FileName, file.Ext))
                return;
            
            // The entry limit is read from the PermissionsStore singleton rather than from the
            // injected store field.
            if (project.EnableFilePermissionsReport && !PermissionsStore.GetInstance().IsEntryLimitReached())
            {
                // The security descriptor is read once and shared by every check below and by
                // CompleteFile.
                security = GetAccessControlCore<FileSecurity>(path, false);
                // At this point a node exists only for a file whose rules do not inherit, and only
                // when that report is on; the later checks extend this node instead of creating a
                // second one.
                node = CreateNonInheritingNode(folder, file, security, project);

                // When none of the three exception reports is enabled, the file's items are never
                // collected and owner stays null.
                if (project.FilePermissionsIncludeLessThanParent || 
                    project.FilePermissionsIncludeGreaterThanParent || 
                    project.FilePermissionsIncludeOverExposed)
                {
                    // This is the only place owner is set. Without this call, CompleteFile
                    // resolves the principal with a null owner.
                    node = CollectFileExceptions(folder, path, file, parentItems, accessRules, ref inheritedParentItems, security, project, node, out owner);
                }
            }
        }
        finally
        {
            // Runs on early returns and exceptions alike, so whatever node was built before the
            // exit is still stored.
            CompleteFile(node, path, file, owner, security, project);
        }
    }

    /// <summary>
    /// When false, this file should be processed
    /// </summary>
    private static bool is_file_processable(
        PermissionsReporter.Core.FileSystem.FileFinder file, PermissionsReporter.Model.Project project)
    {
        // The filters are tested in order and the first match excludes the file. A file that is
        // none of system, hidden or temporary, or whose filters are all off, returns false and is
        // scanned.
        if (project.FilePermissionsExcludeSystemFiles && file.IsSystem)
            return true;

        if (project.FilePermissionsExcludeHiddenFiles && file.IsHidden)
            return true;

        if (project.FilePermissionsExcludeTemporaryFiles && file.IsTemporary)
            return true;

        return false;
    }

    /// <summary>
    /// Process non inheriting permissions
    /// </summary>
    private static FileAccessNode? CreateNonInheritingNode(
        Views.FolderNode folder, PermissionsReporter.Core.FileSystem.FileFinder file,
        FileSecurity security, PermissionsReporter.Model.Project project)
    {
        // AreAccessRulesProtected is true when the DACL blocks inheritance from the parent, so the
        // node is marked IsInherited false.
        if (project.FilePermissionsIncludeNonInheriting && security.AreAccessRulesProtected)
        {
            return new(folder, file.FileName, file.LastMod)
            {
                IsInherited = false
            };
        }

        return null;
    }

    /// <summary>
    /// Gets this file's permissions information to determine if it is a load permission exception
    /// <br/>- This method converts file attributes to PermissionsItems
    /// <br/>- And compares PermissionItems to Parent ItemList
    /// </summary>
    [SuppressMessage("Design", "RCS1175:Unused 'this' parameter.", Justification = "<Pending>")]
    private FileAccessNode? CollectFileExceptions(
        Views.FolderNode folder, string path, PermissionsReporter.Core.FileSystem.FileFinder file,
        List<PermissionsReporter.Model.PermissionsItem> parentItems, List<AccessRuleEntry> accessRules, ref List<PermissionsReporter.Model.PermissionsItem>? inheritedParentItems, 
        FileSecurity security, PermissionsReporter.Model.Project project, FileAccessNode? node, out SecurityIdentifier? owner)
    {
        // The items are collected once and used by both the over-exposure check and the parent
        // comparison. The discarded out flag plays no part here.
        List<PermissionsReporter.Model.PermissionsItem> fileItems = collector.CollectPermissions(
                                            path, security, false, out bool _);

        // Over-exposure runs first, so its node, if it makes one, is the node the parent
        // comparison extends.
        if (project.FilePermissionsIncludeOverExposed)
            node = CheckOverExposed(folder, file, security, fileItems, project, node);

        if (project.FilePermissionsIncludeLessThanParent || 
            project.FilePermissionsIncludeGreaterThanParent)
        {
            // The owner is needed to resolve CREATOR OWNER entries in IsMatchingItem. It also
            // flows back through the out parameter to Scan and then to CompleteFile.
            owner = (SecurityIdentifier?)security.GetOwner(typeof(SecurityIdentifier));
            SecurityIdentifier? folderOwner = folder.OwnerPrincipal?.Sid;

            // The caller's list is filled on the first file that reaches here and reused by later
            // files given the same reference. Example: parent items A, where HasContainerScope is
            // true, and B, where it is false, give [A] for every such file.
            if (inheritedParentItems is null)
                inheritedParentItems = parentItems.Where(static item => item.HasContainerScope()).ToList();
            List<PermissionsReporter.Model.PermissionsItem> parentComparisonItems = inheritedParentItems;

            // Only the file side is filtered through ExcludePrincipals; the parent side is
            // compared as collected.
            List<PermissionsReporter.Model.PermissionsItem> comparedItems = collector.ExcludePrincipals(fileItems);

            // The same node reference is threaded through, so a node from an earlier check keeps
            // its data and gains any differences.
            node = CompareWithParent(folder, file, security, parentComparisonItems, 
                        comparedItems, accessRules, 
                        folderOwner, owner, project, node);
        }
        else
            owner = null;

        return node;
    }

    /// <summary>
    /// Returns ImmutableDictionary string, FileSystemRights by userSID
    /// <br/>- If Nothing, there are no thresholds that meet conditions
    /// <br/>- Computed once per scan (cached)
    /// </summary>
    private ImmutableDictionary<string, FileSystemRights>? GetOverExposedThresholds(PermissionsReporter.Model.Project project)
    {
        // Later calls return the cached result, including a cached null, without reading the
        // project again.
        if (thresholdsComputed)
            return overExposedThresholds;

        thresholdsComputed = true;

        // Keys are SID glob patterns, each mapped to the rights a matching account must hold to
        // count as over-exposed. Of two checked toggles with the same SidString, the first is
        // kept.
        ImmutableDictionary<string, FileSystemRights> thresholds = project.FilePermissionsOverExposedSids
                                        .Where(static toggle => toggle.Checked)
                                        .DistinctBy(static toggle => toggle.SidString)
                                        .ToImmutableDictionary(
                                            static toggle => toggle.SidString,
                                            static toggle => toggle.Threshold);

        // An empty table is stored as null so CheckOverExposed can skip all work with a single
        // null test.
        overExposedThresholds = thresholds.IsEmpty ? null : thresholds;
        return overExposedThresholds;
    }

    /// <summary>
    /// Determine if this file is overexposed
    /// <br/>-Does a Permissions Item grant at least the rights threshold of a matching account SID?
    /// </summary>
    private FileAccessNode? CheckOverExposed(
        Views.FolderNode folder, PermissionsReporter.Core.FileSystem.FileFinder file, FileSecurity security,
        List<PermissionsReporter.Model.PermissionsItem> fileItems, PermissionsReporter.Model.Project project, FileAccessNode? node)
    {
        ImmutableDictionary<string, FileSystemRights>? thresholds = GetOverExposedThresholds(project);

        if (thresholds is null)
            return node;

        // With tracking on, every matching item and pattern pair is recorded; with it off, the
        // first match is enough to flag the file.
        bool trackDiffs = project.FilePermissionsTrackDiffs;

        List<PermissionsReporter.Model.FileOverExposedEntry>? entries = trackDiffs
            ? new List<PermissionsReporter.Model.FileOverExposedEntry>()
            : null;

        for (int index = 0; index < fileItems.Count; index++)
        {
            PermissionsReporter.Model.PermissionsItem item = fileItems[index];

            // Only explicit allow entries can make a file over-exposed. Inherited items are
            // skipped, and so are entries whose nullable Allow is false or null.
            if (item.IsInherited)
                continue;

            if (!item.Allow.GetValueOrDefault())
                continue;

            string sid = item.SidString;

            // Each pattern is a glob over the SID string. For example, S-1-5-* would match any SID
            // that starts with S-1-5-.
            foreach ((string sidPattern, FileSystemRights threshold) in thresholds)
            {
                if (!Glob.Match(sidPattern, sid, StringComparison.Ordinal))
                    continue;

                // Every bit of the threshold must be granted. Example: a threshold of Read|Write
                // against an item holding only Read gives Read, which is not equal to the
                // threshold, so there is no match; FullControl contains both sets of bits and
                // matches.
                if ((item.GetRights() & threshold) != threshold)
                    continue;

                if (node is null)
                {
                    // The node is created lazily. IsInherited records whether the file still
                    // inherits, which is the opposite of CreateNonInheritingNode's case.
                    node = new(folder, file.FileName, file.LastMod)
                    {
                        IsInherited = !security.AreAccessRulesProtected
                    };
                }

                if (trackDiffs)
                {
                    // One entry is added per item and matching pattern, so one item can give
                    // several entries.
                    entries!.Add(new PermissionsReporter.Model.FileOverExposedEntry(item, threshold));
                }
                else
                {
                    node.IsOverExposed = true;
                    // Leaves the pattern loop; the check below then leaves the item loop, because
                    // one hit settles the flag.
                    break;
                }
            }

            if (!trackDiffs && node?.IsOverExposed == true)
                break;
        }

        // Entries are only added after a node exists, so a non-empty list guarantees node is not
        // null.
        if (entries?.Count > 0)
            node!.AddOverExposedEntries(entries);

        return node;
    }

    /// <summary>
    /// Determine if this file has more or less permissions than parent item
    /// </summary>
    [SuppressMessage("Design", "RCS1175:Unused 'this' parameter.", Justification = "<Pending>")]
    private static FileAccessNode? CompareWithParent(
    Views.FolderNode folder, PermissionsReporter.Core.FileSystem.FileFinder file,
        FileSecurity security, List<PermissionsReporter.Model.PermissionsItem> parentItems,
        List<PermissionsReporter.Model.PermissionsItem> fileItems, List<AccessRuleEntry> accessRules, 
        SecurityIdentifier? folderOwner, SecurityIdentifier? fileOwner,
        PermissionsReporter.Model.Project project, FileAccessNode? node)
    {
        // Without a file owner, no comparison is made and the node is returned unchanged.
        if (fileOwner is null)
            return node;

        // When the folder has no known owner, the file owner stands in, so CREATOR OWNER entries
        // on both sides resolve to the same SID.
        SecurityIdentifier parentOwner = folderOwner ?? fileOwner;

        bool trackDiffs = project.FilePermissionsTrackDiffs;

        // Both lists are allocated only when something is added, and IsValueCreated then tells
        // whether any difference was found. These are locals, so no thread-safety mode is needed.
        Lazy<List<Views.PermissionDifference>> differences = new(LazyThreadSafetyMode.None);

        Lazy<List<PermissionsReporter.Model.PermissionsItem>> unmatched = new(LazyThreadSafetyMode.None);

        // Less than parent means some parent item has no match among the file's items. The parent
        // items are the ones iterated, with the owners passed in parent-then-file order.
        if (project.FilePermissionsIncludeLessThanParent &&
            !AllItemsMatchParent(parentItems, fileItems, trackDiffs, unmatched, parentOwner, fileOwner))
        {
            node ??= new(folder, file.FileName, file.LastMod)
            {
                IsInherited = !security.AreAccessRulesProtected
            };

            // The unmatched parent items are the permissions the file lacks, so each is recorded
            // as PermissionsLessThanParent.
            if (trackDiffs && unmatched.IsValueCreated)
                differences.Value.AddRange(
                            unmatched.Value.Select(
                                static item => new Views.PermissionDifference(
                                            Views.PermissionDifference.InclusionDifferenceReason.PermissionsLessThanParent,
                                            item)));
        }

        // Cleared so the second check starts with an empty list while reusing the same allocation.
        if (unmatched.IsValueCreated)
            unmatched.Value.Clear();

        // Greater than parent is the mirror check: every file item must match a parent item or be
        // absorbed by an access rule, and the owners are swapped to follow the lists.
        if (project.FilePermissionsIncludeGreaterThanParent &&
                        !AllItemsMatchParentOrRules(fileItems, 
                            parentItems, 
                            accessRules, 
                            trackDiffs, unmatched, 
                            fileOwner, parentOwner))
        {
            node ??= new(folder, file.FileName, file.LastMod)
            {
                IsInherited = !security.AreAccessRulesProtected
            };

            if (trackDiffs && unmatched.IsValueCreated)
                differences.Value.AddRange(
                            unmatched.Value.Select(
                                static item => new Views.PermissionDifference(
                                            Views.PermissionDifference.InclusionDifferenceReason.PermissionsMoreThanParent,
                                            item)));
        }

        // Differences are attached only when at least one was found, which also means a node was
        // created.
        if (node is not null
            && differences.IsValueCreated)
            node.AddFilePermissionDiffs(differences.Value);

        // The result may be a new node, the node passed in with differences added, or null when
        // nothing differed and no node came in.
        return node;
    }

    /// <summary>
    /// Cleanup and completion for Scan
    /// </summary>
    private void CompleteFile(FileAccessNode? node, string path,
                    PermissionsReporter.Core.FileSystem.FileFinder file, SecurityIdentifier? owner,
                    FileSecurity? security, PermissionsReporter.Model.Project project)
    {
        // With no node and no owner report there is nothing to store, so the principal lookup is
        // skipped.
        if (node is null
            && !project.EnableFileOwnerReport)
            return;

        PermissionsReporter.Core.Model.SecurityPrincipalInfo? principal = GetSecurityPrincipalInfo(path, owner, security);

        if (node is not null)
        {
            // When no principal could be resolved, the node keeps whatever Principal it already
            // had.
            if (principal is not null)
                node.Principal = principal;

            store.AddPrincipalEntry(node);
        }

        // The owner report is tallied by account name, extension and file size, whether or not the
        // file produced a node.
        if (principal is not null && project.EnableFileOwnerReport)
            store.TrackFileType2(principal.AccountName, file.Ext, file.FileSize);
    }

    /// <summary>
    /// Returns True when the given file name or extension matches any configured exclusion pattern.
    /// <br/>-Each token may contain glob characters: * ? [ ]
    /// </summary>
    public bool IsExcludedFile(string? fileName, string? extension)
    {
        // Patterns are checked in this order: wildcards against the file name, then exact
        // extensions, then exact names, all ignoring case. Example: Thumbs.db excludes a file
        // named thumbs.db.
        if (exclusionFilter.IsEmpty)
            return false;

        for (int index = 0; index < exclusionFilter.GetWildcardPatterns().Length; index++)
        {
            // An empty or null file name skips every wildcard test instead of being matched
            // against a pattern.
            if (!string.IsNullOrEmpty(fileName) && Glob.Match(exclusionFilter.GetWildcardPatterns()[index], fileName, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        if (!string.IsNullOrEmpty(extension))
        {
            for (int index = 0; index < exclusionFilter.GetExtensionPatterns().Length; index++)
            {
                if (extension.Equals(exclusionFilter.GetExtensionPatterns()[index], StringComparison.OrdinalIgnoreCase))
                    return true;
            }
        }

        if (!string.IsNullOrEmpty(fileName))
        {
            for (int index = 0; index < exclusionFilter.GetNamePatterns().Length; index++)
            {
                if (fileName.Equals(exclusionFilter.GetNamePatterns()[index], StringComparison.OrdinalIgnoreCase))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns True when every item of the first list has a matching item in the second list
    /// </summary>
    public static bool AllItemsMatchParent(List<PermissionsReporter.Model.PermissionsItem> items, List<PermissionsReporter.Model.PermissionsItem> candidates,
        bool collectUnmatched, Lazy<List<PermissionsReporter.Model.PermissionsItem>> unmatched, SecurityIdentifier itemsOwner, SecurityIdentifier candidatesOwner)
    {
        // The comparison toggles are read from Project.Instance, not from a parameter. The
        // candidates are searched linearly for every item.
        PermissionsReporter.Model.Project project = PermissionsReporter.Model.Project.Instance;

        bool compareAllowDeny = project.FilePermissionsCompareAllowDeny;
        bool compareInherited = project.FilePermissionsCompareInherited;
        bool compareRights = project.FilePermissionsCompareRights;
        bool allMatch = true;
        int candidateCount = candidates.Count;

        for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
        {
            PermissionsReporter.Model.PermissionsItem item = items[itemIndex];
            bool found = false;

            for (int candidateIndex = 0; candidateIndex < candidateCount; candidateIndex++)
            {
                if (!IsMatchingItem(item, candidates[candidateIndex], itemsOwner, candidatesOwner, compareAllowDeny, compareInherited, compareRights))
                    continue;

                found = true;
                break;
            }

            // The loop goes on after a miss, so with collectUnmatched set every unmatched item is
            // gathered, not only the first.
            if (!found)
            {
                if (collectUnmatched)
                    unmatched.Value.Add(item);

                allMatch = false;
            }
        }

        return allMatch;
    }

    /// <summary>
    /// Returns True when every item of the first list has a matching item in the second list,
    /// or is accounted for by the given access rules
    /// </summary>
    [SuppressMessage("Maintainability", "MA0051:Method is too long")]
    public static bool AllItemsMatchParentOrRules(List<PermissionsReporter.Model.PermissionsItem> items, List<PermissionsReporter.Model.PermissionsItem> candidates,
                                    IReadOnlyList<AccessRuleEntry> accessRules, bool collectUnmatched,
                                    Lazy<List<PermissionsReporter.Model.PermissionsItem>> unmatched, SecurityIdentifier itemsOwner,
                                    SecurityIdentifier candidatesOwner)
    {
        // With no rules, this is the plain list comparison and the caller's unmatched list is
        // filled directly.
        if (accessRules is null || accessRules.Count <= 0)
            return AllItemsMatchParent(items, candidates, collectUnmatched, unmatched, itemsOwner, candidatesOwner);

        // Unmatched items are always gathered here, whatever collectUnmatched says, because the
        // rules need that list to work on.
        Lazy<List<PermissionsReporter.Model.PermissionsItem>> remaining = new(LazyThreadSafetyMode.None);

        // If every item matched a candidate, the rules are never consulted.
        if (AllItemsMatchParent(items, candidates, true, remaining, itemsOwner, candidatesOwner))
            return true;

        List<PermissionsReporter.Model.PermissionsItem> remainingItems = remaining.Value;

        // Removes in place the items that the rules account for; whatever is left is what really
        // exceeds the parent.
        RemoveMatchedByRules(remainingItems, accessRules, itemsOwner);

        if (remainingItems.Count == 0)
            return true;

        if (collectUnmatched)
        {
            unmatched.Value.AddRange(remainingItems);
        }

        return false;
    }

    private static void RemoveMatchedByRules(List<PermissionsReporter.Model.PermissionsItem> items, IReadOnlyList<AccessRuleEntry> accessRules, SecurityIdentifier ownerSid)
    {
        PermissionsReporter.Model.Project project = PermissionsReporter.Model.Project.Instance;
        bool compareAllowDeny = project.FilePermissionsCompareAllowDeny;
        bool compareRights = project.FilePermissionsCompareRights;

        // Pass 0 applies rules whose GetIncluded is true and pass 1 applies the rest. Each rule
        // removes at most one item, and both loops stop once the list is empty.
        for (int pass = 0; pass < 2 && items.Count > 0; pass++)
        {
            bool included = pass == 0;

            for (int ruleIndex = 0; ruleIndex < accessRules.Count && items.Count > 0; ruleIndex++)
            {
                AccessRuleEntry rule = accessRules[ruleIndex];

                // A rule whose IsScopeValid is false or null is skipped.
                if (rule.GetIncluded() != included || rule.IsScopeValid() != true)
                    continue;

                int matchIndex = -1;

                for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
                {
                    PermissionsReporter.Model.PermissionsItem item = items[itemIndex];

                    // Only inherited items can be explained by a rule. The rule's principal is
                    // never compared, only Allow and rights where enabled.
                    if (!item.IsInherited)
                        continue;

                    if (compareAllowDeny && item.Allow != rule.Allow)
                        continue;

                    if (compareRights && item.GetRights() != rule.GetRights())
                        continue;

                    // The first eligible item is remembered as the fallback match.
                    if (matchIndex < 0)
                    {
                        matchIndex = itemIndex;
                    }

                    // In the included pass, an item held by the owner is preferred. Example: items
                    // X and Y both allow Read and Y belongs to the owner, so an included Read rule
                    // removes Y and leaves X.
                    if (included && item.GetPrincipal().Sid.Equals(ownerSid))
                    {
                        matchIndex = itemIndex;
                        break;
                    }
                }

                if (matchIndex >= 0)
                    items.RemoveAt(matchIndex);
            }
        }
    }

    /// <summary>
    /// Comparison Functions:
    ///      Core comparison function that determines if two PermissionsItems match based on provided criteria.
    ///      AdHelper.IsCreatorOwner comparisons
    /// </summary>
    public static bool IsMatchingItem(
            PermissionsReporter.Model.PermissionsItem item, PermissionsReporter.Model.PermissionsItem other,
            SecurityIdentifier itemOwner, SecurityIdentifier otherOwner,
            bool compareAllowDeny, bool compareInherited, bool compareRights)
    {
        // Allow or deny, inheritance and rights are each compared only when their toggle is set,
        // but the SIDs are always compared.
        if (compareAllowDeny && item.Allow != other.Allow)
            return false;

        if (compareInherited && item.IsInherited != other.IsInherited)
            return false;

        if (compareRights && item.GetRights() != other.GetRights())
            return false;

        SecurityIdentifier itemSid = item.GetPrincipal().Sid;
        SecurityIdentifier otherSid = other.GetPrincipal().Sid;

        // A CREATOR OWNER entry stands for its own side's owner. Example: a parent CREATOR OWNER
        // entry with parent owner S1 matches a file entry granted directly to S1.
        SecurityIdentifier resolvedItemSid = IsCreatorOwner(itemSid) ? itemOwner : itemSid;
        SecurityIdentifier resolvedOtherSid = IsCreatorOwner(otherSid) ? otherOwner : otherSid;

        return resolvedItemSid.Equals(resolvedOtherSid);
    }

    /// <summary>
    /// Splits the configured exclusion list into wildcard, extension and name patterns
    /// </summary>
    private sealed class ExtensionExclusionFilter
    {
        /// <summary>
        /// The configured tokens are split into three groups that IsExcludedFile checks in turn.
        /// </summary>
        private readonly string[] wildcardPatterns;
        private readonly string[] extensionPatterns;
        private readonly string[] namePatterns;
        private readonly bool isEmpty;

        public ExtensionExclusionFilter(string? patterns)
        {
            if (string.IsNullOrWhiteSpace(patterns))
            {
                wildcardPatterns = Array.Empty<string>();
                extensionPatterns = Array.Empty<string>();
                namePatterns = Array.Empty<string>();
                isEmpty = true;
                return;
            }

            // Tokens are comma-separated, trimmed, and dropped when empty. Example: "*.bak, .tmp,
            // Thumbs.db" gives wildcard *.bak, extension .tmp and name Thumbs.db.
            string[] tokens = patterns.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            List<string> wildcards = new();
            List<string> extensions = new();
            List<string> names = new();

            for (int index = 0; index < tokens.Length; index++)
            {
                string token = tokens[index];

                // The glob test comes first, so a token such as .t?p is treated as a wildcard even
                // though it starts with a dot.
                if (token.IndexOfAny(new[] { '*', '?', '[' }) >= 0)
                    wildcards.Add(token);
                else if (token.StartsWith('.') || token.StartsWith('~'))
                    extensions.Add(token);
                else
                    names.Add(token);
            }

            wildcardPatterns = wildcards.ToArray();
            extensionPatterns = extensions.ToArray();
            namePatterns = names.ToArray();
            // A list that is not blank can still be empty once empty tokens are dropped; " , " is
            // an example.
            isEmpty = GetWildcardPatterns().Length == 0 && GetExtensionPatterns().Length == 0 && GetNamePatterns().Length == 0;
        }

        public string[] GetWildcardPatterns() => wildcardPatterns;

        public string[] GetExtensionPatterns() => extensionPatterns;

        public string[] GetNamePatterns() => namePatterns;

        public bool IsEmpty => isEmpty;
    }
}

/// <summary>
/// Holds two independent strings, one read and written through GetText and SetText and the other
/// through the Value property. Both start as empty strings, and nothing ties one to the other.
/// </summary>
public sealed class StringSetting
{
    private string text = string.Empty;
    private string settingValue = string.Empty;

    public StringSetting()
    {
    }

    public string GetText() => text;

    public void SetText(string newText)
        => text = newText;

    public string Value
    {
        get => settingValue;
        set => settingValue = value;
    }
}
