/// <summary>
/// Names of global properties of the store (sign-in through Google).
/// </summary>
internal static class SettingNames
{
	public const string PublicLdapGoogleOpenIDClientId = "public.ldap.googleApps.openId.clientId";
	public const string GlobalLdapGoogleOpenIDClientSecret = "public.ldap.googleApps.openId.clientSecret";
	public const string PublicLdapGoogleOpenIDRedirectUrl = "public.ldap.googleApps.openId.redirectUrl";
}
