/*
 * Registers the server as a Volume Shadow Copy writer and runs one backup session at a time
 * through the writer's events. Start loads the writer assembly that matches the process bitness,
 * attaches a handler to each event and then initializes the writer; Stop drops any open session,
 * detaches the handlers and uninitializes it. Identify reports the store's files as file-group
 * components. PrepareBackup opens a BackupSession, and the later backup events forward to that
 * session under _backupSessionLock. A failure caught in a session handler goes to the event log
 * and is reported to VSS as a retryable, fatal writer failure.
 */
using RalviRio.Core;
using RalviRio.Vss;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

internal sealed class VssBackupWriter : IDisposable
{
	/// <summary>
	/// Only stores the arguments; nothing touches VSS until Start. writerId, writerName and timeout
	/// go unchanged to Initialize, and excludeIndex goes to the store's file listing in Identify.
	/// </summary>
	public VssBackupWriter(ServiceHost service, Guid writerId, string writerName, uint timeout, bool excludeIndex)
	{
		_service = service;
		_vssWriterId = writerId;
		_vssWriterName = writerName;
		_timeout = timeout;
		_excludeIndex = excludeIndex;
	}

	public void Start()
	{
		// Throws PlatformNotSupportedException before any assembly is loaded when a 32-bit process
		// runs on a 64-bit system.
		_vssWriter = LoadVssWriter();
		// Errors the writer reports through this event are logged with the name of the event that
		// raised them.
		_vssWriter.ExceptionOccurred += ExceptionOccurred;

		_vssWriter.Identify += Identify;
		_vssWriter.PrepareBackup += PrepareBackup;
		_vssWriter.PrepareSnapshot += PrepareSnapshot;
		_vssWriter.Freeze += Freeze;
		_vssWriter.Thaw += Thaw;
		_vssWriter.PostSnapshot += PostSnapshot;
		_vssWriter.Abort += Abort;
		_vssWriter.BackupComplete += BackupComplete;
		_vssWriter.BackupShutdown += BackupShutdown;
		_vssWriter.PreRestore += PreRestore;
		_vssWriter.PostRestore += PostRestore;

		// Called last, after every handler is attached, so events raised once the writer is
		// initialized find all handlers in place.
		_vssWriter.Initialize(_vssWriterId, _vssWriterName, _timeout);
	}

	public void Stop()
	{
		// The session is dropped under the same lock the event handlers take, so a handler that is
		// already running finishes before the session is disposed.
		lock (_backupSessionLock)
			DisposeHelper.SafeDisposeAndNull(ref _backupSession);

		// The handlers are detached before Uninitialize, the reverse of Start's order.
		if (_vssWriter != null)
		{
			_vssWriter.Identify -= Identify;
			_vssWriter.PrepareBackup -= PrepareBackup;
			_vssWriter.PrepareSnapshot -= PrepareSnapshot;
			_vssWriter.Freeze -= Freeze;
			_vssWriter.Thaw -= Thaw;
			_vssWriter.PostSnapshot -= PostSnapshot;
			_vssWriter.Abort -= Abort;
			_vssWriter.BackupComplete -= BackupComplete;
			_vssWriter.BackupShutdown -= BackupShutdown;
			_vssWriter.PreRestore -= PreRestore;
			_vssWriter.PostRestore -= PostRestore;

			_vssWriter.ExceptionOccurred -= ExceptionOccurred;
			_vssWriter.Uninitialize();
		}

		// The writer is disposed only if its type implements IDisposable; the pattern test is
		// false for null, so a Stop without a loaded writer skips it.
		if (_vssWriter is IDisposable disposable)
			disposable.Dispose();
		// Once this is null, a later Stop or Dispose skips the unsubscription and Uninitialize.
		_vssWriter = null;
	}

	void ExceptionOccurred(object sender, VssWriterExceptionEventArgs e)
	{
		HandleException(e.EventName, e.Exception);
	}

	/// <summary>
	/// The entry text is the event name, then the formatted exception, a blank line and the
	/// exception's extra information; WriteEventLogEntry adds the writer name in front.
	/// </summary>
	void HandleException(string eventName, Exception ex)
	{
		WriteEventLogEntry(EventLogEntryType.Error, "An unexpected error occurred in the " + eventName + " event. " + ExceptionFormatter.Format(ex) + Environment.NewLine + Environment.NewLine + ExceptionFormatter.FormatExceptionInfo(ex));
	}

	void WriteEventLogEntry(EventLogEntryType entryType, string str)
	{
		// For example, with the writer name "Store" and the text "A backup session has been
		// started.", the entry reads "VSS Writer (Store): A backup session has been started."
		var bareText = $"VSS Writer ({_vssWriterName}): {str}";
		EventLogWriter.WriteEntry(entryType, bareText);
	}

	public static void RequireSupportedPlatform()
	{
		// Only a 64-bit system running a 32-bit process is refused; a 32-bit system, or a 64-bit
		// process, passes.
		if (MSEnv.Is64BitOperatingSystem)
		{
			if (!MSEnv.Is64BitProcess)
			{
				throw new PlatformNotSupportedException("RalviRio Server runs as a 32-bit process on a 64-bit operating system. The volume shadow copy service writer can only work if RalviRio Server runs as 64-bit process.");
			}
		}
	}

	static IVssWriter LoadVssWriter()
	{
		RequireSupportedPlatform();
		// The service runs as either 32 or 64bit process. Thus, we can easily
		// select the correct VSS writer assembly to load.
		Assembly assembly;
		if (MSEnv.Is64BitProcess)
			assembly = Assembly.LoadFrom(Path.Combine(MSEnv.AppDir, "RalviRioVss_x64.dll"));
		else
			assembly = Assembly.LoadFrom(Path.Combine(MSEnv.AppDir, "RalviRioVss_x86.dll"));

		// The instance is created from the loaded assembly by its full type name and cast to
		// IVssWriter; a type that doesn't implement the interface throws InvalidCastException.
		return (IVssWriter)assembly.CreateInstance("RalviRio.Vss.MSVssWriter");
	}

	void Identify(object sender, VssWriterEventArgs<VssWriterMetadata> e)
	{
		Logger.Info("VssWriter.Identify");
		// Without a service, the metadata is left as VSS supplied it and is not cleared.
		if (_service == null)
		{
			return;
		}
		// The component list is rebuilt from scratch on every Identify, so it follows the store's
		// current file list.
		e.Value.VssComponents.Clear();
		AppendStoreFilePatternsToVssComponents(_service.StoreGetFileListUnchecked(_excludeIndex), e.Value.VssComponents);
	}

	static void AppendStoreFilePatternsToVssComponents(IEnumerable<AuditLogFile> storeFilePatterns, List<VssComponent> vssComponents)
	{
		foreach (AuditLogFile pattern in storeFilePatterns)
		{
			// The last segment becomes the component name and the rest become its logical path, so
			// at least one segment is needed; with none, the index -1 throws
			// IndexOutOfRangeException.
			string[] path = FolderPath.ToPath(pattern.LogicalPath);

			string vssName = FileNameHelper.CreateSafeFileName(path[path.Length - 1]);
			string vssLogicalPath = string.Empty;
			// For example, the segments A, B, C give the name C and the logical path A\B, while a
			// single segment X gives the name X and an empty logical path. Each segment first
			// passes through CreateSafeFileName.
			for (int i = 0; i < path.Length - 1; i++)
			{
				if (i > 0)
				{
					vssLogicalPath += "\\";
				}
				vssLogicalPath += FileNameHelper.CreateSafeFileName(path[i]);
			}

			// Patterns that map to the same logical path and name share one component, and each
			// adds its own file spec. The match compares the already-sanitized strings.
			VssComponent vssComponent = vssComponents.Find(m => m.LogicalPath == vssLogicalPath && m.Name == vssName);
			if (vssComponent == null)
			{
				vssComponent = new VssComponent()
				{
					ComponentType = VssComponentType.FileGroup,
					Name = vssName,
					Caption = vssName,
					LogicalPath = vssLogicalPath,
					Selectable = true,
					SelectableForRestore = true
				};
				vssComponents.Add(vssComponent);
			}
			// Each pattern adds one file spec with its physical folder, name pattern and recursion
			// flag, and each spec requires a full backup.
			vssComponent.FileGroupFiles.Add(new VssFileGroupFiles()
			{
				Path = pattern.PhysicalPath,
				FileSpec = pattern.PhysicalNamePattern,
				AlternatePath = string.Empty,
				Recursive = pattern.Recursive,
				BackupType = VssFileSpecBackupType.VSS_FSBT_FULL_BACKUP_REQUIRED,
			});
		}
	}

	void PrepareBackup(object sender, VssWriterEventArgs<VssWriterComponents> e)
	{
		Logger.Info("VssWriter.PrepareBackup");
		try
		{
			lock (_backupSessionLock)
			{
				// A session left from an earlier backup that never reached BackupShutdown or Abort
				// is disposed before the new one starts.
				DisposeHelper.SafeDisposeAndNull(ref _backupSession);
				_backupSession = new BackupSession(_service);
				_backupSession.PrepareBackup();
				WriteEventLogEntry(EventLogEntryType.Information, "A backup session has been started.");

			}
		}
		catch (Exception ex)
		{
			HandleException("OnPrepareBackup", ex);
			// Retryable together with Fatal is how every session handler here reports its failure
			// back to VSS.
			e.Failure = VssWriterFailure.Retryable;
			e.Fatal = true;
		}
	}

	void PrepareSnapshot(object sender, VssWriterEventArgs e)
	{
		Logger.Info("VssWriter.PrepareSnapshot");
		try
		{
			lock (_backupSessionLock)
			{
				// PrepareSnapshot and the later steps need the session from PrepareBackup. Without
				// one, the InvalidOperationException is caught below and reported like any other
				// failure.
				if (_backupSession == null)
					throw new InvalidOperationException("No backup session has been started.");
				_backupSession.PrepareSnapshot();
				WriteEventLogEntry(EventLogEntryType.Information, "The archive has been frozen as a reaction on the OnPrepareSnapshot event.");
			}
		}
		catch (Exception ex)
		{
			HandleException("OnPrepareSnapshot", ex);
			e.Failure = VssWriterFailure.Retryable;
			e.Fatal = true;
		}
	}

	void Freeze(object sender, VssWriterEventArgs e)
	{
		Logger.Info("VssWriter.Freeze");
		try
		{
			lock (_backupSessionLock)
			{
				if (_backupSession == null)
					throw new InvalidOperationException("No backup session has been started.");
				_backupSession.Freeze();
			}
		}
		catch (Exception ex)
		{
			HandleException("OnFreeze", ex);
			e.Failure = VssWriterFailure.Retryable;
			e.Fatal = true;
		}
	}

	void Thaw(object sender, VssWriterEventArgs e)
	{
		Logger.Info("VssWriter.Thaw");
		try
		{
			lock (_backupSessionLock)
			{
				if (_backupSession == null)
					throw new InvalidOperationException("No backup session has been started.");
				_backupSession.Thaw();
				WriteEventLogEntry(EventLogEntryType.Information, "The archive has been thawn as a reaction on the OnThaw event.");
			}
		}
		catch (Exception ex)
		{
			HandleException("OnThaw", ex);
			e.Failure = VssWriterFailure.Retryable;
			e.Fatal = true;
		}

	}

	void PostSnapshot(object sender, VssWriterEventArgs<VssWriterComponents> e)
	{
		Logger.Info("VssWriter.PostSnapshot");
		try
		{
			lock (_backupSessionLock)
			{
				if (_backupSession == null)
					throw new InvalidOperationException("No backup session has been started.");
				_backupSession.PostSnapshot();
			}
		}
		catch (Exception ex)
		{
			HandleException("OnPostSnapshot", ex);
			e.Failure = VssWriterFailure.Retryable;
			e.Fatal = true;
		}
	}

	void BackupComplete(object sender, VssWriterEventArgs<VssWriterComponents> e)
	{
		Logger.Info("VssWriter.BackupComplete");
		try
		{
			lock (_backupSessionLock)
			{
				if (_backupSession == null)
					throw new InvalidOperationException("No backup session has been started.");
				_backupSession.BackupComplete();
			}
		}
		catch (Exception ex)
		{
			HandleException("OnBackupComplete", ex);
			e.Failure = VssWriterFailure.Retryable;
			e.Fatal = true;
		}
	}

	void BackupShutdown(object sender, VssWriterEventArgs<Guid> e)
	{
		Logger.Info("VssWriter.BackupShutdown");
		try
		{
			lock (_backupSessionLock)
			{
				// Unlike the other steps, a shutdown with no session returns without reporting a
				// failure, for example after Abort has already dropped the session.
				if (_backupSession == null)
					return;
				// The session's own shutdown runs first; only then is the session disposed and
				// cleared.
				_backupSession.BackupShutdown();
				DisposeHelper.SafeDisposeAndNull(ref _backupSession);
				WriteEventLogEntry(EventLogEntryType.Information, "The backup session has been shut down.");
			}
		}
		catch (Exception ex)
		{
			HandleException("OnBackupShutdown", ex);
			e.Failure = VssWriterFailure.Retryable;
			e.Fatal = true;
		}
	}

	/// <summary>
	/// Restore events are only logged; no backup session is involved.
	/// </summary>
	void PreRestore(object sender, VssWriterEventArgs<VssWriterComponents> e)
	{
		Logger.Info("VssWriter.PreRestore");
	}

	void PostRestore(object sender, VssWriterEventArgs<VssWriterComponents> e)
	{
		Logger.Info("VssWriter.PostRestore");
	}

	void Abort(object sender, VssWriterEventArgs e)
	{
		Logger.Info("VssWriter.Abort");
		try
		{
			lock (_backupSessionLock)
			{
				// Abort disposes the session without calling any step on it, so a BackupShutdown
				// that follows finds no session and returns.
				DisposeHelper.SafeDisposeAndNull(ref _backupSession);
				WriteEventLogEntry(EventLogEntryType.Information, "The backup session has been aborted.");
			}
		}
		catch (Exception ex)
		{
			HandleException("OnAbort", ex);
			e.Failure = VssWriterFailure.Retryable;
			e.Fatal = true;
		}
	}

	public void Dispose()
	{
		// Dispose is the same teardown as Stop.
		Stop();
	}

	ServiceHost _service;
	IVssWriter _vssWriter;
	Guid _vssWriterId;
	string _vssWriterName;
	/// <summary>
	/// Every read and write of _backupSession, in each handler and in Stop, happens under this
	/// lock.
	/// </summary>
	object _backupSessionLock = new object();
	BackupSession _backupSession;
	uint _timeout;
	bool _excludeIndex;
}
