// Stand-in for QuestPDF (QuestPDF.Fluent: TableDescriptor, TableCellDescriptor, TableColumnsDefinitionDescriptor, ColumnSpan), built on PDFsharp 6.2.4: tables with relative columns and a repeated header.
using System;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// A table. Cells fill the rows left to right in the order they are added; a cell that does not fit
/// in what is left of a row starts the next row.
/// </summary>
public sealed class TableDescriptor
{
    internal TableElement Element { get; } = new TableElement();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
    {
        handler(new TableColumnsDefinitionDescriptor(Element));
    }

    /// <summary>
    /// Header cells; the header is drawn above the rows on every page the table spans.
    /// </summary>
    public void Header(Action<TableCellDescriptor> handler)
    {
        handler(new TableCellDescriptor(Element));
    }

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        Element.Cells.Add(cell);
        return cell;
    }
}

/// <summary>
/// Adds cells to the header of a table.
/// </summary>
public sealed class TableCellDescriptor
{
    private readonly TableElement table;

    internal TableCellDescriptor(TableElement table)
    {
        this.table = table;
    }

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        table.HeaderCells.Add(cell);
        return cell;
    }
}

/// <summary>
/// Adds columns to a table; each relative column gets a share of the width proportional to its size.
/// </summary>
public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement table;

    internal TableColumnsDefinitionDescriptor(TableElement table)
    {
        this.table = table;
    }

    public void RelativeColumn(float size = 1)
    {
        table.Columns.Add(size);
    }
}

public static class TableCellExtensions
{
    /// <summary>
    /// Number of columns the cell covers, at least 1.
    /// </summary>
    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        if (cell is not TableCell tableCell)
        {
            throw new ArgumentException("The cell was not created by a table descriptor.", nameof(cell));
        }

        tableCell.ColumnSpan = Math.Max(1u, columns);
        return cell;
    }
}
