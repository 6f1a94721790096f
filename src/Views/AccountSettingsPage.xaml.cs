using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views;
/// <summary>
/// SMTP password page, binding to <see cref="SettingsViewModel.NotifySMTPPassword"/> to populate the SMTP password field on load and write changes back to the view model.
/// </summary>
public sealed partial class SmtpPasswordView : UserControl
{
    /// <summary>
    /// Initializes the page and its bindings from XAML.
    /// </summary>
    public SmtpPasswordView() => InitializeComponent();
    /// <summary>
    /// Throws InvalidCastException if the DataContext is not a SettingsViewModel, and the callers
    /// then fail on a null DataContext.
    /// </summary>
    private SettingsViewModel GetViewModel() => (SettingsViewModel)DataContext;
    /// <summary>
    /// Fills the box from the view model once the control is loaded, so the DataContext must be set
    /// before Loaded fires.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e) => PasswordBox.Password = GetViewModel().NotifySMTPPassword;
    /// <summary>
    /// Writes back on every keystroke, so the view model always holds the box's current text.
    /// </summary>
    private void OnPasswordChanged(object sender, RoutedEventArgs e) => GetViewModel().NotifySMTPPassword = ((RadPasswordBox)sender).Password;
}
