/*
 * Backs the log viewer window by exposing the shared logger's entries as a filtered collection
 * view. Error and warning toggles re-run the filter, and commands refresh the view, save the log
 * to a CSV file, open help and copy an entry's details. The two flags are the only state: the
 * filter reads them on each pass, and each setter refreshes the view so a change shows at once.
 * Only the refresh command re-announces the entry count in the window title.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.ViewModel;
using System.Windows;
using System.Windows.Data;

namespace Views
{
    /// <summary>
    /// View Model for Log Viewer window
    /// </summary>
    public sealed class LogViewerViewModel : ViewModelBase
    {
        private bool showErrors;
        private bool showWarnings;

        /// <summary>
        /// Log viewer view model constructor
        /// </summary>
        public LogViewerViewModel()
        {
            // The backing fields start false, so these assignments take the setters' change branch
            // and refresh the view with both severities visible.
            ShowErrors = true;
            ShowWarnings = true;

            RefreshCommand = new RelayCommand(Refresh);
            SaveLogCommand = new RelayCommand(SaveLog);
            HelpCommand = new RelayCommand(() => HelpLauncher.OpenHelp("LogViewer"));
            ShowErrorsCommand = new RelayCommand(ViewerShowErrors);
            ShowWarningsCommand = new RelayCommand(ViewerShowWarnings);
            
            //Copies the details of the selected entry to the clipboard
            CopyErrorDetailsCommand = new RelayCommand(() =>
            {
                // With nothing selected the command does nothing; otherwise the clipboard call
                // runs inside LanguageUtils.IgnoreErrors.
                if (SelectedLogEntry != null)
                    LanguageUtils.IgnoreErrors(() =>
                    {
                        Clipboard.SetText(SelectedLogEntry.GetClipboardString());
                    });
            });
        }


        /// <summary>
        /// Refresh button command
        /// </summary>
        public RelayCommand RefreshCommand { get; set; }

        /// <summary>
        /// Save log command
        /// </summary>
        public RelayCommand SaveLogCommand { get; set; }

        /// <summary>
        /// Help command
        /// </summary>
        public RelayCommand HelpCommand { get; set; }
        /// <summary>
        /// View "ShowErrors" command.  
        /// </summary>
        public RelayCommand ShowErrorsCommand { get; set; }
        /// <summary>
        /// View "ShowWarnings" command.  
        /// </summary>
        public RelayCommand ShowWarningsCommand { get; set; }

        /// <summary>
        /// Copy the error details of the selected entry.
        /// </summary>
        public RelayCommand CopyErrorDetailsCommand { get; set; }


        /// <summary>
        /// Selected items in the grid
        /// </summary>
        public LogEntry SelectedLogEntry { get; set; }

        /// <summary>
        /// Default view
        /// </summary>
        public ICollectionView LogEntries
        {
            get
            {
                // GetDefaultView returns the one default view WPF keeps for the logger's
                // collection, so every read of this property gets that same view and assigns the
                // same filter again.
                ICollectionView view = CollectionViewSource.GetDefaultView(Logger.Instance.LogEntries);
                view.Filter = FilterMessages;
                return view;
            }
        }


        /// <summary>
        /// Title for the window.
        /// </summary>
        public string WindowTitle => string.Format(@"Log Messages ({0})", Logger.Instance.LogEntries.Count);


        /// <summary>
        /// Should the View show the Errors?  
        /// </summary>
        public bool ShowErrors
        {
            get { return showErrors; }
            set
            {
                // Setting the same value again raises no change and skips the refresh.
                if (showErrors != value)
                {
                    showErrors = value;
                    RaisePropertyChanged(() => ShowErrors);
                    LogEntries.Refresh();
                }
            }
        }

        /// <summary>
        /// Should the View show the Warnings?
        /// </summary>
        public bool ShowWarnings
        {
            get { return showWarnings; }
            set
            {
                if (showWarnings != value)
                {
                    showWarnings = value;
                    RaisePropertyChanged(() => ShowWarnings);
                    LogEntries.Refresh();
                }
            }
        }

        private void Refresh()
        {
            LogEntries.Refresh();
            // The title embeds the entry count, so it is re-announced here; the two toggles
            // refresh the view but leave the title unchanged.
            RaisePropertyChanged(() => WindowTitle);
        }

        private static void SaveLog()
        {
            const bool addExtension = true;
            SaveFileDialog saveDialog = new SaveFileDialog
                {
                    FileName = @"Log",
                    DefaultExt = (".csv"),
                    Filter = GlobalStrings.CsvFileFilter
                };
            bool? showDialog = saveDialog.ShowDialog();
            // Saving goes ahead only when the dialog returns true (the constant's value) and a
            // file name was chosen; cancelling or closing the dialog does nothing.
            if (showDialog != null && (showDialog == addExtension && !string.IsNullOrEmpty(saveDialog.FileName)))
            {
                try
                {
                    Logger.Instance.SaveLog(saveDialog.FileName);
                    Notifier.ShowOk(@"Successfully saved: " + saveDialog.FileName + @" to your documents");
                }
                catch (Exception ex)
                {
                    // A failed save is reported as a warning with the exception message instead of
                    // escaping the command.
                    Notifier.ShowWarning(ex.Message, false);
                }
            }
        }

        private void ViewerShowErrors()
        {
            ShowErrors = !ShowErrors;
        }

        private void ViewerShowWarnings()
        {
            ShowWarnings = !ShowWarnings;
        }

        /// <summary>
        /// Keeps an entry unless it is a warning while warnings are hidden, or an error while
        /// errors are hidden; other severities and non-LogEntry items always pass. For example,
        /// with ShowErrors false an Error entry returns false, but a Warning entry still returns
        /// true while ShowWarnings is true.
        /// </summary>
        private bool FilterMessages(object entry)
        {
            if (entry is LogEntry logEntry)
            {
                switch (logEntry.Severity)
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
        }
    }
}
