/*
 * Shows a task editing dialog driven by messages: the constructor builds the view model from its
 * arguments, then registers handlers that set the dialog result or show error text, and closing
 * the window removes them.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32.TaskScheduler;
using System.Windows;

namespace Views;

public sealed partial class TaskDialogView : ChromeWindow
{
    public TaskDialogView(TaskDefinition? td, string account, string output)
    {
        InitializeComponent();

        DataContext = new TaskEditViewModel(td, account, output);

        RegisterForCloseMessage();
    }

    public string TaskName => ((TaskEditViewModel)DataContext).TaskName;

    private void RegisterForCloseMessage()
    {
        WeakReferenceMessenger.Default.Register<TaggedValue>(this, delegate (object _, TaggedValue message)
        {
            // The messenger is shared, so messages whose payload is another dialog's view model
            // are ignored.
            if (message.GetPayload() != DataContext)
            {
                return;
            }

            bool? dialogResult;
            // Only the tag from this resource id forces a true result; any other tag keeps the
            // current one.
            if (message.Tag == ResourceStringLoader.GetString(401198786))
            {
                dialogResult = true;
            }
            else
            {
                dialogResult = DialogResult;
            }

            DialogResult = dialogResult;
        });

        // The view model sends a schedule it cannot build as a text message; the dialog shows it
        // and stays open.
        WeakReferenceMessenger.Default.Register<string>(this, (_, error) => DialogService.ShowError(error, this));
    }

    private void Window_Closed(object sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }
}
