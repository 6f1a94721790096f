/*
 * Supplies fixed lists of enum values for the filter and option screens: operator pairs, principal
 * types, logical operators, criteria, permission types, scopes and share options.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Model;
using Group = PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType;

namespace Views;

public static class FilterOptionSources
{
    /// <summary>
    /// The two operator pairs and the principal types are built once and the same arrays are handed
    /// out on every get; the other lists are built anew on each access.
    /// </summary>
    private static readonly FilterOperator[] EqualNotEqualFilterOperators = { FilterOperator.IsEqualTo, FilterOperator.IsNotEqualTo };
    private static readonly FilterOperator[] ContainsNotContainsFilterOperators = { FilterOperator.Contains, FilterOperator.DoesNotContain };
    private static readonly Group[] PrincipalTypeValues = Enum.GetValues<Group>();

    public static IEnumerable<FilterOperator> AllFilterOperators => Enum.GetValues<FilterOperator>();

    /// <summary>
    /// Primary operators are the equality pair, IsEqualTo and IsNotEqualTo.
    /// </summary>
    public static IEnumerable<FilterOperator> PrimaryOperators => EqualNotEqualFilterOperators;

    /// <summary>
    /// Secondary operators are the substring pair, Contains and DoesNotContain.
    /// </summary>
    public static IEnumerable<FilterOperator> SecondaryOperators => ContainsNotContainsFilterOperators;

    public static IEnumerable<Group> PrincipalTypes => PrincipalTypeValues;

    public static IEnumerable<FilterLogicalOperator> LogicalOperators => Enum.GetValues<FilterLogicalOperator>();

    /// <summary>
    /// The order comes from EnumExtensions.OrderEnum, not from declaration order.
    /// </summary>
    public static IEnumerable<FilterCriteria> OrderedFilterCriteria => EnumExtensions.OrderEnum<FilterCriteria>();

    public static IEnumerable<BasicPermissionType> BasicPermissionTypes => Enum.GetValues<BasicPermissionType>();

    public static IEnumerable<ApplyScope> ApplyScopes => Enum.GetValues<ApplyScope>();

    public static IEnumerable<Project.SharePermissionsFilterOption> SharePermissionsFilterOptions => Enum.GetValues<Project.SharePermissionsFilterOption>();

    /// <summary>
    /// Every FileSystemRights value, for the thresholds of the over-exposed accounts.
    /// </summary>
    public static IEnumerable<FileSystemRights> AllFileSystemRights => Enum.GetValues<FileSystemRights>();

    /// <summary>
    /// Only rights that have an entry in PermissionMapper.RightsLabels are offered, not every
    /// FileSystemRights value.
    /// </summary>
    public static IEnumerable<FileSystemRights> FileSystemRightsValues => PermissionMapper.RightsLabels.Keys;
}
