/*
 * Dialog for editing a scheduled task definition through a TaskDefinitionViewModel. It listens for
 * notification messages on the default weak messenger and unregisters when closed.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Toolkit.Mvvm.Messaging.Messages;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Windows;

namespace Permissions.Views
{
    public sealed partial class UpdateScheduler : Window
    {
        public UpdateScheduler(TaskDefinition td)
        {
            this.InitializeComponent();
            DataContext = new TaskDefinitionViewModel(td);
            Subscribe();
        }
        private void Subscribe()
        {
            WeakReferenceMessenger.Default.Register<NotificationMessage>(this, OnMessage);
        }
        private void OnMessage(object recipient, NotificationMessage message)
        {
            // Every recipient registered for NotificationMessage receives it, so messages from
            // other senders are ignored.
            if (message.Sender != DataContext) return;
            // Only "UpdateScheduler.Schedule" sets DialogResult to true, which closes a modally
            // shown dialog.
            DialogResult = message.Notification == "UpdateScheduler.Schedule" ? true : DialogResult;
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }
    }
}
