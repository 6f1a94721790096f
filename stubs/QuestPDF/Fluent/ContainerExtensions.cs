// Stand-in for QuestPDF (QuestPDF.Fluent container extensions: padding, background, alignment, sections, links, page breaks, lazy content, column, row, table, text, image), built on PDFsharp 6.2.4.
using System;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// Fills a container. Wrappers (padding, background, alignment, section, link, keep-together)
/// return the inner slot to keep chaining; content calls (column, row, table, text, image, page
/// break, lazy) end the chain.
/// </summary>
public static class ContainerExtensions
{
    public static IContainer Padding(this IContainer container, float value) => AddPadding(container, value, value, value, value);

    public static IContainer PaddingVertical(this IContainer container, float value) => AddPadding(container, 0, value, 0, value);

    public static IContainer PaddingHorizontal(this IContainer container, float value) => AddPadding(container, value, 0, value, 0);

    public static IContainer PaddingTop(this IContainer container, float value) => AddPadding(container, 0, value, 0, 0);

    public static IContainer PaddingBottom(this IContainer container, float value) => AddPadding(container, 0, 0, 0, value);

    public static IContainer PaddingLeft(this IContainer container, float value) => AddPadding(container, value, 0, 0, 0);

    public static IContainer PaddingRight(this IContainer container, float value) => AddPadding(container, 0, 0, value, 0);

    /// <summary>
    /// Fills the whole area given to the content, stretched to the height of its table row or row.
    /// </summary>
    public static IContainer Background(this IContainer container, Color color) => Wrap(container, new BackgroundElement { Color = color });

    public static IContainer AlignRight(this IContainer container) => Wrap(container, new AlignmentElement { Alignment = HorizontalAlignment.Right });

    public static IContainer AlignCenter(this IContainer container) => Wrap(container, new AlignmentElement { Alignment = HorizontalAlignment.Center });

    /// <summary>
    /// Names the page where this content starts, as a target for SectionLink.
    /// </summary>
    public static IContainer Section(this IContainer container, string sectionName) => Wrap(container, new SectionElement { Name = sectionName });

    /// <summary>
    /// Makes the content a link to the page of the section with this name.
    /// </summary>
    public static IContainer SectionLink(this IContainer container, string sectionName) => Wrap(container, new SectionLinkElement { Name = sectionName });

    /// <summary>
    /// Moves the content to the next page rather than splitting it, when it fits on one page.
    /// </summary>
    public static IContainer ShowEntire(this IContainer container) => Wrap(container, new ShowEntireElement());

    /// <summary>
    /// Same as ShowEntire.
    /// </summary>
    public static IContainer PreventPageBreak(this IContainer container) => Wrap(container, new ShowEntireElement());

    /// <summary>
    /// Content after this item starts on a new page. Returns the filled container.
    /// </summary>
    public static IContainer PageBreak(this IContainer container)
    {
        Fill(container).SetChild(new PageBreakElement());
        return container;
    }

    /// <summary>
    /// <paramref name="contentBuilder"/> runs when layout reaches this item, and its content is
    /// released once it has been laid out.
    /// </summary>
    public static void Lazy(this IContainer container, Action<IContainer> contentBuilder)
    {
        ArgumentNullException.ThrowIfNull(contentBuilder);
        Fill(container).SetChild(new LazyElement { Handler = contentBuilder });
    }

    /// <summary>
    /// Items stacked top to bottom. Returns the filled container.
    /// </summary>
    public static IContainer Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        Fill(container).SetChild(descriptor.Element);
        handler(descriptor);
        return container;
    }

    /// <summary>
    /// Items side by side, sharing the width by their relative sizes.
    /// </summary>
    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var descriptor = new RowDescriptor();
        Fill(container).SetChild(descriptor.Element);
        handler(descriptor);
    }

    /// <summary>
    /// A table; its header rows repeat on every page it spans.
    /// </summary>
    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        Fill(container).SetChild(descriptor.Element);
        handler(descriptor);
    }

    /// <summary>
    /// A paragraph of one span; a null text prints as empty.
    /// </summary>
    public static TextBlockDescriptor Text(this IContainer container, string text)
    {
        var element = new TextElement();
        var descriptor = new TextBlockDescriptor(element, text);
        element.Items.Add(new TextItem { Span = descriptor });
        Fill(container).SetChild(element);
        return descriptor;
    }

    /// <summary>
    /// A paragraph built from spans, page numbers and inline elements.
    /// </summary>
    public static void Text(this IContainer container, Action<TextDescriptor> content)
    {
        var element = new TextElement();
        Fill(container).SetChild(element);
        content(new TextDescriptor(element));
    }

    /// <summary>
    /// An image (PNG, JPEG, BMP or GIF bytes) scaled to the available width.
    /// </summary>
    public static ImageDescriptor Image(this IContainer container, byte[] imageData)
    {
        ArgumentNullException.ThrowIfNull(imageData);
        var element = new ImageElement { Data = imageData };
        Fill(container).SetChild(element);
        return new ImageDescriptor(element);
    }

    internal static Container Fill(IContainer container)
    {
        return container as Container
            ?? throw new ArgumentException("The container was not created by this library.", nameof(container));
    }

    private static IContainer Wrap(IContainer container, Container wrapper)
    {
        Fill(container).SetChild(wrapper);
        return wrapper;
    }

    private static IContainer AddPadding(IContainer container, float left, float top, float right, float bottom)
    {
        // Padding chained onto an empty padding slot adds to it, as nesting would.
        if (container is PaddingElement padding && padding.Child == null)
        {
            padding.Left += left;
            padding.Top += top;
            padding.Right += right;
            padding.Bottom += bottom;
            return padding;
        }

        return Wrap(container, new PaddingElement { Left = left, Top = top, Right = right, Bottom = bottom });
    }
}
