/*
 * Code-behind of a share-discovery dialog. Each handler forwards to the ShareDiscoveryViewModel
 * set as the DataContext in the constructor and shows that call's exception as an error dialog
 * owned by this window. Closing is refused while discovery is running, and GetSelectedShares
 * resolves the chosen share paths, returning an empty sequence when resolution fails.
 */
using System;
using System.Collections.Generic;
using Telerik.Windows;
using Telerik.Windows.Controls;
using PermissionsReporter.Core.Extensions;

namespace Views
{
    public sealed partial class ShareSelectionDialog : ChromeWindow
    {
        /// <summary>
        /// importFolderPath may be null and is handed to the view model unchanged.
        /// </summary>
        public ShareSelectionDialog(string importFolderPath = null) : base()
        {
            InitializeComponent();
            DataContext = new ShareDiscoveryViewModel(importFolderPath);
        }

        /// <summary>
        /// Relies on DataContext still being the view model set in the constructor; any other value
        /// makes the cast throw.
        /// </summary>
        private ShareDiscoveryViewModel GetViewModel()
        {
            return (ShareDiscoveryViewModel)DataContext;
        }

        private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Enter leaves the focus in a path box; taking it commits the box's text first.
            ((System.Windows.UIElement)sender).Focus();
            DialogResult = true;
        }

        private void Help_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            HelpLauncher.OpenHelpLink(ResourceStringLoader.GetString(401200911));
        }

        /// <summary>
        /// Because the handler is async void, exceptions must be caught here. Cancelling the
        /// discovery ends quietly, and any other failure shows its full message chain.
        /// </summary>
        private async void DiscoverButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                await GetViewModel().StartShareDiscovery();
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                {
                    DialogService.ShowError(ex.GetFullMessage(), this);
                }
            }
        }

        private void BrowseImportFileButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                GetViewModel().BrowseImportFile();
            }
            catch (Exception ex)
            {
                DialogService.ShowError(ex.GetFullMessage(), this);
            }
        }

        private void BrowseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                GetViewModel().BrowseFolder();
            }
            catch (Exception ex)
            {
                DialogService.ShowError(ex.Message, this);
            }
        }

        /// <summary>
        /// On failure the error is shown and an empty array is returned, so the caller receives no
        /// paths rather than an exception.
        /// </summary>
        public IEnumerable<string> GetSelectedShares()
        {
            try
            {
                return GetViewModel().ResolveSharePaths();
            }
            catch (Exception ex)
            {
                DialogService.ShowError(ex.Message, this);
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// While discovery is running, closing is cancelled and a message is shown instead.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (GetViewModel().IsDiscoveringShares)
            {
                DialogService.ShowError(PermissionsReporter.Strings.DialogStrings.WaitForShareDiscovery, this);
                e.Cancel = true;
            }
        }

        private void LoadServerNamesButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                GetViewModel().LoadServerNamesFromFile();
            }
            catch (Exception ex)
            {
                DialogService.ShowError(ex.Message, this);
            }
        }

        /// <summary>
        /// A click on a recent item sets FolderPath to the string form of the item's DataContext.
        /// Sources that are not RadMenuItem, and empty strings, leave FolderPath unchanged.
        /// </summary>
        private void RecentItemsMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {
            RadMenuItem item = e.OriginalSource as RadMenuItem;
            if (item != null)
            {
                string path = item.DataContext.ToString();
                if (!string.IsNullOrEmpty(path))
                {
                    GetViewModel().FolderPath = path;
                }
            }
        }

        private void CancelDiscoveryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GetViewModel().CancelDiscovery();
        }
    }
}
