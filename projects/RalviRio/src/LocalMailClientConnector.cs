/*
 * Registers a connector under the internal name and image key "Thunderbird". It supplies the
 * localized Thunderbird display name and creates Thunderbird import and export profiles bound to
 * the given server context.
 */
using System;
using System.Windows.Forms;
using RalviRio.Connectors.Mozilla;

internal sealed class LocalMailClientConnector : Connector
{
	public override String GetInternalName()
	{
		return "Thunderbird";
	}

	public override String GetDisplayName()
	{
		return SR.ThunderbirdDisplayName;
	}

	public override ImportProfile2 CreateImportProfile(IServerContext host)
	{
		return new ThunderbirdImportProfile(host);
	}

	public override ExportProfile CreateExportProfile(IServerContext host)
	{
		return new ThunderbirdExportProfile(host);
	}

	public override String GetImageKey()
	{
		return "Thunderbird";
	}
}
