/*
 * Code-behind for the main window, built from messenger registrations and window events. It hands
 * its DataContext to the five permission panels and swaps NavigationView.Content between them when
 * a NavigationMessage arrives. Exception messages become dialogs or log entries.
 * DialogCloseMessage types close the window, drive taskbar progress or show the update prompt. In
 * interactive sessions a one-shot timer later shows a trial or license-conflict prompt. On
 * closing, unsaved work is confirmed, IsShuttingDown is set and column layouts are saved. On
 * Closed, every messenger registration for the window is removed.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Ookii.Dialogs.Wpf;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using Telerik.Windows.Controls;

namespace Views
{
    [Guid("CBE5E2B5-6C37-4410-AEA5-99CA4C330DAA")]
    public sealed partial class MainWindow2 : ViewBase
    {
        public MainWindow2()
        {
            RegisterToNavigationMessages();
            InitializeComponent();

            // The panels come from field initializers, so they exist here. Each receives the
            // window's DataContext as it is at this moment, and later changes to the window's
            // DataContext are not copied to them.
            folderPermissionsView.DataContext = DataContext;
            sharePermissionsView.DataContext = DataContext;
            filePermissionsView.DataContext = DataContext;
            ownerView.DataContext = DataContext;
            principalPermissionsView.DataContext = DataContext;

            LoadProgressBar();
            RegisterToReceiveMessages();
            RegisterToDataRefresh();

            AppEventHub.SettingsEvents.LicenseChanged += SettingsEvents_LicenseChanged;

            // Non-interactive runs never start the license check timer.
            if (Environment.UserInteractive)
            {
                LoadUpdateTimer();
            }
        }

        /// <summary>
        /// If creating TaskbarItemInfo fails, it stays null. The StartProgress and StopProgress
        /// cases check for that before using it.
        /// </summary>
        private void LoadProgressBar() => LanguageUtils.IgnoreErrors(() => TaskbarItemInfo = new TaskbarItemInfo(), null);

        private void RegisterToReceiveMessages()
        {
            WeakReferenceMessenger.Default.Register<Exception>(this, (_, message) =>
            {
                // The message is shown in a dialog only in an interactive session outside
                // command-line mode. Otherwise it is recorded through Logger.Instance.AddError.
                if (Environment.UserInteractive && !AppState.GetInstance().IsCommandLineMode())
                {
                    DialogService.Show(message.GetFullMessage(), this);
                }
                else
                {
                    Logger.Instance.AddError(message, string.Empty);
                }
            });
        }

        private void RegisterToNavigationMessages()
        {
            WeakReferenceMessenger.Default.Register<NavigationMessage>(this, (_, message) => LoadPermissions(message.GetSelectedView()));
        }

        private void RegisterToDataRefresh()
        {
            // Only these four message types are handled. Any other type, such as RefreshLog from
            // the log viewer, passes through with no effect.
            WeakReferenceMessenger.Default.Register<DialogCloseMessage>(this, (_, message) =>
            {
                switch (message.Type)
                {
                    case MessageTypes.CloseWindow:
                        LanguageUtils.IgnoreErrors(Close);
                        break;
                    case MessageTypes.StartProgress:
                        if (TaskbarItemInfo is not null)
                        {
                            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                        }
                        break;
                    case MessageTypes.StopProgress:
                        if (TaskbarItemInfo is not null)
                        {
                            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                            // Flashing needs both an existing TaskbarItemInfo and the
                            // FlashTaskbarOnCompletion setting.
                            if (GlobalSettings.Instance.FlashTaskbarOnCompletion)
                            {
                                FlashWindowHelper.FlashWindow(this);
                            }
                        }

                        break;
                    case MessageTypes.UpdateAvailable:
                        ShowUpdateAvailableDialog();
                        break;
                }
            });
        }

        /// <summary>
        /// A direct cast: it throws if DataContext is some other type.
        /// </summary>
        private FilterEditorViewModel ViewModel => (FilterEditorViewModel)DataContext;

        /// <summary>
        /// The System.Timers timer fires once, about 500 ms after Start, on a thread-pool thread
        /// because AutoReset is false. The Elapsed handler marshals its work to the UI dispatcher
        /// at Background priority, and Invoke blocks the timer thread until that work finishes.
        /// </summary>
        private void LoadUpdateTimer()
        {
            var updateTimer = new Timer()
            {
                Interval = 500,
                AutoReset = false
            };

            updateTimer.Elapsed += (_, _) =>
            {
                System.Windows.Application.Current.Dispatcher?.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Abort if we are already shutting down
                    if (ViewModel.IsShuttingDown)
                    {
                        return;
                    }

                    try
                    {
                        var majorProductVersion = VersionHelper.GetMajorProductVersion();
                        var licenseInfo = new LicenseInfo(GlobalSettings.Instance.License, false, false);
                        // First branch: a trial for the running major version with days left. For
                        // example, version 3 with a version 3 trial and 5 days left calls
                        // ShowUpdateTrialLicense with 5.
                        if (licenseInfo is not null && licenseInfo.IsTrialLicense && licenseInfo.TrialDaysLeft > 0 && licenseInfo.MajorVersionLicensed == majorProductVersion)
                        {
                            LicenseChecker.ShowUpdateTrialLicense(this, licenseInfo.LicenseType, licenseInfo.TrialDaysLeft);
                        }
                        else if (licenseInfo is not null && !licenseInfo.IsFreeLicense && !licenseInfo.IsTrialLicense && licenseInfo.MajorVersionLicensed < majorProductVersion && GlobalSettings.Instance.ShowMajorVersionLicenseConfict)
                        {
                            var uri = $"{GlobalStrings.CloudWebsiteDomain}/upgrades/";
                            using var td = new TaskDialog();
                            td.Width = 250;
                            td.CenterParent = true;
                            td.WindowTitle = "License Conflict";
                            td.MainInstruction = "Your current license is not compatible with the new version. The version may not launch and countless UI elements are hidden.";
                            td.Content = $"Please upgrade your license at {GlobalStrings.ApplicationName}.{Environment.NewLine}If you purchase it today you can use the coupon code NEW-FEATURES for a discount, if you already own v2 you can upgrade to v3 at a discounted price.";
                            td.MainIcon = TaskDialogIcon.Warning;
                            td.VerificationText = "Don't show this message again.";
                            td.Buttons.Add(new TaskDialogButton(ButtonType.Cancel));
                            td.FooterIcon = TaskDialogIcon.Information;
                            td.EnableHyperlinks = true;
                            td.Footer = uri;
                            td.HyperlinkClicked += (_, args) =>
                            {
                                // Only the footer link, whose text equals uri, opens the upgrade
                                // page through the view model.
                                if (args.Href == uri)
                                {
                                    ViewModel.OpenUpgradePage(this, true);
                                }
                                else
                                {
                                    throw new ArgumentOutOfRangeException();
                                }
                            };
                            td.ShowDialog(this);

                            // The check box is read after the modal dialog closes. Ticking it
                            // turns the setting off, so later launches skip this branch.
                            if (td.IsVerificationChecked)
                            {
                                GlobalSettings.Instance.ShowMajorVersionLicenseConfict = false;
                            }
                        }
                    }
                    catch (LicenseException)
                    {
                    }
                }));
            };

            updateTimer.Start();
        }

        /// <summary>
        /// Restores saved column layouts once the window has loaded. Errors from LoadColumns are
        /// passed to IgnoreErrors.
        /// </summary>
        private void PermissionsWindow_Loaded(object sender, RoutedEventArgs e) => LanguageUtils.IgnoreErrors(LoadColumns);

        private void PermissionsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The confirmation appears only in an interactive session that is neither automated
            // nor in command-line mode, and only when the project is dirty. Declining cancels the
            // close.
            if (Environment.UserInteractive && !AppState.GetInstance().IsAutomatedRun() && !AppState.GetInstance().IsCommandLineMode() && Project.Instance.IsDirty && !DialogService.Confirm("You have unsaved changes, are you sure you want to quit?", null))
            {
                e.Cancel = true;
            }
            else
            {
                try
                {
                    // IsShuttingDown is set before SaveColumns, so a pending timer callback aborts
                    // even if saving throws. Every exception except OutOfMemoryException is
                    // swallowed, so the close goes ahead.
                    ViewModel.IsShuttingDown = true;
                    SaveColumns();
                }
                catch (Exception exception) when (exception is not OutOfMemoryException)
                {
                }
            }
        }

        /// <summary>
        /// Removes all three messenger registrations made in the constructor, so a closed window no
        /// longer receives navigation, exception or dialog messages.
        /// </summary>
        private void PermissionsWindow_Closed(object sender, EventArgs e) => WeakReferenceMessenger.Default.UnregisterAll(this);

        /// <summary>
        /// Key presses always go to the folder view, whichever panel is currently shown.
        /// </summary>
        private void MainWindow_OnPreviewKeyDown(object sender, KeyEventArgs e) => folderPermissionsView.OnKeyDown(e);

        private void RootNavigationView_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selections that are not RadNavigationViewItem instances, or that have no string Tag,
            // are ignored.
            if (NavigationView.SelectedItem is not RadNavigationViewItem controlView)
            {
                return;
            }

            if (controlView.Tag is string tag)
            {
                NavigationService.GetInstance().Navigate(tag);
            }
        }

        private void LoadPermissions(ItemKind permissionsView)
        {
            object content;

            switch (permissionsView)
            {
                case ItemKind.Folder:
                    content = folderPermissionsView;
                    break;
                case ItemKind.File:
                    content = filePermissionsView;
                    break;
                case ItemKind.Principal:
                    content = principalPermissionsView;
                    break;
                case ItemKind.Owner:
                    content = ownerView;
                    break;
                case ItemKind.Share:
                    content = sharePermissionsView;
                    break;
                default:
                    // An unmapped kind keeps whatever content is already shown.
                    content = NavigationView.Content;
                    break;
            }

            NavigationView.Content = content;

            // Keeps the navigation selection in line with the content, comparing tags with the
            // enum name as text. If Share is loaded while the selected item's tag is "Folder", the
            // item whose tag text is "Share" gets selected. If no item matches, FirstOrDefault
            // yields null and clears the selection. Nothing changes when no RadNavigationViewItem
            // is selected.
            if (NavigationView.SelectedItem is RadNavigationViewItem selectedItem && selectedItem.Tag.ToString() != permissionsView.ToString())
            {
                NavigationView.SelectedItem = NavigationView.Items.OfType<RadNavigationViewItem>().FirstOrDefault(item => item.Tag.ToString() == permissionsView.ToString());
            }
        }

        private void ShowUpdateAvailableDialog()
        {
            // The reminder is skipped once the user has turned update reminders off, which ticking
            // the verification box below does.
            if (!AppSettings.GetShowUpdateReminders())
            {
                return;
            }

            var uri = $"{GlobalStrings.CloudWebsiteDomain}/upgrades/";

            using var td = new TaskDialog();
            td.Width = 250;
            td.CenterParent = true;
            td.WindowTitle = "Update Available";
            td.MainInstruction = "An update is available for Permissions Reporter. We highly recommend updating your copy before continuing.";
            td.Content = $"Head to {GlobalStrings.ApplicationName} to download the latest version. Download and install the latest version, then restart Permissions Reporter.";
            td.MainIcon = TaskDialogIcon.Information;
            td.VerificationText = "Don't show me reminders to update.";
            td.Buttons.Add(new TaskDialogButton(ButtonType.Cancel));
            td.FooterIcon = TaskDialogIcon.Information;
            td.EnableHyperlinks = true;
            td.Footer = uri;
            td.HyperlinkClicked += (_, args) =>
            {
                if (args.Href == uri)
                {
                    HelpLauncher.ShowHelp(uri);
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            };
            td.ShowDialog(this);

            if (td.IsVerificationChecked)
            {
                AppSettings.SetShowUpdateReminders(false);
            }
        }

        /// <summary>
        /// The bool argument is not used. Any license change redraws the license badge through
        /// IgnoreErrors.
        /// </summary>
        private void SettingsEvents_LicenseChanged(bool e) => LanguageUtils.IgnoreErrors(DisplayLicenseInfo);

        private void DisplayLicenseInfo()
        {
            LicenseBadgeHelper.DisplayLicenseInfo(this);
        }
    }
}
