namespace PermissionsReporter.Core.ActiveDirectory;

/// <summary>
/// Point-in-time copy of all AD query instrumentation counters.
/// </summary>
public sealed record AdQueryCountersSnapshot(
	long PrincipalCacheHits,
	long GetOrResolveCacheHits,
	long GetOrResolveTotalCalls,
	long GetOrResolveFactoryRuns,
	long FindPrincipalCalls,
	long DomainSidSearches,
	long DomainHistoricalSidSearches,
	long GlobalCatalogSidHistorySearches,
	long GlobalCatalogObjectSidSearches,
	long TokenGroupsRefreshCalls,
	long MachineWinNtFastPathBinds,
	long MachineWinNtEnumerations,
	long MachineGroupEnumerations,
	long MachineGroupMemberBinds,
	long DomainGroupMemberSearches,
	long PrimaryGroupSearches,
	long RangeRetrievalRoundTrips,
	long ForeignSecurityPrincipalLookups,
	long DnBatchQueries,
	long DnBatchEntriesResolved,
	long SidBatchQueries,
	long SidBatchEntriesResolved,
	long DnBatchEntriesUnresolved,
	long SidBatchEntriesUnresolved,
	long GroupMemberCacheHits,
	long ManagerLookups,
	long ManagerLookupCacheHits)
{
	/// <summary>Total lookups (principal cache hits + GetOrResolvePrincipal calls).</summary>
	public long TotalLookups => PrincipalCacheHits + GetOrResolveTotalCalls;

	/// <summary>Cache hits from FindPrincipal + GetOrResolvePrincipal combined.</summary>
	public long CombinedCacheHits => PrincipalCacheHits + GetOrResolveCacheHits;

	/// <summary>
	/// Concurrent callers that coalesced on another thread's cold-lookup result.
	/// Equals GetOrResolveTotalCalls minus cache hits minus factory runs.
	/// </summary>
	public long ConcurrentCallersDeduplicated =>
		Math.Max(0, GetOrResolveTotalCalls - GetOrResolveCacheHits - GetOrResolveFactoryRuns);
}
