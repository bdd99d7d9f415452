/*
 * Export worker for ImapExportProfile that passes the profile to ExportWorkerBase and keeps a
 * typed reference to it.
 */
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;

   internal sealed class ImapExportWorker : ExportWorkerBase {

       private ImapExportProfile imapExportProfile;

       public ImapExportWorker(ImapExportProfile imapExportProfile)
          : base(imapExportProfile) {

          this.imapExportProfile = imapExportProfile;
       }
   }
