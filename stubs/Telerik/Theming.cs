// Stand-in for Telerik UI for WPF theming (Telerik.Windows.Controls.StyleManager, Windows8Palette, Windows11Palette
// with its ColorVariation, Windows11ThemeSizeHelper; Telerik.Windows.Controls.MaterialControls.ThemeEffectsHelper):
// the attached Theme setting and palettes holding the colours, sizes and fonts the program reads and writes.
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Attached theme setting of a control (the XAML binds it per control).
    /// </summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached(
            "Theme", typeof(object), typeof(StyleManager), new PropertyMetadata(null));

        public static object GetTheme(DependencyObject element)
        {
            return element.GetValue(ThemeProperty);
        }

        public static void SetTheme(DependencyObject element, object value)
        {
            element.SetValue(ThemeProperty, value);
        }
    }

    /// <summary>
    /// Colours, opacity, font sizes and fonts of the Windows 8 theme; <see cref="Palette"/> is the instance in use.
    /// </summary>
    public sealed class Windows8Palette
    {
        public static Windows8Palette Palette { get; } = new Windows8Palette();

        public Color MainColor { get; set; } = Color.FromRgb(0xFF, 0xFF, 0xFF);

        public Color BasicColor { get; set; } = Color.FromRgb(0xD6, 0xD4, 0xD4);

        public Color MarkerColor { get; set; } = Color.FromRgb(0x00, 0x00, 0x00);

        public Color StrongColor { get; set; } = Color.FromRgb(0x76, 0x76, 0x76);

        public Color ValidationColor { get; set; } = Color.FromRgb(0xE5, 0x14, 0x00);

        public Color AccentColor { get; set; } = Color.FromRgb(0x1B, 0xA1, 0xE2);

        public double DisabledOpacity { get; set; } = 0.3;

        public double FontSizeXS { get; set; } = 10;

        public double FontSizeS { get; set; } = 11;

        public double FontSize { get; set; } = 12;

        public double FontSizeL { get; set; } = 14;

        public double FontSizeXL { get; set; } = 16;

        public double FontSizeXXL { get; set; } = 19;

        public double FontSizeXXXL { get; set; } = 28;

        public FontFamily FontFamily { get; set; } = new FontFamily("Segoe UI");

        public FontFamily FontFamilyStrong { get; set; } = new FontFamily("Segoe UI Semibold");
    }

    /// <summary>
    /// Colours, focus thickness and font sizes of the Windows 11 theme; <see cref="Palette"/> is the instance in
    /// use and <see cref="LoadPreset"/> puts back the light or dark colours. The theme's brushes in the
    /// application resources follow the preset and the accent.
    /// </summary>
    public sealed class Windows11Palette
    {
        /// <summary>
        /// The theme's brush resources that follow the light or dark preset: key, light colour, dark colour.
        /// </summary>
        private static readonly (string Key, Color Light, Color Dark)[] PresetBrushes =
        {
            ("StateSuccessColorBrush", Color.FromRgb(0x10, 0x7C, 0x10), Color.FromRgb(0x6C, 0xCB, 0x5F)),
            ("StateWarningColorBrush", Color.FromRgb(0xBC, 0x4B, 0x09), Color.FromRgb(0xFC, 0xE1, 0x00)),
            ("BackgroundSecondaryColorBrush", Color.FromRgb(0xF3, 0xF3, 0xF3), Color.FromRgb(0x20, 0x20, 0x20)),
            ("BackgroundTertiaryColorBrush", Color.FromRgb(0xEB, 0xEB, 0xEB), Color.FromRgb(0x2C, 0x2C, 0x2C)),
            ("TextContentPrimaryColorBrush", Color.FromRgb(0x1B, 0x1B, 0x1B), Color.FromRgb(0xFF, 0xFF, 0xFF)),
            ("TextContentSecondaryColorBrush", Color.FromRgb(0x5D, 0x5D, 0x5D), Color.FromRgb(0xC5, 0xC5, 0xC5)),
            ("TextContentTertiaryColorBrush", Color.FromRgb(0x8A, 0x8A, 0x8A), Color.FromRgb(0x9E, 0x9E, 0x9E)),
            ("TextContentElevatedColorBrush", Color.FromRgb(0x00, 0x00, 0x00), Color.FromRgb(0xFF, 0xFF, 0xFF)),
            ("TextContentInverseColorBrush", Color.FromRgb(0xFF, 0xFF, 0xFF), Color.FromRgb(0x00, 0x00, 0x00)),
        };

        private Color accentColor;

        private Color accentSelectedColor;

        private Windows11Palette()
        {
            ApplyColors(ColorVariation.Light);
        }

        /// <summary>
        /// Light or dark colour set.
        /// </summary>
        public enum ColorVariation
        {
            Light,
            Dark,
        }

        public static Windows11Palette Palette { get; } = new Windows11Palette();

        public Color AccentColor
        {
            get => accentColor;
            set
            {
                accentColor = value;
                PublishBrush("AccentSecondaryColorBrush", value);
            }
        }

        public Color AccentSelectedColor
        {
            get => accentSelectedColor;
            set
            {
                accentSelectedColor = value;
                PublishBrush("AccentTertiaryColorBrush", value);
            }
        }

        public Color AccentControlForegroundColor { get; set; }

        public Color PrimaryForegroundColor { get; set; }

        public Color TertiaryForegroundColor { get; set; }

        public Color ValidationColor { get; set; }

        public Thickness FocusThickness { get; set; }

        public double FontSizeS { get; set; } = 12;

        public double FontSize { get; set; } = 14;

        public double FontSizeL { get; set; } = 18;

        public double FontSizeXL { get; set; } = 20;

        /// <summary>
        /// Resets the colours and focus thickness of <see cref="Palette"/> to the light or dark set; font sizes are
        /// kept.
        /// </summary>
        public static void LoadPreset(ColorVariation variation)
        {
            Palette.ApplyColors(variation);
        }

        private void ApplyColors(ColorVariation variation)
        {
            bool dark = variation == ColorVariation.Dark;
            AccentColor = dark ? Color.FromRgb(0x4C, 0xC2, 0xFF) : Color.FromRgb(0x00, 0x67, 0xC0);
            AccentSelectedColor = dark ? Color.FromRgb(0x34, 0xAA, 0xE7) : Color.FromRgb(0x00, 0x4F, 0xA8);
            AccentControlForegroundColor = dark ? Colors.Black : Colors.White;
            PrimaryForegroundColor = dark ? Color.FromRgb(0xFF, 0xFF, 0xFF) : Color.FromArgb(0xE4, 0x00, 0x00, 0x00);
            TertiaryForegroundColor = dark ? Color.FromArgb(0x8B, 0xFF, 0xFF, 0xFF) : Color.FromArgb(0x72, 0x00, 0x00, 0x00);
            ValidationColor = dark ? Color.FromRgb(0xFF, 0x99, 0xA4) : Color.FromRgb(0xC4, 0x2B, 0x1C);
            FocusThickness = new Thickness(2);
            foreach (var (key, light, darkColor) in PresetBrushes)
            {
                PublishBrush(key, dark ? darkColor : light);
            }
        }

        /// <summary>
        /// Puts a new brush under the key in the application resources (brushes handed out before may be frozen,
        /// so they are replaced, not changed); without an application there is nothing to colour.
        /// </summary>
        private static void PublishBrush(string key, Color color)
        {
            var resources = Application.Current?.Resources;
            if (resources != null)
            {
                resources[key] = new SolidColorBrush(color);
            }
        }
    }

    /// <summary>
    /// Size mode of the Windows 11 theme; <see cref="Helper"/> is the instance in use.
    /// </summary>
    public sealed class Windows11ThemeSizeHelper
    {
        public static Windows11ThemeSizeHelper Helper { get; } = new Windows11ThemeSizeHelper();

        public bool IsInCompactMode { get; set; }
    }
}

namespace Telerik.Windows.Controls.MaterialControls
{
    /// <summary>
    /// Theme effect switches.
    /// </summary>
    public static class ThemeEffectsHelper
    {
        /// <summary>
        /// Whether themed windows use the acrylic (blurred) background.
        /// </summary>
        public static bool IsAcrylicEnabled { get; set; } = true;
    }
}
