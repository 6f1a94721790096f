// Stand-in for Telerik.Documents.SpreadsheetStreaming (SpreadColor, SpreadThemableColor, SpreadPatternFill): RGB colours and solid fills, turned into ClosedXML colours.
using ClosedXML.Excel;

namespace Telerik.Documents.SpreadsheetStreaming;

public class SpreadColor
{
    public SpreadColor(byte r, byte g, byte b)
    {
        R = r;
        G = g;
        B = b;
    }

    public byte R { get; }

    public byte G { get; }

    public byte B { get; }
}

/// <summary>
/// A colour that could come from the theme; the callers only make fixed RGB ones.
/// </summary>
public class SpreadThemableColor
{
    private SpreadThemableColor(SpreadColor localValue)
    {
        LocalValue = localValue;
    }

    public SpreadColor LocalValue { get; }

    public static SpreadThemableColor FromSpreadColor(SpreadColor color)
    {
        return new SpreadThemableColor(color ?? new SpreadColor(0, 0, 0));
    }

    internal XLColor ToXLColor()
    {
        return XLColor.FromArgb(LocalValue.R, LocalValue.G, LocalValue.B);
    }
}

public class SpreadPatternFill
{
    private SpreadPatternFill(SpreadThemableColor patternColor)
    {
        PatternColor = patternColor;
    }

    public SpreadThemableColor PatternColor { get; }

    /// <summary>
    /// A fill that paints the whole cell in one colour.
    /// </summary>
    public static SpreadPatternFill CreateSolidFill(SpreadThemableColor color)
    {
        return new SpreadPatternFill(color ?? SpreadThemableColor.FromSpreadColor(null));
    }
}
