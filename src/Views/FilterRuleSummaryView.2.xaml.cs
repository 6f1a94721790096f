/*
 * A WPF user control for one filter rule: the parameterless constructor builds the XAML visuals,
 * and the rule constructor chains to it first.
 */
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for FilterRuleSummaryView.xaml
    /// </summary>
    public sealed partial class FilterRuleSummaryView : UserControl, IRuleView
    {
        public FilterRuleSummaryView()
        {
            InitializeComponent();
        }

        public FilterRuleSummaryView(PermissionsReporter.Model.FilterRule filterRule) : this()
        {
            // Wraps the rule in a view model so the control's bindings read from it.
            this.DataContext = new FilterRuleViewModel(filterRule); 
        }
    }
}
