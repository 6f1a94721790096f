/*
 * Reads and sets NTFS attributes through raw device-control calls: it turns on default compression
 * for an open file handle, and it reads a reparse point's target names. GetLinkTargetInfo opens
 * the path without following the link and asks for the reparse data in a fixed-size unmanaged
 * buffer. It then reads the header's tag and, for mount points and symbolic links, decodes the
 * UTF-16 substitute and print names. Failures in these steps end in a null result rather than an
 * exception.
 */
using Microsoft.Win32.SafeHandles;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using PermissionsReporter.Core.NativeMethods;
using PermissionsReporter.Core.Utility;

namespace PermissionsReporter.Core.FileSystem;

public static class NtfsHelper
{
    private const int FsCtlSetCompression = 0x9C040;
    private const int FsCtlGetReparsePoint = 0x900A8;
    private const int MaximumReparseDataBufferSize = 16384;
    private const short CompressionFormatDefault = 1;
    private const uint GenericRead = 0x80000000u;
    private const uint FileShareReadWrite = 3u;
    private const uint OpenExisting = 3u;
    private const uint OpenReparsePointWithBackupSemantics = 0x02200000u;

    /// <summary>
    /// Swallows every exception from EnableCompression, so callers only learn success or failure,
    /// not the Win32 error.
    /// </summary>
    public static bool TryEnableCompression(SafeFileHandle handle)
    {
        try
        {
            EnableCompression(handle);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// DeviceIoControl2 reports failure as zero, and the last Win32 error is turned into a
    /// Win32Exception.
    /// </summary>
    public static void EnableCompression(SafeFileHandle handle)
    {
        var lpBytesReturned = 0;

        // The only input the request carries is this single short holding the default compression
        // format.
        short lpInBuffer = CompressionFormatDefault;
        if (WindowsApi.DeviceIoControl2(handle, FsCtlSetCompression, ref lpInBuffer, sizeof(short),
                IntPtr.Zero, 0, ref lpBytesReturned, IntPtr.Zero) == 0)
            throw new Win32Exception(Marshal.GetLastWin32Error());
    }

    public static LinkTargetInfo? GetLinkTargetInfo(string reparsePath)
    {
        // The flag set is named for opening the reparse point itself with backup semantics, so the
        // link is read rather than followed. The handle is disposed once the lookup returns.
        using var fileHandle = NativeMethods.Files.CreateFile(PathCommon.GetLongPath(reparsePath), GenericRead,
            FileShareReadWrite, IntPtr.Zero, OpenExisting, OpenReparsePointWithBackupSemantics, 0);
        return GetLinkTargetInfo(fileHandle);
    }

    private static LinkTargetInfo? GetLinkTargetInfo(SafeFileHandle fileHandle)
    {
        // A null buffer means the reparse request failed, for example on a path that is not a
        // reparse point. The using statement frees the unmanaged memory on every return path
        // below.
        using var resultBuffer = CreateReparsePointOutputBuffer(fileHandle);
        if (resultBuffer == null)
            return null;
        var reparseDataBuffer = resultBuffer.PtrToStructure<ReparseDataBufferHeader>(0);
        // Offset of the StructData member inside the header, which is where the tag-specific
        // structure begins.
        var structDataOffset = (int)Marshal.OffsetOf<ReparseDataBufferHeader>("<StructData>k__BackingField").ToInt64();
        // The header offset plus the offset of the name block inside the tag's own structure gives
        // the absolute byte position of the names. For any tag other than a mount point the
        // symbolic-link layout is used, but the default case discards it.
        var nameDataOffset = (int)(structDataOffset + (reparseDataBuffer.ReparseTag == ReparsePointTag.MountPoint
            ? Marshal.OffsetOf<MountPointReparseBuffer>("<StructData>k__BackingField")
            : Marshal.OffsetOf<SymbolicLinkReparseBuffer>("<StructData>k__BackingField")).ToInt64());
        switch (reparseDataBuffer.ReparseTag)
        {
            case ReparsePointTag.MountPoint:
            {
                var mountPointReparseBuffer = resultBuffer.PtrToStructure<MountPointReparseBuffer>(structDataOffset);
                // Name offsets and lengths are in bytes relative to the start of the name data.
                // The copy therefore starts at nameDataOffset and takes the rest of the buffer, keeping
                // every offset inside the allocation.
                var nameData = new byte[MaximumReparseDataBufferSize - nameDataOffset];
                resultBuffer.CopyTo(nameDataOffset, nameData);
                return new LinkTargetInfo(
                    Encoding.Unicode.GetString(nameData, mountPointReparseBuffer.SubstituteNameOffset,
                        mountPointReparseBuffer.SubstituteNameLength),
                    Encoding.Unicode.GetString(nameData, mountPointReparseBuffer.PrintNameOffset,
                        mountPointReparseBuffer.PrintNameLength));
            }
            case ReparsePointTag.SymLink:
            {
                var symbolicLinkReparseBuffer = resultBuffer.PtrToStructure<SymbolicLinkReparseBuffer>(structDataOffset);
                var nameData = new byte[MaximumReparseDataBufferSize - nameDataOffset];
                resultBuffer.CopyTo(nameDataOffset, nameData);
                // Unlike the mount-point case, this also passes the link's Flags. Example:
                // PrintNameOffset 20 and PrintNameLength 12 decode bytes 20 to 31 of nameData as 6
                // UTF-16 characters.
                return new SymbolicLinkTargetInfo(
                    Encoding.Unicode.GetString(nameData, symbolicLinkReparseBuffer.SubstituteNameOffset,
                        symbolicLinkReparseBuffer.SubstituteNameLength),
                    Encoding.Unicode.GetString(nameData, symbolicLinkReparseBuffer.PrintNameOffset,
                        symbolicLinkReparseBuffer.PrintNameLength), symbolicLinkReparseBuffer.Flags);
            }
            // Reparse tags other than mount points and symbolic links give no target info.
            default:
                return null;
        }
    }

    /// <summary>
    /// Allocates the maximum reparse buffer size so a single request can receive any reparse data.
    /// On failure the buffer is disposed here; on success ownership passes to the caller.
    /// </summary>
    private static SafeGlobalMemoryBufferHandle? CreateReparsePointOutputBuffer(SafeFileHandle fileHandle)
    {
        var safeGlobalMemoryBufferHandle = new SafeGlobalMemoryBufferHandle(MaximumReparseDataBufferSize);
        if (!WindowsApi.DeviceIoControl(fileHandle, FsCtlGetReparsePoint, IntPtr.Zero, 0U,
                safeGlobalMemoryBufferHandle, (uint)safeGlobalMemoryBufferHandle.Capacity, out _, IntPtr.Zero))
        {
            safeGlobalMemoryBufferHandle.Dispose();
            return null;
        }

        return safeGlobalMemoryBufferHandle;
    }
}
