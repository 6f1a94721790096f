using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PermissionsReporter.Core.NativeMethods;

/// <summary>
/// Memory allocated by the system with LocalAlloc (for example a security descriptor from
/// GetNamedSecurityInfo); released with LocalFree.
/// </summary>
public sealed class SafeLocalMemoryHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public SafeLocalMemoryHandle() : base(true) { }

    protected override bool ReleaseHandle() => LocalFree(handle) == IntPtr.Zero;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr LocalFree(IntPtr hMem);
}
