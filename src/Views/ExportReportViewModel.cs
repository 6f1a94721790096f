using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.Strings;
using PermissionsReporter.ViewModel;

namespace Views
{
    using ExportFileFormat = ReportExporter.ExportFileFormat;
    using HTMLExportMode = HtmlReportExporter.HTMLExportMode;
    using PdfPageOrientation = PdfExportSettings.PdfPageOrientation;
    using PdfPageSize = PdfExportSettings.PdfPageSize;

    /// <summary>
    /// ViewModel for export and settings management with multiple tabs
    /// </summary>
    public sealed class ExportReportViewModel : ViewModelBase
    {
        /* Fields */

        private int selectedTabIndex = 0;
        private bool isExporting = false;
        private int exportProgressValue = 0;
        private string exportProgressText = string.Empty;
        private bool isExportProgressIndeterminate = false;

        private ReportExporter? exportData;
        private bool isCancelled = false;

        private bool isIncludeFolderDataChecked;
        private bool isIncludeFilePermissionsDataChecked;
        private bool isIncludeFilePermissionsDiffDataChecked;
        private bool isIncludeOverexposedFilePermissionsChecked;
        private bool isIncludeEmptyGroupsChecked;
        private bool isIncludeNestedMemberDataChecked;
        private bool isIncludeEventLogDataChecked;
        private bool isIncludeOwnerDataChecked;
        private bool isIncludeSharePermissionsDataChecked;
        private bool isIncludeFolderStatsDataChecked;
        private bool isIncludeFileStatsDataChecked;
        private bool isIncludeShareStatsDataChecked;
        private bool isIncludePrincipalsReportChecked;
        private bool isIncludePrincipalDetailsChecked;
        private bool isIncludeGroupMembersChecked;
        private bool isIncludeMemberOfChecked;
        private bool isIncludePrincipalStatisticsChecked;
        private bool isIncludePermissionsTableGroupMembersChecked;
        private bool includeSummarySheet;
        private bool separateCsvFieldsSemicolon;
        private bool promptOpenExportFile;

        private HTMLExportMode hTMLExportMode;
        private PdfPageSize pdfPageSize;
        private PdfPageOrientation pdfPageOrientation;
        private ExportFileFormat exportFileFormat;

        private AsyncRelayCommand exportCommand;
        private RelayCommand cancelExportCommand;
        private RelayCommand helpCommand;
        private RelayCommand chooseFolderColumnsCommand;
        private RelayCommand chooseFileColumnsCommand;
        private RelayCommand editHtmlStyleCommand;
        private RelayCommand<string> saveExportConfigCommand;
        private RelayCommand<string> loadExportConfigCommand;

        private readonly PdfPageSize[] pdfPageSizeValues = Enum.GetValues<PdfPageSize>();

        /* Constructors */

        /// <summary>
        /// Constructor for ExportReportViewModel
        /// </summary>
        public ExportReportViewModel()
        {
            // Basic Settings defaults
            PromptOpenExportFile = true;

            // Report Contents defaults
            IncludeNestedMemberData = true;
            IncludeEmptyGroups = false;
            IncludeOwnerData = true;
            IncludeFilePermissionsData = true;
            IncludeFilePermissionsDiffData = true;
            IncludeOverexposedFilePermissions = true;
            IncludeFolderData = true;
            IncludeSharePermissionsData = true;
            IncludeEventLogData = true;

            // CSV Options defaults
            SeparateCsvFieldsSemicolon = false;

            // Spreadsheet Formatting defaults
            IncludeSummarySheet = true;

            // PDF Options default
            PdfPageSize = GetDefaultPdfPageSize();
            PdfPageOrientation = PdfPageOrientation.Landscape;

            // Statistics defaults
            IncludeStatsData = true;
            IncludeFolderStatsData = true;
            IncludeFileStatsData = true;
            IncludeShareStatsData = true;

            // Principals Report defaults
            IncludePrincipalsReport = true;
            IncludePrincipalDetails = true;
            IncludeGroupMembers = true;
            IncludeMemberOf = true;
            IncludePrincipalStatistics = true;

            // Permissions Table defaults
            IncludePermissionsTableGroupMembers = false;

            // Initialize data containers
            FolderPermissionsColumns = FolderPermissionsColumn.BuildAll();
            FilePermissionsColumns = FilePermissionsColumn.CreateAll();
            SharePermissionsColumns = SharePermissionsOption.GetAllOptions();
            OwnerReportColumns = OwnerReportColumnOption.GetAllOptions();
            // Setting the format also resets HTMLExportMode (Report for HTML), so the explicit
            // Tree assignment below replaces it. Both lines must stay in this order for Tree to be
            // the initial mode.
            FileExportFormat = ExportFileFormat.Html;
            HTMLExportMode = HTMLExportMode.Tree;

            // Initialize export command
            ExportCommand = new AsyncRelayCommand(ExportAsync);
            CancelExportCommand = new RelayCommand(CancelExport);

            // Register help and columns commands
            HelpCommand = new RelayCommand(ShowHelp);
            ChooseFolderColumnsCommand = new RelayCommand(ChooseFolderColumnsCommand_Execute);
            ChooseFileColumnsCommand = new RelayCommand(ChooseFileColumnsCommand_Execute);

            // Register save/load export config commands
            SaveExportConfigCommand = new RelayCommand<string>(TrySaveExportConfig);
            LoadExportConfigCommand = new RelayCommand<string>(TryLoadExportConfig);
            EditHtmlStyleCommand = new RelayCommand(() =>
            {
                try
                {
                    // Failure to open the template, for example when no associated program exists,
                    // is reported through the messenger instead of crashing the command.
                    PathHelper.OpenPath(PathHelper.GetAppTemplatePath());
                }
                catch (Exception ex)
                {
                    WeakReferenceMessenger.Default.Send(ex);
                }
            });

            // The saved default config is applied after all defaults and commands are set, so
            // saved values override the defaults above. Any error, such as a malformed or
            // unreadable file, is ignored and the defaults stay.
            LanguageUtils.IgnoreErrors(LoadDefaultConfig);

            // The first tab is selected last because loading the config does not touch the tab
            // index.
            SelectedTabIndex = 0;
        }

        /* Properties */

        /// <summary>
        /// Gets or sets the selected tab index
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return this.selectedTabIndex;
            }

            set
            {
                this.selectedTabIndex = value;
                this.OnPropertyChanged("SelectedTabIndex");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether export is in progress
        /// </summary>
        public bool IsExporting
        {
            get
            {
                return this.isExporting;
            }

            set
            {
                if (this.isExporting != value)
                {
                    this.isExporting = value;
                    this.OnPropertyChanged("IsExporting");
                }
            }
        }

        /// <summary>
        /// Gets or sets the export progress percentage (0-100)
        /// </summary>
        public int ExportProgressValue
        {
            get
            {
                return this.exportProgressValue;
            }

            set
            {
                if (this.exportProgressValue != value)
                {
                    this.exportProgressValue = value;
                    this.OnPropertyChanged("ExportProgressValue");
                    // The display value depends on this property, so it must be notified alongside
                    // it.
                    this.OnPropertyChanged("ExportProgressDisplayValue");
                }
            }
        }

        /// <summary>
        /// Gets a value safe to display regardless of indeterminate flag
        /// Returns 50 when progress is indeterminate (for 50% width binding)
        /// Returns actual ExportProgressValue when determinate
        /// </summary>
        public int ExportProgressDisplayValue => IsExportProgressIndeterminate ? 50 : ExportProgressValue;

        /// <summary>
        /// Gets or sets the export progress text
        /// </summary>
        public string ExportProgressText
        {
            get
            {
                return exportProgressText;
            }

            set
            {
                if (this.exportProgressText != value)
                {
                    this.exportProgressText = value;
                    this.OnPropertyChanged("ExportProgressText");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the export progress bar should be indeterminate (true) or determinate (false)
        /// </summary>
        public bool IsExportProgressIndeterminate
        {
            get
            {
                return this.isExportProgressIndeterminate;
            }

            set
            {
                if (this.isExportProgressIndeterminate != value)
                {
                    this.isExportProgressIndeterminate = value;
                    this.OnPropertyChanged(nameof(IsExportProgressIndeterminate));
                    // The display value switches between 50 and the real value when this flag
                    // flips, so it is notified here too.
                    this.OnPropertyChanged(nameof(ExportProgressDisplayValue));
                }
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the export format supports rich formatting with sheets/tabs (HTML, Excel, PDF)
        /// </summary>
        public bool IsRichExportFormat => IsRichFormatSupported(FileExportFormat);

        /// <summary>
        /// These three formats have sheets or tabs. CSV, XML and JSON do not, and several options
        /// below are limited to them.
        /// </summary>
        private static bool IsRichFormatSupported(ExportFileFormat e)
        {
            return e == ExportFileFormat.Html || e == ExportFileFormat.Excel || e == ExportFileFormat.Pdf;
        }

        /// <summary>
        /// Gets a value indicating whether the export format should appear as CSV
        /// </summary>
        public bool IsCsvExportFormat => FileExportFormat == ExportFileFormat.Csv;

        /// <summary>
        /// Gets a value indicating whether the export format should appear as XML
        /// </summary>
        public bool IsXmlExportFormat => FileExportFormat == ExportFileFormat.Xml;

        /// <summary>
        /// Gets a value indicating whether the export format should appear as HTML
        /// </summary>
        public bool IsHtmlExportFormat => FileExportFormat == ExportFileFormat.Html;

        /// <summary>
        /// Gets a value indicating whether the export format should appear as Excel
        /// </summary>
        public bool IsExcelExportFormat => FileExportFormat == ExportFileFormat.Excel;

        /// <summary>
        /// Gets a value indicating whether the export format should appear as PDF
        /// </summary>
        public bool IsPdfExportFormat => FileExportFormat == ExportFileFormat.Pdf;

        /// <summary>
        /// Gets a value indicating whether the export format should appear as JSON
        /// </summary>
        public bool IsJsonExportFormat => FileExportFormat == ExportFileFormat.Json;

        /// <summary>
        /// Gets the format description for the currently selected export format
        /// </summary>
        public string FormatDescription
        {
            get
            {
                return FileExportFormat switch
                {
                    ExportFileFormat.Xml => ExportStrings.XmlFormatDescription,
                    ExportFileFormat.Html => ExportStrings.HtmlFormatDescription,
                    ExportFileFormat.Excel => ExportStrings.ExcelFormatDescription,
                    ExportFileFormat.Pdf => ExportStrings.PdfFormatDescription,
                    ExportFileFormat.Csv => ExportStrings.CsvFormatDescription,
                    ExportFileFormat.Json => ExportStrings.JsonFormatDescription,
                    _ => string.Empty,
                };
            }
        }

        /// <summary>
        /// Gets the scalability note for the currently selected export format
        /// </summary>
        public string FormatScalabilityNote
        {
            get
            {
                return FileExportFormat switch
                {
                    ExportFileFormat.Xml => ExportStrings.XmlScalabilityNote,
                    ExportFileFormat.Html => ExportStrings.HtmlScalabilityNote,
                    ExportFileFormat.Excel => ExportStrings.ExcelScalabilityNote,
                    ExportFileFormat.Pdf => ExportStrings.PdfScalabilityNote,
                    ExportFileFormat.Csv => ExportStrings.CsvScalabilityNote,
                    ExportFileFormat.Json => ExportStrings.JsonScalabilityNote,
                    _ => string.Empty,
                };
            }
        }

        /// <summary>
        /// Gets a value indicating whether folder permissions column chooser should be enabled
        /// </summary>
        public bool IsFolderPermissionsColumnChooserEnabled => !IsXmlExportFormat && IncludeFolderData;

        /// <summary>
        /// Gets a value indicating whether file permissions column chooser should be enabled
        /// </summary>
        public bool IsFilePermissionsColumnChooserEnabled => !IsXmlExportFormat && IncludeFilePermissionsData;

        /// <summary>
        /// Gets a value indicating whether share permissions column chooser should be enabled
        /// </summary>
        public bool IsSharePermissionsColumnChooserEnabled => !IsXmlExportFormat && IncludeSharePermissionsData;

        /// <summary>
        /// Gets a value indicating whether owner report column chooser should be enabled
        /// </summary>
        public bool IsOwnerReportColumnChooserEnabled => !IsXmlExportFormat && IncludeOwnerData;

        /// <summary>
        /// Gets folder permissions columns
        /// </summary>
        public List<FolderPermissionsColumn> FolderPermissionsColumns { get; }

        /// <summary>
        /// Gets file permissions columns
        /// </summary>
        public List<FilePermissionsColumn> FilePermissionsColumns { get; }

        /// <summary>
        /// Gets share permissions columns
        /// </summary>
        public List<SharePermissionsOption> SharePermissionsColumns { get; }

        /// <summary>
        /// Gets or sets owner report columns
        /// </summary>
        public List<OwnerReportColumnOption> OwnerReportColumns { get; set; }

        /// <summary>
        /// Gets a value indicating whether the report content options can be changed (not for CSV or XML)
        /// </summary>
        public bool IncludeReportOptionEnabled => !IsCsvExportFormat && !IsXmlExportFormat;

        /// <summary>
        /// Gets a value indicating whether the column selection area is visible (enabled for all formats except XML)
        /// </summary>
        public bool IsColumnSelectionVisible => !IsXmlExportFormat;

        /// <summary>
        /// Gets a value indicating whether group members option is enabled
        /// </summary>
        public bool IncludeGroupMembersOptionEnabled => IsRichExportFormat;

        /// <summary>
        /// Gets a value indicating whether nested group members option is enabled (only when principals are included and the export format is rich)
        /// </summary>
        public bool IncludeNestedGroupMembersOptionEnabled => IncludeGroupMembersOptionEnabled && IncludePrincipalsReport;

        /// <summary>
        /// Gets a value indicating whether event log option is enabled
        /// </summary>
        public bool IncludeEventLogOptionEnabled => IsRichExportFormat;

        /// <summary>
        /// Gets a value indicating whether folder data type selection is enabled (only when folder data is included and format is HTML)
        /// </summary>
        public bool FolderDataTypeSelectionEnabled => IncludeFolderData && FileExportFormat == ExportFileFormat.Html;

        /// <summary>
        /// Gets a value indicating whether file permissions diff data selection is enabled (only when file permissions are included)
        /// </summary>
        public bool FilePermissionsDiffDataSelectionEnabled => IncludeReportOptionEnabled && IncludeFilePermissionsData;

        /// <summary>
        /// Gets a value indicating whether overexposed file permissions selection is enabled (only when file permissions are included)
        /// </summary>
        public bool OverexposedFilePermissionsSelectionEnabled => IncludeReportOptionEnabled && IncludeFilePermissionsData;

        /// <summary>
        /// Gets a value indicating whether statistics option is enabled (only for rich export formats)
        /// </summary>
        public bool IncludeStatsOptionEnabled => IsRichExportFormat;

        /// <summary>
        /// Gets a value indicating whether individual statistics options are enabled (only when statistics option is checked)
        /// </summary>
        public bool IncludeIndividualStatsOptionEnabled => IncludeStatsOptionEnabled && IncludeStatsData;

        /// <summary>
        /// Gets a value indicating whether the principals report option is enabled
        /// </summary>
        public bool IncludePrincipalsReportOptionEnabled => IsRichExportFormat;

        /// <summary>
        /// Gets a value indicating whether principals report details options are enabled (only when principals report is included and the export format is rich)
        /// </summary>
        public bool IncludePrincipalsReportDetailsEnabled => IncludePrincipalsReportOptionEnabled && IncludePrincipalsReport;

        /// <summary>
        /// Gets a value indicating whether the CSV separator option is enabled (only for CSV exports)
        /// </summary>
        public bool IsCsvSeparatorOptionEnabled => IsCsvExportFormat;

        /// <summary>
        /// Gets a value indicating whether folder statistics are available for export (only when folder data is included and in formats that support rich display or XML exports)
        /// </summary>
        public bool IsFolderStatsEnabled => IncludeFolderData && (IsRichExportFormat || IsXmlExportFormat);

        /// <summary>
        /// Gets a value indicating whether file statistics are available for export (only when file permissions data is included and in formats that support rich display or XML exports)
        /// </summary>
        public bool IsFileStatsEnabled => IncludeFilePermissionsData && (IsRichExportFormat || IsXmlExportFormat);

        /// <summary>
        /// Gets a value indicating whether share statistics are available for export (only when share permissions data is included and in formats that support rich display or XML exports)
        /// </summary>
        public bool IsShareStatsEnabled => IncludeSharePermissionsData && (IsRichExportFormat || IsXmlExportFormat);

        /// <summary>
        /// Gets a value indicating whether the Permissions Table group members option should be enabled
        /// </summary>
        public bool IsPermissionsTableGroupMembersEnabled => IncludeFolderData && IsRichExportFormat;

        /// <summary>
        /// Gets or sets a value indicating whether CSV fields should be separated by semicolon instead of comma
        /// </summary>
        public bool SeparateCsvFieldsSemicolon
        {
            get
            {
                return this.separateCsvFieldsSemicolon;
            }
            set
            {
                if (this.separateCsvFieldsSemicolon != value)
                {
                    this.separateCsvFieldsSemicolon = value;
                    this.OnPropertyChanged(nameof(SeparateCsvFieldsSemicolon));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to prompt to open export file after save
        /// </summary>
        public bool PromptOpenExportFile
        {
            get
            {
                return this.promptOpenExportFile;
            }

            set
            {
                if (this.promptOpenExportFile != value)
                {
                    this.promptOpenExportFile = value;
                    this.OnPropertyChanged("PromptOpenExportFile");
                }
            }
        }

        /// <summary>
        /// Get a value indicating whether folder data can be included in the export
        /// </summary>
        /// <param name="exportFileFormatEnum"></param>
        /// <returns></returns>
        public bool AnyFolderColumnChecked(ExportFileFormat exportFileFormatEnum)
        {
            // For XML and CSV the folder checkbox is bypassed, so folder data depends only on at
            // least one checked folder column. Other formats also need the checkbox. With no
            // column checked, the result is always false.
            if (exportFileFormatEnum == ExportFileFormat.Xml
                || exportFileFormatEnum == ExportFileFormat.Csv
                || this.isIncludeFolderDataChecked)
            {
                if (this.FolderPermissionsColumns.Any(e => e.IsChecked == true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get a value indicating whether file permissions data can be included in the export
        /// </summary>
        /// <param name="exportFileFormatEnum"></param>
        /// <returns></returns>
        public bool AnyFileColumnChecked(ExportFileFormat exportFileFormatEnum)
        {
            // CSV never includes file permissions data, whatever is checked. XML ignores the
            // checkbox and needs only a checked column.
            if (exportFileFormatEnum != ExportFileFormat.Csv)
            {
                if (exportFileFormatEnum == ExportFileFormat.Xml || this.isIncludeFilePermissionsDataChecked)
                {
                    if (this.FilePermissionsColumns.Any(e => e.IsChecked == true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get a value indicating whether empty groups can be included in the export
        /// </summary>
        /// <param name="exportFileFormatEnum"></param>
        /// <returns></returns>
        public bool CanIncludeEmptyGroups(ExportFileFormat exportFileFormatEnum)
        {
            // XML always includes empty groups. Rich formats include them only when the box is
            // checked. Both also require the principals report to be included.
            return this.CanIncludePrincipals(exportFileFormatEnum) && (exportFileFormatEnum == ExportFileFormat.Xml || (IsRichFormatSupported(exportFileFormatEnum) && this.isIncludeEmptyGroupsChecked));
        }

        /// <summary>
        /// Get a value indicating whether nested members can be included in the export
        /// </summary>
        /// <param name="exportFileFormatEnum"></param>
        /// <returns></returns>
        public bool CanIncludeNestedMembers(ExportFileFormat exportFileFormatEnum)
        {
            return this.CanIncludePrincipals(exportFileFormatEnum) && (exportFileFormatEnum == ExportFileFormat.Xml || (IsRichFormatSupported(exportFileFormatEnum) && this.isIncludeNestedMemberDataChecked));
        }

        /// <summary>
        /// Get a value indicating whether event log can be included in the export
        /// </summary>
        /// <param name="exportFileFormatEnum"></param>
        /// <returns></returns>
        public bool CanIncludeEventLog(ExportFileFormat exportFileFormatEnum)
        {
            return exportFileFormatEnum == ExportFileFormat.Xml || (IsRichFormatSupported(exportFileFormatEnum) && this.isIncludeEventLogDataChecked);
        }

        /// <summary>
        /// Get a value indicating whether owner data can be included in the export
        /// </summary>
        /// <param name="exportFileFormatEnum"></param>
        /// <returns></returns>
        public bool AnyOwnerColumnChecked(ExportFileFormat exportFileFormatEnum)
        {
            // As with file data, CSV never includes owner data and XML bypasses the checkbox.
            if (exportFileFormatEnum != ExportFileFormat.Csv)
            {
                if (exportFileFormatEnum == ExportFileFormat.Xml || this.isIncludeOwnerDataChecked)
                {
                    if (this.OwnerReportColumns.Any(e => e.IsChecked == true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// CSV never includes share data. XML ignores the checkbox and needs only at least one
        /// checked share column.
        /// </summary>
        public bool AnyShareColumnChecked(ExportFileFormat exportFileFormatEnum)
        {
            if (exportFileFormatEnum != ExportFileFormat.Csv)
            {
                if (exportFileFormatEnum == ExportFileFormat.Xml || this.isIncludeSharePermissionsDataChecked)
                {
                    if (this.SharePermissionsColumns.Any(e => e.IsChecked == true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Statistics follow the format alone: rich formats and XML, never CSV or JSON.
        /// </summary>
        public bool CanIncludeStats(ExportFileFormat e)
        {
            return IsRichFormatSupported(e) || e == ExportFileFormat.Xml;
        }

        /// <summary>
        /// XML always includes the principals report. Rich formats follow the checkbox. CSV and
        /// JSON never include it.
        /// </summary>
        public bool CanIncludePrincipals(ExportFileFormat exportFileFormatEnum)
        {
            return exportFileFormatEnum == ExportFileFormat.Xml ||
                (IsRichFormatSupported(exportFileFormatEnum) && this.isIncludePrincipalsReportChecked);
        }

        /// <summary>
        /// Gets or sets a value indicating whether folder data is included in the export
        /// </summary>
        public bool IncludeFolderData
        {
            get
            {
                // The getter reports the effective value, not the stored checkbox, so it can read
                // false while the box was set true (for example with no folder column checked).
                return AnyFolderColumnChecked(FileExportFormat);
            }

            set
            {
                if (this.isIncludeFolderDataChecked != value)
                {
                    // Changes are dropped while the format is CSV or XML, keeping the stored
                    // choice from before the format change. Because the getter is effective, the
                    // comparison above can differ from what the UI shows.
                    if (this.IncludeReportOptionEnabled)
                    {
                        this.isIncludeFolderDataChecked = value;
                        this.OnPropertyChanged("IncludeFolderData");
                        this.OnPropertyChanged("IsFolderPermissionsColumnChooserEnabled");
                        this.OnPropertyChanged("FolderDataTypeSelectionEnabled");
                        this.OnPropertyChanged("IsPermissionsTableGroupMembersEnabled");
                        this.OnPropertyChanged("IsFolderStatsEnabled");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether file permissions data is included in the export
        /// </summary>
        public bool IncludeFilePermissionsData
        {
            get
            {
                return AnyFileColumnChecked(FileExportFormat);
            }

            set
            {
                if (this.isIncludeFilePermissionsDataChecked != value)
                {
                    if (this.IncludeReportOptionEnabled)
                    {
                        this.isIncludeFilePermissionsDataChecked = value;
                        this.OnPropertyChanged("IncludeFilePermissionsData");
                        this.OnPropertyChanged("IsFilePermissionsColumnChooserEnabled");
                        this.OnPropertyChanged("FilePermissionsDiffDataSelectionEnabled");
                        this.OnPropertyChanged("OverexposedFilePermissionsSelectionEnabled");
                        // The diff and overexposed options depend on file data being included, so
                        // their bindings are refreshed too.
                        this.OnPropertyChanged("IncludeFilePermissionsDiffData");
                        this.OnPropertyChanged("IncludeOverexposedFilePermissions");
                        this.OnPropertyChanged("IsFileStatsEnabled");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether file permissions diff data is included in the export
        /// </summary>
        public bool IncludeFilePermissionsDiffData
        {
            get
            {
                return this.isIncludeFilePermissionsDiffDataChecked;
            }

            set
            {
                if (this.isIncludeFilePermissionsDiffDataChecked != value)
                {
                    this.isIncludeFilePermissionsDiffDataChecked = value;
                    this.OnPropertyChanged("IncludeFilePermissionsDiffData");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether overexposed file permissions is included in the export
        /// </summary>
        public bool IncludeOverexposedFilePermissions
        {
            get
            {
                return this.isIncludeOverexposedFilePermissionsChecked;
            }

            set
            {
                if (this.isIncludeOverexposedFilePermissionsChecked != value)
                {
                    this.isIncludeOverexposedFilePermissionsChecked = value;
                    this.OnPropertyChanged("IncludeOverexposedFilePermissions");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether empty groups are included in the export
        /// </summary>
        public bool IncludeEmptyGroups
        {
            get
            {
                // The getter returns the format- and principals-dependent effective value; the
                // setter stores only the raw checkbox.
                return CanIncludeEmptyGroups(FileExportFormat);
            }

            set
            {
                if (this.isIncludeEmptyGroupsChecked != value)
                {
                    this.isIncludeEmptyGroupsChecked = value;
                    this.OnPropertyChanged("IncludeEmptyGroups");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether nested members are included in the export
        /// </summary>
        public bool IncludeNestedMemberData
        {
            get
            {
                return CanIncludeNestedMembers(FileExportFormat);
            }

            set
            {
                if (this.isIncludeNestedMemberDataChecked != value)
                {
                    this.isIncludeNestedMemberDataChecked = value;
                    this.OnPropertyChanged("IncludeNestedMemberData");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether event log is included in the export
        /// </summary>
        public bool IncludeEventLogData
        {
            get
            {
                return CanIncludeEventLog(FileExportFormat);
            }

            set
            {
                if (this.isIncludeEventLogDataChecked != value)
                {
                    this.isIncludeEventLogDataChecked = value;
                    this.OnPropertyChanged("IncludeEventLogData");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether owner data is included in the export
        /// </summary>
        public bool IncludeOwnerData
        {
            get
            {
                return AnyOwnerColumnChecked(FileExportFormat);
            }

            set
            {
                if (this.isIncludeOwnerDataChecked != value)
                {
                    if (this.IncludeReportOptionEnabled)
                    {
                        this.isIncludeOwnerDataChecked = value;
                        this.OnPropertyChanged("IncludeOwnerData");
                        this.OnPropertyChanged(nameof(IsOwnerReportColumnChooserEnabled));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether share data is included in the export
        /// </summary>
        public bool IncludeSharePermissionsData
        {
            get
            {
                return AnyShareColumnChecked(FileExportFormat);
            }

            set
            {
                if (this.isIncludeSharePermissionsDataChecked != value)
                {
                    if (this.IncludeReportOptionEnabled)
                    {
                        this.isIncludeSharePermissionsDataChecked = value;
                        this.OnPropertyChanged("IncludeSharePermissionsData");
                        this.OnPropertyChanged("IsSharePermissionsColumnChooserEnabled");
                        this.OnPropertyChanged("IsShareStatsEnabled");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether statistics data is included in the export
        /// </summary>
        public bool IncludeStatsData
        {
            get
            {
                return this.CanIncludeStats(this.FileExportFormat);
            }

            // No field is stored; assignments only refresh bindings because the value is derived
            // from FileExportFormat.
            set
            {
                this.OnPropertyChanged(nameof(IncludeStatsData));
                this.OnPropertyChanged(nameof(IncludeIndividualStatsOptionEnabled));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether folder statistics are included in the export
        /// </summary>
        public bool IncludeFolderStatsData
        {
            get
            {
                return this.isIncludeFolderStatsDataChecked;
            }

            set
            {
                if (this.isIncludeFolderStatsDataChecked != value)
                {
                    this.isIncludeFolderStatsDataChecked = value;
                    this.OnPropertyChanged(nameof(IncludeFolderStatsData));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether file statistics are included in the export
        /// </summary>
        public bool IncludeFileStatsData
        {
            get
            {
                return this.isIncludeFileStatsDataChecked;
            }

            set
            {
                if (this.isIncludeFileStatsDataChecked != value)
                {
                    this.isIncludeFileStatsDataChecked = value;
                    this.OnPropertyChanged("IncludeFileStatsData");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether share statistics are included in the export
        /// </summary>
        public bool IncludeShareStatsData
        {
            get
            {
                return this.isIncludeShareStatsDataChecked;
            }

            set
            {
                if (this.isIncludeShareStatsDataChecked != value)
                {
                    this.isIncludeShareStatsDataChecked = value;
                    this.OnPropertyChanged("IncludeShareStatsData");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the principals report is included
        /// </summary>
        public bool IncludePrincipalsReport
        {
            get
            {
                return this.CanIncludePrincipals(this.FileExportFormat);
            }

            // Principals inclusion gates the detail, nested and empty-group options, so all of
            // their bindings are refreshed here.
            set
            {
                if (this.isIncludePrincipalsReportChecked != value)
                {
                    this.isIncludePrincipalsReportChecked = value;
                    this.OnPropertyChanged("IncludePrincipalsReport");
                    this.OnPropertyChanged("IncludePrincipalsReportDetailsEnabled");
                    this.OnPropertyChanged("IncludePrincipalDetails");
                    this.OnPropertyChanged("IncludeGroupMembers");
                    this.OnPropertyChanged("IncludeMemberOf");
                    this.OnPropertyChanged("IncludePrincipalStatistics");
                    this.OnPropertyChanged("IncludeNestedMemberData");
                    this.OnPropertyChanged("IncludeEmptyGroups");
                    this.OnPropertyChanged("IncludeNestedGroupMembersOptionEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether principal details are included
        /// </summary>
        public bool IncludePrincipalDetails
        {
            get
            {
                return this.isIncludePrincipalDetailsChecked;
            }

            set
            {
                if (this.isIncludePrincipalDetailsChecked != value)
                {
                    this.isIncludePrincipalDetailsChecked = value;
                    this.OnPropertyChanged("IncludePrincipalDetails");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether group members are included
        /// </summary>
        public bool IncludeGroupMembers
        {
            get
            {
                return this.isIncludeGroupMembersChecked;
            }

            set
            {
                if (this.isIncludeGroupMembersChecked != value)
                {
                    this.isIncludeGroupMembersChecked = value;
                    this.OnPropertyChanged("IncludeGroupMembers");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "member of" information is included
        /// </summary>
        public bool IncludeMemberOf
        {
            get
            {
                return this.isIncludeMemberOfChecked;
            }

            set
            {
                if (this.isIncludeMemberOfChecked != value)
                {
                    this.isIncludeMemberOfChecked = value;
                    this.OnPropertyChanged("IncludeMemberOf");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether principal statistics are included
        /// </summary>
        public bool IncludePrincipalStatistics
        {
            get
            {
                return this.isIncludePrincipalStatisticsChecked;
            }

            set
            {
                if (this.isIncludePrincipalStatisticsChecked != value)
                {
                    this.isIncludePrincipalStatisticsChecked = value;
                    this.OnPropertyChanged("IncludePrincipalStatistics");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether group members are included in the permissions table
        /// </summary>
        public bool IncludePermissionsTableGroupMembers
        {
            get
            {
                return this.isIncludePermissionsTableGroupMembersChecked;
            }

            set
            {
                if (this.isIncludePermissionsTableGroupMembersChecked != value)
                {
                    this.isIncludePermissionsTableGroupMembersChecked = value;
                    this.OnPropertyChanged("IncludePermissionsTableGroupMembers");
                }
            }
        }

        public bool IncludeSummarySheet
        {
            get
            {
                return this.includeSummarySheet;
            }

            set
            {
                if (this.includeSummarySheet != value)
                {
                    this.includeSummarySheet = value;
                    this.OnPropertyChanged("IncludeSummarySheet");
                }
            }
        }

        /// <summary>
        /// Gets or sets the HTML export mode
        /// </summary>
        public HTMLExportMode HTMLExportMode
        {
            get
            {
                return this.hTMLExportMode;
            }

            set
            {
                if (this.hTMLExportMode != value)
                {
                    this.hTMLExportMode = value;
                    this.OnPropertyChanged("HTMLExportMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets the PDF page size
        /// </summary>
        public PdfPageSize PdfPageSize
        {
            get
            {
                return this.pdfPageSize;
            }

            set
            {
                if (this.pdfPageSize != value)
                {
                    this.pdfPageSize = value;
                    this.OnPropertyChanged("PdfPageSize");
                }
            }
        }

        /// <summary>
        /// Gets the available PDF page sizes
        /// </summary>
        public PdfPageSize[] PdfPageSizeValues => this.pdfPageSizeValues;

        /// <summary>
        /// Gets or sets the PDF page orientation
        /// </summary>
        public PdfPageOrientation PdfPageOrientation
        {
            get
            {
                return this.pdfPageOrientation;
            }

            set
            {
                if (this.pdfPageOrientation != value)
                {
                    this.pdfPageOrientation = value;
                    this.OnPropertyChanged("PdfPageOrientation");
                }
            }
        }

        /// <summary>
        /// Gets or sets file export format
        /// </summary>
        public ExportFileFormat FileExportFormat
        {
            get
            {
                return this.exportFileFormat;
            }

            set
            {
                if (this.exportFileFormat != value)
                {
                    this.exportFileFormat = value;
                    
                    // Ensure coordination between HtmlExportMode and FileExportFormat
                    this.HTMLExportMode = this.exportFileFormat == ExportFileFormat.Html ? HTMLExportMode.Tree : HTMLExportMode.Table;

                    if (this.exportFileFormat == ExportFileFormat.Xml)
                    {
                        this.HTMLExportMode = HTMLExportMode.Tree;

                        // Check all column options for XML format
                        foreach (var column in this.FolderPermissionsColumns)
                        {
                            column.IsChecked = true;
                        }

                        foreach (var column in this.FilePermissionsColumns)
                        {
                            column.IsChecked = true;
                        }

                        foreach (var column in this.SharePermissionsColumns)
                        {
                            column.IsChecked = true;
                        }

                        foreach (var column in this.OwnerReportColumns)
                        {
                            column.IsChecked = true;
                        }

                    }

                    this.OnPropertyChanged("FileExportFormat");
                    // The format notification is raised before the dependent flags, so bindings
                    // see the new format when they re-read them.
                    this.OnFileExportFormatDependentFlagsChanged();
                }
            }
        }

        /// <summary>
        /// Notifies bindings that several FileExportFormat-dependent flags changed together (HTML/Excel/CSV/XML and friends)
        /// </summary>
        private void OnFileExportFormatDependentFlagsChanged()
        {
            this.OnPropertyChanged("IsRichExportFormat");
            this.OnPropertyChanged("IsCsvExportFormat");
            this.OnPropertyChanged("IsXmlExportFormat");
            this.OnPropertyChanged("IsHtmlExportFormat");
            this.OnPropertyChanged("IsExcelExportFormat");
            this.OnPropertyChanged("IsPdfExportFormat");
            this.OnPropertyChanged("IsJsonExportFormat");
            this.OnPropertyChanged("FormatDescription");
            this.OnPropertyChanged("FormatScalabilityNote");
            this.OnPropertyChanged("IncludeReportOptionEnabled");
            this.OnPropertyChanged("IsColumnSelectionVisible");
            this.OnPropertyChanged("IncludeGroupMembersOptionEnabled");
            this.OnPropertyChanged("IncludeNestedGroupMembersOptionEnabled");
            this.OnPropertyChanged("IncludeEventLogOptionEnabled");
            this.OnPropertyChanged("FolderDataTypeSelectionEnabled");
            this.OnPropertyChanged("IsFilePermissionsColumnChooserEnabled");
            this.OnPropertyChanged("FilePermissionsDiffDataSelectionEnabled");
            this.OnPropertyChanged("IncludeStatsOptionEnabled");
            this.OnPropertyChanged("IncludeIndividualStatsOptionEnabled");
            this.OnPropertyChanged("IncludePrincipalsReportOptionEnabled");
            this.OnPropertyChanged("IncludePrincipalsReportDetailsEnabled");
            this.OnPropertyChanged("IsCsvSeparatorOptionEnabled");
            this.OnPropertyChanged("IsPermissionsTableGroupMembersEnabled");
            this.OnPropertyChanged("IsFileStatsEnabled");
            this.OnPropertyChanged("IsShareStatsEnabled");
            this.OnPropertyChanged("IsFolderStatsEnabled");
            this.OnPropertyChanged("IsFolderPermissionsColumnChooserEnabled");
            this.OnPropertyChanged("OverexposedFilePermissionsSelectionEnabled");
            this.OnPropertyChanged("IsSharePermissionsColumnChooserEnabled");
            this.OnPropertyChanged("IsOwnerReportColumnChooserEnabled");
            this.OnPropertyChanged(nameof(IncludeFolderData));
            this.OnPropertyChanged("IncludeFilePermissionsData");
            this.OnPropertyChanged("IncludeFilePermissionsDiffData");
            this.OnPropertyChanged("IncludeOverexposedFilePermissions");
            this.OnPropertyChanged("IncludeOwnerData");
            this.OnPropertyChanged("IncludeSharePermissionsData");
            this.OnPropertyChanged("IncludeNestedMemberData");
            this.OnPropertyChanged("IncludeEmptyGroups");
            this.OnPropertyChanged("IncludeEventLogData");
            this.OnPropertyChanged("IncludeStatsData");
            this.OnPropertyChanged("IncludeFolderStatsData");
            this.OnPropertyChanged("IncludeFileStatsData");
            this.OnPropertyChanged("IncludeShareStatsData");
            this.OnPropertyChanged(nameof(IncludePrincipalsReport));
            this.OnPropertyChanged("IncludePrincipalDetails");
            this.OnPropertyChanged("IncludeGroupMembers");
            this.OnPropertyChanged("IncludeMemberOf");
            this.OnPropertyChanged("IncludePrincipalStatistics");
        }

        /// <summary>
        /// Gets the export command
        /// </summary>
        public AsyncRelayCommand ExportCommand
        {
            get
            {
                return this.exportCommand;
            }

            set
            {
                this.exportCommand = value;
            }
        }

        /// <summary>
        /// Gets the cancel export command
        /// </summary>
        public RelayCommand CancelExportCommand
        {
            get
            {
                return this.cancelExportCommand;
            }

            set
            {
                this.cancelExportCommand = value;
            }
        }

        /// <summary>
        /// Gets the help command
        /// </summary>
        public RelayCommand HelpCommand
        {
            get
            {
                return this.helpCommand;
            }

            set
            {
                this.helpCommand = value;
            }
        }

        /// <summary>
        /// Gets the folder columns command
        /// </summary>
        public RelayCommand ChooseFolderColumnsCommand
        {
            get
            {
                return this.chooseFolderColumnsCommand;
            }

            set
            {
                this.chooseFolderColumnsCommand = value;
            }
        }

        /// <summary>
        /// Gets the file columns command
        /// </summary>
        public RelayCommand ChooseFileColumnsCommand
        {
            get
            {
                return this.chooseFileColumnsCommand;
            }

            set
            {
                this.chooseFileColumnsCommand = value;
            }
        }

        /// <summary>
        /// Gets the Edit HTML Style command
        /// </summary>
        public RelayCommand EditHtmlStyleCommand
        {
            get
            {
                return this.editHtmlStyleCommand;
            }

            set
            {
                this.editHtmlStyleCommand = value;
            }
        }

        /// <summary>
        /// Gets the save export config command
        /// </summary>
        public RelayCommand<string> SaveExportConfigCommand
        {
            get { return this.saveExportConfigCommand; }
            set { this.saveExportConfigCommand = value; }
        }

        /// <summary>
        /// Gets the load export config command
        /// </summary>
        public RelayCommand<string> LoadExportConfigCommand
        {
            get { return this.loadExportConfigCommand; }
            set { this.loadExportConfigCommand = value; }
        }

        /* Methods */

        /// <summary>
        /// Saves the current settings as the default export config, ignoring errors
        /// </summary>
        public void LoadLastConfigQuietly()
        {
            // Despite the name, this saves the current settings to the default config path. Any
            // error is swallowed so closing the dialog never fails because of it.
            LanguageUtils.IgnoreErrors(SaveDefaultConfig);
        }

        /// <summary>
        /// Open help link in an external browser
        /// </summary>
        public static void ShowHelp()
        {
            HelpLauncher.OpenHelpLink("guide/reporting.html");
        }

        /// <summary>
        /// Checks the license, asks for the export file path and runs the export
        /// </summary>
        public async Task ExportAsync()
        {
            try
            {
                // The licence is checked before any dialog opens. A trial licence for this feature
                // stops the export with the licence-limit message, and no file is chosen or
                // written.
                LicenseHelper.EnsureFeatureLicensed(License.TRIAL_NAME, GlobalSettings.Instance.License);
            }
            catch (LicenseException)
            {
                // Without a main window there is no owner for the licence message, so the export
                // is abandoned silently.
                if (Application.Current.MainWindow != null)
                {
                    LicenseHelper.ShowLicenseLimit(Application.Current.MainWindow, string.Format(CultureInfo.CurrentCulture, LicenseStrings.FreeEditionExportLimitFormat, GlobalStrings.ApplicationName));
                }

                return;
            }

            try
            {
                // An empty or null result means the user cancelled the path selection, so no
                // export starts.
                string? saveFilePath = ReportExporter.PromptForSaveFilePath(FileExportFormat);

                if (string.IsNullOrEmpty(saveFilePath))
                {
                    return;
                }

                // Exceptions from RunExport are mostly handled inside it. This catch covers
                // failures raised before its own try begins, such as constructing the exporter.
                await RunExport(saveFilePath);
            }
            catch (Exception ex)
            {
                WeakReferenceMessenger.Default.Send(ex);
            }
        }

        /// <summary>
        /// This reflects the exporter's IsExporting() state, not the isCancelled field. It is false
        /// before the first export.
        /// </summary>
        public bool IsCancelled => exportData != null && exportData.IsExporting();

        /// <summary>
        /// Cancels the running export
        /// </summary>
        public void CancelExport()
        {
            // Cancellation is passed to the exporter. Without a run in progress, exportData may be
            // null and nothing happens.
            exportData?.CancelExport();
        }

        /// <summary>
        /// Requests cancellation as a result of the user closing or hiding the window
        /// </summary>
        public void CancelExportAndClose()
        {
            // The flag is set before requesting cancellation so that RunExport's finally block
            // sees it and asks the window to close once the export stops.
            isCancelled = true;
            exportData?.CancelExport();
        }

        /// <summary>
        /// Gets the path of the default export config file
        /// </summary>
        private static string GetDefaultExportConfigPath()
        {
            // The default config lives under the application-data folder. It is loaded quietly at
            // construction and saved by LoadLastConfigQuietly.
            return Path.Combine(PathCommon.GetAppDataFolderPath(true, null), "ExportSettings.prxml");
        }

        /// <summary>
        /// Gets a default PDF page size based on region defaults
        /// </summary>
        /// <returns></returns>
        private static PdfPageSize GetDefaultPdfPageSize()
        {
            try
            {
                string[] letterSizeRegions = new string[] {
                    "CA", // Canada
                    "GT", // Guatemala
                    "MX", // Mexico
                    "MS",
                    "PR", // Puerto Rico
                    "PH", // Philippines
                    "US" // United States
                };

                // Letter is chosen only for the listed region codes; every other region gets A4.
                if (letterSizeRegions.Contains(RegionInfo.CurrentRegion.TwoLetterISORegionName))
                {
                    return PdfPageSize.Letter;
                }

                return PdfPageSize.A4;
            }
            catch
            {
                // If the current region cannot be determined, the default falls back to Letter.
                return PdfPageSize.Letter;
            }
        }

        /// <summary>
        /// Load the selected Export Config from Xml file
        /// </summary>
        public void TryLoadExportConfig(string filePath)
        {
            try
            {
                ReadExportConfig(filePath);
            }
            catch (Exception ex)
            {
                WeakReferenceMessenger.Default.Send(new Exception(GlobalStrings.OperationLoadFailed + ex.Message, ex));
            }
        }

        /// <summary>
        /// Execute the load export command
        /// </summary>
        public void ReadExportConfig(string filePath)
        {
            // Open file dialog to load selected Export Config
            if (string.IsNullOrEmpty(filePath))
            {
                // A null or empty path means the user is asked for a file. Cancelling the dialog
                // leaves the path empty, and the method returns without changing anything.
                OpenFileDialog openFileDialogv = new OpenFileDialog();

                // Show open file dialog box
                openFileDialogv.DefaultExt = ".zip";
                openFileDialogv.Filter = GlobalStrings.XmlFileFilter;
                bool? result = openFileDialogv.ShowDialog();

                // Process open file dialog box results
                if (result.GetValueOrDefault() && !string.IsNullOrEmpty(openFileDialogv.FileName))
                {
                    filePath = openFileDialogv.FileName;
                }
            }

            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // Setting XmlResolver to null means DTDs or external entities referenced by the loaded
            // file are not fetched while parsing.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(filePath);
            // The expected layout is the Settings root holding an ExportConfig child, as
            // WriteExportConfig produces. A file without it loads nothing and reports no error.
            XmlNode? exportConfigNode = doc.SelectSingleNode("Settings")?.SelectSingleNode("ExportConfig");
            if (exportConfigNode == null)
            {
                return;
            }

            XmlNode? folderPermissionsColumnsNode = exportConfigNode.SelectSingleNode("IncludeEmptyGroups");
            if (folderPermissionsColumnsNode != null)
            {
                // Missing elements leave the current value untouched, so a partial file changes
                // only the settings it names. Convert.ToBoolean throws on text other than "True"
                // or "False" (case-insensitive, surrounding whitespace allowed).
                this.isIncludePrincipalsReportChecked = Convert.ToBoolean(folderPermissionsColumnsNode.InnerText);
            }

            XmlNode? nestedMemberDataNode = exportConfigNode.SelectSingleNode("IncludeNestedMemberData");
            if (nestedMemberDataNode != null)
            {
                this.isIncludeNestedMemberDataChecked = Convert.ToBoolean(nestedMemberDataNode.InnerText);
            }

            XmlNode? emptyGroupsNode = exportConfigNode.SelectSingleNode("IncludeEmptyGroups");
            if (emptyGroupsNode != null)
            {
                this.isIncludeEmptyGroupsChecked = Convert.ToBoolean(emptyGroupsNode.InnerText);
            }

            XmlNode? eventLogDataNode = exportConfigNode.SelectSingleNode("IncludeEventLogData");
            if (eventLogDataNode != null)
            {
                this.isIncludeEventLogDataChecked = Convert.ToBoolean(eventLogDataNode.InnerText);
            }

            XmlNode? ownerReportsDataNode = exportConfigNode.SelectSingleNode("IncludeOwnerData");
            if (ownerReportsDataNode != null)
            {
                this.isIncludeOwnerDataChecked = Convert.ToBoolean(ownerReportsDataNode.InnerText);
            }

            XmlNode? filePermissionsDataNode = exportConfigNode.SelectSingleNode("IncludeFilePermissionsData");
            if (filePermissionsDataNode != null)
            {
                this.isIncludeFilePermissionsDataChecked = Convert.ToBoolean(filePermissionsDataNode.InnerText);
            }

            XmlNode? filePermissionsDiffDataNode = exportConfigNode.SelectSingleNode("IncludeFilePermissionsDiffData");
            if (filePermissionsDiffDataNode != null)
            {
                this.isIncludeFilePermissionsDiffDataChecked = Convert.ToBoolean(filePermissionsDiffDataNode.InnerText);
            }

            XmlNode? overexposedFilePermissionsDataNode = exportConfigNode.SelectSingleNode("IncludeOverexposedFilePermissions");
            if (overexposedFilePermissionsDataNode != null)
            {
                this.isIncludeOverexposedFilePermissionsChecked = Convert.ToBoolean(overexposedFilePermissionsDataNode.InnerText);
            }

            XmlNode? folderDataNode = exportConfigNode.SelectSingleNode("IncludeFolderData");
            if (folderDataNode != null)
            {
                this.isIncludeFolderDataChecked = Convert.ToBoolean(folderDataNode.InnerText);
            }

            XmlNode? sharePermissionsDataNode = exportConfigNode.SelectSingleNode("IncludeSharePermissionsData");
            if (sharePermissionsDataNode != null)
            {
                this.isIncludeSharePermissionsDataChecked = Convert.ToBoolean(sharePermissionsDataNode.InnerText);
            }

            XmlNode? statsNode = exportConfigNode.SelectSingleNode("IncludeStatsData");
            if (statsNode != null)
            {
                // The IncludeStatsData setter stores nothing; this assignment only raises change
                // notifications. The effective value is always derived from the export format.
                this.IncludeStatsData = Convert.ToBoolean(statsNode.InnerText);
            }

            XmlNode? folderStatsNode = exportConfigNode.SelectSingleNode("IncludeFolderStatsData");
            if (folderStatsNode != null)
            {
                this.isIncludeFolderStatsDataChecked = Convert.ToBoolean(folderStatsNode.InnerText);
            }

            XmlNode? fileStatsNode = exportConfigNode.SelectSingleNode("IncludeFileStatsData");
            if (fileStatsNode != null)
            {
                this.isIncludeFileStatsDataChecked = Convert.ToBoolean(fileStatsNode.InnerText);
            }

            XmlNode? shareStatsNode = exportConfigNode.SelectSingleNode("IncludeShareStatsData");
            if (shareStatsNode != null)
            {
                this.isIncludeShareStatsDataChecked = Convert.ToBoolean(shareStatsNode.InnerText);
            }

            XmlNode? principalsNode = exportConfigNode.SelectSingleNode("IncludePrincipalsReport");
            if (principalsNode != null)
            {
                this.isIncludePrincipalsReportChecked = Convert.ToBoolean(principalsNode.InnerText);
            }

            XmlNode? principalDetailsNode = exportConfigNode.SelectSingleNode("IncludePrincipalDetails");
            if (principalDetailsNode != null)
            {
                this.isIncludePrincipalDetailsChecked = Convert.ToBoolean(principalDetailsNode.InnerText);
            }

            XmlNode? groupMembersNode = exportConfigNode.SelectSingleNode("IncludeGroupMembers");
            if (groupMembersNode != null)
            {
                this.isIncludeGroupMembersChecked = Convert.ToBoolean(groupMembersNode.InnerText);
            }

            XmlNode? memberOfNode = exportConfigNode.SelectSingleNode("IncludeMemberOf");
            if (memberOfNode != null)
            {
                this.isIncludeMemberOfChecked = Convert.ToBoolean(memberOfNode.InnerText);
            }

            XmlNode? principalStatisticsNode = exportConfigNode.SelectSingleNode("IncludePrincipalStatistics");
            if (principalStatisticsNode != null)
            {
                this.isIncludePrincipalStatisticsChecked = Convert.ToBoolean(principalStatisticsNode.InnerText);
            }

            XmlNode? includePermissionsTableGroupMembersNode = exportConfigNode.SelectSingleNode("IncludePermissionsTableGroupMembers");
            if (includePermissionsTableGroupMembersNode != null)
            {
                this.isIncludePermissionsTableGroupMembersChecked = Convert.ToBoolean(includePermissionsTableGroupMembersNode.InnerText);
            }

            XmlNode? includeSummarySheetNode = exportConfigNode.SelectSingleNode("IncludeSummarySheet");
            if (includeSummarySheetNode != null)
            {
                this.includeSummarySheet = Convert.ToBoolean(includeSummarySheetNode.InnerText);
            }

            XmlNode? pdfPageSize = exportConfigNode.SelectSingleNode("PdfPageSize");
            if (pdfPageSize != null)
            {
                // Enum.Parse accepts the numeric text that WriteExportConfig stores (for example
                // "1") as well as a member name, and throws on anything else. The throw aborts the
                // rest of the load, so the format, HTML mode and column sections that follow would
                // keep their previous values.
                this.PdfPageSize = Enum.Parse<PdfPageSize>(pdfPageSize.InnerText);
            }

            XmlNode? pdfPageOrientation = exportConfigNode.SelectSingleNode("PdfPageOrientation");
            if (pdfPageOrientation != null)
            {
                this.PdfPageOrientation = Enum.Parse<PdfPageOrientation>(pdfPageOrientation.InnerText);
            }

            // This must stay after the report flags and before the HTML mode and the column
            // sections. Setting the format to XML overwrites HTMLExportMode and checks every
            // column, so the saved mode and column states are read afterwards to win over those
            // side effects.
            XmlNode? exportFormatNode = exportConfigNode.SelectSingleNode("FileExportFormat");
            if (exportFormatNode != null)
            {
                this.FileExportFormat = Enum.Parse<ExportFileFormat>(exportFormatNode.InnerText);
            }

            // This is read after FileExportFormat because the format setter always reassigns
            // HTMLExportMode. Read earlier, the saved mode would be lost.
            XmlNode? htmlExportModeNode = exportConfigNode.SelectSingleNode("HTMLExportMode");
            if (htmlExportModeNode != null)
            {
                this.HTMLExportMode = Enum.Parse<HTMLExportMode>(htmlExportModeNode.InnerText);
            }

            XmlNode? promptOpenFileNode = exportConfigNode.SelectSingleNode("PromptOpenExportFile");
            if (promptOpenFileNode != null)
            {
                this.PromptOpenExportFile = Convert.ToBoolean(promptOpenFileNode.InnerText);
            }

            XmlNode? separateCsvFieldsSemicolonNode = exportConfigNode.SelectSingleNode("SeparateCsvFieldsSemicolon");
            if (separateCsvFieldsSemicolonNode != null)
            {
                this.SeparateCsvFieldsSemicolon = Convert.ToBoolean(separateCsvFieldsSemicolonNode.InnerText);
            }

            // The column lists are applied last so that saved check states replace the check-all
            // done by the format setter when the format is XML. A Column element lacking IsChecked
            // or ColumnOption is skipped. A ColumnOption that parses but matches no entry in the
            // list is ignored. One that does not parse throws and ends the load.
            XmlNode? folderPermissionsColumnNode = exportConfigNode.SelectSingleNode("FolderPermissionsColumns");
            if (folderPermissionsColumnNode != null)
            {
                XmlNodeList? columns = folderPermissionsColumnNode.SelectNodes("Column");
                if (columns != null)
                {
                    foreach (XmlNode? column in columns)
                    {
                        XmlNode? isChecked = column?.SelectSingleNode("IsChecked");
                        if (isChecked != null)
                        {
                            XmlNode? columnOption = column?.SelectSingleNode("ColumnOption");
                            if (columnOption != null)
                            {
                                FolderPermissionsColumnEnum columnEnum =
                                            (FolderPermissionsColumnEnum)Enum.Parse(
                                                typeof(FolderPermissionsColumnEnum),
                                                columnOption.InnerText);
                                FolderPermissionsColumn? column2 =
                                            this.FolderPermissionsColumns.Find(
                                                folderPermissionsColumn =>
                                                folderPermissionsColumn.FolderPermissionsColumnOption == columnEnum);
                                if (column2 != null)
                                {
                                    column2.IsChecked = Convert.ToBoolean(isChecked.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            XmlNode? filePermissionsColumnNode = exportConfigNode.SelectSingleNode("FilePermissionsColumns");
            if (filePermissionsColumnNode != null)
            {
                XmlNodeList? columns = filePermissionsColumnNode.SelectNodes("Column");
                if (columns != null)
                {
                    // Each file column entry is handled like the folder entries: it needs both
                    // child elements, and a value that does not parse aborts the load.
                    foreach (XmlNode? column in columns)
                    {
                        XmlNode? isChecked = column?.SelectSingleNode("IsChecked");
                        if (isChecked != null)
                        {
                            XmlNode? columnOption = column?.SelectSingleNode("ColumnOption");
                            if (columnOption != null)
                            {
                                FilePermissionsColumnEnum columnEnum = Enum.Parse<FilePermissionsColumnEnum>(columnOption.InnerText);
                                FilePermissionsColumn? column2 =
                                            this.FilePermissionsColumns.Find(
                                                filePermissionsColumn =>
                                                filePermissionsColumn.FilePermissionsColumnOption == columnEnum);
                                if (column2 != null)
                                {
                                    column2.IsChecked = Convert.ToBoolean(isChecked.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            XmlNode? sharePermissionsColumnNode = exportConfigNode.SelectSingleNode("SharePermissionsColumns");
            if (sharePermissionsColumnNode != null)
            {
                XmlNodeList? columns = sharePermissionsColumnNode.SelectNodes("Column");
                if (columns != null)
                {
                    // Share column entries follow the same rules as the folder and file lists.
                    foreach (XmlNode? column in columns)
                    {
                        XmlNode? isChecked = column?.SelectSingleNode("IsChecked");
                        if (isChecked != null)
                        {
                            XmlNode? columnOption = column?.SelectSingleNode("ColumnOption");
                            if (columnOption != null)
                            {
                                SharePermissionsColumnEnum columnEnum = Enum.Parse<SharePermissionsColumnEnum>(columnOption.InnerText);
                                SharePermissionsOption? column2 =
                                            this.SharePermissionsColumns.Find(
                                                sharePermissionsColumn =>
                                                sharePermissionsColumn.SharePermissionsColumnOption == columnEnum);
                                if (column2 != null)
                                {
                                    column2.IsChecked = Convert.ToBoolean(isChecked.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            XmlNode? ownerReportColumnNode = exportConfigNode.SelectSingleNode("OwnerReportColumns");
            if (ownerReportColumnNode != null)
            {
                XmlNodeList? columns = ownerReportColumnNode.SelectNodes("Column");
                if (columns != null)
                {
                    // Owner column entries follow the same rules. OwnerReportColumns is settable,
                    // so this updates whichever list instance is current.
                    foreach (XmlNode? column in columns)
                    {
                        XmlNode? isChecked = column?.SelectSingleNode("IsChecked");
                        if (isChecked != null)
                        {
                            XmlNode? columnOption = column?.SelectSingleNode("ColumnOption");
                            if (columnOption != null)
                            {
                                OwnerReportColumnEnum columnEnum =
                                            (OwnerReportColumnEnum)Enum.Parse(
                                                typeof(OwnerReportColumnEnum),
                                                columnOption.InnerText);
                                OwnerReportColumnOption? column2 = this.OwnerReportColumns.Find(
                                                ownerReportColumn =>
                                                ownerReportColumn.OwnerReportColumnEnumOption == columnEnum);
                                if (column2 != null)
                                {
                                    column2.IsChecked = Convert.ToBoolean(isChecked.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            // Notify export setting have been changed
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Save the export config
        /// </summary>
        public void TrySaveExportConfig(string filePath)
        {
            try
            {
                WriteExportConfig(filePath);
            }
            catch (Exception ex)
            {
                WeakReferenceMessenger.Default.Send(new Exception(GlobalStrings.OperationSaveFailed + ex.Message, ex));
            }
        }

        /// <summary>
        /// Execute the save export command
        /// </summary>
        public void WriteExportConfig(string filePath)
        {
            // Open file dialog to save export config
            if (string.IsNullOrEmpty(filePath))
            {
                // As with loading, an empty path prompts for a file. Cancelling writes nothing.
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    FileName = "ExportConfig",
                    DefaultExt = ".zip",
                    Filter = GlobalStrings.XmlFileFilter
                };

                // Show save file dialog box
                bool? result = saveFileDialog.ShowDialog();

                // Process save file dialog box results
                if (result.GetValueOrDefault() && !string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    // Save document
                    filePath = saveFileDialog.FileName;
                }
            }

            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // Save export settings
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // FileMode.Create truncates an existing file. Because the writer is created inside, a
            // failure partway through can leave a partial file behind.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            using (XmlWriter writer = XmlWriter.Create(fs, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Settings");
                // The version is written for reference only; ReadExportConfig never reads it.
                writer.WriteElementString("Version", Assembly.GetExecutingAssembly().GetName().Version?.ToString());
                writer.WriteStartElement("ExportConfig");

                writer.WriteElementBool("IncludeNestedMemberData", this.isIncludeNestedMemberDataChecked);
                writer.WriteElementBool("IncludeEmptyGroups", this.isIncludeEmptyGroupsChecked);
                writer.WriteElementBool("IncludeEventLogData", this.isIncludeEventLogDataChecked);
                writer.WriteElementBool("IncludeOwnerData", this.isIncludeOwnerDataChecked);
                writer.WriteElementBool("IncludeFilePermissionsData", this.isIncludeFilePermissionsDataChecked);
                writer.WriteElementBool("IncludeFilePermissionsDiffData", this.isIncludeFilePermissionsDiffDataChecked);
                writer.WriteElementBool("IncludeOverexposedFilePermissions", this.isIncludeOverexposedFilePermissionsChecked);
                writer.WriteElementBool("IncludeFolderData", this.isIncludeFolderDataChecked);
                writer.WriteElementBool("IncludeSharePermissionsData", this.isIncludeSharePermissionsDataChecked);
                // This writes the derived value (true for rich formats and XML), not a user
                // choice, so loading it back has no effect on the result.
                writer.WriteElementBool("IncludeStatsData", this.IncludeStatsData);
                writer.WriteElementBool("IncludeFolderStatsData", this.isIncludeFolderStatsDataChecked);
                writer.WriteElementBool("IncludeFileStatsData", this.isIncludeFileStatsDataChecked);
                writer.WriteElementBool("IncludeShareStatsData", this.isIncludeShareStatsDataChecked);
                writer.WriteElementBool("IncludePrincipalsReport", this.isIncludePrincipalsReportChecked);
                writer.WriteElementBool("IncludePrincipalDetails", this.isIncludePrincipalDetailsChecked);
                writer.WriteElementBool("IncludeGroupMembers", this.isIncludeGroupMembersChecked);
                writer.WriteElementBool("IncludeMemberOf", this.isIncludeMemberOfChecked);
                writer.WriteElementBool("IncludePrincipalStatistics", this.isIncludePrincipalStatisticsChecked);
                writer.WriteElementBool("IncludePermissionsTableGroupMembers", this.isIncludePermissionsTableGroupMembersChecked);
                writer.WriteElementBool("IncludeSummarySheet", this.includeSummarySheet);
                // Enums are stored as their integer values. Renumbering PdfPageSize,
                // PdfPageOrientation, ExportFileFormat or HTMLExportMode would make existing saved
                // configs load different values; renaming members is harmless.
                writer.WriteElementInt("PdfPageSize", (int)this.PdfPageSize);
                writer.WriteElementInt("PdfPageOrientation", (int)this.PdfPageOrientation);
                writer.WriteElementInt("FileExportFormat", (int)this.FileExportFormat);
                writer.WriteElementInt("HTMLExportMode", (int)this.HTMLExportMode);
                writer.WriteElementBool("PromptOpenExportFile", this.PromptOpenExportFile);
                writer.WriteElementBool("SeparateCsvFieldsSemicolon", this.SeparateCsvFieldsSemicolon);

                SaveColumnOptions(writer, "FolderPermissionsColumns", this.FolderPermissionsColumns);
                SaveColumnOptions(writer, "FilePermissionsColumns", this.FilePermissionsColumns);
                SaveColumnOptions(writer, "SharePermissionsColumns", this.SharePermissionsColumns);
                SaveColumnOptions(writer, "OwnerReportColumns", this.OwnerReportColumns);

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// The four column lists share ExportColumnBase, so one routine writes them all in the same
        /// Column/ColumnOption/IsChecked shape that ReadExportConfig expects.
        /// </summary>
        private static void SaveColumnOptions(XmlWriter writer, string optionType, IEnumerable<ExportColumnBase> columns)
        {
            writer.WriteStartElement(optionType);
            foreach (ExportColumnBase column in columns)
            {
                writer.WriteStartElement("Column");
                // The description is informational; ReadExportConfig ignores it.
                writer.WriteElementString("ColumnDescription", column.ColumnDescription);
                // Columns are matched on load by this integer option value, not by the
                // description, so descriptions may change freely but option values must stay
                // stable.
                writer.WriteElementInt("ColumnOption", column.ColumnOptionAsInt);
                writer.WriteElementBool("IsChecked", column.IsChecked);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /* Private methods */

        /// <summary>
        /// Performs a full export to the given path, asynchronously
        /// </summary>
        private async Task RunExport(string saveFilePath)
        {
            // Create export data model, include only checked items in the export
            exportData = new ReportExporter(
                FolderPermissionsColumns.Where(express => express.IsChecked),
                FilePermissionsColumns.Where(express => express.IsChecked),
                SharePermissionsColumns.Where(express => express.IsChecked),
                OwnerReportColumns.Where(express => express.IsChecked));

            try
            {
                // Show progress: must be before any operation
                IsExporting = true;
                ExportProgressValue = 0;
                ExportProgressText = string.Empty;
                IsExportProgressIndeterminate = false;

                // Create progress reporter
                Progress<ScanTarget> progressReporter = new Progress<ScanTarget>(progress =>
                {
                    // Update progress display
                    ExportProgressValue = progress.GetCount();
                    // IsEnabled() is used as the indeterminate flag. In that state only the name
                    // is shown, because the count is not a meaningful percentage.
                    IsExportProgressIndeterminate = progress.IsEnabled();

                    // Update progress text, handling indeterminate state
                    if (!progress.IsEnabled())
                    {
                        // When determinate, a name "Folders" with count 40 shows "Folders (40%)".
                        // With an empty name it shows just "40%".
                        ExportProgressText = !string.IsNullOrEmpty(progress.GetName())
                            ? $"{progress.GetName()} ({progress.GetCount()}%)"
                            : $"{progress.GetCount()}%";
                    }
                    else
                    {
                        ExportProgressText = progress.GetName();
                    }
                });

                // The flag getters are evaluated here on the calling thread when the lambda runs,
                // which is the worker thread. They read view-model state that is not locked, so it
                // should not be changed while an export runs. The effective values (combined with
                // format and column checks) are passed, not the raw checkbox fields.
                await Task.Run(() => exportData.Export(
                    saveFilePath,
                    FileExportFormat,
                    IncludeFolderData,
                    IncludeOwnerData,
                    IncludeFilePermissionsData,
                    IncludeFilePermissionsDiffData,
                    IncludeOverexposedFilePermissions,
                    IncludeSharePermissionsData,
                    HTMLExportMode,
                    PdfPageSize,
                    PdfPageOrientation,
                    IncludeEventLogData,
                    IncludeNestedMemberData,
                    SeparateCsvFieldsSemicolon,
                    IncludeEmptyGroups,
                    IncludeStatsData,
                    IncludeFolderStatsData,
                    IncludeFileStatsData,
                    IncludeShareStatsData,
                    IncludePrincipalsReport,
                    IncludePrincipalDetails,
                    IncludeGroupMembers,
                    IncludeMemberOf,
                    IncludePrincipalStatistics,
                        IncludePermissionsTableGroupMembers,
                        IncludeSummarySheet,
                        progressReporter
                    ));

                // Raise notification of export completion and whether to open the file
                WeakReferenceMessenger.Default.Send(new NamedCallback(ExportResultMessage.ExportCompletionMessageString, OpenExportFile, this));
            }
            catch (Exception ex)
            {
                WeakReferenceMessenger.Default.Send(ex);
            }
            finally
            {
                // IsExporting is cleared in finally so the progress display hides whether the
                // export succeeded, failed or was cancelled.
                IsExporting = false;

                // Check if export was cancelled
                if (exportData.IsExporting())
                {
                    // A close request is sent only when cancellation came through
                    // CancelExportAndClose. A plain CancelExport leaves the window open.
                    if (isCancelled)
                    {
                        // Request window close only if cancel was done through the window close MSBox or close button
                        WeakReferenceMessenger.Default.Send(new TaggedValue((object)this, GlobalStrings.RequestWindowCloseMessageString));
                    }

                    // The close flag is reset so a later export in the same window does not
                    // inherit an earlier close request.
                    isCancelled = false;
                }
            }

            // Opening is wrapped so that a failure to launch the exported file is reported through
            // the messenger instead of propagating into the receiver of the completion message.
            void OpenExportFile(bool open)
            {
                if (open)
                {
                    try
                    {
                        PathHelper.OpenPath(saveFilePath);
                    }
                    catch (Exception ex)
                    {
                        WeakReferenceMessenger.Default.Send(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the folder columns tab
        /// </summary>
        private void ChooseFolderColumnsCommand_Execute()
        {
            // Tab index 1 is the folder columns tab in the view's tab order. Reordering the tabs
            // means updating this number.
            SelectedTabIndex = 1;
        }

        /// <summary>
        /// Shows the file columns tab
        /// </summary>
        private void ChooseFileColumnsCommand_Execute()
        {
            // Tab index 2 is the file columns tab in the view's tab order.
            SelectedTabIndex = 2;
        }

        /// <summary>
        /// Loads the saved default export config file, if it exists
        /// </summary>
        private void LoadDefaultConfig()
        {
            string filePath = GetDefaultExportConfigPath();
            // With no saved default file, nothing is loaded and the constructor defaults remain.
            if (PathCommon.GetFileExistsLong(filePath))
            {
                ReadExportConfig(filePath);
            }
        }

        /// <summary>
        /// Saves current settings as a Default config
        /// </summary>
        private void SaveDefaultConfig()
        {
            WriteExportConfig(GetDefaultExportConfigPath());
        }
    }
}
