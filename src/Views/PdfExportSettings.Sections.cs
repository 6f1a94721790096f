/*
 * Writes the body of each report section into a QuestPDF column: a heading that is also a link
 * anchor, then tables whose column widths are measured before any row is laid out. Folder and file
 * permission tables are added as RowsPerSlice-row lazy items, while the owner, principal and
 * statistics sections write one block per item and stop early once Owner.IsWriting() returns true.
 * The owner and principal loops add one unit of completed work per item to the shared export
 * state. Principal composition also stores the member and member-of widths on the owner before the
 * detail blocks are rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;
using PermissionsReporter.Strings;
using QuestPDF.Fluent;
using QuestPDF.Helpers;

namespace Views;

/// <summary>
/// The section bodies of the PDF report: each section writes its title as the link target of the
/// contents list and then its tables, built from the table helpers of the main part. Long tables
/// are cut into slices that are laid out lazily, one page-sized slice at a time.
/// </summary>
public sealed partial class PdfExportSettings
{
    /// <summary>Rows per lazily composed table slice.</summary>
    private const int RowsPerSlice = 50;

    /// <summary>
    /// The heading text is also a section anchor named sectionName. Every caller except
    /// SectionContext passes the title as the name, so the heading and its anchor share one string;
    /// the empty PaddingVertical item adds a gap below the heading.
    /// </summary>
    private static void RenderSectionTitle(ColumnDescriptor cd, string title, string sectionName)
    {
        _ = cd.Item().Section(sectionName).Text(title).FontSize(15).Bold().FontColor(ReportMutedColor);
        _ = cd.Item().PaddingVertical(5);
    }

    /// <summary>
    /// Used by the owner and principal sections in place of a table when their list is empty.
    /// </summary>
    private static void RenderNoItems(ColumnDescriptor cd)
    {
        _ = cd.Item().Padding(10).Text(CommonStrings.NoItemsText).Italic();
    }

    /// <summary>
    /// Converts rows of nullable cells into the read-only string rows that ComputeColumnWidths
    /// takes, copying each row into a new array with null cells as empty strings; for example {"a",
    /// null} becomes ["a", ""].
    /// </summary>
    private static IEnumerable<IReadOnlyList<string>> AsTextRows(IEnumerable<string?[]> rows)
    {
        return rows.Select(static row => (IReadOnlyList<string>)row.Select(static v => v ?? string.Empty).ToArray());
    }

    /// <summary>
    /// One row per logger entry, in log order: date, severity, message and related path. The date
    /// is formatted with a format string loaded from resources.
    /// </summary>
    private void RenderEventLogColumn(ColumnDescriptor cd)
    {
        RenderSectionTitle(cd, GetEventLogTitle(), GetEventLogTitle());

        // Materialized once, so the same rows are both measured for widths and shown in the table.
        var rows = Logger.Instance.LogEntries
            .Select(static e => new[]
            {
                e.DateTime.ToString(ResourceStringLoader.GetString(401138468)),
                e.SeverityString,
                e.Message,
                e.RelatedPath
            })
            .ToList();
        var table = new StringRowsTable
        {
            Headers = [ExportStrings.EventLogDateHeader, ExportStrings.EventLogSeverityHeader, ExportStrings.EventLogMessageHeader, ExportStrings.EventLogPathHeader],
            Rows = rows,
            Owner = this
        };
        // Widths come from the headers and the rows returned by SampleRows, not from a separate
        // pass over every row.
        table.Widths = ComputeColumnWidths(table.Headers, AsTextRows(SampleRows(rows)), 2);
        // The event log is written as a single table, with no slicing and no separate empty case.
        cd.Item().Table(table.Compose);
    }

    private sealed partial class FolderPermissionsContext
    {
        /// <summary>
        /// Entries include group members when IncludePermissionsTableGroupMembers is set. The list
        /// is materialized so that the count, the width sample and every slice index the same data.
        /// </summary>
        internal void Compose(ColumnDescriptor cd)
        {
            RenderSectionTitle(cd, GetFolderPermissionsTitle(), GetFolderPermissionsTitle());

            var table = new FolderPermissionsTable
            {
                Columns = Options.FolderPermissionsColumns,
                Entries = Owner.GetEntries(Options.IncludePermissionsTableGroupMembers).ToList(),
                Context = this
            };
            // Widths are computed before the empty check, so ComposeEmpty and every slice use the
            // same table object with its widths already set.
            table.Widths = Owner.ComputeColumnWidths(table.Columns.Select(static c => c.ColumnDescription).ToList(),
                AsTextRows(SampleRows(table.Entries).Select(table.GetRow)), 2);

            // With no entries the slice loop would add nothing, so one ComposeEmpty table is
            // written instead.
            if (table.Entries.Count == 0)
            {
                cd.Item().Table(table.ComposeEmpty);
                return;
            }

            // With 120 entries this adds slices at 0, 50 and 100 holding 50, 50 and 20 rows;
            // Math.Min keeps the last slice inside the list.
            for (int start = 0; start < table.Entries.Count; start += RowsPerSlice)
            {
                var slice = new FolderPermissionsSectionTable { Start = start, Count = Math.Min(RowsPerSlice, table.Entries.Count - start), Table = table };
                cd.Item().Lazy(slice.Compose);
            }
        }
    }

    private sealed partial class FilePermissionsContext
    {
        internal void Compose(ColumnDescriptor cd)
        {
            RenderSectionTitle(cd, GetFilePermissionsTitle(), GetFilePermissionsTitle());

            // One row per principal entry, sorted by full path without regard to case.
            var data = new FilePermissionsSectionData
            {
                Columns = Options.FilePermissionsColumns,
                Nodes = Owner.GetDataSource().GetPrincipalEntries().OrderBy(static n => n.FullPath, StringComparer.OrdinalIgnoreCase).ToList(),
                // Rows followed by diff or over-exposure banners are not striped, so the banners
                // stay readable against the rows they belong to.
                NoStriping = Options.IncludeFilePermissionsDiffData || Options.IncludeOverexposedFilePermissions,
                Context = this
            };
            data.Widths = Owner.ComputeColumnWidths(data.Columns.Select(static c => c.ColumnDescription).ToList(),
                AsTextRows(SampleRows(data.Nodes).Select(data.GetRow)), 2);

            // Same empty handling as the folder table: one ComposeEmpty table instead of slices.
            if (data.Nodes.Count == 0)
            {
                cd.Item().Table(data.ComposeEmpty);
                return;
            }

            // Sliced in the same way as the folder table, with each slice reading from the shared
            // data object.
            for (int start = 0; start < data.Nodes.Count; start += RowsPerSlice)
            {
                var slice = new FolderPermissionsSection2 { Start = start, Count = Math.Min(RowsPerSlice, data.Nodes.Count - start), Data = data };
                cd.Item().Lazy(slice.Compose);
            }
        }
    }

    private sealed partial class OwnerSection
    {
        internal void Compose(ColumnDescriptor cd)
        {
            RenderSectionTitle(cd, GetFileOwnersTitle(), GetFileOwnersTitle());

            // Owners are sorted by name using current-culture, case-insensitive comparison.
            var owners = Owner.GetDataSource().GetOwnerData().OrderBy(static o => o.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            if (owners.Count == 0)
            {
                RenderNoItems(cd);
                return;
            }

            // Summary columns become caption lines under each owner; the other columns form the
            // file type table.
            var summaryColumns = Options.OwnerReportColumns.Where(static c => IsOwnerSummaryColumn(c.OwnerReportColumnEnumOption)).ToList();
            var columns = new OwnerColumnsTable
            {
                Columns = Options.OwnerReportColumns.Where(static c => !IsOwnerSummaryColumn(c.OwnerReportColumnEnumOption)).ToList()
            };
            // Widths are measured on file-type rows pooled from all owners, so every owner's table
            // uses one shared set of widths.
            columns.Widths = Owner.ComputeColumnWidths(columns.Columns.Select(static c => c.ColumnDescription).ToList(),
                AsTextRows(SampleRows(owners.SelectMany(static o => o.FileTypeList.Values).ToList()).Select(columns.GetRow)), 2);

            foreach (var ownerData in owners)
            {
                // Checked before each owner; once it returns true, the remaining owners are left
                // out.
                if (Owner.IsWriting())
                {
                    return;
                }

                // Progress advances by one per owner before that owner's block is written.
                Owner.GetExportState().AddCompletedWork(1);
                var fileTypes = new OwnerFileTypesTable { Data = ownerData, Columns = columns };

                _ = cd.Item().PaddingTop(10).Text(ownerData.Name).FontSize(10).Bold().FontColor(ReportForegroundColor);
                foreach (var column in summaryColumns)
                {
                    _ = cd.Item().Text(fileTypes.GetCaption(column)).FontColor(ReportMutedColor);
                }

                // When every selected column is a summary column, the owner gets only caption
                // lines and no table.
                if (columns.Columns.Count > 0)
                {
                    cd.Item().Table(fileTypes.Compose);
                }
            }
        }
    }

    private sealed partial class SharePermissionsHeader
    {
        internal void Compose(ColumnDescriptor cd)
        {
            RenderSectionTitle(cd, GetSharesTitle(), GetSharesTitle());

            // Shares are ordered by server and then by name, using the default comparer.
            var table = new SharePermissionsTable
            {
                Columns = Options.SharePermissionsColumns,
                Entries = Owner.GetDataSource().ShareSecurityEntries.OrderBy(static s => s.Server).ThenBy(static s => s.Name).ToList(),
                Share = this
            };
            table.Widths = Owner.ComputeColumnWidths(table.Columns.Select(static c => c.ColumnDescription).ToList(),
                AsTextRows(SampleRows(table.Entries).Select(table.GetRow)), 2);
            // Written as one table, with no slicing and no separate empty branch.
            cd.Item().Table(table.Compose);
        }
    }

    private sealed partial class NestedMemberSource
    {
        internal void Compose(ColumnDescriptor cd)
        {
            RenderSectionTitle(cd, GetPrincipalsTitle(), GetPrincipalsTitle());

            // Materialized so the count check, the summary table, the width sampling and the
            // detail loop all see the same principals.
            var principals = PrincipalCatalog.GetPrincipals().ToList();
            if (principals.Count == 0)
            {
                RenderNoItems(cd);
                return;
            }

            var table = new PrincipalDetailsTable
            {
                Options = Options,
                Headers = Options.IncludePrincipalDetails ? PrincipalCatalog.GetDetailsHeaders() : PrincipalCatalog.GetCompactHeaders(),
                Principals = principals,
                Owner = Owner
            };
            // The summary table's headers depend on IncludePrincipalDetails: detail headers when
            // it is set, compact headers otherwise.
            table.Widths = Owner.ComputeColumnWidths(table.Headers, AsTextRows(SampleRows(principals).Select(table.GetRow)), 2);
            cd.Item().Table(table.Compose);

            // The member and member-of tables of all detail blocks share one set of widths each.
            Owner._memberColumnWidths = Owner.ComputeColumnWidths(PrincipalCatalog.GetMemberHeaders(),
                AsTextRows(principals.SelectMany(GetMembers).Take(2000).Select(PrincipalCatalog.GetMemberRow)), 2);
            // Only the first 2000 member-of entries, in principal order, are measured; the member
            // widths above are capped the same way.
            Owner._memberOfColumnWidths = Owner.ComputeColumnWidths(PrincipalCatalog.GetMemberOfHeaders(),
                AsTextRows(principals.SelectMany(static p => p.MemberOf).Take(2000).Select(PrincipalCatalog.GetMemberOfRow)), 2);

            // The second pass ticks progress once per principal, matching the tick per row of the
            // summary table (CountExportItems counts two steps per principal).
            foreach (var principal in principals)
            {
                // Same early stop as the owner section: the remaining detail blocks are not
                // written.
                if (Owner.IsWriting())
                {
                    return;
                }

                Owner.GetExportState().AddCompletedWork(1);
                // Progress is counted for every principal, whether or not ShouldInclude lets its
                // detail block be rendered.
                if (PrincipalCatalog.ShouldInclude(principal, Options.IncludeEmptyGroups))
                {
                    Owner.RenderPrincipal(cd, principal, Options);
                }
            }
        }
    }

    private sealed partial class SectionContext
    {
        /// <summary>
        /// Writes each metric group as a bold name followed by one table per field.
        /// </summary>
        internal void Compose(ColumnDescriptor cd)
        {
            // The contents list links statistics sections by their id.
            RenderSectionTitle(cd, Section.SectionName, Section.SectionId);

            // The IsWriting check is made once per group, so a group that has started is finished
            // before the method returns.
            foreach (PermissionGroup group in Section.GetDetailedMetrics())
            {
                if (Owner.IsWriting())
                {
                    return;
                }

                _ = cd.Item().PaddingTop(10).Text(group.GetName()).FontSize(10).Bold().FontColor(ReportForegroundColor);
                foreach (ReportField field in group.GetItems())
                {
                    var keyValue = new KeyValueTable { Field = field };
                    // KeyValue fields get a key-value table, other fields get a details table only
                    // when Details is set, and the remaining fields produce no output.
                    if (field.Type == VisualizationKind.KeyValue)
                    {
                        cd.Item().Table(keyValue.Compose);
                    }
                    else if (field.Details is not null)
                    {
                        var summary = new SectionSummaryTable { Field = keyValue };
                        // Unlike the other sections, these widths are measured on all of the
                        // detail rows rather than on a sample.
                        summary.Widths = Owner.ComputeColumnWidths(field.Details.GetValues(),
                            field.Details.GetGroups().Select(static r => (IReadOnlyList<string>)r), 2);
                        cd.Item().Table(summary.Compose);
                    }
                }
            }
        }
    }
}
