// Stand-in for Telerik.Documents.SpreadsheetStreaming (ICellExporter): writes a value, formula and format into one ClosedXML cell.
using System;
using ClosedXML.Excel;

namespace Telerik.Documents.SpreadsheetStreaming;

public interface ICellExporter : IDisposable
{
    void SetValue(string value);

    void SetValue(double value);

    void SetValue(bool value);

    void SetValue(DateTime value);

    void SetFormula(string value);

    void SetFormat(SpreadCellFormat cellFormat);
}

internal sealed class CellExporter : ICellExporter
{
    /// <summary>
    /// The most characters an Excel cell can hold.
    /// </summary>
    private const int MaxCellTextLength = 32767;

    private readonly IXLCell cell;

    public CellExporter(IXLCell cell)
    {
        this.cell = cell;
    }

    /// <summary>
    /// Always stored as text (a leading '=' is not a formula). Text past Excel's cell limit is cut.
    /// </summary>
    public void SetValue(string value)
    {
        value ??= string.Empty;
        if (value.Length > MaxCellTextLength)
        {
            value = value.Substring(0, MaxCellTextLength);
        }

        cell.Value = value;
    }

    public void SetValue(double value)
    {
        cell.Value = value;
    }

    public void SetValue(bool value)
    {
        cell.Value = value;
    }

    /// <summary>
    /// Stored as an Excel date serial; the cell format decides how it is shown.
    /// </summary>
    public void SetValue(DateTime value)
    {
        cell.Value = value;
    }

    /// <summary>
    /// Formula text with or without the leading '='.
    /// </summary>
    public void SetFormula(string value)
    {
        cell.FormulaA1 = value;
    }

    public void SetFormat(SpreadCellFormat cellFormat)
    {
        ArgumentNullException.ThrowIfNull(cellFormat);
        cellFormat.ApplyTo(cell.Style);
    }

    public void Dispose()
    {
    }
}
