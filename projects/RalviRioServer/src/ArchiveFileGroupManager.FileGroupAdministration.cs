/*
 * Manages the archive's file groups (archive stores): listing their files, attaching, creating,
 * renaming, changing state, detaching, upgrading, verifying and compacting them. Public methods
 * take `_xlock`: an exclusive hold for changes and a shared hold for reads. Most changes follow
 * the same sequence: write the `FileGroup` table of the master database in one transaction,
 * commit, invalidate the cached metadata list, then call `InternalSynchronizeFileGroups` so the
 * live instances in `_fileGroupInstances` match the table. Listing merges that cached metadata
 * (`_fileGroupsMetaData`, guarded by two locks) with live statistics from open instances and with
 * recorded open failures from `_fileGroupOpenFailureErrors`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;

internal sealed partial class ArchiveFileGroupManager : IDisposable, IInstanceInfo
{
	/// <summary>
	/// Builds the set of folder and file patterns that make up the archive on disk, grouped under
	/// logical paths. It lists the master database entries first, then the entries for each file
	/// group, then any files the audit log provider reports. When `excludeIndex` is true, the index
	/// data files are replaced by the single `IndexFolder.txt` entry for each store.
	/// </summary>
	public AuditLogFile[] StoreGetFileList(bool excludeIndex)
	{
		List<AuditLogFile> l = new List<AuditLogFile>();
		// The four master entries are all non-recursive patterns in `_fullPath`: the database
		// file, its key file, and the key file's `.*.bak` and `.*.tmp` companions.
		l.Add(new AuditLogFile()
		{
			LogicalPath = "Master Database",
			PhysicalPath = _fullPath,
			PhysicalNamePattern = DatabaseFileName,
			Recursive = false,
		});
		l.Add(new AuditLogFile()
		{
			LogicalPath = "Master Database",
			PhysicalPath = _fullPath,
			PhysicalNamePattern = DatabaseKeyFileName,
			Recursive = false,
		});
		l.Add(new AuditLogFile()
		{
			LogicalPath = "Master Database",
			PhysicalPath = _fullPath,
			PhysicalNamePattern = DatabaseKeyFileName + ".*.bak",
			Recursive = false,
		});
		l.Add(new AuditLogFile()
		{
			LogicalPath = "Master Database",
			PhysicalPath = _fullPath,
			PhysicalNamePattern = DatabaseKeyFileName + ".*.tmp",
			Recursive = false,
		});
		// `FileGroupList` takes its own shared hold on `_xlock`; passing false skips computing
		// store sizes.
		foreach (FileGroup fgm in FileGroupList(false))
		{
			// The store name goes through `FolderPath.EncodePart` before it becomes one part of
			// the logical path under `Archive Stores/`.
			string logicalPathPrefix = "Archive Stores/" + FolderPath.EncodePart(fgm.Name);
			// A `FileSystemFlat` store is covered by one recursive `*` entry on its
			// `DatabasePath`. The `continue` skips the database, content and index entries below.
			if (fgm.Properties.Type == "FileSystemFlat")
			{
				l.Add(new AuditLogFile()
				{
					LogicalPath = logicalPathPrefix,
					PhysicalPath = fgm.Properties.DatabasePath,
					PhysicalNamePattern = "*",
					Recursive = true,
				});
				continue;
			}
			// These four entries follow the master database layout, using the store's
			// `DatabaseName` with `.fdb`, `.key`, and the key's `.bak` and `.tmp` companions.
			if (null != fgm.Properties.DatabasePath)
			{
				l.Add(new AuditLogFile()
				{
					LogicalPath = logicalPathPrefix,
					PhysicalPath = fgm.Properties.DatabasePath,
					PhysicalNamePattern = fgm.Properties.DatabaseName + ".fdb",
					Recursive = false,
				});
				l.Add(new AuditLogFile()
				{
					LogicalPath = logicalPathPrefix,
					PhysicalPath = fgm.Properties.DatabasePath,
					PhysicalNamePattern = fgm.Properties.DatabaseName + ".key",
					Recursive = false,
				});
				l.Add(new AuditLogFile()
				{
					LogicalPath = logicalPathPrefix,
					PhysicalPath = fgm.Properties.DatabasePath,
					PhysicalNamePattern = fgm.Properties.DatabaseName + ".key.*.bak",
					Recursive = false,
				});
				l.Add(new AuditLogFile()
				{
					LogicalPath = logicalPathPrefix,
					PhysicalPath = fgm.Properties.DatabasePath,
					PhysicalNamePattern = fgm.Properties.DatabaseName + ".key.*.tmp",
					Recursive = false,
				});
			}
			// Content is matched recursively, since the `.dat`, `.rr` and `rr.prop` files may sit
			// in subfolders of `ContentPath`.
			if (null != fgm.Properties.ContentPath)
			{
				l.Add(new AuditLogFile()
				{
					LogicalPath = logicalPathPrefix,
					PhysicalPath = fgm.Properties.ContentPath,
					PhysicalNamePattern = "*.dat",
					Recursive = true,
				});
				l.Add(new AuditLogFile()
				{
					LogicalPath = logicalPathPrefix,
					PhysicalPath = fgm.Properties.ContentPath,
					PhysicalNamePattern = "*.rr",
					Recursive = true,
				});
				l.Add(new AuditLogFile()
				{
					LogicalPath = logicalPathPrefix,
					PhysicalPath = fgm.Properties.ContentPath,
					PhysicalNamePattern = "rr.prop",
					Recursive = true,
				});
			}
			if (null != fgm.Properties.IndexPath)
			{
				// Without exclusion, every `Index*.dat` file at the top of `IndexPath` is listed.
				// With exclusion, only the `IndexFolder.txt` file in that folder is kept.
				if (!excludeIndex)
				{
					l.Add(new AuditLogFile()
					{
						LogicalPath = logicalPathPrefix,
						PhysicalPath = fgm.Properties.IndexPath,
						PhysicalNamePattern = "Index*.dat",
						Recursive = false,
					});
				}
				else
				{
					l.Add(new AuditLogFile()
					{
						LogicalPath = logicalPathPrefix,
						PhysicalPath = fgm.Properties.IndexPath,
						PhysicalNamePattern = "IndexFolder.txt",
						Recursive = false,
					});
				}
			}
		}
		// The audit log provider is optional; when it is null, no extra files are added.
		if (_auditLogProvider != null)
		{
			l.AddRange(_auditLogProvider.GetFileList());
		}
		return l.ToArray();
	}

	#region File Group Management
	/// <summary>
	/// Holds the exclusive lock only around the internal attach, so the synchronization inside
	/// `InternalFileGroupAttach` also runs under that lock.
	/// </summary>
	public int FileGroupAttach(string name, FileGroupProperties properties, RalviRio.Common.Types.FileGroupState requestedState)
	{
		Logger.Info("Acquiring exclusive access to the archive...");
		int fileGroupId;
		using (_xlock.Acquire(true, DefaultTimeout, false, true, "FileGroupAttach"))
		{
			fileGroupId = InternalFileGroupAttach(name, properties, requestedState);
		}
		return fileGroupId;
	}

	/// <summary>
	/// Inserts a new `FileGroup` row and opens it. The method takes no lock itself; both callers
	/// shown hold `_xlock` exclusively. An out-of-range `requestedState` throws in
	/// `InternalTranslateRequestedState` before anything is written.
	/// </summary>
	int InternalFileGroupAttach(string name, FileGroupProperties properties, RalviRio.Common.Types.FileGroupState requestedState)
	{
		Logger.Info("Attaching file group ", name);
		int fileGroupId;
		using (DatabaseTransaction transaction = database.CreateTransaction(true))
		{
			bool isEnabled, isReadOnly, isCurrent;
			InternalTranslateRequestedState(requestedState, out isEnabled, out isReadOnly, out isCurrent);
			// Clearing `IsCurrent` on every row in the same transaction as the insert means that
			// after commit the new row is the only current one.
			if (isCurrent)
			{
				using (FbCommand command = database.CreateCommand(transaction))
				{
					command.CommandText = "UPDATE FileGroup SET IsCurrent = 0";
					command.ExecuteNonQuery();
				}
			}
			// The new ID is allocated inside the same transaction, so a rollback also discards it.
			fileGroupId = (int)database.CreateID(transaction, "FileGroup", "FileGroupID");
			using (FbCommand command = database.CreateCommand(transaction))
			{
				command.CommandText = "INSERT INTO FileGroup (FileGroupID, Name, IsCurrent, IsReadOnly, IsEnabled, Properties) VALUES (@FileGroupID, @Name, @IsCurrent, @IsReadOnly, @IsEnabled, @Properties)";
				command.Parameters.AddWithValue("@FileGroupID", fileGroupId);
				command.Parameters.AddWithValue("@Name", name);
				command.Parameters.AddWithValue("@IsEnabled", (short)(isEnabled ? 1 : 0));
				command.Parameters.AddWithValue("@IsReadOnly", (short)(isReadOnly ? 1 : 0));
				command.Parameters.AddWithValue("@IsCurrent", (short)(isCurrent ? 1 : 0));
				// Paths are stored relative to `_fullPath`; `InternalGetFileGroupsMetaDataList`
				// turns them back into absolute paths with `DeserializeAbsolute`.
				command.Parameters.AddWithValue("@Properties", properties.SerializeRelativeTo(_fullPath));
				command.ExecuteNonQuery();
			}
			transaction.Commit();
			// Invalidation follows the commit, so the next listing re-reads the table and sees the
			// new row.
			InvalidateFileGroupsMetaDataListCache();
		}
		Logger.Info("File group attached. About to synchronize internal file group list which will open it.");
		// Synchronization runs after the transaction is disposed and is what opens the newly
		// attached store.
		InternalSynchronizeFileGroups();
		return fileGroupId;
	}

	/// <summary>
	/// Validates the store's key file against `passphrase`, brings the key file up to date, and
	/// registers its master key ID in the master database if that ID is not known yet. The
	/// passphrase check is skipped when `passphrase` is null or empty. A non-empty wrong passphrase
	/// throws `KeyFileException` before anything changes.
	/// </summary>
	public void FileGroupEnsureKeyFileIsCurrent(int gid, string passphrase, bool skipSynchronizeFileGroups = false)
	{
		Logger.Info("Acquiring exclusive access to the archive...");
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "FileGroupEnsureKeyFileIsCurrent"))
		{
			// `Find` returns null when no group has that ID, which the next check turns into an
			// exception.
			FileGroup fileGroup = InternalFileGroupList(false).Find(delegate (FileGroup f) { return f.FileGroupID == gid; });
			if (null == fileGroup)
			{
				throw new Exception("File group not found");
			}
			// This local `keyManagement` reads the store's own key file. It is distinct from the
			// instance field `this.keyManagement`, which performs the update below.
			KeyManager keyManagement = KeyManager.FromKeyFile(fileGroup.Properties.DatabaseFilePath);
			if (null != passphrase)
			{
				// Case is normalized before checking. For example, `abCd` becomes `ABCD` when the
				// product key serves as the passphrase, and `abcd` otherwise.
				passphrase = keyManagement.UsesProductKeyAsPassphrase() ? passphrase.ToUpperInvariant() : passphrase.ToLowerInvariant();
			}
			if (string.IsNullOrEmpty(passphrase) || keyManagement.IsCorrectPassphrase(passphrase))
			{
				Logger.Info("Updating file group key file...");
				this.keyManagement.EnsureKeyFileIsCurrent(KeyManager.KeyPathFromDatabasePath(fileGroup.Properties.DatabaseFilePath), passphrase);
				InvalidateFileGroupsMetaDataListCache();
				Logger.Info("Checking key tuple...");
				string masterKeyId = keyManagement.GetMasterKeyId();
				// The master key ID comes from the store's key file. It is recorded only if
				// `InternalIsMasterKeyKnown` says it is missing, so repeated calls do not save it
				// twice.
				if (!InternalIsMasterKeyKnown(masterKeyId))
				{
					Logger.Info("Saving key tuple...");
					InternalMakeMasterKeyKnown(masterKeyId);
				}
			}
			else
			{
				throw new KeyManager.KeyFileException();
			}
			// When `skipSynchronizeFileGroups` is true, the key file update and cache invalidation
			// still happen, but the open file group list is left as it is.
			if (!skipSynchronizeFileGroups)
			{
				Logger.Info("File group key file updated. About to synchronize internal file group list.");
				InternalSynchronizeFileGroups();
			}
			else
			{
				Logger.Info("File group key file updated.");
			}
		}
	}

	/// <summary>
	/// The shared lock is held only for the lookup. The key file is read after the lock is
	/// released, and the passphrase kind and ID are returned, with the ID as a string.
	/// </summary>
	public PassphraseDescription FileGroupGetPassphraseDescription(int gid)
	{
		Logger.Info("Acquiring non-exclusive access to the archive...");
		FileGroup fileGroup;
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupGetPassphraseDescription"))
		{
			fileGroup = InternalFileGroupList(false).Find(delegate (FileGroup f) { return f.FileGroupID == gid; });
			if (null == fileGroup)
			{
				throw new Exception("File group not found");
			}
		}
		Logger.Info("Loading file group key file.");
		KeyFileLoader.KeyFileData passphraseDescription = KeyFileLoader.Load(KeyManager.KeyPathFromDatabasePath(fileGroup.Properties.DatabaseFilePath)).PassphraseDescription;
		return new PassphraseDescription(passphraseDescription.PassphraseKind, passphraseDescription.Id.ToString());
	}

	/// <summary>
	/// Changes only the stored name and then resynchronizes. An unknown `gid` updates no rows and
	/// raises no error.
	/// </summary>
	public void FileGroupRename(int gid, string name)
	{
		Logger.Info("Acquiring exclusive access to the archive...");
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "FileGroupRename"))
		{
			Logger.Info("Updating file group $ name...", gid);
			using (DatabaseTransaction transaction = database.CreateTransaction(true))
			{
				using (FbCommand command = database.CreateCommand(transaction))
				{
					command.CommandText = "UPDATE FileGroup SET Name = @Name WHERE FileGroupID = @FileGroupID";
					command.Parameters.AddWithValue("@FileGroupID", gid);
					command.Parameters.AddWithValue("@Name", name);
					command.ExecuteNonQuery();
				}
				transaction.Commit();
				InvalidateFileGroupsMetaDataListCache();
			}
			Logger.Info("File group name updated. About to synchronize internal file group list.");
			InternalSynchronizeFileGroups();
		}
	}

	public void FileGroupSetProperties(int gid, FileGroupProperties properties)
	{
		Logger.Info("Acquiring exclusive access to the archive...");
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "FileGroupSetProperties"))
		{
			// Properties can change only while no live instance exists for `gid`; an open store
			// makes this throw before any database write.
			if (_fileGroupInstances.FindIndex(delegate (FileGroup2 m) { return m.FileGroupID == gid; }) != -1)
			{
				throw new Exception("Unable to update file group information because it is currently open.");
			}
			Logger.Info("Updating file group $ properties...", gid);
			using (DatabaseTransaction transaction = database.CreateTransaction(true))
			{
				using (FbCommand command = database.CreateCommand(transaction))
				{
					command.CommandText = "UPDATE FileGroup SET Properties = @Properties WHERE FileGroupID = @FileGroupID";
					command.Parameters.AddWithValue("@FileGroupID", gid);
					command.Parameters.AddWithValue("@Properties", properties.SerializeRelativeTo(_fullPath));
					command.ExecuteNonQuery();
				}
				transaction.Commit();
				InvalidateFileGroupsMetaDataListCache();
			}
			Logger.Info("File group properties updated. About to synchronize internal file group list.");
			InternalSynchronizeFileGroups();
		}
	}

	/// <summary>
	/// Creates the store on disk via `FileGroup2.Create` under the exclusive lock. It does not add
	/// a `FileGroup` row, so the store stays unattached until `FileGroupAttach` is called.
	/// </summary>
	public void FileGroupCreate(FileGroupProperties properties)
	{
		Logger.Info("Acquiring exclusive access to the archive...");
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "FileGroupCreate"))
		{
			InternalFileGroupCreate(properties);
		}
	}

	void InternalFileGroupCreate(FileGroupProperties properties)
	{
		// Perform change
		Logger.Info("Creating file group...");
		FileGroup2.Create(this, FullPath, properties);
		Logger.Info("File group created. It is still not attached.");
	}

	/// <summary>
	/// Creates and attaches a new `FileSystemInternal` store as the current one. Folder names
	/// follow a monthly pattern. It takes no lock itself.
	/// </summary>
	void InternalFileGroupCreateAttachAuto()
	{
		// Each base directory comes from a configuration property and falls back to `_fullPath`
		// when that property is missing.
		string basePath = _props["system.storeAutoCreate.baseDirectory"] ?? _fullPath;
		string contentPath = _props["system.storeAutoCreate.contentDirectory"] ?? _fullPath;
		string indexPath = _props["system.storeAutoCreate.indexDirectory"] ?? _fullPath;

		string folderName;
		string databasePath, contentStorePath, indexStorePath;
		{
			// The name uses the local date in `yyyy-MM` form, formatted with the invariant culture
			// so it does not vary with the machine's locale.
			string datePart = DateTime.Now.Date.ToString("yyyy-MM", CultureInfo.InvariantCulture);
			folderName = datePart;
			int i = 2;
			while (true)
			{
				// `GetAbsolutePathMS` resolves each candidate against `_fullPath`, so a relative
				// configured directory ends up under the master folder.
				databasePath = PathHelper.GetAbsolutePathMS(_fullPath, Path.Combine(basePath, folderName));
				contentStorePath = PathHelper.GetAbsolutePathMS(_fullPath, FileGroupPaths.ContentPathFromBasePath("FileSystemInternal", Path.Combine(contentPath, folderName)));
				indexStorePath = PathHelper.GetAbsolutePathMS(_fullPath, FileGroupPaths.IndexPathFromBasePath("FileSystemInternal", Path.Combine(indexPath, folderName)));
				// A name is accepted only when none of the three target directories exists, so no
				// existing store's database, content or index folder is reused.
				if (!Directory.Exists(databasePath) && !Directory.Exists(contentStorePath) && !Directory.Exists(indexStorePath))
				{
					break;
				}
				// Collisions append a counter starting at 2: the month name, then `<month>_2`,
				// then `<month>_3`, and so on until a free name is found.
				folderName = datePart + "_" + (i++).ToString(CultureInfo.InvariantCulture);
			}
		}

		var properties = new FileGroupProperties();
		properties.Type = "FileSystemInternal";
		properties.DatabaseName = "RalviRioFileGroup";
		properties.DatabasePath = databasePath;
		properties.ContentPath = contentStorePath;
		properties.IndexPath = indexStorePath;
		InternalFileGroupCreate(properties);

		// The folder name doubles as the store name. Attaching as `Current` clears the current
		// flag on every other store.
		InternalFileGroupAttach(folderName, properties, RalviRio.Common.Types.FileGroupState.Current);
	}

	/// <summary>
	/// Deletes the store's `FileGroup` row; synchronization then closes the live instance. Nothing
	/// in this method removes the store's files. An unknown `gid` deletes nothing and raises no
	/// error.
	/// </summary>
	public void FileGroupDetach(int gid)
	{
		Logger.Info("Acquiring exclusive lock to the archive...");
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "FileGroupDetach"))
		{
			Logger.Info("Detaching file group $...", gid);
			using (DatabaseTransaction transaction = database.CreateTransaction(true))
			{
				using (FbCommand command = database.CreateCommand(transaction))
				{
					command.CommandText = "DELETE FROM FileGroup WHERE FileGroupID = @FileGroupID";
					command.Parameters.AddWithValue("@FileGroupID", gid);
					command.ExecuteNonQuery();
				}
				transaction.Commit();
				InvalidateFileGroupsMetaDataListCache();
			}
			Logger.Info("File group detached. About to synchronize internal file group list which will close it.");
			InternalSynchronizeFileGroups();
		}
	}

	public FileGroupList FileGroupList(bool includeSize)
	{
		Logger.Info("Acquiring non-exclusive access to the archive...");
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupList"))
		{
			return InternalFileGroupList(includeSize);
		}
	}

	/// <summary>
	/// Returns true only when no store is `Disabled` or reports an error, and at least one store is
	/// `Current`. For example, one current store plus one disabled store gives false.
	/// </summary>
	public bool CanRunArchiveProfiles()
	{
		var fgList = FileGroupList(false);
		return
			!fgList.Any<FileGroup>((FileGroup fg) => fg.RequestedState == RalviRio.Common.Types.FileGroupState.Disabled || !string.IsNullOrEmpty(fg.Error)) &&
			fgList.Any<FileGroup>(fg => fg.RequestedState == RalviRio.Common.Types.FileGroupState.Current);
	}

	/// <summary>
	/// Returns the cached metadata list object itself, updating its entries in place with live
	/// data; callers shown here hold `_xlock`. Each non-disabled entry starts with a generic error.
	/// The error is cleared for every store that has an open instance. Entries still in error then
	/// get the recorded open failure kind and message, when one exists.
	/// </summary>
	FileGroupList InternalFileGroupList(bool includeSize)
	{
		// Obtain meta data (this is all that is available for disabled file groups)
		Logger.Info("Creating a list of all known file groups...");
		FileGroupList result = InternalGetFileGroupsMetaDataList();

		// Apply some more data for available file groups
		Logger.Info("Completing the file group metadata list with live information...");
		foreach (FileGroup2 fileGroupInstance in _fileGroupInstances)
		{
			// An instance whose ID is not in the metadata list is skipped.
			FileGroup fileGroup = result.FindByID(fileGroupInstance.FileGroupID);
			if (null != fileGroup)
			{
				fileGroup.Error = null;
				fileGroup.NeedsUpgrade = fileGroupInstance.NeedsUpgrade;
				fileGroup.StatCount = fileGroupInstance.StatisticsNumberOfMessages;
				if (includeSize)
				{
					fileGroup.StatSize = fileGroupInstance.GetStatisticsSize();
				}
				fileGroup.Identity = fileGroupInstance.Identity;
			}
		}

		// Apply more information on file groups that could not be opened
		foreach (FileGroup fileGroup in result)
		{
			// Only entries with no matching open instance reach this point with `Error` still set.
			if (fileGroup.Error != null)
			{
				FileGroupOpenError error;
				if (_fileGroupOpenFailureErrors.TryGetValue(fileGroup.FileGroupID, out error))
				{
					fileGroup.ErrorKind = error.Kind;
					fileGroup.Error = error.Message;
				}
			}
		}

		Logger.Info("File group metadata list has been updated with live information successfully.");
		return result;
	}

	/// <summary>
	/// Uses double-checked caching. The first check under `_fileGroupsMetaDataInvalidateLock`
	/// returns a cached list quickly. `_fileGroupsMetaDataRecreateLock` lets only one thread
	/// rebuild at a time. The second check stops a waiting thread from rebuilding a list another
	/// thread has just built.
	/// </summary>
	FileGroupList InternalGetFileGroupsMetaDataList()
	{
		lock (_fileGroupsMetaDataInvalidateLock)
		{
			if (null != _fileGroupsMetaData)
			{
				return _fileGroupsMetaData;
			}
		}
		lock (_fileGroupsMetaDataRecreateLock)
		{
			lock (_fileGroupsMetaDataInvalidateLock)
			{
				if (null != _fileGroupsMetaData)
				{
					return _fileGroupsMetaData;
				}
			}

			Logger.Info("The file groups metadata list needs to be recreated from master database.");
			FileGroupList newList = new FileGroupList();
			// The `Home` product type never queries the table. It builds one current store with ID
			// 1 and flat Firebird properties under `_fullPath`, marked with the generic error
			// until an instance clears it.
			if (_productType == RalviRio.Common.Types.ProductType.Home)
			{
				FileGroup defaultFileGroup = new FileGroup();
				defaultFileGroup.FileGroupID = 1;
				defaultFileGroup.Name = "DefaultFileGroup";
				defaultFileGroup.RequestedState = RalviRio.Common.Types.FileGroupState.Current;
				defaultFileGroup.Error = "Generic Error";
				FileGroupProperties defaultFileGroupProperties = FileGroupProperties.CreateFirebirdFlatProperties(_fullPath, "RalviRioFileGroup");
				defaultFileGroup.Properties = defaultFileGroupProperties;
				newList.Add(defaultFileGroup);
			}
			else
			{
				using (DatabaseTransaction transaction = database.CreateTransaction(false))
				{
					using (FbCommand command = database.CreateCommand(transaction))
					{
						// Rows come back ordered by ID, so the resulting list is in ascending
						// `FileGroupID` order.
						command.CommandText = "SELECT FileGroupID, Name, IsCurrent, IsReadOnly, IsEnabled, Properties FROM FileGroup ORDER BY FileGroupID";
						using (FbDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								FileGroup fileGroup = new FileGroup();
								fileGroup.FileGroupID = reader.GetInt32(0);
								fileGroup.Name = reader.GetString(1);
								bool isCurrent = reader.GetInt16(2) == 1;
								bool isWriteProtected = reader.GetInt16(3) == 1;
								// The flags resolve in priority order: disabled, then
								// write-protected, then current, then normal. For example,
								// `IsEnabled=1`, `IsReadOnly=1`, `IsCurrent=1` yields
								// `WriteProtected`, and any `IsEnabled` other than 1 yields
								// `Disabled` whatever the other flags are.
								if (reader.GetInt16(4) != 1)
								{
									fileGroup.RequestedState = RalviRio.Common.Types.FileGroupState.Disabled;
								}
								else if (isWriteProtected)
								{
									fileGroup.RequestedState = RalviRio.Common.Types.FileGroupState.WriteProtected;
								}
								else if (isCurrent)
								{
									fileGroup.RequestedState = RalviRio.Common.Types.FileGroupState.Current;
								}
								else
								{
									fileGroup.RequestedState = RalviRio.Common.Types.FileGroupState.Normal;
								}
								fileGroup.Properties = FileGroupProperties.DeserializeAbsolute(reader.GetString(5), _fullPath);
								if (fileGroup.RequestedState != RalviRio.Common.Types.FileGroupState.Disabled)
								{
									// All file groups are expected to be available when the product is started. If they are not,
									// then some error has occurred, so no need to go into more detail at this level.
									fileGroup.Error = "Generic Error";
								}
								newList.Add(fileGroup);
							}
						}
					}
					transaction.Commit();
				}
			}

			// The new list stays cached until `InvalidateFileGroupsMetaDataListCache` sets the
			// field back to null.
			_fileGroupsMetaData = newList;
			Logger.Info("The file groups metadata list has been recreated from master database.");
			return newList;
		}
	}

	/// <summary>
	/// Clears the cache under the same lock readers check first, so the next call to
	/// `InternalGetFileGroupsMetaDataList` rebuilds from the database.
	/// </summary>
	void InvalidateFileGroupsMetaDataListCache()
	{
		lock (_fileGroupsMetaDataInvalidateLock)
		{
			_fileGroupsMetaData = null;
		}
		Logger.Info("The file groups metadata list has been invalidated.");
	}

	public FolderStatistics StoreGetFolderStatistics(int gid)
	{
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "StoreGetFolderStatistics"))
		{
			return GetFileGroupForRead(gid).FolderStatList();
		}
	}

	/// <summary>
	/// Stores the flag combination for `value`. A `Current` request first clears `IsCurrent` on
	/// every row in the same transaction, leaving this store as the only current one after commit.
	/// </summary>
	public void FileGroupSetRequestedState(int gid, RalviRio.Common.Types.FileGroupState value)
	{
		Logger.Info("Acquiring exclusive access to the archive...");
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "FileGroupSetRequestedState"))
		{
			Logger.Info("Setting requested state of file group $ to $...", gid, value.ToString());
			bool isEnabled, isReadOnly, isCurrent;
			InternalTranslateRequestedState(value, out isEnabled, out isReadOnly, out isCurrent);
			using (DatabaseTransaction transaction = database.CreateTransaction(true))
			{
				if (value == RalviRio.Common.Types.FileGroupState.Current)
				{
					using (FbCommand command = database.CreateCommand(transaction))
					{
						command.CommandText = "UPDATE FileGroup SET IsCurrent = 0";
						command.ExecuteNonQuery();
					}
				}
				using (FbCommand command = database.CreateCommand(transaction))
				{
					command.CommandText = "UPDATE FileGroup SET IsEnabled = @IsEnabled, IsReadOnly = @IsReadOnly, IsCurrent = @IsCurrent WHERE FileGroupID = @FileGroupID";
					command.Parameters.AddWithValue("@FileGroupID", gid);
					command.Parameters.AddWithValue("@IsEnabled", (short)(isEnabled ? 1 : 0));
					command.Parameters.AddWithValue("@IsReadOnly", (short)(isReadOnly ? 1 : 0));
					command.Parameters.AddWithValue("@IsCurrent", (short)(isCurrent ? 1 : 0));
					command.ExecuteNonQuery();
				}
				transaction.Commit();
				InvalidateFileGroupsMetaDataListCache();
			}
			Logger.Info("The changes have been made to the database. About to synchronize internal file group list.");
			InternalSynchronizeFileGroups();
		}
	}

	/// <summary>
	/// Maps a requested state to the three stored flags: `Disabled` (all false), `WriteProtected`
	/// (enabled, read-only), `Normal` (enabled only) and `Current` (enabled, current). Any other
	/// value throws; both callers shown translate before opening a transaction, so nothing is
	/// written in that case.
	/// </summary>
	static void InternalTranslateRequestedState(RalviRio.Common.Types.FileGroupState value, out bool isEnabled, out bool isReadOnly, out bool isCurrent)
	{
		switch (value)
		{
			case RalviRio.Common.Types.FileGroupState.Disabled:
				isEnabled = false;
				isReadOnly = false;
				isCurrent = false;
				break;
			case RalviRio.Common.Types.FileGroupState.WriteProtected:
				isEnabled = true;
				isReadOnly = true;
				isCurrent = false;
				break;
			case RalviRio.Common.Types.FileGroupState.Normal:
				isEnabled = true;
				isReadOnly = false;
				isCurrent = false;
				break;
			case RalviRio.Common.Types.FileGroupState.Current:
				isEnabled = true;
				isReadOnly = false;
				isCurrent = true;
				break;
			default:
				throw new ArgumentOutOfRangeException("value");
		}
	}

	/// <summary>
	/// A `gid` of -1 upgrades every store whose `NeedsUpgrade` is true. Any other value upgrades
	/// just that store. The list is taken under a shared lock, then each store is upgraded under
	/// its own exclusive hold, so the lock is released between stores.
	/// </summary>
	public void FileGroupUpgrade(int gid)
	{
		IEnumerable<int> fileGroupIds;
		if (gid != -1)
		{
			fileGroupIds = new[] { gid };
		}
		else
		{
			using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupUpgrade"))
			{
				// `NeedsUpgrade` is nullable; a store with no value, which `InternalFileGroupList`
				// leaves for stores without an open instance, is not selected.
				fileGroupIds = InternalFileGroupList(false).FindAll(m => m.NeedsUpgrade.HasValue && m.NeedsUpgrade.Value).Select(m => m.FileGroupID).ToArray();
			}
		}
		var upgradeIndex = 0;
		foreach (var fileGroupId in fileGroupIds)
		{
			// Each store starts at a cancellation point, so cancelling leaves already-finished
			// upgrades in place.
			ProgressReporter.SafeToCancel();
			ProgressReporter.WriteLine(string.Format("Upgrading archive store {0:N0} of {1:N0}...", upgradeIndex + 1, fileGroupIds.Count()));
			using (ProgressReporter.Indent())
			{
				ProgressReporter.WriteLine("Acquiring exclusive access to the database...");
				using (_xlock.Acquire(true, DefaultTimeout, false, true, "FileGroupUpgrade"))
				{
					GetFileGroupForRead(fileGroupId).Upgrade();
				}
			}
			upgradeIndex += 1;
		}
		ProgressReporter.WriteLine("Finished. ");
	}

	/// <summary>
	/// Writes the `dbversion.milestone2024.RecoveryRecordsAreOK` global property, with one shared
	/// UTC timestamp, on every non-disabled Firebird store that lacks it. Each store is handled
	/// under its own exclusive hold. If any property was written, every instance is closed and
	/// reopened afterwards.
	/// </summary>
	void FileGroupSetMilestone2024RecoveryRecordsAreOK()
	{
		Logger.Info("Start setting milestone dbversion.milestone2024.RecoveryRecordsAreOK ...");
		IEnumerable<int> fileGroupIds;
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupSetMilestone2024RecoveryRecordsAreOK"))
		{
			fileGroupIds = InternalFileGroupList(false).Where(m => m.RequestedState != RalviRio.Common.Types.FileGroupState.Disabled).Select(m => m.FileGroupID).ToArray();
		}
		var milestoneSet = false;
		string val = DateTimeSerializer.Serialize(DateTime.UtcNow);
		var upgradeIndex = 0;
		foreach (var fileGroupId in fileGroupIds)
		{
			using (_xlock.Acquire(true, DefaultTimeout, false, true, "FileGroupSetMilestone2024RecoveryRecordsAreOK"))
			{
				var fileGroup = GetFileGroupForRead(fileGroupId);
				if (fileGroup.IsFirebirdFileGroup && fileGroup.GetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK") == null)
				{
					// `upgradeIndex` counts every store in the list, including skipped ones, so
					// the numbers logged reflect the position in the whole list.
					Logger.Info(string.Format("Setting milestone {0} in archive store {1:N0} of {2:N0}...", "dbversion.milestone2024.RecoveryRecordsAreOK", upgradeIndex + 1, fileGroupIds.Count()));
					fileGroup.SetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK", val);
					milestoneSet = true;
				}
			}
			upgradeIndex += 1;
		}
		if (milestoneSet)
		{
			// `FileGroupClearAndSynchronize` acquires `_xlock` itself; this call is made after the
			// per-store holds have been released.
			FileGroupClearAndSynchronize();
		}
		Logger.Info("Finished setting milestones.");
	}

	#region Maintenance
	/// <summary>
	/// Verifies one store, or all stores when `gid` is null, and counts every problem found. Stores
	/// already in error are reported and skipped. Each remaining store gets a database health
	/// check, a check of each message, and a recovery record check. If the count is non-zero at the
	/// end, the method throws, after the whole run rather than at the first error.
	/// </summary>
	public void FileGroupVerify(int? gid, bool includeIndexes)
	{
		int errorCount = 0;
		ProgressReporter.WriteLine("Creating a list of archive stores to verify...");
		ProgressReporter.SetPercentProgress(0);
		List<FileGroup> fileGroups;
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupVerify"))
		{
			// The list is copied so that removing entries below does not touch the cached metadata
			// list.
			fileGroups = new List<FileGroup>(InternalFileGroupList(false));
		}
		if (gid != null)
		{
			fileGroups = fileGroups.FindAll(m => m.FileGroupID == gid.Value);
			if (fileGroups.Count == 0)
			{
				throw new Exception(string.Format("Archive store #{0} cannot be found.", gid.Value));
			}
		}
		// Iterating backwards keeps `RemoveAt` from shifting entries that have not been visited
		// yet.
		for (int i = fileGroups.Count - 1; i >= 0; --i)
		{
			FileGroup fileGroup = fileGroups[i];
			if (fileGroup.Error != null)
			{
				errorCount++;
				ProgressReporter.WriteLine(string.Format("Archive store #{0} ({1}): {2}", fileGroup.FileGroupID, fileGroup.Name, fileGroup.Error));
				fileGroups.RemoveAt(i);
			}
		}
		ProgressReporter.SafeToCancel();
		ProgressReporter.WriteLine(string.Format("{0:N0} archive stores will now be verified.", fileGroups.Count));
		ProgressContext overallProgressContext = new ProgressContext();
		for (int i = 0; i < fileGroups.Count; ++i)
		{
			// Each store gets an equal slice of overall progress: store `i` of `n`, with message
			// progress mapped inside that slice.
			var currentProgressContext = overallProgressContext.GetChildContext(i, fileGroups.Count);
			ProgressReporter.SetPercentProgress(currentProgressContext.GetProgressPercentage(0, 100));
			ProgressReporter.SafeToCancel();
			var fileGroup = fileGroups[i];
			ProgressReporter.WriteLine(string.Format("Verifying archive store {0} ({1})...", fileGroup.FileGroupID, fileGroup.Name));
			using (ProgressReporter.Indent())
			{
				ProgressReporter.WriteLine("Performing database health check...");
				using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupVerify"))
				{
					if (!GetFileGroupForRead(fileGroup.FileGroupID).HealthCheck(ProgressReporter.GetThreadsafeWriteLineCallback()))
					{
						errorCount++;
					}
				}
				ProgressReporter.WriteLine("Creating a list of messages to be verified...");
				List<long> midList;
				using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupVerify"))
				{
					// Passing null asks for the message IDs of the whole store.
					midList = GetFileGroupForRead(fileGroup.FileGroupID).GetMailIDs(null);
				}
				ProgressReporter.SafeToCancel();
				ProgressReporter.WriteLine(string.Format("{0:N0} messages are about to be verified.", midList.Count));
				for (int j = 0; j < midList.Count; ++j)
				{
					ProgressReporter.SafeToCancel();
					long mid = midList[j];
					// Each message takes its own short shared hold, so exclusive work can proceed
					// between messages. An exception is counted and reported, and the loop moves
					// on to the next message.
					try
					{
						using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupVerify"))
						{
							GetFileGroupForRead(fileGroup.FileGroupID).VerifyMessage(mid, includeIndexes, (error) => { errorCount++; ProgressReporter.WriteLine(string.Format("Message #{0}: {1}", mid, error)); });
						}
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						errorCount++;
						ProgressReporter.WriteLine(string.Format("Message #{0}: {1}", mid, ExceptionFormatter.Format(ex)));
					}
					// The status text updates every 100 messages; for example, `j = 99` shows "100
					// messages verified...".
					if (j % 100 == 99)
					{
						ProgressReporter.SetStatusText(string.Format("{0:N0} messages verified...", j + 1));
					}
					ProgressReporter.SetPercentProgress(currentProgressContext.GetProgressPercentage(j + 1, midList.Count));
				}
				ProgressReporter.SetStatusText(null);
				ProgressReporter.WriteLine(string.Format("{0:N0} messages verified.", midList.Count));
				ProgressReporter.WriteLine("Verify recovery records");
				using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupVerify"))
				{
					GetFileGroupForRead(fileGroup.FileGroupID).VerifyRecoveryRecords((error) => { errorCount++; ProgressReporter.WriteLine(error); });
				}
			}
		}
		ProgressReporter.SetPercentProgress(100);
		if (errorCount == 0)
		{
			ProgressReporter.WriteLine("Finished. No errors have been found.");
		}
		else
		{
			throw new Exception(string.Format("{0:N0} errors have been found (see above).", errorCount));
		}
	}

	public long FileGroupGetMessageCountFromGid(int gid, long beginningMid)
	{
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupGetMessageCountFromGid"))
		{
			return GetFileGroupForRead(gid).GetCountBeginningFromAndIncludingMid(beginningMid);
		}
	}

	public List<long> FileGroupGetMidsStartingWith(int gid, long? beginningMid)
	{
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "FileGroupGetMidsStartingWith"))
		{
			return GetFileGroupForRead(gid).GetMailIDs(beginningMid);
		}
	}

	/// <summary>
	/// Compaction runs under an exclusive hold for its whole duration; `databaseOnly` is passed
	/// straight to the store.
	/// </summary>
	public void FileGroupCompact(int gid, bool databaseOnly)
	{
		ProgressReporter.WriteLine("Acquiring exclusive access to the database...");
		using (_xlock.Acquire(true, DefaultTimeout, false, true, "FileGroupCompact"))
		{
			ProgressReporter.WriteLine("Exclusive access acquired.");
			GetFileGroupForRead(gid).Compact(databaseOnly);
		}
	}
	#endregion

	public void FileGroupSynchronize()
	{
		Logger.Info("Acquiring exclusive access to the archive...");
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "FileGroupSynchronize"))
		{
			InternalSynchronizeFileGroups();
		}
	}

	/// <summary>
	/// Disposes every live instance and empties `_fileGroupInstances` before synchronizing, so
	/// every enabled store is reopened from scratch rather than reused.
	/// </summary>
	public void FileGroupClearAndSynchronize()
	{
		Logger.Info("Acquiring exclusive access to the archive...");
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "FileGroupClearAndSynchronize"))
		{
			Logger.Info("Clearing the internal file group list...");
			foreach (FileGroup2 fileGroupInstance in _fileGroupInstances)
			{
				fileGroupInstance.Dispose();
			}
			_fileGroupInstances.Clear();
			InternalSynchronizeFileGroups();
		}
	}

	/// <summary>
	/// Only `FileGroup2` is involved here; no lock is taken and the archive state is not touched.
	/// </summary>
	public void FileGroupConnectivityCheck(FileGroupProperties properties)
	{
		Logger.Info("Checking file group properties ...");
		FileGroup2.CheckConnectivity(properties);
	}

	/// <summary>
	/// Failures are logged, then rethrown unchanged to the caller.
	/// </summary>
	public string[] FileGroupListOfKnownDatabases(FileGroupProperties properties)
	{
		Logger.Info("Seeking Database Servers ...");
		try
		{
			string[] result = FileGroup2.ListOfKnownDatabases(properties);
			Logger.Info("Database Servers successfully retrieved");
			return result;
		}
		catch (Exception ex)
		{
			Logger.Exception("Database Servers retrieval failed", ex);
			throw;
		}
	}
	#endregion
}
