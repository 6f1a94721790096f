using System.Collections.Generic;
using System.Security.AccessControl;
using System.Windows.Media;
using PermissionsReporter.Strings;

namespace PermissionsReporter.Model;

/// <summary>
/// Represents a file that has been granted permissions that exceed a configured security threshold,
/// indicating over-exposed access.
/// </summary>
public struct FileOverExposedEntry(PermissionsItem permItem, FileSystemRights configuredThreshold)
{
    /// <summary>
    /// Gets the item with the over-exposed permissions that was found.
    /// </summary>
    public PermissionsItem PermissionItem { get; set; } = permItem;

    /// <summary>
    /// Gets the configured permission threshold, this will always be NTFS file system rights
    /// because the file over-exposed filter always operates against NTFS ACLs.
    /// </summary>
    public FileSystemRights ConfiguredThreshold { get; set; } = configuredThreshold;

    #region "Pass through helper properties"

    /// <summary>
    /// Gets the account name associated with the over-exposed permissions.
    /// </summary>
    public readonly string AccountName => PermissionItem?.AccountName ?? CommonStrings.Unknown;

    /// <summary>
    /// Gets the effective rights granted by the permission.
    /// </summary>
    public readonly FileSystemRights GrantedRights => PermissionItem?.GetRights() ?? FileSystemRights.Read;

    /// <summary>
    /// Gets the application scope of the permission.
    /// </summary>
    public readonly ApplyScope Scope => PermissionItem?.GetApplyScope() ?? ApplyScope.ThisFolderOnly;

    /// <summary>
    /// Gets a value indicating whether the access is inherited or explicitly assigned.
    /// </summary>
    public readonly bool IsInherited => PermissionItem?.IsInherited ?? false;

    /// <summary>
    /// If an ACE is an allow or deny ACE.
    /// </summary>
    public readonly bool? Allow => PermissionItem?.Allow;

    #endregion

    #region "Derived UI helper properties"

    /// <summary>
    /// Gets a string indicating whether the permission has been inherited from a parent folder.
    /// </summary>
    public readonly string InheritedString => IsInherited ? CommonStrings.Inherited : CommonStrings.NonInherited;


    /// <summary>
    /// Gets a human-friendly description of the configured threshold value.
    /// </summary>
    public readonly string ThresholdDescription => ConfiguredThreshold switch
    {
        FileSystemRights.Read => PropertyStrings.ThresholdReadOrGreater,
        FileSystemRights.Write => PropertyStrings.ThresholdWriteOrGreater,
        FileSystemRights.Modify => PropertyStrings.ThresholdModifyOrGreater,
        FileSystemRights.FullControl => "Full Control",
        _ => CommonStrings.Unknown
    };


    /// <summary>
    /// The colour comes from the granted rights and scope. A default struct with no item falls back
    /// to Read and ThisFolderOnly, so a colour is still computed. DescriptionForeGroundColor reads
    /// this brush's Color to choose contrasting text.
    /// </summary>
    public readonly SolidColorBrush BasicPermissionBackgroundColor => PermissionMapper.GetScopedRightsBrush(GrantedRights, Scope);

    /// <summary>
    /// Built from the same rights and scope as the background brush, so text and colour always
    /// agree. With no item it describes the Read and ThisFolderOnly fallbacks, while AccountName
    /// shows Unknown and AllowDenyString shows Unknown because Allow is null.
    /// </summary>
    public readonly string BasicPermissionDescription => PermissionMapper.GetBasicPermissionsDescription(GrantedRights, Scope);

    /// <summary>
    /// Gets a brush color that determines the foreground color to apply to the value in <see cref="BasicPermissionDescription"/> property,
    /// a contrast is used in that this value will be either in light or dark tones based on
    /// <see cref="BasicPermissionBackgroundColor"/> to ensure optimal readability.
    /// </summary>
    public readonly SolidColorBrush DescriptionForeGroundColor => PermissionMapper.GetBrushForColor(BasicPermissionBackgroundColor.Color);

    /// <summary>
    /// Gets the allow or deny string representation of the permission.
    /// </summary>
    public readonly string AllowDenyString => !Allow.HasValue ? CommonStrings.Unknown : Allow.Value ? CommonStrings.Allow : CommonStrings.Deny;

    /// <summary>
    /// Gets a human-readable description of the apply scope of the permission.
    /// </summary>
    public readonly string ScopeString => PermissionMapper.ScopeDescriptions.GetValueOrDefault(Scope, CommonStrings.Unknown);

    #endregion
}
