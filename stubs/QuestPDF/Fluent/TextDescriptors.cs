// Stand-in for QuestPDF (QuestPDF.Fluent: TextDescriptor, TextSpanDescriptor, TextBlockDescriptor, TextPageNumberDescriptor, text style extensions), built on PDFsharp 6.2.4.
using System;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// Builds a paragraph from spans, the current page number and inline elements.
/// </summary>
public sealed class TextDescriptor
{
    private readonly TextElement element;

    internal TextDescriptor(TextElement element)
    {
        this.element = element;
    }

    public TextSpanDescriptor Span(string text)
    {
        var span = new TextSpanDescriptor(text);
        element.Items.Add(new TextItem { Span = span });
        return span;
    }

    /// <summary>
    /// The number of the page the paragraph is drawn on, counted from 1 over the whole document.
    /// </summary>
    public TextPageNumberDescriptor CurrentPageNumber()
    {
        var span = new TextPageNumberDescriptor();
        element.Items.Add(new TextItem { Span = span });
        return span;
    }

    /// <summary>
    /// An inline slot inside the paragraph. Text put in it (through any wrappers, such as
    /// SectionLink) flows with the paragraph; other content is not drawn inline.
    /// </summary>
    public IContainer Element()
    {
        var inline = new Container();
        element.Items.Add(new TextItem { Inline = inline });
        return inline;
    }
}

/// <summary>
/// A run of text with its own style over the paragraph's style.
/// </summary>
public class TextSpanDescriptor
{
    internal TextSpanDescriptor(string text)
    {
        Text = text ?? string.Empty;
    }

    internal string Text { get; }

    internal TextStyle Style { get; set; } = TextStyle.Default;
}

/// <summary>
/// The span of a one-span paragraph (IContainer.Text(string)); it can also align the paragraph.
/// </summary>
public sealed class TextBlockDescriptor : TextSpanDescriptor
{
    private readonly TextElement element;

    internal TextBlockDescriptor(TextElement element, string text)
        : base(text)
    {
        this.element = element;
    }

    public TextBlockDescriptor AlignCenter()
    {
        element.Alignment = HorizontalAlignment.Center;
        return this;
    }
}

/// <summary>
/// The page-number span; Format turns the number into the text shown.
/// </summary>
public sealed class TextPageNumberDescriptor : TextSpanDescriptor
{
    internal TextPageNumberDescriptor()
        : base(string.Empty)
    {
    }

    internal Func<int?, string> Formatter { get; private set; }

    public TextPageNumberDescriptor Format(Func<int?, string> formatter)
    {
        Formatter = formatter;
        return this;
    }
}

/// <summary>
/// Style setters for any span; each returns the span it was called on, so chains keep its type.
/// </summary>
public static class TextSpanDescriptorExtensions
{
    public static T FontSize<T>(this T descriptor, float value) where T : TextSpanDescriptor
    {
        descriptor.Style = descriptor.Style.With(size: value);
        return descriptor;
    }

    public static T FontColor<T>(this T descriptor, Color color) where T : TextSpanDescriptor
    {
        descriptor.Style = descriptor.Style.With(color: color);
        return descriptor;
    }

    public static T Bold<T>(this T descriptor) where T : TextSpanDescriptor
    {
        descriptor.Style = descriptor.Style.With(bold: true);
        return descriptor;
    }

    /// <summary>
    /// Drawn with the bold face: the fonts used have no semi-bold face.
    /// </summary>
    public static T SemiBold<T>(this T descriptor) where T : TextSpanDescriptor
    {
        descriptor.Style = descriptor.Style.With(bold: true);
        return descriptor;
    }

    public static T Italic<T>(this T descriptor) where T : TextSpanDescriptor
    {
        descriptor.Style = descriptor.Style.With(italic: true);
        return descriptor;
    }

    public static T Underline<T>(this T descriptor) where T : TextSpanDescriptor
    {
        descriptor.Style = descriptor.Style.With(underline: true);
        return descriptor;
    }
}
