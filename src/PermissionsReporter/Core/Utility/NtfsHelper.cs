/*
 * Works with NTFS through DeviceIoControl. It can turn on compression for an open file handle, and
 * it can read a reparse point's data to recover its substitute name and print name. The path-based
 * overload opens a handle, passes it to the handle-based overload, and disposes it at the end.
 * That overload fills a 16384-byte native buffer through GetReparseData. It then reads the header,
 * chooses the mount-point or symbolic-link layout, and decodes both names as UTF-16.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using PermissionsReporter.Core.NativeMethods;

namespace PermissionsReporter.Core.Utility
{
  public static class NtfsHelper
  {
    /// <summary>
    /// Every exception is swallowed here and reported as false.
    /// </summary>
    public static bool TryEnableCompression(SafeFileHandle handle)
    {
      try
      {
        NtfsHelper.EnableCompression(handle);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static void EnableCompression(SafeFileHandle handle)
    {
      uint lpBytesReturned = 0;
      short ioControlCode = 1;
      // The two-byte value is passed by reference as the input buffer, with its size given as 2.
      if (WindowsApi.DeviceIoControl2(handle, 0x9C040U, ref ioControlCode, 2U, IntPtr.Zero, 0U, ref lpBytesReturned,
        IntPtr.Zero)) return;
      // Converts the last Win32 error to an HRESULT and throws the matching exception.
      Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
    }

    public static Core.NativeMethods.LinkTargetInfo GetLinkTargetInfo(string reparsePath)
    {
      using SafeFileHandle safeHandle = Core.NativeMethods.Files.CreateFile(PermissionsReporter.Core.FileSystem.PathCommon.GetLongPath(reparsePath), 2147483648U, 3U, IntPtr.Zero, 3U,
        35651584U, 0U);
      return NtfsHelper.GetLinkTargetInfo(safeHandle, reparsePath);
    }

    public static Core.NativeMethods.LinkTargetInfo GetLinkTargetInfo(SafeFileHandle safeHandle, string reparsePath)
    {
      using SafeGlobalMemoryBufferHandle globalMemoryBufferHandle = NtfsHelper.GetReparseData(safeHandle, reparsePath);
      var reparseDataBufferHeader = globalMemoryBufferHandle.PtrToStructure<ReparseDataBufferHeader>(0);
      var reparseBufferOffset = Marshal.OffsetOf<ReparseDataBufferHeader>("ReparseBuffer").ToInt32();
      IntPtr pathBufferFieldOffset;
      // Any tag other than a mount point uses the symbolic-link layout to find the path offset.
      // Tags that are neither kind still throw in the switch below.
      if (reparseDataBufferHeader.ReparseTag != ReparsePointTag.MountPoint)
        pathBufferFieldOffset = Marshal.OffsetOf<NativeMethods.SymbolicLinkReparseBuffer>("PathBuffer");
      else
        pathBufferFieldOffset = Marshal.OffsetOf<MountPointReparseBuffer>("PathBuffer");
      // The absolute start of the name data is the ReparseBuffer offset in the header plus the
      // PathBuffer offset in the tag's struct. For example, with 8 and 8, the names start at byte
      // 16, and destination holds the remaining 16368 bytes.
      var pathBufferOffset = (int)(reparseBufferOffset + pathBufferFieldOffset.ToInt64());
      var destination = new byte[16384 - pathBufferOffset];
      switch (reparseDataBufferHeader.ReparseTag)
      {
        case ReparsePointTag.MountPoint:
          var mountPointReparseBuffer = globalMemoryBufferHandle.PtrToStructure<MountPointReparseBuffer>(reparseBufferOffset);
          // Copies everything from the start of the path data to the end of the buffer. Name
          // offsets and lengths are byte counts relative to that start, so an offset of 0 with a
          // length of 24 decodes 12 characters.
          globalMemoryBufferHandle.CopyTo(pathBufferOffset, destination);
          return new LinkTargetInfo(
            Encoding.Unicode.GetString(destination, (int)mountPointReparseBuffer.SubstituteNameOffset, (int)mountPointReparseBuffer.SubstituteNameLength),
            Encoding.Unicode.GetString(destination, (int)mountPointReparseBuffer.PrintNameOffset, (int)mountPointReparseBuffer.PrintNameLength));
        case ReparsePointTag.SymLink:
          var linkReparseBuffer = globalMemoryBufferHandle.PtrToStructure<SymbolicLinkReparseBuffer>(reparseBufferOffset);
          globalMemoryBufferHandle.CopyTo(pathBufferOffset, destination);
          // Symbolic links also return the Flags field of their buffer.
          return new SymbolicLinkTargetInfo(
            Encoding.Unicode.GetString(destination, (int)linkReparseBuffer.SubstituteNameOffset, (int)linkReparseBuffer.SubstituteNameLength),
            Encoding.Unicode.GetString(destination, (int)linkReparseBuffer.PrintNameOffset, (int)linkReparseBuffer.PrintNameLength),
            linkReparseBuffer.Flags);
        default:
          throw new System.Exception("Unsupported reparse point type for " + reparsePath);
      }
    }

    private static SafeGlobalMemoryBufferHandle GetReparseData(SafeFileHandle reparsePointHandle, string path)
    {
      // The buffer is 16384 bytes, and GetLinkTargetInfo assumes this size when it sizes its copy.
      // On success the caller owns the buffer and disposes it.
      var safeGlobalMemoryBufferHandle = new SafeGlobalMemoryBufferHandle(16384);
      uint lpBytesReturned;
      if (!WindowsApi.DeviceIoControl(reparsePointHandle, 0x900A8U, IntPtr.Zero, 0U,
        safeGlobalMemoryBufferHandle, (uint)safeGlobalMemoryBufferHandle.Capacity, out lpBytesReturned, IntPtr.Zero))
        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), path);
      return safeGlobalMemoryBufferHandle;
    }
  }
}
