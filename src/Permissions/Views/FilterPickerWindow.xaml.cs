/*
 * Hosts the filter editor for the shared filter settings and routes saving, import, export and
 * loading of saved filters through FilterSettings.Instance. Saving is sent as a messenger
 * notification tagged with SaveDataTag. Import and loading a saved filter both end in
 * RefreshFilter so the editor shows what changed, and failures appear as error dialogs owned by
 * this window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;
using PermissionsReporter.Model;
using AppResources = PermissionsReporter.Properties.Resources;

namespace Permissions.Views
{
	/// <summary>
	///     Interaction logic for FilterPickerWindow.xaml
	/// </summary>
	[Guid("24928D8D-65CE-4234-8701-8A17F9467640")]
	public sealed partial class FilterPickerWindow : Window
	{
		public FilterPickerWindow(MainViewModel vm)
		{
			InitializeComponent();
			PreviewKeyDown += FilterPickerWindow_OnPreviewKeyDown;
			MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
			DataContext = vm;
			// The editor is bound straight to the root group of the shared singleton rather than
			// to a copy, so its edits need no separate apply step.
			FilterEditor.DataContext = FilterSettings.Instance.GetRootGroup();
		}

		private void OnSaveFilterClick(object sender, RoutedEventArgs e)
		{
			if (!DataRoot.GetInstance().IsPersistPreferencesEnabled())
			{
				Dialogs2.ShowError(AppResources.FilterService_FilePersistenceNotSavable, this);
				return;
			}

			if (ScanManager.GetInstance().IsRunning)
			{
				Dialogs2.ShowError(AppResources.FilterService_FilterRuleNoSavePredefinedRuleRunning, this);
				return;
			}

			// If the root group has no scan filter rule, the save message is sent only when
			// preferences are saved on exit; otherwise an error is shown. If a scan rule is
			// present, the message is sent at once. The receiver of the message does the actual
			// saving.
			if (!FilterRuleGroup.IsScanFilterRulePresent(FilterSettings.Instance.GetRootGroup()))
			{
				if (DataRoot.GetInstance().ShouldSavePreferencesOnExit())
				{
					_ = WeakReferenceMessenger.Default.Send(new NotificationMessage(this, PresetFiltersService.Instance.SaveDataTag));
				}
				else
				{
					Dialogs2.ShowError(AppResources.FilterService_PreferencesPersistOnExit, this);
				}
			}
			else
			{
				_ = WeakReferenceMessenger.Default.Send(new NotificationMessage(this, PresetFiltersService.Instance.SaveDataTag));
			}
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

			// This runs even when the import throws, so the editor is reloaded from whatever the
			// settings hold afterwards.
			RefreshFilter();
		}

		public void RefreshFilter()
		{
			FilterEditor.ReloadData();
		}

		private void UICloseWindow(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close and hiding the window keeps this instance and its state, so it
			// can be shown again.
			e.Cancel = true;
			Visibility = Visibility.Hidden;
			Owner.Activate();
		}

		private void OnSavedFilterChanged(object sender, MouseButtonEventArgs e)
		{
			SplitButton.IsOpen = false;

			if (FilterList.SelectedValue is string item)
			{
				if (!string.IsNullOrEmpty(item))
				{
					if (FilterSettings.Instance.LoadFilter(item, false))
					{
						RefreshFilter();
					}
					else
					{
						// A name that can no longer be loaded is removed from the history list, so
						// it is not offered again.
						FilterHistory.GetInstance().RemoveFilterName(item);
						Dialogs2.ShowError(AppResources.FilterService_NoFilterFound, this);
					}
				}
			}
		}

		private void FilterPickerWindow_OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
		}
	}
}
