// Stand-in for the maker's update and telemetry web service, which can't be had here: every call fails as an
// unreachable server would, so the update check finds nothing and no telemetry leaves the machine.
using System;

internal static class TelemetryUploader
{
	public static PropertyBag RalviRioUpdateCheck(string productKey)
	{
		throw new InvalidOperationException("The update server is not available.");
	}

	public static void SendTelemetry(string json)
	{
		throw new InvalidOperationException("The telemetry server is not available.");
	}
}
