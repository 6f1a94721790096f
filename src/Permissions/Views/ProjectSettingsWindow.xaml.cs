/*
 * Edits project settings on a deep copy of Project.Instance, so nothing changes in the live
 * project until OK swaps the copy in. Folders can be dropped onto or removed from the folder list,
 * and password boxes are synced by hand with the view model. Checking a licensed option runs a
 * license check, and a failure unchecks the box again. Closing the window without OK discards the
 * copy, because only OnOKClick assigns Project.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PermissionsReporter.Core.Common;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Settings.Project;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace Permissions.Views
{
	/// <summary>
	///     Interaction logic for ProjectSettingsWindow.xaml
	/// </summary>
	public sealed partial class ProjectSettingsWindow : Window
	{
		private readonly Project _copyProject;
		private readonly int _settingsInitialTab;

		public ProjectSettingsWindow(bool asNew, int settingsInitialTab)
		{
			_settingsInitialTab = settingsInitialTab;

			InitializeComponent();
			// Drop handlers are attached before DataContext is set, which is safe because they
			// read the view model only when a drop happens.
			LoadFolderDrag();

			_copyProject = Project.Instance.DeepCopy();
			if (asNew)
			{
				// For a new project the copy is reset, so the live project stays unchanged until
				// OK.
				_copyProject.ResetProject();
			}

			DataContext = new ProjectSettingsViewModel(_copyProject);
		}

		private void LoadFolderDrag()
		{
			void OnDrop(object sender, DragEventArgs e)
			{
				if (e.Data is DataObject { } dataObject && dataObject.ContainsFileDropList())
				{
					var folders = dataObject.GetFileDropList();
					foreach (var droppedpath in folders)
					{
						if (droppedpath != null)
						{
							// Every non-null dropped path is passed on; the directory check
							// happens in OnFolderDragOver, which decides whether the drop is
							// allowed.
							ViewModel.AddFolder(droppedpath);
						}
					}
				}

				e.Handled = true;
			}

			DragDropManager.AddDropHandler(FolderList, OnDrop);
			DragDropManager.AddDragOverHandler(FolderList, OnFolderDragOver);
		}

		private ProjectSettingsViewModel ViewModel => (ProjectSettingsViewModel)DataContext;

		private void OnOKClick(object sender, RoutedEventArgs e)
		{
			//Detect changes here.
			var isDirty = !Project.Instance.Equals(_copyProject);
			Project.Instance = _copyProject;
			// The OR keeps an earlier unsaved change flagged even if the copy now equals the old
			// instance. For example, if IsDirty was already true and nothing was edited, the flag
			// stays true.
			Project.Instance.IsDirty |= isDirty;
			Project.Instance.Notify();
			DialogResult = true;
		}

		private void DeleteSelectedFolders()
		{
			// Each pass removes the current SelectedItem from the folders, and the loop ends once
			// the selection is empty.
			while (FolderList.SelectedItems.Count > 0)
			{
				if (FolderList.SelectedItem is ProjectFolder { } folder)
				{
					_copyProject.Folders.Remove(folder);
				}
			}
		}

		private void RemoveCheckedFolders()
		{
			var checkedList = new List<ProjectFolder>();
			foreach (var item in FolderList.Items)
			{
				if (item is ProjectFolder { } projectFolder)
				{
					if (projectFolder.IsChecked)
					{
						checkedList.Add(projectFolder);
					}
				}
			}

			// Checked folders are collected first and removed afterwards, so the folder collection
			// is not changed while FolderList.Items is being enumerated.
			foreach (var projectFolder in checkedList)
			{
				_copyProject.Folders.Remove(projectFolder);
			}
		}

		private void OnRemoveClick(object sender, RoutedEventArgs e)
		{
			DeleteSelectedFolders();
		}

		private void OnRemoveCheckedFolders(object sender, RoutedEventArgs e)
		{
			RemoveCheckedFolders();
		}

		private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			// The constructor calls InitializeComponent before it sets DataContext, so this event
			// can fire while no view model exists yet.
			if (DataContext != null)
			{
				ViewModel.ImpersonationPassword = ((RadPasswordBox)sender).Password;
			}
		}

		private void DesignCheckedChanged(ToggleButton toggleBt, LicenseException ex)
		{
			toggleBt.IsChecked = false;
			// The key is captured before the alert so that the check below can detect a license
			// changed during it.
			var lic = GlobalSettings.Instance.License.LicenseKey;

			if (Application.Current.MainWindow != null && toggleBt.IsVisible)
			{
				LicenseChecks.Alert(Application.Current.MainWindow, ex.Message);
			}

			// The view model is rebound only if the license key differs after the alert.
			if (lic != GlobalSettings.Instance.License.LicenseKey)
			{
				ViewModel.Rebind();
			}
		}

		private static void OnFolderDragOver(object? sender, DragEventArgs e)
		{
			var isValidAction = false;
			if (e.Data is DataObject { } dataObj && dataObj.ContainsFileDropList())
			{
				var folderList = dataObj.GetFileDropList();
				foreach (var folder in folderList)
				{
					if (folder != null)
					{
						// The flag is overwritten for each path, so the result reflects every path
						// checked. For example, a folder followed by a file gives false and no
						// drop. An empty list also gives false.
						isValidAction = (File.GetAttributes(folder) & FileAttributes.Directory) == FileAttributes.Directory;
						//If one is bad, bail
						if (!isValidAction)
						{
							break;
						}
					}
				}
			}

			e.Effects = isValidAction ? DragDropEffects.Copy : DragDropEffects.None;
			e.Handled = true;
		}

		private void OnExportFiltersClick(object sender, RoutedEventArgs e)
		{
			try
			{
				FilterSettings.Instance.ExportFilters();
			}
			catch (Exception ex)
			{
				Dialogs2.ShowError(ex.Message, this);
			}
		}

		private void OnImportFiltersClick(object sender, RoutedEventArgs e)
		{
			try
			{
				FilterSettings.Instance.ImportFilters();
			}
			catch (Exception ex)
			{
				Dialogs2.ShowError(ex.Message, this);
			}

			FilterEditor.ReloadData();
		}

		private void UIElement_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Password boxes are filled here by hand from the view model, which raises their
			// PasswordChanged handlers and writes the same values back.
			NetworkPathPasswordBox.Password = ViewModel.NetworkPathPwd;
			ImpersonationPasswordBox.Password = ViewModel.ImpersonationPassword;

			if (_settingsInitialTab <= MainTabControl.Items.Count)
			{
				MainTabControl.SelectedIndex = _settingsInitialTab;
			}
		}

		private void SAIncludeLockDetailsCheckBox_OnChecked(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox { IsChecked: true } checkBox)
			{
				try
				{
					// The check runs only when the box becomes checked. A LicenseException turns
					// the box off again through DesignCheckedChanged.
					LicenseChecks.ValidateLicense(nameof(Fields.IncludeLockDetails), GlobalSettings.Instance.License);
				}
				catch (LicenseException licEx)
				{
					DesignCheckedChanged(checkBox, licEx);
				}
			}
		}

		private void DropBoxEnableCheckedChanged(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox { IsChecked: true } checkBox)
			{
				try
				{
					LicenseChecks.ValidateLicense(nameof(DropBoxSettings.IsEnabled), GlobalSettings.Instance.License);
				}
				catch (LicenseException licEx)
				{
					DesignCheckedChanged(checkBox, licEx);
				}
			}
		}

		private void HtmlEnableCheckedChanged(object sender, RoutedEventArgs e)
		{
			if (sender is CheckBox { IsChecked: true } checkBox)
			{
				try
				{
					LicenseChecks.ValidateLicense(nameof(HtmlSettings.IsEnabled), GlobalSettings.Instance.License);
				}
				catch (LicenseException licEx)
				{
					DesignCheckedChanged(checkBox, licEx);
				}
			}
		}

		private void UIElement_OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			if (DataContext != null)
			{
				ViewModel.NetworkPathPwd = ((RadPasswordBox)sender).Password;
			}
		}
	}
}
