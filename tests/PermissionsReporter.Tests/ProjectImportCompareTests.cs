/*
 * Exercises a project's save, load and migration, the recent-projects list, the import window's
 * path checks and the report importer's failures, and the comparison of two permission stores.
 * `Project.Instance` and the recent list from `SingletonValue.GetInstance()` are shared
 * process-wide state: `FillProject` fills the singleton itself, and `Dispose` resets it and
 * deletes this instance's temporary folder. For the comparison, `AddFolder` and `Grant` build
 * folder trees with owners, inheritance and entries directly in `PermissionsStore` objects.
 * `ComparisonViewModel` or the `Diff` helper then compares two such stores, and `Diff` gathers
 * each `ChangeDetected` record from `FolderPermissionDiffer`.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Xml;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using Views;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// Jobs 1 and 2 (edit, save and open a project; recent projects), 21 (the import window's checks
/// and the report importer's failures) and 22 (two results compared, the changes exported).
/// Project.Instance and the recent-projects list are process-wide; the tests of one class run one
/// at a time. Importing a report back needs the importer's element names, which are hidden strings
/// on this build, and SIDs, which Linux lacks, so no report is read back here.
/// </summary>
public class ProjectImportCompareTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, so project, log and CSV paths never
    /// collide between tests.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("project-tests").FullName;

    public void Dispose()
    {
        // Resetting the singleton keeps one test's project from leaking into the next test through
        // `Project.Instance`.
        Project.Instance.ResetProject();
        Directory.Delete(_dir, true);
    }

    // A project filled in the editor's way (folders, exclusions, scan filter, report options).
    private static Project FillProject()
    {
        // The object returned is the singleton itself, so a caller's "saved" or "open" variable is
        // `Project.Instance` until a load replaces it.
        var project = Project.Instance;
        project.ResetProject();
        project.Folders.Clear();
        project.Folders.Add(new ProjectFolder(@"\\srv\data", true));
        project.Folders.Add(new ProjectFolder(@"D:\Old", false));
        project.Exclusions.Add(new Exclusion { Type = Exclusion.ExclusionType.FolderName, ExclusionOp = Exclusion.ExclusionOperator.Contains, PathOrName = "temp" });
        project.GroupExpandExclusions.Add(new GroupExpandExclusion(true, @"CORP\Domain Users", "S-1-5-21-1-2-3-513"));
        project.ProjectFilterEnabled = true;
        // The rule goes into the first child group of the reset project's scan filter. The load
        // test reads the same index back.
        project.ScanFilterRuleGroup.ChildGroups[0].AddRule(
            new FilterRule(FilterDataType.String, FilterOperator.BeginsWith, new FilterValue("adm"), FilterCriteria.AccountName));
        project.MaxFolderDepth = 3;
        project.FilePermissionsIncludeLessThanParent = false;
        project.FilePermissionsMaxEntries = 500;
        project.SharePermissionsFilter = Project.SharePermissionsFilterOption.ReportOnlySharesInFolders;
        project.ExcludeSystemAccount = true;
        project.ImpersonationUserAccount = @"CORP\scanner";
        project.UseImpersonation = true;
        return project;
    }

    [Fact]
    public void SavedProjectLoadsBackWithFoldersExclusionsScanFilterAndReportOptions()
    {
        var path = Path.Combine(_dir, "a.psp");
        var saved = FillProject();

        // Loading swaps in a new `Project.Instance` (`NotSame`) that must still equal the saved
        // one by value, including nested folders, exclusions and rules.
        saved.SaveProject(path);
        Project.Instance.LoadProject(path);

        var loaded = Project.Instance;
        Assert.NotSame(saved, loaded);
        Assert.Equal(saved, loaded);
        Assert.Equal(path, loaded.ProjectPath);
        Assert.Equal([@"\\srv\data", @"D:\Old"], loaded.Folders.Select(f => f.FolderPath));
        Assert.Equal("temp", loaded.Exclusions.Single().PathOrName);
        Assert.Equal("adm", loaded.ScanFilterRuleGroup.ChildGroups[0].ChildRules.Single().FilterValue.Value);
        Assert.True(loaded.IsProjectFilterEngaged);
        Assert.False(loaded.FilePermissionsIncludeLessThanParent);
        Assert.False(loaded.IsDirty);
        // A successful load puts the file's path at the front of the recent-projects list.
        Assert.Equal(path, SingletonValue.GetInstance().GetItems()[0]);
    }

    // A file from before the new file-report options carries only the old filter choice; loading
    // it derives the new options from it and marks the project changed.
    [Fact]
    public void OldProjectFile_IsMigratedFromItsFilterChoiceOnLoad()
    {
        var path = Path.Combine(_dir, "old.psp");
        var project = FillProject();
        // Clearing the migration flag makes the saved file look like one from before the new
        // file-report options. On load, `IncludeOnlyNonInheriting` is turned into
        // `FilePermissionsIncludeNonInheriting` = true, and `GreaterThanParent` is cleared
        // although it was saved as true. The flag is then set and the project is marked dirty, so
        // the user is offered a save.
        project.Version2MigrationFlag = false;
        project.FilePermissionsFilter = Project.FilePermissionsFilterOption.IncludeOnlyNonInheriting;
        project.FilePermissionsIncludeGreaterThanParent = true;
        project.SaveProject(path);

        Project.Instance.LoadProject(path);

        var loaded = Project.Instance;
        Assert.True(loaded.FilePermissionsIncludeNonInheriting);
        Assert.False(loaded.FilePermissionsIncludeGreaterThanParent);
        Assert.False(loaded.FilePermissionsIncludeLessThanParent);
        Assert.True(loaded.Version2MigrationFlag);
        Assert.True(loaded.IsDirty);
    }

    [Fact]
    public void LoadProject_KeepsTheOpenProjectWhenTheFileIsMissingEmptyOrNotAProject()
    {
        var open = FillProject();
        var empty = Path.Combine(_dir, "empty.psp");
        var corrupt = Path.Combine(_dir, "corrupt.psp");
        File.WriteAllText(empty, string.Empty);
        File.WriteAllText(corrupt, "<Project><Folders>");

        // Three failures are covered: a missing file throws `IOException`, an empty file returns
        // without an exception, and truncated XML throws `SerializationException`. In every case
        // the open project stays the singleton with its two folders, and the empty file is not
        // added to the recent list.
        Assert.Throws<IOException>(() => open.LoadProject(Path.Combine(_dir, "missing.psp")));
        open.LoadProject(empty);
        Assert.Throws<SerializationException>(() => open.LoadProject(corrupt));

        Assert.Same(open, Project.Instance);
        Assert.Equal(2, Project.Instance.Folders.Count);
        Assert.DoesNotContain(empty, SingletonValue.GetInstance().GetItems());
    }

    // The editor works on a copy and marks the project changed when the copy differs.
    [Fact]
    public void EditedCopy_DiffersFromTheProjectInNestedExclusionsAndScanRules()
    {
        var project = FillProject();
        // Two separate copies let each nested change (an exclusion's name and a scan rule's value)
        // prove on its own that equality looks below the top-level lists.
        var excludeCopy = project.DeepCopy();
        var ruleCopy = project.DeepCopy();

        Assert.Equal(project, excludeCopy);
        excludeCopy.Exclusions[0].PathOrName = "backup";
        ruleCopy.ScanFilterRuleGroup.ChildGroups[0].ChildRules[0].FilterValue = new FilterValue("svc");

        Assert.NotEqual(project, excludeCopy);
        Assert.NotEqual(project, ruleCopy);
    }

    /// <summary>
    /// "CORP\scanner" splits at the backslash. " scanner " is trimmed and, having no domain, falls
    /// back to the machine name. An empty account makes `UseImpersonation` read false even though
    /// it was just set to true.
    /// </summary>
    [Theory]
    [InlineData(@"CORP\scanner", "scanner", "CORP", true)]
    [InlineData(" scanner ", "scanner", null, true)]
    [InlineData("", "", null, false)]
    public void ScanAccount_SplitsDomainAndUser_AndNeedsAnAccountToImpersonate(string account, string user, string domain, bool impersonates)
    {
        var project = FillProject();
        project.ImpersonationUserAccount = account;
        project.UseImpersonation = true;

        Assert.Equal(user, project.ImpersonationUser);
        Assert.Equal(domain ?? Environment.MachineName, project.ImpersonationDomain);
        Assert.Equal(impersonates, project.UseImpersonation);
    }

    // The recent-projects list.
    [Fact]
    public void RecentProjects_ReaddedPathMovesToTheFrontOnce_AndTheListKeepsTen()
    {
        // After twelve adds, the list keeps the ten newest, p11 down to p2. Re-adding "P5.PSP"
        // matches p5 without regard to case and moves it to the front under the new casing, so it
        // is still held once. Removing upper-case p11 also ignores case, which leaves nine items.
        // p0 and p1 were pushed out.
        var recent = SingletonValue.GetInstance();
        for (var i = 0; i < 12; i++)
        {
            recent.Add(Path.Combine(_dir, $"p{i}.psp"));
        }

        recent.Add(Path.Combine(_dir, "P5.PSP"));
        recent.Remove(Path.Combine(_dir, "p11.psp").ToUpperInvariant());

        var items = recent.GetItems();
        Assert.Equal(9, items.Count);
        Assert.Equal(Path.Combine(_dir, "P5.PSP"), items[0]);
        Assert.Single(items, i => i.Equals(Path.Combine(_dir, "p5.psp"), StringComparison.OrdinalIgnoreCase));
        Assert.DoesNotContain(Path.Combine(_dir, "p11.psp"), items);
        Assert.DoesNotContain(Path.Combine(_dir, "p1.psp"), items);
    }

    // The import window checks the chosen file before it touches the shared store.
    [Fact]
    public async Task ImportWindow_RefusesAnEmptyOrMissingPathWithoutImporting()
    {
        // The view model reports refused paths as `Exception` messages on the default
        // `WeakReferenceMessenger`. Because that messenger is process-wide, the collecting
        // recipient is unregistered in the finally block.
        var errors = new List<Exception>();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<Exception>(recipient, (_, e) => errors.Add(e));
        try
        {
            // An empty path yields `ImportPathEmpty` and a nonexistent path yields
            // `ImportPathInvalid`, in that order. `IsImporting` must be false afterwards.
            var import = new ImportViewModel { ImportFilePath = string.Empty };
            await import.ImportCommand.ExecuteAsync(null);
            import.ImportFilePath = Path.Combine(_dir, "missing.xml");
            await import.ImportCommand.ExecuteAsync(null);

            Assert.Equal([ValidationStrings.ImportPathEmpty, ValidationStrings.ImportPathInvalid], errors.Select(e => e.Message));
            Assert.False(import.IsImporting);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }
    }

    // Jobs 21 and 22: the importer the import window and the comparison use, on a store of its
    // own. A file that cannot be read stops it; a file with no report in it loads nothing.
    [Fact]
    public void Importer_FailsOnAMissingOrBrokenFile_AndLoadsNothingFromAForeignOne()
    {
        // The broken file stops inside unclosed elements. The foreign file is well-formed XML but
        // has a different root element.
        var broken = Path.Combine(_dir, "broken.xml");
        var foreign = Path.Combine(_dir, "foreign.xml");
        File.WriteAllText(broken, "<report><folder>");
        File.WriteAllText(foreign, "<?xml version=\"1.0\"?><settings><folder>x</folder></settings>");
        var store = new PermissionsStore();
        var importer = new PrincipalImporter(store);

        void Import(string path) => importer.ImportPermissions(path, true, true, true, false, false, null);

        // A missing file surfaces as `FileNotFoundException` and malformed XML as `XmlException`.
        // The foreign file raises nothing, yet leaves the store without data and the importer
        // idle.
        Assert.Throws<FileNotFoundException>(() => Import(Path.Combine(_dir, "missing.xml")));
        Assert.Throws<XmlException>(() => Import(broken));
        Import(foreign);

        Assert.False(importer.IsImporting);
        Assert.False(store.HasData);
    }

    // Two results held in stores of their own, as the comparison window's importer builds
    // them: folders with their parent, owner, inheritance and entries.
    private static FolderNode AddFolder(PermissionsStore store, FolderNode parent, string name, string owner = @"CORP\admin", bool inherited = false)
    {
        // Every folder gets the same fixed date and, by default, the same owner, so differences
        // between the two sides come only from the arguments a test changes.
        var folder = new FolderNode(name, new DateTime(2024, 1, 2), parent)
        {
            OwnerPrincipal = new SecurityPrincipalInfo { AccountName = owner },
            IsInherited = inherited,
        };
        // Only a folder without a parent is registered with the store as a root.
        if (parent is null)
        {
            store.AddRootFolderNode(folder);
        }
        else
        {
            // The store hands a child to FolderNode.AddChildFolder, which cannot run here: it
            // queues a refresh on WPF's dispatcher and sorts by the Windows shell's name order.
            parent.ChildFolderNodes.Add(folder);
        }

        return folder;
    }

    // Entries carry no SID here (as an imported permission without one does).
    private static void Grant(FolderNode folder, PermissionsStore store, FileSystemRights rights, params string[] members)
    {
        // Every entry is granted to the same account, CORP\staff, so entries on one folder differ
        // only by rights and group members.
        var account = new SecurityPrincipalDetails { AccountName = @"CORP\staff", DisplayName = "staff" };
        account.AddGroupMembers(members.Select(m => new SecurityPrincipalDetails { AccountName = m, DisplayName = m }));
        var entry = new PermissionsNode(folder, account) { Allow = true };
        entry.SetRights(rights);
        entry.SetApplyScope(ApplyScope.ThisFolderSubFoldersAndFiles);
        // The whole list (earlier entries plus the new one) is handed over together with the
        // store's statistics, so repeated grants accumulate on the folder.
        var entries = folder.HasPermissionsNodes ? folder.PermissionsNodes.Append(entry).ToList() : [entry];
        folder.AddPermissionsNodes(entries, store.GetStatistics());
    }

    // Expanding to fewer levels collapses the folders at the new limit.
    [Fact]
    public void ExpandToFewerLevels_CollapsesTheFoldersAtTheLimit()
    {
        // Three levels: D:\Data, Team and Plans.
        var store = new PermissionsStore();
        var root = AddFolder(store, null, @"D:\Data");
        var child = AddFolder(store, root, "Team");
        AddFolder(store, child, "Plans");

        // Expanding to three levels and then to one leaves the root expanded but collapses Team,
        // the folder at the new limit.
        root.ExpandToDepth(3);
        root.ExpandToDepth(1);

        Assert.True(root.Expanded);
        Assert.False(child.Expanded);
    }

    [Fact]
    public void CompareTwoResults_ReportsAddedRemovedAndChangedEntries_AndExportsThemToCsv()
    {
        // With `CompareAllRootNodes` on, whole trees are compared without any selection. Source is
        // the "before" result and target is the "after" result.
        var compare = new ComparisonViewModel { CompareAllRootNodes = true };
        var before = compare.ReportResultsSource;
        var after = compare.ReportResultsTarget;

        var oldRoot = AddFolder(before, null, @"D:\Data");
        Grant(oldRoot, before, FileSystemRights.ReadAndExecute, "alice");
        Grant(oldRoot, before, FileSystemRights.Modify);
        AddFolder(before, oldRoot, "Kept", inherited: true);
        AddFolder(before, oldRoot, "Gone");

        var newRoot = AddFolder(after, null, @"D:\Data", owner: @"CORP\other");
        Grant(newRoot, after, FileSystemRights.ReadAndExecute, "alice");
        Grant(newRoot, after, FileSystemRights.FullControl);
        AddFolder(after, newRoot, "Kept");
        AddFolder(after, newRoot, "New");

        // Expected changes: New added, Gone removed, Kept losing inheritance (true before, false
        // after), the root's owner changed from admin to other, and staff's Modify replaced by
        // Full Control. Alice's identical Read & Execute entry produces nothing.
        compare.StartCompare(false);

        // The entry changed from Modify to Full Control shows as one removal and one addition.
        var changes = compare.CompareResults.Select(c => (c.Type, c.Path)).OrderBy(c => c.Type).ToList();
        Assert.Equal(
        [
            (ChangeRecord.ChangeType.FolderAdded, @"D:\Data\New"),
            (ChangeRecord.ChangeType.FolderRemoved, @"D:\Data\Gone"),
            (ChangeRecord.ChangeType.FolderInheritanceRemoved, @"D:\Data\Kept"),
            (ChangeRecord.ChangeType.FolderOwnerChanged, @"D:\Data"),
            (ChangeRecord.ChangeType.PermissionAdded, @"D:\Data"),
            (ChangeRecord.ChangeType.PermissionRemoved, @"D:\Data"),
        ], changes);
        // The first statistics row counts all six changes.
        Assert.Equal(6, compare.CompareStats[0].Count);
        Assert.True(compare.IsComparisonComplete);

        var csv = Path.Combine(_dir, "changes.csv");
        compare.WriteCsvFile(csv);
        // The CSV has seven lines, one more than the six change records.
        Assert.Equal(7, File.ReadAllLines(csv).Length);
    }

    [Fact]
    public void CompareSelectedFolders_UsesTheSelectionOnlyWhenBothSidesHaveOne()
    {
        // The default compares selections only when both sides have one. At first only the
        // source's A is selected, so the whole trees are compared and yield two changes: the
        // root's owner and B's inheritance. Once the target's A is selected too, only the two
        // identical A folders are compared, and nothing differs.
        var compare = new ComparisonViewModel();
        var oldRoot = AddFolder(compare.ReportResultsSource, null, @"D:\Data");
        AddFolder(compare.ReportResultsSource, oldRoot, "A").Selected = true;
        AddFolder(compare.ReportResultsSource, oldRoot, "B");
        var newRoot = AddFolder(compare.ReportResultsTarget, null, @"D:\Data", owner: @"CORP\other");
        var newA = AddFolder(compare.ReportResultsTarget, newRoot, "A");
        AddFolder(compare.ReportResultsTarget, newRoot, "B", inherited: true);

        compare.StartCompare(false);
        Assert.Equal(2, compare.CompareResults.Count);

        newA.Selected = true;
        compare.StartCompare(false);
        Assert.Empty(compare.CompareResults);
    }

    [Fact]
    public void CompareSelectedFolders_TakesTheSelectionOfEveryRoot()
    {
        // Each store gets two roots with one selected child each. The children's owners differ
        // between stores while the roots keep the default owner, so only the selected children
        // show owner changes, one from each root.
        var compare = new ComparisonViewModel();
        foreach (var store in new[] { compare.ReportResultsSource, compare.ReportResultsTarget })
        {
            var owner = store == compare.ReportResultsSource ? @"CORP\admin" : @"CORP\other";
            AddFolder(store, AddFolder(store, null, @"D:\One"), "A", owner).Selected = true;
            AddFolder(store, AddFolder(store, null, @"D:\Two"), "B", owner).Selected = true;
        }

        compare.StartCompare(false);

        Assert.Equal([@"D:\One\A", @"D:\Two\B"], compare.CompareResults
            .Where(c => c.Type == ChangeRecord.ChangeType.FolderOwnerChanged).Select(c => c.Path).Order());
    }

    /// <summary>
    /// Wires a fresh `FolderPermissionDiffer` so that every `ChangeDetected` record lands in the
    /// returned list. Unchanged folders are suppressed unless the caller passes false.
    /// </summary>
    private static List<ChangeRecord> Diff(PermissionsStore before, PermissionsStore after, bool suppressUnchanged = true)
    {
        var changes = new List<ChangeRecord>();
        var differ = new FolderPermissionDiffer();
        differ.ChangeDetected += changes.Add;
        differ.StartComparison(before.RootFolderNodes, after.RootFolderNodes, before, after, suppressUnchanged, true);
        return changes;
    }

    [Fact]
    public void Differ_PairsSingleRootsEvenWhenRenamed_ButSeveralRootsOnlyByName()
    {
        // A single root on each side is paired despite different paths, so D:\Data and E:\Data
        // report `FolderNoChange` when unchanged folders are not suppressed. After adding D:\Old
        // and D:\old, which pair by name regardless of case, the only reported change is D:\Data
        // as removed.
        var before = new PermissionsStore();
        var after = new PermissionsStore();
        AddFolder(before, null, @"D:\Data");
        AddFolder(after, null, @"E:\Data");

        Assert.Equal([ChangeRecord.ChangeType.FolderNoChange], Diff(before, after, suppressUnchanged: false).Select(c => c.Type));

        AddFolder(before, null, @"D:\Old");
        AddFolder(after, null, @"D:\old");

        var changes = Diff(before, after);
        Assert.Equal([@"D:\Data"], changes.Select(c => c.Path));
        Assert.Equal(ChangeRecord.ChangeType.FolderRemoved, changes[0].Type);
    }

    [Fact]
    public void Differ_SkipsAPreviousFolderWhoseScanDidNotFinish()
    {
        // The previous root's scan was canceled, so its owner change and the missing Gone folder
        // are not reported.
        var before = new PermissionsStore();
        var after = new PermissionsStore();
        var oldRoot = AddFolder(before, null, @"D:\Data");
        AddFolder(before, oldRoot, "Gone");
        oldRoot.State = FolderNode.NodeState.Canceled;
        AddFolder(after, null, @"D:\Data", owner: @"CORP\other");

        Assert.Empty(Diff(before, after));
    }

    [Fact]
    public void Differ_ReportsChangedTotalsWithTheirPercentage()
    {
        // Folders go from 200 to 150, which is reported as -25%. Files go from 0 to 4, which is
        // reported as +100% rather than dividing by zero.
        var before = new PermissionsStore();
        var after = new PermissionsStore();
        before.AddFolderCount(200);
        after.AddFolderCount(150);
        after.AddFileCount(4);

        var changes = Diff(before, after);

        Assert.Equal([ChangeRecord.ChangeType.StatsFolderCountChanged, ChangeRecord.ChangeType.StatsFileCountChanged], changes.Select(c => c.Type));
        Assert.EndsWith("(-25%)", changes[0].Description);
        Assert.EndsWith("(+100%)", changes[1].Description);
    }
}
