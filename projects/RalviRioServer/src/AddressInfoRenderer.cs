/*
 * Renders a mail address as an HTML fragment, choosing the form by which of the normalized display
 * name and address are present. Neither gives a non-breaking space, a name alone gives the encoded
 * name, an address alone gives a mailto link, and both give the name followed by the bracketed
 * link.
 */
using RalviRio.Common.Interfaces;
using RalviRio.Common.Mail;
using RalviRio.HtmlSanitization;
using System;
using System.Web;

internal static class AddressInfoRenderer
{
	public static string RenderAddressInfo(this IMailAddress addressInfo, string linkStyle = null)
	{
		string displayName = null;
		string emailAddress = null;

		if (addressInfo != null)
		{
			displayName = StringNormalizer.Normalize(addressInfo.DisplayName);
			emailAddress = StringNormalizer.Normalize(addressInfo.EmailAddress);
		}

		if (displayName == null && emailAddress == null)
		{
			return "&nbsp;";
		}
		else if (displayName != null && emailAddress == null)
		{
			return HtmlEncoder.Encode(displayName);
		}

		string linkStyleString = (linkStyle != null) ? " style=\"" + (linkStyle) + "\"" : "";

		if (displayName == null && emailAddress != null)
		{
			return string.Format("<a href=\"mailto:{0}\"{1}>{0}</a>", HtmlEncoder.Encode(emailAddress), linkStyleString);
		}

		return string.Format("{1} &lt;<a href=\"mailto:{0}\"{2}>{0}</a>&gt;", HtmlEncoder.Encode(emailAddress), HtmlEncoder.Encode(displayName), linkStyleString);
	}
}
