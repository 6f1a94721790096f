/*
 * One report section: its name, id, default inclusion, export priority, and its simple and grouped
 * permission metrics.
 */
using System.Collections.Generic;

public interface ReportSection
{
    string SectionName { get; }
    string SectionId { get; }
    bool IncludeByDefault { get; }
    int ExportPriority { get; }
    IEnumerable<(string, string)> GetSimpleMetrics();
    IEnumerable<PermissionGroup> GetDetailedMetrics();
}
