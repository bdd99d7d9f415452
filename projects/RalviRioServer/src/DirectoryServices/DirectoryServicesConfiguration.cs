/*
 * The directory service settings as the management API hands them out and takes them
 * (Get/SetDirectoryServicesConfiguration) and the dashboard checks them (ConnectionType): one class
 * per public.ldap.type value. Each property is one public.ldap.* global
 * property (StoreKey); ReadProperties/WriteProperties move them between the store and the object,
 * passwords are kept encrypted (ReadPassword/WritePassword), left unchanged when not given and
 * removed from what the API returns. The JSON names are the keys after "public.ldap." (and the
 * type's own prefix). The dashboard and the client's pages call the same types
 * DirectoryServiceSettings / DirectoryServiceFactory.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

using RalviRio.Common.Types;

/// <summary>The directory service types in the management API's vocabulary (names as the API writes them).</summary>
[JsonConverter(typeof(EnumConverter))]
internal enum DirectoryServicesType
{
    /// <summary>
    /// The member order is load-bearing. Each member's numeric value (0 to 8) is its index into
    /// DirectoryServicesProvider's InternalTypes and ConfigurationTypes arrays, so reordering or
    /// inserting members here changes which stored public.ldap.type value and which configuration
    /// class a type maps to.
    /// </summary>
    [SerializedName("activeDirectory")] ActiveDirectory,
    [SerializedName("ldapGeneric")] LdapGeneric,
    [SerializedName("mdaemon")] MDaemon,
    [SerializedName("kerio")] Kerio,
    [SerializedName("iceWarp")] IceWarp,
    [SerializedName("appIntegration")] AppIntegration,
    [SerializedName("googleWorkspace")] GoogleWorkspace,
    [SerializedName("microsoft365")] Microsoft365,
    [SerializedName("microsoft365China")] Microsoft365China,
}

/// <summary>How the server reaches the directory: the dashboard warns about NetworkInsecure.</summary>
internal enum DirectoryConnectionType
{
    Local,
    NetworkSecure,
    NetworkInsecure,
}

/// <summary>
/// How ReadProperties and WriteProperties treat a stored property. Text is normalized on write,
/// Flag is read as a boolean, and Number is read as a 64-bit integer. Password is read with
/// ReadPassword, written with WritePassword only when given, and cleared by
/// RemoveSensitiveInformation.
/// </summary>
internal enum StoreKind
{
    Text,
    Flag,
    Number,
    Password,
}

/// <summary>The global property a configuration property is stored in.</summary>
[AttributeUsage(AttributeTargets.Property)]
internal sealed class StoreKeyAttribute : Attribute
{
    /// <summary>
    /// Kind defaults to Text, so a plain string property needs only its key. Required is set as a
    /// named argument and is checked only by ValidateObject.
    /// </summary>
    public StoreKeyAttribute(string key, StoreKind kind = StoreKind.Text)
    {
        Key = key;
        Kind = kind;
    }

    public string Key { get; }
    public StoreKind Kind { get; }
    public bool Required { get; set; }
}

/// <summary>
/// Translates between the API enum and the stored public.ldap.type string, using the parallel
/// InternalTypes and ConfigurationTypes arrays indexed by the enum's value.
/// </summary>
internal static class DirectoryServicesProvider
{
    /// <summary>
    /// Index 0 is null because Active Directory is stored as no type value at all. The other
    /// entries are the stored spellings, which differ from the API names for several types:
    /// GoogleWorkspace is stored as "GoogleApps", and Microsoft365 as "Office365OpenIDConnect".
    /// </summary>
    static readonly string[] InternalTypes = { null, "LdapGeneric", "MDaemon", "Kerio", "IceWarp", "AppIntegration", "GoogleApps", "Office365OpenIDConnect", "Office365ChinaOpenIDConnect" };

    /// <summary>
    /// Same order as DirectoryServicesType, so ConfigurationTypes[(int)type] is the class that
    /// holds that type's settings.
    /// </summary>
    static readonly Type[] ConfigurationTypes =
    {
        typeof(ActiveDirectoryConfiguration), typeof(LdapGenericConfiguration), typeof(MDaemonConfiguration), typeof(KerioConfiguration),
        typeof(IceWarpConfiguration), typeof(AppIntegrationConfiguration), typeof(GoogleWorkspaceConfiguration),
        typeof(Microsoft365Configuration), typeof(Microsoft365ChinaConfiguration),
    };

    /// <summary>The type a public.ldap.type value names; anything unknown or unset is Active Directory, as DirectoryServiceRouter decides.</summary>
    public static DirectoryServicesType FromInternalType(string ldapType)
    {
        // Array.IndexOf gives -1 for a value not in the list and 0 for null, and both fall to
        // Active Directory. The comparison is case-sensitive: "Kerio" gives index 3 and so Kerio,
        // while "kerio" gives -1 and so Active Directory.
        int index = Array.IndexOf(InternalTypes, ldapType);
        return index <= 0 ? DirectoryServicesType.ActiveDirectory : (DirectoryServicesType)index;
    }

    public static string ToInternalType(DirectoryServicesType type)
    {
        // ActiveDirectory yields null, so WriteProperties stores no type string for it. A value
        // outside 0 to 8 throws IndexOutOfRangeException from the array access.
        return InternalTypes[(int)type];
    }

    public static Type GetConfigurationType(DirectoryServicesType type)
    {
        // The explicit range check makes a bad enum value surface as ArgumentOutOfRangeException
        // naming the parameter, rather than an index error from the array.
        if ((int)type < 0 || (int)type >= ConfigurationTypes.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(type));
        }
        return ConfigurationTypes[(int)type];
    }
}

/// <summary>
/// OptIn means only members marked [JsonProperty] reach the API. ConnectionType, StoredProperties
/// and CredentialId stay out of the JSON even though they are public or computed.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal abstract class DirectoryServicesConfiguration
{
    protected DirectoryServicesConfiguration(DirectoryServicesType type)
    {
        Type = type;
    }

    /// <summary>
    /// WriteProperties takes public.ldap.type from this property, not from the runtime class, so
    /// the two must agree for the stored type and the stored keys to match.
    /// </summary>
    [JsonProperty("type")]
    public DirectoryServicesType Type { get; set; }

    /// <summary>
    /// Declared on the base class, so every subclass reads and writes this one shared key,
    /// whichever type is active.
    /// </summary>
    [JsonProperty("deleteUsers"), StoreKey("public.ldap.general.deleteUsers", StoreKind.Flag)]
    public bool? DeleteUsers { get; set; }

    public abstract DirectoryConnectionType ConnectionType { get; }

    /// <summary>
    /// Recomputed by reflection on every access. It covers the runtime subclass's public
    /// properties, inherited ones like DeleteUsers included, but only those marked StoreKey; Type
    /// and CredentialId carry no StoreKey and are skipped.
    /// </summary>
    PropertyInfo[] StoredProperties => GetType().GetProperties().Where(p => p.GetCustomAttribute<StoreKeyAttribute>() != null).ToArray();

    /// <summary>
    /// Fills every stored property of this object from the bag, dispatching on the StoreKey kind.
    /// Properties whose keys are unset get whatever the bag's readers return for a missing key.
    /// </summary>
    public void ReadProperties(ProductType productType, PropertyBag properties)
    {
        foreach (PropertyInfo p in StoredProperties)
        {
            StoreKeyAttribute key = p.GetCustomAttribute<StoreKeyAttribute>();
            switch (key.Kind)
            {
                case StoreKind.Flag: p.SetValue(this, properties.ReadBoolean(key.Key)); break;
                case StoreKind.Number: p.SetValue(this, properties.ReadInt64(key.Key)); break;
                // An unset key gives null without calling ReadPassword, so a type that never had a
                // password configured reads as null rather than going through password decoding.
                case StoreKind.Password: p.SetValue(this, properties[key.Key] == null ? null : properties.ReadPassword(key.Key)); break;
                default: p.SetValue(this, properties.ReadString(key.Key)); break;
            }
        }
    }

    /// <summary>Writes the type and every property; a password not given keeps the stored one.</summary>
    public void WriteProperties(ProductType productType, PropertyBag properties)
    {
        // The type string is written before the type-specific keys. Switching to Active Directory
        // writes null here, since InternalTypes[0] is null.
        properties.Write("public.ldap.type", DirectoryServicesProvider.ToInternalType(Type));
        foreach (PropertyInfo p in StoredProperties)
        {
            StoreKeyAttribute key = p.GetCustomAttribute<StoreKeyAttribute>();
            object value = p.GetValue(this);
            if (key.Kind == StoreKind.Password)
            {
                // A null password is skipped rather than written. An object coming back from the
                // API with its passwords stripped, or with the password left out, therefore keeps
                // the stored secret unchanged.
                if (value != null)
                {
                    properties.WritePassword(key.Key, (string)value);
                }
            }
            else if (key.Kind == StoreKind.Text)
            {
                // Text values pass through StringNormalizer.Normalize before storage, so what
                // ReadProperties returns later is the normalized form, not the raw API input.
                properties.Write(key.Key, StringNormalizer.Normalize((string)value));
            }
            else
            {
                // Flag and Number values are written as the boxed nullable, so an omitted setting
                // is written as null rather than skipped.
                properties.Write(key.Key, value);
            }
        }
    }

    /// <summary>
    /// Nulls every Password-kind property so the object can be returned by the API without secrets.
    /// Because WriteProperties skips null passwords, writing such an object back leaves the stored
    /// passwords in place.
    /// </summary>
    public void RemoveSensitiveInformation()
    {
        foreach (PropertyInfo p in StoredProperties.Where(p => p.GetCustomAttribute<StoreKeyAttribute>().Kind == StoreKind.Password))
        {
            p.SetValue(this, null);
        }
    }

    /// <summary>Throws for a type the product does not support or a required setting left empty.</summary>
    public void ValidateObject(ProductType productType, string label)
    {
        // MDaemon is rejected only for the ServiceProviderEdition product. The parameter name is
        // built from the caller's label, for example label "ldap" gives "ldap.type".
        if (Type == DirectoryServicesType.MDaemon && productType == ProductType.ServiceProviderEdition)
        {
            throw new ArgumentOutOfRangeException(label + ".type");
        }
        foreach (PropertyInfo p in StoredProperties)
        {
            // Convert.ToString turns null into an empty string, so a missing value, an empty
            // string and whitespace all fail a Required check. The exception names the JSON
            // property: an LdapGeneric configuration with no server and label "ldap" throws for
            // "ldap.server".
            if (p.GetCustomAttribute<StoreKeyAttribute>().Required && string.IsNullOrWhiteSpace(Convert.ToString(p.GetValue(this))))
            {
                throw new ArgumentNullException(label + "." + p.GetCustomAttribute<JsonPropertyAttribute>().PropertyName);
            }
        }
    }

    /// <summary>
    /// Shared by the subclasses' ConnectionType: true maps to NetworkSecure and false to
    /// NetworkInsecure; neither case can return Local.
    /// </summary>
    protected static DirectoryConnectionType Secure(bool secure)
    {
        return secure ? DirectoryConnectionType.NetworkSecure : DirectoryConnectionType.NetworkInsecure;
    }
}

internal sealed class ActiveDirectoryConfiguration : DirectoryServicesConfiguration
{
    public ActiveDirectoryConfiguration() : base(DirectoryServicesType.ActiveDirectory) { }

    /// <summary>
    /// Every Active Directory key sits directly under public.ldap. with no type prefix, unlike the
    /// other types' keys.
    /// </summary>
    [JsonProperty("server"), StoreKey("public.ldap.server")] public string Server { get; set; }
    [JsonProperty("ssl"), StoreKey("public.ldap.ssl", StoreKind.Flag)] public bool? Ssl { get; set; }
    [JsonProperty("baseDN"), StoreKey("public.ldap.baseDN")] public string BaseDN { get; set; }
    [JsonProperty("userName"), StoreKey("public.ldap.userName")] public string UserName { get; set; }
    [JsonProperty("password"), StoreKey("public.ldap.password", StoreKind.Password)] public string Password { get; set; }
    [JsonProperty("group"), StoreKey("public.ldap.group")] public string Group { get; set; }
    [JsonProperty("enabledOnly"), StoreKey("public.ldap.enabledOnly", StoreKind.Flag)] public bool? EnabledOnly { get; set; }
    [JsonProperty("exchangeOnly"), StoreKey("public.ldap.exchangeOnly", StoreKind.Flag)] public bool? ExchangeOnly { get; set; }
    [JsonProperty("visibleOnly"), StoreKey("public.ldap.visibleOnly", StoreKind.Flag)] public bool? VisibleOnly { get; set; }
    [JsonProperty("msUserNameFormat"), StoreKey("public.ldap.msUserNameFormat")] public string MsUserNameFormat { get; set; }
    [JsonProperty("authenticationProtocol"), StoreKey("public.ldap.authenticationProtocol")] public string AuthenticationProtocol { get; set; }
    [JsonProperty("openIdClientId"), StoreKey("public.ldap.openId.clientId")] public string OpenIdClientId { get; set; }
    [JsonProperty("openIdDiscoveryUrl"), StoreKey("public.ldap.openId.discoveryUrl")] public string OpenIdDiscoveryUrl { get; set; }
    [JsonProperty("openIdRedirectUrl"), StoreKey("public.ldap.openId.redirectUrl")] public string OpenIdRedirectUrl { get; set; }
    [JsonProperty("openIdForceAdfsLogin"), StoreKey("public.ldap.openId.forceAdfsLogin", StoreKind.Flag)] public bool? OpenIdForceAdfsLogin { get; set; }

    // no server: the domain this machine belongs to, reached through Windows
    public override DirectoryConnectionType ConnectionType => Server == null ? DirectoryConnectionType.Local : Secure(Ssl == true);
}

internal sealed class LdapGenericConfiguration : DirectoryServicesConfiguration
{
    public LdapGenericConfiguration() : base(DirectoryServicesType.LdapGeneric) { }

    /// <summary>
    /// Server, UserName and AttrUserName are the settings ValidateObject insists on for a generic
    /// LDAP directory.
    /// </summary>
    [JsonProperty("server"), StoreKey("public.ldap.generic.server", Required = true)] public string Server { get; set; }
    [JsonProperty("protocol"), StoreKey("public.ldap.generic.protocol")] public string Protocol { get; set; }
    [JsonProperty("ignoreSslPolicyErrors"), StoreKey("public.ldap.generic.ignoreSslPolicyErrors", StoreKind.Flag)] public bool? IgnoreSslPolicyErrors { get; set; }
    [JsonProperty("userName"), StoreKey("public.ldap.generic.userName", Required = true)] public string UserName { get; set; }
    [JsonProperty("password"), StoreKey("public.ldap.generic.password", StoreKind.Password)] public string Password { get; set; }
    [JsonProperty("baseDN"), StoreKey("public.ldap.generic.baseDN")] public string BaseDN { get; set; }
    [JsonProperty("filter"), StoreKey("public.ldap.generic.filter")] public string Filter { get; set; }
    [JsonProperty("attrUserName"), StoreKey("public.ldap.generic.attr.userName", Required = true)] public string AttrUserName { get; set; }
    [JsonProperty("attrUserNameUseLocalPartOnly"), StoreKey("public.ldap.generic.attr.userNameUseLocalPartOnly", StoreKind.Flag)] public bool? AttrUserNameUseLocalPartOnly { get; set; }
    [JsonProperty("attrFullName"), StoreKey("public.ldap.generic.attr.fullName")] public string AttrFullName { get; set; }
    [JsonProperty("attrSmtpAddresses"), StoreKey("public.ldap.generic.attr.smtpAddresses")] public string AttrSmtpAddresses { get; set; }
    [JsonProperty("groups"), StoreKey("public.ldap.generic.groups")] public string Groups { get; set; }
    [JsonProperty("groupsFilter"), StoreKey("public.ldap.generic.groupsFilter")] public string GroupsFilter { get; set; }
    [JsonProperty("attrGroupName"), StoreKey("public.ldap.generic.attr.groupName")] public string AttrGroupName { get; set; }
    [JsonProperty("attrGroupDescription"), StoreKey("public.ldap.generic.attr.groupDescription")] public string AttrGroupDescription { get; set; }
    [JsonProperty("attrGroupMembers"), StoreKey("public.ldap.generic.attr.groupMembers")] public string AttrGroupMembers { get; set; }
    [JsonProperty("groupMemberSearchFilter"), StoreKey("public.ldap.generic.groupMemberSearchFilter")] public string GroupMemberSearchFilter { get; set; }
    [JsonProperty("authenticationProtocol"), StoreKey("public.ldap.generic.authenticationProtocol")] public string AuthenticationProtocol { get; set; }
    [JsonProperty("openIdClientId"), StoreKey("public.ldap.generic.openId.clientId")] public string OpenIdClientId { get; set; }
    [JsonProperty("openIdDiscoveryUrl"), StoreKey("public.ldap.generic.openId.discoveryUrl")] public string OpenIdDiscoveryUrl { get; set; }
    [JsonProperty("openIdRedirectUrl"), StoreKey("public.ldap.generic.openId.redirectUrl")] public string OpenIdRedirectUrl { get; set; }
    [JsonProperty("forceAdfsLogin"), StoreKey("public.ldap.generic.forceAdfsLogin", StoreKind.Flag)] public bool? ForceAdfsLogin { get; set; }

    // LDAP-SSL / LDAP-TLS with the certificate checked (LdapConnectionHolder's protocols)
    public override DirectoryConnectionType ConnectionType => Secure((Protocol == "LDAP-SSL" || Protocol == "LDAP-TLS") && IgnoreSslPolicyErrors != true);
}

internal sealed class MDaemonConfiguration : DirectoryServicesConfiguration
{
    public MDaemonConfiguration() : base(DirectoryServicesType.MDaemon) { }

    [JsonProperty("appPath"), StoreKey("public.ldap.mdaemon.appPath")] public string AppPath { get; set; }
    [JsonProperty("codePage"), StoreKey("public.ldap.mdaemon.codePage", StoreKind.Number)] public long? CodePage { get; set; }
    [JsonProperty("groups"), StoreKey("public.ldap.mdaemon.groups")] public string Groups { get; set; }
    [JsonProperty("imapHost"), StoreKey("public.ldap.mdaemon.auth.imap.host")] public string ImapHost { get; set; }
    [JsonProperty("imapProtocol"), StoreKey("public.ldap.mdaemon.auth.imap.protocol")] public string ImapProtocol { get; set; }
    [JsonProperty("imapIgnoreSslPolicyErrors"), StoreKey("public.ldap.mdaemon.auth.imap.ignoreSslPolicyErrors", StoreKind.Flag)] public bool? ImapIgnoreSslPolicyErrors { get; set; }

    /// <summary>
    /// With no IMAP host this reports Local. Otherwise it is secure only when
    /// PasswordHasher.IsSecureProtocol accepts the IMAP protocol and certificate errors are not
    /// ignored.
    /// </summary>
    public override DirectoryConnectionType ConnectionType => ImapHost == null ? DirectoryConnectionType.Local : Secure(PasswordHasher.IsSecureProtocol(ImapProtocol) && ImapIgnoreSslPolicyErrors != true);
}

internal sealed class KerioConfiguration : DirectoryServicesConfiguration
{
    public KerioConfiguration() : base(DirectoryServicesType.Kerio) { }

    [JsonProperty("server"), StoreKey("public.ldap.kerio.server", Required = true)] public string Server { get; set; }
    [JsonProperty("userName"), StoreKey("public.ldap.kerio.userName", Required = true)] public string UserName { get; set; }
    [JsonProperty("password"), StoreKey("public.ldap.kerio.password", StoreKind.Password)] public string Password { get; set; }
    [JsonProperty("ignoreSslPolicyErrors"), StoreKey("public.ldap.kerio.ignoreSslPolicyErrors", StoreKind.Flag)] public bool? IgnoreSslPolicyErrors { get; set; }
    [JsonProperty("groups"), StoreKey("public.ldap.kerio.groups")] public string Groups { get; set; }
    [JsonProperty("imapHost"), StoreKey("public.ldap.kerio.auth.imap.host")] public string ImapHost { get; set; }
    [JsonProperty("imapProtocol"), StoreKey("public.ldap.kerio.auth.imap.protocol")] public string ImapProtocol { get; set; }
    [JsonProperty("imapIgnoreSslPolicyErrors"), StoreKey("public.ldap.kerio.auth.imap.ignoreSslPolicyErrors", StoreKind.Flag)] public bool? ImapIgnoreSslPolicyErrors { get; set; }

    /// <summary>
    /// Never Local. Secure needs the Kerio connection to check certificates and, when an IMAP host
    /// is set, the IMAP side to pass the same test as MDaemon's. For example, IgnoreSslPolicyErrors
    /// false with ImapHost null is secure, while adding an IMAP host with ImapIgnoreSslPolicyErrors
    /// true makes it insecure.
    /// </summary>
    public override DirectoryConnectionType ConnectionType => Secure(IgnoreSslPolicyErrors != true && (ImapHost == null || (PasswordHasher.IsSecureProtocol(ImapProtocol) && ImapIgnoreSslPolicyErrors != true)));
}

internal sealed class IceWarpConfiguration : DirectoryServicesConfiguration
{
    public IceWarpConfiguration() : base(DirectoryServicesType.IceWarp) { }

    [JsonProperty("url"), StoreKey("public.ldap.icewarp.url", Required = true)] public string Url { get; set; }
    [JsonProperty("userName"), StoreKey("public.ldap.icewarp.userName", Required = true)] public string UserName { get; set; }
    [JsonProperty("password"), StoreKey("public.ldap.icewarp.password", StoreKind.Password)] public string Password { get; set; }
    [JsonProperty("ignoreSslPolicyErrors"), StoreKey("public.ldap.icewarp.ignoreSslPolicyErrors", StoreKind.Flag)] public bool? IgnoreSslPolicyErrors { get; set; }
    [JsonProperty("groups"), StoreKey("public.ldap.icewarp.groups")] public string Groups { get; set; }

    /// <summary>
    /// Only a URL starting with "http:" (any case) is treated as insecure, so "https:" and a URL
    /// with no scheme both count as secure, as long as certificate errors are not ignored. A null
    /// Url is insecure.
    /// </summary>
    public override DirectoryConnectionType ConnectionType => Secure(Url != null && !Url.StartsWith("http:", StringComparison.OrdinalIgnoreCase) && IgnoreSslPolicyErrors != true);
}

internal sealed class AppIntegrationConfiguration : DirectoryServicesConfiguration
{
    public AppIntegrationConfiguration() : base(DirectoryServicesType.AppIntegration) { }

    [JsonProperty("url"), StoreKey("public.ldap.appIntegration.url", Required = true)] public string Url { get; set; }
    [JsonProperty("userName"), StoreKey("public.ldap.appIntegration.userName")] public string UserName { get; set; }
    [JsonProperty("password"), StoreKey("public.ldap.appIntegration.password", StoreKind.Password)] public string Password { get; set; }
    [JsonProperty("ignoreSslPolicyErrors"), StoreKey("public.ldap.appIntegration.ignoreSslPolicyErrors", StoreKind.Flag)] public bool? IgnoreSslPolicyErrors { get; set; }

    /// <summary>
    /// Unlike IceWarp, this requires the URL to start with "https:" (any case). Any other prefix,
    /// no scheme, or a null Url is insecure, as is ignoring certificate errors.
    /// </summary>
    public override DirectoryConnectionType ConnectionType => Secure(Url != null && Url.StartsWith("https:", StringComparison.OrdinalIgnoreCase) && IgnoreSslPolicyErrors != true);
}

internal sealed class GoogleWorkspaceConfiguration : DirectoryServicesConfiguration
{
    public GoogleWorkspaceConfiguration() : base(DirectoryServicesType.GoogleWorkspace) { }

    [JsonProperty("serviceAccountEmailAddress"), StoreKey("public.ldap.googleApps.serviceAccountEmailAddress", Required = true)] public string ServiceAccountEmailAddress { get; set; }
    [JsonProperty("adminUserName"), StoreKey("public.ldap.googleApps.adminUserName", Required = true)] public string AdminUserName { get; set; }
    [JsonProperty("privateKey"), StoreKey("public.ldap.googleApps.privateKey", StoreKind.Password)] public string PrivateKey { get; set; }
    [JsonProperty("certificateThumbprint"), StoreKey("public.ldap.googleApps.certificateThumbprint")] public string CertificateThumbprint { get; set; }
    [JsonProperty("groups"), StoreKey("public.ldap.googleApps.groups")] public string Groups { get; set; }
    [JsonProperty("openIdClientId"), StoreKey("public.ldap.googleApps.openId.clientId")] public string OpenIdClientId { get; set; }
    [JsonProperty("openIdClientSecret"), StoreKey("public.ldap.googleApps.openId.clientSecret", StoreKind.Password)] public string OpenIdClientSecret { get; set; }
    [JsonProperty("openIdRedirectUrl"), StoreKey("public.ldap.googleApps.openId.redirectUrl")] public string OpenIdRedirectUrl { get; set; }

    /// <summary>
    /// Always reported as a secure network connection, whatever the settings hold.
    /// </summary>
    public override DirectoryConnectionType ConnectionType => DirectoryConnectionType.NetworkSecure;
}

/// <summary>The Microsoft 365 types' stored credential (an Office365_Modern credential's ID).</summary>
internal abstract class Office365CredentialSettings : DirectoryServicesConfiguration
{
    /// <summary>
    /// Lets callers read and set the credential ID of either Microsoft 365 variant without knowing
    /// which store key holds it. Both variants always report NetworkSecure.
    /// </summary>
    protected Office365CredentialSettings(DirectoryServicesType type) : base(type) { }

    public abstract long CredentialId { get; set; }

    public override DirectoryConnectionType ConnectionType => DirectoryConnectionType.NetworkSecure;
}

internal sealed class Microsoft365Configuration : Office365CredentialSettings
{
    public Microsoft365Configuration() : base(DirectoryServicesType.Microsoft365) { }

    /// <summary>
    /// Credential is the stored and serialized value. CredentialId wraps it and reads an unset
    /// credential as 0.
    /// </summary>
    [JsonProperty("credentialId"), StoreKey("public.ldap.office365.credential", StoreKind.Number)] public long? Credential { get; set; }
    public override long CredentialId { get => Credential ?? 0; set => Credential = value; }
    [JsonProperty("groups"), StoreKey("public.ldap.office365.groups")] public string Groups { get; set; }
    [JsonProperty("enabledOnly"), StoreKey("public.ldap.office365.enabledOnly", StoreKind.Flag)] public bool? EnabledOnly { get; set; }
    [JsonProperty("licensedExchangeOnlineOnly"), StoreKey("public.ldap.office365.licensedExchangeOnlineOnly", StoreKind.Flag)] public bool? LicensedExchangeOnlineOnly { get; set; }
    [JsonProperty("syncMicrosoft365GroupsAsUsers"), StoreKey("public.ldap.office365.syncMicrosoft365GroupsAsUsers", StoreKind.Flag)] public bool? SyncMicrosoft365GroupsAsUsers { get; set; }
    [JsonProperty("redirectUrl"), StoreKey("public.ldap.office365.redirectUrl")] public string RedirectUrl { get; set; }
}

internal sealed class Microsoft365ChinaConfiguration : Office365CredentialSettings
{
    public Microsoft365ChinaConfiguration() : base(DirectoryServicesType.Microsoft365China) { }

    /// <summary>
    /// Same shape as Microsoft365Configuration, but every key uses the office365china prefix, so
    /// the two variants keep separate settings in the store.
    /// </summary>
    [JsonProperty("credentialId"), StoreKey("public.ldap.office365china.credential", StoreKind.Number)] public long? Credential { get; set; }
    public override long CredentialId { get => Credential ?? 0; set => Credential = value; }
    [JsonProperty("groups"), StoreKey("public.ldap.office365china.groups")] public string Groups { get; set; }
    [JsonProperty("enabledOnly"), StoreKey("public.ldap.office365china.enabledOnly", StoreKind.Flag)] public bool? EnabledOnly { get; set; }
    [JsonProperty("licensedExchangeOnlineOnly"), StoreKey("public.ldap.office365china.licensedExchangeOnlineOnly", StoreKind.Flag)] public bool? LicensedExchangeOnlineOnly { get; set; }
    [JsonProperty("syncMicrosoft365GroupsAsUsers"), StoreKey("public.ldap.office365china.syncMicrosoft365GroupsAsUsers", StoreKind.Flag)] public bool? SyncMicrosoft365GroupsAsUsers { get; set; }
    [JsonProperty("redirectUrl"), StoreKey("public.ldap.office365china.redirectUrl")] public string RedirectUrl { get; set; }
}
