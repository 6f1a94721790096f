// Stand-in for QuestPDF (laid-out horizontal bands that the paginator stacks onto pages), built on PDFsharp 6.2.4.
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>
/// A laid-out strip of content of fixed width and height. Pages are filled by stacking bands; a
/// band that is too tall for a whole page may split itself.
/// </summary>
internal abstract class Band
{
    internal const float Epsilon = 0.01f;

    internal float Width { get; init; }

    internal float Height { get; init; }

    /// <summary>
    /// The band must not end a page: it is moved with the band that follows it (table headers).
    /// </summary>
    internal bool KeepWithNext { get; set; }

    /// <summary>
    /// Drawn first when this band starts a page after a break (the header of its table).
    /// </summary>
    internal Band RepeatHeader { get; set; }

    /// <summary>
    /// Draws the band with its top-left corner at (x, y); <paramref name="height"/> is at least
    /// Height and may be more when the band is stretched to a row's height.
    /// </summary>
    internal abstract void Draw(DrawContext context, double x, double y, double height);

    /// <summary>
    /// Splits into a head of at most <paramref name="available"/> points and the rest; false when
    /// nothing fits or the band cannot split.
    /// </summary>
    internal virtual bool TrySplit(float available, out Band head, out Band tail)
    {
        head = null;
        tail = null;
        return false;
    }

    /// <summary>
    /// An empty band carrying only this band's backgrounds, used to keep a cell's background on the
    /// part of a split row where the cell has no content left; null when there is nothing to draw.
    /// </summary>
    internal virtual Band CreateFiller() => null;

    /// <summary>
    /// Splits a stack of bands at <paramref name="available"/> points.
    /// </summary>
    internal static void SplitStack(IReadOnlyList<Band> bands, float available, List<Band> head, List<Band> tail)
    {
        float used = 0;
        var index = 0;
        for (; index < bands.Count; index++)
        {
            var band = bands[index];
            if (used + band.Height <= available + Epsilon)
            {
                head.Add(band);
                used += band.Height;
                continue;
            }

            if (band.TrySplit(available - used, out var bandHead, out var bandTail))
            {
                head.Add(bandHead);
                tail.Add(bandTail);
                index++;
            }

            break;
        }

        for (; index < bands.Count; index++)
        {
            tail.Add(bands[index]);
        }
    }

    /// <summary>
    /// Draws a stack top to bottom; the last band takes whatever height is left.
    /// </summary>
    internal static void DrawStack(IReadOnlyList<Band> bands, DrawContext context, double x, double y, double height)
    {
        var top = y;
        for (var i = 0; i < bands.Count; i++)
        {
            var band = bands[i];
            var bandHeight = i == bands.Count - 1 ? Math.Max(band.Height, y + height - top) : band.Height;
            band.Draw(context, x, top, bandHeight);
            top += band.Height;
        }
    }
}

internal sealed class PageBreakBand : Band
{
    internal override void Draw(DrawContext context, double x, double y, double height)
    {
    }
}

/// <summary>
/// What one wrapper adds around its content: padding, a background, a section anchor or a link.
/// </summary>
internal sealed class Decoration
{
    internal float Left { get; init; }

    internal float Top { get; init; }

    internal float Right { get; init; }

    internal float Bottom { get; init; }

    internal Color? Background { get; init; }

    internal string Section { get; init; }

    internal string Link { get; init; }
}

/// <summary>
/// One band of wrapped content. Top padding belongs to the first band of the content and bottom
/// padding to the last, so padding and backgrounds stay continuous when the content is split.
/// </summary>
internal sealed class DecoratedBand : Band
{
    private readonly Band inner;
    private readonly Decoration decoration;
    private readonly bool isFirst;
    private readonly bool isLast;

    internal DecoratedBand(Band inner, Decoration decoration, bool isFirst, bool isLast, float width)
    {
        this.inner = inner;
        this.decoration = decoration;
        this.isFirst = isFirst;
        this.isLast = isLast;
        Width = width;
        Height = TopPadding + (inner?.Height ?? 0) + BottomPadding;
        KeepWithNext = inner?.KeepWithNext ?? false;
        if (inner?.RepeatHeader != null)
        {
            RepeatHeader = new DecoratedBand(inner.RepeatHeader, decoration, false, false, width);
        }
    }

    private float TopPadding => isFirst ? decoration.Top : 0;

    private float BottomPadding => isLast ? decoration.Bottom : 0;

    internal override void Draw(DrawContext context, double x, double y, double height)
    {
        if (decoration.Background.HasValue)
        {
            context.FillRectangle(decoration.Background.Value, x, y, Width, height);
        }

        if (isFirst && decoration.Section != null)
        {
            context.RegisterSection(decoration.Section, y);
        }

        if (decoration.Link != null)
        {
            context.RegisterLink(decoration.Link, x, y, Width, height);
        }

        inner?.Draw(context, x + decoration.Left, y + TopPadding, Math.Max(inner.Height, height - TopPadding - BottomPadding));
    }

    internal override bool TrySplit(float available, out Band head, out Band tail)
    {
        head = null;
        tail = null;
        if (inner == null || !inner.TrySplit(available - TopPadding, out var innerHead, out var innerTail))
        {
            return false;
        }

        head = new DecoratedBand(innerHead, decoration, isFirst, false, Width);
        tail = new DecoratedBand(innerTail, decoration, false, isLast, Width);
        return true;
    }

    internal override Band CreateFiller()
    {
        var innerFiller = inner?.CreateFiller();
        if (innerFiller == null && !decoration.Background.HasValue)
        {
            return null;
        }

        return new DecoratedBand(innerFiller, decoration, false, false, Width);
    }
}

/// <summary>
/// Bands kept together as one (ShowEntire, repeated table headers).
/// </summary>
internal sealed class StackBand : Band
{
    private readonly List<Band> bands;

    internal StackBand(List<Band> bands, float width)
    {
        this.bands = bands;
        Width = width;
        float height = 0;
        foreach (var band in bands)
        {
            height += band.Height;
        }

        Height = height;
    }

    internal override void Draw(DrawContext context, double x, double y, double height)
    {
        DrawStack(bands, context, x, y, height);
    }

    internal override bool TrySplit(float available, out Band head, out Band tail)
    {
        var headBands = new List<Band>();
        var tailBands = new List<Band>();
        SplitStack(bands, available, headBands, tailBands);
        head = headBands.Count > 0 && tailBands.Count > 0 ? new StackBand(headBands, Width) : null;
        tail = head != null ? new StackBand(tailBands, Width) : null;
        return head != null;
    }
}

/// <summary>
/// Cells side by side (a row or a table row); its height is the tallest cell's, and every cell is
/// stretched to it.
/// </summary>
internal sealed class HorizontalBand : Band
{
    private readonly List<HorizontalCell> cells;

    internal HorizontalBand(List<HorizontalCell> cells, float width)
    {
        this.cells = cells;
        Width = width;
        float height = 0;
        foreach (var cell in cells)
        {
            height = Math.Max(height, cell.Height);
        }

        Height = height;
    }

    internal override void Draw(DrawContext context, double x, double y, double height)
    {
        foreach (var cell in cells)
        {
            DrawStack(cell.Bands, context, x + cell.X, y, height);
        }
    }

    internal override bool TrySplit(float available, out Band head, out Band tail)
    {
        head = null;
        tail = null;
        var progress = false;
        var remaining = false;
        var heads = new List<HorizontalCell>();
        var tails = new List<HorizontalCell>();
        foreach (var cell in cells)
        {
            var cellHead = new List<Band>();
            var cellTail = new List<Band>();
            SplitStack(cell.Bands, available, cellHead, cellTail);
            progress |= cellHead.Count > 0;
            remaining |= cellTail.Count > 0;
            if (cellHead.Count == 0 && cell.Bands.Count > 0)
            {
                AddFiller(cellHead, cell.Bands[0]);
            }

            if (cellTail.Count == 0 && cell.Bands.Count > 0)
            {
                AddFiller(cellTail, cell.Bands[cell.Bands.Count - 1]);
            }

            heads.Add(new HorizontalCell(cell.X, cell.Width, cellHead));
            tails.Add(new HorizontalCell(cell.X, cell.Width, cellTail));
        }

        if (!progress || !remaining)
        {
            return false;
        }

        head = new HorizontalBand(heads, Width);
        tail = new HorizontalBand(tails, Width);
        return true;
    }

    private static void AddFiller(List<Band> target, Band source)
    {
        var filler = source.CreateFiller();
        if (filler != null)
        {
            target.Add(filler);
        }
    }
}

internal sealed class HorizontalCell
{
    internal HorizontalCell(float x, float width, List<Band> bands)
    {
        X = x;
        Width = width;
        Bands = bands;
        float height = 0;
        foreach (var band in bands)
        {
            height += band.Height;
        }

        Height = height;
    }

    internal float X { get; }

    internal float Width { get; }

    internal List<Band> Bands { get; }

    internal float Height { get; }
}

internal sealed class ImageBand : Band
{
    private readonly XImage image;
    private readonly float imageWidth;

    internal ImageBand(XImage image, float imageWidth, float imageHeight, float width)
    {
        this.image = image;
        this.imageWidth = imageWidth;
        Width = width;
        Height = imageHeight;
    }

    internal override void Draw(DrawContext context, double x, double y, double height)
    {
        context.Graphics.DrawImage(image, x, y, imageWidth, Height);
    }
}

/// <summary>
/// A piece of a text line drawn with one font and colour.
/// </summary>
internal sealed class TextFragment
{
    internal float X { get; init; }

    internal float Width { get; init; }

    internal string Text { get; init; }

    internal FontInfo Font { get; init; }

    internal Color? Color { get; init; }

    internal bool Underline { get; init; }

    internal string Link { get; init; }
}

internal sealed class TextLineBand : Band
{
    private readonly List<TextFragment> fragments;
    private readonly float baseline;

    internal TextLineBand(List<TextFragment> fragments, float baseline, float height, float width)
    {
        this.fragments = fragments;
        this.baseline = baseline;
        Height = height;
        Width = width;
    }

    internal override void Draw(DrawContext context, double x, double y, double height)
    {
        foreach (var fragment in fragments)
        {
            context.DrawText(fragment, x + fragment.X, y + baseline);
            if (fragment.Link != null)
            {
                context.RegisterLink(fragment.Link, x + fragment.X, y, fragment.Width, Height);
            }
        }
    }
}

/// <summary>
/// Text holding a page number: laid out again when drawn, once the page number is known.
/// </summary>
internal sealed class DynamicTextBand : Band
{
    private readonly List<TextPiece> pieces;
    private readonly HorizontalAlignment alignment;
    private readonly FontInfo baseFont;

    internal DynamicTextBand(List<TextPiece> pieces, float width, HorizontalAlignment alignment, FontInfo baseFont)
    {
        this.pieces = pieces;
        this.alignment = alignment;
        this.baseFont = baseFont;
        Width = width;
        float height = 0;
        foreach (var line in TextLayout.BuildLines(pieces, width, alignment, baseFont, 1))
        {
            height += line.Height;
        }

        Height = height;
    }

    internal override void Draw(DrawContext context, double x, double y, double height)
    {
        var top = y;
        foreach (var line in TextLayout.BuildLines(pieces, Width, alignment, baseFont, context.PageNumber))
        {
            line.Draw(context, x, top, line.Height);
            top += line.Height;
        }
    }
}
