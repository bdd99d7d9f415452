/*
 * Keeps the list of server-side workers that run mailbox profiles. It starts manual workers on
 * request. A background heartbeat thread starts, cancels and removes automatic workers so that
 * they match the profile list the service returns. Every read or change of the worker list happens
 * under one lock object, and each public method except NotifyProfilesChanged and Dispose throws
 * ObjectDisposedException once the disposed event is set. The heartbeat wakes every 2.5 seconds or
 * when NotifyProfilesChanged signals it, reloads the profile list when signalled or after 60
 * seconds, and then reconciles the workers in three passes. Dispose cancels and waits for the
 * heartbeat before it waits for and disposes the remaining workers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using RalviRio;
using RalviRio.Core;

internal sealed class ServerWorkerManager : IDisposable, IServerWorkerManager
{
	/// <summary>
	/// Both the source of profile lists and a constructor argument of each ServerWorker. The
	/// constructor rejects null here.
	/// </summary>
	private readonly ServiceHost _serviceInProc;
	/// <summary>
	/// Handed unchanged to every ServerWorker this class creates. Unlike the service, it is not
	/// checked for null.
	/// </summary>
	private readonly IMailboxCache _mailboxCache;
	/// <summary>
	/// Guards _workers and every check of _evtDisposed that decides whether work may start.
	/// </summary>
	private readonly object _syncObj;
	/// <summary>
	/// Holds running and completed workers alike. A completed worker stays here until FreeWorker,
	/// Dispose or the heartbeat removes it, so its status and debug log can still be read.
	/// </summary>
	private readonly List<ServerWorker> _workers;
	/// <summary>
	/// Null when the constructor is told to disable the heartbeat. Dispose checks for this before
	/// joining.
	/// </summary>
	private readonly System.Threading.Thread _heartbeatThread;
	/// <summary>
	/// A manual-reset event, so once set it stays set and every later WaitOne(0) check sees the
	/// disposal.
	/// </summary>
	private readonly ManualResetEvent _evtDisposed;
	/// <summary>
	/// Created signalled, so the first WaitAny of the heartbeat returns index 1 at once and loads
	/// the profile list without waiting 2.5 seconds. Being auto-reset, several notifications that
	/// arrive before one wake-up cause only one refresh.
	/// </summary>
	private readonly AutoResetEvent _evtProfilesChanged;

	public ServerWorkerManager(ServiceHost serviceInProc, IMailboxCache mailboxCache, bool disableHeartbeat)
	{
		if (serviceInProc == null)
			throw new ArgumentNullException("serviceInProc");
		_serviceInProc = serviceInProc;
		_mailboxCache = mailboxCache;
		_evtDisposed = new ManualResetEvent(false);
		_evtProfilesChanged = new AutoResetEvent(true);
		_syncObj = new object();
		_workers = new List<ServerWorker>();
		// Without the heartbeat, automatic profiles are never started, cancelled or cleaned up.
		// Only the manual start methods add workers.
		if (!disableHeartbeat)
		{
			_heartbeatThread = new System.Threading.Thread(HeartbeatThreadStart);
			_heartbeatThread.CurrentCulture = MSEnv.ProcessCulture;
			_heartbeatThread.CurrentUICulture = CultureSetup.DefaultUICultureInfo;
			// A background thread does not keep the process alive if Dispose is never called.
			_heartbeatThread.IsBackground = true;
			_heartbeatThread.Start();
		}
	}

	/// <summary>
	/// Steps must run in this order. Setting the event under the lock makes every public method
	/// refuse new work and makes the heartbeat stop at its next check. Non-running workers are
	/// disposed at once, and running ones are only asked to cancel. The lock is released before
	/// Join, because the heartbeat takes the same lock and would block forever otherwise.
	/// </summary>
	public void Dispose()
	{
		lock (_syncObj)
		{
			_evtDisposed.Set();
			// The matches are copied to an array first, because InternalRemoveWorker removes from
			// _workers and a foreach over the list itself would fail.
			var removeWorkers = _workers.FindAll(m => (m.GetStatus().StatusType != WorkerStatusType.Running)).ToArray();
			foreach (var worker in removeWorkers)
				InternalRemoveWorker(worker);
			// Only Running workers are left at this point. CancelAsync asks them to stop without
			// waiting.
			foreach (var worker in _workers)
				worker.CancelAsync();
		}
		if (_heartbeatThread != null)
			_heartbeatThread.Join();
		lock (_syncObj)
		{
			// The copy lets each worker be removed while the loop walks the snapshot. Each worker
			// is waited for, then disposed, then removed, so no worker leaves the list before it
			// has finished.
			var removeWorkers = _workers.ToArray();
			foreach (var worker in removeWorkers)
			{
				worker.WaitForCompletion();
				worker.Dispose();
				_workers.Remove(worker);
			}
		}
	}

	/// <summary>
	/// The caller must hold _syncObj. The worker is disposed before it leaves the list.
	/// </summary>
	private void InternalRemoveWorker(ServerWorker worker)
	{
		if (worker == null)
			throw new ArgumentNullException("worker");
		worker.Dispose();
		_workers.Remove(worker);
	}

	/// <summary>
	/// An exception inside one pass is logged by the inner catch and the loop goes on at the next
	/// tick. Only an exception outside that block, such as one from WaitAny, ends the thread after
	/// being logged by the outer catch.
	/// </summary>
	private void HeartbeatThreadStart()
	{
		try
		{
			ProfileList profileList = null;
			DateTime refreshProfileListTime = DateTime.MinValue;
			while (true)
			{
				int msec = 2500;
				// Returns 0 for disposal, 1 for a profile change, or WaitHandle.WaitTimeout after
				// 2500 ms. When both events are set, the lower index 0 wins, so disposal is never
				// masked by a pending notification.
				int n = WaitHandle.WaitAny(new WaitHandle[] { _evtDisposed, _evtProfilesChanged }, msec);
				bool refreshProfileList = false;
				switch (n)
				{
					case 0:
						//
						// Stop thread
						//
						return;
				}
				if (n == 1)
					refreshProfileList = true;
				try
				{
					lock (_syncObj)
					{
						// Dispose may have set the event while this thread waited for the lock, so
						// it is checked again before any worker is touched.
						if (_evtDisposed.WaitOne(0))
							return;
						// Example: the list was loaded at 10:00:00 UTC and a timed-out tick runs
						// at 10:01:00.5. The load time is earlier than now minus 60 s, so the list
						// is reloaded. Without notifications, the list is at most about 62.5 s
						// old.
						if ((!refreshProfileList) && (refreshProfileListTime < DateTime.UtcNow.AddSeconds(-60)))
							refreshProfileList = true;
						// profileList is null only until the first load succeeds. If the service
						// call throws, neither the list nor the load time changes, and the next
						// tick tries again.
						if ((profileList == null) || refreshProfileList)
						{
							profileList = _serviceInProc.ServerWorkerGetProfileListUnchecked(null);
							refreshProfileListTime = DateTime.UtcNow;
						}
						//
						// Remove workers for profiles that have been deleted or explicitly disabled
						//
						foreach (var worker in _workers.ToArray())
						{
							// First pass. A worker with a profile ID and version that is no longer
							// in the list is removed only if it ran automatically and has
							// completed. Workers with a null ID, which are temporary profiles,
							// never match this test.
							if ((worker.ProfileInfo.ProfileID != null) && (worker.ProfileInfo.Version != null) && !profileList.Contains(worker.ProfileInfo.ProfileID.Value, worker.ProfileInfo.Version.Value))
							{
								if ((worker.ProfileInfo.ServerSideExecution != null) && (ProfileExecutionSettings.Deserialize(worker.ProfileInfo.ServerSideExecution).Automatic == true) && (worker.GetStatus().StatusType == WorkerStatusType.Completed))
								{
									InternalRemoveWorker(worker);
								}
							}
						}
						//
						// Cancel workers with profiles that have changed (but not workers for profiles that have been deleted)
						//
						foreach (var worker in _workers)
						{
							// Second pass. Any worker whose ID and version pair is missing from
							// the list is cancelled, whatever its kind or status. A Running
							// automatic worker is also cancelled when automatic execution is no
							// longer effectively enabled.
							bool doCancel = false;
							if ((worker.ProfileInfo.ProfileID != null) && (worker.ProfileInfo.Version != null) && !profileList.Contains(worker.ProfileInfo.ProfileID.Value, worker.ProfileInfo.Version.Value))
							{
								doCancel = true;
							}
							else if (worker.ProfileInfo.ServerSideExecution != null)
							{
								var serverSideExecution = ProfileExecutionSettings.Deserialize(worker.ProfileInfo.ServerSideExecution);
								if (serverSideExecution.Automatic && !serverSideExecution.GetEffectiveAutomaticExecutionEnabled() && (worker.GetStatus().StatusType == WorkerStatusType.Running))
								{
									doCancel = true;
								}
							}
							if (doCancel)
								worker.CancelAsync();
						}
						//
						// Update workers for profiles that still exist
						//
						foreach (var profileInfo in profileList)
						{
							// Third pass. It considers only profiles that are automatic and
							// effectively enabled, and it starts at most one worker per profile in
							// each pass.
							if (profileInfo.ServerSideExecution != null)
							{
								var serverSideExecution = ProfileExecutionSettings.Deserialize(profileInfo.ServerSideExecution);
								if (serverSideExecution.Automatic && serverSideExecution.GetEffectiveAutomaticExecutionEnabled())
								{
									//
									// Check for active workers
									//
									bool hasActiveWorkers = false;
									// The match is by ID only, so a still-Running worker of an
									// older version blocks the start of the new version. That
									// worker was asked to cancel in the second pass.
									foreach (var worker in _workers.FindAll(m => (m.ProfileInfo.ProfileID == profileInfo.ProfileID)))
									{
										if (worker.GetStatus().StatusType == WorkerStatusType.Running)
										{
											hasActiveWorkers = true;
											break;
										}
									}
									if (!hasActiveWorkers)
									{
										//
										// Start worker if last worker has completed execution more than X seconds ago
										//
										int secondsSinceLastExecutionMin = int.MaxValue;
										foreach (var worker in _workers.FindAll(m => ((m.ProfileInfo.ProfileID == profileInfo.ProfileID) && (m.ProfileInfo.Version == profileInfo.Version))))
										{
											if ((worker.ProfileInfo.ServerSideExecution != null) && ProfileExecutionSettings.Deserialize(worker.ProfileInfo.ServerSideExecution).Automatic)
											{
												var workerStatus = worker.GetStatus();
												if (workerStatus.StatusType == WorkerStatusType.Completed)
												{
													if (workerStatus.CompleteTime != null)
														secondsSinceLastExecutionMin = Math.Min(secondsSinceLastExecutionMin, (int)Math.Floor((DateTime.UtcNow - workerStatus.CompleteTime.Value).TotalSeconds));
												}
											}
										}
										if (secondsSinceLastExecutionMin >= (serverSideExecution.AutomaticPauseBetweenExecutions ?? 0))
										{
											//
											// Start worker
											//
											var remoteInfo = new RemoteClientInfo(new IPEndPoint(IPAddress.Loopback, 0));
											// The profile owner is the user name, the application
											// version is the client version, and this machine is
											// the machine name. Both debug-log flags are off.
											var worker = new ServerWorker(this, _serviceInProc, _mailboxCache, remoteInfo, MSEnv.AppVersion, profileInfo.Owner, ClientType.ZaldeLio, System.Environment.MachineName, profileInfo, false, false);
											// If Start throws, StartOrDispose disposes the worker
											// and rethrows before the Add. The inner catch logs
											// the failure, and the next tick tries again.
											StartOrDispose(worker);
											_workers.Add(worker);
											//
											// Remove terminated workers
											//
											foreach (var oldWorker in _workers.FindAll(m => (m != worker) && (m.ProfileInfo.ProfileID == profileInfo.ProfileID)).ToArray())
											{
												if ((oldWorker.ProfileInfo.ServerSideExecution != null) && ProfileExecutionSettings.Deserialize(oldWorker.ProfileInfo.ServerSideExecution).Automatic && (oldWorker.GetStatus().StatusType == WorkerStatusType.Completed))
												{
													InternalRemoveWorker(oldWorker);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Exception("ServerWorkerManager.HeartbeatThreadStart:Synchronize", ex);
				}
			}
		}
		catch (Exception ex)
		{
			Logger.Exception("ServerWorkerManager.HeartbeatThreadStart", ex);
		}
	}

	/// <summary>Starts the worker; a worker whose start throws is disposed.</summary>
	private static void StartOrDispose(ServerWorker worker)
	{
		try
		{
			worker.Start();
		}
		catch
		{
			worker.Dispose();
			throw;
		}
	}

	/// <summary>
	/// Only sets the event. The refresh happens on the next heartbeat pass, and not at all when the
	/// heartbeat is disabled.
	/// </summary>
	public void NotifyProfilesChanged()
	{
		_evtProfilesChanged.Set();
	}

	/// <summary>
	/// Checks run in this order: disposal, then any non-Completed worker with the same profile ID
	/// (any version, manual or automatic), then exactly one profile found, then a version equal to
	/// the caller's, then not automatic. The lock is held across the service lookup and the start,
	/// so two concurrent calls cannot both pass the busy check.
	/// </summary>
	public MSBinaryString StartManualWorker(RemoteClientInfo remoteInfo, string clientVersion, string userName, string userAgent, string machineName, long profileID, long profileVersion, bool debugLogEnabled, bool writeConnectionDebugLog)
	{
		lock (_syncObj)
		{
			if (_evtDisposed.WaitOne(0))
				throw new ObjectDisposedException("ServerWorkerManager");
			if (_workers.FindIndex(m => ((m.ProfileInfo.ProfileID == profileID) && (m.GetStatus().StatusType != WorkerStatusType.Completed))) != -1)
				throw new Exception("Profile is currently being executed.");
			var profileList = _serviceInProc.ServerWorkerGetProfileListUnchecked(profileID);
			if (profileList.Count != 1)
				throw new Exception("Profile not found.");
			var profileInfo = profileList[0];
			if (profileInfo.Version != profileVersion)
				throw new Exception("Profile version mismatch.");
			if (ProfileExecutionSettings.Deserialize(profileInfo.ServerSideExecution).Automatic)
				throw new Exception("Profile is scheduled for automatic execution.");
			var worker = new ServerWorker(this, _serviceInProc, _mailboxCache, remoteInfo, clientVersion, userName, userAgent, machineName, profileInfo, debugLogEnabled, writeConnectionDebugLog);
			StartOrDispose(worker);
			_workers.Add(worker);
			// The returned ID is the key that CancelWorkerAsync, GetWorkerStatus,
			// DownloadWorkerDebugLog and FreeWorker look workers up by.
			return worker.ID;
		}
	}

	/// <summary>
	/// Runs properties that are not stored as a profile. ProfileID and Version are null, so every
	/// heartbeat pass skips this worker: the null-ID tests fail and the ID comparisons against
	/// stored profiles never match. There is no busy check, so several such runs may go on at once.
	/// </summary>
	public RalviRio.Core.MSBinaryString StartManualWorker(RemoteClientInfo remoteInfo, string clientVersion, string userName, string userAgent, string machineName, string name, string connector, char type, RecoveryProperties properties, bool debugLogEnabled, bool writeConnectionDebugLog)
	{
		lock (_syncObj)
		{
			if (_evtDisposed.WaitOne(0))
				throw new ObjectDisposedException("ServerWorkerManager");
			var profileInfo = new Profile2()
			{
				ProfileID = null,
				Version = null,
				Owner = userName,
				Connector = connector,
				Name = name,
				Type = type,
				Properties = properties.Clone(),
				ServerSideExecution = ProfileExecutionSettings.CreateManual().Serialize()
			};
			var worker = new ServerWorker(this, _serviceInProc, _mailboxCache, remoteInfo, clientVersion, userName, userAgent, machineName, profileInfo, debugLogEnabled, writeConnectionDebugLog);
			StartOrDispose(worker);
			_workers.Add(worker);
			return worker.ID;
		}
	}

	public void CancelWorkerAsync(RalviRio.Core.MSBinaryString id)
	{
		lock (_syncObj)
		{
			if (_evtDisposed.WaitOne(0))
				throw new ObjectDisposedException("ServerWorkerManager");
			// An unknown ID is ignored without an error.
			var worker = _workers.Find(m => m.ID.Equals(id));
			if (worker != null)
				worker.CancelAsync();
		}
	}

	/// <summary>
	/// Only the lookup happens under the lock. The status call, which takes a timeout, runs after
	/// the lock is released, so a long wait does not block the heartbeat or other callers.
	/// </summary>
	public WorkerStatus GetWorkerStatus(RalviRio.Core.MSBinaryString id, long fromVersion, int millisecondsTimeout)
	{
		ServerWorker worker;
		lock (_syncObj)
		{
			if (_evtDisposed.WaitOne(0))
				throw new ObjectDisposedException("ServerWorkerManager");
			worker = _workers.Find(m => m.ID.Equals(id));
			if (worker == null)
				throw new Exception("Worker not found.");
		}
		return worker.GetStatus(fromVersion, millisecondsTimeout);
	}

	public MSMemoryStream DownloadWorkerDebugLog(MSBinaryString id)
	{
		lock (_syncObj)
		{
			if (_evtDisposed.WaitOne(0))
				throw new ObjectDisposedException("ServerWorkerManager");
			var worker = _workers.Find(m => m.ID.Equals(id));
			if (worker == null)
				throw new Exception("Worker not found.");
			// A Running or otherwise non-Completed worker is refused. Only after completion is the
			// log handed out.
			if (worker.GetStatus().StatusType != WorkerStatusType.Completed)
				throw new Exception("Only the debug log of completed tasks can be downloaded.");
			return worker.DownloadDebugLog();
		}
	}

	/// <summary>
	/// An unknown ID is ignored, but a known worker that has not completed makes the call throw. A
	/// completed worker is disposed and removed, so its ID is no longer found afterwards.
	/// </summary>
	public void FreeWorker(MSBinaryString id)
	{
		lock (_syncObj)
		{
			if (_evtDisposed.WaitOne(0))
				throw new ObjectDisposedException("ServerWorkerManager");
			var worker = _workers.Find(m => m.ID.Equals(id));
			if (worker != null)
			{
				if (worker.GetStatus().StatusType != WorkerStatusType.Completed)
					throw new Exception("Only completed tasks can be freed.");
				InternalRemoveWorker(worker);
			}
		}
	}

	public WorkerInfo[] GetWorkerList()
	{
		lock (_syncObj)
		{
			if (_evtDisposed.WaitOne(0))
				throw new ObjectDisposedException("ServerWorkerManager");
			// Builds a snapshot under the lock, with one GetInfo result per worker in list order.
			var list = new WorkerInfo[_workers.Count];
			for (int i = 0; i < _workers.Count; i++)
			{
				list[i] = _workers[i].GetInfo();
			}
			return list;
		}
	}

	/// <summary>
	/// Changes the caller's entries in place. Only entries with a Running worker get IsRunning set
	/// to true and a progress value. Other entries are left as they were, not reset. Temporary
	/// workers with a null ID are skipped. If several Running workers share an ID, the last one in
	/// list order sets the progress.
	/// </summary>
	public void CompleteProfileStatusList(ProfileStatus[] list)
	{
		lock (_syncObj)
		{
			if (_evtDisposed.WaitOne(0))
				throw new ObjectDisposedException("ServerWorkerManager");
			foreach (var worker in _workers)
			{
				if (worker.ProfileInfo.ProfileID != null)
				{
					long profileID = worker.ProfileInfo.ProfileID.Value;
					var profileStatus = Array.Find(list, m => (m.ProfileID == profileID));
					if (profileStatus != null)
					{
						var extendedStatus = worker.GetStatus();
						if (extendedStatus.StatusType == WorkerStatusType.Running)
						{
							profileStatus.IsRunning = true;
							profileStatus.ProgressPercentage = extendedStatus.ProgressPercentage;
						}
					}
				}
			}
		}
	}
}
