// Stand-in for QuestPDF (paragraph layout: spans, styles, word wrapping, page numbers, inline links), built on PDFsharp 6.2.4.
using System;
using System.Collections.Generic;
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>
/// A span with its style resolved: the text (or page-number formatter), font, colour and link.
/// </summary>
internal sealed class TextPiece
{
    internal string Text { get; init; }

    internal bool IsPageNumber { get; init; }

    internal Func<int?, string> PageNumberFormat { get; init; }

    internal FontInfo Font { get; init; }

    internal Color? Color { get; init; }

    internal bool Underline { get; init; }

    internal string Link { get; init; }
}

/// <summary>
/// Breaks a paragraph into lines: greedy word wrapping at spaces, explicit line breaks kept, and
/// words longer than the line broken between characters.
/// </summary>
internal static class TextLayout
{
    internal static IEnumerable<Band> Layout(TextElement element, float width, LayoutContext context)
    {
        var alignment = element.Alignment ?? context.Alignment;
        var pieces = new List<TextPiece>();
        Collect(element, context.Style, null, context.Fonts, pieces);
        var baseFont = context.Fonts.Get(context.Style);
        foreach (var piece in pieces)
        {
            if (piece.IsPageNumber)
            {
                return new Band[] { new DynamicTextBand(pieces, width, alignment, baseFont) };
            }
        }

        return BuildLines(pieces, width, alignment, baseFont, 0);
    }

    private static void Collect(TextElement element, TextStyle inherited, string link, FontCache fonts, List<TextPiece> pieces)
    {
        foreach (var item in element.Items)
        {
            if (item.Span != null)
            {
                var style = item.Span.Style.Over(inherited);
                var pageNumber = item.Span as TextPageNumberDescriptor;
                pieces.Add(new TextPiece
                {
                    Text = item.Span.Text,
                    IsPageNumber = pageNumber != null,
                    PageNumberFormat = pageNumber?.Formatter,
                    Font = fonts.Get(style),
                    Color = style.TextColor,
                    Underline = style.IsUnderline ?? false,
                    Link = link
                });
            }
            else if (item.Inline != null)
            {
                CollectInline(item.Inline.Child, inherited, link, fonts, pieces);
            }
        }
    }

    /// <summary>
    /// Text inside an inline element joins the paragraph; a SectionLink on the way makes it a link.
    /// </summary>
    private static void CollectInline(Element element, TextStyle inherited, string link, FontCache fonts, List<TextPiece> pieces)
    {
        switch (element)
        {
            case SectionLinkElement sectionLink:
                CollectInline(sectionLink.Child, inherited, sectionLink.Name, fonts, pieces);
                break;
            case Container container:
                CollectInline(container.Child, inherited, link, fonts, pieces);
                break;
            case TextElement text:
                Collect(text, inherited, link, fonts, pieces);
                break;
        }
    }

    internal static List<TextLineBand> BuildLines(List<TextPiece> pieces, float width, HorizontalAlignment alignment, FontInfo baseFont, int pageNumber)
    {
        var builder = new LineBuilder(width);
        for (var pieceIndex = 0; pieceIndex < pieces.Count; pieceIndex++)
        {
            var piece = pieces[pieceIndex];
            var text = piece.IsPageNumber
                ? piece.PageNumberFormat?.Invoke(pageNumber) ?? pageNumber.ToString(CultureInfo.CurrentCulture)
                : piece.Text;
            builder.AddText(pieceIndex, piece.Font, text ?? string.Empty);
        }

        builder.FinishLine();
        var lines = new List<TextLineBand>(builder.Lines.Count);
        foreach (var items in builder.Lines)
        {
            lines.Add(MakeLine(items, pieces, width, alignment, baseFont));
        }

        return lines;
    }

    private static TextLineBand MakeLine(List<LineItem> items, List<TextPiece> pieces, float width, HorizontalAlignment alignment, FontInfo baseFont)
    {
        float ascent = 0;
        float descent = 0;
        float lineWidth = 0;
        foreach (var item in items)
        {
            var font = pieces[item.Piece].Font;
            ascent = Math.Max(ascent, font.Ascent);
            descent = Math.Max(descent, font.LineHeight - font.Ascent);
            lineWidth += item.Width;
        }

        if (items.Count == 0)
        {
            ascent = baseFont.Ascent;
            descent = baseFont.LineHeight - baseFont.Ascent;
        }

        var offset = alignment switch
        {
            HorizontalAlignment.Center => Math.Max(0, (width - lineWidth) / 2),
            HorizontalAlignment.Right => Math.Max(0, width - lineWidth),
            _ => 0f
        };

        // Consecutive items of the same span are drawn as one string.
        var fragments = new List<TextFragment>();
        var index = 0;
        var x = offset;
        while (index < items.Count)
        {
            var piece = items[index].Piece;
            var text = items[index].Text;
            var fragmentWidth = items[index].Width;
            index++;
            while (index < items.Count && items[index].Piece == piece)
            {
                text += items[index].Text;
                fragmentWidth += items[index].Width;
                index++;
            }

            var source = pieces[piece];
            fragments.Add(new TextFragment
            {
                X = x,
                Width = fragmentWidth,
                Text = text,
                Font = source.Font,
                Color = source.Color,
                Underline = source.Underline,
                Link = source.Link
            });
            x += fragmentWidth;
        }

        return new TextLineBand(fragments, ascent, ascent + descent, width);
    }

    private readonly struct LineItem
    {
        internal LineItem(int piece, string text, float width, bool isSpace)
        {
            Piece = piece;
            Text = text;
            Width = width;
            IsSpace = isSpace;
        }

        internal int Piece { get; }

        internal string Text { get; }

        internal float Width { get; }

        internal bool IsSpace { get; }
    }

    private sealed class LineBuilder
    {
        private readonly float width;
        private List<LineItem> current = new List<LineItem>();
        private float currentWidth;
        private bool hasWords;
        private bool wrapped;

        internal LineBuilder(float width)
        {
            this.width = width;
        }

        internal List<List<LineItem>> Lines { get; } = new List<List<LineItem>>();

        internal void AddText(int piece, FontInfo font, string text)
        {
            var index = 0;
            while (index < text.Length)
            {
                var c = text[index];
                if (c == '\r' || c == '\n')
                {
                    index += c == '\r' && index + 1 < text.Length && text[index + 1] == '\n' ? 2 : 1;
                    FinishLine();
                    wrapped = false;
                    continue;
                }

                var start = index;
                if (IsSpace(c))
                {
                    while (index < text.Length && IsSpace(text[index]))
                    {
                        index++;
                    }

                    // Spaces at the start of a wrapped line are dropped.
                    if (current.Count == 0 && wrapped)
                    {
                        continue;
                    }

                    var spaces = new string(' ', index - start);
                    var spaceWidth = font.Measure(spaces);
                    current.Add(new LineItem(piece, spaces, spaceWidth, true));
                    currentWidth += spaceWidth;
                    continue;
                }

                while (index < text.Length && !IsSpace(text[index]) && text[index] != '\r' && text[index] != '\n')
                {
                    index++;
                }

                AddWord(piece, font, Clean(text.Substring(start, index - start)));
            }
        }

        private void AddWord(int piece, FontInfo font, string word)
        {
            var wordWidth = font.Measure(word);
            if (currentWidth + wordWidth <= width + Band.Epsilon)
            {
                Add(piece, word, wordWidth);
                return;
            }

            if (hasWords)
            {
                Wrap();
            }

            if (currentWidth + wordWidth <= width + Band.Epsilon)
            {
                Add(piece, word, wordWidth);
                return;
            }

            // A word longer than the line is broken between characters.
            var start = 0;
            while (start < word.Length)
            {
                var available = width - currentWidth;
                var length = 0;
                float chunkWidth = 0;
                while (start + length < word.Length)
                {
                    var charLength = char.IsSurrogatePair(word, start + length) ? 2 : 1;
                    var charWidth = font.Measure(word.Substring(start + length, charLength));
                    if (chunkWidth + charWidth > available + Band.Epsilon && (length > 0 || hasWords))
                    {
                        break;
                    }

                    chunkWidth += charWidth;
                    length += charLength;
                }

                if (length == 0)
                {
                    Wrap();
                    continue;
                }

                Add(piece, word.Substring(start, length), chunkWidth);
                start += length;
                if (start < word.Length)
                {
                    Wrap();
                }
            }
        }

        private void Add(int piece, string text, float textWidth)
        {
            current.Add(new LineItem(piece, text, textWidth, false));
            currentWidth += textWidth;
            hasWords = true;
        }

        private void Wrap()
        {
            FinishLine();
            wrapped = true;
        }

        internal void FinishLine()
        {
            while (current.Count > 0 && current[current.Count - 1].IsSpace)
            {
                current.RemoveAt(current.Count - 1);
            }

            Lines.Add(current);
            current = new List<LineItem>();
            currentWidth = 0;
            hasWords = false;
        }

        private static bool IsSpace(char c) => c == ' ' || c == '\t';

        /// <summary>
        /// Other control characters have no glyph and are left out.
        /// </summary>
        private static string Clean(string word)
        {
            foreach (var c in word)
            {
                if (char.IsControl(c))
                {
                    var chars = new List<char>(word.Length);
                    foreach (var kept in word)
                    {
                        if (!char.IsControl(kept))
                        {
                            chars.Add(kept);
                        }
                    }

                    return new string(chars.ToArray());
                }
            }

            return word;
        }
    }
}
