/*
 * Code-behind for a view that lists security principals in a grid and reacts to messenger
 * broadcasts. Each TaggedValue message is matched against two resource strings: one reloads the
 * grid from the principal cache, sorted by account name and wrapped in view models, and the other
 * empties it. The grid layout is saved and restored under a key built from a caller-supplied
 * index. A right-click selects the row under the cursor, so the menu handler can copy text from
 * the selected principal.
 */
using Telerik.Windows.Controls.GridView;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Utility;
using System;
using PermissionsReporter.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace Views;
public sealed partial class PrincipalsView
{
    private bool hasLoaded;
    public PrincipalsView()
    {
        InitializeComponent();
        RegisterMessages();
    }

    /// <summary>
    /// Sort descriptors are cleared before persisting, so the saved state holds no sort order. The
    /// key is a fixed prefix plus the index; for example, index 2 gives "PersistMsgReportList2".
    /// </summary>
    public void SaveGridState(GridViewPersistenceHelper helper, int index)
    {
        if (PrincipalsGrid != null)
        {
            PrincipalsGrid.SortDescriptors.Clear();
            helper.PersistObjectState(PrincipalsGrid, "PersistMsgReportList" + index.ToString());
        }
    }

    /// <summary>
    /// The index must match the one given to SaveGridState, or a different key is read.
    /// </summary>
    public void RestoreGridState(GridViewPersistenceHelper helper, int index)
    {
        if (PrincipalsGrid != null)
        {
            helper.RestoreObjectState(PrincipalsGrid, "PersistMsgReportList" + index.ToString());
        }
    }

    private void RegisterMessages()
    {
        // The messenger holds only a weak reference to this view, so registration does not keep it
        // alive; every TaggedValue arrives here and is filtered by tag.
        WeakReferenceMessenger.Default.Register<TaggedValue>(this, OnMessageReceived);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again when the view re-enters the visual tree; the first time only sets
        // the flag, and later times refresh the nested grids.
        if (hasLoaded)
        {
            // Queued at Loaded priority so the search runs after the current layout pass; ToList
            // snapshots the child grids before any of them is refreshed.
            _ = Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                foreach (GridViewEx grid in PrincipalsGrid.ChildrenOfType<GridViewEx>().Where(IsNotPrincipalsGrid).ToList())
                {
                    grid.Items.Refresh();
                }
            }));
        }
        hasLoaded = true;
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
        if (sender is not RadContextMenu menu)
        {
            return;
        }
        // A right-click on a column header closes the menu at once instead of offering row
        // commands.
        if (menu.GetClickedElement<GridViewHeaderCell>() != null)
        {
            menu.IsOpen = false;
            return;
        }
        // The clicked row's owning grid, which may be a nested grid, gets it as SelectedItem, so
        // the item handler acts on the row under the cursor.
        GridViewRow? row = menu.GetClickedElement<GridViewRow>();
        RadGridView? grid = row?.GetVisualParent<RadGridView>();
        if (grid != null)
        {
            grid.SelectedItem = row?.Item;
        }
    }

    private void OnContextMenuItemClick(object sender, Telerik.Windows.RadRoutedEventArgs e)
    {
        if (PrincipalsGrid.SelectedItem is not PrincipalDetailsViewModel item)
        {
            return;
        }

        if (e.OriginalSource is not RadMenuItem menuItem)
        {
            return;
        }

        // A null or unknown command parameter copies nothing.
        switch (menuItem.CommandParameter as string)
        {
            case "CopyDisplayName":
                Clipboard.SetText(item.FormattedDetailsText);
                break;
            case "CopySID":
                Clipboard.SetText(item.FormattedFullDetailsText);
                break;
            default:
                break;
        }
    }

    private void OnMessageReceived(object recipient, TaggedValue message)
    {
        List<SecurityPrincipalDetails> principals;
        string tag = message.Tag;
        // Tags are compared with localized strings loaded by id, so sender and receiver must
        // resolve the same resource values.
        if (tag == ResourceStringLoader.GetString(401129244))
        {
            // The list is ordered by AccountName ascending and each principal is wrapped in
            // PrincipalDetailsViewModel before it replaces the grid's source.
            principals = PermissionsStore.GetInstance().GetPrincipalCache().GetPrincipals(false);
            PrincipalsGrid.ResetItemsSource(principals.OrderBy(principal => principal.AccountName)
                .Select(principal => new PrincipalDetailsViewModel(principal)));
        }
        else if (tag == ResourceStringLoader.GetString(401129457))
        {
            PrincipalsGrid.ClearItemSource();
        }
    }

    /// <summary>
    /// Used as the filter in OnLoaded so the top-level grid is not refreshed along with its nested
    /// grids.
    /// </summary>
    private bool IsNotPrincipalsGrid(GridViewEx grid)
    {
        return grid != PrincipalsGrid;
    }
}
