// The REST resource URL templates of 001_RalviRio/src/ResourceHandlerFactory.cs (that file's factory is not built: the web
// access routes through projects/RalviRioServer/src/Web/ResourceHandlerFactory.cs), as web access's handlers name them.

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
