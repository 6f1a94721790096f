/*
 * Code-behind that keeps a password box and the SettingsViewModel's ProxyPassword in step, copying
 * the stored value into the box when the control loads and each edit back out.
 */
namespace Views {
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Controls;
    
    
    public sealed partial class ProxyPasswordView : System.Windows.Controls.UserControl {
        
        public ProxyPasswordView() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Assumes the DataContext is a SettingsViewModel, so any other type makes this cast throw.
        /// </summary>
        private SettingsViewModel GetViewModel() {
            return ((SettingsViewModel)(this.DataContext));
        }
        
        private void OnPasswordChanged(object sender, System.Windows.RoutedEventArgs args) {
            this.GetViewModel().ProxyPassword = ((Telerik.Windows.Controls.RadPasswordBox)(sender)).Password;
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args) {
            this.passwordBox.Password = this.GetViewModel().ProxyPassword;
        }
    }
}
