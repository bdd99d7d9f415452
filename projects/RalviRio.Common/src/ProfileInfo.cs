/*
 * A stored profile as the service hands it out (ProfileList, ProfileGetInfo): its ID and version,
 * owner, type ('I' import, 'E' export, 'B' both …), connector, name, settings and the server-side
 * execution settings (ProfileExecutionSettings in serialized form; null: runs on the client only).
 * The server's files call it Profile2.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public sealed class ProfileInfo : System.IComparable<ProfileInfo>
{
	[JsonProperty("id")]
	public long? ProfileID { get; set; }

	[JsonProperty("version")]
	public long? Version { get; set; }

	[JsonProperty("owner")]
	public string Owner { get; set; }

	public char Type { get; set; }

	[JsonProperty("type")]
	private string JsonType { get { return Type.ToString(); } set { Type = value[0]; } }

	[JsonProperty("connector")]
	public string Connector { get; set; }

	[JsonProperty("name")]
	public string Name { get; set; }

	public RecoveryProperties Properties { get; set; }

	[JsonProperty("details")]
	private string JsonProperties { get { return Properties?.Serialize(); } set { Properties = value == null ? null : RecoveryProperties.Deserialize(value); } }

	/// <summary>
	/// The settings as name and value (a new dictionary on each get; set replaces the settings).
	/// </summary>
	public System.Collections.Generic.Dictionary<string, string> __JsonDetails
	{
		get
		{
			var dic = new System.Collections.Generic.Dictionary<string, string>();
			if (Properties != null)
				foreach (string key in Properties.Keys)
					dic[key] = Properties[key];
			return dic;
		}
		set
		{
			Properties = new RecoveryProperties();
			foreach (var pair in value)
				Properties[pair.Key] = pair.Value;
		}
	}

	[JsonProperty("serverSideExecution")]
	public string ServerSideExecution { get; set; }

	/// <summary>
	/// The server-side execution settings as name and value (null: runs on the client only), as the telemetry reports them.
	/// </summary>
	public System.Collections.Generic.Dictionary<string, string> __JsonServerSideExecution
	{
		get
		{
			if (ServerSideExecution == null)
				return null;
			PropertyBag properties = PropertyBag.Deserialize(ServerSideExecution);
			var dic = new System.Collections.Generic.Dictionary<string, string>();
			foreach (string key in properties.Keys)
				dic[key] = properties[key];
			return dic;
		}
	}

	/// <summary>
	/// Set by the client while it sends a profile to be run with its password (cmd's archive/export commands). The JSON
	/// above writes the settings in full either way: the server's Types.cs masks one setting when this is false, but that setting's
	/// name is a hidden string (not decoded), so nothing is masked here.
	/// </summary>
	public bool IncludePasswordWhenSerializing { get; set; }

	/// <summary>
	/// Writes the profile (its JSON) for the clipboard.
	/// </summary>
	public void Serialize(System.IO.BinaryWriter writer)
	{
		writer.Write(JsonConvert.SerializeObject(this));
		writer.Flush();
	}

	public static ProfileInfo Deserialize(System.IO.BinaryReader reader)
	{
		return JsonConvert.DeserializeObject<ProfileInfo>(reader.ReadString());
	}

	/// <summary>
	/// Profiles sort by name (invariant culture, case-insensitive), as the server's Types.cs sorts them.
	/// </summary>
	public int CompareTo(ProfileInfo other)
	{
		return string.Compare(Name, other.Name, System.StringComparison.InvariantCultureIgnoreCase);
	}

	/// <summary>
	/// Owners are compared only when both are known; equal or unknown owners leave it to the names (culture-sensitive,
	/// case-insensitive), as the server's Types.cs compares them.
	/// </summary>
	public static int CompareByOwnerAndName(ProfileInfo x, ProfileInfo y)
	{
		if (x.Owner != null && y.Owner != null)
		{
			int ownerComp = string.Compare(x.Owner, y.Owner, System.StringComparison.CurrentCultureIgnoreCase);
			if (ownerComp != 0)
			{
				return ownerComp;
			}
		}
		return System.StringComparer.CurrentCultureIgnoreCase.Compare(x.Name, y.Name);
	}
}
