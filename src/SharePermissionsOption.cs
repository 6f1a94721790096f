using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model.Columns;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary> View model for SharePermissionsColumnEnum, containing display and selection properties. </summary>
public sealed class SharePermissionsOption : ExportColumnBase
{
    /// <summary>
    /// The column is fixed at construction; description, numeric value and width are all read from
    /// this enum value and its attributes on each access.
    /// </summary>
    private readonly SharePermissionsColumnEnum _sharePermissionsColumnOption;

    /// <summary> Initializes a new instance of the <see cref="SharePermissionsOption"/> class. </summary>
    /// <param name="option"> The SharePermissionsColumnEnum option for this column. </param>
    public SharePermissionsOption(SharePermissionsColumnEnum option)
    {
        // No check is made that the value is a defined member of the enum; an undefined value
        // would have no attributes, giving width 0.
        _sharePermissionsColumnOption = option;
    }

    /// <summary> Gets the SharePermissionsColumnEnum option this view model represents. </summary>
    public SharePermissionsColumnEnum SharePermissionsColumnOption => _sharePermissionsColumnOption;

    /// <summary> Gets the human-readable description of the column. </summary>
    public override string ColumnDescription => _sharePermissionsColumnOption.GetEnumDescription();

    /// <summary> Gets the enum value as an integer. </summary>
    public override int ColumnOptionAsInt => (int)_sharePermissionsColumnOption;

    /// <summary> Gets the export column width from the ExportColWidth attribute. </summary>
    public override int ExportColWidth => _sharePermissionsColumnOption.GetAttribute<ExportColWidthAttribute>()?.ColWidth ?? 0;

    /// <summary> Creates a list of all SharePermissionsColumnEnum options as view models. </summary>
    /// <returns> A list of all available column selection options. </returns>
    public static List<SharePermissionsOption> GetAllOptions()
    {
        // One option per enum member in declaration order; a column starts checked unless its
        // member carries DefaultUnchecked, so new members are selected by default.
        return Enum.GetValues<SharePermissionsColumnEnum>()
            .Select(e => new SharePermissionsOption(e)
            {
                IsChecked = e.GetAttribute<DefaultUncheckedAttribute>() == null,
            })
            .ToList();
    }
}
