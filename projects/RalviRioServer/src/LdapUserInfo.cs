/*
 * One user entry from the list command's JSON reply. Only the four marked properties bind, and the
 * address array may be absent.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
internal sealed class LdapUserInfo
{
	[JsonProperty("userName")]
	public string UserName { get; set; }

	[JsonProperty("distinguishedName")]
	public string DistinguishedName { get; set; }

	[JsonProperty("fullName")]
	public string FullName { get; set; }

	[JsonProperty("emailAddresses")]
	public string[] EmailAddresses { get; set; }
}
