using System;
using System.Collections.Generic;
using System.Linq;
using PermissionsReporter.Streams.Email;
using PermissionsReporter.Strings;
using Views;

namespace PermissionsReporter.Model.Stats
{
    /// <summary>
    /// Tracks and holds statistical data about the files found across the entire scan.
    ///
    /// This class monitors metrics such as counts of files with non-inherited permissions,
    /// over-exposed files, files whose permissions differ from their parent and the
    /// distribution of files by age, year, extension and folder.
    /// </summary>
    public class FileStats : IAccumulator, ReportSection
    {
        private const int _topEntryCount = 25;

        #region Properties

        /// <summary>
        /// Gets or sets the number of files scanned.
        /// </summary>
        public long FileCount { get; set; }

        /// <summary>
        /// Gets or sets the total number of files reported.
        /// </summary>
        public long FilesReported { get; set; }

        /// <summary>
        /// Gets or sets the total number of bytes scanned across all files.
        /// </summary>
        public long TotalScannedSize { get; set; }

        /// <summary>
        /// Gets or sets the total number of bytes reported across all files.
        /// </summary>
        public long TotalReportedSize { get; set; }

        /// <summary>
        /// Gets the percentage of total scanned bytes that were reported.
        /// </summary>
        public double ReportedSizePercentage =>
            TotalScannedSize > 0 ? (double)TotalReportedSize / TotalScannedSize * 100 : 0;

        /// <summary>
        /// Gets or sets a dictionary mapping years to file counts.
        /// </summary>
        public Dictionary<int, long> FilesByYear { get; set; } = new Dictionary<int, long>();

        /// <summary>
        /// Gets or sets a dictionary mapping age ranges to file counts.
        /// </summary>
        public Dictionary<string, long> FilesByAge { get; set; } = new Dictionary<string, long>();

        /// <summary>
        /// Gets or sets a dictionary mapping file extensions to file counts.
        /// </summary>
        public Dictionary<string, long> FilesByExtension { get; set; } =
            new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets or sets the top folders by file count.
        /// </summary>
        public Dictionary<FolderNode, long> TopFolders { get; set; } =
            new Dictionary<FolderNode, long>();

        /// <summary>
        /// Gets or sets the count of files with non-inherited permissions.
        /// </summary>
        public long NonInheritedFileCount { get; set; }

        /// <summary>
        /// Gets or sets the count of over-exposed files.
        /// </summary>
        public long OverExposedFileCount { get; set; }

        /// <summary>
        /// Gets or sets the count of files with permissions differing from parent.
        /// </summary>
        public long PermissionsDifferingFromParent { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Accumulate statistics from the scanned files.
        /// </summary>
        public void Accumulate()
        {
            // Reset does not clear FileCount or FilesReported; both are overwritten just below, so
            // calling Accumulate again starts from zero rather than adding on top of the last run.
            Reset();
            FileCount = PermissionsStore.GetInstance().GetFileCount();
            TotalScannedSize = PermissionsStore.GetInstance().GetTotalBytes();
            // FilesReported counts principal entries, the same sequence walked below, so every
            // per-file counter is a subset of it.
            FilesReported = PermissionsStore.GetInstance().GetPrincipalEntries().Count;
            // TotalReportedSize is never raised in this method, so ReportedSizePercentage stays 0
            // after Accumulate.
            TotalReportedSize = 0;

            AgeBucketCatalog ageRanges = AgeBucketCatalog.GetInstance();

            // Seeding every bucket with 0 makes each ++ below land on an existing key, and keeps
            // the bucket order from the catalog. Without it the first increment per bucket would
            // throw KeyNotFoundException.
            foreach (GridCell bucket in ageRanges.GetAgeBuckets())
            {
                FilesByAge[bucket.Label] = 0;
            }

            foreach (FileAccessNode file in PermissionsStore.GetInstance().GetPrincipalEntries())
            {
                if (!file.IsInherited)
                {
                    NonInheritedFileCount++;
                }
                if (file.IsOverExposed)
                {
                    OverExposedFileCount++;
                }
                if (file.HasDiffPermissions)
                {
                    PermissionsDifferingFromParent++;
                }

                if (file.Modified.HasValue)
                {
                    // Truncates toward zero, so a file modified 23 hours ago counts as 0 days. A
                    // timestamp in the future gives a negative day count, which FindBucket must
                    // accept.
                    int daysSinceModified = (int)(DateTime.Now - file.Modified.Value).TotalDays;
                    GridCell bucket = ageRanges.FindBucket(daysSinceModified);
                    // The label from FindBucket must match one seeded above; a bucket whose label
                    // is not in GetAgeBuckets throws here.
                    FilesByAge[bucket.Label]++;

                    int year = file.Modified.Value.Year;
                    // TryAdd inserts 1 for the first file of a year; only on later files does the
                    // indexer increment, so each file is counted once.
                    if (!FilesByYear.TryAdd(year, 1))
                    {
                        FilesByYear[year]++;
                    }
                }
                else
                {
                    // Files with no modified date go to the unknown bucket and are left out of
                    // FilesByYear, so the year totals can be lower than FilesReported.
                    GridCell bucket = ageRanges.FindUnknownBucket();
                    FilesByAge[bucket.Label]++;
                }

                // Extension keys compare case-insensitively, so ".PDF" and ".pdf" share one count.
                if (!FilesByExtension.TryAdd(file.GetExtensionOrNotSet(), 1))
                {
                    FilesByExtension[file.GetExtensionOrNotSet()]++;
                }

                // Files without a parent are counted in every other statistic but never in
                // TopFolders.
                if (file.Parent != null && !TopFolders.TryAdd(file.Parent, 1))
                {
                    TopFolders[file.Parent]++;
                }
            }

            // Only the 25 largest extensions survive; the rest are dropped here, so the extension
            // table never reflects the full count. Rebuilding the dictionary replaces the
            // instance, so the comparer must be passed again or keys differing only by case would
            // stop merging. Ties at the cutoff fall in whatever order the sort meets them.
            FilesByExtension = FilesByExtension.OrderByDescending(e => e.Value)
                .Take(_topEntryCount)
                .ToDictionary(e => e.Key, e => e.Value, StringComparer.OrdinalIgnoreCase);
            // Same top-25 trim for folders. FolderNode is keyed by its own equality, so two nodes
            // for one path only merge if that type makes them equal.
            TopFolders = TopFolders.OrderByDescending(e => e.Value)
                .Take(_topEntryCount)
                .ToDictionary(e => e.Key, e => e.Value);
        }

        /// <summary>
        /// Resets the size and permission counters to 0 and clears the distributions.
        /// </summary>
        public void Reset()
        {
            TotalScannedSize = 0;
            TotalReportedSize = 0;
            NonInheritedFileCount = 0;
            OverExposedFileCount = 0;
            PermissionsDifferingFromParent = 0;

            FilesByYear.Clear();
            FilesByAge.Clear();
            FilesByExtension.Clear();
            TopFolders.Clear();
        }

        #endregion

        #region ReportSection Implementation

        /// <summary>
        /// Gets the section name for display in UI and exports.
        /// </summary>
        public string SectionName => StatsStrings.FilePermissionsStatisticsSection;

        /// <summary>
        /// Gets the unique identifier for group in email export.
        /// </summary>
        public string SectionId => EmailMessageContext.FileStatsPartId;

        /// <summary>
        /// Gets a value indicating whether this section should be included in export operations by default.
        /// </summary>
        public bool IncludeByDefault => true;

        /// <summary>
        /// Gets the priority order for an export.
        /// </summary>
        public int ExportPriority => 200;

        /// <summary>
        /// Gets simple key-value metrics summarizing the overall scan statistics.
        /// </summary>
        /// <returns>An enumerable collection of label-value pairs.</returns>
        public IEnumerable<(string, string)> GetSimpleMetrics()
        {
            // The order of these pairs sets the order of the summary lines.
            yield return (StatsStrings.TotalFilesScanned, $"{FileCount:N0}");
            yield return (StatsStrings.FilesWithPermissionConcerns, $"{FilesReported:N0}");
            yield return (StatsStrings.TotalDataScanned, FormatBytes(TotalScannedSize));
            yield return (StatsStrings.NonInheritedPermissions, $"{NonInheritedFileCount:N0}");
            yield return (StatsStrings.OverExposedFiles, $"{OverExposedFileCount:N0}");
            yield return (StatsStrings.PermissionsDifferingFromParent, $"{PermissionsDifferingFromParent:N0}");
        }

        /// <summary>
        /// Gets detailed metrics with table or chart data for comprehensive reporting.
        /// </summary>
        /// <returns>An enumerable collection of detailed statistical section data.</returns>
        public IEnumerable<PermissionGroup> GetDetailedMetrics()
        {
            PermissionGroup overview = new PermissionGroup();
            overview.SetName(StatsStrings.FileOverviewSection);
            overview.SetItems(new List<ReportField>
            {
                new ReportField { Label = StatsStrings.TotalFilesScanned, Value = $"{FileCount:N0}" },
                new ReportField { Label = StatsStrings.FilesWithPermissionConcerns, Value = $"{FilesReported:N0}" },
                new ReportField { Label = StatsStrings.TotalDataScanned, Value = FormatBytes(TotalScannedSize) }
            });
            yield return overview;

            PermissionGroup security = new PermissionGroup();
            security.SetName(StatsStrings.SecurityAnalysisSection);
            security.SetItems(new List<ReportField>
            {
                new ReportField { Label = StatsStrings.NonInheritedPermissions, Value = $"{NonInheritedFileCount:N0}" },
                new ReportField { Label = StatsStrings.OverExposedFiles, Value = $"{OverExposedFileCount:N0}" },
                new ReportField { Label = StatsStrings.PermissionsDifferingFromParent, Value = $"{PermissionsDifferingFromParent:N0}" }
            });
            yield return security;

            // The age table is skipped only when every bucket is 0; the zero rows are filtered out
            // when it is shown, so empty buckets never appear.
            if (FilesByAge.Any(e => e.Value > 0))
            {
                PermissionGroup ageGroup = new PermissionGroup();
                ageGroup.SetName(StatsStrings.FileAgeDistributionSection);
                ReportField ageField = new ReportField { Label = StatsStrings.FilesByAge, Type = VisualizationKind.Table };
                ReportTable ageTable = new ReportTable();
                ageTable.SetValues(new List<string> { StatsStrings.AgeRange, StatsStrings.FileCount });
                // Rows keep the seeded bucket order rather than being sorted by count.
                ageTable.SetGroups(FilesByAge.Where(e => e.Value > 0)
                    .Select(e => new List<string> { e.Key, $"{e.Value:N0}" })
                    .ToList());
                ageField.Details = ageTable;
                ageGroup.SetItems(new List<ReportField> { ageField });
                yield return ageGroup;
            }

            if (FilesByExtension.Count > 0)
            {
                PermissionGroup extensionGroup = new PermissionGroup();
                extensionGroup.SetName(StatsStrings.TopFileExtensionsSection);
                ReportField extensionField = new ReportField
                {
                    Label = string.Format(StatsStrings.TopExtensionsCountFormat, Math.Min(_topEntryCount, FilesByExtension.Count)),
                    Type = VisualizationKind.Table
                };
                ReportTable extensionTable = new ReportTable();
                extensionTable.SetValues(new List<string> { StatsStrings.Extension, StatsStrings.FileCount });
                extensionTable.SetGroups(FilesByExtension.Select(e => new List<string>
                {
                    string.IsNullOrEmpty(e.Key) ? StatsStrings.NoExtension : e.Key,
                    $"{e.Value:N0}"
                }).ToList());
                extensionField.Details = extensionTable;
                extensionGroup.SetItems(new List<ReportField> { extensionField });
                yield return extensionGroup;
            }

            if (TopFolders.Count > 0)
            {
                PermissionGroup folderGroup = new PermissionGroup();
                folderGroup.SetName(StatsStrings.TopFoldersByFileCountSection);
                ReportField folderField = new ReportField
                {
                    Label = string.Format(StatsStrings.TopFoldersCountFormat, Math.Min(_topEntryCount, TopFolders.Count)),
                    Type = VisualizationKind.Table
                };
                ReportTable folderTable = new ReportTable();
                folderTable.SetValues(new List<string> { StatsStrings.FolderPath, StatsStrings.FileCount });
                folderTable.SetGroups(TopFolders.Select(e =>
                    new List<string> { e.Key.FullPath, $"{e.Value:N0}" }).ToList());
                folderField.Details = folderTable;
                folderGroup.SetItems(new List<ReportField> { folderField });
                yield return folderGroup;
            }

            if (FilesByYear.Count > 0)
            {
                PermissionGroup yearGroup = new PermissionGroup();
                yearGroup.SetName(StatsStrings.FilesByModificationYearSection);
                ReportField yearField = new ReportField { Label = StatsStrings.FileDistributionByYearLabel, Type = VisualizationKind.Table };
                ReportTable yearTable = new ReportTable();
                yearTable.SetValues(new List<string> { StatsStrings.Year, StatsStrings.FileCount });
                // Years are listed newest first; the dictionary itself keeps no order.
                yearTable.SetGroups(FilesByYear.OrderByDescending(e => e.Key).Select(e =>
                    new List<string> { e.Key.ToString(), $"{e.Value:N0}" }).ToList());
                yearField.Details = yearTable;
                yearGroup.SetItems(new List<ReportField> { yearField });
                yield return yearGroup;
            }
        }

        /// <summary>
        /// Formats a byte value to a readable string.
        /// </summary>
        /// <param name="bytes">The number of bytes.</param>
        /// <returns>A formatted string representation of the file size.</returns>
        private static string FormatBytes(long bytes)
        {
            return Core.Utility.WindowsApi.GetFileSizeString(bytes);
        }

        #endregion
    }
}
