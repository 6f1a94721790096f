/*
 * Reads and writes the application's persistent settings through RegistrySettings, each accessor
 * pairing a setting name fetched from ResourceStringLoader with a typed default that is returned
 * when nothing is stored. Strings and ints go under one container name, while booleans go under a
 * second one as 0 or 1, so a flag and a text setting with the same name do not collide. Every
 * write goes through LanguageUtils.IgnoreErrors but no read does. Window placements are stored
 * separately as raw struct bytes under a third container name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using PermissionsReporter.Utility;
using Views;

public static class AppSettings
{
    public static string GetPrimaryText()
    {
        // An empty string is the default, so callers cannot tell a missing value from one that was
        // saved empty.
        return GetStringValue(ResourceStringLoader.GetString(401124916), string.Empty);
    }
    public static void SetPrimaryText(string value)
    {
        SetStringValue(ResourceStringLoader.GetString(401124916), value);
    }

    public static int GetPrimaryNumber()
    {
        return GetIntValue(ResourceStringLoader.GetString(401124906), 0);
    }
    public static void SetPrimaryNumber(int value)
    {
        SetIntValue(ResourceStringLoader.GetString(401124906), value);
    }

    public static string GetSecondaryText()
    {
        return GetStringValue(ResourceStringLoader.GetString(401124872), string.Empty);
    }
    public static void SetSecondaryText(string value)
    {
        SetStringValue(ResourceStringLoader.GetString(401124872), value);
    }

    public static string GetMachineName()
    {
        // Falls back to the current machine's name when no value has been saved, so the first read
        // gives a usable host.
        return GetStringValue(ResourceStringLoader.GetString(401125100), Environment.MachineName);
    }
    public static void SetMachineName(string value)
    {
        SetStringValue(ResourceStringLoader.GetString(401125100), value);
    }

    public static int GetSecondaryNumber()
    {
        // Uses -1 rather than 0 as the default, which lets callers tell "never set" apart from a
        // stored zero.
        return GetIntValue(ResourceStringLoader.GetString(401125058), -1);
    }
    public static void SetSecondaryNumber(int value)
    {
        SetIntValue(ResourceStringLoader.GetString(401125058), value);
    }

    public static string GetUserDomainName()
    {
        // Defaults to the current user's domain, in the same way GetMachineName defaults to the
        // machine name.
        return GetStringValue(ResourceStringLoader.GetString(401125033), Environment.UserDomainName);
    }
    public static void SetUserDomainName(string value)
    {
        SetStringValue(ResourceStringLoader.GetString(401125033), value);
    }

    public static string GetTertiaryText()
    {
        return GetStringValue(ResourceStringLoader.GetString(401125007), string.Empty);
    }
    public static void SetTertiaryText(string value)
    {
        SetStringValue(ResourceStringLoader.GetString(401125007), value);
    }

    /// <summary>
    /// Lets callers use their own setting name, stored in the same container as the other string
    /// settings.
    /// </summary>
    public static string GetTextForKey(string settingName)
    {
        return GetStringValue(settingName, string.Empty);
    }
    public static void SetTextForKey(string settingName, string value)
    {
        SetStringValue(settingName, value);
    }

    public static string GetQuaternaryText()
    {
        return GetStringValue(ResourceStringLoader.GetString(401124709), string.Empty);
    }
    public static void SetQuaternaryText(string value)
    {
        SetStringValue(ResourceStringLoader.GetString(401124709), value);
    }

    public static string GetQuinaryText()
    {
        return GetStringValue(ResourceStringLoader.GetString(401124700), string.Empty);
    }
    public static void SetQuinaryText(string value)
    {
        SetStringValue(ResourceStringLoader.GetString(401124700), value);
    }

    public static bool GetEnabledFlag()
    {
        return GetBoolValue(ResourceStringLoader.GetString(401124657), false);
    }
    public static void SetEnabledFlag(bool value)
    {
        SetBoolValue(ResourceStringLoader.GetString(401124657), value);
    }

    public static bool GetOtherFlag()
    {
        return GetBoolValue(ResourceStringLoader.GetString(401124626), false);
    }
    public static void SetOtherFlag(bool value)
    {
        SetBoolValue(ResourceStringLoader.GetString(401124626), value);
    }

    public static List<string> GetNonEmptyEntries()
    {
        // Null or empty strings in the stored list are dropped on read, so a stored list of "a",
        // "", "b" comes back as "a", "b".
        return RegistrySettings.LoadStringList(ResourceStringLoader.GetString(401124970), ResourceStringLoader.GetString(401124856)).Where(x => !string.IsNullOrEmpty(x)).ToList();
    }
    public static void SetDistinctEntries(List<string> directories)
    {
        // Duplicates are removed before saving and first occurrences keep their order, so "a",
        // "a", "b" is stored as "a", "b".
        RegistrySettings.SaveStringList(ResourceStringLoader.GetString(401124970), ResourceStringLoader.GetString(401124856), directories.Distinct().ToList());
    }

    public static bool GetDefaultTrueFlag()
    {
        return GetBoolValue(ResourceStringLoader.GetString(401124842), true);
    }
    public static void SetDefaultTrueFlag(bool value)
    {
        SetBoolValue(ResourceStringLoader.GetString(401124842), value);
    }

    public static bool GetSecondDefaultTrueFlag()
    {
        return GetBoolValue(ResourceStringLoader.GetString(401124797), true);
    }
    public static void SetSecondDefaultTrueFlag(bool value)
    {
        SetBoolValue(ResourceStringLoader.GetString(401124797), value);
    }

    public static bool GetThirdDefaultTrueFlag()
    {
        return GetBoolValue(ResourceStringLoader.GetString(401124739), true);
    }
    public static void SetThirdDefaultTrueFlag(bool value)
    {
        SetBoolValue(ResourceStringLoader.GetString(401124739), value);
    }

    /// <summary>
    /// Gets or sets whether the post-scan filter rules will be cleared when the filter window into the data closes
    /// </summary>
    public static bool ClearPostScanFilterWhenEditorCloses
    {
        // Defaults to true, so the filter rules are cleared unless the user has turned this off.
        get => GetBoolValue(ResourceStringLoader.GetString(401124455), true);
        set => SetBoolValue(ResourceStringLoader.GetString(401124455), value);
    }

    /// <summary>
    /// Gets or sets whether the post-scan filter window will be on-top
    /// </summary>
    public static bool KeepFilterWindowOnTop
    {
        get => GetBoolValue(ResourceStringLoader.GetString(401124425), true);
        set => SetBoolValue(ResourceStringLoader.GetString(401124425), value);
    }

    public static bool GetFourthDefaultTrueFlag()
    {
        return GetBoolValue(ResourceStringLoader.GetString(401124397), true);
    }
    public static void SetFourthDefaultTrueFlag(bool value)
    {
        SetBoolValue(ResourceStringLoader.GetString(401124397), value);
    }

    /// <summary>
    /// Gets or sets whether to show folder icons
    /// </summary>
    public static bool ShowFolderIconKey
    {
        get => GetBoolValue(ResourceStringLoader.GetString(401124366), true);
        set => SetBoolValue(ResourceStringLoader.GetString(401124366), value);
    }

    public static ThemeSettings.AccentColors GetAccentColor()
    {
        // The stored int is cut to its low byte before the enum cast, so a stored 300 reads back
        // as 44.
        int colorValue = GetIntValue(ResourceStringLoader.GetString(401124582), 0);
        return (ThemeSettings.AccentColors)(byte)colorValue;
    }
    public static void SetAccentColor(ThemeSettings.AccentColors color)
    {
        // Narrowed to a byte before saving, matching the byte cast in GetAccentColor.
        SetIntValue(ResourceStringLoader.GetString(401124582), (byte)color);
    }


    public static bool? GetOptionalFlag()
    {
        // A stored -1, or no stored value at all, gives null; 1 gives true and any other value,
        // such as 0 or 2, gives false.
        var value = GetIntValue(ResourceStringLoader.GetString(401124551), -1);
        if (value == -1) return null;

        return value == 1 ? true : false;
    }
    public static void SetOptionalFlag(bool? value)
    {
        // Null and false both store 0; only true stores 1.
        var valueToSet = value == true ? 1 : 0;
        SetIntValue(ResourceStringLoader.GetString(401124551), valueToSet);
    }
    public static ThemeSettings.FontSize GetFontSize()
    {
        // Defaults to 13 when unset, cast straight to the enum without a range check.
        int fontSize = GetIntValue(ResourceStringLoader.GetString(401124541), 13);
        return (ThemeSettings.FontSize)fontSize;
    }
    public static void SetFontSize(ThemeSettings.FontSize fontSize)
    {
        SetIntValue(ResourceStringLoader.GetString(401124541), (int)fontSize);
    }

    public static void SetWindowPlacement(string settingName, Windowplacement placement)
    {
        // The struct is copied into unmanaged memory and then into a byte array, because
        // RegistrySettings stores window placements as raw bytes.
        int size = Marshal.SizeOf(placement);
        byte[] arr = new byte[size];
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(placement, ptr, true);
            Marshal.Copy(ptr, arr, 0, size);
            RegistrySettings.WriteBytes(ResourceStringLoader.GetString(401124497), settingName, arr);
        }
        finally
        {
            // Freed in finally so the unmanaged buffer is released even if marshaling or the write
            // throws.
            Marshal.FreeHGlobal(ptr);
        }
    }

    public static Windowplacement? GetWindowPlacement(string settingName)
    {
        byte[] arr = RegistrySettings.ReadBytes(ResourceStringLoader.GetString(401124497), settingName);
        if (arr != null && arr.Length > 0)
        {
            int size = Marshal.SizeOf<Windowplacement>();
            // Bytes are used only when their length matches the struct's marshaled size, so a
            // missing, empty or differently sized value yields null instead of a misread struct.
            if (size == arr.Length)
            {
                IntPtr ptr = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.Copy(arr, 0, ptr, size);
                    return Marshal.PtrToStructure<Windowplacement>(ptr);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }
        return null;
    }

    #region Generic Helpers

    /// <summary>
    /// Shared by all string accessors, and it reads from the same container name as GetIntValue.
    /// </summary>
    private static string GetStringValue(string settingName, string defaultValue)
    {
        return RegistrySettings.ReadString(ResourceStringLoader.GetString(401124970), settingName, defaultValue);
    }
    private static void SetStringValue(string settingName, string value)
    {
        // Writes go through IgnoreErrors, while the matching reads are not wrapped.
        PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => RegistrySettings.WriteString(ResourceStringLoader.GetString(401124970), settingName, value));
    }

    private static int GetIntValue(string settingName, int defaultValue)
    {
        return RegistrySettings.ReadInt(ResourceStringLoader.GetString(401124970), settingName, defaultValue);
    }
    private static void SetIntValue(string settingName, int value)
    {
        PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => RegistrySettings.WriteInt(ResourceStringLoader.GetString(401124970), settingName, value));
    }

    private static bool GetBoolValue(string settingName, bool defaultValue)
    {
        // Passes the default as 1 or 0 and treats only a result of exactly 1 as true, so a stored
        // 2 reads as false.
        return RegistrySettings.ReadInt(ResourceStringLoader.GetString(401124935), settingName, defaultValue ? 1 : 0) == 1;
    }
    private static void SetBoolValue(string settingName, bool value)
    {
        PermissionsReporter.Core.Utility.LanguageUtils.IgnoreErrors(() => RegistrySettings.WriteInt(ResourceStringLoader.GetString(401124935), settingName, value ? 1 : 0));
    }

    #endregion
}
