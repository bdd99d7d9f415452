/*
 * Carries out the service's privileged administration calls: recovering a store's database, repair
 * and auto-create settings, key file checks, file-based backups with restore scripts, resolving
 * the session for each incoming call, license queries and updates, file system helpers for picking
 * a backup folder, and global store properties and statistics. Most methods check the caller's
 * rights with context.Require first, then open a store handle with GetStoreHandle in a using block
 * and pass the work to api.Instance. Long operations send their output to a terminal through
 * ProgressReporter, attaching first and always detaching in a finally block. License details are
 * cached under a lock and cleared whenever a new license is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

internal sealed partial class ArchiveComplianceService : System.IDisposable, ISessionHost<AccessContext>, ServiceHost
{
	#region Portal Internal API

	/// <summary>
	/// Rebuilds a file group's database from its recovery records. Input problems write a progress
	/// message and return without throwing. After the store call, the group is set to write
	/// protected. A verify follows only if nothing failed; otherwise the method throws.
	/// </summary>
	void ISessionHost<AccessContext>.StoreRecover(AccessContext context, System.Guid terminalID, int gid, string encryptionKey, bool recoverDeletedMessages)
	{
		// Backups and restore operations operate in english.
		System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");

		// The rights check runs before ProgressReporter.Attach, so a rejected caller never
		// attaches to the terminal.
		context.Require(p => p.IsSysAdmin);

		// The outer finally calls Detach, including after the early returns below and after
		// exceptions.
		ProgressReporter.Attach(terminalID);
		try
		{
			using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.StoreRecover)))
			{
				// Check input.
				var fileGroup = api.Instance.FileGroupList(false).FindByID(gid);
				if (fileGroup == null)
				{
					throw new ServerException(RalviRio.Storage.SR.FileGroupNotFound(gid), RalviRio.Common.Interfaces.ApiErrorCode.ResourceNotFound);
				}
				if (fileGroup.Properties.IsExternalFileGroup)
				{
					ProgressReporter.WriteLine("RecoverStore is not supported for external archive stores.");
					return;
				}
				// Recovery goes ahead only if the requested state includes Disabled or the group
				// has an error. For example, an enabled group with ErrorKind None stops here.
				if (!EnumFlags.In(fileGroup.RequestedState, RalviRio.Common.Types.FileGroupState.Disabled) && fileGroup.ErrorKind == RalviRio.Common.Types.FileGroupErrorKind.None)
				{
					ProgressReporter.WriteLine("Archive store must be disabled or in an error state to recover its database.");
					return;
				}

				// Check key file.
				var keyFilePath = KeyManager.KeyPathFromDatabasePath(fileGroup.Properties.DatabaseFilePath);
				// The key must come from exactly one source. With no key and no key file, recovery
				// stops. With no key but a key file, the key is decrypted from that file. With a
				// key given while a key file exists, recovery also stops, so an existing file is
				// never silently overridden.
				if (string.IsNullOrEmpty(encryptionKey))
				{
					if (!System.IO.File.Exists(keyFilePath))
					{
						ProgressReporter.WriteLine("No encryption key given and no key file for database found.");
						return;
					}
					else
					{
						var m = KeyManager.FromKeyFile(keyFilePath);
						encryptionKey = m.GetBase64EncodedDecryptedEncryptionKey(fileGroup.Properties.DatabaseFilePath);
					}
				}
				else
				{
					if (System.IO.File.Exists(keyFilePath))
					{
						ProgressReporter.WriteLine("Specify the encryption key only if the key file is missing. If the key file is broken, please move it to another location.");
						return;
					}
				}

				// Load recovery records.
				var recoveryRecords = new RecoveryRecordStore(fileGroup.Properties.ContentPath, encryptionKey, (fileGroup.Properties.Type == "FileSystemFlat"));
				var rrProps = recoveryRecords.ReadRecoveryProperties();
				// A null result means no usable rr.prop was read. The identity taken from it below
				// is needed before any database work starts.
				if (rrProps == null)
				{
					ProgressReporter.WriteLine("Archive store does not seem to have valid recovery record properties (rr.prop).");
					return;
				}
				string identity = rrProps["fileGroup.identity"];
				if (identity == null)
				{
					ProgressReporter.WriteLine("Could not determine identity for database to be recovered.");
					return;
				}

				// Work...
				ProgressReporter.WriteLine("Recovering database for archive store");
				ProgressReporter.WriteLine($" gid : {gid}");
				ProgressReporter.WriteLine(" name : " + fileGroup.Name);
				ProgressReporter.WriteLine(" database path : " + fileGroup.Properties.DatabaseFilePath);
				ProgressReporter.WriteLine(" index path : " + fileGroup.Properties.IndexPath);
				ProgressReporter.WriteLine(" content path : " + fileGroup.Properties.ContentPath);
				ProgressReporter.WriteLine(" recovery record path : " + recoveryRecords.BasePath);
				ProgressReporter.WriteLine(" archive store identity : " + identity);
				ProgressReporter.WriteLine("");

				// The audit event is built only when auditing is enabled for this event type, so
				// the path strings are not collected when it is off.
				if (AuditEnabled(context, RalviRio.Common.Types.AuditEventType.RecoverStoreStart))
				{
					AuditSuccess(context, RalviRio.Common.Types.AuditEventType.RecoverStoreStart,
						"FileGroupID", gid,
						"FileGroupName", fileGroup.Name,
						"FileGroupDatabasePath", fileGroup.Properties.DatabaseFilePath,
						"FileGroupIndexPath", fileGroup.Properties.IndexPath,
						"FileGroupContentPath", fileGroup.Properties.ContentPath,
						"FileGroupRecoveryRecordPath", recoveryRecords.BasePath,
						"FileGroupIdentity", identity
					);
				}

				// The four out values drive both the finish audit entry and the choice between
				// verifying and throwing below.
				api.Instance.StoreRecover(
					gid, encryptionKey, fileGroup.Properties,
					rrProps, recoverDeletedMessages,
					out var errorFiles, out var notRecovered, out var recovered, out var errorIndexes
				);

				ProgressReporter.WriteLine("");
				ProgressReporter.WriteLine("Recovered database for archive store.");
				ProgressReporter.WriteLine("");

				if (AuditEnabled(context, RalviRio.Common.Types.AuditEventType.RecoverStoreFinish))
				{
					// Each list becomes one comma-separated string, or "None" when it is empty.
					// For example, error files ["a.rr", "b.rr"] become "a.rr, b.rr".
					string errorFilesText;
					if (errorFiles.Count > 0)
					{
						errorFilesText = string.Join(", ", errorFiles);
					}
					else
					{
						errorFilesText = "None";
					}

					string notRecoveredText;
					if (notRecovered.Count > 0)
					{
						notRecoveredText = string.Join(", ", notRecovered);
					}
					else
					{
						notRecoveredText = "None";
					}

					string errorIndexText;
					if (errorIndexes.Count > 0)
					{
						errorIndexText = string.Join(", ", errorIndexes);
					}
					else
					{
						errorIndexText = "None";
					}
					
					AuditSuccess(context, RalviRio.Common.Types.AuditEventType.RecoverStoreFinish,
						"Recovered mails", recovered,
						"Unreadable recovery record files", errorFilesText,
						"Unrecoverable mails", notRecoveredText,
						"Archives with broken Index", errorIndexText
					);
				}

				// The store is set to write protected and synchronized whether or not recovery hit
				// errors. This happens before the verify, so a failed run still leaves the store
				// protected.
				ProgressReporter.WriteLine("Setting archive store to write protected.");
				ProgressReporter.WriteLine("");
				((ISessionHost<AccessContext>)this).FileGroupSetRequestedState(context, gid, RalviRio.Common.Types.FileGroupState.WriteProtected);
				api.Instance.FileGroupSynchronize();

				// Verify runs only when all three problem lists are empty.
				if (errorFiles.Count == 0 && notRecovered.Count == 0 && errorIndexes.Count == 0)
				{
					// " (with search indexes)" appears only when deleted messages were not
					// recovered. This matches the second argument passed to FileGroupVerify.
					ProgressReporter.WriteLine("Verify recovered archive store" + (recoverDeletedMessages ? "" : " (with search indexes)") + ".");
					try
					{
						using (ProgressReporter.Indent())
						{
							// Ignore indexes if we recovered any deleted messages, since they are out of sync
							api.Instance.FileGroupVerify(gid, !recoverDeletedMessages);
						}
					}
					finally
					{
						// The warning sits in finally, so it is printed even if the verify throws.
						if (recoverDeletedMessages)
						{
							// Remind the user to fix recovery record errors, if he continues to use this store
							ProgressReporter.WriteLine("");
							ProgressReporter.WriteLine("");
							ProgressReporter.WriteLine("/******************************************************************************/");
							ProgressReporter.WriteLine("/* ATTENTION:                                                                 */");
							ProgressReporter.WriteLine("/*                                                                            */");
							ProgressReporter.WriteLine("/* Due to the recovery of deleted messages the recovery records are no longer */");
							ProgressReporter.WriteLine("/* in sync with the database. You MUST recreate the recovery records using    */");
							ProgressReporter.WriteLine("/* the RecreateRecoveryRecords API command.                                   */");
							ProgressReporter.WriteLine("/******************************************************************************/");
							ProgressReporter.WriteLine("");
							ProgressReporter.WriteLine("");
						}
					}
					ProgressReporter.WriteFinished();
				}
				else
				{
					// This is thrown inside the using block, so the store handle is disposed and
					// the outer finally still detaches the reporter.
					throw new System.Exception("RecoverStore has finished with errors. A verify of the archive store will be omitted." +
						System.Environment.NewLine + "Please review the output for errors. If still feasible, start a verify manually afterwards.");
				}
			}
		}
		finally
		{
			ProgressReporter.Detach(true);
		}
	}

	/// <summary>
	/// Runs the store's database repair with its progress output sent to the given terminal.
	/// </summary>
	void ISessionHost<AccessContext>.StoreRepairDatabase(AccessContext context, System.Guid terminalID, int gid)
	{
		context.Require(p => p.IsSysAdmin);

		ProgressReporter.Attach(terminalID);
		try
		{
			using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.StoreRepairDatabase)))
			{
				api.Instance.StoreRepairDatabase(gid);
			}
		}
		finally
		{
			ProgressReporter.Detach(true);
		}
	}

	AutoCreateStoreConfiguration ISessionHost<AccessContext>.StoreGetAutoCreateConfiguration(AccessContext context)
	{
		context.Require(p => p.IsSysAdmin);

		using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.StoreGetAutoCreateConfiguration)))
		{
			return api.Instance.GetAutoCreateStoreConfiguration();
		}
	}

	void ISessionHost<AccessContext>.StoreSetAutoCreateConfiguration(AccessContext context, AutoCreateConfiguration config)
	{
		context.Require(p => p.IsSysAdmin);
		// The configuration is validated before a store handle is opened, so invalid input never
		// reaches the store.
		config.ValidateObject(nameof(config));

		using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.StoreSetAutoCreateConfiguration)))
		{
			api.Instance.SetAutoCreateStoreConfiguration(config);
		}
	}

	/// <summary>
	/// Returns false only for a KeyManagementException; any other exception reaches the caller.
	/// </summary>
	bool ISessionHost<AccessContext>.FileGroupEnsureKeyFileIsCurrent(AccessContext context, int gid, string passphrase)
	{
		context.Require(p => p.IsSysAdmin);

		using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.FileGroupEnsureKeyFileIsCurrent)))
		{
			try
			{
				api.Instance.FileGroupEnsureKeyFileIsCurrent(gid, passphrase, false);
				return true;
			}
			catch (KeyManager.KeyManagementException)
			{
				return false;
			}
		}
	}

	PassphraseDescription ISessionHost<AccessContext>.FileGroupGetPassphraseDescription(AccessContext context, int gid)
	{
		context.Require(p => p.IsSysAdmin);

		using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.FileGroupGetPassphraseDescription)))
		{
			return api.Instance.FileGroupGetPassphraseDescription(gid);
		}
	}

	/// <summary>
	/// Copies the data directory, a file-based audit log and every archive store into
	/// targetDirectory while archive access is frozen. It then writes Restore.csv and Restore.bat,
	/// thaws, and throws if any file or directory failed to copy.
	/// </summary>
	void ISessionHost<AccessContext>.StoreBackup(AccessContext context, System.Guid terminalID, string targetDirectory, bool excludeIndex)
	{
		ArgumentValidator.AbsolutePath(targetDirectory, nameof(targetDirectory));
		context.Require(p => p.IsSysAdmin);

		ProgressReporter.Attach(terminalID);
		try
		{
			ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupCollectingList);
			ProgressReporter.SetPercentProgress(0);

			/*
			* Backup Progress - one step for the data directory, one for the audit log
			* and three per archive store (database, content and index).
			*/
			
			int noOfFileGroups;
			
			// BackupStatus and BackupContext are value types: their fields are set without a
			// constructor, and they are passed by ref to CopyBackupFiles so that its changes to
			// errors and progress come back here.
			BackupStatus backupStatus;
			string storeHomeDirectory;
			BackupContext backupContext;
			FileGroupList allFileGroups;
			// This handle is used only to read the store path and the group list. It is closed
			// again before the archive is frozen.
			using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.StoreBackup)))
			{
				storeHomeDirectory = api.Instance.FullPath;
				allFileGroups = api.Instance.FileGroupList(false);
			}
			// Any group whose type is not "FileSystemInternal" makes the whole backup fail before
			// anything is frozen or copied.
			if (allFileGroups.Exists(a => a.Properties.Type != "FileSystemInternal"))
			{
				throw new System.Exception(RalviRio.ServiceFoundation.SR.StoreBackupUnsupportedArchiveStoreType);
			}

			// Sorting by ID fixes the order of the backup folders, the progress steps and the
			// Restore.csv rows.
			allFileGroups.Sort((a, b) => a.FileGroupID.CompareTo(b.FileGroupID));

			ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupBackingUpDB(allFileGroups.Count));
			ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupFreezingArchive);

			// Freeze comes before any copying. Thaw sits in the matching finally, so access
			// resumes even when the backup throws.
			ralviRioAccess.Freeze(true);
			backupStatus.errors = false;
			try
			{
				backupContext.progressContext = new ProgressContext();
				backupContext.restoreDatabase = new List<System.Tuple<char, string, string, string>>();

				noOfFileGroups = allFileGroups.Count;
				// For example, 4 groups give 3*4+1+1 = 14 steps. Each InternalStoreBackup call
				// here uses one step through currentProgress++. The content and index copies get
				// backupContext by ref.
				backupContext.progressCount = (3 * noOfFileGroups) + 1 + 1;
				backupContext.currentProgress = 0;

				// The data directory is copied flat with mask "*" straight into the target root.
				InternalStoreBackup(_dataDirectory, targetDirectory, targetDirectory, false, ref backupStatus.errors, "*",
					backupContext.progressContext.GetChildContext(backupContext.currentProgress++, backupContext.progressCount));

				// Backup *.cfg files...
				foreach (var fileInfo in new System.IO.DirectoryInfo(_dataDirectory).GetFiles())
				{
					// 'F' rows name a file to restore from the backup-relative folder "." into the
					// data directory. They are built from the source listing.
					backupContext.restoreDatabase.Add(Tuple.Create('F', ".", _dataDirectory, fileInfo.Name));
				}

				// Backup audit log if it is a file-based one...
				if (_auditLogConfiguration != null && _auditLogConfiguration.Type == RalviRio.Common.Types.AuditLogType.FileSystem)
				{
					// The audit log is copied recursively, but only *.log files. The 'D' row has
					// an empty file name, so Restore.csv writes it with three columns.
					string auditLogPath = System.IO.Path.Combine(targetDirectory, "Audit Log");
					InternalStoreBackup(_auditLogConfiguration.Path, auditLogPath, auditLogPath, true, ref backupStatus.errors, "*.log",
						backupContext.progressContext.GetChildContext(backupContext.currentProgress++, backupContext.progressCount));
					backupContext.restoreDatabase.Add(Tuple.Create('D', @"Audit Log", _auditLogConfiguration.Path, string.Empty));
				}
				else
				{
					// With no file-based audit log, the audit step is skipped. This keeps each
					// group's steps at the same slots in the progress count.
					backupContext.currentProgress++;
				}

				// Per FileGroup...
				for (int archiveIndex = 0; archiveIndex < allFileGroups.Count; archiveIndex++)
				{
					var fileGroup = allFileGroups[archiveIndex];

					// Special handling for the legacy default file group.
					string backupDirectoryName = (PathHelper.GetRelativePathMS(storeHomeDirectory, fileGroup.Properties.DatabasePath, false) == @"~\DefaultFileGroup")
						? "DefaultFileGroup"
						: $"FileGroup{fileGroup.FileGroupID:D3}"
					;

					string backupDirectoryPath = System.IO.Path.Combine(targetDirectory, backupDirectoryName);

					// ... database files ...
					InternalStoreBackup(fileGroup.Properties.DatabasePath, backupDirectoryPath, backupDirectoryPath, false, ref backupStatus.errors, "RalviRioFileGroup.*",
						backupContext.progressContext.GetChildContext(backupContext.currentProgress++, backupContext.progressCount));
					// Database restore rows are listed from the backup folder after copying, so
					// they name the files actually present there.
					foreach (var fileInfo in new System.IO.DirectoryInfo(backupDirectoryPath).GetFiles("RalviRioFileGroup.*"))
					{
						backupContext.restoreDatabase.Add(Tuple.Create('F', backupDirectoryName, fileGroup.Properties.DatabasePath, fileInfo.Name));
					}

					// ... content files ...
					CopyBackupFiles(
						fileGroup.Properties.ContentPath, Path.Combine(backupDirectoryPath, "Content"), Path.Combine(backupDirectoryName, "Content"),
						true, new[] { "*.dat", "*.rr", "rr.prop" },
						ref backupStatus, ref backupContext
					);
					// ... index files (excluded, if desired) ...
					if (excludeIndex)
					{
						CopyBackupFiles(
							fileGroup.Properties.IndexPath, Path.Combine(backupDirectoryPath, "Index"), Path.Combine(backupDirectoryName, "Index"),
							false, new[] { "IndexFolder.txt" },
							ref backupStatus, ref backupContext
						);
					}
					else
					{
						CopyBackupFiles(
							fileGroup.Properties.IndexPath, Path.Combine(backupDirectoryPath, "Index"), Path.Combine(backupDirectoryName, "Index"),
							false, new[] { "Index*.dat" },
							ref backupStatus, ref backupContext
						);
					}
				}

				ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupCreatingRestoreCsv);
				using (var fileStream = FileOperations.Open(System.IO.Path.Combine(targetDirectory, "Restore.csv"), System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
				using (var streamWriter = new System.IO.StreamWriter(fileStream, System.Text.Encoding.UTF8))
				{
					// Restore.csv is UTF-8, tab-separated, with every field quoted. Rows that name
					// a file have a fourth column that the header does not list.
					streamWriter.WriteLine("\"Type Indicator\"\t\"File or Directory to restore\"\t\"Destination directory\"");
					foreach (var tpl in backupContext.restoreDatabase)
					{
						// A trailing backslash is trimmed from the destination: "D:\Data\" becomes
						// "D:\Data".
						string dir = tpl.Item3.TrimEnd('\\');
						if (!string.IsNullOrEmpty(tpl.Item4))
						{
							streamWriter.WriteLine("\"{0}\"\t\"{1}\"\t\"{2}\"\t\"{3}\"", tpl.Item1, tpl.Item2, dir, tpl.Item4);
						}
						else
						{
							streamWriter.WriteLine("\"{0}\"\t\"{1}\"\t\"{2}\"", tpl.Item1, tpl.Item2, dir);
						}
					}
				}

				ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupCreatingRestoreBat);
				// Restore.bat is the embedded resource copied unchanged. FileMode.Create
				// overwrites any earlier copy.
				using (var fileStream = FileOperations.Open(System.IO.Path.Combine(targetDirectory, "Restore.bat"), System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
				using (var templateStream = typeof(ArchiveComplianceService).Assembly.GetManifestResourceStream("RalviRio.ServiceFoundation.Resources.Restore.bat"))
				{
					StreamHelper.CopyToEnd(templateStream, fileStream);
				}
			}
			finally
			{
				// After thawing, a store handle is opened and disposed. A failure there is only
				// logged, so it cannot replace an exception already in flight.
				ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupThawingArchive);
				ralviRioAccess.Thaw();
				try
				{
					GetStoreHandle(nameof(ISessionHost<AccessContext>.StoreBackup)).Dispose();
				}
				catch (System.Exception ex)
				{
					Logger.Exception("RalviRioServiceFoundation.StoreThawUnchecked", ex);
				}
			}

			ProgressReporter.SetPercentProgress(100);
			// Copy errors were collected rather than thrown, so they surface here as one
			// exception, after the thaw. Only a clean run sets _backupWarningTimestamp to the
			// current UTC time.
			if (backupStatus.errors)
			{ 
				throw new System.Exception(RalviRio.ServiceFoundation.SR.BackupBackingUpDBErrors(allFileGroups.Count));
			}
			else
			{
				_backupWarningTimestamp = System.DateTime.UtcNow;
				ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupBackingUpDBSuccess(allFileGroups.Count));
			}
		}
		finally
		{
			ProgressReporter.Detach(true);
		}
	}

	/// <summary>
	/// Incrementally copies files that match fileMask, and with recurse also every subdirectory
	/// except rootTargetDirectory. That exclusion keeps a target inside the source from being
	/// copied into itself. A failure on one file or directory is logged, sets errors and moves on.
	/// ServerAbortException is rethrown so that a cancel stops the whole backup.
	/// </summary>
	private void InternalStoreBackup(string sourceDirectory, string targetDirectory, string rootTargetDirectory, bool recurse, ref bool errors, string fileMask, ProgressContext progressContext)
	{
		// SafeToCancel is checked on entry and before each item, so a cancel is noticed between
		// copies.
		ProgressReporter.SafeToCancel();
		ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupCopyingDirectory(sourceDirectory, targetDirectory, recurse));
		ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(0, 100));
		try
		{
			// Create directory as empty directories are omitted by some copy programs
			System.IO.Directory.CreateDirectory(targetDirectory);

			var dir = new System.IO.DirectoryInfo(sourceDirectory);
			var items = new List<System.IO.FileSystemInfo>();
			// The mask filters files only. Subdirectories are all taken, and the mask applies
			// again inside each one through the recursive call.
			items.AddRange(dir.GetFiles(fileMask));
			if (recurse)
			{
				System.IO.DirectoryInfo targetDirInfo = new System.IO.DirectoryInfo(rootTargetDirectory);
				var allowedDirectories = dir.GetDirectories().Where(d => d.FullName != targetDirInfo.FullName);
				items.AddRange(allowedDirectories);
			}

			for (int i = 0; i < items.Count; i++)
			{
				ProgressReporter.SafeToCancel();
				// Progress is item i of items.Count within this context. A subdirectory gets the
				// child context for slot i, so its own progress fills that slot.
				ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(i, items.Count));

				var item = items[i];
				if (item is System.IO.FileInfo)
				{
					var sourceFile = (System.IO.FileInfo)item;
					string targetFile = System.IO.Path.Combine(targetDirectory, sourceFile.Name);

					bool copy = false;
					if (System.IO.File.Exists(targetFile))
					{
						var targetFileInfo = new System.IO.FileInfo(targetFile);
						// An existing target file is replaced if its length differs or its write
						// time is at least one second away in either direction. For example, equal
						// lengths 0.5 s apart are skipped, but 2 s apart are copied.
						copy = targetFileInfo.Length != sourceFile.Length || (targetFileInfo.LastWriteTimeUtc - sourceFile.LastWriteTimeUtc).Duration() >= new System.TimeSpan(0, 0, 1);
					}
					else
					{
						copy = true;
					}

					if (copy)
					{
						ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupCopyingFile(sourceFile.Name));
						try
						{
							System.IO.File.Copy(sourceFile.FullName, targetFile, true);
							// The source's write time is copied onto the target so that the next
							// backup into the same folder can skip unchanged files.
							System.IO.File.SetLastWriteTimeUtc(targetFile, sourceFile.LastWriteTimeUtc);
							continue;
						}
						catch (RalviRio.Common.Interfaces.ServerAbortException)
						{
							throw;
						}
						catch (System.Exception ex)
						{
							Logger.Exception("RalviRioServiceFoundation.InternalStoreBackup", ex);
							errors = true;
							ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupErrorFile(sourceFile.FullName, ExceptionFormatter.Format(ex)));
							continue;
						}
					}
					else
					{
						ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupSkippingFile(sourceFile.Name));
					}
				}
				else if (item is System.IO.DirectoryInfo)
				{
					InternalStoreBackup(item.FullName, System.IO.Path.Combine(targetDirectory, item.Name), rootTargetDirectory, recurse, ref errors, fileMask, progressContext.GetChildContext(i, items.Count));
				}
			}
			ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(items.Count, items.Count));
		}
		catch (RalviRio.Common.Interfaces.ServerAbortException)
		{
			throw;
		}
		catch (System.Exception ex)
		{
			Logger.Exception("RalviRioServiceFoundation.InternalStoreBackup", ex);
			errors = true;
			ProgressReporter.WriteLine(RalviRio.ServiceFoundation.SR.BackupErrorDirectory(sourceDirectory, ExceptionFormatter.Format(ex)));
		}
	}

	#endregion

	#region 'Protocol-Agnostic' Back-End

	/// <summary>
	/// Finds the caller's session and builds the AccessContext for the action. An empty session ID
	/// in the service provider edition uses the cloud sysadmin session, and in the home edition
	/// uses the home session. Any other call needs a registered session with no MFA code pending.
	/// The session's user data is reloaded when the user database version has changed.
	/// </summary>
	void ServiceHost.SessionInvoke(RemoteClientInfo remoteInfo, RalviRio.Core.MSBinaryString sessionID, System.Action<SessionContext> action)
	{
		if (remoteInfo == null)
		{
			throw new System.ArgumentNullException(nameof(remoteInfo));
		}

		// Determine Session
		UserSession session = null;
		if (_host.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition && sessionID.Length == 0)
		{
			if (_cloudSysAdminSession == null)
			{
				throw new System.InvalidOperationException("_cloudSysAdminSession is null.");
			}
			session = _cloudSysAdminSession;
			// These en-US cultures can be replaced by the later call that uses the session's own
			// cultures.
			CultureHelper.SafeSetCulturesIfNotNull("en-US", "en-US");
		}
		else if (_host.ProductType == RalviRio.Common.Types.ProductType.Home && sessionID.Length == 0)
		{
			if (_homeSession == null)
			{
				throw new System.InvalidOperationException("_homeSession is null.");
			}
			session = _homeSession;
		}
		else
		{
			// Find session
			session = SessionRegistry.Global.FindSession(sessionID);
			if (session == null)
			{
				throw new RalviRio.Common.Interfaces.ServerLoginFailedException();
			}
			else if (session.MfaCodeRequired)
			{
				throw new RalviRio.Common.Interfaces.ServerLoginFailedException();
			}

			// Update session activity
			session.Touch();

			// Update session object if user db version changed
			if (session.UserInfoVersion != System.Threading.Interlocked.Read(ref UserDatabaseVersion))
			{
				using (var api = GetStoreHandle("SessionInvoke"))
				{
					var userInfo = api.Instance.UserGetInfo(session.UserName, false, false);
					// A non-admin whose rights lack the Login flag is removed from the registry
					// and refused, so one failed call ends the session.
					if (!userInfo.IsAdmin && ((userInfo.Rights & UserRights2.Login) != UserRights2.Login))
					{
						SessionRegistry.Global.UnregisterSession(session.SessionID);
						throw new RalviRio.Common.Interfaces.ServerLoginFailedException();
					}
					session.UserFullName = userInfo.FullName;
					session.UserIsAdmin = userInfo.IsAdmin;
					session.UserRights = userInfo.Rights;
					session.UserInfoVersion = System.Threading.Interlocked.Read(ref UserDatabaseVersion);
				}
			}
		}

		// Initialize thread culture
		CultureHelper.SafeSetCulturesIfNotNull(session.ClientCulture, session.ClientUICulture);

		// Create security context
		var context = new AccessContext(_host.ProductType, remoteInfo, session, (session == _cloudSysAdminSession));

		// Perform action
		action(new SessionContextWrapper<AccessContext>(this, context));
	}

	#endregion

	#region Server API

	/// <summary>
	/// Loads the product-specific license on first read and returns the cached copy afterwards. A
	/// CryptographicException becomes a UserErrorException, and the cache stays null, so the next
	/// read tries again. The lock makes concurrent first reads load only once.
	/// </summary>
	internal LicenseDetails LicenseInfo
	{
		get
		{
			lock (_licenseInfoCacheSyncObj)
			{
				if (_licenseInfoCache == null)
				{
					try
					{
						_licenseInfoCache = LicenseFile.GetProductSpecificLicenseInfo(_host.ProductType);
					}
					catch (System.Security.Cryptography.CryptographicException)
					{
						throw new RalviRio.Common.Interfaces.UserErrorException(RalviRio.Common.SR.LicenseFileInvalid);
					}
				}
				return _licenseInfoCache;
			}
		}
	}

	private LicenseDetails GetLicenseInfo() { return LicenseInfo; }

	/// <summary>
	/// Clearing the cache under the same lock makes the next LicenseInfo read reload the license
	/// file.
	/// </summary>
	private void InvalidateLicenseInfoCache()
	{
		lock (_licenseInfoCacheSyncObj)
		{
			_licenseInfoCache = null;
		}
	}

	string ISessionHost<AccessContext>.LicenseGetInfo(AccessContext context, out bool valid)
	{
		context.Require(p => p.IsArchiveAdmin);

		var info = LicenseInfo;
		valid = info.IsValid;
		return info.Info;
	}

	/// <summary>
	/// Unlike LicenseGetInfo, this call checks no rights.
	/// </summary>
	string ISessionHost<AccessContext>.LicenseGetBasicInfo(AccessContext context, out bool valid)
	{
		var info = LicenseInfo;
		valid = info.IsValid;
		return info.BasicInfo;
	}

	string ISessionHost<AccessContext>.LicenseGetMachineNameForActivation(AccessContext context)
	{
		// The activation queries are refused in the service provider edition whatever the caller's
		// rights.
		context.Require(p => _host.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition && p.IsArchiveAdmin);

		return System.Environment.MachineName;
	}

	string ISessionHost<AccessContext>.LicenseGetVersionForActivation(AccessContext context)
	{
		context.Require(p => _host.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition && p.IsArchiveAdmin);

		return RalviRio.Core.MSEnv.AppVersion;
	}

	string ISessionHost<AccessContext>.LicenseGetOperatingSystemDisplayNameForActivation(AccessContext context)
	{
		context.Require(p => _host.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition && p.IsArchiveAdmin);

		return RalviRio.Core.MSEnv.OperatingSystemDisplayName;
	}

	/// <summary>
	/// The order matters: write the file, clear the cache, then read validity, so that valid
	/// reflects the new license. Afterwards the key management gets the product key and the key
	/// files are brought up to date.
	/// </summary>
	void ISessionHost<AccessContext>.LicenseSetInfo(AccessContext context, string info, out bool valid)
	{
		context.Require(p => _host.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition && p.IsArchiveAdmin);

		// Update license file, if not asking to validate
		if (info != "*")
		{
			LicenseFile.WriteSignedLicense(info);
		}

		// Reset license info cache
		this.InvalidateLicenseInfoCache();

		// Determine validity of license
		valid = LicenseInfo.IsValid;

		// Update configurable limits and features
		using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.LicenseSetInfo)))
		{
			((IInstanceInfo)api.Instance).KeyManagement.ChangeProductKey(LicenseInfo.ProductKey);
			api.Instance.EnsureKeyFilesAreCurrent();
		}
	}

	bool ServiceHost.LicenseIsValid
	{
		get { return LicenseInfo.IsValid; }
	}

	RalviRio.Common.Types.ProductType ServiceHost.ProductType
	{
		get { return _host.ProductType; }
	}

	/// <summary>
	/// The KeyManager object is read from the store instance, and the handle is disposed before the
	/// object is returned.
	/// </summary>
	KeyManager ServiceHost.KeyManagement
	{
		get 
		{
			using (var store = GetStoreHandle("KeyManagement"))
			{
				return ((IInstanceInfo)store.Instance).KeyManagement;
			}
		}
	}

	bool ISessionHost<AccessContext>.LicenseGetEffectiveIsLimitedTrial(AccessContext context)
	{
		return LicenseInfo.EffectiveIsLimitedTrial;
	}

	#endregion

	#region Backup API

	bool ISessionHost<AccessContext>.FileSystemDirectoryIsEmpty(AccessContext context, string directory, bool missingAllowed)
	{
		ArgumentValidator.String(directory, nameof(directory));
		context.Require(p => p.IsSysAdmin);

		bool exists = Directory.Exists(directory);
		// Returns true when the directory exists with no entries, or is missing while
		// missingAllowed is true. For example, an existing folder holding one file gives false.
		return (exists && Directory.GetFileSystemEntries(directory).Length == 0) || (!exists && missingAllowed);
	}

	void ISessionHost<AccessContext>.FileSystemCreateDir(AccessContext context, string directory)
	{
		ArgumentValidator.String(directory, nameof(directory));
		context.Require(p => p.IsSysAdmin);

		Directory.CreateDirectory(directory);
	}

	/// <summary>
	/// Get a list of subdirectories or all disks if directory is null
	/// </summary>
	/// <returns>
	/// List of subdirectories or all disks if directory is null
	/// </returns>
	string ISessionHost<AccessContext>.FileSystemGetSubdirs(AccessContext context, string directory)
	{
		ArgumentValidator.StringOrNull(directory, nameof(directory));
		context.Require(p => p.IsSysAdmin);

		// Each result is one line. With no directory, a line is "name|name (format; N MB
		// available)", where N is free bytes divided by 1024 twice: 5,368,709,120 bytes show as
		// 5,120 MB. A drive that throws while being read is logged and left out. Any other failure
		// is logged and whatever text was built so far is returned.
		var builder = new System.Text.StringBuilder();

		try
		{
			if (string.IsNullOrEmpty(directory))
			{
				foreach (var drive in System.IO.DriveInfo.GetDrives())
				{
					try
					{
						string driveLine = drive.Name + "|";
						driveLine += string.Format("{0} ({1}; {2:N0} MB available)", drive.Name, drive.DriveFormat, drive.AvailableFreeSpace / 1024 / 1024);

						builder.AppendLine(driveLine);
					}
					catch (System.Exception ex)
					{
						Logger.Exception("RalviRioServiceFoundation.FileSystemGetSubdirs:Inner", ex);
					}
				}
			}
			else
			{
				foreach (var driveInfo in new System.IO.DirectoryInfo(directory).GetDirectories())
				{
					builder.AppendLine(driveInfo.Name);
				}
			}
		}
		catch (System.Exception ex)
		{
			Logger.Exception("RalviRioServiceFoundation.FileSystemGetSubdirs:Outer", ex);
		}

		return builder.ToString();
	}

	/// <summary>
	/// Proves write access by creating and deleting a uniquely named file. Any I/O failure reaches
	/// the caller, and a missing directory raises DirectoryNotFoundException.
	/// </summary>
	void ISessionHost<AccessContext>.FileSystemTestWrite(AccessContext context, string directory)
	{
		ArgumentValidator.AbsolutePath(directory, nameof(directory));
		context.Require(p => p.IsSysAdmin);

		if (!Directory.Exists(directory))
		{
			throw new System.IO.DirectoryNotFoundException();
		}

		// Test write access
		var filename = System.IO.Path.Combine(directory, "TestFile-" + System.Guid.NewGuid().ToString() + ".txt");
		System.IO.File.WriteAllText(filename, "Test File", System.Text.Encoding.UTF8);
		System.IO.File.Delete(filename);
	}

	#endregion

	#region Store Miscellaneous Functions

	/// <summary>
	/// Compacts the store with its progress output sent to the given terminal.
	/// </summary>
	void ISessionHost<AccessContext>.MasterCompact(AccessContext context, System.Guid terminalID)
	{
		context.Require(p => p.IsSysAdmin);

		ProgressReporter.Attach(terminalID);
		try
		{
			using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.MasterCompact)))
			{
				api.Instance.Compact();
			}
		}
		finally
		{
			ProgressReporter.Detach(true);
		}
	}

	string ISessionHost<AccessContext>.StoreGetGlobalProperty(AccessContext context, string name)
	{
		ArgumentValidator.String(name, nameof(name));
		// Names in publicReadableProperties need only archive access, even if they start with
		// "system.". Other names starting with "system." (any case) need sysadmin, and all the
		// rest need archive admin.
		if (System.Array.IndexOf(publicReadableProperties, name) >= 0)
		{
			context.Require(p => p.HasArchiveAccess);
		}
		else if (name.StartsWith("system.", System.StringComparison.InvariantCultureIgnoreCase))
		{
			context.Require(p => p.IsSysAdmin);
		}
		else
		{
			context.Require(p => p.IsArchiveAdmin);
		}

		using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.StoreGetGlobalProperty)))
		{
			return api.Instance.Properties.ReadString(name);
		}
	}

	void ISessionHost<AccessContext>.StoreSetGlobalPropertyWithReason(AccessContext context, string name, string value, string reason)
	{
		ArgumentValidator.String(name, nameof(name));
		// Writing has no public tier: "system." names need sysadmin and all others need archive
		// admin.
		if (name.StartsWith("system.", System.StringComparison.InvariantCultureIgnoreCase))
		{
			context.Require(p => p.IsSysAdmin);
		}
		else
		{
			context.Require(p => p.IsArchiveAdmin);
		}

		string valueOld;
		using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.StoreSetGlobalPropertyWithReason)))
		{
			// The old value is read before the write so the audit entry can show it. A null old
			// value is recorded as "(default)".
			valueOld = api.Instance.Properties[name];
			api.Instance.Properties.Write(name, value);
		}

		// Update compliance config cache if necessary
		if (name.StartsWith("compliance.", System.StringComparison.InvariantCultureIgnoreCase))
		{
			if (AuditEnabled(context, RalviRio.Common.Types.AuditEventType.ComplianceChangeSettings))
			{
				AuditSuccess(context, RalviRio.Common.Types.AuditEventType.ComplianceChangeSettings,
					"Key", name.Substring("compliance.".Length),
					"ValueOld", (valueOld ?? "(default)"),
					"ValueNew", value,
					"Reason", reason
				);
			}

			UpdateComplianceConfigCache();
		}
	}

	void ISessionHost<AccessContext>.StoreSetGlobalProperty(AccessContext context, string name, string value)
	{
		((ISessionHost<AccessContext>)this).StoreSetGlobalPropertyWithReason(context, name, value, null);
	}

	string ISessionHost<AccessContext>.StoreGetPath(AccessContext context)
	{
		context.Require(p => p.IsSysAdmin);
		return _dataDirectory;
	}

	long ISessionHost<AccessContext>.StoreGetNumberOfMessages(AccessContext context)
	{
		// Archive-Admins are allowed to call this method for display layer convenience, e.g. on the overview
		context.Require(p => p.IsSysAdmin || p.IsArchiveAdmin);

		using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.StoreGetNumberOfMessages)))
		{
			// Returns the store's message count through the handle, which is disposed right after
			// the read.
			return api.Instance.StatisticsNumberOfMessages;
		}
	}

	void ISessionHost<AccessContext>.StoreGetSize(AccessContext context, out long databaseFileBytes, out long contentFileBytes, out long indexFileBytes)
	{
		// Archive-Admins are allowed to call this method for display layer convenience, e.g. on the overview
		context.Require(p => p.IsSysAdmin || p.IsArchiveAdmin);

		using (var api = GetStoreHandle(nameof(ISessionHost<AccessContext>.StoreGetSize)))
		{
			// All three sizes come from a single store call into the out parameters.
			api.Instance.GetStatisticsSizeEx(out databaseFileBytes, out contentFileBytes, out indexFileBytes);
		}
	}

	#endregion
}
