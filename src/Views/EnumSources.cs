using System.Security.AccessControl;

namespace Views;
/// <summary>
/// Shared static UI data sources for dropdowns and other controls, providing strongly-typed enumerations and collections to populate UI elements like comboboxes and filters.
/// </summary>
public static class EnumSources
{
    /// <summary>
    /// The property below hands out this same array instance on every read, so every dropdown bound
    /// to it shares one collection.
    /// </summary>
    private static readonly PermissionsReporter.Model.FilterOperator[] EqualityOperators = {
            PermissionsReporter.Model.FilterOperator.Equal,
            PermissionsReporter.Model.FilterOperator.NotEqual
        };
    /// <summary>
    /// The property below hands out this same array instance on every read, so every dropdown bound
    /// to it shares one collection.
    /// </summary>
    private static readonly PermissionsReporter.Model.FilterOperator[] LikeOperators = {
            PermissionsReporter.Model.FilterOperator.Like,
            PermissionsReporter.Model.FilterOperator.NotLike
        };
    /// <summary>
    /// The dropdown lists these in the order written here, not in enum declaration order, so
    /// reordering these lines reorders the UI.
    /// </summary>
    private static readonly PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType[] SearchablePrincipalTypes = {
            PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.Computer,
            PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.FindAll,
            PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.Group,
            PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.ForeignSecurityPrincipal,
            PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType.User
        };
    /// <summary>
    /// Gets every <see cref="PermissionsReporter.Model.FilterOperator"/> value in declaration order, used to populate operator dropdowns.
    /// </summary>
    public static IEnumerable<PermissionsReporter.Model.FilterOperator> AllFilterOperators => Enum.GetValues<PermissionsReporter.Model.FilterOperator>();
    /// <summary>
    /// Gets the operators offered for text filter criteria.
    /// </summary>
    public static IEnumerable<PermissionsReporter.Model.FilterOperator> TextFilterOperators => LikeOperators;
    /// <summary>
    /// Gets the operators offered for numeric filter criteria.
    /// </summary>
    public static IEnumerable<PermissionsReporter.Model.FilterOperator> NumericFilterOperators => EqualityOperators;
    /// <summary>
    /// Gets the principal types offered in the principal search dropdown.
    /// </summary>
    public static IEnumerable<PermissionsReporter.Core.Model.SecurityPrincipalDetails.PrincipalType> PrincipalTypes => SearchablePrincipalTypes;
    /// <summary>
    /// Gets every <see cref="PermissionsReporter.Model.FilterLogicalOperator"/> value in declaration order, used to populate logical operator dropdowns.
    /// </summary>
    public static IEnumerable<PermissionsReporter.Model.FilterLogicalOperator> AllFilterLogicalOperators => Enum.GetValues<PermissionsReporter.Model.FilterLogicalOperator>();
    /// <summary>
    /// Gets every <see cref="PermissionsReporter.Model.FilterCriteria"/> value in ordered enum order, used to populate the column dropdown in each filter rule row.
    /// </summary>
    public static IEnumerable<PermissionsReporter.Model.FilterCriteria> OrderedFilterCriteria => PermissionsReporter.Core.Extensions.EnumExtensions.OrderEnum<PermissionsReporter.Model.FilterCriteria>();
    /// <summary>
    /// Gets every <see cref="PermissionsReporter.Model.BasicPermissionType"/> value in declaration order, used to populate permission-filter dropdowns.
    /// </summary>
    public static IEnumerable<PermissionsReporter.Model.BasicPermissionType> BasicPermissionTypes => Enum.GetValues<PermissionsReporter.Model.BasicPermissionType>();
    /// <summary>
    /// Gets the <see cref="FileSystemRights"/> values known to <c>PermissionMapper.RightsLabels</c>, used to populate advanced permission checkboxes.
    /// </summary>
    public static IEnumerable<FileSystemRights> FileSystemRightValues => PermissionMapper.RightsLabels.Keys;
}
