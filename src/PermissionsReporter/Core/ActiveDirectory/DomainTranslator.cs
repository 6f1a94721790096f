/*
 * Translates between NetBIOS and DNS domain names, and from domain SIDs to domain names, keeping
 * results in process-wide concurrent dictionaries. NetbiosToDnsDomain and NormalizeDomainName ask
 * DomainControllerHelper and fill both direction maps, so a name resolved one way is later found
 * the other way without a DC lookup. NetbiosToDnsDomain and TryGetDomainNameForDomainSid cache
 * only successes and query again after a failure, while NormalizeDomainName caches every outcome,
 * fallbacks included.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Principal;

using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;

namespace PermissionsReporter.Core.ActiveDirectory;

public static class DomainTranslator
{
	private static readonly ConcurrentDictionary<string, string> _netbiosToDns = new();
	private static readonly ConcurrentDictionary<string, string> _dnsToNetbios = new();
	private static readonly ConcurrentDictionary<SecurityIdentifier, string> _domainSidToFqdn = new();
	/// <summary>
	/// Maps each raw input to its normalized result, including inputs that were already NetBIOS.
	/// </summary>
	private static readonly ConcurrentDictionary<string, string> _normalizedCache = new();

	public static string TryGetDomainNameForDomainSid(SecurityIdentifier domainSid)
	{
		if (_domainSidToFqdn.TryGetValue(domainSid, out string cached))
			return cached;
		try
		{
			SecurityPrincipalInfo info = WindowsSecurity.GetPrincipalInfoFromSid(domainSid, null);
			// Only SIDs that resolve to a domain count, and a result naming the local machine is
			// rejected so the machine's local account domain is never mapped.
			if (info.Type == SecurityPrincipalInfo.SidType.Domain && !string.IsNullOrEmpty(info.Domain) && !info.Domain.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
			{
				string dns = NetbiosToDnsDomain(info.Domain, null);
				// If the DNS lookup fails, the NetBIOS name is cached and returned instead.
				string result = string.IsNullOrEmpty(dns) ? info.Domain : dns;
				_domainSidToFqdn[domainSid] = result;
				return result;
			}
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
		}

		// Returns null for a non-domain SID or after any exception other than
		// OutOfMemoryException; nothing is cached then.
		return null;
	}

	public static string NetbiosToDnsDomain(string netbiosDomain, string domainController)
	{
		if (_netbiosToDns.TryGetValue(netbiosDomain, out string cached))
			return cached;
		// The domainController argument may be null, in which case the lookup runs from the local
		// machine.
		var info = DomainControllerHelper.GetDomainControllerInfo(netbiosDomain, domainController, true);
		if (!string.IsNullOrEmpty(info.DomainName))
		{
			_netbiosToDns[netbiosDomain] = info.DomainName;
			_dnsToNetbios[info.DomainName] = netbiosDomain;
			return info.DomainName;
		}

		// Returns an empty string rather than null on failure, and caches nothing.
		return string.Empty;
	}

	/// <summary>Normalize a domain name to its NetBIOS form: FQDN -> NetBIOS, otherwise return as-is.</summary>
	public static string NormalizeDomainName(string domain)
	{
		if (string.IsNullOrEmpty(domain))
			return string.Empty;

		// Fast path: already normalized
		if (_normalizedCache.TryGetValue(domain, out string dns))
			return dns;

		string normalized;
		// A hit means this FQDN was mapped earlier by one of the lookups.
		if (_dnsToNetbios.TryGetValue(domain, out string netbios))
		{
			// Domain is FQDN - check if it was resolved from a NetBIOS name
			normalized = netbios;  // NetBIOS is the simpler form
		}
		else if (domain.Contains('.'))
		{
			// Potentially a FQDN - resolve it
			var info = DomainControllerHelper.GetDomainControllerInfo(domain, null, false);
			if (!string.IsNullOrEmpty(info.DomainName))
			{
				// The lookup was made with isNetBiosDomainName false, so DomainName holds the flat
				// name, e.g. "sales.example.local" gives "SALES".
				normalized = info.DomainName;
				_dnsToNetbios[domain] = info.DomainName;
				_netbiosToDns[info.DomainName] = domain;
			}
			else
			{
				// Fallback: simple NetBIOS derivation
				normalized = domain.Split('.')[0];
				// The fallback keeps the first label, e.g. "sales.example.local" gives "sales",
				// and records it only in the DNS-to-NetBIOS map.
				_dnsToNetbios[domain] = normalized;
			}
		}
		else
		{
			// Already NetBIOS format
			normalized = domain;
		}

		// Every outcome is cached, fallbacks and pass-through included, so repeated calls skip the
		// DC lookup.
		_normalizedCache[domain] = normalized;
		return normalized;
	}
}
