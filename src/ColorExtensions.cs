using System;
using System.Windows.Media;

public static class ColorExtensions
{
    public static string ToHexString(Color color) => $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>
    /// Packs as 0x00BBGGRR with red in the low byte, and alpha is dropped. Example: R=0x12, G=0x34,
    /// B=0x56 gives 0x563412.
    /// </summary>
    public static int ToRgbInt(Color color) => color.R | (color.G << 8) | (color.B << 16);

    public static (double R, double G, double B) ToNormalizedTuple(Color color) => (color.R / 255.0, color.G / 255.0, color.B / 255.0);

    // Creates a System.Windows.Media.Color instance from a color string.
    public static Color FromString(string hex) => (Color?)ColorConverter.ConvertFromString(hex) ?? Colors.Black;

    /// <summary>
    /// Returns a shade of color with added alpha transparency
    /// </summary>
    /// <param name="color">The System.Windows.Media.Color instance to add transparency to</param>
    /// <param name="alpha">The transparency amount to use, 0 = Transparent, 255 = Opaque</param>
    /// <returns>An ARGB representation of the color with transparency added</returns>
    public static Color WithAlpha(Color color, byte alpha) => Color.FromArgb(alpha, color.R, color.G, color.B);

    public static Color FromArgbLong(long value)
    {
        // Reads the low 32 bits as 0xAARRGGBB; any higher bits are ignored. Example: 0x80FF0000
        // gives half-transparent red.
        byte a = (byte)((value >> 24) & 0xFF);
        byte r = (byte)((value >> 16) & 0xFF);
        byte g = (byte)((value >> 8) & 0xFF);
        byte b = (byte)(value & 0xFF);
        return Color.FromArgb(a, r, g, b);
    }

    /// <summary>
    /// alpha is a percent from 0 to 100, clamped before the cast. Example: 50 gives 127.
    /// </summary>
    public static Color WithOpacityPercent(double alpha, Color color) => Color.FromArgb((byte)Math.Clamp(alpha / 100 * 255, 0, 255), color.R, color.G, color.B);

    // A negative percent darkens the color, a positive one brightens it.
    public static Color AdjustBrightness(Color color, float percent)
    {
        float r = color.R, g = color.G, b = color.B;

        // percent is expected in -1..1. Darkening scales toward 0, e.g. -0.25 with R=200 gives
        // 150; brightening moves toward 255, e.g. 0.5 with R=100 gives 177.
        if (percent < 0)
        {
            percent++;
            r *= percent;
            g *= percent;
            b *= percent;
        }
        else
        {
            r = (255 - r) * percent + r;
            g = (255 - g) * percent + g;
            b = (255 - b) * percent + b;
        }

        // Clamping before the byte cast keeps out-of-range percents from wrapping around. Alpha is
        // kept.
        return Color.FromArgb(color.A, (byte)Math.Clamp(r, 0, 255), (byte)Math.Clamp(g, 0, 255), (byte)Math.Clamp(b, 0, 255));
    }
}
