/*
 * Keeps a Telerik password box and the SmtpViewModel's NotifySMTPPassword in step by hand: the box
 * is filled from the view model on load, and every change is written back. DataContext must be an
 * SmtpViewModel.
 */
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ManageGmail.xaml
    /// </summary>
    public partial class SmtpPasswordView : UserControl
    {
        public SmtpPasswordView()
        {
            InitializeComponent();
        }
        private SmtpViewModel GetViewModel()
        {
            return (SmtpViewModel)DataContext;
        }
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.passwordBox.Password = GetViewModel().NotifySMTPPassword;
        }

        private void NotifySMTPPsw_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Casting sender means this handler works only when it is attached to a
            // RadPasswordBox.
            GetViewModel().NotifySMTPPassword = ((Telerik.Windows.Controls.RadPasswordBox)sender).Password;
        }
    }
}
