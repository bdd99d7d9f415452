using System.Globalization;
using System.Resources;

namespace RalviRio.Connectors.OutlookCom;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
///   (Written from the members its callers read; resx/RalviRio.Connectors.OutlookCom.SR.resx.)
/// </summary>
internal static class SR
{
	private static readonly ResourceManager resourceManager = new ResourceManager("RalviRio.Connectors.OutlookCom.SR", typeof(SR).Assembly);

	public static CultureInfo Culture { get; set; }

	public static string DisplayName => resourceManager.GetString("DisplayName", Culture);

	public static string OutlookComAuthorizationFailed => resourceManager.GetString("OutlookComAuthorizationFailed", Culture);
}
