// Stand-in for Telerik.Documents.SpreadsheetStreaming (IWorksheetExporter): writes rows, columns, merges and view settings into a ClosedXML worksheet in order.
using System;
using ClosedXML.Excel;

namespace Telerik.Documents.SpreadsheetStreaming;

/// <summary>
/// A worksheet being written top to bottom: columns first, then rows; each new row or column
/// exporter takes the next index. Indexes given to MergeCells are zero-based.
/// </summary>
public interface IWorksheetExporter : IDisposable
{
    IWorksheetViewExporter CreateWorksheetViewExporter();

    IColumnExporter CreateColumnExporter();

    IRowExporter CreateRowExporter();

    void SkipRows(int count);

    void MergeCells(int fromRowIndex, int fromColumnIndex, int toRowIndex, int toColumnIndex);
}

internal sealed class WorksheetExporter : IWorksheetExporter
{
    private readonly IXLWorksheet worksheet;
    private int nextRowIndex;
    private int nextColumnIndex;

    public WorksheetExporter(IXLWorksheet worksheet)
    {
        this.worksheet = worksheet;
    }

    public IWorksheetViewExporter CreateWorksheetViewExporter()
    {
        return new WorksheetViewExporter(worksheet);
    }

    public IColumnExporter CreateColumnExporter()
    {
        if (nextColumnIndex >= XLHelper.MaxColumnNumber)
        {
            throw new ArgumentOutOfRangeException(nameof(nextColumnIndex), "The worksheet has no more columns.");
        }

        return new ColumnExporter(worksheet.Column(++nextColumnIndex));
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException once the sheet is full (1,048,576 rows); the report
    /// writer catches that and continues on a new sheet.
    /// </summary>
    public IRowExporter CreateRowExporter()
    {
        if (nextRowIndex >= XLHelper.MaxRowNumber)
        {
            throw new ArgumentOutOfRangeException(nameof(nextRowIndex), "The worksheet has no more rows.");
        }

        return new RowExporter(worksheet.Row(++nextRowIndex));
    }

    public void SkipRows(int count)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(count);
        nextRowIndex = Math.Min(nextRowIndex + count, XLHelper.MaxRowNumber);
    }

    public void MergeCells(int fromRowIndex, int fromColumnIndex, int toRowIndex, int toColumnIndex)
    {
        worksheet.Range(fromRowIndex + 1, fromColumnIndex + 1, toRowIndex + 1, toColumnIndex + 1).Merge();
    }

    /// <summary>
    /// Nothing to flush: the whole workbook is saved when the workbook exporter is disposed.
    /// </summary>
    public void Dispose()
    {
    }
}
