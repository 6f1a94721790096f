// Stand-in for QuestPDF (QuestPDF.Fluent.PageDescriptor and IDocumentContainer.Page), built on PDFsharp 6.2.4: one page template (size, margins, default text style, header, content, footer).
using System;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// A page template. The content flows over as many pages as it needs; the header and footer are
/// repeated on each of them.
/// </summary>
public sealed class PageDescriptor
{
    internal PageSize PageSize { get; private set; } = PageSizes.A4;

    internal float MarginPoints { get; private set; }

    internal TextStyle DefaultStyle { get; private set; } = TextStyle.Default;

    internal Container HeaderContainer { get; } = new Container();

    internal Container ContentContainer { get; } = new Container();

    internal Container FooterContainer { get; } = new Container();

    public void Size(PageSize pageSize)
    {
        PageSize = pageSize ?? throw new ArgumentNullException(nameof(pageSize));
    }

    /// <summary>
    /// The same margin on all four sides.
    /// </summary>
    public void Margin(float value, Unit unit = Unit.Point)
    {
        MarginPoints = value.ToPoints(unit);
    }

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler)
    {
        DefaultStyle = handler(TextStyle.Default) ?? TextStyle.Default;
    }

    public IContainer Header() => HeaderContainer;

    public IContainer Content() => ContentContainer;

    public IContainer Footer() => FooterContainer;
}

public static class PageExtensions
{
    /// <summary>
    /// Adds a page template to the document; <paramref name="handler"/> runs at once.
    /// </summary>
    public static IDocumentContainer Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        Document.AddPage(document, page);
        return document;
    }
}
