/*
 * Byte-sized bit flags naming permission fields to match. Each field owns one bit, so FieldAllow |
 * FieldRights gives 0b110, value 6.
 */
using System;
using PermissionsReporter.Core.Utility;
namespace PermissionsReporter.Model
{
	[Flags]
	public enum FilterPermsMatchFields : byte
	{
		[LocalizedDescription("FilterPermsMatchFieldsNone", typeof(Strings.EnumStrings))]
		None = 0b0,
		
		[LocalizedDescription("FilterPermsMatchFieldsFieldScope", typeof(Strings.EnumStrings))]
		FieldScope = 0b0000001,

		[LocalizedDescription("FilterPermsMatchFieldsFieldAllow", typeof(Strings.EnumStrings))]
		FieldAllow = 0b00000010,

		[LocalizedDescription("FilterPermsMatchFieldsFieldRights", typeof(Strings.EnumStrings))]
		FieldRights = 0b00000100,

		[LocalizedDescription("FilterPermsMatchFieldsFieldInheritance", typeof(Strings.EnumStrings))]
		FieldInheritance = 0b00001000,

		[LocalizedDescription("FilterPermsMatchFieldsFieldSid", typeof(Strings.EnumStrings))]
		FieldSid = 0b00010000,

		/// <summary>
		/// All is the OR of the five field bits, 1+2+4+8+16 = 31. None is 0.
		/// </summary>
		[LocalizedDescription("FilterPermsMatchFieldsAll", typeof(Strings.EnumStrings))]
		All = 0b00011111,

		/// <summary>
		/// InheritedOnly uses bit 32, which lies outside All, so All does not include it. All |
		/// InheritedOnly is 63.
		/// </summary>
		[LocalizedDescription("FilterPermsMatchFieldsInheritedOnly", typeof(Strings.EnumStrings))]
		InheritedOnly = 0b00100000
	}
}
