/// <summary>
/// The global properties of a store, read and written one by one where the store keeps them
/// (the master database's GLOBALPROPERTY table, or the server through the session API).
/// </summary>
internal abstract class StoreProperties : PropertyBag
{
	public const string TrueValue = "1";
	public const string FalseValue = "0";

	public abstract override string this[string name] { get; set; }
}
