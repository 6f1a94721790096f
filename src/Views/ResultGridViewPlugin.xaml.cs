/*
 * Shows the shared PermissionsStore's principal entries in a Telerik grid, keeps a saved grid
 * layout for each report id, and acts on right-click menu commands. The store does the sorting
 * instead of the grid: OnGridSorting sorts the store's entries, reloads the items and cancels the
 * grid's own sort. Tagged messages from WeakReferenceMessenger reload or clear the grid. Each menu
 * item carries a resource string as its command, and HandleMenuCommand matches it against the same
 * strings. Commands it does not recognise go out as a NamedSource for the node's parent.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Controls;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Utility;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Views;

public sealed partial class FileGridControl
{
    /// <summary>
    /// Set by the first OnLoaded, so only later Loaded events refresh the child grids.
    /// </summary>
    private bool hasLoaded;

    public FileGridControl()
    {
        InitializeComponent();
        // The menu items carry the commands that HandleMenuCommand compares.
        openMenuItem.CommandParameter = ResourceStringLoader.GetString(401127150);
        copyPathMenuItem.CommandParameter = ResourceStringLoader.GetString(401127135);
        copyNameMenuItem.CommandParameter = ResourceStringLoader.GetString(401127116);
        copySummaryMenuItem.CommandParameter = ResourceStringLoader.GetString(401127006);
        propertiesMenuItem.CommandParameter = ResourceStringLoader.GetString(401127101);
        propertiesPageMenuItem.CommandParameter = ResourceStringLoader.GetString(401127080);
        folderPropertiesMenuItem.CommandParameter = ResourceStringLoader.GetString(401127055);
        folderPropertiesPageMenuItem.CommandParameter = ResourceStringLoader.GetString(401126752);
        // Registered after InitializeComponent because the message handlers use gridView.
        RegisterMessages();
    }

    public void SaveGridState(GridViewPersistenceHelper persistenceHelper, int reportId)
    {
        if (gridView != null)
        {
            // Clearing the sort descriptors keeps any sort out of the saved layout. The key is a
            // fixed string plus reportId, so each report keeps its own layout.
            gridView.SortDescriptors.Clear();
            persistenceHelper.PersistObjectState(gridView, ResourceStringLoader.GetString(401127154) + reportId);
        }
    }

    public void RestoreGridState(GridViewPersistenceHelper persistenceHelper, int reportId)
    {
        if (gridView != null)
        {
            // Uses the same key as SaveGridState; if the two keys differ, nothing is restored.
            persistenceHelper.RestoreObjectState(gridView, ResourceStringLoader.GetString(401127154) + reportId);
        }
    }

    private void OnGridSorting(object sender, GridViewSortingEventArgs e)
    {
        if (e.Column is not GridViewDataColumn column)
        {
            return;
        }

        string memberName = column.GetDataMemberName();
        // Finds a FileAccessNode property by the column's member name, ignoring case. If no
        // property matches, the method returns without cancelling, so the grid sorts that column
        // itself.
        PropertyDescriptor property = TypeDescriptor.GetProperties(typeof(FileAccessNode)).Find(memberName, true);
        if (property == null)
        {
            return;
        }

        // Any state other than Ascending sorts ascending. Clicks go None → Ascending → Descending
        // → Ascending and never return to None.
        bool ascending = e.OldSortingState != SortingState.Ascending;
        e.NewSortingState = ascending ? SortingState.Ascending : SortingState.Descending;
        PermissionsStore.GetInstance().SortPrincipalEntries(node => property.GetValue(node), ascending);
        gridView.ResetItemsSource(PermissionsStore.GetInstance().GetPrincipalEntries());
        // The sorted entries are already loaded, so cancelling stops the grid from sorting its
        // view again.
        e.Cancel = true;
    }

    private void RegisterMessages()
    {
        // The weak registration does not keep the control alive. Tags other than the two below are
        // ignored.
        WeakReferenceMessenger.Default.Register<TaggedValue>(this, (recipient, message) =>
        {
            string tag = message.Tag;
            if (tag == ResourceStringLoader.GetString(401126887))
            {
                gridView.ResetItemsSource(PermissionsStore.GetInstance().GetPrincipalEntries());
            }
            else if (tag == ResourceStringLoader.GetString(401126877))
            {
                gridView.ClearItemSource();
            }
        });
    }

    private static void HandleMenuCommand(FileSystemNode node, string command)
    {
        // Stays true when a command throws, so a failed command shows an error and is not
        // forwarded.
        bool handled = true;
        try
        {
            if (command == ResourceStringLoader.GetString(401127150))
            {
                PathHelper.OpenPath(node.FullPath);
            }
            else if (command == ResourceStringLoader.GetString(401127135))
            {
                Clipboard.SetText(node.FullPath);
            }
            else if (command == ResourceStringLoader.GetString(401127116))
            {
                Clipboard.SetText(node.Name);
            }
            else if (command == ResourceStringLoader.GetString(401127006))
            {
                // For other node types the command does nothing but still counts as handled.
                if (node is FileAccessNode accessNode)
                {
                    Clipboard.SetText(accessNode.BuildDetailsText());
                }
            }
            else if (command == ResourceStringLoader.GetString(401127101))
            {
                WindowsApi.ShowFileProperties(node.FullPath, null);
            }
            else if (command == ResourceStringLoader.GetString(401127080))
            {
                WindowsApi.ShowFileProperties(node.FullPath, ResourceStringLoader.GetString(401126733));
            }
            else if (command == ResourceStringLoader.GetString(401127055))
            {
                // A node without a parent does nothing here and still counts as handled.
                if (node.Parent != null)
                {
                    WindowsApi.ShowFileProperties(node.Parent.FullPath, null);
                }
            }
            else if (command == ResourceStringLoader.GetString(401126752))
            {
                if (node.Parent != null)
                {
                    WindowsApi.ShowFileProperties(node.Parent.FullPath, ResourceStringLoader.GetString(401126733));
                }
            }
            else
            {
                handled = false;
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // Errors from opening, the clipboard or the property dialogs are shown to the user.
            // OutOfMemoryException is not caught.
            DialogService.ShowError(ex.Message, null);
        }

        // Forwards an unknown command with the parent node to whoever listens for NamedSource. A
        // node with no parent drops it.
        if (!handled && node.Parent != null)
        {
            WeakReferenceMessenger.Default.Send(new NamedSource(node.Parent, command));
        }
    }

    private void OnContextMenuItemClick(object sender, RadRoutedEventArgs e)
    {
        // Works on the selected item, which OnContextMenuOpened set to the right-clicked row.
        if (gridView.SelectedItem is FileAccessNode node && e.OriginalSource is RadMenuItem menuItem)
        {
            HandleMenuCommand(node, (string)menuItem.CommandParameter);
        }
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
        if (sender is not RadContextMenu menu)
        {
            return;
        }

        // The menu does not open on header cells.
        if (menu.GetClickedElement<GridViewHeaderCell>() != null)
        {
            menu.IsOpen = false;
            return;
        }

        GridViewRow row = menu.GetClickedElement<GridViewRow>();
        if (row != null)
        {
            if (row.Item is not FileAccessNode)
            {
                menu.IsOpen = false;
                return;
            }

            // Selecting the clicked row makes the menu command act on that row.
            RadGridView grid = row.GetVisualParent<RadGridView>();
            if (grid != null)
            {
                grid.SelectedItem = row.Item;
            }
        }
        else
        {
            // A click outside any row, such as on empty grid space, closes the menu.
            menu.IsOpen = false;
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (hasLoaded)
        {
            // Runs at Loaded priority so the refresh happens after the pending layout work. ToList
            // takes a copy before any refresh starts, and the filter leaves out the main grid.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                foreach (GridViewEx childGrid in gridView.ChildrenOfType<GridViewEx>().Where(g => g != gridView).ToList())
                {
                    childGrid.Items.Refresh();
                }
            }));
        }

        hasLoaded = true;
    }
}
