/*
 * Turns a folder tree into a flat sequence of visible access entries ordered by folder path. An
 * explicit-stack walk collects, in pre-order, the folders that have at least one visible
 * permission node, and locks each child list and permission list while reading it. The folders are
 * sorted by full path, with the original position breaking ties. Folders sharing a path form one
 * batch, which is sorted by type string, then account name, then insertion order before being
 * yielded. Being an iterator, the method does no work until enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Views;

public static class PermissionRowFlattener
{
    public static IEnumerable<AccessEntry> FlattenPermissions(
        IReadOnlyList<FolderNode> folderNodes, bool includeGroupMembers)
    {
        // Comparer<string>.Default compares culture-sensitively, so path and name order follow the
        // current culture.
        var stringComparer = Comparer<string>.Default;
        var foldersWithSelectedPermissions = GetAllFilesWithSelectedPermissions(folderNodes);

        if (foldersWithSelectedPermissions.Count == 0)
            yield break;

        // The paths are cached once so the sort comparer does not read FullPath repeatedly;
        // indexes are sorted instead of the folders.
        var wFullPath = new string[foldersWithSelectedPermissions.Count];
        var wIndexes = new int[foldersWithSelectedPermissions.Count];

        for (var i = 0; i < foldersWithSelectedPermissions.Count; i++)
        {
            wFullPath[i] = foldersWithSelectedPermissions[i].FullPath;
            wIndexes[i] = i;
        }

        // Array.Sort is unstable, so the index tie-break keeps equal paths in walk order: folders
        // at positions 3 and 7 with the same path stay 3 before 7.
        Array.Sort(wIndexes, (i, i1) =>
        {
            var wCompareResult = stringComparer.Compare(wFullPath[i], wFullPath[i1]);
            return wCompareResult == 0 ? i.CompareTo(i1) : wCompareResult;
        });

        List<PermissionEntry> wGrouped = [];
        var start = 0;
        // Each pass finds the run [start, end) of equal paths; sorted paths A, A, B give the runs
        // 0..2 and 2..3.
        while (start < wIndexes.Length)
        {
            var end = start + 1;
            while (end < wIndexes.Length &&
                   stringComparer.Compare(wFullPath[wIndexes[start]], wFullPath[wIndexes[end]]) == 0)
                end++;

            // The buffer is reused for each run, so it is cleared before collecting the next
            // batch.
            wGrouped.Clear();

            for (var k = start; k < end; k++)
                AppendSortedPermissionNodes(foldersWithSelectedPermissions[wIndexes[k]], includeGroupMembers, wGrouped);

            wGrouped.Sort(CompareFileData);

            for (var k = 0; k < wGrouped.Count; k++)
                yield return wGrouped[k].Row;

            start = end;
        }
    }

    [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
    private static List<FolderNode> GetAllFilesWithSelectedPermissions(
        IReadOnlyList<FolderNode> folderNodes)
    {
        List<FolderNode> filesWithSelectedPermissions = [];

        Stack<FolderNode> uncheckedFolders = new();
        // Pushing in reverse makes index 0 pop first, giving the same pre-order as a recursive
        // walk.
        for (var i = folderNodes.Count - 1; i >= 0; i--)
            uncheckedFolders.Push(folderNodes[i]);

        while (uncheckedFolders.TryPop(out var currentFolder))
        {
            // A folder is recorded before its children are pushed, so a parent precedes its
            // descendants.
            if (CheckIfFilePermissionsAreVisible(currentFolder)) filesWithSelectedPermissions.Add(currentFolder);

            if (currentFolder.HasFolderNodes)
                lock (currentFolder.ChildFolderNodes)
                {
                    for (var i = currentFolder.ChildFolderNodes.Count - 1; i >= 0; i--)
                        uncheckedFolders.Push(currentFolder.ChildFolderNodes[i]);
                }
        }

        return filesWithSelectedPermissions;
    }

    private static bool CheckIfFilePermissionsAreVisible(FolderNode folderNode)
    {
        if (!folderNode.HasPermissionsNodes)
            return false;

        lock (folderNode.PermissionsNodes)
        {
            for (var i = 0; i < folderNode.PermissionsNodes.Count; i++)
                if (folderNode.PermissionsNodes[i].IsNodeVisible)
                    return true;
        }

        return false;
    }

    private static void AppendSortedPermissionNodes(FolderNode folderNode,
        bool includeGroupMembers,
        List<PermissionEntry> displayData)
    {
        if (!folderNode.HasPermissionsNodes) return;

        lock (folderNode.PermissionsNodes)
        {
            for (var i = 0; i < folderNode.PermissionsNodes.Count; i++)
            {
                var wPermissionsNode = folderNode.PermissionsNodes[i];
                if (!wPermissionsNode.IsNodeVisible)
                    continue;
                AppendPermissionAndMembersIfAny(
                    wPermissionsNode,
                    displayData);

                // Group members join the same batch after their parent entry, but the later sort
                // by type and account can separate them from it.
                if (!includeGroupMembers ||
                    !wPermissionsNode.HasGroupMembers)
                    continue;


                foreach (var groupMemberNode in wPermissionsNode.GroupMemberNodes)
                    AppendPermissionAndMembersIfAny(
                        groupMemberNode,
                        displayData);
            }
        }
    }

    private static void AppendPermissionAndMembersIfAny(
        AccessEntry permissionsNode,
        List<PermissionEntry> displayData)
    {
        // Order is the entry's insertion position in the batch across all folders sharing the
        // path, and it serves as the final tie-breaker.
        displayData.Add(new PermissionEntry(
            permissionsNode,
            permissionsNode.TypeString,
            permissionsNode.AccountName,
            displayData.Count
        ));
    }

    /// <summary>
    /// Entries with the same type string and accounts "B" then "A" sort with "A" first; identical
    /// keys fall back to Order, which keeps insertion order even though List.Sort is unstable.
    /// </summary>
    private static int CompareFileData(PermissionEntry a, PermissionEntry b)
    {
        var stringComparer = Comparer<string>.Default;
        var wCompareResult = stringComparer.Compare(a.TypeString, b.TypeString);

        if (wCompareResult == 0) wCompareResult = stringComparer.Compare(a.AccountName, b.AccountName);

        if (wCompareResult == 0) return a.Order.CompareTo(b.Order);

        return wCompareResult;
    }

    /// <summary>
    /// The sort keys are copied in when the entry is added, so sorting compares values fixed at
    /// that point.
    /// </summary>
    private readonly record struct PermissionEntry(AccessEntry Row, string TypeString, string AccountName, int Order);
}
