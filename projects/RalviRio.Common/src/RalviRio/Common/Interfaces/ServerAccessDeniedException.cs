using System;

namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// The session's user may not do what was asked (the server's access checks); comes back to the client as itself.
	/// </summary>
	[Serializable]
	public class ServerAccessDeniedException : Exception
	{
		public ServerAccessDeniedException()
			: this(null)
		{
		}

		public ServerAccessDeniedException(string message)
			: base(message ?? "Access denied.")
		{
		}
	}

	/// <summary>
	/// The server ended a running operation (e.g. the service is stopping); comes back to the client as itself.
	/// </summary>
	[Serializable]
	public class ServerAbortException : Exception
	{
		public ServerAbortException()
			: this(null)
		{
		}

		public ServerAbortException(string message)
			: base(message ?? "The server aborted the operation.")
		{
		}
	}
}
