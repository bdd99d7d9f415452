/*
 * JSON reply of the auth command, which carries only the succeeded flag.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal sealed class AuthenticationResult3
{
	[JsonProperty("succeeded")]
	public bool Succeeded { get; set; }
}
