/*
 * Lets the user pick users and groups from a directory object picker and writes them into the view
 * model's filter string, joined by semicolons. Each picked object gives its SID, an account name,
 * or a display name, chosen by the view model's chooser type. A FilterRefreshMessage sent through
 * the default weak-reference messenger makes the view model rebuild its filter string on the UI
 * thread. Picker failures are shown to the user in a message on the host window rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using Tulpep.ActiveDirectoryObjectPicker;
using WindowsSecurity = PermissionsReporter.Core.Utility.WindowsSecurity;

namespace Views;

public sealed partial class AdObjectPickerControl : IFilterView
{
    public AdObjectPickerControl()
    {
        InitializeComponent();
        // The messenger holds this control weakly, so registering here does not keep the control
        // alive.
        WeakReferenceMessenger.Default.Register<FilterRefreshMessage>(
            this,
            (_, _) =>
            {
                // The refresh runs through the application dispatcher; when there is no current
                // application or dispatcher, the message is dropped.
                System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                    Instance.RefreshFilterString());
            }
        );
    }

    public AdObjectPickerControl(FilterRule filterRule, AdChooserViewModel.AdChooserType adChooserType)
        : this()
    {
        // Instance casts DataContext, so it only works once this overload has set the view model.
        DataContext = new AdChooserViewModel(filterRule, adChooserType);
    }

    private AdChooserViewModel Instance => (AdChooserViewModel)DataContext;

    private void OpenAdChooser(object sender, RoutedEventArgs e)
    {
        try
        {
            using DirectoryObjectPickerDialog picker = new DirectoryObjectPickerDialog();
            picker.AllowedObjectTypes = ObjectTypes.All;
            picker.DefaultObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups;
            picker.AllowedLocations = Locations.All;
            picker.DefaultLocations = Locations.JoinedDomain;
            picker.MultiSelect = true;
            picker.ShowAdvancedView = true;
            // The order of these attributes sets the FetchedAttributes indexes used below: 0 is
            // objectSid, 1 is displayName, 2 is samAccountName.
            picker.AttributesToFetch = new Collection<string> { "objectSid", "displayName", "samAccountName" };
            // If the dialog is cancelled, FilterString keeps its old value.
            if (picker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                List<string> selectedPrincipals = new List<string>();
                // Objects that fetched no attributes are skipped, because the indexes below would
                // fail on them.
                foreach (DirectoryObject product in picker.SelectedObjects.Where(item => item.FetchedAttributes.Length != 0))
                {
                    try
                    {
                        // objectSid comes back as a byte array, and the SID is read from offset 0.
                        SecurityIdentifier sid = new SecurityIdentifier((byte[])product.FetchedAttributes[0], 0);
                        if (Instance.ADChooserType == AdChooserViewModel.AdChooserType.Sid)
                        {
                            selectedPrincipals.Add(sid.ToString());
                        }
                        else if (Instance.ADChooserType == AdChooserViewModel.AdChooserType.AccountName)
                        {
                            // A null samAccountName is passed as an empty string.
                            selectedPrincipals.Add(WindowsSecurity.SidToAccountName(sid, null,
                                product.FetchedAttributes[2] == null ? string.Empty : (string)product.FetchedAttributes[2]));
                        }
                        else if (Instance.ADChooserType == AdChooserViewModel.AdChooserType.DisplayName)
                        {
                            // The display name is used when there is one; otherwise the
                            // samAccountName is used; when both are null, the object adds nothing.
                            if (product.FetchedAttributes[1] != null)
                            {
                                selectedPrincipals.Add((string)product.FetchedAttributes[1]);
                            }
                            else if (product.FetchedAttributes[2] != null)
                            {
                                selectedPrincipals.Add((string)product.FetchedAttributes[2]);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                // Picking two objects gives "A;B"; if every object is skipped, the filter string
                // becomes empty.
                Instance.FilterString = string.Join(";", selectedPrincipals);
            }
        }
        catch (COMException com)
        {
            ErrorFallback.ShowMessageOnWindowHost(
                string.Format(CultureInfo.CurrentCulture, DialogStrings.DirectoryPickerComError, com.Message,
                    com.ErrorCode), Window.GetWindow(this));
        }
        catch (Exception ex)
        {
            ErrorFallback.ShowMessageOnWindowHost(
                string.Format(CultureInfo.CurrentCulture, DialogStrings.DirectoryPickerError, ex.Message), Window.GetWindow(this));
        }
    }
}
