/*
 * Exception whose message is one fixed text, plus a space and a second text when the flag is true.
 */
using System;
using RalviRio.Connectors.Mailboxes;

internal sealed class WebDavUnauthorizedException : Exception
{
    /// <summary>
    /// With false, an empty string is appended, so the message has no trailing space.
    /// </summary>
    public WebDavUnauthorizedException(bool isFormsBasedAuthentication)
        : base(string.Concat(SR.WebDavAuthUnauthorized, isFormsBasedAuthentication ? string.Concat(" ", SR.WebDavAuthUnauthorizedFBA) : ""))
    {
    }
}
