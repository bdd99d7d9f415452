/*
 * A connector named "Outlook" with the "Outlook" image key. It creates OutlookProfileSettings for
 * import and OutlookExportProfile for export, each bound to the given server context.
 */
using RalviRio.Connectors.Outlook;
using System;
using System.Windows.Forms;

internal sealed class OutlookConnector : Connector
{
	public override String GetInternalName()
	{
		return "Outlook";
	}

	public override String GetDisplayName()
	{
		return SR.DisplayName;
	}

	public override ImportProfile2 CreateImportProfile(IServerContext host)
	{
		return new OutlookProfileSettings(host);
	}

	public override ExportProfile CreateExportProfile(IServerContext host)
	{
		return new OutlookExportProfile(host);
	}

	public override String GetImageKey()
	{
		return "Outlook";
	}
}
