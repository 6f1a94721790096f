/*
 * A filter view that, when built from a FilterRule, binds to a BasicPermissionsRule wrapping it.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Views;

public sealed partial class RuleFilterView : UserControl, IFilterView
{
	public RuleFilterView()
	{
		InitializeComponent();
	}

	public RuleFilterView(FilterRule rule)
		: this()
	{
		base.DataContext = new BasicPermissionsRule(rule);
	}
}
