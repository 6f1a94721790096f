/*
 * Opens the application's modal dialogs, each owned by the main window, and refreshes dependent
 * bindings after they close. Scheduler, Import and Compare check the license first and return
 * silently when it fails. Import and the error log set flags for the time the dialog is open and
 * clear them in finally blocks.
 */
using System;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;

namespace Views;

public sealed partial class MainViewModel
{
    /// <summary>
    /// True while the error log dialog is open. ShowErrorNotification checks it so a second prompt
    /// does not open over the log.
    /// </summary>
    private bool isShowingErrorLog;

    /// <summary>
    /// Resolved from the service provider on every access and may be null. Callers use ?. and treat
    /// a null result as "no answer".
    /// </summary>
    public static DialogService? Dialogs => ServiceHost.Instance.Services.GetService<DialogService>();

    private static void Scheduler()
    {
        if (!EnsureFeatureLicensed("Scheduler"))
            return;

        var dlg = new SchedulerWindow { Owner = Application.Current.MainWindow };
        dlg.ShowDialog();
    }

    private static void ExportCsv()
    {
        var dialog = new ExportWindow
        {
            Owner = Application.Current.MainWindow
        };

        _ = dialog.ShowDialog();
    }

    /// <summary>
    /// Counts are recomputed as a results change only when the dialog returns true. IsImporting is
    /// cleared in finally even if the dialog throws, and IsNotRunning is raised on both sides.
    /// </summary>
    private void Import()
    {
        if (!EnsureFeatureLicensed("Import"))
            return;

        try
        {
            IsImporting = true;
            OnPropertyChanged(nameof(IsNotRunning));

            var dialog = new ImportDialog
            {
                Owner = Application.Current.MainWindow
            };

            var result = dialog.ShowDialog() is true;
            if (result)
            {
                UpdateDataCounts(false, true, true);
            }
        }
        finally
        {
            IsImporting = false;
            OnPropertyChanged(nameof(IsNotRunning));
        }
    }

    private static void Compare()
    {
        if (!EnsureFeatureLicensed("Compare"))
            return;

        var dialog = new CompareDialog
        {
            Owner = Application.Current.MainWindow,
        };

        dialog.ShowDialog();
    }

    /// <summary>
    /// Theme dictionaries are reloaded only when the options dialog returns true.
    /// </summary>
    public static void ShowGlobalOptions()
    {
        var dlg = new SmtpSettingsWindow { Owner = Application.Current.MainWindow };

        if (dlg.ShowDialog() is true)
        {
            ThemeSettings.RefreshMergedDictionaries();
        }
    }

    public void ShowErrorLog()
    {
        try
        {
            isShowingErrorLog = true;
            var dlg = new GridViewPage { Owner = Application.Current.MainWindow };
            dlg.ShowDialog();
        }
        finally
        {
            isShowingErrorLog = false;
        }
    }

    public static void CancelAnalysis()
    {
        AnalysisRunner.Instance.StopAnalysis();
    }

    /// <summary>
    /// Asks before discarding unsaved changes only in an interactive session with no startup
    /// project and no command-line run. A cancel aborts, while a null dialog service lets the
    /// editor open.
    /// </summary>
    public void RequestNewProject()
    {
        if (Environment.UserInteractive && !StartupState.Instance.HasStartupProject && !StartupState.Instance.IsCommandLineRun && Project.Instance.IsDirty)
        {
            if (Dialogs?.ShowOkCancel(DialogStrings.UnsavedChangesProceedConfirm, null) == false)
                return;
        }

        ShowProjectEditor(true, null);
    }

    public void EditDefaultProject()
    {
        EditProject("Filters");
    }

    public void EditProject(string? tabIndex)
    {
        ShowProjectEditor(false, tabIndex);
    }

    /// <summary>
    /// Bindings that read project state are refreshed after any dialog result, and the counts are
    /// recomputed. Theme dictionaries are reloaded only on a true result.
    /// </summary>
    public bool? ShowProjectEditor(bool isNewProject, string? tabIndex)
    {
        var result = new ProjectSettingsWindow(isNewProject, tabIndex, null) { Owner = Application.Current.MainWindow }.ShowDialog();

        OnPropertyChanged(nameof(IsNotRunning));
        OnPropertyChanged(nameof(WindowTitle));
        OnPropertyChanged(nameof(IsProjectFilterEngaged));
        OnPropertyChanged(nameof(IsAnyFilterEngaged));
        OnPropertyChanged(nameof(IsProjectDirty));
        OnPropertyChanged(nameof(IsProjectDirtyAndIdle));
        RaiseStatePropertiesChanged(true);

        if (result is true)
        {
            ThemeSettings.RefreshMergedDictionaries();
        }

        return result;
    }

    public static void About()
    {
        var dlg = new AboutView { Owner = Application.Current.MainWindow };

        dlg.ShowDialog();
    }

    public static void Diagnostics()
    {
        var dlg = new DiagnosticsWindow { Owner = Application.Current.MainWindow };

        dlg.ShowDialog();
    }

    public void ShowLicense()
    {
        ShowLicenseWindow(Application.Current.MainWindow, false);
    }

    /// <summary>
    /// Hides the update banner before the window opens. The title and trial-offer visibility are
    /// refreshed only when the window returns true.
    /// </summary>
    public void ShowLicenseWindow(Window owner, bool fromStartup)
    {
        if (IsNewVersionAvailable)
            IsNewVersionAvailable = false;

        var dlg = new UpdateWindow(fromStartup) { Owner = owner };
        if (dlg.ShowDialog() is true)
        {
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(TrialOfferVisibility));
        }
    }
}
