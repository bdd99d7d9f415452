/// <summary>
/// Port numbers by role: 443, 143 and 993 for the client access server, and 8470 to 8474 for the
/// HTTPS, API and TCP endpoints.
/// </summary>
internal static class ServicePorts
{
	public const int ClientAccessServerHttps = 443;
	public const int ClientAccessServerImapExplicitTls = 143;
	public const int ClientAccessServerImapImplicitTls = 993;
	public const int ManagementServerHttps = 8470;
	public const int ManagementServerTcp = 8471;
	public const int InstanceHostTcp = 8472;
	public const int ClientAccessServerTcp = 8473;
	public const int ManagementServerApiHttps = 8474;
}
