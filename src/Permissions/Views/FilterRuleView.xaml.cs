/*
 * Rule editor control: the rule constructor first loads the XAML through this(), then sets a
 * FilterRuleViewModel over that rule as DataContext.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Permissions.Views
{
    public sealed partial class FilterRuleEditorView : UserControl, IFilterEditor
    {
        public FilterRuleEditorView()
        {
            this.InitializeComponent();
        }
        public FilterRuleEditorView(FilterRule rule) : this()
        {
            DataContext = new FilterRuleViewModel(rule);
        }
    }
}
