/// <summary>
/// The server's property bag: profile settings, recovery records of the stores and the database header
/// values, serialized as the client's <see cref="PropertyBag"/> is.
/// </summary>
public sealed class RecoveryProperties : PropertyBag
{
	public static new RecoveryProperties Deserialize(string serialized)
	{
		var result = new RecoveryProperties();
		result.Load(serialized);
		return result;
	}

	public new RecoveryProperties Clone()
	{
		return Deserialize(Serialize());
	}
}
