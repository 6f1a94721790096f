using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Licensing;

namespace Views
{
    /// <summary>Settings tab holding the options that are only available with a license</summary>
    public sealed partial class LicenseSettingsView : UserControl, IComponentConnector
    {
        public LicenseSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>Handler for Checked events on the Licensed-only settings</summary>
        private void OnLicensedOptionChecked(object sender, RoutedEventArgs args)
        {
            // Both checkboxes share this handler and each checks the same "ShowNTFSDetails" key,
            // so either one is reverted when that key is not licensed.
            CheckBox checkBox = sender as CheckBox;

            // the checkboxes don't have labels, they are as the cell content so need the parent object to do the translation
            if (checkBox?.IsChecked == true)
            {
                try
                {
                    // this will throw if the settings is licensed-only
                    LicenseHelper.EnsureFeatureLicensed("ShowNTFSDetails", GlobalSettings.Instance.License);
                }
                catch (LicenseException ex)
                {
                    // this will reset the checkbox value and display an error
                    ResetToggle(checkBox, ex);
                }
            }
        }

        /// <summary>Handler for SelectionChanged events on the Licensed-only settings</summary>
        private void OnLicensedOptionSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            RadComboBox comboBox = sender as RadComboBox;

            // Index 1 is the only choice allowed without a license; selecting it again from the
            // reset never calls the license check, so the reset does not loop.
            if (comboBox != null && comboBox.SelectedIndex != 1)
            {
                try
                {
                    // this will throw if the settings is licensed-only
                    LicenseHelper.EnsureFeatureLicensed("NTFSThumbnailMode", GlobalSettings.Instance.License);
                }
                catch (LicenseException ex)
                {
                    // this will reset the selection and display an error
                    ResetSelection(comboBox, 1, ex);
                }
            }
        }

        /// <summary>Helper to Reset the selected index to the given value and display an error</summary>
        private static void ResetSelection(RadComboBox comboBox, int index, LicenseException ex)
        {
            // Setting SelectedIndex raises SelectionChanged again, but with index 1 it passes the
            // guard above and returns at once.
            comboBox.SelectedIndex = index;
            // we need to skip showing the error message if the control isn't displayed yet
            if (Application.Current.MainWindow != null && comboBox.IsVisible)
            {
                DialogService.ShowError(ex.Message, Application.Current.MainWindow);
            }
        }

        /// <summary>Helper to Reset a bool value and display an error</summary>
        private static void ResetToggle(ToggleButton toggleButton, LicenseException ex)
        {
            // Unchecking raises Unchecked, not Checked, so resetting does not re-enter
            // OnLicensedOptionChecked.
            toggleButton.IsChecked = false;
            // we need to skip showing the error message if the control isn't displayed yet
            if (Application.Current.MainWindow != null && toggleButton.IsVisible)
            {
                DialogService.ShowError(ex.Message, Application.Current.MainWindow);
            }
        }
    }
}
