/// <summary>
/// Two OAuth application kinds: a service account or an installed app.
/// </summary>
internal enum OAuthAppType
{
    OAuthServiceAccount = 0,
    OAuthInstalledApp = 1
}
