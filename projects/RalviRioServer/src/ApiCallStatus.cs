/*
 * The JSON answer of the management API (ApiHttpHandler, ApiHost): the call's token for asking again
 * (get-status, cancel-async), the version of this status, its state, progress, status text and log
 * lines since the version the caller knew, and the result or the error.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn)]
internal sealed class ApiCallStatus
{
	[JsonProperty("token")]
	public string Token { get; set; }

	[JsonProperty("statusVersion")]
	public int? StatusVersion { get; set; }

	[JsonProperty("statusCode")]
	[JsonConverter(typeof(StringEnumConverter))]
	public ApiStatus StatusCode { get; set; }

	[JsonProperty("percentProgress")]
	public int? PercentProgress { get; set; }

	[JsonProperty("statusText")]
	public string StatusText { get; set; }

	[JsonProperty("logOutput")]
	public string LogOutput { get; set; }

	[JsonProperty("result")]
	public JToken Result { get; set; }

	[JsonProperty("error")]
	public ApiError Error { get; set; }
}

[JsonObject(MemberSerialization.OptIn)]
internal sealed class ApiError
{
	[JsonProperty("message")]
	public string Message { get; set; }

	[JsonProperty("details")]
	public string Details { get; set; }
}
