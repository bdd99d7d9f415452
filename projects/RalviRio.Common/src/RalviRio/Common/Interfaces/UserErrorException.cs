using System;

namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// An error caused by the user's input or the state of the archive, whose message is shown to the user as it is.
	/// </summary>
	[Serializable]
	public class UserErrorException : Exception
	{
		public UserErrorException(string message)
			: base(message)
		{
			ErrorCode = ApiErrorCode.GenericUserError;
		}

		public UserErrorException(string message, Exception innerException)
			: base(message, innerException)
		{
			ErrorCode = ApiErrorCode.GenericUserError;
		}

		public UserErrorException(string message, ApiErrorCode errorCode)
			: base(message)
		{
			ErrorCode = errorCode;
		}

		public UserErrorException(string message, ApiErrorCode errorCode, Exception innerException)
			: base(message, innerException)
		{
			ErrorCode = errorCode;
		}

		public ApiErrorCode ErrorCode { get; }
	}
}
