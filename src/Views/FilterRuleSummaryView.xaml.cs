/*
 * Shows a summary of a filter rule by wrapping the given FilterRule in a FileRightsFilter, which
 * becomes the view's binding source.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Views;

public sealed partial class FilterRuleSummaryView : UserControl, IFilterRuleView
{
    #region constructors
    public FilterRuleSummaryView()
    {
        InitializeComponent();
    }

    public FilterRuleSummaryView(FilterRule fr) : this()
    {
        DataContext = new FileRightsFilter(fr);
    }
    #endregion constructors
}
