using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.MaterialControls;
using Telerik.Windows.Data;
using static Telerik.Windows.Controls.Windows11Palette;
namespace Views;
/// <summary>
/// Singleton UI preferences exposing theme state, accent color selection, and font size options for reference by any UI component.
/// </summary>
public sealed class ThemeSettings : PermissionsReporter.Model.ObservableObject
{
    /// <summary>
    /// Field initializers run in order when the singleton is built, so the saved accent and
    /// dark-mode choice are read once, before any ApplyTheme call.
    /// </summary>
    private AccentColors accentColor = AppSettings.GetAccentColor();
    private bool isDark = ReadSystemDarkMode();
    public ThemeSettings() { }
    /// <summary>
    /// Lazy&lt;T&gt; defaults to thread-safe creation, so concurrent first reads of Instance still
    /// share one object.
    /// </summary>
    private static readonly Lazy<ThemeSettings> LazyInstance = new(() => new ThemeSettings());
    /// <summary>
    /// Singleton instance of <see cref="ThemeSettings"/>.
    /// </summary>
    public static ThemeSettings Instance => LazyInstance.Value;
    /// <summary>
    /// Gets or sets whether the dark theme is active.
    /// </summary>
    public bool IsDark
    {
        get => isDark;
        set
        {
            // Skipping unchanged values avoids rewriting the stored flag and reloading the whole
            // palette for a no-op set.
            if (value != isDark)
            {
                isDark = value;
                // Saved before applying, so the next ReadSystemDarkMode returns this choice
                // instead of the Windows setting.
                AppSettings.SetOptionalFlag(isDark);
                ApplyTheme();
            }
        }
    }
    /// <summary>
    /// Gets the success brush that matches the current light or dark theme.
    /// </summary>
    public SolidColorBrush SuccessBrush => IsDark ? ThemeBrushes.GetInstance().ResourceBrush2 : ThemeBrushes.GetInstance().ResourceBrush1;
    /// <summary>
    /// Gets the active small font size from the Telerik Windows 11 palette.
    /// </summary>
    public double FontSizeS => Palette.FontSizeS;
    /// <summary>
    /// Gets the active normal font size from the Telerik Windows 11 palette.
    /// </summary>
    public double FontSizeNormal => Palette.FontSize;
    /// <summary>
    /// Gets the active large font size from the Telerik Windows 11 palette.
    /// </summary>
    public double FontSizeL => Palette.FontSizeL;
    /// <summary>
    /// Gets the active extra-large font size from the Telerik Windows 11 palette.
    /// </summary>
    public double FontSizeXL => Palette.FontSizeXL;
    /// <summary>
    /// Gets the theme-fixed small icon size used for all row-action accessory icons.
    /// </summary>
    public double IconSizeS => 16;
    /// <summary>
    /// Gets the theme-fixed normal icon size used for page headers and chrome badges.
    /// </summary>
    public double IconSizeNormal => 20;
    /// <summary>
    /// Gets the theme-fixed large icon size used for primary action buttons.
    /// </summary>
    public double IconSizeL => 24;
    /// <summary>
    /// Gets the theme-fixed extra-large icon size used for splash screen branding.
    /// </summary>
    public double IconSizeXL => 32;
    /// <summary>
    /// Gets the theme-fixed extra-extra-large icon size used for empty-state panels.
    /// </summary>
    public double IconSizeXXL => 48;
    /// <summary>
    /// Gets the font size options wrapped in <see cref="EnumMemberViewModel"/> for comboboxes, ordered from small to largest.
    /// </summary>
    public List<EnumMemberViewModel> FontSizes => EnumDataSource.FromType<FontSize>().ToList();
    /// <summary>
    /// Gets the accent color options wrapped in <see cref="EnumMemberViewModel"/> for comboboxes, ordered from blue through orange.
    /// </summary>
    public List<EnumMemberViewModel> AccentColorOptions => EnumDataSource.FromType<AccentColors>().ToList();
    /// <summary>
    /// Predefined accent color options, each with a light-mode color and a dark-mode color.
    /// </summary>
    public enum AccentColors : byte
    {
        [LocalizedDescription("AccentColorBlue", typeof(EnumStrings))] Blue,
        [LocalizedDescription("AccentColorGreen", typeof(EnumStrings))] Green,
        [LocalizedDescription("AccentColorRed", typeof(EnumStrings))] Red,
        [LocalizedDescription("AccentColorPurple", typeof(EnumStrings))] Purple,
        [LocalizedDescription("AccentColorOrange", typeof(EnumStrings))] Orange,
    }
    /// <summary>
    /// Predefined font size options, each with derived small, large, and extra-large sizes.
    /// </summary>
    public enum FontSize
    {
        /// <summary>
        /// Small font sizes: the small size is 11, large is 14, extra-large is 16.
        /// </summary>
        [LocalizedDescription("FontSizeSmall", typeof(EnumStrings))] Small = 12,
        /// <summary>
        /// Normal font sizes: the small size is 12, large is 15, extra-large is 17.
        /// </summary>
        [LocalizedDescription("FontSizeNormal", typeof(EnumStrings))] Normal = 13,
        /// <summary>
        /// Large font sizes: the small size is 13, large is 16, extra-large is 18.
        /// </summary>
        [LocalizedDescription("FontSizeLarge", typeof(EnumStrings))] Large = 14,
        /// <summary>
        /// Larger font sizes: the small size is 14, large is 17, extra-large is 19.
        /// </summary>
        [LocalizedDescription("FontSizeLarger", typeof(EnumStrings))] Larger = 15,
        /// <summary>
        /// Largest font sizes: the small size is 15, large is 18, extra-large is 20.
        /// </summary>
        [LocalizedDescription("FontSizeLargest", typeof(EnumStrings))] Largest = 16,
    }
    /// <summary>
    /// Raised every time the theme is applied.
    /// </summary>
    public event ThemeChangedHandler ThemeChanged;
    /// <summary>
    /// Subscribers receive the dark-mode state the theme was just applied with.
    /// </summary>
    public delegate void ThemeChangedHandler(bool isDark);
    /// <summary>
    /// Updates the accent color and applies it to the Telerik palette.
    /// </summary>
    /// <param name="accentColor">The accent color to apply.</param>
    public void SetAccentColor(AccentColors accentColor)
    {
        // The field is updated before ApplyTheme, which reads it rather than the parameter.
        this.accentColor = accentColor;
        AppSettings.SetAccentColor(accentColor);
        ApplyTheme();
    }
    /// <summary>
    /// Applies the current theme, accent color, and compact sizing to the Telerik Windows 11 palette and notifies subscribers.
    /// </summary>
    public void ApplyTheme()
    {
        // Loading the preset resets the palette, so every override below must come after this call
        // or it is lost.
        Windows11Palette.LoadPreset(isDark ? ColorVariation.Dark : ColorVariation.Light);
        (Color lightColor, Color darkColor) = GetAccentColors(accentColor);
        Color accent = isDark ? darkColor : lightColor;
        Palette.AccentColor = accent;
        // The selected shade is the accent darkened by 24 per channel, e.g. (0,120,212) becomes
        // (0,96,188); Math.Max keeps a channel of 10 at 0 instead of wrapping round when cast to
        // byte.
        Palette.AccentSelectedColor = new Color
        {
            R = (byte)Math.Max(accent.R - 24, 0),
            G = (byte)Math.Max(accent.G - 24, 0),
            B = (byte)Math.Max(accent.B - 24, 0),
            A = 255
        };
        Windows11ThemeSizeHelper.Helper.IsInCompactMode = true;
        Palette.FocusThickness = new Thickness(0);
        // Text on accent-filled controls uses black on the dark accent and white on the light
        // accent.
        Palette.AccentControlForegroundColor = isDark ? Colors.Black : Colors.White;
        ThemeEffectsHelper.IsAcrylicEnabled = false;
        RefreshMainWindow();
        // Raised last, so handlers already see the updated palette values.
        ThemeChanged?.Invoke(IsDark);
    }
    /// <summary>
    /// Returns the light-mode and dark-mode colors of the given accent color.
    /// </summary>
    public (Color LightColor, Color DarkColor) GetAccentColors(AccentColors accentColor)
    {
        // An undefined enum value, e.g. a cast byte above Orange, throws here rather than picking
        // a colour.
        string lightHex = accentColor switch
        {
            AccentColors.Blue => ResourceStringLoader.GetString(401206704),
            AccentColors.Green => ResourceStringLoader.GetString(401206694),
            AccentColors.Red => ResourceStringLoader.GetString(401206676),
            AccentColors.Purple => ResourceStringLoader.GetString(401206682),
            AccentColors.Orange => ResourceStringLoader.GetString(401206664),
            _ => throw new ArgumentOutOfRangeException(ResourceStringLoader.GetString(401206398), accentColor, null)
        };
        string darkHex = accentColor switch
        {
            AccentColors.Blue => ResourceStringLoader.GetString(401206371),
            AccentColors.Green => ResourceStringLoader.GetString(401206353),
            AccentColors.Red => ResourceStringLoader.GetString(401206343),
            AccentColors.Purple => ResourceStringLoader.GetString(401206325),
            AccentColors.Orange => ResourceStringLoader.GetString(401206331),
            _ => throw new ArgumentOutOfRangeException(ResourceStringLoader.GetString(401206313), accentColor, null)
        };

        // A code that is not a colour ColorConverter can parse keeps the accent the palette preset
        // already has.
        var lightColor = ConvertColorCode(lightHex) ?? Palette.AccentColor;
        var darkColor = ConvertColorCode(darkHex) ?? Palette.AccentColor;
        return (lightColor, darkColor);
    }
    private static Color? ConvertColorCode(string code)
    {
        try
        {
            return (Color)ColorConverter.ConvertFromString(code);
        }
        catch (FormatException)
        {
            return null;
        }
    }
    /// <summary>
    /// Returns the saved dark-mode choice, or else whether the current user's Windows settings ask for a dark theme; true when neither can be read.
    /// </summary>
    public static bool ReadSystemDarkMode()
    {
        // Stays true when the registry key is missing or reading fails, so dark is the fallback.
        bool isDarkMode = true;
        try
        {
            bool? savedFlag = AppSettings.GetOptionalFlag();
            // A choice the user has saved always overrides the Windows setting.
            if (savedFlag is not null) return savedFlag.Value;
            // Disposed at the end of the try block, so the key handle is also released on
            // exceptions.
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ResourceStringLoader.GetString(401206290));
            if (key is not null)
                isDarkMode = (int)key.GetValue(ResourceStringLoader.GetString(401206495), 1) == 0;
        }
        catch (Exception) { }
        // Any failure above is swallowed, so this method never throws.
        return isDarkMode;
    }
    /// <summary>
    /// Re-applies every app-level merged resource dictionary to refresh dynamic resources, then updates the main window's layout on the dispatcher with <see cref="DispatcherPriority.Render"/>.
    /// </summary>
    public static void RefreshMainWindow()
    {
        using (new WaitCursorScope())
        {
            // A snapshot is needed because the loop below removes from and adds to the live
            // collection, which would break enumeration.
            var dictionaries = new List<ResourceDictionary>(
                Application.Current.Resources.MergedDictionaries);
            // Pausing dispatcher processing stops layout and render passes from running while a
            // dictionary is briefly missing.
            using (Application.Current.Dispatcher.DisableProcessing())
            {
                foreach (var dictionary in dictionaries)
                {
                    // Removing and re-adding the dictionary makes DynamicResource references look
                    // their values up again, picking up the new palette.
                    Application.Current.Resources.MergedDictionaries.Remove(dictionary);
                    Application.Current.Resources.MergedDictionaries.Add(dictionary);
                }
            }

            var window = Application.Current.MainWindow;
            if (window is not null)
                Application.Current.Dispatcher?.Invoke(() => window.UpdateLayout(), DispatcherPriority.Render);
        }
    }
    /// <summary>
    /// Applies the given font size and its derived small, large, and extra-large sizes to the Telerik Windows 11 palette.
    /// </summary>
    public void SetFontSize(FontSize fontSize)
    {
        // The other sizes are offsets from the chosen size, e.g. Normal (13) gives small 12, large
        // 15 and extra-large 17.
        Palette.FontSize = (double)fontSize;
        Palette.FontSizeS = (double)fontSize - 1;
        Palette.FontSizeL = (double)fontSize + 2;
        Palette.FontSizeXL = (double)fontSize + 4;
        // Runs after all four sizes are set, so nothing sees a partly updated set.
        RefreshMainWindow();
    }
}
public sealed partial class FilterRuleView : UserControl, IFilterRuleView
{
    public FilterRuleView() => InitializeComponent();
    /// <summary>
    /// Initializes the rule row and sets a <see cref="BasicPermissionFilter"/> over the given rule as its data context.
    /// </summary>
    /// <param name="baseRule">The filter rule the row edits.</param>
    public FilterRuleView(PermissionsReporter.Model.FilterRule baseRule) : this() => DataContext = new BasicPermissionFilter(baseRule);
}
