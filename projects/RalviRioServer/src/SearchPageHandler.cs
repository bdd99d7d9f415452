/*
 * Serves the search form page and a set of AJAX actions that load, save, list and delete search
 * criteria for the session user. WrappedProcessRequest routes a three-segment path whose second
 * segment is "ajax" to an action named by its third segment; every other path, including an
 * unknown action, renders the form. The form posts its fields as query-string values, which
 * QueryStringMapper turns into a MessageSearchCriteria that is serialized into the user's data,
 * and stored criteria go back to the browser in query-string form. The most recent criteria live
 * under "WebAccess"/"LastSearchCriteria", named ones under "SearchCriteria".
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Web;

internal sealed class SearchPageHandler: HandlerBase
{
	public SearchPageHandler( ServiceClient2 serviceClient)
		: base( serviceClient) {}

	public override void WrappedProcessRequest( HttpRequestContext context)
	{
		// For example a VPath of three segments ending in "ajax", "load" runs
		// ProcessAjaxLoadRequest, while one ending in "ajax", "other" falls through to the page.
		if( context.RequestVPath.Length==3 && context.RequestVPath[1]=="ajax")
		{
			switch( context.RequestVPath[2])
			{
				case "init":
					ProcessAjaxInitRequest( context);
					return;

				case "clear":
					// The token is checked here rather than inside ProcessAjaxClearRequest,
					// because that method is also reached from ProcessAjaxInitRequest after its
					// own check.
					ValidateAntiXsrfToken( context.GetRequestPostData( Encoding.UTF8));
					ProcessAjaxClearRequest( context);
					return;

				case "load":
					ProcessAjaxLoadRequest( context);
					return;

				case "save":
					ProcessAjaxSaveRequest( context);
					return;

				case "save-last":
					ProcessAjaxSaveLastRequest( context);
					return;

				case "list":
					ProcessAjaxListRequest( context);
					return;

				case "delete":
					ProcessAjaxDeleteRequest( context);
					return;
			}
		}

		ProcessPageRequest( context);
	}

	/// <summary>
	/// Placeholder names for the page's localized labels, one per line; each name N is filled from
	/// the resource string "Search"+N, so a new label needs both a resource key and a template
	/// placeholder.
	/// </summary>
	private static readonly string[] localizePlaceholders=
		StringNormalizer.ReadAllLines
		(
			"TbNewQuery\r\nTbLoadCriteria\r\nTbSaveCriteria\r\nUiH1\r\nUiFullText\r\nUiSearchFor\r\nUiSubject\r\nUiSenderRecp\r\nUiMessageBody\r\nUiAttachments\r\nUiAttContents\r\nUiGeneral\r\nUiFolder\r\nUiFolderAllReadable\r\nUiIncludeSubfolders\r\n"+
			"UiFrom\r\nUiTo\r\nUiArchiveDate\r\nUiDate\r\nUiDateTo\r\nUiExtended\r\n"+
			"UiMessagesWithWithout\r\nUiMessagesWith\r\nUiMessagesWithout\r\nUiSize\r\nUiSizeAnd\r\nUiPriority\r\nUiSearch\r\nDgSelectFolder\r\nDgSelectFolderAll\r\nDgLoadCriteria\r\nDgSaveCriteria\r\nDgSaveAsName\r\nCmOK\r\nCmCancel"
		);

	/// <summary>
	/// Fills the Search.html template with the option lists for date range, date interval, size and
	/// priority, then with the localized labels, and sends the result as HTML.
	/// </summary>
	private void ProcessPageRequest( HttpRequestContext context)
	{
		string page=GetTemplate( "Search.html");

		StringBuilder value=new StringBuilder();
		// Date range values are the numeric enum values, since ToString("D") formats an enum as
		// its decimal number; in each list the first option is the preselected one.
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.NotSpecified.ToString( "D"), SR.SearchDrNotSpecified, true));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.Today.ToString( "D"), SR.SearchDrToday, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.Yesterday.ToString( "D"), SR.SearchDrYesterday, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.ThisWeek.ToString( "D"), SR.SearchDrThisWeek, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.LastWeek.ToString( "D"), SR.SearchDrLastWeek, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.ThisMonth.ToString( "D"), SR.SearchDrThisMonth, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.LastMonth.ToString( "D"), SR.SearchDrLastMonth, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.ThisYear.ToString( "D"), SR.SearchDrThisYear, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.LastYear.ToString( "D"), SR.SearchDrLastYear, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.OlderThanRange.ToString( "D"), SR.SearchDrOlderThanRange, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.NotOlderThanRange.ToString( "D"), SR.SearchDrNotOlderThanRange, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.OlderThanDate.ToString( "D"), SR.SearchDrOlderThanDate, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.NotOlderThanDate.ToString( "D"), SR.SearchDrNotOlderThanDate, false));
		value.Append( CreateOption( MessageSearchCriteria.DateRangeEnum.Custom.ToString( "D"), SR.SearchDrCustom, false));
		ReplacePlaceholder( ref page, "dateRangeOptions", value.ToString());

		value=new StringBuilder();
		value.Append( CreateOption( DateInterval.Day.ToString( "D"), SR.SearchDateIntervalDay, true));
		value.Append( CreateOption( DateInterval.Week.ToString( "D"), SR.SearchDateIntervalWeek, false));
		value.Append( CreateOption( DateInterval.Month.ToString( "D"), SR.SearchDateIntervalMonth, false));
		value.Append( CreateOption( DateInterval.Year.ToString( "D"), SR.SearchDateIntervalYear, false));
		ReplacePlaceholder( ref page, "dateIntervalOptions", value.ToString());

		value=new StringBuilder();
		// Size and priority use literal codes, with "*" and "0" as the unspecified defaults.
		value.Append( CreateOption( "*", SR.SearchSoNotSpecified, true));
		value.Append( CreateOption( "min", SR.SearchSoMinimal, false));
		value.Append( CreateOption( "max", SR.SearchSoMaximal, false));
		value.Append( CreateOption( "bet", SR.SearchSoBetween, false));
		ReplacePlaceholder( ref page, "sizeOptions", value.ToString());

		value=new StringBuilder();
		value.Append( CreateOption( "0", SR.SearchPrNotSpecified, true));
		value.Append( CreateOption( "1", SR.SearchPrLow, false));
		value.Append( CreateOption( "2", SR.SearchPrMedium, false));
		value.Append( CreateOption( "3", SR.SearchPrHigh, false));
		ReplacePlaceholder( ref page, "priorityOptions", value.ToString());

		foreach( string placeholder in localizePlaceholders)
		{
			// Resource text is HTML-encoded before it goes into the page.
			ReplacePlaceholder( ref page, placeholder, HtmlEncoder.Encode( RalviRio.Web.SR.ResourceManager.GetString( "Search"+placeholder)));
		}

		context.WriteResponse( 200, "text/html", page);
	}

	/// <summary>
	/// Builds one option element with value and text HTML-encoded, e.g. ("1", "Low", false) gives
	/// &lt;option value="1"&gt;Low&lt;/option&gt;.
	/// </summary>
	private static string CreateOption( string value, string displayText, bool selected)
	{
		return string
				.Format
				(
					"<option value=\"{0}\"{1}>{2}</option>",
					HtmlEncoder.Encode( value),
					(selected)?(" selected"):(""),
					HtmlEncoder.Encode( displayText)
				);
	}

	/// <summary>
	/// Sends the user's last criteria, or resets them to defaults when none can be loaded.
	/// </summary>
	private void ProcessAjaxInitRequest( HttpRequestContext context)
	{
		ValidateAntiXsrfToken( context.GetRequestPostData( Encoding.UTF8));

		MessageSearchCriteria criteria=null;
		// Any exception while loading or deserializing is caught and criteria stays null, so the
		// code takes the same default path as for a null result.
		try
		{
			criteria=MessageSearchCriteria.Deserialize( Service.UserDataLoad( Service.SessionGetUserName(), "WebAccess", "LastSearchCriteria"));
		}
		catch {}
		if( criteria!=null)
		{
			InternalWriteMessageSearchCriteria( context, criteria);
		}
		else
		{
			ProcessAjaxClearRequest( context);
		}
	}

	/// <summary>
	/// Builds default criteria, stores them as the last criteria so the next init returns them,
	/// then sends them back.
	/// </summary>
	private void ProcessAjaxClearRequest( HttpRequestContext context)
	{
		MessageSearchCriteria criteria=new MessageSearchCriteria();
		criteria.QueryAttachmentContents=true;
		criteria.QueryAttachments=true;
		criteria.QueryFromToCcBcc=true;
		criteria.QueryMessageBody=true;
		criteria.QuerySubject=true;
		// Folder is preset to the user name only for admin sessions; other users get null.
		criteria.Folder=(Service.SessionGetUserIsAdmin())?(Service.SessionGetUserName()):(null);
		criteria.FolderRecurse=true;
		// All four date bounds start at today's local date.
		criteria.DateRangeFrom=DateTime.Now.Date;
		criteria.DateRangeTo=DateTime.Now.Date;
		criteria.ArchiveDateRangeFrom=DateTime.Now.Date;
		criteria.ArchiveDateRangeTo=DateTime.Now.Date;

		Service.UserDataSave( Service.SessionGetUserName(), "WebAccess", "LastSearchCriteria", criteria.SerializeAsString());

		InternalWriteMessageSearchCriteria( context, criteria);
	}

	private void ProcessAjaxLoadRequest( HttpRequestContext context)
	{
		NameValueCollection postData=context.GetRequestPostData( Encoding.UTF8);
		ValidateAntiXsrfToken( postData);

		// A missing name, or one that Normalize turns into null, ends with 404.
		string name=StringNormalizer.Normalize( postData["name"]);
		if( name==null)
		{
			context.WriteResponse404NotFound();
			return;
		}

		// Reads the named entry from the "SearchCriteria" store.
		MessageSearchCriteria criteria=MessageSearchCriteria.Deserialize( Service.UserDataLoad( Service.SessionGetUserName(), "SearchCriteria", name));

		InternalWriteMessageSearchCriteria( context, criteria);
	}

	private void ProcessAjaxSaveRequest( HttpRequestContext context)
	{
		NameValueCollection postData=context.GetRequestPostData( Encoding.UTF8);
		ValidateAntiXsrfToken( postData);

		string name=StringNormalizer.Normalize( postData["name"]);
		if( name==null)
		{
			context.WriteResponse404NotFound();
			return;
		}
		// The posted form fields themselves become the criteria, while the name field serves as
		// the storage key.
		string searchCriteria=QueryStringMapper.FromQueryString( postData).SerializeAsString();

		Service.UserDataSave( Service.SessionGetUserName(), "SearchCriteria", name, searchCriteria);

		context.WriteResponse( 200, "text/plain", "OK");
	}

	private void ProcessAjaxSaveLastRequest( HttpRequestContext context)
	{
		NameValueCollection postData=context.GetRequestPostData( Encoding.UTF8);
		ValidateAntiXsrfToken( postData);

		// Works like a named save but always writes to the last-criteria slot that init reads.
		string searchCriteria=QueryStringMapper.FromQueryString( postData).SerializeAsString();

		Service.UserDataSave( Service.SessionGetUserName(), "WebAccess", "LastSearchCriteria", searchCriteria);

		context.WriteResponse( 200, "text/plain", "OK");
	}

	private void ProcessAjaxListRequest( HttpRequestContext context)
	{
		ValidateAntiXsrfToken( context.GetRequestPostData( Encoding.UTF8));

		// Sends the stored criteria names sorted, one per line, skipping empty names.
		List<string> list=new List<string>( Service.UserDataList( Service.SessionGetUserName(), "SearchCriteria"));
		list.Sort();
		StringBuilder sb=new StringBuilder();
		foreach( string item in list)
		{
			if( item!="")
			{
				sb.AppendLine( item);
			}
		}
		context.WriteResponse( 200, "text/plain", sb.ToString());
	}

	private void ProcessAjaxDeleteRequest( HttpRequestContext context)
	{
		NameValueCollection postData=context.GetRequestPostData( Encoding.UTF8);
		ValidateAntiXsrfToken( postData);

		string name=StringNormalizer.Normalize( postData["name"]);
		if( name==null)
		{
			context.WriteResponse404NotFound();
			return;
		}

		// The name is used as the key within "SearchCriteria", the same store that save and load
		// use.
		Service.UserDataDelete( Service.SessionGetUserName(), "SearchCriteria", name);

		context.WriteResponse( 200, "text/plain", "OK");
	}

	private void InternalWriteMessageSearchCriteria( HttpRequestContext context, MessageSearchCriteria criteria)
	{
		// Criteria are sent in query-string form through QueryStringMapper.ToQueryString, the
		// counterpart of the FromQueryString calls used when saving.
		string serialized=JsonHelper.BuildQueryString( QueryStringMapper.ToQueryString( criteria));
		context.WriteResponse( 200, "text/plain", serialized);
	}
}
