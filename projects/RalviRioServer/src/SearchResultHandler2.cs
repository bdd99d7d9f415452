/*
 * Renders search results in two steps. A page request turns the query string into criteria and
 * embeds them as JSON, together with a get-messages URL and a keep-alive URL, in
 * SearchResult.html. The page then calls get-messages, which either starts a search and waits for
 * it or, given an srid, reads a slice of an existing result, and returns that slice as HTML rows.
 * Keep-alive requests pass an srid on to the service, and any other path answers 404.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.Web;

internal sealed class SearchResultHandler2: HandlerBase
{
	public SearchResultHandler2( ServiceClient2 serviceClient)
		: base( serviceClient) {}

	public override void WrappedProcessRequest( HttpRequestContext context)
	{
		if( context.RequestVPath.Length==1)
		{
			InternalProcessPageRequest( context);
		}
		else if( context.RequestVPath.Length==2 && context.RequestVPath[1]=="keep-alive")
		{
			InternalProcessKeepAliveRequest( context);
		}
		else if( context.RequestVPath.Length==2 && context.RequestVPath[1]=="get-messages")
		{
			InternalProcessGetMessagesRequest( context);
		}
		else
		{
			context.WriteResponse404NotFound();
		}
	}

	/// <summary>
	/// Number of rows returned when count is missing or not an integer.
	/// </summary>
	private int GetDefaultCount()
	{
		return 250;
	}

	/// <summary>
	/// Falls back to the default sort when the given value fails validation, including when it is
	/// null.
	/// </summary>
	private static string GetValidSort( string inputString)
	{
		return (SortCriteriaValidator.IsValid( inputString))?(inputString):(SortCriteriaValidator.DefaultSort());
	}

	private void InternalProcessPageRequest( HttpRequestContext context)
	{
		TimeZoneInfo timeZoneInfo=GetTimeZoneInfo( context);

		// The query string carried into the get-messages URL is the copy CloneNameValueCollection
		// makes with "c-", rebuilt into query-string form.
		string preservedQueryString=JsonHelper.BuildQueryString( JsonHelper.CloneNameValueCollection( context.RequestQueryString, "c-"));
		MessageSearchCriteria criteria=QueryStringMapper.FromQueryString( context.RequestQueryString);
		// Date ranges are evaluated in the request's time zone before the criteria are copied into
		// the proxy that the page receives.
		criteria.EvaluateDateRange( timeZoneInfo);
		criteria.EvaluateArchiveDateRange( timeZoneInfo);

		SearchCriteria proxy=new SearchCriteria( criteria);
		// The four free-text fields get < and > replaced with entities before they go into the
		// JSON placed in the page.
		Func<string, string> escape=text=>(text==null)?(null):(text.Replace( "<", "&lt;").Replace( ">", "&gt;"));
		proxy.Query=escape( proxy.Query);
		proxy.From=escape( proxy.From);
		proxy.To=escape( proxy.To);
		proxy.Folder=escape( proxy.Folder);

		// Time zone is always UTC here, so next we replace local with UTC
		proxy.TimeZoneId="$UTC";

		// Dates are written as UTC, matching the time zone id set above.
		Newtonsoft.Json.JsonSerializer jsonSerializer=new Newtonsoft.Json.JsonSerializer
		{
			Formatting=Newtonsoft.Json.Formatting.None,
			DateTimeZoneHandling=Newtonsoft.Json.DateTimeZoneHandling.Utc
		};
		StringWriter sw=new StringWriter();
		jsonSerializer.Serialize( sw, proxy);
		string searchCriteria=sw.ToString();

		string sort=GetValidSort( StringNormalizer.Normalize( context.RequestQueryString["sort"]));
		// Every page render gets a new Guid as qid in the get-messages URL.
		string url=VirtualRoot+"/search-result/get-messages/?qid="+Guid.NewGuid().ToString()+"&"+preservedQueryString;
		string keepAliveUrl=VirtualRoot+"/search-result/keep-alive/";
		string page=GetTemplate( "SearchResult.html");
		ReplacePlaceholder( ref page, "url", JsonHelper.JsonEncode( url));
		ReplacePlaceholder( ref page, "keepAliveUrl", JsonHelper.JsonEncode( keepAliveUrl));
		ReplacePlaceholder( ref page, "pleaseWait", HtmlEncoder.Encode( SR.PleaseWait));
		ReplacePlaceholder( ref page, "searchMessageCountLabel", HtmlEncoder.Encode( SR.SearchMessageCountLabel));
		ReplacePlaceholder( ref page, "ListSortBy", HtmlEncoder.Encode( SR.ListSortBy.Replace( "{0}", "").Trim()));
		ReplacePlaceholder( ref page, "ListSortDate", HtmlEncoder.Encode( SR.ListSortDate));
		ReplacePlaceholder( ref page, "ListSortFromTo", HtmlEncoder.Encode( SR.ListSortFromTo));
		ReplacePlaceholder( ref page, "ListSortSubject", HtmlEncoder.Encode( SR.ListSortSubject));
		ReplacePlaceholder( ref page, "ListSortAlphaAsc", HtmlEncoder.Encode( SR.ListSortAlphaAsc));
		ReplacePlaceholder( ref page, "ListSortAlphaDesc", HtmlEncoder.Encode( SR.ListSortAlphaDesc));
		ReplacePlaceholder( ref page, "ListSortDateAsc", HtmlEncoder.Encode( SR.ListSortDateAsc));
		ReplacePlaceholder( ref page, "ListSortDateDesc", HtmlEncoder.Encode( SR.ListSortDateDesc));
		// The sort value goes in unencoded; GetValidSort lets through only values
		// SortCriteriaValidator accepts, or its default.
		ReplacePlaceholder( ref page, "sort", sort);
		ReplacePlaceholder( ref page, "searchCriteria", searchCriteria);
		ReplacePlaceholder( ref page, "GenericRestError", HtmlEncoder.Encode( SR.GenericRestError));
		ReplacePlaceholder( ref page, "RestResourceSearchStart", JsonHelper.JsonEncode( UrlTemplates.SearchStart));
		context.WriteResponse( 200, "text/html", page);
	}

	/// <summary>
	/// Returns one slice of results as HTML; any exception is rendered as an error message with
	/// status 200 instead of failing the request.
	/// </summary>
	private void InternalProcessGetMessagesRequest( HttpRequestContext context)
	{
		try
		{
			TimeZoneInfo timeZoneInfo=GetTimeZoneInfo( context);
			NameValueCollection requestQueryString=context.RequestQueryString;
			MessageSearchCriteria criteria=QueryStringMapper.FromQueryString( requestQueryString);
			int offset;
			// start falls back to 0 when missing, not an integer or negative; count falls back to
			// 250 when missing or not an integer, and a count of zero or less produces no rows
			// below.
			if (!int.TryParse(requestQueryString["start"], out offset))
			{
				offset = 0;
			}
			if (offset < 0)
			{
				offset = 0;
			}
			int number;
			if (!int.TryParse(requestQueryString["count"], out number))
			{
				number = GetDefaultCount();
			}
			string sort=StringNormalizer.Normalize( requestQueryString["sort"]);
			if( !SortCriteriaValidator.IsValid( sort))
			{
				sort=SortCriteriaValidator.DefaultSort();
			}
			string searchResultID=StringNormalizer.Normalize( requestQueryString["srid"]);
			SearchResult2 searchResultItems;
			// With an srid the slice comes from an existing result and date ranges are not
			// evaluated; the srid must first pass the Guid check.
			if( searchResultID!=null)
			{
				ArgumentValidator.Guid( searchResultID, "srid");
				searchResultItems=Service.MessageSearchAsyncResultGetItems( searchResultID, offset, number, sort);
			}
			else
			{
				criteria.EvaluateDateRange( timeZoneInfo);
				criteria.EvaluateArchiveDateRange( timeZoneInfo);
				// Without one, a new search starts and its status is requested until it leaves
				// Active; only Finished yields items, while every other outcome throws into the
				// catch below.
				AsyncSearchStatus status=Service.MessageSearchAsyncRun( criteria, sort, 10000);
				// Simulate asynchronous process
				string currentSearchResultID=status.SearchID;
				while( status.Status==AsyncSearchStatusEnum.Active)
				{
					status=Service.MessageSearchAsyncGetStatus( currentSearchResultID, null);
				}
				switch( status.Status)
				{
					case AsyncSearchStatusEnum.Finished:
						searchResultItems=Service.MessageSearchAsyncResultGetItems( status.SearchID, offset, number, sort);
						break;
					case AsyncSearchStatusEnum.Cancelled:
						throw new ServerCancelledException();
					case AsyncSearchStatusEnum.Failed:
						throw new ServerException( status.ErrorMessage);
					default:
						throw new ServerException( "Search failed");
				}
			}
			// Three outcomes: rows when the offset lies inside the result and count is positive,
			// an information message when offset is 0 and nothing is shown, and a non-breaking
			// space past the end, e.g. start=250 on a result of 100 messages.
			if( offset<searchResultItems.MessageCount && number>0)
			{
				SearchHighlighter highlighterParseResult=null;
				if( criteria!=null)
				{
					highlighterParseResult=SearchHighlighter.HighlighterParse( criteria);
				}
				var writer=new ResponseWriter( context);
				// The block is placed offset*35 pixels from the top, so start=250 gives top
				// 8750px.
				writer.Write( string.Format( "<div class=\"sritemsarea\" style=\"position: absolute; left: 0px; right: 0px; top: {0}px;\">", offset*35));
				string itemTemplate=GetTemplate( "SearchResultItem.html", "item");
				string attachmentIconTemplate=GetTemplate( "SearchResultItem.html", "attachmenticon");
				foreach( SearchResultItem item in searchResultItems)
				{
					// Outgoing messages highlight the field as "to" and get the class "sent"; all
					// others use "from" and "recv".
					bool isOutgoingMessage=(item.Flags & MessageFlags.Outgoing)==MessageFlags.Outgoing;
					string fromOrTo=item.FromOrTo ?? string.Empty;
					// With a highlighter the text passes through HighspeedHtmlHighlight; without
					// one it is only HTML-encoded.
					if( highlighterParseResult!=null)
					{
						highlighterParseResult.HighspeedHtmlHighlight( (isOutgoingMessage)?("to"):("from"), fromOrTo, out fromOrTo);
					}
					else
					{
						fromOrTo=HtmlEncoder.Encode( fromOrTo);
					}
					string subject=item.Subject ?? string.Empty;
					if( highlighterParseResult!=null)
					{
						highlighterParseResult.HighspeedHtmlHighlight( "subject", subject, out subject);
					}
					else
					{
						subject=HtmlEncoder.Encode( subject);
					}
					if( (item.Flags & MessageFlags.HasAttachments)==MessageFlags.HasAttachments)
					{
						// The icon template is appended after encoding or highlighting, so its
						// markup reaches the page unchanged.
						subject+=attachmentIconTemplate;
					}
					// Item dates are treated as UTC and shown in the request's time zone.
					DateTime localDate=TimeZoneInfo.ConvertTimeFromUtc( item.Date, timeZoneInfo);

					writer.Write( itemTemplate, item.Gid, item.Mid, fromOrTo, localDate.ToShortDateString(), localDate.ToShortTimeString(), subject, (isOutgoingMessage)?("sent"):("recv"));
				}
				writer.Write( "</div>");
				writer.WriteResponse( 200, "text/html");
			}
			else if( offset==0)
			{
				string searchMessageResultTemplate=GetTemplate( "SearchResultMessage.html");
				ReplacePlaceholder( ref searchMessageResultTemplate, "type", "information");
				// Folder-contents queries get the empty-folder text, all other queries the
				// no-results text.
				string resultMessage=(criteria.IsFolderContentsQuery)?(SR.SearchResultFolderEmpty):(SR.SearchResultNoResults);
				ReplacePlaceholder( ref searchMessageResultTemplate, "message", JsonHelper.ConvertPlainTextToHtml( resultMessage));
				context.WriteResponse( 200, "text/html", searchMessageResultTemplate);
			}
			else
			{
				context.WriteResponse( 200, "text/html", "&nbsp;");
			}
		}
		catch( Exception ex)
		{
			string searchMessageResultTemplate=GetTemplate( "SearchResultMessage.html");
			ReplacePlaceholder( ref searchMessageResultTemplate, "type", "error");
			ReplacePlaceholder( ref searchMessageResultTemplate, "message", JsonHelper.ConvertPlainTextToHtml( ExceptionFormatter.Format( ex)));
			context.WriteResponse( 200, "text/html", searchMessageResultTemplate);
		}
	}

	/// <summary>
	/// Answers 204 after passing a valid srid to the service, or 400 when no srid is given.
	/// </summary>
	private void InternalProcessKeepAliveRequest( HttpRequestContext context)
	{
		string searchResultID=StringNormalizer.Normalize( context.RequestQueryString["srid"]);
		if( searchResultID!=null)
		{
			ArgumentValidator.Guid( searchResultID, "srid");
			Service.MessageSearchAsyncResultKeepAlive( searchResultID);
			context.WriteResponse( 204, "text/plain", "");
		}
		else
		{
			context.WriteResponse( 400, "text/plain", "Search ID missing");
		}
	}
}
