/*
 * Declares P/Invoke bindings to the Windows CNG key storage library, ncrypt.dll, for opening a
 * storage provider, importing a key blob into it and encrypting with the resulting key. The
 * provider handle from NCryptOpenStorageProvider is passed to NCryptImportKey, whose key handle is
 * then passed to NCryptEncrypt. Both handle types free their native object through
 * NCryptFreeObject when released. ThrowOnError turns any nonzero status into an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

internal static class NCryptNative
{
	[SecurityCritical]
	public sealed class SafeNCryptProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// Only zero counts as invalid here, so a handle value of -1 is still treated as live and
		/// will be released.
		/// </summary>
		public override bool IsInvalid => handle == IntPtr.Zero;

		public SafeNCryptProviderHandle()
			: base(ownsHandle: true)
		{
		}

		protected override bool ReleaseHandle()
		{
			// Release reports success only when the native free returns status zero.
			return NCryptFreeObject(handle) == 0;
		}
	}

	[SecurityCritical]
	public sealed class SafeNCryptKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		public override bool IsInvalid => handle == IntPtr.Zero;

		public SafeNCryptKeyHandle()
			: base(ownsHandle: true)
		{
		}

		protected override bool ReleaseHandle()
		{
			return NCryptFreeObject(handle) == 0;
		}
	}

	public struct CryptBufferHeader
	{
		public uint Size;

		public int Magic;

		public int Version;

		public int KeyBits;

		public int PayloadLength;

		public int Flags;
	}

	[DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
	public static extern uint NCryptFreeObject(IntPtr obj);

	[DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
	public static extern uint NCryptEncrypt(SafeNCryptKeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputSize, IntPtr paddingInfo, [MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputSize, out int resultSize, int flags);

	[DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
	public static extern uint NCryptImportKey(SafeNCryptProviderHandle provider, IntPtr importKey, string blobType, IntPtr parameterList, out SafeNCryptKeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataSize, uint flags);

	[DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
	public static extern uint NCryptOpenStorageProvider(out SafeNCryptProviderHandle provider, string providerName, uint flags);

	public static void ThrowOnError(uint status)
	{
		if (status != 0)
		{
			uint value = status;
			// The message carries just the decimal status code.
			throw new InvalidOperationException(value.ToString());
		}
	}
}
