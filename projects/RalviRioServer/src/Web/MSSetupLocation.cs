using System.IO;

using RalviRio.Core;

/// <summary>
/// Where the Service Provider Edition keeps the setups it hands out (ServiceProviderDownloadHandler): the folder
/// "Setup" beside the server's program, with the client's and the Outlook add-in's installers and the group policy
/// templates. No source names the folder or the files; these are the plainest names.
/// </summary>
internal static class MSSetupLocation
{
	private static string SetupDir
	{
		get { return Path.Combine(MSEnv.AppDir, "Setup"); }
	}

	public static string ClientSetupLocation
	{
		get { return Path.Combine(SetupDir, "RalviRioSetup.exe"); }
	}

	public static string OutlookAddinSetupLocation
	{
		get { return Path.Combine(SetupDir, "RalviRioOutlookAddinSetup.msi"); }
	}

	public static string GroupPolicyDefinitions
	{
		get { return Path.Combine(SetupDir, "PolicyDefinitions.zip"); }
	}
}
