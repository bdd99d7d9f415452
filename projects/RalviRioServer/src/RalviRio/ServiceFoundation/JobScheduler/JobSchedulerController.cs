/*
 * Runs one scheduled job through a job worker inside an internal session opened in the job owner's
 * name, and records the run in the job history. RunJob opens the session, subscribes to the
 * worker's events and starts it. While the job runs, status text builds up in an in-memory UTF-8
 * buffer and progress goes into the shared job status. Worker_Completed then writes the buffered
 * output and the result into the history, marks the status finished, detaches the handlers, ends
 * the session and signals the event that WaitForJobCompleted waits on.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Interfaces.Jobs;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.Jobs;
using RalviRioBackup.Common;

namespace RalviRio.ServiceFoundation.JobScheduler
{
	public sealed class JobSchedulerController : IDisposable
	{
		/// <summary>
		/// Shared by the public calls and the worker's completion callback, so status reads and
		/// cancellation never interleave with the end-of-job update.
		/// </summary>
		private readonly object syncRoot = new object();
		private DebugLogger debugLog;
		/// <summary>
		/// Manual-reset, so once Worker_Completed sets it, it stays signaled and every later wait
		/// returns true at once.
		/// </summary>
		private ManualResetEvent jobComplete;

		private JobStatus jobStatus;
		private MSMemoryStream jobOutput;
		private StreamWriter jobOutputWriter;
		private ServiceInstance serviceInProc;
		private MSBinaryString? sessionID;
		private DateTime checkedTime;

		public JobSchedulerController(Job job, ServiceInstance serviceInProc, bool debugLogEnabled)
		{
			if (job == null)
			{
				throw new ArgumentNullException("job");
			}

			if (serviceInProc == null)
			{
				throw new ArgumentNullException("serviceInProc");
			}

			this.serviceInProc = serviceInProc;
			this.Job = job;

			if (debugLogEnabled)
			{
				debugLog = new DebugLogger();
			}

			jobOutput = new MSMemoryStream();
			jobOutputWriter = new StreamWriter(jobOutput, Encoding.UTF8);

			jobComplete = new ManualResetEvent(false);
		}

		private DateTime CheckedTime
		{
			get { return checkedTime; }
			set { checkedTime = value; }
		}

		public Job Job
		{
			get;
			private set;
		}

		public JobWorker Worker
		{
			get;
			private set;
		}

		public DateTime StartTime
		{
			get;
			private set;
		}

		public void RunJob(bool addToHistory = true)
		{
			lock (syncRoot)
			{
				StartTime = DateTime.UtcNow;

				string userName = Job.Owner;

				RemoteInfo remoteInfo = new RemoteInfo(new IPEndPoint(IPAddress.Loopback, 0));

				// Opens a session as the job owner from the loopback address with no password
				// hash; userName is passed by ref, so the call may replace it.
				sessionID = serviceInProc.RequestSessionStart(
					remoteInfo,
					ref userName,
					passwordHash: null,
					clientCulture: RalviRio.Globalization.CultureInfo.DefaultUILanguageCode,
					clientUICulture: RalviRio.Globalization.CultureInfo.DefaultUILanguageCode,
					userAgentDescription: RalviRioServiceStrings.JobWorker_UserAgentName,
					machineName: Environment.MachineName,
					authLevel: AuthenticationLevel.SignedInUser
				);

				// A refused session throws before anything is added to the history or any worker
				// is created, so nothing needs undoing here.
				if (sessionID == null)
				{
					throw new ServerAccessDeniedException();
				}

				try
				{
					if (addToHistory)
					{
						serviceInProc.AddJobToHistory(Job, StartTime);
					}

					Worker = new JobWorker(serviceInProc, sessionID.Value, Job);
					Worker.StatusTextChanged += Worker_StatusTextChanged;
					Worker.ProgressChanged += Worker_ProgressChanged;
					Worker.Notification += Worker_Notification;
					Worker.Completed += Worker_Completed;

					// All handlers are attached before StartAsync, so no early status, progress or
					// completion event is missed.
					Worker.DebugLogOutput = debugLog;

					jobStatus = new JobStatus();
					jobStatus.Job = Job;
					jobStatus.ProgressPercentage = 0;
					jobStatus.StartDateTimeUtc = StartTime;
					jobStatus.CompletedDateTimeUtc = null;
					jobStatus.IsRunning = true;
					jobStatus.IsCancellationPending = false;

					Worker.StartAsync();
				}
				catch (Exception)
				{
					try
					{
						serviceInProc.RequestSessionEnd(sessionID.Value);
					}
					catch (Exception ex)
					{
						DebugLog.Error(RalviRioServiceStrings.Scheduler_SessionEndFailed, ex);

						// Ignored
					}

					sessionID = null;
					throw;
				}
			}
		}

		public void CancelJob()
		{
			lock (syncRoot)
			{
				if (Worker != null)
				{
					Worker.CancelAsync();
					jobStatus.IsCancellationPending = Worker.CancellationPending;
				}
			}
		}

		/// <summary>
		/// Returns true once Worker_Completed has finished, and false if the timeout elapses first.
		/// </summary>
		public bool WaitForJobCompleted(int timeoutMilliseconds)
		{
			return jobComplete.WaitOne(timeoutMilliseconds);
		}

		public MSMemoryStream GetJobDebugLog()
		{
			lock (syncRoot)
			{
				if (debugLog == null)
				{
					throw new Exception("Debug log is not available for this job");
				}

				MSMemoryStream ms = new MSMemoryStream(debugLog.Length);

				try
				{
					debugLog.WriteDebugLogTo(ms);


					// Rewinds so the caller reads the log from its start; the caller owns the
					// returned stream and must dispose it.
					ms.Seek(0, SeekOrigin.Begin);

					// Returns Memory Stream to the caller to read from and it disposes it. Caller is resposible for the deletion (calling the Dispose method)
					return ms;
				}
				catch (Exception)
				{
					// On failure the partly written stream is disposed here, because the caller
					// never receives it.
					Tools.SafeDisposeAndNull(ref ms);
					throw;
				}
			}
		}

		public JobStatus GetJobStatus()
		{
			lock (syncRoot)
			{
				return jobStatus;
			}
		}

		private void Worker_Completed(object sender, JobWorkerCompletedEventArgs e)
		{
			lock (syncRoot)
			{
				DateTime jobEndTime = DateTime.UtcNow;

				// Ensure the buffer is flushed into the memory stream
				jobOutputWriter.Flush();

				//Reset position to beginning of the stream so we can read from it.
				jobOutput.Position = 0;

				// A failed history write is only logged, so the status update, handler removal,
				// session end and completion signal below still happen.
				try
				{
					// When the worker produced no API result, a fixed text is recorded instead;
					// the result type is stored as its integer value.
					serviceInProc.AddToJobHistory(Job, StartTime, jobEndTime, Worker.ApiResult ?? RalviRioServiceStrings.JobWorker_NoApiResult, new StreamReader(jobOutput).ReadToEnd(), (int)(e.Result.Type));

					Job.LastResultType = e.Result.Type;
				}
				catch (Exception ex)
				{
					DebugLog.Error(RalviRioServiceStrings.Scheduler_UpdateJobHistoryFailed, ex);

					// Ignored
				}

				jobStatus.ProgressPercentage = 100;
				jobStatus.StartDateTimeUtc = StartTime;
				jobStatus.CompletedDateTimeUtc = jobEndTime;
				jobStatus.IsRunning = false;
				jobStatus.IsCancellationPending = false;

				Worker.StatusTextChanged -= Worker_StatusTextChanged;
				Worker.ProgressChanged -= Worker_ProgressChanged;
				Worker.Notification -= Worker_Notification;
				Worker.Completed -= Worker_Completed;

				Worker.DebugLogOutput = null;

				try
				{
					if (sessionID.HasValue)
					{
						serviceInProc.RequestSessionEnd(sessionID.Value);
					}
				}
				catch (Exception ex)
				{
					DebugLog.Error(RalviRioServiceStrings.Scheduler_SessionEndFailed, ex);

					// Ignored
				}

				// Set last, so WaitForJobCompleted returns only after the status is final and the
				// session end has been attempted.
				jobComplete.Set();
			}
		}

		private void Worker_StatusTextChanged(object sender, JobWorkerStatusTextEventArgs e)
		{
			// Write information to memory stream
			jobOutputWriter.Write(e.StatusText);
		}

		private void Worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			// Overwrites the percentage with each report; Worker_Completed later forces it to 100
			// whatever the last reported value was.
			jobStatus.ProgressPercentage = e.ProgressPercentage;
		}

		private void Worker_Notification(object sender, JobWorkerNotificationEventArgs e)
		{
		}

		#region IDisposable implementation
		public void Dispose()
		{
			lock (syncRoot)
			{
				Tools.SafeDisposeAndNull(ref debugLog);
				Tools.SafeDisposeAndNull(ref jobComplete);
				Tools.SafeDisposeAndNull(ref jobOutput);
			}
		}
		#endregion IDisposable implementation
	}
}
