/*
 * The two Office 365 directory backends DirectoryServiceRouter names: the worldwide cloud and the
 * cloud operated in China. Each is Office365Directory with its Graph/sign-in addresses and its own
 * public.ldap.office365* / public.ldap.office365china* settings.
 */
using System.Collections.Generic;

using RalviRio.Common.Types;

/// <summary>
/// Two thin Office365Directory subclasses that differ only in where requests go and which settings
/// are read: Office365Exporter uses the worldwide Microsoft Graph and sign-in endpoints with the
/// public.ldap.office365 keys, Office365ChinaExporter the China cloud endpoints with the
/// public.ldap.office365china keys. Each static GetUserList or GetGroups builds a fresh instance
/// from the settings and credential and calls the base class method of the same name, so nothing is
/// kept between calls.
/// </summary>
sealed class Office365Exporter : Office365Directory
{
    /// <summary>
    /// Private, so an instance exists only inside one static call.
    /// </summary>
    Office365Exporter(PropertyBag prop, Credential credential) : base(prop, credential) { }

    public static List<DirectoryUser> GetUserList(PropertyBag prop, Credential credential)
    {
        // A new instance per call; no state carries over to the next export.
        return new Office365Exporter(prop, credential).GetUserList();
    }

    public static DirectoryGroup[] GetGroups(PropertyBag prop, Credential credential)
    {
        return new Office365Exporter(prop, credential).GetGroups();
    }

    /// <summary>
    /// The Graph API root, the .default token scope and the sign-in authority for the worldwide
    /// cloud.
    /// </summary>
    protected override string GraphApiBaseUrl => "https://graph.microsoft.com/v1.0";
    protected override string GraphApiScope => "https://graph.microsoft.com/.default";
    protected override string AuthorityBaseUrl => "https://login.microsoftonline.com/";
    /// <summary>
    /// Setting keys handed to the base class; the office365 prefix keeps these options apart from
    /// the China cloud's.
    /// </summary>
    protected override string GlobalPropertyOffice365LicensedExchangeOnlineOnly => "public.ldap.office365.licensedExchangeOnlineOnly";
    protected override string GlobalPropertyOffice365EnabledOnly => "public.ldap.office365.enabledOnly";
    protected override string GlobalPropertyOffice365Groups => "public.ldap.office365.groups";
    protected override string GlobalPropertyOffice365SyncMicrosoft365Groups => "public.ldap.office365.syncMicrosoft365GroupsAsUsers";
}

sealed class Office365ChinaExporter : Office365Directory
{
    /// <summary>
    /// Same pattern as the worldwide class; only the addresses and setting prefixes below differ.
    /// </summary>
    Office365ChinaExporter(PropertyBag prop, Credential credential) : base(prop, credential) { }

    public static List<DirectoryUser> GetUserList(PropertyBag prop, Credential credential)
    {
        return new Office365ChinaExporter(prop, credential).GetUserList();
    }

    public static DirectoryGroup[] GetGroups(PropertyBag prop, Credential credential)
    {
        return new Office365ChinaExporter(prop, credential).GetGroups();
    }

    /// <summary>
    /// China cloud Graph root, token scope and sign-in authority, paired with setting keys under
    /// the office365china prefix.
    /// </summary>
    protected override string GraphApiBaseUrl => "https://microsoftgraph.chinacloudapi.cn/v1.0";
    protected override string GraphApiScope => "https://microsoftgraph.chinacloudapi.cn/.default";
    protected override string AuthorityBaseUrl => "https://login.chinacloudapi.cn/";
    protected override string GlobalPropertyOffice365LicensedExchangeOnlineOnly => "public.ldap.office365china.licensedExchangeOnlineOnly";
    protected override string GlobalPropertyOffice365EnabledOnly => "public.ldap.office365china.enabledOnly";
    protected override string GlobalPropertyOffice365Groups => "public.ldap.office365china.groups";
    protected override string GlobalPropertyOffice365SyncMicrosoft365Groups => "public.ldap.office365china.syncMicrosoft365GroupsAsUsers";
}
