namespace PermissionsReporter.Licensing;

/// <summary>
/// The checked state of a licence. An empty key is the free edition. No key verification ships
/// with the source, so every other key is refused with a LicenseException.
/// </summary>
public class LicenseInfo
{
    public LicenseInfo(License license, bool enforceMajorVersion, bool enforceExpired)
    {
        ArgumentNullException.ThrowIfNull(license);

        if (!string.IsNullOrWhiteSpace(license.LicenseKey))
        {
            throw new LicenseException("The licence key is not valid.");
        }

        LicenseType = LicenseType.None;
    }

    public LicenseType LicenseType { get; }
    public bool IsTrialLicense => LicenseType == LicenseType.Trial;
    public bool IsFreeLicense => LicenseType == LicenseType.None;
    /// <summary>DateTime.MinValue: the free edition never expires.</summary>
    public DateTime ProductExpires => DateTime.MinValue;
    public int TrialDaysLeft => 0;
    public int MajorVersionLicensed => 0;
}
