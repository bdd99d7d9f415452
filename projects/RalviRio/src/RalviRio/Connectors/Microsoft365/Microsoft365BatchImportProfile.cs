/*
 * Defines a batch import profile that turns one Microsoft 365 configuration into one import
 * profile per user mailbox. Settings live as string properties on the base profile and are read
 * and written through typed accessors. The user list is kept in a field and synchronized with the
 * "userList" property in ReadProperties and WriteProperties. CreateImportProfiles takes the
 * server's user-to-primary-SMTP mapping, filters it by the user list in exclude or include mode,
 * and copies the shared settings into one Microsoft365ImportProfile per remaining user. The worker
 * can synchronize the directory before this runs.
 */
using RalviRio.RemoteApi;
using System;
using System.Collections.Generic;

namespace RalviRio.Connectors.Microsoft365
{
    internal sealed class Microsoft365BatchImportProfile: ImportProfileBase, IConnectionDebugLog, IDeleteConditionSource, IExcludeUnReadOption, ICutOffDateOption, IServerConnectionSettings, IUserListSelection, IDirectorySyncOption, IBatchUserSource, IOutboundConnectionInfo
    {
        #region public Poperties
        public override string AutoExcludedSourceFolders => SR.AutoExcludedSourceFolders;

        #endregion

        #region Constructors

        public Microsoft365BatchImportProfile(IServerContext host): base(host)
        {
            // New profiles default to exclude mode, so an empty user list means every mapped user
            // is imported.
            UserListExclude = true;
        }

        #endregion

        #region Private Fields

        private readonly List<string> _userList = new List<string>();

        #endregion

        #region Public Properties

        public override bool RunOnServerSide => true;
        public long? CredentialId
        {
            get => GetInt64("credentialId");
            // Stored as a decimal string; assigning null clears the property.
            set => this["credentialId"] = value?.ToString();
        }
        #endregion

        #region BatchImportProfile Methods

        public override List<ImportProfile2> CreateImportProfiles()
        {
            var userPrimarySmtpMappingDict = ProfileHost.UserPrimarySmtpMappingDictByUserName();
            // Example: with mapping {alice, bob} and UserList [bob], exclude mode keeps only alice
            // and include mode keeps only bob.
            if (UserListExclude)
            {
                foreach (var user in UserList)
                {
                    userPrimarySmtpMappingDict.Remove(user);
                }
            }
            else
            {
                // The keys are copied into a list first so entries can be removed during the loop.
                foreach (var user in new List<string>(userPrimarySmtpMappingDict.Keys))
                {
                    if (!UserList.Contains(user))
                        userPrimarySmtpMappingDict.Remove(user);
                }
            }
            var result = new List<ImportProfile2>();
            foreach (var userPrimarySmtpMapping in userPrimarySmtpMappingDict)
            {
                var userName = userPrimarySmtpMapping.Key;
                var primarySmtpAddress = userPrimarySmtpMapping.Value;

                var importProfile = new Microsoft365ImportProfile(ProfileHost);
                importProfile.Name = $"{userName} <{primarySmtpAddress}>";
                importProfile.CredentialId = CredentialId;
                importProfile.HttpMailbox = primarySmtpAddress;

                importProfile.ExcludeUnRead = ExcludeUnRead;
                importProfile.CutOffDate = CutOffDate;
                importProfile.CutOffDateVariable = CutOffDateVariable;
                importProfile.DeleteCondition = DeleteCondition;
                importProfile.Timeout = Timeout;
                importProfile.IgnoreSSLPolicyErrors = IgnoreSSLPolicyErrors;

                importProfile.DisableAutoExcludeSourceFolders = DisableAutoExcludeSourceFolders;
                // Clear followed by AddRange replaces whatever folder lists the new profile starts
                // with, so each child holds exactly this profile's lists.
                importProfile.IncludeSourceFolders.Clear();
                importProfile.IncludeSourceFolders.AddRange(IncludeSourceFolders);
                importProfile.ExcludeSourceFolders.Clear();
                importProfile.ExcludeSourceFolders.AddRange(ExcludeSourceFolders);
                importProfile.Owner = Owner;
                importProfile.TargetUserFolder = userName;

                // Children get a fresh manual execution setting only when this profile has one;
                // otherwise theirs is left as constructed.
                if (ServerSideExecution != null)
                    importProfile.ServerSideExecution = ServerSideExecutionFactory.CreateManual();

                importProfile.__ConnectionDebugLogExplicitlyEnabled = __ConnectionDebugLogExplicitlyEnabled;

                result.Add(importProfile);
            }
            return result;
        }

        public override WorkerBase CreateWorker() => new Microsoft365BatchImportWorker(this);
        public override string GetDisplayName() => SR.DisplayNameBatch;
        protected override Connector CreateConnector() => new Microsoft365Connector();

        protected override void ReadProperties()
        {
            base.ReadProperties();

            // Clearing before the split keeps repeated reads from appending duplicates; an absent
            // property leaves the list empty.
            UserList.Clear();
            var value = Properties["userList"];
            if (value != null)
                UserList.AddRange(StringHelper.SafeSplit(value, ':'));
        }

        protected override void WriteProperties()
        {
            base.WriteProperties();

            // The list is written back as one ':'-joined string, the counterpart of the split in
            // ReadProperties.
            Properties["userList"] = StringHelper.SafeJoin(UserList.ToArray(), ':', false);
        }

        #endregion

        #region contrib Interfaces

        /// <summary>
        /// This connection needs no host or user name; Protocol and OutboundConnectionSecure report
        /// a fixed HTTPS, secure link.
        /// </summary>
        public string Host => null;

        public string Protocol => "HTTPS";

        public string UserName => null;

        public int Timeout
        {
            // A missing timeout reads as 0.
            get => GetInt32("timeout") ?? 0;
            set => this["timeout"] = value.ToString();
        }

        public bool WriteConnectionDebugLog
        {
            // True when global debug logging is on or logging was explicitly enabled for this
            // profile; the explicit flag is copied to every child profile.
            get => DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;
        }

        public string DeleteCondition
        {
            get => this["deleteCondition"];
            set => this["deleteCondition"] = value;
        }

        public bool ExcludeUnRead
        {
            get => GetBool("excludeUnRead");
            set => SetBool("excludeUnRead", value);
        }

        public bool ExcludeUnReadSupported => true;

        public DateTime? CutOffDate
        {
            get => GetDate("cutOffDate");
            set => SetDate("cutOffDate", value);
        }

        public string CutOffDateVariable
        {
            get => this["cutOffDateVariable"];
            set => this["cutOffDateVariable"] = value;
        }

        public bool UserListExclude
        {
            get => GetBool("userListExclude");
            set => SetBool("userListExclude", value);
        }

        public List<string> UserList => _userList;

        public bool PerformDirectorySync
        {
            get => GetBool("performDirectorySync");
            set => SetBool("performDirectorySync", value);
        }

        public bool OutboundConnectionSecure => true;

        #endregion
    }
}
