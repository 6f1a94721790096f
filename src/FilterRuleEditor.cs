/*
 * Lets a filter rule's value be edited as text and validated through IDataErrorInfo. Every column
 * reports a resource-loaded error while the text is blank or whitespace, and no error otherwise.
 */
using System.ComponentModel;
using PermissionsReporter.Model;

public sealed class FilterRuleEditor : FilterRuleViewModel2, IDataErrorInfo
{
    public FilterRuleEditor(FilterRule rule) : base(rule)
    {
    }

    public string FilterString
    {
        get => filterRule.FilterValue.ToString();
        set
        {
            // A stored value that is not a string compares as null, so any non-null text replaces
            // it and raises the change notification.
            if (filterRule.FilterValue.Value as string != value)
            {
                filterRule.FilterValue.Value = value;
                OnPropertyChanged(ResourceStringLoader.GetString(401194680));
            }
        }
    }

    public string this[string columnName]
    {
        get
        {
            string error = string.Empty;
            if (string.IsNullOrWhiteSpace(FilterString))
                error = ResourceStringLoader.GetString(401194645);

            return error;
        }
    }

    public string Error => string.Empty;
}
