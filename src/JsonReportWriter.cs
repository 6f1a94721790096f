/*
 * Exports a permissions report as JSON to the options' output path, either as one root object
 * holding named arrays or as newline-delimited JSON with one object per line. WriteSection opens
 * the file and a Utf8JsonWriter and stores both in fields that every section writer shares. It
 * then writes metadata, each enabled section in a fixed order, and finally the dashboard. Section
 * writers emit entries through StartObject/EndObject and StartArray/EndArray, which change
 * behaviour on the newline-delimited flag, so the same code yields either layout. Each loop
 * reports progress one item at a time and stops as soon as IsWriting returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text.Json;
using LinkDotNet.StringBuilder;
using PermissionsReporter.Core;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Settings;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.CoreStd.Utility;
using PermissionsReporter.Model;
using PermissionsReporter.Model.Columns;
using Views;

/// <summary>
/// Section writer whose state lives in fields that are assigned only inside WriteSection; the
/// helpers below dereference _writer and _stream, so calling them before WriteSection has run fails
/// on a null reference.
/// </summary>
public sealed class JsonReportWriter :
    ReportSectionBase
{
    /// <summary>
    /// Writer for the export in progress; assigned in WriteSection and used by every helper and
    /// section writer.
    /// </summary>
    private Utf8JsonWriter _writer;
    /// <summary>
    /// Receives the raw newline byte in newline-delimited mode, which is written only after _writer
    /// has been flushed so the bytes stay in order.
    /// </summary>
    private FileStream _stream;
    /// <summary>
    /// Objects written since the last flush in single-document mode; EndObject flushes and resets
    /// it when it reaches 256.
    /// </summary>
    private int _line;
    /// <summary>
    /// Selects newline-delimited output; set it through SetNewlineDelimited before WriteSection,
    /// because StartObject, EndObject and the array helpers read it on every call.
    /// </summary>
    private bool _jsonl;

    public JsonReportWriter()
    {
    }

    public bool IsNewlineDelimited() => _jsonl;
    public void SetNewlineDelimited(bool e) => _jsonl = e;

    /// <summary>
    /// Lowercases the extension first, so "out.JSONL" yields ".jsonl" and matches.
    /// </summary>
    public static bool IsJsonLinesExtension(string e) =>
        Path.GetExtension(e)
            .ToLowerInvariant() is @"." or @".jsonl";

    public override void WriteSection(PermissionsReportOptions e)
    {
        // Sets the progress total before anything is written; each section loop then adds one
        // completed unit per entry.
        GetExportState().SetTotalWork(CountExportItems(e, 1));

        // FileMode.Create truncates any existing file at the output path.
        var stream = new FileStream(e.GetOutputPath(), FileMode.Create);
        try
        {
            // Compression is requested on the fresh, still empty file handle only when the global
            // setting is on; the result of the Try call is not checked.
            if (GlobalSettings.Instance.EnableNtfsCompression)
            {
                NtfsHelper.TryEnableCompression(stream.SafeFileHandle);
            }

            // Without JsonWriterOptions the writer validates structure and writes compact output;
            // it buffers internally and passes bytes to the stream only on Flush or Dispose.
            var writer = new Utf8JsonWriter(stream);
            try
            {
                // The fields are assigned before any helper runs because StartObject, EndObject
                // and the section writers read them rather than locals; _line restarts at zero for
                // each export.
                _writer = writer;
                _stream = stream;
                _line = 0;

                // In single-document mode metadata is a named property of the root object; in
                // newline-delimited mode it becomes the first line through StartObject/EndObject.
                if (!IsNewlineDelimited())
                {
                    _writer.WriteStartObject();

                    _writer.WriteStartObject(@"Metadata");
                    WriteMetadata();
                    _writer.WriteEndObject();
                }
                else
                {
                    StartObject(@"Metadata");
                    WriteMetadata();
                    EndObject();
                }

                // Sections run in this fixed order, so the order of keys or lines in the output
                // follows it; each flag only adds or omits its own section.
                if (e.IncludeFolderData)
                {
                    WriteFolderData(e);
                }

                if (e.IncludeFilePermissionsData)
                {
                    WriteFilePermissionsData(e);
                }

                if (e.IncludeSharePermissionsData)
                {
                    WriteSharePermissionsData(e);
                }

                if (e.IncludeOwnerData)
                {
                    WriteOwnerReportData(e);
                }

                if (e.IncludePrincipalsReport)
                {
                    WritePrincipalsReport(e);
                }

                if (e.IncludeEventLogData)
                {
                    WriteEventLogReport();
                }

                // The dashboard is attempted regardless of the section flags; it returns early by
                // itself when there are no sections.
                WriteDashboardData(e);

                // When IsWriting reports true the method leaves before the root object's closing
                // brace and the explicit flush; the finally blocks still dispose the writer and
                // the stream.
                if (IsWriting())
                {
                    return;
                }

                // Write the closing braces for the report
                if (!_jsonl)
                {
                    _writer.WriteEndObject();
                }

                // Pushes the remaining buffered bytes to the file before disposal.
                _writer.Flush();
            }
            finally
            {
                // The writer is disposed before the stream, so anything it still buffers can reach
                // a stream that is still open.
                writer.Dispose();
            }
        }
        finally
        {
            stream.Dispose();
        }
    }

    #region Line writer helpers

    /// <summary>
    /// Opens an entry object. In single-document mode the object is unnamed because it sits inside
    /// the array opened by StartArray. In newline-delimited mode each line is a standalone object,
    /// so the name argument is written as a string property instead, under a key taken from the
    /// resource loader.
    /// </summary>
    private void StartObject(string name)
    {
        _writer.WriteStartObject();
        if (IsNewlineDelimited())
        {
            _writer.WriteString(ResourceStringLoader.GetString(401138060), name);
        }
    }

    private void EndObject()
    {
        _writer.WriteEndObject();

        if (IsNewlineDelimited())
        {
            // Clear and flush the writer before we write the line terminator
            _writer.Flush();
            // The newline goes straight to the stream, so the writer must be flushed first or its
            // buffered object would land after the terminator.
            _stream.WriteByte((byte)'\n');
            // Reset clears the writer's state so the next object can begin a new top-level value;
            // a validating writer would otherwise reject a second root value.
            _writer.Reset();
        }
        else
        {

            // Flushes every 256 entries to bound the writer's in-memory buffer. For example, the
            // 256th EndObject makes _line 256, so it flushes and zeroes the count, while calls 1
            // to 255 just return.
            if (++_line < 256)
            {
                return;
            }

            _writer.Flush();
            _line = 0;
        }
    }

    /// <summary>
    /// Arrays exist only in single-document mode; in newline-delimited mode entries are separate
    /// lines, so the named array and its closing bracket are omitted.
    /// </summary>
    private void StartArray(string name)
    {
        if (IsNewlineDelimited())
        {
            return;
        }

        _writer.WriteStartArray(name);
    }

    /// <summary>
    /// Mirrors StartArray, so each call must pair with one made under the same mode setting.
    /// </summary>
    private void EndArray()
    {
        if (IsNewlineDelimited())
        {
            return;
        }

        _writer.WriteEndArray();
    }

    #endregion Line writer helpers

    #region Report sections

    /// <summary>
    /// Writes fields into an object the caller has already opened, so it works for both the named
    /// root property and the first newline-delimited line.
    /// </summary>
    private void WriteMetadata()
    {
        // A fixed format version number, written as the first metadata field.
        _writer.WriteNumber(@"Version", 1);
        _writer.WriteString(@"Application", GlobalStrings.ApplicationName);
        _writer.WriteString(@"ApplicationVersion", typeof(JsonReportWriter).Assembly.GetName().Version?.ToString() ?? string.Empty);
        // Local time, which Utf8JsonWriter writes in ISO 8601 form.
        _writer.WriteString(@"Date", DateTime.Now);

        // When there is no domain SID, the null string is written as JSON null.
        _writer.WriteString(@"DomainSid", GetDataSource().GetDomainSid()?.Value);

        // Write include locations
        _writer.WriteStartArray(@"IncludeLocations");
        // Only folders with IsChecked set are listed; unchecked project folders do not appear.
        foreach (var includeLocation in Project.Instance.Folders.Where(e => e.IsChecked))
        {
            _writer.WriteStringValue(includeLocation.FolderPath);
        }

        _writer.WriteEndArray();

        // Write exclusions
        _writer.WriteStartArray(@"Exclusions");
        foreach (var exclusion in Project.Instance.Exclusions)
        {
            _writer.WriteStringValue(exclusion.ToString());
        }

        _writer.WriteEndArray();

        _writer.WriteBoolean(@"IncludeOtherDomainPrincipals", GetDataSource().IncludeOtherDomains());
        _writer.WriteBoolean(@"IncludeInheritedPermissionsTable", GetDataSource().IncludeInheritedPermissions());
        _writer.WriteBoolean(@"ExcludeExcludedPrincipals", GetDataSource().ExcludeExcludedPrincipals());
        _writer.WriteNumber(@"FolderCount", GetDataSource().GetFolderCount());
        _writer.WriteNumber(@"FileCount", GetDataSource().GetFileCount());
        _writer.WriteNumber(@"TotalFileSize", GetDataSource().GetTotalBytes());
        // Duration is written in milliseconds as a floating-point number.
        _writer.WriteNumber(@"Duration", GetDataSource().GetDuration().TotalMilliseconds);
    }

    /// <summary>
    /// Writes one entry per item from GetEntries, whose argument decides whether group members are
    /// included; each entry holds only the configured columns, in their configured order.
    /// </summary>
    private void WriteFolderData(PermissionsReportOptions exporter)
    {
        GetExportState().StartOperation(GetFolderPermissionsTitle());

        StartArray(@"FolderPermissions");

        foreach (var permissionsTable in GetEntries(exporter.IncludePermissionsTableGroupMembers))
        {
            // Checked before progress is counted, so the entry that sees IsWriting return true is
            // neither counted nor written.
            if (IsWriting())
            {
                break;
            }

            GetExportState().AddCompletedWork(1);

            StartObject(@"FolderPermissionEntry");

            foreach (var column in exporter.FolderPermissionsColumns)
            {
                WriteFolderPermissionsColumnValue(column.FolderPermissionsColumnOption, permissionsTable);
            }

            // Group-member entries get two extra flags after the columns; other entries carry
            // neither key, so a missing IsGroupMember means the entry is not a GroupNode.
            if (permissionsTable is GroupNode groupMember)
            {
                _writer.WriteBoolean(@"IsGroupMember", true);
                _writer.WriteBoolean(@"IsNestedMember", groupMember.IsNestedMember);
            }

            EndObject();
        }

        EndArray();
    }

    /// <summary>
    /// Maps one column choice to one or more JSON properties; enum values without a case throw
    /// InvalidEnumArgumentException, so any new column value needs a case here.
    /// </summary>
    private void WriteFolderPermissionsColumnValue(
        FolderPermissionsColumnEnum option, AccessEntry entry)
    {
        switch (option)
        {
            case FolderPermissionsColumnEnum.Path:
                _writer.WriteString(@"Path", entry.FullPath);
                break;

            case FolderPermissionsColumnEnum.AccountType:
                _writer.WriteString(@"AccountType", entry.Type.ToString());
                break;

            case FolderPermissionsColumnEnum.AccountName:
                _writer.WriteString(@"AccountName", entry.AccountName);
                break;

            case FolderPermissionsColumnEnum.Sid:
                _writer.WriteString(@"Sid", entry.SidString);
                break;

            case FolderPermissionsColumnEnum.HistoricalSid:
                // Null or empty strings become JSON null through the string overload.
                WriteNullableValue(@"HistoricalSid", entry.HistoricalSidString);
                break;

            case FolderPermissionsColumnEnum.ParentGroupName:
                WriteNullableValue(@"ParentGroupName", entry.ParentGroupName);
                break;

            case FolderPermissionsColumnEnum.AccessType:
                // Resolves to the bool? overload, so the value is written as "Allow", "Deny" or
                // null.
                WriteNullableValue(@"AccessType", entry.Allow);
                break;

            case FolderPermissionsColumnEnum.IsInherited:
                _writer.WriteBoolean(@"IsInherited", entry.IsInherited);
                break;

            // One column yields two keys: the owner name from the parent's owner principal, and
            // the owner SID.
            case FolderPermissionsColumnEnum.Owner:
                WriteNullableValue(@"OwnerName", entry.Parent.OwnerPrincipal?.AccountName);
                WriteNullableValue(@"OwnerSid", entry.OwnerSid);
                break;

            case FolderPermissionsColumnEnum.Modified:
                WriteNullableValueObj(@"Modified", entry.Modified);
                break;

            case FolderPermissionsColumnEnum.BasicPermissions:
                // Each basic permission is written as its ToString text inside an array.
                _writer.WriteStartArray(@"BasicPermissions");
                foreach (var ace in entry.GetBasicPermissions())
                {
                    _writer.WriteStringValue(ace.ToString());
                }

                _writer.WriteEndArray();
                break;

            case FolderPermissionsColumnEnum.AccessScope:
                _writer.WriteString(@"AccessScope", entry.GetApplyScope().ToString());
                // ContainerOnly is written only when true and is otherwise absent.
                if (entry.HasContainerScope())
                {
                    _writer.WriteBoolean(@"ContainerOnly", true);
                }

                break;

            case FolderPermissionsColumnEnum.AdvancedPermissions:
                // Rights appear both as enum text and as the integer mask, so readers can test
                // bits without parsing names.
                _writer.WriteString(@"AdvancedPermissions", entry.GetRights().ToString());
                _writer.WriteNumber(@"RightsMask", (int)entry.GetRights());
                break;

            case FolderPermissionsColumnEnum.DisplayName:
                _writer.WriteString(@"DisplayName", entry.DisplayName);
                break;

            case FolderPermissionsColumnEnum.Depth:
                _writer.WriteNumber(@"Depth", entry.Depth);
                break;

            case FolderPermissionsColumnEnum.AccountEnabled:
                // Principals that cannot report an enabled state get an explicit null rather than
                // a missing key.
                if (entry.GetPrincipal().SupportsEnabledState)
                {
                    _writer.WriteBoolean(@"AccountEnabled", entry.GetPrincipal().IsEnabled);
                }
                else
                {
                    _writer.WriteNull(@"AccountEnabled");
                }

                break;

            case FolderPermissionsColumnEnum.ScanState:
                _writer.WriteString(@"ScanState", entry.State.ToString());
                break;

            case FolderPermissionsColumnEnum.Risk:
                // Risk is computed here from the rights and the apply scope rather than read from
                // the entry.
                _writer.WriteString(@"Risk", PermissionMapper.GetRiskLevel(entry.GetRights(), entry.GetApplyScope()).ToString());
                break;

            case FolderPermissionsColumnEnum.FolderInherits:
                _writer.WriteBoolean(@"FolderInherits", entry.FolderInherits);
                break;

            case FolderPermissionsColumnEnum.FolderExplicitPermissions:
                _writer.WriteNumber(@"FolderExplicitPermissions", entry.FolderExplicitPermissionsCount);
                break;

            default:
                throw new InvalidEnumArgumentException();
        }
    }

    /// <summary>
    /// Lists file entries ordered by full path; diff and over-exposure arrays are nested inside an
    /// entry only when both the option and the entry's own flag are set.
    /// </summary>
    private void WriteFilePermissionsData(PermissionsReportOptions exporter)
    {
        GetExportState().StartOperation(GetFilePermissionsTitle());

        StartArray(@"FilePermissions");

        foreach (var file in GetDataSource().GetPrincipalEntries().OrderBy(_ => _.FullPath))
        {
            if (IsWriting())
            {
                break;
            }

            GetExportState().AddCompletedWork(1);

            StartObject(@"FilePermissionEntry");

            foreach (var column in exporter.FilePermissionsColumns)
            {
                WriteFilePermissionsColumnValue(column.FilePermissionsColumnOption, file);
            }

            // Nested arrays and objects use the writer directly, so they stay inside the current
            // entry in both modes.
            if (exporter.IncludeFilePermissionsDiffData && file.HasDiffPermissions)
            {
                _writer.WriteStartArray(@"Diffs");
                foreach (var diff in file.FilePermissionsDiffs)
                {
                    _writer.WriteStartObject();

                    _writer.WriteString(@"DiffInclusion", diff.InclusionDiffReason.ToString());
                    _writer.WriteString(@"AccountName", diff.AccountName);
                    WriteNullableValue(@"Sid", diff.SidString);
                    WriteNullableValue(@"AccessType", diff.Allow);
                    _writer.WriteBoolean(@"IsInherited", diff.IsInherited);
                    _writer.WriteString(@"Rights", diff.GetFileSystemRights().ToString());
                    _writer.WriteNumber(@"RightsMask", (int)diff.GetFileSystemRights());
                    _writer.WriteString(@"AccessScope", diff.GetApplyScope().ToString());

                    _writer.WriteEndObject();
                }

                _writer.WriteEndArray();
            }

            if (exporter.IncludeOverexposedFilePermissions && file.HasOverExposedEntries)
            {
                _writer.WriteStartArray(@"OverExposedEntries");

                foreach (var overExposedEntry in file.OverExposedEntries)
                {
                    _writer.WriteStartObject();

                    // PermissionItem may be null, in which case both the account name and the SID
                    // are written as null.
                    WriteNullableValue(@"AccountName", overExposedEntry.PermissionItem?.AccountName);
                    WriteNullableValue(@"Sid", overExposedEntry.PermissionItem?.SidString);
                    // Threshold and granted rights are each written twice: as text and as an int
                    // mask.
                    _writer.WriteString(@"Threshold", overExposedEntry.ConfiguredThreshold.ToString());
                    _writer.WriteNumber(@"ThresholdMask", (int)overExposedEntry.ConfiguredThreshold);
                    _writer.WriteString(@"GrantedPermissions", overExposedEntry.GrantedRights.ToString());
                    _writer.WriteNumber(@"GrantedPermissionMask", (int)overExposedEntry.GrantedRights);
                    WriteNullableValue(@"AccessType", overExposedEntry.Allow);
                    _writer.WriteString(@"AccessScope", overExposedEntry.Scope.ToString());
                    _writer.WriteBoolean(@"IsInherited", overExposedEntry.IsInherited);

                    _writer.WriteEndObject();
                }

                _writer.WriteEndArray();
            }

            EndObject();
        }

        EndArray();
    }

    /// <summary>
    /// Follows the same column mapping scheme as the folder variant; enum values without a case
    /// throw InvalidEnumArgumentException.
    /// </summary>
    private void WriteFilePermissionsColumnValue(
        FilePermissionsColumnEnum option, FileAccessNode t)
    {
        switch (option)
        {
            case FilePermissionsColumnEnum.Name:
                _writer.WriteString(@"Name", t.Name);
                break;

            case FilePermissionsColumnEnum.Modified:
                WriteNullableValueObj(@"Modified", t.Modified);
                break;

            case FilePermissionsColumnEnum.IsInherited:
                _writer.WriteBoolean(@"IsInherited", t.IsInherited);
                break;

            // Groups three flags into one nested object, with IsDirect written as the negation of
            // IsInherited.
            case FilePermissionsColumnEnum.Reason:
                _writer.WriteStartObject(@"Reason");
                _writer.WriteBoolean(@"IsDirect", !t.IsInherited);
                _writer.WriteBoolean(@"IsOverexposed", t.IsOverExposed);
                _writer.WriteBoolean(@"Diffs", t.HasDiffPermissions);
                _writer.WriteEndObject();
                break;

            case FilePermissionsColumnEnum.Owner:
                // Both owner keys become null when the entry has no Principal.
                WriteNullableValue(@"OwnerName", t.Principal?.AccountName);
                WriteNullableValue(@"OwnerSid", t.Principal?.SidString);
                break;

            case FilePermissionsColumnEnum.IsOverexposed:
                _writer.WriteBoolean(@"IsOverexposed", t.IsOverExposed);
                break;

            case FilePermissionsColumnEnum.Folder:
                _writer.WriteString(@"Folder", t.FolderPath);
                break;

            default:
                throw new InvalidEnumArgumentException();
        }
    }

    /// <summary>
    /// Share entries are written in the data source's enumeration order, without sorting.
    /// </summary>
    private void WriteSharePermissionsData(PermissionsReportOptions exporter)
    {
        GetExportState().StartOperation(GetSharesTitle());

        StartArray(@"SharePermissions");

        foreach (var share in GetDataSource().ShareSecurityEntries)
        {
            if (IsWriting())
            {
                break;
            }

            GetExportState().AddCompletedWork(1);

            StartObject(@"SharePermissionEntry");

            foreach (var column in exporter.SharePermissionsColumns)
            {
                WriteSharePermissionsColumnValue(column.SharePermissionsColumnOption, share);
            }

            EndObject();
        }

        EndArray();
    }

    private void WriteSharePermissionsColumnValue(
        SharePermissionsColumnEnum option, ShareSecurityEntry entry)
    {
        switch (option)
        {
            case SharePermissionsColumnEnum.Computer:
                _writer.WriteString(@"Computer", entry.Server);
                break;

            case SharePermissionsColumnEnum.Name:
                _writer.WriteString(@"Name", entry.Name);
                break;

            case SharePermissionsColumnEnum.Principal:
                _writer.WriteString(@"Principal", entry.Principal);
                break;

            case SharePermissionsColumnEnum.Rights:
                _writer.WriteString(@"Rights", entry.GetRightsEnum().ToString());
                _writer.WriteNumber(@"RightsMask", (int)entry.GetRightsEnum());
                break;

            case SharePermissionsColumnEnum.Access:
                // Allow is a plain bool here, so Access is always "Allow" or "Deny" and never
                // null.
                _writer.WriteString(@"Access", entry.Allow ? @"Allow" : @"Deny");
                break;

            case SharePermissionsColumnEnum.Owner:
                WriteNullableValue(@"OwnerName", entry.Owner);
                break;

            case SharePermissionsColumnEnum.Path:
                _writer.WriteString(@"Path", entry.FolderPath);
                break;

            case SharePermissionsColumnEnum.Sid:
                _writer.WriteString(@"Sid", entry.SidString);
                break;

            case SharePermissionsColumnEnum.AccountType:
                _writer.WriteString(@"AccountType", entry.GetAccountType().ToString());
                break;

            case SharePermissionsColumnEnum.Inheritance:
                _writer.WriteString(@"Inheritance", entry.GetInheritance().ToString());
                // The inheritance mask is cast to byte before writing, unlike the int casts used
                // for rights.
                _writer.WriteNumber(@"InheritanceMask", (byte)entry.GetInheritance());
                break;

            default:
                throw new InvalidEnumArgumentException();
        }
    }

    /// <summary>
    /// Owners are sorted by name; each entry gets its configured columns followed by a
    /// FileTypeStatistics array that lists extensions by total size, largest first.
    /// </summary>
    private void WriteOwnerReportData(PermissionsReportOptions exporter)
    {
        GetExportState().StartOperation(GetFileOwnersTitle());

        StartArray(@"OwnerReport");

        foreach (var ownerData in GetDataSource().GetOwnerData().OrderBy(_ => _.Name))
        {
            if (IsWriting())
            {
                break;
            }

            GetExportState().AddCompletedWork(1);

            // The name passed here serves only as a label in newline-delimited mode.
            StartObject(@"OwnerName");

            foreach (var column in exporter.OwnerReportColumns)
            {
                WriteOwnerReportColumnValue(column.OwnerReportColumnEnumOption, ownerData);
            }

            // Write owner file type stats
            _writer.WriteStartArray(@"FileTypeStatistics");
            foreach (var fileTypeData in ownerData.FileTypeList.Values.OrderByDescending(_ => _.Size))
            {
                _writer.WriteStartObject();
                WriteNullableValue(@"FileExtension", fileTypeData.Ext);
                _writer.WriteNumber(@"Size", fileTypeData.Size);
                _writer.WriteNumber(@"FileCount", fileTypeData.Count);
                _writer.WriteEndObject();
            }

            _writer.WriteEndArray();

            EndObject();
        }

        EndArray();
    }

    private void WriteOwnerReportColumnValue(
        OwnerReportColumnEnum option, OwnerData ownerData)
    {
        switch (option)
        {
            case OwnerReportColumnEnum.Name:
                _writer.WriteString(@"Name", ownerData.Name);
                break;

            case OwnerReportColumnEnum.Size:
                _writer.WriteNumber(@"Size", ownerData.Size);
                break;

            case OwnerReportColumnEnum.Count:
                _writer.WriteNumber(@"FileCount", ownerData.Count);
                break;

            case OwnerReportColumnEnum.FileTypes:
                _writer.WriteNumber(@"FileTypeCount", ownerData.FileTypeCount);
                break;

            case OwnerReportColumnEnum.DominantFileType:
                // With no file types, the dominant extension is written as null instead of
                // whatever DominantFileType holds.
                WriteNullableValue(@"DominantFileExtension",
                    ownerData.FileTypeCount == 0 ? null : ownerData.DominantFileType);
                break;

            case OwnerReportColumnEnum.Concentration:
                _writer.WriteNumber(@"DominantFileRatio", ownerData.DominantFileTypePercentage);
                break;

            default:
                throw new InvalidEnumArgumentException();
        }
    }

    /// <summary>
    /// Principals come from PrincipalCatalog in its enumeration order; the nested-member option
    /// shapes both the member count and the member list.
    /// </summary>
    private void WritePrincipalsReport(PermissionsReportOptions exporter)
    {
        GetExportState().StartOperation(GetPrincipalsTitle());

        StartArray(@"SecurityPrincipals");

        foreach (var principal in PrincipalCatalog.GetPrincipals())
        {
            if (IsWriting())
            {
                break;
            }

            // Progress is counted before the inclusion check, so skipped principals still advance
            // toward the progress total.
            GetExportState().AddCompletedWork(1);

            // If we are omitting group entries that have no members, only write the group if it has at least one member
            if (!PrincipalCatalog.ShouldInclude(principal, exporter.IncludeEmptyGroups))
            {
                continue;
            }

            StartObject(@"Principal");

            _writer.WriteString(@"AccountName", principal.AccountName);
            WriteNullableValue(@"DisplayName", principal.DisplayName);
            _writer.WriteString(@"Sid", principal.SidString);
            _writer.WriteString(@"AccountType", principal.Type.ToString());
            _writer.WriteBoolean(@"IsGroup", principal.IsGroup);
            WriteNullableValue(@"Domain", principal.NetBiosDomainName);
            WriteNullableValue(@"Computer", principal.Computer);
            // Passes IncludeNestedMemberData, the same flag given to GetMembers below.
            _writer.WriteNumber(@"DirectMemberCount", PrincipalCatalog.GetMemberCount(principal, exporter.IncludeNestedMemberData));
            _writer.WriteNumber(@"MemberOfCount", principal.MemberOfCount);

            // Details sit behind one option; AccountEnabled follows the same explicit-null rule as
            // the folder column.
            if (exporter.IncludePrincipalDetails)
            {
                if (principal.SupportsEnabledState)
                {
                    _writer.WriteBoolean(@"AccountEnabled", principal.IsEnabled);
                }
                else
                {
                    _writer.WriteNull(@"AccountEnabled");
                }

                WriteNullableValue(@"Description", principal.Description);
                WriteNullableValue(@"Department", principal.Department);
                WriteNullableValue(@"Title", principal.Title);
                WriteNullableValue(@"Manager", principal.Manager);
                WriteNullableValueObj(@"CreateTimestamp", principal.Created);
            }

            // The Members array is written only for groups, and only when requested.
            if (exporter.IncludeGroupMembers && principal.IsGroup)
            {
                _writer.WriteStartArray(@"Members");
                foreach (var member in PrincipalCatalog.GetMembers(principal, exporter.IncludeNestedMemberData))
                {
                    _writer.WriteStartObject();
                    _writer.WriteString(@"AccountName", member.AccountName);
                    WriteNullableValue(@"DisplayName", member.DisplayName);
                    _writer.WriteString(@"Sid", member.SidString);
                    _writer.WriteString(@"AccountType", member.Type.ToString());
                    _writer.WriteBoolean(@"IsNestedMember", member.IsNestedMember);
                    _writer.WriteEndObject();
                }

                _writer.WriteEndArray();
            }

            if (exporter.IncludeMemberOf && principal.HasMemberOf)
            {
                _writer.WriteStartArray(@"MemberOf");
                // MemberOf entries are sorted by account name before writing.
                foreach (var groupEntry in principal.MemberOf.OrderBy(_ => _.AccountName))
                {
                    _writer.WriteStartObject();
                    _writer.WriteString(@"AccountName", groupEntry.AccountName);
                    _writer.WriteString(@"Sid", groupEntry.SidString);
                    _writer.WriteEndObject();
                }

                _writer.WriteEndArray();
            }

            if (exporter.IncludePrincipalStatistics)
            {
                _writer.WriteStartArray(@"TopLevelFolderPermissions");
                // Each statistic's preset is written as AccessType text alongside its Count.
                foreach (var folderStats in PrincipalCatalog.GetStatistics(principal))
                {
                    _writer.WriteStartObject();
                    _writer.WriteString(@"AccessType", folderStats.GetPreset().ToString());
                    _writer.WriteNumber(@"FileCount", folderStats.Count);
                    _writer.WriteEndObject();
                }

                _writer.WriteEndArray();
            }

            EndObject();
        }

        EndArray();
    }

    /// <summary>
    /// Writes logger entries ordered by time; each entry carries its occurrence summary from
    /// WriteLogEntryOccurrences.
    /// </summary>
    private void WriteEventLogReport()
    {
        GetExportState().StartOperation(GetEventLogTitle());

        StartArray(@"EventLogEntries");

        foreach (var logEntry in Logger.Instance.LogEntries.OrderBy(_ => _.DateTime))
        {
            if (IsWriting())
            {
                break;
            }

            GetExportState().AddCompletedWork(1);

            StartObject(@"EventLogEntry");

            _writer.WriteString(@"DateTime", logEntry.DateTime);
            _writer.WriteString(@"Severity", logEntry.Severity.ToString());
            _writer.WriteString(@"Message", logEntry.Message);
            WriteNullableValue(@"Path", logEntry.RelatedPath);

            WriteLogEntryOccurrences(logEntry);

            EndObject();
        }

        EndArray();
    }

    private void WriteLogEntryOccurrences(LogEntry logEntry)
    {
        _writer.WriteString(@"RawMessage", logEntry.RawMessage);
        _writer.WriteNumber(@"Occurrences", logEntry.Occurrences);
        WriteNullableValueObj(@"LastDateTime", logEntry.LastDateTime);
        WriteNullableValue(@"LastRelatedPath", logEntry.LastRelatedPath);

        _writer.WriteStartArray(@"OccurrenceDates");
        // Occurrence details are fetched only for repeated entries; otherwise OccurrenceDates is
        // an empty array, so the key is present in every entry.
        if (logEntry.Occurrences > 1)
        {
            var c = 0;
            foreach (var occurrence in Logger.Instance.GetOccurrences(logEntry))
            {
                _writer.WriteStartObject();
                _writer.WriteString(@"DateTime", occurrence.Time);
                WriteNullableValue(@"Path", occurrence.Path);
                _writer.WriteEndObject();
                // Flushes after every 256 occurrences, for example after the 256th and the 512th.
                // One log entry may hold many occurrences inside a single object, which EndObject
                // cannot flush partway.
                if (++c % 256 == 0)
                {
                    _writer.Flush();
                }
            }
        }

        _writer.WriteEndArray();
    }

    private void WriteDashboardData(PermissionsReportOptions exporter)
    {
        // Collect section instances
        var sections = ReportSections.GetSections(exporter);

        // No sections, or IsWriting returning true, means no Dashboard array at all, not even an
        // empty one.
        if (sections.Count == 0 || IsWriting())
        {
            return;
        }

        StartArray(@"Dashboard");

        foreach (var section in sections)
        {
            if (IsWriting())
            {
                break;
            }

            // Each section becomes the current progress operation and counts as one unit of work.
            GetExportState().StartOperation(section.SectionName);
            GetExportState().AddCompletedWork(1);

            // In newline-delimited mode every section object carries the Dashboard label, the same
            // name as the array.
            StartObject(@"Dashboard");

            _writer.WriteString(@"SectionId", section.SectionId);
            _writer.WriteString(@"SectionName", section.SectionName);

            _writer.WriteStartArray(@"Tabs");
            foreach (var tab in section.GetDetailedMetrics())
            {
                _writer.WriteStartObject();

                _writer.WriteString(@"Title", tab.GetName());
                _writer.WriteStartArray(@"Metrics");

                foreach (var metric in tab.GetItems())
                {
                    _writer.WriteStartObject();
                    _writer.WriteString(@"Label", metric.Label);

                    // A metric takes one of three shapes. KeyValue writes its value as
                    // Description. Other kinds write a Chart object only when Details is not null.
                    // Otherwise only the Label is written.
                    if (metric.Type == VisualizationKind.KeyValue)
                    {
                        _writer.WriteString(@"Description", metric.Value);
                    }
                    else if (metric.Details != null)
                    {
                        _writer.WriteStartObject(@"Chart");

                        _writer.WriteStartArray(@"Labels");
                        // Labels come from GetValues and rows from GetGroups; each row is written
                        // as an array of strings.
                        foreach (var catLabel in metric.Details.GetValues())
                        {
                            _writer.WriteStringValue(catLabel);
                        }

                        _writer.WriteEndArray();

                        _writer.WriteStartArray(@"Data");
                        foreach (var dataRow in metric.Details.GetGroups())
                        {
                            _writer.WriteStartArray();
                            foreach (var token in dataRow)
                            {
                                _writer.WriteStringValue(token);
                            }

                            _writer.WriteEndArray();
                        }

                        _writer.WriteEndArray();

                        _writer.WriteEndObject();
                    }

                    _writer.WriteEndObject();
                }

                _writer.WriteEndArray();

                _writer.WriteEndObject();
            }

            _writer.WriteEndArray();

            EndObject();
        }

        EndArray();
    }

    #endregion Report sections

    #region Json value formatting utilities

    /// <summary>
    /// Treats empty strings like null, so "" is written as JSON null rather than an empty string.
    /// </summary>
    private void WriteNullableValue(string key, string obj)
    {
        if (string.IsNullOrEmpty(obj))
        {
            _writer.WriteNull(key);

            return;
        }

        _writer.WriteString(key, obj);
    }

    /// <summary>
    /// Writes the date in ISO 8601 form when present, and JSON null otherwise.
    /// </summary>
    private void WriteNullableValueObj(string key, DateTime? obj)
    {
        if (obj.HasValue)
        {
            _writer.WriteString(key, obj.Value);

            return;
        }

        _writer.WriteNull(key);
    }

    /// <summary>
    /// Maps true to "Allow" and false to "Deny", so any bool? passed here is written as access text
    /// rather than as a JSON boolean.
    /// </summary>
    private void WriteNullableValue(string key, bool? obj)
    {
        if (obj.HasValue)
        {
            _writer.WriteString(key, obj.Value ? @"Allow" : @"Deny");

            return;
        }

        _writer.WriteNull(key);
    }

    #endregion Json value formatting utilities
}
