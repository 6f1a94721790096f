/*
 * Declares the native DsGetDcName entry point in Netapi32 and a Unicode struct whose fields
 * receive its result. The call hands back a pointer through pInfo. The struct layout must match
 * the native record so that the pointer can be marshalled into a DomainControllerInfo.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PermissionsReporter.Core.Utility
{
  public partial class DomainControllerHelper
  {
    /// <summary>
    /// Field order and types must not change, because sequential marshalling maps them to the
    /// native record by position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DomainControllerInfo
    {
      public string DomainControllerName;
      public string DomainControllerAddress;
      public int DomainControllerAddressType;
      public Guid DomainGuid;
      public string DomainName;
      public string DnsForestName;
      public int Flags;
      public string DcSiteName;
      public string ClientSiteName;
    }

    /// <summary>
    /// Security checks on unmanaged calls are suppressed for this entry point. A zero return means
    /// success, and any other value is a Win32 error code.
    /// </summary>
    [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "DsGetDcNameW",
      CallingConvention = CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    private static extern int DsGetDcName([In] string lpszComputerName, [In] string lpDomainName,
      [In] IntPtr lpDomainGUID, [In] string lpszSiteName, [In] DomainControllerHelper.DomainControllerFlags dwFlags,
      out IntPtr pInfo);
  }
}
