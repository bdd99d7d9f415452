using System;

/// <summary>
/// Receives the log lines of one worker (see Logger.SetCurrentThreadOutput).
/// </summary>
public abstract class DebugLogWriter : IDisposable
{
	public abstract void WriteLine(string line);

	public virtual void Dispose()
	{
	}
}

/// <summary>
/// A worker's debug log written to a file of its own in the temporary folder.
/// </summary>
public sealed class DebugLogFile : DebugLogWriter
{
	private readonly object _lock = new object();

	public DebugLogFile()
	{
		PhysicalPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RalviRio-DebugLog-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".log");
	}

	public string PhysicalPath { get; }

	public override void WriteLine(string line)
	{
		lock (_lock)
		{
			System.IO.File.AppendAllText(PhysicalPath, line + Environment.NewLine);
		}
	}

	/// <summary>
	/// Ends the log (each line is appended and the file closed again, so nothing stays open).
	/// </summary>
	public void Close()
	{
		Dispose();
	}
}
