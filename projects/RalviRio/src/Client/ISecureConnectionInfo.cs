/// <summary>
/// A profile whose connection may be secured (TLS).
/// </summary>
internal interface ISecureConnectionInfo
{
}
