/*
 * Writes a permissions report as one HTML file by wrapping generated body markup between a header
 * and a footer template read from the application template folder. ExportToFile checks both
 * templates, writes the header with its tokens replaced, streams the body, then writes the footer,
 * all into the same file stream. The body mixes XmlWriter output with raw UTF-8 bytes written
 * straight to the stream, so the XmlWriter is flushed before each raw write to keep the bytes in
 * order. Each section and row loop stops once abg() returns true, and most row loops call
 * abi().zt(1L) once per item written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.Strings;
using SecurityPrincipalDetails = PermissionsReporter.Core.Model.SecurityPrincipalDetails;

namespace Views
{
    /// <summary>
    /// Implements IExportWriter for HTML output. An instance keeps two pieces of state: the
    /// folder-section layout mode, which lasts across exports, and a flag that ensures the embedded
    /// style block is written once per export.
    /// </summary>
    public sealed class HtmlExportWriter : IExportWriter
    {
        /// <summary>
        /// Chooses how WriteFolderPermissions lays out folder data: Tree writes a legend and passes
        /// no table items to the renderer, while Table passes a sorted item list instead.
        /// </summary>
        public enum HTMLExportMode
        {
            Table,
            Tree,
        }

        /// <summary>
        /// Set by WriteStyle after the first style block and cleared at the start of each
        /// ExportToFile, so the folder and file sections of one export share a single style block.
        /// </summary>
        private bool styleWritten = false;
        /// <summary>
        /// Defaults to Tree; SetExportMode must be called before ExportToFile for a different
        /// layout to take effect.
        /// </summary>
        private HTMLExportMode exportMode = HTMLExportMode.Tree;

        /// <summary>
        /// Anchor ids are the section titles with every literal "&lt;br/&gt;" removed.
        /// WriteSectionTitle and the table of contents both use these getters, so each link's href
        /// matches its target id.
        /// </summary>
        private static string GetFolderPermissionsAnchor()
        {
            return IExportWriter.aax().Replace("<br/>", string.Empty);
        }

        private static string GetFilePermissionsAnchor()
        {
            return IExportWriter.aay().Replace("<br/>", string.Empty);
        }

        private static string GetOwnerAnchor()
        {
            return IExportWriter.aaz().Replace("<br/>", string.Empty);
        }

        private static string GetShareAnchor()
        {
            return IExportWriter.aba().Replace("<br/>", string.Empty);
        }

        private static string GetPrincipalsAnchor()
        {
            return IExportWriter.abc().Replace("<br/>", string.Empty);
        }

        private static string GetEventLogAnchor()
        {
            return IExportWriter.abd().Replace("<br/>", string.Empty);
        }

        public HTMLExportMode GetExportMode()
        {
            return this.exportMode;
        }

        public void SetExportMode(HTMLExportMode mode)
        {
            this.exportMode = mode;
        }

        /// <summary>
        /// Builds the token map once per export, so the header and footer get the same timestamp.
        /// The paths, excluded paths and summary values are HTML-encoded. The date, version, name
        /// and label values are inserted as they are. Ordinal comparison means a token must match
        /// exactly, including case.
        /// </summary>
        private Dictionary<string, string> GetTemplateVariables()
        {
            return new Dictionary<string, string>(StringComparer.Ordinal)
            {
                { DateToken, DateTime.Now.ToString(CultureInfo.CurrentCulture) },
                { VersionToken, GlobalStrings.ApplicationNameWithVersion },
                { ApplicationToken, GlobalStrings.ApplicationName },
                { PathsToken, System.Net.WebUtility.HtmlEncode(Project.Instance.FolderPathsString) },
                { ExcludedToken, System.Net.WebUtility.HtmlEncode(Project.Instance.ExcludedFolderPathsString) },
                { SummaryToken, System.Net.WebUtility.HtmlEncode(this.abk().bnc()) },
                { "%TreeFilterPlaceholder%", ExportStrings.TreeFilterPlaceholder },
                { "%ExpandAllLabel%", ExportStrings.ExpandAllLabel },
                { "%CollapseAllLabel%", ExportStrings.CollapseAllLabel },
                { "%NoMatchesLabel%", ExportStrings.NoMatchesLabel },
            };
        }

        /// <summary>
        /// Replaces every occurrence of each token found in the line, visiting the tokens in
        /// dictionary order. The Contains check skips the Replace call for tokens that are not in
        /// the line.
        /// </summary>
        private static void ReplaceVariables(ref string line, Dictionary<string, string> variables)
        {
            foreach (KeyValuePair<string, string> variable in variables)
            {
                if (line.Contains(variable.Key))
                {
                    line = line.Replace(variable.Key, variable.Value);
                }
            }
        }

        public override void ExportToFile(ExportOptions options)
        {
            // Both template paths come from the same template folder and are validated before the
            // output file is created. As a result, a missing or oversized template throws without
            // leaving an empty report behind.
            string appDir = PathHelper.GetAppTemplatePath();
            string headerPath = Path.Combine(appDir, GlobalStrings.HtmlHeaderFileName);
            string footerPath = Path.Combine(appDir, GlobalStrings.HtmlFooterFileName);

            ValidateTemplates(headerPath, footerPath);

            // Reset here so this export writes its own style block, even when the same instance
            // wrote one in an earlier export.
            this.styleWritten = false;

            this.abi().zq(this.abl(options, 2));

            using FileStream fs = File.Create(options.bbl());

            // Compression is attempted on the open handle before any bytes are written, and only
            // when the global setting allows it.
            if (GlobalSettings.Instance.EnableNtfsCompression)
            {
                NtfsHelper.TryEnableCompression(fs.SafeFileHandle);
            }

            using StreamWriter stream = new StreamWriter(fs);

            var vars = this.GetTemplateVariables();

            // WriteHeader flushes this StreamWriter before WriteBody writes to the underlying
            // stream. Without that flush, buffered header text would end up after the body bytes.
            WriteHeader(headerPath, stream, vars);

            // The body goes to BaseStream, not the StreamWriter, because WriteBody mixes XmlWriter
            // output with raw byte writes on the same stream.
            this.WriteBody(options, stream.BaseStream);

            // Runs after WriteBody has disposed its XmlWriter. CloseOutput is false there, so the
            // file stream is still open for the footer. The using declarations dispose the
            // StreamWriter and then the FileStream when the method returns.
            WriteFooter(footerPath, stream, vars);
        }

        /// <summary>
        /// Copies the footer template line by line. Empty lines are dropped. A line holding only
        /// whitespace is kept but written as an empty line, because it is trimmed after the empty
        /// check.
        /// </summary>
        private static void WriteFooter(string path, TextWriter writer, Dictionary<string, string> variables)
        {
            using StreamReader reader = new(path);

            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    ReplaceVariables(ref line, variables);
                    writer.WriteLine(line.Trim());
                }
            }

            // Flushes so the footer reaches the file stream even if another writer uses that
            // stream next.
            writer.Flush();
        }

        /// <summary>
        /// Same line handling as WriteFooter: tokens are replaced, each line is trimmed, and empty
        /// lines are skipped.
        /// </summary>
        private static void WriteHeader(string path, TextWriter writer, Dictionary<string, string> variables)
        {
            using StreamReader reader = new(path);

            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    ReplaceVariables(ref line, variables);
                    writer.WriteLine(line.Trim());
                }
            }

            // Needed before WriteBody starts writing to the base stream directly; see
            // ExportToFile.
            writer.Flush();
        }

        private void WriteBody(ExportOptions options, Stream stream)
        {
            // OmitXmlDeclaration and ConformanceLevel.Auto let the writer emit a fragment with
            // many top-level elements and no XML prolog. CheckCharacters false passes characters
            // that are invalid in XML through instead of throwing. CloseOutput false keeps the
            // file stream open for the footer.
            XmlWriterSettings settings = new()
            {
                Encoding = new UTF8Encoding(false),
                Indent = false,
                OmitXmlDeclaration = true,
                CheckCharacters = false,
                ConformanceLevel = ConformanceLevel.Auto,
                CloseOutput = false
            };

            using XmlWriter writer = XmlWriter.Create(stream, settings);

            // The table of contents always comes first. It lists sections from the option flags,
            // so a link can point to a section that later stops early when abg() turns true.
            WriteTableOfContents(writer, options);

            // Each section runs only if its option is set and abg() is still false. Once abg()
            // returns true, no later section starts. abi().zr gets the unstripped section title
            // before the section is written.
            if (options.IncludeFolderData && !this.abg())
            {
                this.abi().zr(IExportWriter.aax());
                this.WriteFolderPermissions(options.FolderPermissionsColumns, writer, stream, options.IncludePrincipalsReport, options.IncludeEmptyGroups, options.IncludePermissionsTableGroupMembers);
            }

            if (options.IncludeFilePermissionsData && !this.abg())
            {
                this.abi().zr(IExportWriter.aay());
                this.WriteFilePermissions(options.FilePermissionsColumns, options.IncludeFilePermissionsDiffData, options.IncludeOverexposedFilePermissions, writer, stream);
            }

            if (options.IncludeOwnerData && !this.abg())
            {
                this.abi().zr(IExportWriter.aaz());
                this.WriteOwnerReport(options.OwnerReportColumns, writer);
            }

            if (options.IncludeSharePermissionsData && !this.abg())
            {
                this.abi().zr(IExportWriter.aba());
                this.WriteSharePermissions(options.SharePermissionsColumns, writer);
            }

            if (options.IncludePrincipalsReport && !this.abg())
            {
                this.abi().zr(IExportWriter.abc());
                this.WritePrincipalsReport(writer, options);
            }

            if (options.IncludeEventLogData && !this.abg())
            {
                this.abi().zr(IExportWriter.abd());
                this.WriteEventLog(writer);
            }

            // Metric sections have no option flag here. Which sections appear is decided by
            // MetricSectionProvider.amp(options) inside WriteMetricSections.
            if (!this.abg())
            {
                this.WriteMetricSections(writer, options);
            }
        }

        /// <summary>
        /// Checks both files for existence and then for size. Each must be at most 1048576 bytes,
        /// so a file of exactly 1048576 bytes passes and one of 1048577 bytes throws.
        /// </summary>
        private static void ValidateTemplates(string headerPath, string footerPath)
        {
            if (!PathCommon.GetFileExistsLong(headerPath))
            {
                throw new FileNotFoundException("Missing HTML header template.", headerPath);
            }

            if (!PathCommon.GetFileExistsLong(footerPath))
            {
                throw new FileNotFoundException("Missing HTML footer template.", footerPath);
            }

            if (new FileInfo(headerPath).Length > 1048576L)
            {
                throw new Exception($"HTML header file is greater than 1048576 bytes.");
            }

            if (new FileInfo(footerPath).Length > 1048576L)
            {
                throw new Exception($"HTML footer file is greater than 1048576 bytes.");
            }
        }

        /// <summary>
        /// Writes the log as a header row plus one row per entry. The entries are sorted by time,
        /// oldest first.
        /// </summary>
        private void WriteEventLog(XmlWriter writer)
        {
            WriteSectionTitle(writer, GetEventLogAnchor(), IExportWriter.abd());

            writer.WriteStartElement("Rows");

            writer.WriteStartElement("Row");
            writer.WriteElementString("Column", ExportStrings.EventLogDateHeader);
            writer.WriteElementString("Column", ExportStrings.EventLogSeverityHeader);
            writer.WriteElementString("Column", ExportStrings.EventLogMessageHeader);
            writer.WriteElementString("Column", ExportStrings.EventLogPathHeader);
            writer.WriteEndElement();

            // With no entries, a single cell spanning all four header columns keeps the table
            // shape.
            if (Logger.Instance.LogEntries.Count == 0)
            {
                writer.WriteStartElement("Row");
                writer.WriteStartElement("Column");
                writer.WriteAttributeString("colspan", "4");
                writer.WriteString(CommonStrings.NoItemsText);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            else
            {
                // Entries are sorted before the loop, so the whole log is ordered even if the loop
                // later stops early at abg().
                foreach (LogEntry entry in from logEntry in Logger.Instance.LogEntries
                                           orderby logEntry.DateTime
                                           select logEntry)
                {
                    if (this.abg())
                    {
                        break;
                    }

                    this.abi().zt(1L);

                    writer.WriteStartElement("Row");
                    // Uses a 12-hour clock with an AM/PM designator. The hour has no leading zero,
                    // and the designator text comes from the current culture.
                    writer.WriteElementString("Column", entry.DateTime.ToString("yyyy-MM-dd h:mm tt"));
                    writer.WriteElementString("Column", entry.SeverityString);
                    writer.WriteElementString("Column", entry.Message);
                    writer.WriteElementString("Column", entry.RelatedPath);
                    writer.WriteEndElement();
                }
            }

            // Closes Rows whether the loop finished or broke early, so the markup stays balanced.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Lists the six fixed sections as title, anchor and include-flag triples. The order here
        /// is the order of the links.
        /// </summary>
        private static void WriteTableOfContents(XmlWriter writer, ExportOptions options)
        {
            (string, string, bool)[] entries = new (string, string, bool)[6]
            {
                (
                    IExportWriter.aax(),
                    GetFolderPermissionsAnchor(),
                    options.IncludeFolderData
                ),
                (
                    IExportWriter.aay(),
                    GetFilePermissionsAnchor(),
                    options.IncludeFilePermissionsData
                ),
                (
                    IExportWriter.aaz(),
                    GetOwnerAnchor(),
                    options.IncludeOwnerData
                ),
                (
                    IExportWriter.aba(),
                    GetShareAnchor(),
                    options.IncludeSharePermissionsData
                ),
                (
                    IExportWriter.abc(),
                    GetPrincipalsAnchor(),
                    options.IncludePrincipalsReport
                ),
                (
                    IExportWriter.abd(),
                    GetEventLogAnchor(),
                    options.IncludeEventLogData
                ),
            };

            // The table of contents, including the statistics links below, is written only when
            // more than one of the six sections is enabled. With zero or one section, nothing is
            // written.
            if (entries.Count((value) => value.Item3) > 1)
            {
                writer.WriteElementString("p", IExportWriter.abf());

                bool isFirst = true;
                foreach ((string, string, bool) entry in from value in entries
                                                         where value.Item3
                                                         select value)
                {
                    string title = entry.Item1;
                    string anchor = entry.Item2;

                    // Puts a line break between links but not before the first one. For example,
                    // three enabled sections give link, br, link, br, link.
                    if (!isFirst)
                    {
                        writer.WriteElementString("br", string.Empty);
                    }

                    writer.WriteStartElement("a");
                    writer.WriteAttributeString("href", "#" + anchor);
                    writer.WriteString(title);
                    writer.WriteEndElement();

                    isFirst = false;
                }

                // Statistics links use each section's SectionId. WriteMetricSection uses the same
                // value as the id of its title, so each link resolves to its section.
                List<MetricSection> sections = MetricSectionProvider.amp(options);

                if (sections.Count > 0)
                {
                    writer.WriteElementString("br", string.Empty);
                    writer.WriteElementString("br", string.Empty);
                    writer.WriteElementString("b", ExportStrings.StatisticsHeaderColon);

                    foreach (MetricSection metricSection in sections)
                    {
                        writer.WriteElementString("br", string.Empty);

                        writer.WriteStartElement("a");
                        writer.WriteAttributeString("href", "#" + metricSection.SectionId);
                        writer.WriteString(metricSection.SectionName);
                        writer.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one row per share entry, sorted by server and then by share name. The cells
        /// follow the caller's column order.
        /// </summary>
        private void WriteSharePermissions(IReadOnlyList<ExportSortItem> columns, XmlWriter writer)
        {
            WriteSectionTitle(writer, GetShareAnchor(), IExportWriter.aba());
            writer.WriteStartElement("Rows");

            WriteColumnHeaders(columns, writer);

            // An empty share list gets a single cell spanning every selected column instead of
            // data rows.
            if (this.abk().ShareSecurityEntries.Count == 0)
            {
                WriteNoItemsRow(columns, writer);
            }
            else
            {
                foreach (ShareSecurityEntry share in from shareEntry in this.abk().ShareSecurityEntries
                                                     orderby shareEntry.Server, shareEntry.Name
                                                     select shareEntry)
                {
                    if (this.abg())
                    {
                        break;
                    }

                    this.abi().zt(1L);

                    writer.WriteStartElement("Row");

                    for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
                    {
                        ExportSortItem column = columns[columnIndex];

                        // Each selected column maps to one share property. A column value outside
                        // the listed cases throws InvalidEnumArgumentException, which stops the
                        // whole export.
                        writer.WriteElementString(
                            "Column",
                            column.SharePermissionsColumnOption switch
                            {
                                SharePermissionsColumnEnum.Computer => share.Server,
                                SharePermissionsColumnEnum.Name => share.Name,
                                SharePermissionsColumnEnum.Principal => share.Principal,
                                SharePermissionsColumnEnum.Rights => share.RightsString,
                                SharePermissionsColumnEnum.Access => share.AccessString,
                                SharePermissionsColumnEnum.Owner => share.Owner,
                                SharePermissionsColumnEnum.Path => share.FolderPath,
                                SharePermissionsColumnEnum.Sid => share.SidString,
                                SharePermissionsColumnEnum.AccountType => share.PrincipalTypeString,
                                SharePermissionsColumnEnum.Inheritance => share.InheritanceString,
                                _ => throw new InvalidEnumArgumentException()
                            }
                        );
                    }

                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a paragraph whose id is the anchor that table-of-contents links point to.
        /// </summary>
        private static void WriteSectionTitle(XmlWriter writer, string anchor, string title)
        {
            writer.WriteStartElement("p");
            writer.WriteAttributeString("id", anchor);
            writer.WriteString(title);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one row per owner, sorted by name. Under each owner row it writes one row per
        /// file type, sorted by size with the largest first.
        /// </summary>
        private void WriteOwnerReport(IReadOnlyList<OwnerReportColumn> columns, XmlWriter writer)
        {
            WriteSectionTitle(writer, GetOwnerAnchor(), IExportWriter.aaz());
            writer.WriteStartElement("Rows");

            WriteColumnHeaders(columns, writer);

            // With no owners, only the spanning no-items row follows the headers.
            if (this.abk().bmr().Count == 0)
            {
                WriteNoItemsRow(columns, writer);
            }
            else
            {
                foreach (OwnerData owner in from ownerData in this.abk().bmr()
                                            orderby ownerData.Name
                                            select ownerData)
                {
                    if (this.abg())
                    {
                        break;
                    }

                    this.abi().zt(1L);

                    writer.WriteStartElement("Row");

                    for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
                    {
                        OwnerReportColumn column = columns[columnIndex];

                        writer.WriteStartElement("Column");

                        // The mso-number-format text style marks the cell as text for spreadsheet
                        // programs that read it, so values such as counts are not converted. Only
                        // owner rows carry it, not the file-type rows below them.
                        writer.WriteAttributeString("style", "mso-number-format:\\@");

                        writer.WriteString(
                            column.OwnerReportColumnEnumOption switch
                            {
                                OwnerReportColumnEnum.Name => owner.Name,
                                OwnerReportColumnEnum.Size => owner.SizeLabel,
                                OwnerReportColumnEnum.Count => owner.Count.ToString("N0"),
                                OwnerReportColumnEnum.FileTypes => owner.FileTypeCount.ToString("N0"),
                                OwnerReportColumnEnum.DominantFileType => owner.DominantFileType,
                                OwnerReportColumnEnum.Concentration => $"{owner.DominantFileTypePercentage:N}%",
                                _ => throw new InvalidEnumArgumentException()
                            }
                        );

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();

                    // File-type rows fill only the name, size and count columns and leave the
                    // others empty. They are neither counted through zt nor checked against abg(),
                    // so an owner's file types are always written in full.
                    foreach (FileTypeData fileType in from fileTypeData in owner.FileTypeList.Values
                                                      orderby fileTypeData.Size descending
                                                      select fileTypeData)
                    {
                        writer.WriteStartElement("Row");

                        for (int fileColumnIndex = 0; fileColumnIndex < columns.Count; fileColumnIndex++)
                        {
                            OwnerReportColumn fileColumn = columns[fileColumnIndex];

                            writer.WriteElementString(
                                "Column",
                                fileColumn.OwnerReportColumnEnumOption switch
                                {
                                    OwnerReportColumnEnum.Name => fileType.ExtLabel,
                                    OwnerReportColumnEnum.Size => fileType.SizeLabel,
                                    OwnerReportColumnEnum.Count => fileType.CountLabel,
                                    OwnerReportColumnEnum.FileTypes => string.Empty,
                                    OwnerReportColumnEnum.DominantFileType => string.Empty,
                                    OwnerReportColumnEnum.Concentration => string.Empty,
                                    _ => throw new InvalidEnumArgumentException()
                                }
                            );
                        }

                        writer.WriteEndElement();
                    }
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Unlike the other sections, the file table is produced by TreeRenderer.ahr writing
        /// straight to the stream, with folders sorted by full path.
        /// </summary>
        private void WriteFilePermissions(IReadOnlyList<FilePermissionsColumn> columns, bool includeDiffData, bool includeOverexposed, XmlWriter writer, Stream stream)
        {
            WriteSectionTitle(writer, GetFilePermissionsAnchor(), IExportWriter.aay());

            // Flushes the XmlWriter before any raw write, so the section title lands in the stream
            // ahead of the raw table markup.
            writer.Flush();

            // Writes the style block only if the folder section has not already written it in this
            // export.
            this.WriteStyle(stream);

            WriteRaw(stream, "<table>");

            WriteNoScriptNote(stream);

            WriteRaw(stream, "<tr>");

            // The folder query is deferred, so the sorting happens when ahr enumerates it.
            this.CreateTreeRenderer().ahr(stream, from folder in this.abk().bms()
                                                  orderby folder.FullPath
                                                  select folder, columns, includeDiffData, includeOverexposed);

            WriteRaw(stream, "</table>");
        }

        /// <summary>
        /// Writes one header cell per selected column, in list order. Through IReadOnlyList
        /// covariance it accepts lists of any ColumnDefinition-derived type, such as the share and
        /// owner column lists.
        /// </summary>
        private static void WriteColumnHeaders(IReadOnlyList<ColumnDefinition> columns, XmlWriter writer)
        {
            writer.WriteStartElement("Row");

            for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
            {
                ColumnDefinition column = columns[columnIndex];

                writer.WriteElementString("Column", column.ColumnDescription);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// The colspan equals the number of selected columns. For example, five columns give
        /// colspan="5", so the message spans the full width of the header row.
        /// </summary>
        private static void WriteNoItemsRow(IReadOnlyCollection<ColumnDefinition> columns, XmlWriter writer)
        {
            writer.WriteStartElement("Row");
            writer.WriteStartElement("Column");
            writer.WriteAttributeString("colspan", columns.Count.ToString());
            writer.WriteString(CommonStrings.NoItemsText);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the folder permissions section. The prefix written before the table depends on
        /// the export mode, and the rows come from TreeRenderer.ahq.
        /// </summary>
        private void WriteFolderPermissions(IReadOnlyList<FolderPermissionsColumn> columns, XmlWriter writer, Stream stream, bool includePrincipalsReport, bool includeEmptyGroups, bool includeGroupMembers)
        {
            WriteSectionTitle(writer, GetFolderPermissionsAnchor(), IExportWriter.aax());

            bool isTree = this.GetExportMode() == HTMLExportMode.Tree;

            // Tree mode writes a one-row legend of four sample images. Each image is identified by
            // its CSS class.
            if (isTree)
            {
                writer.WriteStartElement("Rows");
                writer.WriteStartElement("Row");

                WriteLegendItem("AllowLegendSample", ExportStrings.LegendAllow, writer);
                WriteLegendItem("DenyLegendSample", ExportStrings.LegendDeny, writer);
                WriteLegendItem("InheritedLegendSample", CommonStrings.Inherited, writer);
                WriteLegendItem("NonInheritedLegendSample", CommonStrings.NonInherited, writer);

                writer.WriteFullEndElement();
                writer.WriteFullEndElement();
            }
            else if (columns.Any((column) => column.FolderPermissionsColumnOption == FolderPermissionsColumnEnum.AdvancedPermissions))
            {
                writer.WriteStartElement("p");
                writer.WriteAttributeString("style", "mso-number-format:\\@");

                writer.WriteString(PermissionsItem.fiz());

                writer.WriteEndElement();
            }

            // Everything the XmlWriter has buffered must reach the stream before WriteStyle and
            // WriteRaw add bytes.
            writer.Flush();

            this.WriteStyle(stream);

            // The expander-bitmap class is the selector the style block uses to give this image
            // its picture through CSS content.
            WriteRaw(stream, "<img class=\"expander-bitmap\" src=\"");

            WriteNoScriptNote(stream);

            WriteRaw(stream, "\" width=\"22\" height=\"34\"><table>");

            // In tree mode the renderer gets null items and works from the root folder nodes. In
            // table mode it gets a deferred list sorted by path, type and then account name.
            IEnumerable<PermissionsTreeItem> tableItems = isTree ? null : from item in this.abk().bng(true, includeGroupMembers)
                                                                         orderby item.FullPath, item.TypeString, item.AccountName
                                                                         select item;

            this.CreateTreeRenderer().ahq(stream, this.abk().RootFolderNodes, tableItems, columns, isTree, includePrincipalsReport, includeEmptyGroups, includeGroupMembers);

            WriteRaw(stream, "</table>");
        }

        /// <summary>
        /// A new renderer is created for each section. It receives IsCancelled and ReportProgress
        /// as callbacks, so it stops and counts items the same way this class's own loops do.
        /// </summary>
        private TreeRenderer CreateTreeRenderer()
        {
            TreeRenderer renderer = new TreeRenderer();
            renderer.ahj(IsCancelled);
            renderer.ahl(ReportProgress);

            return renderer;
        }

        /// <summary>
        /// Writes a style element whose rule sets the expander image through a data URL. The guard
        /// flag makes later calls in the same export do nothing.
        /// </summary>
        private void WriteStyle(Stream stream)
        {
            if (this.styleWritten)
            {
                return;
            }

            this.styleWritten = true;

            // The embedded resource is copied into the stream unchanged right after "base64,". Its
            // bytes therefore form the data URL payload as they are.
            WriteRaw(stream, "<style>img.expander-bitmap { content: url(data:image/png;base64,");
#pragma warning disable CA1416
            using Stream resource = typeof(HtmlExportWriter).Assembly.GetManifestResourceStream("a.dje_z29TIQBDOVF0K8782GNPL7SQFL1AD2KUQJWAAMK8M0_ejd")
#pragma warning restore CA1416
                ?? throw new FileNotFoundException("Missing embedded resource expander.png.", "a.dje_z29TIQBDOVF0K8782GNPL7SQFL1AD2KUQJWAAMK8M0_ejd");

            resource.CopyTo(stream);

            WriteRaw(stream, ") } </style>");
        }

        /// <summary>
        /// The note text is HTML-encoded because it goes out through WriteRaw, which does no
        /// escaping.
        /// </summary>
        private static void WriteNoScriptNote(Stream stream)
        {
            WriteRaw(stream, "<noscript>" + System.Net.WebUtility.HtmlEncode(ExportStrings.JsRequiredNote) + "</noscript>");
        }

        /// <summary>
        /// Encodes the text as UTF-8 and writes it past the XmlWriter. GetBytes adds no byte-order
        /// mark, so these writes can appear in the middle of the file.
        /// </summary>
        private static void WriteRaw(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);

            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes a cell holding an empty img with the given class, followed by the label text.
        /// WriteFullEndElement produces explicit closing tags instead of self-closing elements.
        /// </summary>
        private static void WriteLegendItem(string cssClass, string label, XmlWriter writer)
        {
            writer.WriteStartElement("Column");

            writer.WriteStartElement("img");
            writer.WriteAttributeString("class", cssClass);
            writer.WriteFullEndElement();

            writer.WriteString(label);

            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Writes the summary table and then a detail block for each principal that passes the cms
        /// filter. Both parts call zt for each principal, so each principal is counted twice.
        /// </summary>
        private void WritePrincipalsReport(XmlWriter writer, ExportOptions options)
        {
            WriteSectionTitle(writer, GetPrincipalsAnchor(), IExportWriter.abc());

            // The principals are copied into a list so that the summary and the detail loop go
            // through the same sequence.
            List<SecurityPrincipalDetails> principals = (from principal in PrincipalReportData.cmg()
                                                         select principal).ToList();

            // With no principals, only a no-items paragraph follows the section title. The summary
            // table is skipped.
            if (principals.Count == 0)
            {
                writer.WriteStartElement("p");
                writer.WriteString(CommonStrings.NoItemsText);
                writer.WriteEndElement();

                return;
            }

            this.WritePrincipalsSummary(writer, principals, options);

            foreach (SecurityPrincipalDetails principal in principals)
            {
                if (this.abg())
                {
                    return;
                }

                this.abi().zt(1L);

                // Uses the same cms filter as the summary, so the detail blocks match the summary
                // rows.
                if (PrincipalReportData.cms(principal, options.IncludeEmptyGroups))
                {
                    this.WritePrincipalDetails(writer, principal, options);
                }
            }
        }

        /// <summary>
        /// The IncludePrincipalDetails flag picks both the header set (cmc or cmb) and the value
        /// builder (cmo or cmn). Keeping the two choices tied together keeps the cell count of each
        /// row in line with the headers.
        /// </summary>
        private void WritePrincipalsSummary(XmlWriter writer, IList<SecurityPrincipalDetails> principals, ExportOptions options)
        {
            writer.WriteElementString("p", ExportStrings.AllPrincipalsHeader);

            writer.WriteStartElement("Rows");

            string[] headers = options.IncludePrincipalDetails ? PrincipalReportData.cmc() : PrincipalReportData.cmb();

            writer.WriteStartElement("Row");

            foreach (string header in headers)
            {
                writer.WriteElementString("Column", header);
            }

            writer.WriteEndElement();

            foreach (SecurityPrincipalDetails principal in principals)
            {
                if (this.abg())
                {
                    break;
                }

                this.abi().zt(1L);

                if (PrincipalReportData.cms(principal, options.IncludeEmptyGroups))
                {
                    string[] values = options.IncludePrincipalDetails ? PrincipalReportData.cmo(principal, options.IncludeNestedMemberData) : PrincipalReportData.cmn(principal, options.IncludeNestedMemberData);

                    writer.WriteStartElement("Row");

                    foreach (string value in values)
                    {
                        writer.WriteElementString("Column", value);
                    }

                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// The paragraph id is the account name, and its text is the account name plus the suffix
        /// from cmk, based on the member count from cmj. The optional blocks after it each depend
        /// on their own option and on the principal's data.
        /// </summary>
        private void WritePrincipalDetails(XmlWriter writer, SecurityPrincipalDetails principal, ExportOptions options)
        {
            int memberCount = PrincipalReportData.cmj(principal, options.IncludeNestedMemberData);

            string suffix = PrincipalReportData.cmk(principal, memberCount);

            writer.WriteStartElement("p");
            writer.WriteAttributeString("id", principal.AccountName);
            writer.WriteAttributeString("style", "mso-number-format:\\@");

            writer.WriteString(principal.AccountName + suffix);

            writer.WriteEndElement();

            // The member table is written only for groups that have members and only when the
            // option asks for them.
            if (options.IncludeGroupMembers && principal.IsGroup && principal.HasGroupMembers)
            {
                this.WriteGroupMembers(writer, principal, options.IncludeNestedMemberData);
            }

            if (options.IncludeMemberOf && principal.HasMemberOf)
            {
                this.WriteMemberOf(writer, principal);
            }

            if (options.IncludePrincipalStatistics)
            {
                this.WritePrincipalStatistics(writer, principal);
            }
        }

        /// <summary>
        /// Writes a header row from cmd() and then one row per member from cmi. If no member row is
        /// written, a single spanning no-items row is written instead.
        /// </summary>
        private void WriteGroupMembers(XmlWriter writer, SecurityPrincipalDetails principal, bool includeNested)
        {
            writer.WriteElementString("p", ExportStrings.MembersHeader);

            writer.WriteStartElement("Rows");
            writer.WriteStartElement("Row");

            foreach (string header in PrincipalReportData.cmd())
            {
                writer.WriteElementString("Column", header);
            }

            writer.WriteEndElement();

            // The members are enumerated once, and hasMembers records whether any row was written.
            // If abg() is already true before the first member, the no-items row is written.
            IEnumerable<SecurityPrincipalDetails> members = PrincipalReportData.cmi(principal, includeNested);

            {
                bool hasMembers = false;

                foreach (SecurityPrincipalDetails member in members)
                {
                    if (this.abg())
                    {
                        break;
                    }

                    hasMembers = true;

                    string[] values = PrincipalReportData.cmp(member);

                    writer.WriteStartElement("Row");

                    foreach (string value in values)
                    {
                        writer.WriteElementString("Column", value);
                    }

                    writer.WriteEndElement();
                }

                if (!hasMembers)
                {
                    writer.WriteStartElement("Row");
                    writer.WriteStartElement("Column");
                    // The span equals the number of member headers returned by cmd(), so the
                    // message covers the full header width.
                    writer.WriteAttributeString("colspan", PrincipalReportData.cmd().Length.ToString());
                    writer.WriteString(CommonStrings.NoItemsText);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the groups this principal belongs to, sorted by account name. The caller only
        /// calls it when HasMemberOf is true, so it has no empty-case row.
        /// </summary>
        private void WriteMemberOf(XmlWriter writer, SecurityPrincipalDetails principal)
        {
            writer.WriteElementString("p", ExportStrings.MemberOfHeader);

            writer.WriteStartElement("Rows");
            writer.WriteStartElement("Row");

            foreach (string header in PrincipalReportData.cme())
            {
                writer.WriteElementString("Column", header);
            }

            writer.WriteEndElement();

            foreach (SecurityPrincipalDetails group in from memberOf in principal.MemberOf
                                                       orderby memberOf.AccountName
                                                       select memberOf)
            {
                if (this.abg())
                {
                    break;
                }

                string[] values = PrincipalReportData.cmq(group);

                writer.WriteStartElement("Row");

                foreach (string value in values)
                {
                    writer.WriteElementString("Column", value);
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns without a heading or table when cmr yields no statistics. Otherwise it writes
        /// two-column rows of description and count.
        /// </summary>
        private void WritePrincipalStatistics(XmlWriter writer, SecurityPrincipalDetails principal)
        {
            List<PrincipalStatFilter> statistics = (from statistic in PrincipalReportData.cmr(principal)
                                                    select statistic).ToList();

            if (statistics.Count == 0)
            {
                return;
            }

            writer.WriteElementString("p", ExportStrings.StatisticsLabel);

            writer.WriteStartElement("Rows");
            writer.WriteStartElement("Row");

            foreach (string header in PrincipalReportData.cmf())
            {
                writer.WriteElementString("Column", header);
            }

            writer.WriteEndElement();

            foreach (PrincipalStatFilter statistic in statistics)
            {
                writer.WriteStartElement("Row");

                writer.WriteElementString("Column", statistic.Description);
                // Counts use "N0" with the current culture's group separator, as in the owner
                // report.
                writer.WriteElementString("Column", statistic.Count.ToString("N0"));

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Checks abg() before each metric section. zr is called with the section name before the
        /// section is written, and zt is called once after it.
        /// </summary>
        private void WriteMetricSections(XmlWriter writer, ExportOptions options)
        {
            foreach (MetricSection section in MetricSectionProvider.amp(options))
            {
                if (this.abg())
                {
                    return;
                }

                this.abi().zr(section.SectionName);

                this.WriteMetricSection(writer, section);

                this.abi().zt(1L);
            }
        }

        /// <summary>
        /// Writes the section title, whose id is the SectionId used by the table of contents. Each
        /// metric then gets its own heading and table.
        /// </summary>
        private void WriteMetricSection(XmlWriter writer, MetricSection section)
        {
            WriteSectionTitle(writer, section.SectionId, section.SectionName);

            foreach (DetailedMetric metric in section.GetDetailedMetrics())
            {
                // abg() is checked before each metric, before its Rows element opens, so stopping
                // here leaves no element unclosed.
                if (this.abg())
                {
                    return;
                }

                writer.WriteElementString("p", metric.awp());

                writer.WriteStartElement("Rows");

                foreach (MetricDetail detail in metric.awr())
                {
                    switch (detail.Type)
                    {
                        // Integer details become a single label and value row.
                        case MetricDetailKind.Int:
                            writer.WriteStartElement("Row");
                            writer.WriteElementString("Column", detail.Label);
                            writer.WriteElementString("Column", detail.Value);
                            writer.WriteEndElement();
                            break;
                        // TimeSpan and FileTypeList details share one path. Both need a non-null
                        // ftl, from which a header row comes from acb() and data rows from acd().
                        // Kinds with no case here write nothing.
                        case MetricDetailKind.TimeSpan:
                        case MetricDetailKind.FileTypeList:
                            if (detail.ftl != null)
                            {
                                writer.WriteStartElement("Row");

                                foreach (string header in detail.ftl.acb())
                                {
                                    writer.WriteElementString("Column", header);
                                }

                                writer.WriteEndElement();

                                foreach (List<string> row in detail.ftl.acd())
                                {
                                    writer.WriteStartElement("Row");

                                    foreach (string cell in row)
                                    {
                                        writer.WriteElementString("Column", cell);
                                    }

                                    writer.WriteEndElement();
                                }
                            }
                            break;
                    }
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Passed to the tree renderer so it stops under the same abg() condition as the loops in
        /// this class.
        /// </summary>
        private bool IsCancelled()
        {
            return this.abg();
        }

        /// <summary>
        /// Passed to the tree renderer so its items are counted through the same abi().zt(1L) call
        /// used by the loops here.
        /// </summary>
        private void ReportProgress()
        {
            this.abi().zt(1L);
        }
    }
}
