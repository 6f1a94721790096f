/*
 * Loads two saved permission reports into DataRoot trees, compares chosen folders from them, and
 * exports the resulting changes to CSV or XLSX. The browse commands fill the source and target
 * paths, which are persisted through AppSettingsStore. ImportReports clears the trees and runs
 * LoadReports either inline or on importWorker; StartComparison likewise runs RunComparison inline
 * or on compareWorker. The comparison engine raises gbv once per change, each change is appended
 * to CompareResults, and both exporters read that list. The isCancelled flag is shared by the UI
 * and the import path, and setting it true reaches the active ReportLoader and the engine through
 * CancelOperations.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;

using Telerik.Documents.SpreadsheetStreaming;

using PermissionsReporter.CoreStd.Utility;

using PermissionsReporter.ViewModel;

using PermissionsReporter.Utility;

using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Core.Settings;

namespace Permissions.Views
{
    /// <summary>
    /// This class performs all of the background activities for 
    /// the GUI comparison functionality. It manages the import
    /// of the two report data files into DataRoot objects,
    /// as well as the running of the comparison and exporting 
    /// of its results to Excel and CSV files.
    /// </summary>
    public sealed class ReportComparisonViewModel : ViewModelBase
    {
        /// <summary>
        /// The engine is created once, and its gbv event stays wired to OnChangeFound for the life
        /// of the view model, so every run appends to the same CompareResults list.
        /// </summary>
        private readonly ComparisonEngine comparisonEngine;
        /// <summary>
        /// This DataRoot and sourceResults are never replaced; each import clears them with bgy and
        /// refills them through a ReportLoader.
        /// </summary>
        private readonly DataRoot targetResults;
        private bool compareAllRootNodes;
        /// <summary>
        /// Holds the loader for the report currently being read, so CancelOperations can reach it.
        /// It is null until the first import.
        /// </summary>
        private ReportLoader reportLoader;
        /// <summary>
        /// LoadReports reads this flag between the source and target loads, and the import worker
        /// reads it again after LoadReports returns.
        /// </summary>
        private bool isCancelled;
        private bool isComparing;
        private bool isImporting;
        private bool targetReportUseCurrent;
        private bool wrapDescriptionColumn;
        private string startingPath;
        private bool isDataImportComplete;
        private bool isComparisonComplete;
        private bool showDifferencesOnly;
        private bool compareGroupMembers;
        private List<PermissionChange> compareResults;
        private readonly DataRoot sourceResults;
        private RelayCommand commandBrowseSource;
        private RelayCommand commandBrowseTarget;
        private RelayCommand commandExportResultsToExcel;
        private RelayCommand commandExportResultsToCsv;
        /// <summary>
        /// Each worker gets its handlers once, in the constructor, and is reused for every run.
        /// </summary>
        private readonly BackgroundWorker compareWorker = new BackgroundWorker();
        private readonly BackgroundWorker importWorker = new BackgroundWorker();
        private string sourceReportPath = string.Empty;
        private string targetReportPath = string.Empty;

        public ReportComparisonViewModel()
        {
            // Both flags default to true and are passed straight to the engine's chk call in
            // RunComparison.
            ShowDifferencesOnly = true;
            CompareGroupMembers = true;
            CompareResults = new List<PermissionChange>();
            comparisonEngine = new ComparisonEngine();
            // This is wired before any run, so every change raised during chk lands in
            // CompareResults.
            comparisonEngine.gbv += OnChangeFound;
            sourceResults = new DataRoot();
            targetResults = new DataRoot();

            CommandBrowseSource = new RelayCommand(BrowseSource);
            // Same flow as BrowseSource, but it assigns the target path. A cancelled dialog leaves
            // the path untouched, and any exception goes to the messenger instead of escaping the
            // command.
            CommandBrowseTarget = new RelayCommand(() =>
            {
                try
                {
                    string path;
                    if (TryPickReportFile(out path))
                    {
                        TargetReportPath = path;
                    }
                }
                catch (Exception ex)
                {
                    WeakReferenceMessenger.Default.Send<Exception>(ex);
                }
            });
            // Excel export is wrapped in TryRun here, while CSV export gets the same wrapping
            // inside ExportCsv.
            CommandExportResultsToExcel = new RelayCommand(() => TryRun(SaveExcelReport));
            CommandExportResultsToCsv = new RelayCommand(ExportCsv);

            // Stored paths default to empty. Assigning through the setters writes any non-empty
            // value straight back to the same settings keys.
            TargetReportPath = AppSettingsStore.bmu(StringTable.ber(-1439013039), StringTable.ber(-1439016132), string.Empty);
            SourceReportPath = AppSettingsStore.bmu(StringTable.ber(-1439013039), StringTable.ber(-1439016187), string.Empty);
            // The setting is stored as an integer, so any stored value other than 1 reads as
            // false.
            WrapDescriptionColumn = AppSettingsStore.bmw(StringTable.ber(-1439013039), StringTable.ber(-1439016110), 0) == 1;

            importWorker.DoWork += (sender, args) =>
            {
                // If LoadReports throws, BackgroundWorker passes the exception to
                // OnImportCompleted as args.Error. Copying IsCancelled into args.Cancel makes a
                // cancelled import arrive there as Cancelled.
                LoadReports();
                args.Cancel = IsCancelled;
            };
            importWorker.RunWorkerCompleted += OnImportCompleted;

            compareWorker.DoWork += OnCompareDoWork;
            // This handler runs only when an asynchronous comparison completes; the synchronous
            // path in StartComparison sets its own flags.
            compareWorker.RunWorkerCompleted += (sender, args) =>
            {
                OnPropertyChanged(StringTable.ber(-1439017222));
                // OnCompareDoWork never sets args.Cancel, so this branch is taken after every
                // asynchronous run.
                if (!args.Cancelled)
                {
                    // An error from RunComparison is wrapped with the same table prefix the
                    // synchronous path uses, then sent as an Exception message.
                    if (args.Error != null)
                    {
                        WeakReferenceMessenger.Default.Send<Exception>(new Exception(StringTable.ber(-1439017316) + args.Error.Message, args.Error));
                    }
                    else
                    {
                        WeakReferenceMessenger.Default.Send<NotificationMessage>(new NotificationMessage(this, StringTable.ber(-1439021852)));
                    }
                }
                // These flags are set whether the run succeeded or failed. In the synchronous
                // path, a failure leaves IsComparisonComplete false.
                IsComparing = false;
                IsComparisonComplete = true;
            };
        }

        public TextWrapping DescriptionColTextWrapping
        {
            get
            {
                if (!WrapDescriptionColumn)
                {
                    return TextWrapping.NoWrap;
                }
                return TextWrapping.Wrap;
            }
        }

        /// <summary>
        /// A plain field-backed value with no notification. RunComparison reads it to narrow the
        /// comparison to the one folder that FindDescendantFolder finds.
        /// </summary>
        public string StartingPath
        {
            get { return startingPath; }
            set { startingPath = value; }
        }

        public bool WrapDescriptionColumn
        {
            get { return wrapDescriptionColumn; }
            set
            {
                // The equality guard means the settings store is written only on a real change;
                // two change notifications follow the new value.
                if (wrapDescriptionColumn != value)
                {
                    wrapDescriptionColumn = value;
                    OnPropertyChanged(StringTable.ber(-1439017803));
                    OnPropertyChanged(StringTable.ber(-1439017839));
                    AppSettingsStore.bmx(StringTable.ber(-1439013039), StringTable.ber(-1439016110), value ? 1 : 0);
                }
            }
        }

        public string SourceReportPath
        {
            get { return sourceReportPath; }
            set
            {
                if (sourceReportPath != value)
                {
                    sourceReportPath = value;
                    // An empty or null path is kept in memory but not persisted, so the last
                    // non-empty path stays stored.
                    if (!string.IsNullOrEmpty(value))
                    {
                        AppSettingsStore.bmv(StringTable.ber(-1439013039), StringTable.ber(-1439016187), value);
                    }
                    OnPropertyChanged(StringTable.ber(-1439017738));
                }
            }
        }

        public string TargetReportPath
        {
            get { return targetReportPath; }
            set
            {
                if (targetReportPath != value)
                {
                    targetReportPath = value;
                    // As with the source path, only non-empty values reach the settings store.
                    if (!string.IsNullOrEmpty(value))
                    {
                        AppSettingsStore.bmv(StringTable.ber(-1439013039), StringTable.ber(-1439016132), value);
                    }
                    OnPropertyChanged(StringTable.ber(-1439017751));
                }
            }
        }

        public bool TargetReportUseCurrent
        {
            get { return targetReportUseCurrent; }
            set
            {
                // Several members derive from this flag, including ReportResultsTarget,
                // TargetReportPathEnabled and CanCompare, and two change notifications are raised
                // on each real change.
                if (targetReportUseCurrent != value)
                {
                    targetReportUseCurrent = value;
                    OnPropertyChanged(StringTable.ber(-1439017792));
                    OnPropertyChanged(StringTable.ber(-1439017923));
                }
            }
        }

        public bool IsImporting
        {
            get { return isImporting; }
            set
            {
                if (isImporting != value)
                {
                    isImporting = value;
                    OnPropertyChanged(StringTable.ber(-1439017953));
                    // Starting an import resets the cancel flag, so a cancel from an earlier run
                    // does not stop the new one. Assigning false this way does not call
                    // CancelOperations.
                    if (isImporting)
                    {
                        IsCancelled = false;
                    }
                }
            }
        }

        public bool IsComparing
        {
            get { return isComparing; }
            set
            {
                if (isComparing != value)
                {
                    isComparing = value;
                    OnPropertyChanged(StringTable.ber(-1439017971));
                }
            }
        }

        public bool CompareAllRootNodes
        {
            get { return compareAllRootNodes; }
            set
            {
                // This setter has no equality guard, so both notifications fire on every
                // assignment. SelectNodesEnabled is derived as the negation of this value.
                compareAllRootNodes = value;
                OnPropertyChanged(StringTable.ber(-1439017885));
                OnPropertyChanged(StringTable.ber(-1439017895));
            }
        }

        /// <summary>
        /// Set false at the start of ImportReports and true only when an import ends without cancel
        /// or error. No change notification is raised.
        /// </summary>
        public bool IsDataImportComplete
        {
            get { return isDataImportComplete; }
            set { isDataImportComplete = value; }
        }

        /// <summary>
        /// Set false when a comparison starts and true when it ends, without raising any
        /// notification.
        /// </summary>
        public bool IsComparisonComplete
        {
            get { return isComparisonComplete; }
            set { isComparisonComplete = value; }
        }

        public bool ShowDifferencesOnly
        {
            get { return showDifferencesOnly; }
            set { showDifferencesOnly = value; }
        }

        public bool CompareGroupMembers
        {
            get { return compareGroupMembers; }
            set { compareGroupMembers = value; }
        }

        public bool SelectNodesEnabled
        {
            get { return !CompareAllRootNodes; }
        }

        /// <summary>
        /// The engine's gbv handler appends to this list, and StartComparison clears it in place
        /// before each run.
        /// </summary>
        public List<PermissionChange> CompareResults
        {
            get { return compareResults; }
            set { compareResults = value; }
        }

        public DataRoot ReportResultsSource
        {
            get { return sourceResults; }
        }

        /// <summary>
        /// When TargetReportUseCurrent is set, the target side is the DataRoot returned by
        /// DataRoot.bgs() rather than the private targetResults. Imports therefore neither clear
        /// nor load it.
        /// </summary>
        public DataRoot ReportResultsTarget
        {
            get
            {
                if (!TargetReportUseCurrent)
                {
                    return targetResults;
                }
                return DataRoot.bgs();
            }
        }

        public bool TargetReportPathEnabled
        {
            get { return !TargetReportUseCurrent; }
        }

        public bool TargetReportUseCurrentEnabled
        {
            // Applies to the DataRoot returned by bgs the same bgh check that LoadReports treats
            // as a failed load when false.
            get { return DataRoot.bgs().bgh(); }
        }

        public RelayCommand CommandBrowseSource
        {
            get { return commandBrowseSource; }
            set { commandBrowseSource = value; }
        }

        public RelayCommand CommandBrowseTarget
        {
            get { return commandBrowseTarget; }
            set { commandBrowseTarget = value; }
        }

        public RelayCommand CommandExportResultsToExcel
        {
            get { return commandExportResultsToExcel; }
            set { commandExportResultsToExcel = value; }
        }

        public RelayCommand CommandExportResultsToCsv
        {
            get { return commandExportResultsToCsv; }
            set { commandExportResultsToCsv = value; }
        }

        /// <summary>
        /// Reads the list count on each call. Nothing raises a notification when the engine adds
        /// entries.
        /// </summary>
        public bool CompareResultsAvailable
        {
            get { return CompareResults.Count > 0; }
        }

        public bool IsCancelled
        {
            get { return isCancelled; }
            set
            {
                // Only a true value triggers CancelOperations; assigning false just clears the
                // flag.
                isCancelled = value;
                if (value)
                {
                    CancelOperations();
                }
            }
        }

        private void CancelOperations()
        {
            // The null-conditional call covers the case where no import has created a loader yet.
            // The engine call always runs.
            reportLoader?.ckc();
            comparisonEngine.chh(true);
        }

        /// <summary>
        /// Any exception from the export delegate is caught here and passed, with GetFullMessage,
        /// to a DialogService call, so export failures never reach callers. When no DialogService
        /// is registered, the null-conditional calls do nothing.
        /// </summary>
        private static void RunExport(Action export)
        {
            using (new DispatcherGuard())
            {
                try
                {
                    export();
                    // Reached only after export returns without throwing.
                    AppHost.fmj().fmk().GetService<DialogService>()?.__n84bc1a7efe14c52b7439f4d8(StringTable.ber(-1439017546), null);
                }
                catch (Exception ex)
                {
                    AppHost.fmj().fmk().GetService<DialogService>()?.__naf17e4514527eb03ae5d6853(StringTable.ber(-1439017573) + ExceptionExtensions.GetFullMessage(ex), (Window)null);
                }
            }
        }

        /// <summary>
        /// Forwards any exception as an Exception message through WeakReferenceMessenger instead of
        /// letting it escape a command handler.
        /// </summary>
        private static void TryRun(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                WeakReferenceMessenger.Default.Send<Exception>(ex);
            }
        }

        /// <summary>
        /// A null dialog result counts as cancel, the same as false, and nothing is written then.
        /// </summary>
        public void SaveCsvReport()
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = StringTable.ber(-1439017587),
                Filter = GlobalStrings.CsvFileFilter
            };
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // The lambda captures the chosen file name, and RunExport handles write errors.
                // Exceptions from the dialog itself reach TryRun through ExportCsv.
                RunExport(() => WriteCsvFile(dialog.FileName));
            }
        }

        private void SaveExcelReport()
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = StringTable.ber(-1439017587),
                Filter = GlobalStrings.ExcelFileFilter
            };
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // Dialog exceptions here are caught by the TryRun wrapper set up in the
                // constructor.
                RunExport(() => WriteExcelFile(dialog.FileName));
            }
        }

        public void WriteCsvFile(string path)
        {
            // FileMode.Create truncates any existing file with the same name.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                // Compression is requested on the open handle before any bytes are written, and
                // only when the global setting is on.
                if (GlobalSettings.Instance.EnableNtfsCompression)
                {
                    NtfsHelper.TryEnableCompression(stream.SafeFileHandle);
                }
                // UTF8Encoding(true) makes the writer emit a byte order mark at the start of the
                // file.
                using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(true)))
                {
                    // The header row is three table strings, each passed through cdf and followed
                    // by cdd, then a line break.
                    writer.Write(CsvFormatter.cdf(StringTable.ber(-1439017517)));
                    writer.Write(CsvFormatter.cdd());
                    writer.Write(CsvFormatter.cdf(StringTable.ber(-1439001516)));
                    writer.Write(CsvFormatter.cdd());
                    writer.Write(CsvFormatter.cdf(StringTable.ber(-1439016273)));
                    writer.Write(CsvFormatter.cdd());
                    writer.WriteLine();
                    // One line per change, in list order: the description of the Type enum, then
                    // Path, then Description. Each field passes through cdf, with cdd between
                    // fields.
                    foreach (PermissionChange change in CompareResults)
                    {
                        writer.Write(CsvFormatter.cdf(EnumHelper.GetEnumDescription(change.Type, false)));
                        writer.Write(CsvFormatter.cdd());
                        writer.Write(CsvFormatter.cdf(change.Path));
                        writer.Write(CsvFormatter.cdd());
                        writer.Write(CsvFormatter.cdf(change.Description));
                        writer.WriteLine();
                    }
                }
            }
        }

        public void WriteExcelFile(string path)
        {
            // The using blocks are nested, so disposal runs in reverse order of creation:
            // worksheet, then workbook, then stream.
            using (FileStream stream = File.Open(path, FileMode.Create))
            using (IWorkbookExporter workbook = SpreadExporter.CreateWorkbookExporter(SpreadDocumentFormat.Xlsx, stream))
            using (IWorksheetExporter worksheet = workbook.CreateWorksheetExporter(StringTable.ber(-1439017535)))
            {
                // One header format is built from the workbook and reused for every header cell;
                // data cells get no explicit format.
                SpreadCellFormat headerFormat = new SpreadCellFormat { CellStyle = ExcelReportExporter.cbb(workbook, 1) };

                // The streaming exporter writes in order, so column widths must be emitted before
                // the first row. The three widths match the three fields in each row.
                foreach (int width in new List<int> { 250, 350, 350 })
                {
                    using (IColumnExporter column = worksheet.CreateColumnExporter())
                    {
                        column.SetWidthInPixels(width);
                    }
                }

                using (IRowExporter headerRow = worksheet.CreateRowExporter())
                {
                    List<string> headers = new List<string>
                    {
                        StringTable.ber(-1439017517),
                        StringTable.ber(-1439001516),
                        StringTable.ber(-1439016273)
                    };
                    foreach (string header in headers)
                    {
                        using (ICellExporter cell = headerRow.CreateCellExporter())
                        {
                            cell.SetValue(header);
                            cell.SetFormat(headerFormat);
                        }
                    }
                }

                // Each change becomes one row with the same three values as in WriteCsvFile. An
                // empty list yields a sheet with only the header row.
                foreach (PermissionChange change in CompareResults)
                {
                    using (IRowExporter row = worksheet.CreateRowExporter())
                    {
                        List<string> values = new List<string>
                        {
                            EnumHelper.GetEnumDescription(change.Type, false),
                            change.Path,
                            change.Description
                        };
                        foreach (string value in values)
                        {
                            using (ICellExporter cell = row.CreateCellExporter())
                            {
                                cell.SetValue(value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks only that the files exist and does not open or parse them. With
        /// TargetReportUseCurrent set, the target path is ignored, so an empty target path still
        /// passes.
        /// </summary>
        public bool CanCompare()
        {
            if (string.IsNullOrEmpty(SourceReportPath) || !PathCommon.GetFileExistsLong(SourceReportPath))
            {
                return false;
            }
            if (!TargetReportUseCurrent)
            {
                if (string.IsNullOrEmpty(TargetReportPath) || !PathCommon.GetFileExistsLong(TargetReportPath))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// In synchronous mode, failures are rethrown wrapped with a table prefix and IsImporting
        /// is reset in finally. In asynchronous mode the method returns at once and
        /// OnImportCompleted does the bookkeeping.
        /// </summary>
        public void ImportReports(bool runAsync)
        {
            // Setting IsImporting true clears IsCancelled before the trees are emptied.
            IsImporting = true;
            IsDataImportComplete = false;
            ReportResultsSource.bgy();
            // The current-data target is not cleared here; only the private target tree is.
            if (!TargetReportUseCurrent)
            {
                ReportResultsTarget.bgy();
            }
            if (runAsync)
            {
                importWorker.RunWorkerAsync();
                return;
            }
            try
            {
                LoadReports();
                // A cancelled synchronous import leaves IsDataImportComplete false even when
                // nothing threw. Unlike the asynchronous path, this path does not expand root
                // nodes.
                IsDataImportComplete = !IsCancelled;
            }
            catch (Exception ex)
            {
                throw new Exception(StringTable.ber(-1439017666) + ex.Message, ex);
            }
            finally
            {
                IsImporting = false;
            }
        }

        private void LoadReports()
        {
            // A new loader is created for each report and stored in the field, so CancelOperations
            // always reaches the one currently reading.
            reportLoader = new ReportLoader(ReportResultsSource);
            reportLoader.ckg(SourceReportPath, false, false, false, false, false, null);
            // A false bgh result after loading is treated as a failure, and the import stops
            // before the target is read.
            if (!ReportResultsSource.bgh())
            {
                throw new Exception(StringTable.ber(-1439017728));
            }
            // The target load is skipped when the current data is used, or when a cancel arrived
            // during the source load.
            if (!TargetReportUseCurrent && !IsCancelled)
            {
                reportLoader = new ReportLoader(ReportResultsTarget);
                reportLoader.ckg(TargetReportPath, false, false, false, false, false, null);
                if (!ReportResultsTarget.bgh())
                {
                    throw new Exception(StringTable.ber(-1439017648));
                }
            }
        }

        private void OnImportCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            try
            {
                // A cancelled import returns without marking completion, but finally still clears
                // IsImporting.
                if (args.Cancelled)
                {
                    return;
                }
                if (args.Error != null)
                {
                    WeakReferenceMessenger.Default.Send<Exception>(new Exception(StringTable.ber(-1439017666) + args.Error.Message, args.Error));
                    return;
                }
                IsDataImportComplete = true;
                // Expansion runs only after a successful asynchronous import.
                ExpandRootNodes();
            }
            finally
            {
                IsImporting = false;
            }
        }

        /// <summary>
        /// Only the first level of FolderNodes on each side is expanded.
        /// </summary>
        private void ExpandRootNodes()
        {
            foreach (FolderNode node in ReportResultsSource.FolderNodes)
            {
                node.Expanded = true;
            }
            foreach (FolderNode node in ReportResultsTarget.FolderNodes)
            {
                node.Expanded = true;
            }
        }

        private void BrowseSource()
        {
            try
            {
                string path;
                if (TryPickReportFile(out path))
                {
                    SourceReportPath = path;
                }
            }
            catch (Exception ex)
            {
                WeakReferenceMessenger.Default.Send<Exception>(ex);
            }
        }

        /// <summary>
        /// path receives dialog.FileName even when the dialog is cancelled, so callers must rely on
        /// the returned bool. A null result counts as false.
        /// </summary>
        private static bool TryPickReportFile(out string path)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = StringTable.ber(-1439017312)
            };
            bool? result = dialog.ShowDialog();
            path = dialog.FileName;
            return result.GetValueOrDefault();
        }

        /// <summary>
        /// Adds every selected node that has no selected node on its gby chain, then recurses
        /// through all children. If A and its child A/B are selected, plus a separate C, only A and
        /// C are added, because A/B finds A on its chain.
        /// </summary>
        private static void CollectTopSelectedNodes(FolderNode node, ICollection<FolderNode> selectedNodes)
        {
            if (node.Selected)
            {
                bool ancestorSelected = false;
                for (FolderNode parent = node.gby; parent != null; parent = parent.gby)
                {
                    if (parent.Selected)
                    {
                        ancestorSelected = true;
                        break;
                    }
                }
                if (!ancestorSelected)
                {
                    selectedNodes.Add(node);
                }
            }
            foreach (FolderNode child in node.ChildFolderNodes)
            {
                CollectTopSelectedNodes(child, selectedNodes);
            }
        }

        public void StartComparison(bool runAsync)
        {
            // A second asynchronous start while the worker is busy is ignored, leaving the running
            // comparison and its results alone.
            if (runAsync && compareWorker.IsBusy)
            {
                return;
            }
            IsComparing = true;
            IsComparisonComplete = false;
            // The list is cleared first so results from the previous comparison are not mixed in.
            // The engine refills it through OnChangeFound.
            CompareResults.Clear();
            if (runAsync)
            {
                if (!compareWorker.IsBusy)
                {
                    compareWorker.RunWorkerAsync();
                }
            }
            else
            {
                // Synchronous failures are rethrown with the same table prefix as the asynchronous
                // path, and IsComparing is cleared in finally. IsComparisonComplete stays false
                // after a failure.
                try
                {
                    RunComparison();
                    IsComparing = false;
                    IsComparisonComplete = true;
                }
                catch (Exception ex)
                {
                    throw new Exception(StringTable.ber(-1439017316) + ex.Message, ex);
                }
                finally
                {
                    IsComparing = false;
                }
            }
        }

        /// <summary>
        /// Picks the folder nodes to compare and hands them to the engine's chk along with the two
        /// option flags. Results arrive through gbv, not as a return value.
        /// </summary>
        public void RunComparison()
        {
            AsyncObservableCollection<FolderNode> sourceNodes = new AsyncObservableCollection<FolderNode>();
            AsyncObservableCollection<FolderNode> targetNodes = new AsyncObservableCollection<FolderNode>();
            if (!CompareAllRootNodes)
            {
                List<FolderNode> selectedSource = new List<FolderNode>();
                List<FolderNode> selectedTarget = new List<FolderNode>();
                // For each root, a non-empty StartingPath that FindDescendantFolder resolves
                // replaces everything gathered so far with that single node and stops the scan.
                // Otherwise the root's top selected nodes are collected.
                foreach (FolderNode node in ReportResultsSource.FolderNodes)
                {
                    if (!string.IsNullOrEmpty(StartingPath))
                    {
                        FolderNode start = node.FindDescendantFolder(StartingPath);
                        if (start != null)
                        {
                            selectedSource.Clear();
                            selectedSource.Add(start);
                            break;
                        }
                    }
                    CollectTopSelectedNodes(node, selectedSource);
                }
                foreach (FolderNode node in ReportResultsTarget.FolderNodes)
                {
                    if (!string.IsNullOrEmpty(StartingPath))
                    {
                        FolderNode start = node.FindDescendantFolder(StartingPath);
                        if (start != null)
                        {
                            selectedTarget.Clear();
                            selectedTarget.Add(start);
                            break;
                        }
                    }
                    CollectTopSelectedNodes(node, selectedTarget);
                }
                // Selections are used only when both sides yield at least one node. If three
                // source nodes are selected but none on the target, neither list is used, and both
                // sides fall back to all root nodes below.
                if (selectedSource.Count > 0 && selectedTarget.Count > 0)
                {
                    sourceNodes.AddRange2(selectedSource, false);
                    targetNodes.AddRange2(selectedTarget, false);
                }
            }
            // This fallback also covers CompareAllRootNodes being true, when the selection step is
            // skipped.
            if (sourceNodes.Count == 0)
            {
                sourceNodes.AddRange2(ReportResultsSource.FolderNodes, false);
            }
            if (targetNodes.Count == 0)
            {
                targetNodes.AddRange2(ReportResultsTarget.FolderNodes, false);
            }
            // If either report has no root nodes, the engine is not called and CompareResults
            // stays empty.
            if (sourceNodes.Count > 0 && targetNodes.Count > 0)
            {
                comparisonEngine.chk(sourceNodes, targetNodes, ShowDifferencesOnly, CompareGroupMembers);
            }
        }

        /// <summary>
        /// Runs on the worker thread; any exception reaches the RunWorkerCompleted handler as
        /// args.Error.
        /// </summary>
        private void OnCompareDoWork(object sender, DoWorkEventArgs args)
        {
            RunComparison();
        }

        /// <summary>
        /// Called once per change the engine raises, on whichever thread is running chk.
        /// </summary>
        private void OnChangeFound(PermissionChange change)
        {
            CompareResults.Add(change);
        }

        /// <summary>
        /// Command target for CSV export. TryRun forwards any exception from the dialog or
        /// SaveCsvReport to the messenger.
        /// </summary>
        private void ExportCsv()
        {
            TryRun(SaveCsvReport);
        }
    }
}
