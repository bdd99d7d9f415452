/*
 * Chooses a request processor and authentication scheme from path segment arrays.
 */
using System.Net;

interface IRequestHandlerSelector
{
	IHttpRequestProcessor GetHandler(string[] fpath, string[] vpath);

	AuthenticationSchemes SelectAuthenticationScheme(string[] fpath);
}
