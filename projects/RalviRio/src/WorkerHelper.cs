/*
 * Brackets each worker run with a service-side execution lock per profile ID. WorkerStarting
 * acquires the lock and starts a background thread that renews it every 15 seconds.
 * WorkerCompleted stops that thread and releases the lock, then audits the run and stores a worker
 * result built from the per-CopyResult counts. The two calls share a static dictionary of lock
 * threads keyed by profile ID and guarded by locking on the dictionary. Each WorkerStarting
 * therefore needs a matching WorkerCompleted, or the entry remains and the next start for that ID
 * throws. WriteStatisticsToUserMessageList separately turns the same counts into user-facing
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Security.Principal;
using System.Net;

using RalviRio.Core;
using RalviRio.Common.WorkerFramework;
using RalviRio.Connectors;


internal static class WorkerHelper
{
    /// <summary>
    /// Maps a profile ID to the thread keeping its execution lock alive; it is read and changed
    /// only inside lock on the dictionary itself.
    /// </summary>
    static Dictionary<Int64, ProfileExecutionLockThread> _profileExecutionLockThreads = new Dictionary<Int64, ProfileExecutionLockThread>();

    /// <summary>
    /// Returns the handle the service issued for the lock, or MSBinaryString.Empty for a profile
    /// without an ID, in which case no lock is taken and nothing is registered.
    /// </summary>
    public static MSBinaryString WorkerStarting(Profile2 profile)
    {
        //
        //  Acquire profile execution lock
        //

        lock (_profileExecutionLockThreads)
        {
            if(profile.ProfileID.HasValue)
            {
                // this must not happen in the production environment as the worker limits the number of concurrent runs per profile
                if(_profileExecutionLockThreads.ContainsKey(profile.ProfileID.Value))
                    throw new Exception("Profile execution lock can't be acquired because it is already held.");

                // The service call runs while the dictionary is locked, so a start or completion
                // for any other profile waits until it returns; if it throws, nothing is
                // registered.
                MSBinaryString profileInstanceHandle = profile.ProfileHost.Service.ProfileExecutionLockAcquire(profile.ProfileID.Value);
                // Creating the thread object starts the 15-second keep-alive loop at once.
                _profileExecutionLockThreads[profile.ProfileID.Value] = new ProfileExecutionLockThread(profile.ProfileHost, profile.ProfileID.Value, profileInstanceHandle);

                return profileInstanceHandle;
            }

            return MSBinaryString.Empty;
        }
    }

    /// <summary>
    /// Every exception, including the ArgumentExceptions thrown below, is caught and logged at the
    /// end, so this never fails the caller. When it happens, the remaining audit or result writes
    /// are skipped.
    /// </summary>
    public static void WorkerCompleted(Profile2 profile, DateTime startTime, DateTime completeTime, WorkerResult result, Dictionary<CopyResult,Int32> stat, WorkerReport report, List<string> additionalAuditKeys = null, List<string> additionalAuditValues = null)
    {
        try
        {
            List<string> auditKeys;
            List<string> auditValues;
            bool success;

            //
            //  Release profile execution lock
            //

            if (profile.ProfileID.HasValue)
            {
                lock (_profileExecutionLockThreads)
                {
                    ProfileExecutionLockThread profileExecutionLockThread;
                    // No entry exists when WorkerStarting was not called for this ID; then no
                    // release happens and auditing still proceeds.
                    if (_profileExecutionLockThreads.TryGetValue(profile.ProfileID.Value, out profileExecutionLockThread))
                    {
                        try
                        {
                            // Release first stops the keep-alive thread and then tells the
                            // service, so no renewal can race the release.
                            profileExecutionLockThread.Release();
                        }
                        catch(Exception ex)
                        {
                            Logger.Exception("WorkerHelper.WorkerCompleted:Release", ex);
                        }

                        // The entry is removed even if releasing threw, so a later WorkerStarting
                        // for the same ID can succeed.
                        _profileExecutionLockThreads.Remove(profile.ProfileID.Value);
                    }
                }
            }

            //
            //  Suppress audit and statistics writing for profile instance (which could only run if profile execution lock handling is broken)
            //

            if (profile.__IsChild)
                return;

            //
            //  Audit profile run
            //

            auditKeys = new List<string>();
            // Runs whose profile has __IsChild set returned above, so only they skip auditing and
            // the result record. Keys and values are parallel lists: entry i of one pairs with
            // entry i of the other when both are sent as arrays.
            auditValues = new List<string>();

            auditKeys.Add("ProfileName");
            auditValues.Add(profile.Name);

            auditKeys.Add("ProfileProperties");
            auditValues.Add(CreatePropertiesListForAudit(profile));

            auditKeys.Add("StartTime");
            auditValues.Add(DateSerializer.Serialize(startTime));

            auditKeys.Add("CompleteTime");
            auditValues.Add(DateSerializer.Serialize(completeTime));

            auditKeys.Add("Result");
            auditValues.Add(result.Type.ToString());

            if (additionalAuditKeys != null)
            {
                if (additionalAuditValues == null)
                    throw new ArgumentException("additionalAuditValues", "If additionalAuditKeys is not null, additionalAuditValues must not be null.");

                if (additionalAuditKeys.Count != additionalAuditValues.Count)
                    throw new ArgumentException("additionalAuditKeys and additionalAuditValues must have the same length.");

                // Additional pairs go after the five fixed entries and before the statistics
                // entries.
                if (additionalAuditKeys.Count > 0)
                {
                    auditKeys.AddRange(additionalAuditKeys);
                    auditValues.AddRange(additionalAuditValues);
                }
            }

            // A counter is audited only when its key is in stat; a stored zero is still written,
            // while a missing key adds neither name nor value.
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsArchived", CopyResult.Archived);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedAlreadyArchived", CopyResult.SkippedAlreadyArchived);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedFilterGeneric", CopyResult.SkippedFilterGeneric);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedEWSInconvertibleToMime", CopyResult.SkippedEWSInconvertibleToMime);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedEWSItemNotFound", CopyResult.SkippedEWSItemNotFound);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedEWSVirusDetected", CopyResult.SkippedEWSVirusDetected);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedGraphConversionFailed", CopyResult.SkippedGraphConversionFailed);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedGraphErrorItemNotFound", CopyResult.SkippedGraphErrorItemNotFound);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedFilterUnread", CopyResult.SkippedFilterUnread);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedFilterCutoffDate", CopyResult.SkippedFilterCutoffDate);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedFilterCutoffBeforeDate", CopyResult.SkippedFilterCutoffBeforeDate);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedUnmappable", CopyResult.SkippedUnmappable);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsSkippedInvalidSignature", CopyResult.SkippedInvalidSignature);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsCopied", CopyResult.Copied);
            InternalAddStat(auditKeys, auditValues, stat, "StatisticsErrors", CopyResult.Error);

            // The success flag sent to the audit comes from the result type; for
            // CompletedWithWarnings it also depends on the counts in stat.
            success = MapResultToSuccess(result, stat);
            profile.ProfileHost.Service.AuditProfileRun(success, profile.Type, auditKeys.ToArray(), auditValues.ToArray());

            //
            //  Write statistics
            //

            Int32 statItems;
            // TryGetValue leaves statItems at 0 when there is no Archived count, so the result
            // record still gets written with zero items. The profile name is sent only when the
            // profile has no ID.
            stat.TryGetValue(CopyResult.Archived, out statItems);

            // note. Save the results regardles whether they are empty or not. So a client can have a report of his internet funcionality.
            profile.ProfileHost.Service.WorkerResultAdd(profile.ProfileID, profile.ProfileID == null ? profile.Name : null, profile.Type, (Int32)result.Type, startTime, completeTime, Dns.GetHostName(), statItems, report);
        }
        catch (Exception ex)
        {
            // Logs and swallows any failure from lock release, auditing or result storage.
            Logger.Exception("WorkerHelper.WorkerCompleted", ex);
        }
    }

    /// <summary>
    /// For example, CompletedWithWarnings with {SkippedFilterUnread: 3, Error: 0} maps to success,
    /// because the unread filter is not critical and Error is zero. With {SkippedUnmappable: 1} it
    /// maps to failure.
    /// </summary>
    private static bool MapResultToSuccess(WorkerResult result, Dictionary<CopyResult, Int32> stat)
    {
        // Counts not in this list never turn a warning run into a failure: Archived, Copied,
        // SkippedAlreadyArchived, the filter-based skips and SkippedFilterGeneric.
        List<CopyResult> criticalStatistics = new List<CopyResult>
        {
            CopyResult.SkippedEWSInconvertibleToMime,
            CopyResult.SkippedEWSItemNotFound,
            CopyResult.SkippedEWSVirusDetected,
            CopyResult.SkippedGraphConversionFailed,
            CopyResult.SkippedGraphErrorItemNotFound,
            CopyResult.SkippedUnmappable,
            CopyResult.SkippedInvalidSignature,
            CopyResult.Error,
        };

        switch (result.Type)
        {
            case ManagedWorkerResultType.None:
            case ManagedWorkerResultType.Succeeded:
                return true;

            case ManagedWorkerResultType.Failed:
            case ManagedWorkerResultType.Cancelled:
            case ManagedWorkerResultType.Disconnected:
            case ManagedWorkerResultType.ThreadAbort:
            case ManagedWorkerResultType.CompletedWithErrors:
                return false;

            // Consider the result as succeeded if there are no critical statistics entries
            case ManagedWorkerResultType.CompletedWithWarnings:
                return !stat.Any(x => criticalStatistics.IndexOf(x.Key) >= 0 && x.Value > 0);

            default:
                // A result type not listed here lands in this branch. WorkerCompleted catches the
                // exception, so that run gets neither its audit entry nor its result record.
                throw new InvalidOperationException("Unknown value for ManagedWorkerResultType.");
        }
    }

    /// <summary>
    /// Adds the name and the count together so the two parallel lists stay the same length.
    /// </summary>
    private static void InternalAddStat(List<String> props, List<String> values, Dictionary<CopyResult, Int32> stat, String auditPropertyName, CopyResult progressMonitorItemStatus)
    {
        if (stat.ContainsKey(progressMonitorItemStatus))
        {
            props.Add(auditPropertyName);
            values.Add(stat[progressMonitorItemStatus].ToString());
        }
    }

    /// <summary>
    /// Builds the audit snapshot from ToProfileInfo(true), with the "password" entry taken out of
    /// the JSON details before serializing.
    /// </summary>
    private static String CreatePropertiesListForAudit(Profile2 profile)
    {
        var info = profile.ToProfileInfo(true);
        var details = info.__JsonDetails;
        details.Remove("password");
        info.__JsonDetails = details;

        return JsonSerializer2.ToString(info);
    }

    /// <summary>
    /// Messages go out in this order: archived, already archived, the skipped total with its
    /// per-reason lines, then copied. The per-reason lines are passed true as the second argument;
    /// all other messages pass false.
    /// </summary>
    public static void WriteStatisticsToUserMessageList(Dictionary<CopyResult, Int32> stat, UserMessageList messages)
    {
        //
        //  General statistics
        //

        if (stat.ContainsKey(CopyResult.Archived))
            messages.Information(ConnectorResources.PMSummaryArchived(stat[CopyResult.Archived]), false);

        if (stat.ContainsKey(CopyResult.SkippedAlreadyArchived))
            messages.Information(ConnectorResources.PMSummarySkippedAlreadyArchived(stat[CopyResult.SkippedAlreadyArchived]), false);


        //
        // Skipped statistics
        // 

        Dictionary<CopyResult, Func<Int32, String>> skippedDescriptions = new Dictionary<CopyResult,Func<int,string>>()
        {
            {CopyResult.SkippedFilterCutoffDate          ,   n => ConnectorResources.PMSummarySkippedFilterCutoffDate(n)},
            {CopyResult.SkippedFilterCutoffBeforeDate    ,   n => ConnectorResources.PMSummarySkippedFilterCutoffBeforeDate(n)},
            {CopyResult.SkippedFilterUnread              ,   n => ConnectorResources.PMSummarySkippedFilterUnread(n)},
            {CopyResult.SkippedEWSInconvertibleToMime    ,   n => ConnectorResources.PMSummarySkippedEWSInconvertibleToMime(n)},
            {CopyResult.SkippedEWSItemNotFound           ,   n => ConnectorResources.PMSummarySkippedEWSItemNotFound(n)},
            {CopyResult.SkippedEWSVirusDetected          ,   n => ConnectorResources.PMSummarySkippedEWSVirusDetected(n)},
            {CopyResult.SkippedGraphConversionFailed     ,   n => ConnectorResources.PMSummarySkippedGraphConversionFailed(n)},
            {CopyResult.SkippedGraphErrorItemNotFound    ,   n => ConnectorResources.PMSummarySkippedGraphErrorItemNotFound(n)},
            {CopyResult.SkippedUnmappable                ,   n => ConnectorResources.PMSummarySkippedUnmappable(n)},
            {CopyResult.SkippedFilterGeneric             ,   n => ConnectorResources.PMSummarySkippedFilterGeneric(n)},
        };

        // Only the reasons listed above are summed, so SkippedInvalidSignature and Error are
        // neither counted nor reported here. For example, Unread 2 and CutoffDate 3 give a total
        // of 5. Per-reason lines appear only when the total is above zero, and a reason whose
        // count is stored as zero still gets a line.
        int total = 0;
        foreach(var key in skippedDescriptions.Keys)
        {
            if (stat.ContainsKey(key))
                total += stat[key];
        }

        if (total > 0)
        {
            messages.Information(ConnectorResources.PMSummarySkippedFilterTotal(total), false);

            foreach (var kvp in skippedDescriptions)
            {
                if (stat.ContainsKey(kvp.Key))
                    messages.Information(kvp.Value(stat[kvp.Key]), true);
            }
        }
        if (stat.ContainsKey(CopyResult.Copied))
            messages.Information(ConnectorResources.PMSummaryCopied(stat[CopyResult.Copied]), false);
    }


    /// <summary>
    /// Class to keep profile execution instance lock alive
    /// </summary>
    class ProfileExecutionLockThread
    {
        /// <summary>
        /// Host, ID and handle are kept so both the keep-alive calls and the final release name the
        /// same lock.
        /// </summary>
        IServerContext _profileHost;
        Int64 _profileID;
        MSBinaryString _handle;

        /// <summary>
        /// A manual-reset event stays set once signalled, so the loop sees the stop request whether
        /// it is waiting or busy with a keep-alive call at that moment.
        /// </summary>
        ManualResetEvent _evtCompleted;
        Thread _thread;


        /// <summary>
        /// Initializes and starts profile execution lock keep alive thread
        /// </summary>
        /// <param name="profileHost">profile host instance</param>
        /// <param name="profileID">profile id of profile to keep alive</param>
        /// <param name="handle">profile execution lock handle</param>
        internal ProfileExecutionLockThread(IServerContext profileHost, Int64 profileID, MSBinaryString handle)
        {
            _profileHost = profileHost;
            _profileID = profileID;
            _handle = handle;

            _evtCompleted = new ManualResetEvent(false);

            _thread = new Thread(new ThreadStart(ThreadStart));
            // As a background thread it does not keep the process alive if Release is never
            // called.
            _thread.IsBackground = true;

            // The new thread gets the creating thread's culture and UI culture.
            _thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            _thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;

            _thread.Start();
        }


        /// <summary>
        /// Stops profile execution lock keep alive thread
        /// </summary>
        public void Release()
        {
            // Set wakes the loop, and Join waits for it to exit, including for any keep-alive call
            // still in progress; only then is the service asked to release.
            _evtCompleted.Set();
            _thread.Join();

            try
            {
                _profileHost.Service.ProfileExecutionLockRelease(_profileID, _handle);
            }
            catch(Exception ex)
            {
                Logger.Exception("WorkerHelper.ProfileExecutionLockThread.Stop:Release", ex);
            }
        }

        void ThreadStart()
        {
            try
            {
                // WaitOne returns true as soon as Release signals, which ends the loop, and false
                // after a 15000 ms timeout, which triggers one keep-alive. A failed keep-alive is
                // logged and the loop keeps going, so one error does not stop renewal.
                while (true)
                {
                    // run only every 15 seconds
                    if (_evtCompleted.WaitOne(15000))
                        return;

                    try
                    {
                        // ask service to keep lock alive
                        _profileHost.Service.ProfileExecutionLockKeepAlive(_profileID, _handle);
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception("WorkerHelper.ProfileExecutionLockThread.ThreadStart:Inner", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the inner try, so the thread ends with a log
                // entry instead of an unhandled exception.
                Logger.Exception("WorkerHelper.ProfileExecutionLockThread.ThreadStart", ex);
            }
        }
    }
}
