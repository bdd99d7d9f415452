using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using RalviRio.Core;

/// <summary>
/// The program's log: each entry is a line in the log file of the running program (folder Logs beside the
/// program data, see MSEnv.LogDir), and goes to the current thread's worker log when one is set.
/// Messages take their arguments at the places marked with '$'.
/// </summary>
public static class Logger
{
	private static readonly object _lock = new object();
	[ThreadStatic] private static DebugLogWriter _threadOutput;
	private static volatile bool _liveDebugLogEnabled;

	public static void Info(string message, params object[] args)
	{
		Write("Info", message, args);
	}

	public static void Warn(string message, params object[] args)
	{
		Write("Warning", message, args);
	}

	public static void Error(string message, params object[] args)
	{
		Write("Error", message, args);
	}

	public static void Exception(Exception exception)
	{
		Write("Error", ExceptionFormatter.SafeFormatExceptionInfo(exception, 0), null);
	}

	public static void Exception(string message, Exception exception)
	{
		Write("Error", message + ": " + ExceptionFormatter.SafeFormatExceptionInfo(exception, 0), null);
	}

	public static void ExceptionInContext(string className, Exception exception, string methodName = null, int lineNumber = 0)
	{
		ExceptionInContext(className, null, exception, methodName, lineNumber);
	}

	public static void ExceptionInContext(string className, string additionalContext, Exception exception, string methodName, int lineNumber)
	{
		var context = new StringBuilder(className);
		if (!string.IsNullOrEmpty(methodName))
			context.Append('.').Append(methodName);
		if (lineNumber > 0)
			context.Append(" (line ").Append(lineNumber.ToString(CultureInfo.InvariantCulture)).Append(')');
		if (!string.IsNullOrEmpty(additionalContext))
			context.Append(' ').Append(additionalContext);
		Exception(context.ToString(), exception);
	}

	/// <summary>
	/// The live debug log copies every entry to the trace listeners (a debugger or a trace viewer) as it is written.
	/// </summary>
	public static void SetLiveDebugLogEnabled(bool enabled)
	{
		_liveDebugLogEnabled = enabled;
	}

	public static void SetCurrentThreadOutput(DebugLogWriter output)
	{
		_threadOutput = output;
	}

	public static void RemoveCurrentThreadOutput()
	{
		_threadOutput = null;
	}

	private static string FormatMessage(string message, object[] args)
	{
		if (message == null)
			return string.Empty;
		if (args == null || args.Length == 0)
			return message;
		var sb = new StringBuilder();
		int next = 0;
		foreach (char c in message)
		{
			if (c == '$' && next < args.Length)
			{
				object arg = args[next++];
				sb.Append(arg == null ? "(null)" : Convert.ToString(arg, CultureInfo.InvariantCulture));
			}
			else
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	private static void Write(string level, string message, object[] args)
	{
		try
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
				+ " [" + Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture) + "] "
				+ level + ": " + FormatMessage(message, args).Replace("\r\n", " ").Replace('\n', ' ');
			lock (_lock)
			{
				string dir = MSEnv.LogDir;
				Directory.CreateDirectory(dir);
				File.AppendAllText(Path.Combine(dir, MSEnv.AppName + ".log"), line + Environment.NewLine, Encoding.UTF8);
			}
			_threadOutput?.WriteLine(line);
			if (_liveDebugLogEnabled)
				Trace.WriteLine(line);
		}
		catch
		{
			// Logging must never break the caller.
		}
	}
}
