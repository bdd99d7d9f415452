/*
 * Acts as a cross-process lock by keeping a file open for writing with only read sharing, so a
 * second Acquire on the same path fails with a sharing violation. The holder's text is written
 * into the file so that a failed caller can read it back and report it.
 */
using System;
using System.IO;
using System.Text;
using RalviRio.Storage;
using System.Runtime.InteropServices;

namespace FolderCaching
{
	/// <summary>
	/// File-based critical section implementation.
	/// </summary>
	public class FileLock : IDisposable
	{
		#region Members

		private const int HResultSharingViolation = -2147024864;

		private string mLockingFile = null;
		private FileStream mLockingStream = null;
		private string mLockedObject = null;
		private string mLockingObject = null;

		#endregion

		#region Constructor

		public FileLock( string path, string lockedObject, string lockingObject )
		{
			mLockingFile = path;
			mLockedObject = lockedObject;
			mLockingObject = lockingObject;
		}

		#endregion

		#region Acquire/Release Methods

		public void Acquire()
		{
			// Acquire does nothing while this instance already holds the lock.
			if ( mLockingStream == null )
			{
				try
				{
					mLockingStream = new FileStream( mLockingFile, FileMode.Create, FileAccess.Write, FileShare.Read, 256, FileOptions.DeleteOnClose );
					StreamWriter sw = new StreamWriter( mLockingStream, Encoding.UTF8 );
					// The writer is not disposed, because that would close the lock stream. Flush
					// makes the text readable by others.
					sw.Write( mLockingObject );
					sw.Flush();
				}
				catch ( IOException ex )
				{
					if ( Marshal.GetHRForException( ex ) == HResultSharingViolation )
					{
						throw new ApplicationException( SR.FSLockAcquireFailed( mLockedObject, GetLockingObject() ), ex );
					}
					else
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Retrieves the lock information from the lockfile. This is ment to be used after FSLockAcquireFailed
		/// to report information about the process / thread holding the lock
		/// </summary>
		private string GetLockingObject()
		{
			try
			{
				// Delete and ReadWrite sharing are needed to open a file the holder has open for
				// writing with DeleteOnClose.
				using ( FileStream fs = new FileStream( mLockingFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.None | FileShare.ReadWrite | FileShare.Delete ) )
				{
					using ( StreamReader sr = new StreamReader( fs ) )
					{
						string info = sr.ReadToEnd().Trim();
						if ( string.IsNullOrEmpty( info ) )
						{
							return SR.FSLockLockingObjectUnknown;
						}
						else
						{
							return info;
						}
					}
				}
			}
			catch
			{
				return SR.FSLockLockingObjectUnknown;
			}
		}

		public void Release()
		{
			if ( mLockingStream != null )
			{
				// Closing the stream deletes the file, and clearing the field allows Acquire to be
				// called again.
				mLockingStream.Close();
				mLockingStream = null;
			}
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Release();
		}

		#endregion
	}
}
