/*
 * Wraps one access entry as a tree node whose visible and expanded flags are stored as switches on
 * the underlying item. The setters raise change notifications only when a flag actually changes.
 * Group members are produced lazily as child nodes, and equality extends the base comparison with
 * the visibility flag.
 */
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Views
{
    public sealed class PermissionsNode : AccessEntry
    {
        public PermissionsNode(FolderNode? parent) : base(parent) 
        { 
            // New nodes start visible, and the setter stores this in the Visible switch.
            IsNodeVisible = true;
        }
        public PermissionsNode(FolderNode? parent, SecurityPrincipalDetails? identity) : base(parent, identity)
        {
            IsNodeVisible = true;
        }
        public PermissionsNode(FolderNode? parent, SecurityPrincipalDetails? identity, PermissionsItem? pi) : base(parent, identity, pi) 
        {
            IsNodeVisible = true;
        }

        public override bool HasGroupMembers => GroupMemberCount > 0;

        /// <summary>
        /// True when the rights fit no basic permission level and are reported as special.
        /// </summary>
        public bool IsRawRights() => GetBasicPermissions().Contains(BasicPermissionType.Special);

        #region NodeVisibility
        public bool IsNodeVisible
        {
            get { return HasSwitch(PermissionsItem.Switches.Visible); }
            set
            {
                // Comparing first avoids raising notifications for assignments that change
                // nothing.
                if (HasSwitch(PermissionsItem.Switches.Visible) != value)
                {
                    SetSwitch(PermissionsItem.Switches.Visible, value);
                    RaisePropertyChanged(nameof(IsNodeVisible));
                    // NodeVisibility is derived from this flag, so bindings to it need their own
                    // notification.
                    RaisePropertyChanged(nameof(NodeVisibility));
                }
            }
        }
        public Visibility NodeVisibility
        {
            get
            {
                // Only this node and its direct parent are checked; for example, a visible node
                // under a hidden parent yields Collapsed.
                if(IsNodeVisible && Parent.IsNodeVisible)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        #endregion
        #region Expanded Property
        /// <summary>
        /// Should this node be expanded?
        /// </summary>
        public bool Expanded
        {
            get { return HasSwitch(PermissionsItem.Switches.Expanded); }
            set
            {
                if (HasSwitch(PermissionsItem.Switches.Expanded) != value)
                {
                    SetSwitch(PermissionsItem.Switches.Expanded, value);
                    RaisePropertyChanged(nameof(Expanded));
                }
            }
        }
        #endregion
        public IEnumerable<GroupNode> GroupMemberNodes
        {
            get
            {
                // Each enumeration builds new GroupNode instances, sorted by display name, or by
                // account name when the display name is null or empty.
                if (GetPrincipal().HasGroupMembers)
                    foreach (SecurityPrincipalDetails member in GetPrincipal().GroupMembers.OrderBy(x => 
                        string.IsNullOrEmpty(x.DisplayName) ? x.AccountName : x.DisplayName))
                        yield return new GroupNode(Parent!, member, this);
            }
        }

        public override bool Equals(object? obj)
        {
            if (obj is null) { return false; }
            if (this == obj) { return true; }
            return obj is PermissionsNode o && IsEquivalentTo(o);
        }
        /// <summary>
        /// Two nodes that the base treats as equal are still unequal if their visibility differs.
        /// </summary>
        public bool IsEquivalentTo(PermissionsNode o) =>
            base.Equals(o) &&
            this.IsNodeVisible == o.IsNodeVisible;
        /// <summary>
        /// Combines the same two parts that IsEquivalentTo compares, so equal nodes get equal
        /// hashes.
        /// </summary>
        public override int GetHashCode() =>
            System.HashCode.Combine(
                base.GetHashCode(),
                IsNodeVisible);
    }
}
