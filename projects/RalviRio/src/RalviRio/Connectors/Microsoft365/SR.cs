using System.Globalization;
using System.Resources;

namespace RalviRio.Connectors.Microsoft365;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
///   (Written from the members its callers read; resx/RalviRio.Connectors.Microsoft365.SR.resx.)
/// </summary>
internal static class SR
{
	private static readonly ResourceManager resourceManager = new ResourceManager("RalviRio.Connectors.Microsoft365.SR", typeof(SR).Assembly);

	public static CultureInfo Culture { get; set; }

	public static string AutoExcludedSourceFolders => resourceManager.GetString("AutoExcludedSourceFolders", Culture);

	public static string PublicFolders => resourceManager.GetString("PublicFolders", Culture);
}
