using System.Security.Principal;

namespace PermissionsReporter.Core.ActiveDirectory;

public static class WellKnownSidTypeExtensions
{
    /// <summary>
    /// The SID text of a well-known SID type. Types relative to an account domain have no fixed
    /// domain part, so it is written as "*" followed by the type's RID (for example
    /// S-1-5-21-*-513).
    /// </summary>
    public static string GetSidString(this WellKnownSidType type) => type switch
    {
        WellKnownSidType.WorldSid => "S-1-1-0",
        WellKnownSidType.NetworkSid => "S-1-5-2",
        WellKnownSidType.AnonymousSid => "S-1-5-7",
        WellKnownSidType.AuthenticatedUserSid => "S-1-5-11",
        WellKnownSidType.BuiltinAdministratorsSid => "S-1-5-32-544",
        WellKnownSidType.BuiltinUsersSid => "S-1-5-32-545",
        WellKnownSidType.BuiltinGuestsSid => "S-1-5-32-546",
        WellKnownSidType.AccountGuestSid => "S-1-5-21-*-501",
        WellKnownSidType.AccountDomainAdminsSid => "S-1-5-21-*-512",
        WellKnownSidType.AccountDomainUsersSid => "S-1-5-21-*-513",
        WellKnownSidType.AccountDomainGuestsSid => "S-1-5-21-*-514",
        _ => new SecurityIdentifier(type, null).Value
    };
}
