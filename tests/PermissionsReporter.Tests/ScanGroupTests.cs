/*
 * Checks the scan rules that run without Windows: collapsing duplicate and nested project folders,
 * the work-stealing queue that walks folder snapshots, and the share scanner's path and list
 * helpers. `WorkStealingDispatcher` runs each queued `FolderSnapshot` through a work callback that
 * may enqueue more snapshots. When its cancellation token is already canceled, it hands every
 * queued snapshot to a drain callback instead. The share tests call static helpers and a view
 * model's entry type directly, with no share enumeration.
 */
using PermissionsReporter.Model;
using Xunit;

namespace PermissionsReporter.Tests;

/// <summary>
/// Jobs 3-5 (folders and shares, the scan's work queues, the share scan): the rules that run
/// without Windows. Project, FolderNode and ExclusionChecker need WPF's Application (through
/// ObservableDispatchedCollection), so they are not reached here.
/// </summary>
public class ScanGroupTests
{
    /// <summary>
    /// Every helper folder is created as included (true).
    /// </summary>
    private static List<ProjectFolder> Folders(params string[] paths) =>
        paths.Select(p => new ProjectFolder(p, true)).ToList();

    [Fact]
    public void RemoveNestedFolders_DropsDuplicatePathsAndSubfolders()
    {
        // "c:\data\" duplicates C:\Data once case and the trailing backslash are ignored, and
        // C:\Data\Sub lies beneath it. C:\Data2 shares only a text prefix, not a folder boundary,
        // so it stays. The first casing is kept.
        var folders = Folders(@"C:\Data", @"c:\data\", @"C:\Data\Sub", @"C:\Data2");

        var roots = ProjectScanner.RemoveNestedFolders(folders, out bool wasDedupApplied);

        Assert.True(wasDedupApplied);
        Assert.Equal(new[] { @"C:\Data", @"C:\Data2" }, roots.Select(f => f.FolderPath));
    }

    [Fact]
    public void RemoveNestedFolders_KeepsSeparateFoldersAndReportsNoChange()
    {
        // The same folder name on another drive and a UNC share are separate trees, so nothing is
        // dropped and the flag stays false.
        var roots = ProjectScanner.RemoveNestedFolders(Folders(@"C:\A", @"D:\A", @"\\srv\share"), out bool wasDedupApplied);

        Assert.False(wasDedupApplied);
        Assert.Equal(3, roots.Count);
    }

    [Fact]
    public void Dispatcher_ProcessesQueuedWorkAndTheWorkItSpawns()
    {
        int processed = 0;
        int drained = 0;
        // Four workers. Snapshots carry a null node and no entries because only depth and path are
        // read.
        using var dispatcher = new WorkStealingDispatcher(4);
        dispatcher.Enqueue(new FolderSnapshot(null!, [], 1, @"C:\A\"));
        dispatcher.Enqueue(new FolderSnapshot(null!, [], 1, @"C:\B\"));

        // Each folder down to depth 3 spawns two subfolders: 2 * (1 + 2 + 4) folders in all.
        dispatcher.RunAndDrain(snapshot =>
        {
            Interlocked.Increment(ref processed);
            if (snapshot.Depth < 3)
            {
                dispatcher.EnqueueBalanced(new FolderSnapshot(null!, [], snapshot.Depth + 1, snapshot.GetPath() + @"x\"));
                dispatcher.EnqueueBalanced(new FolderSnapshot(null!, [], snapshot.Depth + 1, snapshot.GetPath() + @"y\"));
            }
        }, _ => Interlocked.Increment(ref drained));

        Assert.Equal(14, processed);
        Assert.Equal(0, drained);
    }

    [Fact]
    public void Dispatcher_CanceledRun_HandsEveryQueuedFolderToTheDrainCallback()
    {
        // The token is canceled before the run starts, so no snapshot is processed. All three
        // reach the drain callback, whichever enqueue method queued them. Workers drain in no
        // fixed order, so the paths are sorted before comparing.
        using var cancel = new CancellationTokenSource();
        cancel.Cancel();
        int processed = 0;
        var drained = new List<string>();
        using var dispatcher = new WorkStealingDispatcher(2, cancel.Token);
        dispatcher.Enqueue(new FolderSnapshot(null!, [], 1, @"C:\A\"));
        dispatcher.EnqueueBalanced(new FolderSnapshot(null!, [], 1, @"C:\B\"));
        dispatcher.EnqueueBalanced(new FolderSnapshot(null!, [], 1, @"C:\C\"));

        dispatcher.RunAndDrain(_ => Interlocked.Increment(ref processed), snapshot => drained.Add(snapshot.GetPath()));

        Assert.Equal(0, processed);
        Assert.Equal(new[] { @"C:\A\", @"C:\B\", @"C:\C\" }, drained.Order());
    }

    [Fact]
    public void ShareScan_ReportOnlySharesInFolders_KeepsSharesHoldingACheckedFolder()
    {
        // Only \\srv\data\hr is checked. \\srv\other is listed but unchecked.
        var folders = new List<ProjectFolder>
        {
            new(@"\\srv\data\hr", true),
            new(@"\\srv\other", false),
        };

        // A share counts when a checked folder lies at or beneath it, ignoring case and a trailing
        // backslash. \\srv\dat is only a text prefix, and \\srv\other's folder is unchecked.
        Assert.True(ShareScanner.IsPathInFolders(@"\\srv\data", folders));
        Assert.True(ShareScanner.IsPathInFolders(@"\\SRV\DATA\", folders));
        Assert.False(ShareScanner.IsPathInFolders(@"\\srv\dat", folders));
        Assert.False(ShareScanner.IsPathInFolders(@"\\srv\other", folders));
    }

    [Fact]
    public void ShareScan_HostList_IsSplitOnCommasSemicolonsAndBars()
    {
        // Commas, semicolons and bars all separate names. Spaces are trimmed and empty pieces
        // dropped, and a null list gives no names.
        Assert.Equal(new[] { "a", "b", "c" }, ShareScanner.SplitList("a, b;;c|"));
        Assert.Empty(ShareScanner.SplitList(null));
    }

    [Fact]
    public void ShareDiscovery_ShareEntry_BuildsTheUncPathAndShowsTheRemark()
    {
        // Host and share name are trimmed before the UNC path is built. A remark is shown after a
        // space in parentheses, and an empty remark shows nothing.
        var entry = new ShareDiscoveryViewModel.ShareEntry(@" \\srv ", " Data ", "Admin", true);
        var noRemark = new ShareDiscoveryViewModel.ShareEntry("srv", "Data", string.Empty, false);

        Assert.Equal(@"\\srv\Data", entry.Path);
        Assert.Equal(" (Admin)", entry.Description);
        Assert.Equal(string.Empty, noRemark.Description);
    }
}
