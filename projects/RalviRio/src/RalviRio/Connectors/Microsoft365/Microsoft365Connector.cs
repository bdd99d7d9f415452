/*
 * Describes the Microsoft 365 connector to the rest of the program. It gives a fixed internal name
 * and image key, localized display names for single and batch use, and a factory for each of its
 * three profile kinds. Each factory builds a new profile around the IServerContext it is given.
 */
using RalviRio.RemoteApi;

namespace RalviRio.Connectors.Microsoft365
{
    internal sealed class Microsoft365Connector: Connector
    {
        #region ConnectorBase Overrides

        public override string GetDisplayName()
            => SR.DisplayName;

        public override string GetImageKey()
            => "Microsoft365";

        /// <summary>
        /// The same fixed text as the image key. Unlike GetDisplayName it is not localized, so it
        /// stays the same whatever the UI language.
        /// </summary>
        public override string GetInternalName()
            => "Microsoft365";

        public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
            => new Microsoft365BatchImportProfile(host);

        public override ExportProfile CreateExportProfile(IServerContext host)
            => new Microsoft365ExportProfile(host);

        public override ImportProfile2 CreateImportProfile(IServerContext host)
            => new Microsoft365ImportProfile(host);

        #endregion

        /// <summary>
        /// Static, so callers can read the batch display name without creating a connector.
        /// </summary>
        public static string SRDisplayNameBatch
        {
            get
            {
                return SR.DisplayNameBatch;
            }
        }
    }
}
