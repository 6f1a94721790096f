/*
 * Creates LDAP and Global Catalog DirectoryEntry roots that bind with Secure authentication, plus
 * searchers whose page size, timeouts and referral policy come from GlobalSettings. Entries built
 * here are passed to CreateSearcher to run queries.
 */
using System;
using System.DirectoryServices;
using System.Security.Principal;

using PermissionsReporter.Core.Settings;

namespace PermissionsReporter.Core.ActiveDirectory;

/// <summary>Builds <see cref="DirectoryEntry"/> roots with consistent defaults (secure bind, timeouts, referrals).</summary>
public static class DomainEntryFactory
{
	public static DirectoryEntry CreateDomainEntry(string domainName)
	{
		// Empty names throw ArgumentNullException just as null does.
		if (string.IsNullOrEmpty(domainName))
			throw new ArgumentNullException(nameof(domainName));
		return new DirectoryEntry($"LDAP://{domainName}")
		{
			AuthenticationType = AuthenticationTypes.Secure
		};
	}

	public static DirectoryEntry CreateGlobalCatalogEntry(string forestName)
	{
		if (string.IsNullOrEmpty(forestName))
			throw new ArgumentNullException(nameof(forestName));
		return new DirectoryEntry($"GC://{forestName}")
		{
			AuthenticationType = AuthenticationTypes.Secure
		};
	}

	public static DirectoryEntry CreateObjectEntryBySid(string domainName, SecurityIdentifier sid)
	{
		if (string.IsNullOrEmpty(domainName))
			throw new ArgumentNullException(nameof(domainName));
		// The <SID=...> path form binds straight to the object with that SID in the named domain,
		// without searching for its distinguished name.
		string path = $"LDAP://{domainName}/<SID={sid}>";
		return new DirectoryEntry(path)
		{
			AuthenticationType = AuthenticationTypes.Secure
		};
	}

	public static DirectorySearcher CreateSearcher(DirectoryEntry root, int pageSize, bool isGlobalCatalog = false)
	{
		// One timeout bounds both the server-side search time and how long the client waits.
		TimeSpan timeout = GlobalSettings.Instance.LdapQueryTimeout;
		// Referrals are never chased against the Global Catalog; for domain searches they are
		// chased only when EnableReferralChasing is set.
		return new DirectorySearcher(root)
		{
			PageSize = pageSize,
			ServerTimeLimit = timeout,
			ClientTimeout = timeout,
			ReferralChasing = !isGlobalCatalog && GlobalSettings.Instance.EnableReferralChasing
				? ReferralChasingOption.All
				: ReferralChasingOption.None
		};
	}
}
