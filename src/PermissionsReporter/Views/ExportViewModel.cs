/*
 * Backs the export dialog. It holds the user's report choices and works out from the selected
 * export format which options are offered and which data is actually exported. It also saves and
 * loads those choices as XML and runs the export on a worker thread with progress and
 * cancellation. Each include option keeps the user's choice in a private field, and its getter
 * combines that choice with the format and, for table data, with whether any column in the
 * matching list is checked. Changing FileExportFormat raises change notifications for every
 * format-dependent property through NotifyFormatSelectionChanged, so bound controls re-read them.
 * The constructor sets built-in defaults, creates the commands and then overlays the default
 * configuration file from the app data folder, so saved choices win over the defaults. Errors,
 * completion and cancellation are reported as WeakReferenceMessenger messages rather than as
 * dialogs shown here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

using Microsoft.Win32;

using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.Strings;
using PermissionsReporter.ViewModel;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using static PermissionsReporter.CoreStd.Utility.GlobalStrings;
using static PermissionsReporter.Licensing.Licensing;

using ExportFileFormat = PermissionsReporter.Views.ReportExporter.ExportFileFormat;
using HTMLExportMode = PermissionsReporter.Views.HtmlExportEnums.HTMLExportMode;
using PdfPageOrientation = PermissionsReporter.Views.PermissionsReportBuilder.PdfPageOrientation;
using PdfPageSize = PermissionsReporter.Views.PermissionsReportBuilder.PdfPageSize;

namespace PermissionsReporter.Views
{
    /// <summary>
    /// Export Configuration view model class
    /// </summary>
    public sealed class ExportViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ExportViewModel()
        {
            // Built-in defaults. Any of them can be replaced by the default configuration file,
            // which is loaded at the end of the constructor after all of these assignments.
            PromptOpenExportFile = true;

            // Nested member and empty group choices only take effect while the principals report
            // is included. XML turns both on whatever is stored here, and CSV turns both off.
            IncludeNestedMemberData = true;
            IncludeEmptyGroups = false;

            // The owner, file, folder and share setters only store a value while the current
            // format is neither CSV nor XML, because they check IncludeReportOptionEnabled. Under
            // those two formats the assignment is ignored and the private field keeps what it had.
            IncludeOwnerData = true;

            // The diff and overexposed flags below have no format logic of their own. They are
            // stored as given and passed to the exporter unchanged.
            IncludeFilePermissionsData = true;
            IncludeFilePermissionsDiffData = true;
            IncludeOverexposedFilePermissions = true;

            IncludeFolderData = true;

            IncludeSharePermissionsData = true;
            IncludeEventLogData = true;
            // Only offered in the view for CSV, through IsCsvSeparatorOptionEnabled, but the value
            // is passed to the exporter on every export.
            SeparateCsvFieldsSemicolon = false;

            IncludeSummarySheet = true;

            // Letter for a short list of regions and A4 elsewhere, as worked out by
            // GetRegionalPageSize.
            PdfPageSize = GetRegionalPageSize();

            PdfPageOrientation = PdfPageOrientation.Landscape;

            // IncludeStatsData is derived from the format alone, so this assignment only raises
            // its change notifications.
            IncludeStatsData = true;
            IncludeFolderStatsData = true;
            IncludeFileStatsData = true;
            IncludeShareStatsData = true;
            IncludePrincipalsReport = true;
            IncludePrincipalDetails = true;
            IncludeGroupMembers = true;
            IncludeMemberOf = true;
            IncludePrincipalStatistics = true;
            IncludePermissionsTableGroupMembers = false;

            // The include getters for folder, file, share and owner data report false while no
            // column in the matching list is checked, so these lists decide as much as the include
            // flags do.
            this.FolderPermissionsColumns = FolderPermissionsColumn.GetFolderPermissionsColumns();
            this.FilePermissionsColumns = FilePermissionsColumn.GetFilePermissionsColumns();
            this.SharePermissionsColumns = SharePermissionsColumn.GetSharePermissionsColumns();
            this.OwnerReportColumns = OwnerReportColumn.GetOwnerReportColumns();

            // Setting the format can rewrite HTMLExportMode, because HTML gives Datagrid and other
            // formats give Tree. The mode is therefore assigned on the next line, after the
            // format, and ends up Tree either way.
            FileExportFormat = ExportFileFormat.Html;

            this.HTMLExportMode = HTMLExportMode.Tree;

            //Commands
            ExportCommand = new AsyncRelayCommand(
                async () =>
                {
                    //license
                    try
                    {
                        // A LicenseException from this check is caught below and ends the command
                        // without exporting. Exceptions of other types are not handled by that
                        // catch.
                        LicenseManager.CheckLicense(PlusEditonName, GlobalSettings.Instance.License);
                    }
                    catch(PermissionsReporter.Licensing.LicenseException)
                    {
                        // The limit message is shown with the main window as its owner, so it is
                        // skipped when there is no main window. The export is refused in both
                        // cases.
                        if(Application.Current.MainWindow != null)
                        {
                            LicenseManager.MessageBoxShowDialog(Application.Current.MainWindow, string.Format(CultureInfo.CurrentCulture, LicenseStrings.FreeEditionExportLimitFormat, CoreStd.Utility.GlobalStrings.ApplicationName));
                        }

                        return;
                    }

                    // Errors from choosing the path or from the export are forwarded to the
                    // messenger as the exception object, instead of escaping from the async
                    // command.
                    try
                    {
                        //show dialog
                        string filePath = ReportExporter.GetExportFilePath(FileExportFormat);
                        // A null or empty path ends the command without exporting and without any
                        // message.
                        if(!string.IsNullOrEmpty(filePath))
                        {
                            // ExportReportAsync creates its ReportExporter before its own try
                            // block, so a failure at that point reaches the catch here instead of
                            // its handler.
                            await ExportReportAsync(filePath);
                        }
                    }
                    catch(Exception ex)
                    {
                        WeakReferenceMessenger.Default.Send(ex);
                    }
                });

            // CancelExport cancels the running exporter without setting the flag that makes the
            // export send its cancelled status message. RequestCancel sets that flag as well.
            CancelExportCommand = new RelayCommand(CancelExport);

            HelpCommand = new RelayCommand(ShowHelp);

            ChooseFolderColumnsCommand = new RelayCommand(
                () =>
                {
                    this.SelectedTabIndex = 1;  //folder permissions
                });

            ChooseFileColumnsCommand = new RelayCommand(
                () =>
                {
                    this.SelectedTabIndex = 2;  //file permissions
                });

            // Both config commands pass their string parameter as the file path. A null or empty
            // parameter makes the called method open a file dialog instead.
            SaveExportConfigCommand = new RelayCommand<string>(SaveExportConfigSafely);

            LoadExportConfigCommand = new RelayCommand<string>(LoadExportConfigSafely);

            EditHtmlStyleCommand = new RelayCommand(
                () =>
                {
                    // Opens the application template folder with the system shell. Any exception
                    // from resolving or opening the path is forwarded to the messenger rather than
                    // thrown.
                    try
                    {
                        //open the application template folder
                        PathHelper.OpenPath(PathHelper.GetAppTemplatePath());
                    }
                    catch(Exception ex)
                    {
                        WeakReferenceMessenger.Default.Send(ex);
                    }
                });

            //load the default settings if they exist
            LanguageUtils.IgnoreErrors(LoadDefaultConfig);

            //start on the first tab
            SelectedTabIndex = 0;
        }

        #endregion

        #region View Properties

        /// <summary>
        /// Selected Tab Index
        /// </summary>
        public int SelectedTabIndex
        {
            get => field;
            set
            {
                // Notifies even when the value is unchanged, so assigning the current tab index
                // again still raises PropertyChanged.
                field = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Export in progress flag
        /// </summary>
        public bool IsExporting
        {
            get => field;
            set
            {
                // ExportReportAsync sets this true before the worker starts and false in its
                // finally block, so the busy state clears whether the export succeeds, fails or is
                // cancelled.
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IsExporting));
                }
            }
        }

        /// <summary>
        /// Gets or sets the export progress value.
        /// </summary>
        public int ExportProgressValue
        {
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(ExportProgressValue));
                    // ExportProgressDisplayValue is derived from this value, so its notification
                    // is raised alongside.
                    OnPropertyChanged(nameof(ExportProgressDisplayValue));
                }
            }
        }

        /// <summary>
        /// Gets the progress value used for rendering the busy indicator.
        /// Uses a non-zero fallback when the progress is indeterminate.
        /// </summary>
        public int ExportProgressDisplayValue => IsExportProgressIndeterminate ? 50 : ExportProgressValue;

        /// <summary>
        /// Gets or sets the export progress caption.
        /// </summary>
        public string ExportProgressText
        {
            get => _exportProgressText;
            set
            {
                // The backing field starts as an empty string, so the caption is null only if null
                // is assigned here.
                if(_exportProgressText != value)
                {
                    _exportProgressText = value;
                    OnPropertyChanged(nameof(ExportProgressText));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether export progress is indeterminate.
        /// </summary>
        public bool IsExportProgressIndeterminate
        {
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IsExportProgressIndeterminate));
                    // While indeterminate, the display value is a fixed 50 whatever
                    // ExportProgressValue holds. A value of 0 is shown as 50, for example, so the
                    // display value is notified with this flag.
                    OnPropertyChanged(nameof(ExportProgressDisplayValue));
                }
            }
        }

        /// <summary>
        /// Is rich (HTML, Excel or PDF) export format?
        /// </summary>
        public bool IsRichExportFormat => FileExportFormat is ExportFileFormat.Html or ExportFileFormat.Excel or ExportFileFormat.Pdf;

        #region Format Selection UI State

        /// <summary>
        /// Is CSV export format selected?
        /// </summary>
        public bool IsCsvExportFormat => FileExportFormat == ExportFileFormat.Csv;

        /// <summary>
        /// Is XML export format selected?
        /// </summary>
        public bool IsXmlExportFormat => FileExportFormat == ExportFileFormat.Xml;

        /// <summary>
        /// Is HTML export format selected?
        /// </summary>
        public bool IsHtmlExportFormat => FileExportFormat == ExportFileFormat.Html;

        /// <summary>
        /// Is Excel export format selected?
        /// </summary>
        public bool IsExcelExportFormat => FileExportFormat == ExportFileFormat.Excel;

        /// <summary>
        /// Is PDF export format selected?
        /// </summary>
        public bool IsPdfExportFormat => FileExportFormat == ExportFileFormat.Pdf;

        /// <summary>
        /// Description for the currently selected format
        /// </summary>
        public string FormatDescription
        {
            get
            {
                // Any format value not listed gives an empty description.
                return FileExportFormat switch
                {
                    ExportFileFormat.Xml => ExportStrings.XmlFormatDescription,
                    ExportFileFormat.Html => ExportStrings.HtmlFormatDescription,
                    ExportFileFormat.Excel => ExportStrings.ExcelFormatDescription,
                    ExportFileFormat.Pdf => ExportStrings.PdfFormatDescription,
                    ExportFileFormat.Csv => ExportStrings.CsvFormatDescription,
                    _ => string.Empty
                };
            }
        }

        /// <summary>
        /// Scalability note for the currently selected format
        /// </summary>
        public string FormatScalabilityNote
        {
            get
            {
                // Uses the same format mapping as FormatDescription, returning the scalability
                // note instead, with an empty string for unlisted values.
                return FileExportFormat switch
                {
                    ExportFileFormat.Xml => ExportStrings.XmlScalabilityNote,
                    ExportFileFormat.Html => ExportStrings.HtmlScalabilityNote,
                    ExportFileFormat.Excel => ExportStrings.ExcelScalabilityNote,
                    ExportFileFormat.Pdf => ExportStrings.PdfScalabilityNote,
                    ExportFileFormat.Csv => ExportStrings.CsvScalabilityNote,
                    _ => string.Empty
                };
            }
        }

        /// <summary>
        /// Icon symbol for the currently selected format
        /// </summary>
        public string FormatIconSymbol
        {
            get
            {
                // Any format value not listed gets the fallback symbol in the last arm.
                return FileExportFormat switch
                {
                    ExportFileFormat.Xml => "<>",
                    ExportFileFormat.Html => "🌐",
                    ExportFileFormat.Excel => "📊",
                    ExportFileFormat.Pdf => "📄",
                    ExportFileFormat.Csv => "📝",
                    _ => "❓"
                };
            }
        }

        #endregion

        #region Column Chooser Enabled

        /// <summary>
        /// Is folder column chooser enabled
        /// </summary>
        public bool IsFolderPermissionsColumnChooserEnabled => !IsXmlExportFormat && IncludeFolderData;

        /// <summary>
        /// Is file column chooser enabled
        /// </summary>
        public bool IsFilePermissionsColumnChooserEnabled => !IsXmlExportFormat && IncludeFilePermissionsData;

        /// <summary>
        /// Is share column chooser enabled
        /// </summary>
        public bool IsSharePermissionsColumnChooserEnabled => !IsXmlExportFormat && IncludeSharePermissionsData;

        /// <summary>
        /// Is owner report column chooser enabled
        /// </summary>
        public bool IsOwnerReportColumnChooserEnabled => !IsXmlExportFormat && IncludeOwnerData;

        #endregion

        #region Column chooser collections

        /// <summary>
        /// Available Folder Permissions Columns
        /// </summary>
        public List<FolderPermissionsColumn> FolderPermissionsColumns
        {
            get;
        }

        /// <summary>
        /// Available File Permissions Columns
        /// </summary>
        public List<FilePermissionsColumn> FilePermissionsColumns
        {
            get;
        }

        /// <summary>
        /// Available Share Permissions Columns
        /// </summary>
        public List<SharePermissionsColumn> SharePermissionsColumns
        {
            get;
        }

        /// <summary>
        /// Available Owner Report Columns
        /// </summary>
        public List<OwnerReportColumn> OwnerReportColumns
        {
            get;
            // This is the only column list with a setter. IncludeOwnerData and the export read
            // whichever list is assigned when they run.
            set;
        }

        #endregion

        #region Report Item Enabled

        /// <summary>
        /// Is include report option enabled
        /// </summary>
        public bool IncludeReportOptionEnabled => !IsCsvExportFormat && !IsXmlExportFormat;

        /// <summary>
        /// Is column selection visible (hidden for XML)
        /// </summary>
        public bool IsColumnSelectionVisible => !IsXmlExportFormat;

        /// <summary>
        /// Include group members option needs a rich export format
        /// </summary>
        public bool IncludeGroupMembersOptionEnabled => IsRichExportFormat;

        /// <summary>
        /// Include nested group members option enabled
        /// </summary>
        public bool IncludeNestedGroupMembersOptionEnabled => IncludeGroupMembersOptionEnabled && IncludePrincipalsReport;

        /// <summary>
        /// Include event log option, not applicable to csv
        /// </summary>
        public bool IncludeEventLogOptionEnabled => IsRichExportFormat;

        /// <summary>
        /// Is folder data type enabled (HTML only)
        /// </summary>
        public bool FolderDataTypeSelectionEnabled => IncludeFolderData && FileExportFormat == ExportFileFormat.Html;

        /// <summary>
        /// Is file permissions diff data selection enabled
        /// </summary>
        public bool FilePermissionsDiffDataSelectionEnabled => IncludeReportOptionEnabled && IncludeFilePermissionsData;

        /// <summary>
        /// Is overexposed file permissions selection enabled
        /// </summary>
        public bool OverexposedFilePermissionsSelectionEnabled => IncludeReportOptionEnabled && IncludeFilePermissionsData;

        /// <summary>
        /// Include stats option, not applicable to xml or csv
        /// </summary>
        public bool IncludeStatsOptionEnabled => IsRichExportFormat;

        /// <summary>
        /// Include individual stats option
        /// </summary>
        public bool IncludeIndividualStatsOptionEnabled => IncludeStatsOptionEnabled && IncludeStatsData;

        /// <summary>
        /// Include principals report option, not applicable to xml or csv
        /// </summary>
        public bool IncludePrincipalsReportOptionEnabled => IsRichExportFormat;

        /// <summary>
        /// Include Principals report details
        /// </summary>
        public bool IncludePrincipalsReportDetailsEnabled => IncludePrincipalsReportOptionEnabled && IncludePrincipalsReport;

        /// <summary>
        /// Csv separator option, csv only
        /// </summary>
        public bool IsCsvSeparatorOptionEnabled => IsCsvExportFormat;

        /// <summary>
        /// Is folder stats option enabled
        /// </summary>
        public bool IsFolderStatsEnabled => IncludeFolderData && (IsRichExportFormat || IsXmlExportFormat);

        /// <summary>
        /// Is file stats option enabled
        /// </summary>
        public bool IsFileStatsEnabled => IncludeFilePermissionsData && (IsRichExportFormat || IsXmlExportFormat);

        /// <summary>
        /// Is share stats option enabled
        /// </summary>
        public bool IsShareStatsEnabled => IncludeSharePermissionsData && (IsRichExportFormat || IsXmlExportFormat);

        /// <summary>
        /// Is permissions table group members enabled
        /// </summary>
        public bool IsPermissionsTableGroupMembersEnabled => IncludeFolderData && IsRichExportFormat;

        #endregion

        #region Report Items

        /// <summary>
        /// Separate csv fields by semicolon
        /// </summary>
        public bool SeparateCsvFieldsSemicolon
        {
            // Stored with no format logic. It is saved and loaded with the configuration like the
            // report options.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(SeparateCsvFieldsSemicolon));
                }
            }
        }

        /// <summary>
        /// Prompt to open export file
        /// </summary>
        public bool PromptOpenExportFile
        {
            // Stored with no format logic and saved and loaded with the configuration file.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(PromptOpenExportFile));
                }
            }
        }

        /// <summary>
        /// Include folder data
        /// </summary>
        public bool IncludeFolderData
        {
            get
            {
                // XML and CSV include folder data regardless of the stored choice, while HTML,
                // Excel and PDF follow it. Every format also needs at least one checked folder
                // column. For example, CSV with the stored choice false and one checked column
                // gives true, and any format with no checked column gives false.
                return ((FileExportFormat == ExportFileFormat.Xml || FileExportFormat == ExportFileFormat.Csv || _includeFolderData) && FolderPermissionsColumns.Any(x => x.IsChecked));
            }

            set
            {
                // Ignored while the format is CSV or XML, because IncludeReportOptionEnabled is
                // false for them. The stored choice then survives until a rich format is selected
                // again.
                if(_includeFolderData != value && IncludeReportOptionEnabled)
                {
                    _includeFolderData = value;
                    OnPropertyChanged(nameof(IncludeFolderData));
                    // Each property derived from the folder choice is notified so its control
                    // updates together with the checkbox.
                    OnPropertyChanged(nameof(IsFolderPermissionsColumnChooserEnabled));
                    OnPropertyChanged(nameof(FolderDataTypeSelectionEnabled));
                    OnPropertyChanged(nameof(IsFolderStatsEnabled));
                    OnPropertyChanged(nameof(IsPermissionsTableGroupMembersEnabled));
                }
            }
        }

        /// <summary>
        /// Include folder file permissions data
        /// </summary>
        public bool IncludeFilePermissionsData
        {
            get
            {
                // CSV always gives false and XML gives true. HTML, Excel and PDF follow the stored
                // choice. In every case at least one file column must be checked, so XML with all
                // file columns unchecked gives false.
                return ((FileExportFormat != ExportFileFormat.Csv && _includeFilePermissionsData) || FileExportFormat == ExportFileFormat.Xml) && FilePermissionsColumns.Any(x => x.IsChecked);
            }

            set
            {
                // Like the folder setter, this ignores the value under CSV or XML. A change
                // notifies every enablement flag that reads the file choice.
                if(_includeFilePermissionsData != value && IncludeReportOptionEnabled)
                {
                    _includeFilePermissionsData = value;
                    OnPropertyChanged(nameof(IncludeFilePermissionsData));
                    OnPropertyChanged(nameof(FilePermissionsDiffDataSelectionEnabled));
                    OnPropertyChanged(nameof(OverexposedFilePermissionsSelectionEnabled));
                    OnPropertyChanged(nameof(IsFilePermissionsColumnChooserEnabled));
                    OnPropertyChanged(nameof(IncludeFilePermissionsDiffData));
                    OnPropertyChanged(nameof(IncludeOverexposedFilePermissions));
                    OnPropertyChanged(nameof(IsFileStatsEnabled));
                }
            }
        }

        /// <summary>
        /// Include folder file permissions diff data
        /// </summary>
        public bool IncludeFilePermissionsDiffData
        {
            // Stored as given. The view offers it only through
            // FilePermissionsDiffDataSelectionEnabled, but the value goes to the exporter whatever
            // the file choice is.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludeFilePermissionsDiffData));
                }
            }
        }

        /// <summary>
        /// Include overexposed folder file permissions
        /// </summary>
        public bool IncludeOverexposedFilePermissions
        {
            // Stored as given, with the view enabling it through
            // OverexposedFilePermissionsSelectionEnabled.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludeOverexposedFilePermissions));
                }
            }
        }

        /// <summary>
        /// Include empty groups in Active Directory
        /// </summary>
        public bool IncludeEmptyGroups
        {
            get
            {
                // Needs the principals report. Under that condition XML gives true regardless of
                // the stored choice, Excel, HTML and PDF use the stored choice, and CSV or any
                // other format gives false.
                return (IncludePrincipalsReport &&
                        (FileExportFormat == ExportFileFormat.Xml ||
                         (FileExportFormat == ExportFileFormat.Excel && _includeEmptyGroups) ||
                         (FileExportFormat == ExportFileFormat.Html && _includeEmptyGroups) ||
                         (FileExportFormat == ExportFileFormat.Pdf && _includeEmptyGroups)));
            }

            set
            {
                // The choice is stored even while the getter ignores it, so it takes effect again
                // once a rich format and the principals report are selected.
                if(_includeEmptyGroups != value)
                {
                    _includeEmptyGroups = value;
                    OnPropertyChanged(nameof(IncludeEmptyGroups));
                }
            }
        }

        /// <summary>
        /// Include Nested Member Data
        /// </summary>
        public bool IncludeNestedMemberData
        {
            get
            {
                // Follows the same rule as IncludeEmptyGroups: it needs the principals report, XML
                // forces it on, the rich formats follow the stored choice and CSV gives false.
                return (IncludePrincipalsReport &&
                        (FileExportFormat == ExportFileFormat.Xml ||
                         (FileExportFormat == ExportFileFormat.Excel && _includeNestedMemberData) ||
                         (FileExportFormat == ExportFileFormat.Html && _includeNestedMemberData) ||
                         (FileExportFormat == ExportFileFormat.Pdf && _includeNestedMemberData)));
            }

            set
            {
                if(_includeNestedMemberData != value)
                {
                    _includeNestedMemberData = value;
                    OnPropertyChanged(nameof(IncludeNestedMemberData));
                }
            }
        }

        /// <summary>
        /// Include Eventlog Data
        /// </summary>
        public bool IncludeEventLogData
        {
            // XML always includes event log data, Excel, HTML and PDF follow the stored choice,
            // and CSV or any other format never includes it.
            get => (FileExportFormat == ExportFileFormat.Xml ||
                    (FileExportFormat == ExportFileFormat.Excel && _includeEventLogData) ||
                    (FileExportFormat == ExportFileFormat.Html && _includeEventLogData) ||
                    (FileExportFormat == ExportFileFormat.Pdf && _includeEventLogData));

            set
            {
                // Stored under any format, unlike the owner, file, folder and share setters.
                if(_includeEventLogData != value)
                {
                    _includeEventLogData = value;
                    OnPropertyChanged(nameof(IncludeEventLogData));
                }
            }
        }

        /// <summary>
        /// Include Owner Data
        /// </summary>
        public bool IncludeOwnerData
        {
            get
            {
                // CSV gives false and XML gives true, while the rich formats follow the stored
                // choice. Each case also needs at least one checked owner column.
                return ((FileExportFormat != ExportFileFormat.Csv && _includeOwnerData) || FileExportFormat == ExportFileFormat.Xml) && OwnerReportColumns.Any(x => x.IsChecked);
            }

            set
            {
                // Ignored under CSV or XML like the other table choices.
                if(_includeOwnerData != value && IncludeReportOptionEnabled)
                {
                    _includeOwnerData = value;
                    OnPropertyChanged(nameof(IncludeOwnerData));
                }
            }
        }

        /// <summary>
        /// Include Share Permissions Data
        /// </summary>
        public bool IncludeSharePermissionsData
        {
            get
            {
                // Uses the same rule as the owner and file getters, applied to the share choice
                // and the share columns.
                return ((FileExportFormat != ExportFileFormat.Csv && _includeSharePermissionsData) || FileExportFormat == ExportFileFormat.Xml) && SharePermissionsColumns.Any(x => x.IsChecked);
            }

            set
            {
                // Ignored under CSV or XML. A change notifies the share column chooser and share
                // stats enablement.
                if(_includeSharePermissionsData != value && IncludeReportOptionEnabled)
                {
                    _includeSharePermissionsData = value;
                    OnPropertyChanged(nameof(IncludeSharePermissionsData));
                    OnPropertyChanged(nameof(IsSharePermissionsColumnChooserEnabled));
                    OnPropertyChanged(nameof(IsShareStatsEnabled));
                }
            }
        }

        /// <summary>
        /// Include stats
        /// </summary>
        public bool IncludeStatsData
        {
            // Not backed by a field. Gives true for HTML, Excel, PDF and XML and false for CSV.
            get => IsRichExportFormat || IsXmlExportFormat;

            set
            {
                // The assigned value is not kept; only notifications for this flag and the
                // individual stats enablement are raised.
                OnPropertyChanged(nameof(IncludeStatsData));
                OnPropertyChanged(nameof(IncludeIndividualStatsOptionEnabled));
            }
        }

        /// <summary>
        /// Include folder stats
        /// </summary>
        public bool IncludeFolderStatsData
        {
            // A stored choice with no format logic of its own. IsFolderStatsEnabled decides
            // whether the view offers it.
            get => field;

            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludeFolderStatsData));
                }
            }
        }

        /// <summary>
        /// Include file stats
        /// </summary>
        public bool IncludeFileStatsData
        {
            // A stored choice. IsFileStatsEnabled decides whether the view offers it.
            get => field;

            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludeFileStatsData));
                }
            }
        }

        /// <summary>
        /// Include share stats
        /// </summary>
        public bool IncludeShareStatsData
        {
            // A stored choice. IsShareStatsEnabled decides whether the view offers it.
            get => field;

            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludeShareStatsData));
                }
            }
        }

        /// <summary>
        /// Include principals report
        /// </summary>
        public bool IncludePrincipalsReport
        {
            get
            {
                // XML always includes the principals report, Excel, HTML and PDF follow the stored
                // choice, and CSV never does. The nested member and empty group getters build on
                // this value.
                return (FileExportFormat == ExportFileFormat.Xml ||
                        (FileExportFormat == ExportFileFormat.Excel && _includePrincipalsReport) ||
                        (FileExportFormat == ExportFileFormat.Html && _includePrincipalsReport) ||
                        (FileExportFormat == ExportFileFormat.Pdf && _includePrincipalsReport));
            }

            set
            {
                // Stored under any format. A change notifies every property that reads this value
                // or is enabled by it, including the nested member and empty group getters.
                if(_includePrincipalsReport != value)
                {
                    _includePrincipalsReport = value;
                    OnPropertyChanged(nameof(IncludePrincipalsReport));
                    OnPropertyChanged(nameof(IncludePrincipalsReportDetailsEnabled));
                    OnPropertyChanged(nameof(IncludePrincipalDetails));
                    OnPropertyChanged(nameof(IncludeGroupMembers));
                    OnPropertyChanged(nameof(IncludeMemberOf));
                    OnPropertyChanged(nameof(IncludePrincipalStatistics));
                    OnPropertyChanged(nameof(IncludeNestedMemberData));
                    OnPropertyChanged(nameof(IncludeEmptyGroups));
                    OnPropertyChanged(nameof(IncludeNestedGroupMembersOptionEnabled));
                }
            }
        }

        /// <summary>
        /// Include principal details
        /// </summary>
        public bool IncludePrincipalDetails
        {
            // Offered only when IncludePrincipalsReportDetailsEnabled is true. It is stored and
            // exported without format logic.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludePrincipalDetails));
                }
            }
        }

        /// <summary>
        /// Include group members
        /// </summary>
        public bool IncludeGroupMembers
        {
            // Stored and exported as given. The view groups it with the principal details options.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludeGroupMembers));
                }
            }
        }

        /// <summary>
        /// Include member of
        /// </summary>
        public bool IncludeMemberOf
        {
            // Stored and exported as given, like the other principal detail choices.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludeMemberOf));
                }
            }
        }

        /// <summary>
        /// Include principal statistics
        /// </summary>
        public bool IncludePrincipalStatistics
        {
            // Stored and exported as given, like the other principal detail choices.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludePrincipalStatistics));
                }
            }
        }

        /// <summary>
        /// Include permissions table group members
        /// </summary>
        public bool IncludePermissionsTableGroupMembers
        {
            // Offered only when folder data is included in a rich format, and stored without
            // format logic.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludePermissionsTableGroupMembers));
                }
            }
        }

        /// <summary>
        /// Include summary sheet
        /// </summary>
        public bool IncludeSummarySheet
        {
            // Stored and exported as given. The view has no format-dependent enablement for it.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IncludeSummarySheet));
                }
            }
        }

        /// <summary>
        /// HTML Export Mode
        /// </summary>
        public HTMLExportMode HTMLExportMode
        {
            // The FileExportFormat setter also writes this property. Any code that sets both must
            // set the mode last, as the constructor and the config loader do.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(HTMLExportMode));
                }
            }
        }

        /// <summary>
        /// PDF Page Size
        /// </summary>
        public PdfPageSize PdfPageSize
        {
            // Starts from the region-based default and is replaced when a configuration file holds
            // a PdfPageSize element.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(PdfPageSize));
                }
            }
        }

        /// <summary>
        /// PDF Page Orientation
        /// </summary>
        public PdfPageOrientation PdfPageOrientation
        {
            // Starts as Landscape and is replaced by a loaded configuration that holds a
            // PdfPageOrientation element.
            get => field;
            set
            {
                if(field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(PdfPageOrientation));
                }
            }
        }

        /// <summary>
        /// PDF Page Size Values
        /// </summary>
        public PdfPageSize[] PdfPageSizeValues
        {
            // Filled once with every PdfPageSize member, ordered by underlying value, for the page
            // size choices in the view.
            get => field;
        } = Enum.GetValues<PdfPageSize>();

        /// <summary>
        /// File Export Format
        /// </summary>
        public ExportFileFormat FileExportFormat
        {
            get => field;

            set
            {
                // Only a real change runs the side effects below, so assigning the current format
                // again does nothing.
                if(field != value)
                {
                    field = value;

                    // HTML switches the HTML mode to Datagrid and every other format sets Tree, so
                    // a mode chosen earlier is replaced on any format change.
                    HTMLExportMode = field == ExportFileFormat.Html ? HTMLExportMode.Datagrid : HTMLExportMode.Tree;

                    // XML exports every column. All four column lists are checked, which also
                    // makes the column-dependent include getters true under XML. Switching away
                    // from XML later leaves them all checked.
                    if(field == ExportFileFormat.Xml)
                    {
                        HTMLExportMode = HTMLExportMode.Tree;

                        foreach(FolderPermissionsColumn column in FolderPermissionsColumns)
                        {
                            column.IsChecked = true;
                        }

                        foreach(FilePermissionsColumn column in FilePermissionsColumns)
                        {
                            column.IsChecked = true;
                        }

                        foreach(SharePermissionsColumn column in SharePermissionsColumns)
                        {
                            column.IsChecked = true;
                        }

                        foreach(OwnerReportColumn column in OwnerReportColumns)
                        {
                            column.IsChecked = true;
                        }
                    }

                    // The format is notified before its dependent properties, which
                    // NotifyFormatSelectionChanged raises next.
                    OnPropertyChanged(nameof(FileExportFormat));

                    // Update all format-dependent properties
                    NotifyFormatSelectionChanged();
                }
            }
        }

        #endregion

        /// <summary>
        /// Notify all format-related properties that the selected format changed
        /// </summary>
        private void NotifyFormatSelectionChanged()
        {
            // Format selection UI state
            OnPropertyChanged(nameof(IsCsvExportFormat));
            // Any new property whose getter reads FileExportFormat, directly or through another
            // format-dependent property, must be raised in this method, or bound controls keep
            // showing the value for the previous format.
            OnPropertyChanged(nameof(IsXmlExportFormat));
            OnPropertyChanged(nameof(IsHtmlExportFormat));
            OnPropertyChanged(nameof(IsExcelExportFormat));
            OnPropertyChanged(nameof(IsPdfExportFormat));
            OnPropertyChanged(nameof(FormatDescription));
            OnPropertyChanged(nameof(FormatScalabilityNote));
            OnPropertyChanged(nameof(FormatIconSymbol));
            OnPropertyChanged(nameof(IsRichExportFormat));
            OnPropertyChanged(nameof(IsColumnSelectionVisible));

            // Report item enabled states
            OnPropertyChanged(nameof(IncludeReportOptionEnabled));
            // These flags decide which options the view offers, and several also read include
            // choices. Examples are IncludeNestedGroupMembersOptionEnabled through
            // IncludePrincipalsReport and FolderDataTypeSelectionEnabled through
            // IncludeFolderData.
            OnPropertyChanged(nameof(IncludeGroupMembersOptionEnabled));
            OnPropertyChanged(nameof(IncludeNestedGroupMembersOptionEnabled));
            OnPropertyChanged(nameof(IncludeEventLogOptionEnabled));
            OnPropertyChanged(nameof(FolderDataTypeSelectionEnabled));
            OnPropertyChanged(nameof(FilePermissionsDiffDataSelectionEnabled));
            OnPropertyChanged(nameof(OverexposedFilePermissionsSelectionEnabled));
            OnPropertyChanged(nameof(IncludeStatsOptionEnabled));
            OnPropertyChanged(nameof(IncludeIndividualStatsOptionEnabled));
            OnPropertyChanged(nameof(IncludePrincipalsReportOptionEnabled));
            OnPropertyChanged(nameof(IncludePrincipalsReportDetailsEnabled));
            OnPropertyChanged(nameof(IsCsvSeparatorOptionEnabled));
            OnPropertyChanged(nameof(IsFolderStatsEnabled));
            OnPropertyChanged(nameof(IsFileStatsEnabled));
            OnPropertyChanged(nameof(IsShareStatsEnabled));
            OnPropertyChanged(nameof(IsPermissionsTableGroupMembersEnabled));

            // Column chooser enabled states
            OnPropertyChanged(nameof(IsFolderPermissionsColumnChooserEnabled));
            // Each chooser flag reads both the XML test and an include getter, so both parts can
            // change with the format.
            OnPropertyChanged(nameof(IsFilePermissionsColumnChooserEnabled));
            OnPropertyChanged(nameof(IsSharePermissionsColumnChooserEnabled));
            OnPropertyChanged(nameof(IsOwnerReportColumnChooserEnabled));

            // Report item data properties that use format-dependent logic
            OnPropertyChanged(nameof(IncludeFolderData));
            // The include getters combine stored choices with the format, so their values can
            // change here even though no stored choice did.
            OnPropertyChanged(nameof(IncludeFilePermissionsData));
            OnPropertyChanged(nameof(IncludeFilePermissionsDiffData));
            OnPropertyChanged(nameof(IncludeOverexposedFilePermissions));
            OnPropertyChanged(nameof(IncludeOwnerData));
            OnPropertyChanged(nameof(IncludeSharePermissionsData));
            OnPropertyChanged(nameof(IncludeNestedMemberData));
            OnPropertyChanged(nameof(IncludeEmptyGroups));
            OnPropertyChanged(nameof(IncludeEventLogData));
            OnPropertyChanged(nameof(IncludeStatsData));
            // The stats and principal detail values have no format logic but are notified as well,
            // so every report item refreshes together.
            OnPropertyChanged(nameof(IncludeFolderStatsData));
            OnPropertyChanged(nameof(IncludeFileStatsData));
            OnPropertyChanged(nameof(IncludeShareStatsData));
            OnPropertyChanged(nameof(IncludePrincipalsReport));
            OnPropertyChanged(nameof(IncludePrincipalDetails));
            OnPropertyChanged(nameof(IncludeGroupMembers));
            OnPropertyChanged(nameof(IncludeMemberOf));
            OnPropertyChanged(nameof(IncludePrincipalStatistics));
        }

        #endregion

        #region View Commands

        /// <summary>
        /// Gets or sets export command
        /// </summary>
        public AsyncRelayCommand ExportCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets cancel export command
        /// </summary>
        public RelayCommand CancelExportCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets help command
        /// </summary>
        public RelayCommand HelpCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets choose folder columns command
        /// </summary>
        public RelayCommand ChooseFolderColumnsCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets choose file columns command
        /// </summary>
        public RelayCommand ChooseFileColumnsCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets edit html style command
        /// </summary>
        public RelayCommand EditHtmlStyleCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Save Export Config command
        /// </summary>
        public RelayCommand<string> SaveExportConfigCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Load Export Config command
        /// </summary>
        public RelayCommand<string> LoadExportConfigCommand
        {
            get;
            set;
        }

        #endregion

        #region View Methods

        /// <summary>
        /// Save the current settings as the default configuration, ignoring errors
        /// </summary>
        public void SaveDefaultConfig()
        {
            // Writes to the same app data path that the constructor loads from, so the current
            // choices become the starting values of the next ExportViewModel.
            LanguageUtils.IgnoreErrors(SaveDefaultConfigFile);
        }

        /// <summary>
        /// Show the help page
        /// </summary>
        public static void ShowHelp()
        {
            // Opens a fixed help page through HelpLauncher. It uses no instance state, which is
            // why it is static and can back HelpCommand directly.
            HelpLauncher.OpenHelp(@"https://telratra.wizehire.com/appdata/Sadmin/uploads/771744.html");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cancelled
        /// </summary>
        public bool IsCancelled
        {
            get
            {
                // False before the first export, since no exporter exists yet. After that it
                // reflects the latest exporter, including once its export has finished.
                return _exportESI != null && _exportESI.Cancelled;
            }
        }

        /// <summary>
        /// Request user cancel
        /// </summary>
        public void CancelExport()
        {
            // clean up
            _exportESI?.CancelOperation();
        }

        /// <summary>
        /// Request export cancel
        /// </summary>
        public void RequestCancel()
        {
            // Setting the flag first makes ExportReportAsync send the cancelled status message
            // when it finishes. Without a running exporter the flag stays set until an export
            // later reports cancellation.
            _exportCancelled = true;

            // clean up
            _exportESI?.CancelOperation();
        }

        /// <summary>
        /// Gets the full path for the default export configuration file.
        /// </summary>
        /// <returns>The path to the default export configuration file in the app data folder.</returns>
        private static string GetDefaultExportConfigPath()
        {
            // This fixed file name is shared by LoadDefaultConfig and SaveDefaultConfigFile, which
            // keeps the default load and save paired.
            return Path.Combine(PathCommon.GetAppDataFolderPath(true, null), "_PermissionsReporterExportConfig.xml");
        }

        /// <summary>
        /// Gets default PDF page size
        /// </summary>
        /// <returns>PdfPageSize</returns>
        private static PdfPageSize GetRegionalPageSize()
        {
            try
            {
                //Letter countries as per (https://en.wikipedia.org/wiki/Letter_(paper_size))
                string[] letterCountryCodes =
                {
                    "CA",  // Canada
                    "GT",  // Guatemala
                    "MX",  // Mexico
                    "PR",  // Puerto Rico
                    "PH",  // Philippines
                    "US"   // United States
                };

                // Compares the two-letter ISO region code exactly. Example: "US" gives Letter, and
                // "BE" gives A4, as does any code not in the list.
                return letterCountryCodes.Contains(RegionInfo.CurrentRegion.TwoLetterISORegionName) ? PdfPageSize.Letter : PdfPageSize.A4;
            }
            catch
            {
                // Any exception while reading the current region gives Letter rather than A4.
                return PdfPageSize.Letter;
            }
        }

        /// <summary>
        /// Load an export configuration xml file
        /// </summary>
        /// <param name="configPath">prompt for a file if empty</param>
        public void LoadExportConfigSafely(string configPath)
        {
            // The error is wrapped with a prefix and the original kept as inner exception, so
            // receivers get both context and cause. Settings applied before the failure stay
            // applied.
            try
            {
                LoadExportConfigFile(configPath);
            }
            catch(Exception ex)
            {
                WeakReferenceMessenger.Default.Send(new Exception("Failed to load export config: " + ex.Message, ex));
            }
        }

        /// <summary>
        /// Load an export configuration xml file
        /// </summary>
        /// <param name="configPath">prompt for a file if empty</param>
        public void LoadExportConfigFile(string configPath)
        {
            // prompt for a path
            if(string.IsNullOrEmpty(configPath))
            {
                // Only reached with a null or empty path. If the dialog is dismissed, configPath
                // stays empty and the method returns before any setting changes.
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".xml";
                openFileDialog.Filter = CoreStd.Utility.GlobalStrings.XmlFileFilter;
                Nullable<bool> result = openFileDialog.ShowDialog();

                // ShowDialog returns null or false when dismissed, and GetValueOrDefault turns
                // null into false, so only a confirmed choice is used.
                if(result.GetValueOrDefault())
                {
                    if(!string.IsNullOrEmpty(openFileDialog.FileName))
                    {
                        configPath = openFileDialog.FileName;
                    }
                }
            }

            if(string.IsNullOrEmpty(configPath))
            {
                return;
            }

            // open the xml doc
            XmlDocument xmlDoc = new XmlDocument();
            // Load throws on a missing or malformed file. The exception propagates to the caller
            // before any setting has changed.
            xmlDoc.Load(configPath);

            // get the root xml node
            XmlNode _rootNode = xmlDoc.SelectSingleNode("Configuration")?.SelectSingleNode("Utility.Output");

            // A document without Configuration/Utility.Output is ignored without error, and every
            // setting stays as it was.
            if(_rootNode is null)
            {
                return;
            }

            #region Report Data

            // The saved format is applied first so the guarded include setters below are judged
            // against it rather than the format selected before loading.
            XmlNode _savedFileExportFormat = _rootNode.SelectSingleNode("FileExportFormat");
            if(_savedFileExportFormat != null)
            {
                // Saved as an integer, and Enum.Parse accepts that numeric text: "0" maps to the
                // member whose value is 0. This assignment runs the format setter, which rewrites
                // HTMLExportMode and, for XML, checks all columns. Both are read back later in
                // this method.
                FileExportFormat = Enum.Parse<ExportFileFormat>(_savedFileExportFormat.InnerText);
            }

            XmlNode _includeNestedMemberData = _rootNode.SelectSingleNode("IncludeNestedMemberData");
            // Each element is optional. A missing one leaves the current value, so a file holding
            // only some elements changes only those settings.
            if(_includeNestedMemberData != null)
            {
                // Convert.ToBoolean accepts True or False in any letter case and throws
                // FormatException on other text. That stops the load, and earlier settings stay
                // applied.
                IncludeNestedMemberData = Convert.ToBoolean(_includeNestedMemberData.InnerText);
            }

            XmlNode _includeEmptyGroups = _rootNode.SelectSingleNode("IncludeEmptyGroups");
            if(_includeEmptyGroups != null)
            {
                // Stored even when the loaded format makes the getter ignore it, so a later switch
                // to a rich format brings the saved choice back.
                IncludeEmptyGroups = Convert.ToBoolean(_includeEmptyGroups.InnerText);
            }

            XmlNode _includeEventLogData = _rootNode.SelectSingleNode("IncludeEventLogData");
            if(_includeEventLogData != null)
            {
                // Stored under any format, so an event log choice saved with XML or CSV is still
                // kept.
                IncludeEventLogData = Convert.ToBoolean(_includeEventLogData.InnerText);
            }

            XmlNode _includeOwnerData = _rootNode.SelectSingleNode("IncludeOwnerData");
            if(_includeOwnerData != null)
            {
                // These guarded setters are judged against the format already applied from the
                // file above, so a file saved as HTML keeps its owner, file, folder and share
                // choices whatever format was selected before loading.
                IncludeOwnerData = Convert.ToBoolean(_includeOwnerData.InnerText);
            }

            XmlNode _includeFilePermissionsData = _rootNode.SelectSingleNode("IncludeFilePermissionsData");
            if(_includeFilePermissionsData != null)
            {
                // Under CSV or XML this assignment is ignored and the current stored choice
                // remains.
                IncludeFilePermissionsData = Convert.ToBoolean(_includeFilePermissionsData.InnerText);
            }

            XmlNode includeFilePermissionsDiffData = _rootNode.SelectSingleNode("IncludeFilePermissionsDiffData");
            if(includeFilePermissionsDiffData != null)
            {
                // Diff and overexposed choices are stored whatever the format or the file choice.
                IncludeFilePermissionsDiffData = Convert.ToBoolean(includeFilePermissionsDiffData.InnerText);
            }

            XmlNode includeOverexposedFilePermissions = _rootNode.SelectSingleNode("IncludeOverexposedFilePermissions");
            if(includeOverexposedFilePermissions != null)
            {
                IncludeOverexposedFilePermissions = Convert.ToBoolean(includeOverexposedFilePermissions.InnerText);
            }

            XmlNode _includeFolderData = _rootNode.SelectSingleNode("IncludeFolderData");
            if(_includeFolderData != null)
            {
                // With the format already applied, an XML or CSV file leaves the folder choice
                // untouched, because the setter ignores values under those formats.
                IncludeFolderData = Convert.ToBoolean(_includeFolderData.InnerText);
            }

            XmlNode _includeSharePermissionsData = _rootNode.SelectSingleNode("IncludeSharePermissionsData");
            if(_includeSharePermissionsData != null)
            {
                IncludeSharePermissionsData = Convert.ToBoolean(_includeSharePermissionsData.InnerText);
            }

            XmlNode _includeStatsData = _rootNode.SelectSingleNode("IncludeStatsData");
            if(_includeStatsData != null)
            {
                // IncludeStatsData keeps no value, so this element only raises notifications.
                IncludeStatsData = Convert.ToBoolean(_includeStatsData.InnerText);
            }

            XmlNode _includeFolderStatsData = _rootNode.SelectSingleNode("IncludeFolderStatsData");
            if(_includeFolderStatsData != null)
            {
                // The three stats choices are stored whatever the format.
                IncludeFolderStatsData = Convert.ToBoolean(_includeFolderStatsData.InnerText);
            }

            XmlNode _includeFileStatsData = _rootNode.SelectSingleNode("IncludeFileStatsData");
            if(_includeFileStatsData != null)
            {
                IncludeFileStatsData = Convert.ToBoolean(_includeFileStatsData.InnerText);
            }

            XmlNode _includeShareStatsData = _rootNode.SelectSingleNode("IncludeShareStatsData");
            if(_includeShareStatsData != null)
            {
                IncludeShareStatsData = Convert.ToBoolean(_includeShareStatsData.InnerText);
            }
            #endregion

            #region Principals Options

            XmlNode _includePrincipalsReport = _rootNode.SelectSingleNode("IncludePrincipalsReport");
            if(_includePrincipalsReport != null)
            {
                // Read after the nested member and empty group flags. Those setters store
                // unconditionally, so their order relative to this one does not change the result.
                IncludePrincipalsReport = Convert.ToBoolean(_includePrincipalsReport.InnerText);
            }

            XmlNode includePrincipalDetails = _rootNode.SelectSingleNode("IncludePrincipalDetails");
            if(includePrincipalDetails != null)
            {
                IncludePrincipalDetails = Convert.ToBoolean(includePrincipalDetails.InnerText);
            }

            XmlNode includeGroupMembers = _rootNode.SelectSingleNode("IncludeGroupMembers");
            if(includeGroupMembers != null)
            {
                IncludeGroupMembers = Convert.ToBoolean(includeGroupMembers.InnerText);
            }

            XmlNode includeMemberOf = _rootNode.SelectSingleNode("IncludeMemberOf");
            if(includeMemberOf != null)
            {
                IncludeMemberOf = Convert.ToBoolean(includeMemberOf.InnerText);
            }

            XmlNode includePrincipalStatistics = _rootNode.SelectSingleNode("IncludePrincipalStatistics");
            if(includePrincipalStatistics != null)
            {
                IncludePrincipalStatistics = Convert.ToBoolean(includePrincipalStatistics.InnerText);
            }

            XmlNode includePermissionsTableGroupMembers = _rootNode.SelectSingleNode("IncludePermissionsTableGroupMembers");
            if(includePermissionsTableGroupMembers != null)
            {
                // Stored whatever the format, like the principal detail choices above.
                IncludePermissionsTableGroupMembers = Convert.ToBoolean(includePermissionsTableGroupMembers.InnerText);
            }

            XmlNode includeSummarySheet = _rootNode.SelectSingleNode("IncludeSummarySheet");
            if(includeSummarySheet != null)
            {
                IncludeSummarySheet = Convert.ToBoolean(includeSummarySheet.InnerText);
            }
            #endregion

            #region Reports
            XmlNode _pdfPageSize = _rootNode.SelectSingleNode("PdfPageSize");
            if(_pdfPageSize != null)
            {
                // Numeric text as produced by the integer cast on save. Enum.Parse also accepts a
                // number that matches no member and returns it unchanged.
                PdfPageSize = Enum.Parse<PdfPageSize>(_pdfPageSize.InnerText);
            }

            XmlNode _pdfPageOrientation = _rootNode.SelectSingleNode("PdfPageOrientation");
            if(_pdfPageOrientation != null)
            {
                // Parsed the same way as the page size. Non-numeric text must name a member or
                // Enum.Parse throws.
                PdfPageOrientation = Enum.Parse<PdfPageOrientation>(_pdfPageOrientation.InnerText);
            }

            XmlNode _fileExportFormat = _rootNode.SelectSingleNode("FileExportFormat");
            if(_fileExportFormat != null)
            {
                // Holds the same value as the format read first, so the setter normally finds no
                // change and does not rewrite the HTML mode again.
                FileExportFormat = Enum.Parse<ExportFileFormat>(_fileExportFormat.InnerText);
            }

            XmlNode _htmlExportMode = _rootNode.SelectSingleNode("HTMLExportMode");
            if(_htmlExportMode != null)
            {
                // Read after the format because the format setter overwrites HTMLExportMode.
                // Loaded here, the saved mode wins.
                HTMLExportMode = Enum.Parse<HTMLExportMode>(_htmlExportMode.InnerText);
            }
            #endregion

            #region Settings

            XmlNode _promptOpenExportFile = _rootNode.SelectSingleNode("PromptOpenExportFile");
            if(_promptOpenExportFile != null)
            {
                // Stored with no format logic.
                PromptOpenExportFile = Convert.ToBoolean(_promptOpenExportFile.InnerText);
            }

            XmlNode _separateCsvFieldsSemicolon = _rootNode.SelectSingleNode("SeparateCsvFieldsSemicolon");
            if(_separateCsvFieldsSemicolon != null)
            {
                SeparateCsvFieldsSemicolon = Convert.ToBoolean(_separateCsvFieldsSemicolon.InnerText);
            }
            #endregion

            #region Folder Columns
            // Each C element needs both I, the checked state, and OI, the column option. An
            // element missing either is skipped, and an OI naming no column in the list changes
            // nothing. Columns are read after the format, so saved choices override the
            // all-checked state that XML sets.
            XmlNodeList? xmlNodes = _rootNode.SelectSingleNode("FolderPermissionsColumns")?.SelectNodes("C");
            if(xmlNodes is not null)
            {
                foreach(XmlNode? _column in xmlNodes)
                {
                    XmlNode? _isChecked = _column?.SelectSingleNode("I");
                    if(_isChecked is not null)
                    {
                        XmlNode? _columnEnum = _column?.SelectSingleNode("OI");
                        if(_columnEnum is not null)
                        {
                            // get the folder permissions enum value and assign correctly
                            FolderPermissionsColumnEnum columnEnum = (FolderPermissionsColumnEnum)Enum.Parse(typeof(FolderPermissionsColumnEnum), _columnEnum.InnerText);

                            // Find returns the first column with that option, or null when the
                            // list has none.
                            FolderPermissionsColumn? folderPermissionsColumn = FolderPermissionsColumns.Find(
                                delegate(FolderPermissionsColumn fce)
                                {
                                    return fce.FolderPermissionsColumnOption == columnEnum;
                                });

                            if(folderPermissionsColumn is not null)
                            {
                                // From here on the folder include getter tests these loaded states
                                // in its any-checked check.
                                folderPermissionsColumn.IsChecked = Convert.ToBoolean(_isChecked.InnerText);
                            }
                        }
                    }
                }
            }
            #endregion

            #region File Columns
            XmlNode? fileColumnsNode = _rootNode.SelectSingleNode("FilePermissionsColumns");
            if(fileColumnsNode is not null)
            {
                XmlNodeList xmlNodes2 = fileColumnsNode.SelectNodes("C");
                if(xmlNodes2 is not null)
                {
                    foreach(XmlNode? _column in xmlNodes2)
                    {
                        XmlNode? _isChecked = _column?.SelectSingleNode("I");
                        if(_isChecked is not null)
                        {
                            XmlNode? _columnEnum = _column?.SelectSingleNode("OI");
                            if(_columnEnum is not null)
                            {
                                // get the file permissions enum value and assign correctly
                                FilePermissionsColumnEnum columnEnum = Enum.Parse<FilePermissionsColumnEnum>(_columnEnum.InnerText);

                                // Enum.Parse throws on text that is neither numeric nor a member
                                // name, which ends the load with earlier settings applied.
                                FilePermissionsColumn? filePermissionsColumn = FilePermissionsColumns.Find(fce => fce.FilePermissionsColumnOption == columnEnum);

                                if(filePermissionsColumn is not null)
                                {
                                    filePermissionsColumn.IsChecked = Convert.ToBoolean(_isChecked.InnerText);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Share Columns
            XmlNode? shareColumnsNode = _rootNode.SelectSingleNode("SharePermissionsColumns");
            if(shareColumnsNode is not null)
            {
                // Uses the same layout and rules as the file columns, applied to the share column
                // list.
                XmlNodeList xmlNodes3 = shareColumnsNode.SelectNodes("C");
                if(xmlNodes3 is not null)
                {
                    foreach(XmlNode? _column in xmlNodes3)
                    {
                        XmlNode? _isChecked = _column?.SelectSingleNode("I");
                        if(_isChecked is not null)
                        {
                            XmlNode? _columnEnum = _column?.SelectSingleNode("OI");
                            if(_columnEnum is not null)
                            {
                                // get the share permissions enum value and assign correctly
                                SharePermissionsColumnEnum columnEnum = Enum.Parse<SharePermissionsColumnEnum>(_columnEnum.InnerText);

                                SharePermissionsColumn? sharePermissionsColumn = SharePermissionsColumns.Find(sce => sce.SharePermissionsColumnOption == columnEnum);

                                if(sharePermissionsColumn is not null)
                                {
                                    sharePermissionsColumn.IsChecked = Convert.ToBoolean(_isChecked.InnerText);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Owner Report Columns
            XmlNode? ownerColumnsNode = _rootNode.SelectSingleNode("OwnerReportColumns");
            if(ownerColumnsNode is not null)
            {
                // Uses the same layout and rules, applied to the owner column list that
                // IncludeOwnerData reads.
                XmlNodeList xmlNodes4 = ownerColumnsNode.SelectNodes("C");
                if(xmlNodes4 is not null)
                {
                    foreach(XmlNode? _column in xmlNodes4)
                    {
                        XmlNode? _isChecked = _column?.SelectSingleNode("I");
                        if(_isChecked is not null)
                        {
                            XmlNode? _columnEnum = _column?.SelectSingleNode("OI");
                            if(_columnEnum is not null)
                            {
                                // get the owner report enum value and assign correctly
                                OwnerReportColumnEnum columnEnum = (OwnerReportColumnEnum)Enum.Parse(typeof(OwnerReportColumnEnum), _columnEnum.InnerText);

                                OwnerReportColumn? ownerReportColumn = OwnerReportColumns.Find(
                                    delegate(OwnerReportColumn fce)
                                    {
                                        return fce.OwnerReportColumnEnumOption == columnEnum;
                                    });

                                if(ownerReportColumn is not null)
                                {
                                    ownerReportColumn.IsChecked = Convert.ToBoolean(_isChecked.InnerText);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Save an export configuration xml file
        /// </summary>
        /// <param name="configPath">prompt for a file if empty</param>
        public void SaveExportConfigSafely(string configPath)
        {
            // Mirrors LoadExportConfigSafely: an error becomes a prefixed exception with the
            // original inside, sent to the messenger.
            try
            {
                SaveExportConfigFile(configPath);
            }
            catch(Exception ex)
            {
                WeakReferenceMessenger.Default.Send(new Exception("Failed to save export config: " + ex.Message, ex));
            }
        }

        /// <summary>
        /// Save an export configuration xml file
        /// </summary>
        /// <param name="configPath">prompt for a file if empty</param>
        public void SaveExportConfigFile(string configPath)
        {
            // prompt for a path
            if(string.IsNullOrEmpty(configPath))
            {
                // Only reached with a null or empty path. The suggested file name matches the name
                // of the options element written below.
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "Utility.Output";
                saveFileDialog.DefaultExt = ".xml";
                saveFileDialog.Filter = CoreStd.Utility.GlobalStrings.XmlFileFilter;
                Nullable<bool> result = saveFileDialog.ShowDialog();

                if(result.GetValueOrDefault())
                {
                    if(!string.IsNullOrEmpty(saveFileDialog.FileName))
                    {
                        configPath = saveFileDialog.FileName;
                    }
                }
            }

            // A dismissed dialog leaves the path empty and nothing is written.
            if(string.IsNullOrEmpty(configPath))
            {
                return;
            }

            XmlWriterSettings _settings = new XmlWriterSettings();
            // Indentation puts each element on its own line, so the file stays readable when
            // opened as text.
            _settings.Indent = true;

            // FileMode.Create replaces an existing file, so saving over the default config
            // discards its old content.
            using(FileStream fs = new FileStream(configPath, FileMode.Create))
            using(XmlWriter writer = XmlWriter.Create(fs, _settings))
            {
                // xml declaration
                writer.WriteStartDocument();
                // root node
                writer.WriteStartElement("Configuration");

                // version element
                writer.WriteElementString("Version", Assembly.GetExecutingAssembly().GetName().Version?.ToString());

                // export configuration xml
                writer.WriteStartElement("Utility.Output");

                // Each value written is the effective getter value, not the stored choice. Saving
                // with CSV selected writes false for file, owner and share data whatever the user
                // chose.
                writer.WriteElementBool("IncludeNestedMemberData", IncludeNestedMemberData);
                writer.WriteElementBool("IncludeEmptyGroups", IncludeEmptyGroups);
                writer.WriteElementBool("IncludeEventLogData", IncludeEventLogData);
                writer.WriteElementBool("IncludeOwnerData", IncludeOwnerData);
                writer.WriteElementBool("IncludeFilePermissionsData", IncludeFilePermissionsData);
                writer.WriteElementBool("IncludeFilePermissionsDiffData", IncludeFilePermissionsDiffData);
                writer.WriteElementBool("IncludeOverexposedFilePermissions", IncludeOverexposedFilePermissions);
                writer.WriteElementBool("IncludeFolderData", IncludeFolderData);
                writer.WriteElementBool("IncludeSharePermissionsData", IncludeSharePermissionsData);
                // Written as the format-derived value, true for any format but CSV, since the
                // property keeps no choice of its own.
                writer.WriteElementBool("IncludeStatsData", IncludeStatsData);
                writer.WriteElementBool("IncludeFolderStatsData", IncludeFolderStatsData);
                writer.WriteElementBool("IncludeFileStatsData", IncludeFileStatsData);
                writer.WriteElementBool("IncludeShareStatsData", IncludeShareStatsData);
                writer.WriteElementBool("IncludePrincipalsReport", IncludePrincipalsReport);
                writer.WriteElementBool("IncludePrincipalDetails", IncludePrincipalDetails);
                writer.WriteElementBool("IncludeGroupMembers", IncludeGroupMembers);
                writer.WriteElementBool("IncludeMemberOf", IncludeMemberOf);
                writer.WriteElementBool("IncludePrincipalStatistics", IncludePrincipalStatistics);
                writer.WriteElementBool("IncludePermissionsTableGroupMembers", IncludePermissionsTableGroupMembers);
                writer.WriteElementBool("IncludeSummarySheet", IncludeSummarySheet);

                // Enums are written as integer values and read back with Enum.Parse, so
                // renumbering a member changes how saved files load.
                writer.WriteElementInt("PdfPageSize", (int)PdfPageSize);

                writer.WriteElementInt("PdfPageOrientation", (int)PdfPageOrientation);

                // Written after the include flags, but LoadExportConfigFile reads it before them
                // so the guarded setters are judged against it.
                writer.WriteElementInt("FileExportFormat", (int)FileExportFormat);

                writer.WriteElementInt("HTMLExportMode", (int)HTMLExportMode);

                writer.WriteElementBool("PromptOpenExportFile", PromptOpenExportFile);

                writer.WriteElementBool("SeparateCsvFieldsSemicolon", SeparateCsvFieldsSemicolon);

                // Column lists are written last. The loader also reads them after the format, so
                // their saved checked states survive an XML format.
                WriteColumns(writer, "FolderPermissionsColumns", FolderPermissionsColumns);
                WriteColumns(writer, "FilePermissionsColumns", FilePermissionsColumns);
                WriteColumns(writer, "SharePermissionsColumns", SharePermissionsColumns);
                WriteColumns(writer, "OwnerReportColumns", OwnerReportColumns);

                // close out
                writer.WriteEndElement();
                // WriteEndDocument closes the still open Configuration element before the writer
                // and stream are disposed.
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Write columns
        /// </summary>
        /// <param name="writer">writer</param>
        /// <param name="columnName">column name</param>
        /// <param name="columnCollection">column collection</param>
        private static void WriteColumns(XmlWriter writer, string columnName, IEnumerable<ReportColumn> columnCollection)
        {
            writer.WriteStartElement(columnName);
            foreach(ReportColumn column in columnCollection)
            {
                writer.WriteStartElement("C");
                writer.WriteElementString("D", column.ColumnDescription);
                writer.WriteElementInt("OI", column.ColumnOptionAsInt);
                writer.WriteElementBool("I", column.IsChecked);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Export report async
        /// </summary>
        /// <param name="filePath">output file path</param>
        /// <returns><see cref="Task"/></returns>
        private async Task ExportReportAsync(string filePath)
        {
            // columns
            IEnumerable<FolderPermissionsColumn> folderColumns = FolderPermissionsColumns.Where(v => v.IsChecked);
            // Only the checked columns of each list go to the exporter.
            IEnumerable<FilePermissionsColumn> fileColumns = FilePermissionsColumns.Where(v => v.IsChecked);
            IEnumerable<SharePermissionsColumn> shareColumns = SharePermissionsColumns.Where(v => v.IsChecked);
            IEnumerable<OwnerReportColumn> ownerColumns = OwnerReportColumns.Where(v => v.IsChecked);

            // Stored in a field before the try block so IsCancelled, CancelExport and
            // RequestCancel reach this exporter while it runs. It replaces any exporter from an
            // earlier export.
            _exportESI = new ReportExporter(folderColumns, fileColumns, shareColumns, ownerColumns);

            try
            {
                // Progress state is reset before each run so a new export does not start from the
                // values the last one left behind.
                IsExporting = true;
                ExportProgressValue = 0;
                ExportProgressText = string.Empty;
                IsExportProgressIndeterminate = false;

                // Progress<T> captures the synchronization context current at creation, here the
                // caller's. The callback therefore sets these bound properties there, not on the
                // worker thread.
                IProgress<ExportProgressInfo> progress = new Progress<ExportProgressInfo>(update =>
                {
                    ExportProgressValue = update.ProgressPercent;
                    IsExportProgressIndeterminate = update.IsIndeterminate;
                    // With text "Reading" at 40 percent the caption is "Reading - 40%", and empty
                    // text at 40 gives "40%". An indeterminate update shows its text alone while
                    // the display value holds at 50.
                    ExportProgressText = !update.IsIndeterminate
                                             ? (!string.IsNullOrEmpty(update.ProgressText)
                                                    ? $"{update.ProgressText} - {update.ProgressPercent}%"
                                                    : $"{update.ProgressPercent}%")
                                             : update.ProgressText;
                });

                // Task.Run keeps the export off the calling thread. The argument values are the
                // effective getters, read when the worker starts the call.
                await Task.Run(() => _exportESI.ExportReport(filePath, FileExportFormat, IncludeFolderData, IncludeOwnerData, IncludeFilePermissionsData, IncludeFilePermissionsDiffData, IncludeOverexposedFilePermissions, IncludeSharePermissionsData, HTMLExportMode, PdfPageSize, PdfPageOrientation, IncludeEventLogData, IncludeNestedMemberData, SeparateCsvFieldsSemicolon, IncludeEmptyGroups, IncludeStatsData, IncludeFolderStatsData, IncludeFileStatsData, IncludeShareStatsData, IncludePrincipalsReport, IncludePrincipalDetails, IncludeGroupMembers, IncludeMemberOf, IncludePrincipalStatistics, IncludePermissionsTableGroupMembers, IncludeSummarySheet, progress));

                // let the user know that it's completed
                WeakReferenceMessenger.Default.Send(new OpenFileRequestMessage(CommonStrings.ExportCompleted, new Action<bool>(v =>
                {
                    // The callback receives the bool sent back by the message receiver. True opens
                    // the exported file, and a failure to open is forwarded to the messenger
                    // instead of thrown.
                    if(v)
                    {
                        try
                        {
                            PathHelper.OpenPath(filePath);
                        }
                        catch(Exception ex)
                        {
                            WeakReferenceMessenger.Default.Send(ex);
                        }
                    }
                }), this));
            }
            catch(Exception ex)
            {
                // A failed export is forwarded here, and in that case the completion message above
                // is not sent.
                WeakReferenceMessenger.Default.Send(ex);
            }
            finally
            {
                // Runs on success, failure and cancellation alike.
                IsExporting = false;
                // The cancelled status message needs both the exporter reporting cancellation and
                // the flag set by RequestCancel. The flag is reset only when the exporter reports
                // cancellation.
                if(IsCancelled)
                {
                    if(_exportCancelled)
                    {
                        WeakReferenceMessenger.Default.Send(new ExportStatusMessage(this, CommonStrings.ExportCancelled));
                    }

                    _exportCancelled = false;
                }
            }
        }

        /// <summary>
        /// Load default configuration
        /// </summary>
        private void LoadDefaultConfig()
        {
            string filePath = GetDefaultExportConfigPath();
            // Without a saved default file, the constructor's built-in defaults stay in place.
            if(PathCommon.GetFileExistsLong(filePath))
            {
                LoadExportConfigFile(filePath);
            }
        }

        /// <summary>
        /// Save default configuration file
        /// </summary>
        private void SaveDefaultConfigFile()
        {
            // Overwrites the default file that the constructor loads, through the same writer used
            // for user-chosen paths.
            SaveExportConfigFile(GetDefaultExportConfigPath());
        }

        #endregion

        #region Private Members

        //export progress text
        private string _exportProgressText = string.Empty;

        /// <summary>
        /// Include folder data
        /// </summary>
        private bool _includeFolderData;

        /// <summary>
        /// Include folder permissions data
        /// </summary>
        private bool _includeFilePermissionsData;

        /// <summary>
        /// Include Empty Groups
        /// </summary>
        private bool _includeEmptyGroups;

        /// <summary>
        /// Include Nested Member Data
        /// </summary>
        private bool _includeNestedMemberData;

        /// <summary>
        /// Include Eventlog Data
        /// </summary>
        private bool _includeEventLogData;

        /// <summary>
        /// Include Owner Data
        /// </summary>
        private bool _includeOwnerData;

        /// <summary>
        /// Include Share Permissions Data
        /// </summary>
        private bool _includeSharePermissionsData;

        /// <summary>
        /// Include Principals Report
        /// </summary>
        private bool _includePrincipalsReport;

        /// <summary>
        /// Export cancel was requested
        /// </summary>
        private bool _exportCancelled;

        /// <summary>
        /// Report exporter
        /// </summary>
        private ReportExporter? _exportESI;

        #endregion
    }
}
