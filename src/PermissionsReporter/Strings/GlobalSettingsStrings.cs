namespace PermissionsReporter.Strings;

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
/// Provides strongly-typed access to the GLOBALSETTINGS resource file.
/// </summary>
[GeneratedCode("StronglyTypedResourceBuilder", "1.0.0.0")]
[DebuggerNonUserCode]
public static class GlobalSettingsStrings
{
    private static ResourceManager? _resourceMan;
    private static CultureInfo? _resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public static ResourceManager ResourceManager => _resourceMan ??= new ResourceManager(ResourceStringLoader.GetString(401102335), typeof(GlobalSettingsStrings).Assembly);

    /// <summary>
    /// Gets or sets the culture, overriding the thread's current UI culture.
    /// </summary>
    public static CultureInfo? Culture
    {
        get => _resourceCulture;
        set => _resourceCulture = value;
    }

    // We provide null-safe wrappers around ResourceManager.GetString to avoid CS8603
    // warnings since the generated Designer.cs returns null.
    private static string L(string key) => ResourceManager.GetString(key, _resourceCulture) ?? string.Empty;

    // --- Email tab busy indicator. ---
    /// <summary>Sending test message status text shown in the busy indicator overlay.</summary>
    public static string EmailSendingTestBusyText => L(ResourceStringLoader.GetString(401102265));

    // --- Email tab. ---
    /// <summary>Radio button label for the custom SMTP server option.</summary>
    public static string EmailProviderCustomLabel => L(ResourceStringLoader.GetString(401102238));
    /// <summary>Label for the SMTP server address watermark text box.</summary>
    public static string EmailSmtpServerLabel => L(ResourceStringLoader.GetString(401101951));
    /// <summary>Label for the SMTP port numeric input box.</summary>
    public static string EmailPortLabel => L(ResourceStringLoader.GetString(401101904));
    /// <summary>Label for the sender From address watermark text box.</summary>
    public static string EmailFromAddressLabel => L(ResourceStringLoader.GetString(401101903));
    /// <summary>Watermark hint text shown inside the From Address text box when empty.</summary>
    public static string EmailFromAddressWatermark => L(ResourceStringLoader.GetString(401101859));
    /// <summary>Label for the encryption method combo box.</summary>
    public static string EmailEnableEncryptionLabel => L(ResourceStringLoader.GetString(401101827));
    /// <summary>Label for the accept-all-certificates checkbox.</summary>
    public static string EmailAcceptAllCertificatesLabel => L(ResourceStringLoader.GetString(401102050));
    /// <summary>Button label to launch OAuth authorization with Google/Gmail.</summary>
    public static string EmailAuthorizeGmailLabel => L(ResourceStringLoader.GetString(401102024));
    /// <summary>Button label to launch OAuth authorization with Microsoft 365.</summary>
    public static string EmailAuthorizeMicrosoft365Label => L(ResourceStringLoader.GetString(401101993));
    /// <summary>Button label to clear stored OAuth credentials and disconnect.</summary>
    public static string EmailDisconnectLabel => L(ResourceStringLoader.GetString(401101687));
    /// <summary>Description text shown above the Authorize button explaining the OAuth step.</summary>
    public static string EmailAuthClickDescription => L(ResourceStringLoader.GetString(401101672));
    /// <summary>Prefix label displayed next to the authenticated account email address.</summary>
    public static string EmailAuthorizedAsLabel => L(ResourceStringLoader.GetString(401101640));
    /// <summary>Watermark text shown in the email read-only when no account is authorized.</summary>
    public static string EmailNotAuthorizedWatermark => L(ResourceStringLoader.GetString(401101615));
    /// <summary>Warning shown when Microsoft 365 OAuth token has expired.</summary>
    public static string EmailMicrosoft365TokenWarning => L(ResourceStringLoader.GetString(401101577));
    /// <summary>Warning shown when Gmail OAuth token has expired.</summary>
    public static string EmailGmailTokenWarning => L(ResourceStringLoader.GetString(401101781));
    /// <summary>Label above the test message controls on the email settings tab.</summary>
    public static string EmailSendTestMessageLabel => L(ResourceStringLoader.GetString(401101768));
    /// <summary>Header label for the subject and body group box.</summary>
    public static string EmailSubjectAndBodyHeader => L(ResourceStringLoader.GetString(401101736));
    /// <summary>Label for the subject watermark text box.</summary>
    public static string EmailSubjectLabel => L(ResourceStringLoader.GetString(401101704));
    /// <summary>Watermark text shown inside the subject text box when empty.</summary>
    public static string EmailSubjectWatermark => L(ResourceStringLoader.GetString(401101408));
    /// <summary>Watermark text shown inside the message body text box when empty.</summary>
    public static string EmailMessageBodyWatermark => L(ResourceStringLoader.GetString(401101380));

    // --- Settings view. ---
    /// <summary>View title shown when the Settings view is active.</summary>
    public static string ViewTitle => L(ResourceStringLoader.GetString(401123711));

    // --- Tab labels. ---
    public static string TabGeneral => L(ResourceStringLoader.GetString(401101348));
    public static string TabUserInterface => L(ResourceStringLoader.GetString(401101335));
    public static string TabEmail => L(ResourceStringLoader.GetString(401101324));
    public static string TabPerformance => L(ResourceStringLoader.GetString(401101565));
    public static string TabHttpProxy => L(ResourceStringLoader.GetString(401101544));

    // --- General tab. ---
    public static string GeneralSettingsHeader => L(ResourceStringLoader.GetString(401101509));
    public static string GeneralLanguageLabel => L(ResourceStringLoader.GetString(401101497));
    public static string GeneralEnableAutoUpdateChecksLabel => L(ResourceStringLoader.GetString(401101458));
    public static string GeneralAutoReloadLastProjectLabel => L(ResourceStringLoader.GetString(401101157));
    public static string GeneralApplyNtfsCompressionLabel => L(ResourceStringLoader.GetString(401101133));
    public static string GeneralEnableCrashReportingLabel => L(ResourceStringLoader.GetString(401101098));
    public static string GeneralAddDrivesNewProjectsLabel => L(ResourceStringLoader.GetString(401101299));
    public static string GeneralMaxLogEntriesLabel => L(ResourceStringLoader.GetString(401101272));
    public static string GeneralMaxLogEntriesRangeLabel => L(ResourceStringLoader.GetString(401101240));

    // --- General tab: Permissions Display section. ---
    public static string GeneralPermissionsDisplayHeader => L(ResourceStringLoader.GetString(401101191));
    public static string GeneralPermissionMergeModeLabel => L(ResourceStringLoader.GetString(401100909));
    public static string GeneralPermissionMergeNoneLabel => L(ResourceStringLoader.GetString(401100875));
    public static string GeneralPermissionMergeScopesLabel => L(ResourceStringLoader.GetString(401100817));
    public static string GeneralPermissionMergeScopesRightsLabel => L(ResourceStringLoader.GetString(401101049));
    public static string GeneralPermissionMergeDescription => L(ResourceStringLoader.GetString(401101007));

    // --- General tab: Shell Context Menu section. ---
    public static string GeneralShellContextMenuHeader => L(ResourceStringLoader.GetString(401100951));
    public static string GeneralShellContextMenuLoadProjectLabel => L(ResourceStringLoader.GetString(401104755));
    public static string GeneralShellContextMenuPathWatermark => L(ResourceStringLoader.GetString(401104705));

    // --- HTTP Proxy tab. ---
    public static string HttpProxySettingsHeader => L(ResourceStringLoader.GetString(401104682));
    public static string HttpProxyEnableProxyLabel => L(ResourceStringLoader.GetString(401104648));
    public static string HttpProxyAddressLabel => L(ResourceStringLoader.GetString(401104872));
    public static string HttpProxyUsernameLabel => L(ResourceStringLoader.GetString(401104844));
    public static string HttpProxyDomainLabel => L(ResourceStringLoader.GetString(401104803));
    public static string HttpProxyPasswordLabel => L(ResourceStringLoader.GetString(401104772));
    public static string HttpProxyPortLabel => L(ResourceStringLoader.GetString(401104507));
    public static string HttpProxyDescription => L(ResourceStringLoader.GetString(401104466));

    // --- Performance tab. ---
    public static string PerformanceSettingsHeader => L(ResourceStringLoader.GetString(401104439));
    public static string PerformanceEnableAccountCacheLabel => L(ResourceStringLoader.GetString(401104407));
    public static string PerformanceResolveObjectStateLabel => L(ResourceStringLoader.GetString(401104638));
    public static string PerformanceLowPriorityIoLabel => L(ResourceStringLoader.GetString(401104577));
    public static string PerformanceResolveHistoricalSidsLabel => L(ResourceStringLoader.GetString(401104557));
    public static string PerformanceLdapReferralChasingLabel => L(ResourceStringLoader.GetString(401104241));
    public static string PerformanceRemoteSamResolutionLabel => L(ResourceStringLoader.GetString(401104219));
    public static string PerformanceLdapTimeoutLabel => L(ResourceStringLoader.GetString(401104173));
    public static string PerformanceLdapTimeoutRangeLabel => L(ResourceStringLoader.GetString(401104143));

    // --- Performance tab: Threading Model section. ---
    public static string PerformanceThreadingModelHeader => L(ResourceStringLoader.GetString(401104340));
    public static string PerformanceThreadingSingleLabel => L(ResourceStringLoader.GetString(401104306));
    public static string PerformanceThreadingNormalLabel => L(ResourceStringLoader.GetString(401104280));
    public static string PerformanceThreadingAggressiveLabel => L(ResourceStringLoader.GetString(401103974));
    public static string PerformanceThreadingHyperAggressiveLabel => L(ResourceStringLoader.GetString(401103944));
    public static string PerformanceThreadingDescription => L(ResourceStringLoader.GetString(401103897));

    // --- User Interface tab. ---
    public static string UserInterfaceSettingsHeader => L(ResourceStringLoader.GetString(401104103));
    public static string UserInterfaceApplyPermissionsColorsLabel => L(ResourceStringLoader.GetString(401104065));
    public static string UserInterfaceEnableTooltipsLabel => L(ResourceStringLoader.GetString(401104022));
    public static string UserInterfaceFlashTaskbarLabel => L(ResourceStringLoader.GetString(401103743));
    public static string UserInterfaceDetailViewPageSizeLabel => L(ResourceStringLoader.GetString(401103706));
    public static string UserInterfaceDetailViewPageSizeRangeLabel => L(ResourceStringLoader.GetString(401103663));
    public static string UserInterfaceDetailViewButtonCountLabel => L(ResourceStringLoader.GetString(401103871));
    public static string UserInterfaceDetailViewButtonCountRangeLabel => L(ResourceStringLoader.GetString(401103821));
}
