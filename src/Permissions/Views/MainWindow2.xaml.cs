/*
 * Code-behind for the main window that connects view-model notifications, context-menu commands
 * and grid events to the folder tree and the three grids. In the constructor it registers handlers
 * on the shared WeakReferenceMessenger, and in the Closed handler it unregisters them all. Status
 * strings arriving as NotificationMessage reload or clear grid sources, drive taskbar progress and
 * close the window. Context-menu clicks are routed through DoFileItemOperation and
 * DoEntryOperation, and commands those do not recognise fall through to DoDirItemOperation on the
 * parent folder. Grid layouts are saved on closing and restored on load, under keys that include
 * the major product version.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;
using Ookii.Dialogs.Wpf;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using PermissionsReporter.Utility;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.Logging;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;
using Telerik.Windows.Data;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;


namespace Permissions.Views;

[Guid("CBE5E2B5-6C37-4410-AEA5-99CA4C330DAA")]
public sealed partial class MainWindow2 : Window
{
    /// <summary>
    /// Tree item under the pointer when the folder-tree context menu opened. It is set in
    /// DirViewContextMenu_OnOpened and read by the click handlers, because the clicked element can
    /// no longer be found once a menu item is chosen.
    /// </summary>
    private RadTreeViewItem _dirViewContextMenuClickedNode;

    public MainWindow2()
    {
        // The named controls (folderTree, entryGrid, permissionGrid, groupedGrid, treeColumn)
        // exist only after InitializeComponent, and every later step relies on them.
        InitializeComponent();

        Configure_WindowsTaskbar();

        Register_NotificationMessageExceptionSender();

        this.Register_NotificationMessage_StatusChanged();

        Register_NotificationMessages();

        // Skipped in non-interactive sessions, where no reminder dialog can be shown.
        if (Environment.UserInteractive)
        {
            DelayedCheckLicense();
        }
    }

    private void Configure_WindowsTaskbar()
    {
        // Creating TaskbarItemInfo can fail and the error is ignored, so the property may stay
        // null; the scan handlers check for null before setting progress.
        LanguageUtils.IgnoreErrors<TaskbarItemInfo>(() => TaskbarItemInfo = new TaskbarItemInfo(), null);
    }

    private void Register_NotificationMessageExceptionSender()
    {
        // Any Exception sent through the messenger is shown as an error dialog owned by this
        // window, or logged when no user session can see a dialog.
        WeakReferenceMessenger.Default.Register<MainWindow2, Exception>(this, (window, exception) =>
        {
            if (Environment.UserInteractive)
            {
                Dialogs2.ShowError(exception.GetFullMessage(), window);
            }
            else
            {
                Logger.Instance.AddError(exception, string.Empty);
            }
        });
    }

    private void Register_NotificationMessage_StatusChanged()
    {
        // Each notification string chooses one action on the UI; a string that matches no case is
        // ignored.
        WeakReferenceMessenger.Default.Register<MainWindow2, NotificationMessage>(this, (window, msg) =>
        {
            switch (msg.Notification)
            {
                case "SHUTDOWNAPP":
                    // Closes the window, so the Closing handler and its save prompt still run.
                    ShutdownApplication();
                    break;
                case "RESET_ITEMSOURCE":
                    this.entryGrid.ResetItemsSource(DataRoot.GetInstance().GetDirItems());
                    break;
                case "CLEAR_ITEMSOURCE":
                    this.entryGrid.ClearItemSource();
                    break;
                case "RESET_ITEMSOURCE_ENTRIES":
                    this.permissionGrid.ResetItemsSource(DataRoot.GetInstance().GetManagedEntries());
                    break;
                case "CLEAR_ITEMSOURCE_ENTRIES":
                    this.permissionGrid.ClearItemSource();
                    break;
                case "SCAN_STARTED":
                    // Null when taskbar setup failed in Configure_WindowsTaskbar.
                    if (TaskbarItemInfo != null)
                    {
                        TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                    }

                    // Collapses the tree before a scan fills it again, so no expanded state is
                    // left from the earlier data.
                    this.folderTree.CollapseAll();
                    break;
                case "SCAN_COMPLETED":
                    if (TaskbarItemInfo != null)
                    {
                        TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                    }

                    break;
                case "ULTDB_INCOMPATIBLE":
                    ShowPortalMessage();

                    break;
                // A string from the table cannot be a case constant, so it is matched with a when
                // guard after the literal cases.
                case var notification when notification == StringTable.Get(-1439022089):
                    SelectFirstNodeAndExpand();
                    break;
            }
        });
    }

    private void ShutdownApplication()
    {
        // Any error while closing is swallowed.
        LanguageUtils.IgnoreErrors(Close);
    }

    private MainViewModel GetViewModel()
    {
        // Throws InvalidCastException if DataContext is not a MainViewModel, and every view-model
        // call in this class goes through here.
        return (MainViewModel)DataContext;
    }

    private void SelectFirstNodeAndExpand()
    {
        if (this.folderTree.Items.Count > 0)
        {
            // Clears any multi-selection first, so the root node ends up as the only selected
            // item.
            this.folderTree.SelectedItems.Clear();
            this.folderTree.SelectedItem = this.folderTree.Items[0];

            // Expands the root's first level after the scan-finished notification or after a
            // collapse-all on the root.
            if (this.folderTree.SelectedItem != null)
            {
                ((FolderNode)this.folderTree.SelectedItem).Expanded = true;
            }
        }
    }

    private void Register_NotificationMessages()
    {
        // A FolderNode sent through the messenger is revealed by its model path, expanded,
        // selected and focused in the tree.
        WeakReferenceMessenger.Default.Register<MainWindow2, FolderNode>(this, (_, msg) =>
        {
            this.folderTree.BringPathIntoView(msg.GetModelPath());
            msg.Expanded = true;
            this.folderTree.SelectedItem = msg;
            this.folderTree.Focus();
        });

        // For an ACL entry, the parent folder's path is revealed and expanded and then the entry
        // itself is selected, since the entry sits under its folder in the tree.
        WeakReferenceMessenger.Default.Register<MainWindow2, PermissionsTreeNode>(this, (_, msg) =>
        {
            this.folderTree.BringPathIntoView(msg.Parent.GetModelPath());
            msg.Parent.Expanded = true;
            this.folderTree.SelectedItem = msg;
            this.folderTree.Focus();
        });
    }

    private void DelayedCheckLicense()
    {
        // One-shot 500 ms timer, so the license check runs shortly after startup instead of inside
        // the constructor.
        System.Timers.Timer timer = new() { Interval = 500, AutoReset = false };
        timer.Elapsed += (_, _) =>
        {
            // Elapsed fires on a thread-pool thread, so the check is marshalled to the UI
            // dispatcher at Background priority because it opens dialogs owned by this window.
            Application.Current.Dispatcher?.Invoke(DispatcherPriority.Background, new Action(CheckLicenseAfterStartup));
        };
        timer.Start();
    }

    private void CheckLicenseAfterStartup()
    {
        // The window may already be closing by the time the timer fires.
        if (GetViewModel().IsShuttingDown)
        {
            return;
        }

        try
        {
            var majorVersion = VersionHelper.GetMajorProductVersion();
            LicenseInfo license = new(GlobalSettings.Instance.License, false, false);

            // A reminder is shown only for a trial that still has days left and whose licensed
            // major version equals the running one.
            if (license.IsTrialLicense && license.TrialDaysLeft > 0 && license.MajorVersionLicensed == majorVersion)
            {
                LicenseChecks.ShowTrialReminder(this, license.LicenseType, license.TrialDaysLeft);
            }
            else if (!license.IsFreeLicense && !license.IsTrialLicense && license.MajorVersionLicensed < majorVersion && GlobalSettings.Instance.ShowMajorVersionLicenseConfict)
            {
                using (TaskDialog dialog = new())
                {
                    dialog.Width = 250;
                    dialog.CenterParent = true;
                    dialog.WindowTitle = StringTable.Get(-1439022266);
                    dialog.MainInstruction = StringTable.Get(-1439015752);
                    dialog.Content = $"{StringTable.Get(-1439015689)}{GlobalStrings.ApplicationName}{StringTable.Get(-1439015903)}{GlobalStrings.ApplicationName}{StringTable.Get(-1439015930)}";
                    dialog.MainIcon = TaskDialogIcon.Warning;
                    dialog.VerificationText = StringTable.Get(-1439015847);
                    dialog.Buttons.Add(new TaskDialogButton(ButtonType.Cancel));
                    dialog.FooterIcon = TaskDialogIcon.Information;
                    dialog.EnableHyperlinks = true;
                    dialog.Footer = StringTable.Get(-1439015491);
                    // Only the link whose href matches the table entry opens the license view; any
                    // other href throws ArgumentOutOfRangeException from the event handler.
                    dialog.HyperlinkClicked += (_, e) =>
                    {
                        if (e.Href == StringTable.Get(-1439015432))
                        {
                            GetViewModel().ShowLicense(this, true);
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                    };
                    dialog.ShowDialog(this);
                    // Ticking the verification checkbox saves the setting, so this warning does
                    // not come back.
                    if (dialog.IsVerificationChecked)
                    {
                        GlobalSettings.Instance.ShowMajorVersionLicenseConfict = false;
                    }
                }
            }
        }
        catch (LicenseException)
        {
        }
    }

    private void ShowPortalMessage()
    {
        // Stops early once the user has ticked "Don't show this again".
        if (!DialogState.IsPortalMessageEnabled())
        {
            return;
        }

        using(TaskDialog dialog = new())
        {
            dialog.Width = 250;
            dialog.CenterParent = true;
            dialog.WindowTitle = StringTable.Get(-1439021058);
            dialog.MainInstruction = @"See Upcoming Changes";
            dialog.Content = @"The next release of Permissions Reporter is a major version upgrade and will support both COM Office365 and GraphWin authentication methods and switching updates checks to native GitHub API. You'll have another month of genuinely helpful technical support with the current authentication method as long as you do what we say and don't touch anything.";
            dialog.MainIcon = TaskDialogIcon.Information;
            dialog.VerificationText = @"Don't show this again";
            dialog.Buttons.Add(new TaskDialogButton(ButtonType.Cancel));
            dialog.FooterIcon = TaskDialogIcon.Information;
            dialog.EnableHyperlinks = true;
            dialog.Footer =
                @"Visit www.vendor.example to see all changes.";
            dialog.HyperlinkClicked += (_, e) =>
            {
                if (e.Href == @"https://www.vendor.example/permissions-reporter/upcoming-releases-for-v4/")
                {
                    HelpLauncher.Open(StringTable.Get(-1439021179));
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            };
            dialog.ShowDialog(this);
            // Stores the opt-out so ShowPortalMessage returns at once next time.
            if (dialog.IsVerificationChecked)
            {
                DialogState.SetPortalMessageEnabled(false);
            }
        }
    }

    /// <summary>
    /// Sorting is done on the shared data and the grid's own sort is cancelled. Each click moves
    /// through three states: None to Ascending (sorted ascending), Ascending to Descending (sorted
    /// descending), then Descending to None (sorted descending).
    /// </summary>
    private void dirgridview_Sorting(object e, GridViewSortingEventArgs eventArgs)
    {
        // Only data columns have a member name to sort by; other columns keep the grid's own
        // sorting.
        if (eventArgs.Column is not GridViewDataColumn columnToSort)
        {
            return;
        }

        var dataMemberName = columnToSort.GetDataMemberName();
        var propertyDescriptor = TypeDescriptor.GetProperties(typeof(PermissionsTreeNode)).Find(dataMemberName, true);

        // If the member is not a PermissionsTreeNode property, no sort is done, but the items
        // source is still reset and the grid sort still cancelled.
        if (propertyDescriptor != null)
        {
            switch (eventArgs.OldSortingState)
            {
                case SortingState.Descending:
                    eventArgs.NewSortingState = SortingState.None;
                    DataRoot.GetInstance().SortItemsBy(node => propertyDescriptor.GetValue(node), true);

                    break;
                case SortingState.None:
                    eventArgs.NewSortingState = SortingState.Ascending;
                    DataRoot.GetInstance().SortItemsBy(node => propertyDescriptor.GetValue(node), false);

                    break;
                case SortingState.Ascending:
                    eventArgs.NewSortingState = SortingState.Descending;
                    DataRoot.GetInstance().SortItemsBy(node => propertyDescriptor.GetValue(node), true);
                    break;
                default:
                    // SortingState has only these three values, so this branch is reached only for
                    // an undefined value.
                    throw new InvalidEnumArgumentException();
            }
        }

        // Assigns the newly sorted list from DataRoot so the grid shows the new order.
        this.entryGrid.ItemsSource = DataRoot.GetInstance().GetDirItems();

        eventArgs.Cancel = true;
    }

    private void entrygridview_Sorting(object e, GridViewSortingEventArgs eventArgs)
    {
        if (eventArgs.Column is not GridViewDataColumn columnToSort)
        {
            return;
        }

        var dataMemberName = columnToSort.GetDataMemberName();
        // Looks the member up on FilePermissionNode, the type shown in the permissions grid.
        var propertyDescriptor = TypeDescriptor.GetProperties(typeof(FilePermissionNode)).Find(dataMemberName, true);

        if (propertyDescriptor == null)
        {
            return;
        }

        // Just flip-flop between sorting states each click
        var sortAsc = eventArgs.OldSortingState != SortingState.None;

        eventArgs.NewSortingState = sortAsc
            ? SortingState.None
            : SortingState.Ascending;

        DataRoot.GetInstance().SortEntriesBy(item => propertyDescriptor.GetValue(item), sortAsc);
        this.permissionGrid.ItemsSource = DataRoot.GetInstance().GetManagedEntries();

        // since this is now sorted manually.
        eventArgs.Cancel = true;
    }

    private void dirviewer_OnRowActivated(object e, Telerik.Windows.Controls.GridView.RowEventArgs arg)
    {
        // Activating an expandable tree-list row toggles it open or closed.
        if (arg.Row is TreeListViewRow { IsExpandable: true } rowItem)
        {
            rowItem.IsExpanded = !rowItem.IsExpanded;
        }
    }

    private void DirViewContextMenu_OnOpen(object sender, RoutedEventArgs _)
    {
        if (sender is RadContextMenu contextMenu)
        {
            // Right-clicks on a column header never open this menu.
            if (contextMenu.GetClickedElement<GridViewHeaderCell>() is not null)
            {
                contextMenu.IsOpen = false;
                return;
            }

            var clickedRow = contextMenu.GetClickedElement<GridViewRow>();
            if (clickedRow is not null)
            {
                // The menu is only for file permission rows; for other items it is closed.
                if (clickedRow.Item is not FilePermissionNode)
                {
                    contextMenu.IsOpen = false;
                    return;
                }

                var grid = clickedRow.GetVisualParent<RadGridView>();
                if (grid is not null)
                {
                    // Selects the right-clicked row, because PermissionsViewContextMenu_OnClick
                    // acts on permissionGrid.SelectedItem and not on the clicked element.
                    grid.SelectedItem = clickedRow.Item;
                }
            }
            else
            {
                contextMenu.IsOpen = false;
            }
        }
    }

    private void EntriesViewContextMenu_OnClick(object _, RadRoutedEventArgs args)
    {
        // The command acts on the entry grid's selection, so nothing happens if no
        // PermissionsTreeNode is selected.
        if (entryGrid.SelectedItem is not PermissionsTreeNode selectedRow)
        {
            return;
        }

        if (((RoutedEventArgs)args).OriginalSource is not RadMenuItem clickedOperation)
        {
            return;
        }

        // Each menu item's CommandParameter holds the command string that DoEntryOperation
        // compares against.
        DoEntryOperation(selectedRow, (string)clickedOperation.CommandParameter);
    }

    private void PermissionsViewContextMenu_OnClick(object _, RadRoutedEventArgs args)
    {
        // The selection was set when the menu opened, in DirViewContextMenu_OnOpen.
        if (permissionGrid.SelectedItem is not FilePermissionNode selectedRow)
        {
            return;
        }

        if (((RoutedEventArgs)args).OriginalSource is not RadMenuItem clickedOperation)
        {
            return;
        }

        DoFileItemOperation(selectedRow, (string)clickedOperation.CommandParameter);
    }

    private void SelectParent(object s, RoutedEventArgs _)
    {
        // Like DirViewContextMenu_OnOpen, but it accepts a row of any item type and leaves the
        // menu open when no row was clicked.
        if (s is RadContextMenu contextMenu)
        {
            if (contextMenu.GetClickedElement<GridViewHeaderCell>() is not null)
            {
                contextMenu.IsOpen = false;
                return;
            }

            var clickedRow = contextMenu.GetClickedElement<GridViewRow>();
            var grid = clickedRow?.GetVisualParent<RadGridView>();
            
            if (grid is not null)
            {
                // Selects the right-clicked row so that the click handler acts on it.
                grid.SelectedItem = clickedRow?.Item;
            }
        }
    }

    private void DoFileItemOperation(FileItem selectedRow, string showMenu)
    {
        // Stays true when a command throws, so a failed file command shows its error and is not
        // passed on to the parent folder.
        var handled = true;

        try
        {
            if (showMenu == StringTable.Get(-1439023069))
            {
                PathHelper.OpenPath(selectedRow.FullPath);
            }
            else if (showMenu == StringTable.Get(-1439023086))
            {
                Clipboard.SetText(selectedRow.FullPath);
            }
            else if (showMenu == StringTable.Get(-1439023075))
            {
                Clipboard.SetText(selectedRow.Name);
            }
            else if (showMenu == StringTable.Get(-1439023092))
            {
                WindowsApi.ShowFileProperties(selectedRow.FullPath, null);
            }
            else if (showMenu == StringTable.Get(-1439023007))
            {
                WindowsApi.ShowFileProperties(selectedRow.FullPath, StringTable.Get(-1439022692));
            }
            else if (showMenu == StringTable.Get(-1439023038))
            {
                // Parent-folder commands do nothing for an item without a parent folder.
                if (selectedRow.ParentFolder != null)
                {
                    WindowsApi.ShowFileProperties(selectedRow.ParentFolder.FullPath, null);
                }
            }
            else if (showMenu == StringTable.Get(-1439022663))
            {
                if (selectedRow.ParentFolder != null)
                {
                    WindowsApi.ShowFileProperties(selectedRow.ParentFolder.FullPath, StringTable.Get(-1439022692));
                }
            }
            else
            {
                handled = false;
            }
        }
        catch (Exception exc) when (exc is not OutOfMemoryException)
        {
            Dialogs2.ShowError(exc.Message, this);
        }

        // Unknown commands fall through to the folder handler using the item's parent folder, so
        // the file and folder menus can share command strings.
        if (!handled && selectedRow.ParentFolder != null)
        {
            DoDirItemOperation(selectedRow.ParentFolder, showMenu);
        }
    }

    /// <summary>
    /// Copies identity values or the entry description, or adds a post-scan filter group built from
    /// this entry and then shows the filters.
    /// </summary>
    private void DoEntryOperation(PermissionsTreeNode selectedRow, string showMenu)
    {
        var handled = true;

        try
        {
            if (showMenu == StringTable.Get(-1439022801))
            {
                Clipboard.SetText(selectedRow.GetIdentity().SidString);
            }
            else if (showMenu == StringTable.Get(-1439022823))
            {
                Clipboard.SetText(selectedRow.GetIdentity().AccountName);
            }
            else if (showMenu == StringTable.Get(-1439022733))
            {
                Clipboard.SetText(selectedRow.GetIdentity().DisplayName);
            }
            else if (showMenu == StringTable.Get(-1439022747))
            {
                Clipboard.SetText(selectedRow.BuildDescription(true));
            }
            else if (showMenu == StringTable.Get(-1439022783))
            {
                FilterSettings.AddSidFilterGroup(selectedRow);
                GetViewModel().ShowPostScanFilters();
            }
            else if (showMenu == StringTable.Get(-1439022410))
            {
                FilterSettings.AddAccountNameFilterGroup(selectedRow);
                GetViewModel().ShowPostScanFilters();
            }
            else
            {
                handled = false;
            }
        }
        catch (Exception exc) when (exc is not OutOfMemoryException)
        {
            Dialogs2.ShowError(exc.Message, this);
        }

        if (!handled)
        {
            // Unknown commands go to the entry's parent folder, with no null check on Parent.
            DoDirItemOperation(selectedRow.Parent, showMenu);
        }
    }

    /// <summary>
    /// The last handler in the chain: a command string that matches no branch is ignored without
    /// error.
    /// </summary>
    private void DoDirItemOperation(FolderNode selectedRow, string showMenu)
    {
        try
        {
            if (showMenu == StringTable.Get(-1439022705))
            {
                PathHelper.OpenPath(selectedRow.FullPath);
            }
            else if (showMenu == StringTable.Get(-1439022596))
            {
                // Takes the node out of the tree, then raises a status change so the view-model
                // refreshes what it shows.
                selectedRow.RemoveFromParent();
                GetViewModel().RaiseStatusChanged();
            }
            else if (showMenu == StringTable.Get(-1439023086))
            {
                Clipboard.SetText(selectedRow.FullPath);
            }
            else if (showMenu == StringTable.Get(-1439023075))
            {
                // Copies only the last path segment. Example: a name split on the separator into
                // "data" and "reports" copies "reports"; a name made only of separators copies an
                // empty string.
                Clipboard.SetText(selectedRow.Name.Split(new[] { PathConstants.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? string.Empty);
            }
            else if (showMenu == StringTable.Get(-1439022611))
            {
                Clipboard.SetText(selectedRow.ToReportText(true));
            }
            else if (showMenu == StringTable.Get(-1439023092))
            {
                WindowsApi.ShowFileProperties(selectedRow.FullPath, null);
            }
            else if (showMenu == StringTable.Get(-1439023007))
            {
                WindowsApi.ShowFileProperties(selectedRow.FullPath, StringTable.Get(-1439022692));
            }
            else if (showMenu == StringTable.Get(-1439022642))
            {
                PathHelper.CmdPromptHere(selectedRow.FullPath);
            }
            else if (showMenu != null && showMenu.StartsWith(StringTable.Get(-1439022814), StringComparison.OrdinalIgnoreCase))
            {
                var splitMenuString = showMenu.Split(new[] { StringTable.Get(-1439005944) }, StringSplitOptions.RemoveEmptyEntries);

                if (splitMenuString.Length == 2)
                {
                    // A non-numeric depth throws FormatException, which the catch below shows as
                    // an error dialog.
                    var depthOffset = Convert.ToInt32(splitMenuString[1]);

                    if (depthOffset > 0)
                    {
                        // The depth is increased by one before use. Example: a depth of 2 on a
                        // node at Depth 1 gives an offset of 3, so the node expands to Depth 4.
                        depthOffset++;

                        // Collapses the clicked tree item first, so only the requested levels stay
                        // open after ExpandToDepth.
                        _dirViewContextMenuClickedNode?.CollapseAll();

                        selectedRow.ExpandToDepth(selectedRow.Depth + depthOffset);
                    }
                }
            }
        }
        catch (Exception exc) when (exc is not OutOfMemoryException)
        {
            Dialogs2.ShowError(exc.Message, this);
        }
    }

    private void DirViewContextMenu_OnOpened(object e, RoutedEventArgs _)
    {
        if (e is RadContextMenu cm)
        {
            // Keeps the right-clicked tree item for DirViewContextMenu_OnClick; it is null if the
            // click was not on a tree item.
            _dirViewContextMenuClickedNode = cm.GetClickedElement<RadTreeViewItem>();
        }
    }

    private void DirViewContextMenu_OnClick(object e, RadRoutedEventArgs arg)
    {
        if (((RoutedEventArgs)arg).OriginalSource is not RadMenuItem menuItem)
        {
            return;
        }

        if (_dirViewContextMenuClickedNode is null)
        {
            return;
        }

        object item = _dirViewContextMenuClickedNode.Item;

        // Tree items are either folders or ACL entries, and each kind goes to its own handler.
        if (item is FolderNode dirItem)
        {
            var command = menuItem.CommandParameter as string;

            if (command == StringTable.Get(-1439022421))
            {
                _dirViewContextMenuClickedNode.ExpandAll();
            }
            else if (command == StringTable.Get(-1439022437))
            {
                // Collapsing the root collapses the whole tree and then reopens the root's first
                // level, so the tree is never fully closed.
                if (folderTree.Items.Count > 0 && ReferenceEquals(_dirViewContextMenuClickedNode.DataContext, folderTree.Items[0]))
                {
                    folderTree.CollapseAll();
                    SelectFirstNodeAndExpand();
                }
                else
                {
                    _dirViewContextMenuClickedNode.CollapseAll();
                }
            }
            else
            {
                DoDirItemOperation(dirItem, command);
            }
        }
        else if (item is PermissionsTreeNode entItem)
        {
            DoEntryOperation(entItem, (string)menuItem.CommandParameter);
        }
    }

    private void MainWindow2_OnClosing(object? e, CancelEventArgs args)
    {
        // Unsaved changes in a project that is writable and not temporary need the user's
        // confirmation; answering no cancels the close and nothing is saved.
        if (Environment.UserInteractive
            && !ProjectState.GetCurrent().IsReadOnly()
            && !ProjectState.GetCurrent().IsTemporary()
            && Project.Instance.IsDirty
            && !Dialogs2.ShowYesNoConfirm(StringTable.Get(-1439022455), null))
        {
            args.Cancel = true;
            return;
        }

        try
        {
            // Tells pending work such as CheckLicenseAfterStartup that the window is closing.
            GetViewModel().IsShuttingDown = true;

            var fileVer = VersionHelper.GetMajorProductVersion();

            GridViewPersistenceHelper persist = new();

            var columnWidth = Convert.ToInt32(treeColumn.Width.Value);

            // A width of zero is not stored, so the last useful width is kept.
            if (columnWidth > 0)
            {
                DialogState.SetTreeColumnWidth(columnWidth);
            }

            if (this.entryGrid is not null)
            {
                // Sorting is applied to the data in DataRoot, so grid sort descriptors are cleared
                // before the layout is saved and are not restored later.
                this.entryGrid.SortDescriptors.Clear();
                // The key ends with the major version, so a layout saved by another major version
                // is never restored.
                persist.PersistObjectState(this.entryGrid, StringTable.Get(-1439022582) + fileVer);
            }

            if (this.permissionGrid is not null)
            {
                this.permissionGrid.SortDescriptors.Clear();
                persist.PersistObjectState(this.permissionGrid, StringTable.Get(-1439022467) + fileVer);
            }

            if(this.groupedGrid is not null)
            {
                this.groupedGrid.SortDescriptors.Clear();
                persist.PersistObjectState(this.groupedGrid, StringTable.Get(-1439022511) + fileVer);
            }
        }
        catch (Exception exc) when (exc is not OutOfMemoryException)
        {
        }
    }

    private void MainWindow2_OnClosed(object? _, EventArgs a)
    {
        // Removes every messenger registration made in the constructor, so no handler runs after
        // the window has closed.
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    private void MainWindow2_OnLoaded(object? e, RoutedEventArgs a)
    {
        // Groups the grouped grid by its first two columns, both ascending, in that order; the
        // grid must have at least two columns.
        var firstDataColumn = this.groupedGrid.Columns[0];

        ColumnGroupDescriptor descriptor1 = new()
        {
            Column = firstDataColumn,
            SortDirection = ListSortDirection.Ascending
        };

        this.groupedGrid.GroupDescriptors.Add(descriptor1);

        var secondDataColumn = this.groupedGrid.Columns[1];
        ColumnGroupDescriptor descriptor2 = new()
        {
            Column = secondDataColumn,
            SortDirection = ListSortDirection.Ascending
        };

        this.groupedGrid.GroupDescriptors.Add(descriptor2);

        // Restores saved layouts under the same keys used when closing; any error keeps the layout
        // defined in XAML.
        LanguageUtils.IgnoreErrors(() =>
        {
            GridViewPersistenceHelper persist = new();
            var fileVer = VersionHelper.GetMajorProductVersion();
            persist.RestoreObjectState(this.entryGrid, StringTable.Get(-1439022582) + fileVer);
            persist.RestoreObjectState(this.permissionGrid, StringTable.Get(-1439022467) + fileVer);
            persist.RestoreObjectState(this.groupedGrid, StringTable.Get(-1439022511) + fileVer);
        });

        // A stored width of -1 or less leaves the width set in XAML.
        if (DialogState.GetTreeColumnWidth() > -1)
        {
            treeColumn.Width = new GridLength(DialogState.GetTreeColumnWidth(), GridUnitType.Pixel);
        }
    }

    private void LoadDbSelectACL_OnPreviewMouseLeftButtonUp(object s, MouseButtonEventArgs _)
    {
        // Closes the project drop-down before loading, so it does not stay open over the window.
        projectSplitButton.IsOpen = false;
        var selectedDb = this.projectListBox.SelectedValue as string;

        if (!string.IsNullOrEmpty(selectedDb))
        {
            // Loads the project named by the list box's selected value, and does nothing when
            // nothing is selected.
            GetViewModel().LoadProjectCommand.Execute(selectedDb);
        }
    }

    private void ChangeProjectDir_OnClick(object s, RadRoutedEventArgs e)
    {
        if (s is RadMenuItem menuItem)
        {
            // Closes the drop-down that contains the clicked menu item, then marks the event
            // handled so it does not bubble further.
            var projListDrop = Telerik.Windows.Controls.ParentOfTypeExtensions.ParentOfType<RadDropDownButton>(menuItem);
            if(projListDrop is not null && projListDrop.IsOpen)
            {
                projListDrop.IsOpen = false;
            }
        }

        e.Handled = true;
    }

    private void SearchMenu_OnClick(object s, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (s is RadListBox listBox)
        {
            // On a selection change in the search list, the drop-down that contains it is closed.
            var searchMenu = Telerik.Windows.Controls.ParentOfTypeExtensions.ParentOfType<RadDropDownButton>(listBox);
            if (searchMenu is not null && searchMenu.IsOpen)
            {
                searchMenu.IsOpen = false;
            }
        }

        e.Handled = true;
    }

    private void dirgridview_OnMouseLeftButtonDown(object? e, MouseButtonEventArgs arg)
    {
        if (arg.OriginalSource is not FrameworkElement row)
        {
            return;
        }

        // Clicks inside a column header are left to the grid.
        var headerCell = Telerik.Windows.Controls.ParentOfTypeExtensions.ParentOfType<GridViewHeaderCell>(row);

        if (headerCell is not null)
        {
            return;
        }

        var gridRow = Telerik.Windows.Controls.ParentOfTypeExtensions.ParentOfType<GridViewRow>(row);

        if (gridRow is not null)
        {
            if (gridRow.DataContext is FilePermissionNode item)
            {
                // Only rows whose permissions differ are toggled open or closed with a single left
                // click.
                if (item.HasDiffPermissions)
                {
                    gridRow.IsExpanded = !gridRow.IsExpanded;
                }
            }
        }
    }
}
