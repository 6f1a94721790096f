/*
 * Hands out one shared PropertyChangedEventArgs per property name, created on first request. The
 * lookup can be used from any thread; a null name throws.
 */
using System.Collections.Concurrent;
using System.ComponentModel;

internal static class PropertyChangedArgsCache
{
    private static readonly ConcurrentDictionary<string, PropertyChangedEventArgs> s_cache = new();

    public static PropertyChangedEventArgs GetPropertyChangedArgs(string propertyName)
    {
        return s_cache.GetOrAdd(propertyName, name => new PropertyChangedEventArgs(name));
    }
}
