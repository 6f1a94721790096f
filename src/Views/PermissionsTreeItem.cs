using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using System.ComponentModel;
using System.Text;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Base class for permission nodes in the TreeGridView with all display/formatting properties only
    /// </summary>
    public abstract class PermissionsTreeItem : PermissionsItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets whether this node has group members (for PermissionNode)
        /// </summary>
        public abstract bool HasGroupMembers { get; }
        #region -- Member Variables --

        /// <summary>
        /// Every folder-derived property (State, FullPath, Owner, Modified, Depth) reads through
        /// Parent without a null check, so parent must not be null.
        /// </summary>
        protected PermissionsTreeItem(FolderNode parent)
        {
            Parent = parent;
        }
        /// <summary>
        /// Constructor for PermissionNode with Principal
        /// </summary>
        protected PermissionsTreeItem(FolderNode parent, SecurityPrincipalDetails principal, PermissionsItem? parentItem)
            : base(principal, parentItem)
        {
            Parent = parent;
        }

        private FolderNode? parent = null;

        #endregion

        #region -- Public Properties --

        /// <summary>
        /// Gets or sets the parent node in the hierarchy
        /// </summary>
        public FolderNode? Parent
        {
            get 
            {
#pragma warning disable CS8603 // Possible null reference return.
                return this.parent; 
#pragma warning restore CS8603 // Possible null reference return.
                
            }
            // Protected so only derived nodes can re-home an item; it raises no PropertyChanged,
            // so bound views keep showing the old folder's values.
            protected set { this.parent = value; }
        }

        /// <summary>
        /// Gets or sets whether this item is selected
        /// </summary>
        public bool Selected
        {
            get { return GetSwitch((Switches.Selected)); }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same value twice
                // does not trigger a redundant view refresh.
                if (GetSwitch(Switches.Selected) != value)
                {
                    SetSwitch(Switches.Selected, value);
                    OnPropertyChanged("Selected");
                }
            }
        }

        /// <summary>
        /// Gets the scan state of the UI node
        /// </summary>
        public FolderNode.NodeState State
        {
            get { return Parent.State; }
        }

        /// <summary>
        /// Gets a string representing the scan state of the UI node
        /// </summary>
        public string ScanStateString
        {
            get { return EnumHelper.GetEnumDescription(State); }
        }

        /// <summary>
        /// Gets the full path of the UI node
        /// </summary>
        public string FullPath
        {
            get
            {
                return Parent.FullPath;
            }
        }

        /// <summary>
        /// Gets the owner of the UI node
        /// </summary>
        public string Owner
        {
            get { return Parent.Owner; }
        }
        
        /// <summary>
        /// Gets the owner SID of the UI node
        /// </summary>
        public string? OwnerSid
        {
            get { return Parent.OwnerPrincipal?.SidString; }
        }

        /// <summary>
        /// Gets the modified date of the UI node
        /// </summary>
        public DateTime? Modified
        {
            get { return Parent.Modified; }
        }

        /// <summary>
        /// Gets the depth of the UI node in the hierarchy
        /// </summary>
        public int Depth
        {
            get { return Parent.Depth; }
        }

        /// <summary>
        /// Gets whether this item represents a group
        /// </summary>
        public bool IsGroup
        {
            // Principal is assumed set; an item built through the parent-only constructor would
            // throw here.
            get { return this.Principal!.IsGroup; }
        }

        /// <summary>
        /// Gets whether the parent group name is available
        /// </summary>
        public bool HasParentGroupName
        {
            get { return !string.IsNullOrEmpty(ParentGroupName); }
        }

        /// <summary>
        /// Determines if the option to enable Intenal Permission levels is turned off
        /// </summary>
        public static bool NoInternalPermissions
        {
            // True when permission colouring is turned off in the global settings; it is read on
            // every access, so a settings change shows up on the next binding refresh.
            get { return !GlobalSettings.Instance.ApplyPermissionsColors; }
        }

        /// <summary>
        /// Gets description of inheritance status
        /// </summary>        
        public string InheritanceDescription
        {
            get
            {
                return this.IsInherited ? CommonStrings.Inherited : CommonStrings.NonInherited;
            }
        }

        /// <summary>
        /// Gets number of group members
        /// </summary>
        public int GroupMemberCount
        {
            get
            {
                // Returns 0 rather than touching GroupMembers when the principal reports no
                // members, because GroupMembers may be null in that case.
                return Principal!.HasGroupMembers ? Principal.GroupMembers!.Count : 0;
            }
        }

        /// <summary>
        /// Gets the background color for the description cell
        /// </summary>
        public SolidColorBrush DescriptionBackGroundColor
        {
            get { return BrushHelper.GetColor(this.AllowDeny, this.BasicAccessRights); }
        }

        /// <summary>
        /// Gets the foreground color for the description cell
        /// </summary>
        public SolidColorBrush DescriptionForeGroundColor
        {
            // Derived from the background so the text stays readable whatever colour the access
            // type maps to.
            get { return BrushHelper.GetContrastingForeground(DescriptionBackGroundColor.Color); }
        }
        #endregion

        #region -- INotifyPropertyChanged Implementation --

        /// <summary>
        /// Event raised when a property value changes
        /// </summary>
#pragma warning disable CS8612 // Nullability of reference types in type of parameter doesn't match implicitly implemented member (possibly because of nullability attributes).
        public event PropertyChangedEventHandler? PropertyChanged;
#pragma warning restore CS8612 // Nullability of reference types in type of parameter doesn't match implicitly implemented member (possibly because of nullability attributes).

        #endregion

        #region -- Equality --

        public override bool Equals(object? obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;

            // Only another tree item can be equal; a plain PermissionsItem with the same data
            // compares unequal.
            if (obj is not PermissionsTreeItem other) return false;
            return IsSameItem(other);
        }

        protected bool IsSameItem(PermissionsTreeItem other)
        {
            // Two rows are the same only if the access entry and the owning folder both match, so
            // one entry appearing under two folders stays two distinct rows.
            return base.BaseEquals(other as PermissionsItem) && Equals(Parent, other.Parent);
        }

        public override int GetHashCode()
        {
            // Hashes the same two parts Equals compares, keeping equal items in the same hash
            // bucket.
            return HashCode.Combine(base.GetHashCode(), Parent);
        }

        #endregion

        #region -- Public Methods --

        /// <summary>
        /// Builds the description text for the description cell
        /// </summary>
        public string BuildDescriptionText(bool includeGroupMembers)
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine($"{CommonStrings.AccessTypeLabel}{AllowDenyString} {AccountName}");
            result.AppendLine($"{CommonStrings.ParentGroupLabelPrefix}{NodeViewStrings.PermissionLabel} {BasicPermissionDescription}");
            result.AppendLine($"{CommonStrings.ParentGroupLabelPrefix}{NodeViewStrings.ScopeLabel} {ScopeString}");
            result.AppendLine($"{CommonStrings.ParentGroupLabelPrefix}{CommonStrings.InheritanceLabel} {InheritanceDescription}");

            // Members are listed only for PermissionNode rows; other subclasses never get the
            // member section even when asked.
            if (includeGroupMembers)
            {
                var permissionNode = this as PermissionNode;
                if (permissionNode?.HasGroupMembers == true)
                {
                    // The header count comes from Principal.GroupMemberCount, while the loop below
                    // lists GroupMembers, so the two must agree for the header to match the lines.
                    result.AppendLine($"{CommonStrings.ParentGroupLabelPrefix}{string.Format(System.Globalization.CultureInfo.CurrentCulture, NodeViewStrings.GroupMembersHeaderFormat, permissionNode.Principal!.GroupMemberCount)}");
                    foreach (var member in permissionNode.Principal!.GroupMembers!)
                    {
                        // Nested members, reached through an inner group, get a marker so they can
                        // be told apart from direct members.
                        var nestedIndicator = member.IsNestedMember ? $" {NodeViewStrings.NestedIndicator}" : string.Empty;
                        result.AppendLine($"{CommonStrings.MemberIndentPrefix}{member.AccountName}{nestedIndicator} ({member.TypeString})");
                    }
                }
            }

            return result.ToString();
        }

        #endregion

        #region -- Protected Methods --

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
