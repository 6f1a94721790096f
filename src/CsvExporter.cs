/*
 * Writes the folder permissions report as a CSV file with one header row of column descriptions
 * and then one row per entry from the data source. Each cell's text is chosen by its column and
 * passed through EscapeCsvField. WriteSection takes the separator from the report options, sets
 * the export progress total to the number of entries, and moves it forward by one for each row.
 * Every field is wrapped in double quotes, and any quote inside it is doubled. A field that starts
 * with tab, CR, +, -, = or @ also gets a leading single quote, so =1+1 is written as "'=1+1" and
 * a"b is written as "a""b".
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Model.Columns;

public sealed class CsvExporter : ReportSectionBase
{
    /// <summary>
    /// Separator used between cells; WriteSection overwrites it on every call, so a value set
    /// before the call does not reach the file.
    /// </summary>
    private string m_seperator = ",";

    /// <summary>
    /// Static value shared by all instances and reached only through GetDefaultSeparator and
    /// SetDefaultSeparator.
    /// </summary>
    private static string s_defaultSeperator = ",";

    public string GetSeparator()
    {
        return m_seperator;
    }

    public void SetSeparator(string seperator)
    {
        m_seperator = seperator;
    }

    public static string GetDefaultSeparator()
    {
        return s_defaultSeperator;
    }

    public static void SetDefaultSeparator(string seperator)
    {
        s_defaultSeperator = seperator;
    }

    /// <summary>
    /// The column list decides the whole layout; with zero columns the method returns before the
    /// progress total is set or the file is created.
    /// </summary>
    public override void WriteSection(PermissionsReportOptions reportSettings)
    {
        // Setup field seperator
        SetSeparator(reportSettings.SeparateCsvFieldsSemicolon ? ";" : ",");

        // Nothing to write so just be done.
        if (reportSettings.FolderPermissionsColumns.Count == 0)
            return; // Nothing to write.

        // The total uses the same group-member flag that is passed to GetEntries below, so each
        // written row adds one unit toward 100 percent.
        GetExportState().SetTotalWork(GetDataSource().SumTotalEntries(reportSettings.IncludePermissionsTableGroupMembers));
        GetExportState().StartOperation(GetFolderPermissionsTitle());

        using FileStream fileStream = new(reportSettings.GetOutputPath(), FileMode.Create);
        // Compression is attempted on the open handle before any byte is written; FileMode.Create
        // above truncates an existing file at the same path.
        if (GlobalSettings.Instance.EnableNtfsCompression)
            NtfsHelper.TryEnableCompression(fileStream.SafeFileHandle);
        using StreamWriter streamWriter = new(fileStream, new UTF8Encoding(true));
        // Header row: descriptions are escaped like data cells, and the separator goes between
        // descriptions but not after the last one; the writer emits a UTF-8 byte order mark first.
        for (int columnIndex = 0; columnIndex < reportSettings.FolderPermissionsColumns.Count; columnIndex++)
        {
            FolderPermissionsColumn folderPermissionsColumn = reportSettings.FolderPermissionsColumns[columnIndex];
            streamWriter.Write(EscapeCsvField(folderPermissionsColumn.ColumnDescription));
            if (columnIndex < reportSettings.FolderPermissionsColumns.Count - 1)
                streamWriter.Write(GetSeparator());
        }

        streamWriter.WriteLine();

        // The last column is captured once so the row loop can decide by reference whether a
        // separator follows a cell; with columns A, B, C a row reads "a","b","c" followed by a
        // line break.
        FolderPermissionsColumn lastColumn = reportSettings.FolderPermissionsColumns.Last();

        foreach (var folderPermissions in GetEntries(reportSettings.IncludePermissionsTableGroupMembers))
        {
            // When IsWriting() is true the method returns at once, leaving the header and the rows
            // already written; the using declarations still close the file.
            if (IsWriting())
                return;

            // Progress is advanced before the row is written, so the reported percentage already
            // counts the row being written.
            GetExportState().AddCompletedWork(1);

            for (int columnIndex = 0; columnIndex < reportSettings.FolderPermissionsColumns.Count; columnIndex++)
            {
                FolderPermissionsColumn column = reportSettings.FolderPermissionsColumns[columnIndex];

                string? dataCell;
                // Maps each column option to the entry's text: booleans go through YesNoFormatter,
                // numbers and the modified value use ToString, and a null value becomes an empty
                // quoted cell below.
                switch (column.FolderPermissionsColumnOption)
                {
                    case FolderPermissionsColumnEnum.Path:
                        dataCell = folderPermissions.FullPath;
                        break;
                    case FolderPermissionsColumnEnum.AccountType:
                        dataCell = folderPermissions.TypeString;
                        break;
                    case FolderPermissionsColumnEnum.AccountName:
                        dataCell = folderPermissions.AccountName;
                        break;
                    case FolderPermissionsColumnEnum.Sid:
                        dataCell = folderPermissions.SidString;
                        break;
                    case FolderPermissionsColumnEnum.HistoricalSid:
                        dataCell = folderPermissions.HistoricalSidString;
                        break;
                    case FolderPermissionsColumnEnum.ParentGroupName:
                        dataCell = folderPermissions.ParentGroupName;
                        break;
                    case FolderPermissionsColumnEnum.AccessType:
                        dataCell = folderPermissions.AllowDenyString;
                        break;
                    case FolderPermissionsColumnEnum.IsInherited:
                        dataCell = YesNoFormatter.FormatYesNo(folderPermissions.IsInherited);
                        break;
                    case FolderPermissionsColumnEnum.Owner:
                        dataCell = folderPermissions.Owner;
                        break;
                    case FolderPermissionsColumnEnum.Modified:
                        dataCell = folderPermissions.Modified.ToString();
                        break;
                    case FolderPermissionsColumnEnum.BasicPermissions:
                        dataCell = folderPermissions.BasicPermissionDescription;
                        break;
                    case FolderPermissionsColumnEnum.AccessScope:
                        dataCell = folderPermissions.ScopeString;
                        break;
                    case FolderPermissionsColumnEnum.AdvancedPermissions:
                        dataCell = folderPermissions.AdvancedPermissionsDescription;
                        break;
                    case FolderPermissionsColumnEnum.DisplayName:
                        dataCell = folderPermissions.DisplayName;
                        break;
                    case FolderPermissionsColumnEnum.Depth:
                        dataCell = folderPermissions.Depth.ToString();
                        break;
                    case FolderPermissionsColumnEnum.AccountEnabled:
                        dataCell = folderPermissions.GetEnabledText();
                        break;
                    case FolderPermissionsColumnEnum.ScanState:
                        dataCell = folderPermissions.ScanStateString;
                        break;
                    case FolderPermissionsColumnEnum.Risk:
                        dataCell = folderPermissions.RiskString;
                        break;
                    case FolderPermissionsColumnEnum.FolderInherits:
                        dataCell = YesNoFormatter.FormatYesNo(folderPermissions.FolderInherits);
                        break;
                    case FolderPermissionsColumnEnum.FolderExplicitPermissions:
                        dataCell = folderPermissions.FolderExplicitPermissionsCount.ToString();
                        break;
                    // An option without a case aborts the export with an exception, after the
                    // header and earlier rows are already in the file.
                    default:
                        throw new InvalidEnumArgumentException();
                }

                streamWriter.Write(EscapeCsvField(dataCell ?? string.Empty));

                if (!ReferenceEquals(column, lastColumn))
                    streamWriter.Write(GetSeparator());
            }

            // Each row ends with the writer's line terminator, the same one used after the header.
            streamWriter.WriteLine();
        }
    }

    // https://stackoverflow.com/a/6377656
    // CSV Injection Payloads
    // https://owasp.org/www-community/attacks/CSV_Injection
    public static string EscapeCsvField(string value)
    {
        // If the string begins with any of these characters: TAB(0x09) + - = @ CR(0x0D)
        // then prefix the string with a single quote.
        if (value.Length > 0 && value[0] is '\t' or '\r' or '+' or '-' or '=' or '@')
            value = "\'" + value;

        // In CSV, the quote is escaped by using another quote.
        // A field must be escaped by double quotes when it contains:
        // - a comma
        // - a line break (CR and/or LF)
        // - a quote
        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }
}
