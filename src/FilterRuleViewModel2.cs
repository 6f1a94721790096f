/*
 * Wraps a FilterRule so its FilterOperator can be bound: setting it writes through to the rule and
 * raises a property change only when the value actually differs.
 */
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;

public class FilterRuleViewModel2 : ViewModelBase
{
    protected FilterRule filterRule;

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
                OnPropertyChanged(ResourceStringLoader.GetString(401194940));
            }
        }
    }

    public FilterRuleViewModel2(FilterRule filterRule)
    {
        this.filterRule = filterRule;
    }
}
