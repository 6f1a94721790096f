#region Usings

using System.Collections.Concurrent;
using System.Security.Principal;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using Views;

#endregion

/// <summary>
/// Singleton holding all of the scan results
/// </summary>
public sealed class PermissionsStore : IPrincipalStore
{
    /// <summary>
    /// Lazily created singleton instance.
    /// </summary>
    private static readonly Lazy<PermissionsStore> instance = new Lazy<PermissionsStore>(() => new PermissionsStore());

    /// <summary>
    /// Lock for the matching file list returned by <see cref="GetPrincipalEntries"/>.
    /// </summary>
    private readonly Lock fileListLock = new ();

    /// <summary>
    /// Lock for <see cref="RootFolderNodes"/>.
    /// </summary>
    private readonly Lock rootFolderLock = new ();

    /// <summary>
    /// Global lock for <see cref="ShareSecurityEntries"/> observable collection.
    /// </summary>
    private readonly Lock shareSecurityLock = new();

    /// <summary>
    /// Sort direction passed to the comparer together with <see cref="sortKey"/>.
    /// </summary>
    private bool sortAscending;

    /// <summary>
    /// This <see cref="Func{T, TResult}"/> value is the sort key property, can be a single property only.
    /// </summary>
    private Func<AccessEntry, object?>? sortKey;

    /// <summary>
    /// Number of files scanned so far.
    /// </summary>
    private long fileCount;

    /// <summary>
    /// Number of folders scanned so far.
    /// </summary>
    private long folderCount;

    /// <summary>
    /// Total size scanned so far.
    /// </summary>
    private long totalBytes;

    /// <summary>
    /// Cached entries last returned by <see cref="GetSortedPermissionNodes"/>.
    /// </summary>
    private List<AccessEntry>? cachedEntries;

    /// <summary>
    /// Filter flag that <see cref="cachedEntries"/> was built with.
    /// </summary>
    private bool cachedApplyPostFilter;

    /// <summary>
    /// Optimization flag which is marked as true if the sort operation is OK to skip.
    /// </summary>
    private bool sortedCacheValid;

    /// <summary>
    /// Optimization flag which is marked as true if the file permissions list limiter has been initialized.
    /// </summary>
    private bool maxEntriesLoaded;

    /// <summary>
    /// Maximum number of file permissions entries the user has requested.
    /// </summary>
    private int maxEntries = -1;

    /// <summary>
    /// Filter statistics to track how many items were filtered out of the original scan.
    /// </summary>
    private readonly FilterRuleCache filterStatistics = new ();

    /// <summary>
    /// Filter that should be applied to each scanned post-processing object in order to determine if its
    /// visibility should be hidden or shown in the results.
    /// </summary>
    private FilterRuleGroup includeRules = new ();

    /// <summary>
    /// Reset by ResetStore and rebuilt from the folder tree by UpdateStatistics.
    /// </summary>
    private readonly TreeStatistics statistics = new ();

    /// <summary>
    /// Concurrent because scan workers add owners. Names that differ only in case share one entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, OwnerData> owners = new ConcurrentDictionary<string, OwnerData>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Filter that should be applied at time of scanning in order to determine if any permissions should be
    /// collected.
    /// </summary>
    private FilterRuleGroup excludeRules = new ();

    /// <summary>
    /// Candidate file list matching filter criteria.
    /// </summary>
    private List<FileAccessNode> fileAccessNodes = new List<FileAccessNode>();

    /// <summary>
    /// Is <see langword="true"/> if the scan filter was active for any reason.
    /// </summary>
    public bool HasActiveFilter() => HasIncludeFilter() || HasExcludeFilter();

    /// <summary>
    /// Is <see langword="true"/> if the post-processing filter is active and should hide certain results.
    /// </summary>
    public bool HasIncludeFilter() => FilterRuleGroup.IsScanFilterRulePresent(GetIncludeRules());

    /// <summary>
    /// Is <see langword="true"/> if the scan time filter is active (which influences the scan time to include
    /// only selected accounts, objects, or types).
    /// </summary>
    public bool HasExcludeFilter() => FilterRuleGroup.IsScanFilterRulePresent(GetExcludeRules());

    /// <summary>
    /// Returns the status text describing which filters are active.
    /// </summary>
    public string GetFilterStatusText()
    {
        // Order matters: the combined case must be tested before either single case.
        if (HasIncludeFilter() && HasExcludeFilter())
        {
            return StatusStrings.FilterActiveBoth;
        }

        if (HasIncludeFilter())
        {
            return StatusStrings.FilterActivePost;
        }

        // There is no include filter here, so an exclude filter alone gives the scan-only text.
        if (!HasExcludeFilter())
        {
            return StatusStrings.FilterInactive;
        }

        return StatusStrings.FilterActiveScan;
    }

    /// <summary>
    /// Static property to return the singleton instance (lazily).
    /// </summary>
    public static PermissionsStore GetInstance() => instance.Value;

    /// <summary>
    /// Owners of the scanned objects, keyed by name without regard to case.
    /// </summary>
    private ConcurrentDictionary<string, OwnerData> GetOwnersDictionary() => owners;

    /// <summary>
    /// Returns the list of currently scanned object owners.
    /// </summary>
    public ICollection<OwnerData> GetOwnerData()
    {
        // ConcurrentDictionary.Values is a snapshot; owners added later do not appear in it.
        return GetOwnersDictionary().Values;
    }

    /// <summary>
    /// Returns the live list, not a copy. This store changes it under fileListLock.
    /// </summary>
    public List<FileAccessNode> GetPrincipalEntries()
    {
        return fileAccessNodes;
    }

    /// <summary>
    /// Replaces the list reference. The previous list is no longer touched by this store.
    /// </summary>
    public void SetPrincipalEntries(List<FileAccessNode> entries)
    {
        fileAccessNodes = entries;
    }

    /// <summary>
    /// Hierarchical root nodes (usually folders) in the scanned results, which act as a parent to all other
    /// results.
    /// </summary>
    public ObservableDispatchedCollection<FolderNode> RootFolderNodes { get; } = new ();

    /// <summary>
    /// List (split out by SIDs) of the security entries configured on Windows file shares.
    /// </summary>
    public ObservableDispatchedCollection<ShareSecurityEntry> ShareSecurityEntries { get; } = new ();

    /// <summary>
    /// Tracks resolved principals and history across the UI thread and any scan workers.
    /// </summary>
    public SecurityPrincipalCache GetPrincipalCache() => principalCache;

    private readonly SecurityPrincipalCache principalCache = new ();

    /// <summary>
    /// Information on what percentage of permission entries were filtered out by the post-processing filter.
    /// </summary>
    public FilterRuleCache FilterStats => filterStatistics;

    /// <summary>
    /// Filter for hiding accounts, objects, or permission types which are "noise" or otherwise unwanted.
    /// May be changed mid-scan or after the scan is complete.
    /// </summary>
    public FilterRuleGroup GetIncludeRules() => includeRules;

    private void SetIncludeRules(FilterRuleGroup filter)
    {
        includeRules = filter;
    }

    /// <summary>
    /// Filter to limit what scan results are returned - processed while the scan is running.
    /// </summary>
    public FilterRuleGroup GetExcludeRules() => excludeRules;

    private void SetExcludeRules(FilterRuleGroup filter)
    {
        excludeRules = filter;
    }

    /// <summary>
    /// Only root folders count. Share entries or matching files alone do not make this true.
    /// </summary>
    public bool HasData => RootFolderNodes.Count > 0;

    /// <summary>
    /// Returns a flattened list of nodes, sorted by the sort key configured with <see cref="SetSortKey"/>.
    /// </summary>
    /// <param name="applyPostFilter"><see langword="true"/> to exclude non-matching accounts from the full node list.</param>
    /// <returns>Filtered items, sorted if a sort key is configured.</returns>
    public IReadOnlyList<AccessEntry> GetSortedPermissionNodes(bool applyPostFilter)
    {
        // Without a sort key nothing is cached, and a fresh unsorted list is built on each call.
        if (sortKey is null)
        {
            return CollectEntries(true,
                applyPostFilter);
        }

        // The cache is reused only if it was built with the same post-filter flag. Switching the
        // flag rebuilds it.
        List<AccessEntry>? cacheArray = cachedEntries;
        if (cacheArray != null && cachedApplyPostFilter == applyPostFilter)
        {
            // Only SetSortKey, ApplyFilters and ResetStore clear this flag. Nodes added to the
            // tree in between do not, so the earlier list is returned.
            if (sortedCacheValid)
            {
                return cacheArray;
            }

            // Reuse allocation by clearing and repopulating
            cacheArray.Clear();

            // Thread safe - check <see cref="rootFolderLock"/>
            FolderNode[] rootNodes;
            using (rootFolderLock.EnterScope())
            {
                rootNodes = RootFolderNodes.ToArray();
            }

            foreach (FolderNode rootNode in rootNodes)
            {
                rootNode.CollectVisibleItems(cacheArray, true, applyPostFilter, true);
            }
        }
        else
        {
            // If CollectEntries throws, the cache is left empty rather than holding the previous
            // list.
            cachedEntries = null;

            cacheArray = CollectEntries(true, applyPostFilter);
            cachedEntries = cacheArray;
            cachedApplyPostFilter = applyPostFilter;
        }

        // Sorts in place. Every caller gets this same list object, so a later re-sort or refill
        // changes what earlier callers hold.
        cacheArray.Sort(new KeyComparer<AccessEntry>(sortKey, sortAscending));

        // Mark cache optimization safe - returned collection is sorted as last requested
        sortedCacheValid = true;

        return cacheArray;
    }

    /// <summary>
    /// Is <see langword="true"/> if the matching file list has reached the configured maximum number of entries.
    /// </summary>
    public bool IsEntryLimitReached()
    {
        // The limit is read from the project once after each reset. Later changes to the setting
        // are not seen until ResetStore. -1 means no limit.
        if (!maxEntriesLoaded)
        {
            maxEntries = Project.Instance.FilePermissionsMaxEntries;
            maxEntriesLoaded = true;
        }

        if (maxEntries == -1)
        {
            return false;
        }

        // With a limit of 100, the limit counts as reached once the list holds 100 entries.
        return GetPrincipalEntries().Count >= maxEntries;
    }

    /// <summary>
    /// Gets the filesystem nodes (files and folders) of all root folders.
    /// </summary>
    public IEnumerable<AccessEntry> EnumerateEntries(bool includeNestedFolders, bool applyPostFilter)
    {
        // Thread safe - check <see cref="rootFolderLock"/>
        FolderNode[] rootNodes;
        using (rootFolderLock.EnterScope())
        {
            rootNodes = RootFolderNodes.ToArray();
        }

        // Only the root snapshot is taken under the lock. The walk into each tree is deferred
        // until the caller enumerates, outside the lock.
        return rootNodes.SelectMany(node =>
        {
            return node.EnumerateVisibleItems(includeNestedFolders, applyPostFilter, true);
        });
    }

    /// <summary>
    /// Thread-safe, return a snapshot array of current <see cref="RootFolderNodes"/> contents.
    /// </summary>
    public FolderNode[] GetRootFolderNodesSnapshot()
    {
        // Thread safe - check <see cref="rootFolderLock"/>
        using (rootFolderLock.EnterScope())
        {
            return RootFolderNodes.ToArray();
        }
    }

    /// <summary>
    /// Method to flatten the current contents of <see cref="RootFolderNodes"/>.
    /// </summary>
    /// <param name="includeNestedFolders">Include nested folders within the effective user's reach.</param>
    /// <param name="applyPostFilter"><see langword="true"/> to exclude non-matching accounts from the full node list.</param>
    /// <returns>Filtered, yet not naturally sorted items.</returns>
    public List<AccessEntry> CollectEntries(bool includeNestedFolders, bool applyPostFilter)
    {
        // Pre-calculate capacity to reduce resizing during recursive AddRange calls
        int estimatedVisibleCount =
            (int)Math.Min(SumTotalEntries(applyPostFilter),
                int.MaxValue);

        // Thread safe - check <see cref="rootFolderLock"/>
        FolderNode[] rootNodes;
        // The capacity estimate above and this snapshot are taken separately, so the estimate can
        // differ from the real count. It is clamped to int range and to at least 16, and the list
        // still grows as needed.
        using (rootFolderLock.EnterScope())
        {
            rootNodes = RootFolderNodes.ToArray();
        }

        // Pre-allocate with reasonable capacity
        var results = new List<AccessEntry>(Math.Max(estimatedVisibleCount, 16));
        foreach (FolderNode rootNode in rootNodes)
        {
            rootNode.CollectVisibleItems(results, includeNestedFolders, applyPostFilter, true);
        }

        return results;
    }

    /// <summary>
    /// Gets all visible hierarchical (flattened) result sets (files and folders) that will be inserted into the
    /// UI.<br/>
    /// This set differs from <see cref="RootFolderNodes"/> only in that its visibility has been filtered
    /// to meet GUI requirements.
    /// </summary>
    /// <param name="includeNestedFolders">Include the visible permissions nodes of each folder.</param>
    /// <returns>Nodes intended for display in the GUI, with pre-applied visibility flag.</returns>
    public IEnumerable<object> EnumerateVisibleNodes(bool includeNestedFolders)
    {
        // An explicit stack gives a depth-first, pre-order walk without recursion. Items are
        // pushed in reverse, so roots A, B, C are pushed as C, B, A and A pops first.
        Stack<object> result = new Stack<object>();

        // Thread safe - check <see cref="rootFolderLock"/>
        using (rootFolderLock.EnterScope())
        {
            for (int i = RootFolderNodes.Count - 1; i >= 0; i--)
            {
                result.Push(RootFolderNodes[i]);
            }
        }

        while (result.Count > 0)
        {
            object item = result.Pop();
            if (item is FolderNode folderNode)
            {
                // A hidden folder is skipped together with its whole subtree.
                if (folderNode.NodeVisibility != Visibility.Visible)
                {
                    continue;
                }

                // Locks are held only while pushing, never across a yield. This keeps the
                // enumerator from holding a lock while the caller runs.
                yield return folderNode;

                // Lock on <see cref="ChildFolderNodes"/> because the iteration accesses <see cref="HasFolderNodes"/>.
                if (folderNode.HasFolderNodes)
                {
                    var childFolderNodes = folderNode.ChildFolderNodes;
                    // ReSharper disable once InconsistentlySynchronizedField
                    lock (childFolderNodes)
                    {
                        for (int i = childFolderNodes.Count - 1; i >= 0; i--)
                        {
                            result.Push(childFolderNodes[i]);
                        }
                    }
                }

                // Only push on the permissions nodes if requested.
                // Lock on <see cref="PermissionsNodes"/> because the iteration accesses <see cref="HasPermissionsNodes"/>
                if (includeNestedFolders && folderNode.HasPermissionsNodes)
                {
                    // Pushed after the child folders, so these pop first. A folder's visible
                    // entries follow it directly, before its subfolders.
                    var permissionsNodes = folderNode.PermissionsNodes;
                    // ReSharper disable once InconsistentlySynchronizedField
                    lock (permissionsNodes)
                    {
                        for (int i = permissionsNodes.Count - 1; i >= 0; i--)
                        {
                            if (permissionsNodes[i].IsNodeVisible)
                            {
                                result.Push(permissionsNodes[i]);
                            }
                        }
                    }
                }

                continue;
            }

            if (item is AccessEntry permissionNode)
            {
                yield return permissionNode;
            }
        }
    }

    /// <summary>
    /// Not thread safe, use lock if method is called while scan threads are running.
    /// </summary>
    public void ResetStore()
    {
        // Reset any class data values
        sortKey = null;
        // With the key null, GetSortedPermissionNodes returns unsorted lists until SetSortKey is
        // called again.
        sortAscending = true;
        cachedEntries = null;
        sortedCacheValid = false;
        // Until IsEntryLimitReached runs again, maxEntries stays -1 and AddPrincipalEntry accepts
        // every entry.
        maxEntriesLoaded = false;
        maxEntries = -1;

        // Reset any counter types
        GetStatistics().Reset();
        // Interlocked because scan workers add to these counters concurrently.
        Interlocked.Exchange(ref folderCount, 0);
        Interlocked.Exchange(ref fileCount, 0);
        Interlocked.Exchange(ref totalBytes, 0);
        SetLastRefreshTime(null);

        // Clear all data collections
        using (fileListLock.EnterScope())
        {
            // Cleared in place, so anyone still holding the list sees it empty.
            GetPrincipalEntries().Clear();
        }

        using (rootFolderLock.EnterScope())
        {
            RootFolderNodes.Clear();
        }

        using (shareSecurityLock.EnterScope())
        {
            ShareSecurityEntries.Clear();
        }

        GetOwnersDictionary().Clear();
        FilterStats.ClearEntries();
        GetPrincipalCache().Clear();
        // Runs last, after every collection is cleared, so the released data can be reclaimed.
        MemoryManagement.FlushMemory();
    }

    public void AddShareSecurityEntry(ShareSecurityEntry entry)
    {
        using (shareSecurityLock.EnterScope())
        {
            ShareSecurityEntries.Add(entry);
        }
    }

    /// <summary>
    /// Called after child objects finish scanning, or at root folder beginning of scan.<br/>
    /// The folder node is added to the root of the hierarchical result set, otherwise if it was actually a
    /// child folder, it is added to its parent's child folder collection.
    /// </summary>
    /// <param name="folderNode">Folder node to add to the result set.</param>
    public void AddRootFolderNode(FolderNode folderNode)
    {
        if (folderNode.Parent is null)
        {
            using (rootFolderLock.EnterScope())
            {
                RootFolderNodes.AddItem(folderNode);
            }
        }
        else
        {
            folderNode.Parent.AddChildFolder(folderNode);
        }

        // Only count each folder once
        if (folderNode.HasSwitch(FileSystemNode.Switches.Registered) == false)
        {
            folderNode.SetSwitch(FileSystemNode.Switches.Registered, true);
            if (folderNode.AnyPermissionsNodesVisibleRecursive)
            {
                GetStatistics().IncrementActiveCount();
            }
        }
    }

    public void RegisterFolderStats(FolderNode folderNode)
    {
        FilterStats.Refresh(folderNode, GetPrincipalCache());
    }

    public void AddPrincipalEntry(FileAccessNode node)
    {
        using (fileListLock.EnterScope())
        {
            // Check and add under one lock, so concurrent workers cannot push the list past
            // maxEntries. With a limit of 100, the 101st entry is dropped without notice.
            if (maxEntries == -1 || GetPrincipalEntries().Count < maxEntries)
            {
                GetPrincipalEntries().Add(node);
            }
        }
    }

    public void AddOwnerData(OwnerData owner)
    {
        // The first owner stored under a name wins. Later owners with the same name, in any case,
        // are ignored.
        GetOwnersDictionary().TryAdd(owner.Name, owner);
    }

    public void TrackFileType2(string ownerName, string? fileType, long size)
    {
        // A new OwnerData is allocated on every call. Only the instance stored in the dictionary
        // records the file type.
        GetOwnersDictionary().GetOrAdd(ownerName, new OwnerData(ownerName)).TrackFileType(fileType, size);
    }

    public void SetSortKey(Func<AccessEntry, object?>? sortExpression, bool ascending)
    {
        // A null key is ignored, so sorting cannot be switched off here; only ResetStore clears
        // the key.
        if (sortExpression is null)
        {
            return;
        }

        // Invalidate optimization flag if sort descriptor changed
        if (sortKey != sortExpression || sortAscending != ascending)
        {
            // Delegates compare by method and target. An equal delegate with the same direction
            // keeps the cached order valid.
            sortedCacheValid = false;
        }

        sortKey = sortExpression;
        sortAscending = ascending;
    }

    public void SortPrincipalEntries(Func<FileAccessNode, object?>? sortExpression, bool ascending)
    {
        using (fileListLock.EnterScope())
        {
            GetPrincipalEntries().Sort(new KeyComparer<FileAccessNode>(sortExpression, ascending));
        }
    }

    /// <summary>
    /// Returns the total number of matching nodes (and not the count of currently visible nodes).
    /// </summary>
    public int GetEntryCount() => GetPrincipalEntries().Count;

    /// <summary>
    /// Gets the count of all flattened nodes, without the filter state.
    /// </summary>
    /// <returns>Count of all scanned nodes.</returns>
    public long SumVisibleEntries(bool applyPostFilter)
    {
        // Thread safe - check <see cref="rootFolderLock"/>
        FolderNode[] rootNodes;
        using (rootFolderLock.EnterScope())
        {
            rootNodes = RootFolderNodes.ToArray();
        }

        // Differs from SumTotalEntries only in passing false where that method passes
        // HasActiveFilter().
        return rootNodes.Sum(f => FolderNode.CountVisibleRecursive(f, false, applyPostFilter, true));
    }

    /// <summary>
    /// Gets the count of all visibly displayed nodes after <see cref="CollectEntries"/>
    /// </summary>
    /// <returns>Count of all scanned nodes after both filter queries (if any).</returns>
    public long SumTotalEntries(bool applyPostFilter)
    {
        // Thread safe - check <see cref="rootFolderLock"/>
        FolderNode[] rootNodes;
        using (rootFolderLock.EnterScope())
        {
            rootNodes = RootFolderNodes.ToArray();
        }

        return rootNodes.Sum(f => FolderNode.CountVisibleRecursive(f, HasActiveFilter(), applyPostFilter, true));
    }

    /// <summary>
    /// Returns the summed totals of all root folder trees, taking the active filters into account.
    /// </summary>
    public FolderNode.NodeSummary ComputeSummary(bool includeFiltered)
    {
        var totalCounts = new FolderNode.NodeSummary();

        // Thread safe - check <see cref="rootFolderLock"/>
        FolderNode[] rootNodes;
        using (rootFolderLock.EnterScope())
        {
            rootNodes = RootFolderNodes.ToArray();
        }

        // The flag covers scan-time filters too, not just the include filter.
        bool applyPostFilter = HasActiveFilter();
        foreach (FolderNode rootNode in rootNodes)
        {
            totalCounts += FolderNode.SummarizeTree(rootNode, applyPostFilter, includeFiltered);
        }

        return totalCounts;
    }

    /// <summary>
    /// Returns scan totals built from the stored statistics.
    /// </summary>
    public FolderNode.NodeSummary BuildSummary(bool includeFiltered)
    {
        long totalSearchTargets = GetStatistics().GetActiveCount();
        long visibleFolders = GetStatistics().GetNodeCount();
        long visibleFiles = GetStatistics().GetVisibleNodeCount();
        long visiblePermissions = GetStatistics().GetMemberCount();
        long visibleScannedMegabytes = GetStatistics().GetVisibleMemberCount();

        // With 10 visible folders and 3 from GetMemberCount, the inherited count becomes 13.
        long totalFolders = visibleFolders + visiblePermissions;
        long totalFiles = visibleFiles + visibleScannedMegabytes;

        var totals = new FolderNode.NodeSummary();
        totals.SetTotalCount(totalSearchTargets);
        totals.SetInheritedCount(totalFolders);
        totals.SetVisibleGroupCount(totalFiles);
        // With 40 visible files and 5 from GetVisibleMemberCount, this is 45 when filtered entries
        // are included, otherwise 40.
        totals.VisiblePermissionsCount = includeFiltered ? totalFiles : visibleFiles;
        totals.SetExplicitCount(visibleFolders);
        totals.SetSidCount(visibleFiles);

        return totals;
    }

    internal void UpdateStatistics()
    {
        FolderNode.NodeSummary counts = ComputeSummary(true);

        // Restore gets differences, not totals: inherited 50 and explicit 42 store 8. BuildSummary
        // adds these back to the visible counts.
        long scanFilteredVisibleFolders = counts.GetInheritedCount() - counts.GetExplicitCount();
        long scanFilteredVisibleFiles = counts.GetVisibleGroupCount() - counts.GetSidCount();
        GetStatistics().Restore(
            counts.GetTotalCount(),
            counts.GetExplicitCount(),
            counts.GetSidCount(),
            scanFilteredVisibleFolders,
            scanFilteredVisibleFiles);
    }

    public void RefreshAll(bool toggle)
    {
        // Thread safe - check <see cref="rootFolderLock"/>
        using (rootFolderLock.EnterScope())
        {
            for (int i = 0; i < RootFolderNodes.Count; i++)
            {
                FolderNode node = RootFolderNodes[i];
                // Pruning happens only when a scan-time filter is set.
                if (HasExcludeFilter())
                {
                    node.PruneHidden();
                }
            }
        }

        // Recomputed after pruning, so the counts reflect the pruned tree.
        UpdateStatistics();
        GetPrincipalEntries().TrimExcess();
        // Sent after the statistics update, so receivers see the new counts.
        WeakReferenceMessenger.Default.Send(new ToggleState(toggle));
        MemoryManagement.FlushMemory();
    }

    public void ClearFilters()
    {
        // Only the include rules are cleared; the exclude rules stay as they are.
        ApplyFilters(null);
    }

    public void SetExcludeFilter(FilterRuleGroup? filter)
    {
        if (filter is not null)
        {
            // A deep copy, so later edits to the caller's group do not change the stored filter.
            SetExcludeRules(filter.DeepCopy());
        }
        else
        {
            // Emptied in place, not replaced, so a group returned earlier by GetExcludeRules also
            // becomes empty.
            GetExcludeRules().RemoveChildren();
        }
    }

    public void SetIncludeFilter(FilterRuleGroup? filter)
    {
        if (filter is not null)
        {
            var copy = filter.DeepCopy();
            // Unconfigured rules are removed from the copy only; the caller's group keeps them.
            copy.PruneUnconfiguredRules();
            SetIncludeRules(copy);
        }
        else
        {
            GetIncludeRules().RemoveChildren();
        }
    }

    public void ApplyFilters(FilterRuleGroup? filter)
    {
        SetIncludeFilter(filter);
        // The cached list is kept but will be refilled and re-sorted on the next request.
        sortedCacheValid = false;

        // Null is passed down so every permission node is shown, instead of evaluating the emptied
        // group.
        FilterRuleGroup? activeFilter = filter is null ? null : GetIncludeRules();

        foreach (FolderNode node in GetRootFolderNodesSnapshot())
        {
            ApplyFilterRecursive(activeFilter, node);
        }

        UpdateStatistics();
    }

    /// <summary>
    /// Sets the visibility of every permissions node below <paramref name="folderNode"/> according to
    /// <paramref name="filter"/>, then refreshes the folder's visibility.
    /// </summary>
    /// <param name="filter">Filter for this node and all nested children; <see langword="null"/> shows all.</param>
    /// <param name="folderNode">Folder node to evaluate for permissions and child folders.</param>
    private static void ApplyFilterRecursive(FilterRuleGroup? filter, FolderNode folderNode)
    {
        if (folderNode.HasPermissionsNodes)
        {
            PermissionsNode perm;
            bool nullCheck = filter is null;
            for (int i = 0; i < folderNode.PermissionsNodes.Count; i++)
            {
                perm = folderNode.PermissionsNodes[i];
                bool visible = nullCheck || FilterEvaluator2.MatchesGroup(perm, filter, null);
                FolderNode.SetNodeVisible(perm, visible);
            }
        }

        if (folderNode.HasFolderNodes)
        {
            var childFolderNodes = folderNode.ChildFolderNodes;
            FolderNode[] children;
            // ReSharper disable once InconsistentlySynchronizedField
            lock (childFolderNodes)
            {
                children = childFolderNodes.ToArray();
            }

            for (int i = 0; i < children.Length; i++)
            {
                FolderNode child = children[i];
                ApplyFilterRecursive(filter, child);
            }
        }

        // Runs after all children are processed, so the folder's visibility is computed from their
        // new state.
        folderNode.RefreshVisibility();
    }

    public bool TryGetPrincipal
    (
        SecurityIdentifier securityIdentifier,
        string? domainName,
        out SecurityPrincipalDetails principal
    )
    {
        return GetPrincipalCache().TryGetCached(securityIdentifier, domainName, out principal);
    }

    public void AddPrincipal
    (
        SecurityIdentifier securityIdentifier,
        string? domainName,
        SecurityPrincipalDetails principal
    )
    {
        GetPrincipalCache().AddPrincipal(securityIdentifier, domainName, principal);
    }

    public void AddHistoricalSidRedirect
    (
        SecurityIdentifier historicalSecurityIdentifier,
        SecurityIdentifier liveSecurityIdentifier
    )
    {
        GetPrincipalCache().RegisterSidRedirect(historicalSecurityIdentifier, liveSecurityIdentifier);
    }

    public SecurityPrincipalDetails GetOrResolve
    (
        SecurityIdentifier securityIdentifier,
        string? domainName,
        Func<SecurityPrincipalDetails> principalLookup
    )
    {
        return GetPrincipalCache().GetOrResolve(securityIdentifier, domainName, principalLookup);
    }

    public TreeStatistics GetStatistics() => statistics;
    public long GetFolderCount() => Interlocked.Read(ref folderCount);
    public long GetFileCount() => Interlocked.Read(ref fileCount);
    public long GetTotalBytes() => Interlocked.Read(ref totalBytes);
    public DateTime? GetLastRefreshTime() => lastRefreshTime;

    public void SetLastRefreshTime(DateTime? time)
    {
        lastRefreshTime = time;
    }

    public void AddFolderCount(int count) => Interlocked.Add(ref folderCount, count);
    public void AddFileCount(int count) => Interlocked.Add(ref fileCount, count);
    public void AddTotalBytes(long bytes) => Interlocked.Add(ref totalBytes, bytes);

    private DateTime? lastRefreshTime;

    // Facts about the data behind a report, written in the JSON and XML report headers.
    public TimeSpan GetDuration() => ProjectScanner.GetInstance().ElapsedTime;

    public SecurityIdentifier? GetDomainSid() => PrincipalCatalog.GetPrincipals().Select(p => p.Sid?.AccountDomainSid).FirstOrDefault(sid => sid is not null);

    public bool IncludeOtherDomains()
    {
        SecurityIdentifier? domainSid = GetDomainSid();
        return domainSid is not null && PrincipalCatalog.GetPrincipals().Any(p => p.Sid?.AccountDomainSid is { } sid && sid != domainSid);
    }

    public bool IncludeInheritedPermissions() => GetPrincipalEntries().Any(e => e.IsInherited);

    public bool ExcludeExcludedPrincipals() => Project.Instance.HasPrincipalExclusions;

    public string GetReportBasis() => HasIncludeFilter() ? "PostScanFilter" : "AllResults";

    public string GetEnforcementOutcome() => HasExcludeFilter() ? "ScanFilterApplied" : "NoScanFilter";

    public string GetRuleComplianceStatusBasis() => HasIncludeFilter() ? "VisibleEntries" : "AllEntries";
}
