/*
 * Serializes folder and file permission results into compact JSON in which every string is stored
 * once in a shared table and rows carry integer indexes into it. ExportFolderPermissionsJson fills
 * an ExportContext that deduplicates principals, access shapes and folders into row lists, then
 * writes a settings object, those lists and the string table. ExportFilePermissionsJson builds
 * per-file rows, each with optional nested diff and over-exposed rows, and writes them the same
 * way. Both exports poll the cancel delegate and stop gathering rows once it returns true, but
 * still write whatever was gathered, and they call the progress delegate once per access entry,
 * permission node or file.
 */
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;
using PermissionsReporter.Strings;
using Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text.Json;
using System.Runtime.CompilerServices;

public sealed class PermissionsExporter
{
    /// <summary>
    /// Defaults to never cancelling. The delegate is fetched through GetCancelCheck at each check,
    /// so replacing it with the setter during an export takes effect on the next item.
    /// </summary>
    private Func<bool> cancelCheck = () => false;
    /// <summary>
    /// Defaults to a no-op, so exports run without a progress listener.
    /// </summary>
    private Action progressTick = () => { };

    /// <summary>
    /// Cached enum values fix the column order of every diff row. The header array written later
    /// uses the same order, so cell positions in diff rows and header names line up.
    /// </summary>
    private static readonly FilePermissionsDiffColumnEnum[] DiffColumns = Enum.GetValues<FilePermissionsDiffColumnEnum>();
    /// <summary>
    /// Same role as DiffColumns, for the over-exposed rows and their header.
    /// </summary>
    private static readonly FileOverExposedColumnEnum[] OverExposedColumns = Enum.GetValues<FileOverExposedColumnEnum>();

    public Func<bool> GetCancelCheck() { return this.cancelCheck; }
    public void SetCancelCheck(Func<bool> value) { this.cancelCheck = value; }
    public Action GetProgressTick() { return this.progressTick; }
    public void SetProgressTick(Action value) { this.progressTick = value; }

    /// <summary>
    /// Reduces a rights and scope pair to one label by testing the classified flags in priority
    /// order: full control wins over modify or write, which wins over special, which wins over the
    /// read-style flags. A mask with none of these flags falls back to the same resource as
    /// special.
    /// </summary>
    internal static string GetAccessDescription(FileSystemRights rights, ApplyScope scope)
    {
        PermissionMapper.PermissionFlags flags = PermissionMapper.ClassifyRights(rights, scope);
        if (flags.IsFullControl)
            return ResourceStringLoader.GetString(401134313);
        if (flags.IsModify || flags.IsWrite)
            return ResourceStringLoader.GetString(401134291);
        if (flags.IsSpecial)
            return ResourceStringLoader.GetString(401134277);
        if (flags.IsListFolder || flags.IsRead || flags.IsReadAndExecute)
            return ResourceStringLoader.GetString(401134287);
        return ResourceStringLoader.GetString(401134277);
    }

    /// <summary>
    /// Maps a principal type to a resource string that is interned into the principal row, separate
    /// from the entry's own type text. Several group-like and deleted-account types share one
    /// resource, and any type not listed gets the default resource.
    /// </summary>
    private static string GetPrincipalTypeKey(SecurityPrincipalDetails.PrincipalType type)
    {
        switch (type)
        {
            case SecurityPrincipalDetails.PrincipalType.Group:
                return ResourceStringLoader.GetString(401134257);
            case SecurityPrincipalDetails.PrincipalType.User:
                return ResourceStringLoader.GetString(401134265);
            case SecurityPrincipalDetails.PrincipalType.WellKnown:
                return ResourceStringLoader.GetString(401134240);
            case SecurityPrincipalDetails.PrincipalType.UnknownAccount:
                return ResourceStringLoader.GetString(401134251);
            case SecurityPrincipalDetails.PrincipalType.LocalGroup:
                return ResourceStringLoader.GetString(401134227);
            case SecurityPrincipalDetails.PrincipalType.BuiltInLocalGroup:
            case SecurityPrincipalDetails.PrincipalType.DomainGroup:
            case SecurityPrincipalDetails.PrincipalType.WellKnownGroup:
            case SecurityPrincipalDetails.PrincipalType.DeletedAccount:
                return ResourceStringLoader.GetString(401134234);
            default:
                return ResourceStringLoader.GetString(401134220);
        }
    }

    /// <summary>
    /// Only Error, Canceled and Excluded have their own resources; every other state, including any
    /// added later, maps to the default.
    /// </summary>
    private static string GetNodeStateKey(FolderNode.NodeState state)
    {
        switch (state)
        {
            case FolderNode.NodeState.Error:
                return ResourceStringLoader.GetString(401133943);
            case FolderNode.NodeState.Canceled:
                return ResourceStringLoader.GetString(401133950);
            case FolderNode.NodeState.Excluded:
                return ResourceStringLoader.GetString(401133921);
            default:
                return ResourceStringLoader.GetString(401133928);
        }
    }

    /// <summary>
    /// Gives each folder column the key written next to its description in the header. A column
    /// with no case throws, and because this runs after the JSON object has been started, the
    /// stream is left holding a partial document.
    /// </summary>
    private static string GetColumnKey(FolderPermissionsColumnEnum column)
    {
        switch (column)
        {
            case FolderPermissionsColumnEnum.Path:
                return ResourceStringLoader.GetString(401134601);
            case FolderPermissionsColumnEnum.AccountType:
                return ResourceStringLoader.GetString(401133904);
            case FolderPermissionsColumnEnum.AccountName:
                return ResourceStringLoader.GetString(401135231);
            case FolderPermissionsColumnEnum.DisplayName:
                return ResourceStringLoader.GetString(401135209);
            case FolderPermissionsColumnEnum.Sid:
                return ResourceStringLoader.GetString(401135221);
            case FolderPermissionsColumnEnum.HistoricalSid:
                return ResourceStringLoader.GetString(401135249);
            case FolderPermissionsColumnEnum.ParentGroupName:
                return ResourceStringLoader.GetString(401133890);
            case FolderPermissionsColumnEnum.AccessType:
                return ResourceStringLoader.GetString(401133880);
            case FolderPermissionsColumnEnum.IsInherited:
                return ResourceStringLoader.GetString(401134389);
            case FolderPermissionsColumnEnum.Owner:
                return ResourceStringLoader.GetString(401134435);
            case FolderPermissionsColumnEnum.Depth:
                return ResourceStringLoader.GetString(401133867);
            case FolderPermissionsColumnEnum.Modified:
                return ResourceStringLoader.GetString(401134404);
            case FolderPermissionsColumnEnum.BasicPermissions:
                return ResourceStringLoader.GetString(401133855);
            case FolderPermissionsColumnEnum.AccessScope:
                return ResourceStringLoader.GetString(401134068);
            case FolderPermissionsColumnEnum.AdvancedPermissions:
                return ResourceStringLoader.GetString(401134054);
            case FolderPermissionsColumnEnum.AccountEnabled:
                return ResourceStringLoader.GetString(401134040);
            case FolderPermissionsColumnEnum.ScanState:
                return ResourceStringLoader.GetString(401134007);
            case FolderPermissionsColumnEnum.Risk:
                return ResourceStringLoader.GetString(401133991);
            case FolderPermissionsColumnEnum.FolderInherits:
                return ResourceStringLoader.GetString(401133992);
            case FolderPermissionsColumnEnum.FolderExplicitPermissions:
                return ResourceStringLoader.GetString(401133959);
            default:
                throw new InvalidEnumArgumentException();
        }
    }

    /// <summary>
    /// In flat view the folder tree is walked and rows are nested under folders, and the entries
    /// list is ignored. Otherwise each access entry becomes a flat five-integer row that points at
    /// folder, principal and access rows created on demand. firstSetting and secondSetting are only
    /// copied into the header as booleans.
    /// </summary>
    public void ExportFolderPermissionsJson(Stream stream, IEnumerable<FolderNode> folders, IEnumerable<AccessEntry> entries, IReadOnlyList<FolderPermissionsColumn> columns, bool flatView, bool firstSetting, bool secondSetting, bool expandGroupMembers)
    {
        ExportContext context = new ExportContext
        {
            FlatView = flatView,
            ExpandGroupMembers = expandGroupMembers,
            Exporter = this
        };

        List<int[]> entryRows = new List<int[]>();

        if (context.FlatView)
        {
            // Only folders with a visible permission node somewhere below them are exported,
            // sorted by full path so that the output order does not depend on the input order.
            foreach (FolderNode folder in folders.Where((FolderNode a) => a.AnyPermissionsNodesVisibleRecursive).OrderBy((FolderNode a) => a.FullPath))
            {
                if (this.GetCancelCheck()())
                {
                    break;
                }
                // A parent index of -1 marks a top-level folder row.
                context.AddFolderRows(folder, -1);
            }
        }
        else if (entries != null)
        {
            foreach (AccessEntry entry in entries)
            {
                if (this.GetCancelCheck()())
                {
                    break;
                }
                GetProgressTick()();
                // Bit 0 is set for inherited entries and bit 1 for allow entries, and a null Allow
                // counts as not allowed. For example, an inherited deny gives 1, an explicit allow
                // gives 2 and an inherited allow gives 3.
                int flags = (entry.IsInherited ? 1 : 0) | (entry.Allow.GetValueOrDefault() ? 2 : 0);
                // Folder and principal rows are created on first reference, so the order of these
                // lists follows the order of the entries.
                entryRows.Add(new int[5]
                {
                    context.GetFolderIndex(entry.Parent),
                    context.GetPrincipalIndex(entry),
                    context.GetAccessEntryIndex(entry),
                    flags,
                    context.Strings.Intern(entry.ParentGroupName)
                });
            }
        }

        // The writer is disposed in the finally block, which flushes anything still buffered even
        // when a column lookup throws partway through.
        Utf8JsonWriter writer = new Utf8JsonWriter(stream, default);
        try
        {
            writer.WriteStartObject();
            writer.WritePropertyName(ResourceStringLoader.GetString(401133671));
            writer.WriteStartObject();
            writer.WriteString(ResourceStringLoader.GetString(401133673), context.FlatView ? ResourceStringLoader.GetString(401133650) : ResourceStringLoader.GetString(401138529));
            writer.WriteBoolean(ResourceStringLoader.GetString(401133639), firstSetting);
            writer.WriteBoolean(ResourceStringLoader.GetString(401133643), secondSetting);
            writer.WriteBoolean(ResourceStringLoader.GetString(401133605), context.ExpandGroupMembers);
            // The constant 50 is written as is; nothing in this method reads it back.
            writer.WriteNumber(ResourceStringLoader.GetString(401133590), 50);
            // Column definitions are written only in entry mode, because flat view carries its
            // data in nested folder rows.
            if (!context.FlatView)
            {
                writer.WritePropertyName(ResourceStringLoader.GetString(401133575));
                writer.WriteStartArray();
                foreach (FolderPermissionsColumn column in columns)
                {
                    writer.WriteStartObject();
                    writer.WriteString(ResourceStringLoader.GetString(401133576), column.ColumnDescription);
                    writer.WriteString(ResourceStringLoader.GetString(401133808), GetColumnKey(column.FolderPermissionsColumnOption));
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
            WriteLocalizedStrings(writer);
            writer.WriteEndObject();
            // Lists are written after all rows have been built, so every index in the rows already
            // has a matching entry in the string table written last.
            WriteRowList(writer, ResourceStringLoader.GetString(401138168), context.PrincipalRows);
            WriteIntArrayList(writer, ResourceStringLoader.GetString(401134251), context.AccessRows);
            WriteRowList(writer, ResourceStringLoader.GetString(401133928), context.FolderRows);
            if (!context.FlatView)
            {
                WriteIntArrayList(writer, ResourceStringLoader.GetString(401140182), entryRows);
            }
            WriteStringTable(writer, context.Strings);
            writer.WriteEndObject();
        }
        finally
        {
            writer.Dispose();
        }
    }

    /// <summary>
    /// Each file row is a three-cell array: the interned column values, then either a list of diff
    /// rows or 0, then either a list of over-exposed rows or 0. A 0 stands for no nested rows,
    /// which keeps files without details small.
    /// </summary>
    public void ExportFilePermissionsJson(Stream stream, IEnumerable<FileAccessNode> files, IReadOnlyList<FilePermissionsColumn> columns, bool includeDiffs, bool includeOverExposed)
    {
        StringTable strings = new StringTable();
        List<object[]> fileRows = new List<object[]>();
        // Declared once and assigned by every switch branch before it is interned. A branch can
        // leave it null, and Intern stores null as the empty string.
        string? value;
        foreach (FileAccessNode file in files)
        {
            if (this.GetCancelCheck()())
            {
                break;
            }
            GetProgressTick()();
            // One string index per selected column, in the order of the columns list that is also
            // written to the header.
            int[] columnValues = new int[columns.Count];
            for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
            {
                FilePermissionsColumnEnum filePermissionsColumnEnum = columns[columnIndex].FilePermissionsColumnOption;
                switch (filePermissionsColumnEnum)
                {
                    case FilePermissionsColumnEnum.Name:
                        value = file.Name;
                        break;
                    case FilePermissionsColumnEnum.IsInherited:
                        value = YesNoFormatter.FormatYesNo(file.IsInherited);
                        break;
                    case FilePermissionsColumnEnum.IsOverexposed:
                        value = YesNoFormatter.FormatYesNo(file.IsOverExposed);
                        break;
                    case FilePermissionsColumnEnum.Owner:
                        value = file.Owner;
                        break;
                    case FilePermissionsColumnEnum.Modified:
                        DateTime? modified = file.Modified;
                        // A missing date stays null and ends up as the empty-string index. A
                        // present date is formatted with a format string taken from resources.
                        value = ((!modified.HasValue) ? null : modified.GetValueOrDefault().ToString(ResourceStringLoader.GetString(401138468)));
                        break;
                    case FilePermissionsColumnEnum.Reason:
                        value = file.ReasonString;
                        break;
                    case FilePermissionsColumnEnum.Folder:
                        value = file.FolderPath;
                        break;
                    default:
                        // A column option with no case aborts the export before anything is
                        // written to the stream.
                        throw new InvalidEnumArgumentException();
                }
                columnValues[columnIndex] = strings.Intern(value);
            }

            // Boxed as object because WriteRowList decides how to write each cell by its runtime
            // type: an int, an int array or a list of int arrays.
            object diffRowsValue = 0;
            if (includeDiffs && file.HasDiffPermissions && file.FilePermissionsDiffs != null)
            {
                List<int[]> diffRows = new List<int[]>();
                for (int diffIndex = 0; diffIndex < file.FilePermissionsDiffs.Count; diffIndex++)
                {
                    PermissionDifference difference = file.FilePermissionsDiffs[diffIndex];
                    int[] diffValues = new int[DiffColumns.Length];
                    for (int diffColumnIndex = 0; diffColumnIndex < DiffColumns.Length; diffColumnIndex++)
                    {
                        switch (DiffColumns[diffColumnIndex])
                        {
                            case FilePermissionsDiffColumnEnum.Difference:
                                value = difference.ReasonString;
                                break;
                            case FilePermissionsDiffColumnEnum.Account:
                                value = difference.AccountName;
                                break;
                            case FilePermissionsDiffColumnEnum.Type:
                                value = difference.AllowDenyString;
                                break;
                            case FilePermissionsDiffColumnEnum.Inherited:
                                value = YesNoFormatter.FormatYesNo(difference.IsInherited);
                                break;
                            case FilePermissionsDiffColumnEnum.Access:
                                value = difference.BasicPermissionDescription;
                                break;
                            case FilePermissionsDiffColumnEnum.Scope:
                                value = difference.ScopeString;
                                break;
                            default:
                                throw new InvalidEnumArgumentException();
                        }
                        diffValues[diffColumnIndex] = strings.Intern(value);
                    }
                    diffRows.Add(diffValues);
                }
                // A file whose diff list exists but is empty still gets 0 rather than an empty
                // array.
                if (diffRows.Count > 0)
                {
                    diffRowsValue = diffRows;
                }
            }

            object overExposedRowsValue = 0;
            if (includeOverExposed && file.HasOverExposedEntries && file.OverExposedEntries != null)
            {
                List<int[]> overExposedRows = new List<int[]>();
                for (int entryIndex = 0; entryIndex < file.OverExposedEntries.Count; entryIndex++)
                {
                    FileOverExposedEntry overExposedEntry = file.OverExposedEntries[entryIndex];
                    int[] overExposedValues = new int[OverExposedColumns.Length];
                    for (int overExposedColumnIndex = 0; overExposedColumnIndex < OverExposedColumns.Length; overExposedColumnIndex++)
                    {
                        switch (OverExposedColumns[overExposedColumnIndex])
                        {
                            case FileOverExposedColumnEnum.Account:
                                value = overExposedEntry.AccountName;
                                break;
                            case FileOverExposedColumnEnum.Threshold:
                                value = overExposedEntry.ThresholdDescription;
                                break;
                            case FileOverExposedColumnEnum.GrantedAccess:
                                value = overExposedEntry.BasicPermissionDescription;
                                break;
                            case FileOverExposedColumnEnum.Type:
                                value = overExposedEntry.AllowDenyString;
                                break;
                            case FileOverExposedColumnEnum.Scope:
                                value = overExposedEntry.ScopeString;
                                break;
                            case FileOverExposedColumnEnum.Inherited:
                                value = YesNoFormatter.FormatYesNo(overExposedEntry.IsInherited);
                                break;
                            default:
                                throw new InvalidEnumArgumentException();
                        }
                        overExposedValues[overExposedColumnIndex] = strings.Intern(value);
                    }
                    overExposedRows.Add(overExposedValues);
                }
                // Same rule as for diffs: an empty list is written as 0.
                if (overExposedRows.Count > 0)
                {
                    overExposedRowsValue = overExposedRows;
                }
            }
            fileRows.Add(new object[] { columnValues, diffRowsValue, overExposedRowsValue });
        }
        // Unlike the folder export, every row is built before the writer is created, so a column
        // error earlier cannot leave a partial document.
        Utf8JsonWriter writer = new Utf8JsonWriter(stream, default);
        try
        {
            writer.WriteStartObject();
            writer.WritePropertyName(ResourceStringLoader.GetString(401133671));
            writer.WriteStartObject();
            writer.WriteNumber(ResourceStringLoader.GetString(401133590), 50);
            writer.WritePropertyName(ResourceStringLoader.GetString(401133575));
            writer.WriteStartArray();
            foreach (FilePermissionsColumn column in columns)
            {
                // File columns are written as plain description strings, without the per-column
                // key that folder columns carry.
                writer.WriteStringValue(column.ColumnDescription);
            }
            writer.WriteEndArray();
            WriteStringArray(writer, ResourceStringLoader.GetString(401133816), DiffColumns.Select((FilePermissionsDiffColumnEnum diffColumn) => EnumHelper.GetEnumDescription(diffColumn)));
            WriteStringArray(writer, ResourceStringLoader.GetString(401133801), OverExposedColumns.Select((FileOverExposedColumnEnum overExposedColumn) => EnumHelper.GetEnumDescription(overExposedColumn)));
            WriteLocalizedStrings(writer);
            writer.WriteEndObject();
            WriteRowList(writer, ResourceStringLoader.GetString(401133790), fileRows);
            WriteStringTable(writer, strings);
            writer.WriteEndObject();
        }
        finally
        {
            writer.Dispose();
        }
    }

    /// <summary>
    /// Embeds UI labels in the header so the reading side can show them without its own resources.
    /// Each key comes from resources and each value from the string classes.
    /// </summary>
    private static void WriteLocalizedStrings(Utf8JsonWriter writer)
    {
        writer.WritePropertyName(ResourceStringLoader.GetString(401133762));
        writer.WriteStartObject();
        writer.WriteString(ResourceStringLoader.GetString(401133745), ExportStrings.TreeFilterPlaceholder);
        writer.WriteString(ResourceStringLoader.GetString(401133732), ExportStrings.NoMatchesLabel);
        writer.WriteString(ResourceStringLoader.GetString(401133716), ExportStrings.TooManyMatchesLabel);
        writer.WriteString(ResourceStringLoader.GetString(401133722), ExportStrings.CollapseAllLabel);
        writer.WriteString(ResourceStringLoader.GetString(401137524), CommonStrings.Previous);
        writer.WriteString(ResourceStringLoader.GetString(401137529), CommonStrings.Next);
        writer.WriteString(ResourceStringLoader.GetString(401137506), ExportStrings.PageOfFormat);
        writer.WriteString(ResourceStringLoader.GetString(401137489), CommonStrings.NoItemsText);
        writer.WriteString(ResourceStringLoader.GetString(401137479), CommonStrings.Yes);
        writer.WriteString(ResourceStringLoader.GetString(401137481), CommonStrings.No);
        writer.WriteEndObject();
    }

    private static void WriteStringArray(Utf8JsonWriter writer, string propertyName, IEnumerable<string> values)
    {
        writer.WritePropertyName(propertyName);
        writer.WriteStartArray();
        foreach (string value in values)
        {
            writer.WriteStringValue(value);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Writes one row of integers as a JSON array, with no flush check of its own. Callers flush
    /// after whole rows.
    /// </summary>
    private static void WriteIntArray(Utf8JsonWriter writer, int[] values)
    {
        writer.WriteStartArray();
        for (int index = 0; index < values.Length; index++)
        {
            writer.WriteNumberValue(values[index]);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Writes buffered bytes to the stream once at least 65536 bytes are pending, so memory use
    /// stays bounded on large exports. Smaller amounts stay buffered until the next check or until
    /// the writer is disposed.
    /// </summary>
    private static void FlushIfNeeded(Utf8JsonWriter writer)
    {
        if (writer.BytesPending >= 65536)
        {
            writer.Flush();
        }
    }

    /// <summary>
    /// Checks for a flush after each row, not after each number.
    /// </summary>
    private static void WriteIntArrayList(Utf8JsonWriter writer, string propertyName, List<int[]> rows)
    {
        writer.WritePropertyName(propertyName);
        writer.WriteStartArray();
        foreach (int[] row in rows)
        {
            WriteIntArray(writer, row);
            FlushIfNeeded(writer);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Rows mix scalar cells with nested arrays. Ints become numbers, an int array becomes one
    /// array, and a list of int arrays becomes an array of arrays. Any other cell type throws, so
    /// new row shapes need a branch here. Nested lists are flushed only after the whole outer row.
    /// </summary>
    private static void WriteRowList(Utf8JsonWriter writer, string propertyName, List<object[]> rows)
    {
        writer.WritePropertyName(propertyName);
        writer.WriteStartArray();
        foreach (object[] row in rows)
        {
            writer.WriteStartArray();
            foreach (object cell in row)
            {
                if (cell is int number)
                {
                    writer.WriteNumberValue(number);
                    continue;
                }
                if (cell is int[] array)
                {
                    WriteIntArray(writer, array);
                    continue;
                }
                if (cell is List<int[]> list)
                {
                    writer.WriteStartArray();
                    foreach (int[] item in list)
                    {
                        WriteIntArray(writer, item);
                    }
                    writer.WriteEndArray();
                    continue;
                }
                throw new InvalidOperationException(ResourceStringLoader.GetString(401137456));
            }
            writer.WriteEndArray();
            FlushIfNeeded(writer);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Written last so that every index interned while building and writing rows is present.
    /// Position i in this array is the string for index i.
    /// </summary>
    private static void WriteStringTable(Utf8JsonWriter writer, StringTable strings)
    {
        writer.WritePropertyName(ResourceStringLoader.GetString(401137438));
        writer.WriteStartArray();
        foreach (string item in strings.Items)
        {
            writer.WriteStringValue(item);
            FlushIfNeeded(writer);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Per-export state for the folder export. Principals, access shapes and folders each get a
    /// dictionary from object to row index and a list of rows. Row indexes are list positions at
    /// the time of insertion, so rows must never be removed or reordered once added.
    /// </summary>
    private sealed class ExportContext
    {
        public bool FlatView;

        public bool ExpandGroupMembers;

        /// <summary>
        /// Keyed by reference, so two distinct principal objects with equal contents get separate
        /// rows.
        /// </summary>
        public Dictionary<SecurityPrincipalDetails, int> PrincipalIndex = new Dictionary<SecurityPrincipalDetails, int>(ReferenceEqualityComparer.Instance);

        public List<object[]> PrincipalRows = new List<object[]>();

        /// <summary>
        /// Keyed by the permission shape rather than by the entry object, so many entries with the
        /// same rights, scope, inheritance and allow value share one access row.
        /// </summary>
        public Dictionary<(FileSystemRights, ApplyScope, bool, bool?), int> AccessEntryIndex = new Dictionary<(FileSystemRights, ApplyScope, bool, bool?), int>();

        public List<int[]> AccessRows = new List<int[]>();

        public StringTable Strings = new StringTable();

        public List<object[]> FolderRows = new List<object[]>();

        public PermissionsExporter Exporter = null!;

        /// <summary>
        /// Reference-keyed cache for GetFolderIndex, so each folder object gets exactly one row in
        /// entry mode.
        /// </summary>
        public Dictionary<FolderNode, int> FolderIndex = new Dictionary<FolderNode, int>(ReferenceEqualityComparer.Instance);

        public int GetAccessEntryIndex(AccessEntry e)
        {
            // Tuple value equality covers all permission shape
            (FileSystemRights, ApplyScope, bool, bool?) key = (e.GetRights(), e.GetApplyScope(), e.IsInherited, e.Allow);
            // On a hit, the texts stored for the first entry with this key are reused. A later
            // entry whose description strings differ but whose key matches gets the first entry's
            // text.
            if (AccessEntryIndex.TryGetValue(key, out int value))
            {
                return value;
            }
            // The new index is the list count taken before the Add, so it equals the position of
            // the row being added.
            value = AccessRows.Count;
            AccessRows.Add(new int[6]
            {
                    Strings.Intern(e.BasicPermissionDescription),
                    Strings.Intern(PermissionsExporter.GetAccessDescription(e.GetRights(), e.GetApplyScope())),
                    Strings.Intern(e.ScopeString),
                    Strings.Intern(e.AdvancedPermissionsDescription),
                    Strings.Intern(e.RiskString),
                    Strings.Intern(e.AllowDenyString)
            });
            AccessEntryIndex[key] = value;
            return value;
        }

        /// <summary>
        /// Builds a ten-cell principal row: seven string indexes, is-group and has-members flags,
        /// and a final cell for group members that stays 0 unless members are expanded.
        /// </summary>
        public int GetPrincipalIndex(AccessEntry e)
        {
            SecurityPrincipalDetails securityPrincipalDetails = e.GetPrincipal();
            if (PrincipalIndex.TryGetValue(securityPrincipalDetails, out int value))
            {
                return value;
            }
            value = PrincipalRows.Count;
            // The index is recorded before members are expanded, so a member that refers back to
            // this principal reuses this row instead of recursing.
            PrincipalIndex[securityPrincipalDetails] = value;
            object[] row = new object[10]
            {
                Strings.Intern(e.DisplayName),
                Strings.Intern(e.AccountName),
                Strings.Intern(PermissionsExporter.GetPrincipalTypeKey(securityPrincipalDetails.Type)),
                Strings.Intern(e.TypeString),
                Strings.Intern(e.SidString),
                Strings.Intern(e.HistoricalSidString),
                Strings.Intern(e.GetEnabledText()),
                securityPrincipalDetails.IsGroup ? 1 : 0,
                securityPrincipalDetails.HasGroupMembers ? 1 : 0,
                0
            };
            PrincipalRows.Add(row);
            // Members are expanded only in flat view with ExpandGroupMembers set. Members are
            // sorted by display name and get rows appended after their group, and the last cell
            // becomes the array of their indexes. ToArray runs the lambda immediately, so those
            // rows exist before the method returns.
            if (FlatView & ExpandGroupMembers && securityPrincipalDetails.HasGroupMembers)
            {
                row[9] = securityPrincipalDetails.GroupMembers.OrderBy((SecurityPrincipalDetails m) => m.DisplayName).Select(delegate (SecurityPrincipalDetails m)
                {
                    int memberIndex;
                    if (PrincipalIndex.TryGetValue(m, out memberIndex))
                    {
                        return memberIndex;
                    }
                    memberIndex = PrincipalRows.Count;
                    PrincipalIndex[m] = memberIndex;
                    // Member rows carry no historical SID or enabled text, and their own last cell
                    // stays 0, so expansion goes only one level deep.
                    PrincipalRows.Add(new object[10]
                    {
                        Strings.Intern(m.DisplayName),
                        Strings.Intern(m.AccountName),
                        Strings.Intern(PermissionsExporter.GetPrincipalTypeKey(m.Type)),
                        Strings.Intern(EnumHelper.GetEnumDescription(m.Type)),
                        Strings.Intern(m.SidString),
                        Strings.Intern(string.Empty),
                        Strings.Intern(string.Empty),
                        m.IsGroup ? 1 : 0,
                        m.HasGroupMembers ? 1 : 0,
                        0
                    });
                    return memberIndex;
                }).ToArray();
            }
            return value;
        }

        /// <summary>
        /// Flat-view row for one folder, holding nine cells. The second cell is the parent's row
        /// index and the last holds the folder's visible permission nodes as three-integer rows of
        /// principal index, access index and flags. Child folders are added after the parent's own
        /// nodes, recursively, each pointing at this folder's row.
        /// </summary>
        public void AddFolderRows(FolderNode e, int parentIndex)
        {
            // Captured before the Add, so it is this folder's own row index and is passed to the
            // children as their parent.
            int count = FolderRows.Count;
            object[] row = new object[9]
            {
                Strings.Intern(e.Name),
                parentIndex,
                Strings.Intern(PermissionsExporter.GetNodeStateKey(e.State)),
                e.IsInherited ? 1 : 0,
                0,
                0,
                0,
                0,
                0
            };
            FolderRows.Add(row);
            if (e.HasPermissionsNodes)
            {
                List<int[]> nodeTriples = new List<int[]>();
                foreach (PermissionsNode node in e.PermissionsNodes.Where((PermissionsNode a) => a.IsNodeVisible).OrderBy((PermissionsNode a) => a.DisplayName))
                {
                    if (Exporter.GetCancelCheck()())
                    {
                        break;
                    }
                    Exporter.GetProgressTick()();
                    // Flags use the same bit layout as in entry mode: 1 means inherited and 2
                    // means allow.
                    int value = (node.IsInherited ? 1 : 0) | (node.Allow.GetValueOrDefault() ? 2 : 0);
                    nodeTriples.Add(new int[3]
                    {
                        GetPrincipalIndex(node),
                        GetAccessEntryIndex(node),
                        value
                    });
                }
                // A folder with no visible nodes, or one cancelled before its first node, keeps 0
                // in its last cell.
                if (nodeTriples.Count > 0)
                {
                    row[8] = nodeTriples;
                }
            }
            if (!e.HasFolderNodes)
            {
                return;
            }
            foreach (FolderNode child in e.ChildFolderNodes.Where((FolderNode a) => a.AnyPermissionsNodesVisibleRecursive).OrderBy((FolderNode a) => a.FullPath))
            {
                if (Exporter.GetCancelCheck()())
                {
                    break;
                }
                AddFolderRows(child, count);
            }
        }

        /// <summary>
        /// Entry-mode folder row with ten cells. Parents are resolved first by recursion up the
        /// Parent chain, so a parent row always comes before its children. Recursion depth grows
        /// with the depth of the folder tree.
        /// </summary>
        public int GetFolderIndex(FolderNode e)
        {
            if (FolderIndex.TryGetValue(e, out int idx)) return idx;
            FolderNode parent = e.Parent;
            int parentRowIndex = ((parent != null) ? GetFolderIndex(parent) : (-1));
            string pathSegment;
            // The name is stored relative to the parent when the parent's path is an ordinal
            // prefix of this path. For example, parent C:\Data and child C:\Data\Sub give the
            // segment \Sub. Otherwise the full path is kept and the row is treated as top-level
            // with parent -1.
            if (parentRowIndex >= 0 && e.FullPath.StartsWith(parent.FullPath, StringComparison.Ordinal))
            {
                pathSegment = e.FullPath.Substring(parent.FullPath.Length);
            }
            else
            {
                parentRowIndex = -1;
                pathSegment = e.FullPath;
            }
            int rowIndex = FolderRows.Count;
            FolderRows.Add(new object[10]
            {
                Strings.Intern(pathSegment),
                parentRowIndex,
                Strings.Intern(PermissionsExporter.GetNodeStateKey(e.State)),
                e.IsInherited ? 1 : 0,
                Strings.Intern(e.Owner),
                Strings.Intern((e.Modified != null) ? e.Modified.GetValueOrDefault().ToString(ResourceStringLoader.GetString(401138468)) : null),
                e.Depth,
                Strings.Intern(EnumHelper.GetEnumDescription(e.State)),
                0,
                e.ExplicitPermissionsCount
            });
            // Cached only after the row is added, so the recorded index matches the row's position
            // in FolderRows.
            FolderIndex[e] = rowIndex;
            return rowIndex;
        }
    }

    /// <summary>
    /// Assigns dense indexes from 0 in first-seen order, using ordinal comparison. For example,
    /// Intern("a") gives 0, Intern(null) gives 1, Intern("") gives 1 again and Intern("a") gives 0.
    /// The Items list is what gets written as the string table.
    /// </summary>
    private sealed class StringTable
    {
        private readonly Dictionary<string, int> indexByValue = new Dictionary<string, int>(StringComparer.Ordinal);

        private readonly List<string> items = new List<string>();

        public List<string> Items => items;

        public int Intern(string? e)
        {
            // Null is stored as the empty string, so null and "" share one index and readers
            // cannot tell them apart.
            if (e == null)
            {
                e = string.Empty;
            }
            if (indexByValue.TryGetValue(e, out var value))
            {
                return value;
            }
            value = Items.Count;
            Items.Add(e);
            indexByValue[e] = value;
            return value;
        }
    }
}
