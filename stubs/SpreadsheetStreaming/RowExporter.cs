// Stand-in for Telerik.Documents.SpreadsheetStreaming (IRowExporter): one ClosedXML worksheet row, filled cell by cell from the left.
using System;
using ClosedXML.Excel;

namespace Telerik.Documents.SpreadsheetStreaming;

public interface IRowExporter : IDisposable
{
    ICellExporter CreateCellExporter();

    void SetOutlineLevel(int value);
}

internal sealed class RowExporter : IRowExporter
{
    private readonly IXLRow row;
    private int nextCellIndex;

    public RowExporter(IXLRow row)
    {
        this.row = row;
    }

    public ICellExporter CreateCellExporter()
    {
        if (nextCellIndex >= XLHelper.MaxColumnNumber)
        {
            throw new ArgumentOutOfRangeException(nameof(nextCellIndex), "The row has no more cells.");
        }

        return new CellExporter(row.Cell(++nextCellIndex));
    }

    /// <summary>
    /// Groups the row under the rows above it (Excel allows levels 0 to 7).
    /// </summary>
    public void SetOutlineLevel(int value)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(value);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(value, 7);
        row.OutlineLevel = value;
    }

    public void Dispose()
    {
    }
}
