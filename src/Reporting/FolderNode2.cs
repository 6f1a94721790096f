/*
 * Models one folder in a permissions report tree. Each node keeps its own permission entries and
 * its child folder nodes in two AsyncObservableCollection instances, and it locks on each
 * collection while mutating or scanning it. The State, Selected, Expanded and Inherited values and
 * the cached recursive-visibility flag raise property-change notifications that bound views react
 * to. Visibility is worked out from the bottom up: ApplyFilter marks each entry, HasAnyVisibleNode
 * combines that result with each child's cached flag, and the State setter or RefreshVisibility
 * stores the outcome. PruneHiddenNodes then walks the tree depth-first, dropping hidden entries
 * and detaching folders whose flag is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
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
namespace Reporting;

public sealed class FolderNode2 : TreeNodeBase, IComparable<FolderNode2>, INotifyPropertyChanged
{
    /// <summary>
    /// Scan status of a folder: Scanning keeps the node visible and shows progress, and switching
    /// to any other value recomputes the recursive visibility flag.
    /// </summary>
    public enum NodeState : byte
	{
		Complete, Scanning, Error, Canceled, Excluded
	}

	/// <summary>
	/// Backing field for State; as a default enum value it starts as Complete, the member at zero.
	/// </summary>
	private NodeState fud;

    /// <summary>
    /// This folder's own permission entries; the collection itself is the lock object for every
    /// locked read or write of the entries in this class.
    /// </summary>
    private readonly AsyncObservableCollection<PermissionNode> fue = new AsyncObservableCollection<PermissionNode>();

    /// <summary>
    /// Direct child folders; the collection itself is the lock object for locked access to the
    /// children.
    /// </summary>
    private readonly AsyncObservableCollection<FolderNode2> fuf = new AsyncObservableCollection<FolderNode2>();

    /// <summary>
    /// Comparer used by CompareTo, first on Name and then on FullPath.
    /// </summary>
    private readonly NativeMethods.StrCmpLogicalDescendingComparer fug = new NativeMethods.StrCmpLogicalDescendingComparer();

    /// <summary>
    /// Delegate behind PropertyChanged, swapped without locks by the event accessors below.
    /// </summary>
    private PropertyChangedEventHandler fuh;

    public AsyncObservableCollection<PermissionNode> PermissionsNodes
    {
        get
        {
            return fue;
        }
    }

    public AsyncObservableCollection<FolderNode2> ChildFolderNodes
    {
        get
        {
            return fuf;
        }
    }

    public bool HasFolderNodes
    {
        get
        {
            return FolderNodesCount > 0;
        }
    }

    public bool HasPermissionsNodes
    {
        get
        {
            return PermissionsNodeCount > 0;
        }
    }

    public int PermissionsNodeCount
    {
        get
        {
            return PermissionsNodes.Count;
        }
    }

    public int FolderNodesCount
    {
        get
        {
            return ChildFolderNodes.Count;
        }
    }

    /// <summary>
    /// Counts every direct child whether it is visible or not, unlike the Full counts, which go
    /// through CountSubfolders.
    /// </summary>
    public int ImmediateSubfolderCount
    {
        get
        {
            return FolderNodesCount;
        }
    }

    public int FullSubfolderCount
    {
        get
        {
            return CountSubfolders(false);
        }
    }

    public int FullNonInheritingSubFolderCount
    {
        get
        {
            return CountSubfolders(true);
        }
    }

    /// <summary>
    /// Direct children only; a child is counted when it is non-null, not inherited and its cached
    /// recursive flag is true.
    /// </summary>
    public int NonInheritingSubFolderCount
    {
        get
        {
            return ChildFolderNodes.Count((FolderNode2 e) => e != null && !e.IsInherited && e.AnyPermissionsNodesVisibleRecursive);
        }
    }

    public bool IsNodeScanning
    {
        get
        {
            return State == NodeState.Scanning;
        }
    }

    public Visibility ProgressVisibility
    {
        get
        {
            if (!IsNodeScanning)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
    }

    /// <summary>
    /// A new value is passed through StringCache's Intern before it is stored, and a notification
    /// is raised only when the value differs from the current one.
    /// </summary>
    public string Owner
    {
        get
        {
            return bsu;
        }
        set
        {
            if (bsu != value)
            {
                bsu = StringCache.GetInstance(LocalizedStrings.eco(622630449), 10240).Intern(value);
                OnPropertyChanged(LocalizedStrings.eco(622632662));
            }
        }
    }

    public bool AnyPermissionsNodesVisible
    {
        get
        {
            return PermissionsNodes.Any((PermissionNode e) => e.IsNodeVisible);
        }
    }

    /// <summary>
    /// Looks only at this folder's own entries, not at descendants.
    /// </summary>
    public bool IsNodeVisible
    {
        get
        {
            return AnyPermissionsNodesVisible;
        }
    }

    /// <summary>
    /// A cached flag held in the switches, not recomputed on read. It is set to true by the
    /// constructor and refreshed by the State setter and RefreshVisibility. The setter raises no
    /// notification.
    /// </summary>
    public bool AnyPermissionsNodesVisibleRecursive
    {
        get
        {
            return btg(Switches.AnyPermissionsNodesVisibleRecursive);
        }
        set
        {
            bth(Switches.AnyPermissionsNodesVisibleRecursive, value);
        }
    }

    /// <summary>
    /// A change raises three notifications so that properties depending on inheritance, such as the
    /// two description strings, rebind.
    /// </summary>
    public bool IsInherited
    {
        get
        {
            return btg(Switches.Inherited);
        }
        set
        {
            if (btg(Switches.Inherited) != value)
            {
                bth(Switches.Inherited, value);
                OnPropertyChanged(LocalizedStrings.eco(622632653));
                OnPropertyChanged(LocalizedStrings.eco(622628954));
                OnPropertyChanged(LocalizedStrings.eco(622628983));
            }
        }
    }

    /// <summary>
    /// Builds a new list on each read from the children's NodeVisibility, without taking the
    /// children lock.
    /// </summary>
    public List<FolderNode2> VisibleFolderNodes
    {
        get
        {
            return ChildFolderNodes.Where((FolderNode2 e) => e.NodeVisibility == Visibility.Visible).ToList();
        }
    }

    /// <summary>
    /// True only after the scan completes; a scanning or failed folder is never reported as hidden
    /// by the filter.
    /// </summary>
    public bool IsHiddenByFilter
    {
        get
        {
            return State == NodeState.Complete && !AnyPermissionsNodesVisible;
        }
    }

    /// <summary>
    /// Stays visible when bta() is true, while scanning, or while the recursive flag is true. For
    /// example, a Complete node with the flag false and bta() false is Collapsed.
    /// </summary>
    public Visibility NodeVisibility
    {
        get
        {
            if (!bta() && State != NodeState.Scanning && !AnyPermissionsNodesVisibleRecursive)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
    }

    /// <summary>
    /// Converts the shell bitmap for FullPath into a WPF BitmapSource. Any exception other than
    /// OutOfMemoryException falls back to IconProvider.bro.
    /// </summary>
    public ImageSource ShellIconMedium
    {
        get
        {
            try
            {
                using (Bitmap bitmap = ShellEx.GetBitmapFromFolderPath(FullPath, ShellEx.IconSizeEnum.MediumIconSize))
                {
                    // GetHbitmap creates a GDI handle owned by the caller, so it must be released
                    // with DeleteObject even if the conversion throws.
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
                    // Freezing makes the image usable from threads other than the one that created
                    // it.
                    if (bitmapSource.CanFreeze)
                    {
                        bitmapSource.Freeze();
                    }
                    return bitmapSource;
                }
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException))
            {
                return IconProvider.bro(FullPath, false, true);
            }
        }
    }

    public string InheritanceDescription
    {
        get
        {
            if (!IsInherited)
            {
                return LocalizedStrings.eco(622617301);
            }
            return LocalizedStrings.eco(622617381);
        }
    }

    public string InheritanceYesNo
    {
        get
        {
            if (!IsInherited)
            {
                return LocalizedStrings.eco(622630492);
            }
            return LocalizedStrings.eco(622630469);
        }
    }

    /// <summary>
    /// Chooses a resource key from State and Expanded, with a light or dark variant of each, so ten
    /// combinations map to twenty strings.
    /// </summary>
    public string FolderVectorSmall
    {
        get
        {
            bool isDark = ThemeSettings.Instance.IsDark;
            string result;
            switch (State)
            {
            case NodeState.Scanning:
                if (Expanded)
                {
                    result = ((!isDark) ? LocalizedStrings.eco(622628872) : LocalizedStrings.eco(622628974));
                    break;
                }
                if (!Expanded)
                {
                    result = ((!isDark) ? LocalizedStrings.eco(622629830) : LocalizedStrings.eco(622628902));
                    break;
                }
                throw new ArgumentOutOfRangeException();
            case NodeState.Error:
                if (Expanded)
                {
                    result = ((!isDark) ? LocalizedStrings.eco(622629789) : LocalizedStrings.eco(622629858));
                    break;
                }
                if (!Expanded)
                {
                    result = ((!isDark) ? LocalizedStrings.eco(622629721) : LocalizedStrings.eco(622629816));
                    break;
                }
                throw new ArgumentOutOfRangeException();
            case NodeState.Canceled:
                if (Expanded)
                {
                    result = ((!isDark) ? LocalizedStrings.eco(622629652) : LocalizedStrings.eco(622629754));
                    break;
                }
                if (!Expanded)
                {
                    result = ((!isDark) ? LocalizedStrings.eco(622629586) : LocalizedStrings.eco(622629682));
                    break;
                }
                throw new ArgumentOutOfRangeException();
            case NodeState.Excluded:
                if (Expanded)
                {
                    result = ((!isDark) ? LocalizedStrings.eco(622629614) : LocalizedStrings.eco(622629582));
                    break;
                }
                if (!Expanded)
                {
                    result = ((!isDark) ? LocalizedStrings.eco(622629544) : LocalizedStrings.eco(622629514));
                    break;
                }
                throw new ArgumentOutOfRangeException();
            case NodeState.Complete:
                if (Expanded)
                {
                    result = ((!isDark) ? LocalizedStrings.eco(622629472) : LocalizedStrings.eco(622629450));
                    break;
                }
                if (!Expanded)
                {
                    result = ((!isDark) ? LocalizedStrings.eco(622620108) : LocalizedStrings.eco(622629402));
                    break;
                }
                throw new ArgumentOutOfRangeException();
            default:
                throw new ArgumentOutOfRangeException();
            }
            return result;
        }
    }

    /// <summary>
    /// Every change raises five notifications. Leaving for any non-Scanning state also recomputes
    /// the cached recursive flag from this node's entries and its children's flags, and when the
    /// node is selected it refreshes the child aggregates without re-enumerating.
    /// </summary>
    public NodeState State
    {
        get
        {
            return fud;
        }
        set
        {
            if (fud != value)
            {
                fud = value;
                if (fud != NodeState.Scanning)
                {
                    AnyPermissionsNodesVisibleRecursive = HasAnyVisibleNode();
                    if (Selected)
                    {
                        NotifyChildrenChanged(false);
                    }
                }
                OnPropertyChanged(LocalizedStrings.eco(622632675));
                OnPropertyChanged(LocalizedStrings.eco(622629430));
                OnPropertyChanged(LocalizedStrings.eco(622629422));
                OnPropertyChanged(LocalizedStrings.eco(622628295));
                OnPropertyChanged(LocalizedStrings.eco(622628350));
            }
        }
    }

    public bool Selected
    {
        get
        {
            return btg(Switches.Selected);
        }
        set
        {
            if (btg(Switches.Selected) != value)
            {
                bth(Switches.Selected, value);
                OnPropertyChanged(LocalizedStrings.eco(622628243));
            }
        }
    }

    public bool Expanded
    {
        get
        {
            return btg(Switches.Expanded);
        }
        set
        {
            if (btg(Switches.Expanded) != value)
            {
                bth(Switches.Expanded, value);
                // The second name is the same one raised by RaiseVisualsChanged and the State
                // setter, so expand-dependent visuals rebind.
                OnPropertyChanged(LocalizedStrings.eco(622628226));
                OnPropertyChanged(LocalizedStrings.eco(622629430));
            }
        }
    }

    /// <summary>
    /// Builds a new CompositeCollection on each read, with permission entries before child folders.
    /// The containers reference the live collections, so later additions appear through them.
    /// </summary>
    public IList CompositeChildren
    {
        get
        {
            return new CompositeCollection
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
        }
    }

    /// <summary>
    /// Compare-and-swap loop: if another thread replaced fuh between the read and the exchange, the
    /// combine is retried against the newer delegate.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler propertyChangedEventHandler = fuh;
            PropertyChangedEventHandler propertyChangedEventHandler2;
            do
            {
                propertyChangedEventHandler2 = propertyChangedEventHandler;
                PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
                propertyChangedEventHandler = Interlocked.CompareExchange(ref fuh, value2, propertyChangedEventHandler2);
            }
            while (propertyChangedEventHandler != propertyChangedEventHandler2);
        }
        remove
        {
            PropertyChangedEventHandler propertyChangedEventHandler = fuh;
            PropertyChangedEventHandler propertyChangedEventHandler2;
            do
            {
                propertyChangedEventHandler2 = propertyChangedEventHandler;
                PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
                propertyChangedEventHandler = Interlocked.CompareExchange(ref fuh, value2, propertyChangedEventHandler2);
            }
            while (propertyChangedEventHandler != propertyChangedEventHandler2);
        }
    }

    /// <summary>
    /// gbt holds the parent, which may be null. The recursive flag starts true so that a new node
    /// is visible before any filter has run.
    /// </summary>
    public FolderNode2(FolderNode2 parent)
	{
		gbt = parent;
		AnyPermissionsNodesVisibleRecursive = true;
	}

	/// <summary>
	/// The this(parent) call runs first, so gbt is set before bta() is evaluated. When bta() is
	/// true the whole path goes through GetUnWhackedPath; otherwise only the last segment is kept.
	/// </summary>
	public FolderNode2(string path, DateTime lastWriteTime, FolderNode2 parent)
		: this(parent)
	{
		Name = (bta() ? PathCommon.GetUnWhackedPath(path) : PathCommon.GetFileName(path));
		Modified = lastWriteTime;
	}

	/// <summary>
	/// Ties on Name are broken by FullPath. A null other passes null values to the comparer.
	/// </summary>
	public int CompareTo(FolderNode2 other)
	{
		int num = fug.Compare(Name, other?.Name);
		if (num == 0)
		{
			return fug.Compare(FullPath, other?.FullPath);
		}
		return num;
	}

	public void RaiseVisualsChanged()
	{
		OnPropertyChanged(LocalizedStrings.eco(622629430));
	}

	/// <summary>
	/// Recurses into every child that has children, even one that is itself not visible. For
	/// example, a hidden child with two visible children adds 2 to the count.
	/// </summary>
	public int CountSubfolders(bool excludeInherited)
	{
		int num = 0;
		for (int i = 0; i < ChildFolderNodes.Count; i++)
		{
			FolderNode2 child = ChildFolderNodes[i];
			if (child.IsNodeVisible && (!excludeInherited || !child.IsInherited))
			{
				num++;
			}
			if (child.HasFolderNodes)
			{
				num += child.CountSubfolders(excludeInherited);
			}
		}
		return num;
	}

	/// <summary>
	/// Checks this folder's entries first, then the children's cached flags without recursing. The
	/// result is only right when the children's flags are already current, so updates must run from
	/// leaves upward. Each lock is held on its own, never both at once.
	/// </summary>
	public bool HasAnyVisibleNode()
	{
		lock (PermissionsNodes)
		{
			if (AnyPermissionsNodesVisible)
			{
				return true;
			}
		}
		lock (ChildFolderNodes)
		{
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

	/// <summary>
	/// Looks at direct children only; a scanning grandchild does not count.
	/// </summary>
	public bool HasScanningChild()
	{
		lock (ChildFolderNodes)
		{
			return ChildFolderNodes.Any((FolderNode2 c) => c.State == NodeState.Scanning);
		}
	}

	/// <summary>
	/// Unlike the State setter, this always recomputes and notifies, and a selected node
	/// re-enumerates its children.
	/// </summary>
	public void RefreshVisibility()
	{
		AnyPermissionsNodesVisibleRecursive = HasAnyVisibleNode();
		OnPropertyChanged(LocalizedStrings.eco(622628295));
		OnPropertyChanged(LocalizedStrings.eco(622628350));
		if (Selected)
		{
			NotifyChildrenChanged(enumerate: true);
		}
	}

	/// <summary>
	/// Without bta() and with a parent, the parent is selected first, the node is removed under the
	/// parent's lock, and the parent re-enumerates. Otherwise the node is removed from the
	/// FolderNodes collection of ProjectStore.bdv().
	/// </summary>
	public void RemoveFromParent()
	{
		if (!bta() && gbt != null)
		{
			gbt.Selected = true;
			lock (gbt.ChildFolderNodes)
			{
				gbt.ChildFolderNodes.Remove(this);
			}
			gbt.NotifyChildrenChanged(enumerate: true);
		}
		else
		{
			ProjectStore.bdv().FolderNodes.Remove(this);
			NotifyChildrenChanged(enumerate: true);
		}
	}

	/// <summary>
	/// The six aggregate notifications are raised only when children exist; one more name is raised
	/// every time, and another only when enumerate is true.
	/// </summary>
	public void NotifyChildrenChanged(bool enumerate)
	{
		if (HasFolderNodes)
		{
			OnPropertyChanged(LocalizedStrings.eco(622628237));
			OnPropertyChanged(LocalizedStrings.eco(622628266));
			OnPropertyChanged(LocalizedStrings.eco(622628163));
			OnPropertyChanged(LocalizedStrings.eco(622628197));
			OnPropertyChanged(LocalizedStrings.eco(622628124));
			OnPropertyChanged(LocalizedStrings.eco(622628158));
		}
		OnPropertyChanged(LocalizedStrings.eco(622628060));
		if (enumerate)
		{
			OnPropertyChanged(LocalizedStrings.eco(622628084));
		}
	}

	public void ApplyExpansionDepth(int expandToDepth)
	{
		// Sets the flag on this node whether or not it is being expanded. Recursion goes into
		// children up to the limit, so those at the limit are collapsed.
		Expanded = Depth < expandToDepth;
		if (HasFolderNodes)
		{
			// With expandToDepth 2, a child at Depth 2 is visited and collapsed, while a child at
			// Depth 3 is skipped and keeps its current Expanded value.
			foreach (FolderNode2 item in ChildFolderNodes.Where((FolderNode2 e) => e.Depth <= expandToDepth))
			{
				item.ApplyExpansionDepth(expandToDepth);
			}
		}
	}

	/// <summary>
	/// Hands the whole list to fzv while the entries lock is held.
	/// </summary>
	public void AddPermissionNodes(List<PermissionNode> permissions)
	{
		lock (PermissionsNodes)
		{
			PermissionsNodes.fzv(permissions, false);
		}
	}

	/// <summary>
	/// Removes the child through fzw under the lock, then refreshes the aggregates without
	/// re-enumerating, but only when this node is selected.
	/// </summary>
	public void RemoveChildFolder(FolderNode2 node)
	{
		lock (ChildFolderNodes)
		{
			ChildFolderNodes.fzw(node, null);
		}
		if (Selected)
		{
			NotifyChildrenChanged(enumerate: false);
		}
	}

	/// <summary>
	/// Iterates backwards so that removing an entry does not shift the indices still to be visited.
	/// </summary>
	public void PrunePermissionNodes()
	{
		lock (PermissionsNodes)
		{
			for (int num = PermissionsNodeCount - 1; num >= 0; num--)
			{
				PermissionNode permissionNode = PermissionsNodes[num];
				if (!permissionNode.IsNodeVisible)
				{
					PermissionsNodes.Remove(permissionNode);
				}
			}
		}
	}

	/// <summary>
	/// Children are pruned first and backwards, because a child may detach itself from this very
	/// list; the lock is re-entered by the same thread inside DetachChildFolder. Afterwards the
	/// node either keeps itself and prunes its entries, or removes itself from gbt based on the
	/// cached flag, which is not recomputed here.
	/// </summary>
	public void PruneHiddenNodes()
	{
		if (HasFolderNodes)
		{
			lock (ChildFolderNodes)
			{
				for (int num = FolderNodesCount - 1; num >= 0; num--)
				{
					ChildFolderNodes[num].PruneHiddenNodes();
				}
			}
		}
		if (bta() || AnyPermissionsNodesVisibleRecursive)
		{
			PrunePermissionNodes();
		}
		else
		{
			gbt?.DetachChildFolder(this);
		}
	}

	/// <summary>
	/// A plain locked removal that, unlike RemoveChildFolder, raises no notification.
	/// </summary>
	public void DetachChildFolder(FolderNode2 subtreeNode)
	{
		lock (ChildFolderNodes)
		{
			ChildFolderNodes.Remove(subtreeNode);
		}
	}

	/// <summary>
	/// Writes a header line with FullPath between two localized literals, then appends each entry's
	/// text from esi(showOwner). The entries are enumerated without taking the lock.
	/// </summary>
	public string BuildReportText(bool showOwner)
	{
		StringBuilder stringBuilder = new StringBuilder();
		StringBuilder stringBuilder2 = stringBuilder;
		StringBuilder stringBuilder3 = stringBuilder2;
		StringBuilder.AppendInterpolatedStringHandler handler = new StringBuilder.AppendInterpolatedStringHandler(26, 1, stringBuilder2);
		handler.AppendLiteral(LocalizedStrings.eco(622628079));
		handler.AppendFormatted(FullPath);
		handler.AppendLiteral(LocalizedStrings.eco(622619715));
		stringBuilder3.AppendLine(ref handler);
		foreach (PermissionNode item in PermissionsNodes)
		{
			stringBuilder.Append(item.esi(showOwner));
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Only the entries' visibility flags change here. The cached recursive flag and the related
	/// notifications are updated later through RefreshVisibility or the State setter.
	/// </summary>
	public void ApplyFilter(FilterRuleGroup matchGroup)
	{
		lock (PermissionsNodes)
		{
			for (int i = 0; i < PermissionsNodes.Count; i++)
			{
				PermissionNode permissionNode = PermissionsNodes[i];
				permissionNode.IsNodeVisible = RuleMatcher.bke(permissionNode, matchGroup);
			}
		}
	}

	/// <summary>
	/// Compares this folder's entries with the parent's, returning false when gbt is null. With
	/// allChildRulesMustMatch false, every own entry needs some matching parent entry. With it
	/// true, each matched parent entry is removed so it can match only once, and the result is
	/// whether the parent list was used up. For example, with parent entries P1 and P2, where C1
	/// matches P1 and C2 matches nothing, both modes return false.
	/// </summary>
	public bool MatchesPermissions(bool allChildRulesMustMatch, FilterPermsMatchFields matchTerms)
	{
		if (gbt == null)
		{
			return false;
		}
		List<PermissionNode> list = gbt.PermissionsNodes.ToList();
		foreach (PermissionNode parentPermsNode in PermissionsNodes)
		{
			// Each field is compared only when its bit is set in matchTerms; when no bits are set,
			// the first parent entry matches.
			PermissionNode match = list.FirstOrDefault((PermissionNode p) => ((matchTerms & FilterPermsMatchFields.FieldScope) != FilterPermsMatchFields.FieldScope || parentPermsNode.fxo() == p.fxo()) && ((matchTerms & FilterPermsMatchFields.FieldAllow) != FilterPermsMatchFields.FieldAllow || !(parentPermsNode.Allow != p.Allow)) && ((matchTerms & FilterPermsMatchFields.FieldRights) != FilterPermsMatchFields.FieldRights || parentPermsNode.fxq() == p.fxq()) && ((matchTerms & FilterPermsMatchFields.FieldInheritance) != FilterPermsMatchFields.FieldInheritance || parentPermsNode.IsInherited == p.IsInherited) && ((matchTerms & FilterPermsMatchFields.FieldSid) != FilterPermsMatchFields.FieldSid || object.Equals(parentPermsNode.fxv(), p.fxv())));
			if (match == null && !allChildRulesMustMatch)
			{
				return false;
			}
			if (match != null & allChildRulesMustMatch)
			{
				list.Remove(match);
			}
		}
		if (allChildRulesMustMatch)
		{
			return list.Count == 0;
		}
		return true;
	}

	/// <summary>
	/// Returns the first direct child whose Name matches, ignoring case with ordinal rules, or null
	/// when there is none.
	/// </summary>
	public FolderNode2 FindChildFolder(string name)
	{
		if (HasFolderNodes)
		{
			lock (ChildFolderNodes)
			{
				FolderNode2 child = ChildFolderNodes.FirstOrDefault((FolderNode2 n) => n.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
				if (child != null)
				{
					return child;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Works only when bta() is true. The path must start with Name, ignoring case. The rest is
	/// split on the separator with empty parts dropped and walked one level at a time. For example,
	/// with Name C:\Data and path C:\Data\A\B, the segments are A and B; a missing segment returns
	/// null.
	/// </summary>
	public FolderNode2 FindDescendantFolder(string path)
	{
		if (!bta())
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
		string path2 = path;
		int startIndex = Name.Length;
		path = path2.Substring(startIndex, path2.Length - startIndex);
		string[] array = path.Split(PathConstants.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
		// A path equal to the root's own Name leaves no segments and returns this node.
		if (array.Length != 0)
		{
			FolderNode2 current = this;
			string[] array2 = array;
			foreach (string name in array2)
			{
				FolderNode2 next = current.FindChildFolder(name);
				if (next == null)
				{
					current = null;
					break;
				}
				current = next;
			}
			return current;
		}
		return this;
	}

	/// <summary>
	/// Releases the GDI bitmap handle created by GetHbitmap in ShellIconMedium.
	/// </summary>
	[DllImport("gdi32.dll")]
	private static extern bool DeleteObject(IntPtr hObject);

	/// <summary>
	/// The null-conditional invoke reads fuh once, so a handler removed on another thread between
	/// the check and the call does not cause a null reference.
	/// </summary>
	protected void OnPropertyChanged(string info)
    {
        fuh?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}
