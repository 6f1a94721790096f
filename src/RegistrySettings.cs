/*
 * Reads and writes per-user registry data under a key built once from resource text, the company
 * name and the application name. Strings, integers and byte arrays are named values directly under
 * the section key. A string list lives in its own subkey, section plus name, with one value per
 * item. Reads swallow exceptions and fall back to a default, null or the items gathered so far,
 * while writes let exceptions propagate.
 */
using Microsoft.Win32;
using PermissionsReporter.CoreStd.Utility;
public static class RegistrySettings {
    private static readonly string keyPrefix;
    static RegistrySettings() {
        // The same resource text follows both the company name and the application name, and later
        // joins section and name in list paths.
        keyPrefix = ResourceStringLoader.GetString(401195717) + GlobalStrings.CompanyName + ResourceStringLoader.GetString(401142113) + GlobalStrings.ApplicationName + ResourceStringLoader.GetString(401142113);
    }
    public static void SaveStringList(string section, string name, List<string> values) {
        // An empty section, name or list returns before anything is deleted, so saving an empty
        // list leaves any earlier stored list in place.
        if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(name) || values.Count == 0) {
            return;
        }
        string path = keyPrefix + section + ResourceStringLoader.GetString(401142113) + name;
        // Deleting the subkey first removes values left over from a longer earlier list. Passing
        // false means a missing key is not an error.
        Registry.CurrentUser.DeleteSubKeyTree(path, false);
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path)) {
            int index = 0;
            foreach (string value in values) {
                // Each value name is the list name, resource text and a zero-based index, so the
                // third item gets index 2.
                key.SetValue($"{name}{ResourceStringLoader.GetString(401142121)}{index++}", value, RegistryValueKind.String);
            }
        }
    }
    public static List<string> LoadStringList(string section, string name) {
        if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(name)) {
            return [];
        }
        List<string> result = [];
        try {
            string path = keyPrefix + section + ResourceStringLoader.GetString(401142113) + name;
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(path)) {
                if (key != null) {
                    foreach (string valueName in key.GetValueNames()) {
                        // The cast throws for a non-string value. The outer catch then ends the
                        // loop and returns the items gathered so far, in the order GetValueNames
                        // lists them.
                        string? value = (string?)key.GetValue(valueName);
                        if (value != null) {
                            result.Add(value);
                        }
                    }
                }
            }
        } catch {
        }
        return result;
    }
    public static string ReadString(string section, string name, string defaultValue) {
        if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(name)) {
            return defaultValue;
        }
        try {
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(keyPrefix + section)) {
                // A missing key, a missing value or a non-string value all yield defaultValue.
                return key?.GetValue(name, defaultValue) as string ?? defaultValue;
            }
        } catch {
            return defaultValue;
        }
    }
    public static void WriteString(string section, string name, string value) {
        if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(name)) {
            return;
        }
        // CreateSubKey opens the key, or creates it with any missing parents, before the value is
        // set.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPrefix + section)) {
            key.SetValue(name, value, RegistryValueKind.String);
        }
    }
    public static int ReadInt(string section, string name, int defaultValue) {
        if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(name)) {
            return defaultValue;
        }
        try {
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(keyPrefix + section)) {
                if (key != null) {
                    // Only a value read back as an int counts. A string-typed value, for example,
                    // falls back to defaultValue.
                    return key.GetValue(name, defaultValue) is int value ? value : defaultValue;
                }
            }
        } catch {
        }
        return defaultValue;
    }
    public static void WriteInt(string section, string name, int value) {
        if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(name)) {
            return;
        }
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPrefix + section)) {
            // Stored as a DWORD so that ReadInt reads it back as an int.
            key.SetValue(name, value, RegistryValueKind.DWord);
        }
    }
    public static void WriteBytes(string section, string name, byte[] value) {
        if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(name)) {
            return;
        }
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPrefix + section)) {
            key.SetValue(name, value, RegistryValueKind.Binary);
        }
    }
    public static byte[]? ReadBytes(string section, string name) {
        if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(name)) {
            return null;
        }
        try {
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(keyPrefix + section)) {
                // Returns null when the key or value is missing or the value is not a byte array.
                return key?.GetValue(name) as byte[];
            }
        } catch {
            return null;
        }
    }
}
