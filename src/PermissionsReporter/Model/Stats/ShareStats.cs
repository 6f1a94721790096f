/*
 * Computes share-permission statistics from the shared store's share security entries and exposes
 * them as a report section. Accumulate recomputes every figure in one pass over the current
 * entries, Reset returns them to their defaults, and the two metric methods only format whatever
 * values were last computed. A share is identified throughout by its (Server, Name) pair, so
 * several entries for one share count as one share. Principal tests try the entry's SID first and
 * fall back to comparing its display name when the SID string is empty or cannot be resolved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using Views;

namespace PermissionsReporter.Model.Stats;

/// <summary>
/// Callers should run Accumulate before reading any property or metric; until then every counter is
/// zero, TopServer is CommonStrings.Unknown and both top lists are empty.
/// </summary>
public class ShareStats : IAccumulator, ReportSection
{
    /// <summary>
    /// Bound once, at construction, to the store singleton's collection, so each Accumulate reads
    /// whatever entries that collection holds at the time of the call.
    /// </summary>
    private readonly ObservableDispatchedCollection<ShareSecurityEntry> _shareSecurityEntries =
        PermissionsStore.GetInstance().ShareSecurityEntries;

    public string TopServer { get; private set; } = CommonStrings.Unknown;
    /// <summary>
    /// Up to five principals, each with the number of distinct shares it appears on, highest first.
    /// </summary>
    public List<(string Name, int Count)> TopPrincipals { get; private set; } = [];
    public List<(string Name, int Count)> TopServers { get; private set; } = [];
    public int SharesWithEveryoneAccess { get; private set; }
    public int SharesWithFullControl { get; private set; }
    public int DirectUserAccessCount { get; private set; }
    public int DenyPermissionsCount { get; private set; }
    public int TotalShares { get; private set; }
    public int UniqueServers { get; private set; }
    public int UniqueOwners { get; private set; }
    /// <summary>
    /// Average number of entries per distinct share, for example 12 entries across 4 shares gives
    /// 3.0.
    /// </summary>
    public double AvgPermissionsPerShare { get; private set; }
    public int ReadOnlyShares { get; private set; }
    public int ChangeShares { get; private set; }
    public int FullControlShares { get; private set; }
    public double ReadOnlyPercentage { get; private set; }
    public double ChangePercentage { get; private set; }
    public double FullControlPercentage { get; private set; }
    public int GroupPrincipals { get; private set; }
    public int UserPrincipals { get; private set; }
    public int WellKnownPrincipalsCount { get; private set; }

    /// <summary>
    /// Every property is overwritten from the current entries, so repeated calls need no Reset in
    /// between. An empty collection leaves the counts at zero, the averages and percentages at 0
    /// and TopServer at Unknown.
    /// </summary>
    public void Accumulate()
    {
        SharesWithEveryoneAccess = GetUniqueShares(IsEveryonePrincipal).Count;
        // Requires every bit of FullControl to be set, so an entry holding only Modify or Read
        // rights does not match.
        SharesWithFullControl = GetUniqueShares(e => (e.RightsValue & FileSystemRights.FullControl)
                                                     == FileSystemRights.FullControl).Count;
        DirectUserAccessCount = _shareSecurityEntries
            .Where(IsDirectUserAccess)
            .Select(e => e.Principal)
            .Distinct(System.StringComparer.OrdinalIgnoreCase)
            .Count();
        // Counts deny entries, not shares, so one share with three deny entries adds three.
        DenyPermissionsCount = _shareSecurityEntries.Count(e => !e.Allow);
        // The anonymous type compares Server and Name with default case-sensitive string equality,
        // unlike the case-insensitive comparisons used for servers, owners and principals below.
        TotalShares = _shareSecurityEntries.Select(e => new { e.Server, e.Name }).Distinct().Count();
        UniqueServers = _shareSecurityEntries.Select(e => e.Server).Distinct(System.StringComparer.OrdinalIgnoreCase).Count();
        UniqueOwners = _shareSecurityEntries.Select(e => e.Owner).Distinct(System.StringComparer.OrdinalIgnoreCase).Count();

        // Servers are grouped case-insensitively and ranked by how many distinct share names each
        // holds. On a tie the server encountered first in the collection wins, because
        // OrderByDescending keeps the original order of equal keys.
        var topServerInfo = _shareSecurityEntries
            .GroupBy(e => e.Server, System.StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(e => e.Select(a => a.Name).Distinct(System.StringComparer.OrdinalIgnoreCase).Count())
            .FirstOrDefault();
        // FirstOrDefault gives null when there are no entries, which becomes Unknown here.
        TopServer = topServerInfo?.Key ?? CommonStrings.Unknown;

        // The TotalShares guard avoids dividing by zero when the collection is empty.
        AvgPermissionsPerShare = TotalShares > 0 ? (double)_shareSecurityEntries.Count / TotalShares : 0;

        // Each access level is tested on its own, so a share whose entries carry different
        // RightsString values is counted in more than one level.
        ReadOnlyShares = GetUniqueShares(e => e.RightsString.Equals("ReadOnly", System.StringComparison.OrdinalIgnoreCase)).Count;
        ChangeShares = GetUniqueShares(e => e.RightsString.Equals("Change", System.StringComparison.OrdinalIgnoreCase)).Count;
        FullControlShares = GetUniqueShares(e => e.RightsString.Equals("FullControl", System.StringComparison.OrdinalIgnoreCase)).Count;

        // Example: 3 read-only shares out of 12 gives 25.0. Because the levels can overlap, the
        // three percentages can add up to more than 100.
        ReadOnlyPercentage = TotalShares > 0 ? (double)ReadOnlyShares / TotalShares * 100 : 0;
        ChangePercentage = TotalShares > 0 ? (double)ChangeShares / TotalShares * 100 : 0;
        FullControlPercentage = TotalShares > 0 ? (double)FullControlShares / TotalShares * 100 : 0;

        // Alias and Group SID types are both counted as groups, and each principal name counts
        // once regardless of case.
        GroupPrincipals = _shareSecurityEntries.Where(e => e.PrincipalType is SecurityPrincipalInfo.SidType.Alias or SecurityPrincipalInfo.SidType.Group)
            .Select(e => e.Principal).Distinct(System.StringComparer.OrdinalIgnoreCase).Count();
        UserPrincipals = _shareSecurityEntries.Where(IsDirectUserAccess)
            .Select(e => e.Principal).Distinct(System.StringComparer.OrdinalIgnoreCase).Count();
        WellKnownPrincipalsCount = _shareSecurityEntries.Where(IsWellKnownPrincipal)
            .Select(e => e.Principal).Distinct(System.StringComparer.OrdinalIgnoreCase).Count();

        // Each principal is credited with the number of distinct (Server, Name) shares it appears
        // on, not its raw entry count. Ties keep collection order, and only the first five are
        // kept.
        TopPrincipals = _shareSecurityEntries
            .GroupBy(e => e.Principal, System.StringComparer.OrdinalIgnoreCase)
            .Select(e => (Name: e.Key, Count: e.Select(x => new { x.Server, x.Name }).Distinct().Count()))
            .OrderByDescending(e => e.Count)
            .Take(5)
            .ToList();

        // Uses the same ranking as TopServer, so when any entries exist the first row here is the
        // same server as TopServer.
        TopServers = _shareSecurityEntries
            .GroupBy(e => e.Server, System.StringComparer.OrdinalIgnoreCase)
            .Select(e => (Name: e.Key, Count: e.Select(a => a.Name).Distinct(System.StringComparer.OrdinalIgnoreCase).Count()))
            .OrderByDescending(e => e.Count)
            .Take(5)
            .ToList();
    }

    /// <summary>
    /// The top lists are cleared in place, while Accumulate assigns new lists, so a caller holding
    /// an old list reference sees it emptied here.
    /// </summary>
    public void Reset()
    {
        SharesWithEveryoneAccess = 0;
        SharesWithFullControl = 0;
        DirectUserAccessCount = 0;
        DenyPermissionsCount = 0;
        TotalShares = 0;
        UniqueServers = 0;
        UniqueOwners = 0;
        TopServer = CommonStrings.Unknown;
        AvgPermissionsPerShare = 0;
        ReadOnlyShares = 0;
        ChangeShares = 0;
        FullControlShares = 0;
        ReadOnlyPercentage = 0;
        ChangePercentage = 0;
        FullControlPercentage = 0;
        GroupPrincipals = 0;
        UserPrincipals = 0;
        WellKnownPrincipalsCount = 0;
        TopPrincipals.Clear();
        TopServers.Clear();
    }

    /// <summary>
    /// Projects matching entries to (Server, Name) tuples. The HashSet collapses duplicates, so
    /// Count is the number of distinct shares that have at least one matching entry.
    /// </summary>
    private HashSet<(string Server, string Name)> GetUniqueShares(System.Func<ShareSecurityEntry, bool> predicate)
    {
        return [.. _shareSecurityEntries
            .Where(predicate)
            .Select(e => (e.Server, e.Name))];
    }

    /// <summary>
    /// Returns true only when the recorded PrincipalType is User. Entries whose type is Unknown are
    /// not counted as direct user access.
    /// </summary>
    private static bool IsDirectUserAccess(ShareSecurityEntry entry)
    {
        if (entry.PrincipalType != SecurityPrincipalInfo.SidType.Unknown)
            return entry.PrincipalType == SecurityPrincipalInfo.SidType.User;

        // Fallback: resolve SID directly for ACEs stored with SidType.Unknown
        if (!string.IsNullOrEmpty(entry.SidString))
        {
            try
            {
                var sid = SecurityIdentifierPool.GetOrAdd(entry.SidString);
                if (WellKnownSidHelper.IsSidWellKnown(sid))
                    return false;
            }
            catch { }
        }

        return false;
    }

    /// <summary>
    /// When the SID string resolves, its well-known test decides the result and the name list is
    /// not consulted. The name list is used only when the SID is empty or resolving it throws.
    /// </summary>
    private static bool IsWellKnownPrincipal(ShareSecurityEntry entry)
    {
        if (!string.IsNullOrEmpty(entry.SidString))
        {
            try
            {
                var sid = SecurityIdentifierPool.GetOrAdd(entry.SidString);
                return WellKnownSidHelper.IsSidWellKnown(sid);
            }
            catch { }
        }

        // Names are compared ordinal and case-insensitively, so "everyone" matches while a
        // localized display name does not.
        return new[] { "Everyone", "Authenticated Users", "Domain Admins", "Domain Users",
            "Domain Computers", "Enterprise Admins", "Administrators" }
            .Any(e => e.Equals(entry.Principal, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A resolved SID other than Everyone does not decide the result on its own. The check still
    /// falls through to the name comparison below.
    /// </summary>
    private static bool IsEveryonePrincipal(ShareSecurityEntry entry)
    {
        if (!string.IsNullOrEmpty(entry.SidString))
        {
            try
            {
                var sid = SecurityIdentifierPool.GetOrAdd(entry.SidString);
                if (sid.Equals(WellKnownSidHelper.EveryoneSid))
                    return true;
            }
            catch { }
        }

        // Catches entries without a usable SID whose display name is Everyone in any letter case.
        return entry.Principal.Equals("Everyone", System.StringComparison.OrdinalIgnoreCase);
    }

    public string SectionName => StatsStrings.SharePermissionsStatisticsSection;
    public string SectionId => ResourceStringLoader.GetString(401137226);
    public bool IncludeByDefault => true;
    public int ExportPriority => 400;

    /// <summary>
    /// Counts are formatted with N0 (group separators, no decimals) and the average with F1 (one
    /// decimal). TopServer is passed through unformatted.
    /// </summary>
    public IEnumerable<(string, string)> GetSimpleMetrics()
    {
        yield return (StatsStrings.TotalShares, $"{TotalShares:N0}");
        yield return (StatsStrings.UniqueServers, $"{UniqueServers:N0}");
        yield return (StatsStrings.UniqueOwners, $"{UniqueOwners:N0}");
        yield return (StatsStrings.EveryoneAccessSecurityRisk, $"{SharesWithEveryoneAccess:N0}");
        yield return (StatsStrings.SharesWithFullControl, $"{SharesWithFullControl:N0}");
        yield return (StatsStrings.DirectUserAccessShort, $"{DirectUserAccessCount:N0}");
        yield return (StatsStrings.DenyPermissionsShort, $"{DenyPermissionsCount:N0}");
        yield return (StatsStrings.ShareTopServer, TopServer);
        yield return (StatsStrings.AvgAcesPerShare, $"{AvgPermissionsPerShare:F1}");
    }

    /// <summary>
    /// An iterator, so groups are built lazily from the current property values each time the
    /// sequence is enumerated.
    /// </summary>
    public IEnumerable<PermissionGroup> GetDetailedMetrics()
    {
        var securityRisk = new PermissionGroup();
        securityRisk.SetName(StatsStrings.SecurityRiskAnalysisSection);
        securityRisk.SetItems(
        [
            new ReportField() { Label = StatsStrings.SharesWithEveryoneAccess, Value = $"{SharesWithEveryoneAccess:N0}" },
            new ReportField() { Label = StatsStrings.SharesWithFullControl, Value = $"{SharesWithFullControl:N0}" },
            new ReportField() { Label = StatsStrings.DirectUserAccessEntries, Value = $"{DirectUserAccessCount:N0}" },
            new ReportField() { Label = StatsStrings.DenyPermissionsCount, Value = $"{DenyPermissionsCount:N0}" },
        ]);
        yield return securityRisk;

        var distribution = new PermissionGroup();
        distribution.SetName(StatsStrings.ShareDistributionSection);
        distribution.SetItems(
        [
            new ReportField() { Label = StatsStrings.TotalShares, Value = $"{TotalShares:N0}" },
            new ReportField() { Label = StatsStrings.UniqueServers, Value = $"{UniqueServers:N0}" },
            new ReportField() { Label = StatsStrings.UniqueOwners, Value = $"{UniqueOwners:N0}" },
            new ReportField() { Label = StatsStrings.ShareTopServer, Value = TopServer },
            new ReportField() { Label = StatsStrings.AvgPermissionsPerShare, Value = $"{AvgPermissionsPerShare:F1}" },
        ]);
        yield return distribution;

        var accessLevels = new PermissionGroup();
        accessLevels.SetName(StatsStrings.AccessLevelDistributionSection);
        var accessLevelTable = new ReportTable();
        // Sets the three column headers. Each row below must supply its cells in the same order:
        // level, share count, percentage.
        accessLevelTable.SetValues([StatsStrings.AccessLevelColumn, StatsStrings.ShareCountColumn, CommonStrings.PercentageColumn]);
        accessLevelTable.SetGroups(
        [
            ["ReadOnly", $"{ReadOnlyShares:N0}", $"{ReadOnlyPercentage:F1}%"],
            ["Change", $"{ChangeShares:N0}", $"{ChangePercentage:F1}%"],
            ["FullControl", $"{FullControlShares:N0}", $"{FullControlPercentage:F1}%"],
        ]);
        accessLevels.SetItems(
        [
            new ReportField()
            {
                Label = StatsStrings.PermissionLevelsSubLabel,
                Type = VisualizationKind.Table,
                Details = accessLevelTable
            }
        ]);
        yield return accessLevels;

        var principalAnalysis = new PermissionGroup();
        principalAnalysis.SetName(StatsStrings.PrincipalAnalysisSection);
        principalAnalysis.SetItems(
        [
            new ReportField() { Label = StatsStrings.GroupPrincipals, Value = $"{GroupPrincipals:N0}" },
            new ReportField() { Label = StatsStrings.UserPrincipals, Value = $"{UserPrincipals:N0}" },
            new ReportField() { Label = StatsStrings.WellKnownPrincipals, Value = $"{WellKnownPrincipalsCount:N0}" },
        ]);
        yield return principalAnalysis;

        // The top-principal table is emitted only when at least one principal was found, which
        // after Accumulate means the collection was not empty.
        if (TopPrincipals.Count > 0)
        {
            var topPrincipals = new PermissionGroup();
            topPrincipals.SetName(StatsStrings.TopPrincipalsSection);
            var principalTable = new ReportTable();
            principalTable.SetValues([StatsStrings.PrincipalColumn, StatsStrings.ShareCountColumn]);
            // Each tuple becomes a two-cell row matching the principal and share-count headers.
            principalTable.SetGroups(TopPrincipals.Select(e => new List<string> { e.Name, e.Count.ToString("N0") }).ToList());
            topPrincipals.SetItems(
            [
                new ReportField()
                {
                    Label = StatsStrings.MostReferencedPrincipalsSection,
                    Type = VisualizationKind.Table,
                    Details = principalTable
                }
            ]);
            yield return topPrincipals;
        }

        // Guarded like the principal table, so an empty store yields no server table.
        if (TopServers.Count > 0)
        {
            var topServers = new PermissionGroup();
            topServers.SetName(StatsStrings.TopServersSection);
            var serverTable = new ReportTable();
            serverTable.SetValues([StatsStrings.ServerColumn, StatsStrings.ShareCountColumn]);
            // Each row holds the server name and its count of distinct share names.
            serverTable.SetGroups(TopServers.Select(e => new List<string> { e.Name, e.Count.ToString("N0") }).ToList());
            topServers.SetItems(
            [
                new ReportField()
                {
                    Label = StatsStrings.ServersByShareCountSubLabel,
                    Type = VisualizationKind.Table,
                    Details = serverTable
                }
            ]);
            yield return topServers;
        }
    }
}
