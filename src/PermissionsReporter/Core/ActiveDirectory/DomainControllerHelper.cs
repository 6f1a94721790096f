/*
 * Wraps the Netapi32 DsGetDcName call to find a domain controller for a domain and copy the
 * returned record into a managed struct. The flags choose whether the input name is flat (NetBIOS)
 * or DNS and ask for the other form back, so callers use the result's DomainName to translate
 * between the two forms. The native buffer is released in a finally block after the fields have
 * been copied out.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

using PermissionsReporter.Core.Utility;

using LPCWSTR = System.String;
using LPWSTR = System.String;

namespace PermissionsReporter.Core.ActiveDirectory;

/// <summary>
/// Shared helper methods for Active Directory and domain-related operations.
/// </summary>
public partial class DomainControllerHelper
{
	[DllImport("Netapi32.dll", EntryPoint = "DsGetDcNameW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	private static extern int DsGetDcName(
		[In] LPCWSTR computerName,
		[In] LPCWSTR domainName,
		[In] IntPtr domainGuid,
		[In] LPCWSTR siteName,
		[In] DsGetDcFlags flags,
		out IntPtr domainControllerInfo);

	public static DomainControllerInfo GetDomainControllerInfo(string domain, string computerName, bool isNetBiosDomainName)
	{
		// A NetBIOS input asks for the DNS name back, and a DNS input asks for the flat name back;
		// both prefer a directory-service DC.
		DsGetDcFlags flags = isNetBiosDomainName
			? DsGetDcFlags.DS_IS_FLAT_NAME | DsGetDcFlags.DS_RETURN_DNS_NAME | DsGetDcFlags.DS_DIRECTORY_SERVICE_PREFERRED
			: DsGetDcFlags.DS_IS_DNS_NAME | DsGetDcFlags.DS_RETURN_FLAT_NAME | DsGetDcFlags.DS_DIRECTORY_SERVICE_PREFERRED;

		IntPtr domainControllerInfoPointer = IntPtr.Zero;

		var domainControllerInfo = default(DomainControllerInfo);

		try
		{
			// An empty computer name is passed as null so the lookup runs from the local machine.
			// Only a zero (success) return is marshalled; any error code leaves the default
			// struct, whose string fields are null.
			if (DsGetDcName(!string.IsNullOrEmpty(computerName) ? computerName : null, domain, IntPtr.Zero, null, flags, out domainControllerInfoPointer) == 0)
			{
				domainControllerInfo = Marshal.PtrToStructure<DomainControllerInfo>(domainControllerInfoPointer);
			}
		}
		finally
		{
			// Runs whenever the API handed back a buffer, including when marshalling throws.
			if (domainControllerInfoPointer != IntPtr.Zero)
			{
				WindowsApi.NetApiBufferFree(domainControllerInfoPointer);
			}
		}

		return domainControllerInfo;
	}

	/// <summary>
	/// Field order and types must match the native layout that PtrToStructure reads sequentially;
	/// the strings are copied into managed strings, so they stay valid after the buffer is freed.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DomainControllerInfo
	{
		[MarshalAs(UnmanagedType.LPWStr)] public LPWSTR DomainControllerName;
		[MarshalAs(UnmanagedType.LPWStr)] public LPWSTR DomainControllerAddress;
		public int DomainControllerAddressType;
		public Guid DomainGuid;
		[MarshalAs(UnmanagedType.LPWStr)] public LPWSTR DomainName;
		[MarshalAs(UnmanagedType.LPWStr)] public LPWSTR DnsForestName;
		public int Flags;
		[MarshalAs(UnmanagedType.LPWStr)] public LPWSTR DcSiteName;
		[MarshalAs(UnmanagedType.LPWStr)] public LPWSTR ClientSiteName;
	}
}
