using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using System.Linq;
using PermissionsReporter.Core;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using System.Runtime.Serialization;

namespace PermissionsReporter.Model
{
    /// <summary>
    /// A project defines the folders that will be scanned and runtime options for all reports.
    /// </summary>
    public class Project : ObservableObject
    {
        #region Private Fields

        private static readonly Lock _instanceLock = new();
        private static readonly char[] separator = ['\\'];
        public ObservableDispatchedCollection<GroupExpandExclusion> GroupExpandExclusions;

        private string _projectPath = string.Empty;
        private bool _useImpersonation;
        private static Project _instance;

        #endregion

        #region Private Constructor

        private Project()
        {
            Version2MigrationFlag = false;
            Folders = new ObservableDispatchedCollection<ProjectFolder>();
            Exclusions = new ObservableDispatchedCollection<Exclusion>();
            GroupExpandExclusions = new ObservableDispatchedCollection<GroupExpandExclusion>();
            ScanFilterRuleGroup = new FilterRuleGroup();
            FilePermissionsExcludedExtensions = string.Empty;
            FilePermissionsFilter = FilePermissionsFilterOption.IncludeNonInheritingOrDifferent;
            ResetProject();
        }

        #endregion

        #region Public Static Instance

        //Singleton pattern
        public static Project Instance
        {
            get {
                using (_instanceLock.EnterScope()) {
                    return _instance ??= new Project();
                }
            }
            set {
                using (_instanceLock.EnterScope()) {
                    _instance = value;
                }
            }
        }

        #endregion

        #region Public Instance Properties

        [IgnoreDataMember]
        public bool IsDirty { get; set; }

        /// <summary>
        /// The last date and time the project was run.
        /// </summary>
        public DateTime? LastRun { get; set; }

        /// <summary>
        /// The path to the project this project was loaded from, if any. Used to determine defaults for relative paths.
        /// </summary>
        public string ProjectPath
        {
            get => _projectPath;
            set {
                _projectPath = value;

                if (!string.IsNullOrEmpty(value)) {
                    AppSettings.SetTertiaryText(value);
                }
            }
        }

        /// <summary>
        /// This property is used to track whether the flag has been migrated to new properties.
        /// </summary>
        public bool Version2MigrationFlag { get; set; }

        /// <summary>
        /// A list of folders that will be scanned for permissions reports.
        /// </summary>
        public ObservableDispatchedCollection<ProjectFolder> Folders { get; set; }

        /// <summary>
        /// A list of folders to exclude from permissions reports.
        /// </summary>
        public ObservableDispatchedCollection<Exclusion> Exclusions { get; set; }

        /// <summary>
        /// If true, reparse points will not be scanned and reported on.
        /// </summary>
        public bool SkipReparsePoints { get; set; }

        /// <summary>
        /// If true, hidden and/or System folders and files will not be shown in the folder tree. It will still be possible to manually type the path of a hidden/system folder or file.
        /// </summary>
        public bool ExcludeSystemFolders { get; set; }

        /// <summary>
        /// If true, offline folders and files will not be shown in the folder tree. It will still be possible to manually type the path of an offline folder or file.
        /// </summary>
        public bool ExcludeOffline { get; set; }

        /// <summary>
        /// If true, DFS Links, Unknown, and similar folder types will not be shown in the folder tree. It will still be possible to manually type the path of one of these folders or files.
        /// </summary>
        public bool ExcludeDfsLinks { get; set; }

        /// <summary>
        /// If true, virtual folders and files will not be shown in the folder tree. It will still be possible to manually type the path of a virtual folder or file.
        /// </summary>
        public bool ExcludeVirtual { get; set; }

        /// <summary>
        /// Controls whether folders in subfolders should be reported in the Folders report.
        /// </summary>
        public int? MaxFolderDepth { get; set; }

        /// <summary>
        /// If true, exclusions will still be reported and their contents will be listed on the Folders report with an Exclusion Result setting.
        /// </summary>
        public bool ShowExcludedFoldersInResults { get; set; }

        /// <summary>
        /// If true, the owner of each scanned folder and file will be reported on as long as it can be retrieved. If not true, obtaining folder ownership will be entirely skipped.
        /// </summary>
        public bool EnableFileOwnerReport { get; set; }

        /// <summary>
        /// Determines how individual folders will be displayed on the Folder Tree Map report. 
        /// </summary>
        public int TreeMapChildGranularity { get; set; }

        public bool TreeMapPreferSizeMetric { get; set; }

        /// <summary>
        /// If true, file permissions will be analyzed for inheritance and hereditary mismatches between parent objects and reported appropriately.
        /// </summary>
        public bool EnableFilePermissionsReport { get; set; }

        /// <summary>
        /// Flag that determines whether file permissions that are not inherited are reported on. Files that inherit but have a hereditary permission mismatch will not be reported.
        /// </summary>
        public bool FilePermissionsIncludeNonInheriting { get; set; }

        /// <summary>
        /// If true, files with permissions greater than their parent are reported on.
        /// </summary>
        public bool FilePermissionsIncludeGreaterThanParent { get; set; }

        /// <summary>
        /// If true, files with permissions less than their parent are reported on.
        /// </summary>
        public bool FilePermissionsIncludeLessThanParent { get; set; }

        /// <summary>
        /// If true, file permissions will not be analyzed on system type files (Windows, System32, etc.).
        /// </summary>
        public bool FilePermissionsExcludeSystemFiles { get; set; }

        /// <summary>
        /// If true, file permissions will not be analyzed on hidden files.
        /// </summary>
        public bool FilePermissionsExcludeHiddenFiles { get; set; }

        /// <summary>
        /// If true, file permissions will not be analyzed on temporary type files (*.temp, etc.).
        /// </summary>
        public bool FilePermissionsExcludeTemporaryFiles { get; set; }

        /// <summary>
        /// If true, file permissions will not be analyzed on files with filename extensions that appear on the Excluded list (*.tmp, etc.).
        /// </summary>
        public bool FilePermissionsExcludeByExtension { get; set; }

        /// <summary>
        /// A comma-delimited list of filename extensions that will be used to skip files (*.tmp, *.dmp, ...).
        /// </summary>
        public string FilePermissionsExcludedExtensions { get; set; }

        /// <summary>
        /// See <see cref="FilePermissionsFilterOption.IncludeOnlyDifferent"/>
        /// </summary>
        public bool FilePermissionsCompareAllowDeny { get; set; }

        /// <summary>
        /// See <see cref="FilePermissionsFilterOption.IncludeOnlyDifferent"/>
        /// </summary>
        public bool FilePermissionsCompareInherited { get; set; }

        /// <summary>
        /// See <see cref="FilePermissionsFilterOption.IncludeOnlyDifferent"/>
        /// </summary>
        public bool FilePermissionsCompareRights { get; set; }

        /// <summary>
        /// The maximum number of entries to report per file. 
        /// </summary>
        public int FilePermissionsMaxEntries { get; set; }

        /// <summary>
        /// If true, file entries will have their differences displayed, rather than displaying all rights for each entry.
        /// </summary>
        public bool FilePermissionsTrackDiffs { get; set; }

        /// <summary>
        /// If true, the List of Over Exposed Files and Folder permission report will be generated.
        /// </summary>
        public bool FilePermissionsIncludeOverExposed { get; set; }

        /// <summary>
        /// The collection of well known SIDs for tracking as overexposed by file/folder permissions.
        /// </summary>
        public List<OverExposedSidToggle> FilePermissionsOverExposedSids { get; set; }

        /// <summary>
        /// If true, NTLM authentication with the network host will be attempted.
        /// </summary>
        public bool AuthNetworkPaths { get; set; }

        /// <summary>
        /// The user name used to authenticate file access with the network host.
        /// </summary>
        public string NetworkPathUser { get; set; }

        /// <summary>
        /// The password used to authenticate file access with the network host.
        /// </summary>
        public string NetworkPathPwd { get; set; }

        public enum SharePermissionsFilterOption
        {
            ReportNothing,
            ReportAllSharesPerHost,
            ReportOnlySharesInFolders,
            ReportSharesOnSpecifiedHosts,
            ReportSharesOnSpecifiedDomains
        }

        /// <summary>
        /// Controls whether share permissions are reported.
        /// </summary>
        public SharePermissionsFilterOption SharePermissionsFilter { get; set; }

        /// <summary>
        /// When true, project filter rules are used to exclude folders from scanning.
        /// </summary>
        public bool ProjectFilterEnabled { get; set; }

        /// <summary>
        /// Contains a root filter rule group where scan exclusion rules are stored.
        /// </summary>
        public FilterRuleGroup ScanFilterRuleGroup { get; set; }

        /// <summary>
        /// If true, group member SIDs will be externally obtained and other principals will be classified by their group membership matching rule. Otherwise only the logon user's direct SIDs will be matched against rules.
        /// </summary>
        public bool GetGroupMembers { get; set; }

        /// <summary>
        /// If true, group member SIDs will be obtained recursively, meaning that nested/child groups will also have their membership enumerated. Otherwise only the toplevel group members will be enumerated.
        /// </summary>
        public bool GetNestedGroupMembers { get; set; }

        /// <summary>
        /// Casts Folders and sums IsChecked. Does not recurse subfolders.
        /// </summary>
        public int ActiveFolderCount { 
            get => Folders.Count(e => e.IsChecked);
        }

        /// <summary>
        /// The name of the domain controller to query for the group membership of other discovered fSIDs.
        /// </summary>
        public string DomainController { get; set; }

        public string ShareReportHosts { get; set; }

        public string ShareReportDomains { get; set; }

        public bool ShareReportUseWmi { get; set; }

        /// <summary>
        /// When true, any parent authorization groups above a filtered group will be expanded to include the filtered group, and only the first matching filter rule will be returned.
        /// If false, exact membership in a filtered group is required and all matching filter rules will be returned.
        /// </summary>
        public bool InlineParentGroupExpansion { get; set; }

        /// <summary>
        /// When true, the NT AUTH\SYSTEM principal SID is excluded from output
        /// </summary>
        public bool ExcludeSystemAccount { get; set; }

        /// <summary>
        /// When true, the NT AUTH\\BUILTIN\Administrators principal SID is excluded from output
        /// </summary>
        public bool ExcludeBuiltinAdministrators { get; set; }

        /// <summary>
        /// When true, the Creator Owner and Owner Right user SIDs are excluded from output
        /// </summary>
        public bool ExcludeCreatorOwnerGroup { get; set; }

        /// <summary>
        /// When true, the NT SERVICE\TrustedInstaller principal SID is excluded from output
        /// </summary>
        public bool ExcludeTrustedInstaller { get; set; }

        /// <summary>
        /// When true, principal SIDs with RID ranges between 300-400 are excluded from output
        /// </summary>
        public bool ExcludeServiceAccounts { get; set; }

        /// <summary>
        /// When true, the Authority\Local Service and Authority\Network Service user SIDs are excluded from output
        /// </summary>
        public bool ExcludeLocalNetworkServices { get; set; }

        /// <summary>
        /// When true, the service app package ACE is excluded from output
        /// </summary>
        public bool ExcludeAppPackages { get; set; }

        public bool ExpandPrimaryGroupMembers { get; set; }

        /// <summary>
        /// The SID patterns of the principals excluded from output
        /// </summary>
        [IgnoreDataMember]
        public List<string> ExcludedPrincipalSidPatterns {
            get {
                var result = new List<string>();

                if (ExcludeSystemAccount) {
                    result.Add(WindowsIdentityManager.SidStrings.System);
                }

                if (ExcludeBuiltinAdministrators) {
                    result.Add(WindowsIdentityManager.SidStrings.BuiltinAdministrators);
                }

                if (ExcludeCreatorOwnerGroup) {
                    result.Add(WindowsIdentityManager.SidStrings.CreatorOwnerRights);
                    result.Add(WindowsIdentityManager.SidStrings.CreatorOwnerGroup);
                }

                if (ExcludeTrustedInstaller) {
                    result.Add(WindowsIdentityManager.SidStrings.NTServiceTrustedInstaller);
                }

                if (ExcludeServiceAccounts) {
                    result.Add(WindowsIdentityManager.SidStrings.WellKnownServicePrincipalRID);
                }

                if (ExcludeLocalNetworkServices) {
                    result.Add(WindowsIdentityManager.SidStrings.LocalService);
                    result.Add(WindowsIdentityManager.SidStrings.NetworkService);
                }

                if (ExcludeAppPackages) {
                    result.Add(WindowsIdentityManager.SidStrings.AppPackage);
                }

                return result;
            }
        }

        /// <summary>
        /// True when any principal is excluded from output
        /// </summary>
        [IgnoreDataMember]
        public bool HasPrincipalExclusions {
            get => ExcludeSystemAccount || ExcludeBuiltinAdministrators || ExcludeCreatorOwnerGroup || ExcludeTrustedInstaller || ExcludeServiceAccounts || ExcludeLocalNetworkServices || ExcludeAppPackages;
        }

        public FilePermissionsFilterOption FilePermissionsFilter { get; set; }

        /// <summary>
        /// Controls whether file and folder permissions are reported
        /// </summary>
        public enum FilePermissionsFilterOption
        {
            IncludeNonInheritingOrDifferent = 0,
            IncludeOnlyNonInheriting = 1,
            IncludeOnlyDifferent = 2
        }

        [IgnoreDataMember]
        public bool IsProjectFilterEngaged => ProjectFilterEnabled && FilterRuleGroup.IsScanFilterRulePresent(ScanFilterRuleGroup);

        [IgnoreDataMember]
        public bool ScanFilterRequiresGroupMemberExpansion => FilterRuleGroup.RequiresGroupMemberExpansion(ScanFilterRuleGroup);

        public bool UseImpersonation {
            get => _useImpersonation && !string.IsNullOrEmpty(ImpersonationUserAccount);
            set => _useImpersonation = value;
        }

        public bool ImpersonateNewCredentials { get; set; }

        public string ImpersonationUserAccount { get; set; }

        public string ImpersonationPassword { get; set; }

        [IgnoreDataMember]
        public string ImpersonationUser {
            get {
                var split = ImpersonationUserAccount.Split(separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                if (split.Length > 1) {
                    //domain\user
                    return split[1];
                }

                if (split.Length == 0) {
                    return string.Empty;
                }

                //user
                return split[0];
            }
        }

        [IgnoreDataMember]
        public string ImpersonationDomain {
            get {
                var split = ImpersonationUserAccount.Split(separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                return split.Length > 1 ? split[0] : Environment.MachineName;
            }
        }

        [IgnoreDataMember]
        public string SharePermissionsFilterSummary {
            get {
                return SharePermissionsFilter switch {
                    SharePermissionsFilterOption.ReportAllSharesPerHost => ProjectStrings.ShareScopeAllHosts,
                    SharePermissionsFilterOption.ReportOnlySharesInFolders => ProjectStrings.ShareScopeProjectOnly,
                    SharePermissionsFilterOption.ReportSharesOnSpecifiedHosts => ProjectStrings.ShareScopeConfiguredHosts,
                    SharePermissionsFilterOption.ReportSharesOnSpecifiedDomains => ProjectStrings.ShareScopeConfiguredDomains,
                    _ => ProjectStrings.ShareReportDisabled,
                };
            }
        }

        /// <summary>
        /// Generates a summary of the report options for display
        /// </summary>
        [IgnoreDataMember]
        public string FilePermissionsReportFilterSummary {
            get {
                if (EnableFilePermissionsReport) {
                    var scope = FilePermissionsMaxEntries == -1
                        ? ProjectStrings.FilePermsMaxClauseUnlimitedFormat
                        : string.Format(CultureInfo.CurrentCulture, ProjectStrings.FilePermsMaxClauseFormat, FilePermissionsMaxEntries.ToString("N0", CultureInfo.CurrentCulture));

                    var perms = new List<string>();

                    if (FilePermissionsIncludeGreaterThanParent) {
                        perms.Add(ProjectStrings.PermsConditionGreaterThanParent);
                    }

                    if (FilePermissionsIncludeLessThanParent) {
                        perms.Add(ProjectStrings.PermsConditionLessThanParent);
                    }

                    if (FilePermissionsIncludeNonInheriting) {
                        perms.Add(ProjectStrings.PermsConditionNonInherited);
                    }

                    if (FilePermissionsIncludeOverExposed) {
                        perms.Add(ProjectStrings.PermsConditionOverExposed);
                    }

                    if (perms.Count > 0) {
                        var eval = string.Join(", ", perms.Take(perms.Count - 1)) + (perms.Count > 1 ? ProjectStrings.PermsConditionListOr : string.Empty) + perms.Last();

                        return string.Format(CultureInfo.CurrentCulture, ProjectStrings.FilePermissionsScopeFormat, eval, scope);
                    }
                }

                return ProjectStrings.FileReportDisabled;
            }
        }

        [IgnoreDataMember]
        public string FolderPathsString {
            get => string.Join(", ", Folders.Where(e => e.IsChecked).Select(e => $"\"{e.FolderPath}\""));
        }

        [IgnoreDataMember]
        public string ExcludedFolderPathsString {
            get {
                if (Exclusions.Count > 0) {
                    return string.Join(", ", Exclusions.Select(e =>$"\"{e}\""));
                }

                return CommonStrings.None;
            }
        }

        [IgnoreDataMember]
        public int FilePermissionsExcludedExtensionsCount {
            get {
                if (!string.IsNullOrWhiteSpace(FilePermissionsExcludedExtensions)) {
                    return FilePermissionsExcludedExtensions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length;
                }

                return 0;
            }
        }

        public enum ProjectState
        {
            Idle,
            Running,
            Cancelled
        }

        [IgnoreDataMember]
        public ProjectState State { get; set; }

        #endregion
        public static readonly string DefaultExcludedExts = ".log,.log1,.log2,.tmp,.temp,.~tmp,.chk";

        #region OnDeserializedCallback

        /// <summary>
        /// For backward compatibility reasons, support migration of outdated properties when loading projects
        /// </summary>
        /// <param name="sc"></param>
        [OnDeserialized]
        internal void OnDeserializedCallback(StreamingContext sc)
        {
            if (!Version2MigrationFlag) {
                switch (FilePermissionsFilter) {
                    case FilePermissionsFilterOption.IncludeNonInheritingOrDifferent:
                        FilePermissionsIncludeNonInheriting = true;
                        FilePermissionsIncludeGreaterThanParent = true;
                        FilePermissionsIncludeLessThanParent = true;
                        break;
                    case FilePermissionsFilterOption.IncludeOnlyNonInheriting:
                        FilePermissionsIncludeNonInheriting = true;
                        FilePermissionsIncludeGreaterThanParent = false;
                        FilePermissionsIncludeLessThanParent = false;
                        break;
                    case FilePermissionsFilterOption.IncludeOnlyDifferent:
                        FilePermissionsIncludeNonInheriting = false;
                        FilePermissionsIncludeGreaterThanParent = true;
                        FilePermissionsIncludeLessThanParent = true;
                        break;
                    default:
                        break;
                }

                Version2MigrationFlag = true;
                IsDirty = true;
            }

            if (string.IsNullOrWhiteSpace(FilePermissionsExcludedExtensions)) {
                FilePermissionsExcludedExtensions = DefaultExcludedExts;
            }
        }

        
        #endregion

        #region Instance Methods

        /// <summary>
        /// Clears all project data.
        /// </summary>
       public void ResetProject()
        {
            ProjectPath = string.Empty;
            LastRun = null;
            ExcludeSystemFolders = false;
            MaxFolderDepth = null;
            SkipReparsePoints = true;
            ExcludeOffline = false;
            ExcludeDfsLinks = true;
            ExcludeVirtual = true;
            TreeMapChildGranularity = 25;
            TreeMapPreferSizeMetric = false;
            EnableFilePermissionsReport = true;
            FilePermissionsExcludeSystemFiles = true;
            FilePermissionsExcludeHiddenFiles = true;
            FilePermissionsExcludeTemporaryFiles = true;
            FilePermissionsExcludeByExtension = false;
            FilePermissionsExcludedExtensions = DefaultExcludedExts;
            FilePermissionsMaxEntries = 999999;
            EnableFileOwnerReport = true;
            AuthNetworkPaths = false;
            UseImpersonation = false;
            ImpersonationUserAccount = string.Empty;
            ImpersonationPassword = string.Empty;
            NetworkPathUser = string.Empty;
            NetworkPathPwd = string.Empty;
            GetGroupMembers = true;
            GetNestedGroupMembers = true;
            ProjectFilterEnabled = false;
            ShareReportHosts = string.Empty;
            ShareReportDomains = string.Empty;
            ShareReportUseWmi = false;
            InlineParentGroupExpansion = false;
            ImpersonateNewCredentials = true;
            FilePermissionsCompareAllowDeny = true;
            FilePermissionsCompareInherited = false;
            FilePermissionsCompareRights = true;
            FilePermissionsTrackDiffs = true;
            FilePermissionsIncludeOverExposed = true;
            FilePermissionsOverExposedSids = OverExposedSidToggle.CreateDefaults();
            FilePermissionsIncludeGreaterThanParent = true;
            FilePermissionsIncludeLessThanParent = true;
            FilePermissionsIncludeNonInheriting = true;
            SharePermissionsFilter = SharePermissionsFilterOption.ReportAllSharesPerHost;
            // A new project already uses the new file-report properties, so loading it must not migrate them.
            Version2MigrationFlag = true;
            ShowExcludedFoldersInResults = false;
            DomainController = string.Empty;
            ExcludeSystemAccount = false;
            ExcludeBuiltinAdministrators = false;
            ExcludeCreatorOwnerGroup = false;
            ExcludeTrustedInstaller = false;
            ExcludeServiceAccounts = false;
            ExcludeLocalNetworkServices = false;
            ExcludeAppPackages = false;
            ExpandPrimaryGroupMembers = true;
            Folders.Clear();
            Exclusions.Clear();
            GroupExpandExclusions.Clear();

            //Add initial root group
            ScanFilterRuleGroup.ChildGroups.Clear();
            ScanFilterRuleGroup.ChildRules.Clear();
            ScanFilterRuleGroup.ChildGroups.Add(new FilterRuleGroup(ScanFilterRuleGroup));

            if (GlobalSettings.Instance.AddDrivesNewProjects) {
                AddDrives();
            }
        }

        /// <summary>
        /// Adds every fixed and network drive as a checked project folder.
        /// </summary>
        private void AddDrives()
        {
            LanguageUtils.IgnoreErrors(() => {
                foreach (var drive in DriveInfo.GetDrives()) {
                    if (drive.DriveType is DriveType.Fixed or DriveType.Network) {
                        Folders.Add(new ProjectFolder(drive.Name, true));
                    }
                }
            });
        }

        /// <summary>
        /// Checks or unchecks all <see cref="GroupExpandExclusions"/>
        /// </summary>
        /// <param name="select">Selection state</param>
        public void CheckAllGroupExpandExclusions(bool select)
        {
            foreach (var exclusion in GroupExpandExclusions) {
                exclusion.IsChecked = select;
            }
        }

        /// <summary>
        /// Checks or unchecks all <see cref="ProjectFolder"/>
        /// </summary>
        /// <param name="select">Selection state</param>
        public void CheckAllFolders(bool select)
        {
            foreach (var projectFolder in Folders) {
                projectFolder.IsChecked = select;
            }
        }

        /// <summary>
        /// Serialize this project to the supplied path.
        /// </summary>
        /// <param name="path"></param>
        public void SaveProject(string path)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings {
                Indent = true
            };

            using (XmlWriter xmlWriter = XmlWriter.Create(path, xmlWriterSettings)) {
                var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Project), new DataContractSerializerSettings() {
                    MaxItemsInObjectGraph = int.MaxValue,
                    PreserveObjectReferences = true
                });

                serializer.WriteObject(xmlWriter, Instance);

                xmlWriter.Flush();
            }

            IsDirty = false;
            Instance.ProjectPath = path;
            SingletonValue.GetInstance().Add(path);
        }

        /// <summary>
        /// Loads a project from the filesystem.
        /// </summary>
        /// <param name="path">The path to the file to load.</param>
        public void LoadProject(string path)
        {
            if (!PathCommon.GetFileExistsLong(path)) {
                throw new IOException($"{path} not found.");
            }

            if (new FileInfo(path).Length > 0) {
                using (XmlReader xmlReader = System.Xml.XmlReader.Create(path)) {
                    var loaded = (Project)new System.Runtime.Serialization.DataContractSerializer(typeof(Project)).ReadObject(xmlReader);
                    if (loaded != null) {
                        Instance = loaded;
                        Instance.ProjectPath = path;
                        SingletonValue.GetInstance().Add(path);
                    }
                }

                NotifyAllProperties();
            }
        }

        public void LoadLastProject()
        {
            if (!string.IsNullOrEmpty(AppSettings.GetTertiaryText())) {
                LanguageUtils.IgnoreErrors(() => {
                    LoadProject(AppSettings.GetTertiaryText());
                });
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is null) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }

            return obj.GetType() == GetType() && Equals((Project)obj);
        }

        protected bool Equals(Project other)
        {
            return ExtensionMethods.NullRespectingSequenceEqual(Folders, other.Folders) && LastRun == other.LastRun && ProjectPath == other.ProjectPath && ExtensionMethods.NullRespectingSequenceEqual(Exclusions, other.Exclusions)
                && ExtensionMethods.NullRespectingSequenceEqual(GroupExpandExclusions, other.GroupExpandExclusions) && SkipReparsePoints == other.SkipReparsePoints
                && ExcludeSystemFolders == other.ExcludeSystemFolders && ExcludeOffline == other.ExcludeOffline && ExcludeDfsLinks == other.ExcludeDfsLinks && ExcludeVirtual == other.ExcludeVirtual
                && MaxFolderDepth == other.MaxFolderDepth && EnableFileOwnerReport == other.EnableFileOwnerReport && TreeMapChildGranularity == other.TreeMapChildGranularity && TreeMapPreferSizeMetric == other.TreeMapPreferSizeMetric &&
                EnableFilePermissionsReport == other.EnableFilePermissionsReport && FilePermissionsIncludeGreaterThanParent == other.FilePermissionsIncludeGreaterThanParent && FilePermissionsIncludeLessThanParent == other.FilePermissionsIncludeLessThanParent && FilePermissionsIncludeNonInheriting == other.FilePermissionsIncludeNonInheriting
                && FilePermissionsExcludeSystemFiles == other.FilePermissionsExcludeSystemFiles && FilePermissionsExcludeHiddenFiles == other.FilePermissionsExcludeHiddenFiles && FilePermissionsExcludeTemporaryFiles == other.FilePermissionsExcludeTemporaryFiles && FilePermissionsExcludeByExtension == other.FilePermissionsExcludeByExtension && string.Equals(FilePermissionsExcludedExtensions, other.FilePermissionsExcludedExtensions) &&
                FilePermissionsTrackDiffs == other.FilePermissionsTrackDiffs && FilePermissionsCompareRights == other.FilePermissionsCompareRights && FilePermissionsCompareAllowDeny == other.FilePermissionsCompareAllowDeny && FilePermissionsCompareInherited == other.FilePermissionsCompareInherited &&
                FilePermissionsMaxEntries == other.FilePermissionsMaxEntries && FilePermissionsIncludeOverExposed == other.FilePermissionsIncludeOverExposed && ExtensionMethods.NullRespectingSequenceEqual(FilePermissionsOverExposedSids, other.FilePermissionsOverExposedSids) &&
                AuthNetworkPaths == other.AuthNetworkPaths && string.Equals(NetworkPathUser, other.NetworkPathUser) && string.Equals(NetworkPathPwd, other.NetworkPathPwd) && SharePermissionsFilter == other.SharePermissionsFilter &&
                ProjectFilterEnabled == other.ProjectFilterEnabled && ScanFilterRuleGroup.Equals(other.ScanFilterRuleGroup) &&
                GetGroupMembers == other.GetGroupMembers && GetNestedGroupMembers == other.GetNestedGroupMembers && InlineParentGroupExpansion == other.InlineParentGroupExpansion &&
                ExcludeSystemAccount == other.ExcludeSystemAccount && ExcludeBuiltinAdministrators == other.ExcludeBuiltinAdministrators && ExcludeCreatorOwnerGroup == other.ExcludeCreatorOwnerGroup && ExcludeTrustedInstaller == other.ExcludeTrustedInstaller && ExcludeServiceAccounts == other.ExcludeServiceAccounts && ExcludeLocalNetworkServices == other.ExcludeLocalNetworkServices && ExcludeAppPackages == other.ExcludeAppPackages && ExpandPrimaryGroupMembers == other.ExpandPrimaryGroupMembers &&
                string.Equals(ShareReportHosts, other.ShareReportHosts) && string.Equals(ShareReportDomains, other.ShareReportDomains) && ShareReportUseWmi == other.ShareReportUseWmi &&
                ImpersonateNewCredentials == other.ImpersonateNewCredentials && string.Equals(ImpersonationUserAccount, other.ImpersonationUserAccount) && string.Equals(ImpersonationPassword, other.ImpersonationPassword) && Version2MigrationFlag == other.Version2MigrationFlag && UseImpersonation == other.UseImpersonation && ShowExcludedFoldersInResults == other.ShowExcludedFoldersInResults && string.Equals(DomainController, other.DomainController);
        }

        public override int GetHashCode()
        {
            HashCode hashCode = new HashCode();
            hashCode.Add(LastRun);
            hashCode.Add(ProjectPath);
            hashCode.Add(Version2MigrationFlag);
            hashCode.Add(Folders);
            hashCode.Add(Exclusions);
            hashCode.Add(SkipReparsePoints);
            hashCode.Add(ExcludeSystemFolders);
            hashCode.Add(ExcludeOffline);
            hashCode.Add(ExcludeDfsLinks);
            hashCode.Add(ExcludeVirtual);
            hashCode.Add(MaxFolderDepth);
            hashCode.Add(ShowExcludedFoldersInResults);
            hashCode.Add(EnableFileOwnerReport);
            hashCode.Add(TreeMapChildGranularity);
            hashCode.Add(TreeMapPreferSizeMetric);
            hashCode.Add(EnableFilePermissionsReport);
            hashCode.Add(FilePermissionsIncludeNonInheriting);
            hashCode.Add(FilePermissionsIncludeGreaterThanParent);
            hashCode.Add(FilePermissionsIncludeLessThanParent);
            hashCode.Add(FilePermissionsExcludeSystemFiles);
            hashCode.Add(FilePermissionsExcludeHiddenFiles);
            hashCode.Add(FilePermissionsExcludeTemporaryFiles);
            hashCode.Add(FilePermissionsExcludeByExtension);
            hashCode.Add(FilePermissionsExcludedExtensions);
            hashCode.Add(FilePermissionsCompareAllowDeny);
            hashCode.Add(FilePermissionsCompareInherited);
            hashCode.Add(FilePermissionsCompareRights);
            hashCode.Add(FilePermissionsMaxEntries);
            hashCode.Add(FilePermissionsTrackDiffs);
            hashCode.Add(FilePermissionsIncludeOverExposed);
            hashCode.Add(FilePermissionsOverExposedSids);
            hashCode.Add(AuthNetworkPaths);
            hashCode.Add(NetworkPathUser);
            hashCode.Add(NetworkPathPwd);
            hashCode.Add(SharePermissionsFilter);
            hashCode.Add(ProjectFilterEnabled);
            hashCode.Add(ScanFilterRuleGroup);
            hashCode.Add(GetGroupMembers);
            hashCode.Add(GetNestedGroupMembers);
            hashCode.Add(InlineParentGroupExpansion);
            hashCode.Add(ExcludeSystemAccount);
            hashCode.Add(ExcludeBuiltinAdministrators);
            hashCode.Add(ExcludeCreatorOwnerGroup);
            hashCode.Add(ExcludeTrustedInstaller);
            hashCode.Add(ExcludeServiceAccounts);
            hashCode.Add(ExcludeLocalNetworkServices);
            hashCode.Add(ExcludeAppPackages);
            hashCode.Add(ExpandPrimaryGroupMembers);
            hashCode.Add(GroupExpandExclusions);
            hashCode.Add(ShareReportHosts);
            hashCode.Add(ShareReportDomains);
            hashCode.Add(ShareReportUseWmi);
            hashCode.Add(UseImpersonation);
            hashCode.Add(ImpersonateNewCredentials);
            hashCode.Add(ImpersonationUserAccount);
            hashCode.Add(ImpersonationPassword);
            hashCode.Add(DomainController);

            return hashCode.ToHashCode();
        }
        #endregion
    }
}
