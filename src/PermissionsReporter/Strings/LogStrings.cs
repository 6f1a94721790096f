namespace PermissionsReporter.Strings;

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
/// Provides strongly-typed access to the LOG resource file.
/// </summary>
[GeneratedCode("StronglyTypedResourceBuilder", "1.0.0.0")]
[DebuggerNonUserCode]
public static class LogStrings
{
    private static ResourceManager? _resourceMan;
    private static CultureInfo? _resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public static ResourceManager ResourceManager => _resourceMan ??= new ResourceManager(ResourceStringLoader.GetString(401103058), typeof(LogStrings).Assembly);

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

    // --- Log view. ---
    public static string ShowWarningsTooltip => L(ResourceStringLoader.GetString(401103019));
    public static string WarningsStringFormat => L(ResourceStringLoader.GetString(401102989));
    public static string ShowErrorsTooltip => L(ResourceStringLoader.GetString(401098598));
    public static string ErrorsStringFormat => L(ResourceStringLoader.GetString(401098590));
    public static string RefreshTooltip => L(ResourceStringLoader.GetString(401098545));
    public static string SaveTooltip => L(ResourceStringLoader.GetString(401098540));
    public static string SaveCsvPerEntryFileType => L(ResourceStringLoader.GetString(401098526));
    public static string SaveCsvPerOccurrenceFileType => L(ResourceStringLoader.GetString(401098748));
    public static string FindTooltip => L(ResourceStringLoader.GetString(401098713));
    public static string HelpTooltip => L(ResourceStringLoader.GetString(401098699));
    public static string DateTimeColumnHeader => L(ResourceStringLoader.GetString(401098661));
    public static string SeverityColumnHeader => L(ResourceStringLoader.GetString(401098654));
    public static string MessageColumnHeader => L(ResourceStringLoader.GetString(401098355));
    public static string DateTimeDetailLabel => L(ResourceStringLoader.GetString(401098325));
    public static string PathDetailLabel => L(ResourceStringLoader.GetString(401098319));
    public static string MessageDetailLabel => L(ResourceStringLoader.GetString(401098277));
    public static string CopyClipboardTooltip => L(ResourceStringLoader.GetString(401098268));
    public static string CopyAllPathsTooltip => L(ResourceStringLoader.GetString(401098481));
    public static string EventLogWindowTitleFormat => L(ResourceStringLoader.GetString(401098475));
    public static string DefaultExportFileName => L(ResourceStringLoader.GetString(401117573));
}
