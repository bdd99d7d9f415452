using Newtonsoft.Json;

/// <summary>
/// Where and when the server creates a new archive store by itself: the directories of the new store's database,
/// content and index, and the size (GB) of the current store at which a new one is created.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
public class AutoCreateConfiguration
{
	[JsonProperty("databaseBaseDirectory")]
	public string DatabaseBaseDirectory { get; set; }

	[JsonProperty("contentBaseDirectory")]
	public string ContentBaseDirectory { get; set; }

	[JsonProperty("indexBaseDirectory")]
	public string IndexBaseDirectory { get; set; }

	[JsonProperty("sizeThreshold")]
	public int? SizeThreshold { get; set; }

	public void ValidateObject(string paramName)
	{
		ArgumentValidator.AbsolutePath(DatabaseBaseDirectory, paramName + ".databaseBaseDirectory");
		ArgumentValidator.AbsolutePath(ContentBaseDirectory, paramName + ".contentBaseDirectory");
		ArgumentValidator.AbsolutePath(IndexBaseDirectory, paramName + ".indexBaseDirectory");
		if (SizeThreshold.HasValue)
			ArgumentValidator.PositiveNonZeroInteger(SizeThreshold.Value, paramName + ".sizeThreshold");
	}
}

/// <summary>
/// The store's automatic creation settings as it keeps them: the configuration, and the interval settings of the
/// older (legacy) form when the store still runs by them.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
public sealed class AutoCreateStoreConfiguration : AutoCreateConfiguration
{
	[JsonProperty("isLegacyConfiguration")]
	public bool? IsLegacyConfiguration { get; set; }

	[JsonProperty("enabled")]
	public bool Enabled { get; set; }

	[JsonProperty("interval")]
	public AutoCreateInterval Interval { get; set; }

	[JsonProperty("numberOfMessagesThreshold")]
	public int? NumberOfMessagesThreshold { get; set; }
}

/// <summary>
/// How often the legacy automatic store creation starts a new store.
/// </summary>
public enum AutoCreateInterval
{
	Disabled = 0,
	Yearly = 1
}
