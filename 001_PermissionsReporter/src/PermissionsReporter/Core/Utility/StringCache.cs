using System.Collections.Concurrent;

namespace PermissionsReporter.Core.Utility;

public enum StringCacheCategory
{
    AccountName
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
    /// Null is returned as is.
    /// </summary>
    public string Intern(string value)
    {
        return value == null ? null : _strings.GetOrAdd(value, value);
    }
}
