/*
 * Serves search results in three steps. The base path returns the HTML result page, with the
 * search description as JSON and a URL for fetching rows. "export.xml" runs or continues a search
 * and returns one page of result rows as XML. "message-list.xml" cancels a running search by its
 * request ID. The export step either pages through an existing result set named by "reqID", or
 * starts a new search and polls the service until it finishes. Errors in the export step come back
 * as an XML message with status 200, not as an HTTP error.
 */
using System;
using System.Collections.Specialized;
using System.IO;

using Newtonsoft.Json;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.Web.Core;


namespace RalviRio.Web.Handlers
{
	public sealed class SearchResultHandler : HandlerBase
	{
		public SearchResultHandler( IRalviRioService serviceClient )
			: base( serviceClient )
		{
		}


		public override void ProcessRequest( WebRequestContext context )
		{
			if ( context.RequestVPath.Length == 1 )
			{
				this.MakeSearchResultResponse( context );
			}
			else if ( context.RequestVPath.Length == 2 && context.RequestVPath[ 1 ] == "message-list.xml" )
			{
				this.MakeMessageListXmlResponse( context );
			}
			else if ( context.RequestVPath.Length == 2 && context.RequestVPath[ 1 ] == "export.xml" )
			{
				this.MakeSearchExportResponse( context );
			}
			else
			{
				context.Return404();
				return;
			}
		}


		/// <summary>
		/// Default page size for the export step when the request has no valid "count".
		/// </summary>
		private int GetMessageCountLimit()
		{
			return 250;
		}


		/// <summary>
		/// An unknown or missing sort value falls back to the default sort order, so templates and
		/// the service always receive a valid one.
		/// </summary>
		private static string GetValidSortOrder( string sortOrder )
		{
			if ( SortOrderInfo.IsValidSortOrderInfo( sortOrder ) )
				return sortOrder;

			return SortOrderInfo.GetSortOrderInfoDefault();
		}


		private void MakeSearchResultResponse( WebRequestContext context )
		{
			TimeZoneInfo timeZone = HandlerBase.GetTimeZone( context );
			string queryString = WebText.EscapeQuery( WebText.FormatQuery( context.RequestQueryString, "path" ) );

			MessageSearchCriteria searchCriteria = SearchCriteriaFactory.FromNameValueCollection( context.RequestQueryString );
			searchCriteria.SetStartDateTimeZone( timeZone );
			searchCriteria.SetEndDateTimeZone( timeZone );
			SearchResultInfo searchMetaData = new SearchResultInfo( searchCriteria );

			// Only '<' and '>' are replaced, which keeps these user-supplied texts from opening
			// markup when the JSON is placed inside the page. Null values stay null.
			Func<string, string> escapeForXmlFormat = a => a?.Replace( "<", "&lt;" ).Replace( ">", "&gt;" );

			searchMetaData.Folder = escapeForXmlFormat( searchMetaData.Folder );
			searchMetaData.SearchTextFixed = escapeForXmlFormat( searchMetaData.SearchTextFixed );
			searchMetaData.SearchTextUser = escapeForXmlFormat( searchMetaData.SearchTextUser );
			searchMetaData.Comment = escapeForXmlFormat( searchMetaData.Comment );

			// Dates are serialized in UTC, and TimeZoneId says so, leaving the client to convert
			// them to local time.
			searchMetaData.TimeZoneId = "UTC";

			JsonSerializer serializer = new JsonSerializer();
			serializer.Formatting = Newtonsoft.Json.Formatting.None;
			serializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;

			StringWriter swSearchInfo = new StringWriter();
			serializer.Serialize( swSearchInfo, searchMetaData );
			string strSearchInfo = swSearchInfo.ToString();


			string sortOrder = SearchResultHandler.GetValidSortOrder( UrlText.Decode( context.RequestQueryString[ "sort" ] ) );

			// The export URL carries the escaped query string. A fresh GUID in "t" makes each page
			// load request a distinct URL.
			string messageListUrl = this.VirtualRoot + "search-result/export.xml?t=" + Guid.NewGuid().ToString() + "&" + queryString;
			string cancelSearchScript = this.VirtualRoot + "search-result/message-list.xml";

			string htmlFile = this.LoadTemplate( "Message_List_Common.html" );
			HandlerBase.ReplaceToken( ref htmlFile, "#MESSAGE_LIST_URL#", WebText.EscapeScript( messageListUrl ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#CANCEL_SEARCH_SCRIPT#", WebText.EscapeScript( cancelSearchScript ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#PLEASE_WAIT#", HtmlText.Encode( ServiceStrings.PleaseWait ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#MESSAGE_COUNT_LABEL#", HtmlText.Encode( ServiceStrings.SearchMessageCountLabel ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#SORT_LABEL#", HtmlText.Encode( ServiceStrings.ListSortBy.Replace( ":", "" ).Trim() ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#SORT_DATE#", HtmlText.Encode( ServiceStrings.ListSortDate ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#SORT_FROM_TO#", HtmlText.Encode( ServiceStrings.ListSortFromTo ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#SORT_SUBJECT#", HtmlText.Encode( ServiceStrings.ListSortSubject ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#SORT_ALPHA_ASC#", HtmlText.Encode( ServiceStrings.ListSortAlphaAsc ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#SORT_ALPHA_DESC#", HtmlText.Encode( ServiceStrings.ListSortAlphaDesc ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#SORT_DATE_ASC#", HtmlText.Encode( ServiceStrings.ListSortDateAsc ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#SORT_DATE_DESC#", HtmlText.Encode( ServiceStrings.ListSortDateDesc ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#SORT#", sortOrder );
			HandlerBase.ReplaceToken( ref htmlFile, "#SEARCH_INFO#", strSearchInfo );
			HandlerBase.ReplaceToken( ref htmlFile, "#ERROR_MESSAGE#", HtmlText.Encode( ServiceStrings.GenericRestError ) );
			HandlerBase.ReplaceToken( ref htmlFile, "#LAYOUT_VERSION#", WebText.EscapeScript( ProductInfo.LayoutVersion ) );
			context.Send( 200, "text/html", htmlFile );
		}


		private void MakeSearchExportResponse( WebRequestContext context )
		{
			try
			{
				TimeZoneInfo tzi = HandlerBase.GetTimeZone( context );

				NameValueCollection keyVals = context.RequestQueryString;

				MessageSearchCriteria searchCriteria = SearchCriteriaFactory.FromNameValueCollection( keyVals );


				// An unparseable or negative offset becomes 0; "-5" and "abc" both start from the
				// first row.
				int offset;
				if ( !Int32.TryParse( keyVals[ "offset" ], out offset ) )
				{
					offset = 0;
				}
				if ( offset < 0 )
				{
					offset = 0;
				}


				int count;
				// Unlike offset, count is not clamped. A parsed value of zero or less leads to the
				// empty-page reply below.
				if ( !Int32.TryParse( keyVals[ "count" ], out count ) )
				{
					count = this.GetMessageCountLimit();
				}


				string sortOrder = UrlText.Decode( keyVals[ "sort" ] );
				if ( !SortOrderInfo.IsValidSortOrderInfo( sortOrder ) )
				{
					sortOrder = SortOrderInfo.GetSortOrderInfoDefault();
				}


				string reqID = UrlText.Decode( keyVals[ "reqID" ] );


				SearchResultPageData data;
				// With a reqID, the results of a search that already ran are paged, and the
				// criteria's time zones are not set. Without one, a new search is started.
				if ( reqID != null )
				{
					Ensure.IsValidParameter( reqID, "reqID" );

					data = this.Service.GetSearchResults( reqID, offset, count, sortOrder );
				}
				else
				{
					searchCriteria.SetStartDateTimeZone( tzi );
					searchCriteria.SetEndDateTimeZone( tzi );

					AsyncSearchStatus status = this.Service.Search( searchCriteria, sortOrder, 10000 );

					string searchID = status.SearchID;
					// Queries the service again and again until the search leaves the Running
					// state; each further result page then reuses SearchID through reqID.
					while ( status.Status == AsyncSearchStatusEnum.Running )
					{
						status = this.Service.GetAsyncSearchStatus( searchID, null );
					}

					switch ( status.Status )
					{
						case AsyncSearchStatusEnum.Success:
							data = this.Service.GetSearchResults( status.SearchID, offset, count, sortOrder );
							break;
						case AsyncSearchStatusEnum.Cancelled:
							throw new ServerCancelledException();
						case AsyncSearchStatusEnum.Failed:
							throw new ServerException( status.ErrorMessage );
						default:
							throw new ServerException( "Inconsistent search status." );
					}
				}


				// Example: 40 matches and offset 40 reach this branch. Offset 0 gets a
				// "force-error" message, which is "folder empty" for folder-contents queries and
				// "no results" otherwise. Later offsets get an empty body, which ends paging.
				if ( offset >= data.MessageCount || count <= 0 )
				{

					string msg;
					if ( offset == 0 )
					{
						msg = searchCriteria.IsFolderContentsQuery ? ServiceStrings.SearchResultFolderEmpty :
							ServiceStrings.SearchResultNoResults;

						string replyStr = this.LoadTemplate( "Search_Result_Message_Response.xml" );
						HandlerBase.ReplaceToken( ref replyStr, "#TYPE#", "force-error" );
						HandlerBase.ReplaceToken( ref replyStr, "#MESSAGE#", WebText.EscapeXml( msg ) );
						context.Send( 200, "text/html", replyStr );
					}
					else
					{
						context.Send( 200, "text/html", String.Empty );
					}
					return;
				}


				// When the criteria carry keyword text, they are parsed with the listed field
				// names, and sender and subject go through Translate for the matching field
				// instead of plain HTML encoding.
				TextualQuery textualQuery = null;
				if ( searchCriteria.KeywordText != null )
				{
					textualQuery = TextualQuery.FromString( searchCriteria.KeywordText, new string[] {
						"from",
							"doctype",
							"to",
							"cc",
							"bcc",
							"subject",
							"body",
							"content",
							"filename" } );
				}

				WebResponseWriter response = new WebResponseWriter( context );

				response.AppendResponse( String.Format( "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<search-result offset=\"{0}\">", offset ) );

				// The row template and the shared-recipient fragment both come from one XML
				// template file, picked out by section name.
				string localKeyTag = this.LoadTemplate( "Message_List_Item.xml", "item" );

				string addressShared = this.LoadTemplate( "Message_List_Item.xml", "address-shared" );

				foreach ( SearchResultItem item in data )
				{
					bool hasAttachment = ( ( item.BitFlags & SearchResultItemBitFlags.HasAttachment ) == SearchResultItemBitFlags.HasAttachment );

					string senderValue = item.Sender ?? String.Empty;
					if ( textualQuery != null )
					{
						textualQuery.Translate( ( hasAttachment ) ? "to" : "from", senderValue, out senderValue );
					}
					else
					{
						senderValue = HtmlText.Encode( senderValue );
					}

					string subjectValue = item.Subject ?? String.Empty;
					if ( textualQuery != null )
					{
						textualQuery.Translate( "subject", subjectValue, out subjectValue );
					}
					else
					{
						subjectValue = HtmlText.Encode( subjectValue );
					}

					// Adds the shared-address fragment to the subject of results that have a
					// shared recipient.
					if ( ( item.BitFlags & SearchResultItemBitFlags.HasSharedRecipient ) == SearchResultItemBitFlags.HasSharedRecipient )
					{
						subjectValue += addressShared;
					}


					// Result dates are stored in UTC and are shown in the request's time zone with
					// the server's current-culture short date and time formats.
					DateTime date = TimeZoneInfo.ConvertTimeFromUtc( item.Date, tzi );

					// Template arguments in order: clip ID, store ID, sender, date, time, subject,
					// attachment flag "yes" or "no".
					response.AppendResponse( localKeyTag,
									   item.MessageClipID,
									   item.MessageStoreID,
									   senderValue,
									   date.ToShortDateString(),
									   date.ToShortTimeString(),
									   subjectValue,
									   ( hasAttachment ) ? "yes" : "no"
					);
				}

				response.AppendResponse( "</search-result>" );
				response.Send( 200, "text/html" );
			}
			catch ( Exception ex )
			{
				// Any failure, including a cancelled or failed search, becomes an XML message of
				// type "error" with status 200, for the page script to show.
				string replyStr = this.LoadTemplate( "Search_Result_Message_Response.xml" );
				HandlerBase.ReplaceToken( ref replyStr, "#TYPE#", "error" );
				HandlerBase.ReplaceToken( ref replyStr, "#MESSAGE#", WebText.EscapeXml( ExceptionUtilities.GetMessage( ex ) ) );
				context.Send( 200, "text/html", replyStr );
			}
		}


		/// <summary>
		/// Cancels the search named by "reqID" after validating it, and answers 204 with no body. A
		/// request without the parameter gets 400.
		/// </summary>
		private void MakeMessageListXmlResponse( WebRequestContext context )
		{
			string reqID = UrlText.Decode( context.RequestQueryString[ "reqID" ] );
			if ( reqID != null )
			{
				Ensure.IsValidParameter( reqID, "reqID" );

				this.Service.CancelSearch( reqID );
				context.Send( 204, "text/xml", "" );
				return;
			}

			context.Send( 400, "text/xml", "Missing request ID." );
		}
	}
}
