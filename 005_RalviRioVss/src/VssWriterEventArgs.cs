using System;

namespace RalviRio.Vss
{
	public class VssWriterEventArgs : EventArgs
	{
		public VssWriterEventArgs()
		{
			Fatal = false;
			Failure = VssWriterFailure.None;
		}

		public VssWriterFailure Failure { get; set; }

		public bool Fatal { get; set; }
	}
}
