/*
 * Shows a dialog backed by DialogViewModel and closes it with a true result when its own view
 * model sends the approve-user notification through the shared MvvmLight messenger.
 */
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using PermissionsReporter.Core;
using PermissionsReporter.Core.Remediation;

namespace Views
{
    /// <summary>
    /// Interaction logic for NotificationDialog.xaml
    /// </summary>
    public sealed partial class NotificationDialog : Window
    {
        public NotificationDialog(bool option = false)
        {
            InitializeComponent();
            Messenger.Default.Register<NotificationMessage>(this, ViewModel_ApproveUser, false);
            DataContext = new DialogViewModel(option);
        }

        #region Messaging

        private void ViewModel_ApproveUser(NotificationMessage obj)
        {
            // Messenger.Default is shared by every dialog instance, so notifications from other
            // view models are ignored.
            if (obj.Sender != DataContext)
                return;

            // Setting DialogResult closes the modally shown window, so ShowDialog returns true.
            if (obj.Notification == Messages.RemediationApproveUser)
                DialogResult = true;
        }

        #endregion
    }
}
