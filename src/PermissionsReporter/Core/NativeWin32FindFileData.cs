/*
 * Mirrors the native WIN32_FIND_DATAW record field by field so file enumeration results marshal
 * directly into it.
 */
using System.Buffers.Binary;
using System.IO;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace PermissionsReporter.Core;

/// <summary>
/// Sequential Unicode layout keeps field offsets and string encoding identical to the native
/// struct, so reordering fields would misread every value.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct NativeWin32FindFileData
{
	public FileAttributes Attributes;
	public FILETIME CreationTime;
	public FILETIME LastAccessTime;
	public FILETIME LastWriteTime;
	/// <summary>
	/// The full size is (FileSizeHigh &lt;&lt; 32) | FileSizeLow.
	/// </summary>
	public uint FileSizeHigh;
	public uint FileSizeLow;
	/// <summary>
	/// Windows fills this field only when Attributes includes ReparsePoint.
	/// </summary>
	public readonly NativeMethods.ReparsePointTag ReparsePointTag;
	readonly uint Reserved0;

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	public string FileName;

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
	public readonly string AlternateFileName;
}
