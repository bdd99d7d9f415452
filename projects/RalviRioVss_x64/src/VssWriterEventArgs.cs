/*
 * Base event args through which a handler reports its outcome; new instances start as Success and
 * not fatal.
 */
using System;

namespace RalviRio.Vss
{
	public class VssWriterEventArgs : EventArgs
	{
		public VssWriterEventArgs()
		{
			Fatal = false;
			Failure = VssWriterFailure.Success;
		}

		public VssWriterFailure Failure { get; set; }

		public bool Fatal { get; set; }
	}
}
