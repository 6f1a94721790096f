// Stand-in for Telerik.Documents.SpreadsheetStreaming (SpreadCellStyle, SpreadHorizontalAlignment): a named workbook style (fill, font colour, bold, number format, alignment) applied as ClosedXML cell formatting.
using System;
using ClosedXML.Excel;

namespace Telerik.Documents.SpreadsheetStreaming;

public enum SpreadHorizontalAlignment
{
    General,
    Left,
    Center,
    Right
}

/// <summary>
/// A named style shared by every cell whose format refers to it. ClosedXML has no named cell
/// styles, so the settings are copied onto each cell when its format is set.
/// </summary>
public class SpreadCellStyle
{
    internal SpreadCellStyle(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public SpreadPatternFill Fill { get; set; }

    public SpreadThemableColor ForeColor { get; set; }

    public SpreadHorizontalAlignment HorizontalAlignment { get; set; }

    public bool IsBold { get; set; }

    public string NumberFormat { get; set; }

    /// <summary>
    /// Font size in points for the built-in heading and title styles; null keeps the default.
    /// </summary>
    internal double? FontSize { get; set; }

    internal void ApplyTo(IXLStyle style)
    {
        if (Fill != null)
        {
            style.Fill.PatternType = XLFillPatternValues.Solid;
            style.Fill.PatternColor = Fill.PatternColor.ToXLColor();
            style.Fill.BackgroundColor = Fill.PatternColor.ToXLColor();
        }

        if (ForeColor != null)
        {
            style.Font.FontColor = ForeColor.ToXLColor();
        }

        if (IsBold)
        {
            style.Font.Bold = true;
        }

        if (FontSize.HasValue)
        {
            style.Font.FontSize = FontSize.Value;
        }

        if (!string.IsNullOrEmpty(NumberFormat))
        {
            style.NumberFormat.Format = NumberFormat;
        }

        style.Alignment.Horizontal = HorizontalAlignment switch
        {
            SpreadHorizontalAlignment.Left => XLAlignmentHorizontalValues.Left,
            SpreadHorizontalAlignment.Center => XLAlignmentHorizontalValues.Center,
            SpreadHorizontalAlignment.Right => XLAlignmentHorizontalValues.Right,
            _ => XLAlignmentHorizontalValues.General
        };
    }
}
