/*
 * Builds one HTML report file from three parts written into a single output stream: a header
 * template and a footer template, each copied line by line with token substitution, and a body
 * written between them. The body mixes an XmlWriter, which emits most tables, with raw UTF-8 bytes
 * for an embedded script and for JSON produced by PermissionsExporter. Every switch from the
 * XmlWriter to raw bytes is preceded by a flush so the pieces land in order. Option-gated sections
 * are written in a fixed order, followed by metrics sections, and progress is reported through
 * GetExportState() as rows are written.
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
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Model.Columns;
using Strings = PermissionsReporter.Strings.ExportStrings;
using CommonStrings = PermissionsReporter.Strings.CommonStrings;

namespace Views;

/// <summary>
/// Report section that writes the whole HTML output in WriteSection. Instances keep two pieces of
/// state across a write: the chosen export mode and whether the shared script has already been
/// embedded.
/// </summary>
public sealed class HtmlReportExporter( ) : ReportSectionBase {
  /// <summary>
  /// Chooses how the folder permissions section is laid out: Tree writes a legend row and passes no
  /// flat entry list to the JSON exporter, while Table passes entries from GetEntries and may add
  /// the permission map.
  /// </summary>
  public enum HTMLExportMode {
    Table,
    Tree
  };

  /// <summary>
  /// Set by writeReportScript so the embedded script is copied into the output at most once per
  /// file, even when both the folder and file permissions sections need it; WriteSection resets it
  /// to false before each export.
  /// </summary>
  private bool fileScriptWritten;

  /// <summary>
  /// Each of these six helpers takes a section title and removes every occurrence of one resource
  /// string from it. The result serves as the section's identifier: writeSectionHeader puts it on
  /// the header element, and writeSettings builds the contents entries from the same value so the
  /// two match.
  /// </summary>
  private static string folderPermissionsSectionHeader() {
    return GetFolderPermissionsTitle().Replace(ResourceStringLoader.GetString(401142245), string.Empty);
  }
  private static string filePermissionsSectionHeader() {
    return GetFilePermissionsTitle().Replace(ResourceStringLoader.GetString(401142245), string.Empty);
  }
  private static string eventLogSectionHeader() {
    return GetEventLogTitle().Replace(ResourceStringLoader.GetString(401142245), string.Empty);
  }
  private static string ownerReportSectionHeader() {
    return GetFileOwnersTitle().Replace(ResourceStringLoader.GetString(401142245), string.Empty);
  }
  private static string sharePermissionsSectionHeader() {
    return GetSharesTitle().Replace(ResourceStringLoader.GetString(401142245), string.Empty);
  }
  private static string sourceInformationSectionHeader() {
    return GetPrincipalsTitle().Replace(ResourceStringLoader.GetString(401142245), string.Empty);
  }


  /// <summary>
  /// Defaults to Tree, so the folder section uses the tree layout unless SetExportMode is called
  /// before WriteSection.
  /// </summary>
  private HTMLExportMode htmlOption = HTMLExportMode.Tree;


  public HTMLExportMode GetExportMode() {
    return htmlOption;
  }


  public void SetExportMode(HTMLExportMode mode) {
    htmlOption = mode;
  }


  /// <summary>
  /// Maps template tokens, whose keys are loaded resource strings, to their values for this export.
  /// The scan time is taken from DateTime.Now when the dictionary is built, so the header and
  /// footer share one timestamp. Folder paths, excluded paths and the scan duration are
  /// HTML-encoded before substitution, while the application name and UI labels are inserted as-is.
  /// The ordinal comparer makes key matching exact and culture-independent.
  /// </summary>
  private Dictionary<string, string> getReplacementStrings() {
    return new Dictionary<string, string>(StringComparer.Ordinal) {
      { ResourceStringLoader.GetString(401139013), DateTime.Now.ToString(CultureInfo.CurrentCulture) },
      { ResourceStringLoader.GetString(401138995), GlobalStrings.ApplicationNameWithVersion },
      { ResourceStringLoader.GetString(401138987), GlobalStrings.ApplicationName },
      { ResourceStringLoader.GetString(401138951), WebUtility.HtmlEncode(Project.Instance.FolderPathsString) },
      { ResourceStringLoader.GetString(401139199), WebUtility.HtmlEncode(Project.Instance.ExcludedFolderPathsString) },
      { ResourceStringLoader.GetString(401139158), WebUtility.HtmlEncode(GetDataSource().GetDuration().ToString()) },
      { ResourceStringLoader.GetString(401139150), Strings.TreeFilterPlaceholder },
      { ResourceStringLoader.GetString(401139112), Strings.ExpandAllLabel },
      { ResourceStringLoader.GetString(401139079), Strings.CollapseAllLabel },
      { ResourceStringLoader.GetString(401138812), Strings.NoMatchesLabel }
    };
  }


  /// <summary>
  /// Applies every token in dictionary enumeration order, replacing all occurrences of each key
  /// within the line. The Contains check skips the Replace call, and the new string it would
  /// allocate, for tokens that are absent. Because line is passed by ref, the caller's variable
  /// receives the substituted text.
  /// </summary>
  private static void replaceAllStrings(ref string line, Dictionary<string, string> replacements) {
    foreach (KeyValuePair<string, string> kvp in replacements) {
      if (line.Contains(kvp.Key)) {
        line = line.Replace(kvp.Key, kvp.Value);
      }
    }
  }


  /// <summary>
  /// Validates both templates before creating the output file, so a missing or oversized template
  /// throws without leaving a partial report behind. The total work is set before any rows are
  /// counted, so later AddCompletedWork calls advance a known total. The order header, body, footer
  /// is required because all three write to the same FileStream.
  /// </summary>
  public override void WriteSection(PermissionsReportOptions request) {
    var templateDir = PathHelper.GetAppTemplatePath();
    var headerTokenFilePath = System.IO.Path.Combine(templateDir, GlobalStrings.HtmlHeaderFileName);
    var footerTokenFilePath = System.IO.Path.Combine(templateDir, GlobalStrings.HtmlFooterFileName);
    validateHtmlExportFiles(headerTokenFilePath, footerTokenFilePath);

    // Reset here so a reused exporter embeds the script again in the new file rather than skipping
    // it.
    fileScriptWritten = false;

    GetExportState().SetTotalWork(CountExportItems(request, 2));

    using FileStream stream = File.Create(request.GetOutputPath());
    // Compression is attempted on the file handle before anything is written; the Try prefix and
    // the ignored result mean the export continues whether or not it succeeds.
    if (GlobalSettings.Instance.EnableNtfsCompression) {
      NtfsHelper.TryEnableCompression(stream.SafeFileHandle);
    }
    
    // Declared after the FileStream, so disposal runs in reverse order: this writer is flushed and
    // closed first, then the stream.
    using var writer = new StreamWriter(stream);

    var htmlReplaceStrings = getReplacementStrings();
    // The header is flushed inside this call, so its bytes are in the FileStream before writeHtml
    // starts writing to BaseStream directly.
    writerInitializeExport(headerTokenFilePath, writer, htmlReplaceStrings);
    // writeHtml writes through writer.BaseStream, bypassing this StreamWriter's buffer; the flush
    // that ends writerInitializeExport is what keeps the header ahead of the body.
    writeHtml(request, writer.BaseStream);

    // Runs after writeHtml has disposed its XmlWriter, which flushes any buffered body output, so
    // the footer follows the body.
    writerFinalizeExport(footerTokenFilePath, writer, htmlReplaceStrings);
  }


  /// <summary>
  /// Copies the footer template line by line. Empty lines are dropped, while whitespace-only lines
  /// pass the check and come out as blank lines after Trim. Every line is trimmed, so any
  /// indentation in the template is lost. The final Flush pushes the text into the stream before
  /// the StreamWriter is disposed.
  /// </summary>
  private static void writerFinalizeExport(string footerTokenFilePath, StreamWriter writer, Dictionary<string, string> htmlReplaceStrings) {
    using var footer = new StreamReader(footerTokenFilePath);
    string? line;
    while ((line = footer.ReadLine( )) != null) {
      if (string.IsNullOrEmpty(line)) {
        continue;
      }
      replaceAllStrings(ref line, htmlReplaceStrings);
      writer.WriteLine(line.Trim());
    }
    writer.Flush();
  }


  /// <summary>
  /// Mirrors writerFinalizeExport for the header template. The Flush at the end matters more here,
  /// because the body that follows is written straight to the underlying stream and would otherwise
  /// come before header text still held in this writer's buffer.
  /// </summary>
  private static void writerInitializeExport(string headerTokenFilePath, StreamWriter writer, Dictionary<string, string> htmlReplaceStrings) {
    using var header = new StreamReader(headerTokenFilePath);
    string? line;
    while ((line = header.ReadLine( )) != null) {
      if (string.IsNullOrEmpty(line)) {
        continue;
      }
      replaceAllStrings(ref line, htmlReplaceStrings);
      writer.WriteLine(line.Trim());
    }
    writer.Flush();
  }


  /// <summary>
  /// CloseOutput = false keeps the FileStream open when this XmlWriter is disposed, so the footer
  /// can still be written. ConformanceLevel.Auto allows several top-level elements, and
  /// CheckCharacters = false lets text pass without an invalid-character check. The encoding has no
  /// byte order mark, so no BOM appears in the middle of the file.
  /// </summary>
  private void writeHtml(PermissionsReportOptions request, Stream stream) {
    using var writer = XmlWriter.Create(stream, new XmlWriterSettings {
      Encoding = new UTF8Encoding(false),
      Indent = false,
      OmitXmlDeclaration = true,
      CheckCharacters = false,
      ConformanceLevel = ConformanceLevel.Auto,
      CloseOutput = false
    });
    // The contents block comes first and is written regardless of IsWriting(); every section after
    // it is skipped once IsWriting() returns true.
    writeSettings(writer, request);

    if (request.IncludeFolderData && !IsWriting()) {
      GetExportState().StartOperation(GetFolderPermissionsTitle());
      writeFolderPermissionsData(request.FolderPermissionsColumns, writer, stream, request.IncludePrincipalsReport, request.IncludeEmptyGroups, request.IncludePermissionsTableGroupMembers);
    }

    if (request.IncludeFilePermissionsData && !IsWriting()) {
      GetExportState().StartOperation(GetFilePermissionsTitle());
      writeFilePermissionsData(request.FilePermissionsColumns, request.IncludeFilePermissionsDiffData, request.IncludeOverexposedFilePermissions, writer, stream);
    }

    if (request.IncludeOwnerData && !IsWriting()) {
      GetExportState().StartOperation(GetFileOwnersTitle());
      writeOwnerData(request.OwnerReportColumns, writer);
    }

    if (request.IncludeSharePermissionsData && !IsWriting()) {
      GetExportState().StartOperation(GetSharesTitle());
      writeSharePermissionsData(request.SharePermissionsColumns, writer);
    }

    if (request.IncludePrincipalsReport && !IsWriting()) {
      GetExportState().StartOperation(GetPrincipalsTitle());
      writePrincipalsData(writer, request);
    }

    if (request.IncludeEventLogData && !IsWriting()) {
      GetExportState().StartOperation(GetEventLogTitle());
      writeEventLogData(writer);
    }

    // Metrics are written last, only if nothing has set IsWriting() by this point.
    if (IsWriting()) {
      return;
    }
    writeMetricsData(writer, request);
  }


  /// <summary>
  /// Both templates must exist and be no larger than 1 MB (1,048,576 bytes); a file of exactly that
  /// size passes because the check is strictly greater than. The size error message is built from
  /// two resource strings around the limit, formatted with a resource format string.
  /// </summary>
  private static void validateHtmlExportFiles(string headerTokenFilePath, string footerTokenFilePath) {
    if (!PathCommon.GetFileExistsLong(headerTokenFilePath))
      throw new FileNotFoundException(ResourceStringLoader.GetString(401138795), headerTokenFilePath);

    if (!PathCommon.GetFileExistsLong(footerTokenFilePath))
      throw new FileNotFoundException(ResourceStringLoader.GetString(401138721), footerTokenFilePath);

    // Simple size check
    var headerSize = new System.IO.FileInfo(headerTokenFilePath).Length;
    var footerSize = new System.IO.FileInfo(footerTokenFilePath).Length;
    const long MAX_TEMPLATE_SIZE = 1024 * 1024; // 1 MB

    if (headerSize > MAX_TEMPLATE_SIZE)
      throw new Exception(ResourceStringLoader.GetString(401138943) + MAX_TEMPLATE_SIZE.ToString(ResourceStringLoader.GetString(401138865)) + ResourceStringLoader.GetString(401138872));

    if (footerSize > MAX_TEMPLATE_SIZE)
      throw new Exception(ResourceStringLoader.GetString(401138863) + MAX_TEMPLATE_SIZE.ToString(ResourceStringLoader.GetString(401138865)) + ResourceStringLoader.GetString(401138872));
  }


  /// <summary>
  /// Writes one table of the logger's entries, sorted by time ascending, with four columns. An
  /// empty log produces a single row with one cell holding the no-items text. Each written entry
  /// adds one unit of progress, and the loop stops at the next entry once IsWriting() returns true;
  /// the table element is still closed after the loop.
  /// </summary>
  private void writeEventLogData(XmlWriter writer) {
    writeSectionHeader(writer, GetEventLogTitle(), eventLogSectionHeader());

    // Write table headers.
    writer.WriteStartElement(ResourceStringLoader.GetString(401138529));
    writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
    writer.WriteElementString(ResourceStringLoader.GetString(401138524), Strings.EventLogDateHeader);
    writer.WriteElementString(ResourceStringLoader.GetString(401138524), Strings.EventLogSeverityHeader);
    writer.WriteElementString(ResourceStringLoader.GetString(401138524), Strings.EventLogMessageHeader);
    writer.WriteElementString(ResourceStringLoader.GetString(401138524), Strings.EventLogPathHeader);
    writer.WriteEndElement();

    // Write table rows.
    if (Logger.Instance.LogEntries.Count == 0) {
      writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
      writer.WriteStartElement(ResourceStringLoader.GetString(401138503));
      // Here the attribute value is a fixed resource string, unlike writeNoRecordsFound, which
      // derives it from the column count.
      writer.WriteAttributeString(ResourceStringLoader.GetString(401138510), ResourceStringLoader.GetString(401138492));
      writer.WriteString(CommonStrings.NoItemsText);
      writer.WriteEndElement();
      writer.WriteEndElement();
    } else {
      foreach (LogEntry entry in Logger.Instance.LogEntries.OrderBy(e => e.DateTime)) {
        if (IsWriting()) {
          break;
        }
        GetExportState().AddCompletedWork(1L);

        writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
        // The timestamp is formatted with a resource format string, so its layout is independent
        // of the current culture.
        writer.WriteElementString(ResourceStringLoader.GetString(401138503), entry.DateTime.ToString(ResourceStringLoader.GetString(401138468)));
        writer.WriteElementString(ResourceStringLoader.GetString(401138503), entry.SeverityString);
        writer.WriteElementString(ResourceStringLoader.GetString(401138503), entry.Message);
        writer.WriteElementString(ResourceStringLoader.GetString(401138503), entry.RelatedPath);
        writer.WriteEndElement();
      }
    }
    writer.WriteEndElement();
  }


  /// <summary>
  /// Writes a contents block only when more than one section is enabled. For example, with folder
  /// and share data enabled it writes a label, the folder entry, one separator element, then the
  /// share entry: separators go between entries, never before the first. Each entry carries an
  /// attribute made of a resource-string prefix followed by the section identifier that
  /// writeSectionHeader uses for that section.
  /// </summary>
  private static void writeSettings(XmlWriter writer, PermissionsReportOptions request) {
    (string Value, string Description, bool Section)[] sections = new[] {
      (GetFolderPermissionsTitle(), folderPermissionsSectionHeader(), request.IncludeFolderData),
      (GetFilePermissionsTitle(), filePermissionsSectionHeader(), request.IncludeFilePermissionsData),
      (GetFileOwnersTitle(), ownerReportSectionHeader(), request.IncludeOwnerData),
      (GetSharesTitle(), sharePermissionsSectionHeader(), request.IncludeSharePermissionsData),
      (GetPrincipalsTitle(), sourceInformationSectionHeader(), request.IncludePrincipalsReport),
      (GetEventLogTitle(), eventLogSectionHeader(), request.IncludeEventLogData),
    };

    // Don't bother writing the Settings if only one section is exported.
    if (sections.Count(e => e.Section) > 1) {
      writer.WriteElementString(ResourceStringLoader.GetString(401138476), GetContentsLabel());

      var firstWrite = true;
      foreach ((string value, string description, _) in sections.Where(e => e.Section)) {
        if (!firstWrite) {
          writer.WriteElementString(ResourceStringLoader.GetString(401138455), string.Empty);
        }
        writer.WriteStartElement(ResourceStringLoader.GetString(401138462));
        writer.WriteAttributeString(ResourceStringLoader.GetString(401138438), ResourceStringLoader.GetString(401138443) + description);
        writer.WriteString(value);
        writer.WriteEndElement();

        firstWrite = false;
      }

      // Metrics sections are listed only inside the multi-section block, so a single-section
      // export shows no contents at all. Two separator elements and a label precede the list, and
      // each entry uses section.SectionId, the same value writeMetricsSection passes to
      // writeSectionHeader.
      List<ReportSection> statistics = ReportSections.GetSections(request);
      if (statistics.Count > 0) {
        writer.WriteElementString(ResourceStringLoader.GetString(401138455), string.Empty);
        writer.WriteElementString(ResourceStringLoader.GetString(401138455), string.Empty);
        writer.WriteElementString(ResourceStringLoader.GetString(401138675), Strings.StatisticsHeaderColon);

        foreach (ReportSection section in statistics) {
          writer.WriteElementString(ResourceStringLoader.GetString(401138455), string.Empty);
          writer.WriteStartElement(ResourceStringLoader.GetString(401138462));
          writer.WriteAttributeString(ResourceStringLoader.GetString(401138438), ResourceStringLoader.GetString(401138443) + section.SectionId);
          writer.WriteString(section.SectionName);
          writer.WriteEndElement();
        }
      }
    }
  }


  /// <summary>
  /// Writes the share table with the requested columns, in the order given, for each entry sorted
  /// by server and then by share name. An empty collection produces a single no-items row that
  /// carries the column count. A column value outside the handled set throws
  /// InvalidEnumArgumentException, so adding a new SharePermissionsColumnEnum member requires a new
  /// case here.
  /// </summary>
  private void writeSharePermissionsData(IReadOnlyList<SharePermissionsOption> sharePermissionsColumns, XmlWriter writer) {
    writeSectionHeader(writer, GetSharesTitle(), sharePermissionsSectionHeader());

    // Write table headers.
    writer.WriteStartElement(ResourceStringLoader.GetString(401138529));
    writeColumnHeaders(sharePermissionsColumns, writer);

    if (GetDataSource().ShareSecurityEntries.Count == 0) {
      writeNoRecordsFound(sharePermissionsColumns, writer);
    } else {
      foreach (ShareSecurityEntry shareData in GetDataSource().ShareSecurityEntries.OrderBy(s => s.Server).ThenBy(s => s.Name)) {
        if (IsWriting()) {
          break;
        }
        GetExportState().AddCompletedWork(1L);

        writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
        foreach (SharePermissionsOption column in sharePermissionsColumns) {
          var columnText = column.SharePermissionsColumnOption switch {
            SharePermissionsColumnEnum.Computer => shareData.Server,
            SharePermissionsColumnEnum.Name => shareData.Name,
            SharePermissionsColumnEnum.Principal => shareData.Principal,
            SharePermissionsColumnEnum.Rights => shareData.RightsString,
            SharePermissionsColumnEnum.Access => shareData.AccessString,
            SharePermissionsColumnEnum.Owner => shareData.Owner,
            SharePermissionsColumnEnum.Path => shareData.FolderPath,
            SharePermissionsColumnEnum.Sid => shareData.SidString,
            SharePermissionsColumnEnum.AccountType => shareData.PrincipalTypeString,
            SharePermissionsColumnEnum.Inheritance => shareData.InheritanceString,
            _ => throw new InvalidEnumArgumentException()
          };

          writer.WriteElementString(ResourceStringLoader.GetString(401138503), columnText);
        }
        writer.WriteEndElement();
      }
    }
    writer.WriteEndElement();
  }  


  /// <summary>
  /// Every section starts with this element. Its attribute holds the identifier (name) and its text
  /// holds the visible title (label), so contents entries can refer to the section by that
  /// identifier.
  /// </summary>
  private static void writeSectionHeader(XmlWriter writer, string label, string name) {
    writer.WriteStartElement(ResourceStringLoader.GetString(401138476));
    writer.WriteAttributeString(ResourceStringLoader.GetString(401138662), name);
    writer.WriteString(label);
    writer.WriteEndElement();
  }


  /// <summary>
  /// Writes one main row per owner, sorted by name, followed by one sub-row per file type of that
  /// owner, sorted by size descending. Only main rows advance progress and check IsWriting(); once
  /// an owner is started, all of its sub-rows are written. An unknown column value throws
  /// InvalidEnumArgumentException in both the row and the sub-row switch.
  /// </summary>
  private void writeOwnerData(IReadOnlyList<OwnerReportColumnOption> ownerReportColumns, XmlWriter writer) {
    writeSectionHeader(writer, GetFileOwnersTitle(), ownerReportSectionHeader());

    // Write table headers.
    writer.WriteStartElement(ResourceStringLoader.GetString(401138529));
    writeColumnHeaders(ownerReportColumns, writer);

    if (GetDataSource().GetOwnerData().Count == 0) {
      writeNoRecordsFound(ownerReportColumns, writer);
    } else {
      foreach (OwnerData ownerData in GetDataSource().GetOwnerData().OrderBy(o => o.Name)) {
        if (IsWriting()) {
          break;
        }
        GetExportState().AddCompletedWork(1L);

        string? columnText;

        // Write a row and subrow for each owner.
        writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
        foreach (OwnerReportColumnOption column in ownerReportColumns) {
          writer.WriteStartElement(ResourceStringLoader.GetString(401138503));
          // Each cell in an owner's main row carries the same attribute value, which sets main
          // rows apart from the file-type sub-rows written below without it.
          writer.WriteAttributeString(ResourceStringLoader.GetString(401138665), ResourceStringLoader.GetString(401138653));
          columnText = column.OwnerReportColumnEnumOption switch {
            OwnerReportColumnEnum.Name => ownerData.Name,
            OwnerReportColumnEnum.Size => ownerData.SizeLabel,
            OwnerReportColumnEnum.Count => ownerData.Count.ToString(ResourceStringLoader.GetString(401144704)),
            OwnerReportColumnEnum.FileTypes => ownerData.FileTypeCount.ToString(ResourceStringLoader.GetString(401144704)),
            OwnerReportColumnEnum.DominantFileType => ownerData.DominantFileType,
            OwnerReportColumnEnum.Concentration => ownerData.DominantFileTypePercentage.ToString(ResourceStringLoader.GetString(401144510)) + ResourceStringLoader.GetString(401138628),
            _ => throw new InvalidEnumArgumentException()
          };

          writer.WriteString(columnText);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();

        // Write the extension details within a row for each owner.
        foreach (FileTypeData fileTypeData in ownerData.FileTypeList.Values.OrderByDescending(o => o.Size)) {
          writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
          foreach (OwnerReportColumnOption column in ownerReportColumns) {
            switch (column.OwnerReportColumnEnumOption) {
              case OwnerReportColumnEnum.Name:
                columnText = fileTypeData.ExtLabel;
                break;
              case OwnerReportColumnEnum.Size:
                columnText = fileTypeData.SizeLabel;
                break;
              case OwnerReportColumnEnum.Count:
                columnText = fileTypeData.CountLabel;
                break;
              // File-type sub-rows have no values for these owner-level columns, so their cells
              // are written empty to keep every sub-row the same width as the header.
              case OwnerReportColumnEnum.FileTypes:
              case OwnerReportColumnEnum.DominantFileType:
              case OwnerReportColumnEnum.Concentration:
                columnText = string.Empty;
                break;
              default:
                throw new InvalidEnumArgumentException();
            }

            writer.WriteElementString(ResourceStringLoader.GetString(401138503), columnText);
          }
          writer.WriteEndElement();
        }
      }
    }
    writer.WriteEndElement();
  }


  /// <summary>
  /// The section header is written through the XmlWriter and then flushed, because everything after
  /// it goes to the raw stream. The script is embedded only if the folder section has not already
  /// done so. The rows themselves are produced by PermissionsExporter as JSON, from principal
  /// entries sorted by full path, between opening and closing markup taken from resource strings.
  /// </summary>
  private void writeFilePermissionsData(IReadOnlyList<FilePermissionsColumn> filePermissionsColumns, bool includeDiffInfo, bool includeOverexposedData, XmlWriter writer, Stream stream) {
    writeSectionHeader(writer, GetFilePermissionsTitle(), filePermissionsSectionHeader());
    writer.Flush();

    writeReportScript(stream);

    // Write HTML table start.
    writeToFile(stream, ResourceStringLoader.GetString(401138636));
    writeJavascriptRequiredNote(stream);
    writeToFile(stream, ResourceStringLoader.GetString(401138607));

    // Write table data.
    createExporter().ExportFilePermissionsJson(
        stream, GetDataSource().GetPrincipalEntries().OrderBy(e => e.FullPath), filePermissionsColumns, includeDiffInfo, includeOverexposedData);

    // Write HTML table end.
    writeToFile(stream, ResourceStringLoader.GetString(401138272));
  }


  /// <summary>
  /// Writes one header row with a header cell for each column's ColumnDescription, in list order,
  /// for any column type derived from ExportColumnBase.
  /// </summary>
  private static void writeColumnHeaders<TColumn>(IReadOnlyList<TColumn> columns, XmlWriter writer) where TColumn : ExportColumnBase {
    writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
    foreach (TColumn column in columns) {
      writer.WriteElementString(ResourceStringLoader.GetString(401138524), column.ColumnDescription);
    }
    writer.WriteEndElement();
  }


  /// <summary>
  /// Writes a one-cell row with the no-items text. The cell's attribute is set to the number of
  /// columns, so an empty table with five columns gets the value 5.
  /// </summary>
  private static void writeNoRecordsFound<TColumn>(IReadOnlyCollection<TColumn> columns, XmlWriter writer) where TColumn : ExportColumnBase {
    writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
    writer.WriteStartElement(ResourceStringLoader.GetString(401138503));
    writer.WriteAttributeString(ResourceStringLoader.GetString(401138510), columns.Count.ToString());
    writer.WriteString(CommonStrings.NoItemsText);
    writer.WriteEndElement();
    writer.WriteEndElement();
  }


  /// <summary>
  /// In Tree mode a legend row with four entries is written, and the JSON exporter gets null for
  /// the entry list and builds its output from the root folder nodes. In Table mode the permission
  /// map element is written only when the AdvancedPermissions column is selected, and the flat
  /// entries come from GetEntries. Either way the XmlWriter is flushed before the script and the
  /// JSON data are written to the raw stream.
  /// </summary>
  private void writeFolderPermissionsData(IReadOnlyList<FolderPermissionsColumn> folderPermissionsColumns, XmlWriter writer, Stream stream, bool includePrincipalsReport, bool includeEmptyGroups, bool includePermissionsTableGroupMembers) {
    writeSectionHeader(writer, GetFolderPermissionsTitle(), folderPermissionsSectionHeader());
    var usingTreeView = GetExportMode() == HTMLExportMode.Tree;

    if (usingTreeView) {
      // Write table headers.
      writer.WriteStartElement(ResourceStringLoader.GetString(401138529));
      writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
      writeLegendXml(ResourceStringLoader.GetString(401138259), Strings.LegendAllow, writer);
      writeLegendXml(ResourceStringLoader.GetString(401138266), Strings.LegendDeny, writer);
      writeLegendXml(ResourceStringLoader.GetString(401138253), CommonStrings.Inherited, writer);
      writeLegendXml(ResourceStringLoader.GetString(401138228), CommonStrings.NonInherited, writer);
      // WriteFullEndElement forces explicit end tags, which the legend row needs because browsers
      // read a self-closed non-void element as an open tag.
      writer.WriteFullEndElement();
      writer.WriteFullEndElement();
    } else if (folderPermissionsColumns.Any(e => e.FolderPermissionsColumnOption == FolderPermissionsColumnEnum.AdvancedPermissions)) {
      writer.WriteStartElement(ResourceStringLoader.GetString(401138239));
      writer.WriteAttributeString(ResourceStringLoader.GetString(401138665), ResourceStringLoader.GetString(401138209));
      writer.WriteString(PermissionsItem.FormatPermissionMap());
      writer.WriteEndElement();
    }
    // Without this flush, legend or permission map output still buffered in the XmlWriter would
    // appear after the raw script bytes written next.
    writer.Flush();

    writeReportScript(stream);

    // Write HTML table start.
    writeToFile(stream, ResourceStringLoader.GetString(401138205));
    writeJavascriptRequiredNote(stream);
    writeToFile(stream, ResourceStringLoader.GetString(401138430));

    // Write table data.
    IEnumerable<AccessEntry>? exportItems = usingTreeView ? null : GetEntries(includePermissionsTableGroupMembers);
    createExporter().ExportFolderPermissionsJson(stream, GetDataSource().RootFolderNodes, exportItems, folderPermissionsColumns, usingTreeView, includePrincipalsReport, includeEmptyGroups, includePermissionsTableGroupMembers);

    // Write HTML table end.
    writeToFile(stream, ResourceStringLoader.GetString(401138272));
  }  


  /// <summary>
  /// A new PermissionsExporter is created for each section and wired to this instance, so the JSON
  /// export stops under the same IsWriting() condition and adds one unit of progress per tick, just
  /// like the XmlWriter loops.
  /// </summary>
  private PermissionsExporter createExporter() {
    var exporter = new PermissionsExporter();
    exporter.SetCancelCheck(isTaskCancelled);
    exporter.SetProgressTick(incrementProgress);
    return exporter;
  }


  /// <summary>
  /// Writes an opening resource string, copies the embedded script resource byte for byte, then
  /// writes a closing resource string. After the first call the flag makes later calls no-ops. A
  /// missing manifest resource throws FileNotFoundException with the resource name as the file
  /// name.
  /// </summary>
  private void writeReportScript(Stream stream) {
    if (fileScriptWritten) {
      return;
    }
    fileScriptWritten = true;

    writeToFile(stream, ResourceStringLoader.GetString(401138365));
    using Stream script = typeof(HtmlReportExporter).Assembly.GetManifestResourceStream(ResourceStringLoader.GetString(401138348))
        ?? throw new FileNotFoundException(ResourceStringLoader.GetString(401138029), ResourceStringLoader.GetString(401138348));
    script.CopyTo(stream);
    writeToFile(stream, ResourceStringLoader.GetString(401137968));
  }


  /// <summary>
  /// Only the note text is HTML-encoded; the surrounding resource strings are written unchanged.
  /// </summary>
  private static void writeJavascriptRequiredNote(Stream stream) {
    writeToFile(stream, ResourceStringLoader.GetString(401137954) + WebUtility.HtmlEncode(Strings.JsRequiredNote) + ResourceStringLoader.GetString(401137945));
  }


  /// <summary>
  /// Writes raw UTF-8 bytes straight to the stream; GetBytes adds no byte order mark. The caller
  /// must already have flushed the XmlWriter, or its buffered output will follow these bytes.
  /// </summary>
  private static void writeToFile(Stream stream, string text) {
    byte[] bytes = Encoding.UTF8.GetBytes(text);
    stream.Write(bytes, 0, bytes.Length);
  }


  /// <summary>
  /// Writes a cell holding an empty element with the given class attribute, followed by the label
  /// text. The full end element keeps the empty inner element from being self-closed.
  /// </summary>
  private static void writeLegendXml(string className, string label, XmlWriter writer) {
    writer.WriteStartElement(ResourceStringLoader.GetString(401138503));
    writer.WriteStartElement(ResourceStringLoader.GetString(401138167));
    writer.WriteAttributeString(ResourceStringLoader.GetString(401138665), className);
    writer.WriteFullEndElement();
    writer.WriteString(label);
    writer.WriteFullEndElement();
  }
  
  
  /// <summary>
  /// The principal list is materialized once because it is counted and then enumerated twice, once
  /// for the summary table and once for the per-principal details. An empty list writes a single
  /// no-items element and returns before any table. Each principal adds one unit of progress in
  /// each of the two passes, including those that ShouldInclude filters out.
  /// </summary>
  private void writePrincipalsData(XmlWriter writer, PermissionsReportOptions request) {
    writeSectionHeader(writer, GetPrincipalsTitle(), sourceInformationSectionHeader());

    var principals = PrincipalCatalog.GetPrincipals().ToList();
    if (principals.Count == 0) {
      writer.WriteStartElement(ResourceStringLoader.GetString(401138168));
      writer.WriteString(CommonStrings.NoItemsText);
      writer.WriteEndElement();

      return;
    }

    writePrincipalsTableXml(writer, principals, request);

    foreach (SecurityPrincipalDetails principal in principals) {
      if (IsWriting()) {
        return;
      }
      GetExportState().AddCompletedWork(1L);

      if (!PrincipalCatalog.ShouldInclude(principal, request.IncludeEmptyGroups)) {
        continue;
      }

      writeSecurityPrincipalDetailsXml(writer, principal, request);
    }
  }


  /// <summary>
  /// The header set and the row getter are both chosen by IncludePrincipalDetails, so each row has
  /// as many cells as the header row. ShouldInclude is applied with the same IncludeEmptyGroups
  /// flag as in the details pass, so the table and the details list the same principals.
  /// </summary>
  private void writePrincipalsTableXml(XmlWriter writer, IList<SecurityPrincipalDetails> principals, PermissionsReportOptions request) {
    // Write header id.
    writer.WriteElementString(ResourceStringLoader.GetString(401138144), Strings.AllPrincipalsHeader);

    // Write table headers.
    writer.WriteStartElement(ResourceStringLoader.GetString(401138529));

    string[] columns = request.IncludePrincipalDetails ? PrincipalCatalog.GetDetailsHeaders() : PrincipalCatalog.GetCompactHeaders();
    writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
    foreach (var column in columns) {
      writer.WriteElementString(ResourceStringLoader.GetString(401138524), column);
    }
    writer.WriteEndElement();

    // Write table rows.
    foreach (SecurityPrincipalDetails principal in principals) {
      if (IsWriting()) {
        break;
      }
      GetExportState().AddCompletedWork(1L);

      if (!PrincipalCatalog.ShouldInclude(principal, request.IncludeEmptyGroups)) {
        continue;
      }

      string[] infos = request.IncludePrincipalDetails ? PrincipalCatalog.GetDetailsRow(principal, request.IncludeNestedMemberData) : PrincipalCatalog.GetCompactRow(principal, request.IncludeNestedMemberData);

      writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
      foreach (var info in infos) {
        writer.WriteElementString(ResourceStringLoader.GetString(401138503), info);
      }
      writer.WriteEndElement();
    }

    writer.WriteEndElement();
  }


  /// <summary>
  /// Writes a heading whose attribute is the account name and whose text is the account name plus a
  /// member-count footnote. It then writes up to three tables, each under its own option: group
  /// members (groups with members only), memberships (only when the principal has any) and
  /// statistics.
  /// </summary>
  private void writeSecurityPrincipalDetailsXml(XmlWriter writer, SecurityPrincipalDetails principal, PermissionsReportOptions request) {
    var memberIterations = PrincipalCatalog.GetMemberCount(principal, request.IncludeNestedMemberData);
    var nestingFootnote = PrincipalCatalog.FormatMemberCount(principal, memberIterations);

    // Write subheader for the principal.
    writer.WriteStartElement(ResourceStringLoader.GetString(401138144));
    writer.WriteAttributeString(ResourceStringLoader.GetString(401138662), principal.AccountName);
    writer.WriteAttributeString(ResourceStringLoader.GetString(401138155), ResourceStringLoader.GetString(401138143));
    writer.WriteString(principal.AccountName + nestingFootnote);
    writer.WriteEndElement();

    // Write GroupMembers table.
    if (request.IncludeGroupMembers && principal.IsGroup && principal.HasGroupMembers) {
      writeGroupMembersTableXml(writer, principal, request.IncludeNestedMemberData);
    }

    // Write MemberOf table.
    if (request.IncludeMemberOf && principal.HasMemberOf) {
      writeMemberOfTableXml(writer, principal);
    }

    // Write Statistics table.
    if (request.IncludePrincipalStatistics) {
      writeStatisticsTableXml(writer, principal);
    }
  }


  /// <summary>
  /// Writes the header row, then one row per member returned by GetMembers, which includes nested
  /// members when includeNestedMemberData is true. If no row was written, including when
  /// IsWriting() stops the loop before the first member, a single no-items row is added with an
  /// attribute equal to the member header count.
  /// </summary>
  private void writeGroupMembersTableXml(XmlWriter writer, SecurityPrincipalDetails principal, bool includeNestedMemberData) {
    writer.WriteElementString(ResourceStringLoader.GetString(401138099), Strings.MembersHeader);
    writer.WriteStartElement(ResourceStringLoader.GetString(401138529));

    writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
    foreach (var info in PrincipalCatalog.GetMemberHeaders()) {
      writer.WriteElementString(ResourceStringLoader.GetString(401138524), info);
    }
    writer.WriteEndElement();

    var group = PrincipalCatalog.GetMembers(principal, includeNestedMemberData);
    var foundGroups = false;
    foreach (SecurityPrincipalDetails details in group) {
      if (IsWriting()) {
        break;
      }

      foundGroups = true;
      var infos = PrincipalCatalog.GetMemberRow(details);

      writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
      foreach (var info in infos) {
        writer.WriteElementString(ResourceStringLoader.GetString(401138503), info);
      }
      writer.WriteEndElement();
    }

    // If no GroupMembers were found, write a row for no members.
    if (!foundGroups) {
      writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
      writer.WriteStartElement(ResourceStringLoader.GetString(401138503));
      writer.WriteAttributeString(ResourceStringLoader.GetString(401138510), PrincipalCatalog.GetMemberHeaders().Length.ToString());
      writer.WriteString(CommonStrings.NoItemsText);
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
  }


  /// <summary>
  /// Lists the groups this principal belongs to, sorted by account name. The table element is
  /// closed even when the loop stops early on IsWriting().
  /// </summary>
  private void writeMemberOfTableXml(XmlWriter writer, SecurityPrincipalDetails principal) {
    writer.WriteElementString(ResourceStringLoader.GetString(401138099), Strings.MemberOfHeader);
    writer.WriteStartElement(ResourceStringLoader.GetString(401138529));

    // Write table headers.
    writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
    foreach (var info in PrincipalCatalog.GetMemberOfHeaders()) {
      writer.WriteElementString(ResourceStringLoader.GetString(401138524), info);
    }
    writer.WriteEndElement();

    // Write table rows.
    foreach (SecurityPrincipalDetails memberOf in principal.MemberOf.OrderBy(s => s.AccountName)) {
      if (IsWriting()) {
        break;
      }
      var infos = PrincipalCatalog.GetMemberOfRow(memberOf);

      writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
      foreach (var info in infos) {
        writer.WriteElementString(ResourceStringLoader.GetString(401138503), info);
      }
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
  }


  /// <summary>
  /// Writes nothing at all, not even a heading, when the principal has no statistics. Otherwise
  /// each row holds the description and the count, formatted with a resource format string.
  /// </summary>
  private void writeStatisticsTableXml(XmlWriter writer, SecurityPrincipalDetails principal) {
    List<FilterRuleEntry> stats = PrincipalCatalog.GetStatistics(principal).ToList();
    if (stats.Count == 0) {
      return;
    }

    writer.WriteElementString(ResourceStringLoader.GetString(401138099), Strings.StatisticsLabel);
    writer.WriteStartElement(ResourceStringLoader.GetString(401138529));

    // Write table headers.
    writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
    foreach (var info in PrincipalCatalog.GetStatisticsHeaders()) {
      writer.WriteElementString(ResourceStringLoader.GetString(401138524), info);
    }
    writer.WriteEndElement();

    // Write table rows.
    foreach (FilterRuleEntry stat in stats) {
      writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
      writer.WriteElementString(ResourceStringLoader.GetString(401138503), stat.Description);
      writer.WriteElementString(ResourceStringLoader.GetString(401138503), stat.Count.ToString(ResourceStringLoader.GetString(401144704)));
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
  }


  /// <summary>
  /// Writes each metrics section in the order GetSections returns them, checking IsWriting() before
  /// each one. The section's name is set as the current operation first, and one unit of progress
  /// is added only after the section is fully written.
  /// </summary>
  private void writeMetricsData(XmlWriter writer, PermissionsReportOptions request) {
    foreach (ReportSection section in ReportSections.GetSections(request)) {
      if (IsWriting()) {
        return;
      }
      GetExportState().StartOperation(section.SectionName);
      writeMetricsSection(writer, section);
      GetExportState().AddCompletedWork(1L);
    }
  }


  /// <summary>
  /// For each group it writes a heading and one table. KeyValue fields become two-cell rows; Table
  /// and Chart fields become a header row from Details.GetValues plus one row per list from
  /// Details.GetGroups, and are skipped when Details is null. Other visualization kinds write
  /// nothing. Returning at the top of the loop leaves no table unclosed, because the previous
  /// group's table was already ended.
  /// </summary>
  private void writeMetricsSection(XmlWriter writer, ReportSection section) {
    writeSectionHeader(writer, section.SectionName, section.SectionId);

    foreach (PermissionGroup info in section.GetDetailedMetrics()) {
      if (IsWriting()) {
        return;
      }

      writer.WriteElementString(ResourceStringLoader.GetString(401138144), info.GetName());
      writer.WriteStartElement(ResourceStringLoader.GetString(401138529));
      
      foreach (ReportField entry in info.GetItems()) {
        switch (entry.Type) {
          case VisualizationKind.KeyValue: {
            writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
            writer.WriteElementString(ResourceStringLoader.GetString(401138503), entry.Label);
            writer.WriteElementString(ResourceStringLoader.GetString(401138503), entry.Value);
            writer.WriteEndElement();
          } break;
          case VisualizationKind.Table:
          case VisualizationKind.Chart: {
            if (entry.Details == null) {
              break;
            }
            writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
            foreach (var info1 in entry.Details.GetValues()) {
              writer.WriteElementString(ResourceStringLoader.GetString(401138524), info1);
            }
            writer.WriteEndElement();

            var items = entry.Details.GetGroups();
            foreach (List<string> items1 in items) {
              writer.WriteStartElement(ResourceStringLoader.GetString(401138517));
              foreach (var info1 in items1) {
                writer.WriteElementString(ResourceStringLoader.GetString(401138503), info1);
              }
              writer.WriteEndElement();
            }
          } break;
        }
      }
      writer.WriteEndElement();
    }
  }


  #region Private Methods
  /// <summary>
  /// Cancel check passed to PermissionsExporter; it reports the same IsWriting() condition that the
  /// loops in this class test.
  /// </summary>
  private bool isTaskCancelled() {
    return IsWriting();
  }


  /// <summary>
  /// Progress callback for PermissionsExporter, adding one unit of completed work per tick to the
  /// total set in WriteSection.
  /// </summary>
  private void incrementProgress() {
    GetExportState().AddCompletedWork(1L);
  }
  #endregion
}
