/*
 * Editor window for filter rules. Its panel is bound to the rule group shared through
 * ViewModelLocator. Apply checks the scan state, then reports back with a DialogCloseMessage
 * carrying one of two keys. Open, save and recent-filter loading all go through the locator, and
 * each successful load refreshes the panel. Closing only hides the window so the same instance can
 * be shown again, and settings changes reapply the theme.
 */
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for WindowFilter.xaml
    /// </summary>
    [Guid("24928D8D-65CE-4234-8701-8A17F9467640")]
    public sealed partial class FilterEditorWindow : ViewBase
    {
        public FilterEditorWindow(FilterEditorViewModel viewModel)
        {
            InitializeComponent();
            SetupWindowActions();
            DataContext = viewModel;
            // The panel edits the shared rule group, not the window's own view model.
            FilterPanel.DataContext = ViewModelLocator.GetInstance().GetFilterRuleGroup();
            AppEventHub.SettingsEvents.SettingsChanged += OnSettingsChanged;
        }

        FilterEditorViewModel FilterEditorViewModel
        {
            get
            {
                return ((FilterEditorViewModel)DataContext);
            }
        }

        /// <summary>
        /// Checks run in order: scan data must exist, then no scan may be running, then a scan
        /// filter rule must be present.
        /// </summary>
        private void ApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            if (!ScanState.GetInstance().HasData)
            {
                DialogService.ErrorBox(StringLookup.Get(-492069273), this);
                return;
            }

            if (ScanRunner.GetInstance().IsRunning)
            {
                DialogService.ErrorBox(StringLookup.Get(-492069334), this);
                return;
            }

            if (!FilterRuleGroup.IsScanFilterRulePresent(ViewModelLocator.GetInstance().GetFilterRuleGroup()))
            {
                // Without a scan filter rule, an already applied post-scan filter still lets the
                // window report back, with a different message key.
                if (ScanState.GetInstance().IsPostScanFilterApplied())
                {
                    // The sender is the window itself, not its DataContext.
                    WeakReferenceMessenger.Default.Send(new DialogCloseMessage(this, StringLookup.Get(-492069121)));
                    return;
                }

                DialogService.ErrorBox(StringLookup.Get(-492069247), this);
                return;
            }

            WeakReferenceMessenger.Default.Send(new DialogCloseMessage(this, StringLookup.Get(-492069505)));
        }

        private void SaveFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModelLocator.GetInstance().SaveFilter();
            }
            catch (Exception ex)
            {
                // Any save failure is shown to the user as its message text.
                DialogService.ErrorBox(ex.Message, this);
            }
        }

        private void OpenFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModelLocator.GetInstance().OpenFilter();
            }
            catch (Exception ex)
            {
                DialogService.ErrorBox(ex.Message, this);
            }
            // The panel is refreshed even when opening failed.
            RefreshFilterPanel();
        }

        public void RefreshFilterPanel()
        {
            FilterPanel.Refresh();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps this instance alive for reuse.
            e.Cancel = true;
            Visibility = Visibility.Hidden;
            if (AppSettings.ClearPostScanFilterWhenEditorCloses)
            {
                // Applied filters are cleared only when the setting asks for it.
                FilterEditorViewModel.ClearAppliedFiltersCommand.Execute(null);
            }
            // Hands focus back to the owner window, if there is one.
            Owner?.Activate();
        }

        private void ContextMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {
            DropDownButton.IsOpen = false;
        }

        private void RecentFilter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The drop-down is closed before loading, even when no path is selected.
            SplitButton.IsOpen = false;
            string filterPath = FilterListBox.SelectedValue as string;
            if (string.IsNullOrEmpty(filterPath))
            {
                return;
            }

            // A failed load removes the path from the recent list and shows an error.
            if (ViewModelLocator.GetInstance().LoadFilter(filterPath, false))
            {
                RefreshFilterPanel();
                return;
            }

            FilterStore.GetInstance().RemoveRecentFilter(filterPath);
            DialogService.ErrorBox(StringLookup.Get(-492069631), this);
        }

        private void OnSettingsChanged(bool value)
        {
            // Any exception from reapplying the theme is ignored.
            LanguageUtils.IgnoreErrors(() => ThemeHelper.ApplyTheme(this));
        }
    }
}
