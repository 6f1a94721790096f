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
        filterRuleGroup.AddRule(new FilterRule(FilterDataType.Boolean, FilterOperator.IsEqualTo, new FilterValue(value), filterCriteria));
    }

    /// <summary>
    /// Unlike AddBooleanRule, this sets FilterOptions on the rule before it is added, so the rule
    /// is complete by the time the group holds it.
    /// </summary>
    public static void AddBooleanRuleWithOptions(FilterRuleGroup filterRuleGroup, FilterCriteria filterCriteria, bool allow, FilterPermsMatchFields permsMatchFields) {
        var filterRule = new FilterRule(FilterDataType.Boolean, FilterOperator.IsEqualTo, new FilterValue(allow), filterCriteria);
        filterRule.FilterOptions.Value = permsMatchFields;
        filterRuleGroup.AddRule(filterRule);
    }

    public static void AddPrincipalTypeRule(FilterRuleGroup filterRuleGroup, SecurityPrincipalDetails.PrincipalType principalType) {
        filterRuleGroup.AddRule(new FilterRule(FilterDataType.AccountType, FilterOperator.IsEqualTo, new FilterValue(principalType), FilterCriteria.AccountType));
    }

    /// <summary>
    /// Adds an allow-access rule and a basic-permission rule against FullControl to the caller's group,
    /// then one OR group holding the Everyone SID matches.
    /// </summary>
    public static void AddEveryoneSidRules(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        filterRuleGroup.AddRule(new FilterRule(FilterDataType.PermissionsBasic, FilterOperator.Contains, new FilterValue(BasicPermissionType.FullControl), FilterCriteria.PermissionBasic));
        // The two child groups below are combined with OR, so a row matches if either the account
        // SID or the SID of a group member matches.
        var privilegedGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        // Exact SIDs and glob SIDs are each joined with '|' into one value, so each comparison is
        // a single rule rather than one rule per SID.
        var sidMatch = string.Join('|', WellKnownSidHelper.NonGlobEveryoneSids);
        var globSidMatch = string.Join('|', WellKnownSidHelper.GlobEveryoneSids);
        // Inside each child group the exact match and the glob match are combined with OR, so one
        // field may satisfy either form.
        var planeGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        privilegedGroup.AddChildGroup(planeGroup);
        planeGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(sidMatch), FilterCriteria.AccountSid));
        planeGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.MatchesWildcardPattern, new FilterValue(globSidMatch), FilterCriteria.AccountSid));
        // Same pair of matches as above, applied to the group members' SIDs instead of the account SID.
        var patternGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        privilegedGroup.AddChildGroup(patternGroup);
        patternGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(sidMatch), FilterCriteria.AccountSidInGroup));
        patternGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.MatchesWildcardPattern, new FilterValue(globSidMatch), FilterCriteria.AccountSidInGroup));
        filterRuleGroup.AddChildGroup(privilegedGroup);
    }

    /// <summary>
    /// The four managed service account kinds are OR-ed in their own child group so they act as one
    /// condition inside the caller's group.
    /// </summary>
    public static void AddExtendedPrincipalTypes(FilterRuleGroup filterRuleGroup) {
        var orGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.ManagedServiceAccount);
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.ManagedServiceAccountDisabled);
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.GroupManagedServiceAccount);
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.GroupManagedServiceAccountDisabled);
        filterRuleGroup.AddChildGroup(orGroup);
    }

    /// <summary>
    /// Enabled and disabled user accounts are OR-ed in their own child group.
    /// </summary>
    public static void AddCorePrincipalTypes(FilterRuleGroup filterRuleGroup) {
        var orGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.User);
        AddPrincipalTypeRule(orGroup, SecurityPrincipalDetails.PrincipalType.UserDisabled);
        filterRuleGroup.AddChildGroup(orGroup);
    }

    /// <summary>
    /// The Administrators group matches on either SID field, either by its exact SID string or by
    /// LocalAdminsGlobPattern, and only on entries that allow access.
    /// </summary>
    public static void AddLocalAdminsRules(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        var builtinAdminGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        builtinAdminGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(WellKnownSidHelper.AdministratorsGroupSidString), FilterCriteria.AccountSid));
        builtinAdminGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(WellKnownSidHelper.AdministratorsGroupSidString), FilterCriteria.AccountSidInGroup));
        builtinAdminGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.MatchesWildcardPattern, new FilterValue(WellKnownSidHelper.LocalAdminsGlobPattern), FilterCriteria.AccountSid));
        builtinAdminGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.MatchesWildcardPattern, new FilterValue(WellKnownSidHelper.LocalAdminsGlobPattern), FilterCriteria.AccountSidInGroup));
        filterRuleGroup.AddChildGroup(builtinAdminGroup);
    }

    /// <summary>
    /// Domain admins match only by glob pattern, on either SID field.
    /// </summary>
    public static void AddDomainAdminsRules(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        var domainAdminGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        domainAdminGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.MatchesWildcardPattern, new FilterValue(WellKnownSidHelper.DomainAdminsGlobPattern), FilterCriteria.AccountSid));
        domainAdminGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.MatchesWildcardPattern, new FilterValue(WellKnownSidHelper.DomainAdminsGlobPattern), FilterCriteria.AccountSidInGroup));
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
        // Empty account-name placeholders (the account itself, or as a group member) for the user to
        // fill in; an empty value matches nothing until it is filled.
        var rootOrGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        rootOrGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountName));
        rootOrGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountNameInGroup));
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
    /// One basic-permission rule is added per mapped level, and the rules are OR-ed, so a match on any
    /// of them passes. For example, Modify adds two rules: Modify and FullControl.
    /// </summary>
    public static void AddBasicPermissionRules(FilterRuleGroup filterRuleGroup, BasicPermissionType basicPermissionType) {
        var group = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        foreach (var bpt in MatchingBasicPermissionTypes(basicPermissionType)) {
            group.AddRule(new FilterRule(FilterDataType.PermissionsBasic, FilterOperator.Contains, new FilterValue(bpt), FilterCriteria.PermissionBasic));
        }
        filterRuleGroup.AddChildGroup(group);
    }

    /// <summary>
    /// Adds a rule requiring the given field to equal string.Empty. It goes straight into the
    /// group, so it is AND-ed or OR-ed by that group's own operator.
    /// </summary>
    public static void AddEmptyValueRule(FilterRuleGroup filterRuleGroup, FilterCriteria filterCriteria) {
        filterRuleGroup.AddRule(new FilterRule(
                FilterDataType.String,
                FilterOperator.IsEqualTo,
                new FilterValue(string.Empty),
                filterCriteria));
    }

    /// <summary>
    /// Adds an OR group of two rules: the account is disabled, or a disabled account is a member.
    /// </summary>
    public static void AddNotInheritedRules(FilterRuleGroup filterRuleGroup) {
        var domainOrLocalAdminGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        domainOrLocalAdminGroup.AddRule(new FilterRule(FilterDataType.Boolean, FilterOperator.IsEqualTo, new FilterValue(false), FilterCriteria.AccountEnabled));
        domainOrLocalAdminGroup.AddRule(new FilterRule(FilterDataType.Boolean, FilterOperator.IsEqualTo, new FilterValue(false), FilterCriteria.AccountEnabledInGroup));
        filterRuleGroup.AddChildGroup(domainOrLocalAdminGroup);
    }

    /// <summary>
    /// Combines three conditions in the caller's group: access is allowed, the level matches
    /// through MatchingBasicPermissionTypes, and the empty account-name placeholders.
    /// </summary>
    public static void AddBasicPermissionMatchRules(FilterRuleGroup filterRuleGroup, BasicPermissionType basicPermsType) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        AddBasicPermissionRules(filterRuleGroup, basicPermsType);
        var rootOrGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        rootOrGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountName));
        rootOrGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(string.Empty), FilterCriteria.AccountNameInGroup));
        filterRuleGroup.AddChildGroup(rootOrGroup);
    }

    /// <summary>
    /// Matches the anonymous logon SID on either SID field, only for entries that allow access.
    /// </summary>
    public static void AddAnonymousLogonRules(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        var orGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        orGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(WellKnownSidHelper.AnonymousLogonSidString), FilterCriteria.AccountSid));
        orGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(WellKnownSidHelper.AnonymousLogonSidString), FilterCriteria.AccountSidInGroup));
        filterRuleGroup.AddChildGroup(orGroup);
    }

    /// <summary>
    /// Matches the Guests group by its exact SID and the guest account and Domain Guests by their
    /// patterns, on either SID field, only for entries that allow access.
    /// </summary>
    public static void AddGuestAccessRules(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        var guestGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        var globGuestMatch = string.Join('|', WellKnownSidHelper.GuestAccountGlobPattern, WellKnownSidHelper.DomainGuestsGlobPattern);
        guestGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(WellKnownSidHelper.GuestsGroupSidString), FilterCriteria.AccountSid));
        guestGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.IsEqualTo, new FilterValue(WellKnownSidHelper.GuestsGroupSidString), FilterCriteria.AccountSidInGroup));
        guestGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.MatchesWildcardPattern, new FilterValue(globGuestMatch), FilterCriteria.AccountSid));
        guestGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.MatchesWildcardPattern, new FilterValue(globGuestMatch), FilterCriteria.AccountSidInGroup));
        filterRuleGroup.AddChildGroup(guestGroup);
    }

    /// <summary>
    /// Enabled and disabled computer accounts are placed in a child group whose operator is Or.
    /// </summary>
    public static void AddAlternatePrincipalTypes(FilterRuleGroup filterRuleGroup) {
        var andGroup = new FilterRuleGroup(filterRuleGroup) { FilterLogicalOperator = FilterLogicalOperator.Or };
        AddPrincipalTypeRule(andGroup, SecurityPrincipalDetails.PrincipalType.Computer);
        AddPrincipalTypeRule(andGroup, SecurityPrincipalDetails.PrincipalType.ComputerDisabled);
        filterRuleGroup.AddChildGroup(andGroup);
    }

    /// <summary>
    /// Adds an allow-access rule and a basic-permission rule against Special directly to the caller's
    /// group, without a child group.
    /// </summary>
    public static void AddSpecialPermissionRule(FilterRuleGroup filterRuleGroup) {
        AddBooleanRule(filterRuleGroup, FilterCriteria.PermissionsAllowAccess, true);
        filterRuleGroup.AddRule(new FilterRule(FilterDataType.PermissionsBasic, FilterOperator.Contains, new FilterValue(BasicPermissionType.Special), FilterCriteria.PermissionBasic));
    }

    /// <summary>
    /// A null or empty value adds nothing, so the filter is left unchanged. Otherwise both Contains
    /// rules (account SID, or SID of a group member) go into a child group with the Or operator.
    /// </summary>
    public static void AddNameMatchRules(FilterRuleGroup filterRuleGroup, string? value) {
        if (string.IsNullOrEmpty(value)) { return; }
        var orGroup = new FilterRuleGroup() { FilterLogicalOperator = FilterLogicalOperator.Or };
        orGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Contains, new FilterValue(value), FilterCriteria.AccountSid));
        orGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Contains, new FilterValue(value), FilterCriteria.AccountSidInGroup));
        filterRuleGroup.AddChildGroup(orGroup);
    }

    /// <summary>
    /// A null or empty name adds nothing. Otherwise the account-name and group-member-name Contains
    /// rules go into a child group with the Or operator.
    /// </summary>
    public static void AddValueMatchRules(FilterRuleGroup filterRuleGroup, string? path) {
        if (string.IsNullOrEmpty(path)) { return; }
        var orGroup = new FilterRuleGroup() { FilterLogicalOperator = FilterLogicalOperator.Or };
        orGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Contains, new FilterValue(path), FilterCriteria.AccountName));
        orGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Contains, new FilterValue(path), FilterCriteria.AccountNameInGroup));
        filterRuleGroup.AddChildGroup(orGroup);
    }
}
