/*
 * A connector registered under the internal name and image key "SeaMonkey". It shows the SeaMonkey
 * display name and creates SeaMonkey import and export profiles for the given server context.
 */
using System;
using System.Windows.Forms;
using RalviRio.Connectors.Mozilla;

internal sealed class WebMailConnector : Connector
{
	public override String GetInternalName()
	{
		return "SeaMonkey";
	}

	public override String GetDisplayName()
	{
		return SR.SeaMonkeyDisplayName;
	}

	public override ImportProfile2 CreateImportProfile(IServerContext host)
	{
		return new SeaMonkeyImportProfile(host);
	}

	public override ExportProfile CreateExportProfile(IServerContext host)
	{
		return new SeaMonkeyExportProfile(host);
	}

	public override String GetImageKey()
	{
		return "SeaMonkey";
	}
}
