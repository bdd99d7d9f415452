/// <summary>
/// Sign-in through Microsoft 365 (OpenID Connect): the Microsoft cloud a directory-service type stands for (the global
/// one or the one operated in China), its endpoints and the global properties that hold its credential and redirect URL.
/// </summary>
internal static class AuthSettings
{
	public enum AuthEnvironment
	{
		Global,
		China
	}

	/// <summary>
	/// The discovery document of the Microsoft identity platform for any tenant.
	/// </summary>
	public const string DiscoveryUrl = "https://login.microsoftonline.com/common/v2.0";

	public static AuthEnvironment GetEnvironmentFromLdapType(string ldapType)
	{
		return ldapType == "Office365ChinaOpenIDConnect" ? AuthEnvironment.China : AuthEnvironment.Global;
	}

	public static string GetName(AuthEnvironment environment)
	{
		return environment == AuthEnvironment.China ? "Microsoft 365 (China)" : "Microsoft 365";
	}

	/// <summary>
	/// The tenant's discovery document; {0} is the tenant ID.
	/// </summary>
	public static string GetDiscoveryEndpointTemplate(AuthEnvironment environment)
	{
		return environment == AuthEnvironment.China ? "https://login.chinacloudapi.cn/{0}/v2.0" : "https://login.microsoftonline.com/{0}/v2.0";
	}

	public static string GetAuthorizationScope(AuthEnvironment environment)
	{
		return "openid%20profile%20email";
	}

	public static string GetCredentialGlobalPropertyName(AuthEnvironment environment)
	{
		return environment == AuthEnvironment.China ? "public.ldap.office365china.credential" : "public.ldap.office365.credential";
	}

	public static string GetRedirectUrlGlobalPropertyName(AuthEnvironment environment)
	{
		return environment == AuthEnvironment.China ? "public.ldap.office365china.redirectUrl" : "public.ldap.office365.redirectUrl";
	}
}
