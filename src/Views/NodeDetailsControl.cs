/*
 * Code-behind for a folder details view holding two Telerik grids, SummaryGrid and DetailGrid.
 * Selections and double-clicks are reported as messages on WeakReferenceMessenger.Default. The
 * column layout of both grids is restored when the control opens and saved when the window closes
 * and when the control unloads, under keys that include the major product version. Sorting
 * replaces DetailGrid's ItemsSource with a LINQ ordering and cancels the grid's own sort.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Utility;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using GridViewSortingEventArgs = Telerik.Windows.Controls.GridViewSortingEventArgs;
using ValidationStrings = PermissionsReporter.Strings.ValidationStrings;

namespace Views
{
    public partial class NodeDetailsControl
    {
        public NodeDetailsControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Runs on every new DataContext. Only a FolderNode is announced, as a
        /// FolderSelectedMessage; any other value is ignored.
        /// </summary>
        private static void OnDataContextChanged(object? e, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue is FolderNode result)
            {
                WeakReferenceMessenger.Default.Send(new FolderSelectedMessage(result));
            }
        }

        private void OnSecurityPrincipalItemDoubleClick(object e, MouseButtonEventArgs args)
        {
            var row = ExtractRow(args);
            if (row?.DataContext is not FolderNode permissionsResult)
                return;
            // The FolderNode itself is sent, and only when some permissions node beneath it is
            // visible, so double-clicking a row with nothing to show does nothing.
            if (permissionsResult.AnyPermissionsNodesVisibleRecursive)
            {
                WeakReferenceMessenger.Default.Send(permissionsResult);
            }
        }

        private void DataGridRow_OnMouseDoubleClick(object e, MouseButtonEventArgs args)
        {
            var row = ExtractRow(args);
            if (row is null)
                return;

            if (row.DataContext is not PermissionsNode apply)
                return;

            // Wrapping the node in NodeWrapper gives recipients a message type distinct from the
            // FolderNode sent by the other double-click handler.
            WeakReferenceMessenger.Default.Send(new NodeWrapper(apply));
        }

        private static GridViewRow? ExtractRow(RoutedEventArgs e)
        {
            var originalSource = e.OriginalSource as FrameworkElement;
            // Walks up from the element actually clicked to its enclosing row. Returns null when
            // the source is not a FrameworkElement or is not inside a row.
            return originalSource?.ParentOfType<GridViewRow>();
        }

        private void OpenedHandler(object e, RoutedEventArgs args)
        {
            var window = Window.GetWindow(this);
            if (window is not null)
            {
                // Save runs on the owning window's Closing as well as on Unloaded. Without a
                // window, only Unloaded saves.
                window.Closing += (_, _) =>
                {
                    Save();
                };
            }

            LanguageUtils.IgnoreErrors(() =>
                                       {
                                           var gridViewPersistenceHelper = new GridViewPersistenceHelper();
                                           var majorProductVersion = VersionHelper.GetMajorProductVersion();
                                           // Keys end with the major version, for example
                                           // "...Columns5" for version 5, so a layout saved under
                                           // another major version is not restored.
                                           gridViewPersistenceHelper.RestoreObjectState(SummaryGrid, $"PermissionsListAppliedPermissionsColumns{majorProductVersion.ToString()}");
                                           gridViewPersistenceHelper.RestoreObjectState(DetailGrid, $"PermissionsListTopLevelResultsColumns{majorProductVersion.ToString()}");
                                       });
        }

        private void Save()
        {
            var gridViewPersistenceHelper = new GridViewPersistenceHelper();
            var majorProductVersion = VersionHelper.GetMajorProductVersion();

            LanguageUtils.IgnoreErrors(() =>
                                       {
                                           if (SummaryGrid is not null)
                                           {
                                               // Sort descriptors are cleared before saving, so the
                                               // stored layout never carries a sort; sorting is
                                               // applied by reordering ItemsSource instead.
                                               SummaryGrid.SortDescriptors.Clear();
                                               gridViewPersistenceHelper.PersistObjectState(SummaryGrid, $"PermissionsListAppliedPermissionsColumns{majorProductVersion.ToString()}");
                                           }
                                       });

            LanguageUtils.IgnoreErrors(() =>
                                       {
                                           if (DetailGrid is not null)
                                           {
                                               DetailGrid.SortDescriptors.Clear();
                                               gridViewPersistenceHelper.PersistObjectState(DetailGrid, $"PermissionsListTopLevelResultsColumns{majorProductVersion.ToString()}");
                                           }
                                       });
        }

        private void UnloadedHandler(object e, RoutedEventArgs args)
        {
            Save();
        }
        
        private void GrdTopLevelResults_OnSorting(object e, GridViewSortingEventArgs args)
        {
            if (args.DataControl.ItemsSource is not IEnumerable<FolderNode> querySource)
            {
                args.Cancel = true;
                return;
            }

           // The previous state moves one step through a cycle: None becomes Ascending, Ascending
           // becomes Descending, and Descending becomes None. Any other value keeps the state the
           // grid proposed.
           var state =  args.OldSortingState  switch
                    {
                        SortingState.Descending => SortingState.None,
                        SortingState.None => SortingState.Ascending,
                        SortingState.Ascending => SortingState.Descending,
                        _ => args.NewSortingState
                    };
           args.NewSortingState = state;

            if (args.Column.UniqueName == ValidationStrings.GridColumnSecurityPrincipal)
            {
                var validSelection = DetailGrid;
                // The security principal column orders whole FolderNode objects by their default
                // comparison, and None orders the same way as Ascending.
                var sortedItems = args.NewSortingState switch
                                  {
                                      SortingState.None => querySource.OrderBy(x => x),
                                      SortingState.Ascending => querySource.OrderBy(x => x),

                                      SortingState.Descending => querySource.OrderByDescending(x => x),

                                      _ => DetailGrid.ItemsSource,
                                  };
                validSelection.ItemsSource = sortedItems;
            }
            else if (args.Column is GridViewDataColumn dataSortColumn)
            {
                // Other data columns sort by the FolderNode property whose name matches the
                // column's data member, ignoring case. If no property matches, the order is left
                // unchanged.
                var property = TypeDescriptor.GetProperties(typeof(FolderNode)).Find(dataSortColumn.GetDataMemberName(), true);
                if (property is not null)
                {
                    var validSelection = DetailGrid;
                    var sortedItems = args.NewSortingState switch
                                      {
                                          SortingState.None => querySource.OrderBy(x => property.GetValue(x)),
                                          SortingState.Ascending => querySource.OrderBy(x => property.GetValue(x)),
                                          SortingState.Descending => querySource.OrderByDescending(x =>property.GetValue(x)),
                                          _ => DetailGrid.ItemsSource,
                                      };
                    validSelection.ItemsSource = sortedItems;
                }
            }
            // Cancelling in every case stops the grid from running its own sort over the order
            // just assigned.
            args.Cancel = true;
        }

        private void OpenPath(object sender, RoutedEventArgs e)
        {
            // These context-menu handlers cast DataContext to FolderNode, so they expect the
            // control to be showing a folder.
            PathHelper.OpenPath(((FolderNode)DataContext).FullPath);
        }

        private void CopyPathToClipboard(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(((FolderNode)DataContext).FullPath);
        }

        private void CopyOwnerToClipboard(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(((FolderNode)DataContext).Owner);
        }
    }
}
