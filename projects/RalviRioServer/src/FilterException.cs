/*
 * Exception type for filter failures, optionally wrapping the underlying cause.
 */
using System;

internal sealed class FilterException : Exception
{
	public FilterException(string message)
		: base(message)
	{
	}

	public FilterException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
