/*
 * Declares Windows CNG calls in ncrypt.dll for opening a storage provider, importing a key blob
 * through it and encrypting with the resulting key. Each call returns a status code that
 * ThrowIfError turns into an exception when it is nonzero. Both handle classes free their native
 * object through NCryptFreeObject once the handle is disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security;

internal static class CngNativeMethods {
  #region Nested type: BufferHeader

  /// <summary>
  /// A struct's default layout is sequential, so these six 32-bit fields marshal in declaration
  /// order.
  /// </summary>
  public struct BufferHeader {
    public uint Version;
    public int BufferType;
    public int BufferLength;
    public int pszFriendlyName;
    public int Reserved;
    public int Capacity;
  }

  #endregion

  #region Nested type: SafeNCryptKeyHandle

  [SecurityCritical]
  public sealed class SafeNCryptKeyHandle : SafeHandleZeroOrMinusOneIsInvalid {
    /// <summary>
    /// Passing true means the handle owns its native object, so ReleaseHandle runs for it.
    /// </summary>
    public SafeNCryptKeyHandle() : base(true) { }

    /// <summary>
    /// Only zero counts as invalid here, so a handle value of -1 would still be released.
    /// </summary>
    public override bool IsInvalid => handle == IntPtr.Zero;

    /// <summary>
    /// Release succeeds only when NCryptFreeObject returns status 0.
    /// </summary>
    protected override bool ReleaseHandle() { return NCryptFreeObject(handle) == 0; }
  }

  #endregion

  #region Nested type: ProviderHandle

  [SecurityCritical]
  public sealed class ProviderHandle
      : SafeHandleZeroOrMinusOneIsInvalid {
    public ProviderHandle() : base(true) { }

    public override bool IsInvalid => handle == IntPtr.Zero;

    protected override bool ReleaseHandle() { return NCryptFreeObject(handle) == 0; }
  }

  #endregion

  /// <summary>
  /// No last-error value is kept; callers read the returned status instead.
  /// </summary>
  [DllImport("ncrypt.dll", SetLastError = false)]
  public static extern uint NCryptFreeObject(IntPtr hObject);

  /// <summary>
  /// pcbResult receives how many of the cbOutput bytes in pbOutput were written.
  /// </summary>
  [DllImport("ncrypt.dll", SetLastError = false)]
  public static extern uint NCryptEncrypt(
      SafeNCryptKeyHandle                           hKey,
      [MarshalAs(UnmanagedType.LPArray)] byte[]     pbInput,
      int                                           cbInput,
      IntPtr                                        pPaddingInfo,
      [MarshalAs(UnmanagedType.LPArray)] byte[]     pbOutput,
      int                                           cbOutput,
      out int                                       pcbResult,
      int                                           dwFlags);

  /// <summary>
  /// CharSet.Unicode marshals pszBlobType as a UTF-16 string.
  /// </summary>
  [DllImport("ncrypt.dll", SetLastError = false, CharSet = CharSet.Unicode)]
  public static extern uint NCryptImportKey(
      ProviderHandle                             hProv,
      IntPtr                                     hImportKey,
      string                                     pszBlobType,
      IntPtr                                     pParameterList,
      out SafeNCryptKeyHandle                    phKey,
      [MarshalAs(UnmanagedType.LPArray)] byte[]  pbData,
      int                                        cbData,
      uint                                       dwFlags);

  [DllImport("ncrypt.dll", SetLastError = false, CharSet = CharSet.Unicode)]
  public static extern uint NCryptOpenStorageProvider(out
                                                      ProviderHandle
                                                          phProvider,
      string pszProviderName,
      uint   dwFlags);

  /// <summary>
  /// Any nonzero status throws, with the status in decimal as the message; for example, 0x10 gives
  /// "16".
  /// </summary>
  public static void ThrowIfError(uint hr) {
    if (hr != 0) {
      uint h = hr;
      throw new InvalidOperationException(h.ToString());
    }
  }
}
