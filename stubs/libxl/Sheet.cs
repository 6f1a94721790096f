// Stand-in for libxl (Sheet): zero-based cell writes, column widths and split panes on a ClosedXML worksheet.
using System;
using ClosedXML.Excel;

namespace libxl;

public class Sheet
{
    private readonly IXLWorksheet worksheet;

    internal Sheet(IXLWorksheet worksheet)
    {
        this.worksheet = worksheet;
    }

    /// <summary>
    /// Writes text to the zero-based cell, with the format when one is given.
    /// </summary>
    public bool writeStr(int row, int col, string value, Format format = null)
    {
        var cell = worksheet.Cell(row + 1, col + 1);
        cell.Value = value ?? string.Empty;
        format?.ApplyTo(cell.Style);
        return true;
    }

    /// <summary>
    /// Sets the width (in characters) of the zero-based columns colFirst..colLast; a width of -1
    /// fits each column to its contents.
    /// </summary>
    public bool setCol(int colFirst, int colLast, double width, Format format = null, bool hidden = false)
    {
        if (colFirst < 0 || colLast < colFirst)
        {
            return false;
        }

        var columns = worksheet.Columns(colFirst + 1, colLast + 1);
        if (width < 0)
        {
            columns.AdjustToContents();
        }
        else
        {
            columns.Width = width;
        }

        if (format != null)
        {
            format.ApplyTo(columns.Style);
        }

        if (hidden)
        {
            columns.Hide();
        }

        return true;
    }

    /// <summary>
    /// One past the zero-based index of the last used column, so 0 for an empty sheet.
    /// </summary>
    public int lastCol()
    {
        return worksheet.LastColumnUsed()?.ColumnNumber() ?? 0;
    }

    /// <summary>
    /// Freezes the rows above row and the columns left of col.
    /// </summary>
    public void split(int row, int col)
    {
        worksheet.SheetView.Freeze(Math.Max(row, 0), Math.Max(col, 0));
    }
}
