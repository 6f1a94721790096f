namespace Views;

using PermissionsReporter.Model;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;
    
public sealed partial class OwnersView : UserControl 
{
	public OwnersView()
	{
		InitializeComponent();
		copyDetailsMenuItem.CommandParameter = ResourceStringLoader.GetString(401127006);
		this.OwnerTreeList.KeyboardCommandProvider = new TreeListKeyboardCommandProvider(this.OwnerTreeList);
	}

	private void OnContextMenuItemClick(object sender, RadRoutedEventArgs e)
	{
		var contextMenu = sender as RadContextMenu;
		if (contextMenu == null)
		{
			return;
		}

		// Only a right-click on a row whose item is an OwnerData can act; anything else leaves the
		// clipboard untouched.
		var owner = contextMenu.GetClickedElement<TreeListViewRow>()?.Item as OwnerData;
		if (owner == null)
		{
			return;
		}

		// The clicked item's CommandParameter is matched against the loaded resource string, so
		// menu items must use that same string as their parameter.
		if (e.OriginalSource is RadMenuItem menuItem
			&& menuItem.CommandParameter is string parameter
			&& parameter == ResourceStringLoader.GetString(401127006))
		{
			Clipboard.SetText(owner.FormattedFullDetailsText);
		}
	}

	/// <summary>
	/// Opened fires for any right-click in the grid, so header cells, empty space and non-owner
	/// rows close the menu again at once.
	/// </summary>
	private void OnContextMenuOpened(object sender, RoutedEventArgs e)
	{
		var contextMenu = sender as RadContextMenu;
		if (contextMenu == null)
		{
			return;
		}

		// Check if right-click was on a header cell
		var clickedHeaderCell = contextMenu.GetClickedElement<GridViewHeaderCell>();
		if (clickedHeaderCell != null)
		{
			// Suppress the default menu for header cells
			contextMenu.IsOpen = false;
			return;
		}

		// Check if right-click was actually on a row
		var clickedRow = contextMenu.GetClickedElement<TreeListViewRow>();
		if (clickedRow == null)
		{
			// Right-click was on empty space, suppress the context menu
			contextMenu.IsOpen = false;
			return;
		}

		// Check if the clicked row has an OwnerData item
		if (clickedRow.Item is not OwnerData)
		{
			// Not an owner row, suppress the context menu
			contextMenu.IsOpen = false;
			return;
		}

		// We have a valid row - select it
		var treeList = clickedRow.GetVisualParent<RadTreeListView>();
		if (treeList == null)
		{
			return;
		}
		// Selecting the clicked row keeps the selection in step with the row the menu acts on.
		treeList.SelectedItem = clickedRow.Item;
	}

	private void OnRowActivated(object sender, RowEventArgs e)
	{
		// Toggle expansion of an activated row that has children
		if (e.Row is TreeListViewRow row && row.IsExpandable)
		{
			row.IsExpanded = !row.IsExpanded;
		}
	}
}
