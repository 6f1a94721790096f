/*
 * Drives the main window: it exposes the commands and bindable state the UI reads, and keeps that
 * state current by raising property-change notifications and sending messenger messages. Most
 * values are read live from shared singletons such as PermissionsStore, ProjectScanner, Project,
 * Navigator and AppSettings. The constructor wires the commands, theme choices, a refresh timer,
 * message handlers, an update check and a deferred first project load. StartScan starts the
 * scanner and a three-second timer that refreshes status while it runs. A continuation on the UI
 * context then stops the timer, performs a full refresh and runs the command runner's post-scan
 * step. Status-bar counts come from CalculateStatistics, computed either inline or on a worker
 * task limited to one at a time, and are applied back on the dispatcher.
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
using Humanizer;
using Microsoft.Extensions.DependencyInjection;
using Ookii.Dialogs.Wpf;
using Telerik.Windows.Data;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using PermissionsReporter.ViewModel;

using GlobalStrings = PermissionsReporter.CoreStd.Utility.GlobalStrings;

namespace Views;

public sealed partial class MainViewModel : ViewModelBase
{
    /// <summary>
    /// Ticks on the UI thread at ContextIdle priority every 3000 ms. StartScan starts it only when
    /// the command-line parse has not failed, and the scan continuation stops it. Each tick asks
    /// RefreshProperties for a status refresh and a background recount.
    /// </summary>
    private readonly DispatcherTimer TreeMapTimer = new(DispatcherPriority.ContextIdle)
    {
        Interval = new TimeSpan(0, 0, 0, 0, 3000)
    };

    /// <summary>
    /// Created on first use by EditPostScanFilters through ??=, so later calls reuse the same
    /// editor window instead of opening another. It is closed when IsShuttingDown becomes true, and
    /// its Owner follows KeepFilterWindowOnTop.
    /// </summary>
    private FilterEditorWindow? _filterRulesWindow;

    /// <summary>
    /// True only while ShowErrorDialog's modal grid is open. The finally block there resets it, and
    /// ShowErrorNotification checks it so a second prompt is not stacked over the open dialog.
    /// </summary>
    private bool _isErrorDialogOpen;

    /// <summary>
    /// Last folder received through FolderSelectedMessage, or null. UpdateSelectedFolderCountsAsync
    /// compares against it to drop results for a folder that is no longer selected, and
    /// RefreshProperties snapshots it before counting.
    /// </summary>
    private FolderNode? _selectedFolder;

    /// <summary>
    /// Built lazily by GetCommandRunner and kept for the model's lifetime.
    /// </summary>
    private CommandRunner? _commandRunner;

    /// <summary>
    /// Zero or one, changed only through Interlocked. It is 1 from the moment a background
    /// statistics computation is claimed until its result has been applied on the dispatcher.
    /// Requests that arrive while it is 1 are dropped, not queued.
    /// </summary>
    private int _statsRefreshPending;

    #region tootbar - master list

    /// <summary>
    /// Every command here is declared required and assigned once in InitCommands. None of them gets
    /// a CanExecute predicate, so controls stay enabled and each handler checks whether it may run.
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

    /// <summary>
    /// Selects View from control panel.
    /// </summary>
    public required ICommand SelectViewItemCommand { get; set; }

    public required ICommand VisitWebsiteCommand { get; set; }

    public required ICommand AboutCommand { get; set; }

    public required ICommand DiagnosticsCommand { get; set; }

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

    #endregion

    #region toolbar instance

    public required ICommand ScanFilterCommand { get; set; }

    public required ICommand ApplyPrincipalStatFilterCommand { get; set; }

    public required ICommand CopyPrincipalDetailsCommand { get; set; }

    public required ICommand ApplyNavigationPresetFilterCommand { get; set; }

    public required ICommand ToggleDarkThemeCommand { get; set; }

    /// <summary>
    /// Several handlers pass a second lambda such as IsNotRunning to LanguageUtils.ExecIfTrue as
    /// the condition. The running state is therefore checked at the moment of execution, not when
    /// the binding is evaluated.
    /// </summary>
    private void InitCommands()
    {
        NewProjectCommand = new RelayCommand(NewProject);
        // The command parameter is a page name passed to the project editor dialog, so a button
        // can open the editor at a particular page.
        EditProjectCommand = new RelayCommand<string>((e) =>
        {
            LanguageUtils.ExecIfTrue(() => ShowProjectDialog(e), () => IsNotRunning);
        });
        LoadProjectCommand = new RelayCommand<string>((e) =>
        {
            LanguageUtils.ExecIfTrue(() => OpenProjectWithPrompt(e), () => IsNotRunning);
        });
        // The string parameter reaches SaveProject, which turns it into the save-as flag with
        // Convert.ToBoolean.
        SaveProjectCommand = new RelayCommand<string>(SaveProject);
        CancelCommand = new RelayCommand(CancelAnalysis);
        ExitCommand = new RelayCommand(Exit);
        RunCommand = new RelayCommand(Run);
        ErrorsCommand = new RelayCommand(ShowErrors);
        ExportCommand = new RelayCommand(() =>
        {
            LanguageUtils.ExecIfTrue(ShowExportDialog, () => IsNotRunning);
        });
        ImportCommand = new RelayCommand(Import);
        CompareCommand = new RelayCommand(Compare);
        GlobalOptionsCommand = new RelayCommand(Options);
        HelpContentsCommand = new RelayCommand(ShowHelpContents);
        HelpGettingStartedCommand = new RelayCommand(ShowGettingStarted);
        HelpSearchCommand = new RelayCommand(ShowHelpSearch);
        ToggleFilePermissionsReportFilterSummaryCommand = new RelayCommand(ToggleFilePermissionsReportFilterSummary);
        HideFilePermissionsReportFilterSummaryCommand = new RelayCommand(HideFilePermissionsReportFilterSummary);
        // Flips the persisted flag behind the share report summary. Both the bool and the
        // Visibility property read that flag, so both are notified.
        ToggleSharePermissionsReportFilterSummaryCommand = new RelayCommand(() =>
        {
            AppSettings.SetSecondDefaultTrueFlag(!IsSharePermissionsReportFilterSummary);
            OnPropertyChanged(nameof(IsSharePermissionsReportFilterSummary));
            OnPropertyChanged(nameof(ShareReportFilterSummaryVisibility));
        });
        HideSharePermissionsReportFilterSummaryCommand = new RelayCommand(HideSharePermissionsReportFilterSummary);

        // Main folder navigation
        SelectViewItemCommand = new RelayCommand<string>(SelectViewItem);
        VisitWebsiteCommand = new RelayCommand(OpenWebsite);
        AboutCommand = new RelayCommand(ShowAbout);
        DiagnosticsCommand = new RelayCommand(ShowDiagnostics);
        CommandLineHelpCommand = new RelayCommand(ShowCommandLineHelp);
        FilterHelpCommand = new RelayCommand(ShowFilterHelp);
        LicenseCommand = new RelayCommand(ShowLicense);
        SchedulerCommand = new RelayCommand(ShowScheduler);

        EditPostScanFiltersCommand = new RelayCommand(EditPostScanFilters);

        ClearAppliedFiltersCommand = new RelayCommand(ClearAppliedFilters);
        // Exits early in three cases: while a scan runs, when the current rule group has no scan
        // filter rule, and when the user declines the confirmation.
        ResetPostScanFilterCommand = new RelayCommand(() =>
        {
            if (IsRunning)
            {
                return;
            }

            if (!FilterRuleGroup.IsScanFilterRulePresent(FilterRuleManager.GetInstance().GetFilterRuleGroup()))
            {
                return;
            }

            // Comparing with == false means a null DialogService, which makes the whole expression
            // null, does not stop the reset; the rule group is cleared without asking.
            if (DialogService?.ConfirmAction(DialogStrings.ClearPostScanFilterConfirm, null) == false)
            {
                return;
            }

            // The order matters: the rule group is reset first, then the store's applied filters
            // are cleared, and then the views are refreshed. The open editor is refreshed last so
            // it shows the emptied group.
            FilterRuleManager.GetInstance().ResetRuleGroup();
            PermissionsStore.GetInstance().ClearFilters();
            RefreshAllViews();

            _filterRulesWindow?.RefreshFilterPanel();
        });
        CloseUpdatePanelCommand = new RelayCommand(() =>
        {
            // Only the flag changes; its setter also raises NewVersionVisibility, which collapses
            // the panel.
            IsNewVersionAvailable = false;
        });
        NewVersionInfoCommand = new RelayCommand(ShowLatestVersionInformation);

        // Toolbar commands
        ScanFilterCommand = new RelayCommand(EditScanFilter);
        // The trial offer may change the license, so the title and the trial-offer visibility are
        // re-evaluated afterwards.
        ShowTrialLicenseOfferCommand = new RelayCommand(() =>
        {
            LicenseHelper.ShowTrialOffer(Application.Current.MainWindow);
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(TrialOfferVisibility));
        });
        ApplyPrincipalStatFilterCommand = new RelayCommand<FilterRuleEntry>(ApplyPrincipalStatFilter);
        CopyPrincipalDetailsCommand = new RelayCommand<PrincipalDetailsViewModel>(CopyPrincipalDetails);
        ApplyNavigationPresetFilterCommand = new RelayCommand<FilterRulePresetItem>(ApplyNavigationPresetFilter);
        ToggleDarkThemeCommand = new RelayCommand(ToggleDarkTheme);
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Commands must exist before anything else runs, because bindings and timers may call them.
    /// InitCommands sets every required command, so the window's markup can create the model.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public MainViewModel()
    {
        InitCommands();
        // Theme choices are restored before the rest of the setup. Assigning SelectedFontSize also
        // writes the chosen size back through AppSettings.
        InitThemeSelections();
        InitTreeMapTimer();
        // Both registrations use WeakReferenceMessenger, so the messenger does not keep this model
        // alive.
        RegisterForNodeMessages();
        RegisterForMessages();
        // The update check is async void, so the constructor continues once the check reaches its
        // first await.
        CheckAutoUpdateInBackground();
        // Unless the command-line parse failed, the project load is deferred by a short timer so
        // that the window can appear first.
        ScheduleInitialProjectLoad();
        InitializeSubscriptions();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Raises no change notification. Setting it to true closes the filter editor and ignores any
    /// error from Close. ShowErrorNotification and BackgroundUpdateCheck read it to skip UI work
    /// during shutdown.
    /// </summary>
    public bool IsShuttingDown
    {
        get;
        set
        {
            field = value;

            if (value)
            {
                LanguageUtils.IgnoreErrors(() =>
                {
                    _filterRulesWindow?.Close();
                });
            }
        }
    }

    /// <summary>
    /// These pass straight through to the store on every read, so a binding sees current data only
    /// when a change notification for the property is raised.
    /// </summary>
    public IList<FolderNode> FolderNodes => PermissionsStore.GetInstance().RootFolderNodes;

    public IList<SecurityPrincipalDetails> Principals => PermissionsStore.GetInstance().GetPrincipalCache().GetPrincipals(false);

    public IList<ShareSecurityEntry> ShareSecurityEntries => PermissionsStore.GetInstance().ShareSecurityEntries;

    /// <summary>
    /// Each read fetches the shared default view of the owner data collection, clears its sort and
    /// re-adds an ascending sort on Name. Any other sort the UI applied to that view is therefore
    /// replaced whenever the property is read again.
    /// </summary>
    public ICollectionView OwnersCollectionView
    {
        get
        {
            var view = CollectionViewSource.GetDefaultView(PermissionsStore.GetInstance().GetOwnerData());
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(nameof(OwnerData.Name), ListSortDirection.Ascending));
            return view;
        }
    }

    public string AnalysisInProgress => StatusStrings.AnalysisInProgress;

    /// <summary>
    /// A plain auto-property with no notification. Import sets and clears it around its dialog and
    /// raises a resource-named property each time.
    /// </summary>
    public bool IsImporting
    {
        get;
        set;
    }

    public bool IsNotRunning => !IsRunning;

    /// <summary>
    /// Read live from the scanner, and no event is raised here when it changes. Dependent
    /// properties such as StatusBarText and ProgressBarVisibility update only when
    /// RefreshProperties or another notifier raises them.
    /// </summary>
    public bool IsRunning => ProjectScanner.GetInstance().IsRunning;

    public bool HasData => PermissionsStore.GetInstance().HasData;

    // Don't have in Dictionary<> because Dictionary<> does not provide a defined order, required by ItemsSource.
    public IReadOnlyList<FilterRulePresetItem> NavigationPresets { get; } = FilterRulePresetItem.GetAllPresets();

    /// <summary>
    /// SetProperty returns true only when the value actually changes, so CanNavigate is raised only
    /// then.
    /// </summary>
    public FilterRulePresetItem? SelectedNavigationPreset
    {
        get;
        set
        {
            if (SetProperty(ref field, value, nameof(SelectedNavigationPreset)))
            {
                OnPropertyChanged(nameof(CanNavigate));
            }
        }
    }

    public bool CanNavigate => HasData && SelectedNavigationPreset != null;

    /// <summary>
    /// Picks one of four texts. When idle it returns Ready. While running it returns the cancelling
    /// text if a cancel was requested. Otherwise an active folder count of, for example, 3 is
    /// formatted into AnalyzingPaths, and a count of 0 gives the finalizing text.
    /// </summary>
    public string StatusBarText
    {
        get
        {
            if (!IsNotRunning)
            {
                return ProjectScanner.GetInstance().IsCancelRequested() ? StatusStrings.CancellingPleaseWait :
                       ProjectScanner.GetInstance().GetActiveFolderCount() != 0 ? string.Format(StatusStrings.AnalyzingPaths, ProjectScanner.GetInstance().GetActiveFolderCount()) : StatusStrings.FinalizingAnalysis;
            }
            return StatusStrings.Ready;
        }
    }

    /// <summary>
    /// Folder and file counts are formatted with N0, which adds group separators for the current
    /// culture. For example, 12345 becomes "12,345" in an English culture, and the byte total is
    /// passed through WindowsApi.GetFileSizeString.
    /// </summary>
    public string ScannedString
    {
        get
        {
            var bytes = WindowsApi.GetFileSizeString(PermissionsStore.GetInstance().GetTotalBytes());
            var folderCount = PermissionsStore.GetInstance().GetFolderCount();
            var fileCount = PermissionsStore.GetInstance().GetFileCount();
            return string.Format(StatusStrings.ScannedSummary, folderCount.ToString("N0"), fileCount.ToString("N0"), bytes);
        }
    }

    /// <summary>
    /// Raises nothing when the value is unchanged. A change triggers a recount, because
    /// BuildSummary takes the group-member option, and broadcasts GroupMembershipOptions so that
    /// the permission views can follow.
    /// </summary>
    public bool ShowPermissionsTableGroupMembers
    {
        get;
        set
        {
            if (value == field)
            {
                return;
            }

            field = value;

            OnPropertyChanged(nameof(ShowPermissionsTableGroupMembers));
            RefreshProperties(false, false, true);
            _ = WeakReferenceMessenger.Default.Send(new GroupMembershipOptions(value));
        }
    }

    /// <summary>
    /// Starts from ThemeSettings.Instance.IsDark, and a change writes back to that setting before
    /// raising a resource-named property.
    /// </summary>
    public bool IsDarkTheme
    {
        get;
        set
        {
            if (value == field)
            {
                return;
            }

            field = value;
            ThemeSettings.Instance.IsDark = field;
            OnPropertyChanged(nameof(IsDarkTheme));
            OnPropertyChanged(ResourceStringLoader.GetString(401188564));
        }
    } = ThemeSettings.Instance.IsDark;

    /// <summary>
    /// Both read the logger's entry list live and raise no notification of their own.
    /// </summary>
    public int ErrorCount => Logger.Instance.LogEntries.Count;

    public bool HasErrors => Logger.Instance.LogEntries.Count > 0;

    public string ElapsedTime => DateTimeHelper.TimeSpanShortFormat(ProjectScanner.GetInstance().ElapsedTime);

    public Visibility ProgressBarVisibility => IsRunning ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// These two are mutually exclusive. Idle with no data shows the welcome view, running with no
    /// data shows the waiting view, and once data exists neither is shown.
    /// </summary>
    public bool IsWelcomeVisible => !HasData && !IsRunning;

    public bool IsWaitingForResults => IsRunning && !HasData;

    /// <summary>
    /// OpenProjectWithPrompt removes a path from this same SingletonValue instance when loading
    /// that path fails.
    /// </summary>
    public ObservableCollection<string> ObservableProjectPathHistory => SingletonValue.GetInstance().GetItems();

    public ObservableCollection<string> ObservableFilterPathHistory => ProductEdition.GetInstance().GetItems();

    /// <summary>
    /// The include filter is the one applied after a scan. The exclude filter is set by StartScan
    /// from the project's scan filter group when the project filter is enabled.
    /// </summary>
    public bool IsPostScanFilterEngaged => PermissionsStore.GetInstance().HasIncludeFilter();

    public bool IsProjectFilterEngaged => PermissionsStore.GetInstance().HasExcludeFilter();

    public bool IsAnyFilterEngaged => IsPostScanFilterEngaged || IsProjectFilterEngaged;

    public string ScanFilterStatus => PermissionsStore.GetInstance().GetFilterStatusText();

    #region Status Bar

    /// <summary>
    /// These counts have private setters and are filled by ApplyStatistics; the three
    /// selected-folder counts are also filled by OnFolderSelected. Their change notifications are
    /// raised by hand in RefreshDerivedProperties and NotifySelectedFolderCountsChanged.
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
    /// Read from GlobalSettings on every access, so a changed page size shows only after the
    /// property is raised again.
    /// </summary>
    public int GridPageSize => GlobalSettings.Instance.GridPageSize;

    public int GridPageNumericButtonCount => GlobalSettings.Instance.GridPageButtonNumericCount;

    public string FilePermissionsReportFilterSummary => Project.Instance.FilePermissionsReportFilterSummary;

    public string SharePermissionsReportFilterSummary => Project.Instance.SharePermissionsFilterSummary;

    /// <summary>
    /// Each compares the navigator's current page with one kind. OnNodeHolderReceived raises all
    /// five through NotifyViewSelectionChanged.
    /// </summary>
    public bool IsFolderViewSelected => Navigator.GetInstance().GetCurrentPage() == SecurableObjectKind.Folder;

    public bool IsFileViewSelected => Navigator.GetInstance().GetCurrentPage() == SecurableObjectKind.File;

    public bool IsPrincipalViewSelected => Navigator.GetInstance().GetCurrentPage() == SecurableObjectKind.Principal;

    public bool IsFileOwnerViewSelected => Navigator.GetInstance().GetCurrentPage() == SecurableObjectKind.Owner;

    public bool IsShareViewSelected => Navigator.GetInstance().GetCurrentPage() == SecurableObjectKind.Share;

    public bool IsProjectDirty => Project.Instance.IsDirty;

    /// <summary>
    /// True only when the project has unsaved changes and no scan is running.
    /// </summary>
    public bool IsProjectDirtyAndIdle => IsProjectDirty && IsNotRunning;

    #endregion

    #region folder properties

    /// <summary>
    /// Both turn a persisted AppSettings flag into Visible or Collapsed, and the toggle and hide
    /// methods raise them after changing the flag.
    /// </summary>
    public Visibility FilePermissionsReportFilterSummaryVisibility => AppSettings.GetDefaultTrueFlag() ? Visibility.Visible : Visibility.Collapsed;

    public Visibility ShareReportFilterSummaryVisibility => AppSettings.GetSecondDefaultTrueFlag() ? Visibility.Visible : Visibility.Collapsed;

    public Visibility TrialOfferVisibility => LicenseHelper.IsFreeLicense() ? Visibility.Visible : Visibility.Collapsed;

    #endregion

    public List<EnumMemberViewModel> FontSizes { get; } = ThemeSettings.Instance.FontSizes;

    public List<EnumMemberViewModel> AccentColors { get; } = ThemeSettings.Instance.AccentColorOptions;

    /// <summary>
    /// Null and the same instance are ignored. Otherwise the accent is applied to ThemeSettings
    /// through the underlying enum value, and a resource-named property is raised as well.
    /// </summary>
    public EnumMemberViewModel? SelectedAccentColor
    {
        get;
        set
        {
            if (!ReferenceEquals(field, value) && value != null)
            {
                field = value;
                ThemeSettings.Instance.SetAccentColor((ThemeSettings.AccentColors)value.Value);
                OnPropertyChanged(nameof(SelectedAccentColor));
                OnPropertyChanged(ResourceStringLoader.GetString(401188564));
            }
        }
    }

    /// <summary>
    /// Null and the same instance are ignored. The size is applied to ThemeSettings first.
    /// Persisting it through AppSettings is wrapped separately in LanguageUtils.IgnoreErrors, so
    /// the notification still follows.
    /// </summary>
    public EnumMemberViewModel? SelectedFontSize
    {
        get;
        set
        {
            if (!ReferenceEquals(field, value) && value != null)
            {
                field = value;
                ThemeSettings.Instance.SetFontSize((ThemeSettings.FontSize)value.Value);
                LanguageUtils.IgnoreErrors(() =>
                {
                    var fontSize = (ThemeSettings.FontSize)value.Value;
                    AppSettings.SetFontSize(fontSize);
                    return fontSize;
                }, default);
                OnPropertyChanged(nameof(SelectedFontSize));
            }
        }
    }

    /// <summary>
    /// Resolved from the host's service provider on every access and may be null, which is why
    /// callers use ?. on it.
    /// </summary>
    public static IDialogService? DialogService => AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>();

    /// <summary>
    /// Raises the resource-named property only when the tree map becomes visible during a scan, so
    /// it picks up data gathered while it was hidden.
    /// </summary>
    public bool TreeMapVisible
    {
        get;
        set
        {
            if (field != value)
            {
                field = value;
                OnPropertyChanged(nameof(TreeMapVisible));

                if (field && IsRunning)
                {
                    OnPropertyChanged(ResourceStringLoader.GetString(401188564));
                }
            }
        }
    }

    /// <summary>
    /// Reads and writes AppSettings directly and raises no notification.
    /// </summary>
    public bool ShowFolderIconKey
    {
        get => AppSettings.ShowFolderIconKey;
        set => AppSettings.ShowFolderIconKey = value;
    }

    /// <summary>
    /// Built from the application name and version, a separator loaded from resources, and the
    /// license type humanized in sentence case, followed by a trial or edition suffix. When a
    /// project path exists, its file name is appended between two resource strings; a path ending
    /// in "audit.psp" contributes "audit.psp".
    /// </summary>
    public string WindowTitle
    {
        get
        {
            LicenseHelper.GetCurrentLicense(out var licenseType, out var isTrial, out _);
            var title = GlobalStrings.ApplicationNameWithVersion + ResourceStringLoader.GetString(401139685) + licenseType.Humanize(LetterCasing.Sentence);
            title += isTrial ? MainStrings.TrialEditionSuffix : MainStrings.EditionSuffix;

            if (!string.IsNullOrEmpty(Project.Instance.ProjectPath))
            {
                title = title + ResourceStringLoader.GetString(401145855) + Path.GetFileName(Project.Instance.ProjectPath) + ResourceStringLoader.GetString(401145830);
            }

            return title;
        }
    }

    /// <summary>
    /// No equality check, so every assignment raises both properties even when the value is
    /// unchanged.
    /// </summary>
    public bool IsNewVersionAvailable
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(IsNewVersionAvailable));
            OnPropertyChanged(nameof(NewVersionVisibility));
        }
    }

    /// <summary>
    /// Also raises the two derived strings, because both switch on this flag.
    /// </summary>
    public bool IsNewVersionUpgradeFree
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(IsNewVersionUpgradeFree));
            OnPropertyChanged(nameof(UpgradeFreeString));
            OnPropertyChanged(nameof(UpgradeActionString));
        }
    }

    public string UpgradeFreeString =>
        !IsNewVersionUpgradeFree ?
        MainStrings.UpgradeCostPaid : MainStrings.UpgradeCostFree;

    public string UpgradeActionString =>
        !IsNewVersionUpgradeFree ?
        MainStrings.UpgradeActionPurchase : MainStrings.UpgradeActionDownload;

    public Visibility NewVersionVisibility => !IsNewVersionAvailable ? Visibility.Collapsed : Visibility.Visible;

    public bool IsFilePermissionsReportFilterSummaryVisible => AppSettings.GetDefaultTrueFlag();

    public bool IsSharePermissionsReportFilterSummary => AppSettings.GetSecondDefaultTrueFlag();

    /// <summary>
    /// The change is persisted, applied to an open editor, and notified only when it differs from
    /// the stored value.
    /// </summary>
    public bool KeepFilterWindowOnTop
    {
        get => AppSettings.KeepFilterWindowOnTop;
        set
        {
            if (AppSettings.KeepFilterWindowOnTop != value)
            {
                AppSettings.KeepFilterWindowOnTop = value;
                OnKeepFilterWindowOnTopChanged(value);
                OnPropertyChanged(nameof(KeepFilterWindowOnTop));
            }
        }
    }

    /// <summary>
    /// A WPF owned window stays above its owner, so the main window is made the owner to keep the
    /// editor on top and the owner is cleared to release it. An editor that has not been created
    /// yet gets its owner when EditPostScanFilters creates it.
    /// </summary>
    private void OnKeepFilterWindowOnTopChanged(bool isKeeping)
    {
        if (_filterRulesWindow is not null)
        {
            _filterRulesWindow.Owner = isKeeping ? Application.Current.MainWindow : null;
        }
    }

    /// <summary>
    /// Only persisted and notified when the value changes.
    /// </summary>
    public bool ClearPostScanFilterWhenEditorCloses
    {
        get => AppSettings.ClearPostScanFilterWhenEditorCloses;
        set
        {
            if (AppSettings.ClearPostScanFilterWhenEditorCloses != value)
            {
                AppSettings.ClearPostScanFilterWhenEditorCloses = value;
                OnPropertyChanged(nameof(ClearPostScanFilterWhenEditorCloses));
            }
        }
    }

    #endregion

    #region Implementation

    /// <summary>
    /// Built once with OpenProject and StartScan as actions, a callback that raises two
    /// resource-named properties, and a callback that refreshes WindowTitle. LoadInitialProject
    /// calls Execute(false), and the scan continuation calls Execute(true) unless a cancel was
    /// requested.
    /// </summary>
    private CommandRunner GetCommandRunner()
    {
        return _commandRunner ??= new CommandRunner(
            OpenProject,
            StartScan,
            () =>
            {
                OnPropertyChanged(ResourceStringLoader.GetString(401188050));
                OnPropertyChanged(ResourceStringLoader.GetString(401188041));
            },
            _ =>
            {
                OnPropertyChanged(nameof(WindowTitle));
            });
    }

    /// <summary>
    /// Refreshes properties periodically while a scan runs.
    /// </summary>
    private void InitTreeMapTimer()
    {
        // The tick handler runs on the dispatcher thread, so it raises notifications directly. The
        // recount itself is moved off that thread inside RefreshProperties.
        TreeMapTimer.Tick += (_, _) =>
        {
            RefreshProperties(false, false, true);
        };
    }

    private void ShowFolderView()
    {
        // A tagged message goes out first so that listeners switch to the folder view before the
        // root node is marked.
        _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401126002)));

        // Select root by default
        if (FolderNodes.Count > 0)
        {
            FolderNodes.First().NotifyStateChanged(true);
        }
    }

    /// <summary>
    /// Does nothing while scanning. Otherwise it switches to the folder page and reapplies the
    /// current rule group to the store under a wait cursor before refreshing every view.
    /// </summary>
    public void RescanFolderView()
    {
        if (IsRunning)
        {
            return;
        }

        Navigator.GetInstance().SetCurrentPage(SecurableObjectKind.Folder);
        using (new WaitCursorScope())
        {
            PermissionsStore.GetInstance().ApplyFilters(FilterRuleManager.GetInstance().GetFilterRuleGroup());
            RefreshAllViews();
        }
    }

    /// <summary>
    /// Skipped while scanning. Clearing and refreshing run under a wait cursor because both can
    /// take time on large stores.
    /// </summary>
    private void ClearAppliedFilters()
    {
        if (IsRunning)
        {
            return;
        }

        using (new WaitCursorScope())
        {
            PermissionsStore.GetInstance().ClearFilters();
            RefreshAllViews();
        }
    }

    /// <summary>
    /// Rebroadcasts the group-member option and two tagged messages, and raises the filter-state
    /// properties. It then selects the root through ShowFolderView and finally requests a recount
    /// through RefreshDerivedProperties(true).
    /// </summary>
    public void RefreshAllViews()
    {
        _ = WeakReferenceMessenger.Default.Send(new GroupMembershipOptions(ShowPermissionsTableGroupMembers));
        _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401126002)));
        _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401126887)));

        OnPropertyChanged(nameof(ScannedString));
        OnPropertyChanged(nameof(IsPostScanFilterEngaged));
        OnPropertyChanged(nameof(IsAnyFilterEngaged));
        OnPropertyChanged(nameof(ScanFilterStatus));

        ShowFolderView();
        RefreshDerivedProperties(true);
    }

    /// <summary>
    /// Loads the initial project once the window is up, or at once when not running interactively.
    /// </summary>
    private void ScheduleInitialProjectLoad()
    {
        // A throwaway DependencyObject is enough to ask whether a designer is hosting the model;
        // there, no project is loaded.
        if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
        {
            return;
        }

        // When the command-line parse reports failure, the load runs immediately inside the
        // constructor instead of waiting for the timer.
        if (CommandLineParser.GetCurrent().HasFailed())
        {
            LoadInitialProject();
            return;
        }

        // A one-shot delay of 250 ms at Background priority. The tick stops the timer before
        // loading, so LoadInitialProject runs exactly once.
        var refreshTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = new TimeSpan(0, 0, 0, 0, 250)
        };
        refreshTimer.Tick += (_, _) =>
        {
            refreshTimer.Stop();
            LoadInitialProject();
        };
        refreshTimer.Start();
    }

    private void InitThemeSelections()
    {
        // A saved size that matches no entry falls back to Normal. First throws if Normal is also
        // missing from FontSizes.
        var fontSize = AppSettings.GetFontSize();
        var selectedFontSize = FontSizes.FirstOrDefault(e => (ThemeSettings.FontSize)e.Value == fontSize);
        if (selectedFontSize == null)
        {
            selectedFontSize = FontSizes.First(e => (ThemeSettings.FontSize)e.Value == ThemeSettings.FontSize.Normal);
        }

        // Assigning through the setter applies the size and persists it, so a fallback choice is
        // saved back to settings.
        SelectedFontSize = selectedFontSize;

        // Same lookup as for the font size, with Blue as the fallback accent.
        var accentColor = AppSettings.GetAccentColor();
        var selectedAccentColor = AccentColors.FirstOrDefault(e => (ThemeSettings.AccentColors)e.Value == accentColor);
        if (selectedAccentColor == null)
        {
            selectedAccentColor = AccentColors.First(e => (ThemeSettings.AccentColors)e.Value == ThemeSettings.AccentColors.Blue);
        }

        SelectedAccentColor = selectedAccentColor;
    }

    /// <summary>
    /// Returns false and shows the license-limit window only for a LicenseException; any other
    /// exception propagates to the caller.
    /// </summary>
    private static bool ValidateAndRegisterLicense(string value)
    {
        try
        {
            LicenseHelper.EnsureFeatureLicensed(value, GlobalSettings.Instance.License);
        }
        catch (PermissionsReporter.Licensing.LicenseException ex)
        {
            LicenseHelper.ShowLicenseLimit(Application.Current.MainWindow, ex.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Passes the license check, creates the editor once, shows it if hidden, and restores it if
    /// minimized. It then refreshes its panel and brings it to the front. The owner is chosen only
    /// when the window is created; later changes go through OnKeepFilterWindowOnTopChanged.
    /// </summary>
    private void EditPostScanFilters()
    {
        if (!ValidateAndRegisterLicense(ResourceStringLoader.GetString(401131962)))
        {
            return;
        }

        _filterRulesWindow ??= new FilterEditorWindow(this)
        {
            Owner = KeepFilterWindowOnTop ?
                Application.Current.MainWindow :
                null,
        };

        if (!_filterRulesWindow.IsVisible)
        {
            _filterRulesWindow.Show();
        }

        if (_filterRulesWindow.WindowState == WindowState.Minimized)
        {
            _filterRulesWindow.WindowState = WindowState.Normal;
        }

        _filterRulesWindow.RefreshFilterPanel();
        _ = _filterRulesWindow.Activate();
    }

    private void LoadInitialProject()
    {
        // The command runner runs first, with false. The last project is reloaded only when there
        // are no positional arguments, the parse did not fail and AutoReloadLastProject is on.
        GetCommandRunner().Execute(false);

        if (!CommandLineParser.GetCurrent().HasPositionalArgs() && !CommandLineParser.GetCurrent().HasFailed() && GlobalSettings.Instance.AutoReloadLastProject)
        {
            Project.Instance.LoadLastProject();
            Rebind();
        }
    }

    /// <summary>
    /// The folder list is watched so a scan's first root folder updates the views bound to
    /// FolderNodes.
    /// </summary>
    private void InitializeSubscriptions()
    {
        // Only Add and Reset actions raise FolderNodes; see OnFolderNodeCollectionChanged.
        PermissionsStore.GetInstance().RootFolderNodes.CollectionChanged += OnFolderNodeCollectionChanged;
    }

    private void RegisterForNodeMessages()
    {
        // The message content is ignored; any NodeHolder only re-raises the five view-selection
        // flags.
        WeakReferenceMessenger.Default.Register<NodeHolder>(this, OnNodeHolderReceived);
    }

    /// <summary>
    /// Registers for tagged messages and folder selection messages from other layers.
    /// </summary>
    private void RegisterForMessages()
    {
        // Tagged values are routed by their tag text in OnTaggedValueReceived, and folder
        // selection is unwrapped and passed to OnFolderSelected.
        WeakReferenceMessenger.Default.Register<TaggedValue>(this, OnTaggedValueReceived);
        WeakReferenceMessenger.Default.Register<FolderSelectedMessage>(this, (_, message) =>
        {
            OnFolderSelected(message.GetFolder());
        });
    }

    /// <summary>
    /// Async void, so it returns to the messenger at its first await. The counts are zeroed and
    /// raised at once so that the previous folder's numbers disappear before the new ones are
    /// computed.
    /// </summary>
    private async void OnFolderSelected(FolderNode? folder)
    {
        try
        {
            _selectedFolder = folder;

            if (folder == null)
            {
                SelectedFolderFullSubfolderCount = 0;
                SelectedFolderNonInheritingCount = 0;
                SelectedFolderImmediateNonInheritingCount = 0;
                NotifySelectedFolderCountsChanged();
                return;
            }

            SelectedFolderFullSubfolderCount = 0;
            SelectedFolderNonInheritingCount = 0;
            SelectedFolderImmediateNonInheritingCount = 0;
            NotifySelectedFolderCountsChanged();

            // During a scan the counts stay at zero; they are not computed while the tree is still
            // changing.
            if (IsNotRunning)
            {
                await UpdateSelectedFolderCountsAsync();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Snapshots the selection, then computes the full subfolder count, the non-inheriting count
    /// and the immediate non-inheriting count on the thread pool.
    /// </summary>
    private async Task UpdateSelectedFolderCountsAsync()
    {
        var folder = _selectedFolder;
        if (folder == null)
        {
            return;
        }

        var (subfolderCount, nonInheritingCount, immediateNonInheritingCount) =
            await Task.Run(() => (folder.CountSubfolders(false), folder.CountSubfolders(true), folder.NonInheritingSubFolderCount));

        // The result is applied only if the same folder is still selected. If folder A is selected
        // and folder B is chosen before A's task ends, A's result is dropped.
        if (_selectedFolder == folder)
        {
            SelectedFolderFullSubfolderCount = subfolderCount;
            SelectedFolderNonInheritingCount = nonInheritingCount;
            SelectedFolderImmediateNonInheritingCount = immediateNonInheritingCount;
            NotifySelectedFolderCountsChanged();
        }
    }

    private void NotifySelectedFolderCountsChanged()
    {
        OnPropertyChanged(nameof(SelectedFolderFullSubfolderCount));
        OnPropertyChanged(nameof(SelectedFolderNonInheritingCount));
        OnPropertyChanged(nameof(SelectedFolderImmediateNonInheritingCount));
    }

    /// <summary>
    /// Only broadcasts a tagged message; whichever recipient handles that tag does the actual exit.
    /// </summary>
    private void Exit()
    {
        _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401126281)));
    }

    public void StartScan(bool interactive)
    {
        // The four tagged messages go out before any store state changes, so that listeners react
        // before the store is reset.
        _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401125544)));
        _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401126877)));
        _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401129457)));
        _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401125992)));

        // Applied filters are cleared, and the project's scan filter group becomes the store's
        // exclude filter only when the project filter is enabled; otherwise the exclude filter is
        // set to null.
        PermissionsStore.GetInstance().ClearFilters();
        PermissionsStore.GetInstance().SetExcludeFilter(Project.Instance.ProjectFilterEnabled ? Project.Instance.ScanFilterRuleGroup : null);

        // Captured before the scan so that the continuation and the code after StartScan use the
        // same value.
        var hasFailed = CommandLineParser.GetCurrent().HasFailed();

        // The continuation uses the synchronization context current at this call, so when
        // StartScan is called on the UI thread the continuation runs there too. It runs whether
        // the scan task completes, faults or is cancelled.
        ProjectScanner.GetInstance().StartScan(Project.Instance, PermissionsStore.GetInstance(), interactive).ContinueWith(_ =>
        {
            try
            {
                // The timer stops first, so no periodic refresh competes with the final full
                // refresh.
                TreeMapTimer.Stop();

                if (!hasFailed)
                {
                    RefreshProperties(false, true, true);
                    WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401198103)));
                }

                // Execute(true) runs only for a scan that was not cancelled.
                if (!ProjectScanner.GetInstance().IsCancelRequested())
                {
                    GetCommandRunner().Execute(true);
                }

                // The error prompt appears only in an interactive session, after a scan that
                // neither failed parsing nor was cancelled, and only when the logger holds errors.
                if (Environment.UserInteractive && !hasFailed && !ProjectScanner.GetInstance().IsCancelRequested() && Logger.Instance.HasErrors())
                {
                    ShowErrorNotification();
                }
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Any exception other than OutOfMemoryException in the continuation is logged, not
                // rethrown.
                Logger.Instance.AddError(ex, string.Empty);
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());

        // The scan-start refresh raises the broad set of properties and computes counts inline
        // before the periodic timer starts.
        if (!hasFailed)
        {
            RefreshProperties(true, false, true);
            TreeMapTimer.Start();
        }
    }

    /// <summary>
    /// Returns without prompting while the error dialog is open, when the user has opted out,
    /// during shutdown, or when the main window is missing or not loaded.
    /// </summary>
    private void ShowErrorNotification()
    {
        if (_isErrorDialogOpen)
        {
            return;
        }

        if (!AppSettings.GetThirdDefaultTrueFlag())
        {
            return;
        }

        if (IsShuttingDown)
        {
            return;
        }

        var mainWindow = Application.Current.MainWindow;
        if (mainWindow == null || !mainWindow.IsLoaded)
        {
            return;
        }

        using var dialog = new TaskDialog
        {
            Width = 250,
            CenterParent = true,
            WindowTitle = DialogStrings.ErrorNotificationTitle,
            Content = DialogStrings.ErrorNotificationContent,
            MainIcon = TaskDialogIcon.Warning,
            VerificationText = DialogStrings.ErrorNotificationVerification,
        };

        var viewButton = new TaskDialogButton(ButtonType.Yes);
        dialog.Buttons.Add(viewButton);
        dialog.Buttons.Add(new TaskDialogButton(ButtonType.No));

        // Only the Yes button opens the error dialog; No or closing the prompt does nothing more.
        if (dialog.ShowDialog(Application.Current.MainWindow) == viewButton)
        {
            ShowErrorDialog();
        }

        // The opt-out checkbox is honoured whichever button was pressed, and it clears the flag
        // that the second guard reads, so later scans skip the prompt.
        if (dialog.IsVerificationChecked)
        {
            AppSettings.SetThirdDefaultTrueFlag(false);
        }
    }

    public static void CancelScan()
    {
        ProjectScanner.GetInstance().CancelScan();
    }

    /// <summary>
    /// Exceptions from LoadProject propagate to the caller; OpenProjectWithPrompt catches them.
    /// </summary>
    public void OpenProject(string path)
    {
        Project.Instance.LoadProject(path);
        Rebind();
    }

    /// <summary>
    /// Loads project from path specified, prompting for one when none is given.
    /// </summary>
    public void OpenProjectWithPrompt(string? path)
    {
        if (string.IsNullOrEmpty(path))
        {
            // Without a path the user is asked for one. A cancelled dialog leaves the path null,
            // and the whitespace check below then returns.
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = ".psp",
                Filter = GlobalStrings.ProjectFileFilter,
            };

            var result = dlg.ShowDialog();
            if (result.GetValueOrDefault() && !string.IsNullOrEmpty(dlg.FileName))
            {
                path = dlg.FileName;
            }
        }

        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        try
        {
            OpenProject(path);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // A path that fails to load is removed from the SingletonValue list before the error
            // is shown.
            SingletonValue.GetInstance().Remove(path);
            DialogService?.ShowError(string.Format(DialogStrings.ProjectLoadFailed, GlobalStrings.ApplicationName, ex.Message), null);
        }
    }

    /// <summary>
    /// Saves project.  If save as is requested or file path wasn't saved, prompts user for file name.
    /// </summary>
    public void SaveProjectWithPrompt(bool saveAs)
    {
        try
        {
            // With an existing project path and saveAs false, no dialog appears and the project is
            // saved to that path.
            var fileToSaveAs = Project.Instance.ProjectPath;

            if (string.IsNullOrEmpty(Project.Instance.ProjectPath) || saveAs)
            {
                // Save-as, or no stored tertiary text, uses a default name from resources.
                // Otherwise only the file-name part of the stored text is offered.
                var defaultFilename = string.IsNullOrEmpty(AppSettings.GetTertiaryText()) || saveAs ? ResourceStringLoader.GetString(401187847) : Path.GetFileName(AppSettings.GetTertiaryText());

                // Reset to empty so that cancelling the dialog skips the save, even during a
                // save-as on a project that already has a path.
                fileToSaveAs = string.Empty;
                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = defaultFilename,
                    DefaultExt = ".psp",
                    Filter = GlobalStrings.ProjectFileFilter,
                };
                if (dlg.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(dlg.FileName))
                {
                    fileToSaveAs = dlg.FileName;
                }
            }

            if (!string.IsNullOrEmpty(fileToSaveAs))
            {
                // Only after a successful save are the title, the resource-named properties and a
                // tagged message refreshed.
                Project.Instance.SaveProject(fileToSaveAs);
                OnPropertyChanged(nameof(WindowTitle));
                OnPropertyChanged(ResourceStringLoader.GetString(401188081));
                OnPropertyChanged(ResourceStringLoader.GetString(401188050));
                OnPropertyChanged(ResourceStringLoader.GetString(401188041));
                _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401198086)));
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            DialogService?.ShowError(string.Format(DialogStrings.ProjectSaveFailed, ex.Message), null);
        }
    }

    public void ToggleFilePermissionsReportFilterSummary()
    {
        // Flips the persisted flag by negating the current value.
        AppSettings.SetDefaultTrueFlag(!IsFilePermissionsReportFilterSummaryVisible);
        OnPropertyChanged(nameof(FilePermissionsReportFilterSummaryVisibility));
        OnPropertyChanged(nameof(IsFilePermissionsReportFilterSummaryVisible));
    }

    public void HideFilePermissionsReportFilterSummary()
    {
        AppSettings.SetDefaultTrueFlag(false);
        OnPropertyChanged(nameof(FilePermissionsReportFilterSummaryVisibility));
        OnPropertyChanged(nameof(IsFilePermissionsReportFilterSummaryVisible));
    }

    public void HideSharePermissionsReportFilterSummary()
    {
        AppSettings.SetSecondDefaultTrueFlag(false);
        OnPropertyChanged(nameof(IsSharePermissionsReportFilterSummary));
        OnPropertyChanged(nameof(ShareReportFilterSummaryVisibility));
    }

    public static void OpenWebsite()
    {
        // A failed browser launch is reported through the dialog helper instead of being thrown.
        if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsite))
        {
            global::DialogService.ShowBrowserLaunchFailure();
        }
    }

    /// <summary>
    /// A null name is ignored. The view-selection flags are not raised here.
    /// </summary>
    public void SelectViewItem(string? viewName)
    {
        if (viewName != null)
        {
            Navigator.GetInstance().SetCurrentPage(viewName);
        }
    }

    private void NotifyViewSelectionChanged()
    {
        OnPropertyChanged(nameof(IsFolderViewSelected));
        OnPropertyChanged(nameof(IsFileViewSelected));
        OnPropertyChanged(nameof(IsPrincipalViewSelected));
        OnPropertyChanged(nameof(IsFileOwnerViewSelected));
        OnPropertyChanged(nameof(IsShareViewSelected));
    }

    public static void ShowHelpSearch()
    {
        HelpLauncher.OpenGenericHelp();
    }

    public static void ShowHelpContents()
    {
        HelpLauncher.OpenDefaultHelp();
    }

    public static void ShowGettingStarted()
    {
        HelpLauncher.OpenHelpLink(ResourceStringLoader.GetString(401201117));
    }

    public static void ShowGlobalOptions()
    {
        // Only an accepted dialog refreshes the main window's theme.
        if (new TestEmailDialog { Owner = Application.Current.MainWindow }.ShowDialog().GetValueOrDefault())
        {
            ThemeSettings.RefreshMainWindow();
        }
    }

    public void ShowErrorDialog()
    {
        try
        {
            // The flag is set before the modal call and cleared in finally, so it is reset even if
            // the dialog throws.
            _isErrorDialogOpen = true;
            new SearchableGridView { Owner = Application.Current.MainWindow }.ShowDialog();
        }
        finally
        {
            _isErrorDialogOpen = false;
        }
    }

    public void PromptNewProject()
    {
        // Asks for confirmation only in an interactive session with no positional arguments, no
        // parse failure and unsaved changes. Declining stops, and a null DialogService lets it
        // proceed.
        if (Environment.UserInteractive && !CommandLineParser.GetCurrent().HasPositionalArgs() && !CommandLineParser.GetCurrent().HasFailed() && Project.Instance.IsDirty)
        {
            if (DialogService?.ConfirmAction(DialogStrings.UnsavedChangesProceedConfirm, null) == false)
            {
                return;
            }
        }

        ShowProjectDialog(true, null);
    }

    public void ShowScanFilterDialog()
    {
        ShowProjectDialog(ResourceStringLoader.GetString(401187433));
    }

    public void ShowProjectDialog(string? page)
    {
        ShowProjectDialog(false, page);
    }

    /// <summary>
    /// The many notifications are raised whatever the dialog returned, since cancelled edits may
    /// still have touched the project. Only an accepted dialog refreshes the theme, and the
    /// nullable result is returned to the caller.
    /// </summary>
    public bool? ShowProjectDialog(bool isNewProject, string? page)
    {
        var result = new ProjectEditorDialog(isNewProject, page, null) { Owner = Application.Current.MainWindow }.ShowDialog();

        OnPropertyChanged(ResourceStringLoader.GetString(401187416));
        OnPropertyChanged(nameof(WindowTitle));
        OnPropertyChanged(ResourceStringLoader.GetString(401124842));
        OnPropertyChanged(nameof(FilePermissionsReportFilterSummary));
        OnPropertyChanged(ResourceStringLoader.GetString(401187377));
        OnPropertyChanged(nameof(SharePermissionsReportFilterSummary));
        OnPropertyChanged(ResourceStringLoader.GetString(401188050));
        OnPropertyChanged(ResourceStringLoader.GetString(401188041));
        RefreshDerivedProperties(true);

        if (result.GetValueOrDefault())
        {
            ThemeSettings.RefreshMainWindow();
        }

        return result;
    }

    /// <summary>
    /// Ignored for a null entry or while scanning. The built rule group replaces the manager's
    /// group, and the editor then opens and repeats the same license check.
    /// </summary>
    private void ApplyPrincipalStatFilter(FilterRuleEntry? principalStat)
    {
        if (principalStat == null || IsRunning)
        {
            return;
        }

        if (!ValidateAndRegisterLicense(ResourceStringLoader.GetString(401131962)))
        {
            return;
        }

        try
        {
            var filter = FilterRuleCache.BuildRuleGroup(principalStat);
            FilterRuleManager.GetInstance().ResetAndCopy(filter);
            EditPostScanFilters();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            DialogService?.ShowError(string.Format(DialogStrings.FilterFromStatFailed, ex.Message), null);
        }
    }

    /// <summary>
    /// Same flow as ApplyPrincipalStatFilter, with the group built from the preset in
    /// FilterPresetCatalog.
    /// </summary>
    private void ApplyNavigationPresetFilter(FilterRulePresetItem? navPreset)
    {
        if (navPreset == null || IsRunning)
        {
            return;
        }

        if (!ValidateAndRegisterLicense(ResourceStringLoader.GetString(401131962)))
        {
            return;
        }

        try
        {
            var filter = FilterPresetCatalog.CreateGroup(navPreset.GetPreset());
            FilterRuleManager.GetInstance().ResetAndCopy(filter);
            EditPostScanFilters();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            DialogService?.ShowError(string.Format(DialogStrings.FilterFromPresetFailed, ex.Message), null);
        }
    }

    private static void CopyPrincipalDetails(PrincipalDetailsViewModel? e)
    {
        if (e is null)
        {
            return;
        }

        try
        {
            // Clipboard.SetText can throw while another process holds the clipboard; that case is
            // shown as an error dialog.
            Clipboard.SetText(e.FormattedDetailsText);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            DialogService?.ShowError(string.Format(DialogStrings.ClipboardCopyFailed, ex.Message), null);
        }
    }

    /// <summary>
    /// Opens modal over the main window; the command only calls it when no scan is running.
    /// </summary>
    private static void ShowExportDialog()
    {
        new ExportWindow { Owner = Application.Current.MainWindow }.ShowDialog();
    }

    /// <summary>
    /// A failed license check shows the limit window and stops before the wizard opens.
    /// </summary>
    private static void ShowCompareDialog()
    {
        if (!ValidateAndRegisterLicense(ResourceStringLoader.GetString(401187355)))
        {
            return;
        }

        new CompareWizard { Owner = Application.Current.MainWindow }.ShowDialog();
    }

    private static void ShowCommandLineHelp()
    {
        HelpLauncher.OpenHelpLink(ResourceStringLoader.GetString(401205735));
    }

    private static void ShowFilterHelp()
    {
        HelpLauncher.OpenHelpLink(ResourceStringLoader.GetString(401200219));
    }

    private static void ShowAbout()
    {
        new HelpView { Owner = Application.Current.MainWindow }.ShowDialog();
    }

    private static void ShowDiagnostics()
    {
        new ContentWindow { Owner = Application.Current.MainWindow }.ShowDialog();
    }

    /// <summary>
    /// Gated by its own license feature key before the window opens.
    /// </summary>
    private static void ShowScheduler()
    {
        if (!ValidateAndRegisterLicense(ResourceStringLoader.GetString(401187558)))
        {
            return;
        }

        new LiveStatusWindow { Owner = Application.Current.MainWindow }.ShowDialog();
    }

    public void ShowLicense()
    {
        ShowLicense(Application.Current.MainWindow, false);
    }

    /// <summary>
    /// Any update banner is hidden first. Only an accepted dialog refreshes the title and the
    /// trial-offer visibility, since only then may the license have changed.
    /// </summary>
    public void ShowLicense(Window window, bool isOfferingTrialLicense)
    {
        if (IsNewVersionAvailable)
        {
            IsNewVersionAvailable = false;
        }

        if (new ConfirmDialog(isOfferingTrialLicense) { Owner = window }.ShowDialog().GetValueOrDefault())
        {
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(TrialOfferVisibility));
        }
    }

    /// <summary>
    /// With recalculate true it calls RefreshProperties(false, false, true), which ends by calling
    /// back with false, so there is no loop. The eight count properties are then raised; with true
    /// they are raised twice.
    /// </summary>
    public void RefreshDerivedProperties(bool recalculate)
    {
        if (recalculate)
        {
            RefreshProperties(false, false, true);
        }

        OnPropertyChanged(nameof(FolderNodeCount));
        OnPropertyChanged(nameof(FileNodeCount));
        OnPropertyChanged(nameof(VisiblePermissionsCount));
        OnPropertyChanged(nameof(HiddenPermissionsCount));
        OnPropertyChanged(nameof(PrincipalCount));
        OnPropertyChanged(nameof(OwnerCount));
        OnPropertyChanged(nameof(OwnerFileCount));
        OnPropertyChanged(nameof(SharePermissionsCount));
    }

    /// <summary>
    /// Static and reads only the store and the folder passed in, which lets RefreshProperties run
    /// it on a worker thread.
    /// </summary>
    private static FolderStatistics CalculateStatistics(bool showGroupMembers, FolderNode? folder)
    {
        var summary = PermissionsStore.GetInstance().BuildSummary(showGroupMembers);
        var selectedFolderFullSubfolderCount = 0L;
        var selectedFolderNoninheritingCount = 0L;
        var selectedFolderNoninheritingSubfolderCount = 0;

        // Without a selected folder the three selected-folder values stay zero.
        if (folder != null)
        {
            var counts = folder.CollectNodeCounts();
            selectedFolderFullSubfolderCount = counts.GetItemCount();
            selectedFolderNoninheritingCount = counts.GetFolderCount();
            selectedFolderNoninheritingSubfolderCount = folder.NonInheritingSubFolderCount;
        }

        // Hidden permissions are inherited minus visible groups; 120 inherited and 20 visible
        // groups give 100. OwnerFileCount sums every owner's file-type counts: owners with {3, 2}
        // and {5} give 10.
        return new FolderStatistics
        {
            FolderNodeCount = summary.GetTotalCount(),
            FileNodeCount = PermissionsStore.GetInstance().GetEntryCount(),
            VisiblePermissionsCount = summary.VisiblePermissionsCount,
            HiddenPermissionsCount = summary.GetInheritedCount() - summary.GetVisibleGroupCount(),
            PrincipalCount = PermissionsStore.GetInstance().GetPrincipalCache().GetPrincipals(false).Count,
            OwnerCount = PermissionsStore.GetInstance().GetOwnerData().Count,
            OwnerFileCount = PermissionsStore.GetInstance().GetOwnerData().Sum(static owner => owner.FileTypeList.Values.Sum(static fileType => fileType.Count)),
            SharePermissionsCount = PermissionsStore.GetInstance().ShareSecurityEntries.Count,
            SelectedFolderFullSubfolderCount = selectedFolderFullSubfolderCount,
            SelectedFolderNonInheritingCount = selectedFolderNoninheritingCount,
            SelectedFolderImmediateNonInheritingCount = selectedFolderNoninheritingSubfolderCount,
        };
    }

    /// <summary>
    /// Must run on the UI thread because it raises PropertyChanged. It sets all eleven values,
    /// including the selected-folder counts, and then raises them all.
    /// </summary>
    private void ApplyStatistics(FolderStatistics statistics)
    {
        FolderNodeCount = statistics.FolderNodeCount;
        FileNodeCount = statistics.FileNodeCount;
        VisiblePermissionsCount = statistics.VisiblePermissionsCount;
        HiddenPermissionsCount = statistics.HiddenPermissionsCount;
        PrincipalCount = statistics.PrincipalCount;
        OwnerCount = statistics.OwnerCount;
        OwnerFileCount = statistics.OwnerFileCount;
        SharePermissionsCount = statistics.SharePermissionsCount;
        SelectedFolderFullSubfolderCount = statistics.SelectedFolderFullSubfolderCount;
        SelectedFolderNonInheritingCount = statistics.SelectedFolderNonInheritingCount;
        SelectedFolderImmediateNonInheritingCount = statistics.SelectedFolderImmediateNonInheritingCount;

        NotifySelectedFolderCountsChanged();
        RefreshDerivedProperties(false);
    }

    /// <summary>
    /// scanStarted or fullRefresh raises the broad property set and counts inline; otherwise only
    /// the status group is raised and counts are recomputed in the background. The tree-map
    /// property is raised when the map is visible or on a start or full refresh. Only a full
    /// refresh rebroadcasts the messages.
    /// </summary>
    private void RefreshProperties(bool scanStarted, bool fullRefresh, bool recalculateCounts)
    {
        if (scanStarted || fullRefresh)
        {
            OnPropertyChanged(nameof(FolderNodes));
            OnPropertyChanged(nameof(OwnersCollectionView));
            OnPropertyChanged(ResourceStringLoader.GetString(401187416));
            OnPropertyChanged(nameof(TrialOfferVisibility));
            OnPropertyChanged(ResourceStringLoader.GetString(401187311));
            OnPropertyChanged(ResourceStringLoader.GetString(401187295));
            OnPropertyChanged(ResourceStringLoader.GetString(401187272));
            OnPropertyChanged(nameof(ScannedString));
            OnPropertyChanged(nameof(IsPostScanFilterEngaged));
            OnPropertyChanged(nameof(IsAnyFilterEngaged));
            OnPropertyChanged(nameof(ScanFilterStatus));
            OnPropertyChanged(ResourceStringLoader.GetString(401188041));
            OnPropertyChanged(ResourceStringLoader.GetString(401187244));
        }

        OnPropertyChanged(ResourceStringLoader.GetString(401187218));
        OnPropertyChanged(nameof(StatusBarText));
        OnPropertyChanged(ResourceStringLoader.GetString(401187214));
        OnPropertyChanged(ResourceStringLoader.GetString(401186938));
        OnPropertyChanged(ResourceStringLoader.GetString(401186901));
        OnPropertyChanged(ResourceStringLoader.GetString(401186885));

        if (recalculateCounts)
        {
            // Both values are copied before any background work, so the computation uses the state
            // as it was when the refresh was requested.
            var showGroupMembers = ShowPermissionsTableGroupMembers;
            var folder = _selectedFolder;

            if (scanStarted || fullRefresh)
            {
                ApplyStatistics(CalculateStatistics(showGroupMembers, folder));
            }
            else if (Interlocked.CompareExchange(ref _statsRefreshPending, 1, 0) == 0)
            {
                // Captured on the calling thread because the worker thread needs it to post the
                // result back.
                var dispatcher = Application.Current?.Dispatcher;

                // Query/read-only => can execute outside of dispatcher
                Task.Run(() =>
                {
                    FolderStatistics statistics;
                    try
                    {
                        statistics = CalculateStatistics(showGroupMembers, folder);
                    }
                    catch
                    {
                        // On failure the flag is cleared before rethrowing, so that a later
                        // request can start a new computation.
                        Interlocked.Exchange(ref _statsRefreshPending, 0);
                        throw;
                    }

                    // Without an application dispatcher the result is discarded and only the flag
                    // is cleared.
                    if (dispatcher == null)
                    {
                        Interlocked.Exchange(ref _statsRefreshPending, 0);
                        return;
                    }

                    // The result is applied at ContextIdle priority, and finally clears the flag
                    // even if applying throws.
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            ApplyStatistics(statistics);
                        }
                        finally
                        {
                            Interlocked.Exchange(ref _statsRefreshPending, 0);
                        }
                    }), DispatcherPriority.ContextIdle);
                });
            }
        }

        // Raises the current counts at once. A background result raises them again when it is
        // applied.
        RefreshDerivedProperties(false);

        if (TreeMapVisible || fullRefresh || scanStarted)
        {
            OnPropertyChanged(ResourceStringLoader.GetString(401188564));
        }

        if (fullRefresh)
        {
            _ = WeakReferenceMessenger.Default.Send(new GroupMembershipOptions(ShowPermissionsTableGroupMembers));
            _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401126887)));
            _ = WeakReferenceMessenger.Default.Send(new TaggedValue(this, ResourceStringLoader.GetString(401129244)));
        }
    }

    /// <summary>
    /// Skipped when checks are disabled, in a non-interactive session, under a debugger, or when
    /// no version file address is known.
    /// </summary>
    private void CheckAutoUpdateInBackground()
    {
        if (!GlobalSettings.Instance.EnableAutoUpdateChecks || !Environment.UserInteractive || Debugger.IsAttached || VersionHelper.LatestVersionUrl is null)
        {
            return;
        }

        // Async void, so the constructor does not wait for the network call.
        BackgroundUpdateCheck();
    }

    private void ShowLatestVersionInformation()
    {
        // A free upgrade opens the download page. Otherwise the upgrade page opens with a
        // separator from resources and the license key appended.
        if (IsNewVersionUpgradeFree)
        {
            if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteDownload))
            {
                global::DialogService.ShowBrowserLaunchFailure();
            }
        }
        else
        {
            var licenseCode = GlobalSettings.Instance.License.LicenseKey;
            if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteUpgradeLicense + ResourceStringLoader.GetString(401186871) + licenseCode))
            {
                global::DialogService.ShowBrowserLaunchFailure();
            }
        }
    }

    private async void BackgroundUpdateCheck()
    {
        try
        {
            // The running version comes from the executing assembly's name.
            var runningVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // The proxy settings are passed through, and the stored proxy password is decrypted
            // with CryptoHelper just for this request.
            var latestVersion = await VersionHelper.GetLatestVersion(
                CancellationToken.None,
                GlobalSettings.Instance.EnableWebProxy,
                GlobalSettings.Instance.ProxyAddress,
                GlobalSettings.Instance.ProxyServerPort,
                GlobalSettings.Instance.ProxyUsername,
                CryptoHelper.DecryptString(GlobalSettings.Instance.ProxyPasswordEncrypted));

            if (runningVersion < latestVersion && !IsShuttingDown)
            {
                try
                {
                    var licenseInfo = new LicenseInfo(GlobalSettings.Instance.License, false, false);
                    // The upgrade is free for a free license or when the major version matches the
                    // licensed one. With version 5 licensed, 5.2 is free and 6.0 is not.
                    IsNewVersionUpgradeFree = licenseInfo.IsFreeLicense || latestVersion.Major == licenseInfo.MajorVersionLicensed;
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    // If the license information cannot be read, the upgrade is shown as free.
                    IsNewVersionUpgradeFree = true;
                }

                // Set after the upgrade-free flag, so that the cost and action strings are already
                // current when the panel appears.
                IsNewVersionAvailable = true;
            }
        }
        catch (Exception)
        {
        }
    }

    private void NewProject()
    {
        LanguageUtils.ExecIfTrue(PromptNewProject, () => IsNotRunning);
    }

    private void SaveProject(string? saveAs)
    {
        // Convert.ToBoolean turns "true" or "True" into a save-as and null into false, and it
        // throws FormatException for other text.
        LanguageUtils.ExecIfTrue(() =>
            SaveProjectWithPrompt(Convert.ToBoolean(saveAs)), () => IsNotRunning);
    }

    private void CancelAnalysis()
    {
        // StatusBarText is raised even when no scan was running, so that after a cancel it
        // switches to the cancelling text at once.
        LanguageUtils.ExecIfTrue(CancelScan, () => IsRunning);
        OnPropertyChanged(nameof(StatusBarText));
    }

    private void Run()
    {
        LanguageUtils.ExecIfTrue(() =>
        {
            // No active folders stops the run. No folders at all gives NoFoldersDefined; three
            // folders that are all disabled give NoFoldersEnabled.
            if (Project.Instance.ActiveFolderCount == 0)
            {
                var message = Project.Instance.Folders.Count == 0 ?
                    ValidationStrings.NoFoldersDefined :
                    ValidationStrings.NoFoldersEnabled;

                // The exception is sent through the messenger for whoever displays it, not thrown.
                _ = WeakReferenceMessenger.Default.Send<Exception>(new Exception(message));
                return;
            }

            StartScan(true);
        }, () => IsNotRunning);
    }

    private void ShowErrors()
    {
        LanguageUtils.ExecIfTrue(ShowErrorDialog, () => HasErrors);
    }

    private void Import()
    {
        LanguageUtils.ExecIfTrue(() =>
        {
            // The license is checked inside the running-state guard, so a blocked import never
            // sets IsImporting.
            if (!ValidateAndRegisterLicense(ResourceStringLoader.GetString(401187572)))
            {
                return;
            }

            try
            {
                IsImporting = true;
                OnPropertyChanged(ResourceStringLoader.GetString(401187416));
                if (new ImportWindow { Owner = Application.Current.MainWindow }.ShowDialog().GetValueOrDefault())
                {
                    // Only an accepted import triggers the full refresh with recount.
                    RefreshProperties(false, true, true);
                }
            }
            finally
            {
                // Cleared in finally and re-notified, so the importing state ends even if the
                // dialog throws.
                IsImporting = false;
                OnPropertyChanged(ResourceStringLoader.GetString(401187416));
            }
        }, () => IsNotRunning);
    }

    private void Compare()
    {
        LanguageUtils.ExecIfTrue(ShowCompareDialog, () => IsNotRunning);
    }

    private void Options()
    {
        LanguageUtils.ExecIfTrue(ShowGlobalOptions, () => IsNotRunning);
    }

    private void EditScanFilter()
    {
        LanguageUtils.ExecIfTrue(ShowScanFilterDialog, () => IsNotRunning);
    }

    private void ToggleDarkTheme()
    {
        // Goes through the setter, which persists the theme and raises the notifications.
        IsDarkTheme = !IsDarkTheme;
    }

    private void OnFolderNodeCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Remove, Replace and Move leave FolderNodes un-notified; only additions and a reset raise
        // it.
        if (e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Reset)
        {
            OnPropertyChanged(nameof(FolderNodes));
        }
    }

    private void OnNodeHolderReceived(object recipient, NodeHolder message)
    {
        NotifyViewSelectionChanged();
    }

    private void OnTaggedValueReceived(object recipient, TaggedValue message)
    {
        // The tag is compared with resource strings in order, and the first match handles the
        // message and returns.
        var tag = message.Tag;

        if (tag == ResourceStringLoader.GetString(401136800))
        {
            EditPostScanFilters();
            return;
        }

        if (tag == ResourceStringLoader.GetString(401197893))
        {
            ClearAppliedFilters();
            return;
        }

        if (tag == ResourceStringLoader.GetString(401197887))
        {
            RescanFolderView();
            return;
        }

        if (tag == ResourceStringLoader.GetString(401135678))
        {
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(TrialOfferVisibility));
            return;
        }

        // This is the last check, so the missing return changes nothing.
        if (tag == ResourceStringLoader.GetString(401135844))
        {
            ShowLicense();
        }
    }

    #endregion

    /// <summary>
    /// Encapsulates counts computed for the status bar and applied to the user interface once ready.
    /// </summary>
    private readonly record struct FolderStatistics
    {
        /// <summary>
        /// The long and int widths match those of the view model's public count properties, which
        /// ApplyStatistics copies these into one by one.
        /// </summary>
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
