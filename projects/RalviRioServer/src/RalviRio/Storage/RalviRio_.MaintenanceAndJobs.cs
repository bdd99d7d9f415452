/*
 * Runs the background maintenance and database access of the archive server's central storage
 * object. Background checks cover update notices, weekly usage telemetry, auto archiving by size
 * or schedule, and hourly audit and error log trimming. Each check is gated by an edition, a
 * setting or its own throttle timestamp, and each logs its failures instead of throwing. Public
 * methods read and write jobs, job results and the retention policy in the embedded Firebird
 * database, each inside a transaction from xlf and most under the lock returned by
 * xle.TryAcquireLock. The update, license and telemetry helpers are created once, under their own
 * lock objects, and then shared.
 */
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common;
using RalviRio.Common.Core;
using RalviRio.Common.Interfaces;
using RalviRio.Common.IO;
using RalviRio.Common.Security;
using RalviRio.Common.Serialization;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using RalviRio.Storage.FirebirdEmbedded;
using RalviRio.Storage.Telemetry;
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;

#pragma warning disable 1591

namespace RalviRio.Storage
{
    public sealed partial class RalviRio_ : IDisposable, IRalviRio
    {
        /// <summary>
        /// Mails administrators about web client updates, on Standard Edition only; a null
        /// EnabledWebClient counts as off. A mail goes out when the reported version differs from
        /// the last one mailed (or from the running version if none is stored), and either nothing
        /// was auto-installed or the install returned Updated. Storing NewVersion after mailing
        /// keeps the same version from being mailed twice. An auto-install with any other result
        /// sends and stores nothing, so the next call tries again.
        /// </summary>
        void xsg()
        {
            if (MSEnv.Edition != ProductType.StandardEdition)
                return;
            var updateCheck = UpdateCheckSettings.EnabledWebClient;
            if (!(updateCheck ?? false))
                return;
            // Nothing below runs, auto-install included, unless the check returns true and no web
            // client update is already in progress.
            if (CheckForWebClientUpdates(false) && !IsWebClientUpdateInProgress())
            {
                var currentVersion = UpdateCheckSettings.LatestVersionWebClient;
                if (string.IsNullOrEmpty(currentVersion))
                    currentVersion = MSEnv.AppVersion;
                try
                {
                    var autoInstall = UpdateCheckSettings.AutoInstallWebClient;
                    UpdateResult? updateResult = null;
                    if (autoInstall ?? false)
                    {
                        updateResult = InstallWebClientUpdate();
                        // After a successful install the check runs a second time, with true,
                        // before UpdateStatusWebClient is read for the mail.
                        if (updateResult == UpdateResult.Updated)
                            CheckForWebClientUpdates(true);
                    }

                    // Example: stored version 5.1, status reports 5.2 and auto-install is off, so
                    // updateResult stays null and the null-coalesce yields Updated, so an
                    // "available" mail is sent. If an auto-install returned anything other than
                    // Updated, the condition is false and no mail is sent.
                    if (UpdateStatusWebClient.NewVersion != currentVersion && (updateResult ?? UpdateResult.Updated) == UpdateResult.Updated)
                    {
                        var licenseInfo = GetLicenseInfo?.Invoke();
                        // A null updateResult means no install was attempted, so the subject says
                        // available; otherwise it can only be Updated here, so the subject says
                        // installed.
                        var notificationSubject = updateResult == null ? StorageResources.WebClientUpdateAvailableNotificationSubject : StorageResources.WebClientUpdateInstalledNotificationSubject;
                        using (var worker = new WebClientUpdateNotificationWorker(licenseInfo, GetUserCount() - 1, UpdateStatusWebClient, updateResult))
                        {
                            SendEmailNotification(notificationSubject, EmailNotificationWorker.GetHtmlBody(worker), EmailNotificationWorker.GetPlainTextBody(worker), null, worker.Attachments);
                        }
                        UpdateCheckSettings.LatestVersionWebClient = UpdateStatusWebClient.NewVersion;
                    }
                }
                catch (Exception ex)
                {
                    // An install or mail failure is only logged; LatestVersionWebClient stays
                    // unchanged, so the notice is tried again on the next call.
                    DebugLog.WriteException("Storage.RalviRio", ex, "No severe error. WebClient update check failed.", 5030);
                }
            }
        }

        /// <summary>
        /// Mails a product update notice, on Standard Edition only and only when Enabled is true
        /// (null counts as off). A mail is sent when CheckForUpdates returns true, xkx.Result is
        /// not NotAvailable and xkx.NewVersion differs from the version recorded in LatestVersion.
        /// Recording the version after sending means each new version is mailed once. Unlike the
        /// web client path, nothing is installed here.
        /// </summary>
        void xsh()
        {
            if (MSEnv.Edition != ProductType.StandardEdition)
                return;
            var updateCheck = UpdateCheckSettings.Enabled;
            if (!(updateCheck ?? false))
                return;
            if (CheckForUpdates(false))
            {
                if (xkx.Result != UpdateResult.NotAvailable && xkx.NewVersion != UpdateCheckSettings.LatestVersion)
                {
                    try
                    {
                        using (var worker = new UpdateNotificationWorker(GetLicenseInfo?.Invoke(), GetUserCount() - 1, xkx))
                        {
                            SendEmailNotification(StorageResources.UpdateAvailableNotificationSubject, EmailNotificationWorker.GetHtmlBody(worker), EmailNotificationWorker.GetPlainTextBody(worker), null, worker.Attachments);
                        }
                        UpdateCheckSettings.LatestVersion = xkx.NewVersion;
                    }
                    catch (Exception ex)
                    {
                        // A failed mail leaves LatestVersion untouched, so the same version is
                        // tried again on the next call.
                        DebugLog.WriteException("Storage.RalviRio", ex, "No severe error. Update check failed.", 5063);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the telemetry providers on first use before asking xks for the text report.
        /// </summary>
        public string GetTelemetryReportText()
        {
            InitializeTelemetry();

            return this.xks.GetTextReport();
        }

        /// <summary>
        /// Usage logging never reports as on for Service Provider Edition. Otherwise it counts as
        /// enabled only when xkt.Version is exactly 4; 0 and every other value read as off.
        /// </summary>
        public bool IsUsageLoggingEnabled()
        {
            if (MSEnv.Edition == ProductType.ServiceProviderEdition)
                return false;

            InitializeTelemetry();
            return this.xkt.Version == 4;
        }

        /// <summary>
        /// Writes 4 to switch usage logging on and 0 to switch it off; on Service Provider Edition
        /// the call changes nothing.
        /// </summary>
        public void SetUsageLoggingEnabled(bool enabled)
        {
            if (MSEnv.Edition == ProductType.ServiceProviderEdition)
                return;

            InitializeTelemetry();
            this.xkt.Version = enabled ? 4 : 0;
        }

        /// <summary>
        /// Creates the telemetry collection and the usage settings on first use, checking for null
        /// inside the xlv lock so that concurrent first callers build them only once. On Service
        /// Provider Edition nothing is created, so xks and xkt keep whatever value they had. Every
        /// other edition gets the six base providers keyed by name.
        /// </summary>
        void InitializeTelemetry()
        {
            if (MSEnv.Edition != ProductType.ServiceProviderEdition)
            {
                lock (xlv)
                {
                    if (this.xks == null)
                    {
                        this.xks = new TelemetryCollection(new Dictionary<string, ITelemetry>
                        {
                            { "basic", new LicenseAndSystemTelemetry(this) },
                            { "hardware", new HardwareTelemetry() },
                            { "query_emails_stats", new QueryEmailsStatsTelemetry(this) },
                            { "query_system_performance", new QuerySystemPerformanceTelemetry(this) },
                            { "query_search", new QuerySearchTelemetry(this) },
                            { "query_mail_stats", new QueryMailStatsTelemetry(this) },
                        });
                        // Standard Edition also gets the global providers. They are registered
                        // only when the collection is first built; later calls never re-check the
                        // edition.
                        if (MSEnv.Edition == ProductType.StandardEdition)
                        {
                            this.xks.SetGlobalTelemetryProviders(new Dictionary<string, ITelemetry>
                            {
                                { "archive_storage_and_account", new StorageAndAccountTelemetry() },
                                { "users", new UsersTelemetry(this) },
                                { "logging_destinations", new LoggingDestinationTelemetry(this) },
                                { "service_customization", new ServiceCustomizationTelemetry(this) },
                                { "folders", new FoldersTelemetry(this) },
                                { "software", new SoftwareTelemetry(this) },
                            });
                        }
                    }

                    // xkt is checked separately from xks, so it is still created when xks already
                    // existed.
                    if (xkt == null)
                        this.xkt = new UsageTelemetry(this.Properties);
                }
            }
        }

        /// <summary>
        /// Stores a usage telemetry report at most once every 7 days, and only while usage logging
        /// is on (Version 4). It reads xkt and xks directly without calling InitializeTelemetry, so
        /// InitializeTelemetry must already have run. Example: a LastRun six days ago returns at
        /// once; one eight days ago stores a new report and, if LogDirectory names an existing
        /// folder, also writes a JSON copy named after the run time.
        /// </summary>
        void RunPeriodicUsageTelemetry()
        {
            if (MSEnv.Edition == ProductType.ServiceProviderEdition)
                return;

            var usageVersion = this.xkt.Version;
            if (usageVersion != 4)
                return;

            var now = DateTime.UtcNow;
            var lastRunTime = this.xkt.LastRun;
            if (now - lastRunTime < TimeSpan.FromDays(7)) // constant interval
                return;

            try
            {
                DebugLog.Write("Running usage telemetry job.");

                // One UTC timestamp serves as LastRun, as the report time inside the collection
                // and as the file name, so all three agree.
                var lastRunTimeUtc = DateTime.UtcNow;
                this.xkt.LastRun = lastRunTimeUtc;
                this.xks.SetCurrentDateTime(lastRunTimeUtc);
                this.xks.Store();

                var logDirectory = this.xkt.LogDirectory;
                if (!string.IsNullOrEmpty(logDirectory) && Directory.Exists(logDirectory))
                {
                    DebugLog.Write("Saving usage telemetry as JSON file in " + logDirectory + " ...");
                    var path = Path.Combine(logDirectory, lastRunTimeUtc.ToDbString() + ".json");
                    // An existing file is never overwritten; if one with this timestamp name is
                    // already there, only the stored report is kept.
                    if (!File.Exists(path)) // check once more to be sure
                        this.xks.SaveJsonFile(path);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the method returns normally.
                DebugLog.WriteException("Storage.RalviRio", ex, "No severe error", 5178);
            }
        }

        /// <summary>
        /// Decides whether the archive should be stored automatically and, if so, stores it. The
        /// decision is made under a lock requested without waiting, and that lock is released
        /// before storing. Storing then takes the lock again, waiting up to 15 seconds. A
        /// StoreQueueStatus of disabled skips everything. A storing failure sets that status
        /// itself, so after one failure automatic storing stays off until the property is changed
        /// again.
        /// </summary>
        void CheckAutoArchiving()
        {
            try
            {
                IDefaultProperties pv = xlg;
                if (pv[PropertyName.StoreQueueStatus] == "disabled")
                    return;
                IDisposable ml;
                try
                {
                    // If the lock cannot be taken, the exception ends the check silently and the
                    // next call tries again.
                    ml = xle.TryAcquireLock(wait: false, millisecondsLockTimeout: 500, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "auto_archive");
                }
                catch
                {
                    return;
                }
                var doStoring = false;
                var auditLogOn = false;
                DateTime? auditLogExportStoreDutyDate = null;
                var autoArchiveType = pv[PropertyName.AutoArchiveType];
                using (ml)
                {
                    // Only the FileSize type, or the Timed type combined with internal storing,
                    // makes a decision. Any other combination leaves doStoring false and no duty
                    // date, so nothing happens below.
                    if (autoArchiveType == AutoArchiveType.FileSize)
                    {
                        AutoArchiveCheckFileSize(pv, ref doStoring, ref auditLogExportStoreDutyDate, out auditLogOn);
                    }
                    else if (autoArchiveType == AutoArchiveType.Timed && pv[PropertyName.Store] == "internal")
                    {
                        AutoArchiveCheckTimed(pv, ref doStoring, ref auditLogExportStoreDutyDate);
                    }
                }
                if (doStoring !=  false)
                {
                    IDisposable ml2;
                    try
                    {
                        ml2 = xle.TryAcquireLock(wait: true, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "auto_archive");
                    }
                    catch
                    {
                        return;
                    }
                    using (ml2)
                    {
                        try
                        {
                            IsolatedPstStore();
                            // The next duty date is saved only after a successful store, so a
                            // failed store leaves the old date in place.
                            if (auditLogExportStoreDutyDate != null)
                            {
                                xlg[PropertyName.AuditLogExportStoreDutyDate] = ((DateTime)auditLogExportStoreDutyDate).ToDbString();
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteException("Storage.RalviRio.CheckAutoArchiving: storing failed", ex);
                            var subject = StorageResources.SubjectForStoringError(ZaldeLio.GetErrorCodeFromException(ex));
                            Terminal.WriteError(subject);
                            // email on failure
                            try
                            {
                                // A mail failure is ignored so that the properties below are still
                                // updated.
                                NotifyAdministrator(subject);
                            }
                            catch
                            {
                            }

                            // Timed archiving is switched to external storing and the queue is
                            // disabled, so the early return at the top stops later calls from
                            // repeating the failing store.
                            if (autoArchiveType == AutoArchiveType.Timed)
                            {
                                xlg[PropertyName.Store] = "external";
                            }
                            xlg[PropertyName.StoreQueueStatus] = "disabled";
                        }
                    }
                }
                else if (doStoring == false && auditLogOn && auditLogExportStoreDutyDate != null)
                {
                    xlg[PropertyName.AuditLogExportStoreDutyDate] = ((DateTime)auditLogExportStoreDutyDate).ToDbString();
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including one inside the decision helpers, is only logged.
                DebugLog.WriteException("Storage.RalviRio.CheckAutoArchiving", ex);
            }
        }

        /// <summary>
        /// Makes the size-mode decision against the default file group, which must be a Firebird
        /// file group or nothing is stored. Once a day (when today reaches the stored duty date, or
        /// at once if none is stored) it schedules the next daily date, sets auditLogOn and stores
        /// if the group holds at least 5,000,000 messages. On every other call it stores only at
        /// 30,000,000 messages or when the size limit is reached. Example: a group with 6,000,000
        /// messages is stored at the next daily check, not before, unless the size limit is hit
        /// first.
        /// </summary>
        void AutoArchiveCheckFileSize(IDefaultProperties pv, ref bool doStoring, ref DateTime? auditLogExportStoreDutyDate, out bool auditLogOn)
        {
            var maxNumberOfMessages = 5000000;
            var maxEstimatedNumberOfMessages = 30000000;

            auditLogOn = false;

            var fg = xlh.Find(_ => _.IsDefault);
            if (fg == null || !fg.IsFirebirdFileGroup)
            {
                doStoring = false;
                return;
            }

            var now = DateTime.Now;
            var auditLogExportStoreDutyDay = now.Date;
            var auditLogExportStoreDutyStr = pv[PropertyName.AuditLogExportStoreDutyDate];
            if (auditLogExportStoreDutyStr != null)
            {
                auditLogExportStoreDutyDay = auditLogExportStoreDutyStr.FromDbString();
            }

            now = DateTime.Now;
            if (now.Date >= auditLogExportStoreDutyDay)
            {
                auditLogExportStoreDutyDate = AutoArchiveSchedule.GetNextDutyDate(AutoArchiveInterval.Daily);
                auditLogOn = true;

                if (fg.StatisticsNumberOfMessages >= maxNumberOfMessages)
                    doStoring = true;
            }

            if (doStoring == false)
            {
                doStoring = fg.StatisticsNumberOfMessages >= maxEstimatedNumberOfMessages;
            }

            if (doStoring == false)
            {
                doStoring = AutoArchiveIsMaxSizeReached(pv, fg);
            }
        }

        /// <summary>
        /// Makes the timed-mode decision. The schedule fires only when an interval is set and a
        /// duty date is stored; with no stored date it never fires on its own, unlike size mode.
        /// When due, it stores and computes the next duty date for that interval. Otherwise, for a
        /// Firebird default file group, it stores when the message count reaches
        /// AutoArchiveTimedMaxNumberOfMessages or the size limit is reached.
        /// </summary>
        void AutoArchiveCheckTimed(IDefaultProperties pv, ref bool doStoring, ref DateTime? auditLogExportStoreDutyDate)
        {
            // A null read becomes 0 through GetValueOrDefault before the cast.
            var interval = (AutoArchiveInterval)pv[PropertyName.AutoArchiveTimedInterval].ReadInt32().GetValueOrDefault();
            var auditLogExportStoreDutyDateStr = pv[PropertyName.AuditLogExportStoreDutyDate];
            DateTime? auditLogExportStoreDutyDay = null;
            if (auditLogExportStoreDutyDateStr != null)
            {
                auditLogExportStoreDutyDay = auditLogExportStoreDutyDateStr.FromDbString();
            }
            var maxNumberOfMessages = pv[PropertyName.AutoArchiveTimedMaxNumberOfMessages].ReadInt32();
            if (interval != AutoArchiveInterval.None && auditLogExportStoreDutyDay != null)
            {
                if (DateTime.Now.Date >= auditLogExportStoreDutyDay)
                {
                    doStoring = true;
                    auditLogExportStoreDutyDate = AutoArchiveSchedule.GetNextDutyDate(interval);
                }
            }
            if (doStoring == false)
            {
                var fileGroup = xlh.Find(_ => _.IsDefault);
                if (fileGroup != null && fileGroup.IsFirebirdFileGroup)
                {
                    // A missing count limit, or one below 1, means there is no message limit and
                    // only the size check below can trigger a store.
                    if (maxNumberOfMessages != null && maxNumberOfMessages >= 1)
                    {
                        if (fileGroup.StatisticsNumberOfMessages >= maxNumberOfMessages)
                            doStoring = true;
                    }
                    if (doStoring == false)
                    {
                        doStoring = AutoArchiveIsMaxSizeReached(pv, fileGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the default group's store folder, uncommitted files included, has
        /// reached AutoArchiveSizeMaxGB gigabytes; a missing limit or one below 1 means no limit.
        /// The folder is measured at most once every 5 minutes, tracked by the UTC time in xlw,
        /// which both archive modes share; calls inside that window return false without measuring.
        /// Example: a limit of 50 is 50 × 1024³ = 53,687,091,200 bytes, so a folder of
        /// 54,000,000,000 bytes returns true.
        /// </summary>
        bool AutoArchiveIsMaxSizeReached(IDefaultProperties pv, FileGroup fg)
        {
            // file size calculator is not cheap, check disk only every 5 minutes
            var maxStoreSize = pv[PropertyName.AutoArchiveSizeMaxGB].ReadInt32();
            if (maxStoreSize != null && maxStoreSize >= 1)
            {
                if (xlw == null || ((DateTime)xlw) <= DateTime.UtcNow.AddMinutes(-5))
                {
                    // The time is recorded before measuring, so a measurement that throws still
                    // waits 5 minutes before the next attempt.
                    xlw = DateTime.UtcNow;
                    var currentStoreSize = fg.CalculateStoreFolderWithUncommittedFilesSize();
                    if (currentStoreSize >= maxStoreSize * 1024L * 1024L * 1024L)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes audit log entries older than AuditLogCleanUpAfter (or its default when unset).
        /// It runs at most once an hour and deletes at most 5000 rows per pass, oldest first. xlx
        /// is set only after a committed pass, so a pass that fails or cannot get the lock is
        /// retried on the next call. Example: 12,000 expired rows take three hourly passes of 5000,
        /// 5000 and 2000.
        /// </summary>
        void CheckAuditLogClean()
        {
            try
            {
                if (xlx != null)
                {
                    if (DateTime.UtcNow < ((DateTime)xlx).AddHours(1))
                        return;
                }
                DateInterval interval;
                int intervalDuration;
                DurationCalculator.ToDateIntervalDuration(((IDefaultProperties)xlg)[PropertyName.AuditLogCleanUpAfter] ?? RalviRio.Common.Core.DefaultValue.AuditLogCleanUpAfter, out interval, out intervalDuration);
                // The duration is negated to step back from the current UTC time, so a 90-day
                // setting gives a cutoff 90 days before now.
                var deleteFrom = DurationCalculator.CalculateMoveDate(interval, -1 * intervalDuration, DateTime.UtcNow);
                IDisposable ml;
                try
                {
                    // Waits up to 500 ms for the lock; if it cannot be taken, the method returns
                    // without updating xlx.
                    ml = xle.TryAcquireLock(wait: true, millisecondsLockTimeout: 500, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "auto_audit_log_clean");
                }
                catch
                {
                    return;
                }
                using (ml)
                {
                    using (var ts = xlf.CreateTransaction())
                    {
                        DebugLog.Write("Deleting parts of the audit log from before {0}...", deleteFrom);
                        using (FbCommand c = xlf.CreateCommand(ts))
                        {
                            // The rows clause combined with order by limits each pass to the 5000
                            // oldest matching rows, so one pass deletes a bounded number of rows.
                            c.CommandText = "delete from mss_audit_log where EVENT_DATE< ? order by EVENT_DATE rows 5000";
                            FbParameterHelper.AddNullableValue(c.Parameters, "?EVENT_DATE", deleteFrom);
                            int numDeleted = c.ExecuteNonQuery();
                            DebugLog.Write("Deleted {0} records.", numDeleted);
                        }
                        ts.Commit();
                    }
                }
                xlx = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                DebugLog.WriteException("Storage.RalviRio.CheckAuditLogClean", ex);
            }
        }

        /// <summary>
        /// Works like the audit log cleanup but on mss_error_log, using ErrorLogCleanUpAfter, its
        /// own hourly timestamp xly and up to 50,000 rows per pass.
        /// </summary>
        void CheckErrorLogClean()
        {
            try
            {
                if (xly != null)
                {
                    if (DateTime.UtcNow < ((DateTime)xly).AddHours(1))
                        return;
                }
                DateInterval interval;
                int intervalDuration;
                DurationCalculator.ToDateIntervalDuration(((IDefaultProperties)xlg)[PropertyName.ErrorLogCleanUpAfter] ?? RalviRio.Common.Core.DefaultValue.ErrorLogCleanUpAfter, out interval, out intervalDuration);
                var deleteFrom = DurationCalculator.CalculateMoveDate(interval, -1 * intervalDuration, DateTime.UtcNow);
                IDisposable ml;
                try
                {
                    ml = xle.TryAcquireLock(wait: true, millisecondsLockTimeout: 500, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "auto_error_log_clean");
                }
                catch
                {
                    return;
                }
                using (ml)
                {
                    using (var ts = xlf.CreateTransaction())
                    {
                        DebugLog.Write("Deleting parts of the error log from before {0}...", deleteFrom);
                        using (FbCommand c = xlf.CreateCommand(ts))
                        {
                            // Example: 120,000 expired rows are cleared over three hourly passes.
                            c.CommandText = "delete from mss_error_log where EVENT_DATE< ? order by EVENT_DATE rows 50000";
                            ts.SetCommandValue(c, "?EVENT_DATE", deleteFrom);
                            int numDeleted = c.ExecuteNonQuery();
                            DebugLog.Write("Deleted {0} records.", numDeleted);
                        }
                        ts.Commit();
                    }
                }
                xly = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                DebugLog.WriteException("Storage.RalviRio.CheckErrorLogClean", ex);
            }
        }
        /// <summary>
        /// The interface property and the public Properties below return the same xlg instance.
        /// </summary>
        IDefaultProperties IRalviRio.Properties
        {
            get
            {
                return xlg;
            }
        }

        public PropertySetBase Properties
        {
            get
            {
                return xlg;
            }
        }

        KeyManagement IRalviRio.KeyManagement
        {
            get
            {
                return xkr;
            }
        }

        /// <summary>
        /// Creates the databases for the file groups, then initializes folders and accounts in each
        /// Firebird file group, printing progress to the terminal. The lock waits up to 15 seconds
        /// and, unlike the other callers here, requests inner IO synchronization. Progress counts
        /// the creation step as one of Count+1 steps, so with 3 Firebird groups the loop reports
        /// 1/4, 2/4 and 3/4.
        /// </summary>
        public void InitializeAllFileGroups()
        {
            Terminal.WriteLine("Deleting online backup files ...");
            using (xle.TryAcquireLock(wait: true, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: true, purpose: "start_all_file_groups"))
            {
                Terminal.WriteLine();
                Terminal.WriteLine();
                Terminal.WriteLine("Step 1: Creating files ...");

                using (Terminal.WriteProgressLoop())
                {
                    xlf.CreateDatabaseForFileGroup(Terminal.CreateProgressStatusCallback());
                }
                Terminal.WriteNewLine();

                var fileGroups = xlh.FindAll(_ => _.IsFirebirdFileGroup);
                for (var index = 0; index < fileGroups.Count; index++)
                {
                    Terminal.WriteProgressPercentage(Maths.CalculatePercentage(index + 1, fileGroups.Count + 1));
                    Terminal.WriteNewLine();

                    Terminal.WriteLine(string.Format(StorageResources.RalviRio_StartAllFileGroupsCreatingFiles, fileGroups[index].Name));
                    using (Terminal.WriteProgressLoop())
                    {
                        fileGroups[index].InitializeAllFoldersAndAccounts(true);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the file group at archiveOffset, passing ifOlderThan on. The lock is requested
        /// without waiting, and any exception from taking it reaches the caller.
        /// </summary>
        public void DoStore(int archiveOffset, Duration ifOlderThan)
        {
            using (xle.TryAcquireLock(wait: false, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "do_store"))
            {
                GetFileGroupByOffset(archiveOffset).DoStore(ifOlderThan, false);
            }
        }

        /// <summary>
        /// Hands the work and all the out results to FileGroup.DoStoreWithMessageCount, under a
        /// lock requested without waiting.
        /// </summary>
        public void DoStoreByMessageCount(int archiveOffset, string backupFolder, StoreLimit storeLimit, RalviRio.Common.Types.PropertySet searchProperties, bool createBackup, out List<string> backupFiles, out List<long> errorMessageIDs, out long totalSize, out List<string> paths)
        {
            using (xle.TryAcquireLock(wait: false, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "do_store_by_mes_count"))
            {
                FileGroup.DoStoreWithMessageCount(this, FullPath, storeLimit, backupFolder, searchProperties, createBackup, out backupFiles, out errorMessageIDs, out totalSize, out paths);
            }
        }

        /// <summary>
        /// Initializes the database of one file group, waiting up to 15 seconds for the lock.
        /// </summary>
        public void StartFileGroup(int archiveOffset)
        {
            Terminal.WriteLine(string.Format(StorageResources.RalviRio_StartFileGroup, archiveOffset));
            using (xle.TryAcquireLock(wait: true, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "start_file_group"))
            {
                GetFileGroupByOffset(archiveOffset).InitializeDatabase(Terminal.CreateProgressStatusCallback());
            }
        }

        /// <summary>
        /// Audit logging requires xln; when it is null the call throws NotSupportedException rather
        /// than dropping the event. The event type is passed on by its enum name.
        /// </summary>
        public void AuditLog(DateTime dateTimeUtc, AuditEventType eventType, string message, bool isException, string[] tags, string[] attachments)
        {
            if (xln == null)
                throw new NotSupportedException("AuditLog export table management is run separately and isnâ€²t alive while archiving.");
            xln.AuditLog(dateTimeUtc, eventType.ToString(), message, isException, tags, attachments);
        }

        /// <summary>
        /// Passes each matching audit event to actionEventFound; it has the same requirement on
        /// xln.
        /// </summary>
        public void AuditLogGet(DateTime dateTimeMinUtc, DateTime dateTimeMaxUtc, string account, string folder, bool? findException, Func<AuditEvent, bool> actionEventFound)
        {
            if (xln == null)
                throw new NotSupportedException("AuditLog export table management is run separately and isnâ€²t alive while archiving.");
            xln.AuditLogGet(dateTimeMinUtc, dateTimeMaxUtc, account, folder, findException, actionEventFound);
        }

        /// <summary>
        /// Reads all jobs, or only the one with jobID. Dates are stored as UTC and tagged as UTC
        /// here, and null columns leave the matching Job properties unset. The rows are read fully
        /// into a list before commit and before the lock is released, so enumerating the result
        /// holds no database resources.
        /// </summary>
        public IEnumerable<Job> GetJobs(long? jobID = default(long?))
        {
            using (xle.TryAcquireLock(wait: false, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "get_jobs"))
            {
                var list = new List<Job>();
                using (var ts = xlf.CreateTransaction(isolateChanges: false))
                {
                    using (FbCommand c = xlf.CreateCommand(ts))
                    {
                        c.CommandText = "select ID, USER_NAME, NAME, ACTION, CREATION_DATETIME, JOB_LAST_START_DATETIME, JOB_LAST_COMPLETE_DATETIME, SCHEDULE_DATA, JOB_RESULT_LAST_ID, JOB_RESULT_LAST_TYPE from mss_job";
                        if (jobID != null)
                        {
                            // The ID filter is appended only when an ID is given and uses a
                            // positional parameter.
                            c.CommandText += " WHERE ID=?";
                            c.Parameters.AddWithValue("?ID", jobID.Value);
                        }
                        using (FbDataReader r = c.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                var job = new Job();
                                job.ID = r.GetInt64(0);
                                job.Owner = r.GetValue(1) as string;
                                job.Name = r.GetValue(2) as string;
                                job.Action = r.GetValue(3) as string;
                                job.CreationDateTimeUtc = DateTime.SpecifyKind(r.GetDateTime(4), DateTimeKind.Utc);
                                if (!r.IsDBNull(5))
                                    job.LastStartDateTimeUtc = DateTime.SpecifyKind(r.GetDateTime(5), DateTimeKind.Utc);
                                if (!r.IsDBNull(6))
                                    job.LastCompleteDateTimeUtc = DateTime.SpecifyKind(r.GetDateTime(6), DateTimeKind.Utc);
                                // SCHEDULE_DATA is read without a null check, so every job row
                                // must have one.
                                job.JobSchedule = JobSchedule.ToInstance(r.GetString(7));
                                if (!r.IsDBNull(8))
                                    job.LastJobResultID = r.GetInt64(8);
                                if (!r.IsDBNull(9))
                                    job.LastResultType = (ManagedWorkerResultType)r.GetInt32(9);
                                // FindSystemTimeZoneById throws when the stored time zone ID is
                                // unknown on this machine, and that aborts the whole read.
                                job.JobSchedule.TimeZoneDisplayName = TimeZoneInfo.FindSystemTimeZoneById(job.JobSchedule.TimeZoneID).DisplayName;
                                list.Add(job);
                            }
                        }
                    }
                    ts.Commit();
                }
                return list;
            }
        }

        /// <summary>
        /// Deletes the job row inside a transaction; an ID that does not exist deletes nothing and
        /// raises no error.
        /// </summary>
        public void DeleteJob(long jobID)
        {
            using (xle.TryAcquireLock(wait: true, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "delete_job"))
            {
                using (var ts = xlf.CreateTransaction())
                {
                    using (FbCommand c = xlf.CreateCommand(ts))
                    {
                        c.CommandText = "delete from mss_job where ID=?";
                        c.Parameters.AddWithValue("?ID", jobID);
                        c.ExecuteNonQuery();
                    }
                    ts.Commit();
                }
            }
        }

        /// <summary>
        /// Inserts a new job when job.ID is 0 or negative, otherwise updates the existing row. It
        /// returns the same Job instance with its ID and dates filled in. The owner name is
        /// resolved to a user ID before the lock is taken. A new job gets the next table ID and a
        /// creation time that also becomes the schedule start; saving an existing job resets the
        /// schedule start to now.
        /// </summary>
        public Job SetJob(Job job)
        {
            var userId = GetUserIdByName(job.Owner);
            using (xle.TryAcquireLock(wait: true, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "set_job"))
            {
                using (var ts = xlf.CreateTransaction())
                {
                    using (FbCommand c = xlf.CreateCommand(ts))
                    {
                        if (job.ID <= 0)
                        {
                            job.ID = xlf.GetNextIdForTable(ts, "MSS_JOB", "ID");
                            job.CreationDateTimeUtc = DateTime.UtcNow;
                            job.JobSchedule.StartDateUtc = job.CreationDateTimeUtc;
                            c.CommandText = "insert into mss_job (ID,USER_ID,NAME,ACTION,CREATION_DATETIME,SCHEDULE_DATA,SCHEDULE_DATA_UTF8) values(?,?,?,?,?,?,?)";
                            c.Parameters.AddWithValue("?CREATION_DATETIME", job.CreationDateTimeUtc);
                        }
                        else
                        {
                            job.JobSchedule.StartDateUtc = DateTime.UtcNow;
                            c.CommandText = "update mss_job set USER_ID=?,NAME=?,ACTION=?,SCHEDULE_DATA=?,SCHEDULE_DATA_UTF8=? where ID=?";
                        }
                        c.Parameters.AddWithValue("?ID", job.ID);
                        c.Parameters.AddWithValue("?USER_ID", userId);
                        c.Parameters.AddWithValue("?NAME", job.Name);
                        c.Parameters.AddWithValue("?ACTION", job.Action);
                        // The schedule is written in its serialized form.
                        c.Parameters.AddWithValue("?SCHEDULE_DATA", job.JobSchedule.Serialize());
                        c.ExecuteNonQuery();
                    }
                    ts.Commit();
                }
                return job;
            }
        }

        /// <summary>
        /// Updates JOB_LAST_START_DATETIME for the job's row; the Job object passed in is not
        /// changed.
        /// </summary>
        public void SetJobLastStartDateTime(Job job, DateTime dateTimeUtc)
        {
            using (xle.TryAcquireLock(wait: true, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "set_job_last_start"))
            {
                using (var ts = xlf.CreateTransaction())
                {
                    using (FbCommand c = xlf.CreateCommand(ts))
                    {
                        c.CommandText = "update mss_job set JOB_LAST_START_DATETIME=? where ID=?";
                        FbParameterHelper.AddNullableValue(c.Parameters, "?ID", job.ID);
                        FbParameterHelper.AddNullableValue(c.Parameters, "?START_DATETIME", dateTimeUtc);
                        c.ExecuteNonQuery();
                    }
                    ts.Commit();
                }
            }
        }

        /// <summary>
        /// Inserts one mss_job_result row and points the job's JOB_RESULT_LAST_ID at it, in one
        /// transaction, so both changes commit together or not at all. The new ID is taken inside
        /// that same transaction.
        /// </summary>
        public void SetJobLastResult(Job job, DateTime runDateTimeUtc, DateTime completeDateTimeUtc, string infoMessage, string logData, int reportType)
        {
            var userId = GetUserIdByName(job.Owner);
            using (xle.TryAcquireLock(wait: true, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "set_job_last_result"))
            {
                using (var ts = xlf.CreateTransaction())
                {
                    var newId = xlf.GetNextIdForTable(ts, "MSS_JOB_RESULT", "ID");
                    job.LastJobResultID = newId;
                    using (FbCommand c = xlf.CreateCommand(ts))
                    {
                        c.CommandText = "insert into mss_job_result(ID,JOB_ID,ACTION,NAME,USER_ID,RESULT,REPORT_TYPE,START_DATETIME,COMPLETE_DATETIME,LOGTEXT,INFO_MESSAGE)values(?,?,?,?,?,?,?,?,?,?,?)";
                        ts.SetCommandValue(c, "?ID", newId);
                        ts.SetCommandValue(c, "?JOB_ID", job.ID);
                        ts.SetCommandValue(c, "?ACTION", job.Action);
                        ts.SetCommandValue(c, "?NAME", job.Name);
                        ts.SetCommandValue(c, "?USER_ID", userId);
                        ts.SetCommandValue(c, "?REPORT_TYPE", reportType);
                        ts.SetCommandValue(c, "?START_DATETIME", runDateTimeUtc);
                        ts.SetCommandValue(c, "?COMPLETE_DATETIME", completeDateTimeUtc);
                        ts.SetCommandValue(c, "?INFO_MESSAGE", infoMessage);
                        ts.SetCommandValue(c, "?LOGTEXT", logData);
                        c.ExecuteNonQuery();
                    }
                    using (FbCommand c = xlf.CreateCommand(ts))
                    {
                        c.CommandText = "update mss_job set JOB_RESULT_LAST_ID=? where ID=?";
                        ts.SetCommandValue(c, "?ID", job.ID);
                        ts.SetCommandValue(c, "?JOB_RESULT_LAST_ID", newId);
                        c.ExecuteNonQuery();
                    }
                    ts.Commit();
                }
                // The run and completion times on the Job are set only after the commit has
                // succeeded.
                job.LastStartDateTimeUtc = runDateTimeUtc;
                job.LastCompleteDateTimeUtc = completeDateTimeUtc;
            }
        }

        /// <summary>
        /// Lists job results with HIDDEN=0, newest start first, optionally limited to one job. For
        /// a Custom range it also keeps only start times from FromIncluding up to but excluding
        /// ToExcluding; other range types add no date filter. Every entry gets this machine's host
        /// name.
        /// </summary>
        public JobResultSummaryList GetJobResultList(DateRange dateRange, long? jobID)
        {
            using (xle.TryAcquireLock(wait: false, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "get_job_result_list"))
            {
                using (var ts = xlf.CreateTransaction(isolateChanges: false))
                {
                    var list = new JobResultSummaryList();
                    using (FbCommand c = xlf.CreateCommand(ts))
                    {
                        var commandText = "select JR.ID,JR.JOB_ID,JR.ACTION,JR.NAME,U.USER_NAME,JR.RESULT,JR.START_DATETIME,JR.COMPLETE_DATETIME from mss_job_result JR left join mss_job_result_unread USW on USW.JOB_RESULT_ID=JR.ID left join mss_user U on U.ID=JR.USER_ID where JR.HIDDEN=0";
                        if (dateRange.Type == DateRangeType.Custom)
                        {
                            commandText += " and JR.START_DATETIME>=? and JR.START_DATETIME<?";
                            FbParameterHelper.AddNullableValue(c.Parameters, "?JOB_RESULT_START", dateRange.FromIncluding);
                            FbParameterHelper.AddNullableValue(c.Parameters, "?JOB_RESULT_END", dateRange.ToExcluding);
                        }
                        if (jobID != null)
                        {
                            commandText += " and JOB_ID=?";
                            FbParameterHelper.AddNullableValue(c.Parameters, "?ID", jobID.Value);
                        }
                        c.CommandText = commandText + " ORDER BY START_DATETIME DESC";
                        using (FbDataReader r = c.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                var jobResult = new JobResultSummary();
                                jobResult.JobResultID = r.GetInt64(0);
                                jobResult.JobID = r.GetInt64(1);
                                jobResult.JobAction = r.GetString(2);
                                jobResult.JobName = r.GetString(3);
                                jobResult.JobUsername = r.GetString(4);
                                jobResult.Result = (ManagedWorkerResultType)r.GetInt32(5);
                                jobResult.StartDateTime = r.GetDateTime(6);
                                if (!r.IsDBNull(7))
                                    jobResult.CompleteDateTime = r.GetDateTime(7);
                                jobResult.MachineName = Dns.GetHostName();
                                list.Add(jobResult);
                            }
                        }
                    }
                    ts.Commit();
                    return list;
                }
            }
        }

        /// <summary>
        /// Returns the text of one job result, built from whichever of the two columns read is
        /// non-blank. When both are, the second column's text comes first, then a blank line, then
        /// the first's. Example: columns "Done" and "3 errors" give "3 errors", a blank line, then
        /// "Done".
        /// </summary>
        public string GetJobResultLogText(long jobResultID)
        {
            string text = null;
            using (xle.TryAcquireLock(wait: false, millisecondsLockTimeout: 15000, ifAlreadyOwnerThenAcquire: false, innerIOSynchronization: false, purpose: "get_job_result_log"))
            {
                using (var ts = xlf.CreateTransaction())
                {
                    using (FbCommand c = xlf.CreateCommand(ts))
                    {
                        c.CommandText = "select INFO_MESSAGE, LOGTEXT from mss_job_result where ID=?";
                        FbParameterHelper.AddNullableValue(c.Parameters, "?JOB_RESULT_ID", jobResultID);
                        using (FbDataReader r = c.ExecuteReader())
                        {
                            if (r.Read())
                            {
                                var logText = r.GetString(0);
                                var infoMessage = r.GetString(1);
                                if (!string.IsNullOrWhiteSpace(infoMessage))
                                    text = infoMessage;
                                if (!string.IsNullOrWhiteSpace(logText))
                                {
                                    if (!string.IsNullOrWhiteSpace(text))
                                        text += Environment.NewLine + Environment.NewLine;
                                    text += logText;
                                }
                            }
                        }
                    }
                    ts.Commit();
                }
            }
            // A missing row, or both columns blank, leaves text null and raises
            // UserErrorException.
            if (text == null)
                throw new UserErrorException(StorageResources.RalviRio_RequestedReportNotAvailable);
            return text;
        }
        /// <summary>
        /// Visits each file group that has a requested state and no foreign error, and runs
        /// ExecuteMssLockOperation on the database file of each internal group. Errors are logged
        /// and collected per group, so one failure does not stop the others. They are never
        /// rethrown; when any occurred, RefreshDriveLetters is called.
        /// </summary>
        public void ReleaseFileGroups()
        {
            var exceptions = new List<Exception>();

            var fileGroupInfos = GetFileGroupInfosFast(getSizeInformation: false);
            for (var index = 0; index < fileGroupInfos.Count; index++)
            {
                var fileGroupInfo = fileGroupInfos[index];

                if (fileGroupInfo.RequestedState == FileGroupRequestedState.NotSpecified)
                    continue;
                if (fileGroupInfo.Error != null && fileGroupInfo.ErrorKind == FileGroupErrorKind.Foreign)
                    continue;
                if (fileGroupInfo.Properties.IsInternalFileGroup)
                {
                    try
                    {
                        xkr.ExecuteMssLockOperation(fileGroupInfo.Properties.DatabaseFilePath, null);

                        Terminal.WriteLine(StorageResources.FormatFileGroupReleasedWaitingForOperations(fileGroupInfo.Name));
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteException(ex);
                        exceptions.Add(ex);
                    }
                }
            }

            if (exceptions.Count > 0)
            {
                RefreshDriveLetters();
            }
        }

        /// <summary>
        /// Created on first access under the xlz lock from Properties, then the same instance is
        /// returned every time.
        /// </summary>
        public UpdateCheckSettings UpdateCheckSettings
        {
            get
            {
                lock (xlz)
                {
                    if (this.xku == null)
                        this.xku = new UpdateCheckSettings(this.Properties);
                    return this.xku;
                }
            }
        }

        /// <summary>
        /// Follows the same once-only pattern as UpdateCheckSettings, guarded by xma.
        /// </summary>
        public LicenseUpdateCheckSettings LicenseUpdateCheckSettings
        {
            get
            {
                lock (xma)
                {
                    if (this.xkv == null)
                        this.xkv = new LicenseUpdateCheckSettings(this.Properties);
                    return this.xkv;
                }
            }
        }

        /// <summary>
        /// Stores the retention policies as UTF-8 bytes under the property name retention,
        /// inserting the row or replacing the existing one. Unlike the job methods, it takes no xle
        /// lock; only the transaction covers the write.
        /// </summary>
        public void SaveRetentionPolicy(RetentionPolicies retentionPolicies)
        {
            using (var ts = xlf.CreateTransaction())
            {
                using (FbCommand c = xlf.CreateCommand(ts))
                {
                    c.CommandText = "update or insert into mss_property(PROPERTY_NAME,PROPERTY_VALUE)values(?,?)";
                    c.Parameters.AddWithValue("?PROPERTY_NAME", "retention");
                    c.Parameters.AddWithValue("?PROPERTY_VALUE", Encoding.UTF8.GetBytes(retentionPolicies.ToString(false)));
                    c.ExecuteNonQuery();
                }
                ts.Commit();
            }
        }
    }
}
