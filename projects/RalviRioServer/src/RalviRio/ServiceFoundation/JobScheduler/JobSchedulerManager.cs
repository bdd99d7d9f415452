/*
 * Starts archiving jobs on schedule or on request and reports their status. A heartbeat thread
 * wakes every five seconds and drops controllers whose status is no longer running. It then
 * rereads the job list when the list is older than 60 seconds or was invalidated, and starts a
 * JobSchedulerController for each job that gn.bnx.wef reports as due and that has no controller
 * yet. StartJob, CancelJob, IsJobRunning and GetJobStatusList work on the same controller list
 * under _syncRoot. Dispose stops the heartbeat, cancels whatever is still running and waits for
 * it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using RalviRio.Core;
using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Common.Interfaces;

namespace RalviRio.ServiceFoundation.JobScheduler
{
    public sealed class JobSchedulerManager : IDisposable
    {
        public JobSchedulerManager(RalviRio.ServiceProcess.RalviRioServiceImpl serviceInProc, bool disableHeartbeat)
        {
            if (serviceInProc == null) throw new ArgumentNullException(az.ctz.Get(137687));
            _serviceImpl = serviceInProc;
            _stopEvent = new ManualResetEvent(false);
            _syncRoot = new object();
            _controllers = new List<JobSchedulerController>();
            // Without the heartbeat, no job starts on schedule; only StartJob starts jobs, and
            // only IsJobRunning prunes finished controllers.
            if (!disableHeartbeat)
            {
                _heartbeatThread = new Thread(new ThreadStart(HeartbeatThreadProc));
                _heartbeatThread.IsBackground = true;
                _heartbeatThread.Start();
            }
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                _stopEvent.Set();
                // remove finished jobs
                foreach (var finished in _controllers.FindAll(controller => !controller.wgu().IsRunning).ToArray())
                {
                    finished.Dispose();
                    _controllers.Remove(finished);
                }
                foreach (var running in _controllers)
                {
                    // wgr is called on each remaining controller, the same call that CancelJob
                    // makes.
                    running.wgr();
                }
            }
            // Joined outside the lock, because the heartbeat takes _syncRoot before it checks the
            // stop event.
            _heartbeatThread?.Join();
            lock (_syncRoot)
            {
                foreach (var controller in _controllers)
                {
                    // wgs(-1) is called on each controller, while _syncRoot is held, before that
                    // controller is disposed.
                    controller.wgs(-1); controller.Dispose();
                }
                _controllers.Clear();
            }
        }

        private void HeartbeatThreadProc()
        {
            try
            {
                while (_stopEvent.WaitOne(5000) == false)
                {
                    try
                    {
                        lock (_syncRoot)
                        {
                            // Rechecked under the lock, since Dispose may have set the stop event
                            // while this thread waited.
                            if (_stopEvent.WaitOne(0)) { return; }
                            // remove finished jobs
                            foreach (var controller in _controllers.ToArray())
                            {
                                if (!controller.wgu().IsRunning)
                                {
                                    controller.Dispose();
                                    _controllers.Remove(controller);
                                    // Clearing the read time forces the RefreshJobList call later
                                    // in this same pass to reload the jobs from the service.
                                    InvalidateJobList();
                                }
                            }
                            // re-read database if necessary
                            RefreshJobList();
                            //Start new jobs
                            DateTime now = DateTime.UtcNow;
                            foreach (RalviRio.Common.Types.Job job in _jobs)
                            {
                                // A job that has never started uses its creation time, so the
                                // schedule is evaluated from creation up to now.
                                var lastStart = job.LastStartDateTimeUtc ?? job.CreationDateTimeUtc;
                                DateTime fromTime = lastStart;
                                // wef receives the schedule and the window from the last start to
                                // now; a returned value makes the job start in this pass, and
                                // scheduledTimes lists the times logged below.
                                DateTime? scheduledTime = gn.bnx.wef(job.JobSchedule, fromTime, now, out List<DateTime> scheduledTimes);
                                if (scheduledTime.HasValue)
                                {
                                    // check if the job was not yet removed from the scheduled job in list
                                    if (_controllers.FirstOrDefault(running => running.Job.ID == job.ID) != null)
                                    {
                                        // A job that already has a controller is skipped, so it
                                        // never runs twice at once; it is checked again on the
                                        // next tick.
                                        DebugLog.hbk(az.ctz.Get(175527), job.ID, scheduledTime.Value.ToString());
                                        continue;
                                    }
                                    if (scheduledTimes != null && scheduledTimes.Count > 0)
                                    {
                                        foreach (var time in scheduledTimes)
                                            DebugLog.hbk(az.ctz.Get(175612), job.ID, job.Name, time.ToShortDateString() + az.ctz.Get(14737) + time.ToLongTimeString());
                                    }
                                    var newController = new JobSchedulerController(job, _serviceImpl, false);
                                    try
                                    {
                                        // Scheduled starts pass true to wgq, while manual starts
                                        // in StartJob pass false.
                                        newController.wgq(true);
                                        _controllers.Add(newController);
                                        // Invalidating forces a reread on the next pass instead of
                                        // waiting up to 60 seconds.
                                        InvalidateJobList();
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugLog.hbm(az.ctz.Get(175661), ex);
                                        // A failed start is logged and the controller disposed,
                                        // and the loop goes on with the other jobs; the job is
                                        // tried again on a later tick if it is still due.
                                        if (newController != null) { newController.Dispose(); }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.hbm(az.ctz.Get(175730), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.hbm(az.ctz.Get(175803), ex);
            }
        }

        public void InvalidateJobList()
        {
            // MinValue is older than any cutoff, so the next RefreshJobList always reloads.
            _jobsReadTime = DateTime.MinValue;
        }

        private void RefreshJobList()
        {
            // A list read at 12:00:00 UTC is reused until a call after 12:01:00 or an
            // InvalidateJobList; callers hold _syncRoot, since this method takes no lock.
            if (_jobs == null || _jobsReadTime < DateTime.UtcNow.AddSeconds(-60))
            {
                _jobs = _serviceImpl.GetJobList();
                _jobsReadTime = DateTime.UtcNow;
            }
        }

        public JobStatusList GetJobStatusList()
        {
            var statusList = new JobStatusList();
            lock (_syncRoot)
            {
                foreach (var controller in _controllers)
                {
                    // Built under the lock; finished controllers still in the list are included
                    // until they are pruned.
                    statusList.Add(controller.wgu());
                }
            }
            return statusList;
        }

        public void StartJob(long jobID)
        {
            lock (_syncRoot)
            {
                // Once Dispose has set the stop event, manual starts are refused.
                if (_stopEvent.WaitOne(0))
                    throw new ObjectDisposedException(az.ctz.Get(175860));
                // IsJobRunning also removes a finished controller for this job, so a job whose
                // last run has ended can be started again.
                if (IsJobRunning(jobID))
                {
                    DebugLog.hbk(az.ctz.Get(175889), jobID);
                    throw new ServerException(SearchNotFoundReason.JobSchedulerManualStartAlreadyRunning);
                }
                RefreshJobList();
                // The lookup uses the cached list, refreshed first when it is older than 60
                // seconds or was invalidated; an unknown ID throws ServerException.
                var job = _jobs.FirstOrDefault(j => j.ID == jobID);
                if (job == null)
                    throw new ServerException(az.ctz.Get(175970));
                var controller = new JobSchedulerController(job, _serviceImpl, false);
                try
                {
                    controller.wgq(false);
                    // Unlike a scheduled start, a manual start does not invalidate the job list.
                    _controllers.Add(controller);
                }
                catch (Exception ex)
                {
                    DebugLog.hbm(az.ctz.Get(175991), ex);
                    if (controller != null) { controller.Dispose(); }
                    // Unlike the heartbeat, a manual start rethrows its failure to the caller
                    // after cleanup.
                    throw;
                }
            }
        }

        public void CancelJob(long jobID)
        {
            lock (_syncRoot)
            {
                var controller = _controllers.FirstOrDefault(c => c.Job.ID == jobID);
                if (controller != null)
                {
                    // An unknown job ID is ignored without an error.
                    controller.wgr();
                }
            }
        }

        public bool IsJobRunning(long jobID)
        {
            lock (_syncRoot)
            {
                var controller = _controllers.FirstOrDefault(c => c.Job.ID == jobID);
                if (controller != null)
                {
                    // The check doubles as cleanup: a finished controller is disposed and removed,
                    // and the job list invalidated, before false is returned.
                    if (!controller.wgu().IsRunning)
                    {
                        controller.Dispose();
                        _controllers.Remove(controller);
                        InvalidateJobList();
                        return false;
                    }
                    else
                        return true;
                }
                else
                    return false;
            }
        }

        private readonly RalviRio.ServiceProcess.RalviRioServiceImpl _serviceImpl;
        private readonly ManualResetEvent _stopEvent;
        private readonly Thread _heartbeatThread;
        private DateTime _jobsReadTime = DateTime.MinValue;
        private readonly object _syncRoot;
        private readonly List<JobSchedulerController> _controllers;
        private IEnumerable<RalviRio.Common.Types.Job> _jobs;
    }
}
