/*
 * A grid of security principals driven by CommandMessage broadcasts: one command kind reloads the
 * rows sorted by account name, a second clears them, and any other kind is ignored. The layout is
 * saved and restored under a key made from a lookup string plus the index. On every Loaded event
 * after the first, nested grids are refreshed. The context menu picks the right-clicked row and
 * copies that principal's short or full details.
 */
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Controls;
using PermissionsReporter.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Views;

public sealed partial class PermissionsGridView : UserControl
{
    private bool _loadedOnce;

    public PermissionsGridView()
	{
		InitializeComponent();
        RegisterMessages();
	}

    public void SaveLayout(PermissionsReporter.Utility.GridViewPersistenceHelper helper, int index)
    {
        if (grid != null)
        {
            grid.SortDescriptors.Clear();
            // Sorting is cleared before persisting, so a restored layout comes back unsorted.
            helper.PersistObjectState(grid, StringLookup.xi(-225770197) + index.ToString());
        }
    }

    public void RestoreLayout(PermissionsReporter.Utility.GridViewPersistenceHelper helper, int index)
    {
        if (grid != null)
        {
            helper.RestoreObjectState(grid, StringLookup.xi(-225770197) + index.ToString());
        }
    }

    private void RegisterMessages()
    {
        WeakReferenceMessenger.Default.Register<CommandMessage>(this, new MessageHandler<object, CommandMessage>(HandleCommandMessage));
    }

    private void Root_Loaded(object sender, RoutedEventArgs e)
    {
        // The first Loaded is skipped; later ones post the refresh at Loaded priority so it runs
        // after pending loading work.
        if (_loadedOnce)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(RefreshChildGrids));
        }
        _loadedOnce = true;
    }

    private void RefreshChildGrids()
    {
        // The root grid is excluded so only nested grids refresh, and the list is materialized
        // before looping.
        foreach (GridViewEx item in (from child in grid.ChildrenOfType<GridViewEx>()
        where !object.ReferenceEquals(child, grid)
        select child).ToList())
        {
            item.Items.Refresh();
        }
    }

    private void HandleCommandMessage(object recipient, CommandMessage message)
    {
        IReadOnlyList<SecurityPrincipalDetails> principals;
        string kind = message.ftw;
        string refreshKind = StringLookup.xi(-225770152);
        // A refresh-kind message reloads the rows, a second kind falls through to ClearItemSource
        // below, and anything else returns without changes.
        if (!(kind == refreshKind))
        {
            if (!(kind == StringLookup.xi(-225770057)))
            {
                return;
            }
        }
        else
        {
            // Rebuilds the rows from the principals returned by awa(false), wrapping each one and
            // ordering them by AccountName.
            principals = ReportContext.bmg().bmu().awa(false);
            grid.ResetItemsSource(from x in principals
            orderby x.AccountName
            select new PrincipalDetailsItem(x));
            return;
        }
        grid.ClearItemSource();
    }

    private void MenuItem_Click(object sender, RadRoutedEventArgs e)
    {
        PrincipalDetailsItem selected = grid.SelectedItem as PrincipalDetailsItem;
        // With no selected principal row there is nothing to copy.
        if (selected == null)
        {
            return;
        }
        RadMenuItem menuItem = e.OriginalSource as RadMenuItem;
        string parameter;
        if (menuItem != null && (parameter = menuItem.CommandParameter as string) != null)
        {
            if (parameter == StringLookup.xi(-225770240))
            {
                Clipboard.SetText(selected.FormattedDetailsText);
            }
            else if (parameter == StringLookup.xi(-225740258))
            {
                Clipboard.SetText(selected.FormattedFullDetailsText);
            }
        }
    }

    private void RadContextMenu_Opened(object sender, RoutedEventArgs e)
    {
        if (sender is RadContextMenu menu)
        {
            // A right-click on a column header closes the menu at once; on a row it first selects
            // that row, so MenuItem_Click acts on the clicked principal.
            if (menu.GetClickedElement<GridViewHeaderCell>() != null)
            {
                menu.IsOpen = false;
            }
            else if (menu.GetClickedElement<GridViewRow>() is { } row && row.GetVisualParent<RadGridView>() is { } gridView)
            {
                gridView.SelectedItem = row.Item;
            }
        }
    }
}
