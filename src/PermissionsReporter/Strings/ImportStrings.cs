namespace PermissionsReporter.Strings;

using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
/// Provides strongly-typed access to the IMPORT resource file.
/// </summary>
[GeneratedCode("StronglyTypedResourceBuilder", "1.0.0.0")]
[DebuggerNonUserCode]
public static class ImportStrings
{
    private static ResourceManager? _resourceMan;
    private static CultureInfo? _resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public static ResourceManager ResourceManager => _resourceMan ??= new ResourceManager(ResourceStringLoader.GetString(401103774), typeof(ImportStrings).Assembly);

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

    // --- Import view. ---
    public static string ViewTitle => L(ResourceStringLoader.GetString(401123711));
    public static string ImportingBusyText => L(ResourceStringLoader.GetString(401117742));
    public static string SourceFilePathHeader => L(ResourceStringLoader.GetString(401103440));
    public static string SourceFilePathWatermark => L(ResourceStringLoader.GetString(401103413));
    public static string ImportOptionsHeader => L(ResourceStringLoader.GetString(401103403));
    public static string ImportFolderRequiredLabel => L(ResourceStringLoader.GetString(401103373));
    public static string ImportFileDataLabel => L(ResourceStringLoader.GetString(401103597));
    public static string ImportShareDataLabel => L(ResourceStringLoader.GetString(401103559));
    public static string ImportOwnerDataLabel => L(ResourceStringLoader.GetString(401103544));
    public static string ImportLogDataLabel => L(ResourceStringLoader.GetString(401103517));
}
