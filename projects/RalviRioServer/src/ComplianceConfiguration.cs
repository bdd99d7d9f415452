/*
 * The compliance settings as the management API hands them out and takes them
 * (Get/SetComplianceConfiguration), in the server's own names
 * (the global compliance.* properties ArchiveComplianceService reads, AuditEventCatalog, AuditEventNames);
 * the rules are those of the namespaced twin (RalviRio/Common/Types/Compliance/ComplianceConfiguration.cs):
 * admin e-mail preview (stored inverted as compliance.adminPreviewBlocked) and the password policy
 * (missing = on) only in the ServiceProviderEdition, legal hold, and the audited event types as names
 * (locked ones always listed, sorted by name).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using RalviRio.Common.Types;

[JsonObject(MemberSerialization.OptIn, ItemRequired = Required.AllowNull)]
internal sealed class ComplianceConfiguration
{
    const string AdminPreviewBlocked = "compliance.adminPreviewBlocked";
    const string GlobalLegalHoldEnabled = "compliance.globalLegalHoldEnabled";
    const string PasswordPolicy = "compliance.passwordPolicyEnabled";

    [JsonProperty(PropertyName = "adminEmailPreviewEnabled", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
    public bool? AdminEmailPreviewEnabled { get; set; }

    [JsonProperty(PropertyName = "legalHoldEnabled")]
    public bool LegalHoldEnabled { get; set; }

    [JsonProperty(PropertyName = "passwordPolicyEnabled", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default)]
    public bool? PasswordPolicyEnabled { get; set; }

    [JsonProperty(PropertyName = "logSuccessfulUserActivities")]
    public string[] LogSuccessfulUserActivities { get; set; }

    public void ReadProperties(ProductType productType, PropertyBag properties)
    {
        if (productType == ProductType.ServiceProviderEdition)
        {
            AdminEmailPreviewEnabled = properties.ReadString(AdminPreviewBlocked) != StoreProperties.TrueValue;
            PasswordPolicyEnabled = (properties.ReadString(PasswordPolicy) ?? StoreProperties.TrueValue) == StoreProperties.TrueValue;
        }
        LegalHoldEnabled = properties.ReadString(GlobalLegalHoldEnabled) == StoreProperties.TrueValue;

        var names = new List<string>();
        foreach (AuditEventType value in Enum.GetValues(typeof(AuditEventType)).Cast<AuditEventType>().OrderBy(v => v.ToString(), StringComparer.CurrentCultureIgnoreCase))
        {
            AuditEventInfo info = AuditEventCatalog.Get(value);
            if (info.IsUsed(productType) &&
                (info.IsEnabledLocked || properties.ReadString(AuditEventNames.FromAuditEventType(value)) == StoreProperties.TrueValue))
            {
                names.Add(value.ToString());
            }
        }
        LogSuccessfulUserActivities = names.Count > 0 ? names.ToArray() : null;
    }

    /// <summary>Checks the audited event names: each known, every locked one of the edition listed, none of another edition.</summary>
    public void ValidateObject(ProductType productType, string label)
    {
        if (productType == ProductType.Home)
        {
            throw new InvalidOperationException("Not supported in this version.");
        }
        string name = label + ".logSuccessfulUserActivities";
        var enabled = new HashSet<string>(LogSuccessfulUserActivities ?? new string[0]);
        foreach (string type in enabled)
        {
            AuditEventType parsed;
            if (type == null || !Enum.TryParse(type, false, out parsed) || !Enum.IsDefined(typeof(AuditEventType), parsed))
            {
                throw new ArgumentOutOfRangeException(name);
            }
        }
        foreach (AuditEventType value in Enum.GetValues(typeof(AuditEventType)))
        {
            AuditEventInfo info = AuditEventCatalog.Get(value);
            bool listed = enabled.Contains(value.ToString());
            if (info.IsUsed(productType) ? (info.IsEnabledLocked && !listed) : listed)
            {
                throw new ArgumentOutOfRangeException(name);
            }
        }
    }

    /// <summary>Writes every setting, a flag for each audit event type (not listed: off).</summary>
    public void WriteProperties(ProductType productType, PropertyBag properties)
    {
        ValidateObject(productType, "config");
        if (productType == ProductType.ServiceProviderEdition && AdminEmailPreviewEnabled != null)
        {
            properties.Write(AdminPreviewBlocked, AdminEmailPreviewEnabled.Value ? StoreProperties.FalseValue : StoreProperties.TrueValue);
        }
        properties.Write(GlobalLegalHoldEnabled, LegalHoldEnabled ? StoreProperties.TrueValue : StoreProperties.FalseValue);
        if (productType == ProductType.ServiceProviderEdition && PasswordPolicyEnabled != null)
        {
            properties.Write(PasswordPolicy, PasswordPolicyEnabled.Value ? StoreProperties.TrueValue : StoreProperties.FalseValue);
        }
        foreach (AuditEventType value in Enum.GetValues(typeof(AuditEventType)))
        {
            bool enabled = LogSuccessfulUserActivities != null && Array.IndexOf(LogSuccessfulUserActivities, value.ToString()) != -1;
            properties.Write(AuditEventNames.FromAuditEventType(value), enabled ? StoreProperties.TrueValue : StoreProperties.FalseValue);
        }
    }
}
