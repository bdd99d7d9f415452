/*
 * Derives mailbox names from login strings. GetMailboxDisplayName prefers the HTTP mailbox value:
 * for a path-like value it takes the last segment, otherwise the parsed user name. Only when that
 * value is null does it fall back to the user name's mailbox part or user part.
 * GetHttpMailboxFromUserName keeps principal names whole and reduces other formats to their user
 * part.
 */
using System.Diagnostics.CodeAnalysis;

internal static class MailboxNaming
{
    // Methods

    public static string GetMailboxDisplayName(string userName, string httpMailbox)
    {
        if (httpMailbox != null)
        {
            if (httpMailbox.Contains("/"))
            {
                // Trailing slashes are trimmed first, so "a/b/c/" gives "c" and not an empty
                // segment.
                string[] segments = httpMailbox.TrimEnd('/').Split('/');
                return TextNormalizer.Normalize(segments[segments.Length - 1]);
            }
            else
            {
                UserDescriptor descriptor = UserDescriptor.Parse(httpMailbox);
                return descriptor.UserName;
            }
        }
        else if (userName != null)
        {
            UserDescriptor descriptor = UserDescriptor.Parse(userName);
            if (descriptor.Mailbox != null)
                return descriptor.Mailbox;
            else
                return descriptor.UserName;
        }
        else
            return null;
    }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public static string GetHttpMailboxFromUserName(string userName)
    {
        if (userName == null)
            return null;
        UserDescriptor descriptor = UserDescriptor.Parse(userName);
        if (descriptor.Type == LoginNameFormat.UserPrincipalName)
            return userName;
        else
            return descriptor.UserName;
    }
}
