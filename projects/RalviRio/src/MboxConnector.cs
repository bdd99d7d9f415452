/*
 * Registers the MBOX connector under a fixed internal name and image key, and builds an
 * MboxImportProfile for the server context.
 */
using RalviRio.Common;

internal sealed class MboxConnector : Connector
{
	public override string GetInternalName()
	{
		return "MBOX";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.Mbox.SR.DisplayName;
	}

	public override ImportProfile2 CreateImportProfile(IServerContext host)
	{
		return new MboxImportProfile(host);
	}

	public override string GetImageKey()
	{
		return "Mbox";
	}
}
