/*
 * Code-behind for a settings control bound to a ProjectSettingsViewModel. When a check box is
 * checked, it checks the license for a feature; if that check fails, it unchecks the box, may show
 * the license limit message, and rebinds the view model if the license key changed in the
 * meantime. The import and export buttons move the view model's filter rule group to and from a
 * file through FilterRuleFileService, and any exception is shown in an error dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;

namespace Views
{
    public partial class ActiveDirectoryControl : UserControl
    {
        public ActiveDirectoryControl()
        {
            InitializeComponent();
        }

        private ProjectSettingsViewModel GetViewModel()
        {
            // This is a direct cast, so a DataContext of another type throws, and a null
            // DataContext yields null.
            return (ProjectSettingsViewModel)DataContext;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            // IsChecked is a bool?, so comparing it to true excludes both unchecked and the
            // indeterminate null state.
            if (checkBox != null && checkBox.IsChecked == true)
            {
                try
                {
                    LicenseHelper.EnsureFeatureLicensed(ResourceStringLoader.GetString(401131962), GlobalSettings.Instance.License);
                }
                catch (LicenseException ex)
                {
                    LicenseException_Handler(checkBox, ex);
                }
            }
        }

        private void LicenseException_Handler(ToggleButton checkBox, LicenseException aEx)
        {
            // Unchecking reverts the user's choice, so the unlicensed feature does not stay
            // enabled in the bound settings.
            checkBox.IsChecked = false;
            // The key is read before the message is shown, so a key entered while the message is
            // open shows up in the comparison below.
            string licenseKey = GlobalSettings.Instance.License.LicenseKey;

            // The limit message needs an owner window and only makes sense for a box the user can
            // see; otherwise it is skipped silently.
            if (Application.Current.MainWindow != null && checkBox.IsVisible)
            {
                LicenseHelper.ShowLicenseLimit(Application.Current.MainWindow, aEx.Message);
            }

            // Check for licence update
            if (licenseKey != GlobalSettings.Instance.License.LicenseKey)
            {
                GetViewModel().Rebind();
            }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FilterRuleGroup filterRuleGroup = FilterRuleFileService.ImportFilterRules();

                // A null group leaves the current rules and the editor tree unchanged.
                if (filterRuleGroup != null)
                {
                    GetViewModel().FilterRuleGroup = filterRuleGroup;
                    // The tree is refreshed only after the new group is assigned, so the editor
                    // redraws from the imported rules.
                    this.FilterEditor.RefreshTree();
                }
            }
            catch (Exception ex)
            {
                // Window.GetWindow(this) supplies the hosting window as the owner of the error
                // dialog.
                DialogService.ShowError(ex.Message, Window.GetWindow(this));
            }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FilterRuleFileService.ExportFilterRules(GetViewModel().FilterRuleGroup);
            }
            catch (Exception ex)
            {
                DialogService.ShowError(ex.Message, Window.GetWindow(this));
            }
        }
    }
}
