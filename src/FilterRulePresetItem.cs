/*
 * Wraps a FilterRulePreset value for display in a list, working out its description and a flag
 * once at construction. GetAllPresets builds the fixed list of items, and ToString returns the
 * description so list controls can show it directly.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using PermissionsReporter.Model;

public sealed class FilterRulePresetItem
{
    private readonly FilterRulePreset _preset;
    private readonly string _description;
    private readonly bool _requiresActiveDirectoryScan;

    public FilterRulePresetItem(FilterRulePreset preset)
    {
        _preset = preset;
        // Both values are computed once here, so later reads of Description and IsRecommended just
        // return the stored fields.
        _description = GetDescription(preset);
        _requiresActiveDirectoryScan = RequiresActiveDirectoryScan(preset);
    }

    public FilterRulePreset GetPreset() => _preset;

    public string Description => _description;

    /// <summary>
    /// Returns the flag from RequiresActiveDirectoryScan, which is true only for the folder presets
    /// matched in its switch.
    /// </summary>
    public bool IsRecommended() => _requiresActiveDirectoryScan;

    public static IReadOnlyList<FilterRulePresetItem> GetAllPresets()
    {
        // Builds a new array of 16 new items on each call, in this order; the first four are the
        // ones flagged by RequiresActiveDirectoryScan.
        return new[]
        {
            new FilterRulePresetItem(FilterRulePreset.FoldersNotInheritingPermissions),
            new FilterRulePresetItem(FilterRulePreset.FoldersWithPermissionsNotMatchingParent),
            new FilterRulePresetItem(FilterRulePreset.FoldersWithInconsistentInheritedPermissions),
            new FilterRulePresetItem(FilterRulePreset.FoldersWithStaleInheritedPermissions),
            new FilterRulePresetItem(FilterRulePreset.NonInheritedPermissions),
            new FilterRulePresetItem(FilterRulePreset.PermissionsExplicitlyAllowingAccess),
            new FilterRulePresetItem(FilterRulePreset.PermissionsExplicitlyDenyingAccess),
            new FilterRulePresetItem(FilterRulePreset.PermissionsUnresolvedAccounts),
            new FilterRulePresetItem(FilterRulePreset.PermissionsDisabledAccounts),
            new FilterRulePresetItem(FilterRulePreset.PermissionsExplicitlyReferencingUsers),
            new FilterRulePresetItem(FilterRulePreset.PermissionsExplicitlyReferencingGroups),
            new FilterRulePresetItem(FilterRulePreset.PermissionsNotWellKnownSids),
            new FilterRulePresetItem(FilterRulePreset.PermissionsAllowingFullControlEveryone),
            new FilterRulePresetItem(FilterRulePreset.PermissionsAllowingLocalAdminAccounts),
            new FilterRulePresetItem(FilterRulePreset.PermissionsAllowingDomainAdminAccounts),
            new FilterRulePresetItem(FilterRulePreset.PermissionsReferencingServiceAccounts)
        };
    }

    private static string GetDescription(FilterRulePreset preset)
    {
        // Finds the enum field with the same name as the value; a value that matches no single
        // named member has no field, so fieldInfo is null.
        var fieldInfo = preset.GetType().GetField(preset.ToString());
        var attribute = fieldInfo?.GetCustomAttribute<DescriptionAttribute>();
        // Without a Description attribute, or without a matching field, the enum's own name is
        // returned instead.
        return attribute?.Description ?? preset.ToString();
    }

    private static bool RequiresActiveDirectoryScan(FilterRulePreset preset)
    {
        switch (preset)
        {
            case FilterRulePreset.FoldersNotInheritingPermissions:
            case FilterRulePreset.FoldersWithPermissionsNotMatchingParent:
            case FilterRulePreset.FoldersWithInconsistentInheritedPermissions:
            case FilterRulePreset.FoldersWithStaleInheritedPermissions:
            case FilterRulePreset.FoldersOwnedByAccount:
                return true;
            default:
                return false;
        }
    }

    public override string ToString() => Description;
}
