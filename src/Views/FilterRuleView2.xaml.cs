/*
 * A WPF user control for one filter rule, built like the summary view but bound to
 * FilterRuleViewModel2 rather than FilterRuleViewModel.
 */
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for FilterRuleView2.xaml
    /// </summary>
    public sealed partial class FilterRuleView2 : UserControl, IRuleView
    { 
        public FilterRuleView2()
        {
            InitializeComponent();
        }

        public FilterRuleView2(PermissionsReporter.Model.FilterRule filterRule) : this()
        {
            // Runs after InitializeComponent through this(), so the elements already exist when
            // they get their data context.
            this.DataContext = new FilterRuleViewModel2(filterRule);
             
        }
    }
}
