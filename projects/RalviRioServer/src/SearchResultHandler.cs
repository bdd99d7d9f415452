/*
 * Serves cached asynchronous message search results, addressed by a cache ID in path segment 1.
 * OPTIONS returns an Allow header. GET reads a page of the cached result and streams it as
 * indented JSON with UTC ISO dates. DELETE either frees the whole cached result or removes one
 * message identified by gid and mid in segments 2 and 3. Errors are signalled by throwing
 * HttpStatusException with a status code and message, never by writing a response directly.
 */
using RalviRio.Common.Types;
using RalviRio.Web;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

/// <summary>
/// Outlook addin /search-result API handler
/// </summary>
internal sealed class SearchResultHandler : RequestHandlerBase
{
    #region Public interface

    /// <summary>
    /// Constructor
    /// </summary>
    public SearchResultHandler(ServiceClient2 serviceClient, SessionContext service)
        : base(serviceClient, service)
    { }

    #endregion

    #region IHttpHandler members

    /// <summary>
    /// OPTIONS
    /// </summary>
    protected override ApiResponse ProcessOptionsRequest(HttpRequestInfo request)
    {
        var httpResult = new ApiResponse();

        // A two-segment path advertises OPTIONS alone; every other length advertises OPTIONS, GET
        // and DELETE.
        if (request.ResourcePath.Length == 2)
        {
            httpResult.Headers.Add("Allow", "OPTIONS");
        }
        else
        {
            httpResult.Headers.Add("Allow", "OPTIONS,GET,DELETE");
        }

        return httpResult;
    }

    /// <summary>
    /// GET
    /// </summary>
    protected override ApiResponse ProcessGetRequest(HttpRequestInfo request)
    {
        ValidateRequestPath(request.ResourcePath.Length, 2, 2);

        // Whatever exception the GUID check throws, the caller receives only a 400 with the
        // generic invalid-request text.
        string cacheId = request.ResourcePath[1];

        try
        {
            ArgumentValidator.Guid(cacheId, "cacheID");
        }
        catch (Exception)
        {
            throw new HttpStatusException((int)HttpStatusCode.BadRequest, SR.InvalidRequest);
        }

        // Missing paging parameters stay null and are passed through as null; a present but
        // non-integer value stops the request with 400.
        int? start = GetIntValue(request, "start");
        int? count = GetIntValue(request, "count");
        string sort = request.QueryParameters["sort"];

        var searchResult = Service.MessageSearchAsyncResultGetItems(cacheId, start, count, sort);

        var httpResult = new ApiResponse();
        // leaveOpen is true so that disposing the writer does not close BodyStream, which the
        // returned ApiResponse still has to deliver.
        using (var sw = new StreamWriter(httpResult.BodyStream, Encoding.UTF8, 4096, true))
        using (JsonTextWriter jsonWriter = new JsonTextWriter(sw))
        {
            jsonWriter.Formatting = Formatting.Indented;
            jsonWriter.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
            jsonWriter.DateFormatHandling = DateFormatHandling.IsoDateFormat;

            jsonWriter.WriteStartObject();

            // id_searchResult
            jsonWriter.WritePropertyName("id_searchResult");
            // Resource IDs are URLs built from the templates, so clients get addresses rather than
            // bare numbers.
            jsonWriter.WriteValue(string.Format(UrlTemplates.SearchResult, cacheId));

            // messageCount
            jsonWriter.WritePropertyName("messageCount");
            // messageCount comes from the result object itself and is written independently of how
            // many items the loop below emits.
            jsonWriter.WriteValue(searchResult.MessageCount);

            // messages
            jsonWriter.WritePropertyName("messages");
            jsonWriter.WriteStartArray();
            
            foreach (SearchResultItem message in searchResult)
            {
                jsonWriter.WriteStartObject();

                // id_message
                jsonWriter.WritePropertyName("id_message");
                jsonWriter.WriteValue(string.Format(UrlTemplates.Message, message.Gid, message.Mid));

                // id_resultItem
                jsonWriter.WritePropertyName("id_resultItem");
                jsonWriter.WriteValue(string.Format(UrlTemplates.SearchResultItem, cacheId, message.Gid, message.Mid));

                // gid
                jsonWriter.WritePropertyName("gid");
                jsonWriter.WriteValue(message.Gid);

                // mid
                jsonWriter.WritePropertyName("mid");
                jsonWriter.WriteValue(message.Mid);

                // subject
                jsonWriter.WritePropertyName("subject");
                jsonWriter.WriteValue(message.Subject);

                // fromOrTo
                jsonWriter.WritePropertyName("fromOrTo");
                jsonWriter.WriteValue(message.FromOrTo);

                // datetime
                jsonWriter.WritePropertyName("datetime");
                jsonWriter.WriteValue(message.Date);

                // outgoing
                jsonWriter.WritePropertyName("outgoing");
                jsonWriter.WriteValue(message.Outgoing);

                jsonWriter.WriteEndObject();
            }

            jsonWriter.WriteEndArray();

            jsonWriter.WriteEndObject();

            // Pushes any JSON still buffered in the writers into BodyStream before they are
            // disposed.
            jsonWriter.Flush();
        }

        return httpResult;
    }

    /// <summary>
    /// DELETE
    /// </summary>
    protected override ApiResponse ProcessDeleteRequest(HttpRequestInfo request)
    {
        // Only two shapes are accepted: the cache ID alone, which frees the whole result, or the
        // cache ID plus gid and mid, for example cache ID, 5, 42, which removes one message.
        if (request.ResourcePath.Length != 2 && request.ResourcePath.Length != 4)
        {
            throw new HttpStatusException((int)HttpStatusCode.BadRequest, SR.InvalidRequest);
        }

        string cacheId = request.ResourcePath[1];

        if (request.ResourcePath.Length == 2)
        {
            if (!Service.MessageSearchAsyncResultFree(cacheId))
            {
                throw new HttpStatusException((int)HttpStatusCode.NotFound, SR.CachedSearchResultNotFound);
            }
        }
        else
        {
            int gid;
            long mid;

            // A gid or mid that does not parse is reported as 404 with the same not-found message
            // as a missing cache entry, not as 400.
            if (!int.TryParse(request.ResourcePath[2], out gid))
            {
                throw new HttpStatusException((int)HttpStatusCode.NotFound, SR.CachedSearchResultNotFound);
            }
            if (!long.TryParse(request.ResourcePath[3], out mid))
            {
                throw new HttpStatusException((int)HttpStatusCode.NotFound, SR.CachedSearchResultNotFound);
            }

            // A single-element identifier array removes just the one message; a false result from
            // the service becomes 404.
            if (!Service.MessageSearchAsyncResultRemoveItems(cacheId, new MessageIdentifier[] { new MessageIdentifier(gid, mid) }))
            {
                throw new HttpStatusException((int)HttpStatusCode.NotFound, SR.CachedSearchResultNotFound);
            }
        }
        
        // Success in either branch returns 204 with an empty body.
        return new ApiResponse
        {
            HttpReturnCode = 204
        };
    }

    /// <summary>
    /// Returns null when the parameter is absent. Otherwise it parses the value with
    /// Convert.ToInt32: "20" gives 20, while "abc", an empty string or "3000000000", which
    /// overflows int, all throw and are turned into a 400 that names the parameter.
    /// </summary>
    private int? GetIntValue(HttpRequestInfo request, string paramName)
    {
        int? val = null;

        if (request.QueryParameters[paramName] != null)
        {
            try
            {
                val = Convert.ToInt32(request.QueryParameters[paramName]);
            }
            catch (Exception)
            {
                throw new HttpStatusException((int)HttpStatusCode.BadRequest, SR.InvalidValueFor(paramName));
            }
        }

        return val;
    }

    #endregion
}
