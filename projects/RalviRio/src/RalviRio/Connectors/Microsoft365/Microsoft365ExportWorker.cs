/*
 * Export worker for Microsoft 365 profiles; all its behaviour comes from ExportWorkerBase, and it
 * only keeps the typed profile in a field.
 */
using RalviRio.RemoteApi;

namespace RalviRio.Connectors.Microsoft365
{
    internal sealed class Microsoft365ExportWorker: ExportWorkerBase
    {
        #region Constructors

        public Microsoft365ExportWorker(Microsoft365ExportProfile exportProfile): base(exportProfile)
        {
            this.exportProfile = exportProfile;
        }
        #endregion

        #region Private Fields

        private readonly Microsoft365ExportProfile exportProfile;

        #endregion

    }
}
