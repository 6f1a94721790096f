/*
 * Keeps a folder's permission and child-folder collections in step with the report's change
 * tracker, which is fetched each time from ReportContext.GetCurrent(). Adding, hiding, pruning and
 * removing nodes each register or unregister those nodes with the tracker. Visibility moves in
 * steps. ApplyFilter sets each permission's visibility. RefreshVisibilityState then recomputes the
 * folder's recursive flag and adjusts the tracker's folder count for registered folders.
 * PruneHiddenNodes reads that flag to detach whole subtrees. Each collection is locked on its own
 * instance, the same lock the counting code takes.
 */
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Views;

public sealed partial class FolderNode
{
	public void AddPermissionsNodes(IEnumerable<PermissionNode> permissionsNodes)
	{
		// An IList is used as is; any other sequence is copied once, so it is enumerated a single
		// time for both the dispatched add and the tracker registration.
		IList<PermissionNode> permissionsNodeList = permissionsNodes as IList<PermissionNode> ?? [.. permissionsNodes];

		lock (PermissionsNodes)
		{
			// Dispatch here because methods are called on a background/enumeration thread
			PermissionsNodes.AddMultipleInDispatcher(permissionsNodeList, enableObserveChanges: false);

			for (int i = 0; i < permissionsNodeList.Count; i++)
			{
				ReportContext.GetCurrent().GetChangeTracker().AddReportedNode(permissionsNodeList[i]);
			}
		}
	}

	/// <summary>
	/// Returns early on no change, so the tracker's accumulated counts shift only on a real
	/// transition; setting the same value twice counts once.
	/// </summary>
	public static void SetNodeVisibility(PermissionNode permission, bool value)
	{
		if (permission.IsNodeVisible == value)
		{
			return;
		}

		permission.IsNodeVisible = value;
		ReportContext.GetCurrent().GetChangeTracker().EnsureAccumulatedCountsForReportNode(permission, value);
	}

	public void RemoveHiddenPermissionsNodes()
	{
		if (!HasPermissionsNodes)
		{
			return;
		}

		lock (PermissionsNodes)
		{
			// Walks backward so removing index i does not shift the items still to be visited.
			for (int i = PermissionsNodeCount - 1; i >= 0; i--)
			{
				PermissionNode permNode = PermissionsNodes[i];
				if (permNode.IsNodeVisible)
				{
					continue;
				}

				ReportContext.GetCurrent().GetChangeTracker().RemoveReportedNode(permNode);
				PermissionsNodes.Remove(permNode);
			}
		}
	}

	/// <summary>
	/// Children are pruned first, walking backward, because a child may remove itself from this
	/// same collection through DetachChildFolder during the loop; the lock is reentrant on the same
	/// thread, so that inner lock succeeds. Root nodes are never detached and only lose their
	/// hidden permissions.
	/// </summary>
	public void PruneHiddenNodes()
	{
		if (HasFolderNodes)
		{
			lock (ChildFolderNodes)
			{
				for (int i = FolderNodesCount - 1; i >= 0; i--)
				{
					ChildFolderNodes[i].PruneHiddenNodes();
				}
			}
		}

		if (!IsRootNode() && !AnyPermissionsNodesVisibleRecursive)
		{
			DisposeAndUnbindSubtree();
			ParentFolder?.DetachChildFolder(this);
		}
		else
		{
			RemoveHiddenPermissionsNodes();
		}
	}

	/// <summary>
	/// Unregisters and removes all permission nodes in this subtree
	/// </summary>
	private void DisposeAndUnbindSubtree()
	{
		Stack<FolderNode> foldersToCheck = new(16);
		foldersToCheck.Push(this);

		PermissionsChangeTracker changeTracker = ReportContext.GetCurrent().GetChangeTracker();
		while (foldersToCheck.Count > 0)
		{
			FolderNode currentFolder = foldersToCheck.Pop();
			// Only dispose each folder node subtree once
			if (Interlocked.Exchange(ref currentFolder._wasDisposed, 1) is not 0)
			{
				continue;
			}

			// Clearing Registered means later RefreshVisibilityState calls no longer adjust the
			// folder count. A folder that was counted as visible is subtracted once here.
			if (currentFolder.GetSwitchValue(Switches.Registered))
			{
				currentFolder.SetSwitchValue(Switches.Registered, false);
				if (currentFolder.AnyPermissionsNodesVisibleRecursive)
					changeTracker.AddToFolderCount(false);
			}

			// Remove all permissions and unregister them
			ObservableDispatchedCollection<PermissionNode>? permissionNodes = currentFolder._permissionsNodes;
			if (permissionNodes is not null)
			{
				lock (permissionNodes)
				{
					// Backward removal keeps the remaining indexes valid during RemoveAt.
					for (int i = permissionNodes.Count - 1; i >= 0; i--)
					{
						PermissionNode permNode = permissionNodes[i];
						changeTracker.RemoveReportedNode(permNode);
						permissionNodes.RemoveAt(i);
					}
				}
			}

			ObservableDispatchedCollection<FolderNode>? folderNodes = currentFolder._childFolderNodes;
			if (folderNodes is not null)
			{
				lock (folderNodes)
				{
					for (int i = 0; i < folderNodes.Count; i++)
					{
						foldersToCheck.Push(folderNodes[i]);
					}
				}
			}
		}
	}

	/// <summary>
	/// When this folder is selected, one display refresh is queued at DataBind priority. The
	/// CompareExchange from 0 to 1 merges concurrent removals into that single queued refresh until
	/// RaiseAsyncDisplayRefreshCore resets the flag to 0.
	/// </summary>
	public void RemoveChildFolder(FolderNode folderNode)
	{
		bool selected = Selected;
		lock (ChildFolderNodes)
		{
			ChildFolderNodes.RemoveInDispatcher(folderNode);
		}

		if (selected && Interlocked.CompareExchange(ref _nofityAncestorExpandStateChangedState, 1, 0) is 0)
		{
			Application.Current?.Dispatcher?.BeginInvoke(new Action(RaiseAsyncDisplayRefreshCore), DispatcherPriority.DataBind);
		}
	}

	/// <summary>
	/// Unlike RemoveChildFolder, this removes the folder directly, without dispatching and without
	/// a display refresh.
	/// </summary>
	public void DetachChildFolder(FolderNode folderNode)
	{
		if (HasFolderNodes)
		{
			lock (ChildFolderNodes)
			{
				ChildFolderNodes.Remove(folderNode);
			}
		}
	}

	/// <summary>
	/// The folder-count notifications are raised only when a child collection exists. Passing mark
	/// also re-raises AnyImmediatePermissionsVisible.
	/// </summary>
	public void NotifyDisplayChanged(bool mark)
	{
		if (HasFolderNodes)
		{
			OnPropertyChanged(nameof(FolderNodesCount));
			OnPropertyChanged(nameof(ImmediateSubfolderCount));
			OnPropertyChanged(nameof(FullSubfolderCount));
			OnPropertyChanged(nameof(FullNonInheritingSubFolderCount));
			OnPropertyChanged(nameof(NonInheritingSubFolderCount));
			OnPropertyChanged(nameof(VisibleFolderNodes));
		}

		OnPropertyChanged(nameof(PermissionsNodeCount));

		if (mark)
		{
			OnPropertyChanged(nameof(AnyImmediatePermissionsVisible));
		}
	}

	/// <summary>
	/// Example: a registered folder whose flag goes from true to false calls
	/// AddToFolderCount(false) once; an unchanged flag leaves the count alone. The parent's flag is
	/// not refreshed here.
	/// </summary>
	public void RefreshVisibilityState()
	{
		bool wasVisible = AnyPermissionsNodesVisibleRecursive;
		bool visible = ComputeAnyPermissionsVisible();
		AnyPermissionsNodesVisibleRecursive = visible;

		if (wasVisible != visible && GetSwitchValue(Switches.Registered))
		{
			ReportContext.GetCurrent().GetChangeTracker().AddToFolderCount(visible);
		}

		OnPropertyChanged(nameof(NodeVisibility));
		OnPropertyChanged(nameof(IsHiddenByFilter));
		OnPropertyChanged(nameof(AnyPermissionsNodesVisibleRecursive));
		if (Selected)
		{
			NotifyDisplayChanged(true);
		}
	}

	/// <summary>
	/// Removes this node from its parent folder, or from the root folders if it has none
	/// </summary>
	public void RemoveFromParent()
	{
		// The parent is selected before this node is removed from it. Nodes with no parent are
		// removed from the report's RootFolderNodes instead.
		if (!IsRootNode() && ParentFolder is not null)
		{
			ParentFolder.Selected = true;
			if (ParentFolder.HasFolderNodes)
			{
				lock (ParentFolder.ChildFolderNodes)
				{
					ParentFolder.ChildFolderNodes.Remove(this);
				}
			}

			ParentFolder.NotifyDisplayChanged(true);
		}
		else
		{
			ReportContext.GetCurrent().RootFolderNodes.Remove(this);
			NotifyDisplayChanged(true);
		}
	}

	public bool HasScanningChildren()
	{
		if (!HasFolderNodes)
		{
			return false;
		}

		lock (ChildFolderNodes)
		{
			for (int i = 0; i < ChildFolderNodes.Count; i++)
			{
				if (ChildFolderNodes[i].State == NodeState.Scanning)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Iterates a ToList copy, so the recursion is unaffected if the collection changes meanwhile.
	/// Example: with depth 2, a folder at Depth 1 expands and one at Depth 2 collapses.
	/// </summary>
	public void ExpandToDepth(int depth)
	{
		// A folder is expanded when its depth is below the limit. The recursion visits every
		// child, so deeper folders are collapsed.
		Expanded = Depth < depth;
		if (HasFolderNodes)
		{
			foreach (FolderNode childFolder in ChildFolderNodes.ToList())
			{
				childFolder.ExpandToDepth(depth);
			}
		}
	}

	/// <summary>
	/// onlyVisible is only passed to each permission's description. The count header always uses
	/// the full PermissionsNodes count, and Modified uses the current culture's general short
	/// format.
	/// </summary>
	public string BuildSummaryText(bool onlyVisible)
	{
		StringBuilder stringBuilder = new("----------");
		stringBuilder.AppendLine();
		stringBuilder.AppendLine(NodeViewStrings.PermissionsSummaryHeader);
		stringBuilder.AppendLine("----------");
		stringBuilder.AppendLine($"{CommonStrings.PathLabel}: {FullPath}");
		stringBuilder.AppendLine($"{CommonStrings.OwnerLabel}: {Owner}");
		stringBuilder.AppendLine($"{CommonStrings.InheritanceLabel}: {InheritanceDescription}");
		stringBuilder.AppendLine($"{CommonStrings.ModifiedLabel}: {Modified:g}");
		stringBuilder.AppendLine("----------");
		if (HasPermissionsNodes && PermissionsNodes.Count > 0)
		{
			stringBuilder.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, NodeViewStrings.PermissionsCountHeaderFormat, PermissionsNodes.Count));
			stringBuilder.AppendLine("----------");
			foreach (PermissionNode node in PermissionsNodes)
			{
				stringBuilder.Append(node.BuildDescriptionText(onlyVisible));
			}
		}
		else
		{
			stringBuilder.AppendLine(NodeViewStrings.PermissionsNoneHeader);
		}

		stringBuilder.AppendLine("----------");
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Visibility goes through SetNodeVisibility so the tracker's counts change only on a real
	/// change; this folder's recursive flag is left for RefreshVisibilityState to recompute.
	/// </summary>
	public void ApplyFilter(FilterRuleGroup filters)
	{
		if (!HasPermissionsNodes)
		{
			return;
		}

		lock (PermissionsNodes)
		{
			for (int i = 0; i < PermissionsNodes.Count; i++)
			{
				PermissionNode permissionNode = PermissionsNodes[i];
				bool visibility = PermissionFilterMatcher.Matches(permissionNode, filters, null);
				SetNodeVisibility(permissionNode, visibility);
			}
		}
	}

	/// <summary>
	/// Created lazily by the PermissionsNodes and ChildFolderNodes getters; null means no
	/// collection was ever requested, which HasPermissionsNodes and HasFolderNodes test without
	/// allocating.
	/// </summary>
	private ObservableDispatchedCollection<PermissionNode>? _permissionsNodes;
	private ObservableDispatchedCollection<FolderNode>? _childFolderNodes;

	/// <summary>
	/// 0 when no display refresh is queued, 1 while one is pending.
	/// </summary>
	private byte _nofityAncestorExpandStateChangedState = 0;
	private volatile bool _selfScanComplete;
	/// <summary>
	/// Set to 1 by Interlocked.Exchange so a subtree is unbound only once.
	/// </summary>
	private byte _wasDisposed = 0;
	private NodeState _state;
}
