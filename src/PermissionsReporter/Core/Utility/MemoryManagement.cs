using System.Runtime.InteropServices;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// kernel32 local memory functions.
/// </summary>
public static class MemoryManagement
{
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern nuint LocalSize(IntPtr hMem);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetProcessWorkingSetSize(IntPtr hProcess, nint dwMinimumWorkingSetSize, nint dwMaximumWorkingSetSize);

    /// <summary>
    /// Collects released memory and trims the process working set, after large data (a scan
    /// result) was dropped.
    /// </summary>
    public static void FlushMemory()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        if (OperatingSystem.IsWindows())
            SetProcessWorkingSetSize(WindowsApi.GetCurrentProcess(), -1, -1);
    }
}
