/*
 * Computes the hash through a native CryptoAPI handle. Initialize, which the constructor runs,
 * destroys any previous handle, creates a new one from the shared GOST provider and tags it with
 * the parameter set OID. HashCore then feeds bytes into that handle, and HashFinal reads back the
 * 32-byte value. Dispose or the finalizer frees the handle exactly once.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;

namespace Rebex.Security.Cryptography
{
	public class GOST3411CryptoServiceProvider : Rebex.Security.Cryptography.GOST3411
	{
		/// <summary>
		/// Native hash handle, zero when none exists; this instance owns it and replaces it on
		/// every Initialize.
		/// </summary>
		private IntPtr Hash;
		private bool IsDisposed;
	
		/// <summary>
		/// Initializes a new instance of the <see cref="GOST3411CryptoServiceProvider"/> class.
		/// </summary>
		public GOST3411CryptoServiceProvider()
		{
			IsDisposed = false;
			Initialize();
		}

		/// <summary>
		/// Initializes an instance of <see cref="HashAlgorithm"/>.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
		public override void Initialize()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(null, "Object was disposed.");
			}

			// Destroying the old handle first keeps repeated initialization from leaking native
			// hashes, since the out parameter below overwrites the field.
			if (Hash != IntPtr.Zero)
			{
				CryptoApi.CryptDestroyHash(Hash);
			}

			IntPtr Provider = Rebex.Security.Cryptography.CryptoBase.GetGostProvider();
			
			// create hash instance
			if (CryptoApi.CryptCreateHash(Provider, 32798, IntPtr.Zero, 0, out Hash) == CryptoApi.FALSE)
			{
				throw new CryptographicException(string.Format("Unable to create hash ({0}).", Marshal.GetLastWin32Error()));
			}

			// set parameter set
			byte[] ParameterSet = System.Text.Encoding.ASCII.GetBytes(ParameterSetValue + "\0");
			if (CryptoApi.CryptSetHashParam(Hash, CryptoApi.HP_OID, ParameterSet, 0) == CryptoApi.FALSE)
			{
				throw new CryptographicException(string.Format("Unable to set hash parameter ({0}).", Marshal.GetLastWin32Error()));
			}
		}

		/// <summary>
		/// Hashes the specified string.
		/// </summary>
		/// <param name="array">The buffer which contains the data to be hashed.</param>
		/// <param name="ibStart">The byte position in <c>array</c> from which to begin using data.</param>
		/// <param name="cbSize">The number of bytes in <c>array</c> to use as data.</param>
		[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(null, "Object was disposed.");
			}

			// no data to hash
			if (cbSize == 0) return;

			// copy data starting at ibStart
			if (ibStart > 0)
			{
				byte[] tmp = array;
				array = new byte[cbSize];
				Array.Copy(tmp, ibStart, array, 0, cbSize);
			}

			// hash the data
			if (CryptoApi.CryptHashData(Hash, array, cbSize, 0) == CryptoApi.FALSE)
			{
				throw new CryptographicException(string.Format("Unable to hash data ({0}).", Marshal.GetLastWin32Error()));
			}
		}

		/// <summary>
		/// Finalizes the hash operation.
		/// </summary>
		/// <returns>
		/// The calculated hash code.
		/// </returns>
		[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
		protected override byte[] HashFinal()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(null, "Object was disposed.");
			}

			//  get the hash value
			byte[] Result = new byte[32];
			int length = Result.Length;
			if (CryptoApi.CryptGetHashParam(Hash, CryptoApi.HP_HASHVAL, Result, ref length, 0) == CryptoApi.FALSE)
			{
				throw new CryptographicException(string.Format("Unable to get the hash value ({0}).", Marshal.GetLastWin32Error()));
			}

			return Result;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="GOST3411"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">flag specifying whether to release managed resources.</param>
		[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}
			// The flag is set before freeing, so a second Dispose or the finalizer's Clear returns
			// early and the handle is never destroyed twice.
			IsDisposed = true;
			
			if (Hash == IntPtr.Zero)
			{
				return;
			}

			try
			{
				CryptoApi.CryptDestroyHash(Hash);
			}
			catch
			{
				// don't care
			}
			finally
			{
				Hash = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="GOST3411"/>.
		/// </summary>
		~GOST3411CryptoServiceProvider()
		{
			// Clear routes into Dispose, so the native handle is still freed at collection when
			// Dispose was never called.
			Clear();
		}
	}
}
