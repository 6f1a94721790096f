using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Strings;
using PermissionsReporter.Core.Utility;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Numerics;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace PermissionsReporter.Core.ActiveDirectory;

/// <summary>
/// Provides extension methods and helpers to work with AD.
/// </summary>
public static class AdHelper
{
    public const string AdObjectClass = "objectClass";

    /// <summary>
    /// User account control flags.
    /// </summary>
    [Flags]
    public enum UserFlags
    {
        /// <summary>
        /// The login script is executed.
        /// </summary>
        Script = 0x0001,

        /// <summary>
        /// The user account is disabled.
        /// </summary>
        AccountDisabled = 0x0002,

        /// <summary>
        /// The home directory is required.
        /// </summary>
        HomeDirectoryRequired = 0x0008,

        /// <summary>
        /// The account is currently locked out.
        /// </summary>
        AccountLockedOut = 0x0010,

        /// <summary>
        /// No password is required.
        /// </summary>
        PasswordNotRequired = 0x0020,

        /// <summary>
        /// The user cannot change the password.
        /// </summary>
        PasswordCannotChange = 0x0040,

        /// <summary>
        /// The user can send an encrypted password.
        /// </summary>
        EncryptedTextPasswordAllowed = 0x0080,

        /// <summary>
        /// This is an account for users whose primary account is in another domain. This account
        /// provides user access to this domain, but not to any domain that trusts this domain. Also
        /// known as a local user account.
        /// </summary>
        TempDuplicateAccount = 0x0100,

        /// <summary>
        /// This is a default account type that represents a typical user.
        /// </summary>
        NormalAccount = 0x0200,

        /// <summary>
        /// This is a permit to trust account for a domain that trusts other domains.
        /// </summary>
        InterDomainTrustAccount = 0x0800,

        /// <summary>
        /// This is a computer account for a Windows workstation.
        /// </summary>
        WorkstationTrustAccount = 0x1000,

        /// <summary>
        /// This is a computer account for a Windows Server domain controller.
        /// </summary>
        ServerTrustAccount = 0x2000,

        /// <summary>
        /// Represents the password, which should never expire on the account.
        /// </summary>
        PasswordDoesNotExpire = 0x10000,

        /// <summary>
        /// This is an MNS logon account.
        /// </summary>
        MnsLogonAccount = 0x20000,

        /// <summary>
        /// When this flag is set, it forces the user to log on by using a smart card.
        /// </summary>
        SmartCardRequired = 0x40000,

        /// <summary>
        /// When this flag is set, the service account (user or computer account), under which a
        /// service runs, is trusted for Kerberos delegation. Any such service can impersonate a
        /// client requesting the service.
        /// </summary>
        TrustedForDelegation = 0x80000,

        /// <summary>
        /// When this flag is set, the security context of the user is not delegated to a service
        /// even if the service account is set as trusted for Kerberos delegation.
        /// </summary>
        AccountNotDelegated = 0x100000,

        /// <summary>
        /// (Windows 2000/Windows Server 2003) Restrict this principal to use only Data Encryption
        /// Standard (DES) encryption types for keys.
        /// </summary>
        UseDesKeyOnly = 0x200000,

        /// <summary>
        /// (Windows 2000/Windows Server 2003) This account does not require Kerberos preauthentication for logon.
        /// </summary>
        DontRequirePreauth = 0x400000,

        /// <summary>
        /// (Windows 2000/Windows Server 2003) The user's password has expired.
        /// </summary>
        PasswordExpired = 0x800000,

        /// <summary>
        /// (Windows 2000/Windows Server 2003) The account is enabled for delegation. This is a
        /// security-sensitive setting. Accounts with this option enabled should be tightly controlled.
        /// </summary>
        TrustedToAuthenticateForDelegation = 0x1000000,

        /// <summary>
        /// Authorization data is not required.
        /// </summary>
        NoAuthDataRequired = 0x2000000
    }

    /// <summary>
    /// Built once and compared with Equals in IsCreatorOwner.
    /// </summary>
    private static readonly SecurityIdentifier CreatorOwnerSid =
        new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null);

    // Cache for historical SID lookups keyed by domain and then by SID string. Values are nullable
    // tuples so we can also cache negative lookups (null meaning "no match"). Cleared via
    // ClearHistoricalSidCache.
    private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, (SecurityIdentifier NewSid, string SourceDomainSid)?>> _historicalSidCache =
        new(StringComparer.OrdinalIgnoreCase);

    // Helper property names that should be skipped when reading directory entry properties.
    private static readonly List<string> _propertiesToSkip = new()
    {
        "member",
        "memberOf",
        "msExchWhenMailboxCreated",
        "msExchMailboxGuid"
    };

    /// <summary>
    /// Only these two attributes are fetched for sIDHistory matches: the current SID and the
    /// account name used to skip krbtgt$.
    /// </summary>
    private static readonly string[] _historicalSidPropertiesToLoad = new[] { "objectSid", "sAMAccountName" };

    /// <summary>
    /// Gets a property from the directory entry, but first checks if the
    /// property exists by interrogating its property collection.
    /// </summary>
    /// <param name="user">The user to inspect.</param>
    /// <param name="propertyName">The property name.</param>
    /// <returns>The property value.</returns>
    public static string GetProperty(DirectoryEntry user, string propertyName)
    {
        if (user.Properties.Contains(propertyName))
        {
            // A present property with a null value also returns empty, so callers can't tell
            // "absent" from "null".
            return user.Properties[propertyName].Value?.ToString() ?? string.Empty;
        }

        return string.Empty;
    }

    /// <summary>
    /// Gets the title of the user from the DE.
    /// </summary>
    /// <param name="user">The user to inspect.</param>
    /// <returns>The data.</returns>
    public static string GetTitle(DirectoryEntry user)
    {
        return GetProperty(user, "title");
    }

    /// <summary>
    /// Gets the manager property of the DE.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <returns>The data.</returns>
    public static string GetManager(DirectoryEntry user)
    {
        string managerDn = GetProperty(user, "manager");

        if (!string.IsNullOrEmpty(managerDn))
        {
            // manager is stored as a DN; resolve the manager account's sAMAccountName
            try
            {
                using DirectoryEntry manager = new DirectoryEntry(BuildLdapPath(managerDn));
                // Returns empty both when the manager entry lacks sAMAccountName and when binding
                // or reading throws.
                if (manager.Properties.Contains("sAMAccountName"))
                {
                    return manager.Properties["sAMAccountName"].Value?.ToString() ?? string.Empty;
                }
            }
            catch
            {
                // the manager could not be resolved
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Gets the properties of the DirectoryEntry for the provided security principal.
    /// </summary>
    /// <param name="securityPrincipalDetails">The security principal.</param>
    /// <param name="computer">The computer.</param>
    /// <returns>Dictionary of DirectoryEntry attributes</returns>
    public static Dictionary<string, List<string>> GetDirectoryEntryProperties(SecurityPrincipalDetails securityPrincipalDetails, string computer)
    {
        try
        {
            using IdentityResolutionService resolutionService = new(CancellationToken.None);
            PrincipalData? principal = resolutionService.FindPrincipal(securityPrincipalDetails, computer);
            if (principal == null)
            {
                return CreateErrorDictionary(CoreStrings.UnableToResolveSecurityPrincipal);
            }

            // The && binds tighter than ||. The principal is rejected if it is the Null SID, or if
            // it is neither a domain nor a machine principal.
            if (principal.Sid.IsWellKnown(WellKnownSidType.NullSid) || !principal.IsDomain && !principal.IsMachine)
            {
                return CreateErrorDictionary(Strings.DirectoryEntryStrings.NullOrUnknownWellKnownSidError);
            }

            using DirectoryEntry? objectEntry = principal.IsDomain
                ? CreateDomainObjectEntry(principal, securityPrincipalDetails.PreferredDomainName)
                : CreateMachineObjectEntry(principal, computer);

            // Any exception other than OutOfMemoryException, including failures while binding,
            // comes back as a one-entry error dictionary and is not rethrown.
            return objectEntry != null
                ? GetDirectoryEntryProperties(objectEntry)
                : CreateErrorDictionary(CoreStrings.UnableToResolveSecurityPrincipal);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return CreateErrorDictionary(ex.Message);
        }
    }

    private static Dictionary<string, List<string>> CreateErrorDictionary(string message)
    {
        Dictionary<string, List<string>> errorMap = new();
        // Error results use the empty string as their only key, with the message as the single
        // value. Callers can tell them apart from attribute maps, which never have an empty
        // property name.
        errorMap.Add(string.Empty, new List<string> { message });
        return errorMap;
    }

    private static DirectoryEntry? CreateDomainObjectEntry(PrincipalData principal, string? preferredDomainName)
    {
        string? domainName = !string.IsNullOrEmpty(principal.DomainName) ? principal.DomainName : preferredDomainName;
        if (string.IsNullOrEmpty(domainName))
        {
            return null;
        }

        // If RefreshCache fails, the entry is disposed and the exception is rethrown. The caller
        // only ever receives an entry that has already bound successfully.
        DirectoryEntry objectEntry = DomainEntryFactory.CreateObjectEntryBySid(domainName, principal.Sid);

        try
        {
            objectEntry.RefreshCache();
            return objectEntry;
        }
        catch
        {
            objectEntry.Dispose();
            throw;
        }
    }

    private static DirectoryEntry? CreateMachineObjectEntry(PrincipalData principal, string? computer)
    {
        // The principal's own computer name takes priority, then the caller's value, and finally
        // the local machine.
        string computerName = principal.ComputerName ?? computer ?? Environment.MachineName;

        // Remote SAM resolution requires explicit opt-in (EnableRemoteSamResolution); otherwise
        // only the local machine is resolved.
        if (!computerName.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) &&
            !GlobalSettings.Instance.EnableRemoteSamResolution)
        {
            return null;
        }

        // Try binding the account directly by name before enumerating the container.
        string? accountName = principal.Name;

        // Refuse simple account names containing path separators
        if (!string.IsNullOrEmpty(accountName) && !accountName.Contains('/') && !accountName.Contains('\\'))
        {
            DirectoryEntry? childEntry = null;
            try
            {
                childEntry = new DirectoryEntry($"WinNT://{computerName}/{accountName}");
                if (MatchesCurrentSidProperty(childEntry, principal.Sid))
                {
                    return childEntry;
                }
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // fall through to enumeration
            }

            // Reached both on a SID mismatch and on a bind failure. The entry is returned
            // undisposed only when it matched.
            childEntry?.Dispose();
        }

        DirectoryEntry container = new DirectoryEntry($"WinNT://{computerName},computer");
        try
        {
            // Limits enumeration to user and group objects, so other child types are never
            // compared.
            container.Children.SchemaFilter.Add("user");
            container.Children.SchemaFilter.Add("group");

            foreach (DirectoryEntry child in container.Children)
            {
                try
                {
                    if (MatchesCurrentSidProperty(child, principal.Sid))
                    {
                        return child; // ownership transferred to caller
                    }
                }
                catch (Exception ex) when (ex is not OutOfMemoryException)
                {
                    // Skip this object and continue enumerating
                }

                // Every child that did not match is disposed as it is passed. The only entry left
                // alive belongs to the caller.
                child.Dispose();
            }

            return null;
        }
        finally
        {
            container.Dispose();
        }
    }

    private static bool MatchesCurrentSidProperty(DirectoryEntry entry, SecurityIdentifier sid)
    {
        if (entry.Properties.Contains("objectSid"))
        {
            // A value that is not a byte[] counts as no match rather than an error.
            byte[]? objectSidValue = entry.Properties["objectSid"].Value as byte[];
            if (objectSidValue != null)
            {
                SecurityIdentifier objectSid = new SecurityIdentifier(objectSidValue, 0);
                return objectSid.Equals(sid);
            }
        }

        return false;
    }

    /// <summary>
    /// Format binary logon hours for display, showing how many hours have access enabled.
    /// </summary>
    /// <param name="logonHours">The 21-byte logon hours bitmask.</param>
    /// <returns>A formatted summary of allowed hours, or empty string if all access.</returns>
    internal static string FormatLogonHours(byte[] logonHours)
    {
        if (logonHours.Length == 0)
        {
            return string.Empty;
        }

        // Count the number of bits set to 1 using BitOperations.PopCount (uses POPCNT instruction on x86/x64)
        int allowedHours = 0;
        foreach (byte b in logonHours)
        {
            allowedHours += BitOperations.PopCount((uint)b);
        }

        // The total comes from the array length and not a fixed 168, so arrays of other sizes give
        // proportional counts. For example, 21 bytes with 40 bits set gives "40 of 168 hours
        // allowed".
        int totalHours = logonHours.Length * 8; // 21 bytes = 168 hours per week

        if (allowedHours == totalHours)
        {
            // Both an empty array and a fully set mask return empty. An empty result therefore
            // means "no restriction", not "no data".
            return string.Empty; // 24/7 access, no restrictions
        }

        if (allowedHours == 0)
        {
            return "No logon access configured";
        }

        return $"{allowedHours} of {totalHours} hours allowed";
    }

    /// <summary>
    /// Checks if an attribute stores a byte[] SID value.
    /// </summary>
    /// <param name="name">Attribute name.</param>
    /// <returns>True if the attribute stores SID values.</returns>
    internal static bool IsSidValuedAttribute(string name)
    {
        // Any name ending in "sid" counts, case-insensitively. This already covers objectSid, and
        // it would catch sIDHistory only through the StartsWith test.
        return name.EndsWith("sid", StringComparison.OrdinalIgnoreCase) ||
               name.Equals("objectSid", StringComparison.OrdinalIgnoreCase) ||
               name.StartsWith("sidhistory", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks if an attribute stores a byte[] GUID value.
    /// </summary>
    /// <param name="name">Attribute name.</param>
    /// <returns>True if the attribute stores GUID values.</returns>
    internal static bool IsGuidValuedAttribute(string name)
    {
        // A name-based test: every attribute ending in "guid" is treated as a GUID and decoded
        // from its byte[] values.
        return name.EndsWith("guid", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gets a human-readable string representation of the Active Directory account type.
    /// </summary>
    /// <param name="accountType">The account type flag value.</param>
    /// <returns>Human-readable account type string.</returns>
    public static string GetAccountTypeString(int accountType)
    {
        return accountType switch
        {
            0 => "LocalUser",
            268435456 => "GlobalGroup",
            268435457 => "DomainGroup",
            536870912 => "DomainAlias",     // Alias to domain group
            536870913 => "LocalGroup",      // Local alias
            805306368 => "NormalUser",
            805306369 => "Computer",
            805306370 => "InterDomainTrust",
            1073741824 => "ApplicationGroup",
            1073741825 => "SecurityEnabledGroup",
            _ => CoreCommonStrings.Unknown
        };
    }

    /// <summary>
    /// Checks if a specified property exists on a COM object. Uses reflection by way of InvokeMember
    /// to see if the requested property name is exposed.
    /// </summary>
    /// <typeparam name="T1">Type being checked against.</typeparam>
    /// <param name="objectToCheck">The COM object to check.</param>
    /// <param name="propertyName">The name of the property.</param>
    /// <returns>True if the specified property exists on the object, else false.</returns>
    public static bool CheckIfComPropertyExists<T1>(T1 objectToCheck, string propertyName)
    {
        try
        {
            // A null object gives a null result, so the method returns false. An InvokeMember
            // failure for a missing member also returns false, as does a property that exists but
            // returns null.
            object? propertyValue = objectToCheck?.GetType().InvokeMember(
                propertyName,
                System.Reflection.BindingFlags.GetProperty,
                null,
                objectToCheck,
                null);

            // The property counts as existing when it returned a value
            return propertyValue != null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Converts a SID string to a SecurityIdentifier using the pool. This is the preferred method
    /// for converting string SIDs when working with AD lookups.
    /// </summary>
    /// <param name="sidString">The SID string (e.g., "S-1-5-21-...").</param>
    /// <param name="sid">Output parameter for the SecurityIdentifier.</param>
    /// <returns>True if conversion succeeded, false otherwise.</returns>
    public static bool TryGetSidFromString(string sidString, out SecurityIdentifier? sid)
    {
        sid = null;
        // The "S-" prefix test is case-sensitive, so "s-1-5-18" is rejected here before any parse
        // is attempted. Parse failures that surface as ArgumentException are also reported as
        // false.
        if (string.IsNullOrEmpty(sidString) || !sidString.StartsWith("S-"))
        {
            return false;
        }

        try
        {
            sid = SecurityIdentifierPool.GetOrAdd(sidString);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Determines whether a SecurityIdentifier represents a domain security principal by checking if
    /// its AccountDomainSid is non-null.
    /// </summary>
    /// <param name="sid">The security identifier to evaluate.</param>
    /// <returns>True if the SID has a non-null AccountDomainSid, indicating it is a domain
    /// security principal; otherwise, false.</returns>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IsDomainSid(SecurityIdentifier? sid)
    {
        return sid?.AccountDomainSid != null;
    }

    /// <summary>
    /// Determines whether the specified security identifier (SID) belongs to the built-in domain
    /// (S-1-5-32-...).
    /// </summary>
    /// <param name="sid">The SID to check. Can be null.</param>
    /// <returns>true if the specified SID is a built-in domain SID; otherwise, false.</returns>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IsBuiltInDomainSid(IdentityReference? sid)
    {
        if (sid is not SecurityIdentifier typedSid || typedSid.BinaryLength < 12)
        {
            return false;
        }

        // The buffer is at least 72 bytes, so the fixed indexes 0..11 read below are always in
        // range even for short SIDs. The BinaryLength < 12 guard above already rejects SIDs too
        // short to hold a first sub-authority.
        byte[] binaryForm = new byte[Math.Max(typedSid.BinaryLength, 72)];

        try
        {
            // Retrieve the raw bytes of the SID
            typedSid.GetBinaryForm(binaryForm, 0);

            // Bytes 2..7 are the big-endian 48-bit identifier authority, and bytes 8..11 are the
            // first sub-authority in little-endian order. So together these tests mean authority 5
            // with first sub-authority exactly 32.
            return
                // Revision 1
                binaryForm[0] == 1 &&

                // Domain SIDs have at least 2 sub-authorities
                binaryForm[1] >= 2 &&

                // 48-bit NT authority (0x000000000005)
                binaryForm[7] == 5 &&

                // SECURITY_BUILTIN_DOMAIN_RID (32)
                binaryForm[8] == 32 &&

                // Upper bytes of the identifier authority must be zero
                binaryForm[2] == 0 &&
                binaryForm[3] == 0 &&
                binaryForm[4] == 0 &&
                binaryForm[5] == 0 &&
                binaryForm[6] == 0 &&

                // Remaining bytes of the first sub-authority must be zero
                binaryForm[9] == 0 &&
                binaryForm[10] == 0 &&
                binaryForm[11] == 0;
        }
        catch (ArgumentException)
        {
            // Malformed or invalid SID structure
            return false;
        }
    }

    /// <summary>
    /// Determines whether the specified SID string represents a built-in domain account.
    /// </summary>
    /// <param name="sid">The security identifier (SID) string to check. Must be a non-null, non-empty string.</param>
    /// <returns>true if the SID is a built-in domain account; otherwise, false.</returns>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IsBuiltInDomainSid(string sid)
    {
        // This is an ordinal, case-sensitive prefix test, so a lower-case "s-1-5-32-" string does
        // not match. A null argument throws.
        return sid.StartsWith("S-1-5-32-", StringComparison.Ordinal);
    }

    /// <summary>
    /// Determines whether the specified security identifier (SID) represents the well-known CREATOR
    /// OWNER SID.
    /// </summary>
    /// <remarks>CREATOR OWNER is a special well-known SID used in Windows security systems. This
    /// method is useful for checking access control rules that reference this built-in identity.</remarks>
    /// <param name="sid">The security identifier (SID) to compare with the well-known CREATOR OWNER SID.</param>
    /// <returns>true if the specified SID matches the well-known CREATOR OWNER SID; otherwise, false.</returns>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IsCreatorOwner(IdentityReference sid)
    {
        return sid.Equals(CreatorOwnerSid);
    }

    /// <summary>
    /// Gets the properties of a DirectoryEntry as a dictionary.
    /// </summary>
    /// <param name="de">DirectoryEntry.</param>
    /// <returns>Dictionary of properties.</returns>
    public static Dictionary<string, List<string>> GetDirectoryEntryProperties(DirectoryEntry de)
    {
        Dictionary<string, List<string>> returnDictionary = new(StringComparer.OrdinalIgnoreCase);

        foreach (string propertyName in de.Properties.PropertyNames)
        {
            // The skip list is compared case-sensitively, unlike the result dictionary keys. A
            // skipped name must therefore match the case the directory returns.
            if (_propertiesToSkip.Contains(propertyName))
            {
                continue;
            }

            PropertyValueCollection propertyValueCollection = de.Properties[propertyName];

            if (propertyValueCollection.Value == null)
            {
                continue;
            }

            Type type = propertyValueCollection.Value.GetType();

            // Exclude those COM objects that don't have the exposed properties we need. If they have the 'value'
            // and 'size' properties we need then the checks should always pass.
            if (type.IsCOMObject && (!CheckIfComPropertyExists(propertyValueCollection.Value, "value") || !CheckIfComPropertyExists(propertyValueCollection.Value, "size")))
            {
                continue;
            }

            if (!returnDictionary.TryGetValue(propertyName, out List<string>? mapValue))
            {
                mapValue = new List<string>();
                returnDictionary[propertyName] = mapValue;
            }

            // This repeats the pair of reflection checks above. By this point any COM value that
            // gets here has passed them, so only the type test decides the branch.
            if (type.IsCOMObject && CheckIfComPropertyExists(propertyValueCollection.Value, "value") && CheckIfComPropertyExists(propertyValueCollection.Value, "size"))
            {
                try
                {
                    // compose our timestamp
                    long high = (int)(type.InvokeMember("value", System.Reflection.BindingFlags.GetProperty, null, propertyValueCollection.Value, null) ?? 0);
                    long low = (uint)(int)(type.InvokeMember("size", System.Reflection.BindingFlags.GetProperty, null, propertyValueCollection.Value, null) ?? 0);
                    // Reassembles a 64-bit FILETIME from the COM large-integer pair read from
                    // "value" (treated as the high 32 bits) and "size" (treated as the low 32
                    // bits). The low half is widened through uint so that a negative int doesn't
                    // sign-extend into the high word. For example, high 1 and low -1 give
                    // 0x1_FFFFFFFF, not 0.
                    long timeStamp = low + (high << 32);

                    // Zero and negative values are skipped and produce no output, so an unset or
                    // "never" timestamp leaves an empty list under the property name.
                    if (timeStamp > 0)
                    {
                        DateTime time = DateTime.FromFileTime(timeStamp);

                        // skip pwdLastSet never set dates
                        if (time.Date != DateTime.FromFileTime(0).Date)
                        {
                            mapValue.Add(time.ToString("f", System.Globalization.DateTimeFormatInfo.CurrentInfo));
                        }
                    }
                }
                catch
                {
                    // term was not set on this item
                    mapValue.Add(CoreCommonStrings.NotSet);
                }

                continue;
            }

            // Handle account type for easier readability. Stored as an uint32 value.
            if (propertyName.Equals("accountType", StringComparison.OrdinalIgnoreCase))
            {
                object? rawValue = propertyValueCollection.Value;
                // Only boxed int values are translated. Any other runtime type leaves the key with
                // an empty list.
                if (rawValue is int accountTypeValue)
                {
                    mapValue.Add(GetAccountTypeString(accountTypeValue));
                }

                continue;
            }

            // Handle SID conversion for SID-valued attributes
            if (IsSidValuedAttribute(propertyName))
            {
                foreach (object value in propertyValueCollection)
                {
                    if (value is byte[] sidValue)
                    {
                        // Values that fail to convert are dropped one at a time, so a bad SID
                        // doesn't stop the rest of a multi-valued attribute.
                        LanguageUtils.IgnoreErrors(() =>
                            mapValue.Add(SecurityIdentifierPool.GetOrAdd(sidValue).ToString()));
                    }
                }

                continue;
            }

            // Handle GUID conversion for attributes that are GUIDs
            if (IsGuidValuedAttribute(propertyName))
            {
                foreach (object value in propertyValueCollection)
                {
                    if (value is byte[] guidValue)
                    {
                        LanguageUtils.IgnoreErrors(() =>
                            mapValue.Add(new Guid(guidValue).ToString()));
                    }
                }

                continue;
            }

            // Handle logonHours - show logon access hours summary
            if (propertyName.Equals("logonHours", StringComparison.OrdinalIgnoreCase))
            {
                // Only the first value is used. When FormatLogonHours finds an all-access mask, it
                // adds an empty string.
                if (propertyValueCollection.Value is byte[] logonHoursBytes)
                {
                    mapValue.Add(FormatLogonHours(logonHoursBytes));
                }
            }
            else
            {
                object? valueObj = propertyValueCollection.Value;
                // Other binary attributes are shown as uppercase hex with no separators, for
                // example { 0x0A, 0xFF } becomes "0AFF".
                if (valueObj is byte[] byteArray)
                {
                    LanguageUtils.IgnoreErrors(() =>
                        mapValue.Add(Convert.ToHexString(byteArray)));
                }
                else
                {
                    object? value = propertyValueCollection.Value;
                    if (value is object[] objectArray)
                    {
                        // Extract values from array, skipping empty strings
                        mapValue.AddRange(objectArray.Select(Convert.ToString).Where(s => !string.IsNullOrEmpty(s))!);
                    }
                    else if (value != null)
                    {
                        mapValue.Add(Convert.ToString(propertyValueCollection.Value) ?? string.Empty);
                    }
                }
            }
        }

        return returnDictionary;
    }

    /// <summary>
    /// Checks if a SID is historical (appears in another domain's sIDHistory attribute).
    /// This is the algorithmic approach from https://adsecurity.org/?p=4061
    /// </summary>
    /// <param name="sidString">The SID to check (as a string).</param>
    /// <param name="domain">The domain to search in.</param>
    /// <param name="newSid">Output parameter containing the current effective SID if this is a historical SID.</param>
    /// <param name="sourceDomainSid">Output parameter containing the historical SID's AccountDomainSid if this is a historical SID, used as the Target in permission entries.</param>
    /// <returns>True if this is a historical SID with mapping information, false otherwise.</returns>
    public static bool IsHistoricalSid(string sidString, string domain, out SecurityIdentifier? newSid, out string? sourceDomainSid)
    {
        newSid = null;
        sourceDomainSid = null;

        // Check cache first
        string domainUpper = domain.ToUpperInvariant();
        // The outer key is upper-cased here and is also case-insensitive, so "corp" and "CORP"
        // share one inner cache. Inner keys are compared ordinally, so SID strings that differ
        // only in case are cached separately.
        ConcurrentDictionary<string, (SecurityIdentifier NewSid, string SourceDomainSid)?> domainCache =
            _historicalSidCache.GetOrAdd(domainUpper, static _ => new ConcurrentDictionary<string, (SecurityIdentifier, string)?>(StringComparer.Ordinal));

        if (domainCache.TryGetValue(sidString, out (SecurityIdentifier NewSid, string SourceDomainSid)? cachedValue))
        {
            if (cachedValue == null)
            {
                return false; // Cached negative result
            }

            newSid = cachedValue.Value.NewSid;
            sourceDomainSid = cachedValue.Value.SourceDomainSid;

            return true;
        }

        // Convert SID string to SecurityIdentifier using pool
        if (!TryGetSidFromString(sidString, out SecurityIdentifier? searchSid) || searchSid == null)
        {
            // Unparseable strings are cached as negatives, so repeated calls with the same bad
            // input return false without hitting the directory.
            domainCache.TryAdd(sidString, null); // Cache negative result
            return false;
        }

        using DirectoryEntry domainEntry = DomainEntryFactory.CreateDomainEntry(domain);
        using DirectorySearcher searcher = DomainEntryFactory.CreateSearcher(domainEntry, 1000, false);
        searcher.PropertiesToLoad.AddRange(_historicalSidPropertiesToLoad);

        // Search for objects that have this SID in their sIDHistory attribute
        searcher.Filter = "(sIDHistory=" + ConvertSidToLdapQuery(searchSid) + ")";

        using SearchResultCollection searchResult = searcher.FindAll();
        if (searchResult.Count == 0)
        {
            // TryAdd never overwrites. If concurrent callers race, the first result stored for a
            // SID wins.
            domainCache.TryAdd(sidString, null); // Cache negative result
            return false; // This SID is NOT a duplicate (no other objects have it in sIDHistory)
        }

        SearchResult? user = null;
        foreach (SearchResult item in searchResult)
        {
            // Assigned before the test, so if every result is filtered out, the last one
            // enumerated is still used as the match.
            user = item;

            // Stop at the first result whose account name is not "krbtgt$".
            if (item.Properties.Contains("sAMAccountName") &&
                !item.Properties["sAMAccountName"].Contains("krbtgt$"))
            {
                break;
            }
        }

        // The null-conditional makes a null user compare as false. Indexing Properties for a
        // missing "objectSid" returns an empty collection, so Count is 0 rather than an exception.
        if (user?.Properties["objectSid"].Count > 0)
        {
            byte[]? objectSidBytes = (byte[])user.Properties["objectSid"][0];
            if (objectSidBytes != null)
            {
                newSid = SecurityIdentifierPool.GetOrAdd(objectSidBytes);

                // Extract the AccountDomainSid from the historical SID
                if (TryGetSidFromString(sidString, out SecurityIdentifier? historicalSid) && historicalSid != null)
                {
                    if (historicalSid.AccountDomainSid != null)
                    {
                        sourceDomainSid = historicalSid.AccountDomainSid.Value;
                    }
                }

                // Cache the positive result
                domainCache.TryAdd(
                    sidString,
                    (NewSid: newSid, SourceDomainSid: sourceDomainSid!));

                return true;
            }
        }

        // Cache negative result
        domainCache.TryAdd(sidString, null);

        return false;
    }

    /// <summary>
    /// Clears the historical SID cache.
    /// </summary>
    public static void ClearHistoricalSidCache()
    {
        // Drops every domain's entries, including cached negatives, so later lookups query the
        // directory again.
        _historicalSidCache.Clear();
    }

    /// <summary>
    /// Clears the historical SID cache for a specific domain.
    /// </summary>
    /// <param name="domain">The domain to clear cache for.</param>
    public static void ClearHistoricalSidCache(string domain)
    {
        if (string.IsNullOrEmpty(domain))
        {
            return;
        }

        string domainUpper = domain.ToUpperInvariant();
        // Normalised the same way as in IsHistoricalSid, so the removal hits the same key whatever
        // the case of the input.
        _historicalSidCache.TryRemove(domainUpper, out _);
    }

    /// <summary>
    /// Escapes forward-slash characters in a distinguished name for use in an ADsPath segment.
    /// RFC 4514 requires literal '/' inside a DN to be escaped when the DN is embedded directly
    /// in an LDAP:// ADSI path, because ADSI treats an unescaped '/' as a child-entry separator.
    /// This helper inserts the required backslash escape where needed.
    /// </summary>
    /// <param name="dn">The distinguished name to escape.</param>
    /// <returns>The DN with any un-escaped '/' characters prefixed with '\\'.</returns>
    public static string EscapeDnForAdsPath(string dn)
    {
        if (string.IsNullOrEmpty(dn) || !dn.Contains('/', StringComparison.Ordinal))
        {
            // Null input is normalised to an empty string, and DNs without any '/' are returned as
            // the same instance with no allocation.
            return dn ?? string.Empty;
        }

        StringBuilder sb = new(dn.Length + 8);
        int precedingBackslashCount = 0;
        foreach (char c in dn)
        {
            // A '/' counts as already escaped only when an odd number of backslashes come right
            // before it. For example, "a\/b" is left as it is, while "a\\/b" becomes "a\\\/b"
            // because the two backslashes escape each other.
            if (c == '/' && precedingBackslashCount % 2 == 0)
            {
                // Not already escaped — emit a single backslash before it
                sb.Append('\\');
            }

            sb.Append(c);
            // Any character other than a backslash resets the run, so only backslashes that are
            // directly next to the slash are counted.
            precedingBackslashCount = c == '\\' ? precedingBackslashCount + 1 : 0;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Builds a properly-escaped LDAP:// ADsPath from a distinguished name and an optional server.
    /// Applies EscapeDnForAdsPath to the DN portion so forward slashes are escaped per RFC 4514.
    /// </summary>
    /// <param name="dn">The distinguished name (e.g. CN=Users,DC=example,DC=com or CN=Foo/Bar:Baz,DC=example,DC=com).</param>
    /// <param name="server">Optional server or domain to prepend as LDAP://server/dn.</param>
    /// <returns>The fully-formed LDAP:// ADsPath string.</returns>
    public static string BuildLdapPath(string dn, string? server = null)
    {
        string escapedDn = EscapeDnForAdsPath(dn);
        return string.IsNullOrEmpty(server) ? $"LDAP://{escapedDn}" : $"LDAP://{server}/{escapedDn}";
    }

    /// <summary>
    /// Converts a SecurityIdentifier to an LDAP query format for searching.
    /// </summary>
    /// <param name="sid">The SID to convert.</param>
    /// <returns>LDAP query string for the SID.</returns>
    public static string ConvertSidToLdapQuery(SecurityIdentifier sid)
    {
        int length = sid.BinaryLength;
        byte[] sidBytes = new byte[length];
        sid.GetBinaryForm(sidBytes, 0);

        // The output is exactly three chars per byte, so the buffer is sized to length * 3 and
        // filled without resizing. A 28-byte SID gives 84 chars.
        return string.Create(length * 3, (sidBytes, length), static (span, state) =>
        {
            (byte[] bytes, int len) = state;
            int position = 0;

            for (int i = 0; i < len; i++)
            {
                byte b = bytes[i];
                span[position++] = '\\';
                span[position++] = ToHexDigit(b >> 4);
                span[position++] = ToHexDigit(b & 0x0F);
            }
        });
    }

    /// <summary>
    /// Converts a value (0-15) to its hex character representation.
    /// </summary>
    /// <param name="value">Value from 0 to 15.</param>
    /// <returns>Uppercase hex character ('0'-'9' or 'A'-'F').</returns>
    internal static char ToHexDigit(int value) =>
        value < 10 ? (char)('0' + value) : (char)('A' + (value - 10));

    /// <summary>
    /// Gets a string property value from a PropertyCollection.
    /// </summary>
    /// <param name="props">The property collection.</param>
    /// <param name="propertyName">The property name.</param>
    /// <returns>The property value or null if not found.</returns>
    public static string? GetStringPropertyFromCollection(PropertyCollection props, string propertyName)
    {
        if (props.Contains(propertyName) && props[propertyName].Count > 0)
        {
            // The first value may be null, which gives null, the same as a missing property. The
            // Result variant below would throw on a null first value.
            return props[propertyName][0]?.ToString();
        }

        return null;
    }

    /// <summary>
    /// Gets a string property value from a ResultPropertyCollection.
    /// </summary>
    /// <param name="props">The property collection.</param>
    /// <param name="propertyName">The property name.</param>
    /// <returns>The property value or null if not found.</returns>
    public static string? GetStringPropertyFromResult(ResultPropertyCollection props, string propertyName)
    {
        if (props.Contains(propertyName) && props[propertyName].Count > 0)
        {
            return props[propertyName][0].ToString();
        }

        return null;
    }

    /// <summary>
    /// Gets a DateTime property value from a PropertyCollection.
    /// </summary>
    /// <param name="props">The property collection.</param>
    /// <param name="propertyName">The property name.</param>
    /// <returns>The DateTime value or null if not found.</returns>
    public static DateTime? GetDateTimePropertyFromCollection(PropertyCollection props, string propertyName)
    {
        if (props.Contains(propertyName) && props[propertyName].Count > 0)
        {
            // Only values that are already DateTime are returned. FILETIME integers or strings
            // give null.
            object? value = props[propertyName][0];
            if (value is DateTime dt)
            {
                return dt;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets a DateTime property value from a ResultPropertyCollection.
    /// </summary>
    /// <param name="props">The property collection.</param>
    /// <param name="propertyName">The property name.</param>
    /// <returns>The DateTime value or null if not found.</returns>
    public static DateTime? GetDateTimePropertyFromResult(ResultPropertyCollection props, string propertyName)
    {
        if (props.Contains(propertyName) && props[propertyName].Count > 0)
        {
            object? value = props[propertyName][0];
            if (value is DateTime dt)
            {
                return dt;
            }
        }

        return null;
    }
}
