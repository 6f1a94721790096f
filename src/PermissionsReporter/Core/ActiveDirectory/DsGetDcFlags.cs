namespace PermissionsReporter.Core.ActiveDirectory;

public partial class DomainControllerHelper
{
	/// <summary>
	/// Flags of DsGetDcNameW (dsgetdc.h).
	/// </summary>
	[Flags]
	private enum DsGetDcFlags : uint
	{
		/// <summary>
		/// Values follow dsgetdc.h bit for bit and are OR-ed together as one uint mask.
		/// </summary>
		DS_DIRECTORY_SERVICE_PREFERRED = 0x00000020,
		DS_IS_FLAT_NAME = 0x00010000,
		DS_IS_DNS_NAME = 0x00020000,
		DS_RETURN_DNS_NAME = 0x40000000,
		DS_RETURN_FLAT_NAME = 0x80000000
	}
}
