/*
 * Backs an export dialog by holding the output format, which report sections to include and which
 * columns each table shows, and then running the export. Most include getters combine a stored
 * field with the current format, so one field can read true under HTML and false under CSV.
 * Changing FileExportFormat re-raises every format-dependent property through a fixed list of name
 * ids. Options are saved as XML by WriteExportConfigFile and read back by ReadExportConfigFile,
 * which must apply the format before the include flags. ExportCommand checks the license for
 * non-HTML formats and asks for a path, then ExportToFileAsync runs a ReportExporter on a worker
 * thread and reports errors as messages.
 */
using System.Xml;
using System.Windows;
using Microsoft.Win32;
using System.Collections.Generic;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.Extensions;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.ViewModel;
using System;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using PermissionsReporter.Core.Utility;
using System.Threading.Tasks;
using PermissionsReporter.Licensing;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Model.Columns;
using System.IO;
using ExportFileFormat = ReportExporter.ExportFileFormat;

namespace Views
{
	/// <summary>
	/// Its properties are bound by a view. Errors from commands are sent through
	/// WeakReferenceMessenger rather than thrown, so a registered recipient must show them.
	/// </summary>
	public sealed class ReportExportViewModel : ViewModelBase
	{
		/// <summary>
		/// Ids that RaiseFormatDependentPropertiesChanged passes to StringLookup.Get after each
		/// format change, each giving a property name to notify. A new property whose getter reads
		/// FileExportFormat needs its id here, or bound controls keep showing the value for the old
		/// format.
		/// </summary>
		private static readonly int[] FormatDependentPropertyNameIds =
		{
			-492064807, -492064800, -492064888, -492064880, -492064837, -492065213, -492065177, -492065268,
			-492065233, -492064932, -492065084, -492072167, -492072020, -492072382, -492065055, -492072457,
			-492065151, -492072901, -492065094, -492072140, -492072204, -492072508, -492071975, -492072085,
			-492072435, -492072687, -492065452, -492072125, -492072051, -492072415, -492072228, -492072594,
			-492072585, -492072282, -492072289, -492072636, -492072466, -492072535, -492072884, -492072879,
			-492072847, -492072939, -492072721, -492072819, -492072809, -492072771
		};

		/// <summary>
		/// Holds the exporter from the latest run. It is null until the first export and kept
		/// afterwards, so IsCancelled and CancelExport act on the most recent one.
		/// </summary>
		private ReportExporter exporter;
		private int selectedTabIndex;
		private bool isExporting;
		/// <summary>
		/// These column lists are created once in the constructor and never replaced. Only the
		/// IsChecked flags of their items change, set by the view, by a loaded config or by
		/// switching to XML.
		/// </summary>
		private readonly List<FolderPermissionsColumn> folderPermissionsColumns;
		private readonly List<FilePermissionsColumn> filePermissionsColumns;
		private readonly List<SharePermissionsColumn> sharePermissionsColumns;
		private bool separateCsvFieldsSemicolon;
		private bool promptOpenExportFile;
		/// <summary>
		/// These fields store the user's choice. The public getters may override them by format, so
		/// a field and its property can disagree.
		/// </summary>
		private bool includeFolderData;
		private bool includeFilePermissionsData;
		private bool includeFilePermissionsDiffData;
		private bool includeOverexposedFilePermissions;
		private bool includeEmptyGroups;
		private bool includeNestedMemberData;
		private bool includeEventLogData;
		private bool includeOwnerData;
		private bool includeSharePermissionsData;
		private bool includeFolderStatsData;
		private bool includeFileStatsData;
		private bool includePrincipalStatsData;
		private bool includeShareStatsData;
		private bool includePrincipalsReport;
		private bool includePrincipalDetails;
		private bool includeGroupMembers;
		private bool includeMemberOf;
		private bool includePrincipalStatistics;
		private bool includePermissionsTableGroupMembers;
		private HtmlReportWriter.HTMLExportMode htmlExportMode;
		private ExportFileFormat fileExportFormat;

		/// <summary>
		/// The include setters below run while fileExportFormat still holds its default value, so
		/// the guarded ones (folder, file, owner, share) store a value only if that default makes
		/// IncludeReportOptionEnabled true.
		/// </summary>
		public ReportExportViewModel()
		{
			PromptOpenExportFile = true;

			IncludeNestedMemberData = true;
			IncludeEmptyGroups = false;
			IncludeOwnerData = true;
			IncludeFilePermissionsData = true;
			IncludeFilePermissionsDiffData = true;
			IncludeOverexposedFilePermissions = true;
			IncludeFolderData = true;
			IncludeSharePermissionsData = true;
			IncludeEventLogData = true;
			SeparateCsvFieldsSemicolon = false;

			// IncludeStatsData keeps no field, so this assignment only raises notifications. Its
			// value always comes from the format.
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

			// The column lists are built after the flags. The getters of IncludeFolderData,
			// IncludeFilePermissionsData, IncludeSharePermissionsData and IncludeOwnerData read
			// these lists' Count and need them to exist.
			folderPermissionsColumns = FolderPermissionsColumn.CreateColumns();
			filePermissionsColumns = FilePermissionsColumn.CreateColumns();
			sharePermissionsColumns = SharePermissionsColumn.CreateColumns();
			OwnerReportColumns = OwnerReportColumn.CreateColumns();

			// This must follow the column setup, because the FileExportFormat setter walks every
			// column list when the format is XML and raises all format-dependent properties.
			FileExportFormat = ExportFileFormat.Html;
			HTMLExportMode = HtmlReportWriter.HTMLExportMode.Tree;

			// The export runs in three stages: a license check for non-HTML formats, then choosing
			// the output path, then the asynchronous export. Any stage can end the command early.
			ExportCommand = new AsyncRelayCommand(async () =>
			{
				// HTML needs no license. For any other format a LicenseException shows a message
				// when a main window exists, and the command stops either way.
				if (FileExportFormat != ExportFileFormat.Html)
				{
					// No license check required for HTML 
					try
					{
						LicenseChecker.CheckPermission("ReportExportToCsvPermission", GlobalSettings.Instance.License);
					}
					catch (LicenseException)
					{
						if (Application.Current.MainWindow != null)
						{
							LicenseChecker.ShowLicenseMessage(Application.Current.MainWindow, "Sorry but this feature is not available in the current version. Please upgrade to a version that supports " + GlobalStrings.ApplicationName + " Export capability, if needed, then come back and try this again." );
						}
						return;
					}
				}

				try
				{
					// A null or empty path ends the command without exporting and without sending
					// an error.
					string selectedOutPath = ReportExporter.GetExportFilePath(FileExportFormat);
					if (string.IsNullOrEmpty(selectedOutPath))
					{
						return;
					}

					await ExportToFileAsync(selectedOutPath);
				}
				catch (Exception ex)
				{
					// Failures from choosing the path or running the export go to the messenger as
					// Exception messages instead of escaping the async command.
					WeakReferenceMessenger.Default.Send(ex);
				}
			});

			HelpCommand = new RelayCommand(ShowHelp);
			// These commands only switch SelectedTabIndex. Indexes 1 and 2 refer to tab positions
			// in the bound view.
			ChooseFolderColumnsCommand = new RelayCommand(() =>
			{
				SelectedTabIndex = 1;
			});
			ChooseFileColumnsCommand = new RelayCommand( () =>
			{
				SelectedTabIndex = 2;
			});
			// The command parameter is the target path. A null or empty path makes
			// WriteExportConfigFile show a save dialog. Failures are wrapped with a hint that
			// permissions may be the cause.
			SaveExportConfigCommand = new RelayCommand<string>(e =>
			{
				try
				{
					WriteExportConfigFile(e);
				}
				catch (Exception ee)
				{
					WeakReferenceMessenger.Default.Send(new Exception("Error saving options, this may be a permissions problem. The following information is available:\r\n\r\n" + ee.Message, ee));
				}
			});
			LoadExportConfigCommand = new RelayCommand<string>(e =>
			{
				LoadExportConfig(e);
			});
			// Opens the application template path in whatever program PathHelper.OpenPath chooses.
			// Errors are sent as messages.
			EditHtmlStyleCommand = new RelayCommand(() =>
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

			// Saved options are restored at startup from the same file that
			// GetDefaultExportConfigPath names. Errors are ignored, so a missing or broken file
			// leaves the defaults above, or whatever part loaded before the failure.
			PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() =>
			{
				string csvTemplateFile = System.IO.Path.Combine(PathCommon.GetAppDataFolderPath(true), "csvTemplate.xml");
				if (PathCommon.GetFileExistsLong(csvTemplateFile))
				{
					ReadExportConfigFile(csvTemplateFile);
				}
			});

			// The tab is reset after loading so the dialog opens on the first tab.
			SelectedTabIndex = 0;
		}

		#region Properties

		/// <summary>
		/// There is no equality check here, so assigning the current index still raises a
		/// notification.
		/// </summary>
		public int SelectedTabIndex
		{
			get => selectedTabIndex;
			set
			{
				selectedTabIndex = value;
				OnPropertyChanged(StringLookup.Get(-492091280));
			}
		}

		public bool IsExporting
		{
			get => isExporting;
			set
			{
				if (isExporting != value)
				{
					isExporting = value;
					OnPropertyChanged(StringLookup.Get(-492071005));
				}
			}
		}

		/// <summary>
		/// Rich formats are HTML, Excel and PDF. Many enable flags below use this group, while CSV
		/// and XML each get their own rules.
		/// </summary>
		public bool IsRichExportFormat
		{
			get
			{
				ExportFileFormat format = FileExportFormat;
				return format == ExportFileFormat.Html || format == ExportFileFormat.Excel || format == ExportFileFormat.Pdf;
			}
		}

		public bool IsCsvExportFormat => FileExportFormat == ExportFileFormat.Csv;

		public bool IsXmlExportFormat => FileExportFormat == ExportFileFormat.Xml;

		public bool IsHtmlExportFormat => FileExportFormat == ExportFileFormat.Html;

		/// <summary>
		/// Each known format maps to a looked-up text. A format outside the five cases gives an
		/// empty string.
		/// </summary>
		public string FormatDescription
		{
			get
			{
				switch (FileExportFormat)
				{
					case ExportFileFormat.Xml:
						return StringLookup.Get(-492071347);
					case ExportFileFormat.Html:
						return StringLookup.Get(-492071397);
					case ExportFileFormat.Excel:
						return StringLookup.Get(-492071193);
					case ExportFileFormat.Pdf:
						return StringLookup.Get(-492071607);
					case ExportFileFormat.Csv:
						return StringLookup.Get(-492071657);
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// HTML and PDF share one note, and Excel and CSV share another.
		/// </summary>
		public string FormatScalabilityNote
		{
			get
			{
				switch (FileExportFormat)
				{
					case ExportFileFormat.Xml:
						return StringLookup.Get(-492071450);
					case ExportFileFormat.Html:
					case ExportFileFormat.Pdf:
						return StringLookup.Get(-492071517);
					case ExportFileFormat.Excel:
					case ExportFileFormat.Csv:
						return StringLookup.Get(-492071828);
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// An unknown format falls back to a looked-up default symbol instead of an empty string.
		/// </summary>
		public string FormatIconSymbol
		{
			get
			{
				switch (FileExportFormat)
				{
					case ExportFileFormat.Xml:
						return StringLookup.Get(-492071918);
					case ExportFileFormat.Html:
						return StringLookup.Get(-492071877);
					case ExportFileFormat.Excel:
						return StringLookup.Get(-492071737);
					case ExportFileFormat.Pdf:
						return StringLookup.Get(-492071725);
					case ExportFileFormat.Csv:
						return StringLookup.Get(-492071683);
					default:
						return StringLookup.Get(-492071794);
				}
			}
		}

		/// <summary>
		/// The column choosers are off for XML, because the FileExportFormat setter checks every
		/// column whenever XML is chosen.
		/// </summary>
		public bool IsFolderPermissionsColumnChooserEnabled => !IsXmlExportFormat && IncludeFolderData;

		public bool IsFilePermissionsColumnChooserEnabled => !IsXmlExportFormat && IncludeFilePermissionsData;

		public bool IsSharePermissionsColumnChooserEnabled => !IsXmlExportFormat && IncludeSharePermissionsData;

		public bool IsOwnerReportColumnChooserEnabled => !IsXmlExportFormat && IncludeOwnerData;

		public List<FolderPermissionsColumn> FolderPermissionsColumns => folderPermissionsColumns;

		public List<FilePermissionsColumn> FilePermissionsColumns => filePermissionsColumns;

		public List<SharePermissionsColumn> SharePermissionsColumns => sharePermissionsColumns;

		public List<OwnerReportColumn> OwnerReportColumns { get; set; }

		/// <summary>
		/// This is false for CSV and XML. The guarded setters for folder, file, share and owner
		/// data silently ignore assignments while it is false.
		/// </summary>
		public bool IncludeReportOptionEnabled => !IsCsvExportFormat && !IsXmlExportFormat;

		public bool IncludeGroupMembersOptionEnabled => IsRichExportFormat;

		/// <summary>
		/// Nested members can be chosen only when group members are available (a rich format) and
		/// the principals report is on.
		/// </summary>
		public bool IncludeNestedGroupMembersOptionEnabled => IncludeGroupMembersOptionEnabled && IncludePrincipalsReport;

		public bool IncludeEventLogOptionEnabled => IsRichExportFormat;

		/// <summary>
		/// The folder data type choice exists only for HTML, whose mode switches between Tree and
		/// Flat.
		/// </summary>
		public bool FolderDataTypeSelectionEnabled => IncludeFolderData && FileExportFormat == ExportFileFormat.Html;

		public bool FilePermissionsDiffDataSelectionEnabled => IncludeReportOptionEnabled && IncludeFilePermissionsData;

		public bool OverexposedFilePermissionsSelectionEnabled => IncludeReportOptionEnabled && IncludeFilePermissionsData;

		public bool IncludeStatsOptionEnabled => IsRichExportFormat;

		public bool IncludeIndividualStatsOptionEnabled => IncludeStatsOptionEnabled && IncludeStatsData;

		public bool IncludePrincipalsReportOptionEnabled => IsRichExportFormat;

		public bool IncludePrincipalsReportDetailsEnabled => IncludePrincipalsReportOptionEnabled && IncludePrincipalsReport;

		public bool IsCsvSeparatorOptionEnabled => IsCsvExportFormat;

		/// <summary>
		/// The stats toggles are enabled for every format except CSV, and only when their section
		/// is included.
		/// </summary>
		public bool IsFolderStatsEnabled => IncludeFolderData && (IsRichExportFormat || IsXmlExportFormat);

		public bool IsFileStatsEnabled => IncludeFilePermissionsData && (IsRichExportFormat || IsXmlExportFormat);

		public bool IsShareStatsEnabled => IncludeSharePermissionsData && (IsRichExportFormat || IsXmlExportFormat);

		public bool IsPermissionsTableGroupMembersEnabled => IncludeFolderData && IsRichExportFormat;

		public bool SeparateCsvFieldsSemicolon
		{
			get => separateCsvFieldsSemicolon;
			set
			{
				if (separateCsvFieldsSemicolon != value)
				{
					separateCsvFieldsSemicolon = value;
					OnPropertyChanged(StringLookup.Get(-492071777));
				}
			}
		}

		public bool PromptOpenExportFile
		{
			get => promptOpenExportFile;
			set
			{
				if (promptOpenExportFile != value)
				{
					promptOpenExportFile = value;
					OnPropertyChanged(StringLookup.Get(-492071746));
				}
			}
		}

		/// <summary>
		/// CSV and XML force folder data on. Other formats use the stored choice, and no folder
		/// columns forces it off. For example, CSV with five columns reads true even if the field
		/// is false, while HTML with the field true and no columns reads false.
		/// </summary>
		public bool IncludeFolderData
		{
			get
			{
				bool alwaysIncluded = FileExportFormat == ExportFileFormat.Xml || FileExportFormat == ExportFileFormat.Csv;
				return (alwaysIncluded || includeFolderData) && FolderPermissionsColumns.Count > 0;
			}
			// Under CSV or XML the assignment is dropped, so the earlier choice returns when the
			// user moves back to a rich format. The five notifications cover the getters that read
			// this flag.
			set
			{
				if (includeFolderData != value && IncludeReportOptionEnabled)
				{
					includeFolderData = value;
					OnPropertyChanged(StringLookup.Get(-492072125));
					OnPropertyChanged(StringLookup.Get(-492072085));
					OnPropertyChanged(StringLookup.Get(-492072167));
					OnPropertyChanged(StringLookup.Get(-492072140));
					OnPropertyChanged(StringLookup.Get(-492071975));
				}
			}
		}

		/// <summary>
		/// CSV always excludes file permissions. XML forces them on when file columns exist. Rich
		/// formats use the stored choice.
		/// </summary>
		public bool IncludeFilePermissionsData
		{
			get
			{
				if (FileExportFormat == ExportFileFormat.Csv)
				{
					return false;
				}

				return (FileExportFormat == ExportFileFormat.Xml || includeFilePermissionsData) && FilePermissionsColumns.Count > 0;
			}
			set
			{
				if (includeFilePermissionsData != value && IncludeReportOptionEnabled)
				{
					includeFilePermissionsData = value;
					OnPropertyChanged(StringLookup.Get(-492072051));
					OnPropertyChanged(StringLookup.Get(-492072020));
					OnPropertyChanged(StringLookup.Get(-492072382));
					OnPropertyChanged(StringLookup.Get(-492072435));
					OnPropertyChanged(StringLookup.Get(-492072415));
					OnPropertyChanged(StringLookup.Get(-492072228));
					OnPropertyChanged(StringLookup.Get(-492072204));
				}
			}
		}

		/// <summary>
		/// This is stored as is. Whether it can be chosen is decided by
		/// FilePermissionsDiffDataSelectionEnabled, which reads IncludeFilePermissionsData.
		/// </summary>
		public bool IncludeFilePermissionsDiffData
		{
			get => includeFilePermissionsDiffData;
			set
			{
				if (includeFilePermissionsDiffData != value)
				{
					includeFilePermissionsDiffData = value;
					OnPropertyChanged(StringLookup.Get(-492072415));
				}
			}
		}

		public bool IncludeOverexposedFilePermissions
		{
			get => includeOverexposedFilePermissions;
			set
			{
				if (includeOverexposedFilePermissions != value)
				{
					includeOverexposedFilePermissions = value;
					OnPropertyChanged(StringLookup.Get(-492072228));
				}
			}
		}

		/// <summary>
		/// This is off whenever the principals report is off. Otherwise XML forces it on, rich
		/// formats use the stored choice, and CSV reads false.
		/// </summary>
		public bool IncludeEmptyGroups
		{
			get
			{
				if (!IncludePrincipalsReport)
				{
					return false;
				}

				return FileExportFormat == ExportFileFormat.Xml
					|| ((FileExportFormat == ExportFileFormat.Excel || FileExportFormat == ExportFileFormat.Html || FileExportFormat == ExportFileFormat.Pdf) && includeEmptyGroups);
			}
			set
			{
				if (includeEmptyGroups != value)
				{
					includeEmptyGroups = value;
					OnPropertyChanged(StringLookup.Get(-492072289));
				}
			}
		}

		/// <summary>
		/// This follows the same rules as IncludeEmptyGroups: it needs the principals report, is
		/// forced on for XML, and is off for CSV.
		/// </summary>
		public bool IncludeNestedMemberData
		{
			get
			{
				if (!IncludePrincipalsReport)
				{
					return false;
				}

				return FileExportFormat == ExportFileFormat.Xml
					|| ((FileExportFormat == ExportFileFormat.Excel || FileExportFormat == ExportFileFormat.Html || FileExportFormat == ExportFileFormat.Pdf) && includeNestedMemberData);
			}
			set
			{
				if (includeNestedMemberData != value)
				{
					includeNestedMemberData = value;
					OnPropertyChanged(StringLookup.Get(-492072282));
				}
			}
		}

		/// <summary>
		/// XML forces event logs on, rich formats use the stored choice, and CSV reads false. The
		/// principals report has no effect here.
		/// </summary>
		public bool IncludeEventLogData
		{
			get
			{
				return FileExportFormat == ExportFileFormat.Xml
					|| ((FileExportFormat == ExportFileFormat.Excel || FileExportFormat == ExportFileFormat.Html || FileExportFormat == ExportFileFormat.Pdf) && includeEventLogData);
			}
			set
			{
				if (includeEventLogData != value)
				{
					includeEventLogData = value;
					OnPropertyChanged(StringLookup.Get(-492072636));
				}
			}
		}

		/// <summary>
		/// CSV excludes the owner report. XML forces it on when owner columns exist.
		/// </summary>
		public bool IncludeOwnerData
		{
			get
			{
				if (FileExportFormat == ExportFileFormat.Csv)
				{
					return false;
				}

				return (FileExportFormat == ExportFileFormat.Xml || includeOwnerData) && OwnerReportColumns.Count > 0;
			}
			set
			{
				if (includeOwnerData != value && IncludeReportOptionEnabled)
				{
					includeOwnerData = value;
					OnPropertyChanged(StringLookup.Get(-492072594));
				}
			}
		}

		/// <summary>
		/// CSV excludes share permissions. XML forces them on when share columns exist. Its setter
		/// is guarded like the folder and file ones.
		/// </summary>
		public bool IncludeSharePermissionsData
		{
			get
			{
				if (FileExportFormat == ExportFileFormat.Csv)
				{
					return false;
				}

				return (FileExportFormat == ExportFileFormat.Xml || includeSharePermissionsData) && SharePermissionsColumns.Count > 0;
			}
			set
			{
				if (includeSharePermissionsData != value && IncludeReportOptionEnabled)
				{
					includeSharePermissionsData = value;
					OnPropertyChanged(StringLookup.Get(-492072585));
					OnPropertyChanged(StringLookup.Get(-492072687));
					OnPropertyChanged(StringLookup.Get(-492072508));
				}
			}
		}

		/// <summary>
		/// The getter depends only on the format, so it is true for all formats but CSV. The setter
		/// discards its value and only re-raises two dependent names.
		/// </summary>
		public bool IncludeStatsData
		{
			get => IsRichExportFormat || IsXmlExportFormat;
			set
			{
				OnPropertyChanged(StringLookup.Get(-492072466));
				OnPropertyChanged(StringLookup.Get(-492072457));
			}
		}

		/// <summary>
		/// This and the next three stats flags are plain stored values. Their getters ignore the
		/// format, and only the enable flags limit them in the view.
		/// </summary>
		public bool IncludeFolderStatsData
		{
			get => includeFolderStatsData;
			set
			{
				if (includeFolderStatsData != value)
				{
					includeFolderStatsData = value;
					OnPropertyChanged(StringLookup.Get(-492072535));
				}
			}
		}

		public bool IncludeFileStatsData
		{
			get => includeFileStatsData;
			set
			{
				if (includeFileStatsData != value)
				{
					includeFileStatsData = value;
					OnPropertyChanged(StringLookup.Get(-492072884));
				}
			}
		}

		public bool IncludePrincipalStatsData
		{
			get => includePrincipalStatsData;
			set
			{
				if (includePrincipalStatsData != value)
				{
					includePrincipalStatsData = value;
					OnPropertyChanged(StringLookup.Get(-492072879));
				}
			}
		}

		public bool IncludeShareStatsData
		{
			get => includeShareStatsData;
			set
			{
				if (includeShareStatsData != value)
				{
					includeShareStatsData = value;
					OnPropertyChanged(StringLookup.Get(-492072847));
				}
			}
		}

		/// <summary>
		/// XML forces the principals report on, rich formats use the stored choice, and CSV reads
		/// false. The setter raises nine names, because getters such as IncludeEmptyGroups and
		/// IncludeNestedMemberData read this property.
		/// </summary>
		public bool IncludePrincipalsReport
		{
			get
			{
				return FileExportFormat == ExportFileFormat.Xml
					|| ((FileExportFormat == ExportFileFormat.Excel || FileExportFormat == ExportFileFormat.Html || FileExportFormat == ExportFileFormat.Pdf) && includePrincipalsReport);
			}
			set
			{
				if (includePrincipalsReport != value)
				{
					includePrincipalsReport = value;
					OnPropertyChanged(StringLookup.Get(-492072939));
					OnPropertyChanged(StringLookup.Get(-492072901));
					OnPropertyChanged(StringLookup.Get(-492072721));
					OnPropertyChanged(StringLookup.Get(-492072819));
					OnPropertyChanged(StringLookup.Get(-492072809));
					OnPropertyChanged(StringLookup.Get(-492072771));
					OnPropertyChanged(StringLookup.Get(-492072282));
					OnPropertyChanged(StringLookup.Get(-492072289));
					OnPropertyChanged(StringLookup.Get(-492064932));
				}
			}
		}

		public bool IncludePrincipalDetails
		{
			get => includePrincipalDetails;
			set
			{
				if (includePrincipalDetails != value)
				{
					includePrincipalDetails = value;
					OnPropertyChanged(StringLookup.Get(-492072721));
				}
			}
		}

		public bool IncludeGroupMembers
		{
			get => includeGroupMembers;
			set
			{
				if (includeGroupMembers != value)
				{
					includeGroupMembers = value;
					OnPropertyChanged(StringLookup.Get(-492072819));
				}
			}
		}

		public bool IncludeMemberOf
		{
			get => includeMemberOf;
			set
			{
				if (includeMemberOf != value)
				{
					includeMemberOf = value;
					OnPropertyChanged(StringLookup.Get(-492072809));
				}
			}
		}

		public bool IncludePrincipalStatistics
		{
			get => includePrincipalStatistics;
			set
			{
				if (includePrincipalStatistics != value)
				{
					includePrincipalStatistics = value;
					OnPropertyChanged(StringLookup.Get(-492072771));
				}
			}
		}

		public bool IncludePermissionsTableGroupMembers
		{
			get => includePermissionsTableGroupMembers;
			set
			{
				if (includePermissionsTableGroupMembers != value)
				{
					includePermissionsTableGroupMembers = value;
					OnPropertyChanged(StringLookup.Get(-492064909));
				}
			}
		}

		/// <summary>
		/// The FileExportFormat setter overwrites this on every format change, so a mode chosen
		/// before switching formats is lost.
		/// </summary>
		public HtmlReportWriter.HTMLExportMode HTMLExportMode
		{
			get => htmlExportMode;
			set
			{
				if (htmlExportMode != value)
				{
					htmlExportMode = value;
					OnPropertyChanged(StringLookup.Get(-492064987));
				}
			}
		}

		/// <summary>
		/// A change sets the HTML mode to Tree for HTML and XML and to Flat otherwise. XML also
		/// checks every column in all four lists. Switching from XML back to CSV therefore leaves
		/// every column checked.
		/// </summary>
		public ExportFileFormat FileExportFormat
		{
			get => fileExportFormat;
			set
			{
				if (fileExportFormat != value)
				{
					fileExportFormat = value;
					HTMLExportMode = fileExportFormat != ExportFileFormat.Html
						? HtmlReportWriter.HTMLExportMode.Flat
						: HtmlReportWriter.HTMLExportMode.Tree;

					// XML exports always hold every column.
					if (fileExportFormat == ExportFileFormat.Xml)
					{
						HTMLExportMode = HtmlReportWriter.HTMLExportMode.Tree;
						foreach (FolderPermissionsColumn column in FolderPermissionsColumns)
						{
							column.IsChecked = true;
						}
						foreach (FilePermissionsColumn column in FilePermissionsColumns)
						{
							column.IsChecked = true;
						}
						foreach (SharePermissionsColumn column in SharePermissionsColumns)
						{
							column.IsChecked = true;
						}
						foreach (OwnerReportColumn column in OwnerReportColumns)
						{
							column.IsChecked = true;
						}
					}

					// The format's own name is raised first, then every name in
					// FormatDependentPropertyNameIds, so that enable flags and effective include
					// values refresh together.
					OnPropertyChanged(StringLookup.Get(-492064976));
					RaiseFormatDependentPropertiesChanged();
				}
			}
		}

		public AsyncRelayCommand ExportCommand { get; set; }

		public RelayCommand HelpCommand { get; set; }

		public RelayCommand ChooseFolderColumnsCommand { get; set; }

		public RelayCommand ChooseFileColumnsCommand { get; set; }

		public RelayCommand EditHtmlStyleCommand { get; set; }

		public RelayCommand<string> SaveExportConfigCommand { get; set; }

		public RelayCommand<string> LoadExportConfigCommand { get; set; }

		/// <summary>
		/// This is false before any export has run. Afterwards it reflects the last exporter only.
		/// </summary>
		public bool IsCancelled => exporter != null && exporter.IsCancelled();

		#endregion

		#region Instance Members

		/// <summary>
		/// Each id is resolved through StringLookup at call time, and one notification is raised
		/// per entry in order.
		/// </summary>
		private void RaiseFormatDependentPropertiesChanged()
		{
			foreach (int nameId in FormatDependentPropertyNameIds)
			{
				OnPropertyChanged(StringLookup.Get(nameId));
			}
		}

		/// <summary>
		/// Writes to the default path without any dialog, because the path is never empty. Any
		/// error is ignored.
		/// </summary>
		public void SaveDefaultExportConfigSafely()
		{
			PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => WriteExportConfigFile(GetDefaultExportConfigPath()));
		}

		public static void ShowHelp()
		{
			HelpLauncher.Open(StringLookup.Get(-492084341));
		}

		/// <summary>
		/// Does nothing when no export has started. Otherwise it forwards the request to the
		/// current exporter.
		/// </summary>
		public void CancelExport()
		{
			exporter?.Cancel();
		}

		private static string GetDefaultExportConfigPath()
		{
			return System.IO.Path.Combine(PathCommon.GetAppDataFolderPath(true), "csvTemplate.xml");
		}

		/// <summary>
		/// A null or empty parameter lets ReadExportConfigFile show an open dialog. Read or parse
		/// errors are wrapped and sent as messages instead of thrown.
		/// </summary>
		public void LoadExportConfig(string parameter)
		{
			try
			{
				ReadExportConfigFile(parameter);
			}
			catch (Exception ee)
			{
				WeakReferenceMessenger.Default.Send(new Exception("Error reading options, this may be a permissions problem. The following information is available:\r\n\r\n" + ee.Message, ee));
			}
		}

		/// <summary>
		/// Expects PermissionsReporter/general-options. Missing elements leave their properties
		/// unchanged. Text that Convert.ToBoolean or Enum.Parse rejects throws partway, so the
		/// values set before the failure stay applied.
		/// </summary>
		public void ReadExportConfigFile(string csvTemplateFile)
		{
			// Open the csv template file
			if (string.IsNullOrEmpty(csvTemplateFile))
			{
				OpenFileDialog openFileDialog = new OpenFileDialog
				{
					DefaultExt = ".xml",
					Filter = GlobalStrings.XmlFileFilter
				};

				// ShowDialog returns a nullable bool. Null counts as cancelled, which leaves the
				// path empty and ends the method below.
				if (openFileDialog.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(openFileDialog.FileName))
				{
					csvTemplateFile = openFileDialog.FileName;
				}
			}

			if (string.IsNullOrEmpty(csvTemplateFile))
			{
				return;
			}

			// Load the XML document
			XmlDocument xmlDocument = new XmlDocument { XmlResolver = null };
			// Load throws on a missing file or malformed XML. The XmlResolver of null stops
			// external resources named in the file from being fetched.
			xmlDocument.Load(csvTemplateFile);

			//Read from the XML and setup everything
			XmlNode xmlRoot = xmlDocument.SelectSingleNode("PermissionsReporter")?.SelectSingleNode("general-options");
			// Without the expected root nothing is changed and no error is raised.
			if (xmlRoot == null)
			{
				return;
			}

			// The saved format is applied before the include flags, so the guarded setters accept
			// the values the file holds.
			XmlNode formatNode = xmlRoot.SelectSingleNode("export-file-format");
			if (formatNode != null)
			{
				// Enum.Parse accepts either a name or the numeric text that WriteExportConfigFile
				// writes for the format.
				FileExportFormat = Enum.Parse<ExportFileFormat>(formatNode.InnerText);
			}

			// Read values out.
			XmlNode xmlNode = xmlRoot.SelectSingleNode("include-principals");
			if (xmlNode != null)
			{
				// The writer emits only include-principals-report. When both elements are present,
				// the later include-principals-report read overrides this one.
				IncludePrincipalsReport = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-nested-members");
			if (xmlNode != null)
			{
				// The stored field is set even if the principals report is off. The getter applies
				// that gate when the value is read.
				IncludeNestedMemberData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-empty-groups");
			if (xmlNode != null)
			{
				IncludeEmptyGroups = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-event-logs");
			if (xmlNode != null)
			{
				IncludeEventLogData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-owner-report");
			if (xmlNode != null)
			{
				IncludeOwnerData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-file-permissions");
			if (xmlNode != null)
			{
				IncludeFilePermissionsData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-file-permissions-diff");
			if (xmlNode != null)
			{
				IncludeFilePermissionsDiffData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-overexposed-file-permissions");
			if (xmlNode != null)
			{
				IncludeOverexposedFilePermissions = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-folder-permissions");
			if (xmlNode != null)
			{
				// Under a CSV or XML format these guarded setters ignore the saved value, and the
				// getters force their own result instead.
				IncludeFolderData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-share-permissions");
			if (xmlNode != null)
			{
				IncludeSharePermissionsData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-stats");
			if (xmlNode != null)
			{
				// IncludeStatsData discards the value, so this element only triggers
				// notifications.
				IncludeStatsData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-folder-stats");
			if (xmlNode != null)
			{
				IncludeFolderStatsData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-file-stats");
			if (xmlNode != null)
			{
				IncludeFileStatsData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-principal-stats");
			if (xmlNode != null)
			{
				IncludePrincipalStatsData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-share-stats");
			if (xmlNode != null)
			{
				IncludeShareStatsData = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-principals-report");
			if (xmlNode != null)
			{
				IncludePrincipalsReport = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-member-details");
			if (xmlNode != null)
			{
				IncludePrincipalDetails = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-group-members");
			if (xmlNode != null)
			{
				IncludeGroupMembers = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-member-of");
			if (xmlNode != null)
			{
				IncludeMemberOf = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-member-stats");
			if (xmlNode != null)
			{
				IncludePrincipalStatistics = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("include-permissions-group-members");
			if (xmlNode != null)
			{
				IncludePermissionsTableGroupMembers = Convert.ToBoolean(xmlNode.InnerText);
			}

			// The format was already applied before the include flags, so the guarded setters
			// (folder, file, share and owner data) followed the saved format. Setting the same
			// format again here changes nothing.
			xmlNode = xmlRoot.SelectSingleNode("export-file-format");
			if (xmlNode != null)
			{
				FileExportFormat = Enum.Parse<ExportFileFormat>(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("export-file-html-mode");
			if (xmlNode != null)
			{
				// This is read after the format because the FileExportFormat setter resets the
				// mode. The repeated format assignment above does not reset it, because the value
				// is unchanged.
				HTMLExportMode = Enum.Parse<HtmlReportWriter.HTMLExportMode>(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("prompt-after-create");
			if (xmlNode != null)
			{
				PromptOpenExportFile = Convert.ToBoolean(xmlNode.InnerText);
			}

			xmlNode = xmlRoot.SelectSingleNode("separate-csv-semi");
			if (xmlNode != null)
			{
				SeparateCsvFieldsSemicolon = Convert.ToBoolean(xmlNode.InnerText);
			}

			// Load the folder columns
			XmlNode xmlNode2 = xmlRoot.SelectSingleNode("folder-columns");
			// Each saved column is matched to an existing column by its enum option. Entries
			// lacking checked or option are skipped, and so are options that match no column. An
			// option name Enum.Parse cannot read throws.
			if (xmlNode2 != null)
			{
				XmlNodeList xmlNodeList = xmlNode2.SelectNodes("column");
				if (xmlNodeList != null)
				{
					foreach (XmlNode item in xmlNodeList)
					{
						XmlNode xmlNode3 = item?.SelectSingleNode("checked");
						if (xmlNode3 != null)
						{
							XmlNode xmlNode4 = item?.SelectSingleNode("option");
							if (xmlNode4 != null)
							{
								// The non-generic Enum.Parse with a cast behaves like the generic
								// form used for the file and share columns.
								FolderPermissionsColumnEnum enumOption = (FolderPermissionsColumnEnum)Enum.Parse(typeof(FolderPermissionsColumnEnum), xmlNode4.InnerText);
								var fpc = FolderPermissionsColumns.FirstOrDefault(e => e.FolderPermissionsColumnOption == enumOption);

								if (fpc is not null)
								{
									fpc.IsChecked = Convert.ToBoolean(xmlNode3.InnerText);
								}
							}
						}
					}
				}
			}

			// Load the file columns
			xmlNode2 = xmlRoot.SelectSingleNode("file-columns");
			// File columns are matched the same way, by FilePermissionsColumnOption.
			if (xmlNode2 != null)
			{
				XmlNodeList xmlNodeList = xmlNode2.SelectNodes("column");
				if (xmlNodeList != null)
				{
					foreach (XmlNode item in xmlNodeList)
					{
						XmlNode xmlNode3 = item?.SelectSingleNode("checked");
						if (xmlNode3 != null)
						{
							XmlNode xmlNode4 = item?.SelectSingleNode("option");
							if (xmlNode4 != null)
							{
								var enumOption = Enum.Parse<FilePermissionsColumnEnum>(xmlNode4.InnerText);
								var fpc = FilePermissionsColumns.Find(foc => foc.FilePermissionsColumnOption == enumOption);

								if (fpc is not null)
								{
									fpc.IsChecked = Convert.ToBoolean(xmlNode3.InnerText);
								}
							}
						}
					}
				}
			}

			// Load the share columns
			xmlNode2 = xmlRoot.SelectSingleNode("share-columns");
			// Share columns are matched by SharePermissionsColumnOption.
			if (xmlNode2 != null)
			{
				XmlNodeList xmlNodeList = xmlNode2.SelectNodes("column");
				if (xmlNodeList != null)
				{
					foreach (XmlNode item in xmlNodeList)
					{
						XmlNode xmlNode3 = item?.SelectSingleNode("checked");
						if (xmlNode3 != null)
						{
							XmlNode xmlNode4 = item?.SelectSingleNode("option");
							if (xmlNode4 != null)
							{
								var enumOption = Enum.Parse<SharePermissionsColumnEnum>(xmlNode4.InnerText);
								var fpc = SharePermissionsColumns.Find(e => e.SharePermissionsColumnOption == enumOption);

								if (fpc is not null)
								{
									fpc.IsChecked = Convert.ToBoolean(xmlNode3.InnerText);
								}
							}
						}
					}
				}
			}

			// Load the owner columns
			xmlNode2 = xmlRoot.SelectSingleNode("owner-columns");
			// Owner columns are matched by OwnerReportColumnEnumOption, against the list assigned
			// in the constructor.
			if (xmlNode2 != null)
			{
				XmlNodeList xmlNodeList = xmlNode2.SelectNodes("column");
				if (xmlNodeList != null)
				{
					foreach (XmlNode item in xmlNodeList)
					{
						XmlNode xmlNode3 = item?.SelectSingleNode("checked");
						if (xmlNode3 != null)
						{
							XmlNode xmlNode4 = item?.SelectSingleNode("option");
							if (xmlNode4 != null)
							{
								OwnerReportColumnEnum enumOption = (OwnerReportColumnEnum)Enum.Parse(typeof(OwnerReportColumnEnum), xmlNode4.InnerText);
								var fpc = OwnerReportColumns.Find(e => e.OwnerReportColumnEnumOption == enumOption);

								if (fpc is not null)
								{
									fpc.IsChecked = Convert.ToBoolean(xmlNode3.InnerText);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The effective property values are written, not the raw fields. For example, saving under
		/// CSV writes include-file-permissions as false even when the stored choice is true.
		/// </summary>
		public void WriteExportConfigFile(string csvTemplateFile)
		{
			// Get the save location
			if (string.IsNullOrEmpty(csvTemplateFile))
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog
				{
					FileName = "PermissionsReporter",
					DefaultExt = ".xml",
					Filter = GlobalStrings.XmlFileFilter
				};

				// A cancelled dialog or an empty name leaves the path empty, and nothing is
				// written.
				if (saveFileDialog.ShowDialog().GetValueOrDefault() && !string.IsNullOrEmpty(saveFileDialog.FileName))
				{
					csvTemplateFile = saveFileDialog.FileName;
				}
			}

			if (string.IsNullOrEmpty(csvTemplateFile))
			{
				return;
			}

			var xmlWriterSettings = new XmlWriterSettings { Indent = true };
			// FileMode.Create overwrites an existing file at that path.
			using (var xmlFile = new FileStream(csvTemplateFile, FileMode.Create))
			using (var xmlWriter = XmlWriter.Create(xmlFile, xmlWriterSettings))
			{
				xmlWriter.WriteStartDocument();

				// Main
				xmlWriter.WriteStartElement("PermissionsReporter");

				// Version
				xmlWriter.WriteElementString("version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString());

				// Every option, including the four column sets, sits inside general-options, which
				// is where ReadExportConfigFile looks for them.
				xmlWriter.WriteStartElement("general-options");

				// General options
				xmlWriter.WriteElementBool("include-nested-members", IncludeNestedMemberData);
				xmlWriter.WriteElementBool("include-empty-groups", IncludeEmptyGroups);
				xmlWriter.WriteElementBool("include-event-logs", IncludeEventLogData);
				xmlWriter.WriteElementBool("include-owner-report", IncludeOwnerData);
				xmlWriter.WriteElementBool("include-file-permissions", IncludeFilePermissionsData);
				xmlWriter.WriteElementBool("include-file-permissions-diff", IncludeFilePermissionsDiffData);
				xmlWriter.WriteElementBool("include-overexposed-file-permissions", IncludeOverexposedFilePermissions);
				xmlWriter.WriteElementBool("include-folder-permissions", IncludeFolderData);
				xmlWriter.WriteElementBool("include-share-permissions", IncludeSharePermissionsData);
				xmlWriter.WriteElementBool("include-stats", IncludeStatsData);
				xmlWriter.WriteElementBool("include-folder-stats", IncludeFolderStatsData);
				xmlWriter.WriteElementBool("include-file-stats", IncludeFileStatsData);
				xmlWriter.WriteElementBool("include-principal-stats", IncludePrincipalStatsData);
				xmlWriter.WriteElementBool("include-share-stats", IncludeShareStatsData);
				xmlWriter.WriteElementBool("include-principals-report", IncludePrincipalsReport);
				xmlWriter.WriteElementBool("include-member-details", IncludePrincipalDetails);
				xmlWriter.WriteElementBool("include-group-members", IncludeGroupMembers);
				xmlWriter.WriteElementBool("include-member-of", IncludeMemberOf);
				xmlWriter.WriteElementBool("include-member-stats", IncludePrincipalStatistics);
				xmlWriter.WriteElementBool("include-permissions-group-members", IncludePermissionsTableGroupMembers);

				// Misc options.
				xmlWriter.WriteElementInt("export-file-format", (int)FileExportFormat);
				xmlWriter.WriteElementInt("export-file-html-mode", (int)HTMLExportMode);
				xmlWriter.WriteElementBool("prompt-after-create", PromptOpenExportFile);
				xmlWriter.WriteElementBool("separate-csv-semi", SeparateCsvFieldsSemicolon);

				// Write the column choices.
				WriteXmlForExportColumnEnumSet(xmlWriter, "folder-columns", FolderPermissionsColumns);
				// The element names must match those in ReadExportConfigFile, or saved column
				// choices are silently skipped on load.
				WriteXmlForExportColumnEnumSet(xmlWriter, "file-columns", FilePermissionsColumns);
				WriteXmlForExportColumnEnumSet(xmlWriter, "share-columns", SharePermissionsColumns);
				WriteXmlForExportColumnEnumSet(xmlWriter, "owner-columns", OwnerReportColumns);

				// Close everything
				xmlWriter.WriteEndElement(); // general-options
				xmlWriter.WriteEndElement(); // PermissionsReporter
				xmlWriter.WriteEndDocument();
			}
		}

		/// <summary>
		/// Writes one column element per entry, in list order, holding a description, the option as
		/// an integer and the checked state. The reader uses only option and checked.
		/// </summary>
		private static void WriteXmlForExportColumnEnumSet(XmlWriter writer, string altName, IEnumerable<ColumnHeader> enumSet)
		{
			writer.WriteStartElement(altName);

			foreach (ColumnHeader iterEnum in enumSet)
			{
				writer.WriteStartElement("column");

				writer.WriteElementString("description", iterEnum.ColumnDescription);
				writer.WriteElementInt("option", iterEnum.ColumnOptionAsInt);
				writer.WriteElementBool("checked", iterEnum.IsChecked);

				writer.WriteEndElement(); // column
			} // Iterate options

			writer.WriteEndElement(); // column set
		}

		/// <summary>
		/// The Where filters are deferred, so which columns count as checked depends on when
		/// ReportExporter enumerates them. A new exporter replaces the previous one on every call.
		/// </summary>
		private async Task ExportToFileAsync(string filePath)
		{
			exporter = new ReportExporter(
				FolderPermissionsColumns.Where(column => column.IsChecked),
				FilePermissionsColumns.Where(column => column.IsChecked),
				SharePermissionsColumns.Where(column => column.IsChecked),
				OwnerReportColumns.Where(column => column.IsChecked));

			try
			{
				try
				{
					// The flag is set inside the outer try so that the finally resets it even when
					// the export throws.
					IsExporting = true;

					// The export runs on a worker thread, and the lambda reads this view model's
					// properties there when it starts.
					await Task.Run(() =>
					{
						exporter.ExportInformation(filePath, FileExportFormat, IncludeFolderData, IncludeOwnerData, IncludeFilePermissionsData,
							IncludeFilePermissionsDiffData, IncludeOverexposedFilePermissions, IncludeSharePermissionsData, HTMLExportMode,
							IncludeEventLogData, IncludeNestedMemberData, SeparateCsvFieldsSemicolon, IncludeEmptyGroups, IncludeStatsData,
							IncludeFolderStatsData, IncludeFileStatsData, IncludePrincipalStatsData, IncludeShareStatsData, IncludePrincipalsReport,
							IncludePrincipalDetails, IncludeGroupMembers, IncludeMemberOf, IncludePrincipalStatistics, IncludePermissionsTableGroupMembers);
					});

					// The recipient receives a callback and calls it with whether to open the
					// file. Failures while opening it are sent as messages too.
					WeakReferenceMessenger.Default.Send(new ExportReadyMessage(StringLookup.Get(-492075934), openFile =>
					{
						if (openFile) // Attempt to open in external application
						{
							try
							{
								PathHelper.OpenPath(filePath);
							}
							catch (Exception ex)
							{
								WeakReferenceMessenger.Default.Send(ex);
							}
						}
					}, this));
				}
				catch (Exception ex)
				{
					// Export errors are reported and swallowed, and the finally block still runs
					// afterwards.
					WeakReferenceMessenger.Default.Send(ex);
				}
			}
			finally
			{
				// After any outcome the busy flag is cleared. If the exporter was cancelled, the
				// partial file is deleted with errors ignored, and a close message is sent to this
				// dialog.
				IsExporting = false;

				// User pressed cancel, clean the operation and display the messsage.
				if (exporter.IsCancelled())
				{
					// Cleanup.
					LanguageUtils.IgnoreErrors(() => PathCommon.DeleteFilePathLong(filePath, true));

					WeakReferenceMessenger.Default.Send(new DialogCloseMessage(this, StringLookup.Get(-492075922)));
				}
			}
		}
		#endregion
	}
}
