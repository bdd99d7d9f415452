/*
 * The markers of an RPC over HTTPS response (RpcOverHttpHandler): while the call still runs, the
 * first marker is sent every minute to keep the connection open; the second marker, followed by a
 * status byte (0 succeeded, 1 failed) and the response, ends the wait.
 */
using System.Text;

internal static class RpcResponseConstants
{
	public static readonly byte[] ResponseIntroSignature1 = Encoding.ASCII.GetBytes("RalviRioRpcOverHttpWait1");

	public static readonly byte[] ResponseIntroSignature2 = Encoding.ASCII.GetBytes("RalviRioRpcOverHttpData1");
}
