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
    /// Wraps the given boolean rule in a BoolFilterRuleViewModel that becomes this view's DataContext.
    /// </summary>
    public FilterRuleView5(FilterRule filter)
        : this()
    {
        DataContext = new BoolFilterRuleViewModel(filter);
    }
}
