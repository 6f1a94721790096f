/*
 * Describes one folder, permission or group-member change for display: Type selects the kind of
 * change, Path and Description hold its text, and the two read-only properties derive display
 * values from Type on every read. TypeString returns the label EnumHelper produces for Type, and
 * VectorChangeType picks a string-table entry per change kind, adapted to the current light or
 * dark palette.
 */
using System;
using System.ComponentModel;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;

namespace Permissions.Views;

public sealed class PermissionChange : ObservableObject
{
	/// <summary>
	/// Neither TypeString nor VectorChangeType is stored; both are recomputed from this value each
	/// time they are read, and an unset Type is FolderNoChange (0).
	/// </summary>
	public ChangeType Type { get; set; }

	public string Path
	{
		get
		{
			return this.path;
		}
		set
		{
			this.path = value;
		}
	}

	public string Description { get; set; } = string.Empty;

	public string TypeString
	{
		get
		{
			return EnumHelper.GetEnumDescription(this.Type, false);
		}
	}

	public string VectorChangeType
	{
		get
		{
			// In a dark palette "-White" is appended to whichever entry the switch picks, while a
			// light palette leaves the entry unchanged.
			string suffix = PaletteManager.Current.IsDark ? "-White" : string.Empty;
			string text;
			switch (this.Type)
			{
			case ChangeType.FolderNoChange:
				text = StringTable.GetString(-1438999380) + suffix;
				break;
			case ChangeType.FolderAdded:
				text = StringTable.GetString(-1438999420) + suffix;
				break;
			case ChangeType.FolderRemoved:
				text = StringTable.GetString(-1438999303) + suffix;
				break;
			case ChangeType.FolderInheritanceAdded:
				text = StringTable.GetString(-1438999343) + suffix;
				break;
			case ChangeType.FolderInheritanceRemoved:
				text = StringTable.GetString(-1438999356) + suffix;
				break;
			case ChangeType.FolderOwnerChanged:
				text = StringTable.GetString(-1438999490) + suffix;
				break;
			case ChangeType.PermissionNoChange:
				text = StringTable.GetString(-1438999535) + suffix;
				break;
			case ChangeType.PermissionAdded:
				text = StringTable.GetString(-1438999541) + suffix;
				break;
			case ChangeType.PermissionRemoved:
				text = StringTable.GetString(-1438999456) + suffix;
				break;
			case ChangeType.GroupMemberRemoved:
				text = StringTable.GetString(-1438999460) + suffix;
				break;
			case ChangeType.GroupMemberAdded:
				text = StringTable.GetString(-1438999113) + suffix;
				break;
			// All eleven named members have a case, so only a value cast from outside the range 0
			// to 10 reaches this throw.
			default:
				throw new ArgumentException(StringTable.GetString(-1438999125));
			}
			return text;
		}
	}

	/// <summary>
	/// Starts empty, so Path reads as an empty string rather than null until it is assigned.
	/// </summary>
	private string path = string.Empty;

	/// <summary>
	/// Byte-backed with values 0 to 10 in declaration order, so reordering members changes stored
	/// numbers; each Description text is what the enum members carry for TypeString.
	/// </summary>
	public enum ChangeType : byte
	{
		[Description("Folder not changed")]
		FolderNoChange,
		[Description("Folder added")]
		FolderAdded,
		[Description("Folder removed")]
		FolderRemoved,
		[Description("Folder inheritance added")]
		FolderInheritanceAdded,
		[Description("Folder inheritance removed")]
		FolderInheritanceRemoved,
		[Description("Folder owner changed")]
		FolderOwnerChanged,
		[Description("Permission not changed")]
		PermissionNoChange,
		[Description("Permission added")]
		PermissionAdded,
		[Description("Permission removed")]
		PermissionRemoved,
		[Description("Group member removed")]
		GroupMemberRemoved,
		[Description("Group member added")]
		GroupMemberAdded
	}
}
