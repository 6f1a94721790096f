namespace PermissionsReporter.CoreStd.Utility;

/// <summary>
/// Messenger tags and the hyperlink ids that the licence dialogs put in their footers and compare
/// in their HyperlinkClicked handlers.
/// </summary>
public static class GenericKeys
{
    public const string UpdateGlobalSettings = nameof(UpdateGlobalSettings);
    public static string SwitchToAboutId => ResourceStringLoader.GetString(401135844);

    /// <summary>Href of the purchase link in DialogStrings.TrialNoticeFooter.</summary>
    public const string PurchaseLink = "purchase";
    public const string FeaturesLink = "features";

    /// <summary>Footer of the licence-limit dialog: one link to the features page.</summary>
    public const string LearnMoreLink = "<a href=\"" + FeaturesLink + "\">" + GlobalStrings.ProductWebsiteFeaturesPrices + "</a>";
}

/// <summary>
/// The built-in trial key. No key material ships with the source, so this is a marker that is no
/// key: LicenseInfo refuses it like every other non-empty key, and starting a trial fails.
/// </summary>
public static class Ciphers
{
    public const string TrialKey = "TRIAL-KEY-NOT-INCLUDED";
}
