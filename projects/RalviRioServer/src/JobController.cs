/*
 * Runs one scheduled job in process and tracks it until it ends. Start logs in a session for the
 * job's owner, builds the worker, hooks its events and starts it. While the worker runs, its
 * status text collects in a memory stream and its progress goes into the status object. When the
 * worker completes, the handler writes the job log with that text, marks the status finished,
 * unhooks the events, logs the session out and signals the event that WaitForCompletion waits on.
 * Start, CancelAsync, DownloadDebugLog, GetStatus, Dispose and the completion handler share one
 * lock.
 */
using RalviRio;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

internal sealed class JobController: IDisposable
{
	/// <summary>
	/// Null unless the controller was built with debug logging on; the worker writes into it while
	/// running, and DownloadDebugLog copies it.
	/// </summary>
	private DebugLogBuffer _debugLogOutput;
	private ManualResetEvent _evtCompleted;
	private JobStatus _status;
	/// <summary>
	/// Collects the worker's status text through _terminalWriter; WorkerCompleted reads it back
	/// whole for the job log.
	/// </summary>
	private MSMemoryStream _terminalOutput;
	private StreamWriter _terminalWriter;
	private ServiceHost _serviceInProc;
	/// <summary>
	/// Set by Start while the session is open; Start clears it again when setup after login fails.
	/// </summary>
	private MSBinaryString? _sessionID;
	private object _syncObj = new object();
	private DateTime CheckedTime { get; set; }

	public Job Job
	{
		get; private set;
	}

	public ApiJobWorker Worker
	{
		get; private set;
	}

	public DateTime StartTime
	{
		get; private set;
	}

	#region Constructors
	/// <summary>
	/// Throws ArgumentNullException for a null job or service host; the debug log buffer exists
	/// only when debugLogEnabled is true.
	/// </summary>
	public JobController(Job job, ServiceHost serviceInProc, bool debugLogEnabled)
	{
		if (job == null)
			throw new ArgumentNullException(nameof(job));

		if (serviceInProc == null)
			throw new ArgumentNullException(nameof(serviceInProc));

		_serviceInProc = serviceInProc;
		Job = job;

		if (debugLogEnabled)
			_debugLogOutput = new DebugLogBuffer();

		_terminalOutput = new MSMemoryStream();
		_terminalWriter = new StreamWriter(_terminalOutput, Encoding.UTF8);

		// Starts unsignaled and is set only by WorkerCompleted; as a manual-reset event it stays
		// set, so later waits return at once.
		_evtCompleted = new ManualResetEvent(false);
	}
	#endregion Constructors

	public void Start(bool logStart = true)
	{
		lock (_syncObj)
		{
			StartTime = DateTime.UtcNow;
			var username = Job.Owner;
			// A loopback endpoint with port 0 stands for the in-process caller in the session
			// login.
			var connection = new RemoteClientInfo(new IPEndPoint(IPAddress.Loopback, 0));

			// Logs in as the job's owner with the flags for external authentication, no expiry, no
			// login audit and no user-agent check; a null session means the login was refused.
			_sessionID = _serviceInProc.SessionLogin(connection, ref username, null, CultureSetup.DefaultUILanguageCode, CultureSetup.DefaultUILanguageCode,
				ClientType.JobScheduler, Environment.MachineName,
				LoginFlags.ExternalAuthentication | LoginFlags.DontExpire | LoginFlags.DontAuditLogin | LoginFlags.DontValidateUserAgent,
				null, out bool _, out string _);

			if (_sessionID == null)
			{
				throw new ServerAccessDeniedException();
			}

			// If anything from here on throws, the catch logs the session out and clears
			// _sessionID before rethrowing, so a failed start leaves no open session.
			try
			{
				// Pass logStart as false to skip the start entry in the job log.
				if (logStart)
				{
					_serviceInProc.JobLogStarted(Job, StartTime);
				}

				// The handlers are attached before Worker.Start so no event from the run is
				// missed, and _status is set before Start so WorkerProgressChanged has a status to
				// update.
				Worker = new ApiJobWorker(_serviceInProc, _sessionID.Value, Job);
				Worker.StatusTextChanged += WorkerStatusTextChanged;
				Worker.ProgressChanged += WorkerProgressChanged;
				Worker.Notification += WorkerNotification;
				Worker.Completed += WorkerCompleted;
				Worker.DebugLogOutput = _debugLogOutput;

				_status = new JobStatus
				{
					Job = Job,
					ProgressPercentage = 0,
					StartDateTimeUtc = StartTime,
					CompletedDateTimeUtc = null,
					IsRunning = true,
					IsCancellationPending = false
				};

				Worker.Start();
			}
			catch
			{
				MSBinaryString sessionID = _sessionID.Value;
				_sessionID = null;
				_serviceInProc.SessionLogoutUnchecked(sessionID);
				throw;
			}
		}
	}

	/// <summary>
	/// Does nothing before Start has created a worker; otherwise it requests cancellation and
	/// copies the worker's pending flag into the status.
	/// </summary>
	public void CancelAsync()
	{
		lock (_syncObj)
		{
			if (Worker != null)
			{
				Worker.CancelAsync();
				_status.IsCancellationPending = Worker.CancellationPending;
			}
		}
	}

	/// <summary>
	/// Returns true once the job has completed, false when the timeout passes first; the usual
	/// WaitOne meaning applies, so -1 waits without limit.
	/// </summary>
	public bool WaitForCompletion(int millisecondsTimeout)
	{
		return _evtCompleted.WaitOne(millisecondsTimeout);
	}

	/// <summary>
	/// Erstellt eine temporäre Kopie des aktuellen Debug-Logs.
	/// </summary>
	public MSMemoryStream DownloadDebugLog()
	{
		lock (_syncObj)
		{
			if (_debugLogOutput == null)
			{
				throw new Exception("Debug log is not available for this server worker.");
			}

			// The copy is presized to the buffer's length and rewound, and the caller owns and
			// disposes it; if copying fails, the partial copy is disposed and the exception
			// rethrown.
			MSMemoryStream result = new MSMemoryStream(_debugLogOutput.Length);
			try
			{
				_debugLogOutput.CopyTo(result);
				result.Seek(0, SeekOrigin.Begin);
				return result;
			}
			catch
			{
				DisposeHelper.DisposeAndNull(ref result);
				throw;
			}
		}
	}

	public JobStatus GetStatus()
	{
		lock (_syncObj)
		{
			return _status;
		}
	}
	#region Private Methods

	/// <summary>
	/// Runs on the worker's Completed event. Failures of the job log and of the logout are only
	/// logged, so the status update, the unhooking and the final Set still happen.
	/// </summary>
	private void WorkerCompleted(object sender, CompletedEventArgs e)
	{
		lock (_syncObj)
		{
			var completedTime = DateTime.UtcNow;

			// Flush pushes text still buffered in the writer into the stream, and the rewind makes
			// ReadToEnd return all of it.
			_terminalWriter.Flush();
			_terminalOutput.Position = 0;
			try
			{
				// A null API result is logged as an empty string, and the result type is passed as
				// its integer value.
				_serviceInProc.JobLogCompleted(Job, StartTime, completedTime, Worker.ApiResult ?? "", new StreamReader(_terminalOutput).ReadToEnd(), (int)e.Result.Type);
				Job.LastResultType = e.Result.Type;
			}
			catch (Exception ex)
			{
				Logger.Exception("JobSchedulerController:WorkerCompleted:JobLogCompleted", ex);
			}

			_status.ProgressPercentage = 100;
			_status.StartDateTimeUtc = StartTime;
			_status.CompletedDateTimeUtc = completedTime;
			_status.IsRunning = false;
			_status.IsCancellationPending = false;

			Worker.StatusTextChanged -= WorkerStatusTextChanged;
			Worker.ProgressChanged -= WorkerProgressChanged;
			Worker.Notification -= WorkerNotification;
			Worker.Completed -= WorkerCompleted;
			Worker.DebugLogOutput = null;

			try
			{
				if (_sessionID != null)
				{
					_serviceInProc.SessionLogoutUnchecked(_sessionID.Value);
				}
			}
			catch (Exception ex)
			{
				Logger.Exception("JobSchedulerController:WorkerCompleted:SessionLogout", ex);
			}
			// Set last, under the lock, so a thread woken by WaitForCompletion sees the finished
			// status.
			_evtCompleted.Set();
		}
	}

	/// <summary>
	/// Runs without the lock; the text accumulates until WorkerCompleted reads it.
	/// </summary>
	private void WorkerStatusTextChanged(object sender, StatusTextEventArgs e)
	{
		_terminalWriter.Write(e.StatusText);
	}

	private void WorkerProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
	{
		_status.ProgressPercentage = e.ProgressPercentage;
	}

	private void WorkerNotification(object sender, NotificationEventArgs e)
	{
	}
	#endregion Private Methods	

	#region IDisposable Members
	/// <summary>
	/// Releases the debug log buffer, the completion event and the terminal stream, and sets their
	/// fields to null.
	/// </summary>
	public void Dispose()
	{
		lock (_syncObj)
		{
			DisposeHelper.DisposeAndNull(ref _debugLogOutput);
			DisposeHelper.DisposeAndNull(ref _evtCompleted);
			DisposeHelper.DisposeAndNull(ref _terminalOutput);
		}
	}
	#endregion
}
