/*
 * A WPF control that edits a filter rule by binding its XAML to a view model wrapping the given
 * rule.
 */
namespace Views
{
    using PermissionsReporter.Model;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AddFilterView.xaml
    /// </summary>
    public sealed partial class FilterRuleEditor2 : UserControl, IFilterEditor
    {
        public FilterRuleEditor2()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Calls the parameterless constructor first, so the XAML is loaded before the view model
        /// is set as the binding source.
        /// </summary>
        public FilterRuleEditor2(FilterRule rule) : this() => this.DataContext = new FilterRuleViewModel(rule);
    }
}
