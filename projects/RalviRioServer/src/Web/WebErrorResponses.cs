/*
 * The web access's JSON error answers: LegacyWebAccessErrorResponse for JSON requests to the legacy web access
 * (e.g. an expired licence, code 2005), AddinJsonErrorResponse for the Outlook add-in, which understands a delayed
 * log-in when it announces the feature (FeatureFlags: the request header X-RalviRio-Features, a comma-separated list
 * of feature names — the header's name and form are not given by the code: the plainest choice).
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using RalviRio.Common.Interfaces;

namespace RalviRio.Common.Types
{
	internal sealed class LegacyWebAccessErrorResponse
	{
		[JsonProperty("errorCode")]
		public int ErrorCode { get; set; }

		[JsonProperty("errorMessage")]
		public string ErrorMessage { get; set; }
	}
}

namespace RalviRio.Common.Web
{
	internal sealed class AddinJsonErrorResponse
	{
		[JsonProperty("errorMessage")]
		public string ErrorMessage { get; set; }

		/// <summary>
		/// For a delayed log-in, the seconds before the next attempt.
		/// </summary>
		[JsonProperty("delayedBySeconds", NullValueHandling = NullValueHandling.Ignore)]
		public int? DelayedBySeconds { get; set; }

		public static string GetSerializedResponseFromException(Exception ex)
		{
			ExceptionFormatter.Analyze(ex, out string message, out _);
			return JsonConvert.SerializeObject(new AddinJsonErrorResponse
			{
				ErrorMessage = message,
				DelayedBySeconds = (ex as LoginDelayedException)?.DelayedBySeconds,
			});
		}
	}
}

internal static class FeatureFlags
{
	public const string HeaderName = "X-RalviRio-Features";

	public enum FeatureKind
	{
		LoginDelay,
	}

	public static bool ContainsFeature(NameValueCollection requestHeaders, FeatureKind feature)
	{
		string features = requestHeaders?[HeaderName];
		return features != null && features.Split(',').Any(f => string.Equals(f.Trim(), feature.ToString(), StringComparison.OrdinalIgnoreCase));
	}
}
