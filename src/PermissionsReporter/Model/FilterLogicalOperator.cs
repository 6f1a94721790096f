/*
 * Byte-backed And (0) and Or (1), each carrying a resource key for its localized label.
 */
using PermissionsReporter.Core.Utility;
namespace PermissionsReporter.Model
{
	public enum FilterLogicalOperator : byte
	{
		[LocalizedDescription("FilterLogicalOperatorAnd", typeof(Strings.EnumStrings))] 
		And,
		[LocalizedDescription("FilterLogicalOperatorOr", typeof(Strings.EnumStrings))] 
		Or
	}
}
