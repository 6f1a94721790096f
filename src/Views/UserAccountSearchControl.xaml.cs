/*
 * Filter rule editor whose data context wraps the given rule in an ApplyScopeRuleViewModel.
 */
using System.Windows.Controls;
using PermissionsReporter.Model;

namespace Views;

public sealed partial class FilterRuleView4 : UserControl, IFilterRuleView
{
    public FilterRuleView4()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the XAML is loaded before the data context is
    /// set.
    /// </summary>
    public FilterRuleView4(FilterRule filterRule) : this()
    {
        this.DataContext = new ApplyScopeRuleViewModel(filterRule);
    }
}
