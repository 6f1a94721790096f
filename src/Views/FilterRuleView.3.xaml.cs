/*
 * WPF user control for editing a filter rule; the rule-taking constructor chains to the
 * parameterless one, then sets an edit view model as data context.
 */
using System.Windows.Controls;

using PermissionsReporter.Class;
using PermissionsReporter.Model;
using PermissionsReporter.Core.Helper;

namespace Views
{
    /// <summary>
    /// Interaction logic for FilterRuleView.xaml
    /// </summary>
    public sealed partial class FilterRuleView : UserControl, IRuleView
    {
        public FilterRuleView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() loads the XAML before DataContext is assigned.
        /// </summary>
        public FilterRuleView(FilterRule filterRule)
            : this()
        {
            DataContext = new FilterRuleEditViewModel(filterRule);
        }
    }
}
