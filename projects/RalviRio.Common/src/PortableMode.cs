// (moved here from projects/RalviRio/src/BriteTecJournal.cs: server and client read it; 001 and 002's connectors call it AppEnvironment)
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
