// Stand-in for QuestPDF (layout element tree behind the fluent API), built on PDFsharp 6.2.4: what the fluent calls record, laid out later by LayoutEngine.
using System;
using System.Collections.Generic;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal abstract class Element
{
}

/// <summary>
/// A slot that takes one child. Wrappers (padding, background, ...) are containers themselves, so
/// the fluent chain keeps filling the innermost slot.
/// </summary>
internal class Container : Element, ITableCellContainer
{
    internal Element Child { get; private set; }

    internal void SetChild(Element child)
    {
        if (Child != null)
        {
            throw new InvalidOperationException("This container already has content; a container takes exactly one child.");
        }

        Child = child;
    }
}

internal enum HorizontalAlignment
{
    Left,
    Center,
    Right
}

internal sealed class TableCell : Container
{
    internal uint ColumnSpan { get; set; } = 1;
}

internal sealed class PaddingElement : Container
{
    internal float Left { get; set; }

    internal float Top { get; set; }

    internal float Right { get; set; }

    internal float Bottom { get; set; }
}

internal sealed class BackgroundElement : Container
{
    internal Color Color { get; init; }
}

internal sealed class AlignmentElement : Container
{
    internal HorizontalAlignment Alignment { get; init; }
}

internal sealed class SectionElement : Container
{
    internal string Name { get; init; }
}

internal sealed class SectionLinkElement : Container
{
    internal string Name { get; init; }
}

/// <summary>
/// Keeps its content on one page when the content fits on a page.
/// </summary>
internal sealed class ShowEntireElement : Container
{
}

internal sealed class PageBreakElement : Element
{
}

/// <summary>
/// Content built only when layout reaches it; the built content is dropped after it is laid out.
/// </summary>
internal sealed class LazyElement : Element
{
    internal Action<IContainer> Handler { get; init; }
}

internal sealed class ColumnElement : Element
{
    internal List<Container> Items { get; } = new List<Container>();
}

internal sealed class RowElement : Element
{
    internal List<(float Size, Container Item)> Items { get; } = new List<(float Size, Container Item)>();
}

internal sealed class TableElement : Element
{
    internal List<float> Columns { get; } = new List<float>();

    internal List<TableCell> HeaderCells { get; } = new List<TableCell>();

    internal List<TableCell> Cells { get; } = new List<TableCell>();
}

/// <summary>
/// One piece of a text block: a span (plain text or the page number) or an inline element.
/// </summary>
internal sealed class TextItem
{
    internal TextSpanDescriptor Span { get; init; }

    internal Container Inline { get; init; }
}

internal sealed class TextElement : Element
{
    internal List<TextItem> Items { get; } = new List<TextItem>();

    internal HorizontalAlignment? Alignment { get; set; }
}

internal sealed class ImageElement : Element
{
    internal byte[] Data { get; init; }
}
