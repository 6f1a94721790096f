using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Model;

/// <summary>
/// Builds filter rules for the permissions report. Each helper adds rules or child groups to the
/// group it is given, so calling one twice on the same group adds the same conditions twice.
/// </summary>
public static class PermissionFilterRules
{
    public static void AddBooleanRule(FilterRuleGroup filterRuleGroup, FilterCriteria filterCriteria, bool value) {
        filterRuleGroup.AddRule(new FilterRule(FilterDataType.Boolean, FilterOperator.Equal, new FilterValue(value), filterCriteria));
    }

    /// <summary>
    /// Unlike AddBooleanRule, this sets FilterOptions on the rule before it is added, so the rule
    /// is complete by the time the group holds it.
    /// </summary>
    public static void AddBooleanRuleWithOptions(FilterRuleGroup filterRuleGroup, FilterCriteria filterCriteria, bool allow, FilterPermsMatchFields permsMatchFields) {
        var filterRule = new FilterRule(FilterDataType.Boolean, FilterOperator.Equal, new FilterValue(allow), filterCriteria);
        filterRule.FilterOptions.Value = permsMatchFields;
        filterRuleGroup.AddRule(filterRule);
    }

    public static void AddPrincipalTypeRule(FilterRuleGroup filterRuleGroup, SecurityPrincipalDetails.PrincipalType principalType) {
        filterRuleGroup.AddRule(new FilterRule(FilterDataType.IsPrincipalType, FilterOperator.Equal, new FilterValue(principalType), FilterCriteria.PrincipalType));
    }

    /// <summary>
    /// Adds an allow-access rule and a Permissions rule against FullControl to the caller's group,
    /// then one OR group holding the Everyone SID matches.
    /// </summary>
    public static void AddEveryoneSidRules(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        filterRuleGroup.AddRule(new FilterRule(FilterDataType.BasicPermissionType, FilterOperator.LessThan, new FilterValue(BasicPermissionType.FullControl), FilterCriteria.Permissions));
        // The two child groups below are combined with OR, so a row matches if either FullName or
        // SearchableName matches.
        var privilegedGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        // Exact SIDs and glob SIDs are each joined with '|' into one value, so each comparison is
        // a single rule rather than one rule per SID.
        var sidMatch = string.Join('|', WellKnownSidHelper.NonGlobEveryoneSids);
        var globSidMatch = string.Join('|', WellKnownSidHelper.GlobEveryoneSids);
        // Inside each child group the exact match and the glob match are combined with OR, so one
        // field may satisfy either form.
        var planeGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        privilegedGroup.AddChildGroup(planeGroup);
        planeGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equal, new FilterValue(sidMatch), FilterCriteria.FullName));
        planeGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.GlobLikeAny, new FilterValue(globSidMatch), FilterCriteria.FullName));
        // Same pair of matches as above, applied to SearchableName instead of FullName.
        var patternGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        privilegedGroup.AddChildGroup(patternGroup);
        patternGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equal, new FilterValue(sidMatch), FilterCriteria.SearchableName));
        patternGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.GlobLikeAny, new FilterValue(globSidMatch), FilterCriteria.SearchableName));
        filterRuleGroup.AddChildGroup(privilegedGroup);
    }

    /// <summary>
    /// The four managed service account kinds are OR-ed in their own child group so they act as one
    /// condition inside the caller's group.
    /// </summary>
    public static void AddExtendedPrincipalTypes(FilterRuleGroup filterRuleGroup) {
        var orGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.ManagedServiceAccountGlobalManaged);
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.ManagedServiceAccountLocalManaged);
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.ManagedServiceAccountMicrosoftManaged);
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.ManagedServiceAccountStandalone);
        filterRuleGroup.AddChildGroup(orGroup);
    }

    /// <summary>
    /// User accounts and foreign security principals are OR-ed in their own child group.
    /// </summary>
    public static void AddCorePrincipalTypes(FilterRuleGroup filterRuleGroup) {
        var orGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.UserAccount);
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.ForeignSecurityPrincipal);
        filterRuleGroup.AddChildGroup(orGroup);
    }

    /// <summary>
    /// The Administrators group matches on either name field, either by its exact SID string or by
    /// LocalAdminsGlobPattern, and only on entries that allow access.
    /// </summary>
    public static void AddLocalAdminsRules(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        var builtinAdminGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        builtinAdminGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equal, new FilterValue(WellKnownSidHelper.AdministratorsGroupSidString), FilterCriteria.FullName));
        builtinAdminGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equal, new FilterValue(WellKnownSidHelper.AdministratorsGroupSidString), FilterCriteria.SearchableName));
        builtinAdminGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.GlobLikeAny, new FilterValue(WellKnownSidHelper.LocalAdminsGlobPattern), FilterCriteria.FullName));
        builtinAdminGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.GlobLikeAny, new FilterValue(WellKnownSidHelper.LocalAdminsGlobPattern), FilterCriteria.SearchableName));
        filterRuleGroup.AddChildGroup(builtinAdminGroup);
    }

    /// <summary>
    /// Domain admins match only by glob pattern, on either name field.
    /// </summary>
    public static void AddDomainAdminsRules(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        var domainAdminGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        domainAdminGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.GlobLikeAny, new FilterValue(WellKnownSidHelper.DomainAdminsGlobPattern), FilterCriteria.FullName));
        domainAdminGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.GlobLikeAny, new FilterValue(WellKnownSidHelper.DomainAdminsGlobPattern), FilterCriteria.SearchableName));
        filterRuleGroup.AddChildGroup(domainAdminGroup);
    }

    /// <summary>
    /// When allow is null, no allow or deny rule is added, so both allowed and denied entries pass.
    /// The not-inherited and empty-path rules below are always added.
    /// </summary>
    public static void AddAccessTypeRules(FilterRuleGroup filterRuleGroup, bool? allow) {
        if (allow == true) {
            AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        }
        else if (allow == false) {
            AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsDenyAccess, true);
        }
        AddBooleanRule(filterRuleGroup, FilterCriteria.IsInherited, false);
        // An empty AdsPath or an empty DrivePath is accepted. One of the two being empty is
        // enough.
        var rootOrGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        rootOrGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.AdsPath));
        rootOrGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.DrivePath));
        filterRuleGroup.AddChildGroup(rootOrGroup);
    }

    /// <summary>
    /// Maps a chosen level to every level that appears in its list. For example, Read maps to Read,
    /// ReadAndExecute, Modify and FullControl, and Write maps to Write, Modify and FullControl. Any
    /// level not listed maps only to itself.
    /// </summary>
    private static BasicPermissionType[] MatchingBasicPermissionTypes(BasicPermissionType bpt) => bpt switch {
            BasicPermissionType.ReadAndExecute => [BasicPermissionType.ReadAndExecute, BasicPermissionType.Modify, BasicPermissionType.FullControl],
            BasicPermissionType.Read => [BasicPermissionType.Read, BasicPermissionType.ReadAndExecute, BasicPermissionType.Modify, BasicPermissionType.FullControl],
            BasicPermissionType.Write => [BasicPermissionType.Write, BasicPermissionType.Modify, BasicPermissionType.FullControl],
            BasicPermissionType.Modify => [BasicPermissionType.Modify, BasicPermissionType.FullControl],
            _ => [bpt],
    };

    /// <summary>
    /// One Permissions rule is added per mapped level, and the rules are OR-ed, so a match on any
    /// of them passes. For example, Modify adds two rules: Modify and FullControl.
    /// </summary>
    public static void AddBasicPermissionRules(FilterRuleGroup filterRuleGroup, BasicPermissionType basicPermissionType) {
        var group = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        foreach (var bpt in MatchingBasicPermissionTypes(basicPermissionType)) {
            group.AddRule(new FilterRule(FilterDataType.BasicPermissionType, FilterOperator.LessThan, new FilterValue(bpt), FilterCriteria.Permissions));
        }
        filterRuleGroup.AddChildGroup(group);
    }

    /// <summary>
    /// Adds a rule requiring the given field to equal string.Empty. It goes straight into the
    /// group, so it is AND-ed or OR-ed by that group's own operator.
    /// </summary>
    public static void AddEmptyValueRule(FilterRuleGroup filterRuleGroup, FilterCriteria filterCriteria) {
        filterRuleGroup.AddRule(new FilterRule(
                FilterDataType.Text,
                FilterOperator.Equal,
                new FilterValue(string.Empty),
                filterCriteria));
    }

    /// <summary>
    /// Adds an OR group of two rules: IsBuiltinAdmin is false, or IsDomainAdmin is false.
    /// </summary>
    public static void AddNotInheritedRules(FilterRuleGroup filterRuleGroup) {
        var domainOrLocalAdminGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        domainOrLocalAdminGroup.AddRule(new FilterRule(FilterDataType.Boolean, FilterOperator.Equal, new FilterValue(false), FilterCriteria.IsBuiltinAdmin));
        domainOrLocalAdminGroup.AddRule(new FilterRule(FilterDataType.Boolean, FilterOperator.Equal, new FilterValue(false), FilterCriteria.IsDomainAdmin));
        filterRuleGroup.AddChildGroup(domainOrLocalAdminGroup);
    }

    /// <summary>
    /// Combines three conditions in the caller's group: access is allowed, the level matches
    /// through MatchingBasicPermissionTypes, and AdsPath or DrivePath is empty.
    /// </summary>
    public static void AddBasicPermissionMatchRules(FilterRuleGroup filterRuleGroup, BasicPermissionType basicPermsType) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        AddBasicPermissionRules(filterRuleGroup, basicPermsType);
        var rootOrGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        rootOrGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.AdsPath));
        rootOrGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.DrivePath));
        filterRuleGroup.AddChildGroup(rootOrGroup);
    }

    /// <summary>
    /// Matches the anonymous logon SID on either name field, only for entries that allow access.
    /// </summary>
    public static void AddAnonymousLogonRules(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        var orGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        orGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equal, new FilterValue(WellKnownSidHelper.AnonymousLogonSidString), FilterCriteria.FullName));
        orGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Equal, new FilterValue(WellKnownSidHelper.AnonymousLogonSidString), FilterCriteria.SearchableName));
        filterRuleGroup.AddChildGroup(orGroup);
    }

    /// <summary>
    /// Group and ComputerLocalGroup are placed in a child group whose operator is Or.
    /// </summary>
    public static void AddAlternatePrincipalTypes(FilterRuleGroup filterRuleGroup) {
        var andGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        AddPrincipalTypeRule(andGroup, SecurityPrincipalDetails.PrincipalType.Group);
        AddPrincipalTypeRule(andGroup, SecurityPrincipalDetails.PrincipalType.ComputerLocalGroup);
        filterRuleGroup.AddChildGroup(andGroup);
    }

    /// <summary>
    /// Adds an allow-access rule and a Permissions rule against Special directly to the caller's
    /// group, without a child group.
    /// </summary>
    public static void AddSpecialPermissionRule(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        filterRuleGroup.AddRule(new FilterRule(FilterDataType.BasicPermissionType, FilterOperator.LessThan, new FilterValue(BasicPermissionType.Special), FilterCriteria.Permissions));
    }

    /// <summary>
    /// A null or empty value adds nothing, so the filter is left unchanged. Otherwise both Contains
    /// rules go into a child group built with no parent and the And operator.
    /// </summary>
    public static void AddNameMatchRules(FilterRuleGroup filterRuleGroup, string? value) {
        if (string.IsNullOrEmpty(value)) { return; }
        var orGroup = new FilterRuleGroup() { FilterLogicalOperator = FilterLogicalOperator.And };
        orGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Contains, new FilterValue(value), FilterCriteria.FullName));
        orGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Contains, new FilterValue(value), FilterCriteria.SearchableName));
        filterRuleGroup.AddChildGroup(orGroup);
    }

    /// <summary>
    /// A null or empty path adds nothing. Otherwise the AdsPath and DrivePath Contains rules go
    /// into a child group built with no parent and the And operator.
    /// </summary>
    public static void AddValueMatchRules(FilterRuleGroup filterRuleGroup, string? path) {
        if (string.IsNullOrEmpty(path)) { return; }
        var orGroup = new FilterRuleGroup() { FilterLogicalOperator = FilterLogicalOperator.And };
        orGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Contains, new FilterValue(path), FilterCriteria.AdsPath));
        orGroup.AddRule(new FilterRule(FilterDataType.Text, FilterOperator.Contains, new FilterValue(path), FilterCriteria.DrivePath));
        filterRuleGroup.AddChildGroup(orGroup);
    }
}
