// Stand-in for QuestPDF (QuestPDF.Helpers.Colors), built on PDFsharp 6.2.4: the named colours the callers use (Material palette values).
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

public static class Colors
{
    public static readonly Color White = "#FFFFFF";

    public static readonly Color Transparent = "#00000000";

    public static class Grey
    {
        public static readonly Color Lighten2 = "#EEEEEE";

        public static readonly Color Medium = "#9E9E9E";

        public static readonly Color Darken3 = "#424242";
    }
}
