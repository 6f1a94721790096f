/*
 * Turns a ShareStats object into display text and lists for a view: counts, averages and
 * percentages are formatted with format strings looked up by resource id, and access-level
 * breakdowns become counter and chart entries. Every property reads the stats again on each
 * access, so results follow the current values of the ShareStats object shared with the base class
 * rather than a cached copy.
 */
using System.Collections.Generic;
using System.Linq;
using PermissionsReporter.Model.Stats;

public sealed class ShareStatsView : AccumulatorViewModel
{
    /// <summary>
    /// Resource ids passed to ResourceStringLoader.GetString; the first is written as a sum but is
    /// still a single constant id.
    /// </summary>
    private const int CountFormatId = 401144504 + 200;
    private const int AverageFormatId = 401144510;
    private const int PercentageFormatId = 401183010;
    private const int PercentSuffixId = 401138628;
    private const int ReadOnlyLabelId = 401125136;
    private const int ChangeLabelId = 401125125;
    private const int FullControlLabelId = 401128549;

    private readonly ShareStats _stats;

    /// <summary>
    /// Starts from a fresh ShareStats instance; the same object goes to the base class and to
    /// _stats.
    /// </summary>
    public ShareStatsView() : this(new ShareStats())
    {
    }

    public ShareStatsView(ShareStats stats) : base(stats)
    {
        _stats = stats;
    }

    private static string FormatCount(int value)
    {
        return value.ToString(ResourceStringLoader.GetString(CountFormatId));
    }

    /// <summary>
    /// Formats the number with one resource format, then appends a separately loaded suffix string.
    /// </summary>
    private static string FormatPercentage(double value)
    {
        return value.ToString(ResourceStringLoader.GetString(PercentageFormatId)) +
               ResourceStringLoader.GetString(PercentSuffixId);
    }

    public string SharesWithEveryoneAccessLabel => FormatCount(_stats.SharesWithEveryoneAccess);

    public string SharesWithFullControlLabel => FormatCount(_stats.SharesWithFullControl);

    public string DirectUserAccessLabel => FormatCount(_stats.DirectUserAccessCount);

    public string DenyPermissionsLabel => FormatCount(_stats.DenyPermissionsCount);

    /// <summary>
    /// True when any of the four counters is above zero; for instance, DenyPermissionsCount = 1
    /// with the others at 0 is enough.
    /// </summary>
    public bool HasSecurityAlerts =>
        _stats.SharesWithEveryoneAccess > 0 || _stats.SharesWithFullControl > 0 ||
        _stats.DirectUserAccessCount > 0 || _stats.DenyPermissionsCount > 0;

    public string TotalSharesLabel => FormatCount(_stats.TotalShares);

    public string UniqueServersLabel => FormatCount(_stats.UniqueServers);

    public string UniqueOwnersLabel => FormatCount(_stats.UniqueOwners);

    /// <summary>
    /// Returned as is, without any format lookup.
    /// </summary>
    public string TopServerLabel => _stats.TopServer;

    public string AvgPermissionsPerShareLabel =>
        _stats.AvgPermissionsPerShare.ToString(ResourceStringLoader.GetString(AverageFormatId));

    /// <summary>
    /// Builds a new list on every read, with read-only, change and full-control counts in that
    /// fixed order; the third argument is always null.
    /// </summary>
    public List<CountedStat<string>> AccessLevelCounters =>
    [
        new CountedStat<string>(ResourceStringLoader.GetString(ReadOnlyLabelId), _stats.ReadOnlyShares, null),
        new CountedStat<string>(ResourceStringLoader.GetString(ChangeLabelId), _stats.ChangeShares, null),
        new CountedStat<string>(ResourceStringLoader.GetString(FullControlLabelId), _stats.FullControlShares, null)
    ];

    /// <summary>
    /// Same three counts in the same order as AccessLevelCounters, shaped as label and value pairs
    /// for a chart.
    /// </summary>
    public List<LabeledValue> AccessLevelChartData =>
    [
        new LabeledValue { Label = ResourceStringLoader.GetString(ReadOnlyLabelId), Value = _stats.ReadOnlyShares },
        new LabeledValue { Label = ResourceStringLoader.GetString(ChangeLabelId), Value = _stats.ChangeShares },
        new LabeledValue { Label = ResourceStringLoader.GetString(FullControlLabelId), Value = _stats.FullControlShares }
    ];

    public string ReadOnlySharesLabel => FormatCount(_stats.ReadOnlyShares);

    public string ChangeSharesLabel => FormatCount(_stats.ChangeShares);

    public string FullControlSharesLabel => FormatCount(_stats.FullControlShares);

    /// <summary>
    /// Raw percentages, unformatted, alongside the string label versions below.
    /// </summary>
    public double ReadOnlyPercentage => _stats.ReadOnlyPercentage;

    public double ChangePercentage => _stats.ChangePercentage;

    public double FullControlPercentage => _stats.FullControlPercentage;

    public string ReadOnlyPercentageLabel => FormatPercentage(_stats.ReadOnlyPercentage);

    public string ChangePercentageLabel => FormatPercentage(_stats.ChangePercentage);

    public string FullControlPercentageLabel => FormatPercentage(_stats.FullControlPercentage);

    public string GroupPrincipalsLabel => FormatCount(_stats.GroupPrincipals);

    public string UserPrincipalsLabel => FormatCount(_stats.UserPrincipals);

    public string WellKnownPrincipalsLabel => FormatCount(_stats.WellKnownPrincipalsCount);

    /// <summary>
    /// Copies each tuple's first item as the label and its second as the count into a new list on
    /// every read.
    /// </summary>
    public List<CountedStat<string>> TopPrincipals =>
        _stats.TopPrincipals.Select(entry => new CountedStat<string>(entry.Item1, entry.Item2, null)).ToList();

    public List<CountedStat<string>> TopServers =>
        _stats.TopServers.Select(entry => new CountedStat<string>(entry.Item1, entry.Item2, null)).ToList();
}
