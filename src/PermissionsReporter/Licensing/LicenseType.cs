namespace PermissionsReporter.Licensing;

public enum LicenseType
{
    /// <summary>
    /// The free edition: no licence key.
    /// </summary>
    None,
    Trial,
    Professional
}
