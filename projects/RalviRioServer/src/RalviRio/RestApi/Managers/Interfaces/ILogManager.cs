/*
 * Writes errors, warnings, debug lines and exceptions to the log, optionally tagged with the
 * activity that was running.
 */
using System;
using System.Runtime.CompilerServices;

namespace RalviRio.RestApi.Managers.Interfaces
{
  public interface ILogManager
  {
    void LogError(string message);
    void LogWarning(string message);
    void LogDebug(string message);

    void LogException(Exception exception);
    void LogException(string activityText, Exception exception);
    /// <summary>
    /// Caller-info attributes fill methodName and lineNumber from the call site when callers leave
    /// them out, so callers pass only the texts and the exception.
    /// </summary>
    void LogActivityError(string activityText, Exception exception,
      [CallerMemberName] string methodName = "",
      [CallerLineNumber] int lineNumber = -1);
    void LogActivityError(string activityText, string infoText, Exception exception,
      [CallerMemberName] string methodName = "",
      [CallerLineNumber] int lineNumber = -1);
  }
}
