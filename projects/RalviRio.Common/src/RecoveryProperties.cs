using System.IO;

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

	/// <summary>
	/// The settings as a session operation's argument (ApiSerializer): their JSON text (PropertyBag.Serialize(writer)).
	/// Without it they went as the JSON of the bag object, which carries no values, and a profile sent to the server
	/// arrived empty.
	/// </summary>
	public static new RecoveryProperties Deserialize(BinaryReader reader)
	{
		return Deserialize(reader.ReadString());
	}
}
