/*
 * Code-behind for a settings view whose DataContext is a ProjectSettingsViewModel.
 * PasswordBox.Password is not a dependency property, so the change handlers copy each box into the
 * model, and the Loaded handler copies the model's values back into the boxes. Two checkbox
 * handlers check a feature license when a box becomes checked. On a LicenseException they share
 * one failure path, which unchecks the box, may show the limit message, and rebinds the settings
 * if the license key changed in the meantime.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Licensing;

namespace Views;

public sealed partial class ImpersonationSettingsView
{

    public ImpersonationSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// This is a plain cast on every access. It yields null when DataContext is null, which is why
    /// the password handlers test DataContext first.
    /// </summary>
    private ProjectSettingsViewModel AdvancedSettings => (ProjectSettingsViewModel) DataContext;

    private void OnNetworkPathPwdChanged(object s, RoutedEventArgs e)
    {
        if (DataContext != null)
            AdvancedSettings.NetworkPathPwd = NetworkPathPasswordBox.Password;
    }

    private void OnImpersonationPwdChanged(object s, RoutedEventArgs e)
    {
        if (DataContext != null)
            AdvancedSettings.ImpersonationPassword = ImpersonationPasswordBox.Password;
    }

    private void GenerateReport_Checked(object s, RoutedEventArgs e)
    {
        // Only a CheckBox that has just become checked is tested; unchecking never runs a license
        // check.
        if (s is not CheckBox checkbox || checkbox.IsChecked != true)
            return;

        try
        {
            LicenseHelper.EnsureFeatureLicensed(ProductFeatures.ActionGenerateReports,
                GlobalSettings.Instance.License);
        }
        catch (LicenseException ex)
        {
            LicFail(checkbox, ex);
        }
    }

    private void EndEmail_Checked(object s, RoutedEventArgs e)
    {
        if (s is not CheckBox checkbox || checkbox.IsChecked != true)
            return;

        try
        {
            LicenseHelper.EnsureFeatureLicensed(ProductFeatures.AlertSendEmail, GlobalSettings.Instance.License);
        }
        catch (LicenseException ex)
        {
            LicFail(checkbox, ex);
        }
    }

    /// <summary>
    /// The ToggleButton base type lets both checkbox handlers share this path.
    /// </summary>
    private void LicFail(ToggleButton image, LicenseException ex)
    {
        image.IsChecked = false;
        // The key is read before the message is shown, so a key changed while it is open is caught
        // by the comparison below.
        var key = GlobalSettings.Instance.License.LicenseKey;
        // The message needs a main window to own it and is skipped for a checkbox that is not
        // visible.
        if (Application.Current.MainWindow is not null && image.IsVisible)
            LicenseHelper.ShowLicenseLimit(Application.Current.MainWindow, ex.Message);
        if (key != GlobalSettings.Instance.License.LicenseKey)
            AdvancedSettings.Rebind();
    }


    private void AdvancedManageActionsControl_Loaded(object sender, RoutedEventArgs e)
    {
        NetworkPathPasswordBox.Password = AdvancedSettings.NetworkPathPwd;
        ImpersonationPasswordBox.Password = AdvancedSettings.ImpersonationPassword;
    }
}
