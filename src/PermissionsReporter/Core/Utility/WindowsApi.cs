/*
 * Declares the native calls the core uses to enable a process privilege, list shares and servers,
 * query devices, check security descriptors and SIDs, resolve SIDs to account names, and get shell
 * icons and property dialogs. Enabling a privilege runs OpenProcessToken, LookupPrivilegeValue,
 * AdjustTokenPrivileges, then CloseHandle on the token. Buffers from NetShareEnum and
 * NetServerEnum go back through NetApiBufferFree, and icons from SHGetFileInfo through
 * DestroyIcon.
 */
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
        /// <summary>
        /// Pack = 1 keeps the 8-byte Luid at offset 4, right after Count, as in the native 16-byte
        /// struct; default packing would move it to offset 8 and misplace Luid and Attr.
        /// </summary>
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

    /// <summary>
    /// A true result does not mean the privilege was granted: with SetLastError,
    /// Marshal.GetLastWin32Error then tells whether any privilege was not assigned.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TokPriv1Luid newState,
        int bufferLength, IntPtr previousState, IntPtr returnLength);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool CloseHandle(IntPtr hObject);

    [DllImport("netapi32.dll")]
    public static extern int NetApiBufferFree(IntPtr buffer);

    /// <summary>
    /// The same native function as DeviceIoControl below, declared for a control code whose input
    /// is one 2-byte value; a nonzero result means success.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
    public static extern int DeviceIoControl2(SafeFileHandle hDevice, int dwIoControlCode, ref short lpInBuffer, int nInBufferSize,
        IntPtr lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
        SafeGlobalMemoryBufferHandle lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

    [DllImport("advapi32.dll")]
    public static extern bool IsValidSecurityDescriptor(SafeLocalMemoryHandle pSecurityDescriptor);

    /// <summary>
    /// cchName and cchReferencedDomainName are character counts in and out: a buffer too small
    /// makes the call fail and sets them to the sizes needed.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "LookupAccountSidW", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool LookupAccountSid(string lpSystemName, byte[] sid, StringBuilder lpName, ref int cchName,
        StringBuilder lpReferencedDomainName, ref int cchReferencedDomainName, out int peUse);

    /// <summary>
    /// A byte count as shown to the user, e.g. "1.04 KB"; zero or less gives "N/A".
    /// </summary>
    public static string GetFileSizeString(this long byteCount) => ByteSizeFormatter.FormatByteSize(byteCount);

    /// <summary>
    /// STYPE_SPECIAL is a high bit over the share type, so a special administrative disk share has
    /// type 0x80000000, and masking that bit off leaves STYPE_DISKTREE.
    /// </summary>
    public const uint STYPE_DISKTREE = 0;
    public const uint STYPE_SPECIAL = 0x80000000;

    public const uint SHGFI_ICON = 0x100;
    public const uint SHGFI_SMALLICON = 0x1;
    /// <summary>
    /// SHGFI_USEFILEATTRIBUTES makes SHGetFileInfo take the attributes argument instead of reading
    /// the item, so the path need not exist; it shares the value 0x10 with FILE_ATTRIBUTE_DIRECTORY
    /// but goes in the flags argument.
    /// </summary>
    public const uint SHGFI_USEFILEATTRIBUTES = 0x10;
    public const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
    public const uint FILE_ATTRIBUTE_NORMAL = 0x80;

    /// <summary>
    /// Server kinds for NetServerEnum (lmserver.h SV_TYPE_*).
    /// </summary>
    [Flags]
    public enum SERVER_TYPES : uint
    {
        WORKSTATION = 0x00000001,
        SERVER = 0x00000002
    }

    public enum NET_API_STATUS : uint
    {
        NERR_Success = 0,
        /// <summary>
        /// ERROR_MORE_DATA means the buffer holds only part of the list (entriesRead is below
        /// totalEntries).
        /// </summary>
        ERROR_MORE_DATA = 234
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHARE_INFO_1
    {
        public string shi1_netname;
        public uint shi1_type;
        public string shi1_remark;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHARE_INFO_502
    {
        public string shi502_netname;
        public uint shi502_type;
        public string shi502_remark;
        public int shi502_permissions;
        public int shi502_max_uses;
        public int shi502_current_uses;
        public string shi502_path;
        public string shi502_passwd;
        public int shi502_reserved;
        /// <summary>
        /// Valid only until the result buffer is freed with NetApiBufferFree.
        /// </summary>
        public IntPtr shi502_security_descriptor;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SERVER_INFO_100
    {
        public int sv100_platform_id;
        public string sv100_name;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// SizeConst 260 and 80 match the native array lengths; Marshal.SizeOf of this struct is
        /// passed as cbFileInfo, so the sizes must stay.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    /// <summary>
    /// Returns its status as int, unlike NetServerEnum; after ERROR_MORE_DATA, passing resumeHandle
    /// back continues the list.
    /// </summary>
    [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
    public static extern int NetShareEnum(string serverName, int level, ref IntPtr bufPtr, int prefMaxLen, ref int entriesRead,
        ref int totalEntries, ref nint resumeHandle);

    [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
    public static extern NET_API_STATUS NetServerEnum(string serverName, int level, ref IntPtr bufPtr, int prefMaxLen, ref int entriesRead,
        ref int totalEntries, SERVER_TYPES serverType, string domain, IntPtr resumeHandle);

    [DllImport("advapi32.dll", EntryPoint = "IsValidSecurityDescriptor")]
    public static extern bool IsValidSecurityDescriptor(IntPtr pSecurityDescriptor);

    [DllImport("advapi32.dll")]
    public static extern bool IsValidSid(byte[] pSid);

    /// <summary>
    /// Declared with an int result: callers only test it against zero.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint = "SHGetFileInfoW", CharSet = CharSet.Unicode)]
    public static extern int SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool DestroyIcon(IntPtr hIcon);

    private const uint SHOP_FILEPATH = 0x2;

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SHObjectProperties(IntPtr hwnd, uint shopObjectType, string pszObjectName, string? pszPropertyPage);

    /// <summary>
    /// Opens the Explorer properties dialog of a file or folder, on the named property page (such
    /// as the security tab) when one is given; false when the dialog could not be shown.
    /// </summary>
    public static bool ShowFileProperties(string path, string? propertyPage = null)
    {
        // IntPtr.Zero gives the dialog no owner window; SHOP_FILEPATH makes the name a file system
        // path.
        return SHObjectProperties(IntPtr.Zero, SHOP_FILEPATH, path, propertyPage);
    }
}
