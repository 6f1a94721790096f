/*
 * WPF user control for editing one filter rule; its bindings resolve against a
 * BasicPermissionFilterViewModel built from the rule.
 */
using PermissionsReporter.Model;
using System.Windows.Controls;

namespace Views
{
	public sealed partial class FilterRuleEditorView : UserControl, IFilterEditor
	{
		public FilterRuleEditorView()
		{
			InitializeComponent();
		}

		public FilterRuleEditorView(FilterRule rule)
			: this()
		{
			base.DataContext = new BasicPermissionFilterViewModel(rule);
		}
	}
}
