/*
 * Backs the export options dialog: it holds the chosen format, per-section include flags, PDF and
 * HTML settings and four column-selection lists, offers commands to export, cancel, open help and
 * load or save settings, and runs the export. Most Include properties pair a stored field with a
 * getter that also weighs the format and the column checks, so the effective value can differ from
 * the last one assigned. A format change resets the HTML mode, may check every column and
 * re-announces all computed properties. Settings round-trip through an XML file keyed by property
 * names, and the per-user default file is loaded during construction.
 */
using System;
using System.Collections.Generic;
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
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.Strings;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Settings;
using PermissionsReporter.ViewModel;

namespace Views
{
    using static ReportExporter;
    using static PdfExportOptions;
    using static HtmlExporter;

    /// <summary>
    /// View model for the export options.
    /// </summary>
    public sealed class ExportOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Created anew for each export in RunExportAsync and kept afterwards. The cancel command
        /// and CancelExport both call Cancel on whichever exporter is current, and their
        /// null-conditional calls make them do nothing before the first export.
        /// </summary>
        private ReportExporter _permissionsReportExporter;
        /// <summary>
        /// Set only by CancelExport and read in the finally block of RunExportAsync, where it
        /// decides whether a closing message is sent. The CancelExportCommand path calls the
        /// exporter directly and never sets it.
        /// </summary>
        private bool _exportInProgressCancelFlag = false;
        private int _selectedTabIndex;
        private bool _isExporting = false;
        private int _exportProgressValue = 0;
        private string _exportProgressText = string.Empty;
        private bool _isExportProgressIndeterminate = false;
        /// <summary>
        /// The four column lists come from each type's GetDefaultColumns in the constructor.
        /// LoadConfig and the XML format only flip IsChecked on the existing items. The section
        /// Include getters call Any on these lists, so the lists must be assigned before any of
        /// those getters is evaluated.
        /// </summary>
        private readonly List<FolderPermissionsColumn> _folderPermissionsColumns;
        private readonly List<FilePermissionsColumn> _filePermissionsColumns;
        private readonly List<ExportSortItem> _sharePermissionsColumns;
        private List<OwnerReportColumn> _ownerReportColumns;
        private bool _separateCsvFieldsSemicolon = false;
        private bool _promptOpenExportFile = false;
        /// <summary>
        /// Raw user choices behind the Include properties. Several getters combine these fields
        /// with the export format and the column checks, so read the properties, not these fields,
        /// whenever the effective value is needed.
        /// </summary>
        private bool _includeFolderData = false;
        private bool _includeFilePermissionsData = false;
        private bool _includeFilePermissionsDiffData = false;
        private bool _includeOverexposedFilePermissions = false;
        private bool _includeEmptyGroups = false;
        private bool _includeNestedMemberData = false;
        private bool _includeEventLogData = false;
        private bool _includeOwnerData = false;
        private bool _includeSharePermissionsData = false;
        private bool _includeFolderStatsData = false;
        private bool _includeFileStatsData = false;
        private bool _includeShareStatsData = false;
        private bool _includePrincipalsReport = false;
        private bool _includePrincipalDetails = false;
        private bool _includeGroupMembers = false;
        private bool _includeMemberOf = false;
        private bool _includePrincipalStatistics = false;
        private bool _includePermissionsTableGroupMembers = false;
        private bool _includeSummarySheet = false;
        private HTMLExportMode hTMLExportMode;
        private PdfPageSize _pdfPageSize;
        private PdfPageOrientation _pdfPageOrientation;
        /// <summary>
        /// Enum.GetValues is called once, so PdfPageSizeValues hands the view the same array
        /// instance for the whole lifetime of the view model.
        /// </summary>
        private readonly PdfPageSize[] _pdfPageSizeValues = Enum.GetValues<PdfPageSize>();
        private ExportFileFormat _fileExportFormat;
        private AsyncRelayCommand _exportCommand;
        private RelayCommand _cancelExportCommand;
        private RelayCommand _helpCommand;
        private RelayCommand _chooseFolderColumnsCommand;
        private RelayCommand _chooseFileColumnsCommand;
        private RelayCommand _editHtmlStyleCommand;
        private RelayCommand<string> _saveExportConfigCommand;
        private RelayCommand<string> _loadExportConfigCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportOptionsViewModel" /> class.
        /// </summary>
        public ExportOptionsViewModel()
        {
            // Set defaults for export options
            this.PromptOpenExportFile = true;
            // These defaults go through the public setters. The folder, file, owner and share
            // setters store a value only when IncludeReportOptionEnabled holds for the format
            // current at that moment. Here that format is still the enum's default value, because
            // FileExportFormat is assigned further down. The getters read the column lists, which
            // are also assigned only further down.
            this.IncludeNestedMemberData = true;
            this.IncludeEmptyGroups = false;
            this.IncludeOwnerData = true;
            this.IncludeFilePermissionsData = true;
            this.IncludeFilePermissionsDiffData = true;
            this.IncludeOverexposedFilePermissions = true;
            this.IncludeFolderData = true;
            this.IncludeSharePermissionsData = true;
            this.IncludeEventLogData = true;
            this.SeparateCsvFieldsSemicolon = false;
            this.IncludeSummarySheet = true;
            this.PdfPageSize = GetDefaultPdfPageSize();
            this.PdfPageOrientation = PdfPageOrientation.Landscape;
            // IncludeStatsData has no backing field. This assignment only raises change
            // notifications, and its value is always derived from the format.
            this.IncludeStatsData = true;
            this.IncludeFolderStatsData = true;
            this.IncludeFileStatsData = true;
            this.IncludeShareStatsData = true;
            this.IncludePrincipalsReport = true;
            this.IncludePrincipalDetails = true;
            this.IncludeGroupMembers = true;
            this.IncludeMemberOf = true;
            this.IncludePrincipalStatistics = true;
            this.IncludePermissionsTableGroupMembers = false;

            // Each list starts from its type's defaults, and LoadConfig later only changes
            // IsChecked on these items. A column missing from the defaults therefore cannot be
            // enabled from a settings file, because the lookup by option finds nothing and skips
            // it.
            _folderPermissionsColumns = FolderPermissionsColumn.GetDefaultColumns();
            _filePermissionsColumns = FilePermissionsColumn.GetDefaultColumns();
            _sharePermissionsColumns = ExportSortItem.GetDefaultColumns();
            this.OwnerReportColumns = OwnerReportColumn.GetDefaultColumns();

            // Setting Html runs the format setter, which picks HTMLExportMode.Multiple for HTML
            // and raises all derived notifications. The next line then replaces that with Tree, so
            // a fresh instance starts in HTML tree mode. Swapping these two lines would make the
            // default Multiple.
            this.FileExportFormat = ExportFileFormat.Html;
            this.HTMLExportMode = HTMLExportMode.Tree;
            // AsyncRelayCommand by default does not allow a second execution while its task is
            // still pending, so the export button cannot start overlapping exports through this
            // command.
            this.ExportCommand = new AsyncRelayCommand(ExportAsync);
            // This calls the current exporter's Cancel directly and leaves
            // _exportInProgressCancelFlag untouched. Only CancelExport sets that flag, which
            // changes what RunExportAsync's finally block does.
            this.CancelExportCommand = new RelayCommand(() => _permissionsReportExporter?.Cancel());
            this.HelpCommand = new RelayCommand(OpenHelp);
            // These commands only switch SelectedTabIndex to 1 or 2. Which page those indices show
            // is decided by the bound view.
            this.ChooseFolderColumnsCommand = new RelayCommand(() => this.SelectedTabIndex = 1);
            this.ChooseFileColumnsCommand = new RelayCommand(() => this.SelectedTabIndex = 2);

            // SaveConfigSafely catches its own errors and reports them through the messenger. A
            // null or empty argument makes WriteConfigFile prompt with a save dialog.
            this.SaveExportConfigCommand = new RelayCommand<string>(filespec => SaveConfigSafely(filespec));
            // Load errors are wrapped with a prefix and sent as an Exception message. These
            // include a missing file, malformed XML, enum text that does not parse and non-boolean
            // text. A null or empty argument prompts with an open dialog first.
            this.LoadExportConfigCommand = new RelayCommand<string>(e =>
            {
                try
                {
                    LoadConfig(e);
                }
                catch (Exception ex)
                {
                    WeakReferenceMessenger.Default.Send(new Exception("Loading/saving export config. " + ex.Message, ex));
                }
            });

            // Opens the application's HTML template path through PathHelper so the user can edit
            // the report styling. Any failure is sent to the messenger unchanged.
            this.EditHtmlStyleCommand = new RelayCommand(() => 
            {
                try
                {
                    PathHelper.OpenPath(PathHelper.GetAppTemplatePath());
                }
                catch (Exception ex)
                {
                    WeakReferenceMessenger.Default.Send(ex);
                }
            });

            // Runs after all defaults and after the format is set, so values in the saved default
            // file override them. Errors are handed to LanguageUtils.IgnoreErrors instead of
            // reaching whoever constructs the view model. If the file does not exist, the defaults
            // stand.
            LanguageUtils.IgnoreErrors(() =>
            {
                string configFilespec = GetDefaultConfigFilespec();

                if (PathCommon.GetFileExistsLong(configFilespec))
                {
                    LoadConfig(configFilespec);
                }
            });
            // Assigned last, so a new instance starts on the first tab.
            this.SelectedTabIndex = 0;
        }

        /// <summary>
        /// Gets or sets the index of the selected tab.
        /// </summary>
        public int SelectedTabIndex
        {
            get => this._selectedTabIndex;
            // Unlike most setters in this class, this one raises PropertyChanged even when the
            // value is unchanged.
            set
            {
                this._selectedTabIndex = value;
                this.OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is exporting.
        /// </summary>
        public bool IsExporting
        {
            // RunExportAsync sets this back to false in its finally block, so it returns to false
            // even when the export throws.
            get => _isExporting;
            set
            {
                if (_isExporting != value)
                {
                    _isExporting = value;
                    OnPropertyChanged(nameof(IsExporting));
                }
            }
        }

        /// <summary>
        /// Gets the export progress value.
        /// </summary>
        public int ExportProgressValue
        {
            get => _exportProgressValue;
            set
            {
                if (_exportProgressValue != value)
                {
                    _exportProgressValue = value;
                    OnPropertyChanged(nameof(ExportProgressValue));
                    // ExportProgressDisplayValue reads this value, so its notification is raised
                    // as well.
                    OnPropertyChanged(nameof(ExportProgressDisplayValue));
                }
            }
        }

        /// <summary>
        /// Gets the value used for numeric export progress display.
        /// </summary>
        public int ExportProgressDisplayValue => IsExportProgressIndeterminate ? 50 : ExportProgressValue;

        /// <summary>
        /// Gets the export progress text.
        /// </summary>
        public string ExportProgressText
        {
            get => _exportProgressText;
            set
            {
                if (_exportProgressText != value)
                {
                    _exportProgressText = value;
                    OnPropertyChanged(nameof(ExportProgressText));
                }
            }
        }

        /// <summary>
        /// Gets if export progress is indeterminate
        /// </summary>
        public bool IsExportProgressIndeterminate
        {
            get => _isExportProgressIndeterminate;
            set
            {
                if (_isExportProgressIndeterminate != value)
                {
                    _isExportProgressIndeterminate = value;
                    OnPropertyChanged(nameof(IsExportProgressIndeterminate));
                    // The display value switches between the real percentage and the fixed 50 when
                    // this flag changes, so it is announced here too. For example, with progress
                    // at 30, turning indeterminate on makes the display read 50, and turning it
                    // off makes it read 30 again.
                    OnPropertyChanged(nameof(ExportProgressDisplayValue));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the export is a formatted output (HTML, Excel, PDF, JSON).
        /// </summary>
        public bool IsRichExportFormat
        {
            // JSON counts as rich here, so every option gated on IsRichExportFormat is available
            // for Excel, PDF, HTML and JSON but not for CSV or XML. Any other value falls through
            // to false.
            get
            {
                switch (this.FileExportFormat)
                {
                    case ExportFileFormat.Excel:
                    case ExportFileFormat.Pdf:
                    case ExportFileFormat.Html:
                    case ExportFileFormat.Json:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether output is a CSV.
        /// </summary>
        public bool IsCsvExportFormat => this.FileExportFormat == ExportFileFormat.Csv;

        /// <summary>
        /// Gets a value indicating whether output is an XML.
        /// </summary>
        public bool IsXmlExportFormat => this.FileExportFormat == ExportFileFormat.Xml;

        /// <summary>
        /// Gets a value indicating whether this is an HTML export.
        /// </summary>
        public bool IsHtmlExportFormat => this.FileExportFormat == ExportFileFormat.Html;

        /// <summary>
        /// Gets a value indicating whether this is an Excel export.
        /// </summary>
        public bool IsExcelExportFormat => this.FileExportFormat == ExportFileFormat.Excel;

        /// <summary>
        /// Gets a value indicating whether this is an PDF export.
        /// </summary>
        public bool IsPdfExportFormat => this.FileExportFormat == ExportFileFormat.Pdf;

        /// <summary>
        /// Gets a value indicating whether this is an JSON export.
        /// </summary>
        public bool IsJsonExportFormat => this.FileExportFormat == ExportFileFormat.Json;

        /// <summary>
        /// Text shown for the current format; an unlisted value gives an empty string. It is
        /// computed, so the view learns of changes only through UpdateVisibleControls.
        /// </summary>
        public string FormatDescription
        {
            get
            {
                switch(this.FileExportFormat)
                {
                    case ExportFileFormat.Xml:
                        return ExportStrings.XmlFormatDescription;
                    case ExportFileFormat.Html:
                        return ExportStrings.HtmlFormatDescription;
                    case ExportFileFormat.Excel:
                        return ExportStrings.ExcelFormatDescription;
                    case ExportFileFormat.Pdf:
                        return ExportStrings.PdfFormatDescription;
                    case ExportFileFormat.Csv:
                        return ExportStrings.CsvFormatDescription;
                    case ExportFileFormat.Json:
                        return ExportStrings.JsonFormatDescription;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Same switch as FormatDescription, but returning each format's scalability note from
        /// ExportStrings, with an empty string for an unlisted value.
        /// </summary>
        public string FormatScalabilityNote
        {
            get
            {
                switch (this.FileExportFormat)
                {
                    case ExportFileFormat.Xml:
                        return ExportStrings.XmlScalabilityNote;
                    case ExportFileFormat.Html:
                        return ExportStrings.HtmlScalabilityNote;
                    case ExportFileFormat.Excel:
                        return ExportStrings.ExcelScalabilityNote;
                    case ExportFileFormat.Pdf:
                        return ExportStrings.PdfScalabilityNote;
                    case ExportFileFormat.Csv:
                        return ExportStrings.CsvScalabilityNote;
                    case ExportFileFormat.Json:
                        return ExportStrings.JsonScalabilityNote;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Column choosers are disabled for XML, which the format setter forces to all columns, and
        /// for any section whose effective Include value is false. Each chooser reads the Include
        /// getter, not the stored field.
        /// </summary>
        public bool IsFolderPermissionsColumnChooserEnabled => !this.IsXmlExportFormat && this.IncludeFolderData;

        public bool IsFilePermissionsColumnChooserEnabled => !this.IsXmlExportFormat && this.IncludeFilePermissionsData;

        public bool IsSharePermissionsColumnChooserEnabled => !this.IsXmlExportFormat && this.IncludeSharePermissionsData;

        public bool IsOwnerReportColumnChooserEnabled => !this.IsXmlExportFormat && this.IncludeOwnerData;

        /// <summary>
        /// Gets a item list control of folder permissions columns.
        /// </summary>
        public List<FolderPermissionsColumn> FolderPermissionsColumns => _folderPermissionsColumns;

        /// <summary>
        /// Gets a item list control of file permissions columns.
        /// </summary>
        public List<FilePermissionsColumn> FilePermissionsColumns => _filePermissionsColumns;

        /// <summary>
        /// Gets a item list control of share permissions columns.
        /// </summary>
        public List<ExportSortItem> SharePermissionsColumns => _sharePermissionsColumns;

        /// <summary>
        /// Gets a item list control of owner columns.
        /// </summary>
        public List<OwnerReportColumn> OwnerReportColumns
        {
            // Unlike the other three lists, this one can be replaced from outside, and replacing
            // it raises no change notification.
            get { return this._ownerReportColumns; }
            set { this._ownerReportColumns = value; }
        }
        /// <summary>
        /// Gets a value indicating whether the export option of "Include principals report" option should be enabled.
        /// </summary>
        public bool IncludeReportOptionEnabled => !this.IsCsvExportFormat && !this.IsXmlExportFormat;

        /// <summary>
        /// Gets a value indicating whether the column selection controls should be made visible.
        /// </summary>
        public bool IsColumnSelectionVisible => !this.IsXmlExportFormat;

        /// <summary>
        /// Gets a value indicating whether the export option of "Include group members" option should be enabled.
        /// </summary>
        public bool IncludeGroupMembersOptionEnabled => this.IsRichExportFormat;

        /// <summary>
        /// Gets a value indicating whether the export option of "Include nested group member data" option should be enabled.
        /// </summary>
        public bool IncludeNestedGroupMembersOptionEnabled => this.IncludeGroupMembersOptionEnabled && this.IncludePrincipalsReport;

        /// <summary>
        /// Gets a value indicating whether the export option of Include event log data should be enabled.
        /// </summary>
        public bool IncludeEventLogOptionEnabled => this.IsRichExportFormat;

        /// <summary>
        /// Gets a value indicating whether the export option of "Folder data type" option should be enabled.
        /// </summary>
        public bool FolderDataTypeSelectionEnabled => this.IncludeFolderData && this.FileExportFormat == ExportFileFormat.Html;

        /// <summary>
        /// Both options need a format that is neither CSV nor XML, plus effective file data.
        /// IncludeFilePermissionsData is already false for CSV, so the first test only makes a
        /// difference for XML, where file data can be true.
        /// </summary>
        public bool FilePermissionsDiffDataSelectionEnabled => this.IncludeReportOptionEnabled && this.IncludeFilePermissionsData;

        public bool OverexposedFilePermissionsSelectionEnabled => this.IncludeReportOptionEnabled && this.IncludeFilePermissionsData;

        /// <summary>
        /// Gets a value indicating whether the export option of "Include stats data".
        /// </summary>
        public bool IncludeStatsOptionEnabled => this.IsRichExportFormat;

        /// <summary>
        /// Gets a value indicating whether the export option of "Include individual stats data".
        /// </summary>
        public bool IncludeIndividualStatsOptionEnabled => this.IncludeStatsOptionEnabled && this.IncludeStatsData;

        /// <summary>
        /// Gets a value indicating whether the export option of "Include principals report".
        /// </summary>
        public bool IncludePrincipalsReportOptionEnabled => this.IsRichExportFormat;

        /// <summary>
        /// Gets a value indicating whether the export option of "Include principal report detail data".
        /// </summary>
        public bool IncludePrincipalsReportDetailsEnabled => this.IncludePrincipalsReportOptionEnabled && this.IncludePrincipalsReport;

        /// <summary>
        /// Gets a value indicating whether to show the CSV output field separator export option.
        /// </summary>
        public bool IsCsvSeparatorOptionEnabled => this.IsCsvExportFormat;

        /// <summary>
        /// Gets a value indicating whether the export option of "Folder stats" option should be enabled.
        /// </summary>
        public bool IsFolderStatsEnabled => this.IncludeFolderData && (this.IsRichExportFormat || this.IsXmlExportFormat);

        /// <summary>
        /// Gets a value indicating whether the export option of "File stats" option should be enabled.
        /// </summary>
        public bool IsFileStatsEnabled => this.IncludeFilePermissionsData && (this.IsRichExportFormat || this.IsXmlExportFormat);

        /// <summary>
        /// Gets a value indicating whether the export option of "Share stats" option should be enabled.
        /// </summary>
        public bool IsShareStatsEnabled => this.IncludeSharePermissionsData && (this.IsRichExportFormat || this.IsXmlExportFormat);

        /// <summary>
        /// Gets a value indicating whether the export option of "Include permissions table group members" option should be enabled.
        /// </summary>
        public bool IsPermissionsTableGroupMembersEnabled => this.IncludeFolderData && this.IsRichExportFormat;

        /// <summary>
        /// Offered only for CSV through IsCsvSeparatorOptionEnabled, but stored, saved and passed
        /// to the exporter for every format.
        /// </summary>
        public bool SeparateCsvFieldsSemicolon
        {
            get => this._separateCsvFieldsSemicolon;
            set
            {
                if (this._separateCsvFieldsSemicolon != value)
                {
                    this._separateCsvFieldsSemicolon = value;
                    this.OnPropertyChanged(nameof(SeparateCsvFieldsSemicolon));
                }
            }
        }

        public bool PromptOpenExportFile
        {
            get => this._promptOpenExportFile;
            set
            {
                if (this._promptOpenExportFile != value)
                {
                    this._promptOpenExportFile = value;
                    this.OnPropertyChanged(nameof(PromptOpenExportFile));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include folder data.
        /// </summary>
        public bool IncludeFolderData
        {
            // XML and CSV always include folder data, and the other formats follow the stored
            // choice. In every case at least one folder column must be checked. Example: CSV with
            // the field false and one column checked gives true, while HTML with the field true
            // and no column checked gives false.
            get
            {
                return (this.FileExportFormat == ExportFileFormat.Xml ||
                    this.FileExportFormat == ExportFileFormat.Csv ||
                    this._includeFolderData) &&
                    this.FolderPermissionsColumns.Any(e => e.IsChecked);
            }
            set
            {
                // Assignments are ignored while the format is CSV or XML, where the getter decides
                // on its own, so the stored choice survives switching through those formats. Each
                // dependent computed property is announced because none raises its own event.
                if (this._includeFolderData != value && this.IncludeReportOptionEnabled)
                {
                    this._includeFolderData = value;
                    this.OnPropertyChanged(nameof(IncludeFolderData));
                    this.OnPropertyChanged(nameof(IsFolderPermissionsColumnChooserEnabled));
                    this.OnPropertyChanged(nameof(FolderDataTypeSelectionEnabled));
                    this.OnPropertyChanged(nameof(IsFolderStatsEnabled));
                    this.OnPropertyChanged(nameof(IsPermissionsTableGroupMembersEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include file permissions data.
        /// </summary>
        public bool IncludeFilePermissionsData
        {
            get
            {
                // CSV never includes file data, and XML includes it whenever a file column is
                // checked. The remaining formats follow the stored choice, again only while some
                // file column is checked.
                if (this.FileExportFormat != ExportFileFormat.Csv &&
                    (this.FileExportFormat == ExportFileFormat.Xml ||
                    this._includeFilePermissionsData) &&
                    this.FilePermissionsColumns.Any(e => e.IsChecked))
                {
                    return true;
                }

                return false;
            }
            set
            {
                // Guarded like IncludeFolderData. The diff and overexposed flags are announced
                // alongside the enabling properties and the file stats option, even though their
                // own getters return only their fields.
                if (this._includeFilePermissionsData != value && this.IncludeReportOptionEnabled)
                {
                    this._includeFilePermissionsData = value;
                    this.OnPropertyChanged(nameof(IncludeFilePermissionsData));
                    this.OnPropertyChanged(nameof(FilePermissionsDiffDataSelectionEnabled));
                    this.OnPropertyChanged(nameof(OverexposedFilePermissionsSelectionEnabled));
                    this.OnPropertyChanged(nameof(IsFilePermissionsColumnChooserEnabled));
                    this.OnPropertyChanged(nameof(IncludeFilePermissionsDiffData));
                    this.OnPropertyChanged(nameof(IncludeOverexposedFilePermissions));
                    this.OnPropertyChanged(nameof(IsFileStatsEnabled));
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether to include explicit file and folder changes diffs.
        /// </summary>
        public bool IncludeFilePermissionsDiffData
        {
            get => this._includeFilePermissionsDiffData;
            set
            {
                if (this._includeFilePermissionsDiffData != value)
                {
                    this._includeFilePermissionsDiffData = value;
                    this.OnPropertyChanged(nameof(IncludeFilePermissionsDiffData));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to only include overexposed file and folder permissions.
        /// </summary>
        public bool IncludeOverexposedFilePermissions
        {
            get => this._includeOverexposedFilePermissions;
            set
            {
                if (this._includeOverexposedFilePermissions != value)
                {
                    this._includeOverexposedFilePermissions = value;
                    this.OnPropertyChanged(nameof(IncludeOverexposedFilePermissions));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include empty groups.
        /// </summary>
        public bool IncludeEmptyGroups
        {
            get
            {
                // Requires the principals report. XML forces it on; Excel, HTML, PDF and JSON
                // follow the stored flag; CSV gives false. The setter stores the flag in every
                // format, so a choice made while CSV is selected reappears after switching to a
                // rich format.
                return this.IncludePrincipalsReport && (this.FileExportFormat == ExportFileFormat.Xml ||
                    (this.FileExportFormat == ExportFileFormat.Excel && this._includeEmptyGroups) ||
                    (this.FileExportFormat == ExportFileFormat.Html && this._includeEmptyGroups) ||
                    (this.FileExportFormat == ExportFileFormat.Pdf && this._includeEmptyGroups) ||
                    (this.FileExportFormat == ExportFileFormat.Json && this._includeEmptyGroups));
            }
            set
            {
                if (this._includeEmptyGroups != value)
                {
                    this._includeEmptyGroups = value;
                    this.OnPropertyChanged(nameof(IncludeEmptyGroups));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include expanded nested member data.
        /// </summary>
        public bool IncludeNestedMemberData
        {
            get
            {
                // Same rule as IncludeEmptyGroups, with its own flag: it needs the principals
                // report, is forced on for XML and takes the stored choice for the four rich
                // formats.
                return IncludePrincipalsReport && (this.FileExportFormat == ExportFileFormat.Xml ||
                    (this.FileExportFormat == ExportFileFormat.Excel && this._includeNestedMemberData) ||
                    (this.FileExportFormat == ExportFileFormat.Html && this._includeNestedMemberData) ||
                    (this.FileExportFormat == ExportFileFormat.Pdf && this._includeNestedMemberData) ||
                    (this.FileExportFormat == ExportFileFormat.Json && this._includeNestedMemberData));
            }
            set
            {
                if (this._includeNestedMemberData != value)
                {
                    this._includeNestedMemberData = value;
                    this.OnPropertyChanged(nameof(IncludeNestedMemberData));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include event log data.
        /// </summary>
        public bool IncludeEventLogData
        {
            get
            {
                // Forced on for XML and the stored choice for the four rich formats; CSV gives
                // false. Unlike the two properties above, it does not depend on the principals
                // report.
                return this.FileExportFormat == ExportFileFormat.Xml ||
                    (this.FileExportFormat == ExportFileFormat.Excel && this._includeEventLogData) ||
                    (this.FileExportFormat == ExportFileFormat.Html && this._includeEventLogData) ||
                    (this.FileExportFormat == ExportFileFormat.Pdf && this._includeEventLogData) ||
                    (this.FileExportFormat == ExportFileFormat.Json && this._includeEventLogData);
            }
            set
            {
                if (this._includeEventLogData != value)
                {
                    this._includeEventLogData = value;
                    this.OnPropertyChanged(nameof(IncludeEventLogData));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include owner data.
        /// </summary>
        public bool IncludeOwnerData
        {
            get
            {
                // Same pattern as file data: never for CSV, forced for XML and otherwise the
                // stored choice, but only while some owner column is checked.
                return this.FileExportFormat != ExportFileFormat.Csv &&
                    (this.FileExportFormat == ExportFileFormat.Xml ||
                    this._includeOwnerData) &&
                    this.OwnerReportColumns.Any(e => e.IsChecked);
            }
            set
            {
                // Only this property is announced here. The owner column chooser's enabled state
                // is refreshed through UpdateVisibleControls when the format changes.
                if (this._includeOwnerData != value && this.IncludeReportOptionEnabled)
                {
                    this._includeOwnerData = value;
                    this.OnPropertyChanged(nameof(IncludeOwnerData));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include share permissions data.
        /// </summary>
        public bool IncludeSharePermissionsData
        {
            get
            {
                // Same rule as owner data, applied to the share column list.
                return this.FileExportFormat != ExportFileFormat.Csv &&
                    (this.FileExportFormat == ExportFileFormat.Xml ||
                    this._includeSharePermissionsData) &&
                    this.SharePermissionsColumns.Any(e => e.IsChecked);
            }
            set
            {
                if (this._includeSharePermissionsData != value && this.IncludeReportOptionEnabled)
                {
                    this._includeSharePermissionsData = value;
                    this.OnPropertyChanged(nameof(IncludeSharePermissionsData));
                    this.OnPropertyChanged(nameof(IsSharePermissionsColumnChooserEnabled));
                    this.OnPropertyChanged(nameof(IsShareStatsEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include stats data.
        /// </summary>
        public bool IncludeStatsData 
        {
            // Derived from the format alone: true for the four rich formats and XML, false for
            // CSV. The setter keeps nothing, so assigning any value, as the constructor and
            // LoadConfig do, only re-raises this property and IncludeIndividualStatsOptionEnabled.
            get { return this.IsRichExportFormat || this.IsXmlExportFormat; }
            set 
            {
                this.OnPropertyChanged(nameof(IncludeStatsData));
                this.OnPropertyChanged(nameof(IncludeIndividualStatsOptionEnabled));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include folder stats data.
        /// </summary>
        public bool IncludeFolderStatsData
        {
            get => this._includeFolderStatsData;
            set
            {
                if (this._includeFolderStatsData != value)
                {
                    this._includeFolderStatsData = value;
                    this.OnPropertyChanged(nameof(IncludeFolderStatsData));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include file stats data.
        /// </summary>
        public bool IncludeFileStatsData
        {
            get => this._includeFileStatsData;
            set
            {
                if (this._includeFileStatsData != value)
                {
                    this._includeFileStatsData = value;
                    this.OnPropertyChanged(nameof(IncludeFileStatsData));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include share stats data.
        /// </summary>
        public bool IncludeShareStatsData
        {
            get => this._includeShareStatsData;
            set
            {
                if (this._includeShareStatsData != value)
                {
                    this._includeShareStatsData = value;
                    this.OnPropertyChanged(nameof(IncludeShareStatsData));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include the principals report.
        /// </summary>
        public bool IncludePrincipalsReport
        {
            get
            {
                // XML always includes the report and the four rich formats follow the stored flag,
                // which leaves CSV at false. IncludeEmptyGroups, IncludeNestedMemberData and the
                // nested-members option all build on this result.
                return this.FileExportFormat == ExportFileFormat.Xml ||
                    (this.FileExportFormat == ExportFileFormat.Excel && this._includePrincipalsReport) ||
                    (this.FileExportFormat == ExportFileFormat.Html && this._includePrincipalsReport) ||
                    (this.FileExportFormat == ExportFileFormat.Pdf && this._includePrincipalsReport) ||
                    (this.FileExportFormat == ExportFileFormat.Json && this._includePrincipalsReport);
            }
            set
            {
                if (this._includePrincipalsReport != value)
                {
                    // The stored flag is kept in every format, and every property that depends on
                    // it is re-announced. The detail, member, member-of and statistics flags are
                    // announced as well, though their getters return only their own fields.
                    this._includePrincipalsReport = value;
                    this.OnPropertyChanged(nameof(IncludePrincipalsReport));
                    this.OnPropertyChanged(nameof(IncludePrincipalsReportDetailsEnabled));
                    this.OnPropertyChanged(nameof(IncludePrincipalDetails));
                    this.OnPropertyChanged(nameof(IncludeGroupMembers));
                    this.OnPropertyChanged(nameof(IncludeMemberOf));
                    this.OnPropertyChanged(nameof(IncludePrincipalStatistics));
                    this.OnPropertyChanged(nameof(IncludeNestedMemberData));
                    this.OnPropertyChanged(nameof(IncludeEmptyGroups));
                    this.OnPropertyChanged(nameof(IncludeNestedGroupMembersOptionEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include principal details.
        /// </summary>
        public bool IncludePrincipalDetails
        {
            get => this._includePrincipalDetails;
            set
            {
                if (this._includePrincipalDetails != value)
                {
                    this._includePrincipalDetails = value;
                    this.OnPropertyChanged(nameof(IncludePrincipalDetails));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include group members.
        /// </summary>
        public bool IncludeGroupMembers
        {
            get => this._includeGroupMembers;
            set
            {
                if (this._includeGroupMembers != value)
                {
                    this._includeGroupMembers = value;
                    this.OnPropertyChanged(nameof(IncludeGroupMembers));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include member of.
        /// </summary>
        public bool IncludeMemberOf
        {
            get => this._includeMemberOf;
            set
            {
                if (this._includeMemberOf != value)
                {
                    this._includeMemberOf = value;
                    this.OnPropertyChanged(nameof(IncludeMemberOf));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include principal statistics.
        /// </summary>
        public bool IncludePrincipalStatistics
        {
            get => this._includePrincipalStatistics;
            set
            {
                if (this._includePrincipalStatistics != value)
                {
                    this._includePrincipalStatistics = value;
                    this.OnPropertyChanged(nameof(IncludePrincipalStatistics));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include group members in permissions table.
        /// </summary>
        public bool IncludePermissionsTableGroupMembers
        {
            get => this._includePermissionsTableGroupMembers;
            set
            {
                if (this._includePermissionsTableGroupMembers != value)
                {
                    this._includePermissionsTableGroupMembers = value;
                    this.OnPropertyChanged(nameof(IncludePermissionsTableGroupMembers));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include a summary sheet as the starting worksheet in Excel.
        /// </summary>
        public bool IncludeSummarySheet
        {
            get => this._includeSummarySheet;
            set
            {
                if (this._includeSummarySheet != value)
                {
                    this._includeSummarySheet = value;
                    this.OnPropertyChanged(nameof(IncludeSummarySheet));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to export to single or multiple HTML files.
        /// </summary>
        public HTMLExportMode HTMLExportMode 
        { 
            // The format setter writes this on every format change, so a mode the user picks lasts
            // only until the format changes again. LoadConfig applies the saved mode after the
            // format, so the saved mode is the one that remains.
            get => this.hTMLExportMode;
            set
            {
                if (this.hTMLExportMode != value)
                {
                    this.hTMLExportMode = value;
                    this.OnPropertyChanged(nameof(HTMLExportMode));
                }
            }
        }

        /// <summary>
        /// Gets or sets the PDF page size to use when exporting to PDF.
        /// </summary>
        public PdfPageSize PdfPageSize
        {
            get => this._pdfPageSize;
            set
            {
                if (this._pdfPageSize != value)
                {
                    this._pdfPageSize = value;
                    this.OnPropertyChanged(nameof(PdfPageSize));
                }
            }
        }

        /// <summary>
        /// Gets or sets the PDF page orientation to use when exporting to PDF.
        /// </summary>
        public PdfPageOrientation PdfPageOrientation
        {
            get => this._pdfPageOrientation;
            set
            {
                if (this._pdfPageOrientation != value)
                {
                    this._pdfPageOrientation = value;
                    this.OnPropertyChanged(nameof(PdfPageOrientation));
                }
            }
        }

        /// <summary>
        /// Gets an array of PDF page sizes for the File format selection list items source.
        /// </summary>
        public PdfPageSize[] PdfPageSizeValues => this._pdfPageSizeValues;

        /// <summary>
        /// Gets or sets the export file format.
        /// </summary>
        public ExportFileFormat FileExportFormat
        {
            get => this._fileExportFormat;
            set
            {
                if (this._fileExportFormat != value)
                {
                    // The field is updated before the HTML mode is chosen and before any
                    // notification. Handlers reacting to the HTMLExportMode change therefore
                    // already see the new format.
                    this._fileExportFormat = value;

                    // HTML defaults to Multiple and every other format to Tree. Example: switching
                    // from CSV to HTML gives Multiple, and switching from HTML to PDF gives Tree.
                    this.HTMLExportMode = this._fileExportFormat == ExportFileFormat.Html ? HTMLExportMode.Multiple : HTMLExportMode.Tree;

                    // For XML the mode is set to Tree again, which does nothing after the line
                    // above, and every item in all four column lists is checked. The choosers are
                    // then both hidden and disabled. Switching away from XML does not restore the
                    // previous checks.
                    if (this._fileExportFormat == ExportFileFormat.Xml)
                    {
                        this.HTMLExportMode = HTMLExportMode.Tree;

                        // Force XML format to include all columns
                        foreach (FolderPermissionsColumn c in this.FolderPermissionsColumns)
                        {
                            c.IsChecked = true;
                        }

                        foreach (FilePermissionsColumn c in this.FilePermissionsColumns)
                        {
                            c.IsChecked = true;
                        }

                        foreach (ExportSortItem c in this.SharePermissionsColumns)
                        {
                            c.IsChecked = true;
                        }

                        foreach (OwnerReportColumn c in this.OwnerReportColumns)
                        {
                            c.IsChecked = true;
                        }
                    }

                    this.OnPropertyChanged(nameof(FileExportFormat));
                    // The format feeds almost every computed property, and none of them raises its
                    // own change event, so they are all re-announced after the format
                    // notification.
                    UpdateVisibleControls();
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged for every property that depends on the format, either directly or
        /// through an Include getter. Any new computed property that reads FileExportFormat or an
        /// Include value must be added here, or its binding will show a stale value after a format
        /// change.
        /// </summary>
        private void UpdateVisibleControls()
        {
            this.OnPropertyChanged(nameof(IsCsvExportFormat));
            this.OnPropertyChanged(nameof(IsXmlExportFormat));
            this.OnPropertyChanged(nameof(IsHtmlExportFormat));
            this.OnPropertyChanged(nameof(IsExcelExportFormat));
            this.OnPropertyChanged(nameof(IsPdfExportFormat));
            this.OnPropertyChanged(nameof(IsJsonExportFormat));
            this.OnPropertyChanged(nameof(IsRichExportFormat));
            this.OnPropertyChanged(nameof(FormatDescription));
            this.OnPropertyChanged(nameof(FormatScalabilityNote));
            this.OnPropertyChanged(nameof(IsColumnSelectionVisible));
            this.OnPropertyChanged(nameof(IncludeReportOptionEnabled));
            this.OnPropertyChanged(nameof(IncludeGroupMembersOptionEnabled));
            this.OnPropertyChanged(nameof(IncludeNestedGroupMembersOptionEnabled));
            this.OnPropertyChanged(nameof(IncludeEventLogOptionEnabled));
            this.OnPropertyChanged(nameof(FolderDataTypeSelectionEnabled));
            this.OnPropertyChanged(nameof(FilePermissionsDiffDataSelectionEnabled));
            this.OnPropertyChanged(nameof(OverexposedFilePermissionsSelectionEnabled));
            this.OnPropertyChanged(nameof(IncludeStatsOptionEnabled));
            this.OnPropertyChanged(nameof(IncludeIndividualStatsOptionEnabled));
            this.OnPropertyChanged(nameof(IncludePrincipalsReportOptionEnabled));
            this.OnPropertyChanged(nameof(IncludePrincipalsReportDetailsEnabled));
            this.OnPropertyChanged(nameof(IsCsvSeparatorOptionEnabled));
            this.OnPropertyChanged(nameof(IsFolderStatsEnabled));
            this.OnPropertyChanged(nameof(IsFileStatsEnabled));
            this.OnPropertyChanged(nameof(IsShareStatsEnabled));
            this.OnPropertyChanged(nameof(IsPermissionsTableGroupMembersEnabled));
            this.OnPropertyChanged(nameof(IsFolderPermissionsColumnChooserEnabled));
            this.OnPropertyChanged(nameof(IsFilePermissionsColumnChooserEnabled));
            this.OnPropertyChanged(nameof(IsSharePermissionsColumnChooserEnabled));
            this.OnPropertyChanged(nameof(IsOwnerReportColumnChooserEnabled));
            this.OnPropertyChanged(nameof(IncludeFolderData));
            this.OnPropertyChanged(nameof(IncludeFilePermissionsData));
            this.OnPropertyChanged(nameof(IncludeFilePermissionsDiffData));
            this.OnPropertyChanged(nameof(IncludeOverexposedFilePermissions));
            this.OnPropertyChanged(nameof(IncludeOwnerData));
            this.OnPropertyChanged(nameof(IncludeSharePermissionsData));
            this.OnPropertyChanged(nameof(IncludeNestedMemberData));
            this.OnPropertyChanged(nameof(IncludeEmptyGroups));
            this.OnPropertyChanged(nameof(IncludeEventLogData));
            this.OnPropertyChanged(nameof(IncludeStatsData));
            this.OnPropertyChanged(nameof(IncludeFolderStatsData));
            this.OnPropertyChanged(nameof(IncludeFileStatsData));
            this.OnPropertyChanged(nameof(IncludeShareStatsData));
            this.OnPropertyChanged(nameof(IncludePrincipalsReport));
            this.OnPropertyChanged(nameof(IncludePrincipalDetails));
            this.OnPropertyChanged(nameof(IncludeGroupMembers));
            this.OnPropertyChanged(nameof(IncludeMemberOf));
            this.OnPropertyChanged(nameof(IncludePrincipalStatistics));
        }

        /// <summary>
        /// Gets or sets the command that processes an export request.
        /// </summary>
        public AsyncRelayCommand ExportCommand
        {
            get { return this._exportCommand; }
            set { this._exportCommand = value; }
        }

        /// <summary>
        /// Gets or sets the command that processes an cancel export request.
        /// </summary>
        public RelayCommand CancelExportCommand
        {
            get { return this._cancelExportCommand; }
            set { this._cancelExportCommand = value; }
        }

        /// <summary>
        /// Gets or sets the command that processes help requests.
        /// </summary>
        public RelayCommand HelpCommand
        {
            get { return this._helpCommand; }
            set { this._helpCommand = value; }
        }

        /// <summary>
        /// Gets or sets the command that processes folder columns chooser requests.
        /// </summary>
        public RelayCommand ChooseFolderColumnsCommand
        {
            get { return this._chooseFolderColumnsCommand; }
            set { this._chooseFolderColumnsCommand = value; }
        }

        /// <summary>
        /// Gets or sets the command that processes file columns chooser requests.
        /// </summary>
        public RelayCommand ChooseFileColumnsCommand
        {
            get { return this._chooseFileColumnsCommand; }
            set { this._chooseFileColumnsCommand = value; }
        }

        /// <summary>
        /// Gets or sets the command that processes edit HTML style export requests.
        /// </summary>
        public RelayCommand EditHtmlStyleCommand
        {
            get { return this._editHtmlStyleCommand; }
            set { this._editHtmlStyleCommand = value; }
        }

        /// <summary>
        /// Gets or sets the command that processes export settings save requests.
        /// </summary>
        public RelayCommand<string> SaveExportConfigCommand
        {
            get { return this._saveExportConfigCommand; }
            set { this._saveExportConfigCommand = value; }
        }

        /// <summary>
        /// Gets or sets the command that processes export settings load requests.
        /// </summary>
        public RelayCommand<string> LoadExportConfigCommand
        {
            get { return this._loadExportConfigCommand; }
            set { this._loadExportConfigCommand = value; }
        }

        /// <summary>
        /// Saves the export settings to the default configuration file, ignoring errors.
        /// </summary>
        public void SaveDefaultConfigSafely()
        {
            // Writes to the same per-user path the constructor loads from, so settings saved here
            // become the next instance's starting values. Because the path is never empty, no
            // dialog is shown.
            LanguageUtils.IgnoreErrors(() => WriteConfigFile(GetDefaultConfigFilespec()));
        }

        /// <summary>
        /// Opens the help page for the export options.
        /// </summary>
        public static void OpenHelp()
        {
            HelpLauncher.ShowHelp(HelpFilePage.ExportOptions);
        }

        /// <summary>
        /// Executes the export operation.
        /// </summary>
        public async Task ExportAsync()
        {
            try
            {
                // A LicenseException from the feature check stops the export before any dialog
                // opens. The free-edition message is shown only when the application has a main
                // window to own it, and the method then returns.
                LicenseHelper.CheckFeatureLicense("Export", GlobalSettings.Instance.License);
            }
            catch (LicenseException)
            {
                if (Application.Current.MainWindow != null)
                {
                    LicenseHelper.ShowMessage(Application.Current.MainWindow, string.Format(System.Globalization.CultureInfo.CurrentCulture, LicenseStrings.FreeEditionExportLimitFormat, GlobalStrings.ApplicationName));
                }

                return;
            }

            try
            {
                // ShowSaveDialog receives the current format. A null or empty result ends the
                // method without exporting or reporting anything.
                string saveSpec = ReportExporter.ShowSaveDialog(this.FileExportFormat);

                if (string.IsNullOrEmpty(saveSpec))
                {
                    return;
                }

                // RunExportAsync builds the exporter before entering its own try block. A failure
                // there, like a failure of the save dialog, is caught here and sent to the
                // messenger.
                await RunExportAsync(saveSpec);
            }
            catch (Exception ex)
            {
                WeakReferenceMessenger.Default.Send(ex);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the export task was canceled by the user.
        /// </summary>
        public bool IsCancelled => this._permissionsReportExporter is not null && this._permissionsReportExporter.IsRunning();

        /// <summary>
        /// Cancels the running export.
        /// </summary>
        public void CancelExport()
        {
            // The flag is set before Cancel is called, so the finally block of a running export
            // can see it. Before any export has started, the second call does nothing.
            this._exportInProgressCancelFlag = true;
            this._permissionsReportExporter?.Cancel();
        }

        private static string GetDefaultConfigFilespec()
        {
            // Joins the per-user application data folder with the application name and an .Xml
            // extension. Both the constructor's load and SaveDefaultConfigSafely use this path.
            return Path.Combine(PathCommon.GetAppDataFolderPath(true, null), GlobalStrings.ApplicationName + ".Xml");
        }

        private static PdfPageSize GetDefaultPdfPageSize()
        {
            try
            {
                // Regions in the list get Letter, and every other region gets A4. If reading the
                // current region throws, the catch also returns Letter. Example: a system whose
                // region is CA gets Letter, while one set to DE gets A4.
                return System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName switch
                {
                    "AU" or "BZ" or "CA" or "CL" or "CO" or "CR" or "MX" or "NI" or "PA" or "PH" or "US" => PdfPageSize.Letter,
                    _ => PdfPageSize.A4
                };
            }
            catch
            {
                return PdfPageSize.Letter;
            }
        }

        /// <summary>
        /// Loads export configuration from the XML file.
        /// </summary>
        /// <param name="filespec">Optional export configuration file specification.</param>
        /// <exception cref="System.Exception">Any exception thrown during load.</exception>
        public void LoadConfig(string filespec)
        {
            // A null or empty path shows an open dialog. If the user dismisses it or no name comes
            // back, the check below returns without changing anything.
            if (string.IsNullOrEmpty(filespec))
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.DefaultExt = ".xml";
                fileDialog.Filter = GlobalStrings.XmlFileFilter;

                // ShowDialog returns a nullable bool, so comparing with true treats both false and
                // null as no selection.
                if ((fileDialog.ShowDialog() == true) && !string.IsNullOrEmpty(fileDialog.FileName))
                {
                    filespec = fileDialog.FileName;
                }
            }

            if (string.IsNullOrEmpty(filespec))
            {
                return;
            }

            // XmlDocument.Load throws on a missing file or malformed XML, and the exception
            // reaches the caller with nothing applied yet.
            XmlDocument doc = new XmlDocument();
            doc.Load(filespec);
            // Mirrors the names WriteConfigFile writes: a root made of LanguageUtils.Prefix plus
            // the application name with spaces turned into underscores, and under it the class
            // name with LanguageUtils.Suffix replaced by Settings. A file without that path loads
            // nothing and returns quietly.
            XmlNode? exporterXmlNode = doc.SelectSingleNode(LanguageUtils.Prefix + GlobalStrings.ApplicationName.Replace(" ", "_"))?.SelectSingleNode(LanguageUtils.Prefix + nameof(ExportOptionsViewModel).Replace(LanguageUtils.Suffix, "Settings"));

            if (exporterXmlNode == null)
            {
                return;
            }

            // The saved format is applied before the include flags, so the guarded setters accept
            // the values the file holds.
            XmlNode? savedFormatNode = exporterXmlNode.SelectSingleNode(nameof(this.FileExportFormat));
            if (savedFormatNode != null)
            {
                // The format is written as an integer. Enum.Parse accepts that numeric text as
                // well as member names, accepts a number outside the defined members as-is, and
                // throws on empty or unrecognised non-numeric text.
                this.FileExportFormat = Enum.Parse<ExportFileFormat>(savedFormatNode.InnerText);
            }

            XmlNode? includeReportOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludePrincipalsReport));

            if (includeReportOptionNode != null)
            {
                // Convert.ToBoolean on a string accepts only true or false, ignoring case, and
                // throws on anything else. A throw stops the rest of the load but keeps every
                // value already applied, since nothing is rolled back.
                this.IncludePrincipalsReport = Convert.ToBoolean(includeReportOptionNode.InnerText);
            }

            XmlNode? includeNestedMemberDataNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeNestedMemberData));

            if (includeNestedMemberDataNode != null)
            {
                this.IncludeNestedMemberData = Convert.ToBoolean(includeNestedMemberDataNode.InnerText);
            }

            XmlNode? includeEmptyGroupsNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeEmptyGroups));

            if (includeEmptyGroupsNode != null)
            {
                this.IncludeEmptyGroups = Convert.ToBoolean(includeEmptyGroupsNode.InnerText);
            }

            XmlNode? includeStationAccountsOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeEventLogData));

            if (includeStationAccountsOptionNode != null)
            {
                this.IncludeEventLogData = Convert.ToBoolean(includeStationAccountsOptionNode.InnerText);
            }

            XmlNode? includeJoinNameOwnerDataNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeOwnerData));

            if (includeJoinNameOwnerDataNode != null)
            {
                // The owner, file, folder and share setters store a value only when the loaded
                // format is neither CSV nor XML, so files saved in those formats leave the
                // in-memory choices for these four unchanged. The file holds effective getter
                // results, not raw fields; a file saved under XML holds true for folder data
                // whenever any folder column was checked.
                this.IncludeOwnerData = Convert.ToBoolean(includeJoinNameOwnerDataNode.InnerText);
            }

            XmlNode? includeFilePermissionsDataNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeFilePermissionsData));

            if (includeFilePermissionsDataNode != null)
            {
                this.IncludeFilePermissionsData = Convert.ToBoolean(includeFilePermissionsDataNode.InnerText);
            }

            XmlNode? includeFileAndFolderDiffsDataNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeFilePermissionsDiffData));

            if (includeFileAndFolderDiffsDataNode != null)
            {
                this.IncludeFilePermissionsDiffData = Convert.ToBoolean(includeFileAndFolderDiffsDataNode.InnerText);
            }

            XmlNode? includeOverexposedAndFolderDiffsDataNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeOverexposedFilePermissions));

            if (includeOverexposedAndFolderDiffsDataNode != null)
            {
                this.IncludeOverexposedFilePermissions = Convert.ToBoolean(includeOverexposedAndFolderDiffsDataNode.InnerText);
            }

            XmlNode? includeFolderDataNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeFolderData));

            if (includeFolderDataNode != null)
            {
                this.IncludeFolderData = Convert.ToBoolean(includeFolderDataNode.InnerText);
            }

            XmlNode? includeShareAccountsOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeSharePermissionsData));

            if (includeShareAccountsOptionNode != null)
            {
                this.IncludeSharePermissionsData = Convert.ToBoolean(includeShareAccountsOptionNode.InnerText);
            }

            XmlNode? includeStatsOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeStatsData));

            if (includeStatsOptionNode != null)
            {
                // IncludeStatsData keeps no value, so this assignment only refreshes bindings.
                this.IncludeStatsData = Convert.ToBoolean(includeStatsOptionNode.InnerText);
            }

            XmlNode? includeFolderStatsOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeFolderStatsData));

            if (includeFolderStatsOptionNode != null)
            {
                this.IncludeFolderStatsData = Convert.ToBoolean(includeFolderStatsOptionNode.InnerText);
            }

            XmlNode? includeFileStatsOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeFileStatsData));

            if (includeFileStatsOptionNode != null)
            {
                this.IncludeFileStatsData = Convert.ToBoolean(includeFileStatsOptionNode.InnerText);
            }

            XmlNode? includeShareStatsOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeShareStatsData));

            if (includeShareStatsOptionNode != null)
            {
                this.IncludeShareStatsData = Convert.ToBoolean(includeShareStatsOptionNode.InnerText);
            }

            XmlNode? includeSummariesAndFlatListsOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludePrincipalsReport));

            if (includeSummariesAndFlatListsOptionNode != null)
            {
                this.IncludePrincipalsReport = Convert.ToBoolean(includeSummariesAndFlatListsOptionNode.InnerText);
            }

            XmlNode? includePrincipalDetailsOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludePrincipalDetails));

            if (includePrincipalDetailsOptionNode != null)
            {
                this.IncludePrincipalDetails = Convert.ToBoolean(includePrincipalDetailsOptionNode.InnerText);
            }

            XmlNode? includeGroupMembersOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeGroupMembers));

            if (includeGroupMembersOptionNode != null)
            {
                this.IncludeGroupMembers = Convert.ToBoolean(includeGroupMembersOptionNode.InnerText);
            }

            XmlNode? includeMemberOfOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeMemberOf));

            if (includeMemberOfOptionNode != null)
            {
                this.IncludeMemberOf = Convert.ToBoolean(includeMemberOfOptionNode.InnerText);
            }

            XmlNode? includePrincipalStatsOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludePrincipalStatistics));

            if (includePrincipalStatsOptionNode != null)
            {
                this.IncludePrincipalStatistics = Convert.ToBoolean(includePrincipalStatsOptionNode.InnerText);
            }

            XmlNode? includePermissionsTableGroupMembersOptionNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludePermissionsTableGroupMembers));

            if (includePermissionsTableGroupMembersOptionNode != null)
            {
                this.IncludePermissionsTableGroupMembers = Convert.ToBoolean(includePermissionsTableGroupMembersOptionNode.InnerText);
            }

            XmlNode? includeSummarySheetNode = exporterXmlNode.SelectSingleNode(nameof(this.IncludeSummarySheet));

            if (includeSummarySheetNode != null)
            {
                this.IncludeSummarySheet = Convert.ToBoolean(includeSummarySheetNode.InnerText);
            }

            XmlNode? pdfPageSizeNode = exporterXmlNode.SelectSingleNode(nameof(this.PdfPageSize));

            if (pdfPageSizeNode != null)
            {
                // Page size and orientation are stored as integers and parsed the same way as the
                // format.
                this.PdfPageSize = Enum.Parse<PdfPageSize>(pdfPageSizeNode.InnerText);
            }

            XmlNode? pdfPageOrientationNode = exporterXmlNode.SelectSingleNode(nameof(this.PdfPageOrientation));

            if (pdfPageOrientationNode != null)
            {
                this.PdfPageOrientation = Enum.Parse<PdfPageOrientation>(pdfPageOrientationNode.InnerText);
            }

            XmlNode? exportFileFormatNode = exporterXmlNode.SelectSingleNode(nameof(this.FileExportFormat));

            if (exportFileFormatNode != null)
            {
                // This reads the same node as the format applied at the top of the method, so the
                // setter's equality check makes the assignment do nothing.
                this.FileExportFormat = Enum.Parse<ExportFileFormat>(exportFileFormatNode.InnerText);
            }

            XmlNode? hTMLExportModeNode = exporterXmlNode.SelectSingleNode(nameof(this.HTMLExportMode));

            if (hTMLExportModeNode != null)
            {
                // Applied after the format, because the format setter overwrites HTMLExportMode;
                // in this order the saved mode is the one that remains.
                this.HTMLExportMode = Enum.Parse<HTMLExportMode>(hTMLExportModeNode.InnerText);
            }

            XmlNode? promptOpenExportFileNode = exporterXmlNode.SelectSingleNode(nameof(this.PromptOpenExportFile));

            if (promptOpenExportFileNode != null)
            {
                this.PromptOpenExportFile = Convert.ToBoolean(promptOpenExportFileNode.InnerText);
            }

            XmlNode? separateCsvFieldsSemicolonNode = exporterXmlNode.SelectSingleNode(nameof(this.SeparateCsvFieldsSemicolon));

            if (separateCsvFieldsSemicolonNode != null)
            {
                this.SeparateCsvFieldsSemicolon = Convert.ToBoolean(separateCsvFieldsSemicolonNode.InnerText);
            }

            // Column lists are read after the format, so when the file holds XML, the saved checks
            // replace the all-checked state the format setter produced. Each Option needs both an
            // IsChecked and a FileColumnsNodeOption child; the latter holds the integer written
            // from ColumnOptionAsInt. All four lists use that element name, and OptionDescription
            // is never read back.
            XmlNode? folderColumnsNode = exporterXmlNode.SelectSingleNode(nameof(this.FolderPermissionsColumns));

            if (folderColumnsNode != null)
            {
                XmlNodeList? optionNodes = folderColumnsNode.SelectNodes("Option");

                if (optionNodes != null)
                {
                    foreach (XmlNode? optionNode in optionNodes)
                    {
                        XmlNode? isCheckedNode = optionNode?.SelectSingleNode("IsChecked");

                        if (isCheckedNode != null)
                        {
                            XmlNode? folderColumnsNodeNode = optionNode?.SelectSingleNode("FileColumnsNodeOption");

                            if (folderColumnsNodeNode != null)
                            {
                                // Non-generic Enum.Parse with a cast; it behaves like the generic
                                // form used for the other lists.
                                FolderPermissionsColumnEnum columnOption = (FolderPermissionsColumnEnum)Enum.Parse(typeof(FolderPermissionsColumnEnum), folderColumnsNodeNode.InnerText);

                                // List.Find returns the first matching item or null. A value that
                                // matches no column is skipped, and if the file repeats an Option
                                // for the same column, the last value read wins.
                                FolderPermissionsColumn? existing = this.FolderPermissionsColumns.Find(e => e.FolderPermissionsColumnOption == columnOption);

                                if (existing != null)
                                {
                                    existing.IsChecked = Convert.ToBoolean(isCheckedNode.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            // Same parsing as the folder columns, applied to the file column list and its
            // FilePermissionsColumnOption.
            XmlNode? fileColumnsNode = exporterXmlNode.SelectSingleNode(nameof(this.FilePermissionsColumns));

            if (fileColumnsNode != null)
            {
                XmlNodeList? optionNodes = fileColumnsNode.SelectNodes("Option");

                if (optionNodes != null)
                {
                    foreach (XmlNode? optionNode in optionNodes)
                    {
                        XmlNode? isCheckedNode = optionNode?.SelectSingleNode("IsChecked");

                        if (isCheckedNode != null)
                        {
                            XmlNode? fileColumnsNodeNode = optionNode?.SelectSingleNode("FileColumnsNodeOption");

                            if (fileColumnsNodeNode != null)
                            {
                                FilePermissionsColumnEnum columnOption = Enum.Parse<FilePermissionsColumnEnum>(fileColumnsNodeNode.InnerText);

                                FilePermissionsColumn? existing = this.FilePermissionsColumns.Find(e => e.FilePermissionsColumnOption == columnOption);

                                if (existing != null)
                                {
                                    existing.IsChecked = Convert.ToBoolean(isCheckedNode.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            // Share columns are ExportSortItem objects, matched on SharePermissionsColumnOption,
            // otherwise parsed like the folder columns.
            XmlNode? shareColumnsNode = exporterXmlNode.SelectSingleNode(nameof(this.SharePermissionsColumns));

            if (shareColumnsNode != null)
            {
                XmlNodeList? optionNodes = shareColumnsNode.SelectNodes("Option");

                if (optionNodes != null)
                {
                    foreach (XmlNode? optionNode in optionNodes)
                    {
                        XmlNode? isCheckedNode = optionNode?.SelectSingleNode("IsChecked");

                        if (isCheckedNode != null)
                        {
                            XmlNode? shareColumnsNodeNode = optionNode?.SelectSingleNode("FileColumnsNodeOption");

                            if (shareColumnsNodeNode != null)
                            {
                                SharePermissionsColumnEnum columnOption = Enum.Parse<SharePermissionsColumnEnum>(shareColumnsNodeNode.InnerText);

                                ExportSortItem? existing = this.SharePermissionsColumns.Find(e => e.SharePermissionsColumnOption == columnOption);

                                if (existing != null)
                                {
                                    existing.IsChecked = Convert.ToBoolean(isCheckedNode.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            // Owner columns are matched on OwnerReportColumnEnumOption, otherwise parsed like the
            // folder columns.
            XmlNode? columnsNode = exporterXmlNode.SelectSingleNode(nameof(this.OwnerReportColumns));

            if (columnsNode != null)
            {
                XmlNodeList? optionNodes = columnsNode.SelectNodes("Option");

                if (optionNodes != null)
                {
                    foreach (XmlNode? optionNode in optionNodes)
                    {
                        XmlNode? isCheckedNode = optionNode?.SelectSingleNode("IsChecked");

                        if (isCheckedNode != null)
                        {
                            XmlNode? columnsOptionNode = optionNode?.SelectSingleNode("FileColumnsNodeOption");

                            if (columnsOptionNode != null)
                            {
                                OwnerReportColumnEnum columnOption = (OwnerReportColumnEnum)Enum.Parse(typeof(OwnerReportColumnEnum), columnsOptionNode.InnerText);

                                OwnerReportColumn? existing = this.OwnerReportColumns.Find(e => e.OwnerReportColumnEnumOption == columnOption);

                                if (existing != null)
                                {
                                    existing.IsChecked = Convert.ToBoolean(isCheckedNode.InnerText);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves export settings to the XML file. Prompts with file save dialog if not specified.
        /// </summary>
        /// <param name="filespec">File specification for the save file, or an empty string to prompt with file save dialog.</param>
        public void SaveConfigSafely(string filespec)
        {
            // Unlike SaveDefaultConfigSafely, errors are not discarded here: they are wrapped with
            // a message prefix and sent through the messenger.
            try
            {
                WriteConfigFile(filespec);
            }
            catch (Exception e)
            {
                WeakReferenceMessenger.Default.Send(new Exception("Error saving export options to XML file: " + e.Message, e));
            }
        }

        /// <summary>
        /// Saves export settings to the XML file. Prompts with file save dialog if not specified.
        /// </summary>
        /// <param name="filespec">File specification for the save file, or an empty string to prompt with file save dialog.</param>
        /// <exception cref="System.Exception">Any exception thrown during save.</exception>
        public void WriteConfigFile(string filespec)
        {
            // A null or empty path prompts with a save dialog that suggests the same name the
            // settings element uses. A dismissed dialog leaves filespec empty, and the method
            // returns before any file is touched.
            if (string.IsNullOrEmpty(filespec))
            {
                SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.FileName = LanguageUtils.Prefix + nameof(ExportOptionsViewModel).Replace(LanguageUtils.Suffix, "Settings");
                fileDialog.DefaultExt = ".xml";
                fileDialog.Filter = GlobalStrings.XmlFileFilter;

                if ((fileDialog.ShowDialog() == true) && !string.IsNullOrEmpty(fileDialog.FileName))
                {
                    filespec = fileDialog.FileName;
                }
            }

            if (string.IsNullOrEmpty(filespec))
            {
                return;
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            using FileStream fs = new(filespec, FileMode.Create);
            using XmlWriter w = XmlWriter.Create(fs, settings);

            // FileMode.Create above replaces any existing file. The using declarations dispose the
            // writer before the stream when the method ends, which flushes buffered output; if a
            // write throws first, the file keeps whatever had already been written.
            w.WriteStartDocument();
            w.WriteStartElement(LanguageUtils.Prefix + GlobalStrings.ApplicationName.Replace(" ", "_"));

            // LoadConfig does not read this version element.
            w.WriteElementString(LanguageUtils.Prefix + nameof(ApplicationVersionSetting) + LanguageUtils.Suffix, Assembly.GetExecutingAssembly().GetName().Version?.ToString());

            w.WriteStartElement(LanguageUtils.Prefix + nameof(ExportOptionsViewModel).Replace(LanguageUtils.Suffix, "Settings"));
            // Each flag is written from its public getter, so the file holds the effective values
            // for the current format rather than the raw fields. Element names come from nameof,
            // so renaming a property changes the element name, and files holding the old name no
            // longer set that value.
            w.WriteElementBool(nameof(this.IncludeNestedMemberData), this.IncludeNestedMemberData);
            w.WriteElementBool(nameof(this.IncludeEmptyGroups), this.IncludeEmptyGroups);
            w.WriteElementBool(nameof(this.IncludeEventLogData), this.IncludeEventLogData);
            w.WriteElementBool(nameof(this.IncludeOwnerData), this.IncludeOwnerData);
            w.WriteElementBool(nameof(this.IncludeFilePermissionsData), this.IncludeFilePermissionsData);
            w.WriteElementBool(nameof(this.IncludeFilePermissionsDiffData), this.IncludeFilePermissionsDiffData);
            w.WriteElementBool(nameof(this.IncludeOverexposedFilePermissions), this.IncludeOverexposedFilePermissions);
            w.WriteElementBool(nameof(this.IncludeFolderData), this.IncludeFolderData);
            w.WriteElementBool(nameof(this.IncludeSharePermissionsData), this.IncludeSharePermissionsData);
            w.WriteElementBool(nameof(this.IncludeStatsData), this.IncludeStatsData);
            w.WriteElementBool(nameof(this.IncludeFolderStatsData), this.IncludeFolderStatsData);
            w.WriteElementBool(nameof(this.IncludeFileStatsData), this.IncludeFileStatsData);
            w.WriteElementBool(nameof(this.IncludeShareStatsData), this.IncludeShareStatsData);
            w.WriteElementBool(nameof(this.IncludePrincipalsReport), this.IncludePrincipalsReport);
            w.WriteElementBool(nameof(this.IncludePrincipalDetails), this.IncludePrincipalDetails);
            w.WriteElementBool(nameof(this.IncludeGroupMembers), this.IncludeGroupMembers);
            w.WriteElementBool(nameof(this.IncludeMemberOf), this.IncludeMemberOf);
            w.WriteElementBool(nameof(this.IncludePrincipalStatistics), this.IncludePrincipalStatistics);
            w.WriteElementBool(nameof(this.IncludePermissionsTableGroupMembers), this.IncludePermissionsTableGroupMembers);
            w.WriteElementBool(nameof(this.IncludeSummarySheet), this.IncludeSummarySheet);
            // Enums are written as integers. LoadConfig reads them with Enum.Parse, which accepts
            // numeric text, so the two sides agree only while the enum members keep their numbers.
            w.WriteElementInt(nameof(this.PdfPageSize), (int)this.PdfPageSize);
            w.WriteElementInt(nameof(this.PdfPageOrientation), (int)this.PdfPageOrientation);
            w.WriteElementInt(nameof(this.FileExportFormat), (int)this.FileExportFormat);
            w.WriteElementInt(nameof(this.HTMLExportMode), (int)this.HTMLExportMode);
            w.WriteElementBool(nameof(this.PromptOpenExportFile), this.PromptOpenExportFile);
            w.WriteElementBool(nameof(this.SeparateCsvFieldsSemicolon), this.SeparateCsvFieldsSemicolon);

            // All four lists go through one helper because each item is a ColumnDefinition. The
            // element names come from the same property names LoadConfig looks up.
            SaveFilePermissionColumns(w, nameof(this.FolderPermissionsColumns), this.FolderPermissionsColumns);
            SaveFilePermissionColumns(w, nameof(this.FilePermissionsColumns), this.FilePermissionsColumns);
            SaveFilePermissionColumns(w, nameof(this.SharePermissionsColumns), this.SharePermissionsColumns);
            SaveFilePermissionColumns(w, nameof(this.OwnerReportColumns), this.OwnerReportColumns);

            // Closes the settings element; WriteEndDocument then closes the root element that is
            // still open.
            w.WriteEndElement();
            w.WriteEndDocument();
        }

        /// <summary>
        /// Writes one Option per column, in list order, holding the description, the integer option
        /// value and the checked state. LoadConfig matches on the integer, not on the position or
        /// the description.
        /// </summary>
        private static void SaveFilePermissionColumns(XmlWriter w, string elementName, IEnumerable<ColumnDefinition> columns)
        {
            w.WriteStartElement(elementName);

            foreach (ColumnDefinition col in columns)
            {
                w.WriteStartElement("Option");
                w.WriteElementString("OptionDescription", col.ColumnDescription);
                w.WriteElementInt("FileColumnsNodeOption", col.ColumnOptionAsInt);
                w.WriteElementBool("IsChecked", col.IsChecked);
                w.WriteEndElement();
            }

            w.WriteEndElement();
        }

        private async Task RunExportAsync(string exportPath)
        {
            // A new exporter replaces the previous one for each export. The column arguments are
            // deferred LINQ queries over the live lists, filtered to checked items. This line runs
            // outside the try block, so a constructor failure reaches ExportAsync's catch instead.
            this._permissionsReportExporter = new ReportExporter(
                this.FolderPermissionsColumns.Where(e => e.IsChecked),
                this.FilePermissionsColumns.Where(e => e.IsChecked),
                this.SharePermissionsColumns.Where(e => e.IsChecked),
                this.OwnerReportColumns.Where(e => e.IsChecked));

            try
            {
                // Progress state is reset before the export starts, so a previous run's percentage
                // and text do not linger.
                this.IsExporting = true;
                this.ExportProgressValue = 0;
                this.ExportProgressText = string.Empty;
                this.IsExportProgressIndeterminate = false;

                // Progress<T> captures the synchronization context of the thread that creates it,
                // so when the command runs on the UI thread this callback updates the bound
                // properties there, while the export itself runs on the thread pool. Text rule: an
                // indeterminate step shows only its message; otherwise an empty message gives 40%
                // and a message Writing gives Writing... 40%.
                IProgress<ExportProgress> progress = new Progress<ExportProgress>(e =>
                {
                    this.ExportProgressValue = e.GetPercentCompleted();
                    this.IsExportProgressIndeterminate = e.IsIndeterminate();
                    this.ExportProgressText = e.IsIndeterminate()
                        ? e.GetMessage()
                        : (string.IsNullOrEmpty(e.GetMessage())
                            ? e.GetPercentCompleted().ToString() + "%"
                            : e.GetMessage() + "... " + e.GetPercentCompleted().ToString() + "%");
                });

                // The lambda reads every option property when it runs on the thread pool, not at
                // the moment Task.Run is called. The values passed are the ones current at that
                // point, and the progress object is the only channel back to the view.
                await Task.Run(() => this._permissionsReportExporter.Export(
                    exportPath,
                    this.FileExportFormat,
                    this.IncludeFolderData,
                    this.IncludeOwnerData,
                    this.IncludeFilePermissionsData,
                    this.IncludeFilePermissionsDiffData,
                    this.IncludeOverexposedFilePermissions,
                    this.IncludeSharePermissionsData,
                    this.HTMLExportMode,
                    this.PdfPageSize,
                    this.PdfPageOrientation,
                    this.IncludeEventLogData,
                    this.IncludeNestedMemberData,
                    this.SeparateCsvFieldsSemicolon,
                    this.IncludeEmptyGroups,
                    this.IncludeStatsData,
                    this.IncludeFolderStatsData,
                    this.IncludeFileStatsData,
                    this.IncludeShareStatsData,
                    this.IncludePrincipalsReport,
                    this.IncludePrincipalDetails,
                    this.IncludeGroupMembers,
                    this.IncludeMemberOf,
                    this.IncludePrincipalStatistics,
                    this.IncludePermissionsTableGroupMembers,
                    this.IncludeSummarySheet,
                    progress));

                // Prompt to open the export file
                WeakReferenceMessenger.Default.Send(new ExportCompletedMessage("OpenExportFileQuery", (result) =>
                {
                    // The recipient answers through this callback. Only true opens the exported
                    // path, and a failure to open it is sent to the messenger instead of escaping
                    // the callback.
                    if (result)
                    {
                        try
                        {
                            PathHelper.OpenPath(exportPath);
                        }
                        catch (Exception ex)
                        {
                            WeakReferenceMessenger.Default.Send(ex);
                        }
                    }
                }, this));
            }
            catch (Exception e)
            {
                // A failed export skips the open-file query and is reported through the messenger.
                WeakReferenceMessenger.Default.Send(e);
            }
            finally
            {
                // Runs whether the export succeeded or failed. If the exporter still reports
                // itself as running at this point and CancelExport set the flag, a closing command
                // message naming this view model is sent. The flag is cleared only on this path.
                this.IsExporting = false;

                if (this._permissionsReportExporter.IsRunning())
                {
                    if (this._exportInProgressCancelFlag)
                    {
                        WeakReferenceMessenger.Default.Send(new CommandMessage(this, $"{nameof(ExportOptionsViewModel)}Closing"));
                    }

                    this._exportInProgressCancelFlag = false;
                }
            }
        }
    }
}
