/*
 * Sets up a tree list of owners. The constructor installs a grid keyboard command provider. The
 * context menu appears only over rows holding OwnerData, and it can copy an owner's formatted
 * details. Activating an expandable row toggles its expansion.
 */
using PermissionsReporter.Model;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;

namespace Views;

public sealed partial class OwnerPermissionsView : UserControl {
    public OwnerPermissionsView()
    {
        InitializeComponent();
        OwnerTree.KeyboardCommandProvider = new GridKeyboardCommandProvider(OwnerTree);
    }

    private void OnContextMenuOpened(object? sender, RoutedEventArgs e)
    {
        if (sender is not RadContextMenu contextMenu)
        {
            return;
        }
        // A right-click on a column header closes the menu at once, so the menu never shows over
        // headers.
        var headerCell = contextMenu.GetClickedElement<GridViewHeaderCell>();
        if (headerCell is not null)
        {
            contextMenu.IsOpen = false;
            return;
        }
        var row = contextMenu.GetClickedElement<TreeListViewRow>();
        if (row is null)
        {
            contextMenu.IsOpen = false;
            return;
        }
        // The menu also closes for rows whose item is not OwnerData, such as other node types in
        // the tree.
        if (row.Item is not OwnerData)
        {
            contextMenu.IsOpen = false;
            return;
        }
        var treeListView = row.GetVisualParent<RadTreeListView>();
        if (treeListView is not null)
        {
            // Selecting the clicked row makes the tree's selection follow the row the menu was
            // opened on.
            treeListView.SelectedItem = row.Item;
        }
    }

    private void OnContextMenuItemClick(object? sender, Telerik.Windows.RadRoutedEventArgs e)
    {
        if (sender is not RadContextMenu contextMenu)
        {
            return;
        }
        var row = contextMenu.GetClickedElement<TreeListViewRow>();
        // Clicks that do not come from an OwnerData row are ignored before any menu item is
        // examined.
        if (row?.Item is not OwnerData ownerData)
        {
            return;
        }
        var menuItem = e.OriginalSource as RadMenuItem;
        if (menuItem != null)
        {
            var commandParameter = menuItem.CommandParameter as string;
            // Only the menu item whose CommandParameter equals this resource string copies text;
            // other items do nothing here.
            if (commandParameter != null && commandParameter == ResourceStrings.GetString(1540889204))
            {
                Clipboard.SetText(ownerData.FormattedFullDetailsText);
            }
        }
    }

    private void OnOwnerTreeRowActivated(object? sender, RowEventArgs e)
    {
        var row = e.Row as TreeListViewRow;
        if (row != null && row.IsExpandable)
        {
            // Activating an expandable row flips its expanded state, and leaf rows are left alone.
            row.IsExpanded = !row.IsExpanded;
        }
    }
}
