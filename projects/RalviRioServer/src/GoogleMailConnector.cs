/*
 * Connector entry for Gmail. It supplies the connector's names and image key and builds
 * GoogleMailImportProfile instances. It overrides no batch or export factory, so those come from
 * ConnectorBase.
 */
using System.Windows.Forms;
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Connectors;
using RalviRio.Connectors.GoogleMail;

    internal sealed class GoogleMailConnector : ConnectorBase {

        public override string GetInternalName() {
            return "GoogleMail";
        }

        public override string GetDisplayName() {
            return RalviRio.Connectors.GoogleMail.SR.DisplayName;
        }

        /// <summary>
        /// Each call returns a new import profile bound to the given host.
        /// </summary>
        public override ImportProfileBase CreateImportProfile(ProfileHost2 host) {
            return new GoogleMailImportProfile(host);
        }

        public override string GetImageKey() {
            return "GoogleMail";
        }
    }
