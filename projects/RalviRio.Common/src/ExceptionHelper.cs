using System;
using System.Text;

/// <summary>
/// The client's name of ExceptionFormatter (analyzers registered here and there are the same).
/// </summary>
public static class ExceptionHelper
{
	public delegate bool AnalyzerDelegate(Exception ex, ref string text, ref bool critical);

	public static void Register(AnalyzerDelegate analyzer)
	{
		ExceptionFormatter.Register(new ExceptionFormatter.ExceptionHandler2(analyzer));
	}

	public static string Format(Exception ex)
	{
		return ExceptionFormatter.Format(ex);
	}

	public static string GetMessage(Exception ex)
	{
		return ExceptionFormatter.Format(ex);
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
		ExceptionFormatter.Analyze(ex, out message, out isExpected);
	}

	public static void PreserveStackTraceBeforeRethrow(Exception ex)
	{
		ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
	}

	/// <summary>
	/// Writes the exception with its details to the log.
	/// </summary>
	public static void Report(Exception ex)
	{
		Logger.Exception(ex);
	}
}
