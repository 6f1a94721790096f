/*
 * Code-behind for a page with two Telerik grids, PrimaryGrid and SecondaryGrid. Double-clicking a
 * row sends that row's node through WeakReferenceMessenger. Sorting is handled by replacing
 * SecondaryGrid's ItemsSource with a LINQ-ordered sequence and cancelling the grid's own sort.
 * Grid layout is restored on Loaded and saved on Unloaded and when the host window closes, under
 * keys that include the major product version. Theme changes make the FolderNode data context
 * raise its display-changed notification.
 */
namespace Permissions.Views;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Messaging;

using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Utility;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

/// <summary>
/// Interaction logic for PermissionsPage.xaml
/// </summary>
public sealed partial class PermissionsPage : UserControl
{
    public PermissionsPage()
    {
        InitializeComponent();

        // Subscribes to theme changes so the bound node can refresh its theme-dependent display.
        PaletteManager.dje_zHJBLBAPR_ejd.ThemeChanged += IsDarkChanged;
    }

    private void OnPathNodeMouseDoubleClick( object _, MouseButtonEventArgs ___ )
    {
        // A folder row is sent only if some permissions node below it is visible; other rows, and
        // clicks outside any row, are ignored.
        if( GetClickedRow( ___ )?.DataContext is FolderNode pathNode && pathNode.AnyPermissionsNodesVisibleRecursive )
        {
            WeakReferenceMessenger.Default.Send( pathNode );
        }
    }

    private void OnGroupHeaderMouseDoubleClick( object _, MouseButtonEventArgs ___ )
    {
        GridViewRow? row = GetClickedRow( ___ );

        if( row is not null && row.DataContext is PermissionsTreeNode groupHeader )
        {
            WeakReferenceMessenger.Default.Send( groupHeader );
        }
    }

    /// <summary>
    /// Walks up from the element that raised the event to its enclosing GridViewRow; returns null
    /// when the source is not a FrameworkElement.
    /// </summary>
    private static GridViewRow? GetClickedRow( RoutedEventArgs e )
    {
        if( e.OriginalSource is not FrameworkElement element )
        {
            return null;
        }

        return element.ParentOfType< GridViewRow >();
    }

    void UserControl_Loaded( object sender, RoutedEventArgs e )
    {
        // Hooking the window's Closing event saves the column state when the window closes, as
        // well as on Unloaded.
        if( Window.GetWindow( this ) is Window rw )
        {
            rw.Closing += OnRootWindowClosing;
        }

        LanguageUtils.IgnoreErrors( RestoreFirstColumnWidth );
    }

    private void OnRootWindowClosing( object? sender, CancelEventArgs e )
    {
        PersistFirstColumnWidth();
    }

    private void UserControl_Unloaded( object sender, RoutedEventArgs e )
    {
        PersistFirstColumnWidth();
    }

    private void OnGridViewSorting( object sender, GridViewSortingEventArgs e )
    {
        // Sorting is cancelled and the source is left as it is unless the grid's source is a
        // sequence of FolderNode.
        if( e.DataControl.ItemsSource is not IEnumerable< FolderNode > items )
        {
            e.Cancel = true;
            return;
        }

        // Each click cycles the sort state: None, then Ascending, then Descending, then None
        // again.
        switch( e.OldSortingState )
        {
        case SortingState.None:
            e.NewSortingState = SortingState.Ascending;
            break;

        case SortingState.Ascending:
            e.NewSortingState = SortingState.Descending;
            break;

        case SortingState.Descending:
            e.NewSortingState = SortingState.None;
            break;
        }

        // This one column sorts by the FolderNode values themselves; every other column sorts by
        // the property its data member names.
        if( e.Column.UniqueName == StringTable.ber( -1438999642 ) )
        {
            switch( e.NewSortingState )
            {
            // None shares the Ascending branch, so clearing the sort still leaves the items in
            // ascending order.
            case SortingState.None:
            case SortingState.Ascending:
                SecondaryGrid.ItemsSource = items.OrderBy( static f => f );

                break;

            case SortingState.Descending:
                SecondaryGrid.ItemsSource = items.OrderByDescending( static f => f );

                break;
            }
        }
        else
        {
            // Looks up the column's data member on FolderNode, ignoring case; if no property
            // matches, ItemsSource keeps its current order.
            PropertyDescriptor? propertyDescriptor = TypeDescriptor.GetProperties(
                    typeof( FolderNode ) )
                .Find( ( e.Column as GridViewDataColumn ).GetDataMemberName(), true );

            if( propertyDescriptor is not null )
            {
                switch( e.NewSortingState )
                {
                case SortingState.None:
                case SortingState.Ascending:
                    SecondaryGrid.ItemsSource = items.OrderBy( f => propertyDescriptor.GetValue( f ) );

                    break;

                case SortingState.Descending:
                    SecondaryGrid.ItemsSource = items.OrderByDescending( f => propertyDescriptor.GetValue( f ) );

                    break;
                }
            }
        }

        // The grid's built-in sort is always cancelled, so ordering comes only from the replaced
        // ItemsSource.
        e.Cancel = true;
    }

    void Link_RequestNavigate( object sender, RoutedEventArgs e )
    {
        // Assumes the data context is a FolderNode and opens its FullPath.
        PathHelper.OpenPath( ( ( FolderNode )DataContext ).FullPath );
    }

    /// <summary>
    /// Ignores isDark and has the node raise its display change so theme-dependent bindings read
    /// their values again.
    /// </summary>
    private void IsDarkChanged( bool isDark )
    {
        ( ( FolderNode )DataContext )?.RaiseDisplayChanged();
    }

    private void RestoreFirstColumnWidth()
    {
        var helper = new GridViewPersistenceHelper();

        // Keys include the major version, so a version of 5 gives "viewPane5", and state saved
        // under one major version is not restored by another.
        var version = VersionHelper.GetMajorProductVersion();

        helper.RestoreObjectState( PrimaryGrid, @"toBeFlattenedView" + version );
        helper.RestoreObjectState( SecondaryGrid, @"viewPane" + version );
    }

    private void PersistFirstColumnWidth()
    {
        var version = VersionHelper.GetMajorProductVersion();

        var helper = new GridViewPersistenceHelper();

        LanguageUtils.IgnoreErrors( () =>
        {
            if( PrimaryGrid is not null )
            {
                // Sort descriptors are cleared before saving, so a sort is not restored along with
                // the layout.
                PrimaryGrid.SortDescriptors.Clear();

                helper.PersistObjectState( PrimaryGrid, @"toBeFlattenedView" + version );
            }
        } );

        LanguageUtils.IgnoreErrors( () =>
        {
            if( SecondaryGrid is not null )
            {
                SecondaryGrid.SortDescriptors.Clear();

                helper.PersistObjectState( SecondaryGrid, @"viewPane" + version );
            }
        } );
    }
}
