using System.Runtime.InteropServices;

namespace PermissionsReporter.Core.NativeMethods;

public static class Security
{
    [DllImport("advapi32.dll")]
    public static extern uint GetSecurityDescriptorLength(SafeLocalMemoryHandle pSecurityDescriptor);
}
