/*
 * Details editor control: the rule constructor loads the XAML through this(), then sets a
 * FilterRuleDetailsViewModel over the rule as DataContext.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Permissions.Views;

public sealed partial class FilterRuleDetailsView : UserControl, IFilterEditor
{
    public FilterRuleDetailsView()
    {
        this.InitializeComponent();
    }

    public FilterRuleDetailsView(FilterRule rule) : this()
    {
        DataContext = new FilterRuleDetailsViewModel(rule);
    }
}
