/*
 * Runs one folder-permissions scan at a time through a lazily created shared instance. StartScan
 * resets shared caches and the result store, builds a fresh ScanOperation, and creates the
 * services that read it in dependency order. It then runs RunScan on a background task, under
 * impersonation when configured. RunScan walks the selected root folders through a
 * WorkStealingDispatcher while the share scan runs alongside. Folder nodes report completion
 * through SetNodeCompleteState, which finalizes each parent only after it and all of its children
 * are done. A continuation marks the operation completed, refreshes the store, and sets the
 * project's final state.
 */
using PermissionsReporter.Core;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.Diagnostics;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Model;
using static PermissionsReporter.Model.Exclusion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Views;

public sealed class ProjectScanner : IDisposable
{
    /// <summary>
    /// File counts and byte totals are pushed to the store once every 512 files per folder, and the
    /// remainder is pushed when the folder ends, so the shared store is not updated for every file.
    /// </summary>
    private const int FileCountFlushThreshold = 512;
    /// <summary>
    /// This is the Windows error code for a session that already exists with different credentials.
    /// ConnectIfUncPath treats it as a warning rather than a failure.
    /// </summary>
    private const int ErrorSessionCredentialConflict = 1219;

    /// <summary>
    /// Holds the number of root folders still in progress. It is seeded from the project in
    /// StartScan and decremented when a root finishes or its setup fails. It is only touched
    /// through Interlocked.
    /// </summary>
    private long _activeNodeCount;
    /// <summary>
    /// Serializes the upward completion walk, so two children finishing at once cannot both
    /// finalize the same parent.
    /// </summary>
    private readonly object _nodeCompleteLock = new();
    private ScanOperation? _context;
    /// <summary>
    /// Recomputed on every StartScan. It decides whether filter rules are applied to nodes as they
    /// complete or are excluded.
    /// </summary>
    private bool _enableProjectFilterRuleFiltering;
    private PermissionsStore? _progressService;
    private ExclusionChecker? _exclusionChecker;
    private ShareScanner? _shareScanner;
    private PermissionTreeBuilder? _treeBuilder;
    private FilePermissionsScanner? _filePermissionsScanner;
    private PermissionsCollector? _permissionsCollector;
    private PermissionsReporter.Core.ActiveDirectory.GroupMembershipService? _groupChainExpandService;
    private PermissionsReporter.Core.ActiveDirectory.IdentityResolutionService? _identityResolutionService;

    /// <summary>
    /// Lazy&lt;T&gt; in its default mode builds exactly one instance, on the first GetInstance
    /// call, even when several threads call it at once.
    /// </summary>
    private static readonly Lazy<ProjectScanner> Instance = new(() => new ProjectScanner());

    /// <summary>
    /// Gets the singleton instance of the <see cref="ProjectScanner"/> class.
    /// </summary>
    /// <returns>The singleton instance of the <see cref="ProjectScanner"/> class.</returns>
    public static ProjectScanner GetInstance() => Instance.Value;

    /// <summary>
    /// Gets the count of active nodes in the scan.
    /// </summary>
    /// <returns>The count of active nodes.</returns>
    public long GetActiveFolderCount() => Interlocked.Read(ref _activeNodeCount);

    /// <summary>
    /// Gets a value indicating whether the scan is currently running.
    /// </summary>
    public bool IsRunning => _context?.Project != null && _context.Project.State == Project.ProjectState.Running;

    /// <summary>
    /// Checks if cancellation has been requested for the current scan.
    /// </summary>
    /// <returns>True if cancellation is pending; otherwise, false.</returns>
    public bool IsCancelRequested() => _context?.GetCancellationToken().IsCancellationRequested ?? false;

    /// <summary>
    /// Gets the total time elapsed since the scan started.
    /// </summary>
    public TimeSpan ElapsedTime => _context?.ElapsedTime ?? TimeSpan.Zero;

    /// <summary>
    /// Starts a new scan process.
    /// </summary>
    /// <param name="selectedProject">The project configuration for the scan.</param>
    /// <param name="progressService">The store that receives the scan results and counters.</param>
    /// <param name="clearExceptionList">True to clear the existing exception log before starting.</param>
    /// <returns>A task that represents the asynchronous scan operation.</returns>
    public Task StartScan(Project selectedProject, PermissionsStore? progressService, bool clearExceptionList)
    {
        // The store is kept in a field because the continuation and the services created below all
        // report into it.
        _progressService = progressService;
        if (clearExceptionList)
            Logger.Instance.Clear();

        if (!AppHost.IsLicenseValidated() && AppHost.LicenseException != null)
            Logger.Instance.AddWarning("[LICENSE] " + AppHost.LicenseException.GetFullMessage() + " Running in trial/demo mode.", string.Empty);

        if (selectedProject.UseImpersonation && LicenseHelper.IsFreeLicense())
            Logger.Instance.AddWarning("[UAC] UAC is turned on. Impersonation will not function correctly. Disable UAC.", string.Empty);

        // The store and the static caches below are shared across runs, so they are emptied before
        // each scan to keep results from an earlier run out of this one.
        _progressService?.ResetStore();

        StringCache.ClearAll();
        AdHelper.ClearHistoricalSidCache();
        IdentityResolutionService.ClearGcSidHistoryCache();
        IdentityResolutionService.ClearGcObjectSidCache();
        IdentityResolutionService.ClearDirectoryDomainSidCache();
        IdentityResolutionService.ClearManagerDisplayNameCache();
        LdapBatchHelper.ClearScanState();
        SecurityIdentifierPool.Clear();
        AdQueryTelemetry.Reset();
        ScanTiming.Reset();

        // The state becomes Running before any work starts, so IsRunning is true as soon as this
        // method returns.
        selectedProject.LastRun = DateTime.Now;
        selectedProject.State = Project.ProjectState.Running;

        // Exchange publishes the starting count atomically to GetActiveFolderCount readers on
        // other threads.
        Interlocked.Exchange(ref _activeNodeCount, selectedProject.ActiveFolderCount);

        // Filter rules apply only when the project engages them and the license is not free.
        _enableProjectFilterRuleFiltering = selectedProject.IsProjectFilterEngaged && !LicenseHelper.IsFreeLicense();

        // Create context — the context owns mutable run state; services consume it.
        _context = new ScanOperation(selectedProject);

        // The previous run's identity service is disposed before it is replaced, because it holds
        // resources that Dispose also releases.
        _identityResolutionService?.Dispose();
        _groupChainExpandService = null;

        // Create services sequentially.
        _exclusionChecker = new ExclusionChecker(_context);
        _shareScanner = new ShareScanner(_context, _progressService);
        _treeBuilder = new PermissionTreeBuilder(_progressService, GlobalSettings.Instance.PermissionMergeMode);
        var sidExpansionStopFilter = BuildSidExpansionStopFilter(selectedProject);
        // The group and identity services take the new operation's cancellation token, so
        // CancelScan also stops their directory work.
        _groupChainExpandService = new PermissionsReporter.Core.ActiveDirectory.GroupMembershipService(
            selectedProject.ExpandPrimaryGroupMembers, sidExpansionStopFilter, _context.GetCancellationToken());
        _identityResolutionService = new PermissionsReporter.Core.ActiveDirectory.IdentityResolutionService(
            _context.GetCancellationToken());
        // The collector depends on the identity and group services, and the file scanner depends
        // on the collector. That is why these are created last.
        _permissionsCollector = new PermissionsCollector(_context, _progressService, _identityResolutionService, _groupChainExpandService);
        _filePermissionsScanner = new FilePermissionsScanner(_progressService, _permissionsCollector);

        // The run takes the scan's token, so if cancellation comes before the task starts, the
        // body is skipped. The continuation has no options and still runs in that case.
        return Task.Run(() =>
        {
            try
            {
                // Impersonation is used only when the project asks for it and the license is not
                // free. The stored password is decrypted just before the call.
                if (selectedProject.UseImpersonation && !LicenseHelper.IsFreeLicense())
                    WindowsImpersonationHelper.RunImpersonated(selectedProject.ImpersonationDomain!,
                        selectedProject.ImpersonationUser!, CryptoHelper.DecryptString(selectedProject.ImpersonationPassword!),
                        selectedProject.ImpersonateNewCredentials, RunScan);
                else
                    RunScan();
            }
            catch (Exception ex)
            {
                // On out-of-memory the store is emptied to release the partial results before the
                // error is logged.
                if (ex is OutOfMemoryException)
                    _progressService?.ResetStore();
                LogError(ex, "[RUN] Top level error.", string.Empty);
            }
        }, _context.GetCancellationToken()).ContinueWith(_ =>
        {
            try
            {
                // Marking completion and refreshing the store happen here, so they run whether the
                // scan succeeded, failed or was cancelled.
                _context!.MarkCompleted();
                _progressService?.RefreshAll(IsCancelRequested());
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                LogError(ex, "[RUN] Post-scan cleanup error.", string.Empty);
            }
            finally
            {
                // Cancelled if a cancel was requested at any point during the run, otherwise Idle.
                // It sits in finally so the project never stays Running.
                selectedProject.State = IsCancelRequested() ? Project.ProjectState.Cancelled : Project.ProjectState.Idle;
            }
        });
    }

    private void RunScan()
    {
        // The share scan runs in parallel with the folder walk. The finally block waits for it, so
        // RunScan returns, and the continuation fires, only after both are done. A fault in the
        // share scan surfaces through Wait as an AggregateException, which the top-level catch
        // logs.
        var shareScanTask = StartShareScan();
        try
        {
            RecursiveScanImpImp();
        }
        finally
        {
            shareScanTask.Wait();
        }
    }

    private Task StartShareScan()
    {
        EnsureStarted();
        return _shareScanner?.StartAsync() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Guards the members that need _context, throwing if StartScan has not been called yet.
    /// </summary>
    private void EnsureStarted()
    {
        if (_context == null)
            throw new InvalidOperationException(ResourceStringLoader.GetString(401131441));
    }

    /// <summary>
    /// Requests cancellation of the current scan.
    /// </summary>
    public void CancelScan()
    {
        EnsureStarted();
        // The same source feeds the dispatcher, the services and every IsCancelRequested check, so
        // one call stops all of them.
        _context!.GetCancellationSource().Cancel();
    }

    private ExclusionReason IsExcluded(FileFinder fileFinder, string path, string parentPath, int depth)
    {
        EnsureStarted();
        // Returns NotExcluded when no checker exists.
        return _exclusionChecker?.ShouldExclude(fileFinder, path, parentPath, depth) ?? ExclusionReason.NotExcluded;
    }

    private void RecursiveScanImpImp()
    {
        EnsureStarted();
        // Only checked, non-empty folders are scanned, and nested or repeated ones are dropped so
        // that no subtree is walked twice.
        var rootFolders = RemoveNestedFolders(_context!.Project.Folders.Where(f => f.IsCheckedAndNotEmpty), out var wasDedupApplied);

        if (wasDedupApplied)
            Logger.Instance.AddWarning("[RUN] Some folders were removed because they are duplicates or subfolders of other selected folders.", string.Empty);

        var rootPaths = ExpandRootPaths(rootFolders.Select(f => f.FolderPath));

        // The dispatcher window comes from the thread limit (see GetThreadWindowSize).
        var batchSize = GetThreadWindowSize();
        using var dispatcher = new WorkStealingDispatcher(batchSize, _context.GetCancellationToken());

        var connectedPaths = new List<string>();
        try
        {
            for (var i = 0; i < rootPaths.Count; ++i)
            {
                // Cancellation is checked between roots, so the remaining roots are skipped once a
                // cancel is requested.
                if (_context.GetCancellationToken().IsCancellationRequested) break;
                var path = rootPaths[i];

                try
                {
                    // Only connections this scan actually opened are recorded. Those, and no
                    // others, are disconnected in the finally block.
                    var connectedPath = ConnectIfUncPath(path, out var madeConnection);
                    if (!string.IsNullOrEmpty(connectedPath) && madeConnection)
                        connectedPaths.Add(connectedPath);
                    using var folderFinder = FileFinder.FromFilePath(path);

                    var excluded = false;
                    List<AccessRuleEntry>? creatorPlaceholderCrossDomainSids = null;
                    var sec = AccessControl.GetAccessControlCore<System.Security.AccessControl.DirectorySecurity>(path, false);
                    // The third argument is true here and in SpawnChildSubFolderTask. The
                    // collector reports through out parameters whether anything was excluded and
                    // which creator-placeholder cross-domain entries it found.
                    var permissionItems = _permissionsCollector?.CollectPermissions(path, sec, true, out excluded, out creatorPlaceholderCrossDomainSids);

                    if (permissionItems == null) throw new InvalidOperationException("DoRow returned null.");

                    // Roots get their list index as row id, and every other node gets -1 through
                    // BuildRow.
                    var row = BuildRow(null, path, folderFinder.LastMod, sec, permissionItems, i);
                    // Flagged only when the collector excluded something and no permission was
                    // left, so a folder that simply has no entries is not flagged.
                    row.AllPermissionsExcluded = excluded && permissionItems.Count == 0;
                    row.CreatorPlaceholdersExcluded = AccessRuleEntry.AnyAppliesToChildren(creatorPlaceholderCrossDomainSids);
                    PermissionsStore.GetInstance().AddFolderCount(1);
                    // Roots start at depth 1 and are queued with their whacked path, which
                    // SpawnSubFolderTask concatenates file names onto.
                    dispatcher.Enqueue(new FolderSnapshot(row, permissionItems, 1, path.GetWhackedPath(), creatorPlaceholderCrossDomainSids));
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    // A root that fails here is never queued and so never reaches
                    // SetNodeCompleteState. The active count is therefore reduced here instead.
                    Interlocked.Decrement(ref _activeNodeCount);
                    LogError(ex, "Error scanning folder.", path);
                }
            }

            // Each queued snapshot is enumerated by SpawnSubFolderTask. The second callback marks
            // as cancelled any snapshot the dispatcher drops after cancellation.
            dispatcher.RunAndDrain(
                scanTask => SpawnSubFolderTask(scanTask, dispatcher),
                scanTask => SetNodeCompleteState(scanTask.GetFolder(), TaskStatus.Canceled));
        }
        finally
        {
            for (var i = 0; i < connectedPaths.Count; ++i)
            {
                var connectedPath = connectedPaths[i];
                // A failed disconnect is only logged, so the remaining connections are still
                // released.
                if (connectedPath.DisconnectRemote()) continue;
                Logger.Instance.AddWarning("[NETCONN] Unable to disconnect remote", connectedPath);
            }
        }
    }

    private static void LogError(Exception ex, string message, string resource)
    {
        // A null exception is ignored, and logging runs inside IgnoreErrors.
        if (ex == null) return;

        LanguageUtils.IgnoreErrors(() =>
            Logger.Instance.AddError(ResourceStringLoader.GetString(401131351) + message + ResourceStringLoader.GetString(401139255) + ex.GetFullMessage(), resource));
    }

    private string ConnectIfUncPath(string path, out bool madeConnection)
    {
        EnsureStarted();
        madeConnection = false;
        var connectedPath = string.Empty;

        try
        {
            // Credentials are applied only to UNC roots, and only when the project enables
            // authenticated network paths.
            if (path.IsPathUnc() && _context!.Project.AuthNetworkPaths)
            {
                if (LicenseHelper.IsFreeLicense())
                {
                    Logger.Instance.AddWarning("[NETCONN] Impersonation credentials are ignored for UNC root paths when impersonation context is already active. Use Use Impersonation flow for UNC credentials.", path);
                    // With a free license a warning is logged and an empty path is returned, so no
                    // connection is made and nothing is recorded for disconnection.
                    return connectedPath;
                }

                var netUser = _context.Project.NetworkPathUser;
                var netPwd = CryptoHelper.DecryptString(_context.Project.NetworkPathPwd);
                // A user name and a password that is not whitespace are both required. Otherwise
                // no connection is attempted and an empty path is returned.
                if (!string.IsNullOrEmpty(netUser) && !string.IsNullOrWhiteSpace(netPwd))
                {
                    var machine = path.GetComputerFromPath();
                    if (!string.IsNullOrEmpty(machine))
                    {
                        // The connection targets the server's IPC$ share, not the folder itself.
                        // For example, if GetComputerFromPath gives "srv01", the target is
                        // \\srv01\IPC$.
                        connectedPath = "\\\\" + machine + "\\IPC$";

                        if (WindowsNetworking.ConnectToRemote(connectedPath, netUser, netPwd, out var errorCode))
                        {
                            madeConnection = true;
                        }
                        else
                        {
                            // On a credential conflict the existing session is reused. The path is
                            // still returned, but madeConnection stays false, so the caller will
                            // not disconnect a session it did not open.
                            if (errorCode == ErrorSessionCredentialConflict)
                            {
                                Logger.Instance.AddWarning("[NETCONN] Existing session credentials conflict. The UNC network path will be accessed with existing credentials.", path);
                            }
                            else
                            {
                                // Any other error code is thrown, then caught below and logged, so
                                // the root scan continues without the connection.
                                throw new Exception("Connecting to " + connectedPath + ". Return code: " + errorCode);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            LogError(ex, "[NETCONN] Error connecting to network path.", path);
        }

        return connectedPath;
    }

    /// <summary>
    /// Environment variables in each root are expanded, for example %SystemDrive% to its value.
    /// Each path is expanded separately inside IgnoreErrors, and input order is kept.
    /// </summary>
    private static List<string> ExpandRootPaths(IEnumerable<string> paths)
    {
        var expandedPaths = new List<string>();
        foreach (var path in paths)
        {
            LanguageUtils.IgnoreErrors(() =>
                expandedPaths.Add(Environment.ExpandEnvironmentVariables(path)));
        }
        return expandedPaths;
    }

    /// <summary>
    /// Removes folders that are subfolders of other selected folders, and folders with identical paths.
    /// </summary>
    public static List<ProjectFolder> RemoveNestedFolders(IEnumerable<ProjectFolder> allTheFolders, out bool wasDedupApplied)
    {
        // The HashSet drops equal folder objects. The DistinctBy below then drops different
        // objects that share a path, ignoring case.
        var allFolders = new HashSet<ProjectFolder>(allTheFolders).ToList();

        // De-dupe identical paths first (by string content, not reference identity)
        var uniqueByPath = allFolders.DistinctBy(f => f.FolderPath.GetWhackedPath(), StringComparer.OrdinalIgnoreCase).ToList();
        // The flag compares against the list after object-level de-duplication.
        wasDedupApplied = uniqueByPath.Count < allFolders.Count;

        var subFolders = new List<ProjectFolder>();

        // Identify subfolders by comparing string prefix
        foreach (var folder in uniqueByPath)
        {
            // Although named parentPath, this is the current folder's own path. It is tested
            // against every other folder's path as a prefix.
            var parentPath = folder.FolderPath.GetWhackedPath();

            var potentialParents = uniqueByPath.Where(f => f != folder);
            foreach (var otherFolder in potentialParents)
            {
                var childPath = otherFolder.FolderPath.GetWhackedPath();
                // A folder is nested when its whacked path starts with another folder's whacked
                // path, ignoring case. For example, with "C:\Data\" and "C:\Data\Sub\", the second
                // is marked and removed, and "C:\Data\" stays.
                if (parentPath.StartsWith(childPath, StringComparison.OrdinalIgnoreCase))
                {
                    subFolders.Add(folder);
                    break;
                }
            }
        }

        // Removal happens after the loop, so every folder is tested against the full unique list.
        var removedCount = uniqueByPath.RemoveAll(subFolders.Contains);
        if (removedCount > 0)
            wasDedupApplied = true;

        return uniqueByPath;
    }

    /// <summary>
    /// Enumerate and dispatch child folders.
    /// </summary>
    private void SpawnSubFolderTask(FolderSnapshot scanTask, WorkStealingDispatcher dispatcher)
    {
        try
        {
            using var fileFinder = new FileFinder();

            // File names are appended directly to this path, so the snapshot path must already end
            // in a separator.
            var path = scanTask.GetPath();

            var project = Project.Instance;
            // File-level security is read only when a file owner or file permission report is
            // enabled.
            var needFileSecurity = project.EnableFileOwnerReport || project.EnableFilePermissionsReport;

            // Starts null and is passed by ref to every file scan in this folder, so those scans
            // share it.
            List<PermissionsItem>? legacyJunkArrangementBuffer = null;

            var filesInSubFolderTask = 0;
            var fileSizeInSubFolderTask = 0L;

            try
            {
                if (fileFinder.FindFile(path + PathConstants.WildCardMatchAll))
                {
                    do
                    {
                        // The dot entries and entries with empty names are skipped.
                        if (fileFinder.IsDots || fileFinder.IsNameEmpty) continue;

                        if (fileFinder.IsFolder)
                        {
                            var folderPath = path + fileFinder.FileName;
                            // Each subfolder is handed to SpawnChildSubFolderTask with this
                            // folder's node and depth. The folder count then rises by one whether
                            // the child is queued, kept as excluded, skipped or fails.
                            SpawnChildSubFolderTask(scanTask.GetFolder(), fileFinder, folderPath, scanTask.Depth, dispatcher);
                            PermissionsStore.GetInstance().AddFolderCount(1);
                        }
                        else
                        {
                            if (needFileSecurity)
                            {
                                //file security checks are expensive...only do it if requested...
                                var filePath = path + fileFinder.FileName;
                                try
                                {
                                    _filePermissionsScanner?.Scan(scanTask.GetFolder(), filePath, fileFinder, scanTask.GetItems(), scanTask.Children, ref legacyJunkArrangementBuffer, project);
                                }
                                catch (Exception ex) when (ex is not OutOfMemoryException)
                                {
                                    // A single file's failure is logged and enumeration goes on
                                    // with the next entry.
                                    LogError(ex, "[FILE] Error enumerating a file.", filePath);
                                }
                            }
                            fileSizeInSubFolderTask += fileFinder.FileSize;
                            // For example, 1300 files give flushes at 512 and 1024, and the
                            // finally block pushes the last 276.
                            if (++filesInSubFolderTask >= FileCountFlushThreshold)
                            {
                                PermissionsStore.GetInstance().AddTotalBytes(fileSizeInSubFolderTask);
                                PermissionsStore.GetInstance().AddFileCount(filesInSubFolderTask);
                                filesInSubFolderTask = 0;
                                fileSizeInSubFolderTask = 0;
                            }
                        }
                    } while (!IsCancelRequested() && fileFinder.FindNext());
                }
            }
            finally
            {
                if (filesInSubFolderTask > 0)
                {
                    PermissionsStore.GetInstance().AddTotalBytes(fileSizeInSubFolderTask);
                    PermissionsStore.GetInstance().AddFileCount(filesInSubFolderTask);
                }
            }

            // This runs after enumeration, so this node finalizes only after its children have
            // been queued.
            SetNodeCompleteState(scanTask.GetFolder(), IsCancelRequested() ? TaskStatus.Canceled : TaskStatus.RanToCompletion);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // If the enumeration throws, the node is still completed, as Faulted, or as Canceled
            // when a cancel is pending, so its parents can still finalize.
            SetNodeCompleteState(scanTask.GetFolder(), IsCancelRequested() ? TaskStatus.Canceled : TaskStatus.Faulted);
            LogError(ex, "[FOLDER] Error enumerating a folder.", scanTask.GetFolder().FullPath);
        }
    }

    private void SpawnChildSubFolderTask(FolderNode parent, FileFinder fileFinder, string filePath, int depth, WorkStealingDispatcher dispatcher)
    {
        List<AccessRuleEntry>? creatorPlaceholderCrossDomainSids = null;
        var excluded = false;

        try
        {
            var exclusionReason = IsExcluded(fileFinder, filePath, parent.FullPath, depth);
            // An excluded folder is dropped without a node unless the project shows excluded
            // folders. In that case it is kept below as an Excluded node.
            if (exclusionReason != ExclusionReason.NotExcluded && _context?.Project.ShowExcludedFoldersInResults == false)
            {
                LogExclusionWarning(exclusionReason, filePath);
                return;
            }

            var sec = AccessControl.GetAccessControlCore<System.Security.AccessControl.DirectorySecurity>(filePath, false);
            var permissionItems = _permissionsCollector?.CollectPermissions(filePath, sec, true, out excluded, out creatorPlaceholderCrossDomainSids);

            if (permissionItems == null) throw new InvalidOperationException("DoRow returned null.");

            var row = BuildRow(parent, filePath, fileFinder.LastMod, sec, permissionItems);
            row.AllPermissionsExcluded = excluded && permissionItems.Count == 0;
            row.CreatorPlaceholdersExcluded = AccessRuleEntry.AnyAppliesToChildren(creatorPlaceholderCrossDomainSids);
            if (exclusionReason == ExclusionReason.NotExcluded)
            {
                // Only folders that are not excluded are queued at depth + 1. Excluded ones keep
                // their node but their subtree is never walked.
                dispatcher.EnqueueBalanced(new FolderSnapshot(row, permissionItems, depth + 1, filePath.GetWhackedPath(), creatorPlaceholderCrossDomainSids));
            }
            else
            {
                row.State = FolderNode.NodeState.Excluded;
                if (_enableProjectFilterRuleFiltering)
                {
                    // An excluded node never passes through SetNodeCompleteState, so filter rules
                    // are applied to it here instead.
                    row.ApplyFilterRules(_context!.Project.ScanFilterRuleGroup);
                    row.RefreshVisibility();
                }
                LogExclusionWarning(exclusionReason, filePath);
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            LogError(ex, "Error scanning folder.", filePath);
        }
    }

    private static void LogExclusionWarning(ExclusionReason exclusionReason, string filePath)
    {
        // Both callers pass only excluded reasons. Any other value, including NotExcluded, reaches
        // the default branch and throws.
        switch (exclusionReason)
        {
            case ExclusionReason.ExcludedByDepth:
                Logger.Instance.AddWarning("[FILTER] Excluded folder scanned. Subfolder Depth Exclusion", filePath);
                break;
            case ExclusionReason.ExcludedByPath:
                Logger.Instance.AddWarning("[FILTER] Excluded folder scanned. Exclude Path Exclusion", filePath);
                break;
            case ExclusionReason.ExcludedByName:
                Logger.Instance.AddWarning("[FILTER] Excluded folder scanned. Exclude Name Exclusion", filePath);
                break;
            case ExclusionReason.ExcludedHiddenOrSystemFolder:
                Logger.Instance.AddWarning("[FILTER] Excluded folder scanned. Hidden Or System Folder", filePath);
                break;
            case ExclusionReason.ExcludedOffline:
                Logger.Instance.AddWarning("[FILTER] Excluded folder scanned. Offline", filePath);
                break;
            case ExclusionReason.ExcludedVirtual:
                Logger.Instance.AddWarning("[FILTER] Excluded folder scanned. Virtual", filePath);
                break;
            case ExclusionReason.ExcludedJunctionOrSymlink:
                Logger.Instance.AddWarning("[FILTER] Excluded folder scanned. Junction or Symlink", filePath);
                break;
            case ExclusionReason.ExcludedDfsLink:
                Logger.Instance.AddWarning("[FILTER] Excluded folder scanned. DFS Link", filePath);
                break;
            case ExclusionReason.ExcludedRecursiveReparse:
                Logger.Instance.AddWarning("[FILTER] Excluded folder scanned. Recursive Reparse", filePath);
                break;
            case ExclusionReason.ExcludedParentReparse:
                Logger.Instance.AddWarning("[FILTER] Excluded folder scanned. Parent Reparse", filePath);
                break;
            default:
                throw new InvalidEnumArgumentException();
        }
    }

    private void SetNodeCompleteState(FolderNode result, TaskStatus taskStatus)
    {
        EnsureStarted();

        // Records that this node's own enumeration is done. Its final state still waits until no
        // child is scanning.
        result.SelfScanComplete = true;

        lock (_nodeCompleteLock)
        while (true)
        {
            // The walk stops at the first node that is not ready. The last child to finish will
            // restart the walk from below.
            if (!result.SelfScanComplete || result.HasScanningChild())
                break;

            if (result.State == FolderNode.NodeState.Scanning)
            {
                // The triggering node's status is applied to each ancestor that is finalized in
                // this walk. For example, a Faulted child whose parent has finished its own
                // enumeration marks that parent Error as well.
                result.State = taskStatus switch
                {
                    TaskStatus.RanToCompletion => FolderNode.NodeState.Complete,
                    TaskStatus.Canceled => FolderNode.NodeState.Canceled,
                    _ => FolderNode.NodeState.Error
                };

                // Only the completion of a root lowers the active count, so the count tracks
                // roots, not every folder.
                if (result.IsRoot())
                    Interlocked.Decrement(ref _activeNodeCount);
            }

            // Filtering is applied after the node's subtree is final, so visibility and pruning
            // see the complete set of children.
            if (_enableProjectFilterRuleFiltering)
            {
                result.ApplyFilterRules(_context!.Project.ScanFilterRuleGroup);
                result.RefreshVisibility();
                result.PruneHidden();
            }

            // Exit conditions - iterative
            if (result.IsRoot() || result.Parent == null)
                break;

            // Move to the parent node for the next iteration
            result = result.Parent;
        }
    }

    /// <summary>
    /// Gives 1 when the thread limit is 0, and otherwise six slots per thread, capped at 64. For
    /// example, 4 threads give 24, and 20 threads give 120, which is capped to 64.
    /// </summary>
    private static int GetThreadWindowSize()
    {
        var threads = GlobalSettings.Instance.ThreadLimit;
        if (threads == 0)
            return 1;
        return Math.Min(threads * 6, 64);
    }

    /// <summary>
    /// Builds the SID exclusion set from the checked group expansion exclusions.
    /// Returns <c>null</c> when there are none.
    /// </summary>
    private static HashSet<string>? BuildSidExpansionStopFilter(Project project)
    {
        // Only checked exclusions with a SID are used, and they are matched ignoring case.
        // Returning null when there are none lets the group service tell "no filter" apart from an
        // empty one.
        var sids = project.GroupExpandExclusions
            .Where(e => e.IsChecked && !string.IsNullOrEmpty(e.SidString))
            .Select(e => e.SidString)
            .ToList();
        if (sids.Count == 0) return null;
        return new HashSet<string>(sids, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Creates a tree node for the given path below an optional parent.
    /// </summary>
    private FolderNode BuildRow(FolderNode? parent, string path,
        DateTime lastMod, System.Security.AccessControl.FileSystemSecurity? sec, List<PermissionsItem> permissionItems, int? rowId = null)
    {
        // A missing rowId becomes -1. Only roots pass an index.
        var result = _treeBuilder?.BuildNode(parent, path, lastMod, sec, permissionItems, rowId ?? -1);
        if (result == null) throw new InvalidOperationException("CreateRow returned null.");

        return result;
    }

    /// <summary>
    /// Disposes the scanner and releases resources.
    /// </summary>
    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the resources used by the <see cref="ProjectScanner"/>.
    /// </summary>
    /// <param name="disposing">True to release managed resources.</param>
    protected void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            // Disposes the identity service and the current operation's cancellation source. The
            // other services are left to be collected.
            _identityResolutionService?.Dispose();
            _context?.GetCancellationSource().Dispose();
        }
    }
}
