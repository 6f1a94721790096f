using System.Runtime.InteropServices;

namespace PermissionsReporter.Core.NativeMethods;

/// <summary>
/// kernel32 local-heap release, for memory that Windows allocates for the caller
/// (CommandLineToArgvW's argument array).
/// </summary>
public static class LocalMemory
{
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern IntPtr LocalFree(IntPtr hMem);
}
