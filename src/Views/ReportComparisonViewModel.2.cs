/*
 * A view model that loads two permission reports, compares their folder trees and exports the
 * differences to CSV or Excel. ImportReports clears the stores and runs DoImport, either on
 * _workerImport or inline. CompareReports empties CompareResults and runs RunComparison, which
 * picks the folder roots on each side and hands them to ComparisonEngine. The engine reports each
 * result through OnCompareResult, and that handler appends it to CompareResults, which the export
 * methods later read. The target side is either a second imported file or the shared
 * ReportDataStore instance. The report paths and the wrap option are kept in SettingsStore under
 * the "PermissionsReportCompare" section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;

using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;

using libxl;

using Microsoft.Win32;

using PermissionsReporter.Core.Utility;
using PermissionsReporter.Utility;
using PermissionsReporter.Extensions;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Models;
using PermissionsReporter.ViewModel;

namespace Views
{
    /// <summary>
    /// Holds the comparison options, the two report stores, the commands and the result list for a
    /// view, and coordinates the import and compare background jobs.
    /// </summary>
    public sealed class ReportComparisonViewModel : ViewModelBase
    {
        /// <summary>
        /// Created once in the constructor. Its OnCompareResult event is the only route by which
        /// results reach CompareResults.
        /// </summary>
        private readonly ComparisonEngine _compareService;
        /// <summary>
        /// There is one worker per phase. Their handlers are attached at the end of the
        /// constructor.
        /// </summary>
        private readonly BackgroundWorker _workerImport = new BackgroundWorker();
        private readonly BackgroundWorker _workerCompare = new BackgroundWorker();
        /// <summary>
        /// Holds the importer that is currently running. DoImport replaces it for the target file,
        /// so CancelCurrentOperation reaches only the most recent importer.
        /// </summary>
        private ReportImporter _import;
        private bool _compareAllRootNodes;
        private bool _isCancelled;
        private bool _isImporting;
        private bool _isComparing;
        private bool _isTargetReportUseCurrent;
        private string _sourceReportPath = string.Empty;
        private string _targetReportPath = string.Empty;
        private bool _isDataImportComplete;
        private bool _isComparisonComplete;
        private bool _showDifferencesOnly;
        /// <summary>
        /// The list is created once in the constructor and is cleared, not replaced, before each
        /// comparison.
        /// </summary>
        private List<CompareResult> _lCompareResults;
        private readonly ReportDataStore _reportSource;
        /// <summary>
        /// Private target store, used only while TargetReportUseCurrent is false.
        /// </summary>
        private readonly ReportDataStore _reportTarget;
        private bool _compareGroupMembers;
        private bool _wrapDescriptionColumn;
        private RelayCommand _commandBrowseSource;
        private RelayCommand _commandBrowseTarget;
        private RelayCommand _commandExportResultsToExcel;
        private RelayCommand _commandExportResultsToCsv;

        /// <summary>
        /// The commands are created before the saved settings are read. Assigning the saved paths
        /// goes through the setters, which store a non-empty value back under the same key.
        /// </summary>
        public ReportComparisonViewModel()
        {
            ShowDifferencesOnly = true;
            CompareGroupMembers = true;

            CompareResults = new List<CompareResult>();

            _compareService = new ComparisonEngine();
            _compareService.OnCompareResult += _compareService_OnCompareResult;
            _reportTarget = new ReportDataStore();
            _reportSource = new ReportDataStore();

            CommandBrowseSource = new RelayCommand(BrowseForSourceFile);
            CommandBrowseTarget = new RelayCommand(BrowseForTargetFile);
            CommandExportResultsToExcel = new RelayCommand(ExportResultsToExcel);
            // The CSV command does the same thing as ExportResultsToExcel, but with the CSV filter
            // and writer.
            CommandExportResultsToCsv = new RelayCommand(() =>
            {
                var saveFileDialog = new SaveFileDialog
                {
                    FileName = "PermissionsReportCompare",
                    Filter = GlobalStrings.CsvFileFilter
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    TryWithCatch(() => WriteCsvFile(saveFileDialog.FileName));
                }
            });

            TargetReportPath = SettingsStore.TryGetValue("PermissionsReportCompare", "TargetReportPath", string.Empty);
            SourceReportPath = SettingsStore.TryGetValue("PermissionsReportCompare", "SourceReportPath", string.Empty);
            // The wrap flag is stored as an integer. Only 1 reads as true, so a missing or
            // unexpected value leaves wrapping off.
            WrapDescriptionColumn = ((SettingsStore.TryGetValue("PermissionsReportCompare", "WrapDescriptionColumn", 0) == 1) ? true : false);

            _workerImport.DoWork += _workerImport_DoWork;
            _workerImport.RunWorkerCompleted += _workerImport_RunWorkerCompleted;

            _workerCompare.DoWork += _workerCompare_DoWork;
            _workerCompare.RunWorkerCompleted += _workerCompare_RunWorkerCompleted;
        }

        /// <summary>
        /// Derived from WrapDescriptionColumn, whose setter raises the change notification for this
        /// property as well.
        /// </summary>
        public TextWrapping DescriptionColTextWrapping => ((WrapDescriptionColumn == false) ? TextWrapping.NoWrap : TextWrapping.Wrap);


        public bool WrapDescriptionColumn
        {
            get => _wrapDescriptionColumn;
            set
            {
                // The equality guard avoids redundant notifications and settings writes when the
                // same value is assigned again.
                if (_wrapDescriptionColumn != value)
                {
                    _wrapDescriptionColumn = value;
                    RaisePropertyChanged(() => WrapDescriptionColumn);
                    RaisePropertyChanged(() => DescriptionColTextWrapping);
                    // Written as 1 or 0 to match the integer read in the constructor.
                    SettingsStore.TryPutValue("PermissionsReportCompare", "WrapDescriptionColumn", ((value == true) ? 1 : 0));
                }
            }
        }

        public string SourceReportPath
        {
            get => _sourceReportPath;
            set
            {
                if (_sourceReportPath != value)
                {
                    _sourceReportPath = value;

                    // An empty path is not stored, so clearing the box leaves the previous saved
                    // path, and that path comes back on the next launch.
                    if (!string.IsNullOrEmpty(value))
                    {
                        SettingsStore.TryPutValue("PermissionsReportCompare", "SourceReportPath", value);
                    }

                    RaisePropertyChanged(() => SourceReportPath);
                }
            }
        }

        public string TargetReportPath
        {
            get => _targetReportPath;
            set
            {
                if (_targetReportPath != value)
                {
                    _targetReportPath = value;

                    if (!string.IsNullOrEmpty(value))
                    {
                        SettingsStore.TryPutValue("PermissionsReportCompare", "TargetReportPath", value);
                    }

                    RaisePropertyChanged(() => TargetReportPath);
                }
            }
        }
        /// <summary>
        /// Toggling this changes which store ReportResultsTarget returns and whether the target
        /// path box is enabled.
        /// </summary>
        public bool TargetReportUseCurrent
        {
            get => _isTargetReportUseCurrent;
            set
            {
                if (_isTargetReportUseCurrent != value)
                {
                    _isTargetReportUseCurrent = value;

                    RaisePropertyChanged(() => TargetReportUseCurrent);
                    RaisePropertyChanged(() => TargetReportPathEnabled);
                }
            }
        }

        public bool IsImporting
        {
            get => _isImporting;
            set
            {
                if (_isImporting != value)
                {
                    _isImporting = value;

                    RaisePropertyChanged(() => IsImporting);

                    // Starting an import resets the cancel flag. Assigning false does not call
                    // CancelCurrentOperation, because only true triggers it.
                    if (_isImporting)
                    {
                        IsCancelled = false;
                    }
                }
            }
        }

        public bool IsComparing
        {
            get => _isComparing;
            set
            {
                if (_isComparing != value)
                {
                    _isComparing = value;
                    RaisePropertyChanged(() => IsComparing);
                }
            }
        }

        /// <summary>
        /// There is no equality guard, so each assignment raises both notifications.
        /// SelectNodesEnabled is derived from this value.
        /// </summary>
        public bool CompareAllRootNodes
        {
            get => _compareAllRootNodes;
            set
            {
                _compareAllRootNodes = value;

                RaisePropertyChanged(() => CompareAllRootNodes);
                RaisePropertyChanged(() => SelectNodesEnabled);
            }
        }

        public bool IsDataImportComplete
        {
            get => _isDataImportComplete;
            set => _isDataImportComplete = value;
        }

        public bool IsComparisonComplete
        {
            get => _isComparisonComplete;
            set => _isComparisonComplete = value;
        }

        public bool ShowDifferencesOnly
        {
            get => _showDifferencesOnly;
            set => _showDifferencesOnly = value;
        }

        public bool CompareGroupMembers
        {
            get => _compareGroupMembers;
            set => _compareGroupMembers = value;
        }

        public bool SelectNodesEnabled => (CompareAllRootNodes == false);


        public List<CompareResult> CompareResults
        {
            get => _lCompareResults;
            set => _lCompareResults = value;
        }

        public ReportDataStore ReportResultsSource => _reportSource;

        /// <summary>
        /// When the current data is used, this returns the shared singleton store rather than
        /// _reportTarget. Clearing or importing into it would therefore affect data held elsewhere.
        /// </summary>
        public ReportDataStore ReportResultsTarget => TargetReportUseCurrent == false ? _reportTarget : ReportDataStore.GetInstance();

        public bool TargetReportPathEnabled => TargetReportUseCurrent == false;

        /// <summary>
        /// The option can be offered only when the shared store already holds at least one folder
        /// node.
        /// </summary>
        public bool TargetReportUseCurrentEnabled => ReportDataStore.GetInstance().HasFolderNodes();


        public RelayCommand CommandBrowseSource
        {
            get => _commandBrowseSource;
            set => _commandBrowseSource = value;
        }

        public RelayCommand CommandBrowseTarget
        {
            get => _commandBrowseTarget;
            set => _commandBrowseTarget = value;
        }

        public RelayCommand CommandExportResultsToExcel
        {
            get => _commandExportResultsToExcel;
            set => _commandExportResultsToExcel = value;
        }

        public RelayCommand CommandExportResultsToCsv
        {
            get => _commandExportResultsToCsv;
            set => _commandExportResultsToCsv = value;
        }

        /// <summary>
        /// True once the engine has produced at least one result. Its change is raised only from
        /// the compare worker's completion handler.
        /// </summary>
        public bool CompareResultsAvailable => this.CompareResults.Count > 0;


        /// <summary>
        /// There is no equality guard, so every assignment of true calls CancelCurrentOperation
        /// again.
        /// </summary>
        public bool IsCancelled
        {
            get => _isCancelled;
            set
            {
                _isCancelled = value;

                if (value == true)
                {
                    CancelCurrentOperation();
                }
            }
        }

        private void CancelCurrentOperation()
        {
            // _import is null until the first import starts, hence the null-conditional call.
            _import?.CancelImport();

            _compareService.CancelAsync(true);
        }

        /// <summary>
        /// A success message is shown only if the action returns normally. Any exception is caught
        /// and shown with its full message prefixed by the save-failed text.
        /// </summary>
        static void TryWithCatch(Action action)
        {
            using (new ScopeGuard())
            {
                try
                {
                    action();

                    SimpleIoc.Default.GetInstance<IDialogService>().ShowMessage(Globals.SaveSuccessful, null);
                }
                catch (Exception ex)
                {
                    SimpleIoc.Default.GetInstance<IDialogService>().ShowError($"{Globals.SaveFailedWithReason}{ex.GetFullMessage()}", null, null, null);
                }
            }
        }

        private void ExportResultsToExcel()
        {
            var saveFileDialog = new SaveFileDialog
            {
                FileName = "PermissionsReportCompare",
                Filter = GlobalStrings.ExcelFileFilter
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                TryWithCatch(() => WriteExcelFile(saveFileDialog.FileName));
            }
        }

        public void WriteCsvFile(string sCsvFilePath)
        {
            // FileMode.Create overwrites an existing file. Optional NTFS compression is applied to
            // the handle before anything is written.
            using (var fsCsv = new FileStream(sCsvFilePath, FileMode.Create))
            {
                if (GlobalSettings.Instance.EnableNtfsCompression)
                    NtfsHelper.TryEnableCompression(fsCsv.SafeFileHandle);

                using (var sw = new StreamWriter(fsCsv))
                {
                    // The header row has three labelled fields followed by a trailing list
                    // separator. Data rows end after the description, so the header has one more
                    // separator than each data row.
                    sw.Write(CsvFormatter.ToCsv(GlobalStrings.Type));
                    sw.Write(CsvFormatter.GetListSeparator());
                    sw.Write(CsvFormatter.ToCsv(GlobalStrings.ResultPath));
                    sw.Write(CsvFormatter.GetListSeparator());
                    sw.Write(CsvFormatter.ToCsv(GlobalStrings.ResultDescription));
                    sw.Write(CsvFormatter.GetListSeparator());
                    sw.WriteLine();

                    foreach (var cr in CompareResults)
                    {
                        // The enum value is written as its description text, not its numeric
                        // value.
                        sw.Write(CsvFormatter.ToCsv(EnumHelper.GetEnumDescription(cr.Type, false)));
                        sw.Write(CsvFormatter.GetListSeparator());
                        sw.Write(CsvFormatter.ToCsv(cr.Path));
                        sw.Write(CsvFormatter.GetListSeparator());
                        sw.Write(CsvFormatter.ToCsv(cr.Description));
                        sw.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// Export compare results to Excel
        /// </summary>
        /// <param name="excelFilePath">Excel file path</param>
        public void WriteExcelFile(string excelFilePath)
        {
            // The key is set and RGB colour mode is enabled before any sheet or format is created.
            var book = new XmlBook();
            book.setKey("LIBXL_LICENSE_NAME", GlobalStrings.LibXLKey);
            book.rgbMode = true;

            // insert sheet
            var sheetReports = book.insertSheet(0, "PermissionsReportCompare");

            var col = 0;
            var row = 0;

            // Only the header cells get this format. Data cells are written without one.
            var format = ExcelFormats.GetDefaultFormat(book);

            // Post-increment places the headers in columns 0, 1 and 2 of row 0. col ends at 2
            // because the last write does not increment it.
            sheetReports.writeStr(row, col++, GlobalStrings.Type, format);
            sheetReports.writeStr(row, col++, GlobalStrings.ResultPath, format);
            sheetReports.writeStr(row, col, GlobalStrings.ResultDescription, format);

            foreach (var cr in CompareResults)
            {
                // col is reset and row advanced for each result, so the first result lands on row
                // 1 directly below the header.
                col = 0;
                row++;

                sheetReports.writeStr(row, col++, EnumHelper.GetEnumDescription(cr.Type, false));
                sheetReports.writeStr(row, col++, cr.Path);
                sheetReports.writeStr(row, col, cr.Description);
            }

            // lastCol() is one past the last used column, so with three columns this auto-sizes
            // columns 0 to 2 (width -1). split(1, 0) freezes the header row.
            sheetReports.setCol(0, sheetReports.lastCol() - 1, -1);
            sheetReports.split(1, 0);

            // save Excel file
            book.save(excelFilePath, false);
        }

        /// <summary>
        /// Checks that the selected report files exist.
        /// </summary>
        /// <returns></returns>
        public bool ValidateReportPaths()
        {
            // The source file must always exist, checked with a long-path-aware test. The target
            // is checked only when it comes from a file.
            if (string.IsNullOrEmpty(SourceReportPath) || (PathCommon.GetFileExistsLong(SourceReportPath) == false))
            {
                return false;
            }

            if (TargetReportUseCurrent == false)
            {
                if (string.IsNullOrEmpty(TargetReportPath) || (PathCommon.GetFileExistsLong(TargetReportPath) == false))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The source store is always cleared. The target store is cleared only when it is the
        /// private one, so the shared current data is kept. With the worker this returns at once,
        /// and the flags are updated by _workerImport_RunWorkerCompleted.
        /// </summary>
        public void ImportReports(bool useBackgroundWorker)
        {
            IsImporting = true;
            IsDataImportComplete = false;

            ReportResultsSource.ClearAll();

            if (TargetReportUseCurrent == false)
            {
                ReportResultsTarget.ClearAll();
            }

            if (useBackgroundWorker)
            {
                _workerImport.RunWorkerAsync();
            }
            else
            {
                try
                {
                    DoImport();

                    IsImporting = false;
                    IsDataImportComplete = true;
                }
                catch (Exception ex)
                {
                    // An inline failure is rethrown with the file-import error prefix, and the
                    // original exception is kept as the inner exception.
                    throw new Exception($"{Globals.FileImportError}{ex.Message}", ex);
                }
            }
        }

        private void _workerImport_DoWork(object sender, DoWorkEventArgs e)
        {
            DoImport();
        }

        /// <summary>
        /// The source is imported first. The target import is skipped when the current data is
        /// used, or when a cancel arrived during the source import.
        /// </summary>
        private void DoImport()
        {
            _import = new ReportImporter(ReportResultsSource);

            _import.Go(SourceReportPath, false, false, false, false, null);

            if (TargetReportUseCurrent == false && IsCancelled == false)
            {
                _import = new ReportImporter(ReportResultsTarget);

                _import.Go(TargetReportPath, false, false, false, false, null);
            }
        }

        /// <summary>
        /// The finally block resets the flags on success, on cancel and on error alike. The nodes
        /// are expanded only on success.
        /// </summary>
        private void _workerImport_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled == true)
                {
                    return;
                }

                if (e.Error != null)
                {
                    // Worker errors are not thrown. They are sent as an Exception message through
                    // the MVVM Light messenger.
                    Messenger.Default.Send(new Exception($"{Globals.FileImportError}{e.Error.Message}", e.Error));

                    return;
                }

                ExpandAllNodes();
            }
            finally
            {
                IsImporting = false;
                IsDataImportComplete = true;
            }
        }

        private void ExpandAllNodes()
        {
            // The nodes of both stores are expanded, including the shared store when it is the
            // target.
            foreach (var reportFolderNode in ReportResultsSource.FolderNodes)
            {
                reportFolderNode.Expanded = true;
            }

            foreach (var reportFolderNode in ReportResultsTarget.FolderNodes)
            {
                reportFolderNode.Expanded = true;
            }
        }

        private void BrowseForSourceFile()
        {
            if (PickReportFile(out string filePath))
            {
                SourceReportPath = filePath;
            }
        }

        private void BrowseForTargetFile()
        {
            if (PickReportFile(out string filePath))
            {
                TargetReportPath = filePath;
            }
        }

        /// <summary>
        /// FileName is read whatever the dialog outcome, but the callers use it only when this
        /// returns true.
        /// </summary>
        private static bool PickReportFile(out string filePath)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = GlobalStrings.ReportFileFilter
            };

            var result = openFileDialog.ShowDialog();
            filePath = openFileDialog.FileName;

            return result == true;
        }

        /// <summary>
        /// Walks a folder tree recursively. A selected node is added only if none of its ancestors
        /// is selected. For example, if A and A/B are both selected, only A is added. If only A/B
        /// is selected, A/B is added.
        /// </summary>
        private static void GetFoldersToCompare(ReportFolderModel folderModel, ICollection<ReportFolderModel> reportFolderModels)
        {
            if (folderModel.Selected)
            {
                // Select root folder nodes, and any subfolder nodes which do not have selected parent nodes.

                var parentModel = folderModel.ParentFolder;

                // The walk stops at the first selected ancestor. parentModel ends up null only
                // when no ancestor is selected.
                while (parentModel != null)
                {
                    if (parentModel.Selected)
                    {
                        break;
                    }

                    parentModel = parentModel.ParentFolder;
                }

                if (parentModel == null)
                {
                    reportFolderModels.Add(folderModel);
                }
            }

            // Children are visited even below a node that was added, but the ancestor check keeps
            // them out of the list.
            foreach (var reportFolderNode in folderModel.ChildFolderNodes)
            {
                GetFoldersToCompare(reportFolderNode, reportFolderModels);
            }
        }

        public void CompareReports(bool useBackgroundWorker)
        {
            // A second background request while a comparison is running is ignored before any
            // state is touched.
            if (useBackgroundWorker && _workerCompare.IsBusy)
            {
                return;
            }

            IsComparing = true;
            IsComparisonComplete = false;

            // Results are cleared before the run, because the engine callback only appends.
            CompareResults.Clear();

            if (useBackgroundWorker)
            {
                if (_workerCompare.IsBusy == false)
                {
                    _workerCompare.RunWorkerAsync();
                }
            }
            else
            {
                try
                {
                    RunComparison();

                    IsComparing = false;
                    IsComparisonComplete = true;
                }
                catch (Exception ex)
                {
                    throw new Exception($"{Globals.FileCompareError}{ex.Message}", ex);
                }
                finally
                {
                    // IsComparing is reset here even when the inline comparison throws.
                    IsComparing = false;
                }
            }
        }

        /// <summary>
        /// Builds the root folder lists for each side and runs the engine on them. Results arrive
        /// through _compareService_OnCompareResult rather than a return value.
        /// </summary>
        public void RunComparison()
        {
            var folderModelsSource = new AsyncObservableCollection<ReportFolderModel>();
            var folderModelsTarget = new AsyncObservableCollection<ReportFolderModel>();

            if (CompareAllRootNodes == false)
            {
                var folderModelsSelSource = new List<ReportFolderModel>();
                var folderModelsSelTarget = new List<ReportFolderModel>();

                foreach (var reportFolderModel in ReportResultsSource.FolderNodes)
                {
                    GetFoldersToCompare(reportFolderModel, folderModelsSelSource);
                }

                foreach (var reportFolderModel in ReportResultsTarget.FolderNodes)
                {
                    GetFoldersToCompare(reportFolderModel, folderModelsSelTarget);
                }

                // The selections are used only if both sides have at least one. If only one side
                // has a selection, both sides fall back to all root nodes below.
                if (folderModelsSelSource.Count > 0 && folderModelsSelTarget.Count > 0)
                {
                    folderModelsSource.InitializeFrom(folderModelsSelSource);
                    folderModelsTarget.InitializeFrom(folderModelsSelTarget);
                }
            }

            // This also covers CompareAllRootNodes being true, and the case where the selections
            // were discarded.
            if (folderModelsSource.Count == 0)
            {
                folderModelsSource.InitializeFrom(ReportResultsSource.FolderNodes);
            }

            if (folderModelsTarget.Count == 0)
            {
                folderModelsTarget.InitializeFrom(ReportResultsTarget.FolderNodes);
            }

            // If either store has no folder nodes, the engine is not called and CompareResults
            // stays empty.
            if (folderModelsSource.Count > 0 && folderModelsTarget.Count > 0)
            {
                _compareService.Compare(folderModelsSource, folderModelsTarget, ShowDifferencesOnly, CompareGroupMembers);
            }
        }

        private void _workerCompare_DoWork(object sender, DoWorkEventArgs e)
        {
            RunComparison();
        }

        private void _workerCompare_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised before the outcome checks, so the availability flag is refreshed even after a
            // cancel or an error.
            RaisePropertyChanged(() => CompareResultsAvailable);

            if (e.Cancelled == false)
            {
                if (e.Error != null)
                {
                    Messenger.Default.Send(new Exception($"{Globals.FileCompareError}{e.Error.Message}", e.Error));
                }
                else
                {
                    // On success a ShowCompareResults notification is sent, with this view model
                    // as the sender.
                    Messenger.Default.Send(new NotificationMessage(this, NotificationMessageType.ShowCompareResults));
                }
            }

            // The flags are reset whatever the outcome.
            IsComparing = false;
            IsComparisonComplete = true;
        }

        /// <summary>
        /// Called by the engine once per result.
        /// </summary>
        private void _compareService_OnCompareResult(CompareResult result)
        {
            CompareResults.Add(result);
        }
    }
}
