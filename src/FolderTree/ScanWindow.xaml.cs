/*
 * Drives a window for editing filter rules and starting a scan. The window binds to the scan view
 * model, while its Results element binds to the rule group held by the shared FilterService. The
 * buttons and links apply, reset or load filters through that service, and failures are shown as
 * balloons. A scan request is sent over the messenger only after checks on the user, any running
 * crawl and the rules pass. Closing the window only hides it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using PermissionsReporter.Model;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;
using PermissionsReporter.Core.Utility;

namespace FolderTree
{
    /// <summary>
    /// Interaction logic for ScanWindow.xaml
    /// </summary>
    [Guid("24928D8D-65CE-4234-8701-8A17F9467640")]
    public sealed partial class ScanWindow : Window
    {
        public ScanWindow(ScanViewModel scanViewModel)
        {
            InitializeComponent();

            PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;

            DataContext = scanViewModel;

            // Results gets its own DataContext, so it edits the service's rule group rather than
            // the scan view model.
            Results.DataContext = FilterService.Current.GetRuleGroup();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FilterService.Current.ApplyFilter();
            }
            catch (Exception ex)
            {
                // Errors from applying the filter are reported to the user and not rethrown.
                ErrorDialog.ShowBalloon(ex.Message, this);
            }
        }

        private void btnReset_Click_(object sender, RoutedEventArgs e)
        {
            try
            {
                FilterService.Current.ResetFilter();
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowBalloon(ex.Message, this);
            }

            // Results are refreshed even when resetting threw, so they show whatever state the
            // service was left in.
            RefreshResults();
        }

        public void RefreshResults()
        {
            Results.Update();
        }

        private void OnWindowClosing_(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling and hiding keeps this instance alive, so it can be shown again with its
            // state intact. Owner must be set, because it is activated next.
            e.Cancel = true;
            Visibility = Visibility.Hidden;

            Owner.Activate();
        }

        private void Hyperlink_Click_(object sender, RoutedEventArgs e)
        {
            var hyperlink = sender as Hyperlink;
            if (hyperlink != null)
            {
                var tag = hyperlink.Tag as string;
                if (tag != null)
                {
                    // The link's Tag supplies the argument for loading a filter; links without a
                    // string Tag load nothing.
                    FilterService.Current.LoadFilter(tag, false);
                    RefreshResults();
                }
            }

            // The drop-down closes whether or not a filter was loaded.
            SplitRunButton.IsOpen = false;
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order and the first failure stops: the user must be a domain user, no
            // crawl may be running, and at least one scan rule must be present.
            if (!AppContext.GetCurrentUser().IsDomainUser())
            {
                ErrorDialog.ShowBalloon("Cannot update groups. This operation requires a domain user. Feature disabled.", this);

                return;
            }

            if (ScanJobs.GetInstance().IsRunning)
            {
                ErrorDialog.ShowBalloon("Cannot update groups. Crawl is running", this);

                return;
            }

            if (!PermissionsReporter.Model.FilterRuleGroup.IsScanFilterRulePresent(FilterService.Current.GetRuleGroup()))
            {
                // An elevated administrator with no scan rule gets a messenger notification
                // instead of the balloon.
                if (AppContext.GetCurrentUser().IsRunningAsElevatedAdministrator())
                {
                    WeakReferenceMessenger.Default.Send(new NotificationMessage(this, StringConstants.MessageNoScanFilterPresent));

                    return;
                }

                ErrorDialog.ShowBalloon("At least one scan filter rule must be present before scanning", this);

                return;
            }

            WeakReferenceMessenger.Default.Send(new NotificationMessage(this, StringConstants.ScanRequested));
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Close raises the Closing event, so a Closing handler can still cancel it and
                // hide the window.
                Close();
            }
        }
    }
}
