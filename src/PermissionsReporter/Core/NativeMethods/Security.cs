using System.Runtime.InteropServices;

namespace PermissionsReporter.Core.NativeMethods;

public static class Security
{
    [DllImport("advapi32.dll")]
    public static extern uint GetSecurityDescriptorLength(SafeLocalMemoryHandle pSecurityDescriptor);

    [DllImport("advapi32.dll")]
    public static extern int GetSecurityDescriptorLength(IntPtr pSecurityDescriptor);

    /// <summary>
    /// SE_FILE_OBJECT in the SE_OBJECT_TYPE enumeration (accctrl.h).
    /// </summary>
    public const uint SE_FILE_OBJECT = 1;

    /// <summary>
    /// Returns a Win32 error code; on success the whole descriptor is in pSecurityDescriptor (free
    /// with LocalFree) and the four part pointers point inside it.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "GetNamedSecurityInfoW", CharSet = CharSet.Unicode)]
    public static extern uint GetNamedSecurityInfo(string pObjectName, uint objectType, SECURITY_INFORMATION securityInfo,
        out IntPtr pSidOwner, out IntPtr pSidGroup, out IntPtr pDacl, out IntPtr pSacl, out SafeLocalMemoryHandle pSecurityDescriptor);
}
