/*
 * Implements the per-user data, user mapping and worker-result parts of the archive store on top
 * of its database, plus the periodic heartbeat that runs maintenance, update, license and
 * telemetry checks. Each public data method takes the shared _xlock, opens one transaction,
 * resolves the user name to an ID through LookupUserID, runs parameterized SQL and commits only
 * after all statements have run, so an exception leaves the work uncommitted. Heartbeat is the
 * entry point for background work and calls the HeartbeatMaybe steps in a fixed order. The update,
 * license and telemetry steps check edition, settings and a stored next-run time, and they move
 * that time forward before contacting a service, so a failing call is not retried on the next
 * beat. Telemetry objects are created lazily by InitTelemetry and shared between the heartbeat and
 * the GUI-facing telemetry methods.
 */
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using RalviRio.Storage;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

internal sealed partial class ArchiveStore : IDisposable, IFileArchive
{
    /// <summary>
    /// Removes one entry identified by user, folder and name. Deleting an entry that does not exist
    /// affects no rows and is not reported as an error.
    /// </summary>
    public void UserDataDelete(string userName, string folder, string name)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "UserDataDelete"))
        using (var tx = database.CreateTransaction(true))
        {
            // Resolved within this transaction; every UserData statement below filters on this
            // numeric ID rather than on the name.
            var userID = LookupUserID(tx, userName);

            using (var cmd = database.CreateCommand(tx))
            {
                cmd.CommandText = "DELETE FROM UserData WHERE UserID = @UserID AND Folder = @Folder AND Name = @Name";
                cmd.Parameters.AddWithValue("@UserID", userID);
                cmd.Parameters.AddWithValue("@Folder", folder);
                cmd.Parameters.AddWithValue("@Name", name);
                cmd.ExecuteNonQuery();
            }

            tx.Commit();
        }
    }

    /// <summary>
    /// Returns the names of all entries in one folder for the user, or an empty list when there are
    /// none.
    /// </summary>
    public List<string> UserDataList(string userName, string folder)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "UserDataList"))
        {
            var result = new List<string>();

            using (var tx = database.CreateTransaction(false))
            {
                var userID = LookupUserID(tx, userName);

                using (var cmd = database.CreateCommand(tx))
                {
                    cmd.CommandText = "SELECT Name FROM UserData WHERE UserID = @UserID AND Folder = @Folder";
                    cmd.Parameters.AddWithValue("@UserID", userID);
                    cmd.Parameters.AddWithValue("@Folder", folder);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(reader.GetString(0));
                        }
                    }
                }
                tx.Commit();
            }

            // The query has no ORDER BY, so without this sort the order would be whatever the
            // database returns. The default string comparer used by List.Sort is
            // culture-sensitive.
            result.Sort();
            return result;
        }
    }

    /// <summary>
    /// Returns the stored text of one entry. A missing entry surfaces as a ServerException with
    /// ResourceNotFound rather than as a null return.
    /// </summary>
    public string UserDataLoad(string userName, string folder, string name)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "UserDataLoad"))
        {
            string result;

            using (var tx = database.CreateTransaction(false))
            {
                var userID = LookupUserID(tx, userName);

                using (var cmd = database.CreateCommand(tx))
                {
                    cmd.CommandText = "SELECT Data FROM UserData WHERE UserID = @UserID AND Folder = @Folder AND Name = @Name";
                    cmd.Parameters.AddWithValue("@UserID", userID);
                    cmd.Parameters.AddWithValue("@Folder", folder);
                    cmd.Parameters.AddWithValue("@Name", name);

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first matching row is read; any further rows for the same key
                        // are ignored.
                        if (!reader.Read())
                        {
                            throw new RalviRio.Common.Interfaces.ServerException(
                                "User data not found.",
                                RalviRio.Common.Interfaces.ApiErrorCode.ResourceNotFound);
                        }

                        result = reader.GetString(0);
                    }
                }
                tx.Commit();
            }

            return result;
        }
    }

    /// <summary>
    /// Stores an application password for the user in the fixed folder AppPassword, keeping the
    /// value produced by GenerateAppPasswordHash instead of the supplied text.
    /// </summary>
    public void UserDataSaveAppPassword(string userName, string name, string data)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "UserDataSaveAppPassword"))
        using (var tx = database.CreateTransaction(true))
        {
            var userID = LookupUserID(tx, userName);
            // The hash is computed from this store's _uniqueID, the user name, the resolved ID and
            // the password, with a null password passed as an empty string.
            data = GenerateAppPasswordHash(_uniqueID, userName, userID, data ?? string.Empty);
            UserDataSaveRaw(tx, userID, "AppPassword", name, data);
            tx.Commit();
        }
    }

    /// <summary>
    /// Creates or replaces one entry in the given folder. The lookup, delete and insert all run in
    /// one transaction that is committed only at the end.
    /// </summary>
    public void UserDataSave(string userName, string folder, string name, string data)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "UserDataSave"))
        using (var tx = database.CreateTransaction(true))
        {
            var userID = LookupUserID(tx, userName);
            UserDataSaveRaw(tx, userID, folder, name, data);
            tx.Commit();
        }
    }

    /// <summary>
    /// Upserts by deleting any existing row with the same user, folder and name and then inserting
    /// a fresh row, so each save through this path gets a new UserDataID and leaves one row per
    /// key. The caller owns the transaction and must commit it.
    /// </summary>
    private void UserDataSaveRaw(ArchiveTransaction tx, int userID, string folder, string name, string data)
    {
        using (var cmd = database.CreateCommand(tx))
        {
            cmd.CommandText = "DELETE FROM UserData WHERE UserID = @UserID AND Folder = @Folder AND Name = @Name";
            cmd.Parameters.AddWithValue("@UserID", userID);
            cmd.Parameters.AddWithValue("@Folder", folder);
            cmd.Parameters.AddWithValue("@Name", name);
            cmd.ExecuteNonQuery();

            // A new ID is drawn from the generator for every save, including overwrites.
            var userDataID = database.CreateID(tx, "USERDATA", "USERDATAID");

            // The same command object is reused. @UserID, @Folder and @Name, added for the DELETE,
            // stay in the collection and are bound again by the INSERT, so only the two new
            // parameters are added here.
            cmd.CommandText = "INSERT INTO UserData (UserDataID, UserID, Folder, Name, Data) VALUES (@UserDataID, @UserID, @Folder, @Name, @Data)";
            cmd.Parameters.AddWithValue("@UserDataID", userDataID);
            // Null data is stored as an empty string.
            cmd.Parameters.AddWithValue("@Data", data ?? string.Empty);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Replaces the full set of mapping objects of one type for a user: existing rows of that type
    /// are deleted, then one row per element of objects is inserted. An empty array leaves the user
    /// with no mappings of that type, and duplicates in the array become duplicate rows.
    /// </summary>
    public void UserSetMappings(string userName, string type, string[] objects)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "UserSetMappings"))
        using (var tx = database.CreateTransaction(true))
        {
            var userID = LookupUserID(tx, userName);

            using (var cmd = database.CreateCommand(tx))
            {
                cmd.CommandText = "DELETE FROM UserMapping WHERE UserID = @UserID AND Type = @Type";
                cmd.Parameters.AddWithValue("@UserID", userID);
                cmd.Parameters.AddWithValue("@Type", type);
                cmd.ExecuteNonQuery();

                // The command is reused for the inserts. @UserID and @Type remain from the DELETE,
                // while the ID and object parameters are declared once with their types and only
                // their values change per row.
                cmd.CommandText = "INSERT INTO UserMapping (UserMappingID, UserID, Type, Object) VALUES (@UserMappingID, @UserID, @Type, @Object)";
                cmd.Parameters.Add("@UserMappingID", FbDbType.BigInt);
                cmd.Parameters.Add("@Object", FbDbType.VarChar);

                foreach (var o in objects)
                {
                    // Each row gets its own generated ID, drawn in array order.
                    var id = database.CreateID(tx, "USERMAPPING", "USERMAPPINGID");
                    cmd.Parameters["@UserMappingID"].Value = id;
                    cmd.Parameters["@Object"].Value = o;
                    cmd.ExecuteNonQuery();
                }
            }

            tx.Commit();
        }
    }

    /// <summary>
    /// Builds newline-separated text with two lines per user: the user name, then that user's first
    /// SMTP mapping. Users without an SMTP mapping do not appear.
    /// </summary>
    public string UserPrimarySmtpMappingDict()
    {
        var ret = new StringBuilder();

        using (_xlock.Acquire(false, DefaultTimeout, false, false, "UserPrimarySmtpMappingDict"))
        using (var tx = database.CreateTransaction(false))
        {
            using (var cmd = database.CreateCommand(tx))
            {
                // Rows are ordered by user name and then by UserMappingID, so the first row seen
                // for each user is the mapping with the lowest ID.
                cmd.CommandText = "SELECT u.UserName, um.Object FROM UserMapping um INNER JOIN \"USER\" u ON u.UserID = um.UserID WHERE um.Type = 'SMTP' ORDER BY u.UserName, um.UserMappingID";

                using (var reader = cmd.ExecuteReader())
                {
                    string currentUserName = null;

                    while (reader.Read())
                    {
                        var userName = reader.GetString(0);

                        // Only the first row of each user name is written, and later rows for the
                        // same user are skipped. Example: rows (userA, x), (userA, y), (userB, z)
                        // produce the lines userA, x, userB, z.
                        if (userName != currentUserName)
                        {
                            currentUserName = userName;

                            var smtpAddress = reader.GetString(1);

                            ret.AppendLine(userName);
                            ret.AppendLine(smtpAddress);
                        }
                    }
                }
            }

            tx.Commit();
        }

        return ret.ToString();
    }

    /// <summary>
    /// Holds the store lock for a chosen time. Level 2 acquires with the first argument false,
    /// levels 3 and 4 acquire with true, and any other level sleeps without taking the lock. The
    /// acquire timeout is 5000 ms.
    /// </summary>
    public void TestWait(int waitSeconds, int level)
    {
        IDisposable lockHandle = null;

        switch (level)
        {
            case 2: lockHandle = _xlock.Acquire(false, 5000, false, false, "TestWait"); break;
            case 3: lockHandle = _xlock.Acquire(true, 5000, false, false, "TestWait"); break;
            case 4: lockHandle = _xlock.Acquire(true, 5000, false, false, "TestWait"); break;
        }

        // waitSeconds is converted to milliseconds; for example, 3 sleeps 3000 ms while the lock,
        // if taken, is held.
        Thread.Sleep(waitSeconds * 1000);

        DisposeHelper.DisposeAndNull(ref lockHandle);
    }

    /// <summary>
    /// Records one finished worker run and, when a profile ID is given, marks it as that profile's
    /// most recent result. Both writes share one transaction, so the profile pointer is never
    /// committed without its result row.
    /// </summary>
    public void WorkerResultAdd(string userName, long? profileID, string tempName, char type, int result, DateTime startTime, DateTime completeTime, string machineName, int itemsArchived, WorkerReport report)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "WorkerResultAdd"))
        using (var tx = database.CreateTransaction(true))
        {
            var userID = LookupUserID(tx, userName);

            var workerResultID = database.CreateID(tx, "WorkerResult", "WorkerResultID");

            using (var cmd = database.CreateCommand(tx))
            {
                cmd.CommandText = "INSERT INTO WorkerResult (WorkerResultID, UserID, ProfileID, TempName, Type, Result, StartTime, CompleteTime, MachineName, ItemsArchived, Report) VALUES (@WorkerResultID, @UserID, @ProfileID, @TempName, @Type, @Result, @StartTime, @CompleteTime, @MachineName, @ItemsArchived, @Report)";

                DbParameterHelper.AddEx(cmd.Parameters, "@WorkerResultID", workerResultID);
                DbParameterHelper.AddEx(cmd.Parameters, "@UserID", userID);
                DbParameterHelper.AddEx(cmd.Parameters, "@ProfileID", profileID);
                DbParameterHelper.AddEx(cmd.Parameters, "@TempName", 255, tempName);
                // The char is stored as a one-character string; readers recover it with [0].
                DbParameterHelper.AddEx(cmd.Parameters, "@Type", 1, type.ToString());
                DbParameterHelper.AddEx(cmd.Parameters, "@Result", result);
                DbParameterHelper.AddEx(cmd.Parameters, "@StartTime", startTime);
                DbParameterHelper.AddEx(cmd.Parameters, "@CompleteTime", completeTime);
                DbParameterHelper.AddEx(cmd.Parameters, "@MachineName", 255, machineName);
                DbParameterHelper.AddEx(cmd.Parameters, "@ItemsArchived", itemsArchived);
                // report must not be null, because its StorageSerialize method is called directly.
                // WorkerResultDownloadReport reads the value back with StorageDeserialize.
                DbParameterHelper.AddEx(cmd.Parameters, "@Report", report.StorageSerialize());

                cmd.ExecuteNonQuery();
            }

            // Without a profile ID there is no profile row to update, so only the result row is
            // written.
            if (profileID != null)
            {
                using (var cmd = database.CreateCommand(tx))
                {
                    cmd.CommandText = "UPDATE Profile SET MostRecentWorkerResultID = @MostRecentWorkerResultID WHERE ProfileID = @ProfileID";
                    DbParameterHelper.AddEx(cmd.Parameters, "@MostRecentWorkerResultID", workerResultID);
                    DbParameterHelper.AddEx(cmd.Parameters, "@ProfileID", profileID);
                    cmd.ExecuteNonQuery();
                }
            }

            tx.Commit();
        }
    }

    /// <summary>
    /// Loads the stored report of one worker result together with the owning user name and run
    /// type. If no row exists or its Report is NULL, the method throws UserErrorException after the
    /// transaction is committed, and the out values stay at null and '\0'.
    /// </summary>
    public WorkerReport WorkerResultDownloadReport(long workerResultID, out string userName, out char type)
    {
        WorkerReport result = null;
        userName = null;
        type = '\0';

        using (_xlock.Acquire(false, DefaultTimeout, false, false, "WorkerResultDownloadReport"))
        using (var tx = database.CreateTransaction(true))
        {
            using (var cmd = database.CreateCommand(tx))
            {
                // The LEFT OUTER JOIN keeps results that have no matching user row; in that case
                // userName comes back null through the as-cast.
                cmd.CommandText = "SELECT w.Report, u.UserName, w.Type FROM WorkerResult w LEFT OUTER JOIN \"USER\" u ON u.UserID = w.UserID WHERE w.WorkerResultID = @WorkerResultID AND w.Report IS NOT NULL";
                DbParameterHelper.AddEx(cmd.Parameters, "@WorkerResultID", workerResultID);

                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = WorkerReport.StorageDeserialize((byte[])reader.GetValue(0));
                        userName = reader.GetValue(1) as string;
                        // Type is stored as a one-character string (see WorkerResultAdd), so its
                        // first character is the run type.
                        type = reader.GetString(2)[0];
                    }
                }
            }

            tx.Commit();
        }

        if (result == null)
        {
            throw new RalviRio.Common.Interfaces.UserErrorException(SR.RalviRio_RequestedReportNotAvailable);
        }
        return result;
    }

    /// <summary>
    /// Lists worker results, optionally filtered by a custom UTC date range on CompleteTime, by
    /// profile and by user name. Each filter that is null, or a date range that is not Custom, is
    /// left out of the query.
    /// </summary>
    public WorkerResultCollection WorkerResultList(DateRangeFilter dateRangeUtc, long? profileID, string userName)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "WorkerResultList"))
        using (var tx = database.CreateTransaction(false))
        {
            var result = new WorkerResultCollection();

            using (var cmd = database.CreateCommand(tx))
            {
                // Both joins are outer joins, so results whose user or profile row is missing are
                // still listed with null names.
                var sql = "SELECT w.WorkerResultID, u.UserName, w.ProfileID, p.Name, w.Type, w.Result, w.StartTime, w.CompleteTime, w.MachineName, w.ItemsArchived, w.TempName FROM WorkerResult w LEFT OUTER JOIN \"USER\" u ON u.UserID = w.UserID LEFT OUTER JOIN Profile p ON p.ProfileID = w.ProfileID";

                var conditions = new List<string>();

                if (dateRangeUtc.Type == RalviRio.Common.Types.DateRangeType.Custom)
                {
                    // The range is half-open: a run completing exactly at ToExcluding is not
                    // included.
                    conditions.Add("w.CompleteTime >= @From AND w.CompleteTime < @To");
                    DbParameterHelper.AddEx(cmd.Parameters, "@From", dateRangeUtc.FromIncluding);
                    DbParameterHelper.AddEx(cmd.Parameters, "@To", dateRangeUtc.ToExcluding);
                }

                if (profileID != null)
                {
                    conditions.Add("w.ProfileID = @ProfileID");
                    DbParameterHelper.AddEx(cmd.Parameters, "@ProfileID", profileID.Value);
                }

                if (userName != null)
                {
                    conditions.Add("u.UserName = @UserName");
                    cmd.Parameters.AddWithValue("@UserName", userName);
                }

                // Conditions are joined with WHERE for the first and AND for the rest, each
                // wrapped in parentheses. Example: a profile filter and a user filter give " WHERE
                // (w.ProfileID = @ProfileID) AND (u.UserName = @UserName)". With no filters the
                // query has no WHERE and returns every row.
                for (var i = 0; i < conditions.Count; i++)
                {
                    if (i == 0)
                    {
                        sql += " WHERE ";
                    }
                    else
                    {
                        sql += " AND ";
                    }

                    sql += "(" + conditions[i] + ")";
                }

                // The query has no ORDER BY, so rows come back in database order.
                cmd.CommandText = sql;

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var descriptor = new WorkerResultItem();
                        descriptor.WorkerResultID = reader.GetInt64(0);
                        descriptor.UserName = reader.GetValue(1) as string;

                        // ProfileID and TempName are read only when not NULL. The other nullable
                        // text columns rely on the as-cast producing null for DBNull.
                        if (!reader.IsDBNull(2))
                        {
                            descriptor.ProfileID = reader.GetInt64(2);
                        }

                        descriptor.ProfileName = reader.GetValue(3) as string;
                        descriptor.Type = reader.GetString(4)[0];
                        // The stored integer is cast straight to ManagedWorkerResultType, matching
                        // the int written by WorkerResultAdd.
                        descriptor.Result = (RalviRio.Common.WorkerFramework.ManagedWorkerResultType)reader.GetInt32(5);
                        descriptor.StartTime = reader.GetDateTime(6);
                        descriptor.CompleteTime = reader.GetDateTime(7);
                        descriptor.MachineName = reader.GetValue(8) as string;
                        descriptor.ItemsArchived = reader.GetInt32(9);

                        if (!reader.IsDBNull(10))
                        {
                            descriptor.TempName = reader.GetString(10);
                        }

                        result.Add(descriptor);
                    }
                }
            }

            tx.Commit();
            return result;
        }
    }

    /// <summary>
    /// Returns the directory groups while holding the store lock. Any failure is logged, its stack
    /// trace is preserved, and it is rethrown wrapped in a new Exception whose message includes the
    /// formatted original and whose inner exception is the original.
    /// </summary>
    public DirectoryGroup[] DirectoryGetGroups()
    {
        try
        {
            using (_xlock.Acquire(false, DefaultTimeout, false, false, nameof(DirectoryGetGroups)))
            {
                return DirectoryService.GetGroups(this, _productType);
            }
        }
        catch (Exception ex)
        {
            Logger.Exception("RalviRio." + nameof(DirectoryGetGroups), ex);
            ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
            throw new Exception(SR.RalviRio_DirectoryGetGroupsError(ExceptionHelper.Format(ex)), ex);
        }
    }

    /// <summary>
    /// Uses the same error handling as DirectoryGetGroups, but fetches the user list without taking
    /// the store lock and converts it to an array.
    /// </summary>
    public DirectoryUser[] DirectoryGetUsers()
    {
        try
        {
            var result = DirectoryService.GetUserList(this, _productType);
            return result.ToArray();
        }
        catch (Exception ex)
        {
            Logger.Exception("RalviRio." + nameof(DirectoryGetUsers), ex);
            ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
            throw new Exception(SR.RalviRio_DirectoryGetUsersError(ExceptionHelper.Format(ex)), ex);
        }
    }

    /// <summary>
    /// Runs the periodic background steps; state is not used.
    /// </summary>
    private void Heartbeat(object state)
    {
        // Returns at once under the unit-test context, so tests do not run the background steps.
        if (TestContext.__UnitTestContext)
        {
            return;
        }

        // With a debugger attached, the heartbeat runs only if a registry string value, after
        // normalization, equals true case-insensitively. A missing value yields null, and the ??
        // false turns that into a skip.
        if (Debugger.IsAttached)
        {
            var value = RegistryReader.GetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\zaldatix\\RalviRio Internal", "Activate Heartbeat", RegistryView.Registry32);
            var valueTrimmed = StringNormalizer.Normalize(value);
            if (!(valueTrimmed?.Equals("true", StringComparison.InvariantCultureIgnoreCase) ?? false))
            {
                return;
            }
        }

        try
        {
            // The thread's UI culture is set to the process UI culture first, so text built by the
            // following steps uses it.
            Thread.CurrentThread.CurrentUICulture = MSEnv.ProcessUICulture;

            // The steps run in this fixed order inside a single try. An exception escaping one
            // step is logged, and the remaining steps are skipped until the next beat.
            HeartbeatMaybeCreateFileGroup();
            HeartbeatMaybeDeleteRecentWorkerResults();
            HeartbeatMaybeDeleteJobResults();
            HeartbeatMaybeOnlineUpdateCheck();
            HeartbeatMaybeOnlineUpdateCheckWebclient();
            HeartbeatMaybeSendTelemetry();
            HeartbeatMaybeLicenseUpdateCheck();
        }
        catch (Exception ex)
        {
            Logger.ExceptionInContext("RalviRio_", ex);
        }
    }

    /// <summary>
    /// Check and maybe load license update hinted from a licensing server via RalviRio Service.
    /// </summary>
    public void HeartbeatMaybeLicenseUpdateCheck()
    {
        // Runs at most once per scheduled time, and only for the regular edition with the license
        // update setting enabled.
        if (AppInfo.ProductType != RalviRio.Common.Types.ProductType.RegularEdition)
            return;

        if (!LicenseUpdateCheckSettings.Enabled)
            return;

        if (this.nextLicenseUpdateCheck > DateTime.UtcNow)
            return;

        // The next check time is set before any network work, so a failure below still waits until
        // that time instead of retrying on every beat.
        this.nextLicenseUpdateCheck = DateSerializer.RandomNextDateTime(DateTime.UtcNow, 1200, 1680); // Once per day: Somewhere between 08:00 and 12:00

        try
        {
            var info = this.GetLicenseInfo?.Invoke();
            if (info == null)
            {
                Logger.Error($"License Update Check: Could not get current license information.");
                return;
            }

            // Trial product keys are never updated.
            if (info.IsTrialProductKey)
                return;

            var wsLicense = new LicenseKey();
            wsLicense.FromString(info.Info);
            // The current license ID is sent to the licensing service, which decides whether an
            // update is due. Nothing is downloaded otherwise.
            if (!LicenseService.CheckLicenseUpdateNeeded(wsLicense.LicenseID))
                return;

            // The product key is trimmed and upper-cased and the customer name is trimmed before
            // they are sent for activation.
            var productKey = info.ProductKey.Trim().ToUpperInvariant();
            var customerName = info.CustomerName.Trim();
            var machineName = Environment.MachineName;
            var appVersion = MSEnv.AppVersion;
            var osDisplayName = MSEnv.OperatingSystemDisplayName;

            // Try to get updated license.
            var newWsInfo = LicenseService.ActivateLicenseTypeMNonUI(productKey, customerName, machineName, appVersion, osDisplayName);
            if (newWsInfo == null)
            {
                Logger.Error($"License Update Check: License could not be downloaded.");
                return;
            }

            var wsLicenseNew = new LicenseKey();
            wsLicenseNew.FromString(newWsInfo);
            // The downloaded license is validated before anything is written. Any result other
            // than OK leaves the current license file untouched.
            var wsLicenseValidationResult = wsLicenseNew.ValidateLicense();
            if (wsLicenseValidationResult != LicenseKey.LicenseValidationResult.OK)
            {
                Logger.Error($"License Update Check: Downloaded license was not usable. Validation result: { wsLicenseValidationResult}");
                return;
            }

            // Save to file if it differs.
            if (info.EqualityInfo != wsLicenseNew.EqualityInfo)
            {
                LicenseFile.WriteSignedLicense(newWsInfo);
                Logger.Info($"License Update Check: New license written to disk. Clearing cache ...");
                this.InvalidateLicenseInfo?.Invoke();
            }
        }
        catch (Exception ex)
        {
            Logger.ExceptionInContext("RalviRio_", ex);
        }
    }

    /// <summary>
    /// Checks if the update time interval is elapsed and maybe checks for available updates.
    /// </summary>
    /// <param name="force">Checks for update independent from the time interval when this is set to true.</param>
    public bool CheckForUpdates(bool force)
    {
        // Returns true only when a check actually ran and its response was stored in UpdateStatus.
        // False means the check was not yet due, or the call failed and the exception was logged.
        try
        {
            if (!force && UpdateStatus.NextRun > DateTime.UtcNow)
            {
                return false;
            }

            Logger.Info("Looking for available updates ...");
            // Set NextRun ahead of time so updates aren't checked twice:
            // Once per day: Somewhere between 08:00 and 12:00
            UpdateStatus.NextRun = DateSerializer.RandomNextDateTime(DateTime.UtcNow, 1200, 1680);
            // If the GetLicenseInfo callback is not set, the null-conditional chain passes null as
            // the product key.
            var wsResponse = UpdateCheckService.RalviRioUpdateCheck(this.GetLicenseInfo?.Invoke().ProductKey);
            UpdateStatus.FillFromPropertySet(wsResponse);

            return true;
        }
        catch (Exception ex)
        {
            Logger.ExceptionInContext("RalviRio_", ex);
            return false;
        }
    }

    /// <summary>
    /// Downloads the web client package advertised in UpdateStatusWebClient, checks its SHA-1 hex
    /// digest against DownloadHash, and hands the bytes to ReloadWebclientFileSystem. Every failure
    /// path returns Error instead of throwing.
    /// </summary>
    private UpdateResult InstallUpdateWebClient()
    {
        try
        {
            // A required contract extension is checked before the URL, so no download is attempted
            // in that case.
            if (UpdateStatusWebClient.UpdateAvailable == UpdateAvailability.ContractExtensionRequired)
            {
                Logger.Warn("Update of WebClient: Contract extension required.");
                return UpdateResult.ContractExtensionRequired;
            }

            if (string.IsNullOrEmpty(UpdateStatusWebClient.DownloadUrl))
            {
                Logger.Error("Update of WebClient: Invalid download url.");
                return UpdateResult.Error;
            }

            Logger.Info("Update of WebClient: Downloading new version.");
            byte[] data;
            using (var webClient = new System.Net.WebClient())
            {
                data = webClient.DownloadData(UpdateStatusWebClient.DownloadUrl);
            }

            // The computed hex string is compared with ordinary string equality, so DownloadHash
            // must use the same letter case as the GetSHA1HashHex output.
            if (HashHelper.GetSHA1HashHex(data) != UpdateStatusWebClient.DownloadHash)
            {
                Logger.Error("Update of WebClient: Hash of downloaded RalviRioWebClient.dat invalid.");
                return UpdateResult.Error;
            }

            this.ReloadWebclientFileSystem?.Invoke(data);

            return UpdateResult.Success;
        }
        catch (Exception ex)
        {
            Logger.ExceptionInContext("RalviRio_", ex);
            return UpdateResult.Error;
        }
    }

    /// <summary>
    /// Reports whether the running web client matches the advertised version. A null status or a
    /// NoUpdate status counts as installed. Otherwise the version from GetWebClientVersion, or the
    /// application version when that callback is missing or returns null, must equal
    /// UpdateStatusWebClient.Version exactly.
    /// </summary>
    private bool CurrentWebClientIsInstalled()
    {
        if (UpdateStatusWebClient == null)
        {
            return true;
        }

        if (UpdateStatusWebClient.UpdateAvailable == UpdateAvailability.NoUpdate)
        {
            return true;
        }
        var version = this.GetWebClientVersion?.Invoke() ?? MSEnv.AppVersion;

        return version == UpdateStatusWebClient.Version;
    }

    /// <summary>
    /// Checks if the update time interval is elapsed and maybe checks for available updates.
    /// </summary>
    /// <param name="force">Checks for update independent from the time interval when this is set to true.</param>
    public bool CheckForUpdatesWebclient(bool force)
    {
        // Returns true when fresh web client update information was fetched and stored. It returns
        // false when the check is not yet due, no web client version is available, or the call
        // fails.
        try
        {
            if (!force && UpdateStatusWebClient.NextRun > DateTime.UtcNow)
            {
                return false;
            }
            var version = this.GetWebClientVersion?.Invoke();

            // A null version means no web client version was reported, so no check is made and
            // NextRun stays unchanged.
            if (version == null)
            {
                return false;
            }

            // Set NextRun ahead of time so updates aren't checked twice:
            UpdateStatusWebClient.NextRun = DateSerializer.RandomNextDateWithinHours(DateTime.Now.AddDays(1).Date, 1, 4)
                                            .ToUniversalTime();
            // NextRun was just set to a random time measured from the start of the next local day
            // and stored in UTC. Because this happens before the service call, a failed call is
            // not retried until then.
            Logger.Info("Update of WebClient: Fetching information.");
            var wsResponse = UpdateCheckService.RalviRioUpdateCheckWebClient(version, this.GetLicenseInfo?.Invoke().ProductKey);
            // FillFromPropertySet runs under updateStatusWebClientLock, so code synchronizing on
            // the same lock does not observe a partly filled status.
            lock (updateStatusWebClientLock)
            {
                UpdateStatusWebClient.FillFromPropertySet(wsResponse);
            }

            return true;
        }
        catch (Exception ex)
        {
            Logger.ExceptionInContext("RalviRio_", ex);
            return false;
        }
    }

    /// <summary>
    /// Manual install path: forces a fresh check regardless of NextRun and installs only when the
    /// current web client differs from the advertised version. After a successful install it forces
    /// another check so the stored status reflects the new state. Non-regular editions and failed
    /// checks return Error, and an up-to-date client returns NoUpdate.
    /// </summary>
    public UpdateResult ManualInstallUpdateWebClient()
    {
        if (AppInfo.ProductType != RalviRio.Common.Types.ProductType.RegularEdition)
        {
            return UpdateResult.Error;
        }

        if (CheckForUpdatesWebclient(true))
        {
            if (!CurrentWebClientIsInstalled())
            {
                var result = UpdateResult.Error;
                try
                {
                    result = InstallUpdateWebClient();
                }
                catch (Exception ex)
                {
                    Logger.ExceptionInContext("RalviRio_", ex);
                }
                if (result == UpdateResult.Success)
                {
                    try
                    {
                        // A failure of this follow-up check is only logged; the install result is
                        // still returned.
                        this.CheckForUpdatesWebclient(true);
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionInContext("RalviRio_", ex);
                    }
                }

                return result;
            }
            else
            {
                return UpdateResult.NoUpdate;
            }
        }

        return UpdateResult.Error;
    }

    /// <summary>
    /// Heartbeat step for the web client. For the regular edition with web client checks enabled,
    /// it checks on schedule, optionally auto-installs, and notifies administrators once per new
    /// version.
    /// </summary>
    private void HeartbeatMaybeOnlineUpdateCheckWebclient()
    {
        if (AppInfo.ProductType != RalviRio.Common.Types.ProductType.RegularEdition)
        {
            return;
        }

        if (UpdateCheckSettings.EnabledWebClient != true)
        {
            return;
        }

        if (CheckForUpdatesWebclient(false))
        {
            if (!CurrentWebClientIsInstalled())
            {
                // LatestVersionWebClient holds the last version administrators were told about.
                // When it is empty, the running application version is used, so an advertised
                // version equal to that triggers no message.
                var latestVersion = UpdateCheckSettings.LatestVersionWebClient;
                if (string.IsNullOrEmpty(latestVersion))
                {
                    latestVersion = MSEnv.AppVersion;
                }

                try
                {
                    var autoInstall = UpdateCheckSettings.AutoInstallWebClient == true;
                    UpdateResult? result = null;
                    if (autoInstall)
                    {
                        result = InstallUpdateWebClient();
                        if (result == UpdateResult.Success)
                        {
                            this.CheckForUpdatesWebclient(true);
                        }
                    }

                    // result is null when no install was attempted, and ?? treats that as Success.
                    // A notice therefore goes out when nothing was installed or the install
                    // succeeded, but not after a failed install. Example: with auto-install off, a
                    // new version gets the available subject; after a successful auto-install it
                    // gets the installed subject.
                    if (UpdateStatusWebClient.Version != latestVersion && (result ?? UpdateResult.Success) == UpdateResult.Success)
                    {
                        var licenseInfo = this.GetLicenseInfo?.Invoke();
                        var subject = result == null ? SR.WebClientUpdateAvailableNotificationSubject : SR.WebClientUpdateInstalledNotificationSubject;
                        using (var message = new LicenseUpdateNotification(licenseInfo, UserCount() - 1, UpdateStatusWebClient, result))
                        {
                            this.MessageSendToAdmins(subject, NotificationRenderer.ToPlainText(message), NotificationRenderer.ToHtml(message), null, message.Attachments);
                        }
                        // Storing the version prevents the same notice on later beats. After a
                        // failed install this block is not reached, so the version is not stored.
                        UpdateCheckSettings.LatestVersionWebClient = UpdateStatusWebClient.Version;
                    }
                }
                catch (Exception ex)
                {
                    Logger.ExceptionInContext("RalviRio_", ex);
                }
            }
        }
    }

    /// <summary>
    /// Heartbeat step for the server itself. On schedule, and only for the regular edition with
    /// checks enabled, it sends administrators one notice per newly advertised version.
    /// </summary>
    private void HeartbeatMaybeOnlineUpdateCheck()
    {
        if (AppInfo.ProductType != RalviRio.Common.Types.ProductType.RegularEdition)
        {
            return;
        }

        if (UpdateCheckSettings.Enabled != true)
        {
            return;
        }

        // A notice is sent only when a check actually ran, an update is available, and its version
        // differs from UpdateCheckSettings.LatestVersion. That setting is updated afterwards, so
        // each version is announced once.
        if (CheckForUpdates(false) && updateStatus.UpdateAvailable != UpdateAvailability.NoUpdate && updateStatus.Version != UpdateCheckSettings.LatestVersion)
        {
            try
            {
                var licenseInfo = this.GetLicenseInfo?.Invoke();
                using (var message = new UpdateAvailableNotification(licenseInfo, UserCount() - 1, updateStatus))
                {
                    MessageSendToAdmins(SR.UpdateAvailableNotificationSubject, NotificationRenderer.ToPlainText(message), NotificationRenderer.ToHtml(message), null, message.Attachments);
                }
                UpdateCheckSettings.LatestVersion = updateStatus.Version;
            }
            catch (Exception ex)
            {
                Logger.ExceptionInContext("RalviRio_", ex);
            }
        }
    }

    /// <summary>
    /// Generates the telemetry JSON without sending it to the server.
    ///     Used from GUI for display purposes.
    /// </summary>
    public string TelemetryGenerateCurrentJSON()
    {
        // Ensures the reporter exists before generating; nothing is sent.
        InitTelemetry();

        return telemetry.GenerateCurrentJSON();
    }

    public bool TelemetryGetEnabled()
    {
        if (AppInfo.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
        {
            return false; // Not changeable in this edition
        }
        InitTelemetry();

        // Telemetry counts as enabled only when the stored setting equals 5; TelemetrySetEnabled
        // writes either 5 or 0.
        return telemetrySettings.Version == 5;
    }

    public void TelemetrySetEnabled(bool value)
    {
        if (AppInfo.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
        {
            return; // Not changeable in this edition
        }
        InitTelemetry();

        telemetrySettings.Version = value ? 5 : 0;
    }

    /// <summary>
    /// Lazily creates the shared telemetry reporter and settings under lockInitTelemetry, so
    /// concurrent callers build them once. The base modules are registered for every edition that
    /// reaches here, and the regular edition registers further modules on top. The service provider
    /// edition returns before creating anything.
    /// </summary>
    private void InitTelemetry()
    {
        if (AppInfo.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
        {
            return; // Not in this edition
        }

        lock (lockInitTelemetry)
        {
            if (telemetry == null)
            {
                telemetry = new TelemetryReporter(new Dictionary<string, ITelemetryModule>
                {
                    {"system", new SystemTelemetryModule(this)},
                    {"os", new OperatingSystemTelemetryModule()},
                    {"ralvirio", new RalviRioTelemetryModule(this)},
                    {"profiles", new ProfilesTelemetryModule(this)},
                    {"searchindex", new SearchIndexTelemetryModule(this)},
                    {"storage", new StorageTelemetryModule(this)},
                });
                if (AppInfo.ProductType == RalviRio.Common.Types.ProductType.RegularEdition)
                {
                    telemetry.Register(new Dictionary<string, ITelemetryModule>
                    {
                        {"serverconfig", new ServerConfigTelemetryModule()},
                        {"users", new UsersTelemetryModule(this)},
                        {"directory services", new DirectoryServicesTelemetryModule(this)},
                        {"compliance", new ComplianceTelemetryModule(this)},
                        {"jobs", new JobsTelemetryModule(this)},
                        {"smtp", new SmtpTelemetryModule(this)},
                    });
                }
            }

            // The settings object is built over this store's Properties.
            if (telemetrySettings == null)
            {
                telemetrySettings = new TelemetrySettings(this.Properties);
            }
        }
    }

    /// <summary>
    /// Runs the weekly telemetry cycle: gather, send, and optionally save a copy as JSON.
    /// </summary>
    private void HeartbeatMaybeSendTelemetry()
    {
        if (AppInfo.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
        {
            // No telemetry data gathering at all. Privacy by design
            return;
        }

        if (telemetrySettings.Version != 5)
        {
            // Not active
            return;
        }

        // The interval is measured from LastRun. Example: a LastRun six days ago returns below,
        // and one eight days ago proceeds.
        var timeSinceLastCollectorUpdate = DateTime.UtcNow - telemetrySettings.LastRun;
        var updateTimeInterval = TimeSpan.FromDays(7);

        if (timeSinceLastCollectorUpdate < updateTimeInterval)
        {
            // No need to run now
            return;
        }

        try
        {
            Logger.Info("Gathering telemetry ...");

            var time = DateTime.UtcNow;
            // LastRun is stored before gathering and sending, so a failure still waits another
            // seven days.
            telemetrySettings.LastRun = time;

            // Update telemetry data
            telemetry.Gather(time);

            // Send JSON to our telemetry server
            telemetry.SendToServer();

            // A copy is saved only when a log directory is configured and exists.
            var logDir = telemetrySettings.LogDirectory;
            if (!string.IsNullOrEmpty(logDir) && Directory.Exists(logDir))
            {
                Logger.Info("Saving telemetry report in "+logDir+" ...");

                // Save JSON in log directory
                var filename = Path.Combine(logDir, DateSerializer.SerializeDateISO(time) + ".json");
                // The file is named from the ISO form of the run time, and an existing file with
                // that name is never overwritten.
                if (!File.Exists(filename))
                {
                    telemetry.Save(filename);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.ExceptionInContext("RalviRio_", ex);
        }
    }
}
