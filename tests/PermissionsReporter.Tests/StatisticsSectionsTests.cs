using System.Collections.Generic;
using System.Linq;
using PermissionsReporter.Model.Stats;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// An export with the statistics options finds the statistics sections and includes
/// each by its flags. The sections count over the shared PermissionsStore, so this runs in the
/// Logger collection with the other tests of that singleton.
/// </summary>
[Collection("Logger")]
public class StatisticsSectionsTests
{
    private static PermissionsReportOptions Options(bool stats) =>
        new([], [], [], [], string.Empty,
            includeFolderData: true, includeOwnerData: false, includeFilePermissionsData: true, includeSharePermissionsData: true,
            includeEventLogData: false, includeFilePermissionsDiffData: false, includeOverexposedFilePermissions: false,
            includeNestedMemberData: false, separateCsvFieldsSemicolon: false, includeEmptyGroups: false, includeGroupSummaries: false,
            includeFolderStatsData: stats, includeFileStatsData: stats, includeShareStatsData: stats, includePrincipalsReport: true,
            includePrincipalDetails: false, includeGroupMembers: false, includeMemberOf: false, includePrincipalStatistics: stats,
            includePermissionsTableGroupMembers: false, includeSummarySheet: false);

    [Fact]
    public void ExportIncludesTheStatisticsSectionsByTheirOptions()
    {
        PermissionsStore.GetInstance().ResetStore();

        List<ReportSection> sections = ReportSections.GetSections(Options(true));

        Assert.Equal([typeof(FolderStats), typeof(FileStats), typeof(PrincipalStats), typeof(ShareStats)], sections.Select(s => s.GetType()));
        Assert.Empty(ReportSections.GetSections(Options(false)));
    }
}
