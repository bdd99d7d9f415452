/*
 * Maintains profiles, per-user stored data and mappings, worker result records, and the periodic
 * heartbeat of the server manager. Database methods take _xlock through Acquire, open one
 * transaction, resolve a user name with LookupUserID inside that transaction where needed, and
 * call Commit last; an exception thrown earlier leaves the transaction uncommitted. Profile
 * renames and owner changes share InternalProfileMakeUniqueName, which appends a counter until the
 * name is free among the user's profiles of the same type. Heartbeat runs auto-create, cleanup,
 * update check, telemetry and license check steps in a fixed order. The update and license checks
 * schedule their next run at a random later time before contacting any service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Core;
using RalviRio.Common.Types;
using RalviRio.Common.Interfaces;
using RalviRio.Common.WorkerFramework;
using RalviRio.Storage;
using Microsoft.Win32;

internal sealed partial class ArchiveFileGroupManager : IDisposable, IInstanceInfo
{
    /// <summary>
    /// Overwrites a profile's Properties and leaves Version alone, unlike ProfileRename and
    /// ProfileChangeUserName, which both take the next PROFILE_VERSION_GEN value. An unknown
    /// profileID updates no row and raises no error.
    /// </summary>
    public void ProfileUpdateNoVersionBump(long profileID, RecoveryProperties properties)
    {
        using (_xlock.Acquire(true, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(true))
            {
                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "UPDATE Profile SET Properties = @Properties WHERE ProfileID = @ProfileID";
                    cmd.Parameters.AddWithValue("@ProfileID", profileID);
                    cmd.Parameters.AddWithValue("@Properties", properties.Serialize());
                    cmd.ExecuteNonQuery();
                }

                txn.Commit();
            }
        }
    }

    /// <summary>
    /// Rewrites profiles of the two connectors in the WHERE clause that still carry the integer
    /// deleteAfterImport into the deleteCondition property. The lock and the transaction are both
    /// opened with !dryRun.
    /// </summary>
    public void ConvertEWSProfile(long profileID, bool dryRun)
    {
        using (_xlock.Acquire(!dryRun, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(!dryRun))
            {
                // All matching rows are read and deserialized into this list first. The updates
                // run only after the reader is disposed, still within the same transaction.
                List<(int ID, RecoveryProperties Properties)> items = new List<(int ID, RecoveryProperties Properties)>();
                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "SELECT ProfileID, Properties " +
                        "FROM Profile " +
                        "WHERE Connector IN ('Microsoft365','M365China')";
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows whose Properties column is NULL are skipped.
                            string serialized = reader.IsDBNull(1) ? null : reader.GetString(1);
                            if (serialized != null)
                            {
                                items.Add((reader.GetInt32(0), RecoveryProperties.Deserialize(serialized)));
                            }
                        }
                    }
                }

                foreach ((int ID, RecoveryProperties Properties) entry in items)
                {
                    int id = entry.ID;
                    RecoveryProperties properties = entry.Properties;
                    int? deleteAfterImport = properties.ReadInt32("deleteAfterImport");
                    // A profile without deleteAfterImport is left untouched and gets no UPDATE.
                    if (deleteAfterImport.HasValue == false)
                    {
                        continue;
                    }

                    // The old key is cleared and the new one set: deleteAfterImport 1 becomes
                    // deleteCondition "after-import", and any other value, such as 0, sets
                    // deleteCondition to null.
                    properties["deleteAfterImport"] = null;
                    properties["deleteCondition"] = deleteAfterImport == 1 ? "after-import" : null;

                    using (FbCommand cmd = database.CreateCommand(txn))
                    {
                        cmd.CommandText = "UPDATE Profile SET Properties = @Properties WHERE ProfileID = @ProfileID";
                        cmd.Parameters.AddWithValue("@ProfileID", id);
                        cmd.Parameters.AddWithValue("@Properties", properties.Serialize());
                        cmd.ExecuteNonQuery();
                    }
                }

                txn.Commit();
            }
        }
    }

    /// <summary>
    /// Renames a profile. name is ref because it may come back changed to a free variant such as
    /// "Mail (2)". Version takes the next PROFILE_VERSION_GEN value. A missing profile throws
    /// before any update.
    /// </summary>
    public void ProfileRename(long profileID, ref string name)
    {
        using (_xlock.Acquire(true, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(true))
            {
                int userID;
                char type;
                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "SELECT UserID, Type FROM Profile WHERE ProfileID = @ProfileID";
                    cmd.Parameters.AddWithValue("@ProfileID", profileID);
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read() == false)
                        {
                            throw new Exception("Profile not found.");
                        }

                        userID = reader.GetInt32(0);
                        // Type is stored as a string, and only its first character is used.
                        type = reader.GetString(1)[0];
                    }
                }

                InternalProfileMakeUniqueName(txn, userID, type, ref name, profileID);

                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "UPDATE Profile "
                        + "SET Name = @Name, Version = NEXT VALUE FOR PROFILE_VERSION_GEN "
                        + "WHERE ProfileID = @ProfileID";
                    cmd.Parameters.AddWithValue("@ProfileID", profileID);
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.ExecuteNonQuery();
                }

                txn.Commit();
            }
        }
    }

    /// <summary>
    /// Moves a profile to the user named userName. The existing name is made unique among the new
    /// owner's profiles of the same type, so a clash there yields a suffixed name. UserID, Name and
    /// Version change in one UPDATE.
    /// </summary>
    public void ProfileChangeUserName(long profileID, string userName)
    {
        using (_xlock.Acquire(true, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(true))
            {
                int userID = LookupUserID(txn, userName);

                string name;
                char type;
                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "SELECT Name, Type FROM Profile WHERE ProfileID = @ProfileID";
                    cmd.Parameters.AddWithValue("@ProfileID", profileID);
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read() == false)
                        {
                            throw new Exception("Profile not found.");
                        }

                        name = reader.GetString(0);
                        type = reader.GetString(1)[0];
                    }
                }

                InternalProfileMakeUniqueName(txn, userID, type, ref name, profileID);

                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "UPDATE Profile "
                        + "SET UserID = @UserID, Name = @Name, Version = NEXT VALUE FOR PROFILE_VERSION_GEN "
                        + "WHERE ProfileID = @ProfileID";
                    cmd.Parameters.AddWithValue("@ProfileID", profileID);
                    cmd.Parameters.AddWithValue("@UserID", userID);
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.ExecuteNonQuery();
                }

                txn.Commit();
            }
        }
    }

    /// <summary>
    /// If name collides, tries "name (2)", "name (3)" and so on, taking the first free one. The
    /// counter starts at 1 and is incremented before use, so the first suffix is 2. Example: with
    /// "Mail" and "Mail (2)" taken, name becomes "Mail (3)". ignoreProfileID keeps a profile from
    /// clashing with itself.
    /// </summary>
    private void InternalProfileMakeUniqueName(
            DatabaseTransaction tx, int userID, char type, ref string name, long ignoreProfileID)
    {
        if (InternalProfileExists(tx, userID, type, name, ignoreProfileID))
        {
            int counter = 1;
            string temp;
            do
            {
                ++counter;
                temp = name + " (" + counter.ToString() + ")";
            }
            while (InternalProfileExists(tx, userID, type, temp, ignoreProfileID));

            name = temp;
        }
    }

    /// <summary>
    /// Fetches the names of every profile of this user and type except ignoreProfileID, and
    /// compares them in C# with invariant-culture, case-insensitive comparison, so "mail" clashes
    /// with "Mail". Each call runs the query again, so every suffix tried costs one round trip.
    /// </summary>
    private bool InternalProfileExists(DatabaseTransaction tx, int userID, char type, string name, long ignoreProfileID)
    {
        using (FbCommand cmd = database.CreateCommand(tx))
        {
            cmd.CommandText = "SELECT Name FROM Profile WHERE UserID = @UserID AND Type = @Type AND ProfileID <> @IgnoreProfileID";
            cmd.Parameters.AddWithValue("@UserID", userID);
            cmd.Parameters.AddWithValue("@Type", type.ToString());
            cmd.Parameters.AddWithValue("@IgnoreProfileID", ignoreProfileID);
            using (FbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (String.Compare(reader.GetString(0), name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }

    /// <summary>
    /// Holds _xlock for the whole compaction. The lock is taken with Acquire(true, DefaultTimeout,
    /// false, true) right after the message announcing exclusive access. database.Compact gets a
    /// thread-safe WriteLine callback, and the Indent scope nests its output under the "Compacting
    /// database..." line.
    /// </summary>
    public void Compact()
    {
        ProgressReporter.WriteLine(
                "Acquiring exclusive access to the database...");
        using (_xlock.Acquire(true, DefaultTimeout, false, true))
        {
            ProgressReporter.WriteLine("Exclusive access acquired.");

            ProgressReporter.WriteLine("Compacting database...");
            using (ProgressReporter.Indent())
            {
                database.Compact(ProgressReporter.GetThreadsafeWriteLineCallback());
            }
        }
    }

    /// <summary>
    /// Deletes one UserData entry, identified by user, folder and name; an entry that doesn't exist
    /// is not an error.
    /// </summary>
    public void UserDataDelete(string userName, string folder, string name)
    {
        using (_xlock.Acquire(false, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(true))
            {
                int userID = LookupUserID(txn, userName);

                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "DELETE FROM UserData WHERE UserID = @UserID AND Folder = @Folder AND Name = @Name";
                    cmd.Parameters.AddWithValue("@UserID", userID);
                    cmd.Parameters.AddWithValue("@Folder", folder);
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.ExecuteNonQuery();
                }

                txn.Commit();
            }
        }
    }

    /// <summary>
    /// Returns the entry names of one user folder, sorted after the transaction ends with
    /// List.Sort's default string comparer rather than by the database.
    /// </summary>
    public List<string> UserDataList(string userName, string folder)
    {
        using (_xlock.Acquire(false, DefaultTimeout))
        {
            List<string> res = new List<string>();
            using (DatabaseTransaction txn = database.CreateTransaction(false))
            {
                int userID = LookupUserID(txn, userName);

                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "SELECT Name FROM UserData WHERE UserID = @UserID AND Folder = @Folder";
                    cmd.Parameters.AddWithValue("@UserID", userID);
                    cmd.Parameters.AddWithValue("@Folder", folder);
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            res.Add(reader.GetString(0));
                        }
                    }
                }

                txn.Commit();
            }

            res.Sort();
            return res;
        }
    }

    /// <summary>
    /// Returns one entry's Data. When no row matches, ServerException with
    /// ApiErrorCode.ResourceNotFound is thrown, and the transaction is not committed.
    /// </summary>
    public string UserDataLoad(string userName, string folder, string name)
    {
        using (_xlock.Acquire(false, DefaultTimeout))
        {
            string res;
            using (DatabaseTransaction txn = database.CreateTransaction(false))
            {
                int userID = LookupUserID(txn, userName);

                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "SELECT Data FROM UserData WHERE UserID = @UserID AND Folder = @Folder AND Name = @Name";
                    cmd.Parameters.AddWithValue("@UserID", userID);
                    cmd.Parameters.AddWithValue("@Folder", folder);
                    cmd.Parameters.AddWithValue("@Name", name);
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read() == false)
                        {
                            throw new ServerException("User data not found.", ApiErrorCode.ResourceNotFound);
                        }
                        res = reader.GetString(0);
                    }
                }

                txn.Commit();
            }
            return res;
        }
    }

    /// <summary>
    /// Stores the result of GenerateAppPasswordHash under the fixed folder "AppPassword", not data
    /// itself. The hash takes _uniqueID, the user name, the resolved user id and the data, so the
    /// user id must be looked up first. A null data is hashed as an empty string.
    /// </summary>
    public void UserDataSaveAppPassword(string userName, string name, string data)
    {
        using (_xlock.Acquire(false, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(true))
            {
                int userID = LookupUserID(txn, userName);
                data = GenerateAppPasswordHash(_uniqueID, userName, userID, data ?? string.Empty);
                UserDataSaveRaw(txn, userID, "AppPassword", name, data);
                txn.Commit();
            }
        }
    }

    /// <summary>
    /// Plain counterpart of UserDataSaveAppPassword: data is stored exactly as given, under the
    /// caller's folder.
    /// </summary>
    public void UserDataSave(string userName, string folder, string name, string data)
    {
        using (_xlock.Acquire(false, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(true))
            {
                int userID = LookupUserID(txn, userName);
                UserDataSaveRaw(txn, userID, folder, name, data);
                txn.Commit();
            }
        }
    }

    private void UserDataSaveRaw(DatabaseTransaction tx, int userID, string folder, string name, string data)
    {
        using (FbCommand cmd = database.CreateCommand(tx))
        {
            cmd.CommandText = "DELETE FROM UserData WHERE UserID = @UserID AND Folder = @Folder AND Name = @Name";
            cmd.Parameters.AddWithValue("@UserID", userID);
            cmd.Parameters.AddWithValue("@Folder", folder);
            cmd.Parameters.AddWithValue("@Name", name);
            cmd.ExecuteNonQuery();

            long newUserDataID = database.CreateID(tx, "USERDATA", "USERDATAID");

            cmd.CommandText = "INSERT INTO UserData (UserDataID, UserID, Folder, Name, Data) VALUES (@UserDataID, @UserID, @Folder, @Name, @Data)";
            cmd.Parameters.AddWithValue("@UserDataID", newUserDataID);
            cmd.Parameters.AddWithValue("@Data", data ?? string.Empty);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Replaces all mappings of one type for a user: the old rows are deleted, then each element of
    /// objects is inserted as its own row with a new id. An empty array leaves the user with no
    /// mappings of that type.
    /// </summary>
    public void UserSetMappings(string userName, string type, string[] objects)
    {
        using (_xlock.Acquire(false, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(true))
            {
                int userID = LookupUserID(txn, userName);

                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "DELETE FROM UserMapping WHERE UserID = @UserID AND Type = @Type";
                    cmd.Parameters.AddWithValue("@UserID", userID);
                    cmd.Parameters.AddWithValue("@Type", type);
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "INSERT INTO UserMapping (UserMappingID, UserID, Type, Object) VALUES (@UserMappingID, @UserID, @Type, @Object)";
                    // The two parameters are declared once with their types, and only their values
                    // change for each object, so one command serves every insert.
                    cmd.Parameters.Add("@UserMappingID", FbDbType.BigInt);
                    cmd.Parameters.Add("@Object", FbDbType.VarChar);
                    foreach (string obj in objects)
                    {
                        long newUserMappingID = database.CreateID(txn, "USERMAPPING", "USERMAPPINGID");
                        cmd.Parameters["@UserMappingID"].Value = newUserMappingID;
                        cmd.Parameters["@Object"].Value = obj;
                        cmd.ExecuteNonQuery();
                    }
                }

                txn.Commit();
            }
        }
    }

    /// <summary>
    /// For each user with SMTP mappings, writes two lines: the user name, then the Object of that
    /// user's mapping with the lowest UserMappingID.
    /// </summary>
    public string UserPrimarySmtpMappingDict()
    {
        StringBuilder res = new StringBuilder();
        using (_xlock.Acquire(false, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(false))
            {
                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    // The ORDER BY keeps each user's rows together, lowest id first, which the
                    // skip below relies on. Example: rows (u1, 4, X), (u1, 9, Y), (u2, 2, Z)
                    // produce the lines u1, X, u2, Z.
                    cmd.CommandText =
                        "SELECT u.UserName, um.Object" +
                        " FROM UserMapping um" +
                        " INNER JOIN \"USER\" u ON u.UserID = um.UserID" +
                        " WHERE um.Type = 'SMTP'" +
                        " ORDER BY u.UserName, um.UserMappingID";
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        string lastUserName = null;
                        while (reader.Read())
                        {
                            string userName = reader.GetString(0);
                            // Repeated rows of the same user are skipped, so only the first,
                            // lowest-id mapping is written.
                            if (userName == lastUserName)
                            {
                                continue;
                            }
                            lastUserName = userName;
                            string firstSmtp = reader.GetString(1);

                            res.AppendLine(userName);
                            res.AppendLine(firstSmtp);
                        }
                    }
                }

                txn.Commit();
            }
        }

        return res.ToString();
    }

    /// <summary>
    /// Holds _xlock for waitSeconds seconds at a chosen level: level 2 acquires with false, levels
    /// 3 and 4 with true, each with a 5000 ms timeout. Any other level takes no lock and only
    /// sleeps. DisposeAndNull releases whatever was acquired after the sleep.
    /// </summary>
    public void TestWait(int waitSeconds, int level)
    {
        IDisposable disposable = null;
        switch (level)
        {
            case 2:
                disposable = _xlock.Acquire(false, 5000);
                break;

            case 3:
                disposable = _xlock.Acquire(true, 5000);
                break;

            case 4:
                disposable = _xlock.Acquire(true, 5000);
                break;
        }
        Thread.Sleep(waitSeconds * 1000);
        DisposeHelper.DisposeAndNull(ref disposable);
    }

    /// <summary>
    /// Inserts a WorkerResult row under a new id. When profileID is set, the same transaction
    /// points that profile's MostRecentWorkerResultID at the new row, so the row and the link
    /// commit together. AddEx receives size 255 for TempName and MachineName and size 1 for Type,
    /// whose single character is passed as a string.
    /// </summary>
    public void WorkerResultAdd(string userName, long? profileID, string tempName, char type, int result, DateTime startTime, DateTime completeTime, string machineName, int itemsArchived, WorkerResultReport report)
    {
        using (_xlock.Acquire(false, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(true))
            {
                int userID = LookupUserID(txn, userName);

                long workerResultID = database.CreateID(txn, "WorkerResult", "WorkerResultID");

                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "INSERT INTO WorkerResult (WorkerResultID, UserID, ProfileID, TempName, Type, Result, StartTime, CompleteTime, MachineName, ItemsArchived, Report) VALUES (@WorkerResultID, @UserID, @ProfileID, @TempName, @Type, @Result, @StartTime, @CompleteTime, @MachineName, @ItemsArchived, @Report)";
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@WorkerResultID", (long?)workerResultID);
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@UserID", (int?)userID);
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@ProfileID", profileID);
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@TempName", 255, tempName);
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@Type", 1, type.ToString());
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@Result", (int?)result);
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@StartTime", (DateTime?)startTime);
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@CompleteTime", (DateTime?)completeTime);
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@MachineName", 255, machineName);
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@ItemsArchived", (int?)itemsArchived);
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@Report", report.StorageSerialize());
                    cmd.ExecuteNonQuery();
                }

                if (profileID != null)
                {
                    using (FbCommand cmd = database.CreateCommand(txn))
                    {
                        cmd.CommandText = "UPDATE Profile SET MostRecentWorkerResultID = @MostRecentWorkerResultID WHERE ProfileID = @ProfileID";
                        FirebirdParameterExtensions.AddEx(cmd.Parameters, "@MostRecentWorkerResultID", (long?)workerResultID);
                        FirebirdParameterExtensions.AddEx(cmd.Parameters, "@ProfileID", profileID);
                        cmd.ExecuteNonQuery();
                    }
                }

                txn.Commit();
            }
        }
    }

    /// <summary>
    /// Loads one worker result's stored report, with its owner's user name and its type. The query
    /// excludes rows with a NULL Report, so such a result raises the same UserErrorException as an
    /// unknown id. The out values get defaults first because the reader may return no row.
    /// </summary>
    public WorkerResultReport WorkerResultDownloadReport(long workerResultID, out string userName, out char type)
    {
        WorkerResultReport res = null;
        userName = null;
        type = '\0';
        using (_xlock.Acquire(false, DefaultTimeout))
        {
            using (DatabaseTransaction txn = database.CreateTransaction(true))
            {
                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    cmd.CommandText = "SELECT w.Report, u.UserName, w.Type FROM WorkerResult w LEFT OUTER JOIN \"USER\" u ON u.UserID = w.UserID WHERE w.WorkerResultID = @WorkerResultID AND w.Report IS NOT NULL";
                    FirebirdParameterExtensions.AddEx(cmd.Parameters, "@WorkerResultID", (long?)workerResultID);
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            res = WorkerResultReport.StorageDeserialize((byte[])reader.GetValue(0));
                            // The LEFT OUTER JOIN yields a NULL user name when the user row no
                            // longer exists; "as string" turns that into null instead of throwing.
                            userName = reader.GetValue(1) as string;
                            type = reader.GetString(2)[0];
                        }
                    }
                }

                txn.Commit();
            }
        }

        if (res == null)
        {
            throw new UserErrorException(SR.RalviRio_RequestedReportNotAvailable);
        }

        return res;
    }

    /// <summary>
    /// Lists worker results joined to their user and profile, filtered by any combination of three
    /// optional conditions. No ORDER BY is added, so rows come in whatever order the database
    /// returns.
    /// </summary>
    public WorkerResultList WorkerResultList(DateRange dateRangeUtc, long? profileID, string userName)
    {
        using (_xlock.Acquire(false, DefaultTimeout))
        {
            WorkerResultList res = new WorkerResultList();
            using (DatabaseTransaction txn = database.CreateTransaction(false))
            {
                using (FbCommand cmd = database.CreateCommand(txn))
                {
                    string commandText = "SELECT w.WorkerResultID, u.UserName, w.ProfileID, p.Name, w.Type, w.Result, w.StartTime, w.CompleteTime, w.MachineName, w.ItemsArchived, w.TempName FROM WorkerResult w " +
                        "LEFT OUTER JOIN \"USER\" u ON u.UserID = w.UserID " +
                        "LEFT OUTER JOIN Profile p ON p.ProfileID = w.ProfileID";

                    List<string> predicates = new List<string>();

                    // Only a Custom range filters, as the half-open interval From <= CompleteTime
                    // < To; every other range type adds no date condition.
                    if (dateRangeUtc.Type == DateRangeType.Custom)
                    {
                        predicates.Add("w.CompleteTime >= @From AND w.CompleteTime < @To");
                        FirebirdParameterExtensions.AddEx(cmd.Parameters, "@From", (DateTime?)dateRangeUtc.FromIncluding);
                        FirebirdParameterExtensions.AddEx(cmd.Parameters, "@To", (DateTime?)dateRangeUtc.ToExcluding);
                    }

                    if (profileID != null)
                    {
                        predicates.Add("w.ProfileID = @ProfileID");
                        FirebirdParameterExtensions.AddEx(cmd.Parameters, "@ProfileID", (long?)profileID.Value);
                    }

                    if (userName != null)
                    {
                        predicates.Add("u.UserName = @UserName");
                        cmd.Parameters.AddWithValue("@UserName", userName);
                    }

                    // Joins the predicates, each in parentheses. Example: profileID and userName
                    // set with a non-custom range give " WHERE (w.ProfileID = @ProfileID) AND
                    // (u.UserName = @UserName)". With no predicates, no WHERE is added.
                    for (int i = 0; i < predicates.Count; ++i)
                    {
                        if (i == 0)
                        {
                            commandText += " WHERE ";
                        }
                        else
                        {
                            commandText += " AND ";
                        }

                        commandText += "(" + predicates[i] + ")";
                    }

                    cmd.CommandText = commandText;
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            WorkerResult item = new WorkerResult();
                            item.WorkerResultID = reader.GetInt64(0);
                            item.UserName = reader.GetValue(1) as string;
                            // ProfileID and TempName can be NULL and are read only when present.
                            // User name, profile name and machine name use "as string" for the
                            // same reason.
                            if (!reader.IsDBNull(2))
                            {
                                item.ProfileID = reader.GetInt64(2);
                            }
                            item.ProfileName = reader.GetValue(3) as string;
                            item.Type = reader.GetString(4)[0];
                            item.Result = (ManagedWorkerResultType)reader.GetInt32(5);
                            item.StartTime = reader.GetDateTime(6);
                            item.CompleteTime = reader.GetDateTime(7);
                            item.MachineName = reader.GetValue(8) as string;
                            item.ItemsArchived = reader.GetInt32(9);
                            if (!reader.IsDBNull(10))
                            {
                                item.TempName = reader.GetString(10);
                            }
                            res.Add(item);
                        }
                    }
                }

                txn.Commit();
            }

            return res;
        }
    }

    /// <summary>
    /// Fetches directory groups through DirectoryServiceRouter while holding _xlock. Any failure is
    /// logged, then rethrown wrapped in an Exception whose message includes the formatted original,
    /// with the original kept as InnerException.
    /// </summary>
    public DirectoryGroup[] DirectoryGetGroups()
    {
        try
        {
            using (_xlock.Acquire(false, DefaultTimeout))
            {
                return DirectoryServiceRouter.GetGroups(this, _productType);
            }
        }
        catch (Exception ex)
        {
            Logger.Exception("RalviRio.DirectoryGetGroups", ex);
            ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
            throw new Exception(SR.RalviRio_DirectoryGetGroupsError(ExceptionFormatter.Format(ex)), ex);
        }
    }

    /// <summary>
    /// Same logging and wrapping as DirectoryGetGroups, but the user lookup runs without taking
    /// _xlock.
    /// </summary>
    public DirectoryUser[] DirectoryGetUsers()
    {
        try
        {
            return DirectoryServiceRouter.GetUserList(this, _productType).ToArray();
        }
        catch (Exception ex)
        {
            Logger.Exception("RalviRio.DirectoryGetUsers", ex);
            ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
            throw new Exception(SR.RalviRio_DirectoryGetUsersError(ExceptionFormatter.Format(ex)), ex);
        }
    }

    /// <summary>
    /// Periodic maintenance. It does nothing in a unit-test context. With a debugger attached, it
    /// runs only if the registry value "Activate Heartbeat", once normalized, equals "true"
    /// ignoring case.
    /// </summary>
    private void Heartbeat(object state)
    {
        if (RuntimeContext.__UnitTestContext)
        {
            return;
        }

        if (System.Diagnostics.Debugger.IsAttached)
        {
            string value = RegistryReader.GetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\zaldatix\\RalviRio Internal", "Activate Heartbeat", RegistryView.Registry32);
            if ((StringNormalizer.Normalize(value)?.Equals("true", StringComparison.InvariantCultureIgnoreCase) != true))
            {
                return;
            }
        }

        // The steps run in this fixed order inside one try. An exception in one step skips the
        // steps after it for this call and is only logged.
        try
        {
            // The thread's UI culture is set to the process UI culture, so localized text produced
            // by the steps below uses it.
            Thread.CurrentThread.CurrentUICulture = MSEnv.ProcessUICulture;
            HeartbeatMaybeCreateFileGroup();
            HeartbeatMaybeDeleteRecentWorkerResults();
            HeartbeatMaybeDeleteJobResults();
            HeartbeatMaybeOnlineUpdateCheck();
            HeartbeatMaybeSendTelemetry();
            HeartbeatMaybeLicenseUpdateCheck();
        }
        catch (Exception ex)
        {
            Logger.ExceptionInContext("RalviRio_", ex, "Heartbeat");
        }
    }

    /// <summary>
    /// Returns at once unless ProductInfo.ProductType is the edition checked below, the settings
    /// enable the check, and nextLicenseUpdateCheck has passed. Trial keys are skipped. Otherwise
    /// the license service is asked whether the current license ID needs an update, and if so a
    /// license is downloaded and validated.
    /// </summary>
    public void HeartbeatMaybeLicenseUpdateCheck()
    {
        if (ProductInfo.ProductType != ProductType.RalviRioEssentials)
        {
            return;
        }

        if (LicenseUpdateCheckSettings.Enabled == false)
        {
            return;
        }

        if (nextLicenseUpdateCheck > DateTime.UtcNow)
        {
            return;
        }

        // The next check time is picked before the try, so a failure waits for that time instead
        // of retrying on the next heartbeat.
        nextLicenseUpdateCheck = DateTimeSerializer.RandomNextDateTime(DateTime.UtcNow, 20 * 60, 4 * 7 * 60);

        try
        {
            // When GetLicenseInfo is unset, the null-conditional call yields null, and the check
            // ends with an error log.
            LicenseDetails info = GetLicenseInfo?.Invoke();
            if (info == null)
            {
                Logger.Error("License Update Check: Could not get current license information.");
                return;
            }

            if (info.IsTrialProductKey)
            {
                return;
            }

            // The current license text is parsed only to obtain its LicenseID for the service
            // query.
            LicenseInfo licenseData = new LicenseInfo();
            // Load the info from the current license file. We need the license ID.
            licenseData.FromString(info.Info);

            bool needsUpdateCheck = LicenseService.CheckLicenseUpdateNeeded(licenseData.LicenseID);
            if (needsUpdateCheck == false)
            {
                return;
            }

            // The product key is trimmed and upper-cased, and the customer name trimmed, before
            // they are sent.
            string productKey = info.ProductKey.Trim().ToUpperInvariant();
            string licenseName = info.CustomerName.Trim();
            string machineName = Environment.MachineName;
            string appVersion = MSEnv.AppVersion;
            string os = MSEnv.OperatingSystemDisplayName;

            string licenseInfo = LicenseService.ActivateLicenseTypeMNonUI(productKey, licenseName, machineName, appVersion, os);
            if (licenseInfo == null)
            {
                Logger.Error("License Update Check: License could not be downloaded.");
                return;
            }

            LicenseInfo licenseDataDownloaded = new LicenseInfo();
            licenseDataDownloaded.FromString(licenseInfo);
            var validationResult = licenseDataDownloaded.ValidateLicense();
            if (validationResult == LicenseInfo.ValidateLicenseResult.LicenseValid)
            {
                // The downloaded license must contain a different set of static settings (per ProductKey type).
                // Doing it this way does not require us checking whether the license is newer/different.
                if (info.EqualityInfo != licenseDataDownloaded.EqualityInfo)
                {
                    LicenseFile.WriteSignedLicense(licenseInfo);

                    Logger.Info("License Update Check: New license written to disk. Clearing cache ...");
                    InvalidateLicenseInfo?.Invoke();
                }
            }
            else
            {
                Logger.Error($"License Update Check: Downloaded license was not usable. Validation result: {validationResult}");
            }
        }
        catch (Exception ex)
        {
            Logger.ExceptionInContext("RalviRio_", ex, "HeartbeatMaybeLicenseUpdateCheck");
        }
    }

    /// <summary>
    /// Checks for updates to RalviRio. Sets <see cref="UpdateStatus"/> when a check was performed.
    /// </summary>
    /// <returns>True when a check was performed; otherwise, false.</returns>
    public bool CheckForUpdates(bool force)
    {
        try
        {
            // force bypasses the NextRun gate; an unforced call before NextRun returns false
            // without contacting anything.
            if (!force && UpdateStatus.NextRun > DateTime.UtcNow)
            {
                return false;
            }

            Logger.Info("Looking for available updates ...");
            // NextRun moves forward before the network call, so an exception from
            // TelemetryUploader still delays the next unforced check, and the method returns
            // false.
            UpdateStatus.NextRun = DateTimeSerializer.RandomNextDateTime(DateTime.UtcNow, 20 * 60, 4 * 7 * 60);
            // When GetLicenseInfo is unset, the null-conditional chain passes a null product key.
            var settings = TelemetryUploader.RalviRioUpdateCheck(
                GetLicenseInfo?.Invoke().ProductKey
                );
            UpdateStatus.FillFromPropertySet(settings);

            return true;
        }
        catch (Exception ex)
        {
            Logger.ExceptionInContext("RalviRio_", ex, "CheckForUpdates");
            return false;
        }
    }

    /// <summary>
    /// Returns at once unless ProductInfo.ProductType is the checked edition and
    /// UpdateCheckSettings.Enabled is true. After a check that actually ran, administrators are
    /// mailed only when an update is available and its version differs from the stored
    /// LatestVersion.
    /// </summary>
    private void HeartbeatMaybeOnlineUpdateCheck()
    {
        if (ProductInfo.ProductType != ProductType.RalviRioEssentials)
        {
            return;
        }

        if (UpdateCheckSettings.Enabled != true)
        {
            // Checks disabled.
            return;
        }

        if (CheckForUpdates(false))
        {
            if (updateStatus.UpdateAvailable != 0)
            {
                // Don't notify when the latest version found, when it's the same version as the last time it was checked for a notification.
                if (updateStatus.Version != UpdateCheckSettings.LatestVersion)
                {
                    try
                    {
                        using (var template = new UpdateReport(GetLicenseInfo?.Invoke(), UserCount() - 1, updateStatus))
                        {
                            MessageSendToAdmins(SR.UpdateAvailableNotificationSubject, MessageFormatter.ToPlainText(template), MessageFormatter.ToHtml(template), attachments: template.Attachments);
                        }

                        // LatestVersion is saved only after the mail is sent. A failed send is
                        // tried again after the next performed check, while a sent notice is not
                        // repeated for the same version.
                        UpdateCheckSettings.LatestVersion = updateStatus.Version;
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionInContext("RalviRio_", ex, "HeartbeatMaybeOnlineUpdateCheck");
                    }
                }
            }
        }
    }

    public string TelemetryGenerateCurrentJSON()
    {
        // InitTelemetry runs first so that telemetry exists before the JSON is generated.
        InitTelemetry();
        return telemetry.GenerateCurrentJSON();
    }

    /// <summary>
    /// Reports enabled exactly when telemetrySettings.Version equals 5, the value that
    /// TelemetrySetEnabled(true) stores. ServiceProviderEdition always reports false without
    /// initializing telemetry.
    /// </summary>
    public bool TelemetryGetEnabled()
    {
        if (ProductInfo.ProductType != ProductType.ServiceProviderEdition)
        {
            InitTelemetry();
            return telemetrySettings.Version == 5;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Stores 5 or 0 in telemetrySettings.Version. On ServiceProviderEdition the call changes
    /// nothing.
    /// </summary>
    public void TelemetrySetEnabled(bool value)
    {
        if (ProductInfo.ProductType != ProductType.ServiceProviderEdition)
        {
            InitTelemetry();
            telemetrySettings.Version = value ? 5 : 0;
        }
    }
}
