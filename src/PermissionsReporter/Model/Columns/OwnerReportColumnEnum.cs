/*
 * Lists the columns of an owner report, each with a localized header key and an export width.
 * Unlike the folder and diff column enums, no member carries an Order or DefaultUnchecked
 * attribute, so declaration order and the implicit values 0 to 5 are the only sequence defined
 * here.
 */
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Strings;

namespace PermissionsReporter.Model.Columns;

public enum OwnerReportColumnEnum
{
    [LocalizedDescription(nameof(EnumStrings.OwnerReportColumnEnumName), typeof(EnumStrings))]
    [ExportColWidth(200)]
    Name,

    [LocalizedDescription(nameof(EnumStrings.OwnerReportColumnEnumSize), typeof(EnumStrings))]
    [ExportColWidth(150)]
    Size,

    [LocalizedDescription(nameof(EnumStrings.OwnerReportColumnEnumCount), typeof(EnumStrings))]
    [ExportColWidth(100)]
    Count,

    [LocalizedDescription(nameof(EnumStrings.OwnerReportColumnEnumFileTypes), typeof(EnumStrings))]
    [ExportColWidth(100)]
    FileTypes,

    [LocalizedDescription(nameof(EnumStrings.OwnerReportColumnEnumDominantFileType), typeof(EnumStrings))]
    [ExportColWidth(150)]
    DominantFileType,

    [LocalizedDescription(nameof(EnumStrings.OwnerReportColumnEnumConcentration), typeof(EnumStrings))]
    [ExportColWidth(100)]
    Concentration,
}
