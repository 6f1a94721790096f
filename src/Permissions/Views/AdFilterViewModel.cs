/*
 * Lets a view edit a string filter held in a FilterRule. The operator and the value are written
 * straight into the rule, and a change notification is raised only when the value differs. The
 * constructor forces the rule to string data and an equals operator. The chooser type decides
 * whether a chooser control is shown. Through IDataErrorInfo, a message is reported while the
 * filter value is blank.
 */
using System.ComponentModel;
using System.Windows;
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;

namespace Permissions.Views
{
    public sealed class AdFilterViewModel : ViewModelBase, IDataErrorInfo
    {
        public enum AdChooserType
        {
            None,
            DisplayName,
            AccountName,
            Sid
        }

        private readonly FilterRule filterRule;
        private AdChooserType adChooserType;

        public AdFilterViewModel(FilterRule afilterRule, AdChooserType adType)
        {
            filterRule = afilterRule;
            filterRule.FilterDataType = FilterDataType.String;
            // Setting this through the property means the rule is updated and a change
            // notification is raised only when the operator actually changes.
            FilterOperator = FilterOperator.IsEqualTo;
            ADChooserType = adType;
        }

        public AdChooserType ADChooserType
        {
            get => adChooserType;
            set
            {
                if (adChooserType != value)
                {
                    adChooserType = value;
                    OnPropertyChanged(nameof(ADChooserType));
                    // AdChooserVisibility is computed from this value, so bindings to it must be
                    // told to refresh as well.
                    OnPropertyChanged(nameof(AdChooserVisibility));
                }
            }
        }

        /// <summary>
        /// Only None collapses the chooser, so DisplayName, AccountName and Sid all show it.
        /// </summary>
        public Visibility AdChooserVisibility =>
            ADChooserType == AdChooserType.None ? Visibility.Collapsed : Visibility.Visible;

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

        public string FilterString
        {
            get => filterRule.FilterValue.ToString()!;
            set
            {
                if (filterRule.FilterValue.Value != value)
                {
                    filterRule.FilterValue.Value = value;
                    OnPropertyChanged(nameof(FilterString));
                }
            }
        }

        /// <summary>
        /// Every column name gets the same result, so any bound field shows the message while
        /// FilterString is null, empty or whitespace.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string msgRetVal = string.Empty;
                if (string.IsNullOrWhiteSpace(FilterString))
                {
                    msgRetVal = "No Filter Value specified.";
                }

                return msgRetVal;
            }
        }

        public string Error => string.Empty;
    }
}
