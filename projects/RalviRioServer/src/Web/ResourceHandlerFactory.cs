/// <summary>
/// The web access handler for the first segment of the request path (RestHandlerFactory, once the licence is
/// valid); null (404) for an unknown one. The segments are those the handlers name in their comments (/go/, /go2/,
/// /relay-url/, /setup-download, /authentication/session, /search-result/, the add-in's /ui/, the Service Provider
/// Edition's /download/client|outlook-add-in|gpo-templates); the add-in's sign-in
/// (…/authenticate, …/mfaunlock) takes "auth"; "static", "health", "version", "search" and
/// "message" (/message/gid/mid/…) are the plainest names for the static files, the health check, the add-in's version
/// check, the search page and the message page. The pages name /login/ and /main/ (the frames) themselves, and
/// HandlerBase.VirtualRestApiRoot /rest/ (WebRestApiHandler: /rest/{messages|searches|searchresults|derefer}/…, the
/// resource handlers RequestBuilder.GetHandler gives); "settings" and "foldertree" (…/get-subfolders[-virtual]) are the
/// plainest names for the settings page and the folder tree.
/// </summary>
internal static class ResourceHandlerFactory
{
	public static IHttpRequestProcessor GetHandler(string action, ServiceClient2 serviceClient)
	{
		switch (action)
		{
			case null:
			case "":
				return new RootRedirectHandler(serviceClient);
			case "static":
				return new StaticFileHandler(serviceClient);
			case "health":
				return new HealthCheckHandler(serviceClient);
			case "version":
				return new AddinVersionCheckHandler(serviceClient);
			case "authentication":
				return new AuthenticationSessionHandler(serviceClient);
			case "go":
				return new GoPageHandler(serviceClient);
			case "go2":
				return new Go2PageHandler(serviceClient);
			case "relay-url":
				return new OutlookRedirectHandler(serviceClient);
			case "setup-download":
				return new OutlookSetupDownloadHandler(serviceClient);
			case "auth":
				return new AuthenticationHandler(serviceClient);
			case "ui":
				return new OutlookAddinHandler(serviceClient);
			case "download":
				return new ServiceProviderDownloadHandler(serviceClient);
			case "message":
				return new MessageHandler(serviceClient);
			case "search":
				return new SearchPageHandler(serviceClient);
			case "search-result":
				return new SearchResultHandler2(serviceClient);
			case "login":
				return new LoginHandler(serviceClient);
			case "main":
				return new FramesHandler(serviceClient);
			case "settings":
				return new SettingsPageHandler(serviceClient);
			case "foldertree":
				return new FolderTreeHandler(serviceClient);
			case "rest":
				return new WebRestApiHandler(serviceClient);
			default:
				return null;
		}
	}
}
