/*
 * Wraps license checks and trial handling around the license stored in GlobalSettings. The query
 * members rebuild a LicenseInfo from the stored license on each call through GetCurrentLicense,
 * which turns any failure into an unlicensed result. InstallLicense records trial keys in
 * GlobalSettings.TrialLicenses before saving, and HasTrialLicenseOfType reads that list so a trial
 * for the current major version is offered only once. The dialog methods chain: the license-limit
 * dialog can open the trial offer, which can start a trial. Results go out through
 * WeakReferenceMessenger so other views can refresh or change page.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Ookii.Dialogs.Wpf;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Licensing;
using PermissionsReporter.Strings;
using Views;

public static class LicenseHelper
{
    /// <summary>
    /// Rebuilds the license info on every call, and returns false also when the stored license
    /// cannot be read.
    /// </summary>
    public static bool IsTrialActive()
    {
        LicenseType licenseType;
        bool isTrialLicense;
        int trialDaysLeft;
        GetCurrentLicense(out licenseType, out isTrialLicense, out trialDaysLeft);
        return isTrialLicense;
    }

    /// <summary>
    /// Also true when reading or validating the license fails, because GetCurrentLicense maps any
    /// failure to None.
    /// </summary>
    public static bool IsFreeLicense()
    {
        return (LicenseType == LicenseType.None);
    }

    public static LicenseType LicenseType
    {
        get
        {
            LicenseType licenseType;
            bool isTrialLicense;
            int trialDaysLeft;
            GetCurrentLicense(out licenseType, out isTrialLicense, out trialDaysLeft);
            return licenseType;
        }
    }

    public static LicenseInfo CreateLicenseInfo(License license, bool enforceMajorVersion, bool enforceExpired)
    {
        return new LicenseInfo(license, enforceMajorVersion, enforceExpired);
    }
    /// <summary>
    /// Checks with expiry enforced but major version not enforced. Exceptions thrown while building
    /// LicenseInfo are not caught here and reach the caller.
    /// </summary>
    public static void EnsureFeatureLicensed(string featureString, License license)
    {
        LicenseInfo licInfo = new LicenseInfo(license, false, true);
        if (licInfo.LicenseType == LicenseType.None)
        {
            throw new LicenseException(GetUnsupportedFeatureMessage(featureString));
        }
    }

    public static string GetUnsupportedFeatureMessage(string featureString)
    {
        return string.Format(DialogStrings.UnsupportedFeature, featureString);
    }

    /// <summary>
    /// Validates the stored license with both major version and expiry enforced. Any exception
    /// yields None, false and 0 instead of propagating, so callers never see a failure.
    /// </summary>
    public static void GetCurrentLicense(out LicenseType licenseType, out bool isTrialLicense, out int trialDaysLeft)
    {
        try
        {
            GlobalSettings gs = GlobalSettings.Instance;
            LicenseInfo licInfo = new LicenseInfo(gs.License, true, true);
            licenseType = licInfo.LicenseType;
            isTrialLicense = licInfo.IsTrialLicense;
            trialDaysLeft = licInfo.TrialDaysLeft;
        }
        catch (Exception)
        {
            licenseType = LicenseType.None;
            isTrialLicense = false;
            trialDaysLeft = 0;
        }
    }

    /// <summary>
    /// The LicenseInfo check runs before any settings change, so if it throws for the key nothing
    /// is recorded or saved.
    /// </summary>
    public static void InstallLicense(string key, bool enforceMajorVersion, bool enforceExpired)
    {
        GlobalSettings gs = GlobalSettings.Instance;

        var newLicense = new License
        {
            LicenseKey = key,
            InstallDate = DateTime.Now
        };

        //Add to the trialLicenses collection to prevent future installs
        if (CreateLicenseInfo(newLicense, enforceMajorVersion, enforceExpired).IsTrialLicense)
        {
            // Each trial key is recorded at most once, matched by exact string comparison.
            if (!gs.TrialLicenses.Exists(l => l.LicenseKey == key))
            {
                gs.TrialLicenses.Add(newLicense);
            }
        }

        // The new license replaces the current one, and a single Save persists it together with
        // any trial record added above.
        gs.License = newLicense;
        GlobalSettings.Save();
    }

    /// <summary>
    /// Both enforcement flags are off, so an expired trial still counts as used. Only an entry of
    /// the given type for the running product's major version matches, so a trial from another
    /// major version does not block a new one. Entries that fail validation are skipped.
    /// </summary>
    public static bool HasTrialLicenseOfType(LicenseType licenseType)
    {
        foreach (License checkLicense in GlobalSettings.Instance.TrialLicenses)
        {
            try
            {
                LicenseInfo licInfo = new LicenseInfo(checkLicense, false, false);
                if (licInfo.LicenseType == licenseType && licInfo.MajorVersionLicensed == VersionHelper.GetMajorProductVersion())
                {
                    return true;
                }
            }
            catch (LicenseException)
            {
                // If the license is invalid, ignore it and move on.
            }
        }
        return false;
    }

    /// <summary>
    /// First refuses when a trial is active, then when one was used before, showing a distinct
    /// error for each. Only when both checks pass does it install the trial key.
    /// </summary>
    private static void StartTrial()
    {
        if (IsTrialActive())
        {
            DialogService.ShowError(DialogStrings.TrialAlreadyInstalled, null);
            return;
        }

        if (HasTrialLicenseOfType(LicenseType.Trial))
        {
            DialogService.ShowError(DialogStrings.TrialAlreadyUsed, null);
            return;
        }

        try
        {
            InstallLicense(Ciphers.TrialKey, true, true);
            DialogService.ShowInfo(DialogStrings.TrialInstallSuccess, null);
            // Tells listeners that global settings changed so they can reload the new license.
            WeakReferenceMessenger.Default.Send(new TaggedValue(GenericKeys.UpdateGlobalSettings));
        }
        catch (Exception ex)
        {
            // Errors are shown through the host's IDialogService. If none is registered, the error
            // is dropped silently.
            IDialogService dialogService = AppHost.GetCurrent().GetServices().GetService<IDialogService>();
            dialogService?.ShowError(ex, (Window)null);
        }
    }

    /// <summary>
    /// Starts a trial only when the Yes button is chosen; No or closing the dialog does nothing.
    /// Buttons are compared by instance.
    /// </summary>
    public static void ShowTrialOffer(Window owner)
    {
        using (TaskDialog taskDialog = new TaskDialog())
        {
            taskDialog.Width = 250;
            taskDialog.CenterParent = true;
            taskDialog.WindowTitle = string.Format(DialogStrings.TrialOfferTitle, GlobalStrings.ApplicationName);
            taskDialog.MainInstruction = DialogStrings.TrialOfferInstruction;
            taskDialog.Content = DialogStrings.TrialOfferContent;
            taskDialog.Footer = DialogStrings.TrialOfferFooter;
            taskDialog.FooterIcon = TaskDialogIcon.Information;
            taskDialog.MainIcon = TaskDialogIcon.Information;

            TaskDialogButton trialButton = new TaskDialogButton(ButtonType.Yes);
            taskDialog.Buttons.Add(trialButton);
            taskDialog.Buttons.Add(new TaskDialogButton(ButtonType.No));
            var result = taskDialog.ShowDialog(owner);
            if (result == trialButton)
            {
                StartTrial();
            }
        }
    }

    public static void ShowTrialNotice(Window owner, LicenseType licenseType, int trialDaysLeft)
    {
        using (TaskDialog taskDialog = new TaskDialog())
        {
            taskDialog.Width = 250;
            taskDialog.CenterParent = true;
            taskDialog.WindowTitle = string.Format(DialogStrings.TrialNoticeTitle, GlobalStrings.ApplicationName);
            taskDialog.MainInstruction = string.Format(DialogStrings.TrialNoticeInstruction, GlobalStrings.ApplicationName, trialDaysLeft.ToString());
            taskDialog.Content = string.Format(DialogStrings.TrialNoticeContent, licenseType);
            taskDialog.Footer = DialogStrings.TrialNoticeFooter;
            taskDialog.EnableHyperlinks = true;
            taskDialog.FooterIcon = TaskDialogIcon.Information;
            taskDialog.MainIcon = TaskDialogIcon.Warning;

            taskDialog.Buttons.Add(new TaskDialogButton(ButtonType.Close));
            TaskDialogButton installKeyButton = new TaskDialogButton(DialogStrings.TrialNoticeButtonInstallKey);
            taskDialog.Buttons.Add(installKeyButton);

            // Only the purchase link is handled. Any other href throws from inside this handler.
            taskDialog.HyperlinkClicked += delegate (object sender, HyperlinkClickedEventArgs e)
            {
                if (e.Href == GenericKeys.PurchaseLink)
                {
                    bool launched = PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteBuyNow);
                    if (!launched)
                    {
                        DialogService.ShowBrowserLaunchFailure();
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            };

            var result = taskDialog.ShowDialog(owner);
            if (result == installKeyButton)
            {
                // Broadcasts a request to switch to the about view. The install-key button itself
                // does not install anything.
                WeakReferenceMessenger.Default.Send(new TaggedValue(GenericKeys.SwitchToAboutId));
            }
        }
    }

    /// <summary>
    /// limitationText becomes the dialog body, and the footer holds the learn-more link handled
    /// below.
    /// </summary>
    public static void ShowLicenseLimit(Window owner, string limitationText)
    {
        using (TaskDialog taskDialog = new TaskDialog())
        {
            taskDialog.Width = 250;
            taskDialog.CenterParent = true;
            taskDialog.WindowTitle = string.Format(DialogStrings.LicenseLimitTitle, GlobalStrings.ApplicationName);
            taskDialog.MainInstruction = DialogStrings.LicenseLimitInstruction;
            taskDialog.Footer = GenericKeys.LearnMoreLink;
            taskDialog.Content = limitationText;
            taskDialog.EnableHyperlinks = true;
            taskDialog.FooterIcon = TaskDialogIcon.Information;
            taskDialog.MainIcon = TaskDialogIcon.Warning;

            taskDialog.Buttons.Add(new TaskDialogButton(ButtonType.Close));
            var startTrialButton = new TaskDialogButton(DialogStrings.LicenseLimitButtonStartTrial);
            taskDialog.Buttons.Add(startTrialButton);
            var purchaseButton = new TaskDialogButton(DialogStrings.LicenseLimitButtonUpgrade);
            taskDialog.Buttons.Add(purchaseButton);

            taskDialog.HyperlinkClicked += delegate (object sender, HyperlinkClickedEventArgs e)
            {
                if (e.Href == GenericKeys.FeaturesLink)
                {
                    bool launched = PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteFeaturesPrices);
                    if (!launched)
                    {
                        DialogService.ShowBrowserLaunchFailure();
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            };

            var result = taskDialog.ShowDialog(owner);
            // Start trial opens the trial offer after this dialog returns, while it is still
            // undisposed. Upgrade opens the buy page in the browser. Close does nothing.
            if (result == startTrialButton)
            {
                ShowTrialOffer(owner);
            }
            else if (result == purchaseButton)
            {
                bool launched = PathHelper.OpenWebLink(GlobalStrings.ProductWebsiteBuyNow);
                if (!launched)
                {
                    DialogService.ShowBrowserLaunchFailure();
                }
            }
        }
    }
}
