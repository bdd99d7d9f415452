/*
 * One listening end point of the server (ServerConfiguration): whether it is enabled, the host
 * address it binds to (none: all addresses) and its port (none: the end point's default port).
 */
using System.Net;
using Newtonsoft.Json;

[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
public sealed class EndpointConfiguration
{
    private readonly int _defaultPort;

    public EndpointConfiguration(bool enabled, int defaultPort)
    {
        Enabled = enabled;
        _defaultPort = defaultPort;
    }

    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("host")]
    public string Host { get; set; }

    [JsonProperty("port")]
    public int? Port { get; set; }

    public int GetEffectivePort()
    {
        return Port ?? _defaultPort;
    }

    public IPAddress GetHostAsIPAddress()
    {
        if (Host == null || Host == "*")
        {
            return IPAddress.Any;
        }

        IPAddress address;
        if (IPAddress.TryParse(Host, out address))
        {
            return address;
        }

        return Dns.GetHostAddresses(Host)[0];
    }
}
