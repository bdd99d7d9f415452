/// <summary>
/// The identifier a directory service authenticates a user by: the e-mail address for the mail-server directories
/// (MDaemon, Kerio, IceWarp; asked from the caller's resolver), the user name for an app integration, no identifier
/// for the OpenID Connect directories (they sign in through OpenID), and the distinguished name otherwise
/// (Active Directory, generic LDAP).
/// </summary>
public static class DirectoryIdentifierResolver
{
	public delegate bool IdentifierResolverCallback(out string identifier);

	/// <summary>
	/// The client's form of the resolver: gives the user's e-mail address.
	/// </summary>
	public delegate bool EmailResolver(out string email);

	public static bool TryGetIdentifierFromType(string ldapType, string userName, string distinguishedName, IdentifierResolverCallback resolveEmail, out string identifier)
	{
		identifier = null;
		switch (ldapType)
		{
			case "MDaemon":
			case "Kerio":
			case "IceWarp":
				return resolveEmail(out identifier) && !string.IsNullOrEmpty(identifier);
			case "AppIntegration":
				identifier = userName;
				break;
			case "GoogleApps":
			case "Office365OpenIDConnect":
			case "Office365ChinaOpenIDConnect":
				return false;
			default:
				identifier = distinguishedName;
				break;
		}
		return !string.IsNullOrEmpty(identifier);
	}

	public static bool TryGetIdentifierFromType(string ldapType, string userName, string distinguishedName, EmailResolver resolveEmail, out string identifier)
	{
		return TryGetIdentifierFromType(ldapType, userName, distinguishedName, new IdentifierResolverCallback(resolveEmail), out identifier);
	}
}
