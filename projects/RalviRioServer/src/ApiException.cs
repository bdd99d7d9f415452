using System;
using RalviRio.Common.Interfaces;

/// <summary>
/// An error of the REST API with the API error code its answer carries (ApiExceptionHandler2 turns it into the
/// HTTP response).
/// </summary>
internal class ApiException : Exception
{
	public ApiException(string message, ApiErrorCode errorCode)
		: base(message)
	{
		ErrorCode = errorCode;
	}

	public ApiException(string message, ApiErrorCode errorCode, Exception innerException)
		: base(message, innerException)
	{
		ErrorCode = errorCode;
	}

	public ApiErrorCode ErrorCode { get; }
}
