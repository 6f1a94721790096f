/*
 * Hosts a filter rule editor that binds to its DataContext; the constructor taking a rule wraps it
 * in a FilterRuleViewModel2, while the parameterless one leaves DataContext unset.
 */
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for FilterRuleView.xaml
    /// </summary>
    public sealed partial class FilterRuleView : UserControl, IFilterEditor
    {
        public FilterRuleView()
        {
            InitializeComponent();            
        }

        public FilterRuleView(FilterRule rule)
        {
            InitializeComponent();
            DataContext = new FilterRuleViewModel2(rule);
        }

    }
}
