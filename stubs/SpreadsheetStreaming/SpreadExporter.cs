// Stand-in for Telerik.Documents.SpreadsheetStreaming (SpreadExporter, SpreadDocumentFormat): opens a workbook exporter that writes a real .xlsx through ClosedXML.
using System;
using System.IO;

namespace Telerik.Documents.SpreadsheetStreaming;

/// <summary>
/// The file formats the exporter can write. Only .xlsx is used by the callers.
/// </summary>
public enum SpreadDocumentFormat
{
    Xlsx
}

/// <summary>
/// Entry point: creates a workbook exporter over a caller-owned stream. The workbook is written to
/// the stream when the exporter is disposed; the stream itself stays open for the caller to close.
/// </summary>
public static class SpreadExporter
{
    public static IWorkbookExporter CreateWorkbookExporter(SpreadDocumentFormat documentFormat, Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        if (documentFormat != SpreadDocumentFormat.Xlsx)
        {
            throw new NotSupportedException("Only SpreadDocumentFormat.Xlsx is supported.");
        }

        return new WorkbookExporter(stream);
    }
}
