/*
 * Reads user and group data from Active Directory through System.DirectoryServices. It tests the
 * disabled bit of an account's userAccountControl value, loads the sidHistory SIDs of an object
 * found by SID or given as an entry, and streams the distinguished names of users whose primary
 * group is a given group. The flags enum gives names to the userAccountControl bits, and
 * IsAccountDisabled uses it to test them.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;

namespace PermissionsReporter.Core.Utility
{
  public static class AdHelper
  {
    [Flags]
    public enum UserFlags
    {
      Script = 1,
      AccountDisabled = 2,
      HomeDirectoryRequired = 8,
      AccountLockedOut = 0x10,
      PasswordNotRequired = 0x20,
      PasswordCannotChange = 0x40,
      EncryptedTextPasswordAllowed = 0x80,
      TempDuplicateAccount = 0x100,
      NormalAccount = 0x200,
      InterDomainTrustAccount = 0x800,
      WorkstationTrustAccount = 0x1000,
      ServerTrustAccount = 0x2000,
      PasswordDoesNotExpire = 0x10000,
      MnsLogonAccount = 0x20000,
      SmartCardRequired = 0x40000,
      TrustedForDelegation = 0x80000,
      AccountNotDelegated = 0x100000,
      UseDesKeyOnly = 0x200000,
      DontRequirePreauth = 0x400000,
      PasswordExpired = 0x800000,
      TrustedToAuthenticateForDelegation = 0x1000000,
      NoAuthDataRequired = 0x2000000,
    }

    /// <summary>
    /// Any exception other than OutOfMemoryException, including a failed cast of the value to the
    /// enum, ends in false. For example, a value of 0x202 (NormalAccount plus AccountDisabled)
    /// returns true, and 0x200 returns false.
    /// </summary>
    public static bool IsAccountDisabled(DirectoryEntry user)
    {
      try
      {
        if (user.NativeGuid != null && user.Properties["userAccountControl"]?.Value != null)
        {
          return ((AdHelper.UserFlags)user.Properties["userAccountControl"].Value & AdHelper.UserFlags.AccountDisabled) ==
                 AdHelper.UserFlags.AccountDisabled;
        }
      }
      catch (Exception ex) when (!(ex is OutOfMemoryException))
      {
      }
      return false;
    }

    public static IList<SecurityIdentifier> GetSidHistory(SecurityIdentifier sid)
    {
      // Binds with an LDAP path of the form "<SID=S-1-5-...>", so the object is found by its SID
      // and not by its distinguished name.
      return AdHelper.GetSidHistory(new DirectoryEntry("LDAP://<SID=" + sid.Value + ">"));
    }

    public static IList<SecurityIdentifier> GetSidHistory(DirectoryEntry de)
    {
      // Each sidHistory value is parsed as a binary SID starting at offset 0. The method returns
      // null, not an empty list, when the attribute is missing or holds no values.
      if (de.NativeGuid != null && de.Properties["sidHistory"]?.Value != null && de.Properties["sidHistory"].Cast<byte[]>().Select(b => new SecurityIdentifier(b, 0)).ToArray() is SecurityIdentifier[] sids && sids.Length != 0)
      {
        return sids.ToList();
      }
      return null;
    }

    public static IEnumerable<string> GetPrimaryGroupMemberList(
      DirectoryEntry group)
    {
      // Both attributes are requested explicitly before they are read, so the values below come
      // from this refresh.
      group.RefreshCache(new string[2]
      {
        "objectsid",
        "primaryGroupToken"
      });
      // The search root is the domain object, found through the domain part of the group's SID.
      string ds = "<SID=" + new SecurityIdentifier((byte[])group.Properties["objectsid"].Value, 0).AccountDomainSid.Value + ">";
      // Uses the domain object, bound by the domain part of the group's SID, as the search root.
      DirectoryEntry directoryEntry = new DirectoryEntry("LDAP://" + ds);
      // Members whose primary group is this group carry its token in primaryGroupID. For example,
      // a token of 1105 gives "(primaryGroupID=1105)".
      string filter = string.Format("(primaryGroupID={0})", group.Properties["primaryGroupToken"].Value);
      SearchResultCollection users = new DirectorySearcher(directoryEntry, filter, new string[1]
      {
        "distinguishedName"
      })
      {
        // A nonzero PageSize makes the search paged, so results beyond a single server page are
        // still returned.
        PageSize = 1000
      }.FindAll();
      // The method is an iterator, so none of the code above runs until enumeration starts. The
      // finally block disposes the results when the loop completes or when the enumerator is
      // disposed early.
      try
      {
        foreach (SearchResult searchResult in users)
          yield return (string)searchResult.Properties["distinguishedName"][0];
      }
      finally
      {
        users.Dispose();
      }
    }
  }
}
