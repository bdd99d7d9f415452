/*
 * Adapts an HttpWebRequest to IHttpRequestInfo by exposing its method, URI and a copy of its
 * headers, and performs the request by wrapping the received HttpWebResponse in
 * HttpResponseWrapper. Header values are copied once, on first read, with the Authorization value
 * masked.
 */
using System;
using System.Collections.Generic;
using System.Net;

internal sealed class HttpRequestWrapper : IHttpRequestInfo
{
    #region members/fields declarations

    private readonly HttpWebRequest request;

    #endregion

    #region members/fields

    /// <summary>
    /// Stays null until Headers is first read, then holds the masked copy for every later read.
    /// </summary>
    private Dictionary<string, string> headers;

    #endregion


    #region constructors

    public HttpRequestWrapper(HttpWebRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        this.request = request;
    }

    #endregion


    #region IHttpRequestInfo: members

    public IReadOnlyDictionary<string, string> Headers
    {
        get
        {
            // Because the copy is cached, headers set on the request after the first read are not
            // reflected.
            if (this.headers == null)
            {
                this.headers = new Dictionary<string, string>();
                foreach (string name in this.request.Headers.AllKeys)
                {
                    if (String.Equals(name, HttpRequestHeader.Authorization.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.headers[name] = "[REDACTED]";
                        continue;
                    }

                    this.headers[name] = this.request.Headers[name];
                }
            }
            return this.headers;
        }
    }

    public string Method
    {
        get
        {
            return this.request.Method;
        }
    }

    public string RequestUri
    {
        get
        {
            return this.request.RequestUri.ToString();
        }
    }

    #endregion

    #region methods

    public IHttpResponse GetResponse()
    {
        try
        {
            return new HttpResponseWrapper((HttpWebResponse)this.request.GetResponse());
        }
        catch (WebException ex)
        {
            // HttpWebRequest raises WebException both for failed connections and for error status
            // codes, and both become HttpResponseException with the original kept as the inner
            // exception.
            throw new HttpResponseException(ex.Message, ex);
        }
    }

    #endregion
}
