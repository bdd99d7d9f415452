/*
 * Defines the "Group" connector and its batch profile. The profile holds an in-memory list of
 * import profiles instead of stored settings. Reading or writing properties throws
 * NotSupportedException, so the list is filled through Profiles and handed on by
 * CreateImportProfiles.
 */
using System;
using System.Collections.Generic;
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;

internal sealed class GroupConnector : ConnectorBase {

   public override string GetInternalName() {
      return "Group";
   }

   public override string GetDisplayName() {
      return "Group";
   }

   public override BatchImportProfileBase CreateBatchImportProfile(ProfileHost2 host) {
      return new GroupBatchImportProfile(host);
   }

   public override string GetImageKey() {
      return "GlobeDown";
   }

}

internal sealed class GroupBatchImportProfile : BatchImportProfileBase {
   private List<ImportProfileBase> _profiles = new List<ImportProfileBase>();

   public GroupBatchImportProfile(ProfileHost2 host)
      : base(host) {
   }

   protected override ConnectorBase CreateConnector() {
      return new GroupConnector();
   }

   public override IWorker CreateWorker() {
      return new GroupBatchWorker(this);
   }

   public List<ImportProfileBase> Profiles {
      get {
         return _profiles;
      }
   }

   protected override void ReadProperties() {
       throw new NotSupportedException();
   }

   protected override void WriteProperties() {
       throw new NotSupportedException();
   }

   /// <summary>
   /// Returns the same list instance as Profiles, not a copy, so a change made through either is
   /// visible through the other.
   /// </summary>
   public override List<ImportProfileBase> CreateImportProfiles() {
      return this._profiles;
   }
}
