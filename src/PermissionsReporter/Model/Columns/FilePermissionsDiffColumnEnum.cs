/*
 * Lists the columns of a file permissions difference report. Each member pairs a header looked up
 * by key in EnumStrings with an export column width and an Order value. Here Order runs 0 to 5 in
 * declaration order, so each member's Order equals its implicit numeric value.
 */
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;

namespace PermissionsReporter.Model.Columns;

public enum FilePermissionsDiffColumnEnum
{
    [LocalizedDescription(nameof(EnumStrings.FilePermissionsDiffColumnEnumDifference), typeof(EnumStrings))]
    [ExportColWidth(250), Order(0)]
    Difference,

    [LocalizedDescription(nameof(EnumStrings.FilePermissionsDiffColumnEnumAccount), typeof(EnumStrings))]
    [ExportColWidth(250), Order(1)]
    Account,

    [LocalizedDescription(nameof(EnumStrings.FilePermissionsDiffColumnEnumType), typeof(EnumStrings))]
    [ExportColWidth(100), Order(2)]
    Type,

    [LocalizedDescription(nameof(EnumStrings.FilePermissionsDiffColumnEnumInherited), typeof(EnumStrings))]
    [ExportColWidth(100), Order(3)]
    Inherited,

    [LocalizedDescription(nameof(EnumStrings.FilePermissionsDiffColumnEnumAccess), typeof(EnumStrings))]
    [ExportColWidth(150), Order(4)]
    Access,

    [LocalizedDescription(nameof(EnumStrings.FilePermissionsDiffColumnEnumScope), typeof(EnumStrings))]
    [ExportColWidth(200), Order(5)]
    Scope,
}
