/*
 * Implements the management API over one archive store: most calls check the caller's rights
 * through context.Require, lease the store via GetStoreHandle for the length of a using block, and
 * delegate to the store instance, the job scheduler manager or the search manager. ApiInvoke runs
 * a named API method on a background delegate while it polls the call's status and relays
 * progress, status text, log lines and cancellation to ProgressReporter, then returns the result
 * as indented JSON. In the service provider edition, ApiInvoke and ApiHelp only expose methods
 * tagged for the cloud archive admin, and the telemetry and update settings calls are refused. A
 * cloud archive admin may only delete, run, change or cancel jobs owned by $archiveadmin.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.ServiceFoundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The strongly typed implementation of the RalviRio API.
/// </summary>
internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost
{
	/// <summary>
	/// Executes a server API method.
	/// </summary>
	/// <remarks>This method supports result progress reporting and result log streaming</remarks>
	string ISessionHost<AccessContext>.ApiInvoke(AccessContext context, Guid terminalID, string methodName, RecoveryProperties args)
	{
		// state carries the method, arguments and call context to the background delegate and
		// receives its result; the fields the delegate needs are set before BeginInvoke starts it.
		ApiInvokeState state = new ApiInvokeState();
		state.authenticator = this;

		ArgumentValidator.String(methodName, nameof(methodName));
		if (args == null)
		{
			throw new ArgumentNullException(nameof(args));
		}

		context.Require(p => p.IsArchiveAdmin);

		// Attached before the try block, so once any later step runs, the finally detaches the
		// reporter whether the call succeeds or throws.
		ProgressReporter.Attach(terminalID);

		try
		{
			state.methodInfo = _apiTypeInfo.GetMethodInfo(methodName);

			// In the service provider edition, a method without the TagVisibleForCloudArchiveAdmin
			// tag is refused as access denied, matching what ApiHelp hides.
			bool restrictedProduct = (_host.ProductType == ProductType.ServiceProviderEdition);
			if (restrictedProduct && Array.IndexOf(state.methodInfo.Tags, "TagVisibleForCloudArchiveAdmin") == -1)
			{
				throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
			}

			// Each argument value is normalized; a key whose normalized value is null is dropped
			// rather than passed on.
			NameValueCollection termArgs = new NameValueCollection();
			foreach (string key in args.Keys)
			{
				string val = StringNormalizer.Normalize(args[key]);
				if (val != null)
				{
					termArgs.Add(key, val);
				}
			}

			state.apiCallContext = new ApiCallContext(context.RemoteInfo, null, null, methodName, termArgs);

			state.result = null;
			// The session's remote info and ID are copied into state for use by the background
			// run.
			state.remoteInfoForBackgroundExec = context.RemoteInfo;
			state.sessionIDForBackgroundExec = context.Session.SessionID;

			Action execAsyncAction = state.RunInSessionAndSucceed;
			// Runs the method through a delegate's BeginInvoke; this thread only polls the call's
			// status until it finishes.
			IAsyncResult execAsyncResult = execAsyncAction.BeginInvoke(null, null);

			// Starts at -1; each later poll passes the StatusVersion returned by the previous one.
			int statusVersion = -1;
			bool waitForResult = true;
			while (waitForResult)
			{
				// Once the delegate is done this becomes false: the poll is made with a 0 ms
				// timeout and the loop exits after relaying that last status, or earlier when
				// completed is reported.
				waitForResult = !execAsyncResult.IsCompleted;

				bool completed;
				ApiCallStatus status = state.apiCallContext.GetApiCallStatus(statusVersion, waitForResult ? 500 : 0, out completed);

				ProgressReporter.SetPercentProgress(status.PercentProgress);
				ProgressReporter.SetStatusText(status.StatusText);

				// Log output may hold several lines; each one is forwarded as its own reporter
				// line.
				if (status.LogOutput != null)
				{
					StringReader sr = new StringReader(status.LogOutput);
					string logLine;

					while ((logLine = sr.ReadLine()) != null)
					{
						ProgressReporter.WriteLine(logLine);
					}
				}

				// A client cancel request is passed on to the running call; the loop keeps polling
				// until the call finishes or reports completed.
				if (ProgressReporter.IsCancellationRequested)
				{
					state.apiCallContext.CancelAsync();
				}

				statusVersion = status.StatusVersion.Value;
				if (completed)
				{
					break;
				}
			}

			// EndInvoke waits for the delegate and rethrows any exception it raised, so failures
			// of the API method surface here.
			execAsyncAction.EndInvoke(execAsyncResult);

			// A null result yields null rather than JSON text.
			if (state.result == null)
			{
				return null;
			}

			JToken jtoken;

			// A result that is already a JToken is used as is; anything else is serialized into a
			// token with a default JsonSerializer, then printed indented.
			if (state.result is JToken)
			{
				jtoken = (JToken)state.result;
			}
			else
			{
				var serializer = new JsonSerializer();
				var writer = new JTokenWriter();

				serializer.Serialize(writer, state.result);

				jtoken = writer.Token;
			}

			return jtoken.ToString(Formatting.Indented);
		}
		finally
		{
			ProgressReporter.Detach(true);
		}
	}

	/// <summary>
	/// Retrieves a list of available server API methods.
	/// </summary>
	string ISessionHost<AccessContext>.ApiHelp(AccessContext context)
	{
		context.Require(p => p.IsArchiveAdmin);

		StringBuilder sb = new StringBuilder();
		// Produces one line per visible method; e.g. a method with a non-nullable Int64 jobID and
		// a nullable Bool raw reads "Name --jobID=<Number> [--raw=true]".
		foreach (string methodName in _apiTypeInfo.GetMethodNames())
		{
			ApiMethodInfo methodInfo = _apiTypeInfo.GetMethodInfo(methodName);

			// Same edition filter as ApiInvoke, so the help lists only methods that ApiInvoke
			// would accept.
			bool restrictedProduct = (_host.ProductType == ProductType.ServiceProviderEdition);
			if (restrictedProduct && Array.IndexOf(methodInfo.Tags, "TagVisibleForCloudArchiveAdmin") == -1)
			{
				continue;
			}

			sb.Append(methodInfo.Name);
			foreach (ApiArgument arg in methodInfo.Arguments)
			{
				string type;
				switch (arg.Type)
				{
					case ApiArgumentType.Int64:
					case ApiArgumentType.UInt64:
					{
						type = "<Number>";
						break;
					}
					case ApiArgumentType.Bool:
					{
						// An argument named raw is shown as plain true, any other Bool as
						// true/false; other types print their enum name in angle brackets.
						type = (arg.Name == "raw") ? "true" : "true/false";
						break;
					}
					default:
					{
						type = $"<{arg.Type}>";
						break;
					}
				}

				sb.Append(arg.Nullable ? " [" : " ");
				sb.Append("--" + arg.Name + "=" + type);

				if (arg.Nullable)
				{
					sb.Append(']');
				}
			}
			sb.AppendLine();
		}
		return sb.ToString();
	}

	/// <summary>
	/// Enables or disables service provider access for this database.
	/// </summary>
	void ISessionHost<AccessContext>.CloudSetArchiveAdminEnabled(AccessContext context, bool value)
	{
		context.Require(p => p.IsSysAdmin);

		using (InstanceLease handle = GetStoreHandle("CloudSetArchiveAdminEnabled"))
		{
			// Enabled means a user named $archiveadmin exists; nothing changes when the requested
			// value already matches.
			bool isCurrentlyEnabled = handle.Instance.UserList(false, false).FindIndex(m => m.UserName == "$archiveadmin") != -1;
			if (value != isCurrentlyEnabled)
			{
				if (value)
				{
					// Enabling creates $archiveadmin with a generated password, all rights and
					// login privileges, and integrated authentication.
					string genPassword = PasswordGenerator.Generate("$archiveadmin");
					handle.Instance.UserAdd("$archiveadmin", genPassword, null, null, true, UserRights2.All, LoginPrivileges.All, AuthenticationType.Integrated, LicenseInfo);
				}
				else
				{
					// Disabling is refused while any profile or job is owned by $archiveadmin, so
					// the user is deleted only when it owns neither.
					if (handle.Instance.ProfileList(null, "$archiveadmin", null).Count > 0)
					{
						throw new Exception("Service provider access can't be disabled for this instance as long as archiving or export profiles are owned by the service provider's $archiveadmin user.");
					}

					if (handle.Instance.GetJobs(null).Any(x => x.Owner == "$archiveadmin"))
					{
						throw new Exception("Service provider access can't be disabled for this instance as long as jobs are owned by the service provider's $archiveadmin user.");
					}

					handle.Instance.UserDelete("$archiveadmin");
				}
			}
		}

		// Runs after the lease is released and even when nothing changed; the audit entry records
		// the requested value.
		InternalNotifyProfilesChanged();

		if (AuditEnabled(context, AuditEventType.UserSetArchiveAdminSetEnabled))
		{
			AuditSuccess(context, AuditEventType.UserSetArchiveAdminSetEnabled, "Enabled", value);
		}
	}

	/// <summary>
	/// Returns true if service provider access is enabled for this database.
	/// </summary>
	bool ISessionHost<AccessContext>.CloudGetArchiveAdminEnabled(AccessContext context)
	{
		context.Require(p => p.IsSysAdmin);

		using (InstanceLease handle = GetStoreHandle("CloudGetArchiveAdminEnabled"))
		{
			return (handle.Instance.UserList(false, false).FindIndex(m => m.UserName == "$archiveadmin") != -1);
		}
	}

	/// <summary>
	/// Returns the number of license this instance is using.
	/// </summary>
	/// <param name="context">The API session context</param>
	/// <param name="usedLicenseCount">The number of active license</param>
	/// <param name="activeUserCount">The number of active user accounts</param>
	void ISessionHost<AccessContext>.CloudGetUserLicenseCount(AccessContext context, out int usedLicenseCount, out int activeUserCount)
	{
		context.Require(p => p.IsSysAdmin || p.IsArchiveAdmin);

		UserList users;
		FolderTreeNode rootFolder;
		using (InstanceLease handle = GetStoreHandle("CloudGetUserLicenseCount"))
		{
			// Users and the root's first level of folders are read within one lease, then counted
			// after it is released.
			users = handle.Instance.UserList(false, false);
			rootFolder = handle.Instance.FolderGetChildFolders(null, null, 1, false);
		}

		HashSet<string> activeUsers = new HashSet<string>();
		foreach (UserInfo user in users)
		{
			// Users for which IsCloudSpecialUser is true are not counted.
			if (!IsCloudSpecialUser(user.UserName))
			{
				activeUsers.Add(user.UserName);
			}
		}

		HashSet<string> apiTokensInUse = new HashSet<string>();
		if (rootFolder.HasChildFolders)
		{
			foreach (FolderTreeNode folder in rootFolder.ChildFolders)
			{
				apiTokensInUse.Add(folder.Name);
			}
		}

		// Example: users alice and bob plus root folders bob and carol give activeUserCount 2 and,
		// after the union, usedLicenseCount 3; a folder named like a counted user adds nothing.
		activeUserCount = activeUsers.Count;
		activeUsers.UnionWith(apiTokensInUse);
		usedLicenseCount = activeUsers.Count;
	}

	/// <summary>
	/// Lists all valid time zones on this machine. 
	/// </summary>
	/// <param name="context">The API context.</param>
	TimeZoneList ISessionHost<AccessContext>.TimeZoneList(AccessContext context)
	{
		TimeZoneList timeZoneList = new TimeZoneList();
		// One entry per system time zone, in the order the system returns them.
		foreach (TimeZoneInfo timeZoneInfo in TimeZoneInfo.GetSystemTimeZones())
		{
			timeZoneList.Add(new ReportTimeZone(timeZoneInfo));
		}
		return timeZoneList;
	}

	/// <summary>
	/// Gets the job with the specified ID.
	/// </summary>
	Job ISessionHost<AccessContext>.JobGetInfo(AccessContext context, Int64 jobID)
	{
		context.Require(p => p.IsArchiveAdmin);

		using (InstanceLease handle = GetStoreHandle("JobGetInfo"))
		{
			Job job = handle.Instance.GetJobs(jobID).FirstOrDefault();
			// A missing job raises ResourceNotFound instead of returning null.
			if (job == null)
			{
				throw new ServerException($"Unknown Job with ID {jobID}", ApiErrorCode.ResourceNotFound);
			}
			return job;
		}
	}

	/// <summary>
	/// Deletes the job with the specified ID.
	/// </summary>
	void ISessionHost<AccessContext>.JobDelete(AccessContext context, Int64 jobID)
	{
		context.Require(p => p.IsArchiveAdmin);

		// A running job can't be deleted; this is checked before the store is leased.
		if (_jobSchedulerManager.IsRunning(jobID))
		{
			throw new ServerException(SR.JobSchedulerRunningJobCantBeDeleted);
		}

		using (InstanceLease handle = GetStoreHandle("JobDelete"))
		{
			// A cloud archive admin deleting a job that doesn't exist gets a silent return, and
			// may only delete jobs owned by $archiveadmin; other admins go straight to the store's
			// delete.
			if (((IAccessControl)context).IsCloudArchiveAdmin)
			{
				Job existingJob = handle.Instance.GetJobs(jobID).FirstOrDefault();

				if (existingJob == null)
				{
					return;
				}

				if (existingJob.Owner != "$archiveadmin")
				{
					throw new RalviRio.Common.Interfaces.ServerAccessDeniedException("Service provider administrators can only delete their own jobs.");
				}
			}

			handle.Instance.JobDelete(jobID);
			// The scheduler is notified while the lease is still held.
			_jobSchedulerManager.NotifyJobsChanged();
		}
	}

	/// <summary>
	/// Executes the job with the specified ID immediately. Any schedule defined for the job is ignored.
	/// </summary>
	void ISessionHost<AccessContext>.JobRun(AccessContext context, Int64 jobID)
	{
		context.Require(p => p.IsArchiveAdmin);

		// Only cloud archive admins get the existence and ownership check here, with an unknown
		// job reported as ResourceNotFound; for other admins the ID goes straight to the
		// scheduler.
		if (((IAccessControl)context).IsCloudArchiveAdmin)
		{
			using (InstanceLease handle = GetStoreHandle("JobRun"))
			{
				Job existingJob = handle.Instance.GetJobs(jobID).FirstOrDefault();

				if (existingJob == null)
				{
					throw new ServerException($"Unknown Job with ID {jobID}", ApiErrorCode.ResourceNotFound);
				}

				if (existingJob.Owner != "$archiveadmin")
				{
					throw new RalviRio.Common.Interfaces.ServerAccessDeniedException("Service provider administrators can only run their own jobs.");
				}
			}
		}

		// Started outside the store lease.
		_jobSchedulerManager.StartManualJob(jobID);
	}

	/// <summary>
	/// Lists the historic job results for archive and export jobs.
	/// </summary>
	/// <param name="dateRangeUtc">The date range to fetch results for.</param>
	/// <param name="jobID">An optional job id. If specified, results are restricted to the job with the specified ID.</param>
	/// <returns>A collection of job results.</returns>
	JobResultList ISessionHost<AccessContext>.JobResultList(AccessContext context, DateRange dateRangeUtc, Int64? jobID)
	{
		context.Require(p => p.IsArchiveAdmin);

		using (InstanceLease handle = GetStoreHandle("JobResultList"))
		{
			JobResultList jobs = handle.Instance.JobResultList(dateRangeUtc, jobID);
			JobStatusCollection jobsStatusList = _jobSchedulerManager.GetJobStatusList();

			// Each job the scheduler reports as running flags the first result with its job ID
			// that started at the run's start time or completed at or after it.
			if (jobsStatusList != null && jobsStatusList.Count() > 0)
			{
				IEnumerable<JobStatus> jobsCurrentlyRunning = jobsStatusList.Where(x => x.IsRunning);
				foreach (JobStatus status in jobsCurrentlyRunning)
				{
					// Example: a run started at 10:00 matches a result with StartDateTime 10:00,
					// or one with CompleteDateTime 10:05, whichever comes first in the list.
					JobResult result = jobs.FirstOrDefault(x => (x != null && status.Job != null && status.Job.ID == x.JobID) && (x.StartDateTime == status.StartDateTimeUtc || x.CompleteDateTime >= status.StartDateTimeUtc));
					if (result != null)
					{
						result.IsRunning = true;
					}
				}
			}

			return jobs;
		}
	}

	/// <summary>
	/// Returns the status of all the jobs.
	/// </summary>
	JobStatusCollection ISessionHost<AccessContext>.JobStatusList(AccessContext context)
	{
		context.Require(p => p.IsArchiveAdmin);

		DateTime currentTimeUtc = DateTime.UtcNow;
		JobStatusCollection jobStatusList = new JobStatusCollection();
		// Live scheduler statuses are fetched before the store is leased; each stored job uses its
		// scheduler status when one exists, otherwise a not-running status built from its last
		// start and completion times.
		JobStatusCollection jobStatusHandleResults = _jobSchedulerManager.GetJobStatusList();

		using (InstanceLease handle = GetStoreHandle("JobStatusList"))
		{
			foreach (Job job in handle.Instance.GetJobs(null))
			{
				JobStatus matchedJobStatus = jobStatusHandleResults.FirstOrDefault(x => x.Job != null && x.Job.ID == job.ID);
				if (matchedJobStatus != null)
				{
					jobStatusList.Add(matchedJobStatus);
					continue;
				}

				JobStatus status = new JobStatus();
				status.Job = job;
				status.ProgressPercentage = 0;
				status.StartDateTimeUtc = job.LastStartDateTimeUtc;
				status.CompletedDateTimeUtc = job.LastCompleteDateTimeUtc;
				status.IsRunning = false;

				jobStatusList.Add(status);
			}
		}

		// Every listed job's next start is computed against the same currentTimeUtc taken on
		// entry, so all jobs are judged at one instant.
		foreach (JobStatus jobStatus in jobStatusList)
		{
			jobStatus.Job.NextStartDateTimeUtc = ScheduleCalculator.NextScheduledTimeUtc(jobStatus.Job.JobSchedule, currentTimeUtc);
		}

		return jobStatusList;
	}

	/// <summary>
	/// Adds or updates the specified job definition.
	/// </summary>
	Job ISessionHost<AccessContext>.JobAddOrUpdate(AccessContext context, Job job)
	{
		context.Require(p => p.IsArchiveAdmin);

		using (InstanceLease handle = GetStoreHandle("JobAddOrUpdate"))
		{
			// A cloud archive admin must set the owner to $archiveadmin and, for an ID above 0
			// that exists, may only update a job already owned by $archiveadmin; an ID of 0 or
			// less skips the lookup.
			if (((IAccessControl)context).IsCloudArchiveAdmin)
			{
				if (job.Owner != "$archiveadmin")
				{
					throw new RalviRio.Common.Interfaces.ServerAccessDeniedException("The job owner has to be set to $archiveadmin.");
				}

				if (job.ID > 0)
				{
					Job existingJob = handle.Instance.GetJobs(job.ID).FirstOrDefault();
					if (existingJob != null && existingJob.Owner != "$archiveadmin")
					{
						throw new RalviRio.Common.Interfaces.ServerAccessDeniedException("Service provider administrators can only modify their own jobs.");
					}
				}
			}

			Job result = handle.Instance.JobAddOrUpdate(job);
			// The scheduler is notified after every add or update; the job returned by the store
			// is what the caller gets.
			_jobSchedulerManager.NotifyJobsChanged();

			return result;
		}
	}

	/// <summary>
	/// Sends an asynchronous cancellation signal to the job with the specified ID.
	/// </summary>
	void ISessionHost<AccessContext>.JobCancelAsync(AccessContext context, Int64 jobID)
	{
		context.Require(p => p.IsArchiveAdmin);

		using (InstanceLease handle = GetStoreHandle("JobCancelAsync"))
		{
			// Same ownership rule as JobDelete, including the silent return for an unknown job;
			// the scheduler cancel runs after the lease is released.
			if (((IAccessControl)context).IsCloudArchiveAdmin)
			{
				Job existingJob = handle.Instance.GetJobs(jobID).FirstOrDefault();

				if (existingJob == null)
				{
					return;
				}

				if (existingJob.Owner != "$archiveadmin")
				{
					throw new RalviRio.Common.Interfaces.ServerAccessDeniedException("Service provider administrators can only stop their own jobs.");
				}
			}
		}

		_jobSchedulerManager.CancelAsync(jobID);
	}

	/// <summary>
	/// Fetches a list of configured jobs.
	/// </summary>
	IEnumerable<Job> ServiceHost.JobList()
	{
		using (InstanceLease handle = GetStoreHandle("JobList"))
		{
			return handle.Instance.GetJobs(null);
		}
	}

	/// <summary>
	/// Creates a log entry for a job invokation starting at the specified time.
	/// </summary>
	void ServiceHost.JobLogStarted(Job job, DateTime startTime)
	{
		using (InstanceLease handle = GetStoreHandle("JobLogStarted"))
		{
			handle.Instance.JobStarted(job, startTime);
		}
	}

	/// <summary>
	/// Appends log entries to a job entry.
	/// </summary>
	void ServiceHost.JobLogCompleted(Job job, DateTime startTime, DateTime completeTime, string report, string terminal, int result)
	{
		// When both report and terminal output are empty or whitespace, a standard no-output
		// message is stored as the report.
		if (string.IsNullOrWhiteSpace(report) && string.IsNullOrWhiteSpace(terminal))
		{
			report = SR.APINoOutputMsg;
		}

		using (InstanceLease handle = GetStoreHandle("JobLogCompleted"))
		{
			handle.Instance.JobLogCompleted(job, startTime, completeTime, report, terminal, result);
		}
	}

	/// <summary>
	/// Downloads a stored job report.
	/// </summary>
	/// <param name="context">The API context.</param>
	/// <param name="jobResultID">The job result ID.</param>
	string ISessionHost<AccessContext>.JobResultDownload(AccessContext context, long jobResultID)
	{
		context.Require(p => p.IsArchiveAdmin);

		using (InstanceLease handle = GetStoreHandle("JobResultDownload"))
		{
			return handle.Instance.JobResultDownload(jobResultID);
		}
	}

	/// <summary>
	/// Starts an asynchronous message search.
	/// </summary>
	AsyncSearchStatus ISessionHost<AccessContext>.MessageSearchAsyncRun(AccessContext context, MessageSearchCriteria criteria, string sortCriteria, int? waitForResult)
	{
		// Sort criteria are checked before the rights check: null gives ArgumentNullException, an
		// invalid string ArgumentOutOfRangeException.
		if (sortCriteria == null)
		{
			throw new ArgumentNullException(nameof(sortCriteria));
		}

		if (!SortCriteriaValidator.IsValid(sortCriteria))
		{
			throw new ArgumentOutOfRangeException(nameof(sortCriteria));
		}

		context.Require(p => p.HasArchiveAccess);

		// Searches are started under the session's user name and the current thread's UI culture;
		// the status, result and cache calls below pass the same user name with each search or
		// cache ID.
		string userName = context.Session.UserName;
		string cultureName = Thread.CurrentThread.CurrentUICulture.Name;

		return _searchManager.StartSearch(userName, cultureName, criteria, sortCriteria, waitForResult);
	}

	/// <summary>
	/// Retrieves the status of an asynchronous search.
	/// </summary>
	AsyncSearchStatus ISessionHost<AccessContext>.MessageSearchAsyncGetStatus(AccessContext context, string searchID, int? waitForResult)
	{
		// searchID has to pass the Guid check, which here runs before the rights check.
		ArgumentValidator.Guid(searchID, nameof(searchID));

		context.Require(p => p.HasArchiveAccess);

		string userName = context.Session.UserName;

		return _searchManager.GetSearchStatus(userName, searchID, waitForResult);
	}

	/// <summary>
	/// Cancels an asynchronous message search.
	/// </summary>
	void ISessionHost<AccessContext>.MessageSearchAsyncCancelAsync(AccessContext context, string searchID)
	{
		ArgumentValidator.Guid(searchID, nameof(searchID));

		context.Require(p => p.HasArchiveAccess);

		string userName = context.Session.UserName;

		_searchManager.CancelSearch(userName, searchID);
	}

	/// <summary>
	/// Retrieves messages from an asynchronous search.
	/// </summary>
	SearchResult2 ISessionHost<AccessContext>.MessageSearchAsyncResultGetItems(AccessContext context, string cacheID, int? messageIndexStart, int? messageCount, string sortCriteria)
	{
		ArgumentValidator.Guid(cacheID, nameof(cacheID));

		if (sortCriteria == null)
		{
			throw new ArgumentNullException(nameof(sortCriteria));
		}

		if (!SortCriteriaValidator.IsValid(sortCriteria))
		{
			throw new ArgumentOutOfRangeException(nameof(sortCriteria));
		}

		context.Require(p => p.HasArchiveAccess);

		string userName = context.Session.UserName;

		return _searchManager.GetMessagesFromResultCache(userName, cacheID, messageIndexStart, messageCount, sortCriteria);
	}

	/// <summary>
	/// Searches a specific message from an asynchronous search.
	/// </summary>
	SearchResult2 ISessionHost<AccessContext>.MessageSearchAsyncResultFindItem(AccessContext context, string cacheID, int gid, long mid, string sortCriteria)
	{
		ArgumentValidator.Guid(cacheID, nameof(cacheID));

		if (sortCriteria == null)
		{
			throw new ArgumentNullException(nameof(sortCriteria));
		}

		if (!SortCriteriaValidator.IsValid(sortCriteria))
		{
			throw new ArgumentOutOfRangeException(nameof(sortCriteria));
		}

		context.Require(p => p.HasArchiveAccess);

		string userName = context.Session.UserName;

		return _searchManager.FindMessageInResultCache(userName, cacheID, gid, mid, sortCriteria);
	}

	/// <summary>
	/// Keeps a search's result cache alive.
	/// </summary>
	bool ISessionHost<AccessContext>.MessageSearchAsyncResultKeepAlive(AccessContext context, string cacheID)
	{
		// Here the rights check comes before the cacheID check.
		context.Require(p => p.HasArchiveAccess);

		ArgumentValidator.Guid(cacheID, nameof(cacheID));

		string userName = context.Session.UserName;

		return _searchManager.KeepAliveResultCacheEntry(userName, cacheID);
	}

	/// <summary>
	/// Releases a search's result cache.
	/// </summary>
	bool ISessionHost<AccessContext>.MessageSearchAsyncResultFree(AccessContext context, string cacheID)
	{
		context.Require(p => p.HasArchiveAccess);

		ArgumentValidator.Guid(cacheID, nameof(cacheID));

		string userName = context.Session.UserName;

		return _searchManager.DeleteResultCacheEntry(userName, cacheID);
	}

	/// <summary>
	/// Removes messages from an asynchronous search's result cache.
	/// </summary>
	bool ISessionHost<AccessContext>.MessageSearchAsyncResultRemoveItems(AccessContext context, string cacheID, MessageIdentifier[] messageList)
	{
		context.Require(p => p.HasArchiveAccess);

		ArgumentValidator.Guid(cacheID, nameof(cacheID));

		if (messageList == null)
		{
			throw new ArgumentNullException(nameof(messageList));
		}

		// An empty message list is rejected as out of range.
		if (messageList.Length == 0)
		{
			throw new ArgumentOutOfRangeException(nameof(messageList));
		}

		string userName = context.Session.UserName;

		return _searchManager.RemoveMessagesFromResultCacheEntry(userName, cacheID, messageList);
	}

	/// <summary>
	/// Retrieves the RalviRio Server's telemetry data. Only allowed for non-Cloud edition instances.
	/// </summary>
	string ISessionHost<AccessContext>.TelemetryGenerateCurrentJSON(AccessContext context)
	{
		// The edition is checked before the caller's rights, so in the service provider edition
		// even a system admin is refused; the following settings calls use the same order.
		if (_host.ProductType == ProductType.ServiceProviderEdition)
		{
			throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
		}

		context.Require(p => p.IsSysAdmin);

		using (InstanceLease handle = GetStoreHandle("TelemetryGenerateCurrentJSON"))
		{
			return handle.Instance.TelemetryGenerateCurrentJSON();
		}
	}

	/// <summary>
	/// Gets a value indicating whether telemetry data is being reported or not. Only allowed for non-Cloud edition instances.
	/// </summary>
	bool ISessionHost<AccessContext>.TelemetryGetEnabled(AccessContext context)
	{
		if (_host.ProductType == ProductType.ServiceProviderEdition)
		{
			throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
		}

		context.Require(p => p.IsSysAdmin);

		using (InstanceLease handle = GetStoreHandle("TelemetryGetEnabled"))
		{
			return handle.Instance.TelemetryGetEnabled();
		}
	}

	/// <summary>
	/// Sets whether telemetry data should be submitted or not. Only allowed for non-Cloud edition instances.
	/// </summary>
	void ISessionHost<AccessContext>.TelemetrySetEnabled(AccessContext context, bool value)
	{
		if (_host.ProductType == ProductType.ServiceProviderEdition)
		{
			throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
		}

		context.Require(p => p.IsSysAdmin);

		using (InstanceLease handle = GetStoreHandle("TelemetrySetEnabled"))
		{
			handle.Instance.TelemetrySetEnabled(value);
		}
	}

	/// <summary>
	/// Gets a value indicating whether periodic checking for license updates and downloading is enabled or not. Only allowed for non-Cloud edition instances.
	/// </summary>
	bool ISessionHost<AccessContext>.LicenseUpdateCheckGetEnabled(AccessContext context)
	{
		if (_host.ProductType == ProductType.ServiceProviderEdition)
		{
			throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
		}

		context.Require(p => p.IsSysAdmin);

		using (InstanceLease handle = GetStoreHandle("LicenseUpdateCheckGetEnabled"))
		{
			// License and update check flags are read and written directly on the store's settings
			// objects while the lease is held.
			return handle.Instance.LicenseUpdateCheckSettings.Enabled;
		}
	}

	/// <summary>
	/// Sets whether to regularly check for license updates and downloading them. Only allowed for non-Cloud edition instances. 
	/// </summary>
	void ISessionHost<AccessContext>.LicenseUpdateCheckSetEnabled(AccessContext context, bool value)
	{
		if (_host.ProductType == ProductType.ServiceProviderEdition)
		{
			throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
		}

		context.Require(p => p.IsSysAdmin);

		using (InstanceLease handle = GetStoreHandle("LicenseUpdateCheckSetEnabled"))
		{
			handle.Instance.LicenseUpdateCheckSettings.Enabled = value;
		}
	}

	/// <summary>
	/// Gets a value indicating whether periodic checking for software updates and downloading is enabled or not. Only allowed for non-Cloud edition instances.
	/// </summary>
	bool? ISessionHost<AccessContext>.UpdateCheckGetEnabled(AccessContext context)
	{
		if (_host.ProductType == ProductType.ServiceProviderEdition)
		{
			throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
		}

		context.Require(p => p.IsSysAdmin);

		using (InstanceLease handle = GetStoreHandle("UpdateCheckGetEnabled"))
		{
			return handle.Instance.UpdateCheckSettings.Enabled;
		}
	}

	/// <summary>
	/// Sets whether to regularly check for software updates and downloading them. Only allowed for non-Cloud edition instances. 
	/// </summary>
	void ISessionHost<AccessContext>.UpdateCheckSetEnabled(AccessContext context, bool value)
	{
		if (_host.ProductType == ProductType.ServiceProviderEdition)
		{
			throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();
		}

		context.Require(p => p.IsSysAdmin);

		using (InstanceLease handle = GetStoreHandle("UpdateCheckSetEnabled"))
		{
			handle.Instance.UpdateCheckSettings.Enabled = value;
		}
	}

	/// <summary>
	/// Generates and submits a status report to the specified recipient(s).
	/// </summary>
	void ISessionHost<AccessContext>.StatusReportSend(AccessContext context, DateRangeType? dateRange, string[] recipients, ReportTimeZone timeZone)
	{
		// Only date range types listed in DateRangeTypes.ValuesForStatusReports are accepted; a
		// null value is refused the same way.
		if (dateRange == null || CollectionUtil.IndexOf(DateRangeTypes.ValuesForStatusReports, dateRange.Value) == -1)
		{
			throw new ArgumentOutOfRangeException(nameof(dateRange), SR.StatusReportErrorInvalidTimespan);
		}

		// A null or empty recipient list is reported as ArgumentNullException.
		if (recipients == null || recipients.Length == 0)
		{
			throw new ArgumentNullException(nameof(recipients), SR.StatusReportErrorNoRecipientsProvided);
		}

		// Addresses are lower-cased and de-duplicated before validation, so two entries differing
		// only in case receive one mail.
		recipients = recipients.Select(r => r.ToLowerInvariant()).Distinct().ToArray();

		if (recipients.Any(item => !EmailValidator.IsEmailAddress(item)))
		{
			throw new ArgumentOutOfRangeException(nameof(recipients), SR.StatusReportErrorInvalidEmailAddresses);
		}

		using (InstanceLease handle = GetStoreHandle("StatusReportSend"))
		{
			// SMTP server and sender come from the store properties; a missing value or an invalid
			// sender address stops the report before anything is built.
			string smtpHost = handle.Instance.Properties["smtp.default.server"];
			string mailFrom = handle.Instance.Properties["smtp.default.fromEmailAddress"];

			if (String.IsNullOrEmpty(smtpHost) || String.IsNullOrEmpty(mailFrom) || !EmailValidator.IsEmailAddress(mailFrom))
			{
				throw new ApplicationException(SR.StatusReportErrorSmtpSettingsIncomplete);
			}

			TimeZoneInfo selectedTimeZoneInfo = timeZone.ToTimeZoneInfo();

			// The report period is evaluated in the chosen time zone and yields UTC bounds used
			// for both result queries.
			DateRange dateRangeForQueryUtc = new DateRange(dateRange.Value).Eval(selectedTimeZoneInfo);

			// Dashboard and license data are fetched through this class's own API methods, so
			// their permission checks apply to the caller as well.
			DashboardInfo dashboardInfo = ((ISessionHost<AccessContext>)this).DashboardGetInfo(context, default(DateTime));

			LicenseInfo licenseData = new LicenseInfo();
			licenseData.FromString(((ISessionHost<AccessContext>)this).LicenseGetInfo(context, out _));

			int? m365LicenseCount = null;

			// Only the service provider edition adds the used license count from
			// CloudGetUserLicenseCount.
			if (_host.ProductType == ProductType.ServiceProviderEdition)
			{
				((ISessionHost<AccessContext>)this).CloudGetUserLicenseCount(context, out int usedLicenseCount, out _);
				m365LicenseCount = usedLicenseCount;
			}

			// Convert the start date into the selected time zone.
			DateTime fromDateInMailboxTimeZone = TimeZoneInfo.ConvertTimeFromUtc(dateRangeForQueryUtc.FromIncluding, selectedTimeZoneInfo);

			// ToExcluding minus one day gives the last included day; a range whose exclusive end
			// is day N+1 ends the report on day N.
			DateTime toDateForReport = dateRangeForQueryUtc.ToExcluding.AddDays(-1); // to including
			// If that day still lies ahead, today's UTC date is used instead.
			if (DateTime.UtcNow < toDateForReport)
			{
				toDateForReport = DateTime.UtcNow;
				toDateForReport = toDateForReport.Date;
			}

			toDateForReport = TimeZoneInfo.ConvertTimeFromUtc(toDateForReport, selectedTimeZoneInfo);

			// A one-day scope prints a single date; otherwise the from date, the localized "to"
			// word and the end date.
			string reportScopeText = fromDateInMailboxTimeZone.ToShortDateString() + (fromDateInMailboxTimeZone == toDateForReport ? "" : " " + DateRange.GetToText() + " " + toDateForReport.ToShortDateString());

			WorkerResultList importResults = handle.Instance.WorkerResultList(dateRangeForQueryUtc, null, null);
			JobResultList jobResults = handle.Instance.JobResultList(dateRangeForQueryUtc, null);

			StatusReportBuilder statusReport = new StatusReportBuilder();
			statusReport.CreateReport(reportScopeText, dashboardInfo, licenseData, importResults, jobResults, selectedTimeZoneInfo, m365LicenseCount);

			// The same built report is sent once to each recipient, all within the store lease.
			foreach (string recipient in recipients)
			{
				statusReport.Send(handle, recipient);
			}
		}
	}

	/// <summary>
	/// Retrieves the retention policies from the configuration.
	/// </summary>
	RetentionPolicies ISessionHost<AccessContext>.RetentionPoliciesGet(AccessContext context)
	{
		// Archive admins other than cloud archive admins only; the value comes from the compliance
		// config cache, loaded first if needed.
		context.Require(p => (p.IsArchiveAdmin && !p.IsCloudArchiveAdmin));

		ComplianceConfigCacheNeeded();

		return _complianceConfigCache.RetentionPolicies;
	}

	/// <summary>
	/// Updates the retention policies in the configuration.
	/// </summary>
	void ISessionHost<AccessContext>.RetentionPoliciesSet(AccessContext context, RetentionPolicies retentionPolicies)
	{
		context.Require(p => (p.IsArchiveAdmin && !p.IsCloudArchiveAdmin));

		// Policies are validated and their order reset before anything is written.
		retentionPolicies.Validate();
		retentionPolicies.ResetOrder();

		string valueOld;

		using (InstanceLease handle = GetStoreHandle("RetentionPoliciesSet"))
		{
			// The old value is read and the new one written under retentionPolicyLock, so two
			// updates through this method can't interleave between that read and write.
			lock (retentionPolicyLock)
			{
				valueOld = JsonConvert.SerializeObject(handle.Instance.RetentionPoliciesRead());
				handle.Instance.RetentionPoliciesWrite(retentionPolicies);
			}

			if (AuditEnabled(context, AuditEventType.RetentionPoliciesUpdate))
			{
				// A null stored value serializes to "null" and is audited as "(empty)".
				AuditSuccess(context, AuditEventType.RetentionPoliciesUpdate, "Key", "compliance.RetentionPolicies", "ValueOld", valueOld == "null" ? "(empty)" : valueOld, "ValueNew", JsonConvert.SerializeObject(retentionPolicies));
			}

			// The cache is refreshed after the write and audit, still inside the lease.
			UpdateComplianceConfigCache();
		}
	}
}
