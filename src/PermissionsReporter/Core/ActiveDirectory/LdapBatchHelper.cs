using System.Collections.Concurrent;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using PermissionsReporter.Core.Diagnostics;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Properties;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;

namespace PermissionsReporter.Core.ActiveDirectory;

/// <summary>
/// Helper for bulk LDAP operations to dramatically reduce the number of AD queries needed.
/// Uses batch queries with OR filters (e.g., |(distinguishedName=dn1)(distinguishedName=dn2)) to fetch multiple
/// AD objects in a single query instead of N individual queries.
/// </summary>
public static class LdapBatchHelper
{
	// Cached Global Catalog forest name (single-element cache for default parameter)
	private static string? _cachedForestName = null;
	/// <summary>
	/// This array is shared by every query. Add extra attributes to the searcher's
	/// PropertiesToLoad, as the SID fallback does with sIDHistory, and never to this array.
	/// </summary>
	private static readonly string[] PrincipalPropertiesToLoad = new[]
	{
		PropertyNames.ObjectSid, PropertyNames.ObjectClass, PropertyNames.SAMAccountName,
		PropertyNames.CN, PropertyNames.DistinguishedName, PropertyNames.DisplayName,
		PropertyNames.Description, PropertyNames.Title, PropertyNames.Department,
		PropertyNames.WhenCreated, PropertyNames.UserAccountControl
	};
	/// <summary>
	/// This array is used by the SID and group-DN queries. The Global Catalog SID path adds
	/// sIDHistory to the searcher, so this array stays unchanged across calls.
	/// </summary>
	private static readonly string[] SidPropertiesToLoad = new[]
	{
		PropertyNames.ObjectSid, PropertyNames.ObjectClass, PropertyNames.SAMAccountName,
		PropertyNames.CN, PropertyNames.DistinguishedName, PropertyNames.DisplayName,
		PropertyNames.Description, PropertyNames.Title, PropertyNames.Department,
		PropertyNames.WhenCreated, PropertyNames.UserAccountControl
	};

	/// <summary>
	/// Per-scan cache of "this domain could not be reached" verdicts, keyed by domain name.
	/// Once a domain fails with a server/transport error, every later batch in the scan skips
	/// it outright instead of waiting for another connection timeout. Other outcomes (access
	/// denied, a missing object) don't poison the domain. Cleared at each scan start.
	/// </summary>
	private static readonly ConcurrentDictionary<string, string> _unreachableDomains =
		new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Already-reported unresolved objects, by DN. A scan makes thousands of batch calls:
	/// the same leftover entry must be logged once, not re-reported on every batch call.
	/// </summary>
	private static readonly ConcurrentDictionary<string, byte> _reportedUnresolved =
		new ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Already-reported SID-lookup failures. The same failing lookup can repeat many times
	/// in one scan, so each SID is reported once.
	/// Cleared at each scan start with _reportedUnresolved.
	/// </summary>
	private static readonly ConcurrentDictionary<SecurityIdentifier, byte> _reportedSidFailures = new();

	/// <summary>
	/// Gets the standard batch size for semijoin batching from the global LDAP batch size setting.
	/// </summary>
	/// <returns>The configured LDAP batch size from GlobalSettings.</returns>
	private static int GetSemijoinBatchSize()
	{
		// Batch calls pass 0 to mean "use this value". The DN paths use it directly, and the SID
		// paths use GetSidBatchSize instead.
		return GlobalSettings.Instance.LdapBatchSize;
	}

	/// <summary>
	/// Gets the batch size for SID batch operations from the global LDAP batch size setting, halved.
	/// </summary>
	/// <returns>Half the configured LDAP batch size, at least 10.</returns>
	private static int GetSidBatchSize()
		=> Math.Max(10, GlobalSettings.Instance.LdapBatchSize / 2);

	/// <summary>
	/// Batch loads principal data for multiple distinguished names in a single LDAP query.
	/// This replaces N individual GetDirectoryEntry calls with 1 batch query.
	/// </summary>
	/// <param name="distinguishedNames">List of DNs to load</param>
	/// <param name="domainName">Domain name for the query</param>
	/// <param name="foreignSecurityPrincipalDNs">Receives the Foreign Security Principal DNs, which are not loaded here</param>
	/// <param name="batchSize">Optional custom batch size. If 0, uses the standard batch size from settings.</param>
	/// <returns>List of loaded PrincipalData</returns>
	public static List<PrincipalData> BatchLoadMembersFromDNs(
		IEnumerable<string> distinguishedNames,
		string domainName,
		out List<string> foreignSecurityPrincipalDNs,
		int batchSize = 0)
	{
		var result = new List<PrincipalData>();
		foreignSecurityPrincipalDNs = new List<string>();

		// Zero or a negative size falls back to the setting. A size of 0 would otherwise make the
		// stepping loops below never advance.
		int actualBatchSize = batchSize > 0 ? batchSize : GetSemijoinBatchSize();

		// Filter out null/empty DNs and separate FSPs (Foreign Security Principals)
		var dnList = new List<string>();
		foreach (string dn in distinguishedNames)
		{
			// Null and empty DNs are dropped here and never reach a filter or the unresolved
			// report.
			if (string.IsNullOrEmpty(dn)) continue;

			// FSP DNs contain "ForeignSecurityPrincipals" - these are cross-forest security principals
			// that GetDirectoryEntry handles better (resolves via SID in other forests)
			if (dn.Contains("ForeignSecurityPrincipals", StringComparison.OrdinalIgnoreCase))
			{
				// Foreign Security Principal DNs go back to the caller through the out list. They
				// are never queried, counted or reported by this method.
				foreignSecurityPrincipalDNs.Add(dn);
				continue;
			}

			dnList.Add(dn);
		}

		// With nothing left to query, this returns before any connection is made. Any Foreign
		// Security Principal DNs are still returned through the out list.
		if (dnList.Count == 0)
		{
			return result;
		}

		// Track which DNs were resolved so we can identify unresolved ones for logging
		var unresolvedDNs = new List<string>();

		// Partition by the domain encoded in each DN, so each query is based on the DN's own domain.
		foreach (var partition in PartitionDnsByDomain(dnList, domainName))
		{
			// Every DN in a partition encodes this domain, or has no DC components and takes the
			// caller's domainName.
			string partitionDomain = partition.Key;
			var partitionDns = partition.Value;
			// This marks where this partition's results start in the shared list. Unresolved
			// detection then counts only entries added for this partition.
			int resolvedBefore = result.Count;
			for (int i = 0; i < partitionDns.Count; i += actualBatchSize)
			{
				// This slices the list into batches. For example, 250 DNs with a batch size of 100
				// give queries of 100, 100 and 50.
				var batch = partitionDns.Skip(i).Take(actualBatchSize).ToList();
				result.AddRange(BatchLoadPrincipalsByDN(batch, partitionDomain, PrincipalPropertiesToLoad));
			}
			// Correlation is by returned distinguishedName, ignoring case. A DN returned in a
			// different form from the one requested is counted as unresolved and is retried
			// against the Global Catalog.
			unresolvedDNs.AddRange(FindUnresolvedDns(partitionDns, result, resolvedBefore));
		}

		// Retry any DNs that the per-domain batch queries could not resolve against the Global Catalog.
		if (unresolvedDNs.Count > 0)
		{
			// Only entries added from this point on are checked against the retry list.
			int resolvedBeforeRetry = result.Count;
			for (int i = 0; i < unresolvedDNs.Count; i += actualBatchSize)
			{
				var batch = unresolvedDNs.Skip(i).Take(actualBatchSize).ToList();
				// A batch that fails or has no forest returns an empty list. Its DNs then fall
				// through to stillUnresolved.
				result.AddRange(QueryGlobalCatalogByDN(batch));
			}

			// Log any DNs that could not be resolved via any method, once per scan.
			var stillUnresolved = FindUnresolvedDns(unresolvedDNs, result, resolvedBeforeRetry);
			if (stillUnresolved.Count > 0)
			{
				// The telemetry counter adds every still-unresolved DN on every call, repeats
				// included. Only the warning below is limited to one report per DN per scan.
				Interlocked.Add(ref AdQueryTelemetry.DnBatchEntriesUnresolved, stillUnresolved.Count);
				// Recording happens inside TakeUnreportedDns, so a DN seen again later in the scan
				// is filtered out here.
				var newlyLogged = TakeUnreportedDns(stillUnresolved);
				if (newlyLogged.Count > 0)
				{
					// A failure in logging is swallowed so that it never discards the principals
					// already loaded.
					LanguageUtils.IgnoreErrors(() =>
						Logger.Instance.AddWarning(
							$"{newlyLogged.Count} member(s) could not be resolved. " +
							$"This typically indicates terminated/deleted accounts in AD, or groups whose domains are not reachable. For example: {newlyLogged[0]}",
							domainName));
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Partitions distinguished names into per-domain lists by the domain each DN's own DC
	/// components encode, so every LDAP query can be based on the domain the DN actually lives
	/// in. A DN whose domain cannot be derived (missing DC components) falls back to the
	/// supplied fallback domain. Partitions keep the original DN casing.
	/// </summary>
	internal static Dictionary<string, List<string>> PartitionDnsByDomain(
		IEnumerable<string> dns,
		string fallbackDomain)
	{
		var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		foreach (string dn in dns)
		{
			// A DN with no DC components, or one that is empty, goes to the fallback domain's
			// partition.
			string partition = ExtractDomainFromDn(dn) ?? fallbackDomain;
			if (!result.TryGetValue(partition, out var list))
			{
				list = new List<string>();
				// Partition keys ignore case, so "CORP.example" and "corp.example" share one list
				// and one set of queries.
				result[partition] = list;
			}
			list.Add(dn);
		}
		return result;
	}

	/// <summary>
	/// Partitions SIDs into per-domain lists by the domain each SID's account-domain prefix
	/// encodes, resolving a prefix to its domain DNS name through the supplied resolver.
	/// SIDs without an account-domain prefix go to the fallback domain; SIDs whose prefix cannot
	/// be resolved go in the unattributed list.
	/// </summary>
	internal static (Dictionary<string, List<SecurityIdentifier>> Partitions, List<SecurityIdentifier> Unattributed) PartitionSidsByDomain(
		IEnumerable<SecurityIdentifier> sids,
		string fallbackDomain,
		Func<SecurityIdentifier, string?> domainNameForPrefix)
	{
		var partitions = new Dictionary<string, List<SecurityIdentifier>>(StringComparer.OrdinalIgnoreCase);
		var unattributed = new List<SecurityIdentifier>();
		foreach (var sid in sids)
		{
			var prefix = sid.AccountDomainSid;
			// A SID without an account-domain prefix goes to the fallback domain. A prefix the
			// resolver maps to null or an empty string is left unattributed.
			string? domain = prefix == null ? fallbackDomain : domainNameForPrefix(prefix);
			if (string.IsNullOrEmpty(domain))
			{
				// Unattributed SIDs skip the per-domain queries and go straight to the caller's
				// Global Catalog retry.
				unattributed.Add(sid);
				continue;
			}
			if (!partitions.TryGetValue(domain, out var list))
			{
				list = new List<SecurityIdentifier>();
				partitions[domain] = list;
			}
			list.Add(sid);
		}
		return (partitions, unattributed);
	}

	/// <summary>
	/// Identifies the requested DNs that a batch query did not return. A batch query has no per-item
	/// result order; each entry carries its own DN, so correlation is by distinguishedName.
	/// </summary>
	/// <param name="requested">DNs submitted to the query</param>
	/// <param name="results">Principals materialized (possibly across several batches of one call)</param>
	/// <param name="resolvedFrom">Index into results where the current query's entries begin</param>
	internal static List<string> FindUnresolvedDns(
		IReadOnlyList<string> requested,
		IReadOnlyList<PrincipalData> results,
		int resolvedFrom)
	{
		var resolved = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		// The scan starts at resolvedFrom, so results from earlier partitions or calls never mark
		// a DN as resolved.
		for (int i = resolvedFrom; i < results.Count; i++)
		{
			if (!string.IsNullOrEmpty(results[i].DistinguishedName))
			{
				resolved.Add(results[i].DistinguishedName);
			}
		}
		// Requested order is kept, and a DN requested twice and not returned appears twice.
		return requested.Where(dn => !resolved.Contains(dn)).ToList();
	}

	/// <summary>
	/// SID counterpart of <see cref="FindUnresolvedDns"/>: correlates a batch query's results back
	/// to the requested SIDs by Sid, since LDAP does not guarantee result order matches the filter's
	/// OR clause.
	/// </summary>
	internal static List<SecurityIdentifier> FindUnresolvedSids(
		IReadOnlyList<SecurityIdentifier> requested,
		IReadOnlyList<PrincipalData> results,
		int resolvedFrom)
	{
		var resolved = new HashSet<SecurityIdentifier>();
		for (int i = resolvedFrom; i < results.Count; i++)
		{
			// A returned objectSid that matches none of the requested SIDs is harmless. It is
			// simply never looked up.
			resolved.Add(results[i].Sid);
		}
		return requested.Where(sid => !resolved.Contains(sid)).ToList();
	}

	/// <summary>
	/// Batch loads group data for multiple distinguished names in a single LDAP query.
	/// Used when we have DNs from memberOf attributes.
	/// </summary>
	/// <param name="groupDNs">List of group DNs to load</param>
	/// <param name="domainName">Domain name for the query</param>
	/// <param name="batchSize">Optional custom batch size. If 0, uses the standard batch size from settings.</param>
	/// <returns>List of loaded PrincipalData for groups</returns>
	public static List<PrincipalData> BatchLoadGroupsFromDNs(
		IEnumerable<string> groupDNs,
		string domainName,
		int batchSize = 0)
	{
		var result = new List<PrincipalData>();

		int actualBatchSize = batchSize > 0 ? batchSize : GetSemijoinBatchSize();

		// Duplicates are removed ignoring case, so each group DN is queried once per call. Every
		// batch here targets domainName as given.
		var dnList = groupDNs.Where(dn => !string.IsNullOrEmpty(dn)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
		if (dnList.Count == 0)
		{
			return result;
		}

		// Unlike the member path, this path has no Global Catalog retry and no unresolved report.
		// DNs that are not returned are simply absent from the result.
		for (int i = 0; i < dnList.Count; i += actualBatchSize)
		{
			var batch = dnList.Skip(i).Take(actualBatchSize).ToList();
			var batchResults = BatchLoadPrincipalsByDN(batch, domainName, SidPropertiesToLoad);
			result.AddRange(batchResults);
		}

		return result;
	}

	/// <summary>
	/// Batch loads group data for multiple SIDs in a single LDAP query.
	/// Used when we have SIDs from memberOf attributes.
	/// </summary>
	/// <param name="groupSids">List of group SIDs to load</param>
	/// <param name="domainName">Domain name for the query</param>
	/// <param name="batchSize">Optional custom batch size. If 0, uses the standard SID batch size.</param>
	/// <returns>List of loaded PrincipalData for groups</returns>
	public static List<PrincipalData> BatchLoadGroupsFromSids(
		IEnumerable<SecurityIdentifier> groupSids,
		string domainName,
		int batchSize = 0)
	{
		var result = new List<PrincipalData>();

		int actualBatchSize = batchSize > 0 ? batchSize : GetSidBatchSize();

		// Null SIDs are dropped, and duplicates are removed by SecurityIdentifier equality.
		var sidList = groupSids.Where(sid => sid != null).Distinct().ToList();
		if (sidList.Count == 0)
		{
			return result;
		}

		// Partition group SIDs by their own account domain, so each batch queries the domain
		// that actually holds its SIDs.
		var (partitions, unattributedSids) = PartitionSidsByDomain(
			sidList, domainName, DomainTranslator.TryGetDomainNameForDomainSid);
		foreach (var partition in partitions)
		{
			var domainSids = partition.Value;
			int resolvedBefore = result.Count;
			for (int i = 0; i < domainSids.Count; i += actualBatchSize)
			{
				var batch = domainSids.Skip(i).Take(actualBatchSize).ToList();
				result.AddRange(BatchLoadPrincipalsBySID(batch, partition.Key));
			}
			// SIDs that a domain did not return join the unattributed list, so both kinds share
			// one Global Catalog retry.
			unattributedSids.AddRange(FindUnresolvedSids(domainSids, result, resolvedBefore));
		}

		// Retry any SIDs the per-domain batch queries could not resolve against the Global Catalog.
		if (unattributedSids.Count > 0)
		{
			// This is a set rather than FindUnresolvedSids because a hit found through sIDHistory
			// carries a different objectSid from the requested SID.
			var gcSeenSids = new HashSet<SecurityIdentifier>();
			for (int i = 0; i < unattributedSids.Count; i += actualBatchSize)
			{
				var batch = unattributedSids.Skip(i).Take(actualBatchSize).ToList();
				QueryGlobalCatalogBySID(batch, result, gcSeenSids);
			}

			// These are SIDs that no Global Catalog result accounted for, including whole batches
			// skipped because no forest was found or the query failed.
			var gcUnresolved = unattributedSids.Where(sid => !gcSeenSids.Contains(sid)).ToList();
			if (gcUnresolved.Count > 0)
			{
				// This counts every still-unresolved SID on every call. Only the warning is
				// limited to one report per SID per scan.
				Interlocked.Add(ref AdQueryTelemetry.SidBatchEntriesUnresolved, gcUnresolved.Count);
				var newlyLogged = TakeUnreportedSids(gcUnresolved);
				if (newlyLogged.Count > 0)
				{
					LanguageUtils.IgnoreErrors(() =>
						Logger.Instance.AddWarning(
							$"{newlyLogged.Count} SID(s) could not be resolved. " +
							$"For example: {newlyLogged[0]}",
							domainName));
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Gets the forest name for Global Catalog queries.
	/// Caches the result for performance (forest name doesn't change during a scan).
	/// </summary>
	/// <returns>Forest name or null if not in a forest or query fails</returns>
	internal static string? GetForestName()
	{
		// Only a successful lookup is cached. A null result is not cached, so each later call
		// tries Forest.GetCurrentForest again.
		if (_cachedForestName != null)
		{
			return _cachedForestName;
		}

		try
		{
			using var currentForest = Forest.GetCurrentForest();
			// Concurrent callers may both query the forest, and each writes the same name.
			_cachedForestName = currentForest.Name;
			return _cachedForestName;
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			// Not in a forest or cannot determine forest (e.g., standalone computer, no AD)
			return null;
		}
	}

	/// <summary>
	/// Fallback for SIDs that the per-domain batch queries could not resolve: queries the forest's
	/// Global Catalog by objectSid or sIDHistory and records every requested SID a result accounts for.
	/// </summary>
	private static void QueryGlobalCatalogBySID(List<SecurityIdentifier> sids, List<PrincipalData> result, HashSet<SecurityIdentifier> seenSids)
	{
		var forestName = GetForestName();
		// Returning without adding to seenSids leaves these SIDs unresolved. The caller then
		// counts them and warns about them.
		if (sids.Count == 0 || forestName == null)
		{
			return; // Not in a forest/querying host; caller's warning covers the remainder
		}

		try
		{
			using var globalCatalogEntry = DomainEntryFactory.CreateGlobalCatalogEntry(forestName);
			using var searcher = DomainEntryFactory.CreateSearcher(globalCatalogEntry, 1000, true);

			searcher.Filter = BuildSidOrHistoryFilter(sids);
			searcher.PropertiesToLoad.AddRange(SidPropertiesToLoad);
			searcher.PropertiesToLoad.Add(PropertyNames.SIDHistory);

			Interlocked.Increment(ref AdQueryTelemetry.GlobalCatalogObjectSidSearches);
			using var searchResults = searcher.FindAll();
			var requestedSids = new HashSet<SecurityIdentifier>(sids);
			// The duplicate check covers the whole result list, so a principal already loaded by a
			// per-domain query is not added twice. Its SIDs are still marked as seen.
			var existingSids = new HashSet<SecurityIdentifier>(result.Select(p => p.Sid));
			foreach (SearchResult searchResult in searchResults)
			{
				PrincipalData? principalData = CreatePrincipalDataFromSearchResult(searchResult, forestName);
				if (principalData != null)
				{
					// The Filter matched on sIDHistory as well as objectSid, so a result's
					// objectSid may differ from the SID that caused it to match. Count both
					// as resolved so the caller does not report them as unresolved.
					foreach (var sid in SidsAccountedForBy(principalData.Sid, GetSidHistory(searchResult), requestedSids))
					{
						// Marking as seen happens before the duplicate check. Without that order,
						// a principal that is already present would leave its requested SID
						// reported as unresolved.
						seenSids.Add(sid);
					}
					// Avoid duplicates
					if (!existingSids.Contains(principalData.Sid))
					{
						result.Add(principalData);
						existingSids.Add(principalData.Sid);
					}
				}
			}
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			// Non-fatal: unresolved SIDs are still reported by the caller's warning
			LogQueryError(ex, "Error querying Global Catalog for SIDs", forestName);
		}
	}

	/// <summary>
	/// Fallback for DNs that the per-domain batch queries could not resolve: queries the forest's
	/// Global Catalog with the same DN OR filter.
	/// </summary>
	private static List<PrincipalData> QueryGlobalCatalogByDN(List<string> dns)
	{
		var result = new List<PrincipalData>();

		var forestName = GetForestName();
		if (dns.Count == 0 || forestName == null)
		{
			return result;
		}

		try
		{
			using var globalCatalogEntry = DomainEntryFactory.CreateGlobalCatalogEntry(forestName);
			using var searcher = DomainEntryFactory.CreateSearcher(globalCatalogEntry, 1000, true);

			searcher.Filter = BuildDnOrFilter(dns);
			searcher.PropertiesToLoad.AddRange(PrincipalPropertiesToLoad);

			Interlocked.Increment(ref AdQueryTelemetry.DnBatchQueries);
			using var searchResults = searcher.FindAll();
			foreach (SearchResult searchResult in searchResults)
			{
				PrincipalData? principalData = CreatePrincipalDataFromSearchResult(searchResult, forestName);
				if (principalData != null)
				{
					result.Add(principalData);
				}
			}
			// This counts Global Catalog hits in the same counter as per-domain DN hits.
			Interlocked.Add(ref AdQueryTelemetry.DnBatchEntriesResolved, result.Count);
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			// Non-fatal: unresolved DNs are still reported by the caller's warning
			LogQueryError(ex, "Error querying Global Catalog for DNs", forestName);
		}

		return result;
	}

	/// <summary>
	/// Determines which requested SIDs a GC result accounts for: the result's own objectSid,
	/// plus every sIDHistory entry present in the requested set. The Filter matches
	/// (objectSid=sid)(sIDHistory=sid) per SID, so a result's objectSid is not necessarily the
	/// SID its row was filtered on - accounting both prevents false-unresolved counts.
	/// </summary>
	internal static IEnumerable<SecurityIdentifier> SidsAccountedForBy(
		SecurityIdentifier objectSid,
		IEnumerable<SecurityIdentifier> sidHistory,
		IReadOnlySet<SecurityIdentifier> requested)
	{
		// The objectSid is always yielded, even when it was not requested. Extra entries in the
		// seen set do no harm, because only requested SIDs are checked against it.
		yield return objectSid;

		foreach (var historySid in sidHistory)
		{
			// History SIDs that were not requested are left out. Without that, the seen set would
			// gain SIDs that match nothing the caller asked for.
			if (requested.Contains(historySid))
			{
				yield return historySid;
			}
		}
	}

	/// <summary>
	/// Extracts the sIDHistory values from a SearchResult as SecurityIdentifiers.
	/// Unparseable entries are skipped (non-fatal).
	/// </summary>
	private static List<SecurityIdentifier> GetSidHistory(SearchResult searchResult)
	{
		var sidHistory = new List<SecurityIdentifier>();
		if (searchResult.Properties.Contains(PropertyNames.SIDHistory))
		{
			foreach (var value in searchResult.Properties[PropertyNames.SIDHistory])
			{
				if (value is byte[] sidBytes)
				{
					// An unparseable sIDHistory entry is skipped rather than thrown.
					LanguageUtils.IgnoreErrors(() => sidHistory.Add(SecurityIdentifierPool.GetOrAdd(sidBytes)));
				}
			}
		}
		return sidHistory;
	}

	/// <summary>
	/// Builds a Global Catalog OR-filter matching each SID's objectSid or sIDHistory.
	/// </summary>
	internal static string BuildSidOrHistoryFilter(List<SecurityIdentifier> sids)
	{
		var filter = new System.Text.StringBuilder("(|");
		foreach (var sid in sids)
		{
			// Each SID appears twice in the filter. A batch of n SIDs yields 2n clauses, for
			// example 50 SIDs give 100 clauses.
			var sidHex = AdHelper.ConvertSidToLdapQuery(sid);
			filter.Append($"(objectSid={sidHex})");
			filter.Append($"(sIDHistory={sidHex})");
		}
		filter.Append(")");
		return filter.ToString();
	}

	/// <summary>
	/// Executes a batch LDAP query to fetch multiple objects by their DNs.
	/// Uses OR filter: |(distinguishedName=dn1)(distinguishedName=dn2)(distinguishedName=dn3)...
	/// </summary>
	/// <param name="dns">List of DNs to fetch (max ~1000 for performance)</param>
	/// <param name="domainName">Domain name for the query</param>
	/// <param name="propertiesToLoad">Properties to load from AD</param>
	/// <returns>List of PrincipalData for found objects</returns>
	private static List<PrincipalData> BatchLoadPrincipalsByDN(List<string> dns, string domainName, string[] propertiesToLoad)
	{
		var result = new List<PrincipalData>();

		// This is checked before any connection is opened, so a domain already found unreachable
		// costs no timeout.
		if (dns.Count == 0 || IsDomainUnreachable(domainName))
		{
			return result;
		}

		try
		{
			using var entry = DomainEntryFactory.CreateDomainEntry(domainName);
			using var searcher = DomainEntryFactory.CreateSearcher(entry, 1000, false);

			// Build OR filter: |(distinguishedName=dn1)(distinguishedName=dn2)(distinguishedName=dn3)...
			searcher.Filter = BuildDnOrFilter(dns);
			searcher.PropertiesToLoad.AddRange(propertiesToLoad);

			Interlocked.Increment(ref AdQueryTelemetry.DnBatchQueries);
			using var searchResults = searcher.FindAll();
			foreach (SearchResult searchResult in searchResults)
			{
				PrincipalData? principalData = CreatePrincipalDataFromSearchResult(searchResult, domainName);
				if (principalData != null)
				{
					result.Add(principalData);
				}
			}
			Interlocked.Add(ref AdQueryTelemetry.DnBatchEntriesResolved, result.Count);
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			// Non-fatal error - FindUnresolvedDns over the caller's requested list reports
			// any DN that could not be resolved
			ReportDomainQueryFailure(ex, "Error batch loading principals by DN", domainName);
		}

		return result;
	}

	/// <summary>
	/// Clears the per-scan domain reachability and already-reported caches. Called once
	/// at the start of each scan, so one scan's answers stay out of the next.
	/// </summary>
	public static void ClearScanState()
	{
		// These caches are static and shared by all callers. Without clearing them, an unreachable
		// domain or an already-reported object would stay suppressed into the next scan.
		_unreachableDomains.Clear();
		_reportedUnresolved.Clear();
		_reportedSidFailures.Clear();
	}

	/// <summary>
	/// Whether an earlier query in this scan already verified the domain unreachable. See
	/// ReportDomainQueryFailure and _unreachableDomains.
	/// </summary>
	internal static bool IsDomainUnreachable(string domainName)
		=> _unreachableDomains.ContainsKey(domainName);

	/// <summary>
	/// Records that a domain was verified unreachable so no later batch wastes another connection
	/// timeout on it - shared by the DN and SID batch paths. Returns true when this call recorded
	/// it (the caller logs once); false when it was already recorded.
	/// </summary>
	internal static bool MarkDomainUnreachable(string domainName, string reason)
		=> _unreachableDomains.TryAdd(domainName, reason);

	/// <summary>
	/// Whether an exception - or anything in its InnerException chain - indicates the target
	/// domain's LDAP server was unreachable, rather than working and returning a per-object
	/// answer (not found, access denied). Matched by HResult, never by message text:
	/// - 0x80070035 ERROR_BAD_NETPATH
	/// - 0x800704CF ERROR_NETWORK_UNREACHABLE
	/// - 0x8007054B ERROR_NO_SUCH_DOMAIN
	/// - 0x800706BA RPC_S_SERVER_UNAVAILABLE
	/// - 0x8007203A ERROR_DS_SERVER_DOWN ('The server is not operational')
	/// - 0x8007203B ERROR_DS_LOCAL_ERROR
	/// </summary>
	internal static bool IsUnreachableServerError(Exception ex)
	{
		// Wrapped COM errors are found through the InnerException chain. Any exception that is not
		// a COMException is passed over.
		for (var current = ex; current != null; current = current.InnerException)
		{
			if (current is not System.Runtime.InteropServices.COMException comException)
			{
				continue;
			}

			// HResult is a signed int. The unchecked cast lets it compare against hex literals
			// above 0x7FFFFFFF, such as 0x8007203A.
			uint hResult = unchecked((uint)comException.HResult);
			if (hResult is 0x80070035 // ERROR_BAD_NETPATH
				or 0x800704CF // ERROR_NETWORK_UNREACHABLE
				or 0x8007054B // ERROR_NO_SUCH_DOMAIN
				or 0x800706BA // RPC_S_SERVER_UNAVAILABLE
				or 0x8007203A // ERROR_DS_SERVER_DOWN
				or 0x8007203B) // ERROR_DS_LOCAL_ERROR
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Logs a batch-query failure. When the query died because the domain's server is
	/// unreachable (IsUnreachableServerError), the domain is recorded as unreachable and a
	/// single warning is logged for it; every later batch then skips the domain outright.
	/// Any other failure is logged as an error.
	/// </summary>
	internal static void ReportDomainQueryFailure(Exception ex, string description, string domainName)
	{
		if (IsUnreachableServerError(ex))
		{
			// TryAdd succeeds for only one caller. When concurrent batches hit the same dead
			// domain, only one of them logs the warning.
			if (MarkDomainUnreachable(domainName, ex.GetFullMessage()))
			{
				string unreachableDomain = domainName.StartsWith("GC://", StringComparison.OrdinalIgnoreCase)
					? "the Global Catalog " + domainName.Substring(5)
					: "the domain " + domainName;
				LanguageUtils.IgnoreErrors(() =>
					Logger.Instance.AddWarning(unreachableDomain + " could not be reached (" + ex.GetFullMessage() + ") - its members and group data were not captured.", domainName));
			}
			// An unreachable-server failure never reaches the error log, even when another batch
			// already recorded the domain.
			return;
		}

		LogQueryError(ex, description, domainName);
	}

	/// <summary>
	/// Logs a failed query as an error for the given domain.
	/// </summary>
	private static void LogQueryError(Exception ex, string description, string domainName)
	{
		LanguageUtils.IgnoreErrors(() =>
			Logger.Instance.AddError("Active Directory batch query: " + description + " - " + ex.GetFullMessage(), domainName));
	}

	/// <summary>
	/// The Global Catalog key for a forest.
	/// </summary>
	internal static string GlobalCatalogKey(string forestName)
		=> "GC://" + forestName;

	/// <summary>
	/// Selects the unresolved DNs that have not been reported yet and records them, so the
	/// unresolved-member warning fires once per object per scan.
	/// </summary>
	internal static List<string> TakeUnreportedDns(IEnumerable<string> dns)
		=> dns.Where(dn => _reportedUnresolved.TryAdd(dn, 0)).ToList();

	/// <summary>
	/// SID counterpart of <see cref="TakeUnreportedDns"/>: the same failing SID can turn up again
	/// and again in one scan, so each object is reported once per scan.
	/// </summary>
	internal static List<SecurityIdentifier> TakeUnreportedSids(IEnumerable<SecurityIdentifier> sids)
		=> sids.Where(sid => _reportedSidFailures.TryAdd(sid, 0)).ToList();

	/// <summary>
	/// Batch query for SID-based lookups (for group memberOf resolution).
	/// </summary>
	private static List<PrincipalData> BatchLoadPrincipalsBySID(List<SecurityIdentifier> sids, string domainName)
	{
		var result = new List<PrincipalData>();

		if (sids.Count == 0 || IsDomainUnreachable(domainName))
		{
			return result;
		}

		try
		{
			using var entry = DomainEntryFactory.CreateDomainEntry(domainName);
			using var searcher = DomainEntryFactory.CreateSearcher(entry, 1000, false);

			// Build OR filter: |(objectSid=sid1)(objectSid=sid2)(objectSid=sid3)...
			searcher.Filter = BuildSidOrFilter(sids);
			searcher.PropertiesToLoad.AddRange(SidPropertiesToLoad);

			Interlocked.Increment(ref AdQueryTelemetry.SidBatchQueries);
			using var searchResults = searcher.FindAll();
			foreach (SearchResult searchResult in searchResults)
			{
				PrincipalData? principalData = CreatePrincipalDataFromSearchResult(searchResult, domainName);
				if (principalData != null)
				{
					result.Add(principalData);
				}
			}
			Interlocked.Add(ref AdQueryTelemetry.SidBatchEntriesResolved, result.Count);
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			// Non-fatal error - FindUnresolvedSids over the caller's requested list reports
			// any SID that could not be resolved
			ReportDomainQueryFailure(ex, "Error batch loading principals by SID", domainName);
		}

		return result;
	}

	/// <summary>
	/// Builds an OR filter for multiple DNs: |(distinguishedName=dn1)(distinguishedName=dn2)...
	/// For single DN, returns simple filter: (distinguishedName=dn1)
	/// </summary>
	private static string BuildDnOrFilter(List<string> dns)
	{
		// A single DN gets a plain clause without the "(|" wrapper.
		if (dns.Count == 1)
		{
			return $"({PropertyNames.DistinguishedName}={EscapeLdapDnValue(dns[0])})";
		}

		var filter = new System.Text.StringBuilder("(|");
		foreach (string dn in dns)
		{
			filter.Append($"({PropertyNames.DistinguishedName}={EscapeLdapDnValue(dn)})");
		}
		filter.Append(")");

		return filter.ToString();
	}

	/// <summary>
	/// Escapes the characters that are special in an LDAP filter value: * ( ) \ and NUL.
	/// Returns the value unchanged when it contains none of them.
	/// </summary>
	private static string EscapeLdapDnValue(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}

		bool needsEscaping = false;
		foreach (char c in value)
		{
			// This first pass returns the original string when nothing needs escaping, which
			// avoids an allocation.
			if (c is '\0' or '(' or ')' or '*' or '\\')
			{
				needsEscaping = true;
				break;
			}
		}

		if (!needsEscaping)
		{
			return value;
		}

		// Each escaped character adds two characters, so 10 spare capacity covers five escapes
		// before the builder grows.
		var escaped = new System.Text.StringBuilder(value.Length + 10);
		foreach (char c in value)
		{
			switch (c)
			{
				case '*':
					// The value is escaped as a filter value only. For example, "a*b" becomes
					// "a\2ab", and a backslash becomes "\5c".
					escaped.Append("\\2a");
					break;
				case '(':
					escaped.Append("\\28");
					break;
				case ')':
					escaped.Append("\\29");
					break;
				case '\\':
					escaped.Append("\\5c");
					break;
				case '\0':
					escaped.Append("\\00");
					break;
				default:
					escaped.Append(c);
					break;
			}
		}
		return escaped.ToString();
	}

	/// <summary>
	/// Builds an OR filter for multiple SIDs: |(objectSid=sid1)(objectSid=sid2)...
	/// For single SID, returns simple filter: (objectSid=sid1)
	/// </summary>
	private static string BuildSidOrFilter(List<SecurityIdentifier> sids)
	{
		// A single SID gets a plain clause without the "(|" wrapper.
		if (sids.Count == 1)
		{
			string sidHex = AdHelper.ConvertSidToLdapQuery(sids[0]);
			return $"({PropertyNames.ObjectSid}={sidHex})";
		}

		var filter = new System.Text.StringBuilder("(|");
		foreach (var sid in sids)
		{
			string sidHex = AdHelper.ConvertSidToLdapQuery(sid);
			filter.Append($"({PropertyNames.ObjectSid}={sidHex})");
		}
		filter.Append(")");

		return filter.ToString();
	}

	/// <summary>
	/// Creates a PrincipalData object from a SearchResult.
	/// Equivalent to TrusteeDirectoryDataSupplier constructor but works with raw SearchResult.
	/// </summary>
	private static PrincipalData? CreatePrincipalDataFromSearchResult(SearchResult searchResult, string domainName)
	{
		try
		{
			var properties = searchResult.Properties;

			// SID is required
			if (!properties.Contains(PropertyNames.ObjectSid))
			{
				// An entry without objectSid is dropped silently and is not logged.
				return null;
			}

			byte[]? sidBytes = properties[PropertyNames.ObjectSid][0] as byte[];
			if (sidBytes == null)
			{
				// This throw is caught below, logged as an error, and turns the entry into null,
				// so one bad entry does not lose the rest of the batch.
				throw new InvalidOperationException("Failed to retrieve value for 'ObjectSid' active directory property.");
			}

			var sid = SecurityIdentifierPool.GetOrAdd(sidBytes);

			string? distinguishedName = properties.Contains(PropertyNames.DistinguishedName)
				? properties[PropertyNames.DistinguishedName][0].ToString()
				: null;

			// The entry's own DN names its domain; fall back to the queried domain otherwise.
			string effectiveDomain = ExtractDomainFromDn(distinguishedName) ?? domainName;

			var objectClasses = properties.Contains(PropertyNames.ObjectClass) ? properties[PropertyNames.ObjectClass] : null;
			var (isGroup, isUser, isComputer, isManagedServiceAccount, isGroupManagedServiceAccount) =
				ObjectClassClassifier.Classify(objectClasses);

			var principal = new PrincipalData
			{
				Sid = sid,
				Name = AdHelper.GetStringPropertyFromResult(properties, PropertyNames.SAMAccountName) ?? AdHelper.GetStringPropertyFromResult(properties, PropertyNames.CN) ?? sid.ToString(),
				DisplayName = AdHelper.GetStringPropertyFromResult(properties, PropertyNames.DisplayName),
				Description = AdHelper.GetStringPropertyFromResult(properties, PropertyNames.Description),
				Title = AdHelper.GetStringPropertyFromResult(properties, PropertyNames.Title),
				Department = AdHelper.GetStringPropertyFromResult(properties, PropertyNames.Department),
				Created = AdHelper.GetDateTimePropertyFromResult(properties, PropertyNames.WhenCreated),
				IsGroup = isGroup,
				IsUser = isUser,
				IsComputer = isComputer,
				IsManagedServiceAccount = isManagedServiceAccount,
				IsGroupManagedServiceAccount = isGroupManagedServiceAccount,
				IsDomain = true,
				IsMachine = false,
				DomainName = effectiveDomain,
				ComputerName = null,
				DistinguishedName = distinguishedName
			};

			// Set IsDisabled for users, computers, and managed-service accounts
			if ((isUser || isComputer || isManagedServiceAccount || isGroupManagedServiceAccount) && properties.Contains(PropertyNames.UserAccountControl))
			{
				// UserAccountControl is read as an int, and bit 0x2 marks the account disabled.
				// For example, 514 (0x202) is disabled and 512 is not. A value of any other type
				// throws and is handled by the catch below.
				var uac = (int)properties[PropertyNames.UserAccountControl][0];
				principal.IsDisabled = (uac & 0x2) != 0;  // ADS_UF_ACCOUNTDISABLE
			}

			return principal;
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			// Non-fatal error creating principal data
			LogQueryError(ex, "Error creating principal data", domainName);
			return null;
		}
	}

	/// <summary>
	/// Extracts the domain name from a DN's own DC components, joined with dots
	/// (e.g. "CN=x,DC=corp,DC=example" gives "corp.example"). Returns null when there are none.
	/// </summary>
	public static string? ExtractDomainFromDn(string? dn)
	{
		if (string.IsNullOrEmpty(dn))
		{
			return null;
		}

		var dcs = new List<string>();
		// Splitting on every comma also splits escaped commas inside values, as in "CN=Doe\,
		// John". Only pieces that start with "DC=" are kept, so such pieces are ignored.
		foreach (var part in dn.Split(','))
		{
			var value = part.Trim();
			if (value.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
			{
				dcs.Add(value.Substring(3));
			}
		}

		// DC values are joined in DN order, so "DC=corp,DC=example" becomes "corp.example".
		return dcs.Count > 0 ? string.Join(".", dcs) : null;
	}
}
