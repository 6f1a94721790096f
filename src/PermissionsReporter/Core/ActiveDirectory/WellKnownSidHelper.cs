using System.Security.Principal;

namespace PermissionsReporter.Core.ActiveDirectory;

/// <summary>
/// SID strings and wildcard patterns for well-known accounts, used to spot "everyone"-style grants.
/// </summary>
public static class WellKnownSidHelper
{
    public static string NetworkSidString => WellKnownSidType.NetworkSid.GetSidString(); // S-1-5-2
    public static string EveryoneSidString => WellKnownSidType.WorldSid.GetSidString(); // S-1-1-0
    public static string AnonymousLogonSidString => WellKnownSidType.AnonymousSid.GetSidString(); // S-1-5-7
    public static string AuthenticatedUsersSidString => WellKnownSidType.AuthenticatedUserSid.GetSidString(); // S-1-5-11
    public static string AdministratorsGroupSidString => WellKnownSidType.BuiltinAdministratorsSid.GetSidString(); // S-1-5-32-544
    public static string GuestsGroupSidString => WellKnownSidType.BuiltinGuestsSid.GetSidString(); // S-1-5-32-546
    public static string LocalUsersSidString => WellKnownSidType.BuiltinUsersSid.GetSidString(); // S-1-5-32-545

    /// <summary>
    /// Puts a wildcard before the trailing RID so the pattern matches that RID in any domain's range.
    /// It rests on the library's domain SID text ending in that RID.
    /// </summary>
    public static string DomainUsersGlobPattern => WellKnownSidType
        .AccountDomainUsersSid.GetSidString()
        .Replace("-513", "-*-513");

    /// <summary>
    /// Turns the BUILTIN Administrators SID into a pattern for domain-relative SIDs ending in 544.
    /// </summary>
    public static string LocalAdminsGlobPattern => AdministratorsGroupSidString
        .Replace("S-1-5-32", "S-1-5-21-*");

    public static string DomainAdminsGlobPattern => WellKnownSidType
        .AccountDomainAdminsSid.GetSidString()
        .Replace("-512", "-*-512");

    public static string DomainGuestsGlobPattern => WellKnownSidType
        .AccountDomainGuestsSid.GetSidString()
        .Replace("-514", "-*-514");

    public static string GuestAccountGlobPattern => WellKnownSidType
        .AccountGuestSid.GetSidString()
        .Replace("-501", "-*-501");

    public static SecurityIdentifier EveryoneSid => new(EveryoneSidString);

    /// <summary>
    /// Built once at type load; a plain HashSet is only read after that, so concurrent lookups need
    /// no lock.
    /// </summary>
    private static readonly HashSet<string> WellKnownSidValues = BuildSidLookupSet();

    /// <summary>
    /// Returns true if the SID is a well-known SID (BUILTIN group, NT AUTHORITY principal, etc.)
    /// that cannot be resolved via directory services.
    /// </summary>
    public static bool IsSidWellKnown(SecurityIdentifier? sid)
    {
        if (sid == null)
        {
            return false;
        }

        // Exact string match, so domain-relative SIDs such as Domain Users never match here.
        return WellKnownSidValues.Contains(sid.Value);
    }

    private static HashSet<string> BuildSidLookupSet()
    {
        var allTypes = Enum.GetValues<WellKnownSidType>();
        var set = new HashSet<string>(allTypes.Length, StringComparer.Ordinal);
        foreach (var wellKnownSidType in allTypes)
        {
            try
            {
                // A null domain works only for types that need no domain SID; the others throw and
                // are left out.
                var sid = new SecurityIdentifier(wellKnownSidType, null);
                set.Add(sid.Value);
            }
            catch (Exception)
            {
                // Some well-known types need a domain SID and cannot be built without one; skip them.
            }
        }

        return set;
    }

    /// <summary>
    /// Exact SIDs that grant access to broad populations.
    /// </summary>
    public static readonly List<string> NonGlobEveryoneSids = [EveryoneSidString, AuthenticatedUsersSidString, LocalUsersSidString];
    /// <summary>
    /// Patterns that need wildcard matching against domain SIDs rather than exact comparison.
    /// </summary>
    public static readonly List<string> GlobEveryoneSids = [DomainUsersGlobPattern, DomainGuestsGlobPattern];
}
