using System;
using System.Diagnostics;

/// <summary>
/// Writes to the Windows event log under the product's event source; where there is no event log, the entry goes to the log file.
/// </summary>
public static class EventLogWriter
{
	private const string SourceName = "RalviRio";

	public static string GetSourceName(string name)
	{
		return string.IsNullOrEmpty(name) ? SourceName : SourceName + " " + name;
	}

	public static void Error(string message)
	{
		WriteEntry(EventLogEntryType.Error, message);
	}

	public static void Warning(string message)
	{
		WriteEntry(EventLogEntryType.Warning, message);
	}

	public static void WriteEntry(EventLogEntryType type, string message)
	{
		WriteEntry(SourceName, message, type, 0);
	}

	public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID)
	{
		try
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				throw new PlatformNotSupportedException();
			if (!EventLog.SourceExists(source))
				EventLog.CreateEventSource(source, "Application");
			EventLog.WriteEntry(source, message, type, eventID);
		}
		catch (Exception)
		{
			string text = source + ": " + message;
			if (type == EventLogEntryType.Error || type == EventLogEntryType.FailureAudit)
				Logger.Error(text);
			else if (type == EventLogEntryType.Warning)
				Logger.Warn(text);
			else
				Logger.Info(text);
		}
	}
}
