/*
 * View model that imports permission data from an XML file into the shared PermissionsStore
 * through a PrincipalImporter. ImportCommand runs ExecuteImport, which first validates the path
 * and then clears the store's filters, the store itself and the log. It runs the importer on a
 * worker thread, with progress reports feeding ProgressValue, and clears the store and log again
 * after a cancellation or failure. Validation errors and import exceptions go out as Exception
 * messages on the weak-reference messenger. When no exception occurs, a TaggedValue carrying this
 * view model is sent. The file path is saved to app settings on every change and restored at
 * construction.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using CommunityToolkit.Mvvm.Input;
using PermissionsReporter.ViewModel;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Strings;
using CommunityToolkit.Mvvm.Messaging;

namespace Views
{
    public sealed class ImportViewModel : ViewModelBase
    {
        /// <summary>
        /// The importer is bound to the store singleton, so each import writes into the same shared
        /// store that is cleared below.
        /// </summary>
        private PrincipalImporter _xmlManager;

        private bool _isImporting;

        private string _importFilePath;
        private int _progressValue;

        private bool _importFileData;
        private bool _importShareData;
        private bool _importOwnerData;
        private bool _importLogEntries;

        private AsyncRelayCommand _importCommand;
        private RelayCommand _helpCommand;
        private RelayCommand _browseCommand;

        public ImportViewModel()
        {
            _xmlManager = new PrincipalImporter(PermissionsStore.GetInstance());

            // All four data categories start enabled; their setters raise no change notification,
            // so later code changes are not pushed to the view.
            ImportFileData = true;
            ImportShareData = true;
            ImportOwnerData = true;
            ImportLogEntries = true;

            ImportCommand = new AsyncRelayCommand(ExecuteImport);
            HelpCommand = new RelayCommand(() => HelpLauncher.OpenHelpLink(ResourceStringLoader.GetString(401201035)));
            BrowseCommand = new RelayCommand(Browse);

            // Restores the last used path; the setter writes it straight back to settings.
            ImportFilePath = AppSettings.GetQuaternaryText();
        }

        public bool IsImporting
        {
            get { return _isImporting; }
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
            get { return _importFilePath; }
            set
            {
                if (_importFilePath != value)
                {
                    _importFilePath = value;
                    // The path is persisted on every real change, including one made through
                    // Browse.
                    AppSettings.SetQuaternaryText(value);
                    OnPropertyChanged(nameof(ImportFilePath));
                }
            }
        }

        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                // Unlike the other properties, this raises a notification even when the value is
                // unchanged.
                _progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
            }
        }

        public bool ImportFileData
        {
            get { return _importFileData; }
            set { _importFileData = value; }
        }

        public bool ImportShareData
        {
            get { return _importShareData; }
            set { _importShareData = value; }
        }

        public bool ImportOwnerData
        {
            get { return _importOwnerData; }
            set { _importOwnerData = value; }
        }

        public bool ImportLogEntries
        {
            get { return _importLogEntries; }
            set { _importLogEntries = value; }
        }

        public AsyncRelayCommand ImportCommand
        {
            get { return _importCommand; }
            set { _importCommand = value; }
        }

        public RelayCommand HelpCommand
        {
            get { return _helpCommand; }
            set { _helpCommand = value; }
        }

        public RelayCommand BrowseCommand
        {
            get
            {
                return _browseCommand;
            }

            set
            {
                _browseCommand = value;
            }
        }

        public void CancelImport()
        {
            // Cancellation is requested only while the IsImporting flag is set; otherwise the call
            // does nothing.
            if (IsImporting)
            {
                _xmlManager.RequestCancel();
            }
        }

        private void Browse()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = GlobalStrings.XmlFileFilter;

            // ShowDialog returns bool?, so only an explicit true with a non-empty file name
            // replaces the path.
            if (dialog.ShowDialog() == true && !string.IsNullOrEmpty(dialog.FileName))
            {
                ImportFilePath = dialog.FileName;
            }
        }

        private async Task ExecuteImport()
        {
            // Guards against starting a second import while the importer still reports one in
            // progress.
            if (_xmlManager.IsImporting)
            {
                return;
            }

            if (string.IsNullOrEmpty(ImportFilePath))
            {
                // Validation failures return before the try block, so no success message is sent
                // and IsImporting stays false.
                WeakReferenceMessenger.Default.Send<Exception>(new Exception(ValidationStrings.ImportPathEmpty));
                return;
            }

            if (!PathCommon.GetFileExistsLong(ImportFilePath))
            {
                WeakReferenceMessenger.Default.Send<Exception>(new Exception(ValidationStrings.ImportPathInvalid));
                return;
            }

            IsImporting = true;
            // The store and log are emptied before the import, so the import starts from empty
            // data.
            PermissionsStore.GetInstance().ClearFilters();
            PermissionsStore.GetInstance().ResetStore();
            Logger.Instance.Clear();

            Exception lastException = null;
            try
            {
                // Task.Run moves the blocking import off the UI thread, and the await resumes on
                // the caller's context.
                await Task.Run(() => DoImport());

                // A cancelled run discards whatever it had loaded by resetting the store and log
                // again.
                if (_xmlManager.IsCancelRequested())
                {
                    PermissionsStore.GetInstance().ResetStore();
                    Logger.Instance.Clear();
                }
            }
            catch (Exception ex)
            {
                lastException = ex;

                PermissionsStore.GetInstance().ResetStore();
                Logger.Instance.Clear();

                // Forwards the failure to Exception subscribers; lastException also suppresses the
                // success message below.
                WeakReferenceMessenger.Default.Send<Exception>(ex);
            }
            finally
            {
                // Progress is forced to 100 whatever the outcome, and IsImporting is cleared,
                // which allows a new import.
                ProgressValue = 100;
                IsImporting = false;

                if (lastException == null)
                {
                    // Sent whenever no exception reached this method, which includes a run stopped
                    // by cancellation without throwing.
                    WeakReferenceMessenger.Default.Send<TaggedValue>(new TaggedValue(this, ResourceStringLoader.GetString(401198368)));
                }
            }
        }

        private void DoImport()
        {
            // The Progress is created on the worker thread inside Task.Run, so it captures that
            // thread's synchronization context rather than the UI thread's.
            Progress<int> progress = new Progress<int>();
            progress.ProgressChanged += Progress_ProgressChanged;

            _xmlManager.ImportPermissions(ImportFilePath, ImportFileData, ImportShareData, ImportOwnerData, ImportLogEntries, true, progress);
        }

        private void Progress_ProgressChanged(object sender, int e)
        {
            // The reported value is passed through unchanged, with no clamping to a range.
            ProgressValue = e;
        }
    }
}
