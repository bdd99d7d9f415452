/*
 * Connector entry for SeaMonkey. It supplies the connector's names and the "SeaMonkey" image key,
 * and each call builds a new SeaMonkey import or export profile on the given host.
 */
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Connectors;
using RalviRio.Connectors.Mozilla;
using System.Windows.Forms;

internal sealed class SeaMonkeyConnector : ConnectorBase {

   public override string GetInternalName() {
      return "SeaMonkey";
   }

   public override string GetDisplayName() {
         return RalviRio.Connectors.Mozilla.SR.SeaMonkeyDisplayName;
   }

   public override ImportProfileBase CreateImportProfile(ProfileHost2 host) {
      return new SeaMonkeyImportProfile(host);
   }

   public override ExportProfileBase CreateExportProfile(ProfileHost2 host) {
         return new SeaMonkeyExportProfile(host);
   }

   public override string GetImageKey() {
      return "SeaMonkey";
   }
}
