/// <summary>
/// The server's messages for the REST API's saved searches, and the web access search handlers' and their request base's texts, which RalviRio.Web.SR keeps. Each text is its key
/// made readable.
/// </summary>
internal static partial class SR
{
	/// <summary>
	/// This text is built here, not forwarded. searchName fills {0}, for example "A" gives "A saved
	/// search named 'A' already exists."
	/// </summary>
	public static string SavedSearchAllreadyExisting(object searchName) => string.Format("A saved search named '{0}' already exists.", searchName);

	/// <summary>
	/// Also built here. searchName goes between the quotes, so "A" gives "There is no saved search
	/// named 'A'."
	/// </summary>
	public static string SavedSearchNotExisting(object searchName) => string.Format("There is no saved search named '{0}'.", searchName);

	/// <summary>
	/// This one forwards to RalviRio.RestApi.Services.SR, while the saved search texts above are
	/// local and the texts below come from RalviRio.Web.SR.
	/// </summary>
	public static string SavedSearchAccessDenied => RalviRio.RestApi.Services.SR.SavedSearchAccessDenied;

	/// <summary>
	/// From here on, each property reads the matching getter of RalviRio.Web.SR on every access, so
	/// its text comes from that class.
	/// </summary>
	public static string SearchDateIntervalDay => RalviRio.Web.SR.SearchDateIntervalDay;

	public static string SearchDateIntervalMonth => RalviRio.Web.SR.SearchDateIntervalMonth;

	public static string SearchDateIntervalWeek => RalviRio.Web.SR.SearchDateIntervalWeek;

	public static string SearchDateIntervalYear => RalviRio.Web.SR.SearchDateIntervalYear;

	public static string SearchDrCustom => RalviRio.Web.SR.SearchDrCustom;

	public static string SearchDrLastMonth => RalviRio.Web.SR.SearchDrLastMonth;

	public static string SearchDrLastWeek => RalviRio.Web.SR.SearchDrLastWeek;

	public static string SearchDrLastYear => RalviRio.Web.SR.SearchDrLastYear;

	public static string SearchDrNotOlderThanDate => RalviRio.Web.SR.SearchDrNotOlderThanDate;

	public static string SearchDrNotOlderThanRange => RalviRio.Web.SR.SearchDrNotOlderThanRange;

	public static string SearchDrNotSpecified => RalviRio.Web.SR.SearchDrNotSpecified;

	public static string SearchDrOlderThanDate => RalviRio.Web.SR.SearchDrOlderThanDate;

	public static string SearchDrOlderThanRange => RalviRio.Web.SR.SearchDrOlderThanRange;

	public static string SearchDrThisMonth => RalviRio.Web.SR.SearchDrThisMonth;

	public static string SearchDrThisWeek => RalviRio.Web.SR.SearchDrThisWeek;

	public static string SearchDrThisYear => RalviRio.Web.SR.SearchDrThisYear;

	public static string SearchDrToday => RalviRio.Web.SR.SearchDrToday;

	public static string SearchDrYesterday => RalviRio.Web.SR.SearchDrYesterday;

	public static string SearchPrHigh => RalviRio.Web.SR.SearchPrHigh;

	public static string SearchPrLow => RalviRio.Web.SR.SearchPrLow;

	public static string SearchPrMedium => RalviRio.Web.SR.SearchPrMedium;

	public static string SearchPrNotSpecified => RalviRio.Web.SR.SearchPrNotSpecified;

	public static string SearchSoBetween => RalviRio.Web.SR.SearchSoBetween;

	public static string SearchSoMaximal => RalviRio.Web.SR.SearchSoMaximal;

	public static string SearchSoMinimal => RalviRio.Web.SR.SearchSoMinimal;

	public static string SearchSoNotSpecified => RalviRio.Web.SR.SearchSoNotSpecified;

	/// <summary>
	/// This forwards to the web access class, not to the REST API's resource classes, even though
	/// its name mentions REST.
	/// </summary>
	public static string GenericRestError => RalviRio.Web.SR.GenericRestError;

	public static string ListSortAlphaAsc => RalviRio.Web.SR.ListSortAlphaAsc;

	public static string ListSortAlphaDesc => RalviRio.Web.SR.ListSortAlphaDesc;

	public static string ListSortBy => RalviRio.Web.SR.ListSortBy;

	public static string ListSortDate => RalviRio.Web.SR.ListSortDate;

	public static string ListSortDateAsc => RalviRio.Web.SR.ListSortDateAsc;

	public static string ListSortDateDesc => RalviRio.Web.SR.ListSortDateDesc;

	public static string ListSortFromTo => RalviRio.Web.SR.ListSortFromTo;

	public static string ListSortSubject => RalviRio.Web.SR.ListSortSubject;

	public static string PleaseWait => RalviRio.Web.SR.PleaseWait;

	public static string SearchMessageCountLabel => RalviRio.Web.SR.SearchMessageCountLabel;

	public static string SearchResultFolderEmpty => RalviRio.Web.SR.SearchResultFolderEmpty;

	public static string SearchResultNoResults => RalviRio.Web.SR.SearchResultNoResults;

	/// <summary>
	/// The request texts from here to InvalidCommand and InvalidRequest are forwarded one to one,
	/// so their wording follows RalviRio.Web.SR.
	/// </summary>
	public static string AccessDenied => RalviRio.Web.SR.AccessDenied;

	public static string IncompleteRequest => RalviRio.Web.SR.IncompleteRequest;

	public static string InvalidCommand => RalviRio.Web.SR.InvalidCommand;

	public static string InvalidRequest => RalviRio.Web.SR.InvalidRequest;

	public static string CachedSearchResultNotFound => RalviRio.Web.SR.CachedSearchResultNotFound;

	/// <summary>
	/// arg0 is passed to RalviRio.Web.SR.InvalidValueFor unchanged. How it is formatted, including
	/// when it is null, is decided there.
	/// </summary>
	public static string InvalidValueFor(object arg0) => RalviRio.Web.SR.InvalidValueFor(arg0);

	public static string AttachmentNotFound => RalviRio.Web.SR.AttachmentNotFound;

	/// <summary>
	/// This forwards to the web access class. Its REST counterpart, MessageArchivedOutsideTrial in
	/// the REST file, forwards to RalviRio.RestApi.Services.SR instead.
	/// </summary>
	public static string MsgArchivedOutsideTrial => RalviRio.Web.SR.MsgArchivedOutsideTrial;
}
