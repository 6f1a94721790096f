/*
 * Builds the view model. The constructor runs its setup steps in a fixed order, and InitCommands
 * binds every ICommand property to a RelayCommand. Most commands that change state are wrapped in
 * LanguageUtils.ExecIfTrue, so they do nothing while a scan runs; Cancel instead requires a
 * running scan and Errors requires logged errors. The scan coordinator is created lazily with
 * callbacks into this class. A 3-second ContextIdle timer drives background count refreshes while
 * a scan is in progress.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.ViewModel;
using Telerik.Windows.Data;

// ReSharper disable StringLiteralTypo

namespace Views;

public sealed partial class MainViewModel : ViewModelBase
{
    /// <summary>
    /// InitializeSettingsFromModel assigns the font and accent selections, which reapplies the
    /// theme through their setters. On a command-line run, ScheduleStartupActions executes the
    /// startup work immediately, so on that path it happens before RegisterMessages; an interactive
    /// run defers it 250 ms.
    /// </summary>
    public MainViewModel()
    {
        SetupModels();
        InitCommands();
        InitializeSettingsFromModel();
        AddHandlers();
        SubscribeModelPropertyChanges();
        SubscribeToNotificationMessages();
        TryCheckForUpdates();
        ScheduleStartupActions();
        RegisterMessages();
    }
    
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

    public required ICommand ScanFilterCommand { get; set; }

    public required ICommand ApplyPrincipalStatFilterCommand { get; set; }

    public required ICommand CopyPrincipalDetailsCommand { get; set; }

    public required ICommand ApplyNavigationPresetFilterCommand { get; set; }

    /// <summary>
    /// ExecIfTrue checks its guard when the command executes, not through CanExecute. These
    /// RelayCommands therefore stay enabled, and a click made while the guard is false is ignored.
    /// </summary>
    private void InitCommands()
    {
        NewProjectCommand = new RelayCommand(() =>
        {
            LanguageUtils.ExecIfTrue(RequestNewProject, () => IsNotRunning);
        });

        // The parameter is the tab to open in the project editor and is passed through unchanged.
        EditProjectCommand = new RelayCommand<string?>((tabIndex) =>
        {
            LanguageUtils.ExecIfTrue(() =>
            {
                EditProject(tabIndex);
            }, () => IsNotRunning);
        });

        LoadProjectCommand = new RelayCommand<string?>(path =>
        {
            LanguageUtils.ExecIfTrue(() => OpenProject(path), () => IsNotRunning);
        });

        // The parameter arrives as a string. Convert.ToBoolean maps null to false and "True" or
        // "False" to their values; any other text throws FormatException.
        SaveProjectCommand = new RelayCommand<string?>(saveAs =>
        {
            LanguageUtils.ExecIfTrue(() => SaveProject(Convert.ToBoolean(saveAs)), () => IsNotRunning);
        });

        CancelCommand = new RelayCommand(() =>
        {
            LanguageUtils.ExecIfTrue(CancelAnalysis, () => IsRunning);
        });

        ExitCommand = new RelayCommand(Exit);

        RunCommand = new RelayCommand(() => { LanguageUtils.ExecIfTrue(RunScan, () => IsNotRunning); });

        // Opens the log only when the logger holds entries.
        ErrorsCommand = new RelayCommand(() => { LanguageUtils.ExecIfTrue(ShowErrorLog, () => HasErrors); });

        ExportCommand = new RelayCommand(() => { LanguageUtils.ExecIfTrue(ExportCsv, () => IsNotRunning); });

        ImportCommand = new RelayCommand(() => { LanguageUtils.ExecIfTrue(Import, () => IsNotRunning); });
        
        CompareCommand = new RelayCommand(() => { LanguageUtils.ExecIfTrue(Compare, () => IsNotRunning); });

        GlobalOptionsCommand = new RelayCommand(() => { LanguageUtils.ExecIfTrue(ShowGlobalOptions, () => IsNotRunning); });

        HelpContentsCommand = new RelayCommand(OpenHelpContents);

        HelpGettingStartedCommand = new RelayCommand(OpenGettingStarted);

        HelpSearchCommand = new RelayCommand(OpenHelpSearch);

        // Flips the persisted setting and raises both the boolean and its Visibility twin, the
        // same pair the Hide command sets to false.
        ToggleFilePermissionsReportFilterSummaryCommand = new RelayCommand(() =>
        {
            SettingsStore2.ShowPermissionsReportFilterSummary = !IsFilePermissionsReportFilterSummaryVisible;
            OnPropertyChanged(nameof(IsFilePermissionsReportFilterSummaryVisible));
            OnPropertyChanged(nameof(FilePermissionsReportFilterSummaryVisibility));
        });

        HideFilePermissionsReportFilterSummaryCommand = new RelayCommand(HideFilePermissionsFilterSummary);

        ToggleSharePermissionsReportFilterSummaryCommand = new RelayCommand(ToggleShareFilterSummary);

        HideSharePermissionsReportFilterSummaryCommand = new RelayCommand(HideShareFilterSummary);

        SelectViewItemCommand = new RelayCommand<string?>(SelectView);
        
        VisitWebsiteCommand = new RelayCommand(OpenProductWebsite);

        AboutCommand = new RelayCommand(About);

        DiagnosticsCommand = new RelayCommand(Diagnostics);

        CommandLineHelpCommand = new RelayCommand(CommandLineHelp);

        FilterHelpCommand = new RelayCommand(FilterHelp);

        LicenseCommand = new RelayCommand(ShowLicense);

        SchedulerCommand = new RelayCommand(Scheduler);

        EditPostScanFiltersCommand = new RelayCommand(HandleCommandEditFilter);

        ClearAppliedFiltersCommand = new RelayCommand(HandleClearAppliedFilters);

        ResetPostScanFilterCommand = new RelayCommand(HandleResetPostScanFilter);

        CloseUpdatePanelCommand = new RelayCommand(HandleCloseUpdatePanel);

        NewVersionInfoCommand = new RelayCommand(HandleNewVersionInfo);

        // Opens the project editor on its Filters tab through EditDefaultProject.
        ScanFilterCommand = new RelayCommand(() => { LanguageUtils.ExecIfTrue(EditDefaultProject, () => IsNotRunning); });

        // After the trial dialog closes, the title and trial-offer visibility are raised so they
        // re-read the license.
        ShowTrialLicenseOfferCommand = new RelayCommand(() =>
        {
            LicenseHelper.ShowTrialLicenseDialog(Application.Current.MainWindow);
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(TrialOfferVisibility));
        });

        ApplyPrincipalStatFilterCommand = new RelayCommand<PrincipalStatFilter?>(HandleApplyPrincipalStatFilter);

        CopyPrincipalDetailsCommand = new RelayCommand<PrincipalDetailsItem?>(CopyPrincipalDetailsToClipboard);

        ApplyNavigationPresetFilterCommand = new RelayCommand<NavigationPreset?>(HandleApplyNavigationPresetFilter);
    }
    
    /// <summary>
    /// Created on first use by GetScanCoordinator.
    /// </summary>
    private ScanCoordinator? scanCoordinator;
    /// <summary>
    /// Ticks every 3000 ms at ContextIdle priority. StartScan starts it and CompleteScan stops it,
    /// and each tick runs the background recount in UpdateDataCounts.
    /// </summary>
    private readonly DispatcherTimer scanProgressUpdatedTimer = new(DispatcherPriority.ContextIdle) {Interval = new(0, 0, 0, 0, 3000)};

    /// <summary>
    /// Lazily creates a single coordinator wired to LoadProjectFile and StartScan plus two
    /// callbacks. The first re-raises the two dirty flags; the second ignores its argument and
    /// re-raises the window title.
    /// </summary>
    private ScanCoordinator GetScanCoordinator()
    {
        return scanCoordinator ??= new ScanCoordinator(
            LoadProjectFile,
            StartScan,
            () =>
            {
                OnPropertyChanged(nameof(IsProjectDirty));
                OnPropertyChanged(nameof(IsProjectDirtyAndIdle));
            },
            _ => OnPropertyChanged(nameof(WindowTitle)));
    }

    private static void SetupModels()
    {
    }

    private void AddHandlers()
    {
        scanProgressUpdatedTimer.Tick += (_, _) => UpdateDataCounts(false, false, true);
    }

    private void SubscribeModelPropertyChanges()
    {
        // WeakReferenceMessenger holds recipients weakly, so this registration does not keep the
        // view model alive.
        WeakReferenceMessenger.Default.Register<NavigationMessage>(this, OnNavigationMessage);
    }

    private void SubscribeToNotificationMessages()
    {
        WeakReferenceMessenger.Default.Register<CommandMessage>(this, OnCommandMessage);
        WeakReferenceMessenger.Default.Register<FolderSelectionMessage>(this, NodeSelectedMessageHandler);
    }

    /// <summary>
    /// Restores the persisted font size and accent. A stored value with no matching option falls
    /// back to Normal or Blue, and First throws if that default is missing from its list. Assigning
    /// the properties reapplies the theme through their setters.
    /// </summary>
    private void InitializeSettingsFromModel()
    {
        var fontSize = SettingsStore2.FontSize;
        var fontSizeMemberViewModel = FontSizes.FirstOrDefault(e => (ThemeSettings.FontSize)e.Value == fontSize) ?? FontSizes.First(e => (ThemeSettings.FontSize)e.Value == ThemeSettings.FontSize.Normal);
        SelectedFontSize = fontSizeMemberViewModel;

        var accentColor = SettingsStore2.AccentColor;
        var accentColorsMemberViewModel = AccentColors.FirstOrDefault(e => (ThemeSettings.AccentColors)e.Value == accentColor) ?? AccentColors.First(e => (ThemeSettings.AccentColors)e.Value == ThemeSettings.AccentColors.Blue);
        SelectedAccentColor = accentColorsMemberViewModel;
    }
}
