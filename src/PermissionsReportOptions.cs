/*
 * Holds the settings for one permissions report: the column lists for the folder, file, share and
 * owner sections, the output path, and boolean switches for sections, statistics, principal data
 * and CSV separation. The constructor sets every field except the nested member columns, which
 * stay null until the internal NestedMemberColumns setter assigns them. All state stays mutable
 * after construction. Most values use property setters, while the output path and the
 * group-summaries flag use Get and Set method pairs instead. No value is checked or defaulted, so
 * callers receive exactly what was stored.
 */
using System.Collections.Generic;

public sealed class PermissionsReportOptions
{
    /// <summary>
    /// The four column lists are stored by reference, so changes the caller makes to a list after
    /// construction show through here and in every reader of these properties.
    /// </summary>
    private List<FolderPermissionsColumn> _folderPermissionsColumns;
    private List<FilePermissionsColumn> _filePermissionsColumns;
    private List<SharePermissionsOption> _sharePermissionsColumns;
    private List<OwnerReportColumnOption> _ownerReportColumns;
    /// <summary>
    /// Kept as given, with no check for null, empty or invalid paths.
    /// </summary>
    private string _outputPath;
    private bool _includeFolderData;
    private bool _includeOwnerData;
    private bool _includeFilePermissionsData;
    private bool _includeSharePermissionsData;
    private bool _includeEventLogData;
    private bool _includeFilePermissionsDiffData;
    private bool _includeOverexposedFilePermissions;
    private bool _includeNestedMemberData;
    /// <summary>
    /// Chooses semicolons as the separator between CSV fields when true.
    /// </summary>
    private bool _separateCsvFieldsSemicolon;
    private bool _includeEmptyGroups;
    private bool _includeGroupSummaries;
    private bool _includeFolderStatsData;
    private bool _includeFileStatsData;
    private bool _includeShareStatsData;
    private bool _includePrincipalsReport;
    private bool _includePrincipalDetails;
    private bool _includeGroupMembers;
    private bool _includeMemberOf;
    private bool _includePrincipalStatistics;
    private bool _includePermissionsTableGroupMembers;
    private bool _includeSummarySheet;
    /// <summary>
    /// Not a constructor parameter; it stays null until it is set through the internal property, so
    /// readers must allow for null.
    /// </summary>
    private List<ReportSection> _nestedMemberColumns;

    /// <summary>
    /// The twenty-one booleans are positional and share one type, so two swapped arguments still
    /// compile and silently switch the wrong sections on or off. Each argument must follow the
    /// parameter order exactly; named arguments at call sites make that order visible. Lists and
    /// the path are stored as passed, including null.
    /// </summary>
    public PermissionsReportOptions(
        List<FolderPermissionsColumn> folderPermissionsColumns,
        List<FilePermissionsColumn> filePermissionsColumns,
        List<SharePermissionsOption> sharePermissionsColumns,
        List<OwnerReportColumnOption> ownerReportColumns,
        string outputPath,
        bool includeFolderData,
        bool includeOwnerData,
        bool includeFilePermissionsData,
        bool includeSharePermissionsData,
        bool includeEventLogData,
        bool includeFilePermissionsDiffData,
        bool includeOverexposedFilePermissions,
        bool includeNestedMemberData,
        bool separateCsvFieldsSemicolon,
        bool includeEmptyGroups,
        bool includeGroupSummaries,
        bool includeFolderStatsData,
        bool includeFileStatsData,
        bool includeShareStatsData,
        bool includePrincipalsReport,
        bool includePrincipalDetails,
        bool includeGroupMembers,
        bool includeMemberOf,
        bool includePrincipalStatistics,
        bool includePermissionsTableGroupMembers,
        bool includeSummarySheet)
    {
        _folderPermissionsColumns = folderPermissionsColumns;
        _filePermissionsColumns = filePermissionsColumns;
        _sharePermissionsColumns = sharePermissionsColumns;
        _ownerReportColumns = ownerReportColumns;
        _outputPath = outputPath;
        _includeFolderData = includeFolderData;
        _includeOwnerData = includeOwnerData;
        _includeFilePermissionsData = includeFilePermissionsData;
        _includeSharePermissionsData = includeSharePermissionsData;
        _includeEventLogData = includeEventLogData;
        _includeFilePermissionsDiffData = includeFilePermissionsDiffData;
        _includeOverexposedFilePermissions = includeOverexposedFilePermissions;
        _includeNestedMemberData = includeNestedMemberData;
        _separateCsvFieldsSemicolon = separateCsvFieldsSemicolon;
        _includeEmptyGroups = includeEmptyGroups;
        _includeGroupSummaries = includeGroupSummaries;
        _includeFolderStatsData = includeFolderStatsData;
        _includeFileStatsData = includeFileStatsData;
        _includeShareStatsData = includeShareStatsData;
        _includePrincipalsReport = includePrincipalsReport;
        _includePrincipalDetails = includePrincipalDetails;
        _includeGroupMembers = includeGroupMembers;
        _includeMemberOf = includeMemberOf;
        _includePrincipalStatistics = includePrincipalStatistics;
        _includePermissionsTableGroupMembers = includePermissionsTableGroupMembers;
        _includeSummarySheet = includeSummarySheet;
    }

    /// <summary>
    /// Each getter returns the stored list itself rather than a copy, so adding or removing columns
    /// through it changes these options directly. A setter replaces the reference without copying
    /// it, so later edits to the assigned list also appear here.
    /// </summary>
    public List<FolderPermissionsColumn> FolderPermissionsColumns { get => _folderPermissionsColumns; set => _folderPermissionsColumns = value; }
    public List<FilePermissionsColumn> FilePermissionsColumns { get => _filePermissionsColumns; set => _filePermissionsColumns = value; }
    public List<SharePermissionsOption> SharePermissionsColumns { get => _sharePermissionsColumns; set => _sharePermissionsColumns = value; }
    public List<OwnerReportColumnOption> OwnerReportColumns { get => _ownerReportColumns; set => _ownerReportColumns = value; }

    /// <summary>
    /// Returns the path exactly as last stored by the constructor or SetOutputPath, which may be
    /// null.
    /// </summary>
    public string GetOutputPath()
    {
        return _outputPath;
    }

    /// <summary>
    /// Overwrites the path without checking it; the value is used as given wherever the report is
    /// written.
    /// </summary>
    public void SetOutputPath(string value)
    {
        _outputPath = value;
    }
    /// <summary>
    /// These switches default to the constructor's arguments and can be flipped independently; no
    /// property enforces a dependency between related flags, for example between
    /// IncludePrincipalsReport and IncludePrincipalDetails.
    /// </summary>
    public bool IncludeFolderData { get => _includeFolderData; set => _includeFolderData = value; }
    public bool IncludeOwnerData { get => _includeOwnerData; set => _includeOwnerData = value; }
    public bool IncludeFilePermissionsData { get => _includeFilePermissionsData; set => _includeFilePermissionsData = value; }
    public bool IncludeSharePermissionsData { get => _includeSharePermissionsData; set => _includeSharePermissionsData = value; }
    public bool IncludeEventLogData { get => _includeEventLogData; set => _includeEventLogData = value; }
    public bool IncludeFilePermissionsDiffData { get => _includeFilePermissionsDiffData; set => _includeFilePermissionsDiffData = value; }
    public bool IncludeOverexposedFilePermissions { get => _includeOverexposedFilePermissions; set => _includeOverexposedFilePermissions = value; }
    public bool IncludeNestedMemberData { get => _includeNestedMemberData; set => _includeNestedMemberData = value; }
    public bool SeparateCsvFieldsSemicolon { get => _separateCsvFieldsSemicolon; set => _separateCsvFieldsSemicolon = value; }
    public bool IncludeEmptyGroups { get => _includeEmptyGroups; set => _includeEmptyGroups = value; }

    /// <summary>
    /// Exposed as a method pair rather than a property; it reads and writes the same field that the
    /// constructor's includeGroupSummaries argument sets.
    /// </summary>
    public bool GetIncludeGroupSummaries()
    {
        return _includeGroupSummaries;
    }

    public void SetIncludeGroupSummaries(bool value)
    {
        _includeGroupSummaries = value;
    }
    /// <summary>
    /// Independent statistics switches for folders, files and shares, each held in its own field.
    /// </summary>
    public bool IncludeFolderStatsData { get => _includeFolderStatsData; set => _includeFolderStatsData = value; }
    public bool IncludeFileStatsData { get => _includeFileStatsData; set => _includeFileStatsData = value; }
    public bool IncludeShareStatsData { get => _includeShareStatsData; set => _includeShareStatsData = value; }
    public bool IncludePrincipalsReport { get => _includePrincipalsReport; set => _includePrincipalsReport = value; }
    public bool IncludePrincipalDetails { get => _includePrincipalDetails; set => _includePrincipalDetails = value; }
    public bool IncludeGroupMembers { get => _includeGroupMembers; set => _includeGroupMembers = value; }
    public bool IncludeMemberOf { get => _includeMemberOf; set => _includeMemberOf = value; }
    public bool IncludePrincipalStatistics { get => _includePrincipalStatistics; set => _includePrincipalStatistics = value; }
    public bool IncludePermissionsTableGroupMembers { get => _includePermissionsTableGroupMembers; set => _includePermissionsTableGroupMembers = value; }
    /// <summary>
    /// Last of the switches set by the constructor; the includeSummarySheet argument is stored here
    /// unchanged.
    /// </summary>
    public bool IncludeSummarySheet { get => _includeSummarySheet; set => _includeSummarySheet = value; }

    /// <summary>
    /// Internal, so only code in the same assembly can assign these columns; until it does, the
    /// getter returns null.
    /// </summary>
    internal List<ReportSection> NestedMemberColumns { get => _nestedMemberColumns; set => _nestedMemberColumns = value; }
}
