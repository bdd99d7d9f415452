/*
 * Implements ILogWriter by passing each call, with unchanged arguments, to the matching method of
 * the static Logger, so classes such as the client manager log through an injected interface.
 * Because the members are explicit interface implementations, they can be called only through an
 * ILogWriter reference.
 */
using System;

// ----------------------------------------------------------------------------------------------------
#region [Class: LogManagerForwarder]

// ncrunch: no coverage start
internal sealed class LogManagerForwarder : ILogWriter
{
	#region [Interface Implementation: ILogWriter]

	void ILogWriter.Error(string message)
	{
		Logger.Error(message);
	}

	void ILogWriter.Exception(string message, Exception exception)
	{
		Logger.Exception(message, exception);
	}

	void ILogWriter.Exception(Exception exception)
	{
		Logger.Exception(exception);
	}

	void ILogWriter.ExceptionInContext(string className, Exception exception, string methodName, int lineNumber)
	{
		Logger.ExceptionInContext(className, exception, methodName, lineNumber);
	}

	void ILogWriter.ExceptionInContext(string className, string additionalContext, Exception exception, string methodName, int lineNumber)
	{
		Logger.ExceptionInContext(className, additionalContext, exception, methodName, lineNumber);
	}

	void ILogWriter.Info(string message)
	{
		Logger.Info(message);
	}

	void ILogWriter.Warn(string message)
	{
		Logger.Warn(message);
	}

	#endregion
}

#endregion
