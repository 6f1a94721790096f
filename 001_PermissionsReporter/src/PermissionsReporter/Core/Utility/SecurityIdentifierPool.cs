using System.Collections.Concurrent;
using System.Security.Principal;
using PermissionsReporter.Core.ActiveDirectory;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// One shared SecurityIdentifier instance, and its string form, per distinct SID for the whole
/// process, so that millions of ACEs do not each hold their own copy.
/// </summary>
public static class SecurityIdentifierPool
{
    private static readonly ConcurrentDictionary<string, SecurityIdentifier> _byString = new(StringComparer.OrdinalIgnoreCase);
    private static readonly ConcurrentDictionary<SecurityIdentifier, string> _strings = new();

    public static SecurityIdentifier GetOrAdd(string sidString)
    {
        return _byString.TryGetValue(sidString, out var sid) ? sid : GetOrAdd(new SecurityIdentifier(sidString));
    }

    public static SecurityIdentifier GetOrAdd(byte[] sidBytes)
    {
        return GetOrAdd(new SecurityIdentifier(sidBytes, 0));
    }

    /// <summary>
    /// Returns the pooled instance, its string form and whether it is a well-known SID.
    /// </summary>
    public static (SecurityIdentifier sid, string sidString, bool isKnown) GetOrAddWithKey(SecurityIdentifier sid)
    {
        var pooled = GetOrAdd(sid);
        return (pooled, _strings[pooled], IsValid(pooled));
    }

    /// <summary>
    /// True for a well-known SID (BUILTIN group, NT AUTHORITY principal, ...), whose name is the same
    /// on every computer.
    /// </summary>
    public static bool IsValid(SecurityIdentifier sid)
    {
        return WellKnownSidHelper.IsSidWellKnown(sid);
    }

    public static string? GetCachedString(SecurityIdentifier sid)
    {
        return sid != null && _strings.TryGetValue(sid, out var value) ? value : null;
    }

    private static SecurityIdentifier GetOrAdd(SecurityIdentifier sid)
    {
        string value = sid.Value;
        var pooled = _byString.GetOrAdd(value, sid);
        _strings.TryAdd(pooled, value);
        return pooled;
    }
}
