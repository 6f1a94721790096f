/*
 * Code-behind for a filter rule editor; the rule-taking constructor wraps the rule in a
 * PermissionsFilterViewModel as data context.
 */
using System.Windows;
using System.Windows.Controls;
using PermissionsReporter.Model;

namespace Views;

public sealed partial class FilterRuleEditView : IFilterRuleView
{
    public FilterRuleEditView()
    {
        InitializeComponent();
    }

    public FilterRuleEditView(FilterRule rule) : this()
    {
        DataContext = new PermissionsFilterViewModel(rule);
    }
}
