/*
 * Hosts the main report window and connects its view model, dialogs and grids to the rest of the
 * program through messages. The constructor registers Messenger handlers that react to navigation
 * requests, exceptions and named notifications from the view model, such as starting or finishing
 * a scan. Context menu handlers on the grids and the permission tree turn each clicked item's
 * command tag into an action. Most actions go to the folder-level handler when the item-level
 * handler doesn't match the tag. Grid layouts are saved while the window closes and restored when
 * it loads, under keys that include the major product version. A one-shot timer shows license
 * notices shortly after start-up when the process is interactive.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using PermissionsReporter.Utility;
using TaskDialogInterop;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.TreeListView;
using Telerik.Windows.Data;

namespace Views
{
	[Guid("CBE5E2B5-6C37-4410-AEA5-99CA4C330DAA")]
	public sealed partial class MainWindow2 : Window
	{
		/// <summary>
		/// The tree item under the pointer when the tree context menu last opened;
		/// TreeMenuItemClick acts on it, and it is null when the menu opened over no tree item.
		/// </summary>
		private RadTreeViewItem clickedTreeItem;

		/// <summary>
		/// InitializeComponent must run first, because the message handlers registered afterwards
		/// use the named controls it creates.
		/// </summary>
		public MainWindow2()
		{
			this.InitializeComponent();
			this.InitializeTaskbar();
			this.RegisterNavigationMessages();
			MainWindow2.RegisterDialogService();
			this.RegisterExceptionMessages();
			this.RegisterNotificationMessages();
			// The license notices are only wanted when a user can see them, so non-interactive
			// runs skip the timer altogether.
			bool userInteractive = Environment.UserInteractive;
			if (userInteractive)
			{
				this.StartLicenseCheckTimer();
			}
		}

		/// <summary>
		/// Creating the taskbar info is wrapped in IgnoreErrors so the window still opens if it
		/// fails, which is why the scan notifications check TaskbarItemInfo for null.
		/// </summary>
		private void InitializeTaskbar()
		{
			global::PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors<TaskbarItemInfo>((() => base.TaskbarItemInfo = new TaskbarItemInfo()), null);
		}

		private static void RegisterDialogService()
		{
			global::GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IDialogService>(() => new DialogService());
		}

		/// <summary>
		/// Dispatches string notifications sent by the view model; unknown notification names are
		/// ignored.
		/// </summary>
		private void RegisterNotificationMessages()
		{
			Messenger.Default.Register<NotificationMessage>(this, delegate(NotificationMessage message)
			{
				string notification;
				// Cases 74 to 85 set or clear the two grids' items; the values passed come from
				// ReportDataStore.eaj().
				switch ((notification = message.Notification))
				{
				case "CloseView":
					this.CloseView();
					return;
				case "ReScan":
					this.ResetTree();
					return;
				case "ClearOnBoardingInfo":
					this.sharesGrid.ResetItemsSource(ReportDataStore.eaj().eai());
					return;
				case "ClearOffBoardingInfo":
					this.sharesGrid.ClearItemSource();
					return;
				case "ClearOnFileSystemOffBoardingInfo":
					this.groupsGrid.ResetItemsSource(ReportDataStore.eaj().ebc());
					return;
				case "ClearOnFileSystemBoardingInfo":
					this.groupsGrid.ClearItemSource();
					return;
				case "ScanStarted":
					if (base.TaskbarItemInfo != null)
					{
						base.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
					}
					// Collapsing at scan start removes expanded nodes from the tree while the scan
					// refreshes the data.
					this.permissionTree.CollapseAll();
					return;
				case "ScanCompleted":
					if (base.TaskbarItemInfo != null)
					{
						base.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
					}
					return;
				case "ApplyPermissionsCompleted":
					this.ShowApplyCompletedNotice();
					return;
				default:
					return;
				}
			}, false);
		}

		private MainViewModel GetViewModel()
		{
			return (MainViewModel)base.DataContext;
		}

		/// <summary>
		/// After a rescan, collapses the tree, clears any selection and selects and expands the
		/// first root, which the code expects to be a FolderNode. An empty tree is only collapsed.
		/// </summary>
		private void ResetTree()
		{
			this.permissionTree.CollapseAll();
			if (this.permissionTree.Items.Count > 0)
			{
				this.permissionTree.SelectedItems.Clear();
				this.permissionTree.SelectedItem = this.permissionTree.Items[0];
				((FolderNode)this.permissionTree.SelectedItem).Expanded = true;
			}
		}

		/// <summary>
		/// Shows the notice only while PromptSettings.edn() returns true.
		/// </summary>
		private void ShowApplyCompletedNotice()
		{
			bool flag = true;
			if (!PromptSettings.edn())
			{
				return;
			}
			bool? verificationChecked = TaskDialog.Show(new TaskDialogOptions
			{
				Owner = this,
				CommonButtons = TaskDialogCommonButtons.Close,
				Title = StringLookup.ux(1138981140),
				MainInstruction = StringLookup.ux(1138981160),
				Content = StringLookup.ux(1138981336),
				MainIcon = VistaTaskDialogIcon.Information,
				FooterIcon = VistaTaskDialogIcon.Information,
				FooterText = StringLookup.ux(1138980875),
				VerificationText = StringLookup.ux(1138982906),
				Callback = MainWindow2.HandleHelpLinkNotification
			}).VerificationChecked;
			// Both tests together mean the verification box was actually checked; in that case
			// PromptSettings.edo(false) is called after the dialog closes.
			if (verificationChecked.GetValueOrDefault() == flag && verificationChecked.HasValue)
			{
				PromptSettings.edo(false);
			}
		}

		/// <summary>
		/// Task dialog callback: the recognised hyperlink opens help via HelpLauncher.atj and
		/// returns true, any other hyperlink raises ArgumentOutOfRangeException, and other
		/// notifications return false.
		/// </summary>
		private static bool HandleHelpLinkNotification(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
		{
			if (args.Notification == VistaTaskDialogNotification.HyperlinkClicked)
			{
				if (args.Hyperlink == StringLookup.ux(1138972777))
				{
					HelpLauncher.atj(StringLookup.ux(1138981123));
					return true;
				}
				throw new ArgumentOutOfRangeException();
			}
			return false;
		}

		/// <summary>
		/// Exceptions sent through the Messenger are shown to the user with their full message when
		/// interactive, and only logged otherwise.
		/// </summary>
		private void RegisterExceptionMessages()
		{
			Messenger.Default.Register<Exception>(this, delegate(Exception obj)
			{
				if (Environment.UserInteractive)
				{
					Notifier.baz(obj.GetFullMessage(), false);
					return;
				}
				Logger.Instance.AddError(obj, string.Empty);
			}, false);
		}

		private void RegisterNavigationMessages()
		{
			Messenger.Default.Register<FolderNode>(this, delegate(FolderNode a)
			{
				// Brings the node's path into view before selecting it, so the selected container
				// exists and is visible.
				this.permissionTree.BringPathIntoView(a.dyt());
				this.permissionTree.SelectedItem = a;
			}, false);
			Messenger.Default.Register<PermissionNode>(this, delegate(PermissionNode a)
			{
				// For a permission, the parent folder's path is shown and the parent expanded
				// first, so the permission's row exists before it is selected.
				this.permissionTree.BringPathIntoView(a.Parent.dyt());
				a.Parent.Expanded = true;
				this.permissionTree.SelectedItem = a;
			}, false);
		}

		private void CloseView()
		{
			LanguageUtils.IgnoreErrors(new Action(base.Close));
		}

		/// <summary>
		/// Acts only when the grid's selected item is a PermissionNode; SharesMenuOpened has
		/// already made the right-clicked row the selected one.
		/// </summary>
		private void SharesMenuItemClick(object sender, RadRoutedEventArgs e)
		{
			PermissionNode permissionNode = this.sharesGrid.SelectedItem as PermissionNode;
			bool flag = permissionNode != null;
			if (flag)
			{
				RadMenuItem radMenuItem = e.OriginalSource as RadMenuItem;
				bool flag2 = radMenuItem != null;
				if (flag2)
				{
					this.HandlePermissionCommand(permissionNode, (string)radMenuItem.CommandParameter);
				}
			}
		}

		private void GroupsMenuItemClick(object sender, RadRoutedEventArgs e)
		{
			ObjectEntry entry = this.groupsGrid.SelectedItem as ObjectEntry;
			bool flag = entry != null;
			if (flag)
			{
				RadMenuItem radMenuItem = e.OriginalSource as RadMenuItem;
				bool flag2 = radMenuItem != null;
				if (flag2)
				{
					MainWindow2.HandlePathItemCommand(entry, (string)radMenuItem.CommandParameter);
				}
			}
		}

		/// <summary>
		/// Keeps the menu open only for a grid row holding an ObjectEntry, and selects that row so
		/// GroupsMenuItemClick reads the right item. Header cells, empty space and other row items
		/// close the menu.
		/// </summary>
		private void GroupsMenuOpened(object sender, RoutedEventArgs e)
		{
			RadContextMenu radContextMenu = sender as RadContextMenu;
			bool flag = radContextMenu != null;
			if (flag)
			{
				GridViewHeaderCell clickedElement = radContextMenu.GetClickedElement<GridViewHeaderCell>();
				bool flag2 = clickedElement != null;
				if (flag2)
				{
					radContextMenu.IsOpen = false;
				}
				else
				{
					GridViewRow clickedElement2 = radContextMenu.GetClickedElement<GridViewRow>();
					bool flag3 = clickedElement2 != null;
					if (flag3)
					{
						ObjectEntry entry = clickedElement2.Item as ObjectEntry;
						bool flag4 = entry == null;
						if (flag4)
						{
							radContextMenu.IsOpen = false;
						}
						else
						{
							RadGridView visualParent = clickedElement2.GetVisualParent<RadGridView>();
							bool flag5 = visualParent != null;
							if (flag5)
							{
								visualParent.SelectedItem = clickedElement2.Item;
							}
						}
					}
					else
					{
						radContextMenu.IsOpen = false;
					}
				}
			}
		}

		/// <summary>
		/// Unlike GroupsMenuOpened, a click outside any row leaves the menu open;
		/// SharesMenuItemClick then does nothing unless a PermissionNode is selected.
		/// </summary>
		private void SharesMenuOpened(object sender, RoutedEventArgs e)
		{
			RadContextMenu radContextMenu = sender as RadContextMenu;
			bool flag = radContextMenu != null;
			if (flag)
			{
				GridViewHeaderCell clickedElement = radContextMenu.GetClickedElement<GridViewHeaderCell>();
				bool flag2 = clickedElement != null;
				if (flag2)
				{
					radContextMenu.IsOpen = false;
				}
				else
				{
					GridViewRow clickedElement2 = radContextMenu.GetClickedElement<GridViewRow>();
					bool flag3 = clickedElement2 != null;
					if (flag3)
					{
						RadGridView visualParent = clickedElement2.GetVisualParent<RadGridView>();
						bool flag4 = visualParent != null;
						if (flag4)
						{
							visualParent.SelectedItem = clickedElement2.Item;
						}
					}
				}
			}
		}

		/// <summary>
		/// Tags are compared in order against the lookup strings. A tag that matches none sets
		/// handled to false and is retried on item.fun as a folder command when it is not null. A
		/// matched tag that throws is reported through Notifier.baz and is not retried, because
		/// handled stays true.
		/// </summary>
		private static void HandlePathItemCommand(PathItem item, string tag)
		{
			bool handled = true;
			try
			{
				if (tag == StringLookup.ux(1138980926))
				{
					PathHelper.OpenPath(item.FullPath);
				}
				else if (tag == StringLookup.ux(1138981065))
				{
					Clipboard.SetText(item.FullPath);
				}
				else if (tag == StringLookup.ux(1138981080))
				{
					Clipboard.SetText(item.Name);
				}
				else if (tag == StringLookup.ux(1138981099))
				{
					WindowsApi.ShowFileProperties(item.FullPath, null);
				}
				else if (tag == StringLookup.ux(1138981116))
				{
					WindowsApi.ShowFileProperties(item.FullPath, StringLookup.ux(1138981723));
				}
				else if (tag == StringLookup.ux(1138981017))
				{
					// The two tags at 323 and 330 work on item.fun and do nothing when it is null.
					if (item.fun != null)
					{
						WindowsApi.ShowFileProperties(item.fun.FullPath, null);
					}
				}
				else if (tag == StringLookup.ux(1138981044))
				{
					if (item.fun != null)
					{
						WindowsApi.ShowFileProperties(item.fun.FullPath, StringLookup.ux(1138981723));
					}
				}
				else
				{
					handled = false;
				}
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				Notifier.baz(ex.Message, false);
			}
			bool flag = !handled && item.fun != null;
			if (flag)
			{
				MainWindow2.HandleFolderCommand(item.fun, tag);
			}
		}

		/// <summary>
		/// Runs a folder command tag, reporting any failure other than OutOfMemoryException through
		/// Notifier.baz; unmatched tags that are not depth requests do nothing.
		/// </summary>
		private static void HandleFolderCommand(FolderNode folder, string tag)
		{
			try
			{
				if (tag == StringLookup.ux(1138981738))
				{
					PathHelper.OpenPath(folder.FullPath);
				}
				else if (tag == StringLookup.ux(1138981065))
				{
					Clipboard.SetText(folder.FullPath);
				}
				else if (tag == StringLookup.ux(1138981080))
				{
					// Copies the last non-empty segment of the folder name, so a name with
					// segments Data and Reports and a trailing separator gives Reports; a name
					// made only of separators gives an empty string.
					Clipboard.SetText(folder.Name.Split(new char[] { PathConstants.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault<string>() ?? string.Empty);
				}
				else if (tag == StringLookup.ux(1138981755))
				{
					Clipboard.SetText(folder.fnm(true));
				}
				else if (tag == StringLookup.ux(1138981099))
				{
					WindowsApi.ShowFileProperties(folder.FullPath, null);
				}
				else if (tag == StringLookup.ux(1138981116))
				{
					WindowsApi.ShowFileProperties(folder.FullPath, StringLookup.ux(1138981723));
				}
				else if (tag == StringLookup.ux(1138981652))
				{
					PathHelper.CmdPromptHere(folder.FullPath);
				}
				else
				{
					// Depth requests look like "IncreaseDepth:3" (prefix matched
					// case-insensitively). That splits into two parts and calls
					// folder.fng(folder.Depth + 3). Tags with a missing or extra part, or a value
					// of zero or less, are ignored. A non-numeric value throws in Convert.ToInt32
					// and is reported by the catch below.
					bool flag = tag != null && tag.StartsWith("IncreaseDepth:", StringComparison.OrdinalIgnoreCase);
					if (flag)
					{
						string[] array = tag.Split(new string[]
						{
							":"
						}, StringSplitOptions.RemoveEmptyEntries);
						bool flag2 = array.Length == 2;
						if (flag2)
						{
							int num3 = Convert.ToInt32(array[1]);
							bool flag3 = num3 > 0;
							if (flag3)
							{
								folder.fng(folder.Depth + num3);
							}
						}
					}
				}
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				Notifier.baz(ex.Message, false);
			}
		}

		/// <summary>
		/// Handles the permission-specific tags on the principal from permissionNode.fkj(). Any
		/// other tag is passed to HandleFolderCommand for the permission's parent folder.
		/// </summary>
		private void HandlePermissionCommand(PermissionNode permissionNode, string tag)
		{
			bool handled = true;
			try
			{
				string text = tag;
				if (text == StringLookup.ux(1138981685))
				{
					Clipboard.SetText(permissionNode.fkj().SidString);
				}
				else if (text == StringLookup.ux(1138981831))
				{
					Clipboard.SetText(permissionNode.fkj().AccountName);
				}
				else if (text == StringLookup.ux(1138981849))
				{
					Clipboard.SetText(permissionNode.fkj().DisplayName);
				}
				else if (text == StringLookup.ux(1138981875))
				{
					Clipboard.SetText(permissionNode.BuildDescription(true));
				}
				else if (text == StringLookup.ux(1138981775))
				{
					// Adds a rule matching this principal's SID to the first child group of the
					// scan filter, which must exist, then enables filtering, marks the project
					// dirty and rescans so the results reflect the filter.
					FilterRule newFilterRule = new FilterRule(FilterDataType.SecurityPrincipalSid, PermissionsReporter.Model.FilterOperator.In, new FilterValue(permissionNode.fkj().SidString), FilterCriteria.Equal);
					Project.Instance.ScanFilterRuleGroup.ChildGroups[0].AddRule(newFilterRule);
					Project.Instance.ProjectFilterEnabled = true;
					Project.Instance.IsDirty = true;
					this.GetViewModel().RunScanWithOptions();
				}
				else
				{
					handled = false;
				}
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				Notifier.baz(ex.Message, false);
			}
			bool flag2 = !handled;
			if (flag2)
			{
				MainWindow2.HandleFolderCommand(permissionNode.Parent, tag);
			}
		}

		/// <summary>
		/// Records which tree item was right-clicked, because the later menu item click event no
		/// longer carries it.
		/// </summary>
		private void TreeMenuOpened(object sender, RoutedEventArgs e)
		{
			RadContextMenu radContextMenu = sender as RadContextMenu;
			bool flag = radContextMenu != null;
			if (flag)
			{
				this.clickedTreeItem = radContextMenu.GetClickedElement<RadTreeViewItem>();
			}
		}

		/// <summary>
		/// Expand-all and collapse-all act on the clicked tree item itself; other tags go to the
		/// folder or permission handler, depending on the item's type.
		/// </summary>
		private void TreeMenuItemClick(object sender, RadRoutedEventArgs e)
		{
			RadMenuItem radMenuItem = e.OriginalSource as RadMenuItem;
			if (radMenuItem == null)
			{
				return;
			}
			if (this.clickedTreeItem == null)
			{
				return;
			}
			object item = this.clickedTreeItem.Item;
			FolderNode folderNode = item as FolderNode;
			if (folderNode != null)
			{
				string text = radMenuItem.CommandParameter as string;
				if (text == StringLookup.ux(1138981788))
				{
					this.clickedTreeItem.ExpandAll();
				}
				else if (text == StringLookup.ux(1138981804))
				{
					this.clickedTreeItem.CollapseAll();
				}
				else
				{
					MainWindow2.HandleFolderCommand(folderNode, text);
				}
				return;
			}
			PermissionNode permissionNode = item as PermissionNode;
			if (permissionNode != null)
			{
				this.HandlePermissionCommand(permissionNode, (string)radMenuItem.CommandParameter);
			}
		}

		/// <summary>
		/// Cancels closing when ConfirmClose reports a cancel. Otherwise it saves the three grid
		/// layouts and calls PathHistoryStore.arz().asd(), ignoring any failure so the window still
		/// closes.
		/// </summary>
		private void MainWindowClosing(object sender, CancelEventArgs e)
		{
			bool flag = this.ConfirmClose();
			if (flag)
			{
				e.Cancel = true;
			}
			else
			{
				try
				{
					int majorProductVersion = VersionHelper.GetMajorProductVersion();
					GridViewPersistenceHelper gridViewPersistenceHelper = new GridViewPersistenceHelper();
					bool flag2 = this.sharesGrid != null;
					if (flag2)
					{
						// Sort descriptors are cleared before persisting, so saved layouts never
						// include sorting.
						this.sharesGrid.SortDescriptors.Clear();
						gridViewPersistenceHelper.PersistObjectState(this.sharesGrid, "ProjectFolderView" + majorProductVersion.ToString());
					}
					bool flag3 = this.groupsGrid != null;
					if (flag3)
					{
						this.groupsGrid.SortDescriptors.Clear();
						gridViewPersistenceHelper.PersistObjectState(this.groupsGrid, "ProjectShareView" + majorProductVersion.ToString());
					}
					bool flag4 = this.groupedGrid != null;
					if (flag4)
					{
						this.groupedGrid.SortDescriptors.Clear();
						gridViewPersistenceHelper.PersistObjectState(this.groupedGrid, "ProjectFileSystemView" + majorProductVersion.ToString());
					}
					PathHistoryStore.arz().asd();
				}
				catch (Exception ex) when (!(ex is OutOfMemoryException))
				{
				}
			}
		}

		private void MainWindowClosed(object sender, EventArgs e)
		{
			// Ends the whole process once the main window has closed, whatever other windows or
			// threads are still running.
			Environment.Exit(0);
		}

		/// <summary>
		/// Returns true only when the user cancels. The unsaved-changes prompt appears only when
		/// the session is interactive, both CommandLineHelper checks are false and the project is
		/// dirty. Yes saves and then allows the action, and No allows it without saving.
		/// </summary>
		private bool ConfirmClose()
		{
			bool userInteractive = Environment.UserInteractive;
			bool flag = userInteractive;
			if (flag)
			{
				bool flag2 = !CommandLineHelper.ajt().ajr() && !CommandLineHelper.ajt().ajw() && Project.Instance.IsDirty;
				if (flag2)
				{
					MessageBoxResult messageBoxResult = MessageBox.Show(StringLookup.ux(1138981384), GlobalStrings.ApplicationName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
					switch (messageBoxResult)
					{
					case MessageBoxResult.Cancel:
						return true;
					case MessageBoxResult.Yes:
						this.GetViewModel().SaveProject(false);
						break;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Groups the third grid by its first two columns in ascending order before restoring saved
		/// layouts. Restore errors are ignored, so a missing or unreadable layout leaves the
		/// defaults.
		/// </summary>
		private void MainWindowLoaded(object sender, RoutedEventArgs e)
		{
			GroupDescriptorCollection groupDescriptors = this.groupedGrid.GroupDescriptors;
			ColumnGroupDescriptor item = new ColumnGroupDescriptor
			{
				Column = this.groupedGrid.Columns[0],
				SortDirection = new ListSortDirection?(ListSortDirection.Ascending)
			};
			groupDescriptors.Add(item);
			GroupDescriptorCollection groupDescriptors2 = this.groupedGrid.GroupDescriptors;
			ColumnGroupDescriptor item2 = new ColumnGroupDescriptor
			{
				Column = this.groupedGrid.Columns[1],
				SortDirection = new ListSortDirection?(ListSortDirection.Ascending)
			};
			groupDescriptors2.Add(item2);
			LanguageUtils.IgnoreErrors(delegate
			{
				GridViewPersistenceHelper gridViewPersistenceHelper = new GridViewPersistenceHelper();
				int majorProductVersion = VersionHelper.GetMajorProductVersion();
				// The keys must match those used in MainWindowClosing; with major version 5, the
				// first grid is restored from "ProjectFolderView5", so layouts saved under another
				// major version are not restored.
				gridViewPersistenceHelper.RestoreObjectState(this.sharesGrid, "ProjectFolderView" + majorProductVersion.ToString());
				gridViewPersistenceHelper.RestoreObjectState(this.groupsGrid, "ProjectShareView" + majorProductVersion.ToString());
				gridViewPersistenceHelper.RestoreObjectState(this.groupedGrid, "ProjectFileSystemView" + majorProductVersion.ToString());
			});
		}

		/// <summary>
		/// One-shot timer: it fires once, one second after start, because AutoReset is false.
		/// </summary>
		private void StartLicenseCheckTimer()
		{
			Timer timer = new Timer
			{
				Interval = 1000.0,
				AutoReset = false
			};
			timer.Elapsed += this.LicenseTimerElapsed;
			timer.Start();
		}

		private void SplitMenuHyperlinkClick(object sender, RoutedEventArgs e)
		{
			this.splitMenuButton.IsOpen = false;
			this.splitMenuButton.Focus();
		}

		/// <summary>
		/// Goes through ConfirmClose first, so a dirty project can be saved, or the scan cancelled,
		/// before a new scan starts.
		/// </summary>
		private void ScanButtonClick(object sender, RoutedEventArgs e)
		{
			if (!this.ConfirmClose())
			{
				this.GetViewModel().RunScanFromDefaults();
			}
		}

		/// <summary>
		/// Activating an expandable row toggles it, so a collapsed row opens and an open one
		/// closes.
		/// </summary>
		private void TreeListRowActivated(object sender, RowEventArgs e)
		{
			TreeListViewRow treeListViewRow = e.Row as TreeListViewRow;
			bool flag = treeListViewRow != null && treeListViewRow.IsExpandable;
			if (flag)
			{
				treeListViewRow.IsExpanded = !treeListViewRow.IsExpanded;
			}
		}

		private void DropDownListSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			RadListBox radListBox = sender as RadListBox;
			bool flag = radListBox != null;
			if (flag)
			{
				RadDropDownButton radDropDownButton = radListBox.ParentOfType<RadDropDownButton>();
				bool flag2 = radDropDownButton != null;
				if (flag2)
				{
					bool isOpen = radDropDownButton.IsOpen;
					if (isOpen)
					{
						radDropDownButton.IsOpen = false;
					}
				}
			}
			// Marks the selection change handled so it does not bubble on to parent controls.
			e.Handled = true;
		}

		private void DropDownCloseButtonClick(object sender, RoutedEventArgs e)
		{
			RadDropDownButton radDropDownButton = (e.Source as RadButton).ParentOfType<RadDropDownButton>();
			bool flag = radDropDownButton != null;
			if (flag)
			{
				radDropDownButton.IsOpen = false;
			}
			e.Handled = true;
		}

		private void HelpMenuGroupItemClick(object sender, RadRoutedEventArgs e)
		{
			RadMenuGroupItem radMenuGroupItem = sender as RadMenuGroupItem;
			bool flag = radMenuGroupItem != null;
			if (flag)
			{
				RadDropDownButton radDropDownButton = radMenuGroupItem.ParentOfType<RadDropDownButton>();
				bool flag2 = radDropDownButton != null;
				if (flag2)
				{
					bool isOpen = radDropDownButton.IsOpen;
					if (isOpen)
					{
						radDropDownButton.IsOpen = false;
					}
				}
			}
			e.Handled = true;
		}

		private void GroupsGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement element = e.OriginalSource as FrameworkElement;
			GridViewRow row = (element != null) ? element.ParentOfType<GridViewRow>() : null;
			if (row != null)
			{
				ObjectEntry entry = row.DataContext as ObjectEntry;
				// Only entries whose dje_zSDRWSDTCAVC3CP2_ejd flag is true toggle their row's
				// expansion on double-click.
				if (entry != null && entry.dje_zSDRWSDTCAVC3CP2_ejd)
				{
					row.IsExpanded = !row.IsExpanded;
				}
			}
		}

		/// <summary>
		/// Elapsed runs on a thread-pool thread, so the check is marshalled to the UI thread at
		/// Background priority; nothing runs if there is no dispatcher.
		/// </summary>
		private void LicenseTimerElapsed(object sender, ElapsedEventArgs e)
		{
			Application.Current.Dispatcher?.Invoke(DispatcherPriority.Background, new Action(this.CheckLicense));
		}

		/// <summary>
		/// Shows at most one license notice. A trial with days left for the current major version
		/// gets MessageBoxHelper.ahz. A paid license for an older major version (for example
		/// licensed 4 while running 5) gets a warning dialog, while ShowMajorVersionLicenseConfict
		/// is true. License errors are swallowed.
		/// </summary>
		private void CheckLicense()
		{
			bool flag = true;
			try
			{
				int majorProductVersion = VersionHelper.GetMajorProductVersion();
				LicenseInfo licenseInfo = new LicenseInfo(GlobalSettings.Instance.License, false, false);
				if (licenseInfo.IsTrialLicense && licenseInfo.TrialDaysLeft > 0 && licenseInfo.MajorVersionLicensed == majorProductVersion)
				{
					MessageBoxHelper.ahz(this, licenseInfo.LicenseType, licenseInfo.TrialDaysLeft);
				}
				else if (!licenseInfo.IsFreeLicense && !licenseInfo.IsTrialLicense && licenseInfo.MajorVersionLicensed < majorProductVersion && GlobalSettings.Instance.ShowMajorVersionLicenseConfict)
				{
					bool? verificationChecked = TaskDialog.Show(new TaskDialogOptions
					{
						Owner = this,
						CommonButtons = TaskDialogCommonButtons.Close,
						Title = StringLookup.ux(1138980159),
						MainInstruction = StringLookup.ux(1138980305),
						Content = StringLookup.ux(1138980236) + GlobalStrings.ApplicationName + StringLookup.ux(1138979934) + GlobalStrings.ApplicationName + StringLookup.ux(1138979967),
						MainIcon = VistaTaskDialogIcon.Warning,
						FooterIcon = VistaTaskDialogIcon.Information,
						FooterText = StringLookup.ux(1138979894),
						VerificationText = StringLookup.ux(1138980077),
						Callback = this.HandleLicenseDialogNotification
					}).VerificationChecked;
					// Checking the verification box clears ShowMajorVersionLicenseConfict, so the
					// warning is not shown on later starts.
					if (verificationChecked.GetValueOrDefault() == flag && verificationChecked.HasValue)
					{
						GlobalSettings.Instance.ShowMajorVersionLicenseConfict = false;
					}
				}
			}
			catch (PermissionsReporter.Licensing.LicenseException)
			{
			}
		}

		/// <summary>
		/// The recognised hyperlink in the license warning opens the view model's update dialog and
		/// reports the click as handled; all other notifications return false.
		/// </summary>
		private bool HandleLicenseDialogNotification(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args, object callbackData)
		{
			if (args.Notification == VistaTaskDialogNotification.HyperlinkClicked && args.Hyperlink == StringLookup.ux(1138979985))
			{
				this.GetViewModel().ShowUpdateDialog(this, true);
				return true;
			}
			return false;
		}
	}
}
