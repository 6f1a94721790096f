/*
 * Chooses the UI culture at startup. A non-empty saved setting is tried first, then a language
 * code that the installer left in the registry, and then the OS UI culture matched against the
 * supported languages. When nothing matches, en-US is used.
 */
using System.Globalization;
using System.Linq;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;

namespace PermissionsReporter.Core.Localization;

public static class LanguageProvider
{
    /// <summary>
    /// Maps display names to culture names. The values form the supported set
    /// FindBestMatchingCulture searches in this order.
    /// </summary>
    public static readonly Dictionary<string, string> LanguageToCultureMap = new()
    {
        { "English", "en-US" },
        { "Deutsch", "de-DE" },
        { "русский", "ru-RU" },
        { "Українська", "uk-UA" },
        { "Español", "es-ES" },
        { "Português Brasileiro", "pt-BR" },
        { "简体中文", "zh-CN" }
    };

    public static string? GetInstallerSelectedLanguageCulture()
    {
        const string regKey = @"Software\Permissions Reporter";

        // Reads the key's default value; a missing or non-numeric value yields null.
        if (int.TryParse(WinRegistryMachine.GetString(string.Empty, regKey, string.Empty), out var languageCode))
            return GetCultureString(languageCode);

        return null;
    }

    /// <summary>
    /// Translates a numeric language code into a culture name, e.g. 1031 becomes "de-DE". Unlisted
    /// codes give null, and listed ones may fall outside LanguageToCultureMap, such as 1036 to
    /// "fr-FR".
    /// </summary>
    public static string? GetCultureString(int languageCode)
    {
        return languageCode switch
        {
            1052 => "sq-AL",
            1025 => "ar-SA",
            1026 => "bg-BG",
            1027 => "ca-ES",
            2052 => "zh-CN",
            1028 => "zh-TW",
            1050 => "hr-HR",
            1029 => "cs-CZ",
            1030 => "da-DK",
            1043 => "nl-NL",
            1033 => "en-US",
            1065 => "et-EE",
            1035 => "fi-FI",
            1036 => "fr-FR",
            1031 => "de-DE",
            1032 => "el-GR",
            1037 => "he-IL",
            1038 => "hu-HU",
            1039 => "is-IS",
            1057 => "id-ID",
            1040 => "it-IT",
            1041 => "ja-JP",
            1087 => "kk-KZ",
            1042 => "ko-KR",
            1044 => "nb-NO",
            2068 => "nn-NO",
            1045 => "pl-PL",
            2070 => "pt-PT",
            1049 => "ru-RU",
            3098 => "sr-Cyrl-RS",
            2074 => "sr-Latn-RS",
            1051 => "sk-SK",
            1060 => "sl-SI",
            3082 => "es-ES",
            1053 => "sv-SE",
            1055 => "tr-TR",
            1058 => "uk-UA",
            1077 => "vi-VN",
            _ => null
        };
    }

    /// <summary>
    /// An exact name match wins, otherwise the first supported culture with the same two-letter
    /// language. Examples: de-AT becomes de-DE, pt-PT becomes pt-BR, and ja-JP falls back to en-US.
    /// </summary>
    public static string FindBestMatchingCulture()
    {
        var currentCulture = CultureInfo.CurrentUICulture;

        if (LanguageToCultureMap.ContainsValue(currentCulture.Name))
            return currentCulture.Name;

        var baseLanguageCode = currentCulture.TwoLetterISOLanguageName;

        return LanguageToCultureMap.Values
                   .FirstOrDefault(c => CultureInfo.GetCultureInfo(c).TwoLetterISOLanguageName == baseLanguageCode) ??
               "en-US";
    }

    /// <summary>
    /// An empty saved language counts as unset.
    /// </summary>
    public static string ResolveStartupCulture()
    {
        var settingsLanguage = GlobalSettings.Instance.Language;
        if (!string.IsNullOrEmpty(settingsLanguage))
            return settingsLanguage;

        var installerCulture = GetInstallerSelectedLanguageCulture();
        if (installerCulture is not null)
            return installerCulture;

        return FindBestMatchingCulture();
    }
}
