/*
 * Accepts HTTP requests on the given URL prefixes, asks the dispatcher for each request's
 * authentication scheme and handler, and runs that handler. The asynchronous accept is re-armed
 * before each accepted request is processed, so the next request can be received while this one
 * runs. Start must be called once before anything is received. Path segments are split from the
 * URL's absolute path, with empty parts dropped.
 */
using System;
using System.Net;

internal sealed class HttpPrefixListener
{
	private readonly string[] prefixes;
	private System.Net.HttpListener listener;

	private readonly IRequestHandlerSelector dispatch;

	public HttpPrefixListener(string[] prefixes, IRequestHandlerSelector dispatch)
	{
		if (prefixes is null)
			throw new ArgumentNullException(nameof(prefixes));
		if (dispatch is null)
			throw new ArgumentNullException(nameof(dispatch));

		this.prefixes = prefixes;
		this.dispatch = dispatch;
	}

	public void Start()
	{
		listener = new System.Net.HttpListener();
		foreach (var item in prefixes)
			listener.Prefixes.Add(item);
		// The listener calls this for each request, so the authentication scheme is chosen from
		// the URL path.
		listener.AuthenticationSchemeSelectorDelegate = SelectAuthenticationScheme;
		listener.Start();
		listener.BeginGetContext(GetContextCallback, listener);
	}

	static string[] GetFullPath(System.Net.HttpListenerRequest request)
	{
		return request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
	}

	System.Net.AuthenticationSchemes SelectAuthenticationScheme(System.Net.HttpListenerRequest request)
	{
		return dispatch.SelectAuthenticationScheme(GetFullPath(request));
	}

	void GetContextCallback(IAsyncResult ar)
	{
		HttpListenerContext listenerContext = null;
		try
		{
			listenerContext = listener.EndGetContext(ar);
		}
		catch
		{
			;
		}
		try
		{
			// The accept is re-armed before processing and even when EndGetContext failed, so one
			// failed accept doesn't end the loop.
			listener.BeginGetContext(GetContextCallback, listener);

			if (listenerContext != null)
				InternalProcessRequest(listenerContext);
		}
		catch
		{
			;
		}
	}

	private void InternalProcessRequest(HttpListenerContext listenerContext)
	{
		string[] fpath = GetFullPath(listenerContext.Request);
		string[] vpath;
		// vpath is the path without its first two segments, e.g. "/a/v1/x/y" gives ["x", "y"].
		if (fpath.Length > 2)
		{
			vpath = new string[fpath.Length - 2];
			Array.Copy(fpath, 2, vpath, 0, fpath.Length - 2);
		}
		else
		{
			vpath = new string[0];
		}

		var context = new HttpRequestContext(listenerContext, fpath, vpath, false);

		// Set before dispatch; handlers read the request through HttpRequestContext.Current.
		HttpRequestContext.Current = context;

		if ((context.RequestFPath.Length > 0) && (context.RequestFPath[0].Equals("m", StringComparison.InvariantCultureIgnoreCase)))
		{
			context.WriteResponse404NotFound();
			return;
		}

		// A request whose raw URL differs from the parsed path and query, ignoring case, is
		// refused with 400 before any handler runs.
		if (!listenerContext.Request.Url.PathAndQuery.Equals(listenerContext.Request.RawUrl, StringComparison.InvariantCultureIgnoreCase))
		{
			Logger.Info("Unsupported URL in webaccess: '" + listenerContext.Request.RawUrl + "'. Returning HTTP 400");
			context.WriteResponse400InvalidRequest();
			return;
		}

		context.ResponseAddHeader("X-Frame-Options", "SAMEORIGIN");

		IHttpRequestProcessor handler = dispatch.GetHandler(fpath, vpath);
		if (handler is null)
		{
			context.WriteResponse404NotFound();
			return;
		}

		// A handler failure ends in a bare 500; if even that can't be sent, the response is
		// aborted.
		try
		{
			handler.ProcessRequest(context);
		}
		catch (Exception ex)
		{
			Logger.Info("Request handler failed in webaccess: " + ex.Message + ". Returning HTTP 500");
			try
			{
				listenerContext.Response.StatusCode = 500;
				listenerContext.Response.Close();
			}
			catch
			{
				listenerContext.Response.Abort();
			}
		}
	}
}
