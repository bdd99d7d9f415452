/// <summary>
/// The server's global properties, read and written one by one through the session.
/// </summary>
public sealed class GlobalPropertyStore : PropertyBag
{
    /// <summary>
    /// How a true or false value is stored (PropertyBag.Write(name, bool?)).
    /// </summary>
    public const string TrueValue = "1";
    public const string FalseValue = "0";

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
