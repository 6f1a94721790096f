/*
 * Binds one true/false filter value to a FilterRule. The constructor sets the rule to a boolean
 * type with an equality operator and starts it at true. Both properties then read and write the
 * rule's value, one of them inverted.
 */
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;

namespace FolderTree
{
    public sealed class BooleanFilterViewModel : ViewModelBase
    {
        private readonly FilterRule _filterRule;

        public BooleanFilterViewModel(FilterRule filterRule)
        {
            _filterRule = filterRule;
            _filterRule.FilterDataType = FilterDataType.Boolean;
            _filterRule.FilterOperator = FilterOperator.IsEqualTo;

            FilterBool = true;
        }

        public bool FilterBool
        {
            get
            {
                // A null value reads as true, which matches the default the constructor writes.
                return (bool)(_filterRule.FilterValue.Value ?? true);
            }

            set
            {
                _filterRule.FilterValue.Value = value;

                OnPropertyChanged(nameof(FilterBool));
            }
        }

        public bool FilterBoolNegative
        {
            get
            {
                return !FilterBool;
            }

            set
            {
                FilterBool = !value;
            }
        }
    }

}
