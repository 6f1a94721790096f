using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text.Json;
using System.Xml.Linq;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.Strings;
using Views;
using Xunit;
using Dispatcher = Views.ReportExporter;

namespace PermissionsReporter.Tests;

/// <summary>
/// Jobs 19, 20 and 27: the export dispatcher and its writers over an in-memory store, the
/// export configuration saved and loaded back, the principals section shared by the writers, and
/// the statistics text and age buckets.
/// The writers read the shared PermissionsStore and Logger, so these tests run in the Logger
/// collection, one at a time with the other tests of those singletons.
/// Writers that cannot run on the Linux test host: xlsx (the global ReportExporter holds WPF Colors),
/// PDF (its static colours come from WPF), HTML pages (numeric placeholder tag names, no
/// templates); the XML writer stops at folders (SecurityIdentifier comparison).
/// </summary>
[Collection("Logger")]
public class ExportsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("exports-tests").FullName;

    public void Dispose()
    {
        PermissionsStore.GetInstance().ResetStore();
        Directory.Delete(_dir, true);
    }

    // The store is filled as the report import fills it: each folder gets its permissions one at
    // a time, its visibility refreshed, then it is handed to the store. Only top-level folders:
    // adding a child folder goes through WPF's dispatcher.
    private static PermissionsStore Store(params FolderNode[] folders)
    {
        var store = PermissionsStore.GetInstance();
        store.ResetStore();
        foreach (var folder in folders)
        {
            folder.RefreshVisibility();
            store.AddRootFolderNode(folder);
        }

        return store;
    }

    private static FolderNode Folder(string path, params (string Account, FileSystemRights Rights, bool Allow, bool Inherited)[] entries)
    {
        var folder = new FolderNode(path, new DateTime(2024, 1, 2), null);
        foreach (var (account, rights, allow, inherited) in entries)
        {
            var node = new PermissionsNode(folder, new SecurityPrincipalDetails { AccountName = account, DisplayName = account, Type = SecurityPrincipalDetails.PrincipalType.User });
            node.SetRights(rights);
            node.SetApplyScope(ApplyScope.ThisFolderSubFoldersAndFiles);
            node.Allow = allow;
            node.IsInherited = inherited;
            folder.AddPermissionsNodes(new SingleItemList<PermissionsNode>(node), PermissionsStore.GetInstance().GetStatistics());
        }

        return folder;
    }

    private static List<FolderPermissionsColumn> FolderColumns(params FolderPermissionsColumnEnum[] columns) =>
        columns.Select(static c => new FolderPermissionsColumn(c)).ToList();

    private static Dispatcher CreateExporter(IEnumerable<FolderPermissionsColumn> folderColumns) =>
        new(folderColumns, FilePermissionsColumn.CreateAll(), SharePermissionsOption.GetAllOptions(), OwnerReportColumnOption.GetAllOptions());

    private static void Export(Dispatcher exporter, string path, Dispatcher.ExportFileFormat format) =>
        exporter.Export(path, format, true, false, false, false, false, false,
            HtmlReportExporter.HTMLExportMode.Table, PdfExportSettings.PdfPageSize.A4, PdfExportSettings.PdfPageOrientation.Landscape,
            false, false, false, false, false, false, false, false, false, false, false, false, false, false, false,
            new Progress<ScanTarget>());

    // Entries added one at a time, as the import adds them, are all kept and all counted.
    [Fact]
    public void EntriesAddedOneAtATime_AreAllCountedInTheStatistics()
    {
        PermissionsStore.GetInstance().ResetStore();
        var folder = Folder(@"D:\Data", ("alice", FileSystemRights.Modify, true, false), ("bob", FileSystemRights.ReadAndExecute, true, true));

        Assert.Equal(2, folder.PermissionsNodeCount);
        Assert.Equal(2, PermissionsStore.GetInstance().GetStatistics().GetNodeCount());
    }

    // The dispatcher picks the CSV writer, writes to a temp file and moves it over the target.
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

    // CSV rows: one per permission entry, fields in the chosen column order, every field
    // quoted, quotes doubled, formula starts defused, and the semicolon option as separator.
    [Fact]
    public void CsvExportWritesOneEscapedRowPerEntryInColumnOrder()
    {
        Store(Folder(@"C:\Data", ("Alice", FileSystemRights.FullControl, true, false)),
            Folder(@"D:\Share", ("=Bob \"B\"", FileSystemRights.ReadAndExecute, false, true)));
        var columns = FolderColumns(FolderPermissionsColumnEnum.AccountName, FolderPermissionsColumnEnum.Path, FolderPermissionsColumnEnum.AccessType);
        var path = Path.Combine(_dir, "report.csv");

        CreateExporter(columns).Export(path, Dispatcher.ExportFileFormat.Csv, true, false, false, false, false, false,
            HtmlReportExporter.HTMLExportMode.Table, PdfExportSettings.PdfPageSize.A4, PdfExportSettings.PdfPageOrientation.Landscape,
            false, false, true, false, false, false, false, false, false, false, false, false, false, false, false,
            new Progress<ScanTarget>());

        Assert.Equal(
        [
            string.Join(";", columns.Select(static c => $"\"{c.ColumnDescription}\"")),
            $"\"Alice\";\"C:\\Data\";\"{CommonStrings.Allow}\"",
            $"\"'=Bob \"\"B\"\"\";\"D:\\Share\";\"{CommonStrings.Deny}\"",
        ], File.ReadAllLines(path));
    }

    // A writer that fails part-way writes to a temp file beside the target, so the earlier report
    // stays as it was and no temp file is left behind.
    [Fact]
    public void FailedExportKeepsTheEarlierFileAndLeavesNoTempFile()
    {
        Store(Folder(@"C:\Data", ("Alice", FileSystemRights.FullControl, true, false)));
        var path = Path.Combine(_dir, "report.csv");
        Export(CreateExporter(FolderColumns(FolderPermissionsColumnEnum.Path)), path, Dispatcher.ExportFileFormat.Csv);
        var earlier = File.ReadAllBytes(path);

        Assert.Throws<InvalidEnumArgumentException>(() =>
            Export(CreateExporter(FolderColumns(FolderPermissionsColumnEnum.Path, (FolderPermissionsColumnEnum)99)), path, Dispatcher.ExportFileFormat.Csv));

        Assert.Equal(earlier, File.ReadAllBytes(path));
        Assert.Single(Directory.GetFiles(_dir));
    }

    [Theory]
    [InlineData("", "\"\"")]
    [InlineData("a,b", "\"a,b\"")]
    [InlineData("-1", "\"'-1\"")]
    [InlineData("\t@x", "\"'\t@x\"")]
    [InlineData("x=1", "\"x=1\"")]
    public void CsvFieldsAreQuotedAndOnlyALeadingFormulaCharacterIsDefused(string value, string expected)
    {
        Assert.Equal(expected, CsvExporter.EscapeCsvField(value));
    }

    // XML: the command-line export (CommandRunner.ExportReport with the export settings
    // view model) writes the full report whatever the section boxes say; read back, the shares and
    // owners are there with markup characters intact.
    [Fact]
    public void XmlExportThroughTheCommandLineWritesSharesAndOwners()
    {
        var store = Store();
        store.AddShareSecurityEntry(new ShareSecurityEntry("srv", "R&D <x>", string.Empty, FileSystemRights.FullControl,
            AceType.AccessAllowed, AceFlags.None, "Everyone", @"D:\RD", "Admin", SecurityPrincipalInfo.SidType.WellKnownGroup));
        var owner = new OwnerData("Alice");
        owner.FileTypeList[".txt"] = new FileTypeData { Parent = owner, Ext = ".txt", Size = 300, Count = 2 };
        store.AddOwnerData(owner);
        var settings = new ExportReportViewModel { IncludeSharePermissionsData = false, IncludeOwnerData = false };
        var path = Path.Combine(_dir, "report.xml");

        CommandRunner.ExportReport(path, settings);

        var report = XDocument.Load(path).Root!;
        var share = Assert.Single(report.Element("shares")!.Elements("share"));
        Assert.Equal(["srv", "R&D <x>", "Everyone", @"D:\RD", "Admin"],
            new[] { "computer", "name", "entry", "path", "owner" }.Select(n => share.Element(n)!.Value));
        var ownerElement = Assert.Single(report.Element("ownershipNodes")!.Elements("owner"));
        Assert.Equal("Alice", ownerElement.Element("name")!.Value);
        Assert.Equal(".txt", ownerElement.Descendants("ownershipNode").Single().Element("type")!.Value);
        Assert.Empty(report.Element("accessControlResults")!.Elements());
        Assert.Single(Directory.GetFiles(_dir));
    }

    // HTML: the folder permissions table is the data block that HtmlReportExporter embeds,
    // written by PermissionsExporter over the same rows (table mode: the flattened entries).
    // Equal access shapes share one row, principals are kept apart, and markup is escaped so the
    // block cannot close the page's script element.
    [Fact]
    public void HtmlTableDataSharesAccessRowsAndEscapesMarkup()
    {
        var store = Store(Folder(@"C:\Data", ("Alice", FileSystemRights.FullControl, true, false), ("</script>", FileSystemRights.FullControl, true, false)),
            Folder(@"D:\Share", ("Bob", FileSystemRights.ReadAndExecute, false, true)));
        var columns = FolderColumns(FolderPermissionsColumnEnum.Path, FolderPermissionsColumnEnum.AccountName);
        var entries = PermissionRowFlattener.FlattenPermissions(store.GetRootFolderNodesSnapshot(), false);
        using var stream = new MemoryStream();

        new PermissionsExporter().ExportFolderPermissionsJson(stream, store.RootFolderNodes, entries, columns, false, false, false, false);

        var text = System.Text.Encoding.UTF8.GetString(stream.ToArray());
        Assert.DoesNotContain("</script>", text);
        // Root properties in order: settings, principals, access shapes, folders, entries, strings.
        var parts = JsonDocument.Parse(text).RootElement.EnumerateObject().Select(static p => p.Value).ToArray();
        var strings = parts[5].EnumerateArray().Select(static s => s.GetString()).ToArray();
        var rows = parts[4].EnumerateArray().Select(static r => r.EnumerateArray().Select(static c => c.GetInt32()).ToArray()).ToArray();
        string Account(int[] row) => strings[parts[1][row[1]][1].GetInt32()]!;
        string FolderPath(int[] row) => strings[parts[3][row[0]][0].GetInt32()]!;

        Assert.Equal(["</script>", "Alice", "Bob"], rows.Select(Account).Order(StringComparer.Ordinal));
        Assert.Equal([@"C:\Data", @"C:\Data", @"D:\Share"], rows.Select(FolderPath).Order(StringComparer.Ordinal));
        Assert.Equal(2, parts[2].GetArrayLength());
        Assert.Equal([1, 2, 2], rows.Select(static r => r[3]).Order());
        Assert.Equal(columns.Count, parts[0].EnumerateObject().Single(static p => p.Value.ValueKind == JsonValueKind.Array).Value.GetArrayLength());
    }

    // Tree mode takes the folder tree instead of the entries and leaves out folders with nothing
    // visible; each kept folder carries its own permission triples.
    [Fact]
    public void HtmlTreeDataLeavesOutFoldersWithoutVisiblePermissions()
    {
        var store = Store(Folder(@"C:\Data", ("Alice", FileSystemRights.Modify, true, false)), Folder(@"E:\Empty"));
        using var stream = new MemoryStream();

        new PermissionsExporter().ExportFolderPermissionsJson(stream, store.RootFolderNodes, null!, [], true, false, false, false);

        var parts = JsonDocument.Parse(stream.ToArray()).RootElement.EnumerateObject().Select(static p => p.Value).ToArray();
        Assert.Equal(5, parts.Length);
        var folder = Assert.Single(parts[3].EnumerateArray());
        Assert.Equal(@"C:\Data", parts[4][folder[0].GetInt32()].GetString());
        Assert.Equal(-1, folder[1].GetInt32());
        Assert.Equal(1, folder[8].GetArrayLength());
    }

    // The newline-delimited JSON form is chosen by the .jsonl extension alone.
    [Theory]
    [InlineData("report.jsonl", true)]
    [InlineData("REPORT.JSONL", true)]
    [InlineData("report.json", false)]
    public void JsonLinesFollowTheExtension(string path, bool expected)
    {
        Assert.Equal(expected, JsonReportWriter.IsJsonLinesExtension(path));
    }

    // JSON: the dispatcher writes one JSON document with a folder entry per permission,
    // which reads back with its account and path.
    [Fact]
    public void JsonExportWritesTheFolderEntries()
    {
        Store(Folder(@"C:\Data", ("Alice", FileSystemRights.FullControl, true, false)));
        var columns = FolderColumns(FolderPermissionsColumnEnum.Path, FolderPermissionsColumnEnum.AccountName);
        var path = Path.Combine(_dir, "report.json");

        Export(CreateExporter(columns), path, Dispatcher.ExportFileFormat.Json);

        using var report = JsonDocument.Parse(File.ReadAllText(path));
        var text = report.RootElement.GetRawText();
        Assert.Contains("Alice", text);
        Assert.Contains(@"C:\\Data", text);
        Assert.Single(Directory.GetFiles(_dir));
    }

    // The export settings decide which sections a format carries: CSV only folders, XML every
    // section whatever the boxes, JSON no principals or statistics, rich formats follow the boxes.
    [Fact]
    public void ExportSettingsGateSectionsByFormat()
    {
        var settings = new ExportReportViewModel { IncludeFolderData = false, IncludeEventLogData = false, IncludePrincipalsReport = false };

        Assert.True(settings.AnyFolderColumnChecked(Dispatcher.ExportFileFormat.Csv));
        Assert.False(settings.AnyFolderColumnChecked(Dispatcher.ExportFileFormat.Html));
        Assert.False(settings.AnyFileColumnChecked(Dispatcher.ExportFileFormat.Csv));
        Assert.False(settings.AnyShareColumnChecked(Dispatcher.ExportFileFormat.Csv));
        Assert.True(settings.AnyShareColumnChecked(Dispatcher.ExportFileFormat.Json));
        Assert.True(settings.CanIncludeEventLog(Dispatcher.ExportFileFormat.Xml));
        Assert.False(settings.CanIncludeEventLog(Dispatcher.ExportFileFormat.Pdf));
        Assert.True(settings.CanIncludeEmptyGroups(Dispatcher.ExportFileFormat.Xml));
        Assert.False(settings.CanIncludePrincipals(Dispatcher.ExportFileFormat.Excel));
        Assert.False(settings.CanIncludeStats(Dispatcher.ExportFileFormat.Json));
        Assert.True(settings.CanIncludeStats(Dispatcher.ExportFileFormat.Excel));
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

    // Statistics as copied text.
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
