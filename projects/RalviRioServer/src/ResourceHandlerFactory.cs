/*
 * Holds REST resource paths as composite format strings and builds request objects and handlers
 * for them. RequestFromLiteHttpContext copies one context's request data into an HttpRequestInfo,
 * and GetHandler maps a resource name to a new handler that shares the given service client and
 * session.
 */
using System;

/// <summary>
/// REST resource URL templates.
/// </summary>
internal static class UrlTemplates {
    public static readonly string Archives = "/archives/{0}";

    public static readonly string AuthBasic = "/auth/basic";

    public static readonly string AuthNegotiate = "/auth/negotiate";

    public static readonly string Folder = "/folders/{0}";

    public static readonly string Folders = "/folders";

    public static readonly string FolderTree = "/foldertrees/{0}";

    /// <summary>
    /// Takes two values: formatting with "a" and "b" gives "/messages/a/b".
    /// </summary>
    public static readonly string Message = "/messages/{0}/{1}";

    public static readonly string MessageList = "/messagelists/{0}";

    public static readonly string Search = "/searches/{0}";

    public static readonly string SearchFolder = "/searchfolders/{0}/{1}";

    public static readonly string SearchFolders = "/searchfolders/{0}";

    public static readonly string SearchResult = "/searchresults/{0}";

    public static readonly string SearchResultItem = "/searchresults/{0}/{1}/{2}";

    public static readonly string SearchStart = "/searches";

    public static readonly string User = "/users/{0}";
}

/// <summary>
/// Builds REST requests and creates their handlers.
/// </summary>
internal static class RequestBuilder {
    /// <summary>
    /// Converts an HttpRequestContext instance to an HttpRequestInfo instance.
    /// </summary>
    /// <param name="context">
    /// The context.
    /// </param>
    /// <param name="restResourceUri">
    /// The REST resource identifier.
    /// </param>
    /// <returns>
    /// The request.
    /// </returns>
    public static HttpRequestInfo RequestFromLiteHttpContext(HttpRequestContext context, string restResourceUri) {
        // The machine-name and user-agent headers come from the client, and both pass through
        // StringNormalizer.Normalize. UserAgent falls back to the request's own user agent when
        // the normalized header is null. Setting RestResourceIdentifier also splits it on '/' into
        // ResourcePath, and disposing the returned request disposes PostData.
        return new HttpRequestInfo() {
            HttpMethod = context.RequestHttpMethod,
            RestResourceIdentifier = restResourceUri,
            Headers = context.RequestHeaders,
            QueryParameters = context.RequestQueryString,
            PostData = context.GetRequestPostData(),
            BasicUserName = context.RequestBasicUserName,
            BasicPassword = context.RequestBasicPassword,
            RemoteEndPoint = context.RemoteEndPoint,
            RemoteIdentitySid = context.RemoteIdentitySid,
            ClientHostname = StringNormalizer.Normalize(context.RequestHeaders["X-RalviRio-Machine-Name"]),
            UserAgent = StringNormalizer.Normalize(context.RequestHeaders["X-RalviRio-User-Agent"]) ?? context.RequestUserAgent,
        };
    }

    /// <summary>
    /// Matches name exactly and case-sensitively, and a null or unknown name returns null, so
    /// callers must check the result. The base constructor throws HttpStatusException 403 when
    /// AuthorizationRequired is true and service is null.
    /// </summary>
    public static RequestHandlerBase GetHandler(string name, ServiceClient2 serviceClient, SessionContext service) {
        switch (name) {
            case "messages":
                return new MessageResourceHandler(serviceClient, service);

            case "searches":
                return new SearchRequestHandler(serviceClient, service);

            case "searchresults":
                return new SearchResultHandler(serviceClient, service);

            case "derefer":
                return new RedirectRequestHandler(serviceClient, service);
        }

        return null;
    }
}
