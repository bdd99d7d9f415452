/*
 * Keeps the audit log as daily, size-capped, XTS-encrypted files in one directory and reads,
 * deletes and dates them on request. The constructor takes a lock file in the directory, and every
 * public operation then runs under _syncObj. WriteEvent keeps at most one file open, opening or
 * rotating it when the event's day changes or the file reaches 100 MB. ReadEvents,
 * DeleteLogFilesFor and GetOldestLogFileDate scan the directory's top-level *.log files and take
 * each file's day from its name. The reading and date helpers also accept names without the
 * leading "c" and read those without decryption.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Rebex.Security;

internal sealed class FileSystemAuditLogProvider : IAuditLogStore, IDisposable
{
	/// <summary>
	/// Size at or above which the current file is not reused and the next index is opened.
	/// </summary>
	private const long SizeThreshold = 100L * 1024L * 1024L; // 100 megabytes.

	private string _path;
	private LockFile _fslock;
	private byte[] _encryptionkey;

	/// <summary>
	/// Guards the open file, its writer, its date and _isDisposed across writes, reads, deletes and
	/// Dispose.
	/// </summary>
	private object _syncObj;
	private bool _isDisposed;
	/// <summary>
	/// Day of the open log file; null whenever no file is open, which makes the next WriteEvent
	/// open one.
	/// </summary>
	private DateTime? _currentLogFileDate;
	/// <summary>
	/// Once open, this is the XtsStream wrapped around the FileStream, not the raw file.
	/// </summary>
	private Stream _currentLogFile;
	private AuditLogWriter _currentLogFileWriter;

	/// <summary>
	/// Both arguments must be non-null; the directory is created if missing and the lock file is
	/// acquired before any log access.
	/// </summary>
	public FileSystemAuditLogProvider(string path, byte[] encryptionkey)
	{
		if (path == null)
		{
			throw new ArgumentNullException("path");
		}
		if (encryptionkey == null)
		{
			throw new ArgumentNullException("encryptionkey");
		}

		_encryptionkey = encryptionkey;
		_path = path;
		Directory.CreateDirectory(_path);

		_fslock = new LockFile(Path.Combine(_path, "RalviRioFileSystemAuditLog.lock"), "Audit Log", "RalviRio Process with PID " + Process.GetCurrentProcess().Id + " on " + Environment.MachineName);
		_fslock.Acquire();

		_syncObj = new object();
		_isDisposed = false;
	}

	/// <summary>
	/// After this, WriteEvent, ReadEvents, DeleteLogFilesFor and GetOldestLogFileDate throw
	/// ObjectDisposedException.
	/// </summary>
	void IDisposable.Dispose()
	{
		lock (_syncObj)
		{
			Close();
			DisposeHelper.DisposeAndNull(ref _fslock);
			_isDisposed = true;
		}
	}

	/// <summary>
	/// The writer is flushed before the stream under it is disposed, so buffered records reach the
	/// file; clearing the date forces the next write to reopen.
	/// </summary>
	private void Close()
	{
		if (_currentLogFileWriter != null)
		{
			_currentLogFileWriter.Flush();
			_currentLogFileWriter = null;
		}
		DisposeHelper.DisposeAndNull(ref _currentLogFile);
		_currentLogFileDate = null;
	}

	/// <summary>
	/// Produces a name of the form c, the day, an underscore, the index and ".log", in the
	/// invariant culture.
	/// </summary>
	private static string CreateFileName(DateTime date, int index)
	{
		return date.ToString("cyyyy-MM-dd", CultureInfo.InvariantCulture) + "_"
			+ index.ToString(CultureInfo.InvariantCulture) + ".log";
	}

	private static string CreateFileSearchPattern(DateTime date)
	{
		return date.ToString("cyyyy-MM-dd", CultureInfo.InvariantCulture) + "_*.log";
	}

	/// <summary>
	/// Describes the directory and pattern to consumers as a single non-recursive entry; it does
	/// not list individual files.
	/// </summary>
	AuditLogFile[] IAuditLogStore.GetFileList()
	{
		var flp = new AuditLogFile();
		flp.LogicalPath = "Audit Log";
		flp.PhysicalPath = _path;
		flp.PhysicalNamePattern = "*.log";
		flp.Recursive = false;
		return new AuditLogFile[] { flp };
	}

	void IAuditLogStore.WriteEvent(DateTime timestamp, string eventType, string userName, bool success, string[] propertyNames, string[] propertyValues)
	{
		lock (_syncObj)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException("FileSystemAuditLogProvider");
			}

			var requiredDate = timestamp.Date;

			// Rotates when no file is open, when the event's day differs from the open file's day,
			// or when the open stream has reached 100 MB.
			if (!_currentLogFileDate.HasValue || _currentLogFileDate.Value != requiredDate || _currentLogFile.Length >= SizeThreshold)
			{
				Close();

				// With no existing file for the day, index 1 is used.
				var maxIndex = 1;
				foreach (var existingFileInfo in new DirectoryInfo(_path).GetFiles(CreateFileSearchPattern(requiredDate), SearchOption.TopDirectoryOnly))
				{
					// Strips the 12-character prefix and the ".log" suffix, so a 17-character name
					// yields the index text of length 1, for example "3"; NumberStyles.None
					// accepts digits only, so other names are ignored.
					if (Int32.TryParse(existingFileInfo.Name.Substring("cyyyy-MM-dd_".Length, existingFileInfo.Name.Length - "cyyyy-MM-dd_.log".Length), NumberStyles.None, CultureInfo.InvariantCulture, out var thisIndex))
					{
						maxIndex = Math.Max(maxIndex, thisIndex);
					}
				}

				var indexToUse = maxIndex;
				var requiredPath = Path.Combine(_path, CreateFileName(requiredDate, indexToUse));

				// If the highest-numbered file of the day is already full, the next index is
				// opened instead of reopening that file.
				if (File.Exists(requiredPath) && new FileInfo(requiredPath).Length >= SizeThreshold)
				{
					indexToUse++;
					requiredPath = Path.Combine(_path, CreateFileName(requiredDate, indexToUse));
				}

				bool hasTriedToCreateFile = false;
				while (_currentLogFileWriter == null)
				{
					try
					{
						// Set before opening so the date matches the file; the catch's Close
						// clears it again on failure.
						_currentLogFileDate = requiredDate;
						_currentLogFile = new FileStream(requiredPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
						_currentLogFile = new XtsStream(
							_currentLogFile,
							_encryptionkey,
							CryptoSettings.XtsStreamDefaultSettings);
						_currentLogFileWriter = new AuditLogWriter(_currentLogFile);
					}
					catch (Exception ex)
					{
						// We cannot open or create the required log file. Perhaps a third party logfile writes file into our directory,
						// beating us in the serialization order. So let's try with a new index.

						Logger.Exception("FileSystemAuditLogProvider.WriteEvent:OpenOrCreateLogFile", ex);
						Close();

						// Only one retry with the next index is made; a second failure propagates
						// to the caller with no file open.
						if (hasTriedToCreateFile)
						{
							throw;
						}
						indexToUse++;
						requiredPath = Path.Combine(_path, CreateFileName(requiredDate, indexToUse));
						hasTriedToCreateFile = true;
					}
				}
			}

			// Names and values are paired by position, so propertyValues must be at least as long
			// as propertyNames.
			var valueDictionary = new RecoveryProperties();
			for (var i = 0; i < propertyNames.Length; ++i)
			{
				valueDictionary[propertyNames[i]] = propertyValues[i];
			}

			// The three header fields are written in the order eventType, userName, outcome, which
			// ReadEventsFromStream reads back by index.
			_currentLogFileWriter.Write(timestamp, new string[] { eventType, userName, success ? "SUCCESS" : "FAILURE" }, valueDictionary.Serialize());
		}
	}

	void IAuditLogStore.ReadEvents(DateTime fromTimestampIncluding, DateTime toTimestampExcluding, string filterEventType, string filterUserName, bool? filterSuccess, Func<AuditEventRecord, bool> callback)
	{
		lock (_syncObj)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException("FileSystemAuditLogProvider");
			}

			// Flushes and releases the write handle, since readers open files with FileShare.Read;
			// the next WriteEvent reopens a file.
			Close();

			var firstInterestingDate = fromTimestampIncluding.Date;
			// An exclusive end at exactly midnight makes the previous day the last one; for
			// example an end at 13:00 keeps that same day, while an end at midnight of the
			// following day keeps the day before it.
			var lastInterestingDate = (toTimestampExcluding.Date == toTimestampExcluding) ? toTimestampExcluding.Date.AddDays(-1) : toTimestampExcluding.Date;

			var filterSuccessString = filterSuccess.HasValue ? (filterSuccess.Value ? "SUCCESS": "FAILURE") : null;

			foreach (var fileInfo in new DirectoryInfo(_path).GetFiles("*.log", SearchOption.TopDirectoryOnly))
			{
				CancellationGuard.SafeToCancel();

				// A false result means the callback asked to stop, so no further files are read.
				if (!ReadEvents(fileInfo, firstInterestingDate, lastInterestingDate, fromTimestampIncluding, toTimestampExcluding, filterEventType, filterUserName, filterSuccessString, callback))
				{
					return;
				}
			}
		}
	}

	private bool ReadEvents(FileInfo fileInfo, DateTime firstInterestingDate, DateTime lastInterestingDate, DateTime fromTimestampIncluding, DateTime toTimestampExcluding, string filterEventType, string filterUserName, string filterSuccessString, Func<AuditEventRecord, bool> callback)
	{
		// A leading "c" marks an encrypted file; names without it are parsed from the first
		// character and read as plain streams.
		var isEncrypted = fileInfo.Name.StartsWith("c");

		var prefix = isEncrypted ? "c" : "";

		// The length check keeps Substring in range; unparsable names and days outside the range
		// are skipped and count as continuing.
		if (fileInfo.Name.Length >= (prefix + "yyyy-MM-dd").Length
			&& DateTime.TryParseExact(fileInfo.Name.Substring(prefix.Length, "yyyy-MM-dd".Length), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
			&& date >= firstInterestingDate && date <= lastInterestingDate)
		{
			try
			{
				Stream s = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
				if (isEncrypted)
				{
					try
					{
						// If wrapping fails, the FileStream is disposed here because the using
						// block is not yet reached.
						s = new XtsStream(s, _encryptionkey, CryptoSettings.XtsStreamDefaultSettings);
					}
					catch
					{
						s.Dispose();
						throw;
					}
				}
				using (s)
				{
					if (!ReadEventsFromStream(s, fromTimestampIncluding, toTimestampExcluding, filterEventType, filterUserName, filterSuccessString, callback))
					{
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
				// Wraps any failure with the file name and encryption flag, keeping the original
				// as the inner exception.
				throw new Exception(string.Format("An error occurred while reading the log file {0} (encrypted={1}). {2}", fileInfo.Name, isEncrypted, ExceptionFormatter.Format(ex)), ex);
			}
		}

		return true;
	}

	private bool ReadEventsFromStream(Stream fs, DateTime fromTimestampIncluding, DateTime toTimestampExcluding, string filterEventType, string filterUserName, string filterSuccessString, Func<AuditEventRecord, bool> callback)
	{
		var alir = new AuditLogReader(fs, fromTimestampIncluding, toTimestampExcluding);

		while (alir.Read())
		{
			// Records with fewer than three fields are skipped.
			if (alir.FieldCount >= 3)
			{
				var eventType = alir.ReadField(0);
				var userName = alir.ReadField(1);
				var success = alir.ReadField(2);

				if (filterEventType != null && eventType != filterEventType) continue;
				if (filterUserName != null && userName != filterUserName) continue;
				if (filterSuccessString != null && success != filterSuccessString) continue;

				// Only the exact text "SUCCESS" counts as success.
				var item = new AuditEventRecord(alir.Timestamp, eventType, userName, success == "SUCCESS", alir.ReadPayload());
				if (!callback(item))
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Deletes all log files of the given day (including multiple file chunks and legacy files) from the filesystem.
	/// Stops after the first file that could not be deleted.
	/// </summary>
	public IEnumerable<(string FilePath, Exception FailureException)> DeleteLogFilesFor(DateTime date)
	{
		// As an iterator, nothing here runs, not even the disposed check, until enumeration
		// starts, and the lock is held while the caller handles each yielded item.
		lock (_syncObj)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException("FileSystemAuditLogProvider");
			}

			Exception failureException;

			// Matches both encrypted and unencrypted names whose parsed day equals the given day,
			// ignoring time of day.
			foreach (var fileInfo in new DirectoryInfo(_path).GetFiles("*.log", SearchOption.TopDirectoryOnly)
				.Select(fileInfo => new AuditLogFileInfo(fileInfo))
				.Where(derivedInfo => derivedInfo.ParsedSuccessfully && derivedInfo.AuditDate.Date == date.Date))
			{
				failureException = null;
				try
				{
					FileOperations.DeleteFile(fileInfo.FileInfo.FullName);
				}
				catch (Exception ex)
				{
					Logger.Exception("FileSystemAuditLogProvider.DeleteLogFilesFor:DeleteFile " + fileInfo.FileInfo.FullName, ex);
					failureException = ex;
				}

				// Each attempted file is yielded with its exception, or with null on success,
				// before the loop decides whether to stop.
				yield return (FilePath: fileInfo.FileInfo.FullName, FailureException: failureException);

				if (failureException != null)
				{
					// we encountered an error.
					break;
				}
			}
		}
	}

	/// <summary>
	/// Get the date of the oldest log file. Throws exception if it encounters any error in the process.
	/// </summary>
	/// <returns>Oldest log file date.</returns>
	public DateTime GetOldestLogFileDate()
	{
		lock (_syncObj)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException("FileSystemAuditLogProvider");
			}

			// Min on an empty sequence throws InvalidOperationException, so a directory with no
			// parsable log names does not return a date.
			return new DirectoryInfo(_path).GetFiles("*.log", SearchOption.TopDirectoryOnly)
				.Select(fileInfo => new AuditLogFileInfo(fileInfo))
				.Where(derivedInfo => derivedInfo.ParsedSuccessfully)
				.Min(auditInfo => auditInfo.AuditDate);
		}
	}

	// Helper for getting the date from an audit log file name.
	private class AuditLogFileInfo
	{
		/// <summary>
		/// When the name does not parse, IsEncrypted and AuditDate keep their defaults and
		/// ParsedSuccessfully is false.
		/// </summary>
		public AuditLogFileInfo(FileInfo fileInfo)
		{
			FileInfo = fileInfo;
			ParsedSuccessfully = TryGetFromFileInfo(fileInfo, out var auditDate, out var isEncrypted);
			if (ParsedSuccessfully)
			{
				IsEncrypted = isEncrypted;
				AuditDate = auditDate;
			}
		}

		public FileInfo FileInfo { get; }

		public bool ParsedSuccessfully { get; private set; }

		public bool IsEncrypted { get; private set; }

		public DateTime AuditDate { get; private set; }

		/// <summary>
		/// Uses the same name rule as the private ReadEvents: optional "c" prefix followed by the
		/// day.
		/// </summary>
		private bool TryGetFromFileInfo(FileInfo fileInfo, out DateTime date, out bool isEncrypted)
		{
			isEncrypted = fileInfo.Name.StartsWith("c");

			var prefix = isEncrypted ? "c" : "";

			if (fileInfo.Name.Length < (prefix + "yyyy-MM-dd").Length)
			{
				date = default(DateTime);
				return false;
			}

			return DateTime.TryParseExact(fileInfo.Name.Substring(prefix.Length, "yyyy-MM-dd".Length), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
		}
	}
}
