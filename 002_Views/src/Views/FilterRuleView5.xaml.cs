using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Views;

/// <summary>
/// Interaction logic for FilterRuleView5.xaml
/// </summary>
public sealed partial class FilterRuleView5 : UserControl, IFilterRuleView
{
    public FilterRuleView5()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Wraps the given rule in a FilterRuleViewModel that becomes this view's DataContext.
    /// </summary>
    public FilterRuleView5(FilterRule filter)
        : this()
    {
        DataContext = new FilterRuleViewModel(filter);
    }
}
