/*
 * Exports a permissions report to a file in one of five formats, and offers helpers to pick a save
 * path and to map an extension to a format. The column lists given at construction are copied once
 * and passed into every export. Export builds a format-specific exporter, stores it in a field and
 * runs it; Cancel and IsExporting act on that stored exporter, so they reach only the most recent
 * export and do nothing useful before the first one. PromptSaveFile and ParseFormat are static and
 * share no state with an instance.
 */
using Microsoft.Win32;
using PermissionsReporter.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Permissions.Views
{
    public sealed class ReportExporter
    {
        private readonly List<FilePermissionsColumn> _fileColumns;
        private readonly List<FolderPermissionsColumn> _folderColumns;
        private readonly List<OwnerReportColumn> _ownerColumns;
        private readonly List<SharePermissionsColumn> _shareColumns;

        /// <summary>
        /// Holds the exporter from the latest Export call; it stays null until the first export
        /// with a path that has an extension, and is replaced by each later one.
        /// </summary>
        private IReportExporter _exporter;

        public ReportExporter(IEnumerable<FolderPermissionsColumn> folderColumns,
            IEnumerable<FilePermissionsColumn> fileColumns,
            IEnumerable<SharePermissionsColumn> shareColumns,
            IEnumerable<OwnerReportColumn> ownerColumns)
        {
            // ToList copies each sequence once, so later changes to the caller's collections do
            // not alter the column set; a null argument throws here.
            _fileColumns = fileColumns.ToList();
            _folderColumns = folderColumns.ToList();
            _ownerColumns = ownerColumns.ToList();
            _shareColumns = shareColumns.ToList();
        }

        /// <summary>
        /// Only sets a pending flag on the stored exporter; it does nothing if no export has
        /// started.
        /// </summary>
        public void Cancel()
        {
            if (_exporter != null)
            {
                _exporter.SetCancellationPending(true);
            }
        }

        public bool IsExporting()
        {
            // Reads the field once into a local, so the null check and the IsBusy call see the
            // same exporter even if Export replaces the field meanwhile.
            IReportExporter exporter = _exporter;
            return exporter != null && exporter.IsBusy();
        }

        public void Export(string filePath, ExportFileFormat fileFormat, bool includeSummary, bool includeDetails, bool includeFiltering, bool includeMetrics
          , bool includeMetricFolders, bool includePermissionsTable, HtmlReportExporter.HTMLExportMode htmlExportMode
          , bool includeComments, bool includeFaqs, bool includeGroupMembership, bool includeUserGroupHierarchy)
        {
            // A path without an extension, such as "report" rather than "report.csv", makes the
            // whole call do nothing; the extension is not checked against fileFormat.
            if (!string.IsNullOrEmpty(Path.GetExtension(filePath)))
            {
                IReportExporter exporter;
                switch (fileFormat)
                {
                    case ExportFileFormat.Xml:
                        exporter = new XmlReportExporter();
                        break;
                    case ExportFileFormat.Html:
                        // htmlExportMode is used only on this branch and is ignored for every
                        // other format.
                        HtmlReportExporter htmlExporter = new HtmlReportExporter();
                        htmlExporter.SetExportMode(htmlExportMode);
                        exporter = htmlExporter;
                        break;
                    case ExportFileFormat.Csv:
                        exporter = new CsvFormatter();
                        break;
                    case ExportFileFormat.Excel:
                        exporter = new ExcelReportExporter();
                        break;
                    case ExportFileFormat.Pdf:
                        exporter = new PdfReportExporter();
                        break;
                    default:
                        // Thrown for Unknown and any value outside the declared members.
                        throw new InvalidEnumArgumentException();
                }

                // Stored before running so that Cancel and IsExporting can reach this exporter
                // while the export is in progress.
                _exporter = exporter;
                // The flags go in a different order than this method's parameters (includeMetrics
                // comes after includeComments here), so keep positions matched when adding or
                // moving a flag.
                ExportOptions options = new ExportOptions(_folderColumns, _fileColumns, _shareColumns, _ownerColumns, filePath
                  , includeSummary, includeDetails, includeFiltering, includeMetricFolders, includePermissionsTable
                  , includeComments, includeMetrics, includeFaqs, includeGroupMembership, includeUserGroupHierarchy);
                _exporter.Export(options);
            }
        }

        public static string PromptSaveFile(ExportFileFormat fileFormat)
        {
            string filter;
            switch (fileFormat)
            {
                case ExportFileFormat.Xml:
                    filter = PermissionsReporter.CoreStd.Utility.GlobalStrings.XmlFileFilter;
                    break;
                case ExportFileFormat.Html:
                    filter = PermissionsReporter.CoreStd.Utility.GlobalStrings.HtmlFileFilter;
                    break;
                case ExportFileFormat.Csv:
                    filter = PermissionsReporter.CoreStd.Utility.GlobalStrings.CsvFileFilter;
                    break;
                case ExportFileFormat.Excel:
                    filter = PermissionsReporter.CoreStd.Utility.GlobalStrings.ExcelFileFilter;
                    break;
                case ExportFileFormat.Pdf:
                    filter = PermissionsReporter.CoreStd.Utility.GlobalStrings.PdfFileFilter;
                    break;
                default:
                    // Unknown and any undeclared value get no filter, so the dialog is never shown
                    // and null is returned.
                    filter = null;
                    break;
            }

            if (!string.IsNullOrEmpty(filter))
            {
                SaveFileDialog sfd = new() { FileName = @"", Filter = filter };
                // ShowDialog returns a nullable bool, so comparing with true treats both cancel
                // (false) and null as no choice; an empty name also yields null.
                if (sfd.ShowDialog() == true && !string.IsNullOrEmpty(sfd.FileName))
                {
                    return sfd.FileName;
                }
            }

            return null;
        }

        public static ExportFileFormat ParseFormat(string extension)
        {
            // Matching is case-insensitive and expects the leading dot: ".HTM" gives Html, but
            // "html" gives Unknown, and a null extension throws.
            switch (extension.ToLowerInvariant())
            {
                case @".html":
                case @".htm":
                    return ExportFileFormat.Html;
                case @".csv":
                    return ExportFileFormat.Csv;
                case @".xlsx":
                    return ExportFileFormat.Excel;
                case @".xml":
                    return ExportFileFormat.Xml;
                case @".pdf":
                    return ExportFileFormat.Pdf;
                default:
                    // Any other extension, for example ".xls", maps to Unknown, which Export
                    // rejects and PromptSaveFile treats as no filter.
                    return ExportFileFormat.Unknown;
            }
        }

        public enum ExportFileFormat
        {
            /// <summary>
            /// Unknown is 0, so it is also the default value of the enum.
            /// </summary>
            Unknown = 0,
            Xml = 1,
            Html = 2,
            Csv = 3,
            Excel = 4,
            Pdf = 5
        }
    }
}
