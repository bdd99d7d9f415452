/*
 * Sends a connection profile to the EWS, IMAP or POP3 opener according to its Protocol string. It
 * also turns the configured timeout in seconds into the milliseconds each opener uses.
 */
using System;

internal sealed class MailboxFactory
{
	public const int DefaultTimeout = 300;

	public static IMessageStore OpenMailbox(IConnectionSettings settings)
	{
		// Matching is exact and case-sensitive. Lowercase "https" or a null Protocol falls to
		// NotSupportedException, even though HttpMailboxFactory itself would accept "https".
		switch (settings.Protocol)
		{
			case "HTTP":
			case "HTTPS":
				return OpenMailboxHttp(settings);
			case "IMAP":
			case "IMAP-TLS":
			case "IMAP-SSL":
				return OpenMailboxImap(settings);
			case "POP3":
			case "POP3-TLS":
			case "POP3-SSL":
				return OpenMailboxPop3(settings);
			default:
				throw new NotSupportedException();
		}
	}

	internal static int GetEffectiveMillisecondsTimeout(IConnectionSettings settings)
	{
		// Timeout is in seconds, and 0 or a negative value becomes DefaultTimeout. A setting of 0
		// gives 300000 ms, and 5 gives 5000 ms.
		int effectiveTimeout = settings.Timeout;
		if (effectiveTimeout < 1) effectiveTimeout = DefaultTimeout; // 0 = unlimited is forbidden now!
		return (effectiveTimeout * 1000);
	}

	private static IMessageStore OpenMailboxHttp(IConnectionSettings settings)
	{
		return HttpMailboxFactory.OpenMailbox(settings);
	}

	private static IMessageStore OpenMailboxImap(IConnectionSettings settings)
	{
		IImapAuthentication authentication = null;
		ImapProviderType mailboxType = ImapProviderType.Generic;

		// Account settings supply their own authenticator and provider type. Other profiles fall
		// back to a user name and password with the Generic provider.
		if (settings is IAccountSettings authSettings)
		{
			authentication = authSettings.CreateAuthentication();
			mailboxType = authSettings.MailboxType;
		}
		else
		{
			authentication = new PasswordAuthenticator()
			{
				UserName = settings.UserName,
				Password = settings.Password
			};
		}

		HostPortAddress hostPortSecurity = HostPortAddress.Parse(settings.Host, 0, HostPortAddress.AddressParseMode.Legacy);

		ImapMailbox mailbox = new ImapMailbox(
			hostPortSecurity.Host, hostPortSecurity.Port, settings.Protocol,
			GetEffectiveMillisecondsTimeout(settings),
			settings.CertificateVerifier, mailboxType, authentication,
			settings.WriteConnectionDebugLog, null, settings.MailboxCache
		);

		// For an OutlookCom profile, the authenticator's refresh token is copied into the
		// profile's Password after the mailbox is built, so the profile keeps the current token.
		if (authentication is OutlookComAuthenticator oAuthAuthentication
			&& settings is OutlookComImportProfile oAuthSettings)
		{
			oAuthSettings.Password = oAuthAuthentication.RefreshToken;
		}

		return mailbox;
	}

	private static IMessageStore OpenMailboxPop3(IConnectionSettings settings)
	{

		Pop3Mailbox mailbox = new Pop3Mailbox(settings.WriteConnectionDebugLog, null);

		// If setting the timeout, connecting or authenticating fails, the mailbox is disposed and
		// the exception rethrown. Callers get either an authenticated store or an exception.
		try
		{
			mailbox.SetTimeout(GetEffectiveMillisecondsTimeout(settings));
			mailbox.Connect(settings.Host, settings.Protocol, settings.CertificateVerifier);
			mailbox.Authenticate(settings.UserName, settings.Password);

			return mailbox;
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref mailbox);
			throw;
		}
	}

	/// <summary>
	/// Throws ServerDisconnectedException when the store reports it is not ready.
	/// </summary>
	public static void RequireReady(IMessageStore mailbox)
	{
		if (!mailbox.IsReady)
		{
			throw new RalviRio.Common.Interfaces.ServerDisconnectedException();
		}
	}

}
