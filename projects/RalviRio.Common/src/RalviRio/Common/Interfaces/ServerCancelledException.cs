using System;

namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// The running work was aborted (cancelled); workers let it pass where they report other errors and go on.
	/// </summary>
	[Serializable]
	public class ServerAbortException : OperationCanceledException
	{
		public ServerAbortException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The running work was cancelled on request.
	/// </summary>
	[Serializable]
	public class ServerCancelledException : ServerAbortException
	{
		public ServerCancelledException()
			: base("The operation was cancelled.")
		{
		}
	}

	/// <summary>
	/// A cancellation that is not reported to the user.
	/// </summary>
	[Serializable]
	public class SilentServerCancelledException : ServerAbortException
	{
		public SilentServerCancelledException()
			: base("The operation was cancelled.")
		{
		}
	}

	/// <summary>
	/// The connection to the server was lost.
	/// </summary>
	[Serializable]
	public class ServerDisconnectedException : Exception
	{
		public ServerDisconnectedException()
			: base("The connection to the server was lost.")
		{
		}
	}
}
