/*
 * The web client's build information, read from its assets/app.info.json (VirtualFileSystem.GetWebClientVersion).
 */
internal sealed class WebClientInfo
{
    public string Version { get; set; }
}
