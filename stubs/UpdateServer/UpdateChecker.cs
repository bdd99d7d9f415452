// Stand-in for the maker's update web service as the client calls it (the start page's advertisements, the single-user edition's update check), which
// can't be had here: every call fails as an unreachable server would.
using System;
using RalviRio.Client;

internal static class UpdateChecker
{
	public static AdBanner[] DownloadHomeAdvertisements()
	{
		throw new InvalidOperationException("The update server is not available.");
	}

	/// <summary>
	/// The single-user edition's update check (Update-Available, Update-Version, Update-Download-Url …).
	/// </summary>
	public static PropertyBag RalviRioUpdateCheck(string productKey)
	{
		throw new InvalidOperationException("The update server is not available.");
	}
}
