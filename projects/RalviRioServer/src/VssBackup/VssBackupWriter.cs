/*
 * Exposes the server's data to Windows Volume Shadow Copy backups as a VSS writer. Start loads the
 * writer library that matches the process bitness, hooks its events and initializes it. Identify
 * reports the folders that BackupSource lists as file components. The backup events are passed to
 * one BackupSession, which is created at PrepareBackup and shared under writerLock. When a handler
 * throws, the exception is logged to the event log and reported to VSS as a retryable, fatal
 * failure. ReleaseWriter, also reached through Dispose, drops the session, unhooks the events and
 * uninitializes the writer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using RalviRio;
using RalviRio.Core;
using RalviRio.Vss;
using Logging;
using PathUtils;
using xad7383701f249d87;

namespace VssBackup
{
	public class VssBackupWriter : IDisposable
	{
		private IVssWriter vssWriter;
		private Guid writerId;
		private string writerName;
		/// <summary>
		/// Passed unchanged to Initialize.
		/// </summary>
		private uint timeout;
		private BackupSource ralviRioMonitorService;
		/// <summary>
		/// Session of the backup in progress. It is created in PrepareForBackup, disposed in
		/// BackupShutdown, Abort or ReleaseWriter, and is null between backups.
		/// </summary>
		private BackupSession _dataStoreDatabase;
		/// <summary>
		/// Every read or write of _dataStoreDatabase happens under this lock, so one handler or
		/// ReleaseWriter cannot dispose the session while another uses it.
		/// </summary>
		private object writerLock = new object();

		/// <summary>
		/// Forwards exceptions that the writer implementation reports through ExceptionOccurred to
		/// the event log as errors.
		/// </summary>
		private void vssWriter_ExceptionOccurred(object sender, VssWriterExceptionEventArgs e)
		{
			LogExceptionAsError(e.EventName, e.Exception);
		}

		private static void LogExceptionAsError(string eventName, Exception ex)
		{
			// The entry holds the event name, the exception's display form and its details,
			// separated by blank lines.
			WriteEventLogEntry(EventLogEntryType.Error, "RalviRioDataVSSWriter exception during " + eventName + ".\r\n\r\n" + ExceptionClassifier.ToDisplayString(ex) + Environment.NewLine + Environment.NewLine + ExceptionClassifier.GetExceptionDetails(ex));
		}

		private static void WriteEventLogEntry(EventLogEntryType eventLogEntryType, string s)
		{
			EventLogWriter.WriteEntry(eventLogEntryType, "RalviRioDataVSSWriter: " + s);
		}

		public VssBackupWriter(BackupSource service, Guid writerId, string writerName, uint timeout)
		{
			ralviRioMonitorService = service;
			this.writerId = writerId;
			this.writerName = writerName;
			this.timeout = timeout;
		}

		/// <summary>
		/// Call once before the writer takes part in backups. CreateVssWriter may throw
		/// PlatformNotSupportedException before any handler is attached.
		/// </summary>
		public void Start()
		{
			vssWriter = CreateVssWriter();
			vssWriter.ExceptionOccurred += vssWriter_ExceptionOccurred;
			((IVssWriterEvents)vssWriter).Identify += vssWriter_Identify;
			((IVssWriterEvents)vssWriter).PrepareBackup += vssWriter_PrepareForBackup;
			((IVssWriterEvents)vssWriter).PrepareSnapshot += vssWriter_PrepareForSnapshot;
			((IVssWriterEvents)vssWriter).Freeze += vssWriter_Freeze;
			((IVssWriterEvents)vssWriter).Thaw += vssWriter_Thaw;
			((IVssWriterEvents)vssWriter).PostSnapshot += vssWriter_PostSnapshot;
			((IVssWriterEvents)vssWriter).Abort += vssWriter_Abort;
			((IVssWriterEvents)vssWriter).BackupComplete += vssWriter_BackupComplete;
			((IVssWriterEvents)vssWriter).BackupShutdown += vssWriter_BackupShutdown;
			((IVssWriterEvents)vssWriter).PreRestore += vssWriter_PreRestore;
			((IVssWriterEvents)vssWriter).PostRestore += vssWriter_PostRestore;
			// Initialize comes last, so every handler is already attached when the writer is
			// initialized.
			vssWriter.Initialize(writerId, writerName, timeout);
		}

		/// <summary>
		/// Disposes the session first under writerLock, then unhooks every handler that Start
		/// attached and uninitializes the writer. A second call finds vssWriter null and skips the
		/// unhooking, uninitializing and disposing.
		/// </summary>
		public void ReleaseWriter()
		{
			lock (this.writerLock)
			{
				DisposeHelper.RemoveAndDispose(ref _dataStoreDatabase);
			}

			if (vssWriter != null)
			{
				((IVssWriterEvents)vssWriter).Identify -= vssWriter_Identify;
				((IVssWriterEvents)vssWriter).PrepareBackup -= vssWriter_PrepareForBackup;
				((IVssWriterEvents)vssWriter).PrepareSnapshot -= vssWriter_PrepareForSnapshot;
				((IVssWriterEvents)vssWriter).Freeze -= vssWriter_Freeze;
				((IVssWriterEvents)vssWriter).Thaw -= vssWriter_Thaw;
				((IVssWriterEvents)vssWriter).PostSnapshot -= vssWriter_PostSnapshot;
				((IVssWriterEvents)vssWriter).Abort -= vssWriter_Abort;
				((IVssWriterEvents)vssWriter).BackupComplete -= vssWriter_BackupComplete;
				((IVssWriterEvents)vssWriter).BackupShutdown -= vssWriter_BackupShutdown;
				((IVssWriterEvents)vssWriter).PreRestore -= vssWriter_PreRestore;
				((IVssWriterEvents)vssWriter).PostRestore -= vssWriter_PostRestore;
				vssWriter.ExceptionOccurred -= vssWriter_ExceptionOccurred;
				vssWriter.Uninitialize();
			}

			// This test is false when vssWriter is null, so a writer that was never created or was
			// already released is not disposed again.
			if (vssWriter is IDisposable)
			{
				((IDisposable)vssWriter).Dispose();
			}

			vssWriter = null;
		}

		public static void CheckPlatformSupport()
		{
			// Rejects Windows versions below 5.2. For example, 5.1 fails the minor check, while
			// 5.2 and 6.x or later pass.
			if (Environment.OSVersion.Version.Major < 5 || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor < 2))
			{
				throw new PlatformNotSupportedException("VSS backup support requires Windows Server 2003 SP1 or newer.");
			}

			// A 32-bit process on 64-bit Windows is refused, so the 32-bit library is loaded only
			// on 32-bit Windows.
			if (MSEnv.Is64BitOperatingSystem && !MSEnv.Is64BitProcess)
			{
				throw new PlatformNotSupportedException("The ZaldeLio did not start in 64-bit mode. Make sure that VSS is enabled. Please contact RalviRio technical support.");
			}
		}

		private static IVssWriter CreateVssWriter()
		{
			CheckPlatformSupport();
			Assembly assembly;
			// The library is chosen by process bitness from the application directory, and the
			// RalviRio.Vss.VssWriter type is created from it.
			if (MSEnv.Is64BitProcess)
			{
				assembly = Assembly.LoadFrom(Path.Combine(MSEnv.AppDir, "VssWriter-64bit.dll"));
			}
			else
			{
				assembly = Assembly.LoadFrom(Path.Combine(MSEnv.AppDir, "VssWriter-32bit.dll"));
			}
			return (IVssWriter)assembly.CreateInstance("RalviRio.Vss.VssWriter");
		}

		private void vssWriter_Identify(object sender, VssWriterEventArgs<VssWriterMetadata> e)
		{
			Log.Debug("RalviRioDataVSSWriter.vssWriter_Identify");
			if (ralviRioMonitorService == null)
			{
				return;
			}

			// Without a BackupSource, the metadata stays as VSS passed it. Otherwise it is cleared
			// and rebuilt, so each Identify reflects the folder list at that moment.
			e.Value.VssComponents.Clear();
			AddVssComponentsForFolderToBackup(ralviRioMonitorService.GetFoldersToBackup(), e.Value.VssComponents);
		}

		/// <summary>
		/// Holds the name and logical path that one backup item maps to. Matches finds a component
		/// whose two values are both equal, using ordinal string comparison.
		/// </summary>
		private sealed class ComponentFilter
		{
			public string vssName;
			public string vssLogicalPath;

			public ComponentFilter()
			{
			}

			public bool Matches(VssComponent m)
			{
				return m.LogicalPath == vssLogicalPath && m.Name == vssName;
			}
		}
		/// <summary>
		/// Each item's escaped path becomes a component. The last segment, sanitized, is the name;
		/// the earlier segments, sanitized and joined by "/", form the logical path. For example,
		/// segments A, B, C give name C and logical path A/B, and a single segment gives an empty
		/// logical path. Items that map to the same name and path share one component, each adding
		/// its own file group.
		/// </summary>
		private static void AddVssComponentsForFolderToBackup(IEnumerable<BackupItem> foldersToBackup, List<VssComponent> components)
		{
			foreach (BackupItem folderToBackup in foldersToBackup)
			{
				var filter = new ComponentFilter();
				string[] array = EscapedList.SplitEscapedPath(folderToBackup.BackupPath);
				filter.vssName = PathHelper.SanitizeFileName(array[array.Length - 1]);
				filter.vssLogicalPath = string.Empty;
				for (int i = 0; i < array.Length - 1; i++)
				{
					if (i != 0)
					{
						filter.vssLogicalPath += "/";
					}
					filter.vssLogicalPath += PathHelper.SanitizeFileName(array[i]);
				}
				VssComponent vssComponent = components.Find(new Predicate<VssComponent>(filter.Matches));
				if (vssComponent == null)
				{
					vssComponent = new VssComponent
					{
						ComponentType = VssComponentType.File,
						Name = filter.vssName,
						Caption = filter.vssName,
						LogicalPath = filter.vssLogicalPath,
						Selectable = true,
						SelectableForRestore = true
					};
					components.Add(vssComponent);
				}
				// Each item adds one full-backup file group with its path, file spec and recursion
				// flag, and no alternate path.
				vssComponent.FileGroupFiles.Add(new VssFileGroupFiles
				{
					Path = folderToBackup.Path,
					FileSpec = folderToBackup.FileSpec,
					AlternatePath = string.Empty,
					Recursive = folderToBackup.Recursive,
					BackupType = VssFileSpecBackupType.BackupFull
				});
			}
		}

		private void vssWriter_PrepareForBackup(object sender, VssWriterEventArgs<VssWriterComponents> e)
		{
			Log.Debug("RalviRioDataVSSWriter.vssWriter_PrepareForBackup");
			try
			{
				object obj = writerLock;
				lock (obj)
				{
					// Any session left from an earlier backup is disposed before the new one is
					// created, so at most one session exists.
					DisposeHelper.RemoveAndDispose(ref _dataStoreDatabase);
					_dataStoreDatabase = new BackupSession(ralviRioMonitorService);
					_dataStoreDatabase.vssWriter_PrepareForBackup();
					WriteEventLogEntry(EventLogEntryType.Information, "VSS writer prepared for backup.");
				}
			}
			catch (Exception ex)
			{
				LogExceptionAsError("PrepareForBackup", ex);
				// Every handler reports a caught exception this way: it logs the exception as an
				// error and marks the event as a retryable, fatal failure.
				e.Failure = VssWriterFailure.RetryableError;
				e.Fatal = true;
			}
		}

		private void vssWriter_PrepareForSnapshot(object sender, VssWriterEventArgs e)
		{
			Log.Debug("RalviRioDataVSSWriter.vssWriter_PrepareForSnapshot");
			try
			{
				lock (this.writerLock)
				{
					// PrepareForSnapshot, Freeze, Thaw, PostSnapshot and BackupComplete all need
					// the session that PrepareForBackup created. Without it they throw, and the
					// catch turns the exception into a failure reported to VSS.
					if (this._dataStoreDatabase == null)
					{
						throw new InvalidOperationException("VSS event PrepareForSnapshot was raised, but there was no prior PrepareForBackup event.");
					}
					this._dataStoreDatabase.vssWriter_PrepareForSnapshot();
					WriteEventLogEntry(EventLogEntryType.Information, "VSS writer prepared for snapshot (all data stores frozen).");
				}
			}
			catch (Exception ex)
			{
				LogExceptionAsError("PrepareForSnapshot", ex);
				e.Failure = VssWriterFailure.RetryableError;
				e.Fatal = true;
			}
		}

		private void vssWriter_Freeze(object sender, VssWriterEventArgs e)
		{
			Log.Debug("RalviRioDataVSSWriter.vssWriter_Freeze");
			try
			{
				lock (this.writerLock)
				{
					if (this._dataStoreDatabase == null)
					{
						throw new InvalidOperationException("VSS event Freeze was raised, but there was no prior PrepareForBackup event.");
					}
					this._dataStoreDatabase.vssWriter_Freeze();
				}
			}
			catch (Exception ex)
			{
				LogExceptionAsError("Freeze", ex);
				e.Failure = VssWriterFailure.RetryableError;
				e.Fatal = true;
			}
		}

		private void vssWriter_Thaw(object sender, VssWriterEventArgs e)
		{
			Log.Debug("RalviRioDataVSSWriter.vssWriter_Thaw");
			try
			{
				lock (writerLock)
				{
					if (_dataStoreDatabase == null)
					{
						throw new InvalidOperationException("VSS event Thaw was raised, but there was no prior PrepareForBackup event.");
					}
					_dataStoreDatabase.vssWriter_Thaw();
					WriteEventLogEntry(EventLogEntryType.Information, "VSS writer thawed (for all data stores).");
				}
			}
			catch (Exception ex)
			{
				LogExceptionAsError("Thaw", ex);
				e.Failure = VssWriterFailure.RetryableError;
				e.Fatal = true;
			}
		}

		private void vssWriter_PostSnapshot(object sender, VssWriterEventArgs<VssWriterComponents> e)
		{
			Log.Debug("RalviRioDataVSSWriter.vssWriter_PostSnapshot");
			try
			{
				lock (this.writerLock)
				{
					if (this._dataStoreDatabase == null)
					{
						throw new InvalidOperationException("VSS event PostSnapshot was raised, but there was no prior PrepareForBackup event.");
					}
					this._dataStoreDatabase.vssWriter_PostSnapshot();
				}
			}
			catch (Exception ex)
			{
				LogExceptionAsError("PostSnapshot", ex);
				e.Failure = VssWriterFailure.RetryableError;
				e.Fatal = true;
			}
		}

		private void vssWriter_BackupComplete(object sender, VssWriterEventArgs<VssWriterComponents> e)
		{
			Log.Debug("RalviRioDataVSSWriter.vssWriter_BackupComplete");
			try
			{
				lock (this.writerLock)
				{
					if (this._dataStoreDatabase == null)
					{
						throw new InvalidOperationException("VSS event BackupComplete was raised, but there was no prior PrepareForBackup event.");
					}
					// The session is kept after BackupComplete; only BackupShutdown, Abort or
					// ReleaseWriter dispose it.
					this._dataStoreDatabase.vssWriter_BackupComplete();
				}
			}
			catch (Exception ex)
			{
				LogExceptionAsError("BackupComplete", ex);
				e.Failure = VssWriterFailure.RetryableError;
				e.Fatal = true;
			}
		}

		private void vssWriter_BackupShutdown(object sender, VssWriterEventArgs<System.Guid> e)
		{
			Log.Debug("RalviRioDataVSSWriter.vssWriter_BackupShutdown");
			try
			{
				lock (this.writerLock)
				{
					// Unlike the earlier handlers, this one treats a missing session as no error,
					// for instance after Abort has already disposed it.
					if (this._dataStoreDatabase == null)
					{
						return;
					}
					this._dataStoreDatabase.vssWriter_BackupShutdown();
					DisposeHelper.RemoveAndDispose(ref this._dataStoreDatabase);
					WriteEventLogEntry(EventLogEntryType.Information, "VSS writer backup shutdown complete (all open data stores closed).");
				}
			}
			catch (Exception ex)
			{
				// The event log names this step WriterShutdown.
				LogExceptionAsError("WriterShutdown", ex);
				e.Failure = VssWriterFailure.RetryableError;
				e.Fatal = true;
			}
		}

		private void vssWriter_PreRestore(object sender, VssWriterEventArgs<VssWriterComponents> e)
		{
			// Restore events only write a debug line; the writer does nothing on restore.
			Log.Debug("RalviRioDataVSSWriter.vssWriter_PreRestore");
		}

		private void vssWriter_PostRestore(object sender, VssWriterEventArgs<VssWriterComponents> e)
		{
			Log.Debug("RalviRioDataVSSWriter.vssWriter_PostRestore");
		}

		private void vssWriter_Abort(object sender, VssWriterEventArgs e)
		{
			Log.Debug("RalviRioDataVSSWriter.vssWriter_Abort");
			try
			{
				lock (this.writerLock)
				{
					// Drops the session without calling into it, whatever stage the backup had
					// reached.
					DisposeHelper.RemoveAndDispose(ref this._dataStoreDatabase);
					WriteEventLogEntry(EventLogEntryType.Information, "VSS writer aborted.");
				}
			}
			catch (Exception ex)
			{
				LogExceptionAsError("Abort", ex);
				e.Failure = VssWriterFailure.RetryableError;
				e.Fatal = true;
			}
		}

		public void Dispose()
		{
			// Dispose releases the writer exactly as ReleaseWriter does.
			ReleaseWriter();
		}
	}
}
