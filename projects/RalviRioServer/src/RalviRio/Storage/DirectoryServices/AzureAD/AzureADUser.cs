/*
 * Maps a directory user record from JSON, including its assigned plans and proxy addresses. It
 * also answers whether any assigned plan is an enabled plan for the exchange service.
 */
using System.Collections.Generic;
using System.Linq;
using RalviRio.Common;
using Newtonsoft.Json;

namespace RalviRio.Storage.DirectoryServices.AzureAD
{
  [JsonObject(MemberSerialization.OptIn)]
  public sealed class AzureADUser
  {
    [JsonProperty("objectId")]
    public string ObjectId { get; set; }

    [JsonProperty("accountEnabled")]
    public bool AccountEnabled { get; set; }

    [JsonProperty("assignedPlans")]
    public List<AzureADAssignedPlan> AssignedPlans { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("mail")]
    public string Mail { get; set; }

    [JsonProperty("proxyAddresses")]
    public List<string> ProxyAddresses { get; set; }

    [JsonProperty("userPrincipalName")]
    public string UserPrincipalName { get; set; }

    public bool HasExchangeServicePlanAndIsActive()
    {
      if (AssignedPlans != null)
        return AssignedPlans.Any(a => a.Service.ToLowerInvariant() == "exchange" && a.CapabilityStatus.ToLowerInvariant() == Constants.Enabled);
      return false;
    }
  }
}
