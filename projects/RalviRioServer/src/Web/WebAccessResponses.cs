using System;
using System.Collections.Specialized;
using System.Runtime.Serialization;

using Newtonsoft.Json;

/// <summary>
/// What the Outlook add-in says it understands: the feature names it sends, comma-separated, in the
/// X-RalviRio-Features request header (the plainest carrier; no source names it).
/// </summary>
internal static class FeatureFlags
{
	public const string HeaderName = "X-RalviRio-Features";

	public enum FeatureKind
	{
		/// <summary>
		/// The add-in can show a delayed login (LoginDelayedException) from a JSON error response.
		/// </summary>
		LoginDelay,
	}

	public static bool ContainsFeature(NameValueCollection headers, FeatureKind feature)
	{
		string value = headers?[HeaderName];
		if (string.IsNullOrEmpty(value))
		{
			return false;
		}

		foreach (string name in value.Split(','))
		{
			if (string.Equals(name.Trim(), feature.ToString(), StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

		return false;
	}
}

namespace RalviRio.Common.Web
{
	/// <summary>
	/// The JSON error the Outlook add-in reads when it said it understands it (FeatureFlags): the message and, for a
	/// delayed login, the seconds to wait.
	/// </summary>
	internal sealed class AddinJsonErrorResponse
	{
		[JsonProperty("errorMessage")]
		public string ErrorMessage { get; set; }

		[JsonProperty("errorType")]
		public string ErrorType { get; set; }

		[JsonProperty("delayedBySeconds", NullValueHandling = NullValueHandling.Ignore)]
		public int? DelayedBySeconds { get; set; }

		public static string GetSerializedResponseFromException(Exception ex)
		{
			var response = new AddinJsonErrorResponse
			{
				ErrorMessage = ex.Message,
				ErrorType = ex.GetType().Name,
				DelayedBySeconds = (ex as RalviRio.Common.Interfaces.LoginDelayedException)?.DelayedBySeconds,
			};
			return JsonConvert.SerializeObject(response);
		}
	}
}

namespace RalviRio.Common.Types
{
	/// <summary>
	/// The JSON error of the legacy web access (e.g. 2005: the licence has expired).
	/// </summary>
	[DataContract]
	internal sealed class LegacyWebAccessErrorResponse
	{
		[DataMember(Name = "errorCode")]
		public int ErrorCode { get; set; }

		[DataMember(Name = "errorMessage")]
		public string ErrorMessage { get; set; }
	}
}
