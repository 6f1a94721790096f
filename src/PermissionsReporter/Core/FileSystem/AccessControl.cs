/*
 * Reads a file's or folder's Windows security descriptor through GetNamedSecurityInfo and resolves
 * an owner to principal information. GetAccessControlCore turns the requested sections into
 * SECURITY_INFORMATION flags and calls the native API on the long path. CreateSecurity then checks
 * the error code, the handle, the descriptor's validity and its length against the allocation.
 * Only after those checks does it copy the bytes into a managed FileSecurity or DirectorySecurity.
 * GetSecurityPrincipalInfo builds on this and turns any failure into null.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.NativeMethods;
using PermissionsReporter.Core.Strings;
using PermissionsReporter.Core.Utility;
using static PermissionsReporter.Core.Utility.MemoryManagement;
using static PermissionsReporter.Core.Utility.WindowsApi;

namespace PermissionsReporter.Core.FileSystem;

public static class AccessControl
{
    /// <summary>
    /// Win32 error codes. CreateSecurity treats both as "not found" and reports the one that
    /// matches the requested type.
    /// </summary>
    private const uint ErrorFileNotFound = 2;
    private const uint ErrorPathNotFound = 3;

    /// <summary>
    /// Reads the security descriptor of a file or folder. With <paramref name="ownerOnly"/> only
    /// the owner is read (enough for owner names); otherwise the access rules and the owner.
    /// T is FileSecurity or DirectorySecurity.
    /// </summary>
    public static T GetAccessControlCore<T>(string path, bool ownerOnly) where T : FileSystemSecurity
    {
        AccessControlSections sections = ownerOnly ? AccessControlSections.Owner : AccessControlSections.Access | AccessControlSections.Owner;
        // The four other outputs are discarded. Only the descriptor handle goes on to
        // CreateSecurity, which also releases it.
        uint errorCode = Security.GetNamedSecurityInfo(PathCommon.GetLongPath(path), Security.SE_FILE_OBJECT, ConvertSections(sections),
            out _, out _, out _, out _, out SafeLocalMemoryHandle ptrSD);
        return CreateSecurity<T>(errorCode, ptrSD);
    }

    /// <summary>
    /// The owner of a file as a principal: the owner SID given, else the owner in
    /// <paramref name="security"/>, else the owner read from the file. Null when none is found or
    /// the lookup fails.
    /// </summary>
    public static SecurityPrincipalInfo? GetSecurityPrincipalInfo(string path, SecurityIdentifier? owner, FileSystemSecurity? security)
    {
        try
        {
            // The ??= leaves a supplied owner untouched. Otherwise the owner comes from security
            // when it is given, or else from an owner-only read of path. GetOwner can return null,
            // and then the method returns null.
            owner ??= (SecurityIdentifier?)(security ?? GetAccessControlCore<FileSecurity>(path, true)).GetOwner(typeof(SecurityIdentifier));
            return owner == null ? null : WindowsSecurity.GetPrincipalInfoFromSid(owner, PathHelper.GetComputerFromPath(path));
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>
    /// Maps each AccessControlSections flag to its SECURITY_INFORMATION bit. For example, Access |
    /// Owner becomes DACL_SECURITY_INFORMATION | OWNER_SECURITY_INFORMATION.
    /// </summary>
    private static SECURITY_INFORMATION ConvertSections(AccessControlSections sections) => (SECURITY_INFORMATION)
        (((sections & AccessControlSections.Access) != 0 ? SECURITY_INFORMATION.DACL_SECURITY_INFORMATION : 0) |
         ((sections & AccessControlSections.Audit) != 0 ? SECURITY_INFORMATION.SACL_SECURITY_INFORMATION : 0) |
         ((sections & AccessControlSections.Group) != 0 ? SECURITY_INFORMATION.GROUP_SECURITY_INFORMATION : 0) | (SECURITY_INFORMATION)
            ((sections & AccessControlSections.Owner) != 0 ? SECURITY_INFORMATION.OWNER_SECURITY_INFORMATION : 0));

    private static T CreateSecurity<T>(uint errorCode, SafeLocalMemoryHandle ptrSD)
    {
        // Null is rejected before the using block, which needs a handle to dispose.
        ArgumentNullException.ThrowIfNull(ptrSD);

        bool isDirectory = typeof(T) == typeof(DirectorySecurity);

        // The handle is released when this block ends, on success or on any throw. The managed
        // copy made below keeps the descriptor after that.
        using (ptrSD)
        {
            // Both not-found codes become the one that fits the requested type: 3 for
            // DirectorySecurity and 2 for FileSecurity. So a file request that returned 3 reports
            // 2.
            if (errorCode is ErrorFileNotFound or ErrorPathNotFound)
            {
                errorCode = isDirectory ? ErrorPathNotFound : ErrorFileNotFound;
            }

            if (errorCode != 0)
            {
                // This instance only supplies the system message text for errorCode, which goes
                // into the message of the exception actually thrown.
                Win32Exception exception = new((int)errorCode);
                throw new Win32Exception(
                    (int)errorCode,
                    string.Format(CultureInfo.CurrentCulture, CoreSecurityStrings.SecurityDescriptorRetrievalFailedFormat, exception.Message));
            }

            if (ptrSD.IsInvalid)
            {
                throw new InvalidOperationException(CoreSecurityStrings.SecurityDescriptorHandleInvalid);
            }

            if (!IsValidSecurityDescriptor(ptrSD))
            {
                throw new InvalidOperationException(CoreSecurityStrings.SecurityDescriptorValidationFailed);
            }

            // Example: a descriptor needing 120 bytes in a 128-byte allocation passes. A length of
            // 0, an allocation of 0 or a need of 136 bytes throws before Marshal.Copy could read
            // past the block.
            int requiredLength = (int)Security.GetSecurityDescriptorLength(ptrSD);
            long allocatedSize = (long)LocalSize(ptrSD.DangerousGetHandle());
            if (requiredLength <= 0 || allocatedSize == 0 || requiredLength > allocatedSize)
            {
                throw new InvalidOperationException(string.Format(
                    CultureInfo.CurrentCulture,
                    CoreSecurityStrings.SecurityDescriptorLengthMismatchFormat,
                    requiredLength,
                    allocatedSize));
            }

            // Copying into a managed array lets the security object outlive the native handle.
            byte[] binSD = new byte[requiredLength];
            Marshal.Copy(ptrSD.DangerousGetHandle(), binSD, 0, requiredLength);

            ObjectSecurity security;

            // DirectorySecurity is built only when T is DirectorySecurity; any other T gets
            // FileSecurity.
            if (!isDirectory)
            {
                security = new FileSecurity();
            }
            else
            {
                security = new DirectorySecurity();
            }

            security.SetSecurityDescriptorBinaryForm(binSD);

            // The cast goes through object because ObjectSecurity cannot convert directly to the
            // generic T.
            return (T)(object)security;
        }
    }
}
