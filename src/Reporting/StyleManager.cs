/*
 * Supplies the app's theme: named palettes of six colors, a registry check that picks the dark or
 * blue palette, and brush and font properties read live from Telerik's shared Windows8 palette.
 * ApplyTheme copies a named entry's colors into that shared palette, raises property change,
 * re-adds every merged resource dictionary so resource lookups refresh, and then fires
 * ThemeChanged. ApplyFontSize derives a size scale from one enum value. The applied theme name is
 * kept in a static field guarded by SyncRoot, so IsDark gives the same answer for every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using PermissionsReporter.Model;
using Telerik.Windows.Data;
using static Telerik.Windows.Controls.Windows8Palette;

namespace Reporting
{
    /// <summary>
    /// Singleton styling manager.
    /// </summary>
    public sealed class StyleManager : ObservableObject
    {
        #region Static members

        /// <summary>
        /// Guards the lazy instance and theme changes; RefreshResources takes it again while
        /// ApplyTheme already holds it, which works because a C# lock is reentrant on the same
        /// thread.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Name last passed to ApplyTheme, stored even when no palette matches it; IsDark reads it,
        /// so nothing counts as dark until a theme is applied.
        /// </summary>
        private static string existingStyle = string.Empty;

        /// <summary>Occurs when style changes.</summary>
        public event ThemeChangedHandler ThemeChanged;
        
        /// <summary>
        /// Created on the first read of Instance.
        /// </summary>
        private static StyleManager instance;

        /// <summary>
        /// Palettes selectable by name through ApplyTheme, nine entries in a list sized for ten.
        /// Colors are given in constructor order: main, basic, marker, validation, accent, strong.
        /// Names containing "Dark" make IsDark true once applied.
        /// </summary>
        public readonly List<PaletteEntry> Palettes = new(10)
        {
            new PaletteEntry("Dark",
                Color.FromRgb(0x00, 0x51, 0xDE),
                Color.FromRgb(0x65, 0xA2, 0xF0),
                Color.FromRgb(0xEE, 0xF8, 0xFF),
                Color.FromRgb(0xBF, 0x37, 0x37),
                Color.FromRgb(0x2C, 0xC5, 0x0E),
                Color.FromRgb(0xAA, 0x00, 0xFF)),
            new PaletteEntry("Blue",
                Color.FromRgb(0x00, 0x51, 0xDE),
                Color.FromRgb(0x65, 0xA2, 0xF0),
                Color.FromRgb(0xEE, 0xF8, 0xFF),
                Color.FromRgb(0xBF, 0x37, 0x37),
                Color.FromRgb(0x2C, 0xC5, 0x0E),
                Color.FromRgb(0xAA, 0x00, 0xFF)),
            new PaletteEntry("Windows7",
                Color.FromRgb(0x3C, 0x72, 0xBB),
                Color.FromRgb(0x89, 0xB4, 0xE0),
                Color.FromRgb(0xE1, 0xEF, 0xFF),
                Color.FromRgb(0xE1, 0x77, 0x04),
                Color.FromRgb(0x01, 0x76, 0x14),
                Color.FromRgb(0xFF, 0x00, 0x00)),
            new PaletteEntry("DarkGold",
                Color.FromRgb(0x07, 0x36, 0x9C),
                Color.FromRgb(0x25, 0xB5, 0xF3),
                Color.FromRgb(0xEE, 0xF8, 0xFF),
                Color.FromRgb(0xFF, 0x3E, 0x00),
                Color.FromRgb(0x00, 0xFF, 0x22),
                Color.FromRgb(0xFF, 0xD8, 0x00)),
            new PaletteEntry("DarkOlive",
                Color.FromRgb(0x04, 0x51, 0x64),
                Color.FromRgb(0x61, 0xEE, 0xE4),
                Color.FromRgb(0xEE, 0xF8, 0xFF),
                Color.FromRgb(0xFF, 0x3E, 0x00),
                Color.FromRgb(0x00, 0xFF, 0x22),
                Color.FromRgb(0x61, 0xEE, 0xE4)),
            new PaletteEntry("DarkPink",
                Color.FromRgb(0x3B, 0x0F, 0x83),
                Color.FromRgb(0xD1, 0x61, 0xEE),
                Color.FromRgb(0xEE, 0xF8, 0xFF),
                Color.FromRgb(0xFF, 0x3E, 0x00),
                Color.FromRgb(0x00, 0xFF, 0x22),
                Color.FromRgb(0xD1, 0x61, 0xEE)),
            new PaletteEntry("DarkTurquoise",
                Color.FromRgb(0x08, 0x51, 0x73),
                Color.FromRgb(0x20, 0xBC, 0xC8),
                Color.FromRgb(0xEE, 0xF8, 0xFF),
                Color.FromRgb(0xC2, 0x35, 0x35),
                Color.FromRgb(0x4C, 0xB7, 0x13),
                Color.FromRgb(0x20, 0xBC, 0xC8)),
            new PaletteEntry("HighContrast",
                Color.FromRgb(0xB5, 0xD2, 0x60),
                Color.FromRgb(0x09, 0xD4, 0x09),
                Color.FromRgb(0xFF, 0xE1, 0xCA),
                Color.FromRgb(0xC8, 0xD4, 0x09),
                Color.FromRgb(0x09, 0xC7, 0x1B),
                Color.FromRgb(0xC8, 0xD4, 0x09)),
            new PaletteEntry("Windows8Touch",
                Color.FromRgb(0x49, 0xD2, 0x16),
                Color.FromRgb(0x09, 0xD4, 0x09),
                Color.FromRgb(0xE1, 0xE1, 0xE1),
                Color.FromRgb(0xD4, 0x9E, 0x09),
                Color.FromRgb(0x35, 0xA0, 0x24),
                Color.FromRgb(0x09, 0xD4, 0x09)),
        };

        #endregion

        /// <summary>
        /// Empty; the brush and font properties below read the shared palette on every access, and
        /// each brush getter returns a new SolidColorBrush, so values read after ApplyTheme or
        /// ApplyFontSize reflect the change. The Dark and contrast variants switch on IsDark, a
        /// case-sensitive substring test, so a theme applied as "dark" loads the Dark palette but
        /// still reports not dark.
        /// </summary>
        public StyleManager()
        {

        }

        /// <summary>
        /// Gets a value indicating whether is dark style applied.
        /// </summary>
        public bool IsDark => existingStyle.Contains("Dark");
        
        /// <summary>
        /// Gets the disabled opacity.
        /// </summary>
        public double DisabledOpacity => Palette.DisabledOpacity;

        /// <summary>
        /// Gets the main color brush.
        /// </summary>
        public SolidColorBrush MainBrush => new SolidColorBrush(Palette.MainColor);

        /// <summary>
        /// Gets the basic color brush.
        /// </summary>
        public SolidColorBrush BasicBrush => new SolidColorBrush(Palette.BasicColor);

        /// <summary>
        /// Gets the light basic brush.
        /// </summary>
        public SolidColorBrush LightBasicBrush => new SolidColorBrush(Palette.BasicColor.ColorWithSaturation(this.IsDark ? -0.25f : 0.5f));

        /// <summary>
        /// Gets the marker brush.
        /// </summary>
        public SolidColorBrush MarkerBrush => new SolidColorBrush(Palette.MarkerColor);

        /// <summary>
        /// Gets the light text brush.
        /// </summary>
        public SolidColorBrush LightTextBrush => new SolidColorBrush(Color.FromRgb(0xfc, 0xfc, 0xfc));

        /// <summary>
        /// Gets the validation (error) brush.
        /// </summary>
        public SolidColorBrush ValidationBrush => new SolidColorBrush(Palette.ValidationColor);

        /// <summary>
        /// Gets the light validation (error) brush.
        /// </summary>
        public SolidColorBrush LightValidationBrush => new SolidColorBrush(Palette.ValidationColor.ColorWithSaturation(0.25f));

        /// <summary>
        /// Gets the dark validation (error) brush.
        /// </summary>
        public SolidColorBrush DarkValidationBrush => this.IsDark ? this.LightValidationBrush : new SolidColorBrush(Palette.ValidationColor.ColorWithSaturation(-0.25f));

        /// <summary>
        /// Gets the light accent brush.
        /// </summary>
        public SolidColorBrush LightAccentBrush => new SolidColorBrush(Palette.AccentColor.ColorWithSaturation(0.25f));

        /// <summary>
        /// Gets the lighter accent brush.
        /// </summary>
        public SolidColorBrush LighterAccentBrush => new SolidColorBrush(Palette.AccentColor.ColorWithSaturation(0.5f));

        /// <summary>
        /// Gets the accent brush.
        /// </summary>
        public SolidColorBrush AccentBrush => new SolidColorBrush(Palette.AccentColor);

        /// <summary>
        /// Gets the dark accent brush.
        /// </summary>
        public SolidColorBrush DarkAccentBrush => this.IsDark ? this.LighterAccentBrush : new SolidColorBrush(Palette.AccentColor.ColorWithSaturation(-0.25f));

        /// <summary>
        /// Gets the darker accent brush.
        /// </summary>
        public SolidColorBrush DarkerAccentBrush => this.IsDark ? this.LighterAccentBrush : new SolidColorBrush(Palette.AccentColor.ColorWithSaturation(-0.50f));

        /// <summary>
        /// Gets the window border brush.
        /// </summary>
        public SolidColorBrush WindowBorderBrush => new SolidColorBrush(Palette.AccentColor.ColorWithSaturation(-0.25f));

        /// <summary>
        /// Gets the strong brush.
        /// </summary>
        public SolidColorBrush StrongBrush => new SolidColorBrush(Palette.StrongColor);

        /// <summary>
        /// Gets the dark strong brush.
        /// </summary>
        public SolidColorBrush DarkStrongBrush => this.IsDark ? new SolidColorBrush(Palette.StrongColor.ColorWithSaturation(-0.25f)) : this.StrongBrush;

        /// <summary>
        /// Gets the contrast text brush.
        /// </summary>
        public SolidColorBrush ContrastTextBrush => this.IsDark ? this.MarkerBrush : this.DarkerAccentBrush;

        /// <summary>
        /// Gets the contrast border brush.
        /// </summary>
        public SolidColorBrush ContrastBorderBrush => new SolidColorBrush(this.IsDark ? Colors.Silver : Colors.DimGray);

        /// <summary>
        /// Gets the disabled border brush.
        /// </summary>
        public SolidColorBrush DisabledBorderBrush => new SolidColorBrush(this.IsDark ? Color.FromRgb(0x69, 0x7C, 0xA0) : Color.FromRgb(0xA1, 0x9C, 0x97));

        /// <summary>
        /// Gets the success brush.
        /// </summary>
        public SolidColorBrush SuccessBrush => new SolidColorBrush(this.IsDark ? Color.FromRgb(0x51, 0xDC, 0x9E) : Color.FromRgb(0x2F, 0xB5, 0x6F));

        /// <summary>
        /// Gets the warning brush.
        /// </summary>
        public SolidColorBrush WarningBrush => new SolidColorBrush(this.IsDark ? Color.FromRgb(0xC2, 0xAB, 0x5D) : Color.FromRgb(0xBB, 0x9C, 0x00));

        /// <summary>
        /// Gets the size of the small font size.
        /// </summary>
        public double FontSizeS => Palette.FontSizeS;

        /// <summary>
        /// Gets the size of the normal font size.
        /// </summary>
        public double FontSizeNormal => Palette.FontSize;

        /// <summary>
        /// Gets the size of the larger font size.
        /// </summary>
        public double FontSizeL => Palette.FontSizeL;

        /// <summary>
        /// Gets the size of the XL font size.
        /// </summary>
        public double FontSizeXL => Palette.FontSizeXL;

        /// <summary>
        /// Gets the size of the XXL font size.
        /// </summary>
        public double FontSizeXXL => Palette.FontSizeXXL;

        /// <summary>
        /// Gets the size of the XXXL font size.
        /// </summary>
        public double FontSizeXXXL => Palette.FontSizeXXXL;
        
        /// <summary>
        /// Gets the font family.
        /// </summary>
        public FontFamily FontFamily => Palette.FontFamily;

        /// <summary>
        /// Gets the font family strong.
        /// </summary>
        public FontFamily FontFamilyStrong => Palette.FontFamilyStrong;

        /// <summary>
        /// Gets the font sizes.
        /// </summary>
        public IList<EnumMemberViewModel> FontSizes => EnumDataSource.FromType<FontSize>().ToList();
        
        /// <summary>
        /// Picks the startup palette from a per-user registry flag: dark unless DarkMode exists and
        /// is not 1. A missing key or value, or any exception while opening or reading (such as a
        /// non-integer value making the cast fail), leaves the dark default. Example: DarkMode = 0
        /// returns Blue; DarkMode = 1 or absent returns Dark. It only returns the entry, and the
        /// caller must pass its Name to ApplyTheme.
        /// </summary>
        public PaletteEntry FindPalette()
        {
            var darkMode = true;
            try
            {
                // Read-only open of the per-user key; it returns null when the key does not exist.
                var reg = Registry.CurrentUser.OpenSubKey("Software\\Online Solutions\\PermissionsReporter");
                if (reg != null)
                {
                    // GetValue's default of 1 means an absent value counts as dark.
                    darkMode = (int) reg.GetValue("DarkMode", 1) == 1;
                    reg.Close();
                }
            }
            catch (Exception)
            {

            }

            if (!darkMode)
            {
                // First throws if the entry is missing, so the Blue and Dark entries must stay in
                // Palettes.
                return Palettes.First(e => e.Name.Equals("Blue", StringComparison.OrdinalIgnoreCase));
            }
            return this.Palettes.First(e => e.Name.Equals("Dark", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Lazily creates one shared instance under SyncRoot; every read takes the lock.
        /// </summary>
        public static StyleManager Instance
        {
            get
            {
                lock (StyleManager.SyncRoot)
                {
                    return StyleManager.instance ?? (StyleManager.instance = new StyleManager());
                }
            }
        }

        /// <summary>
        /// Applies a palette by case-insensitive name. When one matches, its six colors are copied
        /// into the shared Telerik palette, disabled opacity is reset, bindings are notified,
        /// merged dictionaries are re-added and ThemeChanged fires, all while SyncRoot is held, so
        /// handlers run inside the lock. When no name matches, only existingStyle changes: IsDark
        /// may flip, but colors, resources and subscribers are left as they were.
        /// </summary>
        public void ApplyTheme (string containerProduct)
        {
            lock (StyleManager.SyncRoot)
            {
                StyleManager.existingStyle = containerProduct;
                // FirstOrDefault returns null on no match, so an unknown name falls through
                // without throwing.
                var item = Palettes.FirstOrDefault(e => e.Name.Equals(containerProduct, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    // Each color is copied separately into the shared palette rather than keeping
                    // a reference to the entry.
                    Palette.MainColor = item.GetMainColor();
                    Palette.BasicColor = item.GetBasicColor();
                    Palette.MarkerColor = item.GetMarkerColor();
                    Palette.ValidationColor = item.GetValidationColor();
                    Palette.AccentColor = item.GetAccentColor();
                    Palette.StrongColor = item.GetStrongColor();
                    // Reset on every successful apply, so any other opacity set on the palette
                    // earlier is overwritten.
                    Palette.DisabledOpacity = 0.5;

                    NotifyPropertyChanged();
                    RefreshResources();

                    // Copied to a local so a subscriber removed between the null check and the
                    // call cannot make the call hit null.
                    var styleDelegate = ThemeChanged;
                    // Handlers receive IsDark computed from the name just stored.
                    styleDelegate?.Invoke(IsDark);
                }
            }
        }

        /// <summary>
        /// Refresh UI
        /// </summary>
        public static void RefreshResources ()
        {
            // Moves every merged dictionary out and back in, so DynamicResource lookups are
            // resolved again, then lays out the main window again; BusyScope brackets the whole
            // run.
            using (new BusyScope())
            {
                lock (SyncRoot)
                {
                    // Dispatcher processing is suspended while dictionaries are swapped, so queued
                    // work cannot run against a half-rebuilt resource set.
                    using (Application.Current.Dispatcher.DisableProcessing())
                    {
                        try
                        {
                            // Iterates a copy because removing from the collection being
                            // enumerated would throw. Removing and re-appending each item in turn
                            // restores the original order: [A,B,C] becomes [B,C,A], then [C,A,B],
                            // then [A,B,C].
                            foreach (ResourceDictionary dictionary in
                                new List<ResourceDictionary>(Application.Current.Resources.MergedDictionaries))
                            {
                                Application.Current.Resources.MergedDictionaries.Remove(dictionary);
                                Application.Current.Resources.MergedDictionaries.Add(dictionary);
                            }
                        }
                        finally
                        {
                            // In finally so the main window is laid out again even if re-adding a
                            // dictionary throws; with no main window yet, this step is skipped.
                            var mw = Application.Current.MainWindow;
                            if (mw != null)
                            {
                                var dp = Application.Current.Dispatcher;
                                // Runs the layout pass at Send, the highest dispatcher priority.
                                dp?.Invoke(new Action(() => { mw.UpdateLayout(); }), DispatcherPriority.Send);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the font sizes.
        /// </summary>
        /// <param name="fontSize">The font size.</param>
        public void ApplyFontSize(FontSize fontSize)
        {
            // The enum value is the base point size, and the other sizes are fixed offsets from
            // it; for Normal (12): XS 10, S 11, L 14, XL 16, XXL 19, XXXL 24. Only a notification
            // follows, with no dictionary refresh as in ApplyTheme.
            Palette.FontSize = (double)(int)fontSize;
            Palette.FontSizeXS = (int)fontSize - 2;
            Palette.FontSizeS = (int)fontSize - 1;
            Palette.FontSizeL = (int)fontSize + 2;
            Palette.FontSizeXL = (int)fontSize + 4;
            Palette.FontSizeXXL = (int)fontSize + 7;
            Palette.FontSizeXXXL = (int)fontSize + 12;

            // Listeners re-read sizes through the properties, which forward the shared palette's
            // values; FontSizeXS is set but has no property here.
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Handles a change of the applied style.
        /// </summary>
        /// <param name="isDark">Whether the applied style is dark.</param>
        public delegate void ThemeChangedHandler(bool isDark);

        /// <summary>
        /// Describes the font size.
        /// </summary>
        public enum FontSize
        {
            /// <summary>
            /// Each value is the point size ApplyFontSize starts from; for example, Large gives a
            /// normal size of 13 and an XXXL size of 25.
            /// </summary>
            [System.ComponentModel.DescriptionAttribute("Small")]
            Small = 11,
            [System.ComponentModel.DescriptionAttribute("Normal")]
            Normal = 12,
            [System.ComponentModel.DescriptionAttribute("Large")]
            Large = 13,
            [System.ComponentModel.DescriptionAttribute("Larger")]
            Larger = 14,
        }

        /// <summary>
        /// Represents a named color palette.
        /// </summary>
        public sealed class PaletteEntry
        {
            /// <summary>
            /// Holds one palette's name and six colors; ApplyTheme copies them into the shared
            /// palette, so changing an entry through its setters has no visible effect until that
            /// entry is applied again.
            /// </summary>
            private string _name;
            private Color _mainColor;
            private Color _basicColor;
            private Color _markerColor;
            private Color _validationColor;
            private Color _accentColor;
            private Color _strongColor;

            /// <summary>
            /// Initializes a new instance of the <see cref="PaletteEntry"/> class.
            /// </summary>
            public PaletteEntry(
                string name, 
                Color mainColor, 
                Color basicColor, 
                Color markerColor, 
                Color validationColor, 
                Color accentColor, 
                Color strongColor)
            {
                this._name = name;
                this._mainColor = mainColor;
                this._basicColor = basicColor;
                this._markerColor = markerColor;
                this._validationColor = validationColor;
                this._accentColor = accentColor;
                this._strongColor = strongColor;
            }

            /// <summary>
            /// Matched case-insensitively by ApplyTheme and FindPalette.
            /// </summary>
            public string Name { get => _name; set => _name = value; }



            public Color GetMainColor ()
            {
                return _mainColor;
            }


            public void SetMainColor (Color value)
            {
                _mainColor = value;
            }


            public Color GetBasicColor ()
            {
                return _basicColor;
            }


            public void SetBasicColor (Color value)
            {
                _basicColor = value;
            }

            /// <summary>
            /// Gets the marker color.
            /// </summary>
            public Color GetMarkerColor ()
            {
                return _markerColor;
            }


            public void SetMarkerColor (Color value)
            {
                _markerColor = value;
            }


            public Color GetValidationColor ()
            {
                return _validationColor;
            }


            public void SetValidationColor (Color value)
            {
                _validationColor = value;
            }


            public Color GetAccentColor ()
            {
                return _accentColor;
            }


            public void SetAccentColor (Color value)
            {
                _accentColor = value;
            }


            public Color GetStrongColor ()
            {
                return _strongColor;
            }


            public void SetStrongColor (Color value)
            {
                _strongColor = value;
            }


            /// <summary>
            /// Each brush member, here and below, builds a new SolidColorBrush from the current
            /// field value on every call.
            /// </summary>
            public SolidColorBrush CreateStrongBrush ()
            {
                return new SolidColorBrush(GetStrongColor());
            }

            /// <summary>
            /// A property, unlike the Create methods, but it works the same way.
            /// </summary>
            public SolidColorBrush AccentBrush => new SolidColorBrush(GetAccentColor());

            /// <summary>
            /// Gets the main brush.
            /// </summary>
            public SolidColorBrush CreateMainBrush ()
            {
                return new SolidColorBrush(GetMainColor());
            }

            /// <summary>
            /// Gets the marker brush.
            /// </summary>
            public SolidColorBrush CreateMarkerBrush ()
            {
                return new SolidColorBrush(GetMarkerColor());
            }
        }
    }
}
