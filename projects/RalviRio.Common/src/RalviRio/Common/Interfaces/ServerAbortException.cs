namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// The server ended a running operation (e.g. the service is stopping); comes back to the client as itself.
	/// </summary>
	internal class ServerAbortException : ServerException
	{
		public ServerAbortException()
			: this("The server aborted the operation.")
		{
		}

		public ServerAbortException(string message)
			: base(message)
		{
		}
	}
}
