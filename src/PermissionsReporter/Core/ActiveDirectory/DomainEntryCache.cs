using System.Collections.Concurrent;
using System.DirectoryServices;
using static PermissionsReporter.CoreStd.Strings;

namespace PermissionsReporter.Core.ActiveDirectory;

/// <summary>
/// Thread-safe cache for DirectoryEntry objects used in Active Directory operations.
/// Implements Singleton pattern to ensure a single cache instance across the application.
/// </summary>
public class DomainEntryCache : IDisposable
{
    #region Singleton Implementation

    /// <summary>
    /// Lazy-initialized singleton instance for thread-safe lazy initialization.
    /// </summary>
    private static readonly Lazy<DomainEntryCache> _instance = new(() => new DomainEntryCache());

    /// <summary>
    /// Gets the singleton instance of the DomainEntryCache.
    /// </summary>
    public static DomainEntryCache Instance => _instance.Value;

    /// <summary>
    /// Private constructor to prevent direct instantiation.
    /// </summary>
    private DomainEntryCache() { }

    #endregion

    #region Cache Storage

    /// <summary>
    /// Thread-safe dictionary storing DirectoryEntry objects by domain name.
    /// </summary>
    private readonly ConcurrentDictionary<string, DirectoryEntry> _cache = new(StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets or creates a DirectoryEntry for the specified domain.
    /// Thread-safe method with lazy initialization.
    /// </summary>
    /// <param name="domainName">The domain name to get/create DirectoryEntry for (must not be null or empty).</param>
    /// <returns>Cached or newly created DirectoryEntry for the domain.</returns>
    /// <exception cref="ArgumentNullException">Thrown when domainName is null or empty.</exception>
    public DirectoryEntry GetOrCreateDomainEntry(string domainName)
    {
        // An empty name is rejected here along with null, and both raise ArgumentNullException
        // rather than ArgumentException.
        if (string.IsNullOrEmpty(domainName))
        {
            throw new ArgumentNullException(nameof(domainName));
        }

        // GetOrAdd may run the factory on more than one thread for the same name; only one entry
        // is stored and returned to every caller, and the extra entries are simply dropped. Keys
        // are matched ignoring case, so "Corp" and "corp" share one entry.
        return _cache.GetOrAdd(domainName, e => new DirectoryEntry(LDAP + e)
        {
            AuthenticationType = AuthenticationTypes.Secure
        });
    }

    #endregion

    #region IDisposable Implementation

    /// <summary>
    /// Tracks whether the object has been disposed.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Releases all resources used by the DomainEntryCache.
    /// Disposes all cached DirectoryEntry objects.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Protected virtual Dispose method for inheritance support.
    /// </summary>
    /// <param name="disposing">True if disposing managed resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        // The flag makes a second Dispose call do nothing.
        if (!_disposed)
        {
            if (disposing)
            {
                // Every cached entry is disposed, including ones callers may still hold, so
                // entries returned earlier must not be used after this runs.
                foreach (var entry in _cache.Values)
                {
                    entry?.Dispose();
                }
                // Clearing the dictionary keeps disposed entries from being handed out again by
                // GetOrCreateDomainEntry.
                _cache.Clear();
            }
            _disposed = true;
        }
    }

    #endregion
}
