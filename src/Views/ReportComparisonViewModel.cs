/*
 * Compares two saved permission reports: it loads a source report and a target report (or the
 * in-memory current report), compares chosen folder subtrees, and exposes the differences,
 * per-type counts and CSV or Excel export to the bound view. Loading and comparing can each run on
 * a BackgroundWorker or synchronously; the worker paths report errors and completion through
 * WeakReferenceMessenger, while the synchronous paths wrap and rethrow. ReportLoader fills
 * ReportResultsSource and ReportResultsTarget, RunComparison picks starting folders from them, and
 * ComparisonRunner raises ChangeDetected for each difference, which is appended to CompareResults
 * before GenerateStats counts them. An import has to finish before StartComparison, because the
 * comparison reads the trees the import fills. Setting IsCancelled to true stops the most recent
 * loader and the comparer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using PermissionsReporter.ViewModel;

namespace Views
{
    /// <summary>
    /// Holds two report trees plus a reference to the shared current report; only some of the
    /// setters below raise change notifications, so a binding to the plain flags sees a new value
    /// only when it reads again.
    /// </summary>
    public sealed class ReportComparisonViewModel : ViewModelBase
    {
        /// <summary>
        /// One comparer serves every comparison, so its ChangeDetected subscription and its cancel
        /// flag carry over from one run to the next.
        /// </summary>
        private readonly ComparisonRunner _comparer;
        /// <summary>
        /// Replaced for each report file loaded, so CancelOperation reaches the loader started most
        /// recently, and does nothing before the first import.
        /// </summary>
        private ReportLoader _importer;
        private string? _startingPath;
        private bool _wrapDescriptionColumn;
        private string? _sourceReportPath;
        private string? _targetReportPath;
        private bool _targetReportUseCurrent;
        private bool _isImporting;
        private bool _isComparing;
        private bool _compareAllRootNodes = false;
        private bool _isDataImportComplete = false;
        private bool _isComparisonComplete = false;
        private bool _showDifferencesOnly = true;
        private bool _compareGroupMembers = true;
        private List<CompareResult> _compareResults;
        /// <summary>
        /// The source tree; it is created once and cleared before each import, so bindings to
        /// ReportResultsSource keep the same object.
        /// </summary>
        private readonly ReportData _otherResults;
        /// <summary>
        /// The target tree loaded from a file; ReportResultsTarget bypasses it while
        /// TargetReportUseCurrent is set.
        /// </summary>
        private ReportData _currentResults;
        private readonly BackgroundWorker _importWorker = new BackgroundWorker();
        /// <summary>
        /// Separate workers give import and comparison their own completion handlers and their own
        /// IsBusy state.
        /// </summary>
        private readonly BackgroundWorker _workerCompareTask = new BackgroundWorker();
        private RelayCommand? _commandBrowseSource;
        private RelayCommand? _commandBrowseTarget;
        private RelayCommand? _commandExportResultsToExcel;
        private RelayCommand? _commandExportResultsToCsv;
        /// <summary>
        /// Reused list; GenerateStats clears and refills it rather than replacing it.
        /// </summary>
        private readonly List<ComparisonStat> _compareStats = new List<ComparisonStat>();
        private bool _isCancelled;

        public ReportComparisonViewModel()
        {
            _compareResults = new List<CompareResult>();

            _comparer = new ComparisonRunner();
            // Every difference the comparer reports lands in CompareResults through this handler.
            _comparer.ChangeDetected += OnCompareChangeDetected;
            _otherResults = new ReportData();
            _currentResults = new ReportData();

            CommandBrowseSource = new RelayCommand(OnBrowseSource);
            CommandBrowseTarget = new RelayCommand(OnBrowseTarget);
            CommandExportResultsToExcel = new RelayCommand(OnExportResultsToExcel);
            CommandExportResultsToCsv = new RelayCommand(OnExportResultsToCsv);

            // Paths persist under the CompareReports key with an empty default; assigning the
            // empty default still raises PropertyChanged, because the fields start as null, but
            // the setters store nothing for an empty value.
            TargetReportPath = SettingsStore.GetValue("CompareReports", @"TargetReportPath", string.Empty);
            SourceReportPath = SettingsStore.GetValue("CompareReports", @"SourceReportPath", string.Empty);

            // The flag is stored as the integer 1 or 0, so any other stored number reads as false.
            WrapDescriptionColumn = SettingsStore.GetValue("CompareReports", @"WrapDescriptionColumn", 0) == 1;

            _importWorker.DoWork += OnImportWorkerDoWork;
            // BackgroundWorker raises RunWorkerCompleted on the synchronization context that was
            // current when RunWorkerAsync was called, after DoWork returns or throws.
            _importWorker.RunWorkerCompleted += delegate(object? e, RunWorkerCompletedEventArgs args)
            {
                try
                {
                    // A cancelled import leaves IsDataImportComplete false and the trees
                    // unexpanded; the finally block still clears IsImporting.
                    if (args.Cancelled)
                        return;

                    if (args.Error != null)
                    {
                        // The worker's exception is rewrapped with a prefixed message and kept as
                        // the inner exception, then broadcast for whatever handler shows errors.
                        WeakReferenceMessenger.Default.Send(new Exception(DialogStrings.AsyncThreadCaughtUnexpectedException + args.Error.Message, args.Error));
                    }
                    else
                    {
                        // Completion is flagged before the root folders are expanded for display.
                        IsDataImportComplete = true;
                        OnReportImportDataComplete();
                    }
                }
                finally
                {
                    IsImporting = false;
                }
            };

            _workerCompareTask.DoWork += OnCompareWorkerTaskDoWork;
            _workerCompareTask.RunWorkerCompleted += OnCompareWorkerTaskCompleted;
        }

        /// <summary>
        /// Derived from WrapDescriptionColumn; its setter raises the change for this property as
        /// well.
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

        public string? StartingPath
        {
            get => _startingPath;
            set => _startingPath = value;
        }

        public bool WrapDescriptionColumn
        {
            get => _wrapDescriptionColumn;
            set
            {
                // Skipping equal values means no change events are raised and nothing is written
                // to settings when nothing changed.
                if (_wrapDescriptionColumn != value)
                {
                    _wrapDescriptionColumn = value;
                    OnPropertyChanged(nameof(WrapDescriptionColumn));
                    OnPropertyChanged(nameof(DescriptionColTextWrapping));
                    SettingsStore.SetValue("CompareReports", @"WrapDescriptionColumn", (value ? 1 : 0));
                }
            }
        }

        public string? SourceReportPath
        {
            get => _sourceReportPath;
            set
            {
                if (_sourceReportPath != value)
                {
                    _sourceReportPath = value;
                    // A null or empty path is held in memory but not persisted, so the stored
                    // value keeps the last non-empty path.
                    if (!string.IsNullOrEmpty(value))
                        SettingsStore.SetValue("CompareReports", @"SourceReportPath", value);

                    OnPropertyChanged(nameof(SourceReportPath));
                }
            }
        }

        public string? TargetReportPath
        {
            get => _targetReportPath;
            set
            {
                if (_targetReportPath != value)
                {
                    _targetReportPath = value;
                    if (!string.IsNullOrEmpty(value))
                        SettingsStore.SetValue("CompareReports", @"TargetReportPath", value);

                    OnPropertyChanged(nameof(TargetReportPath));
                }
            }
        }

        public bool TargetReportUseCurrent
        {
            get => _targetReportUseCurrent;
            set
            {
                if (_targetReportUseCurrent != value)
                {
                    _targetReportUseCurrent = value;
                    OnPropertyChanged(nameof(TargetReportUseCurrent));
                    // TargetReportPathEnabled is derived from this flag, so it is refreshed with
                    // it.
                    OnPropertyChanged(nameof(TargetReportPathEnabled));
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
                    OnPropertyChanged(nameof(IsImporting));

                    // Starting an import resets the cancel flag; assigning false does not call
                    // CancelOperation, so the reset cancels nothing.
                    if (_isImporting)
                        IsCancelled = false;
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
                    OnPropertyChanged(nameof(IsComparing));
                }
            }
        }

        public bool CompareAllRootNodes
        {
            get => _compareAllRootNodes;
            set
            {
                // Raises both notifications even when the value is unchanged.
                _compareAllRootNodes = value;
                OnPropertyChanged(nameof(CompareAllRootNodes));
                OnPropertyChanged(nameof(SelectNodesEnabled));
            }
        }

        /// <summary>
        /// Plain state with no change notification; it is set by the import paths and read by
        /// callers.
        /// </summary>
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

        public bool SelectNodesEnabled => !CompareAllRootNodes;

        /// <summary>
        /// A plain List, so additions raise no collection events; the view learns of new results
        /// when the compare worker completes and raises CompareResultsAvailable.
        /// </summary>
        public List<CompareResult> CompareResults
        {
            get => _compareResults;
            set => _compareResults = value;
        }

        public ReportData ReportResultsSource => _otherResults;

        /// <summary>
        /// When TargetReportUseCurrent is set, the target is the shared current report, which this
        /// class never clears or loads.
        /// </summary>
        public ReportData ReportResultsTarget => !TargetReportUseCurrent ? _currentResults : ReportData.GetCurrent();

        public bool TargetReportPathEnabled => !TargetReportUseCurrent;

        /// <summary>
        /// Evaluated on every read, so it follows whatever ReportData.GetCurrent returns at that
        /// moment.
        /// </summary>
        public bool TargetReportUseCurrentEnabled => ReportData.GetCurrent().HasData;

        public RelayCommand? CommandBrowseSource
        {
            get => _commandBrowseSource;
            set => _commandBrowseSource = value;
        }

        public RelayCommand? CommandBrowseTarget
        {
            get => _commandBrowseTarget;
            set => _commandBrowseTarget = value;
        }

        public RelayCommand? CommandExportResultsToExcel
        {
            get => _commandExportResultsToExcel;
            set => _commandExportResultsToExcel = value;
        }

        public RelayCommand? CommandExportResultsToCsv
        {
            get => _commandExportResultsToCsv;
            set => _commandExportResultsToCsv = value;
        }

        public bool CompareResultsAvailable => CompareResults.Count > 0;

        public List<ComparisonStat> CompareStats => _compareStats;

        public bool IsCancelled
        {
            get => _isCancelled;
            set
            {
                _isCancelled = value;
                // Only a true value triggers cancellation; the field is set first, so loops
                // polling IsCancelled see it at once.
                if (value)
                    CancelOperation();
            }
        }

        private void CancelOperation()
        {
            // The null check covers a cancel before any import has created a loader.
            _importer?.Cancel();

            _comparer.SetCancelled(true);
        }

        private void GenerateStats()
        {
            // Every change type starts at zero, so types with no results still appear in the stats
            // with a count of 0.
            var stats = Enum.GetValues<CompareResult.ChangeType>()
                            .ToDictionary(e => e, e => 0);

            long totalResults = 0;
            foreach (var item in CompareResults)
            {
                // A result whose Type is missing from the enum values would throw here, as the
                // dictionary has only those keys.
                stats[item.Type]++;
                totalResults++;
            }

            // Update CompareStats with results
            CompareStats.Clear();
            CompareStats.Add(new ComparisonStat(CompareReportsStrings.TotalResultsLabel, totalResults));
            // Example: three results of one type and one of another give a total line of 4, then
            // 3, then 1, then every other type at 0; ties keep enum order, because
            // OrderByDescending is stable.
            foreach (var stat in stats.OrderByDescending(e => e.Value))
            {
                var description = EnumHelper.GetEnumDescription(stat.Key);
                CompareStats.Add(new ComparisonStat(description, stat.Value));
            }
        }

        private static void GuardExport(Action e)
        {
            // The busy scope ends when the method returns, which is after the success or failure
            // dialog has been shown.
            using var busy = new BusyScope();
            try
            {
                e();
                // The success message shows only when the export action returned without throwing;
                // if no DialogService is registered, nothing is shown.
                ServiceHost.GetInstance().GetServiceProvider().GetService<DialogService>()?.Information(DialogStrings.ExportSuccess, null);
            }
            catch (Exception ex)
            {
                // Export failures are reported here and not rethrown, so GuardExecute around the
                // save methods only sees errors from the file dialog.
                ServiceHost.GetInstance().GetServiceProvider().GetService<DialogService>()?.Error(string.Format(DialogStrings.ExportFailed, ex.GetFullMessage()), null);
            }
        }

        private static void GuardExecute(Action e)
        {
            try
            {
                e();
            }
            catch (Exception ex)
            {
                // Exceptions are broadcast instead of rethrown, so a failing command does not
                // escape into the command infrastructure.
                WeakReferenceMessenger.Default.Send(ex);
            }
        }

        public void SaveCsvReport()
        {
            var dlg = new SaveFileDialog
            {
                FileName = CompareReportsStrings.DefaultExportFileName,
                Filter = GlobalStrings.CsvFileFilter
            };

            // ShowDialog returns a nullable bool; null or false counts as a cancelled dialog and
            // nothing is written.
            if (dlg.ShowDialog().GetValueOrDefault())
                GuardExport(() => WriteCsvFile(dlg.FileName));
        }

        private void SaveExcelReport()
        {
            var dlg = new SaveFileDialog
            {
                FileName = CompareReportsStrings.DefaultExportFileName,
                Filter = GlobalStrings.ExcelFileFilter
            };

            if (dlg.ShowDialog().GetValueOrDefault())
                GuardExport(() => WriteExcelFile(dlg.FileName));
        }

        public void WriteCsvFile(string path)
        {
            // FileMode.Create truncates an existing file at the path.
            using var fileStream = new FileStream(path, FileMode.Create);
            {
                // Compression is requested on the empty file before anything is written.
                if (GlobalSettings.Instance.EnableNtfsCompression)
                    NtfsHelper.TryEnableCompression(fileStream.SafeFileHandle);

                // The encoder writes a UTF-8 byte order mark; the writer is disposed before the
                // file stream, so its buffer is flushed first.
                using var bw = new StreamWriter(fileStream, new UTF8Encoding(true));
                {
                    // Header row: change type, path and description, each passed through the
                    // exporter's string encapsulation.
                    bw.Write(CsvExporter.EncapsulateString(CompareReportsStrings.ChangeTypeColumnHeader));
                    bw.Write(CsvExporter.GetDelimiter());
                    bw.Write(CsvExporter.EncapsulateString(CompareReportsStrings.PathColumnHeader));
                    bw.Write(CsvExporter.GetDelimiter());
                    bw.Write(CsvExporter.EncapsulateString(CompareReportsStrings.DescriptionColumnHeader));
                    bw.Write(CsvExporter.GetDelimiter());
                    bw.WriteLine();
                    // One line per result in collection order, with the change type written as its
                    // enum description rather than its name.
                    foreach (var item in CompareResults)
                    {
                        bw.Write(CsvExporter.EncapsulateString(EnumHelper.GetEnumDescription(item.Type)));
                        bw.Write(CsvExporter.GetDelimiter());
                        bw.Write(CsvExporter.EncapsulateString(item.Path));
                        bw.Write(CsvExporter.GetDelimiter());
                        bw.Write(CsvExporter.EncapsulateString(item.Description));
                        bw.WriteLine();
                    }
                }
            }
        }

        public void WriteExcelFile(string path)
        {
            // The file is created or truncated, and the workbook is streamed straight into it as
            // xlsx.
            using var fileStream = System.IO.File.Open(path, FileMode.Create);
            {
                using var bookExporter = Telerik.Documents.SpreadsheetStreaming.SpreadExporter.CreateWorkbookExporter(Telerik.Documents.SpreadsheetStreaming.SpreadDocumentFormat.Xlsx, fileStream);
                {
                    using var sheetExport = bookExporter.CreateWorksheetExporter(CompareReportsStrings.ExcelWorksheetName);
                    {
                        // The header style is shared by the three header cells; data cells get no
                        // explicit format.
                        var cellFormat = new Telerik.Documents.SpreadsheetStreaming.SpreadCellFormat()
                        {
                            CellStyle = CellStyleFactory.GetStyle(bookExporter, ExcelCellStyle.Header)
                        };

                        // Pixel widths for the change type, path and description columns, in that
                        // order; each column exporter is disposed before the next is created.
                        var columnWidths = new List<int>() { 250, 350, 350 };
                        foreach (var width in columnWidths)
                        {
                            using var exporter = sheetExport.CreateColumnExporter();
                            {
                                exporter.SetWidthInPixels(width);
                            }
                        }

                        // The header row is written before any data row, and the data rows follow
                        // in CompareResults order.
                        using (var headerRowExporter = sheetExport.CreateRowExporter())
                        {
                            var columnNames = new List<string>() { CompareReportsStrings.ChangeTypeColumnHeader, CompareReportsStrings.PathColumnHeader, CompareReportsStrings.DescriptionColumnHeader };
                            foreach (var header in columnNames)
                            {
                                using var headerCellExporter = headerRowExporter.CreateCellExporter();
                                {
                                    headerCellExporter.SetValue(header);
                                    headerCellExporter.SetFormat(cellFormat);
                                }
                            }
                        }

                        foreach (var item in CompareResults)
                        {
                            using (var contentRowExporter = sheetExport.CreateRowExporter())
                            {
                                // The cell order here must match the header order above: change
                                // type description, path, description.
                                var fieldValues = new List<string>() { EnumHelper.GetEnumDescription(item.Type), item.Path, item.Description };
                                foreach (var value in fieldValues)
                                {
                                    using var contentCellExporter = contentRowExporter.CreateCellExporter();
                                    {
                                        contentCellExporter.SetValue(value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool ValidateReportPaths()
        {
            // The source must be a non-empty path to an existing file.
            if (string.IsNullOrEmpty(SourceReportPath) || !PathCommon.GetFileExistsLong(SourceReportPath))
                return false;

            // The target path is ignored, and may be empty, when the current report is the target.
            if (!TargetReportUseCurrent)
            {
                if (string.IsNullOrEmpty(TargetReportPath) || !PathCommon.GetFileExistsLong(TargetReportPath))
                    return false;
            }
            return true;
        }

        public void StartImport(bool fUseWorkerThread)
        {
            IsImporting = true;
            IsDataImportComplete = false;

            // Clearing first keeps a second import from merging into trees left by the previous
            // one.
            ReportResultsSource.Clear();

            // The shared current report is not cleared here, because it is not loaded from a file.
            if (!TargetReportUseCurrent)
            {
                ReportResultsTarget.Clear();
            }

            if (fUseWorkerThread)
            {
                // Returns at once; completion, errors and root expansion are handled by the
                // RunWorkerCompleted delegate set up in the constructor.
                _importWorker.RunWorkerAsync();
            }
            else
            {
                try
                {
                    ImportReportData();
                    // A cancelled synchronous import returns normally but leaves
                    // IsDataImportComplete false.
                    IsDataImportComplete = !IsCancelled;
                }
                catch (Exception e)
                {
                    // Rethrown with a formatted message and the original exception as inner; the
                    // finally block still clears IsImporting.
                    throw new Exception(string.Format(DialogStrings.ComparisonImportFailed, e.Message), e);
                }
                finally
                {
                    IsImporting = false;
                }
            }
        }

        private void OnImportWorkerDoWork(object? sender, DoWorkEventArgs e)
        {
            ImportReportData();
            // Setting Cancel makes RunWorkerCompleted report Cancelled, so the completion delegate
            // skips marking the import complete.
            e.Cancel = IsCancelled;
        }

        private void ImportReportData()
        {
            // A new loader per file, stored in the field so CancelOperation can reach the one
            // running now.
            _importer = new ReportLoader(ReportResultsSource);
            _importer.Import(SourceReportPath!, false, false, false, false, false, null);

            // After a cancel, the emptiness checks and the target load are skipped.
            if (!IsCancelled)
            {
                // A source file that loads without data is treated as a failure, and the target is
                // then not loaded.
                if (!ReportResultsSource.HasData)
                    throw new Exception(ValidationStrings.SourceReportDataMissing);

                if (!TargetReportUseCurrent)
                {
                    // The target is loaded only after the source succeeds, through a second loader
                    // bound to the target tree.
                    _importer = new ReportLoader(ReportResultsTarget);
                    _importer.Import(TargetReportPath!, false, false, false, false, false, null);

                    if (!ReportResultsTarget.HasData)
                        throw new Exception(ValidationStrings.TargetReportDataMissing);
                }
            }
        }

        /// <summary>
        /// Expands the top-level folders of both trees so the view opens with their first level
        /// visible.
        /// </summary>
        private void OnReportImportDataComplete()
        {
            // Expand all of the root nodes in the folder tree
            foreach (var rootNode in ReportResultsSource.RootFolderNodes)
            {
                rootNode.Expanded = true;
            }

            foreach (var rootNode in ReportResultsTarget.RootFolderNodes)
            {
                rootNode.Expanded = true;
            }
        }

        private void OnBrowseSource()
        {
            try
            {
                // The path is used only when the dialog was confirmed; errors are broadcast like
                // other command failures.
                if (BrowseReport(out var path))
                    SourceReportPath = path;
            }
            catch (Exception ex)
            {
                WeakReferenceMessenger.Default.Send(ex);
            }
        }

        private void OnBrowseTarget()
        {
            try
            {
                if (BrowseReport(out var path))
                    TargetReportPath = path;
            }
            catch (Exception ex)
            {
                WeakReferenceMessenger.Default.Send(ex);
            }
        }

        private static bool BrowseReport(out string path)
        {
            var dlg = new OpenFileDialog
            {
                Filter = CompareReportsStrings.XmlFileFilter
            };
            var result = dlg.ShowDialog();
            // The file name is copied even when the dialog was cancelled, so callers must check
            // the return value.
            path = dlg.FileName;
            return result.GetValueOrDefault();
        }

        /// <summary>
        /// Walk the node tree appending nodes to the folders list if any
        /// nodes are selected.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="folders"></param>
        private static void DiscoverSelectedFolderNodes(FolderNode parent, ICollection<FolderNode> folders)
        {
            // Only the topmost selected folder of each selected branch is kept; a selected folder
            // under a selected ancestor is covered by that ancestor's comparison.
            if (parent.Selected)
            {
                var hasSelectedAncestor = false;
                var ancestor = parent.Parent;
                // Walks up to the root; for example, if A and A/B are selected, A/B finds A and is
                // skipped, while A is added.
                while (ancestor != null)
                {
                    if (ancestor.Selected)
                    {
                        hasSelectedAncestor = true;
                        break;
                    }
                    ancestor = ancestor.Parent;
                }

                if (!hasSelectedAncestor)
                    folders.Add(parent);
            }

            // Children are visited even under a selected folder, because a parent that is not
            // selected can still hold selected descendants.
            if (parent.HasFolderNodes)
            {
                foreach (var child in parent.ChildFolderNodes)
                {
                    DiscoverSelectedFolderNodes(child, folders);
                }
            }
        }

        public void StartComparison(bool fUseWorkerThread)
        {
            // Calling RunWorkerAsync on a busy worker throws, so a second request while a
            // comparison runs is ignored.
            if (fUseWorkerThread && _workerCompareTask.IsBusy)
                return;

            IsComparing = true;
            IsComparisonComplete = false;

            // Results are cleared before the run because the change handler only appends.
            CompareResults.Clear();

            if (fUseWorkerThread)
            {
                // Returns at once; OnCompareWorkerTaskCompleted clears IsComparing and reports the
                // outcome.
                if (!_workerCompareTask.IsBusy)
                    _workerCompareTask.RunWorkerAsync();
            }
            else
            {
                // run synchronously
                try
                {
                    RunComparison();
                    GenerateStats();
                    IsComparing = false;
                    IsComparisonComplete = true;
                }
                catch (Exception e)
                {
                    // Rethrown with a formatted message and the original as inner exception; the
                    // finally block clears IsComparing whether or not the run succeeds.
                    throw new Exception(string.Format(DialogStrings.ComparisonFailed, e.Message), e);
                }
                finally
                {
                    IsComparing = false;
                }
            }
        }

        public void RunComparison()
        {
            // Starting folders for each side; they stay empty until selection finds folders, or
            // the roots are used as a fallback.
            var lhsStartingNodes = new ObservableDispatchedCollection<FolderNode>();

            var rhsStartingNodes = new ObservableDispatchedCollection<FolderNode>();

            // Selection mode only; with CompareAllRootNodes set, both sides start from all root
            // folders.
            if (CompareAllRootNodes == false)
            {
                // Descend the tree looking for selected nodes and then
                // starting from there compare the the items in each node like
                // we do when selecting all root nodes for compares.
                var lhsFolders = new List<FolderNode>();
                var rhsFolders = new List<FolderNode>();
                foreach (var rootFolder in ReportResultsSource.RootFolderNodes)
                {
                    // A folder matching StartingPath overrides selection: it becomes the only
                    // starting folder for this side and the search over roots stops.
                    if (!string.IsNullOrEmpty(StartingPath))
                    {
                        var folder = rootFolder.FindDescendantFolder(StartingPath);
                        if (folder != null)
                        {
                            lhsFolders.Clear();
                            lhsFolders.Add(folder);
                            break;
                        }
                    }

                    // Selected folders are gathered from every root. A StartingPath match in a
                    // later root replaces any selected folders gathered so far.
                    DiscoverSelectedFolderNodes(rootFolder, lhsFolders);
                }

                // Now search the target report for the same nodes as found in
                // the source report
                foreach (var reportResultsTargetRootFolder in ReportResultsTarget.RootFolderNodes)
                {
                    // The target side is searched in the same way, independently of the folders
                    // found in the source.
                    if (!string.IsNullOrEmpty(StartingPath))
                    {
                        var folder = reportResultsTargetRootFolder.FindDescendantFolder(StartingPath);
                        if (folder != null)
                        {
                            rhsFolders.Clear();
                            rhsFolders.Add(folder);
                            break;
                        }
                    }

                    DiscoverSelectedFolderNodes(reportResultsTargetRootFolder, rhsFolders);
                }

                // Selection counts only if both sides found folders; for example, folders selected
                // in the source but none in the target make both sides fall back to their root
                // folders.
                if (lhsFolders.Count > 0 && rhsFolders.Count > 0)
                {
                    lhsStartingNodes.AddRange(lhsFolders, false);
                    rhsStartingNodes.AddRange(rhsFolders, false);
                }
            }

            // Fallback to root folders, which also covers CompareAllRootNodes.
            if (lhsStartingNodes.Count == 0)
                lhsStartingNodes.AddRange(ReportResultsSource.RootFolderNodes, false);

            if (rhsStartingNodes.Count == 0)
                rhsStartingNodes.AddRange(ReportResultsTarget.RootFolderNodes, false);

            // If either report has no root folders, nothing is compared and the stats are not
            // regenerated.
            if (lhsStartingNodes.Count <= 0 || rhsStartingNodes.Count <= 0)
                return;

            // The comparer walks the two sets of starting folders and raises ChangeDetected for
            // each result, which OnCompareChangeDetected appends; the two flags are passed through
            // to decide which results are reported.
            _comparer.Compare(lhsStartingNodes, rhsStartingNodes, ReportResultsSource, ReportResultsTarget, ShowDifferencesOnly, CompareGroupMembers);
            GenerateStats();
        }

        private void OnCompareWorkerTaskDoWork(object? sender, DoWorkEventArgs e)
        {
            // Exceptions thrown here are caught by BackgroundWorker and handed to the completion
            // handler in e.Error.
            RunComparison();
        }

        private void OnCompareWorkerTaskCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            // Raised first because CompareResults is a plain list and the count may have changed
            // during the run.
            OnPropertyChanged(nameof(CompareResultsAvailable));

            // A cancelled run reports nothing; otherwise either the wrapped error or a completion
            // request message is broadcast.
            if (!e.Cancelled)
            {
                if (e.Error != null)
                    WeakReferenceMessenger.Default.Send(new Exception(DialogStrings.AsyncThreadCaughtUnexpectedException + e.Error.Message, e.Error));
                else
                    WeakReferenceMessenger.Default.Send(new CommandRequestMessage2(this, DialogStrings.ComparisonOperationCompleted));
            }

            // Set even after an error, so IsComparisonComplete means the run has ended, not that
            // it succeeded.
            IsComparing = false;
            IsComparisonComplete = true;
        }

        private void OnCompareChangeDetected(CompareResult change)
        {
            // The sole place that fills CompareResults.
            CompareResults.Add(change);
        }

        private void OnExportResultsToExcel()
        {
            // The save runs inside GuardExecute, so an exception from the file dialog is broadcast
            // and not thrown from the command.
            GuardExecute(SaveExcelReport);
        }

        private void OnExportResultsToCsv()
        {
            GuardExecute(SaveCsvReport);
        }

        /// <summary>
        /// One stats row: a display label, either the total label or a change type description, and
        /// its count.
        /// </summary>
        public sealed record ComparisonStat(string Description, long Count);
    }
}
