using System.Collections.Concurrent;
using System.Security.Principal;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.FileSystem;

/// <summary>
/// Cache for AD lookup objects used during permissions scanning.
///
/// Principal lookups are kept in ConcurrentDictionary instances, so the read path
/// takes no lock. A single Lock guards the direct-permission dictionary and the
/// derived list snapshot, which is rebuilt lazily using a version counter.
/// </summary>
public sealed class SecurityPrincipalCache
{
    /// <summary>
    /// Keyed by the SID/name pair, so the same SID seen with two different names is held as two
    /// entries.
    /// </summary>
    private readonly ConcurrentDictionary<Trustee, SecurityPrincipalDetails> _PrincipalPermissionsCache = new();
    /// <summary>
    /// Keyed by SID string; holds only non-group principals with direct permissions and is read and
    /// written only under _DerivedCacheLock.
    /// </summary>
    private readonly Dictionary<string, SecurityPrincipalDetails> _DirectPermissionSidCache = [];
    private readonly Lock _DerivedCacheLock = new();
    private readonly ConcurrentDictionary<string, SecurityPrincipalDetails> _PrincipalPermissionsNameCache = new(StringComparer.Ordinal);
    // SID string → pooled SecurityIdentifier. It is consulted before a cache key is built,
    // so repeated principals reuse the same SecurityIdentifier instance.
    private readonly ConcurrentDictionary<string, SecurityIdentifier> _SidPool = new(StringComparer.Ordinal);
    /// <summary>
    /// In-flight resolutions per key. Entries are never removed here, so a key whose factory threw
    /// keeps returning that same exception until Clear.
    /// </summary>
    private readonly ConcurrentDictionary<Trustee, Lazy<SecurityPrincipalDetails>> _pendingLookups = new();
    private List<SecurityPrincipalDetails>? _AllPermissionsCache;
    /// <summary>
    /// The snapshot is current only while this equals _DirectPermissionSidCacheVersion; every
    /// change to the direct map bumps that counter.
    /// </summary>
    private int _AllPermissionsCacheVersion;
    private int _DirectPermissionSidCacheVersion;

    /// <summary>
    /// Gets the number of cached direct-permission principals currently in the cache.
    /// </summary>
    public int Count
    {
        get
        {
            // The plain Dictionary is not thread-safe, so even a count read takes the lock.
            using (_DerivedCacheLock.EnterScope())
            {
                return _DirectPermissionSidCache.Count;
            }
        }
    }

    /// <summary>
    /// Tries to get a cached principal by SID and account name (if non-null).
    /// Fully lock-free on the read path.
    ///
    /// SID pooling: if a pooled SecurityIdentifier exists for the same string SID, it is used
    /// for the dictionary lookup in place of the given one.
    /// </summary>
    public bool TryGetCached(SecurityIdentifier sid, string? name, out SecurityPrincipalDetails details)
    {
        // Swapping in the pooled instance means the Trustee key below uses the same
        // SecurityIdentifier object that was stored.
        if (_SidPool.TryGetValue(sid.Value, out var pooled))
        {
            sid = pooled;
        }
        var key = new Trustee(sid, name);
        return _PrincipalPermissionsCache.TryGetValue(key, out details!);
    }

    /// <summary>
    /// Registers the pooled SecurityIdentifier to use for a SID string.
    /// Safe to call from multiple threads.
    /// </summary>
    public void RegisterSidRedirect(SecurityIdentifier sid, SecurityIdentifier pooled)
    {
        // First registration wins; a later call for the same SID string keeps the earlier pooled
        // instance.
        _SidPool.TryAdd(sid.Value, pooled);
        string sidString = sid.ToString();

        // If a record stored under this SID string belongs to a different SID, evict it so
        // callers re-resolve it.
        using (_DerivedCacheLock.EnterScope())
        {
            // The SidString comparison is ordinal, so a record whose SidString differs only in
            // case also counts as a mismatch and is evicted.
            if (_DirectPermissionSidCache.TryGetValue(sidString, out var cached) &&
                !string.Equals(cached.SidString, sidString, StringComparison.Ordinal))
            {
                _DirectPermissionSidCache.Remove(sidString);
                _ = _PrincipalPermissionsNameCache.TryRemove(sidString, out _);
                // Bumping the version makes the next GetPrincipals rebuild its snapshot without
                // the evicted entry.
                _DirectPermissionSidCacheVersion++;
            }
        }
    }

    public bool ContainsPrincipal(SecurityIdentifier sid)
    {
        // A name-less key hits only when the SID was stored with a null name; otherwise the scan
        // below checks every key.
        if (_PrincipalPermissionsCache.ContainsKey(new Trustee(sid, null)))
        {
            return true;
        }

        // Check all entries (slower path, rarely used)
        foreach (var key in _PrincipalPermissionsCache.Keys)
        {
            if (key.GetSecurityIdentifier().Equals(sid))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tries to get a cached entry only when it was stored for exactly this SID string.
    /// Unlike <see cref="ContainsPrincipal(SecurityIdentifier)"/>, this rejects wrong-domain hits.
    /// Fully lock-free.
    /// </summary>
    public bool TryGetBySidText(string sidString, out SecurityPrincipalDetails details)
    {
        // The entry must also carry exactly this SID string, so a record filed under the wrong key
        // is treated as a miss.
        if (_PrincipalPermissionsNameCache.TryGetValue(sidString, out var cached)
            && string.Equals(cached.SidString, sidString, StringComparison.Ordinal))
        {
            details = cached;
            return true;
        }

        details = null;
        return false;
    }

    /// <summary>
    /// Gets an existing entry or resolves one for this exact SID/name pair.
    ///
    /// Concurrency: only one thread resolves each unique SID/name entry at a time;
    /// other callers for the same key share the result.
    /// </summary>
    public SecurityPrincipalDetails GetOrResolve(SecurityIdentifier sid, string? name, Func<SecurityPrincipalDetails> resolve)
    {
        // The factory's result is returned to every caller but never added to the cache here;
        // callers store it with AddPrincipal.
        Func<SecurityPrincipalDetails> valueFactory = resolve;
        Interlocked.Increment(ref AdQueryTelemetry.GetOrResolveTotalCalls);

        // Reuse a pooled SecurityIdentifier for the same SID string when available.
        if (_SidPool.TryGetValue(sid.Value, out var pooled))
        {
            sid = pooled;
        }
        var key = new Trustee(sid, name);

        // Fast path: already cached?
        if (_PrincipalPermissionsCache.TryGetValue(key, out var cached))
        {
            Interlocked.Increment(ref AdQueryTelemetry.GetOrResolveCacheHits);
            return cached;
        }

        // Use Lazy<T> with ExecutionAndPublication so only one thread resolves this
        // principal from AD; others block on the same Lazy and share the result.
        var pending = _pendingLookups.GetOrAdd(key, _ => new Lazy<SecurityPrincipalDetails>(valueFactory, LazyThreadSafetyMode.ExecutionAndPublication));
        return pending.Value;
    }

    /// <summary>
    /// Adds a principal to the cache and, for non-group principals with direct permissions,
    /// to the direct-permission maps.
    /// </summary>
    public void AddPrincipal(SecurityIdentifier sid, string? name, SecurityPrincipalDetails details)
    {
        var key = new Trustee(sid, name);
        string sidString = sid.ToString();

        // TryAdd keeps the first details stored for a key; a later call for the same key leaves
        // the main cache unchanged.
        _PrincipalPermissionsCache.TryAdd(key, details);

        if (details.Type != SecurityPrincipalDetails.PrincipalType.Group && details.HasDirectPermissions)
        {
            using (_DerivedCacheLock.EnterScope())
            {
                // The name cache and version change only when the SID string is new, so duplicates
                // do not force a snapshot rebuild.
                if (_DirectPermissionSidCache.TryAdd(sidString, details))
                {
                    _PrincipalPermissionsNameCache[sidString] = details;
                    _DirectPermissionSidCacheVersion++;
                }
            }
        }
    }

    /// <summary>
    /// Gets a cached snapshot of direct principals, optionally expanding group members.
    /// Rebuilt lazily under a small Lock when the underlying dictionary changes.
    /// </summary>
    public List<SecurityPrincipalDetails> GetPrincipals(bool includeGroupMembers)
    {
        if (includeGroupMembers)
        {
            return GetGroupMembersList();
        }
        using (_DerivedCacheLock.EnterScope())
        {
            if (_AllPermissionsCache is not null && _AllPermissionsCacheVersion == _DirectPermissionSidCacheVersion)
            {
                // The same List instance goes to every caller until the next change, so callers
                // must not modify it.
                return _AllPermissionsCache;
            }

            // The rebuild runs under the lock, so no writer can change the dictionary while it is
            // copied.
            _AllPermissionsCache = [.. _DirectPermissionSidCache.Values];
            _AllPermissionsCacheVersion = _DirectPermissionSidCacheVersion;
            return _AllPermissionsCache;
        }
    }

    private List<SecurityPrincipalDetails> GetGroupMembersList()
    {
        using (_DerivedCacheLock.EnterScope())
        {
            // Direct principals plus the non-group members of their groups, keyed by SID string.
            var principalPermissionSidCache = new Dictionary<string, SecurityPrincipalDetails>(_DirectPermissionSidCache);
            foreach (var details in _DirectPermissionSidCache.Values)
            {
                if (details.HasGroupMembers)
                {
                    foreach (var detail in details.GroupMembers!)
                    {
                        if (detail.Type != SecurityPrincipalDetails.PrincipalType.Group)
                        {
                            principalPermissionSidCache.TryAdd(detail.SidString, detail);
                        }
                    }
                }
            }
            // Built fresh on each call, unlike the cached snapshot from GetPrincipals.
            return [.. principalPermissionSidCache.Values];
        }
    }

    /// <summary>
    /// Gets a snapshot of cached group-only entries in a thread-safe manner.
    /// </summary>
    public List<SecurityPrincipalDetails> GetGroups()
    {
        // Groups are read from the main cache, since the direct-permission maps hold no groups.
        return [.. _PrincipalPermissionsCache.Values.Where(static p => p.IsGroup).DistinctBy(static p => p.SidString)];
    }

    /// <summary>
    /// Clears every cached entry.
    /// </summary>
    public void Clear()
    {
        _PrincipalPermissionsCache.Clear();
        _SidPool.Clear();
        _pendingLookups.Clear();

        using (_DerivedCacheLock.EnterScope())
        {
            _PrincipalPermissionsNameCache.Clear();
            _DirectPermissionSidCache.Clear();
            _AllPermissionsCache = null;
            // Bumping the version as well as nulling the snapshot forces a rebuild on the next
            // GetPrincipals call.
            _DirectPermissionSidCacheVersion++;
        }
    }
}
