/*
 * Supplies the fixed lists that filter controls offer as choices: operator sets, logical
 * operators, criteria, principal types and permission types. Fixed subsets come from private
 * arrays, while full lists are read from the enum on each access, so new enum members appear
 * without edits here.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Model;
using PermissionsReporter.Model;

#endregion

namespace Permissions.Views;

public static class FilterOptionSources
{
    /// <summary>
    /// The six equality and ordering operators, exposed as ComparisonOperators.
    /// </summary>
    private static readonly FilterOperator[] NumberFilterOperators =
    [
        FilterOperator.IsEqualTo,
        FilterOperator.IsNotEqualTo,
        FilterOperator.IsLessThan,
        FilterOperator.IsLessThanOrEqualTo,
        FilterOperator.IsGreaterThan,
        FilterOperator.IsGreaterThanOrEqualTo
    ];

    /// <summary>
    /// Equality plus substring, prefix and suffix matches with their negations, exposed as
    /// TextOperators.
    /// </summary>
    private static readonly FilterOperator[] StringFilterOperators =
    {
        FilterOperator.IsEqualTo,
        FilterOperator.IsNotEqualTo,
        FilterOperator.Contains,
        FilterOperator.DoesNotContain,
        FilterOperator.StartsWith,
        FilterOperator.DoesNotStartWith,
        FilterOperator.EndsWith,
        FilterOperator.DoesNotEndWith
    };
    /// <summary>
    /// Listed explicitly, so this order is the one shown and any SidType member not named here is
    /// never offered.
    /// </summary>
    private static readonly SecurityPrincipalInfo.SidType[] SidTypeValues =
    [
        SecurityPrincipalInfo.SidType.Unknown,
        SecurityPrincipalInfo.SidType.User,
        SecurityPrincipalInfo.SidType.Group,
        SecurityPrincipalInfo.SidType.Computer,
        SecurityPrincipalInfo.SidType.Service,
        SecurityPrincipalInfo.SidType.Invalid
    ];

    /// <summary>
    /// Enum.GetValues yields members in ascending value order and builds a new sequence on every
    /// read.
    /// </summary>
    public static IEnumerable<FilterOperator> AllFilterOperators => Enum.GetValues(typeof(FilterOperator)).Cast<FilterOperator>();

    public static IEnumerable<FilterOperator> ComparisonOperators => NumberFilterOperators;

    public static IEnumerable<FilterOperator> TextOperators => StringFilterOperators;

    public static IEnumerable<SecurityPrincipalInfo.SidType> SidTypes => SidTypeValues;

    public static IEnumerable<FilterLogicalOperator> AllFilterLogicalOperators => Enum.GetValues(typeof(FilterLogicalOperator)).Cast<FilterLogicalOperator>();

    /// <summary>
    /// Order comes from EnumExtensions.OrderEnum rather than from the plain enum listing used
    /// above.
    /// </summary>
    public static IEnumerable<FilterCriteria> Criterias => EnumExtensions.OrderEnum<FilterCriteria>();

    public static IEnumerable<PermissionsItem.BasicPermissionType> BasicPermissionTypes => Enum.GetValues(typeof(PermissionsItem.BasicPermissionType)).Cast<PermissionsItem.BasicPermissionType>();

    /// <summary>
    /// Offers the keys of the AdvancedAccessTypes map, so only rights listed there can be chosen.
    /// </summary>
    public static IEnumerable<System.Security.AccessControl.FileSystemRights> FileSystemRightsKeys => PermissionsItem.AdvancedAccessTypes.Keys;
}
