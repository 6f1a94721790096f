/*
 * Expands a security group into a flat list of member details for a permissions report, descending
 * into nested groups when asked. ExpandGroupMembers starts a walk in CollectGroupMembers, which
 * gets each group's members through GetGroupMembersMemoized and turns every member into a
 * SecurityPrincipalDetails entry. Members come from a per-instance cache, filled by LDAP queries
 * for domain groups or WinNT enumeration for machine groups. The cache is shared by every
 * expansion on the same instance and is safe for concurrent callers. Lookup and processing
 * failures are mostly logged and skipped rather than thrown, and AdQueryTelemetry counters are
 * bumped with Interlocked at each directory round trip.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.DirectoryServices;
using System.Security.Principal;
using PermissionsReporter.Core.Diagnostics;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;

namespace PermissionsReporter.Core.ActiveDirectory;

public class GroupMembershipService
{
    /// <summary>
    /// Checked before each group and each member, so a long expansion stops at the next check once
    /// cancellation is requested.
    /// </summary>
    private readonly CancellationToken _cancellationToken;
    /// <summary>
    /// When true, domain group lookups also add the principals whose primary group is the queried
    /// group; these are not listed in the group's member attribute.
    /// </summary>
    private readonly bool _expandPrimaryGroupMembers;
    /// <summary>
    /// Holds SID strings in the SecurityIdentifier.Value form; matched against sid.Value, so
    /// entries in any other form never match.
    /// </summary>
    private readonly HashSet<string>? _excludedGroupSids;
    /// <summary>
    /// Produces the members of one group. It runs at most once per cache key, inside the Lazy
    /// stored in _memberCache.
    /// </summary>
    private readonly Func<PrincipalData, List<PrincipalData>> _memberSource;
    /// <summary>
    /// Shared by every expansion on this instance and never cleared. Each entry is the member list
    /// of one group, keyed by SID plus, for machine groups, the upper-cased computer name.
    /// </summary>
    private readonly ConcurrentDictionary<GroupCacheKey, Lazy<List<PrincipalData>>> _memberCache = new();

    /// <summary>
    /// Uses the default member source, which routes domain groups to LDAP and all other groups to
    /// WinNT enumeration.
    /// </summary>
    public GroupMembershipService(bool expandPrimaryGroupMembers,
                                  HashSet<string>? excludedGroupSids = null,
                                  CancellationToken cancellationToken = default)
        : this(expandPrimaryGroupMembers, excludedGroupSids, cancellationToken, null)
    {
    }

    /// <summary>
    /// Lets code in the same assembly supply its own member source; passing null selects the same
    /// default as the public constructor.
    /// </summary>
    internal GroupMembershipService(bool expandPrimaryGroupMembers,
                                    HashSet<string>? excludedGroupSids,
                                    CancellationToken cancellationToken,
                                    Func<PrincipalData, List<PrincipalData>>? memberSource)
    {
        _cancellationToken = cancellationToken;
        _expandPrimaryGroupMembers = expandPrimaryGroupMembers;
        _excludedGroupSids = excludedGroupSids;
        // The default lambda calls instance methods, so _expandPrimaryGroupMembers and
        // _cancellationToken are read when a domain group is actually fetched, not when the
        // service is built.
        _memberSource = memberSource ?? (g => g.IsDomain ? GetDomainGroupMembers(g) : GetMachineGroupMembers(g));
    }

    /// <summary>
    /// Returns the same list instance to every caller for a given key. Callers must treat it as
    /// read-only, because changes would leak into later expansions.
    /// </summary>
    internal IReadOnlyList<PrincipalData> GetGroupMembersMemoized(PrincipalData group)
    {
        // Domain groups are keyed by SID alone. Machine groups also carry the upper-cased computer
        // name, so one local SID on two computers is cached twice, while "pc1" and "PC1" share an
        // entry. A missing computer name becomes an empty string.
        var key = new GroupCacheKey(group.Sid,
                                    group.IsDomain ? null : (group.ComputerName?.ToUpperInvariant() ?? string.Empty));

        // GetOrAdd may build more than one Lazy when threads race, but only the stored one is ever
        // read. ExecutionAndPublication then makes the member source run once per key, with
        // concurrent callers waiting on that one run. An exception escaping the source is cached
        // by the Lazy and rethrown for that key on every later call.
        var lazy = _memberCache.GetOrAdd(key, _ => new Lazy<List<PrincipalData>>(
            () => _memberSource(group),
            LazyThreadSafetyMode.ExecutionAndPublication));

        // Counts a hit only when the list already exists; a caller that waits on an in-flight
        // fetch is not counted.
        if (lazy.IsValueCreated)
        {
            Interlocked.Increment(ref AdQueryTelemetry.GroupMemberCacheHits);
        }

        return lazy.Value;
    }

    /// <summary>
    /// A fresh evaluatedGroups dictionary per call means cycle detection covers one expansion only,
    /// while fetched member lists still come from the shared cache.
    /// </summary>
    public List<SecurityPrincipalDetails> ExpandGroupMembers(PrincipalData groupPrincipal, string filePath, string computer, bool getNested)
    {
        var resolvedPrincipals = new List<SecurityPrincipalDetails>();

        // Only the starting group is checked here; excluded groups met deeper in the walk are
        // filtered by ShouldExpandNestedGroup.
        if (IsExcluded(groupPrincipal.Sid))
        {
            return resolvedPrincipals;
        }

        // Disposing the scope at the end of the method ends the GroupExpansion timing, so nested
        // recursion is included in one measurement.
        using var groupExpansionScope = ScanTiming.Measure(TimingBucket.GroupExpansion);
        var evaluatedGroups = new Dictionary<SecurityIdentifier, PrincipalData>();

        // The starting group has no parent and its members are direct, so isNestedMember is false.
        // Every recursive call passes true.
        CollectGroupMembers(groupPrincipal, null, resolvedPrincipals, filePath, computer, getNested, evaluatedGroups, false);

        return resolvedPrincipals;
    }

    private bool IsExcluded(SecurityIdentifier sid)
    {
        return _excludedGroupSids != null && _excludedGroupSids.Contains(sid.Value);
    }

    /// <summary>
    /// Recursively processes group members, handling nested groups and preventing circular references.
    /// </summary>
    /// <param name="currentGroup">The group whose members are being collected.</param>
    /// <param name="parentGroup">The parent group that contains <paramref name="currentGroup"/>, used for logging circular references.</param>
    /// <param name="details">The list to which resolved member details are added.</param>
    /// <param name="filePath">The file path context for nested group processing.</param>
    /// <param name="computer">The computer context for nested group processing.</param>
    /// <param name="getNested">Whether to expand nested groups recursively.</param>
    /// <param name="evaluatedGroups">Dictionary tracking already-evaluated groups to prevent circular references.</param>
    /// <param name="isNestedMember">
    /// True when <paramref name="currentGroup"/> was discovered via nested-group recursion.
    /// </param>
    private void CollectGroupMembers(PrincipalData currentGroup, PrincipalData? parentGroup, List<SecurityPrincipalDetails> details, string? filePath, string? computer, bool getNested, Dictionary<SecurityIdentifier, PrincipalData> evaluatedGroups, bool isNestedMember)
    {
        _cancellationToken.ThrowIfCancellationRequested();

        // The group is recorded before its members are read and is never removed afterwards. The
        // dictionary therefore acts as a visited set for the whole expansion, not just the current
        // path. A group reachable along two branches is expanded once; later sightings still add
        // the group itself as a member.
        if (!evaluatedGroups.TryAdd(currentGroup.Sid, currentGroup))
        {
            // The starting group has no parent, so no circularity message can be built for it.
            if (parentGroup != null)
            {
                LogCircularReference(currentGroup, parentGroup, evaluatedGroups, computer, filePath);
            }
            return;
        }

        // Worked out once per group and used as the parent label on every member row below it. It
        // prefers the resolved account name and falls back to the group's own Name.
        var parentDescription = BuildFillerDescription(currentGroup, computer);

        try
        {
            // Gets the members of the current group. Any exception thrown while fetching them
            // lands in the outer catch, which logs it and leaves the group with no rows.
            var groupMembers = GetGroupMembersMemoized(currentGroup);

            foreach (var member in groupMembers)
            {
                _cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // The member's cached PrincipalData is read here, not changed, so later
                    // expansions reusing the cache see the same values.
                    var memberInfo = new SecurityPrincipalInfo
                    {
                        AccountName = member.Name,
                        Sid = member.Sid,
                        // Only machine principals carry a computer; all others leave it empty.
                        Computer = member.IsMachine ? (computer ?? Environment.MachineName) : string.Empty,
                        // Include actual domain name for domain principals, empty string otherwise.
                        // Fall back to the local domain name when DomainName is null.
                        Domain = member.IsDomain
                            ? DomainTranslator.NormalizeDomainName(member.DomainName ?? Environment.UserDomainName)
                            : string.Empty,
                        // Use ToSidType for consistent type determination (handles Computer and ServiceAccount)
                        Type = ToSidType(member)
                    };

                    var memberDetails = new SecurityPrincipalDetails(memberInfo, parentDescription)
                    {
                        IsNestedMember = isNestedMember
                    };

                    // Runs after the constructor, so anything it sets on the details overrides
                    // values derived from memberInfo.
                    PrincipalDataHelper.PopulateSecurityPrincipalDetails(member, memberDetails);

                    // The member row is added before any recursion, so a nested group appears in
                    // the list ahead of its own members.
                    details.Add(memberDetails);

                    // Recursion passes the current group as parent and the same details list and
                    // visited dictionary, so all levels write into one flat result.
                    if (ShouldExpandNestedGroup(member, getNested, evaluatedGroups))
                    {
                        CollectGroupMembers(member, currentGroup, details, filePath, computer, getNested, evaluatedGroups, true);
                    }
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    // A failure on one member, including a failure inside its nested expansion, is
                    // logged and the loop moves on to the next member.
                    LogProcessingError(ex, "Error processing group member", filePath);
                }
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            LogProcessingError(ex, "Error getting group members for SID", filePath);
        }
    }

    /// <summary>
    /// Determines whether <paramref name="member"/> should be recursively expanded as a nested group.
    /// </summary>
    internal bool ShouldExpandNestedGroup(PrincipalData member, bool getNested, IReadOnlyDictionary<SecurityIdentifier, PrincipalData> alreadyEvaluated)
    {
        // Checks run from cheapest to most specific, and any failing check returns false. A group
        // that passes every one is expanded unless its SID is in the exclusion set.
        if (!getNested || !member.IsGroup)
        {
            return false;
        }

        bool isDomainSid = AdHelper.IsDomainSid(member.Sid);
        // SIDs that AdHelper classifies as neither domain nor built-in-domain are never expanded.
        if (!isDomainSid && !AdHelper.IsBuiltInDomainSid(member.Sid))
        {
            return false;
        }

        // Well-known SIDs are only expanded when they are domain SIDs.
        if (WellKnownSidHelper.IsSidWellKnown(member.Sid) && !isDomainSid)
        {
            return false;
        }

        // Stops re-entry into a group already expanded anywhere in this walk.
        if (alreadyEvaluated.ContainsKey(member.Sid))
        {
            return false;
        }

        return !IsExcluded(member.Sid);
    }

    /// <summary>
    /// Returns an empty list on any failure, but members gathered before an exception are still
    /// returned. Because the result is cached, an empty or partial list is reused for that group
    /// until the service is discarded.
    /// </summary>
    private List<PrincipalData> GetDomainGroupMembers(PrincipalData groupPrincipal)
    {
        var members = new List<PrincipalData>();

        // Without a domain name there is nothing to bind to, so the group yields no members.
        if (string.IsNullOrEmpty(groupPrincipal.DomainName))
        {
            return members;
        }

        try
        {
            using var domainEntry = DomainEntryFactory.CreateDomainEntry(groupPrincipal.DomainName);
            using var searcher = DomainEntryFactory.CreateSearcher(domainEntry, 1, false);

            // Matches directory entries by the group's SID, converted into LDAP query form by
            // AdHelper.
            searcher.Filter = $"{LdapFilters.AnyEntry}{AdHelper.ConvertSidToLdapQuery(groupPrincipal.Sid)}{LdapFilters.EntryClassClose}";
            searcher.PropertiesToLoad.Add(AdAttributeNames.DistinguishedName);
            searcher.PropertiesToLoad.Add(AdAttributeNames.PrimaryGroupToken);
            // Requesting member on a large group can return a ranged attribute name instead of
            // member; the loop below checks for that.
            searcher.PropertiesToLoad.Add(AdAttributeNames.Member);
            Interlocked.Increment(ref AdQueryTelemetry.DomainGroupMemberSearches);

            using var results = searcher.FindAll();
            foreach (SearchResult result in results)
            {
                // Runs only for results carrying a primary group token. The token is read as an
                // int and used to find the principals whose primary group this is; they are
                // appended before the regular members, and the two sets are not deduplicated
                // against each other.
                if (_expandPrimaryGroupMembers && result.Properties.Contains(AdAttributeNames.PrimaryGroupToken))
                {
                    var primaryGroupID = (int)result.Properties[AdAttributeNames.PrimaryGroupToken][0];
                    var primaryGroupMembers = GetPrimaryGroupMembers(domainEntry, primaryGroupID, groupPrincipal.DomainName);
                    members.AddRange(primaryGroupMembers);
                }

                string? rangedAttributeName = null;
                // Takes the first returned property whose name starts with the ranged-member
                // prefix, matched case-insensitively. Its presence means the member list was split
                // into windows.
                foreach (string prop in result.Properties.PropertyNames)
                {
                    if (prop.StartsWith(AdAttributeNames.RangedMemberPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        rangedAttributeName = prop;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(rangedAttributeName))
                {
                    // Ranged paging needs the group's DN to bind to the entry; without it no
                    // members are added for this result.
                    if (result.Properties.Contains(AdAttributeNames.DistinguishedName))
                    {
                        string groupDn = result.Properties[AdAttributeNames.DistinguishedName][0].ToString()!;
                        LoadRangedMembersInto(groupDn,
                                              rangedAttributeName,
                                              result.Properties[rangedAttributeName],
                                              groupPrincipal.DomainName,
                                              members);
                    }
                }
                else if (result.Properties.Contains(AdAttributeNames.Member))
                {
                    ResolveMemberValueCollection(result.Properties[AdAttributeNames.Member].Cast<object>(),
                                                 groupPrincipal.DomainName,
                                                 members);
                }
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // The domain name fills the log's file-path slot, since there is no file context at
            // this level.
            LogProcessingError(ex, "Error querying domain group members", groupPrincipal.DomainName ?? string.Empty);
        }

        return members;
    }

    /// <summary>
    /// Resolves a distinct, blank-filtered collection of AD member values: values go through
    /// <see cref="LdapBatchHelper.BatchLoadMembersFromDNs"/>; any value that can't be batch-loaded
    /// (e.g. foreign security principals) is routed through the per-DN direct lookup.
    /// </summary>
    private static void ResolveMemberValueCollection(IEnumerable<object> values,
                                                     string domainName,
                                                     List<PrincipalData> output)
    {
        // Values are turned into strings, empty ones dropped and duplicates removed ignoring case.
        // For example, two values differing only in letter case resolve once.
        var memberDNs = values
            .Select(value => value.ToString())
            .Where(dnValue => !string.IsNullOrEmpty(dnValue))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (memberDNs.Count == 0)
        {
            return;
        }

        // Principals from the batch load are kept as returned. Each DN the batch reports back
        // through the out list is then fetched on its own, and null results are dropped.
        var memberPrincipals = LdapBatchHelper.BatchLoadMembersFromDNs(memberDNs,
                                                                       domainName,
                                                                       out var processedDNs,
                                                                       0);

        // Add all successfully loaded principals from batch operation
        output.AddRange(memberPrincipals);

        // Handle any DNs that couldn't be processed in batch (e.g., foreignSecurityPrincipals)
        for (int i = 0; i < processedDNs.Count; i++)
        {
            var dn = processedDNs[i];
            // Each call binds to the directory twice, so a long list here costs two round trips
            // per DN.
            var directMember = GetDirectMemberFromDN(dn, domainName);
            if (directMember != null)
            {
                output.Add(directMember);
            }
        }
    }

    /// <summary>
    /// Collects every window of a ranged member attribute of the group and resolves the
    /// values into <paramref name="output"/>.
    /// </summary>
    private void LoadRangedMembersInto(string groupDN,
                                        string rangedAttributeName,
                                        IEnumerable initialValues,
                                        string domainName,
                                        List<PrincipalData> output)
    {
        // An empty DN leaves output untouched.
        if (string.IsNullOrEmpty(groupDN))
        {
            return;
        }

        // Declared outside the try, so values collected before a paging failure are still resolved
        // below.
        var valuesToProcess = new List<object>();

        try
        {
            // The DirectoryEntry stays alive until this try block ends, which covers every call
            // the fetcher makes during CollectRangedValues.
            var groupEntryPath = AdHelper.BuildLdapPath(groupDN, null);
            using var groupEntry = new DirectoryEntry(groupEntryPath);

            CollectRangedValues(rangedAttributeName,
                                initialValues,
                                CreateRangeFetcher(groupEntry, AdAttributeNames.Member),
                                null,
                                valuesToProcess,
                                _cancellationToken);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            LogProcessingError(ex, "Error retrieving ranged members for group " + groupDN, string.Empty);
        }

        // Runs even after a logged paging failure, resolving whatever windows had already arrived.
        ResolveMemberValueCollection(valuesToProcess, domainName, output);
    }

    /// <summary>
    /// Fetches the values of the attribute window starting at <c>low</c>; <c>high</c> is null for an
    /// open-ended window. Returns the attribute name echoed by the server and its values, or
    /// <c>(null, null)</c> when nothing was found.
    /// </summary>
    internal delegate (string? attributeName, IEnumerable<object>? values) RangeWindowFetcher(int low, int? high);

    /// <summary>
    /// Appends every value of a ranged attribute to <paramref name="output"/>, requesting the next
    /// window after the end of the previous one until the server returns the final window or the
    /// range stops advancing.
    /// </summary>
    /// <param name="initialAttributeName">Attribute name of the first window, e.g. <c>member;range=0-1499</c>.</param>
    /// <param name="initialValues">Values returned with the first window.</param>
    /// <param name="fetchWindow">Fetches the next window.</param>
    /// <param name="windowSize">Requested window size; <c>null</c> leaves the size to the server.</param>
    /// <param name="output">Receiver for every value observed.</param>
    /// <param name="cancellationToken">Checked before each request.</param>
    internal static void CollectRangedValues(string initialAttributeName,
                                              IEnumerable initialValues,
                                              RangeWindowFetcher fetchWindow,
                                              int? windowSize,
                                              List<object> output,
                                              CancellationToken cancellationToken)
    {
        // The first window's values are kept even when the attribute name can't be parsed later.
        foreach (object value in initialValues)
        {
            output.Add(value);
        }

        // A first window that is already the final one means the whole list came back in one
        // response.
        if (initialAttributeName.EndsWith(AdAttributeNames.RangedMemberSuffix, StringComparison.Ordinal))
        {
            return;
        }

        // An unparseable first name stops paging with only the initial values.
        if (!TryParseRangeEnd(initialAttributeName, out int currentEnd))
        {
            return;
        }

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Each request starts right after the last end index. From member;range=0-1499 the
            // next low is 1500. With windowSize 1000 the high is 2499; with null, zero or a
            // negative size the high is left open and the server picks the size.
            int nextLow = currentEnd + 1;
            int? nextHigh = (windowSize.HasValue && windowSize.Value > 0)
                ? nextLow + windowSize.Value - 1
                : null;
            (string? echoedAttributeName, IEnumerable<object>? values) = fetchWindow(nextLow, nextHigh);

            // The fetcher found no matching attribute, so there is nothing more to read.
            if (echoedAttributeName == null)
            {
                return;
            }

            // A window's values are appended before the stop checks, so values in the final window
            // or in a window that fails to advance are still kept.
            if (values != null)
            {
                foreach (object value in values)
                {
                    output.Add(value);
                }
            }

            // The server marks the last window with the ranged suffix; its values are already
            // added above.
            if (echoedAttributeName.EndsWith(AdAttributeNames.RangedMemberSuffix, StringComparison.Ordinal))
            {
                return;
            }

            // Stops when the echoed end can't be read or does not move past the previous end. This
            // ends the loop even if the server keeps returning the same window.
            if (!TryParseRangeEnd(echoedAttributeName, out int nextEnd)
                || nextEnd <= currentEnd)
            {
                return;
            }

            // The echoed end, not the requested one, drives the next request, since the server may
            // return fewer values than asked.
            currentEnd = nextEnd;
        }
    }

    internal static RangeWindowFetcher CreateRangeFetcher(DirectoryEntry groupEntry, string attributeName)
    {
        // All window names share this base, and the echoed name is matched against it
        // case-insensitively.
        string attributeBase = $"{attributeName}{AdAttributeNames.RangeOption}";

        // The delegate captures groupEntry and binds to it on every call, so it must not be used
        // after the entry is disposed.
        return (low, high) =>
        {
            string attribute = high.HasValue
                ? $"{attributeBase}{low}-{high.Value}"
                : $"{attributeBase}{low}-*";

            Interlocked.Increment(ref AdQueryTelemetry.RangeRetrievalRoundTrips);

            using var searcher = DomainEntryFactory.CreateSearcher(groupEntry,
                                                                   0,
                                                                   false);
            // Base scope reads only the group entry itself; the wildcard filter makes that entry
            // match.
            searcher.SearchScope = SearchScope.Base;
            searcher.Filter = LdapFilters.ObjectClassWildcard;
            searcher.PropertiesToLoad.Add(attribute);

            // Each window is a separate query with its own searcher, disposed when the lambda
            // returns.
            SearchResult? rangeResult = searcher.FindOne();
            if (rangeResult == null)
            {
                return (null, null);
            }

            foreach (string propName in rangeResult.Properties.PropertyNames)
            {
                // The server may echo a different range than requested, for example
                // member;range=1500-2999 for a 1500-* request. Any name with the shared base is
                // returned as is for the caller to parse.
                if (propName.StartsWith(attributeBase, StringComparison.OrdinalIgnoreCase))
                {
                    // The values are copied into a list before the searcher is disposed, so the
                    // caller can enumerate them afterwards.
                    return (propName, rangeResult.Properties[propName].Cast<object>().ToList());
                }
            }

            return (null, null);
        };
    }

    /// <summary>
    /// Reads the end index of the range encoded in a ranged attribute name. Fails for the
    /// open-ended final window.
    /// </summary>
    private static bool TryParseRangeEnd(string attributeName, out int rangeEnd)
    {
        // rangeEnd is zero whenever the method returns false.
        rangeEnd = 0;

        try
        {
            // Attribute options are separated by ';'; a name with no option cannot carry a range.
            string[] parts = attributeName.Split(';');
            if (parts.Length < 2)
            {
                return false;
            }

            string? rangePart = parts.FirstOrDefault(part => part.StartsWith(AdAttributeNames.RangeKey, StringComparison.OrdinalIgnoreCase));
            if (rangePart == null)
            {
                return false;
            }

            // Skips the first six characters of the matched part and splits the rest on '-'. For
            // member;range=0-1499 that leaves 0 and 1499, and the end is 1499.
            string[] bounds = rangePart.Substring(6).Split('-');
            if (bounds.Length != 2)
            {
                return false;
            }

            // The open-ended bound marks the final window, which has no numeric end.
            if (bounds[1] == AdAttributeNames.RangeOpenEnd)
            {
                return false;
            }

            return int.TryParse(bounds[1], out rangeEnd);
        }
        catch
        {
            // Any exception while parsing counts as an unreadable range.
            return false;
        }
    }

    /// <summary>
    /// Loads the principals whose primary group is the group identified by <paramref name="primaryGroupID"/>.
    /// </summary>
    private static List<PrincipalData> GetPrimaryGroupMembers(DirectoryEntry domainEntry, int primaryGroupID, string domainName)
    {
        // Returns an empty list when nothing matches or the search fails.
        var members = new List<PrincipalData>();

        var primaryGroupMemberDNs = new List<string>();

        try
        {
            using var searcher = DomainEntryFactory.CreateSearcher(domainEntry, 1000, false);

            // The filter selects principals whose primary group id equals primaryGroupID.
            searcher.Filter = $"{LdapFilters.HasPrimaryGroupTokenPrefix}{primaryGroupID}{LdapFilters.HasPrimaryGroupTokenSuffix}";
            searcher.PropertiesToLoad.Add(AdAttributeNames.DistinguishedName);
            Interlocked.Increment(ref AdQueryTelemetry.PrimaryGroupSearches);

            // DNs are only collected inside this loop, so an error during the search throws away
            // every DN gathered so far, because resolution happens after the loop.
            using var results = searcher.FindAll();
            foreach (SearchResult result in results)
            {
                if (result.Properties.Contains(AdAttributeNames.DistinguishedName))
                {
                    var memberDN = result.Properties[AdAttributeNames.DistinguishedName][0].ToString();
                    if (!string.IsNullOrEmpty(memberDN))
                    {
                        primaryGroupMemberDNs.Add(memberDN);
                    }
                }
            }

            if (primaryGroupMemberDNs.Count > 0)
            {
                // Uses the same batch-then-direct resolution as ordinary member values, so casing
                // duplicates are removed here as well.
                ResolveMemberValueCollection(primaryGroupMemberDNs, domainName, members);
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            LogProcessingError(ex, "Error querying primary group members", domainName);
        }

        return members;
    }

    /// <summary>
    /// Returns null on any failure, and the caller then drops the DN. Every result is flagged as a
    /// domain principal and never as machine or computer.
    /// </summary>
    private static PrincipalData? GetDirectMemberFromDN(string memberDN, string domainName)
    {
        try
        {
            // Counted once per call, before any bind is attempted.
            Interlocked.Increment(ref AdQueryTelemetry.ForeignSecurityPrincipalLookups);
            using var memberEntry = new DirectoryEntry(AdHelper.BuildLdapPath(memberDN, null));
            // Loads only objectSid into the cache, so the first bind pulls just that attribute.
            memberEntry.RefreshCache(new[] { AdAttributeNames.ObjectSid });

            if (!memberEntry.Properties.Contains(AdAttributeNames.ObjectSid))
            {
                return null;
            }

            // A SID stored in any form other than a byte array is skipped.
            if (memberEntry.Properties[AdAttributeNames.ObjectSid][0] is not byte[] sidBytes)
            {
                return null;
            }

            var sid = SecurityIdentifierPool.GetOrAdd(sidBytes);
            var displayName = sid.ToString();
            // Both names start as the SID string and are replaced only when translation succeeds.
            var account = displayName;
            string? domain = null;

            try
            {
                var accountName = WindowsSecurity.SidToAccountName(sid, null, null);
                if (!string.IsNullOrEmpty(accountName))
                {
                    displayName = accountName;
                    // A translated name with a backslash is split into domain and account. For
                    // OTHERDOM\svc1 the domain is OTHERDOM and the account svc1; a name without a
                    // backslash leaves the domain null and uses the whole name as account.
                    var parts = accountName.Split('\\');
                    if (parts.Length > 1)
                    {
                        domain = parts[0];
                        account = parts[1];
                    }
                    else
                    {
                        account = accountName;
                    }
                }
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Fall back to raw SID string when account translation fails
            }

            bool isGroup = false;
            bool isUser = false;
            bool isManagedServiceAccount = false;
            bool isGroupManagedServiceAccount = false;

            try
            {
                // A second bind, by SID, reads the object class; the first bind's entry was only
                // used for the SID.
                using var sidEntry = new DirectoryEntry($"{LdapPaths.SidBindPrefix}{sid}{LdapPaths.SidBindSuffix}");
                sidEntry.RefreshCache(new[] { AdAttributeNames.ObjectClass });

                // If the object class is missing, every kind flag stays false, and ToSidType later
                // reports the member as Unknown.
                if (sidEntry.Properties.Contains(AdAttributeNames.ObjectClass))
                {
                    var classification = ObjectClassClassifier.Classify(sidEntry.Properties[AdAttributeNames.ObjectClass]);
                    isGroup = classification.IsGroup;
                    isUser = classification.IsUser;
                    isManagedServiceAccount = classification.IsManagedServiceAccount;
                    isGroupManagedServiceAccount = classification.IsGroupManagedServiceAccount;
                }
            }
            catch
            {
                // Treat the member as a user when its object class can't be read
                isUser = true;
            }

            var result = new PrincipalData
            {
                Sid = sid,
                Name = account,
                DisplayName = displayName,
                Description = domain != null
                    ? "Foreign security principal from " + domain
                    : "Foreign security principal",
                IsGroup = isGroup,
                IsUser = isUser,
                IsComputer = false,
                IsManagedServiceAccount = isManagedServiceAccount,
                IsGroupManagedServiceAccount = isGroupManagedServiceAccount,
                IsDomain = true,
                IsMachine = false,
                DomainName = domain ?? domainName
            };

            return result;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Classifies a WinNT member path as belonging to a domain or to a computer.
    /// Returns the domain name for domain members, the computer name for machine members,
    /// and neither when the path isn't a WinNT path.
    /// </summary>
    internal static (string? domainName, string? computerName) ClassifyWinNtMemberPath(string adsPath, string groupComputerName, string localMachineName)
    {
        // Paths that are empty or not WinNT give neither a domain nor a computer, so the member
        // ends up as neither domain nor machine.
        if (string.IsNullOrEmpty(adsPath) || !adsPath.StartsWith(SchemaClassNames.WinNtScheme, StringComparison.OrdinalIgnoreCase))
        {
            return (null, null);
        }

        // Drops the first eight characters and splits the rest on '/'. For HOST/Account there are
        // two segments; for DOMAIN/HOST/Account there are three.
        string[] segments = adsPath.Substring(8).Split('/');
        if (segments.Length < 2)
        {
            return (null, null);
        }

        // With three or more segments the second segment is taken as the computer name, so the
        // member counts as a machine member.
        if (segments.Length >= 3)
        {
            return (null, segments[1]);
        }

        string host = segments[0];
        // With two segments, a host matching neither the group's computer nor this machine is
        // treated as a domain name, for example DOM/user. A host matching either one means a local
        // account of that computer.
        if (!host.Equals(groupComputerName, StringComparison.OrdinalIgnoreCase)
            && !host.Equals(localMachineName, StringComparison.OrdinalIgnoreCase))
        {
            return (host, null);
        }

        return (null, host);
    }

    /// <summary>
    /// Gets the members of a machine group through the WinNT provider.
    /// </summary>
    internal static List<PrincipalData> GetMachineGroupMembers(PrincipalData groupPrincipal)
    {
        // Returns an empty list on failure; members read before a failure are kept and cached
        // along with the rest.
        var members = new List<PrincipalData>();

        // A machine group without a ComputerName has nothing to enumerate against.
        if (string.IsNullOrEmpty(groupPrincipal.ComputerName))
        {
            return members;
        }

        // Names with a path separator can't be combined with the computer name into a valid WinNT
        // path, so they are skipped with a warning.
        if (groupPrincipal.Name.Contains('/') || groupPrincipal.Name.Contains('\\'))
        {
            Logger.Instance.AddWarning("Skipping hostless WinNT group path (host context lost during round-trip)",
                groupPrincipal.Name);
            return members;
        }

        try
        {
            // Binds to the group on its computer through the WinNT provider, then asks ADSI for
            // the group's members.
            using var groupEntry = new DirectoryEntry($"{SchemaClassNames.WinNtScheme}{groupPrincipal.ComputerName}/{groupPrincipal.Name}{SchemaClassNames.WinNtGroupSuffix}");
            Interlocked.Increment(ref AdQueryTelemetry.MachineGroupEnumerations);
            object? memberCollection = groupEntry.Invoke(DirectEntryMethodNames.Members);

            if (memberCollection == null)
            {
                return members;
            }

            // Each member is handled on its own, so one unreadable member is logged and skipped
            // without ending the enumeration.
            foreach (object member in (IEnumerable)memberCollection)
            {
                try
                {
                    Interlocked.Increment(ref AdQueryTelemetry.MachineGroupMemberBinds);
                    using var memberEntry = new DirectoryEntry(member);

                    // The local machine name is passed too, so a member path naming this machine
                    // is also classified as a machine member.
                    var (memberDomain, memberCompName) = ClassifyWinNtMemberPath(
                        memberEntry.Path, groupPrincipal.ComputerName, Environment.MachineName);

                    var principal = CreateMachineGroupMember(memberEntry, memberDomain, memberCompName);
                    if (principal != null)
                    {
                        members.Add(principal);
                    }
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    LogProcessingError(ex, "Error accessing machine group member", groupPrincipal.Name);
                }
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            LogProcessingError(ex, "Error getting members for machine group", groupPrincipal.Name);
        }

        return members;
    }

    /// <summary>
    /// Builds a <see cref="PrincipalData"/> from a WinNT member <see cref="DirectoryEntry"/>,
    /// keeping the domain or computer the member was classified under.
    /// </summary>
    private static PrincipalData? CreateMachineGroupMember(DirectoryEntry memberEntry, string? memberDomain, string? memberComputerName)
    {
        // Any exception, including one from reading SchemaClassName, returns null and the member
        // is left out.
        try
        {
            var properties = memberEntry.Properties;
            if (!properties.Contains(AdAttributeNames.ObjectSid))
            {
                return null;
            }

            if (properties[AdAttributeNames.ObjectSid][0] is not byte[] sidBytes)
            {
                return null;
            }

            var sid = SecurityIdentifierPool.GetOrAdd(sidBytes);

            bool hasDomain = !string.IsNullOrEmpty(memberDomain);
            // A member can have neither a domain nor a computer name; it is then flagged as
            // neither domain nor machine.
            bool isMachine = !string.IsNullOrEmpty(memberComputerName);

            bool isGroup;
            bool isUser;
            bool isComputer;
            bool isManagedServiceAccount;
            bool isGroupManagedServiceAccount;
            // The object class is used only for domain members that expose it; every other member
            // falls back to the schema class, and the service-account flags stay false there.
            if (hasDomain && properties.Contains(AdAttributeNames.ObjectClass))
            {
                (isGroup, isUser, isComputer, isManagedServiceAccount, isGroupManagedServiceAccount) =
                    ObjectClassClassifier.Classify(properties[AdAttributeNames.ObjectClass]);
            }
            else
            {
                // Without an object class, derive the kind from the schema class of the entry.
                string className = memberEntry.SchemaClassName.ToLowerInvariant();
                isGroup = className == SchemaClassNames.Group;
                isUser = className == SchemaClassNames.User;
                isComputer = className == SchemaClassNames.Computer;
                isManagedServiceAccount = false;
                isGroupManagedServiceAccount = false;
            }

            // The name falls back through name, sAMAccountName, common name and a cached SID
            // string, ending at the raw SID string, so it is never null.
            string name = AdHelper.GetStringPropertyFromCollection(properties, AdAttributeNames.Name)
                          ?? AdHelper.GetStringPropertyFromCollection(properties, AdAttributeNames.SamAccountName)
                          ?? AdHelper.GetStringPropertyFromCollection(properties, AdAttributeNames.CommonName)
                          ?? SecurityIdentifierPool.GetCachedString(sid)
                          ?? sid.ToString();

            // Leaving Created empty is decided by the AdHelper helpers when the attribute is
            // absent; only the SID and the name are required here.
            var results = new PrincipalData
            {
                Sid = sid,
                Name = name,
                DisplayName = AdHelper.GetStringPropertyFromCollection(properties, AdAttributeNames.DisplayName),
                Description = AdHelper.GetStringPropertyFromCollection(properties, AdAttributeNames.Description)
                              ?? AdHelper.GetStringPropertyFromCollection(properties, AdAttributeNames.Comment),
                Title = AdHelper.GetStringPropertyFromCollection(properties, AdAttributeNames.Title),
                Department = AdHelper.GetStringPropertyFromCollection(properties, AdAttributeNames.Department),
                Created = AdHelper.GetDateTimePropertyFromCollection(properties, AdAttributeNames.WhenCreated),
                IsGroup = isGroup,
                IsUser = isUser,
                IsComputer = isComputer,
                IsManagedServiceAccount = isManagedServiceAccount,
                IsGroupManagedServiceAccount = isGroupManagedServiceAccount,
                IsDomain = hasDomain,
                IsMachine = isMachine,
                DomainName = memberDomain,
                ComputerName = memberComputerName
            };

            // Check if the account is disabled (only for users to avoid exceptions)
            if (isUser)
            {
                // UserAccountControl takes priority; the sAMAccountType branch is used only when
                // that attribute is missing.
                if (properties.Contains(AdAttributeNames.UserAccountControl))
                {
                    // The disable flag is tested with a bitwise AND against the account-control
                    // value.
                    int userAccountControl = (int)properties[AdAttributeNames.UserAccountControl].Value!;
                    results.IsDisabled = (userAccountControl & (int)AccountFlags.UF_ACCOUNTDISABLE) != 0;
                }
                else if (properties.Contains(AdAttributeNames.SamAccountType))
                {
                    int samAccountType = (int)properties[AdAttributeNames.SamAccountType].Value!;
                    results.IsDisabled = (samAccountType & (int)AccountFlags.UF_ACCOUNTDISABLE) != 0;
                }
            }

            return results;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static void LogCircularReference(PrincipalData currentGroup, PrincipalData parentGroup, Dictionary<SecurityIdentifier, PrincipalData> evaluatedGroups, string? computer, string? filePath)
    {
        try
        {
            // Every group visited in this expansion is listed, not only the ones on the cycle, and
            // empty descriptions are skipped.
            var evaluatedNames = evaluatedGroups.Values
                .Select(g => BuildFillerDescription(g, computer))
                .Where(valueString => !string.IsNullOrEmpty(valueString));

            // The repeated group is added at the end, so the message shows where the walk came
            // back to an already seen group.
            var circularityPath = string.Join(" --> ", evaluatedNames) + " --> " +
                BuildFillerDescription(currentGroup, computer);

            Logger.Instance.AddWarning($"Circularity found in group member for '{BuildFillerDescription(parentGroup, computer)}'. Circularity Path: {circularityPath}",
                filePath);
        }
        catch
        {
            //Do not want to die here
        }
    }

    /// <summary>
    /// Resolves the SID on the given computer with the principal's name as a hint. Any error, or an
    /// empty result, falls back to principal.Name.
    /// </summary>
    private static string BuildFillerDescription(PrincipalData principal, string? computer)
    {
        string accountName = string.Empty;
        LanguageUtils.IgnoreErrors(() => accountName = WindowsSecurity.SidToAccountName(principal.Sid, computer, principal.Name));

        return string.IsNullOrEmpty(accountName) ? principal.Name : accountName;
    }

    /// <summary>
    /// The first matching flag wins: group, then user or service account, then computer. A
    /// principal flagged as both group and computer reports Group, and one with no flags reports
    /// Unknown.
    /// </summary>
    internal static SecurityPrincipalInfo.SidType ToSidType(PrincipalData principal)
    {
        if (principal.IsGroup)
        {
            return SecurityPrincipalInfo.SidType.Group;
        }

        if (principal.IsUser || principal.IsServiceAccount)
        {
            return SecurityPrincipalInfo.SidType.User;
        }

        return principal.IsComputer ? SecurityPrincipalInfo.SidType.Computer : SecurityPrincipalInfo.SidType.Unknown;
    }

    /// <summary>
    /// The text is the context followed by the exception's full message; any failure inside the
    /// logger is swallowed so error paths never throw.
    /// </summary>
    private static void LogProcessingError(Exception ex, string context, string? filePath)
    {
        LanguageUtils.IgnoreErrors(() =>
            Logger.Instance.AddError($"{context}: {ex.GetFullMessage()}", filePath));
    }

    /// <summary>
    /// As a record struct it compares by value, so two keys are equal when the SID values and
    /// computer names match, with null for domain groups.
    /// </summary>
    private readonly record struct GroupCacheKey(SecurityIdentifier Sid, string? ComputerName);
}
