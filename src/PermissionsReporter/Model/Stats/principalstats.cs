using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Strings;
using Views;

namespace PermissionsReporter.Model.Stats;

/// <summary>
/// Statistics specific to security principals (accounts, groups, etc.)
/// </summary>
public class PrincipalStats : IAccumulator, ReportSection
{
    private const int _topEntryCount = 25;

    /// <summary>
    /// Gets or sets the count of principals by domain.
    /// </summary>
    public Dictionary<string, long> PrincipalsByDomain { get; set; } = new();

    /// <summary>
    /// Gets or sets the most referenced principals with their permission reference counts.
    /// </summary>
    public Dictionary<SecurityPrincipalDetails, long> TopPrincipalsByReferenceCount { get; set; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="PrincipalStats"/> class.
    /// </summary>
    public PrincipalStats()
    {
        // The property initialisers already create empty dictionaries; Reset also sets every
        // counter, so a new instance starts in the same state that Accumulate produces before
        // counting.
        this.Reset();
    }

    /// <summary>
    /// Gets or sets the total count of principals.
    /// </summary>
    public int TotalPrincipals { get; set; }

    /// <summary>
    /// Gets or sets the count of user accounts.
    /// </summary>
    public int UserAccounts { get; set; }

    /// <summary>
    /// Gets or sets the count of group accounts.
    /// </summary>
    public int GroupAccounts { get; set; }

    /// <summary>
    /// Gets or sets the count of computer accounts.
    /// </summary>
    public int ComputerAccounts { get; set; }

    /// <summary>
    /// Gets or sets the count of service accounts.
    /// </summary>
    public int ServiceAccounts { get; set; }

    /// <summary>
    /// Gets or sets the count of unresolved principals.
    /// </summary>
    public int UnresolvedPrincipals { get; set; }

    /// <summary>
    /// Gets or sets the count of disabled accounts.
    /// </summary>
    public int DisabledAccounts { get; set; }

    /// <summary>
    /// Gets or sets the count of principals with explicit permissions.
    /// </summary>
    public int PrincipalsWithExplicitPermissions { get; set; }

    /// <summary>
    /// Gets or sets the count of principals with deny permissions.
    /// </summary>
    public int PrincipalsWithDenyPermissions { get; set; }

    /// <summary>
    /// Gets or sets the count of principals with full control.
    /// </summary>
    public int PrincipalsWithFullControl { get; set; }

    /// <summary>
    /// Gets or sets the count of principals with write access.
    /// </summary>
    public int PrincipalsWithWriteAccess { get; set; }

    /// <summary>
    /// Accumulates statistics from principal data.
    /// </summary>
    public void Accumulate()
    {
        // Reset runs first so that calling Accumulate again replaces the previous figures instead
        // of adding to them; every counter below is built up with increments.
        this.Reset();

        var principals = PermissionsStore.GetInstance().GetPrincipalCache().GetPrincipals(false);

        // Basic counts
        TotalPrincipals = principals.Count;
        UserAccounts = principals.Count(p => p.Type is SecurityPrincipalDetails.PrincipalType.User or SecurityPrincipalDetails.PrincipalType.UserManagedServiceAccount);
        GroupAccounts = principals.Count(p => p.Type == SecurityPrincipalDetails.PrincipalType.Group);
        ComputerAccounts = principals.Count(p => p.Type is SecurityPrincipalDetails.PrincipalType.Computer or SecurityPrincipalDetails.PrincipalType.DomainController);
        // ServiceAccounts uses a flag rather than the type, so a principal can be counted here and
        // also as a user or computer.
        ServiceAccounts = principals.Count(p => p.IsServiceAccount);
        // WellKnown principals are counted as unresolved together with Unknown, so this figure can
        // overlap with the type counts above, and the type table rows need not sum to the total.
        UnresolvedPrincipals = principals.Count(p => p.Type == SecurityPrincipalDetails.PrincipalType.Unknown || p.Type == SecurityPrincipalDetails.PrincipalType.WellKnown);
        // The comparison with false leaves out principals whose enabled state is not known, as
        // well as enabled ones.
        DisabledAccounts = principals.Count(p => p.IsEnabled == false);

        // Count principals by domain
        foreach (var principal in principals)
        {
            // Accounts with no domain part, and null or empty names, are counted under shared
            // placeholder keys rather than skipped, so the domain counts still add up to
            // TotalPrincipals before the table is trimmed to the top entries.
            var domain = ExtractDomain(principal.AccountName);
            if (!PrincipalsByDomain.TryAdd(domain, 1))
            {
                PrincipalsByDomain[domain]++;
            }
        }

        // The per-principal counts come from the filter statistics held in the store, so they are
        // only as current as the last run that filled FilterStats.
        var filterStats = PermissionsStore.GetInstance().FilterStats;

        // Calculate principals by permission count and security metrics
        var permissionsByPrincipal = new Dictionary<SecurityPrincipalDetails, long>();
        foreach (var principal in principals)
        {
            // This sums the counts of every filter entry for the principal, so one permission
            // matched by several presets adds to the total more than once. Principals with a sum
            // of zero are left out of the ranking entirely.
            var permissionCount = filterStats.EnumerateEntries(principal).ToList().Sum(e => e.Count);
            if (permissionCount > 0)
            {
                permissionsByPrincipal[principal] = permissionCount;
            }

            // Calculate explicit permissions
            if (filterStats.GetEntry(FilterRulePreset.PermissionsExplicitlyReferencingAccount, principal)?.Count > 0)
            {
                PrincipalsWithExplicitPermissions++;
            }

            // Calculate deny permissions
            if (filterStats.GetEntry(FilterRulePreset.PermissionsExplicitlyDenyingAccountAccess, principal)?.Count > 0)
            {
                PrincipalsWithDenyPermissions++;
            }

            // Calculate full control
            if (filterStats.GetEntry(FilterRulePreset.PermissionsAllowingAccountFullControl, principal)?.Count > 0)
            {
                PrincipalsWithFullControl++;
            }

            // Calculate write access
            if (filterStats.GetEntry(FilterRulePreset.PermissionsAllowingAccountWrite, principal)?.Count > 0)
            {
                PrincipalsWithWriteAccess++;
            }
        }

        // Get top principals by permission count
        TopPrincipalsByReferenceCount = permissionsByPrincipal
            .OrderByDescending(e => e.Value)
            .Take(_topEntryCount)
            .ToDictionary(e => e.Key, e => e.Value);

        // Get top domains by principal count
        PrincipalsByDomain = PrincipalsByDomain
            .OrderByDescending(e => e.Value)
            .Take(_topEntryCount)
            .ToDictionary(e => e.Key, e => e.Value);
    }

    /// <summary>
    /// Extracts the domain from an account name (e.g., "DOMAIN\user" or "user@domain.com").
    /// </summary>
    private static string ExtractDomain(string accountName)
    {
        if (string.IsNullOrEmpty(accountName))
            return CommonStrings.UnknownParenthesised;

        // Check for DOMAIN\user format
        var backslashIndex = accountName.IndexOf('\\');
        // The index must be greater than zero: a name that starts with a backslash has an empty
        // prefix and falls through to the "@" check and then to the local bucket. For example,
        // "CONTOSO\alice" gives "CONTOSO".
        if (backslashIndex > 0)
        {
            return accountName.Substring(0, backslashIndex);
        }

        // Check for user@domain.com format
        var atIndex = accountName.IndexOf('@');
        if (atIndex > 0)
        {
            return accountName.Substring(atIndex + 1);
        }

        // If no domain found, classify as local/well-known
        return StatsStrings.LocalParenthesised;
    }

    /// <summary>
    /// Resets all statistics to their default values.
    /// </summary>
    public void Reset()
    {
        TotalPrincipals = 0;
        UserAccounts = 0;
        GroupAccounts = 0;
        ComputerAccounts = 0;
        ServiceAccounts = 0;
        UnresolvedPrincipals = 0;
        DisabledAccounts = 0;
        PrincipalsWithExplicitPermissions = 0;
        PrincipalsWithDenyPermissions = 0;
        PrincipalsWithFullControl = 0;
        PrincipalsWithWriteAccess = 0;

        PrincipalsByDomain.Clear();
        TopPrincipalsByReferenceCount.Clear();
    }

    #region Implementation of ReportSection

    public string SectionName => StatsStrings.PrincipalStatisticsSection;
    /// <summary>
    /// This identifier is fixed and does not depend on language, unlike SectionName, which is taken
    /// from the localised strings.
    /// </summary>
    public string SectionId => ResourceStringLoader.GetString(401137247);
    public bool IncludeByDefault => true;
    /// <summary>
    /// This is the ordering weight that the report export uses for this section among the other
    /// sections.
    /// </summary>
    public int ExportPriority => 300;

    public IEnumerable<(string, string)> GetSimpleMetrics()
    {
        // The "N0" format groups thousands according to the current culture and shows no decimals,
        // so 12345 appears as "12,345" in English cultures.
        yield return (StatsStrings.TotalPrincipals, $"{TotalPrincipals:N0}");
        yield return (StatsStrings.UserAccounts, $"{UserAccounts:N0}");
        yield return (StatsStrings.GroupAccounts, $"{GroupAccounts:N0}");
        yield return (StatsStrings.ComputerAccounts, $"{ComputerAccounts:N0}");
        yield return (StatsStrings.ServiceAccounts, $"{ServiceAccounts:N0}");
        yield return (StatsStrings.UnresolvedPrincipals, $"{UnresolvedPrincipals:N0}");
        yield return (StatsStrings.DisabledAccounts, $"{DisabledAccounts:N0}");
    }

    public IEnumerable<PermissionGroup> GetDetailedMetrics()
    {
        var overviewStats = new PermissionGroup();
        overviewStats.SetName(StatsStrings.PrincipalOverviewSection);
        overviewStats.SetItems(
        [
            new() { Label = StatsStrings.TotalPrincipals, Value = $"{TotalPrincipals:N0}" },
            new() { Label = StatsStrings.DisabledAccounts, Value = $"{DisabledAccounts:N0}" },
            new() { Label = StatsStrings.UnresolvedPrincipals, Value = $"{UnresolvedPrincipals:N0}" }
        ]);
        yield return overviewStats;

        var typeStats = new PermissionGroup();
        typeStats.SetName(StatsStrings.PrincipalTypeDistributionSection);
        var typeTable = new ReportTable();
        typeTable.SetValues([CommonStrings.Type, CommonStrings.Count]);
        typeTable.SetGroups(
        [
            [CommonStrings.UsersPlural, $"{UserAccounts:N0}"],
            [StatsStrings.GroupsShort, $"{GroupAccounts:N0}"],
            [StatsStrings.ComputersShort, $"{ComputerAccounts:N0}"],
            [StatsStrings.ServiceAccounts, $"{ServiceAccounts:N0}"],
            [StatsStrings.UnresolvedShort, $"{UnresolvedPrincipals:N0}"]
        ]);
        typeStats.SetItems(
        [
            new()
            {
                Label = StatsStrings.AccountsByTypeSubLabel, Type = VisualizationKind.Table,
                Details = typeTable
            }
        ]);
        yield return typeStats;

        var securityStats = new PermissionGroup();
        securityStats.SetName(StatsStrings.SecurityAnalysisSection);
        securityStats.SetItems(
        [
            new() { Label = StatsStrings.PrincipalsWithExplicitPermissions, Value = $"{PrincipalsWithExplicitPermissions:N0}" },
            new() { Label = StatsStrings.PrincipalsWithFullControl, Value = $"{PrincipalsWithFullControl:N0}" },
            new() { Label = StatsStrings.PrincipalsWithWriteAccess, Value = $"{PrincipalsWithWriteAccess:N0}" },
            new() { Label = StatsStrings.PrincipalsWithDenyPermissions, Value = $"{PrincipalsWithDenyPermissions:N0}" }
        ]);
        yield return securityStats;

        // The domain table is emitted only when there is at least one principal. Every principal
        // adds a key, so this is empty only when no principals exist.
        if (PrincipalsByDomain.Count > 0)
        {
            var domainStats = new PermissionGroup();
            domainStats.SetName(StatsStrings.PrincipalsByDomainSection);
            var domainTable = new ReportTable();
            domainTable.SetValues([CommonStrings.Domain, StatsStrings.PrincipalCountColumn]);
            domainTable.SetGroups(PrincipalsByDomain.Select(e => new List<string>
            {
                e.Key, e.Value.ToString("N0")
            }).ToList());
            domainStats.SetItems(
            [
                new()
                {
                    // Both dictionaries are already trimmed to at most 25 entries, so Math.Min
                    // here only guards the label in case the dictionary is set from outside the
                    // class.
                    Label = string.Format(CultureInfo.CurrentCulture, StatsStrings.TopDomainsCountFormat, Math.Min(_topEntryCount, PrincipalsByDomain.Count)), Type = VisualizationKind.Table,
                    Details = domainTable
                }
            ]);
            yield return domainStats;
        }

        // This is empty when no principal has any matching filter entry, even if principals were
        // found.
        if (TopPrincipalsByReferenceCount.Count > 0)
        {
            var topStats = new PermissionGroup();
            topStats.SetName(StatsStrings.MostReferencedPrincipalsSection);
            var topTable = new ReportTable();
            topTable.SetValues([StatsStrings.PrincipalColumn, StatsStrings.PermissionReferencesColumn]);
            topTable.SetGroups(TopPrincipalsByReferenceCount.Select(e => new List<string>
            {
                e.Key.DisplayName, e.Value.ToString("N0")
            }).ToList());
            topStats.SetItems(
            [
                new()
                {
                    Label = string.Format(CultureInfo.CurrentCulture, StatsStrings.TopPrincipalsCountFormat, Math.Min(_topEntryCount, TopPrincipalsByReferenceCount.Count)), Type = VisualizationKind.Table,
                    Details = topTable
                }
            ]);
            yield return topStats;
        }
    }

    #endregion
}
