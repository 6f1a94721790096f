/*
 * Defines the file permissions report columns, each tagged with a resource key for its localized
 * header, an export width from ColumnWidths and an Order value. Declaration order and Order differ
 * here: Modified has numeric value 1 but Order 4. Sorted by Order, the columns run Name,
 * IsInherited, IsOverexposed, Owner, Modified, Reason, Folder. Name alone gets the widest setting,
 * ColWidthLarger.
 */
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;

namespace PermissionsReporter.Model.Columns
{
	public enum FilePermissionsColumnEnum : int
	{
		[LocalizedDescription("FilePermissionsColumnEnumName", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthLarger)]
		[Order(0)]
		Name,

		[LocalizedDescription("FilePermissionsColumnEnumModified", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthNormal)]
		[Order(4)]
		Modified,

		[LocalizedDescription("FilePermissionsColumnEnumIsInherited", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthSmall)]
		[Order(1)]
		IsInherited,

		[LocalizedDescription("FilePermissionsColumnEnumReason", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthLarge)]
		[Order(5)]
		Reason,

		[LocalizedDescription("FilePermissionsColumnEnumOwner", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthNormal)]
		[Order(3)]
		Owner,

		[LocalizedDescription("FilePermissionsColumnEnumIsOverexposed", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthSmall)]
		[Order(2)]
		IsOverexposed,

		[LocalizedDescription("FilePermissionsColumnEnumFolder", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthNormal)]
		[Order(6)]
		Folder
	}
}
