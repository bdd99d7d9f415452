/// <summary>
/// Sorts OWIN request paths by matching the escaped path against anchored regular expressions built
/// on one instance-name pattern, and writes the 404 replies for an unknown instance, as JSON or as
/// HTML. Each Is…Request method tests a single expression and keeps no state, so they can be called
/// in any order. ExplodeAbsolutePath instead splits an HttpListener request's path into normalized
/// segments.
/// </summary>
internal sealed class RequestRouting
{
	/// <summary>
	/// A lowercase letter followed by 2 to 31 lowercase letters, digits or hyphens, so 3 to 32
	/// characters; matching is case-sensitive, so "/Acme/api" matches nothing.
	/// </summary>
	public static readonly string InstanceExpression = "[a-z][-a-z0-9]{2,31}";

	/// <summary>
	/// "/acme" and "/acme/" match, "/acme/x" does not.
	/// </summary>
	public static readonly string InstanceRootExpression = "^(/" + InstanceExpression + ")(/){0,1}?$";

	/// <summary>
	/// The optional tail must start with a slash: "/acme/api" and "/acme/api/v1" match,
	/// "/acme/apix" does not; the app and oidc expressions work the same way.
	/// </summary>
	public static readonly string RestApiUrlExpression = "^(/" + InstanceExpression + "/api)(/.*)?$";

	public static readonly string WebAppUrlExpression = "^(/" + InstanceExpression + "/app)(/.*)?$";

	public static readonly string OpenIDConnectExpression = "^(/" + InstanceExpression + "/oidc)(/.*)?$";

	/// <summary>
	/// Either "/s/static" or "/s/download" with no instance in front, or an instance followed by
	/// rpc, web or client-launcher, each optionally followed by more path.
	/// </summary>
	public static readonly string LegacyHttpServerUrlExpression = "^(/((s/(static|download))|" + InstanceExpression + "/(rpc|web|client-launcher))(/.*)?)$";

	public static readonly string Http404Html = "<!DOCTYPE HTML><html><head><meta charset=\"utf-8\"/><title>404 - {0}</title><style></style></head><body></body></html>";

	public static bool IsCloudRestApiRequest(global::Microsoft.Owin.IOwinContext context)
	{
		string text = context.Request.Path.ToUriComponent();
		if (global::System.Text.RegularExpressions.Regex.Match(text, RequestRouting.RestApiUrlExpression) is { Success: true })
		{
			return true;
		}
		return false;
	}

	public static bool IsCloudWebAppRequest(global::Microsoft.Owin.IOwinContext context)
	{
		string text = context.Request.Path.ToUriComponent();
		if (global::System.Text.RegularExpressions.Regex.Match(text, RequestRouting.WebAppUrlExpression) is { Success: true })
		{
			return true;
		}
		return false;
	}

	public static bool IsCloudInstanceRootRequest(global::Microsoft.Owin.IOwinContext context)
	{
		string text = context.Request.Path.ToUriComponent();
		if (global::System.Text.RegularExpressions.Regex.Match(text, RequestRouting.InstanceRootExpression) is { Success: true })
		{
			return true;
		}
		return false;
	}

	public static bool IsLegacyHttpServerRequest(global::Microsoft.Owin.IOwinContext context)
	{
		string text = context.Request.Path.ToUriComponent();
		if (global::System.Text.RegularExpressions.Regex.Match(text, RequestRouting.LegacyHttpServerUrlExpression) is { Success: true })
		{
			return true;
		}
		return false;
	}

	public static bool IsOwinIDConnectRequest(global::Microsoft.Owin.IOwinContext context)
	{
		string text = context.Request.Path.ToUriComponent();
		if (global::System.Text.RegularExpressions.Regex.Match(text, RequestRouting.OpenIDConnectExpression) is { Success: true })
		{
			return true;
		}
		return false;
	}

	public static global::System.Threading.Tasks.Task UnknownInstanceResponseJson(global::Microsoft.Owin.IOwinContext context)
	{
		context.Response.StatusCode = 404;
		context.Response.ContentType = "application/json";
		global::System.Web.Http.HttpError httpError = new global::System.Web.Http.HttpError("Unknown instance.");
		httpError.Add(global::JsonConfig.ApiErrorKeys.ApiErrorCodeKey, 2003);
		return context.Response.WriteAsync(global::JsonHelper.ToString(httpError));
	}

	public static global::System.Threading.Tasks.Task UnknownInstanceResponseHtml(global::Microsoft.Owin.IOwinContext context)
	{
		context.Response.StatusCode = 404;
		context.Response.ContentType = "text/html";
		return context.Response.WriteAsync(string.Format(RequestRouting.Http404Html, "Unknown instance."));
	}

	public static string[] ExplodeAbsolutePath(global::System.Net.HttpListenerRequest request)
	{
		global::System.Collections.Generic.List<string> list = new global::System.Collections.Generic.List<string>((request.Url.AbsolutePath ?? string.Empty).Split('/'));
		// Walks backwards so that RemoveAt does not shift entries still to be visited; segments
		// that Normalize turns into null are dropped, and the rest keep their order.
		for (int index = list.Count - 1; index >= 0; index--)
		{
			list[index] = global::StringNormalizer.Normalize(list[index]);
			if (list[index] == null)
			{
				list.RemoveAt(index);
			}
		}
		return list.ToArray();
	}
}
