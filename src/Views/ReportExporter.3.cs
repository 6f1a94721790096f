/*
 * Turns a chosen export format into a concrete exporter and starts it over four sets of report
 * columns (folder, file, share and owner), which are copied to lists when the object is built.
 * Export creates a new exporter on each call and keeps it in _exportHelper. StopExport and
 * IsExportRunning act on that field, so they only see the most recent export and do nothing or
 * report false before the first one. One static helper shows a save dialog filtered to a format,
 * and another maps an extension string to a format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PermissionsReporter.Core.Utility;

namespace Views
{
    /// <summary>
    /// Helps export the results to various formats
    /// </summary>
    public sealed class ReportExporter
    {
        /// <summary>
        /// Export file format enum
        /// </summary>
        public enum ExportFileFormat
        {
            /// <summary> Unknown format</summary>
            Unknown,
            /// <summary> XML format</summary>
            Xml,
            /// <summary> HTML format</summary>
            Html,
            /// <summary> CSV format</summary>
            Csv,
            /// <summary> Excel 2007 format</summary>
            Excel,
            /// <summary> PDF format</summary>
            Pdf,
        }

        private readonly List<FilePermissionColumn> _fileColumns;
        private readonly List<FolderPermissionColumn> _folderColumns;
        private readonly List<OwnerReportColumn> _ownerColumns;
        private readonly List<SharePermissionColumn> _shareColumns;

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportExporter(IEnumerable<FolderPermissionColumn> folderColumns, IEnumerable<FilePermissionColumn> fileColumns, IEnumerable<SharePermissionColumn> shareColumns, IEnumerable<OwnerReportColumn> ownerColumns)
        {
            // Each sequence is enumerated once here into a new list, so adding to or removing from
            // the caller's collections afterwards does not affect exports.
            _folderColumns = folderColumns.ToList();
            _fileColumns = fileColumns.ToList();
            _shareColumns = shareColumns.ToList();
            _ownerColumns = ownerColumns.ToList();
        }

        /// <summary>
        /// Cancel the export
        /// </summary>
        public void StopExport()
        {
            // Before any Export call _exportHelper is null and this does nothing; otherwise it
            // cancels the latest exporter, passing true to CancelExport.
            _exportHelper?.CancelExport(true);
        }

        /// <summary>
        /// Is the export in progress?
        /// </summary>
        /// <returns></returns>
        public bool IsExportRunning()
        {
            return _exportHelper != null && _exportHelper.IsExportInProgress();
        }

        /// <summary>
        /// Export the file to the given file type
        /// </summary>
        public void Export(string fileName, ExportFileFormat fileType, bool copyFilterCriteria, bool copyRuleCriteria, bool includeNotes, bool exportUnselectedResults, bool bodyOnlyHTML, bool includeHistory, HtmlReportOptions.HTMLExportMode htmlExportMode, bool expandHistory)
        {
            //if there is an extension specified then do something
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
            {
                // A file name with no extension, such as "Report", ends the call silently: no
                // exporter is made and _exportHelper keeps its previous value.
                return;
            }
            switch (fileType)
            {
                case ExportFileFormat.Xml:
                    _exportHelper = new XmlExporter();
                    break;

                case ExportFileFormat.Html:
                    HtmlReportOptions htmlExporter = new HtmlReportOptions();
                    // HTML is the only exporter configured before it starts, taking the mode
                    // argument; other formats ignore the mode.
                    htmlExporter.SetHtmlExportMode(htmlExportMode);
                    _exportHelper = htmlExporter;
                    break;

                case ExportFileFormat.Csv:
                    _exportHelper = new CsvFormatter();
                    break;

                case ExportFileFormat.Excel:
                    _exportHelper = new ExcelFormats();
                    break;

                case ExportFileFormat.Pdf:
                    _exportHelper = new PdfExporter();
                    break;

                default:
                    // Unknown, or any other value, throws before _exportHelper is replaced.
                    throw new ArgumentException(@"Data of this type can not be exported");
            }
            ExportHelperParameters parameters = new ExportHelperParameters(_folderColumns, _fileColumns, _shareColumns, _ownerColumns, fileName, copyFilterCriteria,
                copyRuleCriteria, includeNotes, bodyOnlyHTML, includeHistory, expandHistory, exportUnselectedResults);
            // All option flags reach the exporter only through this parameters object, built from
            // the stored column lists and the file name.
            _exportHelper.StartExport(parameters);
        }

        private ExportBase _exportHelper;

        /// <summary>
        /// Pulls up an export file browser dialog
        /// </summary>
        /// <returns>A fileName or null if user cancels the dialog</returns>
        public static string PromptSavePath(ExportFileFormat exportFormat)
        {
            const bool addExtension = true;
            string filter;
            switch (exportFormat)
            {
                case ExportFileFormat.Xml:
                    filter = GlobalStrings.XmlFileFilter;
                    break;

                case ExportFileFormat.Html:
                    filter = GlobalStrings.HtmlFileFilter;
                    break;

                case ExportFileFormat.Csv:
                    filter = GlobalStrings.CsvFileFilter;
                    break;

                case ExportFileFormat.Excel:
                    filter = GlobalStrings.ExcelFileFilter;
                    break;

                case ExportFileFormat.Pdf:
                    filter = GlobalStrings.PdfFileFilter;
                    break;

                default:
                    filter = null;
                    break;
            }

            if (!string.IsNullOrEmpty(filter))
            {
                Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = "Export",
                    Filter = filter,
                };
                bool? showDialog = saveDialog.ShowDialog();
                // Returns the path only when the user confirmed with a non-empty name; a cancelled
                // dialog, or a format with no filter such as Unknown, gives null.
                if (showDialog != null && (showDialog == addExtension && !string.IsNullOrEmpty(saveDialog.FileName)))
                {
                    return saveDialog.FileName;
                }
            }
            return null;
        }

        /// <summary>
        /// Helper method that returns the export file format for the given extension
        /// </summary>
        public static ExportFileFormat ParseExportFileFormat(string fileLocation)
        {
            // The whole argument is lowercased and matched, so a caller passes just the extension
            // with its dot: ".HTM" becomes ".htm" and maps to Html, while a full path or an
            // unlisted extension returns Unknown. A null argument throws at ToLowerInvariant.
            string extension = fileLocation.ToLowerInvariant();
            switch (extension)
            {
                case ".html":
                case ".htm":
                    return ExportFileFormat.Html;

                case ".csv":
                    return ExportFileFormat.Csv;

                case ".xlsx":
                    return ExportFileFormat.Excel;

                case ".xml":
                    return ExportFileFormat.Xml;

                case ".pdf":
                    return ExportFileFormat.Pdf;

                default:
                    return ExportFileFormat.Unknown;
            }
        }
    }
}
