/*
 * Exposes an HTTP status code, its description and headers, and fills a caller-given stream with
 * the body; it is disposable.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;

internal interface IGraphResponse : IDisposable
{
    HttpStatusCode StatusCode { get; }
    string StatusDescription { get; }
    Dictionary<string, string> Headers { get; }
    void FillResponseStream(Stream stream);
}
