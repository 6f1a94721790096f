/*
 * Dialog wrapping a TaskDefinition in a TaskDefinitionViewModel that serves as its DataContext. It
 * listens for DialogCloseMessage from that view model and unsubscribes when closed.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32.TaskScheduler;
using System;

namespace Views
{
    public sealed partial class TaskDefinitionDialog : ViewBase
    {
        public TaskDefinitionDialog(TaskDefinition taskDefinition)
        {
            InitializeComponent();
            DataContext = new TaskDefinitionViewModel(taskDefinition);
            RegisterMessages();
        }

        private void RegisterMessages()
        {
            WeakReferenceMessenger.Default.Register<DialogCloseMessage>(this, (r, m) =>
            {
                if (m.GetSender() != DataContext)
                {
                    return;
                }

                // Only one looked-up property name sets DialogResult to true; any other name
                // writes back the current value unchanged.
                DialogResult = m.PropertyName == StringLookup.Get(-492075922) ? true : DialogResult;
            });
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Drops the subscription made in RegisterMessages.
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }
    }
}
