/*
 * Lets the user pick directory objects with the Windows object picker and turns the selection into
 * a '|'-joined filter string in the form the view model asks for: SID text, resolved account name,
 * or display name. The view model must be set as DataContext before the picker is used, because
 * every access goes through a cast of DataContext. ToggleState messages from anywhere in the
 * application make the control refresh its view model's filter on the UI thread. Picker failures
 * are shown to the user as error dialogs rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter;
using PermissionsReporter.Core.ActiveDirectory;
using Telerik.Windows.Controls;
using Tulpep.ActiveDirectoryObjectPicker;

namespace Views
{
    public sealed partial class AdObjectPickerView : UserControl, IFilterRuleView
    {
        public AdObjectPickerView()
        {
            InitializeComponent();
            // WeakReferenceMessenger holds this control weakly, so registration does not keep it
            // alive; the handler hops to the application dispatcher synchronously, and does
            // nothing when there is no current application or dispatcher.
            WeakReferenceMessenger.Default.Register<ToggleState>(this, (recipient, message) =>
            {
                Application.Current?.Dispatcher?.Invoke(UpdateComboBox);
            });
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded and the message
        /// registration is in place before the view model is attached.
        /// </summary>
        public AdObjectPickerView(PermissionsReporter.Model.FilterRule filter, AdvancedPrincipalFilterVM.AdChooserType filterType) : this()
        {
            DataContext = new AdvancedPrincipalFilterVM(filter, filterType);
        }

        /// <summary>
        /// Throws InvalidCastException if DataContext holds any other type, and yields null if none
        /// is set, so the click handler depends on the view model constructor having been used.
        /// </summary>
        private AdvancedPrincipalFilterVM ViewModel => (AdvancedPrincipalFilterVM)DataContext;

        private void SelectUsersClick(object sender, RoutedEventArgs e)
        {
            try
            {
                using DirectoryObjectPickerDialog picker = new();
                picker.AllowedObjectTypes = ObjectTypes.All;
                picker.DefaultObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
                picker.AllowedLocations = Locations.All;
                picker.DefaultLocations = Locations.JoinedDomain;
                picker.MultiSelect = true;
                picker.ShowAdvancedView = true;
                // The order here fixes the FetchedAttributes indexes read below: 0 is the SID, 1
                // the display name, 2 the SAM account name.
                picker.AttributesToFetch = new Collection<string> { AdAttributeNames.ObjectSid, AdAttributeNames.DisplayName, AdAttributeNames.SamAccountName };
                if (picker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var input = new List<string>();
                    // Objects that returned no attributes are skipped, so index 0 is present for
                    // every object processed.
                    foreach (var result in picker.SelectedObjects.Where(x => x.FetchedAttributes.Length > 0))
                    {
                        // Any failure for one object, such as a missing or non-binary SID, is
                        // swallowed and only that object is left out of the result.
                        try
                        {
                            // The SID attribute arrives in binary form and is parsed from offset
                            // 0.
                            var sid = new SecurityIdentifier((byte[])result.FetchedAttributes[0], 0);
                            if (ViewModel.ADChooserType == AdvancedPrincipalFilterVM.AdChooserType.Sid)
                            {
                                input.Add(sid.ToString());
                            }
                            else if (ViewModel.ADChooserType == AdvancedPrincipalFilterVM.AdChooserType.AccountName)
                            {
                                // A missing SAM account name is passed as an empty string instead
                                // of null.
                                input.Add(PermissionsReporter.Core.Utility.WindowsSecurity.SidToAccountName(sid, null, result.FetchedAttributes[2] != null ? (string)result.FetchedAttributes[2] : string.Empty));
                            }
                            else if (ViewModel.ADChooserType == AdvancedPrincipalFilterVM.AdChooserType.DisplayName)
                            {
                                // Prefers the display name and falls back to the SAM account name;
                                // when both are null the object adds nothing.
                                if (result.FetchedAttributes[1] != null)
                                {
                                    input.Add((string)result.FetchedAttributes[1]);
                                }
                                else if (result.FetchedAttributes[2] != null)
                                {
                                    input.Add((string)result.FetchedAttributes[2]);
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                    // Replaces the filter string rather than appending; selecting nothing yields
                    // an empty string. The names are joined with '|', the separator of
                    // alternatives that the filter evaluator splits on.
                    ViewModel.FilterString = string.Join('|', input);
                }
            }
            catch (COMException comEx)
            {
                // COM failures report both the message and the HRESULT, with the window hosting
                // this control as the dialog owner.
                DialogService.ShowError(string.Format(System.Globalization.CultureInfo.CurrentCulture, PermissionsReporter.Strings.DialogStrings.DirectoryPickerComError, comEx.Message, comEx.ErrorCode), Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                DialogService.ShowError(string.Format(System.Globalization.CultureInfo.CurrentCulture, PermissionsReporter.Strings.DialogStrings.DirectoryPickerError, ex.Message), Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Called for every ToggleState message, on the dispatcher thread.
        /// </summary>
        private void UpdateComboBox()
        {
            ViewModel.RefreshFilter();
        }
    }
}
