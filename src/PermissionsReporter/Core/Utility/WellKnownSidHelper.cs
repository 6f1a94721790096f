/*
 * Tests whether a SID is well known, and builds a map from the SID string of each well-known type
 * to its resolved account name, either for a given domain SID or for the current user's domain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

namespace PermissionsReporter.Core.Utility
{
  public static class WellKnownSidHelper
  {
    /// <summary>
    /// Holds every WellKnownSidType value and is enumerated again on each use.
    /// </summary>
    private static readonly IEnumerable<WellKnownSidType> wellKnownSidTypes =
      Enum.GetValues(typeof(WellKnownSidType)).Cast<WellKnownSidType>();

    public static bool IsSidWellKnown(SecurityIdentifier sid)
    {
      return WellKnownSidHelper.wellKnownSidTypes.Any(new Func<WellKnownSidType, bool>(sid.IsWellKnown));
    }

    public static IDictionary<string, string> GetWellKnownSids(SecurityIdentifier domainSid = null)
    {
      var returnSids = new ConcurrentDictionary<string, string>();
      // Types are resolved in parallel. LogonIdsSid and NullSid are left out. Any type that fails
      // to build or resolve, for example a domain-relative type when domainSid is null, is skipped
      // by the catch below.
      Parallel.ForEach(WellKnownSidHelper.wellKnownSidTypes.Where(t => t != WellKnownSidType.LogonIdsSid && t != WellKnownSidType.NullSid), (sidType, loopState) =>
      {
        try
        {
          var securityIdentifier = new SecurityIdentifier(sidType, domainSid);
          // Names are resolved against the local machine, with the SID string passed as the third
          // argument.
          string resolvedName = WindowsSecurity.SidToAccountName(securityIdentifier,
              System.Environment.MachineName, securityIdentifier.Value);
          // The key is the SID string, and if two types produce the same SID, the first one added
          // stays.
          returnSids.TryAdd(securityIdentifier.Value, resolvedName);
        }
        catch (Exception ex) when (!(ex is OutOfMemoryException))
        {
        }
      });
      return returnSids;
    }

    public static IDictionary<string, string> GetWellKnownSidsForCurrentDomain()
    {
      // The current user's account domain SID is used when there is one. If the user SID is null,
      // or the call throws ArgumentNullException, the method falls back to a null domain SID, and
      // only types that need no domain are returned.
      SecurityIdentifier user = WindowsIdentity.GetCurrent().User;
      if (user != null)
      {
        try
        {
          return WellKnownSidHelper.GetWellKnownSids(user.AccountDomainSid);
        }
        catch (ArgumentNullException)
        {
        }
      }
      return WellKnownSidHelper.GetWellKnownSids(domainSid: null);
    }
  }
}
