/*
 * Applies version-specific schema and data changes to a file group database. BeforeCommit runs the
 * step for a version tag inside the given transaction, and AfterCommit runs the step that takes
 * only the database; unknown tags do nothing in either. F12 makes MIMEENTITY.HEADERSTRING nullable
 * and then closes the connection. F13B converts legacy folder and search index data, and F13C
 * makes SearchIndex.Name required and stores a master key. F14 moves that key into a derived key
 * file, and afterwards sets a milestone if the store has no mails.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

internal sealed class FileGroupUpgrader
{
    #region constants

    public const string SqlScriptsNamespace = "RalviRio.FileGroups.Firebird.SQL"; // DO NOT LOCALIZE

    #endregion

    #region static methods

    /// <summary>
    /// Dispatches on the exact, case-sensitive tag. obj is passed through untyped, and for F13B,
    /// F13C and F14 it must be a FileGroupHost.
    /// </summary>
    internal static void BeforeCommit(FirebirdDatabase db,
        DatabaseTransaction tx,
        object obj,
        string upgradingVersion)
    {
        switch (upgradingVersion)
        {
            case "F12":
                UpgradeF12(db, tx, obj);
                break;
            case "F13B":
                UpgradeF13B(db, tx, obj);
                break;
            case "F13C":
                UpgradeF13C(db, tx, obj);
                break;
            case "F14":
                UpgradeF14(db, tx, obj);
                break;
        }
    }

    /// <summary>
    /// Only F12 and F14 have steps here.
    /// </summary>
    internal static void AfterCommit(FirebirdDatabase db, string upgradingVersion)
    {
        switch (upgradingVersion)
        {
            case "F12":
                UpgradeF12AfterCommit(db);
                break;
            case "F14":
                UpgradeF14AfterCommit(db);
                break;
        }
    }
    #endregion

    #region F12
    /// <summary>
    /// Legacy databases use the V2 helper and all others the V3 helper to drop the required flag on
    /// MIMEENTITY.HEADERSTRING, in the upgrade transaction.
    /// </summary>
    private static void UpgradeF12(FirebirdDatabase db, DatabaseTransaction tx, object obj)
    {
        if (db.IsLegacyDB)
        {
            db.MakeColumnNullableV2(tx, "MIMEENTITY", "HEADERSTRING");
        }
        else
        {
            db.MakeColumnNullableV3(tx, "MIMEENTITY", "HEADERSTRING");
        }
    }

    /// <summary>
    /// This runs with no transaction of this upgrade left open, as the F12 change has already been
    /// committed.
    /// </summary>
    private static void UpgradeF12AfterCommit(FirebirdDatabase db)
    {
        // alter column alters meta data, better force a reconnect 
        db.Close();
    }
    #endregion

    #region F13B -> F13C

    /// <summary>
    /// Reads every FolderID used in Mail and names each one from the host's legacy folder list. It
    /// then restarts the folder generator and packs the (ID, name) pairs into FolderCmb rows.
    /// Finally it renames SearchIndex rows from the legacy list or deletes them. All work uses the
    /// given transaction.
    /// </summary>
    private static void UpgradeF13B(FirebirdDatabase db, DatabaseTransaction tx, object obj)
    {
        Logger.Info(
            "File group upgrade for F13B->F13C. Retrieving legacy folderinformation");
        var host = obj as FileGroupHost;
        // Anything other than a FileGroupHost, including null, throws before any change.
        if (obj as FileGroupHost == null)
        {
            throw new Exception("Missing file group host for upgrade");
        }

        var legacyFolder = host.GetLegacyFolderList();

        var folders = new List<KeyValuePair<long, string>>();
        long maxFolderIdInUse = 0;

        using (var cmd = tx.CreateCommand())
        {
            cmd.CommandText = "SELECT DISTINCT FOLDERID FROM MAIL";
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var folderId = reader.GetInt64(0);
                    string folderName;
                    if (!legacyFolder.TryGetValue(folderId, out folderName))
                    {
                        // A FolderID missing from the legacy list still gets an entry, named with
                        // a fixed prefix plus 'Folder' and the ID; for example, ID 42 ends in
                        // 'Folder42'.
                        folderName = "d9381ad4-8df2-4bbd-9ca0-f7b8d72c6e04/Folder" + folderId;
                    }

                    folders.Add(new KeyValuePair<long, string>(folderId, folderName));
                    // maxFolderIdInUse stays 0 when Mail is empty.
                    maxFolderIdInUse = Math.Max(maxFolderIdInUse, folderId);
                }
            }
        }

        using (var cmd = tx.CreateCommand())
        {
            // Restarts the generator at the highest FolderID found, so generated folder IDs
            // continue from the ones already in use.
            cmd.CommandText =
                "ALTER SEQUENCE FOLDER_FOLDERID_GEN RESTART WITH " +
                maxFolderIdInUse;
            cmd.ExecuteNonQuery();
        }

        // Sorting by ID before batching puts neighbouring IDs into the same FolderCmb row.
        folders.Sort((a, b) => a.Key.CompareTo(b.Key));

        // A row is written when cmbFolder.Count reaches perInsert or at the last folder, so 25
        // folders at 10 per insert give rows of 10, 10 and 5. With no folders, no row is written.
        var perInsert = FolderCombiner.GetBestCount(folders.Count);
        var cmbFolder = new FolderCombiner(perInsert);
        for (var i = 0; i < folders.Count; i++)
        {
            cmbFolder.Add(folders[i]);
            if (cmbFolder.Count == perInsert || i == folders.Count - 1)
            {
                var id = db.CreateID(tx, "FolderCmb", "FolderCmbID");
                using (var cmd = db.CreateCommand(tx))
                {
                    cmd.CommandText =
                        "INSERT INTO FolderCmb (FolderCmbID, FromFolderID, ToFolderID, FolderCount, Folders) VALUES (@FolderCmbID, @FromFolderID, @ToFolderID, @FolderCount, @Folders)";
                    tx.AddParameterWithValue(cmd, "@FolderCmbID", id);
                    tx.AddParameterWithValue(cmd, "@FromFolderID", cmbFolder.FromFolderID);
                    tx.AddParameterWithValue(cmd, "@ToFolderID", cmbFolder.ToFolderID);
                    tx.AddParameterWithValue(cmd, "@FolderCount", cmbFolder.Count);
                    tx.AddParameterWithValue(cmd, "@Folders", cmbFolder.Serialize());
                    cmd.ExecuteNonQuery();
                }
                cmbFolder.Clear();
            }
        }

        // All SearchIndex rows are collected before any is changed. A FolderID missing from the
        // legacy list leaves the name null.
        var searchindexsToUpdate = new List<KeyValuePair<long, string>>();

        using (var cmd = tx.CreateCommand())
        {
            cmd.CommandText = "SELECT SEARCHINDEXID, FOLDERID FROM SEARCHINDEX";
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var searchindexId = reader.GetInt64(0);
                    var folderId = reader.GetInt64(1);
                    string folder;
                    legacyFolder.TryGetValue(folderId, out folder);
                    searchindexsToUpdate.Add(new KeyValuePair<long, string>(searchindexId, folder));
                }
            }
        }

        // update search index            
        foreach (var searchindexToUpdate in searchindexsToUpdate)
        {
            // Rows with a legacy name are renamed and the others deleted. Either statement must
            // affect exactly one row, or the upgrade throws.
            if (searchindexToUpdate.Value != null)
            {
                using (var cmd = tx.CreateCommand())
                {
                    cmd.CommandText = "UPDATE SEARCHINDEX SET NAME = @Name WHERE SEARCHINDEXID = @SearchIndexID";
                    tx.AddParameterWithValue(cmd, "@Name", searchindexToUpdate.Value);
                    tx.AddParameterWithValue(cmd, "@SearchIndexID", searchindexToUpdate.Key);
                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        throw new Exception("Search index table upgrade failed (UPDATE affected != 1 rows).");
                    }
                }
                continue;
            }

            using (var cmd = tx.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM SEARCHINDEX WHERE SEARCHINDEXID = @SearchIndexID";
                tx.AddParameterWithValue(cmd, "@SearchIndexID", searchindexToUpdate.Key);
                if (cmd.ExecuteNonQuery() != 1)
                {
                    throw new Exception("Search index table upgrade failed (DELETE affected != 1 rows).");
                }
            }
        }
    }

    #endregion

    #region F13C

    /// <summary>
    /// 1. Set SearchIndex.Name NOT NULL
    /// 2. Saves SecurityKey as a global property
    /// </summary>
    private static void UpgradeF13C(FirebirdDatabase db, DatabaseTransaction tx, object obj)
    {
        var host = obj as FileGroupHost;
        if (host == null)
        {
            throw new Exception("missing filegroup host for upgrade");
        }

        string query;
        // Legacy databases set the required flag directly in RDB$RELATION_FIELDS; the others use
        // ALTER TABLE.
        if (db.IsLegacyDB)
        {
            query = "UPDATE RDB$RELATION_FIELDS SET RDB$NULL_FLAG = 1 WHERE RDB$FIELD_NAME = 'NAME' AND RDB$RELATION_NAME = 'SEARCHINDEX'";
        }
        else
        {
            query = "ALTER TABLE SEARCHINDEX ALTER NAME SET NOT NULL;";
        }
        using (var cmd = tx.CreateCommand())
        {
            cmd.CommandText = query;
            cmd.ExecuteNonQuery();
        }

        // The key is written over an existing fileGroup.securityKey row and inserted only when the
        // update matched no row. Both parameters stay bound for the insert.
        using (var cmd = tx.CreateCommand())
        {
            cmd.CommandText = "UPDATE GlobalProperty SET \"VALUE\" = @Value WHERE GlobalPropertyID = @GlobalPropertyID";
            tx.AddParameterWithValue(cmd, "@GlobalPropertyID", "fileGroup.securityKey");
            // The host's legacy master key is used if it is present. Otherwise a random 32-byte
            // key is created and stored as 44 base64 characters.
            var securityKey = host.GetLegacyMasterKey();
            if (string.IsNullOrEmpty(securityKey))
            {
                // nothing found, create a new master key
                using (var rng = RandomNumberGenerator.Create())
                {
                    var key = new byte[32];
                    rng.GetBytes(key);
                    securityKey = Convert.ToBase64String(key);
                }
            }

            tx.AddParameterWithValue(cmd, "@Value", securityKey);
            if (cmd.ExecuteNonQuery() == 0)
            {
                cmd.CommandText = "INSERT INTO GlobalProperty (GlobalPropertyID, \"VALUE\") VALUES (@GlobalPropertyID, @Value)";
                cmd.ExecuteNonQuery();
            }
        }
    }
    #endregion

    #region F14

    /// <summary>
    /// Reads fileGroup.securityKey in the transaction, creates a derived key file for the
    /// database's full path from the decoded bytes, then deletes that property row. A missing host
    /// or a blank key throws before anything changes.
    /// </summary>
    private static void UpgradeF14(FirebirdDatabase db, DatabaseTransaction tx, object obj)
    {
        var host = obj as FileGroupHost;
        if (host == null)
        {
            throw new Exception("missing filegroup host for upgrade");
        }
        var encryptionKey = db.GetGlobalProperty(tx, "fileGroup.securityKey");
        if (string.IsNullOrWhiteSpace(encryptionKey))
        {
            throw new Exception("missing encryptionKey for upgrade");
        }

        // The key file is created before the DELETE, so if creating it throws, the property row is
        // still in place.
        host.KeyManagement.CreateDerivedKeyFile(db.FullPath,
            Convert.FromBase64String(encryptionKey));

        using (var cmd = tx.CreateCommand())
        {
            cmd.CommandText = "DELETE FROM GLOBALPROPERTY WHERE GLOBALPROPERTYID = 'fileGroup.securityKey'";
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Opens its own transaction after the upgrade commit and probes for any single Mail row. It
    /// writes dbversion.milestone2011 with the current UTC time only when Mail is empty.
    /// </summary>
    private static void UpgradeF14AfterCommit(FirebirdDatabase db)
    {
        //Establish milestone for storages where F10 or later wasn't reached
        using (var tx = db.CreateTransaction(true))
        {
            using (var cmd = tx.CreateCommand())
            {
                cmd.CommandText = "SELECT MAILID FROM MAIL ROWS 1 TO 1";
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        Logger.Info("No mails found. Setting recovery records milestone.");
                        //No mails in storage - set the milestone today
                        db.SetGlobalProperty(tx, "dbversion.milestone2011", DateSerializer.Serialize(DateTime.UtcNow));
                    }
                }
            } 
            // Committed whether or not the property was set.
            tx.Commit();
        }
    }

    #endregion
}
