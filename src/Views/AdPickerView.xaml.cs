/*
 * A WPF control that fills a filter rule's text from Active Directory objects picked in the
 * Windows object picker dialog. Its constructor wraps the rule in an AdPickerViewModel, and the
 * button handler reads that view model's chooser type. The handler turns each picked object into a
 * SID string, an account name or a display name. It joins the results into the view model's
 * FilterString. Picker failures are reported through ErrorReporter rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using Telerik.Windows.Controls;
using Tulpep.ActiveDirectoryObjectPicker;

namespace Views
{
    public sealed partial class AdPickerView : System.Windows.Controls.UserControl, IRuleView
    {
        public AdPickerView()
        {
            InitializeComponent();
        }

        public AdPickerView(FilterRule filterRule,
                            AdPickerViewModel.AdChooserType type) : this()
        {
            // ViewModel casts DataContext, so the click handler expects DataContext to hold an
            // AdPickerViewModel, which this constructor supplies.
            DataContext = new AdPickerViewModel(filterRule, type);
        }

        private AdPickerViewModel ViewModel => (AdPickerViewModel)DataContext;

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // AttributesToFetch order fixes the FetchedAttributes indices used below: 0 is
                // objectSid, 1 is displayName, 2 is sAMAccountName. Reordering this list breaks those
                // lookups.
                var picker = new DirectoryObjectPickerDialog
                {
                    AllowedObjectTypes = ObjectTypes.All,
                    DefaultObjectTypes = ObjectTypes.Users
                                         | ObjectTypes.Groups
                                         | ObjectTypes.BuiltInGroups,
                    AllowedLocations = Locations.All,
                    DefaultLocations = Locations.JoinedDomain,
                    MultiSelect = true,
                    ShowAdvancedView = true,
                    AttributesToFetch = new Collection<string> { "objectSid", "displayName", "sAMAccountName" }
                };

                // The using block disposes the dialog once it closes, and also when ShowDialog
                // throws.
                using (picker)
                {
                    // Any result other than OK leaves FilterString as it was.
                    if (picker.ShowDialog() == DialogResult.OK)
                    {
                        var names = new List<string>();
                        // Objects with no fetched attributes are skipped. FilterString is
                        // replaced, not appended to, so an OK with every object skipped sets it to
                        // an empty string.
                        foreach (var selected in picker.SelectedObjects.Where(
                            directoryObject => directoryObject.FetchedAttributes.Length > 0))
                        {
                            // The per-object try means a bad SID or cast drops only that object,
                            // while the rest are still collected.
                            try
                            {
                                // The objectSid attribute comes back as a byte array and is parsed
                                // from offset 0.
                                var sid = 
                                    new SecurityIdentifier((byte[])selected.FetchedAttributes[0], 0);

                                switch (ViewModel.ADChooserType)
                                {
                                    case AdPickerViewModel.AdChooserType.Sid:
                                        // Adds the SID in its string form, such as S-1-5-21-...
                                        names.Add(sid.Value);
                                        break;

                                    // The "is var" pattern always matches, so this case runs for
                                    // every AccountName selection. The guard only binds
                                    // SidToAccountName's result, and a null sAMAccountName is
                                    // passed as an empty string.
                                    case AdPickerViewModel.AdChooserType.AccountName
                                        when WindowsSecurity.SidToAccountName(sid,
                                            null,
                                            (string)selected.FetchedAttributes[2] ?? string.Empty) is var
                                            accountName:
                                        names.Add(accountName);
                                        break;

                                    case AdPickerViewModel.AdChooserType.DisplayName:
                                    {
                                        // Prefers displayName, falls back to sAMAccountName, and
                                        // adds nothing when both are null.
                                        if (selected.FetchedAttributes[1] != null)
                                            names.Add((string)selected.FetchedAttributes[1]);
                                        else if (selected.FetchedAttributes[2] != null)
                                            names.Add((string)selected.FetchedAttributes[2]);
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // For example, picking two objects that map to "Alice" and "Admins" gives
                        // "Alice, Admins".
                        ViewModel.FilterString = string.Join(", ", names);
                    }
                }
            }
            catch (COMException comException)
            {
                // COM failures from the picker are reported with their message and HRESULT, and
                // all other exceptions fall to the general handler below.
                ErrorReporter.Message(
                    $@"There was an error retrieving Active Directory objects. This feature is currently limited to domain-connected computers. Error {comException.Message} ({comException.ErrorCode})");
            }
            catch (Exception exception)
            {
                ErrorReporter.Message(
                    @"This feature is currently limited to domain-connected computers and users will need the current version of .NET Framework 4.5 to use this feature. " +
                    exception.Message +
                    ". If this message persists, use one of the other options.");

            }
        }
    }
}
