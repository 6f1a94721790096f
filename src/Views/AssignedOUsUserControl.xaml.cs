/*
 * Editor control that builds a FilterRuleAssignedOU from the given FilterRule and binds its XAML
 * to that object's Model; the parameterless constructor leaves the rule field unset.
 */
using System.Windows;
using System.Windows.Controls;
using PermissionsReporter.Model;
using Telerik.Windows.Controls;

namespace Views
{
	/// <summary>
	/// Interaction logic for AssignedOUsUserControl.xaml
	/// </summary>
	public sealed partial class FilterRuleEditor : UserControl, IFilterEditor
	{
		FilterRuleAssignedOU rule;
		public FilterRuleEditor()
		{
			InitializeComponent();
		}

		public FilterRuleEditor (PermissionsReporter.Model.FilterRule frule) :this()
		{
			rule = new FilterRuleAssignedOU(frule);

		
			this.DataContext = rule.Model;
		}
	}
}
