/// <summary>
/// Pings the service, reports its status and reloads branding.
/// </summary>
internal interface IServiceController
{
	void Ping();
	ContextServiceStatus GetServiceStatus();
	void ReloadBranding();
}
