/*
 * Code-behind for the filter rule editor window, bound to the main view model, with its rule
 * editor bound directly to the shared root rule group held by FilterManager.Instance. Apply checks
 * report data, scan state and rule configuration before broadcasting an apply-filter command
 * through the weak-reference messenger. Reset, run and load call the FilterManager singleton and
 * then reload the editor; reset and run show any exception as a warning instead of letting it
 * escape. Closing hides the window rather than destroying it.
 */
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Model;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;



namespace Views
{
    [Guid("24928D8D-65CE-4234-8701-8A17F9467640")]
    public sealed partial class FilterEditorWindow : BaseFilterWindow
    {
        #region Constructor

        public FilterEditorWindow(MainViewModel viewModel)
        {
            this.InitializeComponent();
            AttachKeyHandler();

            this.DataContext = viewModel;
            // The editor edits the singleton's root group in place, so changes made here are what
            // FilterManager later runs, saves or resets.
            RuleEditor.DataContext = FilterManager.Instance.RootGroup;

            // Window chrome colours are reapplied on each theme change, with any error from that
            // call ignored.
            ThemeSettings.Instance.ThemeChanged += (_) => PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => WindowChromeDictionary.ApplyWindowColors(this));
        }

        private MainViewModel GetVM()
        {
            return (MainViewModel)this.DataContext;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks run in order: no data, then a running scan, each stopping with its own warning.
        /// With no scan filter rule, only overall config viability is tested. With one, every rule
        /// must have values. Both passing paths send the same ApplyFilter message.
        /// </summary>
        private void ApplyFilter(object sender, RoutedEventArgs e)
        {
            if (!ReportContext.Instance.HasData)
            {
                ErrorFallback.ShowWarning(PermissionsReporter.Strings.ValidationStrings.NoReportDataToFilter, this);
                return;
            }

            if (AnalysisRunner.Instance.IsRunning)
            {
                ErrorFallback.ShowWarning(PermissionsReporter.Strings.ValidationStrings.CannotFilterWhileScanning, this);
                return;
            }

            var hasScanFilter = FilterRuleGroup.IsScanFilterRulePresent(FilterManager.Instance.RootGroup);
            if (!hasScanFilter)
            {
                var configIsViable = ReportContext.Instance.FilterConfigIsViable();
                if (configIsViable)
                {
                    WeakReferenceMessenger.Default.Send(new CommandMessage(this, UserVerb.ApplyFilter));
                    return;
                }

                ErrorFallback.ShowWarning(PermissionsReporter.Strings.ValidationStrings.FilterConfigInvalid, this);
                return;
            }

            if (FilterManager.Instance.RootGroup.HasUnconfiguredRules())
            {
                ErrorFallback.ShowWarning(PermissionsReporter.Strings.ValidationStrings.FilterRuleValuesMissing, this);
                return;
            }

            WeakReferenceMessenger.Default.Send(new CommandMessage(this, UserVerb.ApplyFilter));
        }

        private void ClearFilter(object sender, RoutedEventArgs e)
        {
            try
            {
                FilterManager.Instance.ResetToDefault();
            }
            catch (Exception exception)
            {
                ErrorFallback.ShowWarning(exception.Message, this);
            }

        }

        private void RunSplitButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FilterManager.Instance.RunFilter();
            }
            catch (Exception exception)
            {
                ErrorFallback.ShowWarning(exception.Message, this);
            }

            // This reload runs even when RunFilter threw, so the editor shows whatever state the
            // group was left in.
            RefreshRuleEditor();
        }

        public void RefreshRuleEditor()
        {
            RuleEditor.ReloadData();
        }

        private void FilterRuleEditorWindow_Closing(object? sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps this instance reusable, since a closed WPF
            // window cannot be shown again.
            e.Cancel = true;
            Visibility = Visibility.Hidden;

            // Clean the results if option is set
            if (SettingsStore2.ClearPostScanFilterWhenEditorCloses)
            {
                GetVM().ClearAppliedFiltersCommand.Execute(null);
            }

            // The editor was closed via X button, so return focus to owner
            this.Owner?.Activate();
        }

        private void RadContextMenu_ItemClick(object sender, RadRoutedEventArgs e)
        {
            FilterDropDownButton.IsOpen = false;
        }

        private void LoadFilter_MenuItemClicked(object sender, MouseButtonEventArgs e)
        {
            // The split button's dropdown is closed before loading, whatever the selection.
            RunSplitButton.IsOpen = false;
            if (SavedFiltersListBox.SelectedValue is string filterName && !string.IsNullOrEmpty(filterName))
            {
                if (FilterManager.Instance.LoadFilter(filterName, false))
                {
                    RefreshRuleEditor();
                }
                else
                {
                    // A name that fails to load has its bookmark removed before the user is
                    // warned.
                    FilterFileService.Instance.RemoveBookmark(filterName);
                    ErrorFallback.ShowWarning(PermissionsReporter.Strings.ValidationStrings.FilterFileLoadFailed, this);
                }
            }
        }


        #endregion
    }
}
