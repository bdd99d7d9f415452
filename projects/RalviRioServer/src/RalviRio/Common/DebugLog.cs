using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using RalviRio.Common.DebugLogOutputs;
#nullable disable

namespace RalviRio.Common
{
   /// <summary>
   /// Static debug/trace logging
   /// </summary>
   public static class DebugLog
   {
      /// <summary>
      /// A log output that does the actual outputting
      /// </summary>
      private sealed class NativeLogOutput : DebugLogOutput
      {
         /// <inheritdoc />
         public override void Write(DateTime timestamp, int threadId, string sender, string message)
         {
            var sb = new StringBuilder();
            sb.Append('[');
            sb.Append(threadId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append(']');
            if (sender != "Info")
            {
               sb.Append(' ');
               sb.Append(sender);
               sb.Append(':');
            }
            sb.Append(' ');
            sb.Append(message);
            WriteLine(sb.ToString());
         }

         /// <inheritdoc />
         public override void WriteLine(string message)
         {
            OutputDebugString(message ?? string.Empty);
         }

         #region P/Invoke

         [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
         private static extern void OutputDebugString(string lpOutputString);

         #endregion
      }

      #region Fields

      [ThreadStatic] private static DebugLogOutput _threadLocalOutput;

      #endregion

      #region Control

      private static object _lock = new ReaderWriterLock();
      private static List<DebugLogOutput> _logs = new List<DebugLogOutput>();
      private static volatile bool _isActive = false;

      /// <summary>
      /// Sets if output is written to the debugger/system console.
      /// </summary>
      /// <param name="active"><c>true</c> to activate the output</param>
      public static void UseNativeOutput(bool active)
      {
         lock (_lock)
         {
            if (active)
            {
               if (_logs.FindIndex(l => l is NativeLogOutput) == -1)
               {
                  var output = new NativeLogOutput();
                  BugTracker.TrackSessionAction(output.WriteLine);
                  _logs.Add(output);
                  _isActive = true;
               }
            }
            else
            {
               _logs.RemoveAll(l => l is NativeLogOutput);
            }
         }
      }

      /// <summary>
      /// Adds an output to write debug informations to.
      /// </summary>
      /// <param name="output"><see cref="RalviRio.Common.DebugLogOutputs.DebugLogOutput"/> to add</param>
      public static void AddOutput(DebugLogOutput output)
      {
         lock (_lock)
         {
            _logs.Add(output);
            _isActive = true;
         }
      }

      /// <summary>
      /// Sets an output to write debug informations to.
      /// </summary>
      /// <param name="output"><see cref="RalviRio.Common.DebugLogOutputs.DebugLogOutput"/> to add</param>
      public static void SetThreadOutput(DebugLogOutput output)
      {
         _threadLocalOutput = output;
      }

      /// <summary>
      /// Removes an previously set output from the current thread.
      /// </summary>
      public static void ResetThreadOutput()
      {
         _threadLocalOutput = null;
      }

      #endregion

      #region API

      /// <summary>
      /// Writes to debug log.
      /// </summary>
      /// <param name="sender">sender description</param>
      /// <param name="message">message</param>
      public static void Write(string sender, string message)
      {
         if (!_isActive && _threadLocalOutput == null)
         {
            return;
         }
         Write(sender, message, null);
      }

      /// <summary>
      /// Writes to debug log.
      /// </summary>
      /// <param name="sender">sender description</param>
      /// <param name="message">message, can be a format string</param>
      /// <param name="args">optional formatting parameters</param>
      public static void Write(string sender, string message, object[] args)
      {
         try
         {
            if (!_isActive && _threadLocalOutput == null)
            {
               return;
            }
            if (args != null)
            {
               message = string.Format(message, args);
            }

            // Make sure the message doesn't contain line breaks
            if (message.IndexOfAny(new char[] { '\r', '\n' }) != -1)
            {
               var sb = new StringBuilder();
               var reader = new StringReader(message);
               string line;
               while ((line = reader.ReadLine()) != null)
               {
                  if (sb.Length != 0)
                  {
                     sb.Append("; ");
                  }
                  sb.Append(line);
               }
               message = sb.ToString();
            }

            var timestamp = DateTime.Now;
            var threadId = Thread.CurrentThread.ManagedThreadId;
            lock (_lock)
            {
               foreach (var output in _logs)
               {
                  try
                  {
                     output.Write(timestamp, threadId, sender, message);
                  }
                  catch
                  {
                     // Okay: We don't want logging to break anything / to recurse
                  }
               }
               if (_threadLocalOutput != null)
               {
                  try
                  {
                     _threadLocalOutput.Write(timestamp, threadId, sender, message);
                  }
                  catch
                  {
                     // Okay: We don't want logging to break anything / to recurse
                  }
               }
            }
         }
         catch
         {
            // Okay: We don't want logging to break anything / to recurse
         }
      }

      /// <summary>
      /// Writes debug info.
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      public static void WriteInfo(string message)
      {
         Write("Info", message);
      }

      /// <summary>
      /// Writes debug info.
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      /// <param name="args">optional formatting parameters</param>
      public static void WriteInfo(string message, params object[] args)
      {
         Write("Info", message, args);
      }

      /// <summary>
      /// Writes debug warning.
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      public static void WriteWarning(string message)
      {
         Write("Warning", message);
      }

      /// <summary>
      /// Writes debug warning.
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      /// <param name="args">optional formatting parameters</param>
      public static void WriteWarning(string message, params object[] args)
      {
         Write("Warning", message, args);
      }

      /// <summary>
      /// Writes debug error.
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      public static void WriteError(string message)
      {
         Write("Error", message);
      }

      /// <summary>
      /// Writes debug error.
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      /// <param name="args">optional formatting parameters</param>
      public static void WriteError(string message, params object[] args)
      {
         Write("Error", message, args);
      }

      /// <summary>
      /// Writes debug error.
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      /// <param name="e">exception</param>
      public static void WriteError(string message, Exception e)
      {
         Write("Error", message + "; " + Util.GetExceptionInfo(e));
      }

      /// <summary>
      /// Writes debug error.
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      /// <param name="e">exception</param>
      [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification="Exceptions only used to get original stacktrace")]
      public static void WriteException(string message, Exception e, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "", [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = -1)
      {
         WriteException(message, string.Empty, e, callerMemberName, callerLineNumber);
      }

      public static void WriteException(string message, string s, Exception e, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "", [System.Runtime.CompilerServices.CallerLineNumber] int callerLineNumber = -1)
      {
         WriteError(string.Format("{0} in {1} at line {2}", message, callerMemberName, callerLineNumber) + s, e);
      }

      /// <summary>
      /// Writes debug error.
      /// </summary>
      /// <param name="e">exception</param>
      [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "Exceptions only used to get original stacktrace")]
      public static void WriteError(Exception e)
      {
         Write("Error", Util.GetExceptionInfo(e));
      }

      /// <summary>
      /// Writes the symbol's name and values of parameters passed. Complete method signature must be annotated by:
      /// <code>[Conditional("DEBUG")]</code>
      /// </summary>
      /// <example>
      /// Parameters are passed as an object array. Therfore you may choose to either explicitly create an array that contains
      /// the parameter list or you can omit the creation of the array and simply list the parameters, similar to the way
      /// <see cref="String.Format(string,object[])"/> works.
      /// </example>
      [Conditional("DEBUG")]
      public static void WriteSymbol()
      {
         try
         {
            var method = new StackFrame(1).GetMethod();
            if (method != null)
            {
            }
         }
         catch
         {
            // Okay: We don't want logging to break anything
         }
      }

      /// <summary>
      /// Writes the symbol's name and values of parameters passed. Complete method signature must be annotated by:
      /// <code>[Conditional("DEBUG")]</code>
      /// </summary>
      /// <example>
      /// Parameters are passed as an object array. Therfore you may choose to either explicitly create an array that contains
      /// the parameter list or you can omit the creation of the array and simply list the parameters, similar to the way
      /// <see cref="String.Format(string,object[])"/> works.
      /// </example>
      [Conditional("DEBUG")]
      public static void WriteSymbol(params object[] args)
      {
         try
         {
            var method = new StackFrame(1).GetMethod();
            if (method != null)
            {
               var message = new StringBuilder();
               message.Append("enter " + method.DeclaringType.Name + "." + method.Name + " (");
               if (args != null && args.Length > 0)
               {
                  for (int i = 0; i < args.Length; ++i)
                  {
                     message.Append("{" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "},");
                  }
                  message.Remove(message.Length - 1, 1);
               }
               message.Append(')');
            }
         }
         catch
         {
            // Okay: We don't want logging to break anything
         }
      }

      /// <summary>
      /// Writes debug info. Complete method signature must be annotated by:
      /// <code>[Conditional("DEBUG")]</code>
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      [Conditional("DEBUG")]
      public static void WriteInfoDebug(string message)
      {
         Write("Info", message);
      }

      /// <summary>
      /// Writes debug info. Complete method signature must be annotated by:
      /// <code>[Conditional("DEBUG")]</code>
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      /// <param name="args">optional formatting parameters</param>
      [Conditional("DEBUG")]
      public static void WriteInfoDebug(string message, params object[] args)
      {
         Write("Info", message, args);
      }

      /// <summary>
      /// Writes debug warning. Complete method signature must be annotated by:
      /// <code>[Conditional("DEBUG")]</code>
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      [Conditional("DEBUG")]
      public static void WriteWarningDebug(string message)
      {
         Write("Warning", message);
      }

      /// <summary>
      /// Writes debug warning. Complete method signature must be annotated by:
      /// <code>[Conditional("DEBUG")]</code>
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      /// <param name="args">optional formatting parameters</param>
      [Conditional("DEBUG")]
      public static void WriteWarningDebug(string message, params object[] args)
      {
         Write("Warning", message, args);
      }

      /// <summary>
      /// Writes debug error. Complete method signature must be annotated by:
      /// <code>[Conditional("DEBUG")]</code>
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      [Conditional("DEBUG")]
      public static void WriteErrorDebug(string message)
      {
         Write("Error", message);
      }

      /// <summary>
      /// Writes debug error. Complete method signature must be annotated by:
      /// <code>[Conditional("DEBUG")]</code>
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      /// <param name="args">optional formatting parameters</param>
      [Conditional("DEBUG")]
      public static void WriteErrorDebug(string message, params object[] args)
      {
         Write("Error", message, args);
      }

      /// <summary>
      /// Writes debug error. Complete method signature must be annotated by:
      /// <code>[Conditional("DEBUG")]</code>
      /// </summary>
      /// <param name="message">message, can be a format string</param>
      /// <param name="e">exception</param>
      [Conditional("DEBUG")]
      public static void WriteErrorDebug(string message, Exception e)
      {
         Write("Error", message + "; " + Util.GetExceptionInfo(e));
      }

      /// <summary>
      /// Writes debug error. Complete method signature must be annotated by:
      /// <code>[Conditional("DEBUG")]</code>
      /// </summary>
      /// <param name="e">exception</param>
      [Conditional("DEBUG")]
      public static void WriteErrorDebug(Exception e)
      {
         Write("Error", Util.GetExceptionInfo(e));
      }

      #endregion
   }
}
