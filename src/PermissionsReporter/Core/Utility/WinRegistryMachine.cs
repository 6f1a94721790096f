using Microsoft.Win32;

namespace PermissionsReporter.Core.Utility;

/// <summary>
/// Reads values under HKEY_LOCAL_MACHINE, of this computer or of a named one.
/// </summary>
public static class WinRegistryMachine
{
    /// <summary>
    /// An empty computer name reads the local registry and an empty value name the key's default
    /// value. A missing key or value gives null.
    /// </summary>
    public static string GetString(string computerName, string keyPath, string valueName)
    {
        using RegistryKey root = string.IsNullOrEmpty(computerName)
            ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
            : RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, computerName);
        using RegistryKey key = root.OpenSubKey(keyPath);
        return key?.GetValue(valueName)?.ToString();
    }
}
