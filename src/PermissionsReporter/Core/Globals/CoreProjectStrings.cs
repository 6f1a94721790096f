namespace PermissionsReporter.Core.Globals;

/// <summary>
/// Fixed names of project files.
/// </summary>
public static class CoreProjectStrings
{
    /// <summary>The extension of a saved project, as the project file dialogs use it.</summary>
    public const string FILE_EXTENSION = ".psp";
}
