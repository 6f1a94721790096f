/*
 * Drives an import dialog that loads a project from a chosen XML file into the shared DataRoot.
 * The constructor turns on all four import categories, wires the import, help and browse commands,
 * and restores the last path from DialogState. Setting ImportFilePath writes the path back to
 * DialogState. The import command checks the path, resets the shared data and log, then runs
 * ReportLoader on a worker thread and feeds its progress into ProgressValue. Errors go out as
 * Exception messages through WeakReferenceMessenger, and a run with no exception asks for the
 * import results dialog.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Domain;
using PermissionsReporter.Model;
using PermissionsReporter.ViewModel;
using System;
using System.Threading.Tasks;

namespace Permissions.Views
{
    public sealed class ImportDataViewModel : ViewModelBase
    {
        public ImportDataViewModel()
        {
            ImportFileData = true;
            ImportShareData = true;
            ImportOwnerData = true;
            ImportLogEntries = true;

            ImportCommand = new AsyncRelayCommand(ExecuteImportProject);
            HelpCommand = new RelayCommand(() => HelpLauncher.LaunchInstructionsopenPath(HelpFiles.ImportOptions));
            BrowseCommand = new RelayCommand(ExecuteBrowse);

            // Assigning through the property, not the field, also writes the value back to
            // DialogState. Change notification fires only if the value differs from the initial
            // empty string.
            ImportFilePath = DialogState.ImportPath;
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
                    // The path is saved to DialogState as soon as it changes, so the next dialog
                    // starts with it even if no import is run.
                    DialogState.ImportPath = value;
                    OnPropertyChanged(nameof(ImportFilePath));
                }
            }
        }

        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                // Unlike the other setters, this one raises notification on every assignment, even
                // when the value is unchanged.
                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public bool ImportFileData { get => _importFileData; set => _importFileData = value; }
        public bool ImportShareData { get => _importShareData; set => _importShareData = value; }
        public bool ImportOwnerData { get => _importOwnerData; set => _importOwnerData = value; }
        public bool ImportLogEntries { get => _importLogEntries; set => _importLogEntries = value; }

        public AsyncRelayCommand ImportCommand { get => _importCommand; set => _importCommand = value; }
        public RelayCommand HelpCommand { get => _helpCommand; set => _helpCommand = value; }
        public RelayCommand BrowseCommand { get => _browseCommand; set => _browseCommand = value; }

        public void CancelImport()
        {
            // Does nothing unless an import is running. After the worker returns,
            // ExecuteImportProject checks _model.Cancelled to decide whether to refresh the text
            // and clear the log again.
            if (IsImporting)
            {
                _model.WindowClose();
            }
        }

        private bool _isImporting = false;
        private string _importFilePath = string.Empty;
        private int _progressValue = 0;

        private bool _importFileData;
        private bool _importShareData;
        private bool _importOwnerData;
        private bool _importLogEntries;

        private AsyncRelayCommand _importCommand;
        private RelayCommand _helpCommand;
        private RelayCommand _browseCommand;

        /// <summary>
        /// There is one loader per view model, bound to the DataRoot singleton. Its own IsImporting
        /// flag, not this class's, guards against starting a second import.
        /// </summary>
        private readonly ReportLoader _model = new(DataRoot.Instance);

        private void ExecuteBrowse()
        {
            OpenFileDialog openFileDialog = new()
            {
                Filter = GlobalStrings.XmlFileFilter
            };

            bool? result = openFileDialog.ShowDialog();
            // A cancelled dialog or an empty file name leaves the current path unchanged.
            if (result is true && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                ImportFilePath = openFileDialog.FileName;
            }
        }

        private async Task ExecuteImportProject()
        {
            if (_model.IsImporting)
            {
                return;
            }

            // The path and file checks come before any shared state is touched, so a bad path
            // leaves the loaded project intact.
            if (string.IsNullOrEmpty(ImportFilePath))
            {
                WeakReferenceMessenger.Default.Send(new Exception(UIText.ErrorNoPathSelected));
                return;
            }

            if (!ImportFilePath.GetFileExistsLong())
            {
                WeakReferenceMessenger.Default.Send(new Exception(UIText.ErrorXMLFilesDoesNotExist));
                return;
            }

            // From here on the shared data and log are cleared, so a failed import does not bring
            // back the previous project.
            IsImporting = true;
            DataRoot.Instance.Reset();
            DataRoot.Instance.RefreshAllText();
            Logger.Instance.Clear();

            Exception? ex = null;

            try
            {
                await Task.Run(() =>
                {
                    // The Progress<int> is created on the worker thread, where there is no UI
                    // synchronization context. ProgressChanged is therefore raised on thread-pool
                    // threads, and ProgressValue is set off the UI thread.
                    Progress<int> progress = new();
                    progress.ProgressChanged += Progress_ProgressChanged;
                    _model.ImportProject(
                        ImportFilePath,
                        ImportFileData,
                        ImportShareData,
                        ImportOwnerData,
                        ImportLogEntries,
                        Project.Instance.InlineParentGroupExpansion,
                        progress);
                });

                // After a cancelled run, the text is refreshed and the log cleared a second time,
                // discarding what the partial import produced.
                if (_model.Cancelled)
                {
                    DataRoot.Instance.RefreshAllText();
                    Logger.Instance.Clear();
                }
            }
            catch (Exception exec)
            {
                ex = exec;
                WeakReferenceMessenger.Default.Send(exec);
            }
            finally
            {
                // This block runs on success, cancellation and error alike, so the bar ends at 100
                // and IsImporting resets. The results dialog is requested only when no exception
                // was caught.
                ProgressValue = 100;
                IsImporting = false;
                if (ex is null)
                {
                    _ = WeakReferenceMessenger.Default.Send(new Microsoft.Toolkit.Mvvm.Messaging.Messages.NotificationMessage(this, WindowViewTypes.ImportResultsDialog));
                }
            }
        }

        private void Progress_ProgressChanged(object? sender, int e)
        {
            ProgressValue = e;
        }
    }
}
