/// <summary>
/// The server's global properties as a session sees them (ApiMethods' settings methods, the connectors' profile host
/// ServerSessionContext): read and written one by one through the session, so its rights checks apply.
/// </summary>
internal sealed class GlobalPropertyStore : StoreProperties
{
	private readonly SessionContext _service;

	public GlobalPropertyStore(SessionContext service)
	{
		_service = service;
	}

	public override string this[string name]
	{
		get { return _service.StoreGetGlobalProperty(name); }
		set { _service.StoreSetGlobalProperty(name, value); }
	}
}
