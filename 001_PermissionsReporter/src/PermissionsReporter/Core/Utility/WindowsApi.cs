using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using PermissionsReporter.Core.NativeMethods;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// Win32 declarations used by the core (advapi32, kernel32, netapi32).
/// </summary>
public static class WindowsApi
{
    /// <summary>
    /// TOKEN_PRIVILEGES with exactly one LUID_AND_ATTRIBUTES entry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TokPriv1Luid
    {
        public int Count;
        public long Luid;
        public int Attr;
    }

    [DllImport("kernel32.dll")]
    public static extern IntPtr GetCurrentProcess();

    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, ref IntPtr tokenHandle);

    [DllImport("advapi32.dll", EntryPoint = "LookupPrivilegeValueW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, ref long lpLuid);

    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TokPriv1Luid newState,
        int bufferLength, IntPtr previousState, IntPtr returnLength);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool CloseHandle(IntPtr hObject);

    [DllImport("netapi32.dll")]
    public static extern int NetApiBufferFree(IntPtr buffer);

    [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
    public static extern int DeviceIoControl2(SafeFileHandle hDevice, int dwIoControlCode, ref short lpInBuffer, int nInBufferSize,
        IntPtr lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
        SafeGlobalMemoryBufferHandle lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

    [DllImport("advapi32.dll")]
    public static extern bool IsValidSecurityDescriptor(SafeLocalMemoryHandle pSecurityDescriptor);

    [DllImport("advapi32.dll", EntryPoint = "LookupAccountSidW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool LookupAccountSid(string lpSystemName, byte[] sid, StringBuilder lpName, ref int cchName,
        StringBuilder lpReferencedDomainName, ref int cchReferencedDomainName, out int peUse);
}
