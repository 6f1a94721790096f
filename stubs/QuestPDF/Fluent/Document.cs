// Stand-in for QuestPDF (QuestPDF.Fluent.Document), built on PDFsharp 6.2.4: records the compose delegate and writes the laid-out PDF.
using System;
using System.Collections.Generic;
using System.IO;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// A document: Create only records the compose delegate; GeneratePdf composes the pages, lays them
/// out and writes the PDF.
/// </summary>
public sealed class Document
{
    private readonly Action<IDocumentContainer> handler;
    private DocumentSettings settings = new DocumentSettings();

    private Document(Action<IDocumentContainer> handler)
    {
        this.handler = handler;
    }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        return new Document(handler);
    }

    public Document WithSettings(DocumentSettings settings)
    {
        this.settings = settings ?? new DocumentSettings();
        return this;
    }

    /// <summary>
    /// Writes the PDF to <paramref name="stream"/>, which is left open.
    /// </summary>
    public void GeneratePdf(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        if (Settings.License == null)
        {
            throw new InvalidOperationException("No licence is declared: set QuestPDF.Settings.License before generating a document.");
        }

        var container = new DocumentContainer();
        handler(container);
        DocumentRenderer.Render(container.Pages, settings, stream);
    }

    /// <summary>
    /// Writes the PDF to the file at <paramref name="filePath"/>, replacing it.
    /// </summary>
    public void GeneratePdf(string filePath)
    {
        using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            GeneratePdf(stream);
        }
    }

    private sealed class DocumentContainer : IDocumentContainer
    {
        internal List<PageDescriptor> Pages { get; } = new List<PageDescriptor>();
    }

    internal static void AddPage(IDocumentContainer container, PageDescriptor page)
    {
        if (container is not DocumentContainer document)
        {
            throw new ArgumentException("Pages can only be added to the container passed to Document.Create.", nameof(container));
        }

        document.Pages.Add(page);
    }
}
