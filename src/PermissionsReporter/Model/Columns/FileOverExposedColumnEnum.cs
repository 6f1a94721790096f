/*
 * Defines the columns of the over-exposed file report. Each member carries a resource key for its
 * localized header, an export width from ColumnWidths and an Order value. Here declaration order
 * and Order agree, running 0 through 5.
 */
using PermissionsReporter.Core.Extensions;
using PermissionsReporter.Core.Utility;

namespace PermissionsReporter.Model.Columns
{
	/// <summary>
	/// Int-backed values follow declaration order, Account being 0 and Inherited 5. Moving a member
	/// changes its numeric value, while its Order attribute stays the same.
	/// </summary>
	public enum FileOverExposedColumnEnum : int
	{
		[LocalizedDescription("FileOverExposedColumnEnumAccount", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthLarge)]
		[Order(0)]
		Account,

        [LocalizedDescription("FileOverExposedColumnEnumThreshold", typeof(Strings.EnumStrings))]
        [ExportColWidth(ColumnWidths.ColWidthNormal)]
        [Order(1)]
        Threshold,

        [LocalizedDescription("FileOverExposedColumnEnumGrantedAccess", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthNormal)]
		[Order(2)]
		GrantedAccess,

		[LocalizedDescription("FileOverExposedColumnEnumType", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthSmaller)]
		[Order(3)]
		Type,

		[LocalizedDescription("FileOverExposedColumnEnumScope", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthNormal)]
		[Order(4)]
		Scope,

		[LocalizedDescription("FileOverExposedColumnEnumInherited", typeof(Strings.EnumStrings))]
		[ExportColWidth(ColumnWidths.ColWidthSmaller)]
		[Order(5)]
		Inherited

	}
}
