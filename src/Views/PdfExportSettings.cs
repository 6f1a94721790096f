/*
 * Builds the permissions report as a QuestPDF document and writes it to disk. WriteSection sets
 * the progress total, creates a document whose compose callback is RenderPdfReport, and generates
 * it on a worker task into a temporary file that is moved to the output path only after it
 * succeeds. RenderPdfReport registers one page template and composes a banner, the project
 * settings and a linked contents list, then each enabled section after a page break, handing most
 * sections to small nested holder objects that carry this exporter and the options. The table
 * helpers share the page-width field set by the page descriptor, the process-wide QuestPDF
 * settings from the static constructor, and the IsWriting() check that the long row loops use to
 * stop early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.Strings;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Windows11Palette = Telerik.Windows.Controls.Windows11Palette;

namespace Views;

/// <summary>
/// Writes the permissions report as a PDF document laid out with QuestPDF.
/// The document is rendered to a temporary file first and then moved to the
/// output path of the supplied options.
/// </summary>
public sealed partial class PdfExportSettings : ReportSectionBase
{
    #region Constants

    // Accent / foreground / muted-text / risk colours taken from the
    // application's palette so the PDF matches the rest of the app.
    private static readonly string ReportAccentColor = ToHexRgb(Windows11Palette.Palette.AccentColor);
    /// <summary>
    /// These are evaluated once, at type initialization, so every report produced by the process
    /// uses the palette values read at that moment.
    /// </summary>
    private static readonly string ReportForegroundColor = ToHexRgb(Windows11Palette.Palette.PrimaryForegroundColor);
    private static readonly string ReportMutedColor = ToHexRgb(Windows11Palette.Palette.TertiaryForegroundColor);
    private static readonly string ReportRiskColor = ToHexRgb(Windows11Palette.Palette.ValidationColor);

    // Table header / banner / row fill colors.
    private static readonly string SectionHeaderFillColor = Colors.White;
    /// <summary>
    /// Both fills are colour strings read from resources rather than taken from the palette:
    /// BannerFillColor fills flagged file rows, and DiffBannerFillColor fills the nested diff and
    /// over-exposure tables under them.
    /// </summary>
    private static readonly string DiffBannerFillColor = ResourceStringLoader.GetString(401139764);
    private static readonly string BannerFillColor = ResourceStringLoader.GetString(401139770);
    private static readonly string BannerTextColor = Colors.White;
    /// <summary>
    /// Loaded during type initialization. It is null when the resource cannot be read, and in that
    /// case the banner's left column is left empty.
    /// </summary>
    private static readonly byte[]? GroupIconBytes = LoadGroupIconBytes();

    /// <summary>
    /// Applies process-wide QuestPDF settings before the type is first used: the license type, use
    /// of installed system fonts, and no exception for a missing text glyph, so a single character
    /// the font cannot draw does not abort the whole export.
    /// </summary>
    static PdfExportSettings()
    {
        QuestPDF.Settings.License = LicenseType.Professional;
        QuestPDF.Settings.UseSystemFonts = true;
        QuestPDF.Settings.ThrowOnMissingTextGlyphs = false;
    }

    #endregion

    #region Fields

    /// <summary>
    /// Both arrays start empty. ApplyColumnWidths defines one column per entry, so each array must
    /// hold one width per header before RenderPrincipalMembers or RenderPrincipalMemberOf applies
    /// it.
    /// </summary>
    private float[] _memberColumnWidths = [];
    private float[] _memberOfColumnWidths = [];

    /// <summary>Width in points available for table content on the current page.</summary>
    private float _totalLandscapeWidthPt;

    /// <summary>
    /// Holds the last label sent through SetProgressLabel so that repeats can be skipped. The two
    /// measurers are created on first use in ComputeColumnWidths and then reused together with
    /// their per-character caches.
    /// </summary>
    private string? _lastProgressLabel;
    private TextWidthMeasurer? _cellMeasurer;
    private TextWidthMeasurer? _headerMeasurer;
    /// <summary>
    /// Defaults are landscape and Letter. The page descriptor reads both each time the document is
    /// composed, so the setters take effect for the next WriteSection call.
    /// </summary>
    private PdfPageOrientation _pageOrientation = PdfPageOrientation.Landscape;
    private PdfPageSize _pageSize = PdfPageSize.Letter;

    #endregion

    #region Construction

    /// <summary>Initializes a new instance of the <see cref="PdfExportSettings"/> type.</summary>
    public PdfExportSettings()
    {
    }

    #endregion

    #region Public Methods

    /// <inheritdoc />
    public override bool IncludesDetails()
    {
        return true;
    }

    /// <summary>
    /// Runs the pdf export to completion, writing the rendered file to the
    /// output path of <paramref name="options"/>. The export stops early
    /// when it is cancelled.
    /// </summary>
    public override void WriteSection(PermissionsReportOptions options)
    {
        // Everything inside is covered by the filtered catch below: any exception other than
        // OperationCanceledException is logged against the output path and then rethrown.
        try
        {
            // Reset so that the first SetProgressLabel call of this export reaches the export
            // state, even when the previous export ended on the same label.
            _lastProgressLabel = null;

            // The folder and file sections report progress per row, so their
            // row counts are added to the total the progress bar works towards.
            long totalSteps = 0;

            // The group-members option is passed through, so the folder step count depends on
            // whether group members are expanded into the table.
            if (options.IncludeFolderData)
            {
                totalSteps += GetDataSource().SumTotalEntries(options.IncludePermissionsTableGroupMembers);
            }

            if (options.IncludeFilePermissionsData)
            {
                totalSteps += GetDataSource().GetPrincipalEntries().Count;
            }

            // The total is the item count from CountExportItems plus the per-row steps above. It
            // is set before generation because the layout callbacks add completed work against it.
            GetExportState().SetTotalWork(CountExportItems(options, 2) + totalSteps);
            // This is a global QuestPDF setting and is switched on again for every export.
            QuestPDF.Settings.EnableCaching = true;

            // Document.Create only records the callback. RenderPdfReport and the section
            // compositions run later, inside GeneratePdf on the worker task, which is why their
            // IsWriting() checks can observe a stop while writing is under way.
            var document = Document.Create(container => RenderPdfReport(container, options))
                .WithSettings(new DocumentSettings
                {
                    ImageCompressionQuality = ImageCompressionQuality.High,
                });
            // A stop at this point returns before any temporary file exists, so nothing needs to
            // be deleted.
            if (IsWriting())
            {
                return;
            }

            // Render to a temp file first so a mid-export failure or cancel
            // never leaves a partially written file at the destination.
            var tempPath = Path.Combine(
                Path.GetTempPath(),
                ResourceStringLoader.GetString(401139906)
                + Guid.NewGuid().ToString(ResourceStringLoader.GetString(401144828))
                + ResourceStringLoader.GetString(401139811));
            // Generation runs on a thread-pool task so that this thread can keep checking
            // IsWriting(). The stream uses a 64 KB buffer and no sharing, and it is disposed
            // before the task completes.
            var writeTask = Task.Run(() =>
            {
                using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None,
                           1024 * 64, FileOptions.SequentialScan))
                {
                    document.GeneratePdf(fs);
                    fs.Flush();
                }
            });

            // Waits in 200 ms slices and checks IsWriting() between them, so a stop is seen within
            // about 200 ms while generation goes on in the background.
            while (!writeTask.IsCompleted)
            {
                if (IsWriting())
                {
                    // The writer may still hold the file open, so the delete is chained to run
                    // after the task ends instead of being tried now. Delete failures are ignored.
                    _ = writeTask.ContinueWith(_ => LanguageUtils.IgnoreErrors(() => File.Delete(tempPath)));

                    return;
                }

                _ = Task.WaitAny([writeTask], 200);
            }

            // Handles a stop that arrives after generation has finished but before the move: the
            // finished temporary file is discarded and the destination is left untouched.
            if (IsWriting())
            {
                LanguageUtils.IgnoreErrors(() => File.Delete(tempPath));

                return;
            }

            // A faulted task wraps its failure in an AggregateException. The inner exception is
            // rethrown so that the catch below logs the real message, and the aggregate itself is
            // thrown only when there is no inner exception.
            if (writeTask.IsFaulted)
            {
                LanguageUtils.IgnoreErrors(() => File.Delete(tempPath));

                throw writeTask.Exception!.InnerException ?? writeTask.Exception!;
            }

            // The destination is written only now, in one move of a complete file. overwrite: true
            // replaces an existing report at the same path.
            File.Move(tempPath, options.GetOutputPath(), overwrite: true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation bypasses this filter and propagates unlogged. Every other failure is
            // logged with the output path and rethrown unchanged by throw;.
            Logger.Instance.AddError(ResourceStringLoader.GetString(401139901) + ex.Message, options.GetOutputPath());
            throw;
        }
    }

    /// <summary>
    /// Selected page size for the exported PDF.
    /// </summary>
    /// <returns>The selected <see cref="PdfPageSize"/> value.</returns>
    public PdfPageSize GetPageSize() => _pageSize;

    /// <summary>
    /// Sets the selected page size for the exported PDF.
    /// </summary>
    /// <param name="pdfPageSize">The new page size.</param>
    public void SetPageSize(PdfPageSize pdfPageSize) => _pageSize = pdfPageSize;

    /// <summary>
    /// Selected page orientation for the exported PDF.
    /// </summary>
    /// <returns>The selected <see cref="PdfPageOrientation"/> value.</returns>
    public PdfPageOrientation GetPageOrientation() => _pageOrientation;

    /// <summary>
    /// Sets the selected page orientation for the exported PDF.
    /// </summary>
    /// <param name="pdfPageOrientation">The new page orientation.</param>
    public void SetPageOrientation(PdfPageOrientation pdfPageOrientation) => _pageOrientation = pdfPageOrientation;

    #endregion

    #region Private Methods

    /// <summary>
    /// The table slices call this on every layout pass, and the comparison stops the same operation
    /// from being restarted for each slice. StartOperation calls made elsewhere do not update
    /// _lastProgressLabel.
    /// </summary>
    private void SetProgressLabel(string label)
    {
        if (_lastProgressLabel != label)
        {
            _lastProgressLabel = label;
            GetExportState().StartOperation(label);
        }
    }

    /// <summary>
    /// Reads an application resource through WPF's resource lookup and copies it into a byte array
    /// that QuestPDF can embed. A null resource result and any exception both lead to null.
    /// </summary>
    private static byte[]? LoadGroupIconBytes()
    {
        try
        {
            var resInfo = System.Windows.Application.GetResourceStream(new Uri(ResourceStringLoader.GetString(401139752)));
            if (resInfo is not null)
            {
                using var ms = new MemoryStream();
                resInfo.Stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
        catch
        {
            // Fall through — the report is still meaningful without the
            // group icon image.
        }

        return null;
    }

    private void RenderPdfReport(IDocumentContainer container, PermissionsReportOptions options)
    {
        // Registers a single page template. QuestPDF flows the whole content column across as many
        // pages as it needs, all with this size, margin, footer and default text style.
        container.Page(PdfPageDescriptor);

        // Reached after container.Page has returned, that is, after the page handler and the
        // content it composes directly have run.
        GetExportState().StartFinalizing(ExportStrings.RenderingPdfLabel);
        return;

        void PdfPageDescriptor(PageDescriptor pageDescriptor)
        {
            // A4 and Legal are mapped explicitly. Letter, and any other enum value, falls to the
            // default arm and becomes Letter.
            PageSize size = GetPageSize() switch
            {
                PdfPageSize.A4 => PageSizes.A4,
                PdfPageSize.Legal => PageSizes.Legal,
                _ => PageSizes.Letter,
            };

            if (GetPageOrientation() == PdfPageOrientation.Landscape)
            {
                // Landscape swaps width and height, so Letter becomes 792 × 612 pt and the width
                // computed below is the long side.
                size = size.Landscape();
            }

            pageDescriptor.Size(size);
            pageDescriptor.Margin(1, Unit.Centimetre);
            // The size 7 and this font resource id match what TextWidthMeasurer is built with. If
            // either changes here alone, the estimated column widths drift from the text actually
            // drawn.
            pageDescriptor.DefaultTextStyle(x => x.FontSize(7).FontFamily(ResourceStringLoader.GetString(401139796)));

            // Page width less the two 1 cm margins.
            _totalLandscapeWidthPt = size.Width - 56.692913f;
            pageDescriptor.Content().Column(ProceedWithReportContent);
            // The footer reads as the label, a resource separator, and QuestPDF's current page
            // number formatted by PdfPageNumberFooter.
            pageDescriptor.Footer().AlignCenter().Text(t =>
            {
                t.Span(ExportStrings.PageFooterLabel + ResourceStringLoader.GetString(401142245));
                t.CurrentPageNumber().Format(PdfPageNumberFooter);
            });
        }

        // QuestPDF passes a nullable page number. When it is null, a resource string is shown
        // instead.
        static string PdfPageNumberFooter(int? n) =>
            n?.ToString(ResourceStringLoader.GetString(401144704)) ?? ResourceStringLoader.GetString(401139800);

        // The order is fixed: banner, project settings, contents list, then each enabled section
        // on a new page, and finally the statistics sections. Each step checks IsWriting() first,
        // so a stop during composition skips everything after it.
        void ProceedWithReportContent(ColumnDescriptor cd)
        {
            RenderBannerBox(cd.Item());
            RenderProjectConfig(cd);
            RenderReportContentsSection(cd, options);

            if (options.IncludeFolderData && !IsWriting())
            {
                // StartOperation is called directly here rather than through SetProgressLabel, so
                // _lastProgressLabel is not updated and a later SetProgressLabel with the same
                // title still goes through.
                GetExportState().StartOperation(GetFolderPermissionsTitle());
                _ = cd.Item().PageBreak();

                RenderFolderSection(cd, options);
            }

            if (options.IncludeFilePermissionsData && !IsWriting())
            {
                GetExportState().StartOperation(GetFilePermissionsTitle());
                _ = cd.Item().PageBreak();

                RenderFilePermissionsSection(cd, options);
            }

            if (options.IncludeOwnerData && !IsWriting())
            {
                GetExportState().StartOperation(GetFileOwnersTitle());
                _ = cd.Item().PageBreak();

                RenderOwnerSection(cd, options);
            }

            if (options.IncludeSharePermissionsData && !IsWriting())
            {
                GetExportState().StartOperation(GetSharesTitle());
                _ = cd.Item().PageBreak();

                RenderSharePermissionsSection(cd, options);
            }

            if (options.IncludePrincipalsReport && !IsWriting())
            {
                GetExportState().StartOperation(GetPrincipalsTitle());
                _ = cd.Item().PageBreak();

                RenderPrincipalsData(cd, options);
            }

            if (options.IncludeEventLogData && !IsWriting())
            {
                GetExportState().StartOperation(GetEventLogTitle());
                _ = cd.Item().PageBreak();

                RenderEventLogData(cd);
            }

            if (!IsWriting())
            {
                RenderSections(cd, options);
            }
        }
    }

    /// <summary>
    /// The row splits 1:3 between the icon and the text. Without icon bytes, the left column stays
    /// empty but still takes its quarter of the width.
    /// </summary>
    private static void RenderBannerBox(IContainer container)
    {
        // Group icon on the left, application name and creation time on the right.
        container.Row(row =>
        {
            _ = row.RelativeItem().Column(static cd =>
            {
                if (GroupIconBytes is not null)
                {
                    cd.Item().Image(GroupIconBytes).FitWidth();
                }
            });

            _ = row.RelativeItem(3).Column(static cd =>
            {
                _ = cd.Item().AlignRight().Text(GlobalStrings.ApplicationNameWithVersion)
                    .FontSize(20)
                    .Bold()
                    .FontColor(ReportForegroundColor);

                // The timestamp is local time, read when the banner is composed and formatted with
                // a resource format string.
                _ = cd.Item().AlignRight().Text(ExportStrings.ReportCreatedLabel + ResourceStringLoader.GetString(401142245) + DateTime.Now.ToString(ResourceStringLoader.GetString(401138468)))
                    .FontSize(10)
                    .FontColor(ReportMutedColor);
            });
        });
    }

    private void RenderProjectConfig(ColumnDescriptor cd)
    {
        var separator = ResourceStringLoader.GetString(401142245);

        cd.Item().Column(col =>
        {
            // An empty item padded 10 pt top and bottom serves as a vertical spacer before the
            // three settings lines.
            _ = col.Item().PaddingVertical(10);
            _ = col.Item().Text(ExportStrings.ProjectPathsLabel + separator + Project.Instance.FolderPathsString).FontSize(10).FontColor(ReportForegroundColor);
            _ = col.Item().Text(ExportStrings.ExcludedPathsLabel + separator + Project.Instance.ExcludedFolderPathsString).FontSize(10).FontColor(ReportForegroundColor);
            // The filter text comes from the current data source, so it describes the data that
            // the tables below draw from.
            _ = col.Item().Text(ExportStrings.FilterStatusLabel + separator + GetDataSource().GetFilterStatusText()).FontSize(10).FontColor(ReportForegroundColor);
        });
    }

    private static void RenderReportContentsSection(ColumnDescriptor cd, PermissionsReportOptions options)
    {
        cd.Item().Column(col =>
        {
            _ = col.Item().PaddingTop(20);
            _ = col.Item().Text(ExportStrings.ReportContentsLabel).FontSize(15).Bold().FontColor(ReportMutedColor);
            _ = col.Item().PaddingVertical(5);

            // Each tuple pairs a section title with its option flag, and only enabled sections are
            // listed, in the order ProceedWithReportContent renders them. The link target is the
            // title string itself, so each section has to register its QuestPDF section under
            // exactly that title for the link to resolve.
            foreach (var (title, _) in new List<(string, bool)>
                         {
                             new(GetFolderPermissionsTitle(), options.IncludeFolderData),
                             new(GetFilePermissionsTitle(), options.IncludeFilePermissionsData),
                             new(GetFileOwnersTitle(), options.IncludeOwnerData),
                             new(GetSharesTitle(), options.IncludeSharePermissionsData),
                             new(GetPrincipalsTitle(), options.IncludePrincipalsReport),
                             new(GetEventLogTitle(), options.IncludeEventLogData),
                         }.Where(static x => x.Item2))
            {
                col.Item().Text(t => t.Element().SectionLink(title).Text(title ?? string.Empty).FontSize(10).FontColor(ReportAccentColor).Underline());
            }

            // Statistics links use SectionId as the target and SectionName as the text. The
            // heading appears only when at least one section is returned.
            var sectionLinks = ReportSections.GetSections(options);
            if (sectionLinks.Count > 0)
            {
                _ = col.Item().PaddingTop(10);
                _ = col.Item().Text(ExportStrings.StatisticsHeaderColon).FontSize(12).Bold().FontColor(ReportMutedColor);
                _ = col.Item().PaddingVertical(5);

                foreach (var link in sectionLinks)
                {
                    col.Item().Text(t => t.Element().SectionLink(link.SectionId).Text(link.SectionName ?? string.Empty).FontSize(10).FontColor(ReportAccentColor).Underline());
                }
            }
        });
    }

    /// <summary>
    /// The folder section is composed by a FolderPermissionsContext that carries the options and
    /// this exporter. The other section methods follow the same holder-plus-Compose pattern.
    /// </summary>
    private void RenderFolderSection(ColumnDescriptor cd, PermissionsReportOptions options)
    {
        var context = new FolderPermissionsContext { Options = options, Owner = this };
        cd.Item().Column(context.Compose);
    }

    /// <summary>
    /// Estimates column widths from the header and cell texts. Each column gets
    /// at least room for its header and its longest unbreakable run (capped),
    /// and at most room for its 90th-percentile cell; the result is scaled
    /// between those two bounds to fit the available page width.
    /// </summary>
    private float[] ComputeColumnWidths(IReadOnlyList<string> headers, IEnumerable<IReadOnlyList<string>> rows, int cellPadding)
    {
        // Both measurers use the 7 pt report font. The header measurer is bold to match the bold
        // header cells.
        _cellMeasurer ??= new TextWidthMeasurer(false, 7f);
        _headerMeasurer ??= new TextWidthMeasurer(true, 7f);

        int columnCount = headers.Count;
        var contentWidths = new List<float>[columnCount];
        var maxRuns = new float[columnCount];

        for (int i = 0; i < columnCount; i++)
        {
            contentWidths[i] = new List<float>();
        }

        // A row shorter than the header list feeds only its leading columns, and cells beyond the
        // header count are ignored.
        foreach (var row in rows)
        {
            for (int i = 0; i < columnCount && i < row.Count; i++)
            {
                _cellMeasurer.Measure(row[i], out float width, out float maxRun);
                contentWidths[i].Add(width);
                maxRuns[i] = Math.Max(maxRuns[i], maxRun);
            }
        }

        var minWidths = new float[columnCount];
        var desiredWidths = new float[columnCount];

        for (int i = 0; i < columnCount; i++)
        {
            _headerMeasurer.Measure(headers[i], out _, out float headerRun);

            var widths = contentWidths[i];
            widths.Sort();
            // The index is (n − 1) × 0.9, truncated. With 11 widths it picks index 9, the second
            // largest; with one width it picks index 0; an empty column gives 0.
            float percentile90 = widths.Count == 0 ? 0f : widths[(int)((widths.Count - 1) * 0.9)];

            // Example with padding 2: a header run of 30 and a longest run of 100 give max(34,
            // min(100, 40) + 4) + 1 = 45. A 90th-percentile width of 120 then gives a desired
            // width of max(45, 120 + 4 + 1) = 125.
            float minWidth = Math.Max(headerRun + 4f, Math.Min(maxRuns[i], 40f) + 2 * cellPadding) + 1f;
            minWidths[i] = minWidth;
            desiredWidths[i] = Math.Max(minWidth, percentile90 + 2 * cellPadding + 1f);
        }

        float minTotal = minWidths.Sum();
        float desiredTotal = desiredWidths.Sum();

        // The results become relative columns in ApplyColumnWidths, so only their proportions
        // matter. This test only chooses which set of proportions to use, and spare width is still
        // shared out by QuestPDF.
        if (desiredTotal <= _totalLandscapeWidthPt)
        {
            return desiredWidths;
        }

        // When even the minimums overflow the page, the minimum proportions are used, and as
        // relative columns they are still squeezed to the table width.
        if (minTotal >= _totalLandscapeWidthPt)
        {
            return minWidths;
        }

        // Linear interpolation. With 700 pt available, minimums summing to 400 and desired widths
        // summing to 1000, the fraction is 0.5, so each column gets its minimum plus half of its
        // own gap. The divisor is positive here because desiredTotal exceeds the available width,
        // which in turn exceeds minTotal.
        float fraction = (_totalLandscapeWidthPt - minTotal) / (desiredTotal - minTotal);
        var result = new float[columnCount];
        for (int i = 0; i < columnCount; i++)
        {
            result[i] = minWidths[i] + (desiredWidths[i] - minWidths[i]) * fraction;
        }

        return result;
    }

    /// <summary>Returns at most about 2000 evenly spaced rows of <paramref name="rows"/>.</summary>
    private static IEnumerable<T> SampleRows<T>(IReadOnlyList<T> rows)
    {
        // Integer division: 10,000 rows give a step of 5 and 2,000 samples. Below 4,000 rows the
        // step is 1 and every row is returned. An empty list yields nothing.
        int step = Math.Max(1, rows.Count / 2000);
        for (int i = 0; i < rows.Count; i += step)
        {
            yield return rows[i];
        }
    }

    /// <summary>
    /// RelativeColumn makes each width a share of the table width rather than a fixed size, so
    /// widths 45 and 125 split the table 45:170 and 125:170. The table gets exactly one column per
    /// array entry.
    /// </summary>
    private static void ApplyColumnWidths(TableDescriptor tableDescriptor, float[] widths)
    {
        tableDescriptor.ColumnsDefinition(cols =>
        {
            foreach (var width in widths)
            {
                cols.RelativeColumn(width);
            }
        });
    }

    /// <summary>
    /// Header cells follow options.FolderPermissionsColumns while column widths come from the
    /// array, so both need the same count and order.
    /// </summary>
    private static void BuildFolderPermissionsHeader(TableDescriptor tableDescriptor, PermissionsReportOptions options, float[] widths)
    {
        ApplyColumnWidths(tableDescriptor, widths);

        tableDescriptor.Header(header =>
        {
            foreach (var column in options.FolderPermissionsColumns)
            {
                _ = header.Cell()
                    .Background(ReportAccentColor)
                    .PaddingVertical(5).PaddingHorizontal(2)
                    .Text(column.ColumnDescription)
                    .FontColor(Colors.White)
                    .Bold();
            }
        });
    }

    /// <summary>
    /// Renders rows start through start + count − 1 of dataItems, so the caller has to keep that
    /// range inside the list. Each row adds one cell per configured column, in the header's order.
    /// </summary>
    private void BuildFolderPermissionsRows(TableDescriptor tableDescriptor, List<AccessEntry> dataItems, int start, int count, PermissionsReportOptions options)
    {
        int columnCount = options.FolderPermissionsColumns.Count;

        for (int rowIndex = start; rowIndex < start + count; rowIndex++)
        {
            if (IsWriting())
            {
                break;
            }

            var dataItem = dataItems[rowIndex];
            // Striping uses the absolute index, so slices continue the alternation: index 1, the
            // second row, is grey and index 0 is clear, whichever slice a row falls in.
            var background = (rowIndex + 1) % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent;

            for (int colIndex = 0; colIndex < columnCount; colIndex++)
            {
                var col = options.FolderPermissionsColumns[colIndex];
                var cell = tableDescriptor.Cell().Background(background).Padding(2);

                if (col.FolderPermissionsColumnOption == FolderPermissionsColumnEnum.BasicPermissions)
                {
                    // The entry's own background is applied inside the stripe background, so it
                    // covers the stripe in this cell. Both of its colours are converted with
                    // ToHexRgb.
                    _ = cell.Background(ToHexRgb(dataItem.DescriptionBackGroundColor.Color))
                        .Text(GetFolderPermissionsColText(col, dataItem))
                        .FontColor(ToHexRgb(dataItem.DescriptionForeGroundColor.Color));
                }
                else if (col.FolderPermissionsColumnOption == FolderPermissionsColumnEnum.Path && dataItem.Parent.State != FolderNode.NodeState.Complete)
                {
                    // Paths whose parent folder node is not in the Complete state are drawn in the
                    // risk colour.
                    _ = cell
                        .Text(GetFolderPermissionsColText(col, dataItem))
                        .FontColor(ReportRiskColor);
                }
                else
                {
                    // Only this branch turns null text into an empty string; the two branches
                    // above pass the text through as it is.
                    _ = cell.Text(GetFolderPermissionsColText(col, dataItem) ?? string.Empty);
                }
            }
        }
    }

    private void RenderFilePermissionsSection(ColumnDescriptor cd, PermissionsReportOptions options)
    {
        var context = new FilePermissionsContext { Owner = this, Options = options };
        cd.Item().Column(context.Compose);
    }

    /// <summary>
    /// As with the folder header, the header cells follow options.FilePermissionsColumns and the
    /// widths array must line up with them.
    /// </summary>
    private static void BuildFilePermissionsHeader(TableDescriptor tableDescriptor, PermissionsReportOptions options, float[] widths)
    {
        ApplyColumnWidths(tableDescriptor, widths);

        tableDescriptor.Header(header =>
        {
            foreach (var column in options.FilePermissionsColumns)
            {
                _ = header.Cell()
                    .Background(ReportAccentColor)
                    .PaddingVertical(5).PaddingHorizontal(2)
                    .Text(column.ColumnDescription)
                    .FontColor(Colors.White)
                    .Bold();
            }
        });
    }

    /// <summary>
    /// noStriping turns the alternating grey off for ordinary rows, which are then drawn white.
    /// Flagged rows ignore the setting.
    /// </summary>
    private void BuildFilePermissionsRows(TableDescriptor descriptor, List<FileAccessNode> dataItems, int start, int count, PermissionsReportOptions options, bool noStriping)
    {
        int columnCount = options.FilePermissionsColumns.Count;

        for (int rowIndex = start; rowIndex < start + count; rowIndex++)
        {
            if (IsWriting())
            {
                break;
            }

            var dataItem = dataItems[rowIndex];
            bool striped = (rowIndex + 1) % 2 == 0;
            // A row is flagged when the diff option is on and it has differing permissions, or
            // when the over-exposure option is on and it has over-exposed entries. Every cell of a
            // flagged row gets the banner fill and white semi-bold text.
            bool importantRow = (options.IncludeFilePermissionsDiffData && dataItem.HasDiffPermissions) || (options.IncludeOverexposedFilePermissions && dataItem.HasOverExposedEntries);

            for (int colIndex = 0; colIndex < columnCount; colIndex++)
            {
                var txt = GetFilePermissionsColText(options.FilePermissionsColumns[colIndex], dataItem);
                var crtCell = descriptor.Cell();

                if (importantRow)
                {
                    _ = crtCell
                        .Background(BannerFillColor)
                        .Padding(2)
                        .Text(txt ?? string.Empty)
                        .FontColor(BannerTextColor)
                        .SemiBold();
                }
                else
                {
                    _ = crtCell
                        .Background(!noStriping && striped ? Colors.Grey.Lighten2 : (Color)SectionHeaderFillColor)
                        .Padding(2)
                        .Text(txt ?? string.Empty);
                }
            }

            // The diff sub-table also needs a non-null diff list. It sits in one cell that spans
            // all columns directly under its row, and PreventPageBreak keeps it from being split
            // across pages.
            bool hasDiffPermissions = options.IncludeFilePermissionsDiffData && dataItem.HasDiffPermissions && dataItem.FilePermissionsDiffs is not null;
            if (hasDiffPermissions)
            {
                descriptor.Cell().ColumnSpan((uint)columnCount)
                    .Background(DiffBannerFillColor)
                    .PaddingTop(5)
                    .PaddingBottom(5)
                    .PaddingLeft(5)
                    .PaddingRight(5)
                    .PreventPageBreak()
                    .Table(t => RenderAccountDiffTable(t, dataItem.FilePermissionsDiffs!));
            }

            // When both sub-tables follow the same row, this one drops its top padding so that the
            // two read as one banner block.
            if (options.IncludeOverexposedFilePermissions && dataItem.HasOverExposedEntries && dataItem.OverExposedEntries is not null)
            {
                descriptor.Cell().ColumnSpan((uint)columnCount)
                    .Background(DiffBannerFillColor)
                    .PaddingTop(hasDiffPermissions ? 0 : 5)
                    .PaddingBottom(5)
                    .PaddingLeft(5)
                    .PaddingRight(5)
                    .PreventPageBreak()
                    .Table(t => RenderOverexposedEntriesTable(t, dataItem.OverExposedEntries!));
            }
        }
    }

    /// <summary>
    /// The columns are every FilePermissionsDiffColumnEnum value in declaration order, with widths
    /// from each value's ExportColWidthAttribute and 200 when the attribute is absent. For example,
    /// widths 100, 200 and 300 become 1/6, 1/3 and 1/2. Each difference then fills one cell per
    /// column.
    /// </summary>
    private static void RenderAccountDiffTable(TableDescriptor container, IList<PermissionDifference> fileDiffs)
    {
        var columns = Enum.GetValues<FilePermissionsDiffColumnEnum>().ToList();

        container.ColumnsDefinition(cols =>
        {
            var totalWidth = columns.Sum(static x => EnumHelper.GetAttribute<ExportColWidthAttribute>(x)?.ColWidth ?? 200);
            foreach (var entry in columns)
            {
                var relativeWidth = (float)(EnumHelper.GetAttribute<ExportColWidthAttribute>(entry)?.ColWidth ?? 200) / totalWidth;

                cols.RelativeColumn(relativeWidth);
            }
        });

        container.Header(header =>
        {
            foreach (var column in columns)
            {
                _ = header.Cell()
                    .Background(SectionHeaderFillColor)
                    .Padding(2)
                    .Text(EnumHelper.GetEnumDescription(column))
                    .FontColor(Colors.Grey.Darken3)
                    .Bold()
                    .FontSize(6);
            }
        });

        foreach (var diff in fileDiffs)
        {
            foreach (var column in columns)
            {
                // A column value without a case here throws InvalidEnumArgumentException, which
                // aborts generation, so this switch must cover every value of
                // FilePermissionsDiffColumnEnum.
                string? cellValue = column switch
                {
                    FilePermissionsDiffColumnEnum.Difference => diff.ReasonString,
                    FilePermissionsDiffColumnEnum.Account => diff.AccountName,
                    FilePermissionsDiffColumnEnum.Type => diff.AllowDenyString,
                    FilePermissionsDiffColumnEnum.Inherited => YesNoFormatter.FormatYesNo(diff.IsInherited),
                    FilePermissionsDiffColumnEnum.Access => diff.BasicPermissionDescription,
                    FilePermissionsDiffColumnEnum.Scope => diff.ScopeString,
                    _ => throw new System.ComponentModel.InvalidEnumArgumentException(),
                };

                _ = container.Cell().Background(SectionHeaderFillColor)
                    .Padding(2)
                    .Text(cellValue)
                    .FontSize(6)
                    .FontColor(Colors.Grey.Darken3);
            }
        }
    }

    /// <summary>
    /// Uses the same layout as RenderAccountDiffTable, over FileOverExposedColumnEnum. The switch
    /// below must cover every value of that enum, or rendering throws.
    /// </summary>
    private static void RenderOverexposedEntriesTable(TableDescriptor container, IList<FileOverExposedEntry> fileOverExposedEntries)
    {
        var columns = Enum.GetValues<FileOverExposedColumnEnum>().ToList();

        container.ColumnsDefinition(cols =>
        {
            var totalWidth = columns.Sum(static x => EnumHelper.GetAttribute<ExportColWidthAttribute>(x)?.ColWidth ?? 200);
            foreach (var entry in columns)
            {
                var relativeWidth = (float)(EnumHelper.GetAttribute<ExportColWidthAttribute>(entry)?.ColWidth ?? 200) / totalWidth;

                cols.RelativeColumn(relativeWidth);
            }
        });

        container.Header(header =>
        {
            foreach (var column in columns)
            {
                _ = header.Cell()
                    .Background(SectionHeaderFillColor)
                    .Padding(2)
                    .Text(EnumHelper.GetEnumDescription(column))
                    .FontColor(Colors.Grey.Darken3)
                    .Bold()
                    .FontSize(6);
            }
        });

        foreach (var entry in fileOverExposedEntries)
        {
            string? cellValue;
            foreach (var column in columns)
            {
                switch (column)
                {
                    case FileOverExposedColumnEnum.Account:
                        cellValue = entry.AccountName;
                        break;

                    case FileOverExposedColumnEnum.Threshold:
                        cellValue = entry.ThresholdDescription;
                        break;

                    case FileOverExposedColumnEnum.GrantedAccess:
                        cellValue = entry.BasicPermissionDescription;
                        break;

                    case FileOverExposedColumnEnum.Type:
                        cellValue = entry.AllowDenyString;
                        break;

                    case FileOverExposedColumnEnum.Scope:
                        cellValue = entry.ScopeString;
                        break;

                    case FileOverExposedColumnEnum.Inherited:
                        cellValue = YesNoFormatter.FormatYesNo(entry.IsInherited);
                        break;

                    default:
                        throw new System.ComponentModel.InvalidEnumArgumentException();
                }

                _ = container.Cell().Background(SectionHeaderFillColor)
                    .Padding(2)
                    .Text(cellValue)
                    .FontSize(6)
                    .FontColor(Colors.Grey.Darken3);
            }
        }
    }

    private void RenderOwnerSection(ColumnDescriptor cd, PermissionsReportOptions options)
    {
        var section = new OwnerSection { Owner = this, Options = options };
        cd.Item().Column(section.Compose);
    }

    private void RenderSharePermissionsSection(ColumnDescriptor cd, PermissionsReportOptions options)
    {
        var share = new SharePermissionsHeader { Owner = this, Options = options };
        cd.Item().Column(share.Compose);
    }

    private void RenderEventLogData(ColumnDescriptor cd)
    {
        cd.Item().Column(RenderEventLogColumn);
    }

    /// <summary>
    /// Maps a configured file column to its display text. Modified is null when the node has no
    /// date, and a column without a case throws InvalidEnumArgumentException.
    /// </summary>
    private static string? GetFilePermissionsColText(FilePermissionsColumn column, FileAccessNode item) => column.FilePermissionsColumnOption switch
    {
        FilePermissionsColumnEnum.Name => item.Name,
        FilePermissionsColumnEnum.IsInherited => YesNoFormatter.FormatYesNo(item.IsInherited),
        FilePermissionsColumnEnum.IsOverexposed => YesNoFormatter.FormatYesNo(item.IsOverExposed),
        FilePermissionsColumnEnum.Owner => item.Owner,
        FilePermissionsColumnEnum.Modified => item.Modified?.ToString(ResourceStringLoader.GetString(401138468)),
        FilePermissionsColumnEnum.Reason => item.ReasonString,
        FilePermissionsColumnEnum.Folder => item.FolderPath,
        var _ => throw new System.ComponentModel.InvalidEnumArgumentException(),
    };

    /// <summary>
    /// Only Name, Size and Count are valid for the file-type table; any other owner column throws.
    /// </summary>
    private static string GetFileTypeColText(OwnerReportColumnOption column, FileTypeData item) => column.OwnerReportColumnEnumOption switch
    {
        OwnerReportColumnEnum.Name => item.ExtLabel,
        OwnerReportColumnEnum.Size => item.SizeLabel,
        OwnerReportColumnEnum.Count => item.CountLabel,
        var _ => throw new System.ComponentModel.InvalidEnumArgumentException(),
    };

    /// <summary>
    /// Lists exactly the three columns that GetOwnerColText can format, so callers can filter with
    /// it before asking for text that would otherwise throw.
    /// </summary>
    private static bool IsOwnerSummaryColumn(OwnerReportColumnEnum col)
    {
        return col
            is OwnerReportColumnEnum.FileTypes
            or OwnerReportColumnEnum.DominantFileType
            or OwnerReportColumnEnum.Concentration;
    }

    /// <summary>
    /// Concentration is the dominant type's percentage, formatted with a resource format string and
    /// followed by a resource suffix.
    /// </summary>
    private static string GetOwnerColText(OwnerReportColumnEnum ownerReportColumnEnum, OwnerData item) => ownerReportColumnEnum switch
    {
        OwnerReportColumnEnum.FileTypes => item.FileTypeCount.ToString(ResourceStringLoader.GetString(401144704)),
        OwnerReportColumnEnum.DominantFileType => item.DominantFileType,
        OwnerReportColumnEnum.Concentration => item.DominantFileTypePercentage.ToString(ResourceStringLoader.GetString(401144510)) + ResourceStringLoader.GetString(401138628),
        var _ => throw new System.ComponentModel.InvalidEnumArgumentException(),
    };

    /// <summary>
    /// Covers the ten share columns; any other value throws.
    /// </summary>
    private static string GetSharePermissionsColText(SharePermissionsOption column, ShareSecurityEntry item) => column.SharePermissionsColumnOption switch
    {
        SharePermissionsColumnEnum.Computer => item.Server,
        SharePermissionsColumnEnum.Name => item.Name,
        SharePermissionsColumnEnum.Principal => item.Principal,
        SharePermissionsColumnEnum.Rights => item.RightsString,
        SharePermissionsColumnEnum.Access => item.AccessString,
        SharePermissionsColumnEnum.Owner => item.Owner,
        SharePermissionsColumnEnum.Path => item.FolderPath,
        SharePermissionsColumnEnum.Sid => item.SidString,
        SharePermissionsColumnEnum.AccountType => item.PrincipalTypeString,
        SharePermissionsColumnEnum.Inheritance => item.InheritanceString,
        var _ => throw new System.ComponentModel.InvalidEnumArgumentException(),
    };

    /// <summary>
    /// Maps all twenty folder columns. Depth and FolderExplicitPermissions use the current
    /// culture's default integer formatting, while Modified uses a resource format string.
    /// </summary>
    private static string? GetFolderPermissionsColText(FolderPermissionsColumn column, AccessEntry item) => column.FolderPermissionsColumnOption switch
    {
        FolderPermissionsColumnEnum.Path => item.FullPath,
        FolderPermissionsColumnEnum.AccountType => item.TypeString,
        FolderPermissionsColumnEnum.AccountName => item.AccountName,
        FolderPermissionsColumnEnum.Sid => item.SidString,
        FolderPermissionsColumnEnum.HistoricalSid => item.HistoricalSidString,
        FolderPermissionsColumnEnum.ParentGroupName => item.ParentGroupName,
        FolderPermissionsColumnEnum.AccessType => item.AllowDenyString,
        FolderPermissionsColumnEnum.IsInherited => YesNoFormatter.FormatYesNo(item.IsInherited),
        FolderPermissionsColumnEnum.Owner => item.Owner,
        FolderPermissionsColumnEnum.Modified => item.Modified?.ToString(ResourceStringLoader.GetString(401138468)),
        FolderPermissionsColumnEnum.BasicPermissions => item.BasicPermissionDescription,
        FolderPermissionsColumnEnum.AccessScope => item.ScopeString,
        FolderPermissionsColumnEnum.AdvancedPermissions => item.AdvancedPermissionsDescription,
        FolderPermissionsColumnEnum.DisplayName => item.DisplayName,
        FolderPermissionsColumnEnum.Depth => item.Depth.ToString(),
        FolderPermissionsColumnEnum.AccountEnabled => item.GetEnabledText(),
        FolderPermissionsColumnEnum.ScanState => item.ScanStateString,
        FolderPermissionsColumnEnum.Risk => item.RiskString,
        FolderPermissionsColumnEnum.FolderInherits => YesNoFormatter.FormatYesNo(item.FolderInherits),
        FolderPermissionsColumnEnum.FolderExplicitPermissions => item.FolderExplicitPermissionsCount.ToString(),
        var _ => throw new System.ComponentModel.InvalidEnumArgumentException(),
    };

    /// <summary>
    /// Builds the colour string passed to QuestPDF: a resource prefix followed by the red, green
    /// and blue bytes, each formatted with the same resource format string. Alpha is dropped.
    /// </summary>
    private static string ToHexRgb(System.Windows.Media.Color color)
    {
        var byteFormat = ResourceStringLoader.GetString(401139306);

        return ResourceStringLoader.GetString(401138443)
            + color.R.ToString(byteFormat)
            + color.G.ToString(byteFormat)
            + color.B.ToString(byteFormat);
    }

    private void RenderPrincipalsData(ColumnDescriptor cd, PermissionsReportOptions options)
    {
        var source = new NestedMemberSource { Owner = this, Options = options };
        cd.Item().Column(source.Compose);
    }

    /// <summary>
    /// Writes the principal's name with its member count, followed by optional blocks. Members need
    /// the option, a group principal and existing members; member-of needs the option and existing
    /// memberships; statistics need only their option.
    /// </summary>
    private void RenderPrincipal(ColumnDescriptor cd, SecurityPrincipalDetails principal, PermissionsReportOptions options)
    {
        // The nested flag passed here is the same one RenderPrincipal passes to
        // RenderPrincipalMembers, so the count matches the member list shown below it.
        int memberCount = PrincipalCatalog.GetMemberCount(principal, options.IncludeNestedMemberData);
        string memberCountText = PrincipalCatalog.FormatMemberCount(principal, memberCount);

        _ = cd.Item().PaddingTop(5).Text(principal.AccountName + memberCountText)
            .FontSize(10)
            .Italic()
            .FontColor(ReportMutedColor);

        if (options.IncludeGroupMembers && principal.IsGroup && principal.HasGroupMembers)
        {
            RenderPrincipalMembers(cd, principal, options.IncludeNestedMemberData);
        }

        if (options.IncludeMemberOf && principal.HasMemberOf)
        {
            RenderPrincipalMemberOf(cd, principal);
        }

        if (options.IncludePrincipalStatistics)
        {
            RenderSecurityPrincipalStatistics(cd, principal);
        }
    }

    private void RenderPrincipalMembers(ColumnDescriptor cd, SecurityPrincipalDetails principal, bool includeNested)
    {
        _ = cd.Item().PaddingTop(3).Text(ExportStrings.MembersHeader)
            .FontSize(8)
            .SemiBold()
            .FontColor(ReportMutedColor);

        // If no member rows are produced, including when IsWriting() stops the loop before the
        // first one, a single italic placeholder spans every header column.
        cd.Item().Table(table =>
        {
            var headers = PrincipalCatalog.GetMemberHeaders();
            ApplyColumnWidths(table, _memberColumnWidths);

            table.Header(header =>
            {
                foreach (var columnName in headers)
                {
                    _ = header.Cell()
                        .Background(ReportAccentColor)
                        .PaddingVertical(5).PaddingHorizontal(2)
                        .Text(columnName)
                        .FontColor(Colors.White)
                        .Bold();
                }
            });

            int rowCount = 0;
            bool anyRows = false;
            foreach (var member in PrincipalCatalog.GetMembers(principal, includeNested))
            {
                if (IsWriting())
                {
                    break;
                }

                anyRows = true;
                ++rowCount;

                // Striped background for readability.
                var background = rowCount % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent;
                foreach (var value in PrincipalCatalog.GetMemberRow(member))
                {
                    _ = table.Cell().Background(background).Padding(2).Text(value);
                }
            }

            if (!anyRows)
            {
                _ = table.Cell().ColumnSpan((uint)headers.Length).Padding(10)
                    .Text(CommonStrings.NoItemsText)
                    .Italic();
            }
        });
    }

    /// <summary>
    /// Memberships are sorted by account name. No empty placeholder is added because
    /// RenderPrincipal only calls this when HasMemberOf is true, and returning on IsWriting()
    /// leaves the table with the rows written so far.
    /// </summary>
    private void RenderPrincipalMemberOf(ColumnDescriptor cd, SecurityPrincipalDetails principal)
    {
        _ = cd.Item().PaddingTop(3).Text(ExportStrings.MemberOfHeader)
            .FontSize(8)
            .SemiBold()
            .FontColor(ReportMutedColor);

        cd.Item().Table(table =>
        {
            var headers = PrincipalCatalog.GetMemberOfHeaders();
            ApplyColumnWidths(table, _memberOfColumnWidths);

            table.Header(header =>
            {
                foreach (var columnName in headers)
                {
                    _ = header.Cell()
                        .Background(ReportAccentColor)
                        .PaddingVertical(5).PaddingHorizontal(2)
                        .Text(columnName)
                        .FontColor(Colors.White)
                        .Bold();
                }
            });

            int rowCount = 0;
            foreach (var group in principal.MemberOf.OrderBy(static x => x.AccountName))
            {
                if (IsWriting())
                {
                    return;
                }

                ++rowCount;
                var background = rowCount % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent;
                foreach (var value in PrincipalCatalog.GetMemberOfRow(group))
                {
                    _ = table.Cell().Background(background).Padding(2).Text(value);
                }
            }
        });
    }

    /// <summary>
    /// Emits the statistics block for a principal: a small heading plus a
    /// two-column table of descriptions and counts. Emits nothing when the
    /// principal has no statistics.
    /// </summary>
    private void RenderSecurityPrincipalStatistics(ColumnDescriptor cd, SecurityPrincipalDetails principal)
    {
        // The statistics are materialized once so that the emptiness check and the row loop see
        // the same list.
        var stats = PrincipalCatalog.GetStatistics(principal).ToList();
        if (stats.Count == 0)
        {
            return;
        }

        _ = cd.Item().PaddingTop(3).Text(ExportStrings.StatisticsLabel)
            .FontSize(8)
            .SemiBold()
            .FontColor(ReportMutedColor);

        cd.Item().Table(table =>
        {
            var headers = PrincipalCatalog.GetStatisticsHeaders();
            // The description takes three quarters of the width and the count takes one quarter.
            table.ColumnsDefinition(static cols =>
            {
                cols.RelativeColumn(3);
                cols.RelativeColumn(1);
            });

            table.Header(header =>
            {
                foreach (var columnName in headers)
                {
                    _ = header.Cell()
                        .Background(ReportAccentColor)
                        .PaddingVertical(5).PaddingHorizontal(2)
                        .Text(columnName)
                        .FontColor(Colors.White)
                        .Bold();
                }
            });

            var rowIndex = 0;
            foreach (var row in stats)
            {
                ++rowIndex;
                var bg = rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent;

                _ = table.Cell().Background(bg).Padding(2).Text(row.Description);
                _ = table.Cell().Background(bg).Padding(2).Text(row.Count.ToString(ResourceStringLoader.GetString(401144704)));
            }
        });
    }

    /// <summary>
    /// Each statistics section starts on a new page and advances progress by one unit after it is
    /// composed. The loop ends at the first IsWriting() check that returns true.
    /// </summary>
    private void RenderSections(ColumnDescriptor cd, PermissionsReportOptions options)
    {
        foreach (var section in ReportSections.GetSections(options))
        {
            if (IsWriting())
            {
                return;
            }

            GetExportState().StartOperation(section.SectionName);
            _ = cd.Item().PageBreak();
            RenderSection(cd, section);
            GetExportState().AddCompletedWork(1);
        }
    }

    private void RenderSection(ColumnDescriptor cd, ReportSection section)
    {
        var context = new SectionContext { Section = section, Owner = this };
        cd.Item().Column(context.Compose);
    }

    #endregion

    #region Nested Types

    private sealed partial class FilePermissionsContext
    {
        /// <summary>
        /// Assigned by object initializer when the section is composed, before its Compose method
        /// is handed to the column.
        /// </summary>
        public PdfExportSettings Owner = null!;
        public PermissionsReportOptions Options = null!;
    }

    /// <summary>
    /// Renders one share table: the header through SharePermissionsHeader.ComposeHeader, then one
    /// striped row per entry. Cells follow Share.Options.SharePermissionsColumns rather than the
    /// Columns field used by GetRow, so both lists and Widths need the same columns in the same
    /// order.
    /// </summary>
    private sealed class SharePermissionsTable
    {
        public List<SharePermissionsOption> Columns = null!;
        public float[] Widths = null!;
        public List<ShareSecurityEntry> Entries = null!;
        public SharePermissionsHeader Share = null!;

        internal string[] GetRow(ShareSecurityEntry entry)
        {
            return Columns.Select(column => GetSharePermissionsColText(column, entry)).ToArray();
        }

        internal void Compose(TableDescriptor table)
        {
            int columnCount = Share.Options.SharePermissionsColumns.Count;
            ApplyColumnWidths(table, Widths);
            table.Header(Share.ComposeHeader);

            bool anyRows = false;
            int rowIndex = 0;
            foreach (var dataItem in Entries)
            {
                if (Share.Owner.IsWriting())
                {
                    break;
                }

                // Progress advances by one for each entry as it is composed, before its cells are
                // added.
                Share.Owner.GetExportState().AddCompletedWork(1);
                anyRows = true;
                ++rowIndex;

                for (int i = 0; i < columnCount; i++)
                {
                    var value = GetSharePermissionsColText(Share.Options.SharePermissionsColumns[i], dataItem);
                    _ = table.Cell().Background(rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent).Padding(2)
                        .Text(value);
                }
            }

            // An empty list, or a stop before the first row, produces a single placeholder row
            // that spans every column.
            if (!anyRows)
            {
                _ = table.Cell().ColumnSpan((uint)columnCount).Padding(10)
                    .Text(CommonStrings.NoItemsText)
                    .Italic();
            }
        }
    }

    /// <summary>
    /// Renders the principal table. GetRow chooses the detailed or compact column set from
    /// IncludePrincipalDetails, so Headers and Widths have to match that same choice.
    /// </summary>
    private sealed class PrincipalDetailsTable
    {
        public PermissionsReportOptions Options = null!;
        public float[] Widths = null!;
        public string[] Headers = null!;
        public IList<SecurityPrincipalDetails> Principals = null!;
        public PdfExportSettings Owner = null!;

        internal string[] GetRow(SecurityPrincipalDetails principal)
        {
            return Options.IncludePrincipalDetails
                ? PrincipalCatalog.GetDetailsRow(principal, Options.IncludeNestedMemberData)
                : PrincipalCatalog.GetCompactRow(principal, Options.IncludeNestedMemberData);
        }

        internal void Compose(TableDescriptor table)
        {
            ApplyColumnWidths(table, Widths);
            table.Header(ComposeHeader);

            int rowCount = 0;
            foreach (var principal in Principals)
            {
                if (Owner.IsWriting())
                {
                    return;
                }

                // Progress counts every principal, including those that ShouldInclude filters out.
                // Striping counts only the rows shown, so hidden principals do not break the
                // alternation.
                Owner.GetExportState().AddCompletedWork(1);
                if (PrincipalCatalog.ShouldInclude(principal, Options.IncludeEmptyGroups))
                {
                    ++rowCount;

                    // Striped background for readability.
                    var background = rowCount % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent;
                    foreach (var value in GetRow(principal))
                    {
                        _ = table.Cell().Background(background).Padding(2).Text(value);
                    }
                }
            }
        }

        internal void ComposeHeader(TableCellDescriptor header)
        {
            foreach (var columnName in Headers)
            {
                _ = header.Cell()
                    .Background(ReportAccentColor)
                    .PaddingVertical(5).PaddingHorizontal(2)
                    .Text(columnName)
                    .FontColor(Colors.White)
                    .Bold();
            }
        }
    }

    private sealed partial class NestedMemberSource
    {
        public PdfExportSettings Owner = null!;
        public PermissionsReportOptions Options = null!;

        internal IEnumerable<SecurityPrincipalDetails> GetMembers(SecurityPrincipalDetails principal)
        {
            return PrincipalCatalog.GetMembers(principal, Options.IncludeNestedMemberData);
        }
    }

    /// <summary>
    /// Composes a two-cell label and value row on a 3:2 grid, both cells grey. ComposeHeader
    /// instead turns the field's detail values into header cells and is used by
    /// SectionSummaryTable.
    /// </summary>
    private sealed class KeyValueTable
    {
        public ReportField Field = null!;

        internal void Compose(TableDescriptor table)
        {
            table.ColumnsDefinition(static cols =>
            {
                cols.RelativeColumn(3);
                cols.RelativeColumn(2);
            });

            _ = table.Cell().Background(Colors.Grey.Lighten2).Padding(2).Text(Field.Label);
            _ = table.Cell().Background(Colors.Grey.Lighten2).Padding(2).Text(Field.Value);
        }

        internal void ComposeHeader(TableCellDescriptor header)
        {
            foreach (var columnName in Field.Details.GetValues())
            {
                _ = header.Cell()
                    .Background(ReportAccentColor)
                    .PaddingVertical(5).PaddingHorizontal(2)
                    .Text(columnName)
                    .FontColor(Colors.White)
                    .Bold();
            }
        }
    }

    private sealed partial class OwnerSection
    {
        public PdfExportSettings Owner = null!;
        public PermissionsReportOptions Options = null!;
    }

    /// <summary>
    /// Holds shared data for the folder slices: GetRow returns the text of one entry in Columns
    /// order, and ComposeEmpty draws the header plus a centred placeholder.
    /// </summary>
    private sealed class FolderPermissionsTable
    {
        public List<FolderPermissionsColumn> Columns = null!;
        public float[] Widths = null!;
        public List<AccessEntry> Entries = null!;
        public FolderPermissionsContext Context = null!;

        internal string?[] GetRow(AccessEntry entry)
        {
            return Columns.Select(column => GetFolderPermissionsColText(column, entry)).ToArray();
        }

        internal void ComposeEmpty(TableDescriptor table)
        {
            BuildFolderPermissionsHeader(table, Context.Options, Widths);
            table.Cell().ColumnSpan((uint)Context.Options.FolderPermissionsColumns.Count).Padding(10)
                .Text(CommonStrings.NoItemsText)
                .Italic()
                .AlignCenter();
        }
    }

    /// <summary>
    /// Renders prebuilt string rows. QuestPDF places cells left to right into the grid, so each row
    /// should hold one value per header; a short row shifts every later cell.
    /// </summary>
    private sealed class StringRowsTable
    {
        public float[] Widths = null!;
        public string[] Headers = null!;
        public List<string[]> Rows = null!;
        public PdfExportSettings Owner = null!;

        internal void Compose(TableDescriptor table)
        {
            ApplyColumnWidths(table, Widths);
            table.Header(ComposeHeader);

            bool anyRows = false;
            int rowIndex = 0;
            foreach (var row in Rows)
            {
                if (Owner.IsWriting())
                {
                    break;
                }

                // Progress advances by one for each row composed.
                Owner.GetExportState().AddCompletedWork(1);
                anyRows = true;
                ++rowIndex;

                var background = rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent;
                foreach (var value in row)
                {
                    _ = table.Cell().Background(background).Padding(2).Text(value);
                }
            }

            if (!anyRows)
            {
                _ = table.Cell().ColumnSpan(4).Padding(10)
                    .Text(CommonStrings.NoItemsText)
                    .Italic();
            }
        }

        internal void ComposeHeader(TableCellDescriptor header)
        {
            foreach (var columnName in Headers)
            {
                _ = header.Cell()
                    .Background(ReportAccentColor)
                    .PaddingVertical(5).PaddingHorizontal(2)
                    .Text(columnName)
                    .FontColor(Colors.White)
                    .Bold();
            }
        }
    }

    /// <summary>
    /// Lists one owner's file types, largest size first. GetCaption joins the column description, a
    /// resource separator and GetOwnerColText's value, so it must only be given summary columns.
    /// </summary>
    private sealed class OwnerFileTypesTable
    {
        public OwnerData Data = null!;
        public OwnerColumnsTable Columns = null!;

        internal string GetCaption(OwnerReportColumnOption column)
        {
            return column.ColumnDescription + ResourceStringLoader.GetString(401139255) + GetOwnerColText(column.OwnerReportColumnEnumOption, Data);
        }

        internal void Compose(TableDescriptor table)
        {
            int columnCount = Columns.Columns.Count;
            ApplyColumnWidths(table, Columns.Widths);
            table.Header(Columns.ComposeHeader);

            var rowIndex = 0;
            foreach (var entry in Data.FileTypeList.Values.OrderByDescending(static x => x.Size))
            {
                ++rowIndex;

                for (int i = 0; i < columnCount; i++)
                {
                    var value = GetFileTypeColText(Columns.Columns[i], entry);
                    _ = table.Cell().Background(rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent).Padding(2)
                        .Text(value);
                }
            }
        }
    }

    private sealed class FolderEntryHolder
    {
        public AccessEntry Entry = null!;
    }

    /// <summary>
    /// Holds the column set and widths shared by the owner file-type tables; header labels come
    /// from each column's description.
    /// </summary>
    private sealed class OwnerColumnsTable
    {
        public List<OwnerReportColumnOption> Columns = null!;
        public float[] Widths = null!;

        internal string[] GetRow(FileTypeData data)
        {
            return Columns.Select(column => GetFileTypeColText(column, data)).ToArray();
        }

        internal void ComposeHeader(TableCellDescriptor header)
        {
            foreach (var column in Columns)
            {
                _ = header.Cell()
                    .Background(ReportAccentColor)
                    .PaddingVertical(5).PaddingHorizontal(2)
                    .Text(column.ColumnDescription)
                    .FontColor(Colors.White)
                    .Bold();
            }
        }
    }

    private sealed partial class SharePermissionsHeader
    {
        public PdfExportSettings Owner = null!;
        public PermissionsReportOptions Options = null!;

        internal void ComposeHeader(TableCellDescriptor header)
        {
            foreach (var column in Options.SharePermissionsColumns)
            {
                _ = header.Cell()
                    .Background(ReportAccentColor)
                    .PaddingVertical(5).PaddingHorizontal(2)
                    .Text(column.ColumnDescription)
                    .FontColor(Colors.White)
                    .Bold();
            }
        }
    }

    /// <summary>
    /// One page-sized slice of the file permissions table. Progress is only
    /// counted for the first two layout passes over the slice.
    /// </summary>
    private sealed class FolderPermissionsSection2
    {
        /// <summary>
        /// RenderCount is kept per instance, so the cap works only when the same object is reused
        /// for every pass over its slice. Start and Count select the slice within Data.Nodes.
        /// </summary>
        public int RenderCount;
        public int Count;
        public int Start;
        public FilePermissionsSectionData Data = null!;

        internal void Compose(IContainer container)
        {
            var owner = Data.Context.Owner;
            if (owner.IsWriting())
            {
                return;
            }

            // With Count set to 500, the first two passes add 500 each, so the slice contributes
            // at most 1,000 units however many passes occur.
            if (RenderCount < 2)
            {
                RenderCount++;
                owner.SetProgressLabel(ReportSectionBase.GetFilePermissionsTitle());
                owner.GetExportState().AddCompletedWork(Count);
            }

            container.Table(ComposeTable);
        }

        internal void ComposeTable(TableDescriptor table)
        {
            BuildFilePermissionsHeader(table, Data.Context.Options, Data.Widths);
            Data.Context.Owner.BuildFilePermissionsRows(table, Data.Nodes, Start, Count, Data.Context.Options, Data.NoStriping);
        }
    }

    private sealed partial class FolderPermissionsContext
    {
        public PermissionsReportOptions Options = null!;
        public PdfExportSettings Owner = null!;
    }

    private sealed partial class SectionContext
    {
        public ReportSection Section = null!;
        public PdfExportSettings Owner = null!;
    }

    /// <summary>
    /// One page-sized slice of the folder permissions table. Progress is only
    /// counted for the first two layout passes over the slice.
    /// </summary>
    private sealed class FolderPermissionsSectionTable
    {
        /// <summary>
        /// Works the same way as FolderPermissionsSection2, but over Table.Entries and the folder
        /// column set.
        /// </summary>
        public int RenderCount;
        public int Count;
        public int Start;
        public FolderPermissionsTable Table = null!;

        internal void Compose(IContainer container)
        {
            var owner = Table.Context.Owner;
            if (owner.IsWriting())
            {
                return;
            }

            if (RenderCount < 2)
            {
                RenderCount++;
                owner.SetProgressLabel(ReportSectionBase.GetFolderPermissionsTitle());
                owner.GetExportState().AddCompletedWork(Count);
            }

            container.Table(ComposeTable);
        }

        internal void ComposeTable(TableDescriptor table)
        {
            BuildFolderPermissionsHeader(table, Table.Context.Options, Table.Widths);
            Table.Context.Owner.BuildFolderPermissionsRows(table, Table.Entries, Start, Count, Table.Context.Options);
        }
    }

    /// <summary>
    /// Draws a header from the field's detail values, then one striped row per detail group. Each
    /// group should hold as many values as Widths has entries.
    /// </summary>
    private sealed class SectionSummaryTable
    {
        public float[] Widths = null!;
        public KeyValueTable Field = null!;

        internal void Compose(TableDescriptor table)
        {
            ApplyColumnWidths(table, Widths);
            table.Header(Field.ComposeHeader);

            int rowIndex = 0;
            foreach (List<string> row in Field.Field.Details.GetGroups())
            {
                ++rowIndex;
                foreach (var value in row)
                {
                    _ = table.Cell().Background(rowIndex % 2 == 0 ? Colors.Grey.Lighten2 : Colors.Transparent).Padding(2)
                        .Text(value);
                }
            }
        }
    }

    /// <summary>
    /// Serves as the file counterpart of FolderPermissionsTable and also carries the striping
    /// switch that is passed on to BuildFilePermissionsRows.
    /// </summary>
    private sealed class FilePermissionsSectionData
    {
        public List<FilePermissionsColumn> Columns = null!;
        public float[] Widths = null!;
        public List<FileAccessNode> Nodes = null!;
        public bool NoStriping;
        public FilePermissionsContext Context = null!;

        internal string?[] GetRow(FileAccessNode node)
        {
            return Columns.Select(column => GetFilePermissionsColText(column, node)).ToArray();
        }

        internal void ComposeEmpty(TableDescriptor table)
        {
            BuildFilePermissionsHeader(table, Context.Options, Widths);
            _ = table.Cell().ColumnSpan((uint)Context.Options.FilePermissionsColumns.Count).Padding(10)
                .Text(CommonStrings.NoItemsText)
                .Italic();
        }
    }

    /// <summary>
    /// Estimates rendered text widths from the WPF glyph metrics of the report
    /// font. Characters without metrics fall back to 0.55 em (1 em for wide
    /// characters).
    /// </summary>
    private sealed class TextWidthMeasurer
    {
        /// <summary>
        /// Both maps stay null when the typeface cannot be created or yields no glyph typeface;
        /// CharWidth then uses only the fallback widths.
        /// </summary>
        private readonly IDictionary<int, ushort>? _characterToGlyphMap;
        private readonly IDictionary<ushort, double>? _advanceWidths;
        private readonly float _fontSize;
        /// <summary>
        /// Caches final point widths per character, including fallback widths, and is filled lazily
        /// by CharWidth.
        /// </summary>
        private readonly Dictionary<char, float> _charWidths = new();

        public TextWidthMeasurer(bool bold, float fontSize)
        {
            _fontSize = fontSize;
            try
            {
                var typeface = new System.Windows.Media.Typeface(
                    new System.Windows.Media.FontFamily(ResourceStringLoader.GetString(401139796)),
                    System.Windows.FontStyles.Normal,
                    bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
                    System.Windows.FontStretches.Normal);

                if (typeface.TryGetGlyphTypeface(out var glyphTypeface))
                {
                    _characterToGlyphMap = glyphTypeface.CharacterToGlyphMap;
                    _advanceWidths = glyphTypeface.AdvanceWidths;
                }
            }
            catch
            {
                // Fall back to the estimated widths.
            }
        }

        /// <summary>
        /// Measures <paramref name="text"/>, returning its total width and the
        /// width of its longest run without whitespace.
        /// </summary>
        public void Measure(string? text, out float totalWidth, out float maxRun)
        {
            totalWidth = 0f;
            maxRun = 0f;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Example with 3 pt per character: "ab cd" gives a total width of 15, because the
            // space counts, and a longest run of 6.
            float run = 0f;
            foreach (var c in text)
            {
                float w = CharWidth(c);
                totalWidth += w;

                // Whitespace breaks a run; any other character extends it.
                if (char.IsWhiteSpace(c))
                {
                    run = 0f;
                }
                else
                {
                    run += w;
                    maxRun = Math.Max(maxRun, run);
                }
            }
        }

        private float CharWidth(char c)
        {
            if (_charWidths.TryGetValue(c, out var cached))
            {
                return cached;
            }

            float emWidth;
            // WPF advance widths are fractions of the em, so an advance of 0.5 at 7 pt becomes 3.5
            // pt.
            if (_characterToGlyphMap is not null && _advanceWidths is not null &&
                _characterToGlyphMap.TryGetValue(c, out var glyph) && _advanceWidths.TryGetValue(glyph, out var advance))
            {
                emWidth = (float)advance;
            }
            else
            {
                // Characters without metrics use 0.55 em, which is 3.85 pt at 7 pt, or 1 em, which
                // is 7 pt, for code points from 4352 upward.
                emWidth = c >= 4352 ? 1f : 0.55f;
            }

            var width = emWidth * _fontSize;
            _charWidths[c] = width;
            return width;
        }
    }

    private sealed class PrincipalRowState
    {
        public PdfExportSettings Owner = null!;
        public SecurityPrincipalDetails Principal = null!;
        public bool IncludeNested;
    }

    public enum PdfPageOrientation
    {
        Portrait = 0,
        Landscape = 1,
    }

    public enum PdfPageSize
    {
        Letter = 0,
        A4 = 1,
        Legal = 2,
    }

    #endregion
}
