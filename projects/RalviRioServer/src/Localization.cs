/// <summary>
/// Stand-in for the localized message table the network share manager reads by key (IDMSG_…), which no file of the
/// product holds: gives the key itself.
/// </summary>
internal static class Localization
{
	public static string Get(string key)
	{
		return key;
	}
}
