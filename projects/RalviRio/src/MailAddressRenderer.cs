/*
 * Renders a mail address as an HTML fragment. When an address is present it becomes a mailto link.
 * When only a name is present it is plain encoded text. When neither is present, or addressInfo is
 * null, the result is a non-breaking space.
 */
using RalviRio.Common.Mail;
using System;

internal static class MailAddressRenderer
{
    public static string RenderAddressInfo(this IMailAddress addressInfo, string linkStyle = null)
    {
        string displayName = null;
        string emailAddress = null;
        if (addressInfo != null)
        {
            displayName = TextNormalizer.Normalize(addressInfo.DisplayName);
            emailAddress = TextNormalizer.Normalize(addressInfo.EmailAddress);
        }

        if (displayName == null && emailAddress == null)
        {
            return "&nbsp;";
        }

        if (displayName != null && emailAddress == null)
        {
            return HtmlHelper.Encode(displayName);
        }

        // The style attribute appears only on links. With a null linkStyle the anchor has no style
        // attribute at all.
        var linkStyleAttribute = linkStyle != null ? string.Format(" style=\"{0}\"", linkStyle) : "";

        if (displayName == null && emailAddress != null)
        {
            return string.Format(@"<a href=""mailto:{0}""{1}>{0}</a>",
                HtmlHelper.Encode(emailAddress), linkStyleAttribute);
        }

        return string.Format(@"{1} &lt;<a href=""mailto:{0}""{2}>{0}</a>&gt;",
            HtmlHelper.Encode(emailAddress), HtmlHelper.Encode(displayName), linkStyleAttribute);
    }
}
