/*
 * Import profile that reads mail from a local SeaMonkey profile chosen by name, "default" unless
 * changed. GetSeaMonkeyProfiles lists the names that MozillaProfiles finds. GetSourceFolders opens
 * the chosen profile through ProfileMailbox, and PostProcessContext prefixes target folders with
 * "SeaMonkey". Date filters are stored, while excluding unread mail is not supported.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Connectors.Mozilla;

internal sealed class SeaMonkeyImportProfile : ImportProfileBase, IDateFilterable, IExcludeUnReadOption {

   public SeaMonkeyImportProfile(ProfileHost2 host)
      : base(host) {
      this.SeaMonkeyProfile = "default";
   }

   protected override ConnectorBase CreateConnector() {
      return new SeaMonkeyConnector();
   }

   public override ImportWorker CreateImportWorker() {
      return new ProfileImportWorker(this);
   }

   public string SeaMonkeyProfile {
      get {
         return this["seaMonkeyProfile"];
      }
      set {
         this["seaMonkeyProfile"] = value;
      }
   }

   /// <summary>
   /// Always false, and the setter drops the value, matching ExcludeUnReadSupported being false.
   /// </summary>
   public bool ExcludeUnRead {
      get {
         return false;
      }
      set {
         // nop
      }
   }

   bool IExcludeUnReadOption.ExcludeUnReadSupported { get { return false; } }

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
   /// Collects the dictionary's keys and sorts them with the default string comparer, so keys
   /// "work" and "default" come back as "default", "work". A null dictionary yields an empty list.
   /// </summary>
   public List<string> GetSeaMonkeyProfiles() {
      List<string> profiles = new List<string>();
      Dictionary<string, string> seaMonkeyProfiles = MozillaProfiles.GetSeaMonkeyProfiles();
      if (seaMonkeyProfiles != null) {
         foreach (string profile in seaMonkeyProfiles.Keys) {
            profiles.Add(profile);
         }
      }
      profiles.Sort();
      return profiles;
   }

   public override string AutoExcludedSourceFolders {
      get { return RalviRio.Connectors.Mozilla.SR.AutoExcludedSourceFolders; }
   }

   /// <summary>
   /// The mailbox is created before the try, so a failing constructor leaves nothing to dispose.
   /// With withkeys the mailbox stays open and is reachable through the root's Key. Without
   /// withkeys, and on any failure, it is disposed here.
   /// </summary>
   public override FolderTree GetSourceFolders(bool withkeys) {
      IMailbox mailbox = new ProfileMailbox(ClientKind.SeaMonkey, this.SeaMonkeyProfile);
      try {
         FolderTree folder = mailbox.GetFolders();
         if (withkeys) {
            folder.Key = mailbox;
         }
         else {
            DisposeHelper.DisposeAndNull(ref mailbox);
         }
         return folder;
      }
      catch {
         DisposeHelper.DisposeAndNull(ref mailbox);
         throw;
      }
   }

   /// <summary>
   /// True only when the profile value contains a backslash; "default" and other plain names give
   /// false.
   /// </summary>
   public override bool CanRunAsAnyWindowsUser {
      get { return this.SeaMonkeyProfile != null && this.SeaMonkeyProfile.Contains("\\"); }
   }

   /// <summary>
   /// Both patterns get the same value, so received and sent mail follow one "SeaMonkey"-prefixed
   /// pattern.
   /// </summary>
   protected override void PostProcessContext(ImportContext context) {
      context.TargetFolderPatternReceived = "SeaMonkey {folder}";
      context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
   }

   /// <summary>
   /// Returns a summary of the profile.
   /// </summary>
   public override ProfileSummary GetSummary() {
      ProfileSummary summary = base.GetSummary();
      summary.Mailbox = this.SeaMonkeyProfile;
      return summary;
   }
}
