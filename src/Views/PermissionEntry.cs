/*
 * A value type holding one permission entry for display, copied from a PermissionsItem together
 * with an InclusionDifferenceReason. The constructor assigns through the setters, so account and
 * SID text pass through StringCache before they are stored. Text properties map the stored values
 * to localized strings and fall back to Unknown for null or unmatched values. Colors and the basic
 * description come from BrushHelper, using the current rights and scope.
 */
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Windows.Media;

namespace Views;

public struct PermissionEntry
{
    /// <summary>
    /// None and any unlisted value render as Unknown in ReasonString.
    /// </summary>
    public enum InclusionDifferenceReason : byte
    {
        None,
        PermissionsLessThanParent,
        PermissionsMoreThanParent
    }

    private InclusionDifferenceReason _inclusionDiffReason;

    private ApplyScope _applyScope;

    /// <summary>
    /// Null means the allow/deny state is unknown, and AllowDenyString shows it as Unknown.
    /// </summary>
    private bool? _allow;

    private bool _isInherited;

    private FileSystemRights _rights;

    private string _accountName;

    private string _sidString;

    public PermissionEntry(InclusionDifferenceReason reason, PermissionsItem item)
    {
        // Assigning through the properties rather than the fields routes the name and SID through
        // their setters' StringCache calls.
        InclusionDiffReason = reason;
        AccountName = item.AccountName;
        SidString = item.SidString;
        SetApplyScope(item.fih());
        SetRights(item.fij());
        Allow = item.Allow;
        IsInherited = item.IsInherited;
    }

    public InclusionDifferenceReason InclusionDiffReason
    {
        readonly get
        {
            return _inclusionDiffReason;
        }
        set
        {
            _inclusionDiffReason = value;
        }
    }

    public readonly ApplyScope GetApplyScope()
    {
        return _applyScope;
    }

    public void SetApplyScope(ApplyScope scope)
    {
        _applyScope = scope;
    }

    public bool? Allow
    {
        readonly get
        {
            return _allow;
        }
        set
        {
            _allow = value;
        }
    }

    public bool IsInherited
    {
        readonly get
        {
            return _isInherited;
        }
        set
        {
            _isInherited = value;
        }
    }

    public readonly FileSystemRights GetRights()
    {
        return _rights;
    }

    public void SetRights(FileSystemRights rights)
    {
        _rights = rights;
    }

    public string GetInheritanceText()
    {
        if (!IsInherited)
        {
            return PermissionsReporter.Strings.CommonStrings.NonInherited;
        }
        return PermissionsReporter.Strings.CommonStrings.Inherited;
    }

    public string AccountName
    {
        readonly get
        {
            // Returns an empty string instead of null, so a default struct yields empty text.
            return _accountName ?? string.Empty;
        }
        set
        {
            // Stores whatever the Account-category StringCache returns for the value; the SID
            // setter uses its own Sid category.
            _accountName = StringCache.GetInstance(StringCacheCategory.Account, 255).Intern(value);
        }
    }

    public string SidString
    {
        readonly get
        {
            return _sidString ?? string.Empty;
        }
        set
        {
            _sidString = StringCache.GetInstance(StringCacheCategory.Sid, 255).Intern(value);
        }
    }

    public readonly string ReasonString
    {
        get
        {
            return InclusionDiffReason switch
            {
                InclusionDifferenceReason.PermissionsLessThanParent => PermissionsReporter.Strings.PropertyStrings.DiffReasonOnlyOnParent,
                InclusionDifferenceReason.PermissionsMoreThanParent => PermissionsReporter.Strings.PropertyStrings.DiffReasonNotOnParent,
                _ => PermissionsReporter.Strings.CommonStrings.Unknown,
            };
        }
    }

    public readonly SolidColorBrush BasicPermissionBackgroundColor => BrushHelper.cox(GetRights(), GetApplyScope());

    public readonly string BasicPermissionDescription => BrushHelper.cpj(GetRights(), GetApplyScope());

    /// <summary>
    /// Derived from the computed background color, so each read also recomputes the background
    /// brush.
    /// </summary>
    public readonly SolidColorBrush DescriptionForeGroundColor => BrushHelper.coy(BasicPermissionBackgroundColor.Color);

    public readonly string AllowDenyString
    {
        get
        {
            if (!Allow.HasValue)
            {
                return PermissionsReporter.Strings.CommonStrings.Unknown;
            }
            // Allow has a value at this point, so false gives Deny and true gives Allow.
            if (!Allow.GetValueOrDefault())
            {
                return PermissionsReporter.Strings.CommonStrings.Deny;
            }
            return PermissionsReporter.Strings.CommonStrings.Allow;
        }
    }

    /// <summary>
    /// Scopes missing from BrushHelper.coq show as Unknown.
    /// </summary>
    public readonly string ScopeString => BrushHelper.coq.GetValueOrDefault(GetApplyScope(), PermissionsReporter.Strings.CommonStrings.Unknown);
}
