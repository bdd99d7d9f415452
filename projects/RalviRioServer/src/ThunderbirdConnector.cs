/*
 * Connector entry for Thunderbird. It supplies the connector's names and the "Thunderbird" image
 * key, and each call builds a new Thunderbird import or export profile on the given host.
 */
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Connectors;
using RalviRio.Connectors.Mozilla;
using System.Windows.Forms;

internal sealed class ThunderbirdConnector : ConnectorBase {
   public override string GetInternalName() {
      return "Thunderbird";
   }

   public override string GetDisplayName() {
         return RalviRio.Connectors.Mozilla.SR.ThunderbirdDisplayName;
   }

   public override ImportProfileBase CreateImportProfile(ProfileHost2 host) {
      return new ThunderbirdImportProfile(host);
   }

   public override ExportProfileBase CreateExportProfile(ProfileHost2 host) {
         return new ThunderbirdExportProfile(host);
   }

   public override string GetImageKey() {
      return "Thunderbird";
   }
}
