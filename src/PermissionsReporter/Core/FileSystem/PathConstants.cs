namespace PermissionsReporter.Core.FileSystem;

/// <summary>
/// Fixed parts of Windows paths used when paths are built and split.
/// </summary>
public static class PathConstants
{
    public const char DirectorySeparatorChar = '\\';

    /// <summary>
    /// Appended to a folder path ending in a separator to list everything in it.
    /// </summary>
    public const string WildCardMatchAll = "*";
}
