/*
 * Adapts a FilterRule so it can be edited as a basic-permissions filter. The rule object is
 * shared, not copied, so every edit made through the two properties lands on it at once. Each
 * setter raises a change notification only when the stored operator or value actually differs.
 */
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;

namespace Views
{
    public sealed class BasicPermissionFilterViewModel : ViewModelBase
    {
        private readonly FilterRule filterRule;

        public BasicPermissionFilterViewModel(FilterRule rule)
        {
            filterRule = rule;
            // Only a rule of another type is reset to Contains FullControl; an existing
            // basic-permissions rule keeps its operator and value.
            if (filterRule.FilterDataType != FilterDataType.PermissionsBasic)
            {
                filterRule.FilterDataType = FilterDataType.PermissionsBasic;
                FilterOperator = FilterOperator.Contains;
                BasicPermissions = AccessRuleBase.BasicPermissionType.FullControl;
            }
        }

        public FilterOperator FilterOperator
        {
            get
            {
                return filterRule.FilterOperator;
            }
            set
            {
                if (filterRule.FilterOperator != value)
                {
                    filterRule.FilterOperator = value;
                    RaisePropertyChanged<FilterOperator>(() => FilterOperator);
                }
            }
        }

        public AccessRuleBase.BasicPermissionType BasicPermissions
        {
            get
            {
                // The cast assumes FilterValue.Value holds a BasicPermissionType: either the
                // constructor just assigned one, or the rule already had the PermissionsBasic data
                // type.
                return (AccessRuleBase.BasicPermissionType)filterRule.FilterValue.Value;
            }
            set
            {
                // Comparing through object.Equals works on the boxed value, so re-assigning the
                // same permission leaves the rule unchanged and raises nothing.
                if (!object.Equals(filterRule.FilterValue.Value, value))
                {
                    filterRule.FilterValue.Value = value;
                    RaisePropertyChanged<AccessRuleBase.BasicPermissionType>(() => BasicPermissions);
                }
            }
        }
    }
}
