// Stand-in for libxl (XmlBook): an .xlsx workbook kept in a ClosedXML workbook and written by save().
using System;
using ClosedXML.Excel;

namespace libxl;

/// <summary>
/// Workbook in libxl's API shape: zero-based sheet indexes, formats and fonts made by the book.
/// </summary>
public class XmlBook
{
    private readonly XLWorkbook workbook = new();

    /// <summary>
    /// Colours are given as RGB values rather than palette indexes. The callers set it but write no
    /// colours, so it has no effect here.
    /// </summary>
    public bool rgbMode { get; set; }

    /// <summary>
    /// Records the licence name and key the caller passes. The stand-in checks nothing with them.
    /// </summary>
    public void setKey(string name, string key)
    {
        LicenseName = name;
        LicenseKey = key;
    }

    internal string LicenseName { get; private set; }

    internal string LicenseKey { get; private set; }

    /// <summary>
    /// Inserts a new sheet at the zero-based index (clamped to the end) and returns it.
    /// </summary>
    public Sheet insertSheet(int index, string name)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        var position = Math.Min(index, workbook.Worksheets.Count) + 1;
        return new Sheet(workbook.Worksheets.Add(name, position));
    }

    public Format addFormat()
    {
        return new Format();
    }

    public Font addFont()
    {
        return new Font();
    }

    /// <summary>
    /// Writes the workbook to the path; useTempFile only mattered for the original's memory use.
    /// Errors surface as exceptions.
    /// </summary>
    public bool save(string filename, bool useTempFile)
    {
        ArgumentException.ThrowIfNullOrEmpty(filename);
        if (workbook.Worksheets.Count == 0)
        {
            workbook.Worksheets.Add();
        }

        workbook.SaveAs(filename);
        return true;
    }
}
