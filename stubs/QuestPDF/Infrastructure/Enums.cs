// Stand-in for QuestPDF (QuestPDF.Infrastructure: LicenseType, ImageCompressionQuality, Unit), built on PDFsharp 6.2.4.
namespace QuestPDF.Infrastructure;

/// <summary>
/// The licence kinds a program can declare through Settings.License.
/// </summary>
public enum LicenseType
{
    Professional
}

/// <summary>
/// Quality asked for images. Images are embedded as given (PNG stays lossless, JPEG keeps its own
/// quality), so every value keeps the full quality of the source.
/// </summary>
public enum ImageCompressionQuality
{
    High
}

/// <summary>
/// Length units accepted by page margins; lengths are kept in points (1/72 inch).
/// </summary>
public enum Unit
{
    Point,
    Centimetre
}

internal static class UnitExtensions
{
    internal static float ToPoints(this float value, Unit unit)
    {
        return unit switch
        {
            Unit.Centimetre => value * 72f / 2.54f,
            _ => value
        };
    }
}
