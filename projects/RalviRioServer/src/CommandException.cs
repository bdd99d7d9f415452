using System;
using System.Net.Sockets;

/// <summary>
/// IMAP exception.
/// </summary>
internal sealed class CommandException : Exception
{
	/// <summary>
	/// Severity.
	/// </summary>
	public LogSeverity Severity { get; private set; }

	/// <summary>
	/// Initiailzes a new instance of CommandException.
	/// </summary>
	/// <param name="severity">Severity.</param>
	/// <param name="message">Message.</param>
	public CommandException(LogSeverity severity, string message) : base(message)
	{
		this.Severity = severity;
	}

	/// <summary>
	/// Initiailzes a new instance of CommandException.
	/// </summary>
	/// <param name="severity">Severity.</param>
	/// <param name="format">Format.</param>
	/// <param name="args">Arguments.</param>
	public CommandException(LogSeverity severity, string format, params object[] args)  : this(severity, string.Format(format, args))
	{
		this.Severity = severity;
	}
}
