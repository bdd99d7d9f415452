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

	/// <summary>
	/// The archive can't take messages now (ApiErrorCode.ArchivingNotPossible): an import stops instead of going on
	/// with the next folder.
	/// </summary>
	internal class ServerArchivingNotPossibleException : ServerException
	{
		public ServerArchivingNotPossibleException(string message)
			: base(message, ApiErrorCode.ArchivingNotPossible)
		{
		}
	}

	/// <summary>
	/// No archive could be found for a message from its senders and recipients (multi-mailbox and journal imports): the
	/// message is skipped as unmappable.
	/// </summary>
	internal class ServerUnmappableException : ServerException
	{
		public ServerUnmappableException(System.Collections.Generic.IEnumerable<string>[] addressLists)
			: base("No archive for: " + string.Join(", ", System.Linq.Enumerable.SelectMany(addressLists, a => a ?? new string[0])), ApiErrorCode.ArchivingNotPossible)
		{
		}
	}
}
