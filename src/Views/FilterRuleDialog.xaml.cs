/*
 * A filter view whose rule constructor wraps the given FilterRule in a view model used as
 * DataContext.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Views;

public sealed partial class FilterRuleDialog : UserControl, IFilterView
{
	public FilterRuleDialog()
	{
		InitializeComponent();
	}

	public FilterRuleDialog(FilterRule rule)
		: this()
	{
		base.DataContext = new dje_zTZ6M96TAG33KH37SGYS6BSCTNX92Z8RWU3_ejd(rule);
	}
}
