/*
 * Backs the license screen. It reads the license held in GlobalSettings, derives display text from
 * it, and exposes commands to install, copy or remove a key and to open two product web pages. The
 * constructor builds a LicenseInfo once; if that throws a LicenseException, it falls back to the
 * info for a new License and may show the error. Installing and removing both end by sending
 * MessageSettingsChanged through WeakReferenceMessenger; the fields read at construction are not
 * refreshed here.
 */
using System;
using System.Globalization;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Humanizer;
using Microsoft.Extensions.DependencyInjection;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.CoreStd;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.ViewModel;
using PermissionsReporter.Licensing;
using PermissionsReporter.Strings;
using Views;
using Environment = System.Environment;
using StringComparison = System.StringComparison;

/// <summary>
/// Manages the license in the application for both the UI and for interactions with the other views and
/// with the global settings.
/// </summary>
public sealed class LicenseViewModel : ViewModelBase
{
    #region Properties
    private readonly License _license;
    private readonly PermissionsReporter.Licensing.LicenseInfo _licenseInfo;
    #endregion

    /// <summary>
    /// Pass ignoreRevert as true to suppress the dialog shown when the stored license cannot be
    /// read; the free-license fallback still applies.
    /// </summary>
    public LicenseViewModel(bool ignoreRevert = false)
    {
        // Important! Do NOT Validate the license on this side, as this view model will just create a parsing
        // exception and crash because we MUST create a new License() if parsing the CurrentLicenseKey fails.
        _license = GlobalSettings.Instance.License;

        SaveLicenseCommand = new RelayCommand(SaveLicense);
        LearnAboutUpgradesCommand = new RelayCommand(() =>
        {
            if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteBuyNow))
                DialogService.ShowBrowserLaunchFailure();
        });
        LearnAboutLicensingCommand = new RelayCommand(() =>
        {
            if (!PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteFeaturesPrices))
                DialogService.ShowBrowserLaunchFailure();
        });

        CopyLicenseKeyCommand = new RelayCommand(CopyLicenseKey);
        RemoveLicenseCommand = new RelayCommand(RemoveLicense);

        // Only LicenseException is caught. _license still refers to the stored object even when
        // the info falls back to a new License, so CurrentLicenseKey can show the key that failed.
        try
        {
            _licenseInfo = new LicenseInfo(_license, true, true);
        }
        catch (LicenseException ex)
        {
            _licenseInfo = new LicenseInfo(new License(), true, true);
            if (!ignoreRevert)
            {
                var message = string.Format(DialogStrings.LicenseRevertedToFree, ex.Message);
                AppHost.GetCurrent().GetServices().GetService<IDialogService>()?.ShowError(message, null);
            }
        }
    }
    public RelayCommand SaveLicenseCommand { get; set; }
    public RelayCommand LearnAboutUpgradesCommand { get; set; }
    public RelayCommand LearnAboutLicensingCommand { get; set; }
    public RelayCommand CopyLicenseKeyCommand { get; set; }
    public RelayCommand RemoveLicenseCommand { get; set; }

    private string _newLicenseKey = string.Empty;
    public string NewLicenseKey
    {
        get => _newLicenseKey;
        set
        {
            if (_newLicenseKey != value)
            {
                // The value is trimmed before it is stored, so a pasted key with surrounding
                // spaces compares and installs as the bare key. The change check runs on the
                // untrimmed value, so entering padded text raises PropertyChanged again.
                _newLicenseKey = value.Trim();
                OnPropertyChanged(nameof(NewLicenseKey));
            }
        }
    }

    public string CurrentLicenseKey
    {
        get
        {
            // A null or empty key is shown as the free-edition text.
            return !string.IsNullOrEmpty(_license.LicenseKey) ? _license.LicenseKey : StatusStrings.FreeEditionLicense;
        }
    }
    public string LicenseExpires
    {
        get
        {
            // DateTime.MinValue marks a license without an expiry date.
            return _licenseInfo.ProductExpires != DateTime.MinValue ? _licenseInfo.ProductExpires.ToString(CultureInfo.CurrentCulture) : StatusStrings.LicenseNeverExpires;
        }
    }
    public string LicenseType
    {
        get
        {
            // Humanizer turns the license type into sentence-cased display text.
            return _licenseInfo.LicenseType.Humanize(LetterCasing.Sentence);
        }
    }

    /// <summary>
    /// True only when the license is neither free nor trial.
    /// </summary>
    public bool LicenseKeyActionsAvailable => !_licenseInfo.IsFreeLicense && !_licenseInfo.IsTrialLicense;

    private void SaveLicense()
    {
        // The comparison ignores case, so a key typed in different casing counts as already
        // installed and nothing is saved.
        if (CurrentLicenseKey.Equals(NewLicenseKey, StringComparison.OrdinalIgnoreCase))
        {
            AppHost.GetCurrent().GetServices().GetService<IDialogService>()?.ShowError(DialogStrings.LicenseKeyAlreadyInstalled, null);
            return;
        }

        if (TryInstallLicense())
        {
            AppHost.GetCurrent().GetServices().GetService<IDialogService>()?.ShowMessage(DialogStrings.LicenseKeyAccepted, null);
            // Other listeners learn of the new license through this message; this view model's own
            // fields keep their constructor values.
            WeakReferenceMessenger.Default.Send(new TaggedValue(this, GlobalStrings.MessageSettingsChanged));
        }
    }

    private void CopyLicenseKey()
    {
        try
        {
            Clipboard.SetText(CurrentLicenseKey);
        }
        catch (Exception e)
        {
            // Clipboard failures are not shown here; the exception is sent as a message to
            // whatever handles it.
            WeakReferenceMessenger.Default.Send(e);
        }
    }

    private void RemoveLicense()
    {
        try
        {
            if (!string.IsNullOrEmpty(CurrentLicenseKey))
            {
                if (AppHost.GetCurrent().GetServices().GetService<IDialogService>()?.ConfirmAction(DialogStrings.LicenseRemoveConfirm, null) == true)
                {
                    // This runs only when the confirm dialog returns true; a missing dialog
                    // service yields null and counts as no. The empty key that is saved is then
                    // shown by CurrentLicenseKey as the free edition.
                    GlobalSettings.Instance.License.LicenseKey = string.Empty;
                    GlobalSettings.Save();
                    WeakReferenceMessenger.Default.Send(new TaggedValue(this, GlobalStrings.MessageSettingsChanged));
                }
            }
        }
        catch (Exception e)
        {
            WeakReferenceMessenger.Default.Send(e);
        }
    }

    public bool TryInstallLicense()
    {
        try
        {
            // An empty key returns false without a dialog; an exception from InstallLicense is
            // shown as an error and also returns false.
            if (!string.IsNullOrEmpty(NewLicenseKey))
            {
                LicenseHelper.InstallLicense(NewLicenseKey, true, true);
                return true;
            }
        }
        catch (Exception e)
        {
            AppHost.GetCurrent().GetServices().GetService<IDialogService>()?.ShowError(e, null);
        }

        return false;

    }
}
