/*
 * Adapts an HttpWebResponse to IHttpResponse. Status code, description and headers are copied in
 * the constructor, so they stay readable after Dispose. The body can be copied out by
 * FillResponseStream only until Dispose releases the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

internal sealed class HttpResponseWrapper : IHttpResponse, IDisposable
{
    #region members/fields declarations

    /// <summary>
    /// Not readonly, so Dispose can pass it by ref to DisposeHelper.DisposeAndNull.
    /// FillResponseStream treats null as disposed.
    /// </summary>
    private HttpWebResponse response;

    #endregion

    #region members/fields

    private readonly HttpStatusCode statusCode;

    private readonly string statusDescription;

    private readonly Dictionary<string, string> headers;

    #endregion

    #region constructors

    public HttpResponseWrapper(HttpWebResponse response)
    {
        if (response == null)
        {
            throw new ArgumentNullException(nameof(response));
        }

        this.response = response;
        this.statusCode = response.StatusCode;
        this.statusDescription = response.StatusDescription;
        this.headers = new Dictionary<string, string>();
        // Each name in AllKeys appears once, and the indexer returns repeated headers of that name
        // as one comma-separated value.
        foreach (string key in response.Headers.AllKeys)
        {
            this.Headers[key] = response.Headers[key];
        }
    }

    #endregion


    #region IDisposable members

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        DisposeHelper.DisposeAndNull(ref this.response);
    }

    #endregion


    #region IHttpResponse members

    public HttpStatusCode StatusCode
    {
        get
        {
            return this.statusCode;
        }
    }

    public string StatusDescription
    {
        get
        {
            return this.statusDescription;
        }
    }

    /// <summary>
    /// Returns the live dictionary, so callers can change the headers this wrapper reports.
    /// </summary>
    public Dictionary<string, string> Headers
    {
        get
        {
            return this.headers;
        }
    }

    #endregion


    #region methods
    
    /// <summary>
    /// The checks run in order: disposed, then null stream, then unwritable stream. A disposed
    /// wrapper therefore throws ObjectDisposedException even when stream is null.
    /// </summary>
    public void FillResponseStream(Stream stream)
    {
        if (this.response == null)
        {
            throw new ObjectDisposedException("HttpWebResponse already disposed.");
        }
        if (stream == null)
        {
            throw new ArgumentNullException(nameof(stream));
        }
        if (stream.CanWrite == false)
        {
            throw new ArgumentException("Stream must be writable.", nameof(stream));
        }

        Stream responseStream = this.response.GetResponseStream();
        // An empty body has nothing to copy, so the target stream is left untouched.
        if (responseStream == Stream.Null)
        {
            return;
        }

        StreamCopier.CopyToEnd(responseStream, stream);
    }
    #endregion
}
