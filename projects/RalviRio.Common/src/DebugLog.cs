using Rebex;

/// <summary>
/// The debug log switch: when enabled, workers and connections write their detailed (connection) debug logs.
/// </summary>
public static class DebugLog
{
	private static volatile bool _enabled;

	public static bool Enabled
	{
		get { return _enabled; }
		set { _enabled = value; }
	}

	public static bool GetEnabled()
	{
		return _enabled;
	}

	/// <summary>
	/// Level of the mail library's connection logs: everything while the debug log is enabled, else information and errors.
	/// </summary>
	public static LogLevel DefaultLogLevel
	{
		get { return _enabled ? LogLevel.Debug : LogLevel.Info; }
	}

	/// <summary>
	/// Writes an error with its exception to the program's log.
	/// </summary>
	public static void WriteError(string message, System.Exception ex)
	{
		Logger.Exception(message, ex);
	}
}
