using PermissionsReporter.Model.Stats;
using System.Collections.Generic;
using System.Linq;
using Strings = PermissionsReporter.Strings;

/// <summary>Wrapper providing WPF-friendly access to principal statistics</summary>
public sealed class PrincipalStatsReport : AccumulatorViewModel
{
    /// <summary>
    /// All counts are read through on each access, so the view reflects the wrapped statistics at
    /// the time of binding rather than a snapshot taken here.
    /// </summary>
    private readonly PrincipalStats _principalStats;

    /// <summary>Initializes a new instance of the <see cref="PrincipalStatsReport"/> class.</summary>
    /// <param name="principalStats">The principal statistics to wrap</param>
    public PrincipalStatsReport(PrincipalStats principalStats) : base(principalStats)
    {
        // The same object is also handed to the base class, so both views share one set of
        // statistics.
        _principalStats = principalStats;
    }

    /// <summary>Gets the total number of principals</summary>
    public int TotalPrincipals => _principalStats.TotalPrincipals;

    /// <summary>Gets the number of user accounts</summary>
    public int UserAccounts => _principalStats.UserAccounts;

    /// <summary>Gets the number of group accounts</summary>
    public int GroupAccounts => _principalStats.GroupAccounts;

    /// <summary>Gets the number of computer accounts</summary>
    public int ComputerAccounts => _principalStats.ComputerAccounts;

    /// <summary>Gets the number of service accounts</summary>
    public int ServiceAccounts => _principalStats.ServiceAccounts;

    /// <summary>Gets the number of unresolved principals</summary>
    public int UnresolvedPrincipals => _principalStats.UnresolvedPrincipals;

    /// <summary>Gets the number of disabled accounts</summary>
    public int DisabledAccounts => _principalStats.DisabledAccounts;

    /// <summary>Gets the number of principals with explicit permissions</summary>
    public int PrincipalsWithExplicitPermissions => _principalStats.PrincipalsWithExplicitPermissions;

    /// <summary>Gets the number of principals with DENY permissions</summary>
    public int PrincipalsWithDenyPermissions => _principalStats.PrincipalsWithDenyPermissions;

    /// <summary>Gets the number of principals with full control</summary>
    public int PrincipalsWithFullControl => _principalStats.PrincipalsWithFullControl;

    /// <summary>Gets the number of principals with write access</summary>
    public int PrincipalsWithWriteAccess => _principalStats.PrincipalsWithWriteAccess;

    /// <summary>Gets account type breakdown as formatted string</summary>
    public string AccountTypesFormatted => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.StatsStrings.AccountTypesFormat, UserAccounts, GroupAccounts);

    /// <summary>Gets the security concerns formatted string</summary>
    public string SecurityConcernsFormatted => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.StatsStrings.SecurityConcernsFormat, DisabledAccounts, PrincipalsWithDenyPermissions);

    /// <summary> Gets principals by domain data for charting (domain name → count) </summary>
    public List<CountedStat<string>> PrincipalsByDomain =>
        _principalStats.PrincipalsByDomain
            .Select(kvp => new CountedStat<string>(kvp.Key, kvp.Value))
            .ToList();

    /// <summary> Gets top principals by reference count data for charting (account name → reference count) </summary>
    public List<CountedStat<string>> TopPrincipalsByReferenceCount =>
        _principalStats.TopPrincipalsByReferenceCount
            .Select(kvp => new CountedStat<string>(kvp.Key.AccountName, kvp.Value))
            .ToList();

    /// <summary>Gets the principal type distribution as a list for data-bound charts</summary>
    public List<CountedStat<string>> PrincipalTypeDistribution => [
            new CountedStat<string>(Strings.StatsStrings.UserAccounts, UserAccounts),
            new CountedStat<string>(Strings.StatsStrings.GroupAccounts, GroupAccounts),
            new CountedStat<string>(Strings.StatsStrings.ComputerAccounts, ComputerAccounts),
            new CountedStat<string>(Strings.StatsStrings.ServiceAccounts, ServiceAccounts),
            new CountedStat<string>(Strings.StatsStrings.UnresolvedShort, UnresolvedPrincipals),
        ];

    /// <summary>Gets security metrics breakdown as a list for data-bound charts</summary>
    public List<CountedStat<string>> SecurityMetrics => [
            new CountedStat<string>(Strings.StatsStrings.WithExplicitPermissionsShort, PrincipalsWithExplicitPermissions),
            new CountedStat<string>(Strings.StatsStrings.WithFullControlShort, PrincipalsWithFullControl),
            new CountedStat<string>(Strings.StatsStrings.WithWriteAccessShort, PrincipalsWithWriteAccess),
            new CountedStat<string>(Strings.StatsStrings.WithDenyPermissionsShort, PrincipalsWithDenyPermissions),
            new CountedStat<string>(Strings.StatsStrings.DisabledAccounts, DisabledAccounts),
        ];
}
