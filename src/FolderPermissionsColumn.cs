/*
 * Wraps one folder-permissions enum value as an export column, reading its description, number and
 * width from that value and its attributes, and builds the full default column set.
 */
using System.Collections.Generic;
using System.Linq;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model.Columns;

public sealed class FolderPermissionsColumn : ExportColumnBase
{
    private readonly FolderPermissionsColumnEnum _folderPermissionsColumnOption;

    public FolderPermissionsColumn(FolderPermissionsColumnEnum option)
    {
        _folderPermissionsColumnOption = option;
    }

    public FolderPermissionsColumnEnum FolderPermissionsColumnOption => _folderPermissionsColumnOption;

    public override string ColumnDescription => FolderPermissionsColumnOption.GetEnumDescription();
    public override int ColumnOptionAsInt => (int)FolderPermissionsColumnOption;
    /// <summary>
    /// A value without an ExportColWidthAttribute gets width 0.
    /// </summary>
    public override int ExportColWidth => EnumHelper.GetAttribute<ExportColWidthAttribute>(FolderPermissionsColumnOption)?.ColWidth ?? 0;

	public static List<FolderPermissionsColumn> BuildAll()
    {
        // Builds one column per value in the sequence OrderEnum yields; each column starts checked
        // unless its value carries DefaultUncheckedAttribute.
        return EnumExtensions.OrderEnum<FolderPermissionsColumnEnum>().Select(e => new FolderPermissionsColumn(e) { IsChecked = EnumHelper.GetAttribute<DefaultUncheckedAttribute>(e) == null}).ToList();
    }
}
