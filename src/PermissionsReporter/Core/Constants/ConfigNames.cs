namespace PermissionsReporter.Core.Constants;

/// <summary>
/// Sections of the per-user settings that RegistrySettings reads and writes.
/// </summary>
public static class ConfigSectionNames
{
    public const string CompareReports = "CompareReports";
}

/// <summary>
/// Value names inside the ConfigSectionNames sections.
/// </summary>
public static class ConfigKeys
{
    public const string SourceReport = "SourceReport";
    public const string TargetReport = "TargetReport";
    public const string WrapDescriptionColumn = "WrapDescriptionColumn";
}
