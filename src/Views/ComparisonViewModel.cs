/*
 * Loads two permission reports (a source file and either a target file or the shared in-memory
 * store), compares their folder trees, and exports the differences to CSV or Excel. Import and
 * comparison can each run synchronously or on a BackgroundWorker, and StartImport must fill the
 * stores before StartCompare reads them. ChangeDetected events from the differ are appended to
 * CompareResults, which ComputeCompareStats then tallies into CompareStats by change type.
 * Cancellation goes through IsCancelled, which forwards the request to the current importer and to
 * the differ. Report paths and the wrap option are read from registry settings at construction and
 * written back when they change.
 */
using Microsoft.Extensions.DependencyInjection;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;
using PermissionsReporter.ViewModel;
using PermissionsReporter.Core.Constants;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Core.Extensions;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Telerik.Documents.SpreadsheetStreaming;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using PermissionsReporter.CoreStd;

namespace Views
{
  public sealed class ComparisonViewModel : ViewModelBase
  {
    /// <summary>
    /// Runs ImportDataInvoke, not a search. Its completion handler sets IsDataImportComplete and
    /// expands the root nodes.
    /// </summary>
    private readonly BackgroundWorker bgWorkerSearch;
    private readonly BackgroundWorker bgWorkerCompare;
    private readonly FolderPermissionDiffer compareEngine;
    /// <summary>
    /// Holds whichever importer is running, first the source one and then the target one, so
    /// HandleCancellationRequest can reach the active load.
    /// </summary>
    private PrincipalImporter? loaderReportSource;
    private bool wrapDescriptionCol;
    private string? sourceReportPath;
    private string? targetReportPath;
    private bool targetReportUseCurrent;
    private bool isImporting;
    private bool isComparingReports;
    private bool compareAllRootNodes;
    private bool importComplete;
    private bool compareComplete;
    private bool showDifferencesOnly;
    private bool compareGroupMembers;
    /// <summary>
    /// Filled by OnCompareEngineNodeComparedInvoke and cleared by StartCompare before each run, in
    /// the order the differ reports changes.
    /// </summary>
    private List<ChangeRecord> compareResults;
    private readonly PermissionsStore reportResultsSource;
    /// <summary>
    /// Used only while TargetReportUseCurrent is false. Otherwise ReportResultsTarget returns the
    /// shared store instead.
    /// </summary>
    private PermissionsStore reportResultsTarget;
    private RelayCommand? commandBrowseSource;
    private RelayCommand? commandBrowseTarget;
    private RelayCommand? commandExportResultsToExcel;
    private RelayCommand? commandExportResultsToCsv;
    private bool isCancelled;
    /// <summary>
    /// Rebuilt in place by ComputeCompareStats, so the list exposed through CompareStats stays the
    /// same object across runs.
    /// </summary>
    private readonly List<CompareStat> compareStats = new();


    public ComparisonViewModel()
    {
      this.ShowDifferencesOnly = true;
      this.CompareGroupMembers = true;
      this.CompareResults = new List<ChangeRecord>();
      this.compareEngine = new FolderPermissionDiffer();
      // Subscribed once for the life of the view model, so results from every comparison run flow
      // into CompareResults through this handler.
      this.compareEngine.ChangeDetected += this.OnCompareEngineNodeComparedInvoke;
      this.reportResultsSource = new PermissionsStore();
      this.reportResultsTarget = new PermissionsStore();
      
      this.CommandBrowseSource = new RelayCommand( this.OnBrowseSourceChanged );
      // Mirrors OnBrowseSourceChanged for the target path. Errors are sent to the messenger
      // instead of escaping the command.
      this.CommandBrowseTarget = new RelayCommand( () => 
      {
        try
        {
          string sFilePath;
          if ( ExecuteBrowseXmlFile( out sFilePath ) )
          {
            TargetReportPath = sFilePath;
          }
        }
        catch ( Exception x )
        {
          WeakReferenceMessenger.Default.Send( x );
        }
      } );      
      this.CommandExportResultsToExcel = new RelayCommand( this.OnExcelExportClicked );
      this.CommandExportResultsToCsv = new RelayCommand( this.OnExportClicked );

      // These assignments go through the setters. The fields start as null, so even an empty
      // stored value counts as a change and raises PropertyChanged. An empty value is not written
      // back to the registry.
      this.TargetReportPath = RegistrySettings.ReadString( ConfigSectionNames.CompareReports, ConfigKeys.TargetReport, string.Empty );
      this.SourceReportPath = RegistrySettings.ReadString( ConfigSectionNames.CompareReports, ConfigKeys.SourceReport, string.Empty );
      // Any stored value other than 1, including the default 0, gives false. Because the field
      // already starts false, the setter then writes nothing.
      this.WrapDescriptionColumn = RegistrySettings.ReadInt( ConfigSectionNames.CompareReports, ConfigKeys.WrapDescriptionColumn, 0 ) == 1;

      // Each worker is wired once and reused for every run. The completion handlers run back on
      // the thread that started them.
      this.bgWorkerSearch = new BackgroundWorker();
      this.bgWorkerSearch.DoWork += this.OnBgWorkerSearchDoWork;
      this.bgWorkerSearch.RunWorkerCompleted += this.OnBgWorkerSearchCompleted;

      this.bgWorkerCompare = new BackgroundWorker();
      this.bgWorkerCompare.DoWork += this.OnBgWorkerCompareDoWork;
      this.bgWorkerCompare.RunWorkerCompleted += this.OnBgWorkerCompareCompleted;      
    }
    
    /// <summary>
    /// Derived from WrapDescriptionColumn, whose setter raises the change notification for this
    /// property too.
    /// </summary>
    public TextWrapping DescriptionColTextWrapping => this.WrapDescriptionColumn ? TextWrapping.Wrap : TextWrapping.NoWrap;

    /// <summary>
    /// Sets explicit target inside tree that will be used
    /// </summary>
    public string? StartingPath { get; set; }

    #region integer config items
    /// <summary>
    /// denotes wheter or not to wrap the Description column. Setting to true sets config on persistence file.
    /// </summary>
    public bool WrapDescriptionColumn
    {
      get => this.wrapDescriptionCol;
      set
      {
        // The equality guard keeps repeated assignments from raising notifications and rewriting
        // the registry value.
        if (this.wrapDescriptionCol != value)
        {
          this.wrapDescriptionCol = value;
          OnPropertyChanged( nameof( this.WrapDescriptionColumn ) );
          OnPropertyChanged( nameof( DescriptionColTextWrapping ) );
          // Persisted as 1 or 0, matching the `== 1` test used when the constructor reads it back.
          RegistrySettings.WriteInt( ConfigSectionNames.CompareReports, ConfigKeys.WrapDescriptionColumn, value ? 1 : 0 );
        }
      }
    }
    #endregion

    #region string config items
    /// <summary>
    /// Path of report in relation to  the source
    /// </summary>
    public string? SourceReportPath
    {
      get => this.sourceReportPath;
      set
      {
        if ( this.sourceReportPath != value )
        {
          this.sourceReportPath = value;
          // A null or empty path is kept in memory but not persisted, so the registry keeps the
          // last non-empty path.
          if ( !string.IsNullOrEmpty( value ) )
          {
            RegistrySettings.WriteString( ConfigSectionNames.CompareReports, ConfigKeys.SourceReport, value );
          }
          OnPropertyChanged( nameof( this.SourceReportPath ) );
        }
      }
    }
    

    /// <summary>
    /// Path of report in relation to  the target
    /// </summary>
    public string? TargetReportPath
    {
      get => this.targetReportPath;
      set
      {
        if ( this.targetReportPath != value )
        {
          this.targetReportPath = value;
          // Same rule as SourceReportPath: clearing the path leaves the previous registry value in
          // place.
          if ( !string.IsNullOrEmpty( value ) )
          {
            RegistrySettings.WriteString( ConfigSectionNames.CompareReports, ConfigKeys.TargetReport, value );
          }
          OnPropertyChanged( nameof( this.TargetReportPath ) );
        }
      }
    }
    #endregion

    #region bool runtime items
    /// <summary>
    /// User wants to use current report for target (instead of designating a file for using as report)
    /// </summary>
    public bool TargetReportUseCurrent
    {
      get => this.targetReportUseCurrent;
      set
      {
        if ( this.targetReportUseCurrent != value )
        {
          this.targetReportUseCurrent = value;
          OnPropertyChanged( nameof( this.TargetReportUseCurrent ) );
          // Both dependents are computed from this flag, so their notifications are raised here as
          // well.
          OnPropertyChanged( nameof( TargetReportPathEnabled ) );
          OnPropertyChanged( nameof( ReportResultsTarget ) );
        }
      }
    }


    public bool IsImporting
    {
      get => this.isImporting;
      set
      {
        if ( this.isImporting != value )
        {
          this.isImporting = value;
          OnPropertyChanged( nameof( this.IsImporting ) );
          // Starting an import clears any earlier cancellation. Setting the flag to false does not
          // call HandleCancellationRequest.
          if ( this.isImporting )
          {
            this.IsCancelled = false;
          }
        }
      }
    }

    public bool IsComparing
    {
      get => this.isComparingReports;
      set
      {
        if ( this.isComparingReports != value )
        {
          this.isComparingReports = value;
          OnPropertyChanged( nameof( IsComparing ) );
        }
      }
    }

    public bool CompareAllRootNodes
    {
      get => this.compareAllRootNodes;
      set
      {
        // No equality guard here, so every assignment raises both notifications.
        this.compareAllRootNodes = value;
        OnPropertyChanged( nameof( this.CompareAllRootNodes ) );
        OnPropertyChanged( nameof( this.SelectNodesEnabled ) );
      }
    }
    

    /// <summary>
    /// Plain flag with no change notification. StartImport and the import completion paths set it.
    /// </summary>
    public bool IsDataImportComplete
    {
      get => this.importComplete;
      set => this.importComplete = value;
    }

    public bool IsComparisonComplete
    {
      get => this.compareComplete;
      set => this.compareComplete = value;
    }

    public bool ShowDifferencesOnly
    {
      get => this.showDifferencesOnly;
      set => this.showDifferencesOnly = value;
    }
    public bool CompareGroupMembers
    {
      get => this.compareGroupMembers;
      set => this.compareGroupMembers = value;
    }

    #endregion

    public bool SelectNodesEnabled => !this.CompareAllRootNodes;

    public List<ChangeRecord> CompareResults
    {
      get => this.compareResults;
      set => this.compareResults = value;
    }
    public PermissionsStore ReportResultsSource => this.reportResultsSource;
    /// <summary>
    /// When the current data is chosen, the shared PermissionsStore instance takes the place of the
    /// target loaded from a file.
    /// </summary>
    public PermissionsStore ReportResultsTarget => this.TargetReportUseCurrent switch
    {
      true => PermissionsStore.GetInstance(),
      false => this.reportResultsTarget
    };
    public bool TargetReportPathEnabled => !this.TargetReportUseCurrent;
    /// <summary>
    /// Lets the view offer "use current" only once the shared store holds data.
    /// </summary>
    public bool TargetReportUseCurrentEnabled => PermissionsStore.GetInstance().HasData;

    public RelayCommand? CommandBrowseSource
    {
      get => this.commandBrowseSource;
      set => this.commandBrowseSource = value;
    }

    public RelayCommand? CommandBrowseTarget
    {
      get => this.commandBrowseTarget;
      set => this.commandBrowseTarget = value;
    }

    public RelayCommand? CommandExportResultsToExcel
    {
      get => this.commandExportResultsToExcel;
      set => this.commandExportResultsToExcel = value;
    }

    public RelayCommand? CommandExportResultsToCsv
    {
      get => this.commandExportResultsToCsv;
      set => this.commandExportResultsToCsv = value;
    }

    /// <summary>
    /// Evaluated on each read. The compare completion handler raises its notification.
    /// </summary>
    public bool CompareResultsAvailable => this.CompareResults.Count > 0;
    public List<CompareStat> CompareStats => this.compareStats;
    
    private void ComputeCompareStats()
    {
      // Every enum value is seeded with 0, so types with no records still appear in the stats. For
      // example, records A, A, B over types {A, B, C} give Total 3, then A 2, B 1, C 0.
      var changeCountDict = Enum.GetValues<ChangeRecord.ChangeType>().ToDictionary( e => e, e => 0 );

      long totalCount = 0;
      foreach ( var result in CompareResults )
      {
        changeCountDict[result.Type]++;
        totalCount++;
      }

      // Clearing and refilling the same list keeps any holder of CompareStats pointing at current
      // data.
      CompareStats.Clear();

      // Add the total first
      CompareStats.Add( new CompareStat( CompareReportsStrings.TotalResultsLabel, totalCount ) );

      // Then add the sorted change types
      foreach ( var kv in changeCountDict.OrderByDescending( kv => kv.Value ) )
      {
        // OrderByDescending is a stable sort, so types with equal counts keep their enum
        // declaration order.
        string description = kv.Key.GetEnumDescription();
        CompareStats.Add( new CompareStat( description, kv.Value ) );
      }            
    }

    #region Background worker related
    /// <summary>
    /// Set to true to stop importing.
    /// </summary>
    public bool IsCancelled
    {
      get => this.isCancelled;
      set
      {
        // The value is stored before forwarding. Setting it to true while idle still calls
        // RequestCancel on the last importer and sets the differ's cancel flag.
        this.isCancelled = value;
        if ( value )
        {
          HandleCancellationRequest();
        }
      }
    }

    /// <summary>
    /// Handle cancellation of import or compare
    /// </summary>
    private void HandleCancellationRequest()
    {
      // The importer may be null before the first import. The differ's flag is set whether or not
      // a comparison is running.
      this.loaderReportSource?.RequestCancel();
      this.compareEngine.SetCancelRequested( true );
    }

    #endregion

    #region helper functions
    /// <summary>
    /// Despite its name, this reports the outcome: a success message after the action, or an error
    /// containing the full exception message. A wait cursor is shown for the duration. If no
    /// IDialogService is registered, nothing is shown.
    /// </summary>
    private static void CatchAndDoNothing( Action action )
    {
      using var waitCursor = new WaitCursorScope();
      try
      {
        action();
        Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<IDialogService>( AppHost.GetInstance().GetServiceProvider() )?.ShowMessage( DialogStrings.ExportSuccess, null );
      }
      catch ( Exception ex )
      {
        Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<IDialogService>( AppHost.GetInstance().GetServiceProvider() )?.ShowError( string.Format(DialogStrings.ExportFailed, ex.GetFullMessage() ), null );
      }
    }
    /// <summary>
    /// Exceptions are published through the messenger so a listener can report them. The command
    /// itself never throws.
    /// </summary>
    private static void CatchAndDoNotify( Action action )
    {
      try
      {
        action();
      }
      catch ( Exception x )
      {
        WeakReferenceMessenger.Default.Send( x );
      }
    }
    #endregion
    private void OnExportClicked(  )
    {
      // Errors from the dialog step reach the messenger. Write errors are already handled inside
      // ExportCsvDialog by CatchAndDoNothing.
      CatchAndDoNotify( this.ExportCsvDialog );
    }

    private void OnExcelExportClicked()
    {
      CatchAndDoNotify( this.OnExcelExportClickedInvoke );
    }

    ///<summary>
    /// Asks for a CSV file and exports the comparison results to it.
    ///</summary>
    public void ExportCsvDialog()
    {      
      var dlg = new SaveFileDialog
      {
        FileName = CompareReportsStrings.DefaultExportFileName,         // Default file name
        Filter = GlobalStrings.CsvFileFilter
      };
      if ( dlg.ShowDialog() == true )
      {
        // The file is written only after the user confirms. Cancelling the dialog leaves
        // everything unchanged and shows no message.
        CatchAndDoNothing( () => WriteCsvFile( dlg.FileName ) );
      }
    }

    ///<summary>
    /// Asks for an Excel file and exports the comparison results to it.
    ///</summary>
    private void OnExcelExportClickedInvoke()
    {
      var dlg = new SaveFileDialog
      {
        FileName = CompareReportsStrings.DefaultExportFileName,         // Default file name
        Filter = GlobalStrings.ExcelFileFilter
      };
      if ( dlg.ShowDialog() == true )
      {
        CatchAndDoNothing( () => WriteExcelFile( dlg.FileName ) );
      }
    }

    public void WriteCsvFile( string filePath )
    {
      // FileMode.Create overwrites an existing file and truncates its old content.
      using var fs = new FileStream( filePath, FileMode.Create );
      if ( GlobalSettings.Instance.EnableNtfsCompression )
      {
        // Compression is requested on the open handle before anything is written. Its result is
        // not checked, so export continues either way.
        NtfsHelper.TryEnableCompression( fs.SafeFileHandle );
      }
      // UTF8Encoding(true) writes a byte order mark at the start of the file. Disposal flushes the
      // writer before the stream closes.
      using var writer = new StreamWriter( fs , encoding: new UTF8Encoding( true ));

      // header
      writer.Write( CsvExporter.EscapeCsvField( CompareReportsStrings.ChangeTypeColumnHeader ) );
      // Three columns, Change type, Path and Description, with every field escaped through
      // CsvExporter.
      writer.Write( CsvExporter.GetDefaultSeparator() );
      writer.Write( CsvExporter.EscapeCsvField( CompareReportsStrings.PathColumnHeader ) );
      writer.Write( CsvExporter.GetDefaultSeparator() );
      writer.Write( CsvExporter.EscapeCsvField( CompareReportsStrings.DescriptionColumnHeader ) );
      writer.WriteLine();

      // Rows follow CompareResults order. An empty result list produces a header-only file.
      foreach ( var result in CompareResults )
      {
        // The change type is written as its enum description text, the same text used by
        // ComputeCompareStats.
        writer.Write( CsvExporter.EscapeCsvField( result.Type.GetEnumDescription() ) );
        writer.Write( CsvExporter.GetDefaultSeparator() );
        writer.Write( CsvExporter.EscapeCsvField( result.Path ) );
        writer.Write( CsvExporter.GetDefaultSeparator() );
        writer.Write( CsvExporter.EscapeCsvField( result.Description ) );
        writer.WriteLine();
      }
    }
    public void WriteExcelFile( string filePath )
    {
      // Create and initialize the format
      using var stream = File.Open( filePath, FileMode.Create );

      // The using declarations dispose in reverse order (worksheet, workbook, then stream), so the
      // workbook is finalized before the file closes.
      using var workbookExporter = SpreadExporter.CreateWorkbookExporter( SpreadDocumentFormat.Xlsx, stream );
      using var exporter = workbookExporter.CreateWorksheetExporter( CompareReportsStrings.ExcelWorksheetName );

      // This heading style is applied only to the header cells. Data cells keep the default
      // format.
      var cellFormat = new SpreadCellFormat
      {
        CellStyle = global::ReportExporter.GetHeadingStyle( workbookExporter, 1 ),
      };

      // Initialize column widths
      foreach ( var width in new List<int> { 250, 350, 350 } )
      {
        // One column exporter per width, created and disposed before any row. The widths map in
        // order to the three columns written below.
        using var columnExporter = exporter.CreateColumnExporter();
        columnExporter.SetWidthInPixels( width );
      }

      // header rows
      using ( var rowExporter = exporter.CreateRowExporter() )
      {
        // Header texts match the CSV header, so both exports share column meaning.
        foreach ( var tow in new List<string> { CompareReportsStrings.ChangeTypeColumnHeader, CompareReportsStrings.PathColumnHeader, CompareReportsStrings.DescriptionColumnHeader } )
        {
          using var cellExporter = rowExporter.CreateCellExporter();
          cellExporter.SetValue( tow );
          cellExporter.SetFormat( cellFormat );
        }
      }

      // One row per result, in CompareResults order, with no cell formatting.
      foreach ( var result in CompareResults )
      {
        // Create a new row
        using var rowExporter = exporter.CreateRowExporter();

        // Set property name
        foreach ( var tow in new List<string> { result.Type.GetEnumDescription(), result.Path, result.Description } )
        {
          using var cellExporter = rowExporter.CreateCellExporter();
          cellExporter.SetValue( tow );
        }
      }
    }
    /// <summary>
    /// Checks only that the chosen files exist, and skips the target check when the current data is
    /// used. It does not check that an import has run.
    /// </summary>
    public bool CanCompare()
    {
      if ( string.IsNullOrEmpty( this.SourceReportPath ) || !PathCommon.GetFileExistsLong( this.SourceReportPath ) )
      {
        return false;
      }
      if ( !this.TargetReportUseCurrent )
      {
        if ( string.IsNullOrEmpty( this.TargetReportPath ) || !PathCommon.GetFileExistsLong( this.TargetReportPath ) )
        {
          return false;
        }
      }
      return true;
    }
    #region operation functions
    /// <summary>
    /// Start loading source/target data, changes state in the process.
    /// </summary>
    public void StartImport( bool bUseBackgroundWorker )
    {
      // Setting IsImporting to true also resets IsCancelled, so an earlier cancel does not abort
      // this import.
      IsImporting = true;
      IsDataImportComplete = false;

      this.ReportResultsSource.ResetStore();
      
      // The shared store is never reset here when it serves as the target, so the loaded current
      // data survives a re-import.
      if ( this.TargetReportUseCurrent == false )
      {
        this.ReportResultsTarget.ResetStore();
      }

      if ( bUseBackgroundWorker )
      {
        this.bgWorkerSearch.RunWorkerAsync();
      }
      else
      {
        try
        {
          ImportDataInvoke();
          // A cancelled synchronous import returns normally but leaves IsDataImportComplete false.
          IsDataImportComplete = !IsCancelled;
        }
        catch ( Exception x )
        {
          // Wrapped with a localized message while keeping the original as the inner exception.
          // The finally block still clears IsImporting.
          throw new Exception( string.Format( DialogStrings.ComparisonImportFailed, x.Message ), x );
        }
        finally
        {
          IsImporting = false;
        }
      }
    }

    /// <summary>
    /// Runs the import on the worker thread.
    /// </summary>
    private void OnBgWorkerSearchDoWork(object? sender, DoWorkEventArgs e)
    {
      ImportDataInvoke();
      // Setting e.Cancel makes the completion handler see Cancelled. Exceptions thrown by
      // ImportDataInvoke reach it as e.Error instead.
      e.Cancel = IsCancelled;
    }    

    /// <summary>
    /// Loads the source report and, unless the current data is used, the target report.
    /// </summary>
    private void ImportDataInvoke()
    {      
      // Stored in the field, not a local, so a cancel request during this load reaches the
      // importer.
      this.loaderReportSource = new PrincipalImporter( this.ReportResultsSource );
      // The path is non-null only because CanCompare-style checks are expected beforehand. The
      // positional flags are passed as they stand.
      this.loaderReportSource.ImportPermissions(
                                    this.SourceReportPath!,
                                    false,
                                    false,
                                    false,
                                    false,
                                    false,
                                    null
                                  );

      // After a cancel, the missing-data check and the target load are both skipped, and the
      // caller marks the import cancelled.
      if ( IsCancelled ) return;

      // A source that loaded without error but holds no data is treated as a failure.
      if ( !this.ReportResultsSource.HasData )
      {
        throw new Exception( ValidationStrings.SourceReportDataMissing );
      }

      if ( this.TargetReportUseCurrent == false )
      {
        // Replacing the field moves cancellation to the target importer. The source importer is no
        // longer referenced here.
        this.loaderReportSource = new PrincipalImporter( this.ReportResultsTarget );
        this.loaderReportSource.ImportPermissions(
                                    this.TargetReportPath!,
                                    false,
                                    false,
                                    false,
                                    false,
                                    false,
                                    null
                                  );

        // Unlike the source step, no cancellation check comes first, so a cancelled target load
        // with no data throws this error.
        if (!this.ReportResultsTarget.HasData)
        {
          throw new Exception( ValidationStrings.TargetReportDataMissing );
        }
      }
    }

    /// <summary>
    /// After ImportData is finished, set IsImporting to false, expand root nodes
    /// </summary>
    private void OnBgWorkerSearchCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        // A cancelled import leaves IsDataImportComplete false and expands nothing. The finally
        // block still clears IsImporting.
        if ( e.Cancelled )
        {
          return;
        }
        else if ( e.Error != null )
        {
          // The error is wrapped with a fixed English prefix and sent to the messenger, not
          // thrown.
          WeakReferenceMessenger.Default.Send( new Exception( "Data import failed: " + e.Error.Message, e.Error ) );
          return;
        }
        else
        {
          IsDataImportComplete = true;
        }

        // Reached only on success, after the stores are filled.
        ExpandRootNodesOnLoad();
      }
      finally
      {
        IsImporting = false;
      }
    }
    private void ExpandRootNodesOnLoad()
    {
      // Both stores are expanded. When the current data is the target, this also expands the
      // shared store's roots.
      foreach ( var src in this.ReportResultsSource.RootFolderNodes )
      {
        src.Expanded = true;
      }
      foreach ( var dst in this.ReportResultsTarget.RootFolderNodes )
      {
        dst.Expanded = true;
      }
    }
    private void OnBrowseSourceChanged()
    {
      try
      {
        string sFilePath;
        if ( ExecuteBrowseXmlFile( out sFilePath ) )
        {
          this.SourceReportPath = sFilePath;
        }
      }
      catch ( Exception x )
      {
        WeakReferenceMessenger.Default.Send( x );
      }
    }
    /// <summary>
    /// FileName is copied even when the dialog is cancelled. Callers use it only when the method
    /// returns true.
    /// </summary>
    private static bool ExecuteBrowseXmlFile(out string sFilePath)
    {
      var dlgOpen = new OpenFileDialog
      {
        Filter = CompareReportsStrings.XmlFileFilter,
      };
      var bDialogResult = dlgOpen.ShowDialog();
      sFilePath = dlgOpen.FileName;
      return bDialogResult == true;
    }
    /// <summary>
    /// Collects the topmost selected nodes. A selected node whose ancestor is also selected is
    /// skipped because the ancestor already covers it. For example, selected A, A/B and C/D, with C
    /// unselected, yield A and C/D.
    /// </summary>
    private static void TraverseNodesForSelected(FolderNode node, ICollection<FolderNode> selectedNodes)
    {
      if ( node.Selected )
      {
        bool parentIsSelected = false;
        var parent = node.Parent;
        // Walks the whole ancestor chain, not just the direct parent, so any selected ancestor
        // suppresses the node.
        while ( parent != null )
        {
          if ( parent.Selected )
          {
            parentIsSelected = true;
            break;
          }

          parent = parent.Parent;
        }

        if ( !parentIsSelected )
        {
          selectedNodes.Add( node );
        }
      }

      // Recursion continues below every node, selected or not, so deeper selections under
      // unselected parents are found.
      if ( node.HasFolderNodes )
      {
        foreach ( var child in ( node.ChildFolderNodes ) )
        {
          TraverseNodesForSelected( child, selectedNodes );
        }
      }
    }

    /// <summary>
    /// Start comparing trees, changes state in the process.
    /// </summary>
    public void StartCompare(bool bUseBackgroundWorker)
    {
      // Only the background path guards against a running worker. The synchronous path runs
      // regardless.
      if ( bUseBackgroundWorker && this.bgWorkerCompare.IsBusy )
      {
        return;
      }

      IsComparing = true;
      IsComparisonComplete = false;
      // Results are cleared on the calling thread before the run starts, since the handler only
      // ever appends.
      CompareResults.Clear();

      if ( bUseBackgroundWorker )
      {
        if ( !this.bgWorkerCompare.IsBusy )
        {
          this.bgWorkerCompare.RunWorkerAsync();
        }
      }
      else
      {
        try
        {
          RunCompare();
          // RunCompare already computes stats when it compares. This call also rebuilds them when
          // nothing was compared, which then gives all-zero counts.
          ComputeCompareStats();
          IsComparing = false;
          IsComparisonComplete = true;
        }
        catch ( Exception x )
        {
          throw new Exception( string.Format( DialogStrings.ComparisonFailed, x.Message ), x );
        }
        finally
        {
          // Runs on every outcome, so a thrown comparison still leaves IsComparing false.
          IsComparing = false;
        }
      }
    }

    /// <summary>
    /// Compare trees in worker thread, leave UI thread  changes alone.
    /// </summary>
    public void RunCompare()
    {
      var nodesToCompareSource = new ObservableDispatchedCollection<FolderNode>();
      var nodesToCompareTarget = new ObservableDispatchedCollection<FolderNode>();

      // With CompareAllRootNodes set, both sides skip the selection logic and use all root nodes
      // below.
      if ( !this.CompareAllRootNodes )
      {
        var sourceSelectedNodes = new List<FolderNode>();
        var targetSelectedNodes = new List<FolderNode>();

        foreach ( var root in this.ReportResultsSource.RootFolderNodes )
        {
          // A node at StartingPath takes priority, and the first root that contains it stops the
          // search and replaces any selection gathered so far. Otherwise the selected nodes of
          // every root are gathered.
          if ( !string.IsNullOrEmpty( this.StartingPath) )
          {
            var node = root.FindByPath( this.StartingPath );
            if ( node != null )
            {
              sourceSelectedNodes.Clear();
              sourceSelectedNodes.Add( node );
              break;
            }
          }
          // Reached when StartingPath is empty or not found in this root. The selected nodes are
          // then gathered from this root.
          TraverseNodesForSelected( root, sourceSelectedNodes );
        }
        foreach ( var root in this.ReportResultsTarget.RootFolderNodes )
        {
          if ( !string.IsNullOrEmpty( this.StartingPath ) )
          {
            var node = root.FindByPath( this.StartingPath );
            if ( node != null )
            {
              targetSelectedNodes.Clear();
              targetSelectedNodes.Add( node );
              break;
            }
          }
          TraverseNodesForSelected( root, targetSelectedNodes );
        }

        // A selection is used only if both sides have one. For example, a selection on the source
        // alone leaves both collections empty, so both fall back to all root nodes.
        if (sourceSelectedNodes.Count>0 && targetSelectedNodes.Count >0)
        {
          nodesToCompareSource.ReplaceItems( sourceSelectedNodes, false );
          nodesToCompareTarget.ReplaceItems( targetSelectedNodes, false );
        }
      }

      // Each side falls back independently to all of its root nodes.
      if (nodesToCompareSource.Count==0 )
      {
        nodesToCompareSource.ReplaceItems( this.ReportResultsSource.RootFolderNodes, false );
      }
      if ( nodesToCompareTarget.Count == 0 )
      {
        nodesToCompareTarget.ReplaceItems( this.ReportResultsTarget.RootFolderNodes, false );
      }

      // Nothing is compared if either store has no root nodes. CompareResults then stays empty and
      // stats are not rebuilt.
      if ( nodesToCompareSource.Count > 0 && nodesToCompareTarget.Count > 0 )
      {
        this.compareEngine.StartComparison( nodesToCompareSource, nodesToCompareTarget, this.ReportResultsSource, this.ReportResultsTarget, this.ShowDifferencesOnly, this.CompareGroupMembers );
        // On the background path this runs on the worker thread, before the completion handler.
        ComputeCompareStats();
      }
    }

    /// <summary>
    /// Runs the comparison on the worker thread.
    /// </summary>
    private void OnBgWorkerCompareDoWork(object? sender, DoWorkEventArgs e)
    {
      // Exceptions from RunCompare reach OnBgWorkerCompareCompleted as e.Error. Nothing here sets
      // e.Cancel.
      RunCompare();
    }

    /// <summary>
    /// After CompareReports is finished, set IsComparing to false
    /// </summary>
    private void OnBgWorkerCompareCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
      // Raised first so the result state refreshes on every outcome, including errors.
      OnPropertyChanged( nameof( this.CompareResultsAvailable ) );
      // OnBgWorkerCompareDoWork never sets e.Cancel, so a cancelled comparison arrives here as a
      // normal or failed completion.
      if ( !e.Cancelled )
      {
        if ( e.Error != null )
        {
          WeakReferenceMessenger.Default.Send( new Exception( "Comparison failed: " + e.Error.Message, e.Error ) );
        }
        else
        {
          // The success notice is a TaggedValue carrying this view model as its source.
          WeakReferenceMessenger.Default.Send( new TaggedValue( this, "Comparison Completed." ) );
        }
      }
      IsComparing = false;
      // Set even after an error, so it marks that the run ended, not that it succeeded.
      IsComparisonComplete = true;
    }

    /// <summary>
    /// Comparison callback
    /// </summary>
    private void OnCompareEngineNodeComparedInvoke(ChangeRecord nodeCompared)
    {
      // Appends without locking. Runs on whichever thread the differ raises ChangeDetected from.
      CompareResults.Add( nodeCompared );
    }
    #endregion

    /// <summary>
    /// One stats row: a label (the total or a change type's description) and its count. The first
    /// row holds the total.
    /// </summary>
    public sealed record CompareStat( string Description, long Count );
  }

}
