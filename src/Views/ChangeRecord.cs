/*
 * Holds one entry of a comparison result: the kind of change, the path it applies to and free text
 * describing it. TypeString turns the kind into a display label by passing it to
 * EnumHelper.GetEnumDescription, which can read the LocalizedDescription attribute on each enum
 * member.
 */
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;

namespace Views;

public sealed class ChangeRecord : ObservableObject
{
    /// <summary>
    /// The enum is backed by byte, so each value takes one byte. Every member carries a
    /// LocalizedDescription that pairs an EnumStrings resource key with the resource type. The
    /// members group into folder, permission, group member and statistics changes.
    /// </summary>
    public enum ChangeType : byte
    {
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeFolderNoChange), typeof(EnumStrings))]
        FolderNoChange,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeFolderAdded), typeof(EnumStrings))]
        FolderAdded,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeFolderRemoved), typeof(EnumStrings))]
        FolderRemoved,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeFolderInheritanceAdded), typeof(EnumStrings))]
        FolderInheritanceAdded,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeFolderInheritanceRemoved), typeof(EnumStrings))]
        FolderInheritanceRemoved,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeFolderOwnerChanged), typeof(EnumStrings))]
        FolderOwnerChanged,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypePermissionNoChange), typeof(EnumStrings))]
        PermissionNoChange,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypePermissionAdded), typeof(EnumStrings))]
        PermissionAdded,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypePermissionRemoved), typeof(EnumStrings))]
        PermissionRemoved,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeGroupMemberRemoved), typeof(EnumStrings))]
        GroupMemberRemoved,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeGroupMemberAdded), typeof(EnumStrings))]
        GroupMemberAdded,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeStatsFolderCountChanged), typeof(EnumStrings))]
        StatsFolderCountChanged,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeStatsFileCountChanged), typeof(EnumStrings))]
        StatsFileCountChanged,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeStatsDataSizeChanged), typeof(EnumStrings))]
        StatsDataSizeChanged,
        [LocalizedDescription(nameof(EnumStrings.ChangeTypeStatsPermissionCountChanged), typeof(EnumStrings))]
        StatsPermissionCountChanged
    }

    /// <summary>
    /// Defaults to FolderNoChange, the first member with value zero, until Type is assigned.
    /// </summary>
    private ChangeType _Type;
    /// <summary>
    /// Path and Description start as empty strings, so a new record exposes no null here until a
    /// setter assigns one.
    /// </summary>
    private string _Path = string.Empty;
    private string _Description = string.Empty;

    public ChangeRecord()
    {
    }

    public ChangeType Type
    {
        get => _Type;
        set => _Type = value;
    }
    public string Path
    {
        get => _Path;
        set => _Path = value;
    }
    public string Description
    {
        get => _Description;
        set => _Description = value;
    }
    /// <summary>
    /// Computed on every read from the current Type and never stored, so it always reflects the
    /// latest Type value.
    /// </summary>
    public string TypeString => EnumHelper.GetEnumDescription(Type);
}
