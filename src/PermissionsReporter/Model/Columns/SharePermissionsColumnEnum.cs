/*
 * Lists the columns of a share permissions report, each with a localized header key and an export
 * width. No member has an Order attribute, so declaration order and its implicit values 0 to 9 are
 * the only sequence given here.
 */
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;

namespace PermissionsReporter.Model.Columns;

public enum SharePermissionsColumnEnum
{
    [LocalizedDescription(nameof(EnumStrings.SharePermissionsColumnEnumComputer), typeof(EnumStrings))]
    [ExportColWidth(150)]
    Computer,

    [LocalizedDescription(nameof(EnumStrings.SharePermissionsColumnEnumName), typeof(EnumStrings))]
    [ExportColWidth(200)]
    Name,

    [LocalizedDescription(nameof(EnumStrings.SharePermissionsColumnEnumPrincipal), typeof(EnumStrings))]
    [ExportColWidth(250)]
    Principal,

    [LocalizedDescription(nameof(EnumStrings.SharePermissionsColumnEnumRights), typeof(EnumStrings))]
    [ExportColWidth(250)]
    Rights,

    [LocalizedDescription(nameof(EnumStrings.SharePermissionsColumnEnumAccess), typeof(EnumStrings))]
    [ExportColWidth(200)]
    Access,

    [LocalizedDescription(nameof(EnumStrings.SharePermissionsColumnEnumOwner), typeof(EnumStrings))]
    [ExportColWidth(200)]
    Owner,

    [LocalizedDescription(nameof(EnumStrings.SharePermissionsColumnEnumPath), typeof(EnumStrings))]
    [ExportColWidth(350)]
    Path,

    /// <summary>
    /// Sid, AccountType and Inheritance, the last three members, carry DefaultUnchecked, and the
    /// seven before them do not. Inserting a member before these would shift the implicit values of
    /// every member declared after it.
    /// </summary>
    [LocalizedDescription(nameof(EnumStrings.SharePermissionsColumnEnumSid), typeof(EnumStrings))]
    [ExportColWidth(200), DefaultUnchecked]
    Sid,

    [LocalizedDescription(nameof(EnumStrings.SharePermissionsColumnEnumAccountType), typeof(EnumStrings))]
    [ExportColWidth(100), DefaultUnchecked]
    AccountType,

    [LocalizedDescription(nameof(EnumStrings.SharePermissionsColumnEnumInheritance), typeof(EnumStrings))]
    [ExportColWidth(200), DefaultUnchecked]
    Inheritance,
}
