/*
 * Handles the licence check box and the import and export buttons for the project options view.
 * Checking the box tries to activate the licence. When activation fails with a LicenseException,
 * the box is unchecked, the error is shown, and the view model is rebound if the stored licence
 * key changed during that process. Import and export errors are shown as messages instead of being
 * thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Licensing;

namespace Views;

/// <summary>
/// Interaction logic for ProjectOptionsView.xaml
/// </summary>
public sealed partial class LicenseControl
{
    public LicenseControl()
    {
        InitializeComponent();
    }

    private ProjectOptionsViewModel Instance => (ProjectOptionsViewModel)DataContext;

    private void EnableLicense_OnChecked(object sender, RoutedEventArgs e)
    {
        // Only a check box that is now checked goes on to activation.
        if (sender is not CheckBox { IsChecked: true } checkBox)
        {
            return;
        }

        try
        {
            LicenseHelper.ActivateLicense("LICENSE_KEY_PLACEHOLDER", GlobalSettings.Instance.License);
        }
        catch (LicenseException licenseError)
        {
            DisableLicense(checkBox, licenseError);
        }
    }

    private void ImportButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Any exception from the import is shown as a message, and the licence section is
            // still reloaded afterwards.
            FilterManager.GetInstance().Import();
        }
        catch (Exception ex)
        {
            ErrorFallback.ShowMessageOnWindowHost(ex.Message, Window.GetWindow(this));
        }

        // This reload runs whether or not the import succeeded.
        LicenseSection.ReloadData();
    }

    private void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            FilterManager.GetInstance().Export();
        }
        catch (Exception ex)
        {
            ErrorFallback.ShowMessageOnWindowHost(ex.Message, Window.GetWindow(this));
        }
    }

    private void DisableLicense(ToggleButton licenseToggle, LicenseException licenseError)
    {
        licenseToggle.IsChecked = false;
        // The key is cached before the error is shown, so that a change made during that step can
        // be detected afterwards.
        string cachedLicense = GlobalSettings.Instance.License.LicenseKey;
        // The error is shown only when there is a main window and the toggle is visible; otherwise
        // the failure is silent apart from the box being unchecked.
        if (Application.Current.MainWindow != null && licenseToggle.IsVisible)
        {
            LicenseHelper.ShowException(Application.Current.MainWindow, licenseError.Message);
        }

        if (cachedLicense != GlobalSettings.Instance.License.LicenseKey)
        {
            // The view model is rebound only when the licence key changed.
            Instance.Rebind();
        }
    }
}
