/*
 * Builds a permissions report as one HTML file by joining a header template, a generated body and
 * a footer template at the export's output path. OnDoWork checks both templates and refreshes the
 * shared date placeholder. It then writes the header through a StreamWriter, lets
 * CreateXMLForStyleSheets write the body with an XmlWriter into a temporary file, copies that
 * file's bytes into the output, and ends with the footer. The body is a run of sections for
 * folders, files, owners, shares, group members and the event log; each opens with an anchor whose
 * label, with spaces removed, is the one the navigation links use. The mode set through
 * SetExportMode decides whether folder permissions appear as a nested tree or a flat table, and
 * whether the header keeps its sort-table script line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Xml;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using static PermissionsReporter.CoreStd.Utility.GlobalStrings;

namespace Permissions.Views
{
    /// <summary>
    /// The export mode and the brush table are per instance, but the placeholder table is static,
    /// so every instance reads and rewrites the same date entry.
    /// </summary>
    public sealed class HtmlReportExporter : IReportExporter
    {
        /// <summary>
        /// Maps each permission background brush to a CSS class name for the basic-permission cell.
        /// Lookups in FolderColumnOptionListPart and WriteMemberDataNotTree compare brushes with
        /// Equals. When no pair matches, FirstOrDefault returns the default tuple, so the class
        /// value is null.
        /// </summary>
        private readonly (SolidColorBrush, string)[] descriptionColorStringAlistPairs =
        [
            (PermissionsTreeNode.GetFullControlBrush(), StringTable.Get(-1439000613)),
            (PermissionsTreeNode.GetSpecialBrush(), StringTable.Get(-1439000639)),
            (PermissionsTreeNode.GetWriteBrush(), StringTable.Get(-1439000625)),
            (PermissionsTreeNode.GetReadBrush(), StringTable.Get(-1439000779))
        ];

        /// <summary>
        /// Built once, when the type is first initialised. The date placeholder is refreshed at
        /// the start of each export.
        /// </summary>
        private static readonly string?[,] placeHolders =
        {
            { HtmlTitleDate, DateTime.Now.ToString(CultureInfo.CurrentCulture) },
            { HtmlTitleProductFullName, GlobalStrings.ApplicationNameWithVersion },
            { HtmlTitleProductName, GlobalStrings.ApplicationName }
        };

        /// <summary>
        /// Tree draws folder permissions as nested containers. Table draws one flat row per
        /// permission entry.
        /// </summary>
        public enum HTMLExportMode
        {
            Table,
            Tree
        }

        /// <summary>
        /// Starts as Tree, so a caller that never calls SetExportMode gets the tree layout and the
        /// header's sort-table script line replaced.
        /// </summary>
        private HTMLExportMode hTMLExportMode = HTMLExportMode.Tree;

        /// <summary>
        /// Read by InsertHeader and FolderPermissionsPart while an export runs. Both read it
        /// through this method, so a mode set before OnDoWork applies to the header and the body
        /// alike.
        /// </summary>
        public HTMLExportMode GetExportMode()
        {
            return hTMLExportMode;
        }

        /// <summary>
        /// Takes effect on the next OnDoWork. The header and the folder section each read the mode
        /// when they are written.
        /// </summary>
        public void SetExportMode(HTMLExportMode mode)
        {
            hTMLExportMode = mode;
        }

        /// <summary>
        /// Rows are handled in table order, and each row replaces every occurrence of its token in
        /// the line. A line holding no token comes back unchanged. The ref parameter lets the
        /// caller keep its loop variable while getting the rewritten text.
        /// </summary>
        private static void ReplacePlaceHolderNamesRef(ref string? line)
        {
            for (var i = 0; i < placeHolders.GetLength(0); i++)
            {
                // The line must not be null. Both callers pass only lines that ReadLine returned
                // and that passed the empty-line check.
                if (!line!.Contains(placeHolders[i, 0]!))
                {
                    continue;
                }

                // String.Replace swaps all occurrences, so a template line holding the date token
                // twice gets the date twice.
                line = line.Replace(placeHolders[i, 0]!, placeHolders[i, 1]);
            }
        }

        /// <summary>
        /// The order is fixed: header, body, footer. Each part is appended to the same output
        /// stream, so moving a step would move that part within the finished file.
        /// </summary>
        public override void OnDoWork(ExportOptions e)
        {
            var applicationSourceFolder = PathHelper.GetAppTemplatePath();
            var headerFilePathString = Path.Combine(applicationSourceFolder, HtmlHeaderFileName);
            var footerFilePathString = Path.Combine(applicationSourceFolder, HtmlFooterFileName);
            // Runs before File.Create, so a missing or oversized template throws without creating
            // or truncating the output file.
            VerifyCoreHtmlExportFilesExist(headerFilePathString,
                footerFilePathString);

            // Row 0 is the date placeholder. Because the array is static, the value is rewritten
            // here at the start of each export rather than kept from when the type was first
            // loaded.
            placeHolders[0, 1] = DateTime.Now.ToString(CultureInfo.CurrentCulture);

            // Create the item on the destination folder.
            using var f = File.Create(e.GetOutputPathString());

            // Compression is requested on the open handle before any bytes are written. It depends
            // on the global setting alone, not on the export options.
            if (GlobalSettings.Instance.EnableNtfsCompression)
            {
                NtfsHelper.TryEnableCompression(f.SafeFileHandle);
            }

            // StreamWriter will implicitly close f.
            using var sw = new StreamWriter(f);
            // InsertHeader flushes the writer after writing. That matters here because the body is
            // later copied straight into the underlying stream. Without the flush, buffered header
            // text would land after the body bytes.
            InsertHeader(headerFilePathString, sw);
            string? tempPathString = null;
            try
            {
                // The temp name is fixed, so every export reuses the same file in the user's temp
                // folder. The FileMode.Create used in CreateXMLForStyleSheets overwrites any
                // leftover copy.
                tempPathString = Path.Combine(Path.GetTempPath(), "XML-Data-Temp.xml");

                // Returns only after its using declarations dispose the XmlWriter and its
                // FileStream. That leaves the temp file complete and closed before it is reopened
                // for reading below; its FileShare.None would otherwise block the read.
                CreateXMLForStyleSheets(e, tempPathString);

                using var inputFileStream = File.OpenRead(tempPathString);
                // Copies raw bytes into the output and bypasses the StreamWriter's buffer. The
                // body therefore keeps whatever bytes the XmlWriter produced, and it sits between
                // the header and footer only because of the earlier flush.
                inputFileStream.CopyTo(sw.BaseStream);
                // Flushes the writer before the footer goes through it, so the footer text follows
                // the copied body in order.
                sw.Flush();
            }
            finally
            {
                // The temp file is deleted whether the body succeeded or threw, and any error from
                // the delete is swallowed so it cannot hide the original exception.
                LanguageUtils.IgnoreErrors(() => PathCommon.DeleteFilePathLong(tempPathString, true));
            }

            // Reached only when the body was written without throwing. If it threw, the using
            // declarations still close the output, which then holds the header and part of the
            // body.
            InsertFooter(footerFilePathString, sw);
        }

        /// <summary>
        /// Reads the whole footer template into memory, replaces its placeholders line by line and
        /// writes the result in one call. VerifyCoreHtmlExportFilesExist has already capped the
        /// template at 1 MiB. The writer must not be null.
        /// </summary>
        private static void InsertFooter(string footerFilePathString, TextWriter? writer)
        {
            var sbToPop = new StringBuilder();
            using (var sr = new StreamReader(footerFilePathString))
            {
                string? sLine;
                while ((sLine = sr.ReadLine()) != null)
                {
                    // Only truly empty lines are dropped. A line of spaces passes this check and
                    // is then trimmed, so it comes out as a blank line.
                    if (String.IsNullOrEmpty(sLine))
                    {
                        continue;
                    }

                    ReplacePlaceHolderNamesRef(ref sLine);
                    // Leading and trailing whitespace is stripped from each line, so template
                    // indentation is lost but line breaks are kept.
                    sbToPop.AppendLine(sLine.Trim());
                }
                // Flushes so the footer reaches the stream before the StreamWriter is disposed,
                // which keeps ordering correct if more is ever written through the base stream.
                writer!.Write(sbToPop.ToString());
                writer.Flush();
            }
        }

        /// <summary>
        /// Works like InsertFooter but can also swap out the sort-table script line depending on
        /// the export mode. It flushes at the end, which OnDoWork relies on before copying the body
        /// bytes.
        /// </summary>
        private void InsertHeader(string headerFilePathString, TextWriter? writer)
        {
            var sbToPush = new StringBuilder();
            using (var sr = new StreamReader(headerFilePathString))
            {
                string? sLine;
                while ((sLine = sr.ReadLine()) != null)
                {
                    if (String.IsNullOrEmpty(sLine))
                    {
                        continue;
                    }

                    ReplacePlaceHolderNamesRef(ref sLine);
                    // The match runs after placeholder replacement but before trimming, and it
                    // must equal the whole line, ignoring case. If the template line has
                    // indentation or trailing spaces, it does not match and stays as it is.
                    if (String.Equals(sLine, "<script src=\"Footer_Header_Resources/SortTable_REPLACE.js\"></script>",
                        StringComparison.OrdinalIgnoreCase) &&
                        GetExportMode() == HTMLExportMode.Tree)
                    {
                        // In tree mode the script include is replaced by this text line, so the
                        // page does not load the sort-table script. In table mode the line is
                        // kept.
                        sLine = "// SortTableJS Inserted In Tree Mode";
                    }

                    sbToPush.AppendLine(sLine.Trim());
                }

                writer!.Write(sbToPush.ToString());
                writer.Flush();
            }
        }

        /// <summary>
        /// Writes the report body as an XML fragment into the temp file. The header paragraph and
        /// the navigation links come first, then each section enabled in the options, in a fixed
        /// order. AnyErrorCancel is checked before each section, so once it reports true no further
        /// sections start.
        /// </summary>
        private void CreateXMLForStyleSheets(ExportOptions e, string tempPathString)
        {
            using var fileStreamNoBuffering = new FileStream(tempPathString, FileMode.Create, FileAccess.Write,
                FileShare.None);
            if (GlobalSettings.Instance.EnableNtfsCompression)
            {
                NtfsHelper.TryEnableCompression(fileStreamNoBuffering.SafeFileHandle);
            }

            // ConformanceLevel.Auto lets the writer accept several top-level elements, which this
            // body has: paragraphs, anchors, strong labels and tables in sequence. Omitting the
            // declaration keeps an XML prolog out of the middle of the HTML page. CloseOutput
            // makes disposing the writer also close the file stream.
            using var writer = XmlWriter.Create(fileStreamNoBuffering,
                new XmlWriterSettings
                {
                    Indent = false,
                    OmitXmlDeclaration = true,
                    CheckCharacters = false,
                    ConformanceLevel = ConformanceLevel.Auto,
                    CloseOutput = true
                });
            // The summary paragraph and the navigation links are written without checking
            // AnyErrorCancel, so they appear even if the export is cancelled right away.
            HeaderPart(writer);
            DisclaimerAndParameters(writer, e.IncludeFolderData, e.IncludeOwnerData,
                e.IncludeFilePermissionsData, e.IncludeSharePermissionsData,
                e.IncludeMemberData, e.IncludeEventLogData);

            // The section order here matches the link order built in DisclaimerAndParameters, so
            // the navigation lists sections in the order they appear.
            if (e.IncludeFolderData && !AnyErrorCancel())
            {
                FolderPermissionsPart(e.FolderPermissionsColumns, writer, e.IncludeMemberData,
                    e.IncludeEmptyGroups);
            }

            if (e.IncludeFilePermissionsData && !AnyErrorCancel())
            {
                FilePermissionsPart(e.FilePermissionsColumns, e.IncludeFilePermissionsDiffData, writer);
            }

            if (e.IncludeOwnerData && !AnyErrorCancel())
            {
                OwnerPart(e.OwnerReportColumns, writer);
            }

            if (e.IncludeSharePermissionsData && !AnyErrorCancel())
            {
                SharePermissionsPart(e.SharePermissionsColumns, writer);
            }

            if (e.IncludeMemberData && !AnyErrorCancel())
            {
                MemberDataPart(writer, e.IncludeNestedMemberData, e.IncludeEmptyGroups);
            }

            if (e.IncludeEventLogData && !AnyErrorCancel())
            {
                EventLogPart(writer);
            }
        }

        /// <summary>
        /// Checks are made in order: header exists, footer exists, header size, footer size. The
        /// first failure throws. The missing-file exceptions carry the path in their FileName.
        /// </summary>
        private static void VerifyCoreHtmlExportFilesExist(string headerFilePathString,
            string footerFilePathString)
        {
            if (!PathCommon.GetFileExistsLong(headerFilePathString))
            {
                throw new FileNotFoundException(StringTable.Get(-1439002474), headerFilePathString);
            }

            if (!PathCommon.GetFileExistsLong(footerFilePathString))
            {
                throw new FileNotFoundException(StringTable.Get(-1439002392), footerFilePathString);
            }

            var header1FileInfo = new FileInfo(headerFilePathString);
            // 1048576 bytes is 1 MiB. The templates are buffered whole in a StringBuilder before
            // writing, and this limit bounds that buffer.
            if (header1FileInfo.Length > 1048576)
            {
                throw new Exception(
                    $"{StringTable.Get(-1439002590)}{1048576.ToString(StringTable.Get(-1439002504))}{StringTable.Get(-1439002527)}");
            }

            var footerFileInfo = new FileInfo(footerFilePathString);
            if (footerFileInfo.Length > 1048576)
            {
                throw new Exception(
                    $"{StringTable.Get(-1439002542)}{1048576.ToString(StringTable.Get(-1439002504))}{StringTable.Get(-1439002527)}");
            }
        }

        /// <summary>
        /// Writes one small table per group: a heading div with the member count, a header row with
        /// four fixed columns, and then the member rows. The group list comes from
        /// NodeMemberDictionaryIfLogInCondition and may include nested members depending on the
        /// flag.
        /// </summary>
        private void MemberDataPart(XmlWriter writer, bool includeNestedMemberData,
            bool includeEmptyGroups)
        {
            // The anchor label is the section label with spaces removed, the same text
            // DisclaimerAndParameters puts after the "#" in its link.
            WriteDisclaimerWithHtmlAnchor(writer, MemberGroupsLabel1!.Replace(StringSpace, string.Empty));
            writer.WriteElementString("strong", MemberGroupsLabel1);
            // TakeWhile stops at the first group checked after a cancel. The group being written
            // is finished first, so its table still closes.
            foreach (var groupPair in NodeMemberDictionaryIfLogInCondition(includeNestedMemberData)
                         .TakeWhile(_ => !AnyErrorCancel()))
            {
                var groupPrincipalShortName = groupPair.Key;
                var securityPrincipalNodes = groupPair.Value;

                // Visibility only decides whether a group appears at all. A group with no visible
                // member nodes is skipped unless empty groups are requested. A group with no
                // members fails Any, so it also appears only when includeEmptyGroups is true.
                if (!includeEmptyGroups)
                {
                    if (!securityPrincipalNodes.Any(x => x.IsNodeVisible))
                    {
                        continue;
                    }
                }

                writer.WriteStartElement("div");
                // Both the attribute name and its companion attribute come from the string table.
                // The value is the group's short name taken from the dictionary key.
                writer.WriteAttributeString(StringTable.Get(-1439002210), groupPrincipalShortName);
                writer.WriteAttributeString(StringTable.Get(-1439002233), StringTable.Get(-1439002125));
                // The heading joins the group name, a string-table separator, the number of member
                // nodes (visible or not) formatted with a string-table format, and a string-table
                // suffix.
                writer.WriteString(
                    $"{groupPrincipalShortName}{StringTable.Get(-1439000401)}{securityPrincipalNodes.Count.ToString(StringTable.Get(-1439000979))}{StringTable.Get(-1439000998)}");
                writer.WriteEndElement();

                // Table header
                writer.WriteStartElement(StringTable.Get(-1439002129));

                writer.WriteStartElement("tr");
                writer.WriteElementString("th",
                    EnumHelper.GetEnumDescription(FolderPermissionsColumn.FolderPermissionsColumnEnum.AccountName, false));
                writer.WriteElementString("th",
                    EnumHelper.GetEnumDescription(FolderPermissionsColumn.FolderPermissionsColumnEnum.DisplayName, false));
                writer.WriteElementString("th",
                    EnumHelper.GetEnumDescription(FolderPermissionsColumn.FolderPermissionsColumnEnum.AccountType, false));
                writer.WriteElementString("th",
                    EnumHelper.GetEnumDescription(FolderPermissionsColumn.FolderPermissionsColumnEnum
                        .ParentGroupName, false));
                writer.WriteEndElement();
                var hadAnyNodes = false;

                // Member rows are not filtered by visibility; every node in the group is listed,
                // sorted by the account name from its principal details.
                foreach (var sNode in securityPrincipalNodes.OrderBy(x => x.GetPrincipalDetails().AccountName))
                {
                    hadAnyNodes = true;
                    writer.WriteStartElement("tr");
                    writer.WriteElementString("td", sNode.AccountName); // Account Name
                    writer.WriteElementString("td", sNode.DisplayName); // Display Name
                    writer.WriteElementString("td", sNode.TypeString); // Type
                    writer.WriteElementString("td", sNode.ParentGroupNameOrNotAvail); // Parent

                    writer.WriteEndElement();
                }

                // hadAnyNodes stays false only for a group with no member nodes, which reaches
                // this point only when includeEmptyGroups is true. It then gets one "no items"
                // cell spanning the four header columns.
                if (!hadAnyNodes)
                {
                    writer.WriteStartElement("tr");
                    writer.WriteStartElement("td");
                    writer.WriteAttributeString("colspan", "4");
                    writer.WriteString(NoItemsText);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteEndElement(); // table end
            }
        }

        /// <summary>
        /// Writes the logger's entries as a four-column table. The columns are fixed here and do
        /// not come from the export options.
        /// </summary>
        private void EventLogPart(XmlWriter writer)
        {
            WriteDisclaimerWithHtmlAnchor(writer, EventLogPartLabel1!.Replace(StringSpace, string.Empty));
            writer.WriteElementString("strong", EventLogPartLabel1);
            writer.WriteStartElement(StringTable.Get(-1439002129));

            // table header
            writer.WriteStartElement("tr");
            writer.WriteElementString("th", EventLogDateTime);
            writer.WriteElementString("th", GlobalStrings.ValueType);
            writer.WriteElementString("th", EventType);
            writer.WriteElementString("th", LogPath);
            writer.WriteEndElement();

            // With no entries the table still gets its header row plus one "no items" cell
            // spanning all four columns, so the section is never an empty table.
            if (Logger.Instance.LogEntries.Count == 0)
            {
                writer.WriteStartElement("tr");
                writer.WriteStartElement("td");
                writer.WriteAttributeString("colspan", "4");
                writer.WriteString(NoItemsText);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            else
            {
                // Entries are sorted oldest first. A cancel stops adding rows, but the closing end
                // element below still runs, so the table stays well formed.
                foreach (var logEntry in Logger.Instance.LogEntries.OrderBy(x => x.DateTime)
                             .TakeWhile(_ => !AnyErrorCancel()))
                {
                    writer.WriteStartElement("tr");
                    writer.WriteElementString("td", logEntry.DateTime.ToString(StringTable.Get(-1439001055))); // Date/time
                    writer.WriteElementString("td", logEntry.SeverityString); // SeverityString
                    writer.WriteElementString("td", logEntry.Message); // Message
                    writer.WriteElementString("td", logEntry.RelatedPath); // RelatedPath
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement(); // table end
        }

        /// <summary>
        /// Builds the navigation line of links to the included sections. The order of anchorPairs
        /// sets the link order and matches the section order in CreateXMLForStyleSheets.
        /// </summary>
        private static void DisclaimerAndParameters(XmlWriter writer, bool includeFolderData, bool includeOwnerData,
            bool includeFilePermissionsData, bool includeSharePermissionsData,
            bool includeMemberData, bool includeEventLogData)
        {
            (string, bool)[] anchorPairs =
            [
                (FolderPartLabel1, includeFolderData),
                (FilePermissionsPartLabel1, includeFilePermissionsData),
                (OwnerPartLabel1, includeOwnerData),
                (SharePermissionsPartLabel1, includeSharePermissionsData),
                (MemberGroupsLabel1, includeMemberData),
                (EventLogPartLabel1, includeEventLogData)
            ];
            // Links appear only when two or more sections are included. For example, with folders
            // and owners both on, a label and two links are written; with only folders on, nothing
            // is written.
            if (anchorPairs.Count(anchorPair => anchorPair.Item2) > 1)
            {
                writer.WriteElementString("strong", ReportPartsIncludedLabel);
                var isFirst = true;
                foreach (var (display, _) in anchorPairs.Where(anchorPair => anchorPair.Item2))
                {
                    var labelName = display.Replace(StringSpace, string.Empty);
                    if (!isFirst)
                    {
                        // An empty span goes between consecutive links, never before the first
                        // one. Three links therefore get two spans.
                        writer.WriteElementString("span", string.Empty);
                    }

                    writer.WriteStartElement("a");
                    // The href target is the label with spaces removed, the same value the
                    // matching section passes to WriteDisclaimerWithHtmlAnchor.
                    writer.WriteAttributeString("href", "#" + labelName);
                    writer.WriteString(display);
                    writer.WriteEndElement();
                    isFirst = false;
                }
            }
        }

        /// <summary>
        /// Writes the share table. The selected columns set both the header cells and the order of
        /// each row's cells, so header and data stay aligned.
        /// </summary>
        private void SharePermissionsPart(IReadOnlyList<SharePermissionsColumn> columnList, XmlWriter writer)
        {
            WriteDisclaimerWithHtmlAnchor(writer, SharePermissionsPartLabel1!.Replace(StringSpace, string.Empty));

            writer.WriteElementString("strong", SharePermissionsPartLabel1!);
            writer.WriteStartElement(StringTable.Get(-1439002129));
            TableHeadSaveModelListPart(columnList, writer);
            // An empty share list gives one "no items" row spanning all selected columns instead
            // of an empty table body.
            if (RetrieveProjectContext().ShareSecurityEntries.Count == 0)
            {
                TableEmptyRowSaveModelListPart(columnList, writer);
            }
            else
            {
                // Rows are sorted by server and then by share name. A cancel stops further rows,
                // but the table is still closed after the loop.
                foreach (var sShareWithPermission in RetrieveProjectContext().ShareSecurityEntries
                             .OrderBy(shareDataLine => shareDataLine.Server)
                             .ThenBy(shareDataLine => shareDataLine.Name)
                             .TakeWhile(_ => !AnyErrorCancel()))
                {
                    writer.WriteStartElement("tr");
                    for (var i = 0; i < columnList.Count; i++)
                    {
                        var columnData = columnList[i];
                        // Each selected column maps to one share property. A column value outside
                        // these six throws InvalidEnumArgumentException, which ends the whole
                        // export through OnDoWork's exception path.
                        writer.WriteElementString("td",
                            columnData.SharePermissionsColumnOption switch
                            {
                                SharePermissionsColumn.SharePermissionsColumnEnum.Computer => sShareWithPermission.Server,
                                SharePermissionsColumn.SharePermissionsColumnEnum.Name => sShareWithPermission.Name,
                                SharePermissionsColumn.SharePermissionsColumnEnum.Principal => sShareWithPermission
                                    .Principal,
                                SharePermissionsColumn.SharePermissionsColumnEnum.Rights => sShareWithPermission
                                    .RightsString,
                                SharePermissionsColumn.SharePermissionsColumnEnum.Access => sShareWithPermission
                                    .AccessString,
                                SharePermissionsColumn.SharePermissionsColumnEnum.Path => sShareWithPermission.FolderPath,
                                _ => throw new InvalidEnumArgumentException()
                            });
                    }

                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an empty anchor element that serves as a jump target. Its first attribute holds
        /// the section label; the attribute names and the second value come from the string table.
        /// </summary>
        private static void WriteDisclaimerWithHtmlAnchor(XmlWriter writer, string displayLabel1)
        {
            writer.WriteStartElement("a");
            writer.WriteAttributeString(StringTable.Get(-1439002210), displayLabel1);
            writer.WriteAttributeString(StringTable.Get(-1439002233), StringTable.Get(-1439002265));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one group of rows per owner, sorted by owner name: a label row spanning every
        /// column, followed by one row per file type.
        /// </summary>
        private void OwnerPart(IReadOnlyList<OwnerReportColumn> ownerReportColumnList, XmlWriter writer)
        {
            WriteDisclaimerWithHtmlAnchor(writer, OwnerPartLabel1!.Replace(StringSpace, string.Empty));

            writer.WriteElementString("strong", OwnerPartLabel1);
            writer.WriteStartElement(StringTable.Get(-1439002129));
            TableHeadSaveModelListPart(ownerReportColumnList, writer);
            if (RetrieveProjectContext().GetOwnerDatumList().Count == 0)
            {
                TableEmptyRowSaveModelListPart(ownerReportColumnList, writer);
            }
            else
            {
                foreach (var ownerData in RetrieveProjectContext().GetOwnerDatumList()
                             .OrderBy(ownerData => ownerData.Name)
                             .TakeWhile(_ => !AnyErrorCancel()))
                {
                    // The label cell's colspan equals the number of selected columns. With three
                    // columns it is "3", so the label stretches across the whole table.
                    writer.WriteStartElement("tr");
                    writer.WriteStartElement("td");
                    writer.WriteAttributeString("colspan", ownerReportColumnList.Count.ToString());
                    writer.WriteAttributeString("class", StringTable.Get(-1439002292));
                    writer.WriteValue(ownerData.Label);
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    // File types are listed largest total size first. An owner with no file types
                    // gets only its label row.
                    foreach (var fileTypeData in ownerData.FileTypeList.Values
                                 .OrderByDescending(fileTypeData => fileTypeData.Size))
                    {
                        writer.WriteStartElement("tr");
                        for (var i = 0; i < ownerReportColumnList.Count; i++)
                        {
                            var columnData = ownerReportColumnList[i];
                            writer.WriteElementString("td",
                                columnData.OwnerReportColumnEnumOption switch
                                {
                                    OwnerReportColumn.OwnerReportColumnEnum.Name => fileTypeData.ExtLabel,
                                    OwnerReportColumn.OwnerReportColumnEnum.Size => fileTypeData.SizeLabel,
                                    OwnerReportColumn.OwnerReportColumnEnum.Count => fileTypeData.CountLabel,
                                    _ => throw new InvalidEnumArgumentException()
                                });
                        }

                        writer.WriteEndElement();
                    }
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one row per visible file node, sorted by full path. When diff data is requested,
        /// a nested table of permission differences is added for nodes that have any.
        /// </summary>
        private void FilePermissionsPart(IReadOnlyList<FilePermissionsColumn> filePermissionsColumnList,
            bool includeFilePermissionsDiffData, XmlWriter writer)
        {
            WriteDisclaimerWithHtmlAnchor(writer, FilePermissionsPartLabel1!.Replace(StringSpace, string.Empty));

            writer.WriteElementString("strong", FilePermissionsPartLabel1);
            writer.WriteStartElement(StringTable.Get(-1439002129));
            TableHeadSaveModelListPart(filePermissionsColumnList, writer);
            var hadAnyNodes = false;
            // Only nodes marked visible are written. A cancel stops the loop between nodes, and
            // each row started is finished before the check runs again.
            foreach (var fileNode in RetrieveProjectContext().GetFilePermissionNodes()
                         .Where(x => x.IsNodeVisible)
                         .OrderBy(x => x.FullPath)
                         .TakeWhile(_ => !AnyErrorCancel()))
            {
                hadAnyNodes = true;
                writer.WriteStartElement("tr");
                for (var i = 0; i < filePermissionsColumnList.Count; i++)
                {
                    var columnData = filePermissionsColumnList[i];
                    writer.WriteElementString("td",
                        columnData.FilePermissionsColumnOption switch
                        {
                            FilePermissionsColumn.FilePermissionsColumnEnum.Path => fileNode.FullPath,
                            FilePermissionsColumn.FilePermissionsColumnEnum.IsInherited => fileNode
                                .IsInherited.ToString(),
                            FilePermissionsColumn.FilePermissionsColumnEnum.Owner => fileNode.Owner,
                            FilePermissionsColumn.FilePermissionsColumnEnum.Modified => fileNode.Modified
                                .ToString(),
                            FilePermissionsColumn.FilePermissionsColumnEnum.Reason => fileNode
                                .ReasonString,
                            _ => throw new InvalidEnumArgumentException()
                        }
                    );
                }

                // The diff block is written while the file's row is still open. It is closed by
                // the three end elements below, and the file row itself is closed afterwards.
                if (includeFilePermissionsDiffData)
                {
                    if (fileNode.HasDiffPermissions)
                    {
                        writer.WriteStartElement("tr");
                        writer.WriteStartElement("td");
                        writer.WriteAttributeString("class", StringTable.Get(-1439001931));
                        writer.WriteAttributeString("colspan", filePermissionsColumnList.Count.ToString());
                        writer.WriteStartElement(StringTable.Get(-1439002129));
                        writer.WriteAttributeString("class", StringTable.Get(-1439001952));
                        writer.WriteStartElement("tr");
                        writer.WriteElementString("th", FileAccessReason);
                        writer.WriteElementString("th", AccountName);
                        writer.WriteElementString("th", AllowDeny);
                        writer.WriteElementString("th", BasicPermissionDescription);
                        writer.WriteElementString("th", ScopeString);
                        writer.WriteEndElement();
                        // The nested table's header row is written even when the diff list is
                        // null, so such a node shows a header with no rows beneath it.
                        if (fileNode.FilePermissionsDiffs != null)
                        {
                            for (var i = 0; i < fileNode.FilePermissionsDiffs.Count; i++)
                            {
                                var statefulPermission = fileNode.FilePermissionsDiffs[i];
                                writer.WriteStartElement("tr");
                                writer.WriteElementString("td", statefulPermission.ReasonString);
                                writer.WriteElementString("td", statefulPermission.AccountName);
                                writer.WriteElementString("td", statefulPermission.AllowDenyString);
                                writer.WriteElementString("td", statefulPermission.BasicPermissionDescription!);
                                writer.WriteElementString("td", statefulPermission.ScopeString);
                                writer.WriteEndElement();
                            }
                        }

                        // These three calls must stay in this order to close the nested table,
                        // then its cell, then its row. The writer closes elements last-opened
                        // first.
                        writer.WriteEndElement(); // FilePermissionsDiffs table end
                        writer.WriteEndElement(); // td
                        writer.WriteEndElement(); // tr
                    }
                }

                writer.WriteEndElement(); // tr
            }

            // Set only once a node has been written. If nothing is visible, or a cancel comes
            // before the first node, the table gets the single "no items" row.
            if (!hadAnyNodes)
            {
                TableEmptyRowSaveModelListPart(filePermissionsColumnList, writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one header cell per column, in list order, using each column's description. The
        /// data writers walk the same list in the same order, so header and cell positions line up.
        /// </summary>
        private static void TableHeadSaveModelListPart<TModel>(IReadOnlyList<TModel> handlerList, XmlWriter writer)
            where TModel : ReportColumn
        {
            writer.WriteStartElement("tr");
            for (var i = 0; i < handlerList.Count; i++)
            {
                var currentClassBase = handlerList[i];
                writer.WriteElementString("th",
                    currentClassBase!.ColumnDescription); // WriteElementString: Write an element tag <tag></tag>
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// The colspan is the column count as a string. For example, five selected columns give
        /// "5", so the message spans the full table width.
        /// </summary>
        private static void TableEmptyRowSaveModelListPart<TModel>(IReadOnlyCollection<TModel> columnList,
            XmlWriter writer)
            where TModel : ReportColumn
        {
            writer.WriteStartElement("tr");
            writer.WriteStartElement("td");
            writer.WriteAttributeString("colspan", columnList.Count.ToString());
            writer.WriteString(NoItemsText);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Recursively writes the folder tree. Each level is a container element, and each folder
        /// item holds two empty marker elements, its name, and a raw div with its permissions and
        /// child folders. Only the outermost call sets isTopMostLayer, which adds the top-layer
        /// class.
        /// </summary>
        private void ExecuteNodeHelper(XmlWriter writer, IList<FolderNode> folderNodes,
            bool includeMemberData,
            bool includeEmptyGroups,
            bool isTopMostLayer)
        {
            writer.WriteStartElement(StringTable.Get(-1439001957));
            if (isTopMostLayer)
            {
                writer.WriteAttributeString("class", "TopLayerFolderNodes");
            }

            // Folders whose whole subtree has no visible permission nodes are left out with all
            // their children. The rest are sorted by full path.
            foreach (var sNode in folderNodes.Where(x => x.AnyPermissionsNodesVisibleRecursive)
                         .OrderBy(x => x.FullPath))
            {
                writer.WriteStartElement(StringTable.Get(-1439001984));
                writer.WriteStartElement(StringTable.Get(-1439001975));
                writer.WriteAttributeString("class", sNode.IsInherited ? "divInherited" : "divNotInherited");
                // WriteFullEndElement always writes an explicit end tag. The marker is empty, and
                // a self-closed form would not end the element in HTML.
                writer.WriteFullEndElement();

                writer.WriteStartElement(StringTable.Get(-1439001975));
                writer.WriteAttributeString("class",
                    sNode.State switch
                    {
                        FolderNode.NodeState.Error => "nodeErrorState",
                        FolderNode.NodeState.Canceled => "nodeCanceledState",
                        FolderNode.NodeState.Excluded => "nodeExcludedState",
                        _ => "NodeNormalState"
                    });
                writer.WriteFullEndElement();

                writer.WriteString(sNode.Name);
                // WriteRaw goes around the XmlWriter's element tracking. This opening div must be
                // matched by the raw closing div below, or the output nesting breaks without the
                // writer noticing.
                writer.WriteRaw("<div class=\"nodeNormalState\">");
                if (sNode.AnyPermissionsNodesVisibleRecursive)
                {
                    WriteMemberDataNotTree(writer, sNode.PermissionsNodes, includeMemberData,
                        includeEmptyGroups);
                }

                if (sNode.HasFolderNodes)
                {
                    // Recursion depth follows folder depth. Children are written inside the
                    // parent's raw div, so they nest under it on the page.
                    ExecuteNodeHelper(writer, sNode.ChildFolderNodes, includeMemberData, includeEmptyGroups, false);
                }

                writer.WriteRaw("</div>");
                writer.WriteEndElement();
            }

            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Writes the folder permissions section in either layout. In tree mode the selected
        /// columns are not used; the tree and a fixed four-item legend are written instead.
        /// </summary>
        private void FolderPermissionsPart(IReadOnlyList<FolderPermissionsColumn> folderViewColumnDescritpionList,
            XmlWriter writer,
            bool includeMemberData, bool includeEmptyGroups)
        {
            WriteDisclaimerWithHtmlAnchor(writer, FolderPartLabel1!.Replace(StringSpace, string.Empty));
            writer.WriteElementString("strong", FolderPartLabel1);
            // Tree mode returns after the legend, so the flat table is written only in Table mode.
            if (GetExportMode() == HTMLExportMode.Tree)
            {
                writer.WriteStartElement("p");
                writer.WriteAttributeString("class", "nodeNormalState");
                ExecuteNodeHelper(writer, RetrieveProjectContext().FolderNodes, includeMemberData,
                    includeEmptyGroups,
                    true);
                writer.WriteFullEndElement();

                // Legend table
                writer.WriteStartElement(StringTable.Get(-1439002129));
                // The legend row explains the four marker classes used by the tree items: allow,
                // deny, inherited and not inherited.
                writer.WriteStartElement("tr");
                WriteLegendItemPart(StringTable.Get(-1439002016), "divAllow", writer);
                WriteLegendItemPart(StringTable.Get(-1439002025), "divDeny", writer);
                WriteLegendItemPart(StringTable.Get(-1439002043), "divInherited", writer);
                WriteLegendItemPart(StringTable.Get(-1439001675), "divNotInherited", writer);
                writer.WriteFullEndElement();
                writer.WriteFullEndElement();
                return;
            }

            // Only reached in Table mode.
            FolderColumnOptionListPart(folderViewColumnDescritpionList, writer, includeMemberData);
        }

        /// <summary>
        /// Folder Permissions can either be shown as a flat list, or as a tree.
        /// This method generates the flat list. It will print all the folders at the same indentation regardless of folder depth.
        /// </summary>
        private void FolderColumnOptionListPart(IReadOnlyList<FolderPermissionsColumn> folderViewColumnDescriptionList,
            XmlWriter writer,
            bool includeMemberData)
        {
            // The advanced-permissions legend paragraph is written only when that column is among
            // the selected columns.
            if (folderViewColumnDescriptionList.Any(x =>
                    x.FolderPermissionsColumnOption == FolderPermissionsColumn.FolderPermissionsColumnEnum.AdvancedPermissions))
            {
                writer.WriteStartElement("p");
                writer.WriteAttributeString("class", StringTable.Get(-1439001645));
                writer.WriteString(PermissionsItem.GetAdvancedPermissionsLegend());
                writer.WriteEndElement();
            }

            writer.WriteStartElement(StringTable.Get(-1439002129));
            TableHeadSaveModelListPart(folderViewColumnDescriptionList, writer);
            // When member data is included, only nodes with no parent group name are listed;
            // member entries then appear in the member section instead. Rows are sorted by path,
            // then account type, then account name.
            foreach (var sFolderWithPermission in RetrieveProjectContext().GetPermissionNodes()
                         .Where(x => !includeMemberData || string.IsNullOrEmpty(x.GetParentGroupName()))
                         .OrderBy(x => x.FullPath)
                         .ThenBy(x => x.TypeString)
                         .ThenBy(x => x.AccountName)
                         .TakeWhile(_ => !AnyErrorCancel()))
            {
                writer.WriteStartElement("tr"); // tr start
                for (var i = 0; i < folderViewColumnDescriptionList.Count; i++)
                {
                    var columnData = folderViewColumnDescriptionList[i];
                    switch (columnData.FolderPermissionsColumnOption)
                    {
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.Path:
                            // The path cell gets the error class whenever the folder that owns
                            // this permission is in any state other than normal.
                            if (sFolderWithPermission.Parent.State == FolderNode.NodeState.NodeNormal)
                            {
                                writer.WriteElementString("td", sFolderWithPermission.FullPath);
                            }
                            else
                            {
                                writer.WriteStartElement("td");
                                writer.WriteAttributeString("class", "errorState");
                                writer.WriteString(sFolderWithPermission.FullPath);
                                writer.WriteEndElement(); // td
                            }

                            break;
                        //NOTE: WriteElementString: Write an element tag <tag></tag>
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.AccountType:
                            writer.WriteElementString("td", sFolderWithPermission.TypeString);
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.AccountName:
                            // A group account becomes a link to "#" plus its account name only
                            // when member data is included, the principal is a group that could
                            // have members, and it has members. Every other case falls through to
                            // a plain cell.
                            if (includeMemberData)
                            {
                                if (sFolderWithPermission.GetPrincipalDetails().Type ==
                                    SecurityPrincipalDetails.PrincipalType.GroupCouldHaveMembers &&
                                    sFolderWithPermission.HasGroupMembers)
                                {
                                    writer.WriteStartElement("td");
                                    writer.WriteStartElement("a");
                                    writer.WriteAttributeString("href",
                                        "#" + sFolderWithPermission.AccountName);
                                    writer.WriteString(sFolderWithPermission.AccountName);
                                    writer.WriteEndElement(); // a
                                    writer.WriteEndElement(); // td
                                    // This break leaves the switch, so the plain cell below is not
                                    // written as well.
                                    break;
                                }
                            }

                            writer.WriteElementString("td", sFolderWithPermission.AccountName);
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.DisplayName:
                            writer.WriteElementString("td", sFolderWithPermission.DisplayName);
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.Sid:
                            writer.WriteElementString("td", sFolderWithPermission.SidString);
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.ParentGroupName:
                            writer.WriteElementString("td",
                                sFolderWithPermission.ParentGroupNameOrNotAvail); // ParentGroup
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.AccessType:
                            writer.WriteElementString("td", sFolderWithPermission.AllowDenyString);
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.IsInherited:
                            writer.WriteElementString("td", sFolderWithPermission.IsInherited.ToString());
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.Owner:
                            writer.WriteElementString("td", sFolderWithPermission.Owner);
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.Depth:
                            writer.WriteElementString("td", sFolderWithPermission.Depth.ToString());
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.Modified:
                            writer.WriteElementString("td", sFolderWithPermission.Modified.ToString());
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.BasicPermissions:
                            writer.WriteStartElement("td");
                            // The cell's class is the CSS name paired with the node's background
                            // brush in the brush table. With no matching brush the tuple is
                            // default and the value is null.
                            var color
                                = descriptionColorStringAlistPairs.FirstOrDefault(e =>
                                    Equals(e.Item1, sFolderWithPermission.DescriptionBackGroundColor)).Item2;
                            writer.WriteAttributeString("class", color);
                            writer.WriteString(sFolderWithPermission.BasicPermissionDescription);
                            writer.WriteEndElement(); // td
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.AccessScope:
                            writer.WriteElementString("td", sFolderWithPermission.ScopeString);
                            break;
                        case FolderPermissionsColumn.FolderPermissionsColumnEnum.AdvancedPermissions:
                            writer.WriteElementString("td", sFolderWithPermission.GetAdvancedPermissionDescription());
                            break;
                    }
                }

                writer.WriteEndElement(); // tr
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one legend cell: an empty marker element with the given class, then the label
        /// text. Full end elements keep both tags explicit.
        /// </summary>
        private static void WriteLegendItemPart(string nameText, string divClassName, XmlWriter writer)
        {
            writer.WriteStartElement("td");
            writer.WriteStartElement(StringTable.Get(-1439001975));
            writer.WriteAttributeString("class", divClassName);
            writer.WriteFullEndElement();
            writer.WriteString(nameText);
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Writes a node's permission entries as a list of items, each with marker elements for
        /// inheritance, allow or deny, and principal type, then the name, permission and scope.
        /// When member data is not included, group members are written recursively inside their
        /// group's item.
        /// </summary>
        private void WriteMemberDataNotTree(XmlWriter writer, IList<PermissionsTreeNode> permissionNodes,
            bool includeMemberData,
            bool includeEmptyGroups)
        {
            writer.WriteStartElement(StringTable.Get(-1439001957));
            // Only visible entries are written, and with member data on, entries that have a
            // parent group are skipped. Items are sorted by display name.
            foreach (var sPerm in permissionNodes
                         .Where(x => x.IsNodeVisible && (!includeMemberData || string.IsNullOrEmpty(x.GetParentGroupName())))
                         .OrderBy(x => x.DisplayName)
                         .TakeWhile(_ => !AnyErrorCancel()))
            {
                writer.WriteStartElement(StringTable.Get(-1439001984));
                writer.WriteStartElement(StringTable.Get(-1439001975));
                writer.WriteAttributeString("class",
                    sPerm.IsInherited ? "divInherited" : "divNotInherited");
                writer.WriteFullEndElement();
                writer.WriteStartElement(StringTable.Get(-1439001975));
                // A null Allow reads as false through GetValueOrDefault, so it gets the deny
                // class.
                writer.WriteAttributeString("class",
                    sPerm.Allow.GetValueOrDefault() ? "divAllow" : "divDeny");
                writer.WriteFullEndElement();
                writer.WriteStartElement(StringTable.Get(-1439001975));
                writer.WriteAttributeString("class", sPerm.Type switch
                {
                    SecurityPrincipalDetails.PrincipalType.Profile => "profileText",
                    SecurityPrincipalDetails.PrincipalType.ComputerAccount => "computerText",
                    SecurityPrincipalDetails.PrincipalType.GroupCouldHaveMembers => "groupText",
                    SecurityPrincipalDetails.PrincipalType.FSPCouldntResolve => StringTable.Get(-1439002058),
                    SecurityPrincipalDetails.PrincipalType.FSPCouldResolve => "externaldomainText",
                    _ => "defaultText"
                });

                writer.WriteFullEndElement();
                // Because | binds tighter than &&, this reads: member data on, AND the principal
                // is a group that could have members, AND (it has members OR empty groups are
                // included). For example, an empty group links only when includeEmptyGroups is
                // true.
                if (includeMemberData && sPerm.GetPrincipalDetails().Type ==
                    SecurityPrincipalDetails.PrincipalType.GroupCouldHaveMembers && sPerm.HasGroupMembers |
                    includeEmptyGroups)
                {
                    writer.WriteStartElement("a");
                    writer.WriteAttributeString("href", "#" + sPerm.AccountName);
                    writer.WriteString(sPerm.DisplayName ?? string.Empty);
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteStartElement(StringTable.Get(-1439001975));
                    writer.WriteString(sPerm.DisplayName ?? string.Empty);
                    writer.WriteFullEndElement();
                }

                // The separator text between the name and the permission description comes from
                // the string table. The member heading in MemberDataPart uses the same one.
                writer.WriteString(StringTable.Get(-1439000401));
                writer.WriteStartElement(StringTable.Get(-1439001975));
                var color
                    = descriptionColorStringAlistPairs.FirstOrDefault(e =>
                        Equals(e.Item1, sPerm.DescriptionBackGroundColor)).Item2;
                writer.WriteAttributeString("class", color);
                writer.WriteString(sPerm.BasicPermissionDescription ?? string.Empty);
                writer.WriteFullEndElement();
                writer.WriteStartElement(StringTable.Get(-1439001975));
                writer.WriteAttributeString("class", "parentGroupText");
                writer.WriteString("(" + sPerm.ScopeString + ")");
                writer.WriteFullEndElement();
                // The recursive call passes false for includeMemberData, so at every nested level
                // members are expanded again and never rendered as links.
                if (!includeMemberData && sPerm.HasGroupMembers)
                {
                    WriteMemberDataNotTree(writer, sPerm.GroupMemberNodes, false, includeEmptyGroups);
                }

                writer.WriteEndElement();
            }

            // A full end element keeps an explicit closing tag even when no entry passed the
            // filter and the container is empty.
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Writes the report's opening summary paragraph: the scanned folder paths, the excluded
        /// folder paths and the scan summary, each as an element with a string-table prefix,
        /// separated by empty spans.
        /// </summary>
        private void HeaderPart(XmlWriter writer)
        {
            writer.WriteStartElement("p");
            writer.WriteAttributeString("class", StringTable.Get(-1439001652));
            // The folder path strings come from Project.Instance, while the scan summary below
            // comes from RetrieveProjectContext.
            writer.WriteElementString(StringTable.Get(-1439001794),
                StringTable.Get(-1439001180) + Project.Instance.FolderPathsString);
            writer.WriteElementString("span", string.Empty);
            writer.WriteElementString(StringTable.Get(-1439001794),
                StringTable.Get(-1439001188) + Project.Instance.ExcludedFolderPathsString);
            writer.WriteElementString("span", string.Empty);
            writer.WriteElementString(StringTable.Get(-1439001794),
                StringTable.Get(-1439001099) + RetrieveProjectContext().GetScanSummary());
            writer.WriteEndElement();
        }
    }
}
