/*
 * Holds one entry of a permissions comparison: a change category, the affected path and a
 * free-text description, plus two strings derived for display. TypeString reads the category's
 * Description attribute text through EnumHelper. VectorChangeType maps the category to a resource
 * key name and appends "_Dark" when the theme service reports a dark theme.
 */
using System;
using System.ComponentModel;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;

namespace Reporting;

public sealed class Change : ObservableObject
{
	/// <summary>
	/// Stored as a byte; the Description text on each member is what TypeString passes on for
	/// display.
	/// </summary>
	public enum ChangeType : byte
	{
		[Description( "Folder not changed" )]
		FolderNoChange,

		[Description( "Folder added" )]
		FolderAdded,

		[Description( "Folder removed" )]
		FolderRemoved,

		[Description( "Folder inheritance added" )]
		FolderInheritanceAdded,

		[Description( "Folder inheritance removed" )]
		FolderInheritanceRemoved,

		[Description( "Folder owner changed" )]
		FolderOwnerChanged,

		[Description( "Permission not changed" )]
		PermissionNoChange,

		[Description( "Permission added" )]
		PermissionAdded,

		[Description( "Permission removed" )]
		PermissionRemoved,

		[Description( "Group member removed" )]
		GroupMemberRemoved,

		[Description( "Group member added" )]
		GroupMemberAdded
	}

	private ChangeType mType;
	/// <summary>
	/// Path and Description start as empty strings, so a new instance never reports null unless a
	/// setter assigns it.
	/// </summary>
	private string mPath = String.Empty;
	private string mDescription = String.Empty;

	public ChangeType Type
	{
		get => mType;
		set => mType = value;
	}

	public string Path
	{
		get => mPath;
		set => mPath = value;
	}

	public string Description
	{
		get => mDescription;
		set => mDescription = value;
	}

	public string TypeString => EnumHelper.GetEnumDescription( Type, false );

	/// <summary>
	/// Recomputed on every read, so the key follows the current theme; for example FolderAdded
	/// under a dark theme yields "ChangeTypeFolderAdded_Dark". A value outside the declared
	/// members, such as a cast byte, reaches the discard arm and throws ArgumentException.
	/// </summary>
	public string VectorChangeType
	{
		get
		{
			string colorSuffix = ThemeService.Instance.IsDark
									 ? "_Dark"
									 : String.Empty;

			return Type switch
				   {
					   ChangeType.FolderNoChange => "ChangeTypeFolder_Normal" + colorSuffix,
					   ChangeType.FolderAdded => "ChangeTypeFolderAdded" + colorSuffix,
					   ChangeType.FolderRemoved => "ChangeTypeFolderRemoved" + colorSuffix,
					   ChangeType.FolderInheritanceAdded => "ChangeTypeFolderInheritance" + colorSuffix,
					   ChangeType.FolderInheritanceRemoved => "ChangeTypeFolderInheritanceRemoved" + colorSuffix,
					   ChangeType.FolderOwnerChanged => "ChangeTypeFolderOwnerChanged" + colorSuffix,
					   ChangeType.PermissionNoChange => "ChangeTypeAce_Normal" + colorSuffix,
					   ChangeType.PermissionAdded => "ChangeTypeAceAdded" + colorSuffix,
					   ChangeType.PermissionRemoved => "ChangeTypeAceRemoved" + colorSuffix,
					   ChangeType.GroupMemberRemoved => "ChangeTypeGroupMemberRemoved" + colorSuffix,
					   ChangeType.GroupMemberAdded => "ChangeTypeGroupMemberAdded" + colorSuffix,
					   _ => throw new ArgumentException( "Invalid change type" )
				   };
		}
	}
}
