/*
 * Hosts a Telerik grid, saves and restores its layout through a persistence helper under the key
 * "gv" plus an index, and runs a row context menu that copies a share security entry to the
 * clipboard. A restore first adds ascending groupings on the first two columns and then applies
 * the saved state. The menu stays open only over a data row holding a ShareSecurityEntry, and it
 * selects that row so the click handler can act on it.
 */
using PermissionsReporter.Controls;
using PermissionsReporter.Utility;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Views;

/// <summary>
/// Interaction logic for GridViewHost.xaml
/// </summary>
public sealed partial class GridViewHost : UserControl
{
    public GridViewHost()
    {
        InitializeComponent();
    }


    public void PersistGridState(PermissionsReporter.Utility.GridViewPersistenceHelper helper, int index)
    {
        if (gridView != null)
        {
            // Sort descriptors are cleared just before saving, so sorting is never part of the
            // persisted state.
            gridView.SortDescriptors.Clear();
            helper.PersistObjectState(gridView, "gv" + index);
        }
    }


    public void RestoreGridState(PermissionsReporter.Utility.GridViewPersistenceHelper helper, int index)
    {
        if (gridView != null)
        {
            // Default groups are added before the saved state is applied. Columns[0] and
            // Columns[1] must exist, or the indexing throws.
            AddDefaultGroups();
            helper.RestoreObjectState(gridView, "gv" + index);
        }
    }


    private void AddDefaultGroups()
    {
        GroupDescriptorCollection descriptors = gridView.GroupDescriptors;
        var groupColOne = new ColumnGroupDescriptor
        {
            Column = gridView.Columns[0],
            SortDirection = System.ComponentModel.ListSortDirection.Ascending
        };
        descriptors.Add(groupColOne);
        GroupDescriptorCollection descriptors2 = gridView.GroupDescriptors;
        var groupColTwo = new ColumnGroupDescriptor
        {
            Column = gridView.Columns[1],
            SortDirection = System.ComponentModel.ListSortDirection.Ascending
        };
        descriptors2.Add(groupColTwo);
    }


    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
        if (sender is RadContextMenu radContextMenu)
        {
            var clickedHeader = radContextMenu.GetClickedElement<GridViewHeaderCell>();
            if (clickedHeader != null)
            {
                radContextMenu.IsOpen = false;

                return;
            }

            var clickedElement = radContextMenu.GetClickedElement<GridViewRow>();
            if (clickedElement == null)
            {
                radContextMenu.IsOpen = false;

                return;
            }
            if (clickedElement.Item is not ShareSecurityEntry)
            {
                radContextMenu.IsOpen = false;

                return;
            }
            var grid = clickedElement.GetVisualParent<RadGridView>();
            if (grid != null)
            {
                // Selecting the clicked row is what lets OnContextMenuItemClick read the entry
                // from SelectedItem.
                grid.SelectedItem = clickedElement.Item;
            }
        }
    }


    private void OnContextMenuItemClick(object sender, RadRoutedEventArgs e)
    {
        if (gridView.SelectedItem is not ShareSecurityEntry selectedObject)
        {
            return;
        }

        if (e.OriginalSource is RadMenuItem menuItem && menuItem.CommandParameter is string parameter)
        {
            // Only the "Copy" parameter has an action; any other menu item does nothing here.
            if (parameter == "Copy")
            {
                Clipboard.SetText(selectedObject.ToClipboard());
            }
        }
    }
}
