using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model.Stats;
using PermissionsReporter.CoreStd.Utility;

/// <summary>
/// Summary counters across all scanned items and data tracking.
/// </summary>
public sealed class FileStatsViewModel : AccumulatorViewModel
{
    private readonly FileStats model;

    public FileStatsViewModel(FileStats model) : base(model)
    {
        this.model = model;
    }

    #region Properties

    /// <summary>
    /// Gets the total number of files added.
    /// </summary>
    public long FileCount => model.FileCount;

    /// <summary>
    /// Gets the files reported.
    /// </summary>
    public long FilesReported => model.FilesReported;

    /// <summary>
    /// Gets the total size of all scanned items in bytes.
    /// </summary>
    public long TotalScannedSize => model.TotalScannedSize;

    /// <summary>
    /// Gets the total size of all scanned items, formatted for display.
    /// </summary>
    public string TotalScannedSizeFormatted => WindowsApi.GetFileSizeString(TotalScannedSize);

    /// <summary>
    /// Gets the total size of all items that were reported as exposed, in bytes.
    /// </summary>
    public long TotalReportedSize => model.TotalReportedSize;

    /// <summary>
    /// Gets the total reported size, formatted for display.
    /// </summary>
    public string TotalReportedSizeFormatted => WindowsApi.GetFileSizeString(TotalReportedSize);

    /// <summary>
    /// Gets the percentage of reported items relative to total scanned, in bytes.
    /// </summary>
    public double ReportedSizePercentage => model.ReportedSizePercentage;

    /// <summary>
    /// Gets the percentage of exposed size rounded with the % symbol.
    /// </summary>
    public string ReportedSizePercentageFormatted => ReportedSizePercentage.ToString(@"0.##") + "%";

    /// <summary>
    /// Gets the count of items with non-inherited permissions.
    /// </summary>
    public long NonInheritedFileCount => model.NonInheritedFileCount;

    /// <summary>
    /// Gets the number of items classified as overexposed.
    /// </summary>
    public long OverExposedFileCount => model.OverExposedFileCount;

    /// <summary>
    /// Gets the count of items with permissions differing from their immediate parent.
    /// </summary>
    public long PermissionsDifferingFromParent => model.PermissionsDifferingFromParent;

    /// <summary>
    /// Gets access patterns grouped by time since last access (recent → long-term).
    /// </summary>
    public List<CountedStat<string>> FilesByAge =>
        [.. model
            .FilesByAge
            .OrderBy((e) => GetAgeThreshold(e.Key))
            .Select((e) => new CountedStat<string>(e.Key, e.Value, null))
        ];

    /// <summary>
    /// Gets file counts grouped by last modified year.
    /// </summary>
    public List<CountedStat<int>> FilesByYear =>
        [.. model
            .FilesByYear.Select((e) => new CountedStat<int>(e.Key, e.Value, null))
            .OrderBy((e) => e.Stat)
        ];

    /// <summary>
    /// Gets file counts grouped by file extension.
    /// </summary>
    public List<CountedStat<string>> FilesByExtension =>
        [.. model
            .FilesByExtension
            .Select((e) => new CountedStat<string>(e.Key, e.Value, null))
            .OrderBy((e) => e.Stat)
        ];

    /// <summary>
    /// Gets file counts of the top folders, ordered by path.
    /// </summary>
    public List<CountedStat<string>> TopFolders =>
        [.. model
            .TopFolders
            .Select((e) => new CountedStat<string>(e.Key.FullPath, e.Value, null))
            .OrderBy((e) => e.Stat)
        ];

    #endregion

    #region Methods

    /// <summary>
    /// Gets the span of the age bucket with the specified label.
    /// </summary>
    /// <param name="label">The label.</param>
    /// <returns>The span, or 999 if no bucket has the label.</returns>
    private static int GetAgeThreshold(string label)
    {
        // Labels that no bucket matches get 999, which sorts them after the known buckets,
        // provided every real span is below 999.
        return AgeBucketCatalog.GetInstance().GetAgeBuckets().FirstOrDefault((e) => e.Label == label)?.GetSpan() ?? 999;
    }

    #endregion
}
