/*
 * Wraps one FilePermissionsColumnEnum value as an export column. The description comes from the
 * enum value's description. The export width comes from an ExportColWidthAttribute on that value,
 * or 0 when it has none. The option number is the enum's integer value. CreateAll builds one
 * column per enum value, in the order EnumExtensions.OrderEnum yields them.
 */
using System.Collections.Generic;
using System.Linq;
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;
using PermissionsReporter.Model.Columns;

public sealed class FilePermissionsColumn : ExportColumnBase
{
    private readonly FilePermissionsColumnEnum _filePermissionsColumnOption;

    public FilePermissionsColumn(FilePermissionsColumnEnum filePermissionsColumnOption)
    {
        _filePermissionsColumnOption = filePermissionsColumnOption;
    }

    public FilePermissionsColumnEnum FilePermissionsColumnOption => _filePermissionsColumnOption;

    public override string ColumnDescription => _filePermissionsColumnOption.GetEnumDescription();

    public override int ExportColWidth
    {
        get
        {
            ExportColWidthAttribute? ecw = _filePermissionsColumnOption.GetAttribute<ExportColWidthAttribute>();

            return ecw?.ColWidth ?? 0;
        }
    }

    public override int ColumnOptionAsInt => (int)FilePermissionsColumnOption;

    public static List<FilePermissionsColumn> CreateAll() => EnumExtensions.OrderEnum<FilePermissionsColumnEnum>().Select(e => new FilePermissionsColumn(e)).ToList();
}
