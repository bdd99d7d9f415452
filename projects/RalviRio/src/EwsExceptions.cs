/*
 * Defines the exceptions for mailbox errors, all deriving from MailboxException so callers can
 * catch one base type. HttpErrorException takes the HTTP status from a WebException's response and
 * picks a localized message from it. ResponseException reads a response message element from an
 * XmlReader and keeps its class, code and text. ThrowIfNoSuccess checks one response element and
 * raises that exception when the element does not report success.
 */
using System;
using System.Net;
using System.Xml;
using RalviRio.Connectors.Mailboxes;

internal class MailboxException : Exception
{
	public MailboxException(string message) : base(message) { }

	public MailboxException(string message, Exception innerException) : base(message, innerException) { }
}

internal sealed class HttpErrorException : MailboxException
{
	private readonly int statusCode;

	public HttpErrorException(string message, WebException innerException) : base(message, innerException)
	{
		// Stays 0 when there is no inner exception or its Response is not an HttpWebResponse, as
		// when the connection itself failed.
		statusCode = 0;
		if (innerException != null)
		{
			HttpWebResponse response = innerException.Response as HttpWebResponse;
			if (response != null)
				statusCode = (int)response.StatusCode;
		}
	}

	public HttpErrorException(WebException innerException) : this(FormatMessage(innerException), innerException) { }

	public int StatusCode
	{
		get { return statusCode; }
	}

	/// <summary>
	/// Reads the status the same way as the constructor. A 401 gives the basic-auth message, and 0
	/// (no HTTP response) gives the connection-failed text built from the exception. Any other
	/// code, such as 500, is passed into the unknown-error message.
	/// </summary>
	private static string FormatMessage(WebException ex)
	{
		int status = 0;
		if (ex != null)
		{
			HttpWebResponse response = ex.Response as HttpWebResponse;
			if (response != null)
				status = (int)response.StatusCode;
		}
		if (status == 401)
			return SR.EwsHttpBasicAuthUnauthorizedException;
		if (status == 0)
			return SR.EwsHttpConnectionFailed(ExceptionHelper.Format(ex));
		return SR.EwsHttpUnknownException(status);
	}
}

internal sealed class UnexpectedFormatException : MailboxException
{
	public UnexpectedFormatException() : base(SR.EwsUnexpectedFormatException) { }
}

internal sealed class VersionTooOldException : MailboxException
{
	public VersionTooOldException() : base(SR.EwsVersionTooOldException) { }
}

internal sealed class VersionTooNewException : MailboxException
{
	public VersionTooNewException(string version) : base(SR.EwsVersionTooNewException(version)) { }
}

internal sealed class ResponseException : MailboxException
{
	private readonly string responseClass;
	private readonly string responseCode;
	private readonly string responseMessageText;

	public ResponseException(string responseClass, string responseCode, string responseMessageText)
		: base(SR.EwsResponseException(responseClass, responseCode, responseMessageText))
	{
		// FromXmlReader never reaches these checks, since it substitutes empty strings for missing
		// parts.
		if (responseClass == null)
			throw new ArgumentNullException("responseClass");
		if (responseCode == null)
			throw new ArgumentNullException("responseCode");
		if (responseMessageText == null)
			throw new ArgumentNullException("responseMessageText");

		this.responseClass = responseClass;
		this.responseCode = responseCode;
		this.responseMessageText = responseMessageText;
	}

	public string ResponseClass
	{
		get { return responseClass; }
	}

	public string ResponseCode
	{
		get { return responseCode; }
	}

	public string ResponseMessageText
	{
		get { return responseMessageText; }
	}

	public static ResponseException FromXmlReader(XmlReader reader)
	{
		// The reader must be positioned on the response message element itself.
		if (reader.NodeType != XmlNodeType.Element)
			throw new InvalidOperationException("reader.NodeType != XmlNodeType.Element");

		string responseMessageName = reader.Name;
		string responseClass = reader.GetAttribute("ResponseClass");
		string messageText = null;
		string responseCode = null;
		// Scans forward to the end tag whose qualified name matches the start element, matching
		// MessageText and ResponseCode by local name so any namespace prefix works. On return the
		// reader sits on that end tag or at the end of input.
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.EndElement && reader.Name == responseMessageName)
				break;
			if (reader.NodeType == XmlNodeType.Element)
			{
				if (reader.LocalName == "MessageText")
					messageText = reader.ReadString();
				else if (reader.LocalName == "ResponseCode")
					responseCode = reader.ReadString();
			}
		}
		return new ResponseException(responseClass ?? string.Empty, responseCode ?? string.Empty, messageText ?? string.Empty);
	}

	public static void ThrowIfNoSuccess(XmlReader reader)
	{
		// Ordinal, case-sensitive comparison, so a missing ResponseClass attribute (null) also
		// throws.
		if (reader.GetAttribute("ResponseClass") != "Success")
			throw ResponseException.FromXmlReader(reader);
	}
}
