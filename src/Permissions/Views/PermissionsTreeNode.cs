/*
 * Wraps one access control entry of a folder for display in a permissions tree, with optional
 * child nodes for group members. Path, owner, date, depth and folder icon come from the parent
 * FolderNode, and on-screen visibility combines the node's own flag with the parent's. Changing
 * IsNodeVisible cascades to every group member node. Notifications go out through the class's own
 * PropertyChanged event. Row colours are picked from the node's basic permission groups and the
 * global colour setting, and BuildDescription produces a text summary that can include one level
 * of members.
 */
using PermissionsReporter.Controls;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Domain;
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Permissions.Views
{
    /// <summary>
    /// Represents a UI node for an Access Control Entry along with a node for group members if they exist
    /// </summary>
    public sealed class PermissionsTreeNode : PermissionsItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Only the parent and visibility are set here; no principal details are passed to the
        /// base.
        /// </summary>
        public PermissionsTreeNode(FolderNode parent)
        {
            Parent = parent;
            IsNodeVisible = true;
        }

        public PermissionsTreeNode(FolderNode parent, SecurityPrincipalDetails sidDetails, PermissionsItem permissionType)
            : base(sidDetails, permissionType)
        {
            Parent = parent;
            Principal = sidDetails;
            IsNodeVisible = true;
        }

        public List<PermissionsTreeNode>? GroupMemberNodes { get; private set; }

        public void AddGroupMembers(IEnumerable<PermissionsTreeNode> members)
        {
            // The member list is created lazily on the first add, so GroupMemberNodes stays null
            // for nodes without members. Readers guard with HasGroupMembers or null checks.
            GroupMemberNodes ??= new();
            GroupMemberNodes.AddRange(members);
        }

        public void AddGroupMember(PermissionsTreeNode member)
        {
            GroupMemberNodes ??= new();
            GroupMemberNodes.Add(member);
        }

        public static SolidColorBrush GetNeutralBrush()
        {
            return TranslucentColors.Instance.PermRowColor;
        }

        public static SolidColorBrush GetFullControlBrush()
        {
            return TranslucentColors.Instance.PermRowFullControlColor;
        }

        public static SolidColorBrush GetSpecialBrush()
        {
            return TranslucentColors.Instance.PermRowSpecialColor;
        }

        public static SolidColorBrush GetWriteBrush()
        {
            return TranslucentColors.Instance.PermRowModifyColor;
        }

        public static SolidColorBrush GetReadBrush()
        {
            return TranslucentColors.Instance.PermRowReadColor;
        }

        public FolderNode Parent { get; set; }

        public bool IsNodeVisible
        {
            // Visibility is kept as a bit in the base switch set rather than in a field of this
            // class.
            get => GetSwitch(Switches.IsVisible);
            set
            {
                // Only a real change updates the switch, cascades to members and raises
                // notifications. NodeVisibility is raised as well because it is derived from this
                // flag.
                if (GetSwitch(Switches.IsVisible) != value)
                {
                    SetSwitch(Switches.IsVisible, value);

                    if (HasGroupMembers)
                    {
                        // Each member's setter cascades in turn, so nested members at any depth
                        // follow the new value.
                        GroupMemberNodes?.ForEach(s => s.IsNodeVisible = value);
                    }
                    RaisePropertyChanged(nameof(IsNodeVisible));
                    RaisePropertyChanged(nameof(NodeVisibility));
                }
            }
        }
        public string FullPath => Parent.FullPath;
        public string Owner => Parent.Owner;
        public DateTime? Modified => Parent.Modified;
        public int Depth => Parent.Depth;
        public bool HasGroupMembers => GroupMemberCount > 0;
        /// <summary>
        /// A list that was never created counts as zero members.
        /// </summary>
        public int GroupMemberCount => GroupMemberNodes?.Count ?? 0;
        public Visibility NestingStateVisibility
        {
            get
            {
                if (!IsNestedMember)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Searches the parent's permission nodes in order for the first whose member list contains
        /// this node. Contains uses the overridden Equals, so an equivalent node also matches. The
        /// result is true only if such a node exists and its AccountName differs from
        /// WorldAccountName. Because it is recomputed on every read, its cost grows with the number
        /// of entries and members.
        /// </summary>
        public bool IsNestedMember
        {
            get
            {
                PermissionsTreeNode? parentPermissionNode = null;
                for (int i = 0; i < Parent.PermissionsNodes.Count; i++)
                {
                    PermissionsTreeNode permissionNode = Parent.PermissionsNodes[i];
                    if (permissionNode.GroupMemberNodes != null && permissionNode.HasGroupMembers && permissionNode.GroupMemberNodes.Contains(this))
                    {
                        parentPermissionNode = permissionNode;
                        break;
                    }
                }

                return parentPermissionNode != null && parentPermissionNode.AccountName != WorldAccountName;
            }
        }
        public string FolderVectorSmall => Parent.FolderVectorSmall;
        public Visibility ParentGroupVisibility
        {
            get
            {
                // Depends only on WorldAccountName being non-empty, not on this node's own
                // membership.
                if (!string.IsNullOrEmpty(WorldAccountName))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility NodeVisibility
        {
            get
            {
                // A node shows only when both it and its parent folder node are visible. Hiding
                // the folder hides its entries without changing their own flags.
                if (IsNodeVisible && Parent.IsNodeVisible)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public string NestingState
        {
            get
            {
                if (!IsNestedMember)
                {
                    // The null-coalescing fallbacks here and below keep bindings from receiving
                    // null when a cached string is not set.
                    return StringInternalCache.Instance.NestingStateFalse ?? string.Empty;
                }
                return StringInternalCache.Instance.NestingStateTrue ?? string.Empty;
            }
        }
        public string InheritanceDescription
        {
            get
            {
                if (!IsInherited)
                {
                    return StringInternalCache.Instance.PermissionIsNotInherited ?? string.Empty;
                }
                return StringInternalCache.Instance.PermissionIsInherited ?? string.Empty;
            }
        }
        public string InheritanceYesNo
        {
            get
            {
                if (!IsInherited)
                {
                    return UIText.No;
                }
                return UIText.Yes;
            }
        }
        /// <summary>
        /// Static and the inverse of the colour setting: visible only when permission colours are
        /// turned off.
        /// </summary>
        public static Visibility PlainColorVisibility
        {
            get
            {
                if (!GlobalSettings.Instance.ApplyPermissionsColors)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }
        public static SolidColorBrush DescriptionForegroundColor
        {
            get
            {
                // White text is used on coloured rows; otherwise the palette's marker brush is
                // returned.
                if (GlobalSettings.Instance.ApplyPermissionsColors)
                {
                    return new SolidColorBrush(Colors.White);
                }

                return PaletteManager.Current.MarkerBrush;
            }
        }
        public SolidColorBrush DescriptionBackGroundColor => GetDescriptionBrush(GetPermissionsGroups());
        /// <summary>
        /// The key is the principal type followed by "L" for the large icon, plus the cached dark
        /// suffix only when the current palette is dark. The small-icon key below differs only in
        /// "S".
        /// </summary>
        public string ImageVectorLarge => $"{Principal.Type}L{(PaletteManager.Current.IsDark ? StringInternalCache.Instance.Dark ?? string.Empty : string.Empty)}";
        public string ImageVectorSmall => $"{Principal.Type}S{(PaletteManager.Current.IsDark ? StringInternalCache.Instance.Dark ?? string.Empty : string.Empty)}";
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Re-raises the background brush and plain-colour visibility so bindings read them again,
        /// for example after the colour setting changes.
        /// </summary>
        public void NotifyVisualsChanged()
        {
            RaisePropertyChanged(nameof(DescriptionBackGroundColor));
            RaisePropertyChanged(nameof(PlainColorVisibility));
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type before casting, so the cast in EqualsNode
            // cannot fail.
            return obj.GetType().Equals(GetType()) && EqualsNode((PermissionsTreeNode)obj);
        }

        protected bool EqualsNode(PermissionsTreeNode other)
        {
            // Equality combines the base IsEquivalent check with the visibility flag and the
            // parent folder. Because IsNodeVisible can change, both equality and the hash code of
            // a node can change after it has been stored.
            return IsEquivalent(other)
                && IsNodeVisible == other.IsNodeVisible
                && Equals(Parent, other.Parent);
        }

        public override int GetHashCode()
        {
            // Hashes the entry's scope, allow flag, rights, inheritance and principal together
            // with visibility and parent.
            return HashCode.Combine(Scope, Allow, Rights, IsInherited, Principal, IsNodeVisible, Parent);
        }

        public static SolidColorBrush GetDescriptionBrush(List<BasicPermissionType> basicPermissionType)
        {
            // With colours turned off, every row gets the neutral brush whatever its rights.
            if (!GlobalSettings.Instance.ApplyPermissionsColors)
            {
                return GetNeutralBrush();
            }

            // Checks run in priority order, and the first match wins. A list holding both Read and
            // Write gets the write brush, and a list with FullControl gets the full-control brush
            // whatever else it holds. An empty or unmatched list falls through to the special
            // brush.
            if (basicPermissionType.Contains(BasicPermissionType.FullControl))
            {
                return GetFullControlBrush();
            }

            if (basicPermissionType.Contains(BasicPermissionType.Special))
            {
                return GetSpecialBrush();
            }

            if (basicPermissionType.Contains(BasicPermissionType.Write) || basicPermissionType.Contains(BasicPermissionType.Modify))
            {
                return GetWriteBrush();
            }

            if (basicPermissionType.Contains(BasicPermissionType.ListFolder) || basicPermissionType.Contains(BasicPermissionType.Read) ||
               basicPermissionType.Contains(BasicPermissionType.ReadAndExecute))
            {
                return GetReadBrush();
            }
            return GetSpecialBrush();
        }

        public void SortGroupMembers()
        {
            if (HasGroupMembers)
            {
                // Ordinal comparison is case-sensitive and culture-independent, so uppercase names
                // sort before lowercase ones.
                GroupMemberNodes?.Sort(static (x, y) => string.CompareOrdinal(x.DisplayName, y.DisplayName));
            }
        }

        public string BuildDescription(bool addSubEntries)
        {
            StringBuilder sb = new();
            // The first line holds allow/deny, account, inheritance, rights and scope, and
            // AppendLine ends it with a newline.
            sb.AppendLine($"{StringInternalCache.Instance.TextAllowDeny ?? string.Empty}{AllowDenyString}{StringInternalCache.Instance.TextSpace ?? string.Empty}{AccountName}{StringInternalCache.Instance.Text4Space ?? string.Empty}{InheritanceDescription}, {StringInternalCache.Instance.TextRights ?? string.Empty} {BasicPermissionDescription}, {StringInternalCache.Instance.TextApplyTo ?? string.Empty} {ScopeString}");

            // With addSubEntries true, each member's own one-line description is appended,
            // prefixed with the cached four-space text.
            if (addSubEntries && HasGroupMembers && GroupMemberNodes is not null)
            {
                foreach (PermissionsTreeNode node in GroupMemberNodes)
                {
                    // Passing false stops recursion, so only direct members are listed. A null
                    // Text4Space simply contributes nothing to the concatenation.
                    _ = sb.Append(StringInternalCache.Instance.Text4Space + node.BuildDescription(false));
                }
            }

            return sb.ToString();
        }

        protected void RaisePropertyChanged(string name)
        {
            // Passes the name given, so callers must use nameof on the property that changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
