/*
 * Lets a view edit an apply-scope filter held in a FilterRule. The constructor sets the rule's
 * data type to ApplyScope and defaults it to equals and this-folder-only. Both properties read and
 * write the rule directly and raise change notifications.
 */
using PermissionsReporter.Model;
using PermissionsReporter.Model.PermissionsItem;
using PermissionsReporter.ViewModel;

namespace Permissions.Views
{
    public sealed class ApplyScopeFilterViewModel : ViewModelBase
    {
        private readonly FilterRule filterRule;

        public ApplyScopeFilterViewModel(FilterRule aFilterRule)
        {
            filterRule = aFilterRule;
            filterRule.FilterDataType = FilterDataType.ApplyScope;
            FilterOperator = FilterOperator.IsEqualTo;
            ApplyScope = ApplyScope.ThisFolderOnly;
        }

        public FilterOperator FilterOperator
        {
            get => filterRule.FilterOperator;
            set
            {
                if (filterRule.FilterOperator != value)
                {
                    filterRule.FilterOperator = value;
                    OnPropertyChanged(nameof(FilterOperator));
                }
            }
        }

        public ApplyScope ApplyScope
        {
            // The cast relies on the stored value being an ApplyScope, which the constructor
            // writes through the setter.
            get => (ApplyScope)filterRule.FilterValue.Value;

            set
            {
                if (filterRule.FilterValue.Value != value)
                {
                    filterRule.FilterValue.Value = value;
                    OnPropertyChanged(nameof(ApplyScope));
                }
            }
        }
    }
}
