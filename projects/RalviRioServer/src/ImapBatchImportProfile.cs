/*
 * Expands one administrator-run batch setting into many per-mailbox IMAP import profiles. The
 * shared connection and filter options sit in this profile's own string property bag.
 * CreateImportProfiles reads a UTF-8 CSV file named by Path and creates any target users the
 * server lacks. It returns one ImapImportProfile per usable row, with the shared options copied
 * onto each and the archive routed to that row's target user.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Connectors.Imap;

internal sealed class ImapBatchImportProfile : BatchImportProfileBase, IDeleteConditional, IExcludeUnReadOption, IDateFilterable, IFolderFilterable, IExtendedProfile, IDirectorySyncOptions, ICatchallProfile {
   /// <summary>
   /// Construction fails outright for the Service Provider Edition and for non-administrator
   /// sessions, so an instance only exists for an administrator on a supported edition. The
   /// protocol then starts as IMAP-TLS, which the setter may later overwrite.
   /// </summary>
   public ImapBatchImportProfile(ProfileHost2 host)
      : base(host) {
      if (host.ProductType == ProductType.ServiceProviderEdition) {
         throw new NotSupportedException("The IMAP batch archiver based on CSV files is not available in RalviRio Service Provider Edition.");
      }
      if (!host.Service.SessionGetUserIsAdmin()) {
         throw new ServerAccessDeniedException("The IMAP batch archiver can only be run by administrators.");
      }
      this.Protocol = "IMAP-TLS";
   }

   protected override ConnectorBase CreateConnector() {
      return new ImapConnector();
   }

   public override IWorker CreateWorker() {
      return new ImapBatchWorker(this);
   }

   public override bool RunOnServerSide {
      get { return true; }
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

   public string Path {
      get {
         return this["path"];
      }
      set {
         this["path"] = value;
      }
   }

   public bool ExcludeUnRead {
      get {
         // Stored as "1" or "0" through Convert.ToInt32; any other stored text, including none,
         // reads as false.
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

   public string DeleteCondition {
      get {
         return this["deleteCondition"];
      }
      set {
         this["deleteCondition"] = value;
      }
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

   public int Timeout {
       get {
         // A missing value reads as 0; the setter stores the decimal text.
         return this.GetInt32("timeout") ?? 0;
       }
       set {
         this["timeout"] = value.ToString();
       }
   }

   /// <summary>
   /// Columns are read by position: user name, password, e-mail address, target user. The first row
   /// is skipped as a header, and rows lacking a user name or password are ignored. If the
   /// normalized Path is null or names no existing file, FileNotFoundException is thrown before
   /// anything is created.
   /// </summary>
   public override List<ImportProfileBase> CreateImportProfiles() {
      string path = StringNormalizer.Normalize(this.Path);
      if (path == null || !System.IO.File.Exists(path)) {
         throw new System.IO.FileNotFoundException();
      }
      // Snapshot of existing user names. Names created below are appended, so a second row with
      // the same target user does not add that user again.
      List<string> users = new List<string>();
      foreach (UserInfo userInfo in this.ProfileHost.Service.UserList(false, false)) {
         users.Add(userInfo.UserName);
      }
      using (var reader = new CsvReader(System.IO.File.ReadAllText(path, Encoding.UTF8))) {
         reader.Read(); // skip header
         List<ImportProfileBase> importProfiles = new List<ImportProfileBase>();
         while (reader.Read()) {
            string userName = StringNormalizer.Normalize(reader[0]);
            string password = StringNormalizer.Normalize(reader[1]);
            if (userName == null || password == null) {
               continue;
            }
            string emailAddress = null;
            string targetUserName = null;
            emailAddress = StringNormalizer.Normalize(reader[2]);
            targetUserName = StringNormalizer.Normalize(reader[3]);
            if (emailAddress == null) emailAddress = userName;
            emailAddress = emailAddress.ToLowerInvariant();
            if (!EmailValidator.IsEmailAddress(emailAddress)) {
               throw new Exception(emailAddress + " is not a valid e-mail address.");
            }
            if (targetUserName == null) targetUserName = userName;
            targetUserName = targetUserName.ToLowerInvariant();
            if (!users.Contains(targetUserName)) {
               // A new target user gets a generated password, integrated authentication, rights
               // for login, password change, import and editing import profiles, and read/write
               // access to the folder of the same name.
               this.ProfileHost.Service.UserAdd(targetUserName, PasswordGenerator.Generate(targetUserName), null, targetUserName, false, UserRights.Login | UserRights.ChangePassword | UserRights.Import | UserRights.ModifyImportProfiles, ImportScope.All, AuthenticationMode.Integrated);
               this.ProfileHost.Service.UserSetFolderAccess(targetUserName, targetUserName, FolderAccess.Read | FolderAccess.Write);
               users.Add(targetUserName);
            }
            ImapImportProfile profile = new ImapImportProfile(this.ProfileHost);
            // main properties
            profile.Name = emailAddress;
            profile.EmailAddress = emailAddress;
            profile.Protocol = this.Protocol;
            profile.Host = this.Host;
            // personal properties
            profile.UserName = userName;
            profile.Password = password;
            // import options
            profile.ExcludeUnRead = this.ExcludeUnRead;

            profile.CutOffBeforeDate = this.CutOffBeforeDate;
            profile.CutOffBeforeDateVariable = this.CutOffBeforeDateVariable;
            profile.CutOffDate = this.CutOffDate;
            profile.CutOffDateVariable = this.CutOffDateVariable;

            profile.DeleteInMailbox = this.DeleteCondition;
            profile.DeleteFlaggedMails = this.DeleteFlaggedMails;
            // advanced
            profile.Timeout = this.Timeout;
            profile.IgnoreSSLPolicyErrors = this.IgnoreSSLPolicyErrors;
            // Each list is cleared before copying, so the generated profile carries exactly the
            // batch's folder settings and not whatever it started with.
            profile.SentFolders.Clear();
            profile.SentFolders.AddRange(this.SentFolders);
            profile.DisableAutomaticDetectionOfSentFolders = this.DisableAutomaticDetectionOfSentFolders;
            profile.DisableAutoExcludeSourceFolders = this.DisableAutoExcludeSourceFolders;
            profile.IncludeSourceFolders.Clear();
            profile.IncludeSourceFolders.AddRange(this.IncludeSourceFolders);
            profile.ExcludeSourceFolders.Clear();
            profile.ExcludeSourceFolders.AddRange(this.ExcludeSourceFolders);
            profile.Owner = this.Owner;
            // target user
            profile.TargetUserFolder = targetUserName;
            profile.__ConnectionDebugLogExplicitlyEnabled = this.__ConnectionDebugLogExplicitlyEnabled;
            importProfiles.Add(profile);
         }
         return importProfiles;
      }
   }

   public override string GetDisplayName() {
      return RalviRio.Connectors.Imap.SR.DisplayNameMulti;
   }

   public bool OutboundConnectionSecure {
      // True only when HashHelper counts the protocol as secure and certificate policy errors are
      // not being ignored.
      get { return HashHelper.IsSecureProtocol(this.Protocol) && !this.IgnoreSSLPolicyErrors; }
   }
}
