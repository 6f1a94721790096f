using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PermissionsReporter.Core;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Licensing;
using PermissionsReporter.Model;
using Telerik.Windows.DragDrop;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace Views
{
    /// <summary>
    /// Interaction logic for PermissionsDialog.xaml
    /// </summary>
    public sealed partial class PermissionsDialog
    {
        /// <summary>
        /// Deep copy of the live project. All edits in this dialog go to this copy, and
        /// Project.Instance is replaced only in btnSave_Click.
        /// </summary>
        private readonly Project _project;
        private readonly int _tabIndex;

        /// <summary>
        /// Permissions Dialog constructor
        /// </summary>
        /// <param name="resetParameters">Reset the project - true to reset, default to false</param>
        /// <param name="tabIndex">Initial tab</param>
        public PermissionsDialog(bool resetParameters, int tabIndex)
        {
            // Stored here because the tab can only be selected in OnLoaded, after the tabs exist.
            _tabIndex = tabIndex;
            InitializeComponent();
            AddEventHandlers();

            // make a local copy of the project, in case the user decides to CANCEL
            _project = Project.Instance.DeepCopy();
            // The reset touches only the copy, so Cancel still leaves the live project as it was.
            if (resetParameters)
                // reset the project to the out-of-the-box state
                _project.ResetProject();

            //set the data context of the dialog
            DataContext = new ProjectViewModel(_project);
        }

        /// <summary>
        /// Add drag/drop event handlers
        /// </summary>
        private void AddEventHandlers()
        {
            DragDropManager.AddDropHandler(FolderListBox, DropProjectFolders);
            DragDropManager.AddDragOverHandler(FolderListBox, ProjectFolderList_DragOver);
        }

        /// <summary>
        /// Valid only after the constructor has set DataContext.
        /// </summary>
        private ProjectViewModel ProjectModel => (ProjectViewModel) DataContext;

        /// <summary>
        /// Called when [loaded]
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be data-bound, so both passwords are copied in by hand.
            // Setting them raises PasswordChanged, which writes the same value back to the model.
            NetworkPathPasswordBox.Password = ProjectModel.NetworkPathPwd;
            ImpersonationPasswordBox.Password = ProjectModel.ImpersonationPassword;

            if (_tabIndex <= ((ItemCollection) SettingsTabs.Items).Count)
                SettingsTabs.SelectedIndex = _tabIndex;
        }

        /// <summary>
        /// Handles the Save button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // See if the Parameter Set changed
            var isDirty = !Project.Instance.Equals(_project);

            // If the Parameter Set did not change, then this will keep the IsDirty flag as is.
            // Otherwise we will set it to true.
            Project.Instance = _project;
            Project.Instance.IsDirty = Project.Instance.IsDirty || isDirty;
            Project.Instance.ProcessVariables();

            //close the dialog with "OK" result
            DialogResult = true;
        }

        /// <summary>
        /// Handle the user wanting to remove all the selected projectFolders from the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Each pass removes the currently selected folder. The loop ends only when the
            // selection is empty, so removing a folder must also drop it from SelectedItems.
            while (FolderListBox.SelectedItems.Count > 0)
                if (FolderListBox.SelectedItem is ProjectFolder projectFolder)
                    _project.Folders.Remove(projectFolder);
        }

        /// <summary>
        /// Set the value of the network path password text from the network password dialog box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkPathPwd_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordChanged can fire before the constructor assigns DataContext.
            if (DataContext != null)
                ((ProjectViewModel) DataContext).NetworkPathPwd = ((PasswordBox) sender).Password;
        }

        /// <summary>
        /// Set the value of the impersonation password text from the impersonation password dialog box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImpersonationPwd_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
                ((ProjectViewModel) DataContext).ImpersonationPassword = ((PasswordBox) sender).Password;
        }

        private void ChkAclAnalysis_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                // Only turning an option on is license-checked. Unchecking never needs a license.
                if (checkBox.IsChecked == true)
                {
                    try
                    {
                        // Throws LicenseException when the feature is not licensed. The catch then
                        // clears the box again.
                        LicenseManager.CheckFeature(Constants.FEATURE_ACLSTUFF, GlobalSettings.Instance.License);
                    }
                    catch (LicenseException licException)
                    {
                        SetLicenseControlsAndShowMessage(checkBox, licException);
                    }
                }
            }
        }

        private void ChkExtendedAttrs_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                if (checkBox.IsChecked == true)
                {
                    try
                    {
                        LicenseManager.CheckFeature(Constants.FEATURE_EXTENDEDATTRS, GlobalSettings.Instance.License);
                    }
                    catch (LicenseException licException)
                    {
                        SetLicenseControlsAndShowMessage(checkBox, licException);
                    }
                }
            }
        }

        private void ChkShareScan_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                if (checkBox.IsChecked == true)
                {
                    try
                    {
                        LicenseManager.CheckFeature(Constants.FEATURE_SHARESTUFF, GlobalSettings.Instance.License);
                    }
                    catch (LicenseException licException)
                    {
                        SetLicenseControlsAndShowMessage(checkBox, licException);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing IsChecked raises Unchecked, not Checked, so this does not re-enter the handler.
        /// When the box is not visible, for example on a tab that is not shown, the option is still
        /// cleared but no message appears.
        /// </summary>
        private void SetLicenseControlsAndShowMessage(ToggleButton checkBox, LicenseException licException)
        {
            // uncheck the box that caused this event to fire
            checkBox.IsChecked = false;

            // remember the current license key to detect a change
            var validatedKey = GlobalSettings.Instance.License.LicenseKey;

            // notify user of errors like license key is not valid
            if (Application.Current.MainWindow != null && checkBox.IsVisible)
                MessageBoxHelper.Show(Application.Current.MainWindow, licException.Message);

            //rebind the licensing controls if the license key changed
            if (validatedKey != GlobalSettings.Instance.License.LicenseKey)
                ProjectModel.Rebind();
        }

        /// <summary>
        /// A drop is accepted only if every non-null path is a directory. A single file refuses the
        /// whole drop, and an empty or non-file payload is refused too.
        /// </summary>
        private static void ProjectFolderList_DragOver(object sender, DragEventArgs e)
        {
            var inSuitableFormat = false;
            if (e.Data is DataObject dataPackage)
                if (dataPackage.ContainsFileDropList())
                    foreach (var item in dataPackage.GetFileDropList())
                        if (item != null)
                        {
                            // Once a non-directory is found, the break stops the next directory
                            // from setting the flag back to true.
                            inSuitableFormat = (File.GetAttributes(item) & FileAttributes.Directory) == FileAttributes.Directory;
                            if (inSuitableFormat == false)
                                break;
                        }

            // Copy, not Move, so the dragged items are left in place at the source.
            e.Effects = inSuitableFormat ? DragDropEffects.Copy : DragDropEffects.None;

            // Marked handled so the event goes no further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Folders are added to the edited copy through the view model, so Cancel discards them.
        /// </summary>
        private void DropProjectFolders(object sender, DragEventArgs e)
        {
            if (e.Data is DataObject dataPackage)
                if (dataPackage.ContainsFileDropList())
                    foreach (var item in dataPackage.GetFileDropList())
                        if (item != null)
                            ProjectModel.AddProjectFolder(item);

            e.Handled = true;
        }
    }
}
