/*
 * Exception types for authentication and WebDAV sign-in failures, each taking its message from SR
 * resource strings, some with a status code or flag folded in.
 */
using System;

using RalviRio.Connectors.Mailboxes;

internal sealed class AuthenticationException : ApplicationException
{
	public AuthenticationException(string message) : base(message) { }
}

internal sealed class HttpsRequiredException : Exception
{
	public HttpsRequiredException() : base(SR.WebDavAuthHttpsRequired) { }
}

internal sealed class UnauthorizedException : Exception
{
	/// <summary>
	/// With fba true, the form-based explanation follows after one space; otherwise only the
	/// general message is used.
	/// </summary>
	public UnauthorizedException(bool fba) : base(SR.WebDavAuthUnauthorized + (fba?" " + SR.WebDavAuthUnauthorizedFBA:"")) { }
}

internal sealed class MailboxNotFoundException : Exception
{
	public MailboxNotFoundException() : base(SR.WebDavAuthMailboxNotFound) { }
}

internal sealed class UnexpectedStatusException : Exception
{
	/// <summary>
	/// The numeric status is formatted into the resource message.
	/// </summary>
	public UnexpectedStatusException(int statusCode) : base(SR.WebDavAuthUnexpectedStatusCode(statusCode)) { }
}

internal sealed class IncorrectServerDataException : Exception
{
	public IncorrectServerDataException(int statusCode) : base(SR.WebDavAuthIncorrectServerData(statusCode)) { }
}
