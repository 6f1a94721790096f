/*
 * A non-focusable control that looks up a Geometry resource keyed by symbol, variant and size.
 * Loaded performs the first lookup. Later changes to Symbol, IconVariant or FontSize repeat it
 * only while the control is loaded. Sizes come from fixed buckets, tried in order: exact match,
 * then larger sizes, then smaller ones. Geometry can only be set by the control itself and becomes
 * null when no key resolves.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views;

public sealed class SymbolIcon : Control
{
    public static readonly DependencyProperty SymbolProperty =
        DependencyProperty.Register(
            nameof(Symbol),
            typeof(SymbolGlyph),
            typeof(SymbolIcon),
            new FrameworkPropertyMetadata(SymbolGlyph.Info, FrameworkPropertyMetadataOptions.AffectsRender, OnTrackedPropertyChanged));

    public static readonly DependencyProperty IconVariantProperty =
        DependencyProperty.Register(
            nameof(IconVariant),
            typeof(IconVariantKind),
            typeof(SymbolIcon),
            new FrameworkPropertyMetadata(IconVariantKind.Regular, FrameworkPropertyMetadataOptions.AffectsRender, OnTrackedPropertyChanged));

    /// <summary>
    /// There is no change callback here; ResolveGeometry is the only writer.
    /// </summary>
    public static readonly DependencyProperty GeometryProperty =
        DependencyProperty.Register(
            nameof(Geometry),
            typeof(Geometry),
            typeof(SymbolIcon),
            new FrameworkPropertyMetadata());

    static SymbolIcon()
    {
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(SymbolIcon),
            new FrameworkPropertyMetadata(typeof(SymbolIcon)));

        // The default font size becomes 16, and font-size changes trigger a new lookup, so
        // resizing can select a different bucket.
        FontSizeProperty.OverrideMetadata(
            typeof(SymbolIcon),
            new FrameworkPropertyMetadata(16.0, FrameworkPropertyMetadataOptions.AffectsRender, OnTrackedPropertyChanged));

        FocusableProperty.OverrideMetadata(
            typeof(SymbolIcon),
            new FrameworkPropertyMetadata(false));
    }

    public SymbolIcon()
    {
        Loaded += OnLoaded;
    }

    public SymbolGlyph Symbol
    {
        get => (SymbolGlyph)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    public IconVariantKind IconVariant
    {
        get => (IconVariantKind)GetValue(IconVariantProperty);
        set => SetValue(IconVariantProperty, value);
    }

    public Geometry Geometry
    {
        get => (Geometry)GetValue(GeometryProperty);
        private set => SetValue(GeometryProperty, value);
    }

    private static readonly int[] _geometryBuckets = [16, 20, 24, 32, 48];

    private static void OnTrackedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Changes made before loading are skipped; OnLoaded then resolves once using the final
        // values.
        if (d is SymbolIcon icon && icon.IsLoaded)
        {
            icon.ResolveGeometry();
        }
    }

    private void ResolveGeometry()
    {
        // Math.Round uses banker's rounding, so 20.5 becomes 20. For a FontSize of 22, the sizes
        // are tried in the order 24, 32, 48, 20, 16; for 20, the order is 20, 24, 32, 48, 16.
        var requestedSize = Math.Round(FontSize);
        var candidateSizes = _geometryBuckets
            .OrderBy(size => size == requestedSize ? 0 : size > requestedSize ? 1 : 2)
            .ThenBy(size => Math.Abs(size - requestedSize));

        foreach (var size in candidateSizes)
        {
            // The enums are formatted by name, giving keys such as "Info_Regular_16" for the
            // defaults.
            var resourceKey = $"{Symbol}_{IconVariant}_{size}";
            if (TryFindResource(resourceKey) is Geometry geometry)
            {
                Geometry = geometry;
                return;
            }
        }

        // This clears any earlier geometry when no bucket has a matching resource.
        Geometry = null;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ResolveGeometry();
    }
}
