/*
 * What the profile autoconfiguration hands back (ArchiveComplianceService.UsersAndProfiles.cs's ProfileThunderbirdAutoConfig and
 * ProfileEWSAutoConfig, over projects/RalviRioServer/src/AutoConfig.cs): the contract calls the best incoming server of a Thunderbird
 * autoconfig file ThunderbirdConfig (AutoConfig.cs: ThunderbirdServer) and the tested profile EwsAutoConfigResult
 * (AutoConfig.cs: AutoConfigResult); the autoconfigurators are AutoConfig.cs's ThunderbirdAutoConfig and
 * EwsProfileFactory (joined in AutoConfigNames.cs). One thing, two names.
 */
global using ThunderbirdConfig = global::ThunderbirdServer;
global using EwsAutoConfigResult = global::AutoConfigResult;

using Newtonsoft.Json;

/// <summary>
/// A profile the autoconfiguration built and tested, and whether the test failed on the server's TLS certificate.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class AutoConfigResult
{
	[JsonConstructor]
	public AutoConfigResult(Profile2 profile, bool tlsError)
	{
		Profile = profile;
		TlsError = tlsError;
	}

	[JsonProperty("profile")]
	public Profile2 Profile { get; }

	[JsonProperty("tlsError")]
	public bool TlsError { get; }
}
