/*
 * Describes the cloud zip export connector: a fixed internal name and image key, a display name
 * looked up from the localized resource table, and export profiles of type ExportProfile2 bound to
 * the given server context.
 */
using System.IO;
using Rebex.IO;
using Rebex.Net;
using Rebex.Mail;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;

using RalviRio.Common;
using RalviRio.Common.Types;
using SR = RalviRio.Connectors.Belvarex.SR;

internal sealed class ExportBundleConnector : Connector {
    public override string GetInternalName() {
        return "Cloud Zip File";
    }

    public override string GetDisplayName() {
        return SR.DisplayNameBulkMigration;
    }

    public override ExportProfile CreateExportProfile( IServerContext host) {
        return new ExportProfile2( host );
    }

    public override string GetImageKey() {
        return "RalviRioCloud";
    }
}
