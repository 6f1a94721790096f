/*
 * Gates two options behind a license check. When the check box becomes checked, or the combo box
 * moves to any index other than 1, EnsureFeatureLicensed is called for that feature. If it throws
 * LicenseException, the control is reverted: the box is unchecked or the combo is set back to
 * index 1. The limit message is shown only when a main window exists and the control is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;

namespace Views;

public sealed partial class GlobalExclusionsView : UserControl
{
    public GlobalExclusionsView()
    {
        InitializeComponent();
    }

    private void OnLicensedOptionChecked(object sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so only a definite true triggers the check; an
        // indeterminate state does not.
        if (sender is CheckBox checkBox && checkBox.IsChecked == true)
        {
            try
            {
                LicenseHelper.EnsureFeatureLicensed(ResourceStringLoader.GetString(401132646), PermissionsReporter.Core.Settings.GlobalSettings.Instance.License);
            }
            catch (PermissionsReporter.Licensing.LicenseException ex)
            {
                ResetCheckBox(checkBox, ex);
            }
        }
    }

    private void OnComboSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Index 1 is never checked. This also makes the reset safe: setting index 1 raises this
        // handler again, but it skips the check instead of recursing.
        if (sender is RadComboBox comboBox && comboBox.SelectedIndex != 1)
        {
            try
            {
                LicenseHelper.EnsureFeatureLicensed(ResourceStringLoader.GetString(401132611), PermissionsReporter.Core.Settings.GlobalSettings.Instance.License);
            }
            catch (PermissionsReporter.Licensing.LicenseException ex)
            {
                ResetComboBox(comboBox, 1, ex);
            }
        }
    }

    private static void ResetComboBox(RadComboBox comboBox, int index, PermissionsReporter.Licensing.LicenseException exception)
    {
        comboBox.SelectedIndex = index;
        // While the control is hidden, the selection is reverted without any message.
        if (Application.Current.MainWindow is not null && comboBox.IsVisible)
        {
            LicenseHelper.ShowLicenseLimit(Application.Current.MainWindow, exception.Message);
        }
    }

    private static void ResetCheckBox(ToggleButton toggle, PermissionsReporter.Licensing.LicenseException exception)
    {
        // If this re-raises the handler, IsChecked is now false, so it returns without checking
        // again.
        toggle.IsChecked = false;
        if (Application.Current.MainWindow is not null && toggle.IsVisible)
        {
            LicenseHelper.ShowLicenseLimit(Application.Current.MainWindow, exception.Message);
        }
    }
}
