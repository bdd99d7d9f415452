/*
 * The connectors of the journal source profile (JournalSourceProfile.CreateConnector; the client has its own
 * GatewayConnector and NoSpamProxyConnector): journal sources such as a gateway, a mail server or a
 * hosted mail service ("Gateway"), and the NoSpamProxy gateway ("NoSpamProxy"), whose profiles have that source type.
 */
internal class GatewayConnector : ConnectorBase
{
	public override string GetInternalName()
	{
		return "Gateway";
	}

	public override string GetDisplayName()
	{
		return AppInfo.GetGatewayName();
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new JournalSourceProfile(host);
	}

	public override string GetImageKey()
	{
		return "ZaldeLio";
	}
}

internal sealed class NoSpamProxyConnector : GatewayConnector
{
	public override string GetInternalName()
	{
		return "NoSpamProxy";
	}

	public override string GetDisplayName()
	{
		return "NoSpamProxy";
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new JournalSourceProfile(host) { SourceType = JournalSourceProfile.SourceKind.NoSpamProxy };
	}

	public override string GetImageKey()
	{
		return "NoSpamProxy";
	}
}
