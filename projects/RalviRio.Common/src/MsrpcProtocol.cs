// The RPC wire's commands, status bytes and operation codes, which the client's connection and the server's listeners
// (TcpServer, RpcOverHttpHandler) share.
enum MsrpcCommand : byte
{
	Login = 0,
	Invoke = 1,
	AuthenticationSessionCreate = 2,
	AuthenticationSessionRequestState = 3,
	UnlockSessionWithMfaCode = 4,
}

enum MsrpcStatus : byte
{
	OK = 0,
	ErrorSessionNotFound = 1,
	ErrorVersionIncompatible = 2,
}

static class MsrpcOpCodes
{
	public const byte Close = 0;
	public const byte Authenticate = 1;
	public const byte FastRpcLogin = 3;
	public const byte FastRpc = 4;
	public const byte ClientLauncherConnect = 5;
	public const byte ClientLauncherDownload = 6;
	public const byte AuthenticationSessionCreate = 7;
	public const byte AuthenticationSessionRequestState = 8;
	public const byte UnlockSessionWithMfaCode = 9;
}
