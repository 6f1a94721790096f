/*
 * Loads two permission reports, compares their folder trees and exports the differences to CSV or
 * Excel. ImportReports fills the source and target data sources, either inline or on
 * m_importWorker; CompareReports then runs CompareFolderTrees, inline or on m_compareWorker. The
 * ComparisonEngine passes each difference back through its ComparisonResulted event, which appends
 * it to CompareResults, and the export commands write that list out. Report paths and the
 * description-wrapping choice are saved to and restored from SettingsStore under the "Compare
 * Report" section. Setting IsCancelled to true stops both the importer and the comparer, and
 * starting a new import sets it back to false.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using Microsoft.Win32;
using PermissionsReporter.Core;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Utility;
using PermissionsReporter.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using libxl;

namespace Views
{
	/// <summary>
	/// View model behind the report comparison view; bindable properties raise change notifications
	/// and also notify the derived properties that depend on them.
	/// </summary>
	public sealed class ReportDifferencesViewModel : ViewModelBase
	{
        /// <summary>
        /// When true, the target side is the live report from ReportDataSource.GetCurrent() instead
        /// of a file loaded into m_targetResults.
        /// </summary>
        private bool            m_useCurrentTargetReport;
        private readonly ReportDataSource m_targetResults;
        private bool                      m_isImporting;
        private bool                      m_isCancelled;
        /// <summary>
        /// Importer for the report currently being loaded; it is replaced for the target file so
        /// CancelImport reaches whichever import is running.
        /// </summary>
        private ReportImporter            m_reportImporter;
        private ComparisonEngine          m_reportComparer;
        private bool                      m_isComparing;
        private bool                      m_compareAllRootNodes;
        private bool                      m_wrapDescriptionColumn;
        private bool                      m_isDataImportComplete;
        private bool                      m_isComparisonComplete;
        private bool                      m_showDifferencesOnly;
        private bool                      m_compareGroupMembers;
        private List<ComparisonResult>    m_compareResults;
        private readonly ReportDataSource m_sourceResults;
        private RelayCommand              m_commandBrowseSource;
        private RelayCommand              m_commandBrowseTarget;
        private RelayCommand              m_commandExportResultsToExcel;
        private RelayCommand              m_commandExportResultsToCsv;
        private string                    m_sourceReportPath = string.Empty;
        private string                    m_targetReportPath = string.Empty;
        private readonly BackgroundWorker m_importWorker = new BackgroundWorker();
        private readonly BackgroundWorker m_compareWorker = new BackgroundWorker();

        /// <summary>
        /// Sets the defaults, wires the comparer event and the workers once, then restores the
        /// saved paths and wrap flag. The wrap flag is stored as an int, so only a stored 1 turns
        /// wrapping on.
        /// </summary>
        public ReportDifferencesViewModel()
		{
			this.ShowDifferencesOnly = true;
			this.CompareGroupMembers = true;
            
			this.CompareResults = new List<ComparisonResult>();

            this.m_reportComparer = new ComparisonEngine();
            // Every difference the engine finds arrives through this event and is appended to
            // CompareResults.
            this.m_reportComparer.ComparisonResulted += ReportComparerOnComparisonResulted;

			this.m_sourceResults = new ReportDataSource();

			this.m_targetResults = new ReportDataSource();

			this.CommandBrowseSource = new RelayCommand(this.BrowseSourceExecute);
			this.CommandBrowseTarget = new RelayCommand(this.BrowseTargetExecute);
			this.CommandExportResultsToExcel = new RelayCommand(this.ExportResultsToExcelExecute);
			this.CommandExportResultsToCsv = new RelayCommand(this.ExportCsvWithDialog);
			this.TargetReportPath = SettingsStore.GetSimpleSetting("Compare Report", "TargetReportPath", string.Empty);
			this.SourceReportPath = SettingsStore.GetSimpleSetting("Compare Report", "SourceReportPath", string.Empty);
			this.WrapDescriptionColumn = SettingsStore.GetSimpleSetting("Compare Report", "WrapDescription", 0) == 1;

			this.m_importWorker.DoWork += this.ImportWorkerDoWork;
			this.m_importWorker.RunWorkerCompleted += this.ImportWorkerRunWorkerCompleted;
			this.m_compareWorker.DoWork += this.CompareWorkerOnDoWork;
			this.m_compareWorker.RunWorkerCompleted += this.CompareWorkerOnRunWorkerCompleted;
		}
        
		/// <summary>
		/// Derived from WrapDescriptionColumn; that setter raises the notification for this
		/// property too, since it has no field of its own.
		/// </summary>
		public TextWrapping DescriptionColTextWrapping
		{
            get
            {
				if (WrapDescriptionColumn)
					return TextWrapping.Wrap;
				else
					return TextWrapping.NoWrap;
            }
        }

		public bool WrapDescriptionColumn
        {
            get { return this.m_wrapDescriptionColumn; }
            set
            {
                if (this.m_wrapDescriptionColumn != value)
                {
                    this.m_wrapDescriptionColumn = value;

					this.RaisePropertyChanged(() => WrapDescriptionColumn);
					this.RaisePropertyChanged(() => DescriptionColTextWrapping);

                    // Stored as 1 or 0 to match the int read back in the constructor.
                    SettingsStore.SetSimpleSetting("Compare Report", "WrapDescription",((value) ? 1 : 0));
                }
            }
        }

		public string SourceReportPath
		{
			get 
			{ 
				return this.m_sourceReportPath; 
			}
            set
            {
                if (this.m_sourceReportPath != value)
                {
                    this.m_sourceReportPath = value;
                    // An empty path is not saved, so clearing the box keeps the last stored path
                    // for the next session.
                    if(string.IsNullOrEmpty(value) == false)
                        SettingsStore.SetSimpleSetting("Compare Report", "SourceReportPath", value);
                    this.RaisePropertyChanged(() => SourceReportPath);
                }
            }

		}

		public string TargetReportPath
		{
			get { return this.m_targetReportPath; }
            set
            {
                if (this.m_targetReportPath != value)
                {
                    this.m_targetReportPath = value;
                    if (string.IsNullOrEmpty(value) == false)
                        SettingsStore.SetSimpleSetting("Compare Report", "TargetReportPath", value);
                    this.RaisePropertyChanged(() => TargetReportPath);
                }
            }
		}

		public bool TargetReportUseCurrent
        {
            get { return this.m_useCurrentTargetReport; }
            set
            {
                if (this.m_useCurrentTargetReport != value)
                {
                    this.m_useCurrentTargetReport = value;
					this.RaisePropertyChanged(() => TargetReportUseCurrent);
					// TargetReportPathEnabled is derived from this flag, so it must be refreshed
					// along with it.
					this.RaisePropertyChanged(() => TargetReportPathEnabled);
                }
            }
        }

        public bool IsImporting
        {
            get { return this.m_isImporting; }
            set
            {
                if (this.m_isImporting != value)
                {
                    this.m_isImporting = value;
                    this.RaisePropertyChanged(() => IsImporting);
                    // Starting an import sets the cancel flag back to false; setting it to false
                    // does not call CancelImport, so a new run is not stopped.
                    if(this.m_isImporting)
                    {
                        IsCancelled = false;
                    }
                }
            }
        }

		public bool IsComparing
		{
			get
			{
				return this.m_isComparing;
			}
			set
			{
				if (this.m_isComparing != value)
				{
					this.m_isComparing = value;
					this.RaisePropertyChanged(() => IsComparing);
				}
			}
		}

		public bool CompareAllRootNodes
		{
			get
			{
				return this.m_compareAllRootNodes;
			}
			set
			{
				this.m_compareAllRootNodes = value;
				this.RaisePropertyChanged(() => CompareAllRootNodes);
				// SelectNodesEnabled is the inverse of this flag and needs its own notification.
				this.RaisePropertyChanged(() => SelectNodesEnabled);
			}
		}

		public bool IsDataImportComplete
		{
			get { return this.m_isDataImportComplete; }
            set { this.m_isDataImportComplete = value; }
		}

		public bool IsComparisonComplete
		{
			get { return this.m_isComparisonComplete; }
			set { this.m_isComparisonComplete = value; }
		}

		public bool ShowDifferencesOnly
		{
			get { return this.m_showDifferencesOnly; }
			set { this.m_showDifferencesOnly = value; }
		}

		public bool CompareGroupMembers
		{
			get { return this.m_compareGroupMembers; }
			set { this.m_compareGroupMembers = value; }
		}

		public bool SelectNodesEnabled
		{
			get
			{
				return (CompareAllRootNodes == false);
			}
		}

		public List<ComparisonResult> CompareResults
		{
			get
			{
				return this.m_compareResults;
			}
			set
			{
				this.m_compareResults = value;
			}
		}

		public ReportDataSource ReportResultsSource
		{
			get
			{
				return this.m_sourceResults;
			}
		}

		/// <summary>
		/// Returns the live current report when TargetReportUseCurrent is set, so callers must not
		/// clear or reload it in that mode.
		/// </summary>
		public ReportDataSource ReportResultsTarget
		{
			get
			{
				if (TargetReportUseCurrent)
					return ReportDataSource.GetCurrent();

				return this.m_targetResults;
			}
		}

		public bool TargetReportPathEnabled
		{
			get
			{
				return (TargetReportUseCurrent == false);
			}
		}

		/// <summary>
		/// The live report can be chosen as target only when it reports itself up to date and
		/// complete.
		/// </summary>
		public bool TargetReportUseCurrentEnabled
		{
			get
			{
				return ReportDataSource.GetCurrent().IsUpToDateAndComplete();
			}
		}
		public RelayCommand CommandBrowseSource
		{
			get
			{
				return this.m_commandBrowseSource;
			}
			set
			{
				this.m_commandBrowseSource = value;
			}
		}

		public RelayCommand CommandBrowseTarget
		{
			get
			{
				return this.m_commandBrowseTarget;
			}
			set
			{
				this.m_commandBrowseTarget = value;
			}
		}

		public RelayCommand CommandExportResultsToExcel
		{
			get
			{
				return this.m_commandExportResultsToExcel;
			}
			set
			{
				this.m_commandExportResultsToExcel = value;
			}
		}

		public RelayCommand CommandExportResultsToCsv
		{
			get
			{
				return this.m_commandExportResultsToCsv;
			}
			set
			{
				this.m_commandExportResultsToCsv = value;
			}
		}

		/// <summary>
		/// Count changes do not raise notifications by themselves, so the compare worker's
		/// completion handler raises this property explicitly.
		/// </summary>
		public bool CompareResultsAvailable 
		{
			get
			{
				return (CompareResults.Count > 0);
			}
		}

		public bool IsCancelled
		{
            get 
			{ 
				return this.m_isCancelled; 
			}
			set
			{
				this.m_isCancelled = value;
				// Only setting true has an effect: it asks both the importer and the comparer to
				// stop.
				if (this.m_isCancelled)
					CancelImport();
			}
        }

        private void CancelImport()
        {
			// The null check covers the case where no import has run yet; the comparer always
			// exists because the constructor creates it.
			this.m_reportImporter?.CancelImport();
			this.m_reportComparer.Cancel(true);
        }

        /// <summary>
        /// Runs an export action and shows a success message only if it returns normally; any
        /// exception is caught and shown as an error dialog with its full message.
        /// </summary>
        private static void ExportToGuiAction(Action a)
        {
            using (new OperationScope())
            {
                try
                {
                    a();
                    SimpleIoc.Default.GetInstance<IDialogService>().ShowMessage("File successfully exported.", null);
                }
                catch (Exception ex)
                {
                    SimpleIoc.Default.GetInstance<IDialogService>().ShowError("There was an error exporting to file. " + ex.GetFullMessage(), null, null, null);
                }
            }
        }
        public void ExportCsvWithDialog()
		{
            bool? result;
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.FileName = "ComparisonResults";
			saveFileDialog.Filter = GlobalStrings.CsvFileFilter;
			result = saveFileDialog.ShowDialog();
			// A dialog closed without choosing a file returns false or null, and both skip the
			// export.
			if (result.GetValueOrDefault() == true)
			{
				ExportToGuiAction(() => WriteCsvFile(saveFileDialog.FileName));
			}
		}

		private void ExportResultsToExcelExecute()
        {
            bool? result;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.FileName = "ComparisonResults";
			saveFileDialog.Filter = GlobalStrings.ExcelFileFilter;
			result = saveFileDialog.ShowDialog();
			if (result.GetValueOrDefault() == true)
			{
				ExportToGuiAction(() => WriteExcelFile(saveFileDialog.FileName));
			}
		}

		/// <summary>
		/// Writes a header line with the type, path and description columns, then one line per
		/// result in list order. Each value goes through CsvWriter.GetForCsv and the values are
		/// separated by CsvWriter.GetDelimiter. FileMode.Create overwrites an existing file.
		/// </summary>
		public void WriteCsvFile(string filepath)
		{
			using (FileStream fs = new FileStream(filepath, FileMode.Create))
			{
				// Compression is requested on the open handle before anything is written, when the
				// global setting asks for it.
				if (GlobalSettings.Instance.EnableNtfsCompression)
				{
					NtfsHelper.TryEnableCompression(fs.SafeFileHandle);
				}

				using (StreamWriter sw = new StreamWriter(fs))
				{
					sw.Write(CsvWriter.GetForCsv(GlobalStrings.FileParsingTypeHeader));
					sw.Write(CsvWriter.GetDelimiter());
					sw.Write(CsvWriter.GetForCsv(GlobalStrings.FileParsingPathHeader));
					sw.Write(CsvWriter.GetDelimiter());
					sw.Write(CsvWriter.GetForCsv(GlobalStrings.FileParsingDescriptionHeader));
					sw.Write(CsvWriter.GetDelimiter());
					sw.WriteLine();

					foreach (ComparisonResult result in CompareResults)
					{
						sw.Write(CsvWriter.GetForCsv(result.Type.GetEnumDescription(false)));
						sw.Write(CsvWriter.GetDelimiter());
						sw.Write(CsvWriter.GetForCsv(result.Path));
						sw.Write(CsvWriter.GetDelimiter());
						sw.Write(CsvWriter.GetForCsv(result.Description));
						sw.WriteLine();
					}
				}
			}
		}

		/// <summary>
		/// Builds a single-sheet workbook named "Differences" with one header row and one row per
		/// comparison result, then saves it to the given path.
		/// </summary>
		public void WriteExcelFile(string filepath)
		{
			XmlBook xlbook = new XmlBook();
			xlbook.setKey(GlobalStrings.LibXlName, GlobalStrings.LibXLKey);

			xlbook.rgbMode = true;

			var sheet = xlbook.insertSheet(0, "Differences");
			var rowIndex = 0;
			var colIndex = 0;
			var boldFormat = ExcelFormatter.CreateHeaderFormat(xlbook);

			// Write column headings
			sheet.writeStr(colIndex, rowIndex++, GlobalStrings.FileParsingTypeHeader, boldFormat);
			// The first argument of writeStr is the row, so the headers fill row 0 while rowIndex
			// steps across columns 0, 1 and 2.
			sheet.writeStr(colIndex, rowIndex++, GlobalStrings.FileParsingPathHeader, boldFormat);
			sheet.writeStr(colIndex, rowIndex, GlobalStrings.FileParsingDescriptionHeader, boldFormat);

			foreach (ComparisonResult result in this.CompareResults)
			{
				// For each result, colIndex moves down one row and rowIndex starts again at column
				// 0. For example, the third result lands in row 3, columns 0 to 2.
				rowIndex = 0;
				colIndex++;
				sheet.writeStr(colIndex, rowIndex++, result.Type.GetEnumDescription(false));
				sheet.writeStr(colIndex, rowIndex++, result.Path);
				sheet.writeStr(colIndex, rowIndex, result.Description);
			}

			// Autosize column width
			sheet.setCol(0, sheet.lastCol() - 1, -1);

			// Freeze header row
			sheet.split(1, 0);

			// Nothing is written until save, so an exception before this point leaves no file
			// behind.
			xlbook.save(filepath, false);
		}

        /// <summary>
        /// Checks that the source file exists, and the target file as well unless the live report
        /// is the target. Empty paths fail before any file-system check.
        /// </summary>
        public bool ValidateReportPaths()
        {
            if (string.IsNullOrEmpty(this.SourceReportPath) || !PathCommon.GetFileExistsLong(this.SourceReportPath))
            {
                return false;
            }

            if (!this.TargetReportUseCurrent)
            {
                if (string.IsNullOrEmpty(this.TargetReportPath) || !PathCommon.GetFileExistsLong(this.TargetReportPath))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resets the state flags and clears the data that will be reloaded, then imports on the
        /// worker or inline. In the inline path, errors are rethrown with a message prefix. In the
        /// worker path, the flags are reset by ImportWorkerRunWorkerCompleted.
        /// </summary>
        public void ImportReports(bool useBackgroundWorker)
		{
			this.IsImporting = true;
			this.IsDataImportComplete = false;

			// Clear out any existing results:
			this.ReportResultsSource.Clear();

			// The live report is left untouched when it is the target, because ReportResultsTarget
			// returns it directly.
			if (TargetReportUseCurrent == false)
			{
				this.ReportResultsTarget.Clear();
			}

			if (useBackgroundWorker)
			{
				this.m_importWorker.RunWorkerAsync();
			}
			else
			{
				try
				{
					this.ImportWork();
					this.IsImporting = false;
					this.IsDataImportComplete = true;
				}
				catch (Exception ex)
				{
					throw new Exception("An error occurred while importing the source data. " + ex.Message, ex);
				}
			}
		}

		private void ImportWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			this.ImportWork();
		}

		/// <summary>
		/// Imports the source file, then the target file into a new importer. The target import is
		/// skipped when the live report is used, or when a cancel arrived during the source import.
		/// </summary>
		private void ImportWork()
		{
			this.m_reportImporter = new ReportImporter(this.ReportResultsSource);

			this.m_reportImporter.ImportReport(this.SourceReportPath, false, false, false, false, null);

			if (TargetReportUseCurrent == false && IsCancelled == false)
			{
				this.m_reportImporter = new ReportImporter(this.ReportResultsTarget);

				this.m_reportImporter.ImportReport(this.TargetReportPath, false, false, false, false, null);
			}
		}

		/// <summary>
		/// Errors from the worker are forwarded as an Exception message through the Messenger
		/// instead of being thrown. The finally block resets the flags on every path, including the
		/// early returns.
		/// </summary>
		private void ImportWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				if (e.Cancelled)
				{
					return;
				}

				if (e.Error != null)
				{
					Messenger.Default.Send(new Exception("An error occurred while importing the source data. " + e.Error.Message, e.Error));
					return;
				}

				this.ExpandAllFolders();
			}
			finally
			{
				this.IsImporting = false;
				this.IsDataImportComplete = true;
			}
		}

		/// <summary>
		/// Expands every root folder of both trees after a successful background import.
		/// </summary>
		private void ExpandAllFolders()
		{
			foreach (FolderNode node in this.ReportResultsSource.FolderNodes)
			{
				node.Expanded = true;
			}

			foreach (FolderNode node in this.ReportResultsTarget.FolderNodes)
			{
				node.Expanded = true;
			}
		}

		private void BrowseSourceExecute()
		{
			if (SelectImportFile(out var file))
			{
				this.SourceReportPath = file;
			}
		}

		private void BrowseTargetExecute()
		{
			if (SelectImportFile(out var file))
			{
				this.TargetReportPath = file;
			}
		}

        /// <summary>
        /// The file name is assigned even when the dialog is cancelled; callers use it only when
        /// the method returns true.
        /// </summary>
        private static bool SelectImportFile(out string file)
		{
			OpenFileDialog dialog = new OpenFileDialog
			{
				Filter = "XML files |*.xml;*.sqlite"
			};

			var result = dialog.ShowDialog();
			file = dialog.FileName;

			return (result.GetValueOrDefault(false));
		}
        
		/// <summary>
		/// Adds every selected node that has no selected ancestor, because a selected ancestor
		/// already covers its subtree. Recursion continues into all children either way. For
		/// example, with A and A/B both selected only A is added, while with only A/B selected, A/B
		/// is added.
		/// </summary>
		private static void AddFolderNodeToCollectionRecursively(FolderNode node, ICollection<FolderNode> nodes)
		{
			if (node.Selected)
			{
				// We want to go up the chain to see if one of the parent folders is selected
				// If one of the parents is already selected then we don't bother adding
				// This node - it will get pulled down when we get the results
				bool isParentPathAlreadySelected = false;
				FolderNode root = node.ParentFolder;
				while (root != null)
				{
					if (root.Selected)
					{
						isParentPathAlreadySelected = true;
						break;
					}

					root = root.ParentFolder;
				}

				if (isParentPathAlreadySelected == false)
				{
					nodes.Add(node);
				}
			}

			foreach (FolderNode n in node.ChildFolderNodes)
			{
				AddFolderNodeToCollectionRecursively(n, nodes);
			}
		}

		/// <summary>
		/// Returns at once while a background comparison is still running, so its results list is
		/// not cleared under it. Otherwise it clears the old results and compares on the worker or
		/// inline. Inline errors are rethrown with a message prefix, and the finally block sets
		/// IsComparing back to false.
		/// </summary>
		public void CompareReports(bool useBackgroundWorker)
		{
			if (useBackgroundWorker && this.m_compareWorker.IsBusy)
			{
				return;
			}

			this.IsComparing = true;
			this.IsComparisonComplete = false;

			this.CompareResults.Clear();

			if (useBackgroundWorker)
			{
				if (this.m_compareWorker.IsBusy == false)
				{
					this.m_compareWorker.RunWorkerAsync();
				}
				return;
			}

			try
			{
				this.CompareFolderTrees();
				this.IsComparing = false;
				this.IsComparisonComplete = true;
			}
			catch (Exception ex)
			{
				throw new Exception("An error occurred while comparing the source data. " + ex.Message, ex);
			}
			finally
			{
				this.IsComparing = false;
			}
		}

		/// <summary>
		/// Picks the roots to compare and hands them to the engine, which reports differences
		/// through its event.
		/// </summary>
		public void CompareFolderTrees()
		{
            AsyncObservableCollection<FolderNode> sourceFolderNodes = new AsyncObservableCollection<FolderNode>();
			AsyncObservableCollection<FolderNode> targetFolderNodes = new AsyncObservableCollection<FolderNode>();

			// If we want to compare all root nodes, then the folders collections are already pointing to what we want
			if (CompareAllRootNodes == false)
			{
				List<FolderNode> sourceTempNodes = new List<FolderNode>();
				List<FolderNode> targetTempNodes = new List<FolderNode>();
				foreach (FolderNode node in this.ReportResultsSource.FolderNodes)
				{
					AddFolderNodeToCollectionRecursively(node, sourceTempNodes);
				}

				foreach (FolderNode node in this.ReportResultsTarget.FolderNodes)
				{
					AddFolderNodeToCollectionRecursively(node, targetTempNodes);
				}

				// Selections are used only when both sides have at least one. If only one side has
				// a selection, both lists stay empty and the fallback below compares all root
				// nodes on both sides.
				if (sourceTempNodes.Count > 0 && targetTempNodes.Count > 0)
				{
					sourceFolderNodes.AddRange(sourceTempNodes);
					targetFolderNodes.AddRange(targetTempNodes);
				}
			}

			if (sourceFolderNodes.Count == 0)
				sourceFolderNodes.AddRange(this.ReportResultsSource.FolderNodes);

			if (targetFolderNodes.Count == 0)
				targetFolderNodes.AddRange(this.ReportResultsTarget.FolderNodes);

			// An empty tree on either side means no comparison is run and no results are produced.
			if (sourceFolderNodes.Count > 0 && targetFolderNodes.Count > 0)
			{
				this.m_reportComparer.Compare(sourceFolderNodes, targetFolderNodes, this.ShowDifferencesOnly, this.CompareGroupMembers);
			}
		}

		private void CompareWorkerOnDoWork(object sender, DoWorkEventArgs e)
		{
			this.CompareFolderTrees();
		}

		/// <summary>
		/// Refreshes CompareResultsAvailable first, then sends either the error or a success
		/// notification through the Messenger. The state flags are reset on every path.
		/// </summary>
		private void CompareWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.RaisePropertyChanged(() => CompareResultsAvailable);
			if (!e.Cancelled)
			{
				if (e.Error != null)
				{
					Messenger.Default.Send(new Exception("An error occurred while comparing the source data. " + e.Error.Message, e.Error));
				}
				else
				{
					Messenger.Default.Send(new NotificationMessage(this, NotificationMessages.ComparisonFinishedSuccessfully));
				}
			}

			this.IsComparing = false;
			this.IsComparisonComplete = true;
		}

		/// <summary>
		/// The list is cleared by CompareReports before each run, so it holds only the latest
		/// comparison's results.
		/// </summary>
		private void ReportComparerOnComparisonResulted(ComparisonResult result)
		{
			this.CompareResults.Add(result);
		}
	}
}
