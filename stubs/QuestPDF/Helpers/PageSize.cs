// Stand-in for QuestPDF (QuestPDF.Helpers: PageSize, PageSizes), built on PDFsharp 6.2.4: page sizes in points.
using System;

namespace QuestPDF.Helpers;

/// <summary>
/// A page size in points (1/72 inch).
/// </summary>
public sealed class PageSize
{
    public PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    public float Width { get; }

    public float Height { get; }

    /// <summary>
    /// The same size turned so that the longer side is the width.
    /// </summary>
    public PageSize Landscape() => new PageSize(Math.Max(Width, Height), Math.Min(Width, Height));
}

/// <summary>
/// The standard paper sizes the callers offer, portrait.
/// </summary>
public static class PageSizes
{
    public static PageSize A4 => new PageSize(595.28f, 841.89f);

    public static PageSize Letter => new PageSize(612f, 792f);

    public static PageSize Legal => new PageSize(612f, 1008f);
}
