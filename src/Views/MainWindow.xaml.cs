/*
 * Hosts the folder, file, account, owner and share views inside a navigation view and switches
 * among them when it receives NodeHolder messages. Messenger handlers show exceptions, close the
 * window, drive taskbar progress and show the project-saved dialog. Grid layouts are restored on
 * load and saved on close, keyed by the product's major version. A one-shot timer checks the
 * license 500 ms after construction. The file, account and share pages are assembled on first
 * display from a grid, a statistics expander and, for some pages, a filter summary. All messenger
 * registrations are removed when the window closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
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
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using Telerik.Windows.Controls;

namespace Views;

[Guid("CBE5E2B5-6C37-4410-AEA5-99CA4C330DAA")]
public sealed partial class MainWindow : ChromeWindow
{
    /// <summary>
    /// Each view is created once with the window and reused on every navigation, so grid state
    /// lasts while the user switches pages.
    /// </summary>
    private readonly MainDisplayView _folderGrid = new MainDisplayView();
    private readonly GridViewHost _shareGrid = new GridViewHost();
    private readonly FileGridControl _fileGrid = new FileGridControl();
    private readonly OwnersView _ownerGrid = new OwnersView();
    private readonly PrincipalsView _principalGrid = new PrincipalsView();
    // Statistics of the files, accounts and shares pages, shown below each page's grid as the
    // folder page shows its statistics footer.
    private readonly FileStatsPanel _fileStats = new FileStatsPanel();
    private readonly PrincipalStatsView _principalStats = new PrincipalStatsView();
    private readonly ShareStatsView _shareStats = new ShareStatsView();
    /// <summary>
    /// These stay null until ShowSection first displays the page, and the built page is reused
    /// after that.
    /// </summary>
    private DockPanel _filePage;
    private DockPanel _principalPage;
    private DockPanel _sharePage;

    public MainWindow()
    {
        RegisterNodeMessages();
        InitializeComponent();
        // These views are not yet in the window's tree, so they get the DataContext that
        // InitializeComponent set. A local value also blocks inheritance, so a later DataContext
        // change on the window does not reach them.
        _folderGrid.DataContext = DataContext;
        _shareGrid.DataContext = DataContext;
        _fileGrid.DataContext = DataContext;
        _ownerGrid.DataContext = DataContext;
        _principalGrid.DataContext = DataContext;
        // The account statistics list the permission statistics of the account selected in the grid.
        _principalStats.selectedAccount.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding(nameof(DataGrid.SelectedItem)) { Source = _principalGrid.PrincipalsGrid });
        InitializeTaskbarInfo();
        RegisterExceptionMessages();
        RegisterTaggedMessages();
        // The license check runs only in an interactive session.
        if (Environment.UserInteractive)
        {
            StartLicenseCheckTimer();
        }
    }

    private void InitializeTaskbarInfo()
    {
        // Errors from creating the taskbar info are ignored, so TaskbarItemInfo may stay null. The
        // tagged-message handler checks for that.
        LanguageUtils.IgnoreErrors<TaskbarItemInfo>(CreateTaskbarItemInfo, null);
    }

    private void RegisterExceptionMessages()
    {
        WeakReferenceMessenger.Default.Register<Exception>(this, OnExceptionReceived);
    }

    private void RegisterNodeMessages()
    {
        // WeakReferenceMessenger holds the window weakly and runs this handler on the thread that
        // sends the message. The message's node kind picks the page.
        WeakReferenceMessenger.Default.Register<NodeHolder>(this, (recipient, message) =>
        {
            ShowSection(message.GetNode());
        });
    }

    private void RegisterTaggedMessages()
    {
        WeakReferenceMessenger.Default.Register<TaggedValue>(this, OnTaggedMessageReceived);
    }

    private MainViewModel GetViewModel()
    {
        // The cast throws if DataContext is not a MainViewModel.
        return (MainViewModel)DataContext;
    }

    private void ShowProjectSavedDialog()
    {
        // The dialog keeps appearing until the user ticks the verification box, which clears this
        // setting.
        if (!AppSettings.GetFourthDefaultTrueFlag())
        {
            return;
        }

        using (TaskDialog dialog = new TaskDialog())
        {
            dialog.Width = 250;
            dialog.CenterParent = true;
            dialog.WindowTitle = DialogStrings.ProjectSavedTitle;
            dialog.MainInstruction = DialogStrings.ProjectSavedInstruction;
            dialog.Content = DialogStrings.ProjectSavedContent;
            dialog.MainIcon = TaskDialogIcon.Information;
            dialog.VerificationText = DialogStrings.DontShowAgain;
            dialog.Buttons.Add(new TaskDialogButton(ButtonType.Cancel));
            dialog.FooterIcon = TaskDialogIcon.Information;
            dialog.EnableHyperlinks = true;
            dialog.Footer = ResourceStringLoader.GetString(401198193) + MainStrings.LearnAboutProjectsLink + ResourceStringLoader.GetString(401198186);
            // Only one href is handled, and it opens a help link. Any other href throws from
            // inside the handler.
            dialog.HyperlinkClicked += (sender, args) =>
            {
                if (args.Href == ResourceStringLoader.GetString(401136012))
                {
                    HelpLauncher.OpenHelpLink(ResourceStringLoader.GetString(401205573));
                    return;
                }

                throw new ArgumentOutOfRangeException();
            };
            dialog.ShowDialog(this);
            if (dialog.IsVerificationChecked)
            {
                AppSettings.SetFourthDefaultTrueFlag(false);
            }
        }
    }

    private void CloseWindow()
    {
        // Any exception from Close is swallowed, including the one WPF raises when Close is called
        // while the window is already closing.
        LanguageUtils.IgnoreErrors(new Action(Close));
    }

    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
        // The unsaved-changes prompt appears only in an interactive session, with no positional
        // command-line arguments, a command line that parsed, and a dirty project. Answering no
        // cancels the close.
        if (Environment.UserInteractive &&
            !CommandLineParser.GetCurrent().HasPositionalArgs() &&
            !CommandLineParser.GetCurrent().HasFailed() &&
            Project.Instance.IsDirty &&
            !DialogService.ConfirmYesNo(DialogStrings.UnsavedChangesExitConfirm, null))
        {
            e.Cancel = true;
            return;
        }

        try
        {
            // This is set first so that a license check still waiting on the dispatcher returns
            // without doing anything.
            GetViewModel().IsShuttingDown = true;
            // Layouts are saved under the current major version. The share grid uses
            // PersistGridState. Any exception except OutOfMemoryException is discarded so the
            // close goes ahead, but grids after the one that failed are not saved.
            int majorVersion = VersionHelper.GetMajorProductVersion();
            GridViewPersistenceHelper persistenceHelper = new GridViewPersistenceHelper();
            _folderGrid.SaveGridState(persistenceHelper, majorVersion);
            _fileGrid.SaveGridState(persistenceHelper, majorVersion);
            _principalGrid.SaveGridState(persistenceHelper, majorVersion);
            _shareGrid.PersistGridState(persistenceHelper, majorVersion);
        }
        catch (Exception ex) when (!(ex is OutOfMemoryException))
        {
        }
    }

    private void OnWindowClosed(object sender, EventArgs e)
    {
        // This removes every registration this window made, for all message types.
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        // Layouts are restored under the same major version they were saved with. Errors are
        // ignored, so a layout that cannot be read leaves the grids as they are.
        LanguageUtils.IgnoreErrors(new Action(() =>
        {
            GridViewPersistenceHelper persistenceHelper = new GridViewPersistenceHelper();
            int majorVersion = VersionHelper.GetMajorProductVersion();
            _folderGrid.LoadGridState(persistenceHelper, majorVersion);
            _fileGrid.RestoreGridState(persistenceHelper, majorVersion);
            _principalGrid.RestoreGridState(persistenceHelper, majorVersion);
            _shareGrid.RestoreGridState(persistenceHelper, majorVersion);
        }));
    }

    private void StartLicenseCheckTimer()
    {
        // With AutoReset false the timer fires once, on a thread-pool thread, which is why the
        // handler goes through the dispatcher.
        System.Timers.Timer timer = new System.Timers.Timer { Interval = 500d, AutoReset = false };
        timer.Elapsed += OnLicenseTimerElapsed;
        timer.Start();
    }

    private void OnWindowKeyDown(object sender, KeyEventArgs e)
    {
        // Every key press goes to the folder grid, whatever page is shown.
        _folderGrid.OnKeyDown(e);
    }

    private void OnNavigationSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (navigationView.SelectedItem is RadNavigationViewItem selectedItem && selectedItem.Tag is string tag)
        {
            Navigator.GetInstance().NavigateTo(tag);
        }
    }

    /// <summary>
    /// Maps the kind to a page, and an unknown kind keeps the current content. The tags are
    /// compared as strings with the kind's name, so a page shown from a message also selects its
    /// menu item. This happens only while some item is selected, and the selection becomes null if
    /// no tag matches.
    /// </summary>
    private void ShowSection(SecurableObjectKind kind)
    {
        object content;
        switch (kind)
        {
            case SecurableObjectKind.Folder:
                content = _folderGrid;
                break;
            case SecurableObjectKind.File:
                // ??= builds each page once. The folder and owner views are shown bare, and the
                // account page has no filter summary.
                content = _filePage ??= CreatePage(_fileGrid, _fileStats, StatsStrings.FilePermissionsStatisticsSection,
                    CreateFilterSummary(nameof(MainViewModel.FilePermissionsReportFilterSummary), nameof(MainViewModel.FilePermissionsReportFilterSummaryVisibility), nameof(MainViewModel.HideFilePermissionsReportFilterSummaryCommand)));
                break;
            case SecurableObjectKind.Principal:
                content = _principalPage ??= CreatePage(_principalGrid, _principalStats, StatsStrings.PrincipalStatisticsSection);
                break;
            case SecurableObjectKind.Owner:
                content = _ownerGrid;
                break;
            case SecurableObjectKind.Share:
                content = _sharePage ??= CreatePage(_shareGrid, _shareStats, StatsStrings.SharePermissionsStatisticsSection,
                    CreateFilterSummary(nameof(MainViewModel.SharePermissionsReportFilterSummary), nameof(MainViewModel.ShareReportFilterSummaryVisibility), nameof(MainViewModel.HideSharePermissionsReportFilterSummaryCommand)));
                break;
            default:
                content = navigationView.Content;
                break;
        }

        navigationView.Content = content;

        if (navigationView.SelectedItem is RadNavigationViewItem selectedItem && selectedItem.Tag.ToString() != kind.ToString())
        {
            navigationView.SelectedItem = navigationView.Items
                .OfType<RadNavigationViewItem>()
                .FirstOrDefault(item => item.Tag.ToString() == kind.ToString());
        }
    }

    /// <summary>
    /// A page's grid with its statistics view in an expander below it, headed by the statistics
    /// section's name, and the page's filter summary, if it has one, above it.
    /// </summary>
    private static DockPanel CreatePage(UIElement grid, UIElement stats, string title, UIElement summary = null)
    {
        Expander expander = new Expander { Header = title, Content = stats };
        DockPanel.SetDock(expander, Dock.Bottom);
        DockPanel page = new DockPanel();
        if (summary != null)
        {
            DockPanel.SetDock(summary, Dock.Top);
            page.Children.Add(summary);
        }
        page.Children.Add(expander);
        page.Children.Add(grid);
        return page;
    }

    /// <summary>
    /// A report's filter summary with its Hide button, bound to the main view model's members.
    /// </summary>
    private static DockPanel CreateFilterSummary(string summaryPath, string visibilityPath, string hideCommandPath)
    {
        RadButton hideButton = new RadButton { Content = "Hide" };
        // These bindings name no source, so once the page is in the window they resolve against
        // the inherited DataContext. That means the paths must be MainViewModel members, which the
        // callers supply through nameof.
        hideButton.SetBinding(RadButton.CommandProperty, hideCommandPath);
        DockPanel.SetDock(hideButton, Dock.Right);
        TextBlock summaryText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        summaryText.SetBinding(TextBlock.TextProperty, summaryPath);
        DockPanel summary = new DockPanel { Children = { hideButton, summaryText } };
        summary.SetBinding(VisibilityProperty, visibilityPath);
        return summary;
    }

    private TaskbarItemInfo CreateTaskbarItemInfo()
    {
        // The assignment attaches the new info to the window and also gives it back as the return
        // value.
        return TaskbarItemInfo = new TaskbarItemInfo();
    }

    private void OnExceptionReceived(object recipient, Exception exception)
    {
        // In an interactive session with a command line that parsed, the user sees a dialog.
        // Otherwise the exception is only logged, with an empty message.
        if (Environment.UserInteractive && !CommandLineParser.GetCurrent().HasFailed())
        {
            DialogService.ShowError(exception.GetFullMessage(), this);
            return;
        }

        Logger.Instance.AddError(exception, string.Empty);
    }

    private void OnTaggedMessageReceived(object recipient, TaggedValue message)
    {
        string tag = message.Tag;

        // The tag is compared with resource strings in turn, and the first match is handled. One
        // tag sets taskbar progress to indeterminate, another clears it and may flash the window,
        // and a tag that matches none is ignored. A missing TaskbarItemInfo skips the taskbar
        // steps.
        if (tag == ResourceStringLoader.GetString(401126281))
        {
            CloseWindow();
            return;
        }

        if (tag == ResourceStringLoader.GetString(401125992))
        {
            TaskbarItemInfo taskbarInfo = TaskbarItemInfo;
            if (taskbarInfo == null)
            {
                return;
            }

            taskbarInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
            return;
        }

        if (tag == ResourceStringLoader.GetString(401198103))
        {
            if (TaskbarItemInfo == null)
            {
                return;
            }

            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            if (GlobalSettings.Instance.FlashTaskbarOnCompletion)
            {
                WindowFlasher.FlashWindow(this);
            }

            return;
        }

        if (tag == ResourceStringLoader.GetString(401198086))
        {
            ShowProjectSavedDialog();
        }
    }

    private void OnLicenseTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // Invoke blocks the timer thread until CheckLicense finishes, and Background priority lets
        // more urgent UI work run first. If Dispatcher is null, nothing happens.
        Application.Current.Dispatcher?.Invoke(DispatcherPriority.Background, new Action(CheckLicense));
    }

    private void CheckLicense()
    {
        if (GetViewModel().IsShuttingDown)
        {
            return;
        }

        try
        {
            int majorVersion = VersionHelper.GetMajorProductVersion();
            LicenseInfo licenseInfo = new LicenseInfo(GlobalSettings.Instance.License, false, false);

            // A trial notice needs days left and a license for this major version. Otherwise, a
            // paid license for an older major version shows the warning while the setting allows
            // it.
            if (licenseInfo.IsTrialLicense && licenseInfo.TrialDaysLeft > 0 && licenseInfo.MajorVersionLicensed == majorVersion)
            {
                LicenseHelper.ShowTrialNotice(this, licenseInfo.LicenseType, licenseInfo.TrialDaysLeft);
            }
            else if (!licenseInfo.IsFreeLicense &&
                !licenseInfo.IsTrialLicense &&
                licenseInfo.MajorVersionLicensed < majorVersion &&
                GlobalSettings.Instance.ShowMajorVersionLicenseConfict)
            {
                using (TaskDialog dialog = new TaskDialog())
                {
                    dialog.Width = 250;
                    dialog.CenterParent = true;
                    dialog.WindowTitle = DialogStrings.LicenseWarningTitle;
                    dialog.MainInstruction = DialogStrings.LicenseWarningInstruction;
                    dialog.Content = string.Format(DialogStrings.LicenseWarningContent, GlobalStrings.ApplicationName);
                    dialog.MainIcon = TaskDialogIcon.Warning;
                    dialog.VerificationText = DialogStrings.DontShowThisMessage;
                    dialog.Buttons.Add(new TaskDialogButton(ButtonType.Cancel));
                    dialog.FooterIcon = TaskDialogIcon.Information;
                    dialog.EnableHyperlinks = true;
                    dialog.Footer = ResourceStringLoader.GetString(401198323) + MainStrings.InstallUpgradeLicenseLink + ResourceStringLoader.GetString(401198186);
                    dialog.HyperlinkClicked += OnLicenseLinkClicked;
                    dialog.ShowDialog(this);
                    if (dialog.IsVerificationChecked)
                    {
                        // Ticking the box turns the warning off and saves the settings, and errors
                        // from saving are ignored.
                        GlobalSettings.Instance.ShowMajorVersionLicenseConfict = false;
                        LanguageUtils.IgnoreErrors(new Action(GlobalSettings.Save));
                    }
                }
            }
        }
        catch (PermissionsReporter.Licensing.LicenseException)
        {
        }
    }

    private void OnLicenseLinkClicked(object? sender, HyperlinkClickedEventArgs e)
    {
        // Only this href opens the license view. Any other href throws from inside the handler.
        if (e.Href == ResourceStringLoader.GetString(401198314))
        {
            GetViewModel().ShowLicense(this, true);
            return;
        }

        throw new ArgumentOutOfRangeException();
    }
}
