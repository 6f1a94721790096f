/*
 * An abstract base for a permission entry attached to a FolderNode. It extends PermissionsItem
 * with a Parent and forwards folder facts to that parent: path, owner, depth, state and modified
 * time. It raises PropertyChanged when Selected changes. Display colors come from
 * AccessClassifier, with the foreground derived from the background. Equality and hashing both
 * combine the base values with the parent, so identical entries under different folders are not
 * equal. BuildDescription produces a multi-line text summary and can optionally list group
 * members.
 */
using CommunityToolkit.Mvvm.Messaging;
using LinkDotNet.StringBuilder;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using System;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Base class for permission entries that belong to a folder node.
    /// </summary>
    public abstract class PermissionNodeBase : PermissionsItem, INotifyPropertyChanged
    {
        #region Protected constructors
        /// <summary>
        /// This constructor sets only Parent and leaves the base data to PermissionsItem's
        /// parameterless constructor.
        /// </summary>
        protected PermissionNodeBase(FolderNode parent)
        {
            this.Parent = parent;
        }

        protected PermissionNodeBase(FolderNode parent, SecurityPrincipalDetails principalDetails, PermissionsItem principalPermission) : base(principalDetails, principalPermission)
        {
            this.Parent = parent;
        }
        #endregion

        #region Public Properties

        public abstract bool HasGroupMembers { get; }

        public FolderNode Parent { get; protected set; }

        public bool Selected
        {
            get
            {
                return fhy(Switches.Selected);
            }
            set
            {
                // PropertyChanged is raised only when the value actually changes, so assigning the
                // same value again notifies no one.
                if (fhy(Switches.Selected) != value)
                {
                    fhz(Switches.Selected, value);
                    OnPropertyChanged(nameof(Selected));
                }
            }
        }

        /// <summary>
        /// This and the following forwarding properties read from Parent, so Parent must be
        /// non-null when they are accessed.
        /// </summary>
        public FolderNode.NodeState State
        {
            get
            {
                return Parent.State;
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

        public string OwnerSid
        {
            get
            {
                // Returns null when the parent has no owner principal.
                return Parent.OwnerPrincipal?.SidString;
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

        public bool IsGroup
        {
            get
            {
                return fhk().IsGroup;
            }
        }

        public bool HasParentGroupName
        {
            get
            {
                // A null name and an empty name both count as having no parent group.
                return !string.IsNullOrEmpty(ParentGroupName);
            }
        }

        /// <summary>
        /// This is static and simply inverts the global ApplyPermissionsColors setting.
        /// </summary>
        public static bool AreColorsDisabled
        {
            get
            {
                return !GlobalSettings.Instance.ApplyPermissionsColors;
            }
        }

        public string InheritanceDescription
        {
            get
            {
                if (!IsInherited)
                {
                    return GlobalStrings.NonInherited;
                }

                return GlobalStrings.Inherited;
            }
        }

        public int GroupMemberCount
        {
            get
            {
                // Returns 0 without touching GroupMembers when the item has no group members.
                if (!fhk().HasGroupMembers)
                {
                    return 0;
                }

                return fhk().GroupMembers.Count;
            }
        }

        public SolidColorBrush DescriptionBackGroundColor
        {
            get
            {
                return AccessClassifier.ajy(fhi(), fhg());
            }
        }

        public SolidColorBrush DescriptionForeGroundColor
        {
            get
            {
                // The foreground is derived from the computed background color, so the two always
                // stay paired.
                return AccessClassifier.ajz(DescriptionBackGroundColor.Color);
            }
        }
        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler? PropertyChanged;
        #endregion

        #region Comparison
        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The reference check is a shortcut; both operands are typed so that this is a plain
            // reference comparison.
            if (this == obj)
            {
                return true;
            }

            // If parameter cannot be cast to Object return false
            if (obj is not PermissionNodeBase other)
            {
                return false;
            }

            // Return true if the fields are equal
            return this.IsEquivalentTo(other);
        }

        protected bool IsEquivalentTo(PermissionNodeBase other)
        {
            // object.Equals handles the case where one or both parents are null.
            return base.fhr(other) && object.Equals(this.Parent, other.Parent);
        }

        public override int GetHashCode()
        {
            // The hash includes Parent, as Equals does, so equal entries produce equal hashes.
            return HashCode.Combine(base.GetHashCode(), this.Parent);
        }
        #endregion

        #region Protected functions
        public string BuildDescription(bool includeGroupMembers)
        {
            StringBuilder description = new StringBuilder();
            // The first four lines are always written: allow/deny with the account, the basic
            // permission, the scope and the inheritance.
            description.AppendLine($"{StringLookup.chd(-492089492)}{AllowDenyString}{StringLookup.chd(-492089504)}{AccountName}");
            description.AppendLine($"{StringLookup.chd(-492089477)}{BasicPermissionDescription}");
            description.AppendLine($"{StringLookup.chd(-492089598)}{ScopeString}");
            description.AppendLine($"{StringLookup.chd(-492089554)}{InheritanceDescription}");

            if (includeGroupMembers)
            {
                // Group members are listed only when includeGroupMembers is true and this is a
                // GroupPermissionNode that has members; all other entries get just the four lines.
                if (this is GroupPermissionNode groupNode)
                {
                    if (groupNode.HasGroupMembers)
                    {
                        description.AppendLine($"{StringLookup.chd(-492089552)}{groupNode.fhk().GroupMemberCount}{StringLookup.chd(-492089388)}");
                        foreach (SecurityPrincipalDetails member in groupNode.fhk().GroupMembers)
                        {
                            // Nested members get an extra marker after their account name; direct
                            // members get none.
                            string nestedMarker = (member.IsNestedMember) ? StringLookup.chd(-492089361) : string.Empty;
                            description.AppendLine($"{StringLookup.chd(-492089345)}{member.AccountName}{nestedMarker}{StringLookup.chd(-492109714)}{member.TypeString}{StringLookup.chd(-492101887)}");
                        }
                    }
                }
            }

            return description.ToString();
        }
        #endregion

        #region Private Functions
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Event args come from a factory; when there are no subscribers, nothing is raised.
            PropertyChanged?.Invoke(this, EventArgsFactory.cqv(propertyName));
        }
        #endregion
    }
}
