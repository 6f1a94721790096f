using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model.SecurityPrincipalDetails;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Xml;

namespace Reporting;

/// <summary>
/// Export data to HTML
/// </summary>
/// <remarks>
/// We use a custom-designed system for HTML template files that allows to glue files together along with a few variables
/// that we fill and some locations where we condition data inclusion
///
/// The goal is to get as close to emulating a Xslt without Xslt
/// </remarks>
public sealed class HtmlReportExporter : ExportWriter
{
    #region Enums

    /// <summary>
    /// Layout of the folder permissions in the HTML output
    /// </summary>
    public enum HTMLExportMode
    {
        /// <summary>
        /// Exports as a flat table
        /// </summary>
        Table = 0,
        /// <summary>
        /// Exports as collapsible tree (for front-end conditional formatting)
        /// </summary>
        Tree = 1
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Maximum size in bytes of the HTML header and footer templates
    /// </summary>
    private const int MaxTemplateFileSize = 1048576;

    /// <summary>
    /// Array of report header data to filter and replace special characters
    /// </summary>
    private static readonly string[,] _htmlReportData =
    {
        //This is only a hard-coded HTML generation date (not in HtmlHeader.htm, hence hard-coded data).  We
        //perform a replace on this in our generator
        {"{GENDATE}", DateTime.Now.ToString(CultureInfo.CurrentCulture)},
        {"{PROGNAME}", GlobalStrings.ApplicationNameWithVersion},
        {"{APPNAME}", GlobalStrings.ApplicationName}
    };

    /// <summary>
    /// Colors to be replaced in the source to conditional format the output
    /// </summary>
    private readonly (SolidColorBrush bg, string replace)[] _conditionalFormatColorData =
    {
        (PermissionNode.GetAllowBrush(), "allowed"),
        (PermissionNode.GetDenyBrush(), "denied"),
        (PermissionNode.GetDiffBrush(), "difference"),
        (PermissionNode.GetOddRowBrush(), "odd")
    };

    /// <summary>
    /// The <see cref="HTMLExportMode"/>
    /// </summary>
    private HTMLExportMode _htmlExportMode = HTMLExportMode.Tree;

    /// <summary>
    /// Gets the <see cref="HTMLExportMode"/>
    /// </summary>
    /// <returns>The current export mode</returns>
    public HTMLExportMode GetExportMode()
    {
        return _htmlExportMode;
    }

    /// <summary>
    /// Sets the <see cref="HTMLExportMode"/>
    /// </summary>
    /// <param name="htmlExportMode">The export mode to use</param>
    public void SetExportMode(HTMLExportMode htmlExportMode)
    {
        // The mode is read when the header template is written and again when the folder section
        // is written, so set it before WriteReport.
        _htmlExportMode = htmlExportMode;
    }

    /// <summary>
    /// Replaces the report variables in a line of the HTML source
    /// </summary>
    /// <param name="sourceLine">The line to process</param>
    private static void ReplaceReportData(ref string sourceLine)
    {
        // Tokens are matched ordinally and case-sensitively, in array order. A replacement value
        // that contains a later token would itself be replaced.
        for (var pos = 0; pos < _htmlReportData.GetLength(0); pos++)
        {
            if (sourceLine.Contains(_htmlReportData[pos, 0]))
            {
                sourceLine = sourceLine.Replace(_htmlReportData[pos, 0], _htmlReportData[pos, 1]);
            }
        }
    }

    /// <summary>
    /// Exports group membership data to HTML
    /// </summary>
    /// <param name="xmlWriter">The output writer</param>
    /// <param name="includeNestedMemberData">Flag to include nested group membership</param>
    /// <param name="includeEmptyGroups">Flag to include groups with no visible members</param>
    private void ExportMemberData(XmlWriter xmlWriter, bool includeNestedMemberData, bool includeEmptyGroups)
    {
        WriteElementString(xmlWriter, GlobalStrings.GroupMembershipSection.Replace(" ", string.Empty));
        xmlWriter.WriteElementString("section", GlobalStrings.GroupMembershipSection);

        // Cancellation stops the loop between groups. Groups already written stay, so a cancelled
        // export holds a partial section.
        foreach (var (key, value) in GetGroupMembers(includeNestedMemberData).TakeWhile(_ => !IsCancellationRequested()))
        {
            // With includeEmptyGroups off, a group is skipped when none of its members is visible.
            // An empty member list counts as none visible.
            if (!includeEmptyGroups)
            {
                //filter out groups which have no visible members
                if (!value.Any(static ext => ext.IsNodeVisible))
                {
                    continue;
                }
            }

            xmlWriter.WriteStartElement("section_details");
            // The name attribute is the group key. The folder table and tree link to "#" plus a
            // group's account name.
            xmlWriter.WriteAttributeString("name", key);
            xmlWriter.WriteAttributeString("grid", "true");
            // The count covers every member in the list, visible or not, matching the rows written
            // below. It uses the current culture's group separator, for example "Admins (1,234)".
            xmlWriter.WriteString($"{key} ({value.Count:N0})");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("section_contents");
            //Grid headers
            xmlWriter.WriteStartElement("row");
            xmlWriter.WriteElementString("column",
                EnumHelper.GetEnumDescription(FolderColumn.FolderPermissionsColumnEnum.AccountName, false));
            xmlWriter.WriteElementString("column",
                EnumHelper.GetEnumDescription(FolderColumn.FolderPermissionsColumnEnum.DisplayName, false));
            xmlWriter.WriteElementString("column",
                EnumHelper.GetEnumDescription(FolderColumn.FolderPermissionsColumnEnum.AccountType, false));
            xmlWriter.WriteElementString("column",
                EnumHelper.GetEnumDescription(FolderColumn.FolderPermissionsColumnEnum.ParentGroupName, false));
            xmlWriter.WriteEndElement();

            var hasValue = false;

            //Grid rows
            foreach (var x in value.OrderBy(static ext => ext.GetPrincipalDetails().AccountName))
            {
                hasValue = true;
                xmlWriter.WriteStartElement("row");
                xmlWriter.WriteElementString("item", x.AccountName);
                xmlWriter.WriteElementString("item", x.DisplayName);
                xmlWriter.WriteElementString("item", x.TypeString);
                xmlWriter.WriteElementString("item", x.ParentGroupNameOrNotAvail);
                xmlWriter.WriteEndElement();
            }

            // This is reached only for an empty member list, which survives the filter above only
            // when includeEmptyGroups is on.
            if (hasValue == false)
            {
                xmlWriter.WriteStartElement("row");
                xmlWriter.WriteStartElement("item");
                // Here the size attribute is "not-avail" rather than a column count as in
                // WriteNoDataHeaderRow.
                xmlWriter.WriteAttributeString("size", "not-avail");
                xmlWriter.WriteString(GlobalStrings.NoItemsText);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Exports Security Logs to HTML
    /// </summary>
    /// <param name="xmlWriter">The output writer</param>
    private void ExportSecurityLogs(XmlWriter xmlWriter)
    {
        WriteElementString(xmlWriter, GlobalStrings.ReportByToDoText.Replace(" ", string.Empty));
        xmlWriter.WriteElementString("section", GlobalStrings.ReportByToDoText);

        xmlWriter.WriteStartElement("section_contents");
        //Grid headers
        xmlWriter.WriteStartElement("row");
        xmlWriter.WriteElementString("column", GlobalStrings.ReportByToDoColumn1Text);
        xmlWriter.WriteElementString("column", GlobalStrings.ReportByToDoColumn2Text);
        xmlWriter.WriteElementString("column", GlobalStrings.ReportByToDoColumn3Text);
        xmlWriter.WriteElementString("column", GlobalStrings.ReportByToDoColumn4Text);
        xmlWriter.WriteEndElement();
        // With no log entries, the section still gets its header row plus a single "no items" row.
        if (Logger.Instance.LogEntries.Count == 0)
        {
            xmlWriter.WriteStartElement("row");
            xmlWriter.WriteStartElement("item");
            xmlWriter.WriteAttributeString("size", "not-avail");
            xmlWriter.WriteString(GlobalStrings.NoItemsText);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }
        else
        {
            // Entries are written oldest first.
            foreach (var x in Logger.Instance.LogEntries
                         .OrderBy(static ext => ext.DateTime)
                         .TakeWhile(_ => !IsCancellationRequested()))
            {
                xmlWriter.WriteStartElement("row");
                xmlWriter.WriteElementString("item", x.DateTime.ToString("MM/dd/yyyy HH:mm:ss"));
                xmlWriter.WriteElementString("item", x.SeverityString);
                xmlWriter.WriteElementString("item", x.Message);
                xmlWriter.WriteElementString("item", x.RelatedPath);
                xmlWriter.WriteEndElement();
            }
        }

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Exports the table of contents linking to the exported sections
    /// </summary>
    /// <param name="xmlWriter">The output xml writer</param>
    /// <param name="folderExport">Use folder data</param>
    /// <param name="ownerExport">Use owner data</param>
    /// <param name="filePermissionsExport">Use diff data</param>
    /// <param name="sharePermissionsExport">Use permissions data</param>
    /// <param name="memberExport">Use group member data</param>
    /// <param name="securityLogsExport">Use security log data</param>
    private static void ExportSectionData(XmlWriter xmlWriter, bool folderExport, bool ownerExport, bool filePermissionsExport, bool sharePermissionsExport, bool memberExport, bool securityLogsExport)
    {
        (string sectionName, bool conditional)[] conditionalData =
        [
            (GlobalStrings.FileAndFolderPermissionsSection, folderExport),
            (GlobalStrings.FilePermissionsSection, filePermissionsExport),
            (GlobalStrings.OwnersSection, ownerExport),
            (GlobalStrings.SharePermissionSection, sharePermissionsExport),
            (GlobalStrings.GroupMembershipSection, memberExport),
            (GlobalStrings.ReportByToDoText, securityLogsExport)
        ];

        //Don't show the table of contents.  It's pointless on single-section exports
        if (conditionalData.Count(static ext => ext.conditional) > 1)
        {
            // The table of contents is marked by a section element whose text is "toc", the same
            // element name the real section titles use.
            xmlWriter.WriteElementString("section", "toc");
            var first = true;
            // Entries follow the array order, which matches the order in which ExportToXmlAndROD
            // writes the sections.
            foreach (var (name, _) in conditionalData.Where(static x => x.conditional))
            {
                if (!first)
                {
                    // An empty item goes between links, never before the first. With three
                    // sections the output is link, item, link, item, link.
                    xmlWriter.WriteElementString("item", string.Empty);
                }

                xmlWriter.WriteStartElement("a");
                // The href is the section name with spaces removed. It must equal the anchor each
                // section writes through WriteElementString with the same Replace; for example,
                // "Owner Data" becomes "#OwnerData".
                xmlWriter.WriteAttributeString("href", "#" + name.Replace(" ", string.Empty));
                xmlWriter.WriteString(name);
                xmlWriter.WriteEndElement();

                first = false;
            }
        }
    }

    /// <summary>
    /// Validates that the HTML template files exist and are not too big
    /// </summary>
    /// <param name="sourceFilePath1">The header file path of the source data</param>
    /// <param name="sourceFilePath2">The footer file path of the source data</param>
    private static void ValidateHtmlInputFileDataLimits(string sourceFilePath1, string sourceFilePath2)
    {
        if (!PathCommon.GetFileExistsLong(sourceFilePath1))
        {
            throw new FileNotFoundException(GlobalStrings.GenerateErrorHtmlHeaderFileDoesNotExist,
                sourceFilePath1);
        }

        if (!PathCommon.GetFileExistsLong(sourceFilePath2))
        {
            throw new FileNotFoundException(GlobalStrings.GenerateErrorHtmlFooterFileDoesNotExist,
                sourceFilePath2);
        }

        // Length is in bytes, and 1048576 is 1 MiB. Each template is read whole into a
        // StringBuilder, so this limit caps that buffer.
        if (new FileInfo(sourceFilePath1).Length > MaxTemplateFileSize)
        {
            throw new Exception(
                $"The HTML header template exceeds the maximum size of {MaxTemplateFileSize:N0} bytes.");
        }

        if (new FileInfo(sourceFilePath2).Length > MaxTemplateFileSize)
        {
            throw new Exception(
                $"The HTML footer template exceeds the maximum size of {MaxTemplateFileSize:N0} bytes.");
        }
    }

    /// <summary>
    /// Processes the source file line by line into the destination
    /// </summary>
    /// <param name="sourceFilePath">The source file path of the HTML source data</param>
    /// <param name="destinationStreamWriter">The output destination writer</param>
    private static void ProcessHtmlSourceFile(string sourceFilePath, TextWriter destinationStreamWriter)
    {
        // The whole template is built in memory and written in one call; the size check in
        // ValidateHtmlInputFileDataLimits bounds it.
        var sb = new StringBuilder();
        using var sr = new StreamReader(sourceFilePath);
        while (sr.ReadLine() is { } sourceLine)
        {
            // Empty lines are dropped. A line of only spaces is not empty here; it is trimmed
            // below and kept as a blank line.
            if (string.IsNullOrEmpty(sourceLine))
            {
                continue;
            }

            ReplaceReportData(ref sourceLine);

            // Trimming removes template indentation, and with it leading and trailing whitespace
            // inside pre blocks or multi-line strings.
            sb.AppendLine(sourceLine.Trim());
        }

        destinationStreamWriter.Write(sb.ToString());
        destinationStreamWriter.Flush();
    }

    /// <summary>
    /// Writes the HTML report: header template, exported data and footer template
    /// </summary>
    /// <param name="context">The export settings and destination</param>
    public override void WriteReport(ExportContext context)
    {
        _htmlReportData[0, 1] = DateTime.Now.ToString(CultureInfo.CurrentCulture);
        var appTemplatePath = PathHelper.GetAppTemplatePath();
        var sourceHeaderFileName = Path.Combine(appTemplatePath, GlobalStrings.HtmlHeaderFileName);
        var sourceFooterFileName = Path.Combine(appTemplatePath, GlobalStrings.HtmlFooterFileName);

        // Both templates are checked before File.Create, so a missing or oversized template throws
        // without creating or truncating the report file.
        ValidateHtmlInputFileDataLimits(sourceHeaderFileName, sourceFooterFileName);

        // File.Create overwrites any existing report at this path.
        using var destinationFileStream = File.Create(context.GetFilePath());

        if (GlobalSettings.Instance.EnableNtfsCompression)
        {
            // Compression is requested on the handle before anything is written to the file.
            NtfsHelper.TryEnableCompression(destinationFileStream.SafeFileHandle);
        }

        // This writer is declared after the file stream, so it is disposed first and flushes the
        // footer text into the stream before the stream closes.
        using var destinationStreamWriter = new StreamWriter(destinationFileStream);

        //Header
        ExportHtmlSource(sourceHeaderFileName, destinationStreamWriter);

        // The body is staged in a temp file because the header has to reach the report first. The
        // finally block removes the file whether or not the export succeeds.
        var tempPath = Path.Combine(Path.GetTempPath(), "PermissionsReporter_TEMP.txt");
        try
        {
            // The body is written by its own method so that the XmlWriter and the temp file stream
            // are disposed, and all data flushed, before the file is reopened for copying below.
            ExportToXmlAndROD(context, tempPath);

            using (var fs = File.OpenRead(tempPath))
            {
                // The body bytes go straight to the underlying stream, past the StreamWriter's
                // buffer. They stay in order only because ExportHtmlSource flushed the header.
                // Text still buffered in the writer would land after the body.
                fs.CopyTo(destinationStreamWriter.BaseStream);
                destinationStreamWriter.Flush();
            }
        }
        finally
        {
            // Delete errors are swallowed so that a failed cleanup cannot replace an exception
            // from the export, nor fail a finished report.
            LanguageUtils.IgnoreErrors(() => PathCommon.DeleteFilePathLong(tempPath, true));
        }

        //Footer
        ProcessHtmlSourceFile(sourceFooterFileName, destinationStreamWriter);
    }

    /// <summary>
    /// Exports to HTML source
    /// </summary>
    /// <param name="sourceFilePath">The source data to export</param>
    /// <param name="destinationStreamWriter">The output destination writer</param>
    private void ExportHtmlSource(string sourceFilePath, TextWriter destinationStreamWriter)
    {
        var sb = new StringBuilder();
        using var sr = new StreamReader(sourceFilePath);
        while (sr.ReadLine() is { } sourceLine)
        {
            if (string.IsNullOrEmpty(sourceLine))
            {
                continue;
            }

            ReplaceReportData(ref sourceLine);

            // The placeholder must be the whole line, exactly "<data />", in any letter case but
            // with no indentation, because the comparison runs before the line is trimmed. Only
            // the header gets this substitution; the footer goes through ProcessHtmlSourceFile,
            // which has no such check.
            if (sourceLine.Equals("<data />", StringComparison.OrdinalIgnoreCase) &&
                GetExportMode() == HTMLExportMode.Tree)
            {
                sourceLine = "<is-tree class='jstree-default' />";
            }

            sb.AppendLine(sourceLine.Trim());
        }

        destinationStreamWriter.Write(sb.ToString());
        destinationStreamWriter.Flush();
    }

    /// <summary>
    /// Exports the report data as xml
    /// </summary>
    /// <param name="context">The export settings</param>
    /// <param name="path">The file path to export to</param>
    private void ExportToXmlAndROD(ExportContext context, string path)
    {
        // FileMode.Create overwrites a temp file left by an earlier run. FileShare.None keeps
        // other handles off the file until the writer is disposed.
        using var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
        if (GlobalSettings.Instance.EnableNtfsCompression)
        {
            NtfsHelper.TryEnableCompression(fileStream.SafeFileHandle);
        }

        // The body is spliced between header and footer, so it has no XML declaration.
        // ConformanceLevel.Auto lets it be a run of sibling top-level elements with no single
        // root. With CheckCharacters off, characters that XML forbids in paths or log messages are
        // not rejected. CloseOutput makes disposing the writer also close fileStream.
        var xmlWriterSettings = new XmlWriterSettings
        {
            Indent = false,
            OmitXmlDeclaration = true,
            CheckCharacters = false,
            ConformanceLevel = ConformanceLevel.Auto,
            CloseOutput = true
        };

        using var xmlWriter = XmlWriter.Create(fileStream, xmlWriterSettings);

        ExportStatistics(xmlWriter);
        // The table of contents is decided from the include flags alone, before any section is
        // written.
        ExportSectionData(xmlWriter, context.IncludeFolderData, context.IncludeOwnerData,
            context.IncludeFilePermissionsData, context.IncludeSharePermissionsData, context.IncludeMemberData,
            context.IncludeEventLogData);

        //Only export these sections of data if the user has it on
        if (context.IncludeFolderData && !IsCancellationRequested())
        {
            ExportFolderNodes(context.FolderPermissionsColumns, xmlWriter, context.IncludeMemberData,
                context.IncludeEmptyGroups);
        }

        if (context.IncludeFilePermissionsData && !IsCancellationRequested())
        {
            ExportFilePermissionsDiffNodes(context.FilePermissionsColumns, context.IncludeFilePermissionsDiffData,
                xmlWriter);
        }

        if (context.IncludeOwnerData && !IsCancellationRequested())
        {
            ExportOwnerData(context.OwnerReportColumns, xmlWriter);
        }

        if (context.IncludeSharePermissionsData && !IsCancellationRequested())
        {
            ExportSharePermissions(context.SharePermissionsColumns, xmlWriter);
        }

        if (context.IncludeMemberData && !IsCancellationRequested())
        {
            ExportMemberData(xmlWriter, context.IncludeNestedMemberData, context.IncludeEmptyGroups);
        }

        if (context.IncludeEventLogData && !IsCancellationRequested())
        {
            ExportSecurityLogs(xmlWriter);
        }
    }

    /// <summary>
    /// Exports permission columns for share permissions
    /// </summary>
    /// <param name="permissionsColumns">Columns to export</param>
    /// <param name="xmlWriter">The output writer</param>
    private void ExportSharePermissions(IReadOnlyList<InheritanceItem> permissionsColumns, XmlWriter xmlWriter)
    {
        WriteElementString(xmlWriter, GlobalStrings.SharePermissionSection.Replace(" ", string.Empty));
        xmlWriter.WriteElementString("section", GlobalStrings.SharePermissionSection);

        //Data root / header
        xmlWriter.WriteStartElement("section_contents");
        WritePermissionHeader(permissionsColumns, xmlWriter);

        if (GetModel().ShareSecurityEntries.Count == 0)
        {
            WriteNoDataHeaderRow(permissionsColumns, xmlWriter);
        }
        else
        {
            //Data rows
            foreach (var x in GetModel().ShareSecurityEntries
                         .OrderBy(static ext => ext.Server)
                         .ThenBy(static ext => ext.Name)
                         .TakeWhile(_ => !IsCancellationRequested()))
            {
                // Rows are ordered by server, then by share name.
                xmlWriter.WriteStartElement("row");

                foreach (var columnType in permissionsColumns)
                {
                    string output;
                    switch (columnType.SharePermissionsColumnOption)
                    {
                        case InheritanceItem.SharePermissionsColumnEnum.Computer:
                            output = x.Server;
                            break;
                        case InheritanceItem.SharePermissionsColumnEnum.Name:
                            output = x.Name;
                            break;
                        case InheritanceItem.SharePermissionsColumnEnum.Principal:
                            output = x.Principal;
                            break;
                        case InheritanceItem.SharePermissionsColumnEnum.Rights:
                            output = x.RightsString;
                            break;
                        case InheritanceItem.SharePermissionsColumnEnum.Access:
                            output = x.AccessString;
                            break;
                        case InheritanceItem.SharePermissionsColumnEnum.Path:
                            output = x.FolderPath;
                            break;
                        default:
                            // A share column option not handled here aborts the whole export.
                            // WriteReport's finally block still removes the temp file.
                            throw new InvalidEnumArgumentException();
                    }

                    xmlWriter.WriteElementString("item", output);
                }

                xmlWriter.WriteEndElement();
            }
        }

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Writes the anchor of a section so that the table of contents can link to it
    /// </summary>
    /// <param name="xmlWriter">The output writer</param>
    /// <param name="element">The anchor name</param>
    private static void WriteElementString(XmlWriter xmlWriter, string element)
    {
        xmlWriter.WriteStartElement("a");
        // Section anchors carry grid "false", while group headings in the membership section carry
        // grid "true".
        xmlWriter.WriteAttributeString("name", element);
        xmlWriter.WriteAttributeString("grid", "false");
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Exports ownership data as HTML, sorted by name
    /// </summary>
    /// <param name="permissionsColumns">Columns to export</param>
    /// <param name="xmlWriter">The output writer</param>
    private void ExportOwnerData(IReadOnlyList<FolderNode> permissionsColumns, XmlWriter xmlWriter)
    {
        WriteElementString(xmlWriter, GlobalStrings.OwnersSection.Replace(" ", string.Empty));
        xmlWriter.WriteElementString("section", GlobalStrings.OwnersSection);

        //Data root / header
        xmlWriter.WriteStartElement("section_contents");
        WritePermissionHeader(permissionsColumns, xmlWriter);

        if (GetModel().GetOwners().Count == 0)
        {
            WriteNoDataHeaderRow(permissionsColumns, xmlWriter);
        }
        else
        {
            //Data rows
            foreach (var x in GetModel().GetOwners()
                         .OrderBy(static ext => ext.Name)
                         .TakeWhile(_ => !IsCancellationRequested()))
            {
                xmlWriter.WriteStartElement("row");
                xmlWriter.WriteStartElement("item");
                // The owner title spans every column; with three columns, size is "3".
                xmlWriter.WriteAttributeString("size", permissionsColumns.Count.ToString());
                xmlWriter.WriteAttributeString("class", "table-title");
                xmlWriter.WriteValue(x.Label);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                //Get the extension data
                foreach (var typeData in x.FileTypeList.Values.OrderByDescending(static ext => ext.Size))
                {
                    // File types follow their owner's title row, largest total size first. An
                    // owner with no file types gets only the title row.
                    xmlWriter.WriteStartElement("row");

                    foreach (var columnType in permissionsColumns)
                    {
                        string output;
                        switch (columnType.OwnerReportColumnEnumOption)
                        {
                            case FolderNode.OwnerReportColumnEnum.Name:
                                output = typeData.ExtLabel;
                                break;
                            case FolderNode.OwnerReportColumnEnum.Size:
                                output = typeData.SizeLabel;
                                break;
                            case FolderNode.OwnerReportColumnEnum.Count:
                                output = typeData.CountLabel;
                                break;
                            default:
                                // Every owner column option in use needs a case here; any other
                                // option aborts the export.
                                throw new InvalidEnumArgumentException();
                        }

                        xmlWriter.WriteElementString("item", output);
                    }

                    xmlWriter.WriteEndElement();
                }
            }
        }

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Exports the file permission diff data
    /// </summary>
    /// <param name="permissionsColumns">Columns to export</param>
    /// <param name="includeFilePermissionsDiffData">Include diff data</param>
    /// <param name="xmlWriter">The output writer</param>
    private void ExportFilePermissionsDiffNodes(IReadOnlyList<FileColumn> permissionsColumns, bool includeFilePermissionsDiffData, XmlWriter xmlWriter)
    {
        WriteElementString(xmlWriter, GlobalStrings.FilePermissionsSection.Replace(" ", string.Empty));
        xmlWriter.WriteElementString("section", GlobalStrings.FilePermissionsSection);

        //Data root / header
        xmlWriter.WriteStartElement("section_contents");
        WritePermissionHeader(permissionsColumns, xmlWriter);

        var hasValue = false;

        //Data rows
        foreach (var x in GetModel().GetFilePermissionDiffNodes()
                     .Where(static ext => ext.IsNodeVisible)
                     .OrderBy(static ext => ext.FullPath)
                     .TakeWhile(_ => !IsCancellationRequested()))
        {
            hasValue = true;
            xmlWriter.WriteStartElement("row");

            foreach (var columnType in permissionsColumns)
            {
                string output;
                switch (columnType.FilePermissionsColumnOption)
                {
                    case FileColumn.FilePermissionsColumnEnum.Path:
                        output = x.FullPath;
                        break;
                    case FileColumn.FilePermissionsColumnEnum.IsInherited:
                        output = x.IsInherited.ToString();
                        break;
                    case FileColumn.FilePermissionsColumnEnum.Owner:
                        output = x.Owner;
                        break;
                    case FileColumn.FilePermissionsColumnEnum.Modified:
                        output = x.Modified.ToString();
                        break;
                    case FileColumn.FilePermissionsColumnEnum.Reason:
                        output = x.ReasonString;
                        break;
                    default:
                        throw new InvalidEnumArgumentException();
                }

                xmlWriter.WriteElementString("item", output);
            }

            //Export the diff data
            if (includeFilePermissionsDiffData && x.HasDiffPermissions)
            {
                // This nested row sits inside the data row opened above, which closes only after
                // this block. Its single item spans all columns and holds a complete sub-table.
                xmlWriter.WriteStartElement("row");
                xmlWriter.WriteStartElement("item");
                xmlWriter.WriteAttributeString("class", "table-title");
                xmlWriter.WriteAttributeString("size", permissionsColumns.Count.ToString());
                xmlWriter.WriteStartElement("section_contents");
                xmlWriter.WriteAttributeString("class", "table-title");

                //Header for datagrid-esque data
                xmlWriter.WriteStartElement("row");
                // These headers are literal English text; only the scope column comes from
                // GlobalStrings.
                xmlWriter.WriteElementString("column", "Reason");
                xmlWriter.WriteElementString("column", "Account Name");
                xmlWriter.WriteElementString("column", "Allow/Deny");
                xmlWriter.WriteElementString("column", "Basic Permission");
                xmlWriter.WriteElementString("column", GlobalStrings.ColumnScopeText);
                xmlWriter.WriteEndElement();

                //now export the permission entries
                if (x.FilePermissionsDiffs != null)
                {
                    for (var i = 0; i < x.FilePermissionsDiffs.Count; i++)
                    {
                        var diff = x.FilePermissionsDiffs[i];

                        xmlWriter.WriteStartElement("row");
                        xmlWriter.WriteElementString("item", diff.ReasonString);
                        xmlWriter.WriteElementString("item", diff.AccountName);
                        xmlWriter.WriteElementString("item", diff.AllowDenyString);
                        xmlWriter.WriteElementString("item", diff.BasicPermissionDescription);
                        xmlWriter.WriteElementString("item", diff.ScopeString);
                        xmlWriter.WriteEndElement();
                    }
                }

                // These three calls close section_contents, the spanning item and the nested row,
                // in that order.
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        // The placeholder row follows the header when no visible node was written, including when
        // cancellation came before the first row.
        if (hasValue == false)
        {
            WriteNoDataHeaderRow(permissionsColumns, xmlWriter);
        }

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Exports folder permissions to output as a flat table
    /// </summary>
    /// <param name="permissionsColumns">The columns to export</param>
    /// <param name="xmlWriter">The output writer</param>
    /// <param name="includeMemberData">Flag set when group membership is exported in its own section</param>
    private void ExportFolderNodesAsTable(IReadOnlyList<FolderColumn> permissionsColumns, XmlWriter xmlWriter, bool includeMemberData)
    {
        // The note goes above the table, outside section_contents, and only when the advanced
        // permissions column is selected.
        if (permissionsColumns.Any(static ext =>
                ext.FolderPermissionsColumnOption == FolderColumn.FolderPermissionsColumnEnum.AdvancedPermissions))
        {
            xmlWriter.WriteStartElement("data");
            xmlWriter.WriteAttributeString("class", "advanced-permissions-note");
            xmlWriter.WriteString(PermissionsItem.GetAdvancedPermissionsNote());
            xmlWriter.WriteEndElement();
        }

        //Data root / header
        xmlWriter.WriteStartElement("section_contents");
        WritePermissionHeader(permissionsColumns, xmlWriter);

        //Data rows
        foreach (var values in GetModel().GetPermissionNodes()
                     .Where(p => !includeMemberData || string.IsNullOrEmpty(p.GetParentGroupName()))
                     .OrderBy(static o => o.FullPath)
                     .ThenBy(static o => o.TypeString)
                     .ThenBy(static o => o.AccountName)
                     .TakeWhile(_ => !IsCancellationRequested()))
        {
            // Rows are ordered by path, account type and account name. When membership has its own
            // section, entries with a parent group name are left out here.
            xmlWriter.WriteStartElement("row");

            //Export the permissions
            foreach (var columnType in permissionsColumns)
            {
                var columnOption = columnType.FolderPermissionsColumnOption;
                switch (columnOption)
                {
                    case FolderColumn.FolderPermissionsColumnEnum.Path:
                        if (values.Parent.State == FolderNode2.NodeState.Normal)
                        {
                            xmlWriter.WriteElementString("item", values.FullPath);
                        }
                        else
                        {
                            xmlWriter.WriteStartElement("item");
                            xmlWriter.WriteAttributeString("class", "item-normal");
                            xmlWriter.WriteString(values.FullPath);
                            xmlWriter.WriteEndElement();
                        }

                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.AccountType:
                        xmlWriter.WriteElementString("item", values.TypeString);
                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.AccountName:
                        // The account name links to the membership section only when that section
                        // is exported and the group has members.
                        if (includeMemberData
                            && values.GetPrincipalDetails().Type == PrincipalType.Group
                            && values.HasGroupMembers)
                        {
                            xmlWriter.WriteStartElement("item");
                            xmlWriter.WriteStartElement("a");
                            xmlWriter.WriteAttributeString("href", "#" + values.AccountName);
                            xmlWriter.WriteString(values.AccountName);
                            xmlWriter.WriteEndElement();
                            xmlWriter.WriteEndElement();
                        }
                        else
                        {
                            xmlWriter.WriteElementString("item", values.AccountName);
                        }

                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.DisplayName:
                        xmlWriter.WriteElementString("item", values.DisplayName);
                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.Sid:
                        xmlWriter.WriteElementString("item", values.SidString);
                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.ParentGroupName:
                        xmlWriter.WriteElementString("item", values.ParentGroupNameOrNotAvail);
                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.AccessType:
                        xmlWriter.WriteElementString("item", values.AllowDenyString);
                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.IsInherited:
                        xmlWriter.WriteElementString("item", values.IsInherited.ToString());
                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.Owner:
                        xmlWriter.WriteElementString("item", values.Owner);
                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.Depth:
                        xmlWriter.WriteElementString("item", values.Depth.ToString());
                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.Modified:
                        xmlWriter.WriteElementString("item", values.Modified.ToString());
                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.BasicPermissions:
                    {
                        xmlWriter.WriteStartElement("item");
                        // Brushes are compared with Equals, which DependencyObject seals to
                        // reference equality. The node's brush must therefore be the very instance
                        // returned by the PermissionNode getters, not merely one of the same
                        // colour. With no match, the default tuple yields a null class.
                        var foreColor = _conditionalFormatColorData
                            .FirstOrDefault(ext => Equals(ext.bg, values.DescriptionBackGroundColor)).replace;
                        xmlWriter.WriteAttributeString("class", foreColor);
                        xmlWriter.WriteString(values.BasicPermissionDescription);
                        xmlWriter.WriteEndElement();
                        break;
                    }
                    case FolderColumn.FolderPermissionsColumnEnum.AccessScope:
                        xmlWriter.WriteElementString("item", values.ScopeString);
                        break;
                    case FolderColumn.FolderPermissionsColumnEnum.AdvancedPermissions:
                        xmlWriter.WriteElementString("item", values.GetFileSystemRightsString());
                        break;
                }
            }

            xmlWriter.WriteEndElement();
        }

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Hard-coded export of report statistics
    /// </summary>
    /// <param name="xmlWriter">The output writer</param>
    private void ExportStatistics(XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("data");
        xmlWriter.WriteAttributeString("class", "report_stats");

        xmlWriter.WriteElementString("item", $"Inclusion paths: {Project.Instance.FolderPathsString}");
        // Empty items separate the statistic lines.
        xmlWriter.WriteElementString("item", string.Empty);
        xmlWriter.WriteElementString("item", $"Exclusion paths: {Project.Instance.ExcludedFolderPathsString}");
        xmlWriter.WriteElementString("item", string.Empty);
        xmlWriter.WriteElementString("item", $"Folders analyzed: {GetModel().CountOfFoldersInModel()}");

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Exports all folders either as a jsTree-compatible tree or as a flat table, depending on the export mode
    /// </summary>
    /// <param name="permissionsColumns">The columns to export</param>
    /// <param name="xmlWriter">The output xml writer</param>
    /// <param name="includeMemberData">Flag set when group membership is exported in its own section</param>
    /// <param name="includeEmptyGroups">Flag to include groups with no visible members</param>
    private void ExportFolderNodes(IReadOnlyList<FolderColumn> permissionsColumns, XmlWriter xmlWriter, bool includeMemberData, bool includeEmptyGroups)
    {
        WriteElementString(xmlWriter, GlobalStrings.FileAndFolderPermissionsSection.Replace(" ", string.Empty));
        xmlWriter.WriteElementString("section", GlobalStrings.FileAndFolderPermissionsSection);

        if (GetExportMode() == HTMLExportMode.Tree)
        {
            xmlWriter.WriteStartElement("data");
            xmlWriter.WriteAttributeString("class", "folderNodesTree");
            ExportHtml5RecursiveFolders(xmlWriter, GetModel().FolderNodes, includeMemberData, includeEmptyGroups, true);
            // As with the spans, the full end tag keeps an empty tree from being written
            // self-closed.
            xmlWriter.WriteFullEndElement();

            //Legend of the conditional formatting classes used in the tree
            xmlWriter.WriteStartElement("section_contents");
            xmlWriter.WriteStartElement("row");
            // The legend uses the same class names the tree writes on its spans, so one set of
            // template styles covers both.
            ProcessItem("allowed", "Allowed");
            ProcessItem("denied", "Denied");
            ProcessItem("inherited", "Inherited");
            ProcessItem("not-inherited", "Not Inherited");
            xmlWriter.WriteFullEndElement();
            xmlWriter.WriteFullEndElement();
        }
        else
        {
            ExportFolderNodesAsTable(permissionsColumns, xmlWriter, includeMemberData);
        }

        //Writes a legend item: a span with the formatting class followed by its label
        void ProcessItem(string valueForFilter, string data)
        {
            xmlWriter.WriteStartElement("item");
            xmlWriter.WriteStartElement("span");
            xmlWriter.WriteAttributeString("class", valueForFilter);
            xmlWriter.WriteFullEndElement();
            xmlWriter.WriteString(data);
            xmlWriter.WriteFullEndElement();
        }
    }

    /// <summary>
    /// Exports permissions as an HTML5 conditionally-formattable tree
    /// </summary>
    /// <param name="xmlWriter">The output xml writer</param>
    /// <param name="nodes">The folders to be exported</param>
    /// <param name="includeMemberData">Flag set when group membership is exported in its own section</param>
    /// <param name="includeEmptyGroups">Flag to include groups with no visible members</param>
    /// <param name="topLevel">True if these are the root level, false otherwise</param>
    private void ExportHtml5RecursiveFolders(XmlWriter xmlWriter, IList<FolderNode2> nodes, bool includeMemberData, bool includeEmptyGroups, bool topLevel)
    {
        xmlWriter.WriteStartElement("ul");

        if (topLevel)
        {
            // Only the outermost list gets this class; nested lists come from the recursive call
            // with topLevel false.
            xmlWriter.WriteAttributeString("class", "jstree-no-dots");
        }

        // Folders with no visible permission anywhere beneath them are skipped entirely, and
        // siblings are ordered by full path.
        foreach (var node in nodes.Where(static ext => ext.AnyPermissionsNodesVisibleRecursive).OrderBy(static ext => ext.FullPath))
        {
            xmlWriter.WriteStartElement("li");

            //For getting all togglable rows to display or hide (while obeying user content toggles)
            xmlWriter.WriteStartElement("span");
            xmlWriter.WriteAttributeString("class", node.IsInherited ? "inherited" : "not-inherited");
            // WriteFullEndElement writes an explicit end tag even for an empty span. In an HTML
            // document a self-closed non-void element is read as an opening tag only, and it would
            // swallow what follows.
            xmlWriter.WriteFullEndElement();

            //Hard-coding based on states
            xmlWriter.WriteStartElement("span");
            // Any state other than the three listed, Normal included, gets the plain class.
            var stateClass = node.State switch
            {
                FolderNode2.NodeState.Error => "at-td-node-error",
                FolderNode2.NodeState.Canceled => "at-td-node-canceled",
                FolderNode2.NodeState.Excluded => "at-td-node-excluded",
                _ => "at-td-node"
            };

            xmlWriter.WriteAttributeString("class", stateClass);
            xmlWriter.WriteFullEndElement();

            xmlWriter.WriteString(node.Name);

            //Delimit the path data from the real data for js path stuffs (perf)
            xmlWriter.WriteRaw("<at-span-child-element>");

            //Export node permissions
            if (node.AnyPermissionsNodesVisibleRecursive)
            {
                ExportHtml5Permissions(xmlWriter, node.PermissionsNodes, includeMemberData, includeEmptyGroups);
            }

            //Recursion
            if (node.HasFolderNodes)
            {
                ExportHtml5RecursiveFolders(xmlWriter, node.ChildFolderNodes, includeMemberData, includeEmptyGroups, false);
            }

            // This closes the li. The raw tag above is not on the writer's element stack, so it is
            // not closed here.
            xmlWriter.WriteEndElement();
        }

        // A list with no visible folders is still written as an empty ul with a full end tag.
        xmlWriter.WriteFullEndElement();
    }

    /// <summary>
    /// Iterates over the permission nodes of a folder to export them as tree items
    /// </summary>
    /// <param name="xmlWriter">The output xml writer</param>
    /// <param name="nodes">The permission nodes to export</param>
    /// <param name="includeMemberData">Flag set when group membership is exported in its own section</param>
    /// <param name="includeEmptyGroups">Flag to include groups with no visible members</param>
    private void ExportHtml5Permissions(XmlWriter xmlWriter, IList<PermissionNode> nodes, bool includeMemberData, bool includeEmptyGroups)
    {
        xmlWriter.WriteStartElement("ul");

        foreach (var pnode in nodes
                     .Where(ext => ext.IsNodeVisible &&
                                   (!includeMemberData || string.IsNullOrEmpty(ext.GetParentGroupName())))
                     .OrderBy(static ext => ext.DisplayName)
                     .TakeWhile(_ => !IsCancellationRequested()))
        {
            // Hidden nodes are skipped, and so are entries with a parent group name when
            // membership has its own section. The rest are ordered by display name.
            xmlWriter.WriteStartElement("li");

            xmlWriter.WriteStartElement("span");
            xmlWriter.WriteAttributeString("class", pnode.IsInherited ? "inherited" : "not-inherited");
            xmlWriter.WriteFullEndElement();

            xmlWriter.WriteStartElement("span");
            // A null Allow is shown as denied.
            xmlWriter.WriteAttributeString("class", pnode.Allow.GetValueOrDefault() ? "allowed" : "denied");
            xmlWriter.WriteFullEndElement();

            xmlWriter.WriteStartElement("span");
            var typeClass = pnode.Type switch
            {
                PrincipalType.User => "type-user",
                PrincipalType.Computer => "type-computer",
                PrincipalType.Group => "type-group",
                PrincipalType.Alias => "type-alias",
                PrincipalType.WellKnownGroup => "type-wellknown",
                _ => "type-unknown"
            };
            xmlWriter.WriteAttributeString("class", typeClass);
            xmlWriter.WriteFullEndElement();

            // Unlike the table, an empty group is linked here when includeEmptyGroups is on. This
            // matches the membership section, which lists such groups only then.
            if (includeMemberData
                && pnode.GetPrincipalDetails().Type == PrincipalType.Group
                && (pnode.HasGroupMembers || includeEmptyGroups))
            {
                xmlWriter.WriteStartElement("a");
                xmlWriter.WriteAttributeString("href", "#" + pnode.AccountName);
                xmlWriter.WriteString(pnode.DisplayName ?? string.Empty);
                xmlWriter.WriteEndElement();
            }
            else
            {
                xmlWriter.WriteStartElement("span");
                xmlWriter.WriteString(pnode.DisplayName ?? string.Empty);
                xmlWriter.WriteFullEndElement();
            }

            xmlWriter.WriteString(" ");

            //Hard-coded conditional formatting control data
            xmlWriter.WriteStartElement("span");

            // This is the same brush-to-class lookup as in the table, so tree and table share the
            // four class names.
            var backgroundColor = _conditionalFormatColorData
                .FirstOrDefault(gcu => Equals(gcu.bg, pnode.DescriptionBackGroundColor)).replace;

            xmlWriter.WriteAttributeString("class", backgroundColor);
            xmlWriter.WriteString(pnode.BasicPermissionDescription ?? string.Empty);
            xmlWriter.WriteFullEndElement();

            xmlWriter.WriteStartElement("span");
            xmlWriter.WriteAttributeString("class", "item-small-font");
            xmlWriter.WriteString("Scope: [" + pnode.ScopeString + "]");
            xmlWriter.WriteFullEndElement();

            //Without a separate membership section, nest the group members here
            if (!includeMemberData && pnode.HasGroupMembers)
            {
                // Passing false for includeMemberData keeps the parent-group filter from dropping
                // these members. A member that is itself a group nests its own members the same
                // way.
                ExportHtml5Permissions(xmlWriter, pnode.GroupMemberNodes, false, includeEmptyGroups);
            }

            xmlWriter.WriteEndElement();
        }

        xmlWriter.WriteFullEndElement();
    }

    /// <summary>
    /// Exports headers for the standard datagrid
    /// </summary>
    /// <param name="permissionsColumns">The columns to export in the permission grid</param>
    /// <param name="xmlWriter">The output writer</param>
    private static void WritePermissionHeader(IReadOnlyList<ColumnDefinition> permissionsColumns, XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("row");
        // Header cells follow the list order, and every data row loops over the same list, so
        // cells line up with their headers.
        for (var i = 0; i < permissionsColumns.Count; i++)
        {
            var columnType = permissionsColumns[i];
            xmlWriter.WriteElementString("column", columnType.ColumnDescription);
        }

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Exports a row spanning all columns for a datagrid when no items are found
    /// </summary>
    /// <param name="permissionsColumns">The columns to export in the permission grid</param>
    /// <param name="xmlWriter">The output writer</param>
    private static void WriteNoDataHeaderRow(IReadOnlyCollection<ColumnDefinition> permissionsColumns, XmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement("row");
        xmlWriter.WriteStartElement("item");
        // The single cell spans all columns; with five columns, size is "5".
        xmlWriter.WriteAttributeString("size", permissionsColumns.Count.ToString());
        xmlWriter.WriteString(GlobalStrings.NoItemsText);
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
    }

    #endregion
}
