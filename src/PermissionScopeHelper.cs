/*
 * Resolves how an access rule's inheritance scope applies to a file or a folder. It also
 * recognises the well-known CREATOR OWNER and CREATOR GROUP SIDs; a null SID matches neither.
 */
using System.Security.Principal;
using PermissionsReporter.Model;

public static class PermissionScopeHelper
{
    private static readonly SecurityIdentifier s_CreatorOwnerSid = new(WellKnownSidType.CreatorOwnerSid, null);

    private static readonly SecurityIdentifier s_CreatorGroupSid = new(WellKnownSidType.CreatorGroupSid, null);

    /// <summary>
    /// With SubFoldersOnly set, a file gets only SubFoldersOnly and a folder keeps applyScope
    /// unchanged, since the bit is already present. Otherwise, FilesOnly on a folder gives
    /// FilesOnly. Every other case gives null.
    /// </summary>
    public static ApplyScope? ResolveApplyScope(ApplyScope applyScope, bool isFile)
    {
        if ((applyScope & ApplyScope.SubFoldersOnly) != 0)
            return (ApplyScope)((byte)(isFile ? 0 : (byte)applyScope) | (byte)ApplyScope.SubFoldersOnly);

        if ((applyScope & ApplyScope.FilesOnly) != 0)
            if (!isFile)
                return ApplyScope.FilesOnly;

        return null; // No inherit method required.
    }

    public static bool IsCreatorSid(SecurityIdentifier securityIdentifier)
    {
        return securityIdentifier != null
               && (securityIdentifier.Equals(s_CreatorOwnerSid) || securityIdentifier.Equals(s_CreatorGroupSid));
    }
        
    public static bool IsCreatorOwnerSid(SecurityIdentifier securityIdentifier)
    {
        return securityIdentifier != null
               && securityIdentifier.Equals(s_CreatorOwnerSid);
    }

    public static bool HasSubFoldersOnly(ApplyScope applyScope)
    {
        return (applyScope & ApplyScope.SubFoldersOnly) != 0;
    }

    /// <summary>
    /// Files always give null; for a folder, the resolved scope loses SubFoldersOnly. So
    /// SubFoldersOnly|FilesOnly gives FilesOnly, and SubFoldersOnly alone gives a zero value rather
    /// than null.
    /// </summary>
    public static ApplyScope? ResolveInheritedScope(ApplyScope applyScope, bool isFile)
    {
        if (isFile)
            return null;

        ApplyScope? resolvedScope = ResolveApplyScope(applyScope, false);
        if (!resolvedScope.HasValue)
            return null;

        return resolvedScope.Value & ~ApplyScope.SubFoldersOnly;
    }
}
