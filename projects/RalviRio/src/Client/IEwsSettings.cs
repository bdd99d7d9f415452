/// <summary>
/// A profile that connects through Exchange Web Services.
/// </summary>
internal interface IEwsSettings
{
}
