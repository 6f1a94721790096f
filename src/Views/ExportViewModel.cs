/*
 * Backs the export dialog. It holds the chosen report sections, columns, file format and HTML
 * mode, saves and loads them as an XML configuration file, and runs the export on a background
 * thread. Each Include* property pairs a stored flag with the current FileExportFormat: the getter
 * reports the effective choice for that format, and the setter drops changes for formats that do
 * not allow them. FileExportFormat must be applied before the section flags and before
 * HTMLExportMode, because its setter resets the mode and, for Xml, checks every column.
 * StartExport hands the checked columns to a new ReportExporter, and results, errors and the
 * open-file question go out through the MvvmLight Messenger.
 */
#region Using
using PermissionsReporter.Controls.Export;
using PermissionsReporter.Controls.Tasks;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Properties;
using PermissionsReporter.ViewModel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Microsoft.Win32;
using PermissionsReporter.Core.FileSystem;
using ExportFileFormat = Views.ReportExporter.ExportFileFormat;
using HTMLExportMode = Views.HtmlReportOptions.HTMLExportMode;
#endregion

namespace Views
{
    /// <summary>
    /// View model bound by the export dialog. The constructor wires every command and then tries to
    /// read the default configuration file, so a new instance reflects the file written by
    /// SaveDefaultExportConfig when that file exists.
    /// </summary>
    public sealed class ExportViewModel : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Replaced by each StartExport call and kept afterwards, so ReleaseExporter and
        /// HasExportResult act on the most recent export; null until the first export starts.
        /// </summary>
        private ReportExporter exporter;

        /// <summary>
        /// Stored choices behind IncludeOwnerData, IncludeFilePermissionsData,
        /// IncludeFilePermissionsDiffData, IncludeFolderData and PromptOpenExportFile, in that
        /// order. Apart from PromptOpenExportFile, the public getters combine these with the
        /// current format rather than returning them directly.
        /// </summary>
        private bool iseOwnerData, isePermissionsData, iseDiffData, iseAllData, isePromptOpenExportFile;

        /// <summary>
        /// Stored choices behind IncludeMemberData, IncludeEventLogData and
        /// IncludeSharePermissionsData, plus the busy flag that StartExport sets before the worker
        /// starts and clears when it completes.
        /// </summary>
        private bool iseEltEnabled, iseElEnabled, iseSeaEnabled, isExporting;

        /// <summary>
        /// Current export format; every Include* getter and enabled-state property reads it, and
        /// only the FileExportFormat setter changes it.
        /// </summary>
        private ExportFileFormat iseFileExportFormat;

        private HTMLExportMode iseHTMLExportMode;

        /// <summary>
        /// Backs SelectedTabIndex, which the two column-chooser commands move.
        /// </summary>
        private int iseSelectedTabIndex;

        /// <summary>
        /// Filled from AllValues in the constructor; each entry's IsChecked decides whether
        /// StartExport passes it to the exporter, and it is saved per column in the configuration
        /// file. The file and share lists below work the same way.
        /// </summary>
        private readonly List<FolderPermissionColumn> folderPermissionsColumns;

        private readonly List<FilePermissionColumn> filePermissionsColumns;

        private readonly List<SharePermissionColumn> sharePermissionsColumns;

        /// <summary>
        /// Unlike the other three lists this one is not readonly and can be replaced through
        /// OwnerReportColumns; IncludeOwnerData reads its Count, so it must not be null when that
        /// getter runs.
        /// </summary>
        private List<OwnerReportColumn> ownerReportColumns;

        /// <summary>
        /// Exposed through the matching properties and each assigned once in the constructor.
        /// </summary>
        private RelayCommand exportCommand, helpCommand, chooseFolderColumnsCommand, chooseFilesColumnsCommand,
            editHtmlStyleCommand;

        /// <summary>
        /// Take a configuration path; a null or empty path makes the read or write ask the user
        /// with a file dialog.
        /// </summary>
        private RelayCommand<string> saveExportCfgCommand, loadExportCfgCommand;
        #endregion

        #region Properties
        public ExportViewModel()
        {
            // Initialize Variables
            PromptOpenExportFile = true;
            // These setters run while the format field still holds the enum's default value, so
            // the ones guarded by IncludeReportOptionEnabled store their flag only if that default
            // is neither Csv nor Xml.
            IncludeMemberData = true;
            IncludeOwnerData = true;
            IncludeFilePermissionsData = true;
            IncludeFilePermissionsDiffData = true;
            IncludeFolderData = true;
            IncludeSharePermissionsData = true;
            IncludeEventLogData = true;

            // Columns start in the state AllValues returns them; the default configuration load
            // below may change their checked state.
            folderPermissionsColumns = FolderPermissionColumn.AllValues();
            filePermissionsColumns = FilePermissionColumn.AllValues();
            sharePermissionsColumns = SharePermissionColumn.AllValues();
            OwnerReportColumns = OwnerReportColumn.AllValues();

            // When the format actually changes, setting Html makes the format setter switch
            // HTMLExportMode to Summary; the next line then sets Tree, so a new instance starts in
            // Tree mode.
            FileExportFormat = ExportFileFormat.Html;
            HTMLExportMode = HTMLExportMode.Tree;

            // Html export needs no license check. Every other format first verifies the product
            // license; on LicenseException it shows a notice, only if a main window exists, and
            // returns without asking for a path. A null or empty path from the save prompt starts
            // nothing.
            ExportCommand = new RelayCommand(delegate
            {
                if (iseFileExportFormat != ExportFileFormat.Html)
                {
                    try
                    {
                        MessageBoxHelper.VerifySimpleLicense(GlobalStrings.ProLicenseFeatureName,
                            GlobalSettings.Instance.License);
                    }
                    catch (PermissionsReporter.Licensing.LicenseException)
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            MessageBoxHelper.ShowInformation(Application.Current.MainWindow,
                                "A " + GlobalStrings.ApplicationName +
                                " product license is required to export the specified format type.");
                        }

                        return;
                    }
                }

                var filePath = ReportExporter.PromptSavePath(iseFileExportFormat);
                if (!string.IsNullOrEmpty(filePath))
                {
                    StartExport(filePath);
                }
            });
            HelpCommand = new RelayCommand(OpenHelp);
            ChooseFolderColumnsCommand = new RelayCommand(ChooseFolderColumns);
            ChooseFileColumnsCommand = new RelayCommand(ChooseFileColumns);
            SaveExportConfigCommand = new RelayCommand<string>(SaveExportConfigSafe);
            LoadExportConfigCommand = new RelayCommand<string>(LoadExportConfigSafe);
            // Opens the application template path; any exception is passed to the Messenger rather
            // than thrown out of the command.
            EditHtmlStyleCommand = new RelayCommand(delegate
            {
                try
                {
                    PathHelper.OpenPath(PathHelper.GetAppTemplatePath());
                }
                catch (Exception ex)
                {
                    Messenger.Default.Send(ex);
                }
            });
            // Reads configuration.xml from the app data folder only when the file exists, inside
            // LanguageUtils.IgnoreErrors, as SaveDefaultExportConfig does for the matching write.
            // The read goes through the public setters, so it may raise property changes and
            // re-check columns before the constructor finishes.
            LanguageUtils.IgnoreErrors(delegate
            {
                var defaultConfigPath = GetDefaultConfigPath();
                if (PathCommon.GetFileExistsLong(defaultConfigPath))
                {
                    ReadExportConfig(defaultConfigPath);
                }
            });
            SelectedTabIndex = 0;
        }

        public int SelectedTabIndex
        {
            get => iseSelectedTabIndex;
            // Raises PropertyChanged on every assignment, even when the index is unchanged, unlike
            // the other setters here.
            set
            {
                iseSelectedTabIndex = value;
                RaisePropertyChanged(() => SelectedTabIndex);
            }
        }

        /// <summary>
        /// True from just before the background export starts until its completion handler runs.
        /// </summary>
        public bool IsExporting
        {
            get => isExporting;
            set
            {
                if (isExporting != value)
                {
                    isExporting = value;
                    RaisePropertyChanged(() => IsExporting);
                }
            }
        }


        /// <summary>
        /// Column choosers are disabled for Xml because choosing Xml checks every column. For other
        /// formats a chooser is enabled only when its section is included.
        /// </summary>
        public bool IsFolderPermissionsColumnChooserEnabled =>
            iseFileExportFormat != ExportFileFormat.Xml && IncludeFolderData;

        public bool IsFilePermissionsColumnChooserEnabled => iseFileExportFormat != ExportFileFormat.Xml && IncludeFilePermissionsData;
        public bool IsSharePermissionsColumnChooserEnabled => iseFileExportFormat != ExportFileFormat.Xml && IncludeSharePermissionsData;
        public bool IsOwnerReportColumnChooserEnabled => iseFileExportFormat != ExportFileFormat.Xml && IncludeOwnerData;

        public string ApplicationName => GlobalStrings.ApplicationName;

        public List<FolderPermissionColumn> FolderPermissionsColumns => folderPermissionsColumns;

        public List<FilePermissionColumn> FilePermissionsColumns => filePermissionsColumns;

        public List<SharePermissionColumn> SharePermissionsColumns => sharePermissionsColumns;

        public List<OwnerReportColumn> OwnerReportColumns
        {
            get => ownerReportColumns;
            set => ownerReportColumns = value;
        }

        /// <summary>
        /// Section options can be edited only when the format is neither Csv nor Xml; the guarded
        /// Include* setters check this and silently drop changes otherwise.
        /// </summary>
        public bool IncludeReportOptionEnabled =>
            iseFileExportFormat != ExportFileFormat.Csv && iseFileExportFormat != ExportFileFormat.Xml;

        /// <summary>
        /// Member and event log options apply only to Excel, Html and Pdf. Their getters return
        /// false for any other format except Xml, which turns them on.
        /// </summary>
        public bool IncludeGroupMembersOptionEnabled => iseFileExportFormat == ExportFileFormat.Excel ||
                                                        iseFileExportFormat == ExportFileFormat.Html ||
                                                        iseFileExportFormat == ExportFileFormat.Pdf;

        public bool IncludeEventLogOptionEnabled => iseFileExportFormat == ExportFileFormat.Excel ||
                                                        iseFileExportFormat == ExportFileFormat.Html ||
                                                        iseFileExportFormat == ExportFileFormat.Pdf;

        /// <summary>
        /// The folder data type choice is offered only for Html with folder data included.
        /// </summary>
        public bool FolderDataTypeSelectionEnabled => IncludeFolderData && iseFileExportFormat == ExportFileFormat.Html;

        /// <summary>
        /// Requires both editable section options and included file permissions, so it is off for
        /// Csv and Xml.
        /// </summary>
        public bool FilePermissionsDiffDataSelectionEnabled => IncludeReportOptionEnabled && IncludeFilePermissionsData;

        public bool PromptOpenExportFile
        {
            get => isePromptOpenExportFile;
            set
            {
                if (isePromptOpenExportFile != value)
                {
                    isePromptOpenExportFile = value;
                    RaisePropertyChanged(() => PromptOpenExportFile);
                }
            }
        }

        /// <summary>
        /// For Xml and Csv the getter ignores iseAllData; for other formats the stored flag
        /// decides. The setter stores only while IncludeReportOptionEnabled is true, so under Csv
        /// setting it to false changes nothing and the getter keeps its value. It also raises the
        /// two enabled-state properties that depend on this one.
        /// </summary>
        public bool IncludeFolderData
        {
            get => (iseFileExportFormat == ExportFileFormat.Xml || iseFileExportFormat == ExportFileFormat.Csv ||
                    iseAllData) && FilePermissionsColumns.Count > 0;
            set
            {
                if (iseAllData != value && IncludeReportOptionEnabled)
                {
                    iseAllData = value;
                    RaisePropertyChanged(() => IncludeFolderData);
                    RaisePropertyChanged(() => IsFolderPermissionsColumnChooserEnabled);
                    RaisePropertyChanged(() => FolderDataTypeSelectionEnabled);
                }
            }
        }

        /// <summary>
        /// Always false for Csv. For Xml it ignores isePermissionsData, so Xml includes file
        /// permissions whenever a file column exists; for other formats the stored flag decides. An
        /// empty column list turns it off. Besides its own change, the setter notifies the diff and
        /// chooser properties that read it.
        /// </summary>
        public bool IncludeFilePermissionsData
        {
            get

                =>
                    iseFileExportFormat != ExportFileFormat.Csv &&
                    (iseFileExportFormat == ExportFileFormat.Xml || isePermissionsData) &&
                    FilePermissionsColumns.Count > 0;
            set
            {
                if (isePermissionsData != value && IncludeReportOptionEnabled)
                {
                    isePermissionsData = value;
                    RaisePropertyChanged(() => IncludeFilePermissionsData);
                    RaisePropertyChanged(() => FilePermissionsDiffDataSelectionEnabled);
                    RaisePropertyChanged(() => IsFilePermissionsColumnChooserEnabled);
                }
            }
        }

        /// <summary>
        /// The getter is not tied to the format, only to the stored flag and a non-empty file
        /// column list. The setter still refuses changes under Csv and Xml, so the flag keeps the
        /// value it had when one of those was selected.
        /// </summary>
        public bool IncludeFilePermissionsDiffData
        {
            get => iseDiffData && FilePermissionsColumns.Count > 0;
            set
            {
                if (iseDiffData != value && IncludeReportOptionEnabled)
                {
                    iseDiffData = value;
                    RaisePropertyChanged(() => IncludeFilePermissionsDiffData);
                }
            }
        }

        /// <summary>
        /// Xml turns member data on; Excel, Html and Pdf follow iseEltEnabled; any other format,
        /// Csv included, gives false. The setter has no format guard. For example, setting it true
        /// under Csv stores the flag while the getter stays false, and switching to Html then makes
        /// the getter return true.
        /// </summary>
        public bool IncludeMemberData
        {
            get => iseFileExportFormat == ExportFileFormat.Xml ||
                   (iseFileExportFormat == ExportFileFormat.Excel && iseEltEnabled) ||
                   (iseFileExportFormat == ExportFileFormat.Html && iseEltEnabled) ||
                   (iseFileExportFormat == ExportFileFormat.Pdf && iseEltEnabled);
            set
            {
                if (iseEltEnabled != value)
                {
                    iseEltEnabled = value;
                    RaisePropertyChanged(() => IncludeMemberData);
                }
            }
        }

        /// <summary>
        /// Same rule as IncludeMemberData, using iseElEnabled, and likewise with an unguarded
        /// setter.
        /// </summary>
        public bool IncludeEventLogData
        {
            get => iseFileExportFormat == ExportFileFormat.Xml ||
                   (iseFileExportFormat == ExportFileFormat.Excel && iseElEnabled) ||
                   (iseFileExportFormat == ExportFileFormat.Html && iseElEnabled) ||
                   (iseFileExportFormat == ExportFileFormat.Pdf && iseElEnabled);
            set
            {
                if (iseElEnabled != value)
                {
                    iseElEnabled = value;
                    RaisePropertyChanged(() => IncludeEventLogData);
                }
            }
        }

        /// <summary>
        /// Same pattern as IncludeFilePermissionsData, with iseOwnerData and the owner column list:
        /// always false for Csv, and on for Xml when owner columns exist.
        /// </summary>
        public bool IncludeOwnerData
        {
            get => iseFileExportFormat != ExportFileFormat.Csv &&
                   (iseFileExportFormat == ExportFileFormat.Xml || iseOwnerData) &&
                   OwnerReportColumns.Count > 0;
            set
            {
                if (iseOwnerData != value && IncludeReportOptionEnabled)
                {
                    iseOwnerData = value;
                    RaisePropertyChanged(() => IncludeOwnerData);
                }
            }
        }

        /// <summary>
        /// Same pattern again, with iseSeaEnabled and the share column list.
        /// </summary>
        public bool IncludeSharePermissionsData
        {
            get => iseFileExportFormat != ExportFileFormat.Csv &&
                   (iseFileExportFormat == ExportFileFormat.Xml || iseSeaEnabled) &&
                   SharePermissionsColumns.Count > 0;
            set
            {
                if (iseSeaEnabled != value && IncludeReportOptionEnabled)
                {
                    iseSeaEnabled = value;
                    RaisePropertyChanged(() => IncludeSharePermissionsData);
                }
            }
        }

        /// <summary>
        /// Reset by every format change, so it must be set after FileExportFormat, as
        /// ReadExportConfig does.
        /// </summary>
        public HTMLExportMode HTMLExportMode
        {
            get => iseHTMLExportMode;
            set
            {
                if (iseHTMLExportMode != value)
                {
                    iseHTMLExportMode = value;
                    RaisePropertyChanged(() => HTMLExportMode);
                }
            }
        }

        /// <summary>
        /// Acts only on an actual change. Html selects Summary mode and every other format selects
        /// Tree. Xml also checks every column in all four lists, and switching away later leaves
        /// them checked. Rebind is called last, after the field, the mode and the columns are
        /// updated.
        /// </summary>
        public ExportFileFormat FileExportFormat
        {
            get => iseFileExportFormat;
            set
            {
                if (iseFileExportFormat != value)
                {
                    iseFileExportFormat = value;
                    HTMLExportMode = iseFileExportFormat == ExportFileFormat.Html ? HTMLExportMode.Summary : HTMLExportMode.Tree;
                    
                    if (iseFileExportFormat == ExportFileFormat.Xml)
                    {
                        HTMLExportMode = HTMLExportMode.Tree;
                        foreach (var folderPermissionsColumn in FolderPermissionsColumns)
                        {
                            folderPermissionsColumn.IsChecked = true;
                        }

                        foreach (var filePermissionsColumn in FilePermissionsColumns)
                        {
                            filePermissionsColumn.IsChecked = true;
                        }

                        foreach (var sharePermissionsColumn in SharePermissionsColumns)
                        {
                            sharePermissionsColumn.IsChecked = true;
                        }

                        foreach (var ownerReportColumn in OwnerReportColumns)
                        {
                            ownerReportColumn.IsChecked = true;
                        }
                    }

                    Rebind();
                }
            }
        }

        /// <summary>
        /// Plain accessors; the constructor assigns each command once.
        /// </summary>
        public RelayCommand ExportCommand
        {
            get => exportCommand;
            set => exportCommand = value;
        }

        public RelayCommand HelpCommand
        {
            get => helpCommand;
            set => helpCommand = value;
        }

        public RelayCommand ChooseFolderColumnsCommand
        {
            get => chooseFolderColumnsCommand;
            set => chooseFolderColumnsCommand = value;
        }

        public RelayCommand ChooseFileColumnsCommand
        {
            get => chooseFilesColumnsCommand;
            set => chooseFilesColumnsCommand = value;
        }

        public RelayCommand EditHtmlStyleCommand
        {
            get => editHtmlStyleCommand;
            set => editHtmlStyleCommand = value;
        }

        public RelayCommand<string> SaveExportConfigCommand
        {
            get => saveExportCfgCommand;
            set => saveExportCfgCommand = value;
        }

        public RelayCommand<string> LoadExportConfigCommand
        {
            get => loadExportCfgCommand;
            set => loadExportCfgCommand = value;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Writes the current settings to the same default path the constructor reads, inside
        /// LanguageUtils.IgnoreErrors.
        /// </summary>
        public void SaveDefaultExportConfig()
        {
            LanguageUtils.IgnoreErrors(delegate { WriteExportConfig(GetDefaultConfigPath()); });
        }

        public static void OpenHelp()
        {
            HelpLauncher.LaunchUrl(Links.HelpPageArticle1146);
        }

        /// <summary>
        /// Asks the most recent exporter to stop and does nothing before the first export. The
        /// background completion handler then decides whether the export counts as stopped.
        /// </summary>
        public void ReleaseExporter()
        {
            exporter?.StopExport();
        }

        /// <summary>
        /// False before any export; otherwise reports whether the last exporter is still running.
        /// </summary>
        public bool HasExportResult()
        {
            return exporter != null && exporter.IsExportRunning();
        }

        /// <summary>
        /// Shared by the constructor's load and SaveDefaultExportConfig, so both use the same file.
        /// </summary>
        private static string GetDefaultConfigPath()
        {
            return Path.Combine(PathCommon.GetAppDataFolderPath(true), "configuration.xml");
        }

        /// <summary>
        /// Wraps ReadExportConfig so that any failure, such as an unreadable file or bad element
        /// text, goes to the Messenger with the original exception as the inner exception. Settings
        /// applied before the failure stay applied.
        /// </summary>
        public void LoadExportConfigSafe(string configFullname)
        {
            try
            {
                ReadExportConfig(configFullname);
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new Exception("Error loading configuration file: " + ex.Message, ex));
            }
        }

        /// <summary>
        /// Applies a saved configuration through the public setters, so every guard and side effect
        /// of those setters also applies while loading. With a null or empty path an open dialog is
        /// shown; if the user cancels or no file name comes back, the method returns with nothing
        /// changed. Missing elements leave the current values as they are.
        /// </summary>
        public void ReadExportConfig(string configFullname)
        {
            if (string.IsNullOrEmpty(configFullname))
            {
                // Ask the user which configuration file to load.
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
                {
                    DefaultExt = ".xml",
                    Filter = GlobalStrings.XmlFileFilter // Filter files by extension
                };
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    if (!string.IsNullOrEmpty(dlg.FileName))
                    {
                        configFullname = dlg.FileName;
                    }
                }
            }

            if (string.IsNullOrEmpty(configFullname))
            {
                return;
            }

            // With XmlResolver set to null, the loader does not fetch external resources the
            // document refers to. Load throws for a missing or malformed file before anything has
            // been applied.
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(configFullname);
            // A file whose root is not DirectoryPermissionsConfig, or that lacks
            // CurrentConfiguration, changes nothing.
            var root = doc.SelectSingleNode("DirectoryPermissionsConfig");
            if (root != null)
            {
                var cfg = root.SelectSingleNode("CurrentConfiguration");
                if (cfg != null)
                {
                    // Convert.ToBoolean accepts only True or False, case-insensitive, and throws
                    // FormatException otherwise, leaving earlier values applied.
                    var ownerReportNode = cfg.SelectSingleNode("IncludeOwnerData");
                    if (ownerReportNode != null)
                    {
                        IncludeMemberData = Convert.ToBoolean(ownerReportNode.InnerText);
                    }

                    var filePermReportNode = cfg.SelectSingleNode("IncludeEventLogData");
                    if (filePermReportNode != null)
                    {
                        IncludeEventLogData = Convert.ToBoolean(filePermReportNode.InnerText);
                    }

                    // The format is applied first so the guarded setters below are judged against
                    // the loaded format. Enum.Parse accepts either a member name or numeric text;
                    // any other text throws.
                    var formatNode = cfg.SelectSingleNode("FileExportFormat");
                    if (formatNode != null)
                    {
                        FileExportFormat =
                            (ExportFileFormat)Enum.Parse(typeof(ExportFileFormat), formatNode.InnerText);
                    }

                    var nodeOwnerData = cfg.SelectSingleNode("IncludeOwnerReport");
                    if (nodeOwnerData != null)
                    {
                        IncludeOwnerData = Convert.ToBoolean(nodeOwnerData.InnerText);
                    }

                    var nodeFilePermissions = cfg.SelectSingleNode("IncludeFilePermissions");
                    if (nodeFilePermissions != null)
                    {
                        IncludeFilePermissionsData = Convert.ToBoolean(nodeFilePermissions.InnerText);
                    }

                    var nodeFilePermissionsDiff = cfg.SelectSingleNode("IncludeFilePermissionsDiff");
                    if (nodeFilePermissionsDiff != null)
                    {
                        IncludeFilePermissionsDiffData = Convert.ToBoolean(nodeFilePermissionsDiff.InnerText);
                    }

                    var allDataNode = cfg.SelectSingleNode("AllData");
                    if (allDataNode != null)
                    {
                        IncludeFolderData = Convert.ToBoolean(allDataNode.InnerText);
                    }

                    var seaEnabled = cfg.SelectSingleNode("SeaEnabled");
                    if (seaEnabled != null)
                    {
                        IncludeSharePermissionsData = Convert.ToBoolean(seaEnabled.InnerText);
                    }

                    // The format is also applied before the section flags above, so those setters
                    // were judged against the loaded format. For example, if the loaded format is
                    // Csv, loaded owner, file and share flags are ignored.
                    var node = cfg.SelectSingleNode("FileExportFormat");
                    // When this matches the format already set above, the setter returns without
                    // resetting the HTML mode or the columns.
                    if (node != null)
                    {
                        FileExportFormat =
                            (ExportFileFormat)Enum.Parse(typeof(ExportFileFormat), node.InnerText);
                    }

                    // Applied after the format, because a format change resets the mode to Summary
                    // or Tree.
                    var htmlExportModeNode = cfg.SelectSingleNode("HTMLExportMode");
                    if (htmlExportModeNode != null)
                    {
                        HTMLExportMode =
                            (HTMLExportMode)Enum.Parse(typeof(HTMLExportMode), htmlExportModeNode.InnerText);
                    }


                    var nodePromptOpenExportFile = cfg.SelectSingleNode("PromptOpenExportFile");
                    if (nodePromptOpenExportFile != null)
                    {
                        PromptOpenExportFile = Convert.ToBoolean(nodePromptOpenExportFile.InnerText);
                    }

                    // Column states come after the format, so for a loaded Xml format the saved
                    // states replace the all-checked set the format setter applied. Each Column
                    // element needs both Checked and Option. The option is parsed to the enum and
                    // matched with Find; an option with no matching column is skipped, a repeated
                    // option leaves the last entry's state, and columns absent from the file keep
                    // their current state. Description is not read.
                    var nodeFolderPermissionsColumn = cfg.SelectSingleNode("FolderPermissionsColumn");
                    if (nodeFolderPermissionsColumn != null)
                    {
                        var columnNodes = nodeFolderPermissionsColumn.SelectNodes("Column");
                        if (columnNodes != null)
                        {
                            foreach (var colNode in columnNodes)
                            {
                                if (colNode is XmlNode node1)
                                {
                                    var columnChecked = node1.SelectSingleNode("Checked");
                                    if (columnChecked != null)
                                    {
                                        var columnOption = node1.SelectSingleNode("Option");
                                        if (columnOption != null)
                                        {
                                            var e = (FolderPermissionColumn.FolderPermissionsColumnEnum)Enum.Parse(
                                                typeof(FolderPermissionColumn.FolderPermissionsColumnEnum),
                                                columnOption.InnerText);
                                            var column = FolderPermissionsColumns.Find(delegate(FolderPermissionColumn col)
                                            {
                                                return col.FolderPermissionsColumnOption == e;
                                            });
                                            if (column != null)
                                            {
                                                column.IsChecked = Convert.ToBoolean(columnChecked.InnerText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Same matching as for folder columns, against FilePermissionsColumns.
                    var nodeFilePermissionsColumn = cfg.SelectSingleNode("FilePermissionsColumn");
                    if (nodeFilePermissionsColumn != null)
                    {
                        var columnNodes = nodeFilePermissionsColumn.SelectNodes("Column");
                        if (columnNodes != null)
                        {
                            foreach (var colNode in columnNodes)
                            {
                                if (colNode is XmlNode node1)
                                {
                                    var columnChecked = node1.SelectSingleNode("Checked");
                                    if (columnChecked != null)
                                    {
                                        var columnOption = node1.SelectSingleNode("Option");
                                        if (columnOption != null)
                                        {
                                            var e = (FilePermissionColumn.FilePermissionsColumnEnum)Enum.Parse(
                                                typeof(FilePermissionColumn.FilePermissionsColumnEnum),
                                                columnOption.InnerText);
                                            var column = FilePermissionsColumns.Find(delegate(FilePermissionColumn col)
                                            {
                                                return col.FilePermissionsColumnOption == e;
                                            });
                                            if (column != null)
                                            {
                                                column.IsChecked = Convert.ToBoolean(columnChecked.InnerText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Same matching, against SharePermissionsColumns.
                    var nodeSharePermissionsColumn = cfg.SelectSingleNode("SharePermissionsColumn");
                    if (nodeSharePermissionsColumn != null)
                    {
                        var columnNodes = nodeSharePermissionsColumn.SelectNodes("Column");
                        if (columnNodes != null)
                        {
                            foreach (var colNode in columnNodes)
                            {
                                if (colNode is XmlNode node1)
                                {
                                    var columnChecked = node1.SelectSingleNode("Checked");
                                    if (columnChecked != null)
                                    {
                                        var columnOption = node1.SelectSingleNode("Option");
                                        if (columnOption != null)
                                        {
                                            var e = (SharePermissionColumn.SharePermissionsColumnEnum)Enum.Parse(
                                                typeof(SharePermissionColumn.SharePermissionsColumnEnum),
                                                columnOption.InnerText);
                                            var column = SharePermissionsColumns.Find(delegate(SharePermissionColumn col)
                                            {
                                                return col.SharePermissionsColumnOption == e;
                                            });
                                            if (column != null)
                                            {
                                                column.IsChecked = Convert.ToBoolean(columnChecked.InnerText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Same matching, against OwnerReportColumns and their
                    // OwnerReportColumnEnumOption.
                    var nodeReportColumn = cfg.SelectSingleNode("OwnerReportColumn");
                    if (nodeReportColumn != null)
                    {
                        var columnNodes = nodeReportColumn.SelectNodes("Column");
                        if (columnNodes != null)
                        {
                            foreach (var colNode in columnNodes)
                            {
                                if (colNode is XmlNode node1)
                                {
                                    var columnChecked = node1.SelectSingleNode("Checked");
                                    if (columnChecked != null)
                                    {
                                        var columnOption = node1.SelectSingleNode("Option");
                                        if (columnOption != null)
                                        {
                                            var e =
                                                (OwnerReportColumn.OwnerReportColumnEnum)Enum.Parse(
                                                    typeof(OwnerReportColumn.OwnerReportColumnEnum), columnOption.InnerText);
                                            var column = OwnerReportColumns.Find(delegate(OwnerReportColumn col)
                                            {
                                                return col.OwnerReportColumnEnumOption == e;
                                            });
                                            if (column != null)
                                            {
                                                column.IsChecked = Convert.ToBoolean(columnChecked.InnerText);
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
        /// Wraps WriteExportConfig and reports any failure through the Messenger, with the original
        /// as the inner exception. Because the stream is opened with FileMode.Create before
        /// anything is written, a failure during writing can leave a truncated file.
        /// </summary>
        public void SaveExportConfigSafe(string configFullName)
        {
            try
            {
                WriteExportConfig(configFullName);
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new Exception("Error saving to configuration file: " + ex.Message, ex));
            }
        }

        /// <summary>
        /// With a null or empty path a save dialog proposes the name CurrentConfiguration with an
        /// .xml extension; a cancelled dialog or an empty name returns without writing.
        /// </summary>
        public void WriteExportConfig(string configFullName)
        {
            if (string.IsNullOrEmpty(configFullName))
            {
                // Ask the user where they want to save the file.
                var dlg = new SaveFileDialog()
                {
                    FileName = "CurrentConfiguration", // Default file name
                    DefaultExt = ".xml", // Default file extension
                    Filter = GlobalStrings.XmlFileFilter // Filter files by extension
                };
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    if (!string.IsNullOrEmpty(dlg.FileName))
                    {
                        configFullName = dlg.FileName;
                    }
                }
            }

            if (string.IsNullOrEmpty(configFullName))
            {
                return;
            }

            // FileMode.Create replaces an existing file. The values written are the getters'
            // effective values, not the stored flags: for example, with Csv selected
            // IncludeOwnerReport is written false even if iseOwnerData is true.
            var settings = new XmlWriterSettings { Indent = true };
            using (var wConfigStream = new FileStream(configFullName, FileMode.Create))
            using (var wConfigWriter = XmlWriter.Create(wConfigStream, settings))
            {
                wConfigWriter.WriteStartDocument();
                wConfigWriter.WriteStartElement("DirectoryPermissionsConfig");
                // Version holds the executing assembly's version; ReadExportConfig does not read
                // it.
                wConfigWriter.WriteElementString("Version",
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString());

                // Some element names differ from the properties they hold: IncludeOwnerData holds
                // IncludeMemberData, IncludeOwnerReport holds IncludeOwnerData, AllData holds
                // IncludeFolderData and SeaEnabled holds IncludeSharePermissionsData.
                // ReadExportConfig uses the same mapping.
                wConfigWriter.WriteStartElement("CurrentConfiguration");
                wConfigWriter.WriteElementBool("IncludeOwnerData", IncludeMemberData);
                wConfigWriter.WriteElementBool("IncludeEventLogData", IncludeEventLogData);
                wConfigWriter.WriteElementBool("IncludeOwnerReport", IncludeOwnerData);
                wConfigWriter.WriteElementBool("IncludeFilePermissions", IncludeFilePermissionsData);
                wConfigWriter.WriteElementBool("IncludeFilePermissionsDiff", IncludeFilePermissionsDiffData);
                wConfigWriter.WriteElementBool("AllData", IncludeFolderData);
                wConfigWriter.WriteElementBool("SeaEnabled", IncludeSharePermissionsData);
                // Both enums are written as their integer values, which Enum.Parse accepts on
                // reading.
                wConfigWriter.WriteElementInt("FileExportFormat", (int)FileExportFormat);
                wConfigWriter.WriteElementInt("HTMLExportMode", (int)HTMLExportMode);
                wConfigWriter.WriteElementBool("PromptOpenExportFile", PromptOpenExportFile);

                // Write out the folder permissions columns and their checked state
                WriteColumns(wConfigWriter, "FolderPermissionsColumn", FolderPermissionsColumns);

                // Write out the file permissions columns and their checked state
                WriteColumns(wConfigWriter, "FilePermissionsColumn", FilePermissionsColumns);

                // Write out the share permissions columns and their checked state
                WriteColumns(wConfigWriter, "SharePermissionsColumn", SharePermissionsColumns);

                // Write out the report columns and their checked state
                WriteColumns(wConfigWriter, "OwnerReportColumn", OwnerReportColumns);

                // Closes CurrentConfiguration; WriteEndDocument then closes the still-open root
                // element.
                wConfigWriter.WriteEndElement();
                wConfigWriter.WriteEndDocument();
            }
        }

        /// <summary>
        /// Writes one wrapper element holding one Column element per entry, in list order, with the
        /// description, the option as an integer and the checked state. All four column lists pass
        /// through here as IReportColumn.
        /// </summary>
        private static void WriteColumns(XmlWriter wConfigWriter, string name, IEnumerable<IReportColumn> columns)
        {
            wConfigWriter.WriteStartElement(name);

            foreach (var column in columns)
            {
                wConfigWriter.WriteStartElement("Column");
                wConfigWriter.WriteElementString("Description", column.ColumnDescription);
                wConfigWriter.WriteElementInt("Option", column.ColumnOptionAsInt);
                wConfigWriter.WriteElementBool("Checked", column.IsChecked);
                wConfigWriter.WriteEndElement();
            }

            wConfigWriter.WriteEndElement();
        }


        /// <summary>
        /// Starts an export to filePath on a BackgroundWorker and reports the outcome through the
        /// Messenger. Each call replaces the exporter field, so an earlier exporter is no longer
        /// reachable from ReleaseExporter.
        /// </summary>
        public void StartExport(string filePath)
        {
            // Where is deferred, so the IsChecked filter runs when ReportExporter enumerates these
            // sequences, not at this line.
            exporter = new ReportExporter(FolderPermissionsColumns.Where(column => column.IsChecked),
                FilePermissionsColumns.Where(column => column.IsChecked),
                SharePermissionsColumns.Where(column => column.IsChecked),
                OwnerReportColumns.Where(column => column.IsChecked));

            var worker = new BackgroundWorker();
            // Runs on a worker thread and reads FileExportFormat, HTMLExportMode and the effective
            // Include* values when it starts, not when StartExport is called.
            worker.DoWork += delegate
            {
                exporter.Export(filePath, FileExportFormat, IncludeFolderData, IncludeOwnerData,
                    IncludeFilePermissionsData, IncludeFilePermissionsDiffData, IncludeSharePermissionsData,
                    IncludeMemberData, HTMLExportMode, IncludeEventLogData);
            };

            // When the worker is started from the UI thread, BackgroundWorker raises this handler
            // back on that thread. IsExporting is cleared before any branch, so every outcome ends
            // the busy state.
            worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs args)
            {
                IsExporting = false;
                // An exception thrown by Export arrives here as args.Error and is forwarded
                // wrapped; the output file is not touched on this path.
                if (args.Error != null)
                {
                    Messenger.Default.Send(new Exception(
                        "Error occurred while exporting folder permissions report: " +
                        args.Error.Message, args.Error));
                    return;
                }

                // An exporter that still reports running once the work is over is treated as
                // stopped: the output file is deleted with errors ignored, and an Export Stopped
                // notification is sent instead of the open prompt.
                if (exporter.IsExportRunning())
                {
                    LanguageUtils.IgnoreErrors(delegate { PathCommon.DeleteFilePathLong(filePath, true); });
                    Messenger.Default.Send(new NotificationMessage(this, "Export Stopped"));
                    return;
                }

                // A finished export with no file at the path is reported as a
                // FileNotFoundException.
                if (!PathCommon.GetFileExistsLong(filePath))
                {
                    Messenger.Default.Send(
                        new FileNotFoundException("Error trying open the exported folder permissions report. The specified file '" +
                                                  filePath + "' could not be found"));
                    return;
                }

                // The receiver answers through the callback; true opens the exported file, and a
                // failure to open it goes back to the Messenger.
                Messenger.Default.Send(new NotificationMessageAction<bool>(this, "Open Export Folder Permissions Report Action",
                    delegate(bool val)
                    {
                        if (val)
                        {
                            try
                            {
                                PathHelper.OpenPath(filePath);
                            }
                            catch (Exception ex)
                            {
                                Messenger.Default.Send(ex);
                            }
                        }
                    }));
            };
            // Set before RunWorkerAsync so the busy state is visible before the worker can
            // complete.
            IsExporting = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Target of ChooseFolderColumnsCommand; the change is raised even if that tab is already
        /// selected, because the SelectedTabIndex setter does not compare values.
        /// </summary>
        private void ChooseFolderColumns()
        {
            SelectedTabIndex = 1;
        }

        /// <summary>
        /// Target of ChooseFileColumnsCommand, and its change is likewise raised every time.
        /// </summary>
        private void ChooseFileColumns()
        {
            SelectedTabIndex = 2;
        }
        #endregion
    }
}
