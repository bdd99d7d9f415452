/*
 * Connector entry for IMAP servers. It supplies the names and the "GlobeDown" image key. It builds
 * this connector's import, batch import and export profiles, and each call creates a new profile
 * on the given host.
 */
using System.Windows.Forms;
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Connectors;
using RalviRio.Connectors.Imap;

    internal sealed class ImapConnector : ConnectorBase {

        public override string GetInternalName()
        {
            return "IMAP";
        }

        public override string GetDisplayName() {
            return RalviRio.Connectors.Imap.SR.DisplayName;
        }

        /// <summary>
        /// Import profiles may report a sub-type specific name and icon, while this connector
        /// always reports the generic ones.
        /// </summary>
        public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
        {
            return new ImapImportProfile(host);
        }

        public override BatchImportProfileBase CreateBatchImportProfile(ProfileHost2 host)
        {
            return new ImapBatchImportProfile(host);
        }

        public override ExportProfileBase CreateExportProfile(ProfileHost2 host)
        {
            return new ImapExportProfile(host);
        }

        public override string GetImageKey() {
           return "GlobeDown";
        }
    }
