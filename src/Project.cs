/*
 * Turns the access rules in a security descriptor into PermissionsItem records. Each rule's SID is
 * resolved to principal details, and principals that match the project's excluded SID glob
 * patterns are dropped. PermissionsCollector compiles those patterns lazily, once per instance,
 * and reuses them both for direct rules and for filtering inherited lists. Cancellation is checked
 * for each rule, and per-rule failures are logged instead of thrown, so a partial list can be
 * returned. DictionaryPoolPolicy lets an object pool reuse dictionaries after clearing them.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;

public sealed class PermissionsCollector
{
    private readonly ScanOperation _Session;
    private readonly PermissionsStore _Store;
    private readonly IdentityResolutionService _IdentityResolutionService;
    private readonly GroupMembershipService _GroupMembershipService;
    private List<GlobPattern>? _ExcludedPrincipalSidMatchers;
    private bool _ExcludedPrincipalSidMatchersResolved;

    public PermissionsCollector(
        ScanOperation session,
        PermissionsStore project,
        IdentityResolutionService identityResolutionService,
        GroupMembershipService groupMembershipService)
    {
        _Session = session ?? throw new ArgumentNullException(nameof(session));
        _Store = project ?? throw new ArgumentNullException(nameof(project));
        _IdentityResolutionService = identityResolutionService ?? throw new ArgumentNullException(nameof(identityResolutionService));
        _GroupMembershipService = groupMembershipService ?? throw new ArgumentNullException(nameof(groupMembershipService));
    }

    /// <summary>
    /// Processes the access rules in the security descriptor of an object and returns a
    /// PermissionsItem for each rule whose principal is not excluded.
    /// </summary>
    public List<PermissionsItem> CollectPermissions(string fullPath, CommonObjectSecurity security, bool addToCacheIrrespective,
        out bool allPermissionsExcluded)
    {
        // The list of excluded ACEs is discarded, so callers only learn whether some rule was
        // excluded.
        return CollectPermissions(fullPath, security, addToCacheIrrespective, out allPermissionsExcluded, out _);
    }

    /// <summary>
    /// Processes object permissions and, when requested, captures direct ACEs whose principal was suppressed
    /// by the per-principal SID exclusion set. Those captured entries are returned in <paramref name="excludedDirectAceSummaries"/>.
    /// </summary>
    public List<PermissionsItem> CollectPermissions(string fullPath, CommonObjectSecurity security, bool addToCacheIrrespective,
        out bool allPermissionsExcluded, out List<AccessRuleEntry>? excludedDirectAceSummaries)
    {
        // Explicit and inherited rules are both included, and identities are requested as
        // SecurityIdentifier, which the SID cast further down relies on.
        var accessRules = security.GetAccessRules(true, true, typeof(SecurityIdentifier));
        allPermissionsExcluded = false;
        excludedDirectAceSummaries = null;

        if (accessRules.Count == 0)
        {
            // An empty ACL gives a new empty list, with allPermissionsExcluded left false and no
            // excluded-ACE list.
            return [];
        }

        var permissions = new List<PermissionsItem>(accessRules.Count);

        var computerName = PathHelper.GetComputerFromPath(fullPath);

        // Principal exclusions are resolved once per collector and applied only when requested.
        var excludedMatchers = addToCacheIrrespective ? ResolveExcludedPrincipalSidMatchers() : null;

        for (var index = 0; index < accessRules.Count; index++)
        {
            // Cancellation ends the loop and returns the items gathered so far, not an empty list.
            if (_Session.GetCancellationToken().IsCancellationRequested)
            {
                break;
            }

            try
            {
                // A rule that is not a FileSystemAccessRule throws InvalidCastException here; the
                // catch below logs it and the loop moves on to the next rule.
                var rule = (FileSystemAccessRule)accessRules[index];
                if (rule is null)
                {
                    continue;
                }

                // The pool returns the SecurityIdentifier together with its string form, and both
                // the exclusion check and the principal lookup below use them.
                var (sid, sidString, wellKnownHit) = SecurityIdentifierPool.GetOrAddWithKey((SecurityIdentifier)rule.IdentityReference);
                // A SID that is not valid (SecurityIdentifierPool.IsValid) is logged and skipped, so
                // it adds no report entry.
                if (!wellKnownHit)
                {
                    LogSidParseFailure(new ArgumentException(ErrorStrings.IndeterminateResultForSid + sidString),
                        nameof(CollectPermissions), fullPath);
                    continue;
                }

                // excludedMatchers is non-null only when addToCacheIrrespective is true, so
                // otherwise no rule is excluded here. The flag is set on the first match and never
                // reset, even when other rules are kept.
                if (excludedMatchers is not null && MatchesAnyPrincipalSidMatcher(sidString, excludedMatchers))
                {
                    allPermissionsExcluded = true;
                    // Only ACEs that FromAccessRule turns into an entry are captured. The list is
                    // created on the first one, so it stays null when there are none.
                    if (AccessRuleEntry.FromAccessRule(sid, rule) is { } excludedAce)
                    {
                        excludedDirectAceSummaries ??= [];
                        excludedDirectAceSummaries.Add(excludedAce);
                    }
                    continue;
                }
                else
                {
                    // Principal details are resolved against the computer name taken from the
                    // path, using the injected identity and group services.
                    var principalInfo = WindowsSecurity.GetPrincipalInfoFromPooledSid(sid, sidString, computerName);
                    var principal = ResolvePrincipalDetails(principalInfo, fullPath, computerName);
                    var permissionsItem = new PermissionsItem(principal, rule);
                    permissions.Add(permissionsItem);
                }
            }
            catch (Exception caught) when (caught is not OutOfMemoryException)
            {
                // OutOfMemoryException propagates; any other failure for this rule, including a
                // resolution error, is logged with the method name and the loop continues.
                LogSidParseFailure(caught, nameof(CollectPermissions), fullPath);
            }
        }

        return permissions;
    }

    /// <summary>
    /// Filters out any <see cref="PermissionsItem"/> records whose SID matches one of the
    /// project's excluded principal SID patterns.
    /// </summary>
    public List<PermissionsItem> ExcludePrincipals(List<PermissionsItem> permissions)
    {
        var matchers = ResolveExcludedPrincipalSidMatchers();
        // This uses the same cached matchers as CollectPermissions; when the project has no
        // exclusions, the input list is returned unchanged.
        return matchers is null ? permissions : ExcludePrincipals(permissions, matchers);
    }

    /// <summary>
    /// Filters once for folders already stored as inherited from the parent list.
    /// Direct ACEs should use <see cref="CollectPermissions(string, CommonObjectSecurity, bool, out bool)"/>
    /// so exclusions are interpreted as principal exclusions, never share exclusions.
    /// </summary>
    public static List<PermissionsItem> ExcludePrincipals(List<PermissionsItem> permissions, List<GlobPattern> matchers)
    {
        // filtered stays null until the first match and then copies the items before it. For
        // example, with four items where index 2 matches, GetRange copies items 0 and 1, item 2 is
        // skipped, and item 3 is appended. With no match the same list instance comes back.
        List<PermissionsItem>? filtered = null;
        for (var index = 0; index < permissions.Count; index++)
        {
            if (MatchesAnyPrincipalSidMatcher(permissions[index].SidString, matchers))
            {
                filtered ??= permissions.GetRange(0, index);
                continue;
            }

            filtered?.Add(permissions[index]);
        }

        return filtered ?? permissions;
    }

    private List<GlobPattern>? ResolveExcludedPrincipalSidMatchers()
    {
        if (_ExcludedPrincipalSidMatchersResolved)
        {
            return _ExcludedPrincipalSidMatchers;
        }

        // The flag is set before the list is built, so later calls return the stored result even
        // when it is null.
        _ExcludedPrincipalSidMatchersResolved = true;
        if (!_Session.Project.HasPrincipalExclusions)
        {
            _ExcludedPrincipalSidMatchers = null;
            return null;
        }

        var excludedSidPatterns = _Session.Project.ExcludedPrincipalSidPatterns;
        _ExcludedPrincipalSidMatchers = new List<GlobPattern>(excludedSidPatterns.Count);
        for (var index = 0; index < excludedSidPatterns.Count; index++)
        {
            _ExcludedPrincipalSidMatchers.Add(ItemCache.GetItem(excludedSidPatterns[index]));
        }

        return _ExcludedPrincipalSidMatchers;
    }

    private static bool MatchesAnyPrincipalSidMatcher(string sidString, List<GlobPattern> matchers)
    {
        for (var index = 0; index < matchers.Count; index++)
        {
            // Case is ignored, and the first matching pattern ends the search.
            if (matchers[index].IsMatch(sidString, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private SecurityPrincipalDetails ResolvePrincipalDetails(SecurityPrincipalInfo principalInfo, string fullPath, string computerName)
    {
        // The project's group-member and nested-member settings are forwarded, along with whether
        // the scan filter needs group members expanded.
        return PrincipalDataHelper.GetPrincipalDetailsWithDirectorySearcher(_IdentityResolutionService, _GroupMembershipService,
            _Store, principalInfo, fullPath, computerName, _Session.Project.GetGroupMembers, _Session.Project.GetNestedGroupMembers,
            _Session.Project.ScanFilterRequiresGroupMemberExpansion);
    }

    private static void LogSidParseFailure(Exception caught, string methodName, string fullPath)
    {
        // Errors thrown while logging are ignored, so a logging problem cannot stop the remaining
        // rules from being processed.
        LanguageUtils.IgnoreErrors(() =>
            Logger.Instance.AddError(ErrorStrings.SidLookupForFolderFailed + methodName + " - " + caught.GetFullMessage(), fullPath));
    }
}

/// <summary>
/// Object pool policy for dictionaries keyed by <see cref="PresetPrincipalKey"/>.
/// Returned dictionaries are cleared so they can be reused.
/// </summary>
public sealed class DictionaryPoolPolicy : Microsoft.Extensions.ObjectPool.PooledObjectPolicy<Dictionary<PresetPrincipalKey, int>>
{
    public override Dictionary<PresetPrincipalKey, int> Create() => [];

    public override bool Return(Dictionary<PresetPrincipalKey, int> obj)
    {
        // Clearing before returning true lets the pool keep the dictionary without stale counts.
        obj.Clear();
        return true;
    }
}
