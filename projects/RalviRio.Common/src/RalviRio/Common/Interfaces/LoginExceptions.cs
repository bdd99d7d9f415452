using System;

namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// The server refused the login (wrong user name or password, or an account that may not sign in).
	/// </summary>
	[Serializable]
	internal class ServerLoginFailedException : ServerException
	{
		public ServerLoginFailedException()
			: this("The login failed.")
		{
		}

		public ServerLoginFailedException(string message)
			: base(message, ApiErrorCode.AuthenticationFailed)
		{
		}
	}

	/// <summary>
	/// Too many failed logins: the next attempt is allowed after DelayedBySeconds.
	/// </summary>
	[Serializable]
	public class LoginDelayedException : Exception
	{
		public LoginDelayedException(string message, int delayedBySeconds)
			: base(message)
		{
			DelayedBySeconds = delayedBySeconds;
		}

		public int DelayedBySeconds { get; }
	}

	/// <summary>
	/// The server runs in safe mode, where only administrators may sign in.
	/// </summary>
	[Serializable]
	public class LoginDisabledBySafeModeException : Exception
	{
		public LoginDisabledBySafeModeException(string message)
			: base(message)
		{
		}
	}
}
