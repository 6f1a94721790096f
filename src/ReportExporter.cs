/*
 * Streams a permissions report into one .xlsx file, with one worksheet per enabled section in a
 * fixed order: summary, folder permissions, file permissions, owners, shares, principals, event
 * log, then one sheet per statistics section. Each data section follows the same pattern: create a
 * sheet with a header, walk its data in sorted order, and when the sheet fills, close it and
 * continue on a numbered continuation sheet with the same header. Each row loop stops once
 * IsWriting() returns true and reports one unit of progress to GetExportState(), and finally
 * blocks dispose whatever row and sheet are still open. Cell formats come from named workbook
 * styles, with an instance cache for painted permission colors and a single SheetNameGenerator
 * used both to name sheets and to build the summary's link formulas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using PermissionsReporter;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.Strings;
using Telerik.Documents.SpreadsheetStreaming;
using Views;

/// <summary>
/// Writes the report's .xlsx workbook via Telerik.Documents.SpreadsheetStreaming,
/// one worksheet per selected section.
/// </summary>
public sealed class ReportExporter : ReportSectionBase
{
    /// <summary>
    /// One less than the 1,048,576 rows an .xlsx worksheet can hold. The owner, file and principal
    /// exporters compare their own row counters against it before writing a block of rows, so a
    /// block that would reach this count starts on a new numbered sheet instead of being split.
    /// </summary>
    private const int MaxWorksheetRows = 1048575;

    /// <summary>
    /// Format that AddParsedCell applies to values parsed from text ending in the culture's percent
    /// symbol; such a cell holds the fraction, for example 0.125 for "12.5%". It is static, so one
    /// instance is shared by every export.
    /// </summary>
    private static readonly SpreadCellFormat SharedNumberCellFormat = new()
    {
        NumberFormat = ResourceStringLoader.GetString(401139321)
    };
    /// <summary>
    /// All values of the diff column enum in declaration order; each diff header row and diff row
    /// writes one cell per value in this order, so the switch in ExportFilePermissionsData must
    /// cover every member or it throws InvalidEnumArgumentException.
    /// </summary>
    private static readonly FilePermissionsDiffColumnEnum[] DiffColumnOptions =
        Enum.GetValues<FilePermissionsDiffColumnEnum>();
    /// <summary>
    /// All values of the over-exposed column enum in declaration order, used the same way as
    /// DiffColumnOptions for the over-exposed blocks.
    /// </summary>
    private static readonly FileOverExposedColumnEnum[] OverExposedColumnOptions =
        Enum.GetValues<FileOverExposedColumnEnum>();
    /// <summary>
    /// Pixel widths of the four event log columns, matched by position to the four header cells
    /// CreateEventLogWorksheet writes: date, severity, message, path.
    /// </summary>
    private static readonly int[] EventLogColumnWidthPixels = [150, 100, 350, 250];
    /// <summary>
    /// Filter statistics shown in the summary totals, in display order;
    /// GetFilterStatsOrderedForExport yields exactly one entry per preset listed here.
    /// </summary>
    private static readonly FilterRulePreset[] FilterStatsPresetOrder =
    [
        FilterRulePreset.PermissionsExplicitlyDenyingAccess,
        FilterRulePreset.PermissionsAllowingFullControlEveryone
    ];

    /// <summary>
    /// Maps a foreground/background color pair to the format built for it, so each distinct pair
    /// used by folder basic-permission cells adds one named style to the workbook instead of one
    /// per cell.
    /// </summary>
    private readonly Dictionary<(Color ForePaintColor, Color BackPaintColor), SpreadCellFormat>
        paintStyleCache = new();
    /// <summary>
    /// Turns titles into worksheet names; sheet creation and the summary's link formulas both go
    /// through it, so a link reaches its sheet only if the same title yields the same name both
    /// times.
    /// </summary>
    private readonly SheetNameGenerator worksheetNameService = new();

    private string SafeSheetName(string name) => worksheetNameService.GetSafeName(name);

    /// <summary>
    /// Builds the name of a continuation sheet; each exporter starts its index at 2, so a section's
    /// first overflow sheet gets index 2 and later ones 3, 4 and so on.
    /// </summary>
    private string IndexedSheetName(string name, int index) =>
        worksheetNameService.GetIndexedName(name, index);

    /// <summary>
    /// Sets the total progress work, creates the output file and streams each enabled section into
    /// it. Every section after the summary is skipped once IsWriting() returns true. The workbook
    /// exporter and the stream are using declarations, so they are disposed in reverse order,
    /// exporter first and then the stream, also when a section throws.
    /// </summary>
    public override void WriteSection(PermissionsReportOptions options)
    {
        GetExportState().SetTotalWork(CountExportItems(options, 2));
        // FileMode.Create truncates an existing file at the output path instead of appending to
        // it.
        using var stream = File.Open(options.GetOutputPath(), FileMode.Create);
        using var workbookExporter = SpreadExporter.CreateWorkbookExporter(SpreadDocumentFormat.Xlsx, stream);

        // The summary sheet is also written when no other section would produce a sheet.
        if (options.IncludeSummarySheet || !HasAnyExportSection(options))
        {
            // The summary is written before any data sheet, so it becomes the first worksheet and
            // its link rows come ahead of the sheets they point to.
            GetExportState().StartOperation(GetSummaryTitle());
            ExportProjectSummaryData(workbookExporter, options);
        }

        if (options.IncludeFolderData && !IsWriting())
        {
            GetExportState().StartOperation(GetFolderPermissionsTitle());
            ExportFolderPermissionsData(options.FolderPermissionsColumns, workbookExporter, options.IncludePermissionsTableGroupMembers);
        }

        if (options.IncludeFilePermissionsData && !IsWriting())
        {
            GetExportState().StartOperation(GetFilePermissionsTitle());
            ExportFilePermissionsData(options.FilePermissionsColumns, options.IncludeFilePermissionsDiffData,
                options.IncludeOverexposedFilePermissions, workbookExporter);
        }

        if (options.IncludeOwnerData && !IsWriting())
        {
            GetExportState().StartOperation(GetFileOwnersTitle());
            ExportOwnerData(options.OwnerReportColumns, workbookExporter);
        }

        if (options.IncludeSharePermissionsData && !IsWriting())
        {
            GetExportState().StartOperation(GetSharesTitle());
            ExportShareData(options.SharePermissionsColumns, workbookExporter);
        }

        if (options.IncludePrincipalsReport && !IsWriting())
        {
            GetExportState().StartOperation(GetPrincipalsTitle());
            ExportPrincipalsReport(workbookExporter, options);
        }

        if (options.IncludeEventLogData && !IsWriting())
        {
            GetExportState().StartOperation(GetEventLogTitle());
            ExportEventLogData(workbookExporter);
        }

        if (!IsWriting())
        {
            // Statistics sections come last; ExportDetailedData checks IsWriting() again before
            // each one.
            ExportDetailedData(workbookExporter, options);
        }
    }

    /// <summary>
    /// Lazy iterator: the general filter entries are read when enumeration begins, not when this is
    /// called. For each preset in FilterStatsPresetOrder it yields the first entry with that
    /// preset, or a new entry set to that preset with Count 0, so the summary shows both rows even
    /// when a filter never matched. Example: if only the full-control preset has an entry, with
    /// Count 12, it yields a zero-count deny entry and then that entry.
    /// </summary>
    private IEnumerable<FilterRuleEntry> GetFilterStatsOrderedForExport()
    {
        var existingStats = GetDataSource().FilterStats.GetGeneralEntries().ToList();
        foreach (FilterRulePreset preset in FilterStatsPresetOrder)
        {
            var filterStat = existingStats.Find(existingStat => existingStat.GetPreset() == preset);
            if (filterStat == null)
            {
                filterStat = new FilterRuleEntry();
                filterStat.SetPreset(preset);
                filterStat.Count = 0L;
            }

            yield return filterStat;
        }
    }

    /// <summary>
    /// Each Has…Columns check counts a section only when it is switched on and has at least one
    /// column; an enabled section with no columns writes no sheet, matching the early return in its
    /// exporter.
    /// </summary>
    private static bool HasFolderColumns(PermissionsReportOptions options)
    {
        return options.IncludeFolderData && options.FolderPermissionsColumns.Count > 0;
    }

    private static bool HasFileColumns(PermissionsReportOptions options)
    {
        return options.IncludeFilePermissionsData && options.FilePermissionsColumns.Count > 0;
    }

    private static bool HasOwnerColumns(PermissionsReportOptions options)
    {
        return options.IncludeOwnerData && options.OwnerReportColumns.Count > 0;
    }

    private static bool HasShareColumns(PermissionsReportOptions options)
    {
        return options.IncludeSharePermissionsData && options.SharePermissionsColumns.Count > 0;
    }

    /// <summary>
    /// True when some sheet besides the summary would be written. The principals report and the
    /// event log count whenever they are switched on, because their columns are fixed rather than
    /// chosen. When this is false WriteSection writes the summary anyway, so the workbook gets at
    /// least one sheet.
    /// </summary>
    private static bool HasAnyExportSection(PermissionsReportOptions options)
    {
        return HasFolderColumns(options)
            || HasFileColumns(options)
            || HasOwnerColumns(options)
            || HasShareColumns(options)
            || options.IncludePrincipalsReport
            || options.IncludeEventLogData
            || ReportSections.GetSections(options).Count > 0;
    }

    /// <summary>
    /// Returns the format whose style paints text in foreColor on a solid backColor fill, creating
    /// and caching it on first use. The style name is a resource prefix followed by all eight
    /// channels (alpha, red, green, blue of each color) in the resource byte format, so two pairs
    /// share a name only when every channel matches. ToThemableColor drops alpha, so pairs that
    /// differ only in alpha get separate styles with the same visible colors.
    /// </summary>
    private SpreadCellFormat FindOrCreatePaintStyle(IWorkbookExporter exporter, Color foreColor, Color backColor)
    {
        if (paintStyleCache.TryGetValue((foreColor, backColor), out var cachedFormat))
        {
            return cachedFormat;
        }

        var byteFormat = ResourceStringLoader.GetString(401139306);
        var styleName = ResourceStringLoader.GetString(401139298)
            + foreColor.A.ToString(byteFormat) + foreColor.R.ToString(byteFormat)
            + foreColor.G.ToString(byteFormat) + foreColor.B.ToString(byteFormat)
            + backColor.A.ToString(byteFormat) + backColor.R.ToString(byteFormat)
            + backColor.G.ToString(byteFormat) + backColor.B.ToString(byteFormat);
        var styleObj = exporter.CellStyles.Add(styleName);
        styleObj.ForeColor = ToThemableColor(foreColor);
        styleObj.Fill = SpreadPatternFill.CreateSolidFill(ToThemableColor(backColor));
        var format = new SpreadCellFormat() { CellStyle = styleObj };
        // The key was just found missing by TryGetValue, so TryAdd stores this new format under
        // it.
        paintStyleCache.TryAdd((foreColor, backColor), format);
        return format;
    }

    #region Exporters

    /// <summary>
    /// Appends one text cell to the given row, despite the name; a null format leaves the cell
    /// unformatted, which event log and detail rows use for unshaded cells.
    /// </summary>
    private static void AddRowWithCell(IRowExporter rowExporter, string value, SpreadCellFormat? cellFormat)
    {
        using var cellExporter = rowExporter.CreateCellExporter();
        cellExporter.SetValue(value);
        if (cellFormat != null)
        {
            cellExporter.SetFormat(cellFormat);
        }
    }

    /// <summary>
    /// Appends one unformatted numeric cell, so counts are stored as numbers rather than text.
    /// </summary>
    private static void AddRowWithNumericCell(IRowExporter rowExporter, double value)
    {
        using var cellExporter = rowExporter.CreateCellExporter();
        cellExporter.SetValue(value);
    }

    /// <summary>
    /// Appends a date/time cell; callers pass a format built from a date or date-time style so the
    /// value is shown as a date.
    /// </summary>
    private static void AddRowWithNumericCellStyle(IRowExporter rowExporter, DateTime value, SpreadCellFormat cellFormat)
    {
        using var cellExporter = rowExporter.CreateCellExporter();
        cellExporter.SetValue(value);
        cellExporter.SetFormat(cellFormat);
    }

    // Writes a numeric cell when the text parses as a number; a trailing percent
    // symbol stores the fraction with the percent format.
    private static void AddParsedCell(IRowExporter rowExporter, string value)
    {
        using var cellExporter = rowExporter.CreateCellExporter();
        // Text that TryParsePercent rejects is written unchanged, e.g. "n/a" or "1e5", because
        // exponents are not among the accepted number styles.
        if (!TryParsePercent(value, CultureInfo.CurrentCulture, out double number, out bool isPercent))
        {
            cellExporter.SetValue(value);
            return;
        }

        if (isPercent)
        {
            // Example: "12.5%" parses to 12.5 with isPercent set, so the cell holds 0.125 and the
            // shared percent format displays it as a percentage.
            cellExporter.SetValue(number / 100d);
            cellExporter.SetFormat(SharedNumberCellFormat);
            return;
        }

        // Plain numbers get no format, so "1,234" becomes the number 1234 with default display.
        cellExporter.SetValue(number);
    }

    /// <summary>
    /// Parses text as a plain decimal, optionally followed by the culture's percent symbol. It
    /// returns false when the remainder is not a number or is not finite; value is then whatever
    /// double.TryParse left, and isPercent still reports whether the symbol was found. Only a
    /// leading sign, a decimal point and thousands separators are accepted, so currency symbols,
    /// exponents, parentheses and inner spaces fail. Example in en-US: " 1,234.5 % " trims to
    /// "1,234.5 %", drops "%", trims to "1,234.5" and yields 1234.5 with isPercent true.
    /// </summary>
    public static bool TryParsePercent(string text, CultureInfo culture, out double value, out bool isPercent)
    {
        value = 0d;
        isPercent = false;
        // Outer whitespace is trimmed first because the number styles below allow no leading or
        // trailing white space.
        ReadOnlySpan<char> span = text.AsSpan().Trim();
        string percentSymbol = culture.NumberFormat.PercentSymbol;
        // An empty percent symbol is skipped, since every span ends with an empty string and the
        // check would then always succeed. The comparison is ordinal, so the symbol must match
        // exactly.
        if (percentSymbol.Length > 0 && span.EndsWith(percentSymbol.AsSpan(), StringComparison.Ordinal))
        {
            isPercent = true;
            // Whitespace between the number and the symbol is trimmed too, so "50 %" and "50%"
            // both parse to 50.
            span = span.Slice(0, span.Length - percentSymbol.Length).TrimEnd();
        }

        // double.IsFinite rejects values that parse to infinity, such as digit strings too large
        // for a double.
        return double.TryParse(span, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, culture, out value)
            && double.IsFinite(value);
    }

    /// <summary>
    /// Freezes one row and no columns, so the header row at row 0 stays visible while scrolling. It
    /// opens and closes its own view exporter, and each caller calls it before creating any column
    /// or row.
    /// </summary>
    private static void SetDocumentWorksheetPane(IWorksheetExporter worksheetExporter)
    {
        using var viewExporter = worksheetExporter.CreateWorksheetViewExporter();
        viewExporter.SetFreezePanes(1, 0);
    }

    /// <summary>
    /// Merges each listed zero-based row from column 0 through columnCount - 1. Example: rows [5,
    /// 12] with columnCount 4 merge A6:D6 and A13:D13.
    /// </summary>
    private static void MergeRows(IWorksheetExporter worksheetExporter, List<int> rowIndexes, int columnCount)
    {
        foreach (int rowIndex in rowIndexes)
        {
            worksheetExporter.MergeCells(rowIndex, 0, rowIndex, columnCount - 1);
        }
    }

    /// <summary>
    /// Creates a data worksheet with a frozen first row, one column per option sized by its
    /// ExportColWidth, and a header row of column descriptions in headerStyle. Widths are set
    /// before the first row is created. The header takes row 0, so data rows start at row 1; the
    /// returned exporter stays open and the caller must dispose it.
    /// </summary>
    private static IWorksheetExporter CreateDocumentWorksheet(string worksheetName, IWorkbookExporter exporter,
        IReadOnlyList<ExportColumnBase> options, SpreadCellFormat headerStyle)
    {
        var workSheetExporter = exporter.CreateWorksheetExporter(worksheetName);
        SetDocumentWorksheetPane(workSheetExporter);
        foreach (ExportColumnBase colOption in options)
        {
            using var colExporter = workSheetExporter.CreateColumnExporter();
            colExporter.SetWidthInPixels(colOption.ExportColWidth);
        }

        // The using declaration disposes the header row when the method returns, before the caller
        // creates its first data row.
        using var rowExporter = workSheetExporter.CreateRowExporter();
        foreach (ExportColumnBase colOption in options)
        {
            using var cellExporter = rowExporter.CreateCellExporter();
            cellExporter.SetValue(colOption.ColumnDescription);
            cellExporter.SetFormat(headerStyle);
        }

        return workSheetExporter;
    }

    /// <summary>
    /// Same layout as CreateDocumentWorksheet but with the fixed event log columns; the four widths
    /// and the four header cells line up by position.
    /// </summary>
    private static IWorksheetExporter CreateEventLogWorksheet(IWorkbookExporter exporter, string worksheetName, SpreadCellFormat headerStyle)
    {
        var worksheetExporter = exporter.CreateWorksheetExporter(worksheetName);
        SetDocumentWorksheetPane(worksheetExporter);
        foreach (int width in EventLogColumnWidthPixels)
        {
            using var columnExporter = worksheetExporter.CreateColumnExporter();
            columnExporter.SetWidthInPixels(width);
        }

        using var rowExporter = worksheetExporter.CreateRowExporter();
        AddRowWithCell(rowExporter, ExportStrings.EventLogDateHeader, headerStyle);
        AddRowWithCell(rowExporter, ExportStrings.EventLogSeverityHeader, headerStyle);
        AddRowWithCell(rowExporter, ExportStrings.EventLogMessageHeader, headerStyle);
        AddRowWithCell(rowExporter, ExportStrings.EventLogPathHeader, headerStyle);
        return worksheetExporter;
    }

    /// <summary>
    /// Creates a sheet whose columns are each 200 pixels wide, with no frozen pane and no header
    /// row; the principals report writes its own title and headers.
    /// </summary>
    private static IWorksheetExporter CreateFixedWidthWorksheet(IWorkbookExporter exporter, string name, int columns)
    {
        var worksheetExporter = exporter.CreateWorksheetExporter(name);
        for (var c = 0; c < columns; c++)
        {
            using var columnExporter = worksheetExporter.CreateColumnExporter();
            columnExporter.SetWidthInPixels(200);
        }
        return worksheetExporter;
    }

    #endregion

    #region Styles

    /// <summary>
    /// Returns the workbook's date style, adding it on first request; its name and number format
    /// come from resources. The file and folder exporters rebuild this number format for their
    /// combined date formats.
    /// </summary>
    public static SpreadCellStyle GetDateStyle(IWorkbookExporter exporter)
    {
        return GetOrCreateCellStyle(exporter, ResourceStringLoader.GetString(401139386), ResourceStringLoader.GetString(401139406));
    }

    /// <summary>
    /// Returns the date-time style used by the event log, adding it on first request in the same
    /// way.
    /// </summary>
    public static SpreadCellStyle GetDateTimeStyle(IWorkbookExporter exporter)
    {
        return GetOrCreateCellStyle(exporter, ResourceStringLoader.GetString(401139375), ResourceStringLoader.GetString(401139293));
    }

    /// <summary>
    /// Adds a named style with the given number format and alignment the first time that name is
    /// requested and returns the existing style after that. Later calls ignore numberFormat and
    /// horizontalAlignment, so the first caller fixes both for the name.
    /// </summary>
    private static SpreadCellStyle GetOrCreateCellStyle(IWorkbookExporter exporter, string styleName, string numberFormat,
        SpreadHorizontalAlignment horizontalAlignment = SpreadHorizontalAlignment.Left)
    {
        if (!exporter.CellStyles.Contains(styleName))
        {
            var cellStyle = exporter.CellStyles.Add(styleName);
            cellStyle.NumberFormat = numberFormat;
            cellStyle.HorizontalAlignment = horizontalAlignment;
            return cellStyle;
        }

        return exporter.CellStyles.GetByName(styleName);
    }

    /// <summary>
    /// GetDescriptionStyle, GetHeadingStyle, GetTextStyle and GetBoldStyle only look styles up by
    /// name; unlike the date and gray fill styles they never add one.
    /// </summary>
    public static SpreadCellStyle GetDescriptionStyle(IWorkbookExporter exporter)
    {
        return exporter.CellStyles.GetByName(ResourceStringLoader.GetString(401139352));
    }

    public static SpreadCellStyle GetGrayFillStyle(IWorkbookExporter exporter)
    {
        var styleName = ResourceStringLoader.GetString(401139340);
        if (!exporter.CellStyles.Contains(styleName))
        {
            var cellStyle = exporter.CellStyles.Add(styleName);
            // Light gray (242, 242, 242) solid fill, used to shade every second data row.
            cellStyle.Fill = SpreadPatternFill.CreateSolidFill(ToThemableColor(Color.FromRgb(242, 242, 242)));
            return cellStyle;
        }

        return exporter.CellStyles.GetByName(styleName);
    }

    public static SpreadCellStyle GetHeadingStyle(IWorkbookExporter exporter, int level)
    {
        // The level is clamped to 1–4 before it is appended to the resource prefix, so 0 looks up
        // level 1 and 9 looks up level 4.
        var styleName = ResourceStringLoader.GetString(401139057) + Math.Clamp(level, 1, 4);
        return exporter.CellStyles.GetByName(styleName);
    }

    public static SpreadCellStyle GetTextStyle(IWorkbookExporter exporter, int level)
    {
        // Clamped to 1–6, so level 8 looks up the style for level 6.
        var styleName = ResourceStringLoader.GetString(401139046) + Math.Clamp(level, 1, 6);
        return exporter.CellStyles.GetByName(styleName);
    }

    public static SpreadCellStyle GetBoldStyle(IWorkbookExporter exporter)
    {
        return exporter.CellStyles.GetByName(ResourceStringLoader.GetString(401139029));
    }

    private static SpreadThemableColor ToThemableColor(Color color)
    {
        // Keeps only red, green and blue; alpha is dropped, so a semi-transparent color is written
        // as fully opaque.
        return SpreadThemableColor.FromSpreadColor(new SpreadColor(color.R, color.G, color.B));
    }

    #endregion

    #region ProjectSummary

    /// <summary>
    /// Writes the summary sheet as a single 800-pixel column with gridlines and row and column
    /// headers hidden: the title, project details, totals and filter counts, a footer, a
    /// description, then link rows to the other sheets and to each statistics section. Blocks are
    /// separated by one skipped row. The link list uses the same checks as HasAnyExportSection, so
    /// only sections that write a sheet get a link.
    /// </summary>
    private void ExportProjectSummaryData(IWorkbookExporter exporter, PermissionsReportOptions options)
    {
        var titleStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 1) };
        var descriptionStyle = new SpreadCellFormat { CellStyle = GetDescriptionStyle(exporter) };
        var itemStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 4) };
        var footerStyle = new SpreadCellFormat { CellStyle = GetTextStyle(exporter, 5) };
        var linkStyle = new SpreadCellFormat { CellStyle = GetBoldStyle(exporter) };
        // Sets bold on the style object returned by GetBoldStyle, the style the link rows use.
        linkStyle.CellStyle.IsBold = true;

        using var worksheetExporter = exporter.CreateWorksheetExporter(SafeSheetName(GetSummaryTitle()));
        // The view settings are written and their exporter closed before the column and the first
        // row are created.
        using (var viewExporter = worksheetExporter.CreateWorksheetViewExporter())
        {
            viewExporter.SetShouldShowGridLines(false);
            viewExporter.SetShouldShowRowColumnHeaders(false);
        }

        using (var columnExporter = worksheetExporter.CreateColumnExporter())
        {
            columnExporter.SetWidthInPixels(800);
        }

        using (var rowExporter = worksheetExporter.CreateRowExporter())
        {
            using var cellExporter = rowExporter.CreateCellExporter();
            cellExporter.SetValue(GlobalStrings.ApplicationNameWithVersion);
            cellExporter.SetFormat(titleStyle);
        }

        // Each SkipRows(1) leaves one empty row between blocks.
        worksheetExporter.SkipRows(1);
        var labelSeparator = ResourceStringLoader.GetString(401142245);
        // Each line is a single text cell joining a label, a resource separator and a value;
        // DateTime.Now is formatted with the current culture's default date-time pattern.
        var projectSummaryRows = new List<string>
        {
            ExportStrings.ReportCreatedLabel + labelSeparator + DateTime.Now,
            ExportStrings.ProjectPathsLabel + labelSeparator + Project.Instance.FolderPathsString,
            ExportStrings.ExcludedPathsLabel + labelSeparator + Project.Instance.ExcludedFolderPathsString,
            ExportStrings.FilterStatusLabel + labelSeparator + GetDataSource().GetFilterStatusText()
        };
        foreach (var row in projectSummaryRows)
        {
            using var rowExporter = worksheetExporter.CreateRowExporter();
            using var cellExporter = rowExporter.CreateCellExporter();
            cellExporter.SetValue(row);
            cellExporter.SetFormat(itemStyle);
        }

        worksheetExporter.SkipRows(1);
        var totalSeparator = ResourceStringLoader.GetString(401139255);
        // Counts use the resource number format, while the data size goes through
        // WindowsApi.GetFileSizeString and arrives already formatted as text.
        var countFormat = ResourceStringLoader.GetString(401144704);
        var projectTotalsRows = new List<string>
        {
            StatsStrings.TotalFolders + totalSeparator + GetDataSource().GetFolderCount().ToString(countFormat),
            StatsStrings.TotalFilesScanned + totalSeparator + GetDataSource().GetFileCount().ToString(countFormat),
            StatsStrings.TotalDataSize + totalSeparator + WindowsApi.GetFileSizeString(GetDataSource().GetTotalBytes()),
            StatsStrings.TotalPermissions + totalSeparator + GetDataSource().GetStatistics().GetNodeCount().ToString(countFormat)
        };

        // Appends the two preset filter counts after the fixed totals, in FilterStatsPresetOrder
        // order.
        foreach (FilterRuleEntry filterStat in GetFilterStatsOrderedForExport())
        {
            projectTotalsRows.Add(filterStat.Description + totalSeparator + filterStat.Count.ToString(countFormat));
        }

        foreach (var row in projectTotalsRows)
        {
            using var rowExporter = worksheetExporter.CreateRowExporter();
            using var cellExporter = rowExporter.CreateCellExporter();
            cellExporter.SetValue(row);
            cellExporter.SetFormat(itemStyle);
        }

        worksheetExporter.SkipRows(1);
        using (var rowExporter = worksheetExporter.CreateRowExporter())
        {
            using var cellExporter = rowExporter.CreateCellExporter();
            // Footer text joins resource fragments with the application name, the product website,
            // the current year and the company name.
            cellExporter.SetValue(ResourceStringLoader.GetString(401139262) + GlobalStrings.ApplicationName
                + ResourceStringLoader.GetString(401139219) + GlobalStrings.ProductWebsiteNoProtocol
                + ResourceStringLoader.GetString(401139226) + ResourceStringLoader.GetString(401139213)
                + DateTime.Now.Year + labelSeparator + GlobalStrings.CompanyName);
            cellExporter.SetFormat(footerStyle);
        }

        worksheetExporter.SkipRows(1);
        using (var rowExporter = worksheetExporter.CreateRowExporter())
        {
            using var cellExporter = rowExporter.CreateCellExporter();
            cellExporter.SetValue(ExportStrings.WorksheetDescription);
            cellExporter.SetFormat(descriptionStyle);
        }

        worksheetExporter.SkipRows(1);
        // One link row per exported sheet.
        var worksheetToggles = new Dictionary<string, bool>
        {
            { GetFolderPermissionsTitle(), HasFolderColumns(options) },
            { GetFilePermissionsTitle(), HasFileColumns(options) },
            { GetFileOwnersTitle(), HasOwnerColumns(options) },
            { GetSharesTitle(), HasShareColumns(options) },
            { GetPrincipalsTitle(), options.IncludePrincipalsReport },
            { GetEventLogTitle(), options.IncludeEventLogData }
        };
        // Only entries whose value is true produce a row. Each link is a formula built from
        // resource fragments around the sheet's safe name as target and its title as shown text;
        // it targets a section's first sheet, never a numbered continuation sheet.
        foreach (var worksheetToggle in worksheetToggles.Where(x => x.Value))
        {
            using var rowExporter = worksheetExporter.CreateRowExporter();
            using var cellExporter = rowExporter.CreateCellExporter();
            cellExporter.SetFormat(linkStyle);
            cellExporter.SetFormula(ResourceStringLoader.GetString(401139450) + SafeSheetName(worksheetToggle.Key)
                + ResourceStringLoader.GetString(401139414) + worksheetToggle.Key
                + ResourceStringLoader.GetString(401139399));
        }

        // Statistics sections get a heading row and one link row each, built the same way; the
        // block is skipped when there are none.
        var ownSectionLinks = ReportSections.GetSections(options);
        if (ownSectionLinks.Count > 0)
        {
            worksheetExporter.SkipRows(1);
            using (var rowExporter = worksheetExporter.CreateRowExporter())
            {
                using var cellExporter = rowExporter.CreateCellExporter();
                cellExporter.SetValue(ExportStrings.StatisticsHeaderColon);
                cellExporter.SetFormat(itemStyle);
            }

            foreach (var section in ownSectionLinks)
            {
                using var rowExporter = worksheetExporter.CreateRowExporter();
                using var cellExporter = rowExporter.CreateCellExporter();
                cellExporter.SetFormat(linkStyle);
                cellExporter.SetFormula(ResourceStringLoader.GetString(401139450) + SafeSheetName(section.SectionName)
                    + ResourceStringLoader.GetString(401139414) + section.SectionName
                    + ResourceStringLoader.GetString(401139399));
            }
        }
    }

    /// <summary>
    /// Writes one row per share security entry, sorted by server and then name, with columns in
    /// shareOptions order. A sheet takes rows until CreateRowExporter throws
    /// ArgumentOutOfRangeException; the sheet is then disposed and the row is written to a numbered
    /// continuation sheet with the same header. Every second data row on a sheet gets the gray
    /// fill. Returns without creating a sheet when no columns are chosen.
    /// </summary>
    private void ExportShareData(IReadOnlyList<SharePermissionsOption> shareOptions, IWorkbookExporter exporter)
    {
        if (shareOptions.Count == 0)
        {
            return;
        }

        var headerStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 1) };
        var shadeStyle = new SpreadCellFormat { CellStyle = GetGrayFillStyle(exporter) };

        var worksheetExporter = CreateDocumentWorksheet(SafeSheetName(GetSharesTitle()), exporter, shareOptions, headerStyle);
        // Declared outside the loop so each row stays open while its cells are written and is
        // disposed at the start of the next iteration or in finally.
        IRowExporter rowExporter = null;
        try
        {
            // The first continuation sheet is numbered 2; the unnumbered first sheet counts as 1.
            int sheetIndex = 2;
            int rowCount = 0;
            foreach (var securityEntry in GetDataSource().ShareSecurityEntries.OrderBy(se => se.Server).ThenBy(se => se.Name))
            {
                if (IsWriting()) break;
                GetExportState().AddCompletedWork(1L);

                try
                {
                    // The previous row is disposed before the next one is created, so only one row
                    // exporter is open at a time.
                    rowExporter?.Dispose();
                    rowExporter = worksheetExporter.CreateRowExporter();
                    rowCount++;
                }
                catch (ArgumentOutOfRangeException)
                {
                    // On overflow the full sheet is closed and the current entry becomes the first
                    // data row of a new sheet; rowCount restarts at 1, so shading restarts with an
                    // unshaded row.
                    worksheetExporter.Dispose();
                    worksheetExporter = CreateDocumentWorksheet(IndexedSheetName(GetSharesTitle(), sheetIndex++), exporter, shareOptions, headerStyle);
                    rowExporter = worksheetExporter.CreateRowExporter();
                    rowCount = 1;
                }

                // rowCount counts data rows on the current sheet starting at 1, so rows 2, 4, 6
                // and so on are shaded; for example rowCount 4 gives 4 & 1 = 0 and the row is
                // filled gray.
                bool isRowWithAltColor = (rowCount & 1) == 0;
                for (int i = 0; i < shareOptions.Count; i++)
                {
                    var columnOption = shareOptions[i];
                    using var cellExporter = rowExporter.CreateCellExporter();
                    switch (columnOption.SharePermissionsColumnOption)
                    {
                        case SharePermissionsColumnEnum.Computer:
                            cellExporter.SetValue(securityEntry.Server);
                            break;
                        case SharePermissionsColumnEnum.Name:
                            cellExporter.SetValue(securityEntry.Name);
                            break;
                        case SharePermissionsColumnEnum.Principal:
                            cellExporter.SetValue(securityEntry.Principal);
                            break;
                        case SharePermissionsColumnEnum.Rights:
                            cellExporter.SetValue(securityEntry.RightsString);
                            break;
                        case SharePermissionsColumnEnum.Access:
                            cellExporter.SetValue(securityEntry.AccessString);
                            break;
                        case SharePermissionsColumnEnum.Owner:
                            cellExporter.SetValue(securityEntry.Owner);
                            break;
                        case SharePermissionsColumnEnum.Path:
                            cellExporter.SetValue(securityEntry.FolderPath);
                            break;
                        case SharePermissionsColumnEnum.Sid:
                            cellExporter.SetValue(securityEntry.SidString);
                            break;
                        case SharePermissionsColumnEnum.AccountType:
                            cellExporter.SetValue(securityEntry.PrincipalTypeString);
                            break;
                        case SharePermissionsColumnEnum.Inheritance:
                            cellExporter.SetValue(securityEntry.InheritanceString);
                            break;
                        default:
                            // An unhandled column value throws out of the section; the finally
                            // block still disposes the open row and sheet.
                            throw new InvalidEnumArgumentException();
                    }
                    if (isRowWithAltColor)
                    {
                        cellExporter.SetFormat(shadeStyle);
                    }
                }
            }
        }
        finally
        {
            // Disposes the last open row before its sheet, also after a break on IsWriting() or an
            // exception.
            rowExporter?.Dispose();
            worksheetExporter.Dispose();
        }
    }

    /// <summary>
    /// Writes one row per owner sorted by name, each followed by outline-level-1 rows for its file
    /// types ordered by size descending, so the breakdown collapses under its owner. Unlike the
    /// share and folder exporters it picks a new sheet ahead of time from its own row counter,
    /// keeping an owner and its file type rows on one sheet when they fit. Owner-row cells use the
    /// level 5 text style; file type rows are unformatted.
    /// </summary>
    private void ExportOwnerData(List<OwnerReportColumnOption> ownerOptions, IWorkbookExporter exporter)
    {
        if (ownerOptions.Count == 0)
        {
            return;
        }

        var headerStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 1) };
        var valueFormat = new SpreadCellFormat { CellStyle = GetTextStyle(exporter, 5) };

        var worksheetExporter = CreateDocumentWorksheet(SafeSheetName(GetFileOwnersTitle()), exporter, ownerOptions, headerStyle);
        int sheetIndex = 2;
        int rowCount = 0;
        try
        {
            foreach (var owner in GetDataSource().GetOwnerData().OrderBy(o => o.Name))
            {
                if (IsWriting()) break;
                GetExportState().AddCompletedWork(1L);

                // rowCount counts data rows already on the sheet, not the header at row 0.
                // Example: with rowCount 1,048,570 and an owner with 4 file types, 1,048,570 + 1 +
                // 4 = 1,048,575 reaches MaxWorksheetRows, so the owner starts a new sheet.
                if (rowCount + 1 + owner.FileTypeList.Count >= MaxWorksheetRows)
                {
                    worksheetExporter.Dispose();
                    worksheetExporter = CreateDocumentWorksheet(IndexedSheetName(GetFileOwnersTitle(), sheetIndex++), exporter, ownerOptions, headerStyle);
                    rowCount = 0;
                }

                rowCount++;
                using (var rowExporter = worksheetExporter.CreateRowExporter())
                {
                    for (int i = 0; i < ownerOptions.Count; i++)
                    {
                        var columnOption = ownerOptions[i];
                        using var cellExporter = rowExporter.CreateCellExporter();
                        switch (columnOption.OwnerReportColumnEnumOption)
                        {
                            case OwnerReportColumnEnum.Name:
                                cellExporter.SetValue(owner.Name);
                                break;
                            case OwnerReportColumnEnum.Size:
                                cellExporter.SetValue(owner.SizeLabel);
                                break;
                            case OwnerReportColumnEnum.Count:
                                // Counts are written as doubles so the cells hold numbers; Size
                                // uses its text label instead.
                                cellExporter.SetValue((double)owner.Count);
                                break;
                            case OwnerReportColumnEnum.FileTypes:
                                cellExporter.SetValue((double)owner.FileTypeCount);
                                break;
                            case OwnerReportColumnEnum.DominantFileType:
                                cellExporter.SetValue(owner.DominantFileType);
                                break;
                            case OwnerReportColumnEnum.Concentration:
                                // The dominant type percentage is rounded to one decimal and
                                // written as a plain number, not a percent-formatted fraction;
                                // 66.666 becomes 66.7.
                                cellExporter.SetValue(Math.Round(owner.DominantFileTypePercentage, 1));
                                break;
                            default:
                                throw new InvalidEnumArgumentException();
                        }
                        cellExporter.SetFormat(valueFormat);
                    }
                }

                // File type breakdown rows, grouped under the owner row.
                foreach (var fileType in owner.FileTypeList.Values.OrderByDescending(f => f.Size))
                {
                    using var rowExporter = worksheetExporter.CreateRowExporter();
                    rowExporter.SetOutlineLevel(1);
                    rowCount++;
                    for (int i = 0; i < ownerOptions.Count; i++)
                    {
                        var columnOption = ownerOptions[i];
                        using var cellExporter = rowExporter.CreateCellExporter();
                        // In breakdown rows only Count is numeric; it is handled before the switch
                        // so the switch yields strings only.
                        if (columnOption.OwnerReportColumnEnumOption == OwnerReportColumnEnum.Count)
                        {
                            cellExporter.SetValue((double)fileType.Count);
                            continue;
                        }

                        // Owner-level columns that have no per-type value get an empty cell so the
                        // later columns keep their positions.
                        var cellValue = columnOption.OwnerReportColumnEnumOption switch
                        {
                            OwnerReportColumnEnum.Name => fileType.ExtLabel,
                            OwnerReportColumnEnum.Size => fileType.SizeLabel,
                            OwnerReportColumnEnum.FileTypes => string.Empty,
                            OwnerReportColumnEnum.DominantFileType => string.Empty,
                            OwnerReportColumnEnum.Concentration => string.Empty,
                            _ => throw new InvalidEnumArgumentException()
                        };
                        cellExporter.SetValue(cellValue);
                    }
                }
            }
        }
        finally
        {
            worksheetExporter.Dispose();
        }
    }

    /// <summary>
    /// Writes one row per principal entry sorted by full path, optionally followed by
    /// outline-level-1 blocks of permission differences and over-exposed entries. When either block
    /// is enabled, alternate-row shading is off and cells use the level 5 text style instead. A new
    /// numbered sheet starts when CreateRowExporter throws ArgumentOutOfRangeException, or when the
    /// next entry's blocks would reach MaxWorksheetRows, which this method signals by throwing
    /// InvalidOperationException into the same catch.
    /// </summary>
    private void ExportFilePermissionsData(IReadOnlyList<FilePermissionsColumn> fileOptions, bool includePermissionDiffData, bool includeOverexposedFilePermissions, IWorkbookExporter exporter)
    {
        if (fileOptions.Count == 0)
        {
            return;
        }

        var headerStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 1) };
        var textStyle = new SpreadCellFormat { CellStyle = GetTextStyle(exporter, 5) };
        var expandStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 3) };
        var fileModifiedDateStyle = new SpreadCellFormat { CellStyle = GetDateStyle(exporter) };
        // A cell takes a single format, so combined formats are built here: text style plus the
        // date number format for highlighted rows, and gray fill plus the date number format for
        // shaded rows.
        var fileModifiedHighlightStyle = new SpreadCellFormat
        {
            CellStyle = GetTextStyle(exporter, 5),
            NumberFormat = ResourceStringLoader.GetString(401139406)
        };
        // Non-short-circuit OR of two bools; the result is the same as with ||.
        bool evaluateHighlight = includePermissionDiffData | includeOverexposedFilePermissions;
        var shadeStyle = new SpreadCellFormat { CellStyle = GetGrayFillStyle(exporter) };
        var fileModifiedShadeStyle = new SpreadCellFormat
        {
            CellStyle = GetGrayFillStyle(exporter),
            NumberFormat = ResourceStringLoader.GetString(401139406)
        };

        var worksheetExporter = CreateDocumentWorksheet(SafeSheetName(GetFilePermissionsTitle()), exporter, fileOptions, headerStyle);
        IRowExporter rowExporter = null;
        try
        {
            int sheetIndex = 2;
            int rowCount = 0;
            foreach (var fileData in GetDataSource().GetPrincipalEntries().OrderBy(n => n.FullPath))
            {
                if (IsWriting()) break;
                GetExportState().AddCompletedWork(1L);

                try
                {
                    rowExporter?.Dispose();
                    int rowsToCreate = 0;
                    // Each enabled block reserves its entry count plus two rows; for example 3
                    // diffs and 2 over-exposed entries reserve (3 + 2) + (2 + 2) = 9 rows.
                    if (includePermissionDiffData && fileData.HasDiffPermissions)
                    {
                        rowsToCreate += fileData.FilePermissionsDiffs.Count + 2;
                    }
                    if (includeOverexposedFilePermissions && fileData.HasOverExposedEntries)
                    {
                        rowsToCreate += fileData.OverExposedEntries.Count + 2;
                    }
                    // Entries with no blocks skip this check and rely on CreateRowExporter
                    // throwing. Example: rowCount 1,048,570 plus 9 reserved rows reaches
                    // MaxWorksheetRows, so the entry and its blocks move to a new sheet.
                    if (rowsToCreate > 0 && rowCount + rowsToCreate >= MaxWorksheetRows)
                    {
                        throw new InvalidOperationException();
                    }

                    rowExporter = worksheetExporter.CreateRowExporter();
                    rowCount++;
                }
                catch (Exception ex) when (ex is InvalidOperationException or ArgumentOutOfRangeException)
                {
                    // Both overflow signals end the same way: close the sheet, open the next
                    // numbered one with the same header and write this entry as its first row.
                    worksheetExporter.Dispose();
                    worksheetExporter = CreateDocumentWorksheet(IndexedSheetName(GetFilePermissionsTitle(), sheetIndex++), exporter, fileOptions, headerStyle);
                    rowExporter = worksheetExporter.CreateRowExporter();
                    rowCount = 1;
                }

                // Shading applies only when no blocks are exported, and then on even values of
                // rowCount.
                bool isRowWithAltColor = !evaluateHighlight && (rowCount & 1) == 0;
                foreach (var columnOption in fileOptions)
                {
                    using var cellExporter = rowExporter.CreateCellExporter();
                    bool formattedCell = false;
                    switch (columnOption.FilePermissionsColumnOption)
                    {
                        case FilePermissionsColumnEnum.Name:
                            cellExporter.SetValue(fileData.Name);
                            break;
                        case FilePermissionsColumnEnum.Modified:
                            if (fileData.Modified.HasValue)
                            {
                                cellExporter.SetValue(fileData.Modified.Value);
                                // Chooses the date format for the row: the highlight style when
                                // blocks are on, the shaded date style on shaded rows, and the
                                // plain date style otherwise.
                                cellExporter.SetFormat(evaluateHighlight ? fileModifiedHighlightStyle : (isRowWithAltColor ? fileModifiedShadeStyle : fileModifiedDateStyle));
                                formattedCell = true;
                            }
                            else
                            {
                                cellExporter.SetValue(string.Empty);
                            }
                            break;
                        case FilePermissionsColumnEnum.IsInherited:
                            cellExporter.SetValue(YesNoFormatter.FormatYesNo(fileData.IsInherited));
                            break;
                        case FilePermissionsColumnEnum.IsOverexposed:
                            cellExporter.SetValue(YesNoFormatter.FormatYesNo(fileData.IsOverExposed));
                            break;
                        case FilePermissionsColumnEnum.Reason:
                            cellExporter.SetValue(fileData.ReasonString);
                            cellExporter.SetFormat(textStyle);
                            formattedCell = true;
                            break;
                        case FilePermissionsColumnEnum.Owner:
                            cellExporter.SetValue(fileData.Owner);
                            break;
                        case FilePermissionsColumnEnum.Folder:
                            cellExporter.SetValue(fileData.FolderPath);
                            break;
                        default:
                            throw new InvalidEnumArgumentException();
                    }
                    // Cells that set their own format above are left alone; the rest get the text
                    // style when blocks are on or the gray fill on shaded rows.
                    if (!formattedCell)
                    {
                        if (evaluateHighlight)
                        {
                            cellExporter.SetFormat(textStyle);
                        }
                        else if (isRowWithAltColor)
                        {
                            cellExporter.SetFormat(shadeStyle);
                        }
                    }
                }

                // The main row is closed here so the block rows below can be created on the same
                // sheet.
                rowExporter?.Dispose();

                if (includePermissionDiffData && fileData.HasDiffPermissions)
                {
                    // Block header row: one cell per diff column description in the level 3
                    // heading style, at outline level 1 so it collapses with the entries below it.
                    using (var headerRowExporter = worksheetExporter.CreateRowExporter())
                    {
                        headerRowExporter.SetOutlineLevel(1);
                        rowCount++;
                        foreach (var columnOption in DiffColumnOptions)
                        {
                            using var cellExporter = headerRowExporter.CreateCellExporter();
                            cellExporter.SetValue(EnumHelper.GetEnumDescription(columnOption));
                            cellExporter.SetFormat(expandStyle);
                        }
                    }
                    // A null list writes only the header row.
                    if (fileData.FilePermissionsDiffs is not null)
                    {
                        for (int i = 0; i < fileData.FilePermissionsDiffs.Count; i++)
                        {
                            using var diffRowExporter = worksheetExporter.CreateRowExporter();
                            diffRowExporter.SetOutlineLevel(1);
                            rowCount++;
                            PermissionDifference diffEntry = fileData.FilePermissionsDiffs[i];
                            foreach (var columnOption in DiffColumnOptions)
                            {
                                var cellValue = columnOption switch
                                {
                                    FilePermissionsDiffColumnEnum.Difference => diffEntry.ReasonString,
                                    FilePermissionsDiffColumnEnum.Account => diffEntry.AccountName,
                                    FilePermissionsDiffColumnEnum.Type => diffEntry.AllowDenyString,
                                    FilePermissionsDiffColumnEnum.Inherited => YesNoFormatter.FormatYesNo(diffEntry.IsInherited),
                                    FilePermissionsDiffColumnEnum.Access => diffEntry.BasicPermissionDescription,
                                    FilePermissionsDiffColumnEnum.Scope => diffEntry.ScopeString,
                                    _ => throw new InvalidEnumArgumentException()
                                };
                                // Cells in block rows are written without a format.
                                AddRowWithCell(diffRowExporter, cellValue, null);
                            }
                        }
                    }
                }

                // Same layout for over-exposed entries, one cell per OverExposedColumnOptions
                // value.
                if (includeOverexposedFilePermissions && fileData.HasOverExposedEntries)
                {
                    using (var headerRowExporter = worksheetExporter.CreateRowExporter())
                    {
                        headerRowExporter.SetOutlineLevel(1);
                        rowCount++;
                        foreach (var columnOption in OverExposedColumnOptions)
                        {
                            using var cellExporter = headerRowExporter.CreateCellExporter();
                            cellExporter.SetValue(EnumHelper.GetEnumDescription(columnOption));
                            cellExporter.SetFormat(expandStyle);
                        }
                    }
                    if (fileData.OverExposedEntries is not null)
                    {
                        for (int i = 0; i < fileData.OverExposedEntries.Count; i++)
                        {
                            using var overExposedRowExporter = worksheetExporter.CreateRowExporter();
                            overExposedRowExporter.SetOutlineLevel(1);
                            rowCount++;
                            FileOverExposedEntry overExposedEntry = fileData.OverExposedEntries[i];
                            foreach (var columnOption in OverExposedColumnOptions)
                            {
                                var cellValue = columnOption switch
                                {
                                    FileOverExposedColumnEnum.Account => overExposedEntry.AccountName,
                                    FileOverExposedColumnEnum.Threshold => overExposedEntry.ThresholdDescription,
                                    FileOverExposedColumnEnum.GrantedAccess => overExposedEntry.BasicPermissionDescription,
                                    FileOverExposedColumnEnum.Type => overExposedEntry.AllowDenyString,
                                    FileOverExposedColumnEnum.Scope => overExposedEntry.ScopeString,
                                    FileOverExposedColumnEnum.Inherited => YesNoFormatter.FormatYesNo(overExposedEntry.IsInherited),
                                    _ => throw new InvalidEnumArgumentException()
                                };
                                AddRowWithCell(overExposedRowExporter, cellValue, null);
                            }
                        }
                    }
                }
            }
        }
        finally
        {
            rowExporter?.Dispose();
            worksheetExporter.Dispose();
        }
    }

    /// <summary>
    /// Writes one row per access entry from GetEntries in folderOptions column order, moving to a
    /// numbered sheet when CreateRowExporter throws ArgumentOutOfRangeException. Even data rows are
    /// shaded gray except cells that set their own format: dates on shaded rows use the combined
    /// gray-fill date format, and basic permission cells always use the entry's own foreground and
    /// background colors from FindOrCreatePaintStyle.
    /// </summary>
    private void ExportFolderPermissionsData(IReadOnlyList<FolderPermissionsColumn> folderOptions, IWorkbookExporter exporter, bool includeGroupMembers)
    {
        if (folderOptions.Count == 0)
        {
            return;
        }

        var headerStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 1) };
        var dateStyle = new SpreadCellFormat { CellStyle = GetDateStyle(exporter) };
        var shadeStyle = new SpreadCellFormat { CellStyle = GetGrayFillStyle(exporter) };
        var shadedDateStyle = new SpreadCellFormat
        {
            CellStyle = GetGrayFillStyle(exporter),
            NumberFormat = ResourceStringLoader.GetString(401139406)
        };

        var worksheetExporter = CreateDocumentWorksheet(SafeSheetName(GetFolderPermissionsTitle()), exporter, folderOptions, headerStyle);
        IRowExporter rowExporter = null;
        try
        {
            int sheetIndex = 2;
            int rowCount = 0;
            foreach (AccessEntry folderPermissionEntry in GetEntries(includeGroupMembers))
            {
                if (IsWriting()) break;
                GetExportState().AddCompletedWork(1L);

                try
                {
                    rowExporter?.Dispose();
                    rowExporter = worksheetExporter.CreateRowExporter();
                    rowCount++;
                }
                catch (ArgumentOutOfRangeException)
                {
                    worksheetExporter.Dispose();
                    worksheetExporter = CreateDocumentWorksheet(IndexedSheetName(GetFolderPermissionsTitle(), sheetIndex++), exporter, folderOptions, headerStyle);
                    rowExporter = worksheetExporter.CreateRowExporter();
                    rowCount = 1;
                }

                bool isRowWithAltColor = (rowCount & 1) == 0;
                foreach (var columnOption in folderOptions)
                {
                    using var cellExporter = rowExporter.CreateCellExporter();
                    bool formattedCell = false;
                    switch (columnOption.FolderPermissionsColumnOption)
                    {
                        case FolderPermissionsColumnEnum.Path:
                            cellExporter.SetValue(folderPermissionEntry.FullPath);
                            break;
                        case FolderPermissionsColumnEnum.AccountType:
                            cellExporter.SetValue(folderPermissionEntry.TypeString);
                            break;
                        case FolderPermissionsColumnEnum.AccountName:
                            cellExporter.SetValue(folderPermissionEntry.AccountName);
                            break;
                        case FolderPermissionsColumnEnum.DisplayName:
                            cellExporter.SetValue(folderPermissionEntry.DisplayName);
                            break;
                        case FolderPermissionsColumnEnum.Sid:
                            cellExporter.SetValue(folderPermissionEntry.SidString);
                            break;
                        case FolderPermissionsColumnEnum.HistoricalSid:
                            // A missing historical SID is written as an empty string instead of
                            // passing null to the cell.
                            cellExporter.SetValue(folderPermissionEntry.HistoricalSidString ?? string.Empty);
                            break;
                        case FolderPermissionsColumnEnum.ParentGroupName:
                            cellExporter.SetValue(folderPermissionEntry.ParentGroupName);
                            break;
                        case FolderPermissionsColumnEnum.AccessType:
                            cellExporter.SetValue(folderPermissionEntry.AllowDenyString);
                            break;
                        case FolderPermissionsColumnEnum.IsInherited:
                            cellExporter.SetValue(YesNoFormatter.FormatYesNo(folderPermissionEntry.IsInherited));
                            break;
                        case FolderPermissionsColumnEnum.Owner:
                            cellExporter.SetValue(folderPermissionEntry.Owner);
                            break;
                        case FolderPermissionsColumnEnum.Depth:
                            // Depth and the explicit permission count are written as numbers.
                            cellExporter.SetValue((double)folderPermissionEntry.Depth);
                            break;
                        case FolderPermissionsColumnEnum.Modified:
                            if (folderPermissionEntry.Modified.HasValue)
                            {
                                cellExporter.SetValue(folderPermissionEntry.Modified.Value);
                                cellExporter.SetFormat(isRowWithAltColor ? shadedDateStyle : dateStyle);
                                formattedCell = true;
                            }
                            else
                            {
                                cellExporter.SetValue(string.Empty);
                            }
                            break;
                        case FolderPermissionsColumnEnum.BasicPermissions:
                            // The style comes from the instance cache, so only the first cell with
                            // a given color pair adds a workbook style.
                            var basicPermissionStyle = FindOrCreatePaintStyle(exporter, folderPermissionEntry.DescriptionForeGroundColor.Color, folderPermissionEntry.DescriptionBackGroundColor.Color);
                            cellExporter.SetValue(folderPermissionEntry.BasicPermissionDescription);
                            cellExporter.SetFormat(basicPermissionStyle);
                            formattedCell = true;
                            break;
                        case FolderPermissionsColumnEnum.AccessScope:
                            cellExporter.SetValue(folderPermissionEntry.ScopeString);
                            break;
                        case FolderPermissionsColumnEnum.AdvancedPermissions:
                            cellExporter.SetValue(folderPermissionEntry.AdvancedPermissionsDescription);
                            break;
                        case FolderPermissionsColumnEnum.AccountEnabled:
                            cellExporter.SetValue(folderPermissionEntry.GetEnabledText());
                            break;
                        case FolderPermissionsColumnEnum.ScanState:
                            cellExporter.SetValue(folderPermissionEntry.ScanStateString);
                            break;
                        case FolderPermissionsColumnEnum.Risk:
                            cellExporter.SetValue(folderPermissionEntry.RiskString);
                            break;
                        case FolderPermissionsColumnEnum.FolderInherits:
                            cellExporter.SetValue(YesNoFormatter.FormatYesNo(folderPermissionEntry.FolderInherits));
                            break;
                        case FolderPermissionsColumnEnum.FolderExplicitPermissions:
                            cellExporter.SetValue((double)folderPermissionEntry.FolderExplicitPermissionsCount);
                            break;
                        default:
                            throw new InvalidEnumArgumentException();
                    }
                    // Shading is skipped for cells that already set a date or paint format, since
                    // a later SetFormat would replace it.
                    if (isRowWithAltColor && !formattedCell)
                    {
                        cellExporter.SetFormat(shadeStyle);
                    }
                }
            }
        }
        finally
        {
            rowExporter?.Dispose();
            worksheetExporter.Dispose();
        }
    }

    #endregion

    #region EventLog

    /// <summary>
    /// Writes one row per logger entry in time order to a sheet with four fixed columns, moving to
    /// a numbered sheet when CreateRowExporter throws ArgumentOutOfRangeException. The date cell
    /// always gets a date-time format, gray-filled on even rows; the other three cells get the gray
    /// fill on even rows and no format otherwise.
    /// </summary>
    private void ExportEventLogData(IWorkbookExporter exporter)
    {
        var headerStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 1) };
        var dateStyle = new SpreadCellFormat { CellStyle = GetDateTimeStyle(exporter) };
        var shadeStyle = new SpreadCellFormat { CellStyle = GetGrayFillStyle(exporter) };
        var shadedDateStyle = new SpreadCellFormat
        {
            CellStyle = GetGrayFillStyle(exporter),
            NumberFormat = ResourceStringLoader.GetString(401139293)
        };

        var worksheetExporter = CreateEventLogWorksheet(exporter, SafeSheetName(GetEventLogTitle()), headerStyle);
        IRowExporter rowExporter = null;
        try
        {
            int sheetIndex = 2;
            int rowCount = 0;
            // OrderBy reads all entries into a sorted buffer before the first row is written.
            foreach (var logEntry in Logger.Instance.LogEntries.OrderBy(e => e.DateTime))
            {
                if (IsWriting()) break;
                GetExportState().AddCompletedWork(1L);

                try
                {
                    rowExporter?.Dispose();
                    rowExporter = worksheetExporter.CreateRowExporter();
                    rowCount++;
                }
                catch (ArgumentOutOfRangeException)
                {
                    worksheetExporter.Dispose();
                    worksheetExporter = CreateEventLogWorksheet(exporter, IndexedSheetName(GetEventLogTitle(), sheetIndex++), headerStyle);
                    rowExporter = worksheetExporter.CreateRowExporter();
                    rowCount = 1;
                }

                var isRowWithAltColor = (rowCount & 1) == 0;
                AddRowWithNumericCellStyle(rowExporter, logEntry.DateTime, isRowWithAltColor ? shadedDateStyle : dateStyle);
                AddRowWithCell(rowExporter, logEntry.SeverityString, isRowWithAltColor ? shadeStyle : null);
                AddRowWithCell(rowExporter, logEntry.Message, isRowWithAltColor ? shadeStyle : null);
                AddRowWithCell(rowExporter, logEntry.RelatedPath, isRowWithAltColor ? shadeStyle : null);
            }
        }
        finally
        {
            rowExporter?.Dispose();
            worksheetExporter.Dispose();
        }
    }

    #endregion

    #region Core

    /// <summary>
    /// Writes the principals sheet in two passes over one list: first a table with one row per
    /// included principal, then detail blocks listing members, groups it belongs to and statistics.
    /// rowCursor holds the zero-based row of the next write, because block title rows are merged
    /// later by index. Every principal, included or not, adds one progress unit per pass.
    /// Continuation sheets are numbered from 2; one started in the table pass repeats the header
    /// row, one started in the detail pass does not.
    /// </summary>
    private void ExportPrincipalsReport(IWorkbookExporter exporter, PermissionsReportOptions options)
    {
        var titleStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 1) };
        var headerFormat = new SpreadCellFormat { CellStyle = GetTextStyle(exporter, 5) };
        var subHeaderStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 3) };
        // IncludePrincipalDetails picks both the header set here and the row builder below, so
        // cells line up under their headers.
        var headers = options.IncludePrincipalDetails ? PrincipalCatalog.GetDetailsHeaders() : PrincipalCatalog.GetCompactHeaders();
        // Block title rows are merged across the widest of the principal, member and member-of
        // header sets; widths 8, 5 and 4 give 8.
        var maxColumns = Math.Max(headers.Length, Math.Max(PrincipalCatalog.GetMemberHeaders().Length, PrincipalCatalog.GetMemberOfHeaders().Length));
        // Column widths are created for the principal header count only.
        var worksheet = CreateFixedWidthWorksheet(exporter, SafeSheetName(GetPrincipalsTitle()), headers.Length);
        var sheetIndex = 2;
        var groupRowIndexes = new List<int>();
        var rowCursor = 0;
        try
        {
            using (var rowExporter = worksheet.CreateRowExporter())
            {
                using var cellExporter = rowExporter.CreateCellExporter();
                cellExporter.SetValue(GetPrincipalsTitle());
                cellExporter.SetFormat(titleStyle);
            }

            worksheet.SkipRows(1);
            WriteHeaderRow();
            // Materialized once so both passes walk the same principals in the same order.
            var principals = PrincipalCatalog.GetPrincipals().ToList();
            // Rows 0 (title), 1 (blank) and 2 (header) are used, so the first principal row is 3.
            rowCursor = 3;

            foreach (var securityEntry in principals)
            {
                if (IsWriting()) break;
                GetExportState().AddCompletedWork(1L);

                // Excluded principals still count toward progress, because the work unit is added
                // before this check.
                if (PrincipalCatalog.ShouldInclude(securityEntry, options.IncludeEmptyGroups))
                {
                    // Example: rowCursor 1,048,574 + 1 reaches MaxWorksheetRows, so a new sheet
                    // starts, its header goes to row 0 and the cursor moves to 1.
                    if (rowCursor + 1 >= MaxWorksheetRows)
                    {
                        StartNextSheet();
                        WriteHeaderRow();
                        rowCursor++;
                    }

                    using (var rowExporter = worksheet.CreateRowExporter())
                    {
                        string[] principalMemberList = options.IncludePrincipalDetails
                            ? PrincipalCatalog.GetDetailsRow(securityEntry, options.IncludeNestedMemberData)
                            : PrincipalCatalog.GetCompactRow(securityEntry, options.IncludeNestedMemberData);
                        // The last two cells become numbers: the second-to-last holds the member
                        // count for groups only, the last holds MemberOfCount for every principal.
                        // Example: a 6-cell row writes cells 0–3 as text, cell 4 as the member
                        // count for a group or as text otherwise, and cell 5 as MemberOfCount.
                        int memberCountIndex = principalMemberList.Length - 2;
                        int memberOfIndex = principalMemberList.Length - 1;
                        for (int i = 0; i < principalMemberList.Length; i++)
                        {
                            if (i == memberCountIndex && securityEntry.IsGroup)
                            {
                                AddRowWithNumericCell(rowExporter, PrincipalCatalog.GetMemberCount(securityEntry, options.IncludeNestedMemberData));
                            }
                            else if (i == memberOfIndex)
                            {
                                AddRowWithNumericCell(rowExporter, securityEntry.MemberOfCount);
                            }
                            else
                            {
                                AddRowWithCell(rowExporter, principalMemberList[i], null);
                            }
                        }
                    }
                    rowCursor++;
                }
            }

            // Two blank rows separate the table from the detail blocks.
            worksheet.SkipRows(2);
            rowCursor += 2;
            foreach (var securityEntry in principals)
            {
                if (IsWriting()) break;
                GetExportState().AddCompletedWork(1L);

                if (PrincipalCatalog.ShouldInclude(securityEntry, options.IncludeEmptyGroups))
                {
                    var memberCount = PrincipalCatalog.GetMemberCount(securityEntry, options.IncludeNestedMemberData);
                    bool includePrincipalGroupMembers = options.IncludeGroupMembers && securityEntry.IsGroup && securityEntry.HasGroupMembers;
                    bool includePrincipalGroupMemberOf = options.IncludeMemberOf && securityEntry.HasMemberOf;
                    // Statistics are counted here only to size the block; WriteStatistics fetches
                    // them again.
                    int exportPrincipalStatisticsCount = options.IncludePrincipalStatistics ? PrincipalCatalog.GetStatistics(securityEntry).Count() : 0;
                    bool hasExportPrincipalStatisticsCount = exportPrincipalStatisticsCount > 0;

                    // A principal with nothing to show gets no block, not even a title row.
                    if (includePrincipalGroupMembers || includePrincipalGroupMemberOf || hasExportPrincipalStatisticsCount)
                    {
                        // Rows the block will take: 2 for the title and trailing blank, plus
                        // entries + 2 for each part. Example: a group with 10 members, member of 3
                        // groups and no statistics needs 2 + 12 + 5 = 19 rows.
                        int rowCount = 2 + (includePrincipalGroupMembers ? memberCount + 2 : 0) + (includePrincipalGroupMemberOf ? securityEntry.MemberOfCount + 2 : 0) + (hasExportPrincipalStatisticsCount ? exportPrincipalStatisticsCount + 2 : 0);
                        // If the block would reach MaxWorksheetRows, the current sheet's title
                        // rows are merged and the block starts at row 0 of a new sheet without a
                        // header row.
                        if (rowCursor + rowCount >= MaxWorksheetRows)
                        {
                            StartNextSheet();
                        }

                        // The title row shows the account name followed by a member count suffix.
                        string suffix = PrincipalCatalog.FormatMemberCount(securityEntry, memberCount);
                        using (var rowExporter = worksheet.CreateRowExporter())
                        {
                            using var cellExporter = rowExporter.CreateCellExporter();
                            cellExporter.SetValue(securityEntry.AccountName + suffix);
                            cellExporter.SetFormat(titleStyle);
                        }
                        // The index is recorded before rowCursor moves on, so it points at the
                        // title row itself.
                        groupRowIndexes.Add(rowCursor);
                        rowCursor++;

                        if (includePrincipalGroupMembers)
                        {
                            // Each writer returns the cursor after its rows and trailing blank,
                            // keeping rowCursor equal to the next free row.
                            rowCursor = WriteGroupMembers(worksheet, securityEntry, options.IncludeNestedMemberData, subHeaderStyle, rowCursor);
                        }
                        if (includePrincipalGroupMemberOf)
                        {
                            rowCursor = WriteMemberOf(worksheet, securityEntry, subHeaderStyle, rowCursor);
                        }
                        if (hasExportPrincipalStatisticsCount)
                        {
                            rowCursor = WriteStatistics(worksheet, securityEntry, subHeaderStyle, rowCursor);
                        }
                        worksheet.SkipRows(1);
                        rowCursor++;
                    }
                }
            }

            // Merges for the last sheet run only when the export was not stopped; earlier sheets
            // were merged in StartNextSheet.
            if (!IsWriting())
            {
                MergeRows(worksheet, groupRowIndexes, maxColumns);
            }
        }
        finally
        {
            // Disposes whichever sheet is current, which after StartNextSheet is the latest
            // continuation sheet.
            worksheet.Dispose();
        }

        // Local function sharing the method's variables: it merges the recorded title rows on the
        // current sheet while it is still open, disposes it, opens the next numbered sheet, and
        // resets rowCursor and the recorded rows for that sheet. Its reassignment of worksheet is
        // seen by the loops and by the finally block.
        void StartNextSheet()
        {
            MergeRows(worksheet, groupRowIndexes, maxColumns);
            worksheet.Dispose();
            worksheet = CreateFixedWidthWorksheet(exporter, IndexedSheetName(GetPrincipalsTitle(), sheetIndex++), headers.Length);
            rowCursor = 0;
            groupRowIndexes.Clear();
        }

        // Writes the principal headers as one row in the level 5 text style; callers advance
        // rowCursor themselves.
        void WriteHeaderRow()
        {
            using var rowExporter = worksheet.CreateRowExporter();
            foreach (string header in headers)
            {
                AddRowWithCell(rowExporter, header, headerFormat);
            }
        }
    }

    /// <summary>
    /// Writes an outline-level-1 header row, one outline-level-1 row per member and a blank row,
    /// then returns rowIndex advanced by those rows. Example: 3 members starting at row 40 return
    /// 45, with the header at 40, members at 41–43 and the blank at 44. If IsWriting() stops the
    /// loop, the result still counts only the rows written.
    /// </summary>
    private int WriteGroupMembers(IWorksheetExporter worksheet, SecurityPrincipalDetails principal, bool includeNestedMembers, SpreadCellFormat headerStyle, int rowIndex)
    {
        using (var headerRowExporter = worksheet.CreateRowExporter())
        {
            headerRowExporter.SetOutlineLevel(1);
            foreach (string header in PrincipalCatalog.GetMemberHeaders())
            {
                AddRowWithCell(headerRowExporter, header, headerStyle);
            }
        }
        rowIndex++;

        foreach (var member in PrincipalCatalog.GetMembers(principal, includeNestedMembers))
        {
            if (IsWriting()) break;

            using var rowExporter = worksheet.CreateRowExporter();
            rowExporter.SetOutlineLevel(1);
            foreach (string value in PrincipalCatalog.GetMemberRow(member))
            {
                AddRowWithCell(rowExporter, value, null);
            }
            rowIndex++;
        }

        worksheet.SkipRows(1);
        rowIndex++;
        return rowIndex;
    }

    /// <summary>
    /// Same layout as WriteGroupMembers for the groups the principal belongs to, sorted by account
    /// name.
    /// </summary>
    private int WriteMemberOf(IWorksheetExporter worksheet, SecurityPrincipalDetails principal, SpreadCellFormat headerStyle, int rowIndex)
    {
        using (var headerRowExporter = worksheet.CreateRowExporter())
        {
            headerRowExporter.SetOutlineLevel(1);
            foreach (string header in PrincipalCatalog.GetMemberOfHeaders())
            {
                AddRowWithCell(headerRowExporter, header, headerStyle);
            }
        }
        rowIndex++;

        foreach (var group in principal.MemberOf.OrderBy(g => g.AccountName))
        {
            if (IsWriting()) break;

            using var rowExporter = worksheet.CreateRowExporter();
            rowExporter.SetOutlineLevel(1);
            foreach (string value in PrincipalCatalog.GetMemberOfRow(group))
            {
                AddRowWithCell(rowExporter, value, null);
            }
            rowIndex++;
        }

        worksheet.SkipRows(1);
        rowIndex++;
        return rowIndex;
    }

    /// <summary>
    /// Writes a header row and one label/number row per statistic, all at outline level 1, then a
    /// blank row, and returns the advanced rowIndex. With no statistics it writes nothing and
    /// returns rowIndex unchanged.
    /// </summary>
    private int WriteStatistics(IWorksheetExporter worksheet, SecurityPrincipalDetails principal, SpreadCellFormat headerStyle, int rowIndex)
    {
        var statistics = PrincipalCatalog.GetStatistics(principal).ToList();
        if (statistics.Count == 0)
        {
            return rowIndex;
        }

        using (var headerRowExporter = worksheet.CreateRowExporter())
        {
            headerRowExporter.SetOutlineLevel(1);
            foreach (string header in PrincipalCatalog.GetStatisticsHeaders())
            {
                AddRowWithCell(headerRowExporter, header, headerStyle);
            }
        }
        rowIndex++;

        foreach (FilterRuleEntry statistic in statistics)
        {
            using var rowExporter = worksheet.CreateRowExporter();
            rowExporter.SetOutlineLevel(1);
            AddRowWithCell(rowExporter, statistic.Description, null);
            // The count is written as a number.
            AddRowWithNumericCell(rowExporter, statistic.Count);
            rowIndex++;
        }

        worksheet.SkipRows(1);
        rowIndex++;
        return rowIndex;
    }

    /// <summary>
    /// Writes one worksheet per statistics section in the order ReportSections.GetSections returns
    /// them, adding one progress unit after each section is written.
    /// </summary>
    private void ExportDetailedData(IWorkbookExporter exporter, PermissionsReportOptions options)
    {
        foreach (var ownStatSection in ReportSections.GetSections(options))
        {
            if (IsWriting()) break;
            GetExportState().StartOperation(ownStatSection.SectionName);
            ExportOwnStatSection(exporter, ownStatSection);
            GetExportState().AddCompletedWork(1L);
        }
    }

    /// <summary>
    /// Writes one worksheet for a statistics section: a title, then per metric group
    /// a merged group header followed by key/value rows or table rows.
    /// </summary>
    private void ExportOwnStatSection(IWorkbookExporter exporter, ReportSection section)
    {
        var headerStyle = new SpreadCellFormat { CellStyle = GetHeadingStyle(exporter, 1) };
        var groupStyle = new SpreadCellFormat { CellStyle = GetTextStyle(exporter, 5) };

        // No frozen pane here; the first three columns are 300, 200 and 200 pixels wide, and any
        // table columns beyond the third keep the default width.
        using var worksheetExporter = exporter.CreateWorksheetExporter(SafeSheetName(section.SectionName));
        using (var columnExporter = worksheetExporter.CreateColumnExporter())
        {
            columnExporter.SetWidthInPixels(300);
        }
        using (var columnExporter = worksheetExporter.CreateColumnExporter())
        {
            columnExporter.SetWidthInPixels(200);
        }
        using (var columnExporter = worksheetExporter.CreateColumnExporter())
        {
            columnExporter.SetWidthInPixels(200);
        }

        using (var rowExporter = worksheetExporter.CreateRowExporter())
        {
            using var cellExporter = rowExporter.CreateCellExporter();
            cellExporter.SetValue(section.SectionName);
            cellExporter.SetFormat(headerStyle);
        }

        worksheetExporter.SkipRows(1);
        // rowIndex holds the zero-based row of the next write: the title is row 0 and the blank is
        // row 1, so the first group header is row 2.
        int rowIndex = 2;
        var mergedCells = new List<(int Row, int Width)>();

        foreach (PermissionGroup group in section.GetDetailedMetrics())
        {
            if (IsWriting()) break;

            using (var rowExporter = worksheetExporter.CreateRowExporter())
            {
                using var cellExporter = rowExporter.CreateCellExporter();
                cellExporter.SetValue(group.GetName());
                cellExporter.SetFormat(groupStyle);
            }

            // A group that starts with a table is merged across the table's columns.
            int rowWidth = 2;
            // Only the first field sets the merge width: a table or chart first field merges
            // across its column count, or 2 when it has no details; any other first field, or an
            // empty group, keeps 2. Example: a first table with three columns merges the group row
            // across three cells.
            var firstField = group.GetItems().FirstOrDefault();
            if (firstField?.Type is VisualizationKind.Table or VisualizationKind.Chart)
            {
                rowWidth = firstField.Details?.GetValues().Count ?? 2;
            }

            // Merges are collected here and applied after every row is written, using the group
            // row's index taken before rowIndex advances.
            mergedCells.Add((rowIndex, rowWidth));
            rowIndex++;

            foreach (ReportField field in group.GetItems())
            {
                var artifactType = field.Type;
                // Key/value fields write the label as text and the value through AddParsedCell, so
                // numeric and percent values become numbers.
                if (artifactType == VisualizationKind.KeyValue)
                {
                    using (var rowExporter = worksheetExporter.CreateRowExporter())
                    {
                        AddRowWithCell(rowExporter, field.Label, null);
                        AddParsedCell(rowExporter, field.Value);
                    }
                    rowIndex++;
                }
                else if (artifactType is VisualizationKind.Table or VisualizationKind.Chart)
                {
                    // A table or chart field without details writes no rows and leaves rowIndex
                    // unchanged.
                    if (field.Details is null)
                    {
                        continue;
                    }

                    using (var rowExporter = worksheetExporter.CreateRowExporter())
                    {
                        foreach (string column in field.Details.GetValues())
                        {
                            // Table column names reuse the title heading style.
                            AddRowWithCell(rowExporter, column, headerStyle);
                        }
                    }
                    rowIndex++;

                    foreach (List<string> row in field.Details.GetGroups())
                    {
                        using (var rowExporter = worksheetExporter.CreateRowExporter())
                        {
                            for (int i = 0; i < row.Count; i++)
                            {
                                // The first cell of each table row stays text even when it looks
                                // numeric; later cells go through AddParsedCell.
                                if (i == 0)
                                {
                                    AddRowWithCell(rowExporter, row[i], null);
                                }
                                else
                                {
                                    AddParsedCell(rowExporter, row[i]);
                                }
                            }
                        }
                        rowIndex++;
                    }
                }
            }

            worksheetExporter.SkipRows(1);
            rowIndex++;
        }

        // A stopped export returns before merging, so its group rows stay unmerged.
        if (IsWriting()) return;

        foreach ((int Row, int Width) mergedCell in mergedCells)
        {
            // Widths of 1 or less are not merged, for example a group that starts with a
            // single-column table.
            if (mergedCell.Width > 1)
            {
                worksheetExporter.MergeCells(mergedCell.Row, 0, mergedCell.Row, mergedCell.Width - 1);
            }
        }
    }

    #endregion
}
