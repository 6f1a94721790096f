/*
 * Filter rule editor; the rule-taking constructor wraps the given FilterRule in a BoolFilterRule
 * and uses it as DataContext.
 */
using System.Windows.Controls;

namespace Views
{
	public sealed partial class FilterRuleView : global::System.Windows.Controls.UserControl, IFilterView
	{
		public FilterRuleView()
		{
			this.InitializeComponent();
		}

		public FilterRuleView(global::PermissionsReporter.Model.FilterRule filterRule) : this()
		{
			base.DataContext = new BoolFilterRule(filterRule);
		}
	}
}
