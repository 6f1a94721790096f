/*
 * Code-behind for a grid control built from two Telerik grids that show folders and their
 * permissions. Double-clicking a row sends its FolderNode or PermissionNode through the
 * weak-reference messenger to whichever recipients are registered for that type. Column layout is
 * restored on load and saved on window closing and on unload, under keys that include the major
 * product version. A theme change makes the bound FolderNode raise its change notification, so
 * theme-dependent bindings are re-read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PermissionsReporter.ViewModel;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using PermissionsReporter.Utility;
using PermissionsReporter.Model;
using System.Security.Principal;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.Utility;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;

namespace FolderTree
{
    /// <summary>
    /// Interaction logic for PermissionsGridView.xaml
    /// </summary>
    public sealed partial class PermissionsGridView : UserControl
    {
        public PermissionsGridView()
        {
            InitializeComponent();

            // The handler is attached to the shared theme host, so it fires for theme changes
            // whether or not this control is visible.
            ThemeHost.Theme.IsDarkHandlers += NotificationCurrentDarkMode;
        }

        private void NotificationCurrentDarkMode(bool value)
        {
            // This is a hard cast, so a DataContext of another type throws, while a null
            // DataContext passes and is skipped by the null-conditional call.
            var dataContext = (FolderNode)this.DataContext;
            dataContext?.RaiseNodeChanged();
        }

        private void Generic_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Despite its name, gridView holds the row's FolderNode, or null when the click was
            // outside a row or on a row of another item type.
            var gridView = GetGridViewRow(e)?.DataContext as FolderNode;

            if (gridView != null)
            {
                // Only folders with at least one visible permission node somewhere below them are
                // sent, so double-clicking any other folder does nothing.
                if (gridView.AnyPermissionsNodesVisibleRecursive)
                {
                    WeakReferenceMessenger.Default.Send(gridView);
                }
            }
        }

        private void UsersGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var gridViewRow = GetGridViewRow(e);
            if (gridViewRow != null)
            {
                var user = gridViewRow.DataContext as PermissionNode;
                if (user != null)
                {
                    WeakReferenceMessenger.Default.Send(user);
                }
            }
        }

        private static GridViewRow GetGridViewRow(RoutedEventArgs e)
        {
            // A click whose source is not a FrameworkElement, such as a text element, yields no
            // row.
            if (!(e.OriginalSource is FrameworkElement element))
            {
                return null;
            }

            // Walks up from the clicked element to the nearest enclosing row; clicks on headers or
            // empty grid space find none.
            return element.ParentOfType<GridViewRow>();
        }

        private void EnterpriseGroups_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);

            if (window != null)
            {
                window.Closing += OnWindowClosing;
            }

            // Restore failures are swallowed, so missing or unreadable saved state leaves the
            // grids as declared. Including the major version in the key means a layout saved by
            // another major version is not loaded.
            LanguageUtils.IgnoreErrors(() =>
            {
                var helper = new GridViewPersistenceHelper();
                var version = VersionHelper.GetMajorProductVersion();

                helper.RestoreObjectState(PrimaryGrid, "GroupsGridView_PersistenceState" + version);
                helper.RestoreObjectState(SecondaryGrid, "UsersGridView_PersistenceState" + version);
            });
        }

        private void SaveSettings()
        {
            var version = VersionHelper.GetMajorProductVersion();
            var helper = new GridViewPersistenceHelper();

            // Each grid is saved in its own IgnoreErrors block, so a failure while saving one
            // still lets the other be saved.
            LanguageUtils.IgnoreErrors(() =>
            {
                if (PrimaryGrid != null)
                {
                    // Sorting is cleared before saving, so the persisted layout never carries a
                    // sort order.
                    PrimaryGrid.SortDescriptors.Clear();

                    helper.PersistObjectState(PrimaryGrid, "GroupsGridView_PersistenceState" + version);
                }
            });

            LanguageUtils.IgnoreErrors(() =>
            {
                if (SecondaryGrid != null)
                {
                    SecondaryGrid.SortDescriptors.Clear();

                    helper.PersistObjectState(SecondaryGrid, "UsersGridView_PersistenceState" + version);
                }
            });
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();
        }

        private void EnterpriseGroups__Unloaded(object sender, RoutedEventArgs e)
        {
            // Both closing and unload save the layout; when both happen, the second save simply
            // overwrites the first under the same keys.
            SaveSettings();
        }
    }
}
