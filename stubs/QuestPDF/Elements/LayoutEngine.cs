// Stand-in for QuestPDF (layout of the element tree into bands), built on PDFsharp 6.2.4: a simple flow layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>
/// What content inherits while it is laid out.
/// </summary>
internal sealed class LayoutContext
{
    internal TextStyle Style { get; init; }

    internal HorizontalAlignment Alignment { get; init; }

    /// <summary>
    /// Height of the content area of an empty page.
    /// </summary>
    internal float PageHeight { get; init; }

    internal FontCache Fonts { get; init; }

    internal ImageCache Images { get; init; }

    internal LayoutContext WithAlignment(HorizontalAlignment alignment)
    {
        return new LayoutContext { Style = Style, Alignment = alignment, PageHeight = PageHeight, Fonts = Fonts, Images = Images };
    }
}

/// <summary>
/// Turns elements into bands for a given width. Bands are produced lazily, so long columns and
/// tables are laid out while the pages are filled.
/// </summary>
internal static class LayoutEngine
{
    internal static IEnumerable<Band> Layout(Element element, float width, LayoutContext context)
    {
        width = Math.Max(width, 1f);
        switch (element)
        {
            case null:
                return Enumerable.Empty<Band>();
            case PaddingElement padding:
                return Decorate(
                    Layout(padding.Child, width - padding.Left - padding.Right, context),
                    new Decoration { Left = padding.Left, Top = padding.Top, Right = padding.Right, Bottom = padding.Bottom },
                    width);
            case BackgroundElement background:
                return Decorate(Layout(background.Child, width, context), new Decoration { Background = background.Color }, width);
            case AlignmentElement alignment:
                return Layout(alignment.Child, width, context.WithAlignment(alignment.Alignment));
            case SectionElement section:
                return Decorate(Layout(section.Child, width, context), new Decoration { Section = section.Name }, width);
            case SectionLinkElement link:
                return Decorate(Layout(link.Child, width, context), new Decoration { Link = link.Name }, width);
            case ShowEntireElement showEntire:
                return ShowEntire(showEntire, width, context);
            case Container container:
                return Layout(container.Child, width, context);
            case PageBreakElement:
                return new Band[] { new PageBreakBand() };
            case LazyElement lazy:
                return LayoutLazy(lazy, width, context);
            case ColumnElement column:
                return LayoutColumn(column, width, context);
            case RowElement row:
                return LayoutRow(row, width, context);
            case TableElement table:
                return LayoutTable(table, width, context);
            case TextElement text:
                return TextLayout.Layout(text, width, context);
            case ImageElement image:
                return LayoutImage(image, width, context);
            default:
                throw new NotSupportedException("Unknown layout element " + element.GetType().Name + ".");
        }
    }

    /// <summary>
    /// Bands laid out for a horizontal cell: page breaks have no meaning there and are dropped.
    /// </summary>
    internal static List<Band> LayoutCell(Element element, float width, LayoutContext context)
    {
        return Layout(element, width, context).Where(band => band is not PageBreakBand).ToList();
    }

    private static IEnumerable<Band> Decorate(IEnumerable<Band> bands, Decoration decoration, float width)
    {
        using (var enumerator = bands.GetEnumerator())
        {
            var pending = new List<Band>();
            Band current = null;
            var isFirst = true;
            while (enumerator.MoveNext())
            {
                var band = enumerator.Current;
                if (band is PageBreakBand)
                {
                    pending.Add(band);
                    continue;
                }

                if (current != null)
                {
                    yield return new DecoratedBand(current, decoration, isFirst, false, width);
                    isFirst = false;
                }

                foreach (var pageBreak in pending)
                {
                    yield return pageBreak;
                }

                pending.Clear();
                current = band;
            }

            // Empty content still shows its padding and background.
            yield return new DecoratedBand(current, decoration, isFirst, true, width);
            foreach (var pageBreak in pending)
            {
                yield return pageBreak;
            }
        }
    }

    private static IEnumerable<Band> ShowEntire(ShowEntireElement element, float width, LayoutContext context)
    {
        var bands = LayoutCell(element.Child, width, context);
        if (bands.Count == 0)
        {
            return bands;
        }

        var height = bands.Sum(band => band.Height);
        // Content taller than a page is returned as separate bands and split across pages in this
        // stub. QuestPDF instead stops layout with an exception when ShowEntire content cannot fit
        // even on an empty page.
        if (bands.Count == 1 || height > context.PageHeight)
        {
            return bands;
        }

        return new Band[] { new StackBand(bands, width) };
    }

    private static IEnumerable<Band> LayoutLazy(LazyElement lazy, float width, LayoutContext context)
    {
        var container = new Container();
        lazy.Handler(container);
        foreach (var band in Layout(container, width, context))
        {
            yield return band;
        }
    }

    private static IEnumerable<Band> LayoutColumn(ColumnElement column, float width, LayoutContext context)
    {
        foreach (var item in column.Items)
        {
            foreach (var band in Layout(item, width, context))
            {
                yield return band;
            }
        }
    }

    private static IEnumerable<Band> LayoutRow(RowElement row, float width, LayoutContext context)
    {
        if (row.Items.Count == 0)
        {
            yield break;
        }

        var total = row.Items.Sum(item => Math.Max(0, item.Size));
        var cells = new List<HorizontalCell>();
        float x = 0;
        foreach (var (size, item) in row.Items)
        {
            var share = total > 0 ? Math.Max(0, size) / total : 1f / row.Items.Count;
            var cellWidth = width * share;
            cells.Add(new HorizontalCell(x, cellWidth, LayoutCell(item, cellWidth, context)));
            x += cellWidth;
        }

        yield return new HorizontalBand(cells, width);
    }

    private static IEnumerable<Band> LayoutTable(TableElement table, float width, LayoutContext context)
    {
        if (table.Cells.Count == 0 && table.HeaderCells.Count == 0)
        {
            yield break;
        }

        var columnCount = table.Columns.Count;
        if (columnCount == 0)
        {
            throw new InvalidOperationException("A table with cells needs at least one column: call ColumnsDefinition with RelativeColumn.");
        }

        var total = table.Columns.Sum(size => Math.Max(0, size));
        var columnWidths = table.Columns
            .Select(size => total > 0 ? width * Math.Max(0, size) / total : width / columnCount)
            .ToArray();
        var columnOffsets = new float[columnCount + 1];
        for (var i = 0; i < columnCount; i++)
        {
            columnOffsets[i + 1] = columnOffsets[i] + columnWidths[i];
        }

        var headerBands = PlaceCells(table.HeaderCells, columnCount)
            .Select(row => (Band)BuildTableRow(row, columnOffsets, width, context))
            .ToList();
        Band repeatHeader = null;
        if (headerBands.Count > 0)
        {
            repeatHeader = new StackBand(headerBands, width);
        }

        foreach (var band in headerBands)
        {
            band.KeepWithNext = true;
            yield return band;
        }

        foreach (var row in PlaceCells(table.Cells, columnCount))
        {
            var band = BuildTableRow(row, columnOffsets, width, context);
            band.RepeatHeader = repeatHeader;
            yield return band;
        }
    }

    /// <summary>
    /// Places cells row by row, left to right; a cell wider than what is left of a row starts the
    /// next row.
    /// </summary>
    private static IEnumerable<List<(TableCell Cell, int Column, int Span)>> PlaceCells(List<TableCell> cells, int columnCount)
    {
        var row = new List<(TableCell Cell, int Column, int Span)>();
        var column = 0;
        foreach (var cell in cells)
        {
            var span = (int)Math.Min(cell.ColumnSpan, (uint)columnCount);
            if (column + span > columnCount)
            {
                yield return row;
                row = new List<(TableCell Cell, int Column, int Span)>();
                column = 0;
            }

            row.Add((cell, column, span));
            column += span;
            if (column == columnCount)
            {
                yield return row;
                row = new List<(TableCell Cell, int Column, int Span)>();
                column = 0;
            }
        }

        if (row.Count > 0)
        {
            yield return row;
        }
    }

    private static HorizontalBand BuildTableRow(List<(TableCell Cell, int Column, int Span)> row, float[] columnOffsets, float width, LayoutContext context)
    {
        var cells = new List<HorizontalCell>(row.Count);
        foreach (var (cell, column, span) in row)
        {
            var x = columnOffsets[column];
            var cellWidth = columnOffsets[column + span] - x;
            cells.Add(new HorizontalCell(x, cellWidth, LayoutCell(cell, cellWidth, context)));
        }

        return new HorizontalBand(cells, width);
    }

    private static IEnumerable<Band> LayoutImage(ImageElement element, float width, LayoutContext context)
    {
        var image = context.Images.Get(element.Data);
        var pixelWidth = Math.Max(1, image.PixelWidth);
        var pixelHeight = Math.Max(1, image.PixelHeight);
        var imageWidth = width;
        var imageHeight = width * pixelHeight / (float)pixelWidth;
        if (imageHeight > context.PageHeight)
        {
            imageHeight = context.PageHeight;
            imageWidth = imageHeight * pixelWidth / pixelHeight;
        }

        yield return new ImageBand(image, imageWidth, imageHeight, width);
    }
}

/// <summary>
/// One PDF image per distinct byte array, so a logo used on many pages is embedded once.
/// </summary>
internal sealed class ImageCache
{
    private readonly Dictionary<byte[], XImage> images = new Dictionary<byte[], XImage>(ReferenceEqualityComparer.Instance);

    internal XImage Get(byte[] data)
    {
        if (!images.TryGetValue(data, out var image))
        {
            // PDFsharp reads the stream when the document is saved, so it stays open until then.
            image = XImage.FromStream(new MemoryStream(data, false));
            images[data] = image;
        }

        return image;
    }
}
