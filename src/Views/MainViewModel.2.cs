/*
 * Holds the main window's theme, update-banner, filter and statistics state, and sends user
 * actions on to shared singletons such as ThemeSettings, SettingsStore2, ReportContext and
 * FilterManager. Setters write through to those stores and then raise PropertyChanged for each
 * dependent binding, so derived values like NewVersionVisibility or UpgradeActionString refresh
 * together. CaptureViewStatistics gathers the report counts into a ViewStatistics snapshot, and
 * ApplyViewStatistics copies that snapshot onto the view model. UpdateDataCounts decides whether
 * that happens at once or on a pool thread behind a single-flight flag. Filter commands check the
 * license first and then reuse one FilterEditorWindow instance across calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Humanizer;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using Telerik.Windows.Data;

// ReSharper disable StringLiteralTypo

namespace Views;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Both option lists are taken from ThemeSettings once, when the view model is constructed, and
    /// are exposed unchanged for binding.
    /// </summary>
    private readonly List<EnumMemberViewModel> fontSizes = ThemeSettings.Instance.FontSizes;
    public List<EnumMemberViewModel> FontSizes => fontSizes;

    private readonly List<EnumMemberViewModel> accentColors = ThemeSettings.Instance.AccentColorOptions;
    public List<EnumMemberViewModel> AccentColors => accentColors;

    private EnumMemberViewModel? selectedAccentColor;
    /// <summary>
    /// A null value is ignored, so a binding that clears its selection cannot reset the accent.
    /// Reassigning the same instance is also skipped. On a real change the accent is applied to
    /// ThemeSettings, and ScannedString is raised along with the property so its binding
    /// re-evaluates, as IsDarkTheme also does.
    /// </summary>
    public EnumMemberViewModel? SelectedAccentColor
    {
        get => selectedAccentColor;
        set
        {
            if (ReferenceEquals(selectedAccentColor, value) || value is null)
                return;

            selectedAccentColor = value;
            ThemeSettings.Instance.SetAccentColor((ThemeSettings.AccentColors)selectedAccentColor.Value);
        
            OnPropertyChanged(nameof(SelectedAccentColor));
            OnPropertyChanged(nameof(ScannedString));
        }
    }

    private EnumMemberViewModel? selectedFontSize;
    /// <summary>
    /// The size is applied to ThemeSettings first and then persisted to SettingsStore2. The persist
    /// step is wrapped in LanguageUtils.IgnoreErrors with a default fallback, and the value it
    /// returns is not used. Null and same-instance assignments return before either step.
    /// </summary>
    public EnumMemberViewModel? SelectedFontSize
    {
        get => selectedFontSize;
        set
        {
            if (ReferenceEquals(selectedFontSize, value) || value is null)
                return;

            selectedFontSize = value;
            ThemeSettings.Instance.SetFontSize((ThemeSettings.FontSize)selectedFontSize.Value);

            LanguageUtils.IgnoreErrors(() =>
            {
                var fontSize = (ThemeSettings.FontSize)selectedFontSize.Value;
                SettingsStore2.FontSize = fontSize;
                return fontSize;
            }, default(ThemeSettings.FontSize));

            OnPropertyChanged(nameof(SelectedFontSize));
        }
    }

    private bool treeMapVisible;

    /// <summary>
    /// Showing the tree map while a scan runs re-raises ScannedString, so the summary updates at
    /// once instead of on the next 3-second progress tick. While the map stays visible,
    /// UpdateDataCounts keeps raising ScannedString on each tick.
    /// </summary>
    public bool TreeMapVisible
    {
        get => treeMapVisible;
        set
        {
            if (treeMapVisible != value)
            {
                treeMapVisible = value;

                OnPropertyChanged(nameof(TreeMapVisible));

                if (treeMapVisible && IsRunning)
                    OnPropertyChanged(nameof(ScannedString));
            }
        }
    }

    /// <summary>
    /// Reads and writes the persisted setting directly and raises no PropertyChanged of its own.
    /// </summary>
    public bool ShowFolderIconKey
    {
        get => SettingsStore2.ShowFolderIconKey;
        set => SettingsStore2.ShowFolderIconKey = value;
    }
    
    private bool newVersionAvailable;

    /// <summary>
    /// Raises on every assignment, even when the value is unchanged. NewVersionVisibility is
    /// derived from the same field, so it is raised with it.
    /// </summary>
    public bool IsNewVersionAvailable
    {
        get => newVersionAvailable;
        set
        {
            newVersionAvailable = value;
            OnPropertyChanged(nameof(IsNewVersionAvailable));
            OnPropertyChanged(nameof(NewVersionVisibility));
        }
    }

    private bool isNewVersionUpgradeFree;

    /// <summary>
    /// Drives both banner strings: true selects the free cost and download texts, false selects the
    /// paid cost and purchase texts.
    /// </summary>
    public bool IsNewVersionUpgradeFree
    {
        get => isNewVersionUpgradeFree;
        set
        {
            isNewVersionUpgradeFree = value;
            OnPropertyChanged(nameof(IsNewVersionUpgradeFree));
            OnPropertyChanged(nameof(UpgradeFreeString));
            OnPropertyChanged(nameof(UpgradeActionString));
        }
    }

    public string UpgradeFreeString => IsNewVersionUpgradeFree ? MainStrings.UpgradeCostFree : MainStrings.UpgradeCostPaid;

    public string UpgradeActionString => IsNewVersionUpgradeFree ? MainStrings.UpgradeActionDownload : MainStrings.UpgradeActionPurchase;

    public Visibility NewVersionVisibility => !newVersionAvailable ? Visibility.Collapsed : Visibility.Visible;
    
    public bool IsFilePermissionsReportFilterSummaryVisible => SettingsStore2.ShowPermissionsReportFilterSummary;

    public Visibility FilePermissionsReportFilterSummaryVisibility => !IsFilePermissionsReportFilterSummaryVisible ? Visibility.Collapsed : Visibility.Visible;

    public bool IsSharePermissionsReportFilterSummary => SettingsStore2.ShowShareFilterSummary;

    public Visibility ShareReportFilterSummaryVisibility => !IsSharePermissionsReportFilterSummary ? Visibility.Collapsed : Visibility.Visible;

    public Visibility TrialOfferVisibility => !LicenseHelper.ShowTrialOffer ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Rebuilt on every read from the license details and the project path. For example, a project
    /// saved as ...\Audit.scn adds " - [Audit.scn]" after the edition suffix. Nothing caches the
    /// title, so callers raise PropertyChanged(WindowTitle) after license or project changes.
    /// </summary>
    public string WindowTitle
    {
        get
        {
            LicenseHelper.GetLicenseDetails(out LicenseType licenseType, out bool trial, out int _);

            var result = GlobalStrings.ApplicationNameWithVersion + " - " + licenseType.Humanize(LetterCasing.Sentence);
            result += trial ? MainStrings.TrialEditionSuffix : MainStrings.EditionSuffix;

            if (!string.IsNullOrEmpty(Project.Instance.ProjectPath))
                result += " - [" + Path.GetFileName(Project.Instance.ProjectPath) + "]";

            return result;
        }
    }

    /// <summary>
    /// The setting is stored before the live editor is re-owned, so an editor created later in
    /// HandleCommandEditFilter also picks it up. In WPF an owned window stays above its owner, and
    /// clearing Owner lets the editor fall behind the main window.
    /// </summary>
    public bool KeepFilterWindowOnTop
    {
        get => SettingsStore2.KeepFilterWindowOnTop;
        set
        {
            if (SettingsStore2.KeepFilterWindowOnTop == value)
                return;

            SettingsStore2.KeepFilterWindowOnTop = value;
            UpdateFilterWindowOwnerForTopMost(value);

            OnPropertyChanged(nameof(KeepFilterWindowOnTop));
        }
    }

    /// <summary>
    /// Does nothing until the editor has been opened once. After that, the existing window is
    /// re-owned in place.
    /// </summary>
    private void UpdateFilterWindowOwnerForTopMost(bool keepOnTop)
    {
        if (filterRuleEditorWindow is null)
            return;

        filterRuleEditorWindow.Owner = keepOnTop ? Application.Current.MainWindow : null;
    }

    public bool ClearPostScanFilterWhenEditorCloses
    {
        get => SettingsStore2.ClearPostScanFilterWhenEditorCloses;
        set
        {
            if (SettingsStore2.ClearPostScanFilterWhenEditorCloses == value)
                return;

            SettingsStore2.ClearPostScanFilterWhenEditorCloses = value;
            OnPropertyChanged(nameof(ClearPostScanFilterWhenEditorCloses));
        }
    }

    /// <summary>
    /// Single editor instance, created lazily by HandleCommandEditFilter and reused afterwards.
    /// IsShuttingDown closes it.
    /// </summary>
    private FilterEditorWindow? filterRuleEditorWindow;

    /// <summary>
    /// Turns a LicenseException from LicenseHelper.CheckFeature into an error shown over the main
    /// window plus a false return. Other exception types propagate to the caller.
    /// </summary>
    private static bool EnsureFeatureLicensed(string feature)
    {
        try
        {
            LicenseHelper.CheckFeature(feature, GlobalSettings.Instance.License);
        }
        catch (LicenseException exception)
        {
            LicenseHelper.ShowLicenseError(Application.Current.MainWindow, exception.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reuses one editor across calls. It is created on first use with the current on-top
    /// ownership, shown if hidden and restored if minimized. Its rule editor is refreshed before
    /// activation, so callers that just replaced FilterManager's filter, such as the principal-stat
    /// and preset handlers, see their new rules.
    /// </summary>
    private void HandleCommandEditFilter()
    {
        if (!EnsureFeatureLicensed("Filters"))
            return;

        if (filterRuleEditorWindow is null)
        {
            filterRuleEditorWindow = new(this)
            {
                Owner = KeepFilterWindowOnTop ? Application.Current.MainWindow : null,
            };
        }

        if (!filterRuleEditorWindow.IsVisible)
            filterRuleEditorWindow.Show();

        if (filterRuleEditorWindow.WindowState == WindowState.Minimized)
            filterRuleEditorWindow.WindowState = WindowState.Normal;

        filterRuleEditorWindow.RefreshRuleEditor();
        filterRuleEditorWindow.Activate();
    }

    /// <summary>
    /// Skipped in the designer. A command-line run executes the startup actions immediately. An
    /// interactive run defers them 250 ms on a Background-priority timer, which lets the dispatcher
    /// finish higher-priority work such as layout first. The timer stops itself on its first tick,
    /// so the actions run once.
    /// </summary>
    private void ScheduleStartupActions()
    {
        if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            return;

        if (StartupState.Instance.IsCommandLineRun)
        {
            RunStartupActions();
            return;
        }

        var startupTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = new(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: 250),
        };
        startupTimer.Tick += (_, _) =>
        {
            startupTimer.Stop();
            RunStartupActions();
        };
        startupTimer.Start();
    }

    /// <summary>
    /// Lets the scan coordinator process with false first. Then, for an interactive run with no
    /// startup project and auto-reload enabled, it reopens the last project and rebinds.
    /// </summary>
    private void RunStartupActions()
    {
        GetScanCoordinator().Process(false);

        if (!StartupState.Instance.HasStartupProject && !StartupState.Instance.IsCommandLineRun && GlobalSettings.Instance.AutoReloadLastProject)
        {
            Project.Instance.LoadLastProject();
            Rebind();
        }
    }

    /// <summary>
    /// Notifies listeners of a new scan result, then asks the first root folder node to refresh its
    /// display. With no root nodes, only the message is sent.
    /// </summary>
    private void RebindAfterScan()
    {
        WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ScanResult"));

        if (FolderNodes.Count <= 0)
            return;

        var rootNode = FolderNodes.First();
        rootNode.NotifyDisplayChanged(true);
    }

    /// <summary>
    /// Ignored during a scan. It switches to the folder view first, then pushes FilterManager's
    /// active filter into ReportContext and refreshes every view while the BusyScope is alive.
    /// </summary>
    public void ApplyCurrentFilter()
    {
        if (IsRunning)
            return;

        ViewNavigator.Instance.SelectView(NavigationKind.Folder);

        using var busy = new BusyScope();

        ReportContext.Instance.SetFilter(FilterManager.Instance.ActiveFilter);
        RefreshAllViews();
    }

    /// <summary>
    /// Clear the post-scan filter.
    /// </summary>
    private void HandleResetPostScanFilter()
    {
        if (IsRunning)
            return;

        // When the active filter has no scan filter rule there is nothing to clear, so no
        // confirmation is shown.
        if (!FilterRuleGroup.IsScanFilterRulePresent(FilterManager.Instance.ActiveFilter))
            return;

        // A null dialog service counts as confirmation; only an explicit cancel (false) aborts.
        if (Dialogs?.ShowOkCancel(DialogStrings.ClearPostScanFilterConfirm, null) == false)
            return;

        FilterManager.Instance.ClearSelection();
        ReportContext.Instance.ClearPostScanFilter();

        RefreshAllViews();

        // The editor, if it has been opened, is refreshed so it no longer shows the cleared
        // selection.
        filterRuleEditorWindow?.RefreshRuleEditor();
    }

    /// <summary>
    /// Clear already selected filters.
    /// </summary>
    private void HandleClearAppliedFilters()
    {
        if (IsRunning)
            return;

        // Unlike the reset handler, this clears the post-scan filter without confirmation and
        // leaves FilterManager's selection in place.
        using var busy = new BusyScope();

        ReportContext.Instance.ClearPostScanFilter();

        RefreshAllViews();
    }

    /// <summary>
    /// Re-sends the group-member and result/error-log messages and re-raises the four collection
    /// bindings, then rebinds the root node. RaiseStatePropertiesChanged(true) starts a recount
    /// through the background path of UpdateDataCounts, because neither change flag is set.
    /// </summary>
    public void RefreshAllViews()
    {
        WeakReferenceMessenger.Default.Send(new GroupMembersToggleMessage(ShowPermissionsTableGroupMembers));
        WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ScanResult"));
        WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ErrorLog"));
        OnPropertyChanged(nameof(FolderNodes));
        OnPropertyChanged(nameof(Principals));
        OnPropertyChanged(nameof(ShareSecurityEntries));
        OnPropertyChanged(nameof(OwnersCollectionView));
        RebindAfterScan();
        RaiseStatePropertiesChanged(true);
    }

    /// <summary>
    /// The most recently selected folder. UpdateDataCounts reads it for the snapshot, and
    /// CalculateSelectedFolderSubfolderCountAsync compares against it to discard stale results.
    /// </summary>
    private FolderNode? selectedFolderToScan;

    /// <summary>
    /// The counts are zeroed and raised at once, so the previous folder's numbers never show
    /// against the new selection. They are recalculated only when no scan is running. This is an
    /// async void handler, so any exception is swallowed here rather than reaching the dispatcher.
    /// </summary>
    private async void ShowTreeMapAndListSelectedFolderAsync(FolderNode? node)
    {
        try
        {
            selectedFolderToScan = node;

            SelectedFolderFullSubfolderCount = 0;
            SelectedFolderNonInheritingCount = 0;
            SelectedFolderImmediateNonInheritingCount = 0;
            RaiseSelectedFolderCountsChanged();

            if (node is null)
                return;

            if (IsNotRunning)
                await CalculateSelectedFolderSubfolderCountAsync();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Captures the node before awaiting. If another selection arrives while Task.Run is still
    /// counting, the reference check drops the stale result. For example, select A, then select B
    /// before A's count finishes: A's triple is discarded and only B's is applied.
    /// </summary>
    private async Task CalculateSelectedFolderSubfolderCountAsync()
    {
        var node = selectedFolderToScan;
        if (node is null)
            return;

        var (full, nonInheriting, immediateNonInheriting) = await Task.Run(() =>
        {
            // One pool task computes all three values: CountSubfolders with false, CountSubfolders
            // with true, and the immediate non-inheriting count.
            return (node.CountSubfolders(false), node.CountSubfolders(true), node.NonInheritingSubFolderCount);
        });

        if (ReferenceEquals(selectedFolderToScan, node))
        {
            SelectedFolderFullSubfolderCount = full;
            SelectedFolderNonInheritingCount = nonInheriting;
            SelectedFolderImmediateNonInheritingCount = immediateNonInheriting;
            RaiseSelectedFolderCountsChanged();
        }
    }

    private void RaiseSelectedFolderCountsChanged()
    {
        OnPropertyChanged(nameof(SelectedFolderFullSubfolderCount));
        OnPropertyChanged(nameof(SelectedFolderNonInheritingCount));
        OnPropertyChanged(nameof(SelectedFolderImmediateNonInheritingCount));
    }

    /// <summary>
    /// With refreshCounts set, it first calls UpdateDataCounts(false, false, true), which starts a
    /// background recount and calls back here with false. The false path only raises the eight
    /// count properties, so the calls do not recurse.
    /// </summary>
    public void RaiseStatePropertiesChanged(bool refreshCounts)
    {
        if (refreshCounts)
            UpdateDataCounts(false, false, true);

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
    /// Static and reads no view-model fields; the group-member flag and the folder are passed in as
    /// values captured by the caller. The three selected-folder figures stay zero when no folder is
    /// given.
    /// </summary>
    private static ViewStatistics CaptureViewStatistics(bool showGroupMembers, FolderNode? folderNode)
    {
        var counts = ReportContext.Instance.GetSubtreeCounts(showGroupMembers);
        long selectedFull = 0;
        long selectedNonInheriting = 0;
        int selectedImmediateNonInheriting = 0;

        if (folderNode != null)
        {
            var totals = folderNode.GetSubtreeTotals();
            selectedFull = totals.VisibleFolderCount();
            selectedNonInheriting = totals.NonInheritingFolderCount();
            selectedImmediateNonInheriting = folderNode.NonInheritingSubFolderCount;
        }

        // Hidden permissions are entries minus permissions; for example, 120 entries with 95
        // permissions gives 25. OwnerFileCount sums the Count of every file type across all
        // owners; for example, owners with counts {3, 4} and {5} give 12.
        return new ViewStatistics
        {
            FolderNodeCount = counts.FolderCount(),
            FileNodeCount = ReportContext.Instance.FileNodeCount,
            VisiblePermissionsCount = counts.VisiblePermissionsCount,
            HiddenPermissionsCount = counts.EntryCount() - counts.PermissionCount(),
            PrincipalCount = ReportContext.Instance.PrincipalProvider.GetPrincipals(false).Count,
            OwnerCount = ReportContext.Instance.Owners.Count,
            OwnerFileCount = ReportContext.Instance.Owners.Sum(
                static owner => owner.FileTypeList.Values.Sum(
                static fileTypeData => fileTypeData.Count)),
            SharePermissionsCount = ReportContext.Instance.ShareSecurityEntries.Count,
            SelectedFolderFullSubfolderCount = selectedFull,
            SelectedFolderNonInheritingCount = selectedNonInheriting,
            SelectedFolderImmediateNonInheritingCount = selectedImmediateNonInheriting,
        };
    }

    /// <summary>
    /// Assigns through the private setters, which raise nothing, and then raises every count
    /// notification in one batch. The background path of UpdateDataCounts calls this through the UI
    /// dispatcher.
    /// </summary>
    private void ApplyViewStatistics(ViewStatistics stats)
    {
        FolderNodeCount = stats.FolderNodeCount;
        FileNodeCount = stats.FileNodeCount;
        VisiblePermissionsCount = stats.VisiblePermissionsCount;
        HiddenPermissionsCount = stats.HiddenPermissionsCount;
        PrincipalCount = stats.PrincipalCount;
        OwnerCount = stats.OwnerCount;
        OwnerFileCount = stats.OwnerFileCount;
        SharePermissionsCount = stats.SharePermissionsCount;
        SelectedFolderFullSubfolderCount = stats.SelectedFolderFullSubfolderCount;
        SelectedFolderNonInheritingCount = stats.SelectedFolderNonInheritingCount;
        SelectedFolderImmediateNonInheritingCount = stats.SelectedFolderImmediateNonInheritingCount;

        RaiseSelectedFolderCountsChanged();
        RaiseStatePropertiesChanged(false);
    }

    /// <summary>
    /// A flag holding 0 or 1, taken with Interlocked.CompareExchange. While it is 1, further
    /// background recounts are skipped rather than queued. Each exit of the background path resets
    /// it to 0: a capture failure, a missing dispatcher, or the finally block after
    /// ApplyViewStatistics.
    /// </summary>
    private int selectedFolderCountRefreshIsRunning;

    /// <summary>
    /// Central refresh. When scanStateChanged or resultsChanged is set, it raises the scan-state
    /// and collection bindings and recounts synchronously. With neither flag set, as on progress
    /// ticks or the group-member toggle, only the status texts are raised here and the recount runs
    /// on a pool thread. The operator | on two plain booleans evaluates both sides and gives the
    /// same result as ||.
    /// </summary>
    private void UpdateDataCounts(bool scanStateChanged, bool resultsChanged, bool refreshCounts)
    {
        if (scanStateChanged | resultsChanged)
        {
            OnPropertyChanged(nameof(HasData));
            OnPropertyChanged(nameof(IsNotRunning));
            OnPropertyChanged(nameof(TrialOfferVisibility));
            OnPropertyChanged(nameof(IsRunning));
            OnPropertyChanged(nameof(ProgressBarVisibility));
            OnPropertyChanged(nameof(IsWelcomeVisible));
            OnPropertyChanged(nameof(FolderNodes));
            OnPropertyChanged(nameof(Principals));
            OnPropertyChanged(nameof(ShareSecurityEntries));
            OnPropertyChanged(nameof(OwnersCollectionView));
            OnPropertyChanged(nameof(IsProjectDirtyAndIdle));
            OnPropertyChanged(nameof(IsWaitingForResults));
        }

        OnPropertyChanged(nameof(StatusBarText));
        OnPropertyChanged(nameof(ElapsedTime));
        OnPropertyChanged(nameof(ErrorCount));
        OnPropertyChanged(nameof(HasErrors));
        OnPropertyChanged(nameof(ScanFilterStatus));

        if (refreshCounts)
        {
            // Both values are read on the calling thread, so the pool task works from copies taken
            // before it starts.
            var showGroupMembers = ShowPermissionsTableGroupMembers;
            var folderNode = selectedFolderToScan;

            if (scanStateChanged | resultsChanged)
            {
                ApplyViewStatistics(CaptureViewStatistics(showGroupMembers, folderNode));
            }
            else if (Interlocked.CompareExchange(ref selectedFolderCountRefreshIsRunning, value: 1, comparand: 0) == 0)
            {
                // The dispatcher is captured before leaving the UI thread. Application.Current can
                // be null, and then the computed statistics are dropped.
                var dispatcher = Application.Current?.Dispatcher;

                _ = Task.Run(() =>
                {
                    ViewStatistics stats;
                    try
                    {
                        stats = CaptureViewStatistics(showGroupMembers, folderNode);
                    }
                    catch
                    {
                        _ = Interlocked.Exchange(ref selectedFolderCountRefreshIsRunning, value: 0);
                        // The flag is released before rethrowing. The exception stays in the
                        // discarded task.
                        throw;
                    }

                    if (dispatcher is null)
                    {
                        _ = Interlocked.Exchange(ref selectedFolderCountRefreshIsRunning, value: 0);
                        return;
                    }

                    // Applied at ContextIdle priority, so the update waits behind input and
                    // rendering work.
                    dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            try
                            {
                                ApplyViewStatistics(stats);
                            }
                            finally
                            {
                                _ = Interlocked.Exchange(ref selectedFolderCountRefreshIsRunning, value: 0);
                            }
                        }),
                        DispatcherPriority.ContextIdle);
                });
            }
        }

        RaiseStatePropertiesChanged(false);

        // While the tree map is visible, ScannedString is raised on every call; otherwise it is
        // raised only on state or result changes.
        if (TreeMapVisible | resultsChanged | scanStateChanged)
        {
            OnPropertyChanged(nameof(ScannedString));
        }

        // Only a results change tells the other views to reload group members, the error log and
        // the result set.
        if (resultsChanged)
        {
            WeakReferenceMessenger.Default.Send(new GroupMembersToggleMessage(ShowPermissionsTableGroupMembers));
            WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ErrorLog"));
            WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ScanResultsChanged"));
        }
    }

    /// <summary>
    /// Skipped when update checks are disabled, when the session is not interactive, or when a
    /// debugger is attached.
    /// </summary>
    private void TryCheckForUpdates()
    {
        if (!GlobalSettings.Instance.EnableAutoUpdateChecks || !Environment.UserInteractive || Debugger.IsAttached)
            return;

        CheckForUpdatesAsync();
    }

    /// <summary>
    /// Started fire-and-forget from the constructor. Any failure, including a network error, is
    /// swallowed and leaves the banner hidden. The stored proxy password is decrypted only to pass
    /// it to the version query.
    /// </summary>
    private async void CheckForUpdatesAsync()
    {
        try
        {
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var latestVersion = await VersionHelper.GetLatestVersion(
                CancellationToken.None,
                GlobalSettings.Instance.EnableWebProxy,
                GlobalSettings.Instance.ProxyAddress,
                GlobalSettings.Instance.ProxyServerPort,
                GlobalSettings.Instance.ProxyUsername,
                CryptoHelper.DecryptString(GlobalSettings.Instance.ProxyPasswordEncrypted));

            // Nothing is shown if the running version is current, or if shutdown has started by
            // the time the query returns.
            if (currentVersion < latestVersion && !IsShuttingDown)
            {
                try
                {
                    var licenseInfo = new LicenseInfo(GlobalSettings.Instance.License, false, false);
                    // The upgrade is free when the license is a free one or the new major version
                    // equals the licensed major. For example, licensed for 5 with latest 5.2 gives
                    // free, while latest 6.0 gives paid. If the license cannot be read, the
                    // upgrade is treated as free.
                    IsNewVersionUpgradeFree = licenseInfo.IsFreeLicense || latestVersion.Major == licenseInfo.MajorVersionLicensed;
                }
                catch (Exception exception) when (exception is not OutOfMemoryException)
                {
                    IsNewVersionUpgradeFree = true;
                }

                // Set after the free flag, so the banner appears with its final texts.
                IsNewVersionAvailable = true;
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void HandleCloseUpdatePanel()
    {
        IsNewVersionAvailable = false;
    }

    /// <summary>
    /// A free upgrade opens the download page. A paid one opens the upgrade page with the license
    /// key appended as the key query parameter. A failed browser launch shows a fallback error.
    /// </summary>
    private void HandleNewVersionInfo()
    {
        if (IsNewVersionUpgradeFree)
        {
            if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteDownload))
            {
                ErrorFallback.ShowUnableToLaunchBrowserError();
                return;
            }
        }
        else
        {
            var licenseKey = GlobalSettings.Instance.License.LicenseKey;
            if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteUpgradeLicense + "?key=" + licenseKey))
                ErrorFallback.ShowUnableToLaunchBrowserError();
        }
    }

    /// <summary>
    /// Immutable snapshot passed from CaptureViewStatistics to ApplyViewStatistics. It lets the
    /// counts be gathered on a pool thread and assigned on the UI thread in one step.
    /// </summary>
    private readonly record struct ViewStatistics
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
