/*
 * Builds and caches SecurityPrincipalDetails for SIDs found during a scan, enriching them from
 * directory lookups. On a store miss, the public GetPrincipalDetailsWithDirectorySearcher runs the
 * private overload through GetOrResolve. That overload registers a basic entry, resolves the
 * principal, copies attributes via PopulateSecurityPrincipalDetails, then optionally expands group
 * members and the groups it belongs to. PopulateMemberOfGroups caches the parent groups it creates
 * as nested-member entries, and a later direct hit on one of them completes its enrichment under a
 * lock before clearing the flag. Lookup failures become warnings, and the partly filled details
 * are still returned.
 */
using System.Security.Principal;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Extensions;

namespace PermissionsReporter.Core.ActiveDirectory;

public static class PrincipalDataHelper
{
    /// <summary>
    /// Copies only values that are present, so a null or empty field in principalData never
    /// overwrites something already set on the target. The account name and domain are overwritten
    /// only when the principal was found through a historical SID.
    /// </summary>
    public static void PopulateSecurityPrincipalDetails(PrincipalData principalData, SecurityPrincipalDetails secPrincipalDetail)
    {
        if (principalData.WasResolvedFromHistoricalSid)
        {
            secPrincipalDetail.HistoricalSid = principalData.HistoricalSid;
            if (!string.IsNullOrEmpty(principalData.Name))
            {
                secPrincipalDetail.AccountName = principalData.Name;
            }

            if (!string.IsNullOrEmpty(principalData.DomainName))
            {
                secPrincipalDetail.NetBiosDomainName = principalData.DomainName;
            }
        }

        if (principalData.Sid != null)
        {
            secPrincipalDetail.Sid = principalData.Sid;
        }

        if (!string.IsNullOrEmpty(principalData.DisplayName))
        {
            secPrincipalDetail.DisplayName = principalData.DisplayName;
        }

        if (!string.IsNullOrEmpty(principalData.Description))
        {
            secPrincipalDetail.Description = principalData.Description;
        }

        if (!string.IsNullOrEmpty(principalData.Title))
        {
            secPrincipalDetail.Title = principalData.Title;
        }

        if (!string.IsNullOrEmpty(principalData.Department))
        {
            secPrincipalDetail.Department = principalData.Department;
        }

        if (!string.IsNullOrEmpty(principalData.Manager))
        {
            secPrincipalDetail.Manager = principalData.Manager;
        }

        if (principalData.Created.HasValue)
        {
            secPrincipalDetail.Created = principalData.Created;
        }

        // Handle service accounts first (MSA/GMSA)
        if (principalData.IsGroupManagedServiceAccount)
        {
            // The else-if order sets precedence: gMSA, MSA, user, group, computer. A principal
            // flagged as both user and group becomes User. A disabled group still becomes Group
            // because no disabled group type is chosen. When no flag is set, Type keeps its
            // previous value.
            secPrincipalDetail.Type = principalData.IsDisabled 
                ? SecurityPrincipalDetails.PrincipalType.GroupManagedServiceAccountDisabled 
                : SecurityPrincipalDetails.PrincipalType.GroupManagedServiceAccount;
        }
        else if (principalData.IsManagedServiceAccount)
        {
            secPrincipalDetail.Type = principalData.IsDisabled 
                ? SecurityPrincipalDetails.PrincipalType.ManagedServiceAccountDisabled 
                : SecurityPrincipalDetails.PrincipalType.ManagedServiceAccount;
        }
        else if (principalData.IsDisabled && principalData.IsUser)
        {
            secPrincipalDetail.Type = SecurityPrincipalDetails.PrincipalType.UserDisabled;
        }
        else if (principalData.IsUser)
        {
            secPrincipalDetail.Type = SecurityPrincipalDetails.PrincipalType.User;
        }
        else if (principalData.IsGroup)
        {
            secPrincipalDetail.Type = SecurityPrincipalDetails.PrincipalType.Group;
        }
        else if (principalData.IsComputer)
        {
            secPrincipalDetail.Type = principalData.IsDisabled 
                ? SecurityPrincipalDetails.PrincipalType.ComputerDisabled 
                : SecurityPrincipalDetails.PrincipalType.Computer;
        }
    }

    /// <summary>
    /// Determines whether MemberOf enrichment should run for this principal.
    /// Well-known SIDs are skipped unless they are domain-relative RIDs.
    /// </summary>
    internal static bool ShouldPopulateMemberOf(PrincipalData principalData, bool isWellKnownSid)
    {
        // Principals that are not domain principals never get MemberOf enrichment, whatever their
        // SID.
        if (!principalData.IsDomain)
        {
            return false;
        }

        return !isWellKnownSid || AdHelper.IsDomainSid(principalData.Sid);
    }

    /// <summary>
    /// Determines whether MemberOf enrichment should run for a SID in the InSpec scan path.
    /// </summary>
    internal static bool ShouldPopulateMemberOf(SecurityIdentifier sid, Func<SecurityIdentifier, bool> isDirectoryDomainSid)
    {
        // AccountDomainSid is null for SIDs that are not account-domain SIDs, so those are
        // rejected before the delegate is called. The delegate then decides whether that domain is
        // one the directory can answer for.
        var accountDomainSid = sid.AccountDomainSid;
        return accountDomainSid != null && isDirectoryDomainSid(accountDomainSid);
    }

    /// <summary>
    /// Fills principalDetails' MemberOf list from the directory's reverse lookup. It reuses cached
    /// group entries where present and caches any it has to create, so later hits on those groups
    /// find them.
    /// </summary>
    private static void PopulateMemberOfGroups(
        SecurityPrincipalDetails principalDetails,
        IdentityResolutionService identityService,
        IPrincipalStore principalStore)
    {
        var groups = identityService.GetMemberOfGroups(principalDetails.Sid, principalDetails.PreferredDomainName);
        if (groups.Count == 0)
        {
            return;
        }

        var memberOfGroups = new List<SecurityPrincipalDetails>(groups.Count);
        var seenGroupSids = new HashSet<SecurityIdentifier>(groups.Count);
        for (var i = 0; i < groups.Count; i++)
        {
            var group = groups[i];
            // A group whose SID equals the principal's own, or a SID already seen in this result,
            // is skipped, so the list holds each parent group once. Example: results G1, G1, G2
            // add G1 and G2.
            if (group.Sid.Equals(principalDetails.Sid) || !seenGroupSids.Add(group.Sid))
            {
                continue;
            }

            // Parent groups are looked up and stored with a null computer key, so one entry serves
            // every computer.
            if (principalStore.TryGetPrincipal(group.Sid, null, out var cachedGroup))
            {
                memberOfGroups.Add(cachedGroup);
                continue;
            }

            var groupDetails = new SecurityPrincipalDetails(
                new SecurityPrincipalInfo
                {
                    AccountName = group.Name,
                    Sid = group.Sid,
                    Domain = group.DomainName ?? string.Empty,
                    Type = SecurityPrincipalInfo.SidType.Group
                },
                string.Empty)
            {
                // Marks the entry as only partly enriched. A later direct cache hit on this SID in
                // GetPrincipalDetailsWithDirectorySearcher sees the flag and completes MemberOf
                // and member expansion.
                IsNestedMember = true
            };
            PopulateSecurityPrincipalDetails(group, groupDetails);
            memberOfGroups.Add(groupDetails);
            principalStore.AddPrincipal(group.Sid, null, groupDetails);
        }

        if (memberOfGroups.Count > 0)
        {
            principalDetails.AddMemberOf(memberOfGroups);
        }
    }

    public static SecurityPrincipalDetails GetPrincipalDetailsWithDirectorySearcher(
        IdentityResolutionService identityService,
        GroupMembershipService groupMembershipService,
        IPrincipalStore principalStore,
        SecurityPrincipalInfo basicInfo,
        string filePath,
        string? computer,
        bool getGroupMembers,
        bool getNestedGroupMembers,
        bool scanFilterRequiresGroupMemberExpansion)
    {
        var sid = basicInfo.Sid;
        if (principalStore.TryGetPrincipal(sid, computer, out var cachedPrincipalDetails))
        {
            Interlocked.Increment(ref AdQueryTelemetry.PrincipalCacheHits);

            if (cachedPrincipalDetails.IsNestedMember)
            {
                // Double-checked: the flag is read without the lock first, then read again under
                // it, because another thread may have finished enrichment and cleared the flag
                // while this one waited.
                lock (cachedPrincipalDetails)
                {
                    if (cachedPrincipalDetails.IsNestedMember)
                    {
                        var isFromIsDomainSid = AdHelper.IsDomainSid(sid);
                        // Built-in domain SIDs count for member expansion but not for MemberOf,
                        // which uses its own SID check below.
                        var isDomainSid = isFromIsDomainSid || AdHelper.IsBuiltInDomainSid(sid);

                        if (!cachedPrincipalDetails.HasMemberOf
                            && ShouldPopulateMemberOf(sid, IdentityResolutionService.IsDirectoryDomainSid))
                        {
                            try
                            {
                                PopulateMemberOfGroups(cachedPrincipalDetails, identityService, principalStore);
                            }
                            catch (Exception ex) when (ex is not OutOfMemoryException)
                            {
                                // Logged as a warning so that member expansion below still runs;
                                // the filter lets OutOfMemoryException propagate.
                                Logger.Instance.AddWarning($"Failed to expand MemberOf groups for '{cachedPrincipalDetails.AccountName}': {ex.GetFullMessage()}", filePath);
                            }
                        }

                        // Only expand group members if the scan filter asks to (or the caller did),
                        // the SID is a real directory SID (not a workstation local group),
                        // and the cached group was never expanded before.
                        if (cachedPrincipalDetails.IsGroup
                            && isDomainSid
                            && !cachedPrincipalDetails.HasGroupMembers
                            && (getGroupMembers || scanFilterRequiresGroupMemberExpansion))
                        {
                            try
                            {
                                // ExpandGroupMembers needs PrincipalData rather than the cached
                                // details, so the group is looked up again. If it no longer
                                // resolves as a group, nothing is expanded.
                                var cachedPrincipalData = identityService.FindPrincipal(cachedPrincipalDetails, computer);
                                if (cachedPrincipalData != null && cachedPrincipalData.IsGroup)
                                {
                                    var groupMembers = groupMembershipService.ExpandGroupMembers(
                                        cachedPrincipalData, filePath, computer, getNestedGroupMembers);
                                    if (groupMembers.Count > 0)
                                    {
                                        // An ordinal comparison orders members by DisplayName
                                        // without depending on culture.
                                        groupMembers.Sort(static (a, b) =>
                                            string.CompareOrdinal(a.DisplayName, b.DisplayName));
                                        cachedPrincipalDetails.AddGroupMembers(groupMembers);
                                    }
                                }
                            }
                            catch (Exception ex) when (ex is not OutOfMemoryException)
                            {
                                Logger.Instance.AddWarning($"Failed to expand group members for '{cachedPrincipalDetails.AccountName}': {ex.GetFullMessage()}", filePath);
                            }
                        }

                        // Clear nested flag AFTER population completes so a concurrent
                        // cache hit doesn't see the flag cleared but MemberOf still empty.
                        // Invariant: once clear, MemberOf must be fully populated.
                        cachedPrincipalDetails.IsNestedMember = false;
                        // Stores the completed entry under the caller's computer key as well,
                        // since nested entries were stored under a null computer.
                        principalStore.AddPrincipal(sid, computer, cachedPrincipalDetails);
                    }
                }
            }

            return cachedPrincipalDetails;
        }

        // Use GetOrResolve to prevent concurrent re-resolution of the same identity.
        // Only one thread populates the factory; others wait and get the cached result.
        return principalStore.GetOrResolve(sid, computer, () =>
            GetPrincipalDetailsWithDirectorySearcher(
                identityService, groupMembershipService, principalStore, basicInfo,
                sid, filePath, computer, getGroupMembers, getNestedGroupMembers,
                scanFilterRequiresGroupMemberExpansion));
    }

    /// <summary>
    /// Factory body run on a cache miss. It builds the details from basicInfo, resolves and
    /// enriches them, and re-registers the result in the store before returning, even after a
    /// failure.
    /// </summary>
    private static SecurityPrincipalDetails GetPrincipalDetailsWithDirectorySearcher(
        IdentityResolutionService identityService,
        GroupMembershipService groupMembershipService,
        IPrincipalStore principalStore,
        SecurityPrincipalInfo basicInfo,
        SecurityIdentifier sid,
        string filePath,
        string? computer,
        bool getGroupMembers,
        bool getNestedGroupMembers,
        bool scanFilterRequiresGroupMemberExpansion)
    {
        // Counts factory runs for telemetry, alongside the cache-hit counter incremented on the
        // other path.
        Interlocked.Increment(ref AdQueryTelemetry.GetOrResolveFactoryRuns);

        var principalDetails = new SecurityPrincipalDetails(basicInfo, string.Empty);

        // Register the basic entry early so concurrent threads can find it via IPrincipalStore.
        principalStore.AddPrincipal(sid, computer, principalDetails);

        try
        {
            var principalData = identityService.FindPrincipal(principalDetails, computer);
            if (principalData != null)
            {
                // The null-forgiving operator assumes any found principal carries a SID.
                var isFromIsDomainSid = AdHelper.IsDomainSid(principalData.Sid!);
                var isDomainSid = isFromIsDomainSid || AdHelper.IsBuiltInDomainSid(principalData.Sid!);

                // This can replace principalDetails.Sid with the SID the directory returned, which
                // the finally block compares against the original key.
                PopulateSecurityPrincipalDetails(principalData, principalDetails);

                // Only expand group members if the scan filter asks to (or the caller did)
                // and the SID is a real directory SID (not a workstation local group).
                if (principalData.IsGroup
                    && isDomainSid
                    && (getGroupMembers || scanFilterRequiresGroupMemberExpansion))
                {
                    try
                    {
                        var groupMembers = groupMembershipService.ExpandGroupMembers(
                            principalData, filePath, computer, getNestedGroupMembers);

                        if (groupMembers.Count > 0)
                        {
                            groupMembers.Sort(static (sb, acc) =>
                                string.CompareOrdinal(sb.DisplayName, acc.DisplayName));
                            principalDetails.AddGroupMembers(groupMembers);
                        }
                    }
                    catch (Exception ex) when (ex is not OutOfMemoryException)
                    {
                        Logger.Instance.AddWarning($"Failed to expand group members for '{basicInfo.AccountName}': {ex.GetFullMessage()}", filePath);
                    }
                }

                // Resolve which groups this principal belongs to (reverse lookup).
                // Enrich only directory-domain principals; local domain identities cannot be queried in AD.
                if (ShouldPopulateMemberOf(principalData, principalDetails.IsWellKnownSid))
                {
                    try
                    {
                        PopulateMemberOfGroups(principalDetails, identityService, principalStore);
                    }
                    catch (Exception ex) when (ex is not OutOfMemoryException)
                    {
                        Logger.Instance.AddWarning($"Failed to expand MemberOf groups for '{basicInfo.AccountName}': {ex.GetFullMessage()}", filePath);
                    }
                }
            }
            else if (!principalDetails.IsWellKnownSid && AdHelper.IsDomainSid(sid))
            {
                Logger.Instance.AddWarning($"Could not resolve domain principal: {principalDetails.AccountName}", filePath);
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // A lookup failure still leaves the basic entry registered and returned, with whatever
            // fields were filled before the exception.
            Logger.Instance.AddWarning($"Failed to resolve identity for '{principalDetails.AccountName}': {ex.GetFullMessage()}", filePath);
        }
        finally
        {
            // If SID was resolved from historical SID, update cache key to use new SID
            if (!principalDetails.Sid.Equals(sid))
            {
                // When the SID changed, the details are stored under the new SID and the old key
                // is redirected to it, so both SIDs lead to one entry. Example: an old
                // S-1-5-21-A-1105 found as S-1-5-21-B-2201 yields an entry for the new SID plus a
                // redirect from the old one.
                principalStore.AddPrincipal(principalDetails.Sid, computer, principalDetails);
                principalStore.AddHistoricalSidRedirect(sid, principalDetails.Sid);
            }
            else
            {
                // Re-stores, under the original key, the object that now holds the enriched
                // fields.
                principalStore.AddPrincipal(sid, computer, principalDetails);
            }
        }

        return principalDetails;
    }
}
