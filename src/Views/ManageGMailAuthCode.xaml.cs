/*
 * A credentials dialog that prefills the current Windows user and checks the entered user name,
 * password and confirmation when OK is clicked. The trimmed values are stored in fields that
 * callers read through GetUserName and GetPassword after the dialog closes. DialogResult becomes
 * true only when every check passes. Each failed check shows an error and leaves the dialog open.
 */
using System.Windows;
using System.Windows.Controls;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.Settings;

namespace Views
{
    /// <summary>
    /// Interaction logic for ManageGMailAuthCode.xaml
    /// </summary>
    public partial class CredentialsDialog : ChromeWindow
    {
        private string userName = string.Empty;
        private string password = string.Empty;

        public CredentialsDialog()
        {
            this.InitializeComponent();
        }

        public string GetUserName()
        {
            return this.userName;
        }

        public void SetUserName(string value)
        {
            this.userName = value;
        }

        public string GetPassword()
        {
            return this.password;
        }

        public void SetPassword(string value)
        {
            this.password = value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When UserDomainName is empty, only UserName is used; otherwise the domain and user
            // are joined with a lookup separator.
            this.domainUserTextBox.Text = (!string.IsNullOrEmpty(System.Environment.UserDomainName)) ? System.Environment.UserDomainName + StringLookup.chd(-492106305) + System.Environment.UserName : System.Environment.UserName;
            // Focus goes to the password box because the user name is already filled in.
            this.passwordBox.Focus();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The values are stored before they are validated, so after a failed attempt the
            // getters return the rejected input.
            SetUserName(this.domainUserTextBox.Text.Trim());
            SetPassword(this.passwordBox.Password.Trim());
            string confirmPassword = this.confirmPasswordBox.Password.Trim();

            if (string.IsNullOrEmpty(GetUserName()))
            {
                DialogService.ShowError(StringLookup.chd(-492069887), this);
                return;
            }

            if (string.IsNullOrEmpty(GetPassword()))
            {
                DialogService.ShowError(StringLookup.chd(-492069659), this);
                return;
            }

            // Both sides are trimmed before comparing, so "abc " and "abc" count as a match.
            if (GetPassword() != confirmPassword)
            {
                DialogService.ShowError(StringLookup.chd(-492070079), this);
                return;
            }

            this.DialogResult = true;
        }
    }
}
