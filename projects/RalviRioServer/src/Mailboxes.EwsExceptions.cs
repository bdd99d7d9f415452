/*
 * Defines the exception types raised while talking to an EWS server: a base EwsException and
 * sealed subtypes for HTTP failures, replies of an unexpected shape, a server version out of
 * range, and error response messages. All user-facing text comes from the MailboxesSR resource
 * class. EwsHttpException reads the numeric HTTP status from the WebException's response.
 * EwsResponseException can be built by reading a response-message element with an XmlReader, and
 * ThrowIfNoSuccess first checks that element's ResponseClass attribute.
 */
using System;
using System.Net;
using System.Xml;
using MailboxesSR = RalviRio.Connectors.Mailboxes.SR;

internal class EwsException : Exception
{
    public EwsException(string message)
        : base(message)
    {
    }

    public EwsException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

internal sealed class EwsHttpException : EwsException
{
    /// <summary>
    /// Zero when the WebException carried no HTTP response, for example after a connection failure;
    /// otherwise the numeric HTTP status, such as 401 or 500.
    /// </summary>
    private readonly int statusCode;

    public EwsHttpException(string message, WebException innerException)
        :
        base(message, innerException)
    {
        statusCode = 0;
        if (innerException != null)
        {
            HttpWebResponse response = innerException.Response as HttpWebResponse;
            if (response != null)
                statusCode = (int)response.StatusCode;
        }
    }

    /// <summary>
    /// Chains to the other constructor with a message chosen by FormatMessage, so the status is
    /// read twice from the same response: once for the text and once for StatusCode.
    /// </summary>
    public EwsHttpException(WebException innerException)
        :
        this(FormatMessage(innerException), innerException)
    {
    }

    public int StatusCode
    {
        get { return statusCode; }
    }

    /// <summary>
    /// Maps the status to a message: 401 gives the basic-auth unauthorized text, 0 (no HTTP
    /// response) gives connection-failed with the formatted inner exception, and any other status,
    /// e.g. 503, gives the unknown-error text carrying 503.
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
            return MailboxesSR.EwsHttpBasicAuthUnauthorizedException;
        if (status == 0)
            return MailboxesSR.EwsHttpConnectionFailed(ExceptionHelper.Format(ex));
        return MailboxesSR.EwsHttpUnknownException(status);
    }
}

internal sealed class EwsUnexpectedFormatException : EwsException
{
    public EwsUnexpectedFormatException()
        : base(MailboxesSR.EwsUnexpectedFormatException)
    {
    }
}

internal sealed class EwsVersionTooOldException : EwsException
{
    public EwsVersionTooOldException()
        : base(MailboxesSR.EwsVersionTooOldException)
    {
    }
}

internal sealed class EwsVersionTooNewException : EwsException
{
    public EwsVersionTooNewException(string version)
        : base(MailboxesSR.EwsVersionTooNewException(version))
    {
    }
}

internal sealed class EwsResponseException : EwsException
{
    private readonly string responseClass;
    private readonly string responseCode;
    private readonly string responseMessageText;

    public EwsResponseException(string responseClass, string responseCode, string responseMessageText)
        :
        base(MailboxesSR.EwsResponseException(responseClass, responseCode, responseMessageText))
    {
        // Null arguments are rejected after the base message has already been formatted;
        // FromXmlReader substitutes empty strings, so it never trips these checks.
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

    /// <summary>
    /// Requires the reader to sit on the start element of a response message. It consumes the
    /// reader up to that element's end tag and takes the text of any MessageText and ResponseCode
    /// children, matched by local name so namespace prefixes don't matter. Any part that is missing
    /// becomes an empty string.
    /// </summary>
    public static EwsResponseException FromXmlReader(XmlReader reader)
    {
        if (reader.NodeType != XmlNodeType.Element)
            throw new InvalidOperationException("reader.NodeType != XmlNodeType.Element");

        string responseElem = reader.Name;
        string responseClass = reader.GetAttribute("ResponseClass") ?? string.Empty;
        string responseMessageText = string.Empty;
        string responseCode = string.Empty;
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == responseElem)
                break;
            else if (reader.NodeType == XmlNodeType.Element)
            {
                if (reader.LocalName == "MessageText")
                    responseMessageText = reader.ReadString();
                else if (reader.LocalName == "ResponseCode")
                    responseCode = reader.ReadString();
            }
        }
        return new EwsResponseException(responseClass, responseCode, responseMessageText);
    }

    /// <summary>
    /// Leaves the reader where it is only when ResponseClass is exactly "Success". Any other value,
    /// including a missing attribute or "Warning", throws the parsed response, and by then the
    /// reader has advanced to the element's end.
    /// </summary>
    public static void ThrowIfNoSuccess(XmlReader reader)
    {
        if (reader.GetAttribute("ResponseClass") != "Success")
            throw FromXmlReader(reader);
    }

}
