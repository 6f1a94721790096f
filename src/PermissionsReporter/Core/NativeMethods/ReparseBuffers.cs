using System.Runtime.InteropServices;

namespace PermissionsReporter.Core.NativeMethods;

/// <summary>
/// Fixed head of REPARSE_DATA_BUFFER; StructData marks where the tag-specific buffer starts.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ReparseDataBufferHeader
{
    public ReparsePointTag ReparseTag;
    public ushort ReparseDataLength;
    public ushort Reserved;
    public byte StructData { get; set; }
}

/// <summary>
/// MountPointReparseBuffer of REPARSE_DATA_BUFFER; offsets and lengths are in bytes from
/// StructData (PathBuffer).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MountPointReparseBuffer
{
    public ushort SubstituteNameOffset;
    public ushort SubstituteNameLength;
    public ushort PrintNameOffset;
    public ushort PrintNameLength;
    public byte StructData { get; set; }
}

/// <summary>
/// SymbolicLinkReparseBuffer of REPARSE_DATA_BUFFER; offsets and lengths are in bytes from
/// StructData (PathBuffer).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SymbolicLinkReparseBuffer
{
    public ushort SubstituteNameOffset;
    public ushort SubstituteNameLength;
    public ushort PrintNameOffset;
    public ushort PrintNameLength;
    public SymbolicLinkFlags Flags;
    public byte StructData { get; set; }
}

[Flags]
public enum SymbolicLinkFlags : uint
{
    Absolute = 0,
    Relative = 1
}
