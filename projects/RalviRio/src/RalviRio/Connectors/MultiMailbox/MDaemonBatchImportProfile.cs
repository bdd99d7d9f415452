/*
 * Defines a batch import profile for multi-mailbox mail servers (generic, MDaemon, Kerio, IceWarp)
 * that expands into one MailServerImportProfile per user mailbox. All settings are stored as
 * strings on the base profile: booleans as "1" or "0", the date through DateSerializer, and the
 * server kind as a number under "subType". CreateImportProfiles filters the server's
 * user-to-primary-SMTP mapping by the user list. It then copies the shared connection settings and
 * credentials into each child and sets the mailbox address as the identity to act as. SubType
 * drives the credential choice, the image key and the display name.
 */
using RalviRio.RemoteApi;
using System;
using System.Collections.Generic;

namespace RalviRio.Connectors.MultiMailbox
{
    internal sealed class MDaemonBatchImportProfile: ImportProfileBase, IDeleteConditionSource, IExcludeUnReadOption, ICutOffDateOption, IMailServerSettings, IServerConnectionSettings, IUserListSelection, IDirectorySyncOption, IBatchUserSource, IOutboundConnectionInfo
    {
        #region Constructors

        public MDaemonBatchImportProfile(IServerContext host):
            base(host)
        {
            // Defaults are protocol IMAP-TLS and exclude mode, so with an empty user list every
            // mapped user is imported.
            Protocol = "IMAP-TLS";
            UserListExclude = true;
        }

        #endregion

        #region Private Fields

        private List<string> _userList = new List<string>();

        #endregion

        #region BatchImportProfile Overrides

        protected override Connector CreateConnector()
            => new MultiMailboxConnector();

        public override WorkerBase CreateWorker()
            => new MDaemonBatchImportWorker(this);

        #endregion

        #region Public Properties

        public string Host
        {
            get => this["host"];
            set => this["host"] = value;
        }

        public string Protocol
        {
            get => this["protocol"];
            set => this["protocol"] = value;
        }

        public string UserName
        {
            get => this["userName"];
            set => this["userName"] = value;
        }

        public bool ExcludeUnRead
        {
            // Stored as "1" or "0" (Convert.ToInt32(true) is 1); any other stored text, including
            // none, reads as false.
            get => this["excludeUnRead"] == "1";
            set => this["excludeUnRead"] = Convert.ToInt32(value).ToString();
        }

        bool IExcludeUnReadOption.ExcludeUnReadSupported => true;

        public DateTime? CutOffDate
        {
            get
            {
                var value = this["cutOffDate"];
                // The date is serialized together with its DateTimeKind; assigning null removes
                // the property.
                return (value != null ? DateSerializer.DeserializeWithKind(value) : default(DateTime?));
            }
            set
            {
                if (value.HasValue)
                {
                    this["cutOffDate"] = DateSerializer.SerializeWithKind(value.Value);
                    return;
                }
                this["cutOffDate"] = null;
            }
        }

        public string CutOffDateVariable
        {
            get => this["cutOffDateVariable"];
            set => this["cutOffDateVariable"] = value;
        }

        public string DeleteCondition
        {
            get => this["deleteCondition"];
            set => this["deleteCondition"] = value;
        }

        public int Timeout
        {
            get => GetInt32("timeout") ?? 0;
            set => this["timeout"] = value.ToString();
        }

        public bool UserListExclude
        {
            get => this["userListExclude"] == "1";
            set => this["userListExclude"] = Convert.ToInt32(value).ToString();
        }

        public List<string> UserList => _userList;

        public bool PerformDirectorySync
        {
            get => this["performDirectorySync"] == "1";
            set => this["performDirectorySync"] = Convert.ToInt32(value).ToString();
        }

        public MDaemonServerKind SubType
        {
            // A missing subType reads as 0, which is Generic; values are cast without a range
            // check, so an unknown number falls to the default branches below.
            get => (MDaemonServerKind)(Properties.ReadInt32("subType") ?? 0);
            set => Properties.Write("subType", (long)value);
        }

        protected override void ReadProperties()
        {
            base.ReadProperties();
            // Cleared first so repeated reads do not append duplicates; the list is kept as one
            // ':'-joined property.
            _userList.Clear();
            var value = Properties["userList"];
            if (value != null)
                _userList.AddRange(StringHelper.SafeSplit(value, ':'));
        }

        protected override void WriteProperties()
        {
            base.WriteProperties();
            Properties["userList"] = StringHelper.SafeJoin(_userList.ToArray(), ':', false);
        }

        #endregion

        public override bool RunOnServerSide => true;

        public override List<ImportProfile2> CreateImportProfiles()
        {
            var userPrimarySmtpMappingDict = ProfileHost.UserPrimarySmtpMappingDictByUserName();
            // Example: with mapping {alice, bob} and user list [bob], exclude mode leaves alice
            // and include mode leaves bob.
            if (UserListExclude)
            {
                foreach (var user in _userList)
                {
                    userPrimarySmtpMappingDict.Remove(user);
                }
            }
            else
            {
                // The keys are copied into a list so entries can be removed inside the loop.
                foreach (var user in new List<string>(userPrimarySmtpMappingDict.Keys))
                {
                    if (!_userList.Contains(user))
                        userPrimarySmtpMappingDict.Remove(user);
                }
            }
            var result = new List<ImportProfile2>();
            // Each remaining user yields one child; the user name goes into the name and the
            // target folder, and the primary SMTP address goes into EmailAddress and
            // IdentityToActAs.
            foreach (var userName in userPrimarySmtpMappingDict.Keys)
            {
                var emailAddress = userPrimarySmtpMappingDict[userName];
                var importProfile = new MailServerImportProfile(ProfileHost);
                importProfile.Name = $"{userName} <{emailAddress}>";
                importProfile.EmailAddress = emailAddress;

                // Connection
                importProfile.Protocol = Protocol;
                importProfile.Host = Host;
                importProfile.ExcludeUnRead = ExcludeUnRead;
                importProfile.CutOffDate = CutOffDate;
                importProfile.CutOffDateVariable = CutOffDateVariable;
                importProfile.DeleteInMailbox = DeleteCondition;
                importProfile.Timeout = Timeout;
                importProfile.IgnoreSSLPolicyErrors = IgnoreSSLPolicyErrors;
                // The sent and source folder lists are cleared before copying, so each child holds
                // exactly this profile's lists.
                importProfile.SentFolders.Clear();
                importProfile.SentFolders.AddRange(SentFolders);
                importProfile.DisableAutomaticDetectionOfSentFolders = DisableAutomaticDetectionOfSentFolders;

                // Kerio children log in with a fixed literal instead of the configured user name;
                // every other kind, including unknown values, uses UserName. Either way, all
                // children share the same password.
                switch (SubType)
                {
                    case MDaemonServerKind.Kerio:
                        importProfile.UserName = "{0FA15A82-A5FF-409E-BCAC-484571B96578}";
                        break;
                    default:
                        importProfile.UserName = UserName;
                        break;
                }
                importProfile.Password = Password;
                importProfile.IdentityToActAs = emailAddress;

                importProfile.DisableAutoExcludeSourceFolders = DisableAutoExcludeSourceFolders;
                importProfile.IncludeSourceFolders.Clear();
                importProfile.IncludeSourceFolders.AddRange(IncludeSourceFolders);
                importProfile.ExcludeSourceFolders.Clear();
                importProfile.ExcludeSourceFolders.AddRange(ExcludeSourceFolders);
                importProfile.Owner = Owner;
                importProfile.TargetUserFolder = userName;

                // Children get a fresh manual execution setting only when this profile has one.
                if (ServerSideExecution != null)
                    importProfile.ServerSideExecution = ServerSideExecutionFactory.CreateManual();

                importProfile.__ConnectionDebugLogExplicitlyEnabled = __ConnectionDebugLogExplicitlyEnabled;

                result.Add(importProfile);
            }
            return result;
        }

        public override string GetImageKey()
        {
            // Generic and any unlisted value fall back to the GlobeDown image.
            switch (SubType)
            {
                case MDaemonServerKind.MDaemon: return "MDaemon";
                case MDaemonServerKind.Kerio: return "Kerio";
                case MDaemonServerKind.IceWarp: return "IceWarp";
                default: return "GlobeDown";
            }
        }

        public override string GetDisplayName()
        {
            return GetDisplayName(SubType);
        }

        /// <summary>
        /// Static so callers can label a server kind without a profile instance; unlisted kinds get
        /// the generic display name.
        /// </summary>
        public static string GetDisplayName(MDaemonServerKind subType)
        {
            switch (subType)
            {
                case MDaemonServerKind.MDaemon: return RalviRio.Connectors.MultiMailbox.SR.DisplayNameMDaemon;
                case MDaemonServerKind.Kerio: return RalviRio.Connectors.MultiMailbox.SR.DisplayNameKerio;
                case MDaemonServerKind.IceWarp: return RalviRio.Connectors.MultiMailbox.SR.DisplayNameIceWarp;
                default: return RalviRio.Connectors.MultiMailbox.SR.DisplayName;
            }
        }

        /// <summary>
        /// Secure only when ProtocolHelper counts the protocol as secure and certificate errors are
        /// not being ignored; the default IMAP-TLS with IgnoreSSLPolicyErrors set reports false.
        /// </summary>
        public bool OutboundConnectionSecure =>
            ProtocolHelper.IsSecureProtocol(Protocol) && !IgnoreSSLPolicyErrors;

        /// <summary>
        /// These numbers are persisted under "subType", so changing them would reinterpret stored
        /// profiles.
        /// </summary>
        public enum MDaemonServerKind
        {
            Generic = 0,
            MDaemon = 1,
            Kerio = 2,
            IceWarp = 3,
        }
    }
}
