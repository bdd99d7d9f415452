namespace RalviRio.Common.Interfaces
{
	/// <summary>
	/// The user may not do what was asked (the REST API answers it as "not found").
	/// </summary>
	internal class ServerAccessDeniedException : ServerException
	{
		public ServerAccessDeniedException()
			: this("Access denied.")
		{
		}

		public ServerAccessDeniedException(string message)
			: base(message, ApiErrorCode.AccessDenied)
		{
		}
	}

	/// <summary>
	/// The licence does not allow what was asked (invalid or expired licence).
	/// </summary>
	internal class ServerLicenseException : ServerException
	{
		public ServerLicenseException(string message)
			: base(message, ApiErrorCode.LicenseError)
		{
		}

		public ServerLicenseException(string message, ApiErrorCode errorCode)
			: base(message, errorCode)
		{
		}
	}

	/// <summary>
	/// The server can't serve now (it is being stopped, or the store is in use by other software).
	/// </summary>
	internal class ServerUnavailableException : ServerException
	{
		public ServerUnavailableException(string message)
			: base(message, ApiErrorCode.Unavailable)
		{
		}
	}
}
