// Stand-in for QuestPDF (QuestPDF.Fluent.ImageDescriptor), built on PDFsharp 6.2.4: how an image is scaled.
using QuestPDF.Elements;

namespace QuestPDF.Fluent;

/// <summary>
/// An image placed in a container. It is scaled to the available width, keeping its aspect ratio
/// (and shrunk further if it would be taller than a page).
/// </summary>
public sealed class ImageDescriptor
{
    private readonly ImageElement element;

    internal ImageDescriptor(ImageElement element)
    {
        this.element = element;
    }

    public ImageDescriptor FitWidth()
    {
        return this;
    }
}
