// Stand-in for Telerik.Documents.SpreadsheetStreaming (IWorkbookExporter): a ClosedXML workbook filled sheet by sheet and saved to the caller's stream on Dispose.
using System;
using System.IO;
using ClosedXML.Excel;

namespace Telerik.Documents.SpreadsheetStreaming;

/// <summary>
/// A workbook being written: worksheets plus the named cell styles the cells refer to.
/// </summary>
public interface IWorkbookExporter : IDisposable
{
    SpreadCellStyleCollection CellStyles { get; }

    IWorksheetExporter CreateWorksheetExporter(string name);
}

internal sealed class WorkbookExporter : IWorkbookExporter
{
    private readonly Stream stream;
    private XLWorkbook workbook = new();

    public WorkbookExporter(Stream stream)
    {
        this.stream = stream;
    }

    public SpreadCellStyleCollection CellStyles { get; } = new();

    public IWorksheetExporter CreateWorksheetExporter(string name)
    {
        ObjectDisposedException.ThrowIf(workbook == null, this);
        return new WorksheetExporter(workbook.Worksheets.Add(name));
    }

    /// <summary>
    /// Saves the workbook to the stream. A workbook needs at least one sheet to be valid, so an
    /// empty one gets a blank sheet.
    /// </summary>
    public void Dispose()
    {
        if (workbook == null)
        {
            return;
        }

        var book = workbook;
        workbook = null;
        try
        {
            if (book.Worksheets.Count == 0)
            {
                book.Worksheets.Add();
            }

            book.SaveAs(stream);
            stream.Flush();
        }
        finally
        {
            book.Dispose();
        }
    }
}
