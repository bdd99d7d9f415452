/*
 * Drives one archiving job from logon to final report. The constructor checks its inputs and mints
 * an ID. Start opens a server session under the user's name, builds a service client and a managed
 * worker from the profile, subscribes to the worker's events and stores the worker. Each event
 * handler updates fields under syncRoot and then calls statusSource.jue, and GetStatus and GetInfo
 * copy those fields into snapshots. Worker_Completed captures the diagnostics report, drops the
 * worker, service and client, passes the session ID back to serviceInProc and sets completedEvent,
 * which WaitForCompletion waits on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using RalviRio.Common.WorkerFramework;
using RalviRio.Common.Types;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.Common;

namespace RalviRio.ServiceFoundation.ServerWorker
{
	public sealed class ServerWorkerController : IDisposable
	{
		#region Fields
		private MSBinaryString id;
		private readonly object syncRoot = new object();
		private readonly IHost host = null;
		private readonly IServiceInProc serviceInProc = null;
		private readonly IMailboxCache mailboxCache = null;
		private readonly RemoteInfo remoteInfo = null;
		private readonly string clientVersion = null;
		private readonly string userName = null;
		private readonly string userAgent = null;
		private readonly string machineName = null;
		private readonly ProfileInfo profileInfo = null;
		private readonly ServerSideExecution serverSideExecution = null;
		private bool writeConnectionDebugLog = false;
		/// <summary>
		/// Starts unset and is set only at the end of Worker_Completed; being manual-reset, it
		/// stays set, so every later WaitForCompletion returns at once.
		/// </summary>
		private ManualResetEvent completedEvent = null;
		private StatusUpdateSource statusSource = new StatusUpdateSource();
		private MSBinaryString? sessionID = null;
		private IRalviRioService service = null;
		private IClient client = null;
		private IManagedWorker worker = null;
		/// <summary>
		/// Null unless debug logging was requested in the constructor; GetDebugLog throws while it
		/// is null.
		/// </summary>
		private MemoryLog debugLog = null;
		/// <summary>
		/// Each entry pairs a log line with the tag it was added under (Version + 1 at that time);
		/// GetStatus drops entries tagged at or below the caller's sourceVersion.
		/// </summary>
		private List<Tuple<long, string>> logLines = new List<Tuple<long, string>>();
		private string title = null;
		private string currentFolder = null;
		private string statusText = null;
		private int progressPercentage = 0;
		private int itemsArchived = 0;
		private int itemsProcessed = 0;
		private DateTime? startTime = null;
		private DateTime? completeTime = null;
		/// <summary>
		/// Non-null only after Worker_Completed; GetStatus treats a non-null report as the
		/// Completed state.
		/// </summary>
		private DiagnosticsReport report = null;
		#endregion Fields

		#region Lifecycle
		public ServerWorkerController(IHost host,
		IServiceInProc serviceInProc,
		IMailboxCache mailboxCache,
		RemoteInfo remoteInfo,
		string clientVersion,
		string userName,
		string userAgent,
		string machineName,
		ProfileInfo profileInfo,
		bool debugLogEnabled,
		bool writeConnectionDebugLog)
		{
			if (host == null)
			{
				throw new ArgumentNullException(Strings.Get(77608));
			}

			if (serviceInProc == null)
			{
				throw new ArgumentNullException(Strings.Get(137687));
			}

			if (remoteInfo == null)
			{
				throw new ArgumentNullException(Strings.Get(137267));
			}

			byte[] idBytes = new byte[20];
			System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(idBytes);
			// The GUID copy overwrites bytes 0 to 15 of the random buffer, so the ID is the GUID
			// followed by four random bytes (16 to 19).
			Buffer.BlockCopy(Guid.NewGuid().ToByteArray(), 0, idBytes, 0, 16);

			id = new MSBinaryString(idBytes);

			this.host = host;
			this.serviceInProc = serviceInProc;
			this.mailboxCache = mailboxCache;
			this.remoteInfo = remoteInfo;
			this.clientVersion = clientVersion;
			this.userName = userName;
			this.userAgent = userAgent;
			this.machineName = machineName;
			this.profileInfo = profileInfo;

			serverSideExecution = ServerSideExecution.oud(profileInfo.ServerSideExecution);

			if (debugLogEnabled == true)
			{
				debugLog = new MemoryLog();
			}

			this.writeConnectionDebugLog = writeConnectionDebugLog;

			completedEvent = new ManualResetEvent(false);
		}

		/// <summary>
		/// Takes syncRoot so it cannot run partway through an event handler or a status read.
		/// </summary>
		public void Dispose()
		{
			lock (syncRoot)
			{
				Utilities.ivu<MemoryLog>(ref debugLog);
				Utilities.ivu<ManualResetEvent>(ref completedEvent);
			}
		}
		#endregion Lifecycle

		#region Properties
		public MSBinaryString ID
		{
			get
			{
				return id;
			}
		}

		public ProfileInfo ProfileInfo
		{
			get
			{
				return profileInfo;
			}
		}

		public ServerSideExecution ServerSideExecution
		{
			get
			{
				return serverSideExecution;
			}
		}
		#endregion Properties

		#region Methods
		public void Start()
		{
			lock (syncRoot)
			{
				// A local copy is passed by ref, so whatever the call writes back never changes
				// userName.
				string logonUserName = userName;
				sessionID = serviceInProc.__n7711f3d6afa5b9ee5fe5849e(remoteInfo,
				ref logonUserName,
				null,
				System.Threading.Thread.CurrentThread.CurrentCulture.Name,
				System.Threading.Thread.CurrentThread.CurrentUICulture.Name,
				userAgent,
				machineName,
				SessionType.ServerWorker);

				// No session ID means the logon was refused; nothing has been created at this
				// point, so there is nothing to undo.
				if (sessionID.HasValue == false)
				{
					throw new ServerAccessDeniedException();
				}

				try
				{
				service = ServiceClientFactory.uis(serviceInProc, remoteInfo, sessionID.Value);

				client = new Client(service, mailboxCache);

				ManagedWorker managedWorker = ManagedWorker.ray(client, profileInfo);

				if (managedWorker.RunOnServerSide == false)
				{
					throw new Exception(Strings.Get(174003));
				}

				managedWorker.rbb();

				managedWorker.qzz = writeConnectionDebugLog;

				IManagedWorker newWorker = managedWorker.__nc464be38ff439341cba370df();

				// Worker_Completed casts the worker to IUpdateDiagnosticsReport to build the
				// report, so a worker without it is refused before any handler is attached.
				if (newWorker is IUpdateDiagnosticsReport == false)
				{
					throw new Exception(Strings.Get(174173));
				}

				// Start holds syncRoot until worker is assigned, so a handler raised on another
				// thread waits for the lock until the worker field is set.
				newWorker.StatusTextChanged += Worker_StatusTextChanged;
				newWorker.ProgressChanged += Worker_ProgressChanged;
				newWorker.Notification += Worker_Notification;
				newWorker.Completed += Worker_Completed;

				newWorker.DebugLogOutput = debugLog;

				newWorker.hxv();

				worker = newWorker;

				// Times are copied into fields so that GetStatus can report them without touching
				// the worker.
				startTime = worker.StartTime;
				completeTime = worker.CompleteTime;

				statusSource.jue();
				}
				catch
				{
					service = null;
					client = null;
					serviceInProc.__n32b8a69e6d827280e0ce161e(sessionID.Value);
					sessionID = null;
					throw;
				}
			}
		}

		private void Worker_Completed(object sender, CompletedEventArgs e)
		{
			MSBinaryString? completedSessionID = null;

			lock (syncRoot)
			{
				// The final times are copied before worker is set to null, because afterwards
				// GetStatus reads only these fields.
				startTime = worker.StartTime;
				completeTime = worker.CompleteTime;

				worker.StatusTextChanged -= Worker_StatusTextChanged;
				worker.ProgressChanged -= Worker_ProgressChanged;
				worker.Notification -= Worker_Notification;
				worker.Completed -= Worker_Completed;

				worker.DebugLogOutput = null;

				// Once report is set, GetStatus reports Completed with 100 percent and the
				// report's result message.
				report = new DiagnosticsReport((IUpdateDiagnosticsReport)worker);

				worker = null;

				// The session ID is copied to a local so the session call below can run after
				// syncRoot is released; the sessionID field stays set.
				completedSessionID = sessionID;

				service = null;
				client = null;
				statusSource.jue();
			}

			if (completedSessionID.HasValue)
			{
				serviceInProc.__n32b8a69e6d827280e0ce161e(completedSessionID.Value);
			}

			// Set last, after the session call, so a thread in WaitForCompletion resumes only once
			// the teardown is done.
			completedEvent.Set();
		}

		/// <summary>
		/// A timeout of -1 waits without limit; returns false if the timeout passes first, and true
		/// once Worker_Completed has run.
		/// </summary>
		public bool WaitForCompletion(int timeout = -1)
		{
			return completedEvent.WaitOne(timeout);
		}

		public void Cancel()
		{
			lock (syncRoot)
			{
				// worker is null before Start and after completion, so in those states a cancel
				// only calls statusSource.jue.
				if (worker != null)
				{
					worker.__n69ad59782e51d19b99f0fa8d();
				}

				statusSource.jue();
			}
		}

		public ManagedWorkerStatus GetStatus()
		{
			return GetStatus(-1, 0);
		}

		public ManagedWorkerStatus GetStatus(long sourceVersion, int timeout)
		{
			// Called before syncRoot is taken, so the controller lock is not held while this runs.
			statusSource.juf(sourceVersion, timeout);

			lock (syncRoot)
			{
				ManagedWorkerStatus status = new ManagedWorkerStatus();

				status.StatusVersion = statusSource.Version;

				status.Title = title;

				if (report != null)
				{
					status.StatusType = ManagedWorkerStatusType.Completed;

					status.Report = report;
					status.StatusText = report.ResultMessage;
					status.ProgressPercentage = 100;
				}
				else
				{
					status.StatusType = ManagedWorkerStatusType.Processing;
					// Example: folder "Inbox" and text "Reading" give "Inbox", then
					// Strings.Get(28365), then "Reading"; if only one is set, it is shown alone;
					// if neither is set, StatusText stays null.
					if (currentFolder != null && statusText != null)
					{
						status.StatusText = currentFolder + Strings.Get(28365) + statusText;
					}
					else
					{
						status.StatusText = statusText ?? currentFolder;
					}
					status.ProgressPercentage = progressPercentage;
				}

				status.ItemsArchived = itemsArchived;
				status.ItemsProcessed = itemsProcessed;

				// RemoveAll changes the shared list, so a line passed by any caller's
				// sourceVersion is gone for every later caller. Example: lines tagged 4 and 6 with
				// sourceVersion 5 leave only the line tagged 6.
				logLines.RemoveAll(delegate (Tuple<long, string> logLine)
				{
					return logLine.Item1 <= sourceVersion;
				});

				if (logLines.Count > 0)
				{
					StringBuilder logOutput = new StringBuilder();

					for (int i = 0; i < logLines.Count; i++)
					{
						logOutput.AppendLine(logLines[i].Item2);
					}

					if (logOutput.Length > 0)
					{
						status.LogOutput = logOutput.ToString();
					}
				}

				status.StartTime = startTime;
				status.CompleteTime = completeTime;

				return status;
			}
		}

		public ServerWorkerInfo GetInfo()
		{
			lock (syncRoot)
			{
				// syncRoot is already held here; the same thread re-enters it inside GetStatus, so
				// the call does not block itself.
				ManagedWorkerStatus status = GetStatus();

				return new ServerWorkerInfo()
				{
					UserName = userName,
					UserAgent = userAgent,
					MachineName = machineName,
					ProfileInfo = profileInfo,
					StatusVersion = status.StatusVersion,
					StatusType = status.StatusType,
					Title = status.Title,
					StatusText = status.StatusText,
					ProgressPercentage = status.ProgressPercentage,
					ItemsArchived = status.ItemsArchived,
					ItemsProcessed = status.ItemsProcessed
				};
			}
		}

		private void Worker_StatusTextChanged(object sender, StatusTextChangedEventArgs e)
		{
			lock (syncRoot)
			{
				statusText = e.StatusText;

				statusSource.jue();
			}
		}

		private void Worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			lock (syncRoot)
			{
				progressPercentage = e.ProgressPercentage;

				statusSource.jue();
			}
		}

		private void Worker_Notification(object sender, NotificationEventArgs e)
		{
			lock (syncRoot)
			{
				// Notification types not handled here are ignored and do not call
				// statusSource.jue.
				switch (e.Type)
				{
					case ManagedWorkerNotificationType.SetTitle:
						title = e.DetailStr;

						statusSource.jue();

						break;

					case ManagedWorkerNotificationType.SetCurrentFolder:
						currentFolder = e.DetailStr;

						statusSource.jue();

						break;

					// The counters only ever increase; nothing in this class resets them.
					case ManagedWorkerNotificationType.IncrementItemsProcessed:
						itemsProcessed++;

						statusSource.jue();

						break;

					case ManagedWorkerNotificationType.IncrementItemsArchived:
						itemsArchived++;

						statusSource.jue();

						break;

					case ManagedWorkerNotificationType.WriteLine:
						// Tagged with Version + 1, so a caller that passes the current Version as
						// sourceVersion still receives this line.
						logLines.Add(new Tuple<long, string>(statusSource.Version + 1, e.DetailStr));
						statusSource.jue();
						break;
				}
			}
		}

		public MSMemoryStream GetDebugLog()
		{
			lock (syncRoot)
			{
				if (debugLog == null)
				{
					throw new Exception(Strings.Get(174331));
				}

				// Sized from debugLog.Length, filled by mmf and then rewound to position 0 so the
				// caller reads from the start; the caller owns the returned stream.
				MSMemoryStream stream = new MSMemoryStream(debugLog.Length);

				try
				{
					debugLog.mmf(stream);

					stream.Seek(0, System.IO.SeekOrigin.Begin);

					return stream;
				}
				catch
				{
					// On failure the stream goes to Utilities.ivu and the exception is rethrown,
					// so no partly written stream is returned.
					Utilities.ivu<MSMemoryStream>(ref stream);

					throw;
				}
			}
		}
		#endregion Methods
	}
}
