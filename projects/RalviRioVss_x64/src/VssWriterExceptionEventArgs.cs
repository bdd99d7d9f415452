/*
 * Pairs an exception with an event name, as the payload of IVssWriter.ExceptionOccurred.
 */
using System;

namespace RalviRio.Vss
{
	public class VssWriterExceptionEventArgs : EventArgs
	{
		public VssWriterExceptionEventArgs(string eventName, Exception exception)
		{
			Exception = exception;
			EventName = eventName;
		}

		public Exception Exception { get; set; }

		public string EventName { get; set; }
	}
}
