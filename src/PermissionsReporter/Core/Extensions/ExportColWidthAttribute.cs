/*
 * Field attribute that stores a column width, read through ColWidth.
 */
namespace PermissionsReporter.Core.Extensions;

[AttributeUsage(AttributeTargets.Field)]
public sealed class ExportColWidthAttribute : Attribute
{
    public readonly int ColWidth;

    public ExportColWidthAttribute(int colWidth)
    {
        ColWidth = colWidth;
    }
}
