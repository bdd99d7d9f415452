/// <summary>
/// The server's own endpoints as the REST API sees them: its HTTPS endpoint and its FastRPC endpoint, from the
/// server's configuration (no host configured: localhost).
/// </summary>
internal sealed class ServerEndpointSettings : IEndpointSettings
{
	public string HttpsEndpointHost => ServerConfiguration.Instance.EndpointHttps.Host ?? "localhost";

	public int HttpsEndpointPort => ServerConfiguration.Instance.EndpointHttps.GetEffectivePort();

	public string FastRpcEndpointHost => ServerConfiguration.Instance.EndpointFastRpc.Host ?? "localhost";

	public int FastRpcEndpointPort => ServerConfiguration.Instance.EndpointFastRpc.GetEffectivePort();
}
