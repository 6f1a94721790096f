namespace PermissionsReporter.Core.NativeMethods;

/// <summary>
/// Parts of a security descriptor to read or write (winnt.h).
/// </summary>
[Flags]
public enum SECURITY_INFORMATION : uint
{
    OWNER_SECURITY_INFORMATION = 0x00000001,
    GROUP_SECURITY_INFORMATION = 0x00000002,
    DACL_SECURITY_INFORMATION = 0x00000004,
    SACL_SECURITY_INFORMATION = 0x00000008
}
