/*
 * The rule constructor chains to this(), so InitializeComponent runs before the rule is wrapped in
 * a FilterRuleEditor and set as DataContext.
 */
using System.Windows.Controls;
using PermissionsReporter.Model;

namespace Views;

public sealed partial class FilterRuleView2 : UserControl, IFilterRuleView
{
    public FilterRuleView2()
    {
        InitializeComponent();
    }

    public FilterRuleView2(FilterRule rule) : this()
    {
        base.DataContext = new FilterRuleEditor(rule);
    }
}
