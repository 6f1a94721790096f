/*
 * Backs an export dialog. It holds the report export options (output format, which report sections
 * to include, HTML layout, CSV separator) and four column lists, runs the export, and saves or
 * loads those options as XML. Most Include* getters combine a stored flag with the current
 * FileExportFormat, so the value the UI and the exporter read can differ from the value last set.
 * Several of their setters also ignore changes while the format is CSV or XML. ExportCommand
 * checks the license for non-HTML formats and asks for a target path; ExportAsync then runs the
 * exporter on a worker thread and reports success and errors through WeakReferenceMessenger. The
 * constructor sets defaults, then loads any default preferences file over them through LoadConfig.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;
using Microsoft.Win32;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace Permissions.Views
{
    /// <summary>
    /// View model for the export options. Its state is read back in three places: by the bindings,
    /// by SaveConfig (which writes the effective getter values) and by ExportAsync (which passes
    /// them to the exporter).
    /// </summary>
    public sealed class ExportViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced by a new instance on every export. It stays in the field after the export so
        /// ReloadExporter can cancel it and the finally block in ExportAsync can query it.
        /// </summary>
        private ReportExporter exporter;
        /// <summary>
        /// Backing field for FileExportFormat. Nearly every Include* getter and *Enabled getter
        /// reads it, so changing it changes what those properties return.
        /// </summary>
        private ReportExporter . ExportFileFormat fileExportFormat;
        private HtmlReportExporter . HTMLExportMode htmlExportMode;
        /// <summary>
        /// These flags hold the user's last choice only. The matching public getters may override
        /// them depending on the format and on whether column lists are empty.
        /// </summary>
        private bool includeEventLogData;
        private bool includeFilePermissionsData;
        private bool includeFilePermissionsDiffData;
        private bool includeFolderData;
        private bool includeMemberData;
        private bool includeNestedMemberData;
        private bool includeEmptyGroups;
        private bool includeOwnerData;
        private bool includeSharePermissionsData;
        private bool isExporting;
        private bool promptOpenExportFile;
        private bool separateCsvFieldsSemicolon;
        private int selectedTabIndex;
        /// <summary>
        /// The folder, file and share lists are created once in the constructor and are never
        /// reassigned. The owner list below is settable. LoadConfig and the XML branch of the
        /// FileExportFormat setter change IsChecked on the existing items.
        /// </summary>
        private readonly List<FolderPermissionsColumn> folderPermissionsColumns;
        private readonly List<FilePermissionsColumn> filePermissionsColumns;
        private readonly List<SharePermissionsColumn> sharePermissionsColumns;
        private List<OwnerReportColumn> ownerReportColumns;
        private AsyncRelayCommand exportCommand;
        private RelayCommand helpCommand;
        private RelayCommand chooseFolderColumnsCommand;
        private RelayCommand chooseFileColumnsCommand;
        private RelayCommand editHtmlStyleCommand;
        private RelayCommand<string> saveExportConfigCommand;
        private RelayCommand<string> loadExportConfigCommand;

        /// <summary>
        /// Order matters here: the flags are set first, then the column lists are built, then the
        /// format is chosen. LoadDefaultConfig runs only after the commands and columns exist,
        /// because LoadConfig looks columns up in these lists.
        /// </summary>
        public ExportViewModel()
        {
            PromptOpenExportFile = true;
            IncludeMemberData = true;
            IncludeNestedMemberData = true;
            IncludeEmptyGroups = false;
            IncludeOwnerData = true;
            IncludeFilePermissionsData = true;
            IncludeFilePermissionsDiffData = true;
            IncludeFolderData = true;
            IncludeSharePermissionsData = true;
            IncludeEventLogData = true;
            SeparateCsvFieldsSemicolon = false;
            
            // Must run before LoadDefaultConfig, whose column sections call Find on these lists.
            folderPermissionsColumns = FolderPermissionsColumn.CreateColumns ();
            filePermissionsColumns = FilePermissionsColumn.CreateColumns ();
            sharePermissionsColumns = SharePermissionsColumn . CreateColumns ();
            OwnerReportColumns = OwnerReportColumn . CreateColumns ();
            
            FileExportFormat = ReportExporter . ExportFileFormat . Html;
            HTMLExportMode = HtmlReportExporter . HTMLExportMode . Tree;

            // Export flow: license check for formats other than HTML, then the save-file prompt,
            // then ExportAsync. Any exception is sent as a message rather than thrown out of the
            // command.
            ExportCommand = new AsyncRelayCommand ( async ( ) =>
            {
                // HTML is the only format that skips the license check.
                if ( FileExportFormat != ReportExporter . ExportFileFormat . Html )
                {
                    try
                    {
                        // non-HTML export formats require a premium license
                        LicenseChecks . EnsureLicensed ( StringTable . Get ( -1439017049 ), GlobalSettings . Instance . License );
                    }
                    catch ( LicenseException )
                    {
                        // The license message needs an owner window. Without a main window the
                        // command returns without exporting and shows nothing.
                        if ( Application . Current . MainWindow != null )
                        {
                            LicenseChecks . ShowMessage ( Application . Current . MainWindow, StringTable . Get ( -1439017072 ) + GlobalStrings . ApplicationName + StringTable . Get ( -1439017073 ) );
                        }

                        // Ends the command before the save prompt, so an unlicensed format never
                        // reaches ExportAsync.
                        return;
                    }
                }

                try
                {
                    // A null or empty path is treated as cancelling the export, and the command
                    // returns without calling ExportAsync.
                    var exportFilePath = ReportExporter . PromptSaveFile ( FileExportFormat );

                    if ( string . IsNullOrEmpty ( exportFilePath ) )
                    {
                        return;
                    }
                    
                    await ExportAsync ( exportFilePath );
                }
                catch ( Exception ex )
                {
                    // Errors from the prompt or the export are published as Exception messages for
                    // any registered recipient to show.
                    WeakReferenceMessenger . Default . Send ( ex );
                }
            } ) ;

            // OpenHelp is static, so the command needs no instance state.
            HelpCommand = new RelayCommand ( OpenHelp );

            ChooseFolderColumnsCommand = new RelayCommand ( SelectFolderColumnsTab ) ;
            ChooseFileColumnsCommand = new RelayCommand ( ( ) =>
            {
                // Index 2 is the tab this command selects. SelectFolderColumnsTab selects index 1
                // in the same way.
                SelectedTabIndex = 2;
            } ) ;
            // The parameter is the target path. A null or empty parameter makes SaveConfig show a
            // save dialog.
            SaveExportConfigCommand = new RelayCommand<string> ( e =>
            {
                try
                {
                    SaveConfig ( e ) ;
                }
                catch ( Exception ex )
                {
                    // Wraps the error so the message recipient gets a prefixed text while the
                    // original exception stays available as InnerException.
                    WeakReferenceMessenger . Default . Send ( new Exception ( "Error occurred while exporting config:\n" + ex . Message, ex ) ) ;
                }
            } ) ;

            // Goes through LoadConfigSafely so load errors become messages, the same pattern the
            // save command uses.
            LoadExportConfigCommand = new RelayCommand<string> ( LoadConfigSafely ) ;

            EditHtmlStyleCommand = new RelayCommand ( ( ) =>
            {
                try
                {
                    // Opens the application's template path with PathHelper.OpenPath. Failures are
                    // sent as messages.
                    PathHelper . OpenPath ( PathHelper . GetAppTemplatePath () ) ;
                }
                catch ( Exception ex )
                {
                    WeakReferenceMessenger . Default . Send ( ex ) ;
                }
            } ) ;

            // look for default export prefs saved from the command line (without /go)
            LanguageUtils . IgnoreErrors ( LoadDefaultConfig ) ;

            // Set last so the dialog starts on the first tab even if loading the defaults touched
            // the index.
            SelectedTabIndex = 0;
        }
        
        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                selectedTabIndex = value;

                OnPropertyChanged ( nameof ( SelectedTabIndex ) ) ;
            }
        }

        /// <summary>
        /// Set only by ExportAsync, true while an export runs and false again in its finally block.
        /// </summary>
        public bool IsExporting
        {
            get => isExporting;

            set
            {
                if ( isExporting != value )
                {
                    isExporting = value;

                    OnPropertyChanged ( nameof ( IsExporting ) ) ;
                }
            }
        }
        /// <summary>
        /// Column choosers are disabled for XML because the FileExportFormat setter checks every
        /// column when XML is selected. For other formats they follow the matching Include* getter.
        /// </summary>
        public bool IsFolderPermissionsColumnChooserEnabled => FileExportFormat != ReportExporter . ExportFileFormat . Xml && IncludeFolderData ;
        public bool IsFilePermissionsColumnChooserEnabled => FileExportFormat != ReportExporter . ExportFileFormat . Xml && IncludeFilePermissionsData ;
        public bool IsSharePermissionsColumnChooserEnabled => FileExportFormat != ReportExporter . ExportFileFormat . Xml && IncludeSharePermissionsData ;
        public bool IsOwnerReportColumnChooserEnabled => FileExportFormat != ReportExporter . ExportFileFormat . Xml && IncludeOwnerData ;
        public List <FolderPermissionsColumn> FolderPermissionsColumns => folderPermissionsColumns;
        public List <FilePermissionsColumn> FilePermissionsColumns => filePermissionsColumns;
        public List <SharePermissionsColumn> SharePermissionsColumns => sharePermissionsColumns;
        public List <OwnerReportColumn> OwnerReportColumns { get => ownerReportColumns; set => ownerReportColumns = value; }
        /// <summary>
        /// False for CSV and XML. The setters of IncludeFolderData, IncludeFilePermissionsData,
        /// IncludeFilePermissionsDiffData, IncludeOwnerData and IncludeSharePermissionsData ignore
        /// changes while this is false.
        /// </summary>
        public bool IncludeReportOptionEnabled => FileExportFormat != ReportExporter . ExportFileFormat . Csv && FileExportFormat != ReportExporter . ExportFileFormat . Xml;
        /// <summary>
        /// Group members, and the event log option below, are offered only for HTML, PDF and Excel.
        /// </summary>
        public bool IncludeGroupMembersOptionEnabled => FileExportFormat == ReportExporter . ExportFileFormat . Html  || FileExportFormat == ReportExporter . ExportFileFormat . Pdf  || FileExportFormat == ReportExporter . ExportFileFormat . Excel ;
        /// <summary>
        /// Nested members can be chosen only when group members are both offered and included.
        /// </summary>
        public bool IncludeNestedGroupMembersOptionEnabled => IncludeGroupMembersOptionEnabled && IncludeMemberData;
        public bool IncludeEventLogOptionEnabled => FileExportFormat == ReportExporter . ExportFileFormat . Html  || FileExportFormat == ReportExporter . ExportFileFormat . Pdf  || FileExportFormat == ReportExporter . ExportFileFormat . Excel ;
        /// <summary>
        /// The folder data type choice applies only to HTML output with folder data included.
        /// </summary>
        public bool FolderDataTypeSelectionEnabled => IncludeFolderData && FileExportFormat == ReportExporter . ExportFileFormat . Html ;
        /// <summary>
        /// The diff option needs both a format that allows report options and file permissions data
        /// included.
        /// </summary>
        public bool FilePermissionsDiffDataSelectionEnabled => IncludeReportOptionEnabled && IncludeFilePermissionsData ;

        public bool SeparateCsvFieldsSemicolon
        {
            get => separateCsvFieldsSemicolon;

            set
            {
                if ( separateCsvFieldsSemicolon != value )
                {
                    separateCsvFieldsSemicolon = value;

                    OnPropertyChanged ( nameof ( SeparateCsvFieldsSemicolon ) ) ;
                }
            }
        }

        public bool PromptOpenExportFile
        {
            get => promptOpenExportFile;

            set
            {
                if ( promptOpenExportFile != value )
                {
                    promptOpenExportFile = value;

                    OnPropertyChanged ( nameof ( PromptOpenExportFile ) ) ;
                }
            }
        }
        
        /// <summary>
        /// Effective folder flag. XML and CSV force it on, other formats use the stored flag, and
        /// any format gives false when FilePermissionsColumns is empty. Example: Csv with
        /// includeFolderData false and a non-empty file column list gives true.
        /// </summary>
        public bool IncludeFolderData
        {
            get => ( FileExportFormat == ReportExporter . ExportFileFormat . Xml || FileExportFormat == ReportExporter . ExportFileFormat . Csv || includeFolderData ) && FilePermissionsColumns . Count > 0;
            
            set
            {
                // Ignored for CSV and XML, so a stored value survives switching to those formats
                // and back.
                if ( includeFolderData != value && IncludeReportOptionEnabled )
                {
                    includeFolderData = value;

                    OnPropertyChanged ( nameof ( IncludeFolderData ) ) ;
                    OnPropertyChanged ( nameof ( IsFolderPermissionsColumnChooserEnabled ) ) ;
                    OnPropertyChanged ( nameof ( FolderDataTypeSelectionEnabled ) ) ;
                }
            }
        }
        public bool IncludeFilePermissionsData
        {
            // CSV always gives false and XML always gives true. Other formats use the stored flag.
            // An empty file column list gives false in every case.
            get => FileExportFormat != ReportExporter . ExportFileFormat . Csv && ( FileExportFormat == ReportExporter . ExportFileFormat . Xml || includeFilePermissionsData ) && FilePermissionsColumns . Count > 0;
            
            set
            {
                if ( includeFilePermissionsData != value && IncludeReportOptionEnabled )
                {
                    includeFilePermissionsData = value;

                    OnPropertyChanged ( nameof ( IncludeFilePermissionsData ) ) ;
                    OnPropertyChanged ( nameof ( IsFilePermissionsColumnChooserEnabled ) ) ;
                    // The property name for this notification comes from the string table, not
                    // from nameof.
                    OnPropertyChanged ( StringTable . Get ( -1439018907 ) ) ;
                    // The diff getter depends on this flag, so its binding is refreshed as well.
                    OnPropertyChanged ( nameof ( IncludeFilePermissionsDiffData ) ) ;
                }
            }
        }
        public bool IncludeFilePermissionsDiffData
        {
            // Both file permissions data and the stored diff flag must be true. Because
            // IncludeFilePermissionsData is false for CSV, the diff is false for CSV too.
            get => IncludeFilePermissionsData && includeFilePermissionsDiffData && FilePermissionsColumns . Count > 0;

            set
            {
                if ( includeFilePermissionsDiffData != value && IncludeReportOptionEnabled )
                {
                    includeFilePermissionsDiffData = value;

                    OnPropertyChanged ( nameof ( IncludeFilePermissionsDiffData ) ) ;
                }
            }
        }
        public bool IncludeEmptyGroups
        {
            // Requires members to be included. XML then forces true; Excel, HTML and PDF use the
            // stored flag. Example: Xml with includeEmptyGroups false still returns true.
            get => IncludeMemberData && ( FileExportFormat == ReportExporter . ExportFileFormat . Xml || FileExportFormat == ReportExporter . ExportFileFormat . Excel && includeEmptyGroups || FileExportFormat == ReportExporter . ExportFileFormat . Html && includeEmptyGroups || FileExportFormat == ReportExporter . ExportFileFormat . Pdf && includeEmptyGroups );
            
            set
            {
                if ( includeEmptyGroups != value )
                {
                    includeEmptyGroups = value;

                    OnPropertyChanged ( nameof ( IncludeEmptyGroups ) ) ;
                }
            }
        }
        public bool IncludeNestedMemberData
        {
            // Same pattern as IncludeEmptyGroups: members must be included, XML forces true, and
            // Excel, HTML and PDF use the stored flag.
            get => IncludeMemberData && ( FileExportFormat == ReportExporter . ExportFileFormat . Xml || FileExportFormat == ReportExporter . ExportFileFormat . Excel && includeNestedMemberData || FileExportFormat == ReportExporter . ExportFileFormat . Html && includeNestedMemberData || FileExportFormat == ReportExporter . ExportFileFormat . Pdf && includeNestedMemberData );
            
            set
            {
                if ( includeNestedMemberData != value )
                {
                    includeNestedMemberData = value;

                    OnPropertyChanged ( nameof ( IncludeNestedMemberData ) ) ;
                }
            }
        }
        /// <summary>
        /// The setter also refreshes the nested, empty-groups and option-enabled bindings, because
        /// all three getters read this property.
        /// </summary>
        public bool IncludeMemberData
        {
            // && binds tighter than ||, so this reads as Xml, or any of Excel/Html/Pdf together
            // with the stored flag. CSV therefore always gives false, whatever was stored.
            get => FileExportFormat == ReportExporter . ExportFileFormat . Xml || FileExportFormat == ReportExporter . ExportFileFormat . Excel && includeMemberData || FileExportFormat == ReportExporter . ExportFileFormat . Html && includeMemberData || FileExportFormat == ReportExporter . ExportFileFormat . Pdf && includeMemberData;
            
            set
            {
                if ( includeMemberData != value )
                {
                    includeMemberData = value;

                    OnPropertyChanged ( nameof ( IncludeMemberData ) ) ;
                    OnPropertyChanged ( nameof ( IncludeNestedMemberData ) ) ;
                    OnPropertyChanged ( nameof ( IncludeEmptyGroups ) ) ;
                    OnPropertyChanged ( nameof ( IncludeNestedGroupMembersOptionEnabled ) ) ;
                }
            }
        }
        public bool IncludeEventLogData
        {
            // Same shape as IncludeMemberData: always true for XML, the stored flag for Excel,
            // HTML and PDF, and false for any other format.
            get => FileExportFormat == ReportExporter . ExportFileFormat . Xml || FileExportFormat == ReportExporter . ExportFileFormat . Excel && includeEventLogData || FileExportFormat == ReportExporter . ExportFileFormat . Html && includeEventLogData || FileExportFormat == ReportExporter . ExportFileFormat . Pdf && includeEventLogData;
            
            set
            {
                if ( includeEventLogData != value )
                {
                    includeEventLogData = value;

                    OnPropertyChanged ( nameof ( IncludeEventLogData ) ) ;
                }
            }
        }
        public bool IncludeOwnerData
        {
            // False for CSV and true for XML. Other formats use the stored flag. An empty owner
            // column list gives false in every case.
            get => FileExportFormat != ReportExporter . ExportFileFormat . Csv && ( FileExportFormat == ReportExporter . ExportFileFormat . Xml || includeOwnerData ) && OwnerReportColumns . Count > 0;
            
            set
            {
                if ( includeOwnerData != value && IncludeReportOptionEnabled )
                {
                    includeOwnerData = value;

                    OnPropertyChanged ( nameof ( IncludeOwnerData ) ) ;
                }
            }
        }
        public bool IncludeSharePermissionsData
        {
            // Same rule as IncludeOwnerData, but checked against the share column list.
            get => FileExportFormat != ReportExporter . ExportFileFormat . Csv && ( FileExportFormat == ReportExporter . ExportFileFormat . Xml || includeSharePermissionsData ) && SharePermissionsColumns . Count > 0;
            
            set
            {
                if ( includeSharePermissionsData != value && IncludeReportOptionEnabled )
                {
                    includeSharePermissionsData = value;

                    OnPropertyChanged ( nameof ( IncludeSharePermissionsData ) ) ;
                }
            }
        }
        public HtmlReportExporter . HTMLExportMode HTMLExportMode
        {
            get => htmlExportMode;
            
            set
            {
                if ( htmlExportMode != value )
                {
                    htmlExportMode = value;

                    OnPropertyChanged ( nameof ( HTMLExportMode ) ) ;
                }
            }
        }
        /// <summary>
        /// Changing the format resets the HTML mode: Tabbed for Html, Tree for anything else. For
        /// XML it also checks every column, so an HTML mode or column selection chosen earlier is
        /// lost.
        /// </summary>
        public ReportExporter . ExportFileFormat FileExportFormat
        {
            get => fileExportFormat;

            set
            {
                if ( fileExportFormat != value )
                {
                    fileExportFormat = value;

                    // Example: switching from Pdf to Html sets Tabbed; switching back to Pdf sets
                    // Tree.
                    HTMLExportMode = fileExportFormat == ReportExporter . ExportFileFormat . Html ? HtmlReportExporter . HTMLExportMode . Tabbed : HtmlReportExporter . HTMLExportMode . Tree;

                    if ( fileExportFormat == ReportExporter . ExportFileFormat . Xml )
                    {
                        HTMLExportMode = HtmlReportExporter . HTMLExportMode . Tree;

                        // if xml is selected, just go ahead and select all the columns to be safe
                        foreach ( var t in FolderPermissionsColumns )
                        {
                            t . IsChecked = true;
                        }

                        foreach ( var t in FilePermissionsColumns )
                        {
                            t . IsChecked = true;
                        }

                        foreach ( var t in SharePermissionsColumns )
                        {
                            t . IsChecked = true;
                        }

                        foreach ( var t in OwnerReportColumns )
                        {
                            t . IsChecked = true;
                        }
                    }
                    
                    // The setter raises no per-property notifications for the many getters that
                    // read the format, so any refresh of those bindings is left to Rebind.
                    Rebind () ;
                }
            }
        }
        public AsyncRelayCommand ExportCommand { get => exportCommand; set => exportCommand = value; }
        public RelayCommand HelpCommand { get => helpCommand; set => helpCommand = value; }
        public RelayCommand ChooseFolderColumnsCommand { get => chooseFolderColumnsCommand; set => chooseFolderColumnsCommand = value; }
        public RelayCommand ChooseFileColumnsCommand { get => chooseFileColumnsCommand; set => chooseFileColumnsCommand = value; }
        public RelayCommand EditHtmlStyleCommand { get => editHtmlStyleCommand; set => editHtmlStyleCommand = value; }
        public RelayCommand<string> SaveExportConfigCommand { get => saveExportConfigCommand; set => saveExportConfigCommand = value; }
        public RelayCommand<string> LoadExportConfigCommand { get => loadExportConfigCommand; set => loadExportConfigCommand = value; }
        /// <summary>
        /// Saves the current options to the default preferences file through
        /// LanguageUtils.IgnoreErrors. The constructor later reads that file through
        /// LoadDefaultConfig.
        /// </summary>
        public void SaveDefaultConfigSafely ()
        {
            LanguageUtils . IgnoreErrors ( SaveDefaultConfig ) ;
        }
        public static void OpenHelp ()
        {
            // The help topic key comes from the string table.
            HelpLauncher . Open ( StringTable . Get ( -1439018306 ) ) ;
        }
        public void ReloadExporter ()
        {
            // The null check covers the case where no export has started yet, because exporter is
            // assigned only in ExportAsync.
            exporter?.Cancel ();
        }
        private static string GetDefaultExportPreferencesFile ()
        {
            // Fixed file name inside the folder returned by PathCommon.GetAppDataFolderPath.
            // SaveDefaultConfig and LoadDefaultConfig both use this path.
            return Path . Combine ( PathCommon . GetAppDataFolderPath ( true, null ) , "default_export_preferences.xml" ) ;
        }
        /// <summary>
        /// Turns any exception from LoadConfig, such as a parse or file error, into a messenger
        /// message. Options already applied before the error stay applied.
        /// </summary>
        public void LoadConfigSafely ( string e )
        {
            try
            {
                LoadConfig ( e );
            }
            catch ( Exception ex )
            {
                WeakReferenceMessenger . Default . Send ( new Exception ( $"Error occurred while loading config:\n{ex.Message}", ex ) ) ;
            }
        }
        /// <summary>
        /// Reads the XML written by SaveConfig and applies each option node through its public
        /// setter. Missing nodes leave the current values alone. A malformed value throws partway
        /// through, so earlier options stay applied.
        /// </summary>
        public void LoadConfig ( string e )
        {
            // A null or empty path opens a file dialog. Cancelling it leaves the path empty, and
            // the method returns at the check below.
            if ( string . IsNullOrEmpty ( e ) )
            {
                var showdlg = new OpenFileDialog () { DefaultExt = ".xml", Filter = GlobalStrings . XmlFileFilter };
                
                if ( showdlg . ShowDialog () . GetValueOrDefault () && !string . IsNullOrEmpty ( showdlg . FileName ) )
                {
                    e = showdlg . FileName;
                }
            }

            if ( string . IsNullOrEmpty (e ) )
            {
                return;
            }

            // A null XmlResolver stops the document from resolving external resources such as DTDs
            // while it loads.
            var doc = new XmlDocument { XmlResolver = null };

            doc . Load ( e );

            // Expects the root and ExportOptions element names that SaveConfig writes. A file with
            // other names loads nothing and returns without error.
            var exportPrefsNode = doc . SelectSingleNode ( "PermissionsReporter_Export_Preferences" ) ?. SelectSingleNode ( "ExportOptions" );

            if ( exportPrefsNode == null )
            {
                return;
            }

            // The saved format is applied before the flags, so their setter guards act on it.
            var savedFormatNode = exportPrefsNode . SelectSingleNode ( nameof ( FileExportFormat ) );

            if ( savedFormatNode != null )
            {
                // SaveConfig writes the format as an int. Enum.Parse accepts the numeric text as
                // well as member names, so "2" becomes the member whose value is 2.
                FileExportFormat = ( ReportExporter . ExportFileFormat ) Enum . Parse ( typeof ( ReportExporter . ExportFileFormat ), savedFormatNode . InnerText );
            }

            var includeMemberNode = exportPrefsNode . SelectSingleNode ( nameof ( IncludeMemberData ) );
            
            if ( includeMemberNode != null )
            {
                // Convert.ToBoolean accepts only "true" or "false", ignoring case. Any other text
                // throws a FormatException, which stops the rest of the load.
                IncludeMemberData = Convert . ToBoolean ( includeMemberNode . InnerText );
            }

            var includeNestedMemberNode = exportPrefsNode . SelectSingleNode ( nameof ( IncludeNestedMemberData ) );

            if ( includeNestedMemberNode != null )
            {
                IncludeNestedMemberData = Convert . ToBoolean ( includeNestedMemberNode . InnerText );
            }

            var includeEmptyGroupsNode = exportPrefsNode . SelectSingleNode ( nameof ( IncludeEmptyGroups ) );

            if ( includeEmptyGroupsNode != null )
            {
                IncludeEmptyGroups = Convert . ToBoolean ( includeEmptyGroupsNode . InnerText );
            }

            var includeEventLogNode = exportPrefsNode . SelectSingleNode ( nameof ( IncludeEventLogData ) );

            if ( includeEventLogNode != null )
            {
                IncludeEventLogData = Convert . ToBoolean ( includeEventLogNode . InnerText );
            }

            var includeOwnerNode = exportPrefsNode . SelectSingleNode ( nameof ( IncludeOwnerData ) );

            if ( includeOwnerNode != null )
            {
                IncludeOwnerData = Convert . ToBoolean ( includeOwnerNode . InnerText );
            }

            var includeFilePermissionsNode = exportPrefsNode . SelectSingleNode ( nameof ( IncludeFilePermissionsData ) );

            if ( includeFilePermissionsNode != null )
            {
                IncludeFilePermissionsData = Convert . ToBoolean ( includeFilePermissionsNode . InnerText );
            }

            var includeFilePermissionsDiffNode = exportPrefsNode . SelectSingleNode ( nameof ( IncludeFilePermissionsDiffData ) );

            if ( includeFilePermissionsDiffNode != null )
            {
                IncludeFilePermissionsDiffData = Convert . ToBoolean ( includeFilePermissionsDiffNode . InnerText );
            }

            var includeFolderDataNode = exportPrefsNode . SelectSingleNode ( nameof ( IncludeFolderData ) );

            if ( includeFolderDataNode != null )
            {
                IncludeFolderData = Convert . ToBoolean ( includeFolderDataNode . InnerText );
            }

            var includeSharePermissionsNode = exportPrefsNode . SelectSingleNode ( nameof ( IncludeSharePermissionsData ) );

            if ( includeSharePermissionsNode != null )
            {
                IncludeSharePermissionsData = Convert . ToBoolean ( includeSharePermissionsNode . InnerText );
            }

            var exportFileFormatNode = exportPrefsNode . SelectSingleNode ( nameof ( FileExportFormat ) );

            if ( exportFileFormatNode != null )
            {
                // Reads the same node as the one near the top of the method. The setter acts only
                // when the value differs, so this assignment normally changes nothing.
                FileExportFormat = ( ReportExporter . ExportFileFormat ) Enum . Parse ( typeof ( ReportExporter . ExportFileFormat ), exportFileFormatNode . InnerText );
            }

            var htmlExportModeNode = exportPrefsNode . SelectSingleNode ( nameof ( HTMLExportMode ) );

            if ( htmlExportModeNode != null )
            {
                // Applied after the format because the format setter overwrites HTMLExportMode. In
                // the other order, the saved mode would be lost whenever the format changed.
                HTMLExportMode = ( HtmlReportExporter . HTMLExportMode ) Enum . Parse ( typeof ( HtmlReportExporter . HTMLExportMode ), htmlExportModeNode . InnerText );
            }

            var promptOpenExportFileNode = exportPrefsNode . SelectSingleNode ( nameof ( PromptOpenExportFile ) );

            if ( promptOpenExportFileNode != null )
            {
                PromptOpenExportFile = Convert . ToBoolean ( promptOpenExportFileNode . InnerText );
            }

            var separateCsvFieldsSemicolonNode = exportPrefsNode . SelectSingleNode ( nameof ( SeparateCsvFieldsSemicolon ) );

            if ( separateCsvFieldsSemicolonNode != null )
            {
                SeparateCsvFieldsSemicolon = Convert . ToBoolean ( separateCsvFieldsSemicolonNode . InnerText );
            }

            // The section element names come from the same string table keys that SaveConfig
            // passes to WriteColumns, so saving and loading match.
            var folderPermissionColumnsNode = exportPrefsNode . SelectSingleNode ( StringTable . Get ( -1439018293 ) );

            if ( folderPermissionColumnsNode != null )
            {
                var columnChildrenNodes = folderPermissionColumnsNode . SelectNodes ( "ColumnEntry" );

                if ( columnChildrenNodes != null )
                {
                    foreach ( XmlNode node in columnChildrenNodes )
                    {
                        // Entries without an IsChecked or ColumnOption child are skipped.
                        var folderPermissionDescriptionNode = node?.SelectSingleNode ("IsChecked" );

                        if ( folderPermissionDescriptionNode != null )
                        {
                            var folderPermissionOptionNode = node?.SelectSingleNode ( "ColumnOption" );

                            if ( folderPermissionOptionNode != null )
                            {
                                // A numeric text that names no member still parses. Find then
                                // returns null, and the entry is skipped.
                                var folderPermissionColumnOption = ( FolderPermissionsColumn . FolderPermissionsColumnEnum ) Enum . Parse (
                                                                                                                      typeof ( FolderPermissionsColumn . FolderPermissionsColumnEnum ),
                                                                                                                      folderPermissionOptionNode . InnerText );

                                // Columns are matched by option value only. The saved
                                // ColumnDescription is ignored, so renaming a column does not
                                // break loading.
                                var folderPermissionsColumn = FolderPermissionsColumns . Find ( e => e . FolderPermissionsColumnOption == folderPermissionColumnOption );

                                if ( folderPermissionsColumn != null )
                                {
                                    // Only IsChecked is restored. Column order and membership stay
                                    // as CreateColumns built them.
                                    folderPermissionsColumn . IsChecked = Convert . ToBoolean ( folderPermissionDescriptionNode . InnerText );
                                }
                            }
                        }
                    }
                }
            }

            var filePermissionsColumnsNode = exportPrefsNode . SelectSingleNode ( StringTable . Get ( -1439018382 ) );

            if ( filePermissionsColumnsNode != null )
            {
                var columnChildrenNodes = filePermissionsColumnsNode . SelectNodes ( "ColumnEntry" );

                if ( columnChildrenNodes != null )
                {
                    foreach ( XmlNode node in columnChildrenNodes )
                    {
                        var filePermissionDescriptionNode = node?.SelectSingleNode ( "IsChecked" );

                        if ( filePermissionDescriptionNode != null )
                        {
                            var filePermissionOptionNode = node?.SelectSingleNode ( "ColumnOption" );

                            if ( filePermissionOptionNode != null )
                            {
                                var filePermissionColumnOption = ( FilePermissionsColumn . FilePermissionsColumnEnum ) Enum . Parse ( typeof ( FilePermissionsColumn . FilePermissionsColumnEnum ), filePermissionOptionNode . InnerText );
                                var filePermissions = FilePermissionsColumns . Find ( e => e . FilePermissionsColumnOption == filePermissionColumnOption );

                                if ( filePermissions != null )
                                {
                                    filePermissions . IsChecked = Convert . ToBoolean ( filePermissionDescriptionNode.InnerText );
                                }
                            }
                        }
                    }
                }
            }

            var sharePermissionsColumnsNode = exportPrefsNode . SelectSingleNode ( StringTable . Get ( -1439018385 ) );

            if ( sharePermissionsColumnsNode != null )
            {
                var columnChildrenNodes = sharePermissionsColumnsNode . SelectNodes ( "ColumnEntry" );

                if ( columnChildrenNodes != null )
                {
                    foreach ( XmlNode node in columnChildrenNodes )
                    {
                        var sharePermissionDescriptionNode = node?.SelectSingleNode ( "IsChecked" );

                        if ( sharePermissionDescriptionNode != null )
                        {
                            var sharePermissionOptionNode = node?.SelectSingleNode ( "ColumnOption" );
                            
                            if ( sharePermissionOptionNode != null )
                            {
                                var sharePermissionColumnOption = ( SharePermissionsColumn . SharePermissionsColumnEnum ) Enum . Parse ( typeof ( SharePermissionsColumn . SharePermissionsColumnEnum ), sharePermissionOptionNode . InnerText );
                                var sharePermissions = SharePermissionsColumns . Find ( e => e . SharePermissionsColumnOption == sharePermissionColumnOption );

                                if ( sharePermissions != null )
                                {
                                    sharePermissions . IsChecked = Convert . ToBoolean ( sharePermissionDescriptionNode . InnerText );
                                }
                            }
                        }
                    }
                }
            }

            var ownerReportColumnsNode = exportPrefsNode . SelectSingleNode ( StringTable . Get ( -1439018423 ) );

            if ( ownerReportColumnsNode != null )
            {
                var columnChildrenNodes = ownerReportColumnsNode . SelectNodes ( "ColumnEntry" );

                if ( columnChildrenNodes != null )
                {
                    foreach ( XmlNode node in columnChildrenNodes )
                    {
                        var ownerReportDescriptionNode = node?.SelectSingleNode ( "IsChecked" );

                        if ( ownerReportDescriptionNode != null )
                        {
                            var ownerReportOptionNode = node?.SelectSingleNode ( "ColumnOption" );
                            
                            if ( ownerReportOptionNode != null )
                            {
                                var ownerReportColumnOption = ( OwnerReportColumn . OwnerReportColumnEnum ) Enum . Parse ( typeof ( OwnerReportColumn . OwnerReportColumnEnum ), ownerReportOptionNode . InnerText );
                                
                                var ownerReport = OwnerReportColumns . Find ( e => e . OwnerReportColumnEnumOption == ownerReportColumnOption );

                                if ( ownerReport != null )
                                {
                                    ownerReport . IsChecked = Convert . ToBoolean ( ownerReportDescriptionNode . InnerText );
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the effective option values and the column selections to XML in the layout
        /// LoadConfig reads. A null or empty path opens a save dialog first.
        /// </summary>
        public void SaveConfig  ( string e )
        {
            if ( string . IsNullOrEmpty (e ) )
            {
                // Suggests ExportOptions as the file name, with the .xml extension added by
                // DefaultExt.
                var showdlg = new SaveFileDialog { FileName = "ExportOptions", DefaultExt = ".xml", Filter = GlobalStrings . XmlFileFilter };

                if ( showdlg . ShowDialog () . GetValueOrDefault () && !string . IsNullOrEmpty ( showdlg . FileName ) )
                {
                    e = showdlg . FileName;
                }
            }

            if ( string . IsNullOrEmpty  ( e ) )
            {
                return;
            }

            var settings = new XmlWriterSettings { Indent = true };

            // FileMode.Create overwrites an existing file at this path.
            using ( var fs = new FileStream ( e, FileMode . Create ) )
            {
                using ( var xw = XmlWriter . Create ( fs, settings ) )
                {
                    xw . WriteStartDocument ();
                    xw.WriteStartElement ( "PermissionsReporter_Export_Preferences" );
                    
                    // application version
                    xw . WriteElementString ( "ExportConfigVersion", Assembly . GetExecutingAssembly () . GetName () . Version?.ToString () );
                    
                    xw.WriteStartElement ( "ExportOptions" );

                    // These are getter results, not stored flags. Example: saving while the format
                    // is XML writes true for IncludeMemberData even if the stored flag is false.
                    xw.WriteElementBool ( nameof ( IncludeMemberData ), IncludeMemberData );
                    xw.WriteElementBool ( nameof ( IncludeNestedMemberData ), IncludeNestedMemberData );
                    xw.WriteElementBool ( nameof ( IncludeEmptyGroups ), IncludeEmptyGroups );
                    xw.WriteElementBool ( nameof ( IncludeEventLogData ), IncludeEventLogData );
                    xw.WriteElementBool ( nameof ( IncludeOwnerData ), IncludeOwnerData );
                    xw.WriteElementBool ( nameof ( IncludeFilePermissionsData ), IncludeFilePermissionsData );
                    xw.WriteElementBool ( nameof ( IncludeFilePermissionsDiffData ), IncludeFilePermissionsDiffData );
                    xw.WriteElementBool ( nameof ( IncludeFolderData ), IncludeFolderData );
                    xw.WriteElementBool ( nameof ( IncludeSharePermissionsData ), IncludeSharePermissionsData );
                    
                    // Enums are written as ints. LoadConfig parses them back with Enum.Parse,
                    // which accepts numeric text.
                    xw.WriteElementInt ( nameof ( FileExportFormat ), ( int ) FileExportFormat );
                    xw.WriteElementInt ( nameof ( HTMLExportMode ), ( int ) HTMLExportMode );
                    
                    xw.WriteElementBool ( nameof ( PromptOpenExportFile ), PromptOpenExportFile );
                    xw.WriteElementBool ( nameof ( SeparateCsvFieldsSemicolon ), SeparateCsvFieldsSemicolon );

                    // columns

                    // folder columns
                    WriteColumns (
                        xw,
                        StringTable . Get ( -1439018293 ),
                        FolderPermissionsColumns );

                    // file columns
                    WriteColumns (
                        xw,
                        StringTable . Get ( -1439018382 ),
                        FilePermissionsColumns );

                    // share columns
                    WriteColumns (
                        xw,
                        StringTable . Get ( -1439018385 ),
                        SharePermissionsColumns );

                    // owner columns
                    WriteColumns (
                        xw,
                        StringTable . Get ( -1439018423 ),
                        OwnerReportColumns );
                    
                    // Closes ExportOptions. WriteEndDocument then closes the root element that is
                    // still open.
                    xw . WriteEndElement ();
                    xw . WriteEndDocument ();
                }
            }
        }
        /// <summary>
        /// Writes one section element holding a ColumnEntry per column, in list order, with its
        /// description, option value and checked state.
        /// </summary>
        private static void WriteColumns ( XmlWriter e, string @as, IEnumerable <ReportColumn> by )
        {
            e . WriteStartElement ( @as );

            foreach ( var t in by )
            {
                e . WriteStartElement ( "ColumnEntry" );

                // Written for readability only; LoadConfig matches entries on ColumnOption.
                e . WriteElementString ( "ColumnDescription", t . ColumnDescription );
                e . WriteElementInt ( "ColumnOption", t . ColumnOptionAsInt );
                e . WriteElementBool ( "IsChecked", t . IsChecked );

                e . WriteEndElement ();
            }

            e . WriteEndElement ();
        }

        /// <summary>
        /// Runs one export to path e and reports the outcome. The outcome is a completion message
        /// on success, an exception message on failure and, when the exporter still reports an
        /// export in progress afterwards, deletion of the file and a notification.
        /// </summary>
        private async Task ExportAsync ( string e )
        {
            // Where is deferred, so each sequence reflects IsChecked at the moment the exporter
            // enumerates it, not at construction.
            exporter = new ReportExporter ( FolderPermissionsColumns.Where ( f => f . IsChecked ) ,
                                                         FilePermissionsColumns.Where ( f => f . IsChecked ) ,
                                                       SharePermissionsColumns.Where ( f => f . IsChecked ) ,
                                                         OwnerReportColumns.Where ( f => f . IsChecked ) ) ;


            try
            {
                // Set inside try so the finally block always clears it, even if Export throws.
                IsExporting = true;

                // Export runs on a thread-pool thread. The option getters inside the lambda are
                // read on that thread when the call starts.
                await Task
                    . Run ( ( ) => exporter . Export ( e ,
                                                FileExportFormat ,
                                                      IncludeFolderData ,
                                                      IncludeOwnerData ,
                                                      IncludeFilePermissionsData ,
                                                      IncludeFilePermissionsDiffData ,
                                                      IncludeSharePermissionsData ,
                                                      IncludeMemberData ,
                                                      HTMLExportMode ,
                                                      IncludeEventLogData ,
                                                      IncludeNestedMemberData ,
                                                      SeparateCsvFieldsSemicolon ,
                                                      IncludeEmptyGroups ) );

                // Sent only if Export returned normally. The callback receives the user's answer,
                // and only an answer of true opens the file.
                WeakReferenceMessenger
                    . Default
                    . Send ( new ExportCompletedMessage ( StringTable . Get ( -1439021670 ) ,
                                           output =>
                                           {
                                               // Comparing with true also treats a null answer as
                                               // no.
                                               if ( output == true )
                                               {
                                                   try
                                                   {
                                                       // user prefers to open the export file after it is finished, so do it
                                                       PathHelper . OpenPath ( e ) ;
                                                   }
                                                   catch ( Exception ex )
                                                   {
                                                       // A failure to open the finished file is reported
                                                       // like any other error, and the export still counts
                                                       // as completed.
                                                       WeakReferenceMessenger . Default . Send ( ex ) ;
                                                   }
                                               }
                                           } ,
                                           this ) ) ;
            }
            catch ( Exception ex )
            {
                WeakReferenceMessenger . Default . Send ( ex ) ;
            }
            finally
            {
                IsExporting = false;

                // Runs after both success and failure. If the exporter still reports an export in
                // progress, the file at e is deleted and a notification is sent.
                if ( exporter . IsExporting () )
                {
                    LanguageUtils . IgnoreErrors ( ( ) =>
                    {
                        // Deletion errors are passed to LanguageUtils.IgnoreErrors, so they do not
                        // replace the original outcome.
                        PathCommon . DeleteFilePathLong ( e, true );
                    } );

                    WeakReferenceMessenger . Default . Send ( new NotificationMessage ( this, StringTable . Get ( -1439021650 ) ) );
                }
            }
        }
        private void SelectFolderColumnsTab ()
        {
            // Index 1, the tab that ChooseFolderColumnsCommand selects.
            SelectedTabIndex = 1 ;
        }
        private void LoadDefaultConfig ()
        {
            // look for default export prefs saved from the command line (without /go)
            var defaultExportPreferencesFile     = GetDefaultExportPreferencesFile ();

            // A missing default file leaves the constructor's defaults in place. Errors from
            // reading an existing file go to the caller's LanguageUtils.IgnoreErrors.
            if ( PathCommon . GetFileExistsLong ( defaultExportPreferencesFile ) )
            {
                LoadConfig ( defaultExportPreferencesFile ) ;
            }
        }
        private void SaveDefaultConfig ()
        {
            // save
            SaveConfig ( GetDefaultExportPreferencesFile () ) ;
        }
    }
}
