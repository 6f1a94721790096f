/*
 * Decides whether a color counts as dark by computing its relative luminance from gamma-expanded
 * channels and, at or above a fixed cutoff, comparing its contrast ratio against pure white and
 * pure black.
 */
using System;
using System.Windows.Media;

public static class ContrastHelper
{
    public static bool IsDark(Color color)
    {
        // Fully transparent colors are never dark, whatever their RGB channels.
        if (color.A == 0)
        {
            return false;
        }

        double luminance = GetRelativeLuminance(color);
        if (luminance < 0.4)
        {
            return true;
        }

        // Example: luminance 0.5 gives 1.05/0.55 ≈ 1.9 against white and 0.55/0.05 = 11 against
        // black, so the result is false.
        double contrastWithWhite = GetContrastRatio(luminance, 1d);
        double contrastWithBlack = GetContrastRatio(luminance, 0d);
        return contrastWithWhite >= contrastWithBlack;
    }

    private static double GetRelativeLuminance(Color color)
    {
        double red = Linearize(color.R / 255d);
        double green = Linearize(color.G / 255d);
        double blue = Linearize(color.B / 255d);
        return 0.2126 * red + 0.7152 * green + 0.0722 * blue;
    }

    private static double Linearize(double channel)
    {
        if (channel <= 0.03928)
        {
            return channel / 12.92;
        }

        return Math.Pow((channel + 0.055) / 1.055, 2.4);
    }

    private static double GetContrastRatio(double first, double second)
    {
        double lighter = Math.Max(first, second);
        double darker = Math.Min(first, second);
        return (lighter + 0.05) / (darker + 0.05);
    }
}
