/*
 * Checks that LicenseInfo gives LicenseType.None for a License with no key, and that it throws
 * LicenseException for a non-empty key.
 */
using PermissionsReporter.Licensing;
using Xunit;

namespace PermissionsReporter.Tests;

public class LicensingTests
{
    [Fact]
    public void EmptyKey_IsFreeEdition()
    {
        var info = new LicenseInfo(new License(), true, true);

        Assert.Equal(LicenseType.None, info.LicenseType);
    }

    [Fact]
    public void AnyOtherKey_IsRefused()
    {
        var license = new License { LicenseKey = "ABCD-1234-EFGH-5678", InstallDate = DateTime.Now };

        Assert.Throws<LicenseException>(() => new LicenseInfo(license, false, false));
    }
}
