using System.Net;

/// <summary>
/// Sets the runtime up for the client's connections.
/// </summary>
internal static class RuntimeInitializer
{
    /// <summary>
    /// Allows TLS 1.2 for the connections to the server and to mail servers.
    /// </summary>
    public static void Initialize()
    {
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
    }
}
