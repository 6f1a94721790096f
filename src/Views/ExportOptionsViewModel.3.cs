/*
 * Holds the export dialog's state (which report sections to include, which columns to show, the
 * output format and HTML mode) and runs the export. The include getters combine each stored choice
 * with the current format and column lists, so callers always read the effective value.
 * FileExportFormat's setter resets the HTML mode and, for Xml, checks every column. Settings
 * round-trip through an XML file via WriteConfig and LoadConfig; a default file is loaded in the
 * constructor and written by SaveDefaultConfig. Export checks the license for non-HTML formats,
 * asks for a path and hands off to StartExport, which runs ReportExporter on a BackgroundWorker
 * and reports the outcome through the MVVM Light Messenger.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Collections.Generic;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Core.FileSystem;

using static ReportExporter;

namespace Views
{
    /// <summary>
    /// Setters notify bindings through the base class's RaisePropertyChanged, using expression
    /// selectors so property names stay checked by the compiler.
    /// </summary>
    public sealed class ExportOptionsViewModel : PermissionsReporter.ViewModel.ViewModelBase
    {
        /// <summary>
        /// Exporter of the most recent StartExport call, and null until the first one. Each call
        /// replaces it, so CancelExport and HasOutputFile act on the latest export.
        /// </summary>
        private ReportExporter _Exporter = null;

        private ReportExporter.ExportFileFormat _FileExportFormat;

        private HtmlReportExporter.HTMLExportMode _HtmlExportMode;

        /// <summary>
        /// Set true just before the worker starts and false first thing in its completion handler,
        /// whatever the outcome.
        /// </summary>
        private bool _IsExporting = false;

        /// <summary>
        /// The _Include fields hold the user's raw choices. The matching public getters combine
        /// them with FileExportFormat and the column lists, so a stored true can still read as
        /// false, for example under Csv.
        /// </summary>
        private bool _IncludeFilePermissionsData = false;

        private bool _IncludeFilePermissionsDiffData = false;

        private int _SelectedTabIndex;

        private bool _IncludeOwnerData = false;

        private bool _IncludeFolderData = false;

        private bool _IncludeSharePermissionsData = false;

        private bool _IncludeMemberData;

        private bool _IncludeEventLogData;

        private bool _PromptOpenExportFile;

        /// <summary>
        /// These three lists are created once in the constructor and never replaced. LoadConfig and
        /// the format setter only change IsChecked on their items, so bindings to the lists stay
        /// attached to the same objects.
        /// </summary>
        private readonly List<FolderPermissionsColumn> _FolderPermissionsColumns;

        private readonly List<FilePermissionsColumn> _FilePermissionsColumns;

        private readonly List<SharePermissionsColumn> _SharePermissionsColumns;

        /// <summary>
        /// Unlike the other three lists this one is not readonly, and the OwnerReportColumns setter
        /// replaces it without raising a change notification.
        /// </summary>
        private List<OwnerReportColumn> _OwnerReportColumns;

        private RelayCommand _ExportCommand;

        private RelayCommand _HelpCommand;

        private RelayCommand _ChooseFolderColumnsCommand;

        private RelayCommand _ChooseFileColumnsCommand;

        private RelayCommand _EditHtmlStyleCommand;

        private RelayCommand<string> _SaveExportConfigCommand;

        private RelayCommand<string> _LoadExportConfigCommand;

        public ExportOptionsViewModel()
        {
            // Include flags are assigned before the format. The guarded setters among them
            // therefore test IncludeReportOptionEnabled against the format field's default value,
            // since FileExportFormat is assigned only further down.
            PromptOpenExportFile = true;

            IncludeMemberData = true;
            IncludeOwnerData = true;
            IncludeFilePermissionsData = true;
            IncludeFilePermissionsDiffData = true;
            IncludeFolderData = true;
            IncludeSharePermissionsData = true;
            IncludeEventLogData = true;

            // Each list starts from its column type's defaults; a loaded configuration later only
            // toggles IsChecked on these items.
            _FolderPermissionsColumns = FolderPermissionsColumn.CreateDefaultColumns();
            _FilePermissionsColumns = FilePermissionsColumn.CreateDefaultColumns();
            _SharePermissionsColumns = SharePermissionsColumn.CreateDefaultColumns();
            OwnerReportColumns = OwnerReportColumn.CreateDefaultColumns();

            // This goes through the FileExportFormat setter, which sets HTMLExportMode to Tree and
            // calls Rebind only if Html differs from the field's current value. The next line sets
            // Tree explicitly either way.
            FileExportFormat = ReportExporter.ExportFileFormat.Html;
            HTMLExportMode = HtmlReportExporter.HTMLExportMode.Tree;

            ExportCommand = new RelayCommand(Export, false);
            HelpCommand = new RelayCommand(OpenHelp, false);
            // Tab 1 is the folder column tab. SelectedTabIndex raises its notification even if
            // that tab is already selected.
            ChooseFolderColumnsCommand = new RelayCommand(() =>
            {
                SelectedTabIndex = 1;
            }, false);
            ChooseFileColumnsCommand = new RelayCommand(ShowFileColumnsTab, false);
            SaveExportConfigCommand = new RelayCommand<string>(SaveConfig, false);
            // A failed load is reported through the Messenger with a prefixed message. Settings
            // applied before the failure stay applied, because LoadConfig sets properties one at a
            // time as it reads them.
            LoadExportConfigCommand = new RelayCommand<string>(arg =>
            {
                try
                {
                    LoadConfig(arg);
                }
                catch (Exception ex)
                {                    
                    Messenger.Default.Send(new Exception(AppStrings.Get(-652484918) + ex.Message, ex));
                }
            }, false);
            // Opens the application's template path with PathHelper. Any exception is forwarded
            // unchanged through the Messenger instead of escaping the command.
            EditHtmlStyleCommand = new RelayCommand(delegate()
            {
                try
                {
                    PathHelper.OpenPath(PathHelper.GetAppTemplatePath());
                }
                catch (Exception exception)
                {
                    Messenger.Default.Send<Exception>(exception);
                }
            }, false);

            // The saved default configuration is applied only if the file exists. Any error, such
            // as malformed XML or an unknown enum name, is swallowed, and whatever was applied
            // before the failure is kept.
            LanguageUtils.IgnoreErrors(() =>
            {
                string path = GetDefaultConfigPath();
                if (PathCommon.GetFileExistsLong(path))
                {
                    LoadConfig(path);
                }
            });
            // Runs after the load, so the dialog opens on the first tab whatever the loaded
            // settings are.
            SelectedTabIndex = 0;
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the index is unchanged.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _SelectedTabIndex; }
            set { _SelectedTabIndex = value; RaisePropertyChanged(() => SelectedTabIndex); }
        }

        public bool IsExporting
        {
            get { return _IsExporting; }
            set
            {
                if (_IsExporting != value)
                {
                    _IsExporting = value;
                    RaisePropertyChanged(() => IsExporting);
                }
            }
        }

        /// <summary>
        /// The four column choosers are disabled under Xml, where the format setter checks every
        /// column, and also when their own section is not included.
        /// </summary>
        public bool IsFolderPermissionsColumnChooserEnabled
        {
            get
            {
                return ((FileExportFormat != ExportFileFormat.Xml) && IncludeFolderData);
            }
        }

        public bool IsFilePermissionsColumnChooserEnabled
        {
            get
            {
                return ((FileExportFormat != ExportFileFormat.Xml) && IncludeFilePermissionsData);
            }
        }

        public bool IsSharePermissionsColumnChooserEnabled
        {
            get
            {
                return ((FileExportFormat != ExportFileFormat.Xml) && IncludeSharePermissionsData);
            }
        }

        public bool IsOwnerReportColumnChooserEnabled
        {
            get
            {
                return ((FileExportFormat != ExportFileFormat.Xml) && IncludeOwnerData);
            }
        }

        public string ApplicationName
        {
            get
            {
                return GlobalStrings.ApplicationName;
            }
        }

        public List<FolderPermissionsColumn> FolderPermissionsColumns
        {
            get { return _FolderPermissionsColumns; }
        }

        public List<FilePermissionsColumn> FilePermissionsColumns
        {
            get { return _FilePermissionsColumns; }
        }

        public List<SharePermissionsColumn> SharePermissionsColumns
        {
            get { return _SharePermissionsColumns; }
        }

        public List<OwnerReportColumn> OwnerReportColumns
        {
            get { return _OwnerReportColumns; }
            set { _OwnerReportColumns = value; }
        }

        /// <summary>
        /// False for Csv and Xml. The guarded include setters ignore writes while it is false, so
        /// under those formats the stored choices stay untouched.
        /// </summary>
        public bool IncludeReportOptionEnabled
        {
            get { return ((FileExportFormat != ExportFileFormat.Csv) && (FileExportFormat != ExportFileFormat.Xml)); }
        }

        /// <summary>
        /// Group member and event log options apply only to Excel, Html and Pdf. For Xml the
        /// matching getters return true anyway; for any other format they return false.
        /// </summary>
        public bool IncludeGroupMembersOptionEnabled
        {
            get { return ((FileExportFormat == ExportFileFormat.Excel) || (FileExportFormat == ExportFileFormat.Html) || (FileExportFormat == ExportFileFormat.Pdf)); }
        }

        public bool IncludeEventLogOptionEnabled
        {
            get { return ((FileExportFormat == ExportFileFormat.Excel) || (FileExportFormat == ExportFileFormat.Html) || (FileExportFormat == ExportFileFormat.Pdf)); }
        }

        /// <summary>
        /// Offered only for Html, and only while folder data is included.
        /// </summary>
        public bool FolderDataTypeSelectionEnabled
        {
            get { return IncludeFolderData && (FileExportFormat == ExportFileFormat.Html); }
        }

        /// <summary>
        /// Depends on IncludeReportOptionEnabled rather than on the format directly, so it is false
        /// under Csv and Xml.
        /// </summary>
        public bool FilePermissionsDiffDataSelectionEnabled
        {
            get { return IncludeReportOptionEnabled && IncludeFilePermissionsData; }
        }

        public bool PromptOpenExportFile
        {
            get { return _PromptOpenExportFile; }
            set
            {
                if (_PromptOpenExportFile != value)
                {
                    _PromptOpenExportFile = value;
                    RaisePropertyChanged(() => PromptOpenExportFile);
                }
            }
        }

        public bool IncludeFolderData
        {
            // Xml and Csv report true regardless of the stored choice, and other formats use
            // _IncludeFolderData; in every case the result is false while FilePermissionsColumns
            // is empty. Example: Pdf with the field false gives false, and switching to Csv gives
            // true without touching the field.
            get { return (((FileExportFormat == ExportFileFormat.Xml) || (FileExportFormat == ExportFileFormat.Csv) || _IncludeFolderData) && (FilePermissionsColumns.Count > 0)); }
            set
            {                
                // Writes are dropped while IncludeReportOptionEnabled is false (Csv, Xml). On a
                // real change the chooser and type-selection properties are also notified, because
                // both derive from this flag.
                if ((_IncludeFolderData != value) && IncludeReportOptionEnabled)
                {
                    _IncludeFolderData = value;
                    RaisePropertyChanged(() => IncludeFolderData);
                    RaisePropertyChanged(() => IsFolderPermissionsColumnChooserEnabled);
                    RaisePropertyChanged(() => FolderDataTypeSelectionEnabled);
                }
            }
        }

        public bool IncludeFilePermissionsData
        {
            // Csv always yields false, Xml true, and other formats the stored choice, with false
            // in any format while FilePermissionsColumns is empty. Example: Html with the field
            // true and 12 file columns gives true; the same state under Csv gives false.
            get { return (((FileExportFormat != ExportFileFormat.Csv) && ((FileExportFormat == ExportFileFormat.Xml) || _IncludeFilePermissionsData)) && (FilePermissionsColumns.Count > 0)); }
            set
            {
                if ((_IncludeFilePermissionsData != value) && IncludeReportOptionEnabled)
                {
                    _IncludeFilePermissionsData = value;
                    RaisePropertyChanged(() => IncludeFilePermissionsData);
                    // The diff selection and the file column chooser both derive from this flag,
                    // so they are notified alongside it.
                    RaisePropertyChanged(() => FilePermissionsDiffDataSelectionEnabled);
                    RaisePropertyChanged(() => IsFilePermissionsColumnChooserEnabled);
                }
            }
        }

        public bool IncludeFilePermissionsDiffData
        {
            // Unlike the other section flags, this getter ignores the format and only requires a
            // non-empty FilePermissionsColumns.
            get { return (_IncludeFilePermissionsDiffData && (FilePermissionsColumns.Count > 0)); }
            set
            {
                if ((_IncludeFilePermissionsDiffData != value) && IncludeReportOptionEnabled)
                {
                    _IncludeFilePermissionsDiffData = value;
                    RaisePropertyChanged(() => IncludeFilePermissionsDiffData);
                }
            }
        }

        public bool IncludeMemberData
        {
            // Xml always includes members; Excel, Html and Pdf use the stored choice; Csv and any
            // other format give false.
            get { return ((FileExportFormat == ExportFileFormat.Xml) || ((FileExportFormat == ExportFileFormat.Excel) && _IncludeMemberData) || ((FileExportFormat == ExportFileFormat.Html) && _IncludeMemberData) || ((FileExportFormat == ExportFileFormat.Pdf) && _IncludeMemberData)); }
            set
            {
                // This setter is not guarded by IncludeReportOptionEnabled. A choice made under
                // Csv is therefore stored and shows again after switching to Html.
                if (_IncludeMemberData != value)
                {
                    _IncludeMemberData = value;
                    RaisePropertyChanged(() => IncludeMemberData);
                }
            }
        }

        public bool IncludeEventLogData
        {
            // Same format rule as IncludeMemberData, applied to the stored event log choice.
            get { return ((FileExportFormat == ExportFileFormat.Xml) || ((FileExportFormat == ExportFileFormat.Excel) && _IncludeEventLogData) || ((FileExportFormat == ExportFileFormat.Html) && _IncludeEventLogData) || ((FileExportFormat == ExportFileFormat.Pdf) && _IncludeEventLogData)); }
            set
            {
                if (_IncludeEventLogData != value)
                {
                    _IncludeEventLogData = value;
                    RaisePropertyChanged(() => IncludeEventLogData);
                }
            }
        }

        public bool IncludeOwnerData
        {
            // Same pattern as IncludeFilePermissionsData, except that the emptiness check uses
            // OwnerReportColumns.
            get { return (((FileExportFormat != ExportFileFormat.Csv) && ((FileExportFormat == ExportFileFormat.Xml) || _IncludeOwnerData)) && (OwnerReportColumns.Count > 0)); }
            set
            {
                if ((_IncludeOwnerData != value) && IncludeReportOptionEnabled)
                {
                    _IncludeOwnerData = value;
                    RaisePropertyChanged(() => IncludeOwnerData);
                }
            }
        }

        public bool IncludeSharePermissionsData
        {
            // Csv gives false, Xml true and other formats the stored choice; the result is false
            // whenever SharePermissionsColumns is empty.
            get { return (((FileExportFormat != ExportFileFormat.Csv) && ((FileExportFormat == ExportFileFormat.Xml) || _IncludeSharePermissionsData)) && (SharePermissionsColumns.Count > 0)); }
            set
            {
                if ((_IncludeSharePermissionsData != value) && IncludeReportOptionEnabled)
                {
                    _IncludeSharePermissionsData = value;
                    RaisePropertyChanged(() => IncludeSharePermissionsData);
                }
            }
        }

        public HtmlReportExporter.HTMLExportMode HTMLExportMode
        {
            get { return _HtmlExportMode; }
            set { if (_HtmlExportMode != value) { _HtmlExportMode = value; RaisePropertyChanged(() => HTMLExportMode); } }
        }

        public ReportExporter.ExportFileFormat FileExportFormat
        {
            get { return _FileExportFormat; }
            set
            {
                // Everything below runs only on an actual change. Reassigning the same format
                // therefore keeps the current HTML mode and column checks.
                if (_FileExportFormat != value)
                {
                    _FileExportFormat = value;
                    // Html switches to Tree and every other format to ReportOnly. Example:
                    // choosing Pdf gives ReportOnly, and a later return to Html gives Tree again,
                    // replacing any mode picked in between.
                    HTMLExportMode = (_FileExportFormat == ReportExporter.ExportFileFormat.Html ? HtmlReportExporter.HTMLExportMode.Tree : HtmlReportExporter.HTMLExportMode.ReportOnly);
                    // Xml sets the mode back to Tree and checks every column in all four lists.
                    // The choosers are disabled for Xml, so these checks cannot be changed in the
                    // UI while it stays selected.
                    if (_FileExportFormat == ReportExporter.ExportFileFormat.Xml)
                    {
                        HTMLExportMode = HtmlReportExporter.HTMLExportMode.Tree;
                        foreach (FolderPermissionsColumn column21 in FolderPermissionsColumns)
                        {
                            column21.IsChecked = true;
                        }
                        foreach (FilePermissionsColumn column21 in FilePermissionsColumns)
                        {
                            column21.IsChecked = true;
                        }
                        foreach (SharePermissionsColumn column in SharePermissionsColumns)
                        {
                            column.IsChecked = true;
                        }
                        foreach (OwnerReportColumn column3 in OwnerReportColumns)
                        {
                            column3.IsChecked = true;
                        }
                    }
                    // Called last, once the mode and columns are settled, and only when the format
                    // actually changed.
                    Rebind();
                }
            }
        }

        public RelayCommand ExportCommand
        {
            get { return _ExportCommand; }
            set { _ExportCommand = value; }
        }

        public RelayCommand HelpCommand
        {
            get { return _HelpCommand; }
            set { _HelpCommand = value; }
        }

        public RelayCommand ChooseFolderColumnsCommand
        {
            get { return _ChooseFolderColumnsCommand; }
            set { _ChooseFolderColumnsCommand = value; }
        }

        public RelayCommand ChooseFileColumnsCommand
        {
            get { return _ChooseFileColumnsCommand; }
            set { _ChooseFileColumnsCommand = value; }
        }

        public RelayCommand EditHtmlStyleCommand
        {
            get { return _EditHtmlStyleCommand; }
            set { _EditHtmlStyleCommand = value; }
        }

        public RelayCommand<string> SaveExportConfigCommand
        {
            get { return _SaveExportConfigCommand; }
            set { _SaveExportConfigCommand = value; }
        }

        public RelayCommand<string> LoadExportConfigCommand
        {
            get { return _LoadExportConfigCommand; }
            set { _LoadExportConfigCommand = value; }
        }

        /// <summary>
        /// Saves to the same default file the constructor loads. Errors are ignored, so this never
        /// throws to its caller.
        /// </summary>
        public void SaveDefaultConfig()
        {
            LanguageUtils.IgnoreErrors(() =>
            {
                WriteConfig(GetDefaultConfigPath());
            });
        }

        /// <summary>
        /// Needs no instance state; the help topic string comes from AppStrings.
        /// </summary>
        public static void OpenHelp()
        {
            HelpLauncher.ShowHelp(AppStrings.Get(-652484720));
        }

        /// <summary>
        /// Only Html exports skip the license check. On a LicenseException the message is shown if
        /// a main window exists, and the export stops either way; other exceptions from the check
        /// propagate.
        /// </summary>
        public void Export()
        {
            if (FileExportFormat != ReportExporter.ExportFileFormat.Html)
            {
                try
                {
                    LicenseGate.CheckFeature(AppStrings.Get(-652484768), GlobalSettings.Instance.License);
                }
                catch (PermissionsReporter.Licensing.LicenseException)
                {
                    if (System.Windows.Application.Current.MainWindow != null)
                    {
                        LicenseGate.ShowLicenseMessage(System.Windows.Application.Current.MainWindow, AppStrings.Get(-652484745) + GlobalStrings.ApplicationName + AppStrings.Get(-652484792));
                    }
                    return;
                }
            }

            // A null or empty path means the user dismissed the prompt, and nothing is started.
            string path = ReportExporter.PromptForExportPath(FileExportFormat);
            if (!String.IsNullOrEmpty(path))
            {
                StartExport(path);
            }
        }

        /// <summary>
        /// Does nothing before the first export, because no exporter exists yet.
        /// </summary>
        public void CancelExport()
        {
            if (_Exporter != null)
            {
                _Exporter.Cancel();
            }
        }

        /// <summary>
        /// False before any export. Afterwards it is true unless the latest export was cancelled,
        /// whether that export has finished, failed or is still running.
        /// </summary>
        public bool HasOutputFile()
        {
            if (_Exporter != null)
            {
                return !_Exporter.IsCancelled();
            }
            return false;
        }

        /// <summary>
        /// Combines the application data folder from PathCommon with a fixed file name from
        /// AppStrings. Both the constructor's load and SaveDefaultConfig use this path.
        /// </summary>
        private static string GetDefaultConfigPath()
        {
            return System.IO.Path.Combine(PathCommon.GetAppDataFolderPath(true, null), AppStrings.Get(-652484875));
        }

        /// <summary>
        /// A null or empty path opens a file dialog, and cancelling it or picking nothing returns
        /// without changes. Values are applied one by one through the properties, so every setter
        /// rule holds; for instance, a saved owner flag is ignored while the loaded format is Csv
        /// or Xml. Missing elements leave current values. Malformed XML, unknown enum text or a
        /// non-boolean value throws, and settings applied before it remain.
        /// </summary>
        public void LoadConfig(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    DefaultExt = AppStrings.Get(-652480044),
                    Filter = GlobalStrings.XmlFileFilter 
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    if (!String.IsNullOrEmpty(openFileDialog.FileName))
                    {
                        path = openFileDialog.FileName;
                    }
                }
            }

            if (String.IsNullOrEmpty(path))
            {
                return;
            }

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(path);
            // Nothing is applied unless both the root settings element and its group element
            // exist.
            XmlNode nodeSettings = xmlDocument.SelectSingleNode(AppStrings.Get(-652479548));
            if (nodeSettings != null)
            {
                XmlNode nodeFiles = nodeSettings.SelectSingleNode(AppStrings.Get(-652484954));
                if (nodeFiles != null)
                {
                    // The saved format is applied before the include flags, so the guarded setters
                    // accept the values the file holds.
                    XmlNode nodeSavedFileType = nodeFiles.SelectSingleNode(AppStrings.Get(-652492294));
                    if (nodeSavedFileType != null)
                    {
                        // WriteConfig stores the format as its integer value, and Enum.Parse
                        // accepts that numeric text as well as an enum name.
                        FileExportFormat = (ExportFileFormat)Enum.Parse(typeof(ExportFileFormat), nodeSavedFileType.InnerText);
                    }

                    XmlNode nodeMembers = nodeFiles.SelectSingleNode(AppStrings.Get(-652484941));
                    if (nodeMembers != null)
                    {
                        // Convert.ToBoolean on a string accepts only true or false text, ignoring
                        // case; any other text throws a FormatException.
                        IncludeMemberData = Convert.ToBoolean(nodeMembers.InnerText);
                    }

                    XmlNode nodeEventLog = nodeFiles.SelectSingleNode(AppStrings.Get(-652484981));
                    if (nodeEventLog != null)
                    {
                        IncludeEventLogData = Convert.ToBoolean(nodeEventLog.InnerText);
                    }

                    XmlNode nodeOwner = nodeFiles.SelectSingleNode(AppStrings.Get(-652485011));
                    if (nodeOwner != null)
                    {
                        IncludeOwnerData = Convert.ToBoolean(nodeOwner.InnerText);
                    }

                    XmlNode nodePermissions = nodeFiles.SelectSingleNode(AppStrings.Get(-652484998));
                    if (nodePermissions != null)
                    {
                        IncludeFilePermissionsData = Convert.ToBoolean(nodePermissions.InnerText);
                    }

                    XmlNode nodeDiffPermissions = nodeFiles.SelectSingleNode(AppStrings.Get(-652485083));
                    if (nodeDiffPermissions != null)
                    {
                        IncludeFilePermissionsDiffData = Convert.ToBoolean(nodeDiffPermissions.InnerText);
                    }

                    XmlNode nodeFolder = nodeFiles.SelectSingleNode(AppStrings.Get(-652485120));
                    if (nodeFolder != null)
                    {
                        IncludeFolderData = Convert.ToBoolean(nodeFolder.InnerText);
                    }

                    XmlNode nodeShare = nodeFiles.SelectSingleNode(AppStrings.Get(-652485096));
                    if (nodeShare != null)
                    {
                        IncludeSharePermissionsData = Convert.ToBoolean(nodeShare.InnerText);
                    }

                    XmlNode nodeFileType = nodeFiles.SelectSingleNode(AppStrings.Get(-652492294));
                    if (nodeFileType != null)
                    {
                        // The format was already applied before the include flags, so setting
                        // it again here changes nothing. A change of format resets HTMLExportMode
                        // and, for Xml, checks every column; the HTML mode
                        // and column states read below then override those resets, so this must
                        // stay ahead of them.
                        FileExportFormat = (ExportFileFormat)Enum.Parse(typeof(ExportFileFormat), nodeFileType.InnerText);
                    }

                    XmlNode nodeHtmlExportMode = nodeFiles.SelectSingleNode(AppStrings.Get(-652492333));
                    if (nodeHtmlExportMode != null)
                    {
                        HTMLExportMode = (HtmlReportExporter.HTMLExportMode)Enum.Parse(typeof(HtmlReportExporter.HTMLExportMode), nodeHtmlExportMode.InnerText);
                    }

                    XmlNode nodePromptOpenFile = nodeFiles.SelectSingleNode(AppStrings.Get(-652492370));
                    if (nodePromptOpenFile != null)
                    {
                        PromptOpenExportFile = Convert.ToBoolean(nodePromptOpenFile.InnerText);
                    }

                    // Each column entry needs both a checked child and an option child. The option
                    // text is parsed as the column enum and matched against the existing list.
                    // Entries whose option is not in the list are skipped, list columns missing
                    // from the file keep their current check, and with duplicate entries the last
                    // one wins.
                    XmlNode nodeFolderColumns = nodeFiles.SelectSingleNode(AppStrings.Get(-652492413));
                    if (nodeFolderColumns != null)
                    {
                        XmlNodeList folderColumnNodes = nodeFolderColumns.SelectNodes(AppStrings.Get(-652492448));
                        if (folderColumnNodes != null)
                        {
                            foreach (XmlNode columnNode in folderColumnNodes)
                            {
                                if (columnNode != null)
                                {
                                    XmlNode isCheckedNode = columnNode.SelectSingleNode(AppStrings.Get(-652492425));
                                    if (isCheckedNode != null)
                                    {
                                        XmlNode columnOptionNode = columnNode.SelectSingleNode(AppStrings.Get(-652492475));
                                        if (columnOptionNode != null)
                                        {
                                            FolderPermissionsColumn.FolderPermissionsColumnEnum folderOption = (FolderPermissionsColumn.FolderPermissionsColumnEnum)Enum.Parse(typeof(FolderPermissionsColumn.FolderPermissionsColumnEnum), columnOptionNode.InnerText);
                                            FolderPermissionsColumn folderColumn = FolderPermissionsColumns.Find(column => column.FolderPermissionsColumnOption == folderOption);
                                            if (folderColumn != null)
                                            {
                                                folderColumn.IsChecked = Convert.ToBoolean(isCheckedNode.InnerText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The file, share and owner blocks repeat the folder logic, each against its
                    // own list and enum type.
                    XmlNode nodeFileColumns = nodeFiles.SelectSingleNode(AppStrings.Get(-652492472));
                    if (nodeFileColumns != null)
                    {
                        XmlNodeList fileColumnNodes = nodeFileColumns.SelectNodes(AppStrings.Get(-652492448));
                        if (fileColumnNodes != null)
                        {
                            foreach (XmlNode columnNode2 in fileColumnNodes)
                            {
                                if (columnNode2 != null)
                                {
                                    XmlNode isCheckedNode2 = columnNode2.SelectSingleNode(AppStrings.Get(-652492425));
                                    if (isCheckedNode2 != null)
                                    {
                                        XmlNode columnOptionNode2 = columnNode2.SelectSingleNode(AppStrings.Get(-652492475));
                                        if (columnOptionNode2 != null)
                                        {
                                            FilePermissionsColumn.FilePermissionsColumnEnum fileOption = (FilePermissionsColumn.FilePermissionsColumnEnum)Enum.Parse(typeof(FilePermissionsColumn.FilePermissionsColumnEnum), columnOptionNode2.InnerText);
                                            FilePermissionsColumn fileColumn = FilePermissionsColumns.Find(column => column.FilePermissionsColumnOption == fileOption);
                                            if (fileColumn != null)
                                            {
                                                fileColumn.IsChecked = Convert.ToBoolean(isCheckedNode2.InnerText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    XmlNode nodeShareColumns = nodeFiles.SelectSingleNode(AppStrings.Get(-652492497));
                    if (nodeShareColumns != null)
                    {
                        XmlNodeList shareColumnNodes = nodeShareColumns.SelectNodes(AppStrings.Get(-652492448));
                        if (shareColumnNodes != null)
                        {
                            foreach (XmlNode columnNode3 in shareColumnNodes)
                            {
                                if (columnNode3 != null)
                                {
                                    XmlNode isCheckedNode3 = columnNode3.SelectSingleNode(AppStrings.Get(-652492425));
                                    if (isCheckedNode3 != null)
                                    {
                                        XmlNode columnOptionNode3 = columnNode3.SelectSingleNode(AppStrings.Get(-652492475));
                                        if (columnOptionNode3 != null)
                                        {
                                            SharePermissionsColumn.SharePermissionsColumnEnum shareOption = (SharePermissionsColumn.SharePermissionsColumnEnum)Enum.Parse(typeof(SharePermissionsColumn.SharePermissionsColumnEnum), columnOptionNode3.InnerText);
                                            SharePermissionsColumn shareColumn = SharePermissionsColumns.Find(column => column.SharePermissionsColumnOption == shareOption);
                                            if (shareColumn != null)
                                            {
                                                shareColumn.IsChecked = Convert.ToBoolean(isCheckedNode3.InnerText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    XmlNode nodeOwnerColumns = nodeFiles.SelectSingleNode(AppStrings.Get(-652492531));
                    if (nodeOwnerColumns != null)
                    {
                        XmlNodeList ownerColumnNodes = nodeOwnerColumns.SelectNodes(AppStrings.Get(-652492448));
                        if (ownerColumnNodes != null)
                        {
                            foreach (XmlNode columnNode4 in ownerColumnNodes)
                            {
                                if (columnNode4 != null)
                                {
                                    XmlNode isCheckedNode4 = columnNode4.SelectSingleNode(AppStrings.Get(-652492425));
                                    if (isCheckedNode4 != null)
                                    {
                                        XmlNode columnOptionNode4 = columnNode4.SelectSingleNode(AppStrings.Get(-652492475));
                                        if (columnOptionNode4 != null)
                                        {
                                            OwnerReportColumn.OwnerReportColumnEnum ownerOption = (OwnerReportColumn.OwnerReportColumnEnum)Enum.Parse(typeof(OwnerReportColumn.OwnerReportColumnEnum), columnOptionNode4.InnerText);
                                            OwnerReportColumn ownerColumn = OwnerReportColumns.Find(column => column.OwnerReportColumnEnumOption == ownerOption);
                                            if (ownerColumn != null)
                                            {
                                                ownerColumn.IsChecked = Convert.ToBoolean(isCheckedNode4.InnerText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }          
        }

        /// <summary>
        /// Write failures are reported through the Messenger with a prefixed message instead of
        /// being thrown to the command.
        /// </summary>
        public void SaveConfig(string path)
        {
            try
            {
                WriteConfig(path);
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new Exception(AppStrings.Get(-652492572) + ex.Message, ex));
            }
        }

        /// <summary>
        /// A null or empty path opens a save dialog whose suggested file name is the same string
        /// used for the group element, and cancelling returns without writing. FileMode.Create
        /// overwrites an existing file.
        /// </summary>
        public void WriteConfig(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = AppStrings.Get(-652484954),
                    DefaultExt = AppStrings.Get(-652480044),
                    Filter = GlobalStrings.XmlFileFilter 
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    if (!String.IsNullOrEmpty(saveFileDialog.FileName))
                    {
                        path = saveFileDialog.FileName;
                    }
                }
            }

            if (String.IsNullOrEmpty(path))
            {
                return;
            }

            using (FileStream fileStream = new FileStream(path, FileMode.Create))
            using (XmlWriter xmlWriter = XmlWriter.Create(fileStream, new XmlWriterSettings
            {
                Indent = true
            }))
            {
                // Values are written through the public getters, so the file holds effective
                // values rather than raw choices. Example: format Csv with _IncludeOwnerData true
                // saves false for the owner flag, and Xml saves true for members and event log
                // whatever was stored.
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement(AppStrings.Get(-652479548));
                xmlWriter.WriteElementString(AppStrings.Get(-652492560), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString());
                xmlWriter.WriteStartElement(AppStrings.Get(-652484954));
                xmlWriter.WriteElementBool(AppStrings.Get(-652484941), IncludeMemberData);
                xmlWriter.WriteElementBool(AppStrings.Get(-652484981), IncludeEventLogData);
                xmlWriter.WriteElementBool(AppStrings.Get(-652485011), IncludeOwnerData);
                xmlWriter.WriteElementBool(AppStrings.Get(-652484998), IncludeFilePermissionsData);
                xmlWriter.WriteElementBool(AppStrings.Get(-652485083), IncludeFilePermissionsDiffData);
                xmlWriter.WriteElementBool(AppStrings.Get(-652485120), IncludeFolderData);
                xmlWriter.WriteElementBool(AppStrings.Get(-652485096), IncludeSharePermissionsData);
                // The format is written after the include flags, but LoadConfig applies it first
                // regardless of position, because it selects nodes by name.
                xmlWriter.WriteElementInt(AppStrings.Get(-652492294), (int)FileExportFormat);
                xmlWriter.WriteElementInt(AppStrings.Get(-652492333), (int)HTMLExportMode);
                xmlWriter.WriteElementBool(AppStrings.Get(-652492370), PromptOpenExportFile);
                WriteColumns(xmlWriter, AppStrings.Get(-652492413), FolderPermissionsColumns);
                WriteColumns(xmlWriter, AppStrings.Get(-652492472), FilePermissionsColumns);
                WriteColumns(xmlWriter, AppStrings.Get(-652492497), SharePermissionsColumns);
                WriteColumns(xmlWriter, AppStrings.Get(-652492531), OwnerReportColumns);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }
        }

        /// <summary>
        /// Each column becomes one entry holding its description, its option as an int and its
        /// check state, and LoadConfig matches entries by the option alone. The typed lists can be
        /// passed here through IEnumerable covariance, since each column type is a ReportColumn.
        /// </summary>
        private static void WriteColumns(XmlWriter writer, string elementName, IEnumerable<ReportColumn> columns)
        {
            writer.WriteStartElement(elementName);
            foreach (ReportColumn column in columns)
            {
                writer.WriteStartElement(AppStrings.Get(-652492448));
                writer.WriteElementString(AppStrings.Get(-652485523), column.ColumnDescription);
                writer.WriteElementInt(AppStrings.Get(-652492475), column.ColumnOptionAsInt);
                writer.WriteElementBool(AppStrings.Get(-652492425), column.IsChecked);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Builds a new exporter from the checked columns of each list. Where is deferred, so each
        /// filter reads IsChecked when the exporter enumerates the sequence, not at this point.
        /// </summary>
        public void StartExport(string path)
        {
            _Exporter = new ReportExporter(
                FolderPermissionsColumns.Where((FolderPermissionsColumn column) => column.IsChecked),
                FilePermissionsColumns.Where((FilePermissionsColumn column) => column.IsChecked),
                SharePermissionsColumns.Where((SharePermissionsColumn column) => column.IsChecked),
                OwnerReportColumns.Where((OwnerReportColumn column) => column.IsChecked));
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            // The format, mode and include flags are read through their getters on the worker
            // thread when the work runs, so the exporter receives the effective, format-adjusted
            // values.
            backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                _Exporter.Export(path, FileExportFormat, IncludeFolderData, IncludeOwnerData, IncludeFilePermissionsData, IncludeFilePermissionsDiffData, IncludeSharePermissionsData, IncludeMemberData, HTMLExportMode, IncludeEventLogData);
            };
            // BackgroundWorker raises this on the context captured by RunWorkerAsync, which is the
            // UI thread when the export is started from it. Outcomes are checked in order: error,
            // then cancellation, then a missing output file, then success.
            backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                // Cleared before any branch, so the busy state ends even after an error.
                IsExporting = false;
                if (e.Error != null)
                {
                    Messenger.Default.Send(new Exception(AppStrings.Get(-652485413) + e.Error.Message, e.Error));
                }
                else if (_Exporter.IsCancelled())
                {
                    // On cancellation the partial output is deleted, ignoring errors such as the
                    // file never having been created, and then a notification is sent.
                    LanguageUtils.IgnoreErrors(delegate
                    {
                        PathCommon.DeleteFilePathLong(path, true);
                    });
                    Messenger.Default.Send(new NotificationMessage(this, AppStrings.Get(-652488633)));
                }
                else if (!PathCommon.GetFileExistsLong(path))
                {
                    Messenger.Default.Send(new FileNotFoundException(AppStrings.Get(-652484684) + path + AppStrings.Get(-652484677)));
                }
                else
                {
                    // Success sends a question whose callback receives the user's answer. A true
                    // answer opens the file, and any error while opening it goes back through the
                    // Messenger.
                    NotificationMessageAction<bool> send = new NotificationMessageAction<bool>(this, AppStrings.Get(-652488629), delegate(bool openFile)
                    {
                        if (openFile)
                        {
                            try
                            {
                                PathHelper.OpenPath(path);
                            }
                            catch (Exception ex)
                            {
                                Messenger.Default.Send(ex);
                            }
                        }
                    });
                    Messenger.Default.Send(send);
                }
            };
            // Set before RunWorkerAsync, so the busy state is raised before the completion handler
            // can clear it.
            IsExporting = true;
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Selects tab 2, the file column tab that ChooseFileColumnsCommand shows.
        /// </summary>
        private void ShowFileColumnsTab()
        {
            SelectedTabIndex = 2;
        }
    }
}
