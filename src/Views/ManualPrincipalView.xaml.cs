/*
 * Copies the proxy password from the settings view model into the password box when the control
 * loads, and writes each change in the box back to the view model.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace Views;

public sealed partial class ProxyPasswordControl
{
    public ProxyPasswordControl()
    {
        InitializeComponent();
    }

    private ApplicationSettingsViewModel GetSettingsViewModel()
    {
        // The DataContext must be an ApplicationSettingsViewModel, or this cast throws.
        return (ApplicationSettingsViewModel)DataContext;
    }

    private void ProxyPasswordControl_OnLoaded(object sender, RoutedEventArgs e)
    {
        ProxyPasswordBox.Password = GetSettingsViewModel().ProxyPassword;
    }

    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        // Every edit is written back at once, so the view model always holds the box's current
        // password.
        GetSettingsViewModel().ProxyPassword = ((RadPasswordBox)sender).Password;
    }
}
