/*
 * Wraps the Windows CNG key storage functions in ncrypt.dll for P/Invoke: open a storage provider,
 * import a key blob into it, then encrypt bytes with the imported key. Provider and key handles
 * are SafeHandle types that are released through NCryptFreeObject when disposed or finalized. Each
 * call returns a status code, which ThrowOnError turns into an exception.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

internal static class NCrypt
{
    private const string LIBRARY = "ncrypt.dll";

    [SecurityCritical]
    public sealed class NCRYPT_KEY_HANDLE : SafeHandleZeroOrMinusOneIsInvalid
    {
        public NCRYPT_KEY_HANDLE() : base(true) { }

        /// <summary>
        /// Only a zero handle counts as invalid, so a value of -1 is treated as a live handle that
        /// will be freed.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;

        /// <summary>
        /// Release reports success only when NCryptFreeObject returns a zero status.
        /// </summary>
        protected override bool ReleaseHandle() => NCryptFreeObject(handle) == 0;
    }

    [SecurityCritical]
    public sealed class NCRYPT_PROV_HANDLE : SafeHandleZeroOrMinusOneIsInvalid
    {
        public NCRYPT_PROV_HANDLE() : base(true) { }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle() => NCryptFreeObject(handle) == 0;
    }

    [DllImport(LIBRARY, CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(
        [Out] out NCRYPT_PROV_HANDLE phProvider,
        string pszProviderName,
        uint dwFlags);

    [DllImport(LIBRARY, CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(
        NCRYPT_PROV_HANDLE hProvider,
        IntPtr hImportKey,
        string pszBlobType,
        IntPtr pParameterList,
        out NCRYPT_KEY_HANDLE phKey,
        [MarshalAs(UnmanagedType.LPArray)] byte[] pbData,
        int cbData,
        uint dwFlags);

    [DllImport(LIBRARY)]
    public static extern uint NCryptEncrypt(
        NCRYPT_KEY_HANDLE hKey,
        [MarshalAs(UnmanagedType.LPArray)] byte[] pbInput,
        int cbInput,
        IntPtr pPaddingInfo,
        [MarshalAs(UnmanagedType.LPArray)] byte[] pbOutput,
        int cbOutput,
        out int pcbResult,
        int dwFlags);

    [DllImport(LIBRARY)]
    public static extern uint NCryptFreeObject(IntPtr hObject);

    /// <summary>
    /// Header of a CNG RSA key blob; the count fields give the byte lengths of the exponent,
    /// modulus and primes that follow it in order.
    /// </summary>
    public struct BCRYPT_RSAKEY_BLOB
    {
        public uint Magic;
        public int BitLength;
        public int cbPublicExp;
        public int cbModulus;
        public int cbPrime1;
        public int cbPrime2;
    }

    public static void ThrowOnError(uint error)
    {
        // Zero means success; any other status is thrown with its decimal value as the message.
        if (error != 0)
            throw new InvalidOperationException(error.ToString());
    }
}
