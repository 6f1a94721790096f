/*
 * Main-window view model that wires the menu and toolbar commands, exposes status-bar, summary and
 * appearance properties, and drives scans, project files, filters and update checks. Most
 * properties read straight from shared singletons such as AppBackend, ScanEngine, Project, Logger
 * and UISettingsManager and cache nothing, so bindings only change when a change notification is
 * raised. Most notifications use names looked up through ResourceStrings.Get; only the new-version
 * properties use nameof. The constructor wires commands, appearance, the status timer, messenger
 * handlers, the update check and deferred startup. StartScan starts the engine and the 3-second
 * status timer, and OnScanCompleted stops the timer and does the final refresh on the UI context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;
using Telerik.Windows.Data;

namespace Views;

public sealed partial class MainViewModel : ViewModelBase
{
    /// <summary>
    /// Polls scan progress. It runs at ContextIdle priority every 3000 ms, is started only by
    /// StartScan for attended runs and is stopped in OnScanCompleted. Each tick calls
    /// RefreshStatus(false, false, true), which recomputes every summary count on the UI thread.
    /// </summary>
    private readonly DispatcherTimer statusTimer = new DispatcherTimer(DispatcherPriority.ContextIdle)
    {
        Interval = new TimeSpan(0, 0, 0, 0, 3000),
    };

    /// <summary>
    /// These three lists are captured once at construction, and the matching public properties hand
    /// out the same instances on every read.
    /// </summary>
    private readonly IReadOnlyList<NavigationPreset> navigationPresets = NavigationPreset.GetAll();
    private readonly List<EnumMemberViewModel> fontSizes = ThemeManager.Instance.FontSizes;
    private readonly List<EnumMemberViewModel> accentColors = ThemeManager.Instance.AccentColorOptions;

    /// <summary>
    /// Created lazily by ShowPostScanFilterEditor and then reused. It is re-parented by
    /// UpdateFilterEditorOwner and closed when IsShuttingDown is set to true.
    /// </summary>
    private PostScanFilterEditorWindow? filterEditorWindow;
    /// <summary>
    /// Backing field of IsNewVersionAvailable.
    /// </summary>
    private bool dld;
    /// <summary>
    /// True only while ShowErrorsWindow's modal dialog is open, so OfferErrorsWindow does not
    /// prompt over it.
    /// </summary>
    private bool isErrorsWindowOpen;
    /// <summary>
    /// The folder from the latest SelectedFolderChangedMessage. GetSummaryCounts reads it, and
    /// RefreshSelectedFolderCountsAsync compares it by reference to discard results that arrive
    /// late.
    /// </summary>
    private FolderNode? selectedFolder;
    /// <summary>
    /// Built on first use by GetCommandLineProcessor and shared by startup and post-scan
    /// processing.
    /// </summary>
    private CommandLineProcessor? commandLineProcessor;
    private bool isShuttingDown;
    private NavigationPreset? selectedNavigationPreset;
    private bool showPermissionsTableGroupMembers;
    /// <summary>
    /// Seeded from ThemeManager so the toggle starts out matching the applied theme.
    /// </summary>
    private bool isDarkTheme = ThemeManager.Instance.IsDark;
    private EnumMemberViewModel? selectedAccentColor;
    private EnumMemberViewModel? selectedFontSize;
    private bool treeMapVisible;
    private bool isNewVersionUpgradeFree;

    /// <summary>
    /// Order matters here. Commands exist before anything can fire them, and appearance setters
    /// push the saved font and accent into ThemeManager. The timer tick and messenger handlers are
    /// attached before deferred startup, which can load a project or start a scan. In unattended
    /// mode that startup runs synchronously inside this constructor.
    /// </summary>
    public MainViewModel()
    {
        InitializeCommands();
        InitializeAppearanceSelection();
        InitializeStatusTimer();
        RegisterViewMessages();
        RegisterMessages();
        StartUpdateCheck();
        ScheduleDeferredStartup();
        SubscribeToRootFolderChanges();
    }

    /// <summary>
    /// All command properties are assigned in InitializeCommands. None is given a CanExecute
    /// predicate, so any running-state condition is passed to LanguageUtils.ExecIfTrue along with
    /// the action instead.
    /// </summary>
    public required ICommand NewProjectCommand { get; set; }

    public required ICommand EditProjectCommand { get; set; }

    public required ICommand LoadProjectCommand { get; set; }

    public required ICommand SaveProjectCommand { get; set; }

    public required ICommand CancelCommand { get; set; }

    public required ICommand ExitCommand { get; set; }

    public required ICommand RunCommand { get; set; }

    public required ICommand ErrorsCommand { get; set; }

    public required ICommand ExportCommand { get; set; }

    public required ICommand ImportCommand { get; set; }

    public required ICommand CompareCommand { get; set; }

    public required ICommand GlobalOptionsCommand { get; set; }

    public required ICommand HelpContentsCommand { get; set; }

    public required ICommand HelpGettingStartedCommand { get; set; }

    public required ICommand HelpSearchCommand { get; set; }

    public required ICommand ToggleFilePermissionsReportFilterSummaryCommand { get; set; }

    public required ICommand HideFilePermissionsReportFilterSummaryCommand { get; set; }

    public required ICommand ToggleSharePermissionsReportFilterSummaryCommand { get; set; }

    public required ICommand HideSharePermissionsReportFilterSummaryCommand { get; set; }

    public required ICommand SelectViewItemCommand { get; set; }

    public required ICommand VisitWebsiteCommand { get; set; }

    public required ICommand AboutCommand { get; set; }

    public required ICommand CommandLineHelpCommand { get; set; }

    public required ICommand FilterHelpCommand { get; set; }

    public required ICommand LicenseCommand { get; set; }

    public required ICommand SchedulerCommand { get; set; }

    public required ICommand ClearAppliedFiltersCommand { get; set; }

    public required ICommand ResetPostScanFilterCommand { get; set; }

    public required ICommand EditPostScanFiltersCommand { get; set; }

    public required ICommand CloseUpdatePanelCommand { get; set; }

    public required ICommand NewVersionInfoCommand { get; set; }

    public required ICommand ShowTrialLicenseOfferCommand { get; set; }

    public required ICommand ScanFilterCommand { get; set; }

    public required ICommand ApplyPrincipalStatFilterCommand { get; set; }

    public required ICommand CopyPrincipalDetailsCommand { get; set; }

    public required ICommand ApplyNavigationPresetFilterCommand { get; set; }

    private void InitializeCommands()
    {
        // Project and dialog actions are paired with IsNotRunning, while CancelCommand below is
        // paired with IsRunning and ErrorsCommand with HasErrors.
        NewProjectCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(NewProject, () => IsNotRunning));
        EditProjectCommand = new RelayCommand<string>(page => LanguageUtils.ExecIfTrue(() => ShowProjectWindow(page), () => IsNotRunning));
        LoadProjectCommand = new RelayCommand<string>(path => LanguageUtils.ExecIfTrue(() => OpenProject(path), () => IsNotRunning));
        // The command parameter is a string. Convert.ToBoolean turns null into false, accepts
        // "True" or "False" in any case, and throws FormatException for any other text.
        SaveProjectCommand = new RelayCommand<string>(saveAs => LanguageUtils.ExecIfTrue(() => SaveProject(Convert.ToBoolean(saveAs)), () => IsNotRunning));
        CancelCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(CancelScan, () => IsRunning));
        ExitCommand = new RelayCommand(RequestExit);
        RunCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(RunScan, () => IsNotRunning));
        ErrorsCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(ShowErrorsWindow, () => HasErrors));
        ExportCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(ShowExportWindow, () => IsNotRunning));
        // Import first checks the feature licence and stops quietly if it fails, because
        // CheckFeatureLicense has already shown the error.
        ImportCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(() =>
        {
            if (!CheckFeatureLicense(ResourceStrings.Get(1540917440)))
            {
                return;
            }

            try
            {
                // IsImporting is an auto-property with no notification of its own, so the flag is
                // raised by hand for the length of the modal ImportWindow.
                IsImporting = true;
                OnPropertyChanged(ResourceStrings.Get(1540918234));
                // Data is refreshed only when the dialog returns true; a cancelled or closed
                // dialog leaves the status untouched.
                if (new ImportWindow { Owner = Application.Current.MainWindow }.ShowDialog().GetValueOrDefault())
                {
                    RefreshStatus(false, true, true);
                }
            }
            finally
            {
                // Runs in finally so the importing flag is cleared even when the window throws.
                IsImporting = false;
                OnPropertyChanged(ResourceStrings.Get(1540918234));
            }
        }, () => IsNotRunning));
        CompareCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(ShowCompareWindow, () => IsNotRunning));
        GlobalOptionsCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(ShowGlobalOptions, () => IsNotRunning));
        HelpContentsCommand = new RelayCommand(ShowHelpContents);
        HelpGettingStartedCommand = new RelayCommand(ShowGettingStarted);
        HelpSearchCommand = new RelayCommand(ShowMainHelpSearch);
        ToggleFilePermissionsReportFilterSummaryCommand = new RelayCommand(ToggleFilePermissionsReportFilterSummary);
        // Does the same work as ToggleFilePermissionsReportFilterSummary, but always hides the
        // summary instead of flipping it.
        HideFilePermissionsReportFilterSummaryCommand = new RelayCommand(() =>
        {
            UISettingsManager.SetFilePermissionsReportFilterSummaryVisible(false);
            OnPropertyChanged(ResourceStrings.Get(1540916667));
            OnPropertyChanged(ResourceStrings.Get(1540917870));
        });
        // Flips the share summary setting from its current value and raises the same two
        // notifications as HideSharePermissionsReportFilterSummary.
        ToggleSharePermissionsReportFilterSummaryCommand = new RelayCommand(() =>
        {
            UISettingsManager.SetSharePermissionsReportFilterSummaryVisible(!IsSharePermissionsReportFilterSummary);
            OnPropertyChanged(ResourceStrings.Get(1540917792));
            OnPropertyChanged(ResourceStrings.Get(1540917961));
        });
        HideSharePermissionsReportFilterSummaryCommand = new RelayCommand(HideSharePermissionsReportFilterSummary);
        SelectViewItemCommand = new RelayCommand<string>(SelectViewItem);
        VisitWebsiteCommand = new RelayCommand(VisitWebsite);
        AboutCommand = new RelayCommand(ShowAboutWindow);
        CommandLineHelpCommand = new RelayCommand(ShowCommandLineHelp);
        FilterHelpCommand = new RelayCommand(ShowFilterHelp);
        LicenseCommand = new RelayCommand(ShowLicenseWindow);
        SchedulerCommand = new RelayCommand(ShowSchedulerWindow);
        EditPostScanFiltersCommand = new RelayCommand(ShowPostScanFilterEditor);
        ClearAppliedFiltersCommand = new RelayCommand(ClearAppliedFilters);
        ResetPostScanFilterCommand = new RelayCommand(ResetPostScanFilter);
        // Going through the IsNewVersionAvailable setter also raises NewVersionVisibility, which
        // collapses the update panel.
        CloseUpdatePanelCommand = new RelayCommand(() => IsNewVersionAvailable = false);
        NewVersionInfoCommand = new RelayCommand(OpenNewVersionInfo);
        // Opens the project window on a specific page, identified by a resource-keyed page name.
        ScanFilterCommand = new RelayCommand(() => LanguageUtils.ExecIfTrue(() => ShowProjectWindow(ResourceStrings.Get(1540918217)), () => IsNotRunning));
        ShowTrialLicenseOfferCommand = new RelayCommand(ShowTrialLicenseOffer);
        // These typed commands may receive a null parameter, and each handler returns early in
        // that case.
        ApplyPrincipalStatFilterCommand = new RelayCommand<GroupStatistic>(ApplyPrincipalStatFilter);
        CopyPrincipalDetailsCommand = new RelayCommand<PrincipalDetailsItem>(CopyPrincipalDetails);
        ApplyNavigationPresetFilterCommand = new RelayCommand<NavigationPreset>(ApplyNavigationPresetFilter);
    }

    /// <summary>
    /// The processor is created once and given four callbacks: LoadProject, StartScan, a callback
    /// raising two notifications and a one-argument callback raising one. Its first caller is
    /// either RunDeferredStartup or OnScanCompleted.
    /// </summary>
    private CommandLineProcessor GetCommandLineProcessor()
    {
        return commandLineProcessor ??= new CommandLineProcessor(
            LoadProject,
            StartScan,
            () =>
            {
                OnPropertyChanged(ResourceStrings.Get(1540916710));
                OnPropertyChanged(ResourceStrings.Get(1540916731));
            },
            _ => OnPropertyChanged(ResourceStrings.Get(1540915911)));
    }

    /// <summary>
    /// Keeps the data-presence notification in step as root folders arrive or the collection is
    /// reset.
    /// </summary>
    private void SubscribeToRootFolderChanges()
    {
        AppBackend.GetInstance().RootFolderNodes.CollectionChanged += OnRootFolderNodesChanged;
    }

    private void InitializeStatusTimer()
    {
        statusTimer.Tick += OnStatusTimerTick;
    }

    /// <summary>
    /// Setting true closes any open filter editor and ignores errors from Close. OfferErrorsWindow
    /// and CheckForUpdatesAsync read this flag, and no change notification is raised.
    /// </summary>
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
                LanguageUtils.IgnoreErrors(() => filterEditorWindow?.Close());
            }
        }
    }

    /// <summary>
    /// Returns the live backend collection, the same one OnRootFolderNodesChanged observes, not a
    /// copy made by this view model.
    /// </summary>
    public IList<FolderNode> FolderNodes
    {
        get
        {
            return AppBackend.GetInstance().RootFolderNodes;
        }
    }

    /// <summary>
    /// Re-queried from the principal store on every read.
    /// </summary>
    public IList<SecurityPrincipalDetails> Principals
    {
        get
        {
            return AppBackend.GetInstance().GetPrincipalStore().GetPrincipals(false);
        }
    }

    public IList<ShareSecurityEntry> ShareSecurityEntries
    {
        get
        {
            return AppBackend.GetInstance().ShareSecurityEntries;
        }
    }

    /// <summary>
    /// CollectionViewSource.GetDefaultView returns the same view for the same source object.
    /// Clearing before adding therefore leaves exactly one ascending sort on each read instead of
    /// piling up duplicates.
    /// </summary>
    public ICollectionView OwnersCollectionView
    {
        get
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(AppBackend.GetInstance().GetOwners());
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(ResourceStrings.Get(1540897423), ListSortDirection.Ascending));
            return view;
        }
    }

    public string AnalysisInProgress
    {
        get
        {
            return GlobalStrings.AnlysisInProgress;
        }
    }

    /// <summary>
    /// Set only by the Import command, which raises its notification by hand.
    /// </summary>
    public bool IsImporting { get; set; }

    public bool IsNotRunning
    {
        get
        {
            return !IsRunning;
        }
    }

    /// <summary>
    /// Read live from the scan engine. IsNotRunning, ProgressBarVisibility, IsWelcomeVisible,
    /// IsWaitingForResults and IsProjectDirtyAndIdle all build on it.
    /// </summary>
    public bool IsRunning
    {
        get
        {
            return ScanEngine.GetInstance().IsRunning;
        }
    }

    public bool HasData
    {
        get
        {
            return AppBackend.GetInstance().HasData;
        }
    }

    public IReadOnlyList<NavigationPreset> NavigationPresets
    {
        get
        {
            return navigationPresets;
        }
    }

    /// <summary>
    /// SetProperty raises this property's own notification and returns true only when the value
    /// really changed. Only then is one further dependent notification raised.
    /// </summary>
    public NavigationPreset? SelectedNavigationPreset
    {
        get
        {
            return selectedNavigationPreset;
        }
        set
        {
            if (SetProperty(ref selectedNavigationPreset, value, ResourceStrings.Get(1540915325)))
            {
                OnPropertyChanged(ResourceStrings.Get(1540915228));
            }
        }
    }

    /// <summary>
    /// False until a scan or import has produced data and a preset is chosen.
    /// </summary>
    public bool CanNavigate
    {
        get
        {
            return HasData && SelectedNavigationPreset != null;
        }
    }

    /// <summary>
    /// The checks run in order: idle text first, then cancelled, then pending work, then a
    /// fallback. For example, a running scan with 42 pending items shows a prefix, then "42", then
    /// a suffix. The fallback shows only once the pending count reaches zero before the engine
    /// stops.
    /// </summary>
    public string StatusBarText
    {
        get
        {
            if (IsNotRunning)
            {
                return ResourceStrings.Get(1540915351);
            }

            if (ScanEngine.GetInstance().WasCancelled())
            {
                return ResourceStrings.Get(1540915447);
            }

            long pendingCount = ScanEngine.GetInstance().GetPendingCount();
            if (pendingCount != 0)
            {
                return ResourceStrings.Get(1540915246) + pendingCount + ResourceStrings.Get(1540915263);
            }

            return ResourceStrings.Get(1540915418);
        }
    }

    /// <summary>
    /// Joins four resource text fragments around the folder count, the file count and the
    /// human-readable byte size. Both counts use the same resource-supplied numeric format string.
    /// </summary>
    public string ScannedString
    {
        get
        {
            AppBackend backend = AppBackend.GetInstance();
            string size = WindowsApi.GetFileSizeString(backend.GetScannedBytes());
            long folderCount = backend.GetScannedFolderCount();
            long fileCount = backend.GetScannedFileCount();
            string countFormat = ResourceStrings.Get(1540892910);
            return ResourceStrings.Get(1540915363) + folderCount.ToString(countFormat)
                + ResourceStrings.Get(1540915379) + fileCount.ToString(countFormat)
                + ResourceStrings.Get(1540915525) + size
                + ResourceStrings.Get(1540915541);
        }
    }

    /// <summary>
    /// Same-value assignments are ignored. Otherwise RefreshStatus recomputes the counts, because
    /// GetPermissionTotals takes this flag, and the new value is broadcast to the views.
    /// </summary>
    public bool ShowPermissionsTableGroupMembers
    {
        get
        {
            return showPermissionsTableGroupMembers;
        }
        set
        {
            if (value == showPermissionsTableGroupMembers)
            {
                return;
            }

            showPermissionsTableGroupMembers = value;
            OnPropertyChanged(ResourceStrings.Get(1540915553));
            RefreshStatus(false, false, true);
            WeakReferenceMessenger.Default.Send(new ShowGroupMembersChangedMessage(value));
        }
    }

    /// <summary>
    /// Applies the theme through ThemeManager before notifying, so bound visuals read the new
    /// theme. The second notification is the same one accent and tree-map changes raise.
    /// </summary>
    public bool IsDarkTheme
    {
        get
        {
            return isDarkTheme;
        }
        set
        {
            if (value == isDarkTheme)
            {
                return;
            }

            isDarkTheme = value;
            ThemeManager.Instance.IsDark = isDarkTheme;
            OnPropertyChanged(ResourceStrings.Get(1540915464));
            OnPropertyChanged(ResourceStrings.Get(1540915482));
        }
    }

    /// <summary>
    /// ErrorCount and HasErrors both read the logger's entry count. HasErrors is true from one
    /// entry upward, and neither raises notifications of its own.
    /// </summary>
    public int ErrorCount
    {
        get
        {
            return Logger.Instance.LogEntries.Count;
        }
    }

    public bool HasErrors
    {
        get
        {
            return Logger.Instance.LogEntries.Count > 0;
        }
    }

    /// <summary>
    /// Formats the engine's elapsed time on each read; the status timer's refresh keeps it moving
    /// during a scan.
    /// </summary>
    public string ElapsedTime
    {
        get
        {
            return DateTimeHelper.TimeSpanShortFormat(ScanEngine.GetInstance().ElapsedTime);
        }
    }

    public Visibility ProgressBarVisibility
    {
        get
        {
            return IsRunning ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// With no data, an idle engine shows the welcome panel and a running one shows the waiting
    /// state. Once data exists, both are false.
    /// </summary>
    public bool IsWelcomeVisible
    {
        get
        {
            return !HasData && !IsRunning;
        }
    }

    public bool IsWaitingForResults
    {
        get
        {
            return IsRunning && !HasData;
        }
    }

    /// <summary>
    /// Both history lists come from their own singletons, so entries added or removed elsewhere
    /// appear through the observable collection.
    /// </summary>
    public ObservableCollection<string> ObservableProjectPathHistory
    {
        get
        {
            return ProjectPathHistory.GetInstance().GetObservableItems();
        }
    }

    public ObservableCollection<string> ObservableFilterPathHistory
    {
        get
        {
            return FilterPathHistory.GetInstance().GetObservableItems();
        }
    }

    public bool IsPostScanFilterEngaged
    {
        get
        {
            return AppBackend.GetInstance().IsPostScanFilterEngaged();
        }
    }

    public bool IsProjectFilterEngaged
    {
        get
        {
            return AppBackend.GetInstance().IsProjectFilterEngaged();
        }
    }

    /// <summary>
    /// True when either the post-scan or the project filter is active.
    /// </summary>
    public bool IsAnyFilterEngaged
    {
        get
        {
            return IsPostScanFilterEngaged || IsProjectFilterEngaged;
        }
    }

    public string ScanFilterStatus
    {
        get
        {
            return AppBackend.GetInstance().GetScanFilterStatus();
        }
    }

    /// <summary>
    /// The count properties below have private setters without notification. RefreshStatus assigns
    /// them from a SummaryCounts snapshot, and the three selected-folder counts are also set by the
    /// selection handlers.
    /// </summary>
    public long FolderNodeCount { get; private set; }

    public int FileNodeCount { get; private set; }

    public int OwnerCount { get; private set; }

    public int PrincipalCount { get; private set; }

    public long OwnerFileCount { get; private set; }

    public long VisiblePermissionsCount { get; private set; }

    public long HiddenPermissionsCount { get; private set; }

    public int SharePermissionsCount { get; private set; }

    public long SelectedFolderFullSubfolderCount { get; private set; }

    public long SelectedFolderNonInheritingCount { get; private set; }

    public int SelectedFolderImmediateNonInheritingCount { get; private set; }

    /// <summary>
    /// Read live from global settings, so a changed page size reaches the grid only when something
    /// re-reads the binding.
    /// </summary>
    public int GridPageSize
    {
        get
        {
            return GlobalSettings.Instance.GridPageSize;
        }
    }

    public int GridPageNumericButtonCount
    {
        get
        {
            return GlobalSettings.Instance.GridPageButtonNumericCount;
        }
    }

    public string FilePermissionsReportFilterSummary
    {
        get
        {
            return Project.Instance.FilePermissionsReportFilterSummary;
        }
    }

    public string SharePermissionsReportFilterSummary
    {
        get
        {
            return Project.Instance.SharePermissionsFilterSummary;
        }
    }

    /// <summary>
    /// Each view flag compares the current ViewSelector view. RaiseViewSelectionChanged re-raises
    /// them when a SelectedViewChangedMessage arrives.
    /// </summary>
    public bool IsFolderViewSelected
    {
        get
        {
            return ViewSelector.GetInstance().GetSelectedView() == ViewKind.Folder;
        }
    }

    public bool IsFileViewSelected
    {
        get
        {
            return ViewSelector.GetInstance().GetSelectedView() == ViewKind.File;
        }
    }

    public bool IsPrincipalViewSelected
    {
        get
        {
            return ViewSelector.GetInstance().GetSelectedView() == ViewKind.Principal;
        }
    }

    public bool IsFileOwnerViewSelected
    {
        get
        {
            return ViewSelector.GetInstance().GetSelectedView() == ViewKind.Owner;
        }
    }

    public bool IsShareViewSelected
    {
        get
        {
            return ViewSelector.GetInstance().GetSelectedView() == ViewKind.Share;
        }
    }

    public bool IsProjectDirty
    {
        get
        {
            return Project.Instance.IsDirty;
        }
    }

    /// <summary>
    /// True only for unsaved changes while no scan is running.
    /// </summary>
    public bool IsProjectDirtyAndIdle
    {
        get
        {
            return IsProjectDirty && IsNotRunning;
        }
    }

    /// <summary>
    /// Backed by UISettingsManager, so the choice persists. Toggle and hide refresh this together
    /// with the matching bool property.
    /// </summary>
    public Visibility FilePermissionsReportFilterSummaryVisibility
    {
        get
        {
            return UISettingsManager.GetFilePermissionsReportFilterSummaryVisible() ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public Visibility ShareReportFilterSummaryVisibility
    {
        get
        {
            return UISettingsManager.GetSharePermissionsReportFilterSummaryVisible() ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Asks DialogService on each read; ShowTrialLicenseOffer and licence changes raise its
    /// notification.
    /// </summary>
    public Visibility TrialOfferVisibility
    {
        get
        {
            return DialogService.IsTrialOfferAvailable() ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public List<EnumMemberViewModel> FontSizes
    {
        get
        {
            return fontSizes;
        }
    }

    public List<EnumMemberViewModel> AccentColors
    {
        get
        {
            return accentColors;
        }
    }

    /// <summary>
    /// Ignores null and the instance already selected. Because the comparison is by reference, a
    /// different object holding the same value is still applied. Unlike the font size, the accent
    /// choice is not saved here.
    /// </summary>
    public EnumMemberViewModel? SelectedAccentColor
    {
        get
        {
            return selectedAccentColor;
        }
        set
        {
            if (!ReferenceEquals(selectedAccentColor, value) && value != null)
            {
                selectedAccentColor = value;
                ThemeManager.Instance.SetAccentColor((ThemeManager.AccentColors)selectedAccentColor.Value);
                OnPropertyChanged(ResourceStrings.Get(1540915509));
                OnPropertyChanged(ResourceStrings.Get(1540915482));
            }
        }
    }

    /// <summary>
    /// The size is applied first and then saved. IgnoreErrors swallows a failed save, so the
    /// notification still fires and the returned value is thrown away.
    /// </summary>
    public EnumMemberViewModel? SelectedFontSize
    {
        get
        {
            return selectedFontSize;
        }
        set
        {
            if (!ReferenceEquals(selectedFontSize, value) && value != null)
            {
                selectedFontSize = value;
                ThemeManager.Instance.SetFontSize((ThemeManager.FontSize)selectedFontSize.Value);
                LanguageUtils.IgnoreErrors<ThemeManager.FontSize>(() =>
                {
                    ThemeManager.FontSize fontSize = (ThemeManager.FontSize)selectedFontSize.Value;
                    UISettingsManager.SaveFontSize(fontSize);
                    return fontSize;
                }, default);
                OnPropertyChanged(ResourceStrings.Get(1540915663));
            }
        }
    }

    /// <summary>
    /// Resolved from the service provider on every access, and GetService returns null when nothing
    /// is registered. In calls such as ShowConfirmation(...) == false, a null service makes the
    /// expression null, which is not equal to false, so the action goes ahead without asking.
    /// </summary>
    public static IDialogService? FileDialogService
    {
        get
        {
            return AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>();
        }
    }

    /// <summary>
    /// Raises its own notification on change. When it is switched on mid-scan, it also raises the
    /// notification that RefreshStatus raises on every pass while the tree map is visible.
    /// </summary>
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
                OnPropertyChanged(ResourceStrings.Get(1540915686));
                if (treeMapVisible && IsRunning)
                {
                    OnPropertyChanged(ResourceStrings.Get(1540915482));
                }
            }
        }
    }

    /// <summary>
    /// Passes straight through to the stored setting and raises no notification.
    /// </summary>
    public bool ShowFolderIconKey
    {
        get
        {
            return UISettingsManager.ShowFolderIconKey;
        }
        set
        {
            UISettingsManager.ShowFolderIconKey = value;
        }
    }

    /// <summary>
    /// For example, the title is the name and version, then " - " and the licence type turned into
    /// sentence form, then " UI" when the licence state sets that flag. With a project at
    /// C:\Reports\audit.prj it ends in " - audit.prj saved project".
    /// </summary>
    public string WindowTitle
    {
        get
        {
            DialogService.GetLicenseState(out LicenseType licenseType, out bool isTeleUiVersion, out _);
            string text = String.Concat(GlobalStrings.ApplicationNameWithVersion, " - ", licenseType.ToString().Sentencify());
            text += isTeleUiVersion ? " UI" : string.Empty;
            if (!string.IsNullOrEmpty(Project.Instance.ProjectPath))
            {
                text = String.Concat(text, " - ", Path.GetFileName(Project.Instance.ProjectPath), " saved project");
            }

            return text;
        }
    }

    /// <summary>
    /// Notifies on every set, even when the value is unchanged, and also refreshes
    /// NewVersionVisibility.
    /// </summary>
    public bool IsNewVersionAvailable
    {
        get
        {
            return dld;
        }
        set
        {
            dld = value;
            OnPropertyChanged(nameof(IsNewVersionAvailable));
            OnPropertyChanged(nameof(NewVersionVisibility));
        }
    }

    /// <summary>
    /// Notifies the two caption properties that depend on it.
    /// </summary>
    public bool IsNewVersionUpgradeFree
    {
        get
        {
            return isNewVersionUpgradeFree;
        }
        set
        {
            isNewVersionUpgradeFree = value;
            OnPropertyChanged(nameof(IsNewVersionUpgradeFree));
            OnPropertyChanged(nameof(UpgradeFreeString));
            OnPropertyChanged(nameof(UpgradeActionString));
        }
    }

    /// <summary>
    /// Shows the free caption only for a free upgrade, otherwise an empty string.
    /// </summary>
    public string UpgradeFreeString
    {
        get
        {
            return IsNewVersionUpgradeFree ? PermissionsReporter.Core.Resources.Strings.Captions.Free : string.Empty;
        }
    }

    /// <summary>
    /// Uses the "get" caption for a free upgrade and the "buy" caption otherwise.
    /// </summary>
    public string UpgradeActionString
    {
        get
        {
            return IsNewVersionUpgradeFree ? PermissionsReporter.Core.Resources.Strings.Captions.Get : PermissionsReporter.Core.Resources.Strings.Captions.Buy;
        }
    }

    public System.Windows.Visibility NewVersionVisibility
    {
        get
        {
            return IsNewVersionAvailable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }

    public bool IsFilePermissionsReportFilterSummaryVisible
    {
        get
        {
            return UISettingsManager.GetFilePermissionsReportFilterSummaryVisible();
        }
    }

    public bool IsSharePermissionsReportFilterSummary
    {
        get
        {
            return UISettingsManager.GetSharePermissionsReportFilterSummaryVisible();
        }
    }

    /// <summary>
    /// Only a real change is stored. An editor that is already open is re-parented at once, so the
    /// change takes effect without reopening it.
    /// </summary>
    public bool KeepFilterWindowOnTop
    {
        get
        {
            return UISettingsManager.KeepFilterWindowOnTop;
        }
        set
        {
            if (UISettingsManager.KeepFilterWindowOnTop != value)
            {
                UISettingsManager.KeepFilterWindowOnTop = value;
                UpdateFilterEditorOwner(value);
                OnPropertyChanged(ResourceStrings.Get(1540900623));
            }
        }
    }

    /// <summary>
    /// Does nothing before the editor has been created. The main window as owner keeps the editor
    /// above it, and a null owner detaches it.
    /// </summary>
    private void UpdateFilterEditorOwner(bool keepOnTop)
    {
        PostScanFilterEditorWindow? editor = filterEditorWindow;
        if (editor == null)
        {
            return;
        }

        editor.Owner = keepOnTop ? Application.Current.MainWindow : null;
    }

    /// <summary>
    /// Only stores the setting and notifies on a real change.
    /// </summary>
    public bool ClearPostScanFilterWhenEditorCloses
    {
        get
        {
            return UISettingsManager.ClearPostScanFilterWhenEditorCloses;
        }
        set
        {
            if (UISettingsManager.ClearPostScanFilterWhenEditorCloses != value)
            {
                UISettingsManager.ClearPostScanFilterWhenEditorCloses = value;
                OnPropertyChanged(ResourceStrings.Get(1540900709));
            }
        }
    }

    /// <summary>
    /// Sends a close request before selecting. The first root folder is selected only when at least
    /// one exists, so an empty tree leaves nothing selected.
    /// </summary>
    private void SelectFirstFolder()
    {
        WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540890192)));
        if (FolderNodes.Count > 0)
        {
            FolderNodes.First().SetIsSelected(true);
        }
    }

    /// <summary>
    /// Ignored during a scan. It switches to the folder view and re-applies the active scan filters
    /// inside a ProgressScope before refreshing everything.
    /// </summary>
    public void SelectFolderView()
    {
        if (IsRunning)
        {
            return;
        }

        ViewSelector.GetInstance().SelectView(ViewKind.Folder);
        using (new ProgressScope())
        {
            AppBackend.GetInstance().ApplyScanFilter(ScanFilterManager.GetInstance().GetActiveScanFilters());
            RefreshAll();
        }
    }

    /// <summary>
    /// Returns early while a scan runs, when the active filters hold no scan-filter rule, or when
    /// the user declines. It then resets the manager's filters as well as the backend's applied
    /// filter, and refreshes an open editor so it shows the cleared rules.
    /// </summary>
    private void ResetPostScanFilter()
    {
        if (IsRunning)
        {
            return;
        }

        if (!FilterRuleGroup.IsScanFilterRulePresent(ScanFilterManager.GetInstance().GetActiveScanFilters()))
        {
            return;
        }

        if (FileDialogService?.ShowConfirmation(ResourceStrings.Get(1540916966), null) == false)
        {
            return;
        }

        ScanFilterManager.GetInstance().ResetActiveScanFilters();
        AppBackend.GetInstance().ClearPostScanFilter();
        RefreshAll();
        filterEditorWindow?.RefreshFilters();
    }

    /// <summary>
    /// Unlike ResetPostScanFilter, this clears only the backend's applied filter. The rules held by
    /// ScanFilterManager stay in place for the editor.
    /// </summary>
    private void ClearAppliedFilters()
    {
        if (IsRunning)
        {
            return;
        }

        using (new ProgressScope())
        {
            AppBackend.GetInstance().ClearPostScanFilter();
            RefreshAll();
        }
    }

    /// <summary>
    /// Broadcasts the group-member flag and close requests, notifies four properties and reselects
    /// the first folder. RaiseViewChanged(true) then calls RefreshStatus, so counts are recomputed
    /// after that selection.
    /// </summary>
    public void RefreshAll()
    {
        WeakReferenceMessenger.Default.Send(new ShowGroupMembersChangedMessage(ShowPermissionsTableGroupMembers));
        WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540890192)));
        WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540889563)));
        OnPropertyChanged(ResourceStrings.Get(1540916918));
        OnPropertyChanged(ResourceStrings.Get(1540917069));
        OnPropertyChanged(ResourceStrings.Get(1540917099));
        OnPropertyChanged(ResourceStrings.Get(1540917000));
        SelectFirstFolder();
        RaiseViewChanged(true);
    }

    /// <summary>
    /// Unattended runs start immediately. Otherwise a 250 ms Background-priority timer delays
    /// startup behind higher-priority dispatcher work. The tick stops the timer before running, so
    /// startup happens once.
    /// </summary>
    private void ScheduleDeferredStartup()
    {
        if (CommandLineOptions.GetInstance().IsUnattended())
        {
            RunDeferredStartup();
            return;
        }

        DispatcherTimer startupTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = new TimeSpan(0, 0, 0, 0, 250),
        };
        startupTimer.Tick += (sender, e) =>
        {
            startupTimer.Stop();
            RunDeferredStartup();
        };
        startupTimer.Start();
    }

    /// <summary>
    /// Picks the entry matching the saved setting and falls back to Normal size or Blue accent.
    /// First throws if the fallback entry is absent. Assigning through the properties applies each
    /// choice to ThemeManager, and for the font size it also saves it back.
    /// </summary>
    private void InitializeAppearanceSelection()
    {
        ThemeManager.FontSize fontSize = UISettingsManager.GetFontSize();
        EnumMemberViewModel? fontSizeItem = FontSizes.FirstOrDefault(item => (ThemeManager.FontSize)item.Value == fontSize)
            ?? FontSizes.First(item => (ThemeManager.FontSize)item.Value == ThemeManager.FontSize.Normal);
        SelectedFontSize = fontSizeItem;

        ThemeManager.AccentColors accentColor = UISettingsManager.GetAccentColor();
        EnumMemberViewModel? accentColorItem = AccentColors.FirstOrDefault(item => (ThemeManager.AccentColors)item.Value == accentColor)
            ?? AccentColors.First(item => (ThemeManager.AccentColors)item.Value == ThemeManager.AccentColors.Blue);
        SelectedAccentColor = accentColorItem;
    }

    /// <summary>
    /// EnsureFeatureLicensed reports a missing licence by throwing LicenseException. That case
    /// shows the message over the main window and returns false, and any other exception passes on
    /// to the caller.
    /// </summary>
    private static bool CheckFeatureLicense(string feature)
    {
        try
        {
            DialogService.EnsureFeatureLicensed(feature, GlobalSettings.Instance.License);
        }
        catch (LicenseException ex)
        {
            DialogService.ShowLicenseError(Application.Current.MainWindow, ex.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The window is created once with an owner that follows KeepFilterWindowOnTop. Each call shows
    /// it if hidden, restores it from minimised, reloads its filters and activates it, so callers
    /// can set new active filters first.
    /// </summary>
    private void ShowPostScanFilterEditor()
    {
        if (!CheckFeatureLicense(ResourceStrings.Get(1540888459)))
        {
            return;
        }

        filterEditorWindow ??= new PostScanFilterEditorWindow(this)
        {
            Owner = KeepFilterWindowOnTop ? Application.Current.MainWindow : null,
        };

        if (!filterEditorWindow.IsVisible)
        {
            filterEditorWindow.Show();
        }

        if (filterEditorWindow.WindowState == WindowState.Minimized)
        {
            filterEditorWindow.WindowState = WindowState.Normal;
        }

        filterEditorWindow.RefreshFilters();
        filterEditorWindow.Activate();
    }

    /// <summary>
    /// Command-line arguments are handled first. The last project is reloaded only when no project
    /// was given, the run is attended and auto-reload is enabled.
    /// </summary>
    private void RunDeferredStartup()
    {
        GetCommandLineProcessor().Process(false);
        if (!CommandLineOptions.GetInstance().HasProjectArgument() && !CommandLineOptions.GetInstance().IsUnattended() && GlobalSettings.Instance.AutoReloadLastProject)
        {
            Project.Instance.LoadLastProject();
            Rebind();
        }
    }

    /// <summary>
    /// WeakReferenceMessenger holds recipients weakly, so these registrations do not keep the view
    /// model alive.
    /// </summary>
    private void RegisterViewMessages()
    {
        WeakReferenceMessenger.Default.Register<SelectedViewChangedMessage>(this, OnSelectedViewChanged);
    }

    private void RegisterMessages()
    {
        WeakReferenceMessenger.Default.Register<CloseRequestMessage>(this, OnRequestMessage);
        // Unwraps the folder from the message so the handler works with a plain FolderNode.
        WeakReferenceMessenger.Default.Register<SelectedFolderChangedMessage>(this, (recipient, message) => OnSelectedFolderChanged(message.GetFolder()));
    }

    /// <summary>
    /// Counts are zeroed and announced at once so the old folder's numbers disappear. Recounting
    /// happens only for a real folder while idle; during a scan the zeros remain until
    /// RefreshStatus recomputes them.
    /// </summary>
    private async void OnSelectedFolderChanged(FolderNode? folder)
    {
        try
        {
            selectedFolder = folder;
            SelectedFolderFullSubfolderCount = 0;
            SelectedFolderNonInheritingCount = 0;
            SelectedFolderImmediateNonInheritingCount = 0;
            RaiseSelectedFolderCountsChanged();
            if (folder != null && IsNotRunning)
            {
                await RefreshSelectedFolderCountsAsync();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Snapshots the selection, then counts off the UI thread. For example, if the user selects A
    /// and then B before A's count finishes, selectedFolder is B, the reference check fails and A's
    /// numbers are dropped.
    /// </summary>
    private async Task RefreshSelectedFolderCountsAsync()
    {
        FolderNode? folder = selectedFolder;
        if (folder == null)
        {
            return;
        }

        (long fullSubfolderCount, long nonInheritingCount, int immediateNonInheritingCount) = await Task.Run(() =>
            (folder.CountSubfolders(false), folder.CountSubfolders(true), folder.NonInheritingSubFolderCount));

        if (ReferenceEquals(selectedFolder, folder))
        {
            SelectedFolderFullSubfolderCount = fullSubfolderCount;
            SelectedFolderNonInheritingCount = nonInheritingCount;
            SelectedFolderImmediateNonInheritingCount = immediateNonInheritingCount;
            RaiseSelectedFolderCountsChanged();
        }
    }

    /// <summary>
    /// Raises the notifications for the three selected-folder counts, which have no notifying
    /// setters.
    /// </summary>
    private void RaiseSelectedFolderCountsChanged()
    {
        OnPropertyChanged(ResourceStrings.Get(1540917025));
        OnPropertyChanged(ResourceStrings.Get(1540917192));
        OnPropertyChanged(ResourceStrings.Get(1540917231));
    }

    /// <summary>
    /// Exit is handled by whoever receives this close request.
    /// </summary>
    private void RequestExit()
    {
        WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540890181)));
    }

    /// <summary>
    /// With no active folder, the error is sent over the messenger instead of thrown. For example,
    /// three folders with none active pick the second message, and an empty folder list picks the
    /// first.
    /// </summary>
    private void RunScan()
    {
        if (Project.Instance.ActiveFolderCount == 0)
        {
            string message = Project.Instance.Folders.Count == 0 ? ResourceStrings.Get(1540916326) : ResourceStrings.Get(1540917151);
            WeakReferenceMessenger.Default.Send(new Exception(message));
            return;
        }

        StartScan(true);
    }

    /// <summary>
    /// Closes four views, clears the post-scan filter and applies the project filter, or null when
    /// it is disabled. This must run on a thread with a synchronisation context, because
    /// TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException without
    /// one.
    /// </summary>
    public void StartScan(bool userInitiated)
    {
        WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540889766)));
        WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540889585)));
        WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540890061)));
        WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540890214)));
        AppBackend.GetInstance().ClearPostScanFilter();
        AppBackend.GetInstance().SetProjectFilter(Project.Instance.ProjectFilterEnabled ? Project.Instance.ScanFilterRuleGroup : null);
        bool isUnattended = CommandLineOptions.GetInstance().IsUnattended();
        // The continuation has no options, so it runs after success, fault or cancellation alike.
        // It is posted to the UI context this method is running on, so OnScanCompleted cannot stop
        // the timer before the Start below.
        ScanEngine.GetInstance().RunAsync(Project.Instance, AppBackend.GetInstance(), userInitiated)
            .ContinueWith(task => OnScanCompleted(isUnattended), TaskScheduler.FromCurrentSynchronizationContext());
        if (!isUnattended)
        {
            RefreshStatus(true, false, true);
            statusTimer.Start();
        }
    }

    /// <summary>
    /// Always stops the timer. An attended run gets a full data refresh, and post-scan command-line
    /// work runs only for a scan that was not cancelled.
    /// </summary>
    private void OnScanCompleted(bool isUnattended)
    {
        try
        {
            statusTimer.Stop();
            if (!isUnattended)
            {
                RefreshStatus(false, true, true);
                WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540923861)));
            }

            if (!ScanEngine.GetInstance().WasCancelled())
            {
                GetCommandLineProcessor().Process(true);
            }

            // The error prompt needs an interactive session, an attended run, a scan that was not
            // cancelled and at least one logged error.
            if (Environment.UserInteractive && !isUnattended && !ScanEngine.GetInstance().WasCancelled() && Logger.Instance.HasErrors())
            {
                OfferErrorsWindow();
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            Logger.Instance.AddError(ex, string.Empty);
        }
    }

    /// <summary>
    /// Skips the prompt when the errors window is open, the user turned prompts off, shutdown has
    /// begun, or the main window is absent or not loaded.
    /// </summary>
    private void OfferErrorsWindow()
    {
        if (isErrorsWindowOpen || !UISettingsManager.GetShowErrorsAfterScan() || IsShuttingDown)
        {
            return;
        }

        Window? mainWindow = Application.Current.MainWindow;
        if (mainWindow == null || !mainWindow.IsLoaded)
        {
            return;
        }

        using TaskDialog dialog = new TaskDialog();
        dialog.Width = 250;
        dialog.CenterParent = true;
        dialog.WindowTitle = ResourceStrings.Get(1540916258);
        dialog.Content = ResourceStrings.Get(1540916283);
        dialog.MainIcon = TaskDialogIcon.Warning;
        // The verification checkbox is saved whichever button is pressed, so ticking it and
        // choosing Yes still opens the errors window once.
        dialog.VerificationText = ResourceStrings.Get(1540906431);
        TaskDialogButton yesButton = new TaskDialogButton(ButtonType.Yes);
        dialog.Buttons.Add(yesButton);
        dialog.Buttons.Add(new TaskDialogButton(ButtonType.No));
        if (dialog.ShowDialog(Application.Current.MainWindow) == yesButton)
        {
            ShowErrorsWindow();
        }

        if (dialog.IsVerificationChecked)
        {
            UISettingsManager.SetShowErrorsAfterScan(false);
        }
    }

    /// <summary>
    /// Only asks the engine to cancel. OnScanCompleted still runs through the scan continuation and
    /// sees WasCancelled.
    /// </summary>
    public static void CancelScan()
    {
        ScanEngine.GetInstance().Cancel();
    }

    /// <summary>
    /// Exceptions from loading pass on to the caller; OpenProject catches them.
    /// </summary>
    public void LoadProject(string path)
    {
        Project.Instance.LoadProject(path);
        Rebind();
    }

    /// <summary>
    /// A null or empty path opens a file dialog, and cancelling it leaves the path empty so the
    /// method returns. A whitespace-only path also returns before any load.
    /// </summary>
    public void OpenProject(string? path)
    {
        if (string.IsNullOrEmpty(path))
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                DefaultExt = ResourceStrings.Get(1540891976),
                Filter = GlobalStrings.ProjectFileFilter,
            };
            if (dialog.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(dialog.FileName))
            {
                path = dialog.FileName;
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
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            ProjectPathHistory.GetInstance().Remove(path);
            FileDialogService?.ShowError(ResourceStrings.Get(1540916400) + GlobalStrings.ApplicationName + ResourceStrings.Get(1540916491) + ex.Message, null);
        }
    }

    /// <summary>
    /// The existing path is reused unless there is none or Save As was asked for. The dialog then
    /// suggests a resource default name, or the file name of the last project path. For example, an
    /// unsaved project with last path C:\x\old.prj suggests "old.prj".
    /// </summary>
    public void SaveProject(bool saveAs)
    {
        try
        {
            string path = Project.Instance.ProjectPath;
            if (string.IsNullOrEmpty(Project.Instance.ProjectPath) | saveAs)
            {
                path = string.Empty;
                string lastProjectPath = UISettingsManager.GetLastProjectPath();
                string fileName = string.IsNullOrEmpty(lastProjectPath) | saveAs ? ResourceStrings.Get(1540916529) : Path.GetFileName(lastProjectPath);
                SaveFileDialog dialog = new SaveFileDialog
                {
                    FileName = fileName,
                    DefaultExt = ResourceStrings.Get(1540891976),
                    Filter = GlobalStrings.ProjectFileFilter,
                };
                if (dialog.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(dialog.FileName))
                {
                    path = dialog.FileName;
                }
            }

            // A cancelled dialog leaves the path empty, so nothing is saved and no notifications
            // are raised.
            if (!string.IsNullOrEmpty(path))
            {
                Project.Instance.SaveProject(path);
                OnPropertyChanged(ResourceStrings.Get(1540915911));
                OnPropertyChanged(ResourceStrings.Get(1540916675));
                OnPropertyChanged(ResourceStrings.Get(1540916710));
                OnPropertyChanged(ResourceStrings.Get(1540916731));
                WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540923878)));
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            FileDialogService?.ShowError(ResourceStrings.Get(1540916631) + ex.Message, null);
        }
    }

    /// <summary>
    /// Flips the stored visibility and refreshes both the visibility and bool properties that read
    /// it.
    /// </summary>
    public void ToggleFilePermissionsReportFilterSummary()
    {
        UISettingsManager.SetFilePermissionsReportFilterSummaryVisible(!IsFilePermissionsReportFilterSummaryVisible);
        OnPropertyChanged(ResourceStrings.Get(1540916667));
        OnPropertyChanged(ResourceStrings.Get(1540917870));
    }

    /// <summary>
    /// Always hides the share summary, whatever its current state.
    /// </summary>
    public void HideSharePermissionsReportFilterSummary()
    {
        UISettingsManager.SetSharePermissionsReportFilterSummaryVisible(false);
        OnPropertyChanged(ResourceStrings.Get(1540917792));
        OnPropertyChanged(ResourceStrings.Get(1540917961));
    }

    /// <summary>
    /// Shows a fallback message when the browser cannot be launched.
    /// </summary>
    public static void VisitWebsite()
    {
        if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsite))
        {
            MessageDisplay.ShowBrowserLaunchFailed();
        }
    }

    /// <summary>
    /// A null parameter is ignored.
    /// </summary>
    public void SelectViewItem(string? view)
    {
        if (view != null)
        {
            ViewSelector.GetInstance().SelectView(view);
        }
    }

    /// <summary>
    /// Re-raises the five view-selected flags.
    /// </summary>
    private void RaiseViewSelectionChanged()
    {
        OnPropertyChanged(ResourceStrings.Get(1540918005));
        OnPropertyChanged(ResourceStrings.Get(1540917904));
        OnPropertyChanged(ResourceStrings.Get(1540917929));
        OnPropertyChanged(ResourceStrings.Get(1540918087));
        OnPropertyChanged(ResourceStrings.Get(1540918117));
    }

    public static void ShowMainHelpSearch()
    {
        HelpLauncher.ShowSearch();
    }

    public static void ShowHelpContents()
    {
        HelpLauncher.ShowContents();
    }

    public static void ShowGettingStarted()
    {
        HelpLauncher.ShowTopic(ResourceStrings.Get(1540902094));
    }

    /// <summary>
    /// The theme is refreshed only when the options dialog returns true.
    /// </summary>
    public static void ShowGlobalOptions()
    {
        if (new GlobalOptionsWindow { Owner = Application.Current.MainWindow }.ShowDialog().GetValueOrDefault())
        {
            ThemeManager.RefreshTheme();
        }
    }

    /// <summary>
    /// The flag is cleared in finally, so a dialog that throws does not block later error prompts.
    /// </summary>
    public void ShowErrorsWindow()
    {
        try
        {
            isErrorsWindowOpen = true;
            new ErrorsWindow { Owner = Application.Current.MainWindow }.ShowDialog();
        }
        finally
        {
            isErrorsWindowOpen = false;
        }
    }

    /// <summary>
    /// Asks before discarding changes only in an interactive, attended session without a project
    /// argument and with a dirty project.
    /// </summary>
    public void NewProject()
    {
        if (Environment.UserInteractive && !CommandLineOptions.GetInstance().HasProjectArgument() && !CommandLineOptions.GetInstance().IsUnattended() && Project.Instance.IsDirty)
        {
            if (FileDialogService?.ShowConfirmation(ResourceStrings.Get(1540918143), null) == false)
            {
                return;
            }
        }

        ShowProjectWindow(true, null);
    }

    public void ShowProjectWindow(string? page)
    {
        ShowProjectWindow(false, page);
    }

    /// <summary>
    /// After the modal window closes, whatever the result, related properties are re-raised and the
    /// view is refreshed. The theme is refreshed only on a true result, and the nullable dialog
    /// result is returned.
    /// </summary>
    public bool? ShowProjectWindow(bool isNewProject, string? page)
    {
        bool? result = new ProjectWindow(isNewProject, page, null) { Owner = Application.Current.MainWindow }.ShowDialog();
        OnPropertyChanged(ResourceStrings.Get(1540918234));
        OnPropertyChanged(ResourceStrings.Get(1540915911));
        OnPropertyChanged(ResourceStrings.Get(1540900594));
        OnPropertyChanged(ResourceStrings.Get(1540918257));
        OnPropertyChanged(ResourceStrings.Get(1540916710));
        OnPropertyChanged(ResourceStrings.Get(1540916731));
        RaiseViewChanged(true);
        if (result.GetValueOrDefault())
        {
            ThemeManager.RefreshTheme();
        }

        return result;
    }

    /// <summary>
    /// Ignores null and running scans. It builds a filter from the statistic and makes it the
    /// active filter before opening the editor, which reloads it. The licence is checked here and
    /// again inside ShowPostScanFilterEditor.
    /// </summary>
    private void ApplyPrincipalStatFilter(GroupStatistic? statistic)
    {
        if (statistic == null || IsRunning)
        {
            return;
        }

        if (!CheckFeatureLicense(ResourceStrings.Get(1540888459)))
        {
            return;
        }

        try
        {
            FilterRuleGroup filter = PrincipalFilterFactory.CreateFromStatistic(statistic);
            ScanFilterManager.GetInstance().SetActiveScanFilters(filter);
            ShowPostScanFilterEditor();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            FileDialogService?.ShowError(ResourceStrings.Get(1540918171) + ex.Message, null);
        }
    }

    /// <summary>
    /// Works like ApplyPrincipalStatFilter, but builds the filter from the preset's definition.
    /// </summary>
    private void ApplyNavigationPresetFilter(NavigationPreset? preset)
    {
        if (preset == null || IsRunning)
        {
            return;
        }

        if (!CheckFeatureLicense(ResourceStrings.Get(1540888459)))
        {
            return;
        }

        try
        {
            FilterRuleGroup filter = NavigationFilterFactory.Create(preset.GetFilterDefinition());
            ScanFilterManager.GetInstance().SetActiveScanFilters(filter);
            ShowPostScanFilterEditor();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            FileDialogService?.ShowError(ResourceStrings.Get(1540917322) + ex.Message, null);
        }
    }

    /// <summary>
    /// Clipboard.SetText can throw, for example when another process holds the clipboard. Such
    /// failures are shown instead of thrown.
    /// </summary>
    private static void CopyPrincipalDetails(PrincipalDetailsItem? item)
    {
        if (item == null)
        {
            return;
        }

        try
        {
            Clipboard.SetText(item.FormattedDetailsText);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            FileDialogService?.ShowError(ResourceStrings.Get(1540917249) + ex.Message, null);
        }
    }

    /// <summary>
    /// The export dialog needs no licence check, unlike compare and scheduler below.
    /// </summary>
    private static void ShowExportWindow()
    {
        new ExportWindow { Owner = Application.Current.MainWindow }.ShowDialog();
    }

    private static void ShowCompareWindow()
    {
        if (!CheckFeatureLicense(ResourceStrings.Get(1540917293)))
        {
            return;
        }

        new CompareWindow { Owner = Application.Current.MainWindow }.ShowDialog();
    }

    private static void ShowCommandLineHelp()
    {
        HelpLauncher.ShowTopic(ResourceStrings.Get(1540902443));
    }

    private static void ShowFilterHelp()
    {
        HelpLauncher.ShowTopic(ResourceStrings.Get(1540903764));
    }

    private static void ShowAboutWindow()
    {
        new AboutWindow { Owner = Application.Current.MainWindow }.ShowDialog();
    }

    /// <summary>
    /// Returns quietly if the licence check fails, because CheckFeatureLicense has already shown
    /// the error.
    /// </summary>
    private static void ShowSchedulerWindow()
    {
        if (!CheckFeatureLicense(ResourceStrings.Get(1540917458)))
        {
            return;
        }

        new SchedulerWindow { Owner = Application.Current.MainWindow }.ShowDialog();
    }

    /// <summary>
    /// Notifies afterwards because the trial offer may change the licence state shown in the title
    /// and elsewhere.
    /// </summary>
    private void ShowTrialLicenseOffer()
    {
        DialogService.ShowTrialOffer(Application.Current.MainWindow);
        OnPropertyChanged(ResourceStrings.Get(1540915911));
        OnPropertyChanged(ResourceStrings.Get(1540917480));
    }

    public void ShowLicenseWindow()
    {
        ShowLicenseWindow(Application.Current.MainWindow, false);
    }

    /// <summary>
    /// Hides the update panel before the licence window opens. Notifications are raised only when
    /// the dialog returns true.
    /// </summary>
    public void ShowLicenseWindow(Window owner, bool startupMode)
    {
        if (IsNewVersionAvailable)
        {
            IsNewVersionAvailable = false;
        }

        if (new LicenseWindow(startupMode) { Owner = owner }.ShowDialog().GetValueOrDefault())
        {
            OnPropertyChanged(ResourceStrings.Get(1540915911));
            OnPropertyChanged(ResourceStrings.Get(1540917480));
        }
    }

    /// <summary>
    /// RefreshStatus calls this with false, so passing true here does not recurse. The eight
    /// notifications are raised after any count update, so bindings read fresh values.
    /// </summary>
    public void RaiseViewChanged(bool refreshStatus)
    {
        if (refreshStatus)
        {
            RefreshStatus(false, false, true);
        }

        OnPropertyChanged(ResourceStrings.Get(1540917379));
        OnPropertyChanged(ResourceStrings.Get(1540917401));
        OnPropertyChanged(ResourceStrings.Get(1540917421));
        OnPropertyChanged(ResourceStrings.Get(1540917570));
        OnPropertyChanged(ResourceStrings.Get(1540917587));
        OnPropertyChanged(ResourceStrings.Get(1540917608));
        OnPropertyChanged(ResourceStrings.Get(1540917510));
        OnPropertyChanged(ResourceStrings.Get(1540917538));
    }

    /// <summary>
    /// Hidden permissions are all minus shown; for example, 500 total and 420 shown give 80. Owner
    /// files add up every file-type count of every owner, so {docx:3, pdf:2} and {txt:5} give 10.
    /// </summary>
    private SummaryCounts GetSummaryCounts()
    {
        AppBackend backend = AppBackend.GetInstance();
        var totals = backend.GetPermissionTotals(ShowPermissionsTableGroupMembers);
        long fullSubfolderCount = 0;
        long nonInheritingCount = 0;
        int immediateNonInheritingCount = 0;
        // With no selected folder the three folder counts stay zero. Here they are computed
        // synchronously on the caller's thread, unlike the Task.Run path.
        if (selectedFolder != null)
        {
            var subfolderCounts = selectedFolder.GetSubfolderCounts();
            fullSubfolderCount = subfolderCounts.GetFullSubfolderCount();
            nonInheritingCount = subfolderCounts.GetNonInheritingCount();
            immediateNonInheritingCount = selectedFolder.NonInheritingSubFolderCount;
        }

        return new SummaryCounts
        {
            FolderNodeCount = totals.GetFolderCount(),
            FileNodeCount = backend.GetFileNodeCount(),
            VisiblePermissionsCount = totals.VisiblePermissionsCount,
            HiddenPermissionsCount = totals.GetAllPermissionsCount() - totals.GetShownPermissionsCount(),
            PrincipalCount = backend.GetPrincipalStore().GetPrincipals(false).Count,
            OwnerCount = backend.GetOwners().Count,
            OwnerFileCount = backend.GetOwners().Sum(owner => owner.FileTypeList.Values.Sum(fileType => fileType.Count)),
            SharePermissionsCount = backend.ShareSecurityEntries.Count,
            SelectedFolderFullSubfolderCount = fullSubfolderCount,
            SelectedFolderNonInheritingCount = nonInheritingCount,
            SelectedFolderImmediateNonInheritingCount = immediateNonInheritingCount,
        };
    }

    /// <summary>
    /// scanStarted or dataChanged raises the broad set of notifications. Five notifications are
    /// raised on every call. updateCounts replaces all counts from a fresh snapshot, and
    /// dataChanged also broadcasts to the views. The timer passes (false, false, true),
    /// OnScanCompleted passes (false, true, true) and StartScan passes (true, false, true).
    /// </summary>
    private void RefreshStatus(bool scanStarted, bool dataChanged, bool updateCounts)
    {
        if (scanStarted | dataChanged)
        {
            OnPropertyChanged(ResourceStrings.Get(1540917567));
            OnPropertyChanged(ResourceStrings.Get(1540918234));
            OnPropertyChanged(ResourceStrings.Get(1540917480));
            OnPropertyChanged(ResourceStrings.Get(1540917721));
            OnPropertyChanged(ResourceStrings.Get(1540917737));
            OnPropertyChanged(ResourceStrings.Get(1540917756));
            OnPropertyChanged(ResourceStrings.Get(1540916918));
            OnPropertyChanged(ResourceStrings.Get(1540917069));
            OnPropertyChanged(ResourceStrings.Get(1540917099));
            OnPropertyChanged(ResourceStrings.Get(1540917000));
            OnPropertyChanged(ResourceStrings.Get(1540916731));
            OnPropertyChanged(ResourceStrings.Get(1540917656));
        }

        OnPropertyChanged(ResourceStrings.Get(1540917670));
        OnPropertyChanged(ResourceStrings.Get(1540917690));
        OnPropertyChanged(ResourceStrings.Get(1540918862));
        OnPropertyChanged(ResourceStrings.Get(1540918879));
        OnPropertyChanged(ResourceStrings.Get(1540918895));
        if (updateCounts)
        {
            SummaryCounts counts = GetSummaryCounts();
            FolderNodeCount = counts.FolderNodeCount;
            FileNodeCount = counts.FileNodeCount;
            VisiblePermissionsCount = counts.VisiblePermissionsCount;
            HiddenPermissionsCount = counts.HiddenPermissionsCount;
            PrincipalCount = counts.PrincipalCount;
            OwnerCount = counts.OwnerCount;
            OwnerFileCount = counts.OwnerFileCount;
            SharePermissionsCount = counts.SharePermissionsCount;
            SelectedFolderFullSubfolderCount = counts.SelectedFolderFullSubfolderCount;
            SelectedFolderNonInheritingCount = counts.SelectedFolderNonInheritingCount;
            SelectedFolderImmediateNonInheritingCount = counts.SelectedFolderImmediateNonInheritingCount;
            RaiseSelectedFolderCountsChanged();
        }

        // Runs after the counts are assigned, so the view notifications read the new values.
        RaiseViewChanged(false);
        if (TreeMapVisible | dataChanged | scanStarted)
        {
            OnPropertyChanged(ResourceStrings.Get(1540915482));
        }

        if (dataChanged)
        {
            WeakReferenceMessenger.Default.Send(new ShowGroupMembersChangedMessage(ShowPermissionsTableGroupMembers));
            WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540889563)));
            WeakReferenceMessenger.Default.Send(new CloseRequestMessage(this, ResourceStrings.Get(1540889906)));
        }
    }

    /// <summary>
    /// Skipped when update checks are disabled, in non-interactive sessions, or with a debugger
    /// attached. The async void call runs without being awaited.
    /// </summary>
    private void StartUpdateCheck()
    {
        if (!GlobalSettings.Instance.EnableAutoUpdateChecks || !Environment.UserInteractive || Debugger.IsAttached)
        {
            return;
        }

        CheckForUpdatesAsync();
    }

    /// <summary>
    /// A free upgrade opens the download page. Otherwise the upgrade page opens with the licence
    /// key added as the k query parameter.
    /// </summary>
    private void OpenNewVersionInfo()
    {
        if (IsNewVersionUpgradeFree)
        {
            if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteDownload))
            {
                MessageDisplay.ShowBrowserLaunchFailed();
            }
        }
        else
        {
            string licenseKey = GlobalSettings.Instance.License.LicenseKey;
            if (!PathHelper.OpenWebLink(String.Concat(GlobalStrings.ProductWebsiteUpgradeLicense, "?k=", licenseKey)))
            {
                MessageDisplay.ShowBrowserLaunchFailed();
            }
        }
    }

    /// <summary>
    /// Sends the proxy settings, with the stored password decrypted, to the version lookup. After
    /// the await, shutdown is checked again before any UI state is touched.
    /// </summary>
    private async void CheckForUpdatesAsync()
    {
        try
        {
            Version? currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            Version latestVersion = await VersionHelper.GetLatestVersion(
                CancellationToken.None,
                GlobalSettings.Instance.EnableWebProxy,
                GlobalSettings.Instance.ProxyAddress,
                GlobalSettings.Instance.ProxyServerPort,
                GlobalSettings.Instance.ProxyUsername,
                CryptoHelper.DecryptString(GlobalSettings.Instance.ProxyPasswordEncrypted));
            if (currentVersion < latestVersion && !IsShuttingDown)
            {
                try
                {
                    LicenseInfo licenseInfo = new LicenseInfo(GlobalSettings.Instance.License, false, false);
                    // For example, with latest 5.2 a licence for major 5 counts as free and a
                    // licence for 4 does not, unless the licence itself is free. If the licence
                    // cannot be read, the upgrade is treated as free.
                    IsNewVersionUpgradeFree = licenseInfo.IsFreeLicense || latestVersion.Major == licenseInfo.MajorVersionLicensed;
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    IsNewVersionUpgradeFree = true;
                }

                // Set after the free flag so the panel's captions are already right when it
                // appears.
                IsNewVersionAvailable = true;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Only Add and Reset raise the notification; Remove, Replace and Move do not.
    /// </summary>
    private void OnRootFolderNodesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Reset)
        {
            OnPropertyChanged(ResourceStrings.Get(1540917567));
        }
    }

    /// <summary>
    /// Keeps the status and counts moving during an attended scan.
    /// </summary>
    private void OnStatusTimerTick(object? sender, EventArgs e)
    {
        RefreshStatus(false, false, true);
    }

    private void OnSelectedViewChanged(object recipient, SelectedViewChangedMessage message)
    {
        RaiseViewSelectionChanged();
    }

    /// <summary>
    /// Matches the request text against resource-keyed names, and unmatched requests are ignored.
    /// This view model is itself registered, so close requests it sends also arrive here.
    /// </summary>
    private void OnRequestMessage(object recipient, CloseRequestMessage message)
    {
        string request = message.Request;
        if (request == ResourceStrings.Get(1540898722))
        {
            ShowPostScanFilterEditor();
        }
        else if (request == ResourceStrings.Get(1540924438))
        {
            ClearAppliedFilters();
        }
        else if (request == ResourceStrings.Get(1540924566))
        {
            SelectFolderView();
        }
        else if (request == ResourceStrings.Get(1540882441))
        {
            OnPropertyChanged(ResourceStrings.Get(1540915911));
            OnPropertyChanged(ResourceStrings.Get(1540917480));
        }
        else if (request == ResourceStrings.Get(1540884282))
        {
            ShowLicenseWindow();
        }
    }

    /// <summary>
    /// An immutable snapshot that GetSummaryCounts builds and RefreshStatus copies into the
    /// matching public count properties, with the same numeric types.
    /// </summary>
    private readonly record struct SummaryCounts
    {
        public long FolderNodeCount { get; init; }

        public int FileNodeCount { get; init; }

        public long VisiblePermissionsCount { get; init; }

        public long HiddenPermissionsCount { get; init; }

        public int PrincipalCount { get; init; }

        public int OwnerCount { get; init; }

        public long OwnerFileCount { get; init; }

        public int SharePermissionsCount { get; init; }

        public long SelectedFolderFullSubfolderCount { get; init; }

        public long SelectedFolderNonInheritingCount { get; init; }

        public int SelectedFolderImmediateNonInheritingCount { get; init; }
    }
}
