using System.Net;

/// <summary>
/// The remote end of an IMAP client connection, which StoreSession passes with every service call.
/// </summary>
internal sealed class ConnectionInfo
{
    public IPEndPoint RemoteEndPoint { get; set; }
}
