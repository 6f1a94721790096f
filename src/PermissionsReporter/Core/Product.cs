namespace PermissionsReporter.Core;

/// <summary>
/// Names under which the program keeps its files.
/// </summary>
public static class Product
{
    /// <summary>
    /// Folder name under the user's and the common application data folders.
    /// </summary>
    public const string Folder = "Permissions Reporter";
}
