/*
 * Holds the options for exporting a permissions report, works out which sections and controls
 * apply to the chosen file format, runs the export on a background task, and saves or loads the
 * options as an XML file. FileExportFormat is the hub. Several Include getters ignore or override
 * their stored flag depending on it, and its setter resets the HTML mode, checks every column for
 * Xml and re-raises notifications for all dependent properties. The constructor sets defaults,
 * builds the four column lists and the commands, then loads the default config file so saved
 * choices replace the defaults. Export copies the checked columns into a new ExportJob, runs it
 * off the calling thread, and reports completion, errors and cancellation through
 * WeakReferenceMessenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using PermissionsReporter;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using static ExportJob;

namespace Views
{
    /// <summary>
    /// Property setters raise change notifications by string name, so renaming a property means
    /// renaming it in every OnPropertyChanged call and in NotifyFormatDependentPropertiesChanged as
    /// well.
    /// </summary>
    public sealed class ExportOptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Order matters here: flag defaults first, then the column lists, then the format, then
        /// HTMLExportMode, and last the saved default config. Setting HTMLExportMode after
        /// FileExportFormat makes Tree win over the mode the format setter picked, and loading the
        /// config last lets saved values replace every default.
        /// </summary>
        public ExportOptionsViewModel()
        {
            PromptOpenExportFile = true;
            IncludeNestedMemberData = true;
            IncludeEmptyGroups = false;
            // The owner, file, folder and share setters only store a value while
            // IncludeReportOptionEnabled holds. At this point that is judged against the enum's
            // default format, because FileExportFormat has not been assigned yet.
            IncludeOwnerData = true;
            IncludeFilePermissionsData = true;
            IncludeFilePermissionsDiffData = true;
            IncludeOverexposedFilePermissions = true;
            IncludeFolderData = true;
            IncludeSharePermissionsData = true;
            IncludeEventLogData = true;
            SeparateCsvFieldsSemicolon = false;
            IncludeStatsData = true;
            IncludeFolderStatsData = true;
            IncludeFileStatsData = true;
            IncludePrincipalStatsData = true;
            IncludeShareStatsData = true;
            IncludePrincipalsReport = true;
            IncludePrincipalDetails = true;
            IncludeGroupMembers = true;
            IncludeMemberOf = true;
            IncludePrincipalStatistics = true;
            IncludePermissionsTableGroupMembers = false;

            // The lists must exist before any folder, file, share or owner Include getter is read,
            // because those getters test the list Count.
            folderPermissionsColumns = FolderPermissionsColumn.CreateDefaultColumns();
            filePermissionsColumns = FilePermissionsColumn.CreateDefaultColumns();
            sharePermissionsColumns = SharePermissionsColumn.CreateDefaultColumns();
            OwnerReportColumns = OwnerReportColumn.CreateDefaultColumns();

            // Setting Html runs the format setter, which chooses an HTML mode and raises every
            // format-dependent notification; the next line then sets the mode explicitly.
            FileExportFormat = ExportFileFormat.Html;
            HTMLExportMode = HtmlReportExporter.HTMLExportMode.Tree;

            // ExportAsync catches its own exceptions after the license check and forwards them to
            // the messenger.
            ExportCommand = new AsyncRelayCommand(ExportAsync);
            HelpCommand = new RelayCommand(ShowHelp);
            ChooseFolderColumnsCommand = new RelayCommand(ShowFolderColumnsTab);
            ChooseFileColumnsCommand = new RelayCommand(ShowFileColumnsTab);
            SaveExportConfigCommand = new RelayCommand<string>(SaveExportConfig);
            // Both config commands take a path parameter, and a null or empty path makes the load
            // and save methods prompt with a file dialog. Load errors are wrapped in a new
            // exception with a prefixed message, keeping the original as inner exception, before
            // being sent.
            LoadExportConfigCommand = new RelayCommand<string>(filePath =>
            {
                try
                {
                    LoadConfigFromFile(filePath);
                }
                catch (Exception exception)
                {
                    WeakReferenceMessenger.Default.Send(new Exception("Error loading export configuration: " + exception.Message, exception));
                }
            });
            // Opens the application template path through PathHelper; a failure is sent to the
            // messenger instead of escaping the command.
            EditHtmlStyleCommand = new RelayCommand(() =>
            {
                try
                {
                    PathHelper.OpenPath(PathHelper.GetAppTemplatePath());
                }
                catch (Exception exception)
                {
                    WeakReferenceMessenger.Default.Send(exception);
                }
            });

            // Runs after every default above, so a saved default config overrides any of them.
            LanguageUtils.IgnoreErrors(LoadDefaultConfig);
            // The config file stores no tab index, so the view starts on tab 0 whatever was
            // loaded.
            SelectedTabIndex = 0;
        }

        int selectedTabIndex;

        /// <summary>
        /// Set to 1 and 2 by the folder and file column-chooser commands. The setter raises its
        /// notification on every assignment, with no equality check.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                selectedTabIndex = value;
                OnPropertyChanged("hhhhhhh");
            }
        }

        bool isExporting;
        /// <summary>
        /// True only while ExportToFileAsync runs. It is set before the background task starts and
        /// cleared in that method's finally block, so it returns to false even when the export
        /// throws.
        /// </summary>
        public bool IsExporting
        {
            get { return isExporting; }
            set
            {
                if (isExporting != value)
                {
                    isExporting = value;
                    OnPropertyChanged("qqqqqqq");
                }
            }
        }

        /// <summary>
        /// Html, Excel and Pdf count as rich formats, while Csv and Xml do not. Many of the
        /// enablement properties below are built on this.
        /// </summary>
        public bool IsRichExportFormat
        {
            get
            {
                var format = FileExportFormat;
                return format == ExportFileFormat.Html || format == ExportFileFormat.Excel ||
                       format == ExportFileFormat.Pdf;
            }
        }

        public bool IsCsvExportFormat
        {
            get { return FileExportFormat == ExportFileFormat.Csv; }
        }

        public bool IsXmlExportFormat
        {
            get { return FileExportFormat == ExportFileFormat.Xml; }
        }

        public bool IsHtmlExportFormat
        {
            get { return FileExportFormat == ExportFileFormat.Html; }
        }

        /// <summary>
        /// These three properties map the format to a fixed display string. A value outside the
        /// five listed formats gives an empty string here and in FormatScalabilityNote.
        /// </summary>
        public string FormatDescription
        {
            get
            {
                switch (FileExportFormat)
                {
                    case ExportFileFormat.Xml:
                        return "nnnnn";
                    case ExportFileFormat.Html:
                        return "someaa";
                    case ExportFileFormat.Excel:
                        return "yes993";
                    case ExportFileFormat.Pdf:
                        return "nossss7";
                    case ExportFileFormat.Csv:
                        return "comma";
                    default:
                        return string.Empty;
                }
            }
        }

        public string FormatScalabilityNote
        {
            get
            {
                switch (FileExportFormat)
                {
                    case ExportFileFormat.Xml:
                        return "ffffw3";
                    case ExportFileFormat.Html:
                        return "ffff22";
                    case ExportFileFormat.Excel:
                        return "ffff4";
                    case ExportFileFormat.Pdf:
                        return "ffff22";
                    case ExportFileFormat.Csv:
                        return "ffff4";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Unlike the two properties above, an unmatched format falls back to a non-empty symbol.
        /// </summary>
        public string FormatIconSymbol
        {
            get
            {
                switch (FileExportFormat)
                {
                    case ExportFileFormat.Xml:
                        return "B";
                    case ExportFileFormat.Html:
                        return "C";
                    case ExportFileFormat.Excel:
                        return "D";
                    case ExportFileFormat.Pdf:
                        return "E";
                    case ExportFileFormat.Csv:
                        return "F";
                    default:
                        return "G";
                }
            }
        }

        /// <summary>
        /// Column choosers are off for Xml, where the format setter checks every column, and off
        /// while their section is excluded. Since the Include getter returns false for an empty
        /// column list, an empty list also disables the chooser.
        /// </summary>
        public bool IsFolderPermissionsColumnChooserEnabled
        {
            get { return !IsXmlExportFormat && IncludeFolderData; }
        }

        public bool IsFilePermissionsColumnChooserEnabled
        {
            get { return !IsXmlExportFormat && IncludeFilePermissionsData; }
        }

        public bool IsSharePermissionsColumnChooserEnabled
        {
            get { return !IsXmlExportFormat && IncludeSharePermissionsData; }
        }

        public bool IsOwnerReportColumnChooserEnabled
        {
            get { return !IsXmlExportFormat && IncludeOwnerData; }
        }


        /// <summary>
        /// The three readonly lists are created once in the constructor. The format setter, the
        /// loader and the export all read or change IsChecked on these same column objects.
        /// </summary>
        readonly List<FolderPermissionsColumn> folderPermissionsColumns;
        public List<FolderPermissionsColumn> FolderPermissionsColumns
        {
            get { return folderPermissionsColumns; }
        }

        readonly List<FilePermissionsColumn> filePermissionsColumns;
        public List<FilePermissionsColumn> FilePermissionsColumns
        {
            get { return filePermissionsColumns; }
        }

        readonly List<SharePermissionsColumn> sharePermissionsColumns;
        public List<SharePermissionsColumn> SharePermissionsColumns
        {
            get { return sharePermissionsColumns; }
        }

        /// <summary>
        /// Unlike the other three lists this one has a public setter. A replacement list becomes
        /// the one IncludeOwnerData counts, the format setter checks and the loader and export
        /// read.
        /// </summary>
        List<OwnerReportColumn> ownerReportColumns;
        public List<OwnerReportColumn> OwnerReportColumns
        {
            get { return ownerReportColumns; }
            set { ownerReportColumns = value; }
        }


        /// <summary>
        /// Backing field for SeparateCsvFieldsSemicolon, whose property is declared further down.
        /// </summary>
        bool separateCsvFieldsSemicolon;
        /// <summary>
        /// False for Csv and Xml. The folder, file, share and owner setters ignore assignments
        /// while this is false, because for those formats the getters fix the section content: Xml
        /// includes all four sections and Csv only folder data.
        /// </summary>
        public bool IncludeReportOptionEnabled
        {
            get { return !IsCsvExportFormat && !IsXmlExportFormat; }
        }

        public bool IncludeGroupMembersOptionEnabled
        {
            get { return IsRichExportFormat; }
        }

        /// <summary>
        /// Example: Html with IncludePrincipalsReport false gives false, and Csv gives false
        /// whatever the flag is, because Csv is not a rich format.
        /// </summary>
        public bool IncludeNestedGroupMembersOptionEnabled
        {
            get { return IncludeGroupMembersOptionEnabled && IncludePrincipalsReport; }
        }

        public bool IncludeEventLogOptionEnabled
        {
            get { return IsRichExportFormat; }
        }

        /// <summary>
        /// Only Html offers the folder data type choice, and only while folder data is included.
        /// </summary>
        public bool FolderDataTypeSelectionEnabled
        {
            get { return IncludeFolderData && FileExportFormat == ExportFileFormat.Html; }
        }

        /// <summary>
        /// Enabled for formats other than Csv and Xml, and only while file permissions data is
        /// included. The overexposed selection below follows the same rule.
        /// </summary>
        public bool FilePermissionsDiffDataSelectionEnabled
        {
            get { return IncludeReportOptionEnabled && IncludeFilePermissionsData; }
        }

        public bool OverexposedFilePermissionsSelectionEnabled
        {
            get { return IncludeReportOptionEnabled && IncludeFilePermissionsData; }
        }

        public bool IncludeStatsOptionEnabled
        {
            get { return IsRichExportFormat; }
        }

        /// <summary>
        /// IncludeStatsData is true for every rich format, so this is true exactly when
        /// IncludeStatsOptionEnabled is.
        /// </summary>
        public bool IncludeIndividualStatsOptionEnabled
        {
            get { return IncludeStatsOptionEnabled && IncludeStatsData; }
        }

        public bool IncludePrincipalsReportOptionEnabled
        {
            get { return IsRichExportFormat; }
        }

        public bool IncludePrincipalsReportDetailsEnabled
        {
            get { return IncludePrincipalsReportOptionEnabled && IncludePrincipalsReport; }
        }

        public bool IsCsvSeparatorOptionEnabled
        {
            get { return IsCsvExportFormat; }
        }

        /// <summary>
        /// Example: Xml with folder columns present gives true, while Csv gives false even though
        /// IncludeFolderData is true for Csv.
        /// </summary>
        public bool IsFolderStatsEnabled
        {
            get { return IncludeFolderData && (IsRichExportFormat || IsXmlExportFormat); }
        }

        public bool IsFileStatsEnabled
        {
            get { return IncludeFilePermissionsData && (IsRichExportFormat || IsXmlExportFormat); }
        }

        public bool IsShareStatsEnabled
        {
            get { return IncludeSharePermissionsData && (IsRichExportFormat || IsXmlExportFormat); }
        }

        /// <summary>
        /// Needs folder data and a rich format; Xml is left out here even though it includes folder
        /// data.
        /// </summary>
        public bool IsPermissionsTableGroupMembersEnabled
        {
            get { return IncludeFolderData && IsRichExportFormat; }
        }

        public bool SeparateCsvFieldsSemicolon
        {
            get { return separateCsvFieldsSemicolon; }
            set
            {
                if (separateCsvFieldsSemicolon != value)
                {
                    separateCsvFieldsSemicolon = value;
                    OnPropertyChanged("SeparateCsvFieldsSemicolon");
                }
            }
        }

        bool promptOpenExportFile;
        /// <summary>
        /// Saved to and loaded from the config file. It is not among the values passed to
        /// ExportJob.Export.
        /// </summary>
        public bool PromptOpenExportFile
        {
            get { return promptOpenExportFile; }
            set
            {
                if (promptOpenExportFile != value)
                {
                    promptOpenExportFile = value;
                    OnPropertyChanged("PromptOpenExportFile");
                }
            }
        }

        bool includeFolderData;
        public bool IncludeFolderData
        {
            // Xml and Csv force folder data on, other formats use the stored flag, and an empty
            // folder column list forces it off. Example: Csv with a stored false and five columns
            // returns true; Html with a stored true and zero columns returns false.
            get { return (FileExportFormat == ExportFileFormat.Xml || FileExportFormat == ExportFileFormat.Csv || includeFolderData) && FolderPermissionsColumns.Count > 0; }
            set
            {
                // While the format is Csv or Xml the assignment is dropped. The stored flag keeps
                // its value from a rich format and shows again after switching back.
                if (includeFolderData != value && IncludeReportOptionEnabled)
                {
                    includeFolderData = value;
                    OnPropertyChanged("IncludeFolderData");
                    // These enablement properties read IncludeFolderData, so they are raised with
                    // it to keep their controls in step.
                    OnPropertyChanged("IsFolderPermissionsColumnChooserEnabled");
                    OnPropertyChanged("FolderDataTypeSelectionEnabled");
                    OnPropertyChanged("IsFolderStatsEnabled");
                    OnPropertyChanged("IsPermissionsTableGroupMembersEnabled");
                }
            }
        }

        bool includeFilePermissionsData;
        public bool IncludeFilePermissionsData
        {
            // Xml forces file permissions on, Csv forces them off, other formats use the stored
            // flag, and an empty file column list forces it off. Example: Csv with a stored true
            // returns false; Xml with a stored false returns true.
            get { return (FileExportFormat == ExportFileFormat.Xml || (FileExportFormat != ExportFileFormat.Csv && includeFilePermissionsData)) && FilePermissionsColumns.Count > 0; }
            set
            {
                if (includeFilePermissionsData != value && IncludeReportOptionEnabled)
                {
                    includeFilePermissionsData = value;
                    OnPropertyChanged("IncludeFilePermissionsData");
                    // Raised together so the diff, overexposed, column-chooser and file stats
                    // controls refresh with the file data choice.
                    OnPropertyChanged("FilePermissionsDiffDataSelectionEnabled");
                    OnPropertyChanged("OverexposedFilePermissionsSelectionEnabled");
                    OnPropertyChanged("IsFilePermissionsColumnChooserEnabled");
                    OnPropertyChanged("IncludeFilePermissionsDiffData");
                    OnPropertyChanged("IncludeOverexposedFilePermissions");
                    OnPropertyChanged("IsFileStatsEnabled");
                }
            }
        }

        bool includeFilePermissionsDiffData;
        /// <summary>
        /// A stored flag with no format logic. Its control is governed by
        /// FilePermissionsDiffDataSelectionEnabled, and the stored value goes to the export as it
        /// is.
        /// </summary>
        public bool IncludeFilePermissionsDiffData
        {
            get { return includeFilePermissionsDiffData; }
            set
            {
                if (includeFilePermissionsDiffData != value)
                {
                    includeFilePermissionsDiffData = value;
                    OnPropertyChanged("IncludeFilePermissionsDiffData");
                }
            }
        }

        bool includeOverexposedFilePermissions;
        public bool IncludeOverexposedFilePermissions
        {
            get { return includeOverexposedFilePermissions; }
            set
            {
                if (includeOverexposedFilePermissions != value)
                {
                    includeOverexposedFilePermissions = value;
                    OnPropertyChanged("IncludeOverexposedFilePermissions");
                }
            }
        }

        bool includeEmptyGroups;
        public bool IncludeEmptyGroups
        {
            // Requires the principals report, which Csv never has. Then Xml forces it on and
            // Excel, Html and Pdf use the stored flag. Example: Pdf with the principals report on
            // and a stored false returns false; Xml returns true.
            get { return IncludePrincipalsReport && (FileExportFormat == ExportFileFormat.Xml || (FileExportFormat == ExportFileFormat.Excel && includeEmptyGroups) || (FileExportFormat == ExportFileFormat.Html && includeEmptyGroups) || (FileExportFormat == ExportFileFormat.Pdf && includeEmptyGroups)); }
            set
            {
                if (includeEmptyGroups != value)
                {
                    includeEmptyGroups = value;
                    OnPropertyChanged("IncludeEmptyGroups");
                }
            }
        }

        bool includeNestedMemberData;
        public bool IncludeNestedMemberData
        {
            // Same rule as IncludeEmptyGroups: no principals report means false, Xml means true,
            // and the rich formats use the stored flag.
            get { return IncludePrincipalsReport && (FileExportFormat == ExportFileFormat.Xml || (FileExportFormat == ExportFileFormat.Excel && includeNestedMemberData) || (FileExportFormat == ExportFileFormat.Html && includeNestedMemberData) || (FileExportFormat == ExportFileFormat.Pdf && includeNestedMemberData)); }
            set
            {
                if (includeNestedMemberData != value)
                {
                    includeNestedMemberData = value;
                    OnPropertyChanged("IncludeNestedMemberData");
                }
            }
        }

        bool includeEventLogData;
        public bool IncludeEventLogData
        {
            // Xml forces event log data on, the three rich formats use the stored flag, and Csv or
            // any other value gives false.
            get { return FileExportFormat == ExportFileFormat.Xml || (FileExportFormat == ExportFileFormat.Excel && includeEventLogData) || (FileExportFormat == ExportFileFormat.Html && includeEventLogData) || (FileExportFormat == ExportFileFormat.Pdf && includeEventLogData); }
            set
            {
                if (includeEventLogData != value)
                {
                    includeEventLogData = value;
                    OnPropertyChanged("IncludeEventLogData");
                }
            }
        }

        bool includeOwnerData;
        public bool IncludeOwnerData
        {
            // Same rule as file permissions, but the column list tested is OwnerReportColumns.
            get { return (FileExportFormat == ExportFileFormat.Xml || (FileExportFormat != ExportFileFormat.Csv && includeOwnerData)) && OwnerReportColumns.Count > 0; }
            set
            {
                if (includeOwnerData != value && IncludeReportOptionEnabled)
                {
                    includeOwnerData = value;
                    OnPropertyChanged("IncludeOwnerData");
                }
            }
        }

        bool includeSharePermissionsData;
        public bool IncludeSharePermissionsData
        {
            // Same rule as file permissions, with an empty share column list forcing false.
            get { return (FileExportFormat == ExportFileFormat.Xml || (FileExportFormat != ExportFileFormat.Csv && includeSharePermissionsData)) && SharePermissionsColumns.Count > 0; }
            set
            {
                if (includeSharePermissionsData != value && IncludeReportOptionEnabled)
                {
                    includeSharePermissionsData = value;
                    OnPropertyChanged("IncludeSharePermissionsData");
                    OnPropertyChanged("IsSharePermissionsColumnChooserEnabled");
                    OnPropertyChanged("IsShareStatsEnabled");
                }
            }
        }

        /// <summary>
        /// Has no backing field. It returns true exactly for rich formats and Xml, and assigning
        /// only raises notifications, so a bound or loaded value does not change what it returns.
        /// </summary>
        public bool IncludeStatsData
        {
            get { return IsRichExportFormat || IsXmlExportFormat; }
            set
            {
                OnPropertyChanged("IncludeStatsData"); OnPropertyChanged("IncludeIndividualStatsOptionEnabled");
            }
        }

        bool includeFolderStatsData;
        /// <summary>
        /// These four stats flags are passed to the export as stored. IsFolderStatsEnabled,
        /// IsFileStatsEnabled and IsShareStatsEnabled decide whether their controls are active.
        /// </summary>
        public bool IncludeFolderStatsData
        {
            get { return includeFolderStatsData; }
            set
            {
                if (includeFolderStatsData != value)
                {
                    includeFolderStatsData = value;
                    OnPropertyChanged("IncludeFolderStatsData");
                }
            }
        }

        bool includeFileStatsData;
        public bool IncludeFileStatsData
        {
            get { return includeFileStatsData; }
            set
            {
                if (includeFileStatsData != value)
                {
                    includeFileStatsData = value;
                    OnPropertyChanged("IncludeFileStatsData");
                }
            }
        }

        bool includePrincipalStatsData;
        public bool IncludePrincipalStatsData
        {
            get { return includePrincipalStatsData; }
            set
            {
                if (includePrincipalStatsData != value)
                {
                    includePrincipalStatsData = value;
                    OnPropertyChanged("IncludePrincipalStatsData");
                }
            }
        }

        bool includeShareStatsData;
        public bool IncludeShareStatsData
        {
            get { return includeShareStatsData; }
            set
            {
                if (includeShareStatsData != value)
                {
                    includeShareStatsData = value;
                    OnPropertyChanged("IncludeShareStatsData");
                }
            }
        }

        bool includePrincipalsReport;
        public bool IncludePrincipalsReport
        {
            // Xml forces the principals report on, the three rich formats use the stored flag, and
            // Csv gives false. IncludeEmptyGroups and IncludeNestedMemberData read this, which is
            // why the setter re-raises them.
            get { return FileExportFormat == ExportFileFormat.Xml || (FileExportFormat == ExportFileFormat.Excel && includePrincipalsReport) || (FileExportFormat == ExportFileFormat.Html && includePrincipalsReport) || (FileExportFormat == ExportFileFormat.Pdf && includePrincipalsReport); }
            set
            {
                if (includePrincipalsReport != value)
                {
                    includePrincipalsReport = value;
                    OnPropertyChanged("IncludePrincipalsReport");
                    OnPropertyChanged("IncludePrincipalsReportDetailsEnabled");
                    OnPropertyChanged("IncludePrincipalDetails");
                    OnPropertyChanged("IncludeGroupMembers");
                    OnPropertyChanged("IncludeMemberOf");
                    OnPropertyChanged("IncludePrincipalStatistics");
                    OnPropertyChanged("IncludeNestedMemberData");
                    OnPropertyChanged("IncludeEmptyGroups");
                    OnPropertyChanged("IncludeNestedGroupMembersOptionEnabled");
                }
            }
        }

        // sub options for principal report
        bool includePrincipalDetails;
        /// <summary>
        /// These four flags keep their stored values whatever the format. Only their enablement
        /// follows IncludePrincipalsReportDetailsEnabled, and they reach the export unchanged.
        /// </summary>
        public bool IncludePrincipalDetails
        {
            get { return includePrincipalDetails; }
            set
            {
                if (includePrincipalDetails != value)
                {
                    includePrincipalDetails = value;
                    OnPropertyChanged("IncludePrincipalDetails");
                }
            }
        }

        bool includeGroupMembers;
        public bool IncludeGroupMembers
        {
            get { return includeGroupMembers; }
            set
            {
                if (includeGroupMembers != value)
                {
                    includeGroupMembers = value;
                    OnPropertyChanged("IncludeGroupMembers");
                }
            }
        }

        bool includeMemberOf;
        public bool IncludeMemberOf
        {
            get { return includeMemberOf; }
            set
            {
                if (includeMemberOf != value)
                {
                    includeMemberOf = value;
                    OnPropertyChanged("IncludeMemberOf");
                }
            }
        }

        bool includePrincipalStatistics;
        public bool IncludePrincipalStatistics
        {
            get { return includePrincipalStatistics; }
            set
            {
                if (includePrincipalStatistics != value)
                {
                    includePrincipalStatistics = value;
                    OnPropertyChanged("IncludePrincipalStatistics");
                }
            }
        }

        // Include group members in the permissions results table
        bool includePermissionsTableGroupMembers;
        /// <summary>
        /// A stored flag; IsPermissionsTableGroupMembersEnabled limits its control to rich formats
        /// with folder data.
        /// </summary>
        public bool IncludePermissionsTableGroupMembers
        {
            get { return includePermissionsTableGroupMembers; }
            set
            {
                if (includePermissionsTableGroupMembers != value)
                {
                    includePermissionsTableGroupMembers = value;
                    OnPropertyChanged("IncludePermissionsTableGroupMembers");
                }
            }
        }

        HtmlReportExporter.HTMLExportMode htmlExportMode;
        /// <summary>
        /// Overwritten by the FileExportFormat setter on every format change, so code that sets
        /// both must set the format first.
        /// </summary>
        public HtmlReportExporter.HTMLExportMode HTMLExportMode
        {
            get { return htmlExportMode; }
            set
            {
                if (htmlExportMode != value)
                {
                    htmlExportMode = value;
                    OnPropertyChanged("HTMLExportMode");
                }
            }
        }

        ExportFileFormat fileExportFormat;
        public ExportFileFormat FileExportFormat
        {
            get { return fileExportFormat; }
            set
            {
                // The body runs only on a real change, so assigning the same format again neither
                // resets HTMLExportMode nor re-checks the columns.
                if (fileExportFormat != value)
                {
                    fileExportFormat = value;

                    // Html gets the Default mode and every other format gets Tree.
                    HTMLExportMode = fileExportFormat == ExportFileFormat.Html ? HtmlReportExporter.HTMLExportMode.Default : HtmlReportExporter.HTMLExportMode.Tree;

                    // For Xml every column in all four lists is checked, and the choosers are
                    // disabled for Xml, so the columns cannot be cleared there. Switching away
                    // from Xml leaves them checked.
                    if (fileExportFormat == ExportFileFormat.Xml)
                    {
                        HTMLExportMode = HtmlReportExporter.HTMLExportMode.Tree;
                        foreach (var columnOption in FolderPermissionsColumns)
                        {
                            columnOption.IsChecked = true;
                        }
                        foreach (var columnOption in FilePermissionsColumns)
                        {
                            columnOption.IsChecked = true;
                        }
                        foreach (var columnOption in SharePermissionsColumns)
                        {
                            columnOption.IsChecked = true;
                        }
                        foreach (var columnOption in OwnerReportColumns)
                        {
                            columnOption.IsChecked = true;
                        }
                    }
                    // The notifications come after the mode and column changes above, so listeners
                    // read the final state.
                    OnPropertyChanged("FileExportFormat");
                    NotifyFormatDependentPropertiesChanged();
                }
            }
        }
        /// <summary>
        /// Raises change notifications for every property whose value or enablement comes from the
        /// format. A new property that reads FileExportFormat, directly or through another derived
        /// property, has to be added here, or its bound control keeps a stale value after a format
        /// change.
        /// </summary>
        void NotifyFormatDependentPropertiesChanged()
        {
            OnPropertyChanged("IsRichExportFormat");
            OnPropertyChanged("IsCsvExportFormat");
            OnPropertyChanged("IsXmlExportFormat");

            OnPropertyChanged("IncludeFolderData");
            OnPropertyChanged("IncludeFilePermissionsData");
            OnPropertyChanged("IncludeSharePermissionsData");
            OnPropertyChanged("IncludeOwnerData");
            OnPropertyChanged("IncludeFilePermissionsDiffData");
            OnPropertyChanged("IncludeOverexposedFilePermissions");
            OnPropertyChanged("IncludeNestedMemberData");
            OnPropertyChanged("IncludeEmptyGroups");
            OnPropertyChanged("IncludeEventLogData");

            OnPropertyChanged("FormatDescription");
            OnPropertyChanged("FormatScalabilityNote");
            OnPropertyChanged("FormatIconSymbol");

            OnPropertyChanged("IsFolderPermissionsColumnChooserEnabled");
            OnPropertyChanged("IsFilePermissionsColumnChooserEnabled");
            OnPropertyChanged("IsSharePermissionsColumnChooserEnabled");
            OnPropertyChanged("IsOwnerReportColumnChooserEnabled");
            OnPropertyChanged("IsHtmlExportFormat");

            OnPropertyChanged("IncludeReportOptionEnabled");
            OnPropertyChanged("IncludeGroupMembersOptionEnabled");
            OnPropertyChanged("IncludeNestedGroupMembersOptionEnabled");
            OnPropertyChanged("IncludeEventLogOptionEnabled");
            OnPropertyChanged("FolderDataTypeSelectionEnabled");
            OnPropertyChanged("FilePermissionsDiffDataSelectionEnabled");
            OnPropertyChanged("OverexposedFilePermissionsSelectionEnabled");

            OnPropertyChanged("IncludeStatsOptionEnabled");
            OnPropertyChanged("IncludeIndividualStatsOptionEnabled");

            OnPropertyChanged("IncludeStatsData");
            OnPropertyChanged("IncludeFolderStatsData");
            OnPropertyChanged("IncludeFileStatsData");
            OnPropertyChanged("IncludePrincipalStatsData");
            OnPropertyChanged("IncludeShareStatsData");

            OnPropertyChanged("IncludePrincipalsReportOptionEnabled");
            OnPropertyChanged("IncludePrincipalsReportDetailsEnabled");
            OnPropertyChanged("IncludePrincipalsReport");
            OnPropertyChanged("IncludePrincipalDetails");
            OnPropertyChanged("IncludeGroupMembers");
            OnPropertyChanged("IncludeMemberOf");
            OnPropertyChanged("IncludePrincipalStatistics");

            OnPropertyChanged("IsCsvSeparatorOptionEnabled");

            OnPropertyChanged("IsFolderStatsEnabled");
            OnPropertyChanged("IsFileStatsEnabled");
            OnPropertyChanged("IsPermissionsTableGroupMembersEnabled");
            OnPropertyChanged("IsShareStatsEnabled");
        }

        AsyncRelayCommand exportCommand;
        /// <summary>
        /// Command properties are assigned once in the constructor. Their setters raise no
        /// notification, so a view bound earlier would not see a replacement.
        /// </summary>
        public AsyncRelayCommand ExportCommand
        {
            get { return exportCommand; }
            set { exportCommand = value; }
        }

        RelayCommand helpCommand;
        public RelayCommand HelpCommand
        {
            get { return helpCommand; }
            set { helpCommand = value; }
        }

        RelayCommand chooseFolderColumnsCommand;
        public RelayCommand ChooseFolderColumnsCommand
        {
            get { return chooseFolderColumnsCommand; }
            set { chooseFolderColumnsCommand = value; }
        }

        RelayCommand chooseFileColumnsCommand;
        public RelayCommand ChooseFileColumnsCommand
        {
            get { return chooseFileColumnsCommand; }
            set { chooseFileColumnsCommand = value; }
        }

        RelayCommand editHtmlStyleCommand;
        public RelayCommand EditHtmlStyleCommand
        {
            get { return editHtmlStyleCommand; }
            set { editHtmlStyleCommand = value; }
        }

        RelayCommand<string> saveExportConfigCommand;
        public RelayCommand<string> SaveExportConfigCommand
        {
            get { return saveExportConfigCommand; }
            set { saveExportConfigCommand = value; }
        }

        RelayCommand<string> loadExportConfigCommand;
        public RelayCommand<string> LoadExportConfigCommand
        {
            get { return loadExportConfigCommand; }
            set { loadExportConfigCommand = value; }
        }


        /// <summary>
        /// Writes the current options to the default config path that the constructor reads back,
        /// passing the call through LanguageUtils.IgnoreErrors. The path is never empty, so
        /// WriteConfigFile shows no dialog here.
        /// </summary>
        public void SaveDefaultConfigSafely()
        {
            LanguageUtils.IgnoreErrors(SaveDefaultConfig);
        }

        /// <summary>
        /// Static and stateless; it hands a fixed help address to HelpLauncher.
        /// </summary>
        public static void ShowHelp()
        {
            HelpLauncher.OpenUrl("https://help.example/PermissionsReporterDocs/export-config.html");
        }

        /// <summary>
        /// Replaced by each export. Before the first export IsCancelled returns false and
        /// CancelExport does nothing.
        /// </summary>
        private ExportJob exportJob;

        /// <summary>
        /// Every format except Html passes a license check first. A LicenseException ends the call
        /// after an information dialog, shown only when a main window exists. Exceptions from the
        /// path lookup or the export are sent to the messenger.
        /// </summary>
        public async Task ExportAsync()
        {
            if (FileExportFormat != ExportFileFormat.Html)
            {
                try
                {
                    DialogService.VerifyLicenseValid("CSV/XML/Excel/PDF Export", GlobalSettings.Instance.License);
                }
                catch (LicenseException)
                {
                    if (Application.Current.MainWindow != null)
                    {
                        DialogService.InformationEmphasize(Application.Current.MainWindow,
                            "CSV/XML/Excel/PDF Export" + GlobalStrings.ApplicationName +
                            " Standard Edition. Reports are in HTML format, upgrade to Professional Edition to unlock CSV/XML/Excel/PDF Report generation.");
                    }
                    return;
                }
            }

            try
            {
                var exportFilePath = ExportJob.GetExportFilePath(FileExportFormat);
                // A null or empty path ends the call without exporting.
                if (string.IsNullOrEmpty(exportFilePath))
                {
                    return;
                }

                await ExportToFileAsync(exportFilePath);
            }
            catch (Exception ex)
            {
                WeakReferenceMessenger.Default.Send(ex);
            }
        }

        /// <summary>
        /// The checked columns are copied into new lists before the job is built, so checkbox
        /// changes made during the export do not affect it.
        /// </summary>
        private async Task ExportToFileAsync(string exportFilePath)
        {
            var enabledFolderOptions = FolderPermissionsColumns.Where(e => e.IsChecked)
                .ToList<FolderPermissionsColumn>();
            var enabledFileOptions = FilePermissionsColumns.Where(e => e.IsChecked)
                .ToList<FilePermissionsColumn>();
            var enabledShareOptions = SharePermissionsColumns.Where(e => e.IsChecked)
                .ToList<SharePermissionsColumn>();
            var enabledOwnerReportOptions = OwnerReportColumns.Where(e => e.IsChecked)
                .ToList<OwnerReportColumn>();

            // Stored in the field before the export starts so CancelExport and IsCancelled can
            // reach this job while the background task runs.
            exportJob = new ExportJob(enabledFolderOptions, enabledFileOptions, enabledShareOptions, enabledOwnerReportOptions);

            try
            {
                IsExporting = true;

                // Export runs on a thread-pool thread. The option properties are read inside the
                // lambda, on that thread, when the task starts.
                var task = Task.Run(() =>
                {
                    exportJob.Export(exportFilePath, FileExportFormat, IncludeFolderData, IncludeOwnerData, IncludeFilePermissionsData,
                        IncludeFilePermissionsDiffData, IncludeOverexposedFilePermissions, IncludeSharePermissionsData,
                        HTMLExportMode, IncludeEventLogData, IncludeNestedMemberData,
                        SeparateCsvFieldsSemicolon, IncludeEmptyGroups,
                        IncludeStatsData, IncludeFolderStatsData, IncludeFileStatsData, IncludePrincipalStatsData, IncludeShareStatsData,
                        IncludePrincipalsReport, IncludePrincipalDetails, IncludeGroupMembers, IncludeMemberOf, IncludePrincipalStatistics,
                        IncludePermissionsTableGroupMembers);
                });

                await task;

                // The completion message carries a callback. When the receiver invokes it with
                // true the exported file is opened, and a failure to open goes to the messenger
                // rather than back to the receiver.
                WeakReferenceMessenger.Default.Send(new ExportCompletedMessage(
                    "PermissionsReporterMessageSaveDialogCloseType", delegate (bool flag)
                    {
                        if (flag)
                        {
                            try
                            {
                                PathHelper.OpenPath(exportFilePath);
                            }
                            catch (Exception exception)
                            {
                                WeakReferenceMessenger.Default.Send(exception);
                            }
                        }
                    }, this));
            }
            catch (Exception exception)
            {
                WeakReferenceMessenger.Default.Send(exception);
            }
            finally
            {
                // Cleared before the cancellation check, so it is reset on success, failure and
                // cancellation alike.
                IsExporting = false;
                // After a cancelled job the export file is deleted, with the delete passed through
                // IgnoreErrors, and a close request is sent.
                if (exportJob.WasCancelled())
                {
                    LanguageUtils.IgnoreErrors(delegate
                    {
                        PathCommon.DeleteFilePathLong(exportFilePath, true);
                    });

                    WeakReferenceMessenger.Default.Send(
                        new CloseRequestMessage(this, "SetFocusToReportGrid"));
                }
            }
        }

        public bool IsCancelled
        {
            // Reports on the latest job only, and is false when no export has run.
            get { return exportJob != null && exportJob.WasCancelled(); }
        }

        /// <summary>
        /// Only signals the job. The file deletion and close request happen in ExportToFileAsync's
        /// finally block once the task ends.
        /// </summary>
        public void CancelExport()
        {
            if (exportJob != null)
            {
                exportJob.Cancel();
            }
        }

        /// <summary>
        /// LoadDefaultConfig and SaveDefaultConfig share this path, so options saved through
        /// SaveDefaultConfigSafely are read by any later constructor call.
        /// </summary>
        static string GetDefaultConfigPath()
        {
            return System.IO.Path.Combine(PathCommon.GetAppDataFolderPath(true, null), "ExportConfig.xml");
        }

        /// <summary>
        /// A null or empty path opens a file dialog, and if it returns no file nothing is loaded.
        /// Missing elements leave their properties unchanged, so a partial file overrides only what
        /// it contains. Malformed XML, an unknown enum name or text Convert.ToBoolean rejects
        /// throws, and settings applied before the failing element stay applied.
        /// </summary>
        public void LoadConfigFromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                var ofd = new OpenFileDialog {DefaultExt = ".xml", Filter = GlobalStrings.XmlFileFilter};
                var result = ofd.ShowDialog();
                if (result != null && result.Value && !string.IsNullOrEmpty(ofd.FileName))
                    filePath = ofd.FileName;
            }
            if (string.IsNullOrEmpty(filePath))
                return;

            var xmlDoc = new XmlDocument();
            xmlDoc.Load(filePath);
            // Both the ReportOptions root and its ExportOptions child must exist, or the call
            // returns with nothing changed. The Version element written by WriteConfigFile is not
            // read.
            var exportConfigNode = xmlDoc.SelectSingleNode("ReportOptions")?.SelectSingleNode("ExportOptions");
            if (exportConfigNode == null)
            {
                return;
            }

            // The saved format is applied before the section flags, so the folder, file, share and
            // owner setters judge the loaded values against the saved format.
            var savedFormatNode = exportConfigNode.SelectSingleNode("FileExportFormat");
            if (savedFormatNode != null)
            {
                // Enum.Parse accepts the numeric text WriteConfigFile writes as well as a member
                // name.
                FileExportFormat = (ExportFileFormat)Enum.Parse(typeof(ExportFileFormat), savedFormatNode.InnerText);
            }
            var includeReportOptionListNode = exportConfigNode.SelectSingleNode("IncludePrincipalsReport");
            if (includeReportOptionListNode != null)
            {
                // Convert.ToBoolean accepts True or False in any letter case, with surrounding
                // spaces, and throws FormatException for other text such as 1.
                IncludePrincipalsReport = Convert.ToBoolean(includeReportOptionListNode.InnerText);
            }
            var includeNestedMembersNode = exportConfigNode.SelectSingleNode("IncludeNestedMemberData");
            if (includeNestedMembersNode != null)
            {
                IncludeNestedMemberData = Convert.ToBoolean(includeNestedMembersNode.InnerText);
            }
            var includeEmptyGroupsNode = exportConfigNode.SelectSingleNode("IncludeEmptyGroups");
            if (includeEmptyGroupsNode != null)
            {
                IncludeEmptyGroups = Convert.ToBoolean(includeEmptyGroupsNode.InnerText);
            }
            var includeEventLogDataNode = exportConfigNode.SelectSingleNode("IncludeEventLogData");
            if (includeEventLogDataNode != null)
            {
                IncludeEventLogData = Convert.ToBoolean(includeEventLogDataNode.InnerText);
            }
            var includeOwnerDataNode = exportConfigNode.SelectSingleNode("IncludeOwnerData");
            if (includeOwnerDataNode != null)
            {
                // Example: for a file saved with Csv, Csv is applied first, so this setter and the
                // file, folder and share setters drop their values and the stored flags keep what
                // they had.
                IncludeOwnerData = Convert.ToBoolean(includeOwnerDataNode.InnerText);
            }
            var includeFilePermissionsDataNode = exportConfigNode.SelectSingleNode("IncludeFilePermissionsData");
            if (includeFilePermissionsDataNode != null)
            {
                IncludeFilePermissionsData = Convert.ToBoolean(includeFilePermissionsDataNode.InnerText);
            }
            var includeFilePermissionsDiffDataNode = exportConfigNode.SelectSingleNode("IncludeFilePermissionsDiffData");
            if (includeFilePermissionsDiffDataNode != null)
            {
                IncludeFilePermissionsDiffData = Convert.ToBoolean(includeFilePermissionsDiffDataNode.InnerText);
            }
            var includeOverExposedFilePermissionsDataNode = exportConfigNode.SelectSingleNode("IncludeOverexposedFilePermissions");
            if (includeOverExposedFilePermissionsDataNode != null)
            {
                IncludeOverexposedFilePermissions = Convert.ToBoolean(includeOverExposedFilePermissionsDataNode.InnerText);
            }
            var includeFolderDataNode = exportConfigNode.SelectSingleNode("IncludeFolderData");
            if (includeFolderDataNode != null)
            {
                IncludeFolderData = Convert.ToBoolean(includeFolderDataNode.InnerText);
            }
            var includeSharePermissionsDataNode = exportConfigNode.SelectSingleNode("IncludeSharePermissionsData");
            if (includeSharePermissionsDataNode != null)
            {
                IncludeSharePermissionsData = Convert.ToBoolean(includeSharePermissionsDataNode.InnerText);
            }

            var includeStatsDataNode = exportConfigNode.SelectSingleNode("IncludeStatsData");
            if (includeStatsDataNode != null)
            {
                // IncludeStatsData keeps no stored value, so this assignment only raises
                // notifications.
                IncludeStatsData = Convert.ToBoolean(includeStatsDataNode.InnerText);
            }
            var includeFolderStatsDataNode = exportConfigNode.SelectSingleNode("IncludeFolderStatsData");
            if (includeFolderStatsDataNode != null)
            {
                IncludeFolderStatsData = Convert.ToBoolean(includeFolderStatsDataNode.InnerText);
            }
            var includeFileStatsDataNode = exportConfigNode.SelectSingleNode("IncludeFileStatsData");
            if (includeFileStatsDataNode != null)
            {
                IncludeFileStatsData = Convert.ToBoolean(includeFileStatsDataNode.InnerText);
            }
            var includePrincipalStatsDataNode = exportConfigNode.SelectSingleNode("IncludePrincipalStatsData");
            if (includePrincipalStatsDataNode != null)
            {
                IncludePrincipalStatsData = Convert.ToBoolean(includePrincipalStatsDataNode.InnerText);
            }
            var includeShareStatsDataNode = exportConfigNode.SelectSingleNode("IncludeShareStatsData");
            if (includeShareStatsDataNode != null)
            {
                IncludeShareStatsData = Convert.ToBoolean(includeShareStatsDataNode.InnerText);
            }

            var includePrincipalsReportDataNode = exportConfigNode.SelectSingleNode("IncludePrincipalsReport");
            if (includePrincipalsReportDataNode != null)
            {
                IncludePrincipalsReport = Convert.ToBoolean(includePrincipalsReportDataNode.InnerText);
            }
            var includePrincipalDetailsDataNode = exportConfigNode.SelectSingleNode("IncludePrincipalDetails");
            if (includePrincipalDetailsDataNode != null)
            {
                IncludePrincipalDetails = Convert.ToBoolean(includePrincipalDetailsDataNode.InnerText);
            }
            var includeGroupMembersDataNode = exportConfigNode.SelectSingleNode("IncludeGroupMembers");
            if (includeGroupMembersDataNode != null)
            {
                IncludeGroupMembers = Convert.ToBoolean(includeGroupMembersDataNode.InnerText);
            }
            var includeMemberOfDataNode = exportConfigNode.SelectSingleNode("IncludeMemberOf");
            if (includeMemberOfDataNode != null)
            {
                IncludeMemberOf = Convert.ToBoolean(includeMemberOfDataNode.InnerText);
            }
            var includePrincipalStatisticsDataNode = exportConfigNode.SelectSingleNode("IncludePrincipalStatistics");
            if (includePrincipalStatisticsDataNode != null)
            {
                IncludePrincipalStatistics = Convert.ToBoolean(includePrincipalStatisticsDataNode.InnerText);
            }
            var includePermissionsTableGroupMembersDataNode = exportConfigNode.SelectSingleNode("IncludePermissionsTableGroupMembers");
            if (includePermissionsTableGroupMembersDataNode != null)
            {
                IncludePermissionsTableGroupMembers = Convert.ToBoolean(includePermissionsTableGroupMembersDataNode.InnerText);
            }

            // The format element is applied again after the section flags. Its setter also resets
            // HTMLExportMode, so the saved mode is read after it.
            var fileExportFormatNode = exportConfigNode.SelectSingleNode("FileExportFormat");
            if (fileExportFormatNode != null)
            {
                FileExportFormat = (ExportFileFormat)Enum.Parse(typeof(ExportFileFormat), fileExportFormatNode.InnerText);
            }
            var htmlExportModeNode = exportConfigNode.SelectSingleNode("HTMLExportMode");
            if (htmlExportModeNode != null)
            {
                HTMLExportMode = (HtmlReportExporter.HTMLExportMode)Enum.Parse(typeof(HtmlReportExporter.HTMLExportMode), htmlExportModeNode.InnerText);
            }

            var promptOpenExportFileNode = exportConfigNode.SelectSingleNode("PromptOpenExportFile");
            if (promptOpenExportFileNode != null)
            {
                PromptOpenExportFile = Convert.ToBoolean(promptOpenExportFileNode.InnerText);
            }

            var separateCsvSemicolSettingNode = exportConfigNode.SelectSingleNode("SeparateCsvFieldsSemicolon");
            if (separateCsvSemicolSettingNode != null)
            {
                SeparateCsvFieldsSemicolon = Convert.ToBoolean(separateCsvSemicolSettingNode.InnerText);
            }

            // A Column needs both an IsChecked and a ColumnOption child, or it is skipped. Options
            // are matched by enum value: ones not in the list are ignored, and list columns absent
            // from the file keep their check state. This runs after the format is applied, so
            // saved check states override the all-checked state that Xml sets.
            var permissionsTableColSettingNode = exportConfigNode.SelectSingleNode("PermissionsTableColumns");
            if (permissionsTableColSettingNode != null)
            {
                XmlNodeList? elements = permissionsTableColSettingNode.SelectNodes("Column");
                if (elements != null)
                {
                    foreach (XmlNode node in elements)
                    {
                        var nodeDescrip = node?.SelectSingleNode("IsChecked");
                        if (nodeDescrip != null)
                        {
                            var nodeOption = node?.SelectSingleNode("ColumnOption");
                            if (nodeOption != null)
                            {
                                var colOption = (FolderPermissionsColumnEnum)
                                    Enum.Parse(typeof(FolderPermissionsColumnEnum), nodeOption.InnerText);
                                var permsColOption = FolderPermissionsColumns.Find(column => column.FolderPermissionsColumnOption == colOption);
                                if (permsColOption != null)
                                {
                                    permsColOption.IsChecked = Convert.ToBoolean(nodeDescrip.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            // Same matching as the folder section, using the file columns and their enum type.
            var fileOptionsSettingNode = exportConfigNode.SelectSingleNode("FileOptionsColumns");
            if (fileOptionsSettingNode != null)
            {
                XmlNodeList? elements = fileOptionsSettingNode.SelectNodes("Column");
                if (elements != null)
                {
                    foreach (XmlNode node in elements)
                    {
                        var nodeDescrip = node?.SelectSingleNode("IsChecked");
                        if (nodeDescrip != null)
                        {
                            var nodeOption = node?.SelectSingleNode("ColumnOption");
                            if (nodeOption != null)
                            {
                                var colOption = (FilePermissionsColumnEnum)Enum.Parse(typeof(FilePermissionsColumnEnum), nodeOption.InnerText);
                                var permsFileOption = FilePermissionsColumns.Find(e => e.FilePermissionsColumnOption == colOption);
                                if (permsFileOption != null)
                                {
                                    permsFileOption.IsChecked = Convert.ToBoolean(nodeDescrip.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            // Same matching again, for the share columns.
            var shareOptionsSettingNode = exportConfigNode.SelectSingleNode("ShareOptionsColumns");
            if (shareOptionsSettingNode != null)
            {
                XmlNodeList? elements = shareOptionsSettingNode.SelectNodes("Column");
                if (elements != null)
                {
                    foreach (XmlNode node in elements)
                    {
                        var nodeDescrip = node?.SelectSingleNode("IsChecked");
                        if (nodeDescrip != null)
                        {
                            var nodeOption = node?.SelectSingleNode("ColumnOption");
                            if (nodeOption != null)
                            {
                                var colOption = (SharePermissionsColumnEnum)Enum.Parse(typeof(SharePermissionsColumnEnum), nodeOption.InnerText);
                                var permsShareOption = SharePermissionsColumns.Find(e => e.SharePermissionsColumnOption == colOption);
                                if (permsShareOption != null)
                                {
                                    permsShareOption.IsChecked = Convert.ToBoolean(nodeDescrip.InnerText);
                                }
                            }
                        }
                    }
                }
            }

            // Same matching again, for the owner report columns.
            var ownerOptionsSettingNode = exportConfigNode.SelectSingleNode("OwnerReportOptionsColumns");
            if (ownerOptionsSettingNode != null)
            {
                XmlNodeList? elements = ownerOptionsSettingNode.SelectNodes("Column");
                if (elements != null)
                {
                    foreach (XmlNode node in elements)
                    {
                        var nodeDescrip = node?.SelectSingleNode("IsChecked");
                        if (nodeDescrip != null)
                        {
                            var nodeOption = node?.SelectSingleNode("ColumnOption");
                            if (nodeOption != null)
                            {
                                var colOption = (OwnerReportColumnEnum)Enum.Parse(typeof(OwnerReportColumnEnum), nodeOption.InnerText);
                                var ownerRepOption = OwnerReportColumns.Find(e => e.OwnerReportColumnEnumOption == colOption);
                                if (ownerRepOption != null)
                                {
                                    ownerRepOption.IsChecked = Convert.ToBoolean(nodeDescrip.InnerText);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used by the save command. Failures are wrapped with a prefixed message, keeping the
        /// original as inner exception, and sent to the messenger instead of thrown.
        /// </summary>
        public void SaveExportConfig(string filePath)
        {
            try
            {
                WriteConfigFile(filePath);
            }
            catch (Exception exception)
            {
                WeakReferenceMessenger.Default.Send(new Exception("Error at ViewModelExecutePermissions.SaveExportConfigFile: " + exception.Message, exception));
            }
        }

        /// <summary>
        /// Writes the getter values, not the stored flags, so a value forced by the format is what
        /// lands in the file. Example: with Csv selected, IncludeFilePermissionsData is written as
        /// false even when its stored flag is true.
        /// </summary>
        public void WriteConfigFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                var sfd = new SaveFileDialog
                    {FileName = "ExportOptions", DefaultExt = ".xml", Filter = GlobalStrings.XmlFileFilter};
                var result = sfd.ShowDialog();
                if (result != null && result.Value && !string.IsNullOrEmpty(sfd.FileName))
                    filePath = sfd.FileName;
            }
            if (string.IsNullOrEmpty(filePath))
                return;

            var settings = new XmlWriterSettings {Indent = true};
            // FileMode.Create overwrites an existing file at the path.
            using (var fs = new FileStream(filePath, FileMode.Create))
            {
                using (var writer = XmlWriter.Create(fs, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("ReportOptions");
                    writer.WriteElementString("Version", Assembly.GetExecutingAssembly().GetName().Version?.ToString());
                    writer.WriteStartElement("ExportOptions");
                    writer.WriteElementBool("IncludeNestedMemberData", IncludeNestedMemberData);
                    writer.WriteElementBool("IncludeEmptyGroups", IncludeEmptyGroups);
                    writer.WriteElementBool("IncludeEventLogData", IncludeEventLogData);
                    writer.WriteElementBool("IncludeOwnerData", IncludeOwnerData);
                    writer.WriteElementBool("IncludeFilePermissionsData", IncludeFilePermissionsData);
                    writer.WriteElementBool("IncludeFilePermissionsDiffData", IncludeFilePermissionsDiffData);
                    writer.WriteElementBool("IncludeOverexposedFilePermissions", IncludeOverexposedFilePermissions);
                    writer.WriteElementBool("IncludeFolderData", IncludeFolderData);
                    writer.WriteElementBool("IncludeSharePermissionsData", IncludeSharePermissionsData);

                    writer.WriteElementBool("IncludeStatsData", IncludeStatsData);
                    writer.WriteElementBool("IncludeFolderStatsData", IncludeFolderStatsData);
                    writer.WriteElementBool("IncludeFileStatsData", IncludeFileStatsData);
                    writer.WriteElementBool("IncludePrincipalStatsData", IncludePrincipalStatsData);
                    writer.WriteElementBool("IncludeShareStatsData", IncludeShareStatsData);

                    writer.WriteElementBool("IncludePrincipalsReport", IncludePrincipalsReport);
                    writer.WriteElementBool("IncludePrincipalDetails", IncludePrincipalDetails);
                    writer.WriteElementBool("IncludeGroupMembers", IncludeGroupMembers);
                    writer.WriteElementBool("IncludeMemberOf", IncludeMemberOf);
                    writer.WriteElementBool("IncludePrincipalStatistics", IncludePrincipalStatistics);
                    writer.WriteElementBool("IncludePermissionsTableGroupMembers", IncludePermissionsTableGroupMembers);

                    // Enums are written as integers and read back through Enum.Parse, so
                    // renumbering ExportFileFormat or HTMLExportMode changes the meaning of files
                    // already saved.
                    writer.WriteElementInt("FileExportFormat", (int)FileExportFormat);
                    writer.WriteElementInt("HTMLExportMode", (int)HTMLExportMode);
                    writer.WriteElementBool("PromptOpenExportFile", PromptOpenExportFile);
                    writer.WriteElementBool("SeparateCsvFieldsSemicolon", SeparateCsvFieldsSemicolon);
                    WriteReportColumnsCollection(writer, "PermissionsTableColumns", FolderPermissionsColumns);
                    WriteReportColumnsCollection(writer, "FileOptionsColumns", FilePermissionsColumns);
                    WriteReportColumnsCollection(writer, "ShareOptionsColumns", SharePermissionsColumns);
                    WriteReportColumnsCollection(writer, "OwnerReportOptionsColumns", OwnerReportColumns);

                    // Only ExportOptions is closed explicitly; WriteEndDocument closes the
                    // still-open ReportOptions root.
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
        }

        /// <summary>
        /// Takes IEnumerable&lt;ColumnBase&gt; so each of the four typed lists can be passed
        /// through covariance. ColumnName is written for readers of the file, while the loader
        /// matches columns only by ColumnOption.
        /// </summary>
        static void WriteReportColumnsCollection(XmlWriter writer, string sectionName, IEnumerable<ColumnBase> reportColumns)
        {
            writer.WriteStartElement(sectionName);
            foreach (var reportColumn in reportColumns)
            {
                writer.WriteStartElement("Column");
                writer.WriteElementString("ColumnName", reportColumn.ColumnDescription);
                writer.WriteElementInt("ColumnOption", reportColumn.ColumnOptionAsInt);
                writer.WriteElementBool("IsChecked", reportColumn.IsChecked);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Selects tab index 1; ShowFileColumnsTab selects 2 and the constructor 0.
        /// </summary>
        void ShowFolderColumnsTab()
        {
            SelectedTabIndex = 1;
        }

        void ShowFileColumnsTab()
        {
            SelectedTabIndex = 2;
        }

        /// <summary>
        /// A missing default file is not an error, and the current values stay. Errors from a file
        /// that exists but cannot be read propagate to the caller, which in the constructor is
        /// LanguageUtils.IgnoreErrors.
        /// </summary>
        void LoadDefaultConfig()
        {
            var configPath = GetDefaultConfigPath();
            if (PathCommon.GetFileExistsLong(configPath))
            {
                LoadConfigFromFile(configPath);
            }
        }

        /// <summary>
        /// Always passes a non-empty path, so no save dialog appears.
        /// </summary>
        void SaveDefaultConfig()
        {
            WriteConfigFile(GetDefaultConfigPath());
        }

    }
}
