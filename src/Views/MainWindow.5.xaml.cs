/*
 * Code-behind for a main window that shows permission reports in a folder tree and three grids.
 * The constructor registers a dialog service and messenger handlers. Those handlers react to
 * exceptions and string notifications by refilling or clearing the permissions and owners grids,
 * setting taskbar progress, resetting the tree selection or closing the window. Context-menu
 * clicks go to ExecFilterContextCommand or ExecSPContextCommand, and each passes any command
 * string it does not recognise to ExecACLContextCommand on the parent folder node. Closing offers
 * to save a dirty project, then stores the three grids' layouts under keys that include the major
 * product version, and loading restores them from those keys. In an interactive session, a
 * one-shot timer shows license messages about a second after startup.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Shell;
using GalaSoft.MvvmLight.Messaging;
using PermissionsReporter;
using PermissionsReporter.Controls;
using PermissionsReporter.Core;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using PermissionsReporter.Properties;
using PermissionsReporter.Utility;
using PermissionsReporter.ViewModel;
using TaskDialogInterop;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;
using Telerik.Windows.Data;
using PathHelper = PermissionsReporter.Core.Utility.PathHelper;

namespace Views
{
    [System.Runtime.InteropServices.Guid("CBE5E2B5-6C37-4410-AEA5-99CA4C330DAA")]
    public sealed partial class MainWindow2
    {
        /// <summary>
        /// Key prefixes for stored grid layouts. The major product version is appended to each
        /// prefix, so a layout saved under one major version is never restored under another.
        /// </summary>
        const string m_constPerfPersistExplore =
            "perfPersistExplore";

        const string m_constPerfPersistEffective =
            "perfPersistEffective";

        const string m_constPerfPersistSubTrustees =
            "perfPersistSubTrustees";

        /// <summary>
        /// Tree item under the pointer when the tree context menu last opened.
        /// m_contextMenu_ItemClick reads it, so it keeps its value until the next opening, and it
        /// is null when that opening hit no tree item.
        /// </summary>
        private RadTreeViewItem m_TreeViewItem;

        public MainWindow2()
        {
            InitializeComponent();

            InitTaskbarItemInfo();

            // Despite its name, this registers messenger handlers that bring into view and select
            // a FolderNode or DirectoryFilterViewItem sent from elsewhere.
            PopulateFilteredCheckListBox();

            RegisterServices();

            RegisterMessengerInstances();

            // The license timer starts only in an interactive session, so non-interactive runs
            // never show the license dialogs.
            if (Environment.UserInteractive)
            {
                StartTimer();
            }
        }

        private void InitTaskbarItemInfo()
        {
            // Errors while creating the taskbar info are ignored, which can leave TaskbarItemInfo
            // null. That is why the scan start and stop handlers test it before setting progress.
            LanguageUtils.IgnoreErrors(() => TaskbarItemInfo =
                new TaskbarItemInfo());
        }

        private static void RegisterServices()
        {
            // Registers a factory with the default IoC container, so each later resolution of
            // IDialogService gets a DialogService built by this lambda.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<
                GalaSoft.MvvmLight.Views.IDialogService>(
                () => new DialogService());
        }

        private void RegisterMessengerInstances()
        {
            // A published exception is shown as a message to an interactive user and is only
            // logged, with an empty context string, when nobody is there to see it.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<
                Exception>(
                    this,
                    e =>
                    {
                        if (Environment.UserInteractive)
                        {
                            ErrorReporter.ShowError(e.GetFullMessage());
                        }
                        else
                        {
                            Logger.Instance.AddError(e, string.Empty);
                        }
                    });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<
                GalaSoft.MvvmLight.Messaging.NotificationMessage>(
                    this,
                    msg =>
                    {
                        // Notification strings not listed here are ignored.
                        switch (msg.Notification)
                        {
                            case GlobalStrings.MessageRequestClose:
                                CloseMainWindow();
                                break;
                            case GlobalStrings.MessageSortTree:
                                SelectDefaultPathTreeViewItem();
                                break;
                            case GlobalStrings.MessageRepopulateACL:
                                // Replaces the grid rows with the current ACL items from the
                                // shared report data source. The matching Reset notification below
                                // empties the grid instead.
                                this.PermissionsGrid.ResetItemsSource(
                                    ReportDataSource.GetInstance().GetAclItems());
                                break;
                            case GlobalStrings.MessageRepopulateACLReset:
                                this.PermissionsGrid.ClearItemSource();
                                break;
                            case GlobalStrings.MessageRepopulateAccess:
                                this.OwnersGrid.ResetItemsSource(
                                    ReportDataSource.GetInstance().GetAccessItems());
                                break;
                            case GlobalStrings.MessageRepopulateAccessReset:
                                this.OwnersGrid.ClearItemSource();
                                break;
                            case GlobalStrings.MessageScanStart:
                                if (TaskbarItemInfo != null)
                                {
                                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                                }
                                // The tree is collapsed as a scan begins. A later sort-tree
                                // notification expands only the first node again, through
                                // SelectDefaultPathTreeViewItem.
                                FolderTree.CollapseAll();
                                break;
                            case GlobalStrings.MessageScanStop:
                                if (TaskbarItemInfo != null)
                                {
                                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                                }
                                break;
                            case GlobalStrings.MessageShowCollectorException:
                                // Only the collector-exception notification leads to the reminder
                                // check, and that check returns at once unless PromptSettings says
                                // a prompt is due.
                                CheckLicenseExpiration();
                                break;
                        }
                    });
        }

        private void CloseMainWindow()
        {
            LanguageUtils.IgnoreErrors(Close);
        }

        /// <summary>
        /// Typed access to DataContext. The cast throws if the data context is another type, and a
        /// null data context makes any member call on this property throw. Save, scan, filter and
        /// license actions all need it set to a MainViewModel.
        /// </summary>
        private MainViewModel Vml => (MainViewModel)DataContext;

        /// <summary>
        /// Resets the tree to one expanded top node: it collapses everything, clears the
        /// multi-selection, selects Items[0] and sets that node's Expanded flag. With an empty tree
        /// only the collapse runs. The cast assumes the first item is a FolderNode.
        /// </summary>
        private void SelectDefaultPathTreeViewItem()
        {
            FolderTree.CollapseAll();

            if (FolderTree.Items.Count > 0)
            {
                // Unselect all
                FolderTree.SelectedItems.Clear();

                // Select first item
                FolderTree.SelectedItem = FolderTree.Items[0];

                // Expand it
                ((FolderNode)FolderTree.SelectedItem).Expanded = true;
            }
        }

        private void CheckLicenseExpiration()
        {
            const bool post = true;

            // No dialog appears unless the reminder is due.
            if (!PromptSettings.IsItDueNow())
            {
                return;
            }

            // VerificationChecked is a nullable bool holding the state of the do-not-ask-again box
            // when the dialog closes. Only a true value counts below.
            var retVal = TaskDialog.Show(
                new TaskDialogOptions
                {
                    Owner = this,
                    CommonButtons = TaskDialogCommonButtons.Close,
                    Title = GlobalStrings.ApplicationName,
                    MainInstruction = Strings.CheckLicenseExpirationGetLatestVersion,
                    Content = Strings.CheckLicenseExpirationMessage,
                    MainIcon = VistaTaskDialogIcon.Information,
                    FooterIcon = VistaTaskDialogIcon.Information,
                    FooterText = GlobalStrings.HyperLinkTheLastPermissionsReporter,
                    VerificationText = GlobalStrings.MessageDoNotAskAgain,
                    Callback = (_, args, param) =>
                    {
                        // The callback returns true only for the known footer link, after opening
                        // it. Other notifications fall through to false, and any other hyperlink
                        // reaches the default branch, which throws.
                        switch (args.Notification)
                        {
                            case VistaTaskDialogNotification.HyperlinkClicked:
                                switch (args.Hyperlink)
                                {
                                    case GlobalStrings.HyperLinkTheLastPermissionsReporter:
                                        HelpLauncher.OpenWebsite(GlobalStrings.HyperLinkTheLastPermissionsReporter);
                                        return true;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                        }

                        return false;
                    }
                }).VerificationChecked;

            // Ticking do-not-ask-again turns the reminder off through SetRemindMeLater(false).
            // Closing with the box unticked leaves the schedule as it was.
            if (retVal == true && post)
            {
                PromptSettings.SetRemindMeLater(false);
            }
        }

        private void PopulateFilteredCheckListBox()
        {
            Messenger.Default.Register<FolderNode>(
                this,
                msg =>
                {
                    // The node is brought into view along its tree path before it is selected, so
                    // the selection is visible to the user.
                    this.FolderTree.BringPathIntoView(msg.GetTreePath());
                    this.FolderTree.SelectedItem = msg;
                });

            Messenger.Default.Register<DirectoryFilterViewItem>(
                this,
                msg =>
                {
                    // A filter item sits under its parent folder node. The parent's path is
                    // therefore brought into view and the parent expanded before the item itself
                    // is selected.
                    this.FolderTree.BringPathIntoView(msg.Parent.GetTreePath());
                    msg.Parent.Expanded = true;
                    this.FolderTree.SelectedItem = msg;
                });
        }

        /// <summary>
        /// Nothing happens unless the permissions grid's selected row is a DirectoryFilterViewItem
        /// and the click came from a RadMenuItem. The CommandParameter is cast directly to string,
        /// so a parameter of any other type throws.
        /// </summary>
        private void m_explorerGridviewMenuItem_ItemClick(
            object sender,
            RadRoutedEventArgs e)
        {
            var dataItem = this.PermissionsGrid.SelectedItem as DirectoryFilterViewItem;

            if (dataItem == null)
            {
                return;
            }

            var item = e.OriginalSource as RadMenuItem;

            if (item == null)
            {
                return;
            }

            ExecFilterContextCommand(dataItem, (string)item.CommandParameter);
        }

        /// <summary>
        /// Same pattern for the owners grid, whose rows are PermissionRow items handled by
        /// ExecSPContextCommand.
        /// </summary>
        private void m_effectiveGridviewMenuItem_ItemClick(
            object sender,
            RadRoutedEventArgs e)
        {
            var dataItem = this.OwnersGrid.SelectedItem as PermissionRow;

            if (dataItem == null)
            {
                return;
            }

            var item = e.OriginalSource as RadMenuItem;

            if (item == null)
            {
                return;
            }

            ExecSPContextCommand(dataItem, (string)item.CommandParameter);
        }

        /// <summary>
        /// A click on a header cell closes the menu at once. A click on a row makes that row the
        /// grid's selection, so the item-click handlers, which read SelectedItem, act on the row
        /// under the pointer and not on an earlier selection.
        /// </summary>
        private void m_gridContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = sender as RadContextMenu;
            if (menu == null)
            {
                return;
            }

            if (menu.GetClickedElement<GridViewHeaderCell>() != null)
            {
                menu.IsOpen = false;
                return;
            }

            var row = menu.GetClickedElement<GridViewRow>();
            if (row != null)
            {
                var grid = row.GetVisualParent<RadGridView>();
                if (grid != null)
                {
                    grid.SelectedItem = row.Item;
                }
            }
        }

        /// <summary>
        /// Shared handler for the owners grid menu.
        /// </summary>
        private void m_effectiveContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = sender as RadContextMenu;
            if (menu == null)
            {
                return;
            }

            if (menu.GetClickedElement<GridViewHeaderCell>() != null)
            {
                menu.IsOpen = false;
                return;
            }

            var row = menu.GetClickedElement<GridViewRow>();
            if (row == null)
            {
                menu.IsOpen = false;
                return;
            }

            // Unlike the generic grid menu, this one also closes when the click hit no row, or a
            // row whose item is not a PermissionRow. Its commands therefore never run without a
            // matching target.
            if (!(row.Item is PermissionRow))
            {
                menu.IsOpen = false;
                return;
            }

            var grid = row.GetVisualParent<RadGridView>();
            if (grid != null)
            {
                grid.SelectedItem = row.Item;
            }
        }

        /// <summary>
        /// Runs a command on a row. didIt starts true and becomes false only in the default branch.
        /// An unknown command is then passed to ExecACLContextCommand on the parent folder node, if
        /// there is one, so folder-only commands such as CommandPromptHere also work from a row.
        /// </summary>
        private void ExecSPContextCommand(
            PathItem filteredListBoxItem,
            string args)
        {
            var didIt = true;

            // Any exception except OutOfMemoryException is shown to the user and leaves didIt
            // unchanged, so a known command that failed is not passed on.
            try
            {
                switch (args)
                {
                    case GridMenuHelper.OpenFile:
                        PathHelper.OpenPath(filteredListBoxItem.FullPath);
                        break;
                    case GridMenuHelper.CopyFullPath:
                        Clipboard.SetText(filteredListBoxItem.FullPath);
                        break;
                    case GridMenuHelper.CopyName:
                        Clipboard.SetText(filteredListBoxItem.Name);
                        break;
                    case GridMenuHelper.ShowProperties:
                        WindowsApi.ShowFileProperties(filteredListBoxItem.FullPath);
                        break;
                    case GridMenuHelper.ShowSharingAndSecurityProperties:
                        WindowsApi.ShowFileProperties(filteredListBoxItem.FullPath, GlobalStrings.ShareAndSecurityPage);
                        break;
                    case GridMenuHelper.ShowParentProperties:
                        // The parent commands do nothing when the item has no parent folder node.
                        if (filteredListBoxItem.ParentDirectoryViewItem != null)
                        {
                            WindowsApi.ShowFileProperties(filteredListBoxItem.ParentDirectoryViewItem.FullPath);
                        }
                        break;
                    case GridMenuHelper.ShowParentSharingAndSecurityProperties:
                        if (filteredListBoxItem.ParentDirectoryViewItem != null)
                        {
                            WindowsApi.ShowFileProperties(
                                filteredListBoxItem.ParentDirectoryViewItem.FullPath,
                                GlobalStrings.ShareAndSecurityPage);
                        }
                        break;
                    default:
                        didIt = false;
                        break;
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                ErrorReporter.ShowError(ex.Message);
            }

            if (!didIt && filteredListBoxItem.ParentDirectoryViewItem != null)
            {
                ExecACLContextCommand(
                    filteredListBoxItem.ParentDirectoryViewItem,
                    args);
            }
        }

        /// <summary>
        /// Runs a folder command. An unknown string that does not start with the go-to prefix does
        /// nothing, and so does a null string.
        /// </summary>
        private static void ExecACLContextCommand(
            FolderNode filteredListBoxItem,
            string args)
        {
            try
            {
                switch (args)
                {
                    case GridMenuHelper.OpenPath:
                        PathHelper.OpenPath(filteredListBoxItem.FullPath);
                        break;
                    case GridMenuHelper.CopyFullPath:
                        Clipboard.SetText(filteredListBoxItem.FullPath);
                        break;
                    case GridMenuHelper.CopyName:
                        // Copies the last non-empty segment of Name after splitting on the
                        // directory separator. For example, C:\Data\Reports\ gives Reports,
                        // because RemoveEmptyEntries drops the empty piece after the trailing
                        // separator. A name with no segments copies an empty string.
                        Clipboard.SetText(
                            filteredListBoxItem.Name.Split(new[] { PathConstants.DirectorySeparatorChar },
                                StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? String.Empty);
                        break;
                    case GridMenuHelper.CopyNameLong:
                        Clipboard.SetText(filteredListBoxItem.GetLongPath(true));
                        break;
                    case GridMenuHelper.ShowProperties:
                        WindowsApi.ShowFileProperties(filteredListBoxItem.FullPath);
                        break;
                    case GridMenuHelper.ShowSharingAndSecurityProperties:
                        WindowsApi.ShowFileProperties(filteredListBoxItem.FullPath, GlobalStrings.ShareAndSecurityPage);
                        break;
                    case GridMenuHelper.CommandPromptHere:
                        PathHelper.ComandPromptHere(filteredListBoxItem.FullPath);
                        break;
                    default:
                        // A go-to command is the prefix followed by a number. Splitting on the
                        // prefix gives exactly two parts when the prefix appears once: for prefix
                        // plus 3 the parts are an empty string and 3, and the depth filter is
                        // raised to Depth + 3. A count of zero or less is ignored, and a suffix
                        // that is not a number makes Convert.ToInt32 throw into the catch below.
                        if (args != null &&
                            args.StartsWith(
                                ContextMenus.GotoItemCommandPrefix,
                                StringComparison.OrdinalIgnoreCase))
                        {
                            var result = args.Split(
                                new[]
                                {
                                    ContextMenus.GotoItemCommandPrefix
                                },
                                StringSplitOptions.None);

                            // Check
                            if (result.Length == 2)
                            {
                                var i = Convert.ToInt32(result[1]);
                                if (i > 0)
                                {
                                    filteredListBoxItem.IncrementDepthFilter(filteredListBoxItem.Depth + i);
                                }
                            }
                            break;
                        }
                        break;
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                ErrorReporter.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Runs trustee commands on a filter item. Commands not handled here go to
        /// ExecACLContextCommand with the item's Parent folder.
        /// </summary>
        private void ExecFilterContextCommand(
            DirectoryFilterViewItem filteredListBoxItem,
            string args)
        {
            var didIt = true;

            try
            {
                switch (args)
                {
                    case GridMenuHelper.SelectTrustees:
                        // The three copy commands take the SID string, account name or display
                        // name from the item's GetSid result.
                        Clipboard.SetText(filteredListBoxItem.GetSid().SidString);
                        break;
                    case GridMenuHelper.SelectTrusteesAccountName:
                        Clipboard.SetText(filteredListBoxItem.GetSid().AccountName);
                        break;
                    case GridMenuHelper.SelectTrusteesDisplayName:
                        Clipboard.SetText(filteredListBoxItem.GetSid().DisplayName);
                        break;
                    case GridMenuHelper.CopyFilteredListBoxItemPath:
                        Clipboard.SetText(filteredListBoxItem.GetLongPath(true));
                        break;
                    case GridMenuHelper.FilterProjectByTrustee:
                        // Adds an include, allow trustee rule for this SID to the first child
                        // group of the scan filter. It then enables project filtering and marks
                        // the project dirty, so closing will offer to save. ChildGroups[0] must
                        // exist, or the index throws into the catch below.
                        var fr = new FilterRule(
                            FilterDataType.Trustee,
                            FilterOperator.Include,
                            new FilterValue(filteredListBoxItem.GetSid().SidString),
                            FilterCriteria.Allow);
                        Project.Instance.ScanFilterRuleGroup.ChildGroups[0].AddRule(fr);
                        Project.Instance.ProjectFilterEnabled = true;
                        Project.Instance.IsDirty = true;

                        Vml.ShowRunSummary();
                        break;
                    default:
                        didIt = false;
                        break;
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                ErrorReporter.ShowError(ex.Message);
            }

            if (!didIt)
            {
                ExecACLContextCommand(filteredListBoxItem.Parent, args);
            }
        }

        private void m_contextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = sender as RadContextMenu;
            if (menu != null)
            {
                // Records which tree item was right-clicked. The item-click handler needs it
                // because its own event carries only the menu item.
                this.m_TreeViewItem = menu.GetClickedElement<RadTreeViewItem>();
            }
        }

        private void m_contextMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {
            var item = e.OriginalSource as RadMenuItem;

            if (item == null)
            {
                return;
            }

            if (this.m_TreeViewItem == null)
            {
                return;
            }

            // A folder node has expand and collapse handled here and every other command passed to
            // ExecACLContextCommand. A filter item goes to ExecFilterContextCommand, and any other
            // item is ignored.
            var folderNode = this.m_TreeViewItem.Item as FolderNode;

            if (folderNode == null)
            {
                var filteredListBoxItem = this.m_TreeViewItem.Item as DirectoryFilterViewItem;

                if (filteredListBoxItem == null)
                {
                    return;
                }

                ExecFilterContextCommand(filteredListBoxItem, (string)item.CommandParameter);
                return;
            }

            // Here the parameter is read with as, so a non-string becomes null, falls to the
            // default branch and does nothing in ExecACLContextCommand.
            var param = item.CommandParameter as string;

            switch (param)
            {
                case GridMenuHelper.ExpandAll:
                    this.m_TreeViewItem.ExpandAll();
                    return;
                case GridMenuHelper.CollapseAll:
                    this.m_TreeViewItem.CollapseAll();
                    return;
                default:
                    ExecACLContextCommand(folderNode, param);
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the user picks Cancel. The prompt appears only in an interactive
        /// session, for a dirty project that is neither locked nor read-only. Yes saves before
        /// going on, and No goes on without saving.
        /// </summary>
        private bool IsSaveCancelled()
        {
            if (Environment.UserInteractive &&
                !ProjectGuard.GetInstance().IsLocked() &&
                !ProjectGuard.GetInstance().IsReadOnly() &&
                Project.Instance.IsDirty)
            {
                switch (MessageBox.Show(
                    Strings.SaveProjectChangesQuestion,
                    GlobalStrings.ApplicationName,
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question))
                {
                    case MessageBoxResult.Cancel:
                        return true;
                    case MessageBoxResult.Yes:
                        Vml.SaveProject(false);
                        break;
                }
            }

            return false;
        }

        private void RunScanButton_Click(object sender, RoutedEventArgs e)
        {
            // The scan runs only when the save prompt was not cancelled.
            if (!IsSaveCancelled())
            {
                Vml.RunScan();
            }
        }

        private void GridViewDataControl_OnRowActivated(object sender, RowEventArgs e)
        {
            var item = e.Row as TreeListViewRow;
            if (item == null)
            {
                return;
            }

            // Activating an expandable tree-list row toggles it between expanded and collapsed.
            // Rows that cannot expand are left alone.
            if (item.IsExpandable)
            {
                item.IsExpanded = !item.IsExpanded;
            }
        }

        private void ListBox_SelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var currentListBox = sender as RadListBox;
            if (currentListBox != null)
            {
                // Closes the drop-down that holds the list box once a selection is made. The event
                // is marked handled so the selection change is not routed further.
                var parentDropDown = currentListBox.ParentOfType<RadDropDownButton>();
                if (parentDropDown != null && parentDropDown.IsOpen)
                {
                    parentDropDown.IsOpen = false;
                }
            }

            e.Handled = true;
        }

        private void RadSplitButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the popup and moves keyboard focus back to the split button.
            this.PopupSplitButton.IsOpen = false;
            this.PopupSplitButton.Focus();
        }

        private void FilterClear_Click(object sender, RoutedEventArgs e)
        {
            // Closes the drop-down that holds the clear button and stops the click from routing
            // further.
            RadDropDownButton parentDropDown =
                 (e.Source as RadButton).ParentOfType<RadDropDownButton>();
            if (parentDropDown != null && parentDropDown.IsOpen)
            {
                parentDropDown.IsOpen = false;
            }
            e.Handled = true;
        }

        private void RadMenuItemRule_Click(object sender, RadRoutedEventArgs e)
        {
            var currentMenuItem = sender as RadMenuGroupItem;
            if (currentMenuItem != null)
            {
                // Closes the drop-down that holds the clicked rule item, as the list box handler
                // does.
                var parentDropDown = currentMenuItem.ParentOfType<RadDropDownButton>();
                if (parentDropDown != null && parentDropDown.IsOpen)
                {
                    parentDropDown.IsOpen = false;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Called from the startup timer. A trial licensed for the running major version with days
        /// left gets the expiration reminder; for example, 5 days left passes 5 along. A license
        /// that is neither free nor trial, made for an older major version, gets the upgrade dialog
        /// unless the user turned it off. A LicenseException while reading the license skips both
        /// messages.
        /// </summary>
        private void ShowLicenseExpirationMessage()
        {
            try
            {
                var activeDayVersion = VersionHelper.GetMajorProductVersion();
                var li = new LicenseInfo(GlobalSettings.Instance.License, false, false);

                if (li.IsTrialLicense && li.TrialDaysLeft > 0 && li.MajorVersionLicensed == activeDayVersion)
                {
                    LicenseGate.ShowExpirationMessage(this, li.LicenseType, li.TrialDaysLeft);
                }
                else if (!li.IsFreeLicense &&
                         !li.IsTrialLicense &&
                         li.MajorVersionLicensed < activeDayVersion &&
                         GlobalSettings.Instance.ShowMajorVersionLicenseConfict)
                {
                    const bool post = true;

                    var retVal = TaskDialog.Show(
                        new TaskDialogOptions
                        {
                            Owner = this,
                            CommonButtons = TaskDialogCommonButtons.Close,
                            Title = GlobalStrings.ApplicationName,
                            MainInstruction = Strings.PurchaseActivationCodeOffer,
                            Content = Strings.LaunchedByMessage + " " +
                                      GlobalStrings.ApplicationName + Strings.TrialVersionLaunchedByMessage + " " +
                                      GlobalStrings.ApplicationName + ".",
                            MainIcon = VistaTaskDialogIcon.Warning,
                            FooterIcon = VistaTaskDialogIcon.Information,
                            FooterText = GlobalStrings.HyperLinkClickToActivateLicense,
                            VerificationText = GlobalStrings.MessageDoNotAskAgain,
                            Callback = (_, args, param) =>
                            {
                                // The footer link opens the license window through the view model,
                                // and the callback returns true for it. Every other notification
                                // returns false.
                                if (args.Notification == VistaTaskDialogNotification.HyperlinkClicked)
                                {
                                    if (args.Hyperlink == GlobalStrings.HyperLinkClickToActivateLicense)
                                    {
                                        Vml.ShowLicense(this, true);
                                        return true;
                                    }
                                }
                                return false;
                            }
                        }).VerificationChecked;

                    // Ticking do-not-ask-again clears ShowMajorVersionLicenseConfict, so later
                    // starts skip this dialog.
                    if (retVal == true && post)
                    {
                        GlobalSettings.Instance.ShowMajorVersionLicenseConfict = false;
                    }
                }
            }
            catch (LicenseException)
            {
            }
        }

        private void MainWindow_OnClosing(
            object sender,
            CancelEventArgs e)
        {
            // Cancelling the save prompt keeps the window open. Otherwise the grid layouts are
            // saved while the window closes.
            if (IsSaveCancelled())
            {
                e.Cancel = true;
                return;
            }

            SaveGridViewFilteredListBoxItemState();
        }

        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            // Closing the main window ends the whole process with exit code 0, along with any
            // other windows or background threads.
            Environment.Exit(0);
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Groups the grouped grid by its first two columns, both ascending, before any saved
            // layout is restored. The grid needs at least two columns, or the indexer throws.
            GroupedGrid.GroupDescriptors.Add(
                new ColumnGroupDescriptor
                {
                    Column = GroupedGrid.Columns[0],
                    SortDirection = ListSortDirection.Ascending
                });
            GroupedGrid.GroupDescriptors.Add(
                new ColumnGroupDescriptor
                {
                    Column = GroupedGrid.Columns[1],
                    SortDirection = ListSortDirection.Ascending
                });

            // Any failure while restoring is ignored, so the window still finishes loading.
            LanguageUtils.IgnoreErrors(RestoreGridViewFilteredListBoxItemState);
        }

        /// <summary>
        /// Sort descriptors are cleared on each grid before its state is stored, so saved layouts
        /// never carry sorting. Each grid is stored under its prefix plus the major version; with
        /// version 5, perfPersistExplore becomes perfPersistExplore5. App state is saved last.
        /// Errors other than OutOfMemoryException are swallowed, so closing goes ahead.
        /// </summary>
        private void SaveGridViewFilteredListBoxItemState()
        {
            try
            {
                var activeDayVersion = VersionHelper.GetMajorProductVersion();

                var pgvph = new GridViewPersistenceHelper();
                if (PermissionsGrid != null)
                {
                    PermissionsGrid.SortDescriptors.Clear();
                    pgvph.PersistObjectState(PermissionsGrid, m_constPerfPersistExplore + activeDayVersion);
                }
                if (OwnersGrid != null)
                {
                    OwnersGrid.SortDescriptors.Clear();
                    pgvph.PersistObjectState(OwnersGrid, m_constPerfPersistEffective + activeDayVersion);
                }
                if (GroupedGrid != null)
                {
                    GroupedGrid.SortDescriptors.Clear();
                    pgvph.PersistObjectState(GroupedGrid, m_constPerfPersistSubTrustees + activeDayVersion);
                }

                AppState.GetInstance().Save();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
            }
        }

        /// <summary>
        /// Uses the same keys as the save method. It has no null checks or catch of its own and
        /// depends on the IgnoreErrors wrapper in MainWindow_OnLoaded.
        /// </summary>
        private void RestoreGridViewFilteredListBoxItemState()
        {
            var prgvph = new GridViewPersistenceHelper();
            var activeDayVersion = VersionHelper.GetMajorProductVersion();
            prgvph.RestoreObjectState(PermissionsGrid, m_constPerfPersistExplore + activeDayVersion);
            prgvph.RestoreObjectState(OwnersGrid, m_constPerfPersistEffective + activeDayVersion);
            prgvph.RestoreObjectState(GroupedGrid, m_constPerfPersistSubTrustees + activeDayVersion);
        }

        #region timer stuff

        private void StartTimer()
        {
            // With AutoReset false the timer raises Elapsed once, about a second after the
            // constructor starts it.
            var startTimer = new Timer {Interval = 1000, AutoReset = false};
            startTimer.Elapsed += m_startTimer_Elapsed;
            startTimer.Start();
        }

        private void m_startTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the license check is sent to the UI
            // dispatcher. Invoke blocks the timer thread until the check, including any dialog, is
            // done, and Background priority lets pending layout and input run first.
            if (Application.Current.Dispatcher != null)
                Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    (Action)ShowLicenseExpirationMessage);
        }

        #endregion
    }
}
