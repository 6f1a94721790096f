/*
 * Runs the command-line and shell-menu entry points. Execute reads the current CommandLineParser
 * and picks one path: scheduled report export, OAuth setup, report comparison, project load and
 * scan, or adding a folder chosen from the shell menu. Opening projects, starting scans and
 * setting the title are done through delegates passed to the constructor. Step failures go through
 * AddErrorNotification into a static list, and Finish turns that list into an error log entry and
 * exit code 1 before ending the process. Exported files can be timestamped, emailed (optionally
 * zipped) and pruned by age.
 */
using Microsoft.Extensions.DependencyInjection;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using Rebex.IO.Compression;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Views;

public sealed class CommandRunner
{
	private readonly Action<string> _openProject;

	private readonly Action<bool> _startScan;

	private readonly Action _onProjectFoldersChanged;

	private readonly Action<string> _setTitleBarText;

	/// <summary>
	/// Semicolon separator used to split the export file list and the folder list.
	/// </summary>
	private static readonly string[] _emailAddressSeparators = new string[1] { ";" };

	/// <summary>
	/// Static, so errors from every step accumulate until Finish writes them and clears the list;
	/// any entry makes the exit code 1.
	/// </summary>
	private static readonly List<string> _errorNotificationLines = new List<string>();

	public CommandRunner(Action<string> openProject, Action<bool> startScan, Action onProjectFoldersChanged, Action<string> setTitleBarText)
	{
		_openProject = openProject;
		_startScan = startScan;
		_onProjectFoldersChanged = onProjectFoldersChanged;
		_setTitleBarText = setTitleBarText;
	}

	/// <summary>
	/// In unattended mode the method only exports, then ends when HasFailed() is true. Otherwise
	/// parser messages are logged and the first matching branch runs. Parser errors, OAuth setup,
	/// comparison export and any caught exception switch to the unattended ending. Loading a
	/// project or a shell-menu folder leaves the process running for the caller.
	/// </summary>
	public void Execute(bool isRunningUnattended)
	{
		try
		{
			if (isRunningUnattended)
			{
				RunExports();
				if (CommandLineParser.GetCurrent().HasFailed())
				{
					Finish();
				}
				return;
			}
			LogParserMessages();
			if (CommandLineParser.GetCurrent().HasErrors)
			{
				isRunningUnattended = true;
			}
			else if (CommandLineParser.GetCurrent().HasFlagFour())
			{
				// OAuth setup wins over a comparison request or project option given with it; the
				// warning tells the user those were not run.
				if (CommandLineParser.GetCurrent().HasFlagThree() || CommandLineParser.GetCurrent().TryGetOption(ResourceStringLoader.GetString(401143302), out var _))
				{
					Logger.Instance.AddWarning(ResourceStringLoader.GetString(401142197), string.Empty);
				}
				ConfigureOAuth();
				isRunningUnattended = true;
			}
			else if (CommandLineParser.GetCurrent().HasFlagThree())
			{
				Export();
				isRunningUnattended = true;
			}
			else if (CommandLineParser.GetCurrent().TryGetOption(ResourceStringLoader.GetString(401143302), out var projectFile) && projectFile != null)
			{
				LoadProject(projectFile);
			}
			else if (CommandLineParser.GetCurrent().HasFailed())
			{
				// Shown when HasFailed() is true but no runnable option matched.
				throw new Exception("Usage: PermissionsReporter /nogui [options] [project-file]. See documentation for supported options.");
			}
			else
			{
				LoadProjectFromShellMenu();
			}
		}
		catch (Exception ex) when (!(ex is OutOfMemoryException))
		{
			isRunningUnattended = true;
			ReportError(ex);
		}
		if (isRunningUnattended && CommandLineParser.GetCurrent().HasFailed())
		{
			Finish();
		}
	}

	/// <summary>
	/// Compares two saved reports and writes the differences. The license check and both file
	/// checks run before any work starts. By default the comparison covers all root nodes, includes
	/// group members and keeps differences only; startingPath narrows it to one path.
	/// </summary>
	private void Export()
	{
		EnsureLicensed();
		string sourcePath = GetRequiredOption(ResourceStringLoader.GetString(401143540), ResourceStringLoader.GetString(401141762));
		string targetPath = GetRequiredOption(ResourceStringLoader.GetString(401143547), ResourceStringLoader.GetString(401141955));
		string outputPath = GetRequiredOption(ResourceStringLoader.GetString(401143518), ResourceStringLoader.GetString(401141888));
		EnsureFileExists(sourcePath, ResourceStringLoader.GetString(401145669));
		EnsureFileExists(targetPath, ResourceStringLoader.GetString(401145640));
		ComparisonViewModel comparison = new ComparisonViewModel
		{
			SourceReportPath = sourcePath,
			TargetReportPath = targetPath,
			CompareAllRootNodes = true,
			ShowDifferencesOnly = true,
			CompareGroupMembers = true
		};
		if (CommandLineParser.GetCurrent().TryGetOption("startingPath", out var startingPath))
		{
			comparison.StartingPath = startingPath;
			comparison.CompareAllRootNodes = false;
		}
		comparison.StartImport(false);
		comparison.StartCompare(false);
		// The output path gets a timestamp only when flag one is set; the file format follows the
		// extension, and the single file is then emailed.
		string outFile = GetOutputPath(outputPath, DateTime.Now);
		WriteComparisonReport(comparison, outFile);
		SendReportsByEmail(new List<string> { outFile });
	}

	/// <summary>
	/// The folders option is applied after opening, so the active-folder check sees the final list;
	/// zero active folders aborts before scanning.
	/// </summary>
	private void LoadProject(string projectPath)
	{
		EnsureFileExists(projectPath, ValidationStrings.ProjectFileNotFound);
		EnsureLicensed();
		_openProject(projectPath);
		LoadFoldersFromOption();
		if (Project.Instance.ActiveFolderCount == 0)
		{
			throw new Exception(ValidationStrings.NoActiveProjectFolders);
		}
		// Unless this flag is set, the loaded project is scanned at once, non-interactively.
		if (!CommandLineParser.GetCurrent().HasFlagTwo())
		{
			_startScan(false);
		}
	}

	/// <summary>
	/// Acts only when positional arguments exist and uses just the first one as a folder. If the
	/// shell-menu setting names an existing project file, that project is opened first, and the
	/// folder is added to it.
	/// </summary>
	private void LoadProjectFromShellMenu()
	{
		if (CommandLineParser.GetCurrent().HasPositionalArgs())
		{
			string folder = CommandLineParser.GetCurrent().GetPositionalArgs()[0];
			if (GlobalSettings.Instance.ShellContextMenuLoadProject && PathCommon.GetFileExistsLong(GlobalSettings.Instance.ShellContextMenuProjectPath))
			{
				LoadShellMenuProject();
			}
			LoadFolderFromShellMenu(folder);
			if (!CommandLineParser.GetCurrent().HasFlagTwo())
			{
				_startScan(false);
			}
		}
	}

	/// <summary>
	/// One timestamp is shared by the whole run, so every export gets the same suffix. A failing
	/// file is recorded and skipped. Only successful outputs are emailed, and only their names are
	/// pruned.
	/// </summary>
	private static void RunExports()
	{
		if (!CommandLineParser.GetCurrent().TryGetOption(ResourceStringLoader.GetString(401143518), out var exportFiles) || exportFiles == null)
		{
			return;
		}
		ExportReportViewModel exportSettings = new ExportReportViewModel();
		LoadExportConfig(exportSettings);
		string[] fileNames = exportFiles.Split(_emailAddressSeparators, StringSplitOptions.RemoveEmptyEntries);
		List<string> outFiles = new List<string>();
		List<string> exportedFileNames = new List<string>();
		DateTime dateTime = DateTime.Now;
		foreach (string fileName in fileNames)
		{
			if (TryExportReport(exportSettings, fileName, dateTime, outFiles))
			{
				exportedFileNames.Add(fileName.Trim());
			}
		}
		SendReportsByEmail(outFiles);
		CleanUpOldReports(exportedFileNames);
	}

	/// <summary>
	/// Warnings are only logged; errors also become notifications and so set exit code 1.
	/// </summary>
	private static void LogParserMessages()
	{
		foreach (string warning in CommandLineParser.GetCurrent().GetWarnings())
		{
			Logger.Instance.AddWarning(warning, string.Empty);
		}
		foreach (string error in CommandLineParser.GetCurrent().GetErrors())
		{
			AddErrorNotification(error, string.Empty);
		}
	}

	/// <summary>
	/// Example: message "X" with related data "Y" is stored as "X [Y]"; with empty related data it
	/// is stored as just "X".
	/// </summary>
	private static void AddErrorNotification(string message, string relatedData)
	{
		Logger.Instance.AddError(message, relatedData);
		_errorNotificationLines.Add(string.IsNullOrEmpty(relatedData) ? message : (message + " [" + relatedData + "]"));
	}

	/// <summary>
	/// A dialog is shown only in an interactive session where HasFailed() is false. If no dialog
	/// service is registered, nothing is shown or recorded.
	/// </summary>
	private static void ReportError(Exception exception)
	{
		if (Environment.UserInteractive && !CommandLineParser.GetCurrent().HasFailed())
		{
			AppHost.GetInstance().GetServiceProvider().GetService<IDialogService>()?.ShowError(exception, null);
		}
		else
		{
			AddErrorNotification(exception.GetFullMessage(), string.Empty);
		}
	}

	/// <summary>
	/// A failed log save becomes a notification and so still yields exit code 1. When flag two is
	/// set, Environment.Exit is skipped and the method returns with the list already cleared.
	/// </summary>
	private void Finish()
	{
		if (CommandLineParser.GetCurrent().TryGetOption(ResourceStringLoader.GetString(401143468), out var logFile) && logFile != null)
		{
			try
			{
				Logger.Instance.SaveLog(logFile, CommandLineParser.GetCurrent().HasFlagFive());
			}
			catch (Exception ex)
			{
				AddErrorNotification("Error saving log: " + ex.Message, logFile);
			}
		}
		int exitCode = 0;
		if (_errorNotificationLines.Count > 0)
		{
			exitCode = 1;
			WriteErrorLog();
			_errorNotificationLines.Clear();
		}
		if (!CommandLineParser.GetCurrent().HasFlagTwo())
		{
			Environment.Exit(exitCode);
		}
	}

	/// <summary>
	/// Any failure while writing the entry is swallowed, so Finish still reaches the exit.
	/// </summary>
	private static void WriteErrorLog()
	{
		try
		{
			LogFile.WriteEntry(LogFile.GetLogFilePath(), DateTime.Now, Environment.CommandLine, _errorNotificationLines);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// A missing or null option throws with the given message.
	/// </summary>
	private static string GetRequiredOption(string key, string missingPathMessage)
	{
		if (!CommandLineParser.GetCurrent().TryGetOption(key, out var value) || value == null)
		{
			throw new Exception(missingPathMessage);
		}
		return value;
	}

	private static void EnsureFileExists(string path, string friendlyName)
	{
		if (!PathCommon.GetFileExistsLong(path))
		{
			throw new Exception(string.Format(ValidationStrings.PathNotFound, friendlyName, path));
		}
	}

	/// <summary>
	/// A path without an extension is rejected. An extension equal to the resource-string one
	/// (case-insensitive) writes CSV; any other extension writes Excel.
	/// </summary>
	private static void WriteComparisonReport(ComparisonViewModel comparison, string outFile)
	{
		string extension = Path.GetExtension(outFile);
		if (string.IsNullOrEmpty(extension))
		{
			throw new Exception(ValidationStrings.CompareExportPathInvalid);
		}
		if (extension.Equals(ResourceStringLoader.GetString(401145807), StringComparison.OrdinalIgnoreCase))
		{
			comparison.WriteCsvFile(outFile);
		}
		else
		{
			comparison.WriteExcelFile(outFile);
		}
	}

	private static void LoadFoldersFromOption()
	{
		// Without the option, the project's own folders are kept unchanged.
		if (!CommandLineParser.GetCurrent().TryGetOption(ResourceStringLoader.GetString(401143486), out var folders) || folders == null)
		{
			return;
		}
		try
		{
			Project.Instance.Folders.Clear();
			// A value containing the resource-string marker (case-insensitive) is treated as a
			// file read one path per line; otherwise it is split on semicolons. Empty entries are
			// dropped only in the split case.
			string[] paths = folders.Contains(ResourceStringLoader.GetString(401145776), StringComparison.OrdinalIgnoreCase) ? File.ReadAllLines(folders) : folders.Split(_emailAddressSeparators, StringSplitOptions.RemoveEmptyEntries);
			if (paths.Length != 0)
			{
				Project.Instance.Folders.ReplaceItems(paths.Select((string path) => new ProjectFolder(path.Trim(), true)).ToList(), false);
			}
		}
		catch (Exception ex) when (!(ex is OutOfMemoryException))
		{
			// The Clear above is not undone when reading or replacing fails.
			AddErrorNotification(ResourceStringLoader.GetString(401145765) + ex.Message, folders);
		}
	}

	/// <summary>
	/// The opened project supplies its settings, but its folders and path are cleared, and the
	/// title shows resource text. A failure is only logged, not notified, so the folder is still
	/// added and scanned.
	/// </summary>
	private void LoadShellMenuProject()
	{
		try
		{
			_openProject(GlobalSettings.Instance.ShellContextMenuProjectPath);
			Project.Instance.Folders.Clear();
			Project.Instance.ProjectPath = string.Empty;
			_setTitleBarText(ResourceStringLoader.GetString(401145460));
		}
		catch (Exception ex) when (!(ex is OutOfMemoryException))
		{
			Logger.Instance.AddError(ResourceStringLoader.GetString(401145446) + ex.Message, GlobalSettings.Instance.ShellContextMenuProjectPath);
		}
	}

	/// <summary>
	/// Unchecks every existing folder so only the new one is active, then marks the project dirty
	/// and lets the host refresh.
	/// </summary>
	private void LoadFolderFromShellMenu(string folder)
	{
		foreach (ProjectFolder projectFolder in Project.Instance.Folders)
		{
			projectFolder.IsChecked = false;
		}
		Project.Instance.Folders.Add(new ProjectFolder
		{
			FolderPath = PathCommon.GetWhackedPath(folder),
			IsChecked = true
		});
		Project.Instance.IsDirty = true;
		_onProjectFoldersChanged();
	}

	/// <summary>
	/// Without the option, the settings keep the defaults of a new ExportReportViewModel. A read
	/// failure is recorded, and the exports still run.
	/// </summary>
	private static void LoadExportConfig(ExportReportViewModel exportSettings)
	{
		if (!CommandLineParser.GetCurrent().TryGetOption(ResourceStringLoader.GetString(401143501), out var configPath) || configPath == null)
		{
			return;
		}
		try
		{
			exportSettings.ReadExportConfig(configPath);
		}
		catch (Exception ex) when (!(ex is OutOfMemoryException))
		{
			AddErrorNotification(ResourceStringLoader.GetString(401145400) + ex.Message, configPath);
		}
	}

	/// <summary>
	/// outFiles receives a path only after its export succeeded.
	/// </summary>
	private static bool TryExportReport(ExportReportViewModel exportSettings, string fileName, DateTime timestamp, List<string> outFiles)
	{
		try
		{
			string outFile = GetOutputPath(fileName.Trim(), timestamp);
			ExportReport(outFile, exportSettings);
			outFiles.Add(outFile);
			return true;
		}
		catch (Exception ex) when (!(ex is OutOfMemoryException))
		{
			AddErrorNotification(ResourceStringLoader.GetString(401145351) + ex.Message, fileName);
			return false;
		}
	}

	/// <summary>
	/// Pruning needs both a day limit and flag one, because only names with an appended timestamp
	/// can match IsExpiredReport.
	/// </summary>
	private static void CleanUpOldReports(List<string> reportFiles)
	{
		int? limit = CommandLineParser.GetCurrent().GetLimit();
		if (limit.HasValue)
		{
			int days = limit.GetValueOrDefault();
			if (CommandLineParser.GetCurrent().HasFlagOne())
			{
				DeleteOldReports(reportFiles, days);
			}
		}
	}

	public static void DeleteOldReports(IEnumerable<string> reportFiles, int days)
	{
		// Example: days = 7 gives midnight seven days before today, and any report stamped before
		// that moment is deleted.
		DateTime cutoff = DateTime.Now.Date.AddDays(-days);
		foreach (string reportFile in reportFiles)
		{
			try
			{
				string fullPath = Path.GetFullPath(reportFile);
				string directory = Path.GetDirectoryName(fullPath);
				if (string.IsNullOrEmpty(directory))
				{
					continue;
				}
				// Files are searched in the report's folder by base name, a resource-string middle
				// part and the extension; each match is still checked by IsExpiredReport.
				string searchPattern = Path.GetFileNameWithoutExtension(fullPath) + ResourceStringLoader.GetString(401145579) + Path.GetExtension(fullPath);
				foreach (string file in Directory.GetFiles(directory, searchPattern))
				{
					if (IsExpiredReport(Path.GetFileName(file), fullPath, cutoff))
					{
						try
						{
							PathCommon.DeleteFilePathLong(file, false);
							Logger.Instance.AddWarning($"{ResourceStringLoader.GetString(401145554)}{days}{ResourceStringLoader.GetString(401145529)}", file);
						}
						catch (Exception ex)
						{
							// A failed deletion is recorded, and the remaining files are still
							// tried; errors for the whole report are caught below.
							AddErrorNotification(ResourceStringLoader.GetString(401145516) + ex.Message, file);
						}
					}
				}
			}
			catch (Exception ex2) when (!(ex2 is OutOfMemoryException))
			{
				AddErrorNotification(ResourceStringLoader.GetString(401145487) + ex2.Message, reportFile);
			}
		}
	}

	/// <summary>
	/// Example: for "perm.xlsx" the name must be 4 + 1 + 15 + 5 = 25 characters, starting with
	/// "perm_" and ending with ".xlsx". The 15 is the length of "yyyyMMdd_HHmmss". A stamp that
	/// does not parse returns false, and only a stamp strictly before the cutoff counts as expired.
	/// </summary>
	public static bool IsExpiredReport(string fileName, string reportPath, DateTime cutoff)
	{
		string baseName = Path.GetFileNameWithoutExtension(reportPath);
		string extension = Path.GetExtension(reportPath);
		if (fileName.Length != baseName.Length + 1 + 15 + extension.Length || !fileName.StartsWith(baseName + "_", StringComparison.OrdinalIgnoreCase) || !fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}
		int start = baseName.Length + 1;
		return DateTime.TryParseExact(fileName.Substring(start, fileName.Length - extension.Length - start), "yyyyMMdd_HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var timestamp) && timestamp < cutoff;
	}

	/// <summary>
	/// Throws when the license is free; the message includes the current user name.
	/// </summary>
	private static void EnsureLicensed()
	{
		if (LicenseHelper.IsFreeLicense())
		{
			throw new Exception(ResourceStringLoader.GetString(401145139) + Environment.UserName + ResourceStringLoader.GetString(401145096));
		}
	}

	/// <summary>
	/// An unconfigured provider gives only a warning. Success is logged as a warning carrying the
	/// provider name, and failure becomes a notification.
	/// </summary>
	private static void ConfigureOAuth()
	{
		if (!GlobalSettings.Instance.IsOAuthConfigured)
		{
			Logger.Instance.AddWarning(ResourceStringLoader.GetString(401145304), string.Empty);
			return;
		}
		try
		{
			AuthenticateEmailProvider();
			Logger.Instance.AddWarning(ResourceStringLoader.GetString(401145243), GlobalSettings.Instance.OAuthProvider);
		}
		catch (Exception ex) when (!(ex is OutOfMemoryException))
		{
			AddErrorNotification(ResourceStringLoader.GetString(401144940) + ex.Message, string.Empty);
		}
	}

	/// <summary>
	/// Unlike ConfigureOAuth, a failure here is only logged, so sending continues and the exit code
	/// is unaffected.
	/// </summary>
	private static void RefreshOAuthToken()
	{
		if (!GlobalSettings.Instance.IsOAuthConfigured)
		{
			return;
		}
		try
		{
			AuthenticateEmailProvider();
		}
		catch (Exception ex) when (!(ex is OutOfMemoryException))
		{
			Logger.Instance.AddError(ResourceStringLoader.GetString(401144885) + ex.Message, string.Empty);
		}
	}

	/// <summary>
	/// The provider string must equal one of two resource strings; anything else throws
	/// InvalidOperationException. The async status call runs on the thread pool while this thread
	/// blocks until it completes, and the settings are saved afterwards.
	/// </summary>
	private static void AuthenticateEmailProvider()
	{
		string provider = GlobalSettings.Instance.OAuthProvider;
		IAsyncDataSource emailSender;
		if (provider == ResourceStringLoader.GetString(401144844))
		{
			emailSender = new GmailSender(GlobalSettings.Instance);
		}
		else if (provider == ResourceStringLoader.GetString(401145072))
		{
			emailSender = new O365EmailSender(GlobalSettings.Instance);
		}
		else
		{
			throw new InvalidOperationException(ResourceStringLoader.GetString(401145056) + GlobalSettings.Instance.OAuthProvider);
		}
		Task.Run(() => emailSender.GetStatusAsync(default)).GetAwaiter().GetResult();
		GlobalSettings.Save();
	}

	/// <summary>
	/// Needs the sendEmailAddress option. An empty file list or unconfigured email is recorded as
	/// an error instead of sending. Attachments are zipped unless attachmentType equals the
	/// resource-string value (case-insensitive).
	/// </summary>
	private static void SendReportsByEmail(List<string> outFiles)
	{
		if (!CommandLineParser.GetCurrent().TryGetOption("sendEmailAddress", out var emailAddress) || emailAddress == null)
		{
			return;
		}
		if (outFiles.Count <= 0)
		{
			AddErrorNotification(ResourceStringLoader.GetString(401145025), string.Empty);
			return;
		}
		if (!GlobalSettings.Instance.IsEmailConfigured)
		{
			AddErrorNotification(ResourceStringLoader.GetString(401144968), string.Empty);
			return;
		}
		RefreshOAuthToken();
		string subject = (CommandLineParser.GetCurrent().TryGetOption("emailSubject", out var emailSubject) && emailSubject != null) ? emailSubject : GlobalSettings.Instance.EmailSubject;
		string emailMessageBody = GlobalSettings.Instance.EmailMessageBody;
		bool zipAttachments = !CommandLineParser.GetCurrent().TryGetOption("attachmentType", out var attachmentType) || attachmentType == null || !attachmentType.Equals(ResourceStringLoader.GetString(401144598), StringComparison.OrdinalIgnoreCase);
		string tempPath = Path.GetTempPath();
		Guid guid = Guid.NewGuid();
		// "N" formatting gives 32 hex digits without hyphens, so each call gets its own temp
		// folder.
		string tempDirectory = Path.Combine(tempPath, ResourceStringLoader.GetString(401144603) + guid.ToString("N"));
		string path = Path.Combine(tempDirectory, "Reports.zip");
		try
		{
			if (zipAttachments)
			{
				Directory.CreateDirectory(tempDirectory);
				using (ZipArchive zipArchive = new ZipArchive(path, ArchiveOpenMode.Create))
				{
					foreach (string item in outFiles)
					{
						zipArchive.AddFile(item, Path.GetFileName(item));
					}
				}
			}
			Task.Run(delegate
			{
				EmailSender.SendEmail(GlobalSettings.Instance, subject, emailAddress, emailMessageBody, zipAttachments ? new List<string> { path } : outFiles, 90);
			}).GetAwaiter().GetResult();
		}
		catch (Exception ex) when (!(ex is OutOfMemoryException))
		{
			AddErrorNotification("Error sending email: " + ex.Message, zipAttachments ? path : string.Empty);
		}
		finally
		{
			// Cleanup runs only when zipping, so it deletes the temp folder and never the exported
			// reports themselves.
			if (zipAttachments)
			{
				try
				{
					if (Directory.Exists(tempDirectory))
					{
						Directory.Delete(tempDirectory, recursive: true);
					}
				}
				catch (Exception ex2) when (!(ex2 is OutOfMemoryException))
				{
					Logger.Instance.AddError("Failed to clean up temp zip directory: " + ex2.Message, path);
				}
			}
		}
	}

	/// <summary>
	/// Example: " out.csv " becomes "out.csv"; with flag one it becomes "out_yyyyMMdd_HHmmss.csv"
	/// with the digits filled in from the timestamp.
	/// </summary>
	private static string GetOutputPath(string path, DateTime timestamp)
	{
		string trimmed = path.Trim();
		if (!CommandLineParser.GetCurrent().HasFlagOne())
		{
			return trimmed;
		}
		return AppendTimestamp(trimmed, timestamp);
	}

	public static string AppendTimestamp(string path, DateTime timestamp)
	{
		string extension = Path.GetExtension(path);
		// The stamp goes before the extension; a path without an extension simply gets "_" plus
		// the stamp at the end.
		return path.Substring(0, path.Length - extension.Length) + "_" + timestamp.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + extension;
	}

	/// <summary>
	/// The format is chosen from the extension, and an Unknown format throws before any output is
	/// written. Only checked columns are passed on, and most of the Export flags are decided per
	/// format by the settings.
	/// </summary>
	public static void ExportReport(string outFile, ExportReportViewModel exportSettings)
	{
		string extension = Path.GetExtension(outFile);
		Views.ReportExporter.ExportFileFormat exportFileFormat = Views.ReportExporter.ParseFormat(extension);
		if (exportFileFormat == Views.ReportExporter.ExportFileFormat.Unknown)
		{
			throw new Exception(string.Format(ValidationStrings.InvalidExportFileType, extension));
		}
		Views.ReportExporter reportExporter = new Views.ReportExporter(exportSettings.FolderPermissionsColumns.Where((FolderPermissionsColumn column) => column.IsChecked), exportSettings.FilePermissionsColumns.Where((FilePermissionsColumn column) => column.IsChecked), exportSettings.SharePermissionsColumns.Where((SharePermissionsOption column) => column.IsChecked), exportSettings.OwnerReportColumns.Where((OwnerReportColumnOption column) => column.IsChecked));
		reportExporter.Export(outFile, exportFileFormat, exportSettings.AnyFolderColumnChecked(exportFileFormat), exportSettings.AnyOwnerColumnChecked(exportFileFormat), exportSettings.AnyFileColumnChecked(exportFileFormat), exportSettings.IncludeFilePermissionsDiffData, exportSettings.IncludeOverexposedFilePermissions, exportSettings.AnyShareColumnChecked(exportFileFormat), exportSettings.HTMLExportMode, exportSettings.PdfPageSize, exportSettings.PdfPageOrientation, exportSettings.CanIncludeEventLog(exportFileFormat), exportSettings.CanIncludeNestedMembers(exportFileFormat), exportSettings.SeparateCsvFieldsSemicolon, exportSettings.CanIncludeEmptyGroups(exportFileFormat), exportSettings.CanIncludeStats(exportFileFormat), exportSettings.IncludeFolderStatsData, exportSettings.IncludeFileStatsData, exportSettings.IncludeShareStatsData, exportSettings.CanIncludePrincipals(exportFileFormat), exportSettings.IncludePrincipalDetails, exportSettings.IncludeGroupMembers, exportSettings.IncludeMemberOf, exportSettings.IncludePrincipalStatistics, exportSettings.IncludePermissionsTableGroupMembers, exportSettings.IncludeSummarySheet, null);
	}
}
