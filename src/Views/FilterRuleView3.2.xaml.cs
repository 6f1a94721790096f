/*
 * A filter view that, when built from a FilterRule, binds to a jy wrapping that rule.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Views;

public sealed partial class FilterRuleView3 : UserControl, IFilterView
{
	public FilterRuleView3()
	{
		InitializeComponent();
	}

	public FilterRuleView3(FilterRule rule)
		: this()
	{
		base.DataContext = new jy(rule);
	}
}
