/*
 * Import profile for a Gmail mailbox read over IMAP, with its settings kept in the profile's
 * string-keyed property store. The host and protocol are fixed, and the login name is the email
 * address. GetSourceFolders opens the mailbox through MailboxFactory with this profile as its
 * settings. It uses each folder's IMAP flags to auto-exclude junk and trash and to mark All Mail
 * and sent folders, then reorders the tree. The withkeys argument decides whether the open mailbox
 * stays attached to the returned tree.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Connectors;
using RalviRio.Connectors.GoogleMail;

   internal sealed class GoogleMailImportProfile : ImportProfileBase, IAuthenticatingProfile, IConnectionSettings, IExcludeUnReadOption, IDateFilterable, IExtendedProfile, IOutboundConnectionSecurity {

      public GoogleMailImportProfile(ProfileHost2 host)
         : base(host) {
      }

      public override bool RunOnServerSide {
         get { return true; }
      }

      /// <summary>
      /// Connection logging is on when the global debug log is enabled or when this profile has its
      /// own explicit flag set.
      /// </summary>
      bool IConnectionSettings.WriteConnectionDebugLog {
         get { return DebugLog.Enabled || this.__ConnectionDebugLogExplicitlyEnabled; }
      }

      protected override ConnectorBase CreateConnector() {
         return new GoogleMailConnector();
      }

      public override ImportWorker CreateImportWorker() {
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

      /// <summary>
      /// A null from GetInt32 reads as 0. The setter stores the decimal string, e.g. 30 becomes
      /// "30".
      /// </summary>
      public int Timeout {
         get {
            return this.GetInt32("timeout") ?? 0;
         }
         set {
            this["timeout"] = value.ToString();
         }
      }

      /// <summary>
      /// Stored as "1" or "0", since Convert.ToInt32 turns true into 1. Any other stored text,
      /// including a missing entry, reads as false.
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

      /// <summary>
      /// Only the user name varies between Gmail profiles, and it reuses EmailAddress.
      /// </summary>
      string IConnectionSettings.Host { get { return "imap.googlemail.com"; } }
      string IConnectionSettings.Protocol { get { return "IMAP-SSL"; } }
      string IConnectionSettings.UserName { get { return this.EmailAddress; } }

      public override FolderTree GetSourceFolders(bool withkeys) {
         FolderTree folder = new FolderTree();
         IMailbox mailbox = MailboxFactory.OpenMailbox(this);
         try {
            var folderRawFlags = new Dictionary<string, string[]>();
            // The callback records each folder's raw IMAP flags under its name, and the loop below
            // looks them up by the folder's Key, so the two must match. A name reported twice
            // keeps its last flags. A failing cast or call throws into the catch below, which
            // disposes the mailbox.
            folder = ((AutoDiscoverMailboxSession)mailbox).GetFolders((name, rawFlags) => folderRawFlags[name] = rawFlags, false);
            FolderTree allMail = null;
            FolderTree inbox = null;
            foreach (var f in folder.GetAllFolders()) {
               // rename INBOX to Inbox
               if (string.Compare(f.Name, "INBOX", StringComparison.OrdinalIgnoreCase) == 0) {
                  f.Name = "Inbox"; // change name of INBOX folder
                  inbox = f;
               }
               // configure flags
               string[] rawFlags;
               // Folders without a key or without recorded flags keep their defaults. If more than
               // one folder carries \All, the last one seen becomes allMail.
               if (f.Key != null && folderRawFlags.TryGetValue((string)f.Key, out rawFlags)) {
                  foreach (string rawFlag in rawFlags) {
                     // exclude [Gmail]/Spam and [Gmail]/Trash automatically
                     if (string.Compare(rawFlag, @"\Junk", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(rawFlag, @"\Trash", StringComparison.OrdinalIgnoreCase) == 0) {
                        f.IsAutoExcluded = true;
                     }
                     else if (string.Compare(rawFlag, @"\All", StringComparison.OrdinalIgnoreCase) == 0) {
                        allMail = f;
                     }
                     else if (string.Compare(rawFlag, @"\Sent", StringComparison.OrdinalIgnoreCase) == 0) {
                        f.Purpose = FolderPurpose.SentItems;
                     }
                  }
               }
            }
            // Sorting runs before the moves below, so the moves override the sort order; sorting
            // again afterwards would undo them.
            folder.Sort(true);

            // Exactly one top-level folder is expected. Zero or two both throw, and the catch then
            // disposes the mailbox.
            if (folder.Folders.Count != 1) {
               throw new Exception("Internal error: Invalid folder structure retrieved by IMAP mailbox implementation.");
            }
            FolderTree gmailFolder = folder.Folders[0];
            // An inbox directly under the top-level folder gets the same remove-and-re-add move
            // used for All Mail below. An inbox deeper in the tree is left in place.
            if (inbox != null && inbox.Parent == gmailFolder) {
               gmailFolder.Folders.Remove(inbox);
               gmailFolder.Folders.Add(inbox);
            }
            // move All Mail to bottom
            if (allMail != null && allMail.Parent != null && allMail.Parent.Parent == gmailFolder) {
               FolderTree allMail2 = allMail.Parent;
               allMail2.Parent.Folders.Remove(allMail2);
               allMail2.Parent.Folders.Add(allMail2);
               allMail2.Folders.Remove(allMail);
               allMail2.Folders.Add(allMail);
            }

            // With withkeys the mailbox stays open and is reachable through the root's Key; only
            // without it is the mailbox disposed here.
            if (withkeys) {
               folder.Key = mailbox;
            }
            else {
               DisposeHelper.DisposeAndNull(ref mailbox);
            }
         } 
         catch {
            // Any failure disposes the mailbox, and the bare throw rethrows the original exception
            // with its stack intact.
            DisposeHelper.DisposeAndNull(ref mailbox);
            throw;
         }
         return folder;
      }

      public override string AutoExcludedSourceFolders {
         get { return RalviRio.Connectors.GoogleMail.SR.AutoExcludedSourceFolders; }
      }

      /// <summary>
      /// Opening and at once disposing the mailbox is the whole test, and any exception from
      /// opening reaches the caller.
      /// </summary>
      public void Test() {
         MailboxFactory.OpenMailbox(this).Dispose();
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

      /// <summary>
      /// Logs in with the email address as the user name and the password held by the base profile.
      /// </summary>
      Authentication IAuthenticatingProfile.CreateAuthentication() {
         return new GenericAuthentication() {
            UserName = this.EmailAddress,
            Password = this.Password
         };
      }

      public MailboxKind MailboxType {
         get { return MailboxKind.GoogleMailLegacy; }
      }
   }
