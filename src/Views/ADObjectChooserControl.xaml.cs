/*
 * Lets the user pick directory objects in the Windows object picker and writes the chosen ones
 * into the view model's filter string. The constructor that takes a rule builds the
 * AdChooserViewModel. That view model's chooser type decides whether each pick is stored as a SID
 * string, an account name or a display name. The click handler converts each selection by that
 * type and joins the results with commas. Errors from opening or using the picker are shown
 * through Notifier instead of being rethrown.
 */
using Tulpep.ActiveDirectoryObjectPicker;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ADObjectChooserControl.xaml
    /// </summary>
    public sealed partial class ADObjectChooserControl : UserControl, IFilterEditor
    {
        public ADObjectChooserControl()
        {
            InitializeComponent();
        }

        public ADObjectChooserControl(FilterRule rule, AdChooserViewModel.AdChooserType chooserType)
        {
            InitializeComponent();
            // The click handler reads this view model through vm, so only this constructor
            // prepares the control for picking.
            DataContext = new AdChooserViewModel( rule, chooserType);
        }

        private AdChooserViewModel vm
        {
            get { return (AdChooserViewModel)DataContext; }
        }

        private void ADSelectButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new DirectoryObjectPickerDialog
                {
                    AllowedObjectTypes = ObjectTypes.All,
                    DefaultObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups,
                    AllowedLocations = Locations.All,
                    DefaultLocations = Locations.JoinedDomain,
                    MultiSelect = true,
                    ShowAdvancedView = true
                };
                // The order of these three Add calls fixes the indexes used below: 0 is objectSid,
                // 1 is displayName and 2 is name.
                dlg.AttributesToFetch.Add("objectSid");
                dlg.AttributesToFetch.Add("displayName");
                dlg.AttributesToFetch.Add("name");

                using (var result = dlg) 
                {
                    if (result.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        List<string> names = new List<string>();
                        // Objects with no fetched attributes are skipped. For the rest, an
                        // exception while converting one object is swallowed, so that the other
                        // picks are still added.
                        foreach (DirectoryObject sel in result.SelectedObjects.Where(a => a.FetchedAttributes.Length != 0))
                        {
                            try
                            {
                                // The objectSid attribute is read as raw bytes, with the SID
                                // starting at offset 0.
                                var sid = new System.Security.Principal.SecurityIdentifier((byte[])sel.FetchedAttributes[0], 0);
                                if (vm.ADChooserType == AdChooserViewModel.AdChooserType.Sid)
                                {
                                    names.Add( sid.Value);
                                }
                                else if (vm.ADChooserType == AdChooserViewModel.AdChooserType.AccountName)
                                {
                                    names.Add(WindowsSecurity.SidToAccountName(sid, null, sel.FetchedAttributes[2] != null ? (string)sel.FetchedAttributes[2] : string.Empty));
                                }
                                else if (vm.ADChooserType == AdChooserViewModel.AdChooserType.DisplayName)
                                {
                                    // The display name is preferred, then the name; if both are
                                    // null, this object adds nothing to the list.
                                    if (sel.FetchedAttributes[1] != null)
                                    {
                                        names.Add( (string)sel.FetchedAttributes[1]);
                                    }
                                    else if (sel.FetchedAttributes[2] != null)
                                    {
                                        names.Add( (string)sel.FetchedAttributes[2]);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Replaces the whole filter string, so two picks become "first,second",
                        // and an OK with no usable picks sets it to an empty string.
                        vm.FilterString = string.Join(",", names);
                    }
                }

            }
            catch (COMException exX)
            {
                // Shows the COM error code in hexadecimal next to the message.
                Notifier.ShowError(string.Format("AD connection failed: {0} (0x{1:X})", exX.Message, exX.ErrorCode), false);
            }
            catch (Exception ex)
            {
                Notifier.ShowError("AD connection failed: " + ex.Message + " Please try the UNC path chooser.", false);
            }
        }
    }
}
