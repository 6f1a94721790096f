// Stand-in for Telerik.Documents.SpreadsheetStreaming (IColumnExporter): sets the width of one ClosedXML worksheet column.
using System;
using ClosedXML.Excel;

namespace Telerik.Documents.SpreadsheetStreaming;

public interface IColumnExporter : IDisposable
{
    void SetWidthInPixels(double value);
}

internal sealed class ColumnExporter : IColumnExporter
{
    /// <summary>
    /// Width in pixels of one digit of the default font (Calibri 11), the unit of Excel column
    /// widths.
    /// </summary>
    private const double PixelsPerCharacter = 7d;

    /// <summary>
    /// Cell padding in pixels; ClosedXML adds it back when it writes the width.
    /// </summary>
    private const double PaddingPixels = 5d;

    private readonly IXLColumn column;

    public ColumnExporter(IXLColumn column)
    {
        this.column = column;
    }

    public void SetWidthInPixels(double value)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(value);
        column.Width = Math.Round(Math.Max(value - PaddingPixels, 0d) / PixelsPerCharacter, 2);
    }

    public void Dispose()
    {
    }
}
