namespace PermissionsReporter;

/// <summary>
/// Names of the template parts that code looks up with GetTemplateChild; the styles in
/// MainWindowStyle.xaml give their parts these names.
/// </summary>
public static class Ids
{
    /// <summary>The outer border of a ChromeWindow's template.</summary>
    public const string WindowRoot = "PART_WindowRoot";
}
