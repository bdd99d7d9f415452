/*
 * Hands every request, whatever its path, a new ApiHttpHandler that shares the one ServiceClient2
 * given at construction, and asks for Basic authentication on all paths.
 */
using System.Net;

internal sealed class ApiHandlerFactory : IRequestHandlerSelector
{
	private readonly ServiceClient2 _serviceClient;

	public ApiHandlerFactory(ServiceClient2 serviceClient)
	{
		if (serviceClient == null)
			throw new System.ArgumentNullException(nameof(serviceClient));

		_serviceClient = serviceClient;
	}

	IHttpRequestProcessor IRequestHandlerSelector.GetHandler(string[] fpath, string[] vpath)
	{
		return new ApiHttpHandler(_serviceClient);
	}

	System.Net.AuthenticationSchemes IRequestHandlerSelector.SelectAuthenticationScheme(string[] fpath)
	{
		return AuthenticationSchemes.Basic;
	}
}
