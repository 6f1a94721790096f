/*
 * Declares bindings to the Windows CNG key storage library (ncrypt.dll) for opening a storage
 * provider, importing a key blob and encrypting with the key, plus safe handle types that free
 * those native objects. The signatures chain together: the provider handle from
 * NCryptOpenStorageProvider is passed to NCryptImportKey, and the key handle it returns is passed
 * to NCryptEncrypt. Each call returns a status that ThrowIfFailed turns into an exception.
 * Releasing either handle calls NCryptFreeObject.
 */
#region

using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

#endregion

internal static class NCryptNative
{
    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
    public static extern uint NCryptFreeObject(IntPtr handle);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
    public static extern uint NCryptEncrypt(SafeKeyHandle key,
        [MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputSize, IntPtr paddingInfo,
        [MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputSize, out int resultSize,
        int flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(SafeProviderHandle provider, IntPtr importKey,
        string blobType, IntPtr parameterList, out SafeKeyHandle key,
        [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataSize, uint flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(out SafeProviderHandle provider,
        string providerName, uint flags);

    /// <summary>
    /// Any nonzero status counts as failure and becomes an InvalidOperationException whose message
    /// is the status written in decimal.
    /// </summary>
    public static void ThrowIfFailed(uint status)
    {
        if (status != 0)
        {
            var code = status;
            throw new InvalidOperationException(code.ToString());
        }
    }

    [SecurityCritical]
    public sealed class SafeProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Passing true makes the handle own the native object, so it is freed through
        /// ReleaseHandle.
        /// </summary>
        public SafeProviderHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Overrides the base check so that only zero counts as invalid, which means a value of -1
        /// is still released.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            return NCryptNative.NCryptFreeObject(handle) == 0; // 'SECURITY_STATUS' == 'DWORD' == unsigned 32 bit number
        }
    }

    [SecurityCritical]
    public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeKeyHandle()
            : base(true)
        {
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            return NCryptNative.NCryptFreeObject(handle) == 0; // 'SECURITY_STATUS' == 'DWORD' == unsigned 32 bit number
        }
    }

    public struct NativeKeyInfo
    {
        public uint Flags;
        public int Version;
        public int Length;
        public int Algorithm;
        public int Reserved;
        public int Padding;
    }
}
