/*
 * Code-behind for an export window that reacts to messages from its view model: a close request
 * shuts the window, and an export-completed notice may ask whether to open the export location and
 * replies with the answer. Both handlers act only on messages whose sender is the current
 * DataContext. Closing during an export is cancelled, settings are saved on each close attempt,
 * and all messenger registrations are dropped once the window has closed.
 */
using System;
using System.Windows;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Mvvm.Messaging;
using Ookii.Dialogs.Wpf;
using PermissionsReporter.Core.Utility;

namespace Permissions.Views;

public sealed partial class ExportWindow
{
    public ExportWindow()
    {
        InitializeComponent();
        SourceInitialized += LogEventViewer_SourceInitialized;
        WeakReferenceMessenger.Default.Register<NotificationMessage>(this, RegisterCloseMessage);
        WeakReferenceMessenger.Default.Register<ExportCompletedMessage>(this, RegisterConfirmationMessage);
    }

    // ReSharper disable once UnusedParameter.Local
    private void LogEventViewer_SourceInitialized(object sender, EventArgs e)
    {
        InvalidateMeasure();
    }

    private void RegisterCloseMessage(object sender, NotificationMessage message)
    {
        // Reference comparison: messages sent by any other view model are ignored.
        if (message.Sender != DataContext) return;

        if (message.Notification.ToLower() == "close")
        {
            LanguageUtils.IgnoreErrors(new Action(Close));
        }
    }

    private void RegisterConfirmationMessage(object sender, ExportCompletedMessage message)
    {
        // ReSharper disable once PossibleUnintendedReferenceComparison
        if (message.Sender != DataContext) return;

        if (message.Action.ToLower() == "confirmexportcsv" && ViewModel.PromptOpenExportFile)
        {
            using var td = new TaskDialog
            {
                Width = 250,
                CenterParent = true,
                WindowTitle = "Open Export Location",
                MainInstruction = "Export Completed",
                Content = "Would you like to open the export location?",
                MainIcon = TaskDialogIcon.Information,
                VerificationText = "Do not show this dialog again"
            };
            var yesButton = new TaskDialogButton(ButtonType.Yes);
            td.Buttons.Add(yesButton);
            td.Buttons.Add(new TaskDialogButton(ButtonType.No));
            var btn = td.ShowDialog(this);
            // Ticking the verification box turns the prompt off for later exports.
            ViewModel.PromptOpenExportFile = !td.IsVerificationChecked;
            // Replies true only when Yes was chosen; no reply is sent when the prompt is disabled
            // or the action differs.
            message.Reply(btn == yesButton);
        }
    }


    private ExportViewModel ViewModel => (ExportViewModel)DataContext;

    private void BaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Check if the export has completed, if not cancel the window closing
        if (ViewModel.IsExporting)
        {
            ViewModel.ReloadExporter();
            // The exporter is reloaded before cancelling, and the settings save below still runs.
            e.Cancel = true;
        }

        ViewModel.SaveDefaultConfigSafely();
    }

    private void BaseWindow_Closed(object sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }
}
