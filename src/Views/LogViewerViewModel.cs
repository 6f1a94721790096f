/*
 * Shows the shared logger's entries in a log window as a filtered collection view, with commands
 * to refresh, save to CSV, open help, toggle error and warning visibility, and copy the selected
 * entry. Changing ShowErrors or ShowWarnings raises a change notification and calls
 * RefreshLogEntries. That method re-runs the filter callback over the view, broadcasts a
 * RefreshLog message and re-announces WindowTitle. The title and the counts are recomputed from
 * Logger.Instance on every read.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.ViewModel;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Views
{
    public sealed class LogViewerViewModel : ViewModelBase
    {
        private RelayCommand refreshCommand;
        private RelayCommand saveLogCommand;
        private RelayCommand helpCommand;
        private RelayCommand showErrorsCommand;
        private RelayCommand showWarningsCommand;
        private RelayCommand copyErrorDetailsCommand;

        private LogEntry selectedLogEntry;

        private bool showErrors;
        private bool showWarnings;

        public LogViewerViewModel()
        {
            // Both flags start false, so each of these assignments is a real change and already
            // runs RefreshLogEntries once, before any command exists.
            ShowErrors = true;
            ShowWarnings = true;

            RefreshCommand = new RelayCommand(RefreshLogEntries);
            SaveLogCommand = new RelayCommand(SaveLog);
            HelpCommand = new RelayCommand(() => HelpLauncher.ShowHelp("TroubleshootingPermissions.html"));
            ShowErrorsCommand = new RelayCommand(() => { ShowErrors = !ShowErrors; });
            ShowWarningsCommand = new RelayCommand(() => { ShowWarnings = !ShowWarnings; });
            CopyErrorDetailsCommand = new RelayCommand(CopyErrorDetails);
        }

        public RelayCommand RefreshCommand
        {
            get => refreshCommand;
            set => refreshCommand = value;
        }

        public RelayCommand SaveLogCommand
        {
            get => saveLogCommand;
            set => saveLogCommand = value;
        }

        public RelayCommand HelpCommand
        {
            get => helpCommand;
            set => helpCommand = value;
        }

        public RelayCommand ShowErrorsCommand
        {
            get => showErrorsCommand;
            set => showErrorsCommand = value;
        }

        public RelayCommand ShowWarningsCommand
        {
            get => showWarningsCommand;
            set => showWarningsCommand = value;
        }

        public RelayCommand CopyErrorDetailsCommand
        {
            get => copyErrorDetailsCommand;
            set => copyErrorDetailsCommand = value;
        }

        public LogEntry SelectedLogEntry
        {
            get => selectedLogEntry;

            set
            {
                selectedLogEntry = value;
                OnPropertyChanged(nameof(SelectedLogEntry));
            }
        }

        /// <summary>
        /// CollectionViewSource.GetDefaultView returns one shared view per source collection, so
        /// every read of this property reassigns the filter on that same view. Any other binding to
        /// the logger's default view sees the same filtering.
        /// </summary>
        public ICollectionView LogEntries
        {
            get
            {
                var defaultView = CollectionViewSource.GetDefaultView(Logger.Instance.LogEntries);
                defaultView.Filter = LogEntries_FilterCallback;

                return defaultView;
            }
        }

        /// <summary>
        /// Counts every entry, filtered or not. With 12 entries of which 4 are hidden, this still
        /// reads "Log (12 entries)".
        /// </summary>
        public string WindowTitle => $"Log ({Logger.Instance.LogEntries.Count} entries)";

        /// <summary>
        /// The count runs over the whole collection on each read. This class raises no change
        /// notification for it or for ErrorCount.
        /// </summary>
        public int WarningCount => Logger.Instance.LogEntries.Count(e => e.Severity == LogEntry.ErrorSeverity.Warning);

        public int ErrorCount => Logger.Instance.LogEntries.Count(e => e.Severity == LogEntry.ErrorSeverity.Error);

        public bool ShowErrors
        {
            get => showErrors;

            set
            {
                // The equality check skips the refresh and broadcast when the value is unchanged.
                if (showErrors != value)
                {
                    showErrors = value;
                    OnPropertyChanged(nameof(ShowErrors));
                    RefreshLogEntries();
                }
            }
        }

        public bool ShowWarnings
        {
            get => showWarnings;

            set
            {
                if (showWarnings != value)
                {
                    showWarnings = value;
                    OnPropertyChanged(nameof(ShowWarnings));
                    RefreshLogEntries();
                }
            }
        }

        public void CopyErrorDetails()
        {
            // Does nothing when no entry is selected. Otherwise the clipboard text comes from the
            // entry's GetClipboardString, and the call goes through LanguageUtils.IgnoreErrors.
            if (SelectedLogEntry is not null)
            {
                LanguageUtils.IgnoreErrors(() => Clipboard.SetText(SelectedLogEntry.GetClipboardString()));
            }
        }

        private void RefreshLogEntries()
        {
            LogEntries.Refresh();
            // MainWindow2's DialogCloseMessage handler has no case for RefreshLog, so that window
            // does not react to this message.
            WeakReferenceMessenger.Default.Send(new DialogCloseMessage(MessageTypes.RefreshLog));
            OnPropertyChanged(nameof(WindowTitle));
        }

        /// <summary>
        /// ShowDialog returns a nullable bool, so the "== true" test treats both cancel (false) and
        /// null as no save.
        /// </summary>
        private static void SaveLog()
        {
            var saveFileDialog = new SaveFileDialog
            {
                FileName = "PermissionsReporterLog",
                DefaultExt = "CSV",
                Filter = GlobalStrings.CsvFileFilter
            };

            if (saveFileDialog.ShowDialog() == true && !string.IsNullOrEmpty(saveFileDialog.FileName))
            {
                try
                {
                    Logger.Instance.SaveLog(saveFileDialog.FileName);

                    // If no NotificationService is registered, GetService returns null and the
                    // status text is skipped after a successful save.
                    var statusBar = ServiceLocator.GetInstance().GetServiceProvider().GetService<NotificationService>();
                    statusBar?.SetStatusBarText(string.Format(Loc.GetUiText("Status_LogSaved"), saveFileDialog.FileName), null);
                }
                catch (Exception ex)
                {
                    // Failures from saving or from the status update are broadcast as an Exception
                    // message. MainWindow2 either shows that message in a dialog or logs it.
                    WeakReferenceMessenger.Default.Send(ex);
                }
            }
        }

        /// <summary>
        /// Hides an entry only when its severity is Warning while ShowWarnings is off, or Error
        /// while ShowErrors is off. Every other severity, and any object that is not a LogEntry,
        /// stays visible. For example, with ShowWarnings false and ShowErrors true, warnings are
        /// hidden while errors and other entries remain.
        /// </summary>
        private bool LogEntries_FilterCallback(object date)
        {
            if (date is LogEntry entry)
            {
                switch (entry.Severity)
                {
                    case LogEntry.ErrorSeverity.Warning when !ShowWarnings:
                    case LogEntry.ErrorSeverity.Error when !ShowErrors:
                        return false;
                }
            }

            return true;
        }
    }
}
