/*
 * Runs the manager's periodic upkeep, its maintenance and audit-log operations, and the storage of
 * scheduled jobs and their results. The heartbeat methods send telemetry at most once a week,
 * decide whether to create a new archive file group, and prune old worker and job results. The
 * Store* methods compact, recover or repair databases, and the audit-log methods hand calls on to
 * _auditLogProvider. The job methods read and write the JOB and JOBRESULT tables. Every database
 * step runs inside _xlock: calls that change data pass true as the first Acquire argument and
 * reads pass false. InitTelemetry has to run before HeartbeatMaybeSendTelemetry, because the
 * latter reads telemetrySettings without a null check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;

internal sealed partial class ArchiveFileGroupManager : IDisposable, IInstanceInfo
{
	PropertyBag IInstanceInfo.Properties => _props;

	public StoreProperties Properties => _props;

	KeyManager IInstanceInfo.KeyManagement => keyManagement;

	/// <summary>
	/// Builds the telemetry collector and its settings lazily, under lockInitTelemetry, so
	/// concurrent or repeated calls create each of them at most once. Service-provider edition
	/// collects no telemetry, and in that edition both fields stay null.
	/// </summary>
	private void InitTelemetry()
	{
		if (RalviRio.Common.Types.ProductType.ServiceProviderEdition == ProductInfo.ProductType)
			return;

		lock (lockInitTelemetry)
		{
			if (telemetry == null)
			{
				telemetry = new TelemetryCollector(new Dictionary<string, ITelemetryProvider>
				{
					{ "system", new HostTelemetry(this) },
					{ "os", new OperatingSystemTelemetry() },
					{ "ralvirio", new ProductTelemetry(this) },
					{ "profiles", new ProfileTelemetry(this) },
					{ "searchindex", new AttachmentTelemetry(this) },
					{ "storage", new StorageTelemetry(this) }
				});

				// Standard edition registers six more providers on top of the six base ones.
				if (RalviRio.Common.Types.ProductType.StandardEdition == ProductInfo.ProductType)
				{
					telemetry.Register(new Dictionary<string, ITelemetryProvider>
					{
						{ "serverconfig", new ServerFeatureTelemetry() },
						{ "users", new UserStatisticsTelemetry(this) },
						{ "directory services", new LdapTelemetry(this) },
						{ "compliance", new RetentionPolicyTelemetry(this) },
						{ "jobs", new JobTelemetry(this) },
						{ "smtp", new SmtpTelemetry(this) }
					});
				}
			}

			// The settings are checked apart from the collector, so whichever of the two is still
			// null gets created.
			if (telemetrySettings == null)
			{
				telemetrySettings = new TelemetrySettings(Properties);
			}
		}
	}

	/// <summary>
	/// Sends telemetry when the settings version is 5 and at least seven days have passed since
	/// LastRun. For example, a LastRun of six days and 23 hours ago returns early, and one of seven
	/// days ago gathers and sends.
	/// </summary>
	private void HeartbeatMaybeSendTelemetry()
	{
		if (RalviRio.Common.Types.ProductType.ServiceProviderEdition == ProductInfo.ProductType)
			return;

		if (telemetrySettings.Version != 5)
			return;

		if (DateTime.UtcNow - telemetrySettings.LastRun < TimeSpan.FromDays(7))
			return;

		try
		{
			Logger.Info("Gathering telemetry ...");

			var utcNow = DateTime.UtcNow;

			// LastRun is assigned before gathering, so an exception in Gather or SendToServer does
			// not make the next heartbeat retry straight away.
			telemetrySettings.LastRun = utcNow;
			telemetry.Gather(utcNow);
			telemetry.SendToServer();

			var logDir = telemetrySettings.LogDirectory;

			// A local copy of the report is written only when a log directory is configured and
			// exists. An existing file with the same name is left untouched.
			if (!string.IsNullOrEmpty(logDir) && Directory.Exists(logDir))
			{
				Logger.Info($"Saving telemetry report in {logDir} ...");

				var fn = Path.Combine(logDir, DateTimeSerializer.SerializeDateISO(utcNow) + ".json");

				if (!File.Exists(fn))
				{
					telemetry.Save(fn);
				}
			}
		}
		catch (Exception e)
		{
			// Errors are logged and swallowed, so a failing telemetry run does not stop the rest
			// of the heartbeat.
			Logger.ExceptionInContext("RalviRio_", e);
		}
	}

	/// <summary>
	/// Decides under a shared lock whether a new file group is due, then takes the exclusive lock
	/// to create and attach it. If either lock cannot be acquired, the method returns quietly and
	/// the next heartbeat tries again. A failed creation sets the status to "failed", and that
	/// stops every later attempt at the check below.
	/// </summary>
	private void HeartbeatMaybeCreateFileGroup()
	{
		try
		{
			PropertyBag props = _props;

			if (props["system.storeAutoCreate.status"] == "failed")
				return;

			IDisposable temp;

			try
			{
				// The short 500 ms timeout keeps the heartbeat from waiting on a busy store; this
				// beat is simply skipped.
				temp = _xlock.Acquire(false, 500, false, false, "HeartbeatMaybeCreateFileGroup");
			}
			catch
			{
				return;
			}

			var createNew = false;
			var forceReschedule = false;
			DateTime? nextRunTimeAfterCreate = null;
			// Only "automatic" and "legacy" are evaluated; any other mode never creates a file
			// group.
			var mode = props["system.storeAutoCreate.mode"];

			using (temp)
			{
				if (mode == "automatic")
				{
					CheckAutoCreateFileGroupAutomatic(props, ref createNew,
						out nextRunTimeAfterCreate, out forceReschedule);
				}
				else if (mode == "legacy")
				{
					if (props["system.storeAutoCreate.enabled"] == "1")
					{
						CheckAutoCreateFileGroupLegacy(props, ref createNew,
							out nextRunTimeAfterCreate);
					}
				}
			}

			// Creation needs the exclusive lock, which is acquired separately after the shared
			// lock has been released.
			if (createNew)
			{
				IDisposable rtemp;

				try
				{
					rtemp = _xlock.Acquire(true, DefaultTimeout, false, false, "HeartbeatMaybeCreateFileGroup");
				}
				catch
				{
					return;
				}

				using (rtemp)
				{
					try
					{
						InternalFileGroupCreateAttachAuto();

						// The next run time is stored only after a successful creation. A failure
						// leaves the old value in place.
						if (nextRunTimeAfterCreate.HasValue)
						{
							_props.Write("system.storeAutoCreate.nextRunTime",
								DateTimeSerializer.SerializeDateISO(nextRunTimeAfterCreate.Value));
						}
					}
					catch (Exception ex)
					{
						Logger.Exception("RalviRio_.HeartbeatMaybeCreateFileGroup:Create", ex);

						var errMsg = RalviRio.Storage.SR.RalviRio_AutoCreateFileGroupError(ExceptionFormatter.Format(ex));

						EventLogWriter.Error(errMsg);

						try
						{
							MessageSendPlainTextErrorNotification(errMsg);
						}
						catch
						{
							// do not spam log here
						}

						// Legacy mode also clears its enabled flag. Both modes record the failure
						// status that the check at the top of this method tests.
						if (mode == "legacy")
						{
							_props.Write("system.storeAutoCreate.enabled", "0");
						}
						_props.Write("system.storeAutoCreate.status", "failed");
					}
				}
			}
			else if (forceReschedule && nextRunTimeAfterCreate.HasValue)
			{
				_props.Write("system.storeAutoCreate.nextRunTime",
					DateTimeSerializer.SerializeDateISO(nextRunTimeAfterCreate.Value));
			}
		}
		catch (Exception ex)
		{
			Logger.Exception("RalviRio_.HeartbeatMaybeCreateFileGroup", ex);
		}
	}

	/// <summary>
	/// Applies only when the current file group is a Firebird one; otherwise it never requests
	/// creation. It tries three triggers in order: the due date together with the minimum message
	/// count, then the maximum message count, then the size threshold. Once the date is due, a
	/// yearly next run is computed and forceReschedule is set whether or not a group gets created.
	/// </summary>
	private void CheckAutoCreateFileGroupAutomatic(PropertyBag props, ref bool createNew,
		out DateTime? nextRunTimeAfterCreate, out bool forceReschedule)
	{
		forceReschedule = false;
		nextRunTimeAfterCreate = null;

		var cfg = _fileGroupInstances.Find(m => m.IsCurrent);
		if (cfg == null || !cfg.IsFirebirdFileGroup)
		{
			createNew = false;
			return;
		}

		// A missing or unparsable nextRunTime falls back to today, so the date trigger counts as
		// due.
		var nextRunTime = DateTime.Now.Date;

		var nextRun = props["system.storeAutoCreate.nextRunTime"];
		if (nextRun != null)
		{
			nextRunTime = DateTimeSerializer.DeserializeDateISO(nextRun) ?? nextRunTime;
		}

		// The comparison is by calendar date. A stored date equal to today counts as due.
		if (DateTime.Now.Date >= nextRunTime)
		{
			nextRunTimeAfterCreate = JobScheduleCalculator.CalculateNextRunTime(
				AutoCreateInterval.Yearly);
			forceReschedule = true;

			if (cfg.StatisticsNumberOfMessages >= Encodings.MinimumNumberOfMessagesThreshold)
			{
				createNew = true;
			}
		}

		if (!createNew)
		{
			createNew = cfg.StatisticsNumberOfMessages >= Encodings.MaximumNumberOfMessagesThreshold;
		}

		if (!createNew)
		{
			createNew = CheckAutoCreateFileGroupSizeThreshold(props, cfg);
		}
	}

	/// <summary>
	/// Uses the configured interval and message threshold. Unlike automatic mode, a missing
	/// nextRunTime turns off the date trigger. The date trigger does not look at the current file
	/// group; the message and size triggers apply only to a current Firebird group. createNew comes
	/// in from the caller as false.
	/// </summary>
	private void CheckAutoCreateFileGroupLegacy(PropertyBag props, ref bool createNew,
		out DateTime? nextRunTimeAfterCreate)
	{
		// An absent or unparsable interval falls back to 0 through GetValueOrDefault before it is
		// cast to the enum.
		var interval = (AutoCreateInterval)StringNormalizer.ToInt32(props["system.storeAutoCreate.interval"]).GetValueOrDefault();

		var nextRun = props["system.storeAutoCreate.nextRunTime"];
		DateTime? nextRunTime = null;
		if (nextRun != null)
			nextRunTime = DateTimeSerializer.DeserializeDateISO(nextRun);

		var numberOfMessagesThreshold = StringNormalizer.ToInt32(props["system.storeAutoCreate.numberOfMessagesThreshold"]);

		nextRunTimeAfterCreate = null;

		if ((interval != AutoCreateInterval.Disabled) && nextRunTime.HasValue)
		{
			if (DateTime.Now.Date >= nextRunTime.Value)
			{
				createNew = true;
				nextRunTimeAfterCreate = JobScheduleCalculator.CalculateNextRunTime(interval);
			}
		}

		if (!createNew)
		{
			var cfg = _fileGroupInstances.Find(m => m.IsCurrent);
			if ((cfg != null) && cfg.IsFirebirdFileGroup)
			{
				// A threshold below 1 or an unparsable one turns the message-count trigger off.
				if (numberOfMessagesThreshold.HasValue &&
					numberOfMessagesThreshold.Value >= 1 &&
					cfg.StatisticsNumberOfMessages >= numberOfMessagesThreshold.Value)
				{
					createNew = true;
				}

				if (!createNew)
				{
					createNew = CheckAutoCreateFileGroupSizeThreshold(props, cfg);
				}
			}
		}
	}

	/// <summary>
	/// Compares the group's size with a threshold given in GiB. For example, 10 gives 10 × 1024³ =
	/// 10,737,418,240 bytes. The value is cast to long first, because an int product would overflow
	/// from a threshold of 2 upward.
	/// </summary>
	private bool CheckAutoCreateFileGroupSizeThreshold(PropertyBag props, FileGroup2 currentFileGroup)
	{
		var threshold = StringNormalizer.ToInt32(props["system.storeAutoCreate.sizeThreshold"]);
		if (threshold.HasValue && threshold.Value >= 1)
		{
			// don't query the database file size frequently, only do this only every 5 min.
			if (!_autoCreateFileGroupLastSizeCheck.HasValue ||
				_autoCreateFileGroupLastSizeCheck.Value <= DateTime.UtcNow.AddMinutes(-5))
			{
				// The timestamp is updated before the size query. Between checks, and after a
				// throwing query, the method returns false for five minutes.
				_autoCreateFileGroupLastSizeCheck = DateTime.UtcNow;

				if (currentFileGroup.GetStatisticsSize() >= (((long)threshold.Value) * 1024 * 1024 * 1024))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Deletes WorkerResult rows completed before a cutoff, at most once an hour. The retention
	/// period comes from "recentWorkerResults.deleteAfter" or a default. The last-run time is set
	/// only after a commit, so a lock timeout or a failure lets the next heartbeat retry.
	/// </summary>
	private void HeartbeatMaybeDeleteRecentWorkerResults()
	{
		try
		{
			if (_deleteRecentWorkerResultsLastRuntime.HasValue &&
				DateTime.UtcNow < _deleteRecentWorkerResultsLastRuntime.Value.AddHours(1))
			{
				return;
			}

			PropertyBag props = _props;
			DateInterval interval;
			int amount;
			DateCalculator.Deserialize(props["recentWorkerResults.deleteAfter"] ?? Encodings.DefaultRecentWorkerResultsDeleteAfter,
				out interval, out amount);
			// The cutoff is the current UTC time minus amount intervals. For example, an interval
			// of days with amount 30 deletes rows completed more than 30 days ago.
			var cutoffDateUtc = DateCalculator.DateAdd(interval, -1 * amount, DateTime.UtcNow);

			IDisposable temp;

			try
			{
				temp = _xlock.Acquire(true, 500, false, false, "HeartbeatMaybeDeleteRecentWorkerResults");
			}
			catch
			{
				return;
			}

			using (temp)
			using (var tx = database.CreateTransaction(true))
			{
				Logger.Info("Deleting recent tasks older than $", new object[] { cutoffDateUtc });

				using (var cmd = database.CreateCommand(tx))
				{
					cmd.CommandText = "DELETE FROM WorkerResult WHERE CompleteTime < @CutoffDateUtc";
					FirebirdParameterExtensions.AddEx(cmd.Parameters, "@CutoffDateUtc", (DateTime?)cutoffDateUtc);
					var deleted = cmd.ExecuteNonQuery();
					Logger.Info("Deleted $ recent tasks.", new object[] { deleted });
				}

				tx.Commit();
			}

			_deleteRecentWorkerResultsLastRuntime = DateTime.UtcNow;
		}
		catch (Exception ex)
		{
			Logger.Exception("RalviRio_.HeartbeatMaybeDeleteRecentWorkerResults", ex);
		}
	}

	/// <summary>
	/// Works like HeartbeatMaybeDeleteRecentWorkerResults, but on JOBRESULT, with
	/// "jobResults.deleteAfter" and its own hourly timestamp.
	/// </summary>
	private void HeartbeatMaybeDeleteJobResults()
	{
		try
		{
			if (_deleteJobResultsLastRuntime.HasValue &&
				DateTime.UtcNow < _deleteJobResultsLastRuntime.Value.AddHours(1))
			{
				return;
			}

			PropertyBag props = _props;
			DateInterval interval;
			int amount;
			DateCalculator.Deserialize(props["jobResults.deleteAfter"] ?? Encodings.DefaultJobResultsDeleteAfter,
				out interval, out amount);
			var cutoffDateUtc = DateCalculator.DateAdd(interval, -1 * amount, DateTime.UtcNow);

			IDisposable temp;

			try
			{
				temp = _xlock.Acquire(true, 500, false, false, "HeartbeatMaybeDeleteJobResults");
			}
			catch
			{
				return;
			}

			using (temp)
			using (var tx = database.CreateTransaction(true))
			{
				Logger.Info("Deleting recent job results older than $", new object[] { cutoffDateUtc });

				using (var cmd = database.CreateCommand(tx))
				{
					cmd.CommandText = "DELETE FROM JOBRESULT WHERE COMPLETETIME < @CompleteTime";
					tx.AddParameterWithValue(cmd, "@CompleteTime", cutoffDateUtc);
					var deleted = cmd.ExecuteNonQuery();
					Logger.Info("Deleted $ recent job results.", new object[] { deleted });
				}

				tx.Commit();
			}

			_deleteJobResultsLastRuntime = DateTime.UtcNow;
		}
		catch (Exception ex)
		{
			Logger.Exception("RalviRio_.HeartbeatMaybeDeleteJobResults", ex);
		}
	}

	//-------------------------------------------------------------------------
	// Management Methods
	//-------------------------------------------------------------------------

	public void StoreMaintainFileSystemDatabases()
	{
		// Takes the exclusive lock, compacts the master database, then compacts each Firebird file
		// group one after another.
		ProgressReporter.WriteLine("Acquiring exclusive access to the database...");

		using (_xlock.Acquire(true, DefaultTimeout, false, true, "StoreMaintainFileSystemDatabases"))
		{
			ProgressReporter.WriteLine("Exclusive access acquired.");

			var fileGroups = _fileGroupInstances.FindAll(m => m.IsFirebirdFileGroup);

			ProgressReporter.WriteLine("Maintaining master database file...");
			ProgressReporter.WriteLine("Compacting database...");

			using (ProgressReporter.Indent())
			{
				database.Compact(ProgressReporter.GetThreadsafeWriteLineCallback());
			}

			// Cancellation is allowed only between compactions, never during one.
			ProgressReporter.SafeToCancel();

			for (int i = 0; i < fileGroups.Count; i++)
			{
				// The master database counts as the first of Count + 1 steps. With three file
				// groups, group 0 reports step 1 of 4.
				ProgressReporter.SetPercentProgress(ProgressContext.Default.GetProgressPercentage(i + 1, fileGroups.Count + 1));
				ProgressReporter.SafeToCancel();
				ProgressReporter.WriteLine(string.Format("Maintaining database file of archive store '{0}'...",
					fileGroups[i].Name));

				using (ProgressReporter.Indent())
				{
					fileGroups[i].Compact(true);
				}
			}
		}
	}

	public void StoreRecreateRecoveryRecord(int gid, ProgressContext progressContext)
	{
		// Rebuilds recovery records under the shared lock. GetFileGroupForRead resolves gid to the
		// file group.
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "StoreRecreateRecoveryRecord"))
		{
			var fgi = GetFileGroupForRead(gid);
			fgi.RecreateRecoveryRecords(progressContext, false);
		}
	}

	public void StoreRecover(int gid, string encryptionKey, FileGroupProperties properties,
		RecoveryProperties recoveryProperties, bool recoverDeletedMessages,
		out List<string> filesWithError, out List<long> mailsWithError,
		out long recoveredMailsCount, out List<string> archivesWithoutIndex)
	{
		// Recovers a file group from the files under FullPath under the shared lock. The error
		// lists and the recovered-message count come back through the out parameters.
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "StoreRecover"))
		{
			FileGroup2.Recover(this, FullPath, properties, encryptionKey, recoveryProperties, recoverDeletedMessages,
				out filesWithError, out mailsWithError, out recoveredMailsCount, out archivesWithoutIndex);
		}
	}

	public void StoreRepairDatabase(int gid)
	{
		ProgressReporter.WriteLine(string.Format("Repairing database for archive store {0}...", gid));
		// A repair takes the exclusive lock, so no other locked operation runs at the same time.
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "StoreRepairDatabase"))
		{
			var fileGroup = GetFileGroupForRead(gid);
			fileGroup.RepairDatabase(ProgressReporter.GetThreadsafeWriteLineCallback());
		}
	}

	//-------------------------------------------------------------------------
	// Audit Log
	//-------------------------------------------------------------------------

	public void AuditLogWriteEvent(DateTime timestamp, AuditEventType eventType, string userName,
		bool success, string[] propertyNames, string[] propertyValues)
	{
		// Each audit-log method throws NotSupportedException when no audit-log provider is set,
		// and otherwise passes the call on to it.
		if (_auditLogProvider == null)
		{
			throw new NotSupportedException("Audit logging is not supported.");
		}

		_auditLogProvider.WriteEvent(timestamp, eventType.ToString(), userName, success,
			propertyNames, propertyValues);
	}

	public void AuditLogReadEvents(DateTime fromTimestampIncluding, DateTime toTimestampExcluding,
		string filterEventType, string filterUserName, bool? filterSuccess, Func<AuditEventRecord, bool> callback)
	{
		if (_auditLogProvider == null)
		{
			throw new NotSupportedException("Audit logging is not supported.");
		}

		_auditLogProvider.ReadEvents(fromTimestampIncluding, toTimestampExcluding,
			filterEventType, filterUserName, filterSuccess, callback);
	}

	/// <summary>
	/// Exports one day, from date up to but not including date plus one day, as CSV. The columns
	/// are the four fixed fields followed by every property key found in any event. For example,
	/// one event with property a and another with property b give the header Timestamp, EventType,
	/// UserName, Success, a, b, and each row has an empty cell for the key it lacks.
	/// </summary>
	public MSMemoryStream AuditLogReadEventsAsCsvStream(DateTime date)
	{
		if (_auditLogProvider == null)
		{
			throw new NotSupportedException("Audit logging is not supported.");
		}

		var ms = new MSMemoryStream();
		// leaveOpen is true, so disposing the writer flushes it into ms without closing the stream
		// that is returned.
		using (var sw = new StreamWriter(ms, System.Text.Encoding.UTF8, 1024, true))
		{
			var csv = new CsvWriter(sw);
			var events = new List<AuditEventRecord>();
			AuditLogReadEvents(date, date.AddDays(1), null, null, null, auditEvent =>
			{
				events.Add(auditEvent);
				return true;
			});

			// With no events, the method returns without writing a header row.
			if (!events.Any())
			{
				return ms;
			}

			var propertyKeys = events
				.SelectMany(auditEvent => RecoveryProperties.Deserialize(auditEvent.Properties).Keys)
				.Distinct().ToArray();
			var header = (new[] { "Timestamp", "EventType", "UserName", "Success" })
				.Concat(propertyKeys).ToArray();
			csv.Write(header);

			foreach (var auditEvent in events)
			{
				var properties = RecoveryProperties.Deserialize(auditEvent.Properties);
				var line = (new[] { auditEvent.Timestamp.ToString("O"), auditEvent.EventType, auditEvent.UserName, auditEvent.Success.ToString() })
					.ToList();

				foreach (var propertyKey in propertyKeys)
				{
					if (properties.Keys.Contains(propertyKey))
					{
						line.Add(properties[propertyKey]);
					}
					else
					{
						line.Add(string.Empty);
					}
				}
				csv.Write(line.ToArray());
			}
		}
		// Rewinds the stream so the caller reads the CSV from the start.
		ms.Position = 0;
		return ms;
	}

	public DateTime AuditLogGetOldestLogfileDate()
	{
		if (_auditLogProvider == null)
		{
			throw new NotSupportedException("Audit logging is not supported.");
		}

		return _auditLogProvider.GetOldestLogFileDate();
	}

	public IEnumerable<(string fileName, Exception ex)> AuditLogDeleteLogfilesForDate(DateTime date)
	{
		if (_auditLogProvider == null)
		{
			throw new NotSupportedException("Audit logging is not supported.");
		}

		return _auditLogProvider.DeleteLogFilesFor(date);
	}

	//-------------------------------------------------------------------------
	// Job Methods
	//-------------------------------------------------------------------------

	public IEnumerable<Job> GetJobs(long? jobId = null)
	{
		// Reads all jobs, or only the one with jobId, under the shared lock. The LEFT JOINs keep
		// jobs that have no matching owner or last result; those fields stay null.
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "GetJobs"))
		{
			var res = new List<Job>();
			using (var tx = database.CreateTransaction(false))
			using (var cmd = database.CreateCommand(tx))
			{
				cmd.CommandText =
					"SELECT j.JOBID, u.UserName, j.NAME, j.ACTION, j.CREATIONTIME, j.LASTSTARTTIME, r.COMPLETETIME as LASTCOMPLETETIME, j.SCHEDULE, r.JOBRESULTID AS LASTJOBRESULTID, r.RESULT AS LASTRESULT" + Environment.NewLine +
					"  FROM JOB j " + Environment.NewLine +
					"         LEFT OUTER JOIN \"USER\" u ON u.UserID = j.UserID" + Environment.NewLine +
					"         LEFT OUTER JOIN JOBRESULT r ON r.JOBRESULTID = j.LASTJOBRESULTID ";

				if (jobId.HasValue)
				{
					cmd.CommandText += " WHERE j.JOBID = @JobId";
					cmd.Parameters.AddWithValue("@JobId", jobId.Value);
				}

				using (var r = cmd.ExecuteReader())
				{
					while (r.Read())
					{
						var job = new Job();
						job.ID = r.GetInt64(0);
						job.Owner = r.GetValue(1) as string;
						job.Name = r.GetValue(2) as string;
						job.Action = r.GetValue(3) as string;

						var dateTime = r.GetDateTime(4);
						// Stored times carry no kind, so they are marked as UTC to match the
						// property names.
						dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
						job.CreationDateTimeUtc = dateTime;

						if (!r.IsDBNull(5))
						{
							dateTime = r.GetDateTime(5);
							dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
							job.LastStartDateTimeUtc = dateTime;
						}

						if (!r.IsDBNull(6))
						{
							dateTime = r.GetDateTime(6);
							dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
							job.LastCompleteDateTimeUtc = dateTime;
						}

						job.JobSchedule = JobSchedule.Deserialize(r.GetString(7));

						if (!r.IsDBNull(8))
						{
							job.LastJobResultID = r.GetInt64(8);
						}

						if (!r.IsDBNull(9))
						{
							job.LastResultType = (ManagedWorkerResultType)r.GetInt32(9);
						}

						// FindSystemTimeZoneById throws for an unknown zone ID, and that aborts
						// the whole listing.
						job.JobSchedule.TimeZoneDisplayName = TimeZoneInfo.FindSystemTimeZoneById(job.JobSchedule.TimeZoneID).DisplayName;
						res.Add(job);
					}
				}
				tx.Commit();
			}
			return res;
		}
	}

	public void JobDelete(long jobId)
	{
		// Deletes only the JOB row with this ID, under the exclusive lock.
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "JobDelete"))
		using (var tx = database.CreateTransaction(true))
		using (var cmd = database.CreateCommand(tx))
		{
			cmd.CommandText = "DELETE FROM JOB WHERE JOBID = @JobId";
			cmd.Parameters.AddWithValue("@JobId", jobId);
			cmd.ExecuteNonQuery();
			tx.Commit();
		}
	}

	public Job JobAddOrUpdate(Job job)
	{
		// The owner is resolved to a user ID before the exclusive lock is taken.
		int jobOwnerUserId = UserLookupID(job.Owner);

		using (_xlock.Acquire(true, DefaultTimeout, false, false, "JobAddOrUpdate"))
		using (var tx = database.CreateTransaction(true))
		using (var cmd = database.CreateCommand(tx))
		{
			// An ID of 0 or less marks a new job. It gets a generated ID, and its creation time
			// and schedule start are set to now. An update resets the schedule start to now and
			// keeps the creation time. The same object is returned with these fields filled in.
			if (job.ID <= 0)
			{
				job.ID = database.CreateID(tx, "JOB", "JOBID");

				job.CreationDateTimeUtc = DateTime.UtcNow;
				job.JobSchedule.StartDateUtc = job.CreationDateTimeUtc;
				cmd.CommandText = "INSERT INTO JOB(JOBID, USERID, NAME, ACTION, CREATIONTIME, SCHEDULE) VALUES (@JobId, @UserId, @Name, @Action, @CreationTime, @Schedule)";
				cmd.Parameters.AddWithValue("@CreationTime", job.CreationDateTimeUtc);
			}
			else
			{
				job.JobSchedule.StartDateUtc = DateTime.UtcNow;
				cmd.CommandText = "UPDATE JOB SET USERID = @UserId,  NAME = @Name, ACTION = @Action, SCHEDULE = @Schedule WHERE JobId = @JobId";
			}

			cmd.Parameters.AddWithValue("@JobId", job.ID);
			cmd.Parameters.AddWithValue("@UserId", jobOwnerUserId);
			cmd.Parameters.AddWithValue("@Name", job.Name);
			cmd.Parameters.AddWithValue("@Action", job.Action);
			cmd.Parameters.AddWithValue("@Schedule", job.JobSchedule.Serialize());

			cmd.ExecuteNonQuery();
			tx.Commit();
		}
		return job;
	}

	public void JobStarted(Job job, DateTime startTime)
	{
		using (_xlock.Acquire(true, DefaultTimeout, false, false, "JobStarted"))
		using (var tx = database.CreateTransaction(true))
		using (var cmd = database.CreateCommand(tx))
		{
			cmd.CommandText = "UPDATE JOB SET LASTSTARTTIME = @StartTime WHERE JobId = @JobId";
			FirebirdParameterExtensions.AddEx(cmd.Parameters, "@JobId", (long?)job.ID);
			FirebirdParameterExtensions.AddEx(cmd.Parameters, "@StartTime", (DateTime?)startTime);
			cmd.ExecuteNonQuery();
			tx.Commit();
		}
	}

	public void JobLogCompleted(Job job, DateTime startTime, DateTime completeTime, string report, string terminal, int result)
	{
		// Inserts the result row and points the job's LASTJOBRESULTID at it in one transaction, so
		// both changes commit together. The in-memory start and complete times are updated only
		// after that commit.
		int jobOwnerUserId = UserLookupID(job.Owner);

		using (_xlock.Acquire(true, DefaultTimeout, false, false, "JobLogCompleted"))
		{
			using (var tx = database.CreateTransaction(true))
			{
				var jobResultID = database.CreateID(tx, "JOBRESULT", "JOBRESULTID");
				job.LastJobResultID = jobResultID;

				using (var cmd = database.CreateCommand(tx))
				{
					cmd.CommandText = "INSERT INTO JOBRESULT (JOBRESULTID, JOBID, JOBACTION, JOBNAME, JOBUSERID, RESULT, STARTTIME, COMPLETETIME,JOBRESULTOUTPUT,TERMINALOUTPUT) VALUES (@JobResultId, @JobId, @JobAction, @JobName, @JobUserId, @Result, @StartTime, @CompleteTime, @Report, @Terminal)";
					tx.AddParameterWithValue(cmd, "@JobResultId", jobResultID);
					tx.AddParameterWithValue(cmd, "@JobId", job.ID);
					tx.AddParameterWithValue(cmd, "@JobAction", job.Action);
					tx.AddParameterWithValue(cmd, "@JobName", job.Name);
					tx.AddParameterWithValue(cmd, "@JobUserId", jobOwnerUserId);
					tx.AddParameterWithValue(cmd, "@Result", result);
					tx.AddParameterWithValue(cmd, "@StartTime", startTime);
					tx.AddParameterWithValue(cmd, "@CompleteTime", completeTime);
					tx.AddParameterWithValue(cmd, "@Report", report);
					tx.AddParameterWithValue(cmd, "@Terminal", terminal);
					cmd.ExecuteNonQuery();
				}

				using (var cmd = database.CreateCommand(tx))
				{
					cmd.CommandText = "UPDATE JOB SET LASTJOBRESULTID = @JobResultId WHERE JobId = @JobId";
					tx.AddParameterWithValue(cmd, "@JobId", job.ID);
					tx.AddParameterWithValue(cmd, "@JobResultId", jobResultID);
					cmd.ExecuteNonQuery();
				}

				tx.Commit();
			}
		}

		job.LastStartDateTimeUtc = startTime;
		job.LastCompleteDateTimeUtc = completeTime;
	}

	public JobResultList JobResultList(DateRange dateRangeUtc, long? jobId)
	{
		// Lists results newest first, under the shared lock. "WHERE 1 = 1" lets each optional
		// filter be appended with AND. A custom range filters STARTTIME as a half-open interval;
		// any other range type returns every result.
		using (_xlock.Acquire(false, DefaultTimeout, false, false, "JobResultList"))
		using (var tx = database.CreateTransaction(false))
		{
			var res = new JobResultList();
			using (var cmd = database.CreateCommand(tx))
			{
				var cmdText = "SELECT r.JOBRESULTID, r.JOBID, r.JOBACTION, r.JOBNAME, u.UserName, r.RESULT, r.STARTTIME, r.COMPLETETIME " +
							  " FROM JOBRESULT r LEFT OUTER JOIN \"USER\" u ON u.UserID = r.JOBUSERID " +
							  "WHERE 1 = 1 ";

				if (dateRangeUtc.Type == DateRangeType.Custom)
				{
					cmdText += " AND r.STARTTIME >= @From AND r.STARTTIME < @To ";
					FirebirdParameterExtensions.AddEx(cmd.Parameters, "@From", (DateTime?)dateRangeUtc.FromIncluding);
					FirebirdParameterExtensions.AddEx(cmd.Parameters, "@To", (DateTime?)dateRangeUtc.ToExcluding);
				}

				if (jobId.HasValue)
				{
					cmdText += " AND r.JOBID = @JobId";
					FirebirdParameterExtensions.AddEx(cmd.Parameters, "@JobId", (long?)jobId.Value);
				}

				cmd.CommandText = cmdText + " ORDER BY r.STARTTIME desc ";

				using (var r = cmd.ExecuteReader())
				{
					while (r.Read())
					{
						var jobResult = new JobResult();
						jobResult.JobResultID = r.GetInt64(0);
						jobResult.JobID = r.GetInt64(1);
						jobResult.JobAction = r.GetString(2);
						jobResult.JobName = r.GetString(3);
						jobResult.JobUsername = r.GetValue(4) as string;
						jobResult.Result = (ManagedWorkerResultType)r.GetInt32(5);
						jobResult.StartDateTime = r.GetDateTime(6);
						if (!r.IsDBNull(7))
						{
							jobResult.CompleteDateTime = r.GetDateTime(7);
						}
						// MachineName is the local host name, the same for every row.
						jobResult.MachineName = Dns.GetHostName();

						res.Add(jobResult);
					}
				}
			}
			tx.Commit();

			return res;
		}
	}
}
