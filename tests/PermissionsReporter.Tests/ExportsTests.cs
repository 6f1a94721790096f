using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model.Columns;
using Views;
using Xunit;
using Dispatcher = Views.ReportExporter;

namespace PermissionsReporter.Tests;

/// <summary>
/// Jobs 19, 20 and 27: the export dispatcher and its writers over the (empty) in-memory store, the
/// export configuration saved and loaded back, the principals section shared by the writers, and
/// the statistics text and age buckets.
/// </summary>
public class ExportsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("exports-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private static Dispatcher CreateExporter(IEnumerable<FolderPermissionsColumn> folderColumns) =>
        new(folderColumns, FilePermissionsColumn.CreateAll(), SharePermissionsOption.GetAllOptions(), OwnerReportColumnOption.GetAllOptions());

    private static void Export(Dispatcher exporter, string path, Dispatcher.ExportFileFormat format) =>
        exporter.Export(path, format, true, false, false, false, false, false,
            HtmlReportExporter.HTMLExportMode.Table, PdfExportSettings.PdfPageSize.A4, PdfExportSettings.PdfPageOrientation.Landscape,
            false, false, false, false, false, false, false, false, false, false, false, false, false, false, false,
            new Progress<ScanTarget>());

    // Job 19: the dispatcher picks the CSV writer, writes to a temp file and moves it over the target.
    [Fact]
    public void CsvExportWritesTheChosenFolderColumnsAsHeader()
    {
        var columns = new[] { FolderPermissionsColumnEnum.Path, FolderPermissionsColumnEnum.AccountName }
            .Select(static c => new FolderPermissionsColumn(c)).ToList();
        var path = Path.Combine(_dir, "report.csv");

        Export(CreateExporter(columns), path, Dispatcher.ExportFileFormat.Csv);

        var header = File.ReadLines(path).First();
        Assert.Contains(columns[0].ColumnDescription, header);
        Assert.Contains(columns[1].ColumnDescription, header);
        Assert.Single(Directory.GetFiles(_dir));
    }

    [Theory]
    [InlineData(".PDF", Dispatcher.ExportFileFormat.Pdf)]
    [InlineData(".jsonl", Dispatcher.ExportFileFormat.Json)]
    [InlineData(".xlsx", Dispatcher.ExportFileFormat.Excel)]
    [InlineData(".txt", Dispatcher.ExportFileFormat.Unknown)]
    public void ParseFormatMapsExtensionsIgnoringCase(string extension, Dispatcher.ExportFileFormat expected)
    {
        Assert.Equal(expected, Dispatcher.ParseFormat(extension));
    }

    [Fact]
    public void ExportRefusesBadRequestsBeforeWriting()
    {
        var exporter = CreateExporter([]);

        Assert.Throws<ArgumentException>(() => Export(exporter, Path.Combine(_dir, "noextension"), Dispatcher.ExportFileFormat.Xml));
        Assert.Throws<InvalidOperationException>(() => Export(exporter, Path.Combine(_dir, "r.csv"), Dispatcher.ExportFileFormat.Csv));
        Assert.Throws<InvalidEnumArgumentException>(() => Export(exporter, Path.Combine(_dir, "r.txt"), Dispatcher.ExportFileFormat.Unknown));
        Assert.Empty(Directory.GetFiles(_dir));
    }

    private static SecurityPrincipalDetails Principal(string name, SecurityPrincipalInfo.SidType type) =>
        new(new SecurityPrincipalInfo { AccountName = name, Type = type }, string.Empty);

    [Fact]
    public void PrincipalCatalogLeavesOutEmptyGroupsUnlessAsked()
    {
        var emptyGroup = Principal("Empty", SecurityPrincipalInfo.SidType.Group);
        var user = Principal("User", SecurityPrincipalInfo.SidType.User);

        Assert.False(PrincipalCatalog.ShouldInclude(emptyGroup, false));
        Assert.True(PrincipalCatalog.ShouldInclude(emptyGroup, true));
        Assert.True(PrincipalCatalog.ShouldInclude(user, false));
    }

    [Fact]
    public void PrincipalCatalogListsNestedMembersOnlyWhenAskedAndCountsThemForGroupsOnly()
    {
        var group = Principal("Group", SecurityPrincipalInfo.SidType.Group);
        var direct = Principal("b-direct", SecurityPrincipalInfo.SidType.User);
        var nested = Principal("a-nested", SecurityPrincipalInfo.SidType.User);
        nested.IsNestedMember = true;
        group.AddGroupMembers([direct, nested]);

        Assert.Equal(["b-direct"], PrincipalCatalog.GetMembers(group, false).Select(static m => m.AccountName));
        Assert.Equal(["a-nested", "b-direct"], PrincipalCatalog.GetMembers(group, true).Select(static m => m.AccountName));

        var groupRow = PrincipalCatalog.GetCompactRow(group, true);
        Assert.Equal(PrincipalCatalog.GetCompactHeaders().Length, groupRow.Length);
        Assert.Equal("2", groupRow[^2]);
        Assert.Equal(string.Empty, PrincipalCatalog.GetCompactRow(direct, true)[^2]);
        Assert.Equal(PrincipalCatalog.GetDetailsHeaders().Length, PrincipalCatalog.GetDetailsRow(group, false).Length);
    }

    // Job 27: statistics as copied text.
    private sealed class OneTableSection : ReportSection
    {
        public string SectionName => "Folders";
        public string SectionId => "folders";
        public bool IncludeByDefault => true;
        public int ExportPriority => 0;
        public IEnumerable<(string, string)> GetSimpleMetrics() => [];

        public IEnumerable<PermissionGroup> GetDetailedMetrics()
        {
            var table = new ReportTable();
            table.SetValues(["Name", "N"]);
            table.SetGroups([["alpha", "12345"], ["b", "1"]]);
            var group = new PermissionGroup();
            group.SetName("Depth");
            group.SetItems([
                new ReportField { Label = "Total:", Value = "3", Type = VisualizationKind.KeyValue },
                new ReportField { Type = VisualizationKind.Table, Details = table },
                new ReportField { Type = VisualizationKind.Table },
            ]);
            return [group];
        }
    }

    [Fact]
    public void FormatReportPadsTableColumnsToTheWidestCell()
    {
        var lines = ReportFormatter.FormatReport(new OneTableSection()).Replace("\r\n", "\n").Split('\n');

        Assert.Equal("FOLDERS", lines[1]);
        Assert.Contains("Depth:", lines);
        Assert.Contains("  Total: 3", lines);
        Assert.Contains("  Name  | N    ", lines);
        Assert.Contains("  ------+------", lines);
        Assert.Contains("  alpha | 12345", lines);
        Assert.Contains("  b     | 1    ", lines);
    }

    [Theory]
    [InlineData(-10, 0)]
    [InlineData(182, 0)]
    [InlineData(183, 1)]
    [InlineData(1826, 4)]
    public void AgeBucketsAreInclusiveAndClampNegativeAges(int ageDays, int expectedIndex)
    {
        var catalog = AgeBucketCatalog.GetInstance();

        Assert.Same(catalog.GetAgeBuckets()[expectedIndex], catalog.FindBucket(ageDays));
    }
}
