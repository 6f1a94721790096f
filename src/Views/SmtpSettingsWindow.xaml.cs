/*
 * SMTP settings dialog over an ApplicationSettingsViewModel. It refuses to close while a test
 * email is being sent and shows a wait notice instead, so the user must close again after the send
 * finishes.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using PermissionsReporter.Strings;

namespace Views
{
	[Guid("D0DF1F7D-F0CC-48EE-A696-D3DEA0BF03ED")]
	public sealed partial class SmtpSettingsWindow : DialogWindowBase
	{
		public SmtpSettingsWindow()
		{
			this.InitializeComponent();
		}

		private ApplicationSettingsViewModel GetViewModel()
		{
			return (ApplicationSettingsViewModel)base.DataContext;
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			if (this.GetViewModel().IsSendingTestEmail)
			{
				ErrorFallback.ShowInformationDialog(DialogStrings.WaitForEmailTest, this);
				e.Cancel = true;
			}
		}
	}
}
