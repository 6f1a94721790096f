/*
 * Keeps the SMTP password box in step with ApplicationSettingsViewModel.NotifySMTPPassword by
 * hand: the stored value is copied in when the control loads, and every change is written straight
 * back. DataContext must be that view model.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views
{
	public sealed partial class SmtpPasswordView : global::System.Windows.Controls.UserControl
	{
		public SmtpPasswordView()
		{
			this.InitializeComponent();
		}

		private ApplicationSettingsViewModel GetViewModel()
		{
			return (ApplicationSettingsViewModel)base.DataContext;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.passwordBox.Password = this.GetViewModel().NotifySMTPPassword;
		}

		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			this.GetViewModel().NotifySMTPPassword = ((RadPasswordBox)sender).Password;
		}
	}
}
