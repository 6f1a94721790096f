/*
 * Represents one scanned folder in a permissions tree. It holds the folder's permission entries
 * and child folders in two observable collections, and exposes the counts, visibility, icon key
 * and inheritance text that the tree view binds to. Visibility flows upward: ApplyFilter sets each
 * entry's visibility, then RefreshPermissionsVisibility or a State change recomputes a cached
 * recursive flag from this node's entries and its children's cached flags, so children must be
 * refreshed before their parents. Changes reach the UI through PropertyChanged, including a
 * "RebuildAll" notification when structure changes, and most mutations lock the collection they
 * touch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PermissionsReporter.Core;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Shell;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Utility;

// ReSharper disable CheckNamespace

namespace Permissions.Views;

public sealed class FolderNode : FileItem, IComparable<FolderNode?>, INotifyPropertyChanged
{
	/// <summary>
	/// Backing field for State; as the first enum member, Complete is its value until State is set.
	/// </summary>
	private NodeState state;

	private readonly AsyncObservableCollection<PermissionsTreeNode> permissionsNodes =
		new AsyncObservableCollection<PermissionsTreeNode>();

	private readonly AsyncObservableCollection<FolderNode> folderNodes =
		new AsyncObservableCollection<FolderNode>();

	/// <summary>
	/// Used only by CompareTo, which compares on Name first and then on FullPath.
	/// </summary>
	private readonly NativeMethods.StrCmpLogicalDescendingComparer logicalComparer = new NativeMethods.StrCmpLogicalDescendingComparer();

	/// <summary>
	/// Frees the GDI bitmap handle that ShellIconMedium creates with GetHbitmap.
	/// </summary>
	[DllImport("gdi32.dll")]
	private static extern bool DeleteObject(IntPtr hObject);

	public enum NodeState : byte
	{
		Complete,
		Scanning,
		Error,
		Canceled,
		Excluded
	}

	public AsyncObservableCollection<PermissionsTreeNode> PermissionsNodes => permissionsNodes;

	public AsyncObservableCollection<FolderNode> ChildFolderNodes => folderNodes;

	/// <summary>
	/// Starts with the recursive flag set, so a new node counts as visible until its first
	/// recomputation.
	/// </summary>
	public FolderNode(FolderNode? parentNode)
	{
		ParentNode = parentNode;
		AnyPermissionsNodesVisibleRecursive = true;
	}

	/// <summary>
	/// The chained constructor sets ParentNode first, which IsRoot needs when the name is chosen
	/// below.
	/// </summary>
	public FolderNode(string path, DateTime modified, FolderNode? parentNode)
		: this(parentNode)
	{
		// A root keeps its whole path, passed through GetUnWhackedPath, while other nodes keep
		// only the last segment. FindDescendantFolder relies on a root's Name being a prefix of
		// the paths it looks up.
		Name = IsRoot() ? PathCommon.GetUnWhackedPath(path) : PathCommon.GetFileName(path);
		Modified = modified;
	}

	public bool HasScanningChildren()
	{
		lock (ChildFolderNodes)
		{
			// Locks the same collection object that the add, remove and search methods lock.
			return ChildFolderNodes.Any((FolderNode e) => e.State == NodeState.Scanning);
		}
	}

	public bool HasFolderNodes => FolderNodesCount > 0;

	public bool HasPermissionsNodes => PermissionsNodeCount > 0;

	public int PermissionsNodeCount => PermissionsNodes.Count;

	public int FolderNodesCount => ChildFolderNodes.Count;

	public int ImmediateSubfolderCount => FolderNodesCount;

	public int FullSubfolderCount => CountVisibleSubfolders(false);

	public int FullNonInheritingSubFolderCount => CountVisibleSubfolders(true);

	/// <summary>
	/// Counts only immediate children. It tests the cached recursive flag, not IsNodeVisible as
	/// CountVisibleSubfolders does.
	/// </summary>
	public int NonInheritingSubFolderCount => ChildFolderNodes.Count((FolderNode e) => e is
																								{
																									IsInherited: false,
																									AnyPermissionsNodesVisibleRecursive: true,
																								});

	public bool IsNodeScanning => State == NodeState.Scanning;

	public Visibility ProgressVisibility => IsNodeScanning ? Visibility.Visible : Visibility.Collapsed;

	public string Owner
	{
		get => owner;
		set
		{
			if (owner == value)
			{
				return;
			}

			// The equality check runs before interning, so assigning an equal value raises no
			// notification.
			owner = StringCache.GetInstance("Folder", 10240).Intern(value);
			OnPropertyChanged("Owner");
		}
	}

	/// <summary>
	/// Looks only at this folder's own entries, not at its descendants.
	/// </summary>
	public bool AnyPermissionsNodesVisible => PermissionsNodes.Any((e) => e.IsNodeVisible);

	public bool IsNodeVisible => AnyPermissionsNodesVisible;

	public bool AnyPermissionsNodesVisibleRecursive
	{
		get => GetSwitch(Switches.AnyPermissionsNodesVisibleRecursive);
		set => SetSwitch(Switches.AnyPermissionsNodesVisibleRecursive, value);
	}

	public bool IsInherited
	{
		get => GetSwitch(Switches.Inherited);
		set
		{
			if (GetSwitch(Switches.Inherited) == value)
			{
				return;
			}

			// The two text properties are derived from this flag, so they are notified along with
			// it.
			SetSwitch(Switches.Inherited, value);
			OnPropertyChanged("IsInherited");
			OnPropertyChanged("InheritanceYesNo");
			OnPropertyChanged("InheritanceDescription");
		}
	}

	/// <summary>
	/// Builds a new list on every read, giving the caller a snapshot of the child collection.
	/// </summary>
	public List<FolderNode> VisibleFolderNodes => ChildFolderNodes.Where(e => e.NodeVisibility == Visibility.Visible).ToList();

	/// <summary>
	/// A completed node is hidden by the filter when none of its permissions are visible.
	/// </summary>
	public bool IsHiddenByFilter => State == NodeState.Complete && !AnyPermissionsNodesVisible;

	/// <summary>
	/// Gets whether this node we want to display. Root and scanning nodes always display, other nodes only
	/// display if they have something to show. We don't hide nodes that have any child nodes that have permissions to show, allowing
	/// context for showing those nodes.
	/// </summary>
	public Visibility NodeVisibility => IsRoot() || State == NodeState.Scanning || AnyPermissionsNodesVisibleRecursive ? Visibility.Visible : Visibility.Collapsed;

	public ImageSource ShellIconMedium
	{
		get
		{
			try
			{
				// The using disposes the bitmap, and the inner finally deletes the HBITMAP even
				// when the conversion throws.
				using var bitmapFromFolderPath = ShellEx.GetBitmapFromFolderPath(FullPath, ShellEx.IconSizeEnum.ExtraLarge);
				var hBitmap = bitmapFromFolderPath.GetHbitmap();
				BitmapSource bitmapSource;
				try
				{
					bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
					                                                     IntPtr.Zero, Int32Rect.Empty,
					                                                     BitmapSizeOptions.FromEmptyOptions());
				}
				finally
				{
					DeleteObject(hBitmap);
				}

				// A frozen bitmap can be read from threads other than the one that created it.
				if (bitmapSource.CanFreeze)
				{
					bitmapSource.Freeze();
				}

				return bitmapSource;
			}
			catch (Exception ex) when (ex is not OutOfMemoryException)
			{
				// As a backup, try to get an icon
				return IconFallback.GetIcon(FullPath, false, true);
			}
		}
	}

	public string InheritanceDescription => IsInherited ? "Child objects inherit permissions from the parent" : "Only the permissions listed apply to the object";

	public string InheritanceYesNo => IsInherited ? "Yes" : "No";

	public string FolderVectorSmall
	{
		get
		{
			var isDarkTheme = PaletteManager.Current.IsDark;
			// Each state, expansion and theme combination maps to one resource key; for example,
			// Error, collapsed and dark gives "FolderErrorIconWhiteSmall". Any other state value
			// throws.
			return State switch
				   {
					   NodeState.Scanning => Expanded switch
											 {
												 true => isDarkTheme ? "FolderSyncIconWhiteUnifiedSmall" : "FolderSyncIconBlackUnifiedSmall",
												 false => isDarkTheme ? "FolderSyncIconWhiteSmall" : "FolderSyncIconBlackSmall",
											 },
					   NodeState.Error => Expanded switch
										  {
											  true => isDarkTheme ? "FolderErrorWhiteUnifiedSmall" : "FolderErrorBlackUnifiedSmall",
											  false => isDarkTheme ? "FolderErrorIconWhiteSmall" : "FolderErrorIconBlackSmall",
										  },
					   NodeState.Canceled => Expanded switch
											 {
												 true => isDarkTheme ? "FolderDeniedIconWhiteUnifiedSmall" : "FolderDeniedIconBlackUnifiedSmall",
												 false => isDarkTheme ? "FolderDeniedIconWhiteSmall" : "FolderDeniedIconBlackSmall",
											 },
					   NodeState.Excluded => Expanded switch
											 {
												 true => isDarkTheme ? "FolderExcludedIconWhiteUnifiedSmall" : "FolderExcludedIconBlackUnifiedSmall",
												 false => isDarkTheme ? "FolderExcludedIconWhiteSmall" : "FolderExcludedIconBlackSmall",
											 },
					   NodeState.Complete => Expanded switch
											 {
												 true => isDarkTheme ? "FolderIconWhiteUnifiedSmall" : "FolderIconBlackUnifiedSmall",
												 false => isDarkTheme ? "FolderIconWhiteSmall" : "FolderIconBlackSmall",
											 },
					   _ => throw new ArgumentOutOfRangeException()
				   };
		}
	}
	public NodeState State
	{
		get => state;
		set
		{
			if (state == value)
			{
				return;
			}

			state = value;

			// Once scanning ends, NodeVisibility no longer forces the node to show, so the
			// recursive flag is recomputed from this node's entries and its children's cached
			// flags.
			if (state != NodeState.Scanning)
			{
				AnyPermissionsNodesVisibleRecursive = HasVisibleDescendantPermissions();
				if (Selected)
				{
					// Passing false refreshes the count bindings without raising RebuildAll.
					UpdateSelectionState(false);
				}
			}


			OnPropertyChanged("State");
			OnPropertyChanged("FolderVectorSmall");
			OnPropertyChanged("HasPermissionsNodes");
			OnPropertyChanged("ProgressVisibility");
			OnPropertyChanged("IsNodeScanning");
		}
	}

	public bool Selected
	{
		get => GetSwitch(Switches.Selected);
		set
		{
			if (GetSwitch(Switches.Selected) == value)
			{
				return;
			}

			SetSwitch(Switches.Selected, value);
			OnPropertyChanged("Selected");
		}
	}

	/// <summary>
	///     Expanded is used for drawing the tree node.  UI only.
	/// </summary>
	public bool Expanded
	{
		get => GetSwitch(Switches.Expanded);
		set
		{
			if (GetSwitch(Switches.Expanded) == value)
			{
				return;
			}

			SetSwitch(Switches.Expanded, value);
			OnPropertyChanged("Expanded");
			OnPropertyChanged("FolderVectorSmall");
		}
	}

	/// <summary>
	///     CompositeChildren combines the permissions and sub-folder collections into one list for the tree view.  UI only.
	/// </summary>
	public IList CompositeChildren => new CompositeCollection() {new CollectionContainer() {Collection = PermissionsNodes}, new CollectionContainer() {Collection = ChildFolderNodes}};

	public int CompareTo(FolderNode? obj)
	{
		// A null other node compares against a null name. Equal names fall back to FullPath, so
		// same-named folders in different places still get a definite order.
		var result = logicalComparer.Compare(Name, obj?.Name);
		return result == 0 ? logicalComparer.Compare(FullPath, obj?.FullPath) : result;
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	public void RaiseDisplayChanged()
	{
		OnPropertyChanged("FolderVectorSmall");
	}

	/// <summary>
	/// Walks every descendant and descends into each child that has children, whether or not that
	/// child is visible. Example: a visible inherited child holding one visible non-inheriting
	/// grandchild gives 2 for false and 1 for true.
	/// </summary>
	public int CountVisibleSubfolders(bool countNonInheriting)
	{
		var total = 0;
		for (var i = 0; i < ChildFolderNodes.Count; i++)
		{
			var subFolder = ChildFolderNodes[i];
			if (subFolder.IsNodeVisible)
			{
				if (!countNonInheriting || (countNonInheriting && !subFolder.IsInherited))
				{
					total++;
				}
			}

			if (subFolder.HasFolderNodes)
			{
				total += subFolder.CountVisibleSubfolders(countNonInheriting);
			}
		}

		return total;
	}

	/// <summary>
	/// Checks this node's entries first and then only the children's cached flags, without
	/// recursing. A visible grandchild therefore counts only after its parent's flag has been
	/// recomputed.
	/// </summary>
	public bool HasVisibleDescendantPermissions()
	{
		lock (PermissionsNodes)
		{
			if (this.AnyPermissionsNodesVisible)
			{
				return true;
			}
		}

		lock (ChildFolderNodes)
		{
			for (var i = 0; i < ChildFolderNodes.Count; i++)
			{
				if (ChildFolderNodes[i].AnyPermissionsNodesVisibleRecursive)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Called when the underlying stats of this node change.
	/// </summary>
	public void RefreshPermissionsVisibility()
	{
		// Recomputes the flag from the current child flags; callers refresh deeper nodes first.
		AnyPermissionsNodesVisibleRecursive = HasVisibleDescendantPermissions();

		OnPropertyChanged("ProgressVisibility");
		OnPropertyChanged("IsNodeScanning");

		if (Selected)
		{
			// Passing true also raises "RebuildAll" so the selected view is rebuilt.
			UpdateSelectionState(true);
		}
	}

	/// <summary>
	/// Removes this node from its parent's folder node list, and then rebuilds the UI.
	/// </summary>
	public void RemoveFromParent()
	{
		// Root nodes are removed from the top-level folder list instead.
		if (!IsRoot() && ParentNode != null)
		{
			// Selects the parent before this node leaves it, and the rebuild below is then raised
			// on the parent.
			ParentNode.Selected = true;
			lock (ParentNode.ChildFolderNodes)
			{
				ParentNode.ChildFolderNodes.Remove(this);
			}
			ParentNode.UpdateSelectionState(true);
		}
		else
		{
			// Root nodes, and nodes without a parent, are taken out of the top-level list, which
			// is not locked here.
			DataRoot.GetInstance().FolderNodes.Remove(this);
			UpdateSelectionState(true);
		}
	}

	/// <summary>
	/// Count notifications go out only while children remain, so removing the last child raises
	/// just HasPermissionsNodes and, when parent is true, RebuildAll.
	/// </summary>
	public void UpdateSelectionState(bool parent)
	{
		if (HasFolderNodes)
		{
			OnPropertyChanged("HasFolderNodes");
			OnPropertyChanged("ImmediateSubfolderCount");
			OnPropertyChanged("FullSubfolderCount");
			OnPropertyChanged("NonInheritingSubFolderCount");
			OnPropertyChanged("FullNonInheritingSubFolderCount");
			OnPropertyChanged("FolderNodesCount");
		}

		OnPropertyChanged("HasPermissionsNodes");

		if (parent)
		{
			OnPropertyChanged("RebuildAll");
		}
	}

	/// <summary>
	/// Expand folder up to <paramref name="maxDepth"/>.
	/// </summary>
	public void ExpandToDepth(int maxDepth)
	{
		// A node is expanded only when its depth is below maxDepth. Children at maxDepth are
		// visited and collapsed; deeper ones keep their Expanded value beneath a collapsed parent.
		Expanded = Depth < maxDepth;

		// Leaves end the recursion here.
		if (!HasFolderNodes)
		{
			return;
		}

		// Only children at or above maxDepth are visited.
		foreach (var child in ChildFolderNodes.Where(e => e.Depth <= maxDepth))
		{
			child.ExpandToDepth(maxDepth);
		}
	}

	public void AddPermissionsNodes(List<PermissionsTreeNode> permissions)
	{
		lock (PermissionsNodes)
		{
			PermissionsNodes.AddRange2(permissions, false);
		}
	}

	public void RemoveChildFolder(FolderNode folder)
	{
		lock (ChildFolderNodes)
		{
			ChildFolderNodes.InsertSorted(folder, null);
		}

		if (Selected)
		{
			UpdateSelectionState(false);
		}
	}

	public void RemoveHiddenPermissionsNodes()
	{
		lock (PermissionsNodes)
		{
			// Iterates backwards so each removal cannot shift entries that are still to be
			// visited.
			for (var i = PermissionsNodeCount - 1; i >= 0; i--)
			{
				var permissionsNode = PermissionsNodes[i];
				if (!permissionsNode.IsNodeVisible)
				{
					PermissionsNodes.Remove(permissionsNode);
				}
			}
		}
	}

	/// <summary>
	/// Prunes bottom-up: children go first, and each may remove itself from this collection while
	/// the lock is held. The backward loop keeps those removals from skipping siblings.
	/// </summary>
	public void PruneHiddenNodes()
	{
		if (HasFolderNodes)
		{
			lock (ChildFolderNodes)
			{
				for (var i = FolderNodesCount - 1; i >= 0; i--)
				{
					ChildFolderNodes[i].PruneHiddenNodes();
				}
			}
		}

		// A non-root node with nothing visible beneath it detaches itself. A root is never
		// removed, and a kept node only loses its hidden entries.
		if (!IsRoot() && !AnyPermissionsNodesVisibleRecursive)
		{
			ParentNode?.RemoveChildFolderNode(this);
		}
		else
		{
			RemoveHiddenPermissionsNodes();
		}
	}

	public void RemoveChildFolderNode(FolderNode child)
	{
		lock (ChildFolderNodes)
		{
			ChildFolderNodes.Remove(child);
		}
	}

	public string ToReportText(bool inDescendingOrder)
	{
		var sb = new System.Text.StringBuilder();

		// The report is a quoted path line followed by each entry's own description text.
		sb.AppendLine($"\"{FullPath}\":");

		foreach (var permissionsNode in PermissionsNodes)
		{
			sb.Append(permissionsNode.BuildDescription(inDescendingOrder));
		}

		return sb.ToString();
	}

	/// <summary>
	/// Called when a search or filter rule results in a recursive update to all nodes with visible permissions.
	/// </summary>
	/// <param name="filterRuleGroup"></param>
	public void ApplyFilter(FilterRuleGroup filterRuleGroup)
	{
		// Only entry visibility changes here; the recursive folder flags still have to be
		// refreshed afterwards, bottom-up.
		lock (PermissionsNodes)
		{
			for (var index = 0; index < PermissionsNodes.Count; index++)
			{
				var permissionsNode = PermissionsNodes[index];
				permissionsNode.IsNodeVisible = PermissionFilters.IsMatch(permissionsNode, filterRuleGroup);
			}
		}
	}

	/// <summary>
	/// Checks whether this node's permissions match those of its parent node on the given fields.
	/// </summary>
	/// <param name="limitScopeRecursive"></param>
	/// <param name="fieldsToMatch"></param>
	public bool HasMatchingPermissions(bool limitScopeRecursive, FilterPermsMatchFields fieldsToMatch)
	{
		// A root has no parent to compare with, so the result is false.
		if (ParentNode is null)
		{
			return false;
		}

		// A copy of the parent's entries, so that matches can be consumed without changing the
		// parent.
		var temp = ParentNode.PermissionsNodes.ToList();

		foreach (var permissionsNode in PermissionsNodes)
		{
			// Compares only the fields whose flags are set in fieldsToMatch; with no flags set,
			// any parent entry matches.
			var finalMatchOp = (PermissionsTreeNode op) =>
			{
				if ((fieldsToMatch & FilterPermsMatchFields.FieldScope) == FilterPermsMatchFields.FieldScope && permissionsNode.GetScope() != op.GetScope())
				{
					return false;
				}

				if ((fieldsToMatch & FilterPermsMatchFields.FieldAllow) == FilterPermsMatchFields.FieldAllow && permissionsNode.Allow != op.Allow)
				{
					return false;
				}

				if ((fieldsToMatch & FilterPermsMatchFields.FieldRights) == FilterPermsMatchFields.FieldRights && permissionsNode.GetRights() != op.GetRights())
				{
					return false;
				}

				if ((fieldsToMatch & FilterPermsMatchFields.FieldInheritance) == FilterPermsMatchFields.FieldInheritance &&
					permissionsNode.IsInherited != op.IsInherited)
				{
					return false;
				}

				return (fieldsToMatch & FilterPermsMatchFields.FieldSid) != FilterPermsMatchFields.FieldSid ||
					   Equals(permissionsNode.GetSid(), op.GetSid());
			};

			// When limitScopeRecursive is false, every entry here needs some match and parent
			// entries may be reused. When it is true, unmatched entries are skipped, each match
			// consumes one parent entry, and the result is true only if every parent entry was
			// consumed. Example: parent {A, B} and child {A} gives true and false respectively.
			var first = temp.FirstOrDefault(finalMatchOp);

			if (first is null && !limitScopeRecursive)
			{
				return false;
			}

			if (first is not null && limitScopeRecursive)
			{
				temp.Remove(first);
			}
		}

		if (limitScopeRecursive)
		{
			return temp.Count == 0;
		}

		return true;
	}

	public FolderNode? FindChildFolder(string name)
	{
		if (!HasFolderNodes)
		{
			return null;
		}

		lock (ChildFolderNodes)
		{
			// Names are compared case-insensitively, and the first match wins.
			var folder = ChildFolderNodes.FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

			if (folder is not null)
			{
				return folder;
			}
		}

		return null;
	}

	public FolderNode? FindDescendantFolder(string folderPath)
	{
		// Lookups start only from a root, whose Name holds the full path.
		if (!IsRoot())
		{
			return null;
		}

		if (string.IsNullOrEmpty(folderPath))
		{
			return null;
		}

		if (!folderPath.StartsWith(Name, StringComparison.OrdinalIgnoreCase))
		{
			return null;
		}

		// Example: a root named C:\Data with the path C:\Data\Reports\Q1 leaves \Reports\Q1, which
		// splits into Reports and Q1. A path equal to the root's name splits into nothing and
		// returns null.
		folderPath = folderPath[Name.Length..];

		var split = folderPath.Split(PathConstants.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);

		if (split.Length == 0)
		{
			return null;
		}

		FolderNode? currNode = this;

		foreach (var currName in split)
		{
			var next = currNode.FindChildFolder(currName);

			if (next is null)
			{
				// A missing segment anywhere makes the whole lookup null rather than returning the
				// deepest match.
				currNode = null;
				break;
			}

			currNode = next;
		}

		return currNode;
	}

	protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
