/// <summary>
/// Builds authenticated Graph requests from a URI, a method, an Accept header and any number of
/// extra name/value header tuples.
/// </summary>
internal interface IGraphAuthentication
{
    IGraphRequest GetAuthenticatedGraphRequest(string requestUri, string method, string acceptHeader, params (string name, string value)[] additionalheaders);
    string AuthorityBaseUrl { get; }
    string GraphApiBaseUrl { get; }
    string GraphApiScope { get; }
    int Timeout { get; }
}
