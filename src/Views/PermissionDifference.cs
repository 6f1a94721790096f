/*
 * Holds one permission entry that differs between a folder and its parent. It is copied from a
 * PermissionsItem together with the reason for the difference, and it exposes display text and
 * brushes for binding, derived from its rights, scope, allow flag and inheritance. Account names
 * and SID strings are interned through per-category string caches, so equal values share one
 * string instance.
 */
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Windows.Media;

namespace Views;

public struct PermissionDifference
{
    public enum InclusionDifferenceReason : byte
    {
        None = 0,
        PermissionsLessThanParent,
        PermissionsMoreThanParent
    }

    private ApplyScope applyScope;
    private FileSystemRights fileSystemRights;

    public PermissionDifference(InclusionDifferenceReason reason, PermissionsItem item)
    {
        this.InclusionDiffReason = reason;
        AccountName = item.AccountName;
        SidString = item.SidString;
        SetApplyScope(item.GetApplyScope());
        SetFileSystemRights(item.GetRights());
        Allow = item.Allow;
        IsInherited = item.IsInherited;
    }

    public InclusionDifferenceReason InclusionDiffReason { get; set; }

    public readonly ApplyScope GetApplyScope() { return applyScope; }
    public void SetApplyScope(ApplyScope value) { applyScope = value; }

    public bool? Allow { get; set; }
    public bool IsInherited { get; set; }

    public readonly FileSystemRights GetFileSystemRights() { return fileSystemRights; }
    public void SetFileSystemRights(FileSystemRights value) { fileSystemRights = value; }

    public string GetInheritanceString()
    {
        return IsInherited
        ? CommonStrings.Inherited
        : CommonStrings.NonInherited;
    }

    /// <summary>
    /// A read returns an empty string when no value has been set, as in a default-constructed
    /// struct.
    /// </summary>
    public string AccountName { readonly get => field ?? string.Empty; set => field = StringCache.GetInstance(StringCacheCategory.TrusteeName).Intern(value); }
    public string SidString { readonly get => field ?? string.Empty; set => field = StringCache.GetInstance(StringCacheCategory.TrusteeSid).Intern(value); }

    public readonly string ReasonString
    {
        get
        {
            // LessThanParent shows as found only on the parent and MoreThanParent as not on the
            // parent; None and any other value show as unknown.
            return InclusionDiffReason switch
            {
                InclusionDifferenceReason.PermissionsLessThanParent => PropertyStrings.DiffReasonOnlyOnParent,
                InclusionDifferenceReason.PermissionsMoreThanParent => PropertyStrings.DiffReasonNotOnParent,
                _ => CommonStrings.Unknown,
            };
        }
    }

    public readonly SolidColorBrush BasicPermissionBackgroundColor => PermissionMapper.GetScopedRightsBrush(GetFileSystemRights(), GetApplyScope());
    public readonly string BasicPermissionDescription => PermissionMapper.GetBasicPermissionsDescription(GetFileSystemRights(), GetApplyScope());

    /// <summary>
    /// The text brush is derived from the color of the background brush through PermissionMapper.
    /// </summary>
    public readonly SolidColorBrush DescriptionForeGroundColor => PermissionMapper.GetBrushForColor(BasicPermissionBackgroundColor.Color);
    public readonly string AllowDenyString
    {
        get
        {
            // A null Allow value shows as unknown rather than as allow or deny.
            if (!Allow.HasValue)
            {
                return CommonStrings.Unknown;
            }
            return Allow.Value
            ? CommonStrings.Allow
            : CommonStrings.Deny;
        }
    }

    /// <summary>
    /// A scope that is missing from the description table shows as unknown.
    /// </summary>
    public readonly string ScopeString => PermissionMapper.ScopeDescriptions.GetValueOrDefault(GetApplyScope(), CommonStrings.Unknown);
}
