/*
 * Builds one HTML permissions report by joining three pieces into a single output file: a header
 * template, a body written with an XmlWriter into a temporary file, and a footer template.
 * ExportReport drives this sequence. Template lines pass through the shared TemplateTokens table,
 * which swaps placeholder tokens for the export time and the application name. The body writer
 * emits a contents menu, then the folder, file, owner, share, principal and event log sections,
 * then export details, each only when enabled in ReportOptions and not cancelled. WriteMenuButton
 * writes anchor span ids, and the contents menu and principal links point at those ids through
 * their "#id" data-item values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Xml;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Core;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;

namespace Views
{
    /// <summary>
    /// HTML report exporter. Its only per-instance state is the folder layout mode.
    /// WriteFolderPermissionsDataAsHtml reads that mode to choose between a nested tree and a flat
    /// grid.
    /// </summary>
    public sealed class HtmlExporter : ReportExporterBase
    {
        /// <summary>
        /// Every value of the diff column enum, read once at type load. The diff sub-table always
        /// shows all of these columns in enum order, whatever file columns the user picked for the
        /// main table.
        /// </summary>
        private static readonly FilePermissionsDiffColumnEnum[] AllFileDiffColumns = Enum.GetValues<FilePermissionsDiffColumnEnum>();

        /// <summary>
        /// Every value of the over-exposed column enum, read once. The over-exposed sub-table
        /// always shows all of them in enum order, independent of the user's column choices.
        /// </summary>
        private static readonly FileOverExposedColumnEnum[] AllFileOverExposedColumns = Enum.GetValues<FileOverExposedColumnEnum>();

        /// <summary>
        /// Each section id is used both as the id of the anchor span written by WriteMenuButton and
        /// as the "#" target in WriteMenu, so both places must read the same field. The Replace
        /// removes any line breaks so the id stays a single token.
        /// </summary>
        private static readonly string FolderPermissionsSectionId = "Folder Permissions".Replace(Environment.NewLine, string.Empty);

        /// <summary>
        /// Anchor id for the file permissions section, shared by WriteMenu and
        /// WriteFilePermissionsDataAsHtml.
        /// </summary>
        private static readonly string FilePermissionsSectionId = "File Permissions".Replace(Environment.NewLine, string.Empty);

        /// <summary>
        /// Anchor id for the owner report section, shared by WriteMenu and WriteOwnerDataAsHtml.
        /// </summary>
        private static readonly string OwnerReportSectionId = "Owner Report".Replace(Environment.NewLine, string.Empty);

        /// <summary>
        /// Anchor id for the share permissions section, shared by WriteMenu and
        /// WriteSharePermissionsDataAsHtml.
        /// </summary>
        private static readonly string SharePermissionsSectionId = "Share Permissions".Replace(Environment.NewLine, string.Empty);

        /// <summary>
        /// Anchor id for the security principals section, shared by WriteMenu and
        /// WritePrincipalsDataAsHtml.
        /// </summary>
        private static readonly string PrincipalsSectionId = "Security Principals".Replace(Environment.NewLine, string.Empty);

        /// <summary>
        /// Anchor id for the event log section, shared by WriteMenu and WriteEventLogDataAsHtml.
        /// </summary>
        private static readonly string EventLogSectionId = "Event Log".Replace(Environment.NewLine, string.Empty);

        /// <summary>
        /// Each row pairs a placeholder token with its replacement. The date is refreshed at the
        /// start of each export.
        /// </summary>
        private static readonly string[,] TemplateTokens = new string[,]
        {
            // Use the current running local date and time of the client host machine.
            {"{!!!{DateTokenReplaceMe}!!!}", DateTime.Now.ToString(CultureInfo.CurrentCulture) },

            {"{!!!{AppNameAndVersionTokenReplaceMe}!!!}", GlobalStrings.ApplicationNameWithVersion },

            {"{!!!{AppNameTokenReplaceMe}!!!}", GlobalStrings.ApplicationName },
        };

        /// <summary>
        /// Starts as Tree. Only the folder permissions section reads it, through GetExportMode, so
        /// any change has to happen before ExportReport runs to affect that export.
        /// </summary>
        private HTMLExportMode htmlExportMode = HTMLExportMode.Tree;

        public HTMLExportMode GetExportMode()
        {
            return htmlExportMode;
        }

        /// <summary>
        /// Sets the folder layout for later exports. It has no effect on an export already in
        /// progress after the folder section has been written.
        /// </summary>
        public void SetExportMode(HTMLExportMode e)
        {
            htmlExportMode = e;
        }

        /// <summary>
        /// Maps a rights mask and apply scope to one of four labels. The labels are used as CSS
        /// class names on permission cells, not as display text. Checks run from strongest to
        /// weakest and the first match wins. For example, a mask that resolves with both Full and
        /// Read set yields "Read-Write-Execute", and one with only ExecuteOnly set yields
        /// "Execute".
        /// </summary>
        private static string GetShareEnumString(FileSystemRights fileSystemRights, ApplyScope applyScope)
        {
            AccessMaskResolver.AccessResult flags = AccessMaskResolver.Resolve(fileSystemRights, applyScope);

            if (flags.Full)
            {
                return "Read-Write-Execute";
            }

            // Write and WriteWithoutExecute share a label, so a mask that resolves only to
            // WriteWithoutExecute is still classed "Read-Write".
            if (flags.Write || flags.WriteWithoutExecute)
            {
                return "Read-Write";
            }

            if (flags.Read)
            {
                return "Read";
            }

            // Execute-type flags are checked only after Read. A mask resolving to both Read and
            // ReadAndExecute is therefore classed "Read", not "Execute".
            if (flags.ReadAndExecute || flags.WriteAndExecute || flags.ExecuteOnly)
            {
                return "Execute";
            }

            // Reached when none of the checked flags is set, so a mask that resolves to nothing
            // still gets the "Read" class rather than an empty class attribute.
            return "Read";
        }

        /// <summary>
        /// Replaces every token in TemplateTokens in table order, writing the result back through
        /// the ref parameter so the caller's line variable holds the new text. string.Replace swaps
        /// every occurrence, so a line with the date token twice gets both replaced.
        /// </summary>
        private static void ReplaceGlobalValues(ref string lineOfHtml)
        {
            for (int i = 0; i < TemplateTokens.GetLength(0); i++)
            {
                // The Contains test only avoids building a new string for the many template lines
                // that carry no token. The output would be the same without it.
                if (lineOfHtml.Contains(TemplateTokens[i, 0]))
                {
                    lineOfHtml = lineOfHtml.Replace(TemplateTokens[i, 0], TemplateTokens[i, 1]);
                }
            }
        }

        /// <summary>
        /// Runs the whole export in order: check the templates, refresh the date token, create the
        /// output file, stream the header, write the body to a temp file and copy its bytes in,
        /// delete the temp file, then stream the footer. Any exception before File.Create leaves no
        /// output file behind.
        /// </summary>
        public override void ExportReport(ReportOptions settings)
        {
            // Both templates are expected in the application's template directory, under the fixed
            // names in GlobalStrings.
            string templateDirectoryName = PathHelper.GetAppTemplatePath();

            string htmlHeaderFileFullPath = Path.Combine(templateDirectoryName, GlobalStrings.HtmlHeaderFileName);
            string htmlFooterFileFullPath = Path.Combine(templateDirectoryName, GlobalStrings.HtmlFooterFileName);

            // Runs before the output file is created, so a missing or oversized template throws
            // without truncating an existing report at the output path.
            ValidateAppFiles(htmlHeaderFileFullPath, htmlFooterFileFullPath);
            // Overwrites the date replacement in the shared static table. Header and footer then
            // show when this export started rather than when the class was first loaded. It must
            // run before the header is streamed, because the token is replaced as each line is
            // copied.
            TemplateTokens[0, 1] = DateTime.Now.ToString(CultureInfo.CurrentCulture);

            // File.Create truncates an existing file at this path. Using declarations dispose in
            // reverse order, so the StreamWriter below is flushed and disposed before this file
            // stream closes.
            using var outputFileStream = File.Create(settings.OutputFilePath());
            // Compression is only attempted, through the open handle, when the global setting asks
            // for it. How a failure is reported is left to NtfsHelper.
            if (GlobalSettings.Instance.EnableNtfsCompression)
            {
                NtfsHelper.TryEnableCompression(outputFileStream.SafeFileHandle);
            }

            // All header and footer text goes through this writer. The body bytes bypass it and go
            // to its BaseStream.
            using var outputStreamWriter = new StreamWriter(outputFileStream);

            // Copy over the header HTML for the output HTML. The header has a bunch of styling for the page, etc.
            StreamHtmlContent(htmlHeaderFileFullPath, outputStreamWriter);

            // Fixed file name in the system temp directory, so every export writes, reads and then
            // deletes the same path.
            string intermediateXmlFilePath = Path.Combine(Path.GetTempPath(), "HtmlExportIntermediate.xml");

            try
            {
                // The body is written in full, and its file closed by the XmlWriter through
                // CloseOutput, before the file is reopened for reading on the next line.
                this.WriteIntermediateXmlFile(settings, intermediateXmlFilePath);

                using var temporaryFileStream = File.OpenRead(intermediateXmlFilePath);

                // Copies the body's raw bytes straight into the underlying file stream, skipping
                // the StreamWriter's buffer. The order is only correct because StreamHtmlContent
                // flushed the header just before; without that flush, buffered header text would
                // end up after the body in the file.
                temporaryFileStream.CopyTo(outputStreamWriter.BaseStream);
                // No text has gone through the writer since the header flush, so this leaves its
                // buffer empty before the footer lines are written through it.
                outputStreamWriter.Flush();
            }
            finally
            {
                // Runs whether or not the body was written. Errors from the delete are ignored so
                // they cannot replace an exception thrown in the try block. Any file left behind
                // is overwritten by the next export, since the path is fixed and opened with
                // FileMode.Create.
                LanguageUtils.IgnoreErrors(() => PathCommon.DeleteFilePathLong(intermediateXmlFilePath, true));
            }

            // Copy over the footer HTML for the output HTML to finish it off.
            StreamHtmlContentWithTrim(htmlFooterFileFullPath, outputStreamWriter);
        }

        /// <summary>
        /// Copies the footer template into the output with the same rules as StreamHtmlContent:
        /// zero-length lines are dropped, tokens replaced, and surrounding whitespace trimmed. For
        /// example, "   &lt;p&gt;{!!!{AppNameTokenReplaceMe}!!!}&lt;/p&gt;  " is written as
        /// "&lt;p&gt;", the application name, and "&lt;/p&gt;" on one line.
        /// </summary>
        private static void StreamHtmlContentWithTrim(string sourceFileName, TextWriter outputTextWriter)
        {
            using var inputStreamReader = new StreamReader(sourceFileName);

            string? inputLine;

            while ((inputLine = inputStreamReader.ReadLine()) != null)
            {
                // Only truly empty lines are skipped. A line of spaces passes this check and is
                // written as an empty line after Trim.
                if (inputLine.Length > 0)
                {
                    // Tokens are replaced before trimming, so a replacement value that starts or
                    // ends with whitespace at a line edge loses that whitespace.
                    ReplaceGlobalValues(ref inputLine);
                    outputTextWriter.WriteLine(inputLine.Trim());
                }
            }

            // Flushes so the footer reaches the file stream before ExportReport returns and the
            // using declarations dispose the writer and stream.
            outputTextWriter.Flush();
        }

        /// <summary>
        /// Copies the header template line by line with the same drop, replace and trim steps as
        /// the footer. WriteLine ends each line with the writer's newline, so the template's own
        /// line endings are not kept.
        /// </summary>
        private static void StreamHtmlContent(string templateHtmlFile, TextWriter outStreamWriter)
        {
            using var inStreamReader = new StreamReader(templateHtmlFile);
            {
                string? inLineOfHtml;

                while ((inLineOfHtml = inStreamReader.ReadLine()) != null)
                {
                    // A zero-length line is dropped, but a whitespace-only line still produces an
                    // empty output line once trimmed.
                    if (inLineOfHtml.Length > 0)
                    {
                        ReplaceGlobalValues(ref inLineOfHtml);
                        outStreamWriter.WriteLine(inLineOfHtml.Trim());
                    }
                }

                // This flush is what lets ExportReport copy body bytes straight to the base stream
                // after the header without the two getting out of order.
                outStreamWriter.Flush();
            }
        }

        /// <summary>
        /// Writes the report body as an HTML fragment into a temp file. Sections follow a fixed
        /// order, each enabled by its ReportOptions flag and skipped once the export is cancelled.
        /// The contents menu comes right after the global metadata, so its links point forward to
        /// anchors written later.
        /// </summary>
        private void WriteIntermediateXmlFile(ReportOptions settings, string intermediateOutputXmlFile)
        {
            // FileMode.Create truncates a leftover file from an earlier run. FileShare.None stops
            // other handles from opening it while it is written.
            using var outputFileStream = new FileStream(intermediateOutputXmlFile, FileMode.Create, FileAccess.Write, FileShare.None);
            
            if (GlobalSettings.Instance.EnableNtfsCompression)
            {
                NtfsHelper.TryEnableCompression(outputFileStream.SafeFileHandle);
            }

            // The output is an HTML fragment rather than an XML document. There is no declaration,
            // because it would land in the middle of the page. ConformanceLevel.Auto allows
            // several top-level elements. CheckCharacters false means characters invalid in XML
            // are written through instead of throwing. Indent is off, so no whitespace is added
            // between elements.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
            {
                Indent = false,
                OmitXmlDeclaration = true,
                CheckCharacters = false,
                ConformanceLevel = ConformanceLevel.Auto,
                CloseOutput = true,
            };
            
            // Disposing this writer flushes it and, because CloseOutput is set, also closes
            // outputFileStream. ExportReport depends on this before reopening the file to read it.
            using (XmlWriter reportXmlWriter = XmlWriter.Create(outputFileStream, xmlWriterSettings))
            {
                // Always written first, before the menu, whatever sections are selected.
                this.WriteGlobalMetaData(reportXmlWriter);

                // The menu builds its entries from its own array in WriteMenu, so reordering the
                // blocks below does not reorder the menu entries.
                WriteMenu(reportXmlWriter, settings);

                // Cancellation is checked before each section starts. A section already running
                // also checks inside its row loops, so a cancelled export ends with closed but
                // partial tables.
                if (settings.IncludeFolderData && !IsCancelledTopLevel())
                {
                    // The last argument becomes principalsRecursiveLookup. In tree mode it decides
                    // whether group-member entries are nested under their group, and in grid mode
                    // it is passed to SortedFolderPermissionsData.
                    this.WriteFolderPermissionsDataAsHtml(settings.FolderPermissionsColumns, reportXmlWriter, settings.IncludePrincipalsReport, settings.PrincipalsIncludeFilter(), settings.IncludePermissionsTableGroupMembers);
                }

                if (settings.IncludeFilePermissionsData && !IsCancelledTopLevel())
                {
                    // The two flags decide whether each file row gets a diff sub-table, an
                    // over-exposed sub-table, both, or neither.
                    this.WriteFilePermissionsDataAsHtml(settings.FilePermissionsColumns, settings.IncludeFilePermissionsDiffData, settings.IncludeOverexposedFilePermissions, reportXmlWriter);
                }

                if (settings.IncludeOwnerData && !IsCancelledTopLevel())
                {
                    this.WriteOwnerDataAsHtml(settings.OwnerReportColumns, reportXmlWriter);
                }

                if (settings.IncludeSharePermissionsData && !IsCancelledTopLevel())
                {
                    this.WriteSharePermissionsDataAsHtml(settings.SharePermissionsColumns, reportXmlWriter);
                }

                if (settings.IncludePrincipalsReport && !IsCancelledTopLevel())
                {
                    // The whole settings object is passed because the principal tables read
                    // several of its flags and its include filter.
                    this.WritePrincipalsDataAsHtml(reportXmlWriter, settings);
                }

                if (settings.IncludeEventLogData && !IsCancelledTopLevel())
                {
                    this.WriteEventLogDataAsHtml(reportXmlWriter);
                }

                // Export details have no option of their own. They are written whenever the export
                // was not cancelled, and the menu links to them only when it lists more than one
                // section.
                if (!IsCancelledTopLevel())
                {
                    this.WriteExportDetailsDataAsHtml(reportXmlWriter, settings);
                }
            }
        }

        /// <summary>
        /// Checks that both templates exist, then that neither is larger than 1 &lt;&lt; 20 bytes,
        /// which is 1,048,576 bytes. Existence is checked for both files before either size, so a
        /// missing footer is reported ahead of an oversized header.
        /// </summary>
        private static void ValidateAppFiles(string htmlHeaderFileFullPath, string htmlFooterFileFullPath)
        {
            if (!PathCommon.GetFileExistsLong(htmlHeaderFileFullPath))
            {
                throw new FileNotFoundException("HTML header template file not found, unable to write Html results.", htmlHeaderFileFullPath);
            }

            if (!PathCommon.GetFileExistsLong(htmlFooterFileFullPath))
            {
                throw new FileNotFoundException("HTML footer template file not found, unable to write Html results.", htmlFooterFileFullPath);
            }

            // FileInfo.Length is in bytes. A header of exactly 1,048,576 bytes passes, and one
            // byte more throws.
            if (new FileInfo(htmlHeaderFileFullPath).Length > (1 << 20))
            {
                throw new Exception($"Unable to write Html results because the Html header template components are larger than {1 << 20} bytes. Usually means something is very wrong with the template files.");
            }

            if (new FileInfo(htmlFooterFileFullPath).Length > (1 << 20))
            {
                throw new Exception($"Unable to write Html results because the Html footer template components are larger than {1 << 20} bytes. Usually means something is very wrong with the template files.");
            }
        }

        /// <summary>
        /// Writes the event log as one table with four columns. Rows come from the logger's shared
        /// entry list, oldest first, or a single no-items row when the list is empty.
        /// </summary>
        private void WriteEventLogDataAsHtml(XmlWriter writer)
        {
            // The anchor span comes before the heading so menu links with "#" plus
            // EventLogSectionId land at the start of this section.
            WriteMenuButton(writer, EventLogSectionId);

            writer.WriteElementString("h2", "Event Log");
            writer.WriteStartElement("table");

            // Column headers
            writer.WriteStartElement("tr");
            writer.WriteElementString("th", "Date & Time");
            writer.WriteElementString("th", "Severity");
            writer.WriteElementString("th", "Message");
            writer.WriteElementString("th", "Related Path");
            writer.WriteEndElement(); // </tr>

            // The colspan of 4 below matches the four header cells above and must change if a
            // column is added.
            if (Logger.Instance.LogEntries.Count == 0)
            {
                writer.WriteStartElement("tr");
                writer.WriteStartElement("td");    // <td colspan="4">
                writer.WriteAttributeString("colspan", "4");
                writer.WriteString(GlobalStrings.NoItemsText);
                writer.WriteEndElement();          // </td>
                writer.WriteEndElement();          // </tr>
            }
            else
            {
                // Rows
                foreach (var logEntry in Logger.Instance.LogEntries.OrderBy(logEntry => logEntry.DateTime))
                {
                    // break rather than return, so the closing table element after the loop still
                    // runs and the fragment stays well formed.
                    if (IsCancelledTopLevel())
                    {
                        break;
                    }

                    writer.WriteStartElement("tr");
                    // Fixed, culture-independent format with milliseconds, for example 2-digit
                    // month and day and a time like 13:05:09.042, so entries within the same
                    // second stay distinguishable.
                    writer.WriteElementString("td", logEntry.DateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    writer.WriteElementString("td", logEntry.SeverityString);
                    writer.WriteElementString("td", logEntry.Message);
                    writer.WriteElementString("td", logEntry.RelatedPath);
                    writer.WriteEndElement(); // </tr>
                }
            }

            writer.WriteEndElement(); // </table>
        }

        /// <summary>
        /// Writes a contents list of span links, one for each selected section, followed by links
        /// to the export detail sections. Nothing is written when one or no section is selected.
        /// </summary>
        private static void WriteMenu(XmlWriter xmlWriter, ReportOptions settings)
        {
            (string menuLabel, string menuContainerId, bool show)[] menuLabelDataItems = new (string menuLabel, string menuContainerId, bool show)[]
            {
                ("Folder Permissions", FolderPermissionsSectionId, settings.IncludeFolderData),
                ("File Permissions", FilePermissionsSectionId, settings.IncludeFilePermissionsData),
                ("Owner Report", OwnerReportSectionId, settings.IncludeOwnerData),
                ("Share Permissions", SharePermissionsSectionId, settings.IncludeSharePermissionsData),
                ("Security Principals", PrincipalsSectionId, settings.IncludePrincipalsReport),
                ("Event Log", EventLogSectionId, settings.IncludeEventLogData),
            };

            // Counts only the six section flags. Export detail sections do not count toward the
            // threshold.
            int numberOfExportsSelected = menuLabelDataItems.Count(sc => sc.show);

            // With a single section the menu would have nothing to jump between, so it is omitted.
            // Its export detail links are omitted too.
            if (numberOfExportsSelected > 1)
            {
                xmlWriter.WriteElementString("h2", "Contents");

                bool firstMenuItemBeingWritten = true;

                foreach (var (menuLabel, menuContainerId, show) in menuLabelDataItems.Where(sc => sc.show))
                {
                    // An empty paragraph goes between entries but not before the first, so the
                    // entries are spaced apart without a gap under the heading.
                    if (!firstMenuItemBeingWritten)
                    {
                        xmlWriter.WriteElementString("p", string.Empty);
                    }

                    xmlWriter.WriteStartElement("span");
                    // The "#" plus id matches the id attribute that WriteMenuButton writes on the
                    // section's anchor span.
                    xmlWriter.WriteAttributeString("data-item", "#" + menuContainerId);
                    xmlWriter.WriteString(menuLabel);
                    xmlWriter.WriteEndElement(); // </span>

                    firstMenuItemBeingWritten = false;
                }

                // Export details are fetched here for the links and fetched again in
                // WriteExportDetailsDataAsHtml for the sections themselves, so both calls must
                // return the same sections for the links to resolve.
                List<ReportSection> exportSections = ReportEntries.GetExportDetails(settings);

                if (exportSections.Count > 0)
                {
                    // Two empty paragraphs separate the section links from the export detail
                    // links.
                    xmlWriter.WriteElementString("p", string.Empty);
                    xmlWriter.WriteElementString("p", string.Empty);
                    xmlWriter.WriteElementString("em", "Export Details");

                    foreach (ReportSection exportSection in exportSections)
                    {
                        xmlWriter.WriteElementString("p", string.Empty);
                        xmlWriter.WriteStartElement("span");
                        // Links to the anchor that WriteExportSection writes with the same
                        // ContainerId.
                        xmlWriter.WriteAttributeString("data-item", "#" + exportSection.ContainerId());
                        xmlWriter.WriteString(exportSection.Title());
                        xmlWriter.WriteEndElement(); // </span>
                    }
                }
            }
        }

        /// <summary>
        /// Writes a paragraph with the included and excluded folder paths from the current project
        /// and the initially selected node path. Each value is an em element with empty paragraphs
        /// between them for spacing.
        /// </summary>
        private void WriteGlobalMetaData(XmlWriter writer)
        {
            writer.WriteStartElement("p");
            writer.WriteAttributeString("class", "div");

            writer.WriteElementString("em", "Included Folder Paths: " + Project.Instance.FolderPathsString);
            writer.WriteElementString("p", string.Empty); // Add some line spacing

            writer.WriteElementString("em", "Excluded Folder Paths: " + Project.Instance.ExcludedFolderPathsString);
            writer.WriteElementString("p", string.Empty); // Add some line spacing

            // Read from the intermediate report data rather than the project, unlike the two path
            // lists above.
            writer.WriteElementString("em", "Initially selected node: " + IntermediateFileData().EndInitiallySelectedNodePath());

            writer.WriteEndElement();
        }


        /// <summary>
        /// Writes the security principals section: a summary table of principals within the include
        /// filter, then a detail block for each one. Both passes walk the same sorted list and
        /// apply the same filter.
        /// </summary>
        private void WritePrincipalsDataAsHtml(XmlWriter writer, ReportOptions exportSettings)
        {
            WriteMenuButton(writer, PrincipalsSectionId);

            writer.WriteElementString("h2", "Security Principals");

            // Materialized once so it can be counted and then walked twice, once for the summary
            // and once for the details.
            var securityPrincipals = PrincipalsHelper.SortedPrincipalsWithinScope().ToList();

            // With no principals the section shows only a no-items heading, and neither the
            // summary table nor any detail block is written.
            if (securityPrincipals.Count == 0)
            {
                writer.WriteStartElement("h2");
                writer.WriteString(GlobalStrings.NoItemsText);
                writer.WriteEndElement(); // </h2>
                return;
            }
            
            WriteSubHeaderSectionSecurityPrincipals(writer, securityPrincipals, exportSettings);

            foreach (var securityId in securityPrincipals)
            {
                if (IsCancelledTopLevel())
                {
                    // Returns without closing anything, because each detail block is complete
                    // before the next check runs.
                    return;
                }

                // Principals outside the include filter are skipped here just as in the summary
                // table, so every summary row has a matching detail block.
                if (!PrincipalsHelper.IsPrincipalWithinScope(securityId, exportSettings.PrincipalsIncludeFilter()))
                {
                    continue;
                }

                WriteSecurityPrincipalDetails(writer, securityId, exportSettings);
            }
        }

        // Header section that describes each data column
        private void WriteSubHeaderSectionSecurityPrincipals(XmlWriter writer, IList<SecurityPrincipalDetails> securityPrincipals, ReportOptions exportSettings)
        {
            // Second heading under the section title, naming the principal kinds the table covers.
            writer.WriteElementString("h2", "Security Principals (Users, Groups, and Computers)");

            writer.WriteStartElement("table");

            // Column headers
            string[] headerNames = exportSettings.IncludePrincipalDetails ? PrincipalsHelper.ExportHeadersWithDetails : PrincipalsHelper.ExportHeadersWithoutDetails;

            // The header row uses the same IncludePrincipalDetails flag as the row values below,
            // so header and data column counts stay in step.
            writer.WriteStartElement("tr");

            foreach (string headerName in headerNames)
            {
                writer.WriteElementString("th", headerName);
            }

            writer.WriteEndElement(); // </tr>

            // Stops on cancellation with break so the table is still closed after the loop.
            foreach (var securityId in securityPrincipals)
            {
                if (IsCancelledTopLevel())
                {
                    break;
                }

                if (PrincipalsHelper.IsPrincipalWithinScope(securityId, exportSettings.PrincipalsIncludeFilter()))
                {
                    // Each value array must line up with the header array chosen above. Detailed
                    // rows pair with ExportHeadersWithDetails, simple rows with
                    // ExportHeadersWithoutDetails.
                    string[] rowValues = exportSettings.IncludePrincipalDetails ? PrincipalsHelper.GetSecurityPrincipalDetails(securityId, exportSettings.PrincipalsAdvancedSortBy()) : PrincipalsHelper.GetSecurityPrincipalDetailsSimple(securityId, exportSettings.PrincipalsAdvancedSortBy());
                    writer.WriteStartElement("tr");

                    foreach (string rowValue in rowValues)
                    {
                        writer.WriteElementString("td", rowValue);
                    }

                    writer.WriteEndElement(); // </tr>
                }
            }

            writer.WriteEndElement(); // </table>
        }

        // For each principal in the list, show an html element "heading" followed by its group membership,
        // memberOf and statistics tables as selected in the export settings.
        private void WriteSecurityPrincipalDetails(XmlWriter writer, SecurityPrincipalDetails securityId, ReportOptions exportSettings)
        {
            // Extra row count shown in a group's heading. It is computed for every principal but
            // only appears in the text for groups.
            int count = PrincipalsHelper.DetermineMaxCountRowsOfLinkedTableData(securityId, exportSettings.PrincipalsAdvancedSortBy());

            string typeString;

            // For a non-group the heading reads, for example, "NAME - User Properties built-in to
            // Windows". A group with a count of 12 adds ", plus calculated data of 12 additional
            // rows".
            if (!securityId.IsGroup)
            {
                typeString = " - " + securityId.TypeString + " Properties built-in to Windows";
            }
            else
            {
                typeString = " - " + securityId.TypeString + " Properties built-in to Windows, plus calculated data of " + count + " additional rows";
            }

            // Write the heading for the principal's tables.
            writer.WriteStartElement("h2");
            // The account name becomes the heading id, which is the target of the "#" plus
            // AccountName data-item links written in the folder permission sections.
            writer.WriteAttributeString("id", securityId.AccountName);
            // Principal headings start with data-expanded set to false, while section anchors from
            // WriteMenuButton use true.
            writer.WriteAttributeString("data-expanded", "false");
            writer.WriteString(securityId.AccountName + typeString);
            writer.WriteEndElement();

            // The members table is written only for groups that have members and only when group
            // members are requested.
            if (exportSettings.IncludeGroupMembers && securityId.IsGroup && securityId.HasGroupMembers)
            {
                WriteInnerTableGroupMembersOrMemberOf(writer, securityId, exportSettings.PrincipalsAdvancedSortBy());
            }

            // Written only when the principal belongs to a group, which is why
            // WriteInnerTableMemberOf has no empty-table placeholder.
            if (exportSettings.IncludeMemberOf && securityId.HasMemberOf)
            {
                WriteInnerTableMemberOf(writer, securityId);
            }

            // The statistics table can still be skipped inside WriteInnerTablePrincipalStatistics
            // when there is no data.
            if (exportSettings.IncludePrincipalStatistics)
            {
                WriteInnerTablePrincipalStatistics(writer, securityId);
            }
        }

        // Write the (group) members table for a security principal.
        private void WriteInnerTableGroupMembersOrMemberOf(XmlWriter writer, SecurityPrincipalDetails securityId, bool advancedSortBy)
        {
            // Heading and table for a group's members, sorted by PrincipalsHelper according to the
            // advanced sort flag.
            writer.WriteElementString("h3", "Group Membership");
            writer.WriteStartElement("table");

            writer.WriteStartElement("tr");

            string[] headerValues = PrincipalsHelper.GroupMembershipColumnHeaderNames;

            foreach (string headerValue in headerValues)
            {
                writer.WriteElementString("th", headerValue);
            }

            writer.WriteEndElement();

            // Sorting and the choice of sort key are left to PrincipalsHelper.
            var sortedGroupMembers = PrincipalsHelper.GetGroupsForPrincipalSorted(securityId, advancedSortBy);

            // Records whether any member row was written, so an empty group, or cancellation
            // before the first row, gets a placeholder row instead of a header-only table.
            var wasLastRowWritten = false;

            foreach (var groupMember in sortedGroupMembers)
            {
                if (IsCancelledTopLevel())
                {
                    break;
                }

                // Set before the row is written, so one row written means no placeholder.
                wasLastRowWritten = true;

                string[] rowValues = PrincipalsHelper.GetRowValuesForGroupMembershipReport(groupMember);

                writer.WriteStartElement("tr");

                foreach (string rowValue in rowValues)
                {
                    writer.WriteElementString("td", rowValue);
                }

                writer.WriteEndElement(); // </tr>
            }

            if (!wasLastRowWritten)
            {
                writer.WriteStartElement("tr");

                writer.WriteStartElement("td");
                // The span equals the number of header cells, so the placeholder stretches across
                // the whole table.
                writer.WriteAttributeString("colspan", PrincipalsHelper.GroupMembershipColumnHeaderNames.Length.ToString());
                writer.WriteString(GlobalStrings.NoItemsText);
                writer.WriteEndElement(); // </td>

                writer.WriteEndElement(); // </tr>
            }

            writer.WriteEndElement(); // </table>
        }

        /// <summary>
        /// Writes the groups this principal belongs to, ordered by account name. The caller only
        /// calls it when HasMemberOf is true.
        /// </summary>
        private void WriteInnerTableMemberOf(XmlWriter writer, SecurityPrincipalDetails securityId)
        {
            writer.WriteElementString("h3", "Member of (Groups)");
            writer.WriteStartElement("table");

            writer.WriteStartElement("tr");

            string[] headerValues = PrincipalsHelper.MemberOfColumnHeaderNames;

            foreach (string headerValue in headerValues)
            {
                writer.WriteElementString("th", headerValue);
            }

            writer.WriteEndElement(); // </tr>

            // Sorted by AccountName on each call. Cancellation stops the rows with break, so the
            // table is still closed below.
            foreach (SecurityPrincipalDetails memberOf in securityId.MemberOf.OrderBy(op => op.AccountName))
            {
                if (IsCancelledTopLevel())
                {
                    break;
                }

                string[] rowValues = PrincipalsHelper.GetRowValuesForMemberOfReport(memberOf);
                writer.WriteStartElement("tr");

                foreach (string rowValue in rowValues)
                {
                    writer.WriteElementString("td", rowValue);
                }

                writer.WriteEndElement(); // </tr>
            }

            writer.WriteEndElement(); // </table>
        }

        /// <summary>
        /// Writes a two-column table of statistic descriptions and counts. Nothing is written, not
        /// even the heading, when there are no statistics.
        /// </summary>
        private void WriteInnerTablePrincipalStatistics(XmlWriter writer, SecurityPrincipalDetails securityId)
        {
            List<GroupStatistic> statisticsDataItems = PrincipalsHelper.GetStatisticsData(securityId).ToList();

            // Returning before the heading means a principal with no statistics shows no empty
            // Permission Statistics block.
            if (statisticsDataItems.Count == 0)
            {
                return;
            }

            writer.WriteElementString("h3", "Permission Statistics");
            writer.WriteStartElement("table");

            writer.WriteStartElement("tr");

            string[] headerValues = PrincipalsHelper.PrincipalStatisticsColumnHeaderNames;

            foreach (string headerValue in headerValues)
            {
                writer.WriteElementString("th", headerValue);
            }

            writer.WriteEndElement(); // </tr>

            foreach (var statisticsItemData in statisticsDataItems)
            {
                writer.WriteStartElement("tr");

                writer.WriteElementString("td", statisticsItemData.Description);

                // Count.ToString uses the current culture, so the number formatting follows the
                // machine running the export.
                writer.WriteElementString("td", statisticsItemData.Count.ToString());

                writer.WriteEndElement(); // </tr>
            }

            writer.WriteEndElement(); // </table>
        }

        /// <summary>
        /// Writes each export detail section in the order GetExportDetails returns, stopping
        /// between sections on cancellation.
        /// </summary>
        private void WriteExportDetailsDataAsHtml(XmlWriter writer, ReportOptions settings)
        {
            foreach (ReportSection exportSection in ReportEntries.GetExportDetails(settings))
            {
                if (IsCancelledTopLevel())
                {
                    return;
                }

                WriteExportSection(writer, exportSection);
            }
        }

        /// <summary>
        /// Writes one export detail section: an anchor span, a title heading, and then for each
        /// block a heading and a table. Each table holds two-cell summary rows and
        /// header-plus-lines detail grids.
        /// </summary>
        private void WriteExportSection(XmlWriter writer, ReportSection exportSection)
        {
            // Anchor id matches the link that WriteMenu writes for this section from the same
            // ContainerId.
            WriteMenuButton(writer, exportSection.ContainerId());

            writer.WriteElementString("h2", exportSection.Title());

            foreach (ReportBlock exportBlock in exportSection.Blocks())
            {
                // Cancellation is checked only between blocks, and each block closes its own
                // table, so returning here leaves no table open.
                if (IsCancelledTopLevel())
                {
                    return;
                }

                writer.WriteElementString("h2", exportBlock.Heading()); // Second level heading.

                writer.WriteStartElement("table");          // Start table

                foreach (ReportRow exportItem in exportBlock.Rows())
                {
                    // Inside a switch in a foreach, continue moves to the next row and break only
                    // leaves the switch. Both reach the next row, because nothing follows the
                    // switch in the loop body.
                    switch (exportItem.Type)
                    {
                        // Summary rows are two-cell label and value rows with no header cells.
                        case ReportRowType.Summary:
                            writer.WriteStartElement("tr");
                            writer.WriteElementString("td", exportItem.Label);
                            writer.WriteElementString("td", exportItem.Value);
                            writer.WriteEndElement(); // </tr>
                            continue;

                        // SubHeader and Detail rows render the same way: a header row from
                        // ColumnHeaders, then one row per line.
                        case ReportRowType.SubHeader:
                        case ReportRowType.Detail:
                            // A row without DetailLines writes nothing at all, not even an empty
                            // row.
                            if (exportItem.DetailLines != null)
                            {
                                writer.WriteStartElement("tr");

                                foreach (string labelValue in exportItem.DetailLines.ColumnHeaders())
                                {
                                    writer.WriteElementString("th", labelValue);
                                }

                                writer.WriteEndElement(); // </tr>

                                foreach (List<string> rowItems in exportItem.DetailLines.Lines())
                                {
                                    writer.WriteStartElement("tr");

                                    foreach (string rowItem in rowItems)
                                    {
                                        writer.WriteElementString("td", rowItem);
                                    }

                                    writer.WriteEndElement(); // </tr>
                                }
                            }
                            break;

                        // Row types not listed above add nothing to the table.
                        default:
                            continue;
                    }      
                }

                // Every block gets its own table, closed here, even when all its rows were
                // skipped.
                writer.WriteEndElement(); // </table> End table
            }
        }

        /// <summary>
        /// Writes the file permissions table, sorted by full path, with the columns the user chose.
        /// A file row can be followed by full-width rows holding a diff sub-table and an
        /// over-exposed sub-table. When no row is written, a single placeholder row is written
        /// instead.
        /// </summary>
        private void WriteFilePermissionsDataAsHtml(IReadOnlyList<FilePermissionsColumn> filePermissionColumns, bool writeDiffData, bool writeOverExposedData, XmlWriter writer)
        {
            WriteMenuButton(writer, FilePermissionsSectionId);

            writer.WriteElementString("h2", "File Permissions");
            writer.WriteStartElement("table");

            // Column Headers
            WriteRowHeader(filePermissionColumns, writer);

            // Stays false if there are no files or cancellation happens before the first one, and
            // either case gets the placeholder row.
            bool filePermissionsDataRowsWritten = false;

            // Rows
            foreach (FileEntry fileData in IntermediateFileData().FilePermissionsListSorted().OrderBy(fileEntry => fileEntry.FullPath))
            {
                if (IsCancelledTopLevel())
                {
                    break;
                }

                // Set before the row is written, so even one written row suppresses the
                // placeholder.
                filePermissionsDataRowsWritten = true;

                writer.WriteStartElement("tr");

                // Marks the main row when at least one sub-table row will follow it, using the
                // same conditions as the two blocks below.
                if ((writeDiffData && fileData.HasDiffPermissions) ||
                    (writeOverExposedData && fileData.HasOverExposedEntries))
                {
                    writer.WriteAttributeString("class", "has-sub-table");
                }

                // Cells follow the user's column order, matching the header row from
                // WriteRowHeader.
                foreach (var column in filePermissionColumns)
                {
                    string cellData;

                    switch (column.FilePermissionsColumnOption)
                    {
                        case FilePermissionsColumnEnum.Name:
                            cellData = fileData.Name;
                            break;

                        case FilePermissionsColumnEnum.IsInherited:
                            // Booleans are written through bool.ToString, so they appear as True
                            // or False.
                            cellData = fileData.IsInherited.ToString();
                            break;

                        case FilePermissionsColumnEnum.IsOverexposed:
                            cellData = fileData.IsOverExposed.ToString();
                            break;

                        case FilePermissionsColumnEnum.Owner:
                            cellData = fileData.Owner;
                            break;

                        case FilePermissionsColumnEnum.Modified:
                            cellData = fileData.Modified.ToString();
                            break;

                        case FilePermissionsColumnEnum.Reason:
                            cellData = fileData.ReasonString;
                            break;

                        case FilePermissionsColumnEnum.Folder:
                            cellData = fileData.FolderPath;
                            break;

                        // A column option with no case here throws InvalidEnumArgumentException,
                        // ending the whole export. Any new file column needs a case added.
                        default:
                            throw new InvalidEnumArgumentException();
                    }

                    writer.WriteElementString("td", cellData);
                }

                writer.WriteEndElement(); // </tr>

                // The sub-table sits in a row of its own, directly after the file row it belongs
                // to.
                if (writeDiffData && fileData.HasDiffPermissions)
                {
                    // The data model has a parent row which then contains a sub-table of data.
                    writer.WriteStartElement("tr");
                    writer.WriteStartElement("td");
                    writer.WriteAttributeString("class", "sub-table-cell");
                    // Spans every column of the main table, so the nested table can use the full
                    // width.
                    writer.WriteAttributeString("colspan", filePermissionColumns.Count.ToString());  // Set the cell to span across all columns of parent table's cells for this row.

                    // Start the first sub-table
                    writer.WriteStartElement("table");
                    writer.WriteAttributeString("class", "sub-table");

                    // Write the column headers of the first sub-table of data within the main table's row.
                    writer.WriteStartElement("tr");
                    // The header lists every diff column by its enum description, without a
                    // leading slash.
                    foreach (var fileOverExposedColumn in AllFileDiffColumns)
                    {
                        writer.WriteElementString("th", EnumHelper.GetEnumDescription(fileOverExposedColumn, false)); // Do not prefix the column headers with a forward slash.
                    }
                    writer.WriteEndElement(); // </tr>

                    // Write the rows of data within the first sub-table of data within the main table's row.
                    if (fileData.FilePermissionsDiffs != null)
                    {
                        // With FilePermissionsDiffs null the sub-table has only its header row.
                        for (int row = 0; row < fileData.FilePermissionsDiffs.Count; row++)
                        {
                            var permissionsDiff = fileData.FilePermissionsDiffs[row];
                            writer.WriteStartElement("tr");

                            foreach (var column in AllFileDiffColumns)
                            {
                                string cellData;

                                // One case per diff column. An enum value with no case throws,
                                // ending the export.
                                switch (column)
                                {
                                    case FilePermissionsDiffColumnEnum.Difference:
                                        cellData = permissionsDiff.ReasonString;
                                        break;
                                    case FilePermissionsDiffColumnEnum.Account:
                                        cellData = permissionsDiff.AccountName;
                                        break;
                                    case FilePermissionsDiffColumnEnum.Type:
                                        cellData = permissionsDiff.AllowDenyString;
                                        break;
                                    case FilePermissionsDiffColumnEnum.Inherited:
                                        cellData = permissionsDiff.IsInherited.ToString();
                                        break;
                                    case FilePermissionsDiffColumnEnum.Access:
                                        cellData = permissionsDiff.BasicPermissionDescription;
                                        break;
                                    case FilePermissionsDiffColumnEnum.Scope:
                                        cellData = permissionsDiff.ScopeString;
                                        break;
                                    default:
                                        throw new InvalidEnumArgumentException();
                                }

                                writer.WriteElementString("td", cellData);
                            }
                            writer.WriteEndElement(); // </tr>
                        }
                    }

                    // Close the first sub-table
                    writer.WriteEndElement(); // </table>

                    writer.WriteEndElement(); // </td>
                    writer.WriteEndElement(); // </tr>
                }

                // Written after the diff sub-table, so a file with both gets two full-width rows
                // in this order.
                if (writeOverExposedData && fileData.HasOverExposedEntries)
                {
                    // The data model has a parent row which then contains a sub-table of data.
                    writer.WriteStartElement("tr");
                    writer.WriteStartElement("td");
                    writer.WriteAttributeString("class", "sub-table-cell");
                    // Same full-width span as the diff sub-table row.
                    writer.WriteAttributeString("colspan", filePermissionColumns.Count.ToString());  // Set the cell to span across all columns of parent table's cells for this row.

                    // Start the second sub-table
                    writer.WriteStartElement("table");
                    writer.WriteAttributeString("class", "sub-table");

                    // Write the column headers of the second sub-table of data within the main table's row.
                    writer.WriteStartElement("tr");
                    // The header lists every over-exposed column by its enum description.
                    foreach (var fileOverExposedColumn in AllFileOverExposedColumns)
                    {
                        writer.WriteElementString("th", EnumHelper.GetEnumDescription(fileOverExposedColumn, false)); // Do not prefix the column headers with a forward slash.
                    }
                    writer.WriteEndElement(); // </tr>

                    // Write the rows of data within the second sub-table of data within the main table's row.
                    if (fileData.OverExposedEntries != null)
                    {
                        // With OverExposedEntries null the sub-table has only its header row.
                        for (int row = 0; row < fileData.OverExposedEntries.Count; row++)
                        {
                            FileOverExposedEntry overExposedEntry = fileData.OverExposedEntries[row];
                            writer.WriteStartElement("tr");

                            foreach (var column in AllFileOverExposedColumns)
                            {
                                string cellData;

                                // One case per over-exposed column. An enum value with no case
                                // throws, ending the export.
                                switch (column)
                                {
                                    case FileOverExposedColumnEnum.Account:
                                        cellData = overExposedEntry.AccountName;
                                        break;
                                    case FileOverExposedColumnEnum.Threshold:
                                        cellData = overExposedEntry.ThresholdDescription;
                                        break;
                                    case FileOverExposedColumnEnum.GrantedAccess:
                                        cellData = overExposedEntry.BasicPermissionDescription;
                                        break;
                                    case FileOverExposedColumnEnum.Type:
                                        cellData = overExposedEntry.AllowDenyString;
                                        break;
                                    case FileOverExposedColumnEnum.Scope:
                                        cellData = overExposedEntry.ScopeString;
                                        break;
                                    case FileOverExposedColumnEnum.Inherited:
                                        cellData = overExposedEntry.IsInherited.ToString();
                                        break;
                                    default:
                                        throw new InvalidEnumArgumentException();
                                }

                                writer.WriteElementString("td", cellData);
                            }
                            
                            writer.WriteEndElement(); // </tr>
                        }
                    }

                    // Close the second sub-table
                    writer.WriteEndElement(); // </table>
                    
                    writer.WriteEndElement(); // </td>
                    writer.WriteEndElement(); // </tr>
                }
            }

            // The placeholder spans all selected columns, matching the header row.
            if (!filePermissionsDataRowsWritten)
            {
                WriteRowDataNoItems(filePermissionColumns, writer);
            }

            // Closes the file permissions table.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one header row with each column's ColumnDescription in list order. Because
        /// IReadOnlyList is covariant, it accepts any list of a ColumnBase subtype.
        /// </summary>
        private static void WriteRowHeader(IReadOnlyList<ColumnBase> columns, XmlWriter writer)
        {
            writer.WriteStartElement("tr");

            for (int i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                writer.WriteElementString("th", column.ColumnDescription);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one row with a single cell spanning all columns and the no-items text. It takes
        /// any read-only collection of columns because it needs only the count.
        /// </summary>
        private static void WriteRowDataNoItems(IReadOnlyCollection<ColumnBase> columns, XmlWriter writer)
        {
            writer.WriteStartElement("tr");
            writer.WriteStartElement("td");
            writer.WriteAttributeString("colspan", columns.Count.ToString());
            writer.WriteString(GlobalStrings.NoItemsText);
            writer.WriteEndElement(); // </td>

            writer.WriteEndElement(); // </tr>
        }

        /// <summary>
        /// Writes the owner report. Each owner, ordered by name, gets a label row across the full
        /// width, then one row per file type with the largest total size first. When there are no
        /// owners, a single placeholder row is written.
        /// </summary>
        private void WriteOwnerDataAsHtml(IReadOnlyList<OwnerReportColumn> ownerReportColumns, XmlWriter writer)
        {
            WriteMenuButton(writer, OwnerReportSectionId);

            writer.WriteElementString("h2", "Owner Report");
            writer.WriteStartElement("table");

            WriteRowHeader(ownerReportColumns, writer);

            // OwnerDataForAllOwners is called here for the count and again below for the rows.
            if (IntermediateFileData().OwnerDataForAllOwners().Count == 0)
            {
                WriteRowDataNoItems(ownerReportColumns, writer);
            }
            else
            {
                foreach (OwnerData ownerData in IntermediateFileData().OwnerDataForAllOwners().OrderBy(ownerData => ownerData.Name))
                {
                    if (IsCancelledTopLevel())
                    {
                        break;
                    }

                    writer.WriteStartElement("tr");

                    // The label row spans every selected column and is marked with the owner-label
                    // class.
                    writer.WriteStartElement("td");
                    writer.WriteAttributeString("colspan", ownerReportColumns.Count.ToString());
                    writer.WriteAttributeString("class", "owner-label");

                    // WriteValue writes the label as escaped text content of the cell.
                    writer.WriteValue(ownerData.Label);

                    writer.WriteEndElement(); // </td>

                    writer.WriteEndElement(); // </tr>

                    // File types are ordered by Size descending, so an owner's largest file type
                    // is listed first.
                    foreach (FileTypeData ownerFileTypeData in ownerData.FileTypeList.Values.OrderByDescending(sc => sc.Size))
                    {
                        writer.WriteStartElement("tr");

                        for (int i = 0; i < ownerReportColumns.Count; ++i)
                        {
                            OwnerReportColumn ownerColumn = ownerReportColumns[i];

                            // Each cell comes from the file type's preformatted labels. An unknown
                            // column option throws, ending the export.
                            string cellData = ownerColumn.OwnerReportColumnEnumOption switch
                            {
                                OwnerReportColumnEnum.Name => ownerFileTypeData.ExtLabel,
                                OwnerReportColumnEnum.Size => ownerFileTypeData.SizeLabel,
                                OwnerReportColumnEnum.Count => ownerFileTypeData.CountLabel,
                                _ => throw new InvalidEnumArgumentException()
                            };

                            writer.WriteElementString("td", cellData);
                        }

                        writer.WriteEndElement(); // </tr>
                    }
                }
            }

            writer.WriteEndElement(); // </table>
        }

        /// <summary>
        /// Writes the share permissions table with the chosen columns, one row per share entry
        /// ordered by server and then share name. When there are no entries, a placeholder row is
        /// written.
        /// </summary>
        private void WriteSharePermissionsDataAsHtml(IReadOnlyList<SharePermissionsColumn> sharePermissionsColumns, XmlWriter writer)
        {
            WriteMenuButton(writer, SharePermissionsSectionId);

            writer.WriteElementString("h2", "Share Permissions");
            writer.WriteStartElement("table");

            // Starts the column headers.
            WriteRowHeader(sharePermissionsColumns, writer);

            // Starts the rows of data.
            if (IntermediateFileData().ShareSecurityEntries.Count == 0)
            {
                WriteRowDataNoItems(sharePermissionsColumns, writer);
            }
            else
            {
                // Server is the primary sort key and Name breaks ties, so all shares on one server
                // appear together.
                foreach (ShareSecurityEntry shareSecurityEntry in IntermediateFileData().ShareSecurityEntries.OrderBy(shareSecurityEntry => shareSecurityEntry.Server).ThenBy(shareSecurityEntry => shareSecurityEntry.Name))
                {
                    if (IsCancelledTopLevel())
                    {
                        break;
                    }

                    writer.WriteStartElement("tr");

                    for (int i = 0; i < sharePermissionsColumns.Count; i++)
                    {
                        SharePermissionsColumn sharePermissionsColumn = sharePermissionsColumns[i];

                        // Maps each selected column to a share entry field. An unknown column
                        // option throws, ending the export.
                        string cellData = sharePermissionsColumn.SharePermissionsColumnOption switch
                        {
                            SharePermissionsColumnEnum.Computer => shareSecurityEntry.Server,
                            SharePermissionsColumnEnum.Name => shareSecurityEntry.Name,
                            SharePermissionsColumnEnum.Principal => shareSecurityEntry.Principal,
                            SharePermissionsColumnEnum.Rights => shareSecurityEntry.RightsString,
                            SharePermissionsColumnEnum.Access => shareSecurityEntry.AccessString,
                            SharePermissionsColumnEnum.Owner => shareSecurityEntry.Owner,
                            SharePermissionsColumnEnum.Path => shareSecurityEntry.FolderPath,
                            _ => throw new InvalidEnumArgumentException()
                        };

                        writer.WriteElementString("td", cellData);
                    }

                    writer.WriteEndElement(); // </tr>
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an empty span with the section's id as the anchor for contents links.
        /// WriteFullEndElement emits a separate closing tag instead of "&lt;span/&gt;", which HTML
        /// parsers do not treat as closed.
        /// </summary>
        private static void WriteMenuButton(XmlWriter writer, string sectionId)
        {
            writer.WriteStartElement("span");
            writer.WriteAttributeString("id", sectionId);
            writer.WriteAttributeString("data-expanded", "true");
            writer.WriteFullEndElement(); // </span>
        }

        /// <summary>
        /// Writes the folder permissions section. In Tree mode it writes a legend table and a
        /// nested list of folder nodes, then returns. Otherwise it hands off to the grid writer.
        /// Only the grid shows the user's column choices and the advanced permissions notice.
        /// </summary>
        private void WriteFolderPermissionsDataAsHtml(IReadOnlyList<FolderPermissionsColumn> folderPermissionsColumns, XmlWriter writer, bool principalsReport, bool principalsAdvancedSortBy, bool principalsRecursiveLookup)
        {
            WriteMenuButton(writer, FolderPermissionsSectionId);

            writer.WriteElementString("h2", "Folder Permissions");

            // Tree is the default mode, so the grid is used only after
            // SetExportMode(HTMLExportMode.Table).
            if (GetExportMode() == HTMLExportMode.Tree)
            {
                writer.WriteStartElement("table");
                writer.WriteStartElement("tr");

                // Each legend cell pairs an icon span carrying one of the tree's CSS classes with
                // its explanation text.
                WriteTreeCalloutMessageAndIconForFoldersInExportHtml("allow-color", "No access", writer);
                WriteTreeCalloutMessageAndIconForFoldersInExportHtml("deny-color", "Reached its child depth limit.", writer);
                WriteTreeCalloutMessageAndIconForFoldersInExportHtml("is-inherited", "Inherited permissions discovered but Explicit ACLs undiscovered or the folder was ignored.", writer);
                WriteTreeCalloutMessageAndIconForFoldersInExportHtml("is-not-inherited", "Reached child depth limit and is a curated intermediary.", writer);

                writer.WriteFullEndElement(); // </tr>
                writer.WriteFullEndElement(); // </table>

                // The tree is a ul with the no-bullets class, and each folder node becomes an li
                // inside it.
                writer.WriteStartElement("ul");
                writer.WriteAttributeString("class", "no-bullets");
                // True marks only the first root folder written with the root-folder-node
                // attribute.
                WriteTreeNodesToHtml(writer, IntermediateFileData().RootFolderNodes, principalsReport, principalsAdvancedSortBy, principalsRecursiveLookup, true);
                writer.WriteEndElement(); // </ul>
                
                // Returns so the grid is not also written in tree mode.
                return;
            }

            // Using the grid scenario.
            WriteRowsAndColumnsToHtmlForFolderPermissionsData(folderPermissionsColumns, writer, principalsReport, principalsRecursiveLookup);
        }

        /// <summary>
        /// Writes one legend cell: an empty icon span with the given class, followed by the text.
        /// Full end elements keep the empty span from being written in self-closing form.
        /// </summary>
        private static void WriteTreeCalloutMessageAndIconForFoldersInExportHtml(string className, string text, XmlWriter writer)
        {
            writer.WriteStartElement("td");
            writer.WriteStartElement("span");
            writer.WriteAttributeString("class", className);
            writer.WriteFullEndElement();
            writer.WriteString(text);
            writer.WriteFullEndElement(); // </td>
        }
        
        /// <summary>
        /// Writes one li per child folder that has any visible permissions at any depth, sorted by
        /// full path. Each li holds a marker line, that folder's permissions table and, through
        /// recursion, its own child folders.
        /// </summary>
        private void WriteTreeNodesToHtml(XmlWriter writer, IList<TreeFolderNode> childFolderNodes, bool principalsReport, bool principalsAdvancedSortBy, bool recursivePrincipalsLookup, bool isRootNode)
        {
            // Declared once outside the loop and reassigned for each node.
            string isSelectedNodeExport;
            
            // Folders with no visible permissions anywhere beneath them are left out completely,
            // along with their subtrees.
            foreach (var node in childFolderNodes.Where(folderNode => folderNode.AnyPermissionsNodesVisibleRecursive).OrderBy(sc => sc.FullPath))
            {
                writer.WriteStartElement("li");

                // isRootNode is a by-value parameter cleared after the first node. Only the first
                // folder of the top-level call gets the attribute, and recursive calls pass false.
                if (isRootNode)
                {
                    writer.WriteAttributeString("root-folder-node", "root-folder-node");
                    isRootNode = false;
                }
                
                writer.WriteStartElement("div");

                writer.WriteStartElement("span");
                // The first icon shows whether the folder's permissions are inherited.
                writer.WriteAttributeString("class", node.IsInherited ? "is-inherited" : "is-not-inherited");
                writer.WriteFullEndElement();

                writer.WriteStartElement("span");
                
                // Error, Canceled and Excluded states get their own class. Every other state uses
                // node-default.
                isSelectedNodeExport = node.State switch
                {
                    TreeFolderNode.NodeState.Error => "node-error",
                    TreeFolderNode.NodeState.Canceled => "node-canceled",
                    TreeFolderNode.NodeState.Excluded => "node-excluded",
                    _ => "node-default"
                };

                writer.WriteAttributeString("class", isSelectedNodeExport);
                writer.WriteFullEndElement();

                // The folder name follows the two icon spans inside the div.
                writer.WriteString(node.Name);
                
                writer.WriteEndElement(); // </div>

                // Only folders with their own permission entries get a table. A folder can still
                // be listed just because a descendant has visible permissions.
                if (node.AnyPermissionsNodesVisibleRecursive && node.HasPermissionsNodes)
                {
                    this.WriteInnerTableToTreeExport(writer, node.PermissionsNodes.Cast<FolderPermissionEntry>().ToList(), principalsReport, principalsAdvancedSortBy, recursivePrincipalsLookup);
                }

                if (node.HasFolderNodes)
                {
                    // Recurses with isRootNode false, so nested lists never carry the root
                    // attribute.
                    this.WriteTreeNodesToHtml(writer, node.ChildFolderNodes, principalsReport, principalsAdvancedSortBy, recursivePrincipalsLookup, false);
                }

                writer.WriteEndElement(); // </li>
            }
        }

        /// <summary>
        /// Writes one folder's permission entries as a permissions-list table sorted by display
        /// name. Each entry has icons for inheritance, allow or deny, and account type, then the
        /// name, the basic permission and the scope in brackets. When group members are included, a
        /// group's members are nested under it rather than listed at the top level.
        /// </summary>
        private void WriteInnerTableToTreeExport(XmlWriter writer, IList<FolderPermissionEntry> permissionsNode, bool principalsReport, bool principalsAdvancedSortBy, bool isGroupMembershipLookupRecursive)
        {
            // Copied into a local that the filter lambda below captures.
            bool includeGroupMembers = isGroupMembershipLookupRecursive;

            writer.WriteStartElement("table");
            writer.WriteAttributeString("class", "permissions-list");

            // With group members on, entries that have a ParentGroupName are left out at this
            // level, because they appear nested under their group. With it off, every entry is
            // listed at this level.
            foreach (var securityPrincipal in permissionsNode.Where(entry => !includeGroupMembers || string.IsNullOrEmpty(entry.ParentGroupName)).OrderBy(o => o.DisplayName))
            {
                if (IsCancelledTopLevel())
                {
                    break;
                }

                // Members are nested only when the option is on and this entry has members.
                bool writeGroupMembers = includeGroupMembers && securityPrincipal.HasGroupMembers;

                writer.WriteStartElement("tr");

                // A group with members gets an li and div wrapper, so its members table can follow
                // its marker line inside the same li.
                if (writeGroupMembers)
                {
                    writer.WriteStartElement("li");
                    writer.WriteAttributeString("class", "group-node");
                    writer.WriteStartElement("div");
                }

                writer.WriteStartElement("span");
                writer.WriteAttributeString("class", securityPrincipal.IsInherited ? "is-inherited" : "is-not-inherited");
                writer.WriteFullEndElement();

                writer.WriteStartElement("span");
                // GetValueOrDefault turns a null Allow into false, so an entry with unknown access
                // type is shown with the deny-color icon.
                writer.WriteAttributeString("class", securityPrincipal.Allow.GetValueOrDefault() ? "allow-color" : "deny-color");
                writer.WriteFullEndElement();

                writer.WriteStartElement("span");

                // The four group kinds from domain, local system, global and universal scope all
                // share the "group" class. Local groups and well-known groups keep their own
                // classes, and any other type becomes "unknown".
                string accountTypeString = securityPrincipal.Type switch
                {
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.User => "user",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.Computer => "computer",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.LocalGroup => "localGroup",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.WellKnownGroup => "wellKnownGroup",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.AppIdentity => "appIdentity",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.DomainGroup => "group",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.LocalSystemGroup => "group",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.GlobalGroup => "group",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.UniversalGroup => "group",
                    _ => "unknown"
                };
                
                writer.WriteAttributeString("class", accountTypeString);
                writer.WriteFullEndElement();

                // The name becomes a link to the principal's heading only when the principals
                // report is written and the entry is a local group that meets the further
                // condition in the parentheses. The link target is the h2 id that
                // WriteSecurityPrincipalDetails sets from AccountName.
                if (principalsReport && securityPrincipal.GetPrincipal().Type == PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.LocalGroup && (securityPrincipal.HasGroupMembers | principalsAdvancedSortBy))
                {
                    writer.WriteStartElement("span");
                    writer.WriteAttributeString("data-item", "#" + securityPrincipal.AccountName);
                    writer.WriteString(securityPrincipal.DisplayName ?? string.Empty);
                    writer.WriteEndElement();
                } 
                else
                {
                    writer.WriteStartElement("span");
                    writer.WriteString(securityPrincipal.DisplayName ?? string.Empty);
                    writer.WriteFullEndElement();
                }

                // A literal space separates the name from the permission text.
                writer.WriteString(" ");

                writer.WriteStartElement("span");
                // The permission text is classed with the label from GetShareEnumString, for
                // example "Read-Write".
                writer.WriteAttributeString("class", GetShareEnumString(securityPrincipal.GetFileSystemRights(), securityPrincipal.GetApplyScope()));
                writer.WriteString(securityPrincipal.BasicPermissionDescription ?? string.Empty);
                writer.WriteFullEndElement();

                writer.WriteStartElement("span");
                writer.WriteAttributeString("class", "li");
                // Scope is shown in square brackets, for example "[" plus ScopeString plus "]".
                writer.WriteString("[" + securityPrincipal.ScopeString + "]");
                writer.WriteFullEndElement();

                // Closes the div first, so the nested members table sits inside the li and not
                // inside the marker line.
                if (writeGroupMembers)
                {
                    writer.WriteEndElement(); // </div>
                    WriteInnerTableGroupMembersOrMemberOfInTreeExport(writer, securityPrincipal);
                    writer.WriteEndElement(); // </li>
                }

                writer.WriteEndElement(); // </tr>
            }

            writer.WriteFullEndElement(); // </table>
        }

        // Write the (group) members table for a single node in the tree export view.
        private void WriteInnerTableGroupMembersOrMemberOfInTreeExport(XmlWriter writer, FolderPermissionEntry securityId)
        {
            // Writes a nested table with one row per member of the entry's group, sorted by
            // display name. Cancellation stops the rows with break, so the table is still closed.
            writer.WriteStartElement("table");

            foreach (SecurityPrincipalDetails groupMember in securityId.GetPrincipal().GroupMembers.OrderBy(sc => sc.DisplayName))
            {
                if (IsCancelledTopLevel())
                {
                    break;
                }

                writer.WriteStartElement("tr");

                // The inheritance icon, allow or deny icon, permission class, permission text and
                // scope all come from the parent entry, so every member row repeats the group's
                // grant. Only the type icon and the name come from the member.
                writer.WriteStartElement("span");
                writer.WriteAttributeString("class", securityId.IsInherited ? "is-inherited" : "is-not-inherited");
                writer.WriteFullEndElement();

                writer.WriteStartElement("span");
                writer.WriteAttributeString("class", securityId.Allow.GetValueOrDefault() ? "allow-color" : "deny-color");
                writer.WriteFullEndElement();

                writer.WriteStartElement("span");
                
                // Same type-to-class mapping as in WriteInnerTableToTreeExport, applied here to
                // the member's own type.
                string accountTypeString = groupMember.Type switch
                {
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.User => "user",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.Computer => "computer",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.LocalGroup => "localGroup",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.WellKnownGroup => "wellKnownGroup",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.AppIdentity => "appIdentity",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.DomainGroup => "group",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.LocalSystemGroup => "group",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.GlobalGroup => "group",
                    PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.UniversalGroup => "group",
                    _ => "unknown"
                };

                writer.WriteAttributeString("class", accountTypeString);
                writer.WriteFullEndElement();

                writer.WriteStartElement("span");
                // A null display name is written as empty text, leaving the row without a name.
                writer.WriteString(groupMember.DisplayName ?? string.Empty);
                writer.WriteFullEndElement();

                writer.WriteString(" ");

                writer.WriteStartElement("span");
                writer.WriteAttributeString("class", GetShareEnumString(securityId.GetFileSystemRights(), securityId.GetApplyScope()));
                writer.WriteString(securityId.BasicPermissionDescription ?? string.Empty);
                writer.WriteFullEndElement();

                writer.WriteStartElement("span");
                writer.WriteAttributeString("class", "li");
                writer.WriteString("[" + securityId.ScopeString + "]");
                writer.WriteFullEndElement();

                writer.WriteEndElement(); // </tr>
            }

            writer.WriteFullEndElement(); // </table>
        }

        /// <summary>
        /// Writes folder permissions as a flat grid with the user's columns, one row per permission
        /// entry. Rows are ordered by folder path, then account type, then account name. An
        /// advanced permissions notice comes first when that column is selected.
        /// </summary>
        private void WriteRowsAndColumnsToHtmlForFolderPermissionsData(IReadOnlyList<FolderPermissionsColumn> folderPermissionsColumns, XmlWriter writer, bool principalsReport, bool includeGroupMembers)
        {
            // The notice paragraph is written only when the AdvancedPermissions column is among
            // the selected columns.
            if (folderPermissionsColumns.Any(folderPermissionsColumn => folderPermissionsColumn.FolderPermissionsColumnOption == FolderPermissionsColumnEnum.AdvancedPermissions))
            {
                writer.WriteStartElement("p");
                writer.WriteAttributeString("class", "warning");
                writer.WriteString(PermissionsItem.AdvancedPermissionsNotice());
                writer.WriteEndElement();
            }

            writer.WriteStartElement("table");
            WriteRowHeader(folderPermissionsColumns, writer);

            // The three OrderBy keys give a stable, readable order: all entries of a folder
            // together, grouped by account type, then sorted by account name.
            foreach (FolderPermissionEntry securityId in IntermediateFileData().SortedFolderPermissionsData(true, includeGroupMembers).OrderBy(sc => sc.FullPath).ThenBy(sc => sc.TypeString).ThenBy(sc => sc.AccountName))
            {
                if (IsCancelledTopLevel())
                {
                    break;
                }

                writer.WriteStartElement("tr");

                for (int i = 0; i < folderPermissionsColumns.Count; ++i)
                {
                    switch (folderPermissionsColumns[i].FolderPermissionsColumnOption)
                    {
                        case FolderPermissionsColumnEnum.Path:
                            // Paths whose folder node is in any state other than Normal get the
                            // error-in-gui class, for example folders that failed or were
                            // excluded.
                            if (securityId.Parent.State != TreeFolderNode.NodeState.Normal)
                            {
                                writer.WriteStartElement("td");
                                writer.WriteAttributeString("class", "error-in-gui");
                                writer.WriteString(securityId.FullPath);
                                writer.WriteEndElement();
                            }
                            else
                            {
                                writer.WriteElementString("td", securityId.FullPath);
                            }
                            continue;

                        case FolderPermissionsColumnEnum.AccountType:
                            writer.WriteElementString("td", securityId.TypeString);
                            continue;

                        case FolderPermissionsColumnEnum.AccountName:
                            // A local group with members, shown while the principals report is
                            // written, becomes a link to its heading in the principals section.
                            // Other accounts are plain text.
                            if (principalsReport && securityId.GetPrincipal().Type == PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.LocalGroup && securityId.HasGroupMembers)
                            {
                                writer.WriteStartElement("td");

                                writer.WriteStartElement("span");
                                writer.WriteAttributeString("data-item", "#" + securityId.AccountName);
                                writer.WriteString(securityId.AccountName);
                                writer.WriteEndElement();

                                writer.WriteEndElement();
                                continue;
                            }
                            
                            writer.WriteElementString("td", securityId.AccountName);
                            continue;

                        case FolderPermissionsColumnEnum.DisplayName:
                            writer.WriteElementString("td", securityId.DisplayName);
                            continue;

                        case FolderPermissionsColumnEnum.Sid:
                            writer.WriteElementString("td", securityId.SidString);
                            continue;

                        case FolderPermissionsColumnEnum.HistoricalSid:
                            // A null historical SID is written as an empty cell rather than
                            // leaving the cell out.
                            writer.WriteElementString("td", securityId.HistoricalSidString ?? string.Empty);
                            continue;

                        case FolderPermissionsColumnEnum.ParentGroupName:
                            writer.WriteElementString("td", securityId.ParentGroupName);
                            continue;

                        case FolderPermissionsColumnEnum.AccessType:
                            writer.WriteElementString("td", securityId.AllowDenyString);
                            continue;

                        case FolderPermissionsColumnEnum.IsInherited:
                            // Booleans appear as True or False through bool.ToString.
                            writer.WriteElementString("td", securityId.IsInherited.ToString());
                            continue;

                        case FolderPermissionsColumnEnum.Owner:
                            writer.WriteElementString("td", securityId.Owner);
                            continue;

                        case FolderPermissionsColumnEnum.Depth:
                            writer.WriteElementString("td", securityId.Depth.ToString());
                            continue;

                        case FolderPermissionsColumnEnum.Modified:
                            writer.WriteElementString("td", securityId.Modified.ToString());
                            continue;

                        case FolderPermissionsColumnEnum.BasicPermissions:
                            writer.WriteStartElement("td");
                            // The cell is classed with the label from GetShareEnumString, so
                            // styling can tell permission levels apart.
                            writer.WriteAttributeString("class", GetShareEnumString(securityId.GetFileSystemRights(), securityId.GetApplyScope()));
                            writer.WriteString(securityId.BasicPermissionDescription);
                            writer.WriteEndElement();
                            continue;
        
                        case FolderPermissionsColumnEnum.AccessScope:
                            writer.WriteElementString("td", securityId.ScopeString);
                            continue;

                        case FolderPermissionsColumnEnum.AdvancedPermissions:
                            writer.WriteElementString("td", securityId.AdvancedPermissionsString());
                            continue;

                        // An unlisted column option writes no cell for this row.
                        default:
                            continue;
                    }
                }

                // Closes the row.
                writer.WriteEndElement();
            }

            // Closes the grid table.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Folder layout choice read by WriteFolderPermissionsDataAsHtml. Table selects the flat
        /// grid and Tree the nested list, which is also the field's default.
        /// </summary>
        public enum HTMLExportMode
        {
            Table = 0,
            Tree = 1,
        }
    }
}
