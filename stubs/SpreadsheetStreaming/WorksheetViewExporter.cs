// Stand-in for Telerik.Documents.SpreadsheetStreaming (IWorksheetViewExporter): frozen panes, gridlines and row/column headers of a ClosedXML worksheet.
using System;
using ClosedXML.Excel;

namespace Telerik.Documents.SpreadsheetStreaming;

public interface IWorksheetViewExporter : IDisposable
{
    void SetFreezePanes(int rowsCount, int columnsCount);

    void SetShouldShowGridLines(bool value);

    void SetShouldShowRowColumnHeaders(bool value);
}

internal sealed class WorksheetViewExporter : IWorksheetViewExporter
{
    private readonly IXLWorksheet worksheet;

    public WorksheetViewExporter(IXLWorksheet worksheet)
    {
        this.worksheet = worksheet;
    }

    /// <summary>
    /// Keeps the given number of top rows and left columns in view while scrolling.
    /// </summary>
    public void SetFreezePanes(int rowsCount, int columnsCount)
    {
        worksheet.SheetView.Freeze(rowsCount, columnsCount);
    }

    public void SetShouldShowGridLines(bool value)
    {
        worksheet.ShowGridLines = value;
    }

    public void SetShouldShowRowColumnHeaders(bool value)
    {
        worksheet.ShowRowColHeaders = value;
    }

    public void Dispose()
    {
    }
}
