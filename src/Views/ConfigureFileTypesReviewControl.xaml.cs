/*
 * Hosts a grid of ShareSecurityEntry rows, saves and restores its layout through a
 * GridViewPersistenceHelper, and offers a row context menu that copies an entry's text to the
 * clipboard. Connect runs while InitializeComponent loads the markup. It stores the grid and wires
 * the menu's Opened and ItemClick handlers; until then gridView is null and the save and restore
 * methods do nothing. Layouts are keyed by a fixed prefix plus the caller's index, so panels
 * sharing one helper need distinct indexes to keep separate layouts. The Opened handler selects
 * the right-clicked row, which is what ItemClick later reads.
 */
using PermissionsReporter.Controls;
using PermissionsReporter.Utility;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Views;

public sealed class GridViewPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
{
    internal PermissionsReporter.Controls.GridViewEx gridView;

    private bool contentLoaded;

    public GridViewPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Persists all settings from the state variable to state string.
    /// </summary>
    /// <param name="helper">Instance of GridViewPersistenceHelper object</param>
    /// <param name="index">Control specifier number</param>
    public void SaveGridState(GridViewPersistenceHelper helper, int index)
    {
        if (gridView != null)
        {
            // Sorting is cleared before the state is captured, so saved layouts hold no sort
            // descriptors, and the live grid loses its current sort as a side effect.
            gridView!.SortDescriptors.Clear();
            helper.PersistObjectState(gridView, StringLookup.xi(-225770100) + index);
        }
    }

    /// <summary>
    /// Restores all settings from the state string to state variable. 
    /// </summary>
    /// <param name="helper">Instance of GridViewPersistenceHelper object</param>
    /// <param name="index">Control specifier number</param>
    public void RestoreGridState(GridViewPersistenceHelper helper, int index)
    {
        if (gridView != null)
        {
            // Default grouping is added first, so a grid with no saved state still shows the
            // two-level grouping; the restore that follows is applied on top of it.
            AddDefaultGrouping();
            helper.RestoreObjectState(gridView, StringLookup.xi(-225770100) + index);
        }
    }

    /// <summary>
    /// Groups rows by the first column, then by the second, both ascending; the grid needs at least
    /// two columns or the Columns indexer fails.
    /// </summary>
    private void AddDefaultGrouping()
    {
        GroupDescriptorCollection firstDescriptors = gridView!.GroupDescriptors;
        firstDescriptors.Add(new ColumnGroupDescriptor()
        {
            Column = gridView!.Columns[0],
            SortDirection = System.ComponentModel.ListSortDirection.Ascending
        });

        GroupDescriptorCollection secondDescriptors = gridView!.GroupDescriptors;
        secondDescriptors.Add(new ColumnGroupDescriptor()
        {
            Column = gridView!.Columns[1],
            SortDirection = System.ComponentModel.ListSortDirection.Ascending
        });
    }

    private void ContextMenu_Opened(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is not RadContextMenu contextMenu)
        {
            return;
        }

        // A click on a header, outside any row, or on a row whose item is not a ShareSecurityEntry
        // closes the menu, so it stays open only over entry rows.
        if (contextMenu.GetClickedElement<GridViewHeaderCell>() != null)
        {
            contextMenu.IsOpen = false;
            return;
        }

        GridViewRow? clickedRow = contextMenu.GetClickedElement<GridViewRow>();

        if (clickedRow == null)
        {
            contextMenu.IsOpen = false;
            return;
        }

        if (clickedRow.Item is not ShareSecurityEntry)
        {
            contextMenu.IsOpen = false;
            return;
        }

        // Selection is set on the row's own parent grid found in the visual tree; if none is found
        // the menu stays open with the selection unchanged.
        RadGridView? parentGrid = clickedRow.GetVisualParent<RadGridView>();
        if (parentGrid != null)
        {
            parentGrid.SelectedItem = clickedRow.Item;
        }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
    public void InitializeComponent()
    {
        if (contentLoaded) return;
        contentLoaded = true;
        System.Uri uri = new(StringLookup.xi(-225770001), System.UriKind.Relative);
        System.Windows.Application.LoadComponent(this, uri);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
    internal System.Delegate CreateEventHandler(System.Type delegateType, string handler)
    {
        // Binds a handler method named in markup to this instance.
        return System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        // Connection ids come from the compiled markup: 1 is the row context menu, 2 is the grid.
        switch (connectionId)
        {
            case 1:
                {
                    ((RadContextMenu)(target)).ItemClick += new Telerik.Windows.RadRoutedEventHandler((object sender, Telerik.Windows.RadRoutedEventArgs args) =>
                    {
                        // The entry comes from the grid selection, not the clicked row; with
                        // nothing selected, or a non-entry selected, the click does nothing.
                        ShareSecurityEntry? selectedEntry = gridView!.SelectedItem as ShareSecurityEntry;
                        if (selectedEntry == null)
                        {
                            return;
                        }

                        if (((System.Windows.RoutedEventArgs)(args)).OriginalSource is RadMenuItem menuItem)
                        {
                            string? commandParameter = menuItem.CommandParameter as string;
                            // Only a menu item whose CommandParameter string equals one fixed
                            // value triggers the copy; other items are ignored here.
                            if (commandParameter != null &&
                                commandParameter == StringLookup.xi(-225770240))
                            {
                                System.Windows.Clipboard.SetText(selectedEntry.car());
                            }
                        }
                    });
                    ((RadContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler(ContextMenu_Opened);
                    return;
                }
            case 2:
                {
                    gridView = (PermissionsReporter.Controls.GridViewEx)(target);
                    return;
                }
            default:
                {
                    // Unknown ids only set the loaded flag, which InitializeComponent has already
                    // set.
                    contentLoaded = true;
                    return;
                }
        }
    }
}
