/*
 * Forwards every ILogManager call unchanged to the static Logger, so classes such as
 * CloudInstanceClientManager can take logging as an injected dependency.
 */
using System;

internal sealed class LogManagerAdapter : ILogManager
{
    void ILogManager.Error(string message)
        => Logger.Error(message);

    void ILogManager.Exception(string message, Exception exception)
        => Logger.Exception(message, exception);

    void ILogManager.Exception(Exception exception)
        => Logger.Exception(exception);

    void ILogManager.ExceptionInContext(string className, Exception exception, string methodName, int lineNumber)
        => Logger.ExceptionInContext(className, exception, methodName, lineNumber);

    void ILogManager.ExceptionInContext(string className, string additionalContext, Exception exception, string methodName, int lineNumber)
        => Logger.ExceptionInContext(className, additionalContext, exception, methodName, lineNumber);

    void ILogManager.Info(string message)
        => Logger.Info(message);

    void ILogManager.Warn(string message)
        => Logger.Warn(message);
}
