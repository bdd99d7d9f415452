/*
 * Keeps an in-memory two-way map between folder names and folder IDs for one file group. The maps
 * are loaded from the Folder table and from FolderCmb rows, where each FolderCmb row packs many
 * folders into one serialized FolderCombine blob. A named lock per file group guards the maps.
 * Lookups take it with the first argument false. ReInit, the second half of GetOrCreateFolder and
 * DeleteFolder take it with true, write to the database in a transaction and change the maps only
 * after commit. Once an insert brings Folder to 10000 rows, every Folder row is folded into one
 * new FolderCmb row and Folder is emptied.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;

internal sealed class FileGroupFolderManager : IDisposable
{
	/// <summary>
	/// Static, so all managers share it; it only grows, and it is guarded by locking the dictionary
	/// itself.
	/// </summary>
	private static Dictionary<string, string> FolderNamePool = new Dictionary<string, string>();

	private FileGroup2 _filegroup;

	private NamedLock _xlock;

	private const int DefaultTimeout = 10000;

	/// <summary>
	/// _names and _ids must stay mirror images: every name maps to one ID and that ID maps back to
	/// the same name.
	/// </summary>
	private Dictionary<string, long> _names = new Dictionary<string, long>();

	private Dictionary<long, string> _ids = new Dictionary<long, string>();

	public FileGroupFolderManager(FileGroup2 filegroup)
	{
		_filegroup = filegroup;
		// The lock name comes from the file group ID in invariant culture, so every manager for
		// the same file group uses the same named lock.
		_xlock = new NamedLock("ArchiveStore" + filegroup.FileGroupID.ToString(CultureInfo.InvariantCulture) + ".FolderCache", false);
		ReInit();
	}

	/// <summary>
	/// Returns the pooled instance of an equal string, adding the given one on first sight, so
	/// equal folder names share one string.
	/// </summary>
	private static string FolderNamePoolAdd(string name)
	{
		lock (FolderNamePool)
		{
			string pooledName;
			if (FolderNamePool.TryGetValue(name, out pooledName))
			{
				return pooledName;
			}
			FolderNamePool.Add(name, name);
			return name;
		}
	}

	public void ReInit()
	{
		// New maps are built in locals and swapped in only after the whole load commits, so a
		// failing query leaves the previous maps in use.
		using (var disposable = _xlock.Acquire(true, DefaultTimeout, false, false, "ReInit"))
		{
			var stopwatch = Stopwatch.StartNew();
			Dictionary<string, long> names;
			Dictionary<long, string> ids;
			using (var transaction = _filegroup.CreateTransaction(false))
			{
				using (var dbCommand = transaction.CreateCommand())
				{
					// Presizes both maps with the total folder count: the rows in Folder plus the
					// sum of FOLDERCOUNT over FolderCmb.
					dbCommand.CommandText = "SELECT SUM(CNT) FROM (SELECT COUNT(*) AS CNT FROM Folder UNION ALL SELECT SUM(FOLDERCOUNT) AS CNT FROM FOLDERCMB) SUBQ";
					var capacity = Convert.ToInt32(dbCommand.ExecuteScalar());
					names = new Dictionary<string, long>(capacity);
					ids = new Dictionary<long, string>(capacity);
				}
				using (var dbCommand2 = transaction.CreateCommand())
				{
					dbCommand2.CommandText = "SELECT FolderID, Name FROM Folder";
					using (var dbDataReader = dbCommand2.ExecuteReader())
					{
						while (dbDataReader.Read())
						{
							var key = dbDataReader.GetInt64(0);
							var folderName = FolderNamePoolAdd(dbDataReader.GetString(1));
							// Dictionary.Add throws on a duplicate ID or name, so inconsistent
							// data makes the load fail instead of overwriting an entry.
							ids.Add(key, folderName);
							names.Add(folderName, key);
						}
					}
				}
				using (var dbCommand3 = transaction.CreateCommand())
				{
					dbCommand3.CommandText = "SELECT Folders FROM FolderCmb";
					using (var dbDataReader2 = dbCommand3.ExecuteReader())
					{
						while (dbDataReader2.Read())
						{
							// Each FolderCmb blob expands into the same maps as plain Folder rows,
							// so callers can't tell where a folder is stored.
							var folderCombine = FolderCombine.Deserialize(ReadBytes(dbDataReader2, 0));
							foreach (var keyValuePair in folderCombine)
							{
								var folderName = FolderNamePoolAdd(keyValuePair.Value);
								ids.Add(keyValuePair.Key, folderName);
								names.Add(folderName, keyValuePair.Key);
							}
						}
					}
				}
				transaction.Commit();
			}
			_names = names;
			_ids = ids;
			Logger.Info("FileGroupFolderManager.ReInit took $", new object[]
			{
				stopwatch.Elapsed
			});
		}
	}

	/// <summary>
	/// The first call, with a null buffer, returns the column's total length. The loop then repeats
	/// reads because GetBytes may return fewer bytes than asked, and a zero-byte read before the
	/// end throws.
	/// </summary>
	private static byte[] ReadBytes(DbDataReader reader, int ordinal)
	{
		var length = (int)reader.GetBytes(ordinal, 0L, null, 0, 0);
		var buffer = new byte[length];
		var offset = 0;
		while (offset < length)
		{
			var bytesRead = (int)reader.GetBytes(ordinal, offset, buffer, offset, length - offset);
			if (bytesRead == 0)
			{
				throw new IOException("Read past EOF.");
			}
			offset += bytesRead;
		}
		return buffer;
	}

	public IEnumerable<string> FolderList()
	{
		List<string> result;
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "FolderList"))
		{
			// The keys are copied under the lock, so the caller can enumerate them after it is
			// released.
			result = new List<string>(_names.Keys);
		}
		return result;
	}

	public void FolderList(Action<IEnumerable<string>> callback)
	{
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "FolderList"))
		{
			// The callback gets the live key collection and runs while the lock is held, so it
			// must not keep the collection after it returns.
			callback(_names.Keys);
		}
	}

	public bool IsKnownFolder(string folder)
	{
		bool isInternalKnownFolder;
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "IsKnownFolder"))
		{
			isInternalKnownFolder = IsInternalKnownFolder(folder);
		}
		return isInternalKnownFolder;
	}

	private bool IsInternalKnownFolder(string folder)
	{
		return _names.ContainsKey(folder);
	}

	public bool TryGetFolder(string folder, out long folderId)
	{
		bool result;
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "TryGetFolder"))
		{
			result = _names.TryGetValue(folder, out folderId);
		}
		return result;
	}

	public long GetOrCreateFolder(string folder)
	{
		long result;
		// Fast path: an existing folder is found without taking the lock in write mode.
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "GetOrCreateFolder"))
		{
			if (_names.TryGetValue(folder, out result))
			{
				return result;
			}
		}
		// Another thread may have added the same folder between the two acquisitions, so the
		// lookup is repeated before inserting.
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "GetOrCreateFolder"))
		{
			if (_names.TryGetValue(folder, out result))
			{
				return result;
			}
			folder = FolderNamePoolAdd(folder);
			using (var transaction = _filegroup.CreateTransaction(true))
			{
				result = _filegroup.FolderManager_InsertFolder(transaction, folder);
				// The fold runs in the same transaction as the insert, so both commit or neither
				// does.
				InternalMaybeCreateFolderCombines(transaction);
				transaction.Commit();
			}
			// The maps change only after commit; a failed insert throws first and leaves them
			// untouched.
			_names.Add(folder, result);
			_ids.Add(result, folder);
		}
		return result;
	}

	/// <summary>
	/// Example: the insert that makes Folder hold 10000 rows copies all 10000 into one
	/// FolderCombine, stores it with its lowest ID, highest ID and count, then deletes every Folder
	/// row. The maps need no change because the same IDs and names still exist.
	/// </summary>
	private void InternalMaybeCreateFolderCombines(DatabaseTransaction tx)
	{
		using (var dbCommand = tx.CreateCommand())
		{
			dbCommand.CommandText = "SELECT COUNT(*) FROM Folder";
			if (Convert.ToInt64(dbCommand.ExecuteScalar()) < 10000L)
			{
				return;
			}
		}
		var folderCombine = new FolderCombine();
		using (var dbCommand = tx.CreateCommand())
		{
			dbCommand.CommandText = "SELECT FolderID, Name FROM Folder";
			using (var dbDataReader = dbCommand.ExecuteReader())
			{
				while (dbDataReader.Read())
				{
					var key = dbDataReader.GetInt64(0);
					var value = dbDataReader.GetString(1);
					folderCombine.Add(new KeyValuePair<long, string>(key, value));
				}
			}
		}
		_filegroup.FolderManager_InsertFolderCmb(tx, folderCombine.FromFolderID, folderCombine.ToFolderID, folderCombine.Count, folderCombine.Serialize());
		using (var dbCommand = tx.CreateCommand())
		{
			dbCommand.CommandText = "DELETE FROM Folder";
			dbCommand.ExecuteNonQuery();
		}
	}

	public void DeleteFolder(string folder, FolderDeleteOptions options)
	{
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "DeleteFolder"))
		{
			// Collects the IDs of every folder matched by FolderPath.StartsWith against the given
			// folder; a null folder selects every known folder.
			var list = new List<long>();
			foreach (var keyValuePair in _ids)
			{
				if (folder == null || FolderPath.StartsWith(keyValuePair.Value, folder))
				{
					list.Add(keyValuePair.Key);
				}
			}
			// Sorting lets BinarySearch work below and lets InternalDeleteFolders take the first
			// and last IDs as its range.
			list.Sort();
			if (EnumFlags.IsSet(options, FolderDeleteOptions.SkipNonEmptyFolders))
			{
				using (var transaction = _filegroup.CreateTransaction(false))
				{
					// A copy of the list is passed, so entries can be removed from list while
					// these batches are still being enumerated.
					foreach (var query in _filegroup.CreateCommaLists(new List<long>(list)))
					{
						using (var dbCommand = transaction.CreateCommand())
						{
							dbCommand.CommandText = "SELECT DISTINCT FolderID FROM Mail WHERE FolderID IN (" + query + ")";
							using (var dbDataReader = dbCommand.ExecuteReader())
							{
								while (dbDataReader.Read())
								{
									var item = dbDataReader.GetInt64(0);
									// A folder that still has mail is dropped from the delete set,
									// so only empty folders are deleted.
									var index = list.BinarySearch(item);
									if (index >= 0)
									{
										list.RemoveAt(index);
									}
								}
							}
						}
					}
					transaction.Commit();
				}
			}
			else
			{
				// Without SkipNonEmptyFolders, mail in any selected folder aborts the whole delete
				// before anything is removed; the scan stops at the first batch that has mail.
				var hasMails = false;
				using (var transaction = _filegroup.CreateTransaction(false))
				{
					foreach (var query in _filegroup.CreateCommaLists(new List<long>(list)))
					{
						using (var dbCommand = transaction.CreateCommand())
						{
							dbCommand.CommandText = "SELECT COUNT(*) FROM Mail WHERE FolderID IN (" + query + ")";
							if (Convert.ToInt64(dbCommand.ExecuteScalar()) > 0L)
							{
								hasMails = true;
								break;
							}
						}
					}
					transaction.Commit();
				}
				if (hasMails)
				{
					throw new Exception("The folder can't be deleted because it contains e-mail messages.");
				}
			}
			// An empty list skips the delete entirely, which also keeps InternalDeleteFolders from
			// reading list[0] on an empty list.
			if (list.Count > 0)
			{
				using (var transaction = _filegroup.CreateTransaction(true))
				{
					InternalDeleteFolders(transaction, list);
					transaction.Commit();
				}
				// The maps are updated only after the database delete commits.
				foreach (var folderID in list)
				{
					var key = _ids[folderID];
					_ids.Remove(folderID);
					_names.Remove(key);
				}
			}
		}
	}

	/// <summary>
	/// Requires a non-empty list sorted ascending. Deletes the IDs from Folder, then rewrites each
	/// FolderCmb row whose range may hold them. It removes matching entries, deletes a row left
	/// empty, and otherwise stores the new range, count and blob.
	/// </summary>
	private void InternalDeleteFolders(DatabaseTransaction tx, List<long> folderIDList)
	{
		foreach (var query in _filegroup.CreateCommaLists(new List<long>(folderIDList)))
		{
			using (var dbCommand = tx.CreateCommand())
			{
				dbCommand.CommandText = "DELETE FROM Folder WHERE FolderID IN (" + query + ")";
				dbCommand.ExecuteNonQuery();
			}
		}
		var minFolderID = folderIDList[0];
		var maxFolderID = folderIDList[folderIDList.Count - 1];
		var list = new List<KeyValuePair<long, FolderCombine>>();
		using (var dbCommand = tx.CreateCommand())
		{
			// A row is skipped only when its range lies wholly above the largest or below the
			// smallest deleted ID. Example: deleting IDs 5 and 90 also loads a row spanning
			// 40..60, but none of its entries match, so changed stays false and it is not written.
			dbCommand.CommandText = "SELECT FolderCmbID, Folders FROM FolderCmb WHERE NOT (FromFolderID > @MaxFolderID OR ToFolderID < @MinFolderID)";
			tx.AddParameterWithValue(dbCommand, "@MinFolderID", minFolderID);
			tx.AddParameterWithValue(dbCommand, "@MaxFolderID", maxFolderID);
			using (var dbDataReader = dbCommand.ExecuteReader())
			{
				while (dbDataReader.Read())
				{
					var key = dbDataReader.GetInt64(0);
					list.Add(new KeyValuePair<long, FolderCombine>(key, FolderCombine.Deserialize(ReadBytes(dbDataReader, 1))));
				}
			}
		}
		foreach (var keyValuePair in list)
		{
			var folderCombine = keyValuePair.Value;
			var changed = false;
			foreach (var folderID in folderIDList)
			{
				var index = folderCombine.FindIndex((KeyValuePair<long, string> m) => m.Key == folderID);
				if (index != -1)
				{
					folderCombine.RemoveAt(index);
					changed = true;
				}
			}
			if (changed)
			{
				if (folderCombine.Count == 0)
				{
					using (var dbCommand = tx.CreateCommand())
					{
						dbCommand.CommandText = "DELETE FROM FolderCmb WHERE FolderCmbID = @FolderCmbID";
						tx.AddParameterWithValue(dbCommand, "@FolderCmbID", keyValuePair.Key);
						dbCommand.ExecuteNonQuery();
						// continue skips the update, because the emptied row is already deleted.
						continue;
					}
				}
				using (var dbCommand = tx.CreateCommand())
				{
					dbCommand.CommandText = "UPDATE FolderCmb SET FromFolderID = @FromFolderID, ToFolderID = @ToFolderID, FolderCount = @FolderCount, Folders = @Folders WHERE FolderCmbID = @FolderCmbID";
					tx.AddParameterWithValue(dbCommand, "@FolderCmbID", keyValuePair.Key);
					tx.AddParameterWithValue(dbCommand, "@FromFolderID", folderCombine.FromFolderID);
					tx.AddParameterWithValue(dbCommand, "@ToFolderID", folderCombine.ToFolderID);
					tx.AddParameterWithValue(dbCommand, "@FolderCount", folderCombine.Count);
					tx.AddParameterWithValue(dbCommand, "@Folders", folderCombine.Serialize());
					dbCommand.ExecuteNonQuery();
				}
			}
		}
	}

	/// <summary>
	/// A null or empty folder returns an empty list here, while DeleteFolder treats null as every
	/// folder.
	/// </summary>
	public List<long> GetKnownFolderIDsByFolder(string folder)
	{
		var list = new List<long>();
		if (!string.IsNullOrEmpty(folder))
		{
			using (_xlock.Acquire(false, DefaultTimeout, false, false, "GetKnownFolderIDsByFolder"))
			{
				foreach (var keyValuePair in _names)
				{
					if (FolderPath.StartsWith(keyValuePair.Key, folder))
					{
						list.Add(keyValuePair.Value);
					}
				}
			}
		}
		return list;
	}

	public Dictionary<string, long> GetKnownFoldersByFolder(string folder)
	{
		var folders = new Dictionary<string, long>();
		if (!string.IsNullOrEmpty(folder))
		{
			using (_xlock.Acquire(false, DefaultTimeout, false, false, "GetKnownFoldersByFolder"))
			{
				foreach (var keyValuePair in _names)
				{
					if (FolderPath.StartsWith(keyValuePair.Key, folder))
					{
						folders.Add(keyValuePair.Key, keyValuePair.Value);
					}
				}
			}
		}
		return folders;
	}

	/// <summary>
	/// Throws, naming the folder and the file group, when the name is unknown instead of returning
	/// a default.
	/// </summary>
	public long this[string folder]
	{
		get
		{
			long result;
			using (_xlock.Acquire(false, DefaultTimeout, false, false, "Item"))
			{
				if (!_names.TryGetValue(folder, out result))
				{
					throw new Exception(string.Format("Folder '{0}' not found in Filegroup '{1}'", folder, _filegroup.Name));
				}
			}
			return result;
		}
	}

	public string this[long folderId]
	{
		get
		{
			string result;
			using (_xlock.Acquire(false, DefaultTimeout, false, false, "Item"))
			{
				if (!_ids.TryGetValue(folderId, out result))
				{
					throw new Exception(string.Format("Folder '{0}' not found in Filegroup '{1}'", folderId, _filegroup.Name));
				}
			}
			return result;
		}
	}

	public void Dispose()
	{
		// Releases the named lock; the manager must not be used afterwards.
		DisposeHelper.DisposeAndNull(ref _xlock);
	}
}
