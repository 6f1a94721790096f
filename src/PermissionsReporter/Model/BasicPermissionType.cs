/*
 * Lists the basic permission levels as int bit patterns, each carrying a Description attribute
 * that holds the text shown for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PermissionsReporter.Model
{
	/// <summary>
	/// Basic permissions.
	/// </summary>
	/// <seealso href="https://learn.microsoft.com/en-us/dotnet/api/system.security.accesscontrol.filesystemrights?view=net-9.0">FileSystemRights Enum</seealso>
	public enum BasicPermissionType : int
	{
		/// <summary>
		/// The values are binary literals, and the underscores only group digits without changing
		/// the number.
		/// </summary>
		[Description("List folder contents")]
		ListFolder = 0b_0000_0000_0000_0000_0000_0001,
		[Description("Write")]
		Write = 0b_0000_0000_0000_0000_0000_0001_0001_0110,
		[Description("Read")]
		Read = 0b_0000_0000_0000_0010_0000_0000_1000_1001,
		[Description("Read and execute")]
		ReadAndExecute = 0b_0000_0000_0000_0010_0000_0000_1010_1001,
		[Description("Modify")]
		Modify = 0b_0000_0000_0000_0011_0000_0001_1011_1111,
		[Description("Full control")]
		FullControl = 0b_0001_1111_0000_0001_1111_1111,
		/// <summary>
		/// Special is a decimal literal, unlike the binary masks above it.
		/// </summary>
		[Description("Special")]
		Special = 999999999
	}
}
