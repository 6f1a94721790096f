/*
 * Represents one access rule for one principal on a folder, as a bindable row beneath a
 * FolderNode. Folder-level facts such as path, owner, modified time, depth and the small folder
 * icon come straight from the parent node, so most properties require Parent to be set. A group
 * principal can carry member nodes, and visibility set on a node cascades down through them.
 * Display values (icons, text and brushes) are derived from the principal type, allow or deny,
 * inheritance and the rule's basic permissions. PropertyChanged is raised only from the visibility
 * setter.
 */
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Views
{
    public sealed class PermissionNode : AccessRuleBase, INotifyPropertyChanged
    {
        /// <summary>
        /// These four brushes are read from the palette once, when the type is first used;
        /// GetDescriptionBrush returns these fields, while the foreground helpers below query the
        /// palette on every call.
        /// </summary>
        public static SolidColorBrush FullControlBrush = BrushPalette.GetInstance().FullControlBrush;

        public static SolidColorBrush SpecialBrush = BrushPalette.GetInstance().SpecialBrush;

        public static SolidColorBrush WriteBrush = BrushPalette.GetInstance().WriteBrush;

        public static SolidColorBrush ReadBrush = BrushPalette.GetInstance().ReadBrush;

        /// <summary>
        /// Stays null until GroupMemberNodes is first read; a null list and an empty one both count
        /// as having no members.
        /// </summary>
        private List<PermissionNode> groupMemberNodes;

        private bool isNodeVisible;

        private FolderNode parent;

        /// <summary>
        /// The field starts false, so assigning true runs the setter once; there are no members to
        /// cascade to and no subscribers yet.
        /// </summary>
        public PermissionNode(FolderNode parent)
        {
            Parent = parent;
            IsNodeVisible = true;
        }

        public PermissionNode(FolderNode parent, SecurityPrincipalDetails principal, AccessRuleBase rule) : base(principal, rule)
        {
            Parent = parent;
            // The principal is passed to the base constructor and then also set here, after the
            // base has run.
            SetPrincipal(principal);
            IsNodeVisible = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<PermissionNode> GroupMemberNodes
        {
            get
            {
                List<PermissionNode> list = groupMemberNodes;
                // Reading this property creates an empty list, but HasGroupMembers stays false
                // until something is added.
                return list ?? (groupMemberNodes = new List<PermissionNode>());
            }
        }

        public FolderNode Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        public string FullPath
        {
            get
            {
                return Parent.FullPath;
            }
        }

        public string Owner
        {
            get
            {
                return Parent.Owner;
            }
        }

        public DateTime? Modified
        {
            get
            {
                return Parent.Modified;
            }
        }

        public int Depth
        {
            get
            {
                return Parent.Depth;
            }
        }

        public bool HasGroupMembers
        {
            get
            {
                return GroupMemberCount > 0;
            }
        }

        public int GroupMemberCount
        {
            // Reads the field rather than GroupMemberNodes, so counting never allocates a list.
            get
            {
                if (groupMemberNodes == null)
                {
                    return 0;
                }
                return groupMemberNodes.Count;
            }
        }

        public string FolderVectorSmall
        {
            get
            {
                return Parent.FolderVectorSmall;
            }
        }

        public bool IsNodeVisible
        {
            get
            {
                return isNodeVisible;
            }
            set
            {
                // The setter acts only on a real change. It copies the new value to each member,
                // and each member passes it on to its own members, so a whole group subtree shows
                // or hides together.
                if (isNodeVisible != value)
                {
                    isNodeVisible = value;
                    if (HasGroupMembers)
                    {
                        GroupMemberNodes.ForEach(delegate (PermissionNode node)
                        {
                            node.IsNodeVisible = isNodeVisible;
                        });
                    }
                    NotifyPropertyChanged(ResourceLocator.GetString(1138970805));
                    NotifyPropertyChanged(ResourceLocator.GetString(1138970787));
                }
            }
        }

        public Visibility ParentGroupVisibility
        {
            get
            {
                if (!string.IsNullOrEmpty(ParentGroupName))
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public Visibility NodeVisibility
        {
            get
            {
                // Both this node and its parent folder must be visible. Hidden still reserves
                // layout space in WPF, unlike Collapsed.
                if (IsNodeVisible && Parent.IsNodeVisible)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public string VectorAllowDenyImage
        {
            get
            {
                bool flag = true;
                bool? flag2 = Allow;
                // Allow is a nullable bool, and this test passes only when it has the value true.
                // Both false and null select the first resource string.
                if (!((flag2.GetValueOrDefault() == flag) & (flag2 != null)))
                {
                    return ResourceLocator.GetString(1138971335);
                }
                return ResourceLocator.GetString(1138971349);
            }
        }

        public string ImageVectorInheritedFlag
        {
            get
            {
                if (!IsInherited)
                {
                    return ResourceLocator.GetString(1138971094);
                }
                return ResourceLocator.GetString(1138971109);
            }
        }

        public string InheritanceDescription
        {
            get
            {
                if (!IsInherited)
                {
                    return ResourceLocator.GetString(1138971074);
                }
                return ResourceLocator.GetString(1138970930);
            }
        }

        public SolidColorBrush ForeGroundColor
        {
            get
            {
                // Depends only on this node's own flag, not on the parent's, unlike
                // NodeVisibility.
                if (!IsNodeVisible)
                {
                    return GetHiddenForegroundBrush();
                }
                return GetVisibleForegroundBrush();
            }
        }

        public System.Windows.Media.Color DescriptionForeGroundColorActual
        {
            get
            {
                // The choice follows a global setting read on each call, so binding consumers see
                // it only when they re-query the property.
                if (GlobalSettings.Instance.ApplyPermissionsColors)
                {
                    return Telerik.Windows.Controls.Windows8Palette.Palette.MainColor;
                }
                return Telerik.Windows.Controls.Windows8Palette.Palette.MarkerColor;
            }
        }

        public SolidColorBrush DescriptionForeGroundColor
        {
            get
            {
                if (GlobalSettings.Instance.ApplyPermissionsColors)
                {
                    return GetAccentForegroundBrush();
                }
                return GetVisibleForegroundBrush();
            }
        }

        public SolidColorBrush DescriptionBackGroundColor
        {
            get
            {
                // Feeds the rule's current basic permissions into the shared precedence logic in
                // GetDescriptionBrush.
                return GetDescriptionBrush(GetBasicPermissions());
            }
        }

        public string ImageVectorLarge
        {
            get
            {
                string result;
                switch (GetPrincipal().Type)
                {
                    case SecurityPrincipalDetails.PrincipalType.User:
                        result = ResourceLocator.GetString(1138971370);
                        break;
                    case SecurityPrincipalDetails.PrincipalType.Domain:
                        result = ResourceLocator.GetString(1138971386);
                        break;
                    case SecurityPrincipalDetails.PrincipalType.WellKnownGroup:
                        result = ResourceLocator.GetString(1138971275);
                        break;
                    case SecurityPrincipalDetails.PrincipalType.Group:
                        result = ResourceLocator.GetString(1138971295);
                        break;
                    case SecurityPrincipalDetails.PrincipalType.DeletedAccount:
                        result = ResourceLocator.GetString(1138971319);
                        break;
                    // Any principal type not listed above falls back to the default icon string;
                    // ImageVectorSmall below follows the same rule.
                    default:
                        result = ResourceLocator.GetString(1138969939);
                        break;
                }
                return result;
            }
        }

        public string ImageVectorSmall
        {
            get
            {
                string result;
                switch (GetPrincipal().Type)
                {
                    case SecurityPrincipalDetails.PrincipalType.User:
                        result = ResourceLocator.GetString(1138971164);
                        break;
                    case SecurityPrincipalDetails.PrincipalType.Domain:
                        result = ResourceLocator.GetString(1138969963);
                        break;
                    case SecurityPrincipalDetails.PrincipalType.WellKnownGroup:
                        result = ResourceLocator.GetString(1138969976);
                        break;
                    case SecurityPrincipalDetails.PrincipalType.Group:
                        result = ResourceLocator.GetString(1138969868);
                        break;
                    case SecurityPrincipalDetails.PrincipalType.DeletedAccount:
                        result = ResourceLocator.GetString(1138969892);
                        break;
                    default:
                        result = ResourceLocator.GetString(1138970048);
                        break;
                }
                return result;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (this == obj)
            {
                return true;
            }
            // The runtime types must match exactly. Once null and same-reference cases are
            // handled, the cast is safe.
            return obj.GetType() == GetType() && EqualsNode((PermissionNode)obj);
        }

        protected bool EqualsNode(PermissionNode other)
        {
            // After checking that both nodes agree on having members, the clause either accepts
            // two memberless nodes or compares both member lists in order with SequenceEqual. That
            // uses each member's Equals recursively, so the same members in a different order
            // compare unequal. Parent is compared through object.Equals.
            return EqualsRule(other) && isNodeVisible == other.isNodeVisible && HasGroupMembers.Equals(other.HasGroupMembers) && ((!HasGroupMembers && !other.HasGroupMembers) || (HasGroupMembers && other.HasGroupMembers && GroupMemberNodes.SequenceEqual(other.GroupMemberNodes))) && object.Equals(Parent, other.Parent);
        }

        public override int GetHashCode()
        {
            // The hash includes the member count but not the members themselves, and leaves out
            // visibility. Sorting members or toggling visibility therefore leaves the hash
            // unchanged.
            return HashCode.Combine<AccessRuleBase.ApplyScope, bool?, FileSystemRights, bool, SecurityPrincipalDetails, int, FolderNode>(GetApplyScope(), Allow, GetFileSystemRights(), IsInherited, GetPrincipal(), GroupMemberCount, Parent);
        }

        /// <summary>
        /// Without permission colours this is always the neutral brush. Otherwise checks run in
        /// priority order: FullControl, then Special, then Write or Modify, then ListFolder, Read
        /// or ReadAndExecute. A list with Read and Write yields WriteBrush, and an empty list falls
        /// through to SpecialBrush.
        /// </summary>
        public static SolidColorBrush GetDescriptionBrush(List<AccessRuleBase.BasicPermissionType> permissions)
        {
            if (!GlobalSettings.Instance.ApplyPermissionsColors)
            {
                return GetNeutralBrush();
            }
            if (permissions.Contains(AccessRuleBase.BasicPermissionType.FullControl))
            {
                return FullControlBrush;
            }
            if (permissions.Contains(AccessRuleBase.BasicPermissionType.Special))
            {
                return SpecialBrush;
            }
            if (permissions.Contains(AccessRuleBase.BasicPermissionType.Write) || permissions.Contains(AccessRuleBase.BasicPermissionType.Modify))
            {
                return WriteBrush;
            }
            if (permissions.Contains(AccessRuleBase.BasicPermissionType.ListFolder) || permissions.Contains(AccessRuleBase.BasicPermissionType.Read) || permissions.Contains(AccessRuleBase.BasicPermissionType.ReadAndExecute))
            {
                return ReadBrush;
            }
            return SpecialBrush;
        }

        /// <summary>
        /// These helpers fetch from the palette instance on every call instead of caching.
        /// </summary>
        public static SolidColorBrush GetVisibleForegroundBrush()
        {
            return BrushPalette.GetInstance().VisibleForegroundBrush;
        }

        public static SolidColorBrush GetHiddenForegroundBrush()
        {
            return BrushPalette.GetInstance().HiddenForegroundBrush;
        }

        public static SolidColorBrush GetAccentForegroundBrush()
        {
            return BrushPalette.GetInstance().AccentForegroundBrush;
        }

        public static SolidColorBrush GetNeutralBrush()
        {
            return BrushPalette.GetInstance().NeutralBrush;
        }

        /// <summary>
        /// Sorts only this node's direct members, in place, by DisplayName using current-culture
        /// case-insensitive order, so "alice" precedes "Bob". Members' own member lists are not
        /// sorted.
        /// </summary>
        public void SortGroupMembers()
        {
            if (HasGroupMembers)
            {
                GroupMemberNodes.Sort((PermissionNode x, PermissionNode y) => string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCultureIgnoreCase));
            }
        }

        public string BuildDescription(bool includeMembers)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Builds one line for this node by joining its allow/deny text, account, inheritance,
            // basic permissions and scope between resource-string separators. AppendLine ends the
            // line.
            stringBuilder.AppendLine(ResourceLocator.GetString(1138970072) + AllowDenyString + ResourceLocator.GetString(1138970081) + AccountName + ResourceLocator.GetString(1138970094) + InheritanceDescription + ResourceLocator.GetString(1138970081) + BasicPermissionDescription + ResourceLocator.GetString(1138970103) + ScopeString + ResourceLocator.GetString(1138995988));
            if (includeMembers && HasGroupMembers)
            {
                foreach (PermissionNode member in GroupMemberNodes)
                {
                    // Members are described with includeMembers false, so the output goes only one
                    // level deep. Each member's text already ends with a newline from its own
                    // AppendLine.
                    stringBuilder.Append(ResourceLocator.GetString(1138969995) + member.BuildDescription(false));
                }
            }
            return stringBuilder.ToString();
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null handler to invoke.
            PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;
            if (propertyChangedEventHandler != null)
            {
                propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
