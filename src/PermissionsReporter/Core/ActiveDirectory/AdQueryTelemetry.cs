using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using PermissionsReporter.Core.Diagnostics;

namespace PermissionsReporter.Core.ActiveDirectory;

/// <summary>
/// Process-wide counters describing how often an AD lookup hit the LDAP wire versus a
/// cached / de-duplicated value.
/// </summary>
public static class AdQueryTelemetry
{
	public static long PrincipalCacheHits;
	public static long GetOrResolveCacheHits;
	public static long GetOrResolveTotalCalls;
	public static long GetOrResolveFactoryRuns;
	public static long FindPrincipalCalls;
	public static long DomainSidSearches;
	public static long DomainHistoricalSidSearches;
	public static long GlobalCatalogSidHistorySearches;
	public static long GlobalCatalogObjectSidSearches;
	public static long TokenGroupsRefreshCalls;
	public static long MachineWinNtFastPathBinds;
	public static long MachineWinNtEnumerations;
	public static long MachineGroupEnumerations;
	public static long MachineGroupMemberBinds;
	public static long DomainGroupMemberSearches;
	public static long PrimaryGroupSearches;
	public static long RangeRetrievalRoundTrips;
	public static long ForeignSecurityPrincipalLookups;
	public static long DnBatchQueries;
	public static long DnBatchEntriesResolved;
	public static long SidBatchQueries;
	public static long SidBatchEntriesResolved;
	public static long DnBatchEntriesUnresolved;
	public static long SidBatchEntriesUnresolved;
	public static long GroupMemberCacheHits;
	public static long ManagerLookups;
	public static long ManagerLookupCacheHits;

	public static AdQueryCountersSnapshot GetSnapshot() => new AdQueryCountersSnapshot(
		Interlocked.Read(ref PrincipalCacheHits),
		Interlocked.Read(ref GetOrResolveCacheHits),
		Interlocked.Read(ref GetOrResolveTotalCalls),
		Interlocked.Read(ref GetOrResolveFactoryRuns),
		Interlocked.Read(ref FindPrincipalCalls),
		Interlocked.Read(ref DomainSidSearches),
		Interlocked.Read(ref DomainHistoricalSidSearches),
		Interlocked.Read(ref GlobalCatalogSidHistorySearches),
		Interlocked.Read(ref GlobalCatalogObjectSidSearches),
		Interlocked.Read(ref TokenGroupsRefreshCalls),
		Interlocked.Read(ref MachineWinNtFastPathBinds),
		Interlocked.Read(ref MachineWinNtEnumerations),
		Interlocked.Read(ref MachineGroupEnumerations),
		Interlocked.Read(ref MachineGroupMemberBinds),
		Interlocked.Read(ref DomainGroupMemberSearches),
		Interlocked.Read(ref PrimaryGroupSearches),
		Interlocked.Read(ref RangeRetrievalRoundTrips),
		Interlocked.Read(ref ForeignSecurityPrincipalLookups),
		Interlocked.Read(ref DnBatchQueries),
		Interlocked.Read(ref DnBatchEntriesResolved),
		Interlocked.Read(ref SidBatchQueries),
		Interlocked.Read(ref SidBatchEntriesResolved),
		Interlocked.Read(ref DnBatchEntriesUnresolved),
		Interlocked.Read(ref SidBatchEntriesUnresolved),
		Interlocked.Read(ref GroupMemberCacheHits),
		Interlocked.Read(ref ManagerLookups),
		Interlocked.Read(ref ManagerLookupCacheHits));

	public static void Reset()
	{
		Interlocked.Exchange(ref PrincipalCacheHits, 0);
		Interlocked.Exchange(ref GetOrResolveTotalCalls, 0);
		Interlocked.Exchange(ref GetOrResolveCacheHits, 0);
		Interlocked.Exchange(ref GetOrResolveFactoryRuns, 0);
		Interlocked.Exchange(ref FindPrincipalCalls, 0);
		Interlocked.Exchange(ref DomainSidSearches, 0);
		Interlocked.Exchange(ref DomainHistoricalSidSearches, 0);
		Interlocked.Exchange(ref GlobalCatalogSidHistorySearches, 0);
		Interlocked.Exchange(ref GlobalCatalogObjectSidSearches, 0);
		Interlocked.Exchange(ref TokenGroupsRefreshCalls, 0);
		Interlocked.Exchange(ref MachineWinNtFastPathBinds, 0);
		Interlocked.Exchange(ref MachineWinNtEnumerations, 0);
		Interlocked.Exchange(ref MachineGroupEnumerations, 0);
		Interlocked.Exchange(ref MachineGroupMemberBinds, 0);
		Interlocked.Exchange(ref DomainGroupMemberSearches, 0);
		Interlocked.Exchange(ref PrimaryGroupSearches, 0);
		Interlocked.Exchange(ref RangeRetrievalRoundTrips, 0);
		Interlocked.Exchange(ref ForeignSecurityPrincipalLookups, 0);
		Interlocked.Exchange(ref DnBatchQueries, 0);
		Interlocked.Exchange(ref DnBatchEntriesResolved, 0);
		Interlocked.Exchange(ref SidBatchQueries, 0);
		Interlocked.Exchange(ref SidBatchEntriesResolved, 0);
		Interlocked.Exchange(ref DnBatchEntriesUnresolved, 0);
		Interlocked.Exchange(ref SidBatchEntriesUnresolved, 0);
		Interlocked.Exchange(ref GroupMemberCacheHits, 0);
		Interlocked.Exchange(ref ManagerLookups, 0);
		Interlocked.Exchange(ref ManagerLookupCacheHits, 0);
	}

	/// <summary>
	/// Compose a multi-line human-readable summary of the current counter values.
	/// </summary>
	public static string BuildSummaryString(TimeSpan elapsed)
	{
		AdQueryCountersSnapshot s = GetSnapshot();
		IReadOnlyList<TimingSnapshot> timings = ScanTiming.GetSnapshot();

		var sb = new StringBuilder(1024);
		sb.AppendLine($"AD PERF: scan complete in {elapsed}");
		sb.AppendLine("  AD lookup cache hit-rate (avoided LDAP roundtrips):");
		AppendCounterLine(sb, "Total lookups requested", s.TotalLookups);
		AppendCounterLine(sb, "Combined cache hits", s.CombinedCacheHits);
		AppendCounterLine(sb, "Cache misses (factory ran)", s.GetOrResolveFactoryRuns);
		AppendCounterLine(sb, "Concurrent callers deduplicated", s.ConcurrentCallersDeduplicated);
		sb.AppendLine("  LDAP roundtrip counts:");
		AppendCounterLine(sb, "FindPrincipal total", s.FindPrincipalCalls);
		AppendCounterLine(sb, "  -> Backward DOMAIN search (SID -> name)", s.DomainSidSearches);
		AppendCounterLine(sb, "  -> Forward DOMAIN search (Name -> attrs)", s.DomainHistoricalSidSearches);
		AppendCounterLine(sb, "  -> Global Catalog history SID -> name search", s.GlobalCatalogSidHistorySearches);
		AppendCounterLine(sb, "  -> Global Catalog objectSid -> home search", s.GlobalCatalogObjectSidSearches);
		AppendCounterLine(sb, "tokenGroups (RootDSE non-replicated) refresh", s.TokenGroupsRefreshCalls);
		sb.AppendLine("  AD group-member searches:");
		AppendCounterLine(sb, "Domain group member search", s.DomainGroupMemberSearches);
		AppendCounterLine(sb, "Primary-group lookup", s.PrimaryGroupSearches);
		AppendCounterLine(sb, "Range-retrieval round trips (member array pages)", s.RangeRetrievalRoundTrips);
		AppendCounterLine(sb, "Foreign-security-principal name lookups", s.ForeignSecurityPrincipalLookups);
		sb.AppendLine("  Batch (per-forest SearchRequest):");
		sb.AppendLine($"    {"DN batch queries",-44}{s.DnBatchQueries,12}  ({s.DnBatchEntriesResolved}/{s.DnBatchEntriesUnresolved} resolved/unresolved entries)");
		sb.AppendLine($"    {"SID batch queries",-44}{s.SidBatchQueries,12}  ({s.SidBatchEntriesResolved}/{s.SidBatchEntriesUnresolved} resolved/unresolved entries)");
		sb.AppendLine("  Secondary caches:");
		AppendCounterLine(sb, "Group-member resolved-set cache hit", s.GroupMemberCacheHits);
		AppendCounterLine(sb, "Manager LDAP lookups", s.ManagerLookups);
		AppendCounterLine(sb, "Manager cache hit", s.ManagerLookupCacheHits);
		sb.AppendLine("  Local WinNT fast path (workstation/member-server member listings):");
		AppendCounterLine(sb, "WinNT binds", s.MachineWinNtFastPathBinds);
		AppendCounterLine(sb, "WinNT members collection enumerations", s.MachineWinNtEnumerations);
		AppendCounterLine(sb, "Machine group enumerations issued", s.MachineGroupEnumerations);
		AppendCounterLine(sb, "Member DirectoryEntry binds for enumeration", s.MachineGroupMemberBinds);
		sb.AppendLine("  Per-phase wall-clock:");
		foreach (TimingSnapshot t in timings)
			sb.AppendLine($"    {t.Bucket,-44}{t.Elapsed}");

		return sb.ToString();
	}

	[System.Diagnostics.Conditional("DEBUG")]
	public static void DumpToDebug(TimeSpan elapsed)
	{
#if DEBUG
		string summary = BuildSummaryString(elapsed);
		System.Diagnostics.Debug.WriteLine(summary);
		System.Diagnostics.Trace.WriteLine(summary);
#endif
	}

	private static void AppendCounterLine(StringBuilder builder, string label, long value) => builder.AppendLine($"    {label,-44}{value,12}");
}
