/*
 * Width constants for exported columns, from widest to narrowest, referenced by the column enums
 * through ExportColWidth attributes.
 */
namespace PermissionsReporter.Model.Columns
{
	public static class ColumnWidths
	{
		public const int ColWidthLarger = 350;
		public const int ColWidthLarge = 250;
		public const int ColWidthNormal = 200;
		public const int ColWidthSmall = 150;
		public const int ColWidthSmaller = 100;
	}
}
