namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// The server does not know the instance a request names (the REST API answers it as "not found").
	/// </summary>
	internal class ServerUnknownInstanceException : ServerException
	{
		public ServerUnknownInstanceException(string message)
			: base(message, ApiErrorCode.UnknownInstance)
		{
		}
	}
}
