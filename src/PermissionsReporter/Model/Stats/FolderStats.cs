/*
 * Gathers folder-level statistics from the shared PermissionsStore singleton and presents them as
 * a report section. Accumulate first calls Reset to zero every figure and reseed the counter
 * dictionaries. It then reads totals from the store, walks every folder tree depth-first for depth
 * and per-folder permission maxima, copies selected filter-rule counts, and tallies permission
 * entries by basic type and apply scope. GetSimpleMetrics and GetDetailedMetrics only read the
 * stored figures, so they show zeros until Accumulate has run. Both are lazy iterators, so their
 * values reflect the properties at the moment the caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Stats;
using Views;
using PermissionsReporter.Core.Utility;

namespace PermissionsReporter.Model.Stats;

/// <summary>
/// Holds one snapshot of folder statistics that can be rebuilt in place, since Accumulate
/// overwrites all values rather than adding to earlier ones.
/// </summary>
public class FolderStats : IAccumulator, ReportSection
{
    public string MaxPermissionsFolderPath { get; set; } = string.Empty;
    /// <summary>
    /// Reset seeds every BasicPermissionType with zero, so the distribution table also lists types
    /// that never occur.
    /// </summary>
    public Dictionary<BasicPermissionType, long> BasicPermissionTypeCounts { get; set; } = new();
    public Dictionary<ApplyScope, long> ApplyScopeCounts { get; set; } = new();
    /// <summary>
    /// After Reset this holds only the presets in AffectingRulePresets, each starting at zero.
    /// </summary>
    public Dictionary<FilterRulePreset, long> FilterRulePresetCounts { get; set; } = new();

    public FolderStats()
    {
        // The dictionaries already exist from their initializers before this body runs, so Reset
        // can clear and reseed them.
        Reset();
    }

    public long FolderCount { get; set; }
    public long PermissionCount { get; set; }
    public long TotalFileSize { get; set; }
    public int MaxFolderDepth { get; set; }
    public double AverageFolderDepth { get; set; }
    public double AveragePermissionsPerFolder { get; set; }
    public int MaxPermissionsOnFolder { get; set; }

    /// <summary>
    /// Expression-bodied, so a new list is built on each access. It decides both which presets
    /// Reset seeds and which filter statistics Accumulate copies.
    /// </summary>
    private static List<FilterRulePreset> AffectingRulePresets =>
    [
        FilterRulePreset.FoldersNotInheritingPermissions,
        FilterRulePreset.NonInheritedPermissions,
        FilterRulePreset.PermissionsExplicitlyAllowingAccess,
        FilterRulePreset.PermissionsExplicitlyDenyingAccess,
        FilterRulePreset.FoldersWithPermissionsNotMatchingParent,
        FilterRulePreset.FoldersWithInconsistentInheritedPermissions,
        FilterRulePreset.FoldersWithStaleInheritedPermissions,
        FilterRulePreset.PermissionsAllowingFullControlEveryone
    ];

    public void Accumulate()
    {
        // Clearing first means calling Accumulate twice gives the same figures instead of doubling
        // the counters.
        Reset();
        FolderCount = PermissionsStore.GetInstance().GetFolderCount();
        TotalFileSize = PermissionsStore.GetInstance().GetTotalBytes();
        PermissionCount = PermissionsStore.GetInstance().SumVisibleEntries(true);

        long depthSum = 0;
        int maxDepth = 0;
        int maxPermsCount = 0;
        string maxPermsFolder = string.Empty;

        foreach (FolderNode rootFolder in PermissionsStore.GetInstance().RootFolderNodes)
        {
            // The running totals are passed by ref, so one set of variables spans all root trees.
            // For example, two roots each holding one folder at depth 1 give depthSum 2 and
            // maxDepth 1.
            AccumulateStructuralMetrics(rootFolder, ref depthSum, ref maxDepth, ref maxPermsCount, ref maxPermsFolder);
        }

        MaxFolderDepth = maxDepth;
        // The guard makes an empty store yield 0.0 instead of NaN. For example, folders at depths
        // 0, 1, 1 and 2 give depthSum 4 over FolderCount 4, an average of 1.0. FolderCount comes
        // from the store, not from the walk.
        AverageFolderDepth = FolderCount > 0 ? (double)depthSum / FolderCount : 0.0;
        // For example, 10 permissions across 4 folders gives 2.5.
        AveragePermissionsPerFolder = FolderCount > 0 ? (double)PermissionCount / FolderCount : 0.0;
        MaxPermissionsOnFolder = maxPermsCount;
        MaxPermissionsFolderPath = maxPermsFolder;

        // Analyze Filter Stats
        foreach (var stat in PermissionsStore.GetInstance().FilterStats.GetGeneralEntries().Where(e => AffectingRulePresets.Contains(e.GetPreset())))
        {
            // This is plain assignment, not addition, so if the store reports a preset more than
            // once, the last count wins. Presets outside the list are skipped, so no new keys
            // appear.
            FilterRulePresetCounts[stat.GetPreset()] = stat.Count;
        }

        // Analyze Permission Entries
        foreach (var entry in PermissionsStore.GetInstance().EnumerateEntries(false, true))
        {
            // Accumulate BasicPermissionTypeCounts
            foreach (BasicPermissionType bpt in entry.GetBasicPermissions())
            {
                // One entry can carry several basic types, so the sum of these counts can exceed
                // the number of entries. GetValueOrDefault starts any unseeded key at zero.
                BasicPermissionTypeCounts[bpt] = BasicPermissionTypeCounts.GetValueOrDefault(bpt) + 1;
            }

            // Accumulate ApplyScopeCounts
            ApplyScopeCounts[entry.GetApplyScope()] = ApplyScopeCounts.GetValueOrDefault(entry.GetApplyScope()) + 1;
        }
    }

    /// <summary>
    /// Runs a depth-first, pre-order walk over a folder and all its descendants, updating the
    /// caller's totals through the ref parameters.
    /// </summary>
    private static void AccumulateStructuralMetrics(FolderNode folder, ref long depthSum, ref int maxDepth, ref int maxPermsCount, ref string maxPermsFolder)
    {
        depthSum += folder.Depth;
        if (folder.Depth > maxDepth)
        {
            maxDepth = folder.Depth;
        }

        int count = folder.PermissionsNodeCount;
        // Strict greater-than keeps the first folder reached in walk order on ties. A tree where
        // every folder has zero permissions leaves the path empty.
        if (count > maxPermsCount)
        {
            maxPermsCount = count;
            maxPermsFolder = folder.FullPath;
        }

        // Recursion stops at folders whose HasFolderNodes is false.
        if (folder.HasFolderNodes)
        {
            foreach (FolderNode subFolder in folder.ChildFolderNodes)
            {
                AccumulateStructuralMetrics(subFolder, ref depthSum, ref maxDepth, ref maxPermsCount, ref maxPermsFolder);
            }
        }
    }

    /// <summary>
    /// Puts every scalar back to zero or empty and rebuilds the three counter dictionaries with
    /// zero entries.
    /// </summary>
    public void Reset()
    {
        FolderCount = 0;
        PermissionCount = 0;
        MaxFolderDepth = 0;
        AverageFolderDepth = 0.0;
        AveragePermissionsPerFolder = 0.0;
        MaxPermissionsOnFolder = 0;
        MaxPermissionsFolderPath = string.Empty;
        TotalFileSize = 0;

        // Only the affecting presets are seeded, so the security table can never list any other
        // preset.
        ResetCounterDictionary(FilterRulePresetCounts, filter: AffectingRulePresets.Contains);
        ResetCounterDictionary(BasicPermissionTypeCounts);
        ResetCounterDictionary(ApplyScopeCounts);
    }

    private static void ResetCounterDictionary<TEnum>(Dictionary<TEnum, long> dictionary, Func<TEnum, bool> filter = null) where TEnum : struct, Enum
    {
        // Clearing before seeding drops keys added since the last reset. Each enum value allowed
        // by the filter then gets a zero entry, and a null filter admits all of them.
        dictionary.Clear();
        foreach (var pt in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
        {
            if (filter == null || filter(pt))
            {
                dictionary[pt] = 0;
            }
        }
    }

    #region ReportSection Implementation

    public string SectionName => Strings.StatsStrings.FolderPermissionsStatisticsSection;
    /// <summary>
    /// Unlike SectionName, this is looked up by numeric resource id through ResourceStringLoader
    /// rather than taken from StatsStrings.
    /// </summary>
    public string SectionId => ResourceStringLoader.GetString(401137277);
    public bool IncludeByDefault => true;
    public int ExportPriority => 100;

    /// <summary>
    /// Yields label/value pairs lazily. N0 formats with the current culture's group separators, for
    /// example 12345 as "12,345" in en-US, and F1 rounds to one decimal.
    /// </summary>
    public IEnumerable<(string, string)> GetSimpleMetrics()
    {
        yield return (Strings.StatsStrings.TotalFolders, $"{FolderCount:N0}");
        yield return (Strings.StatsStrings.TotalPermissions, $"{PermissionCount:N0}");
        yield return (Strings.StatsStrings.TotalDataSize, FormatBytes(TotalFileSize));
        yield return (Strings.StatsStrings.MaxFolderDepthShort, $"{MaxFolderDepth:N0}");
        yield return (Strings.StatsStrings.AvgFolderDepthShort, $"{AverageFolderDepth:F1}");
        yield return (Strings.StatsStrings.AvgPermissionsPerFolder, $"{AveragePermissionsPerFolder:F1}");
        yield return (Strings.StatsStrings.MaxPermissionsOnFolder, $"{MaxPermissionsOnFolder:N0}");
        // This line is left out when no folder has any permission, since the path then stays
        // empty.
        if (!string.IsNullOrEmpty(MaxPermissionsFolderPath))
        {
            yield return (Strings.StatsStrings.FolderWithMostPermissions, MaxPermissionsFolderPath);
        }
    }

    /// <summary>
    /// Yields up to five groups in a fixed order: overview and structure always, then the type,
    /// scope and security tables when their conditions hold.
    /// </summary>
    public IEnumerable<PermissionGroup> GetDetailedMetrics()
    {
        var overview = new PermissionGroup();
        overview.SetName(Strings.StatsStrings.FolderOverviewSection);
        overview.SetItems(new List<ReportField>
        {
            new ReportField { Label = Strings.StatsStrings.TotalFolders, Value = $"{FolderCount:N0}" },
            new ReportField { Label = Strings.StatsStrings.TotalPermissions, Value = $"{PermissionCount:N0}" },
            new ReportField { Label = Strings.StatsStrings.TotalDataSize, Value = FormatBytes(TotalFileSize) },
            new ReportField { Label = Strings.StatsStrings.AvgPermissionsPerFolder, Value = $"{AveragePermissionsPerFolder:F1}" }
        });
        yield return overview;

        var structure = new PermissionGroup();
        structure.SetName(Strings.StatsStrings.FolderStructureSection);
        // Unlike GetSimpleMetrics, this group keeps the folder path row even when the path is
        // empty.
        structure.SetItems(new List<ReportField>
        {
            new ReportField { Label = Strings.StatsStrings.MaximumFolderDepth, Value = $"{MaxFolderDepth:N0}" },
            new ReportField { Label = Strings.StatsStrings.AverageFolderDepth, Value = $"{AverageFolderDepth:F1}" },
            new ReportField { Label = Strings.StatsStrings.MaxPermissionsOnSingleFolder, Value = $"{MaxPermissionsOnFolder:N0}" },
            new ReportField { Label = Strings.StatsStrings.FolderWithMostPermissions, Value = MaxPermissionsFolderPath }
        });
        yield return structure;

        // Because Reset seeds every enum value, this holds whenever the enum has members, so rows
        // with zero counts appear in the table too.
        if (BasicPermissionTypeCounts.Count > 0)
        {
            var typeGroup = new PermissionGroup();
            typeGroup.SetName(Strings.StatsStrings.PermissionTypeDistributionSection);
            var typeTable = new ReportTable();
            typeTable.SetValues(new List<string> { Strings.StatsStrings.PermissionType, Strings.CommonStrings.Count });
            // Rows are sorted by count, highest first. OrderByDescending is stable, so ties keep
            // the dictionary's enumeration order.
            typeTable.SetGroups(BasicPermissionTypeCounts
                .OrderByDescending(e => e.Value)
                .Select(e => new List<string> { e.Key.ToString(), e.Value.ToString("N0") })
                .ToList());
            typeGroup.SetItems(new List<ReportField>
            {
                new ReportField
                {
                    Label = Strings.StatsStrings.PermissionTypesSubLabel,
                    Type = VisualizationKind.Table,
                    Details = typeTable
                }
            });
            yield return typeGroup;
        }

        if (ApplyScopeCounts.Count > 0)
        {
            var scopeGroup = new PermissionGroup();
            scopeGroup.SetName(Strings.StatsStrings.ApplyScopeDistributionSection);
            var scopeTable = new ReportTable();
            scopeTable.SetValues(new List<string> { Strings.StatsStrings.Scope, Strings.CommonStrings.Count });
            scopeTable.SetGroups(ApplyScopeCounts
                .OrderByDescending(e => e.Value)
                .Select(e => new List<string> { e.Key.ToString(), e.Value.ToString("N0") })
                .ToList());
            scopeGroup.SetItems(new List<ReportField>
            {
                new ReportField
                {
                    Label = Strings.StatsStrings.ScopeTypesSubLabel,
                    Type = VisualizationKind.Table,
                    Details = scopeTable
                }
            });
            yield return scopeGroup;
        }

        // Unlike the other tables, this group appears only when some preset has a nonzero count,
        // and rows with zero counts are dropped.
        if (FilterRulePresetCounts.Any(e => e.Value > 0))
        {
            var securityGroup = new PermissionGroup();
            securityGroup.SetName(Strings.StatsStrings.SecurityIndicatorsSection);
            var securityTable = new ReportTable();
            securityTable.SetValues(new List<string> { Strings.StatsStrings.Indicator, Strings.CommonStrings.Count });
            securityTable.SetGroups(FilterRulePresetCounts.Where(e => e.Value > 0).OrderByDescending(e => e.Value).Select(e => new List<string>
            {
                FormatFilterRulePreset(e.Key),
                e.Value.ToString("N0")
            }).ToList());
            securityGroup.SetItems(new List<ReportField>
            {
                new ReportField
                {
                    Label = Strings.StatsStrings.SecurityMetricsSubLabel,
                    Type = VisualizationKind.Table,
                    Details = securityTable
                }
            });
            yield return securityGroup;
        }
    }

    /// <summary>
    /// Delegates size formatting to WindowsApi.GetFileSizeString, so both metric views show
    /// identical text for TotalFileSize.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        return WindowsApi.GetFileSizeString(bytes);
    }

    /// <summary>
    /// Maps presets to localized labels. Presets without a case here, such as
    /// FoldersWithInconsistentInheritedPermissions and FoldersWithStaleInheritedPermissions, fall
    /// through to their enum name.
    /// </summary>
    private static string FormatFilterRulePreset(FilterRulePreset preset)
    {
        return preset switch
        {
            FilterRulePreset.FoldersNotInheritingPermissions => Strings.StatsStrings.FoldersNotInheritingPermissions,
            FilterRulePreset.NonInheritedPermissions => Strings.StatsStrings.NonInheritedPermissions,
            FilterRulePreset.PermissionsExplicitlyAllowingAccess => Strings.StatsStrings.ExplicitAllowPermissions,
            FilterRulePreset.PermissionsExplicitlyDenyingAccess => Strings.StatsStrings.ExplicitDenyPermissions,
            FilterRulePreset.FoldersWithPermissionsNotMatchingParent => Strings.StatsStrings.PermissionsNotMatchingParent,
            FilterRulePreset.PermissionsAllowingFullControlEveryone => Strings.StatsStrings.FullControlToEveryone,
            _ => preset.ToString()
        };
    }

    #endregion
}
