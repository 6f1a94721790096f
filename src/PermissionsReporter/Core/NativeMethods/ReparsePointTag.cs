namespace PermissionsReporter.Core.NativeMethods;

/// <summary>
/// Reparse point tags (winnt.h IO_REPARSE_TAG_*).
/// </summary>
public enum ReparsePointTag : uint
{
    None = 0,
    MountPoint = 0xA0000003,
    SymLink = 0xA000000C,
    Dfs = 0x8000000A,
    Wci = 0x80000018,
    Wci1 = 0x90001018,
    ProjFs = 0x9000001C
}
