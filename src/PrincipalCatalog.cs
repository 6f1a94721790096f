using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;

/// <summary>
/// The principals section shared by the export writers: which principals are listed, the column
/// headers and the row texts of the summary table, and the member, member-of and statistics
/// tables of each principal's detail block. Each header set and its rows have the same length.
/// </summary>
public static class PrincipalCatalog
{
    /// <summary>
    /// The principals that hold permissions directly, ordered by account name.
    /// </summary>
    public static IEnumerable<SecurityPrincipalDetails> GetPrincipals()
    {
        return PermissionsStore.GetInstance().GetPrincipalCache().GetPrincipals(false)
            .OrderBy(static p => p.AccountName, System.StringComparer.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// A group without members is left out unless empty groups are included; other principals are
    /// always included.
    /// </summary>
    public static bool ShouldInclude(SecurityPrincipalDetails principal, bool includeEmptyGroups)
    {
        return includeEmptyGroups || !principal.IsGroup || principal.HasGroupMembers;
    }

    /// <summary>
    /// The summary columns; the last two are the member count and the member-of count.
    /// </summary>
    public static string[] GetCompactHeaders()
    {
        return [ExportStrings.AccountNameColumn, ExportStrings.DisplayNameColumn, ExportStrings.AccountTypeColumn,
            ExportStrings.MembersColumn, ExportStrings.MemberOfColumn];
    }

    public static string[] GetDetailsHeaders()
    {
        return [ExportStrings.AccountNameColumn, ExportStrings.DisplayNameColumn, ExportStrings.AccountTypeColumn,
            ExportStrings.DepartmentColumn, ExportStrings.TitleColumn, ExportStrings.ManagerColumn,
            ExportStrings.CreatedColumn, ExportStrings.MembersColumn, ExportStrings.MemberOfColumn];
    }

    /// <summary>
    /// The member count is given for groups only; other principals get an empty cell there.
    /// </summary>
    public static string[] GetCompactRow(SecurityPrincipalDetails principal, bool includeNestedMembers)
    {
        return [principal.AccountName ?? string.Empty, principal.DisplayName ?? string.Empty, GetTypeText(principal),
            GetMemberCountText(principal, includeNestedMembers), principal.MemberOfCount.ToString(CultureInfo.CurrentCulture)];
    }

    public static string[] GetDetailsRow(SecurityPrincipalDetails principal, bool includeNestedMembers)
    {
        return [principal.AccountName ?? string.Empty, principal.DisplayName ?? string.Empty, GetTypeText(principal),
            principal.Department ?? string.Empty, principal.Title ?? string.Empty, principal.Manager ?? string.Empty,
            principal.Created?.ToString(CultureInfo.CurrentCulture) ?? string.Empty,
            GetMemberCountText(principal, includeNestedMembers), principal.MemberOfCount.ToString(CultureInfo.CurrentCulture)];
    }

    /// <summary>
    /// The members of a group ordered by account name; nested members only when asked for.
    /// </summary>
    public static IEnumerable<SecurityPrincipalDetails> GetMembers(SecurityPrincipalDetails principal, bool includeNestedMembers)
    {
        return principal.GroupMembers
            .Where(m => includeNestedMembers || !m.IsNestedMember)
            .OrderBy(static m => m.AccountName, System.StringComparer.CurrentCultureIgnoreCase);
    }

    public static int GetMemberCount(SecurityPrincipalDetails principal, bool includeNestedMembers)
    {
        return GetMembers(principal, includeNestedMembers).Count();
    }

    /// <summary>
    /// The text put after a group's name in its detail heading, for example " (3 members)";
    /// empty for other principals.
    /// </summary>
    public static string FormatMemberCount(SecurityPrincipalDetails principal, int memberCount)
    {
        return principal.IsGroup
            ? " " + string.Format(CultureInfo.CurrentCulture, ExportStrings.MembersCountFormat, memberCount)
            : string.Empty;
    }

    public static string[] GetMemberHeaders()
    {
        return [ExportStrings.AccountNameColumn, ExportStrings.DisplayNameColumn, ExportStrings.AccountTypeColumn,
            ExportStrings.NestedColumn, ExportStrings.ParentGroupColumn];
    }

    public static string[] GetMemberRow(SecurityPrincipalDetails member)
    {
        return [member.AccountName ?? string.Empty, member.DisplayName ?? string.Empty, GetTypeText(member),
            member.IsNestedMember.ToString(CultureInfo.CurrentCulture), member.ImmediateParentGroup ?? string.Empty];
    }

    public static string[] GetMemberOfHeaders()
    {
        return [ExportStrings.GroupNameColumn, ExportStrings.DisplayNameColumn];
    }

    public static string[] GetMemberOfRow(SecurityPrincipalDetails group)
    {
        return [group.AccountName ?? string.Empty, group.DisplayName ?? string.Empty];
    }

    public static string[] GetStatisticsHeaders()
    {
        return [ExportStrings.StatisticsLabel, ReportStrings.PrincipalsCountColumnHeader];
    }

    /// <summary>
    /// The preset filter counts of one principal that matched at least once, ordered by
    /// description.
    /// </summary>
    public static IEnumerable<FilterRuleEntry> GetStatistics(SecurityPrincipalDetails principal)
    {
        return PermissionsStore.GetInstance().FilterStats.EnumerateEntries(principal)
            .Where(static e => e.Count > 0)
            .OrderBy(static e => e.Description, System.StringComparer.CurrentCulture);
    }

    private static string GetMemberCountText(SecurityPrincipalDetails principal, bool includeNestedMembers)
    {
        return principal.IsGroup
            ? GetMemberCount(principal, includeNestedMembers).ToString(CultureInfo.CurrentCulture)
            : string.Empty;
    }

    private static string GetTypeText(SecurityPrincipalDetails principal)
    {
        return principal.Type.GetEnumDescription();
    }
}
