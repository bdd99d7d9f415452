using System;
using System.Diagnostics.CodeAnalysis;

/**
<summary>Provides support methods for Exchange connectors.</summary>
**/
internal static class ExchangeMailboxHelper
{
	/**
	<summary>Determines the mailbox display name from the user name and HTTP mailbox fields of an Exchange
	import profile</summary><summary>
	The resulting name is either inferred from the HTTP mailbox information
	or from the user name information.</summary>
	*/
	public static String GetMailboxDisplayName(String userName, String httpMailbox)
	{
		// HTTP:
		if (httpMailbox != null) {
			// parse as language-independet mailbox
			if (httpMailbox.Contains("/")) {
				String httpPath = httpMailbox.TrimEnd(new Char[] {'/'});
				int httpIndex = httpPath.LastIndexOf('/');
				return StringHelper.Normalize(httpPath.Substring(httpIndex + 1));
			} else {
				// parse as mailbox store path
				return MailboxAddress.Parse(httpMailbox).UserName;
			}
		}
		// IMAP:
		if (userName != null) {
			MailboxAddress un = MailboxAddress.Parse(userName);
			// if UPN, no further parsing required, use complete string
			if (un.Mailbox != null) {
				return un.Mailbox;
			} else {
				return un.UserName;
			}
		}
		return null;
	}

	public static String GetHttpMailboxFromUserName(String userName)
	{
		if (userName == null) {
			return(null);
		}
		MailboxAddress ae = MailboxAddress.Parse(userName);
		if (ae.Type == UserNameType.UserPrincipalName) {
			return(userName);
		}
		return(ae.UserName);
	}
}
