/*
 * Code-behind for a window whose DataContext must be a SettingsViewModel. PasswordBox.Password
 * cannot be data-bound, so Loaded copies the SMTP and proxy passwords into the boxes, and two
 * handlers write each box's text back. Closing is refused while a test email is being sent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace Views
{
	/// <summary>
	/// Interaction logic for NotifyWindow.xaml
	/// </summary>
	[Guid("D0DF1F7D-F0CC-48EE-A696-D3DEA0BF03ED")]
	public sealed partial class NotifyWindow : Window
	{
		public NotifyWindow()
		{
			InitializeComponent();
		}

		SettingsViewModel ModelView { get => (SettingsViewModel)DataContext; }

		private void BtnChangePassword(object sender, RoutedEventArgs e)
		{
			ModelView.NotifySMTPPassword = ((PasswordBox)sender).Password;
		}

		private void BtnChangeProxyPassword(object sender, RoutedEventArgs e)
		{
			ModelView.ProxyPassword = ((PasswordBox)sender).Password;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			SmtpPasswordBox.Password = ModelView.NotifySMTPPassword;
			ProxyPasswordBox.Password = ModelView.ProxyPassword;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (ModelView.IsSendingTestEmail)
			{
				Notifier.Info("На этой вкладке не допускается отмена. Дождитесь завершения теста", false);

				// Cancelling keeps the window open, so the user has to close it again once the
				// test has finished.
				e.Cancel = true;
			}

		}
	}
}
