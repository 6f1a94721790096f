namespace PermissionsReporter.Licensing;

/// <summary>
/// A licence key that is not accepted, or a feature the licence does not cover.
/// </summary>
public class LicenseException : Exception
{
    public LicenseException(string message) : base(message) { }
}
