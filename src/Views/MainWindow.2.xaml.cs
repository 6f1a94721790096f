/*
 * Hosts five content views, created once, and shows one of them inside navigationView whenever a
 * NavigationMessage arrives. The views share the window's DataContext. The constructor registers
 * the window with WeakReferenceMessenger for exception, navigation and command messages, and
 * Window_Closed removes all of those registrations. Command messages can close the window, set
 * taskbar progress or show a project-saved dialog. Closing can be cancelled when there are unsaved
 * changes; otherwise the grid layouts are saved under the current major product version, and
 * RestoreLayout reads them back. In interactive sessions a one-shot timer runs a license check on
 * the UI dispatcher about half a second after construction.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Ookii.Dialogs.Wpf;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using Telerik.Windows.Controls;
using static PermissionsReporter.CoreStd.Utility.VersionHelper;
using static PermissionsReporter.Core.Extensions.ExceptionExtensions;

namespace Views;

[System.Runtime.InteropServices.Guid("CBE5E2B5-6C37-4410-AEA5-99CA4C330DAA")]
public sealed partial class ShellWindow : MainWindowBase
{
    /// <summary>
    /// Each view is built once here, and ShowView puts these same instances into navigationView, so
    /// moving back to a view shows the existing instance rather than a new one.
    /// </summary>
    readonly FolderView folderView = new();
    readonly GridViewPanel shareView = new();
    readonly FileView fileView = new();
    readonly OwnerTreeView ownerView = new();
    readonly PermissionsGridView principalView = new();

    public ShellWindow()
    {
        // This registration comes before InitializeComponent, so a NavigationMessage raised while
        // the XAML loads can already reach ShowView.
        RegisterNavigationMessage();
        InitializeComponent();

        // The views only become children of the window when ShowView places one in navigationView,
        // so they cannot inherit DataContext and are given it here, after InitializeComponent has
        // run.
        folderView.DataContext = DataContext;
        shareView.DataContext = DataContext;
        fileView.DataContext = DataContext;
        ownerView.DataContext = DataContext;
        principalView.DataContext = DataContext;
        EnableTaskbarSupport();

        RegisterExceptionMessage();

        RegisterCommandMessage();

        ThemeSettings.Instance.ThemeChanged += Theme_Changed;

        // Only interactive sessions start the timer, because the license check can show modal
        // dialogs.
        if (Environment.UserInteractive)
        {
            StartTrialCheckTimer();
        }
    }

    void EnableTaskbarSupport()
    {
        _ = LanguageUtils.IgnoreErrors(() => TaskbarItemInfo = new TaskbarItemInfo());
    }

    void RegisterExceptionMessage()
    {
        _ = WeakReferenceMessenger.Default.Register<System.Exception>(this, ReceiveException);
    }

    void RegisterNavigationMessage()
    {
        _ = CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Register<NavigationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, this, ReceiveNavigationMessage);
    }

    void RegisterCommandMessage()
    {
        _ = WeakReferenceMessenger.Default.Register<CommandMessage>(this, ReceiveCommandMessage);
    }

    /// <summary>
    /// The cast assumes the DataContext is a MainViewModel and throws if it is anything else.
    /// </summary>
    MainViewModel ViewModel => (MainViewModel)DataContext;

    void ReceiveException(object recipient, System.Exception message)
    {
        // In an interactive session where StartupState.bht().bia() is false, the full message goes
        // to ErrorFallback.vm with this window and is not logged. In every other case it is only
        // logged.
        if (Environment.UserInteractive && !StartupState.bht().bia())
        {
            ErrorFallback.vm(message.GetFullMessage(), this);
            return;
        }

        _ = Logger.Instance.AddError(message, string.Empty);
    }

    void ReceiveNavigationMessage(object recipient, NavigationMessage message)
    {
        ShowView(message.bgp());
    }

    void ReceiveCommandMessage(object recipient, CommandMessage message)
    {
        // The value of ftw is compared by string equality with four StringLookup.xi results, and a
        // value that matches none of them is ignored.
        string status = message.ftw;
        if (status == StringLookup.xi(-225769937))
        {
            CloseWindow();
        }
        else if (status == StringLookup.xi(-225769972))
        {
            // TaskbarItemInfo stays null if the assignment in EnableTaskbarSupport did not
            // complete, so each taskbar branch checks it first.
            if (TaskbarItemInfo is not null)
            {
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
            }
        }
        else if (status == StringLookup.xi(-225809786))
        {
            if (TaskbarItemInfo is not null)
            {
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                // Flashing sits inside the null check, so it is skipped whenever there is no
                // TaskbarItemInfo, even when the setting is on.
                if (GlobalSettings.Instance.FlashTaskbarOnCompletion)
                {
                    TaskbarFlasher.Flash(this);
                }
            }
        }
        else if (status == StringLookup.xi(-225809769))
        {
            ShowProjectSavedDialog();
        }
    }

    void ShowProjectSavedDialog()
    {
        // When SettingsStore2.cfn() returns false, no dialog is shown. A ticked verification box
        // is written back below through cfo(false).
        if (!SettingsStore2.cfn())
        {
            return;
        }

        using TaskDialog dialog = new();

        dialog.Width = 250;
        dialog.CenterParent = true;
        dialog.WindowTitle = DialogStrings.ProjectSavedTitle;
        dialog.MainInstruction = DialogStrings.ProjectSavedInstruction;
        dialog.Content = DialogStrings.ProjectSavedContent;
        dialog.MainIcon = TaskDialogIcon.Information;
        dialog.VerificationText = DialogStrings.DontShowAgain;
        dialog.Buttons.Add(new TaskDialogButton(ButtonType.Close));
        dialog.FooterIcon = TaskDialogIcon.Information;
        dialog.EnableHyperlinks = true;
        // The footer is the link text wrapped between two StringLookup.xi parts. With
        // EnableHyperlinks on, clicking it raises HyperlinkClicked carrying its Href.
        dialog.Footer = StringLookup.xi(-225809820) + MainStrings.LearnAboutProjectsLink + StringLookup.xi(-225809853);
        dialog.HyperlinkClicked += Dialog_ProjectSaved_HyperlinkClicked;

        // The result is discarded because Close is the only button. The verification state is read
        // after the modal dialog returns and before the using block disposes it.
        _ = dialog.ShowDialog(this);

        if (dialog.IsVerificationChecked)
        {
            SettingsStore2.cfo(false);
        }
    }

    void Dialog_ProjectSaved_HyperlinkClicked(object sender, HyperlinkClickedEventArgs e)
    {
        // Only one Href is recognised; any other value throws.
        if (e.Href == StringLookup.xi(-225743809))
        {
            HelpLauncher.clp(StringLookup.xi(-225818288));
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }
    }

    void CloseWindow()
    {
        _ = LanguageUtils.IgnoreErrors(Close);
    }

    void Window_Closing(object sender, CancelEventArgs e)
    {
        // Closing is cancelled only when every condition holds: the session is interactive, bhp()
        // and bia() are false, the project is dirty, and ErrorFallback.vq returns false. Because
        // of short-circuiting, vq is only called once all the earlier tests pass.
        if (Environment.UserInteractive && !StartupState.bht().bhp() && !StartupState.bht().bia() && Project.Instance.IsDirty 
            && !ErrorFallback.vq(DialogStrings.UnsavedChangesExitConfirm, null))
        {
            e.Cancel = true;
        }
        else
        {
            try
            {
                // IsShuttingDown is set first so that a CheckLicense call dispatched after this
                // point returns at once.
                ViewModel.IsShuttingDown = true;
                int version = GetMajorProductVersion();
                // One helper and the same major version key the state of all four views, and
                // RestoreLayout reads them back with the same key.
                GridViewPersistenceHelper gridViewPersistenceHelper = new();
                folderView.SaveGridState(gridViewPersistenceHelper, version);
                fileView.SaveGridState(gridViewPersistenceHelper, version);
                principalView.SaveLayout(gridViewPersistenceHelper, version);
                shareView.SaveGridState(gridViewPersistenceHelper, version);
            }
            catch (System.Exception ex) when (!(ex is OutOfMemoryException))
            {
            }
        }
    }

    void Window_Closed(object sender, EventArgs e)
    {
        // This removes the exception, navigation and command registrations made in the
        // constructor.
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    void ResetLayoutButton_Click(object sender, RoutedEventArgs e)
    {
        _ = LanguageUtils.IgnoreErrors(RestoreLayout);
    }

    void RestoreLayout()
    {
        // The views are restored in the same order, with the same version key, as they are saved
        // in Window_Closing.
        GridViewPersistenceHelper gridViewPersistenceHelper = new();
        int version = GetMajorProductVersion();
        folderView.RestoreGridState(gridViewPersistenceHelper, version);
        fileView.RestoreGridState(gridViewPersistenceHelper, version);
        principalView.RestoreLayout(gridViewPersistenceHelper, version);
        shareView.RestoreGridState(gridViewPersistenceHelper, version);
    }

    void StartTrialCheckTimer()
    {
        // AutoReset is false, so Elapsed fires only once, 500 ms after Start, on a timer thread
        // rather than the UI thread.
        System.Timers.Timer checkForIdleUserTimer = new()
        {
            Interval = 500,
            AutoReset = false
        };

        checkForIdleUserTimer.Elapsed += TrialCheckTimer_Elapsed;

        checkForIdleUserTimer.Start();
    }

    void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Keys are forwarded to folderView whichever view is currently shown.
        folderView.ForwardKeyDown(e);
    }

    void NavigationView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only items whose Tag is a string are passed on; the tag text goes to
        // ViewNavigator.cul().cuo.
        if (navigationView.SelectedItem is RadNavigationViewItem { Tag: string tag })
        {
            ViewNavigator.cul().cuo(tag);
        }
    }

    void ShowView(NavigationKind mainViewContentType)
    {
        // An unrecognised NavigationKind leaves the current content in place.
        object content = mainViewContentType switch
        {
            NavigationKind.Folder => folderView,
            NavigationKind.File => fileView,
            NavigationKind.Principal => principalView,
            NavigationKind.Owner => ownerView,
            NavigationKind.Share => shareView,
            _ => navigationView.Content,
        };

        navigationView.Content = content;

        // The selection is resynced only when an item is already selected. For example,
        // NavigationKind.File while the "Folder" item is selected selects the first item tagged
        // "File", or null if there is none. Once the tag matches, this branch is not entered
        // again.
        if (navigationView.SelectedItem is RadNavigationViewItem { } radNavigationViewItem)
        {
            if (radNavigationViewItem.Tag.ToString() != mainViewContentType.ToString())
            {
                navigationView.SelectedItem = navigationView.Items
                    .OfType<RadNavigationViewItem>()
                    .FirstOrDefault(item => item.Tag.ToString() == mainViewContentType.ToString());
            }
        }
    }

    void Theme_Changed(bool showMessage)
    {
        // The showMessage flag is not used; only the window colours are reapplied.
        _ = LanguageUtils.IgnoreErrors(ApplyColors);
    }

    void ApplyColors()
    {
        WindowChromeDictionary.ApplyWindowColors(this);
    }

    void TrialCheckTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // Invoke blocks the timer thread until CheckLicense has run at Background priority on the
        // UI thread. If there is no Dispatcher, the check is skipped.
        System.Windows.Application.Current.Dispatcher?.Invoke(CheckLicense, DispatcherPriority.Background);
    }

    void CheckLicense()
    {
        // The check is skipped once Window_Closing has started shutting down.
        if (ViewModel.IsShuttingDown)
        {
            return;
        }

        try
        {
            int version = GetMajorProductVersion();

            LicenseInfo licenseInfo = new(GlobalSettings.Instance.License, false, false);

            // A trial with days left that matches this major version goes to LicenseHelper.bpg. A
            // paid license (neither free nor trial) for an older major version, for example 3
            // while running 4, shows the warning unless it was turned off. A trial with 0 days
            // left falls into neither case.
            if (licenseInfo is { IsTrialLicense: true, TrialDaysLeft: > 0 } && licenseInfo.MajorVersionLicensed == version)
            {
                LicenseHelper.bpg(this, licenseInfo.LicenseType, licenseInfo.TrialDaysLeft);

            }
            else if (licenseInfo is { IsFreeLicense: false, IsTrialLicense: false } && licenseInfo.MajorVersionLicensed < version
                && GlobalSettings.Instance.ShowMajorVersionLicenseConfict)
            {
                // The try/finally disposes the dialog after ShowDialog and after the verification
                // box has been read.
                TaskDialog dialog = new();
                try
                {
                    dialog.Width = 250;
                    dialog.CenterParent = true;
                    dialog.WindowTitle = DialogStrings.LicenseWarningTitle;
                    dialog.MainInstruction = DialogStrings.LicenseWarningInstruction;
                    dialog.Content = string.Format(DialogStrings.LicenseWarningContent, GlobalStrings.ApplicationName);
                    dialog.MainIcon = TaskDialogIcon.Warning;
                    dialog.VerificationText = DialogStrings.DontShowThisMessage;
                    dialog.Buttons.Add(new TaskDialogButton(ButtonType.Close));
                    dialog.FooterIcon = TaskDialogIcon.Information;
                    dialog.EnableHyperlinks = true;
                    dialog.Footer = StringLookup.xi(-225809686) + MainStrings.InstallUpgradeLicenseLink + StringLookup.xi(-225809853);
                    dialog.HyperlinkClicked += (object sender, HyperlinkClickedEventArgs args) =>
                    {
                        if (args.Href == StringLookup.xi(-225809725))
                        {
                            // The true argument is passed to ShowLicenseWindow, and this window is
                            // the owner.
                            ViewModel.ShowLicenseWindow(this, true);
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                    };

                    _ = dialog.ShowDialog(this);

                    if (dialog.IsVerificationChecked)
                    {
                        // Ticking the verification box turns the warning off for later checks
                        // through the same setting tested above.
                        GlobalSettings.Instance.ShowMajorVersionLicenseConfict = false;
                    }
                }
                finally
                {
                    dialog.Dispose();
                }
            }
        }
        catch (LicenseException)
        {

        }
    }
}
