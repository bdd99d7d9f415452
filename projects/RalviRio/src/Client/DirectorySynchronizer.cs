using System;
using System.Net.NetworkInformation;

/// <summary>
/// The directory synchronisation the batch archivers run before they create their profiles (the server reads the
/// users and groups of its directory service), and the signed-in user's principal name as a profile's default user.
/// </summary>
internal static class DirectorySynchronizer
{
	public static DirectorySyncResult[] Synchronize(SessionContext service)
	{
		return service.DirectorySync(false);
	}

	/// <summary>
	/// user@dns-domain of the signed-in user when the machine is in a domain, else null.
	/// </summary>
	public static string DetectUserPrincipalName()
	{
		try
		{
			string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			if (string.IsNullOrEmpty(domain) || string.Equals(Environment.UserDomainName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			return Environment.UserName + "@" + domain;
		}
		catch
		{
			return null;
		}
	}
}
