/*
 * Batch worker for GroupBatchImportProfile that hands the profile to BatchWorkerBase and also
 * keeps a typed reference to it.
 */
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;

internal sealed class GroupBatchWorker : BatchWorkerBase {
   private GroupBatchImportProfile groupBatchImportProfile;

   public GroupBatchWorker(GroupBatchImportProfile groupBatchImportProfile)
      : base(groupBatchImportProfile) {
      this.groupBatchImportProfile = groupBatchImportProfile;
   }
}
