/*
 * View model for the errors and warnings list, reading the shared Logger.Instance.LogEntries
 * collection. The list is exposed through that collection's default view, with a filter that hides
 * warnings or errors according to two toggles. Changing either toggle refreshes the view and
 * raises notifications. Counts and the window title are computed from the whole log on every read,
 * so they ignore the toggles. Commands toggle the filters, refresh the list, save the log to CSV,
 * open help and copy the selected entry's details.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.ViewModel;
using PropertyChanged;

namespace Views
{
    public sealed class LogViewModel : ViewModelBase
    { 
        public LogViewModel()
            : base()
        {
            // The backing fields start false, so these assignments run the setters, which refresh
            // the view and send the refresh message while the object is still being built.
            ShowErrors = true;
            ShowWarnings = true;

            RefreshCommand = new RelayCommand(RefreshExecute);
            SaveLogCommand = new RelayCommand(SaveLogExecute);
            HelpCommand = new RelayCommand(() => HelpLauncher.ShowTopic(HelpTopId.ErrorsAndWarnings));
            ShowErrorsCommand = new RelayCommand(ShowErrorsExecute);
            ShowWarningsCommand = new RelayCommand(() => ShowWarnings = !ShowWarnings);
            CopyErrorDetailsCommand = new RelayCommand(() =>
            {
                // Copying does nothing when no entry is selected, and the entry formats its own
                // clipboard text.
                if (SelectedLogEntry != null)
                {
                    LanguageUtils.IgnoreErrors(() => System.Windows.Clipboard.SetText(SelectedLogEntry.GetClipboardString()));
                }
            });
        }

        #region Command Properties

        public RelayCommand RefreshCommand { get; set; }

        public RelayCommand SaveLogCommand { get; set; }

        public RelayCommand HelpCommand { get; set; }

        public RelayCommand ShowErrorsCommand { get; set; }

        public RelayCommand ShowWarningsCommand { get; set; }

        public RelayCommand CopyErrorDetailsCommand { get; set; }

        #endregion

        #region Viewmodel Properties

        public LogEntry SelectedLogEntry
        {
            get;
            set 
            { 
                field = value;
                OnPropertyChanged("ErrorWarning");
            }
        }

        public ICollectionView LogEntries
        {
            get
            {
                // The default view is looked up on each read and its filter is reassigned, so
                // every binding that reads this property shares one view and one filter.
                ICollectionView cv = CollectionViewSource.GetDefaultView(Logger.Instance.LogEntries);
                
                cv.Filter = e =>
                {
                    // Items that are not LogEntry objects, and entries whose severity is neither
                    // Warning nor Error, always pass the filter.
                    LogEntry? row = e as LogEntry;
                    if (row != null)
                    {
                        switch (row.Severity)
                        {
                            case LogEntry.ErrorSeverity.Warning:
                                if (!ShowWarnings)
                                {
                                    return false;
                                }
                                break;
                            case LogEntry.ErrorSeverity.Error:
                                if (!ShowErrors)
                                {
                                    return false;
                                }
                                break;
                        }
                    }
                    return true;
                };
                
                return cv;
            }
        }

        [SuppressPropertyChangedWarningsAttribute]
        public string WindowTitle
        {
            get
            {
                // With three entries in the log this reads "Errors / Warnings (3)", whatever the
                // toggles hide.
                return $"Errors / Warnings ({Logger.Instance.LogEntries.Count})";
            }
        }

        [SuppressPropertyChangedWarningsAttribute]
        public int WarningCount
        {
            get
            {
                return Logger.Instance.LogEntries.Count(e => e.Severity == LogEntry.ErrorSeverity.Warning);
            }
        }

        [SuppressPropertyChangedWarningsAttribute]
        public int ErrorCount
        {
            get
            {
                return Logger.Instance.LogEntries.Count(e => e.Severity == LogEntry.ErrorSeverity.Error);
            }
        }

        public bool ShowErrors
        {
            get;
            set
            {
                // Only a real change refreshes, so assigning the current value does not re-filter
                // the list.
                if (field != value)
                {
                    field = value;
                    OnPropertyChanged("ShowErrors");

                    RefreshExecute();
                }
            }
        }

        public bool ShowWarnings
        {
            get;
            set
            {
                if (field != value)
                {
                    field = value;
                    OnPropertyChanged("ShowWarnings");

                    RefreshExecute();
                }
            }
        }

        #endregion

        #region Commands

        private void RefreshExecute()
        {
            // Refresh reruns the filter over the log, so the toggles take effect on screen.
            LogEntries.Refresh();
            // tell things watching that the list changed
            IMessengerExtensions.Send(WeakReferenceMessenger.Default, new CloseRequestMessage(GlobalStrings.LicenseLimitExceededMessageLoggerEntryCount));
            OnPropertyChanged("ErrorWarning");
        }

        private static void SaveLogExecute()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "Log.csv";
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.Filter = GlobalStrings.CsvFileFilter;

            // A cancelled dialog, or one that returns no file name, saves nothing.
            if (saveFileDialog.ShowDialog() == true && !String.IsNullOrEmpty(saveFileDialog.FileName))
            {
                try
                {
                    Logger.Instance.SaveLog(saveFileDialog.FileName);
                    // The confirmation appears only if a dialog service is registered with the app
                    // host.
                    IDialogService? dialogService = AppHost.GetInstance().GetServices().GetService<IDialogService>();
                    dialogService?.ShowMessage("Saved log to " + saveFileDialog.FileName, null);
                }
                catch (Exception ex)
                {
                    // Save failures are sent as the exception object on the default messenger
                    // rather than being shown here.
                    IMessengerExtensions.Send(WeakReferenceMessenger.Default, ex);
                }
            }
        }

        private void ShowErrorsExecute()
        {
            ShowErrors = !ShowErrors;
        }

        #endregion

    }
}
