using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;

namespace Views
{
    /// <summary>
    /// View model for a boolean filter
    /// </summary>
    public sealed class BoolFilterViewModel : ViewModelBase
    {
        private readonly FilterRule filter;

        /// <summary>
        /// Constructor
        /// </summary>
        public BoolFilterViewModel(FilterRule filter)
        {
            // The passed rule is changed in place. Its type, operator and value are overwritten,
            // so any value it already held is replaced with true.
            this.filter = filter;
            //Set the defaults
            filter.FilterDataType = FilterDataType.Boolean;
            filter.FilterOperator = FilterOperator.IsEqualTo;
            FilterBool = true;
        }

        /// <summary>
        /// Retrieves or sets the filter bool
        /// </summary>
        public bool FilterBool
        {
            // An unset value reads as true, which matches the default set in the constructor.
            get { return filter.FilterValue.Value ?? true; }
            set
            {
                filter.FilterValue.Value = value;
                RaisePropertyChanged(() => FilterBool);
            }
        }

        /// <summary>
        /// Filter is false, used for Where negative
        /// </summary>
        public bool FilterBoolNegative
        {
            // This inverted view exists for bindings that need the opposite sense. Setting it to
            // true stores false.
            get { return !FilterBool; }
            set { FilterBool = !value; }
        }
    }
}
