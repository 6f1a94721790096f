// Stand-in for QuestPDF (QuestPDF.Infrastructure.DocumentSettings), built on PDFsharp 6.2.4: per-document settings.
namespace QuestPDF.Infrastructure;

/// <summary>
/// Settings of one document, passed through Document.WithSettings.
/// </summary>
public sealed class DocumentSettings
{
    public ImageCompressionQuality ImageCompressionQuality { get; set; } = ImageCompressionQuality.High;
}
