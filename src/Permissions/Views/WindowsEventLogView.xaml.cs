/*
 * List editor control: the rule constructor loads the XAML through this(), then sets a
 * FilterRuleListViewModel over the rule as DataContext.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Permissions.Views
{
    public sealed partial class FilterRuleListView : UserControl, IFilterEditor
    {
        public FilterRuleListView()
        {
            this.InitializeComponent();
        }

        public FilterRuleListView(FilterRule rule) : this()
        {
            DataContext = new FilterRuleListViewModel(rule);
        }
    }
}
