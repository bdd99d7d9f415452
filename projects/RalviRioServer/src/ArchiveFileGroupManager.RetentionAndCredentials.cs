/*
 * Stores and reads the server's job-result report text, retention policies, credentials and
 * auto-create store settings, and renews the key files of internal file groups. Most public
 * methods first take _xlock through Acquire with a name for the caller, then open a database
 * transaction and call Commit only after their commands succeed. An exception thrown earlier
 * therefore leaves the transaction uncommitted. The update and license check settings are built
 * lazily from Properties and then cached. Nested FolderTree and the context classes turn
 * enumerated folder names into a limited-depth tree of FolderTreeNode objects, or hold small
 * pieces of state as shared references.
 */
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

#nullable enable

internal sealed partial class ArchiveFileGroupManager : IDisposable, IInstanceInfo
{
    /// <summary>
    /// Public tag for the SHA1-based password format. As static readonly rather than const, other
    /// assemblies read its value at run time instead of embedding a copy when they compile.
    /// </summary>
    public static readonly string PasswordTypeSHA1 = "SHA1-1";

    /// <summary>
    /// Tag for the PBKDF2-based format, declared the same way as the SHA1 tag.
    /// </summary>
    public static readonly string PasswordTypePBKDF2 = "PBKDF2-1";

    /// <summary>
    /// Static, so every ArchiveFileGroupManager in the process shares this one UpdateStatus;
    /// HeartbeatMaybeOnlineUpdateCheck reads its UpdateAvailable and Version.
    /// </summary>
    private static readonly UpdateStatus updateStatus = new UpdateStatus();

    /// <summary>
    /// Builds one text from a JOBRESULT row: terminal output first, then the job's own output, with
    /// a blank line between them when both are non-blank. Example: terminal "T" and job output "J"
    /// give "T", two newlines, "J"; a blank terminal output with "J" gives just "J".
    /// </summary>
    public string JobResultDownload(long jobResultId)
    {
        string result = null;
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "JobResultDownload"))
        {
            using (DatabaseTransaction transaction = database.CreateTransaction(true))
            {
                using (FbCommand fbCommand = database.CreateCommand(transaction))
                {
                    fbCommand.CommandText = "SELECT JOBRESULTOUTPUT, TERMINALOUTPUT FROM JOBRESULT WHERE JOBRESULTID = @JobResultId";
                    FirebirdParameterExtensions.AddEx(fbCommand.Parameters, "@JobResultId", jobResultId);
                    using (FbDataReader fbDataReader = fbCommand.ExecuteReader())
                    {
                        if (fbDataReader.Read())
                        {
                            string jobResultOutput = fbDataReader.GetString(0);
                            string terminalOutput = fbDataReader.GetString(1);
                            if (!string.IsNullOrWhiteSpace(terminalOutput))
                            {
                                result = terminalOutput;
                            }
                            if (!string.IsNullOrWhiteSpace(jobResultOutput))
                            {
                                // The separator is added only when terminal text was already
                                // taken, so a lone job output never starts with blank lines.
                                if (!string.IsNullOrWhiteSpace(result))
                                {
                                    result += Environment.NewLine + Environment.NewLine;
                                }
                                // Appending to a null string is legal in C# and yields just
                                // jobResultOutput.
                                result += jobResultOutput;
                            }
                        }
                    }
                }
                transaction.Commit();
            }
        }
        // A missing row or two blank columns both leave result null. The error is raised only
        // after the lock and the committed transaction are released.
        if (result == null)
        {
            throw new UserErrorException(SR.RalviRio_RequestedReportNotAvailable);
        }
        return result;
    }

    /// <summary>
    /// Renews the key file of each eligible file group and reports each success. A failure is
    /// logged and collected but not rethrown, so one bad group doesn't stop the loop over the rest.
    /// </summary>
    public void EnsureKeyFilesAreCurrent()
    {
        List<Exception> errors = new List<Exception>();
        FileGroupList fileGroups = FileGroupList(false);
        for (int i = 0; i < fileGroups.Count; i++)
        {
            FileGroup fileGroup = fileGroups[i];
            // Eligible means a non-default RequestedState, an internal file group, and either no
            // error or an error whose kind isn't Foreign.
            if (fileGroup.RequestedState != default && (fileGroup.Error == null || fileGroup.ErrorKind != FileGroupErrorKind.Foreign) && fileGroup.Properties.IsInternalFileGroup)
            {
                try
                {
                    keyManagement.EnsureKeyFileIsCurrent(fileGroup.Properties.DatabaseFilePath, null);
                    ProgressReporter.WriteLine(SR.StoreRenewMasterKeyFilegroupFileRenewed(fileGroup.Name));
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    errors.Add(ex);
                }
            }
        }
        // The collected exceptions are used only for this count. Any failure triggers one
        // FileGroupClearAndSynchronize after the loop, and the method still returns normally.
        if (errors.Count > 0)
        {
            FileGroupClearAndSynchronize();
        }
    }

    /// <summary>
    /// Built from Properties on first read. The lock makes concurrent first reads create only one
    /// instance, and every later read returns that same cached object.
    /// </summary>
    public UpdateCheckSettings UpdateCheckSettings
    {
        get
        {
            lock (lockUpdateCheckSettings)
            {
                if (updateCheckSettings == null)
                {
                    updateCheckSettings = new UpdateCheckSettings(Properties);
                }
                return updateCheckSettings;
            }
        }
    }

    /// <summary>
    /// Same lazy, lock-guarded caching as UpdateCheckSettings, with its own lock object so the two
    /// getters don't wait on each other.
    /// </summary>
    public LicenseUpdateCheckSettings LicenseUpdateCheckSettings
    {
        get
        {
            lock (lockLicenseUpdateCheckSettings)
            {
                if (licenseUpdateCheckSettings == null)
                {
                    licenseUpdateCheckSettings = new LicenseUpdateCheckSettings(Properties);
                }
                return licenseUpdateCheckSettings;
            }
        }
    }

    /// <summary>
    /// Saves the whole policy set as the UTF-8 bytes of its serialized text in GLOBALBINARY under
    /// the fixed key compliance.RetentionPolicies. UPDATE OR INSERT ... MATCHING overwrites an
    /// existing row or adds one, so repeated writes keep a single row.
    /// </summary>
    public void RetentionPoliciesWrite(RetentionPolicies retentionPolicies)
    {
        using (DatabaseTransaction transaction = database.CreateTransaction(true))
        {
            using (FbCommand fbCommand = database.CreateCommand(transaction))
            {
                fbCommand.CommandText = "UPDATE OR INSERT INTO GLOBALBINARY (GLOBALBINARYID, \"DATA\") VALUES (@GlobalBinaryID, @Data) MATCHING (GLOBALBINARYID)";
                fbCommand.Parameters.AddWithValue("@GlobalBinaryID", "compliance.RetentionPolicies");
                fbCommand.Parameters.AddWithValue("@Data", Encoding.UTF8.GetBytes(retentionPolicies.Serialize(false)));
                fbCommand.ExecuteNonQuery();
            }
            transaction.Commit();
        }
    }

    /// <summary>
    /// Reads the row that RetentionPoliciesWrite stores and deserializes it. When no row exists or
    /// its DATA is null, a new empty RetentionPolicies is returned, so callers never receive null.
    /// </summary>
    public RetentionPolicies RetentionPoliciesRead()
    {
        RetentionPolicies policies = null;
        using (DatabaseTransaction transaction = database.CreateTransaction(false))
        {
            using (FbCommand fbCommand = database.CreateCommand(transaction))
            {
                fbCommand.CommandText = "SELECT \"DATA\" FROM GLOBALBINARY WHERE GLOBALBINARYID = @GlobalBinaryID";
                fbCommand.Parameters.AddWithValue("@GlobalBinaryID", "compliance.RetentionPolicies");
                // SequentialAccess requires columns to be read in order; only column 0 is read, so
                // the restriction costs nothing here.
                using (FbDataReader fbDataReader = fbCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    if (fbDataReader.Read())
                    {
                        byte[] fieldValue = fbDataReader.GetFieldValue<byte[]>(0);
                        if (fieldValue != null)
                        {
                            policies = RetentionPolicies.Deserialize(Encoding.UTF8.GetString(fieldValue));
                        }
                    }
                }
                transaction.Commit();
            }
        }
        return policies ?? new RetentionPolicies();
    }

    /// <summary>
    /// Holds _xlock while the file group for gid is fetched and asked whether message mid may be
    /// deleted. The file group decides and fills retentionPolicy.
    /// </summary>
    public bool RetentionPoliciesCanDeleteMessage(RetentionPolicies retentionPolicies, int gid, long mid, out RetentionPolicy retentionPolicy)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "RetentionPoliciesCanDeleteMessage"))
        {
            return GetFileGroupForRead(gid).RetentionPoliciesCanDeleteMessage(retentionPolicies, mid, out retentionPolicy);
        }
    }

    /// <summary>
    /// Same delegation for a whole search index. maydelete is produced by the file group and pairs
    /// each long key with the policy that allows the deletion.
    /// </summary>
    public void RetentionPoliciesProcess(RetentionPolicies retentionPolicies, int gid, int searchIndexId, out Dictionary<long, RetentionPolicy> maydelete)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "RetentionPoliciesProcess"))
        {
            GetFileGroupForRead(gid).RetentionPoliciesProcess(retentionPolicies, searchIndexId, out maydelete);
        }
    }

    /// <summary>
    /// Same pattern again, returning the keep, maximum-keep and delete policies that the file group
    /// finds for message mid.
    /// </summary>
    public void RetentionPoliciesGetRetentionDetails(RetentionPolicies retentionPolicies, int gid, long mid, out RetentionPolicy keepPolicy, out RetentionPolicy maximumKeepPolicy, out RetentionPolicy deletePolicy)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "RetentionPoliciesGetRetentionDetails"))
        {
            GetFileGroupForRead(gid).RetentionPoliciesGetRetentionDetails(retentionPolicies, mid, out keepPolicy, out maximumKeepPolicy, out deletePolicy);
        }
    }

    /// <summary>
    /// Loads every CREDENTIAL row in one read transaction. Setting is deserialized only for
    /// SignedEnvelope and Office365_Modern; rows of any other type keep the Setting that a new
    /// Credential starts with.
    /// </summary>
    public CredentialList CredentialsGet()
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "CredentialsGet"))
        {
            CredentialList credentials = new ();
            using (DatabaseTransaction transaction = database.CreateTransaction(false))
            {
                using (FbCommand fbCommand = database.CreateCommand(transaction))
                {
                    fbCommand.CommandText = "SELECT CREDENTIALID, CREDENTIALTYPE, DESCRIPTION, SETTINGS FROM CREDENTIAL";
                    using (FbDataReader fbDataReader = fbCommand.ExecuteReader())
                    {
                        while (fbDataReader.Read())
                        {
                            Credential credential = new ();
                            credential.CredentialId = fbDataReader.GetInt64(0);
                            // The stored integer is cast straight to CredentialType, so a value
                            // with no named member still produces a Credential, and the switch
                            // below matches no case for it.
                            credential.Type = (CredentialType)fbDataReader.GetInt32(1);
                            credential.Description = fbDataReader.GetString(2);
                            switch (credential.Type)
                            {
                                case CredentialType.SignedEnvelope:
                                    credential.Setting = SignedEnvelopeSettings.Deserialize(fbDataReader.GetString(3));
                                    break;
                                case CredentialType.Office365_Modern:
                                    credential.Setting = Office365Credentials.Deserialize(fbDataReader.GetString(3));
                                    break;
                            }
                            credentials.Add(credential);
                        }
                    }
                }
                transaction.Commit();
            }
            return credentials;
        }
    }

    /// <summary>
    /// Same column mapping as CredentialsGet for one id. The loop keeps the last row it reads. With
    /// no row, credential stays null, and CredentialNotFound is thrown after the transaction has
    /// committed.
    /// </summary>
    public Credential CredentialGet(long credentialID)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "CredentialGet"))
        {
            Credential credential = null;
            using (DatabaseTransaction transaction = database.CreateTransaction(false))
            {
                using (FbCommand fbCommand = database.CreateCommand(transaction))
                {
                    fbCommand.CommandText = "SELECT CREDENTIALID, CREDENTIALTYPE, DESCRIPTION, SETTINGS FROM CREDENTIAL WHERE CREDENTIALID = @CredentialID";
                    fbCommand.Parameters.AddWithValue("@CredentialID", credentialID);
                    using (FbDataReader fbDataReader = fbCommand.ExecuteReader())
                    {
                        while (fbDataReader.Read())
                        {
                            credential = new ();
                            credential.CredentialId = fbDataReader.GetInt64(0);
                            credential.Type = (CredentialType)fbDataReader.GetInt32(1);
                            credential.Description = fbDataReader.GetString(2);
                            switch (credential.Type)
                            {
                                case CredentialType.Office365_Modern:
                                    credential.Setting = Office365Credentials.Deserialize(fbDataReader.GetString(3));
                                    break;
                                case CredentialType.SignedEnvelope:
                                    credential.Setting = SignedEnvelopeSettings.Deserialize(fbDataReader.GetString(3));
                                    break;
                            }
                        }
                    }
                }
                transaction.Commit();
            }
            if (credential == null)
            {
                throw new ServerException(SR.CredentialNotFound(credentialID));
            }
            return credential;
        }
    }

    /// <summary>
    /// The new id comes from database.CreateID inside the same transaction as the INSERT, so the id
    /// and the row commit together. Setting.Serialize is called unconditionally, so Setting must be
    /// non-null. The passed-in object itself is returned.
    /// </summary>
    public Credential CredentialAdd(Credential credential)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "CredentialAdd"))
        {
            using (DatabaseTransaction transaction = database.CreateTransaction(true))
            {
                using (FbCommand fbCommand = database.CreateCommand(transaction))
                {
                    long credentialID = database.CreateID(transaction, "CREDENTIAL", "CREDENTIALID");
                    fbCommand.CommandText = "INSERT INTO CREDENTIAL (CREDENTIALID, CREDENTIALTYPE, DESCRIPTION, SETTINGS) VALUES (@CredentialID, @CredentialType, @Description, @Settings)";
                    fbCommand.Parameters.AddWithValue("@CredentialID", credentialID);
                    fbCommand.Parameters.AddWithValue("@CredentialType", (int)credential.Type);
                    fbCommand.Parameters.AddWithValue("@Description", credential.Description);
                    fbCommand.Parameters.AddWithValue("@Settings", credential.Setting.Serialize());
                    fbCommand.ExecuteNonQuery();
                    // Set only after ExecuteNonQuery succeeds, so a failed insert leaves the
                    // caller's CredentialId unchanged.
                    credential.CredentialId = credentialID;
                }
                transaction.Commit();
            }
        }
        return credential;
    }

    /// <summary>
    /// Changes only DESCRIPTION. An affected-row count other than one throws CredentialNotFound
    /// before Commit, so nothing is committed for an unknown id.
    /// </summary>
    public void CredentialChangeDescription(long credentialID, string description)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "CredentialChangeDescription"))
        {
            using (DatabaseTransaction transaction = database.CreateTransaction(true))
            {
                using (FbCommand fbCommand = database.CreateCommand(transaction))
                {
                    fbCommand.CommandText = "UPDATE CREDENTIAL SET DESCRIPTION = @Description WHERE CREDENTIALID = @CredentialID";
                    fbCommand.Parameters.AddWithValue("@CredentialID", credentialID);
                    fbCommand.Parameters.AddWithValue("@Description", description);
                    if (fbCommand.ExecuteNonQuery() != 1)
                    {
                        throw new ServerException(SR.CredentialNotFound(credentialID));
                    }
                }
                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Replaces the serialized SETTINGS text and leaves CREDENTIALTYPE unchanged; readers pick the
    /// deserializer from that stored type. The not-found check matches CredentialChangeDescription.
    /// </summary>
    public void CredentialChangeSettings(long credentialID, CredentialSetting setting)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "CredentialChangeSettings"))
        {
            using (DatabaseTransaction transaction = database.CreateTransaction(true))
            {
                using (FbCommand fbCommand = database.CreateCommand(transaction))
                {
                    fbCommand.CommandText = "UPDATE CREDENTIAL SET SETTINGS = @Setting WHERE CREDENTIALID = @CredentialID";
                    fbCommand.Parameters.AddWithValue("@CredentialID", credentialID);
                    fbCommand.Parameters.AddWithValue("@Setting", setting.Serialize());
                    if (fbCommand.ExecuteNonQuery() != 1)
                    {
                        throw new ServerException(SR.CredentialNotFound(credentialID));
                    }
                }
                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Deletes by id without checking the affected-row count, so deleting an unknown id completes
    /// without error.
    /// </summary>
    public void CredentialDelete(long credentialID)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "CredentialDelete"))
        {
            using (DatabaseTransaction transaction = database.CreateTransaction(true))
            {
                using (FbCommand fbCommand = database.CreateCommand(transaction))
                {
                    fbCommand.CommandText = "DELETE FROM CREDENTIAL WHERE CREDENTIALID = @CredentialID";
                    fbCommand.Parameters.AddWithValue("@CredentialID", credentialID);
                    fbCommand.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }
    }

    /// <summary>
    /// Builds the configuration from _props. The legacy-only keys are read just when mode is
    /// exactly "legacy". There, enabled is true only for the string "1", and an interval that
    /// StringNormalizer.ToInt32 turns into null becomes (AutoCreateInterval)0 through the ?? 0.
    /// </summary>
    public AutoCreateStoreConfiguration GetAutoCreateStoreConfiguration()
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "GetAutoCreateStoreConfiguration"))
        {
            AutoCreateStoreConfiguration configuration = new ();
            if (_props.ReadString("system.storeAutoCreate.mode") == "legacy")
            {
                configuration.Enabled = _props.ReadString("system.storeAutoCreate.enabled") == "1";
                configuration.IsLegacyConfiguration = true;
                configuration.Interval = (AutoCreateInterval)(StringNormalizer.ToInt32(_props.ReadString("system.storeAutoCreate.interval")) ?? 0);
                configuration.NumberOfMessagesThreshold = StringNormalizer.ToInt32(_props.ReadString("system.storeAutoCreate.numberOfMessagesThreshold"));
            }
            // The size threshold is read in both modes and stays null when the stored text yields
            // no number.
            configuration.SizeThreshold = StringNormalizer.ToInt32(_props.ReadString("system.storeAutoCreate.sizeThreshold"));
            string databaseDirectory = _props.ReadString("system.storeAutoCreate.baseDirectory");
            string contentDirectory = _props.ReadString("system.storeAutoCreate.contentDirectory");
            string indexDirectory = _props.ReadString("system.storeAutoCreate.indexDirectory");
            // A blank stored directory means _fullPath itself. Any other value is resolved against
            // _fullPath, so relative entries follow the store's location.
            configuration.DatabaseBaseDirectory = string.IsNullOrWhiteSpace(databaseDirectory) ? _fullPath : PathHelper.GetAbsolutePathMS(_fullPath, databaseDirectory);
            configuration.ContentBaseDirectory = string.IsNullOrWhiteSpace(contentDirectory) ? _fullPath : PathHelper.GetAbsolutePathMS(_fullPath, contentDirectory);
            configuration.IndexBaseDirectory = string.IsNullOrWhiteSpace(indexDirectory) ? _fullPath : PathHelper.GetAbsolutePathMS(_fullPath, indexDirectory);
            return configuration;
        }
    }

    /// <summary>
    /// Switches the store to automatic mode and saves the three directories relative to _fullPath.
    /// Mode and status are read before mode is overwritten with "automatic", because the branches
    /// below depend on the previous values.
    /// </summary>
    public void SetAutoCreateStoreConfiguration(AutoCreateConfiguration config)
    {
        using (_xlock.Acquire(true, DefaultTimeout, false, false, "SetAutoCreateStoreConfiguration"))
        {
            string mode = StringNormalizer.Normalize(_props.ReadString("system.storeAutoCreate.mode"));
            string status = StringNormalizer.Normalize(_props.ReadString("system.storeAutoCreate.status"));
            string relativePath = PathHelper.GetRelativePathOrNullMS(_fullPath, config.DatabaseBaseDirectory);
            string relativePath2 = PathHelper.GetRelativePathOrNullMS(_fullPath, config.ContentBaseDirectory);
            string relativePath3 = PathHelper.GetRelativePathOrNullMS(_fullPath, config.IndexBaseDirectory);
            _props.Write("system.storeAutoCreate.baseDirectory", relativePath);
            _props.Write("system.storeAutoCreate.contentDirectory", relativePath2);
            _props.Write("system.storeAutoCreate.indexDirectory", relativePath3);
            _props.Write("system.storeAutoCreate.mode", "automatic");
            // A previous failed status is reset to ok and skips the nextRunTime write, even for a
            // legacy store. Otherwise, a store leaving legacy mode gets nextRunTime set to the
            // next yearly run.
            if (status == "failed")
            {
                _props.Write("system.storeAutoCreate.status", "ok");
            }
            else if (mode == "legacy")
            {
                _props.Write("system.storeAutoCreate.nextRunTime", DateTimeSerializer.SerializeDateISO(JobScheduleCalculator.CalculateNextRunTime(AutoCreateInterval.Yearly).Value));
            }
            // The threshold key is written on every call, with null when SizeThreshold has no
            // value, so an earlier threshold is replaced either way.
            if (config.SizeThreshold.HasValue)
            {
                _props.Write("system.storeAutoCreate.sizeThreshold", config.SizeThreshold.Value.ToString());
            }
            else
            {
                _props.Write("system.storeAutoCreate.sizeThreshold", null);
            }
            // The three legacy-only keys are written as null on every call.
            // GetAutoCreateStoreConfiguration reads them only in legacy mode, and this method has
            // just left that mode.
            _props.Write("system.storeAutoCreate.enabled", null);
            _props.Write("system.storeAutoCreate.interval", null);
            _props.Write("system.storeAutoCreate.numberOfMessagesThreshold", null);
        }
    }

    /// <summary>
    /// Nested dictionary: each key is a folder name and its value is the subtree below it, so a
    /// path of names maps to a chain of FolderTree instances.
    /// </summary>
    private class FolderTree : Dictionary<string, ArchiveFileGroupManager.FolderTree>
    {
        /// <summary>
        /// Turns this subtree into FolderTreeNode children of parentFolderTreeNode, going at most
        /// maxLevels levels deep. Each node's flag records whether its subtree has entries even
        /// when the level limit stops recursion. Example: {A:{B:{}}} with maxLevels 1 yields node A
        /// flagged as having children, but with no child nodes set.
        /// </summary>
        internal void AppendChildrenToFolderTreeNode(FolderTreeNode parentFolderTreeNode, int maxLevels)
        {
            // Recursion passes maxLevels - 1 only while maxLevels is above 1, so this check can
            // only fail on a caller's initial argument.
            if (maxLevels < 1)
            {
                throw new ArgumentOutOfRangeException("maxLevels");
            }
            // An empty subtree returns without calling SetChildFolders, leaving the parent's
            // children as they were.
            if (Count == 0)
            {
                return;
            }
            FolderTreeNode[] childNodes = new FolderTreeNode[Count];
            int index = 0;
            foreach (string key in Keys)
            {
                ArchiveFileGroupManager.FolderTree value = this[key];
                childNodes[index] = new FolderTreeNode(parentFolderTreeNode, key, value.Count != 0);
                if (maxLevels > 1)
                {
                    value.AppendChildrenToFolderTreeNode(childNodes[index], maxLevels - 1);
                }
                index++;
            }
            parentFolderTreeNode.SetChildFolders(childNodes);
        }

        /// <summary>
        /// Adds path to the tree, reusing existing levels and creating missing ones. Only the first
        /// min(path.Length, maxLevels) elements are used, so callers may pass a reused buffer
        /// longer than the current path. Example: [Inbox, Sub, Old] with maxLevels 2 adds Inbox,
        /// then Sub under it.
        /// </summary>
        internal void CreateFolderTree(string[] path, int maxLevels)
        {
            ArchiveFileGroupManager.FolderTree rawFolders = this;
            int levels = Math.Min(path.Length, maxLevels);
            for (int i = 0; i < levels; i++)
            {
                string key = path[i];
                if (!rawFolders.TryGetValue(key, out var value))
                {
                    value = new ();
                    rawFolders.Add(key, value);
                }
                rawFolders = value;
            }
        }
    }

    /// <summary>
    /// Bundles the database, transaction and user id that the primary-email lookup needs.
    /// </summary>
    private sealed class AuthenticationContext
    {
        public FirebirdEmbeddedDatabase Database;

        public DatabaseTransaction Transaction;

        public int userID;

        /// <summary>
        /// Returns true in every case; whatever InternalGetPrimaryEmailFromUserId yields is passed
        /// out unchecked.
        /// </summary>
        internal bool TryGetPrimaryEmail(out string email)
        {
            email = ArchiveFileGroupManager.InternalGetPrimaryEmailFromUserId(Database, Transaction, userID);
            return true;
        }
    }

    /// <summary>
    /// State for filtering enumerated folder names into rawFolders. fpRecycled is one split buffer
    /// reused for every folder.
    /// </summary>
    private sealed class FolderFilterContext
    {
        public int maxLevelsFromRoot;

        public ArchiveFileGroupManager.FolderTree rawFolders;

        public string[] includeFolders;

        public string[] fpRecycled;

        public Action<IEnumerable<string>> FolderProcessor;

        /// <summary>
        /// When includeFolders is set, a folder is kept only if FolderPath.StartsWith matches it
        /// against at least one entry; a null includeFolders keeps every folder. Each kept folder
        /// is split into names and added to rawFolders.
        /// </summary>
        internal void ProcessFolderEnumeration(IEnumerable<string> folderEnum)
        {
            foreach (string folder in folderEnum)
            {
                if (includeFolders != null)
                {
                    bool included = false;
                    for (int i = 0; i < includeFolders.Length; i++)
                    {
                        if (FolderPath.StartsWith(folder, includeFolders[i]))
                        {
                            included = true;
                            break;
                        }
                    }
                    if (!included)
                    {
                        continue;
                    }
                }
                int levels;
                string[] path;
                // With a real level limit, the folder is split into the reused fpRecycled buffer,
                // and the returned count tells how many elements belong to it. With int.MaxValue
                // as the limit, ToPath allocates an array sized to the full path instead.
                if (maxLevelsFromRoot != int.MaxValue)
                {
                    levels = FolderPath.ToPathFastUncheckedUntrimmed(folder, fpRecycled);
                    path = fpRecycled;
                }
                else
                {
                    path = FolderPath.ToPath(folder);
                    levels = path.Length;
                }
                // Limiting to the returned count keeps leftover entries in fpRecycled, from a
                // longer earlier folder, out of the tree.
                rawFolders.CreateFolderTree(path, Math.Min(levels, maxLevelsFromRoot));
            }
        }
    }

    /// <summary>
    /// State for building a folder tree from names that may use '/' or '\\' as separators;
    /// PathBuffer is reused for all names.
    /// </summary>
    private sealed class FolderPathContext
    {
        public string[] PathBuffer;

        public ArchiveFileGroupManager.FolderTree folders;

        public Action<IEnumerable<string>> PathProcessor;

        internal void BuildFolderTrees(IEnumerable<string> folderEnum)
        {
            foreach (string folder in folderEnum)
            {
                int slashIndex = folder.IndexOf('/');
                int backslashIndex = folder.IndexOf('\\');
                // No separator at all: the whole name becomes a single top-level entry.
                if (backslashIndex == -1 && slashIndex == -1)
                {
                    PathBuffer[0] = folder;
                    folders.CreateFolderTree(PathBuffer, 1);
                }
                else if (backslashIndex == -1 || (slashIndex != -1 && backslashIndex > slashIndex))
                {
                    PathBuffer[0] = folder.Substring(0, slashIndex);
                    folders.CreateFolderTree(PathBuffer, 2);
                }
                else
                {
                    int levels = FolderPath.ToPathFastUncheckedUntrimmed(folder, PathBuffer);
                    PathBuffer[1] = "$";
                    folders.CreateFolderTree(PathBuffer, levels);
                }
            }
        }
    }

    /// <summary>
    /// A class rather than a plain int, so one id value can be shared by reference between holders
    /// of this object.
    /// </summary>
    private sealed class FileGroupIdContext
    {
        public int fileGroupID;
    }

    private sealed class FolderContext
    {
        public string folder;
    }

    /// <summary>
    /// Nullable, so the holder can also carry no hint at all.
    /// </summary>
    private sealed class GroupHintContext
    {
        public int? gidHint;
    }

    private sealed class SearchCriteriaContext
    {
        public MessageSearchCriteria criteria;
    }

    /// <summary>
    /// Carries the owning manager together with a user's name, id and password in one object.
    /// </summary>
    private sealed class LoginContext
    {
        public ArchiveFileGroupManager Owner;

        public string userName;

        public int userID;

        public string password;
    }

    private sealed class EventsContext
    {
        public List<AuditEventRecord> events;
    }

    private sealed class UniqueIdContext
    {
        public string uniqueId;
    }

    /// <summary>
    /// FileGroupIdHolderB, C and D each hold only a gid and are otherwise identical.
    /// </summary>
    private sealed class FileGroupIdHolderB
    {
        public int gid;
    }

    private sealed class FileGroupIdHolderC
    {
        public int gid;
    }

    private sealed class FileGroupIdHolderD
    {
        public int gid;
    }

    /// <summary>
    /// gid is nullable, so this context can also stand for no particular file group; errorCount is
    /// a plain field updated in place.
    /// </summary>
    private sealed class ErrorCountContext
    {
        public int? gid;

        public int errorCount;

        public Action<string> LogAction;
    }

    /// <summary>
    /// ErrorState is a reference, so several MessageContext instances can point at one
    /// ErrorCountContext and add to the same errorCount.
    /// </summary>
    private sealed class MessageContext
    {
        public long mid;

        public ArchiveFileGroupManager.ErrorCountContext ErrorState;
    }
}
