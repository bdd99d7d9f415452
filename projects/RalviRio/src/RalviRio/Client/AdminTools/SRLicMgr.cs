using System.Globalization;
using System.Resources;

namespace RalviRio.Client.AdminTools;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
///   (Written from the members its callers read; resx/RalviRio.Client.AdminTools.SRLicMgr.resx.)
/// </summary>
internal static class SRLicMgr
{
	private static readonly ResourceManager resourceManager = new ResourceManager("RalviRio.Client.AdminTools.SRLicMgr", typeof(SRLicMgr).Assembly);

	public static CultureInfo Culture { get; set; }

	public static string FoundClipboardLicense => resourceManager.GetString("FoundClipboardLicense", Culture);

	public static string StateExpired => resourceManager.GetString("StateExpired", Culture);

	public static string StateFull => resourceManager.GetString("StateFull", Culture);

	public static string StateNotFound => resourceManager.GetString("StateNotFound", Culture);

	public static string StateTrial => resourceManager.GetString("StateTrial", Culture);
}
