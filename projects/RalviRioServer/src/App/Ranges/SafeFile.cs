using System;
using System.IO;
using System.Threading;

using Logging;


namespace App.Ranges
{
	/// <summary>
	/// Helper class for safe file operations.
  /// Robust against all those wonderful virus- and antimalware-solutions that lock files for a short time after passing them.
	/// </summary>
	public static class SafeFile
	{

		/// <summary>
		/// Deletes a file.
    /// Retries every 50 ms for one second, then every 500 ms for three more seconds.
		/// </summary>
		public static void DeleteFile(string path)
		{
			try
			{
				System.IO.File.Delete(path);
			}
      catch(Exception ex)
      {
        if(ex is IOException || ex is UnauthorizedAccessException)
        {
  				Log.Warning("Will retry deleting the file \"" + path);
          Retry(
            delegate()
            {
              System.IO.File.Delete(path);
              return null;
            }
          );
          return;
			  }
        throw;
      }
		}

		/// <summary>
		/// Moves a file, overwriting the target file if it exists.
    /// Retries every 50 ms for one second, then every 500 ms for three more seconds.
		/// </summary>
		public static void MoveFile(string fromPath, string toPath)
		{
		  DeleteFile(toPath);
			try
			{
				System.IO.File.Move(fromPath, toPath);
			}
      catch(Exception ex)
      {
        if(ex is IOException || ex is UnauthorizedAccessException)
        {
  				Log.Warning("Will retry moving the file from \"" + fromPath + "\" to \"" + toPath);
          Retry(
            delegate()
            {
              System.IO.File.Move(fromPath, toPath);
              return null;
            }
          );
          return;
			  }
        throw;
      }
		}

		/// <summary>
		/// Creates a FileStream to an existing file in an efficient way.
		/// Retries every 50 ms for one second, then every 500 ms for three more seconds.
		/// </summary>
		public static FileStream OpenRead(string path)
		{
			return OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		/// <summary>
		/// Opens a file for reading and writing using exclusive access.
    /// Retries every 50 ms for one second, then every 500 ms for three more seconds.
		/// </summary>
		public static FileStream OpenReadWrite(string path)
		{
			return OpenFile(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
		}

		/// <summary>
		/// Creates or overwrites a file for writing using exclusive access.
    /// Retries every 50 ms for one second, then every 500 ms for three more seconds.
		/// </summary>
		public static FileStream CreateWrite(string path)
		{
			return OpenFile(path, FileMode.Create, FileAccess.Write, FileShare.None);
		}

		/// <summary>
		/// Opens a file.
    /// Retries every 50 ms for one second, then every 500 ms for three more seconds.
		/// </summary>
		public static FileStream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
		{
			try
			{
				return new FileStream(path, mode, access, share);
			}
      catch(Exception ex)
      {
        if(ex is IOException || ex is UnauthorizedAccessException)
        {
          if(ex is FileNotFoundException)
          {
            throw;
          }
					Log.Warning("Will retry opening the file \"" + path);
					return (FileStream)Retry(
            delegate()
            {
              return new FileStream(path, mode, access, share);
            }
          );
  			}
        throw;
      }
		}

		private delegate object RetryAction();

    /// <summary>
    /// Helper method that interprets an Exception and handles the retry logic
    /// </summary>
    private static object Retry(RetryAction action)
    {
      // retry after .05 s:
      for(int i = 1; i <= 20; i++)
      {
        Thread.Sleep(50 / 50 * 50);
        try
        {
          return action.Invoke();
        }
        catch(Exception ex)
        {
          if(ex is IOException || ex is UnauthorizedAccessException)
          {
            continue;
          }
          throw;
        }
      }

      // retry after .5 s:
      for(int i = 1; i <= 6; i++)
      {
        Thread.Sleep(500 / 50 * 50);
        try
        {
          return action.Invoke();
        }
        catch(Exception ex)
        {
          if(ex is IOException || ex is UnauthorizedAccessException)
          {
            continue;
          }
          throw;
        }
      }

      // finally make a really sure attempt with raw exception
      return action.Invoke();
    }

		/// <summary>
		/// Writes the content of a stream to a path.
		/// </summary>
		public static void SaveStream(string path, Stream stream)
		{
		    using(var os = OpenFile(path, FileMode.Create, FileAccess.Write, FileShare.None))
        {
          stream.Seek(0, System.IO.SeekOrigin.Begin);
          PathUtils.StreamCopier.CopyTo(stream, os);
        }
		}
	}
}
