using System.Runtime.InteropServices;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// kernel32 local memory functions.
/// </summary>
public static class MemoryManagement
{
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern nuint LocalSize(IntPtr hMem);
}
