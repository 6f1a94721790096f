/*
 * Handles closing and export completion for the main window, whose data context is a
 * MainWindowViewModel. Two messenger handlers are registered at construction and removed after the
 * window closes. Both ignore messages not tied to this window's view model. Closing during an
 * export cancels the export and keeps the window open. A completed export may prompt to open the
 * spreadsheet, with the choice sent back as the message reply.
 */
namespace Views;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Ookii.Dialogs.Wpf;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.Utility;
using Telerik.Windows.Controls;

/// <summary>
/// Main Window Interaction logic
/// </summary>
#pragma warning disable CA1515
public sealed partial class MainWindow
{
    public MainWindow()
    {
        this.InitializeComponent();

        // Forces a re-measure once the native window handle exists.
        this.SourceInitialized += this.OnWindowSourceInitialized;

        WeakReferenceMessenger.Default.Register<CloseRequestMessage>(this, this.OnCloseRequested);
        WeakReferenceMessenger.Default.Register<ExportCompletedMessage>(this, this.OnExportCompleted);
    }

    private MainWindowViewModel GetViewModel()
    {
        // A null data context casts to null and fails at the caller's first member access; any
        // other type throws InvalidCastException.
        return (MainWindowViewModel)this.DataContext;
    }

    private void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        if (this.GetViewModel().IsExporting)
        {
            this.GetViewModel().CancelExport();
            // The window stays open, so a further close attempt is needed.
            e.Cancel = true;
        }

        // Runs on every closing attempt, including one cancelled above.
        this.GetViewModel().SaveDefaultConfigSafely();
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        // Unregister from the message system
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    private void OnWindowSourceInitialized(object? sender, EventArgs e)
    {
        this.InvalidateMeasure();
    }

    private void OnCloseRequested(object sender, CloseRequestMessage e)
    {
        // Reference comparison skips close requests aimed at another view model.
        if (e.Recipient != this.DataContext)
        {
            return;
        }

        if (e.MessageName.ToLower() == "qdbdh7")
        {
            LanguageUtils.IgnoreErrors(this.Close);
        }
    }

    private void OnExportCompleted(object sender, ExportCompletedMessage e)
    {
        if (e.Sender != this.DataContext)
        {
            return;
        }

        if (e.MessageName.ToLower() == "open_export_file" && this.GetViewModel().PromptOpenExportFile && !this.GetViewModel().IsCancelled)
        {
            // Ask the user if they want to open the export file
            using var dialog = new TaskDialog
            {
                Width = 250,
                CenterParent = true,
                WindowTitle = "Permissions Reporter",
                MainInstruction = "Export Complete",
                Content = "Would you like to open the live spreadsheet file now?",
                MainIcon = TaskDialogIcon.Information,
                VerificationText = "Do not show me this prompt again",
            };

            var yesButton = new TaskDialogButton(ButtonType.Yes);
            dialog.Buttons.Add(yesButton);
            dialog.Buttons.Add(new TaskDialogButton(ButtonType.No));
            var result = dialog.ShowDialog(this);
            // A checked box turns future prompts off; a clear one keeps them on.
            this.GetViewModel().PromptOpenExportFile = !dialog.IsVerificationChecked;

            // Replies true only when Yes was chosen; any other result replies false.
            e.Reply(result == yesButton);
        }
    }
}
#pragma warning restore CA1515
