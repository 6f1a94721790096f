/*
 * Shows a dialog for editing a scheduled task definition through its view model, and closes with a
 * true result when that view model announces its OK click over the default messenger.
 */
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32.TaskScheduler;

namespace Views
{
    /// <summary>
    /// Interaction logic for CreateScheduledTask.xaml.
    /// </summary>
    public sealed partial class CreateScheduledTask : Window
    {
        public CreateScheduledTask(TaskDefinition taskDefinition)
        {
            InitializeComponent();
            DataContext = new CreateScheduledTaskViewModel(taskDefinition);
            RegisterMessages();
        }

        private void RegisterMessages()
        {
            //Register to the OK clicked event
            Messenger.Default.Register(this, (NotificationMessage message) =>
            {
                // Only notifications sent by this window's own view model count, so messages from
                // other dialogs are ignored.
                if (message.Sender != DataContext)
                {
                    return;
                }

                if (message.Notification == @"OK Clicked")
                {
                    DialogResult = true;
                }
            });
        }
    }
}
