using System.Security.Cryptography;
using System.Text;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// Protects secrets stored in the settings file with the Windows data protection API, for the
/// current user.
/// </summary>
public static class CryptoHelper
{
    public static string EncryptString(string plainText)
    {
        if (string.IsNullOrEmpty(plainText))
            return string.Empty;

        byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(protectedBytes);
    }
}
