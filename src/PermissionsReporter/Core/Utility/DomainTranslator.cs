/*
 * Converts NetBIOS domain names to DNS domain names by asking for domain controller info, and
 * caches each successful answer for the life of the process.
 */
using System.Collections.Concurrent;

namespace PermissionsReporter.Core.Utility
{
  public static class DomainTranslator
  {
    /// <summary>
    /// Keys use the default comparer, so they are case-sensitive: "CORP" and "corp" are cached
    /// separately.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> translatedDomains =
      new ConcurrentDictionary<string, string>();

    public static string NetbiosToDnsDomain(string netbiosDomain, string domainController)
    {
      if (DomainTranslator.translatedDomains.TryGetValue(netbiosDomain, out string domain))
        return domain;
      // An empty domain controller string is passed as null.
      DomainControllerHelper.DomainControllerInfo domainControllerInfo = DomainControllerHelper.GetDomainControllerInfo(netbiosDomain, !string.IsNullOrEmpty(domainController) ? domainController : null, true);
      // Failed lookups return an empty string and are not cached, so later calls query again. Two
      // threads that miss at the same time may both query, and the last write wins.
      if (!string.IsNullOrEmpty(domainControllerInfo.DomainName))
      {
        DomainTranslator.translatedDomains[netbiosDomain] = domainControllerInfo.DomainName;
        return domainControllerInfo.DomainName;
      }
      return string.Empty;
    }
  }
}
