namespace PermissionsReporter.Core.NativeMethods;

/// <summary>
/// Reparse point tags (winnt.h IO_REPARSE_TAG_*).
/// </summary>
public enum ReparsePointTag : uint
{
    None = 0,
    MountPoint = 0xA0000003,
    SymLink = 0xA000000C
}
