// Stand-in for QuestPDF (QuestPDF.Infrastructure.TextStyle), built on PDFsharp 6.2.4: an immutable text style.
namespace QuestPDF.Infrastructure;

/// <summary>
/// Font family, size, weight, slant, underline and colour of text. Every setter returns a new
/// style; unset values are taken from the style the text inherits (the page's DefaultTextStyle).
/// </summary>
public sealed class TextStyle
{
    internal const float DefaultFontSize = 12f;

    internal static readonly TextStyle Default = new TextStyle();

    internal float? Size { get; private init; }

    internal string Family { get; private init; }

    internal bool? IsBold { get; private init; }

    internal bool? IsItalic { get; private init; }

    internal bool? IsUnderline { get; private init; }

    internal Color? TextColor { get; private init; }

    public TextStyle FontSize(float value) => With(size: value);

    public TextStyle FontFamily(string value) => With(family: value);

    internal TextStyle With(
        float? size = null,
        string family = null,
        bool? bold = null,
        bool? italic = null,
        bool? underline = null,
        Color? color = null)
    {
        return new TextStyle
        {
            Size = size ?? Size,
            Family = family ?? Family,
            IsBold = bold ?? IsBold,
            IsItalic = italic ?? IsItalic,
            IsUnderline = underline ?? IsUnderline,
            TextColor = color ?? TextColor
        };
    }

    /// <summary>
    /// This style's set values over the values of <paramref name="parent"/>.
    /// </summary>
    internal TextStyle Over(TextStyle parent)
    {
        if (parent == null)
        {
            return this;
        }

        return parent.With(Size, Family, IsBold, IsItalic, IsUnderline, TextColor);
    }
}
