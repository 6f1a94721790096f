// Stand-in for QuestPDF (QuestPDF.Infrastructure.Color), built on PDFsharp 6.2.4: a colour given as a hex string.
using System;
using System.Globalization;

namespace QuestPDF.Infrastructure;

/// <summary>
/// A colour written as "#RRGGBB", "#AARRGGBB", "#RGB" or "#ARGB" (the '#' may be left out). It
/// converts to and from string implicitly. A string that is not such a colour is kept as given and
/// draws nothing (backgrounds) or the default black (text).
/// </summary>
public readonly struct Color
{
    public Color(string hex)
    {
        Hex = hex;
    }

    public string Hex { get; }

    public static implicit operator Color(string hex) => new Color(hex);

    public static implicit operator string(Color color) => color.Hex;

    public override string ToString() => Hex;

    /// <summary>
    /// Parses the hex form; false when the text is not a colour.
    /// </summary>
    internal bool TryGetArgb(out byte alpha, out byte red, out byte green, out byte blue)
    {
        alpha = red = green = blue = 0;
        var text = Hex?.Trim();
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        if (text[0] == '#')
        {
            text = text.Substring(1);
        }

        foreach (var c in text)
        {
            if (!Uri.IsHexDigit(c))
            {
                return false;
            }
        }

        switch (text.Length)
        {
            case 3:
                text = "FF" + new string(new[] { text[0], text[0], text[1], text[1], text[2], text[2] });
                break;
            case 4:
                text = new string(new[] { text[0], text[0], text[1], text[1], text[2], text[2], text[3], text[3] });
                break;
            case 6:
                text = "FF" + text;
                break;
            case 8:
                break;
            default:
                return false;
        }

        alpha = byte.Parse(text.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        red = byte.Parse(text.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        green = byte.Parse(text.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        blue = byte.Parse(text.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return true;
    }
}
