/// <summary>
/// A profile that connects to a server outside.
/// </summary>
internal interface IOutboundConnectionInfo
{
}
