/*
 * Draws a vector icon by looking up a geometry resource in the resources visible to the control.
 * Changes to symbol, variant or font size run the lookup again, but only once the control is
 * loaded. Loading runs it the first time, so values set earlier take effect then. Keys have the
 * form symbol_variant_size over a fixed list of sizes, and the first geometry found is published
 * through the privately set Geometry property.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views;

public sealed class GeometryIcon : System.Windows.Controls.Control
{
    public static readonly DependencyProperty SymbolProperty
        = DependencyProperty.Register(
            nameof(Symbol),
            typeof(SymbolIcon),
            typeof(GeometryIcon),
            new FrameworkPropertyMetadata(
                SymbolIcon.Info,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnIconPropertyChanged));


    public static readonly DependencyProperty IconVariantProperty
        = DependencyProperty.Register(
            nameof(IconVariant),
            typeof(IconVariant),
            typeof(GeometryIcon),
            new FrameworkPropertyMetadata(
                Views.IconVariant.Regular,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnIconPropertyChanged));


    /// <summary>
    /// No change callback is registered because this is output only; UpdateGeometry is its only
    /// writer.
    /// </summary>
    public static readonly DependencyProperty GeometryProperty
        = DependencyProperty.Register(
            nameof(Geometry),
            typeof(System.Windows.Media.Geometry),
            typeof(GeometryIcon),
            new FrameworkPropertyMetadata((PropertyChangedCallback?)null));


    public SymbolIcon Symbol
    {
        get => (SymbolIcon)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    public IconVariant IconVariant
    {
        get => (IconVariant)GetValue(IconVariantProperty);
        set => SetValue(IconVariantProperty, value);
    }

    public Geometry Geometry
    {
        get => (Geometry)GetValue(GeometryProperty);
        private set => SetValue(GeometryProperty, value);
    }


    /// <summary>
    /// These are the pixel sizes that icon resources may be keyed by. Their order here does not
    /// matter because UpdateGeometry sorts them.
    /// </summary>
    private static readonly int[] iconSizes = [16, 20, 24, 32, 48];


    static GeometryIcon()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GeometryIcon),
            new FrameworkPropertyMetadata(typeof(GeometryIcon)));

        FontSizeProperty.OverrideMetadata(typeof(GeometryIcon),
            new FrameworkPropertyMetadata(16.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnIconPropertyChanged));

        FocusableProperty.OverrideMetadata(typeof(GeometryIcon),
            new FrameworkPropertyMetadata(false));
    }


    public GeometryIcon()
    {
        Loaded += OnLoaded;
    }


    private static void OnIconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Before Loaded this does nothing, and OnLoaded performs the first lookup instead.
        if (d is GeometryIcon icon && icon.IsLoaded)
        {
            icon.UpdateGeometry();
        }
    }


    private void UpdateGeometry()
    {
        var idealPx = System.Math.Round(FontSize);

        // An exact match comes first, then larger sizes, then smaller ones, each group ordered by
        // distance. For example, FontSize 22 tries 24, 32, 48, then 20, 16.
        var sizes = iconSizes
            .OrderBy(size => size == idealPx ? 0 : size > idealPx ? 1 : 2)
            .ThenBy(size => System.Math.Abs(size - idealPx));

        foreach (var size in sizes)
        {
            var key = $"{Symbol}_{IconVariant}_{size}";
            if (TryFindResource(key) is Geometry geometry)
            {
                Geometry = geometry;
                return;
            }
        }

        // No size has a resource for this symbol and variant, so the icon renders nothing.
        Geometry = null;
    }


    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        UpdateGeometry();
    }
}
