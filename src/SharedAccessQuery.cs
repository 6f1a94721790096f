/*
 * Gathers information about Windows machines: shell icons for paths, owner names of folders, the
 * permissions set on shares, the list of shares, and computer names for a domain or group. Owner
 * lookups chain together: GetOwnerNameOrUnknown reads a folder's security descriptor, GetOwnerName
 * takes its owner SID, and GetAccountNameFromSid turns that SID into a domain-qualified name or
 * falls back to the SID string. Two methods produce the same ShareSecurityEntry records by
 * different routes. GetShareAccessEntries walks level-502 records from NetShareEnum, and
 * GetWmiShareAccessEntries asks WMI for each disk share's descriptor. Native buffers from the
 * network APIs are walked record by record at a fixed stride and freed in finally blocks.
 * GetComputerNames tries a directory search first and falls back to NetServerEnum.
 */
using LinkDotNet.StringBuilder;
using Microsoft.Win32;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.NativeMethods;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static PermissionsReporter.Core.FileSystem.AccessControl;
using static PermissionsReporter.Core.Utility.WindowsApi;
using collection = System.Collections.Generic;

/// <summary>
/// Holds no fields, so each method depends only on its arguments and the helpers it calls.
/// </summary>
public static class SharedAccessQuery
{
    /// <summary>
    /// Gets an icon for the specified path.
    /// </summary>
    /// <param name="path">The path to the file or directory.</param>
    /// <param name="small">True to retrieve the small (16x16) icon; False to retrieve the large (32x32) icon.</param>
    /// <param name="isDir">True if the path is a directory; False if it is a File object. Setting this correctly can increase performance if the caller already knows this.</param>
    /// <returns>An ImageSource object that represents the icon, or null on failure.</returns>
    public static ImageSource GetFileIcon(string path, bool small, bool isDir)
    {
        // A null or empty path returns null without calling the shell.
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        // SHGFI_USEFILEATTRIBUTES makes the shell pick the icon from the supplied attributes
        // instead of the real item, so the path need not exist and isDir decides between a folder
        // icon and a file icon; without SHGFI_SMALLICON the large icon is requested.
        uint flags = WindowsApi.SHGFI_ICON | WindowsApi.SHGFI_USEFILEATTRIBUTES | (small ? WindowsApi.SHGFI_SMALLICON : 0);
        uint attributes = WindowsApi.FILE_ATTRIBUTE_NORMAL | (isDir ? WindowsApi.FILE_ATTRIBUTE_DIRECTORY : 0);

        WindowsApi.SHFILEINFO shinfo = new WindowsApi.SHFILEINFO();
        // SHGetFileInfo returns zero on failure, and a zero icon handle also means there is
        // nothing to convert, so both cases return null.
        int result = WindowsApi.SHGetFileInfo(path, attributes, ref shinfo, (uint)Marshal.SizeOf(shinfo), flags);
        if (result == 0)
        {
            return null;
        }

        if (shinfo.hIcon == IntPtr.Zero)
        {
            return null;
        }

        // The icon handle belongs to the caller, so DestroyIcon sits in finally and releases it
        // whether the conversion returns or throws.
        try
        {
            // Convert the icon to an image source
            return Imaging.CreateBitmapSourceFromHIcon(shinfo.hIcon, System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        }
        finally
        {
            WindowsApi.DestroyIcon(shinfo.hIcon);
        }
    }

    /// <summary>
    /// Gets the owner of the specified path as a formatted string.
    /// </summary>
    /// <param name="computer">Computer name</param>
    /// <param name="owner">The SecurityIdentifier of the owner</param>
    /// <returns>The owner name formatted as "domain\username", or "username" if there is no domain</returns>
    public static string GetAccountNameFromSid(string computer, SecurityIdentifier owner)
    {
        try
        {
            // The argument may be a full path; only its computer part is used to pick the machine
            // that resolves the SID.
            string desiredComputer = PathHelper.GetComputerFromPath(computer);
            SecurityPrincipalInfo info = WindowsSecurity.GetPrincipalInfoFromSid(owner, desiredComputer);

            if (!string.IsNullOrEmpty(info.Domain))
            {
                return info.Domain + @"\" + info.AccountName;
            }
            else
            {
                return info.AccountName;
            }
        }
        catch (Exception)
        {
            // Fall back to SID if name lookup fails
            return SecurityIdentifierPool.GetCachedString(owner) ?? owner.ToString();
        }
    }

    /// <summary>
    /// Gets the owner of the specified FileSystemInfo object as a formatted string.
    /// </summary>
    /// <param name="computer">Computer name</param>
    /// <param name="info">The FileSystemInfo object</param>
    /// <returns>The owner name formatted as "domain\username", or "username" if there is no domain, or null if no owner found</returns>
    public static string GetOwnerName(string computer, FileSystemSecurity info)
    {
        // Asking for SecurityIdentifier returns the owner as a SID with no name translation; a
        // descriptor without an owner gives null and the method returns null. A null info throws,
        // because nothing here catches it.
        SecurityIdentifier owner = (SecurityIdentifier)info.GetOwner(typeof(SecurityIdentifier));
        if (owner != null)
        {
            return GetAccountNameFromSid(computer, owner);
        }
        return null;
    }

    /// <summary>
    /// Gets the owner information for a file system in hierarchical structure (domain\account).
    /// </summary>
    /// <param name="computer">Computer name</param>
    /// <param name="info">The file system access information (DirectorySecurity or FileSecurity object)</param>
    /// <returns>A SecurityPrincipalInfo object containing the owner details, or null if no owner found</returns>
    public static SecurityPrincipalInfo GetOwnerPrincipalInfo(string computer, FileSystemSecurity info)
    {
        // Unlike GetOwnerName, every failure, including a failed SID resolution, ends in null
        // rather than a SID string.
        try
        {
            SecurityIdentifier owner = (SecurityIdentifier)info.GetOwner(typeof(SecurityIdentifier));
            if (owner == null)
            {
                return null;
            }

            // Determine which computer to query based on the source path
            string desiredComputer = PathHelper.GetComputerFromPath(computer);

            // Use native API to resolve the SID to a principal
            // This will handle both local and remote computers
            return WindowsSecurity.GetPrincipalInfoFromSid(owner, desiredComputer);
        }
        catch (Exception)
        {
            // If anything fails, return null
            return null;
        }
    }

    /// <summary>
    /// Gets the owner of the folder as a formatted string.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public static string GetOwnerNameOrUnknown(string path)
    {
        try
        {
            // The folder path also serves as the computer argument for GetOwnerName, which reduces
            // it to its computer part; both a missing owner and any exception give
            // CommonStrings.Unknown.
            DirectorySecurity info = GetAccessControlCore<DirectorySecurity>(path, true);
            return GetOwnerName(path, info) ?? CommonStrings.Unknown;
        }
        catch
        {
            return CommonStrings.Unknown;
        }
    }

    /// <summary>
    /// Gets share security information locally.
    /// </summary>
    /// <param name="uncRootPath">Topmost share path. Typically the machine name</param>
    /// <param name="cancellationToken">Cancellation token for long operations</param>
    /// <returns></returns>
    public static collection.List<ShareSecurityEntry> GetShareAccessEntries(
        string uncRootPath,
        CancellationToken cancellationToken)
    {
        collection.List<ShareSecurityEntry> infoList = new();
        int totalEntries = 0;

        var bufptr = IntPtr.Zero;
        try
        {
            // A zero resume handle starts the enumeration from the first share, and only one call
            // is made.
            nint resumeHandle = 0;
            // Level 502 returns SHARE_INFO_502 records, which include each share's security
            // descriptor, with a preferred buffer size of 65535 bytes. The same variable receives
            // both the read count and the total count.
            var res = NetShareEnum(PathCommon.StripUncPrexix(uncRootPath), 502, ref bufptr, UInt16.MaxValue,
                ref totalEntries, ref totalEntries, ref resumeHandle);
            // Any nonzero status throws, including the status for more data. When the walk runs,
            // the buffer therefore holds every share and the two counts agree.
            if (res != 0)
            {
                // The Win32Exception is built only to turn the status code into its system message
                // text.
                Win32Exception win32Exception = new(res);
                throw new ApplicationException("Error getting share info. Exception: " + win32Exception.Message + ".");
            }

            if (totalEntries > 0)
            {
                // Records are contiguous, so with a struct size S the records sit at bufptr,
                // bufptr+S, bufptr+2S and so on.
                var iter = bufptr;
                var dataSize = Marshal.SizeOf<SHARE_INFO_502>();
                var endLoop = totalEntries - 1;
                for (int index = 0; index <= endLoop; index++)
                {
                    // Cancelling throws out of the method and discards the entries gathered so
                    // far; the finally block still frees the buffer.
                    cancellationToken.ThrowIfCancellationRequested();

                    var shareData = Marshal.PtrToStructure<SHARE_INFO_502>(iter);

                    // The low byte of the type holds the base share type, while STYPE_SPECIAL is a
                    // separate flag bit, so a share qualifies when its base type is a disk tree or
                    // when the special bit is set.
                    var isFileSystem = (shareData.shi502_type & 0xFF) == WindowsApi.STYPE_DISKTREE;
                    var isSpecial = (shareData.shi502_type & WindowsApi.STYPE_SPECIAL) == WindowsApi.STYPE_SPECIAL;

                    // Shares whose descriptor is missing or fails validation contribute no
                    // entries.
                    if ((isFileSystem || isSpecial) &&
                        shareData.shi502_security_descriptor != IntPtr.Zero &&
                        WindowsApi.IsValidSecurityDescriptor(shareData.shi502_security_descriptor))
                    {
                        //step 1. Get the security descriptor length
                        var sdLength = Security.GetSecurityDescriptorLength(shareData.shi502_security_descriptor);
                        //step 2. Transform into a managed object
                        byte[] sdBytes = new byte[sdLength];
                        // Exactly sdLength bytes are copied out of native memory. Parsing them
                        // into a DirectorySecurity lets the DACL be enumerated as
                        // FileSystemAccessRule objects.
                        Marshal.Copy(shareData.shi502_security_descriptor, sdBytes, 0, sdLength);
                        DirectorySecurity directorySecurity = new();
                        directorySecurity.SetSecurityDescriptorBinaryForm(sdBytes);

                        // Explicit and inherited rules are both returned, with identities kept as
                        // SIDs so no name translation happens at this step.
                        foreach (FileSystemAccessRule access in directorySecurity.GetAccessRules(true, true,
                                     typeof(SecurityIdentifier)))
                        {
                            if (access == null)
                            {
                                continue;
                            }

                            // A failure anywhere in handling one rule, such as the cast, the name
                            // lookup or building the entry, drops only that rule, and the loop
                            // goes on.
                            try
                            {
                                SecurityIdentifier sid = (SecurityIdentifier)access.IdentityReference;
                                var rights = PermissionMapper.GetNormalizedRights(access);

                                // Resolve SID to user/group name
                                var principalInfo = WindowsSecurity.GetPrincipalInfoFromSid(sid, uncRootPath, string.Empty);

                                // Convert FileSystemAccessRule to AceType
                                AceType aceType = access.AccessControlType == AccessControlType.Allow
                                    ? AceType.AccessAllowed
                                    : AceType.AccessDenied;

                                // Convert InheritanceFlags and PropagationFlags to AceFlags
                                AceFlags aceFlags = AceFlags.None;
                                // Each inheritance or propagation flag maps to the AceFlags bit of
                                // the same meaning. For example, ContainerInherit|ObjectInherit
                                // with InheritOnly gives
                                // ContainerInherit|ObjectInherit|InheritOnly.
                                if ((access.InheritanceFlags & InheritanceFlags.ContainerInherit) == InheritanceFlags.ContainerInherit)
                                    aceFlags |= AceFlags.ContainerInherit;
                                if ((access.InheritanceFlags & InheritanceFlags.ObjectInherit) == InheritanceFlags.ObjectInherit)
                                    aceFlags |= AceFlags.ObjectInherit;
                                if ((access.PropagationFlags & PropagationFlags.InheritOnly) == PropagationFlags.InheritOnly)
                                    aceFlags |= AceFlags.InheritOnly;
                                if ((access.PropagationFlags & PropagationFlags.NoPropagateInherit) == PropagationFlags.NoPropagateInherit)
                                    aceFlags |= AceFlags.NoPropagateInherit;

                                // The owner is looked up once per rule, not once per share. With
                                // uncRootPath "server" and share "data" the path is \\server\data,
                                // and a failed lookup gives CommonStrings.Unknown.
                                string owner = GetOwnerNameOrUnknown(@"\\" + uncRootPath + @"\" + shareData.shi502_netname);

                                ShareSecurityEntry info = new(
                                    uncRootPath,
                                    shareData.shi502_netname,
                                    SecurityIdentifierPool.GetCachedString(sid) ??
                                    sid.ToString(), // Use original SID string, not resolved name, for consistency
                                    rights,
                                    aceType,
                                    aceFlags,
                                    principalInfo.AccountName,
                                    shareData.shi502_path,
                                    owner, principalInfo.Type);
                                infoList.Add(info);
                            }
                            catch (Exception)
                            {
                                //do nothing
                            }
                        }
                    }

                    // Advances to the next record even when the current one was skipped, so the
                    // stride stays aligned.
                    iter = IntPtr.Add(iter, dataSize);
                }
            }
        }
        finally
        {
            // Runs on success, on exceptions and on cancellation, and frees only a buffer that the
            // API actually allocated.
            if (bufptr != IntPtr.Zero)
            {
                NetApiBufferFree(bufptr);
            }
        }

        return infoList;
    }

    /// <summary>
    /// Gets share security information for a remote share. 
    /// </summary>
    /// <param name="netbiosName">The netbios name of host computer.</param>
    /// <param name="uncRootPath">The FQDN UNC path</param>
    /// <param name="user">User name for credentials</param>
    /// <param name="password">User password for credentials</param>
    /// <param name="cancellationToken">Cancellation token for long operations</param>
    /// <returns>A collections of infos</returns>
    public static collection.List<ShareSecurityEntry> GetWmiShareAccessEntries(
        string netbiosName,
        string uncRootPath,
        string user,
        string password,
        CancellationToken cancellationToken)
    {
        collection.List<ShareSecurityEntry> infos = [];
        // The stripped name is used for the WMI namespace path, the local-machine comparison, the
        // SID lookups and the owner paths.
        netbiosName = PathCommon.StripUncPrexix(netbiosName);
        // PacketPrivacy encrypts the WMI traffic, and Impersonate lets the remote side act with
        // the caller's identity.
        System.Management.ConnectionOptions options = new()
        {
            Authentication=System.Management.AuthenticationLevel.PacketPrivacy,
            Impersonation=System.Management.ImpersonationLevel.Impersonate,
            EnablePrivileges=true
        };
        // Explicit credentials are applied only for a named user against a different machine,
        // because WMI rejects a user name and password on local connections.
        if(!string.IsNullOrEmpty(user) && !netbiosName.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
        {
            options.Username=user;
            options.Password=password;
            // When uncRootPath is non-empty and not ".", the authority becomes "kerberos:"
            // followed by that value, which requests Kerberos authentication for the connection.
            if(!string.IsNullOrEmpty(uncRootPath))
            {
                if(!uncRootPath.Equals("."))
                {
                    options.Authority="kerberos:"+uncRootPath;
                }
            }
        }
        
        // Connects to the root\cimv2 namespace on the target, for example \\server\root\cimv2.
        System.Management.ManagementScope scope = new($"\\\\{netbiosName}\\root\\cimv2", options);
        // Connecting happens outside the try, so connection failures reach the caller, while every
        // later failure is swallowed.
        scope.Connect();
        if(!scope.IsConnected)
        {
            throw new Exception($"Unable to connect to {netbiosName} using the provided credentials.");
        }
        try 
        { 
            // Type = 0 matches plain disk shares only; hidden administrative disk shares carry a
            // high type bit and do not match.
            using (System.Management.ManagementObjectSearcher searcher = new(scope, new System.Management.ObjectQuery("SELECT * FROM Win32_Share WHERE Type = 0")))
            using (System.Management.ManagementObjectCollection logicalDisks = searcher.Get())
            {
                foreach (System.Management.ManagementObject logicalDisk in logicalDisks)
                {
                    // Unlike the native method, cancellation here stops the loops and returns the
                    // entries collected so far instead of throwing.
                    if (cancellationToken.IsCancellationRequested) { break; }

                    using (logicalDisk)
                    {
                        try
                        {
                            string shareName = (string)logicalDisk["Name"];
                            string deviceId = (string)logicalDisk["Path"];
                            // Backslashes are escaped first so the backslashes added for quotes
                            // are not doubled; for example a'b becomes a\'b for the WQL string
                            // literal. A null name stays null because ?. skips the whole chain.
                            string escapedShareName = shareName?.Replace("\\", "\\\\").Replace("'", "\\'");
                            // Finds the descriptor helper objects associated with this share's
                            // security setting, and GetSecurityDescriptor is called on each of
                            // them.
                            using (System.Management.ManagementObjectSearcher logicalSearcher = new(scope, new System.Management.ObjectQuery($@"ASSOCIATORS OF {{Win32_LogicalShareSecuritySetting.Name='{escapedShareName}'}} WHERE ResultClass=Win32_SecurityDescriptorHelper")))
                            using (System.Management.ManagementObjectCollection logicals = logicalSearcher.Get())
                            {
                                foreach (System.Management.ManagementObject logical in logicals)
                                {
                                    if (cancellationToken.IsCancellationRequested) { break; }

                                    using (logical)
                                    using (System.Management.ManagementBaseObject method = logical.InvokeMethod("GetSecurityDescriptor", null, new System.Management.InvokeMethodOptions()))
                                    {
                                        // The descriptor comes back as the Descriptor output
                                        // parameter; a missing result or a missing descriptor
                                        // gives no entries for that share.
                                        var descriptor = method?["Descriptor"] as System.Management.ManagementBaseObject;
                                        if (descriptor != null)
                                        {
                                            // The DACL is an array of ACE objects; a null DACL
                                            // gives no entries.
                                            var aces = descriptor["DACL"] as System.Management.ManagementBaseObject[];
                                            if (aces != null)
                                            {
                                                using (descriptor)
                                                {
                                                    foreach (System.Management.ManagementBaseObject ace in aces)
                                                    {
                                                        if (cancellationToken.IsCancellationRequested) { break; }

                                                        using (ace)
                                                        {
                                                            try
                                                            {
                                                                // Missing AccessMask, AceType or AceFlags values
                                                                // count as 0. A value that does not fit in Int32
                                                                // makes Convert.ToInt32 throw, and the catch below
                                                                // then skips that ACE.
                                                                FileSystemRights accessMask = (FileSystemRights)(Convert.ToInt32(ace["AccessMask"] ?? 0));
                                                                AceType aceType = (AceType)Convert.ToInt32(ace["AceType"] ?? 0);
                                                                AceFlags aceFlags = (AceFlags)Convert.ToInt32(ace["AceFlags"] ?? 0);
                                                                var trustee = ace["Trustee"] as System.Management.ManagementBaseObject;
                                                                if (trustee != null)
                                                                {
                                                                    using (trustee)
                                                                    {
                                                                        // Get SID from binary format - WMI returns SID as byte array
                                                                        var sidBytes = trustee["SID"] as byte[];
                                                                        // ACEs without a non-empty, valid binary SID are
                                                                        // skipped.
                                                                        if (sidBytes != null && sidBytes.Length > 0 && WindowsApi.IsValidSid(sidBytes))
                                                                        {
                                                                            SecurityIdentifier sid = new(sidBytes, 0);
                                                                            string sidString = sid.Value;
                                                                            string domainPart = (string)trustee["Domain"];
                                                                            string namePart = (string)trustee["Name"];
                                                                            string resolvedName = !string.IsNullOrEmpty(domainPart) ? $"{domainPart}\\{namePart}" : namePart;

                                                                            // Only the principal Type from this lookup goes into
                                                                            // the entry.
                                                                            SecurityPrincipalInfo principalInfo = WindowsSecurity.GetPrincipalInfoFromSid(sid, netbiosName, string.Empty);
                                                                            // As in the native route, the owner is resolved once
                                                                            // per ACE through the share's UNC path.
                                                                            string owner = GetOwnerNameOrUnknown(@"\\" + netbiosName + @"\" + shareName);

                                                                            ShareSecurityEntry info = new(netbiosName, shareName,
                                                                                sidString, accessMask, aceType, aceFlags, resolvedName, deviceId,
                                                                                owner, principalInfo.Type);
                                                                            infos.Add(info);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {
                                                                //do nothing
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            //do nothing
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            //do nothing;
        }

        // The result may be empty when no disk shares match or when the queries failed.
        return infos;
    }

    /// <summary>
    /// Lists a computer's disk shares by name and remark using level-1 share records, including
    /// special shares only when mapAdmins is true.
    /// </summary>
    public static collection.List<SharedFolderInfo> GetSharedFolders(string computer, bool mapAdmins,
        CancellationToken cancellationToken)
    {
        int totalEntries = 0;

        SHARE_INFO_1 shareInfo;
        collection.List<SharedFolderInfo> shares = [];
        var bufPtr = IntPtr.Zero;

        try
        {
            nint resumeHandle2 = 0;

            computer = PathCommon.StripUncPrexix(computer);
            // Works like the level-502 call: one call from a zero resume handle, with any nonzero
            // status thrown, so all shares are present when the walk runs.
            var res = NetShareEnum(computer, 1, ref bufPtr, UInt16.MaxValue, ref totalEntries, ref totalEntries,
                ref resumeHandle2);
            if (res != 0)
            {
                Win32Exception win32Exception = new Win32Exception(res);
                throw new ApplicationException("Error getting share info. Exception: " + win32Exception.Message +
                                               ".");
            }

            if (totalEntries > 0)
            {
                var dataSize = Marshal.SizeOf(typeof(SHARE_INFO_1));
                // The position is tracked as a 64-bit integer and turned back into a pointer for
                // each record, stepping by the marshaled SHARE_INFO_1 size.
                long iter = bufPtr.ToInt64();

                var endLoop = totalEntries - 1;
                for (int index = 0; index <= endLoop; index++)
                {
                    // Cancelling throws and discards the partial list; the buffer is still freed
                    // in finally.
                    cancellationToken.ThrowIfCancellationRequested();

                    IntPtr ptr = new IntPtr(iter);
                    shareInfo = Marshal.PtrToStructure<SHARE_INFO_1>(ptr);

                    //only return disk shares
                    var isFileSystem = (shareInfo.shi1_type & 0xFF) == WindowsApi.STYPE_DISKTREE;
                    var isSpecial = (shareInfo.shi1_type & WindowsApi.STYPE_SPECIAL) == WindowsApi.STYPE_SPECIAL;

                    // A disk share that is not special is always kept, a special disk share is
                    // kept only when mapAdmins is set, and non-disk shares are never kept.
                    if (isFileSystem)
                    {
                        var isPermitted = !isSpecial || mapAdmins;
                        if (isPermitted)
                        {
                            // Entries carry the stripped computer name, not the argument as
                            // passed.
                            SharedFolderInfo info = new SharedFolderInfo(computer, shareInfo.shi1_netname,
                                shareInfo.shi1_remark);
                            shares.Add(info);
                        }
                    }

                    iter += dataSize;
                }
            }
        }
        finally
        {
            // Frees the share buffer on every exit, including cancellation and the exception
            // thrown for a failed status.
            if (bufPtr != IntPtr.Zero)
            {
                // Free the allocated buffer
                NetApiBufferFree(bufPtr);
            }
        }

        return shares;
    }

    /// <summary>
    /// Gets the computer names for the specified domain or group.
    /// </summary>
    /// <param name="groupName">The domain or group to query.</param>
    /// <param name="username">An optional user to use to connect to the directory.</param>
    /// <param name="password">User's password to use in conjuction with username.</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public static collection.List<string> GetComputerNames(string groupName, string username,
        string password, CancellationToken cancellationToken)
    {
        try
        {
            // A cancellation raised inside the directory search is swallowed here as well. The
            // fallback then checks the token at its start and throws.
            var members = GetGroupMembersAD(groupName, username, password, cancellationToken);
            // An empty directory result also falls through to the server enumeration.
            if (members.Count > 0)
            {
                return members;
            }
        }
        catch (Exception)
        {
            // Don't care
        }

        // Groups whose directory search fails or finds no computers end up here; groupName is
        // passed to NetServerEnum as the domain to enumerate.
        return GetLocalGroupMembersNetAPI(groupName, cancellationToken);
    }

    private static collection.List<string> GetGroupMembersAD(string groupName, string username, string password,
        CancellationToken cancellationToken)
    {
        var names = new collection.List<string>();

        using var searcher = DomainEntryFactory.CreateDomainEntry(groupName);

        // Credentials are set only when a user name is given; otherwise the entry binds with the
        // current security context.
        if (!string.IsNullOrEmpty(username))
        {
            searcher.Username = username;
            searcher.Password = password;
        }

        using var search = DomainEntryFactory.CreateSearcher(searcher, 1000, false);
        // Matches only computer objects and loads only their name property, to keep each result
        // small.
        search.Filter = "(objectClass=computer)";
        search.PropertiesToLoad.Add("name");
        using var results = search.FindAll();
        foreach (SearchResult result in results)
        {
            // Results without a name value are skipped, and only the first value of a multi-valued
            // name is used.
            if (result != null && result.Properties.Contains("name") &&
                result.Properties["name"].Count > 0)
            {
                names.Add((string)result.Properties["name"][0]);
            }

            // The check follows each result, so each result is handled before a cancellation takes
            // effect.
            cancellationToken.ThrowIfCancellationRequested();
        }

        return names;
    }

    private static collection.List<string> GetLocalGroupMembersNetAPI(string groupName,
        CancellationToken cancellationToken)
    {
        // resumeHandle receives the buffer that NetServerEnum allocates; later the code reads
        // records from it and frees it.
        var resumeHandle = IntPtr.Zero;
        // This is the only cancellation check, since the walk below runs without further checks.
        cancellationToken.ThrowIfCancellationRequested();
        int entriesRead = 0;
        int totalentries = 0;

        // A null server name queries the local machine. Level 100 returns name records, and the
        // filter keeps workstations and servers in the domain named by groupName.
        var res = NetServerEnum(null, 100, ref resumeHandle, UInt16.MaxValue,
            ref entriesRead, ref totalentries,
            WindowsApi.SERVER_TYPES.WORKSTATION | WindowsApi.SERVER_TYPES.SERVER, groupName, IntPtr.Zero);

        // More-data is accepted as a partial result, while any other status throws a
        // Win32Exception that carries the status code and its system message.
        switch (res)
        {
            case WindowsApi.NET_API_STATUS.NERR_Success:
            case WindowsApi.NET_API_STATUS.ERROR_MORE_DATA:
                break;
            default:
            {
                Win32Exception win32Exception = new Win32Exception((int)res);
                throw new Win32Exception((int)res,
                    $"Get could not obtain group members for group {groupName}. Exception: {win32Exception.Message}.");
            }
        }

        try
        {
            // Only entriesRead records exist in the buffer, so the capacity and the loop both use
            // it rather than totalentries.
            var groupList = new collection.List<string>(entriesRead);
            var iter = resumeHandle;
            var dataSize = Marshal.SizeOf(typeof(SERVER_INFO_100));
            for (int index = 0; index < entriesRead; index++)
            {
                var serverData = Marshal.PtrToStructure<SERVER_INFO_100>(iter);
                iter += dataSize;
                groupList.Add(serverData.sv100_name);
            }

            // For example, totalentries 1200 with entriesRead 900 logs "Attempted to return 1200
            // entries but only returned 900. Actual entries: 1200"; when totalentries is not
            // larger, the suffix is empty.
            if (res == WindowsApi.NET_API_STATUS.ERROR_MORE_DATA)
            {
                var actualEntries = totalentries <= entriesRead
                    ? string.Empty
                    : $"Actual entries: {totalentries}";
                Logger.Instance.AddWarning(
                    $"Attempted to return {totalentries} entries but only returned {entriesRead}. {actualEntries}",
                    groupName);
            }

            return groupList;
        }
        finally
        {
            // The buffer is freed after the names have been read, on both normal return and
            // exceptions raised during the walk.
            if (resumeHandle != IntPtr.Zero)
            {
                // Free the allocated buffer
                NetApiBufferFree(resumeHandle);
            }
        }
    }
}
