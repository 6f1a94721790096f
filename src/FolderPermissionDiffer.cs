/*
 * Compares two permission snapshots of a folder tree and raises ChangeDetected once for each
 * difference it finds. StartComparison first reports changes in store-wide totals, then pairs
 * top-level folders by name in parallel and hands each pair to Compare. Compare diffs owner,
 * inheritance, permission entries, optional group members and child folders, then recurses into
 * child folders found in both snapshots. Every record goes through ReportChange, which calls
 * handlers under a lock because parallel workers report at the same time. A shared cancel flag is
 * cleared at start and polled in the loops, so calling SetCancelRequested(true) stops the walk
 * early.
 */
using System.Collections.ObjectModel;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using Views;

public sealed class FolderPermissionDiffer
{
    /// <summary>
    /// Shared by all workers and set from outside; StartComparison resets it so a cancellation left
    /// over from an earlier run does not stop a new one.
    /// </summary>
    private bool _processCancelled;
    public delegate void ChangeHandler(ChangeRecord record);
    /// <summary>
    /// Serializes handler calls so subscribers receive one record at a time while Parallel.ForEach
    /// workers report concurrently.
    /// </summary>
    private readonly System.Threading.Lock _lock = new();

    /// <summary>
    /// Handlers may run on the calling thread for the stats records and on worker threads for
    /// folder records, but only one at a time.
    /// </summary>
    public event ChangeHandler ChangeDetected;

    public bool IsCancelRequested() => _processCancelled;
    public void SetCancelRequested(bool value) => _processCancelled = value;


    public void StartComparison(ObservableCollection<FolderNode> previousFolders, ObservableCollection<FolderNode> currentFolders,
        PermissionsStore previousStore, PermissionsStore currentStore, bool suppressUnchanged, bool compareGroupMembers)
    {
        // Cleared before any reporting so the stats and the folder walk both start uncancelled.
        SetCancelRequested(false);
        // Stats records are produced on the calling thread before any folder work and are not
        // affected by cancellation.
        CompareAndReportDifferences(previousStore, currentStore);

        // NoBuffering makes each worker take one top-level folder at a time instead of a buffered
        // chunk, and parallelism is capped at the processor count.
        Parallel.ForEach(Partitioner.Create(previousFolders, EnumerablePartitionerOptions.NoBuffering), new ParallelOptions
        {
            MaxDegreeOfParallelism = Environment.ProcessorCount
        }, (x, state) =>
        {
            // Stop prevents new iterations only; iterations already running notice the flag
            // through the checks inside Compare.
            if (IsCancelRequested())
            {
                state.Stop();
                return;
            }

            // Top-level folders are paired by a case-insensitive name match, and the first match
            // wins.
            var existsInSecond = currentFolders.FirstOrDefault(y => string.Equals(y.Name, x.Name, StringComparison.OrdinalIgnoreCase));
            // When each snapshot has exactly one root, the two roots are compared even if their
            // names differ, rather than the previous root being reported as removed.
            if (existsInSecond == null && currentFolders.Count == 1 && previousFolders.Count == 1)
            {
                existsInSecond = currentFolders.First();
            }

            if (existsInSecond != null)
            {
                Compare(x, existsInSecond, suppressUnchanged, compareGroupMembers);
            }
            else
            {
                // This loop is driven only by previousFolders, so a top-level folder present only
                // in currentFolders produces no record here.
                ReportChange(ChangeRecord.ChangeType.FolderRemoved, x.FullPath, "Folder not found in Current Snapshot");
            }
        });
    }

    /// <summary>
    /// Each total goes through ReportDifference, which stays silent when the two values are equal;
    /// only the file size uses a size formatter.
    /// </summary>
    private void CompareAndReportDifferences(PermissionsStore previousStore, PermissionsStore currentStore)
    {
        ReportDifference("Total Folder Count", previousStore.GetFolderCount(), currentStore.GetFolderCount(), ChangeRecord.ChangeType.StatsFolderCountChanged);
        ReportDifference("Total File Count", previousStore.GetFileCount(), currentStore.GetFileCount(), ChangeRecord.ChangeType.StatsFileCountChanged);
        ReportDifference("Total File Size", previousStore.GetTotalBytes(), currentStore.GetTotalBytes(), ChangeRecord.ChangeType.StatsDataSizeChanged, WindowsApi.GetFileSizeString);
        ReportDifference("Total Permissions Count", previousStore.SumVisibleEntries(false), currentStore.SumVisibleEntries(false), ChangeRecord.ChangeType.StatsPermissionCountChanged);
    }

    /// <summary>
    /// Example: before 200 and after 250 give a delta of 50 and a percent of 25, so the message
    /// reads "... Increased from 200 to 250 (+25%)". For before 400 and after 300 the percent is
    /// -25, shown as "(-25%)".
    /// </summary>
    private void ReportDifference(string label, long before, long after, ChangeRecord.ChangeType type, Func<long, string>? formatter = null)
    {
        if (before == after)
        {
            return;
        }

        Func<long, string> fmt = formatter ?? (x => x.ToString("N0"));
        long delta = after - before;
        // A zero starting value would divide by zero, so any growth from zero is reported as 100%.
        double percent = before > 0 ? ((double)delta / before) * 100 : 100;
        string direction = delta > 0 ? "Increased" : "Decreased";

        var changeType = type;
        var title = "Stats";
        // The "+" is added only for increases because a negative percent already carries its minus
        // sign, and "0.##" shows at most two decimals.
        var message =
            $"{label} {direction} from {fmt(before)} to {fmt(after)} " +
            $"({(delta > 0 ? "+" : string.Empty)}{percent:0.##}%)";

        ReportChange(changeType, title, message);
    }

    /// <summary>
    /// Only folders whose previous node finished scanning are compared; otherwise the whole
    /// subtree, children included, is skipped without a record.
    /// </summary>
    private void Compare(FolderNode previous, FolderNode current, bool suppressUnchanged, bool compareGroupMembers)
    {
        if (previous.State != FolderNode.NodeState.Complete)
            return;

        // Tracks whether the owner and inheritance checks reported anything, and is reset before
        // each later section so each section decides its own no-change record.
        bool hasChange = false;
        // Check the base metadata before diffing child grouping details.
        if (!previous.Owner.Equals(current.Owner, StringComparison.OrdinalIgnoreCase))
        {
            ReportChange(ChangeRecord.ChangeType.FolderOwnerChanged, current.FullPath,
                $"Owner changed from {previous.Owner} to {current.Owner}");
            hasChange = true;
        }

        // Only a change in the flag is reported; both folders inheriting, or both not inheriting,
        // counts as no change.
        if (previous.IsInherited && !current.IsInherited)
        {
            ReportChange(ChangeRecord.ChangeType.FolderInheritanceRemoved, previous.FullPath, "Folder was previously inheriting permissions from Parent.");
            hasChange = true;
        }
        else if (!previous.IsInherited && current.IsInherited)
        {
            ReportChange(ChangeRecord.ChangeType.FolderInheritanceAdded, previous.FullPath, "Folder started inheriting permissions from Parent.");
            hasChange = true;
        }

        if (!hasChange && !suppressUnchanged)
        {
            ReportChange(ChangeRecord.ChangeType.FolderNoChange, previous.FullPath, "No difference in folder owner or inheritance");
        }

        hasChange = false;
        // The first pass looks for each previous entry in current. Because equality covers rights,
        // allow, scope and inheritance too, an entry whose rights changed for the same SID shows
        // up as a removal here and as an addition in the second pass.
        if (previous.HasPermissionsNodes)
        {
            foreach (var existingPermissionsItem in previous.PermissionsNodes)
            {
                // Returning leaves Compare entirely, skipping the remaining sections and all child
                // folders.
                if (IsCancelRequested()) return;

                hasChange = false;
                var newPermissionsItem = current.HasPermissionsNodes
                    ? current.PermissionsNodes.FirstOrDefault(x => PermissionsItemsEqual(existingPermissionsItem, x))
                    : null;

                if (newPermissionsItem == null)
                {
                    ReportChange(ChangeRecord.ChangeType.PermissionRemoved, previous.FullPath, $"Removed Permission {GetPermissionItemAsText(existingPermissionsItem)}");
                    hasChange = true;
                }
                else if (compareGroupMembers && existingPermissionsItem.HasGroupMembers)
                {
                    // Group members are diffed only for entries matched in both snapshots. A
                    // previous member with no equal member in the matching current entry is
                    // reported as removed.
                    foreach (var existingGrpMember in existingPermissionsItem.GetPrincipal().GroupMembers)
                    {
                        // Break only leaves the member loop; the outer loop checks the flag again
                        // on its next entry.
                        if (IsCancelRequested()) break;

                        var grpMemberFound = false;
                        if (newPermissionsItem.HasGroupMembers)
                        {
                            foreach (var cmpGrpMember in newPermissionsItem.GetPrincipal().GroupMembers)
                            {
                                if (GroupMembersEqual(existingGrpMember, existingPermissionsItem, cmpGrpMember, newPermissionsItem))
                                {
                                    grpMemberFound = true;
                                    break;
                                }
                            }
                        }
                        if (!grpMemberFound)
                        {
                            ReportChange(ChangeRecord.ChangeType.GroupMemberRemoved, previous.FullPath, $"Removed Group Member {existingGrpMember.ImmediateParentGroup}\\{GetGroupMemberAsTextStripped(existingGrpMember, existingPermissionsItem)}");
                            hasChange = true;
                        }
                    }
                }

                if (!hasChange && !suppressUnchanged)
                {
                    ReportChange(ChangeRecord.ChangeType.PermissionNoChange, previous.FullPath, $"No difference in permission {GetPermissionItemAsText(existingPermissionsItem)}");
                }
            }
        }

        hasChange = false;
        // The second pass mirrors the first from the current side to find added entries and added
        // group members.
        if (current.HasPermissionsNodes)
        {
            foreach (var newPermissionsItem in current.PermissionsNodes)
            {
                if (IsCancelRequested()) return;

                hasChange = false;

                var existingPermissionsItem = previous.HasPermissionsNodes
                    ? previous.PermissionsNodes.FirstOrDefault(x => PermissionsItemsEqual(newPermissionsItem, x))
                    : null;

                if (existingPermissionsItem == null)
                {
                    ReportChange(ChangeRecord.ChangeType.PermissionAdded, previous.FullPath, $"Added Permission {GetPermissionItemAsText(newPermissionsItem)}");
                    hasChange = true;
                }
                else if (compareGroupMembers && newPermissionsItem.HasGroupMembers)
                {
                    foreach (var newGrpMember in newPermissionsItem.GetPrincipal().GroupMembers)
                    {
                        if (IsCancelRequested()) break;

                        var grpMemberFound = false;
                        if (existingPermissionsItem.HasGroupMembers)
                        {
                            foreach (var cmpGrpMember in existingPermissionsItem.GetPrincipal().GroupMembers)
                            {
                                if (GroupMembersEqual(newGrpMember, newPermissionsItem, cmpGrpMember, existingPermissionsItem))
                                {
                                    grpMemberFound = true;
                                    break;
                                }
                            }
                        }
                        if (!grpMemberFound)
                        {
                            ReportChange(ChangeRecord.ChangeType.GroupMemberAdded, previous.FullPath, $"Added Group Member {newGrpMember.ImmediateParentGroup}\\{GetGroupMemberAsTextStripped(newGrpMember, newPermissionsItem)}");
                            hasChange = true;
                        }
                    }
                }
                if (!hasChange && !suppressUnchanged)
                {
                    if (existingPermissionsItem != null)
                        ReportChange(ChangeRecord.ChangeType.PermissionNoChange, previous.FullPath, $"No difference in permission {GetPermissionItemAsText(existingPermissionsItem)}");
                }
            }
        }

        // A child folder present only in current is reported once as added, and nothing beneath it
        // is walked.
        if (current.HasFolderNodes)
        {
            foreach (var folderNode in current.ChildFolderNodes)
            {
                if (IsCancelRequested()) return;

                var itemFolderNode = previous.HasFolderNodes
                    ? previous.ChildFolderNodes.FirstOrDefault(x => NamesMatch(x.Name, folderNode.Name))
                    : null;

                if (itemFolderNode == null)
                {
                    ReportChange(ChangeRecord.ChangeType.FolderAdded, folderNode.FullPath, $"Added Folder");
                }
            }
        }

        // Previous children drive the recursion, so matched pairs are compared depth-first on the
        // same worker thread that handles their top-level folder.
        if (previous.HasFolderNodes)
        {
            foreach (var itemFolderNode in previous.ChildFolderNodes)
            {
                if (IsCancelRequested()) return;

                var folderNode = current.HasFolderNodes
                    ? current.ChildFolderNodes.FirstOrDefault(x => NamesMatch(x.Name, itemFolderNode.Name))
                    : null;

                if (folderNode != null)
                {
                    Compare(itemFolderNode, folderNode, suppressUnchanged, compareGroupMembers);
                }
                else
                {
                    ReportChange(ChangeRecord.ChangeType.FolderRemoved, itemFolderNode.FullPath, $"Removed Folder");
                }
            }
        }
    }

    /// <summary>
    /// The length test is only a quick reject before the case-insensitive comparison.
    /// </summary>
    private static bool NamesMatch(string left, string right) => left.Length == right.Length &&
        left.Equals(right, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Two entries are equal only when all six properties match, and the SID strings are compared
    /// case-sensitively.
    /// </summary>
    private static bool PermissionsItemsEqual(PermissionsItem firstItem, PermissionsItem secondItem)
    {
        return string.Equals(firstItem.SidString, secondItem.SidString, StringComparison.Ordinal) &&
               firstItem.GetRights() == secondItem.GetRights() &&
               firstItem.Allow == secondItem.Allow &&
               firstItem.GetApplyScope() == secondItem.GetApplyScope() &&
               firstItem.GetNoPropagateInherit() == secondItem.GetNoPropagateInherit() &&
               firstItem.IsInherited == secondItem.IsInherited;
    }

    /// <summary>
    /// The members are matched by SID and nesting flag, while rights, allow, scope and propagation
    /// come from the entries that grant them. A member therefore counts as unchanged only while its
    /// group's entry also matches.
    /// </summary>
    private static bool GroupMembersEqual(SecurityPrincipalDetails firstPrincipal, PermissionsNode firstAccess, SecurityPrincipalDetails secondPrincipal, PermissionsNode secondAccess)
    {
        return string.Equals(firstPrincipal.SidString, secondPrincipal.SidString, StringComparison.Ordinal) &&
               firstAccess.GetRights() == secondAccess.GetRights() &&
               firstAccess.Allow == secondAccess.Allow &&
               firstAccess.GetApplyScope() == secondAccess.GetApplyScope() &&
               firstAccess.GetNoPropagateInherit() == secondAccess.GetNoPropagateInherit() &&
               firstPrincipal.IsNestedMember == secondPrincipal.IsNestedMember;
    }

    private static string GetGroupMemberAsTextStripped(SecurityPrincipalDetails principal, PermissionsNode access)
    {
        // "??" binds tighter than "?:", so a null Allow is shown as Deny.
        var allowDeny = access.Allow ?? false ? CommonStrings.Allow : CommonStrings.Deny;
        var scope = access.ScopeString;
        var desc = access.BasicPermissionDescription;
        return $"{principal.DisplayName} {allowDeny} {desc} {scope}";
    }

    private static string GetPermissionItemAsText(PermissionsItem p)
    {
        return $"{p.DisplayName} {p.AllowDenyString} {p.BasicPermissionDescription} {p.ScopeString}";
    }

    private void ReportChange(ChangeRecord.ChangeType type, string path, string description)
    {
        // With no subscribers, no record is built and the lock is never taken.
        if (ChangeDetected == null)
        {
            return;
        }
        // The scope is disposed at the end of the using block, which releases the lock even if a
        // handler throws.
        using (_lock.EnterScope())
        {
            ChangeDetected!(new ChangeRecord() { Type = type, Path = path, Description = description });
        }
    }
}
