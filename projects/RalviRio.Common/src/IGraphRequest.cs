/*
 * A request's headers, method and URI, and a call that gets its response.
 */
using System.Collections.Generic;

internal interface IGraphRequest
{
    IReadOnlyDictionary<string, string> Headers { get; }
    string Method { get; }
    string RequestUri { get; }
    IGraphResponse GetResponse();
}
