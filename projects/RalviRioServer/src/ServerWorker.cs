/*
 * Runs one profile on the server for a user, in its own session, and reports its progress to
 * pollers. The expected order is: construct, call Start once, then any of GetStatus, GetInfo,
 * CancelAsync, WaitForCompletion or DownloadDebugLog, and finally Dispose. Start logs in, builds
 * the worker from the profile and subscribes to its events. The event handlers write the status
 * fields under _syncObj and bump _statusVersion, which wakes pollers waiting in GetStatus.
 * WorkerCompleted detaches the worker, freezes its result into a report, logs the session out and
 * signals _evtCompleted.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using RalviRio;
using RalviRio.Common.Interfaces;
using RalviRio.Core;

internal sealed class ServerWorker : IDisposable
{
	private MSBinaryString _id;
	private readonly IServerWorkerManager _host;
	private readonly ServiceHost _serviceInProc;
	private readonly IMailboxCache _mailboxCache;
	private readonly RemoteClientInfo _remoteInfo;
	private readonly string _clientVersion;
	private readonly string _userName;
	private readonly string _userAgent;
	private readonly string _machineName;
	private readonly Profile2 _profileInfo;
	private readonly ProfileExecutionSettings _serverSideExecution;
	private object _syncObj = new object();
	private bool _writeConnectionDebugLog;
	private ManualResetEvent _evtCompleted;
	private MSBinaryString? _sessionID;
	private SessionContext _service;
	private IMailboxConnection _profileHost;
	private ManagedWorkerBase _worker;
	private DebugLogBuffer _debugLogOutput;
	private StatusVersionCounter _statusVersion = new StatusVersionCounter();
	private string _statusTitle;
	private string _statusFolder;
	private string _statusText;
	private int _statusProcessPercentage;
	private int _statusItemsArchived;
	private int _statusItemsProcessed;
	private DateTime? _statusStartTime;
	private DateTime? _statusCompleteTime;
	private List<Tuple<long, string>> _statusLogOutput = new List<Tuple<long, string>>();
	private WorkerResultReport _statusReport;

	public ServerWorker(IServerWorkerManager host, ServiceHost serviceInProc, IMailboxCache mailboxCache, RemoteClientInfo remoteInfo, string clientVersion, string userName, string userAgent, string machineName, Profile2 profileInfo, bool debugLogEnabled, bool writeConnectionDebugLog)
	{
		if (host == null)
			throw new ArgumentNullException("host");
		if (serviceInProc == null)
			throw new ArgumentNullException("serviceInProc");
		if (remoteInfo == null)
			throw new ArgumentNullException("remoteInfo");
		// The 20-byte ID is random bytes whose first 16 are then overwritten by a fresh GUID; only
		// the last 4 bytes stay random.
		var serviceInstance = Guid.NewGuid();
		byte[] idBytes = new byte[20];
		using (var random = RandomNumberGenerator.Create())
			random.GetBytes(idBytes);
		Buffer.BlockCopy(serviceInstance.ToByteArray(), 0, idBytes, 0, 16);
		_id = new MSBinaryString(idBytes);
		_host = host;
		_serviceInProc = serviceInProc;
		_mailboxCache = mailboxCache;
		_remoteInfo = remoteInfo;
		_clientVersion = clientVersion;
		_userName = userName;
		_userAgent = userAgent;
		_machineName = machineName;
		_profileInfo = profileInfo;
		// The server-side execution settings are parsed once here and exposed through
		// ServerSideExecution.
		_serverSideExecution = ProfileExecutionSettings.Deserialize(profileInfo.ServerSideExecution);
		// The debug buffer exists only when debug logging is enabled; without it, DownloadDebugLog
		// throws.
		if (debugLogEnabled)
			_debugLogOutput = new DebugLogBuffer();
		_writeConnectionDebugLog = writeConnectionDebugLog;
		_evtCompleted = new ManualResetEvent(false);
	}

	public void Dispose()
	{
		// Disposing under the lock keeps it from running while DownloadDebugLog copies the buffer.
		lock (_syncObj)
		{
			DisposeHelper.DisposeAndNull(ref _debugLogOutput);
			DisposeHelper.DisposeAndNull(ref _evtCompleted);
		}
	}

	public MSBinaryString ID
	{
		get { return _id; }
	}

	public Profile2 ProfileInfo
	{
		get { return _profileInfo; }
	}

	public ProfileExecutionSettings ServerSideExecution
	{
		get { return _serverSideExecution; }
	}

	public void Start()
	{
		lock (_syncObj)
		{
			//
			// Login
			//
			string userName = _userName;
			// The login passes a null credential and the ExternalAuthentication flag. The user
			// name is passed through a local copy, so any rewrite by the login leaves _userName
			// unchanged. The two-factor outputs are not used.
			_sessionID = _serviceInProc.SessionLogin(
				_remoteInfo,
				ref userName,
				null,
				Thread.CurrentThread.CurrentCulture.Name,
				Thread.CurrentThread.CurrentUICulture.Name,
				_userAgent,
				_machineName,
				LoginFlags.ExternalAuthentication | LoginFlags.DontExpire | LoginFlags.DontAuditLogin | LoginFlags.DontValidateUserAgent,
				null,
				out bool requires2FA,
				out string pendingSecondFactor);
			if (_sessionID == null)
				throw new ServerAccessDeniedException();
			ManagedWorkerBase worker;
			try
			{
				// Everything from here on depends on the session. Any exception below therefore
				// logs it out in the catch block before rethrowing.
				_service = ServiceDispatcher.Create(_serviceInProc, _remoteInfo, _sessionID.Value);
				//
				// Create worker
				//
				_profileHost = new ServerSessionContext(_service, _mailboxCache);
				ProfileRunner info = ProfileRunner.FromProfileInfo(_profileHost, _profileInfo);
				if (!info.RunOnServerSide)
					throw new Exception("This profile cannot be run on the server side. Please use RalviRio Client (UI or command line version) to run this profile.");
				info.CheckExecutionTypeConsistency();
				info.__ConnectionDebugLogExplicitlyEnabled = _writeConnectionDebugLog;
				worker = info.CreateWorker();
				// WorkerCompleted casts the worker to IWorkerReport to build its report, so this
				// is rejected up front.
				if (!(worker is IWorkerReport))
					throw new Exception("This profile cannot be run on the server side because of an internal error (worker does not implement IWorkerReport).");
				// Handlers are attached before worker.Start so that no early event is lost.
				worker.StatusTextChanged += WorkerStatusTextChanged;
				worker.ProgressChanged += WorkerProgressChanged;
				worker.Notification += WorkerNotification;
				worker.Completed += WorkerCompleted;
				worker.DebugLogOutput = _debugLogOutput;
				worker.Start();
			}
			catch
			{
				// The ID is copied before the fields are cleared, so the logout still has it.
				MSBinaryString sessionID = _sessionID.Value;
				_sessionID = null;
				_service = null;
				_profileHost = null;
				_serviceInProc.SessionLogoutUnchecked(sessionID);
				throw;
			}
			// Start holds _syncObj throughout. Handlers raised on other threads therefore wait
			// until _worker and the times are set.
			_worker = worker;
			_statusStartTime = _worker.StartTime;
			_statusCompleteTime = _worker.CompleteTime;
			_statusVersion.Increment();
		}
	}

	/// <summary>
	/// The handlers are detached and the report is built from _worker before it is cleared. The
	/// logout happens outside the lock so it does not block pollers, and only then is _evtCompleted
	/// set, releasing WaitForCompletion.
	/// </summary>
	private void WorkerCompleted(object sender, CompletedEventArgs e)
	{
		MSBinaryString? sessionID;
		lock (_syncObj)
		{
			_statusStartTime = _worker.StartTime;
			_statusCompleteTime = _worker.CompleteTime;
			_worker.StatusTextChanged -= WorkerStatusTextChanged;
			_worker.ProgressChanged -= WorkerProgressChanged;
			_worker.Notification -= WorkerNotification;
			_worker.Completed -= WorkerCompleted;
			_worker.DebugLogOutput = null;
			_statusReport = new WorkerResultReport((IWorkerReport)_worker);
			_worker = null;
			sessionID = _sessionID;
			_service = null;
			_profileHost = null;
			_statusVersion.Increment();
		}
		if (sessionID != null)
			_serviceInProc.SessionLogoutUnchecked(sessionID.Value);
		_evtCompleted.Set();
	}

	/// <summary>
	/// A timeout of -1 waits indefinitely; the result is false if the timeout expires first.
	/// </summary>
	public bool WaitForCompletion(int millisecondsTimeout = -1)
	{
		return _evtCompleted.WaitOne(millisecondsTimeout);
	}

	/// <summary>
	/// Cancelling is only a request; the worker still ends through WorkerCompleted. The version is
	/// bumped even when no worker is running, which wakes waiting pollers.
	/// </summary>
	public void CancelAsync()
	{
		lock (_syncObj)
		{
			if (_worker != null)
				_worker.CancelAsync();
			_statusVersion.Increment();
		}
	}

	public WorkerStatus GetStatus()
	{
		return GetStatus(-1, 0);
	}

	public WorkerStatus GetStatus(long fromVersion, int millisecondsTimeout)
	{
		// Waiting happens before taking the lock, so the handlers can keep updating while a poller
		// waits. Callers pass the StatusVersion they last received as fromVersion.
		_statusVersion.WaitForVersionChange(fromVersion, millisecondsTimeout);
		lock (_syncObj)
		{
			WorkerStatus result = new WorkerStatus();
			result.StatusVersion = _statusVersion.Version;
			result.Title = _statusTitle;
			// Once a report exists, the status is Completed at 100% and the text is the report's
			// result message.
			if (_statusReport != null)
			{
				result.StatusType = WorkerStatusType.Completed;
				result.Report = _statusReport;
				result.StatusText = _statusReport.ResultMessage;
				result.ProgressPercentage = 100;
			}
			else
			{
				result.StatusType = WorkerStatusType.Running;
				// For example, folder "Inbox" and text "Copying" give "Inbox - Copying"; if only
				// one is set, that one is used alone.
				if ((_statusFolder != null) && (_statusText != null))
					result.StatusText = _statusFolder + " - " + _statusText;
				else
					result.StatusText = _statusText ?? _statusFolder;
				result.ProgressPercentage = _statusProcessPercentage;
			}
			result.ItemsArchived = _statusItemsArchived;
			result.ItemsProcessed = _statusItemsProcessed;
			// Log lines the caller has already seen are deleted for good, so only lines stamped
			// after fromVersion are returned. For example, a line written at version 7 is stamped
			// 8; a poll from 7 returns it, and the next poll from 8 removes it.
			_statusLogOutput.RemoveAll(m => (m.Item1 <= fromVersion));
			if (_statusLogOutput.Count > 0)
			{
				var sb = new System.Text.StringBuilder();
				for (int i = 0; i < _statusLogOutput.Count; i++)
				{
					sb.AppendLine(_statusLogOutput[i].Item2);
				}
				if (sb.Length > 0)
					result.LogOutput = sb.ToString();
			}
			result.StartTime = _statusStartTime;
			result.CompleteTime = _statusCompleteTime;
			return result;
		}
	}

	public WorkerInfo GetInfo()
	{
		lock (_syncObj)
		{
			// GetStatus takes _syncObj again, which Monitor allows on the same thread. It passes
			// -1, so no log line is removed.
			var extendedStatus = GetStatus();
			return new WorkerInfo()
			{
				UserName = _userName,
				UserAgent = _userAgent,
				MachineName = _machineName,
				ProfileInfo = _profileInfo,
				StatusVersion = extendedStatus.StatusVersion,
				StatusType = extendedStatus.StatusType,
				Title = extendedStatus.Title,
				StatusText = extendedStatus.StatusText,
				ProgressPercentage = extendedStatus.ProgressPercentage,
				ItemsArchived = extendedStatus.ItemsArchived,
				ItemsProcessed = extendedStatus.ItemsProcessed
			};
		}
	}

	private void WorkerStatusTextChanged(object sender, StatusTextEventArgs e)
	{
		lock (_syncObj)
		{
			_statusText = e.StatusText;
			_statusVersion.Increment();
		}
	}

	private void WorkerProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
	{
		lock (_syncObj)
		{
			_statusProcessPercentage = e.ProgressPercentage;
			_statusVersion.Increment();
		}
	}

	private void WorkerNotification(object sender, NotificationEventArgs e)
	{
		lock (_syncObj)
		{
			switch (e.Type)
			{
				case WorkerEventType.SetTitle:
					_statusTitle = e.DetailStr;
					_statusVersion.Increment();
					break;
				case WorkerEventType.SetCurrentFolder:
					_statusFolder = e.DetailStr;
					_statusVersion.Increment();
					break;
				case WorkerEventType.IncrementItemsProcessed:
					_statusItemsProcessed++;
					_statusVersion.Increment();
					break;
				case WorkerEventType.IncrementItemsArchived:
					_statusItemsArchived++;
					_statusVersion.Increment();
					break;
				case WorkerEventType.WriteLine:
					// The line is stamped with the version this increment produces, so it stays
					// pending for any poller whose fromVersion is below it.
					_statusLogOutput.Add(new Tuple<long, string>(_statusVersion.Version + 1, e.DetailStr));
					_statusVersion.Increment();
					break;
			}
		}
	}

	public MSMemoryStream DownloadDebugLog()
	{
		lock (_syncObj)
		{
			if (_debugLogOutput == null)
				throw new Exception("Debug log is not available for this server worker.");
			// The stream is sized to the buffer's current length and rewound after the copy. The
			// caller owns the returned stream; if the copy fails, the stream is disposed and the
			// exception rethrown.
			var ms = new MSMemoryStream(_debugLogOutput.Length);
			try
			{
				_debugLogOutput.CopyTo(ms);
				ms.Seek(0, System.IO.SeekOrigin.Begin);
				return ms;
			}
			catch
			{
				DisposeHelper.DisposeAndNull(ref ms);
				throw;
			}
		}
	}
}
