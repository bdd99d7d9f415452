/*
 * Serves the search result page and the requests it makes: the page itself, a keep-alive ping for
 * a server-side result set, and HTML fragments of result rows. The page request evaluates the
 * criteria's date ranges in the request time zone and embeds them as JSON. It also embeds a
 * get-messages URL that carries the incoming query string, cloned by
 * JsonHelper.CloneNameValueCollection with the "c-" argument. get-messages either pages an
 * existing result by srid or starts a new asynchronous search and polls it until it leaves
 * Pending. It returns rows positioned 35 pixels apart. Any exception in get-messages is rendered
 * as an error message with status 200.
 */
using System;
using System.Collections.Specialized;
using System.IO;

using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Common.Search;
using RalviRio.Web;

using Newtonsoft.Json;

internal sealed class SearchResultHandler : HandlerBase
{
    public SearchResultHandler(ServiceClient2 serviceClient)
        : base(serviceClient)
    {
    }

    public override void WrappedProcessRequest(RequestContext context)
    {
        // A bare path gives the page. The two-segment subpaths keep-alive and get-messages are
        // recognised, and anything else gets 404.
        if (context.RequestVPath.Length == 1)
        {
            InternalProcessPageRequest(context);
        }
        else if (context.RequestVPath.Length == 2 && context.RequestVPath[1] == "keep-alive")
        {
            InternalProcessKeepAliveRequest(context);
        }
        else if (context.RequestVPath.Length == 2 && context.RequestVPath[1] == "get-messages")
        {
            InternalProcessGetMessagesRequest(context);
        }
        else
        {
            context.WriteResponse404NotFound();
        }
    }

    /// <summary>
    /// Row count used when the request has no count or one that is not an integer.
    /// </summary>
    private int GetDefaultCount()
    {
        return 250;
    }

    /// <summary>
    /// Returns the input only if the validator accepts it, otherwise the default sort. A null from
    /// Normalize also goes through IsValid.
    /// </summary>
    private static string GetValidSort(string inputString)
    {
        if (SortOrderValidator.IsValid(inputString))
        {
            return inputString;
        }
        return SortOrderValidator.DefaultSort();
    }

    private void InternalProcessPageRequest(RequestContext context)
    {
        TimeZoneInfo tzi = GetTimeZoneInfo(context);
        string suffixedQueryString = JsonHelper.BuildQueryString(JsonHelper.CloneNameValueCollection(context.RequestQueryString, @"c-"));
        MessageSearchCriteria messageSearchCriteria = SearchCriteriaConverter.FromQueryString(context.RequestQueryString);
        // Relative ranges such as this week are turned into concrete bounds in the request's time
        // zone before serializing.
        messageSearchCriteria.EvaluateDateRange(tzi);
        messageSearchCriteria.EvaluateArchiveDateRange(tzi);
        var criteria = new SearchCriteriaJsonModel(messageSearchCriteria);
        // Only < and > are replaced, and null stays null. For example, "a<b>" becomes
        // "a&lt;b&gt;". The serialized JSON is later inserted into the template without HTML
        // encoding.
        Func<string, string> noAngleBrackets = text =>
        {
            if (text == null)
            {
                return null;
            }
            return text.Replace("<", "&lt;").Replace(">", "&gt;");
        };
        criteria.Query = noAngleBrackets(criteria.Query);
        criteria.From = noAngleBrackets(criteria.From);
        criteria.To = noAngleBrackets(criteria.To);
        criteria.Folder = noAngleBrackets(criteria.Folder);
        // The JSON is marked "$UTC" to match the serializer, which writes every DateTime in UTC.
        criteria.TimeZoneId = "$UTC";
        var serializer = new JsonSerializer
        {
            Formatting = Formatting.None,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };
        var sb = new StringWriter();
        serializer.Serialize(sb, criteria);
        string serializedCriteria = sb.ToString();
        string sort = GetValidSort(StringHelper.Normalize(context.RequestQueryString["sort"]));

        // A new Guid per page render gives each get-messages URL a distinct qid value.
        string resultUrl =
            this.VirtualRoot + "/search-result/get-messages/?qid=" + Guid.NewGuid().ToString() + "&" +
            suffixedQueryString;
        string keepAliveUrl = this.VirtualRoot + "/search-result/keep-alive/";
        
        string template = GetTemplate("SearchResult.html");
        SetTemplateValue(ref template, "url", JsonHelper.JsonEncode(resultUrl));
        SetTemplateValue(ref template, "keepAliveUrl", JsonHelper.JsonEncode(keepAliveUrl));
        SetTemplateValue(ref template, "pleaseWait", HtmlEncoder.Encode(SR.PleaseWait));
        SetTemplateValue(ref template, "searchMessageCountLabel", HtmlEncoder.Encode(SR.SearchMessageCountLabel));
        // The "{0}" slot is cut out of the sort label and the result trimmed, so "Sort by {0}"
        // becomes "Sort by".
        SetTemplateValue(ref template, "ListSortBy", HtmlEncoder.Encode(SR.ListSortBy.Replace("{0}", "").Trim()));
        SetTemplateValue(ref template, "ListSortDate", HtmlEncoder.Encode(SR.ListSortDate));
        SetTemplateValue(ref template, "ListSortFromTo", HtmlEncoder.Encode(SR.ListSortFromTo));
        SetTemplateValue(ref template, "ListSortSubject", HtmlEncoder.Encode(SR.ListSortSubject));
        SetTemplateValue(ref template, "ListSortAlphaAsc", HtmlEncoder.Encode(SR.ListSortAlphaAsc));
        SetTemplateValue(ref template, "ListSortAlphaDesc", HtmlEncoder.Encode(SR.ListSortAlphaDesc));
        SetTemplateValue(ref template, "ListSortDateAsc", HtmlEncoder.Encode(SR.ListSortDateAsc));
        SetTemplateValue(ref template, "ListSortDateDesc", HtmlEncoder.Encode(SR.ListSortDateDesc));
        // The sort value has passed GetValidSort and is inserted as is, without HTML encoding.
        SetTemplateValue(ref template, "sort", sort);
        SetTemplateValue(ref template, "searchCriteria", serializedCriteria);
        SetTemplateValue(ref template, "GenericRestError", HtmlEncoder.Encode(SR.GenericRestError));
        SetTemplateValue(ref template, "RestResourceSearchStart", JsonHelper.JsonEncode(RestResourceNames.SearchStart));

        context.WriteResponse(200, "text/html", template);
    }
    private void InternalProcessGetMessagesRequest(RequestContext context)
    {
        try
        {
            // Get Search Result
            SearchResultSet sr;
            TimeZoneInfo tzi = GetTimeZoneInfo(context);
            NameValueCollection qs = context.RequestQueryString;

            MessageSearchCriteria messageSearchCriteria = SearchCriteriaConverter.FromQueryString(qs);

            int start;
            // A missing, non-numeric or negative start becomes 0.
            if (!int.TryParse(qs["start"], out start))
            {
                start = 0;
            }

            if (start < 0)
            {
                start = 0;
            }

            int count;
            // Count is not clamped. Zero or a negative count yields no rows, because row output
            // needs count > 0.
            if (!int.TryParse(qs["count"], out count))
            {
                count = GetDefaultCount();
            }

            string sort = StringHelper.Normalize(qs["sort"]);
            if (!SortOrderValidator.IsValid(sort))
            {
                sort = SortOrderValidator.DefaultSort();
            }

            string srid = StringHelper.Normalize(qs["srid"]);
            // With an srid, no new search runs. The page comes from the existing result set, and
            // the parsed criteria serve only highlighting and the empty message.
            if (srid != null)
            {
                GuidValidator.Guid(srid, "srid");
                sr = Service.MessageSearchAsyncResultGetItems(srid, start, count, sort);
            }
            else
            {
                messageSearchCriteria.EvaluateDateRange(tzi);
                messageSearchCriteria.EvaluateArchiveDateRange(tzi);
                // Starts a search with the limit argument 10000, then polls its status without
                // delay until it is no longer Pending.
                AsyncSearchStatus as1 = Service.MessageSearchAsyncRun(messageSearchCriteria, sort, 10000);
                string sid = as1.SearchID;
                while (as1.Status == AsyncSearchStatusEnum.Pending)
                {
                    as1 = Service.MessageSearchAsyncGetStatus(sid);
                }
                // Only Finished fetches a page. Cancelled, Failed and any other status throw, and
                // the catch below renders them as an error fragment.
                switch (as1.Status)
                {
                    case AsyncSearchStatusEnum.Finished:
                        sr = Service.MessageSearchAsyncResultGetItems(as1.SearchID, start, count, sort);
                        break;
                    case AsyncSearchStatusEnum.Cancelled:
                        throw new RalviRio.Common.Interfaces.ServerCancelledException();
                    case AsyncSearchStatusEnum.Failed:
                        throw new RalviRio.Common.Interfaces.ServerException(as1.ErrorMessage);
                    default:
                        throw new RalviRio.Common.Interfaces.ServerException("Search failed");
                }
            }

            // Handle SearchResult
            if (start < sr.MessageCount && count > 0)
            {
                /* Check search terms */
                SearchHighlighter qparser = null;
                // With a query, a highlighter is parsed with the listed field prefixes. Without
                // one, fields are only HTML-encoded.
                if (messageSearchCriteria.Query != null)
                    qparser = SearchHighlighter.Parse(messageSearchCriteria.Query, new[] { "from", "folderid", "to", "cc", "bcc", "subject", "filename", "flags", "body" });

                // Build HTML
                var responseBuffer = new ResponseBuffer(context);
                // The wrapper is offset by 35 pixels per row before start. For example, start 250
                // gives top 12500px, so each fetched page sits at its own position in the list.
                responseBuffer.Write(string.Format("<div class=\"sritemsarea\" style=\"position: absolute; left: 0px; right: 0px; top: {0}px;\">", start * 35));
                string srItemTemplate = GetTemplate("SearchResultItem.html", "item");
                string attachmenticon = GetTemplate("SearchResultItem.html", "attachmenticon");
                foreach (SearchResultItem item in sr)
                {
                    bool isOutgoing = (item.Flags & MessageFlags.Outgoing) == MessageFlags.Outgoing;
                    string fromOrTo = item.FromOrTo ?? string.Empty;
                    // Outgoing messages highlight against the "to" field and incoming ones against
                    // "from", matching what FromOrTo holds. The highlighter outputs HTML, so it
                    // takes the place of encoding.
                    if (qparser != null)
                        qparser.HighspeedHtmlHighlight(isOutgoing ? "to" : "from", fromOrTo, out fromOrTo);
                    else fromOrTo = HtmlEncoder.Encode(fromOrTo);

                    string subject = item.Subject ?? string.Empty;
                    if (qparser != null)
                        qparser.HighspeedHtmlHighlight("subject", subject, out subject);
                    else subject = HtmlEncoder.Encode(subject);

                    // The icon markup is appended after encoding or highlighting, so it is not
                    // escaped.
                    if ((item.Flags & MessageFlags.HasAttachments) == MessageFlags.HasAttachments)
                        subject = subject + attachmenticon;

                    // item.Date is treated as UTC and shown in the request's time zone.
                    DateTime local = TimeZoneInfo.ConvertTimeFromUtc(item.Date, tzi);

                    responseBuffer.Write(srItemTemplate, item.Gid, item.Mid, fromOrTo, local.ToShortDateString(), local.ToShortTimeString(), subject, isOutgoing ? "sent" : "recv");
                }
                responseBuffer.Write("</div>");
                responseBuffer.WriteResponse(200, "text/html");
            }
            else
            {
                // A start past the end gives a bare "&nbsp;" fragment. Only start 0 with no rows
                // shows the information message, which is the empty-folder text for
                // folder-contents queries and the no-results text otherwise.
                if (start != 0)
                {
                    context.WriteResponse(200, "text/html", "&nbsp;");
                }
                else
                {
                    string message = messageSearchCriteria.IsFolderContentsQuery ? SR.SearchResultFolderEmpty : SR.SearchResultNoResults;
                    string template1 = GetTemplate("SearchResultMessage.html");
                    SetTemplateValue(ref template1, "type", "information");
                    SetTemplateValue(ref template1, "message", JsonHelper.ConvertPlainTextToHtml(message));
                    context.WriteResponse(200, "text/html", template1);
                }
            }
        }
        catch (Exception ex)
        {
            // Errors return status 200 with type "error", so the page shows the formatted
            // exception text inside the list area.
            string template = GetTemplate("SearchResultMessage.html");
            SetTemplateValue(ref template, "type", "error");
            SetTemplateValue(ref template, "message", JsonHelper.ConvertPlainTextToHtml(ExceptionFormatter.Format(ex)));
            context.WriteResponse(200, "text/html", template);
        }
    }

    /// <summary>
    /// Extends the life of a server-side result set. Success answers 204 with an empty body, a
    /// missing srid answers 400, and a malformed one is rejected by GuidValidator.
    /// </summary>
    private void InternalProcessKeepAliveRequest(RequestContext context)
    {
        string sid = StringHelper.Normalize(context.RequestQueryString["srid"]);
        if (sid != null)
        {
            GuidValidator.Guid(sid, "srid");
            Service.MessageSearchAsyncResultKeepAlive(sid);
            context.WriteResponse(204, "text/plain", "");
        }
        else
        {
            context.WriteResponse(400, "text/plain", "Search ID missing");
        }
    }
}
