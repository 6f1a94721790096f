/*
 * Main-window view model that exposes bindable report counts, status text and commands, and drives
 * a scan from start to finish. A scan starts in StartScan, which resets views via messenger
 * notifications, starts ScanEngine, and starts a two-second timer that repeatedly calls
 * RefreshUIEvent to re-raise progress properties. When the engine's task finishes,
 * HandleRunCompleted does a final refresh and calls ProcessCommandLine(true) to export and email
 * reports. Command-line work runs in two phases: ProcessCommandLine(false) is deferred from the
 * constructor by a short timer and handles compare, open-file or shell-folder launches, and the
 * second phase runs after the scan.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using PermissionsReporter.Properties;
using PermissionsReporter.ViewModel;
using Rebex.IO.Compression;
using TaskDialogInterop;
using Telerik.Windows.Data;
using Win32Exception = System.ComponentModel.Win32Exception;

#endregion

namespace Views
{
    public sealed class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// True only while ShowErrorsDialog has the errors dialog open; ExpandErrorLogOption checks
        /// it so the "view errors now?" prompt is not raised on top of that dialog.
        /// </summary>
        private bool _expandingError = false;
        /// <summary>
        /// Set by HandleImportProjectCommand while the import dialog is open; WelcomeVisibility
        /// reads it so the welcome panel stays hidden during an import.
        /// </summary>
        private bool _isImporting;
        private EnumMemberViewModel _fontSize;
        private string _colorThemeName;
        private int _tabSelectedIndex;
        private bool _treeMapVisible;
        private RelayCommand _newProjectCommand;
        private RelayCommand<int> _editProjectCommand;
        private RelayCommand<string> _loadProjectCommand;
        private RelayCommand<bool> _saveProjectCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _exitCommand;
        private RelayCommand _runCommand;
        private RelayCommand _errorsCommand;
        private RelayCommand _exportCommand;
        private RelayCommand _importCommand;
        private RelayCommand _compareCommand;
        private RelayCommand _globalOptionsCommand;
        private RelayCommand _helpContentCommand;
        private RelayCommand _helpGettingStartedCommand;
        private RelayCommand _helpSearchCommand;
        private RelayCommand _hideFilePermissionsReportFilterSummaryCommand;
        private RelayCommand _hideSharePermissionsReportFilterSummaryCommand;
        private RelayCommand<int> _selectTabCommand;
        private RelayCommand _visitWebsiteCommand;
        private RelayCommand _aboutCommand;
        private RelayCommand _commandLineHelpCommand;
        private RelayCommand _filterHelpCommand;
        private RelayCommand _licenseCommand;
        private RelayCommand _schedulerCommand;
        private RelayCommand _resetFilterCommand;
        private RelayCommand _editPostScanFiltersCommand;
        private RelayCommand _closeUpdatePanelCommand;
        private RelayCommand _newVersionInfoCommand;
        private RelayCommand _trialLicenseOfferCommand;
        private RelayCommand _scanFilterCommand;
        private bool _isNewVersionAvailable;
        private bool _isNewVersionUpgradeFree;
        /// <summary>
        /// Font size and theme choices are read from the AppearanceSettings singleton when the view
        /// model is created; SetFontSizeAndColorTheme picks its initial selection from these lists.
        /// </summary>
        private readonly IList<EnumMemberViewModel> _fontSizes = AppearanceSettings.Instance.FontSizes;
        private readonly IList<string> _colorThemeNames = AppearanceSettings.Instance.GetColorThemeNames();
        /// <summary>
        /// Progress polling timer with a 2000 ms interval; each tick calls RefreshUIEvent(false,
        /// false) to re-raise the scan counters. StartScan starts it and HandleRunCompleted and
        /// RefreshUIEvent stop it.
        /// </summary>
        private readonly DispatcherTimer _stateTimer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = new TimeSpan(0, 0, 0, 0, 2000) };
        
        /// <summary>
        /// Builds every command, applies the saved appearance, optionally starts the update check,
        /// hooks the progress timer, registers for messenger notifications and schedules the
        /// deferred project and command-line load. The second RelayCommand argument is MVVM Light's
        /// keepTargetAlive flag, here false.
        /// </summary>
        public MainViewModel()
        {
            SelectedTabIndex = 0;

            // A new project opens the run dialog with its start-run flag set, guarded so it does
            // nothing while a scan is running.
            NewProjectCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(RunScan, () => IsNotRunning), false);
            EditProjectCommand = new RelayCommand<int>(EditProject, false);
            LoadProjectCommand = new RelayCommand<string>(HandleLoadProject, false);
            SaveProjectCommand = new RelayCommand<bool>(ExportProject, false);
            CancelCommand = new RelayCommand(HandleCancel, false);
            ExitCommand = new RelayCommand(ExitApplication, false);
            RunCommand = new RelayCommand(HandleRunCommand, false);
            ErrorsCommand = new RelayCommand(HandleErrorsCommand, false);
            ExportCommand = new RelayCommand(HandleExportCommand, false);
            ImportCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(HandleImportProjectCommand, () => IsNotRunning), false);
            CompareCommand = new RelayCommand(HandleCompareCommand, false);
            GlobalOptionsCommand = new RelayCommand(HandleGlobalOptionsCommand, false);
            HelpContentsCommand = new RelayCommand(ShowHelpContents, false);
            HelpGettingStartedCommand = new RelayCommand(ShowGettingStarted, false);
            HelpSearchCommand = new RelayCommand(ShowHelpSearch, false);
            HideFilePermissionsReportFilterSummaryCommand = new RelayCommand(HideFilePermissionsSummary, false);
            HideSharePermissionsReportFilterSummaryCommand = new RelayCommand(HideSharePermissionsSummary, false);
            SelectTabCommand = new RelayCommand<int>(SelectTab, false);
            VisitWebsiteCommand = new RelayCommand(VisitWebsite, false);
            AboutCommand = new RelayCommand(HandleAboutCommand, false);
            CommandLineHelpCommand = new RelayCommand(HandleCommandLineHelpCommand, false);
            FilterHelpCommand = new RelayCommand(HandleFilterHelpCommand, false);
            LicenseCommand = new RelayCommand(ShowLicense, false);
            SchedulerCommand = new RelayCommand(RunScheduledTasks, false);
            EditPostScanFiltersCommand = new RelayCommand(HandleEditPostScanFiltersCommand, false);
            ResetFiltersCommand = new RelayCommand(ResetFilters, false);
            CloseUpdatePanelCommand = new RelayCommand(HandleCloseUpdatePanelCommand, false);
            NewVersionInfoCommand = new RelayCommand(ApplicationUpgradeCommand, false);
            ScanFilterCommand = new RelayCommand(ExecuteEditScanFilterRulesCommand, false);
            ShowTrialLicenseOfferCommand = new RelayCommand(HandleTrialLicenseOfferCommand, false);
            
            // Runs before any binding reads SelectedFontSize or SelectedColorThemeName, so both
            // start with a saved or default value instead of null.
            SetFontSizeAndColorTheme();

            // The update check runs only when enabled in settings and when the process is
            // interactive, so scheduled or service runs make no web request.
            if (GlobalSettings.Instance.EnableAutoUpdateChecks && Environment.UserInteractive)
            {
                CheckForNewVersion();
            }
            
            _stateTimer.Tick += HandleStateTimerEvent;
            RegisterMessages();
            // Must be last: the deferred load may start a scan, which relies on the timer handler
            // and message registration already being in place.
            DelayLoadLastUsedProject();
        }
        #region Trees and Lists

        public ObservableCollection<FolderNode> FolderNodes => ReportDataSource.Instance.FolderNodes;

        public ObservableCollection<ShareSecurityEntry> ShareSecurityEntries => ReportDataSource.Instance.ShareSecurityEntries;

        public ICollection<OwnerData> OwnersCollectionView => ReportDataSource.Instance.OwnersCollectionView;

        #endregion

        #region Properties

        public string AnalysisInProgress => GlobalStrings.AnlysisInProgress;

        public bool IsImporting
        {
            get => _isImporting;
            set => _isImporting = value;
        }

        public bool IsNotRunning => !IsRunning;

        /// <summary>
        /// Scan state is read live from the ScanEngine singleton rather than cached, so bindings
        /// only see changes when RefreshUIEvent raises these names.
        /// </summary>
        public bool IsRunning => ScanEngine.Instance.IsRunning;

        public bool HasData => ReportDataSource.Instance.HasData();

        public bool IsNotRunningAndHasData => IsNotRunning && HasData;

        /// <summary>
        /// Chooses among three states: not running gives the ready text, a requested cancel gives
        /// the canceling text, otherwise the analysing text. While analysing, an owner count of 0
        /// uses the plain text and, for example, 12 owners formats 12 into the "owners found"
        /// string.
        /// </summary>
        public string StatusBarText
        {
            get
            {
                if (IsNotRunning)
                {
                    return LanguageResources.StatusText_Ready;
                }

                if (ScanEngine.Instance.IsCanceled)
                {
                    return LanguageResources.StatusText_Canceling;
                }

                return ScanEngine.Instance.OwnerCount == 0 ? LanguageResources.StatusText_Analysing : string.Format(LanguageResources.StatusText_Analysing_P1_Owners_Found, ScanEngine.Instance.OwnerCount);
            }
        }

        public string FolderCountString => string.Format(LanguageResources.ProgressStatusLine_P1_Folders_Scanned, ScanEngine.Instance.FolderCount);

        public string FileCountString => string.Format(LanguageResources.ProgressStatusLine_P1_Files_Scanned, ScanEngine.Instance.FileCount);

        /// <summary>
        /// Counts entries in the shared Logger, so errors from command-line processing and email
        /// also show here, not just scan errors.
        /// </summary>
        public string ErrorCountString => string.Format(LanguageResources.ProgressStatusLine_P1_Errors, Logger.Instance.LogEntries.Count);

        public bool HasErrors => Logger.Instance.LogEntries.Count > 0;

        public string ElapsedTime => DateTimeHelper.TimeSpanShortFormat(ScanEngine.Instance.ElapsedTime);

        public Visibility ProgressBarVisibility => IsRunning ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Shown only when there is no report data, no scan running and no import dialog open.
        /// </summary>
        public Visibility WelcomeVisibility => !HasData && !IsRunning && !IsImporting ? Visibility.Visible : Visibility.Collapsed;

        public ObservableCollection<string> PathHistory => AppState.Instance.PathHistory;

        public bool IsScanFilterEngaged => ReportDataSource.Instance.IsScanFilterEngaged;

        public string ScanFilterStatus => IsScanFilterEngaged ? LanguageResources.ScanFilterApplied : LanguageResources.ScanFilterNotApplied;

        /// <summary>
        /// Reads the full subfolder count of the first root node only; an empty FolderNodes
        /// collection gives 0.
        /// </summary>
        public int FolderNodeCount => ReportDataSource.Instance.FolderNodes.FirstOrDefault()?.FullSubfolderCount ?? 0;

        public int FileNodeCount => ReportDataSource.Instance.FileNodeCount;

        public int OwnerCount => ReportDataSource.Instance.OwnersCollectionView.Count;

        public int AllPermissionsCount => ReportDataSource.Instance.AllPermissionsCount;

        public int SharePermissionsCount => ReportDataSource.Instance.ShareSecurityEntries.Count;        

        public int GridPageSize => GlobalSettings.Instance.GridPageSize;

        public int GridPageNumericButtonCount => GlobalSettings.Instance.GridPageButtonNumericCount;

        public string FilePermissionsReportFilterSummary => Project.Instance.FilePermissionsReportFilterSummary;

        public string SharePermissionsReportFilterSummary => Project.Instance.SharePermissionsFilterSummary;

        /// <summary>
        /// Both filter-summary panels follow persisted prompt settings, which the Hide commands set
        /// to false.
        /// </summary>
        public Visibility FilePermissionsReportFilterSummaryVisibility => !PromptSettings.FilePermissionsShowFilterSummary ? Visibility.Collapsed : Visibility.Visible;

        public Visibility ShareReportFilterSummaryVisibility => !PromptSettings.SharePermissionsShowFilterSummary ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Tab indexes 0 to 4 map to folder tree, folder list, file list, owner map and share
        /// report; SelectedTabIndex raises all five flags when it changes.
        /// </summary>
        public bool IsFolderTreeSelected => SelectedTabIndex == 0;

        public bool IsFolderListSelected => SelectedTabIndex == 1;

        public bool IsFileListSelected => SelectedTabIndex == 2;

        public bool IsOwnerMapSelected => SelectedTabIndex == 3;

        public bool IsShareReportSelected => SelectedTabIndex == 4;

        public bool IsProjectDirty => Project.Instance.IsDirty;

        public bool IsProjectDirtyAndIdle => IsProjectDirty && IsNotRunning;

        public Visibility TrialOfferVisibility => LicenseGate.IsFreeVersion() ? Visibility.Visible : Visibility.Collapsed;

        #endregion
        #region FONT SIZE AND COLOR THEME

        public IList<EnumMemberViewModel> FontSizes => _fontSizes;

        public EnumMemberViewModel SelectedFontSize
        {
            get => _fontSize;

            // Ignores null and the already-selected object (compared by reference), so re-setting
            // the same item neither reapplies nor re-persists the size.
            set
            {
                if (ReferenceEquals(_fontSize, value) || value == null)
                {
                    return;
                }

                _fontSize = value;

                // The font size is applied first, then the choice is stored in PromptSettings
                // inside LanguageUtils.IgnoreErrors with Normal as its fallback value.
                AppearanceSettings.SetFontSize((AppearanceSettings.FontSize)_fontSize.Value);

                LanguageUtils.IgnoreErrors(() =>
                {
                    AppearanceSettings.FontSize fontSize = (AppearanceSettings.FontSize)_fontSize.Value;
                    PromptSettings.FontSize = fontSize;
                    return fontSize;
                }, AppearanceSettings.FontSize.Normal);

                RaisePropertyChanged(() => SelectedFontSize);
            }
        }

        #endregion

        public IList<string> ColorThemeNames => _colorThemeNames;

        public string SelectedColorThemeName
        {
            get => _colorThemeName;

            // Same pattern as SelectedFontSize: ignore null or an unchanged name, apply the theme
            // through AppearanceSettings, then store it in PromptSettings via
            // LanguageUtils.IgnoreErrors.
            set
            {
                if (_colorThemeName == value || value == null)
                {
                    return;
                }

                _colorThemeName = value;

                AppearanceSettings.Instance.SetColorTheme(_colorThemeName);

                LanguageUtils.IgnoreErrors(()=>
                {
                    string colorThemeName = _colorThemeName;
                    PromptSettings.ColorTheme = colorThemeName;
                    return colorThemeName;
                }, null);

                RaisePropertyChanged(() => SelectedColorThemeName);
            }
        }

        public IDialogService DialogService => SimpleIoc.Default.GetInstance<IDialogService>();

        #region HANDLERS

        /// <summary>
        /// Asks the view to switch to the folder tree tab, then selects the root node exclusively;
        /// with no nodes only the tab message is sent.
        /// </summary>
        private void SelectFirstFolderNode()
        {
            Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_SET_FOLDER_TREE_TAB_INDEX));
            if (FolderNodes.Count > 0)
            {
                FolderNodes.First().SetNodeIsSelectedExclusive(true);
            }
        }

        /// <summary>
        /// Clears the stored filter rules before opening the dialog, so it opens with an empty rule
        /// set.
        /// </summary>
        public void ResetAndShowScanFilter()
        {
            ScanFilterSource.ScanFilterStore.Reset();
            ShowScanFilterDialog();
        }

        /// <summary>
        /// Clears any previous filter before applying the store's rule group, so filters replace
        /// each other instead of stacking; RefreshStatus then updates the views.
        /// </summary>
        public void ApplyScanFilters()
        {
            ReportDataSource.Instance.ClearFilter();
            ReportDataSource.Instance.ApplyFilter(ScanFilterSource.ScanFilterStore.GetRuleGroup());
            RefreshStatus();
        }

        private void ResetFilters()
        {
            ReportDataSource.Instance.ClearFilter();
            RefreshStatus();
        }

        /// <summary>
        /// Sends the expand, tab-select and after-scan notifications, raises the filter status
        /// properties, selects the root node and re-raises the report counts, the same sequence
        /// used after a filter change.
        /// </summary>
        public void RefreshStatus()
        {
            Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_EXPAND_FOLDER_TREE));
            Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_SET_FOLDER_TREE_TAB_INDEX));
            Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_AFTER_SCAN_COMPLETED));
            RaisePropertyChanged(() => ScanFilterStatus);
            RaisePropertyChanged(() => IsScanFilterEngaged);
            SelectFirstFolderNode();
            HandleNewVersionFlagsChanged();
        }

        public int SelectedTabIndex
        {
            get => _tabSelectedIndex;
            set
            {
                if (_tabSelectedIndex == value)
                {
                    return;
                }

                _tabSelectedIndex = value;
                RaisePropertyChanged(() => SelectedTabIndex);
                RaisePropertyChanged(() => IsFolderTreeSelected);
                RaisePropertyChanged(() => IsFolderListSelected);
                RaisePropertyChanged(() => IsFileListSelected);
                RaisePropertyChanged(() => IsOwnerMapSelected);
                RaisePropertyChanged(() => IsShareReportSelected);
            }
        }

        /// <summary>
        /// When the tree map is turned on during a scan, OwnersCollectionView is raised at once so
        /// the map shows the owners found so far; after that, RefreshUIEvent keeps raising it on
        /// each timer tick while the map is visible.
        /// </summary>
        public bool TreeMapVisible
        {
            get => _treeMapVisible;
            set
            {
                if (_treeMapVisible == value)
                {
                    return;
                }

                _treeMapVisible = value;
                RaisePropertyChanged(() => TreeMapVisible);
                if (_treeMapVisible && IsRunning)
                {
                    RaisePropertyChanged(() => OwnersCollectionView);
                }
            }
        }
        #endregion


        #region COMMANDS
        
        public RelayCommand NewProjectCommand
        {
            get => _newProjectCommand;

            set => _newProjectCommand = value;
        }

        public RelayCommand<int> EditProjectCommand
        {
            get => _editProjectCommand;

            set => _editProjectCommand = value;
        }

        public RelayCommand<string> LoadProjectCommand
        {
            get => _loadProjectCommand;

            set => _loadProjectCommand = value;
        }

        public RelayCommand<bool> SaveProjectCommand
        {
            get => _saveProjectCommand;

            set => _saveProjectCommand = value;
        }

        public RelayCommand CancelCommand
        {
            get => _cancelCommand;

            set => _cancelCommand = value;
        }

        public RelayCommand ExitCommand
        {
            get => _exitCommand;

            set => _exitCommand = value;
        }

        public RelayCommand RunCommand
        {
            get => _runCommand;

            set => _runCommand = value;
        }

        public RelayCommand ErrorsCommand
        {
            get => _errorsCommand;

            set => _errorsCommand = value;
        }

        public RelayCommand ExportCommand
        {
            get => _exportCommand;
            set => _exportCommand = value;
        }

        public RelayCommand ImportCommand
        {
            get => _importCommand;

            set => _importCommand = value;
        }

        public RelayCommand CompareCommand
        {
            get => _compareCommand;

            set => _compareCommand = value;
        }

        public RelayCommand GlobalOptionsCommand
        {
            get => _globalOptionsCommand;

            set => _globalOptionsCommand = value;
        }

        public RelayCommand HelpContentsCommand
        {
            get => _helpContentCommand;

            set => _helpContentCommand = value;
        }

        public RelayCommand HelpGettingStartedCommand
        {
            get => _helpGettingStartedCommand;

            set => _helpGettingStartedCommand = value;
        }

        public RelayCommand HelpSearchCommand
        {
            get => _helpSearchCommand;

            set => _helpSearchCommand = value;
        }

        public RelayCommand HideFilePermissionsReportFilterSummaryCommand
        {
            get => _hideFilePermissionsReportFilterSummaryCommand;

            set => _hideFilePermissionsReportFilterSummaryCommand = value;
        }

        public RelayCommand HideSharePermissionsReportFilterSummaryCommand
        {
            get => _hideSharePermissionsReportFilterSummaryCommand;

            set => _hideSharePermissionsReportFilterSummaryCommand = value;
        }

        public RelayCommand<int> SelectTabCommand
        {
            get => _selectTabCommand;

            set => _selectTabCommand = value;
        }

        public RelayCommand VisitWebsiteCommand
        {
            get => _visitWebsiteCommand;

            set => _visitWebsiteCommand = value;
        }

        public RelayCommand AboutCommand
        {
            get => _aboutCommand;

            set => _aboutCommand = value;
        }

        public RelayCommand CommandLineHelpCommand
        {
            get => _commandLineHelpCommand;

            set => _commandLineHelpCommand = value;
        }

        public RelayCommand FilterHelpCommand
        {
            get => _filterHelpCommand;

            set => _filterHelpCommand = value;
        }

        public RelayCommand LicenseCommand
        {
            get => _licenseCommand;

            set => _licenseCommand = value;
        }

        public RelayCommand SchedulerCommand
        {
            get => _schedulerCommand;

            set => _schedulerCommand = value;
        }

        public RelayCommand ResetFiltersCommand
        {
            get => _resetFilterCommand;

            set => _resetFilterCommand = value;
        }

        public RelayCommand EditPostScanFiltersCommand
        {
            get => _editPostScanFiltersCommand;

            set => _editPostScanFiltersCommand = value;
        }

        public RelayCommand CloseUpdatePanelCommand
        {
            get => _closeUpdatePanelCommand;

            set => _closeUpdatePanelCommand = value;
        }

        public RelayCommand NewVersionInfoCommand
        {
            get => _newVersionInfoCommand;

            set => _newVersionInfoCommand = value;
        }

        public RelayCommand ShowTrialLicenseOfferCommand
        {
            get => _trialLicenseOfferCommand;

            set => _trialLicenseOfferCommand = value;
        }

        public RelayCommand ScanFilterCommand
        {
            get => _scanFilterCommand;

            set => _scanFilterCommand = value;
        }

        #endregion
        #region COMMAND HANDLERS

        /// <summary>
        /// Runs AfterLoadOrCreateNewProject from a one-shot 250 ms dispatcher timer instead of the
        /// constructor, so command-line handling and project loading happen on the UI dispatcher
        /// after construction has returned. The tick handler stops the timer first so it fires only
        /// once.
        /// </summary>
        private void DelayLoadLastUsedProject()
        {
            DispatcherTimer timerEvent = new DispatcherTimer(DispatcherPriority.Normal)
            {
                Interval = new TimeSpan(0, 0, 0, 0, 250)
            };

            timerEvent.Tick += (sender, e) =>
            {
                timerEvent.Stop();
                AfterLoadOrCreateNewProject();
            };
            timerEvent.Start();
        }

        /// <summary>
        /// Uses the saved theme name when it is in the list, otherwise the first theme; uses the
        /// saved font size when it matches an entry, otherwise the Normal entry. Both fallbacks
        /// call First, which throws if the list is empty or has no Normal entry.
        /// </summary>
        private void SetFontSizeAndColorTheme()
        {
            string colorThemeName = ColorThemeNames.FirstOrDefault(n => n == PromptSettings.ColorTheme);
            SelectedColorThemeName = !string.IsNullOrEmpty(colorThemeName) ? colorThemeName : ColorThemeNames.First();
            SelectedFontSize = FontSizes.FirstOrDefault(n => (AppearanceSettings.FontSize)n.Value == PromptSettings.FontSize) ?? FontSizes.First(f => (AppearanceSettings.FontSize)f.Value == AppearanceSettings.FontSize.Normal);
        }

        /// <summary>
        /// After the trial offer dialog the license may have changed, so the title (which shows the
        /// license type) and the offer's visibility are refreshed.
        /// </summary>
        private void HandleTrialLicenseOfferCommand()
        {
            LicenseGate.DisplayTrialBuyNowMessage(Application.Current.MainWindow);
            RaisePropertyChanged(() => WindowTitle);
            RaisePropertyChanged(() => TrialOfferVisibility);
        }

        /// <summary>
        /// A free upgrade opens the download page; otherwise the upgrade-license page is opened
        /// with the current license key added as a single query field, giving a link of the form
        /// page?field=key. On either page, a failed browser launch shows the default-browser
        /// message.
        /// </summary>
        private void ApplicationUpgradeCommand()
        {
            if (IsNewVersionUpgradeFree)
            {
                if(!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteDownload))
                {
                    ErrorReporter.DisplayWindowsForDefaultBrowserNotSet();
                    return;
                }
            }
            else
            {
                string licenseKey = GlobalSettings.Instance.License.LicenseKey;
                if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteUpgradeLicense + "?" + GlobalStrings.ProductWebsiteUpgradeLicenseField + "="+licenseKey))
                {
                    ErrorReporter.DisplayWindowsForDefaultBrowserNotSet();
                }
            }
        }

        /// <summary>
        /// Returns false after showing a message box with the reason when LicenseGate rejects the
        /// action for the current license; only LicenseException is caught, so other failures
        /// propagate to the caller.
        /// </summary>
        private static bool IsValidLicense(string actionType)
        {
            try
            {
                LicenseGate.EnforceLicenseTypeForAction(actionType, GlobalSettings.Instance.License);
            }
            catch (LicenseException licenseException)
            {
                LicenseGate.DisplayInvalidActionMessageBoxWindow(Application.Current.MainWindow, licenseException.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the scan filter dialog after a license check and applies the filters only when the
        /// dialog returns true; a cancelled dialog leaves the current filter unchanged.
        /// </summary>
        public void ShowScanFilterDialog()
        {
            if (IsValidLicense(LanguageResources.License_Export_Action_Type))
            {
                ScanFilterDialog scanFilterDialog = new ScanFilterDialog { Owner = Application.Current.MainWindow };
                if (scanFilterDialog.ShowDialog() == true)
                {
                    ApplyScanFilters();
                }
            }
        }

        private static void RunScheduledTasks()
        {
            if (IsValidLicense(LanguageResources.License_TaskScheduler_Action_Type))
            {
                SchedulerDialog schedulerDialog = new SchedulerDialog { Owner = Application.Current.MainWindow };
                schedulerDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Runs the first command-line phase, then reloads the last project only for a plain
        /// launch: no command-line arguments, not batch mode and auto-reload enabled in settings.
        /// </summary>
        private void AfterLoadOrCreateNewProject()
        {
            ProcessCommandLine(false);

            if (!ProjectGuard.Instance.HasCommandLineArgs() && !ProjectGuard.Instance.IsBatchMode() && GlobalSettings.Instance.AutoReloadLastProject)
            {
                Project.Instance.LoadLastProject();
                Rebind();
            }
        }

        private void RegisterMessages()
        {
            Messenger.Default.Register<NotificationMessage>(this, HandleNotificationMessage, false);
        }

        /// <summary>
        /// Exit goes through a messenger notification, so the view handles closing the window.
        /// </summary>
        private void ExitApplication()
        {
            Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_EXIT_APPLICATION));
        }

        /// <summary>
        /// Phase false handles startup arguments in priority order: compare mode, then an open-file
        /// argument, then a bare folder path passed by the shell. Phase true runs after a
        /// non-cancelled scan and exports reports. Any exception sets isRunCompleted to true, so in
        /// batch mode a failed run still saves the log and exits.
        /// </summary>
        private void ProcessCommandLine(bool isRunCompleted)
        {
            try
            {
                if (!isRunCompleted)
                {
                    #region Compare Reports

                    // Compare mode needs a licensed version plus source, target and output paths,
                    // and both reports must exist before any import starts.
                    if (ProjectGuard.Instance.IsCompareMode())
                    {
                        GlobalCommandLineValidation();

                        if (!ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.sourceReport, out string sourceReportPath) || sourceReportPath == null)
                        {
                            throw new Exception("The source report path is missing.");
                        }

                        if (!ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.targetReport, out string targetReportPath) || targetReportPath == null)
                        {
                            throw new Exception("The target report path is missing.");
                        }

                        if (!ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.outputReport, out string outputPath) || outputPath == null)
                        {
                            throw new Exception("The output report path is missing.");
                        }

                        if (!PathCommon.GetFileExistsLong(sourceReportPath))
                        {
                            throw new Exception("Source report path \"" + sourceReportPath + "\" does not exist.");
                        }

                        if (!PathCommon.GetFileExistsLong(targetReportPath))
                        {
                            throw new Exception("Target report path \"" + targetReportPath + "\" does not exist.");
                        }

                        // Compares every root node, reports only differences and includes group
                        // membership; both reports are imported before the comparison.
                        ReportComparer reportComparer = new ReportComparer
                        {
                            SourceReportPath = sourceReportPath,
                            TargetReportPath = targetReportPath,
                            CompareAllRootNodes = true,
                            ShowDifferencesOnly = true,
                            CompareGroupMembers = true
                        };
                        reportComparer.ImportReports(false);
                        reportComparer.CompareReports(false);

                        // The output format is picked from the extension: a CSV extension
                        // (compared without regard to case) writes CSV, and any other non-empty
                        // extension writes an Excel file.
                        string extension = Path.GetExtension(outputPath);
                        if (string.IsNullOrEmpty(extension))
                        {
                            throw new Exception("The output report path has no file extension.");
                        }

                        string stampedOutputPath = StampOutputFileName(outputPath);
                        if (extension.Equals(GlobalStrings.CsvFileExtension, StringComparison.OrdinalIgnoreCase))
                        {
                            reportComparer.WriteCsvFile(stampedOutputPath);
                        }
                        else
                        {
                            reportComparer.WriteExcelFile(stampedOutputPath);
                        }

                        SendEmail(new List<string> { stampedOutputPath });
                        // Compare mode does no scan, so the run counts as complete here and the
                        // batch-mode exit below applies.
                        isRunCompleted = true;
                    }

                    #endregion
                    #region Load Report File
                    else if (ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.openFile, out string reportPath) && reportPath != null)
                    {
                        // The file's existence is checked before the license validation, so a
                        // missing file gives the path error rather than the license error.
                        if (!PathCommon.GetFileExistsLong(reportPath))
                        {
                            throw new Exception("Command Line Argument \""+ ShellHelper.ShellCommandLineArgs.openFile + "\" path \"" + reportPath + "\" does not exist.");
                        }

                        GlobalCommandLineValidation();

                        LoadProject(reportPath);

                        // The folder argument replaces the loaded project's folders. If its value
                        // contains the dash-prefixed argument name, the value is read as a file
                        // path with one folder per line; otherwise it is split on ARGS_SEPARATOR
                        // with empty parts dropped. Each folder is trimmed and added as checked.
                        if (ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.foldersToAdd, out string commandLineFolders) && commandLineFolders != null)
                        {
                            try
                            {
                                // The list is cleared before parsing, so a parse failure leaves
                                // the project with no folders; the error is logged rather than
                                // thrown.
                                Project.Instance.Folders.Clear();

                                string[] folderArray = commandLineFolders.IndexOf("-" + ShellHelper.ShellCommandLineArgs.foldersToAdd, StringComparison.OrdinalIgnoreCase) > -1
                                    ? File.ReadAllLines(commandLineFolders)
                                    : commandLineFolders.Split(new[] {ShellHelper.ARGS_SEPARATOR}, StringSplitOptions.RemoveEmptyEntries);

                                if (folderArray.Length > 0)
                                {
                                    Project.Instance.Folders.AddRange(folderArray.Select(pathString => new ProjectFolder(pathString.Trim(), true)).ToList());
                                }
                            }
                            catch (Exception ex) when (!(ex is OutOfMemoryException))
                            {
                                Logger.Instance.AddError("Application Command Line Argument \"" + ShellHelper.ShellCommandLineArgs.foldersToAdd + "\" Processing Error : " + ex.Message, commandLineFolders);
                            }
                        }

                        if (Project.Instance.ActiveFolderCount == 0)
                        {
                            throw new Exception("No Folders to scan.");
                        }

                        // With the no-auto-rescan switch the project is loaded but not scanned,
                        // and the batch-mode exit below is also skipped.
                        if (!ProjectGuard.Instance.IsNoAutoRescan())
                        {
                            StartScan(false);
                        }
                    }
                    #endregion
                    #region Select and Run Folder from Shell
                    else
                    {
                        string[] commandLineArgs = ProjectGuard.ParseCommandLine(Environment.CommandLine);
                        if (commandLineArgs.Length > 1)
                        {
                            // The second element of the parsed command line is taken as a folder
                            // path passed from the shell.
                            string shellFolderPath = commandLineArgs[1];
                            ProjectGuard.Instance.SetShellLaunched(true);

                            // When a shell template project is configured and exists, its settings
                            // are loaded but its folders and project path are cleared, so the
                            // shell folder becomes the only folder and a later save asks for a new
                            // path.
                            if (GlobalSettings.Instance.ShellContextMenuLoadProject && PathCommon.GetFileExistsLong(GlobalSettings.Instance.ShellContextMenuProjectPath))
                            {
                                try
                                {
                                    LoadProject(GlobalSettings.Instance.ShellContextMenuProjectPath);
                                    Project.Instance.Folders.Clear();
                                    Project.Instance.ProjectPath = string.Empty;
                                    RaisePropertyChanged(() => WindowTitle);
                                }
                                catch (Exception ex) when (!(ex is OutOfMemoryException))
                                {
                                    Logger.Instance.AddError("Shell Context Menu Project Load Error : " + ex.Message, GlobalSettings.Instance.ShellContextMenuProjectPath);
                                }
                            }

                            // The folder is marked dirty because it was not loaded from a file.
                            Project.Instance.Folders.Add(new ProjectFolder { FolderPath = PathCommon.GetWhackedPath(shellFolderPath), IsChecked = true });
                            Project.Instance.IsDirty = true;
                            RaisePropertyChanged(() => IsProjectDirty);
                            RaisePropertyChanged(() => IsProjectDirtyAndIdle);

                            if (!ProjectGuard.Instance.IsNoAutoRescan())
                            {
                                StartScan(false);
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    #region Export Reports After Scan

                    // The output argument may list several paths separated by ARGS_SEPARATOR. Each
                    // path is stamped and exported on its own; a failure is logged and the rest
                    // continue, and only exports that succeed are passed to SendEmail as
                    // attachments.
                    if (ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.outputReport, out string outputPaths) && outputPaths != null)
                    {
                        ExportOptionsViewModel exportOptions = new ExportOptionsViewModel();

                        // If the export configuration fails to load, the error is logged and the
                        // default options of a new ExportOptionsViewModel are used.
                        if (ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.exportConfig, out string exportConfigPath) && exportConfigPath != null)
                        {
                            try
                            {
                                exportOptions.LoadConfig(exportConfigPath);
                            }
                            catch (Exception ex) when (!(ex is OutOfMemoryException))
                            {
                                Logger.Instance.AddError("Export Configuration Load Error : " + ex.Message, exportConfigPath);
                            }
                        }

                        string[] outputPathArray = outputPaths.Split(new[] {ShellHelper.ARGS_SEPARATOR}, StringSplitOptions.RemoveEmptyEntries);
                        List<string> attachmentFilePathList = new List<string>();

                        foreach (string outputPath in outputPathArray)
                        {
                            try
                            {
                                string stampedOutputPath = StampOutputFileName(outputPath.Trim());
                                ExportReport(stampedOutputPath, exportOptions);
                                attachmentFilePathList.Add(stampedOutputPath);
                            }
                            catch (Exception ex) when (!(ex is OutOfMemoryException))
                            {
                                Logger.Instance.AddError("Report Export Error : " + ex.Message, outputPath);
                            }
                        }

                        SendEmail(attachmentFilePathList);
                    }

                    #endregion
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                isRunCompleted = true;
                if (Environment.UserInteractive)
                {
                    DialogService.ShowError(ex, null, null, null);
                }
                else
                {
                    Logger.Instance.AddError(ex, string.Empty);
                }
            }

            // In batch mode the log is saved to the logFile path if one is given, with errors
            // ignored, and the application exits unless no-auto-rescan was requested.
            if (isRunCompleted && ProjectGuard.Instance.IsBatchMode())
            {
                if (ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.logFile, out string logFilePath) && logFilePath != null)
                {
                    LanguageUtils.IgnoreErrors(() => Logger.Instance.SaveLog(logFilePath));
                }

                if (!ProjectGuard.Instance.IsNoAutoRescan())
                {
                    ExitApplication();
                }
            }
        }

        /// <summary>
        /// Throws with a message that includes the current Windows user name when the free version
        /// is running, which stops any command-line mode that calls it.
        /// </summary>
        private static void GlobalCommandLineValidation()
        {
            if (LicenseGate.IsFreeVersion())
            {
                throw new Exception(LanguageResources.ExecutionMode_Not_Licensed + Environment.UserName + LanguageResources.ExecutionMode_Not_Licensed_Command_Line);
            }
        }

        /// <summary>
        /// Sends the report files only if the email argument is present, at least one attachment
        /// exists and email is configured; each failed condition except the first is logged. The
        /// subject argument overrides the configured subject, and the body always comes from
        /// settings.
        /// </summary>
        private static void SendEmail(List<string> emailAttachmentList)
        {
            if (!ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.email, out string email) || email == null)
            {
                return;
            }

            if (emailAttachmentList.Count <= 0)
            {
                Logger.Instance.AddError("An email was requested, but no files were specified as email attachments.", string.Empty);
                return;
            }

            if (!GlobalSettings.Instance.IsEmailConfigured)
            {
                Logger.Instance.AddError("The email feature is not configured.  An email will not be send.", string.Empty);
                return;
            }

            string subject = ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.emailSubject, out string subjectText) && subjectText != null
                ? subjectText
                : GlobalSettings.Instance.EmailSubject;

            string body = GlobalSettings.Instance.EmailMessageBody;

            // Attachments are zipped by default; zipping is skipped only when the emailSkipZip
            // argument is present with a value exactly equal to "_".
            bool zip = !ProjectGuard.Instance.TryGetShellArg(ShellHelper.ShellCommandLineArgs.emailSkipZip, out string skipZip) || skipZip == null || !skipZip.Equals("_", StringComparison.Ordinal);

            // A fixed temp-folder file name is used for the zip, and the finally block deletes it
            // after sending whether or not sending succeeded.
            string zipFilePath = Path.Combine(Path.GetTempPath(), "obteLor Email Attachments.zip");

            try
            {
                if (zip)
                {
                    using (ZipArchive archive = new ZipArchive(zipFilePath, ArchiveOpenMode.Create))
                    {
                        foreach (string attachmentPath in emailAttachmentList)
                        {
                            archive.AddFile(attachmentPath, Path.GetFileName(attachmentPath));
                        }
                    }
                }

                MailSender.Send(GlobalSettings.Instance, subject, email, body, zip ? new List<string>() { zipFilePath } : emailAttachmentList, 90);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Logger.Instance.AddError("Email Processing Error : " + ex.Message, zip ? zipFilePath : string.Empty);
            }
            finally
            {
                if (zip)
                {
                    if (PathCommon.GetFileExistsLong(zipFilePath))
                    {
                        try
                        {
                            PathCommon.DeleteFilePathLong(zipFilePath, false);
                        }
                        catch (Win32Exception ex)
                        {
                            Logger.Instance.AddError("Unable to delete the zip file in the temp path."+ ex.Message, zipFilePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After trimming, when stamping is on, the file name without extension is formatted with
        /// the current time and only its last occurrence in the path is replaced. For
        /// "C:\report\report.csv" the folder named "report" stays and only the file name becomes
        /// the stamped name.
        /// </summary>
        private static string StampOutputFileName(string outputPath)
        {
            string outputPathReturn = outputPath.Trim();

            if (ProjectGuard.Instance.IsStampFilenames())
            {
                string filenameWithoutxtension = Path.GetFileNameWithoutExtension(outputPathReturn);
                string replaceFileName = string.Format(GlobalStrings.Output_File_Stamp, filenameWithoutxtension, DateTime.Now);
                outputPathReturn = outputPathReturn.ReplaceLastOccurrence(filenameWithoutxtension, replaceFileName);
            }

            return outputPathReturn;
        }

        #region Shell Calls

        private static void HandleAboutCommand()
        {
            (new AboutDialog { Owner = Application.Current.MainWindow }).ShowDialog();
        }


        public bool ShowFolderIconKey
        {
            get => PromptSettings.ShowFolderIconKey;
            set => PromptSettings.ShowFolderIconKey = value;
        }

        public void HideFilePermissionsSummary()
        {
            PromptSettings.FilePermissionsShowFilterSummary = false;
            RaisePropertyChanged(() => FilePermissionsReportFilterSummaryVisibility);
        }

        public void HideSharePermissionsSummary()
        {
            PromptSettings.SharePermissionsShowFilterSummary = false;
            RaisePropertyChanged(() => ShareReportFilterSummaryVisibility);
        }

        public static void VisitWebsite()
        {
            if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsite))
            {
                ErrorReporter.DisplayWindowsForDefaultBrowserNotSet();
            }
        }

        public void SelectTab(int tabIndex)
        {
            SelectedTabIndex = tabIndex;
        }

        public static void ShowHelpSearch()
        {
            HelpLauncher.ShowSearch();
        }

        public static void ShowHelpContents()
        {
            HelpLauncher.ShowContents();
        }

        public static void ShowGettingStarted()
        {
            HelpLauncher.ShowTopic("htm" + "\\" + "Gettingstarted" + "\\" + "HowObteLorPermissionsReporterWorks.htm");
        }

        public static void ShowGlobalOptions()
        {
            new GlobalOptionsDialog{ Owner = Application.Current.MainWindow }.ShowDialog();
        }
        #endregion

        #region Error Handling

        /// <summary>
        /// Sets _expandingError while the modal errors dialog is open; the finally block clears it
        /// even if the dialog throws.
        /// </summary>
        public void ShowErrorsDialog()
        {
            try
            {
                _expandingError = true;
                new ErrorsDialog { Owner = Application.Current.MainWindow }.ShowDialog();
            }
            finally
            {
                _expandingError = false;
            }
        }

        #endregion

        #endregion
        #region START SCAN - WORKER

        /// <summary>
        /// Opens the run dialog on its first tab and asks it to start a run; ShowRunSummary opens
        /// tab 6 without starting one.
        /// </summary>
        public void RunScan()
        {
            ShowRunDialog(true, 0);
        }

        public void ShowRunSummary()
        {
            ShowRunDialog(6);
        }

        public void ShowRunDialog(int tabSelectIndex)
        {
            ShowRunDialog(false, tabSelectIndex);
        }

        /// <summary>
        /// After the modal dialog closes, the project may have changed or a scan may have started,
        /// so the welcome panel, title, filter summaries, dirty flags and counts are re-raised.
        /// Returns the dialog result.
        /// </summary>
        public bool? ShowRunDialog(bool startRun, int tabSelectIndex)
        {
            bool? returnValue = new RunScanDialog(startRun, tabSelectIndex) { Owner = Application.Current.MainWindow }.ShowDialog();

            RaisePropertyChanged(() => WelcomeVisibility);
            RaisePropertyChanged(() => WindowTitle);
            RaisePropertyChanged(() => FilePermissionsReportFilterSummary);
            RaisePropertyChanged(() => SharePermissionsReportFilterSummary);
            RaisePropertyChanged(() => IsProjectDirty);
            RaisePropertyChanged(() => IsProjectDirtyAndIdle);
            HandleNewVersionFlagsChanged();
            return returnValue;
        }

        /// <summary>
        /// Starting from the UI command enforces the license; the command-line paths call
        /// StartScan(false).
        /// </summary>
        private void StartScan()
        {
            StartScan(true);
        }

        /// <summary>
        /// Must be called on the UI thread: the completion continuation is scheduled on the current
        /// synchronization context so HandleRunCompleted can update bindings. The project's scan
        /// filter rule group is installed before the run, or any filter is cleared when the project
        /// filter is off.
        /// </summary>
        public void StartScan(bool enforceLicense)
        {
            Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_RESET_FOLDER_LIST_BUTTONS_AND_HELPER_TEXT));
            Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_CLEAR_DATA_BEFORE_RUN));
            Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_FILTERS_SET));
            
            if (Project.Instance.ProjectFilterEnabled)
            {
                ReportDataSource.Instance.SetScanFilterRuleGroup(Project.Instance.ScanFilterRuleGroup);
            }
            else
            {
                ReportDataSource.Instance.ClearFilter();
            }

            ScanEngine.Instance
                .StartRun(Project.Instance, enforceLicense)
                .ContinueWith(HandleRunCompleted, TaskScheduler.FromCurrentSynchronizationContext());

            // The first refresh passes clearErrors true so the running flags, progress bar and
            // filter status update immediately instead of after the first two-second tick.
            RefreshUIEvent(true, false);
            _stateTimer.Start();
        }

        /// <summary>
        /// Offers to show the error log after a scan. It returns without prompting when the errors
        /// dialog is already open, when the user has turned the prompt off, or when the main window
        /// is missing or not loaded. Ticking the verification box turns the prompt off for later
        /// scans.
        /// </summary>
        private void ExpandErrorLogOption()
        {
            if (_expandingError)
            {
                return;
            }

            if (!PromptSettings.ShowErrorPrompt)
            {
                return;
            }

            if (Application.Current.MainWindow == null || !Application.Current.MainWindow.IsLoaded)
            {
                return;
            }

            TaskDialogResult result = TaskDialog.Show(new TaskDialogOptions
            {
                Owner = Application.Current.MainWindow,
                CommonButtons = TaskDialogCommonButtons.YesNo,
                Title = "Errors and Warnings",
                MainInstruction = "The scan completed with errors or warnings.",
                Content = "Would you like to view the errors and warnings now?",
                MainIcon = VistaTaskDialogIcon.Warning,
                VerificationText = "Do not show this message again"
            });

            if (result.Result == TaskDialogSimpleResult.Yes)
            {
                ShowErrorsDialog();
            }

            if (result.VerificationChecked == true)
            {
                PromptSettings.ShowErrorPrompt = false;
            }
        }

        /// <summary>
        /// Re-raises the five report count properties after the report collections change.
        /// </summary>
        private void HandleNewVersionFlagsChanged()
        {
            RaisePropertyChanged(() => FolderNodeCount);
            RaisePropertyChanged(() => FileNodeCount);
            RaisePropertyChanged(() => OwnerCount);
            RaisePropertyChanged(() => AllPermissionsCount);
            RaisePropertyChanged(() => SharePermissionsCount);
        }

        #endregion
        #region REFRESH UI

        /// <summary>
        /// Stops the timer so refreshes do not overlap, then re-raises progress text, counters and
        /// elapsed time on every call. The run-state properties are raised only when a run starts
        /// or ends. Owners are raised when the tree map is visible or the run starts or ends. The
        /// finally block restarts the timer unless the run has completed.
        /// </summary>
        private void RefreshUIEvent(bool clearErrors, bool isRunCompleted)
        {
            try
            {
                _stateTimer.Stop();

                if (clearErrors | isRunCompleted)
                {
                    RaisePropertyChanged(() => WelcomeVisibility);
                    RaisePropertyChanged(() => IsRunning);
                    RaisePropertyChanged(() => IsNotRunning);
                    RaisePropertyChanged(() => IsNotRunningAndHasData);
                    RaisePropertyChanged(() => ProgressBarVisibility);
                    RaisePropertyChanged(() => ScanFilterStatus);
                    RaisePropertyChanged(() => IsScanFilterEngaged);
                }

                RaisePropertyChanged(() => StatusBarText);
                RaisePropertyChanged(() => FolderCountString);
                RaisePropertyChanged(() => FileCountString);
                RaisePropertyChanged(() => ErrorCountString);
                RaisePropertyChanged(() => HasErrors);
                RaisePropertyChanged(() => ElapsedTime);
                HandleNewVersionFlagsChanged(); // updates ancillary objects dependent on upper level collections.
                if (TreeMapVisible | isRunCompleted | clearErrors)
                {
                    RaisePropertyChanged(() => OwnersCollectionView);
                }
                // The expand and after-scan notifications are sent only for the final refresh, not
                // for every tick.
                if (isRunCompleted)
                {
                    Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_EXPAND_FOLDER_TREE));
                    Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_AFTER_SCAN_COMPLETED));
                }
            }
            finally
            {
                if (!isRunCompleted)
                {
                    _stateTimer.Start();
                }
            }
        }
        #endregion
        #region CANCEL

        public static void CancelScan()
        {
            ScanEngine.Instance.Cancel();
        }
        #endregion
        #region PROJECT

        public void LoadProject(string path)
        {
            Project.Instance.LoadProject(path);
            Rebind();
        }

        /// <summary>
        /// A null or empty path opens a file dialog; cancelling it leaves the path empty and
        /// returns. If loading fails, the path is removed from the recent-path history and an error
        /// dialog is shown, except for out-of-memory errors.
        /// </summary>
        public void OpenProject(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                Microsoft.Win32.OpenFileDialog openDlg = new Microsoft.Win32.OpenFileDialog
                {
                    DefaultExt = ProjectFileManager.AppFileExtension,
                    Filter = GlobalStrings.ProjectFileFilter
                };

                bool? result = openDlg.ShowDialog();

                if (result == true)
                {
                    string filename = openDlg.FileName;
                    if (!string.IsNullOrEmpty(filename))
                    {
                        path = openDlg.FileName;
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            try
            {
                LoadProject(path);
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                AppState.Instance.RemovePathHistory(path);
                DialogService.ShowError("Unable to open " + GlobalStrings.ApplicationName + " project.\n\n" + e.Message, null, null, null);
            }

        }

        /// <summary>
        /// Asks for a path when the project has none or when Save As is requested. The suggested
        /// name is a fixed default for Save As or when no earlier path is stored, otherwise the
        /// file name of the last stored project path. Save errors are shown as dialogs.
        /// </summary>
        public void SaveProject(bool saveAs)
        {
            try
            {
                string path = Project.Instance.ProjectPath;
                
                if (string.IsNullOrEmpty(Project.Instance.ProjectPath) | saveAs)
                {
                    string projectFileName = string.IsNullOrEmpty(PromptSettings.ProjectPath) | saveAs ? "obteLor App Project" : Path.GetFileName(PromptSettings.ProjectPath);
                    Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog
                    {
                        FileName = projectFileName,
                        DefaultExt = ProjectFileManager.AppFileExtension,
                        Filter = GlobalStrings.ProjectFileFilter
                    };

                    path = string.Empty;
                    bool? result = saveDlg.ShowDialog();
                    if (result == true)
                    {
                        string filename = saveDlg.FileName;
                        if (!string.IsNullOrEmpty(filename))
                        {
                            path = saveDlg.FileName;
                        }
                    }
                }

                // When the dialog is cancelled, nothing is saved.
                if (!string.IsNullOrEmpty(path))
                {
                    Project.Instance.SaveProject(path);
                    RaisePropertyChanged(() => WindowTitle);
                    RaisePropertyChanged(() => PathHistory);
                    RaisePropertyChanged(() => IsProjectDirty);
                    RaisePropertyChanged(() => IsProjectDirtyAndIdle);
                    Messenger.Default.Send(new NotificationMessage(this, Messages.REFRESH_GRID_COLUMNS_MAIN_VIEW_MODEL));
                }
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                DialogService.ShowError("Unable to save " + GlobalStrings.ApplicationName + " project.\n\n" + e.Message, null, null, null);
            }
        }

        /// <summary>
        /// Built from the license check on every read, for example "Name Version : " + the
        /// sentencified license type + " Ready" or " Expired", followed by " : [file.ext]" when the
        /// project has a path.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                LicenseType licenseType;
                bool evaluationExpired;
                int licenseDays;

                LicenseGate.ValidateLicenseKeyEvaluationPeriod(out licenseType, out evaluationExpired, out licenseDays);

                string title = GlobalStrings.ApplicationNameWithVersion + " : " + StringHelper.Sentencify(licenseType.ToString());
                title += evaluationExpired ? " Expired" : " Ready";

                if (!string.IsNullOrEmpty(Project.Instance.ProjectPath))
                {
                    title += " : [" + Path.GetFileName(Project.Instance.ProjectPath) + "]";
                }
                return title;

            }

        }

        #endregion
        #region EXPORT

        private static void ShowExportDialog()
        {
            new ExportDialog { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        /// <summary>
        /// The export format comes from the path's extension and an unknown extension throws, which
        /// the batch loop logs per path. Only checked columns are passed, and the include flags
        /// choose which report sections are written.
        /// </summary>
        private static void ExportReport(string path, ExportOptionsViewModel exportOptions)
        {
            string extension = Path.GetExtension(path);
            ReportExporter.ExportFileFormat exportFileFormat = ReportExporter.GetExportFileFormat(extension);
            if (exportFileFormat == ReportExporter.ExportFileFormat.Unknown)
            {
                throw new Exception("The file extension \"" + extension + "\" is not a supported export format.");
            }

            ReportExporter reportExporter = new ReportExporter(
                exportOptions.FolderPermissionsColumns.Where(column => column.IsChecked),
                exportOptions.FilePermissionsColumns.Where(column => column.IsChecked),
                exportOptions.SharePermissionsColumns.Where(column => column.IsChecked),
                exportOptions.OwnerReportColumns.Where(column => column.IsChecked));

            reportExporter.Export(path, exportFileFormat, exportOptions.IncludeFolderData, exportOptions.IncludeOwnerData, exportOptions.IncludeFilePermissionsData, exportOptions.IncludeFilePermissionsDiffData, exportOptions.IncludeSharePermissionsData, exportOptions.IncludeMemberData, exportOptions.HTMLExportMode, exportOptions.IncludeEventLogData);
        }

        #endregion
        #region Compare

        private static void CompareReports()
        {
            if (IsValidLicense(LanguageResources.License_Compare_Action_Type))
            {
                CompareDialog compareDialog = new CompareDialog { Owner = Application.Current.MainWindow };
                compareDialog.ShowDialog();
            }
        }

        #endregion
        #region Import

        /// <summary>
        /// IsImporting hides the welcome panel while the import dialog is open. A true result
        /// triggers the end-of-run refresh, because imported data replaces the report just as a
        /// completed scan does. The finally block resets the flag even if the dialog throws.
        /// </summary>
        private void HandleImportProjectCommand()
        {
            if (IsValidLicense(LanguageResources.License_Import_Action_Type))
            {
                try
                {
                    IsImporting = true;
                    RaisePropertyChanged(() => WelcomeVisibility);
                    ImportDialog importDialog = new ImportDialog { Owner = Application.Current.MainWindow };
                    bool? result = importDialog.ShowDialog();
                    if (result == true)
                    {
                        RefreshUIEvent(false, true);
                    }
                }
                finally
                {
                    IsImporting = false;
                    RaisePropertyChanged(() => WelcomeVisibility);
                }
            }
        }

        #endregion
        #region CommandLineHelp

        private static void HandleCommandLineHelpCommand()
        {
            HelpLauncher.ShowTopic("txt" + "\\" + "CommandLineArguments.txt");
        }

        private static void HandleFilterHelpCommand()
        {
            HelpLauncher.ShowTopic("txt" + "\\" + "FilterHelp.txt");
        }


        #endregion
        #region License

        public void ShowLicense()
        {
            ShowLicense(Application.Current.MainWindow, false);
        }

        /// <summary>
        /// Opening the license dialog hides the update panel. Only a true result refreshes the
        /// title and trial offer, since the license may then have changed.
        /// </summary>
        public void ShowLicense(Window owner, bool enableTrialLicenseKey)
        {
            if (IsNewVersionAvailable)
            {
                IsNewVersionAvailable = false;
            }

            NotificationDialog dlg = new NotificationDialog(enableTrialLicenseKey) { Owner = owner };
            
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                RaisePropertyChanged(() => WindowTitle);
                RaisePropertyChanged(() => TrialOfferVisibility);
            }
        }
        #endregion
        #region Check For New Version

        /// <summary>
        /// Proxy settings are read on the UI thread, and the version lookup's continuation is
        /// scheduled back onto it so the update flags can raise property changes.
        /// </summary>
        private void CheckForNewVersion()
        {
            bool useWebProxy = GlobalSettings.Instance.EnableWebProxy;
            string proxyAddress = GlobalSettings.Instance.ProxyAddress;
            int proxyPort = GlobalSettings.Instance.ProxyServerPort;
            string proxyUsername = GlobalSettings.Instance.ProxyUsername;
            string proxyPassword = GlobalSettings.Instance.ProxyPassword;

            VersionHelper.GetLatestVersion(System.Threading.CancellationToken.None, useWebProxy, proxyAddress, proxyPort, proxyUsername, proxyPassword).ContinueWith(HandleCallBackFromCheckForNewVersion, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The setter always raises both notifications, even when the value is unchanged.
        /// </summary>
        public bool IsNewVersionAvailable
        {
            get => _isNewVersionAvailable;

            set
            {
                _isNewVersionAvailable = value;
                RaisePropertyChanged(() => IsNewVersionAvailable);
                RaisePropertyChanged(() => NewVersionVisibility);
            }
        }

        public bool IsNewVersionUpgradeFree
        {
            get => _isNewVersionUpgradeFree;

            set
            {
                _isNewVersionUpgradeFree = value;
                RaisePropertyChanged(() => IsNewVersionUpgradeFree);
                RaisePropertyChanged(() => UpgradeFreeString);
                RaisePropertyChanged(() => UpgradeActionString);
            }
        }

        public string UpgradeFreeString => IsNewVersionUpgradeFree ? "Unlock " : string.Empty;
        
        public string UpgradeActionString => IsNewVersionUpgradeFree ? string.Empty : "Upgrade ";

        public Visibility NewVersionVisibility => !_isNewVersionAvailable ? Visibility.Collapsed : Visibility.Visible;      

        /// <summary>
        /// task.Result is read inside LanguageUtils.IgnoreErrors, so a faulted or failed lookup
        /// throws there. A newer version counts as a free upgrade when the license is free or the
        /// major version matches; for example, running 3.1 with 3.2 available and a licensed major
        /// version of 3 gives a free upgrade. If the license cannot be read, the upgrade is treated
        /// as free.
        /// </summary>
        private void HandleCallBackFromCheckForNewVersion(Task<Version> task)
        {
            LanguageUtils.IgnoreErrors(() =>
            {
                Version latestVersionLicensed = task.Result;

                if (Assembly.GetExecutingAssembly().GetName().Version < latestVersionLicensed)
                {
                    try
                    {
                        LicenseInfo licenseInfo = new LicenseInfo(GlobalSettings.Instance.License, false, false);
                        IsNewVersionUpgradeFree = licenseInfo.IsFreeLicense || latestVersionLicensed.Major == licenseInfo.MajorVersionLicensed;
                    }
                    catch (Exception ex) when (!(ex is OutOfMemoryException))
                    {
                        IsNewVersionUpgradeFree = true;
                    }
                    
                    IsNewVersionAvailable = true;
                }
            });
        }

        #endregion
        #region Command Wrappers

        /// <summary>
        /// These wrappers pass each action to LanguageUtils.ExecIfTrue with a run-state condition,
        /// so project, export, compare and options actions are tied to the scan not running, cancel
        /// to a running scan, and the errors dialog to logged errors.
        /// </summary>
        private void EditProject(int pageIndex)
        {
            LanguageUtils.ExecIfTrue(() => ShowRunDialog(pageIndex), () => IsNotRunning);
        }

        private void HandleLoadProject(string path)
        {
            LanguageUtils.ExecIfTrue(() => OpenProject(path), () => IsNotRunning);            
        }

        private void ExportProject(bool saveAs)
        {
            LanguageUtils.ExecIfTrue(() => SaveProject(saveAs), () => IsNotRunning);
        }

        private void HandleCancel()
        {
            LanguageUtils.ExecIfTrue(CancelScan, () => IsRunning);
        }

        private void HandleRunCommand()
        {
            LanguageUtils.ExecIfTrue(StartScan, () => IsNotRunning);
        }

        private void HandleErrorsCommand()
        {
            LanguageUtils.ExecIfTrue(ShowErrorsDialog, () => HasErrors);
        }

        private void HandleExportCommand()
        {
            LanguageUtils.ExecIfTrue(ShowExportDialog, () => IsNotRunning);
        }

        private void HandleCompareCommand()
        {
            LanguageUtils.ExecIfTrue(CompareReports, () => IsNotRunning);
        }

        private void HandleGlobalOptionsCommand()
        {
            LanguageUtils.ExecIfTrue(ShowGlobalOptions, () => IsNotRunning);
        }

        private void HandleEditPostScanFiltersCommand()
        {
            LanguageUtils.ExecIfTrue(ShowScanFilterDialog, () => IsNotRunning);
        }

        private void HandleCloseUpdatePanelCommand()
        {
            IsNewVersionAvailable = false;
        }

        private void ExecuteEditScanFilterRulesCommand()
        {
            LanguageUtils.ExecIfTrue(ShowRunSummary, () => IsNotRunning);
        }

        #endregion
        #region Events

        private void HandleStateTimerEvent(object sender, EventArgs e)
        {
            RefreshUIEvent(false, false);
        }

        /// <summary>
        /// Handles three notifications: title refresh, show license and show scan filter. Showing
        /// the filter needs a license check and existing report data; in an interactive session
        /// with no data, an Exception is sent through the messenger instead of opening the dialog.
        /// </summary>
        private void HandleNotificationMessage(NotificationMessage message)
        {
            string notification = message.Notification;

            if (notification == Messages.MAINVM_REFRESH_WINDOW_TITLE)
            {
                RaisePropertyChanged(() => WindowTitle);
            }
            else if (notification == Messages.MAINVM_SHOW_LICENSE)
            {
                ShowLicense();
            }
            else if (notification == Messages.MAINVM_SHOW_SCAN_FILTER)
            {
                if (IsValidLicense(LanguageResources.License_Export_Action_Type))
                {
                    if (!HasData && Environment.UserInteractive)
                    {
                        Messenger.Default.Send(new Exception("There is no report data to filter. Run a scan first."));
                        return;
                    }

                    ResetAndShowScanFilter();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after the scan task ends. It stops polling, does the final refresh
        /// and sends the before-completed notification, then runs the command-line export phase
        /// unless the scan was cancelled. The error prompt appears only for an interactive,
        /// non-batch, non-cancelled run with errors. Any exception except out-of-memory is logged,
        /// not thrown.
        /// </summary>
        private void HandleRunCompleted(Task task)
        {
            try
            {
                _stateTimer.Stop();
                RefreshUIEvent(false, true);

                Messenger.Default.Send(new NotificationMessage(this, Messages.MAINVM_BEFORE_RUN_COMPLETED));

                if (!ScanEngine.Instance.IsCanceled)
                {
                    ProcessCommandLine(true);
                }

                if (Environment.UserInteractive && !ProjectGuard.Instance.IsBatchMode() &&
                    !ScanEngine.Instance.IsCanceled && Logger.Instance.HasErrors())
                {
                    ExpandErrorLogOption();
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Logger.Instance.AddError(ex, string.Empty);
            }
        }

        #endregion
    }
}
