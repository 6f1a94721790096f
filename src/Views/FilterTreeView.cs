/*
 * Shows the filter rule group as a tree that stays fully expanded, refreshing and expanding it on
 * load, on theme change and after reloading; preview collapse and selection events are marked
 * handled.
 */
namespace Views;

using System.Windows;
using System.Windows.Controls;
using Telerik.Windows;
using Telerik.Windows.Controls;

public sealed partial class FilterTreeView : UserControl
{
	public FilterTreeView()
	{
		InitializeComponent();
		ThemeSettings.ThemeChangedHandler handler = _ => RefreshTree();
		ThemeSettings.Instance.ThemeChanged += handler;
	}

	private void OnTreePreviewCollapsed(object sender, RadRoutedEventArgs e)
	{
		e.Handled = true;
	}

	private void OnTreePreviewSelected(object sender, RadRoutedEventArgs e)
	{
		e.Handled = true;
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		RefreshTree();
	}

	public void ReloadOwners()
	{
		// Clearing the data context first forces a rebind even if the same group instance comes
		// back.
		base.DataContext = null;
		base.DataContext = FilterRuleManager.GetInstance().GetFilterRuleGroup();
		RefreshTree();
	}

	public void RefreshTree()
	{
        this.MainTree.Items.Refresh();
		// Updating the layout generates item containers before ExpandAll runs.
		this.MainTree.UpdateLayout();
		this.MainTree.ExpandAll();
	}
}
