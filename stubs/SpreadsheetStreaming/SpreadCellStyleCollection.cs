// Stand-in for Telerik.Documents.SpreadsheetStreaming (SpreadCellStyleCollection): the workbook's named cell styles, seeded with Excel's built-in Normal, Title and Heading 1-4.
using System;
using System.Collections.Generic;

namespace Telerik.Documents.SpreadsheetStreaming;

/// <summary>
/// Style names compare without case, as in Excel.
/// </summary>
public class SpreadCellStyleCollection
{
    private readonly Dictionary<string, SpreadCellStyle> styles = new(StringComparer.OrdinalIgnoreCase);

    internal SpreadCellStyleCollection()
    {
        AddBuiltIn("Normal", null, false);
        AddBuiltIn("Title", 18d, false);
        AddBuiltIn("Heading 1", 15d, true);
        AddBuiltIn("Heading 2", 13d, true);
        AddBuiltIn("Heading 3", 11d, true);
        AddBuiltIn("Heading 4", 11d, true);
    }

    public bool Contains(string styleName)
    {
        return styleName != null && styles.ContainsKey(styleName);
    }

    /// <summary>
    /// Adds a new, empty style. Callers check Contains first; a name already present throws.
    /// </summary>
    public SpreadCellStyle Add(string styleName)
    {
        ArgumentException.ThrowIfNullOrEmpty(styleName);
        if (styles.ContainsKey(styleName))
        {
            throw new ArgumentException("A cell style with this name already exists: " + styleName, nameof(styleName));
        }

        var style = new SpreadCellStyle(styleName);
        styles.Add(styleName, style);
        return style;
    }

    /// <summary>
    /// Returns the named style. A name the stand-in does not know yet (a built-in style of the
    /// original library) is added as a plain style, so callers never get null.
    /// </summary>
    public SpreadCellStyle GetByName(string styleName)
    {
        ArgumentException.ThrowIfNullOrEmpty(styleName);
        return styles.TryGetValue(styleName, out var style) ? style : Add(styleName);
    }

    private void AddBuiltIn(string styleName, double? fontSize, bool isBold)
    {
        var style = Add(styleName);
        style.FontSize = fontSize;
        style.IsBold = isBold;
    }
}
