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
    /// Returns the pooled instance, its string form and whether it is a valid SID (IsValid).
    /// </summary>
    public static (SecurityIdentifier sid, string sidString, bool isKnown) GetOrAddWithKey(SecurityIdentifier sid)
    {
        var pooled = GetOrAdd(sid);
        return (pooled, _strings[pooled], IsValid(pooled));
    }

    /// <summary>
    /// True when the SID's binary form is a valid SID (advapi32 IsValidSid); the scan logs and
    /// skips an access entry whose SID is not.
    /// </summary>
    public static bool IsValid(SecurityIdentifier sid)
    {
        if (sid == null)
            return false;

        byte[] binary = new byte[sid.BinaryLength];
        sid.GetBinaryForm(binary, 0);
        return WindowsApi.IsValidSid(binary);
    }

    public static string? GetCachedString(SecurityIdentifier sid)
    {
        return sid != null && _strings.TryGetValue(sid, out var value) ? value : null;
    }

    /// <summary>
    /// Drops every pooled SID, so a new scan starts empty.
    /// </summary>
    public static void Clear()
    {
        _byString.Clear();
        _strings.Clear();
    }

    private static SecurityIdentifier GetOrAdd(SecurityIdentifier sid)
    {
        string value = sid.Value;
        var pooled = _byString.GetOrAdd(value, sid);
        _strings.TryAdd(pooled, value);
        return pooled;
    }
}
