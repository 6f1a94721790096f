/*
 * Wraps an existing FilterRule so a view can bind to its comparison operator and account-type
 * value. Each setter writes straight into the wrapped rule and raises a change notification only
 * when the value differs. The constructor resets the rule to account-type data, the equality
 * operator and an unknown SID type, replacing whatever the rule held before.
 */
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;

namespace Views
{
    /// <summary> View model for a filter rule on the account type </summary>
    public sealed class FilterRuleViewModel : ViewModelBase
    {
        private readonly FilterRule filterRule;

        /// <summary>Create a new filter rule from an existing rule</summary>
        public FilterRuleViewModel(FilterRule filterRule)
        {
            this.filterRule = filterRule;
            // The data type is written to the rule directly, with no notification, because this
            // view model exposes no property for it.
            this.filterRule.FilterDataType = FilterDataType.AccountType;
            // These two assignments go through the property setters, so a notification is raised
            // only when the rule's current value differs from the default.
            this.FilterOperator = FilterOperator.IsEqualTo;
            this.AccountType = SecurityPrincipalInfo.SidType.SidTypeUnknown;
        }

        /// <summary>Get/Set the 'FilterOperator'</summary>
        public FilterOperator FilterOperator
        {
            get => this.filterRule.FilterOperator;
            set
            {
                if (this.filterRule.FilterOperator != value)
                {
                    this.filterRule.FilterOperator = value;
                    this.RaisePropertyChanged(() => FilterOperator);
                }
            }
        }
        /// <summary>Get/Set the 'AccountType'</summary>
        public SecurityPrincipalInfo.SidType AccountType
        {
            // A null stored value reads as SidTypeUnknown, so a rule with no value yet still shows
            // a valid account type.
            get => (SecurityPrincipalInfo.SidType)(this.filterRule.FilterValue.Value ?? SecurityPrincipalInfo.SidType.SidTypeUnknown);
            set
            {
                // object.Equals compares the boxed stored value with the new one and copes with a
                // null stored value, so setting the same type twice raises nothing.
                if (!object.Equals(this.filterRule.FilterValue.Value, value))
                {
                    this.filterRule.FilterValue.Value = value;
                    this.RaisePropertyChanged(() => AccountType);
                }
            }
        }
    }
}
