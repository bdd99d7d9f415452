/*
 * Implements the storage side of retention, credentials and cloud-mailbox archiving settings on
 * the partial class RalviRio_. Every public method except GetRetentionPolicies first takes
 * xle.AcquireLock with a 15000 argument and its own label, then works inside one xlf transaction
 * with a single command, and commits only after all reads or writes have succeeded. Retention
 * lookups take policies supplied by the caller and hand the matching to the object returned by
 * GetContainer. Archiving settings live in the xlg key store, with directories held relative to
 * xlb. FolderTree builds a nested name map from path segments and turns it into FolderTreeNode
 * children down to a chosen depth.
 */
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Storage.FirebirdEmbedded;
using System.Data;
using System.Collections.Generic;
using System;
using System.Text;

namespace RalviRio.Storage
{
    public sealed partial class RalviRio_ : IDisposable, IStorage
    {
        /// <summary>
        /// Loads the stored retention policies from one UTF-8 JSON blob, selected by a fixed
        /// parameter value. It takes no xle lock, unlike the other methods here. With no row, a
        /// null column or a null result from FromJson, the caller still gets a non-null, freshly
        /// constructed RetentionPolicies, so callers never need a null check.
        /// </summary>
        public RetentionPolicies GetRetentionPolicies()
        {
            RetentionPolicies retentionPolicies = null;
            using (IDatabaseTransaction transaction = this.xlf.BeginTransaction(false))
            {
                using (FbCommand command = this.xlf.CreateCommand(transaction))
                {
                    command.CommandText = StringTable.Get(199525);
                    command.Parameters.AddWithValue(StringTable.Get(199240), StringTable.Get(148544));
                    // SequentialAccess fits because only column 0 is read, and only once.
                    using (FbDataReader fbDataReader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        // Only the first row is used; any further rows are ignored.
                        if (fbDataReader.Read())
                        {
                            byte[] fieldValue = fbDataReader.GetFieldValue<byte[]>(0);
                            if (fieldValue != null)
                            {
                                retentionPolicies = RetentionPolicies.FromJson(Encoding.UTF8.GetString(fieldValue));
                            }
                        }
                    }
                    // Commit runs after the reader has been disposed, so the read is finished
                    // before the transaction ends.
                    transaction.Commit();
                }
            }
            return retentionPolicies ?? new RetentionPolicies();
        }

        /// <summary>
        /// Passes the caller's policies and flags to the container's MatchRetentionPolicy while the
        /// lock is held. Both the return value and matchedRetentionPolicy come straight from that
        /// call. Policies are not loaded here, so the caller supplies them, for example from
        /// GetRetentionPolicies.
        /// </summary>
        public bool TryGetMatchingRetentionPolicy(RetentionPolicies policies, int containerId, long flags, out RetentionPolicy matchedRetentionPolicy)
        {
            bool result;
            using (this.xle.AcquireLock(false, 15000, false, false, StringTable.Get(223831)))
            {
                result = this.GetContainer(containerId).MatchRetentionPolicy(policies, flags, out matchedRetentionPolicy);
            }
            return result;
        }

        /// <summary>
        /// Same pattern as the match lookup: the container fills retentionAssignments, keyed by
        /// long, from the given policies and the messageObjectTypeMask.
        /// </summary>
        public void GetRetentionAssignments(RetentionPolicies policies, int containerId, int messageObjectTypeMask, out Dictionary<long, RetentionPolicy> retentionAssignments)
        {
            using (this.xle.AcquireLock(false, 15000, false, false, StringTable.Get(71274)))
            {
                this.GetContainer(containerId).GetRetentionAssignments(policies, messageObjectTypeMask, out retentionAssignments);
            }
        }

        /// <summary>
        /// The container picks all three policies in one call under a single lock, so they are
        /// chosen from the same container state.
        /// </summary>
        public void GetApplicableRetentionPolicies(RetentionPolicies policies, int containerId, long flags, out RetentionPolicy immutablePolicy, out RetentionPolicy highestRetentionPeriodPolicy, out RetentionPolicy applyActionRetentionPolicy)
        {
            using (this.xle.AcquireLock(false, 15000, false, false, StringTable.Get(71307)))
            {
                this.GetContainer(containerId).GetApplicableRetentionPolicies(policies, flags, out immutablePolicy, out highestRetentionPeriodPolicy, out applyActionRetentionPolicy);
            }
        }

        /// <summary>
        /// Reads every stored credential into one vault, holding the lock for the whole read.
        /// Columns are id, type, description and settings in that order. The settings column is
        /// parsed only for Office365_Modern credentials.
        /// </summary>
        public CredentialVault GetCredentials()
        {
            using (this.xle.AcquireLock(false, 15000, false, false, StringTable.Get(71393)))
            {
                CredentialVault credentialVault = new CredentialVault();
                using (IDatabaseTransaction transaction = this.xlf.BeginTransaction(false))
                {
                    using (FbCommand command = this.xlf.CreateCommand(transaction))
                    {
                        command.CommandText = StringTable.Get(223876);
                        using (FbDataReader fbDataReader = command.ExecuteReader(CommandBehavior.Default))
                        {
                            while (fbDataReader.Read())
                            {
                                Credential credential = new Credential();
                                credential.CredentialId = new long?(fbDataReader.GetInt64(0));
                                credential.Type = (CredentialType)fbDataReader.GetInt32(1);
                                credential.Description = fbDataReader.GetString(2);
                                CredentialType type = credential.Type;
                                // Basic credentials, and any type other than Office365_Modern,
                                // keep Setting unset; column 3 is not read for them.
                                if (type != CredentialType.Basic)
                                {
                                    if (type == CredentialType.Office365_Modern)
                                    {
                                        credential.Setting = CredentialTypeOffice365.FromJson(fbDataReader.GetString(3));
                                    }
                                }
                                // Every row is added, whether or not a Setting was parsed.
                                credentialVault.Add(credential);
                            }
                        }
                    }
                    transaction.Commit();
                }
                return credentialVault;
            }
        }

        /// <summary>
        /// Reads a single credential by id with the same column layout and parsing rules as
        /// GetCredentials. Because the rows are read in a loop, the last row read wins if more than
        /// one comes back.
        /// </summary>
        public Credential GetCredential(long credentialId)
        {
            Credential result;
            using (this.xle.AcquireLock(false, 15000, false, false, StringTable.Get(71414)))
            {
                Credential credential = null;
                using (IDatabaseTransaction transaction = this.xlf.BeginTransaction(false))
                {
                    using (FbCommand command = this.xlf.CreateCommand(transaction))
                    {
                        command.CommandText = StringTable.Get(223977);
                        command.Parameters.AddWithValue(StringTable.Get(224127), credentialId);
                        using (FbDataReader fbDataReader = command.ExecuteReader())
                        {
                            while (fbDataReader.Read())
                            {
                                credential = new Credential();
                                credential.CredentialId = new long?(fbDataReader.GetInt64(0));
                                credential.Type = (CredentialType)fbDataReader.GetInt32(1);
                                credential.Description = fbDataReader.GetString(2);
                                CredentialType type = credential.Type;
                                if (type != CredentialType.Basic)
                                {
                                    if (type == CredentialType.Office365_Modern)
                                    {
                                        credential.Setting = CredentialTypeOffice365.FromJson(fbDataReader.GetString(3));
                                    }
                                }
                            }
                        }
                    }
                    transaction.Commit();
                }
                // Zero matching rows ends in a ServerException rather than a null result.
                if (credential == null)
                {
                    throw new ServerException(LanguageHelper.GetCredentialNotFoundException(credentialId));
                }
                result = credential;
            }
            return result;
        }

        /// <summary>
        /// Inserts a new credential under a freshly drawn id and returns the same object it was
        /// given, now carrying that id. The id is drawn with GetNextId inside the same transaction
        /// as the insert, so both happen under one commit.
        /// </summary>
        public Credential AddCredential(Credential credential)
        {
            using (this.xle.AcquireLock(false, 15000, false, false, StringTable.Get(71435)))
            {
                using (IDatabaseTransaction transaction = this.xlf.BeginTransaction(true))
                {
                    using (FbCommand command = this.xlf.CreateCommand(transaction))
                    {
                        long num = this.xlf.GetNextId(transaction, StringTable.Get(224148), StringTable.Get(224165));
                        command.CommandText = StringTable.Get(224182);
                        command.Parameters.AddWithValue(StringTable.Get(224127), num);
                        command.Parameters.AddWithValue(StringTable.Get(224372), (int)credential.Type);
                        command.Parameters.AddWithValue(StringTable.Get(224393), credential.Description);
                        // Setting is written as JSON through ToJson, the counterpart of the
                        // FromJson parsing done on read.
                        command.Parameters.AddWithValue(StringTable.Get(224410), credential.Setting.ToJson());
                        command.ExecuteNonQuery();
                        // The id is assigned only after ExecuteNonQuery returns, so an insert that
                        // throws leaves CredentialId unchanged.
                        credential.CredentialId = new long?(num);
                    }
                    transaction.Commit();
                }
            }
            return credential;
        }

        /// <summary>
        /// Updates only the description of an existing credential.
        /// </summary>
        public void SetCredentialDescription(long credentialId, string description)
        {
            using (this.xle.AcquireLock(false, 15000, false, false, StringTable.Get(71456)))
            {
                using (IDatabaseTransaction transaction = this.xlf.BeginTransaction(true))
                {
                    using (FbCommand command = this.xlf.CreateCommand(transaction))
                    {
                        command.CommandText = StringTable.Get(224423);
                        command.Parameters.AddWithValue(StringTable.Get(224127), credentialId);
                        command.Parameters.AddWithValue(StringTable.Get(224393), description);
                        // The update must touch exactly one row; otherwise the method throws and
                        // Commit is never reached.
                        if (command.ExecuteNonQuery() != 1)
                        {
                            throw new ServerException(LanguageHelper.GetCredentialNotFoundException(credentialId));
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Replaces the stored settings JSON of one credential and uses the same one-row check as
        /// SetCredentialDescription.
        /// </summary>
        public void SetCredentialSettings(long credentialId, CredentialSetting settings)
        {
            using (this.xle.AcquireLock(false, 15000, false, false, StringTable.Get(71493)))
            {
                using (IDatabaseTransaction transaction = this.xlf.BeginTransaction(true))
                {
                    using (FbCommand command = this.xlf.CreateCommand(transaction))
                    {
                        command.CommandText = StringTable.Get(224536);
                        command.Parameters.AddWithValue(StringTable.Get(224127), credentialId);
                        command.Parameters.AddWithValue(StringTable.Get(224641), settings.ToJson());
                        if (command.ExecuteNonQuery() != 1)
                        {
                            throw new ServerException(LanguageHelper.GetCredentialNotFoundException(credentialId));
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Deletes by id without checking the affected row count, so an unknown id passes without
        /// an exception.
        /// </summary>
        public void DeleteCredential(long credentialId)
        {
            using (this.xle.AcquireLock(false, 15000, false, false, StringTable.Get(71526)))
            {
                using (IDatabaseTransaction transaction = this.xlf.BeginTransaction(true))
                {
                    using (FbCommand command = this.xlf.CreateCommand(transaction))
                    {
                        command.CommandText = StringTable.Get(224654);
                        command.Parameters.AddWithValue(StringTable.Get(224127), credentialId);
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Builds the archiving configuration from xlg values. The legacy fields Enabled, Interval
        /// and NumberOfMessagesThreshold are filled only when the value under key 147191 equals the
        /// string from 147269; otherwise they stay null. SizeThreshold and the three directories
        /// are always filled.
        /// </summary>
        public Office365Configuration GetOffice365Configuration()
        {
            using (this.xle.AcquireLock(false, 15000, false, false, StringTable.Get(224731)))
            {
                Office365Configuration office365Configuration = new Office365Configuration();
                if (this.xlg.GetValue(StringTable.Get(147191)) == StringTable.Get(147269))
                {
                    // Enabled is true only when the stored text equals the string from 16410
                    // exactly; any other text, including null, gives false.
                    office365Configuration.Enabled = new bool?(this.xlg.GetValue(StringTable.Get(200899)) == StringTable.Get(16410));
                    office365Configuration.IsLegacyConfiguration = new bool?(true);
                    // A null result from ToNullableInt32 becomes 0 before the cast to
                    // Office365Interval, so Interval is never null in the legacy branch.
                    office365Configuration.Interval = new Office365Interval?((Office365Interval)ConversionHelper.ToNullableInt32(this.xlg.GetValue(StringTable.Get(200940))).GetValueOrDefault());
                    office365Configuration.NumberOfMessagesThreshold = ConversionHelper.ToNullableInt32(this.xlg.GetValue(StringTable.Get(200985)));
                }
                office365Configuration.SizeThreshold = ConversionHelper.ToNullableInt32(this.xlg.GetValue(StringTable.Get(201050)));
                string text = this.xlg.GetValue(StringTable.Get(146979));
                string text2 = this.xlg.GetValue(StringTable.Get(147028));
                string text3 = this.xlg.GetValue(StringTable.Get(147081));
                // A blank or whitespace value falls back to xlb itself; otherwise the stored
                // relative path is joined to xlb. For example, a stored value of db gives
                // Combine(xlb, db).
                office365Configuration.DatabaseBaseDirectory = (string.IsNullOrWhiteSpace(text) ? this.xlb : PathHelper.Combine(this.xlb, text));
                office365Configuration.ContentBaseDirectory = (string.IsNullOrWhiteSpace(text2) ? this.xlb : PathHelper.Combine(this.xlb, text2));
                office365Configuration.IndexBaseDirectory = (string.IsNullOrWhiteSpace(text3) ? this.xlb : PathHelper.Combine(this.xlb, text3));
                return office365Configuration;
            }
        }

        /// <summary>
        /// Stores new archiving settings and moves the configuration off the legacy layout. The
        /// directories are saved relative to xlb, mirroring the Combine in
        /// GetOffice365Configuration.
        /// </summary>
        public void SetOffice365Configuration(Office365Settings configuration)
        {
            // This is the only method here that passes true as the first AcquireLock argument.
            using (this.xle.AcquireLock(true, 15000, false, false, StringTable.Get(224776)))
            {
                // Both old values are read before key 147191 is overwritten below. Reading them
                // afterwards would lose the old mode that the branch further down depends on.
                string intervalMode = ConversionHelper.Normalize(this.xlg.GetValue(StringTable.Get(147191)));
                string mode = ConversionHelper.Normalize(this.xlg.GetValue(StringTable.Get(147228)));
                string text = PathHelper.MakeRelative(this.xlb, configuration.DatabaseBaseDirectory);
                string text2 = PathHelper.MakeRelative(this.xlb, configuration.ContentBaseDirectory);
                string text3 = PathHelper.MakeRelative(this.xlb, configuration.IndexBaseDirectory);
                this.xlg.SetValue(StringTable.Get(146979), text);
                this.xlg.SetValue(StringTable.Get(147028), text2);
                this.xlg.SetValue(StringTable.Get(147081), text3);
                // Key 147191 gets a fixed new value regardless of what it held before.
                this.xlg.SetValue(StringTable.Get(147191), StringTable.Get(79368));
                // Only one branch runs. If the mode matches, key 147228 is updated; otherwise a
                // formerly legacy configuration, recognised by the same 147269 test used in
                // GetOffice365Configuration, gets its next run time set.
                if (mode == StringTable.Get(8340))
                {
                    this.xlg.SetValue(StringTable.Get(147228), StringTable.Get(201759));
                }
                else if (intervalMode == StringTable.Get(147269))
                {
                    // The next run is computed for a daily interval and stored as an invariant
                    // date string, so it reads back the same under any culture.
                    DateTime? nextRunTime = Office365IntervalHelper.GetNextRunTime(Office365Interval.Daily);
                    this.xlg.SetValue(StringTable.Get(201172), DateTimeHelper.ToInvariantString(nextRunTime.Value));
                }
                // A null SizeThreshold writes null, which clears the stored limit instead of
                // keeping the old one.
                if (configuration.SizeThreshold != null)
                {
                    this.xlg.SetValue(StringTable.Get(201050), configuration.SizeThreshold.Value.ToString());
                }
                else
                {
                    this.xlg.SetValue(StringTable.Get(201050), null);
                }
                // These are the three keys read only in the legacy branch of
                // GetOffice365Configuration; clearing them drops the old Enabled, Interval and
                // message-count values.
                this.xlg.SetValue(StringTable.Get(200899), null);
                this.xlg.SetValue(StringTable.Get(200940), null);
                this.xlg.SetValue(StringTable.Get(200985), null);
            }
        }

        public static readonly string PrimaryName = StringTable.Get(224821);

        public static readonly string SecondaryName = StringTable.Get(224830);

        private static readonly FolderInfoList emptyFolderInfoList = new FolderInfoList();

        private static readonly FolderInfoList emptyFolderInfoList2 = new FolderInfoList();

        /// <summary>
        /// A tree of folder names: each key is one path segment and its value is the subtree below
        /// it. Keys use the default string comparer, so names that differ only in case become
        /// separate branches.
        /// </summary>
        private sealed class FolderTree : Dictionary<string, FolderTree>
        {
            /// <summary>
            /// Copies this subtree into FolderTreeNode children of node, going level layers deep.
            /// For example, level 2 creates children and grandchildren but stops there.
            /// </summary>
            internal void AddNodes(FolderTreeNode node, int level)
            {
                // A level below 1 is rejected at once, even when the tree is empty.
                if (level < 1)
                {
                    throw new ArgumentOutOfRangeException(StringTable.Get(7360));
                }
                // An empty subtree returns early, so SetChildNodes is never called for a leaf.
                if (this.Count == 0)
                {
                    return;
                }
                FolderTreeNode[] array = new FolderTreeNode[this.Count];
                int num = 0;
                foreach (string text in this.Keys)
                {
                    FolderTree child = base[text];
                    // The has-children flag comes from the subtree itself, not from the depth
                    // limit. A node at the last expanded level still reports children even though
                    // none are attached.
                    array[num] = new FolderTreeNode(node, text, child.Count != 0);
                    if (level > 1)
                    {
                        // Each recursion lowers level by one, and the level > 1 test stops the
                        // descent, so the level < 1 check above is never hit from here.
                        child.AddNodes(array[num], level - 1);
                    }
                    num++;
                }
                // All children are set in one call, in the order the dictionary enumerates its
                // keys.
                node.SetChildNodes(array);
            }

            /// <summary>
            /// Adds one path to the tree, reusing existing nodes so that repeated or overlapping
            /// paths share their branches.
            /// </summary>
            internal void AddPath(string[] parts, int parentPathLevel)
            {
                FolderTree current = this;
                // At most parentPathLevel segments are added. For example, parts {A, B, C} with
                // parentPathLevel 2 adds only A and then B. A value of 0 or less adds nothing.
                int count = Math.Min(parts.Length, parentPathLevel);
                for (int i = 0; i < count; i++)
                {
                    string key = parts[i];
                    FolderTree child;
                    // A missing segment gets a new empty subtree; an existing one is reused and
                    // descended into.
                    if (!current.TryGetValue(key, out child))
                    {
                        child = new FolderTree();
                        current.Add(key, child);
                    }
                    current = child;
                }
            }
        }
    }
}
