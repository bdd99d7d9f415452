/*
 * Registers the POP3 connector under a fixed internal name and the GlobeDown image key, and builds
 * a Pop3ImportProfile.
 */
using RalviRio.Common;

internal sealed class Pop3Connector : Connector
{
	public override string GetInternalName()
	{
		return "POP3";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.Pop3.SR.DisplayName;
	}

	public override ImportProfile2 CreateImportProfile(IServerContext host)
	{
		return new Pop3ImportProfile(host);
	}

	public override string GetImageKey()
	{
		return "GlobeDown";
	}
}
