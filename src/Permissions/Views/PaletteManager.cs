/*
 * Supplies the application's color and font theme on top of the Telerik Windows8 palette. The
 * constructor builds a list of named presets, each a name plus six colors. ApplyPreset copies one
 * preset's colors into Windows8Palette.Palette, reloads the application's merged resource
 * dictionaries through RefreshResources, and then raises ThemeChanged. The brush, font and size
 * properties read the palette on each access, so they reflect whichever preset and font size were
 * applied last. GetActivePreset picks the first or second preset from the Windows light/dark app
 * setting, and a static lock that also guards the ThemeOptions instance serializes preset
 * application and resource reloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using PermissionsReporter.Model;
using Telerik.Windows.Data;

namespace Permissions.Views;

/// <summary>
/// Theme values are read through instance properties, but the active preset name is static. IsDark,
/// and every brush that depends on it, therefore gives the same answer on every instance, including
/// instances made with the public constructor rather than ThemeOptions.
/// </summary>
[SuppressMessage( "Performance", "CA1861" )]
public sealed class PaletteManager : ObservableObject
{
    /// <summary>
    ///     Private field holding the ThemeChanged event delegate.
    /// </summary>
    private ThemeChangedHandler? themeChanged;

    /// <summary>
    /// Created on the first read of ThemeOptions and kept for the rest of the process.
    /// </summary>
    private static PaletteManager? singleton;

    /// <summary>
    /// Guards singleton creation in ThemeOptions and is also held by ApplyPreset and
    /// RefreshResources. ApplyPreset calls RefreshResources while holding it, which works because a
    /// C# lock can be re-acquired by the thread that already holds it.
    /// </summary>
    private static readonly object singletonLock = new object();

    /// <summary>
    /// ApplyPreset sets this to the requested name exactly as given, and IsDark reads it. IsDark is
    /// true only when the name contains "Dark" with that exact case. Until ApplyPreset runs the
    /// name stays empty, so IsDark is false and every brush takes its light-theme branch.
    /// </summary>
    private static string activePresetName = string.Empty;

    /// <summary>
    /// GetActivePreset looks up the first and second entries by name, so those two must keep their
    /// names. The field is readonly, but callers can still change the list and its presets.
    /// </summary>
    public readonly List<ThemePreset> Presets;

    /// <summary>
    ///     Initialize a new instance of the <see cref="PaletteManager" /> class.
    /// </summary>
    public PaletteManager()
    {
        // Ten presets, matching the initial capacity, each built from a name and six colors that
        // ColorHelper.bnc produces from StringTable.ber entries. Several colors reuse the same
        // entry across presets; for example, the validation color comes from the same entry in all
        // ten.
        this.Presets = new List<ThemePreset>( 10 )
        {
            new ThemePreset( StringTable.ber( -1439009014 ),
                mainColor: ColorHelper.bnc( StringTable.ber( -1439008920 ) ),
                basicColor: ColorHelper.bnc( StringTable.ber( -1439008936 ) ),
                markerColor: ColorHelper.bnc( StringTable.ber( -1439008952 ) ),
                validationColor: ColorHelper.bnc( StringTable.ber( -1439010632 ) ),
                accentColor: ColorHelper.bnc( StringTable.ber( -1439010648 ) ),
                strongColor: ColorHelper.bnc( StringTable.ber( -1439010664 ) ) ),
            new ThemePreset( StringTable.ber( -1439008904 ),
                mainColor: ColorHelper.bnc( StringTable.ber( -1439010680 ) ),
                basicColor: ColorHelper.bnc( StringTable.ber( -1439010568 ) ),
                markerColor: ColorHelper.bnc( StringTable.ber( -1439010584 ) ),
                validationColor: ColorHelper.bnc( StringTable.ber( -1439010632 ) ),
                accentColor: ColorHelper.bnc( StringTable.ber( -1439010600 ) ),
                strongColor: ColorHelper.bnc( StringTable.ber( -1439010616 ) ) ),
            new ThemePreset( StringTable.ber( -1439010760 ),
                mainColor: ColorHelper.bnc( StringTable.ber( -1439008920 ) ),
                basicColor: ColorHelper.bnc( StringTable.ber( -1439010775 ) ),
                markerColor: ColorHelper.bnc( StringTable.ber( -1439008952 ) ),
                validationColor: ColorHelper.bnc( StringTable.ber( -1439010632 ) ),
                accentColor: ColorHelper.bnc( StringTable.ber( -1439010791 ) ),
                strongColor: ColorHelper.bnc( StringTable.ber( -1439010664 ) ) ),
            new ThemePreset( StringTable.ber( -1439010807 ),
                mainColor: ColorHelper.bnc( StringTable.ber( -1439010696 ) ),
                basicColor: ColorHelper.bnc( StringTable.ber( -1439010568 ) ),
                markerColor: ColorHelper.bnc( StringTable.ber( -1439008920 ) ),
                validationColor: ColorHelper.bnc( StringTable.ber( -1439010632 ) ),
                accentColor: ColorHelper.bnc( StringTable.ber( -1439010712 ) ),
                strongColor: ColorHelper.bnc( StringTable.ber( -1439010728 ) ) ),
            new ThemePreset( StringTable.ber( -1439010744 ),
                mainColor: ColorHelper.bnc( StringTable.ber( -1439008920 ) ),
                basicColor: ColorHelper.bnc( StringTable.ber( -1439010775 ) ),
                markerColor: ColorHelper.bnc( StringTable.ber( -1439008952 ) ),
                validationColor: ColorHelper.bnc( StringTable.ber( -1439010632 ) ),
                accentColor: ColorHelper.bnc( StringTable.ber( -1439010370 ) ),
                strongColor: ColorHelper.bnc( StringTable.ber( -1439010386 ) ) ),
            new ThemePreset( StringTable.ber( -1439010402 ),
                mainColor: ColorHelper.bnc( StringTable.ber( -1439010680 ) ),
                basicColor: ColorHelper.bnc( StringTable.ber( -1439010417 ) ),
                markerColor: ColorHelper.bnc( StringTable.ber( -1439008920 ) ),
                validationColor: ColorHelper.bnc( StringTable.ber( -1439010632 ) ),
                accentColor: ColorHelper.bnc( StringTable.ber( -1439010305 ) ),
                strongColor: ColorHelper.bnc( StringTable.ber( -1439010728 ) ) ),
            new ThemePreset( StringTable.ber( -1439010321 ),
                mainColor: ColorHelper.bnc( StringTable.ber( -1439010340 ) ),
                basicColor: ColorHelper.bnc( StringTable.ber( -1439010775 ) ),
                markerColor: ColorHelper.bnc( StringTable.ber( -1439008952 ) ),
                validationColor: ColorHelper.bnc( StringTable.ber( -1439010632 ) ),
                accentColor: ColorHelper.bnc( StringTable.ber( -1439010356 ) ),
                strongColor: ColorHelper.bnc( StringTable.ber( -1439010664 ) ) ),
            new ThemePreset( StringTable.ber( -1439010500 ),
                mainColor: ColorHelper.bnc( StringTable.ber( -1439008920 ) ),
                basicColor: ColorHelper.bnc( StringTable.ber( -1439010542 ) ),
                markerColor: ColorHelper.bnc( StringTable.ber( -1439008952 ) ),
                validationColor: ColorHelper.bnc( StringTable.ber( -1439010632 ) ),
                accentColor: ColorHelper.bnc( StringTable.ber( -1439010558 ) ),
                strongColor: ColorHelper.bnc( StringTable.ber( -1439010664 ) ) ),
            new ThemePreset( StringTable.ber( -1439010446 ),
                mainColor: ColorHelper.bnc( StringTable.ber( -1439010340 ) ),
                basicColor: ColorHelper.bnc( StringTable.ber( -1439010458 ) ),
                markerColor: ColorHelper.bnc( StringTable.ber( -1439008952 ) ),
                validationColor: ColorHelper.bnc( StringTable.ber( -1439010632 ) ),
                accentColor: ColorHelper.bnc( StringTable.ber( -1439010356 ) ),
                strongColor: ColorHelper.bnc( StringTable.ber( -1439010664 ) ) ),
            new ThemePreset( StringTable.ber( -1439010474 ),
                mainColor: ColorHelper.bnc( StringTable.ber( -1439010490 ) ),
                basicColor: ColorHelper.bnc( StringTable.ber( -1439010122 ) ),
                markerColor: ColorHelper.bnc( StringTable.ber( -1439008952 ) ),
                validationColor: ColorHelper.bnc( StringTable.ber( -1439010632 ) ),
                accentColor: ColorHelper.bnc( StringTable.ber( -1439010138 ) ),
                strongColor: ColorHelper.bnc( StringTable.ber( -1439010154 ) ) )
        };
    }

    /// <summary>
    ///     Event to notify when theme has changed.
    /// </summary>
    public event ThemeChangedHandler? ThemeChanged
    {
        // Each attempt combines the handler with a snapshot of the current delegate and stores the
        // result only if the field still holds that snapshot. If another thread changed the field
        // in the meantime, CompareExchange returns a different value and the loop retries with a
        // fresh snapshot.
        add
        {
            // Thread-safe event handling with compare-and-swap loop
            // This prevents lost event handlers when multiple threads subscribe simultaneously
            ThemeChangedHandler? initialValue;
            ThemeChangedHandler? computedValue;
            do
            {
                initialValue = this.themeChanged;
                computedValue = (ThemeChangedHandler?)Delegate.Combine( initialValue, value );
            } while( Interlocked.CompareExchange( ref this.themeChanged, computedValue, initialValue )
                != initialValue );
        }
        // Delegate.Remove drops the last matching occurrence of the handler and returns null once
        // no handlers remain. The field then becomes null, and the null-conditional invoke in
        // ApplyPreset skips the call.
        remove
        {
            // Thread-safe event handling with compare-and-swap loop
            // This prevents lost event handlers when multiple threads unsubscribe simultaneously
            ThemeChangedHandler? initialValue;
            ThemeChangedHandler? computedValue;
            do
            {
                initialValue = this.themeChanged;
                computedValue = (ThemeChangedHandler?)Delegate.Remove( initialValue, value );
            } while( Interlocked.CompareExchange( ref this.themeChanged, computedValue, initialValue )
                != initialValue );
        }
    }

    /// <summary>
    ///     Gets a value indicating whether the application is using a dark theme.
    /// </summary>
    public bool IsDark => PaletteManager.activePresetName.Contains( "Dark" );

    /// <summary>
    ///     Gets the disabled opacity.
    /// </summary>
    public double DisabledOpacity => Telerik.Windows.Controls.Windows8Palette.Palette.DisabledOpacity;

    #region Brushes

    /// <summary>
    /// Each brush property builds a new SolidColorBrush from the palette's current value on every
    /// read. A brush obtained before ApplyPreset keeps the old color; only reading the property
    /// again picks up the new one.
    /// </summary>
    public SolidColorBrush MainBrush => new( Telerik.Windows.Controls.Windows8Palette.Palette.MainColor );

    public SolidColorBrush BasicBrush => new( Telerik.Windows.Controls.Windows8Palette.Palette.BasicColor );

    /// <summary>
    /// Passes the basic color to ColorHelper.bnd with -0.25 when IsDark is true and 0.5 otherwise.
    /// </summary>
    public SolidColorBrush LightBasicBrush => new( ColorHelper.bnd( Telerik.Windows.Controls.Windows8Palette.Palette.BasicColor,
        this.IsDark == true ? -0.25f : 0.5f ) );

    public SolidColorBrush MarkerBrush => new( Telerik.Windows.Controls.Windows8Palette.Palette.MarkerColor );

    /// <summary>
    /// A fixed color with all three channels at 0xFC, independent of the preset.
    /// </summary>
    public SolidColorBrush LightTextBrush => new( Color.FromRgb( 0xFC, 0xFC, 0xFC ) );

    public SolidColorBrush ValidationBrush => new( Telerik.Windows.Controls.Windows8Palette.Palette.ValidationColor );

    /// <summary>
    /// Uses the same ColorHelper.bnd factor of 0.25 in both themes. DarkValidationBrush returns
    /// this brush when IsDark is true.
    /// </summary>
    public SolidColorBrush LightValidationBrush => new( ColorHelper.bnd( Telerik.Windows.Controls.Windows8Palette.Palette.ValidationColor, 0.25f ) );

    /// <summary>
    /// With IsDark true this yields the 0.25 result through LightValidationBrush; otherwise bnd is
    /// called with -0.25.
    /// </summary>
    public SolidColorBrush DarkValidationBrush => this.IsDark == true
        ? this.LightValidationBrush
        : new SolidColorBrush( ColorHelper.bnd( Telerik.Windows.Controls.Windows8Palette.Palette.ValidationColor, -0.25f ) );

    /// <summary>
    /// The three accent variants use factors 0.25, 0.5 and 0.65. In a dark theme DarkAccentBrush
    /// returns the 0.5 variant and DarkerAccentBrush the 0.65 one.
    /// </summary>
    public SolidColorBrush LightAccentBrush => new( ColorHelper.bnd( Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor, 0.25f ) );

    public SolidColorBrush LighterAccentBrush => new( ColorHelper.bnd( Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor, 0.5f ) );

    public SolidColorBrush EvenLighterAccentBrush => new( ColorHelper.bnd( Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor, 0.65f ) );

    public SolidColorBrush AccentBrush => new( Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor );

    /// <summary>
    ///     Gets the darkish accent color brush.
    /// </summary>
    public SolidColorBrush DarkAccentBrush => this.IsDark == true
        ? this.LighterAccentBrush
        : new SolidColorBrush( ColorHelper.bnd( Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor, -0.25f ) );

    /// <summary>
    /// In a light theme this is bnd(accent, -0.4); in a dark theme it is EvenLighterAccentBrush
    /// with factor 0.65.
    /// </summary>
    public SolidColorBrush DarkerAccentBrush => this.IsDark == true
        ? this.EvenLighterAccentBrush
        : new SolidColorBrush( ColorHelper.bnd( Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor, -0.4f ) );

    /// <summary>
    /// Unlike DarkAccentBrush, this applies -0.25 to the accent color in both themes.
    /// </summary>
    public SolidColorBrush WindowBorderBrush => new( ColorHelper.bnd( Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor,
        -0.25f ) );

    public SolidColorBrush StrongBrush => new( Telerik.Windows.Controls.Windows8Palette.Palette.StrongColor );

    /// <summary>
    /// The condition is reversed compared with the other dark-variant brushes. A light theme
    /// returns StrongBrush unchanged, and only a dark theme applies the -0.25 factor.
    /// </summary>
    public SolidColorBrush DarkStrongBrush => this.IsDark == false
        ? this.StrongBrush
        : new SolidColorBrush( ColorHelper.bnd( Telerik.Windows.Controls.Windows8Palette.Palette.StrongColor, -0.25f ) );

    /// <summary>
    /// In a light theme this is DarkerAccentBrush, which then resolves to bnd(accent, -0.4). In a
    /// dark theme it is the unchanged marker color.
    /// </summary>
    public SolidColorBrush ContrastTextBrush => this.IsDark == false
        ? this.DarkerAccentBrush
        : this.MarkerBrush;

    public SolidColorBrush ContrastBorderBrush =>
        new( this.IsDark == true
            ? Colors.Silver
            : Colors.DimGray );

    /// <summary>
    /// Unlike ContrastBorderBrush, the two alternatives here come from StringTable entries rather
    /// than named WPF colors.
    /// </summary>
    public SolidColorBrush DisabledBorderBrush => new( this.IsDark == true
        ? ColorHelper.bnc( StringTable.ber( -1439010064 ) )
        : ColorHelper.bnc( StringTable.ber( -1439010170 ) ) );

    /// <summary>
    /// SuccessBrush and WarningBrush each choose one StringTable entry per theme and pass it to
    /// ColorHelper.bnc. The active preset affects them only through IsDark.
    /// </summary>
    public SolidColorBrush SuccessBrush => new( ColorHelper.bnc( this.IsDark == true
        ? StringTable.ber( -1439010068 )
        : StringTable.ber( -1439010078 ) ) );

    public SolidColorBrush WarningBrush => new( ColorHelper.bnc( this.IsDark == true
        ? StringTable.ber( -1439010098 )
        : StringTable.ber( -1439010082 ) ) );

    #endregion

    #region FontSize and FontFamily properties

    /// <summary>
    /// The font properties return the values SetFontSize wrote to the palette, or the palette's own
    /// values if SetFontSize was never called.
    /// </summary>
    public double FontSizeS => Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeS;

    public double FontSizeNormal => Telerik.Windows.Controls.Windows8Palette.Palette.FontSize;

    public double FontSizeL => Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeL;

    public double FontSizeXL => Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeXL;

    public double FontSizeXXL => Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeXXL;

    public double FontSizeXXXL => Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeXXXL;

    public FontFamily FontFamily => Telerik.Windows.Controls.Windows8Palette.Palette.FontFamily;

    public FontFamily FontFamilyStrong => Telerik.Windows.Controls.Windows8Palette.Palette.FontFamilyStrong;

    /// <summary>
    /// Builds a new list from the FontSize enum on every read.
    /// </summary>
    public IList<EnumMemberViewModel> FontSizes => EnumDataSource.FromType<FontSize>().ToList();

    #endregion

    /// <summary>
    ///     Gets the active theme.
    /// </summary>
    /// <returns>The active theme.</returns>
    [SuppressMessage( "Reliability", "RCS1084:Use coalesce expression instead of conditional expression." )]
    public ThemePreset GetActivePreset()
    {
        // Try to read the Windows OS Theme setting
        bool useLightTheme = true;
        // A missing key, a missing value or a value that is not an int all leave useLightTheme at
        // true. The first two are handled by the null check and the GetValue default of 1; the
        // last throws at the cast, and the catch swallows the exception.
        try
        {
            using( RegistryKey? themeSettings =
                Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize" ) )
            {
                if( themeSettings != null )
                {
                    // Only the exact value 1 counts as light; 0 or any other integer selects the
                    // dark preset.
                    useLightTheme = (int)themeSettings.GetValue( "AppsUseLightTheme", 1 )! == 1;
                    themeSettings.Close();
                }
            }
        }
        catch( Exception )
        {
            // Keep the light theme when the setting cannot be read.
        }

        // A light Windows theme uses the first preset, a dark one the second.
        if( useLightTheme == true )
        {
            // First throws InvalidOperationException if no preset matches. The lookup uses the
            // same string entry that names the first preset in the constructor.
            return this.Presets.First( static preset =>
                preset.Name.Equals( StringTable.ber( -1439009014 ), StringComparison.OrdinalIgnoreCase ) );
        }

        // The same kind of lookup, against the entry that names the second preset. This method
        // only returns a preset; it neither applies it nor changes activePresetName.
        return this.Presets.First( static preset =>
            preset.Name.Equals( StringTable.ber( -1439008904 ), StringComparison.OrdinalIgnoreCase ) );
    }


    /// <summary>
    ///     Gets the shared instance holding the theme presets, each with BasicColor, MainColor, MarkerColor, AccentColor,
    ///     ValidationColor and StrongColor.
    /// </summary>
    /// <returns>
    ///     The theme settings.
    /// </returns>
    /// <seealso cref="ThemePreset" />
    public static PaletteManager ThemeOptions
    {
        get
        {
            // Taking the lock on every read means two threads reading at once cannot both see null
            // and create two instances; ??= assigns only when singleton is null.
            lock( PaletteManager.singletonLock )
                return PaletteManager.singleton ??= new PaletteManager();
        }
    }

    /// <summary>
    ///     Applies the selected theme.
    /// </summary>
    /// <param name="theme">The preset name.</param>
    public void ApplyPreset( string theme )
    {
        // Local function to compare names - enables lambda caching
        bool MatchesName( ThemePreset current )
        {
            return current.Name.Equals( theme, StringComparison.OrdinalIgnoreCase );
        }

        lock( PaletteManager.singletonLock )
        {
            // The name is stored before the lookup, so even an unmatched name changes IsDark and
            // the brushes that depend on it. In that case the palette colors stay as they were and
            // ThemeChanged is not raised.
            PaletteManager.activePresetName = theme;
            // Matching ignores case, and if several presets share a name, FirstOrDefault takes the
            // earliest.
            ThemePreset? activeTheme = this.Presets.FirstOrDefault( MatchesName );
            if( activeTheme != null )
            {
                // Order matters here: the palette colors and opacity are set first, then fws runs,
                // then RefreshResources, and the event comes last, so handlers run only after the
                // reload has finished.
                Telerik.Windows.Controls.Windows8Palette.Palette.MainColor = activeTheme.GetMainColor();
                Telerik.Windows.Controls.Windows8Palette.Palette.BasicColor = activeTheme.GetBasicColor();
                Telerik.Windows.Controls.Windows8Palette.Palette.MarkerColor = activeTheme.GetMarkerColor();
                Telerik.Windows.Controls.Windows8Palette.Palette.ValidationColor = activeTheme.GetValidationColor();
                Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor = activeTheme.GetAccentColor();
                Telerik.Windows.Controls.Windows8Palette.Palette.StrongColor = activeTheme.GetStrongColor();
                // Disabled opacity is fixed at 0.5 whatever the preset.
                Telerik.Windows.Controls.Windows8Palette.Palette.DisabledOpacity = 0.5;

                fws();

                // Refresh the theme.
                PaletteManager.RefreshResources();

                // Handlers run synchronously on the calling thread while singletonLock is still
                // held. They receive IsDark, which is computed from the name passed to this
                // method.
                this.themeChanged?.Invoke( this.IsDark );
            }
        }
    }

    /// <summary>
    /// Must run on the thread that owns Application.Current.Dispatcher, because DisableProcessing
    /// checks thread access. It can also be called on its own, not only from ApplyPreset.
    /// </summary>
    public static void RefreshResources()
    {
        using DispatcherGuard guard = new DispatcherGuard();
        lock( PaletteManager.singletonLock )
        {
            // Suspend dispatcher processing while the dictionaries are reloaded.
            using IDisposable disableProcessing = Application.Current.Dispatcher.DisableProcessing();
            try
            {
                // Force a refresh of the theme.  
                foreach( ResourceDictionary dictionary in
                         new List<ResourceDictionary>( Application.Current.Resources.MergedDictionaries
                             .ToList() ) )
                {
                    // Removing and re-adding each dictionary in its original order leaves the
                    // final order unchanged: with A, B, C the list becomes B, C, A, then C, A, B,
                    // then A, B, C. The loop iterates over a copy because it changes
                    // MergedDictionaries, and enumerating the live collection while changing it
                    // would throw.
                    Application.Current.Resources.MergedDictionaries.Remove( dictionary );
                    Application.Current.Resources.MergedDictionaries.Add( dictionary );
                }
            }
            finally
            {
                // The finally block runs even if a remove or add throws, so the main window's
                // layout is still updated; with no main window, nothing is done.
                Window? window = Application.Current.MainWindow;
                // The window is read once here and captured by the lambda, which is invoked at
                // Send, the highest dispatcher priority.
                if( window != null )
                {
                    // Update the layout
                    Application.Current.Dispatcher?.Invoke(
                        () => { window.UpdateLayout(); },
                        DispatcherPriority.Send );
                }
            }
        }
    }

    #region Symbol Sizes

    /// <summary>
    /// The symbol sizes are constants, tied neither to the palette nor to SetFontSize.
    /// </summary>
    public double SymbolSizeVerySmall => 11;

    public double SymbolSizeSmaller => 13;

    public double SymbolSizeSmall => 15;

    public double SymbolSizeMediumSmall => 20;

    public double SymbolSizeMedium => 24;

    public double SymbolSizeLarge => 32;

    public void SetFontSize( FontSize fontSize )
    {
        // For Normal (12) this writes 10, 11, 12, 14, 16, 19 and 28 to XS, S, the base size, L,
        // XL, XXL and XXXL.
        Telerik.Windows.Controls.Windows8Palette.Palette.FontSize = (int)fontSize;
        Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeXS = (int)fontSize - 2;
        Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeS = (int)fontSize - 1;
        Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeL = (int)fontSize + 2;
        Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeXL = (int)fontSize + 4;
        Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeXXL = (int)fontSize + 7;
        Telerik.Windows.Controls.Windows8Palette.Palette.FontSizeXXXL = (int)fontSize + 16;

        // Unlike ApplyPreset, this neither takes singletonLock nor calls RefreshResources or
        // raises ThemeChanged.
        fws();
    }

    #endregion

    /// <summary>
    ///     Defines the supported font sizes.
    /// </summary>
    public enum FontSize
    {
        /// <summary>
        /// Each value is the base font size itself, cast to int in SetFontSize; the values run from
        /// 11 to 14.
        /// </summary>
        [Description( "Small" )] Small = 11,
        [Description( "Normal" )] Normal = 12,
        [Description( "Large" )] Large = 13,
        [Description( "Larger" )] Larger = 14
    }

    #region Nested type: ThemePreset

    /// <summary>
    ///     Holds the name and colors of a theme preset.
    /// </summary>
    public sealed class ThemePreset
    {
        /// <summary>
        /// Presets are mutable. The setters change only this object, and the palette sees a change
        /// only the next time ApplyPreset selects this preset.
        /// </summary>
        private string name;
        private Color mainColor;
        private Color basicColor;
        private Color markerColor;
        private Color validationColor;
        private Color accentColor;
        private Color strongColor;

        public ThemePreset( string name, Color mainColor, Color basicColor, Color markerColor,
            Color validationColor, Color accentColor, Color strongColor )
        {
            this.name = name;
            this.mainColor = mainColor;
            this.basicColor = basicColor;
            this.markerColor = markerColor;
            this.validationColor = validationColor;
            this.accentColor = accentColor;
            this.strongColor = strongColor;
        }

        /// <summary>
        /// Renaming a preset changes which name ApplyPreset matches, and renaming either of the
        /// first two makes the matching lookup in GetActivePreset throw.
        /// </summary>
        public string Name
        {
            get => this.name;
            set => this.name = value;
        }

        public Color GetMainColor() => this.mainColor;

        public void SetMainColor( Color color ) => this.mainColor = color;

        public Color GetBasicColor() => this.basicColor;

        public void SetBasicColor( Color color ) => this.basicColor = color;

        public Color GetMarkerColor() => this.markerColor;

        public void SetMarkerColor( Color color ) => this.markerColor = color;

        public Color GetValidationColor() => this.validationColor;

        public void SetValidationColor( Color color ) => this.validationColor = color;

        public Color GetAccentColor() => this.accentColor;

        public void SetAccentColor( Color color ) => this.accentColor = color;

        public Color GetStrongColor() => this.strongColor;

        public void SetStrongColor( Color color ) => this.strongColor = color;

        /// <summary>
        /// Each of these brush members creates a new brush from the stored color on every call;
        /// AccentBrush is a property, while the others are methods.
        /// </summary>
        public SolidColorBrush CreateStrongBrush() => new( this.GetStrongColor() );

        public SolidColorBrush AccentBrush => new( this.GetAccentColor() );

        public SolidColorBrush CreateMainBrush() => new( this.GetMainColor() );

        public SolidColorBrush CreateMarkerBrush() => new( this.GetMarkerColor() );
    }

    #endregion

    #region Nested type: ThemeChangedHandler

    /// <summary>
    ///     Handles a change of the application theme.
    /// </summary>
    /// <param name="isDarkTheme">Indicates whether a Dark Theme is active.</param>
    public delegate void ThemeChangedHandler( bool isDarkTheme );

    #endregion
}
