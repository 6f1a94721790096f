// Stand-in for libxl (Format, Font): a cell format holding a font; only bold is carried over to ClosedXML.
using ClosedXML.Excel;

namespace libxl;

public class Format
{
    internal Format()
    {
    }

    public Font font { get; private set; }

    public bool setFont(Font newFont)
    {
        font = newFont;
        return true;
    }

    internal void ApplyTo(IXLStyle style)
    {
        if (font?.bold == true)
        {
            style.Font.Bold = true;
        }
    }
}

public class Font
{
    internal Font()
    {
    }

    public bool bold { get; set; }
}
