using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RalviRio.Common.Types;

/// <summary>
/// One retention rule: messages older than Period PeriodInterval(s), by their message or archive date, matching the
/// optional search criteria, are kept (or deleted when Delete is set), applied in Order. Kept as JSON.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public sealed class RetentionPolicy
{
	public const int MaximumRetentionPolicyCount = 9999;

	/// <summary>
	/// The longest period in years the client accepts (no value given: the largest three-digit count, far below the end
	/// of the calendar that DateTime.AddYears reaches).
	/// </summary>
	public const int MaximumYears = 999;

	[JsonProperty("name")]
	public string Name { get; set; }

	[JsonProperty("order")]
	public int Order { get; set; }

	[JsonProperty("enabled")]
	public bool Enabled { get; set; }

	[JsonProperty("searchCriteria")]
	public RetentionSearchCriteria SearchCriteria { get; set; }

	[JsonProperty("period")]
	public int Period { get; set; }

	[JsonProperty("periodInterval")]
	[JsonConverter(typeof(StringEnumConverter))]
	public DateInterval PeriodInterval { get; set; }

	[JsonProperty("referenceDateType")]
	[JsonConverter(typeof(StringEnumConverter))]
	public ReferenceDateType? ReferenceDateType { get; set; }

	[JsonProperty("delete")]
	public bool Delete { get; set; }

	/// <summary>
	/// Writes the policy (its JSON) for the clipboard.
	/// </summary>
	public void Serialize(System.IO.BinaryWriter writer)
	{
		writer.Write(JsonConvert.SerializeObject(this));
	}

	public static RetentionPolicy Deserialize(System.IO.BinaryReader reader)
	{
		return JsonConvert.DeserializeObject<RetentionPolicy>(reader.ReadString());
	}
}

/// <summary>
/// Which date of a message a retention policy measures its age from.
/// </summary>
public enum ReferenceDateType
{
	ArchiveDate,
	MessageDate
}

/// <summary>
/// The search criteria of a retention policy: a message search, limited to some archives (top-level folders) or
/// excluding some.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public sealed class RetentionSearchCriteria : MessageSearchCriteria
{
	[JsonProperty("includedArchives")]
	public string[] IncludedArchives { get; set; }

	[JsonProperty("excludedArchives")]
	public string[] ExcludedArchives { get; set; }

	public MessageSearchCriteria ToMessageSearchCriteria()
	{
		return JsonConvert.DeserializeObject<MessageSearchCriteria>(JsonConvert.SerializeObject(this));
	}

	/// <summary>
	/// Whether a retention policy can use the search texts (SearchHighlighter.ValidateQueryStringForRetentionPolicies finds
	/// nothing in the query, From or To).
	/// </summary>
	public bool IsValid()
	{
		return (RalviRio.Common.Search.SearchHighlighter.ValidateQueryStringForRetentionPolicies(Query)
			| RalviRio.Common.Search.SearchHighlighter.ValidateQueryStringForRetentionPolicies(From)
			| RalviRio.Common.Search.SearchHighlighter.ValidateQueryStringForRetentionPolicies(To))
			== RalviRio.Common.Search.SearchHighlighter.QueryValidationFlags.None;
	}

	/// <summary>
	/// The archives a policy covers as one line: the included ones, then the excluded ones with a leading "-" (as a search
	/// text excludes a word); empty for all archives.
	/// </summary>
	public static string ComposeArchiveSelectionSummary(IEnumerable<string> includedArchives, IEnumerable<string> excludedArchives)
	{
		var parts = new List<string>();
		if (includedArchives != null)
		{
			parts.AddRange(includedArchives);
		}
		if (excludedArchives != null)
		{
			foreach (string archive in excludedArchives)
			{
				parts.Add("-" + archive);
			}
		}
		return string.Join(", ", parts);
	}
}

/// <summary>
/// The retention policies of the archive, in the order they are applied.
/// </summary>
public sealed class RetentionPolicies : List<RetentionPolicy>
{
	public RetentionPolicies DeepCopy()
	{
		return Deserialize(Serialize(false));
	}

	public void ResetOrder()
	{
		for (int i = 0; i < Count; i++)
		{
			this[i].Order = i;
		}
	}

	public void Validate()
	{
		if (Count > RetentionPolicy.MaximumRetentionPolicyCount)
		{
			throw new System.ArgumentOutOfRangeException("retentionPolicies");
		}
		foreach (RetentionPolicy policy in this)
		{
			ArgumentValidator.String(StringNormalizer.Normalize(policy.Name), "retentionPolicies.name");
			ArgumentValidator.PositiveIntegerOrZero(policy.Period, "retentionPolicies.period");
			ArgumentValidator.EnumValue(policy.PeriodInterval, "retentionPolicies.periodInterval");
		}
	}

	public string Serialize(bool indented)
	{
		return JsonConvert.SerializeObject(this, indented ? Formatting.Indented : Formatting.None);
	}

	public static RetentionPolicies Deserialize(string json)
	{
		return JsonConvert.DeserializeObject<RetentionPolicies>(json);
	}
}
