/*
 * Imports a flat file into the application's current data context and reports progress and errors
 * to the import window. The file path comes from the browse dialog or from saved settings, and
 * every change to it is saved again. Before a run, the import command checks the path, then clears
 * the context and the log. It runs the import on a worker thread and feeds progress into
 * ProgressValue. Errors go out as Exception messages through WeakReferenceMessenger. When no
 * exception is caught, a closing notification is sent, and a cancelled run discards whatever it
 * had loaded.
 */
using System;
using System.Windows.Threading;
using System.Threading.Tasks;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.ViewModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.CoreStd.Utility;

namespace FolderTree;

public sealed class ImportDataViewModel : ViewModelBase
{
    /// <summary>
    /// True from validation success until the finally block; it blocks a second import and decides
    /// whether CancelImport does anything.
    /// </summary>
    private bool _isImporting;

    private int _progressValue;

    private string _importFilePath = string.Empty;

    /// <summary>
    /// One importer for the view model's lifetime, so Cancel and WasCancelled act on whichever
    /// Import call is current or was last made.
    /// </summary>
    private readonly ImportService _csvDataImporter = new ImportService(AppContext.GetCurrent());

    public ImportDataViewModel()
    {
        // All four categories start enabled and are passed unchanged to Import as its four flags.
        ImportFileData = true;
        ImportShareData = true;
        ImportOwnerData = true;
        ImportLogEntries = true;

        ImportCommand = new AsyncRelayCommand(ImportCommandAction);
        HelpCommand = new(HelpCommandAction);
        BrowseCommand = new(() =>
        {
            bool result = true;

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = GlobalStrings.XmlFileFilter
            };

            // ShowDialog gives a nullable bool; null or false count as cancel, and the path
            // changes only when a non-empty file name was picked.
            if (((bool?)openFileDialog.ShowDialog()).GetValueOrDefault() == result && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                ImportFilePath = openFileDialog.FileName;
            }

            return;
        });

        // Assigning through the property, not the field, also writes the loaded path back through
        // SetImportPath and raises the change notification.
        ImportFilePath = ImportPathSettings.GetImportPath();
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
            }
        }
    }

    public string ImportFilePath
    {
        get => _importFilePath;
        set
        {
            if (_importFilePath != value)
            {
                _importFilePath = value;
                ImportPathSettings.SetImportPath(value);
                OnPropertyChanged(nameof(ImportFilePath));
            }
        }
    }

    public int ProgressValue
    {
        get => _progressValue;
        set
        {
            // No equality check, so every progress report raises a notification even when the
            // value repeats.
            _progressValue = value;
            OnPropertyChanged(nameof(ProgressValue));
        }
    }

    public bool ImportFileData { get; set; }

    public bool ImportShareData { get; set; }

    public bool ImportOwnerData { get; set; }

    public bool ImportLogEntries { get; set; }

    public AsyncRelayCommand ImportCommand { get; set; }

    public RelayCommand HelpCommand { get; set; }

    public RelayCommand BrowseCommand { get; set; }

    public void CancelImport()
    {
        if (IsImporting)
        {
            _csvDataImporter.Cancel();
        }
    }

    private async Task ImportCommandAction()
    {
        if (IsImporting)
        {
            return;
        }

        if (string.IsNullOrEmpty(ImportFilePath))
        {
            WeakReferenceMessenger.Default.Send(new Exception("Specify a valid Flat File to import"));
            return;
        }

        if (!PathCommon.GetFileExistsLong(ImportFilePath))
        {
            WeakReferenceMessenger.Default.Send(new Exception("The specified Flat File to import does not exist"));
            return;
        }

        IsImporting = true;

        // The context and the log are emptied before the run, so the import starts from no data
        // instead of adding to an earlier scan.
        AppContext.GetCurrent().Reset();
        AppContext.GetCurrent().ClearData();
        Logger.Instance.Clear();

        Exception? importException = null;

        try
        {
            await Task.Run(RunImport);

            // Cancelling does not surface as an exception here; Import returns normally and the
            // partly loaded data and log are cleared afterwards.
            if (_csvDataImporter.WasCancelled())
            {
                AppContext.GetCurrent().ClearData();
                Logger.Instance.Clear();
            }
        }
        catch (Exception ex)
        {
            importException = ex;
            WeakReferenceMessenger.Default.Send(ex);
        }
        finally
        {
            // Progress ends at 100 on success, failure and cancel alike; the closing message is
            // sent only when nothing was caught, which includes a cancelled run.
            ProgressValue = 100;

            IsImporting = false;

            if (importException is null)
            {
                WeakReferenceMessenger.Default.Send(new NotificationMessage(this, "ImportCsvWindowClosing"));
            }
        }
    }

    private static void HelpCommandAction()
    {
        HelpDisplay.OpenUrl("https://product.example/help/importing-flat-files/");
    }

    private void RunImport()
    {
        // Each value reported by Import is passed to Progress_ProgressChanged, which stores it in
        // ProgressValue.
        Progress<int> progress = new Progress<int>();
        progress.ProgressChanged += Progress_ProgressChanged;

        _csvDataImporter.Import(ImportFilePath, ImportFileData, ImportShareData, ImportOwnerData, ImportLogEntries, progress);
    }

    private void Progress_ProgressChanged(object? sender, int e)
    {
        ProgressValue = e;
    }
}
