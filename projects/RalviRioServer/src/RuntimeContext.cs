/// <summary>
/// How the server's code runs: __UnitTestContext is set by tests that build the archive without the service around it,
/// so that background work the service does (the instance lease heartbeat) stays off.
/// </summary>
internal static class RuntimeContext
{
	public static bool __UnitTestContext;
}
