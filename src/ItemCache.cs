/*
 * Shares one GlobPattern per pattern string across threads, building it from the key on first
 * request.
 */
using System.Collections.Concurrent;

public static class ItemCache
{
    private static readonly ConcurrentDictionary<string, GlobPattern> _cache = new();

    public static GlobPattern GetItem(string key)
    {
        return _cache.GetOrAdd(key, pattern => new GlobPattern(pattern));
    }
}
