/*
 * Maps one assigned-plan entry from JSON. Opt-in serialization means only the four marked
 * properties are read or written, and each is kept as the raw string.
 */
using Newtonsoft.Json;

namespace RalviRio.Storage.DirectoryServices.AzureAD
{
  [JsonObject(MemberSerialization.OptIn)]
  public sealed class AzureADAssignedPlan
  {
    [JsonProperty("assignedTimestamp")]
    public string AssignedTimestamp { get; set; }

    [JsonProperty("capabilityStatus")]
    public string CapabilityStatus { get; set; }

    [JsonProperty("service")]
    public string Service { get; set; }

    [JsonProperty("servicePlanId")]
    public string ServicePlanId { get; set; }
  }
}
