using System;

namespace RalviRio.Common.DebugLogOutputs
{
   /// <summary>
   /// Base class of debug output redirection types.
   /// </summary>
   public abstract class DebugLogOutput
   {
      /// <summary>
      /// Writes the data in a debug log.
      /// </summary>
      /// <param name="timestamp">Date/Time of invocation</param>
      /// <param name="threadId">ID of thread invoking this method</param>
      /// <param name="sender">Sender description</param>
      /// <param name="message">Log entry</param>
      public virtual void Write(DateTime timestamp, int threadId, string sender, string message)
      {
         var s = timestamp.ToString("s", System.Globalization.CultureInfo.InvariantCulture) + " [" + threadId.ToString(System.Globalization.CultureInfo.InvariantCulture) + "] " + sender + ": " + message;
         WriteLine(s);
      }

      /// <summary>
      /// Writes the given line in a debug log.
      /// </summary>
      /// <param name="message">Text written to the debug log.</param>
      public virtual void WriteLine(string message)
      {
      }
   }
}
