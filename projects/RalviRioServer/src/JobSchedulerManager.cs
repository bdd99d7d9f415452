/*
 * Runs scheduled and manually started jobs, keeping one JobController per active job in a shared
 * list guarded by a single lock. A background heartbeat thread wakes every five seconds. On each
 * pass it disposes controllers that have stopped running, refreshes the cached job list, and
 * starts each job whose schedule gives a next start time and which has no controller. Manual
 * starts, cancellation and status queries take the same lock. Dispose signals the event, cancels
 * running jobs, joins the heartbeat, then waits for the remaining jobs to finish.
 */
using RalviRio.Common.Interfaces;
using RalviRio.ServiceFoundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal sealed class JobSchedulerManager: IDisposable
{

	#region Constructors

	public JobSchedulerManager(ServiceHost serviceInProc, bool disableHeartbeat)
	{
		if (serviceInProc == null)
		{
			throw new ArgumentNullException("serviceInProc");
		}
		_serviceInProc = serviceInProc;
		_evtDisposed = new ManualResetEvent(false);
		_syncObj = new object();
		_controllers = new List<JobController>();
		// With the heartbeat disabled, no scheduled start occurs and only StartManualJob launches
		// jobs.
		if (!disableHeartbeat)
		{
			_heartbeatThread = new Thread(HeartbeatThreadStart);
			_heartbeatThread.IsBackground = true;
			_heartbeatThread.Start();
		}
	}

	#endregion Constructors

	#region Public Methods

	public void Dispose()
	{
		lock (_syncObj)
		{
			_evtDisposed.Set();
			// Finished controllers are disposed first; ToArray takes a snapshot so removing them
			// from the list inside the loop is allowed.
			foreach (JobController controller in _controllers.FindAll((JobController m) => !m.GetStatus().IsRunning).ToArray())
			{
				controller.Dispose();
				_controllers.Remove(controller);
			}
			foreach (JobController controller in _controllers)
			{
				controller.CancelAsync();
			}
		}

		// The join happens outside the lock because the heartbeat thread takes the same lock, and
		// holding it here would deadlock.
		if (_heartbeatThread != null)
			_heartbeatThread.Join();

		lock (_syncObj)
		{
			foreach (JobController controller in _controllers)
			{
				// A timeout of -1 waits without limit for each job to end.
				controller.WaitForCompletion(-1);
				controller.Dispose();
			}
			_controllers.Clear();
		}

	}

	public void NotifyJobsChanged()
	{
		// MinValue is older than any 60-second window, so the next TryRefreshJobList reloads.
		_lastSuccessRefresh = DateTime.MinValue;
	}

	public JobStatusCollection GetJobStatusList()
	{
		JobStatusCollection result = new JobStatusCollection();
		lock (_syncObj)
		{
			foreach (JobController controller in _controllers)
			{
				result.Add(controller.GetStatus());
			}
		}
		return result;
	}

	public void StartManualJob(long jobID)
	{
		lock (_syncObj)
		{
			// WaitOne(0) tests the event without blocking; if it is set, Dispose has already
			// begun.
			if (_evtDisposed.WaitOne(0))
			{
				throw new ObjectDisposedException("JobSchedulerManager");
			}
			// IsRunning also removes a finished controller for this ID, so a job whose earlier run
			// ended can be started again.
			if (IsRunning(jobID))
			{
				Logger.Warn("The job with Id $ is running currently and can't be started.", new object[]
				{
					jobID
				});
				throw new ServerException(SR.JobSchedulerManualStartAlreadyRunning);
			}
			TryRefreshJobList();
			Job job = _jobList.FirstOrDefault((Job x) => x.ID == jobID);
			if (job == null)
			{
				throw new ServerException("Job not found.");
			}
			JobController controller = new JobController(job, _serviceInProc, false);
			try
			{
				// The controller joins the list only if Start succeeds; on failure it is disposed
				// and the exception rethrown.
				controller.Start(false);
				_controllers.Add(controller);
			}
			catch (Exception ex)
			{
				Logger.Exception("JobSchedulerManager.StartManualJob", ex);
				if (controller != null)
				{
					controller.Dispose();
				}
				throw;
			}
		}
	}

	public void CancelAsync(long jobID)
	{
		lock (_syncObj)
		{
			JobController controller = _controllers.FirstOrDefault((JobController m) => m.Job.ID == jobID);
			if (controller != null)
			{
				controller.CancelAsync();
			}
		}
	}

	public bool IsRunning(long jobID)
	{
		lock (_syncObj)
		{
			JobController controller = _controllers.FirstOrDefault((JobController m) => m.Job.ID == jobID);
			// A stopped controller is disposed and removed here, as a side effect of the query,
			// and a job list reload is forced.
			if (controller != null && !controller.GetStatus().IsRunning)
			{
				controller.Dispose();
				_controllers.Remove(controller);
				NotifyJobsChanged();
				controller = null;
			}
			return controller != null && controller.GetStatus().IsRunning;
		}
	}
	#endregion Public Methods

	#region Private Methods

	private void HeartbeatThreadStart()
	{
		try
		{
			// WaitOne returns true once Dispose sets the event, which ends the loop; a five-second
			// timeout returns false and runs one pass.
			while (!_evtDisposed.WaitOne(5000))
			{
				try
				{
					lock (_syncObj)
					{
						// The event is checked again after taking the lock, since Dispose may have
						// set it while this thread waited for the lock.
						if (_evtDisposed.WaitOne(0)) return;
						foreach (JobController controller in _controllers.ToArray())
						{
							if (!controller.GetStatus().IsRunning)
							{
								controller.Dispose();
								_controllers.Remove(controller);
								NotifyJobsChanged();
							}
						}
						TryRefreshJobList();
						DateTime nowUtc = DateTime.UtcNow;
						foreach (Job job in _jobList)
						{
							List<DateTime> missedScheduledDates;
							// The schedule is computed from the last start, or from the creation
							// time if the job has never started.
							DateTime lastSchedulingStart = job.LastStartDateTimeUtc.HasValue ? job.LastStartDateTimeUtc.Value : job.CreationDateTimeUtc;
							DateTime? nextStart = ScheduleCalculator.NextScheduledTimeUtc(job.JobSchedule, lastSchedulingStart, nowUtc, out missedScheduledDates);
							if (nextStart.HasValue)
							{
								// A job that still has a controller is not started a second time;
								// the due start is only logged.
								if (_controllers.FirstOrDefault((JobController m) => m.Job.ID == job.ID) != null)
								{
									Logger.Warn("The job with Id $ is still running. Start for time $ postponed.", new object[]
									{
										job.ID,
										nextStart.Value.ToString()
									});
								}
								else
								{
									if (missedScheduledDates != null && missedScheduledDates.Count > 0)
									{
										foreach (DateTime missedScheduledDate in missedScheduledDates)
										{
											Logger.Warn("Missed Schedule for Job $ '$' at $", new object[]
											{
												job.ID,
												job.Name,
												missedScheduledDate.ToShortDateString() + " " + missedScheduledDate.ToLongTimeString()
											});
										}
									}
									JobController controller = new JobController(job, _serviceInProc, false);
									try
									{
										controller.Start(true);
										_controllers.Add(controller);
										NotifyJobsChanged();
									}
									catch (Exception ex)
									{
										Logger.Exception("JobSchedulerManager.HeartbeatThreadStart:JobStart", ex);
										if (controller != null)
										{
											controller.Dispose();
										}
									}
								}
							}
						}
					}
				}
				catch (Exception ex2)
				{
					// This catch keeps the loop alive after a failed pass; the outer catch only
					// ends the thread.
					Logger.Exception("JobSchedulerManager.HeartbeatThreadStart:Synchronize", ex2);
				}
			}
		}
		catch (Exception ex)
		{
			Logger.Exception("JobSchedulerManager.HeartbeatThreadStart", ex);
		}
	}

	private void TryRefreshJobList()
	{
		// Reloads when nothing has been loaded yet or the last load is over 60 seconds old. A load
		// at t is reused at t+59s and replaced at t+61s. If JobList throws, the timestamp stays
		// unchanged, so the next call retries.
		if (_jobList == null || _lastSuccessRefresh < DateTime.UtcNow.AddSeconds(-60.0))
		{
			_jobList = _serviceInProc.JobList();
			_lastSuccessRefresh = DateTime.UtcNow;
		}
	}
	#endregion Private Methods

	#region Member Variables
	private readonly ServiceHost _serviceInProc;
	private readonly ManualResetEvent _evtDisposed;
	private readonly Thread _heartbeatThread;
	private readonly object _syncObj;
	private readonly List<JobController> _controllers;
	private DateTime _lastSuccessRefresh = DateTime.MinValue;
	private IEnumerable<Job> _jobList;
	#endregion Member Variables
}
