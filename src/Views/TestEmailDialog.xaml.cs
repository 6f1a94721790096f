/*
 * Window for sending a test email from the settings view model. Closing it is refused, with an
 * error shown, while that view model reports a send in progress.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using PermissionsReporter.Strings;

namespace Views;

/// <summary>
/// Interaction logic for TestEmailDialog.xaml
/// </summary>
[Guid("D0DF1F7D-F0CC-48EE-A696-D3DEA0BF03ED")]
public sealed partial class TestEmailDialog : ChromeWindow
{
    public TestEmailDialog()
    {
        InitializeComponent();
    }
    
    private SettingsViewModel ViewModel => (SettingsViewModel)DataContext;
    
    private void OnClosing(object sender, CancelEventArgs e)
    {
        if (!ViewModel.IsSendingTestEmail)
        {
            return;
        }
        
        global::DialogService.ShowError(DialogStrings.WaitForEmailTest, this);
        // Cancelling keeps the window open. Closing works again once IsSendingTestEmail turns
        // false.
        e.Cancel = true;
    }
}
