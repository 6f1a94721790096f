/*
 * Writes a permissions report in one of six formats by choosing a ReportSectionBase writer, giving
 * it a progress tracker, and passing every column list and flag in one PermissionsReportOptions.
 * Export keeps the writer in a field so that CancelExport and IsExporting can reach it. A writer
 * whose IncludesDetails is false writes to a temporary file beside the target. That file replaces
 * the target only when IsWriting is false after writing, and it is deleted afterwards either way.
 * Static helpers ask for a save path through a dialog and map a file extension to a format.
 */
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Strings;

namespace Views;

public sealed class ReportExporter(
    IEnumerable<FolderPermissionsColumn> folderColumns,
    IEnumerable<FilePermissionsColumn> fileColumns,
    IEnumerable<SharePermissionsOption> shareOptions,
    IEnumerable<OwnerReportColumnOption> ownerOptions)
{
    /// <summary>
    /// The constructor's sequences are copied into lists once, so Count is cheap and later changes
    /// to the caller's collections do not reach an export.
    /// </summary>
    private readonly List<OwnerReportColumnOption> ownerOptions = [.. ownerOptions];
    private readonly List<SharePermissionsOption> shareOptions = [.. shareOptions];
    /// <summary>
    /// This is the writer from the latest Export call. It is null before the first call and stays
    /// set after the call returns.
    /// </summary>
    private ReportSectionBase? export;
    private readonly List<FilePermissionsColumn> fileColumns = [.. fileColumns];
    private readonly List<FolderPermissionsColumn> folderColumns = [.. folderColumns];

    public void CancelExport()
    {
        // Does nothing before any export. Otherwise it sets the flag that IsExporting reads and
        // that makes Export skip completion and the temp-file move.
        export?.SetWriting(true);
    }

    public bool IsExporting()
    {
        var ex = export;
        // The field is read once into a local, so the null check and the call use the same writer.
        return ex != null && ex.IsWriting();
    }

    public void Export(string path, ExportFileFormat exportType, bool includeFolderPermissions, bool includeOwners, bool includeFilePermissions, bool reportFlag1, bool reportFlag2, bool includeShares, HtmlReportExporter.HTMLExportMode htmlExportMode, PdfExportSettings.PdfPageSize pdfSize, PdfExportSettings.PdfPageOrientation pdfOrientation, bool option1, bool option2, bool option3, bool option4, bool option5, bool option6, bool option7, bool option8, bool option9, bool option10, bool option11, bool option12, bool option13, bool option14, bool option15, IProgress<ScanTarget> progress)
    {
        ReportSectionBase ex;
        var extension = Path.GetExtension(path);
        // Only a missing extension is rejected here; the format itself comes from exportType, not
        // from the extension.
        if (string.IsNullOrEmpty(extension))
            throw new ArgumentException(string.Format(ValidationStrings.InvalidExportFileType, extension), nameof(path));

        // A section stays on only if it was requested and has at least one column or option; for
        // example, includeOwners true with zero owner options becomes false.
        includeFolderPermissions = includeFolderPermissions && folderColumns.Count > 0;
        includeFilePermissions = includeFilePermissions && fileColumns.Count > 0;
        includeOwners = includeOwners && ownerOptions.Count > 0;
        includeShares = includeShares && shareOptions.Count > 0;

        // CSV requires folder columns even when folder permissions are not requested.
        if (exportType == ExportFileFormat.Csv && folderColumns.Count == 0)
            throw new InvalidOperationException(ValidationStrings.ExportNoColumnsSelected);

        switch (exportType)
        {
            case ExportFileFormat.Xml: ex = new PermissionsXmlReportWriter(); break;
            case ExportFileFormat.Html:
                var html = new HtmlReportExporter();
                html.SetExportMode(htmlExportMode);
                ex = html;
                break;
            case ExportFileFormat.Csv: ex = new CsvExporter(); break;
            // global:: names a ReportExporter type in the global namespace, not this class.
            case ExportFileFormat.Excel: ex = new global::ReportExporter(); break;
            case ExportFileFormat.Pdf:
                var pdf = new PdfExportSettings();
                pdf.SetPageSize(pdfSize);
                pdf.SetPageOrientation(pdfOrientation);
                ex = pdf;
                break;
            case ExportFileFormat.Json:
                var json = new JsonReportWriter();
                // The output path decides whether the JSON is written newline-delimited.
                json.SetNewlineDelimited(JsonReportWriter.IsJsonLinesExtension(path));
                ex = json;
                break;
            default:
                throw new InvalidEnumArgumentException();
        }

        // The writer is stored before writing begins, so CancelExport and IsExporting act on it
        // during WriteSection.
        export = ex;

        export.SetExportState(new ProgressTracker(progress));
        // The lock check runs before any temp file exists, so a target held open by another
        // process fails early.
        CheckIfCanWriteFile(path);
        // For example, out.xlsx would become out.xlsx.<32 hex digits>.tmp, which is unique per
        // export.
        var pathToOutput = !export.IncludesDetails()
            ? $"{path}.{Guid.NewGuid():N}.tmp"
            : path;
        try
        {
            var bridge = new PermissionsReportOptions(folderColumns, fileColumns, shareOptions, ownerOptions,
                pathToOutput, includeFolderPermissions, includeOwners, includeFilePermissions, includeShares,
                option1, reportFlag1, reportFlag2, option2, option3, option4, option5, option6, option7,
                option8, option9, option10, option11, option12, option13, option14, option15);
            export.WriteSection(bridge);

            // The flag is read after WriteSection returns. If CancelExport set it, progress is not
            // completed and the target is left untouched.
            if (!export.IsWriting())
            {
                export.GetExportState().CompleteOperation();
                if (pathToOutput != path)
                    MoveTempFile(pathToOutput, path);
            }
        }
        finally
        {
            // After a successful move the temp file is already gone. Otherwise this removes the
            // leftover partial output, with any error ignored.
            if (pathToOutput != path)
                LanguageUtils.IgnoreErrors(() => File.Delete(pathToOutput));
        }
    }

    /// <summary>
    ///     Perform a quick open-and-close to check if we can write to this file.
    /// </summary>
    /// <param name="path">The path to test.</param>
    private static void CheckIfCanWriteFile(string path)
    {
        // A missing file needs no check, since the writer or the move will create it.
        if (!File.Exists(path)) return;

        try
        {
            // FileShare.None makes the open fail while any other handle is open, and the handle is
            // closed right away. Only sharing and lock violations are rewrapped; other exceptions
            // pass through unchanged.
            using var _ = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException e) when (IsFileInUseException(e))
        {
            throw new IOException(string.Format(ValidationStrings.ExportFileInUse, path), e);
        }
    }

    /// <summary>
    ///     Move a temporary file to the desired output filename, overwriting the target file if it already exists.
    /// </summary>
    /// <param name="from">The path of the temporary file.</param>
    /// <param name="to">The desired output path.</param>
    /// <exception cref="IOException">The target file is locked, and we cannot overwrite it.</exception>
    private static void MoveTempFile(string from, string to)
    {
        try
        {
            // Passing true overwrites an existing target in a single move.
            File.Move(from, to, true);
        }
        catch (IOException e) when (IsFileInUseException(e))
        {
            throw new IOException(string.Format(ValidationStrings.ExportFileInUse, to), e);
        }
    }

    private static bool IsFileInUseException(IOException e)
    {
        // The low 16 bits of HResult hold the Win32 error code; for example, 0x80070020 & 0xFFFF
        // gives 32.
        var code = e.HResult & 0xFFFF;
        return code is 32 or 33; // ERROR_SHARING_VIOLATION or ERROR_LOCK_VIOLATION
    }

    public static string? PromptForSaveFilePath(ExportFileFormat exportType)
    {
        var filter = exportType switch
        {
            ExportFileFormat.Xml => GlobalStrings.XmlFileFilter,
            ExportFileFormat.Html => GlobalStrings.HtmlFileFilter,
            ExportFileFormat.Csv => GlobalStrings.CsvFileFilter,
            ExportFileFormat.Excel => GlobalStrings.ExcelFileFilter,
            ExportFileFormat.Pdf => GlobalStrings.PdfFileFilter,
            ExportFileFormat.Json => GlobalStrings.JsonFileFilter,
            _ => null
        };


        // Unknown has no filter, so no dialog is shown and null is returned.
        if (!string.IsNullOrEmpty(filter))
        {
            var saveFileDialog = new SaveFileDialog { FileName = "report", Filter = filter };

            // ShowDialog returns bool?. Only true with a non-empty name yields a path; false or
            // null yields null.
            if (saveFileDialog.ShowDialog() is { } res && res && !string.IsNullOrEmpty(saveFileDialog.FileName))
                return saveFileDialog.FileName;
        }

        return null;
    }

    public static ExportFileFormat ParseFormat(string extension)
    {
        // The match is done on lower-cased text, so ".PDF" and ".pdf" agree. The leading dot is
        // required, as Path.GetExtension returns it.
        return extension.ToLowerInvariant() switch
        {
            ".html" => ExportFileFormat.Html,
            ".csv" => ExportFileFormat.Csv,
            ".xlsx" => ExportFileFormat.Excel,
            ".xml" => ExportFileFormat.Xml,
            ".pdf" => ExportFileFormat.Pdf,
            ".json" or ".jsonl" => ExportFileFormat.Json,
            _ => ExportFileFormat.Unknown
        };
    }

    public enum ExportFileFormat
    {
        Unknown,
        Xml,
        Html,
        Csv,
        Excel,
        Pdf,
        Json
    }
}
