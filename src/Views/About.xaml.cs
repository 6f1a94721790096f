/*
 * Keeps the first row of the page's grid selected and resets its search box. The grid's first item
 * is selected when the page loads and again whenever a CommandMessage naming "PermissionsGridView"
 * arrives. Showing the search panel clears its previous search text.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.GridView.SearchPanel;

namespace Views;

[Guid("A8D76BFE-4BCA-4D0B-B14B-EC6E4B4DFF21")]
public sealed partial class GridViewPage : ViewBase
{
    public GridViewPage()
    {
        this.InitializeComponent();
        this.Register();
    }

    private void Register()
    {
        // WeakReferenceMessenger holds the page weakly, so this registration alone does not keep
        // the page alive.
        WeakReferenceMessenger.Default.Register<CommandMessage>(this, (s, m) =>
        {
            if (m.DataControlName == "PermissionsGridView")
            {
                Select_First_Row();
            }
        });
    }

    private void PageLoaded(object sender, RoutedEventArgs e)
    {
        this.Select_First_Row();
    }

    private void Select_First_Row()
    {
        // Only a ListCollectionView source with at least one item is handled; other sources or an
        // empty view leave the selection as it is.
        if (GridView.ItemsSource is System.Windows.Data.ListCollectionView v &&
            v.Count > 0)
        {
            GridView.SelectedItem = v.GetItemAt(0);
        }
    }

    private void Search_Panel_Visibility_Changed(object? sender, Telerik.Windows.Controls.VisibilityChangedEventArgs e)
    {
        // The clear command runs each time the panel opens, targeting the first search panel found
        // in the grid's visual tree.
        if (e.NewVisibility == Visibility.Visible)
        {
            ((RoutedCommand)GridViewSearchPanelCommands.ClearSearchValue)?.Execute(null, GridView.ChildrenOfType<GridViewSearchPanel>().FirstOrDefault());
        }
    }
}
