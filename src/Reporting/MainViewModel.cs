using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;

using Ookii.Dialogs.Wpf;

using Rebex.IO.Compression;

using Telerik.Windows.Data;

using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;

namespace Reporting;

/// <summary>Provides the main view model which integrates nearly all functionality.</summary>
public sealed class MainViewModel : ViewModelBase
{
    /// <summary>Separators used to split folder and export path lists given on the command line.</summary>
    private static readonly System.String[] ProjectFormatFolderSections = [Environment.NewLine];

    private readonly DispatcherTimer statusTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = new TimeSpan(0, 0, 0, 0, 2000) };
    private readonly IList<EnumMemberViewModel> fontSizes = ColorManager.Instance.FontSizes;
    private readonly IList<ColorManager.PaletteEntry> colorGroups = ColorManager.Instance.Palettes;

    private ReportViewerWindow? reportViewer;
    private bool isNewVersionAvailable;
    private bool isNewVersionUpgradeFree;
    private bool isShuttingDown;
    private bool isShowingErrors;
    private ColorManager.PaletteEntry activeColorGroup;
    private int selectedTabIndex;
    private bool treeMapVisible;
    private EnumMemberViewModel? activeFontSize;
    private bool isImporting;

    private ICommand newProjectCommand;
    private ICommand editProjectCommand;
    private ICommand loadProjectCommand;
    private ICommand saveProjectCommand;
    private ICommand cancelCommand;
    private ICommand exitCommand;
    private ICommand runCommand;
    private ICommand errorsCommand;
    private ICommand exportCommand;
    private ICommand importCommand;
    private ICommand compareCommand;
    private ICommand globalOptionsCommand;
    private ICommand helpContentsCommand;
    private ICommand helpGettingStartedCommand;
    private ICommand helpSearchCommand;
    private ICommand toggleFileSummaryCommand;
    private ICommand hideFileSummaryCommand;
    private ICommand toggleShareSummaryCommand;
    private ICommand hideShareSummaryCommand;
    private ICommand selectTabCommand;
    private ICommand visitWebsiteCommand;
    private ICommand aboutCommand;
    private ICommand commandLineHelpCommand;
    private ICommand filterHelpCommand;
    private ICommand licenseCommand;
    private ICommand schedulerCommand;
    private ICommand clearAppliedFiltersCommand;
    private ICommand resetPostScanFilterCommand;
    private ICommand editPostScanFiltersCommand;
    private ICommand closeUpdatePanelCommand;
    private ICommand newVersionInfoCommand;
    private ICommand showTrialLicenseOfferCommand;
    private ICommand scanFilterCommand;

    /// <summary>Creates the view model, its commands and starts the deferred startup work.</summary>
    public MainViewModel()
    {
        activeColorGroup = ColorGroups.First();
        SelectedTabIndex = 0;
        // Each guarded command checks running state when it runs; ExecIfTrue skips the action
        // rather than disabling the command.
        NewProjectCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(RunScan, () => IsNotRunning));
        EditProjectCommand = new RelayCommand<string>(e => LanguageUtils.ExecIfTrue(() => ShowScanDialog(Convert.ToInt32(e)), () => IsNotRunning));
        LoadProjectCommand = new RelayCommand<string>(e => LanguageUtils.ExecIfTrue(() => OpenProjectFile(e!), () => IsNotRunning));
        SaveProjectCommand = new RelayCommand<string>(e => LanguageUtils.ExecIfTrue(() => SaveProjectAs(Convert.ToBoolean(e)), () => IsNotRunning));
        CancelCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(CancelScan, () => IsRunning));
        ExitCommand = new RelayCommand(RequestExit);
        RunCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(StartScanIfReady, () => IsNotRunning));
        ErrorsCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(ShowProgress, () => HasErrors));
        ExportCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(ShowExportWindow, () => IsNotRunning));
        ImportCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(ShowImportWindow, () => IsNotRunning));
        CompareCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(ShowCompareWindow, () => IsNotRunning));
        GlobalOptionsCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(ShowGlobalOptions, () => IsNotRunning));
        HelpContentsCommand = new RelayCommand(ShowHelpContents);
        HelpGettingStartedCommand = new RelayCommand(ShowGettingStarted);
        HelpSearchCommand = new RelayCommand(ShowHelpSearch);
        ToggleFilePermissionsReportFilterSummaryCommand = new RelayCommand(() =>
        {
            ReportSettings.SetFileSummaryVisible(!IsFilePermissionsReportFilterSummaryVisible);
            OnPropertyChanged(nameof(IsFilePermissionsReportFilterSummaryVisible));
            OnPropertyChanged(nameof(FilePermissionsReportFilterSummaryVisibility));
        });
        HideFilePermissionsReportFilterSummaryCommand = new RelayCommand(() =>
        {
            ReportSettings.SetFileSummaryVisible(false);
            OnPropertyChanged(nameof(IsFilePermissionsReportFilterSummaryVisible));
            OnPropertyChanged(nameof(FilePermissionsReportFilterSummaryVisibility));
        });
        ToggleSharePermissionsReportFilterSummaryCommand = new RelayCommand(() =>
        {
            ReportSettings.SetShareSummaryVisible(!IsSharePermissionsReportFilterSummary);
            OnPropertyChanged(nameof(IsSharePermissionsReportFilterSummary));
            OnPropertyChanged(nameof(ShareReportFilterSummaryVisibility));
        });
        HideSharePermissionsReportFilterSummaryCommand = new RelayCommand(HideShareSummary);
        SelectTabCommand = new RelayCommand<string>(e => SelectedTabIndex = Convert.ToInt32(e));
        VisitWebsiteCommand = new RelayCommand(VisitWebsite);
        AboutCommand = new RelayCommand(ShowAboutDialog);
        CommandLineHelpCommand = new RelayCommand(ShowCommandLineHelp);
        FilterHelpCommand = new RelayCommand(ShowFilterHelp);
        LicenseCommand = new RelayCommand(ShowLicense);
        SchedulerCommand = new RelayCommand(ShowScheduler);
        EditPostScanFiltersCommand = new RelayCommand(OpenReportViewer);
        ClearAppliedFiltersCommand = new RelayCommand(ClearAppliedFilters);
        ResetPostScanFilterCommand = new RelayCommand(ResetPostScanFilter);
        CloseUpdatePanelCommand = new RelayCommand(() => IsNewVersionAvailable = false);
        NewVersionInfoCommand = new RelayCommand(() =>
        {
            if (IsNewVersionUpgradeFree)
            {
                if (PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteDownload) is false)
                {
                    ErrorDialog.ShowLinkError();
                }
            }
            else
            {
                var licenseKey = GlobalSettings.Instance.License.LicenseKey;
                // The license key is appended to the upgrade link so that the page can identify
                // the license.
                if (PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteUpgradeLicense + LocalizedStrings.Get(622646580) + licenseKey) is false)
                {
                    ErrorDialog.ShowLinkError();
                }
            }
        });
        ScanFilterCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(() => ShowScanDialog(6), () => IsNotRunning));
        ShowTrialLicenseOfferCommand = new RelayCommand(ShowTrialOfferWindow);
        InitializeColorManager();
        statusTimer.Tick += (sender, e) => UpdateStatus(false, false);
        RegisterMessages();
        // The update check is skipped when the session is not interactive or a debugger is
        // attached.
        if (GlobalSettings.Instance.EnableAutoUpdateChecks && Environment.UserInteractive && Debugger.IsAttached is false)
        {
            CheckForNewReleasesInBackground();
        }

        ScheduleStartup();
        // This handler is never removed, so the shared collection keeps this view model alive.
        AppContext.Instance().FolderNodes.CollectionChanged += OnFolderNodesChanged;
    }

    /// <summary>Gets the dialog service used to ask questions and show errors.</summary>
    public static IDialogService? DialogService
    {
        get
        {
            return ServiceLocator.Instance().GetProvider().GetService<IDialogService>();
        }
    }

    /// <summary>Gets or sets a value indicating whether the application is shutting down.</summary>
    public bool IsShuttingDown
    {
        get
        {
            return isShuttingDown;
        }
        set
        {
            isShuttingDown = value;
            if (value)
            {
                // Closing the report viewer is best effort during shutdown, so a failure cannot
                // block exit.
                LanguageUtils.IgnoreErrors(() =>
                {
                    reportViewer?.Close();
                });
            }
        }
    }

    /// <summary>The Telerik RadTreeView control uses this property to bind to.</summary>
    public IList<FolderNode2> FolderNodes => AppContext.Instance().FolderNodes;

    /// <summary>The Telerik RadTreeView control uses this property to bind to.</summary>
    public IList<ShareSecurityEntry> ShareSecurityEntries => AppContext.Instance().ShareSecurityEntries;

    /// <summary>Gets a collection of owners used for the WPF datagrid.</summary>
    public ICollection<OwnerData> OwnersCollectionView => AppContext.Instance().ListOfOwnersForDataGridBinding();

    /// <summary>Gets a string indicating analysis is in progress.</summary>
    public string AnalysisInProgress
    {
        get
        {
            return GlobalStrings.AnlysisInProgress;
        }
    }

    /// <summary>Gets or sets a value indicating if data is being imported.</summary>
    public bool IsImporting
    {
        get
        {
            return isImporting;
        }
        set
        {
            isImporting = value;
        }
    }

    /// <summary>Gets a value indicating if the process is currently not running.</summary>
    public bool IsNotRunning
    {
        get
        {
            return !IsRunning;
        }
    }

    /// <summary>Gets a value indicating if the process is currently running.</summary>
    public bool IsRunning
    {
        get
        {
            return ScanEngine.Instance().IsRunning;
        }
    }

    /// <summary>Gets a value indicating if reporting has analysis data in it.</summary>
    public bool HasData
    {
        get
        {
            return AppContext.Instance().ThereIsData();
        }
    }

    /// <summary>Gets a value for the status bar text.</summary>
    public string StatusBarText
    {
        get
        {
            if (IsNotRunning)
            {
                return "http://velnedex.com";
            }

            if (ScanEngine.Instance().IsCanceled())
            {
                return "Canceling ...";
            }

            if (ScanEngine.Instance().ElapsedTimeMilliseconds() == 0)
            {
                return "Analyzing ...";
            }

            return $"Complete, {ScanEngine.Instance().ElapsedTimeMilliseconds()}ms";
        }
    }

    /// <summary>Gets the text indicating the number of items scanned.</summary>
    public string ScannedString
    {
        get
        {
            return $"{LocalizedStrings.Get(622648273)}{ScanEngine.Instance().CountNodesScanned():n0} folders / {ScanEngine.Instance().CountFileLinksScanned():n0} files";
        }
    }

    /// <summary>Gets the text indicating the number of logged errors.</summary>
    public string ErrorCountString
    {
        get
        {
            return $"{LocalizedStrings.Get(622648288)}{Logger.Instance.LogEntries.Count:n0}";
        }
    }

    /// <summary>Gets a value indicating if there are any errors in the scan log.</summary>
    public bool HasErrors
    {
        get
        {
            return Logger.Instance.LogEntries.Count > 0;
        }
    }

    /// <summary>Gets the elapsed time for the process.</summary>
    public string ElapsedTime
    {
        get
        {
            return DateTimeHelper.TimeSpanShortFormat(ScanEngine.Instance().ElapsedTime);
        }
    }

    /// <summary>Gets the visiblity of the progress bar.</summary>
    public Visibility ProgressBarVisibility
    {
        get
        {
            if (IsRunning is false)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }

    /// <summary>Gets the visiblity of the welcome message block.</summary>
    public Visibility WelcomeVisibility
    {
        get
        {
            if (HasData is false && IsRunning is false)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    /// <summary>Gets a value indicating if we are waiting on the results.</summary>
    public bool IsWaitingForResults
    {
        get
        {
            return IsRunning == true && HasData is false;
        }
    }

    /// <summary>Gets a list of the previously loaded projects.</summary>
    public ObservableCollection<string> ObservableProjectPathHistory
    {
        get
        {
            return RecentProjects.Instance().ObservablePathHistory();
        }
    }

    /// <summary>Gets a list of the previously loaded filters.</summary>
    public ObservableCollection<string> ObservableFilterPathHistory
    {
        get
        {
            return RecentFilters.Instance().ObservablePathHistory();
        }
    }

    /// <summary>Gets a value indicating whether the scan filter has any effect on the current project.</summary>
    public bool IsPostScanFilterEngaged
    {
        get
        {
            return AppContext.Instance().GetIsScanFilterEnabled();
        }
    }

    /// <summary>Gets a value indicating whether a project filter can be applied to the current scan data.</summary>
    public bool IsProjectFilterEngaged
    {
        get
        {
            return AppContext.Instance().IsProjectFilterAvailable();
        }
    }

    /// <summary>Gets a value indicating whether any filter is engaged in any way.</summary>
    public bool IsAnyFilterEngaged
    {
        get
        {
            return IsPostScanFilterEngaged || IsProjectFilterEngaged;
        }
    }

    /// <summary>Gets the status of the scan filter.</summary>
    public string ScanFilterStatus
    {
        get
        {
            return AppContext.Instance().ScanFilterStatus();
        }
    }

    /// <summary>Gets the number of folders below the first root folder node.</summary>
    public int FolderNodeCount
    {
        get
        {
            // Counts only the subfolders of the first root, and gives 0 when there are no roots.
            return AppContext.Instance().FolderNodes.FirstOrDefault()?.FullSubfolderCount ?? 0;
        }
    }

    /// <summary>Gets the number of unique file links.</summary>
    public int FileNodeCount
    {
        get
        {
            return AppContext.Instance().FileLinkCountWithoutFilters();
        }
    }

    /// <summary>Gets the number of owners we have accumulated in our permissions data.</summary>
    public int OwnerCount
    {
        get
        {
            return AppContext.Instance().ListOfOwnersForDataGridBinding().Count;
        }
    }

    /// <summary>Gets the number of all permissions sets.</summary>
    public int AllPermissionsCount
    {
        get
        {
            return AppContext.Instance().FullUniquePermissionSetCountWithoutFilters();
        }
    }

    /// <summary>Gets the number of hidden permissions sets.</summary>
    public int HiddenPermissionsCount
    {
        get
        {
            return AppContext.Instance().HiddenUniquePermissionSetCountWithoutFilters();
        }
    }

    /// <summary>Gets the number of share permissions.</summary>
    public int SharePermissionsCount
    {
        get
        {
            return AppContext.Instance().ShareSecurityEntries.Count;
        }
    }

    /// <summary>Gets the user's grid page size from their settings.</summary>
    public int GridPageSize
    {
        get
        {
            return GlobalSettings.Instance.GridPageSize;
        }
    }

    /// <summary>Gets the user's grid page button numeric count from their settings.</summary>
    public int GridPageNumericButtonCount
    {
        get
        {
            return GlobalSettings.Instance.GridPageButtonNumericCount;
        }
    }

    /// <summary>Gets the file permissions filter summary paragrpah.</summary>
    public System.String FilePermissionsReportFilterSummary
    {
        get
        {
            return Project.Instance.FilePermissionsReportFilterSummary;
        }
    }

    /// <summary>Gets the share permissions filter summary paragrpah.</summary>
    public System.String SharePermissionsReportFilterSummary
    {
        get
        {
            return Project.Instance.SharePermissionsFilterSummary;
        }
    }

    /// <summary>Gets the show visibility of the filter summary field.</summary>
    public Visibility FilePermissionsReportFilterSummaryVisibility
    {
        get
        {
            return ReportSettings.GetFileSummaryVisible() ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>Gets the show visibility of the share report filter summary field.</summary>
    public Visibility ShareReportFilterSummaryVisibility
    {
        get
        {
            return ReportSettings.GetShareSummaryVisible() ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>Gets a value indicating if the tree view tab is selected.</summary>
    public bool IsFolderTreeSelected
    {
        get
        {
            return SelectedTabIndex == 0;
        }
    }

    /// <summary>Gets a value indicating if the folder list tab is selected.</summary>
    public bool IsFolderListSelected
    {
        get
        {
            return SelectedTabIndex == 1;
        }
    }

    /// <summary>Gets a value indicating if the file list tab is selected.</summary>
    public bool IsFileListSelected
    {
        get
        {
            return SelectedTabIndex == 2;
        }
    }

    /// <summary>Gets a value indicating if the owner map tab is selected.</summary>
    public bool IsOwnerMapSelected
    {
        get
        {
            return SelectedTabIndex == 3;
        }
    }

    /// <summary>Gets a value indicating if the share report tab is selected.</summary>
    public bool IsShareReportSelected
    {
        get
        {
            return SelectedTabIndex == 4;
        }
    }

    /// <summary>Gets a value indicating the dirty state of the project.</summary>
    public bool IsProjectDirty
    {
        get
        {
            return Project.Instance.IsDirty;
        }
    }

    /// <summary>Gets a value indicating the dirty state of the project and we are idle.</summary>
    public bool IsProjectDirtyAndIdle
    {
        get
        {
            return IsProjectDirty && IsNotRunning;
        }
    }

    /// <summary>Gets the visibility of the trial offer.</summary>
    public Visibility TrialOfferVisibility
    {
        get
        {
            if (LicenseHelper.IsTrialOfferRequired() is true)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    /// <summary>Gets the font sizes we support changing to.</summary>
    public IList<EnumMemberViewModel> FontSizes
    {
        get
        {
            return fontSizes;
        }
    }

    /// <summary>Gets or sets the selected font size.</summary>
    public EnumMemberViewModel? SelectedFontSize
    {
    	get { return activeFontSize; }
    	set
        { 
            // Null is ignored, so the current font size is kept.
            if (activeFontSize != value)
            {
                if (value is not null)
                {
                    activeFontSize = value;
                    ColorManager.Instance.ApplyFontSize((ColorManager.FontSize)activeFontSize.Value); 
                    // Saving the setting is best effort, and the font is already applied before
                    // this.
                    LanguageUtils.IgnoreErrors<ColorManager.FontSize>(() =>
                    {
                        var fontSize = (ColorManager.FontSize)activeFontSize.Value;
                        ReportSettings.SetSelectedFontSize(fontSize);
                        return fontSize;
                    }, default);
                    OnPropertyChanged(nameof(SelectedFontSize));
                }
            }
        }
    }

    /// <summary>Gets the colors data.</summary>
    public IList<ColorManager.PaletteEntry> ColorGroups
    {
        get
        {
            return colorGroups;
        }
    }

    /// <summary>Gets or sets the selected theme color.</summary>
    public ColorManager.PaletteEntry SelectedColorGroup
    {
        get
        {
            return activeColorGroup;
        }
        set
        {
            // A null palette is ignored, and persisting the name is best effort, as it is with
            // font size.
            if (activeColorGroup != value && value != null)
            {
                activeColorGroup = value;
                ColorManager.Instance.ApplyTheme(activeColorGroup.Name);
                LanguageUtils.IgnoreErrors<string>(() =>
                {
                    var name = activeColorGroup.Name;
                    ReportSettings.SetSelectedColorGroup(name);
                    return name;
                }, null);
                OnPropertyChanged(nameof(SelectedColorGroup));
            }
        }
    }

    /// <summary>Gets or sets the index of the selected report tab.</summary>
    public int SelectedTabIndex
    {
        get
        {
            return selectedTabIndex;
        }
        set
        {
            if (selectedTabIndex != value)
            {
                selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
                OnPropertyChanged(nameof(IsFolderTreeSelected));
                OnPropertyChanged(nameof(IsFolderListSelected));
                OnPropertyChanged(nameof(IsFileListSelected));
                OnPropertyChanged(nameof(IsOwnerMapSelected));
                OnPropertyChanged(nameof(IsShareReportSelected));
            }
        }
    }

    /// <summary>Gets or sets a value indicating whether the tree map is visible.</summary>
    public bool TreeMapVisible
    {
        get
        {
            return treeMapVisible;
        }
        set
        {
            if (treeMapVisible != value)
            {
                treeMapVisible = value;
                OnPropertyChanged(nameof(TreeMapVisible));
                // Turning the map on during a scan refreshes its items right away instead of
                // waiting for the next tick.
                if (treeMapVisible && IsRunning)
                {
                    OnPropertyChanged("TreeMapItems");
                }
            }
        }
    }

    /// <summary>The new project command implementation.</summary>
    public ICommand NewProjectCommand
    {
        get
        {
            return newProjectCommand;
        }
        set
        {
            newProjectCommand = value;
        }
    }

    /// <summary>The edit project command implementation.</summary>
    public ICommand EditProjectCommand
    {
        get
        {
            return editProjectCommand;
        }
        set
        {
            editProjectCommand = value;
        }
    }

    /// <summary>The load project command implementation.</summary>
    public ICommand LoadProjectCommand
    {
        get
        {
            return loadProjectCommand;
        }
        set
        {
            loadProjectCommand = value;
        }
    }

    /// <summary>The save project command implementation.</summary>
    public ICommand SaveProjectCommand
    {
        get
        {
            return saveProjectCommand;
        }
        set
        {
            saveProjectCommand = value;
        }
    }

    /// <summary>The cancel command implementation.</summary>
    public ICommand CancelCommand
    {
        get
        {
            return cancelCommand;
        }
        set
        {
            cancelCommand = value;
        }
    }

    /// <summary>The exit command implementation.</summary>
    public ICommand ExitCommand
    {
        get
        {
            return exitCommand;
        }
        set
        {
            exitCommand = value;
        }
    }

    /// <summary>The run command implementation.</summary>
    public ICommand RunCommand
    {
        get
        {
            return runCommand;
        }
        set
        {
            runCommand = value;
        }
    }

    /// <summary>The errors command implementation.</summary>
    public ICommand ErrorsCommand
    {
        get
        {
            return errorsCommand;
        }
        set
        {
            errorsCommand = value;
        }
    }

    /// <summary>The export command implementation.</summary>
    public ICommand ExportCommand
    {
        get
        {
            return exportCommand;
        }
        set
        {
            exportCommand = value;
        }
    }

    /// <summary>The import command implementation.</summary>
    public ICommand ImportCommand
    {
        get
        {
            return importCommand;
        }
        set
        {
            importCommand = value;
        }
    }

    /// <summary>The compare command implementation.</summary>
    public ICommand CompareCommand
    {
        get
        {
            return compareCommand;
        }
        set
        {
            compareCommand = value;
        }
    }

    /// <summary>The options command implementation.</summary>
    public ICommand GlobalOptionsCommand
    {
        get
        {
            return globalOptionsCommand;
        }
        set
        {
            globalOptionsCommand = value;
        }
    }

    /// <summary>The help command implementation.</summary>
    public ICommand HelpContentsCommand
    {
        get
        {
            return helpContentsCommand;
        }
        set
        {
            helpContentsCommand = value;
        }
    }

    /// <summary>The help command implementation.</summary>
    public ICommand HelpGettingStartedCommand
    {
        get
        {
            return helpGettingStartedCommand;
        }
        set
        {
            helpGettingStartedCommand = value;
        }
    }

    /// <summary>The help search command implementation.</summary>
    public ICommand HelpSearchCommand
    {
        get
        {
            return helpSearchCommand;
        }
        set
        {
            helpSearchCommand = value;
        }
    }

    /// <summary>A command to toggle the file permissions filter summary.</summary>
    public ICommand ToggleFilePermissionsReportFilterSummaryCommand
    {
        get
        {
            return toggleFileSummaryCommand;
        }
        set
        {
            toggleFileSummaryCommand = value;
        }
    }

    /// <summary>A command to hide the file permissions filter summary.</summary>
    public ICommand HideFilePermissionsReportFilterSummaryCommand
    {
        get
        {
            return hideFileSummaryCommand;
        }
        set
        {
            hideFileSummaryCommand = value;
        }
    }

    /// <summary>A command to toggle the share report filter summary.</summary>
    public ICommand ToggleSharePermissionsReportFilterSummaryCommand
    {
        get
        {
            return toggleShareSummaryCommand;
        }
        set
        {
            toggleShareSummaryCommand = value;
        }
    }

    /// <summary>A command to hide the share report filter summary.</summary>
    public ICommand HideSharePermissionsReportFilterSummaryCommand
    {
        get
        {
            return hideShareSummaryCommand;
        }
        set
        {
            hideShareSummaryCommand = value;
        }
    }

    /// <summary>A command to select a certain tab.</summary>
    public ICommand SelectTabCommand
    {
        get
        {
            return selectTabCommand;
        }
        set
        {
            selectTabCommand = value;
        }
    }

    /// <summary>A command which opens the product's web site home page.</summary>
    public ICommand VisitWebsiteCommand
    {
        get
        {
            return visitWebsiteCommand;
        }
        set
        {
            visitWebsiteCommand = value;
        }
    }

    /// <summary>A command which shows the about window.</summary>
    public ICommand AboutCommand
    {
        get
        {
            return aboutCommand;
        }
        set
        {
            aboutCommand = value;
        }
    }

    /// <summary>A command which opens the command line help topic.</summary>
    public ICommand CommandLineHelpCommand
    {
        get
        {
            return commandLineHelpCommand;
        }
        set
        {
            commandLineHelpCommand = value;
        }
    }

    /// <summary>A command which opens the filter help topic.</summary>
    public ICommand FilterHelpCommand
    {
        get
        {
            return filterHelpCommand;
        }
        set
        {
            filterHelpCommand = value;
        }
    }

    /// <summary>A command which shows the license window.</summary>
    public ICommand LicenseCommand
    {
        get
        {
            return licenseCommand;
        }
        set
        {
            licenseCommand = value;
        }
    }

    /// <summary>A command which shows the scheduler window.</summary>
    public ICommand SchedulerCommand
    {
        get
        {
            return schedulerCommand;
        }
        set
        {
            schedulerCommand = value;
        }
    }

    /// <summary>A command which triggers a clean of applied filters.</summary>
    public ICommand ClearAppliedFiltersCommand
    {
        get
        {
            return clearAppliedFiltersCommand;
        }
        set
        {
            clearAppliedFiltersCommand = value;
        }
    }

    /// <summary>A command which triggers a reset of post scan filters.</summary>
    public ICommand ResetPostScanFilterCommand
    {
        get
        {
            return resetPostScanFilterCommand;
        }
        set
        {
            resetPostScanFilterCommand = value;
        }
    }

    /// <summary>A command which displays the edit post scan filters window.</summary>
    public ICommand EditPostScanFiltersCommand
    {
        get
        {
            return editPostScanFiltersCommand;
        }
        set
        {
            editPostScanFiltersCommand = value;
        }
    }

    /// <summary>A command which closes the update panel.</summary>
    public ICommand CloseUpdatePanelCommand
    {
        get
        {
            return closeUpdatePanelCommand;
        }
        set
        {
            closeUpdatePanelCommand = value;
        }
    }

    /// <summary>A command which opens a web page to the latest version as available.</summary>
    public ICommand NewVersionInfoCommand
    {
        get
        {
            return newVersionInfoCommand;
        }
        set
        {
            newVersionInfoCommand = value;
        }
    }

    /// <summary>Gets a command which shows the trial offer window.</summary>
    public ICommand ShowTrialLicenseOfferCommand
    {
        get
        {
            return showTrialLicenseOfferCommand;
        }
        set
        {
            showTrialLicenseOfferCommand = value;
        }
    }

    /// <summary>Gets a command to filter the scan results.</summary>
    public ICommand ScanFilterCommand
    {
        get
        {
            return scanFilterCommand;
        }
        set
        {
            scanFilterCommand = value;
        }
    }

    /// <summary>Gets or sets a value indicating if the folder icon key is visible.</summary>
    public bool ShowFolderIconKey
    {
        get
        {
            return ReportSettings.ShowFolderIconKey;
        }
        set
        {
            ReportSettings.ShowFolderIconKey = value;
        }
    }

    /// <summary>Gets the window title for main screen.</summary>
    public string WindowTitle
    {
        get
        {
            LicenseType licenseType;
            bool isTrial;
            int yearsRemaining;
            LicenseHelper.GetLicenseInfo(out licenseType, out isTrial, out yearsRemaining);
            var title = $"{GlobalStrings.ApplicationNameWithVersion} - {StringExtensions.Sentencify(licenseType.ToString())}";
            title += isTrial ? " Trial" : " Licensed";
            if (!string.IsNullOrEmpty(Project.Instance.ProjectPath))
            {
                title += $" - ({Path.GetFileName(Project.Instance.ProjectPath)})";
            }
            return title;
        }
    }

    /// <summary>Gets a value indicating whether a new version is available.</summary>
    public bool IsNewVersionAvailable
    {
        get
        {
            return isNewVersionAvailable;
        }
        set
        {
            isNewVersionAvailable = value;
            OnPropertyChanged(nameof(NewVersionVisibility));
            OnPropertyChanged("IsNotNewVersionAvailable");
        }
    }

    /// <summary>Gets a value indicating if the new version is a free upgrade.</summary>
    public bool IsNewVersionUpgradeFree
    {
        get
        {
            return isNewVersionUpgradeFree;
        }
        set
        {
            isNewVersionUpgradeFree = value;
            OnPropertyChanged(nameof(UpgradeFreeString));
            OnPropertyChanged(nameof(UpgradeActionString));
            OnPropertyChanged(nameof(IsNewVersionUpgradeFree));
        }
    }

    /// <summary>Gets the word describing how the new version is obtained.</summary>
    public string UpgradeFreeString
    {
        get
        {
            if (IsNewVersionUpgradeFree)
            {
                return "download";
            }

            return "upgrade";
        }
    }

    /// <summary>Gets the action text for obtaining the new version.</summary>
    public string UpgradeActionString
    {
        get
        {
            if (IsNewVersionUpgradeFree)
            {
                return "Download";
            }

            return "Upgrade";
        }
    }

    /// <summary>Gets a value indicating if the new version area is visible.</summary>
    public Visibility NewVersionVisibility
    {
        get
        {
            if (isNewVersionAvailable is false)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }

    /// <summary>Gets a value indicating whether the file permissions report filter summary is visible.</summary>
    public bool IsFilePermissionsReportFilterSummaryVisible
    {
        get
        {
            return ReportSettings.GetFileSummaryVisible();
        }
    }

    /// <summary>Gets a value indicating whether the share report filter summary is visible.</summary>
    public bool IsSharePermissionsReportFilterSummary
    {
        get
        {
            return ReportSettings.GetShareSummaryVisible();
        }
    }

    /// <summary>Tells the world that the project data has changed and expands the first folder node.</summary>
    private void NotifyAll()
    {
        WeakReferenceMessenger.Default.Send(new NotificationMessage(this, "NotificationProjectChanged"));
        if (FolderNodes.Count > 0)
        {
            FolderNodes.First().NotifyChildrenChanged(true);
        }
    }

    /// <summary>Resets the filter rules and opens the report viewer.</summary>
    public void ResetFiltersAndEdit()
    {
        FilterRules.Instance.ResetToDefaults();
        OpenReportViewer();
    }

    /// <summary>Clears the loaded permissions, applies the scan filter rules and rebinds all data.</summary>
    public void ApplyDefaultFilters()
    {
        if (IsRunning)
        {
            return;
        }

        // BusyScope is disposed even if the filter or the rebind throws.
        using (new BusyScope())
        {
            AppContext.Instance().ClearLoadedPermissions();
            AppContext.Instance().ApplyPostScanFilter(FilterRules.Instance.GetScanFilterRuleGroup());
            RefreshAll();
        }
    }

    /// <summary>Clears the post scan filter rules after asking the user and rebinds all data.</summary>
    private void ResetPostScanFilter()
    {
        if (IsRunning)
        {
            return;
        }

        // Does nothing when no scan filter rule exists, so the question is never asked without
        // need.
        if (FilterRuleGroup.IsScanFilterRulePresent(FilterRules.Instance.GetScanFilterRuleGroup()) is false)
        {
            return;
        }

        // A dialog result of null counts as yes, and so does a missing dialog service, so the
        // rules are cleared without confirmation.
        if (DialogService?.AskQuestion(LocalizedStrings.Get(622646722), null) == false)
        {
            return;
        }

        FilterRules.Instance.ClearScanFilterRules();
        AppContext.Instance().ClearLoadedPermissions();
        RefreshAll();
        reportViewer?.Refresh();
    }

    /// <summary>Clears any applied filters and rebinds all data.</summary>
    private void ClearAppliedFilters()
    {
        if (IsRunning)
        {
            return;
        }

        using (new BusyScope())
        {
            AppContext.Instance().ClearLoadedPermissions();
            RefreshAll();
        }
    }

    /// <summary>Rebinds useful data items to various UI elements.</summary>
    public void RefreshAll()
    {
        // The rebind notifications are sent in a fixed order: before, changed, after.
        WeakReferenceMessenger.Default.Send(new NotificationMessage(this, "BeforeRebindFolderTree"));
        WeakReferenceMessenger.Default.Send(new NotificationMessage(this, "NotificationProjectChanged"));
        WeakReferenceMessenger.Default.Send(new NotificationMessage(this, "AfterRebindFolderTree"));
        OnPropertyChanged(nameof(StatusBarText));
        OnPropertyChanged(nameof(HasData));
        OnPropertyChanged(nameof(IsWaitingForResults));
        OnPropertyChanged(LocalizedStrings.Get(622646624));
        NotifyAll();
        NotifyStatusChanged();
    }

    /// <summary>Runs the startup work shortly after the window has been created.</summary>
    private void ScheduleStartup()
    {
        var timer = new DispatcherTimer(DispatcherPriority.Normal)
        {
            Interval = new TimeSpan(0, 0, 0, 0, 250)
        };
        timer.Tick += delegate
        {
            timer.Stop();
            // The timer is stopped first, so startup runs exactly once, 250 ms after the view
            // model is created and once the window has had a chance to load.
            RunStartup();
        };
        timer.Start();
    }

    /// <summary>Applies the saved color theme and font size.</summary>
    private void InitializeColorManager()
    {
        // The saved theme is used if it still exists; otherwise the palette is chosen by
        // FindPalette.
        var savedColorGroup = ColorGroups.FirstOrDefault(e => e.Name == ReportSettings.GetSelectedColorGroup());
        SelectedColorGroup = savedColorGroup ?? ColorManager.Instance.FindPalette();
        ColorManager.Instance.ApplyTheme(SelectedColorGroup.Name);
        var savedFontSize = FontSizes.FirstOrDefault(e => (ColorManager.FontSize)e.Value == ReportSettings.GetSelectedFontSize());
        // If the saved size is missing, the Normal font size is used; First throws if FontSizes
        // has no Normal entry.
        SelectedFontSize = savedFontSize ?? FontSizes.First(e => (ColorManager.FontSize)e.Value == ColorManager.FontSize.Normal);
    }

    /// <summary>Raises the trial offer window.</summary>
    private void ShowTrialOfferWindow()
    {
        LicenseHelper.ShowTrialOfferWindow(Application.Current.MainWindow);
        OnPropertyChanged(nameof(WindowTitle));
        OnPropertyChanged(nameof(TrialOfferVisibility));
    }

    /// <summary>Checks that the license covers a feature and shows the license error otherwise.</summary>
    /// <param name="feature">The feature to check.</param>
    /// <returns>True if the feature may be used.</returns>
    private static bool CheckFeatureLicense(string feature)
    {
        try
        {
            LicenseHelper.CheckFeature(feature, GlobalSettings.Instance.License);
        }
        catch (LicenseException ex)
        {
            LicenseHelper.ShowLicenseError(Application.Current.MainWindow, ex.Message);
            return false;
        }

        return true;
    }

    /// <summary>Opens the report viewer window or brings it to the front.</summary>
    public void OpenReportViewer()
    {
        if (CheckFeatureLicense(LocalizedStrings.Get(622636096)) is false)
        {
            return;
        }

        // The window is created once and reused; the same instance is shown again, restored from
        // minimized and refreshed.
        reportViewer ??= new ReportViewerWindow(this)
        {
            Owner = Application.Current.MainWindow
        };

        if (reportViewer.IsVisible is false)
        {
            reportViewer.Show();
        }

        if (reportViewer.WindowState is WindowState.Minimized)
        {
            reportViewer.WindowState = WindowState.Normal;
        }

        reportViewer.Refresh();
        reportViewer.Activate();
    }

    /// <summary>Shows the scheduler window.</summary>
    private static void ShowScheduler()
    {
        if (CheckFeatureLicense(LocalizedStrings.Get(622646560)) is false)
        {
            return;
        }

        _ = new EnterToCloseWindow
        {
            Owner = Application.Current.MainWindow
        }.ShowDialog();
    }

    /// <summary>Handles the command line and reloads the last project if nothing else was requested.</summary>
    private void RunStartup()
    {
        HandleCommandLine(false);
        // The last project is auto-reloaded only when there are no arguments and no auto run, so a
        // command-line project is never replaced.
        if (ProjectCommandLine.Instance().HasArguments() is false && ProjectCommandLine.Instance().IsAutoRun() is false && GlobalSettings.Instance.AutoReloadLastProject)
        {
            Project.Instance.LoadLastProject();
            Rebind();
        }
    }

    /// <summary>Registers for the notification messages handled by this view model.</summary>
    private void RegisterMessages()
    {
        WeakReferenceMessenger.Default.Register<NotificationMessage>(this, OnMessageReceived);
    }

    /// <summary>Asks the application to exit.</summary>
    private void RequestExit()
    {
        WeakReferenceMessenger.Default.Send(new NotificationMessage(this, LocalizedStrings.Get(622637800)));
    }

    /// <summary>Handles the command line options before and after a scan.</summary>
    /// <param name="scanCompleted">True when called after a completed scan.</param>
    private void HandleCommandLine(bool scanCompleted)
    {
        try
        {
            if (scanCompleted is false)
            {
                if (ProjectCommandLine.Instance().IsCompareRequested())
                {
                    ValidateLicenseByType();
                    // In compare mode, the source, target and output values are all required; a
                    // missing one throws, and the outer catch reports it.
                    if (!ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622621249), out var sourcePath) || sourcePath == null)
                    {
                        throw new Exception(LocalizedStrings.Get(622646490));
                    }

                    if (!ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622621298), out var targetPath) || targetPath == null)
                    {
                        throw new Exception(LocalizedStrings.Get(622646421));
                    }

                    if (!ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622621311), out var outputPath) || outputPath == null)
                    {
                        throw new Exception(LocalizedStrings.Get(622646356));
                    }

                    // Both report files are checked with the long-path helper before either one is
                    // loaded.
                    if (PathCommon.GetFileExistsLong(sourcePath) is false)
                    {
                        throw new Exception(LocalizedStrings.Get(622646291) + sourcePath + "< doesn't exist, aborting.");
                    }

                    if (PathCommon.GetFileExistsLong(targetPath) is false)
                    {
                        throw new Exception(LocalizedStrings.Get(622647263) + targetPath + "< doesn't exist, aborting.");
                    }

                    var compareSettings = new ReportCompareSettings
                    {
                        SourceReportPath = sourcePath,
                        TargetReportPath = targetPath,
                        CompareAllRootNodes = true,
                        ShowDifferencesOnly = true,
                        CompareGroupMembers = true
                    };
                    // When a starting path is given, only that subtree is compared instead of all
                    // root nodes.
                    if (ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622647179), out var startingPath))
                    {
                        compareSettings.StartingPath = startingPath;
                        compareSettings.CompareAllRootNodes = false;
                    }

                    compareSettings.LoadReports(false);
                    compareSettings.Compare(false);
                    // The extension is read from the raw output path before any timestamp is
                    // added; the timestamp changes only the base name, so the extension still
                    // holds.
                    var extension = Path.GetExtension(outputPath);
                    if (string.IsNullOrEmpty(extension))
                    {
                        throw new Exception(LocalizedStrings.Get(622647227));
                    }

                    var reportPath = TimestampOutputPathIfRequired(outputPath);
                    // A .zip extension, in any letter case, selects the ZIP report; every other
                    // non-empty extension gets HTML.
                    if (extension.Equals(".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        compareSettings.SaveZipReport(reportPath);
                    }
                    else
                    {
                        compareSettings.SaveHtmlReport(reportPath);
                    }

                    ExecutePostScheduleEmailOperation(new List<string> { reportPath });
                    // A compare run counts as completed right away, because no scan follows, so
                    // auto-run exit happens below.
                    scanCompleted = true;
                }
                else if (ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622620119), out var path) && path != null)
                {
                    if (PathCommon.GetFileExistsLong(path) is false)
                    {
                        throw new Exception($"Project file with the name >{path}< doesn't exist, aborting.");
                    }

                    ValidateLicenseByType();
                    LoadProject(path);
                    if (ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622647085), out var folderPaths) && folderPaths != null)
                    {
                        try
                        {
                            // The folders loaded from the project are replaced rather than merged;
                            // if reading fails after this Clear, the project keeps no folders and
                            // the check below throws.
                            Project.Instance.Folders.Clear();
                            // If the folders value contains the marker string, it is read as a
                            // file with one folder per line; otherwise it is split on newlines
                            // with empty entries dropped.
                            var folderArray = folderPaths.Contains(LocalizedStrings.Get(622647007), StringComparison.OrdinalIgnoreCase) ? File.ReadAllLines(folderPaths) : folderPaths.Split(ProjectFormatFolderSections, StringSplitOptions.RemoveEmptyEntries);
                            if (folderArray.Length > 0)
                            {
                                var folderList = folderArray.Select(f => new ProjectFolder(f.Trim(), true)).ToList();
                                // Each entry is trimmed and added as checked.
                                Project.Instance.Folders.AddRange(folderList, false);
                            }
                        }
                        catch (Exception ex) when (ex is not OutOfMemoryException)
                        {
                            Logger.Instance.AddError("Command line error, folder and project name specified but folder is invalid: " + ex.Message, folderPaths);
                        }
                    }

                    // This check also covers a project whose folders all ended up unchecked.
                    if (Project.Instance.ActiveFolderCount == 0)
                    {
                        throw new Exception("Command line triggered scan operation but project has no folders to scan.");
                    }

                    if (ProjectCommandLine.Instance().IsOpenOnly() is false)
                    {
                        StartScan(false);
                    }
                }
                else
                {
                    // With no project or compare option, the first argument after the executable
                    // is treated as a folder to scan, as in a shell context-menu launch.
                    var args = ProjectCommandLine.SplitArguments(Environment.CommandLine);
                    if (args.Length > 1)
                    {
                        var folderPath = args[1];
                        ProjectCommandLine.Instance().SetFolderLaunch(true);
                        if (GlobalSettings.Instance.ShellContextMenuLoadProject && PathCommon.GetFileExistsLong(GlobalSettings.Instance.ShellContextMenuProjectPath))
                        {
                            try
                            {
                                // When a template project is loaded here, only its settings are
                                // kept: its folders and path are cleared so that saving cannot
                                // overwrite the template file.
                                LoadProject(GlobalSettings.Instance.ShellContextMenuProjectPath);
                                Project.Instance.Folders.Clear();
                                Project.Instance.ProjectPath = string.Empty;
                                OnPropertyChanged(nameof(WindowTitle));
                            }
                            catch (Exception ex) when (ex is not OutOfMemoryException)
                            {
                                Logger.Instance.AddError("Command line shell load project option err: " + ex.Message, GlobalSettings.Instance.ShellContextMenuProjectPath);
                            }
                        }

                        Project.Instance.Folders.Add(new ProjectFolder { FolderPath = PathCommon.GetWhackedPath(folderPath), IsChecked = true });
                        // The project is marked dirty because it now holds a folder that was never
                        // saved.
                        Project.Instance.IsDirty = true;
                        OnPropertyChanged(nameof(IsProjectFilterEngaged));
                        OnPropertyChanged(nameof(IsProjectDirtyAndIdle));
                        if (ProjectCommandLine.Instance().IsOpenOnly() is false)
                        {
                            StartScan(false);
                        }
                    }
                }
            }
            else if (ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622621311), out var exportPaths) && exportPaths != null)
            {
                var exportSession = new ExportSession();
                if (ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622645712), out var settingsPath) && settingsPath != null)
                {
                    try
                    {
                        // If the settings file fails to load, it is logged, and the export
                        // continues with the session's default settings.
                        exportSession.LoadSettings(settingsPath);
                    }
                    catch (Exception ex) when (ex is not OutOfMemoryException)
                    {
                        Logger.Instance.AddError(LocalizedStrings.Get(622645703) + ex.Message, settingsPath);
                    }
                }

                var reportPaths = new List<string>();
                foreach (var exportPath in exportPaths.Split(ProjectFormatFolderSections, StringSplitOptions.RemoveEmptyEntries))
                {
                    try
                    {
                        var reportPath = TimestampOutputPathIfRequired(exportPath.Trim());
                        ExportFile(reportPath, exportSession);
                        // Only paths that exported successfully are mailed and used for cleanup.
                        reportPaths.Add(reportPath);
                    }
                    catch (Exception ex) when (ex is not OutOfMemoryException)
                    {
                        Logger.Instance.AddError(LocalizedStrings.Get(622645736) + ex.Message, exportPath);
                    }
                }

                ExecutePostScheduleEmailOperation(reportPaths);
                // Cleanup runs only when the retain value parses as an int; a value of zero or
                // less turns it off in the maintenance method.
                if (ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622645684), out var retainDays) && int.TryParse(retainDays, out var daysToRetain))
                {
                    ExecutePostScheduleMaintenance(reportPaths, daysToRetain);
                }
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // Marking the run as completed makes the auto-run exit logic below run even when the
            // command line could not be processed.
            scanCompleted = true;
            if (Environment.UserInteractive)
            {
                DialogService?.ShowError(ex, null);
            }
            else
            {
                Logger.Instance.AddError(ex, string.Empty);
            }
        }

        // Any failure in the try block above also counts as completed, so an auto run still saves
        // its error log and exits instead of hanging with no window.
        if (scanCompleted && ProjectCommandLine.Instance().IsAutoRun())
        {
            if (ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622645673), out var errorsPath) && errorsPath != null)
            {
                LanguageUtils.IgnoreErrors(() =>
                {
                    Logger.Instance.SaveLog(errorsPath);
                });
            }

            if (ProjectCommandLine.Instance().IsOpenOnly() is false)
            {
                RequestExit();
            }
        }
    }

    /// <summary>Deletes old report files in the folders of the given reports.</summary>
    /// <param name="postRunFilePaths">The report paths whose folders are cleaned.</param>
    /// <param name="daysToRetain">The number of days to keep files.</param>
    private static void ExecutePostScheduleMaintenance(IEnumerable<string> postRunFilePaths, int daysToRetain)
    {
        // Zero or a negative number of days turns off cleanup, instead of deleting every matching
        // file.
        if (daysToRetain <= 0)
        {
            return;
        }

        // Located file types we want to delete by extension
        var deletePatterns = new System.Collections.Generic.List<string>() { ".csv", ".xml", ".xlsx", ".zip", ".html", ".htm" };

        // build a list of directories to look in
        var directories = new System.Collections.Generic.List<string>();
        // The cutoff is midnight local time N days back. For example, with 30 days on the 31st at
        // 15:00, files created before the 1st at 00:00 are deleted.
        var date30DaysAgo = DateTime.Now.Date.AddDays(-daysToRetain);
    
        foreach (var file in postRunFilePaths)
        {
            try
            {
                var directory = new FileInfo(file).DirectoryName;
                // Each directory is cleaned at most once, compared without regard to case, even
                // when several reports share it.
                if (string.IsNullOrEmpty(directory) || directories.Contains(directory, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                var files = Directory.GetFiles(directory);
                foreach (var fileLong in files)
                {
                    var fileInfo = new FileInfo(fileLong);
                    // Only files with a listed report extension, created before the cutoff, are
                    // deleted; the reports from this run are new and never match.
                    if (fileInfo.Exists is false || fileInfo.CreationTime >= date30DaysAgo || deletePatterns.Contains(fileInfo.Extension, StringComparer.OrdinalIgnoreCase) is false)
                    {
                        continue;
                    }

                    try
                    {
                        _ = PathCommon.DeleteFilePathLong(fileLong, false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.AddError($"Unable to delete report file on maintenance: {ex.Message}", fileLong);
                    }
                }

                // A directory is recorded only after it is processed, so a directory that threw is
                // tried again for the next report path located in it.
                directories.Add(directory);
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                Logger.Instance.AddError($"Problem deleting report files in directory: {ex.Message}", file);
            }
        }
    }

    /// <summary>
    /// Throws when a trial offer is required, which stops command-line compare or scan runs; the
    /// outer catch in HandleCommandLine reports it.
    /// </summary>
    private static void ValidateLicenseByType()
    {
        if (LicenseHelper.IsTrialOfferRequired() is true)
        {
            throw new Exception("Command line was specified when trial expired or not installed. Your user name is >"+ Environment.UserName +"< and logged in with a different user name. Command refused.");
        }
    }

    /// <summary>Emails the files in provided list, zipped unless requested otherwise.</summary>
    /// <param name="postRunFilePaths">The paths of the files to send.</param>
    private static void ExecutePostScheduleEmailOperation(List<string> postRunFilePaths)
    {
        if (!ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622645485), out var mailToString) || mailToString is null)
        {
            return;
        }

        if (postRunFilePaths.Count <= 0)
        {
            Logger.Instance.AddError("Scheduled email mail requested but no reports are to be mailed, skipping mail.", string.Empty);
            return;
        }

        if (GlobalSettings.Instance.IsEmailConfigured is false)
        {
            Logger.Instance.AddError("Scheduled email mail requested but email has not been configured, skipping mail.", string.Empty);
            return;
        }

        var mailSubject = ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622645288), out var subject) && subject != null ? subject : GlobalSettings.Instance.EmailSubject;
        var message = GlobalSettings.Instance.EmailMessageBody;
        // Zipping is the default; only the exact ordinal text of false.ToString(), which is
        // "False", turns it off. For example, "false" still zips.
        var zip = !ProjectCommandLine.Instance().TryGetValue(LocalizedStrings.Get(622646239), out var zipFileString)
                     || zipFileString is null || !zipFileString.Equals(false.ToString(), StringComparison.Ordinal);
        // A fixed temp file name is used, and it is deleted in the finally block below.
        var zipFilePath = Path.Combine(Path.GetTempPath(), "PermissionsReporterArchive.zip");
        try
        {
            if (zip)
            {
                // The archive is disposed before sending so that the ZIP is fully written and
                // closed when it is attached.
                using var archive = new ZipArchive(zipFilePath, ArchiveOpenMode.Create);
                foreach (var file in postRunFilePaths)
                {
                    // Files are stored under their bare names, so two reports with the same name
                    // from different folders would collide.
                    _ = archive.AddFile(file, Path.GetFileName(file));
                }
            }

            MailSender.Send(GlobalSettings.Instance, mailSubject, mailToString, message, zip ? new List<string> { zipFilePath } : postRunFilePaths, 90);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            Logger.Instance.AddError($"Scheduled email mail requested but problem encountered, skipping mail: {ex.Message}", zip ? zipFilePath : string.Empty);
        }
        finally
        {
            if (zip && PathCommon.GetFileExistsLong(zipFilePath))
            {
                try
                {
                    _ = PathCommon.DeleteFilePathLong(zipFilePath, false);
                }
                catch (Win32Exception ex)
                {
                    Logger.Instance.AddError($"Scheduled email failed to delete zip file on cleanup: {ex.Message}", zipFilePath);
                }
            }
        }
    }

    /// <summary>Gets a copy of the path with a timestamp added to the file name if the command line asks for it.</summary>
    /// <param name="outputPath">The output path to modify.</param>
    /// <returns>Returns the path with added timestamp if applicable.</returns>
    private static System.String TimestampOutputPathIfRequired(System.String outputPath)
    {
        var modifiedOutputPath = outputPath.Trim();
        if (ProjectCommandLine.Instance().IsTimestampRequested())
        {
            var fileBase = Path.GetFileNameWithoutExtension(modifiedOutputPath);
            // The timestamp comes from local time with seconds, for example "report" becomes
            // "report-2024-05-01-134502", so runs within the same second share a name.
            var newName = $"{fileBase}-{DateTime.Now:yyyy-MM-dd-HHmmss}";
            // Only the last occurrence of the base name is replaced, so a directory with the same
            // name earlier in the path stays unchanged.
            modifiedOutputPath = ExtensionMethods.ReplaceLastOccurrence(modifiedOutputPath, fileBase, newName);
        }
        return modifiedOutputPath;
    }

    /// <summary>Shows the about dialog.</summary>
    private static void ShowAboutDialog()
    {
        var about = new AboutWindow
        {
            Owner = Application.Current.MainWindow
        };
        _ = about.ShowDialog();
    }

    /// <summary>Hides the share report filter summary.</summary>
    public void HideShareSummary()
    {
        ReportSettings.SetShareSummaryVisible(false);
        OnPropertyChanged(nameof(IsSharePermissionsReportFilterSummary));
        OnPropertyChanged(nameof(ShareReportFilterSummaryVisibility));
    }

    /// <summary>Visits the web site details page.</summary>
    public static void VisitWebsite()
    {
        if (PathHelper.OpenWebLink(GlobalStrings.ProductWebsite) is false)
        {
            ErrorDialog.ShowLinkError();
        }
    }

    /// <summary>Opens the help search.</summary>
    public static void ShowHelpSearch()
    {
        HelpLauncher.ShowSearch();
    }

    /// <summary>Opens the primary help content item.</summary>
    public static void ShowHelpContents()
    {
        HelpLauncher.ShowContents();
    }

    /// <summary>Opens the help document to the getting started help topic.</summary>
    public static void ShowGettingStarted()
    {
        HelpLauncher.ShowTopic(LocalizedStrings.Get(622645947));
    }

    /// <summary>Shows the global options and refreshes the theme resources when accepted.</summary>
    public static void ShowGlobalOptions()
    {
        var options = new GlobalOptionsWindow
        {
            Owner = Application.Current.MainWindow
        };
        if (options.ShowDialog().GetValueOrDefault())
        {
            ColorManager.RefreshResources();
        }
    }

    /// <summary>Displays the scan messages window.</summary>
    public void ShowProgress()
    {
        try
        {
            // The flag is reset in the finally block; while it is set, ShowErrorsPrompt does not
            // open a second dialog.
            isShowingErrors = true;
            var errorsWindow = new SystemMessagesWindow
            {
                Owner = Application.Current.MainWindow
            };
            _ = errorsWindow.ShowDialog();
        }
        finally
        {
            isShowingErrors = false;
        }
    }

    /// <summary>Asks to keep unsaved changes and opens the project editor for a new scan.</summary>
    public void RunScan()
    {
        if (Environment.UserInteractive &&
            ProjectCommandLine.Instance().HasArguments() is false &&
            ProjectCommandLine.Instance().IsAutoRun() is false &&
            Project.Instance.IsDirty)
        {
            // Unsaved changes are asked about only in an interactive session without arguments or
            // auto run; a null answer carries on.
            if (DialogService?.AskQuestion(LocalizedStrings.Get(622645933), null) == false)
            {
                return;
            }
        }

        ShowScanDialog(true, 0);
    }

    /// <summary>Opens the project editor with the given tab selected.</summary>
    /// <param name="selectedTabIndex">The selected tab index.</param>
    public void ShowScanDialog(int selectedTabIndex)
    {
        ShowScanDialog(false, selectedTabIndex);
    }

    /// <summary>Opens the project editor window.</summary>
    /// <param name="isNewProject">True to start a new project.</param>
    /// <param name="selectedTabIndex">The selected tab to show on the project editor.</param>
    /// <returns>The dialog result.</returns>
    public bool? ShowScanDialog(bool isNewProject, int selectedTabIndex)
    {
        var result = new SelectOrEditProjectDataWindow(isNewProject, selectedTabIndex)
        {
            Owner = Application.Current.MainWindow
        }.ShowDialog();
        OnPropertyChanged(nameof(IsNotRunning));
        OnPropertyChanged(nameof(WindowTitle));
        OnPropertyChanged(LocalizedStrings.Get(622626658));
        OnPropertyChanged(LocalizedStrings.Get(622645811));
        OnPropertyChanged(nameof(IsProjectFilterEngaged));
        OnPropertyChanged(nameof(IsProjectDirtyAndIdle));
        NotifyStatusChanged();
        return result;
    }

    /// <summary>Starts a scan if the project has folders to scan, otherwise reports why not.</summary>
    private void StartScanIfReady()
    {
        if (Project.Instance.ActiveFolderCount == 0)
        {
            // The message says whether the project has no folders at all or only unchecked ones.
            var message = Project.Instance.Folders.Count == 0 ? LocalizedStrings.Get(622644608) : LocalizedStrings.Get(622644697);
            WeakReferenceMessenger.Default.Send(new Exception(message));
            return;
        }

        StartScan(true);
    }

    /// <summary>Starts scanning the current project.</summary>
    /// <param name="interactive">True when the scan was started by the user.</param>
    public void StartScan(bool interactive)
    {
        WeakReferenceMessenger.Default.Send(new NotificationMessage(this, LocalizedStrings.Get(622637660)));
        WeakReferenceMessenger.Default.Send(new NotificationMessage(this, LocalizedStrings.Get(622637691)));
        WeakReferenceMessenger.Default.Send(new NotificationMessage(this, LocalizedStrings.Get(622637679)));
        // Loaded permissions are cleared before the project filter is set and the engine starts,
        // so no results from the previous run remain visible.
        AppContext.Instance().ClearLoadedPermissions();
        // A null filter is passed when the project filter is disabled.
        AppContext.Instance().SetProjectFilter(Project.Instance.ProjectFilterEnabled ? Project.Instance.ScanFilterRuleGroup : null);
        // The continuation runs on the UI synchronization context, so OnScanCompleted can touch
        // bindings and windows directly.
        ScanEngine.Instance().Run(Project.Instance, interactive).ContinueWith(OnScanCompleted, TaskScheduler.FromCurrentSynchronizationContext());
        // The first refresh is immediate; after that, the timer's two-second ticks drive
        // UpdateStatus(false, false) until the scan finishes.
        UpdateStatus(true, false);
        statusTimer.Start();
    }

    /// <summary>Asks the user whether to view the errors of the last scan.</summary>
    private void ShowErrorsPrompt()
    {
        if (isShowingErrors)
        {
            return;
        }

        if (ReportSettings.GetShowErrorsPrompt() is false)
        {
            return;
        }

        if (IsShuttingDown)
        {
            return;
        }

        var window = Application.Current.MainWindow;
        // No prompt is shown if the main window is gone or not loaded yet.
        if (window is null || window.IsLoaded is false)
        {
            return;
        }

        var dialog = new TaskDialog();
        try
        {
            dialog.Width = 250;
            dialog.CenterParent = true;
            dialog.WindowTitle = LocalizedStrings.Get(622644572);
            dialog.Content = LocalizedStrings.Get(622644597);
            dialog.MainIcon = TaskDialogIcon.Warning;
            dialog.VerificationText = LocalizedStrings.Get(622638206);
            var viewErrorsButton = new TaskDialogButton(ButtonType.Yes);
            dialog.Buttons.Add(viewErrorsButton);
            dialog.Buttons.Add(new TaskDialogButton(ButtonType.No));
            if (dialog.ShowDialog(Application.Current.MainWindow) == viewErrorsButton)
            {
                ShowProgress();
            }

            // The "don't ask again" box is honored whichever button the user chose.
            if (dialog.IsVerificationChecked)
            {
                ReportSettings.SetShowErrorsPrompt(false);
            }
        }
        finally
        {
            dialog.Dispose();
        }
    }

    /// <summary>Just triggers a bunch of status refreshes.</summary>
    public void NotifyStatusChanged()
    {
        OnPropertyChanged(LocalizedStrings.Get(622644430));
        OnPropertyChanged(LocalizedStrings.Get(622644448));
        OnPropertyChanged(LocalizedStrings.Get(622644372));
        OnPropertyChanged(LocalizedStrings.Get(622644357));
        OnPropertyChanged(LocalizedStrings.Get(622644387));
        OnPropertyChanged(LocalizedStrings.Get(622644319));
    }

    /// <summary>Refreshes the scan status bindings.</summary>
    /// <param name="started">True when a scan has just started.</param>
    /// <param name="finished">True when a scan or import has just finished.</param>
    private void UpdateStatus(bool started, bool finished)
    {
        try
        {
            // The timer is stopped while bindings are refreshed, so a slow refresh cannot be
            // followed by overlapping ticks.
            statusTimer.Stop();
            // The non-short-circuit | evaluates both flags; here it gives the same result as ||.
            if (started | finished)
            {
                OnPropertyChanged(LocalizedStrings.Get(622644344));
                OnPropertyChanged(nameof(IsNotRunning));
                OnPropertyChanged(nameof(TrialOfferVisibility));
                OnPropertyChanged(LocalizedStrings.Get(622644246));
                OnPropertyChanged(LocalizedStrings.Get(622644230));
                OnPropertyChanged(LocalizedStrings.Get(622644277));
                OnPropertyChanged(nameof(StatusBarText));
                OnPropertyChanged(nameof(HasData));
                OnPropertyChanged(nameof(IsWaitingForResults));
                OnPropertyChanged(LocalizedStrings.Get(622646624));
                OnPropertyChanged(nameof(IsProjectDirtyAndIdle));
            }

            OnPropertyChanged(LocalizedStrings.Get(622645201));
            OnPropertyChanged(LocalizedStrings.Get(622645189));
            OnPropertyChanged(LocalizedStrings.Get(622645241));
            OnPropertyChanged(LocalizedStrings.Get(622645136));
            OnPropertyChanged(LocalizedStrings.Get(622645120));
            NotifyStatusChanged();
            // Tree map items are refreshed on start and finish even when the map is hidden, so it
            // is current when it is shown later.
            if (TreeMapVisible | finished | started)
            {
                OnPropertyChanged("TreeMapItems");
            }

            if (finished)
            {
                WeakReferenceMessenger.Default.Send(new NotificationMessage(this, "BeforeRebindFolderTree"));
                WeakReferenceMessenger.Default.Send(new NotificationMessage(this, "AfterRebindFolderTree"));
            }
        }
        finally
        {
            // The timer restarts after every update except the final one, and the finally block
            // does this even if a property notification throws.
            if (finished is false)
            {
                statusTimer.Start();
            }
        }
    }

    /// <summary>Cancel the currently running process.</summary>
    public static void CancelScan()
    {
        ScanEngine.Instance().Cancel();
    }

    /// <summary>Loads the project provided through the parameter.</summary>
    /// <param name="projectPath">Path of the project file to load.</param>
    public void LoadProject(string projectPath)
    {
        Project.Instance.LoadProject(projectPath);
        Rebind();
    }

    /// <summary>Loads a project from the user's disk.</summary>
    /// <param name="projectPath">The optional project path to bypass the user's need to select a path.</param>
    public void OpenProjectFile(System.String projectPath)
    {
        if (string.IsNullOrEmpty(projectPath))
        {
            var openProjectFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = LocalizedStrings.Get(622617101),
                Filter = GlobalStrings.ProjectFileFilter
            };
            var result = openProjectFileDialog.ShowDialog();
            if (result.GetValueOrDefault() && !string.IsNullOrEmpty(openProjectFileDialog.FileName))
            {
                projectPath = openProjectFileDialog.FileName;
            }
        }

        // Returns when the dialog was canceled or the path is only whitespace.
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            return;
        }

        try
        {
            LoadProject(projectPath);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // A project that fails to load is removed from the recent list so it is not offered
            // again.
            RecentProjects.Instance().Remove(projectPath);
            DialogService?.ShowError("Project Load Operation Failed\n\n" + GlobalStrings.ApplicationName + " was unable to load the project file.\n\nDirectory may not exist on this computer or be accessible by this user:\n" + ex.Message, null);
        }
    }

    /// <summary>Saves the project to its path or prompts the user for the path.</summary>
    /// <param name="saveAs">True for save as.</param>
    public void SaveProjectAs(bool saveAs)
    {
        try
        {
            var projectPath = Project.Instance.ProjectPath;
            // Save As always prompts; a plain save prompts only when the project has no path yet.
            if (string.IsNullOrEmpty(Project.Instance.ProjectPath) || saveAs)
            {
                var fileName = string.IsNullOrEmpty(ReportSettings.GetLastProjectPath()) || saveAs ? LocalizedStrings.Get(622645047) : Path.GetFileName(ReportSettings.GetLastProjectPath());
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = fileName,
                    DefaultExt = LocalizedStrings.Get(622617101),
                    Filter = GlobalStrings.ProjectFileFilter
                };

                projectPath = string.Empty;
                if (saveFileDialog.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    projectPath = saveFileDialog.FileName;
                }
            }

            if (string.IsNullOrEmpty(projectPath) is false)
            {
                Project.Instance.SaveProject(projectPath);
                OnPropertyChanged(nameof(WindowTitle));
                OnPropertyChanged("ProjectSaveAsString");
                OnPropertyChanged(nameof(IsProjectFilterEngaged));
                OnPropertyChanged(nameof(IsProjectDirtyAndIdle));
                WeakReferenceMessenger.Default.Send(new NotificationMessage(this, LocalizedStrings.Get(622637570)));
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            DialogService?.ShowError("Project Saving Failed\n\n" + ex.Message, null);
        }
    }

    /// <summary>Shows the export window.</summary>
    private static void ShowExportWindow()
    {
        var exportWindow = new ExportWindow
        {
            Owner = Application.Current.MainWindow
        };
        _ = exportWindow.ShowDialog();
    }

    /// <summary>Exports a data file to one of the accepted formats.</summary>
    /// <param name="exportPathFile">The name and complete path to put the final file (extension controls format).</param>
    /// <param name="exportSection">The export options.</param>
    private static void ExportFile(System.String exportPathFile, ExportSession exportSection)
    {
        var extensionToMatch = System.IO.Path.GetExtension(exportPathFile);
        var foundFileFormat = ReportExporter.ParseFormat(extensionToMatch);
        // An unknown extension aborts this one export; the caller logs it and goes on to the next
        // path.
        if (foundFileFormat is ReportExporter.ExportFileFormat.None)
        {
            throw new Exception("The export path >" + extensionToMatch + "< does not match a known extension. Extensions supported: xml|html|htm|csv");
        }

        var processor = new ReportExporter(
            exportSection.FolderPermissionsColumns.Where(e => e.IsChecked),
            exportSection.FilePermissionsColumns.Where(e => e.IsChecked),
            exportSection.SharePermissionsColumns.Where(e => e.IsChecked),
            exportSection.OwnerReportColumns.Where(e => e.IsChecked));

        processor.Export(
            exportPathFile,
            foundFileFormat,
            exportSection.IncludeFolderData,
            exportSection.IncludeOwnerData,
            exportSection.IncludeFilePermissionsData,
            exportSection.IncludeFilePermissionsDiffData,
            exportSection.IncludeSharePermissionsData,
            exportSection.IncludeMemberData,
            exportSection.HTMLExportMode,
            exportSection.IncludeEventLogData,
            exportSection.IncludeNestedMemberData,
            exportSection.SeparateCsvFieldsSemicolon,
            exportSection.IncludeEmptyGroups);
    }

    /// <summary>Shows the compare window.</summary>
    private static void ShowCompareWindow()
    {
        if (CheckFeatureLicense(LocalizedStrings.Get(622644908)) is false)
        {
            return;
        }

        var compareWindow = new CompareWindow
        {
            Owner = Application.Current.MainWindow
        };
        _ = compareWindow.ShowDialog();
    }

    /// <summary>Shows the import window.</summary>
    private void ShowImportWindow()
    {
        if (CheckFeatureLicense(LocalizedStrings.Get(622644803)) is false)
        {
            return;
        }

        try
        {
            // IsNotRunning is notified around the modal import so bound commands re-query their
            // state; the finally block resets it even on error.
            IsImporting = true;
            OnPropertyChanged(nameof(IsNotRunning));
            var importWindow = new ImportWindow
            {
                Owner = Application.Current.MainWindow
            };
            if (importWindow.ShowDialog().GetValueOrDefault())
            {
                // A successful import is refreshed as a finished run.
                UpdateStatus(false, true);
            }
        }
        finally
        {
            IsImporting = false;
            OnPropertyChanged(nameof(IsNotRunning));
        }
    }

    /// <summary>Opens the command line help topic.</summary>
    private static void ShowCommandLineHelp()
    {
        HelpLauncher.ShowTopic(LocalizedStrings.Get(622644849));
    }

    /// <summary>Opens the filter help topic.</summary>
    private static void ShowFilterHelp()
    {
        HelpLauncher.ShowTopic(LocalizedStrings.Get(622644836));
    }

    /// <summary>Shows the license window over the main window.</summary>
    public void ShowLicense()
    {
        ShowLicense(Application.Current.MainWindow, false);
    }

    /// <summary>Displays the license window.</summary>
    /// <param name="popupParent">The window to anchor off of.</param>
    /// <param name="allowFreeOnlyUpgrade">True if we only allow free downloadable upgrades.</param>
    public void ShowLicense(Window popupParent, bool allowFreeOnlyUpgrade)
    {
        // Opening the license window hides the update panel.
        if (IsNewVersionAvailable)
        {
            IsNewVersionAvailable = false;
        }
        var licenseWindow = new LicenseWindow(allowFreeOnlyUpgrade)
        {
            Owner = popupParent
        };
        if (licenseWindow.ShowDialog().GetValueOrDefault())
        {
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(TrialOfferVisibility));
        }
    }

    /// <summary>Check for new releases in the background.</summary>
    private async void CheckForNewReleasesInBackground()
    {
        try
        {
            var currentAssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var latestVersion = await VersionHelper.GetLatestVersion(System.Threading.CancellationToken.None, GlobalSettings.Instance.EnableWebProxy, GlobalSettings.Instance.ProxyAddress, GlobalSettings.Instance.ProxyServerPort, GlobalSettings.Instance.ProxyUsername, CryptoHelper.DecryptString(GlobalSettings.Instance.ProxyPasswordEncrypted));

            // An older or equal version does nothing, and so does a check that ends after shutdown
            // has begun.
            if (currentAssemblyVersion < latestVersion && IsShuttingDown is false)
            {
                try
                {
                    var info = new LicenseInfo(GlobalSettings.Instance.License, false, false);

                    // The upgrade is free for a free license or when the major version matches the
                    // licensed major; if the license info cannot be read, it counts as free.
                    IsNewVersionUpgradeFree = info.IsFreeLicense || latestVersion.Major == info.MajorVersionLicensed;
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    IsNewVersionUpgradeFree = true;
                }

                IsNewVersionAvailable = true;
            }
        }
        catch (Exception)
        {
            // ignore this
        }
    }

    /// <summary>Refreshes the folder count when folder nodes are added.</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The change information.</param>
    private void OnFolderNodesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Only additions raise the count notification; removals and resets raise nothing here.
        if (e.Action == NotifyCollectionChangedAction.Add)
        {
            OnPropertyChanged(LocalizedStrings.Get(622644344));
        }
    }

    /// <summary>Handles the notification messages sent to this view model.</summary>
    /// <param name="sender">The recipient.</param>
    /// <param name="e">The notification message.</param>
    private void OnMessageReceived(object sender, NotificationMessage e)
    {
        var notification = e.Notification;
        if (notification == LocalizedStrings.Get(622636927))
        {
            ClearAppliedFilters();
            return;
        }

        if (notification == LocalizedStrings.Get(622636799))
        {
            ApplyDefaultFilters();
            return;
        }

        if (notification == LocalizedStrings.Get(622631610))
        {
            OnPropertyChanged(nameof(WindowTitle));
            return;
        }

        if (notification == LocalizedStrings.Get(622630805))
        {
            ShowLicense();
            return;
        }

        if (notification == LocalizedStrings.Get(622631144))
        {
            if (CheckFeatureLicense(LocalizedStrings.Get(622636096)))
            {
                ResetFiltersAndEdit();
            }
        }
    }

    /// <summary>Finishes a scan: refreshes the status, runs the post scan command line work and offers to show errors.</summary>
    /// <param name="task">The finished scan task.</param>
    private void OnScanCompleted(Task task)
    {
        try
        {
            // The timer is stopped before the final refresh so that a pending tick cannot restart
            // the periodic status updates after the scan has ended.
            statusTimer.Stop();
            // Passing finished as true leaves the timer stopped and sends the folder tree rebind
            // messages.
            UpdateStatus(false, true);
            WeakReferenceMessenger.Default.Send(new NotificationMessage(this, LocalizedStrings.Get(622637617)));
            // Command-line post-scan work, meaning export, email and cleanup, is skipped when the
            // user canceled, so a partial scan is never exported or mailed.
            if (ScanEngine.Instance().IsCanceled() is false)
            {
                // Called with true, this takes the export branch and, for auto runs, requests
                // exit.
                HandleCommandLine(true);
            }

            // The errors prompt appears only for interactive, non-auto-run, uncanceled scans that
            // logged errors.
            if (Environment.UserInteractive && ProjectCommandLine.Instance().IsAutoRun() is false && ScanEngine.Instance().IsCanceled() is false && Logger.Instance.HasErrors())
            {
                ShowErrorsPrompt();
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            Logger.Instance.AddError(ex, string.Empty);
        }
    }
}
