/*
 * Code-behind for a view whose data context is a FolderNode. It relays selections and
 * double-clicks through WeakReferenceMessenger, so the sender holds no references to receivers. It
 * restores the layouts of PrimaryGrid and SecondaryGrid on load and saves them on unload or when
 * the parent window closes. It replaces the grid's built-in sorting with its own three-state
 * cycle, which reorders SecondaryGrid's items, and offers menu actions on the current folder.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Utility;

namespace Views;

public partial class FilterTreeView
{
    public FilterTreeView()
    {
        InitializeComponent();

        // Each time the view gets a FolderNode as its data context, a FolderSelectionMessage is
        // broadcast; null or any other type sends nothing.
        DataContextChanged += (_, e) =>
        {
            if (e.NewValue is FolderNode node)
            {
                // Node selection
                WeakReferenceMessenger.Default.Send(new FolderSelectionMessage(node));
            }
        };
    }

    private void HandleNodeDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // The FolderNode itself is sent as the message, and only when
        // AnyPermissionsNodesVisibleRecursive is true; other double-clicks are ignored.
        if (GetInvokedGridViewRow(e) is { DataContext: FolderNode { AnyPermissionsNodesVisibleRecursive: true } data })
        {
            WeakReferenceMessenger.Default.Send(data);
        }
    }

    private void HandleFilterDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var item = GetInvokedGridViewRow(e);
        if (item != null)
        {
            if (item.DataContext is PermissionNode filterData)
                WeakReferenceMessenger.Default.Send(new GridRowSelectedMessage(filterData));
        }
    }

    private static GridViewRow? GetInvokedGridViewRow(RoutedEventArgs e)
    {
        // OriginalSource is the innermost element hit, such as text inside a cell, so the visual
        // tree is walked up to the enclosing row; the result is null when the source isn't a
        // FrameworkElement or has no row above it.
        return e.OriginalSource is FrameworkElement elem ? elem.ParentOfType<GridViewRow>() : null;
    }

    private void HandleUserControlLoaded(object sender, RoutedEventArgs e)
    {
        var parentWindow = Window.GetWindow(this);
        if (parentWindow != null)
        {
            // Hooking the window's Closing event lets the grid state be saved when the window
            // closes as well as on unload.
            parentWindow.Closing += HandleParentWindowClosing;
        }

        // Restore persisted grid state
        LanguageUtils.IgnoreErrors(() =>
        {
            var persistenceHelper = new GridViewPersistenceHelper();
            var majorVersion = VersionHelper.GetMajorProductVersion();

            // These keys must match the ones written in HandleClosing; because they include the
            // major version, a layout saved under another major version is not picked up.
            persistenceHelper.RestoreObjectState(PrimaryGrid, @$"PermissionsGrid_{majorVersion}");
            persistenceHelper.RestoreObjectState(SecondaryGrid, @$"RealTrusteesGrid_{majorVersion}");
        });
    }

    private void HandleParentWindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        HandleClosing();
    }

    private void HandleUserControlUnloaded(object sender, RoutedEventArgs e)
    {
        HandleClosing();
    }

    private void HandleClosing()
    {
        // This can run twice, from the window's Closing event and from Unloaded; each run
        // overwrites the same two keys.
        var majorVersion = VersionHelper.GetMajorProductVersion();
        var persistenceHelper = new GridViewPersistenceHelper();

        // Persist grid state
        LanguageUtils.IgnoreErrors(() =>
        {
            if (PrimaryGrid != null)
            {
                // Sorting is cleared before saving so a restored grid starts unsorted; this also
                // drops the sort shown in the live grid.
                PrimaryGrid.SortDescriptors.Clear();
                persistenceHelper.PersistObjectState(PrimaryGrid, @$"PermissionsGrid_{majorVersion}");
            }
        });

        LanguageUtils.IgnoreErrors(() =>
        {
            if (SecondaryGrid != null)
            {
                SecondaryGrid.SortDescriptors.Clear();
                persistenceHelper.PersistObjectState(SecondaryGrid, @$"RealTrusteesGrid_{majorVersion}");
            }
        });
    }

    private void SortPermissionsGridByColumn(object sender, GridViewSortingEventArgs e)
    {
        if (e.DataControl.ItemsSource is not IEnumerable<FolderNode> items)
        {
            e.Cancel = true;
            return;
        }

        // Tri-state sort
        e.NewSortingState = e.OldSortingState switch
        {
            SortingState.Descending => SortingState.None,
            SortingState.None => SortingState.Ascending,
            SortingState.Ascending => SortingState.Descending,
            _ => e.NewSortingState
        };

        // FullName orders nodes by FolderNode's own default comparison; None and Ascending both
        // give ascending order, so only Descending reverses it.
        if (e.Column.UniqueName == "FullName")
        {
            SecondaryGrid.ItemsSource = e.NewSortingState switch
            {
                SortingState.None or SortingState.Ascending =>
                    items.OrderBy(node => node),
                SortingState.Descending => items.OrderByDescending(node => node),
                _ => SecondaryGrid.ItemsSource
            };
        }
        else
        {
            // Find the underlying property so the FolderNode can be sorted
            var propInfo = TypeDescriptor.GetProperties(typeof(FolderNode))
                .Find((e.Column as GridViewDataColumn)!.GetDataMemberName(), true);

            // If no FolderNode property matches the column's data member, looked up ignoring case,
            // SecondaryGrid's items stay as they are.
            if (propInfo != null)
            {
                SecondaryGrid.ItemsSource = e.NewSortingState switch
                {
                    SortingState.None or SortingState.Ascending =>
                        items.OrderBy(node => propInfo.GetValue(node)),
                    SortingState.Descending => items.OrderByDescending(node => propInfo.GetValue(node)),
                    _ => SecondaryGrid.ItemsSource
                };
            }
        }

        // Cancelling stops the grid from applying its own sort descriptor; the order lives only in
        // the replaced ItemsSource.
        e.Cancel = true;
    }

    private void HandleVisitFolderClick(object sender, RoutedEventArgs e)
    {
        // The data context is cast to FolderNode here, as in the two copy handlers below.
        PathHelper.OpenPath(((FolderNode)DataContext).FullPath);
    }

    private void HandleCopyFolderPathClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((FolderNode)DataContext).FullPath);
    }

    private void HandleCopyOwnerClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(((FolderNode)DataContext).Owner);
    }
}
