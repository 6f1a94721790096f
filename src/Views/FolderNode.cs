/*
 * Holds one folder of a permissions tree for WPF binding. Its child folders and permission entries
 * live in lazily created dispatched collections, and walks and edits lock the collection object
 * itself. Visibility flows upward: filters mark entries through SetNodeVisible, RefreshVisibility
 * recomputes a folder's cached recursive flag from its own entries and its children's flags, and
 * property-change events tell the view to re-read. The shared PermissionsStore statistics are
 * adjusted whenever entries are added, hidden or removed, or a registered folder changes
 * visibility. Several walks use an explicit stack rather than recursion, and PruneHidden with
 * BeginFullyPurgeTree detaches folders that have nothing visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.NativeMethods;
using PermissionsReporter.Core.Shell;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Utility;

namespace Views
{
	/// <summary>
	/// Provides a data model for the treeview.
	/// </summary>
	public sealed class FolderNode : FileSystemNode, IComparable<FolderNode>, INotifyPropertyChanged
	{
		#region Fields

		/// <summary>
		/// Holds one combined list per node, created on first use of CompositeChildren. The weak
		/// table lets the list be collected together with its node, so no field on the node has to
		/// hold it.
		/// </summary>
		private static readonly ConditionalWeakTable<FolderNode, CombinedReadOnlyList> compositeChildrenTable = new ConditionalWeakTable<FolderNode, CombinedReadOnlyList>();

		/// <summary>
		/// Left null until the ChildFolderNodes property first reads it, so HasFolderNodes can
		/// answer without allocating.
		/// </summary>
		private ObservableDispatchedCollection<FolderNode> mChildFolderNodes;

		/// <summary>
		/// Left null until the PermissionsNodes property first reads it, so HasPermissionsNodes can
		/// answer without allocating.
		/// </summary>
		private ObservableDispatchedCollection<PermissionsNode> mPermissionsNodes;

		/// <summary>
		/// Holds 0 or 1 and is changed only through Interlocked, so repeated AddChildFolder calls
		/// queue at most one dispatcher refresh until RefreshAfterChildAdded clears it.
		/// </summary>
		private byte refreshPending;

		/// <summary>
		/// Volatile, so a write made on one thread is seen by reads on other threads.
		/// </summary>
		private volatile bool selfScanComplete;

		/// <summary>
		/// Set to 1 by BeginFullyPurgeTree through Interlocked.Exchange. A node already at 1 is
		/// skipped, so its entries are not taken out of the statistics a second time.
		/// </summary>
		private byte isDetached;

		private bool creatorPlaceholdersExcluded;

		/// <summary>
		/// Starts as NodeState.Complete, because that member is 0.
		/// </summary>
		private NodeState state;

		#endregion Fields

		#region Constructors

		public FolderNode(FolderNode parent)
		{
			this.Parent = parent;
			// A new folder starts out counted as visible. RefreshVisibility, which runs when State
			// leaves Scanning, replaces this with the computed value.
			this.AnyPermissionsNodesVisibleRecursive = true;
		}

		public FolderNode(string name, DateTime lastWriteTime, FolderNode parent)
			: this(parent)
		{
			// Runs after the chained constructor has set Parent. A root keeps the whole given
			// path, passed through PathCommon.GetUnWhackedPath, while any other folder keeps only
			// its last path component.
			this.Name = this.IsRoot() ? PathCommon.GetUnWhackedPath(name) : PathCommon.GetFileName(name);
			this.Modified = lastWriteTime;
		}

		#endregion Constructors

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether this node has completed self scanning.
		/// </summary>
		public bool SelfScanComplete
		{
			get
			{
				return this.selfScanComplete;
			}

			set
			{
				this.selfScanComplete = value;
			}
		}

		public bool CreatorPlaceholdersExcluded
		{
			get => this.creatorPlaceholdersExcluded;
			set => this.creatorPlaceholdersExcluded = value;
		}

		/// <summary>
		/// LazyInitializer creates the collection on first read and publishes a single instance
		/// even if threads race. Reading this property therefore makes HasPermissionsNodes true
		/// from then on.
		/// </summary>
		public ObservableDispatchedCollection<PermissionsNode> PermissionsNodes => LazyInitializer.EnsureInitialized(ref this.mPermissionsNodes);

		/// <summary>
		/// Same lazy creation as PermissionsNodes. After the first read, HasFolderNodes stays true
		/// even if the collection is empty.
		/// </summary>
		public ObservableDispatchedCollection<FolderNode> ChildFolderNodes => LazyInitializer.EnsureInitialized(ref this.mChildFolderNodes);

		/// <summary>
		/// True once the collection exists, even when it holds no entries.
		/// </summary>
		public bool HasPermissionsNodes => this.mPermissionsNodes != null;

		public bool HasFolderNodes => this.mChildFolderNodes != null;

		/// <summary>
		/// Checks HasPermissionsNodes first, so asking for a count does not allocate an empty
		/// collection.
		/// </summary>
		public int PermissionsNodeCount => this.HasPermissionsNodes ? this.PermissionsNodes.Count : 0;

		public int FolderNodesCount => this.HasFolderNodes ? this.ChildFolderNodes.Count : 0;

		public int ImmediateSubfolderCount => this.FolderNodesCount;

		public long FullSubfolderCount => this.CountSubfolders(false);

		public long FullNonInheritingSubFolderCount => this.CountSubfolders(true);

		/// <summary>
		/// Counts immediate children only. A child counts when it does not inherit and something in
		/// its subtree is visible.
		/// </summary>
		public int NonInheritingSubFolderCount
		{
			get
			{
				if (!HasFolderNodes)
				{
					return 0;
				}

				int counter = 0;

				int i;

				lock (ChildFolderNodes)
				{
					for (i = 0; i < ChildFolderNodes.Count; i++)
					{
						FolderNode folder = ChildFolderNodes[i];

						if (!folder.IsInherited && folder.AnyPermissionsNodesVisibleRecursive)
						{
							counter++;
						}
					}
				}

				return counter;
			}
		}

		public bool AllPermissionsExcluded
		{
			get
			{
				return HasSwitch(Switches.AllPermissionsExcluded);
			}

			set
			{
				// Notifications are raised only on a real change. IsEmptyDueToExclusions is among
				// them because its value depends on this flag.
				if (HasSwitch(Switches.AllPermissionsExcluded) != value)
				{
					SetSwitch(Switches.AllPermissionsExcluded, value);
					RaisePropertyChanged(ResourceStringLoader.GetString(401128383));
					RaisePropertyChanged(ResourceStringLoader.GetString(401128338));
					RaisePropertyChanged(nameof(IsEmptyDueToExclusions));
				}
			}
		}

		public SecurityPrincipalInfo OwnerPrincipal
		{
			get => this.principalInfo;

			// Raises OwnerPrincipal and Owner on every assignment, even when the same value is
			// assigned again.
			set 
			{
				this.principalInfo = value;
				this.RaisePropertyChanged(nameof(this.OwnerPrincipal));
				this.RaisePropertyChanged(nameof(this.Owner));
			}
		}

		/// <summary>
		/// Falls back to the localized unknown text when there is no principal or the principal has
		/// no account name.
		/// </summary>
		public string Owner => this.principalInfo?.AccountName ?? PermissionsReporter.Strings.CommonStrings.Unknown;

		public bool AnyImmediatePermissionsVisible
		{
			// Reads the collection without taking its lock; HasVisiblePermissionsInTree calls this
			// inside the lock. Returns false when no collection has been created.
			get
			{
				if (!HasPermissionsNodes)
				{
					return false;
				}

				for (int i = 0; i < this.PermissionsNodes.Count; i++)
				{
					if (this.PermissionsNodes[i].IsNodeVisible)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// A folder whose entries were all excluded still counts as visible, so it can show as an
		/// empty-due-to-exclusions node.
		/// </summary>
		public bool IsNodeVisible => this.AnyImmediatePermissionsVisible || this.AllPermissionsExcluded;

		/// <summary>
		/// Cached result of HasVisiblePermissionsInTree, written by RefreshVisibility. The setter
		/// raises no event, so callers raise NodeVisibility themselves.
		/// </summary>
		public bool AnyPermissionsNodesVisibleRecursive
		{
			get
			{
				return this.HasSwitch(Switches.AnyPermissionsNodesVisibleRecursive);
			}

			set
			{
				this.SetSwitch(Switches.AnyPermissionsNodesVisibleRecursive, value);
			}
		}

		public bool IsInherited
		{
			get
			{
				return this.HasSwitch(Switches.Inherited);
			}

			set
			{
				if (this.HasSwitch(Switches.Inherited) != value)
				{
					this.SetSwitch(Switches.Inherited, value);
					this.RaisePropertyChanged(nameof(this.IsInherited));
					this.RaisePropertyChanged(nameof(this.InheritanceDescription));
				}
			}
		}

		public int ExplicitPermissionsCount
		{
			get
			{
				// Reads the field rather than the property, so no collection is created. Counts
				// the entries whose IsInherited is false, without a lock.
				ObservableDispatchedCollection<PermissionsNode> coll = this.mPermissionsNodes;

				if (coll == null)
				{
					return 0;
				}

				int counter = 0;

				for (int i = 0; i < coll.Count; i++)
				{
					if (!(coll[i].IsInherited))
					{
						counter++;
					}
				}

				return counter;
			}
		}

		public IList<FolderNode> VisibleFolderNodes
		{
			get
			{
				// Returns null, not an empty list, when no child collection exists. Otherwise it
				// returns a snapshot list taken under the lock, which later changes to the
				// children do not affect.
				ObservableDispatchedCollection<FolderNode> nodes = this.mChildFolderNodes;

				if (nodes == null)
				{
					return null;
				}

				lock (nodes)
				{
					return nodes
						.Where(static node => node.NodeVisibility == Visibility.Visible)
						.ToList();
				}
			}
		}

		/// <summary>
		/// Only a finished folder can be hidden: one with no visible entry of its own, nothing
		/// visible below it, and not fully excluded. A folder that is still scanning is never
		/// reported as hidden here.
		/// </summary>
		public bool IsHiddenByFilter => this.State == NodeState.Complete && !this.AnyImmediatePermissionsVisible && !this.AnyPermissionsNodesVisibleRecursive && !this.AllPermissionsExcluded;

		/// <summary>
		/// Roots and folders that are still scanning always show. Any other folder shows only when
		/// its cached recursive flag is set.
		/// </summary>
		public Visibility NodeVisibility => this.IsRoot() || this.State == NodeState.Scanning || this.AnyPermissionsNodesVisibleRecursive ? Visibility.Visible : Visibility.Collapsed;

		/// <summary>
		/// Gets a value indicating whether this is the type of empty node resulting - at least in part - due to one or more exclusions being applied.
		/// </summary>
		public bool IsEmptyDueToExclusions => this.State == NodeState.Complete && !this.AnyImmediatePermissionsVisible && this.AllPermissionsExcluded;

		public ImageSource ShellIconMedium
		{
			get
			{
				// Any exception except OutOfMemoryException falls back to SharedAccessQuery's
				// icon; OutOfMemoryException still propagates.
				try
				{
					return ShellIconProvider.GetShellIcon(FullPath, ShellEx.IconSizeEnum.Medium, true);
				}
				catch (Exception ex) when (!(ex is OutOfMemoryException))
				{
					return SharedAccessQuery.GetFileIcon(FullPath, false, true);
				}
			}
		}

		/// <summary>
		/// Gets a value that indicates whether the DACL is inherited or not.
		/// The text of the value should be suitable for displaying in a GUI context.
		/// </summary>
		public string InheritanceDescription
		{
			get
			{
				if (!IsInherited)
				{
					return PermissionsReporter.Strings.CommonStrings.NonInherited;
				}

				return PermissionsReporter.Strings.CommonStrings.Inherited;
			}
		}

		public NodeState State
		{
			get => this.state;
			set
			{
				if (this.state != value)
				{
					this.state = value;
					this.RaisePropertyChanged(nameof(this.State));
					if (this.state != NodeState.Scanning)
					{
						// scanning has ended
						this.RefreshVisibility();
					}
					else
					{
						// Entering Scanning makes NodeVisibility Visible whatever the recursive
						// flag holds, so only the dependent properties are re-announced.
						// RefreshVisibility waits until scanning ends.
						this.RaisePropertyChanged(nameof(this.NodeVisibility));
						this.RaisePropertyChanged(nameof(this.IsEmptyDueToExclusions));
					}
				}
			}
		}

		public bool Selected
		{
			get => this.HasSwitch(Switches.Selected);
			set
			{
				// Raises Selected only when the value really changes.
				if (this.HasSwitch(Switches.Selected) != value)
				{
					this.SetSwitch(Switches.Selected, value);
					this.RaisePropertyChanged(nameof(this.Selected));
				}
			}
		}

		public bool Expanded
		{
			get => this.HasSwitch(Switches.Expanded);

			set
			{
				// Raises Expanded only when the value really changes.
				if (this.HasSwitch(Switches.Expanded) != value)
				{
					this.SetSwitch(Switches.Expanded, value);
					this.RaisePropertyChanged(nameof(this.Expanded));
				}
			}
		}

		public IList CompositeChildren
		{
			get
			{
				// GetValue runs the factory only the first time for a node. The list puts the
				// entries before the child folders, and building it forces both lazy collections
				// to exist.
				return compositeChildrenTable.GetValue(this, static node => new CombinedReadOnlyList(node.PermissionsNodes, node.ChildFolderNodes));
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Compares names first and, only on a tie, full paths, so two folders with the same name
		/// in different places do not compare equal. A null other is handed to the comparer as a
		/// null string.
		/// </summary>
		public int CompareTo(FolderNode other)
		{
			int result = StrCmpLogicalDescendingComparer.CompareStrings(this.Name, other?.Name);

			if (result == 0)
			{
				result = StrCmpLogicalDescendingComparer.CompareStrings(this.FullPath, other?.FullPath);
			}

			return result;
		}

		/// <summary>
		/// Only the first level is copied under this folder's lock; each deeper collection is
		/// locked just while its items are pushed. A child without the recursive visibility flag is
		/// skipped together with its whole subtree. Example: child A (visible, inherited) has
		/// grandchild B (visible, explicit), and child C is hidden; CountSubfolders(false) is 2 and
		/// CountSubfolders(true) is 1, because A's children are still visited.
		/// </summary>
		public long CountSubfolders(bool onlyShowNonInheritingSubFolders)
		{
			ObservableDispatchedCollection<FolderNode> nodes = this.mChildFolderNodes;

			// No child collection, or an empty one, returns 0 without allocating a stack.
			if (nodes == null || nodes.Count == 0)
			{
				return 0;
			}

			long folderCount = 0;

			Stack<FolderNode> stack = new Stack<FolderNode>(16);
			lock (nodes)
			{
				int i;
				for (i = 0; i < nodes.Count; i++)
				{
					stack.Push(nodes[i]);
				}
			}

			// Pop order does not matter for a count, so a stack replaces recursion.
			while (stack.TryPop(out FolderNode node))
			{
				if (!node.AnyPermissionsNodesVisibleRecursive)
				{
					continue;
				}

				if (!onlyShowNonInheritingSubFolders || !node.IsInherited)
				{
					folderCount++;
				}

				ObservableDispatchedCollection<FolderNode> coll = node.mChildFolderNodes;

				if (coll != null)
				{
					lock (coll)
					{
						int nodeCount = coll.Count;
						for (int i = 0; i < nodeCount; i++)
						{
							stack.Push(coll[i]);
						}
					}
				}
			}

			return folderCount;
		}

		/// <summary>
		/// Does the same walk as CountSubfolders in one pass. ItemCount ends equal to
		/// CountSubfolders(false) and FolderCount to CountSubfolders(true). With no children it
		/// returns the default, where both are zero.
		/// </summary>
		public NodeCounts CollectNodeCounts()
		{
			ObservableDispatchedCollection<FolderNode> nodes = this.mChildFolderNodes;

			if (nodes == null || nodes.Count == 0)
			{
				return default;
			}

			long visibleFolders = 0, nonInheritingFolders = 0;

			Stack<FolderNode> stack = new Stack<FolderNode>(16);
			lock (nodes)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					stack.Push(nodes[i]);
				}
			}

			while (stack.TryPop(out FolderNode node))
			{
				if (!node.AnyPermissionsNodesVisibleRecursive)
				{
					continue;
				}

				visibleFolders++;

				if (!node.IsInherited)
				{
					nonInheritingFolders++;
				}

				ObservableDispatchedCollection<FolderNode> coll = node.mChildFolderNodes;

				if (coll != null)
				{
					lock (coll)
					{
						int nodeCount = coll.Count;
						for (int i = 0; i < nodeCount; i++)
						{
							stack.Push(coll[i]);
						}
					}
				}
			}

			return new NodeCounts
			{
				ItemCount = visibleFolders,
				FolderCount = nonInheritingFolders,
			};
		}

		/// <summary>
		/// Uses the children's cached flags and does not descend further, so the answer is only as
		/// current as those flags. Refreshing from the leaves upward keeps it right.
		/// </summary>
		public bool HasVisiblePermissionsInTree()
		{
			if (this.HasPermissionsNodes)
			{
				lock (this.PermissionsNodes)
				{
					if (this.AnyImmediatePermissionsVisible)
					{
						return true;
					}
				}
			}

			// A fully excluded folder counts as visible only when no include filter is active.
			if (this.AllPermissionsExcluded && !PermissionsStore.GetInstance().HasIncludeFilter())
			{
				return true;
			}

			if (!this.HasFolderNodes)
			{
				return false;
			}

			lock (this.ChildFolderNodes)
			{
				for (int i = 0; i < this.ChildFolderNodes.Count; i++)
				{
					if (this.ChildFolderNodes[i].AnyPermissionsNodesVisibleRecursive)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Looks at immediate children only; returns false when no child collection exists.
		/// </summary>
		public bool HasScanningChild()
		{
			if (!this.HasFolderNodes)
			{
				return false;
			}

			lock (this.ChildFolderNodes)
			{
				for (int i = 0; i < this.ChildFolderNodes.Count; i++)
				{
					if (this.ChildFolderNodes[i].State == NodeState.Scanning)
					{
						return true;
					}
				}

				return false;
			}
		}

		public void RefreshVisibility()
		{
			bool oldValue = this.AnyPermissionsNodesVisibleRecursive;
			bool newValue = this.HasVisiblePermissionsInTree();
			this.AnyPermissionsNodesVisibleRecursive = newValue;

			// The statistics' active count follows registered folders only, and changes only on a
			// real change. Repeated refreshes that give the same result therefore leave the count
			// alone.
			if (oldValue != newValue && this.HasSwitch(Switches.Registered))
			{
				PermissionsStore.GetInstance().GetStatistics().AdjustActiveCount(newValue);
			}

			this.RaisePropertyChanged(nameof(this.NodeVisibility));
			this.RaisePropertyChanged(nameof(this.IsEmptyDueToExclusions));
			this.RaisePropertyChanged(nameof(this.IsNodeVisible));

			// A selected folder also raises the NotifyStateChanged notifications, with
			// invokerIsSelf set to true.
			if (this.Selected)
			{
				this.NotifyStateChanged(true);
			}
		}

		public void RemoveFromParent()
		{
			// A non-root folder with a parent passes selection to the parent before leaving its
			// child list, then tells the parent to refresh. Any other folder is removed from the
			// store's root list instead.
			if (!this.IsRoot() && this.Parent != null)
			{
				this.Parent.Selected = true;

				if (this.Parent.HasFolderNodes)
				{
					lock (this.Parent.ChildFolderNodes)
					{
						this.Parent.ChildFolderNodes.Remove(this);
					}
				}

				this.Parent.NotifyStateChanged(true);
				return;
			}

			PermissionsStore.GetInstance().RootFolderNodes.Remove(this);
			this.NotifyStateChanged(true);
		}

		/// <summary>
		/// Raises up to eight property names loaded from resources. Six are raised only when the
		/// child collection exists, one always, and the last only when the folder itself is the
		/// caller; RefreshAfterChildAdded passes false.
		/// </summary>
		public void NotifyStateChanged(bool invokerIsSelf)
		{
			if (this.HasFolderNodes)
			{
				this.RaisePropertyChanged(ResourceStringLoader.GetString(401128176));
				this.RaisePropertyChanged(ResourceStringLoader.GetString(401128171));
				this.RaisePropertyChanged(ResourceStringLoader.GetString(401128130));
				this.RaisePropertyChanged(ResourceStringLoader.GetString(401128104));
				this.RaisePropertyChanged(ResourceStringLoader.GetString(401128065));
				this.RaisePropertyChanged(ResourceStringLoader.GetString(401127783));
			}

			this.RaisePropertyChanged(ResourceStringLoader.GetString(401127745));

			if (!invokerIsSelf)
			{
				return;
			}

			this.RaisePropertyChanged(ResourceStringLoader.GetString(401127737));
		}

		public void ExpandToDepth(int maxExpandToLevel)
		{
			// Example with maxExpandToLevel 2: folders at depths 0 and 1 expand, a folder at depth
			// 2 is visited and collapsed, and a folder at depth 3 is not visited.
			this.Expanded = this.Depth < maxExpandToLevel;

			if (this.HasFolderNodes)
			{
				// Children past the limit are not visited, so deeper nodes keep whatever expanded
				// state they already had beneath a collapsed parent.
				foreach (FolderNode node in this.ChildFolderNodes.Where(child => child.Depth <= maxExpandToLevel))
				{
					node.ExpandToDepth(maxExpandToLevel);
				}
			}
		}

		public void AddPermissionsNodes(IEnumerable<PermissionsNode> permissionsNodes, TreeStatistics statistics)
		{
			// The input is made into a list at most once, because it is read twice: by
			// ReplaceItems and by the statistics loop.
			IList<PermissionsNode> nodes = permissionsNodes as IList<PermissionsNode> ?? new List<PermissionsNode>(permissionsNodes);

			// A null statistics argument means the store's shared statistics.
			if (statistics == null)
			{
				statistics = PermissionsStore.GetInstance().GetStatistics();
			}

			lock (this.PermissionsNodes)
			{
				// Appends the entries (the list is not cleared first), so each call adds its set to
				// the folder's entries and to the statistics.
				this.PermissionsNodes.ReplaceItems(nodes, false);

				for (int i = 0; i < nodes.Count; i++)
				{
					statistics.AddNode(nodes[i]);
				}
			}
		}

		public static void SetNodeVisible(PermissionsNode permissionsNode, bool visible)
		{
			// Returning early keeps the statistics from being adjusted for a node whose visibility
			// did not change.
			if (permissionsNode.IsNodeVisible == visible)
			{
				return;
			}

			permissionsNode.IsNodeVisible = visible;
			PermissionsStore.GetInstance().GetStatistics().AdjustVisibleNode(permissionsNode, visible);
		}

		public void AddChildFolder(FolderNode childFolder)
		{
			// Selection is read before the sorted insert. A refresh is scheduled only for a
			// selected folder, and only when none is already pending.
			bool wasSelected = this.Selected;

			lock (this.ChildFolderNodes)
			{
				this.ChildFolderNodes.InsertSorted(childFolder, null);
			}

			if (wasSelected && Interlocked.CompareExchange(ref this.refreshPending, (byte)1, (byte)0) == 0)
			{
				// BeginInvoke returns at once, and RefreshAfterChildAdded runs later through the
				// application's dispatcher at DataBind priority.
				Application.Current?.Dispatcher?.BeginInvoke(new Action(this.RefreshAfterChildAdded), DispatcherPriority.DataBind);
			}
		}

		public void RemoveHiddenPermissions()
		{
			if (!this.HasPermissionsNodes)
			{
				return;
			}

			lock (this.PermissionsNodes)
			{
				int cnt = this.PermissionsNodeCount;

				// Walks backward, so removing an item does not shift the ones still to be checked.
				// Each hidden entry leaves the statistics before it leaves the collection.
				while (--cnt >= 0)
				{
					PermissionsNode currentItem = this.PermissionsNodes[cnt];

					if (!currentItem.IsNodeVisible)
					{
						PermissionsStore.GetInstance().GetStatistics().RemoveNode(currentItem);
						this.PermissionsNodes.Remove(currentItem);
					}
				}
			}
		}

		public void PruneHidden()
		{
			// Post-order: children are pruned before this folder decides its own fate. Children
			// are visited from the end because a child may remove itself from this collection; the
			// lock is re-entrant on the same thread, so RemoveChildFolder can take it again.
			if (this.HasFolderNodes)
			{
				lock (this.ChildFolderNodes)
				{
					int cnt = this.FolderNodesCount;

					while (--cnt >= 0)
					{
						this.ChildFolderNodes[cnt].PruneHidden();
					}
				}
			}

			// Roots are never removed. A non-root folder with nothing visible below is purged and
			// detached, and its own hidden-entry pass is skipped because the purge has already
			// emptied it.
			if (!this.IsRoot() && !this.AnyPermissionsNodesVisibleRecursive)
			{
				this.BeginFullyPurgeTree();
				this.Parent?.RemoveChildFolder(this);
				return;
			}

			this.RemoveHiddenPermissions();
		}

		private void BeginFullyPurgeTree()
		{
			// Walks this folder and everything below it without recursion. Each node is
			// deregistered and gives back its active count if it was counted, and its entries are
			// removed from the statistics and the collection from the end. Child folder
			// collections are only walked, not emptied.
			Stack<FolderNode> stack = new Stack<FolderNode>(16);
			stack.Push(this);

			PermissionsNode child;
			int cnt;
			FolderNode who;
			ObservableDispatchedCollection<PermissionsNode> paClearedAuditEntries;
			ObservableDispatchedCollection<FolderNode> childColl;
			TreeStatistics statistics = PermissionsStore.GetInstance().GetStatistics();

			while (stack.TryPop(out who))
			{
				// Exchange returns the old value, so only the first visit to a node does any work.
				if (Interlocked.Exchange(ref who.isDetached, (byte)1) == 0)
				{
					if (who.HasSwitch(Switches.Registered))
					{
						who.SetSwitch(Switches.Registered, false);

						if (who.AnyPermissionsNodesVisibleRecursive)
						{
							statistics.AdjustActiveCount(false);
						}
					}

					paClearedAuditEntries = who.mPermissionsNodes;

					if (paClearedAuditEntries != null)
					{
						lock (paClearedAuditEntries)
						{
							cnt = paClearedAuditEntries.Count;

							while (--cnt >= 0)
							{
								child = paClearedAuditEntries[cnt];

								statistics.RemoveNode(child);
								paClearedAuditEntries.RemoveAt(cnt);
							}
						}
					}

					childColl = who.mChildFolderNodes;

					if (childColl != null)
					{
						lock (childColl)
						{
							foreach (FolderNode childFolder in childColl)
							{
								stack.Push(childFolder);
							}
						}
					}
				}
			}
		}

		public void RemoveChildFolder(FolderNode childFolder)
		{
			// Does nothing when no child collection exists.
			if (this.HasFolderNodes)
			{
				lock (this.ChildFolderNodes)
				{
					this.mChildFolderNodes.Remove(childFolder);
				}
			}
		}

		/// <summary>
		/// Builds a plain-text block: a dash line, the header, the path, owner and inheritance, and
		/// the modified time in the sortable "s" format. Then comes either a count header followed
		/// by each entry's BuildDescription, or the no-permissions line.
		/// </summary>
		public string BuildPermissionsSummary(bool extendedMode)
		{
			const string chars = "---------------------------------";
			StringBuilder result = new StringBuilder(chars);

			result.AppendLine();
			result.AppendLine(PermissionsReporter.Strings.NodeViewStrings.PermissionsSummaryHeader);
			result.AppendLine(chars);

			result.AppendLine($"{PermissionsReporter.Strings.CommonStrings.PathLabel}\t{this.FullPath}");
			result.AppendLine($"{PermissionsReporter.Strings.CommonStrings.OwnerLabel}\t{this.Owner}");
			result.AppendLine($"{PermissionsReporter.Strings.CommonStrings.InheritanceLabel}\t{this.InheritanceDescription}");
			result.AppendLine($"{PermissionsReporter.Strings.CommonStrings.ModifiedLabel}\t{this.Modified:s}");
			result.AppendLine(ResourceStringLoader.GetString(401128845));

			// A collection that exists but is empty takes the no-permissions branch.
			if (this.HasPermissionsNodes && this.PermissionsNodes.Count > 0)
			{
				result.AppendLine(string.Format(CultureInfo.CurrentCulture, PermissionsReporter.Strings.NodeViewStrings.PermissionsCountHeaderFormat, this.PermissionsNodes.Count));
				result.AppendLine(ResourceStringLoader.GetString(401128845));

				foreach (PermissionsNode node in this.PermissionsNodes)
				{
					result.Append(node.BuildDescription(extendedMode));
				}
			}
			else
			{
				result.AppendLine(PermissionsReporter.Strings.NodeViewStrings.PermissionsNoneHeader);
			}

			result.AppendLine(chars);
			return result.ToString();
		}

		/// <summary>
		/// Only sets each entry's visibility, and the statistics, through SetNodeVisible. The
		/// folder's cached recursive flag is not recomputed here; RefreshVisibility does that.
		/// </summary>
		public void ApplyFilterRules(FilterRuleGroup newFilterRule)
		{
			if (!this.HasPermissionsNodes)
			{
				return;
			}

			lock (this.PermissionsNodes)
			{
				for (int dd = 0; dd < this.PermissionsNodes.Count; dd++)
				{
					PermissionsNode item = this.PermissionsNodes[dd];
					bool isMatch = FilterEvaluator2.MatchesGroup(item, newFilterRule, null);
					SetNodeVisible(item, isMatch);
				}
			}
		}

		public IEnumerable<AccessEntry> EnumerateVisibleItems(bool visibleOnly, bool includeGroupMembers, bool recurse)
		{
			// Lazy: nothing is read until the caller starts enumerating.
			return EnumerateItems(this, visibleOnly, includeGroupMembers, recurse);
		}

		/// <summary>
		/// Eager counterpart of EnumerateVisibleItems that appends to the caller's list without
		/// clearing it. Children are pushed from last to first so they pop in stored order, which
		/// gives the same depth-first order as EnumerateItems. Example: children A and B are pushed
		/// as B then A, so A and its subtree are listed before B.
		/// </summary>
		public void CollectVisibleItems(List<AccessEntry> items, bool visibleOnly, bool includeGroupMembers, bool recurse)
		{
			Stack<FolderNode> nodes = new Stack<FolderNode>();
			nodes.Push(this);

			while (nodes.Count > 0)
			{
				FolderNode folder = nodes.Pop();
				ObservableDispatchedCollection<PermissionsNode> permissions = folder.mPermissionsNodes;

				if (permissions != null)
				{
					lock (permissions)
					{
						int cnt = permissions.Count;

						for (int i = 0; i < cnt; i++)
						{
							PermissionsNode node = permissions[i];

							if (!visibleOnly || node.IsNodeVisible)
							{
								items.Add(node);

								if (includeGroupMembers && node.HasGroupMembers)
								{
									items.AddRange(node.GroupMemberNodes);
								}
							}
						}
					}
				}

				if (recurse && folder.HasFolderNodes)
				{
					ObservableDispatchedCollection<FolderNode> childColl = folder.ChildFolderNodes;

					lock (childColl)
					{
						for (int i = childColl.Count - 1; i >= 0; i--)
						{
							nodes.Push(childColl[i]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each collection is copied to an array under its lock and enumerated after the lock is
		/// released, so no lock is held while the caller handles a yielded item. Group members
		/// follow their own entry directly. Recursion nests one iterator for each folder level.
		/// </summary>
		private static IEnumerable<AccessEntry> EnumerateItems(FolderNode folder, bool visibleOnly, bool includeGroupMembers, bool recurse)
		{
			ObservableDispatchedCollection<PermissionsNode> permissions = folder.mPermissionsNodes;

			if (permissions != null)
			{
				PermissionsNode[] nodeArr;

				lock (permissions)
				{
					nodeArr = permissions.ToArray();
				}

				foreach (PermissionsNode node in nodeArr)
				{
					if (visibleOnly && !node.IsNodeVisible)
					{
						continue;
					}

					yield return node;

					if (includeGroupMembers && node.HasGroupMembers)
					{
						foreach (GroupNode member in node.GroupMemberNodes)
						{
							yield return member;
						}
					}
				}
			}

			if (!recurse || !folder.HasFolderNodes)
			{
				yield break;
			}

			FolderNode[] childArr;
			ObservableDispatchedCollection<FolderNode> childColl = folder.ChildFolderNodes;

			lock (childColl)
			{
				childArr = childColl.ToArray();
			}

			foreach (FolderNode child in childArr)
			{
				foreach (AccessEntry nextItem in EnumerateItems(child, visibleOnly, includeGroupMembers, recurse))
				{
					yield return nextItem;
				}
			}
		}

		/// <summary>
		/// Walks every folder, whatever its visibility, but adds visible figures only for folders
		/// whose recursive flag is set. TotalCount includes the starting folder. With
		/// visiblePermissionsOnly false, a visible folder with 3 entries, one of them having 2
		/// group members, adds 3 to SidCount, 5 to VisibleGroupCount, and 3 to
		/// VisiblePermissionsCount, or 5 when includeGroups is set. With it true, only entries
		/// marked visible count.
		/// </summary>
		public static NodeSummary SummarizeTree(FolderNode node, bool visiblePermissionsOnly, bool includeGroups)
		{
			long totalCount = 0, visiblePermissionsCount = 0, visibleGroupCount = 0, inheritedCount = 0, explicitCount = 0, sidCount = 0;

			Stack<FolderNode> nodes = new Stack<FolderNode>(16);
			nodes.Push(node);

			while (nodes.TryPop(out FolderNode folder))
			{
				bool isVisibleNode = folder.AnyPermissionsNodesVisibleRecursive;

				if (isVisibleNode)
				{
					totalCount++;
				}

				ObservableDispatchedCollection<PermissionsNode> permissions = folder.mPermissionsNodes;

				if (permissions != null)
				{
					lock (permissions)
					{
						int currentCount = permissions.Count;
						inheritedCount += currentCount;
						explicitCount += currentCount;

						for (int i = 0; i < currentCount; i++)
						{
							PermissionsNode permNode = permissions[i];

							if (permNode.HasGroupMembers)
							{
								inheritedCount += permNode.GroupMemberCount;
							}
						}

						if (isVisibleNode)
						{
							if (!visiblePermissionsOnly)
							{
								visibleGroupCount += currentCount;
								visiblePermissionsCount += currentCount;
								sidCount += currentCount;

								for (int i = 0; i < currentCount; i++)
								{
									PermissionsNode permNode = permissions[i];

									if (permNode.HasGroupMembers)
									{
										int groupItemCounts = permNode.GroupMemberCount;
										visibleGroupCount += groupItemCounts;

										if (includeGroups)
										{
											visiblePermissionsCount += groupItemCounts;
										}
									}
								}
							}
							else
							{
								for (int i = 0; i < currentCount; i++)
								{
									PermissionsNode visibleNode = permissions[i];

									if (visibleNode.IsNodeVisible)
									{
										visibleGroupCount++;
										visiblePermissionsCount++;
										sidCount++;

										if (visibleNode.HasGroupMembers)
										{
											int groupItemCounts = visibleNode.GroupMemberCount;
											visibleGroupCount += groupItemCounts;

											if (includeGroups)
											{
												visiblePermissionsCount += groupItemCounts;
											}
										}
									}
								}
							}
						}
					}
				}

				ObservableDispatchedCollection<FolderNode> childColl = folder.mChildFolderNodes;

				if (childColl != null)
				{
					lock (childColl)
					{
						int childFolderCount = childColl.Count;
						for (int i = 0; i < childFolderCount; i++)
						{
							nodes.Push(childColl[i]);
						}
					}
				}
			}

			return new NodeSummary
			{
				TotalCount = totalCount,
				VisiblePermissionsCount = visiblePermissionsCount,
				VisibleGroupCount = visibleGroupCount,
				InheritedCount = inheritedCount,
				ExplicitCount = explicitCount,
				SidCount = sidCount,
			};
		}

		/// <summary>
		/// Returns 0 at once when only displayed matches count and the starting folder shows
		/// nothing. In that mode hidden subtrees are skipped and only entries marked visible count;
		/// otherwise every entry counts. Group members add their count when includeGroupMembers is
		/// set.
		/// </summary>
		public static long CountVisibleRecursive(FolderNode folder, bool countOnlyDisplayedMatches, bool includeGroupMembers, bool recurse)
		{
			if (countOnlyDisplayedMatches && !folder.AnyPermissionsNodesVisibleRecursive)
			{
				return 0;
			}

			long permCount = 0;

			Stack<FolderNode> stack = new Stack<FolderNode>(16);
			stack.Push(folder);
			while (stack.TryPop(out FolderNode node))
			{
				if (countOnlyDisplayedMatches)
				{
					if (!node.AnyPermissionsNodesVisibleRecursive)
					{
						continue;
					}
				}

				ObservableDispatchedCollection<PermissionsNode> coll = node.mPermissionsNodes;

				// A folder without an entry collection still passes its children on when recurse
				// is set.
				if (coll == null)
				{
					if (!recurse)
					{
						continue;
					}

					ObservableDispatchedCollection<FolderNode> childColl = node.mChildFolderNodes;

					if (childColl == null)
					{
						continue;
					}

					lock (childColl)
					{
						int childFolderCount = childColl.Count;
						for (int i = 0; i < childFolderCount; i++)
						{
							stack.Push(childColl[i]);
						}
					}

					continue;
				}

				lock (coll)
				{
					int currentCount = coll.Count;

					if (!countOnlyDisplayedMatches)
					{
						permCount += currentCount;

						if (includeGroupMembers)
						{
							for (int i = 0; i < currentCount; i++)
							{
								PermissionsNode permNode = coll[i];

								if (permNode.HasGroupMembers)
								{
									permCount += permNode.GroupMemberCount;
								}
							}
						}
					}
					else
					{
						for (int i = 0; i < currentCount; i++)
						{
							PermissionsNode permNode = coll[i];

							if (permNode.IsNodeVisible)
							{
								permCount++;

								if (includeGroupMembers && permNode.HasGroupMembers)
								{
									permCount += permNode.GroupMemberCount;
								}
							}
						}
					}
				}

				if (recurse)
				{
					ObservableDispatchedCollection<FolderNode> childColl = node.mChildFolderNodes;

					if (childColl != null)
					{
						lock (childColl)
						{
							int childFolderCount = childColl.Count;
							for (int i = 0; i < childFolderCount; i++)
							{
								stack.Push(childColl[i]);
							}
						}
					}
				}
			}

			return permCount;
		}

		/// <summary>
		/// When the InheritedOnly flag is set, the answer comes from EffectiveAccessCalculator and
		/// is false unless some bit of All is also set. Otherwise this folder's entries are
		/// compared with its parent's, using the fields whose flags are set. A folder without a
		/// parent, or no flags at all, gives false.
		/// </summary>
		public bool MatchesPermissionFilter(bool onlyShowNonInheritingSubFolders, FilterPermsMatchFields? filterPermsMatchingFields)
		{
			int parentPermCount, permCount, i;
			if (filterPermsMatchingFields.HasValue)
			{
				FilterPermsMatchFields matchFields = filterPermsMatchingFields.GetValueOrDefault();

				if ((matchFields & FilterPermsMatchFields.InheritedOnly) != 0)
				{
					return (matchFields & FilterPermsMatchFields.All) != 0 &&
							EffectiveAccessCalculator.EvaluateEffectivePermissions(this, onlyShowNonInheritingSubFolders, matchFields);
				}
			}

			if (this.Parent == null || !filterPermsMatchingFields.HasValue || filterPermsMatchingFields.Value == FilterPermsMatchFields.None)
			{
				return false;
			}

			ObservableDispatchedCollection<PermissionsNode> paClearedNode = this.Parent.mPermissionsNodes;
			ObservableDispatchedCollection<PermissionsNode> paClearedItem = this.mPermissionsNodes;

			parentPermCount = paClearedNode?.Count ?? 0;
			permCount = paClearedItem?.Count ?? 0;

			// In non-inheriting mode the pairing must be one-to-one, so the two entry counts must
			// agree first.
			if (onlyShowNonInheritingSubFolders && permCount != parentPermCount)
			{
				return false;
			}

			// Entries on only one side can never match.
			if ((permCount == 0 && parentPermCount > 0) ||
				(permCount > 0 && parentPermCount == 0))
			{
				return false;
			}

			if (permCount == 0 && parentPermCount == 0)
			{
				// When both sides are empty, the folder counts as matching only in non-inheriting
				// mode.
				return onlyShowNonInheritingSubFolders;
			}

			// Each flag adds one field to compare. FieldScope requires equal apply scopes, and
			// principals are compared with object.Equals.
			bool ignoreParentScope = (filterPermsMatchingFields.Value & FilterPermsMatchFields.FieldScope) == FilterPermsMatchFields.FieldScope;
			bool checkParentAllow = (filterPermsMatchingFields.Value & FilterPermsMatchFields.FieldAllow) == FilterPermsMatchFields.FieldAllow;
			bool checkParentRights = (filterPermsMatchingFields.Value & FilterPermsMatchFields.FieldRights) == FilterPermsMatchFields.FieldRights;
			bool checkParentInheritance = (filterPermsMatchingFields.Value & FilterPermsMatchFields.FieldInheritance) == FilterPermsMatchFields.FieldInheritance;
			bool checkParentSid = (filterPermsMatchingFields.Value & FilterPermsMatchFields.FieldSid) == FilterPermsMatchFields.FieldSid;

			// Marks parent entries already paired, so each parent entry pairs with at most one
			// child entry. Example: parent [A, B], child [A, A]. In non-inheriting mode the second
			// A cannot reuse parent A and fails against B, so matchCount is 1 of 2 and the result
			// is false. In the other mode both A entries match parent A and the result is true.
			bool[] matched = onlyShowNonInheritingSubFolders ? new bool[parentPermCount] : null;

			for (i = 0; i < permCount; i++)
			{
				PermissionsNode permNode = paClearedItem[i];

				bool isMatched = false;

				for (int j = 0; j < parentPermCount; j++)
				{
					if (onlyShowNonInheritingSubFolders && matched[j])
					{
						continue;
					}

					PermissionsNode containerNode = paClearedNode[j];

					if (ignoreParentScope && (permNode.GetApplyScope() != containerNode.GetApplyScope()))
					{
						continue;
					}

					if (checkParentAllow && (permNode.Allow != containerNode.Allow))
					{
						continue;
					}

					if (checkParentRights && (permNode.GetRights() != containerNode.GetRights()))
					{
						continue;
					}

					if (checkParentInheritance && (permNode.IsInherited != containerNode.IsInherited))
					{
						continue;
					}

					if (checkParentSid && (!object.Equals(permNode.GetPrincipal(), containerNode.GetPrincipal())))
					{
						continue;
					}

					isMatched = true;

					if (!onlyShowNonInheritingSubFolders)
					{
						break;
					}

					matched[j] = true;
					break;
				}

				// Outside non-inheriting mode, every child entry needs some parent entry, which
				// may be shared; one unmatched entry fails at once.
				if (!isMatched && !onlyShowNonInheritingSubFolders)
				{
					return false;
				}
			}

			if (onlyShowNonInheritingSubFolders)
			{
				int matchCount = 0;

				for (i = 0; i < parentPermCount; i++)
				{
					if (matched[i])
					{
						matchCount++;
					}
				}

				// Every parent entry must have been paired, and an unmatched child entry shows up
				// here as a missing pair.
				return (matchCount == parentPermCount);
			}

			return true;
		}

		/// <summary>
		/// Returns the first child whose name equals folderName under an ordinal, case-insensitive
		/// comparison, or null when there is none or no child collection.
		/// </summary>
		public FolderNode FindChildFolder(string folderName)
		{
			if (this.mChildFolderNodes != null)
			{
				lock (this.mChildFolderNodes)
				{
					FolderNode folder = this.mChildFolderNodes.FirstOrDefault(node => node.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase));
					if (folder != null)
					{
						return folder;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Only a root resolves paths. The path must begin with the root's name, ignoring case, and
		/// the remainder must start at a separator unless the root name already ends with one, so a
		/// root named Data does not accept Database. Empty segments from doubled or trailing
		/// separators are dropped. A path equal to the root returns the root, and any missing
		/// segment returns null.
		/// </summary>
		public FolderNode FindByPath(string percentDecodedFileSystemPath)
		{
			if (!this.IsRoot())
			{
				return null;
			}

			if (string.IsNullOrEmpty(percentDecodedFileSystemPath))
			{
				return null;
			}

			if (!percentDecodedFileSystemPath.StartsWith(this.Name, StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}

			percentDecodedFileSystemPath = percentDecodedFileSystemPath.Substring(this.Name.Length);

			if (percentDecodedFileSystemPath.Length > 0)
			{
				if (percentDecodedFileSystemPath[0] != PathConstants.DirectorySeparatorChar &&
					!this.Name.EndsWith(PathConstants.DirectorySeparatorChar))
				{
					return null;
				}
			}

			string[] folderNames = percentDecodedFileSystemPath.Split(PathConstants.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);

			if (folderNames.Length == 0)
			{
				return this;
			}

			FolderNode foundFolder = this;

			foreach (string folderName in folderNames)
			{
				var tempFolder = foundFolder.FindChildFolder(folderName);
				if (tempFolder == null)
				{
					return null;
				}

				foundFolder = tempFolder;
			}

			return foundFolder;
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			// Takes the event args from PropertyChangedArgsCache, and does nothing when no handler
			// is attached.
			this.PropertyChanged?.Invoke(this, PropertyChangedArgsCache.GetPropertyChangedArgs(propertyName));
		}

		private void RefreshAfterChildAdded()
		{
			// Clears the flag before notifying, so a child added during the notification can
			// schedule another refresh.
			Interlocked.Exchange(ref this.refreshPending, (byte)0);
			this.NotifyStateChanged(false);
		}

		#endregion Methods

		#region Nested types

		/// <summary>
		/// Result of CollectNodeCounts.
		/// </summary>
		public readonly record struct NodeCounts
		{
			public long ItemCount { get; init; }

			public long FolderCount { get; init; }

			public long GetItemCount() => this.ItemCount;

			public long GetFolderCount() => this.FolderCount;
		}

		/// <summary>
		/// Mutable, so PermissionsStore can fill a summary field by field from its statistics.
		/// </summary>
		public record struct NodeSummary
		{
			public long TotalCount { get; set; }

			public long VisiblePermissionsCount { get; set; }

			public long VisibleGroupCount { get; set; }

			public long InheritedCount { get; set; }

			public long ExplicitCount { get; set; }

			public long SidCount { get; set; }

			public readonly long GetTotalCount() => this.TotalCount;

			public void SetTotalCount(long value) => this.TotalCount = value;

			public readonly long GetVisiblePermissionsCount() => this.VisiblePermissionsCount;

			public readonly long GetVisibleGroupCount() => this.VisibleGroupCount;

			public void SetVisibleGroupCount(long value) => this.VisibleGroupCount = value;

			public readonly long GetInheritedCount() => this.InheritedCount;

			public void SetInheritedCount(long value) => this.InheritedCount = value;

			public readonly long GetExplicitCount() => this.ExplicitCount;

			public void SetExplicitCount(long value) => this.ExplicitCount = value;

			public readonly long GetSidCount() => this.SidCount;

			public void SetSidCount(long value) => this.SidCount = value;

			/// <summary>
			/// Adds field by field, so separate summaries can be combined into one.
			/// </summary>
			public static NodeSummary operator +(NodeSummary left, NodeSummary right)
			{
				return new NodeSummary
				{
					TotalCount = left.TotalCount + right.TotalCount,
					VisiblePermissionsCount = left.VisiblePermissionsCount + right.VisiblePermissionsCount,
					VisibleGroupCount = left.VisibleGroupCount + right.VisibleGroupCount,
					InheritedCount = left.InheritedCount + right.InheritedCount,
					ExplicitCount = left.ExplicitCount + right.ExplicitCount,
					SidCount = left.SidCount + right.SidCount,
				};
			}
		}

		/// <summary>
		/// Byte-backed. Each member's display text comes from the EnumStrings resource key named in
		/// its attribute.
		/// </summary>
		public enum NodeState : byte
		{
			[LocalizedDescription("NodeStateComplete", typeof(PermissionsReporter.Strings.EnumStrings))]
			Complete = 0,

			[LocalizedDescription("NodeStateScanning", typeof(PermissionsReporter.Strings.EnumStrings))]
			Scanning = 1,

			[LocalizedDescription("NodeStateError", typeof(PermissionsReporter.Strings.EnumStrings))]
			Error = 2,

			[LocalizedDescription("NodeStateCanceled", typeof(PermissionsReporter.Strings.EnumStrings))]
			Canceled = 3,

			[LocalizedDescription("NodeStateExcluded", typeof(PermissionsReporter.Strings.EnumStrings))]
			Excluded = 4,
		}

		#endregion Nested types
	}
}
