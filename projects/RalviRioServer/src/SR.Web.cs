/// <summary>
/// The global SR's web access part: the texts RalviRio.Web.SR keeps.
/// </summary>
internal static partial class SR
{
	public static string AccessDenied => RalviRio.Web.SR.AccessDenied;

	public static string IncompleteRequest => RalviRio.Web.SR.IncompleteRequest;

	public static string InvalidCommand => RalviRio.Web.SR.InvalidCommand;

	public static string InvalidRequest => RalviRio.Web.SR.InvalidRequest;
}
