using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using PermissionsReporter.Core.Model;

namespace PermissionsReporter.Core.Utility
{
    public static partial class WindowsSecurity
    {
        private const int ErrorInsufficientBuffer = 122;

        /// <summary>
        /// Resolves a SID with LookupAccountSid on the given computer (the local one when empty).
        /// Well-known SIDs resolve the same everywhere, so they are looked up locally and cached once.
        /// Failed lookups are not cached; they return the default name, or the SID text, as an
        /// Unknown principal.
        /// </summary>
        private static SecurityPrincipalInfo GetPrincipalInfoCore(SecurityIdentifier sid, string sidString, string computer, string defaultName, bool isKnown)
        {
            string lookupComputer = isKnown || string.IsNullOrEmpty(computer) ? null : computer;
            var key = (sidString, lookupComputer ?? string.Empty);
            if (Sid2PrincipalInfoCache.TryGetValue(key, out var cached))
                return cached;

            byte[] sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);

            int nameLength = 256;
            int domainLength = 256;
            var name = new StringBuilder(nameLength);
            var domain = new StringBuilder(domainLength);
            bool found = WindowsApi.LookupAccountSid(lookupComputer, sidBytes, name, ref nameLength, domain, ref domainLength, out int use);
            if (!found && Marshal.GetLastWin32Error() == ErrorInsufficientBuffer)
            {
                name = new StringBuilder(nameLength);
                domain = new StringBuilder(domainLength);
                found = WindowsApi.LookupAccountSid(lookupComputer, sidBytes, name, ref nameLength, domain, ref domainLength, out use);
            }

            if (!found)
            {
                return new SecurityPrincipalInfo
                {
                    Sid = sid,
                    AccountName = string.IsNullOrEmpty(defaultName) ? sidString : defaultName,
                    Computer = computer ?? string.Empty,
                    Type = SecurityPrincipalInfo.SidType.Unknown
                };
            }

            string domainName = domain.ToString();
            var info = new SecurityPrincipalInfo
            {
                Sid = sid,
                AccountName = name.ToString(),
                Domain = domainName,
                Computer = lookupComputer ?? string.Empty,
                Type = (SecurityPrincipalInfo.SidType)use
            };
            return Sid2PrincipalInfoCache.GetOrAdd(key, info);
        }
    }
}
