/*
 * OwnerTreeView wraps a RadTreeListView that uses GridKeyboardCommands for keyboard handling, and
 * activating an expandable row toggles it open or closed. Its context menu stays open only over
 * OwnerData rows and selects the row it opened on. A menu item with the matching tag copies that
 * row's formatted details.
 */
using System.Windows;
using System.Windows.Controls;
using PermissionsReporter.Model;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;


namespace Views;

public sealed partial class OwnerTreeView : UserControl
{
    public OwnerTreeView()
    {
        InitializeComponent();
        OwnerTreeListView.KeyboardCommandProvider = new GridKeyboardCommands(OwnerTreeListView);
    }

    void ListView_RowActivated(object? sender, RowEventArgs e)
    {
        if (e.Row is TreeListViewRow row && row.IsExpandable)
        {
            row.IsExpanded = !row.IsExpanded;
        }
    }

    void Share_Select_Opened(object? sender, RoutedEventArgs e)
    {
        RadContextMenu? menu = sender as RadContextMenu;
        if (menu is null)
        {
            return;
        }

        // Right-clicks on a column header close the menu at once, so it appears only over data
        // rows.
        if (menu.GetClickedElement<GridViewHeaderCell>() is not null)
        {
            menu.IsOpen = false;
            return;
        }

        TreeListViewRow? row = menu.GetClickedElement<TreeListViewRow>();

        if (row is null)
        {
            menu.IsOpen = false;
            return;
        }

        // Rows that are not OwnerData close the menu, so ItemClick can count on finding OwnerData
        // under it.
        if (row.Item is not OwnerData)
        {
            menu.IsOpen = false;
            return;
        }

        RadTreeListView? treeListView = row.GetVisualParent<RadTreeListView>();
        if (treeListView is null)
        {
            return;
        }

        // The clicked row is selected so the selection matches the row the menu acts on.
        treeListView.SelectedItem = row.Item;
    }

    void Share_Select_ItemClick(object? sender, RadRoutedEventArgs e)
    {
        RadContextMenu? menu = sender as RadContextMenu;
        if (menu is null)
        {
            return;
        }

        TreeListViewRow? row = menu.GetClickedElement<TreeListViewRow>();
        OwnerData? viewModel = row?.Item as OwnerData;
        if (viewModel is null)
        {
            return;
        }

        if (e.OriginalSource is RadMenuItem menuItem &&
            menuItem.CommandParameter is string tag)
        {
            // Only one tag value is handled; other menu items do nothing here.
            if (tag == StringLookup.xi(-225740258))
            {
                Clipboard.SetText(viewModel.FormattedFullDetailsText!);
            }
        }
    }
}

#pragma warning restore CA1515
