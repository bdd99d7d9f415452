/*
 * Batch worker for ImapBatchImportProfile that passes the profile to BatchWorkerBase and also
 * keeps it under its own type.
 */
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;

   internal sealed class ImapBatchWorker : BatchWorkerBase {
      private ImapBatchImportProfile imapBatchImportProfile;

      public ImapBatchWorker(ImapBatchImportProfile imapBatchImportProfile)
         : base(imapBatchImportProfile) {
         this.imapBatchImportProfile = imapBatchImportProfile;
      }
   }
