/*
 * Renders a permissions report as one output file assembled from three parts: the header template,
 * a body of markup, and the footer template. WriteReport checks both templates, copies the header
 * lines into the output with tokens replaced, has WriteBody write the body through an XmlWriter
 * into a temporary file, appends that file's bytes, and then writes the footer. WriteBody calls
 * one writer per enabled section in a fixed order and checks atf() between sections; most section
 * writers also check it before each row and stop early. The names written by WriteAnchor and
 * WritePrincipalDetails are the targets of the overview links and of the group-name links in the
 * folder sections. Static fields hold the column lists, anchor names and template token table that
 * every instance shares.
 */
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Xml;

namespace Views;

/// <summary>
/// Report exporter that produces HTML. The only per-instance field declared here is exportMode;
/// every other field is static and is set once by the static constructor.
/// </summary>
public sealed class HtmlReportWriter : ReportExportBase
{
    /// <summary>
    /// Selects the layout WriteFolders uses for the folder section. Tree draws a nested list with
    /// colour swatches, and Table draws one flat row per permission entry. The value stays Tree
    /// until SetExportMode is called.
    /// </summary>
    private HTMLExportMode exportMode = HTMLExportMode.Tree;

    /// <summary>
    /// Holds every FilePermissionsDiffColumnEnum value, cached so that WriteFilePermissions can
    /// build each file's nested difference table without calling Enum.GetValues again. The array
    /// order sets both the header order and the cell order.
    /// </summary>
    private static readonly FilePermissionsDiffColumnEnum[] diffColumns;

    /// <summary>
    /// Holds every FileOverExposedColumnEnum value, cached the same way for the nested over-exposed
    /// table. Its order drives both the TH row and each TD row.
    /// </summary>
    private static readonly FileOverExposedColumnEnum[] overExposedColumns;

    /// <summary>
    /// Anchor name for the folder section. The overview href is "#" plus this value, and
    /// WriteAnchor writes the same value as the name attribute, so both sides read this one field.
    /// </summary>
    private static readonly string foldersAnchor;

    /// <summary>
    /// Anchor for the file permissions section, built the same way as foldersAnchor.
    /// </summary>
    private static readonly string filePermissionsAnchor;

    /// <summary>
    /// Anchor for the ownership section, built the same way as foldersAnchor.
    /// </summary>
    private static readonly string ownershipAnchor;

    /// <summary>
    /// Anchor for the share permissions section, built the same way as foldersAnchor.
    /// </summary>
    private static readonly string sharePermissionsAnchor;

    /// <summary>
    /// Anchor for the principals section, built the same way as foldersAnchor.
    /// </summary>
    private static readonly string principalsAnchor;

    /// <summary>
    /// Anchor for the log section, built the same way as foldersAnchor.
    /// </summary>
    private static readonly string logsAnchor;

    /// <summary>
    /// Token and value pairs for the header and footer templates. Column 0 holds the text to search
    /// for and column 1 holds its replacement. Row 0 is the report time, row 1 is the application
    /// name with version, and row 2 is the plain application name.
    /// </summary>
    private static readonly string[,] templateReplacements;

    /// <summary>
    /// Everything here runs once per process. WriteReport refreshes the timestamp in
    /// templateReplacements before each report, so each report shows its own time.
    /// </summary>
    static HtmlReportWriter()
    {
        // Enum.GetValues returns the members sorted by their underlying values, so that sort order
        // becomes the column order of the nested tables.
        diffColumns = Enum.GetValues<FilePermissionsDiffColumnEnum>();
        overExposedColumns = Enum.GetValues<FileOverExposedColumnEnum>();
        // Each anchor is its section label with every occurrence of one shared looked-up substring
        // removed. WriteOverview shows that same label as link text, and the section writer shows
        // it as its heading.
        foldersAnchor = StringLookup.chd(-492109587).Replace(StringLookup.chd(-492108399), string.Empty);
        filePermissionsAnchor = StringLookup.chd(-492109580).Replace(StringLookup.chd(-492108399), string.Empty);
        ownershipAnchor = StringLookup.chd(-492109667).Replace(StringLookup.chd(-492108399), string.Empty);
        sharePermissionsAnchor = StringLookup.chd(-492109649).Replace(StringLookup.chd(-492108399), string.Empty);
        principalsAnchor = StringLookup.chd(-492109637).Replace(StringLookup.chd(-492108399), string.Empty);
        logsAnchor = StringLookup.chd(-492109548).Replace(StringLookup.chd(-492108399), string.Empty);
        // Rows 1 and 2 keep these values for the whole process lifetime. ApplyTemplateReplacements
        // walks the rows in this order.
        templateReplacements = new string[3, 2]
        {
            { StringLookup.chd(-492101730), DateTime.Now.ToString(CultureInfo.CurrentCulture) },
            { StringLookup.chd(-492101724), GlobalStrings.ApplicationNameWithVersion },
            { StringLookup.chd(-492102068), GlobalStrings.ApplicationName }
        };
    }

    public HTMLExportMode GetExportMode() => exportMode;

    /// <summary>
    /// WriteFolders reads this value each time a report is written, so a change takes effect on the
    /// next WriteReport call.
    /// </summary>
    public void SetExportMode(HTMLExportMode mode)
    {
        exportMode = mode;
    }

    /// <summary>
    /// Maps the classification of a rights and scope pair to one of four looked-up style strings.
    /// The checks run in priority order: when akn is set, its style wins even if other flags are
    /// also set. After that come ako or aks, then akt, then akr, akq or akp. With no flag set, the
    /// result is the same style as akt.
    /// </summary>
    private static string GetBasicPermissionsStyle(FileSystemRights rights, ApplyScope scope)
    {
        AccessClassifier.AccessClassification classification = AccessClassifier.ake(rights, scope);
        if (classification.akn)
        {
            return StringLookup.chd(-492102056);
        }

        if (classification.ako || classification.aks)
        {
            return StringLookup.chd(-492102062);
        }

        if (classification.akt)
        {
            return StringLookup.chd(-492102044);
        }

        if (classification.akr || classification.akq || classification.akp)
        {
            return StringLookup.chd(-492102018);
        }

        return StringLookup.chd(-492102044);
    }

    /// <summary>
    /// Rewrites a template line in place, applying each token row in order. A later row searches
    /// text that earlier rows have already changed, so a replacement value that contains a later
    /// row's token would be replaced again. The Contains test skips the Replace call for lines that
    /// lack the token.
    /// </summary>
    private static void ApplyTemplateReplacements(ref string line)
    {
        for (int row = 0; row < templateReplacements.GetLength(0); row++)
        {
            if (line.Contains(templateReplacements[row, 0]))
            {
                line = line.Replace(templateReplacements[row, 0], templateReplacements[row, 1]);
            }
        }
    }

    /// <summary>
    /// Builds the complete report file at the path that settings.cti() returns.
    /// </summary>
    public override void WriteReport(ReportSettings settings)
    {
        string templatePath = PathHelper.GetAppTemplatePath();
        string path = Path.Combine(templatePath, GlobalStrings.HtmlHeaderFileName);
        string path2 = Path.Combine(templatePath, GlobalStrings.HtmlFooterFileName);
        // Validation runs before File.Create, so a missing or oversized template throws without
        // creating or truncating the output file.
        ValidateTemplates(path, path2);
        // Overwrites the shared timestamp so that the header and footer show when this report
        // started, not when the class was first used.
        templateReplacements[0, 1] = DateTime.Now.ToString(CultureInfo.CurrentCulture);
        using FileStream fileStream = File.Create(settings.cti());
        // Compression is requested on the open handle before any byte is written. The call's
        // result is not checked here, so the report is written either way.
        if (GlobalSettings.Instance.EnableNtfsCompression)
        {
            NtfsHelper.TryEnableCompression(fileStream.SafeFileHandle);
        }

        using StreamWriter streamWriter = new StreamWriter(fileStream);
        // WriteHeader ends with a flush. That flush must happen before the raw byte copy below;
        // otherwise buffered header text would reach the file after the body.
        WriteHeader(path, streamWriter);
        // The body is staged in a file with a fixed name in the temp folder, so its bytes can be
        // appended after the header.
        string tempPic = Path.Combine(Path.GetTempPath(), "ReportTempPic.png");
        try
        {
            // WriteBody creates or overwrites the temp file, and its XmlWriter closes the file
            // before returning, which lets the file be opened for reading next.
            WriteBody(settings, tempPic);
            using FileStream bodyStream = File.OpenRead(tempPic);
            // Copying to BaseStream bypasses the StreamWriter's encoder, so the body bytes go into
            // the file exactly as the XmlWriter encoded them.
            bodyStream.CopyTo(streamWriter.BaseStream);
            streamWriter.Flush();
        }
        finally
        {
            // The temp file is removed on both success and failure, and the delete is wrapped in
            // LanguageUtils.IgnoreErrors.
            LanguageUtils.IgnoreErrors(() => PathCommon.DeleteFilePathLong(tempPic, true));
        }

        // The footer follows the body. If WriteBody threw, control leaves before this line and the
        // file keeps only the flushed header.
        WriteFooter(path2, streamWriter);
    }

    /// <summary>
    /// Copies the footer template line by line under the same rules as WriteHeader: empty lines are
    /// dropped, and every other line gets token replacement and has its surrounding whitespace
    /// trimmed. A line holding only spaces is not empty, so it still produces a blank output line.
    /// </summary>
    private static void WriteFooter(string templatePath, TextWriter output)
    {
        using StreamReader streamReader = new StreamReader(templatePath);
        string line;
        while ((line = streamReader.ReadLine()) != null)
        {
            if (!string.IsNullOrEmpty(line))
            {
                ApplyTemplateReplacements(ref line);
                output.WriteLine(line.Trim());
            }
        }

        // Pushes the footer into the file stream before the using declarations in WriteReport
        // dispose it.
        output.Flush();
    }

    /// <summary>
    /// Handles lines the same way as WriteFooter. Trimming happens after replacement, so whitespace
    /// at either end of a replacement value is removed as well.
    /// </summary>
    private static void WriteHeader(string templatePath, TextWriter output)
    {
        using StreamReader streamReader = new StreamReader(templatePath);
        string line;
        while ((line = streamReader.ReadLine()) != null)
        {
            if (!string.IsNullOrEmpty(line))
            {
                ApplyTemplateReplacements(ref line);
                output.WriteLine(line.Trim());
            }
        }

        // This flush is what puts the header ahead of the body bytes that WriteReport copies
        // straight into the base stream.
        output.Flush();
    }

    /// <summary>
    /// Writes every report section as markup to outputPath, in a fixed order: project info,
    /// overview, folders, file permissions, ownership, share permissions, principals, log, then the
    /// owner-group sections. Each section after the overview is skipped when its setting is off or
    /// when atf() returns true at that point.
    /// </summary>
    private void WriteBody(ReportSettings settings, string outputPath)
    {
        using FileStream output = new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.None);
        // The temp file gets the same compression request as the final report file.
        if (GlobalSettings.Instance.EnableNtfsCompression)
        {
            NtfsHelper.TryEnableCompression(output.SafeFileHandle);
        }

        // The body is a fragment placed inside the templates. It has no XML declaration, and Auto
        // conformance lets many top-level elements follow one another. Indentation is off, and
        // characters are not checked against the XML character range. CloseOutput makes disposing
        // the XmlWriter close the FileStream as well.
        XmlWriterSettings writerSettings = new XmlWriterSettings
        {
            Indent = false,
            OmitXmlDeclaration = true,
            CheckCharacters = false,
            ConformanceLevel = ConformanceLevel.Auto,
            CloseOutput = true
        };
        using XmlWriter xmlWriter = XmlWriter.Create(output, writerSettings);
        // Project info and the overview are written before the first atf() check, so they appear
        // in every body.
        WriteProjectInfo(xmlWriter);
        WriteOverview(xmlWriter, settings);
        // atf() is consulted before each section; once it returns true, no later section starts.
        if (settings.IncludeFolderData && !atf())
        {
            // IncludePrincipalsReport is passed as linkGroups. Group names therefore become links
            // only when the principals section, which writes the matching anchors, is part of the
            // report.
            WriteFolders(settings.FolderPermissionsColumns, xmlWriter, settings.IncludePrincipalsReport, settings.ctm(), settings.IncludePermissionsTableGroupMembers);
        }

        if (settings.IncludeFilePermissionsData && !atf())
        {
            WriteFilePermissions(settings.FilePermissionsColumns, settings.IncludeFilePermissionsDiffData, settings.IncludeOverexposedFilePermissions, xmlWriter);
        }

        if (settings.IncludeOwnerData && !atf())
        {
            WriteOwnership(settings.OwnerReportColumns, xmlWriter);
        }

        if (settings.IncludeSharePermissionsData && !atf())
        {
            WriteSharePermissions(settings.SharePermissionsColumns, xmlWriter);
        }

        if (settings.IncludePrincipalsReport && !atf())
        {
            WritePrincipals(xmlWriter, settings);
        }

        if (settings.IncludeEventLogData && !atf())
        {
            WriteLogSection(xmlWriter);
        }

        if (!atf())
        {
            // Owner-group sections have no setting of their own; they are written whenever atf()
            // is still false.
            WriteAdditionalSections(xmlWriter, settings);
        }
    }

    /// <summary>
    /// Checks both templates before any output exists. Each file must exist and be at most 1048576
    /// bytes (1024 × 1024). A file of exactly that size passes, and one byte more throws. A missing
    /// file raises FileNotFoundException carrying its path.
    /// </summary>
    private static void ValidateTemplates(string headerPath, string footerPath)
    {
        if (!PathCommon.GetFileExistsLong(headerPath))
        {
            throw new FileNotFoundException(StringLookup.chd(-492102116), headerPath);
        }

        if (!PathCommon.GetFileExistsLong(footerPath))
        {
            throw new FileNotFoundException(StringLookup.chd(-492101942), footerPath);
        }

        if (new FileInfo(headerPath).Length > 1048576)
        {
            throw new Exception($"{StringLookup.chd(-492101904)}{1048576.ToString(StringLookup.chd(-492101958))}{StringLookup.chd(-492102323)}");
        }

        if (new FileInfo(footerPath).Length > 1048576)
        {
            throw new Exception($"{StringLookup.chd(-492102336)}{1048576.ToString(StringLookup.chd(-492101958))}{StringLookup.chd(-492102323)}");
        }
    }

    /// <summary>
    /// Writes the log section: an anchor, a heading, and a four-column table with one row per
    /// Logger entry, oldest first. OrderBy is stable, so entries with equal times keep their logged
    /// order.
    /// </summary>
    private void WriteLogSection(XmlWriter writer)
    {
        WriteAnchor(writer, logsAnchor);
        writer.WriteElementString("Heading", StringLookup.chd(-492109548));
        writer.WriteStartElement("Table");
        writer.WriteStartElement("TR");
        writer.WriteElementString("TH", StringLookup.chd(-492109532));
        writer.WriteElementString("TH", StringLookup.chd(-492109511));
        writer.WriteElementString("TH", StringLookup.chd(-492109362));
        writer.WriteElementString("TH", StringLookup.chd(-492109348));
        writer.WriteEndElement();
        // When there are no entries, a single row carries the no-items text, and its colspan comes
        // from a looked-up string.
        if (Logger.Instance.LogEntries.Count == 0)
        {
            writer.WriteStartElement("TR");
            writer.WriteStartElement("TD");
            writer.WriteAttributeString("colspan", StringLookup.chd(-492102200));
            writer.WriteString(GlobalStrings.NoItemsText);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        else
        {
            // atf() is checked before each row. A stop leaves a partial table that the final
            // WriteEndElement still closes properly, so the markup stays balanced.
            foreach (LogEntry entry in Logger.Instance.LogEntries.OrderBy((LogEntry logEntry) => logEntry.DateTime))
            {
                if (atf())
                {
                    break;
                }

                writer.WriteStartElement("TR");
                // The timestamp is formatted with a looked-up format string and the current
                // culture.
                writer.WriteElementString("TD", entry.DateTime.ToString(StringLookup.chd(-492101863)));
                writer.WriteElementString("TD", entry.SeverityString);
                writer.WriteElementString("TD", entry.Message);
                writer.WriteElementString("TD", entry.RelatedPath);
                writer.WriteEndElement();
            }
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes a linked index of the included sections, followed by links to each owner group.
    /// Nothing is written unless at least two sections are included. For example, with only folders
    /// included the count is 1, so neither the section links nor the owner-group links appear. The
    /// six entries follow the order in which WriteBody writes the sections.
    /// </summary>
    private static void WriteOverview(XmlWriter writer, ReportSettings settings)
    {
        (string Label, string Url, bool Include)[] sections = new (string, string, bool)[6]
        {
            (StringLookup.chd(-492109587), foldersAnchor, settings.IncludeFolderData),
            (StringLookup.chd(-492109580), filePermissionsAnchor, settings.IncludeFilePermissionsData),
            (StringLookup.chd(-492109667), ownershipAnchor, settings.IncludeOwnerData),
            (StringLookup.chd(-492109649), sharePermissionsAnchor, settings.IncludeSharePermissionsData),
            (StringLookup.chd(-492109637), principalsAnchor, settings.IncludePrincipalsReport),
            (StringLookup.chd(-492109548), logsAnchor, settings.IncludeEventLogData)
        };
        if (sections.Count(sc => sc.Include) > 1)
        {
            writer.WriteElementString("Heading", StringLookup.chd(-492102208));
            bool isFirst = true;
            // BR elements separate the links, and isFirst stops a break from appearing before the
            // first link. The hrefs point at the static anchors that WriteAnchor writes.
            foreach (var (label, anchor, _) in sections.Where(sc => sc.Include))
            {
                if (!isFirst)
                {
                    // With an empty string, WriteElementString emits a self-closing BR.
                    writer.WriteElementString("BR", string.Empty);
                }

                writer.WriteStartElement("A");
                writer.WriteAttributeString("href", "#" + anchor);
                writer.WriteString(label);
                writer.WriteEndElement();
                isFirst = false;
            }

            // WriteAdditionalSections makes the same call. Here the group's
            // __n8201be45517b5a3a1da2a80c() value becomes the href target, and there it becomes
            // the anchor name, so the links resolve when both calls return the same groups.
            List<OwnerGroup> groups = ReportBuilder.avr(settings);
            if (groups.Count > 0)
            {
                // Two breaks separate the group links from the section links; after that, each
                // group link is preceded by its own break.
                writer.WriteElementString("BR", string.Empty);
                writer.WriteElementString("BR", string.Empty);
                writer.WriteElementString("Paragraph", StringLookup.chd(-492101769));
                foreach (OwnerGroup group in groups)
                {
                    writer.WriteElementString("BR", string.Empty);
                    writer.WriteStartElement("A");
                    writer.WriteAttributeString("href", "#" + group.__n8201be45517b5a3a1da2a80c());
                    writer.WriteString(group.__ned20547114e7db3c56ece20b());
                    writer.WriteEndElement();
                }
            }
        }
    }

    /// <summary>
    /// Writes the share permissions table: a header row from the chosen columns, then one row per
    /// share entry sorted by Server and then by Name. Each row gets one cell per column, in the
    /// same order as the headers, so the cells line up with their headings.
    /// </summary>
    private void WriteSharePermissions(IReadOnlyList<SharePermissionsColumn> columns, XmlWriter writer)
    {
        WriteAnchor(writer, sharePermissionsAnchor);
        writer.WriteElementString("Heading", StringLookup.chd(-492109649));
        writer.WriteStartElement("Table");
        WriteColumnHeaders(columns, writer);
        if (ath().ShareSecurityEntries.Count == 0)
        {
            // The no-data row spans every selected column, so the message covers the full table
            // width.
            WriteNoDataRow(columns, writer);
        }
        else
        {
            // Each switch arm assigns value before it is used. An option with no arm throws
            // InvalidEnumArgumentException, which ends the whole report rather than dropping one
            // cell.
            string value;
            foreach (ShareEntry share in ath().ShareSecurityEntries.OrderBy((ShareEntry on) => on.Server).ThenBy((ShareEntry entry) => entry.Name))
            {
                if (atf())
                {
                    break;
                }

                writer.WriteStartElement("TR");
                for (int i = 0; i < columns.Count; i++)
                {
                    SharePermissionsColumn column = columns[i];
                    switch (column.SharePermissionsColumnOption)
                    {
                        case SharePermissionsColumnEnum.Computer:
                            value = share.Server;
                            break;
                        case SharePermissionsColumnEnum.Name:
                            value = share.Name;
                            break;
                        case SharePermissionsColumnEnum.Principal:
                            value = share.Principal;
                            break;
                        case SharePermissionsColumnEnum.Rights:
                            value = share.RightsString;
                            break;
                        case SharePermissionsColumnEnum.Access:
                            value = share.AccessString;
                            break;
                        case SharePermissionsColumnEnum.Owner:
                            value = share.Owner;
                            break;
                        case SharePermissionsColumnEnum.Path:
                            value = share.FolderPath;
                            break;
                        default:
                            throw new InvalidEnumArgumentException();
                    }

                    writer.WriteElementString("TD", value);
                }

                writer.WriteEndElement();
            }
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes an empty A element whose name is the link target. WriteFullEndElement forces an
    /// explicit closing tag, because HTML parsers do not honour a self-closing A and would treat
    /// the content that follows as part of the anchor.
    /// </summary>
    private static void WriteAnchor(XmlWriter writer, string anchorName)
    {
        writer.WriteStartElement("A");
        writer.WriteAttributeString("name", anchorName);
        writer.WriteAttributeString("style", "text-decoration:none");
        writer.WriteFullEndElement();
    }

    /// <summary>
    /// Writes the ownership table. For each owner, sorted by Name, it writes a bold row spanning
    /// all columns with the owner's label, then one row per file type sorted by Size from largest
    /// to smallest. atf() is checked only between owners, so once an owner's file-type rows start,
    /// they are always finished.
    /// </summary>
    private void WriteOwnership(IReadOnlyList<OwnerReportColumn> columns, XmlWriter writer)
    {
        WriteAnchor(writer, ownershipAnchor);
        writer.WriteElementString("Heading", StringLookup.chd(-492109667));
        writer.WriteStartElement("Table");
        WriteColumnHeaders(columns, writer);
        if (ath().cuy().Count == 0)
        {
            WriteNoDataRow(columns, writer);
        }
        else
        {
            foreach (OwnerData owner in ath().cuy().OrderBy((OwnerData @or) => @or.Name))
            {
                if (atf())
                {
                    break;
                }

                writer.WriteStartElement("TR");
                writer.WriteStartElement("TD");
                // The colspan equals the number of selected columns, so the label row stretches
                // across the whole table.
                writer.WriteAttributeString("colspan", columns.Count.ToString());
                writer.WriteAttributeString("style", "font-weight:bold;");
                writer.WriteValue(owner.Label);
                writer.WriteEndElement();
                writer.WriteEndElement();
                foreach (FileTypeData fileType in owner.FileTypeList.Values.OrderByDescending((FileTypeData data) => data.Size))
                {
                    writer.WriteStartElement("TR");
                    for (int i = 0; i < columns.Count; i++)
                    {
                        OwnerReportColumn column = columns[i];
                        string text;
                        switch (column.OwnerReportColumnEnumOption)
                        {
                            case OwnerReportColumnEnum.Name:
                                text = fileType.ExtLabel;
                                break;
                            case OwnerReportColumnEnum.Size:
                                text = fileType.SizeLabel;
                                break;
                            case OwnerReportColumnEnum.Count:
                                text = fileType.CountLabel;
                                break;
                            default:
                                throw new InvalidEnumArgumentException();
                        }

                        writer.WriteElementString("TD", text);
                    }

                    writer.WriteEndElement();
                }
            }
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the file permissions table, one row per file sorted by FullPath. Each file can get up
    /// to two extra rows beneath it: a nested table of permission differences, and a nested table
    /// of over-exposed entries. Each extra row appears only when its flag is set and the file has
    /// matching data.
    /// </summary>
    private void WriteFilePermissions(IReadOnlyList<FilePermissionsColumn> columns, bool includeDiffs, bool includeOverExposed, XmlWriter writer)
    {
        WriteAnchor(writer, filePermissionsAnchor);
        writer.WriteElementString("Heading", StringLookup.chd(-492109580));
        writer.WriteStartElement("Table");
        WriteColumnHeaders(columns, writer);
        // anyRows becomes true only after a file passes the atf() check. If atf() is already true
        // before the first file, the table gets the no-data row instead of staying empty.
        bool anyRows = false;
        // text is shared by the main cells and both nested tables; each switch assigns it before
        // it is written.
        string text;
        foreach (FileEntry file in ath().cuz().OrderBy((FileEntry entry) => entry.FullPath))
        {
            if (atf())
            {
                break;
            }

            anyRows = true;
            writer.WriteStartElement("TR");
            // For example, with includeDiffs true and includeOverExposed false, a file that has
            // both diffs and over-exposed entries gets a bold italic row followed only by the diff
            // subtable.
            if ((includeDiffs && file.HasDiffPermissions) || (includeOverExposed && file.HasOverExposedEntries))
            {
                writer.WriteAttributeString("style", "font-weight:bold;font-style:italic");
            }

            for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
            {
                FilePermissionsColumn column = columns[columnIndex];
                switch (column.FilePermissionsColumnOption)
                {
                    case FilePermissionsColumnEnum.Name:
                        text = file.Name;
                        break;
                    case FilePermissionsColumnEnum.IsInherited:
                        text = file.IsInherited.ToString();
                        break;
                    case FilePermissionsColumnEnum.IsOverexposed:
                        text = file.IsOverExposed.ToString();
                        break;
                    case FilePermissionsColumnEnum.Owner:
                        text = file.Owner;
                        break;
                    case FilePermissionsColumnEnum.Modified:
                        text = file.Modified.ToString();
                        break;
                    case FilePermissionsColumnEnum.Reason:
                        text = file.ReasonString;
                        break;
                    case FilePermissionsColumnEnum.Folder:
                        text = file.FolderPath;
                        break;
                    default:
                        throw new InvalidEnumArgumentException();
                }

                writer.WriteElementString("TD", text);
            }

            writer.WriteEndElement();
            // The nested table sits inside one cell that spans all the main columns, so it takes
            // the full row width. Its headers are the descriptions of every diff column, in
            // diffColumns order.
            if (includeDiffs && file.HasDiffPermissions)
            {
                writer.WriteStartElement("TR");
                writer.WriteStartElement("TD");
                writer.WriteAttributeString("style", "font-weight:bold;font-style:italic");
                writer.WriteAttributeString("colspan", columns.Count.ToString());
                writer.WriteStartElement("Table");
                writer.WriteAttributeString("style", "font-weight:bold;font-style:italic");
                writer.WriteStartElement("TR");
                foreach (FilePermissionsDiffColumnEnum diffColumn in diffColumns)
                {
                    writer.WriteElementString("TH", EnumHelper.GetEnumDescription(diffColumn, false));
                }

                writer.WriteEndElement();
                // A null diff list still leaves a nested table that holds only its header row.
                if (file.FilePermissionsDiffs != null)
                {
                    for (int i = 0; i < file.FilePermissionsDiffs.Count; i++)
                    {
                        var diff = file.FilePermissionsDiffs[i];
                        writer.WriteStartElement("TR");
                        foreach (FilePermissionsDiffColumnEnum diffColumn in diffColumns)
                        {
                            // A column value added to the enum without an arm here throws when it
                            // is reached, because diffColumns always holds every enum value.
                            text = diffColumn switch
                            {
                                FilePermissionsDiffColumnEnum.Difference => diff.ReasonString,
                                FilePermissionsDiffColumnEnum.Account => diff.AccountName,
                                FilePermissionsDiffColumnEnum.Type => diff.AllowDenyString,
                                FilePermissionsDiffColumnEnum.Inherited => diff.IsInherited.ToString(),
                                FilePermissionsDiffColumnEnum.Access => diff.BasicPermissionDescription,
                                FilePermissionsDiffColumnEnum.Scope => diff.ScopeString,
                                _ => throw new InvalidEnumArgumentException(),
                            };
                            writer.WriteElementString("TD", text);
                        }

                        writer.WriteEndElement();
                    }
                }

                // These three calls close the nested Table, the spanning TD and the TR, in that
                // order, matching the three starts above.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            // A file with no over-exposed subtable to show moves on to the next file here.
            if (!includeOverExposed || !file.HasOverExposedEntries)
            {
                continue;
            }

            // Uses the same spanning-cell layout as the diff subtable, with columns taken from
            // overExposedColumns.
            writer.WriteStartElement("TR");
            writer.WriteStartElement("TD");
            writer.WriteAttributeString("style", "font-weight:bold;font-style:italic");
            writer.WriteAttributeString("colspan", columns.Count.ToString());
            writer.WriteStartElement("Table");
            writer.WriteAttributeString("style", "font-weight:bold;font-style:italic");
            writer.WriteStartElement("TR");
            foreach (FileOverExposedColumnEnum overExposedColumn in overExposedColumns)
            {
                writer.WriteElementString("TH", EnumHelper.GetEnumDescription(overExposedColumn, false));
            }

            writer.WriteEndElement();
            if (file.OverExposedEntries != null)
            {
                for (int j = 0; j < file.OverExposedEntries.Count; j++)
                {
                    FileOverExposedEntry overExposedEntry = file.OverExposedEntries[j];
                    writer.WriteStartElement("TR");
                    foreach (FileOverExposedColumnEnum overExposedColumn in overExposedColumns)
                    {
                        text = overExposedColumn switch
                        {
                            FileOverExposedColumnEnum.Account => overExposedEntry.AccountName,
                            FileOverExposedColumnEnum.Threshold => overExposedEntry.ThresholdDescription,
                            FileOverExposedColumnEnum.GrantedAccess => overExposedEntry.BasicPermissionDescription,
                            FileOverExposedColumnEnum.Type => overExposedEntry.AllowDenyString,
                            FileOverExposedColumnEnum.Scope => overExposedEntry.ScopeString,
                            FileOverExposedColumnEnum.Inherited => overExposedEntry.IsInherited.ToString(),
                            _ => throw new InvalidEnumArgumentException(),
                        };
                        writer.WriteElementString("TD", text);
                    }

                    writer.WriteEndElement();
                }
            }

            // Closes the nested Table, the spanning TD and the TR of the over-exposed block.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        // This runs after the loop only when no file row was written.
        if (!anyRows)
        {
            WriteNoDataRow(columns, writer);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes one TH per column using ColumnDescription. Each section's column list can be passed
    /// here because IReadOnlyList&lt;T&gt; is covariant, so it accepts a list of any type derived
    /// from ColumnHeader.
    /// </summary>
    private static void WriteColumnHeaders(IReadOnlyList<ColumnHeader> columns, XmlWriter writer)
    {
        writer.WriteStartElement("TR");
        for (int i = 0; i < columns.Count; i++)
        {
            ColumnHeader column = columns[i];
            writer.WriteElementString("TH", column.ColumnDescription);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes one row whose single cell spans columns.Count columns and holds the no-items text.
    /// </summary>
    private static void WriteNoDataRow(IReadOnlyCollection<ColumnHeader> columns, XmlWriter writer)
    {
        writer.WriteStartElement("TR");
        writer.WriteStartElement("TD");
        writer.WriteAttributeString("colspan", columns.Count.ToString());
        writer.WriteString(GlobalStrings.NoItemsText);
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes one folder's permission entries as a table sorted by DisplayName. Each row starts
    /// with three empty coloured cells showing inheritance, allow or deny, and principal type. Then
    /// come the name, the basic permissions styled by GetBasicPermissionsStyle, and the scope.
    /// </summary>
    private void WritePermissionNodes(XmlWriter writer, IList<PermissionNodeBase> nodes, bool linkGroups, bool showAllPrincipals, bool expandGroupMembers)
    {
        writer.WriteStartElement("Table");
        writer.WriteAttributeString("style", "border-collapse: collapse; border: solid 1pt");
        // With expandGroupMembers on, entries that have a ParentGroupName are filtered out here,
        // because WriteGroupMemberNodes lists them under their group. With it off, every entry is
        // kept.
        foreach (PermissionNodeBase node in nodes.Where((PermissionNodeBase n) => !expandGroupMembers || string.IsNullOrEmpty(n.ParentGroupName)).OrderBy((PermissionNodeBase n) => n.DisplayName))
        {
            if (atf())
            {
                break;
            }

            // expand needs both the option and members to list, so a group without members gets an
            // ordinary row.
            bool expand = expandGroupMembers && node.HasGroupMembers;
            writer.WriteStartElement("TR");
            // The two extra elements wrap this entry's own cells and leave room for the member
            // table after them. Both are closed further down, only when expand is true, which
            // keeps the nesting balanced.
            if (expand)
            {
                writer.WriteStartElement(StringLookup.chd(-492102633));
                writer.WriteAttributeString("style", "border: dotted 1pt");
                writer.WriteStartElement(StringLookup.chd(-492102593));
            }

            writer.WriteStartElement("TD");
            // The swatch colours match the legend that WriteFolders draws: #EBEBF5 for inherited
            // entries and white otherwise.
            writer.WriteAttributeString("style", node.IsInherited ? "background-color: #EBEBF5" : "background-color: white");
            writer.WriteFullEndElement();
            writer.WriteStartElement("TD");
            // Allow is nullable, and GetValueOrDefault turns null into false, so an entry without
            // a value shows the deny colour #F2DEDE.
            writer.WriteAttributeString("style", node.Allow.GetValueOrDefault() ? "background-color: #DFF0D8" : "background-color: #F2DEDE");
            writer.WriteFullEndElement();
            writer.WriteStartElement("TD");
            // Principal-type colour. Any type not listed falls back to #e0e0e0, the same colour as
            // Computer.
            writer.WriteAttributeString("style", node.Type switch
            {
                SecurityPrincipalDetails.PrincipalType.User => "background-color: white",
                SecurityPrincipalDetails.PrincipalType.WellKnownGroup => "background-color: #f4f4f4",
                SecurityPrincipalDetails.PrincipalType.Group => "background-color: #B3FFB0",
                SecurityPrincipalDetails.PrincipalType.Computer => "background-color: #e0e0e0",
                SecurityPrincipalDetails.PrincipalType.ComputerGroup => "background-color: #f4f4f4",
                SecurityPrincipalDetails.PrincipalType.MercuryIptMeeting => "background-color: #FFFFBA",
                SecurityPrincipalDetails.PrincipalType.MercuryIptMeetingRole => "background-color: #FFFFBA",
                SecurityPrincipalDetails.PrincipalType.MercuryRooClassic => "background-color: #FFFFBA",
                SecurityPrincipalDetails.PrincipalType.MercuryRooClassicRole => "background-color: #FFFFBA",
                _ => "background-color: #e0e0e0",
            });
            writer.WriteFullEndElement();
            // The name becomes a link only for groups, and only when the group has members or
            // showAllPrincipals is set. The href is "#" plus AccountName, matching the name
            // attribute written by WritePrincipalDetails. The single | evaluates both operands,
            // with the same result as ||.
            if (linkGroups && node.fhk().Type == SecurityPrincipalDetails.PrincipalType.Group && (node.HasGroupMembers | showAllPrincipals))
            {
                writer.WriteStartElement("TD");
                writer.WriteStartElement("A");
                writer.WriteAttributeString("href", "#" + node.AccountName);
                writer.WriteString(node.DisplayName ?? string.Empty);
                writer.WriteEndElement();
                writer.WriteFullEndElement();
            }
            else
            {
                writer.WriteStartElement("TD");
                writer.WriteString(node.DisplayName ?? string.Empty);
                writer.WriteFullEndElement();
            }

            writer.WriteString("");
            writer.WriteStartElement("TD");
            // The cell's colour comes from the raw rights and scope returned by fhi() and fhg(),
            // while its text is the precomputed description.
            writer.WriteAttributeString("style", GetBasicPermissionsStyle(node.fhi(), node.fhg()));
            writer.WriteString(node.BasicPermissionDescription ?? string.Empty);
            writer.WriteFullEndElement();
            writer.WriteStartElement("TD");
            writer.WriteAttributeString("style", StringLookup.chd(-492102633));
            // The scope text is wrapped between two looked-up strings.
            writer.WriteString(StringLookup.chd(-492102496) + node.ScopeString + StringLookup.chd(-492102469));
            writer.WriteFullEndElement();
            // Closes the inner wrapper, writes the member table inside the outer wrapper, and then
            // closes the outer wrapper.
            if (expand)
            {
                writer.WriteEndElement();
                WriteGroupMemberNodes(writer, node);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        writer.WriteFullEndElement();
    }

    /// <summary>
    /// Writes one row per member of the node's group, sorted by DisplayName. Only the type swatch
    /// and the name come from the member. The inheritance and allow swatches, the permissions cell
    /// and the scope are copied from the parent node, so every member row repeats the group entry's
    /// access.
    /// </summary>
    private void WriteGroupMemberNodes(XmlWriter writer, PermissionNodeBase node)
    {
        writer.WriteStartElement("Table");
        // atf() is checked for each member, so a long member list can stop partway through.
        foreach (SecurityPrincipalDetails member in node.fhk().GroupMembers.OrderBy((SecurityPrincipalDetails m) => m.DisplayName))
        {
            if (atf())
            {
                break;
            }

            writer.WriteStartElement("TR");
            writer.WriteStartElement("TD");
            writer.WriteAttributeString("style", node.IsInherited ? "background-color: #EBEBF5" : "background-color: white");
            writer.WriteFullEndElement();
            writer.WriteStartElement("TD");
            writer.WriteAttributeString("style", node.Allow.GetValueOrDefault() ? "background-color: #DFF0D8" : "background-color: #F2DEDE");
            writer.WriteFullEndElement();
            writer.WriteStartElement("TD");
            writer.WriteAttributeString("style", member.Type switch
            {
                SecurityPrincipalDetails.PrincipalType.User => "background-color: white",
                SecurityPrincipalDetails.PrincipalType.WellKnownGroup => "background-color: #f4f4f4",
                SecurityPrincipalDetails.PrincipalType.Group => "background-color: #B3FFB0",
                SecurityPrincipalDetails.PrincipalType.Computer => "background-color: #e0e0e0",
                SecurityPrincipalDetails.PrincipalType.ComputerGroup => "background-color: #f4f4f4",
                SecurityPrincipalDetails.PrincipalType.MercuryIptMeeting => "background-color: #FFFFBA",
                SecurityPrincipalDetails.PrincipalType.MercuryIptMeetingRole => "background-color: #FFFFBA",
                SecurityPrincipalDetails.PrincipalType.MercuryRooClassic => "background-color: #FFFFBA",
                SecurityPrincipalDetails.PrincipalType.MercuryRooClassicRole => "background-color: #FFFFBA",
                _ => "background-color: #e0e0e0",
            });
            writer.WriteFullEndElement();
            writer.WriteStartElement("TD");
            writer.WriteString(member.DisplayName ?? string.Empty);
            writer.WriteFullEndElement();
            writer.WriteString("");
            writer.WriteStartElement("TD");
            writer.WriteAttributeString("style", GetBasicPermissionsStyle(node.fhi(), node.fhg()));
            writer.WriteString(node.BasicPermissionDescription ?? string.Empty);
            writer.WriteFullEndElement();
            writer.WriteStartElement("TD");
            writer.WriteAttributeString("style", StringLookup.chd(-492102633));
            writer.WriteString(StringLookup.chd(-492102496) + node.ScopeString + StringLookup.chd(-492102469));
            writer.WriteFullEndElement();
            writer.WriteEndElement();
        }

        writer.WriteFullEndElement();
    }

    /// <summary>
    /// Writes the folder section heading, then either the coloured tree or the flat table,
    /// depending on GetExportMode(). Only the table layout uses the column list; the tree has fixed
    /// cells.
    /// </summary>
    private void WriteFolders(IReadOnlyList<FolderPermissionsColumn> columns, XmlWriter writer, bool linkGroups, bool showAllPrincipals, bool expandGroupMembers)
    {
        WriteAnchor(writer, foldersAnchor);
        writer.WriteElementString("Heading", StringLookup.chd(-492109587));
        if (GetExportMode() == HTMLExportMode.Tree)
        {
            writer.WriteStartElement("Table");
            writer.WriteStartElement("TR");
            // The legend pairs each swatch colour with a label, using the same colour strings that
            // WritePermissionNodes and WriteFolderTree use.
            WriteLegendItem("background-color: #DFF0D8", StringLookup.chd(-492102477), writer);
            WriteLegendItem("background-color: #F2DEDE", StringLookup.chd(-492102820), writer);
            WriteLegendItem("background-color: #EBEBF5", StringLookup.chd(-492102802), writer);
            WriteLegendItem("background-color: white", StringLookup.chd(-492102786), writer);
            writer.WriteFullEndElement();
            writer.WriteFullEndElement();
            // The tree is a UL with its markers turned off. WriteFolderTree is called with isFirst
            // set to true, so only the first top-level folder gets the extra attribute.
            writer.WriteStartElement("UL");
            writer.WriteAttributeString("style", "list-style-type: none");
            WriteFolderTree(writer, ath().RootFolderNodes, linkGroups, showAllPrincipals, expandGroupMembers, true);
            writer.WriteEndElement();
        }
        else
        {
            WriteFolderTable(columns, writer, linkGroups, expandGroupMembers);
        }
    }

    /// <summary>
    /// Writes one legend entry: an outer TD holding an empty coloured TD swatch, followed by the
    /// label text. WriteFullEndElement keeps the empty swatch cell from being written as
    /// self-closing.
    /// </summary>
    private static void WriteLegendItem(string style, string label, XmlWriter writer)
    {
        writer.WriteStartElement("TD");
        writer.WriteStartElement("TD");
        writer.WriteAttributeString("style", style);
        writer.WriteFullEndElement();
        writer.WriteString(label);
        writer.WriteFullEndElement();
    }

    /// <summary>
    /// Writes the given folders and, recursively, their children, so the element nesting mirrors
    /// the folder hierarchy and the recursion depth equals the folder depth. A folder with no
    /// visible permission entries anywhere beneath it is skipped together with its whole subtree.
    /// The remaining folders are sorted by FullPath.
    /// </summary>
    private void WriteFolderTree(XmlWriter writer, IList<FolderNode> folders, bool linkGroups, bool showAllPrincipals, bool expandGroupMembers, bool isFirst)
    {
        foreach (FolderNode folder in folders.Where((FolderNode f) => f.AnyPermissionsNodesVisibleRecursive).OrderBy((FolderNode f) => f.FullPath))
        {
            writer.WriteStartElement(StringLookup.chd(-492102633));
            // isFirst is a parameter copy, so clearing it affects only the later siblings in this
            // call. Recursive calls pass false, so at most one element in the whole tree gets this
            // attribute.
            if (isFirst)
            {
                writer.WriteAttributeString(StringLookup.chd(-492102867), StringLookup.chd(-492102867));
                isFirst = false;
            }

            writer.WriteStartElement(StringLookup.chd(-492102593));
            writer.WriteStartElement("TD");
            writer.WriteAttributeString("style", folder.IsInherited ? "background-color: #EBEBF5" : "background-color: white");
            writer.WriteFullEndElement();
            writer.WriteStartElement("TD");
            string stateStyle;
            // Picks a colour for the folder's state: Error, Canceled and Excluded each have their
            // own colour, and any other state is white.
            switch (folder.State)
            {
                case FolderNode.NodeState.Error:
                    stateStyle = "background-color: #f39d46";
                    break;
                case FolderNode.NodeState.Canceled:
                    stateStyle = "background-color: #CCC";
                    break;
                case FolderNode.NodeState.Excluded:
                    stateStyle = "background-color: #e0e0e0";
                    break;
                default:
                    stateStyle = "background-color: white";
                    break;
            }

            writer.WriteAttributeString("style", stateStyle);
            writer.WriteFullEndElement();
            writer.WriteString(folder.Name);
            writer.WriteEndElement();
            // Permission entries are written before the child folders, so a folder's own access
            // appears directly under its name.
            if (folder.AnyPermissionsNodesVisibleRecursive && folder.HasPermissionsNodes)
            {
                WritePermissionNodes(writer, folder.PermissionsNodes.Cast<PermissionNodeBase>().ToList(), linkGroups, showAllPrincipals, expandGroupMembers);
            }

            if (folder.HasFolderNodes)
            {
                WriteFolderTree(writer, folder.ChildFolderNodes, linkGroups, showAllPrincipals, expandGroupMembers, false);
            }

            // Closes the folder element opened at the top of the loop, after its children, so the
            // children are nested inside it.
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Flat layout with one row per permission entry returned by ath().cvn(true,
    /// includeGroupMembers), sorted by FullPath, then TypeString, then AccountName. The cells
    /// follow the selected column order.
    /// </summary>
    private void WriteFolderTable(IReadOnlyList<FolderPermissionsColumn> columns, XmlWriter writer, bool linkGroups, bool includeGroupMembers)
    {
        // When the AdvancedPermissions column is selected, a red paragraph holding the text from
        // PermissionsItem.fhv() is written above the table.
        if (columns.Any((FolderPermissionsColumn c) => c.FolderPermissionsColumnOption == FolderPermissionsColumnEnum.AdvancedPermissions))
        {
            writer.WriteStartElement("Paragraph");
            writer.WriteAttributeString("style", "color: red");
            writer.WriteString(PermissionsItem.fhv());
            writer.WriteEndElement();
        }

        writer.WriteStartElement("Table");
        WriteColumnHeaders(columns, writer);
        IEnumerable<PermissionNodeBase> nodes = ath().cvn(true, includeGroupMembers)
            .OrderBy((PermissionNodeBase n) => n.FullPath)
            .ThenBy((PermissionNodeBase n) => n.TypeString)
            .ThenBy((PermissionNodeBase n) => n.AccountName);
        // atf() is checked before each entry, and the final WriteEndElement still closes the table
        // after an early stop.
        foreach (PermissionNodeBase node in nodes)
        {
            if (atf())
            {
                break;
            }

            writer.WriteStartElement("TR");
            for (int i = 0; i < columns.Count; i++)
            {
                // The switch has no default arm, so an option not listed here adds no cell to the
                // row.
                switch (columns[i].FolderPermissionsColumnOption)
                {
                    case FolderPermissionsColumnEnum.Path:
                        // A path whose parent folder is in any state other than Normal is written
                        // in red.
                        if (node.Parent.State != FolderNode.NodeState.Normal)
                        {
                            writer.WriteStartElement("TD");
                            writer.WriteAttributeString("style", "color: red");
                            writer.WriteString(node.FullPath);
                            writer.WriteEndElement();
                        }
                        else
                        {
                            writer.WriteElementString("TD", node.FullPath);
                        }

                        break;
                    case FolderPermissionsColumnEnum.AccountType:
                        writer.WriteElementString("TD", node.TypeString);
                        break;
                    case FolderPermissionsColumnEnum.AccountName:
                        // Unlike the tree layout, this link ignores showAllPrincipals: it needs
                        // linkGroups, a group type and members. The link text and the href target
                        // both use AccountName, the same name that WritePrincipalDetails writes as
                        // its anchor.
                        if (linkGroups && node.fhk().Type == SecurityPrincipalDetails.PrincipalType.Group && node.HasGroupMembers)
                        {
                            writer.WriteStartElement("TD");
                            writer.WriteStartElement("A");
                            writer.WriteAttributeString("href", "#" + node.AccountName);
                            writer.WriteString(node.AccountName);
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                        else
                        {
                            writer.WriteElementString("TD", node.AccountName);
                        }

                        break;
                    case FolderPermissionsColumnEnum.DisplayName:
                        writer.WriteElementString("TD", node.DisplayName);
                        break;
                    case FolderPermissionsColumnEnum.Sid:
                        writer.WriteElementString("TD", node.SidString);
                        break;
                    case FolderPermissionsColumnEnum.HistoricalSid:
                        // A null HistoricalSidString becomes an empty cell.
                        writer.WriteElementString("TD", node.HistoricalSidString ?? string.Empty);
                        break;
                    case FolderPermissionsColumnEnum.ParentGroupName:
                        writer.WriteElementString("TD", node.ParentGroupName);
                        break;
                    case FolderPermissionsColumnEnum.AccessType:
                        writer.WriteElementString("TD", node.AllowDenyString);
                        break;
                    case FolderPermissionsColumnEnum.IsInherited:
                        writer.WriteElementString("TD", node.IsInherited.ToString());
                        break;
                    case FolderPermissionsColumnEnum.Owner:
                        writer.WriteElementString("TD", node.Owner);
                        break;
                    case FolderPermissionsColumnEnum.Depth:
                        writer.WriteElementString("TD", node.Depth.ToString());
                        break;
                    case FolderPermissionsColumnEnum.Modified:
                        writer.WriteElementString("TD", node.Modified.ToString());
                        break;
                    case FolderPermissionsColumnEnum.BasicPermissions:
                        writer.WriteStartElement("TD");
                        writer.WriteAttributeString("style", GetBasicPermissionsStyle(node.fhi(), node.fhg()));
                        writer.WriteString(node.BasicPermissionDescription);
                        writer.WriteEndElement();
                        break;
                    case FolderPermissionsColumnEnum.AccessScope:
                        writer.WriteElementString("TD", node.ScopeString);
                        break;
                    case FolderPermissionsColumnEnum.AdvancedPermissions:
                        writer.WriteElementString("TD", node.fhp());
                        break;
                }
            }

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the project summary: the included folder paths, the excluded folder paths and the
    /// value from ath().cvj(). Each item has a looked-up label prefix, BR elements separate them,
    /// and all of them sit inside one styled Paragraph.
    /// </summary>
    private void WriteProjectInfo(XmlWriter writer)
    {
        writer.WriteStartElement("Paragraph");
        writer.WriteAttributeString("style", StringLookup.chd(-492102593));
        writer.WriteElementString("Paragraph", StringLookup.chd(-492109428) + Project.Instance.FolderPathsString);
        writer.WriteElementString("BR", string.Empty);
        writer.WriteElementString("Paragraph", StringLookup.chd(-492109420) + Project.Instance.ExcludedFolderPathsString);
        writer.WriteElementString("BR", string.Empty);
        writer.WriteElementString("Paragraph", StringLookup.chd(-492109377) + ath().cvj());
        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the principals section: a summary table of every principal that passes
    /// PrincipalFormatter.afc for settings.ctm(), then a detail block for each of those same
    /// principals. An empty principal list yields only a paragraph with the no-items text and no
    /// table.
    /// </summary>
    private void WritePrincipals(XmlWriter writer, ReportSettings settings)
    {
        WriteAnchor(writer, principalsAnchor);
        writer.WriteElementString("Heading", StringLookup.chd(-492109637));
        // ToList materialises the sequence once, because the list is counted and then enumerated
        // twice, by the summaries and by the detail loop.
        List<SecurityPrincipalDetails> principals = PrincipalFormatter.aet().ToList();
        if (principals.Count == 0)
        {
            writer.WriteStartElement("Paragraph");
            writer.WriteString(GlobalStrings.NoItemsText);
            writer.WriteEndElement();
        }
        else
        {
            WritePrincipalSummaries(writer, principals, settings);
            foreach (SecurityPrincipalDetails principal in principals)
            {
                if (atf())
                {
                    break;
                }

                // The filter matches the one in WritePrincipalSummaries, so the detail blocks
                // cover exactly the principals that have summary rows, unless atf() stops either
                // loop.
                if (PrincipalFormatter.afc(principal, settings.ctm()))
                {
                    WritePrincipalDetails(writer, principal, settings);
                }
            }
        }
    }

    /// <summary>
    /// Writes the summary table. IncludePrincipalDetails picks both the header set (aep or aeo) and
    /// the row formatter (aey or aex), so headers and cells follow the same flag. ctk() is passed
    /// through to the formatter unchanged.
    /// </summary>
    private void WritePrincipalSummaries(XmlWriter writer, IList<SecurityPrincipalDetails> principals, ReportSettings settings)
    {
        writer.WriteElementString(StringLookup.chd(-492102672), StringLookup.chd(-492102773));
        writer.WriteStartElement("Table");
        string[] headers = (settings.IncludePrincipalDetails ? PrincipalFormatter.aep : PrincipalFormatter.aeo);
        writer.WriteStartElement("TR");
        foreach (string header in headers)
        {
            writer.WriteElementString("TH", header);
        }

        writer.WriteEndElement();
        foreach (SecurityPrincipalDetails principal in principals)
        {
            if (atf())
            {
                break;
            }

            if (PrincipalFormatter.afc(principal, settings.ctm()))
            {
                string[] values = (settings.IncludePrincipalDetails ? PrincipalFormatter.aey(principal, settings.ctk()) : PrincipalFormatter.aex(principal, settings.ctk()));
                writer.WriteStartElement("TR");
                foreach (string value in values)
                {
                    writer.WriteElementString("TD", value);
                }

                writer.WriteEndElement();
            }
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes a principal's heading, whose name attribute is the "#" plus AccountName target used
    /// by the folder sections, followed by optional member, member-of and statistics tables. For a
    /// group, the heading includes its member count formatted with N0 in the current culture; under
    /// en-US, 1234 becomes 1,234.
    /// </summary>
    private void WritePrincipalDetails(XmlWriter writer, SecurityPrincipalDetails principal, ReportSettings settings)
    {
        // The count is computed for every principal but is used only in the group branch below.
        int memberCount = PrincipalFormatter.aew(principal, settings.ctk());
        string text = (principal.IsGroup
            ? $"{StringLookup.chd(-492109714)}{principal.TypeString}{StringLookup.chd(-492101636)}{memberCount:N0}{StringLookup.chd(-492101647)}"
            : (StringLookup.chd(-492109714) + principal.TypeString + StringLookup.chd(-492101887)));
        writer.WriteStartElement(StringLookup.chd(-492102672));
        writer.WriteAttributeString("name", principal.AccountName);
        writer.WriteAttributeString("style", "text-decoration:none");
        writer.WriteString(principal.AccountName + text);
        writer.WriteEndElement();
        // A member table needs the setting, a group and at least one member. A member-of table
        // needs the setting and a non-empty MemberOf.
        if (settings.IncludeGroupMembers && principal.IsGroup && principal.HasGroupMembers)
        {
            WriteGroupMembers(writer, principal, settings.ctk());
        }

        if (settings.IncludeMemberOf && principal.HasMemberOf)
        {
            WriteMemberOf(writer, principal);
        }

        if (settings.IncludePrincipalStatistics)
        {
            WritePrincipalStatistics(writer, principal);
        }
    }

    /// <summary>
    /// Writes a group's members table with the header set aeq, one row per principal from
    /// PrincipalFormatter.aev. nested is the ctk() value passed in by WritePrincipalDetails. When
    /// no row is written, including when atf() stops the loop before the first member, a single
    /// spanning row shows the no-items text.
    /// </summary>
    private void WriteGroupMembers(XmlWriter writer, SecurityPrincipalDetails principal, bool nested)
    {
        writer.WriteElementString("Heading", StringLookup.chd(-492103091));
        writer.WriteStartElement("Table");
        writer.WriteStartElement("TR");
        foreach (string header in PrincipalFormatter.aeq)
        {
            writer.WriteElementString("TH", header);
        }

        writer.WriteEndElement();
        bool anyMembers = false;
        IEnumerable<SecurityPrincipalDetails> members = PrincipalFormatter.aev(principal, nested);
        foreach (SecurityPrincipalDetails member in members)
        {
            if (atf())
            {
                break;
            }

            anyMembers = true;
            string[] values = PrincipalFormatter.aez(member);
            writer.WriteStartElement("TR");
            foreach (string value in values)
            {
                writer.WriteElementString("TD", value);
            }

            writer.WriteEndElement();
        }

        if (!anyMembers)
        {
            writer.WriteStartElement("TR");
            writer.WriteStartElement("TD");
            writer.WriteAttributeString("colspan", PrincipalFormatter.aeq.Length.ToString());
            writer.WriteString(GlobalStrings.NoItemsText);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes the groups this principal belongs to, sorted by AccountName, with headers from aer
    /// and cells from afa. No empty-table row is written here, because WritePrincipalDetails calls
    /// this only when HasMemberOf is true.
    /// </summary>
    private void WriteMemberOf(XmlWriter writer, SecurityPrincipalDetails principal)
    {
        writer.WriteElementString("Heading", StringLookup.chd(-492103101));
        writer.WriteStartElement("Table");
        writer.WriteStartElement("TR");
        foreach (string header in PrincipalFormatter.aer)
        {
            writer.WriteElementString("TH", header);
        }

        writer.WriteEndElement();
        foreach (SecurityPrincipalDetails group in principal.MemberOf.OrderBy((SecurityPrincipalDetails op) => op.AccountName))
        {
            if (atf())
            {
                break;
            }

            string[] values = PrincipalFormatter.afa(group);
            writer.WriteStartElement("TR");
            foreach (string value in values)
            {
                writer.WriteElementString("TD", value);
            }

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Writes description and count rows for a principal's statistics. When afb yields nothing, not
    /// even the heading is written. Counts use N0, so thousands get the culture's group separator.
    /// </summary>
    private void WritePrincipalStatistics(XmlWriter writer, SecurityPrincipalDetails principal)
    {
        List<PrincipalStatistic> statistics = PrincipalFormatter.afb(principal).ToList();
        if (statistics.Count != 0)
        {
            writer.WriteElementString("Heading", StringLookup.chd(-492103085));
            writer.WriteStartElement("Table");
            writer.WriteStartElement("TR");
            foreach (string header in PrincipalFormatter.aes)
            {
                writer.WriteElementString("TH", header);
            }

            writer.WriteEndElement();
            foreach (PrincipalStatistic statistic in statistics)
            {
                writer.WriteStartElement("TR");
                writer.WriteElementString("TD", statistic.Description);
                writer.WriteElementString("TD", statistic.Count.ToString("N0"));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Writes one section per owner group returned by ReportBuilder.avr(settings), the same list
    /// that WriteOverview links to.
    /// </summary>
    private void WriteAdditionalSections(XmlWriter writer, ReportSettings settings)
    {
        foreach (OwnerGroup group in ReportBuilder.avr(settings))
        {
            if (atf())
            {
                break;
            }

            WriteOwnerGroup(writer, group);
        }
    }

    /// <summary>
    /// Writes one owner group: an anchor named by __n8201be45517b5a3a1da2a80c(), a heading from
    /// __ned20547114e7db3c56ece20b(), and then, for each report section, a subheading from awj()
    /// followed by a table of that section's rows from awl().
    /// </summary>
    private void WriteOwnerGroup(XmlWriter writer, OwnerGroup group)
    {
        WriteAnchor(writer, group.__n8201be45517b5a3a1da2a80c());
        writer.WriteElementString("Heading", group.__ned20547114e7db3c56ece20b());
        foreach (ReportSection section in group.__n789eaf71e7f3b9ee7dd7b267())
        {
            if (atf())
            {
                break;
            }

            writer.WriteElementString(StringLookup.chd(-492102672), section.awj());
            writer.WriteStartElement("Table");
            foreach (ReportRow row in section.awl())
            {
                // A KeyValue row becomes a two-cell label and value row. Table and List rows share
                // one layout: a header row from flq.dbf(), then one row per value list from
                // flq.dbh(); when flq is null they add nothing. Any other RowKind writes nothing.
                switch (row.Type)
                {
                    case RowKind.KeyValue:
                        writer.WriteStartElement("TR");
                        writer.WriteElementString("TD", row.Label);
                        writer.WriteElementString("TD", row.Value);
                        writer.WriteEndElement();
                        break;
                    case RowKind.Table:
                    case RowKind.List:
                        if (row.flq != null)
                        {
                            writer.WriteStartElement("TR");
                            foreach (string columnName in row.flq.dbf())
                            {
                                writer.WriteElementString("TH", columnName);
                            }

                            writer.WriteEndElement();
                            foreach (List<string> rowValues in row.flq.dbh())
                            {
                                writer.WriteStartElement("TR");
                                foreach (string value in rowValues)
                                {
                                    writer.WriteElementString("TD", value);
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
    /// Layout choices for the folder section; exportMode holds Tree by default.
    /// </summary>
    public enum HTMLExportMode
    {
        Table = 0,
        Tree = 1
    }
}
