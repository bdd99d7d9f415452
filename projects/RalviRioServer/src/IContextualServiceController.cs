/// <summary>
/// Ping, status and branding reload, each taking a TContext first.
/// </summary>
internal interface IContextualServiceController<TContext>
{
	void Ping(TContext context);
	ContextServiceStatus GetServiceStatus(TContext context);
	void ReloadBranding(TContext context);
}
