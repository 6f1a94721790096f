/*
 * WPF user control that shows one filter rule, bound through a BoolFilterViewModel wrapping that
 * rule.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Views
{
	public sealed partial class FilterRuleDetailView : UserControl, IFilterEditor
	{
		public FilterRuleDetailView()
		{
			InitializeComponent();
		}

		public FilterRuleDetailView(FilterRule rule)
			: this()
		{
			base.DataContext = new BoolFilterViewModel(rule);
		}
	}
}
