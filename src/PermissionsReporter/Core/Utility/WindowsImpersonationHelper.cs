using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// Logs on another account and runs work under its identity (scan as another account).
/// </summary>
public static class WindowsImpersonationHelper
{
    private const int LogonInteractive = 2;
    private const int LogonNewCredentials = 9;
    private const int ProviderDefault = 0;
    private const int ProviderWinNt50 = 3;

    [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType,
        int dwLogonProvider, out SafeAccessTokenHandle phToken);

    /// <summary>
    /// Logs the account on and returns its token; throws a Win32Exception when the logon fails.
    /// With <paramref name="newCredentials"/> the credentials are used for network access only
    /// and the local identity stays the caller's.
    /// </summary>
    public static SafeAccessTokenHandle GetLogonUserToken(string domain, string user, string password, bool newCredentials)
    {
        bool ok = newCredentials
            ? LogonUser(user, domain, password, LogonNewCredentials, ProviderWinNt50, out SafeAccessTokenHandle token)
            : LogonUser(user, domain, password, LogonInteractive, ProviderDefault, out token);
        if (!ok)
        {
            int error = Marshal.GetLastWin32Error();
            token.Dispose();
            throw new Win32Exception(error);
        }

        return token;
    }

    /// <summary>
    /// Runs <paramref name="action"/> on this thread as the given account.
    /// </summary>
    public static void RunImpersonated(string domain, string user, string password, bool newCredentials, Action action)
    {
        using SafeAccessTokenHandle token = GetLogonUserToken(domain, user, password, newCredentials);
        WindowsIdentity.RunImpersonated(token, action);
    }
}
