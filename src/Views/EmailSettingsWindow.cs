/*
 * Settings window that refuses to close while its view model reports that a test email is being
 * sent, and shows a warning instead.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Markup;

namespace Views
{
    [Guid("D0DF1F7D-F0CC-48EE-A696-D3DEA0BF03ED")]
    public sealed partial class EmailSettingsWindow : ReporterWindowBase, IComponentConnector
    {
        public EmailSettingsWindow()
        {
            InitializeComponent();
        }

        private EmailSettingsViewModel GetViewModel()
        {
            return (EmailSettingsViewModel)DataContext;
        }

        void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (GetViewModel().IsSendingTestEmail)
            {
                MessageDisplay.ShowWarning(@"Cancel the email send before closing.", this);
                // Setting Cancel keeps the window open until the user has cancelled the send.
                e.Cancel = true;
            }
        }

    }
}
