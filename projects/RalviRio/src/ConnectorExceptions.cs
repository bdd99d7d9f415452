/*
 * Defines the connector's exception types, all derived from ConnectorException, so one catch can
 * take any of them. HttpResponseException keeps the web status and, when there is one, a wrapped
 * HTTP response. It takes these either from a WebException or from values given directly. The
 * authentication exceptions form their own branch, so a catch on AuthException also takes
 * AuthenticationFailedException.
 */
using System;
using System.Net;
using System.Runtime.ExceptionServices;

internal class ConnectorException : Exception
{
    public ConnectorException(string message) : base(message)
    {
    }

    public ConnectorException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

internal sealed class HttpResponseException : ConnectorException
{
    private readonly IHttpResponse response;
    private readonly WebExceptionStatus status;

    public HttpResponseException(string message, WebException innerException) : base(message, innerException)
    {
        status = innerException.Status;
        // Only an HttpWebResponse is wrapped; any other response type, or no response, leaves
        // Response null.
        response = innerException.Response is HttpWebResponse httpWebResponse ? new HttpResponseWrapper(httpWebResponse) : null;
    }

    /// <summary>
    /// Used when no WebException exists; the status defaults to ProtocolError.
    /// </summary>
    internal HttpResponseException(string message, IHttpResponse response, WebExceptionStatus status = WebExceptionStatus.ProtocolError) : base(message)
    {
        this.response = response;
        this.status = status;
    }

    public IHttpResponse Response => response;

    public WebExceptionStatus Status => status;
}

internal class AuthException : ConnectorException
{
    public AuthException(string message) : base(message) { }
    public AuthException(string message, Exception innerException) : base(message, innerException) { }
}

internal sealed class AuthenticationFailedException : AuthException
{
    public AuthenticationFailedException(string message) : base(message) { }
    public AuthenticationFailedException(string message, Exception innerException) : base(message, innerException) { }
}

internal sealed class WrappedConnectorException : ConnectorException
{
    public WrappedConnectorException(string message, Exception innerException) : base(message, innerException) { }
}

internal sealed class GraphException : ConnectorException
{
    public GraphException(string message) : base(message) { }
}
