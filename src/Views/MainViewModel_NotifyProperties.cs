/*
 * Bindable properties for the main window. Most read live from singletons such as ReportContext,
 * AnalysisRunner, Project, Logger and ViewNavigator and raise nothing themselves, so other parts
 * of the class raise their names after changes. The count properties are fields with private
 * setters that raise no notification. ApplyViewStatistics fills them and then raises them in one
 * batch.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;

// ReSharper disable StringLiteralTypo

namespace Views;

public sealed partial class MainViewModel
{
    private bool isShuttingDown;
    /// <summary>
    /// Setting it to true closes the filter editor, if any, and ignores errors from closing.
    /// CheckForUpdatesAsync and ShowErrorNotification read it to stay quiet during shutdown.
    /// </summary>
    public bool IsShuttingDown
    {
        get => isShuttingDown;
        set
        {
            isShuttingDown = value;
            if (value)
            {
                LanguageUtils.IgnoreErrors(() => filterRuleEditorWindow?.Close());
            }
        }
    }

    public IList<FolderNode> FolderNodes => ReportContext.Instance.RootFolderNodes;

    public IList<SecurityPrincipalDetails> Principals => ReportContext.Instance.PrincipalProvider.GetPrincipals(false);

    public IList<ShareSecurityEntry> ShareSecurityEntries => ReportContext.Instance.ShareSecurityEntries;

    /// <summary>
    /// Returns the shared default view of Owners, so every read clears and re-adds the ascending
    /// Name sort on that same view.
    /// </summary>
    public ICollectionView OwnersCollectionView
    {
        get
        {
            var cv = CollectionViewSource.GetDefaultView(ReportContext.Instance.Owners);
            cv.SortDescriptions.Clear();
            cv.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            return cv;
        }
    }

    public string AnalysisInProgress => StatusStrings.AnalysisInProgress;

    private bool isImporting;
    /// <summary>
    /// A plain flag with no notification; Import raises IsNotRunning around it.
    /// </summary>
    public bool IsImporting
    {
        get => isImporting;
        set => isImporting = value;
    }

    public bool IsNotRunning => !IsRunning;
    /// <summary>
    /// Read live from AnalysisRunner. UpdateDataCounts raises this and the properties derived from
    /// it when the scan state changes.
    /// </summary>
    public bool IsRunning => AnalysisRunner.Instance.IsRunning;

    public bool HasData => ReportContext.Instance.HasData;
    private readonly IReadOnlyList<NavigationPreset> navigationPresets = NavigationPreset.Build();

    public IReadOnlyList<NavigationPreset> NavigationPresets => navigationPresets;

    private NavigationPreset? selectedNavigationPreset;
    /// <summary>
    /// CanNavigate depends on the selection, so it is raised only when SetProperty reports a
    /// change.
    /// </summary>
    public NavigationPreset? SelectedNavigationPreset
    {
        get => selectedNavigationPreset;
        set
        {
            if (SetProperty(ref selectedNavigationPreset, value))
            {
                OnPropertyChanged(nameof(CanNavigate));
            }
        }
    }

    public bool CanNavigate => HasData && SelectedNavigationPreset is not null;

    /// <summary>
    /// When idle the text is Ready. While running, a cancel request takes precedence. Otherwise a
    /// non-zero LastCompletedScanStep is formatted into the analysing text, for example step 3, and
    /// step 0 shows the finalizing text.
    /// </summary>
    public string StatusBarText
    {
        get
        {
            if (IsNotRunning)
                return StatusStrings.Ready;

            return AnalysisRunner.Instance.CancelWasRequested
                ? StatusStrings.CancellingPleaseWait
                : AnalysisRunner.Instance.LastCompletedScanStep != 0 ? string.Format(StatusStrings.AnalyzingPaths, AnalysisRunner.Instance.LastCompletedScanStep) : StatusStrings.FinalizingAnalysis;
        }
    }

    /// <summary>
    /// Folder and file counts use N0 grouping; for example, 1234567 becomes 1,234,567 under an
    /// English culture.
    /// </summary>
    public string ScannedString
    {
        get
        {
            var size = WindowsApi.GetFileSizeString(ReportContext.Instance.TotalSize);
            long folders = ReportContext.Instance.ScannedFolderCount;
            long files = ReportContext.Instance.ScannedFileCount;
            return string.Format(StatusStrings.ScannedSummary, folders.ToString("N0"), files.ToString("N0"), size);
        }
    }

    private bool showPermissionsTableGroupMembers;
    /// <summary>
    /// A change triggers the background recount, since the subtree counts take the flag as input.
    /// It also tells the grids through GroupMembersToggleMessage.
    /// </summary>
    public bool ShowPermissionsTableGroupMembers
    {
        set
        {
            if (value == showPermissionsTableGroupMembers)
                return;

            showPermissionsTableGroupMembers = value;
            OnPropertyChanged(nameof(ShowPermissionsTableGroupMembers));
            UpdateDataCounts(false, false, true);
            WeakReferenceMessenger.Default.Send(new GroupMembersToggleMessage(value));
        }
        get => showPermissionsTableGroupMembers;
    }

    private bool isDarkTheme = ThemeSettings.Instance.IsDark;
    /// <summary>
    /// The initial value is read from ThemeSettings at construction, and changes are written back
    /// there.
    /// </summary>
    public bool IsDarkTheme
    {
        set
        {
            if (value == isDarkTheme)
                return;

            isDarkTheme = value;
            ThemeSettings.Instance.IsDark = isDarkTheme;
            OnPropertyChanged(nameof(IsDarkTheme));
            OnPropertyChanged(nameof(ScannedString));
        }
        get => isDarkTheme;
    }

    public int ErrorCount => Logger.Instance.LogEntries.Count;

    public bool HasErrors => Logger.Instance.LogEntries.Count > 0;

    public string ElapsedTime => DateTimeHelper.TimeSpanShortFormat(AnalysisRunner.Instance.ElapsedTime);

    public Visibility ProgressBarVisibility => !IsRunning ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// IsWelcomeVisible and IsWaitingForResults split the no-data state by whether a scan is
    /// running.
    /// </summary>
    public bool IsWelcomeVisible => !HasData && !IsRunning;

    public bool IsWaitingForResults => IsRunning && !HasData;

    public ObservableCollection<string> ObservableProjectPathHistory => ProjectHistory.Instance.ObservableHistory;

    public ObservableCollection<string> ObservableFilterPathHistory => FilterFileService.Instance.ObservableHistory;

    public bool IsPostScanFilterEngaged => ReportContext.Instance.IsPostScanFilterEngaged;

    public bool IsProjectFilterEngaged => ReportContext.Instance.IsProjectFilterEngaged;

    public bool IsAnyFilterEngaged => IsPostScanFilterEngaged || IsProjectFilterEngaged;

    public string ScanFilterStatus => ReportContext.Instance.ScanFilterStatus;

    /// <summary>
    /// ApplyViewStatistics writes these, and the selection handlers also write the three
    /// selected-folder counts. The private setters raise nothing, so each writer raises the names
    /// afterwards.
    /// </summary>
    private long folderNodeCount;
    public long FolderNodeCount
    {
        get => folderNodeCount;
        private set => folderNodeCount = value;
    }

    private int fileNodeCount;
    public int FileNodeCount
    {
        get => fileNodeCount;
        private set => fileNodeCount = value;
    }

    private int ownerCount;
    public int OwnerCount
    {
        get => ownerCount;
        private set => ownerCount = value;
    }

    private int principalCount;
    public int PrincipalCount
    {
        get => principalCount;
        private set => principalCount = value;
    }

    private long ownerFileCount;
    public long OwnerFileCount
    {
        get => ownerFileCount;
        private set => ownerFileCount = value;
    }

    private long visiblePermissionsCount;
    public long VisiblePermissionsCount
    {
        get => visiblePermissionsCount;
        private set => visiblePermissionsCount = value;
    }

    private long hiddenPermissionsCount;
    public long HiddenPermissionsCount
    {
        get => hiddenPermissionsCount;
        private set => hiddenPermissionsCount = value;
    }

    private int sharePermissionsCount;
    public int SharePermissionsCount
    {
        get => sharePermissionsCount;
        private set => sharePermissionsCount = value;
    }

    private long selectedFolderFullSubfolderCount;
    public long SelectedFolderFullSubfolderCount
    {
        get => selectedFolderFullSubfolderCount;
        private set => selectedFolderFullSubfolderCount = value;
    }

    private long selectedFolderNonInheritingCount;
    public long SelectedFolderNonInheritingCount
    {
        get => selectedFolderNonInheritingCount;
        private set => selectedFolderNonInheritingCount = value;
    }

    private int selectedFolderImmediateNonInheritingCount;
    public int SelectedFolderImmediateNonInheritingCount
    {
        get => selectedFolderImmediateNonInheritingCount;
        private set => selectedFolderImmediateNonInheritingCount = value;
    }

    public int GridPageSize => GlobalSettings.Instance.GridPageSize;

    public int GridPageNumericButtonCount => GlobalSettings.Instance.GridPageButtonNumericCount;

    public string FilePermissionsReportFilterSummary => Project.Instance.FilePermissionsReportFilterSummary;

    public string SharePermissionsReportFilterSummary => Project.Instance.SharePermissionsFilterSummary;

    public bool IsFolderViewSelected => ViewNavigator.Instance.SelectedView == NavigationKind.Folder;

    public bool IsFileViewSelected => ViewNavigator.Instance.SelectedView == NavigationKind.File;

    public bool IsPrincipalViewSelected => ViewNavigator.Instance.SelectedView == NavigationKind.Principal;

    public bool IsFileOwnerViewSelected => ViewNavigator.Instance.SelectedView == NavigationKind.Owner;

    public bool IsShareViewSelected => ViewNavigator.Instance.SelectedView == NavigationKind.Share;

    public bool IsProjectDirty => Project.Instance.IsDirty;

    /// <summary>
    /// True only when there are unsaved changes and no scan is running.
    /// </summary>
    public bool IsProjectDirtyAndIdle => IsProjectDirty && IsNotRunning;
}
