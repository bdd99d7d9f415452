using System.Diagnostics;

/// <summary>
/// The server's own log of what it did for the administrator (the Windows event log, as EventLogWriter writes it):
/// informations and errors, each a composite format with its arguments.
/// </summary>
internal static class ServerLog
{
	public static void Info(string format, params object[] args)
	{
		EventLogWriter.WriteEntry(EventLogEntryType.Information, string.Format(format, args));
	}

	public static void Error(string format, params object[] args)
	{
		EventLogWriter.WriteEntry(EventLogEntryType.Error, string.Format(format, args));
	}
}
