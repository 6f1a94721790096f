using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;

namespace FolderTree
{
	/// <summary>
	/// Represents an individual ACE (model), containing the basic information we would need to compare it to other ACEs
	/// </summary>
	public sealed class PermissionNode : PermissionsItem, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Initializes a new instance of the PermissionNode class
		/// </summary>
		/// <param name="parent">The folder node that owns this entry</param>
		public PermissionNode(FolderNode parent)
		{
			// Parent must be set before FullPath, Owner, Modified, Depth, FolderVectorSmall or
			// IsNestedMember is read; they dereference it with the null-forgiving operator.
			Parent = parent;
			// This goes through the setter, so a notification is raised only if the stored switch
			// differs; no group members exist yet, so nothing cascades.
			IsNodeVisible = true;
		}
		/// <summary>
		/// Initializes a new instance of the PermissionNode class from a security principal and an existing permissions item
		/// </summary>
		/// <param name="parent">The folder node that owns this entry</param>
		/// <param name="details">The security principal details</param>
		/// <param name="source">The permissions item to copy from</param>
		public PermissionNode(FolderNode parent, SecurityPrincipalDetails details, PermissionsItem source) : base(details, source)
		{
			Parent = parent;
			ApplySecurityPrincipal(details);
			IsNodeVisible = true;
		}
		/// <summary>
		/// Gets the default background brush
		/// </summary>
		public static SolidColorBrush DefaultBrush()
		{
			return ThemeResources.GetCurrent().DefaultBackground;
		}
		/// <summary>
		/// Gets the background brush for full control permissions
		/// </summary>
		public static SolidColorBrush FullControlBrush()
		{
			return ThemeResources.GetCurrent().FullControlBackground;
		}
		/// <summary>
		/// Gets the background brush for special permissions
		/// </summary>
		public static SolidColorBrush SpecialBrush()
		{
			return ThemeResources.GetCurrent().SpecialBackground;
		}
		/// <summary>
		/// Gets the background brush for write permissions
		/// </summary>
		public static SolidColorBrush WriteBrush()
		{
			return ThemeResources.GetCurrent().WriteBackground;
		}
		/// <summary>
		/// Gets the background brush for read permissions
		/// </summary>
		public static SolidColorBrush ReadBrush()
		{
			return ThemeResources.GetCurrent().ReadBackground;
		}
		/// <summary>
		/// Gets or sets the tracking list of group members
		/// </summary>
		public List<PermissionNode> GroupMemberNodes { get { return m_GroupMemberNodes ??= []; } }
		/// <summary>
		/// Created lazily by GroupMemberNodes. GroupMemberCount and IsSameAs read the field
		/// directly, so counting or comparing never allocates a list.
		/// </summary>
		private List<PermissionNode>? m_GroupMemberNodes;
		/// <inheritdoc/>
		public FolderNode? Parent
		{
			get { return m_Parent; }
			set { m_Parent = value; }
		}
		private FolderNode? m_Parent;
		/// <summary>
		/// Gets or sets the tracking value for whether the node is visible or not
		/// </summary>
		public bool IsNodeVisible
		{
			get { return GetSwitch(Switches.IsVisible); }
			set
			{
				bool newValue = value;
				// Acting only on a real change stops repeated notifications and keeps the cascade
				// from re-walking members whose value already matches.
				if (GetSwitch(Switches.IsVisible) != newValue)
				{
					SetSwitch(Switches.IsVisible, newValue);
					// Members follow this entry's visibility, so hiding a group entry hides every
					// nested member, and each member cascades to its own members in turn.
					if (HasGroupMembers)
						GroupMemberNodes.ForEach(e => { e.IsNodeVisible = newValue; });
					// NestingStateVisibility and NodeVisibility, which reads this switch, are both
					// announced here.
					OnPropertyChanged(nameof(NestingStateVisibility));
					OnPropertyChanged(nameof(NodeVisibility));
				}
			}
		}
		/// <inheritdoc/>
		public string FullPath { get { return Parent!.FullPath; } }
		/// <inheritdoc/>
		public string Owner { get { return Parent!.Owner; } }
		/// <inheritdoc/>
		public DateTime? Modified { get { return Parent!.Modified; } }
		/// <inheritdoc/>
		public int Depth { get { return Parent!.Depth; } }
		/// <summary>
		/// Returns whether this node has group members in its members list or not
		/// </summary>
		public bool HasGroupMembers { get { return GroupMemberCount > 0; } }
		/// <summary>
		/// Gets the total number of group member nodes
		/// </summary>
		public int GroupMemberCount { get { return m_GroupMemberNodes?.Count ?? 0; } }
		/// <summary>
		/// Gets the visibility state for the nesting level
		/// </summary>
		public Visibility NestingStateVisibility { get { return IsNestedMember ? Visibility.Visible : Visibility.Collapsed; } }
		/// <summary>
		/// Returns whether this member is nested ,member, or not
		/// </summary>
		public bool IsNestedMember
		{
			get
			{
				// Finds the first sibling entry in the same folder whose member list holds this
				// node. Contains uses the Equals override, so an equal but distinct node also
				// matches. The search costs entries × members on every read.
				PermissionNode? topLevelParent = null;
				for(int i = 0; i < Parent!.PermissionsNodes.Count; i++)
				{
					var current = Parent.PermissionsNodes[i];
					if (current.HasGroupMembers && current.GroupMemberNodes.Contains(this))
					{
						topLevelParent = current;
						break;
					}
				}
				// Nested means the owning entry's account differs from ParentGroupName. Example: a
				// member listed under "Admins" with ParentGroupName "Admins" is direct; with
				// ParentGroupName "Helpdesk" it is nested. A node under no entry is never nested.
				return (topLevelParent is not null && topLevelParent.AccountName != ParentGroupName);
			}
		}
		/// <inheritdoc/>
		public string FolderVectorSmall { get { return Parent!.FolderVectorSmall; } }
		/// <summary>
		/// Gets the Visibility for the parent group display
		/// </summary>
		public Visibility ParentGroupVisibility { get { return string.IsNullOrEmpty(ParentGroupName) ? Visibility.Collapsed : Visibility.Visible; } }
		/// <summary>
		/// Gets the visibility for the node
		/// </summary>
		public Visibility NodeVisibility { get { return (IsNodeVisible && Parent!.IsNodeVisible) ? Visibility.Visible : Visibility.Collapsed; } }
		/// <summary>
		/// Gets the nesting state
		/// </summary>
		public string NestingState { get { return IsNestedMember ? PermsCode.PermsLocalization.LoggingString(182) : PermsCode.PermsLocalization.LoggingString(181); } }
		/// <summary>
		/// Gets the description of whether this permission is inherited or not
		/// </summary>
		public string InheritanceDescription { get { return IsInherited ? PermsCode.PermsLocalization.LoggingString(58) : PermsCode.PermsLocalization.LoggingString(183); } }
		/// <summary>
		/// Gets a yes/no description of whether the permission is inherited or not
		/// </summary>
		public string InheritanceYesNo { get { return IsInherited ? PermsCode.PermsLocalization.LoggingString(97) : PermsCode.PermsLocalization.LoggingString(98); } }
		/// <summary>
		/// Gets the folder toggle visibility state
		/// </summary>
		public static Visibility FolderToggleVisibility
		{
			get
			{
				return GlobalSettings.Instance.ApplyPermissionsColors ? Visibility.Collapsed : Visibility.Visible;
			}
		}
		/// <summary>
		/// Gets the brush to use for the row background
		/// </summary>
		public static SolidColorBrush RowBackgroundBrush
		{
			get
			{
				// With permission colours on, rows use plain white so the per-entry
				// DescriptionBackGroundColor shows the access level. A new brush is created on
				// each read.
				if (GlobalSettings.Instance.ApplyPermissionsColors)
					return new SolidColorBrush(Colors.White);
				return ThemeHost.Theme.MarkerBrush;
			}
		}
		/// <summary>
		/// Gets a SolidColorBrush color to use for the background return for the basic toggle
		/// </summary>
		public SolidColorBrush DescriptionBackGroundColor
		{
			// Recomputed on every read from the current setting and theme; RaiseStateChanged makes
			// bindings read it again.
			get { return BrushForPermissions(ExtractBasicPermissions()); }
		}
		/// <summary>
		/// Gets the large vector image
		/// </summary>
		public string ImageVectorLarge
		{
			get
			{
				switch(GetSecurityPrinicpalDetails().Type)
				{
					case SecurityPrincipalDetails.PrincipalType.User:
						return ThemeHost.Theme.IsDark ? "Objects64_User_Grey_Gradient" : "Objects64_User_Standard_Gradient";
					case SecurityPrincipalDetails.PrincipalType.Group:
						return ThemeHost.Theme.IsDark ? "Objects64_Users_Grey_Gradient" : "Objects64_Users_Standard_Gradient";
					case SecurityPrincipalDetails.PrincipalType.Containers:
						return ThemeHost.Theme.IsDark ? "Objects64_VisualFolder_Grey_Gradient" : "Objects64_VisualFolder_Standard_Gradient";
					case SecurityPrincipalDetails.PrincipalType.Computer:
						return ThemeHost.Theme.IsDark ? "Objects64_User_Grey_Gradient" : "Objects64_User_Standard_Gradient";
					case SecurityPrincipalDetails.PrincipalType.ExchangeAdministrative:
						return ThemeHost.Theme.IsDark ? "Objects64_Mail_Grey_Gradient" : "Objects64_Mail_Standard_Gradient";
					default:
						return "Objects64_Users_Standard_Gradient";
				}
			}
		}
		/// <summary>
		/// Gets the small vector image
		/// </summary>
		public string ImageVectorSmall
		{
			get
			{
				switch (GetSecurityPrinicpalDetails().Type)
				{
					case SecurityPrincipalDetails.PrincipalType.User:
						return ThemeHost.Theme.IsDark ? "Objects32_User_Grey_Gradient" : "Objects32_User_Standard_Gradient";
					case SecurityPrincipalDetails.PrincipalType.Group:
						return ThemeHost.Theme.IsDark ? "Objects32_Users_Grey_Gradient" : "Objects32_Users_Standard_Gradient";
					case SecurityPrincipalDetails.PrincipalType.Containers:
						return ThemeHost.Theme.IsDark ? "Objects32_VisualFolder_Grey_Gradient" : "Objects32_VisualFolder_Standard_Gradient";
					case SecurityPrincipalDetails.PrincipalType.Computer:
						return ThemeHost.Theme.IsDark ? "Objects32_User_Grey_Gradient" : "Objects32_User_Standard_Gradient";
					case SecurityPrincipalDetails.PrincipalType.ExchangeAdministrative:
						return ThemeHost.Theme.IsDark ? "Objects32_Mail_Grey_Gradient" : "Objects32_Mail_Grey_Standard";
					default:
						return "Objects32_Users_Standard_Gradient";
				}
			}
		}
		#region INotifyPropertyChanged Members
		/// <summary>
		/// Raised when a property value changes
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
		#endregion
		/// <summary>
		/// Notifies interested parties for updates
		/// </summary>
		public void RaiseStateChanged()
		{
			// Raised by name only; call this after the colour setting or theme changes so bound
			// brushes refresh.
			OnPropertyChanged("MarkerBrush");
			OnPropertyChanged(nameof(DescriptionBackGroundColor));
		}
		/// <inheritdoc/>
		public override bool Equals(object? obj)
		{
			if (obj is null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			// Requires the exact same runtime type, so a PermissionsItem that is not a
			// PermissionNode is never equal.
			if (obj.GetType() != GetType())
				return false;
			return IsSameAs((PermissionNode)obj);
		}

		/// <summary>
		/// Implementation of equals
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		protected bool IsSameAs(PermissionNode other)
		{
			// Member lists are compared element by element in order, so SortGroupMembers affects
			// equality. Parents are compared with object.Equals.
			return base.Equals(other) &&
				IsNodeVisible == other.IsNodeVisible &&
				HasGroupMembers.Equals(other.HasGroupMembers) &&
				(!HasGroupMembers && !other.HasGroupMembers || (HasGroupMembers && other.HasGroupMembers && m_GroupMemberNodes!.SequenceEqual(other.m_GroupMemberNodes!))) &&
				object.Equals(Parent, other.Parent);
		}
		/// <inheritdoc/>
		public override int GetHashCode()
		{
			return HashCode.Combine(GetApplyScope(), Allow, GetRights(), IsInherited, GetSecurityPrinicpalDetails(), IsNodeVisible, GroupMemberCount, Parent);
		}
		/// <summary>
		/// Gets the background color to use for a node based on a list of basic permission types
		/// </summary>
		/// <param name="basicPermissions">The basic permissions to use to find appropriate color</param>
		/// <returns>A brush to use</returns>
		public static SolidColorBrush BrushForPermissions(List<BasicPermissionType> basicPermissions)
		{
			// The order of checks sets precedence, and the first match wins. Example: [Read,
			// Write] gets the write brush, and [Read, FullControl] gets full control. An empty
			// list, or one with none of the listed types, falls through to the special brush.
			if (!GlobalSettings.Instance.ApplyPermissionsColors)
				return DefaultBrush();
			// If there is a FC right/access it should get the 'strongest' color, but this wouldnt not account for FC with inherited deny
			if (basicPermissions.Contains(BasicPermissionType.FullControl))
				return FullControlBrush();
			// If there is a Special we need to know of any inheritance values present to be sure what the actual color values should be
			if (basicPermissions.Contains(BasicPermissionType.Special))
				return SpecialBrush();
			// If there is a Write permission we need to know of any inheritance values present to be sure what the actual color values should be
			if (basicPermissions.Contains(BasicPermissionType.Write) || basicPermissions.Contains(BasicPermissionType.Modify))
				return WriteBrush();
			// If there is a Read right/access it should get the 'weakest' color, as highly privileged users may have a higher color value, but this wouldnt not account for FC with inherited deny
			if (basicPermissions.Contains(BasicPermissionType.ListFolder) || basicPermissions.Contains(BasicPermissionType.Read) || basicPermissions.Contains(BasicPermissionType.ReadAndExecute))
				return ReadBrush();
			return SpecialBrush();
		}
		/// <summary>
		/// Used to sort out the internal group nodes
		/// </summary>
		public void SortGroupMembers()
		{
			if (HasGroupMembers)
				GroupMemberNodes.Sort((x, y) => { return string.CompareOrdinal(x.DisplayName, y.DisplayName); });
		}
		/// <summary>
		/// Extracts a multi-line string of ACEs represented in this node (including nested permissions)
		/// </summary>
		/// <param name="shouldRecurse">Flag indicating whether we should include nested members or not in the listing</param>
		/// <returns>A string that is multiple lines with CRLFs between entries.</returns>
		public string BuildDescription(bool shouldRecurse)
		{
			var sb = new System.Text.StringBuilder();
			// Doubled braces in the interpolated string emit literal braces, e.g. "Account:
			// {Admins}".
			sb.AppendLine($"Allow/Deny: {{{AllowDenyString}}}, Account: {{{AccountName}}}, Inheritance: {{{InheritanceDescription}}}, Rights: {{{BasicPermissionDescription}}}, Scope: {{{ScopeString}}}");
			if (shouldRecurse && HasGroupMembers)
			{
				foreach (var member in GroupMemberNodes)
				{
					// Members are described with shouldRecurse false, so only one level is listed.
					// Each member line is prefixed with a tab and ended by the member's own
					// AppendLine.
					sb.Append($"\t{member.BuildDescription(false)}");
				}
			}
			return sb.ToString();
		}
		/// <summary>
		/// Raises the PropertyChanged event
		/// </summary>
		/// <param name="propertyName">The name of the property that changed</param>
		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
	}
}
