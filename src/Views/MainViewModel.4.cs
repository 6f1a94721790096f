/*
 * Drives the app's main window by exposing state from shared singletons (ReportDataStore,
 * ScanService, Project, Logger and the settings classes) as bindable properties, and by wiring its
 * actions to RelayCommand instances created in the constructor. A scan goes through StartScan: it
 * applies or clears the project's scan filter, runs ScanService asynchronously and starts a
 * two-second DispatcherTimer whose ticks call UpdateScanStatus until OnScanCompleted runs on the
 * captured synchronization context. Command-line handling goes through ProcessCommandLine at two
 * points. It runs first about 250 ms after construction to compare reports, load a project or take
 * a folder argument. It runs again after an uncancelled scan to export, email and prune reports.
 * Other views exchange NotificationMessage texts with this class through the MvvmLight Messenger,
 * both sending and receiving.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using Microsoft.Win32;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using Rebex.IO.Compression;
using TaskDialogInterop;
using Telerik.Windows.Data;

namespace Views
{
    /// <summary>
    /// The app's primary window.
    /// </summary>
    public sealed class MainViewModel : PermissionsReporter.ViewModel.ViewModelBase
    {
        /// <summary>
        /// Used to refresh the app UI during a scan to make sure that the data is shown properly.
        /// </summary>
        private readonly DispatcherTimer dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = new TimeSpan(0, 0, 0, 0, 2000) };
        /// <summary>
        /// Backing field for IsNewVersionAvailable. CompareVersion sets it when a newer release is
        /// reported. It is cleared when the update panel is closed or when the update dialog is
        /// opened.
        /// </summary>
        private bool isNewVersionAvailable;
        /// <summary>
        /// Backing field for IsNewVersionUpgradeFree. It selects the wording of the update panel
        /// and whether NewVersionInfoCommandExecute opens the download page or the upgrade page.
        /// </summary>
        private bool isNewVersionUpgradeFree;
        /// <summary>
        /// True while the errors dialog is shown.
        /// </summary>
        private bool isErrorsDialogOpen;
        /// <summary>
        /// Index of the selected report tab. Values 0 to 4 map to the folder tree, folder list,
        /// file list, owner map and share report flags below. Any other value leaves all five flags
        /// false.
        /// </summary>
        private int selectedtabIndex;
        /// <summary>
        /// While true, each timer refresh during a scan also re-raises OwnersCollectionView, so the
        /// owner map keeps up with incoming data. When false, the owner view is raised only at scan
        /// start and end.
        /// </summary>
        private bool treeMapVisible;
        /// <summary>
        /// Cached selections. They are written only through SelectedColorThemeName and
        /// SelectedFontSize, which also apply and persist them.
        /// </summary>
        private string? selectedColorThemeName;
        private EnumMemberViewModel? selectedFontSize;
        /// <summary>
        /// True only while the import dialog is open. It keeps WelcomeVisibility collapsed even
        /// when no data has been loaded yet.
        /// </summary>
        private bool isImporting;
        /// <summary>
        /// Backing fields for the command properties below. The constructor assigns all of them, so
        /// none is null once construction ends.
        /// </summary>
        private RelayCommand newProject;
        private RelayCommand<int> editProject;
        private RelayCommand<string> loadProject;
        private RelayCommand<bool> saveProject;
        private RelayCommand cancel;
        private RelayCommand exitCommand;
        private RelayCommand run;
        private RelayCommand errorsCommand;
        private RelayCommand exportCommand;
        private RelayCommand importCommand;
        private RelayCommand compareCommand;
        private RelayCommand globalOptionsCommand;
        private RelayCommand helpContentsCommand;
        private RelayCommand getHelpGettingStartedCommand;
        private RelayCommand helpSearchCommand;
        private RelayCommand hideFilePermissionsReportFilterSummaryCommand;
        private RelayCommand hideSharePermissionsReportFilterSummaryCommand;
        private RelayCommand<int> selectTabCommand;
        private RelayCommand visitWebsite;
        private RelayCommand aboutCommand;
        private RelayCommand commandLineHelpCommand;
        private RelayCommand filterHelpCommand;
        private RelayCommand licenseCommand;
        private RelayCommand schedulerCommand;
        private RelayCommand resetFiltersCommand;
        private RelayCommand editPostScanFiltersCommand;
        private RelayCommand closeUpdatePanelCommand;
        private RelayCommand newVersionInfoCommand;
        private RelayCommand showTrialLicenseOfferCommand;
        private RelayCommand setScanFilterCommand;
        /// <summary>
        /// Returns the folder nodes of the analysis.
        /// </summary>
        public ObservableCollection<FolderNode> FolderNodes => ReportDataStore.Instance.FolderNodes;
        /// <summary>
        /// Returns the share ACL report.
        /// </summary>
        public ObservableCollection<ShareSecurityEntry> ShareSecurityEntries => ReportDataStore.Instance.ShareSecurityEntries;
        /// <summary>
        /// Returns the owner collection.
        /// </summary>
        public ICollection<OwnerData> OwnersCollectionView => ReportDataStore.Instance.GetOwnersCollectionView();
        /// <summary>
        /// For XAML
        /// </summary>
        public string AnalysisInProgress => GlobalStrings.AnlysisInProgress;
        /// <summary>
        /// Returns true while an import is in progress.
        /// </summary>
        public bool IsImporting
        {
            // The setter raises no change notification, so code that changes IsImporting raises
            // WelcomeVisibility itself, as ImportReport does before and after the dialog.
            get => isImporting;
            set => isImporting = value;
        }

        /// <summary>
        /// Returns true if no analysis is in progress.
        /// </summary>
        public bool IsNotRunning => !IsRunning;
        /// <summary>
        /// Is analysis running.
        /// </summary>
        public bool IsRunning => ScanService.Instance.IsRunning;
        /// <summary>
        /// Returns true if at least one entity is in the folder node collection.
        /// </summary>
        public bool HasData => ReportDataStore.Instance.HasData;
        /// <summary>
        /// True only when no scan runs and the store has data. UpdateScanStatus raises it whenever
        /// a scan starts or ends, because both of its inputs can change then.
        /// </summary>
        public bool IsNotRunningAndHasData => IsNotRunning && HasData;
        /// <summary>
        /// Returns text for display in the status bar.
        /// </summary>
        public string StatusBarText
        {
            get
            {
                // Once idle, a cancelled scan shows "Ready". Otherwise the text reflects
                // ScannerExitCode: an exit code of 3 gives "Last scan had 3 error(s)" and 0 gives
                // "Last scan had no errors". Any running scan shows the wait message regardless of
                // cancellation.
                if (IsNotRunning)
                {
                    if (!ScanService.Instance.IsCancelled)
                    {
                        if (ScanService.Instance.ScannerExitCode != 0)
                        {
                            return $"Last scan had {ScanService.Instance.ScannerExitCode} error(s)";
                        }
                        return "Last scan had no errors";
                    }
                    return "Ready";
                }
                return "Please wait while scan is in progress";
            }
        }
        /// <summary>
        /// Path analysis folder count.
        /// </summary>
        /// <returns></returns>
        public string FolderCountString => $"Folders: {ScanService.Instance.PathAnalysisCount}";
        /// <summary>
        /// Security file count.
        /// </summary>
        /// <returns></returns>
        public string FileCountString => $"Files: {ScanService.Instance.SecurityAnalysisCount}";
        /// <summary>
        /// Security analysis error count.
        /// </summary>
        public string ErrorCountString => $"Errors: {Logger.Instance.LogEntries.Count}";
        /// <summary>
        /// True if log contains entries.
        /// </summary>
        public bool HasErrors => Logger.Instance.LogEntries.Count > 0;
        /// <summary>
        /// Returns elapsed time of analysis.
        /// </summary>
        public string ElapsedTime => DateTimeHelper.TimeSpanShortFormat(ScanService.Instance.ElapsedTime);
        /// <summary>
        /// The progress bar that is displayed while analysis is running.
        /// </summary>
        public Visibility ProgressBarVisibility => IsRunning switch
        {
            true => Visibility.Visible,
            false => Visibility.Collapsed
        };

        /// <summary>
        /// Controls visibility of the Getting Started screen.
        /// </summary>
        /// <returns></returns>
        public Visibility WelcomeVisibility => (HasData || IsRunning || IsImporting) switch
        {
            true  => Visibility.Collapsed,
            false => Visibility.Visible
        };
        /// <summary>
        /// Returns folder path history collection.
        /// </summary>
        public ObservableCollection<string> PathHistory => PathHistoryStore.Instance.PathHistory;
        /// <summary>
        /// Analysis scan filter is engaged.
        /// </summary>
        public bool IsScanFilterEngaged => ReportDataStore.Instance.IsProjectFilterEngaged();
        /// <summary>
        /// Returns visibility of filter indicator.
        /// </summary>
        public string ScanFilterStatus => IsScanFilterEngaged switch
        {
            false => "OFF",
            _ => "ON"
        };
        /// <summary>
        /// Returns total number of subfolders, recursively.
        /// </summary>
        /// <returns></returns>
        public int FolderNodeCount => ReportDataStore.Instance.FolderNodes.FirstOrDefault()?.FullSubfolderCount ?? 0;
        /// <summary>
        /// Returns total number of files.
        /// </summary>
        /// <returns></returns>
        public int FileNodeCount => ReportDataStore.Instance.GetFileNodeCount();
        /// <summary>
        /// Returns total number of owner entries in analysis.
        /// </summary>
        public int OwnerCount => ReportDataStore.Instance.GetOwnersCollectionView().Count;
        /// <summary>
        /// Returns the total number of permission entries in the analysis. Some files may have more than one permission entry.
        /// </summary>
        /// <returns></returns>
        public int AllPermissionsCount => ReportDataStore.Instance.GetAllPermissionsCount();
        /// <summary>
        /// Returns file share permissions count.
        /// </summary>
        public int SharePermissionsCount => ReportDataStore.Instance.ShareSecurityEntries.Count;
        /// <summary>
        /// Page size of grids.
        /// </summary>
        public int GridPageSize => GlobalSettings.Instance.GridPageSize;
        /// <summary>
        /// Returns grid page button count.
        /// </summary>
        public int GridPageNumericButtonCount => GlobalSettings.Instance.GridPageButtonNumericCount;
        /// <summary>
        /// Returns the file permissions report filter summary.
        /// </summary>
        public string FilePermissionsReportFilterSummary => Project.Instance.FilePermissionsReportFilterSummary;
        /// <summary>
        /// Returns the share permissions report filter summary.
        /// </summary>
        public string SharePermissionsReportFilterSummary => Project.Instance.SharePermissionsFilterSummary;
        /// <summary>
        /// Returns whether or not the file permissions report filter summary should be visible.
        /// </summary>
        /// <returns></returns>
        public Visibility FilePermissionsReportFilterSummaryVisibility => PromptSettings.ShowFilePermissionFilterSummary ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Returns whether or not the share permissions report filter summary should be visible.
        /// </summary>
        /// <returns></returns>
        public Visibility ShareReportFilterSummaryVisibility => PromptSettings.ShowShareFilterSummary ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Returns true if folder tree tab is selected.
        /// </summary>
        public bool IsFolderTreeSelected => SelectedTabIndex == 0;
        /// <summary>
        /// Returns true if folder list tab is selected.
        /// </summary>
        public bool IsFolderListSelected => SelectedTabIndex == 1;
        /// <summary>
        /// Returns true if file list tab is selected.
        /// </summary>
        public bool IsFileListSelected => SelectedTabIndex == 2;
        /// <summary>
        /// Returns true if owner map tab is selected.
        /// </summary>
        public bool IsOwnerMapSelected => SelectedTabIndex == 3;
        /// <summary>
        /// Returns true id share report is selected in case user switches tabs back and forth while scan is running.
        /// </summary>
        public bool IsShareReportSelected => SelectedTabIndex == 4;
        /// <summary>
        /// Returns true if user data has been modified.
        /// </summary>
        public bool IsProjectDirty => Project.Instance.IsDirty;
        /// <summary>
        /// Returns true if idle, and project is modified,
        /// </summary>
        public bool IsProjectDirtyAndIdle => IsProjectDirty && IsNotRunning;
        /// <summary>
        /// Returns visibility of trial license offers.
        /// </summary>
        public Visibility TrialOfferVisibility => MessageBoxHelper.IsTrialLicense() switch
        {
            false => Visibility.Collapsed,
            true  => Visibility.Visible,
        };

        /// <summary>
        /// Font size choices taken once from AppearanceSettings at construction.
        /// SetGlobalOptionPropertyValues picks the entry that matches the saved size, falling back
        /// to Normal.
        /// </summary>
        public IList<EnumMemberViewModel> FontSizes { get; } = AppearanceSettings.Instance.FontSizes;

        public EnumMemberViewModel? SelectedFontSize
        {
            get => selectedFontSize;
            // A null value is ignored, so a binding that clears its selection cannot unset the
            // font. A new value is applied to the appearance first, then stored in PromptSettings,
            // and only then raised.
            set
            {
                //Should not set and update ThemeName to null so we need to check for null value.
                if (selectedFontSize != value && value != null)
                {
                    selectedFontSize = value;
                    AppearanceSettings.SetFontSize((AppearanceSettings.FontSize)selectedFontSize.Value);
                    // Persisting the size is wrapped in LanguageUtils.IgnoreErrors, so the
                    // appearance change above has already happened whatever this step does.
                    LanguageUtils.IgnoreErrors(() => PromptSettings.ProjectFontSize = (AppearanceSettings.FontSize)selectedFontSize.Value, default(AppearanceSettings.FontSize));
                    this.RaisePropertyChanged(() => SelectedFontSize);
                }
            }
        }

        /// <summary>
        /// Theme names read once from AppearanceSettings. The first entry is the fallback when the
        /// saved theme is not in the list.
        /// </summary>
        public IList<string> ColorThemeNames { get; } = AppearanceSettings.Instance.GetColorTheme();

        public string? SelectedColorThemeName
        {
            get => selectedColorThemeName;
            set
            {
                // Same pattern as SelectedFontSize. Null and unchanged values are skipped, the
                // theme is applied through AppearanceSettings, then it is saved to PromptSettings
                // and raised.
                if (selectedColorThemeName != value && value != null)
                {
                    selectedColorThemeName = value;
                    AppearanceSettings.Instance.SelectTheme(selectedColorThemeName);
                    LanguageUtils.IgnoreErrors(() => PromptSettings.ColorThemeName = selectedColorThemeName, (string?)null);
                    this.RaisePropertyChanged(() => SelectedColorThemeName);
                }
            }
        }

        /// <summary>
        /// Resolved from the SimpleIoc container on every read, so an IDialogService must be
        /// registered before any error path here shows a dialog.
        /// </summary>
        public IDialogService DialogService => SimpleIoc.Default.GetInstance<IDialogService>();
        public int SelectedTabIndex
        {
            get => selectedtabIndex;

            set
            {
                // Setting the same index raises nothing. A new index also raises all five
                // Is...Selected flags, because each of them is computed from this value.
                if (selectedtabIndex != value)
                {
                    selectedtabIndex = value;
                    RaisePropertyChanged(() => SelectedTabIndex);
                    RaisePropertyChanged(() => IsFolderTreeSelected);
                    RaisePropertyChanged(() => IsFolderListSelected);
                    RaisePropertyChanged(() => IsFileListSelected);
                    RaisePropertyChanged(() => IsOwnerMapSelected);
                    RaisePropertyChanged(() => IsShareReportSelected);
                }
            }
        }

        public bool TreeMapVisible
        {
            get => treeMapVisible;

            set
            {
                if (treeMapVisible != value)
                {
                    treeMapVisible = value;
                    RaisePropertyChanged(() => TreeMapVisible);
                    // When the owner map becomes visible during a scan, the owner view is raised
                    // right away instead of waiting up to two seconds for the next timer tick.
                    if (treeMapVisible && IsRunning)
                    {
                        RaisePropertyChanged(() => OwnersCollectionView);
                    }
                }
            }
        }

        /// <summary>
        /// Create new project
        /// </summary>
        /// 
        #region Command Properties

        public RelayCommand NewProjectCommand
        {
            // Each command property is a plain get/set over its backing field. Replacing one
            // changes what the bound control runs, and no change notification is raised.
            get => newProject;
            set => newProject = value;
        }

        /// <summary>
        /// Edit project
        /// </summary>
        public RelayCommand<int> EditProjectCommand
        {
            get => editProject;
            set => editProject = value;
        }
        /// <summary>
        /// Load last selected project
        /// </summary>
        public RelayCommand<string> LoadProjectCommand
        {
            get => loadProject;
            set => loadProject = value;
        }
        /// <summary>
        /// Save project.
        /// </summary>
        public RelayCommand<bool> SaveProjectCommand
        {
            get => saveProject;
            set => saveProject = value;
        }

        /// <summary>
        /// Cancel scanning.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get => cancel;
            set => cancel = value;
        }

        /// <summary>
        /// Setup exit from application
        /// </summary>
        public RelayCommand ExitCommand
        {
            get => exitCommand;
            set => exitCommand = value;
        }

        /// <summary>
        /// Runs analysis.
        /// </summary>
        public RelayCommand RunCommand
        {
            get => run;
            set => run = value;
        }

        /// <summary>
        /// Command to view errors.
        /// </summary>
        public RelayCommand ErrorsCommand
        {
            get => errorsCommand;
            set => errorsCommand = value;
        }

        /// <summary>
        /// Exports analysis results.
        /// </summary>
        public RelayCommand ExportCommand
        {
            get => exportCommand;
            set => exportCommand = value;
        }

        /// <summary>
        /// Import analysis from file.
        /// </summary>
        public RelayCommand ImportCommand
        {
            get => importCommand;
            set => importCommand = value;
        }

        /// <summary>
        /// Compares two scan reports.
        /// </summary>
        public RelayCommand CompareCommand
        {
            get => compareCommand;
            set => compareCommand = value;
        }

        /// <summary>
        /// Provide access to the app.global settings dialog.
        /// </summary>
        public RelayCommand GlobalOptionsCommand
        {
            get => globalOptionsCommand;
            set => globalOptionsCommand = value;
        }

        /// <summary>
        /// Displays app Help table of contents.
        /// </summary>
        public RelayCommand HelpContentsCommand
        {
            get => helpContentsCommand;
            set => helpContentsCommand = value;
        }

        /// <summary>
        /// Displays app help getting started.
        /// </summary>
        public RelayCommand HelpGettingStartedCommand
        {
            get => getHelpGettingStartedCommand;
            set => getHelpGettingStartedCommand = value;
        }

        /// <summary>
        /// Command to display app's help search.
        /// </summary>
        public RelayCommand HelpSearchCommand
        {
            get => helpSearchCommand;
            set => helpSearchCommand = value;
        }

        /// <summary>
        /// Command to hide the file permissions report filter summary.
        /// </summary>
        public RelayCommand HideFilePermissionsReportFilterSummaryCommand
        {
            get => hideFilePermissionsReportFilterSummaryCommand;
            set => hideFilePermissionsReportFilterSummaryCommand = value;
        }

        /// <summary>
        /// Command to hide the share permissions report filter summary.
        /// </summary>
        public RelayCommand HideSharePermissionsReportFilterSummaryCommand
        {
            get => hideSharePermissionsReportFilterSummaryCommand;
            set => hideSharePermissionsReportFilterSummaryCommand = value;
        }

        /// <summary>
        /// Command to select an app tab.
        /// </summary>
        public RelayCommand<int> SelectTabCommand
        {
            get => selectTabCommand;
            set => selectTabCommand = value;
        }

        /// <summary>
        /// Runs OpenProductWebsite, which reports a failure to open the link instead of throwing.
        /// </summary>
        public RelayCommand VisitWebsiteCommand
        {
            get => visitWebsite;
            set => visitWebsite = value;
        }

        /// <summary>
        /// Shows the about window.
        /// </summary>
        public RelayCommand AboutCommand
        {
            get => aboutCommand;
            set => aboutCommand = value;
        }

        /// <summary>
        /// Command to display command line help.
        /// </summary>
        public RelayCommand CommandLineHelpCommand
        {
            get => commandLineHelpCommand;
            set => commandLineHelpCommand = value;
        }

        /// <summary>
        /// Command to show the filter help.
        /// </summary>
        public RelayCommand FilterHelpCommand
        {
            get => filterHelpCommand;
            set => filterHelpCommand = value;
        }

        /// <summary>
        /// Command to show product license details.
        /// </summary>
        public RelayCommand LicenseCommand
        {
            get => licenseCommand;
            set => licenseCommand = value;
        }

        /// <summary>
        /// Command to show product task scheduler.
        /// </summary>
        public RelayCommand SchedulerCommand
        {
            get => schedulerCommand;
            set => schedulerCommand = value;
        }

        /// <summary>
        /// Command to reset filters to factory defaults.
        /// </summary>
        public RelayCommand ResetFiltersCommand
        {
            get => resetFiltersCommand;
            set => resetFiltersCommand = value;
        }

        /// <summary>
        /// Edit filters of a loaded project before running.
        /// </summary>
        public RelayCommand EditPostScanFiltersCommand
        {
            get => editPostScanFiltersCommand;
            set => editPostScanFiltersCommand = value;
        }

        /// <summary>
        /// Close the product update panel.
        /// </summary>
        public RelayCommand CloseUpdatePanelCommand
        {
            get => closeUpdatePanelCommand;
            set => closeUpdatePanelCommand = value;
        }

        /// <summary>
        /// Show the new version info dialog.
        /// </summary>
        public RelayCommand NewVersionInfoCommand
        {
            get => newVersionInfoCommand;
            set => newVersionInfoCommand = value;
        }

        /// <summary>
        /// Show the trial license offer.
        /// </summary>
        public RelayCommand ShowTrialLicenseOfferCommand
        {
            get => showTrialLicenseOfferCommand;
            set => showTrialLicenseOfferCommand = value;
        }

        /// <summary>
        /// Command to setup scan filtering.
        /// </summary>
        public RelayCommand ScanFilterCommand
        {
            get => setScanFilterCommand;
            set => setScanFilterCommand = value;
        }

        #endregion

        /// <summary>
        /// Show the folder icon color key popup.
        /// </summary>
        public bool ShowFolderIconKey
        {
            // Reads and writes PromptSettings directly, with no property change notification
            // raised here.
            get => PromptSettings.ShowFolderIconKey;
            set => PromptSettings.ShowFolderIconKey = value;
        }

        /// <summary>
        /// Display name of app.
        /// </summary>
        public string WindowTitle
        {
            // Built fresh on every read from the license status and the project path. Anything
            // that changes either must raise WindowTitle, as the dialogs, SaveProject and the
            // license message handler do.
            get
            {
                // Determine whether license is trial or full.
                MessageBoxHelper.GetLicenseStatus(out LicenseType licenseType, out bool licenseFlag, out int licenseDays);

                // Set Program Title.
                string title = GlobalStrings.ApplicationNameWithVersion + " - " + StringHelper.Sentencify(licenseType.ToString());
                // The suffix comes from StringLookup and depends only on licenseFlag. licenseDays
                // is read but not used in the title.
                title += licenseFlag ? StringLookup.Get(1138977066) : StringLookup.Get(1138977051);

                // Append project file name, if any.
                if (!string.IsNullOrEmpty(Project.Instance.ProjectPath))
                {
                    // Only the file name is appended. For example, a project at D:\Data\site.aproj
                    // adds " - [site.aproj]", and a project with no path adds nothing.
                    title += " - [" + Path.GetFileName(Project.Instance.ProjectPath) + "]";
                }

                return title;
            }
        }
        /// <summary>
        /// True if new version is available.
        /// </summary>
        public bool IsNewVersionAvailable
        {
            get => isNewVersionAvailable;
            set
            {
                // No equality check: every assignment raises both this flag and
                // NewVersionVisibility, which is derived from it.
                isNewVersionAvailable = value;
                RaisePropertyChanged(() => IsNewVersionAvailable);
                RaisePropertyChanged(() => NewVersionVisibility);
            }
        }
        /// <summary>
        /// True if the new version can be obtained for free because a patch or build is available.
        /// </summary>
        public bool IsNewVersionUpgradeFree
        {
            get => isNewVersionUpgradeFree;
            set
            {
                // Also raises the two derived strings, so the panel text switches between "An
                // upgrade"/"upgrade or purchase" and "A free upgrade"/"download".
                isNewVersionUpgradeFree = value;
                RaisePropertyChanged(() => IsNewVersionUpgradeFree);
                RaisePropertyChanged(() => UpgradeFreeString);
                RaisePropertyChanged(() => UpgradeActionString);
            }
        }
        /// <summary>
        /// Returns new version upgrade free string.
        /// </summary>
        public string UpgradeFreeString => IsNewVersionUpgradeFree switch
        {
            false => "An upgrade",
            true  => "A free upgrade",
        };
        /// <summary>
        /// Returns new version upgrade text.
        /// </summary>
        public string UpgradeActionString => IsNewVersionUpgradeFree switch
        {
            false => "upgrade or purchase",
            true  => "download",
        };
        /// <summary>
        /// Visibility of new version notification bar.
        /// </summary>
        public Visibility NewVersionVisibility => IsNewVersionAvailable switch
        {
            false => Visibility.Collapsed,
            true  => Visibility.Visible,
        };

        #region Constructors

        /// <summary>
        /// Setting SelectedTabIndex through its property raises the tab flags. Because the field
        /// already holds 0, though, nothing is raised on this first assignment.
        /// </summary>
        public MainViewModel()
        {
            // Set defaults.            
            SelectedTabIndex = 0;
            // Define commands
            newProject = new RelayCommand(NewProjectCommandExecute);
            editProject = new RelayCommand<int>(EditProjectCommandExecute);
            loadProject = new RelayCommand<string>(LoadProjectCommandExecute);
            saveProject = new RelayCommand<bool>(SaveProjectCommandExecute);
            cancel = new RelayCommand(CancelCommandExecute);
            exitCommand = new RelayCommand(ExitCommandExecute);
            run = new RelayCommand(RunCommandExecute);
            errorsCommand = new RelayCommand(ErrorsCommandExecute);
            exportCommand = new RelayCommand(ExportCommandExecute);
            importCommand = new RelayCommand(ImportCommandExecute);
            compareCommand = new RelayCommand(CompareCommandExecute);
            globalOptionsCommand = new RelayCommand(GlobalOptionsCommandExecute);
            // Direct help menu to appropriate content.
            helpContentsCommand = new RelayCommand(ShowHelpContents);
            getHelpGettingStartedCommand = new RelayCommand(ShowGettingStarted);
            helpSearchCommand = new RelayCommand(ShowHelpSearch);
            hideFilePermissionsReportFilterSummaryCommand = new RelayCommand(HideFilePermissionsSummary);
            hideSharePermissionsReportFilterSummaryCommand = new RelayCommand(HideSharePermissionsSummary);
            selectTabCommand = new RelayCommand<int>(SelectTab);
            visitWebsite = new RelayCommand(OpenProductWebsite);
            aboutCommand = new RelayCommand(AboutCommandExecute);
            commandLineHelpCommand = new RelayCommand(CommandLineHelpExecute);
            filterHelpCommand = new RelayCommand(FilterHelpExecute);
            // The license command opens the update dialog for the main window with showUpdate
            // false.
            licenseCommand = new RelayCommand(ShowUpdateDialog);
            schedulerCommand = new RelayCommand(ScheduleCommandExecute);
            editPostScanFiltersCommand = new RelayCommand(EditPostScanFiltersCommandExecute);
            resetFiltersCommand = new RelayCommand(ResetFiltersCommandExecute);
            closeUpdatePanelCommand = new RelayCommand(CloseUpdatePanelCommandExecute);
            newVersionInfoCommand = new RelayCommand(NewVersionInfoCommandExecute);
            setScanFilterCommand = new RelayCommand(ScanFilterCommandExecute);
            showTrialLicenseOfferCommand = new RelayCommand(ShowTrialLicenseOfferCommandExecute);
            
            // Load settings
            SetGlobalOptionPropertyValues();
            // The version check runs only when auto-update checks are enabled and the process is
            // interactive, so non-interactive runs make no update request.
            if (GlobalSettings.Instance.EnableAutoUpdateChecks && Environment.UserInteractive)
            {
                // Starts the check without waiting. The result arrives later in
                // OnVersionCheckCompleted, on the synchronization context captured at this call.
                CheckForUpdatesAsync();
            }

            // Attach events.
            dispatcherTimer.Tick += DataUpdateTimerTick;
            // Subscribes to Messenger notifications before the initialization timer fires.
            // Command-line work is deferred to that timer rather than run inside the constructor.
            RegisterMessageHandler();
            StartInitializationTimer();
        }

        #endregion

        #region Utility
        /// <summary>
        /// Refresh the folder tree and select its root node.
        /// </summary>
        private void RefreshFolderTree()
        {
            // Views are asked to rebind before the root node is selected. With an empty
            // FolderNodes collection nothing is selected.
            Messenger.Default.Send(new NotificationMessage(this, GlobalStrings.MessageRebind));
            // Select root node.
            if (FolderNodes.Count > 0)
            {
                FolderNodes.First().IsSelected = true;
            }
        }

        /// <summary>
        /// Resets the scan session and asks for the license before reloading.
        /// </summary>
        public void ResetScanAndOpenProject()
        {
            // Clears the session state first. PromptForLicenseKey then reapplies the session's
            // scan results only if the license dialog returns true.
            SessionState.ProjectSession.Reset();
            PromptForLicenseKey();
        }

        /// <summary>
        /// Applies the session scan results and refreshes the UI.
        /// </summary>
        public void ApplyReportAndRefresh()
        {
            // The scan filter is cleared before the session results are applied, so the refreshed
            // views show those results unfiltered.
            ReportDataStore.Instance.ClearScanFilter();
            ReportDataStore.Instance.ApplyScanResults(SessionState.ProjectSession.GetScanResults());
            RefreshAllBindings();
        }

        /// <summary>
        /// Removes the scan filter and refreshes the UI.
        /// </summary>
        private void ResetFiltersCommandExecute()
        {
            // Clears only the scan filter; the loaded results stay. RefreshAllBindings then
            // redraws the trees, filter status and counts.
            ReportDataStore.Instance.ClearScanFilter();
            RefreshAllBindings();
        }

        /// <summary>
        /// Reloads entities after project changes or window switch.
        /// </summary>
        public void RefreshAllBindings()
        {
            // Sends three Messenger notifications, for the tree, rebinding and the share tree. It
            // then raises the filter indicators locally, reselects the root folder node and raises
            // the five counts.
            Messenger.Default.Send(new NotificationMessage(this, GlobalStrings.MessageTreeChanged));
            Messenger.Default.Send(new NotificationMessage(this, GlobalStrings.MessageRebind));
            Messenger.Default.Send(new NotificationMessage(this, GlobalStrings.MessageShareTreeChanged));
            this.RaisePropertyChanged(() => ScanFilterStatus);
            this.RaisePropertyChanged(() => IsScanFilterEngaged);
            RefreshFolderTree();
            SetGridDefaultProperties();
        }

        /// <summary>
        /// Processes the command line once the window has settled.
        /// </summary>
        private void StartInitializationTimer()
        {
            // A one-shot timer: the handler stops it before doing any work, so
            // InitializeFromCommandLine runs once, about 250 ms after construction, on the
            // dispatcher thread.
            var initializationTimer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = new TimeSpan(0, 0, 0, 0, 250) };
            initializationTimer.Tick += (sender, e) =>
            {
                initializationTimer.Stop();
                InitializeFromCommandLine();
            };
            initializationTimer.Start();
        }

        /// <summary>
        /// Set the property values coming from settings.
        /// </summary>
        private void SetGlobalOptionPropertyValues()
        {
            // The saved theme name must match an available name exactly. An unknown or empty name
            // falls back to the first theme, and First throws if the list is empty.
            string? selectedColorThemeName = ColorThemeNames.FirstOrDefault(p => p == PromptSettings.ColorThemeName);
            SelectedColorThemeName = !string.IsNullOrEmpty(selectedColorThemeName) ? selectedColorThemeName : ColorThemeNames.First();
            // Uses the saved font size when it is among the choices, otherwise the Normal entry.
            // First throws if no Normal entry exists.
            EnumMemberViewModel? selectedFontSizeViewModel = FontSizes.FirstOrDefault(p => (AppearanceSettings.FontSize)p.Value == PromptSettings.ProjectFontSize);
            EnumMemberViewModel selectedFontSize = selectedFontSizeViewModel ?? FontSizes.First(p => (AppearanceSettings.FontSize)p.Value == AppearanceSettings.FontSize.Normal);
            // Assigning through the properties, not the fields, applies the theme and font and
            // writes them back to PromptSettings.
            SelectedFontSize = selectedFontSize;
        }

        /// <summary>
        /// Shows the trial license offer.
        /// </summary>
        private void ShowTrialLicenseOfferCommandExecute()
        {
            // After the offer dialog closes, the title and the trial offer visibility are raised,
            // since both are recomputed from the license state when read.
            MessageBoxHelper.ShowTrialOffer(Application.Current.MainWindow);
            RaisePropertyChanged(() => WindowTitle);
            RaisePropertyChanged(() => TrialOfferVisibility);
        }

        /// <summary>
        /// Some member need to be set initially to make the app appear as intended.
        /// </summary>
        private void SetGridDefaultProperties()
        {
            // Each count getter recomputes from ReportDataStore, so raising them is all it takes
            // to refresh the tab counters. It runs after scans, dialogs and full refreshes.
            RaisePropertyChanged(() => FolderNodeCount);
            RaisePropertyChanged(() => FileNodeCount);
            RaisePropertyChanged(() => OwnerCount);
            RaisePropertyChanged(() => AllPermissionsCount);
            RaisePropertyChanged(() => SharePermissionsCount);
        }

        /// <summary>
        /// Shows about dialog.
        /// </summary>
        private static void AboutCommandExecute()
        {
            // Modal and owned by the main window, so this call blocks until the about dialog
            // closes.
            var mw = new AboutDialog();
            mw.Owner = Application.Current.MainWindow;
            mw.ShowDialog();
        }

        /// <summary>
        /// Hides the file permissions report filter summary.
        /// </summary>
        public void HideFilePermissionsSummary()
        {
            // The choice is stored in PromptSettings, which the visibility getter reads, so the
            // summary stays hidden until that setting is changed again.
            PromptSettings.ShowFilePermissionFilterSummary = false;
            RaisePropertyChanged(() => FilePermissionsReportFilterSummaryVisibility);
        }

        /// <summary>
        /// Hides the share permissions report filter summary.
        /// </summary>
        public void HideSharePermissionsSummary()
        {
            // Same as the file summary, for the share permissions report.
            PromptSettings.ShowShareFilterSummary = false;
            RaisePropertyChanged(() => ShareReportFilterSummaryVisibility);
        }

        /// <summary>
        /// Opens the current app website.
        /// </summary>
        public static void OpenProductWebsite()
        {
            // OpenWebLink reports failure through its return value. A false result shows a notice
            // instead of throwing.
            if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsite))
                Notifier.ShowProductWebsiteError();
        }

        /// <summary>
        /// Selects an app tab.
        /// </summary>
        /// <param name="tabIndex"></param>
        public void SelectTab(int tabIndex)
        {
            // Goes through the property, so the per-tab flags are raised when the index changes.
            SelectedTabIndex = tabIndex;
        }

        /// <summary>
        /// Provide access to app help search.
        /// </summary>
        public static void ShowHelpSearch()
        {
            // Help search, contents and the topic launchers below all go through HelpLauncher. The
            // topic ones pass a GlobalStrings topic name.
            HelpLauncher.ShowHelpSearch();
        }

        /// <summary>
        /// Provide access to app help contents.
        /// </summary>
        public static void ShowHelpContents()
        {
            HelpLauncher.ShowHelpContents();
        }

        /// <summary>
        /// Provide access to app help getting started.
        /// </summary>
        public static void ShowGettingStarted()
        {
            HelpLauncher.ShowHelpTopic(GlobalStrings.HelpTopicGettingStartedPages);
        }

        /// <summary>
        /// Show the app filter help topic in it's help file.
        /// </summary>
        private static void FilterHelpExecute()
        {
            HelpLauncher.ShowHelpTopic(GlobalStrings.HelpTopicFilterHelp);
        }

        /// <summary>
        /// Show the app options dialog.
        /// </summary>
        public static void ShowGlobalOptionsDialog()
        {
            // Modal. Nothing in this view model is refreshed after the options dialog closes.
            var gso = new GlobalOptionsDialog();
            gso.Owner = Application.Current.MainWindow;
            gso.ShowDialog();
        }

        /// <summary>
        /// Shows scheduling and command line help.
        /// </summary>
        private static void CommandLineHelpExecute()
        {
            HelpLauncher.ShowHelpTopic(GlobalStrings.HelpTopicCommandLineHelp);
        }

        /// <summary>
        /// Shows the errors of the last scan.
        /// </summary>
        public void ShowErrorsDialog()
        {
            try
            {
                // The flag is set for the dialog's lifetime and cleared in finally even if the
                // window throws, so PromptToShowErrors does not open a prompt over the open errors
                // window.
                isErrorsDialogOpen = true;
                var errorsWindow = new PermissionsGridWindow();
                errorsWindow.Owner = Application.Current.MainWindow;
                errorsWindow.ShowDialog();
            }
            finally
            {
                isErrorsDialogOpen = false;
            }
        }

        /// <summary>
        /// Shows the project dialog for a new scan.
        /// </summary>
        public void RunScanFromDefaults()
        {
            // A new project, opened on its first tab. The dialog's result is not used by this
            // caller.
            ShowScanDialog(true, 0);
        }

        /// <summary>
        /// Shows the project dialog on its scan filter tab.
        /// </summary>
        public void RunScanWithOptions()
        {
            // Opens the current project's dialog at tab 6, the scan filter tab.
            ShowScanDialog(6);
        }

        /// <summary>
        /// Shows the project dialog for the current project.
        /// </summary>
        /// <param name="tabIndex"></param>
        public void ShowScanDialog(int tabIndex)
        {
            // Same dialog with isNewProject false, at the requested tab.
            ShowScanDialog(false, tabIndex);
        }

        /// <summary>
        /// Shows the project dialog and refreshes the UI afterwards.
        /// </summary>
        /// <param name="isNewProject"></param>
        /// <param name="tabIndex"></param>
        /// <returns></returns>
        public bool? ShowScanDialog(bool isNewProject, int tabIndex)
        {
            // After the dialog closes, whatever its result, the welcome screen, title, filter
            // summaries, dirty flags and counts are raised. The nullable result is returned for
            // callers that need it.
            var projectDialog = new ProjectOptionsDialog(isNewProject, tabIndex);
            projectDialog.Owner = Application.Current.MainWindow;
            bool? result = projectDialog.ShowDialog();
            RaisePropertyChanged(() => WelcomeVisibility);
            RaisePropertyChanged(() => WindowTitle);
            RaisePropertyChanged(() => FilePermissionsReportFilterSummary);
            RaisePropertyChanged(() => SharePermissionsReportFilterSummary);
            RaisePropertyChanged(() => IsProjectDirty);
            RaisePropertyChanged(() => IsProjectDirtyAndIdle);
            SetGridDefaultProperties();
            return result;
        }

        /// <summary>
        /// Cancel running analysis.
        /// </summary>
        public static void CancelScan()
        {
            // Only asks ScanService to cancel. OnScanCompleted still runs when the scan task
            // finishes and reads IsCancelled to skip the post-scan steps.
            ScanService.Instance.Cancel();
        }

        /// <summary>
        /// Opens a project from file.
        /// </summary>
        /// <param name="path"></param>
        public void LoadProject(string path)
        {
            // Exceptions from loading reach the caller: OpenProjectFile and ProcessCommandLine
            // each handle them. Rebind runs only after a successful load.
            Project.Instance.LoadProject(path);
            Rebind();
        }

        /// <summary>
        /// Load project from file.
        /// </summary>
        /// <param name="path"></param>
        public void OpenProjectFile(string? path)
        {
            // With no path, the user picks a file. Cancelling, or choosing nothing, leaves path
            // empty and the check below returns without loading.
            if (string.IsNullOrEmpty(path))
            {
                var openFileDialog = new OpenFileDialog
                {
                    DefaultExt = ".aproj",
                    Filter = GlobalStrings.ProjectFileFilter
                };

                var result = openFileDialog.ShowDialog();

                if (result == true)
                {
                    if (!string.IsNullOrEmpty(openFileDialog.FileName))
                    {
                        path = openFileDialog.FileName;
                    }
                }
            }

            // IsNullOrWhiteSpace also rejects a path made only of spaces, which the IsNullOrEmpty
            // check above lets through.
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            try
            {
                LoadProject(path);
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // The failing path is passed to PathHistoryStore.RemovePath before the error is
                // shown. OutOfMemoryException is not caught and propagates.
                PathHistoryStore.Instance.RemovePath(path);
                DialogService.ShowError("Unable to open the selected project." + Environment.NewLine + GlobalStrings.ApplicationName + " returned the following error: " + Environment.NewLine + ex.Message, null, null, null);
            }
        }

        /// <summary>
        /// Saves the current project.
        /// </summary>
        /// <param name="saveAs"></param>
        public void SaveProject(bool saveAs)
        {
            try
            {
                // Starts from the current ProjectPath. A dialog is shown only when that is empty
                // or Save As was requested; otherwise the project is written back to the same
                // file.
                string path = Project.Instance.ProjectPath;

                if (string.IsNullOrEmpty(Project.Instance.ProjectPath) || saveAs == true)
                {
                    // Save As, or no earlier save name, suggests the default new-project name.
                    // Otherwise the last saved file name is suggested, for example
                    // D:\Data\site.aproj gives site.aproj.
                    string fileName = string.IsNullOrEmpty(PromptSettings.LastProjectSaveName) | saveAs == true ? GlobalStrings.NewProjectDefaultName : Path.GetFileName(PromptSettings.LastProjectSaveName);
                    var saveFileDialog = new SaveFileDialog
                    {
                        FileName = fileName,
                        DefaultExt = ".aproj",
                        Filter = GlobalStrings.ProjectFileFilter
                    };

                    // Cleared before the dialog, so cancelling leaves an empty path and nothing is
                    // saved, even when ProjectPath had a value.
                    path = string.Empty;
                    bool? result = saveFileDialog.ShowDialog();

                    if (result == true)
                    {
                        if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                        {
                            path = saveFileDialog.FileName;
                        }
                    }                 
                }

                // An empty path here means the dialog was cancelled, so nothing is saved and no
                // error is shown.
                if (!string.IsNullOrEmpty(path))
                {
                    // After a successful save, the title, path history and dirty flags are raised,
                    // and a Messenger notice tells other views that the path history changed.
                    Project.Instance.SaveProject(path);
                    RaisePropertyChanged(() => WindowTitle);
                    RaisePropertyChanged(() => PathHistory);
                    RaisePropertyChanged(() => IsProjectDirty);
                    RaisePropertyChanged(() => IsProjectDirtyAndIdle);
                    Messenger.Default.Send(new NotificationMessage(this, GlobalStrings.MessagePathHistoryUpdated));
                }
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Save errors other than OutOfMemoryException end in an error dialog with the
                // exception message. The project stays as it was in memory.
                DialogService.ShowError($"Unable to save project:{Environment.NewLine}{ex.Message}", null, null, null);
            }
        }
        #endregion
        #region Command Execute

        /// <summary>
        /// Each wrapper hands its action and a guard to LanguageUtils.ExecIfTrue. Most guard on
        /// IsNotRunning, Cancel guards on IsRunning and Errors guards on HasErrors.
        /// </summary>
        private void NewProjectCommandExecute()
        {
            LanguageUtils.ExecIfTrue(RunScanFromDefaults, () => IsNotRunning);
        }

        private void EditProjectCommandExecute(int tabIndex)
        {
            LanguageUtils.ExecIfTrue(() => ShowScanDialog(tabIndex), () => IsNotRunning);
        }

        private void LoadProjectCommandExecute(string path)
        {
            LanguageUtils.ExecIfTrue(() => OpenProjectFile(path), () => IsNotRunning);
        }

        private void SaveProjectCommandExecute(bool saveAs)
        {
            LanguageUtils.ExecIfTrue(() => SaveProject(saveAs), () => IsNotRunning);
        }

        private void CancelCommandExecute()
        {
            LanguageUtils.ExecIfTrue(CancelScan, () => IsRunning);
        }

        private void RunCommandExecute()
        {
            LanguageUtils.ExecIfTrue(RunScan, () => IsNotRunning);
        }

        private void ErrorsCommandExecute()
        {
            LanguageUtils.ExecIfTrue(ShowErrorsDialog, () => HasErrors);
        }

        private void ExportCommandExecute()
        {
            LanguageUtils.ExecIfTrue(ShowExportDialog, () => IsNotRunning);
        }

        private void ImportCommandExecute()
        {
            LanguageUtils.ExecIfTrue(ImportReport, () => IsNotRunning);
        }

        private void CompareCommandExecute()
        {
            LanguageUtils.ExecIfTrue(ShowCompareDialog, () => IsNotRunning);
        }

        private void GlobalOptionsCommandExecute()
        {
            LanguageUtils.ExecIfTrue(ShowGlobalOptionsDialog, () => IsNotRunning);
        }

        /// <summary>
        /// Edit utility and analysis filters.
        /// </summary>
        private void EditPostScanFiltersCommandExecute()
        {
            // The action is PromptForLicenseKey. After a confirmed license dialog it clears the
            // scan filter and reapplies the session's scan results.
            LanguageUtils.ExecIfTrue(PromptForLicenseKey, () => IsNotRunning);
        }

        private void ScanFilterCommandExecute()
        {
            LanguageUtils.ExecIfTrue(RunScanWithOptions, () => IsNotRunning);
        }

        private static void ScheduleCommandExecute()
        {
            // The scheduler opens only if ValidateKey passes. On a LicenseException an error has
            // already been shown and nothing opens.
            if (ValidateKey(StringLookup.Get(1138977163)))
            {
                var scheduler = new SchedulerDialog();
                scheduler.Owner = Application.Current.MainWindow;
                scheduler.ShowDialog();
            }
        }

        /// <summary>
        /// Hides new version notification.
        /// </summary>
        private void CloseUpdatePanelCommandExecute()
        {
            // Goes through the property, so NewVersionVisibility is raised and the panel
            // collapses.
            IsNewVersionAvailable = false;
        }

        /// <summary>
        /// Opens update site.
        /// </summary>
        private void NewVersionInfoCommandExecute()
        {
            // A free upgrade opens the download page. Otherwise the upgrade page is opened with
            // the current license key appended as the licenseKey query parameter. A failed launch
            // shows the website error notice.
            if (IsNewVersionUpgradeFree)
            {
                if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteDownload))
                {
                    Notifier.ShowProductWebsiteError();
                }
            }
            else
            {
                string licenseKey = GlobalSettings.Instance.License.LicenseKey;
                if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteUpgradeLicense + "?licenseKey=" + licenseKey))
                {
                    Notifier.ShowProductWebsiteError();
                }
            }
        }

        /// <summary>
        /// Returns true unless VerifyLicense throws a LicenseException, in which case the message
        /// is shown over the main window and false is returned. Exceptions of any other type are
        /// not caught here.
        /// </summary>
        private static bool ValidateKey(string licenseKey)
        {
            try
            {
                MessageBoxHelper.VerifyLicense(licenseKey, GlobalSettings.Instance.License);
            }
            catch (LicenseException ex)
            {
                MessageBoxHelper.ShowLicenseError(Application.Current.MainWindow, ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the license dialog and applies the results when confirmed.
        /// </summary>
        public void PromptForLicenseKey()
        {
            // ShowDialog returns a nullable bool. Comparing with isOk (true) treats both false and
            // null as not confirmed, so ApplyReportAndRefresh runs only on a true result.
            bool isOk = true;
            if (ValidateKey("Do you want to upgrade to a full license?"))
            {
                var licenseDialog = new LicenseActivationDialog();
                licenseDialog.Owner = Application.Current.MainWindow;
                var result = licenseDialog.ShowDialog();
                if (result == isOk)
                {
                    ApplyReportAndRefresh();
                }
            }
        }

        /// <summary>
        /// Sends the exit notification.
        /// </summary>
        private void ExitCommandExecute()
        {
            // Closes nothing itself. It only broadcasts a looked-up notification over the
            // Messenger for another listener to act on.
            Messenger.Default.Send(new NotificationMessage(this, StringLookup.Get(1138981505)));
        }

        /// <summary>
        /// Shows the update dialog.
        /// </summary>
        public void ShowUpdateDialog()
        {
            // Uses the main window as owner and passes showUpdate as false.
            ShowUpdateDialog(Application.Current.MainWindow, false);
        }

        /// <summary>
        /// Shows the update dialog for the given owner.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="showUpdate"></param>
        public void ShowUpdateDialog(Window owner, bool showUpdate)
        {
            bool isOk = true;
            // Opening the dialog dismisses the new-version panel first.
            if (IsNewVersionAvailable)
            {
                IsNewVersionAvailable = false;
            }
            var updateDialog = new UpdateDialog(showUpdate);
            updateDialog.Owner = owner;
            bool? result = updateDialog.ShowDialog();
            // The title and trial visibility are raised only when the dialog returns true.
            if (result == isOk)
            {
                RaisePropertyChanged(() => WindowTitle);
                RaisePropertyChanged(() => TrialOfferVisibility);
            }
        }

        #endregion
        #region Scanning & Reporting

        /// <summary>
        /// Processes the command line after the window is shown.
        /// </summary>
        private void InitializeFromCommandLine()
        {
            // ProcessCommandLine runs first because its folder-argument branch sets IsShellLaunch.
            // The last project is then reloaded only on a plain start: no shell launch, not
            // command-line mode, and auto-reload enabled.
            ProcessCommandLine(false);
            if (!CommandLineHelper.Instance.IsShellLaunch && !CommandLineHelper.Instance.IsCommandLineMode && GlobalSettings.Instance.AutoReloadLastProject)
            {
                Project.Instance.LoadLastProject();
                Rebind();
            }
        }

        /// <summary>
        /// Runs the command line actions, before a scan or after a scan has completed.
        /// </summary>
        /// <param name="scanCompleted"></param>
        private void ProcessCommandLine(bool scanCompleted)
        {
            // Before a scan, three branches are tried in order: compare mode, a project parameter,
            // then a bare first argument. After a scan, only the report export runs. Any exception
            // except OutOfMemoryException marks the run as completed, so a command-line run still
            // saves its log and exits.
            try
            {
                if (!scanCompleted)
                {
                    if (CommandLineHelper.Instance.IsCompareMode)
                    {
                        // The license check comes before any parameter is read, so a trial license
                        // ends the run before files are touched.
                        EnsureLicensedForCommandLine();
                        // The source, target and report parameters must all be present and
                        // non-null. A missing one throws, and the outer catch turns that into a
                        // dialog or log entry.
                        if (!CommandLineHelper.Instance.TryGetParameterValue(StringLookup.Get(1138995877), out string? sourcePath) || sourcePath == null)
                        {
                            throw new Exception(StringLookup.Get(1138977181));
                        }
                        if (!CommandLineHelper.Instance.TryGetParameterValue(StringLookup.Get(1138995894), out string? targetPath) || targetPath == null)
                        {
                            throw new Exception(StringLookup.Get(1138976860));
                        }
                        if (!CommandLineHelper.Instance.TryGetParameterValue(StringLookup.Get(1138994499), out string? reportPath) || reportPath == null)
                        {
                            throw new Exception(StringLookup.Get(1138976799));
                        }
                        // Both input reports must exist, checked with the long-path helper. The
                        // output path is not checked here.
                        if (!PathCommon.GetFileExistsLong(sourcePath))
                        {
                            throw new Exception(string.Concat(StringLookup.Get(1138976986), sourcePath, StringLookup.Get(1138993210)));
                        }
                        if (!PathCommon.GetFileExistsLong(targetPath))
                        {
                            throw new Exception(string.Concat(StringLookup.Get(1138976934), targetPath, StringLookup.Get(1138993210)));
                        }

                        // Compares every root node, keeps only differences and includes group
                        // members. Both calls below pass false.
                        var comparison = new ReportComparisonViewModel
                        {
                            SourceReportPath = sourcePath,
                            TargetReportPath = targetPath,
                            CompareAllRootNodes = true,
                            ShowDifferencesOnly = true,
                            CompareGroupMembers = true
                        };
                        comparison.ImportReports(false);
                        comparison.CompareReports(false);

                        // The output writer is chosen by extension. A match with the looked-up
                        // extension, ignoring case, writes CSV, and any other extension writes
                        // Excel. A path with no extension throws.
                        string extension = Path.GetExtension(reportPath);
                        if (string.IsNullOrEmpty(extension))
                        {
                            throw new Exception(StringLookup.Get(1138977650));
                        }
                        // ProcessFile trims the name and may insert a timestamp, so outputPath can
                        // differ from the given parameter.
                        string outputPath = ProcessFile(reportPath);
                        if (extension.Equals(StringLookup.Get(1138974051), StringComparison.OrdinalIgnoreCase))
                        {
                            comparison.WriteCsvFile(outputPath);
                        }
                        else
                        {
                            comparison.WriteExcelFile(outputPath);
                        }
                        // SendEmail decides by itself whether an email was requested, so this call
                        // does nothing when the message switch is absent.
                        SendEmail(new List<string> { outputPath });
                        // No scan runs in compare mode, so the flag is set here to reach the
                        // shared tail that saves the log and exits.
                        scanCompleted = true;
                    }
                    else if (CommandLineHelper.Instance.TryGetParameterValue(StringLookup.Get(1138994467), out string? projectPath) && projectPath != null)
                    {
                        // The project file must exist. The license is checked before the project
                        // is loaded.
                        if (!PathCommon.GetFileExistsLong(projectPath))
                        {
                            throw new Exception(string.Concat(StringLookup.Get(1138977734), projectPath, StringLookup.Get(1138993210)));
                        }
                        EnsureLicensedForCommandLine();
                        LoadProject(projectPath);

                        // An optional folders parameter replaces the project's folders. If its
                        // value contains a looked-up marker it is read as a file with one folder
                        // per line; otherwise it is split on a looked-up separator, with empty
                        // parts dropped.
                        if (CommandLineHelper.Instance.TryGetParameterValue(StringLookup.Get(1138977668), out string? foldersValue) && foldersValue != null)
                        {
                            try
                            {
                                // Folders are cleared before parsing, so a read failure is logged
                                // and the project keeps no folders, which leads to the active
                                // folder check below.
                                Project.Instance.Folders.Clear();
                                string[] folders = foldersValue.IndexOf(StringLookup.Get(1138977686), StringComparison.OrdinalIgnoreCase) > -1
                                    ? File.ReadAllLines(foldersValue)
                                    : foldersValue.Split(new[] { StringLookup.Get(1138996325) }, StringSplitOptions.RemoveEmptyEntries);
                                if (folders.Length != 0)
                                {
                                    // Each entry is trimmed before becoming a ProjectFolder. For
                                    // example " D:\Share " becomes "D:\Share".
                                    Project.Instance.Folders.AddRange(folders.Select(p => new ProjectFolder(p.Trim(), true)).ToList());
                                }
                            }
                            catch (Exception ex) when (ex is not OutOfMemoryException)
                            {
                                Logger.Instance.AddError(string.Concat(StringLookup.Get(1138977693), ex.Message), foldersValue);
                            }
                        }

                        // With no active folders there is nothing to scan, so the run ends through
                        // the outer catch.
                        if (Project.Instance.ActiveFolderCount == 0)
                        {
                            throw new Exception(StringLookup.Get(1138977362));
                        }
                        // In manual mode the project is only loaded and the scan is not started
                        // here.
                        if (!CommandLineHelper.Instance.IsManualMode)
                        {
                            StartScan(false);
                        }
                    }
                    else
                    {
                        // Fallback branch: the first argument after the executable is taken as a
                        // folder path and the run is marked as a shell launch. With no argument
                        // nothing happens.
                        string[] arguments = CommandLineHelper.SplitCommandLine(Environment.CommandLine);
                        if (arguments.Length > 1)
                        {
                            string folderPath = arguments[1];
                            CommandLineHelper.Instance.IsShellLaunch = true;
                            // If configured and the file exists, a preset project is loaded, its
                            // folders are cleared and its path is emptied. A later save therefore
                            // prompts for a new file instead of writing over the preset.
                            if (GlobalSettings.Instance.ShellContextMenuLoadProject && PathCommon.GetFileExistsLong(GlobalSettings.Instance.ShellContextMenuProjectPath))
                            {
                                try
                                {
                                    LoadProject(GlobalSettings.Instance.ShellContextMenuProjectPath);
                                    Project.Instance.Folders.Clear();
                                    Project.Instance.ProjectPath = string.Empty;
                                    RaisePropertyChanged(() => WindowTitle);
                                }
                                catch (Exception ex) when (ex is not OutOfMemoryException)
                                {
                                    // A failed preset load is only logged, and the folder argument
                                    // is still added below.
                                    Logger.Instance.AddError(string.Concat(StringLookup.Get(1138977308), ex.Message), GlobalSettings.Instance.ShellContextMenuProjectPath);
                                }
                            }

                            // The folder path is normalized with GetWhackedPath and added as
                            // checked. The project is marked dirty because it now differs from any
                            // saved file.
                            Project.Instance.Folders.Add(new ProjectFolder { FolderPath = PathCommon.GetWhackedPath(folderPath), IsChecked = true });
                            Project.Instance.IsDirty = true;
                            RaisePropertyChanged(() => IsProjectDirty);
                            RaisePropertyChanged(() => IsProjectDirtyAndIdle);
                            if (!CommandLineHelper.Instance.IsManualMode)
                            {
                                StartScan(false);
                            }
                        }
                    }
                }
                else
                {
                    // After a scan only the report parameter matters. An optional export config is
                    // read, then each separated report path is exported in turn.
                    if (CommandLineHelper.Instance.TryGetParameterValue(StringLookup.Get(1138994499), out string? reportValue) && reportValue != null)
                    {
                        var exportOptions = new ExportViewModel();
                        if (CommandLineHelper.Instance.TryGetParameterValue(StringLookup.Get(1138977498), out string? exportConfigPath) && exportConfigPath != null)
                        {
                            try
                            {
                                // A config that fails to read is logged, and the export goes ahead
                                // with whatever options exportOptions holds at that point.
                                exportOptions.ReadExportConfig(exportConfigPath);
                            }
                            catch (Exception ex) when (ex is not OutOfMemoryException)
                            {
                                Logger.Instance.AddError(string.Concat(StringLookup.Get(1138977513), ex.Message), exportConfigPath);
                            }
                        }

                        string[] reports = reportValue.Split(new[] { StringLookup.Get(1138996325) }, StringSplitOptions.RemoveEmptyEntries);
                        var exportedReports = new List<string>();
                        foreach (string report in reports)
                        {
                            try
                            {
                                // One failing report is logged without stopping the rest. Only
                                // reports that were exported are collected for the email and
                                // cleanup steps.
                                string reportPath = ProcessFile(report.Trim());
                                ExportFile(reportPath, exportOptions);
                                exportedReports.Add(reportPath);
                            }
                            catch (Exception ex) when (ex is not OutOfMemoryException)
                            {
                                Logger.Instance.AddError(string.Concat(StringLookup.Get(1138977426), ex.Message), report);
                            }
                        }
                        // Runs even when no report succeeded. SendEmail then logs that there is
                        // nothing to send if an email was requested.
                        SendEmail(exportedReports);

                        // Cleanup runs only if the days parameter parses as an integer.
                        // DeleteOldReports itself ignores values of zero or less.
                        if (CommandLineHelper.Instance.TryGetParameterValue(StringLookup.Get(1138977470), out string? daysValue) && int.TryParse(daysValue, out int days))
                        {
                            DeleteOldReports(exportedReports, days);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Setting the flag here lets a failed command-line run still write its log and
                // exit. Interactive sessions show the error; non-interactive ones only log it.
                scanCompleted = true;
                if (Environment.UserInteractive)
                {
                    DialogService.ShowError(ex, null, null, null);
                }
                else
                {
                    Logger.Instance.AddError(ex, string.Empty);
                }
            }

            // The tail runs only in command-line mode once work has finished, either after a scan
            // or after a branch that set scanCompleted.
            if (scanCompleted && CommandLineHelper.Instance.IsCommandLineMode)
            {
                if (CommandLineHelper.Instance.TryGetParameterValue(StringLookup.Get(1138976083), out string? logPath) && logPath != null)
                {
                    // Saving the log is wrapped in LanguageUtils.IgnoreErrors and happens only
                    // when a log path parameter was given.
                    LanguageUtils.IgnoreErrors(() => Logger.Instance.SaveLog(logPath));
                }
                // Manual mode leaves the window open. Otherwise the exit notification is sent.
                if (!CommandLineHelper.Instance.IsManualMode)
                {
                    ExitCommandExecute();
                }
            }
        }

        /// <summary>
        /// Deletes report files older than the given number of days from the folders of the exported reports.
        /// </summary>
        /// <param name="reportPaths"></param>
        /// <param name="days"></param>
        private static void DeleteOldReports(IEnumerable<string> reportPaths, int days)
        {
            // Zero or negative days turns cleanup off.
            if (days <= 0)
            {
                return;
            }

            // Only files with the project extension or one of the looked-up report extensions are
            // candidates. Files with other extensions in the folder are never deleted here.
            var reportExtensions = new List<string>
            {
                ".aproj",
                StringLookup.Get(1138974036),
                StringLookup.Get(1138974024),
                StringLookup.Get(1138974051),
                StringLookup.Get(1138973953),
                StringLookup.Get(1138974062)
            };
            var cleanedFolders = new List<string>();
            // The cutoff is midnight today minus days, compared with creation time. With days = 7
            // at 15:00 on a Friday, files created before 00:00 on the previous Friday are deleted.
            DateTime cutoffDate = DateTime.Now.Date.AddDays(-days);

            foreach (string reportPath in reportPaths)
            {
                try
                {
                    // Several reports in one folder clean it only once, and folder names are
                    // compared ignoring case.
                    string? folder = new FileInfo(reportPath).DirectoryName;
                    if (string.IsNullOrEmpty(folder) || cleanedFolders.Contains(folder, StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Only the top level of the folder is listed; subfolders are not searched.
                    foreach (string filePath in Directory.GetFiles(folder))
                    {
                        var fileInfo = new FileInfo(filePath);
                        if (fileInfo.Exists && fileInfo.CreationTime < cutoffDate && reportExtensions.Contains(fileInfo.Extension, StringComparer.OrdinalIgnoreCase))
                        {
                            try
                            {
                                // A file that cannot be deleted is logged and the loop moves on to
                                // the next file.
                                PathCommon.DeleteFilePathLong(filePath, false);
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.AddError(StringLookup.Get(1138976093) + ex.Message, filePath);
                            }
                        }
                    }
                    // The folder is recorded only after a full pass. If listing it throws, the
                    // report path is logged and a later report in the same folder tries again.
                    cleanedFolders.Add(folder);
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    Logger.Instance.AddError(StringLookup.Get(1138976002) + ex.Message, reportPath);
                }
            }
        }

        /// <summary>
        /// Command line runs are not available with a trial license.
        /// </summary>
        private static void EnsureLicensedForCommandLine()
        {
            // A trial license throws with the current user name in the message.
            // ProcessCommandLine's catch turns that into a dialog or a log entry.
            if (MessageBoxHelper.IsTrialLicense())
            {
                throw new Exception(StringLookup.Get(1138976044) + Environment.UserName + StringLookup.Get(1138976231));
            }
        }

        private static void ShowExportDialog()
        {
            // Modal and owned by the main window. Nothing is refreshed after the export dialog
            // closes.
            ExportDialog exportDialog = new ExportDialog();
            exportDialog.Owner = Application.Current.MainWindow;
            exportDialog.ShowDialog();
        }

        /// <summary>
        /// Check file extension and resolve timestamp setting.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static string ProcessFile(string fileName)
        {
            // Trims the name. When timestamping is on, the last occurrence of the base name
            // becomes base_yyyyMMdd_HHmmss in local time, so perm.csv becomes perm_ followed by
            // that stamp and .csv.
            string fixedFileName = fileName.Trim();
            if (CommandLineHelper.Instance.IsTimeStamped)
            {
                var fname = Path.GetFileNameWithoutExtension(fixedFileName);            
                string timedReportName = $"{fname}_{DateTime.Now:yyyyMMdd_HHmmss}";
                // Replacing only the last occurrence keeps a folder with the same name intact. For
                // example, in D:\perm\perm.csv only the file part gets the stamp.
                fixedFileName = ExtensionMethods.ReplaceLastOccurrence(fixedFileName, fname, timedReportName);
            }
            return fixedFileName;
        }
        /// <summary>
        /// Exports file data to file passed into method.
        /// </summary>
        /// <param name="reportPath">report name to use</param>
        /// <param name="exportReportInfo">data for columns and sorts in report</param>
        private static void ExportFile(string reportPath, ExportViewModel exportReportInfo)
        {
            // The format is parsed from the extension. An unrecognized one throws, and the
            // command-line export loop logs that per report.
            string extension = Path.GetExtension(reportPath);
            ReportExporter.ExportFileFormat exportFormat = ReportExporter.ParseExportFileFormat(extension);
            if (exportFormat == ReportExporter.ExportFileFormat.ExportUndefined)
            {
                throw new Exception($"Invalid export extension defined, {extension}.  Please specify a file to export with either extension .csv or .html.");
            }
            // Each report section passes only its checked columns to the exporter.
            ReportExporter exporter = new ReportExporter(exportReportInfo.FolderPermissionsColumns.Where(p => p.IsChecked), exportReportInfo.FilePermissionsColumns.Where(p => p.IsChecked), exportReportInfo.SharePermissionsColumns.Where(p => p.IsChecked), exportReportInfo.OwnerReportColumns.Where(p => p.IsChecked));
            // The include flags and the HTML mode come straight from the export options, defaults
            // or a loaded config.
            exporter.Export(reportPath, exportFormat, exportReportInfo.IncludeFolderData, exportReportInfo.IncludeOwnerData, exportReportInfo.IncludeFilePermissionsData, exportReportInfo.IncludeFilePermissionsDiffData, exportReportInfo.IncludeSharePermissionsData, exportReportInfo.IncludeMemberData, exportReportInfo.HTMLExportMode, exportReportInfo.IncludeEventLogData);
        }

        /// <summary>
        /// Sends the exported reports by email when requested on the command line.
        /// </summary>
        /// <param name="exportReportFileList"></param>
        private static void SendEmail(List<string> exportReportFileList)
        {
            // Email messaging requested? 
            if (!CommandLineHelper.Instance.TryGetParameterValue(GlobalStrings.MessageSwitch, out string? messageTo) || messageTo == null)
            {
                // Nothing is sent unless the message switch is present with a value, which is used
                // as the recipient list.
                return;
            }

            // Verify that there is something to send before proceeding.
            if (exportReportFileList.Count <= 0)
            {
                // An empty report list is logged as an error rather than sending an empty message.
                Logger.Instance.AddError($"No reports to send after running {GlobalStrings.ApplicationName}.", string.Empty);
                return;
            }
            if (!GlobalSettings.Instance.IsEmailConfigured)
            {
                // Email settings must be configured; otherwise the problem is logged and nothing
                // is sent.
                Logger.Instance.AddError("Email not sent because of an invalid configuration setting.  Please check email settings before running again.", string.Empty);
                return;
            }

            string subject;
            // A subject given on the command line overrides the subject from the settings. The
            // body always comes from the settings.
            if (CommandLineHelper.Instance.TryGetParameterValue(GlobalStrings.MessageSubject, out string? messageSubjectValue) && messageSubjectValue != null)
            {
                subject = messageSubjectValue;
            }
            else
            {
                subject = GlobalSettings.Instance.EmailSubject;
            }

            string messageBody = GlobalSettings.Instance.EmailMessageBody;

            // Check to see if user is sending a zip attachment.
            bool isZipType = !CommandLineHelper.Instance.TryGetParameterValue(GlobalStrings.MessageTypeSwitch, out string? messageTypeValue) || messageTypeValue == null || !messageTypeValue.Equals(StringLookup.Get(1138975994), StringComparison.Ordinal);

            // Zipping is the default. Reports go as separate attachments only when the type switch
            // equals one looked-up value, compared case-sensitively. The archive uses a fixed name
            // in the temp folder.
            string zipName = Path.Combine(Path.GetTempPath(), "Attachment.zip");
            try
            {
                // Zip attachment.
                if (isZipType)
                {
                    // The archive is disposed before sending, so its contents are written out by
                    // the time SendMail reads it.
                    using (ZipArchive archive = new ZipArchive(zipName, ArchiveOpenMode.Create))
                    {
                        foreach (var reportPath in exportReportFileList)
                        {
                            // Entries are stored under their file name only, with no folder part.
                            archive.AddFile(reportPath, Path.GetFileName(reportPath));
                        }
                    }
                }

                EmailSender.SendMail(GlobalSettings.Instance, subject, messageTo, messageBody, isZipType ? new List<string> { zipName } : exportReportFileList, 90);
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // A send failure is logged, naming the zip path when one was built, and is not
                // rethrown.
                Logger.Instance.AddError($"Unable to send email:{Environment.NewLine}{ex.Message}", isZipType ? zipName : string.Empty);
            }
            finally
            {
                // The temporary zip is removed whether or not sending succeeded. Only a
                // Win32Exception from the delete is caught and logged.
                if (isZipType && PathCommon.GetFileExistsLong(zipName))
                {
                    try
                    {
                        PathCommon.DeleteFilePathLong(zipName, false);
                    }
                    catch (Win32Exception ex)
                    {
                        Logger.Instance.AddError($"Error deleting file:{Environment.NewLine}{ex.Message}", zipName);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a scan with the current project.
        /// </summary>
        private void RunScan()
        {
            // The toolbar and menu path, so the scan runs as interactive.
            StartScan(true);
        }

        /// <summary>
        /// Starts a scan of the current project.
        /// </summary>
        /// <param name="isInteractive"></param>
        public void StartScan(bool isInteractive)
        {
            // Three looked-up notifications are broadcast over the Messenger before the scan
            // begins.
            Messenger.Default.Send(new NotificationMessage(this, StringLookup.Get(1138980163)));
            Messenger.Default.Send(new NotificationMessage(this, StringLookup.Get(1138980208)));
            Messenger.Default.Send(new NotificationMessage(this, StringLookup.Get(1138980100)));
            // The project's filter setting decides whether the store applies the scan filter rule
            // group or clears any earlier filter before results arrive.
            if (Project.Instance.ProjectFilterEnabled)
            {
                ReportDataStore.Instance.ApplyScanFilter(Project.Instance.ScanFilterRuleGroup);
            }
            else
            {
                ReportDataStore.Instance.ClearScanFilter();
            }
            // OnScanCompleted is scheduled on the synchronization context current at this call,
            // and ContinueWith runs it whether the scan task completes, faults or is cancelled.
            ScanService.Instance.RunAsync(Project.Instance, isInteractive).ContinueWith(OnScanCompleted, TaskScheduler.FromCurrentSynchronizationContext());
            // Raises the running-state properties right away, so the UI switches to its scanning
            // state before the first two-second tick. UpdateScanStatus also restarts the timer in
            // its finally block.
            UpdateScanStatus(true, false);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Offers to show the errors of the last scan.
        /// </summary>
        private void PromptToShowErrors()
        {
            bool isChecked = true;
            // No prompt while the errors window is open, when the user has turned the prompt off,
            // or when the main window is missing or not loaded yet.
            if (isErrorsDialogOpen)
            {
                return;
            }
            if (!PromptSettings.ShowScanErrorsPrompt)
            {
                return;
            }
            if (Application.Current.MainWindow == null || !Application.Current.MainWindow.IsLoaded)
            {
                return;
            }

            // Yes/No task dialog with a verification checkbox; all of its texts are looked up.
            TaskDialogResult result = TaskDialog.Show(new TaskDialogOptions
            {
                Owner = Application.Current.MainWindow,
                CommonButtons = TaskDialogCommonButtons.YesNo,
                Title = StringLookup.Get(1138976537),
                MainInstruction = StringLookup.Get(1138976566),
                Content = StringLookup.Get(1138976734),
                MainIcon = VistaTaskDialogIcon.Warning,
                VerificationText = StringLookup.Get(1138976334)
            });
            if (result.Result == TaskDialogSimpleResult.Yes)
            {
                ShowErrorsDialog();
            }
            // Ticking the checkbox turns the prompt off for later scans, whether Yes or No was
            // chosen.
            if (result.VerificationChecked == isChecked)
            {
                PromptSettings.ShowScanErrorsPrompt = false;
            }
        }

        /// <summary>
        /// Refreshes the scan status properties.
        /// </summary>
        /// <param name="scanStarted"></param>
        /// <param name="scanEnded"></param>
        private void UpdateScanStatus(bool scanStarted, bool scanEnded)
        {
            try
            {
                // The timer is stopped during the refresh and restarted in finally unless the scan
                // ended. The two seconds therefore count from the end of each refresh, and ticks
                // stop after the final update.
                dispatcherTimer.Stop();
                // Start and end change the running state, filter status and welcome screen.
                // Ordinary ticks only refresh the counters and the status text below.
                if (scanStarted | scanEnded)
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
                SetGridDefaultProperties();
                // The property calls GetOwnersCollectionView on every read, so on ordinary ticks
                // it is raised only while the tree map is visible.
                if (TreeMapVisible | scanEnded | scanStarted)
                {
                    RaisePropertyChanged(() => OwnersCollectionView);
                }
                // Tree and share tree views are told to rebuild only once, at the end, rather than
                // on every tick.
                if (scanEnded)
                {
                    Messenger.Default.Send(new NotificationMessage(this, GlobalStrings.MessageTreeChanged));
                    Messenger.Default.Send(new NotificationMessage(this, GlobalStrings.MessageShareTreeChanged));
                }
            }
            finally
            {
                if (!scanEnded)
                {
                    dispatcherTimer.Start();
                }
            }
        }

        /// <summary>
        /// Runs the post-scan actions.
        /// </summary>
        /// <param name="task"></param>
        private void OnScanCompleted(Task task)
        {
            try
            {
                // Stops the timer before the final refresh. UpdateScanStatus with scanEnded leaves
                // it stopped.
                dispatcherTimer.Stop();
                UpdateScanStatus(false, true);
                // A looked-up notification announces completion over the Messenger.
                Messenger.Default.Send(new NotificationMessage(this, StringLookup.Get(1138980123)));
                // Command-line post-processing runs only for scans that were not cancelled.
                if (!ScanService.Instance.IsCancelled)
                {
                    ProcessCommandLine(true);
                }
                // The error prompt appears only in an interactive session outside command-line
                // mode, after an uncancelled scan that logged errors.
                if (Environment.UserInteractive && !CommandLineHelper.Instance.IsCommandLineMode && !ScanService.Instance.IsCancelled && Logger.Instance.HasErrors())
                {
                    PromptToShowErrors();
                }
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Exceptions raised while finishing up are logged rather than thrown from the
                // continuation.
                Logger.Instance.AddError(ex, string.Empty);
            }
        }

        /// <summary>
        /// Checks in the background whether a newer version is available.
        /// </summary>
        private void CheckForUpdatesAsync()
        {
            // Proxy settings are read at call time, and the stored password is decrypted before
            // being passed to the version check.
            bool enableWebProxy = GlobalSettings.Instance.EnableWebProxy;
            string proxyAddress = GlobalSettings.Instance.ProxyAddress;
            int proxyServerPort = GlobalSettings.Instance.ProxyServerPort;
            string proxyUsername = GlobalSettings.Instance.ProxyUsername;
            string proxyPassword = CryptoHelper.DecryptString(GlobalSettings.Instance.ProxyPasswordEncrypted);
            // The check cannot be cancelled, and its continuation runs on the synchronization
            // context captured here.
            VersionHelper.GetLatestVersion(CancellationToken.None, enableWebProxy, proxyAddress, proxyServerPort, proxyUsername, proxyPassword).ContinueWith(OnVersionCheckCompleted, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnVersionCheckCompleted(Task<Version> versionTask)
        {
            // The comparison, including reading Result from a faulted task (which throws), is
            // wrapped in LanguageUtils.IgnoreErrors.
            LanguageUtils.IgnoreErrors(() => CompareVersion(versionTask));
        }

        /// <summary>
        /// Shows the new version notification when the latest version is newer than this one.
        /// </summary>
        /// <param name="versionTask"></param>
        private void CompareVersion(Task<Version> versionTask)
        {
            Version latestVersion = versionTask.Result;
            if (Assembly.GetExecutingAssembly().GetName().Version < latestVersion)
            {
                try
                {
                    var licenseInfo = new LicenseInfo(GlobalSettings.Instance.License, false, false);
                    // The upgrade is free for a free license, or when the latest major equals the
                    // licensed major. With licensed major 5, a latest of 5.4 is free and 6.0 is
                    // not. If reading the license throws, the upgrade is treated as free.
                    IsNewVersionUpgradeFree = licenseInfo.IsFreeLicense || latestVersion.Major == licenseInfo.MajorVersionLicensed;
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    IsNewVersionUpgradeFree = true;
                }
                // Set after the free flag, so the panel's wording is already correct when it
                // becomes visible.
                IsNewVersionAvailable = true;
            }
        }
        #endregion

        /// <summary>
        /// Opens the import dialog.
        /// </summary>
        /// 
        private void ImportReport()
        {
            const bool isOk = true;
            // The license is validated before anything is shown. The welcome screen is hidden
            // while the dialog is open and restored in finally, even if the dialog throws.
            if (ValidateKey(StringLookup.Get(1138975092)))
            {
                try
                {
                    IsImporting = true;
                    RaisePropertyChanged(() => WelcomeVisibility);
                    var mw = new ImportDialog();
                    mw.Owner = Application.Current.MainWindow;
                    var result = mw.ShowDialog();
                    // A confirmed import calls UpdateScanStatus(false, true), refreshing
                    // everything as if a scan had just ended and leaving the timer stopped.
                    if (result == isOk)
                    {
                        UpdateScanStatus(false, true);
                    }
                }
                finally
                {
                    IsImporting = false;
                    RaisePropertyChanged(() => WelcomeVisibility);
                }
            }
        }

        private static void ShowCompareDialog()
        {
            // The compare dialog opens only after ValidateKey passes for the looked-up text.
            if (ValidateKey(StringLookup.Get(1138975073)))
            {
                var compareDialog = new CompareDialog();
                compareDialog.Owner = Application.Current.MainWindow;
                compareDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Refreshes the scan status while a scan is running.
        /// </summary>
        private void DataUpdateTimerTick(object? sender, EventArgs e)
        {
            // Each tick is a plain refresh, neither start nor end, so the timer restarts after it.
            UpdateScanStatus(false, false);
        }
        #region Messaging

        /// <summary>
        /// Register to receive messages.
        /// </summary>
        private void RegisterMessageHandler()
        {
            // Receives every NotificationMessage, including ones this view model sends itself.
            // messageReceived filters them by text.
            Messenger.Default.Register<NotificationMessage>(this, messageReceived);
        }

        /// <summary>
        /// Handles subscribed message notifications.
        /// </summary>
        /// <param name="message"></param>
        private void messageReceived(NotificationMessage message)
        {
            // Dispatches on the notification text. The license validation message re-reads the
            // title, one looked-up text opens the update dialog, and another resets the session
            // and prompts for a license.
            string notificationPayload = message.Notification;
            if (notificationPayload == GlobalStrings.MessageValidateLicenseKey)
            {
                RaisePropertyChanged(() => WindowTitle);
            }
            else if (notificationPayload == StringLookup.Get(1138971835))
            {
                ShowUpdateDialog();
            }
            else if (notificationPayload == StringLookup.Get(1138996232))
            {
                if (ValidateKey("Do you want to upgrade to a full license?"))
                {
                    // With no data in an interactive session, an Exception carrying the hint text
                    // is sent over the Messenger and the reset is skipped.
                    if (!HasData && Environment.UserInteractive)
                    {
                        Messenger.Default.Send(new Exception(GlobalStrings.AddNewProjectsToScan + GlobalStrings.ClickScanToBegin));
                        return;
                    }
                    ResetScanAndOpenProject();
                }
            }
        }

        #endregion
    }
}
