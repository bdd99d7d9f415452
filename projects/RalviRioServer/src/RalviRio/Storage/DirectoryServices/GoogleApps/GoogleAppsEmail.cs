/*
 * Maps one email entry of a user record from JSON: the address, its type or custom type label, and
 * whether it is the primary address.
 */
using Newtonsoft.Json;

namespace RalviRio.Storage.DirectoryServices.GoogleApps
{
  [JsonObject(MemberSerialization.OptIn)]
  public sealed class GoogleAppsEmail
  {
    [JsonProperty("address")]
    public string Address { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("customType")]
    public string CustomType { get; set; }

    [JsonProperty("primary")]
    public bool Primary { get; set; }
  }
}
