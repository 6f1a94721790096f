/*
 * Code-behind for the SMTP and proxy settings window, whose DataContext must be an
 * SmtpSettingsViewModel. The passwords are moved by hand: the PasswordChanged handlers copy what
 * is typed into the view model, and Window_Loaded copies the stored values back into the two
 * boxes. Closing is refused while a test email is still being sent.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using Telerik.Windows.Controls;

namespace Permissions.Views
{
    [Guid("D0DF1F7D-F0CC-48EE-A696-D3DEA0BF03ED")]
    public sealed partial class SmtpSettingsWindow : Window
    {
        public SmtpSettingsWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The cast runs on every access, so a DataContext of another type throws
        /// InvalidCastException.
        /// </summary>
        SmtpSettingsViewModel viewModel => (SmtpSettingsViewModel)DataContext;

        private void SMTPPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.NotifySMTPPassword = ((RadPasswordBox)sender).Password;
        }

        private void ProxyPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.ProxyPassword = ((RadPasswordBox)sender).Password;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SmtpPasswordBox.Password = (viewModel.NotifySMTPPassword);
            ProxyPasswordBox.Password = (viewModel.ProxyPassword);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (viewModel.IsSendingTestEmail)
            {
                Dialogs2.ShowError("SettingsWindow.Notification.TestEmail.Sending", this);
                // Cancelling keeps the window open, so the view model stays in place until the
                // send finishes.
                e.Cancel = true;
            }
        }
    }
}
