/*
 * Backs the main window of a folder and share permissions reporting tool. Most properties read
 * live state from shared singletons (DataRoot, ScanManager, Project, DialogState, GlobalSettings)
 * rather than storing it, so bindings only refresh when a method here raises the matching property
 * notification. The constructor wraps each handler in a command, usually guarded by ExecIfTrue so
 * it runs only while no scan is active. StartScan runs ScanManager.ExecuteAsync and starts a
 * 2-second background timer that re-raises status notifications; OnScanCompleted runs on the UI
 * context, stops the timer and runs the post-scan half of command-line processing (export, email,
 * cleanup). Startup work (command-line arguments, auto-reload of the last project) runs once from
 * a 250 ms timer after construction. Other views are coordinated through WeakReferenceMessenger
 * notification messages, both sent from here and received in OnNotification.
 */
using Telerik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;



namespace Permissions.Views {
    /// <summary>
    /// Sealed view model deriving from ViewModelBase; every setter and refresh method here uses its
    /// OnPropertyChanged to tell bindings, by name, which values to re-read.
    /// </summary>
    public sealed class MainViewModel : PermissionsReporter.ViewModel.ViewModelBase {
        
        /// <summary>
        /// Modeless post-scan filter editor. It is null until the first ShowPostScanFilters call,
        /// which creates it, and every later call reuses the same window. It is closed when
        /// IsShuttingDown is set to true.
        /// </summary>
        private FilterPickerWindow postScanFilterEditor;
        
        /// <summary>
        /// Set to true only by CheckForNewVersion. CloseUpdatePanel and ShowLicense set it back to
        /// false.
        /// </summary>
        private bool isNewVersionAvailable = false;
        
        /// <summary>
        /// Chosen by CheckForNewVersion and read by UpgradeFreeString, UpgradeActionString and
        /// OpenUpgradeOffer.
        /// </summary>
        private bool isNewVersionUpgradeFree = false;
        
        /// <summary>
        /// When set to true through the property, the filter editor is closed. PromptToShowErrors
        /// and CheckForNewVersion also read it.
        /// </summary>
        private bool isShuttingDown = false;
        
        /// <summary>
        /// True only while ShowErrors has its modal ErrorsWindow open, so PromptToShowErrors cannot
        /// stack a second prompt over that window.
        /// </summary>
        private bool isShowingErrors = false;
        
        /// <summary>
        /// Assigned directly in the constructor so the getter is not null before
        /// LoadDefaultUISettings runs the real setter.
        /// </summary>
        private PaletteManager.ThemePreset selectedColorGroup;
        
        /// <summary>
        /// Valid tabs are 0 to 4, matching the five Is...Selected properties; any other value makes
        /// all five false.
        /// </summary>
        private int selectedTabIndex = 0;
        
        private bool treeMapVisible = false;
        
        /// <summary>
        /// Null until LoadDefaultUISettings assigns the stored or default size.
        /// </summary>
        private Telerik.Windows.Data.EnumMemberViewModel selectedFontSize;
        
        /// <summary>
        /// Plain flag with no notification of its own; ShowImport raises the related notification
        /// itself around the import dialog.
        /// </summary>
        private bool isImporting = false;
        
        /// <summary>
        /// Background-priority timer that ticks every 2000 ms. StartScan starts it, and
        /// RefreshStatus stops it at entry and restarts it in its finally block unless the scan has
        /// completed. OnScanCompleted stops it for good.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer refreshTimer =
        new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background) {Interval = new System.TimeSpan(0, 0, 0, 0, 2000)};
        
        /// <summary>
        /// Single separator used to split multi-value command-line arguments (folder lists and
        /// output paths); empty pieces are dropped by RemoveEmptyEntries.
        /// </summary>
        private static readonly string[] FilterDelimiter = new string[] {
                StringTable.Get(-1438999811)};
        
        /// <summary>
        /// Read once from PaletteManager.Instance as the field is initialised; FontSizes returns
        /// this field.
        /// </summary>
        private readonly System.Collections.Generic.IList<Telerik.Windows.Data.EnumMemberViewModel> fontSizes =
        PaletteManager.Instance.FontSizes;
        
        /// <summary>
        /// Field initialisers run before the constructor body, so this list is ready when the
        /// constructor calls First on it.
        /// </summary>
        private readonly System.Collections.Generic.IList<PaletteManager.ThemePreset> colorGroups =
        PaletteManager.Instance.Presets;
        
        /// <summary>
        /// The order of steps matters. The colour field is seeded first, commands are created, and
        /// only then are stored theme settings applied through the setters. The timer handler and
        /// messenger registration are attached before the update check and before startup is
        /// deferred onto the dispatcher.
        /// </summary>
        public MainViewModel() {
            // Enumerable.First throws InvalidOperationException if PaletteManager has no presets.
            // The field is assigned directly, so no preset is applied or saved here.
            this.selectedColorGroup = System.Linq.Enumerable.First(this.ColorGroups);
            // The field already holds 0 and the setter only acts on a change, so this assignment
            // raises no notifications.
            this.SelectedTabIndex = 0;
            this.NewProjectCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.NewProject);
            // The command parameter is a tab index in string form. Convert.ToInt32 turns null into
            // 0 and throws FormatException for non-numeric text. The dialog opens only while no
            // scan runs.
            this.EditProjectCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<string>(((e) => {
                        PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(() => {
                                    this.ShowOptions(System.Convert.ToInt32(e));
                                }, () => {
                                    return this.CanEditProject();
                                });
                    }));
            // The parameter is a project path; a null or empty value makes OpenProject show a file
            // picker instead.
            this.LoadProjectCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<string>(((e) => {
                        PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(() => {
                                    this.OpenProject(e);
                                }, () => {
                                    return this.CanLoadProject();
                                });
                    }));
            // The parameter goes through Convert.ToBoolean: "True" or "False" in any case, with
            // null giving false. True forces the save dialog.
            this.SaveProjectCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<string>(this.SaveProjectFromCommand);
            this.CancelCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.Cancel);
            this.ExitCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.Exit);
            // RunScan is reached only while no scan is running; CanRun checks that at execution
            // time.
            this.RunCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() => {
                        PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(this.RunScan, () => {
                                    return this.CanRun();
                                });
                    });
            // The errors window opens only when the logger holds at least one entry.
            this.ErrorsCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() => {
                        PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(this.ShowErrors, () => {
                                    return this.CanShowErrors();
                                });
                    });
            this.ExportCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.Export);
            this.ImportCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.Import);
            this.CompareCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.Compare);
            // Not running is the only precondition; ConfirmReset then decides from the dialog
            // result whether resources are refreshed.
            this.GlobalOptionsCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() => {
                        PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(MainViewModel.ConfirmReset, () => {
                                    return this.CanShowGlobalOptions();
                                });
                    });
            this.HelpContentsCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(MainViewModel.ShowHelpContents);
            this.HelpGettingStartedCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(MainViewModel.ShowGettingStarted);
            this.HelpSearchCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(MainViewModel.ShowHelpSearch);
            this.ToggleFilePermissionsReportFilterSummaryCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.ToggleFileFilterSummary);
            this.HideFilePermissionsReportFilterSummaryCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.HideFileFilterSummary);
            // Flips the persisted share-summary visibility and raises the same two notifications
            // that HideShareFilterSummary raises.
            this.ToggleSharePermissionsReportFilterSummaryCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() => {
                        DialogState.SetShareFilterSummaryVisible(!this.IsSharePermissionsReportFilterSummary);
                        this.OnPropertyChanged(StringTable.Get(-1439030362));
                        this.OnPropertyChanged(StringTable.Get(-1439030385));
                    });
            this.HideSharePermissionsReportFilterSummaryCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.HideShareFilterSummary);
            this.SelectTabCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<string>(this.SelectTab);
            this.VisitWebsiteCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(MainViewModel.OpenWebsite);
            this.AboutCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(MainViewModel.ShowAbout);
            this.CommandLineHelpCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(MainViewModel.ShowCommandLineHelp);
            this.FilterHelpCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(MainViewModel.ShowFilterHelp);
            this.LicenseCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.ShowLicense);
            this.SchedulerCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(MainViewModel.ShowScheduler);
            this.EditPostScanFiltersCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.ShowPostScanFilters);
            this.ClearAppliedFiltersCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.ClearAppliedFilters);
            this.ResetPostScanFilterCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.ResetPostScanFilter);
            this.CloseUpdatePanelCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.CloseUpdatePanel);
            this.NewVersionInfoCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.OpenUpgradeOffer);
            this.ScanFilterCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(this.OpenScanFilter);
            // After the trial offer dialog closes, raises the same two notifications that
            // ShowLicense raises after a confirmed dialog, whatever the user chose.
            this.ShowTrialLicenseOfferCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() => {
                        LicenseChecks.ShowTrialOffer(System.Windows.Application.Current.MainWindow);
                        this.OnPropertyChanged(StringTable.Get(-1439028855));
                        this.OnPropertyChanged(StringTable.Get(-1439030151));
                    });
            // Runs after the commands exist and goes through the property setters, so the stored
            // theme and font size are applied to PaletteManager as well as saved.
            this.LoadDefaultUISettings();
            // The handler is attached once here, but the timer does not start ticking until
            // StartScan.
            this.refreshTimer.Tick += new System.EventHandler(this.OnRefreshTimerTick);
            // WeakReferenceMessenger holds recipients weakly, so this registration does not keep
            // the view model alive by itself.
            this.RegisterMessengerRecipients();
            // The version check runs only when the setting allows it, the process is interactive
            // and no debugger is attached. CheckForNewVersion is async void, so the constructor
            // does not wait for it.
            if ((PermissionsReporter.Core.Settings.GlobalSettings.Instance.EnableAutoUpdateChecks && System.Environment.UserInteractive && !System.Diagnostics.Debugger.IsAttached)) {
                this.CheckForNewVersion();
            }
            // OnStartup runs later on the dispatcher, after the constructor has returned, rather
            // than inside construction.
            this.ScheduleStartup();
            // Only Add actions raise the notification; Remove, Replace and Reset changes to the
            // root folder collection raise nothing here.
            DataRoot.GetInstance().FolderNodes.CollectionChanged +=
            (sender, args) => {
                if ((args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)) {
                    this.OnPropertyChanged(StringTable.Get(-1439023848));
                }
            };
        }
        
        /// <summary>
        /// The setter raises no notification. Setting it to true closes the filter editor, and any
        /// error from Close is swallowed by IgnoreErrors; setting it to false reopens nothing.
        /// </summary>
        public bool IsShuttingDown {
            get {
                return this.isShuttingDown;
            }
            set {
                this.isShuttingDown = value;
                if (value) {
                    PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => {
                                this.ClosePostScanFilterEditor();
                            });
                }
            }
        }
        
        /// <summary>
        /// Pass-through to the DataRoot singleton; each read calls GetInstance again, so nothing is
        /// cached here.
        /// </summary>
        public System.Collections.Generic.IList<FolderNode> FolderNodes {
            get {
                return DataRoot.GetInstance().FolderNodes;
            }
        }
        
        public System.Collections.Generic.IList<ShareSecurityEntry> ShareSecurityEntries {
            get {
                return DataRoot.GetInstance().ShareSecurityEntries;
            }
        }
        
        /// <summary>
        /// Recomputed by DataRoot.GetOwners on every read; OwnerCount calls the same method again.
        /// </summary>
        public System.Collections.Generic.ICollection<PermissionsReporter.Model.OwnerData> OwnersCollectionView {
            get {
                return DataRoot.GetInstance().GetOwners();
            }
        }
        
        public string AnalysisInProgress {
            get {
                return PermissionsReporter.CoreStd.Utility.GlobalStrings.AnlysisInProgress;
            }
        }
        
        /// <summary>
        /// No change notification is raised; callers raise it themselves after changing this value.
        /// </summary>
        public bool IsImporting {
            get {
                return this.isImporting;
            }
            set {
                this.isImporting = value;
            }
        }
        
        /// <summary>
        /// Negation of IsRunning. Several command guards use it, so commands follow ScanManager
        /// state at the moment they execute.
        /// </summary>
        public bool IsNotRunning {
            get {
                return !this.IsRunning;
            }
        }
        
        /// <summary>
        /// Read live from ScanManager; views only see a change when RefreshStatus,
        /// RaiseStatusChanged or ShowOptions raises the matching notification.
        /// </summary>
        public bool IsRunning {
            get {
                return ScanManager.GetInstance().IsRunning;
            }
        }
        
        public bool HasData {
            get {
                return DataRoot.GetInstance().HasData();
            }
        }
        
        /// <summary>
        /// There are four cases. When idle, it returns one fixed text. While running and cancelled,
        /// it returns another. While running with, say, 12 elapsed seconds, it returns a prefix,
        /// then 12, then a suffix. While running at 0 seconds, it returns a fourth text.
        /// </summary>
        public string StatusBarText {
            get {
                if (this.IsNotRunning) {
                    return StringTable.Get(-1439028923);
                }
                else {
                    if (ScanManager.GetInstance().IsCancelled()) {
                        return StringTable.Get(-1439028891);
                    }
                    else {
                        // A value of 0 means the scan has not reached its first full second, so
                        // the elapsed-time form is skipped for the fourth text.
                        if ((ScanManager.GetInstance().GetElapsedSeconds() != 0)) {
                            return $"{StringTable.Get(-1439028932)}{ScanManager.GetInstance().GetElapsedSeconds()}{StringTable.Get(-1439028947)}";
                        }
                        else {
                            return StringTable.Get(-1439028984);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Joins the scanned and failed counts, each formatted with the same table format string,
        /// between three fixed pieces. For example, 1500 scanned and 3 failed gives prefix, 1500,
        /// middle, 3, suffix.
        /// </summary>
        public string ScannedString {
            get {
                return StringTable.Get(-1439028559) + ScanManager.GetInstance().GetScannedCount().ToString(StringTable.Get(-1439000979))
                            + StringTable.Get(-1439028575)
                            + ScanManager.GetInstance().GetFailedCount().ToString(StringTable.Get(-1439000979))
                            + StringTable.Get(-1439028585);
            }
        }
        
        /// <summary>
        /// Counts every logger entry. HasErrors uses the same count, and it gates the Errors
        /// command through CanShowErrors.
        /// </summary>
        public string ErrorCountString {
            get {
                return StringTable.Get(-1439028608) + PermissionsReporter.Core.Logging.Logger.Instance.LogEntries.Count.ToString(StringTable.Get(-1439000979));
            }
        }
        
        public bool HasErrors {
            get {
                return (PermissionsReporter.Core.Logging.Logger.Instance.LogEntries.Count > 0);
            }
        }
        
        /// <summary>
        /// Formats ScanManager's elapsed TimeSpan with DateTimeHelper's short format.
        /// </summary>
        public string ElapsedTime {
            get {
                return PermissionsReporter.Core.Utility.DateTimeHelper.TimeSpanShortFormat(ScanManager.GetInstance().ElapsedTime);
            }
        }
        
        public System.Windows.Visibility ProgressBarVisibility {
            get {
                return (this.IsRunning ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }
        }
        
        /// <summary>
        /// Visible only when there is no data and no scan is running. Having data, or a running
        /// scan with no data yet, both collapse it.
        /// </summary>
        public System.Windows.Visibility WelcomeVisibility {
            get {
                return ((!this.HasData && !this.IsRunning) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }
        }
        
        /// <summary>
        /// True in the gap between a scan starting and the first data arriving in DataRoot.
        /// </summary>
        public bool IsWaitingForResults {
            get {
                return (this.IsRunning && !this.HasData);
            }
        }
        
        /// <summary>
        /// Returns whatever collection the ProjectHistory singleton exposes; OpenProject removes a
        /// path from that history when loading it fails.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> ObservableProjectPathHistory {
            get {
                return ProjectHistory.GetInstance().GetObservableHistory();
            }
        }
        
        public System.Collections.ObjectModel.ObservableCollection<string> ObservableFilterPathHistory {
            get {
                return FilterHistory.GetInstance().GetObservableHistory();
            }
        }
        
        public bool IsPostScanFilterEngaged {
            get {
                return DataRoot.GetInstance().IsPostScanFilterEngaged();
            }
        }
        
        public bool IsProjectFilterEngaged {
            get {
                return DataRoot.GetInstance().IsProjectFilterEngaged();
            }
        }
        
        /// <summary>
        /// True when either the post-scan filter or the project's scan filter is active in
        /// DataRoot.
        /// </summary>
        public bool IsAnyFilterEngaged {
            get {
                return (this.IsPostScanFilterEngaged || this.IsProjectFilterEngaged);
            }
        }
        
        public string ScanFilterStatus {
            get {
                return DataRoot.GetInstance().GetScanFilterStatus();
            }
        }
        
        /// <summary>
        /// Uses FullSubfolderCount of the first root node only. An empty FolderNodes list gives 0
        /// through the null-conditional and the ?? fallback.
        /// </summary>
        public int FolderNodeCount {
            get {
                return (this.FolderNodes.FirstOrDefault()?.FullSubfolderCount ?? 0);
            }
        }
        
        public int FileNodeCount {
            get {
                return DataRoot.GetInstance().GetFileCount();
            }
        }
        
        /// <summary>
        /// Calls GetOwners again instead of reusing OwnersCollectionView.
        /// </summary>
        public int OwnerCount {
            get {
                return DataRoot.GetInstance().GetOwners().Count;
            }
        }
        
        public int AllPermissionsCount {
            get {
                return DataRoot.GetInstance().GetAllPermissionsCount();
            }
        }
        
        public int HiddenPermissionsCount {
            get {
                return DataRoot.GetInstance().GetHiddenPermissionsCount();
            }
        }
        
        public int SharePermissionsCount {
            get {
                return DataRoot.GetInstance().ShareSecurityEntries.Count;
            }
        }
        
        /// <summary>
        /// Read from GlobalSettings on every access, so a changed setting appears once a
        /// notification for this property is raised.
        /// </summary>
        public int GridPageSize {
            get {
                return PermissionsReporter.Core.Settings.GlobalSettings.Instance.GridPageSize;
            }
        }
        
        public int GridPageNumericButtonCount {
            get {
                return PermissionsReporter.Core.Settings.GlobalSettings.Instance.GridPageButtonNumericCount;
            }
        }
        
        public string FilePermissionsReportFilterSummary {
            get {
                return PermissionsReporter.Model.Project.Instance.FilePermissionsReportFilterSummary;
            }
        }
        
        public string SharePermissionsReportFilterSummary {
            get {
                return PermissionsReporter.Model.Project.Instance.SharePermissionsFilterSummary;
            }
        }
        
        /// <summary>
        /// Reflects the persisted DialogState flag; ToggleFileFilterSummary and
        /// HideFileFilterSummary change it and raise the notifications.
        /// </summary>
        public System.Windows.Visibility FilePermissionsReportFilterSummaryVisibility {
            get {
                return (this.IsFilePermissionsReportFilterSummaryVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }
        }
        
        public System.Windows.Visibility ShareReportFilterSummaryVisibility {
            get {
                return (this.IsSharePermissionsReportFilterSummary ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }
        }
        
        /// <summary>
        /// Tab mapping: 0 folder tree, 1 folder list, 2 file list, 3 owner map, 4 share report. The
        /// SelectedTabIndex setter raises the notifications for these properties.
        /// </summary>
        public bool IsFolderTreeSelected {
            get {
                return (this.SelectedTabIndex == 0);
            }
        }
        
        public bool IsFolderListSelected {
            get {
                return (this.SelectedTabIndex == 1);
            }
        }
        
        public bool IsFileListSelected {
            get {
                return (this.SelectedTabIndex == 2);
            }
        }
        
        public bool IsOwnerMapSelected {
            get {
                return (this.SelectedTabIndex == 3);
            }
        }
        
        public bool IsShareReportSelected {
            get {
                return (this.SelectedTabIndex == 4);
            }
        }
        
        public bool IsProjectDirty {
            get {
                return PermissionsReporter.Model.Project.Instance.IsDirty;
            }
        }
        
        /// <summary>
        /// True only when the project has unsaved changes and no scan is running.
        /// </summary>
        public bool IsProjectDirtyAndIdle {
            get {
                return (this.IsProjectDirty && this.IsNotRunning);
            }
        }
        
        /// <summary>
        /// Uses the same LicenseChecks.IsEligibleForTrial test that makes
        /// EnsureLicensedForCommandLine refuse command-line runs.
        /// </summary>
        public System.Windows.Visibility TrialOfferVisibility {
            get {
                return (LicenseChecks.IsEligibleForTrial() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }
        }
        
        public System.Collections.Generic.IList<Telerik.Windows.Data.EnumMemberViewModel> FontSizes {
            get {
                return this.fontSizes;
            }
        }
        
        /// <summary>
        /// The setter ignores null and an unchanged value. Value must hold a
        /// PaletteManager.FontSize, or the casts throw InvalidCastException.
        /// </summary>
        public Telerik.Windows.Data.EnumMemberViewModel SelectedFontSize {
            get {
                return this.selectedFontSize;
            }
            set {
                if (((this.selectedFontSize != value) 
                            && (value != null))) {
                    this.selectedFontSize = value;
                    // The font size is applied before it is persisted, so a failed save still
                    // leaves the UI using the new size.
                    PaletteManager.Instance.SetFontSize(((PaletteManager.FontSize)(this.selectedFontSize.Value)));
                    // The save runs under IgnoreErrors, so a failed save does not block the
                    // notification below. Small is only the fallback result IgnoreErrors returns
                    // on error, and it is discarded here.
                    PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => {
                                PaletteManager.FontSize fontSize = ((PaletteManager.FontSize)(this.selectedFontSize.Value));
                                DialogState.SaveFontSize(fontSize);
                                return fontSize;
                            }, PaletteManager.FontSize.Small);
                    this.OnPropertyChanged(StringTable.Get(-1439028493));
                }
            }
        }
        
        public System.Collections.Generic.IList<PaletteManager.ThemePreset> ColorGroups {
            get {
                return this.colorGroups;
            }
        }
        
        /// <summary>
        /// The setter mirrors SelectedFontSize: it ignores null or unchanged values, applies the
        /// preset by name, persists the name while ignoring save errors, and then notifies.
        /// </summary>
        public PaletteManager.ThemePreset SelectedColorGroup {
            get {
                return this.selectedColorGroup;
            }
            set {
                if (((this.selectedColorGroup != value) 
                            && (value != null))) {
                    this.selectedColorGroup = value;
                    PaletteManager.Instance.ApplyPreset(this.selectedColorGroup.Name);
                    PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => {
                            string colorGroup = this.selectedColorGroup.Name;
                            DialogState.SaveColorGroup(colorGroup);
                            return colorGroup;
                        }, (string)null);
                    this.OnPropertyChanged(StringTable.Get(-1439028502));
                }
            }
        }
        
        /// <summary>
        /// Resolved from the application's service provider on each access. GetService returns null
        /// when DialogService is not registered, which is why every caller uses the
        /// null-conditional operator.
        /// </summary>
        public static DialogService DialogService {
            get {
                return Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<DialogService>(AppHost.Current().GetServiceProvider());
            }
        }
        
        /// <summary>
        /// Raises six notifications, but only when the index actually changes.
        /// </summary>
        public int SelectedTabIndex {
            get {
                return this.selectedTabIndex;
            }
            set {
                if ((this.selectedTabIndex != value)) {
                    this.selectedTabIndex = value;
                    this.OnPropertyChanged(StringTable.Get(-1439017206));
                    this.OnPropertyChanged(StringTable.Get(-1439028541));
                    this.OnPropertyChanged(StringTable.Get(-1439028674));
                    this.OnPropertyChanged(StringTable.Get(-1439028715));
                    this.OnPropertyChanged(StringTable.Get(-1439028622));
                    this.OnPropertyChanged(StringTable.Get(-1439028629));
                }
            }
        }
        
        /// <summary>
        /// Besides its own notification, it raises a second one when the tree map becomes visible
        /// during a scan. RefreshStatus raises the same notification on every tick while the map is
        /// visible.
        /// </summary>
        public bool TreeMapVisible {
            get {
                return this.treeMapVisible;
            }
            set {
                if ((this.treeMapVisible != value)) {
                    this.treeMapVisible = value;
                    this.OnPropertyChanged(StringTable.Get(-1439028665));
                    if ((this.treeMapVisible && this.IsRunning)) {
                        this.OnPropertyChanged(StringTable.Get(-1439028296));
                    }
                }
            }
        }
        
        /// <summary>
        /// Each command is assigned once in the constructor; the public setters are not used
        /// anywhere else in this class.
        /// </summary>
        public System.Windows.Input.ICommand NewProjectCommand { get; set; }
        
        public System.Windows.Input.ICommand EditProjectCommand { get; set; }
        
        public System.Windows.Input.ICommand LoadProjectCommand { get; set; }
        
        public System.Windows.Input.ICommand SaveProjectCommand { get; set; }
        
        public System.Windows.Input.ICommand CancelCommand { get; set; }
        
        public System.Windows.Input.ICommand ExitCommand { get; set; }
        
        public System.Windows.Input.ICommand RunCommand { get; set; }
        
        public System.Windows.Input.ICommand ErrorsCommand { get; set; }
        
        public System.Windows.Input.ICommand ExportCommand { get; set; }
        
        public System.Windows.Input.ICommand ImportCommand { get; set; }
        
        public System.Windows.Input.ICommand CompareCommand { get; set; }
        
        public System.Windows.Input.ICommand GlobalOptionsCommand { get; set; }
        
        public System.Windows.Input.ICommand HelpContentsCommand { get; set; }
        
        public System.Windows.Input.ICommand HelpGettingStartedCommand { get; set; }
        
        public System.Windows.Input.ICommand HelpSearchCommand { get; set; }
        
        public System.Windows.Input.ICommand ToggleFilePermissionsReportFilterSummaryCommand { get; set; }
        
        public System.Windows.Input.ICommand HideFilePermissionsReportFilterSummaryCommand { get; set; }
        
        public System.Windows.Input.ICommand ToggleSharePermissionsReportFilterSummaryCommand { get; set; }
        
        public System.Windows.Input.ICommand HideSharePermissionsReportFilterSummaryCommand { get; set; }
        
        public System.Windows.Input.ICommand SelectTabCommand { get; set; }
        
        public System.Windows.Input.ICommand VisitWebsiteCommand { get; set; }
        
        public System.Windows.Input.ICommand AboutCommand { get; set; }
        
        public System.Windows.Input.ICommand CommandLineHelpCommand { get; set; }
        
        public System.Windows.Input.ICommand FilterHelpCommand { get; set; }
        
        public System.Windows.Input.ICommand LicenseCommand { get; set; }
        
        public System.Windows.Input.ICommand SchedulerCommand { get; set; }
        
        public System.Windows.Input.ICommand ClearAppliedFiltersCommand { get; set; }
        
        public System.Windows.Input.ICommand ResetPostScanFilterCommand { get; set; }
        
        public System.Windows.Input.ICommand EditPostScanFiltersCommand { get; set; }
        
        public System.Windows.Input.ICommand CloseUpdatePanelCommand { get; set; }
        
        public System.Windows.Input.ICommand NewVersionInfoCommand { get; set; }
        
        public System.Windows.Input.ICommand ShowTrialLicenseOfferCommand { get; set; }
        
        public System.Windows.Input.ICommand ScanFilterCommand { get; set; }
        
        /// <summary>
        /// Pass-through to persisted DialogState; the setter raises no notification.
        /// </summary>
        public bool ShowFolderIconKey {
            get {
                return DialogState.ShowFolderIconKey;
            }
            set {
                DialogState.ShowFolderIconKey = value;
            }
        }
        
        /// <summary>
        /// Built from the application name and version, a separator, the license type name run
        /// through Sentencify, and a licensed or unlicensed suffix. When a project path is set, the
        /// project file name is added between two table strings. For example, a path ending in
        /// \Audits\q1 adds only q1.
        /// </summary>
        public string WindowTitle {
            get {
                PermissionsReporter.Licensing.LicenseType licenseType;
                bool isLicensed;
                int majorVersion;
                LicenseChecks.GetLicenseStatus(out licenseType, out isLicensed, out majorVersion);
                string appTitle = PermissionsReporter.CoreStd.Utility.GlobalStrings.ApplicationNameWithVersion + StringTable.Get(-1439000401) 
                            + PermissionsReporter.Core.Utility.StringExtensions.Sentencify(licenseType.ToString());
                appTitle = appTitle + (isLicensed ? StringTable.Get(-1439028346) : StringTable.Get(-1439028329));
                // A null or empty project path leaves out the project part entirely.
                if (!string.IsNullOrEmpty(PermissionsReporter.Model.Project.Instance.ProjectPath)) {
                    appTitle = appTitle + (StringTable.Get(-1439002082) 
                                + (System.IO.Path.GetFileName(PermissionsReporter.Model.Project.Instance.ProjectPath) + StringTable.Get(-1439002105)));
                }
                return appTitle;
            }
        }
        
        /// <summary>
        /// There is no equality check, so every assignment raises both notifications, even when the
        /// value is unchanged.
        /// </summary>
        public bool IsNewVersionAvailable {
            get {
                return this.isNewVersionAvailable;
            }
            set {
                this.isNewVersionAvailable = value;
                this.OnPropertyChanged(StringTable.Get(-1439028229));
                this.OnPropertyChanged(StringTable.Get(-1439028265));
            }
        }
        
        /// <summary>
        /// Every assignment raises three notifications, which covers the two derived strings that
        /// depend on this flag.
        /// </summary>
        public bool IsNewVersionUpgradeFree {
            get {
                return this.isNewVersionUpgradeFree;
            }
            set {
                this.isNewVersionUpgradeFree = value;
                this.OnPropertyChanged(StringTable.Get(-1439028430));
                this.OnPropertyChanged(StringTable.Get(-1439028436));
                this.OnPropertyChanged(StringTable.Get(-1439028476));
            }
        }
        
        /// <summary>
        /// Picks between two table strings according to the upgrade-free flag; UpgradeActionString
        /// works the same way.
        /// </summary>
        public string UpgradeFreeString {
            get {
                return (this.IsNewVersionUpgradeFree ? StringTable.Get(-1439028375) : StringTable.Get(-1439028382));
            }
        }
        
        public string UpgradeActionString {
            get {
                return (this.IsNewVersionUpgradeFree ? StringTable.Get(-1439028401) : StringTable.Get(-1439028396));
            }
        }
        
        /// <summary>
        /// Reads the field directly; the IsNewVersionAvailable setter raises the notification for
        /// this property.
        /// </summary>
        public System.Windows.Visibility NewVersionVisibility {
            get {
                return (this.isNewVersionAvailable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }
        }
        
        public bool IsFilePermissionsReportFilterSummaryVisible {
            get {
                return DialogState.IsFileFilterSummaryVisible();
            }
        }
        
        public bool IsSharePermissionsReportFilterSummary {
            get {
                return DialogState.IsShareFilterSummaryVisible();
            }
        }
        
        /// <summary>
        /// Sends a notification message, then recalculates the selection state of the first root
        /// node only, passing true. With no root nodes, only the message goes out.
        /// </summary>
        private void RecalculateFilterIcons() {
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022089)));
            if ((this.FolderNodes.Count > 0)) {
                System.Linq.Enumerable.First(this.FolderNodes).UpdateSelectionState(true);
            }
        }
        
        /// <summary>
        /// Applies FilterSettings' template before opening the editor, so the editor shows the
        /// template rules. ShowPostScanFilters still runs its own license check.
        /// </summary>
        public void ResetAndEditPostScanFilters() {
            FilterSettings.Instance.ApplyTemplate();
            this.ShowPostScanFilters();
        }
        
        /// <summary>
        /// Does nothing while a scan runs. It does not start ScanManager; it clears DataRoot's
        /// results and re-applies the post-scan filter root group to the data already held, then
        /// refreshes.
        /// </summary>
        public void ApplyFilterAndRescan() {
            if (this.IsRunning) {
                return;
            }
            // Clearing, filtering and refreshing run inside one DispatcherGuard scope, which is
            // disposed even if one of them throws.
            using (new DispatcherGuard()) {
                DataRoot.GetInstance().ClearResults();
                DataRoot.GetInstance().ApplyPostScanFilter(FilterSettings.Instance.GetRootGroup());
                this.RefreshViewModel();
            }
        }
        
        /// <summary>
        /// Returns without change in three cases: a scan is running, the root group has no scan
        /// filter rule, or the user declines the confirmation.
        /// </summary>
        private void ResetPostScanFilter() {
            if (this.IsRunning) {
                return;
            }
            if ((PermissionsReporter.Model.FilterRuleGroup.IsScanFilterRulePresent(FilterSettings.Instance.GetRootGroup()) == false)) {
                return;
            }
            // With no DialogService, the result is null, and null == false is false, so the reset
            // goes ahead without asking.
            if ((MainViewModel.DialogService?.Confirm(StringTable.Get(-1439030110), null) == false)) {
                return;
            }
            // The root is reset before results are cleared and the view refreshed. The editor, if
            // it was ever created, then reloads to show the reset rules.
            FilterSettings.Instance.ResetRoot();
            DataRoot.GetInstance().ClearResults();
            this.RefreshViewModel();
            this.postScanFilterEditor?.RefreshFilter();
        }
        
        /// <summary>
        /// Same as ApplyFilterAndRescan except that no filter is re-applied, so DataRoot keeps
        /// cleared results.
        /// </summary>
        private void ClearAppliedFilters() {
            if (this.IsRunning) {
                return;
            }
            using (new DispatcherGuard()) {
                DataRoot.GetInstance().ClearResults();
                this.RefreshViewModel();
            }
        }
        
        /// <summary>
        /// Sends three messages, raises four notifications, then calls RecalculateFilterIcons,
        /// which sends the second of those messages again before updating the root node.
        /// RaiseStatusChanged runs last.
        /// </summary>
        public void RefreshViewModel() {
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022141)));
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022089)));
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022103)));
            this.OnPropertyChanged(StringTable.Get(-1439030062));
            this.OnPropertyChanged(StringTable.Get(-1439030075));
            this.OnPropertyChanged(StringTable.Get(-1439030233));
            this.OnPropertyChanged(StringTable.Get(-1439030272));
            this.RecalculateFilterIcons();
            this.RaiseStatusChanged();
        }
        
        /// <summary>
        /// A separate Normal-priority 250 ms timer. Its first tick stops it before calling
        /// OnStartup, so startup runs exactly once.
        /// </summary>
        private void ScheduleStartup() {
            System.Windows.Threading.DispatcherTimer refreshTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal) {Interval = new System.TimeSpan(0, 0, 0, 0, 250)};
            refreshTimer.Tick += (sender, args) => {
                refreshTimer.Stop();
                this.OnStartup();
            };
            refreshTimer.Start();
        }
        
        /// <summary>
        /// Looks up the stored colour group by name and falls back to PaletteManager's active
        /// preset. Looks up the stored font size and falls back to Normal.
        /// </summary>
        private void LoadDefaultUISettings() {
            PaletteManager.ThemePreset colorGroup = System.Linq.Enumerable.FirstOrDefault(this.ColorGroups, (e) => {
                        return (e.Name == DialogState.GetColorGroup());
                    });
            // If the chosen preset is the one the constructor already stored, the setter does
            // nothing, so the explicit ApplyPreset below makes sure the theme is applied in every
            // case.
            this.SelectedColorGroup = (colorGroup ?? PaletteManager.Instance.GetActivePreset());
            PaletteManager.Instance.ApplyPreset(this.SelectedColorGroup.Name);
            Telerik.Windows.Data.EnumMemberViewModel fontSize = System.Linq.Enumerable.FirstOrDefault(this.FontSizes, (e) => {
                        return (((PaletteManager.FontSize)(e.Value))
                                    == DialogState.GetFontSize());
                    });
            // First throws InvalidOperationException if FontSizes has no Normal entry while no
            // stored size matches.
            this.SelectedFontSize = (fontSize ?? System.Linq.Enumerable.First(this.FontSizes, (e) => {
                            return (((PaletteManager.FontSize)(e.Value))
                                        == PaletteManager.FontSize.Normal);
                        }));
        }
        
        /// <summary>
        /// When the upgrade is free, opens the download page. Otherwise it opens the upgrade page
        /// with a table string and the stored license key appended. If the link cannot be opened,
        /// it shows the link-failure dialog.
        /// </summary>
        private void OpenUpgradeOffer() {
            if (this.IsNewVersionUpgradeFree) {
                if (!PermissionsReporter.Core.FileSystem.PathHelper.OpenWebLink(PermissionsReporter.CoreStd.Utility.GlobalStrings.ProductWebsiteDownload)) {
                    Dialogs2.ShowOpenLinkFailed();
                }
            }
            else {
                string licenseKey = PermissionsReporter.Core.Settings.GlobalSettings.Instance.License.LicenseKey;
                if (!PermissionsReporter.Core.FileSystem.PathHelper.OpenWebLink((PermissionsReporter.CoreStd.Utility.GlobalStrings.ProductWebsiteUpgradeLicense + (StringTable.Get(-1439030188) + licenseKey)))) {
                    Dialogs2.ShowOpenLinkFailed();
                }
            }
        }
        
        /// <summary>
        /// Turns a LicenseException from CheckFeature into false after showing its message over the
        /// main window. Any other exception type propagates to the caller.
        /// </summary>
        private static bool CheckFeatureLicense(string feature) {
            try {
                LicenseChecks.CheckFeature(feature, PermissionsReporter.Core.Settings.GlobalSettings.Instance.License);
            }
            catch (PermissionsReporter.Licensing.LicenseException licenseError) {
                LicenseChecks.ShowLicenseError(System.Windows.Application.Current.MainWindow, licenseError.Message);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// The feature license is checked on every call. The window is shown modelessly, brought
        /// back from minimised, refreshed and activated each time. Its Owner is set only when it is
        /// first created.
        /// </summary>
        public void ShowPostScanFilters() {
            if (!MainViewModel.CheckFeatureLicense(StringTable.Get(-1439015648))) {
                return;
            }
            if ((this.postScanFilterEditor == null)) {
                this.postScanFilterEditor = new FilterPickerWindow(this) {
                        Owner = System.Windows.Application.Current.MainWindow,
                    };
            }
            if ((this.postScanFilterEditor.IsVisible == false)) {
                this.postScanFilterEditor.Show();
            }
            if ((this.postScanFilterEditor.WindowState == System.Windows.WindowState.Minimized)) {
                this.postScanFilterEditor.WindowState = System.Windows.WindowState.Normal;
            }
            this.postScanFilterEditor.RefreshFilter();
            this.postScanFilterEditor.Activate();
        }
        
        /// <summary>
        /// Checks the feature license first, then shows KeyCloseWindow modally over the main
        /// window.
        /// </summary>
        private static void ShowScheduler() {
            if (!MainViewModel.CheckFeatureLicense(StringTable.Get(-1439030208))) {
                return;
            }
            new KeyCloseWindow() {
                    Owner = System.Windows.Application.Current.MainWindow,
                }.ShowDialog();
        }
        
        /// <summary>
        /// Runs the pre-scan half of command-line processing first. The last project is auto-loaded
        /// only when the process was not started by a file association or a command file and the
        /// setting is on.
        /// </summary>
        private void OnStartup() {
            this.ProcessCommandLine(false);
            if ((!ProjectState.GetInstance().IsCommandedByFileAssociation() 
                            && !ProjectState.GetInstance().IsCommandedByCommandFile() 
                            && PermissionsReporter.Core.Settings.GlobalSettings.Instance.AutoReloadLastProject)) {
                PermissionsReporter.Model.Project.Instance.LoadLastProject();
                this.Rebind();
            }
        }
        
        /// <summary>
        /// OnNotification receives every NotificationMessage sent on the default messenger,
        /// including the ones this class sends itself.
        /// </summary>
        private void RegisterMessengerRecipients() {
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Register<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, this, new CommunityToolkit.Mvvm.Messaging.MessageHandler<object, Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(this.OnNotification));
        }
        
        /// <summary>
        /// Closes nothing directly; it only sends a notification message to whatever recipients are
        /// registered for it.
        /// </summary>
        private void Exit() {
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022200)));
        }
        
        /// <summary>
        /// Runs in two phases. With scanCompleted false (from OnStartup), it handles compare mode,
        /// a project argument, or a bare folder argument. With true (from OnScanCompleted), it
        /// exports, emails and cleans reports. Any failure is caught below and marks the run as
        /// finished.
        /// </summary>
        private void ProcessCommandLine(bool scanCompleted) {
            try {
                if ((scanCompleted == false)) {
                    // Compare mode requires a license that is not trial-eligible, plus three
                    // arguments. The comparison writes a report without any scan.
                    if (ProjectState.GetInstance().IsCompareMode()) {
                        MainViewModel.EnsureLicensedForCommandLine();
                        string sourcePath;
                        // A missing argument, or one present with a null value, throws. The outer
                        // catch reports it and sets scanCompleted so the finishing steps still
                        // run.
                        if ((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439005919), out sourcePath) == false) || (sourcePath == null)) {
                            throw new System.Exception(StringTable.Get(-1439029830));
                        }
                        string targetPath;
                        if ((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439005934), out targetPath) == false) || (targetPath == null)) {
                            throw new System.Exception(StringTable.Get(-1439029771));
                        }
                        string outputPath;
                        if ((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439005921), out outputPath) == false) || (outputPath == null)) {
                            throw new System.Exception(StringTable.Get(-1439029964));
                        }
                        // Both input files are checked before any import, using the
                        // long-path-aware existence check.
                        if ((PermissionsReporter.Core.FileSystem.PathCommon.GetFileExistsLong(sourcePath) == false)) {
                            throw new System.Exception((StringTable.Get(-1439029901) + (sourcePath + StringTable.Get(-1439006035))));
                        }
                        if ((PermissionsReporter.Core.FileSystem.PathCommon.GetFileExistsLong(targetPath) == false)) {
                            throw new System.Exception((StringTable.Get(-1439029569) + (targetPath + StringTable.Get(-1439006035))));
                        }
                        // Defaults: all root nodes, differences only, and group members compared.
                        ReportComparisonViewModel compareReport = new ReportComparisonViewModel {
                                SourceReportPath = sourcePath,
                                TargetReportPath = targetPath,
                                CompareAllRootNodes = true,
                                ShowDifferencesOnly = true,
                                CompareGroupMembers = true,
                            };
                        string startingPath;
                        // A starting-path argument limits the comparison to that path and turns
                        // off the all-root-nodes mode. A present argument with a null value still
                        // assigns null.
                        if (ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439029525), out startingPath)) {
                            compareReport.StartingPath = startingPath;
                            compareReport.CompareAllRootNodes = false;
                        }
                        compareReport.ImportReports(false);
                        compareReport.StartComparison(false);
                        // An output path without an extension throws only after the comparison has
                        // run.
                        string outputExt = System.IO.Path.GetExtension(outputPath);
                        if (string.IsNullOrEmpty(outputExt)) {
                            throw new System.Exception(StringTable.Get(-1439029541));
                        }
                        string reportPath = MainViewModel.GetOutputPath(outputPath);
                        // The one extension matching this table entry, compared
                        // case-insensitively, goes to WriteCsvFile; every other extension goes to
                        // WriteExcelFile.
                        if (outputExt.Equals(StringTable.Get(-1439001734), System.StringComparison.OrdinalIgnoreCase)) {
                            compareReport.WriteCsvFile(reportPath);
                        }
                        else {
                            compareReport.WriteExcelFile(reportPath);
                        }
                        // Only the single comparison report is emailed. Setting scanCompleted
                        // makes the command-file finishing steps below run now, because no scan
                        // will follow.
                        MainViewModel.EmailReports(new System.Collections.Generic.List<string> { reportPath });
                        scanCompleted = true;
                    }
                    else {
                        string projectPath;
                        if (((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1438999369), out projectPath) == true) 
                                    && (projectPath != null))) {
                            // The file-existence check runs before the license check, so a missing
                            // project file is reported even when the license would refuse the run.
                            if ((PermissionsReporter.Core.FileSystem.PathCommon.GetFileExistsLong(projectPath) == false)) {
                                throw new System.Exception((StringTable.Get(-1439029745) + (projectPath + StringTable.Get(-1439006035))));
                            }
                            MainViewModel.EnsureLicensedForCommandLine();
                            this.LoadProject(projectPath);
                            string folderList;
                            // Project folders are cleared before the list is read. If reading
                            // fails, the project is left with no folders, and the
                            // ActiveFolderCount check below then throws.
                            if ((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439029683), out folderList) 
                                        && (folderList != null))) {
                                try {
                                    PermissionsReporter.Model.Project.Instance.Folders.Clear();
                                    // When the value contains this table string
                                    // (case-insensitive), it is treated as a file path and read
                                    // line by line. Otherwise it is split on FilterDelimiter. Each
                                    // path is trimmed and added as checked.
                                    string[] folderPaths = (folderList.Contains(StringTable.Get(-1439029313), System.StringComparison.OrdinalIgnoreCase) ? System.IO.File.ReadAllLines(folderList) : folderList.Split(MainViewModel.FilterDelimiter, System.StringSplitOptions.RemoveEmptyEntries));
                                    if ((folderPaths.Length != 0)) {
                                        PermissionsReporter.Model.Project.Instance.Folders.AddRange((from path in folderPaths
                                                    select new PermissionsReporter.Model.ProjectFolder(path.Trim(), true)).ToList(), false);
                                    }
                                }
                                catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                                    PermissionsReporter.Core.Logging.Logger.Instance.AddError((StringTable.Get(-1439029334) + ex.Message), folderList);
                                }
                            }
                            // Zero checked folders aborts the run with an exception, whether they
                            // came from the project or from the argument.
                            if ((PermissionsReporter.Model.Project.Instance.ActiveFolderCount == 0)) {
                                throw new System.Exception(StringTable.Get(-1439029253));
                            }
                            // Without the GUI option, the scan starts here, and OnScanCompleted
                            // later calls this method with true. With it, the user starts the
                            // scan.
                            if ((ProjectState.GetInstance().RunAsGui() == false)) {
                                this.StartScan(false);
                            }
                        }
                        else {
                            // With no project argument, the first token after the program path is
                            // taken as a folder path. A command line with only the program path
                            // does nothing.
                            string[] argv = ProjectState.SplitCommandLine(System.Environment.CommandLine);
                            if ((argv.Length > 1)) {
                                string folderPath = argv[1];
                                ProjectState.GetInstance().SetCommandedByContextMenu(true);
                                // When enabled and the template project exists, it is loaded for
                                // its settings, then its folders are cleared and ProjectPath is
                                // blanked, so a later SaveProject prompts for a new path instead
                                // of overwriting the template.
                                if ((PermissionsReporter.Core.Settings.GlobalSettings.Instance.ShellContextMenuLoadProject && PermissionsReporter.Core.FileSystem.PathCommon.GetFileExistsLong(PermissionsReporter.Core.Settings.GlobalSettings.Instance.ShellContextMenuProjectPath))) {
                                    try {
                                        this.LoadProject(PermissionsReporter.Core.Settings.GlobalSettings.Instance.ShellContextMenuProjectPath);
                                        PermissionsReporter.Model.Project.Instance.Folders.Clear();
                                        PermissionsReporter.Model.Project.Instance.ProjectPath = string.Empty;
                                        this.OnPropertyChanged(StringTable.Get(-1439028855));
                                    }
                                    catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                                        PermissionsReporter.Core.Logging.Logger.Instance.AddError((StringTable.Get(-1439029467) + ex.Message), PermissionsReporter.Core.Settings.GlobalSettings.Instance.ShellContextMenuProjectPath);
                                    }
                                }
                                // The folder goes through GetWhackedPath, and the project is
                                // marked dirty, so StartNewScan will ask for confirmation before
                                // discarding it.
                                PermissionsReporter.Model.Project.Instance.Folders.Add(new PermissionsReporter.Model.ProjectFolder {
                                            FolderPath = PermissionsReporter.Core.FileSystem.PathCommon.GetWhackedPath(folderPath),
                                            IsChecked = true,
                                        });
                                PermissionsReporter.Model.Project.Instance.IsDirty = true;
                                this.OnPropertyChanged(StringTable.Get(-1439029405));
                                this.OnPropertyChanged(StringTable.Get(-1439029420));
                                if ((ProjectState.GetInstance().RunAsGui() == false)) {
                                    this.StartScan(false);
                                }
                            }
                        }
                    }
                }
                else {
                    // Post-scan phase, which acts only when an output argument is present. Export
                    // settings start from defaults and are replaced by a config file when one is
                    // given; if the config fails to load, the error is logged and the defaults are
                    // kept.
                    string outputPaths;
                    if (((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439005921), out outputPaths) == true) 
                                && (outputPaths != null))) {
                        ExportViewModel exportSettings = new ExportViewModel();
                        string configPath;
                        if (((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439031120), out configPath) == true) 
                                    && (configPath != null))) {
                            try {
                                exportSettings.LoadConfig(configPath);
                            }
                            catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                                PermissionsReporter.Core.Logging.Logger.Instance.AddError((StringTable.Get(-1439031129) + ex.Message), configPath);
                            }
                        }
                        // Each output path is exported on its own. A failure is logged and
                        // skipped, so exportedReportPaths holds only successful exports, and only
                        // those are emailed and used for cleanup.
                        string[] rawPaths = outputPaths.Split(MainViewModel.FilterDelimiter, System.StringSplitOptions.RemoveEmptyEntries);
                        System.Collections.Generic.List<string> exportedReportPaths = new System.Collections.Generic.List<string>();
                        foreach (string rawPath in rawPaths) {
                            try {
                                string exportPath = MainViewModel.GetOutputPath(rawPath.Trim());
                                MainViewModel.ExportReport(exportPath, exportSettings);
                                exportedReportPaths.Add(exportPath);
                            }
                            catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                                PermissionsReporter.Core.Logging.Logger.Instance.AddError((StringTable.Get(-1439031160) + ex.Message), rawPath);
                            }
                        }
                        MainViewModel.EmailReports(exportedReportPaths);
                        string cleanDays;
                        int cleanDaysValue;
                        // A non-numeric day count skips cleanup; CleanOldReports ignores values of
                        // 0 or less.
                        if ((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439031084), out cleanDays) 
                                    && int.TryParse(cleanDays, out cleanDaysValue))) {
                            MainViewModel.CleanOldReports(exportedReportPaths, cleanDaysValue);
                        }
                    }
                }
            }
            catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                scanCompleted = true;
                if (System.Environment.UserInteractive) {
                    MainViewModel.DialogService?.ShowError(ex, null);
                }
                else {
                    PermissionsReporter.Core.Logging.Logger.Instance.AddError(ex, string.Empty);
                }
            }
            // Runs only for command-file launches that are finished. In the first phase, a started
            // scan leaves scanCompleted false, so this block runs later from OnScanCompleted. The
            // log is saved while ignoring errors, and the application exits unless the GUI option
            // is set.
            if ((scanCompleted && ProjectState.GetInstance().IsCommandedByCommandFile())) {
                string logPath;
                if ((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439031095), out logPath) 
                            && (logPath != null))) {
                    PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => {
                            PermissionsReporter.Core.Logging.Logger.Instance.SaveLog(logPath);
                        });
                }
                if ((ProjectState.GetInstance().RunAsGui() == false)) {
                    this.Exit();
                }
            }
        }
        
        /// <summary>
        /// Deletes old report files from each directory that received an export. A day count of 0
        /// or less does nothing.
        /// </summary>
        private static void CleanOldReports(System.Collections.Generic.IEnumerable<string> filePaths, int schedulerCleanDaysValue) {
            if ((schedulerCleanDaysValue <= 0)) {
                return;
            }
            System.Collections.Generic.List<string> validExtensions = new System.Collections.Generic.List<string> {
                    StringTable.Get(-1439001747),
                    StringTable.Get(-1439001841),
                    StringTable.Get(-1439001853),
                    StringTable.Get(-1439001734),
                    StringTable.Get(-1439001768),
                    StringTable.Get(-1439001759),
                };
            System.Collections.Generic.List<string> parentPaths = new System.Collections.Generic.List<string>();
            // The cutoff is midnight today minus the day count. For example, with 7 days, any time
            // on the 15th gives the 8th at 00:00, and files created before that are removed.
            // Reports just exported are created after the cutoff, so they are kept.
            System.DateTime oldestCreationTime = System.DateTime.Now.Date.AddDays(-schedulerCleanDaysValue);
            foreach (string filePath in filePaths) {
                try {
                    string parentPath = new System.IO.FileInfo(filePath).DirectoryName;
                    // Each directory is handled once, compared case-insensitively. A path with no
                    // directory part is skipped.
                    if (((string.IsNullOrEmpty(parentPath) == true) 
                                || System.Linq.Enumerable.Contains(parentPaths, parentPath, System.StringComparer.OrdinalIgnoreCase))) {
                        continue;
                    }
                    // Directory.GetFiles without a pattern lists only the top level, so
                    // subdirectories are never touched.
                    string[] parentFilePaths = System.IO.Directory.GetFiles(parentPath);
                    foreach (string parentFilePath in parentFilePaths) {
                        System.IO.FileInfo reportFile = new System.IO.FileInfo(parentFilePath);
                        // A file is kept when it no longer exists, when it was created on or after
                        // the cutoff, or when its extension is not one of the six listed, compared
                        // case-insensitively. Only creation time is considered.
                        if (((reportFile.Exists == false) 
                                    || ((reportFile.CreationTime >= oldestCreationTime) 
                                    || (System.Linq.Enumerable.Contains(validExtensions, reportFile.Extension, System.StringComparer.OrdinalIgnoreCase) == false)))) {
                            continue;
                        }
                        try {
                            PermissionsReporter.Core.FileSystem.PathCommon.DeleteFilePathLong(parentFilePath, false);
                        }
                        catch (System.Exception ex) {
                            PermissionsReporter.Core.Logging.Logger.Instance.AddError((StringTable.Get(-1439031237) + ex.Message), parentFilePath);
                        }
                    }
                    // The directory is recorded only after all its files have been processed. If
                    // GetFiles throws, a later report in the same directory tries it again.
                    parentPaths.Add(parentPath);
                }
                catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                    PermissionsReporter.Core.Logging.Logger.Instance.AddError((StringTable.Get(-1439031272) + ex.Message), filePath);
                }
            }
        }
        
        /// <summary>
        /// Refuses command-line work when the license is trial-eligible. The exception message
        /// includes the current Windows user name, and callers catch it in ProcessCommandLine's
        /// outer handler.
        /// </summary>
        private static void EnsureLicensedForCommandLine() {
            if (LicenseChecks.IsEligibleForTrial()) {
                throw new System.Exception(((StringTable.Get(-1439031190) + System.Environment.UserName) 
                                + StringTable.Get(-1439030851)));
            }
        }
        
        /// <summary>
        /// Without a recipients argument, it returns silently. An empty report list or unconfigured
        /// email is logged and nothing is sent.
        /// </summary>
        private static void EmailReports(System.Collections.Generic.List<string> reportPaths) {
            string recipients;
            if ((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439030899), out recipients) == false) || (recipients == null)) {
                return;
            }
            if ((reportPaths.Count <= 0)) {
                PermissionsReporter.Core.Logging.Logger.Instance.AddError(StringTable.Get(-1439030791), string.Empty);
                return;
            }
            if ((PermissionsReporter.Core.Settings.GlobalSettings.Instance.IsEmailConfigured == false)) {
                PermissionsReporter.Core.Logging.Logger.Instance.AddError(StringTable.Get(-1439031002), string.Empty);
                return;
            }
            string subjectArgument;
            // The subject argument wins over the configured subject, but only when it is present
            // and not null.
            string subject = ((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439030968), out subjectArgument) == true) 
                        && (subjectArgument != null)) ? subjectArgument : PermissionsReporter.Core.Settings.GlobalSettings.Instance.EmailSubject;
            string messageBody = PermissionsReporter.Core.Settings.GlobalSettings.Instance.EmailMessageBody;
            string attachMode;
            // Attachments are zipped unless the attach-mode argument exactly equals one table
            // value, compared ordinally and case-sensitively. A missing or null argument means
            // zipping.
            bool zipAttachments = ((ProjectState.GetInstance().TryGetArgument(StringTable.Get(-1439030593), out attachMode) == false) 
                        || ((attachMode == null) 
                        || (attachMode.Equals(StringTable.Get(-1439030640), System.StringComparison.Ordinal) == false)));
            // The zip always goes to the same file name in the user's temp folder, and
            // ArchiveOpenMode.Create builds a new archive there.
            string zipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), StringTable.Get(-1439030625));
            try {
                if ((zipAttachments == true)) {
                    using (Rebex.IO.Compression.ZipArchive archive = new Rebex.IO.Compression.ZipArchive(zipPath, Rebex.IO.Compression.ArchiveOpenMode.Create)) {
                        foreach (string filePath in reportPaths) {
                            // Entries are named by file name only, without their directories.
                            archive.AddFile(filePath, System.IO.Path.GetFileName(filePath));
                        }
                    }
                }
                // Sends either the single zip or the individual report paths. The last argument,
                // 90, is passed straight to EmailSender.
                EmailSender.Send(PermissionsReporter.Core.Settings.GlobalSettings.Instance, subject, recipients, messageBody, (zipAttachments ? new System.Collections.Generic.List<string> {
                            zipPath,
                        } : reportPaths), 90);
            }
            catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                PermissionsReporter.Core.Logging.Logger.Instance.AddError((StringTable.Get(-1439030543) + ex.Message), (zipAttachments ? zipPath : string.Empty));
            }
            finally {
                // The temp zip is removed after every attempt, successful or not. Only
                // Win32Exception from the delete is caught and logged; other delete errors
                // propagate.
                if (((zipAttachments 
                                && PermissionsReporter.Core.FileSystem.PathCommon.GetFileExistsLong(zipPath)) 
                                == true)) {
                    try {
                        PermissionsReporter.Core.FileSystem.PathCommon.DeleteFilePathLong(zipPath, false);
                    }
                    catch (System.ComponentModel.Win32Exception ex) {
                        PermissionsReporter.Core.Logging.Logger.Instance.AddError((StringTable.Get(-1439030564) + ex.Message), zipPath);
                    }
                }
            }
        }
        
        /// <summary>
        /// The argument is an output path. It is trimmed, and when timestamps are enabled, the last
        /// occurrence of the file's base name gets a separator and the current time appended. For
        /// example, D:\report\report.xlsx becomes D:\report\report, then the separator and stamp,
        /// then .xlsx, and the folder name is left unchanged.
        /// </summary>
        private static string GetOutputPath(string projectPath) {
            string outputPath = projectPath.Trim();
            if ((ProjectState.GetInstance().AppendTimestamp() == true)) {
                string outputFileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(outputPath);
                string timestampedFileName = outputFileNameNoExt + StringTable.Get(-1439030749) 
                            + System.DateTime.Now.ToString(StringTable.Get(-1439030741));
                outputPath = PermissionsReporter.Core.Extensions.ExtensionMethods.ReplaceLastOccurrence(outputPath, outputFileNameNoExt, timestampedFileName);
            }
            return outputPath;
        }
        
        /// <summary>
        /// Modal window owned by the main window.
        /// </summary>
        private static void ShowAbout() {
            new AboutWindow() {
                    Owner = System.Windows.Application.Current.MainWindow,
                }.ShowDialog();
        }
        
        /// <summary>
        /// Flips the persisted file-summary flag and raises the two notifications that drive the
        /// flag and its visibility.
        /// </summary>
        public void ToggleFileFilterSummary() {
            DialogState.SetFileFilterSummaryVisible(!this.IsFilePermissionsReportFilterSummaryVisible);
            this.OnPropertyChanged(StringTable.Get(-1439030755));
            this.OnPropertyChanged(StringTable.Get(-1439030704));
        }
        
        /// <summary>
        /// Same two notifications as the toggle, but the flag is always set to false.
        /// </summary>
        public void HideFileFilterSummary() {
            DialogState.SetFileFilterSummaryVisible(false);
            this.OnPropertyChanged(StringTable.Get(-1439030755));
            this.OnPropertyChanged(StringTable.Get(-1439030704));
        }
        
        /// <summary>
        /// Mirrors HideFileFilterSummary for the share report summary.
        /// </summary>
        public void HideShareFilterSummary() {
            DialogState.SetShareFilterSummaryVisible(false);
            this.OnPropertyChanged(StringTable.Get(-1439030362));
            this.OnPropertyChanged(StringTable.Get(-1439030385));
        }
        
        /// <summary>
        /// Shows the link-failure dialog when OpenWebLink reports it could not open the product
        /// website.
        /// </summary>
        public static void OpenWebsite() {
            if (!PermissionsReporter.Core.FileSystem.PathHelper.OpenWebLink(PermissionsReporter.CoreStd.Utility.GlobalStrings.ProductWebsite)) {
                Dialogs2.ShowOpenLinkFailed();
            }
        }
        
        /// <summary>
        /// Convert.ToInt32 turns null into tab 0 and throws FormatException for non-numeric text.
        /// The SelectedTabIndex setter does nothing for the current tab.
        /// </summary>
        public void SelectTab(string value) {
            this.SelectedTabIndex = System.Convert.ToInt32(value);
        }
        
        public static void ShowHelpSearch() {
            HelpLauncher.ShowSearch();
        }
        
        public static void ShowHelpContents() {
            HelpLauncher.ShowContents();
        }
        
        public static void ShowGettingStarted() {
            HelpLauncher.ShowTopic(StringTable.Get(-1439030309));
        }
        
        /// <summary>
        /// Shows SmtpSettingsWindow modally. Palette resources are refreshed only when the dialog
        /// returns true; false and null leave them as they are.
        /// </summary>
        public static void ConfirmReset() {
            if ((new SmtpSettingsWindow() {
                        Owner = System.Windows.Application.Current.MainWindow,
                    }).ShowDialog().GetValueOrDefault()) {
                PaletteManager.RefreshResources();
            }
        }
        
        /// <summary>
        /// The flag is cleared in finally, so an exception from the window cannot leave
        /// PromptToShowErrors suppressed for good.
        /// </summary>
        public void ShowErrors() {
            try {
                this.isShowingErrors = true;
                new ErrorsWindow() {
                        Owner = System.Windows.Application.Current.MainWindow,
                    }.ShowDialog();
            }
            finally {
                this.isShowingErrors = false;
            }
        }
        
        /// <summary>
        /// Asks for confirmation only when interactive, not launched by file association or command
        /// file, and the project is dirty. Declining aborts. With no DialogService, it proceeds
        /// without asking. It then opens the project settings dialog as a new project on tab 0 and
        /// starts no scan itself.
        /// </summary>
        public void StartNewScan() {
            if ((System.Environment.UserInteractive 
                        && !ProjectState.GetInstance().IsCommandedByFileAssociation() 
                        && !ProjectState.GetInstance().IsCommandedByCommandFile() 
                        && PermissionsReporter.Model.Project.Instance.IsDirty)) {
                if ((MainViewModel.DialogService?.Confirm(StringTable.Get(-1439030323), null) == false)) {
                    return;
                }
            }
            this.ShowOptions(true, 0);
        }
        
        /// <summary>
        /// Opens the project settings dialog directly on tab 6.
        /// </summary>
        public void ShowFilterDialog() {
            this.ShowOptions(6);
        }
        
        public void ShowOptions(int tabIndex) {
            this.ShowOptions(false, tabIndex);
        }
        
        /// <summary>
        /// Shows the project settings dialog modally. Notifications and the status refresh are
        /// raised whatever the result, and the raw nullable result is returned to the caller.
        /// </summary>
        public System.Nullable<bool> ShowOptions(bool isNewProject, int tabIndex) {
            System.Nullable<bool> dialogResult = new ProjectSettingsWindow(isNewProject, tabIndex) {
                    Owner = System.Windows.Application.Current.MainWindow,
                }.ShowDialog();
            this.OnPropertyChanged(StringTable.Get(-1439030405));
            this.OnPropertyChanged(StringTable.Get(-1439028855));
            this.OnPropertyChanged(StringTable.Get(-1439009278));
            this.OnPropertyChanged(StringTable.Get(-1439030445));
            this.OnPropertyChanged(StringTable.Get(-1439029405));
            this.OnPropertyChanged(StringTable.Get(-1439029420));
            this.RaiseStatusChanged();
            return dialogResult;
        }
        
        /// <summary>
        /// With no checked folders, the message depends on the case: one message when the project
        /// has no folders at all, another when all folders are unchecked. It is sent as an
        /// Exception over the messenger rather than thrown, and no scan starts.
        /// </summary>
        private void RunScan() {
            if ((PermissionsReporter.Model.Project.Instance.ActiveFolderCount == 0)) {
                string message = ((PermissionsReporter.Model.Project.Instance.Folders.Count == 0) 
                            ? StringTable.Get(-1439023904) : StringTable.Get(-1439023943));
                CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<System.Exception>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new System.Exception(message));
                return;
            }
            this.StartScan(true);
        }
        
        /// <summary>
        /// Sends three start messages, clears old results, and sets the scan filter to the
        /// project's rule group, or null when the project filter is off. It then starts the scan.
        /// The continuation runs OnScanCompleted on the caller's synchronization context, so this
        /// must be called from the UI thread: FromCurrentSynchronizationContext throws
        /// InvalidOperationException when there is no current context.
        /// </summary>
        public void StartScan(bool keepCurrentData) {
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022276)));
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022309)));
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022321)));
            DataRoot.GetInstance().ClearResults();
            DataRoot.GetInstance().SetScanFilter((PermissionsReporter.Model.Project.Instance.ProjectFilterEnabled ? PermissionsReporter.Model.Project.Instance.ScanFilterRuleGroup : null));
            ScanManager.GetInstance().ExecuteAsync(PermissionsReporter.Model.Project.Instance, keepCurrentData).ContinueWith(this.OnScanCompleted, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            // The starting refresh raises the wider set of notifications and leaves the timer
            // running, so status updates every 2 seconds until completion.
            this.RefreshStatus(true, false);
            this.refreshTimer.Start();
        }
        
        /// <summary>
        /// Skipped while the errors window is open, when the user has turned the prompt off, while
        /// shutting down, or when the main window is missing or not yet loaded.
        /// </summary>
        private void PromptToShowErrors() {
            if (this.isShowingErrors) {
                return;
            }
            if ((DialogState.IsErrorPromptEnabled() == false)) {
                return;
            }
            System.Windows.Window mainWindow = System.Windows.Application.Current.MainWindow;
            if (((this.IsShuttingDown 
                        || (mainWindow == null)) 
                        || !mainWindow.IsLoaded)) {
                return;
            }
            using (Ookii.Dialogs.Wpf.TaskDialog promptNag = new Ookii.Dialogs.Wpf.TaskDialog()) {
                promptNag.Width = 250;
                promptNag.CenterParent = true;
                promptNag.WindowTitle = StringTable.Get(-1439024068);
                promptNag.Content = StringTable.Get(-1439024107);
                promptNag.MainIcon = Ookii.Dialogs.Wpf.TaskDialogIcon.Warning;
                promptNag.VerificationText = StringTable.Get(-1439021794);
                Ookii.Dialogs.Wpf.TaskDialogButton yesButton = new Ookii.Dialogs.Wpf.TaskDialogButton(Ookii.Dialogs.Wpf.ButtonType.Yes);
                promptNag.Buttons.Add(yesButton);
                promptNag.Buttons.Add(new Ookii.Dialogs.Wpf.TaskDialogButton(Ookii.Dialogs.Wpf.ButtonType.No));
                // Only the Yes button opens the errors window; No or closing the dialog does not.
                if ((promptNag.ShowDialog(System.Windows.Application.Current.MainWindow) == yesButton)) {
                    this.ShowErrors();
                }
                // The verification checkbox is read whichever button was pressed, so ticking it
                // and choosing No still turns off future prompts.
                if ((promptNag.IsVerificationChecked == true)) {
                    DialogState.SetErrorPromptEnabled(false);
                }
            }
        }
        
        /// <summary>
        /// Raises six notifications and is shared by ShowOptions, RefreshViewModel and
        /// RefreshStatus.
        /// </summary>
        public void RaiseStatusChanged() {
            this.OnPropertyChanged(StringTable.Get(-1439023698));
            this.OnPropertyChanged(StringTable.Get(-1439023744));
            this.OnPropertyChanged(StringTable.Get(-1439023628));
            this.OnPropertyChanged(StringTable.Get(-1439023643));
            this.OnPropertyChanged(StringTable.Get(-1439023677));
            this.OnPropertyChanged(StringTable.Get(-1439023809));
        }
        
        /// <summary>
        /// The timer is stopped first so a slow refresh cannot overlap the next tick. Starting or
        /// completing raises the wider notification set, and every call raises the status set.
        /// Completion also sends two messages and leaves the timer stopped.
        /// </summary>
        private void RefreshStatus(bool isStarting, bool isCompleted) {
            try {
                this.refreshTimer.Stop();
                if (((isStarting || isCompleted) == true)) {
                    this.OnPropertyChanged(StringTable.Get(-1439023848));
                    this.OnPropertyChanged(StringTable.Get(-1439030405));
                    this.OnPropertyChanged(StringTable.Get(-1439030151));
                    this.OnPropertyChanged(StringTable.Get(-1439023754));
                    this.OnPropertyChanged(StringTable.Get(-1439023770));
                    this.OnPropertyChanged(StringTable.Get(-1439023787));
                    this.OnPropertyChanged(StringTable.Get(-1439030062));
                    this.OnPropertyChanged(StringTable.Get(-1439030075));
                    this.OnPropertyChanged(StringTable.Get(-1439030233));
                    this.OnPropertyChanged(StringTable.Get(-1439030272));
                    this.OnPropertyChanged(StringTable.Get(-1439029420));
                }
                this.OnPropertyChanged(StringTable.Get(-1439023439));
                this.OnPropertyChanged(StringTable.Get(-1439023451));
                this.OnPropertyChanged(StringTable.Get(-1439023463));
                this.OnPropertyChanged(StringTable.Get(-1439023376));
                this.OnPropertyChanged(StringTable.Get(-1439023392));
                this.RaiseStatusChanged();
                // The tree map notification is raised on every tick while the map is visible, and
                // also once at start and once at completion even when it is hidden.
                if (((this.TreeMapVisible || (isStarting || isCompleted)) == true)) {
                    this.OnPropertyChanged(StringTable.Get(-1439028296));
                }
                if ((isCompleted == true)) {
                    CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022141)));
                    CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022103)));
                }
            }
            finally {
                // The restart sits in finally, so a throwing notification handler cannot stop
                // periodic refresh mid-scan. ShowImport's completion-style call therefore also
                // leaves the timer stopped.
                if ((isCompleted == false)) {
                    this.refreshTimer.Start();
                }
            }
        }
        
        /// <summary>
        /// Asks ScanManager to cancel. Completion still arrives through OnScanCompleted, which then
        /// skips command-line processing and the error prompt.
        /// </summary>
        public static void CancelScan() {
            ScanManager.GetInstance().Cancel();
        }
        
        /// <summary>
        /// Exceptions from Project.LoadProject propagate to the caller, and Rebind runs only after
        /// a successful load. OpenProject and ProcessCommandLine each catch these exceptions.
        /// </summary>
        public void LoadProject(string filePath) {
            PermissionsReporter.Model.Project.Instance.LoadProject(filePath);
            this.Rebind();
        }
        
        /// <summary>
        /// A null or empty path opens a file picker. If the picker is cancelled, the path stays
        /// empty and the method returns. A whitespace-only path also returns without loading.
        /// </summary>
        public void OpenProject(string filePath) {
            if (string.IsNullOrEmpty(filePath)) {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog {
                        DefaultExt = StringTable.Get(-1439001747),
                        Filter = PermissionsReporter.CoreStd.Utility.GlobalStrings.ProjectFileFilter,
                    };
                System.Nullable<bool> result = openFileDialog.ShowDialog();
                if (((result.GetValueOrDefault() == true) 
                            && !string.IsNullOrEmpty(openFileDialog.FileName))) {
                    filePath = openFileDialog.FileName;
                }
            }
            if (string.IsNullOrWhiteSpace(filePath)) {
                return;
            }
            try {
                this.LoadProject(filePath);
            }
            catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                ProjectHistory.GetInstance().RemovePath(filePath);
                MainViewModel.DialogService?.ShowError((StringTable.Get(-1439023402) + (PermissionsReporter.CoreStd.Utility.GlobalStrings.ApplicationName + (StringTable.Get(-1439023603) + ex.Message))), null);
            }
        }
        
        /// <summary>
        /// Prompts for a path when none is set or when forced. A cancelled prompt saves nothing.
        /// When forced, the suggested name is the default one instead of the last project's.
        /// </summary>
        public void SaveProject(bool forcePromptUser) {
            try {
                string filePath = PermissionsReporter.Model.Project.Instance.ProjectPath;
                // The non-short-circuit | evaluates both sides; either an empty project path or a
                // forced prompt leads to the dialog.
                if ((string.IsNullOrEmpty(PermissionsReporter.Model.Project.Instance.ProjectPath) | forcePromptUser)) {
                    // The last project's file name is suggested only when one is stored and the
                    // prompt is not forced.
                    string fileName = ((string.IsNullOrEmpty(DialogState.GetLastProjectPath()) | forcePromptUser) ? StringTable.Get(-1439023529) : System.IO.Path.GetFileName(DialogState.GetLastProjectPath()));
                    Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog {
                            FileName = fileName,
                            DefaultExt = StringTable.Get(-1439001747),
                            Filter = PermissionsReporter.CoreStd.Utility.GlobalStrings.ProjectFileFilter,
                        };
                    // The path is cleared before the dialog opens, so cancelling leaves it empty
                    // and the save below is skipped.
                    filePath = string.Empty;
                    System.Nullable<bool> result = saveFileDialog.ShowDialog();
                    if (((result.GetValueOrDefault() == true) 
                                && !string.IsNullOrEmpty(saveFileDialog.FileName))) {
                        filePath = saveFileDialog.FileName;
                    }
                }
                if ((string.IsNullOrEmpty(filePath) == false)) {
                    // Notifications and the saved message are raised only after
                    // Project.SaveProject returns. If it throws, the error dialog is shown
                    // instead.
                    PermissionsReporter.Model.Project.Instance.SaveProject(filePath);
                    this.OnPropertyChanged(StringTable.Get(-1439028855));
                    this.OnPropertyChanged(StringTable.Get(-1439023547));
                    this.OnPropertyChanged(StringTable.Get(-1439029405));
                    this.OnPropertyChanged(StringTable.Get(-1439029420));
                    CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022238)));
                }
            }
            catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                MainViewModel.DialogService?.ShowError((StringTable.Get(-1439023192) + ex.Message), null);
            }
        }
        
        /// <summary>
        /// Modal export window. The Export command opens it only while no scan runs.
        /// </summary>
        private static void ShowExport() {
            new ExportWindow() {
                    Owner = System.Windows.Application.Current.MainWindow,
                }.ShowDialog();
        }
        
        /// <summary>
        /// The format is chosen from the file extension, and an unsupported extension throws with
        /// that extension in the message. For each of the four report kinds, only the checked
        /// columns are passed on. The include flags go straight from the export settings to Export.
        /// </summary>
        private static void ExportReport(string outFilePath, ExportViewModel generateReportData) {
            string fileExtension = System.IO.Path.GetExtension(outFilePath);
            ReportExporter.ExportFileFormat exportFileFormat = ReportExporter.ParseFormat(fileExtension);
            if ((exportFileFormat == ReportExporter.ExportFileFormat.ExportFormatUnsupported)) {
                throw new System.Exception((StringTable.Get(-1439023220) + (fileExtension + StringTable.Get(-1439023129))));
            }
            ReportExporter exporter = new ReportExporter(generateReportData.FolderPermissionsColumns.Where((e) => {
                                return e.IsChecked;
                            }), generateReportData.FilePermissionsColumns.Where((e) => {
                                return e.IsChecked;
                            }), generateReportData.SharePermissionsColumns.Where((e) => {
                                return e.IsChecked;
                            }), generateReportData.OwnerReportColumns.Where((e) => {
                                return e.IsChecked;
                            }));
            exporter.Export(outFilePath, exportFileFormat, generateReportData.IncludeFolderData, generateReportData.IncludeOwnerData, generateReportData.IncludeFilePermissionsData, generateReportData.IncludeFilePermissionsDiffData, generateReportData.IncludeSharePermissionsData, generateReportData.IncludeMemberData, generateReportData.HTMLExportMode, generateReportData.IncludeEventLogData, generateReportData.IncludeNestedMemberData, generateReportData.SeparateCsvFieldsSemicolon, generateReportData.IncludeEmptyGroups);
        }
        
        /// <summary>
        /// Checks the feature license, then shows ImportWizardWindow modally.
        /// </summary>
        private static void ShowCompare() {
            if (!MainViewModel.CheckFeatureLicense(StringTable.Get(-1439023156))) {
                return;
            }
            new ImportWizardWindow() {
                    Owner = System.Windows.Application.Current.MainWindow,
                }.ShowDialog();
        }
        
        /// <summary>
        /// Checks the feature license, then holds IsImporting true while FilterSettingsWindow is
        /// open, resetting it in finally. A true result triggers a completion-style refresh, which
        /// sends the completion messages and leaves the timer stopped.
        /// </summary>
        private void ShowImport() {
            if (!MainViewModel.CheckFeatureLicense(StringTable.Get(-1439023325))) {
                return;
            }
            try {
                this.IsImporting = true;
                this.OnPropertyChanged(StringTable.Get(-1439030405));
                if (new FilterSettingsWindow() {
                            Owner = System.Windows.Application.Current.MainWindow,
                        }.ShowDialog().GetValueOrDefault()) {
                    this.RefreshStatus(false, true);
                }
            }
            finally {
                this.IsImporting = false;
                this.OnPropertyChanged(StringTable.Get(-1439030405));
            }
        }
        
        private static void ShowCommandLineHelp() {
            HelpLauncher.ShowTopic(StringTable.Get(-1439023343));
        }
        
        private static void ShowFilterHelp() {
            HelpLauncher.ShowTopic(StringTable.Get(-1439023356));
        }
        
        /// <summary>
        /// Shows the license dialog over the main window without version update details.
        /// </summary>
        public void ShowLicense() {
            this.ShowLicense(System.Windows.Application.Current.MainWindow, false);
        }
        
        /// <summary>
        /// The update panel is dismissed before the dialog opens. The two notifications are raised
        /// only when the dialog returns true.
        /// </summary>
        public void ShowLicense(System.Windows.Window owner, bool showVersionUpdateInfo) {
            if (this.IsNewVersionAvailable) {
                this.IsNewVersionAvailable = false;
            }
            if ((new ConfirmationDialog(showVersionUpdateInfo) {
                        Owner = owner,
                    }.ShowDialog().GetValueOrDefault() == true)) {
                this.OnPropertyChanged(StringTable.Get(-1439028855));
                this.OnPropertyChanged(StringTable.Get(-1439030151));
            }
        }
        
        /// <summary>
        /// Compares the running assembly version with the latest available one, using the
        /// configured proxy and the decrypted proxy password. For example, running 4.2 against
        /// available 4.3 with a licensed major of 4 is free, while available 5.0 with a licensed
        /// major of 4 is not, unless the license is free.
        /// </summary>
        private async void CheckForNewVersion() {
            try {
                System.Version runningVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // The await resumes on the captured synchronization context, if there is one,
                // before the properties below raise their notifications.
                System.Version availableVersion = await PermissionsReporter.CoreStd.Utility.VersionHelper.GetLatestVersion(System.Threading.CancellationToken.None, PermissionsReporter.Core.Settings.GlobalSettings.Instance.EnableWebProxy, PermissionsReporter.Core.Settings.GlobalSettings.Instance.ProxyAddress, PermissionsReporter.Core.Settings.GlobalSettings.Instance.ProxyServerPort, PermissionsReporter.Core.Settings.GlobalSettings.Instance.ProxyUsername, PermissionsReporter.Core.Utility.CryptoHelper.DecryptString(PermissionsReporter.Core.Settings.GlobalSettings.Instance.ProxyPasswordEncrypted));
                if ((runningVersion < availableVersion)) {
                    // Nothing is shown once shutdown has started.
                    if ((this.IsShuttingDown == false)) {
                        try {
                            PermissionsReporter.Licensing.LicenseInfo license = new PermissionsReporter.Licensing.LicenseInfo(PermissionsReporter.Core.Settings.GlobalSettings.Instance.License, false, false);
                            this.IsNewVersionUpgradeFree = (license.IsFreeLicense 
                                        || (availableVersion.Major == license.MajorVersionLicensed));
                        }
                        catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                            this.IsNewVersionUpgradeFree = true;
                        }
                        this.IsNewVersionAvailable = true;
                    }
                }
            }
            catch (System.Exception) {
            }
        }
        
        /// <summary>
        /// Reached through NewProjectCommand; StartNewScan runs only while no scan is active.
        /// </summary>
        private void NewProject() {
            PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(this.StartNewScan, () => {
                        return this.IsNotRunning;
                    });
        }
        
        private bool CanEditProject() {
            return this.IsNotRunning;
        }
        
        private bool CanLoadProject() {
            return this.IsNotRunning;
        }
        
        /// <summary>
        /// The parameter is captured as a string and converted only when the guard passes.
        /// ExecIfTrue skips the save entirely while a scan runs.
        /// </summary>
        private void SaveProjectFromCommand(string value) {
            string promptUser = value;
            PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(() => {
                    this.SaveProject(System.Convert.ToBoolean(promptUser));
                }, () => {
                    return this.IsNotRunning;
                });
        }
        
        /// <summary>
        /// Cancelling is allowed only while a scan is running; otherwise the command does nothing.
        /// </summary>
        private void Cancel() {
            PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(MainViewModel.CancelScan, () => {
                    return this.CanCancel();
                });
        }
        
        private bool CanCancel() {
            return this.IsRunning;
        }
        
        private bool CanRun() {
            return this.IsNotRunning;
        }
        
        private bool CanShowErrors() {
            return this.HasErrors;
        }
        
        /// <summary>
        /// Export is allowed only while idle; ShowExport is static and uses no state from this
        /// instance.
        /// </summary>
        private void Export() {
            PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(MainViewModel.ShowExport, () => {
                    return this.CanExport();
                });
        }
        
        private bool CanExport() {
            return this.IsNotRunning;
        }
        
        /// <summary>
        /// The import dialog can open only while no scan runs, because ShowImport's completion
        /// refresh would otherwise stop the refresh timer mid-scan.
        /// </summary>
        private void Import() {
            PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(this.ShowImport, () => {
                    return this.IsNotRunning;
                });
        }
        
        private void Compare() {
            PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(MainViewModel.ShowCompare, () => {
                    return this.IsNotRunning;
                });
        }
        
        private bool CanShowGlobalOptions() {
            return this.IsNotRunning;
        }
        
        /// <summary>
        /// Goes through the setter, so both update-panel notifications are raised.
        /// </summary>
        private void CloseUpdatePanel() {
            this.IsNewVersionAvailable = false;
        }
        
        /// <summary>
        /// Opens project settings on tab 6 through ShowFilterDialog, but only while idle.
        /// </summary>
        private void OpenScanFilter() {
            PermissionsReporter.Core.Utility.LanguageUtils.ExecIfTrue(() => {
                    this.ShowFilterDialog();
                }, () => {
                    return this.CanShowScanFilter();
                });
        }
        
        private bool CanShowScanFilter() {
            return this.IsNotRunning;
        }
        
        /// <summary>
        /// Each tick performs a plain refresh. RefreshStatus restarts the timer, so ticking
        /// continues until a completion call stops it.
        /// </summary>
        private void OnRefreshTimerTick(object sender, System.EventArgs e) {
            this.RefreshStatus(false, false);
        }
        
        /// <summary>
        /// Does nothing if the editor was never created. The field keeps its reference after Close.
        /// </summary>
        private void ClosePostScanFilterEditor() {
            this.postScanFilterEditor?.Close();
        }
        
        /// <summary>
        /// Matches the text against five table entries in order, and unmatched messages are
        /// ignored. The last branch checks the feature license before ResetAndEditPostScanFilters,
        /// so an unlicensed user's filters are not replaced by the template.
        /// </summary>
        private void OnNotification(object recipient, Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage msg) {
            string notification = msg.Notification;
            if ((notification == StringTable.Get(-1439015393))) {
                this.ClearAppliedFilters();
            }
            else {
                if ((notification == StringTable.Get(-1439015009))) {
                    this.ApplyFilterAndRescan();
                }
                else {
                    if ((notification == StringTable.Get(-1439011878))) {
                        this.OnPropertyChanged(StringTable.Get(-1439028855));
                    }
                    else {
                        if ((notification == StringTable.Get(-1439013131))) {
                            this.ShowLicense();
                        }
                        else {
                            if ((notification == StringTable.Get(-1439012472))) {
                                if (MainViewModel.CheckFeatureLicense(StringTable.Get(-1439015648))) {
                                    this.ResetAndEditPostScanFilters();
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs on the UI context through the continuation in StartScan. The task argument is not
        /// inspected; the outcome is read from ScanManager. The final refresh comes before the
        /// command-line post-scan phase, so exports run with views already notified.
        /// </summary>
        private void OnScanCompleted(System.Threading.Tasks.Task task) {
            try {
                this.refreshTimer.Stop();
                this.RefreshStatus(false, true);
                CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, StringTable.Get(-1439022255)));
                // A cancelled scan skips export and email, and so also skips the command-file exit
                // step.
                if ((ScanManager.GetInstance().IsCancelled() == false)) {
                    this.ProcessCommandLine(true);
                }
                // The error prompt appears only for interactive, non-command-file runs that
                // finished without cancellation and logged errors.
                if ((System.Environment.UserInteractive 
                            && !ProjectState.GetInstance().IsCommandedByCommandFile() 
                            && !ScanManager.GetInstance().IsCancelled() 
                            && PermissionsReporter.Core.Logging.Logger.Instance.HasErrors())) {
                    this.PromptToShowErrors();
                }
            }
            catch (System.Exception ex) when (!(ex is System.OutOfMemoryException)) {
                PermissionsReporter.Core.Logging.Logger.Instance.AddError(ex, string.Empty);
            }
        }
    }
}
