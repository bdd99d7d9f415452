// Stand-in for the maker's update web service as the client calls it (the start page's advertisements), which
// can't be had here: every call fails as an unreachable server would.
using System;
using RalviRio.Client;

internal static class UpdateChecker
{
	public static AdBanner[] DownloadHomeAdvertisements()
	{
		throw new InvalidOperationException("The update server is not available.");
	}
}
