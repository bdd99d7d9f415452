// Whether the program runs portable (server and client read it; other versions of the connectors call it AppEnvironment)
static class PortableMode
{
	public static bool IsPortable;
	public static string PortableBaseDirectory;
	public static string PortableDataDirectory;

	/// <summary>
	/// Set by the tests: code paths kept for unit tests (e.g. a custom mail stream source) may run.
	/// </summary>
	public static bool __UnitTestContext;
}
