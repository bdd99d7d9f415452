/// <summary>
/// Whether the program runs portable (RalviRio Home from a removable drive, its data beside the program); the client
/// calls it PortableMode. The server never does.
/// </summary>
internal static class AppEnvironment
{
	public static bool IsPortable;
}
