/*
 * Represents one folder in a permissions tree that a WPF view binds to. Each node holds its
 * permission entries and child folders in two collections and can filter, prune, search and report
 * on them. A cached AnyPermissionsNodesVisibleRecursive flag decides whether the node is shown.
 * HasVisibleDescendants reads only this node's entries and its children's flags, so refreshes must
 * run bottom-up. Setters raise PropertyChanged only when a value actually changes. List edits run
 * under a lock on the collection being changed, but several readers iterate without one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PermissionsReporter.Model;
using PermissionsReporter.Utility;

namespace FolderTree;

public sealed class FolderNode : TreeNodeBase, IComparable<FolderNode>, INotifyPropertyChanged
{
	public enum NodeState : byte
	{
		Complete,
		Scanning,
		Error,
		Canceled,
		Excluded
	}

	/// <summary>
	/// Backing value for State. It starts as Complete, the enum's first member, until a scan sets
	/// it.
	/// </summary>
	private NodeState state;

	/// <summary>
	/// Backing delegate for the PropertyChanged event. The custom add and remove accessors below
	/// swap it atomically.
	/// </summary>
	private PropertyChangedEventHandler propertyChanged;

	private readonly AsyncObservableCollection<PermissionNode> permissionsNodes = new AsyncObservableCollection<PermissionNode>();

	private readonly AsyncObservableCollection<FolderNode> childFolderNodes = new AsyncObservableCollection<FolderNode>();

	/// <summary>
	/// Each node has its own comparer instance. CompareTo uses it for Name first, then for
	/// FullPath.
	/// </summary>
	private readonly PermissionsReporter.Core.NativeMethods.StrCmpLogicalDescendingComparer nameComparer = new PermissionsReporter.Core.NativeMethods.StrCmpLogicalDescendingComparer();

	public AsyncObservableCollection<PermissionNode> PermissionsNodes => permissionsNodes;

	public AsyncObservableCollection<FolderNode> ChildFolderNodes => childFolderNodes;

	public bool HasFolderNodes => FolderNodesCount > 0;

	public bool HasPermissionsNodes => PermissionsNodeCount > 0;

	public int PermissionsNodeCount => PermissionsNodes.Count;

	public int FolderNodesCount => ChildFolderNodes.Count;

	public int ImmediateSubfolderCount => FolderNodesCount;

	/// <summary>
	/// Counts visible folders at every depth below this node, not just the direct children.
	/// </summary>
	public int FullSubfolderCount => CountSubfolders(non_inheriting_only: false);

	public int FullNonInheritingSubFolderCount => CountSubfolders(non_inheriting_only: true);

	/// <summary>
	/// Counts only direct children, skipping null entries. It uses each child's cached recursive
	/// flag rather than its own permission visibility, so the result can differ from
	/// CountSubfolders(true) at depth one.
	/// </summary>
	public int NonInheritingSubFolderCount => ChildFolderNodes.Count((FolderNode e) => e != null && !e.IsInherited && e.AnyPermissionsNodesVisibleRecursive);

	public Visibility ProgressVisibility
	{
		get
		{
			if (State != NodeState.Scanning)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	public string Owner
	{
		get
		{
			return diw;
		}
		set
		{
			if (diw != value)
			{
				// The incoming value is compared against the stored one before interning, so
				// assigning an equal string neither stores it again nor raises a notification.
				diw = PermissionsReporter.Core.Utility.StringCache.Instance.Intern<string>(value);
				OnPropertyChanged(StringTable.dtc(-737994166));
			}
		}
	}

	public bool AnyPermissionsNodesVisible => PermissionsNodes.Any((PermissionNode e) => e.IsNodeVisible);

	public bool IsNodeVisible => AnyPermissionsNodesVisible;

	public bool AnyPermissionsNodesVisibleRecursive
	{
		get
		{
			return dji(Switches.AnyPermissionsNodesVisibleRecursive);
		}
		set
		{
			djj(Switches.AnyPermissionsNodesVisibleRecursive, value);
		}
	}

	public bool IsInherited
	{
		get
		{
			return dji(Switches.Inherited);
		}
		set
		{
			if (dji(Switches.Inherited) != value)
			{
				djj(Switches.Inherited, value);
				// One change to the inherited switch raises three notifications, so every bound
				// value that depends on IsInherited is read again.
				OnPropertyChanged(StringTable.dtc(-737994129));
				OnPropertyChanged(StringTable.dtc(-737996795));
				OnPropertyChanged(StringTable.dtc(-737996760));
			}
		}
	}

	/// <summary>
	/// Despite its name, this returns the full permission collection without any visibility
	/// filtering.
	/// </summary>
	public IList<PermissionNode> VisibilePermissionsNodes => PermissionsNodes;

	/// <summary>
	/// Builds a new list snapshot on each read. Later changes to ChildFolderNodes are not reflected
	/// in a list that was already returned.
	/// </summary>
	public List<FolderNode> VisibleFolderNodes => ChildFolderNodes.Where((FolderNode e) => e.NodeVisibility == Visibility.Visible).ToList();

	public bool IsHiddenByFilter
	{
		get
		{
			// Only a Complete node can be hidden by the filter. Scanning, Error, Canceled and
			// Excluded nodes always report false.
			if (State == NodeState.Complete)
			{
				return !AnyPermissionsNodesVisible;
			}
			return false;
		}
	}

	public Visibility NodeVisibility
	{
		get
		{
			// When djc() returns true, or while a scan runs, the node is shown even if none of its
			// permission entries pass the filter.
			if (djc() || State == NodeState.Scanning)
			{
				return Visibility.Visible;
			}
			if (AnyPermissionsNodesVisibleRecursive)
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}
	}

	public ImageSource ShellIconMedium
	{
		get
		{
			try
			{
				using System.Drawing.Bitmap bitmap = PermissionsReporter.Core.Shell.ShellEx.GetBitmapFromFolderPath(FullPath, PermissionsReporter.Core.Shell.ShellEx.IconSizeEnum.Medium);
				// GetHbitmap creates a GDI bitmap handle that WPF does not own. The finally block
				// releases it with DeleteObject even if the conversion throws, so no handles leak.
				IntPtr hBitmap = bitmap.GetHbitmap();
				BitmapSource bitmapSource;
				try
				{
					bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				}
				finally
				{
					DeleteObject(hBitmap);
				}
				// A frozen BitmapSource is read-only and can be used from threads other than the
				// one that created it.
				if (bitmapSource.CanFreeze)
				{
					bitmapSource.Freeze();
				}
				return bitmapSource;
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				return IconProvider.drq(FullPath, false, true);
			}
		}
	}

	public string InheritanceDescription
	{
		get
		{
			if (!IsInherited)
			{
				return StringTable.dtc(-737993145);
			}
			return StringTable.dtc(-737943113);
		}
	}

	public string InheritanceYesNo
	{
		get
		{
			if (!IsInherited)
			{
				return StringTable.dtc(-737996232);
			}
			return StringTable.dtc(-737996237);
		}
	}

	public string FolderVectorSmall
	{
		get
		{
			bool isDark = ThemeHost.Theme.IsDark;
			// Picks one of ten table strings from three inputs: the state, Expanded and whether
			// the theme is dark. For example, an expanded Error node in a light theme takes the
			// second Error entry.
			switch (State)
			{
			case NodeState.Scanning:
				return Expanded switch
				{
					true => isDark ? StringTable.dtc(-737996751) : StringTable.dtc(-737996585), 
					false => isDark ? StringTable.dtc(-737996551) : StringTable.dtc(-737996647), 
				};
			case NodeState.Error:
				return Expanded switch
				{
					true => isDark ? StringTable.dtc(-737996611) : StringTable.dtc(-737996478), 
					false => isDark ? StringTable.dtc(-737996441) : StringTable.dtc(-737996538), 
				};
			case NodeState.Canceled:
				return Expanded switch
				{
					true => isDark ? StringTable.dtc(-737996507) : StringTable.dtc(-737996341), 
					false => isDark ? StringTable.dtc(-737996307) : StringTable.dtc(-737996403), 
				};
			case NodeState.Excluded:
				return Expanded switch
				{
					true => isDark ? StringTable.dtc(-737996399) : StringTable.dtc(-737996367), 
					false => isDark ? StringTable.dtc(-737997227) : StringTable.dtc(-737997193), 
				};
			case NodeState.Complete:
				return Expanded switch
				{
					true => isDark ? StringTable.dtc(-737997291) : StringTable.dtc(-737997249), 
					false => isDark ? StringTable.dtc(-737939859) : StringTable.dtc(-737939899), 
				};
			default:
				// Reached only for a NodeState value outside the five declared members, such as a
				// value cast from a byte.
				throw new ArgumentOutOfRangeException();
			}
		}
	}

	public NodeState State
	{
		get
		{
			return state;
		}
		set
		{
			if (state != value)
			{
				state = value;
				// Any move out of Scanning recomputes the cached recursive flag from the current
				// children. A node left as Scanning keeps its old flag until it finishes.
				if (state != NodeState.Scanning)
				{
					AnyPermissionsNodesVisibleRecursive = HasVisibleDescendants();
					if (Selected)
					{
						// Passing false here refreshes the selection-dependent notifications
						// without the extra one that a true value adds.
						UpdateSelectionState(syncSelectedNodes: false);
					}
				}
				// Five notifications follow every state change, because the progress bar, icon and
				// visibility properties all read State.
				OnPropertyChanged(StringTable.dtc(-737994119));
				OnPropertyChanged(StringTable.dtc(-737997115));
				OnPropertyChanged(StringTable.dtc(-737997075));
				OnPropertyChanged(StringTable.dtc(-737997068));
				OnPropertyChanged(StringTable.dtc(-737997155));
			}
		}
	}

	public bool Selected
	{
		get
		{
			return dji(Switches.Selected);
		}
		set
		{
			if (dji(Switches.Selected) != value)
			{
				djj(Switches.Selected, value);
				OnPropertyChanged(StringTable.dtc(-737997144));
			}
		}
	}

	public bool Expanded
	{
		get
		{
			return dji(Switches.Expanded);
		}
		set
		{
			if (dji(Switches.Expanded) != value)
			{
				djj(Switches.Expanded, value);
				OnPropertyChanged(StringTable.dtc(-737997127));
				// This second notification is also raised by the State setter and by
				// RaiseNodeChanged, because the icon depends on both Expanded and State.
				OnPropertyChanged(StringTable.dtc(-737997115));
			}
		}
	}

	/// <summary>
	/// Each read builds a new CompositeCollection. Permission entries come before subfolders, so a
	/// bound tree lists them first under each folder.
	/// </summary>
	public IList CompositeChildren => new CompositeCollection
	{
		new CollectionContainer
		{
			Collection = PermissionsNodes
		},
		new CollectionContainer
		{
			Collection = ChildFolderNodes
		}
	};

	public FolderNode(FolderNode parent)
	{
		// gan keeps the parent passed in, which may be null. Remove, PruneHiddenNodes and
		// MatchesPermissionsOf all read it.
		gan = parent;
		// A new node starts out visible so that it appears before any visibility has been computed
		// for it.
		AnyPermissionsNodesVisibleRecursive = true;
	}

	public FolderNode(string path, DateTime modified, FolderNode parent)
		: this(parent)
	{
		// When djc() returns true, the node is named with the whole processed path. Otherwise it
		// takes only the last path segment as its name.
		Name = (djc() ? PermissionsReporter.Core.FileSystem.PathCommon.GetUnWhackedPath(path) : PermissionsReporter.Core.FileSystem.PathCommon.GetFileName(path));
		Modified = modified;
	}

	public int CompareTo(FolderNode other)
	{
		// Names are compared first. Only when the names tie is FullPath used, so two same-named
		// folders in different places still get a defined order.
		int num = nameComparer.Compare(Name, other?.Name);
		if (num == 0)
		{
			return nameComparer.Compare(FullPath, other?.FullPath);
		}
		return num;
	}

	public event PropertyChangedEventHandler PropertyChanged
	{
		add
		{
			PropertyChangedEventHandler fields;
			PropertyChangedEventHandler propertyChangedEventHandler;
			// Compare-and-swap loop: if another thread changed the delegate between the read and
			// the swap, the combine is retried, so no concurrent subscription is lost.
			do
			{
				fields = propertyChanged;
				propertyChangedEventHandler = (PropertyChangedEventHandler)Delegate.Combine(fields, value);
			}
			while (Interlocked.CompareExchange(ref propertyChanged, propertyChangedEventHandler, fields) != fields);
		}
		remove
		{
			PropertyChangedEventHandler fields;
			PropertyChangedEventHandler propertyChangedEventHandler;
			do
			{
				fields = propertyChanged;
				propertyChangedEventHandler = (PropertyChangedEventHandler)Delegate.Remove(fields, value);
			}
			while (Interlocked.CompareExchange(ref propertyChanged, propertyChangedEventHandler, fields) != fields);
		}
	}

	public void RaiseNodeChanged()
	{
		OnPropertyChanged(StringTable.dtc(-737997115));
	}

	public int CountSubfolders(bool non_inheriting_only)
	{
		int num = 0;
		int count = ChildFolderNodes.Count;
		for (int i = 0; i < count; i++)
		{
			FolderNode child = ChildFolderNodes[i];
			// A child counts when it has a visible permission entry and, in non-inheriting mode,
			// is not inherited. Its subtree is walked whether or not it counted. For example, a
			// hidden child with two visible grandchildren adds 2.
			if (child.IsNodeVisible && (!non_inheriting_only || !child.IsInherited))
			{
				num++;
			}
			if (child.HasFolderNodes)
			{
				num += child.CountSubfolders(non_inheriting_only);
			}
		}
		return num;
	}

	public bool HasVisibleDescendants()
	{
		// The node's own entries are checked first. If any is visible, the child loop is skipped.
		lock (PermissionsNodes)
		{
			if (AnyPermissionsNodesVisible)
			{
				return true;
			}
		}
		lock (ChildFolderNodes)
		{
			// This loop reads each child's cached flag and does not recurse. For a correct result,
			// children must have been refreshed before their parent.
			for (int i = 0; i < ChildFolderNodes.Count; i++)
			{
				if (ChildFolderNodes[i].AnyPermissionsNodesVisibleRecursive)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool HasScanningChildren()
	{
		lock (ChildFolderNodes)
		{
			return ChildFolderNodes.Any((FolderNode e) => e.State == NodeState.Scanning);
		}
	}

	public void RefreshRecursiveVisibility()
	{
		// The flag is recomputed from the cached flags of the children. To refresh a whole tree,
		// call this on the deepest nodes first.
		AnyPermissionsNodesVisibleRecursive = HasVisibleDescendants();
		OnPropertyChanged(StringTable.dtc(-737997068));
		OnPropertyChanged(StringTable.dtc(-737997155));
		if (Selected)
		{
			UpdateSelectionState(syncSelectedNodes: true);
		}
	}

	public void Remove()
	{
		if (!djc() && gan != null)
		{
			// The parent is selected before this node is detached, so selection does not stay on a
			// node that leaves the tree.
			gan.Selected = true;
			lock (gan.ChildFolderNodes)
			{
				gan.ChildFolderNodes.Remove(this);
			}
			gan.UpdateSelectionState(syncSelectedNodes: true);
		}
		else
		{
			// When djc() returns true or there is no parent, the node is removed from the
			// collection returned by AppContext.dpa() instead.
			AppContext.dpa().FolderNodes.Remove(this);
			UpdateSelectionState(syncSelectedNodes: true);
		}
	}

	public void UpdateSelectionState(bool syncSelectedNodes)
	{
		// The six subfolder-related notifications are raised only when children exist. The
		// notification below is raised in every case.
		if (HasFolderNodes)
		{
			OnPropertyChanged(StringTable.dtc(-737996978));
			OnPropertyChanged(StringTable.dtc(-737996975));
			OnPropertyChanged(StringTable.dtc(-737996936));
			OnPropertyChanged(StringTable.dtc(-737997034));
			OnPropertyChanged(StringTable.dtc(-737996993));
			OnPropertyChanged(StringTable.dtc(-737996835));
		}
		OnPropertyChanged(StringTable.dtc(-737996801));
		if (syncSelectedNodes)
		{
			OnPropertyChanged(StringTable.dtc(-737996921));
		}
	}

	/// <summary>
	/// Nodes at or below maxDepth are collapsed; the subtrees of those at maxDepth are not visited,
	/// so deeper nodes keep their current Expanded value beneath a collapsed parent.
	/// </summary>
	public void ExpandToDepth(int maxDepth)
	{
		int maxDepth2 = maxDepth;
		// With maxDepth 2, nodes at depth 0 and 1 are expanded and a node at depth 2 is collapsed.
		// Its children at depth 3 are never visited.
		Expanded = Depth < maxDepth2;
		if (!HasFolderNodes)
		{
			return;
		}
		foreach (FolderNode item in ChildFolderNodes.Where((FolderNode child) => child.Depth <= maxDepth2))
		{
			item.ExpandToDepth(maxDepth2);
		}
	}

	public void AddPermissionsNodes(List<PermissionNode> addedNodes)
	{
		lock (PermissionsNodes)
		{
			// The whole batch is added under a single lock on the collection.
			PermissionsNodes.fyq(addedNodes, false);
		}
	}

	public void RemoveChildFolderNode(FolderNode child)
	{
		lock (ChildFolderNodes)
		{
			ChildFolderNodes.fyr(child, null);
		}
		if (Selected)
		{
			UpdateSelectionState(syncSelectedNodes: false);
		}
	}

	public void RemoveHiddenPermissions()
	{
		lock (PermissionsNodes)
		{
			// Walking from the end means that removing an entry does not shift the indexes still
			// to be visited.
			for (int num = PermissionsNodeCount - 1; num >= 0; num--)
			{
				PermissionNode node = PermissionsNodes[num];
				if (!node.IsNodeVisible)
				{
					PermissionsNodes.Remove(node);
				}
			}
		}
	}

	public void PruneHiddenNodes()
	{
		if (HasFolderNodes)
		{
			lock (ChildFolderNodes)
			{
				// Children are pruned from the end because a child may remove itself from this
				// list through RemoveChildReference during the loop. The lock is re-entrant on the
				// same thread.
				for (int num = FolderNodesCount - 1; num >= 0; num--)
				{
					ChildFolderNodes[num].PruneHiddenNodes();
				}
			}
		}
		// This uses the cached flag and does not recompute it, so pruning reflects the last
		// RefreshRecursiveVisibility or State change. A node for which djc() returns true is never
		// detached.
		if (!djc() && !AnyPermissionsNodesVisibleRecursive)
		{
			gan?.RemoveChildReference(this);
		}
		else
		{
			RemoveHiddenPermissions();
		}
	}

	public void RemoveChildReference(FolderNode fnode)
	{
		lock (ChildFolderNodes)
		{
			ChildFolderNodes.Remove(fnode);
		}
	}

	public string ToReportText(bool showHidden)
	{
		StringBuilder stringBuilder = new StringBuilder();
		StringBuilder stringBuilder2 = stringBuilder;
		StringBuilder stringBuilder3 = stringBuilder2;
		StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(26, 1, stringBuilder2);
		handler.AppendLiteral(StringTable.dtc(-737996892));
		handler.AppendFormatted(FullPath);
		handler.AppendLiteral(StringTable.dtc(-737940284));
		stringBuilder3.AppendLine(ref handler);
		// Every permission entry is written. The showHidden argument is only passed on to each
		// BuildDescription call.
		foreach (PermissionNode permissionsNode in PermissionsNodes)
		{
			stringBuilder.Append(permissionsNode.BuildDescription(showHidden));
		}
		return stringBuilder.ToString();
	}

	public void ApplyFilter(FilterRuleGroup activeRuleGroup)
	{
		lock (PermissionsNodes)
		{
			for (int i = 0; i < PermissionsNodes.Count; i++)
			{
				PermissionNode node = PermissionsNodes[i];
				// This sets only the per-entry visibility. Neither the cached recursive flag nor
				// any notification is updated here; RefreshRecursiveVisibility does that.
				node.IsNodeVisible = FilterEngine.ta(node, activeRuleGroup);
			}
		}
	}

	public bool MatchesPermissionsOf(bool subset, FilterPermsMatchFields comparisonFields)
	{
		// A node with no parent has nothing to compare against, so it never matches.
		if (gan == null)
		{
			return false;
		}
		// With subset false, each entry here needs at least one matching parent entry, and one
		// parent entry may match several of them. With subset true, the lists must also be the
		// same size and are paired one-to-one.
		if (!subset)
		{
			for (int i = 0; i < PermissionsNodes.Count; i++)
			{
				PermissionNode node = PermissionsNodes[i];
				bool flag = false;
				for (int j = 0; j < gan.PermissionsNodes.Count; j++)
				{
					PermissionNode parentNode = gan.PermissionsNodes[j];
					if ((comparisonFields & FilterPermsMatchFields.FieldScope) == FilterPermsMatchFields.FieldScope && node.fwk() != parentNode.fwk())
					{
						continue;
					}
					if ((comparisonFields & FilterPermsMatchFields.FieldAllow) == FilterPermsMatchFields.FieldAllow)
					{
						bool? allow = node.Allow;
						bool? allow2 = parentNode.Allow;
						// Nullable equality: two nulls match, and null never matches false even
						// though both give false from GetValueOrDefault.
						if (!(allow.GetValueOrDefault() == allow2.GetValueOrDefault() && allow.HasValue == allow2.HasValue))
						{
							continue;
						}
					}
					if ((comparisonFields & FilterPermsMatchFields.FieldRights) == FilterPermsMatchFields.FieldRights && node.fwm() != parentNode.fwm())
					{
						continue;
					}
					if ((comparisonFields & FilterPermsMatchFields.FieldInheritance) == FilterPermsMatchFields.FieldInheritance && node.IsInherited != parentNode.IsInherited)
					{
						continue;
					}
					// The SID field is compared only when at least one side has a value. Two nulls
					// count as a match, but exactly one null does not.
					if ((comparisonFields & FilterPermsMatchFields.FieldSid) == FilterPermsMatchFields.FieldSid && (node.fwq() != null || parentNode.fwq() != null))
					{
						if (node.fwq() == null || parentNode.fwq() == null)
						{
							continue;
						}
						if (!node.fwq().Equals(parentNode.fwq()))
						{
							continue;
						}
					}
					flag = true;
					break;
				}
				if (!flag)
				{
					return false;
				}
			}
			return true;
		}
		if (PermissionsNodes.Count != gan.PermissionsNodes.Count)
		{
			return false;
		}
		// Candidates are copied so that each matched parent entry can be removed and not reused.
		// For example, two identical entries here require two identical entries in the parent.
		List<PermissionNode> candidates = gan.PermissionsNodes.ToList();
		for (int k = 0; k < PermissionsNodes.Count; k++)
		{
			PermissionNode node = PermissionsNodes[k];
			PermissionNode match = null;
			for (int l = 0; l < candidates.Count; l++)
			{
				PermissionNode candidate = candidates[l];
				if ((comparisonFields & FilterPermsMatchFields.FieldScope) == FilterPermsMatchFields.FieldScope && node.fwk() != candidate.fwk())
				{
					continue;
				}
				if ((comparisonFields & FilterPermsMatchFields.FieldAllow) == FilterPermsMatchFields.FieldAllow)
				{
					bool? allow3 = node.Allow;
					bool? allow4 = candidate.Allow;
					if (!(allow3.GetValueOrDefault() == allow4.GetValueOrDefault() && allow3.HasValue == allow4.HasValue))
					{
						continue;
					}
				}
				if ((comparisonFields & FilterPermsMatchFields.FieldRights) == FilterPermsMatchFields.FieldRights && node.fwm() != candidate.fwm())
				{
					continue;
				}
				if ((comparisonFields & FilterPermsMatchFields.FieldInheritance) == FilterPermsMatchFields.FieldInheritance && node.IsInherited != candidate.IsInherited)
				{
					continue;
				}
				if ((comparisonFields & FilterPermsMatchFields.FieldSid) == FilterPermsMatchFields.FieldSid && (node.fwq() != null || candidate.fwq() != null))
				{
					if (node.fwq() == null || candidate.fwq() == null)
					{
						continue;
					}
					if (!node.fwq().Equals(candidate.fwq()))
					{
						continue;
					}
				}
				match = candidate;
				break;
			}
			if (match == null)
			{
				return false;
			}
			candidates.Remove(match);
		}
		return true;
	}

	public FolderNode FindChildByName(string folderName)
	{
		if (HasFolderNodes)
		{
			lock (ChildFolderNodes)
			{
				// The comparison is ordinal and case-insensitive, and the first matching child is
				// returned.
				FolderNode child = ChildFolderNodes.FirstOrDefault((FolderNode e) => e.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase));
				if (child != null)
				{
					return child;
				}
			}
		}
		return null;
	}

	public FolderNode FindByPath(string path)
	{
		// Path search runs only from a node for which djc() returns true. Any other node returns
		// null at once.
		if (!djc())
		{
			return null;
		}
		if (string.IsNullOrEmpty(path))
		{
			return null;
		}
		if (!path.StartsWith(Name, StringComparison.OrdinalIgnoreCase))
		{
			return null;
		}
		// The matching prefix is cut off and the rest is split on the separator with empty parts
		// dropped. For a path made of Name followed by segments A and B, this walks child A and
		// then A's child B.
		path = path.Substring(Name.Length);
		string[] array = path.Split(PermissionsReporter.Core.FileSystem.PathConstants.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
		if (array.Length != 0)
		{
			FolderNode current = this;
			string[] array2 = array;
			foreach (string folderName in array2)
			{
				FolderNode next = current.FindChildByName(folderName);
				if (next == null)
				{
					// A missing segment makes the whole lookup return null, not the deepest folder
					// that was found.
					current = null;
					break;
				}
				current = next;
			}
			return current;
		}
		// A path that consists of Name alone resolves to this node.
		return this;
	}

	[DllImport("gdi32.dll")]
	private static extern bool DeleteObject(IntPtr hObject);

	protected void OnPropertyChanged(string propertyName)
	{
		// The field is read once by the null-conditional call, so a concurrent unsubscribe cannot
		// leave a null delegate between the check and the invoke.
		propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
