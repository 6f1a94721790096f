// Stand-in for Telerik.Documents.SpreadsheetStreaming (SpreadCellFormat): a per-cell format that refers to a named cell style and may override its number format.
using ClosedXML.Excel;

namespace Telerik.Documents.SpreadsheetStreaming;

public class SpreadCellFormat
{
    /// <summary>
    /// The named workbook style the cell uses; null keeps the default look.
    /// </summary>
    public SpreadCellStyle CellStyle { get; set; }

    /// <summary>
    /// Excel number format code; when set it wins over the style's number format.
    /// </summary>
    public string NumberFormat { get; set; }

    /// <summary>
    /// Copies the style's current settings, then this format's own, onto a ClosedXML cell style.
    /// </summary>
    internal void ApplyTo(IXLStyle style)
    {
        CellStyle?.ApplyTo(style);
        if (!string.IsNullOrEmpty(NumberFormat))
        {
            style.NumberFormat.Format = NumberFormat;
        }
    }
}
