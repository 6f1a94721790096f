namespace PermissionsReporter.Strings;

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
/// Provides strongly-typed access to the LICENSE resource file.
/// </summary>
[GeneratedCode("StronglyTypedResourceBuilder", "1.0.0.0")]
[DebuggerNonUserCode]
public static class LicenseStrings
{
    private static ResourceManager? _resourceMan;
    private static CultureInfo? _resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public static ResourceManager ResourceManager => _resourceMan ??= new ResourceManager(ResourceStringLoader.GetString(401103220), typeof(LicenseStrings).Assembly);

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

    // --- License view. ---
    public static string ViewTitle => L(ResourceStringLoader.GetString(401123711));
    public static string LearnAboutUpgradesLink => L(ResourceStringLoader.GetString(401103177));
    public static string CurrentLicenseHeader => L(ResourceStringLoader.GetString(401103148));
    public static string CurrentKeyLabel => L(ResourceStringLoader.GetString(401103105));
    public static string LicenseTypeLabel => L(ResourceStringLoader.GetString(401103359));
    public static string LicenseExpiresLabel => L(ResourceStringLoader.GetString(401103316));
    public static string CopyLicenseKeyLabel => L(ResourceStringLoader.GetString(401103310));
    public static string RemoveLicenseLabel => L(ResourceStringLoader.GetString(401103264));
    public static string NewLicenseHeader => L(ResourceStringLoader.GetString(401103259));
    public static string NewLicensePrompt => L(ResourceStringLoader.GetString(401102960));
    public static string UpgradePolicyHeader => L(ResourceStringLoader.GetString(401102953));
    public static string UpgradePolicyIntro => L(ResourceStringLoader.GetString(401102915));
    public static string UpgradePolicyLinkText => L(ResourceStringLoader.GetString(401102906));
    public static string UpgradePolicyOutro => L(ResourceStringLoader.GetString(401102878));

    // --- License-type labels. ---
    public static string FreeEditionExportLimitFormat => L(ResourceStringLoader.GetString(401103089));
}
