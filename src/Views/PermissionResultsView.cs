/*
 * Results grid for share security entries, with per-tab layout persistence and a row context menu.
 * Layouts are saved and restored under a key built from the tab id, and default grouping is added
 * before a saved layout is applied. Opening the context menu selects the right-clicked row, and
 * the menu item handler then reads that selection, so the two handlers depend on each other.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using PermissionsReporter.Controls;
using PermissionsReporter.Utility;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Views
{
    public sealed partial class PermissionResultsView : UserControl, IComponentConnector
    {
        public PermissionResultsView()
        {
            InitializeComponent();
        }

        #region Public Methods

        public void SaveLayout(GridViewPersistenceHelper persistenceHelper, int tabId)
        {
            // Nothing is saved when the grid is not available; for tabId 2 the state is stored
            // under PermissionsReporterViewTab2.
            if (GridControl != null)
            {
                // Sorting is cleared before saving, so sort order is never part of the persisted
                // layout.
                GridControl.SortDescriptors.Clear();
                // each tab has its own state for results views
                persistenceHelper.PersistObjectState(GridControl, @"PermissionsReporterViewTab" + tabId);
            }
        }

        public void RestoreLayout(GridViewPersistenceHelper persistenceHelper, int tabId)
        {
            // The defaults are put in place first, and any layout saved for the tab is applied
            // after them.
            if (GridControl != null)
            {
                // first set some default groupings - Directory and Object Type
                AddDefaultGrouping();

                // each tab has its own state for results views
                persistenceHelper.RestoreObjectState(GridControl, @"PermissionsReporterViewTab" + tabId);
            }
        }

        #endregion

        #region Private Methods

        private void AddDefaultGrouping()
        {
            // Groups by the first column and then by the second, both ascending. The order of
            // adding makes column 0 the outer group, and the grid needs at least two columns.
            GroupDescriptorCollection groupDescriptorCollection = GridControl.GroupDescriptors;

            ColumnGroupDescriptor columnGroupDescriptor = new ColumnGroupDescriptor();
            columnGroupDescriptor.Column = GridControl.Columns[0];
            columnGroupDescriptor.SortDirection = ListSortDirection.Ascending;
            groupDescriptorCollection.Add(columnGroupDescriptor);

            // This reads the same GroupDescriptors collection again, so both descriptors land in
            // one collection.
            GroupDescriptorCollection groupDescriptorCollection1 = GridControl.GroupDescriptors;

            ColumnGroupDescriptor columnGroupDescriptor1 = new ColumnGroupDescriptor();
            columnGroupDescriptor1.Column = GridControl.Columns[1];
            columnGroupDescriptor1.SortDirection = ListSortDirection.Ascending;
            groupDescriptorCollection1.Add(columnGroupDescriptor1);
        }

        #endregion

        #region Event Handling

        /// <summary>Handle the context menu item clicks</summary>
        private void OnMenuItemClick(object sender, RadRoutedEventArgs e)
        {
            // The grid selection stands in for the clicked row, which relies on
            // OnContextMenuOpened having selected it.
            ShareSecurityEntry? resultItem = GridControl.SelectedItem as ShareSecurityEntry;
            if (resultItem == null)
            {
                // no context
                return;
            }

            string? radMenuItem;

            // the DataContext doesn't seem to be appropriate here, it doesn't resolve to the current item being right-clicked
            if (e.OriginalSource is RadMenuItem menuItem)
            {
                radMenuItem = menuItem.CommandParameter as string;

                // special copy command needs mapping to the row template
                if (radMenuItem != null && (radMenuItem == "CopyCommand"))
                {
                    Clipboard.SetText(resultItem.GetClipboardString());
                }
            }
        }

        private void OnContextMenuOpened(object view, RoutedEventArgs args)
        {
            RadContextMenu? menu = view as RadContextMenu;
            if (menu == null)
            {
                return;
            }

            // Clicks on a header cell, outside any row, or on a row whose item is not a
            // ShareSecurityEntry close the menu at once.
            if (menu.GetClickedElement<GridViewHeaderCell>() != null)
            {
                // we clicked the header
                menu.IsOpen = false;
                return;
            }

            GridViewRow? dataBoundRow = menu.GetClickedElement<GridViewRow>();
            if (dataBoundRow == null)
            {
                menu.IsOpen = false;
                return;
            }

            if (!(dataBoundRow.Item is ShareSecurityEntry))
            {
                // if we aren't right-clicking a result, no context
                menu.IsOpen = false;
                return;
            }

            // select the row that was right-clicked
            RadGridView? gridView = dataBoundRow.GetVisualParent<RadGridView>();
            if (gridView != null)
            {
                // Selecting the row here is what lets OnMenuItemClick find the right entry through
                // SelectedItem.
                gridView.SelectedItem = dataBoundRow.Item;
            }
        }

        #endregion

    }
}
