/*
 * Lists the columns of a folder permissions report, each with a localized header key, an export
 * width and an Order value. The Order values cover 0 to 19 once each, but not in declaration
 * order, so a member's Order and its implicit numeric value can differ. The last five members also
 * carry DefaultUnchecked.
 */
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;

namespace PermissionsReporter.Model.Columns;

public enum FolderPermissionsColumnEnum
{
    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumPath), typeof(EnumStrings))]
    [ExportColWidth(250), Order(0)]
    Path,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumAccountType), typeof(EnumStrings))]
    [ExportColWidth(150), Order(1)]
    AccountType,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumAccountName), typeof(EnumStrings))]
    [ExportColWidth(350), Order(2)]
    AccountName,

    /// <summary>
    /// Order jumps from 2 to 4 here because Order 3 belongs to DisplayName, which is declared
    /// further down.
    /// </summary>
    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumSid), typeof(EnumStrings))]
    [ExportColWidth(200), Order(4)]
    Sid,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumHistoricalSid), typeof(EnumStrings))]
    [ExportColWidth(200), Order(5)]
    HistoricalSid,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumParentGroupName), typeof(EnumStrings))]
    [ExportColWidth(200), Order(6)]
    ParentGroupName,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumAccessType), typeof(EnumStrings))]
    [ExportColWidth(100), Order(7)]
    AccessType,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumIsInherited), typeof(EnumStrings))]
    [ExportColWidth(100), Order(8)]
    IsInherited,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumOwner), typeof(EnumStrings))]
    [ExportColWidth(200), Order(9)]
    Owner,

    /// <summary>
    /// Order 10 is skipped here because it belongs to Depth, declared below, so by Order Depth
    /// falls between Owner and Modified.
    /// </summary>
    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumModified), typeof(EnumStrings))]
    [ExportColWidth(200), Order(11)]
    Modified,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumBasicPermissions), typeof(EnumStrings))]
    [ExportColWidth(200), Order(12)]
    BasicPermissions,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumAccessScope), typeof(EnumStrings))]
    [ExportColWidth(200), Order(13)]
    AccessScope,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumAdvancedPermissions), typeof(EnumStrings))]
    [ExportColWidth(350), Order(14)]
    AdvancedPermissions,

    /// <summary>
    /// Declared after AdvancedPermissions, so its implicit value is 13, yet Order(3) places it
    /// between AccountName and Sid. Appending new members after FolderInherits keeps the existing
    /// implicit values, while inserting one earlier shifts the value of every member after it.
    /// </summary>
    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumDisplayName), typeof(EnumStrings))]
    [ExportColWidth(250), Order(3)]
    DisplayName,

    /// <summary>
    /// Its implicit value is 14 but its Order is 10, so, like DisplayName, its place by Order
    /// differs from its place in the declaration.
    /// </summary>
    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumDepth), typeof(EnumStrings))]
    [ExportColWidth(100), Order(10)]
    Depth,

    /// <summary>
    /// From here to the end, every member has DefaultUnchecked and Order 15 to 19, and these Order
    /// values match declaration order again.
    /// </summary>
    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumAccountEnabled), typeof(EnumStrings))]
    [ExportColWidth(100), Order(15), DefaultUnchecked]
    AccountEnabled,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumScanState), typeof(EnumStrings))]
    [ExportColWidth(100), Order(16), DefaultUnchecked]
    ScanState,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumRisk), typeof(EnumStrings))]
    [ExportColWidth(100), Order(17), DefaultUnchecked]
    Risk,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumFolderInherits), typeof(EnumStrings))]
    [ExportColWidth(100), Order(18), DefaultUnchecked]
    FolderInherits,

    [LocalizedDescription(nameof(EnumStrings.FolderPermissionsColumnEnumFolderExplicitPermissions), typeof(EnumStrings))]
    [ExportColWidth(100), Order(19), DefaultUnchecked]
    FolderExplicitPermissions
}
