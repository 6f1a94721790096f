/*
 * Byte-backed kinds of filter value, with None first at value 0 and AccountType last at 6.
 */
using System;
namespace PermissionsReporter.Model
{
	public enum FilterDataType : byte
	{
		None,
		Boolean,
		String,
		PermissionsBasic,
		PermissionsAdvanced,
		ApplyScope,
		AccountType
	}
}
