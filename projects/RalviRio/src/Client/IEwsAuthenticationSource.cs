/// <summary>
/// A profile that gives the authentication for Exchange Web Services.
/// </summary>
internal interface IEwsAuthenticationSource
{
}
