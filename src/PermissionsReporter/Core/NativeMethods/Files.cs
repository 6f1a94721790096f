/*
 * Opens files or devices through kernel32's CreateFileW, wrapping the result in a SafeFileHandle
 * that closes it on dispose.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PermissionsReporter.Core.NativeMethods;

public static class Files
{
    /// <summary>
    /// On failure the returned handle reports IsInvalid, and SetLastError lets callers read the
    /// code with Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
        IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
}
