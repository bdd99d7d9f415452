using System;
using System.Net;

/// <summary>
/// Selects authentication schemes and request handlers for requests.
/// </summary>
internal sealed class RestHandlerFactory : IRequestHandlerSelector {
    private ServiceClient2 _serviceClient;

    public RestHandlerFactory(ServiceClient2 serviceClient) {
        if (serviceClient == null) {
            throw new ArgumentNullException("serviceClient");
        }

        _serviceClient = serviceClient;
    }

    /// <summary>
    /// Selects the appropriate authentication scheme for the request.
    /// </summary>
    /// <param name="fpath">
    /// The requested resource path.
    /// </param>
    /// <returns>
    /// The authentication schemes that should be allowed for the request.
    /// </returns>
    public AuthenticationSchemes SelectAuthenticationScheme(string[] fpath) {
        if (fpath.Length > 0) {
            if (fpath[0] == "b") {
                // HTTP Basic Authentication
                return AuthenticationSchemes.Basic;
            }

            if (fpath[0] == "n") {
                // NTLM and Kerberos authentication
                return AuthenticationSchemes.Negotiate;
            }

            if (fpath[0] == "rest" && fpath.Length >= 3) {
                if (fpath[2] == "basic") {
                    return AuthenticationSchemes.Basic;
                }
                else if (fpath[2] == "negotiate") {
                    return AuthenticationSchemes.Negotiate;
                }
            }
        }

        // the default includes anonymous
        return AuthenticationSchemes.Negotiate | AuthenticationSchemes.Basic | AuthenticationSchemes.Anonymous;
    }

    /// <summary>
    /// Gets the request handler for the specified resource path.
    /// </summary>
    /// <param name="fpath">
    /// The requested resource path.
    /// </param>
    /// <param name="vpath">
    /// The remaining resource path that selects the handler.
    /// </param>
    /// <returns>
    /// The handler for the specified request.
    /// </returns>
    public IHttpRequestProcessor GetHandler(string[] fpath, string[] vpath) {
        if (!_serviceClient.LicenseIsValid) {
            return new LicenseExpiredHandler(_serviceClient);
        }

        string action;

        if (vpath.Length == 0) {
            action = null;
        } else {
            action = vpath[0];
        }

        return ResourceHandlerFactory.GetHandler(action, _serviceClient);
    }
}
