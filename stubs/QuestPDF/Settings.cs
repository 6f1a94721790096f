// Stand-in for QuestPDF (QuestPDF.Settings), built on PDFsharp 6.2.4: the process-wide settings the callers set before a document is generated.
using QuestPDF.Infrastructure;

namespace QuestPDF;

/// <summary>
/// Process-wide settings. The licence must be declared before any document is generated; the other
/// switches are recorded for the callers that set them.
/// </summary>
public static class Settings
{
    /// <summary>
    /// The licence the program declares. GeneratePdf refuses to run while it is not set.
    /// </summary>
    public static LicenseType? License { get; set; }

    /// <summary>
    /// Recorded only: the stand-in keeps its font and width caches per generated document anyway.
    /// </summary>
    public static bool EnableCaching { get; set; }

    /// <summary>
    /// Recorded only: characters missing from the font are drawn with the font's blank glyph.
    /// </summary>
    public static bool CheckIfAllTextGlyphsAreAvailable { get; set; } = true;

    /// <summary>
    /// Recorded only: characters missing from the font are drawn with the font's blank glyph.
    /// </summary>
    public static bool ThrowOnMissingTextGlyphs { get; set; } = true;

    /// <summary>
    /// The stand-in always draws with fonts installed on the machine; there are no bundled fonts.
    /// </summary>
    public static bool UseSystemFonts { get; set; } = true;
}
