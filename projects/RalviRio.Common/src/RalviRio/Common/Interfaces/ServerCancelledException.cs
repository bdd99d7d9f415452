using System;

namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// The running work was cancelled on request.
	/// </summary>
	[Serializable]
	public class ServerCancelledException : OperationCanceledException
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
	public class SilentServerCancelledException : OperationCanceledException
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
