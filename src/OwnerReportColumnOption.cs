/*
 * Wraps one owner-report column enum value as an export column, reading its description, integer
 * value and width from that value and its attributes; GetAllOptions builds one wrapper for each
 * enum value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model.Columns;

public sealed class OwnerReportColumnOption(OwnerReportColumnEnum e) : ExportColumnBase
{
    public OwnerReportColumnEnum OwnerReportColumnEnumOption { get; } = e;

    public override string ColumnDescription => OwnerReportColumnEnumOption.GetEnumDescription();

    public override int ColumnOptionAsInt => (int)OwnerReportColumnEnumOption;

    /// <summary>
    /// Falls back to a width of 0 when the value has no ExportColWidthAttribute.
    /// </summary>
    public override int ExportColWidth => OwnerReportColumnEnumOption.GetAttribute<ExportColWidthAttribute>()?.ColWidth ?? 0;

    public static List<OwnerReportColumnOption> GetAllOptions() => Enum.GetValues<OwnerReportColumnEnum>().Select(option => new OwnerReportColumnOption(option)).ToList();
}
