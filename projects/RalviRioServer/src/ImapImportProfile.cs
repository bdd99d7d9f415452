/*
 * Import profile for an IMAP server, shown as generic IMAP, MDaemon, Kerio or IceWarp according to
 * a stored sub-type that picks the display name and image. GetSourceFolders opens the mailbox
 * through MailboxFactory, lists its folders, marks the configured sent folders and sorts the tree.
 * CreateAuthentication chooses between a Kerio master user, a master user acting as another
 * identity, and a plain login. The delete settings are also exposed through IDeleteConditional.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Connectors.Imap;

    internal sealed class ImapImportProfile : ImportProfileBase, IAuthenticatingProfile, IConnectionSettings, IDeleteConditional, IExcludeUnReadOption, IDateFilterable, IFolderFilterable, IExtendedProfile, IOutboundConnectionSecurity, ICatchallProfile {

        public ImapImportProfile(ProfileHost2 host)
           : base(host) {
            // New profiles start with IMAP-TLS as protocol, kept in the "protocol" entry like the
            // other settings.
            this.Protocol = "IMAP-TLS";
        }

        /// <summary>
        /// The summary shows EmailAddress as the mailbox, not the UserName used to log in.
        /// </summary>
        public override ProfileSummary GetSummary() {
            ProfileSummary summary = base.GetSummary();
            summary.Mailbox = this.EmailAddress;
            return summary;
        }

        public override bool RunOnServerSide {
            get { return true; }
        }

        bool IConnectionSettings.WriteConnectionDebugLog {
           get { return DebugLog.Enabled || this.__ConnectionDebugLogExplicitlyEnabled; }
        }

        protected override ConnectorBase CreateConnector()
        {
            return new ImapConnector();
        }

        public override ImportWorker CreateImportWorker()
        {
            return new ProfileImportWorker(this);
        }

        public string EmailAddress {
            get {
                return this["emailAddress"];
            }
            set {
                this["emailAddress"] = value;
            }
        }

        public string Host {
            get {
                return this["host"];
            }
            set {
                this["host"] = value;
            }
        }

        public string Protocol {
            get {
                return this["protocol"];
            }
            set {
                this["protocol"] = value;
            }
        }

        public string UserName {
            get {
                return this["userName"];
            }
            set {
                this["userName"] = value;
            }
        }
        /// <summary>
        /// A non-empty value switches CreateAuthentication to master user login, unless the Kerio
        /// user name check matches first.
        /// </summary>
        public string IdentityToActAs {
           get {
              return this["identityToActAs"];
           }
           set {
              this["identityToActAs"] = value;
           }
        }

        public int Timeout {
            get {
                return this.GetInt32("timeout") ?? 0;
            }
            set {
                this["timeout"] = value.ToString();
            }
        }

        /// <summary>
        /// Stored as "1" or "0". Any other text, including a missing entry, reads as false.
        /// </summary>
        public bool ExcludeUnRead {
            get {
                return this["excludeUnRead"] == "1";
            }
            set {
                this["excludeUnRead"] = Convert.ToInt32(value).ToString();
            }
        }

        bool IExcludeUnReadOption.ExcludeUnReadSupported {
            get { return true; }
        }

        public DateTime? CutOffDate {
            get {
                return this.GetDate("cutOffDate");
            }
            set {
                this.SetDate("cutOffDate", value);
            }
        }

        public string CutOffDateVariable {
            get {
                return this["cutOffDateVariable"];
            }
            set {
                this["cutOffDateVariable"] = value;
            }
        }

        public DateTime? CutOffBeforeDate {
            get {
                return this.GetDate("cutOffBeforeDate");
            }
            set {
                this.SetDate("cutOffBeforeDate", value);
            }
        }

        public string CutOffBeforeDateVariable {
            get {
                return this["cutOffBeforeDateVariable"];
            }
            set {
                this["cutOffBeforeDateVariable"] = value;
            }
        }

        public string DeleteInMailbox {
            get {
                return this["deleteInMailbox"];
            }
            set {
                this["deleteInMailbox"] = value;
            }
        }

        /// <summary>
        /// The interface's delete condition reads and writes the same "deleteInMailbox" entry as
        /// DeleteInMailbox.
        /// </summary>
        string IDeleteConditional.DeleteCondition {
           get { return this.DeleteInMailbox; }
           set { this.DeleteInMailbox = value; }
        }

        public bool DeleteFlaggedMailsSupported {
            get { return true; }
        }

        public bool DeleteFlaggedMails {
           get {
              return this.GetBool("deleteFlaggedMails");
           }
           set {
              this.SetBool("deleteFlaggedMails", value);
           }
        }

        public string DeleteFlaggedMailsCheckboxText {
            get { return DeleteConditionSR.DeleteFlaggedMails_CheckboxText; }
        }

        public string DeleteFlaggedMailsSummaryText {
            get { return DeleteConditionSR.DeleteFlaggedMails_SummaryText; }
        }

        /// <summary>
        /// Stored as an int, and a missing value reads as 0 (Generic). The number is cast without a
        /// range check. Unknown numbers fall to the default branches of GetImageKey and
        /// GetDisplayName, so a stored 7 shows the generic IMAP name and "GlobeDown".
        /// </summary>
        public ImapSubType SubType {
           get {
              return (ImapSubType)(this.Properties.ReadInt32("subType") ?? 0);
           }
           set {
              this.Properties.Write("subType", (int)value);
           }
        }

        /// <summary>
        /// Saved profiles keep only the number, so member order fixes the meaning: Generic 0,
        /// MDaemon 1, Kerio 2, IceWarp 3.
        /// </summary>
        public enum ImapSubType {
            Generic,
            MDaemon,
            Kerio,
            IceWarp
        }

        public override FolderTree GetSourceFolders(bool withkeys) {
            FolderTree folder = new FolderTree();
            IMailbox mailbox = MailboxFactory.OpenMailbox(this);
            try {
               // Auto-discovering sessions get no flag callback, and they detect sent folders
               // unless DisableAutomaticDetectionOfSentFolders is set. Other mailbox types use
               // their plain folder listing.
               if (mailbox is AutoDiscoverMailboxSession) {
                  folder = ((AutoDiscoverMailboxSession)mailbox).GetFolders(null, !this.DisableAutomaticDetectionOfSentFolders);
               }
               else {
                  folder = mailbox.GetFolders();
               }
               // This call runs inside the try, so a failure here also disposes the mailbox.
               this.InternalSetSentItemsFolders(folder);
               // With withkeys the mailbox stays open and is reachable through the root's Key;
               // otherwise it is disposed now.
               if (withkeys) {
                  folder.Key = mailbox;
               }
               else {
                  DisposeHelper.DisposeAndNull(ref mailbox);
               }
            }
            catch {
                DisposeHelper.DisposeAndNull(ref mailbox);
                throw;
            }
            // Sorting runs after the try, once the mailbox is either attached to the tree or
            // disposed.
            folder.Sort(true);
            return folder;
        }

        /// <summary>
        /// Marks every folder whose path matches the configured SentFolders, ignoring case, as sent
        /// items. It only sets the purpose and never clears it, so folders already marked by
        /// automatic detection stay marked. With no sent folders configured it returns at once.
        /// </summary>
        private void InternalSetSentItemsFolders(FolderTree root) {
            List<string> sentFolders = this.SentFolders;
            if (sentFolders == null || sentFolders.Count == 0) { return; }
            List<FolderTree> allFolders = root.GetAllFolders();
            // The exclusion list is empty, so only the include list decides a match.
            string[] excludeSourceFolders = new string[0];
            foreach (FolderTree folder in allFolders) {
                if (FolderFilter.IsFolderIncluded_IgnoreCase(folder.Path, sentFolders, excludeSourceFolders)) {
                    Logger.Info("Found Sent Items Folder: $", folder.Path);
                    folder.Purpose = FolderPurpose.SentItems;
                }
            }
        }

        public void Test() {
            MailboxFactory.OpenMailbox(this).Dispose();
        }

        /// <summary>
        /// Falls back to "GlobeDown" for Generic and for any sub-type number not listed.
        /// </summary>
        public override string GetImageKey() {
            switch (this.SubType) {
                case ImapSubType.MDaemon:
                    return "MDaemon";
                case ImapSubType.Kerio:
                    return "Kerio";
                case ImapSubType.IceWarp:
                    return "IceWarp";
                default:
                    return "GlobeDown";
            }
        }

        public override string GetDisplayName() {
            return GetDisplayName(this.SubType);
        }

        /// <summary>
        /// Static, so the name for a sub-type can be read without a profile. Unlisted values get
        /// the generic IMAP name.
        /// </summary>
        public static string GetDisplayName(ImapSubType subType) {
            switch (subType) {
                case ImapSubType.MDaemon:
                    return RalviRio.Connectors.Imap.SR.DisplayNameMDaemon;
                case ImapSubType.Kerio:
                    return RalviRio.Connectors.Imap.SR.DisplayNameKerio;
                case ImapSubType.IceWarp:
                    return RalviRio.Connectors.Imap.SR.DisplayNameIceWarp;
                default:
                    return RalviRio.Connectors.Imap.SR.DisplayName;
            }
        }

        /// <summary>
        /// Both target patterns get the same value, so received and sent mail follow one folder
        /// layout.
        /// </summary>
        protected override void PostProcessContext(ImportContext context) {
            context.SourceEmailAddress = this.EmailAddress;
            context.TargetFolderPatternReceived = "{p-email}/{folder}";
            context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
        }

        private MasterUserAuthentication GetMasterUserAuthentication() {
            return new MasterUserAuthentication() {
                UserName = this.UserName,
                Password = this.Password,
                IdentityToActAs = this.IdentityToActAs
            };
        }

        private GenericAuthentication GetGenericAuthentication() {
            return new GenericAuthentication() {
                UserName = this.UserName,
                Password = this.Password
            };
        }

        /// <summary>
        /// This variant carries no user name, only the identity to act as and the password.
        /// </summary>
        private KerioMasterUserAuthentication GetKerioMasterUserAuthentication() {
            return new KerioMasterUserAuthentication() {
                IdentityToActAs = this.IdentityToActAs,
                Password = this.Password
            };
        }

        /// <summary>
        /// The checks run in order. An exact, case-sensitive match of UserName against the Kerio
        /// value wins even when IdentityToActAs is set. Otherwise a non-empty IdentityToActAs
        /// selects master user login with UserName, Password and that identity, and anything else
        /// logs in with plain UserName and Password.
        /// </summary>
        Authentication IAuthenticatingProfile.CreateAuthentication() {
            if (this.UserName == "{0FA15A82-A5FF-409E-BCAC-484571B96578}") { // Kerio Master User Account
                return this.GetKerioMasterUserAuthentication();
            }
            if (!string.IsNullOrEmpty(this.IdentityToActAs)) {
                return this.GetMasterUserAuthentication();
            }
            return this.GetGenericAuthentication();
        }

      public MailboxKind MailboxType {
         get { return MailboxKind.Generic; }
      }

      /// <summary>
      /// True only when the protocol counts as secure and certificate policy errors are not
      /// ignored.
      /// </summary>
      public bool OutboundConnectionSecure {
         get { return HashHelper.IsSecureProtocol(this.Protocol) && !this.IgnoreSSLPolicyErrors; }
      }
    }
