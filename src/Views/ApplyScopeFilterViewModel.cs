/*
 * Adapts a FilterRule so it can be edited as an apply-scope filter. The constructor always turns
 * the rule into an ApplyScope rule and resets it to IsEqualTo ThisFolderOnly, even if it already
 * held other settings. Both properties read and write the shared rule directly and raise change
 * notifications only when the stored value actually differs.
 */
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;

namespace Views
{
    public sealed class ApplyScopeFilterViewModel : ViewModelBase
    {
        private readonly FilterRule filterRule;

        public ApplyScopeFilterViewModel(FilterRule rule)
        {
            filterRule = rule;
            filterRule.FilterDataType = FilterDataType.ApplyScope;
            FilterOperator = FilterOperator.IsEqualTo;
            ApplyScope = AccessRuleBase.ApplyScope.ThisFolderOnly;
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

        public AccessRuleBase.ApplyScope ApplyScope
        {
            get
            {
                // The cast relies on FilterValue.Value holding an ApplyScope, which the
                // constructor guarantees by assigning one.
                return (AccessRuleBase.ApplyScope)filterRule.FilterValue.Value;
            }
            set
            {
                // object.Equals compares the boxed enum by type and value, so assigning the scope
                // already stored raises no notification.
                if (!object.Equals(filterRule.FilterValue.Value, value))
                {
                    filterRule.FilterValue.Value = value;
                    RaisePropertyChanged<AccessRuleBase.ApplyScope>(() => ApplyScope);
                }
            }
        }
    }
}
