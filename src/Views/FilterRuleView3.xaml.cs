/*
 * Shows a filter rule through bindings to an AccountTypeFilter built around the given FilterRule;
 * the parameterless constructor leaves DataContext unset.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Views;

public sealed partial class FilterRuleView3 : UserControl, IFilterRuleView
{
    #region constructors
    public FilterRuleView3()
    {
        InitializeComponent();
    }

    public FilterRuleView3(FilterRule fr) : this()
    {
        DataContext = new AccountTypeFilter(fr);
    }
    #endregion constructors
}
