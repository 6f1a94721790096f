using System.Collections.Concurrent;

namespace PermissionsReporter.Core.Utility;

public enum StringCacheCategory
{
    AccountName,
    FileExt,
    FullPaths,
    TrusteeSid,
    TrusteeName,
    Computer,
    /// <summary>
    /// Names of permission entries (PermissionEntry.Name).
    /// </summary>
    DigitalSignatureDecoratorsNames
}

/// <summary>
/// Interns strings per category, so repeated values share one instance.
/// </summary>
public sealed class StringCache
{
    private static readonly ConcurrentDictionary<StringCacheCategory, StringCache> _instances = new();
    private readonly ConcurrentDictionary<string, string> _strings = new(StringComparer.Ordinal);

    public static StringCache GetInstance(StringCacheCategory category)
    {
        return _instances.GetOrAdd(category, _ => new StringCache());
    }

    /// <summary>
    /// Empties every category, so a new scan does not keep the strings of the last one.
    /// </summary>
    public static void ClearAll()
    {
        foreach (var cache in _instances.Values)
            cache._strings.Clear();
    }

    /// <summary>
    /// Null is returned as is.
    /// </summary>
    public string Intern(string value)
    {
        return value == null ? null : _strings.GetOrAdd(value, value);
    }
}
