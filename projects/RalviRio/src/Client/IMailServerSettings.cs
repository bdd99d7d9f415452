/// <summary>
/// A profile with the settings of a mail server.
/// </summary>
internal interface IMailServerSettings
{
}
