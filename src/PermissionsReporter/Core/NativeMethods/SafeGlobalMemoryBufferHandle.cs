using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PermissionsReporter.Core.NativeMethods;

/// <summary>
/// An unmanaged buffer of fixed size, passed as an output buffer to native calls and read back by
/// offset.
/// </summary>
public sealed class SafeGlobalMemoryBufferHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public SafeGlobalMemoryBufferHandle(int capacity) : base(true)
    {
        Capacity = capacity;
        SetHandle(Marshal.AllocHGlobal(capacity));
    }

    public int Capacity { get; }

    public T PtrToStructure<T>(int offset) where T : struct => Marshal.PtrToStructure<T>(handle + offset);

    /// <summary>
    /// Copies destination.Length bytes starting at sourceOffset.
    /// </summary>
    public void CopyTo(int sourceOffset, byte[] destination)
    {
        if (sourceOffset < 0 || sourceOffset + destination.Length > Capacity)
            throw new ArgumentOutOfRangeException(nameof(sourceOffset));
        Marshal.Copy(handle + sourceOffset, destination, 0, destination.Length);
    }

    protected override bool ReleaseHandle()
    {
        Marshal.FreeHGlobal(handle);
        return true;
    }
}
