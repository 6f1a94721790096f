/*
 * Presents one Project's scan settings to a WPF settings window through bindable properties and
 * commands that read and write straight into that Project instance. Most setters compare against
 * the stored value, write it, and raise change notifications for the property and for any derived
 * property that depends on it, so the view stays in step. Collection commands change the project's
 * folder, exclusion and group-expand lists in place, opening modal dialogs (exclusion editor,
 * share picker, Active Directory object picker) and dropping duplicates before adding. Errors from
 * the directory picker are sent as Exception messages through WeakReferenceMessenger, while the
 * impersonation test reports through the dialog service. Passwords are held encrypted in the
 * project and decrypted only when read through this view model.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using PermissionsReporter.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using Tulpep.ActiveDirectoryObjectPicker;
using Views;

public sealed class ProjectSettingsViewModel : ViewModelBase
{
    /// <summary>
    /// Every setting property reads from and writes to this instance directly, with no copy, so
    /// edits reach the project as soon as a binding pushes them and nothing here offers a cancel or
    /// undo.
    /// </summary>
    private readonly Project _Project;
    private ProjectFolder? _SelectedProjectFolder;
    private RelayCommand? _UnCheckAllPrincipalExclusionsCommand;
    private RelayCommand? _CheckAllPrincipalExclusionsCommand;
    private Exclusion? _SelectedExclusion;
    private GroupExpandExclusion? _SelectedGroupExpandExclusion;

    /// <summary>
    /// Each command is bound to its handler before the project is stored, which is harmless because
    /// no handler runs until the view invokes a command after construction.
    /// </summary>
    public ProjectSettingsViewModel(Project project)
    {
        AddExclusionCommand = new RelayCommand(AddExclusion);
        EditExclusionCommand = new RelayCommand(EditExclusion);
        RemoveExclusionCommand = new RelayCommand(RemoveExclusion);
        CheckAllPrincipalExclusionsCommand = new RelayCommand(CheckAllPrincipalExclusions);
        UnCheckAllPrincipalExclusionsCommand = new RelayCommand(UnCheckAllPrincipalExclusions);
        CheckAllFoldersCommand = new RelayCommand(CheckAllFolders);
        UncheckAllFoldersCommand = new RelayCommand(UncheckAllFolders);
        AddFoldersCommand = new RelayCommand(AddFolders);
        // The help target comes from the resource table by numeric id and is passed as is to the
        // launcher.
        HelpCommand = new RelayCommand(() => { HelpLauncher.OpenHelpLink(ResourceStringLoader.GetString(401205891)); });
        TestImpersonationAuthCommand = new RelayCommand(TestImpersonationAuth);
        AddGroupExpandExclusionCommand = new RelayCommand(AddGroupExpandExclusion);
        RemoveGroupExpandExclusionCommand = new RelayCommand(RemoveGroupExpandExclusion);
        CheckAllGroupExpandExclusionsCommand = new RelayCommand(CheckAllGroupExpandExclusions);
        UncheckAllGroupExpandExclusionsCommand = new RelayCommand(UncheckAllGroupExpandExclusions);
        EditFolderCommand = new RelayCommand(EditFolder);
        MoveSelectedFolderUpCommand = new RelayCommand(MoveSelectedFolderUp);
        MoveSelectedFolderDownCommand = new RelayCommand(MoveSelectedFolderDown);
        _Project = project;
        // Nothing in this class sets CanSave back to false, so the window starts and stays savable
        // unless outside code changes it.
        CanSave = true;
    }

    public RelayCommand UnCheckAllPrincipalExclusionsCommand
    {
        get => _UnCheckAllPrincipalExclusionsCommand;
        set => _UnCheckAllPrincipalExclusionsCommand = value;
    }

    public RelayCommand CheckAllPrincipalExclusionsCommand
    {
        get => _CheckAllPrincipalExclusionsCommand;
        set => _CheckAllPrincipalExclusionsCommand = value;
    }

    /// <summary>
    /// Resolved from the application host on every access rather than cached; GetService returns
    /// null when no IDialogService is registered, which is why callers use the null-conditional
    /// operator.
    /// </summary>
    public static IDialogService MessageService => AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>();

    /// <summary>
    /// Each read builds a new ObservableCollection from the project's items, so adding to or
    /// removing from the returned collection leaves the project's list unchanged, although the
    /// toggle objects inside are the same references.
    /// </summary>
    public ObservableCollection<OverExposedSidToggle> FilePermissionsOverExposedSids
    {
        get => new(_Project.FilePermissionsOverExposedSids);
    }

    /// <summary>
    /// Derived flag for enabling the remove button; the SelectedGroupExpandExclusion setter raises
    /// its notification because it has no backing field of its own.
    /// </summary>
    public bool IsGroupExpandExclusionSelected => SelectedGroupExpandExclusion != null;

    public bool IsExclusionSelected => SelectedExclusion != null;

    public bool CanSave { get; set; }

    public ObservableDispatchedCollection<GroupExpandExclusion> GroupExpandExclusions => _Project.GroupExpandExclusions;

    public ObservableDispatchedCollection<ProjectFolder> Folders => _Project.Folders;

    public ObservableDispatchedCollection<Exclusion> Exclusions => _Project.Exclusions;

    public FilterRuleGroup FilterRuleGroup
    {
        get => _Project.ScanFilterRuleGroup;
        set
        {
            _Project.ScanFilterRuleGroup = value;
            OnPropertyChanged(nameof(FilterRuleGroup));
        }
    }

    public RelayCommand AddExclusionCommand { get; set; }

    public RelayCommand RemoveExclusionCommand { get; set; }

    public RelayCommand CheckAllFoldersCommand { get; set; }

    public RelayCommand UncheckAllFoldersCommand { get; set; }

    public RelayCommand AddFoldersCommand { get; set; }

    public RelayCommand EditFolderCommand { get; set; }

    public RelayCommand EditExclusionCommand { get; set; }

    public RelayCommand HelpCommand { get; set; }

    public RelayCommand TestImpersonationAuthCommand { get; set; }

    public RelayCommand AddGroupExpandExclusionCommand { get; set; }

    public RelayCommand RemoveGroupExpandExclusionCommand { get; set; }

    public RelayCommand CheckAllGroupExpandExclusionsCommand { get; set; }

    public RelayCommand UncheckAllGroupExpandExclusionsCommand { get; set; }

    public RelayCommand MoveSelectedFolderUpCommand { get; set; }

    public RelayCommand MoveSelectedFolderDownCommand { get; set; }

    public bool IsFolderSelected => SelectedProjectFolder != null;

    /// <summary>
    /// Raises IsFolderSelected as well, since that flag is computed from this value and would
    /// otherwise stay stale in the view.
    /// </summary>
    public ProjectFolder? SelectedProjectFolder
    {
        get => _SelectedProjectFolder;
        set
        {
            _SelectedProjectFolder = value;
            OnPropertyChanged(nameof(SelectedProjectFolder));
            OnPropertyChanged(nameof(IsFolderSelected));
        }
    }

    #region AccountExclusions
    /// <summary>
    /// Drives the edit and remove exclusion commands; both read this property and do nothing while
    /// it is null.
    /// </summary>
    public Exclusion? SelectedExclusion
    {
        get => _SelectedExclusion;
        set
        {
            _SelectedExclusion = value;
            OnPropertyChanged(nameof(IsExclusionSelected));
            OnPropertyChanged(nameof(SelectedExclusion));
        }
    }
    #endregion

    #region GroupExpandExclusions
    /// <summary>
    /// RemoveGroupExpandExclusion reads this selection, so it must point at an item of
    /// GroupExpandExclusions for the removal to have an effect.
    /// </summary>
    public GroupExpandExclusion? SelectedGroupExpandExclusion
    {
        get => _SelectedGroupExpandExclusion;
        set
        {
            _SelectedGroupExpandExclusion = value;
            OnPropertyChanged(nameof(IsGroupExpandExclusionSelected));
            OnPropertyChanged(nameof(SelectedGroupExpandExclusion));
        }
    }
    #endregion

    /// <summary>
    /// This and most of the settings below share one pattern: the getter reads the project field,
    /// and the setter writes and notifies only when the value differs, so reassigning the same
    /// value raises no event.
    /// </summary>
    public bool ProjectFilterEnabled
    {
        get => _Project.ProjectFilterEnabled;
        set
        {
            if (_Project.ProjectFilterEnabled != value)
            {
                _Project.ProjectFilterEnabled = value;
                OnPropertyChanged(nameof(ProjectFilterEnabled));
            }
        }
    }

    /// <summary>
    /// NetworkPathUser is notified as well, letting views that bind its enabled state or visibility
    /// to this switch refresh.
    /// </summary>
    public bool AuthNetworkPaths
    {
        get => _Project.AuthNetworkPaths;
        set
        {
            if (_Project.AuthNetworkPaths != value)
            {
                _Project.AuthNetworkPaths = value;
                OnPropertyChanged(nameof(AuthNetworkPaths));
                OnPropertyChanged(nameof(NetworkPathUser));
            }
        }
    }

    public string NetworkPathUser
    {
        get => _Project.NetworkPathUser;
        set
        {
            if (_Project.NetworkPathUser != value)
            {
                // The comparison uses the untrimmed input, but the stored value is trimmed; for
                // example "  admin " is stored as "admin" and the view is then told to reread it.
                _Project.NetworkPathUser = value.Trim();
                OnPropertyChanged(nameof(NetworkPathUser));
            }
        }
    }

    public bool InlineParentGroupExpansion
    {
        get => _Project.InlineParentGroupExpansion;
        set
        {
            if (_Project.InlineParentGroupExpansion != value)
            {
                _Project.InlineParentGroupExpansion = value;
                OnPropertyChanged(nameof(InlineParentGroupExpansion));
            }
        }
    }

    #region Exclusions
    public bool ExcludeSystemAccount
    {
        get => _Project.ExcludeSystemAccount;
        set
        {
            if (_Project.ExcludeSystemAccount != value)
            {
                _Project.ExcludeSystemAccount = value;
                OnPropertyChanged(nameof(ExcludeSystemAccount));
            }
        }
    }

    public bool ExcludeBuiltinAdministrators
    {
        get => _Project.ExcludeBuiltinAdministrators;
        set
        {
            if (_Project.ExcludeBuiltinAdministrators != value)
            {
                _Project.ExcludeBuiltinAdministrators = value;
                OnPropertyChanged(nameof(ExcludeBuiltinAdministrators));
            }
        }
    }

    public bool ExcludeCreatorOwnerGroup
    {
        get => _Project.ExcludeCreatorOwnerGroup;
        set
        {
            if (_Project.ExcludeCreatorOwnerGroup != value)
            {
                _Project.ExcludeCreatorOwnerGroup = value;
                OnPropertyChanged(nameof(ExcludeCreatorOwnerGroup));
            }
        }
    }

    public bool ExcludeTrustedInstaller
    {
        get => _Project.ExcludeTrustedInstaller;
        set
        {
            if (_Project.ExcludeTrustedInstaller != value)
            {
                _Project.ExcludeTrustedInstaller = value;
                OnPropertyChanged(nameof(ExcludeTrustedInstaller));
            }
        }
    }

    public bool ExcludeServiceAccounts
    {
        get => _Project.ExcludeServiceAccounts;
        set
        {
            if (_Project.ExcludeServiceAccounts != value)
            {
                _Project.ExcludeServiceAccounts = value;
                OnPropertyChanged(nameof(ExcludeServiceAccounts));
            }
        }
    }

    public bool ExcludeLocalNetworkServices
    {
        get => _Project.ExcludeLocalNetworkServices;
        set
        {
            if (_Project.ExcludeLocalNetworkServices != value)
            {
                _Project.ExcludeLocalNetworkServices = value;
                OnPropertyChanged(nameof(ExcludeLocalNetworkServices));
            }
        }
    }

    public bool ExcludeAppPackages
    {
        get => _Project.ExcludeAppPackages;
        set
        {
            if (_Project.ExcludeAppPackages != value)
            {
                _Project.ExcludeAppPackages = value;
                OnPropertyChanged(nameof(ExcludeAppPackages));
            }
        }
    }

    public bool ExpandPrimaryGroupMembers
    {
        get => _Project.ExpandPrimaryGroupMembers;
        set
        {
            if (_Project.ExpandPrimaryGroupMembers != value)
            {
                _Project.ExpandPrimaryGroupMembers = value;
                OnPropertyChanged(nameof(ExpandPrimaryGroupMembers));
            }
        }
    }

    /// <summary>
    /// The getter decrypts what the project holds and the setter encrypts the new text before
    /// storing it, so the project only ever keeps the encrypted form.
    /// </summary>
    public string NetworkPathPwd
    {
        get => CryptoHelper.DecryptString(_Project.NetworkPathPwd);
        set
        {
            if (_Project.NetworkPathPwd != value)
            {
                _Project.NetworkPathPwd = CryptoHelper.EncryptString(value);
                OnPropertyChanged(nameof(NetworkPathPwd));
            }
        }
    }

    /// <summary>
    /// GetNestedGroupMembers is notified too, because its getter also depends on this flag.
    /// </summary>
    public bool GetGroupMembers
    {
        get => _Project.GetGroupMembers;
        set
        {
            if (_Project.GetGroupMembers != value)
            {
                _Project.GetGroupMembers = value;
                OnPropertyChanged(nameof(GetGroupMembers));
                OnPropertyChanged(nameof(GetNestedGroupMembers));
            }
        }
    }

    /// <summary>
    /// Reads true only when both nested and plain group member retrieval are on; with
    /// GetGroupMembers false it reports false even if the stored nested flag is true, while the
    /// setter still writes the stored flag alone.
    /// </summary>
    public bool GetNestedGroupMembers
    {
        get
        {
            Project? project = _Project;
            return project != null && project.GetNestedGroupMembers && project.GetGroupMembers;
        }

        set
        {
            if (_Project.GetNestedGroupMembers != value)
            {
                _Project.GetNestedGroupMembers = value;
                OnPropertyChanged(nameof(GetNestedGroupMembers));
            }
        }
    }

    #endregion Exclusions

    #region FolderRuleSettings
    public bool SkipReparsePoints
    {
        get => _Project.SkipReparsePoints;
        set
        {
            if (_Project.SkipReparsePoints != value)
            {
                _Project.SkipReparsePoints = value;
                OnPropertyChanged(nameof(SkipReparsePoints));
            }
        }
    }

    public bool ExcludeSystemFolders
    {
        get => _Project.ExcludeSystemFolders;
        set
        {
            if (_Project.ExcludeSystemFolders != value)
            {
                _Project.ExcludeSystemFolders = value;
                OnPropertyChanged(nameof(ExcludeSystemFolders));
            }
        }
    }

    public bool ExcludeOffline
    {
        get => _Project.ExcludeOffline;
        set
        {
            if (_Project.ExcludeOffline != value)
            {
                _Project.ExcludeOffline = value;
                OnPropertyChanged(nameof(ExcludeOffline));
            }
        }
    }

    public bool ExcludeDfsLinks
    {
        get => _Project.ExcludeDfsLinks;
        set
        {
            if (_Project.ExcludeDfsLinks != value)
            {
                _Project.ExcludeDfsLinks = value;
                OnPropertyChanged(nameof(ExcludeDfsLinks));
            }
        }
    }

    public bool ExcludeVirtual
    {
        get => _Project.ExcludeVirtual;
        set
        {
            if (_Project.ExcludeVirtual != value)
            {
                _Project.ExcludeVirtual = value;
                OnPropertyChanged(nameof(ExcludeVirtual));
            }
        }
    }

    /// <summary>
    /// A null depth in the project means no depth limit and reads back here as 0. Setting any
    /// value, 0 included, while the depth is null stores a number and so switches
    /// ExcludeFoldersMaxDepth on.
    /// </summary>
    public int MaxFolderDepth
    {
        get => _Project.MaxFolderDepth ?? 0;
        set
        {
            if (_Project.MaxFolderDepth != value)
            {
                // Only the upper bound is enforced: 12000 is stored as 9999, while negative
                // numbers pass through unchanged.
                _Project.MaxFolderDepth = Math.Min(value, 9999);
                OnPropertyChanged(nameof(MaxFolderDepth));
                OnPropertyChanged(nameof(ExcludeFoldersMaxDepth));
            }
        }
    }

    public bool ShowExcludedFoldersInResults
    {
        get => _Project.ShowExcludedFoldersInResults;
        set
        {
            if (_Project.ShowExcludedFoldersInResults != value)
            {
                _Project.ShowExcludedFoldersInResults = value;
                OnPropertyChanged(nameof(ShowExcludedFoldersInResults));
            }
        }
    }

    /// <summary>
    /// Turning this on always resets the depth to 1 and turning it off clears the depth to null,
    /// even if the flag already had that state, so any previously typed depth is lost.
    /// </summary>
    public bool ExcludeFoldersMaxDepth
    {
        get => _Project.MaxFolderDepth != null;
        set
        {
            if (value == false)
            {
                _Project.MaxFolderDepth = null;
            }
            else
            {
                _Project.MaxFolderDepth = 1;
            }
            // The first notification uses a property name loaded from resources by id;
            // MaxFolderDepth follows because its displayed value changes with every toggle.
            OnPropertyChanged(ResourceStringLoader.GetString(401189658));
            OnPropertyChanged(nameof(MaxFolderDepth));
        }
    }

    #endregion FolderRuleSettings

    #region FileOwnerRuleSettings

    public bool EnableFileOwnerReport
    {
        get => _Project.EnableFileOwnerReport;
        set
        {
            if (_Project.EnableFileOwnerReport != value)
            {
                _Project.EnableFileOwnerReport = value;
                OnPropertyChanged(nameof(EnableFileOwnerReport));
            }
        }
    }

    #endregion FileOwnerRuleSettings

    #region FilePermsRuleSettings

    public bool EnableFilePermissionsReport
    {
        get => _Project.EnableFilePermissionsReport;
        set
        {
            if (_Project.EnableFilePermissionsReport != value)
            {
                _Project.EnableFilePermissionsReport = value;
                OnPropertyChanged(nameof(EnableFilePermissionsReport));
                OnPropertyChanged(nameof(EnableFilePermsCompareOptions));
            }
        }
    }

    /// <summary>
    /// Computed only; the three setters it depends on (the report switch and both parent
    /// comparisons) each raise its notification. For example, with the report on and only "greater
    /// than parent" checked it is true, and clearing that box makes it false.
    /// </summary>
    public bool EnableFilePermsCompareOptions => EnableFilePermissionsReport && (FilePermissionsIncludeLessThanParent || FilePermissionsIncludeGreaterThanParent);

    public bool FilePermissionsIncludeNonInheriting
    {
        get => _Project.FilePermissionsIncludeNonInheriting;
        set
        {
            if (_Project.FilePermissionsIncludeNonInheriting != value)
            {
                _Project.FilePermissionsIncludeNonInheriting = value;
                OnPropertyChanged(nameof(FilePermissionsIncludeNonInheriting));
            }
        }
    }

    public bool FilePermissionsIncludeOverExposed
    {
        get => _Project.FilePermissionsIncludeOverExposed;
        set
        {
            if (_Project.FilePermissionsIncludeOverExposed != value)
            {
                _Project.FilePermissionsIncludeOverExposed = value;
                OnPropertyChanged(nameof(FilePermissionsIncludeOverExposed));
            }
        }
    }

    public bool FilePermissionsIncludeGreaterThanParent
    {
        get => _Project.FilePermissionsIncludeGreaterThanParent;
        set
        {
            if (_Project.FilePermissionsIncludeGreaterThanParent != value)
            {
                _Project.FilePermissionsIncludeGreaterThanParent = value;
                OnPropertyChanged(nameof(FilePermissionsIncludeGreaterThanParent));
                OnPropertyChanged(nameof(EnableFilePermsCompareOptions));
            }
        }
    }

    public bool FilePermissionsIncludeLessThanParent
    {
        get => _Project.FilePermissionsIncludeLessThanParent;
        set
        {
            if (_Project.FilePermissionsIncludeLessThanParent != value)
            {
                _Project.FilePermissionsIncludeLessThanParent = value;
                OnPropertyChanged(nameof(FilePermissionsIncludeLessThanParent));
                OnPropertyChanged(nameof(EnableFilePermsCompareOptions));
            }
        }
    }

    public bool FilePermissionsCompareAllowDeny
    {
        get => _Project.FilePermissionsCompareAllowDeny;
        set
        {
            if (_Project.FilePermissionsCompareAllowDeny != value)
            {
                _Project.FilePermissionsCompareAllowDeny = value;
                OnPropertyChanged(nameof(FilePermissionsCompareAllowDeny));
            }
        }
    }

    public bool FilePermissionsCompareInherited
    {
        get => _Project.FilePermissionsCompareInherited;
        set
        {
            if (_Project.FilePermissionsCompareInherited != value)
            {
                _Project.FilePermissionsCompareInherited = value;
                OnPropertyChanged(nameof(FilePermissionsCompareInherited));
            }
        }
    }

    public bool FilePermissionsCompareRights
    {
        get => _Project.FilePermissionsCompareRights;
        set
        {
            if (_Project.FilePermissionsCompareRights != value)
            {
                _Project.FilePermissionsCompareRights = value;
                OnPropertyChanged(nameof(FilePermissionsCompareRights));
            }
        }
    }

    public bool FilePermissionsTrackDiffs
    {
        get => _Project.FilePermissionsTrackDiffs;
        set
        {
            if (_Project.FilePermissionsTrackDiffs != value)
            {
                _Project.FilePermissionsTrackDiffs = value;
                OnPropertyChanged(nameof(FilePermissionsTrackDiffs));
            }
        }
    }

    public string ShareReportHosts
    {
        get => _Project.ShareReportHosts;
        set
        {
            if (_Project.ShareReportHosts != value)
            {
                _Project.ShareReportHosts = value;
                OnPropertyChanged(nameof(ShareReportHosts));
            }
        }
    }

    public string ShareReportDomains
    {
        get => _Project.ShareReportDomains;
        set
        {
            if (_Project.ShareReportDomains != value)
            {
                _Project.ShareReportDomains = value;
                OnPropertyChanged(nameof(ShareReportDomains));
            }
        }
    }

    public bool ShareReportUseWmi
    {
        get => _Project.ShareReportUseWmi;
        set
        {
            if (_Project.ShareReportUseWmi != value)
            {
                _Project.ShareReportUseWmi = value;
                OnPropertyChanged(nameof(ShareReportUseWmi));
            }
        }
    }

    public Project.SharePermissionsFilterOption SharePermissionsFilter
    {
        get => _Project.SharePermissionsFilter;
        set
        {
            if (_Project.SharePermissionsFilter != value)
            {
                _Project.SharePermissionsFilter = value;
                OnPropertyChanged(nameof(SharePermissionsFilter));
            }
        }
    }

    public bool FilePermissionsExcludeSystemFiles
    {
        get => _Project.FilePermissionsExcludeSystemFiles;
        set
        {
            if (_Project.FilePermissionsExcludeSystemFiles != value)
            {
                _Project.FilePermissionsExcludeSystemFiles = value;
                OnPropertyChanged(nameof(FilePermissionsExcludeSystemFiles));
            }
        }
    }

    public bool FilePermissionsExcludeHiddenFiles
    {
        get => _Project.FilePermissionsExcludeHiddenFiles;
        set
        {
            if (_Project.FilePermissionsExcludeHiddenFiles != value)
            {
                _Project.FilePermissionsExcludeHiddenFiles = value;
                OnPropertyChanged(nameof(FilePermissionsExcludeHiddenFiles));
            }
        }
    }

    public bool FilePermissionsExcludeTemporaryFiles
    {
        get => _Project.FilePermissionsExcludeTemporaryFiles;
        set
        {
            if (_Project.FilePermissionsExcludeTemporaryFiles != value)
            {
                _Project.FilePermissionsExcludeTemporaryFiles = value;
                OnPropertyChanged(nameof(FilePermissionsExcludeTemporaryFiles));
            }
        }
    }

    public bool FilePermissionsExcludeByExtension
    {
        get => _Project.FilePermissionsExcludeByExtension;
        set
        {
            if (_Project.FilePermissionsExcludeByExtension != value)
            {
                _Project.FilePermissionsExcludeByExtension = value;
                OnPropertyChanged(nameof(FilePermissionsExcludeByExtension));
            }
        }
    }

    /// <summary>
    /// Also raises FilePermissionsExcludedExtensionsCount, whose value the project supplies and
    /// which the view must reread after the text changes.
    /// </summary>
    public string FilePermissionsExcludedExtensionsText
    {
        get => _Project.FilePermissionsExcludedExtensions;
        set
        {
            if (_Project.FilePermissionsExcludedExtensions != value)
            {
                _Project.FilePermissionsExcludedExtensions = value;
                OnPropertyChanged(nameof(FilePermissionsExcludedExtensionsText));
                OnPropertyChanged(nameof(FilePermissionsExcludedExtensionsCount));
            }
        }
    }

    public int FilePermissionsExcludedExtensionsCount => _Project.FilePermissionsExcludedExtensionsCount;

    public int FilePermissionsMaxEntries
    {
        get => _Project.FilePermissionsMaxEntries;
        set
        {
            if (_Project.FilePermissionsMaxEntries != value)
            {
                _Project.FilePermissionsMaxEntries = value;
                OnPropertyChanged(nameof(FilePermissionsMaxEntries));
            }
        }
    }

    public bool TreeMapPreferSizeMetric
    {
        get => _Project.TreeMapPreferSizeMetric;
        set
        {
            if (_Project.TreeMapPreferSizeMetric != value)
            {
                _Project.TreeMapPreferSizeMetric = value;
                OnPropertyChanged(nameof(TreeMapPreferSizeMetric));
            }
        }
    }

    /// <summary>
    /// The comparison runs on the raw input and the clamp runs afterwards: 0 is stored as 1 and
    /// 5000 as 999, so a stored 999 still gets rewritten and notified when 5000 is entered.
    /// </summary>
    public int TreeMapChildGranularity
    {
        get => _Project.TreeMapChildGranularity;
        set
        {
            if (_Project.TreeMapChildGranularity != value)
            {
                _Project.TreeMapChildGranularity = Math.Clamp(value, 1, 999);
                OnPropertyChanged(nameof(TreeMapChildGranularity));
            }
        }
    }

    #endregion FilePermsRuleSettings

    #region ImpersonationSettings

    /// <summary>
    /// Besides its own name, the setter raises a second notification whose property name comes from
    /// the resource table, the same one raised when the user account changes.
    /// </summary>
    public bool UseImpersonation
    {
        get => _Project.UseImpersonation;
        set
        {
            if (_Project.UseImpersonation != value)
            {
                _Project.UseImpersonation = value;
                OnPropertyChanged(nameof(UseImpersonation));
                OnPropertyChanged(ResourceStringLoader.GetString(401189001));
            }
        }
    }

    public bool ImpersonateNewCredentials
    {
        get => _Project.ImpersonateNewCredentials;
        set
        {
            if (_Project.ImpersonateNewCredentials != value)
            {
                _Project.ImpersonateNewCredentials = value;
                OnPropertyChanged(nameof(ImpersonateNewCredentials));
            }
        }
    }

    public string ImpersonationUserAccount
    {
        get
        {
            if (string.IsNullOrEmpty(_Project.ImpersonationUserAccount))
            {
                _Project.ImpersonationUserAccount = Environment.UserDomainName + "\\" + Environment.UserName;
            }

            return _Project.ImpersonationUserAccount;
        }

        set
        {
            if (_Project.ImpersonationUserAccount != value)
            {
                _Project.ImpersonationUserAccount = value;
                OnPropertyChanged(ResourceStringLoader.GetString(401189001));
                OnPropertyChanged(nameof(ImpersonationUserAccount));
            }
        }
    }

    /// <summary>
    /// Same encrypt-on-write and decrypt-on-read scheme as NetworkPathPwd; TestImpersonationAuth
    /// reads the plain text through this getter.
    /// </summary>
    public string ImpersonationPassword
    {
        get => CryptoHelper.DecryptString(_Project.ImpersonationPassword);
        set
        {
            if (_Project.ImpersonationPassword != value)
            {
                _Project.ImpersonationPassword = CryptoHelper.EncryptString(value);
                OnPropertyChanged(nameof(ImpersonationPassword));
            }
        }
    }

    #endregion ImpersonationSettings

    private void UnCheckAllPrincipalExclusions()
    {
        ToggleSystemPrincipalExclusions(false);
    }

    private void CheckAllPrincipalExclusions()
    {
        ToggleSystemPrincipalExclusions(true);
    }

    /// <summary>
    /// Goes through the public properties rather than the project fields, so each of the seven
    /// flags raises its own notification only if it actually changes; ExpandPrimaryGroupMembers and
    /// the group member options are left alone.
    /// </summary>
    private void ToggleSystemPrincipalExclusions(bool setTo)
    {
        ExcludeAppPackages = setTo;
        ExcludeBuiltinAdministrators = setTo;
        ExcludeCreatorOwnerGroup = setTo;
        ExcludeLocalNetworkServices = setTo;
        ExcludeServiceAccounts = setTo;
        ExcludeSystemAccount = setTo;
        ExcludeTrustedInstaller = setTo;
    }

    /// <summary>
    /// The project applies the checked state to its group-expand exclusions; the view model only
    /// forwards true or false.
    /// </summary>
    private void UncheckAllGroupExpandExclusions()
    {
        _Project.CheckAllGroupExpandExclusions(false);
    }

    private void CheckAllGroupExpandExclusions()
    {
        _Project.CheckAllGroupExpandExclusions(true);
    }

    /// <summary>
    /// Removes by reference from the shared project list; the selection property itself is not
    /// cleared here.
    /// </summary>
    private void RemoveGroupExpandExclusion()
    {
        if (SelectedGroupExpandExclusion != null)
        {
            GroupExpandExclusions.Remove(SelectedGroupExpandExclusion);
        }
    }

    /// <summary>
    /// Opens the Active Directory object picker for groups and built-in groups, fetching only
    /// objectSid, and turns each picked object into a GroupExpandExclusion keyed by its SID string.
    /// </summary>
    private void AddGroupExpandExclusion()
    {
        try
        {
            using DirectoryObjectPickerDialog picker = new()
            {
                AllowedObjectTypes = ObjectTypes.Groups | ObjectTypes.BuiltInGroups,
                DefaultObjectTypes = ObjectTypes.Groups | ObjectTypes.BuiltInGroups,
                AllowedLocations = Locations.All,
                DefaultLocations = Locations.JoinedDomain,
                MultiSelect = true,
                ShowAdvancedView = true,
                AttributesToFetch = new Collection<string> { "objectSid" },
            };

            // ShowDialog returns a Windows Forms result because the picker is a WinForms dialog,
            // even though the rest of this class is WPF.
            if (picker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Objects for which the picker fetched no attributes are skipped, since without
                // objectSid there is no SID to build.
                foreach (var item in picker.SelectedObjects.Where(e => e.FetchedAttributes.Length != 0))
                {
                    try
                    {
                        // The first fetched attribute is the objectSid requested above, delivered
                        // as its binary form and parsed from offset 0.
                        SecurityIdentifier sid = new((byte[])item.FetchedAttributes[0], 0);

                        // Duplicates are found by comparing SID strings, so a group already
                        // present under another display name is still skipped.
                        var currentExclusion = GroupExpandExclusions.FirstOrDefault(e => e.SidString == sid.ToString());

                        if (currentExclusion == null)
                        {
                            // The account name is resolved from the SID, with the picker's own
                            // name passed in as well, before the exclusion is added to the project
                            // list with true as its first argument.
                            var sidName = WindowsSecurity.SidToAccountName(sid, null, item.Name);
                            _Project.GroupExpandExclusions.Add(new GroupExpandExclusion(true, sidName, sid.ToString()));
                        }
                    }
                    catch (Exception e) when (e is not OutOfMemoryException)
                    {
                        // Failures are caught per object, so one bad entry is reported and the
                        // remaining selections are still processed; only OutOfMemoryException
                        // escapes.
                        WeakReferenceMessenger.Default.Send(new Exception(string.Format(DialogStrings.AddPrincipalError, item.Name, e.Message)));
                    }
                }
            }
        }
        catch (System.Runtime.InteropServices.COMException e)
        {
            // COM failures from creating or showing the picker are reported with their HRESULT,
            // separately from other errors.
            WeakReferenceMessenger.Default.Send(new Exception(string.Format(DialogStrings.DirectoryPickerComError, e.Message, e.ErrorCode)));
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            WeakReferenceMessenger.Default.Send(new Exception(string.Format(DialogStrings.DirectoryPickerError, e.Message)));
        }
    }

    /// <summary>
    /// Does nothing unless impersonation is enabled. It splits the account string, attempts a logon
    /// under a wait cursor, and shows success only if that attempt throws nothing.
    /// </summary>
    public void TestImpersonationAuth()
    {
        if (UseImpersonation)
        {
            try
            {
                // split username and domain in account string into pieces
                // format: username, DOMAIN\username, username@domain
                string authUserAccountTestSplit = ImpersonationUserAccount;
                string[] authUserAccountSplit = authUserAccountTestSplit.Split(['\\'], StringSplitOptions.RemoveEmptyEntries);
                string authUserDomain = authUserAccountSplit.Length > 1 ? authUserAccountSplit[0] : ".";
                // The second piece is the user name when a domain was given; any pieces after the
                // second are ignored, and an empty account gives an empty name.
                string authUserName = authUserAccountSplit.Length switch
                {
                    > 1 => authUserAccountSplit[1],
                    > 0 => authUserAccountSplit[0],
                    _ => string.Empty,
                };

                using (new WaitCursorScope())
                {
                    // The token is disposed right after it is obtained; only whether the call
                    // succeeds or throws matters for the test.
                    using var _ = WindowsImpersonationHelper.GetLogonUserToken(authUserDomain, authUserName, ImpersonationPassword, ImpersonateNewCredentials);
                }

                MessageService?.ShowMessage(DialogStrings.AuthTestSuccess, null);
            }
            catch (Exception run) when (run is not OutOfMemoryException)
            {
                // Every failure other than OutOfMemoryException shows the same generic message,
                // and the exception details are not shown to the user.
                MessageService?.ShowError(DialogStrings.AuthTestFailed, (Window)null);
            }
        }
    }

    // Add an Exclusions
    public void AddExclusion()
    {
        // The dialog edits this new object directly, so when the user confirms, its fields already
        // hold the entered values.
        Exclusion newExclusion = new();
        ExclusionWindow window = new(newExclusion)
        {
            Owner = Application.Current.MainWindow,
        };

        if (window.ShowDialog() == true)
        {
            // A confirmed exclusion is still dropped when its PathOrName is empty or when
            // IsEqualTo matches any existing exclusion.
            if (!string.IsNullOrEmpty(newExclusion.PathOrName) && !Exclusions.Any(e => e.IsEqualTo(newExclusion)))
            {
                Exclusions.Add(newExclusion);
            }
        }
    }

    // Edit an Exclusions
    public void EditExclusion()
    {
        if (SelectedExclusion == null)
        {
            return;
        }

        // The index is captured first so the edited copy can be put back at the same position,
        // keeping the list order.
        int selectedIndex = Exclusions.IndexOf(SelectedExclusion);

        if (selectedIndex == -1)
        {
            return;
        }

        // The dialog works on a deep copy, so cancelling leaves the original exclusion untouched.
        Exclusion editedExclusion = SelectedExclusion.DeepCopy();

        ExclusionWindow window = new(editedExclusion)
        {
            Owner = Application.Current.MainWindow,
        };

        if (window.ShowDialog() == true)
        {
            // Replacing by index raises a replace notification on the list; unlike AddExclusion,
            // no IsEqualTo or empty-name check is applied to the edited copy.
            Exclusions[selectedIndex] = editedExclusion;
        }
    }

    /// <summary>
    /// Checked state is applied to every folder by the project itself.
    /// </summary>
    private void CheckAllFolders()
    {
        _Project.CheckAllFolders(true);
    }

    private void UncheckAllFolders()
    {
        _Project.CheckAllFolders(false);
    }

    // Remove Exclusions
    public void RemoveExclusion()
    {
        if (SelectedExclusion != null)
        {
            Exclusions.Remove(SelectedExclusion);
        }
    }

    private void MoveSelectedFolderDown()
    {
        if (SelectedProjectFolder == null)
        {
            return;
        }

        // Example: with folders [A, B, C] and B selected, moving down swaps B and C to give [A, C,
        // B].
        int selectedIndex = Folders.IndexOf(SelectedProjectFolder);

        // For the last item the index equals Count - 1, so moving down does nothing.
        if (selectedIndex < Folders.Count - 1)
        {
            int newIndex = selectedIndex + 1;
            (Folders[selectedIndex], Folders[newIndex]) = (Folders[newIndex], Folders[selectedIndex]);
            // Reassigning the selection raises SelectedProjectFolder and IsFolderSelected, so the
            // view highlights the moved folder at its new index.
            SelectedProjectFolder = Folders[newIndex];
        }
    }

    private void MoveSelectedFolderUp()
    {
        if (SelectedProjectFolder == null)
        {
            return;
        }

        int selectedIndex = Folders.IndexOf(SelectedProjectFolder);

        // The first item, at index 0, cannot move up, and a folder not found in the list (index
        // -1) also leaves the list unchanged.
        if (selectedIndex > 0)
        {
            int newIndex = selectedIndex - 1;
            (Folders[selectedIndex], Folders[newIndex]) = (Folders[newIndex], Folders[selectedIndex]);
            SelectedProjectFolder = Folders[newIndex];
        }
    }

    // Edit a folder
    public void EditFolder()
    {
        if (SelectedProjectFolder == null)
        {
            return;
        }

        int selectedIndex = Folders.IndexOf(SelectedProjectFolder);

        if (selectedIndex == -1)
        {
            return;
        }

        // The share dialog opens preset to the selected folder's current path.
        ShareSelectionDialog window = new(SelectedProjectFolder.FolderPath)
        {
            Owner = Application.Current.MainWindow,
        };

        if (window.ShowDialog() == true)
        {
            // Every chosen share becomes a new ProjectFolder created with true as its second
            // argument, but only the first is used below.
            List<ProjectFolder> newFolders = [.. window.GetSelectedShares().Select(e => new ProjectFolder(e, true))];

            if (newFolders.Count > 0) // keep things tidy by adding the first result to the selected index
            {
                ProjectFolder newFolder = newFolders.First();

                // The check covers the whole list, the edited folder included, so picking the same
                // path again, even in different letter case, leaves the entry as it was.
                if (!Folders.Any(e => e.FolderPath.Equals(newFolder.FolderPath, StringComparison.OrdinalIgnoreCase)))
                {
                    Folders[selectedIndex] = newFolder;
                }
            }
        }
    }

    /// <summary>
    /// Adds a single path when no existing folder matches it ignoring case, so "\\server\Share" and
    /// "\\SERVER\share" count as the same folder.
    /// </summary>
    public void AddFolder(string? path)
    {
        if (!Folders.Any(e => e.FolderPath.Equals(path, StringComparison.OrdinalIgnoreCase)))
        {
            Folders.Add(new ProjectFolder(path, true));
        }
    }

    // Add folders
    public void AddFolders()
    {
        ShareSelectionDialog window = new(null)
        {
            Owner = Application.Current.MainWindow,
        };

        if (window.ShowDialog() == true)
        {
            // The filter runs lazily as the loop advances, so each candidate is checked against
            // Folders after earlier additions; two chosen shares that differ only in case
            // therefore add just the first.
            foreach (var item in window.GetSelectedShares().Select(e => new ProjectFolder(e, true)).ToList().Where(e => !Folders.Any(f => f.FolderPath.Equals(e.FolderPath, StringComparison.OrdinalIgnoreCase))))
            {
                Folders.Add(item);
            }
        }
    }
}
