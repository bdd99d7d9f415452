/*
 * Maintains the archive's file groups (partitions) for a storage engine: their rows in the
 * embedded Firebird admin database, an in-memory cache of those rows, and the file patterns a
 * backup must copy. Mutating methods take the exclusive form of `xle.Acquire`, write inside one
 * write transaction and commit. They then null the cached list and call `ReadFileGroups`, so later
 * reads rebuild from the database. Reads take the shared form, fetch the cached list and merge in
 * the live state of the loaded `FileGroup` objects in `xlh`. Verify, check and repair loops drive
 * console progress and reacquire the lock for each unit of work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common;
using RalviRio.Common.IO;
using RalviRio.Common.Security;
using RalviRio.Common.Types;
using RalviRio.Storage.FirebirdEmbedded;

namespace RalviRio.Storage
{
    public sealed partial class RalviRio_ : IDisposable, IRalviRio_
    {
        /// <summary>
        /// Builds the backup manifest: four fixed entries for the main database folder, then the
        /// entries for each file group, then any extension files. Each `StorageFile` pairs a
        /// logical folder in the backup with a physical folder and a file-name pattern.
        /// </summary>
        public StorageFile[] GetFiles(bool processAllFileGroups)
        {
            // Order matters only for readability of the manifest; callers receive a flat array,
            // and duplicates are not removed if two groups share a physical path.
            var list = new System.Collections.Generic.List<StorageFile>();
            // The main database file itself, matched non-recursively in the root folder `xlb`.
            list.Add(new StorageFile()
            {
                LogicalPath = Database_Folder,
                PhysicalPath = this.xlb,
                PhysicalNamePattern = DatabaseFileName,
                Recursive = false
            });
            // The database key file sits next to the database, so it is backed up from the same
            // root folder under the same logical folder.
            list.Add(new StorageFile()
            {
                LogicalPath = Database_Folder,
                PhysicalPath = this.xlb,
                PhysicalNamePattern = DatabaseKeyFileName,
                Recursive = false
            });
            // The recovery and backup copies of the key file are named by appending a suffix from
            // `KeyManagement` to the key file name, so each needs its own exact pattern.
            list.Add(new StorageFile()
            {
                LogicalPath = Database_Folder,
                PhysicalPath = this.xlb,
                PhysicalNamePattern = DatabaseKeyFileName + KeyManagement.RecoveryFileNameSuffix,
                Recursive = false
            });
            list.Add(new StorageFile()
            {
                LogicalPath = Database_Folder,
                PhysicalPath = this.xlb,
                PhysicalNamePattern = DatabaseKeyFileName + KeyManagement.BackupFileNameSuffix,
                Recursive = false
            });
            // The public `GetFileGroups` takes the shared lock on its own, so this loop needs no
            // lock of its own. Passing false skips the size statistics, which the manifest does
            // not need.
            foreach (FileGroupInfo aFileGroup in this.GetFileGroups(false))
            {
                // Each group's files go under a logical folder derived from its name through
                // `ToSafeFileName`, so two groups whose safe names coincide would map to the same
                // logical folder.
                string pathPatternLogicalPathForFileGroup = FileGroups_Folder + FileNameUtilities.ToSafeFileName(aFileGroup.Name);
                // Attachment groups keep everything under their database path, so one recursive
                // wildcard entry covers them and the content and index branches below are skipped.
                if (aFileGroup.Properties.Type == FileGroupType.Attachments)
                    list.Add(new StorageFile()
                    {
                        LogicalPath = pathPatternLogicalPathForFileGroup,
                        PhysicalPath = aFileGroup.Properties.DatabasePath,
                        PhysicalNamePattern = AttachmentGroup.Asterisk,
                        Recursive = true
                    });
                else
                {
                    // A null path means the group has no local metadata database, so none of its
                    // database file patterns are added.
                    if (aFileGroup.Properties.DatabasePath != null)
                    {
                        // The metadata database is listed under four extensions, each an exact
                        // name built from `DatabaseName` plus a Firebird extension constant. For
                        // example, a name of "Firebird" yields "Firebird" followed by each of the
                        // `.Dat`, `.FDB`, `.IBD` and `.LOG` extension constants.
                        list.Add(new StorageFile()
                        {
                            LogicalPath = pathPatternLogicalPathForFileGroup,
                            PhysicalPath = aFileGroup.Properties.DatabasePath,
                            PhysicalNamePattern = aFileGroup.Properties.DatabaseName + Firebird_Dat_FileExt,
                            Recursive = false
                        });
                        list.Add(new StorageFile()
                        {
                            LogicalPath = pathPatternLogicalPathForFileGroup,
                            PhysicalPath = aFileGroup.Properties.DatabasePath,
                            PhysicalNamePattern = aFileGroup.Properties.DatabaseName + Firebird_FDB_FileExt,
                            Recursive = false
                        });
                        list.Add(new StorageFile()
                        {
                            LogicalPath = pathPatternLogicalPathForFileGroup,
                            PhysicalPath = aFileGroup.Properties.DatabasePath,
                            PhysicalNamePattern = aFileGroup.Properties.DatabaseName + Firebird_IBD_FileExt,
                            Recursive = false
                        });
                        list.Add(new StorageFile()
                        {
                            LogicalPath = pathPatternLogicalPathForFileGroup,
                            PhysicalPath = aFileGroup.Properties.DatabasePath,
                            PhysicalNamePattern = aFileGroup.Properties.DatabaseName + Firebird_LOG_FileExt,
                            Recursive = false
                        });
                    }
                    // Content files are spread through subfolders, hence `Recursive = true` for
                    // the mail, attachment and raw-mail patterns.
                    if (aFileGroup.Properties.ContentPath != null)
                    {
                        list.Add(new StorageFile()
                        {
                            LogicalPath = pathPatternLogicalPathForFileGroup,
                            PhysicalPath = aFileGroup.Properties.ContentPath,
                            PhysicalNamePattern = ContentFileExts.MailContent,
                            Recursive = true
                        });
                        list.Add(new StorageFile()
                        {
                            LogicalPath = pathPatternLogicalPathForFileGroup,
                            PhysicalPath = aFileGroup.Properties.ContentPath,
                            PhysicalNamePattern = ContentFileExts.AttachmentContent,
                            Recursive = true
                        });
                        list.Add(new StorageFile()
                        {
                            LogicalPath = pathPatternLogicalPathForFileGroup,
                            PhysicalPath = aFileGroup.Properties.ContentPath,
                            PhysicalNamePattern = ContentFileExts.RawMailContent,
                            Recursive = true
                        });
                    }
                    // Index files are matched only in the top index folder, never recursively.
                    if (aFileGroup.Properties.IndexPath != null)
                    {
                        // When `processAllFileGroups` is false every file in the index folder is
                        // taken. When it is true only names ending in `IndexFileExt` are taken.
                        if (!processAllFileGroups)
                            list.Add(new StorageFile()
                            {
                                LogicalPath = pathPatternLogicalPathForFileGroup,
                                PhysicalPath = aFileGroup.Properties.IndexPath,
                                PhysicalNamePattern = Asterisk,
                                Recursive = false
                            });
                        else
                        {
                            // Same entry shape as the branch above, with the pattern narrowed to
                            // `Asterisk + IndexFileExt`.
                            List<StorageFile> collection = list;
                            StorageFile storageFile = new StorageFile();
                            storageFile.LogicalPath = pathPatternLogicalPathForFileGroup;
                            storageFile.PhysicalPath = aFileGroup.Properties.IndexPath;
                            storageFile.PhysicalNamePattern = Asterisk + IndexFileExt;
                            storageFile.Recursive = false;
                            collection.Add(storageFile);
                        }
                    }
                }
            }
            // Extension files are appended last, and only when `xln` is set.
            if (this.xln != null)
                list.AddRange((IEnumerable<StorageFile>)this.xln.GetExtensionStorageFiles());
            return list.ToArray();
        }


        /// <summary>
        /// Takes the storage lock in its exclusive form with a 15000 timeout, then delegates.
        /// `_AddNewCurrentFileGroup` calls the inner method directly, so the lock is not taken
        /// twice on that path.
        /// </summary>
        public int AddFileGroup(
          string Name,
          FileGroupProperties Properties,
          FileGroupState RequestedState)
        {
            DebugLog.Info("RalviRio_::AddFileGroup");
            using (this.xle.Acquire(true, 15000, false, true, "AddFileGroup"))
                return this._AddFileGroup(Name, Properties, RequestedState);
        }

        /// <summary>
        /// Inserts one filegroup row and returns its new ID. The caller must already hold the
        /// exclusive lock. The state is stored as three short flags produced by
        /// `FileGroupStateToValues`.
        /// </summary>
        private int _AddFileGroup(
          string Name,
          FileGroupProperties Properties,
          FileGroupState RequestedState)
        {
            DebugLog.Info("RalviRio_::_AddFileGroup(Name='{0}')", (object)Name);
            int num;
            // Clearing the current flag, allocating the ID and inserting all run in one write
            // transaction, so a failure before `Commit` leaves no partial row and no cleared flag.
            using (AbstractTransaction withWritePermissions = this.xlf.BeginTransaction(true))
            {
                short Enabled;
                short WriteProtected;
                short Current;
                RalviRio_.FileGroupStateToValues(RequestedState, out Enabled, out WriteProtected, out Current);
                // Only the Current state has a nonzero `Current` flag. In that case every existing
                // row is unmarked first, so after commit the new row is the only one flagged
                // current.
                if (Current != (short)0)
                    using (FbCommand fbCommand = this.xlf.CreateCommand(withWritePermissions))
                    {
                        fbCommand.CommandText = "UPDATE filegroup set SF_CURRENT = 0;";
                        fbCommand.ExecuteNonQuery();
                    }
                // The ID comes from the `seq_filegroup` sequence through `xlf.GetNextID` inside
                // the same transaction, before the row is written.
                num = (int)this.xlf.GetNextID(withWritePermissions, "seq_filegroup", "tbl_admin");
                using (FbCommand fbCommand = this.xlf.CreateCommand(withWritePermissions))
                {
                    fbCommand.CommandText = "insert into filegroup (SF_ID, SF_NAME, SF_ENABLED, SF_WRITEPROTECTED, SF_CURRENT, SF_PROPERTIES) values (@id, @name, @enabled, @writeProtected, @current, @properties)";
                    fbCommand.Parameters.AddWithValue("id", (object)num);
                    fbCommand.Parameters.AddWithValue("name", (object)Name);
                    fbCommand.Parameters.AddWithValue("enabled", (object)Enabled);
                    fbCommand.Parameters.AddWithValue("writeProtected", (object)WriteProtected);
                    fbCommand.Parameters.AddWithValue("current", (object)Current);
                    // Properties are serialized with `ToString(this.xlb)`, relative to the root
                    // folder; `FileGroups_GetCached` reads them back with `Parse(..., this.xlb)`.
                    fbCommand.Parameters.AddWithValue("properties", (object)Properties.ToString(this.xlb));
                    fbCommand.ExecuteNonQuery();
                }
                withWritePermissions.Commit();
                // The cache is dropped right after commit, so the `ReadFileGroups` call below
                // rebuilds from the committed rows.
                this.FileGroups_InvalidateCache();
            }
            DebugLog.Info("RalviRio_._AddFileGroup finished");
            this.ReadFileGroups();
            return num;
        }

        /// <summary>
        /// Re-protects a group's key file with a new passphrase under the exclusive lock. It throws
        /// if the group ID is unknown or if a non-empty passphrase is not accepted by the existing
        /// key file.
        /// </summary>
        public void SetPassphrase(int fileGroupID, string newPassphrase, bool skipLog = false)
        {
            DebugLog.Info("RalviRio_::SetPassphrase");
            using (this.xle.Acquire(true, 15000, false, false, "SetPassphrase"))
            {
                // The lookup uses the cached list from `_GetFileGroups`, not the loaded groups, so
                // it also finds disabled groups and groups that failed to load.
                FileGroupInfo fileGroupInfo = this._GetFileGroups(false).Find((Predicate<FileGroupInfo>)(p => p.FileGroupID == fileGroupID));
                if (fileGroupInfo == null)
                    throw new Exception("The file group could not be found.");
                KeyManagement keyFileWithoutEventlog = KeyManagement.AccessKeyFile(fileGroupInfo.Properties.DatabaseFilePath);
                // The passphrase is case-normalized before it is checked. A legacy key file gets
                // upper case and any other gets lower case, so "AbC" becomes "ABC" or "abc"
                // respectively.
                if (newPassphrase != null)
                    newPassphrase = keyFileWithoutEventlog.IsLegacyKeyFile() ? newPassphrase.ToUpperInvariant() : newPassphrase.ToLowerInvariant();
                // A null or empty passphrase skips the acceptance check and goes straight to
                // `Apply`. Any other value must pass `IsPassphraseAccepted`, or
                // `InvalidPassphraseException` is thrown and nothing is stored.
                if (string.IsNullOrEmpty(newPassphrase) || keyFileWithoutEventlog.IsPassphraseAccepted(newPassphrase))
                {
                    DebugLog.Info("RalviRio_.SetPassphrase: All checks succeeded. Storing new key-file.");
                    // The new key material is written to the main key file path derived from the
                    // group's database file path.
                    this.xkr.Apply(KeyManagement.GetMainFilePath(fileGroupInfo.Properties.DatabaseFilePath), newPassphrase);
                    DebugLog.Info("RalviRio_.SetPassphrase: Store done. Queueing event-log entries.");
                    // The key ID is read from the key file accessor opened before `Apply`, and is
                    // passed to the queued event-log entry.
                    this.Queue_AddEventLog_KeyChange_SetPassphrase(keyFileWithoutEventlog.GetKeyID());
                }
                else
                    throw new KeyManagement.InvalidPassphraseException();
                // With `skipLog` true the groups are not re-read here; only the log line differs
                // otherwise.
                if (!skipLog)
                {
                    DebugLog.Info("RalviRio_.SetPassphrase: Queueing reset of self-check interval.");
                    this.ReadFileGroups();
                }
                else
                    DebugLog.Info("RalviRio_.SetPassphrase: Skipping queueing of reset of self-check interval.");
            }
        }
        /// <summary>
        /// Returns the passphrase kind and key ID of a group's key container.
        /// </summary>
        public KeyIdAndPassphraseTypeEtcInformation GetFileGroupKeyInformation(int fileGroupID)
        {
            DebugLog.Info("RalviRio_::GetFileGroupKeyInformation");
            FileGroupInfo fileGroupInfo;
            // The shared lock is held only while the group is looked up. The key container is
            // opened after the lock is released.
            using (this.xle.Acquire(false, 15000, false, false, "GetKeyId"))
            {
                fileGroupInfo = this._GetFileGroups(false).Find((Predicate<FileGroupInfo>)(p => p.FileGroupID == fileGroupID));
                if (fileGroupInfo == null)
                    throw new Exception("The file group could not be found.");
            }
            DebugLog.Info("RalviRio_._GetFileGroupKeyInformation: Done");
            KeyContainer.PassphraseInfo passphraseDescription = KeyContainer.Open(KeyManagement.GetMainFilePath(KeyManagement.GetMainFilePath(fileGroupInfo.Properties.DatabaseFilePath))).PassphraseDescription;
            // The key ID is turned into a string with `ToString` for the returned information
            // object.
            return new KeyIdAndPassphraseTypeEtcInformation(passphraseDescription.PassphraseKind, passphraseDescription.Id.ToString());
        }

        /// <summary>
        /// Renames a group by ID in one write transaction. An ID that matches no row updates
        /// nothing and does not throw.
        /// </summary>
        public void SetNameOfFileGroup(int FileGroupID, string NewName)
        {
            DebugLog.Info("RalviRio_::SetNameOfFileGroup");
            using (this.xle.Acquire(true, 15000, false, false, "SetNameOfFileGroup"))
            {
                DebugLog.Info("RalviRio_._SetNameOfFileGroup: FileGroupID = {0}", (object)FileGroupID);
                using (AbstractTransaction withWritePermissions = this.xlf.BeginTransaction(true))
                {
                    using (FbCommand fbCommand = this.xlf.CreateCommand(withWritePermissions))
                    {
                        fbCommand.CommandText = "UPDATE filegroup set SF_NAME = @name WHERE SF_ID = @id";
                        fbCommand.Parameters.AddWithValue("id", (object)FileGroupID);
                        fbCommand.Parameters.AddWithValue("name", (object)NewName);
                        fbCommand.ExecuteNonQuery();
                    }
                    withWritePermissions.Commit();
                    this.FileGroups_InvalidateCache();
                }
                DebugLog.Info("RalviRio_._SetNameOfFileGroup: Done");
                this.ReadFileGroups();
            }
        }

        /// <summary>
        /// Replaces a group's stored properties. This is refused when the group is among the loaded
        /// groups in `xlh`, so only groups that are not loaded can be changed.
        /// </summary>
        public void SetReadCapability(int FileGroupID, FileGroupProperties fileGroupStreamFactory)
        {
            DebugLog.Info("RalviRio_::SetReadCapability");
            using (this.xle.Acquire(true, 15000, false, false, "SetReadCapability"))
            {
                // `FindIndex` returns -1 when no loaded group has this ID; any other result means
                // the group is loaded, and the method throws before any database write.
                if (this.xlh.FindIndex((Predicate<FileGroup>)(p => p.FileGroupID == FileGroupID)) != -1)
                    throw new Exception("Setting the read capability is only allowed if the file group is initially in the Disabled state.");
                DebugLog.Info("RalviRio_._SetReadCapability: Set the capability", (object)FileGroupID);
                using (AbstractTransaction withWritePermissions = this.xlf.BeginTransaction(true))
                {
                    using (FbCommand fbCommand = this.xlf.CreateCommand(withWritePermissions))
                    {
                        fbCommand.CommandText = "UPDATE filegroup SET SF_PROPERTIES = @properties WHERE SF_ID = @id";
                        fbCommand.Parameters.AddWithValue("id", (object)FileGroupID);
                        // The whole properties blob is overwritten; the name and state columns are
                        // not touched.
                        fbCommand.Parameters.AddWithValue("properties", (object)fileGroupStreamFactory.ToString(this.xlb));
                        fbCommand.ExecuteNonQuery();
                    }
                    withWritePermissions.Commit();
                    this.FileGroups_InvalidateCache();
                }
                DebugLog.Info("RalviRio_._SetReadCapability: Done");
                this.ReadFileGroups();
            }
        }

        /// <summary>
        /// Public entry that fills in default values and validates a properties object under the
        /// exclusive lock. Callers that already hold the lock use `Properties_SetDefaultAndVerify`
        /// directly.
        /// </summary>
        public void SetDefaultPropertiesAndVerify(FileGroupProperties Properties)
        {
            DebugLog.Info("RalviRio_::SetDefaultPropertiesAndVerify");
            using (this.xle.Acquire(true, 15000, false, false, "SetDefaultPropertiesAndVerify"))
                this.Properties_SetDefaultAndVerify(Properties);
        }

        /// <summary>
        /// Runs the default-filling and validation of `FileGroup.SetDefaultPropertiesAndVerify`
        /// against `FullPath`, and takes no lock itself.
        /// </summary>
        private void Properties_SetDefaultAndVerify(FileGroupProperties Properties)
        {
            DebugLog.Info("RalviRio_._Properties_SetDefaultAndVerify: Verifying properties");
            FileGroup.SetDefaultPropertiesAndVerify(this, this.FullPath, Properties);
            DebugLog.Info("RalviRio_._Properties_SetDefaultAndVerify: Done");
        }

        /// <summary>
        /// Creates a new current Content group named after today's date, with database, content and
        /// index folders that do not yet exist. The caller must hold the exclusive lock.
        /// </summary>
        private void _AddNewCurrentFileGroup()
        {
            // Each base folder comes from configuration and falls back to the root folder `xlb`
            // when the setting is null.
            string attachmentsPath = this.xlg[ConfProp_AttachmentsPath] ?? this.xlb;
            string indexPath = this.xlg[ConfProp_IndexPath] ?? this.xlb;
            string storagePath = this.xlg[ConfProp_StoragePath] ?? this.xlb;
            // The base name uses the invariant culture, so a given day yields the same
            // two-digit-year, month and day name on any machine locale.
            string dateName = DateTime.Now.Date.ToString("yy.MM.dd", (IFormatProvider)CultureInfo.InvariantCulture);
            string name = dateName;
            int num = 2;
            string str1;
            string str2;
            string str3;
            while (true)
            {
                // The three stored paths are made relative to `xlb`, matching how properties are
                // serialized relative to the root.
                str1 = PathUtilities.GetRelativePath(this.xlb, Path.Combine(storagePath, name));
                str2 = PathUtilities.GetRelativePath(this.xlb, FileGroupPaths.GetContentSubFolder(string.Intern("Content"), Path.Combine(attachmentsPath, name)));
                str3 = PathUtilities.GetRelativePath(this.xlb, FileGroupPaths.GetIndexSubFolder(string.Intern("Content"), Path.Combine(indexPath, name)));
                if (!Directory.Exists(Path.Combine(this.xlb, str1)) && !Directory.Exists(Path.Combine(this.xlb, str2)) && !Directory.Exists(Path.Combine(this.xlb, str3)))
                    break;
                // Only the suffix changes between tries, and `num` starts at 2, so the first retry
                // gets suffix ".2".
                name = dateName + "." + num.ToString((IFormatProvider)CultureInfo.InvariantCulture);
                ++num;
            }
            FileGroupProperties Properties = new FileGroupProperties();
            Properties.Type = string.Intern("Content");
            Properties.DatabaseName = string.Intern("Firebird");
            Properties.DatabasePath = str1;
            Properties.ContentPath = str2;
            Properties.IndexPath = str3;
            // Defaults are filled and the properties validated before the row is inserted, so
            // invalid properties throw before anything is written.
            this.Properties_SetDefaultAndVerify(Properties);
            this._AddFileGroup(name, Properties, FileGroupState.Current);
        }

        /// <summary>
        /// Deletes a group's row by ID under the exclusive lock, then re-reads. This does not
        /// dispose loaded `FileGroup` instances or delete files on disk.
        /// </summary>
        public void RemoveFileGroup(int FileGroupID)
        {
            DebugLog.Info("RalviRio_::RemoveFileGroup");
            using (this.xle.Acquire(true, 15000, false, false, "RemoveFileGroup"))
            {
                DebugLog.Info("RalviRio_._RemoveFileGroup: FileGroupID = {0}", (object)FileGroupID);
                using (AbstractTransaction withWritePermissions = this.xlf.BeginTransaction(true))
                {
                    using (FbCommand fbCommand = this.xlf.CreateCommand(withWritePermissions))
                    {
                        fbCommand.CommandText = "DELETE FROM filegroup WHERE SF_ID = @id";
                        fbCommand.Parameters.AddWithValue("id", (object)FileGroupID);
                        fbCommand.ExecuteNonQuery();
                    }
                    withWritePermissions.Commit();
                    this.FileGroups_InvalidateCache();
                }
                DebugLog.Info("RalviRio_._RemoveFileGroup: Done");
                this.ReadFileGroups();
            }
        }

        public FileGroupInfoList GetFileGroups(bool withStatisticsSize)
        {
            DebugLog.Info("RalviRio_::GetFileGroups");
            using (this.xle.Acquire(false, 15000, false, false, "GetFileGroups"))
                return this._GetFileGroups(withStatisticsSize);
        }

        /// <summary>
        /// Returns the cached group list after overlaying the live state of every loaded
        /// `FileGroup`. The caller must hold the storage lock in either form.
        /// </summary>
        private FileGroupInfoList _GetFileGroups(bool withStatisticsSize)
        {
            DebugLog.Info("RalviRio_._GetFileGroups: Fetching file group list");
            // The cached list object itself is returned and changed in place, so the live-state
            // fields written below persist in the cache until it is invalidated.
            FileGroupInfoList fileGroups = this.FileGroups_GetCached();
            DebugLog.Info("RalviRio_._GetFileGroups: Merging state of loaded file groups");
            // Loaded groups are matched by ID. A match clears the "not loaded" error set when the
            // cache was built and copies the upgrade flag, message count and identity.
            foreach (FileGroup fileGroup in this.xlh)
            {
                FileGroupInfo fileGroupInfo = fileGroups.GetByFileGroupID(fileGroup.FileGroupID);
                if (fileGroupInfo != null)
                {
                    fileGroupInfo.Error = null;
                    fileGroupInfo.NeedsUpgrade = new bool?(fileGroup.NeedsUpgrade);
                    fileGroupInfo.StatCount = new long?(fileGroup.StatisticsNumberOfMessages);
                    // Calculating the size is optional, so callers that do not need it can pass
                    // false and avoid the calculation.
                    if (withStatisticsSize)
                        fileGroupInfo.StatSize = new long?(fileGroup.CalculateStatisticsSize());
                    fileGroupInfo.Identity = fileGroup.Identity;
                }
            }
            // A group that still has an error is not loaded. If `xll` records an error for its ID,
            // that kind and message replace the generic error text.
            foreach (FileGroupInfo fileGroupInfo in fileGroups)
            {
                FileGroupError fileGroupError;
                if (fileGroupInfo.Error != null && this.xll.TryGetValue((long)fileGroupInfo.FileGroupID, out fileGroupError))
                {
                    fileGroupInfo.ErrorKind = fileGroupError.Kind;
                    fileGroupInfo.Error = fileGroupError.Message;
                }
            }
            DebugLog.Info("RalviRio_._GetFileGroups: Done");
            return fileGroups;
        }

        /// <summary>
        /// Double-checked caching: `xlj` guards the `xli` field, and `xlk` ensures only one thread
        /// reads the database at a time while other readers still see a cached list.
        /// </summary>
        private FileGroupInfoList FileGroups_GetCached()
        {
            lock (this.xlj)
            {
                if (this.xli != null)
                    return this.xli;
            }
            // After taking `xlk`, the field is checked again, because another thread may have
            // filled it while this one waited.
            lock (this.xlk)
            {
                lock (this.xlj)
                {
                    if (this.xli != null)
                        return this.xli;
                }
                DebugLog.Info("RalviRio_.FileGroups_GetCached: Reading file groups from the database");
                FileGroupInfoList fileGroups = new FileGroupInfoList();
                // For the Home product type the database is not queried; a single group with ID 1,
                // named "Default" and marked Current, is synthesized on the root folder.
                if (this.xkz == ProductType.Home)
                {
                    FileGroupInfo fileGroupInfo = new FileGroupInfo();
                    fileGroupInfo.FileGroupID = 1;
                    fileGroupInfo.Name = "Default";
                    fileGroupInfo.RequestedState = FileGroupState.Current;
                    fileGroupInfo.Error = "The file group has not been loaded.";
                    fileGroupInfo.Properties = FileGroupProperties.CreateForPath(this.xlb, "Firebird");
                    fileGroups.Add(fileGroupInfo);
                }
                else
                {
                    using (AbstractTransaction transaction = this.xlf.BeginTransaction(false))
                    {
                        using (FbCommand fbCommand = this.xlf.CreateCommand(transaction))
                        {
                            fbCommand.CommandText = "SELECT SF_ID, SF_NAME, SF_CURRENT, SF_WRITEPROTECTED, SF_ENABLED, SF_PROPERTIES FROM filegroup";
                            using (FbDataReader reader = fbCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    FileGroupInfo fileGroupInfo = new FileGroupInfo();
                                    fileGroupInfo.FileGroupID = reader.GetInt32(0);
                                    fileGroupInfo.Name = reader.GetString(1);
                                    // Each flag counts as set only when its value is exactly 1.
                                    bool current = reader.GetInt16(2) == 1;
                                    bool writeProtected = reader.GetInt16(3) == 1;
                                    // The state is decoded by priority: not enabled gives
                                    // Disabled, then write-protected gives WriteProtected, then
                                    // current gives Current, otherwise Normal. For example, the
                                    // flags enabled=1, writeprotected=1, current=1 decode as
                                    // WriteProtected.
                                    if (reader.GetInt16(4) != 1)
                                        fileGroupInfo.RequestedState = FileGroupState.Disabled;
                                    else if (writeProtected)
                                        fileGroupInfo.RequestedState = FileGroupState.WriteProtected;
                                    else if (current)
                                        fileGroupInfo.RequestedState = FileGroupState.Current;
                                    else
                                        fileGroupInfo.RequestedState = FileGroupState.Normal;
                                    fileGroupInfo.Properties = FileGroupProperties.Parse(reader.GetString(5), this.xlb);
                                    // Every non-disabled group starts with a "not loaded" error;
                                    // `_GetFileGroups` clears it for groups found in `xlh`.
                                    if (fileGroupInfo.RequestedState != FileGroupState.Disabled)
                                        fileGroupInfo.Error = "The file group has not been loaded.";
                                    fileGroups.Add(fileGroupInfo);
                                }
                            }
                        }
                        transaction.Commit();
                    }
                }
                // The new list is published by writing `xli` after the database reads, while `xlk`
                // is still held.
                this.xli = fileGroups;
                DebugLog.Info("RalviRio_.FileGroups_GetCached: Done");
                return fileGroups;
            }
        }

        /// <summary>
        /// Sets the cached list to null, so the next `FileGroups_GetCached` rebuilds it from the
        /// database. The lists already handed out are not changed.
        /// </summary>
        private void FileGroups_InvalidateCache()
        {
            lock (this.xlj)
            {
                this.xli = null;
            }
            DebugLog.Info("RalviRio_.FileGroups_InvalidateCache: Done");
        }

        public FileGroupDetails GetFileGroupDetails(int FileGroupID)
        {
            using (this.xle.Acquire(false, 15000, false, false, "GetFileGroupDetails"))
                return this.FetchFileGroup_CheckExistence(FileGroupID).GetDetails();
        }

        /// <summary>
        /// Writes a group's three state flags in one transaction. For Current, every row's current
        /// flag is cleared first, so after commit only this row is flagged current.
        /// </summary>
        public void SetStateOfFileGroup(int FileGroupID, FileGroupState RequestedState)
        {
            DebugLog.Info("RalviRio_::SetStateOfFileGroup");
            using (this.xle.Acquire(true, 15000, false, false, "SetStateOfFileGroup"))
            {
                DebugLog.Info("RalviRio_._SetStateOfFileGroup: FileGroupID={0}, RequestedState={1}", (object)FileGroupID, (object)RequestedState.ToString());
                short Enabled;
                short WriteProtected;
                short Current;
                // The flags are computed before the transaction opens, so an out-of-range state
                // throws before any database work.
                RalviRio_.FileGroupStateToValues(RequestedState, out Enabled, out WriteProtected, out Current);
                using (AbstractTransaction withWritePermissions = this.xlf.BeginTransaction(true))
                {
                    if (RequestedState == FileGroupState.Current)
                    {
                        using (FbCommand fbCommand = this.xlf.CreateCommand(withWritePermissions))
                        {
                            fbCommand.CommandText = "UPDATE filegroup set SF_CURRENT = 0;";
                            fbCommand.ExecuteNonQuery();
                        }
                    }
                    using (FbCommand fbCommand = this.xlf.CreateCommand(withWritePermissions))
                    {
                        fbCommand.CommandText = "UPDATE filegroup set SF_ENABLED = @enabled, SF_WRITEPROTECTED = @writeprotected, SF_CURRENT = @current WHERE SF_ID = @id";
                        fbCommand.Parameters.AddWithValue("id", (object)FileGroupID);
                        fbCommand.Parameters.AddWithValue("enabled", (object)Enabled);
                        fbCommand.Parameters.AddWithValue("writeprotected", (object)WriteProtected);
                        fbCommand.Parameters.AddWithValue("current", (object)Current);
                        fbCommand.ExecuteNonQuery();
                    }
                    withWritePermissions.Commit();
                    this.FileGroups_InvalidateCache();
                }
                DebugLog.Info("RalviRio_._SetStateOfFileGroup: Done");
                this.ReadFileGroups();
            }
        }

        /// <summary>
        /// Maps a state to the three database flags: Disabled gives 0/0/0, WriteProtected gives
        /// 1/1/0, Normal gives 1/0/0 and Current gives 1/0/1, in the order enabled, writeprotected,
        /// current. Any other value throws `ArgumentOutOfRangeException`.
        /// </summary>
        private static void FileGroupStateToValues(
          FileGroupState RequestedState,
          out short Enabled,
          out short WriteProtected,
          out short Current)
        {
            switch (RequestedState)
            {
                case FileGroupState.Disabled:
                    Enabled = (short)0;
                    WriteProtected = (short)0;
                    Current = (short)0;
                    break;
                case FileGroupState.WriteProtected:
                    Enabled = (short)1;
                    WriteProtected = (short)1;
                    Current = (short)0;
                    break;
                case FileGroupState.Normal:
                    Enabled = (short)1;
                    WriteProtected = (short)0;
                    Current = (short)0;
                    break;
                case FileGroupState.Current:
                    Enabled = (short)1;
                    WriteProtected = (short)0;
                    Current = (short)1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(RequestedState));
            }
        }

        /// <summary>
        /// Verifies one group, or every usable group when the ID is -1, printing progress to the
        /// terminal.
        /// </summary>
        public void VerifyFileGroup(int FileGroupID)
        {
            int[] array;
            // For -1, the set of IDs is taken once under a shared lock, keeping groups with no
            // error that are not Disabled.
            if (FileGroupID != -1)
            {
                array = new int[1] { FileGroupID };
            }
            else
            {
                using (this.xle.Acquire(false, 15000, false, false, "VerifyFileGroup"))
                {
                    List<FileGroupInfo> list = this._GetFileGroups(false).FindAll((Predicate<FileGroupInfo>)(p => p.Error == null && p.RequestedState != FileGroupState.Disabled));
                    array = new int[list.Count];
                    for (int index = 0; index < list.Count; ++index)
                        array[index] = list[index].FileGroupID;
                }
            }
            // Each group is verified under its own exclusive lock acquisition, so the lock is
            // released between groups.
            for (int index = 0; index < array.Length; ++index)
            {
                Terminal.ClearCurrentLine();
                Terminal.WriteLine("Processing file group " + (index + 1).ToString() + " of " + (object)array.Length);
                // The status indicator is disposed in `finally`, so it is also torn down when
                // verification throws.
                IDisposable disposable = Terminal.CreateScopedStatusIndicator();
                try
                {
                    Terminal.WriteLine("Progress/status line:");
                    using (this.xle.Acquire(true, 15000, false, true, "VerifyFileGroup"))
                        this.FetchFileGroup_CheckExistence(array[index]).VerifyFileGroup();
                }
                finally
                {
                    disposable?.Dispose();
                }
            }
            Terminal.WriteLine("Verification finished.");
        }

        /// <summary>
        /// Checks one group or all groups and totals every problem found. It throws at the end if
        /// the total is nonzero.
        /// </summary>
        public void CheckFileGroup(int? FileGroupID, bool performChecksumCheck)
        {
            Terminal.WriteLine("Determining list of file groups.");
            Terminal.WriteSetProgressLine(new int?(0));
            System.Collections.Generic.List<FileGroupInfo> list;
            using (this.xle.Acquire(false, 15000, false, false, "FetchList"))
            {
                list = new System.Collections.Generic.List<FileGroupInfo>(this._GetFileGroups(false));
                if (FileGroupID.HasValue)
                {
                    // The lambda compares the `int` ID against the nullable `FileGroupID`; this
                    // holds only when it has a value, which the `HasValue` check guarantees here.
                    list = list.FindAll((Predicate<FileGroupInfo>)(p => p.FileGroupID == FileGroupID));
                    if (list.Count == 0)
                        throw new Exception(string.Format("Unable to find file group {0}", (object)FileGroupID.Value));
                }
            }
            int NumberOfErroneousFileGroups = 0;
            // The loop walks backwards, so `RemoveAt` does not shift entries not yet visited.
            // Groups that failed to load are counted as errors and dropped from processing.
            for (int index = list.Count - 1; index >= 0; --index)
            {
                FileGroupInfo fileGroupInfo = list[index];
                if (fileGroupInfo.Error != null)
                {
                    ++NumberOfErroneousFileGroups;
                    Terminal.WriteLine(string.Format("Bypassing erroneous file group (ID: {0}, Name: {1}): Error: {2}", (object)fileGroupInfo.FileGroupID, (object)fileGroupInfo.Name, (object)fileGroupInfo.Error));
                    list.RemoveAt(index);
                }
            }
            Terminal.ClearCurrentLine();
            Terminal.WriteLine(string.Format("Processing {0} file groups.", (object)list.Count));
            GlobalProgressValue progressValue = new GlobalProgressValue();
            for (int index = 0; index < list.Count; ++index)
            {
                // Each group gets a child slice of the global progress, by its index and the group
                // count; `StepForward` maps progress inside that slice to an overall percentage.
                GlobalProgressValue globalProgressValue = progressValue.ConstructChild(index, list.Count);
                Terminal.WriteSetProgressLine(new int?(globalProgressValue.StepForward(0, 100)));
                Terminal.ClearCurrentLine();
                FileGroupInfo fileGroupInfo = list[index];
                Terminal.WriteLine(string.Format("Processing file group with ID {0}, Name '{1}', ...", (object)fileGroupInfo.FileGroupID, (object)fileGroupInfo.Name));
                IDisposable disposable = Terminal.CreateScopedStatusIndicator();
                try
                {
                    Terminal.WriteLine("Progress/status line:");
                    // The storage lock is taken briefly for each phase and each message rather
                    // than for the whole check, so other operations can run between steps.
                    using (this.xle.Acquire(false, 15000, false, false, "CheckFileGroup"))
                    {
                        // A false result from the group-level check adds one error.
                        if (!this.FetchFileGroup_CheckExistence(fileGroupInfo.FileGroupID).CheckFileGroup(Terminal.GetProgressReporter()))
                            ++NumberOfErroneousFileGroups;
                    }
                    Terminal.WriteLine("Processing metadata...");
                    List<long> AllUsedMessageIDsByFileGroup;
                    using (this.xle.Acquire(false, 15000, false, false, "doMetadata"))
                        AllUsedMessageIDsByFileGroup = this.FetchFileGroup_CheckExistence(fileGroupInfo.FileGroupID).GetAllUsedMessageIDsByFileGroup();
                    Terminal.ClearCurrentLine();
                    Terminal.WriteLine(string.Format("Processing content of {0} messages...", (object)AllUsedMessageIDsByFileGroup.Count));
                    for (int index1 = 0; index1 < AllUsedMessageIDsByFileGroup.Count; ++index1)
                    {
                        Terminal.ClearCurrentLine();
                        long MessageID = AllUsedMessageIDsByFileGroup[index1];
                        try
                        {
                            using (this.xle.Acquire(false, 15000, false, false, "forMessage"))
                                this.FetchFileGroup_CheckExistence(fileGroupInfo.FileGroupID).CheckMessage(MessageID, performChecksumCheck, (Action<string>)(_Message =>
                                {
                                    ++NumberOfErroneousFileGroups;
                                    Terminal.WriteLine(string.Format("Message {0}: {1}", (object)MessageID, (object)_Message));
                                }));
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Error(ex);
                            ++NumberOfErroneousFileGroups;
                            Terminal.WriteLine(string.Format("Message {0}: Failed with error: {1}", (object)MessageID, (object)ExceptionHelpers.GetAllExceptionLines(ex)));
                        }
                        // A status line is written after every hundredth message, for example
                        // after the 100th (index 99) and the 200th (index 199).
                        if (index1 % 100 == 99)
                            Terminal.WriteStatusLine(string.Format("Inspected {0} messages...", (object)(index1 + 1)));
                        Terminal.WriteSetProgressLine(new int?(globalProgressValue.StepForward(index1 + 1, AllUsedMessageIDsByFileGroup.Count)));
                    }
                    Terminal.WriteStatusLine((string)null);
                    Terminal.WriteLine(string.Format("Inspected {0} messages.", (object)AllUsedMessageIDsByFileGroup.Count));
                    Terminal.WriteLine("Checking integrity of the metadata database of the file group...");
                    // The integrity check of the metadata database runs without taking the storage
                    // lock.
                    this.FetchFileGroup_CheckExistence(fileGroupInfo.FileGroupID).CheckMetadataDatabaseIntegrity((Action<string>)(Line =>
                    {
                        ++NumberOfErroneousFileGroups;
                        Terminal.WriteLine(Line);
                    }));
                }
                finally
                {
                    disposable?.Dispose();
                }
            }
            Terminal.WriteSetProgressLine(new int?(100));
            // Zero problems ends with a success line. Any nonzero total throws, so callers see a
            // failed check as an exception.
            if (NumberOfErroneousFileGroups == 0)
                Terminal.WriteLine("File group check finished without errors.");
            else
                throw new Exception(string.Format("File group checked finished with {0} errors.", (object)NumberOfErroneousFileGroups));
        }

        /// <summary>
        /// Repairs one group while holding the exclusive lock for the whole repair.
        /// </summary>
        public void RepairFileGroup(int FileGroupID, bool noMessageIntegrityChecks)
        {
            Terminal.WriteLine("Obtaining storage lock...");
            using (this.xle.Acquire(true, 15000, false, true, "RepairFileGroup"))
            {
                Terminal.WriteLine("Processing file group...");
                FileGroup FileGroup = this.FetchFileGroup_CheckExistence(FileGroupID);
                FileGroup.RepairFileGroup(noMessageIntegrityChecks);
            }
        }

        /// <summary>
        /// Reloads the groups under the exclusive lock without first clearing the cached list here.
        /// </summary>
        public void InvalidateFileGroupsCache()
        {
            DebugLog.Info("RalviRio_::InvalidateFileGroupsCache");
            using (this.xle.Acquire(true, 15000, false, false, "InvalidateFileGroupsCache"))
            {
                this.ReadFileGroups();
            }
        }

        /// <summary>
        /// Disposes and forgets every loaded group, then reloads. Nothing is written to the
        /// database.
        /// </summary>
        public void ClearFileGroupListWithoutSaving()
        {
            DebugLog.Info("RalviRio_::ClearFileGroupListWithoutSaving");
            using (this.xle.Acquire(true, 15000, false, false, "ClearFileGroupListWithoutSaving"))
            {
                DebugLog.Info("RalviRio_._ClearFileGroupListWithoutSaving: Removing fileGroups");
                foreach (FileGroup FileGroup in this.xlh)
                    FileGroup.Dispose();
                this.xlh.Clear();
                this.ReadFileGroups();
            }
        }

        public void SaveKey(FileGroupProperties keyFile)
        {
            DebugLog.Info("RalviRio_::SaveKey");
            FileGroup.SaveKey(keyFile);
        }

        public string[] WriteExportProtectorKey(FileGroupProperties keyFile)
        {
            DebugLog.Info("RalviRio_::WriteExportProtectorKey");
            return FileGroup.WriteExportProtectorKey(keyFile);
        }

        /// <summary>
        /// Returns quietly when a group's key matches this installation or cannot be compared.
        /// Otherwise it throws `NotFromThisInstallation` unless `IsClusterKeyFromOtherInstallation`
        /// accepts the key ID.
        /// </summary>
        internal void VerifyClusterKeyCompatibility(
          FileGroupProperties fileGroupStreamFactory)
        {
            // External groups, groups whose key file does not exist and groups with legacy key
            // files are all accepted without comparing key IDs.
            if (fileGroupStreamFactory.IsExternalFileGroup)
                return;
            string databaseFilePath = fileGroupStreamFactory.DatabaseFilePath;
            if (!File.Exists(KeyManagement.GetMainFilePath(databaseFilePath)))
                return;
            KeyManagement databaseKeyFileManagement = KeyManagement.AccessKeyFile(databaseFilePath);
            if (databaseKeyFileManagement.IsLegacyKeyFile())
                return;
            // An identical key ID to the one from `xkr` is accepted directly.
            if (this.xkr.GetKeyID() == databaseKeyFileManagement.GetKeyID())
                return;
            // A key that differs from this installation's and is rejected by
            // `IsClusterKeyFromOtherInstallation` throws, with the description of its key-ID kind
            // in the exception.
            if (!this.IsClusterKeyFromOtherInstallation(databaseKeyFileManagement.GetKeyID()))
                throw new KeyManagement.NotFromThisInstallation(KeyIdDescriptions.Describe(databaseKeyFileManagement.GetKeyIDKind()));
        }
    }
}
