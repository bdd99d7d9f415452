/*
 * Applies named version steps to a filegroup database during an upgrade. UpgradeTo runs on a
 * pooled connection supplied by the caller and never commits. Depending on the version it sets the
 * version property, reassigns messages to folders in chunks and then moves or deletes messages in
 * pattern-matched folders, stores an administration password property, or moves that password into
 * the key information file and deletes the property. AfterUpgradeTo runs later without that
 * connection: it either releases the exclusive transaction or adds a creation date when one is
 * missing. Steps that need the service system receive it as the untyped obj and throw when it is
 * null or of another type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common;
using RalviRio.FileGroups;
using RalviRio.FileGroups.FileBased;
using RalviRio.Storage;
using RalviRio.Storage.FirebirdEmbedded;

namespace RalviRio.FileGroups.Firebird
{
    /// <summary>
    /// Stateless; both entry points just dispatch on the version string to the static steps below.
    /// </summary>
    internal sealed class FBUpgrade
    {
        // to version 21
        internal static void UpgradeTo(FirebirdEmbeddedDatabase fdb, PooledFbConnection pooled, object obj, string version)
        {
            // Version strings that match no case fall through to default and change nothing.
            switch (version)
            {
                case UpgradeVersion.V21_RalviRio12:
                    Do_Upgrade_V21(fdb, pooled, obj);
                    break;
                case UpgradeVersion.V21_RalviRio13:
                    Do_Upgrade_V21_V22(fdb, pooled, obj);
                    break;
                case UpgradeVersion.V21_GeneratePassword:
                    Do_Upgrade_V21_AddPassword(fdb, pooled, obj);
                    break;
                case UpgradeVersion.V21_Validation:
                    Do_Upgrade_V21_Obtain_Password(fdb, pooled, obj);
                    break;
                default:
                    break;
            }
        }

        #region upgrade scripts

        private static void Do_Upgrade_V21(FirebirdEmbeddedDatabase fdb, PooledFbConnection pooled, object obj)
        {
            // Legacy databases go through SetVersion and others through SetPersistentVersion; both
            // write the same property name and value.
            if (fdb.IsLegacyDB)
            {
                fdb.SetVersion(pooled, FirebirdFileGroupDatabaseInformation.VersionPropertyName, FirebirdFileGroupDatabaseInformation.VersionValue);
            }
            else
            {
                fdb.SetPersistentVersion(pooled, FirebirdFileGroupDatabaseInformation.VersionPropertyName, FirebirdFileGroupDatabaseInformation.VersionValue);
            }
        }

        private static void Do_Upgrade_V21_V22(FirebirdEmbeddedDatabase fdb, PooledFbConnection pooled, object obj)
        {
            DebugLog.Debug("Migrating database from version 13.x to 13.3");

            RalviRioServiceSystem data = obj as RalviRioServiceSystem;
            // The is check rejects a null obj as well as an object of another type, so data is
            // never null past this point.
            if (!(obj is RalviRioServiceSystem))
            {
                throw new Exception("Unable to retrieve required FilegroupDatabase.");
            }
            Dictionary<long, string> rootNodes = data.GetDirectoryDictionary();

            // enumerate all mids to split
            List<KeyValuePair<long, string>> midRootFolderList = new List<KeyValuePair<long, string>>();
            long maxMid = 0;
            using (DbCommand selectMidCommand = pooled.Command())
            {
                selectMidCommand.CommandText = "SELECT MID, FOLDERID FROM MESSAGES ORDER BY MID";
                using (DbDataReader reader = selectMidCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        long mid = reader.GetInt64(0);
                        long folderId = reader.GetInt64(1);
                        // A message whose FOLDERID has no entry in the dictionary gets a generated
                        // top folder: @~_ followed by the MID, so MID 42 gives @~_42.
                        if (!rootNodes.TryGetValue(folderId, out string topFolder))
                        {
                            topFolder = "@~_" + mid;
                        }

                        midRootFolderList.Add(new KeyValuePair<long, string>(mid, topFolder));

                        maxMid = Math.Max(maxMid, mid);
                    }
                }
            }

            using (DbCommand setPdNextMidCmd = pooled.Command())
            {
                // insert the new table
                setPdNextMidCmd.CommandText = FirebirdFileGroupDatabaseInformation.QueryNextMidTable + maxMid.ToString();
                setPdNextMidCmd.ExecuteNonQuery();
            }

            // sort them by message id
            midRootFolderList.Sort((a, b) => a.Key.CompareTo(b.Key));
            // then add them in ordered bunches
            int chunkSize = FgArrayList.GetChunkSize(midRootFolderList.Count);
            FgArrayList chunkList = new FgArrayList(chunkSize);
            for (int i = 0; i < midRootFolderList.Count; i++)
            {
                chunkList.Add(midRootFolderList[i]);
                // A chunk is flushed when it reaches chunkSize or at the last element: 10 MIDs
                // with a chunk size of 4 give chunks of 4, 4 and 2. With no rows the loop doesn't
                // run and no block executes.
                if (chunkList.Count != chunkSize && i != midRootFolderList.Count - 1)
                {
                    // adding bunches
                    continue;
                }

                // A new folder ID is read from UPGRADEFOLDERIDS for every chunk, after the
                // previous chunk's block has run.
                long nextFolderId = fdb.LastInsertedRowID(pooled, "UPGRADEFOLDERIDS", "nextfolderid");

                using (DbCommand command = fdb.Command(pooled))
                {
                    // The EXECUTE BLOCK header declares input variables bound to the named command
                    // parameters; the body comes from the query constant.
                    command.CommandText = ("EXECUTE BLOCK ( FromFolderID BIGINT = @FromFolderID, ToFolderID BIGINT = @ToFolderID, Count INTEGER = @Count, MIDString BLOB SUB_TYPE TEXT = @Mids) AS BEGIN " + FirebirdFileGroupDatabaseInformation.QueryUpgradeUpdateMessagesInsertFolders + " END");
                    pooled.SetParameterValue(command, "@nextfolderid", nextFolderId);
                    pooled.SetParameterValue(command, "@FromFolderID", chunkList.FromFolderID);
                    pooled.SetParameterValue(command, "@ToFolderID", chunkList.ToFolderID);
                    pooled.SetParameterValue(command, "@Count", chunkList.Count);
                    pooled.SetParameterValue(command, "@Mids", chunkList.GetMids());

                    command.ExecuteNonQuery();
                }

                // The list object is reused for the next chunk.
                chunkList.Clear();
            }

            List<KeyValuePair<long, string>> midTopFolderList = new List<KeyValuePair<long, string>>();
            using (DbCommand selectMidCommand = pooled.Command())
            {
                // Second pass: it collects messages whose folder PATH matches the LIKE pattern
                // '_~@%', where a leading underscore matches any single character.
                selectMidCommand.CommandText = "SELECT M.MID, M.FOLDERID FROM MESSAGES M JOIN FOLDERS F ON M.FOLDERID = F.FOLDERID WHERE F.FOLDERID IN (SELECT FOLDERID FROM FOLDERS WHERE PATH like '_~@%')";
                using (DbDataReader reader = selectMidCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        long mid = reader.GetInt64(0);
                        long folderID = reader.GetInt64(1);
                        // Looks up the path by FOLDERID; a miss leaves path null, and that message
                        // is deleted below.
                        rootNodes.TryGetValue(folderID, out string path);

                        midTopFolderList.Add(new KeyValuePair<long, string>(mid, path));
                    }
                }
            }

            foreach (KeyValuePair<long, string> kvp in midTopFolderList)
            {
                // A found path moves the message into the folder with that exact PATH. Exactly one
                // row must change, otherwise the whole step throws.
                if (kvp.Value != null)
                {
                    using (DbCommand command = pooled.Command())
                    {
                        command.CommandText = "UPDATE MESSAGES SET FOLDERID = (SELECT FOLDERID FROM FOLDERS WHERE PATH = @Path) WHERE MID = @ID;";
                        pooled.SetParameterValue(command, "@Path", kvp.Value);
                        pooled.SetParameterValue(command, "@ID", kvp.Key);

                        if (command.ExecuteNonQuery() != 1)
                        {
                            throw new Exception("Error during removing of root nodes.");
                        }
                    }

                    continue;
                }

                // Messages with no path are deleted, and again exactly one row must be affected.
                using (DbCommand cmd = pooled.Command())
                {
                    cmd.CommandText = "DELETE FROM MESSAGES WHERE MID = @ID;";
                    pooled.SetParameterValue(cmd, "@ID", kvp.Key);

                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        throw new Exception("Error during removing of messages without root node.");
                    }
                }
            }
        }

        /// <summary>
        /// First runs the property query chosen by the legacy flag, then inserts the administration
        /// password property.
        /// </summary>
        private static void Do_Upgrade_V21_AddPassword(FirebirdEmbeddedDatabase fdb, PooledFbConnection pooled, object obj)
        {
            RalviRioServiceSystem data = obj as RalviRioServiceSystem;
            if (!(obj is RalviRioServiceSystem))
            {
                throw new Exception("Unable to retrieve required FilegroupDatabase.");
            }

            string process;
            if (fdb.IsLegacyDB)
            {
                process = FirebirdFileGroupDatabaseInformation.QuerySetLegacyFilegroupProperty;
            }
            else
            {
                process = FirebirdFileGroupDatabaseInformation.QuerySetFilegroupProperty;
            }

            using (DbCommand setFilegroupPropertyCmd = pooled.Command())
            {
                setFilegroupPropertyCmd.CommandText = process;
                setFilegroupPropertyCmd.ExecuteNonQuery();
            }

            using (DbCommand insertPasswordCmd = pooled.Command())
            {
                insertPasswordCmd.CommandText = FirebirdFileGroupDatabaseInformation.QueryInsertFilegroupProperty;
                pooled.SetParameterValue(insertPasswordCmd, "@NAME", FirebirdFileGroupDatabaseInformation.FilegroupPropertyNames.AdministrationPassword);
                // Uses the service's encrypted backup password; when that is null or empty, 32
                // random bytes are Base64-encoded into a 44-character value.
                string value = data.GetEncryptedBackupPassword();
                if (string.IsNullOrEmpty(value))
                {
                    System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create();
                    byte[] byteArray = new byte[32];
                    rng.GetBytes(byteArray);
                    value = Convert.ToBase64String(byteArray);
                }
                pooled.SetParameterValue(insertPasswordCmd, "@VALUE", value);

                // If the insert affects no rows, the same command, with the same parameters still
                // bound, is run again with different query text.
                if (insertPasswordCmd.ExecuteNonQuery() == 0)
                {
                    insertPasswordCmd.CommandText = FirebirdFileGroupDatabaseInformation.QueryInsertFilegroupPropertyTable;
                    insertPasswordCmd.ExecuteNonQuery();
                }
            }
        }

        private static void Do_Upgrade_V21_Obtain_Password(FirebirdEmbeddedDatabase fdb, PooledFbConnection pooled, object obj)
        {
            RalviRioServiceSystem data = obj as RalviRioServiceSystem;
            if (!(obj is RalviRioServiceSystem))
            {
                throw new Exception("Unable to retrieve required FilegroupDatabase.");
            }

            // A missing or blank property aborts before the key file is touched or the property is
            // deleted.
            string encryptedPassword = fdb.GetProperty(pooled, FirebirdFileGroupDatabaseInformation.FilegroupPropertyNames.AdministrationPassword);
            if (string.IsNullOrWhiteSpace(encryptedPassword))
            {
                throw new Exception("Unable to retrieve encypted administration password from filegroup.");
            }

            // The property must be Base64; invalid text throws FormatException. The delete comes
            // after this write, so a failing write leaves the property in place.
            data.KeyManagement.WriteKeyInformation(fdb.FullPath, Convert.FromBase64String(encryptedPassword));

            using (DbCommand setfilegroupcmd = pooled.Command())
            {
                setfilegroupcmd.CommandText = FirebirdFileGroupDatabaseInformation.QueryDeleteFilegroupProperty;
                setfilegroupcmd.ExecuteNonQuery();
            }
        }

        // store another property in the filegroup database to determine the time of creation since the file doesn't contain this information yet
        internal static void AfterUpgradeTo(FirebirdEmbeddedDatabase fdb, string version)
        {
            // Only two versions have a follow-up step; any other value does nothing.
            switch (version)
            {
                case UpgradeVersion.V21_RalviRio12:
                    Do_AfterUpgrade_V21(fdb);
                    break;
                case UpgradeVersion.V21_Validation:
                    Do_After_Upgrade_V21_V22(fdb);
                    break;
                default:
                    break;
            }
        }

        private static void Do_AfterUpgrade_V21(FirebirdEmbeddedDatabase fdb)
        {
            // Releases the exclusive transaction held on this database after the version has been
            // set.
            fdb.ReleaseExclusiveTransaction();
        }

        // append filegroup date-creation database property
        private static void Do_After_Upgrade_V21_V22(FirebirdEmbeddedDatabase fdb)
        {
            // Unlike the UpgradeTo steps, this opens its own pooled connection and commits it.
            using (PooledFbConnection pooled = fdb.Pooled(true))
            {
                using (DbCommand cmd = pooled.Command())
                {
                    cmd.CommandText = "SELECT V.PROPTEXT FROM PROPERTIES V WHERE V.PROPNAME = '" + FileBasedFilegroupDatabase.CreationDate + "';";
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        // The current UTC time is written only when no CreationDate row exists, so
                        // an existing date is kept.
                        if (!reader.Read())
                        {
                            DebugLog.Debug("Adding creation time for database file ...");
                            fdb.SetProperty(pooled, FileBasedFilegroupDatabase.CreationDate,
                                RalviRio.Common.Utilities.DateAndTime.ToIso8601(DateTime.UtcNow));
                        }
                    }
                }

                // commit transaction
                pooled.Commit();
            }
        }

        #endregion upgrade scripts
    }
}
