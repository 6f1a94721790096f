/*
 * Connects to and disconnects from remote UNC shares through the Windows networking API in
 * Mpr.dll. ConnectToRemote puts the share path in a disk-type NetResource and passes the
 * credentials to WNetUseConnection, returning the Win32 status through errorCode. DisconnectRemote
 * is an extension on the share string and cancels that connection.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PermissionsReporter.Core.Utility
{
    public static class WindowsNetworking
    {
        [DllImport("Mpr.dll", EntryPoint = "WNetUseConnectionW", CharSet = CharSet.Unicode), SuppressUnmanagedCodeSecurity]
        private static extern int WNetUseConnection(IntPtr hwndOwner, NetResource netResource, string password, string userId, int flags, string accessName, string bufferSize, string result);
        
        [DllImport("Mpr.dll", EntryPoint = "WNetCancelConnection2W", CharSet = CharSet.Unicode), SuppressUnmanagedCodeSecurity]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);
        
        /// <summary>
        /// The field order matches the native NETRESOURCE structure, so sequential layout with
        /// Unicode strings lets it marshal directly; reordering the fields would break the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private sealed class NetResource
        {
            public int Scope;

            public int ResourceType;

            public int DisplayType;

            public int Usage;

            public string LocalName = string.Empty;

            public string RemoteName = string.Empty;

            public string Comment = string.Empty;

            public string Provider = string.Empty;
        }


        public static bool ConnectToRemote(string remoteUNC, string username, string password, out int errorCode)
        {
            NetResource netResource = new NetResource
            {
                ResourceType = 1,
                RemoteName = remoteUNC
            };
            // Zero means success; any other value is a Win32 error code left for the caller to
            // interpret.
            errorCode = WNetUseConnection(IntPtr.Zero, netResource, password, username, 0, null, null, null);
            return errorCode == 0;
        }

        public static bool DisconnectRemote(this string remoteUNC)
        {
            // Flag 1 also drops the connection from the user profile; with force false the call
            // fails instead of closing connections that have open files.
            return WNetCancelConnection2(remoteUNC, 1, false) == 0;
        }
    }
}
