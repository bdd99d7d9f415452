/// <summary>
/// Registers the client commands first, then calls RalviRio.Client.ThisAssembly.Initialize.
/// </summary>
internal static class ClientStartup
{
    public static void Initialize()
    {
        ClientCommands.Register();
        RalviRio.Client.ThisAssembly.Initialize();
    }
}
