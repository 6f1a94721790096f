/*
 * Receives messenger messages and runs the scan lifecycle. StartScan resets the other views
 * through messages, installs the project filter and starts AnalysisRunner. Its continuation runs
 * on the UI synchronization context and calls CompleteScan. CompleteScan stops the progress timer,
 * refreshes the counts, hands a non-cancelled result to the coordinator and may offer the error
 * log.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Ookii.Dialogs.Wpf;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;

namespace Views;

public sealed partial class MainViewModel
{
    private void OnNavigationMessage(object recipient, NavigationMessage message)
    {
        RaiseViewSelectionChanged();
    }

    /// <summary>
    /// Command strings not listed here are ignored.
    /// </summary>
    private void OnCommandMessage(object recipient, CommandMessage message)
    {
        switch (message.Command)
        {
            case "EditPostScanFilters":
                HandleCommandEditFilter();
                break;
            case "ClearAppliedFilters":
                HandleClearAppliedFilters();
                break;
            case "ApplyCurrentFilter":
                ApplyCurrentFilter();
                break;
            case "LicenseChanged":
                OnPropertyChanged(nameof(WindowTitle));
                OnPropertyChanged(nameof(TrialOfferVisibility));
                break;
            case "ShowLicense":
                ShowLicense();
                break;
        }
    }

    private void NodeSelectedMessageHandler(object recipient, FolderSelectionMessage message)
    {
        // Not awaited: the handler starts an async void method and returns at once.
        ShowTreeMapAndListSelectedFolderAsync(message.SelectedFolder);
    }

    private void OnFolderNodesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // HasData is re-raised only for Add or Reset actions on the root folder collection.
        if (e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Reset)
            OnPropertyChanged(nameof(HasData));
    }

    private void Exit()
    {
        WeakReferenceMessenger.Default.Send(new CommandMessage(this, "Exit"));
    }

    /// <summary>
    /// With no active folders, an Exception is sent through the messenger instead of starting a
    /// scan. The message tells apart "no folders defined" from "no folders enabled".
    /// </summary>
    private void RunScan()
    {
        if (Project.Instance.ActiveFolderCount == 0)
        {
            var message = Project.Instance.Folders.Count == 0 ? ValidationStrings.NoFoldersDefined : ValidationStrings.NoFoldersEnabled;
            WeakReferenceMessenger.Default.Send(new Exception(message));
            return;
        }

        StartScan(true);
    }

    /// <summary>
    /// Other views are reset and the post-scan filter cleared before the project filter is
    /// installed. The project filter is set only when it is enabled, otherwise null is passed.
    /// </summary>
    public void StartScan(bool interactive)
    {
        WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ResetNavigation"));
        WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ClearErrorLog"));
        WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ScanStarting"));
        WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ResetScanResult"));

        ReportContext.Instance.ClearPostScanFilter();
        ReportContext.Instance.SetProjectFilter(Project.Instance.ProjectFilterEnabled ? Project.Instance.ScanFilterRuleGroup : null);

        // Captured before the scan starts, so CompleteScan uses the mode that was in effect when
        // this scan began.
        var wasInStartupMode = StartupState.Instance.IsCommandLineRun;

        // TaskScheduler.FromCurrentSynchronizationContext requires StartScan to be called on the
        // UI thread. The continuation then runs there, logs the base exception of a faulted scan
        // and still completes it.
        AnalysisRunner.Instance.StartAnalysis(Project.Instance, ReportContext.Instance, interactive)
            .ContinueWith(t =>
            {
                if (t.Exception is not null)
                    Logger.Instance.AddError(t.Exception.GetBaseException(), string.Empty);
                CompleteScan(wasInStartupMode);
            }, TaskScheduler.FromCurrentSynchronizationContext());

        // A command-line run skips the immediate recount and the progress timer.
        if (!wasInStartupMode)
        {
            UpdateDataCounts(true, false, true);
            scanProgressUpdatedTimer.Start();
        }
    }

    private void CompleteScan(bool wasInStartupMode)
    {
        try
        {
            scanProgressUpdatedTimer.Stop();

            if (!wasInStartupMode)
            {
                UpdateDataCounts(false, true, true);
                WeakReferenceMessenger.Default.Send(new CommandMessage(this, "ScanCompleted"));
            }

            // A cancelled scan is not passed to the coordinator, and it produces no error prompt.
            if (!AnalysisRunner.Instance.CancelWasRequested)
                GetScanCoordinator().Process(true);

            if (Environment.UserInteractive && !wasInStartupMode && !AnalysisRunner.Instance.CancelWasRequested && Logger.Instance.HasErrors())
            {
                ShowErrorNotification();
            }
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            Logger.Instance.AddError(e, string.Empty);
        }
    }

    /// <summary>
    /// Returns early while the log is already open, when the user has turned the prompt off, or
    /// when the main window is missing or not loaded. Yes opens the log. Ticking the verification
    /// box saves the opt-out whichever button was pressed.
    /// </summary>
    private void ShowErrorNotification()
    {
        if (isShowingErrorLog)
            return;

        if (!SettingsStore2.DisplayLogOnComplete)
            return;

        if (IsShuttingDown || Application.Current.MainWindow is null || !Application.Current.MainWindow.IsLoaded)
            return;

        using var dialog = new TaskDialog
        {
            Width = 250,
            CenterParent = true,
            WindowTitle = DialogStrings.ErrorNotificationTitle,
            Content = DialogStrings.ErrorNotificationContent,
            MainIcon = TaskDialogIcon.Warning,
            VerificationText = DialogStrings.ErrorNotificationVerification,
        };

        var yesButton = new TaskDialogButton(ButtonType.Yes);
        dialog.Buttons.Add(yesButton);
        dialog.Buttons.Add(new TaskDialogButton(ButtonType.No));

        if (dialog.ShowDialog(Application.Current.MainWindow) == yesButton)
        {
            ShowErrorLog();
        }

        if (dialog.IsVerificationChecked)
        {
            SettingsStore2.DisplayLogOnComplete = false;
        }
    }
}
