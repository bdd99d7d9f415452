/*
 * Runs the batch import for a Microsoft 365 batch profile and adds one step before child profiles
 * are created. After the base class's own preparation, it synchronizes the directory through the
 * profile host's service when PerformDirectorySync is set.
 */
using RalviRio.RemoteApi;

namespace RalviRio.Connectors.Microsoft365
{
    internal sealed class Microsoft365BatchImportWorker: BatchImportWorker
    {
        #region Constructors

        public Microsoft365BatchImportWorker(Microsoft365BatchImportProfile microsoft365BatchImportProfile): base(microsoft365BatchImportProfile)
        {
            this.microsoft365BatchImportProfile = microsoft365BatchImportProfile;
        }

        #endregion

        #region Protected Methods

        protected override void BeforeCreateImportProfiles()
        {
            base.BeforeCreateImportProfiles();
            if (microsoft365BatchImportProfile.PerformDirectorySync)
                ExchangeAutodiscovery.Synchronize(microsoft365BatchImportProfile.ProfileHost.Service);
        }
        #endregion

        #region Private Fields

        private Microsoft365BatchImportProfile microsoft365BatchImportProfile;

        #endregion
    }
}
