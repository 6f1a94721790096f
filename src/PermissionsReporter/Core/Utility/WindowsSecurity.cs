/*
 * Enables named privileges on the current process token and resolves security identifiers to
 * account information. SetPriv is the shared path for the three privilege helpers, each of which
 * passes it a name from StringTable. SID lookups go through SecurityIdentifierPool and a
 * well-known check before GetPrincipalInfoCore. A thread-safe static cache keyed by SID and
 * computer is declared here.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;
using System.Collections.Concurrent;
using PermissionsReporter.Core.ActiveDirectory;
using PermissionsReporter.Core.Model;
using SearchOption = System.IO.SearchOption;

namespace PermissionsReporter.Core.Utility
{
    public static partial class WindowsSecurity
    {
        /// <summary>
        /// Keyed per computer as well as per SID, so a result for one machine is not reused for
        /// another.
        /// </summary>
        private static readonly ConcurrentDictionary<(string sid, string computer), SecurityPrincipalInfo> Sid2PrincipalInfoCache = new();

        public static bool SetPriv(string privName)
        {
            nint tokenHandle = 0;
            // 0x28 requests TOKEN_ADJUST_PRIVILEGES plus TOKEN_QUERY, the access
            // AdjustTokenPrivileges needs.
            if (!WindowsApi.OpenProcessToken(WindowsApi.GetCurrentProcess(), 0x28, ref tokenHandle))
                return false;
            try
            {
                WindowsApi.TokPriv1Luid newst;
                newst.Count = 1;
                newst.Luid = 0L;
                // Attr 2 is SE_PRIVILEGE_ENABLED; with Count 1, only this privilege is changed.
                newst.Attr = 2;
                if (!(WindowsApi.LookupPrivilegeValue(null, privName, ref newst.Luid) && WindowsApi.AdjustTokenPrivileges(tokenHandle, false, ref newst, 0, 0, 0)))
                    return false;
                // AdjustTokenPrivileges returns success even when the token does not hold the
                // privilege, and reports ERROR_NOT_ALL_ASSIGNED (1300) through the last error, so
                // this check is what catches that case.
                return !(Marshal.GetLastWin32Error() == 1300);
            }
            finally
            {
                // Runs on every path after the token opened, including the early false return.
                WindowsApi.CloseHandle(tokenHandle);
            }
        }

        public static bool SetBackupPriv()
        {
            return SetPriv(StringTable.ayd(1804630453));
        }

        public static bool SetRestorePriv()
        {
            return SetPriv(StringTable.ayd(1804630445));
        }

        public static bool SetSecurityPriv()
        {
            return SetPriv(StringTable.ayd(1804630406));
        }

        public static string SidToAccountName(SecurityIdentifier sid, string computerName, string defaultName = null)
        {
            // Its callers take "DOMAIN\name"; the looked-up info holds the bare name and the domain apart.
            SecurityPrincipalInfo info = GetPrincipalInfoFromSid(sid, computerName, defaultName);
            return string.IsNullOrEmpty(info.Domain) ? info.AccountName : info.Domain + "\\" + info.AccountName;
        }

        public static SecurityPrincipalInfo GetPrincipalInfoFromSid(SecurityIdentifier sid, string computer, string defaultName = null)
        {
            if (sid == null)
                throw new ArgumentException(StringTable.ayd(1804630496));

            // Passes the pooled instance and its string form on, which matches what
            // GetPrincipalInfoFromPooledSid expects its callers to supply.
            var (pooledSid, sidString, _) = SecurityIdentifierPool.GetOrAddWithKey(sid);
            return GetPrincipalInfoCore(pooledSid, sidString, computer, defaultName, WellKnownSidHelper.IsSidWellKnown(pooledSid));
        }

        public static SecurityPrincipalInfo GetPrincipalInfoFromPooledSid(SecurityIdentifier sid, string sidString, string computer, string defaultName = null)
        {
            ArgumentNullException.ThrowIfNull(sid, StringTable.ayd(1804630482));
            // The caller supplies an already pooled SID and string, so only the well-known flag is
            // computed here.
            var isKnown = WellKnownSidHelper.IsSidWellKnown(sid);
            return GetPrincipalInfoCore(sid, sidString, computer, defaultName, isKnown);
        }
    }
}
