/// <summary>
/// The Exchange proxy connector ("Proxy"). Proxy profiles can no longer be made (the dashboard still warns about one
/// left from an old version), so it creates no profile.
/// </summary>
internal sealed class ExchangeProxyConnector : ConnectorBase
{
	public override string GetInternalName()
	{
		return "Proxy";
	}

	public override string GetDisplayName()
	{
		return "Exchange Proxy";
	}

	public override string GetImageKey()
	{
		return "ZaldeLio";
	}
}
