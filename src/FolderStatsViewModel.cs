/*
 * Presents a FolderStats snapshot to views. Raw counts and averages pass straight through, while
 * other properties turn them into display strings or into lists of enum-keyed counts with readable
 * descriptions. Every property reads stats again on each access, so nothing is cached and each
 * list is rebuilt on every get.
 */
using System.Globalization;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Stats;
using PermissionsReporter.Strings;

public sealed class FolderStatsViewModel(FolderStats stats) : AccumulatorViewModel(stats)
{
    public long FolderCount => stats.FolderCount;
    public long PermissionCount => stats.PermissionCount;
    public long TotalFileSize => stats.TotalFileSize;

    public string TotalFileSizeFormatted => WindowsApi.GetFileSizeString(TotalFileSize);

    /// <summary>
    /// This value comes from the global Project instance, not from the stats snapshot that feeds
    /// the other properties.
    /// </summary>
    public int ProjectActiveFolderCount => PermissionsReporter.Model.Project.Instance.ActiveFolderCount;

    public int MaxFolderDepth => stats.MaxFolderDepth;
    public double AverageFolderDepth => stats.AverageFolderDepth;

    /// <summary>
    /// The "0.##" format keeps at most two decimals and drops trailing zeros, so 3.456 becomes
    /// "3.46" and 2.0 becomes "2", using the current culture.
    /// </summary>
    public string AverageFolderDepthFormatted => AverageFolderDepth.ToString("0.##");

    public double AveragePermissionsPerFolder => stats.AveragePermissionsPerFolder;

    public string AveragePermissionsPerFolderFormatted => AveragePermissionsPerFolder.ToString("0.##");

    public int MaxPermissionsOnFolder => stats.MaxPermissionsOnFolder;
    public string MaxPermissionsFolderPath => stats.MaxPermissionsFolderPath;

    /// <summary>
    /// MaxWithAverageFormat receives the maximum as a grouped integer plus the average string; in
    /// an en-US culture a maximum of 12345 is shown as "12,345".
    /// </summary>
    public string FolderDepthFormatted =>
            string.Format(CultureInfo.CurrentCulture, StatsStrings.MaxWithAverageFormat,
                $"{MaxFolderDepth:#,0}", AverageFolderDepthFormatted);

    public string PermissionsPerFolderFormatted =>
            string.Format(CultureInfo.CurrentCulture, StatsStrings.MaxWithAverageFormat,
                $"{MaxPermissionsOnFolder:#,0}", AveragePermissionsPerFolderFormatted);

    /// <summary>
    /// Each entry pairs an enum key and its count with a formatter that returns the enum's
    /// description text.
    /// </summary>
    public List<CountedStat<BasicPermissionType>> BasicPermissionTypeCounts =>
            [.. stats.BasicPermissionTypeCounts.Select(
                static count => new CountedStat<BasicPermissionType>(
                    count.Key,
                    count.Value,
                    static type => EnumHelper.GetEnumDescription(type)))];

    public List<CountedStat<ApplyScope>> ApplyScopeCounts =>
            [.. stats.ApplyScopeCounts.Select(
                static count => new CountedStat<ApplyScope>(
                    count.Key,
                    count.Value,
                    static scope => EnumHelper.GetEnumDescription(scope)))];

    public List<CountedStat<FilterRulePreset>> FilterRulePresetCounts =>
            [.. stats.FilterRulePresetCounts.Select(
                static count => new CountedStat<FilterRulePreset>(
                    count.Key,
                    count.Value,
                    static preset => EnumHelper.GetEnumDescription(preset)))];
}
