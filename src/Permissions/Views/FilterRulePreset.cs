/*
 * Builds the catalog of predefined filter presets and turns a chosen preset into concrete rules on
 * a caller's filter group. A lazily created shared catalog walks every preset value once and makes
 * two display items for each, one flagged for inclusion and one for exclusion, kept in two
 * observable lists in enum order. ApplyPreset maps a preset through a switch to one or more
 * boolean, string or enum rules, sometimes nested in child groups with their own Or or And
 * operator, and appends them to the group it is given. The catalog lists and the rule builder
 * share no state.
 */
using PermissionsReporter.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Permissions.Views
{
    /// <summary>
    /// Shared catalog of preset display items, reached through Instance, plus static helpers that
    /// expand a preset into filter rules.
    /// </summary>
    public sealed class FilterPresetCatalog
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first read of Instance, and if a
        /// caller assigns null the next read builds a fresh catalog.
        /// </summary>
        private static FilterPresetCatalog _instance;
        private ObservableCollection<FilterRuleItem> _inclusionPresetDisplay;
        private ObservableCollection<FilterRuleItem> _exceptionsPresetDisplay;

        /// <summary>
        /// Private so callers must go through Instance; fills both lists in a single pass over the
        /// preset values.
        /// </summary>
        private FilterPresetCatalog()
        {
            this.IncludeRules = new ObservableCollection<FilterRuleItem>();
            this.ExcludeRules = new ObservableCollection<FilterRuleItem>();

            // Enum.GetValues yields values in ascending numeric order, which here is declaration
            // order, so item i in both lists refers to the same preset; with 16 members each list
            // ends with 16 items.
            foreach (FilterRulePreset preset in GetAllPresets())
            {
                // Each list gets its own item object, so changing an item in one list does not
                // touch the matching item in the other.
                FilterRuleItem exceptionItem = new FilterRuleItem();
                exceptionItem.SetPreset(preset);
                exceptionItem.SetIsInclusion(false);
                this.ExcludeRules.Add(exceptionItem);
                FilterRuleItem inclusionItem = new FilterRuleItem();
                inclusionItem.SetPreset(preset);
                inclusionItem.SetIsInclusion(true);
                this.IncludeRules.Add(inclusionItem);
            }
        }

        private static IEnumerable<FilterRulePreset> GetAllPresets()
        {
            // Cast turns the untyped array into a typed sequence; a new enum member shows up here
            // automatically but also needs a case in AddPresetRulesToGroup, or ApplyPreset throws
            // for it.
            return System.Enum.GetValues(typeof(FilterRulePreset)).Cast<FilterRulePreset>();
        }

        /// <summary>
        /// The setter swaps the whole collection instead of editing its contents.
        /// </summary>
        public ObservableCollection<FilterRuleItem> IncludeRules
        {
            get { return _inclusionPresetDisplay; }
            set { _inclusionPresetDisplay = value; }
        }

        public ObservableCollection<FilterRuleItem> ExcludeRules
        {
            get { return _exceptionsPresetDisplay; }
            set { _exceptionsPresetDisplay = value; }
        }

        public static FilterPresetCatalog Instance
        {
            // The first read runs the private constructor; later reads return that same object
            // until the setter assigns another.
            get { return _instance ?? (_instance = new FilterPresetCatalog()); }
            set { _instance = value; }
        }

        /// <summary>
        /// Description attributes carry the display text for each preset; members have implicit
        /// values 0 to 15, so reordering them changes both catalog order and each member's numeric
        /// value.
        /// </summary>
        public enum FilterRulePreset
        {
            [System.ComponentModel.Description("Show only folders not inheriting permissions")]
            IncludeFoldersNotInheriting,
            [System.ComponentModel.Description("Show only explicit permission entries")]
            ExcludeInheritedPermissions,
            [System.ComponentModel.Description("Show only permissions allowing access")]
            IncludeAccessAllowed,
            [System.ComponentModel.Description("Show only permissions denying access")]
            IncludeAccessDenied,
            [System.ComponentModel.Description("Show only account names that cannot be resolved")]
            IncludeSidLookupFailed,
            [System.ComponentModel.Description("Show only permissions not matching parent")]
            ExcludeFoldersPermissionsMatchParent,
            [System.ComponentModel.Description("Show only local admin account permissions")]
            IncludeLocalAdminAccounts,
            [System.ComponentModel.Description("Show only domain admin account permissions")]
            IncludeDomainAdminAccounts,
            [System.ComponentModel.Description("Show only permissions that explicitly allow access to a specific account")]
            IncludeFoldersExplicitlyAllowingAccountAccess,
            [System.ComponentModel.Description("Show only permissions that explicitly deny access to a specific account")]
            IncludeFoldersExplicitlyDenyingAccountAccess,
            [System.ComponentModel.Description("Show only folders owned by a specific account")]
            IncludeFoldersOwnedByAccount,
            [System.ComponentModel.Description("Show only permissions granting full control to a specific account")]
            IncludePermissionsGrantingAccountFullAccess,
            [System.ComponentModel.Description("Show only permissions granting explicit access to a specific account")]
            IncludeFoldersWithoutExplicitAccountAccess,
            [System.ComponentModel.Description("Show only permissions with disabled accounts")]
            IncludeDisabledAccounts,
            [System.ComponentModel.Description("Exclude well-known security identifiers")]
            ExcludeWellKnownSids,
            [System.ComponentModel.Description("Show only permissions allowing everyone full control")]
            IncludePermissionsAllowingFullControlEveryone,
        }

        /// <summary>
        /// Only appends rules and child groups to the given group; nothing already in the group is
        /// removed, so presets applied one after another stack up.
        /// </summary>
        public static void ApplyPreset(FilterRulePreset preset, FilterRuleGroup filterRuleGroup)
        {
            AddPresetRulesToGroup(filterRuleGroup, preset);
        }

        private static void AddPresetRulesToGroup(FilterRuleGroup filterRuleGroup, FilterRulePreset preset)
        {
            // Rules added straight to filterRuleGroup join it under whatever logical operator it
            // already has, which this method never changes; only the child groups built here get
            // an operator set.
            switch (preset)
            {
                case FilterRulePreset.ExcludeFoldersPermissionsMatchParent:
                    // Keeps entries whose PermissionsMatchParentInclusive is false, that is, ones
                    // that do not match their parent.
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.PermissionsMatchParentInclusive, false));
                    break;
                case FilterRulePreset.IncludeSidLookupFailed:
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.SidLookupFailed, true));
                    break;
                case FilterRulePreset.IncludeFoldersNotInheriting:
                    // Keeps entries whose FolderInherits is false.
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.FolderInherits, false));
                    break;
                case FilterRulePreset.ExcludeInheritedPermissions:
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.IsInherited, false));
                    break;
                case FilterRulePreset.IncludeAccessAllowed:
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.PermissionsAllowAccess, true));
                    break;
                case FilterRulePreset.IncludeAccessDenied:
                    // Same criterion as IncludeAccessAllowed with the value flipped, so the two
                    // presets select opposite sets of entries.
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.PermissionsAllowAccess, false));
                    break;
                case FilterRulePreset.ExcludeWellKnownSids:
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.SidWellKnown, false));
                    break;
                case FilterRulePreset.IncludePermissionsAllowingFullControlEveryone:
                    // Builds three parts: an Includes test for FullControl on
                    // PermissionAccessString, an allow-access rule, and an Or child group on
                    // SecurityIdentifier; under an And parent this reads FullControl and allowed
                    // and (Everyone or AuthenticatedUsers).
                    filterRuleGroup.AddRule(new FilterRule(FilterDataType.Enum, FilterOperator.Includes, new FilterValue(PermissionsItem.BasicPermissionType.FullControl), FilterCriteria.PermissionAccessString));
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.PermissionsAllowAccess, true));
                    FilterRuleGroup frg = new FilterRuleGroup(filterRuleGroup)
                    {
                        FilterLogicalOperator = FilterLogicalOperator.Or
                    };
                    frg.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Equal, new FilterValue(SidMacros.Everyone), FilterCriteria.SecurityIdentifier));
                    frg.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Equal, new FilterValue(SidMacros.AuthenticatedUsers), FilterCriteria.SecurityIdentifier));
                    filterRuleGroup.AddChildGroup(frg);
                    break;
                case FilterRulePreset.IncludeLocalAdminAccounts:
                    // An Or group holding two And subgroups, one tested on SecurityIdentifier and
                    // one on ChangesApplyTo; each subgroup needs both the Contains and the
                    // EndsWith rule to pass, so a hit in either column is enough.
                    FilterRuleGroup frg1 = new FilterRuleGroup(filterRuleGroup)
                    {
                        FilterLogicalOperator = FilterLogicalOperator.Or
                    };
                        FilterRuleGroup frg11 = new FilterRuleGroup(filterRuleGroup)
                        {
                            FilterLogicalOperator = FilterLogicalOperator.And
                        };
                        frg11.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Contains, new FilterValue(SidMacros.AdministratorsBuiltinAuthority), FilterCriteria.SecurityIdentifier));
                        frg11.AddRule(new FilterRule(FilterDataType.String, FilterOperator.EndsWith, new FilterValue(SidMacros.LocalAdministratorRid), FilterCriteria.SecurityIdentifier));
                    frg1.AddChildGroup(frg11);
                        FilterRuleGroup frg12 = new FilterRuleGroup(filterRuleGroup)
                        {
                            FilterLogicalOperator = FilterLogicalOperator.And
                        };
                        frg12.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Contains, new FilterValue(SidMacros.AdministratorsBuiltinAuthority), FilterCriteria.ChangesApplyTo));
                        frg12.AddRule(new FilterRule(FilterDataType.String, FilterOperator.EndsWith, new FilterValue(SidMacros.LocalAdministratorRid), FilterCriteria.ChangesApplyTo));
                    frg1.AddChildGroup(frg12);
                    filterRuleGroup.AddChildGroup(frg1);
                    break;
                case FilterRulePreset.IncludeDomainAdminAccounts:
                    // Same shape as the local admin case; only the constant used in the two
                    // EndsWith rules differs.
                    FilterRuleGroup frg2 = new FilterRuleGroup(filterRuleGroup)
                    {
                        FilterLogicalOperator = FilterLogicalOperator.Or
                    };
                        FilterRuleGroup frg21 = new FilterRuleGroup(filterRuleGroup)
                        {
                            FilterLogicalOperator = FilterLogicalOperator.And
                        };
                        frg21.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Contains, new FilterValue(SidMacros.AdministratorsBuiltinAuthority), FilterCriteria.SecurityIdentifier));
                        frg21.AddRule(new FilterRule(FilterDataType.String, FilterOperator.EndsWith, new FilterValue(SidMacros.DomainAdministratorsRelativeId), FilterCriteria.SecurityIdentifier));
                    frg2.AddChildGroup(frg21);
                        FilterRuleGroup frg22 = new FilterRuleGroup(filterRuleGroup)
                        {
                            FilterLogicalOperator = FilterLogicalOperator.And
                        };
                        frg22.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Contains, new FilterValue(SidMacros.AdministratorsBuiltinAuthority), FilterCriteria.ChangesApplyTo));
                        frg22.AddRule(new FilterRule(FilterDataType.String, FilterOperator.EndsWith, new FilterValue(SidMacros.DomainAdministratorsRelativeId), FilterCriteria.ChangesApplyTo));
                    frg2.AddChildGroup(frg22);
                    filterRuleGroup.AddChildGroup(frg2);
                    break;
                case FilterRulePreset.IncludeFoldersExplicitlyAllowingAccountAccess:
                    // Explicit allow means access allowed and not inherited, plus an Or group so
                    // that either the Account or the AccountFullName column may match.
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.PermissionsAllowAccess, true));
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.IsInherited, false));
                    FilterRuleGroup frgF1 = new FilterRuleGroup(filterRuleGroup)
                    {
                        FilterLogicalOperator = FilterLogicalOperator.Or
                    };
                    frgF1.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.Account));
                    frgF1.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.AccountFullName));
                    filterRuleGroup.AddChildGroup(frgF1);
                    break;
                case FilterRulePreset.IncludeFoldersExplicitlyDenyingAccountAccess:
                    // Mirrors the explicit allow case with PermissionsAllowAccess set to false.
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.PermissionsAllowAccess, false));
                    filterRuleGroup.AddRule(CreateBooleanFilterRule(FilterCriteria.IsInherited, false));
                    FilterRuleGroup frgF2 = new FilterRuleGroup(filterRuleGroup)
                    {
                        FilterLogicalOperator = FilterLogicalOperator.Or
                    };
                    frgF2.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.Account));
                    frgF2.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.AccountFullName));
                    filterRuleGroup.AddChildGroup(frgF2);
                    break;
                case FilterRulePreset.IncludeFoldersOwnedByAccount:
                    // A single Owner equality rule added straight to the group, with no child
                    // group.
                    filterRuleGroup.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.Owner));
                    break;
                case FilterRulePreset.IncludeDisabledAccounts:
                    // Or group, so an entry passes when either the Enabled flag or the
                    // AdObjectDomainObjectEnabled flag is false.
                    FilterRuleGroup frgF3 = new FilterRuleGroup(filterRuleGroup)
                    {
                        FilterLogicalOperator = FilterLogicalOperator.Or
                    };
                    frgF3.AddRule(new FilterRule(FilterDataType.Boolean, FilterOperator.Equal, new FilterValue(false), FilterCriteria.Enabled));
                    frgF3.AddRule(new FilterRule(FilterDataType.Boolean, FilterOperator.Equal, new FilterValue(false), FilterCriteria.AdObjectDomainObjectEnabled));
                    filterRuleGroup.AddChildGroup(frgF3);
                    break;
                case FilterRulePreset.IncludePermissionsGrantingAccountFullAccess:
                    // Unlike the Everyone full control preset, no allow-access rule is added here,
                    // and the Account and AccountFullName rules sit in an And group, so both must
                    // match.
                    FilterRule fr = new FilterRule(FilterDataType.Enum, FilterOperator.Includes, new FilterValue(PermissionsItem.BasicPermissionType.FullControl), FilterCriteria.PermissionAccessString);
                    filterRuleGroup.AddRule(fr);
                    FilterRuleGroup frgFac = new FilterRuleGroup(filterRuleGroup)
                    {
                        FilterLogicalOperator = FilterLogicalOperator.And
                    };
                    frgFac.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.Account));
                    frgFac.AddRule(new FilterRule(FilterDataType.String, FilterOperator.Equal, new FilterValue(string.Empty), FilterCriteria.AccountFullName));
                    filterRuleGroup.AddChildGroup(frgFac);
                    break;
                case FilterRulePreset.IncludeFoldersWithoutExplicitAccountAccess:
                    // An And child group that pairs a DoesNotContain test on
                    // TrusteeNameFullyQualified with FolderInherits being false.
                    FilterRuleGroup frgN1 = new FilterRuleGroup(filterRuleGroup)
                    {
                        FilterLogicalOperator = FilterLogicalOperator.And
                    };
                    frgN1.AddRule(new FilterRule(FilterDataType.String, FilterOperator.DoesNotContain, new FilterValue(string.Empty), FilterCriteria.TrusteeNameFullyQualified));
                    frgN1.AddRule(CreateBooleanFilterRule(FilterCriteria.FolderInherits, false));
                    filterRuleGroup.AddChildGroup(frgN1);
                    break;
                default:
                    // Reached only for values outside the named members, such as
                    // (FilterRulePreset)99, since each of the 16 members has its own case.
                    throw new ArgumentOutOfRangeException("preset", preset, null);
            }
        }

        /// <summary>
        /// Builds an Equal comparison for a boolean criterion; for example (IsInherited, false)
        /// yields a rule that keeps entries where IsInherited equals false.
        /// </summary>
        private static FilterRule CreateBooleanFilterRule(FilterCriteria critieria, bool value)
        {
            return new FilterRule(FilterDataType.Boolean, FilterOperator.Equal, new FilterValue(value), critieria);
        }
    }
}
