using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

/// <summary>
/// Turns exceptions into the messages shown to users and the details written to logs.
/// </summary>
public static class ExceptionFormatter
{
	/// <summary>
	/// Recognizes an exception of one kind and gives its message; possiblyBug tells whether it may be a fault of the program.
	/// </summary>
	public delegate bool ExceptionHandler2(Exception ex, ref string text, ref bool possiblyBug);

	private static readonly List<ExceptionHandler2> _handlers = new List<ExceptionHandler2>();

	public static void Register(ExceptionHandler2 handler)
	{
		lock (_handlers)
		{
			if (!_handlers.Contains(handler))
				_handlers.Add(handler);
		}
	}

	/// <summary>
	/// The message of the exception as shown to users, and whether the exception is an expected one (not a fault of the program).
	/// </summary>
	public static void Analyze(Exception ex, out string message, out bool isExpected)
	{
		ExceptionHandler2[] handlers;
		lock (_handlers)
			handlers = _handlers.ToArray();
		for (Exception e = ex; e != null; e = e.InnerException)
		{
			foreach (var handler in handlers)
			{
				string text = null;
				bool possiblyBug = false;
				if (handler(e, ref text, ref possiblyBug))
				{
					message = text;
					isExpected = !possiblyBug;
					return;
				}
			}
		}
		Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
		message = inner?.Message ?? string.Empty;
		isExpected = inner is OperationCanceledException || inner is UnauthorizedAccessException || inner is System.IO.IOException
			|| inner is System.Net.WebException || inner is TimeoutException;
	}

	public static string Format(Exception ex)
	{
		if (ex == null)
			return string.Empty;
		string message;
		bool isExpected;
		Analyze(ex, out message, out isExpected);
		return message;
	}

	/// <summary>
	/// Type, message and stack trace of the exception and its inner exceptions.
	/// </summary>
	public static string FormatExceptionInfo(Exception ex)
	{
		var sb = new StringBuilder();
		AppendExceptionInfo(sb, ex, 0);
		return sb.ToString();
	}

	/// <summary>
	/// Like FormatExceptionInfo, but never throws; level is the depth the details are indented at.
	/// </summary>
	public static string SafeFormatExceptionInfo(Exception ex, int level)
	{
		try
		{
			var sb = new StringBuilder();
			AppendExceptionInfo(sb, ex, level);
			return sb.ToString();
		}
		catch (Exception e)
		{
			return ex?.GetType().FullName + " (details not available: " + e.Message + ")";
		}
	}

	private static void AppendExceptionInfo(StringBuilder sb, Exception ex, int level)
	{
		for (; ex != null; ex = ex.InnerException, level++)
		{
			string indent = new string(' ', level * 2);
			if (sb.Length > 0)
				sb.AppendLine().Append(indent).Append("---> ");
			else
				sb.Append(indent);
			sb.Append(ex.GetType().FullName).Append(": ").Append(ex.Message);
			if (ex.StackTrace != null)
				sb.AppendLine().Append(indent).Append(ex.StackTrace.Replace(Environment.NewLine, Environment.NewLine + indent));
		}
	}

	public static bool IsTimeoutException(Exception ex)
	{
		for (Exception e = ex; e != null; e = e.InnerException)
		{
			if (e is TimeoutException)
				return true;
			if (e is System.Net.WebException we && we.Status == System.Net.WebExceptionStatus.Timeout)
				return true;
			if (e is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.TimedOut)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Keeps the exception's stack trace when it is thrown again with "throw ex".
	/// </summary>
	public static void PreserveStackTraceBeforeRethrow(Exception ex)
	{
		if (ex == null)
			return;
		MethodInfo preserve = typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic);
		if (preserve != null)
			preserve.Invoke(ex, null);
	}

	/// <summary>
	/// The client's form of an exception handler (same as ExceptionHandler2).
	/// </summary>
	public delegate bool AnalyzerDelegate(Exception ex, ref string text, ref bool critical);

	public static void Register(AnalyzerDelegate analyzer)
	{
		Register(new ExceptionHandler2(analyzer));
	}

	public static string GetMessage(Exception ex)
	{
		return Format(ex);
	}

	/// <summary>
	/// The messages of the exception and all its inner exceptions.
	/// </summary>
	public static string GetFullMessage(Exception ex)
	{
		var sb = new StringBuilder();
		for (Exception e = ex; e != null; e = e.InnerException)
		{
			if (sb.Length > 0)
				sb.Append(" ---> ");
			sb.Append(e.Message);
		}
		return sb.ToString();
	}

	public static void GetExceptionInformation(Exception ex, out string message, out bool isExpected)
	{
		Analyze(ex, out message, out isExpected);
	}

	/// <summary>
	/// Writes the exception with its details to the log.
	/// </summary>
	public static void Report(Exception ex)
	{
		Logger.Exception(ex);
	}
}
