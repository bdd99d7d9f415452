/*
 * Runs the batch import for an MDaemonBatchImportProfile. Before child profiles are created, and
 * after the base preparation, it synchronizes the directory through the host's service when
 * PerformDirectorySync is set.
 */
using RalviRio.RemoteApi;

namespace RalviRio.Connectors.MultiMailbox
{
    internal sealed class MDaemonBatchImportWorker: BatchImportWorker
    {
        #region Constructors

        public MDaemonBatchImportWorker(MDaemonBatchImportProfile mmImportProfile): base(mmImportProfile)
        {
            this.mmImportProfile = mmImportProfile;
        }

        #endregion

        #region Protected Methods

        protected override void BeforeCreateImportProfiles()
        {
            base.BeforeCreateImportProfiles();
            if (mmImportProfile.PerformDirectorySync)
                ExchangeAutodiscovery.Synchronize(mmImportProfile.ProfileHost.Service);
        }
        #endregion

        #region Private Fields

        private MDaemonBatchImportProfile mmImportProfile;

        #endregion
    }
}
