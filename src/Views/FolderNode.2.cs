using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Shell;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Views;

public sealed partial class FolderNode : NodeBase, IComparable<FolderNode>, INotifyPropertyChanged
{
	/// <summary>
	/// New nodes start visible-recursive, so a folder still being filled shows in the tree until a
	/// scan or filter pass clears the flag.
	/// </summary>
	public FolderNode(FolderNode? parentFolder)
	{
		AnyPermissionsNodesVisibleRecursive = true;
		ParentFolder = parentFolder;
	}

	public FolderNode(string path, DateTime dateTime, FolderNode? parentFolder) : this(parentFolder)
	{
		// Root nodes keep their full path so FindDescendantFolder can match incoming paths by
		// prefix; other nodes keep only their last segment.
		Name = IsRootNode() ? PathCommon.GetUnWhackedPath(path) : PathCommon.GetFileName(path);
		Modified = dateTime;
	}

	/// <summary>
	/// A weak table keeps one CompositeChildren per node without a field on the node, and the entry
	/// goes away when the node is collected.
	/// </summary>
	private static readonly ConditionalWeakTable<FolderNode, CompositeChildren> CompositeChildrenOfNode = new();

	/// <summary>
	/// Indicates whether this node has been scanned yet.
	/// </summary>
	public bool SelfScanComplete
	{
		get
		{
			return _selfScanComplete;
		}
		set
		{
			_selfScanComplete = value;
		}
	}

	/// <summary>
	/// The collection is created on first access, so reading this property marks the node as having
	/// permissions nodes; use HasPermissionsNodes to test without creating it.
	/// </summary>
	public ObservableDispatchedCollection<PermissionNode> PermissionsNodes => LazyInitializer.EnsureInitialized(ref _permissionsNodes)!;
	public ObservableDispatchedCollection<FolderNode> ChildFolderNodes => LazyInitializer.EnsureInitialized(ref _childFolderNodes)!;

	/// <summary>
	/// Reads the backing field so the check never allocates the collection.
	/// </summary>
	public bool HasPermissionsNodes => _permissionsNodes is not null;
	public bool HasFolderNodes => _childFolderNodes is not null;

	public int PermissionsNodeCount => HasPermissionsNodes ? PermissionsNodes.Count : 0;
	public int FolderNodesCount => HasFolderNodes ? ChildFolderNodes.Count : 0;

	/// <summary>
	/// Counts all immediate child Folder nodes, visible or not.
	/// </summary>
	public int ImmediateSubfolderCount => FolderNodesCount;

	/// <summary>
	/// Counts all visible Folder nodes recursively.
	/// </summary>
	public long FullSubfolderCount
	{
		get
		{
			return CountSubfolders(false);
		}
	}

	/// <summary>
	/// Counts all noninheriting Folder nodes recursively that contain visible permissions.
	/// </summary>
	public long FullNonInheritingSubFolderCount
	{
		get
		{
			return CountSubfolders(true);
		}
	}

	/// <summary>
	/// Counts all noninheriting immediate child Folder nodes that contain visible permissions.
	/// </summary>
	public int NonInheritingSubFolderCount
	{
		get
		{
			if (!HasFolderNodes)
			{
				return 0;
			}

			int i;
			int iCount = 0;
			ObservableDispatchedCollection<FolderNode> childFolderNodes = ChildFolderNodes;
			// The same collection object is the lock that writers take in AddPermissionsNodes,
			// PruneHiddenNodes and the other mutators.
			lock (childFolderNodes)
			{
				for (i = 0; i < childFolderNodes.Count; ++i)
				{
					FolderNode currentFolder = childFolderNodes[i];
					if (!currentFolder.IsInherited && currentFolder.AnyPermissionsNodesVisibleRecursive)
					{
						++iCount;
					}
				}
			}
			return iCount;
		}
	}

	/// <summary>
	/// All permissions nodes are excluded due to the current filter.
	/// </summary>
	public bool AllPermissionsExcluded
	{
		get
		{
			// Bit flags in a shared switch store keep per-node memory small across very large
			// trees.
			return GetSwitchValue(Switches.AllPermissionsExcluded);
		}
		set
		{
			if (GetSwitchValue(Switches.AllPermissionsExcluded) != value)
			{
				SetSwitchValue(Switches.AllPermissionsExcluded, value);
				// IsNodeVisible and IsHiddenByFilter both read this flag, so bindings to them must
				// be refreshed too.
				OnPropertyChanged(nameof(AllPermissionsExcluded));
				OnPropertyChanged(nameof(IsNodeVisible));
				OnPropertyChanged(nameof(IsHiddenByFilter));
			}
		}
	}

	public SecurityPrincipalInfo? OwnerPrincipal
	{
		get
		{
			return _owningPrincipal;
		}

		set
		{
			_owningPrincipal = value;
			OnPropertyChanged(nameof(Owner));
			// The icon getter runs again when the owner changes, so bound icon images refresh.
			OnPropertyChanged(nameof(ShellIconMedium));
		}
	}

	public string Owner
	{
		get
		{
			return _owningPrincipal?.AccountName ?? CommonStrings.Unknown;
		}
		set
		{
			if (string.IsNullOrEmpty(value))
			{
				OwnerPrincipal = null;
				return;
			}

			// Owner names repeat across many folders, so they are interned to share one string
			// instance.
			string accountName = StringCache.GetInstance(StringCacheCategory.Default, 255).Intern(value);
			OwnerPrincipal = new SecurityPrincipalInfo { AccountName = accountName };
		}
	}

	/// <summary>
	/// Describes whether any permissions node of this folder is visible.
	/// </summary>
	public bool AnyImmediatePermissionsVisible
	{
		get
		{
			if (!HasPermissionsNodes)
			{
				return false;
			}

			// This getter takes no lock; ComputeAnyPermissionsVisible calls it while holding the
			// PermissionsNodes lock.
			ObservableDispatchedCollection<PermissionNode> permissionsNodes = PermissionsNodes;
			for (int i = 0; i < permissionsNodes.Count; i++)
			{
				if (permissionsNodes[i].IsNodeVisible)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Describes whether this node's folder is visible.
	/// </summary>
	public bool IsNodeVisible => AnyImmediatePermissionsVisible || AllPermissionsExcluded;

	/// <summary>
	/// Describes whether any recursive permissions node of this folder is visible.
	/// e.g. current node, or any children.
	/// </summary>
	public bool AnyPermissionsNodesVisibleRecursive
	{
		get
		{
			return GetSwitchValue(Switches.AnyPermissionsNodesVisibleRecursive);
		}
		set
		{
			// No change notification is raised here; RefreshVisibilityState raises it after
			// updating the folder count.
			SetSwitchValue(Switches.AnyPermissionsNodesVisibleRecursive, value);
		}
	}

	public bool IsInherited
	{
		get
		{
			return GetSwitchValue(Switches.Inherited);
		}
		set
		{
			if (GetSwitchValue(Switches.Inherited) != value)
			{
				SetSwitchValue(Switches.Inherited, value);
				OnPropertyChanged(nameof(IsInherited));
				// NodeVisibility does not read IsInherited, so this notification only makes
				// bindings re-evaluate.
				OnPropertyChanged(nameof(NodeVisibility));
			}
		}
	}

	public IList<FolderNode>? VisibleFolderNodes
	{
		get
		{
			ObservableDispatchedCollection<FolderNode>? folderNodes = _childFolderNodes;
			if (folderNodes is null)
			{
				return null;
			}
			lock (folderNodes)
			{
				// The result is a snapshot taken under the lock, so callers can enumerate it while
				// scanning keeps changing the collection.
				return folderNodes.Where(x => x.NodeVisibility == Visibility.Visible).ToList();
			}
		}
	}

	/// <summary>
	/// Gets whether this node is filtered out by the current filter.
	/// </summary>
	public bool IsHiddenByFilter =>
			State == NodeState.Complete &&
			!AnyImmediatePermissionsVisible &&
			!AnyPermissionsNodesVisibleRecursive &&
			!AllPermissionsExcluded;

	/// <summary>
	/// Gets whether this node is visible as part of the UI.
	/// </summary>
	public Visibility NodeVisibility
	{
		get
		{
			// Root nodes and folders that are still scanning always stay visible, so results in
			// progress do not flicker in and out.
			if (!IsRootNode() && State != NodeState.Scanning && !AnyPermissionsNodesVisibleRecursive)
			{
				return Visibility.Collapsed;
			}

			return Visibility.Visible;
		}
	}

	/// <summary>
	/// Gets whether all nodes in the current folder are excluded due to the current filter.
	/// </summary>
	public bool IsEmptyDueToExclusions => State == NodeState.Complete && !AnyImmediatePermissionsVisible && AllPermissionsExcluded;

	/// <summary>
	/// Gets the shell icon for this node. If the icon can't be retrieved, fall back to the generic folder.
	/// </summary>
	public ImageSource ShellIconMedium
	{
		get
		{
			try
			{
				using Bitmap bitmap = ShellEx.GetBitmapFromFolderPath(FullPath, ShellEx.IconSizeEnum.Small32);
				// The source is frozen so it can be used from threads other than the one that
				// created it.
				IntPtr hBitmap = bitmap.GetHbitmap();
				BitmapSource bitmapSource;
				try
				{
					bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				}
				finally
				{
					DeleteBitmapHandle(hBitmap);
				}
				if (bitmapSource.CanFreeze)
				{
					bitmapSource.Freeze();
				}
				return bitmapSource;
			}
			catch (Exception ex) when (ex is not OutOfMemoryException)
			{
				return ShellIconFallback.GetIconFromPath(FullPath, false, true);
			}
		}
	}

	/// <summary>
	/// Gets the current folder's Inherited state for display purposes.
	/// </summary>
	public string InheritanceDescription
	{
		get
		{
			if (!IsInherited)
			{
				return CommonStrings.NonInherited;
			}

			return CommonStrings.Inherited;
		}
	}

	public NodeState State
	{
		get
		{
			return _state;
		}
		set
		{
			if (_state != value)
			{
				_state = value;
				OnPropertyChanged(nameof(State));
				// While scanning, the recursive flag is left as is; once any other state is
				// reached it is recomputed from the children and permissions.
				if (_state is NodeState.Scanning)
				{
					OnPropertyChanged(nameof(NodeVisibility));
					OnPropertyChanged(nameof(IsHiddenByFilter));
				}
				else
				{
					RefreshVisibilityState();
				}
			}
		}
	}

	/// <summary>
	/// Gets or sets whether this folder node is selected or not. If you set this, make sure the tree view is updated too.
	/// </summary>
	public bool Selected
	{
		get
		{
			return GetSwitchValue(Switches.Selected);
		}
		set
		{
			if (GetSwitchValue(Switches.Selected) != value)
			{
				SetSwitchValue(Switches.Selected, value);
				OnPropertyChanged(nameof(Selected));
			}
		}
	}

	/// <summary>
	/// Gets or sets whether this folder node is expanded or not. If you set this, make sure the tree view is updated too.
	/// </summary>
	public bool Expanded
	{
		get
		{
			return GetSwitchValue(Switches.Expanded);
		}
		set
		{
			if (GetSwitchValue(Switches.Expanded) != value)
			{
				SetSwitchValue(Switches.Expanded, value);
				OnPropertyChanged(nameof(Expanded));
			}
		}
	}

	/// <summary>
	/// The list merges permissions and subfolders into one child list for the tree view. Calling
	/// this creates both backing collections.
	/// </summary>
	public IList CompositeChildren => CompositeChildrenOfNode.GetValue(this, static parent => new(parent.PermissionsNodes, parent.ChildFolderNodes))!;

	/// <summary>
	/// Describes sorting by filename first, path second
	/// </summary>
	/// <param name="other"></param>
	/// <returns>-1 if 'this' is less than 'other', 0 if they're equal, +1 if 'this' is greater than 'other'</returns>
	public int CompareTo(FolderNode? other)
	{
		// first compare filename, which is what the user actually cares about most
		int iRet = PermissionsReporter.Core.NativeMethods.StrCmpLogicalDescendingComparer.CompareStrings(Name, other?.Name);
		if (iRet is 0)
		{
			// only when filenames are the same should you actually compare paths
			return PermissionsReporter.Core.NativeMethods.StrCmpLogicalDescendingComparer.CompareStrings(FullPath, other?.FullPath);
		}
		else
		{
			return iRet;
		}
	}

	#region Generic Methods
	/// <summary>
	/// Gets the full subfolder count.
	/// </summary>
	/// <param name="isNonInherited">if true, excludes inherited folders. if false, includes inherited folders.</param>
	public long CountSubfolders(bool isNonInherited)
	{
		// An unlocked count check; a race only returns 0 for a tree that is still being filled.
		if (_childFolderNodes is null || _childFolderNodes.Count is 0)
		{
			return 0L;
		}

		long iSubFolders = 0L;

		Stack<FolderNode> nodesToProcess = new(capacity: 16);
		lock (_childFolderNodes)
		{
			for (int i = 0; i < _childFolderNodes.Count; i++)
			{
				nodesToProcess.Push(_childFolderNodes[i]);
			}
		}

		// Iterative walk with an explicit stack, so very deep folder trees cannot overflow the
		// call stack.
		while (nodesToProcess.TryPop(out FolderNode? currentNode))
		{
			// A hidden folder's whole subtree is skipped, because a hidden folder can have no
			// visible descendants.
			if (currentNode.AnyPermissionsNodesVisibleRecursive)
			{
				// With isNonInherited false every visible folder is counted; with true only
				// folders that are not inherited.
				if (!isNonInherited || !currentNode.IsInherited)
				{
					iSubFolders++;
				}

				ObservableDispatchedCollection<FolderNode>? childrenNodes = currentNode._childFolderNodes;
				if (childrenNodes is not null)
				{
					lock (childrenNodes)
					{
						int childrenCount = childrenNodes.Count;
						for (int i = 0; i < childrenCount; i++)
						{
							nodesToProcess.Push(childrenNodes[i]);
						}
					}
				}
			}
		}

		return iSubFolders;
	}

	/// <summary>
	/// Counts the visible subfolders and the visible noninheriting subfolders in one pass.
	/// </summary>
	public SubtreeTotals GetSubtreeTotals()
	{
		ObservableDispatchedCollection<FolderNode>? folderNodes = _childFolderNodes;
		if (folderNodes is null || folderNodes.Count == 0)
		{
			return default;
		}

		long totalFolderCount = 0L;
		long totalNonInheritingFolderCount = 0L;

		Stack<FolderNode> nodesToProcess = new(capacity: 16);
		lock (folderNodes)
		{
			for (int i = 0; i < folderNodes.Count; i++)
			{
				nodesToProcess.Push(folderNodes[i]);
			}
		}

		while (nodesToProcess.TryPop(out FolderNode? currentNode))
		{
			if (!currentNode.AnyPermissionsNodesVisibleRecursive)
			{
				continue;
			}

			totalFolderCount++;
			if (!currentNode.IsInherited)
			{
				totalNonInheritingFolderCount++;
			}

			ObservableDispatchedCollection<FolderNode>? childrenNodes = currentNode._childFolderNodes;
			if (childrenNodes is not null)
			{
				lock (childrenNodes)
				{
					int childrenCount = childrenNodes.Count;
					for (int i = 0; i < childrenCount; i++)
					{
						nodesToProcess.Push(childrenNodes[i]);
					}
				}
			}
		}

		SubtreeTotals ret = default;
		ret.SetVisibleFolderCount(totalFolderCount);
		ret.SetNonInheritingFolderCount(totalNonInheritingFolderCount);
		return ret;
	}

	/// <summary>
	/// Counts folders and permissions of the given folder and all of its descendants.
	/// </summary>
	/// <param name="folder">The folder to start from; it is counted too.</param>
	/// <param name="onlyVisible">Only count visible permissions of visible folders.</param>
	/// <param name="includeGroupMembers">Add group members to the visible permissions count.</param>
	public static SubtreeCounts ComputeSubtreeCounts(FolderNode folder, bool onlyVisible, bool includeGroupMembers)
	{
		long totalFolderCount = 0L;
		long totalVisiblePermissionsCount = 0L;
		long totalPermissionCount = 0L;
		long totalEntryCount = 0L;
		long totalNodeCount = 0L;
		long totalDirectEntryCount = 0L;

		Stack<FolderNode> nodesToProcess = new(capacity: 16);
		nodesToProcess.Push(folder);

		while (nodesToProcess.TryPop(out FolderNode? currentNode))
		{
			// Permissions of hidden folders still go into EntryCount and VisibleEntryCount; only
			// the other counts require a visible folder.
			bool isVisible = currentNode.AnyPermissionsNodesVisibleRecursive;
			if (isVisible)
			{
				totalFolderCount++;
			}

			ObservableDispatchedCollection<PermissionNode>? permissionNodes = currentNode._permissionsNodes;
			if (permissionNodes is not null)
			{
				lock (permissionNodes)
				{
					int count = permissionNodes.Count;
					// Example: a folder with 3 nodes, one of which has 4 group members, adds 7 to
					// EntryCount and 3 to VisibleEntryCount.
					totalEntryCount += count;
					totalNodeCount += count;

					for (int i = 0; i < count; i++)
					{
						PermissionNode permNode = permissionNodes[i];
						if (permNode.HasGroupMembers)
						{
							totalEntryCount += permNode.GetCompositeChildren().GroupMemberCount;
						}
					}

					if (isVisible)
					{
						// With onlyVisible false, every node of a visible folder counts, whether
						// or not that node is filtered.
						if (!onlyVisible)
						{
							totalPermissionCount += count;
							totalVisiblePermissionsCount += count;
							totalDirectEntryCount += count;
							for (int i = 0; i < count; i++)
							{
								PermissionNode permNode = permissionNodes[i];
								if (permNode.HasGroupMembers)
								{
									long groupMemberCount = permNode.GetCompositeChildren().GroupMemberCount;
									totalPermissionCount += groupMemberCount;
									if (includeGroupMembers)
									{
										// PermissionCount always includes group members;
										// VisiblePermissionsCount includes them only when
										// includeGroupMembers is set.
										totalVisiblePermissionsCount += groupMemberCount;
									}
								}
							}
						}
						else
						{
							for (int i = 0; i < count; i++)
							{
								PermissionNode node = permissionNodes[i];
								if (node.IsNodeVisible)
								{
									totalPermissionCount++;
									totalVisiblePermissionsCount++;
									totalDirectEntryCount++;

									if (node.HasGroupMembers)
									{
										long groupMemberCount = node.GetCompositeChildren().GroupMemberCount;
										totalPermissionCount += groupMemberCount;
										if (includeGroupMembers)
										{
											totalVisiblePermissionsCount += groupMemberCount;
										}
									}
								}
							}
						}
					}
				}
			}

			ObservableDispatchedCollection<FolderNode>? childrenNodes = currentNode._childFolderNodes;
			if (childrenNodes is not null)
			{
				lock (childrenNodes)
				{
					int childrenCount = childrenNodes.Count;
					for (int i = 0; i < childrenCount; i++)
					{
						nodesToProcess.Push(childrenNodes[i]);
					}
				}
			}
		}

		SubtreeCounts ret = default;
		ret.SetFolderCount(totalFolderCount);
		ret.VisiblePermissionsCount = totalVisiblePermissionsCount;
		ret.SetPermissionCount(totalPermissionCount);
		ret.SetEntryCount(totalEntryCount);
		// VisibleEntryCount receives the raw node count of all folders, matching what its getter
		// describes.
		ret.SetVisibleEntryCount(totalNodeCount);
		ret.SetDirectEntryCount(totalDirectEntryCount);
		return ret;
	}

	/// <summary>
	/// Returns permission nodes plus optional group members. With onlyVisible set, a hidden
	/// folder's subtree is skipped. With includeSubFolders false only the given folder is counted.
	/// </summary>
	public static long CountNodes(FolderNode folder, bool onlyVisible, bool includeGroupMembers, bool includeSubFolders)
	{
		if (onlyVisible && !folder.AnyPermissionsNodesVisibleRecursive)
		{
			return 0;
		}

		long total = 0;

		Stack<FolderNode> folderStack = new(capacity: 16);
		folderStack.Push(folder);
		while (folderStack.TryPop(out FolderNode? currentFolder))
		{
			if (onlyVisible && !currentFolder.AnyPermissionsNodesVisibleRecursive)
			{
				continue;
			}

			if (currentFolder._permissionsNodes is ObservableDispatchedCollection<PermissionNode> permissionNodes)
			{
				int length;
				PermissionNode permission;

				lock (permissionNodes)
				{
					length = permissionNodes.Count;

					if (!onlyVisible)
					{
						total += length;

						if (includeGroupMembers)
						{
							for (int i = 0; i < length; i++)
							{
								permission = permissionNodes[i];
								if (permission.HasGroupMembers)
								{
									total += permission.GetCompositeChildren().GroupMemberCount;
								}
							}
						}
					}
					else
					{
						for (int i = 0; i < length; i++)
						{
							permission = permissionNodes[i];
							if (permission.IsNodeVisible)
							{
								total++;

								if (includeGroupMembers && permission.HasGroupMembers)
								{
									total += permission.GetCompositeChildren().GroupMemberCount;
								}
							}
						}
					}
				}
			}

			if (includeSubFolders && currentFolder._childFolderNodes is ObservableDispatchedCollection<FolderNode> folderNodeCollection)
			{
				lock (folderNodeCollection)
				{
					int count = folderNodeCollection.Count;
					for (int i = 0; i < count; i++)
					{
						folderStack.Push(folderNodeCollection[i]);
					}
				}
			}
		}

		return total;
	}

	/// <summary>
	/// Enumerates the permission nodes of this folder, optionally with their group members and the nodes of all subfolders.
	/// </summary>
	/// <param name="onlyVisible">Create an "Export Visible" list</param>
	/// <param name="includeExpandableNodes">Include the group members of nodes that can be expanded</param>
	/// <param name="withSubTreeOnly">Include the nodes of all subfolders.</param>
	public IEnumerable<PermissionsTreeItem> GetNodes(
		bool onlyVisible,
		bool includeExpandableNodes,
		bool withSubTreeOnly)
	{
		return getExportData(this, onlyVisible, includeExpandableNodes, withSubTreeOnly);
	}

	/// <summary>
	/// Eager variant of GetNodes that holds each lock while copying. Children are pushed in reverse
	/// so they pop in their tree order.
	/// </summary>
	public void CollectNodes(List<PermissionsTreeItem> allNodes, bool onlyVisible, bool includeExpandableNodes, bool withSubTreeOnly)
	{
		Stack<FolderNode> stack = new();
		stack.Push(this);

		while (stack.Count > 0)
		{
			FolderNode currentFolder = stack.Pop();

			// Add current permissions node OR current expandable node
			if (currentFolder._permissionsNodes is ObservableDispatchedCollection<PermissionNode> permissionNodesCollection)
			{
				lock (permissionNodesCollection)
				{
					int count = permissionNodesCollection.Count;
					for (int i = 0; i < count; i++)
					{
						PermissionNode permNode = permissionNodesCollection[i];
						if (!onlyVisible || permNode.IsNodeVisible)
						{
							allNodes.Add(permNode);
							if (includeExpandableNodes && permNode.HasGroupMembers)
							{
								// HasGroupMembers being true is taken to mean GroupMemberNodes is
								// not null.
								allNodes.AddRange(permNode.GroupMemberNodes!);
							}
						}
					}
				}
			}

			if (withSubTreeOnly && currentFolder.HasFolderNodes)
			{
				ObservableDispatchedCollection<FolderNode> childrenFolders = currentFolder.ChildFolderNodes;
				lock (childrenFolders)
				{
					for (int i = childrenFolders.Count - 1; i >= 0; i--)
					{
						stack.Push(childrenFolders[i]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Each level is copied under its lock, and items are yielded after the lock is released.
	/// Because evaluation is lazy, later subfolders are copied only when the caller gets to them.
	/// </summary>
	private static IEnumerable<PermissionsTreeItem> getExportData(FolderNode node, bool onlyVisible, bool includeExpandableNodes, bool withSubTreeOnly)
	{
		// Take snapshots so no lock is held while the caller consumes the items
		if (node._permissionsNodes is ObservableDispatchedCollection<PermissionNode> permissionNodesCollection)
		{
			PermissionNode[] permissionNodes;
			lock (permissionNodesCollection)
			{
				permissionNodes = permissionNodesCollection.ToArray();
			}

			foreach (PermissionNode permNode in permissionNodes)
			{
				if (onlyVisible && !permNode.IsNodeVisible)
				{
					continue;
				}

				yield return permNode;
				if (includeExpandableNodes && permNode.HasGroupMembers)
				{
					foreach (GroupMember membNode in permNode.GroupMemberNodes!)
					{
						yield return membNode;
					}
				}
			}
		}

		if (withSubTreeOnly && node.HasFolderNodes)
		{
			ObservableDispatchedCollection<FolderNode> subFolderCollection = node.ChildFolderNodes;
			FolderNode[] subFolders;
			lock (subFolderCollection)
			{
				subFolders = subFolderCollection.ToArray();
			}

			foreach (FolderNode subFolder in subFolders)
			{
				foreach (PermissionsTreeItem item in getExportData(subFolder, onlyVisible, includeExpandableNodes, withSubTreeOnly))
				{
					yield return item;
				}
			}
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Looks for an immediate child folder with the given name, ignoring case.
	/// Returns null if nothing is found.
	/// </summary>
	public FolderNode? FindChildFolder(string path)
	{
		// A name is compared against the immediate children only, ignoring case. The first match
		// wins if several names differ only by case.
		if (HasFolderNodes)
		{
			lock (ChildFolderNodes)
			{
				FolderNode? match = ChildFolderNodes.FirstOrDefault(folder => folder.Name.Equals(path, StringComparison.OrdinalIgnoreCase));
				if (match is not null)
				{
					return match;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Walk a specific path and attempt to return an existing or null node if none exist.
	/// </summary>
	/// <param name="path">The Path to target, begins with the root folder of this node, or returns null</param>
	/// <returns>Existing target FolderNode or null if none exist</returns>
	public FolderNode? FindDescendantFolder(string path)
	{
		if (!IsRootNode())
		{
			return null;
		}
		if (string.IsNullOrEmpty(path))
		{
			return null;
		}
		// Prefix match ignoring case. The rest of the path is split on the separator, so repeated
		// or trailing separators are ignored.
		if (!path.StartsWith(Name, StringComparison.OrdinalIgnoreCase))
		{
			return null;
		}
		path = path.Substring(Name.Length);

		string[] nodeStack = path.Split(PathConstants.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
		if (nodeStack.Length is 0)
		{
			// A path equal to the root itself returns null, not this node.
			return null;
		}

		FolderNode? ret = this;
		foreach (string node in nodeStack)
		{
			FolderNode? folderNode = ret.FindChildFolder(node);
			if (folderNode is null)
			{
				ret = null;
				break;
			}

			ret = folderNode;
		}

		return ret;
	}
	#endregion

	#region Protected Internal Methods/Events
	public event PropertyChangedEventHandler? PropertyChanged;

	public struct SubtreeCounts : IEquatable<SubtreeCounts>
	{
		private long folderCount;
		private long visiblePermissionsCount;
		private long permissionCount;
		private long entryCount;
		private long visibleEntryCount;
		private long directEntryCount;

		/// <summary>
		/// Gets the count of visible folders, including the folder the count started from.
		/// </summary>
		public long FolderCount() => folderCount;

		/// <summary>
		/// Count values use Get and Set method pairs, while VisiblePermissionsCount is a property.
		/// </summary>
		public void SetFolderCount(long value) => folderCount = value;

		/// <summary>
		/// Gets the count of permissions of visible folders, including group members when they were requested.
		/// </summary>
		public long VisiblePermissionsCount
		{
			get => visiblePermissionsCount;
			set => visiblePermissionsCount = value;
		}

		/// <summary>
		/// Gets the count of permissions of visible folders, including group members.
		/// </summary>
		public long PermissionCount() => permissionCount;

		public void SetPermissionCount(long value) => permissionCount = value;

		/// <summary>
		/// Gets the count of all permissions in the subtree, including group members.
		/// </summary>
		public long EntryCount() => entryCount;

		public void SetEntryCount(long value) => entryCount = value;

		/// <summary>
		/// Gets the count of all permissions nodes in the subtree, not including group members.
		/// </summary>
		public long VisibleEntryCount() => visibleEntryCount;

		public void SetVisibleEntryCount(long value) => visibleEntryCount = value;

		/// <summary>
		/// Gets the count of permissions nodes of visible folders, not including group members.
		/// </summary>
		public long DirectEntryCount() => directEntryCount;

		public void SetDirectEntryCount(long value) => directEntryCount = value;

		public static SubtreeCounts operator +(SubtreeCounts first, SubtreeCounts second)
		{
			SubtreeCounts ret = default;
			ret.SetFolderCount(first.FolderCount() + second.FolderCount());
			ret.VisiblePermissionsCount = first.VisiblePermissionsCount + second.VisiblePermissionsCount;
			ret.SetPermissionCount(first.PermissionCount() + second.PermissionCount());
			ret.SetEntryCount(first.EntryCount() + second.EntryCount());
			ret.SetVisibleEntryCount(first.VisibleEntryCount() + second.VisibleEntryCount());
			ret.SetDirectEntryCount(first.DirectEntryCount() + second.DirectEntryCount());
			return ret;
		}

		public override string ToString()
		{
			// With the extra "{ " the text has the form "{ {...} }".
			StringBuilder builder = new("{ ");
			builder.Append('{');
			if (Print(builder))
				builder.Append(' ');
			builder.Append('}');
			return builder.ToString();
		}

		private bool Print(StringBuilder builder)
		{
			builder.Append("TotalFolders = ");
			builder.Append(FolderCount().ToString());
			builder.Append(", VisiblePermissionsCount = ");
			builder.Append(VisiblePermissionsCount.ToString());
			builder.Append(", TotalNonInheritedFolders = ");
			// The labels here do not match the fields they print, so do not parse this output.
			builder.Append(PermissionCount().ToString());
			builder.Append(", TotalCount = ");
			builder.Append(EntryCount().ToString());
			builder.Append(", TotalPermissions = ");
			builder.Append(VisibleEntryCount().ToString());
			builder.Append(", NonInheritedPermissionsCount = ");
			builder.Append(DirectEntryCount().ToString());
			return true;
		}

		public static bool operator !=(SubtreeCounts left, SubtreeCounts right) => !(left == right);
		public static bool operator ==(SubtreeCounts left, SubtreeCounts right) => left.Equals(right);
		public override int GetHashCode()
		{
			int hashCode = EqualityComparer<long>.Default.GetHashCode(folderCount);
			// Uses the usual multiply-and-add hash combination; overflow wraps around, because the
			// code does not run in a checked context.
			hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(visiblePermissionsCount);
			hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(permissionCount);
			hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(entryCount);
			hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(visibleEntryCount);
			hashCode = hashCode * -1521134295 + EqualityComparer<long>.Default.GetHashCode(directEntryCount);
			return hashCode;
		}

		public override bool Equals(object? obj) => obj is SubtreeCounts counts && Equals(counts);
		public bool Equals(SubtreeCounts other)
		{
			return folderCount == other.folderCount &&
							visiblePermissionsCount == other.visiblePermissionsCount &&
							permissionCount == other.permissionCount &&
							entryCount == other.entryCount &&
							visibleEntryCount == other.visibleEntryCount &&
							directEntryCount == other.directEntryCount;
		}
	}

	public struct SubtreeTotals : IEquatable<SubtreeTotals>
	{
		private long visibleFolderCount;
		private long nonInheritingFolderCount;

		/// <summary>
		/// Gets the recursive count of visible subfolders.
		/// </summary>
		public long VisibleFolderCount() => visibleFolderCount;

		public void SetVisibleFolderCount(long value) => visibleFolderCount = value;

		/// <summary>
		/// Gets the recursive count of visible noninheriting subfolders.
		/// </summary>
		public long NonInheritingFolderCount() => nonInheritingFolderCount;

		public void SetNonInheritingFolderCount(long value) => nonInheritingFolderCount = value;

		public override string ToString()
		{
			StringBuilder builder = new("SubtreeTotals");
			builder.Append('{');
			if (Print(builder))
				builder.Append(' ');
			builder.Append('}');
			return builder.ToString();
		}

		private bool Print(StringBuilder builder)
		{
			builder.Append("VisibleFolderCount = ");
			builder.Append(VisibleFolderCount().ToString());
			builder.Append(", NonInheritingFolderCount = ");
			builder.Append(NonInheritingFolderCount().ToString());
			return true;
		}

		public static bool operator !=(SubtreeTotals left, SubtreeTotals right) => !(left == right);
		public static bool operator ==(SubtreeTotals left, SubtreeTotals right) => left.Equals(right);
		public override int GetHashCode()
		{
			return EqualityComparer<long>.Default.GetHashCode(visibleFolderCount) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(nonInheritingFolderCount);
		}

		public override bool Equals(object? obj) => obj is SubtreeTotals totals && Equals(totals);
		public bool Equals(SubtreeTotals other)
		{
			return visibleFolderCount == other.visibleFolderCount &&
							nonInheritingFolderCount == other.nonInheritingFolderCount;
		}
	}

	/// <summary>
	/// Compares this folder's permissions with those of its parent folder on the given fields.
	/// </summary>
	public bool MatchesPermissionSet(bool allFiltersIsAndOperation, FilterPermsMatchFields? filter)
	{
		if (ParentFolder is null || filter is null || filter == FilterPermsMatchFields.FieldNone)
		{
			return false;
		}

		int intNodeCount, intQueryCount, iQy;
		PermissionNode nodeQuery, nodeNode;

		ObservableDispatchedCollection<PermissionNode>? queryCol = ParentFolder._permissionsNodes;
		ObservableDispatchedCollection<PermissionNode>? nodeCol = _permissionsNodes;

		// These names are crossed: intNodeCount is the parent's count, and intQueryCount is this
		// folder's.
		intNodeCount = queryCol?.Count ?? 0;
		intQueryCount = nodeCol?.Count ?? 0;

		// safeguard against unequal comparisons
		if (allFiltersIsAndOperation && intQueryCount != intNodeCount)
		{
			return false;
		}

		if (intQueryCount is 0 && intNodeCount > 0 || intQueryCount > 0 && intNodeCount is 0)
		{
			return false;
		}
		else if (intQueryCount is 0 && intNodeCount is 0)
		{
			// Two empty sets are equal under AND but do not count as a match under OR.
			return allFiltersIsAndOperation;
		}

		bool doPermName = (filter & FilterPermsMatchFields.FieldScope) == FilterPermsMatchFields.FieldScope;
		bool doPermType = (filter & FilterPermsMatchFields.FieldAllow) == FilterPermsMatchFields.FieldAllow;
		bool doRights = (filter & FilterPermsMatchFields.FieldRights) == FilterPermsMatchFields.FieldRights;
		bool doInheritance = (filter & FilterPermsMatchFields.FieldInheritance) == FilterPermsMatchFields.FieldInheritance;
		bool doSid = (filter & FilterPermsMatchFields.FieldSid) == FilterPermsMatchFields.FieldSid;
		bool[]? nodeDone = allFiltersIsAndOperation ? new bool[intNodeCount] : null;

		// Check all nodes
		for (iQy = 0; iQy < intQueryCount; iQy++)
		{
			nodeNode = nodeCol![iQy];
			bool hasMatch = false;

			for (int iNode = 0; iNode < intNodeCount; iNode++)
			{
				nodeQuery = queryCol![iNode];

				// Skips parent entries already paired, so duplicate entries must be matched one
				// for one.
				if (allFiltersIsAndOperation && nodeDone![iNode])
				{
					continue;
				}

				if (doPermName && nodeNode.GetAccountPath() != nodeQuery.GetAccountPath())
				{
					continue;
				}

				if (doPermType && nodeNode.Allow != nodeQuery.Allow)
				{
					continue;
				}

				if (doRights && nodeNode.GetFullFileSystemRights() != nodeQuery.GetFullFileSystemRights())
				{
					continue;
				}

				if (doInheritance && nodeNode.IsInherited != nodeQuery.IsInherited)
				{
					continue;
				}

				// Uses object.Equals, so two null SIDs compare as equal.
				if (doSid && !Equals(nodeNode.GetSid(), nodeQuery.GetSid()))
				{
					continue;
				}

				hasMatch = true;
				if (allFiltersIsAndOperation)
				{
					nodeDone![iNode] = true;
					break;
				}

				break;
			}

			if (!hasMatch && !allFiltersIsAndOperation)
			{
				return false;
			}
		}

		if (allFiltersIsAndOperation)
		{
			int intDone = 0;
			for (int iNd = 0; iNd < intNodeCount; iNd++)
			{
				if (nodeDone![iNd])
				{
					intDone++;
				}
			}

			return intDone == intNodeCount;
		}
		else
		{
			return true;
		}
	}

	#endregion

	protected void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, PropertyChangeArgsFactory.Create(propertyName));
	}

	[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool DeleteBitmapHandle(IntPtr hObject);

	private void RaiseAsyncDisplayRefreshCore()
	{
		// The flag is reset before the refresh, so a removal during the refresh can schedule
		// another one.
		Interlocked.Exchange(ref _nofityAncestorExpandStateChangedState, 0);
		NotifyDisplayChanged(false);
	}
}
