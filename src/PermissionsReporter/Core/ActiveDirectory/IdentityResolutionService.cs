using System.Collections.Concurrent;
using System.DirectoryServices;
using System.Security.Principal;
using PermissionsReporter.Core.Diagnostics;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;

namespace PermissionsReporter.Core.ActiveDirectory;

public class IdentityResolutionService : IDisposable
{
    /// <summary>
    /// Creates a new instance with optional cancellation support.
    /// </summary>
    public IdentityResolutionService(CancellationToken cancellationToken = default)
    {
        _ct = cancellationToken;
    }

    private readonly CancellationToken _ct;

    private bool _disposed;

    /// <summary>
    /// Caches PrincipalData loaded from the Global Catalog by SID string, or stores null when a sidHistory query yields no match (to skip future attempts).
    /// ConcurrentDictionary is required due to parallel ACL processing across multiple threads.
    /// </summary>
    private static readonly ConcurrentDictionary<string, PrincipalData?> gcSidHistoryCache = new(StringComparer.Ordinal);


    /// <summary>
    /// Caches PrincipalData loaded from the Global Catalog by objectSid, or stores null to mark SIDs already known to be unresolvable. Symmetric with <see cref="gcSidHistoryCache" /> but for the live-object lookup.
    /// </summary>
    private static readonly ConcurrentDictionary<string, PrincipalData?> gcObjectSidCache = new(StringComparer.Ordinal);

    /// <summary>
    /// Directory attributes loaded for every principal search.
    /// </summary>
    private static readonly string[] commonProperties =
    [
        "objectSid",
        "sAMAccountName",
        "distinguishedName",
        nameof(PrincipalData.DisplayName),
        nameof(PrincipalData.Description),
        nameof(PrincipalData.Title),
        nameof(PrincipalData.Department),
        "manager",
        nameof(PrincipalData.Created),
        "userAccountControl",
        AdHelper.AdObjectClass,
        nameof(PrincipalData.Name),
    ];

    /// <summary>
    /// Caches, per account-domain SID, whether that domain belongs to the directory.
    /// </summary>
    private static readonly ConcurrentDictionary<SecurityIdentifier, bool> isDirectoryDomainSidCache = new();

    /// <summary>
    /// Caches forest name per scanned domain, used to route GC queries and avoid redundant domain lookups.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> forestNameCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Caches the resolved manager display name per manager DN; value is a <see cref="Lazy{T}"/> so concurrent
    /// callers requesting the same DN share one AD lookup before the outcome is cached.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Lazy<string>> managerDisplayNameCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Whether to perform SID history resolution via the Global Catalog.
    /// When false, HistoricalSid data will never be populated.
    /// </summary>
    public bool ResolveHistoricalSids => GlobalSettings.Instance.ResolveHistoricalSids;

    public static void ClearGcSidHistoryCache()
    {
        gcSidHistoryCache.Clear();
    }

    public static void ClearGcObjectSidCache()
    {
        gcObjectSidCache.Clear();
    }

    public PrincipalData? FindPrincipal(SecurityPrincipalDetails secPrincipalDetail, string? computer)
    {
        _ct.ThrowIfCancellationRequested();
        using TimingScope adScope = ScanTiming.Measure(TimingBucket.AdResolution);
        Interlocked.Increment(ref AdQueryTelemetry.FindPrincipalCalls);

        string? sidString = secPrincipalDetail.SidString;
        PrincipalData? pd = null;
        var sid = GetSecurityIdentifier(sidString);
        // The plan is computed from the SID before any lookup runs; a null or unparsable SID
        // string still reaches PlanResolution, whose handling of a null SID rests on
        // AdHelper.IsBuiltInDomainSid and the AccountDomainSid access.
        var steps = PlanResolution(sid, secPrincipalDetail.NetBiosDomainName, computer, Environment.MachineName, IsDirectoryDomainSid);

        // Steps run in a fixed order (domain, then machine, then Global Catalog) and each later
        // step runs only while no earlier step produced a result, so the first match wins.
        if (steps.HasFlag(ResolutionSteps.Domain))
        {
            // The null-forgiving operator relies on the plan only including Domain when a SID was
            // parsed, which in turn needs a non-null SID string.
            pd = ResolveInDomain(secPrincipalDetail, sidString!);
        }

        if (pd == null && steps.HasFlag(ResolutionSteps.Machine))
        {
            _ct.ThrowIfCancellationRequested();
            pd = ResolveInMachine(sid, computer);
        }

        if (pd == null && steps.HasFlag(ResolutionSteps.GlobalCatalog))
        {
            _ct.ThrowIfCancellationRequested();
            pd = ResolveInGlobalCatalog(sid, sidString!);
        }

        return pd;
    }

    /// <summary>
    /// Decides which lookup paths to run, in order, for a principal with the given identity inputs.
    /// Pure: no AD, WMI, or DirectoryServices access, so the lookup branching is unit-testable without a live context.
    /// </summary>
    /// <remarks>
    /// Cases encoded:
    /// 1. Built-in SID (S-1-5-32-*) -> Machine only.
    /// 2. No account-domain SID -> nothing.
    /// 3. The ACE's NetBIOS domain name equals the local machine name -> Machine only.
    /// 4. The ACE's NetBIOS domain name equals the scanned machine's short host name -> Machine only.
    /// 5. The account domain belongs to the directory -> Domain | GlobalCatalog.
    /// 6. Anything else -> Domain | Machine | GlobalCatalog.
    /// </remarks>
    internal static ResolutionSteps PlanResolution(SecurityIdentifier? sid, string? netBiosDomainName, string? computer, string localMachineName, Func<SecurityIdentifier, bool> isDirectoryDomainSid)
    {
        // 1. Built-in SID: the built-in SIDs are S-1-5-32-* and are always held by the machine itself.
        if (AdHelper.IsBuiltInDomainSid(sid))
        {
            return ResolutionSteps.Machine;
        }

        // SIDs without an account domain part (for example well-known SIDs such as S-1-1-0) cannot
        // be looked up in any domain or SAM, so no step is planned.
        SecurityIdentifier? accountDomainSid = sid?.AccountDomainSid;
        if (accountDomainSid is null)
        {
            return ResolutionSteps.None;
        }

        // 3/4. The ACE's NetBIOS domain name is a machine name: the entity lives on that machine, so skip the domain and GC queries.
        if (!string.IsNullOrEmpty(netBiosDomainName))
        {
            // A NetBIOS domain equal to this machine's name means a local account here, so domain
            // and Global Catalog queries would only add round-trips that cannot succeed.
            if (netBiosDomainName.Equals(localMachineName, StringComparison.OrdinalIgnoreCase))
            {
                return ResolutionSteps.Machine;
            }

            // The scanned machine may be given as a UNC prefix or FQDN, so it is reduced to its
            // short name before comparing with the NetBIOS domain.
            string? shortHost = GetShortHostName(computer);
            if (shortHost is not null && netBiosDomainName.Equals(shortHost, StringComparison.OrdinalIgnoreCase))
            {
                return ResolutionSteps.Machine;
            }
        }

        // 5. The account's domain belongs to the directory: query the domain, then the Global Catalog.
        if (isDirectoryDomainSid(accountDomainSid))
        {
            // Directory domains skip the machine step because a domain account is not held in any
            // machine's local SAM.
            return ResolutionSteps.Domain | ResolutionSteps.GlobalCatalog;
        }

        // 6. Any other account: try the domain, then the machine's local SAM, then the Global Catalog.
        return ResolutionSteps.Domain | ResolutionSteps.Machine | ResolutionSteps.GlobalCatalog;
    }

    /// <summary>
    /// Returns the short host name of a scanned machine from the ACL's Computer Name field, trimming leading backslashes and cutting everything from the first dot (stripping the domain suffix).
    /// Returns <c>null</c> if the value is an IP address or the field is null/empty.
    /// For example: <c>null</c> -> <c>null</c>, <c>"SERVER01"</c> -> <c>"SERVER01"</c>, <c>"\SERVER01.domain.com"</c> -> <c>"SERVER01"</c>, <c>"192.168.1.10"</c> -> <c>null</c>.
    /// </summary>
    internal static string? GetShortHostName(string? computer)
    {
        if (string.IsNullOrWhiteSpace(computer))
        {
            return null;
        }

        // Leading backslashes come from UNC forms such as "\\SERVER01"; trimming them alone can
        // leave an empty string, which is also treated as no host.
        var trimmed = computer.TrimStart('\\');
        if (trimmed.Length == 0 || System.Net.IPAddress.TryParse(trimmed, out _))
        {
            return null;
        }

        int firstDot = trimmed.IndexOf('.');
        // firstDot > 0 keeps a value starting with a dot (e.g. ".local") whole instead of
        // producing an empty host name.
        return firstDot > 0 ? trimmed[..firstDot] : trimmed;
    }

    /// <summary>
    /// Resets the cached per-domain answer to "does this account domain belong to the directory?"
    /// </summary>
    public static void ClearDirectoryDomainSidCache()
    {
        isDirectoryDomainSidCache.Clear();
    }

    /// <summary>
    /// The answer is cached per account-domain SID for the life of the process, so all ACEs in the
    /// same domain share one lookup; ClearDirectoryDomainSidCache resets it.
    /// </summary>
    internal static bool IsDirectoryDomainSid(SecurityIdentifier accountDomainSid) =>
        isDirectoryDomainSidCache.GetOrAdd(accountDomainSid, static candidate =>
        {
            try
            {
                // The domain SID is classified through a SID lookup with no system name; only a
                // Domain-type result whose domain is not this machine counts as a directory
                // domain.
                SecurityPrincipalInfo info = WindowsSecurity.GetPrincipalInfoFromSid(candidate, null, null);
                // A machine's own account domain also resolves to a Domain-type SID, so it is
                // excluded by comparing with the local machine name.
                return info.Type == SecurityPrincipalInfo.SidType.Domain && !info.Domain.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // The account domain cannot be classified, so treat it as not belonging to the directory.
                return false;
            }
        });

    private PrincipalData? ResolveInGlobalCatalog(SecurityIdentifier sid, string sidString)
    {
        _ct.ThrowIfCancellationRequested();

        // A cached null is a remembered miss and is returned as-is, so unresolvable SIDs are
        // searched at most once until ClearGcObjectSidCache is called.
        if (gcObjectSidCache.TryGetValue(sidString, out var cached))
        {
            return cached;
        }

        var forestName = LdapBatchHelper.GetForestName();

        // When the forest is unknown or its Global Catalog has been marked unreachable the search
        // is skipped, and nothing is cached so a later call can retry.
        if (forestName is null || LdapBatchHelper.IsDomainUnreachable(LdapBatchHelper.GlobalCatalogKey(forestName)))
        {
            return null;
        }

        try
        {
            using DirectoryEntry gcEntry = DomainEntryFactory.CreateGlobalCatalogEntry(forestName);
            using DirectorySearcher searcher = DomainEntryFactory.CreateSearcher(gcEntry, 1, true);

            searcher.Filter = "(objectSid=" + AdHelper.ConvertSidToLdapQuery(sid) + ")";
            searcher.PropertiesToLoad.AddRange(commonProperties);

            Interlocked.Increment(ref AdQueryTelemetry.GlobalCatalogObjectSidSearches);
            SearchResult? sr = searcher.FindOne();

            // Only a search that returned nothing caches a miss; failures in the catch below are
            // not cached, so transient errors are retried on the next ACE.
            if (sr is null)
            {
                // Cache the miss so repeated ACEs referencing the same unresolvable SID skip the round-trip.
                gcObjectSidCache.TryAdd(sidString, null);
                return null;
            }

            // The domain is taken from the object's own DN so principals found elsewhere in the
            // forest report their real domain; the forest name is used when no DN is returned.
            var resultDomainName = LdapBatchHelper.ExtractDomainFromDn(sr.Properties.Contains("distinguishedName") ? sr.Properties["distinguishedName"][0].ToString() : null);
            PrincipalData result = CaptureSearchRow(sr, resultDomainName ?? forestName, computerName: null);
            // TryAdd keeps whichever thread stored first; a concurrent thread may still return its
            // own equal but separate PrincipalData.
            gcObjectSidCache.TryAdd(sidString, result);
            return result;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so a stopped scan is not reported as a directory failure or
            // turned into a miss.
            throw;
        }
        catch (Exception ex) when (ex is not System.ComponentModel.InvalidEnumArgumentException and not OutOfMemoryException)
        {
            // Reporting against the Global Catalog key lets IsDomainUnreachable short-circuit
            // later searches in this forest.
            LdapBatchHelper.ReportDomainQueryFailure(ex, $"GC objectSid search for {sidString}", LdapBatchHelper.GlobalCatalogKey(forestName));
            return null;
        }
    }

    /// <summary>
    /// Returns the forest name for the given domain, cached per domain. Falls back to the default forest name when the domain is empty, unreachable or cannot be bound.
    /// </summary>
    private static string? GetForestName(string? sampleDomain)
    {
        if (string.IsNullOrEmpty(sampleDomain))
        {
            return LdapBatchHelper.GetForestName();
        }

        // Only successful lookups are cached; a domain that fails falls back to the default forest
        // on every call and is retried each time.
        if (forestNameCache.TryGetValue(sampleDomain, out string? forest))
        {
            return forest;
        }

        // Domains already marked unreachable skip the bind and use the default forest directly,
        // avoiding another timeout.
        if (!LdapBatchHelper.IsDomainUnreachable(sampleDomain))
        {
            try
            {
                using System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, sampleDomain));
                using System.DirectoryServices.ActiveDirectory.Forest domainForest = domain.Forest;
                forestNameCache[sampleDomain] = domainForest.Name;
                return domainForest.Name;
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Fall back to the default forest below.
            }
        }

        return LdapBatchHelper.GetForestName();
    }

    /// <summary>
    /// Parses a textual SID string (e.g. "S-1-5-21-...") into a SecurityIdentifier, caching the parsed form so repeated SID values skip the string-parse and heap allocation.
    /// </summary>
    private static SecurityIdentifier? GetSecurityIdentifier(string? sidString) =>
        SecurityIdentifierPool.GetOrAdd(sidString);

    /// <summary>
    /// Attempts to resolve a trustee's identity in its preferred domain by querying for its native SID.
    /// If the identity is not found, optionally attempts to resolve the identity as a historical SID, first in the same domain and then by querying the Global Catalog for sidHistory matches.
    /// </summary>
    /// <param name="e">
    /// Trustee to resolve an identity for, includes the
    /// trustee's domain SID and preferred domain name.
    /// </param>
    /// <param name="sidString">Stringified SID of the trustee.</param>
    private PrincipalData? ResolveInDomain(SecurityPrincipalDetails e, string sidString)
    {
        _ct.ThrowIfCancellationRequested();

        // Retrieve the preferred domain name from the SecurityPrincipalDetails object
        string? preferredDomainName = e.PreferredDomainName;
        // Without a preferred domain no direct search is possible; only a Global Catalog
        // sidHistory search remains, and only for domain SIDs.
        if (preferredDomainName is null)
        {
            if (ResolveHistoricalSids && AdHelper.IsDomainSid(e.Sid))
            {
                return ResolveHistoricalSid(sidString, null);
            }
            return null;
        }

        // An unreachable domain skips the direct bind, but a sidHistory match can still live in
        // another reachable domain of the forest.
        if (LdapBatchHelper.IsDomainUnreachable(preferredDomainName))
        {
            if (!ResolveHistoricalSids)
            {
                return null;
            }
            return ResolveHistoricalSid(sidString, preferredDomainName);
        }

        try
        {
            // Bind to the domain
            using DirectoryEntry knownDomainEntry = DomainEntryFactory.CreateDomainEntry(preferredDomainName);
            using DirectorySearcher searcher = DomainEntryFactory.CreateSearcher(knownDomainEntry, 1, false);
            searcher.PropertiesToLoad.AddRange(commonProperties);
            searcher.Filter = "(objectSid=" + AdHelper.ConvertSidToLdapQuery(e.Sid) + ")";

            Interlocked.Increment(ref AdQueryTelemetry.DomainSidSearches);
            SearchResult? result = searcher.FindOne();

            // A direct match whose object class list holds the marker value is set aside, so a
            // sidHistory match, if any, is preferred over it.
            if (result is not null && !IsWellKnownSid(result))
            {
                return CaptureSearchRow(result, preferredDomainName, computerName: null);
            }
            // No feasible direct match - fall back to sidHistory if requested.
            if (ResolveHistoricalSids && AdHelper.IsHistoricalSid(sidString, preferredDomainName, out var historicalSid, out _) && historicalSid is not null)
            {
                searcher.Filter = "(objectSid=" + AdHelper.ConvertSidToLdapQuery(historicalSid) + ")";
                Interlocked.Increment(ref AdQueryTelemetry.DomainHistoricalSidSearches);
                SearchResult? sidHistoryResult = searcher.FindOne();
                if (sidHistoryResult is not null)
                {
                    PrincipalData pdd = CaptureSearchRow(sidHistoryResult, preferredDomainName, computerName: null);
                    // HistoricalSid keeps the SID seen in the ACL while Sid holds the object's
                    // current SID, so the report can show both.
                    pdd.HistoricalSid = sidString;   // record ACL SID, keep live SID as principal SID
                    return pdd;
                }
            }

            // Otherwise fall back to the direct match that was set aside.
            if (result is not null)
            {
                return CaptureSearchRow(result, preferredDomainName, computerName: null);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex) when (ex is not System.ComponentModel.InvalidEnumArgumentException and not OutOfMemoryException)
        {
            LdapBatchHelper.ReportDomainQueryFailure(ex, $"domain search for current SID {sidString} in {preferredDomainName}", preferredDomainName);
        }

        // Both a search failure and a search with no usable result reach here; the Global Catalog
        // sidHistory search is the last attempt.
        if (!ResolveHistoricalSids)
        {
            return null;
        }

        return ResolveHistoricalSid(sidString, preferredDomainName);
    }

    /// <summary>
    /// Resolves a SID through the Global Catalog's sidHistory attribute and loads the principal's full attributes.
    /// Caches per-SID; the cache stores a negative result so repeated ACEs referencing the same unresolvable SID don't trigger repeated GC round-trips.
    /// </summary>
    private static PrincipalData? ResolveHistoricalSid(string sidString, string? preferredDomainName)
    {
        // Check the cache first - returns null for an unresolvable SID that was previously queried
        if (gcSidHistoryCache.TryGetValue(sidString, out var cachedResult))
        {
            return cachedResult;
        }

        // An unparsable SID string is cached as a miss so it is not parsed again.
        if (!AdHelper.TryGetSidFromString(sidString, out var sid) || sid is null)
        {
            gcSidHistoryCache.TryAdd(sidString, null);
            return null;
        }

        // Determine the forest of the preferred domain, used to bind to the GC for sidHistory lookups
        var forestName = GetForestName(preferredDomainName);

        // No miss is cached here so the SID is retried if the Global Catalog becomes reachable.
        if (forestName is null || LdapBatchHelper.IsDomainUnreachable(LdapBatchHelper.GlobalCatalogKey(forestName)))
        {
            return null;
        }

        try
        {
            using DirectoryEntry gcEntry = DomainEntryFactory.CreateGlobalCatalogEntry(forestName);
            using DirectorySearcher searcher = DomainEntryFactory.CreateSearcher(gcEntry, 10, true);

            searcher.Filter = "(sidHistory=" + AdHelper.ConvertSidToLdapQuery(sid) + ")";

            searcher.PropertiesToLoad.AddRange(commonProperties);
            searcher.PropertiesToLoad.Add("objectSid");

            Interlocked.Increment(ref AdQueryTelemetry.GlobalCatalogSidHistorySearches);
            using SearchResultCollection results = searcher.FindAll();

            if (results.Count == 0)
            {
                gcSidHistoryCache.TryAdd(sidString, null);
                return null;
            }

            // Prefer the first candidate whose object class list lacks the marker value; otherwise the last candidate is used.
            SearchResult? result = null;
            // The loop assigns every candidate before testing it, so if none qualifies the last
            // one is kept, and result is null only for an empty collection.
            foreach (SearchResult candidate in results)
            {
                result = candidate;
                if (candidate.Properties.Contains(AdHelper.AdObjectClass) && !candidate.Properties[AdHelper.AdObjectClass].Contains("S-1-5-21"))
                {
                    break;
                }
            }

            if (result is null)
            {
                gcSidHistoryCache.TryAdd(sidString, null);
                return null;
            }

            var resultDomainName = LdapBatchHelper.ExtractDomainFromDn(result.Properties.Contains("distinguishedName") ? result.Properties["distinguishedName"][0].ToString() : null);
            PrincipalData foundPD = CaptureSearchRow(result, resultDomainName ?? forestName, computerName: null);
            // The matched object keeps its live SID; the queried SID is recorded as historical.
            foundPD.HistoricalSid = sidString;

            gcSidHistoryCache.TryAdd(sidString, foundPD);
            return foundPD;
        }
        catch (Exception ex) when (ex is not System.ComponentModel.InvalidEnumArgumentException and not OutOfMemoryException)
        {
            LdapBatchHelper.ReportDomainQueryFailure(ex, $"GC sidHistory search for {sidString}", LdapBatchHelper.GlobalCatalogKey(forestName));
            return null;
        }
    }

    /// <summary>
    /// Reports whether a search result's object class list contains the marker value, in which case a direct match is set aside in favour of a sidHistory match.
    /// </summary>
    private static bool IsWellKnownSid(SearchResult searchResult) =>
        searchResult.Properties.Contains(AdHelper.AdObjectClass) && searchResult.Properties[AdHelper.AdObjectClass].Contains("S-1-5-21");

    /// <summary>
    /// Resolves a SID against the local accounts of the scanned machine (or this machine) through the WinNT provider.
    /// Tries a direct bind by account name first, then enumerates the machine's users and groups.
    /// </summary>
    private PrincipalData? ResolveInMachine(SecurityIdentifier sid, string? computer)
    {
        // An empty computer or one naming this machine resolves against the local SAM.
        string targetMachine = !string.IsNullOrEmpty(computer) && !computer.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? computer : Environment.MachineName;
        // Remote SAM access is opt-in; without the setting only this machine's accounts are
        // resolved.
        if (!targetMachine.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) && !GlobalSettings.Instance.EnableRemoteSamResolution)
        {
            return null;
        }

        // Only domain-style and built-in SIDs can exist in a machine's SAM; other SIDs are not
        // searched.
        if (!AdHelper.IsDomainSid(sid) && !AdHelper.IsBuiltInDomainSid(sid))
        {
            return null;
        }

        bool canUseFastPath = CanUseAccountNameFastPath(sid);
        string? accountName = null;
        if (canUseFastPath)
        {
            try
            {
                string qualifiedName = WindowsSecurity.SidToAccountName(sid, targetMachine, null);
                if (!string.IsNullOrEmpty(qualifiedName))
                {
                    string[] parts = qualifiedName.Split('\\');
                    // The lookup returns "MACHINE\name"; only the name part is used in the WinNT
                    // path.
                    accountName = parts.Length > 1 ? parts[1] : qualifiedName;
                }
            }
            catch
            {
                // Fall through to enumeration.
            }

            // A slash or backslash in the name would change the WinNT path, so such names go to
            // enumeration instead.
            if (!string.IsNullOrEmpty(accountName) && (accountName.Contains('/') || accountName.Contains('\\')))
            {
                accountName = null;
            }

            if (!string.IsNullOrEmpty(accountName))
            {
                try
                {
                    Interlocked.Increment(ref AdQueryTelemetry.MachineWinNtFastPathBinds);
                    using DirectoryEntry accountEntry = new("WinNT://" + targetMachine + "/" + accountName);
                    // The bound entry's SID is compared with the target, so a name that maps to a
                    // different account never produces a wrong match.
                    if (accountEntry.Properties.Contains("objectSid") && SecurityIdentifierPool.GetOrAdd((byte[])accountEntry.Properties["objectSid"].Value!).Equals(sid))
                    {
                        return CaptureWinNtEntry(accountEntry, targetMachine);
                    }
                }
                catch
                {
                    // Fall through to enumeration.
                }
            }
        }

        // Enumeration reads every user and group on the machine and is the slow fallback for when
        // the name bind fails or is skipped.
        byte[] sidBytes = new byte[sid.BinaryLength];
        try
        {
            Interlocked.Increment(ref AdQueryTelemetry.MachineWinNtEnumerations);
            using DirectoryEntry machineEntry = new("WinNT://" + targetMachine);
            // The schema filter limits enumeration to users and groups, leaving out services and
            // other child objects.
            machineEntry.Children.SchemaFilter.Add("user");
            machineEntry.Children.SchemaFilter.Add("group");
            sid.GetBinaryForm(sidBytes, 0);
            ReadOnlySpan<byte> sidSpan = sidBytes.AsSpan(0, sid.BinaryLength);

            foreach (DirectoryEntry child in machineEntry.Children)
            {
                try
                {
                    // Cancellation is checked per child because enumerating a large remote SAM can
                    // take long.
                    _ct.ThrowIfCancellationRequested();
                    if (child.Properties.Contains("objectSid"))
                    {
                        byte[] childSid = (byte[])child.Properties["objectSid"].Value!;
                        if (sidSpan.SequenceEqual(childSid))
                        {
                            return CaptureWinNtEntry(child, targetMachine);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch
                {
                    // Skip entries that cannot be read.
                }
                finally
                {
                    // Each child is disposed in finally, including the matching one returned
                    // above, so no COM object is left open.
                    child.Dispose();
                }
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex) when (ex is not System.ComponentModel.InvalidEnumArgumentException)
        {
            // The machine could not be enumerated; treat the SID as unresolved.
        }

        return null;
    }

    /// <summary>
    /// Whether a SID can be looked up on a machine by its account name before falling back to enumeration.
    /// Well-known principals, the two excluded SID families and SIDs with more than eight parts are never bound by name.
    /// </summary>
    private static bool CanUseAccountNameFastPath(SecurityIdentifier sid)
    {
        string value = sid.Value;
        // Well-known principals are not held as named accounts in a SAM, so binding them by name
        // is skipped.
        if (sid.IsWellKnown(WellKnownSidType.LocalSystemSid) || sid.IsWellKnown(WellKnownSidType.NetworkSid) || sid.IsWellKnown(WellKnownSidType.AuthenticatedUserSid) || sid.IsWellKnown(WellKnownSidType.WorldSid) || sid.IsWellKnown(WellKnownSidType.RestrictedCodeSid) || sid.IsWellKnown(WellKnownSidType.LocalServiceSid) || sid.IsWellKnown(WellKnownSidType.NetworkServiceSid) || sid.IsWellKnown(WellKnownSidType.CreatorOwnerSid) || sid.IsWellKnown(WellKnownSidType.CreatorGroupSid))
        {
            return false;
        }

        // SIDs under S-1-5-80 and S-1-5-82 are excluded from the name bind and always go through
        // enumeration.
        if (value.StartsWith("S-1-5-80-", StringComparison.Ordinal) || value.StartsWith("S-1-5-82-", StringComparison.Ordinal))
        {
            return false;
        }

        // A SID with more than eight dash-separated parts is never bound by name; for example
        // S-1-5-21-a-b-c-1001 splits into eight parts and still qualifies.
        if (value.Contains('-') && value.Split('-').Length > 8)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates PrincipalData for a directory search result, reading the principal's SID, names, descriptive attributes, object class, disabled state and manager.
    /// </summary>
    /// <param name="searchResult">Directory search result describing the principal.</param>
    /// <param name="domainName">Fully-qualified domain name recorded for the principal.</param>
    /// <param name="computerName">Computer name recorded for the principal.</param>
    /// <exception cref="InvalidOperationException">When an Active Directory object is retrieved but doesn't have a SID, which shouldn't occur for valid Active Directory objects.</exception>
    private static PrincipalData CaptureSearchRow(SearchResult searchResult, string domainName, string? computerName) // NOSONAR Complexity is inherent in normalizing LDAP search results into PrincipalData; further splitting would hide the attribute mapping logic
    {
        var properties = searchResult.Properties;
        // A search row without objectSid cannot be keyed or matched, so it is rejected rather than
        // recorded under a made-up SID.
        if (!properties.Contains("objectSid"))
        {
            throw new InvalidOperationException("No Object SID");
        }

        if (properties["objectSid"][0] is not byte[] sidBytes)
        {
            throw new InvalidOperationException("No Object SID");
        }

        SecurityIdentifier sid = SecurityIdentifierPool.GetOrAdd(sidBytes);

        PrincipalClassification classification = ObjectClassClassifier.Classify(properties.Contains(AdHelper.AdObjectClass) ? properties[AdHelper.AdObjectClass] : null);
        var (isGroup, isUser, isComputer, isMsa, isGmsa) = classification;

        PrincipalData pd = new()
        {
            Sid = sid,
            Name = AdHelper.GetStringPropertyFromResult(properties, "sAMAccountName") ?? AdHelper.GetStringPropertyFromResult(properties, nameof(PrincipalData.Name)) ?? sid.ToString(),
            DisplayName = AdHelper.GetStringPropertyFromResult(properties, nameof(PrincipalData.DisplayName)),
            Description = AdHelper.GetStringPropertyFromResult(properties, nameof(PrincipalData.Description)),
            Title = AdHelper.GetStringPropertyFromResult(properties, nameof(PrincipalData.Title)),
            Department = AdHelper.GetStringPropertyFromResult(properties, nameof(PrincipalData.Department)),
            Created = AdHelper.GetDateTimePropertyFromResult(properties, nameof(PrincipalData.Created)),
            IsGroup = isGroup,
            IsUser = isUser,
            IsComputer = isComputer,
            IsManagedServiceAccount = isMsa,
            IsGroupManagedServiceAccount = isGmsa,
            IsDomain = true,
            IsMachine = false,
            DomainName = domainName,
            ComputerName = computerName
        };

        // Derive account disabled status from userAccountControl for any object that supports the attribute (users, computers, managed service accounts); groups don't carry UAC.
        if ((isUser || isComputer || isMsa || isGmsa) && properties.Contains("userAccountControl"))
        {
            // Bit 0x2 of userAccountControl is the account-disabled flag; for example 514 (0x202)
            // is disabled and 512 (0x200) is enabled.
            var uac = (int)properties["userAccountControl"][0];
            pd.IsDisabled = (uac & 0x2) != 0;
        }

        // Extract manager information if available
        if (properties.Contains("manager"))
        {
            var manager = properties["manager"][0].ToString();
            if (!string.IsNullOrEmpty(manager))
            {
                // Resolve the manager's DN to the manager's displayName.
                pd.Manager = GetManagerDisplayName(manager);
            }
        }

        return pd;
    }

    /// <summary>
    /// Creates an <see cref="PrincipalData"/> for an entry found through the ADSI WinNT provider, which uses schema classes (User, Group, Computer) rather than LDAP object classes.
    /// </summary>
    /// <param name="directoryEntry">Directory entry obtained via WinNT:// provider.</param>
    /// <param name="computerName">Physical computer name this entry belongs to.</param>
    /// <exception cref="InvalidOperationException">When an entry doesn't have a SID.</exception>
    private static PrincipalData CaptureWinNtEntry(DirectoryEntry directoryEntry, string computerName) // NOSONAR Complexity is inherent in normalizing WinNT directory entries into PrincipalData
    {
        PropertyCollection properties = directoryEntry.Properties;
        if (!properties.Contains("objectSid"))
        {
            throw new InvalidOperationException("No Object SID");
        }

        if (properties["objectSid"][0] is not byte[] sidBytes)
        {
            throw new InvalidOperationException("No Object SID");
        }

        SecurityIdentifier sid = SecurityIdentifierPool.GetOrAdd(sidBytes);

        // WinNT schema class names are compared lowercase so "User" and "user" match.
        string schemaClass = directoryEntry.SchemaClassName.ToLowerInvariant();
        var isGroup = schemaClass == "group";
        var isUser = schemaClass == "user";
        var isComputer = schemaClass == "computer";

        PrincipalData pd = new()
        {
            Sid = sid,
            Name = properties.Contains("name") ? properties["name"].Value?.ToString() ?? sid.ToString() : sid.ToString(),
            Description = properties.Contains("description") ? properties["description"].Value?.ToString() : null,
            IsGroup = isGroup,
            IsUser = isUser,
            IsComputer = isComputer,
            IsDomain = false,
            IsMachine = true,
            ComputerName = computerName
        };

        // WinNT exposes userAccountControl as a single int value.
        if (isUser && properties.Contains("userAccountControl"))
        {
            // Unlike LDAP results, which hold value lists, WinNT returns one value, read through
            // Value instead of an index.
            var uac = (int)properties["userAccountControl"].Value!;
            pd.IsDisabled = (uac & 0x2) != 0;
        }

        return pd;
    }

    /// <summary>
    /// Clears the cache of resolved manager display names.
    /// This ensures that cached manager information from previous runs doesn't persist across different datasets.
    /// </summary>
    public static void ClearManagerDisplayNameCache()
    {
        managerDisplayNameCache.Clear();
    }

    /// <summary>
    /// Resolves a manager distinguished name string into the manager's display name by querying Active Directory for the manager object's displayName property, with caching to avoid repeated lookups for the same DN.
    /// The lookup itself is delegated to <paramref name="fetch" />; when it is <c>null</c> the real directory query is used.
    /// </summary>
    internal static string GetManagerDisplayName(string managerDN, Func<string, string>? fetch = null)
    {
        // Lazy<string> with ExecutionAndPublication ensures the first caller constructs the Lazy and concurrent callers for the same DN block on its outcome rather than duplicating the AD lookup.
        Lazy<string> lazy = managerDisplayNameCache.GetOrAdd(managerDN, dn => new Lazy<string>(() =>
        {
            try
            {
                // A null fetch selects the real directory query; tests pass their own fetch to
                // avoid a live directory.
                return (fetch ?? FindManagerDisplayName)(dn);
            }
            catch
            {
                // Failures are stored as an empty name and never retried for that DN until
                // ClearManagerDisplayNameCache is called.
                return string.Empty;
            }
        }, LazyThreadSafetyMode.ExecutionAndPublication));

        // IsValueCreated is read before Value, so only lookups already finished count as cache
        // hits; callers waiting on a running lookup do not.
        if (lazy.IsValueCreated)
        {
            Interlocked.Increment(ref AdQueryTelemetry.ManagerLookupCacheHits);
        }

        return lazy.Value;
    }

    /// <summary>
    /// Issues the directory query behind <see cref="GetManagerDisplayName" />: binds to the manager's live object and reads its displayName.
    /// </summary>
    private static string FindManagerDisplayName(string managerDN)
    {
        Interlocked.Increment(ref AdQueryTelemetry.ManagerLookups);
        using DirectoryEntry managerEntry = new(AdHelper.BuildLdapPath(managerDN, LdapBatchHelper.ExtractDomainFromDn(managerDN)));
        managerEntry.RefreshCache(["displayName"]);
        return !managerEntry.Properties.Contains("displayName") ? string.Empty : (managerEntry.Properties["displayName"].Value?.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Retrieves the groups that a principal is a member of, by expanding the principal's tokenGroups attribute into SIDs and bulk-loading them.
    /// </summary>
    /// <param name="principalSid">SID of the principal whose group memberships should be retrieved.</param>
    /// <param name="domainName">Fully-qualified domain name containing the principal, used to initialize the LDAP connection.</param>
    /// <returns>List of PrincipalData records representing the groups the principal belongs to. Empty if no groups were found or the lookup failed.</returns>
    public List<PrincipalData> GetMemberOfGroups(SecurityIdentifier principalSid, string domainName)
    {
        var members = new List<PrincipalData>();

        // Unreachable domains return an empty list without another bind attempt.
        if (string.IsNullOrEmpty(domainName) || LdapBatchHelper.IsDomainUnreachable(domainName))
        {
            return members;
        }

        _ct.ThrowIfCancellationRequested();
        using TimingScope groupScope = ScanTiming.Measure(TimingBucket.GroupExpansion);

        try
        {
            // tokenGroups gives transitive memberships in one read, avoiding walking memberOf
            // recursively.
            List<SecurityIdentifier> groupSidEntriesInDomain = ExpandTokenGroupsIntoSidEntries(principalSid, domainName);
            if (groupSidEntriesInDomain.Count == 0)
            {
                return members;
            }

            _ct.ThrowIfCancellationRequested();
            // All group SIDs are loaded in one batch instead of one search per group.
            List<PrincipalData> groupsResults = LdapBatchHelper.BatchLoadGroupsFromSids(groupSidEntriesInDomain, domainName, 0);
            members.AddRange(groupsResults);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex) when (ex is not System.ComponentModel.InvalidEnumArgumentException)
        {
            // Catch all exceptions from LDAP operations (DirectoryServicesCOMException, SizeLimitExceededException, UnavailableException, etc.) and return the list gathered so far to allow graceful degradation.
        }

        return members;
    }

    /// <summary>
    /// Expands an Active Directory principal's tokenGroups attribute into a list of security identifiers.
    /// Each value of the attribute is the binary form of a group SID.
    /// </summary>
    /// <param name="principalSid">SID of the principal whose memberships should be expanded.</param>
    /// <param name="domainName">Fully-qualified domain name to bind to.</param>
    /// <returns>List of group SIDs. Empty if binding fails or the principal has no group memberships.</returns>
    private static List<SecurityIdentifier> ExpandTokenGroupsIntoSidEntries(SecurityIdentifier principalSid, string domainName)
    {
        List<SecurityIdentifier> groupSidEntriesInDomain = [];
        try
        {
            using DirectoryEntry entry = DomainEntryFactory.CreateObjectEntryBySid(domainName, principalSid);
            Interlocked.Increment(ref AdQueryTelemetry.TokenGroupsRefreshCalls);
            // tokenGroups is a constructed attribute and is only returned when requested
            // explicitly through RefreshCache.
            entry.RefreshCache(["tokenGroups"]);
            if (entry.Properties.Contains("tokenGroups"))
            {
                // tokenGroups property values are each byte[] form SID data
                foreach (var securityIdentifierByteEntry in entry.Properties["tokenGroups"])
                {
                    groupSidEntriesInDomain.Add(SecurityIdentifierPool.GetOrAdd((byte[])securityIdentifierByteEntry));
                }
            }
        }
        catch
        {
            // If anything fails while reading tokenGroups, return the SIDs collected so far
        }
        return groupSidEntriesInDomain;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Dispose releases nothing itself; the flag only makes repeated calls no-ops.
        if (_disposed)
        {
            return;
        }
        _disposed = true;
    }

    /// <summary>
    /// Which identity lookup paths <see cref="PlanResolution" /> decides are worth running for a given principal.
    /// </summary>
    [Flags]
    internal enum ResolutionSteps
    {
        None = 0,

        /// <summary>Bind to the principal's preferred domain via <see cref="DomainEntryFactory.CreateDomainEntry" />.</summary>
        Domain = 1,

        /// <summary>Query the principal's local SAM via WinNT (<see cref="ResolveInMachine" />).</summary>
        Machine = 2,

        /// <summary>Query the Global Catalog by objectSid.</summary>
        GlobalCatalog = 4,
    }
}
