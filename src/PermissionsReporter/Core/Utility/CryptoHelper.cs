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

    /// <summary>
    /// Reverses EncryptString. Empty text, and text that is not a secret protected for this user
    /// (for example one copied from another account), give an empty string.
    /// </summary>
    public static string DecryptString(string encryptedText)
    {
        if (string.IsNullOrEmpty(encryptedText))
            return string.Empty;

        try
        {
            byte[] plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(encryptedText), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plainBytes);
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException)
        {
            return string.Empty;
        }
    }
}
