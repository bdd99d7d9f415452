// Stand-in for the client of the maker's licence server (licence update check and licence download); the server
// cannot be had. It refuses everything: no update is ever needed and no licence is ever downloaded.

internal static class LicenseService
{
	public static bool CheckLicenseUpdateNeeded(string licenseID)
	{
		return false;
	}

	public static string ActivateLicenseTypeMNonUI(string productKey, string licenseName, string machineName, string appVersion, string os)
	{
		return null;
	}
}
