/*
 * Registers the MDaemon connector with a fixed internal name and image key and a localized display
 * name, and creates MDaemonBatchImportProfile as its batch import profile for a server context.
 */
using RalviRio.Connectors.MultiMailbox;

namespace RalviRio.Connectors.MDaemon
{
    internal sealed class MDaemonConnector: Connector
    {
        #region ConnectorBase Overrides

        public override string GetInternalName()
            => "MDaemon";

        public override string GetDisplayName()
            => RalviRio.Connectors.MDaemon.SR.DisplayNameMulti;

        public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
            => new MDaemonBatchImportProfile(host);

        public override string GetImageKey()
            => "MDaemon";

        #endregion
    }
}
