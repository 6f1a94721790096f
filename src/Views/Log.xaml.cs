/*
 * Backs the event log window by showing the logger's shared entries through a filtered collection
 * view, along with commands bound by the UI. Two flags control whether errors and warnings are
 * visible. Changing either one runs Refresh, which re-applies the filter, broadcasts a message and
 * raises change notification for LogEntries. Saving writes the log to a CSV picked in a dialog.
 * Copy commands put the selected entry's details or its related paths on the clipboard.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Strings;
using PermissionsReporter.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using static PermissionsReporter.Core.Utility.LanguageUtils;
using static PermissionsReporter.Core.Logging.LogEntry;

namespace Views;

public sealed class EventLogViewModel : ViewModelBase
{
    /// <summary>
    /// Shared by all instances for the process lifetime. It is the 1-based index into the dialog
    /// filter, where 1 is per-entry output and 2 is per-occurrence output.
    /// </summary>
    private static int saveFileFilterIndex = 1;
   
    private RelayCommand refreshCommand;
    private RelayCommand saveLogCommand;
    private RelayCommand helpCommand;
    private RelayCommand showErrorsCommand;
    private RelayCommand showWarningsCommand;
    private RelayCommand copyErrorDetailsCommand;
    private RelayCommand copyAllPathsCommand;
    private LogEntry selectedLogEntry;
    private bool showErrors;
    private bool showWarnings;

    public EventLogViewModel()
    {
        // The backing fields start false, so these assignments pass the equality guard and each
        // one calls Refresh during construction.
        ShowErrors = true;
        ShowWarnings = true;

        RefreshCommand = new RelayCommand(Refresh);

        SaveLogCommand = new RelayCommand(static () =>
        {
            var dialog = new SaveFileDialog
            {
                FileName = LogStrings.DefaultExportFileName,
                DefaultExt = ".csv",
                Filter =
                    $"{LogStrings.SaveCsvPerEntryFileType}|*.csv|{LogStrings.SaveCsvPerOccurrenceFileType}|*.csv",
                FilterIndex = saveFileFilterIndex
            };
            
            var result = dialog.ShowDialog();

            // A cancelled dialog or an empty file name returns early, and the remembered filter
            // index is left unchanged.
            if (!result.GetValueOrDefault() || string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }

            saveFileFilterIndex = dialog.FilterIndex;

            try
            {
                // Only the second filter entry, index 2, selects per-occurrence output. Any other
                // index writes one row per entry.
                Logger.Instance.SaveLog(dialog.FileName, dialog.FilterIndex == 2);
                // GetService returns null when no dialog service is registered, and in that case
                // the confirmation is skipped.
                AppHost.GetCurrent().GetServiceProvider().GetService<IDialogService>()
                    ?.ShowMessage(string.Format(DialogStrings.EventLogSaved, dialog.FileName), null);
            }
            catch (Exception exception)
            {
                // Save failures go out as an Exception message on the weak-reference messenger
                // instead of escaping the command.
                WeakReferenceMessenger.Default.Send(exception);
            }
        });

        HelpCommand = new RelayCommand(static () => global::HelpLauncher.OpenHelpLink("IdDataError"));

        ShowErrorsCommand = new RelayCommand(() => ShowErrors = !ShowErrors);
        ShowWarningsCommand = new RelayCommand(() => ShowWarnings = !ShowWarnings);

        CopyErrorDetailsCommand = new RelayCommand(() => {
            if (SelectedLogEntry != null)
            {
                IgnoreErrors(() => { Clipboard.SetText(SelectedLogEntry.GetClipboardString()); });
            }
        });

        CopyAllPathsCommand = new RelayCommand(() =>
        {
            // The selection is read once, so the null check and the path lookup both use the same
            // entry even if the selection changes.
            var entry = SelectedLogEntry;

            if (entry is null)
                return;

            var paths = BuildPathsText(Logger.Instance.GetAllRelatedPaths(entry), entry.UnrecordedPathCount);

            // The text is empty only when there are no related paths and the unrecorded count is
            // 0; then the clipboard is left untouched.
            if (paths.Length == 0)
                return;

            IgnoreErrors(() => Clipboard.SetText(paths));
        });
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

    public RelayCommand CopyAllPathsCommand
    {
        get => copyAllPathsCommand;
        set => copyAllPathsCommand = value;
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

    public ICollectionView LogEntries
    {
        get
        {
            // The default view for the logger's collection is shared. Each read installs a fresh
            // filter on it, and that filter reads the current flags whenever it runs.
            var view = CollectionViewSource.GetDefaultView(Logger.Instance.LogEntries);

            view.Filter = item =>
            {
                if (item is not LogEntry entry)
                {
                    // Items that are not LogEntry objects are always shown.
                    return true;
                }

                // Severities other than Error and Warning are never hidden.
                return entry.Severity switch
                {
                    ErrorSeverity.Error => ShowErrors,
                    ErrorSeverity.Warning => ShowWarnings,
                    _ => true
                };
            };
            
            return view;
        }
    }

    public string WindowTitle =>
        string.Format(CultureInfo.CurrentCulture, LogStrings.EventLogWindowTitleFormat, Logger.Instance.LogEntries.Count);

    /// <summary>
    /// This counts across all entries, not the filtered view, and is recomputed on every read.
    /// </summary>
    public int WarningCount => Logger.Instance.LogEntries.Count(static e => e.Severity == ErrorSeverity.Warning);

    public int ErrorCount => Logger.Instance.LogEntries.Count(static e => e.Severity == ErrorSeverity.Error);

    public bool ShowErrors
    {
        get => showErrors;

        set
        {
            // Skipping unchanged values avoids redundant refreshes and notifications.
            if (showErrors == value)
            {
                return;
            }
            
            showErrors = value;
            OnPropertyChanged(nameof(ShowErrors));
            Refresh();
        }
    }

    public bool ShowWarnings
    {
        get => showWarnings;

        set
        {
            if (showWarnings == value)
            {
                return;
            }
            
            showWarnings = value;
            OnPropertyChanged(nameof(ShowWarnings));
            Refresh();
        }
    }

    /// <summary>
    /// Example: paths "a" and "b" with an unrecorded count of 3 give three lines: "a", "b", then
    /// the formatted not-recorded note with 3. No paths and a count of 0 give an empty string.
    /// </summary>
    public static string BuildPathsText(IReadOnlyList<string> paths, int unrecordedPathCount)
    {
        var stringBuilder = new StringBuilder();

        foreach (var path in paths)
        {
            stringBuilder.AppendLine(path);
        }

        if (unrecordedPathCount > 0)
        {
            stringBuilder.AppendLine(
                string.Format(CultureInfo.CurrentCulture, PermissionsReporter.Core.Strings.CoreCommonStrings.LogPathsNotRecordedFormat,
                    unrecordedPathCount));
        }

        return stringBuilder.ToString();
    }

    private void Refresh()
    {
        // The view is re-filtered first, then an empty TaggedValue is broadcast. Last, LogEntries
        // is raised so bindings read the property again.
        LogEntries.Refresh();
        WeakReferenceMessenger.Default.Send(new TaggedValue(string.Empty));
        OnPropertyChanged(nameof(LogEntries));
    }
}
