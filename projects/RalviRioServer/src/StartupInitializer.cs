/// <summary>
/// Startup hook whose Initialize method has an empty body and does nothing.
/// </summary>
internal static class StartupInitializer
{
    public static void Initialize()
    {
    }
}
