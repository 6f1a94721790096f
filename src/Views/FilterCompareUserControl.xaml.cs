/*
 * Lets the user fill an AdChooserViewModel's FilterString by picking Active Directory objects. The
 * picker fetches objectSid, displayName and sAMAccountName for each chosen object. Each object is
 * turned into a SID string, an account name or a display name according to ADChooserType. The
 * values are then joined into one string. A RefreshMessage from any sender reloads the view
 * model's data on the UI thread.
 */
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Tulpep.ActiveDirectoryObjectPicker;

namespace Views
{
    /// <summary>
    /// Interaction logic for FilterCompareUserControl.xaml
    /// </summary>
    public sealed partial class FilterCompareUserControl : UserControl, IRefreshable
    {
        public FilterCompareUserControl()
        {
            InitializeComponent();
            // Invoke runs RefreshData synchronously on the UI thread. If there is no current
            // Application or Dispatcher, the refresh is skipped.
            WeakReferenceMessenger.Default.Register<RefreshMessage>(this, (r, m) =>
            {
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    ChooserViewModel.RefreshData();
                });


            });
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the refresh subscription exists before
        /// DataContext is set.
        /// </summary>
        public FilterCompareUserControl(FilterRule filterRule, AdChooserViewModel.AdChooserType adChooserType) : this()
        {
            DataContext = new AdChooserViewModel(filterRule, adChooserType);
        }

        AdChooserViewModel ChooserViewModel
        {
            get { return (AdChooserViewModel)DataContext; }
        }

        private void AddADUser(object sender, RoutedEventArgs e)
        {
            try
            {
                // The fetched attributes come back in the order listed here, and the index
                // positions used below depend on that order.
                using var dialog = new DirectoryObjectPickerDialog
                {
                    AllowedObjectTypes = ObjectTypes.All,
                    DefaultObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups,
                    AllowedLocations = Locations.All,
                    DefaultLocations = Locations.JoinedDomain,
                    MultiSelect = true,
                    ShowAdvancedView = true,
                    AttributesToFetch = new System.Collections.ObjectModel.Collection<string> { "objectSid", "displayName", "sAMAccountName" },
                };

                // Any result other than OK leaves FilterString unchanged.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Objects with no fetched attributes are skipped by the loop below.
                    List<string> SecurityIdentifiers = new List<string>();

                    // attributesToFetch = 0, objectSID
                    //                     1, DisplayName
                    //                     2, sAMAccountName
                    foreach (DirectoryObject obj in dialog.SelectedObjects.Where(e => e.FetchedAttributes.Length != 0))
                    {
                        try
                        {
                            // Builds the SID from the binary objectSid at offset 0. Any failure
                            // for one object, such as a missing attribute or a bad cast, is
                            // caught, and only that object is left out.
                            var sid = new System.Security.Principal.SecurityIdentifier(((object[])obj.FetchedAttributes)[0] as byte[], 0);
                            if (ChooserViewModel.ADChooserType==AdChooserViewModel.AdChooserType.Sid)
                            {
                                SecurityIdentifiers.Add(sid.ToString());
                            }
                            else if (ChooserViewModel.ADChooserType==AdChooserViewModel.AdChooserType.AccountName)
                            {
                                // sAMAccountName is passed as the third argument, or an empty
                                // string when that attribute is null.
                                SecurityIdentifiers.Add(WindowsSecurity.SidToAccountName(sid, null, (((object[])obj.FetchedAttributes)[2] is null) ? string.Empty : (string)((object[])obj.FetchedAttributes)[2]));
                            }
                            else if (ChooserViewModel.ADChooserType==AdChooserViewModel.AdChooserType.DisplayName)
                            {
                                // Uses displayName first and falls back to sAMAccountName; if both
                                // are null, nothing is added for this object.
                                if (((object[])obj.FetchedAttributes)[1] is not null)
                                {
                                    SecurityIdentifiers.Add((string)((object[])obj.FetchedAttributes)[1]);
                                }
                                else if (((object[])obj.FetchedAttributes)[2] is not null)
                                {
                                    SecurityIdentifiers.Add((string)((object[])obj.FetchedAttributes)[2]);

                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // Replaces the old value. For example, two picked objects give "a, b". If
                    // every object was skipped, the result is an empty string.
                    ChooserViewModel.FilterString = String.Join(", ", SecurityIdentifiers);

                }
            }
            catch (COMException hr)
            {
                // Directory failures reported through COM also show the HRESULT from ErrorCode.
                DialogService.ErrorBox($"Unable to link to an AD Server.\n{hr.Message}\nError Code: {hr.ErrorCode}{StringLookup.Get(-492101586)}", Window.GetWindow(this));
            }
            catch (Exception eh)
            {
                DialogService.ErrorBox($"Unable to link to an AD Server.\n{eh.Message}{StringLookup.Get(-492101599)}", Window.GetWindow(this));
            }
        }
    }
}
