/*
 * Turns export choices into a report file. It picks a writer for the requested format and hands it
 * a single ExportOptions built from the four column lists captured at construction plus the call's
 * flags. Export validates the path and columns, creates the writer, checks that the target isn't
 * locked, and then writes either straight to the target or to a side cache file. When a cache file
 * is used, it replaces the target once the writer is no longer running. The writer is kept in a
 * field so that Cancel and IsRunning can reach it between calls.
 */
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;
using PermissionsReporter.Utility;

namespace Views;

public sealed class ReportExporter
{
    private readonly List<FilePermissionsColumn> _nodeFilters;
    private readonly List<FolderPermissionsColumn> _permissionFilters;
    private readonly List<OwnerReportColumn> _ownershipFilters;
    private readonly List<ExportSortItem> _realTrusteeFilters;
    /// <summary>
    /// This field is set by each Export call and kept afterwards; until the first export it is
    /// null, so Cancel does nothing and IsRunning returns false.
    /// </summary>
    private IExportWriter? _exportWriter;

    public ReportExporter(IEnumerable<FolderPermissionsColumn> permissionFilters,
        IEnumerable<FilePermissionsColumn> nodeFilters,
        IEnumerable<ExportSortItem> realTrusteeFilters,
        IEnumerable<OwnerReportColumn> ownershipFilters)
    {
        // Each sequence is copied into a new list, so later changes to the caller's collections
        // don't reach an export.
        _nodeFilters = [.. nodeFilters];
        _permissionFilters = [.. permissionFilters];
        _ownershipFilters = [.. ownershipFilters];
        _realTrusteeFilters = [.. realTrusteeFilters];
    }

    public void Cancel()
    {
        _exportWriter?.RequestCancellation(true);
    }

    public bool IsRunning()
    {
        // The field is read once into a local so that the null check and the call use the same
        // writer even if Export replaces it meanwhile.
        var writer = _exportWriter;
        return writer != null && writer.IsRunning();
    }

    public void Export(string filePath, ExportFileFormat format, bool exportPermissions, bool exportOwnership, bool exportNodeHierarchy, bool includeDetails,
        bool suppressDays, bool exportRealTrustees, HtmlExporter.HTMLExportMode htmlExportMode, PdfExportOptions.PdfPageSize pageSize, PdfExportOptions.PdfPageOrientation orientation,
        bool appendStatData, bool columnNodeName, bool columnNodeType, bool columnNodeTypeFolder, bool columnIdentityName, bool columnPrincipalType, bool columnPermissions,
        bool columnInheritance, bool columnAppliesTo, bool columnCreated, bool columnModified, bool columnAccessed, bool columnSize, bool columnFilePath, bool columnFullName,
        IProgress<ExportProgress> progress)
    {
        // Determine the reporter/writer
        IExportWriter reporter;

        var extension = Path.GetExtension(filePath);
        // A path with no extension, such as "report", is rejected before any writer is created.
        if (string.IsNullOrEmpty(extension))
        {
            throw new ArgumentException(string.Format(ValidationStrings.InvalidExportFileType, extension), nameof(filePath));
        }

        // Specific columns don't apply if that particular category has no selections
        exportPermissions &= _permissionFilters.Count > 0;
        // For example, exportNodeHierarchy passed as true with an empty node column list becomes
        // false, and that section is skipped.
        exportNodeHierarchy &= _nodeFilters.Count > 0;
        exportOwnership &= _ownershipFilters.Count > 0;
        exportRealTrustees &= _realTrusteeFilters.Count > 0;

        // Only CSV requires permission columns; other formats go ahead with empty lists and their
        // flags switched off above.
        if (format == ExportFileFormat.Csv && _permissionFilters.Count == 0)
        {
            throw new InvalidOperationException(ValidationStrings.ExportNoColumnsSelected);
        }

        switch (format)
        {
            case ExportFileFormat.Xml:
                reporter = new XmlExporter();
                break;

            case ExportFileFormat.Html:
                var htmlExporter = new HtmlExporter();
                htmlExporter.SetExportMode(htmlExportMode);
                reporter = htmlExporter;
                break;

            case ExportFileFormat.Csv:
                reporter = new CsvExporter();
                break;

            case ExportFileFormat.Excel:
                reporter = new CellStyleFactory();
                break;

            case ExportFileFormat.Pdf:
                var pdfExporter = new PdfExportOptions();
                pdfExporter.SetPageSize(pageSize);
                pdfExporter.SetPageOrientation(orientation);
                reporter = pdfExporter;
                break;

            case ExportFileFormat.Json:
                var jsonExporter = new JsonExporter();
                // The JSON output type is chosen from the file name, separately from the format
                // enum.
                jsonExporter.SetOutputType(JsonExporter.GetJsonOutputTypeFromFileName(filePath));
                reporter = jsonExporter;
                break;

            default:
                throw new InvalidEnumArgumentException();
        }

        _exportWriter = reporter;
        // Progress goes through an ExportProgressReporter wrapper; Complete is called on it below
        // only once the writer has stopped.
        _exportWriter.SetProgress(new ExportProgressReporter(progress));

        // This check runs before any writing, so a file held open elsewhere fails early with the
        // ExportFileInUse message rather than after a long export.
        EnsureExportFileCanBeAccessed(filePath);

        // For example, a writer without direct write support exporting to r.pdf works on
        // r.pdf~{guid}.cache in the same folder, so the target is replaced only by a finished
        // file.
        var workingFilePath = _exportWriter.SupportsDirectWrite() ? filePath : $"{filePath}~{Guid.NewGuid()}.cache";

        try
        {
            // Run the actual export
            var args = new ExportOptions(
                _permissionFilters,
                _nodeFilters,
                _realTrusteeFilters,
                _ownershipFilters,
                workingFilePath,
                exportPermissions,
                exportOwnership,
                exportNodeHierarchy,
                exportRealTrustees,
                appendStatData,
                includeDetails,
                suppressDays,
                columnNodeName,
                columnNodeType,
                columnNodeTypeFolder,
                columnIdentityName,
                columnPrincipalType,
                columnPermissions,
                columnInheritance,
                columnAppliesTo,
                columnCreated,
                columnModified,
                columnAccessed,
                columnSize,
                columnFilePath,
                columnFullName);

            _exportWriter.ExportToFile(args);

            // If the writer is still running after ExportToFile returns, it isn't marked complete
            // and the cache file isn't moved.
            if (!_exportWriter.IsRunning())
            {
                _exportWriter.GetProgress().Complete();

                if (workingFilePath != filePath)
                {
                    PromoteExportFile(workingFilePath, filePath);
                }
            }
        }
        finally
        {
            // The cache file is deleted on every exit path, including exceptions; after a
            // successful move it no longer exists, and the delete is wrapped in IgnoreErrors.
            if (workingFilePath != filePath)
            {
                LanguageUtils.IgnoreErrors(() => File.Delete(workingFilePath));
            }
        }
    }

    private static void EnsureExportFileCanBeAccessed(string filePath)
    {
        if (File.Exists(filePath))
        {
            try
            {
                // Opening for read-write with no sharing fails while any other handle is open,
                // which is how a lock is detected; the stream closes at once.
                using var fs = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException ioException) when (IsFileInUseException(ioException))
            {
                throw new IOException(string.Format(ValidationStrings.ExportFileInUse, filePath), ioException);
            }
        }
    }

    private static void PromoteExportFile(string source, string destination)
    {
        try
        {
            // Overwrite is true, so an existing report at the destination is replaced.
            File.Move(source, destination, true);
        }
        catch (IOException ioException) when (IsFileInUseException(ioException))
        {
            throw new IOException(string.Format(ValidationStrings.ExportFileInUse, destination), ioException);
        }
    }

    private static bool IsFileInUseException(IOException ioException)
    {
        // Matches HRESULT_FROM_WIN32 codes ERROR_SHARING_VIOLATION and ERROR_LOCK_VIOLATION
        var win32 = ioException.HResult & 0xFFFF;
        // For example, an HResult of 0x80070020 masked with 0xFFFF leaves 0x20, which is 32.
        return win32 is 32 or 33;
    }

    public static string? ShowSaveDialog(ExportFileFormat exportFormat)
    {
        var extension = exportFormat switch
        {
            ExportFileFormat.Xml => GlobalStrings.XmlFileFilter,
            ExportFileFormat.Html => GlobalStrings.HtmlFileFilter,
            ExportFileFormat.Csv => GlobalStrings.CsvFileFilter,
            ExportFileFormat.Excel => GlobalStrings.ExcelFileFilter,
            ExportFileFormat.Pdf => GlobalStrings.PdfFileFilter,
            ExportFileFormat.Json => GlobalStrings.JsonFileFilter,
            _ => null
        };

        // Unknown yields no filter; that case, a cancelled dialog and an empty name all return
        // null, so callers treat null as no file chosen.
        if (!string.IsNullOrEmpty(extension))
        {
            var fileDialogService = new SaveFileDialog
            {
                FileName = "PermissionsReport",
                Filter = extension
            };

            return fileDialogService.ShowDialog() == true && !string.IsNullOrEmpty(fileDialogService.FileName) ? fileDialogService.FileName : null;
        }

        return null;
    }

    public static ExportFileFormat ParseFormat(string extension)
    {
        // The comparison ignores case and expects the leading dot that Path.GetExtension returns,
        // so ".HTML" gives Html but "html" gives Unknown.
        return extension.ToLowerInvariant() switch
        {
            ".htm" or ".html" => ExportFileFormat.Html,
            ".csv" => ExportFileFormat.Csv,
            ".xls" or ".excel" => ExportFileFormat.Excel,
            ".xml" => ExportFileFormat.Xml,
            ".pdf" => ExportFileFormat.Pdf,
            ".json" => ExportFileFormat.Json,
            _ => ExportFileFormat.Unknown
        };
    }

    public enum ExportFileFormat
    {
        /// <summary>
        /// Unknown is zero, so a default ExportFileFormat is Unknown, which Export rejects.
        /// </summary>
        Unknown = 0,
        Xml = 1,
        Html = 2,
        Csv = 3,
        Excel = 4,
        Pdf = 5,
        Json = 6
    }
}
