/// <summary>
/// The readable server line's messages (server-search's part: saved searches of the REST API). Each text is its key
/// made readable.
/// </summary>
internal static partial class SR
{
	public static string SavedSearchAllreadyExisting(object searchName) => string.Format("A saved search named '{0}' already exists.", searchName);

	public static string SavedSearchNotExisting(object searchName) => string.Format("There is no saved search named '{0}'.", searchName);

	public static string SavedSearchAccessDenied => RalviRio.RestApi.Services.SR.SavedSearchAccessDenied;
}
