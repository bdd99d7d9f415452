/*
 * Runs a batch import by asking the profile for child import profiles, wrapping each in a task and
 * starting up to MaxThreads background threads that pull tasks from a shared list by index. The
 * calling thread polls every 250 ms to forward cancellation, report status and combine progress,
 * and it leaves the loop once no thread is alive. OnCompleted then merges the child results into
 * failure, warning and cancel counts, summed statistics and flagged messages. _syncobj guards the
 * task list, the next index and the failure count, which the worker threads, the polling loop and
 * the report and error readers all share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;

internal abstract class BatchImportWorkerBase : ProfileWorker, IWorkerReport, IDebugLogProvider
{
	/// <summary>
	/// Child messages carrying this flag are copied into the batch's primary message list in
	/// OnCompleted, whether they come from a child's primary or secondary list.
	/// </summary>
	public const string UserMessageFlag_TopLevelMessage = "BatchImportWorkerBase.TopLevelMessage";

	private ImportProfileBase batchImportProfile;

	private object _syncobj = new object();
	private List<BatchImportTask> _tasks = new List<BatchImportTask>();
	/// <summary>
	/// Only advanced under _syncobj, so each task is handed to exactly one thread.
	/// </summary>
	private int _nextTaskIndex;
	/// <summary>
	/// Counts tasks whose Execute threw; such tasks leave Result null, so they are tracked here
	/// rather than through a result type.
	/// </summary>
	private int _failedTaskCount;

	public BatchImportWorkerBase(ImportProfileBase batchImportProfile)
	{
		this.batchImportProfile = batchImportProfile;
	}

	protected override void DoWork()
	{
		WorkerHelper.WorkerStarting(batchImportProfile);
		Notify(NotificationType.SetTitle, TextNormalizer.Normalize(batchImportProfile.Name));
		var outboundSecurity = batchImportProfile as IOutboundSecurity;
		if (outboundSecurity != null)
		{
			if (!outboundSecurity.OutboundConnectionSecure)
			{
				UserMessageList.Current.Warning(ConnectorResources.InsecureConnectionForImportProfile, false);
			}
		}
		ReportProgress(0);
		BeforeCreateImportProfiles();
		// Set from the first importer that supplies a state and then used for every thread; with
		// no importers no thread is created, so .Value is never read.
		ApartmentState? requiredState = null;
		int theadCount;
		int totalWorkerCount;
		Thread[] threads;
		// The -1 sentinels make the first polling pass always report status and progress.
		int lastTotalWorkerCount = -1;
		int lastSuccessfulWorkerCount = -1;
		long lastTotalProgressPercentage = -1;

		lock (_syncobj)
		{
			var importers = batchImportProfile.CreateImportProfiles();
			_tasks = new List<BatchImportTask>(importers.Count);
			foreach (var importer in importers)
			{
				if (requiredState == null)
				{
					requiredState = importer.GetRequiredApartmentState();
				}
				importer.__IsChild = true;
				_tasks.Add(new BatchImportTask(importer, DebugLogOutput, NotifyCallback));
			}
			// Capped by the task count: 3 tasks with MaxThreads 8 start 3 threads, and 0 tasks
			// start none, so the loop below ends on its first pass with progress 100.
			theadCount = Math.Min(_tasks.Count, batchImportProfile.MaxThreads);
			totalWorkerCount = _tasks.Count;
			_nextTaskIndex = 0;
			_failedTaskCount = 0;
		}

		threads = new Thread[theadCount];
		for (int i = 0; i < theadCount; i++)
		{
			threads[i] = new Thread(ThreadStart);
			// Threads copy the caller's culture so that child workers format text as the caller
			// would.
			threads[i].CurrentCulture = Thread.CurrentThread.CurrentCulture;
			threads[i].CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
			threads[i].IsBackground = true;
			threads[i].SetApartmentState(requiredState.Value);
			threads[i].Start();
		}

		while (true)
		{
			// Cancellation is passed to every task on each pass; a task that is not running has a
			// null worker and ignores it, and the threads stop taking new tasks.
			if (CancellationPending)
			{
				lock (_syncobj)
				{
					foreach (var task in _tasks)
					{
						task.CancelAsync();
					}
				}
			}

			// The loop ends only when no thread is alive, because a failed task never gets a
			// Result and cannot be counted as finished through it.
			int aliveThreads = 0;
			for (int i = 0; i < theadCount; i++)
			{
				if (threads[i].IsAlive)
				{
					++aliveThreads;
				}
			}

			int successfulWorkerCount = 0;
			long totalProgressPercentage = 0;
			long totalProgressMaxPercentage;
			lock (_syncobj)
			{
				totalProgressMaxPercentage = _tasks.Count * 100L;
				totalWorkerCount = _tasks.Count;
				foreach (var task in _tasks)
				{
					// A task with a result counts as 100 whatever it last reported; other tasks
					// add their current percentage.
					if (task.Result != null)
					{
						totalProgressPercentage += 100;
						++successfulWorkerCount;
					}
					else
					{
						totalProgressPercentage += task.ProgressPercentage;
					}
				}
			}

			if (lastSuccessfulWorkerCount != successfulWorkerCount || lastTotalWorkerCount != aliveThreads)
			{
				lastSuccessfulWorkerCount = successfulWorkerCount;
				lastTotalWorkerCount = aliveThreads;
				ReportStatus(ConnectorResources.BatchImportWorkerStatus(successfulWorkerCount, totalWorkerCount, aliveThreads));
			}

			long progressPercentage;
			if (totalProgressMaxPercentage == 0)
			{
				progressPercentage = 100;
			}
			else
			{
				// For example, with 4 tasks where one is done, one is at 50 and two are at 0, the
				// sum is 150 and the progress is 150*100/400 = 37.
				progressPercentage = totalProgressPercentage * 100 / totalProgressMaxPercentage;
			}
			if (lastTotalProgressPercentage != progressPercentage)
			{
				lastTotalProgressPercentage = progressPercentage;
				ReportProgress((int)progressPercentage);
			}

			// all done?
			if (aliveThreads == 0)
			{
				break;
			}

			Thread.Sleep(250);
		}

		// Cancellation is raised as an exception only after every thread has ended.
		if (CancellationPending)
		{
			throw new ServerCancelledException();
		}
	}

	private void NotifyCallback(NotificationEventArgs e)
	{
		Notify(e.Type, e.Detail);
	}

	/// <summary>
	/// Each thread keeps taking the next unclaimed task until none remain or cancellation is
	/// requested. An exception from a task is logged and counted, and the thread moves on to the
	/// next task; the outer catch logs anything else and ends the thread.
	/// </summary>
	private void ThreadStart()
	{
		try
		{
			for (; ; )
			{
				if (CancellationPending)
				{
					return;
				}

				BatchImportTask task = null;
				lock (_syncobj)
				{
					// no more importers left
					if (_nextTaskIndex >= _tasks.Count)
					{
						return;
					}
					task = _tasks[_nextTaskIndex];
					++_nextTaskIndex;
				}
				try
				{
					task.Execute();
				}
				catch (Exception ex)
				{
					Logger.Exception("BatchImportWorkerBase.ThreadStart", ex);
					lock (_syncobj)
					{
						++_failedTaskCount;
					}
				}
			}
		}
		catch (Exception ex)
		{
			Logger.Exception("BatchImportWorkerBase.ThreadStart", ex);
		}
	}

	/// <summary>
	/// Hook that runs before CreateImportProfiles and outside the lock; the base version does
	/// nothing.
	/// </summary>
	protected virtual void BeforeCreateImportProfiles()
	{
	}

	/// <summary>
	/// True if the base reports errors, any task threw, or any result is Failed, Disconnected,
	/// ThreadAbort or CompletedWithErrors; Cancelled results and tasks without a result do not
	/// count.
	/// </summary>
	public override bool HasErrors
	{
		get
		{
			if (base.HasErrors)
			{
				return true;
			}
			lock (_syncobj)
			{
				if (_failedTaskCount != 0)
				{
					return true;
				}
				foreach (var task in _tasks)
				{
					if (task.Result != null)
					{
						switch (task.Result.Result.Type)
						{
							case ManagedWorkerResultType.Succeeded:
								break;
							case ManagedWorkerResultType.CompletedWithWarnings:
								break;
							case ManagedWorkerResultType.Failed:
							case ManagedWorkerResultType.Disconnected:
							case ManagedWorkerResultType.ThreadAbort:
							case ManagedWorkerResultType.CompletedWithErrors:
								return true;
						}
					}
				}
			}
			return false;
		}
	}

	public override bool HasWarnings
	{
		get
		{
			if (base.HasWarnings)
			{
				return true;
			}
			lock (_syncobj)
			{
				foreach (var task in _tasks)
				{
					if (task.Result?.Result.Type == ManagedWorkerResultType.CompletedWithWarnings)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Merges all child results after the run. failCount starts from the thrown-task count and adds
	/// each result that is not Cancelled, CompletedWithWarnings or Succeeded. Statistics are summed
	/// per key, and TryGetValue leaves v at zero for a new key, so two tasks reporting 3 and 5 for
	/// one key give 8. Flagged messages from both child lists go to the primary list through
	/// AddOnce.
	/// </summary>
	protected override void OnCompleted(CompletedEventArgs e)
	{
		var statistics = new Dictionary<CopyResult, int>();

		if (e.Result.PrimaryMessageList == null)
		{
			e.Result.PrimaryMessageList = new UserMessageList();
		}
		if (e.Result.SecondaryMessageList == null)
		{
			e.Result.SecondaryMessageList = new UserMessageList();
		}
		int failCount = 0;
		int cancelledCount = 0;
		int warningCount = 0;

		lock (_syncobj)
		{
			failCount = _failedTaskCount;
			foreach (var task in _tasks)
			{
				if (task.Result != null)
				{
					switch (task.Result.Result.Type)
					{
						case ManagedWorkerResultType.Cancelled:
							++cancelledCount;
							break;
						case ManagedWorkerResultType.CompletedWithWarnings:
							++warningCount;
							break;
						case ManagedWorkerResultType.Succeeded:
							break;
						default:
							++failCount;
							break;
					}
					var thisStatistics = task.Result.ProgressMonitor.CreateStatistics();
					foreach (var k in thisStatistics.Keys)
					{
						int v;
						statistics.TryGetValue(k, out v);
						statistics[k] = v + thisStatistics[k];
					}
					if (task.Result.Result.PrimaryMessageList != null)
					{
						foreach (var message in task.Result.Result.PrimaryMessageList)
						{
							if (message.ContainsFlag(UserMessageFlag_TopLevelMessage))
							{
								e.Result.PrimaryMessageList.AddOnce(message);
							}
						}
					}
					if (task.Result.Result.SecondaryMessageList != null)
					{
						foreach (var message in task.Result.Result.SecondaryMessageList)
						{
							if (message.ContainsFlag(UserMessageFlag_TopLevelMessage))
							{
								e.Result.PrimaryMessageList.AddOnce(message);
							}
						}
					}
				}
			}
		}

		// Add an error message if workers failed
		if (failCount != 0)
		{
			e.Result.PrimaryMessageList.AddOnce(new DashboardMessage2(UserMessageType.Error, ConnectorResources.BatchImportWorkerFailedTasks(failCount), false));
		}
		else if (warningCount != 0)
		{
			e.Result.PrimaryMessageList.AddOnce(new DashboardMessage2(UserMessageType.Warning, ConnectorResources.BatchImportWorkerWarningsTasks(warningCount), false));
		}

		// Add a warning if one or more workers were cancelled.
		if (cancelledCount != 0)
		{
			e.Result.PrimaryMessageList.AddOnce(new DashboardMessage2(UserMessageType.Warning, ConnectorResources.BatchImportWorkerCancelledTasks(cancelledCount), false));
		}

		WorkerHelper.WriteStatisticsToUserMessageList(statistics, e.Result.PrimaryMessageList);
		// Relies on StartTime and CompleteTime being set by the time completion runs.
		WorkerHelper.WorkerCompleted(batchImportProfile, StartTime.Value, CompleteTime.Value, e.Result, statistics, new WorkerReport(this), null, null);

		base.OnCompleted(e);
	}

	#region IWorkerReport

	string IWorkerReport.ProfileName
	{
		get
		{
			return batchImportProfile.Name;
		}
	}

	ManagedWorkerResultType IWorkerReport.ResultType
	{
		get
		{
			return Result.Type;
		}
	}

	string IWorkerReport.ResultMessage
	{
		get
		{
			return Result.Message;
		}
	}

	IEnumerable<ReportMessage> IWorkerReport.GetMessages()
	{
		if (Result.PrimaryMessageList != null)
		{
			foreach (var message in Result.PrimaryMessageList)
			{
				yield return message;
			}
		}
		if (Result.SecondaryMessageList != null)
		{
			foreach (var message in Result.SecondaryMessageList)
			{
				yield return message;
			}
		}
	}

	/// <summary>
	/// The batch reports no folders of its own; per-child folders come through GetChildReports.
	/// </summary>
	IEnumerable<FolderReference> IWorkerReport.GetFoldersWithErrors()
	{
		return new FolderReference[] { };
	}

	/// <summary>
	/// Because yield runs inside the lock, the lock stays held while the caller enumerates; tasks
	/// without a result are skipped.
	/// </summary>
	IEnumerable<IWorkerReport> IWorkerReport.GetChildReports()
	{
		lock (_syncobj)
		{
			foreach (var task in _tasks)
			{
				if (task.Result != null)
				{
					yield return task.Result;
				}
			}
		}
	}

	#endregion
	#region IDebugLogProvider

	bool IDebugLogProvider.DebugLogAvailable
	{
		get
		{
			return DebugLogOutput is DebugLogFile;
		}
	}

	string IDebugLogProvider.GetDebugLogPath()
	{
		// Callers should check DebugLogAvailable first, since a non-file log output throws here.
		if (DebugLogOutput is DebugLogFile d)
		{
			return d.PhysicalPath;
		}
		throw new Exception("Debug log is not available.");
	}

	#endregion

	/// <summary>
	/// Wraps one child profile and creates its worker only when executed. _worker and _result are
	/// volatile so that the polling thread and CancelAsync can read them without the lock.
	/// </summary>
	private class BatchImportTask
	{
		private ImportProfile2 _profile;
		private Action<NotificationEventArgs> _notifyCallback;
		private volatile ImportWorker _worker;
		private DebugLogWriter _debugLogOutput;
		private long _progressPercentage;
		private volatile ImportTaskResult _result;

		public BatchImportTask(ImportProfile2 profile, DebugLogWriter debugLogOutput, Action<NotificationEventArgs> notifyCallback)
		{
			if (profile == null)
			{
				throw new ArgumentNullException("profile");
			}
			if (notifyCallback == null)
			{
				throw new ArgumentNullException("setItemStatusCallback");
			}
			_profile = profile;
			_notifyCallback = notifyCallback;
			_debugLogOutput = debugLogOutput;
			Interlocked.Exchange(ref _progressPercentage, 0L);
		}

		/// <summary>
		/// Runs the child worker synchronously on the calling thread. On success it sets progress
		/// to 100 and then publishes the result; if StartAndWait or GetResults throws, _result
		/// stays null and the exception reaches ThreadStart, which counts it as a failure. The
		/// finally block unsubscribes and clears _worker, so a later CancelAsync does nothing.
		/// </summary>
		public void Execute()
		{
			_worker = _profile.CreateImportWorker();
			_worker.StatusTextChanged += worker_StatusTextChanged;
			_worker.ProgressChanged += worker_ProgressChanged;
			_worker.Notification += worker_Notification;
			_worker.DebugLogOutput = _debugLogOutput;
			try
			{
				var result = _worker.StartAndWait();
				var progressMonitor = _worker.GetResults();
				Interlocked.Exchange(ref _progressPercentage, 100L);
				_result = new ImportTaskResult(_profile, result, progressMonitor);
			}
			finally
			{
				_worker.StatusTextChanged -= worker_StatusTextChanged;
				_worker.ProgressChanged -= worker_ProgressChanged;
				_worker.Notification -= worker_Notification;
				_worker.DebugLogOutput = null;
				_worker = null;
			}
		}

		public long ProgressPercentage
		{
			get
			{
				return Interlocked.Read(ref _progressPercentage);
			}
		}

		public ImportTaskResult Result
		{
			get
			{
				return _result;
			}
		}

		public void CancelAsync()
		{
			// The local copy guards against Execute clearing _worker between the null check and
			// the call.
			var worker = _worker;
			if (worker != null)
			{
				worker.CancelAsync();
			}
		}

		private void worker_StatusTextChanged(object sender, StatusTextEventArgs e)
		{
		}

		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Interlocked is used because the polling thread reads this long field concurrently,
			// and plain 64-bit reads and writes are not guaranteed atomic on 32-bit platforms.
			Interlocked.Exchange(ref _progressPercentage, (long)e.ProgressPercentage);
		}

		private void worker_Notification(object sender, NotificationEventArgs e)
		{
			// Only item and folder status notifications are forwarded to the batch; all other
			// types are dropped.
			switch (e.Type)
			{
				case NotificationType.SetItemStatus:
				case NotificationType.SetFolderStatus:
					_notifyCallback(e);
					break;
			}
		}
	}
}

/// <summary>
/// Holds one child's profile, result and progress monitor as the child report returned by the
/// batch; it has no child reports of its own.
/// </summary>
internal sealed class ImportTaskResult : IWorkerReport
{
	public ImportProfile2 ImportProfile { get; private set; }
	public WorkerResult Result { get; private set; }
	public ProgressMonitor ProgressMonitor { get; private set; }

	public ImportTaskResult(ImportProfile2 importProfile, WorkerResult result, ProgressMonitor progressMonitor)
	{
		ImportProfile = importProfile;
		Result = result;
		ProgressMonitor = progressMonitor;
	}

	string IWorkerReport.ProfileName
	{
		get
		{
			return ImportProfile.Name;
		}
	}

	ManagedWorkerResultType IWorkerReport.ResultType
	{
		get
		{
			return Result.Type;
		}
	}

	string IWorkerReport.ResultMessage
	{
		get
		{
			return Result.Message;
		}
	}

	IEnumerable<ReportMessage> IWorkerReport.GetMessages()
	{
		if (Result.PrimaryMessageList != null)
		{
			foreach (var message in Result.PrimaryMessageList)
			{
				yield return message;
			}
		}
		if (Result.SecondaryMessageList != null)
		{
			foreach (var message in Result.SecondaryMessageList)
			{
				yield return message;
			}
		}
	}

	IEnumerable<FolderReference> IWorkerReport.GetFoldersWithErrors()
	{
		// Folders with errors come from the progress monitor, or an empty set when there is none.
		if (ProgressMonitor != null)
		{
			return ProgressMonitor.GetFoldersWithErrors();
		}
		else
		{
			return new FolderReference[] { };
		}
	}

	IEnumerable<IWorkerReport> IWorkerReport.GetChildReports()
	{
		yield break;
	}
}
