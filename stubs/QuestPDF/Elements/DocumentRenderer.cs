// Stand-in for QuestPDF (pagination and drawing), built on PDFsharp 6.2.4: stacks the laid-out bands onto pages, repeats headers and footers, resolves section links, writes the PDF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>
/// Drawing state of the page being filled, plus the section anchors and links of the document.
/// </summary>
internal sealed class DrawContext
{
    private readonly Dictionary<string, int> sections = new Dictionary<string, int>(StringComparer.Ordinal);
    private readonly List<(int Page, XRect Area, string Section)> links = new List<(int Page, XRect Area, string Section)>();
    private readonly Dictionary<string, XBrush> brushes = new Dictionary<string, XBrush>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, XPen> underlinePens = new Dictionary<string, XPen>(StringComparer.Ordinal);

    internal XGraphics Graphics { get; set; }

    /// <summary>
    /// One-based number of the current page over the whole document.
    /// </summary>
    internal int PageNumber { get; set; }

    internal void FillRectangle(Color color, double x, double y, double width, double height)
    {
        var brush = GetBrush(color);
        if (brush != null && width > 0 && height > 0)
        {
            Graphics.DrawRectangle(brush, x, y, width, height);
        }
    }

    internal void DrawText(TextFragment fragment, double x, double baseline)
    {
        if (string.IsNullOrEmpty(fragment.Text))
        {
            return;
        }

        var color = fragment.Color ?? (Color)"#000000";
        var brush = GetBrush(color) ?? GetBrush("#000000");
        if (!color.TryGetArgb(out var alpha, out _, out _, out _))
        {
            alpha = 255;
        }

        if (alpha == 0)
        {
            return;
        }

        Graphics.DrawString(fragment.Text, fragment.Font.Font, brush, x, baseline, XStringFormats.BaseLineLeft);
        if (fragment.Underline)
        {
            var size = fragment.Font.Font.Size;
            var penKey = color.Hex + "|" + size;
            if (!underlinePens.TryGetValue(penKey, out var pen))
            {
                var solid = brush as XSolidBrush;
                pen = new XPen(solid?.Color ?? XColors.Black, Math.Max(0.3, size * 0.06));
                underlinePens[penKey] = pen;
            }

            var lineY = baseline + size * 0.12;
            Graphics.DrawLine(pen, x, lineY, x + fragment.Width, lineY);
        }
    }

    /// <summary>
    /// The first place a section is drawn is its link target.
    /// </summary>
    internal void RegisterSection(string name, double y)
    {
        if (name != null && !sections.ContainsKey(name))
        {
            sections[name] = PageNumber;
        }
    }

    internal void RegisterLink(string section, double x, double y, double width, double height)
    {
        if (section != null && width > 0 && height > 0)
        {
            links.Add((PageNumber, new XRect(x, y, width, height), section));
        }
    }

    /// <summary>
    /// Adds a link annotation for every link whose section was drawn; links to unknown sections
    /// stay plain text.
    /// </summary>
    internal void ResolveLinks(PdfDocument document)
    {
        foreach (var (page, area, section) in links)
        {
            if (!sections.TryGetValue(section, out var target))
            {
                continue;
            }

            var pdfPage = document.Pages[page - 1];
            var pageHeight = pdfPage.Height.Point;
            // Annotation rectangles use PDF page coordinates, with the origin at the bottom left.
            var rectangle = new PdfRectangle(new XPoint(area.Left, pageHeight - area.Bottom), new XPoint(area.Right, pageHeight - area.Top));
            pdfPage.AddDocumentLink(rectangle, target);
        }
    }

    private XBrush GetBrush(Color color)
    {
        var key = color.Hex ?? string.Empty;
        if (!brushes.TryGetValue(key, out var brush))
        {
            brush = color.TryGetArgb(out var alpha, out var red, out var green, out var blue) && alpha > 0
                ? new XSolidBrush(XColor.FromArgb(alpha, red, green, blue))
                : null;
            brushes[key] = brush;
        }

        return brush;
    }
}

/// <summary>
/// Composes nothing itself: takes the page templates recorded by Document.Create, lays out each
/// one's content and fills as many pages as it needs.
/// </summary>
internal static class DocumentRenderer
{
    internal static void Render(IReadOnlyList<PageDescriptor> pages, DocumentSettings settings, Stream output)
    {
        using (var fonts = new FontCache())
        {
            var document = new PdfDocument();
            document.Options.CompressContentStreams = true;
            var context = new DrawContext();
            var images = new ImageCache();
            foreach (var page in pages)
            {
                new PageSetRenderer(document, page, context, fonts, images).Run();
            }

            if (document.PageCount == 0)
            {
                document.AddPage();
            }

            context.ResolveLinks(document);
            document.Save(output, false);
        }
    }

    /// <summary>
    /// Fills pages from one page template.
    /// </summary>
    private sealed class PageSetRenderer
    {
        private readonly PdfDocument document;
        private readonly PageDescriptor template;
        private readonly DrawContext context;
        private readonly List<Band> headerBands;
        private readonly List<Band> footerBands;
        private readonly LayoutContext layoutContext;
        private readonly float pageWidth;
        private readonly float pageHeight;
        private readonly float margin;
        private readonly float contentWidth;
        private readonly float bodyTop;
        private readonly float bodyBottom;
        private float cursor;
        private bool pageHasContent;
        private bool pageOpen;

        internal PageSetRenderer(PdfDocument document, PageDescriptor template, DrawContext context, FontCache fonts, ImageCache images)
        {
            this.document = document;
            this.template = template;
            this.context = context;
            pageWidth = template.PageSize.Width;
            pageHeight = template.PageSize.Height;
            margin = template.MarginPoints;
            contentWidth = Math.Max(1, pageWidth - 2 * margin);
            var style = template.DefaultStyle.Over(TextStyle.Default);
            var fixedContext = new LayoutContext { Style = style, Alignment = HorizontalAlignment.Left, PageHeight = pageHeight, Fonts = fonts, Images = images };
            headerBands = LayoutEngine.LayoutCell(template.HeaderContainer, contentWidth, fixedContext);
            footerBands = LayoutEngine.LayoutCell(template.FooterContainer, contentWidth, fixedContext);
            bodyTop = margin + headerBands.Sum(band => band.Height);
            bodyBottom = pageHeight - margin - footerBands.Sum(band => band.Height);
            if (bodyBottom - bodyTop < 10)
            {
                throw new InvalidOperationException("The page header, footer and margins leave no room for content.");
            }

            layoutContext = new LayoutContext { Style = style, Alignment = HorizontalAlignment.Left, PageHeight = bodyBottom - bodyTop, Fonts = fonts, Images = images };
        }

        private float Remaining => bodyBottom - cursor;

        internal void Run()
        {
            NewPage();
            var group = new List<Band>();
            foreach (var band in LayoutEngine.Layout(template.ContentContainer, contentWidth, layoutContext))
            {
                if (band is PageBreakBand)
                {
                    PlaceGroup(group);
                    if (pageHasContent)
                    {
                        NewPage();
                    }

                    continue;
                }

                group.Add(band);
                if (!band.KeepWithNext)
                {
                    PlaceGroup(group);
                }
            }

            PlaceGroup(group);
            ClosePage();
        }

        /// <summary>
        /// Places a band with the bands that must stay with it; the group moves to a new page when
        /// it does not fit in what is left of this one.
        /// </summary>
        private void PlaceGroup(List<Band> group)
        {
            if (group.Count == 0)
            {
                return;
            }

            var height = group.Sum(band => band.Height);
            if (height > Remaining + Band.Epsilon && pageHasContent)
            {
                NewPage();
                DrawHeader(group[0].RepeatHeader);
            }

            foreach (var band in group)
            {
                PlaceBand(band);
            }

            group.Clear();
        }

        private void PlaceBand(Band band)
        {
            // Parts of a split band repeat the header of the band they came from.
            var header = band.RepeatHeader;
            while (true)
            {
                if (band.Height <= Remaining + Band.Epsilon)
                {
                    Draw(band);
                    return;
                }

                var fitsOnEmptyPage = band.Height <= layoutContext.PageHeight + Band.Epsilon;
                if (pageHasContent && fitsOnEmptyPage)
                {
                    NewPage();
                    DrawHeader(header);
                    continue;
                }

                // Too tall for any page: split it, filling this page first.
                if (band.TrySplit(Remaining, out var head, out var tail) && head.Height > 0)
                {
                    Draw(head);
                    NewPage();
                    DrawHeader(header);
                    band = tail;
                    continue;
                }

                if (pageHasContent)
                {
                    NewPage();
                    DrawHeader(header);
                    continue;
                }

                // Cannot split and taller than an empty page: drawn clipped to the content area.
                var state = context.Graphics.Save();
                context.Graphics.IntersectClip(new XRect(margin, cursor, contentWidth, Remaining));
                band.Draw(context, margin, cursor, band.Height);
                context.Graphics.Restore(state);
                cursor = bodyBottom;
                pageHasContent = true;
                return;
            }
        }

        private void Draw(Band band)
        {
            band.Draw(context, margin, cursor, band.Height);
            cursor += band.Height;
            pageHasContent = true;
        }

        /// <summary>
        /// A table row that starts a page gets its table's header above it. The header does not
        /// count as content, so a row too tall for the rest of the page is not moved again.
        /// </summary>
        private void DrawHeader(Band header)
        {
            if (header != null && header.Height < Remaining)
            {
                header.Draw(context, margin, cursor, header.Height);
                cursor += header.Height;
            }
        }

        private void NewPage()
        {
            ClosePage();
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(pageWidth);
            page.Height = XUnit.FromPoint(pageHeight);
            context.Graphics = XGraphics.FromPdfPage(page);
            context.PageNumber = document.PageCount;
            pageOpen = true;
            pageHasContent = false;

            var top = (double)margin;
            foreach (var band in headerBands)
            {
                band.Draw(context, margin, top, band.Height);
                top += band.Height;
            }

            top = bodyBottom;
            foreach (var band in footerBands)
            {
                band.Draw(context, margin, top, band.Height);
                top += band.Height;
            }

            cursor = bodyTop;
        }

        private void ClosePage()
        {
            if (pageOpen)
            {
                context.Graphics.Dispose();
                context.Graphics = null;
                pageOpen = false;
            }
        }
    }
}
