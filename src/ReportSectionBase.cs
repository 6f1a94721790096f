/*
 * Base for one report section: each subclass implements WriteSection, and the static getters
 * return section titles from ExportStrings. Data comes from the store in DataSource, or from the
 * shared PermissionsStore instance when none was given. GetEntries and CountExportItems both read
 * from that same store. CountExportItems gives the total number of rows to expect, which the
 * section uses for progress. The writing flag and the progress tracker are only stored here;
 * callers set and read them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PermissionsReporter.Core.FileSystem;
using PermissionsReporter.Core.Logging;
using PermissionsReporter.Core.Model;
using PermissionsReporter.ViewModel;
using PermissionsReporter.Strings;
using PermissionsReporter.Core;

/// <summary>
/// Base for report sections. It provides section titles, the data source and the row count used for
/// progress.
/// </summary>
public abstract class ReportSectionBase
{
    #region Methods
    public abstract void WriteSection(PermissionsReportOptions parameters);

    static public string GetFolderPermissionsTitle()
    {
        return ExportStrings.FolderPermissionsSection;
    }

    static public string GetFilePermissionsTitle()
    {
        return ExportStrings.FilePermissionsSection;
    }

    static public string GetFileOwnersTitle()
    {
        return ExportStrings.FileOwnersSection;
    }

    static public string GetSharesTitle()
    {
        return ExportStrings.SharesReportSection;
    }

    static public string GetGroupMembersTitle()
    {
        return ExportStrings.GroupMembersSection;
    }

    static public string GetPrincipalsTitle()
    {
        return ExportStrings.PrincipalsReportSection;
    }

    static public string GetEventLogTitle()
    {
        return ExportStrings.EventLogSection;
    }

    static public string GetSummaryTitle()
    {
        return ExportStrings.SummarySection;
    }

    static public string GetContentsLabel()
    {
        return ExportStrings.ReportContentsLabel;
    }

    /// <summary>
    /// Sections return false unless a subclass overrides this.
    /// </summary>
    public virtual bool IncludesDetails()
    {
        return false;
    }

    public PermissionsStore DataSource { get; init; }

    /// <summary>
    /// Only stores the flag; nothing in this class reads it or changes it.
    /// </summary>
    public bool IsWriting()
    {
        return m_IsWriting;
    }

    public void SetWriting(bool value)
    {
        m_IsWriting = value;
    }

    public ProgressTracker GetExportState()
    {
        return m_ExportState;
    }

    /// <summary>
    /// Replaces the tracker made at construction. Any caller still holding the old tracker keeps
    /// the old instance.
    /// </summary>
    public void SetExportState(ProgressTracker value)
    {
        m_ExportState = value;
    }

    protected PermissionsStore GetDataSource()
    {
        // Falls back to the shared instance when DataSource was not set.
        return DataSource ?? PermissionsStore.GetInstance();
    }

    /// <summary>
    /// Flattens a snapshot of the root folder nodes, so the result is built from the store's state
    /// at the moment of the call. includeGroupMembers is passed straight to the flattener.
    /// </summary>
    protected IEnumerable<Views.AccessEntry> GetEntries(bool includeGroupMembers)
    {
        return PermissionRowFlattener.FlattenPermissions(GetDataSource().GetRootFolderNodesSnapshot(), includeGroupMembers);
    }

    /// <summary>
    /// Sums the rows each enabled section will write, plus one row per section. The principal count
    /// is multiplied by principalRows. For example, 100 folder rows, 2 principals at 3 rows each
    /// and 3 sections gives 109.
    /// </summary>
    protected long CountExportItems(PermissionsReportOptions parameters, int principalRows)
    {
        // The total is kept in a long because it adds several int counts and a product of two
        // ints.
        long totalRows = 0;
        if (parameters.IncludeFolderData)
        {
            // The same group-member flag used for the permissions table is passed here, so the
            // folder row count matches what that table writes.
            long folderFileSystemRows = GetDataSource().SumTotalEntries(parameters.IncludePermissionsTableGroupMembers);
            totalRows += folderFileSystemRows;
        }

        if (parameters.IncludeFilePermissionsData)
        {
            totalRows += GetDataSource().GetPrincipalEntries().Count;
        }

        if (parameters.IncludeOwnerData)
        {
            totalRows += GetDataSource().GetOwnerData().Count;
        }

        if (parameters.IncludeSharePermissionsData)
        {
            totalRows += GetDataSource().ShareSecurityEntries.Count;
        }

        if (parameters.IncludePrincipalsReport)
        {
            // Count() walks the whole principal sequence on every call.
            totalRows += PrincipalCatalog.GetPrincipals().Count() * principalRows;
        }

        if (parameters.IncludeEventLogData)
        {
            totalRows += Logger.Instance.LogEntries.Count;
        }

        totalRows += ReportSections.GetSections(parameters).Count;

        return totalRows;
    }
    #endregion Methods

    #region Fields
    /// <summary>
    /// Starts as false, because C# sets a bool field to false by default.
    /// </summary>
    bool m_IsWriting;
    /// <summary>
    /// The tracker starts with null.
    /// </summary>
    ProgressTracker m_ExportState = new ProgressTracker(null);
    #endregion Fields
}
