/*
 * Opens a message store for an Exchange server over EWS, plus a separate Microsoft Graph path.
 * OpenMailbox checks that the protocol is http or https and then resolves the EWS URL. With a host
 * set, the URL is built directly. Without one, it picks an e-mail address for autodiscover and
 * tries Autodiscover V2 and then classic autodiscover. A URL whose scheme differs from the
 * configured protocol is dropped, and the failure is reported with a message that is specific to
 * TLS trust failures. OpenMailboxEws then builds the EwsMailbox with impersonation and, after
 * certain impersonation errors, retries once with delegate access.
 */
using System;
using System.Net;
using Microsoft.Exchange.WebServices.Data;

internal static class HttpMailboxFactory
{
	public static IMessageStore OpenMailbox(IConnectionSettings settings)
	{
		if (settings == null)
		{
			throw new ArgumentNullException("settings");
		}
		if (settings.Protocol == null)
		{
			throw new ArgumentNullException("settings.Protocol");
		}
		// The checks ignore case, so "HTTPS" and "https" both pass. Any other value, such as
		// "IMAP", throws before any network work.
		if (string.Compare(settings.Protocol, "http", StringComparison.OrdinalIgnoreCase) != 0 && string.Compare(settings.Protocol, "https", StringComparison.OrdinalIgnoreCase) != 0)
		{
			throw new ArgumentOutOfRangeException("settings.Protocol");
		}

		string ewsUrl;
		// This holds only the inner WebException from classic autodiscover, so the final error can
		// tell a TLS trust failure apart from other autodiscover failures.
		WebException webException = null;
		if (settings.Host != null)
		{
			ewsUrl = settings.Protocol.ToLowerInvariant() + "://" + settings.Host + "/EWS/Exchange.asmx";
		}
		else
		{
			Logger.Info("Server name is not specified. Using Exchange Autodiscover to auto-detect the server name / EWS URL.");

			string mailaddress = null;
			string mailboxAddress = null;
			bool exchangeAutodiscoverV2 = false;
			string exchangeAutodiscoverV2UrlTemplate = null;
			IEwsAuthenticationHandler ewsAuthentication = null;
			// Candidates are tried in a fixed order, and the first one EmailValidator accepts
			// wins: the EWS settings' autodiscover address, then HttpMailbox, then UserName.
			var impersonatedMailboxSettings = settings as IEwsMailboxSettings;
			if (impersonatedMailboxSettings != null)
			{
				ewsAuthentication = impersonatedMailboxSettings.EwsAuthentication;
				exchangeAutodiscoverV2 = impersonatedMailboxSettings.UseExchangeAutodiscoverV2;
				exchangeAutodiscoverV2UrlTemplate = impersonatedMailboxSettings.AutoDiscoverV2UrlTemplate;
				mailboxAddress = impersonatedMailboxSettings.GetEmailAddressForAutoDiscover();
				if (EmailValidator.IsEmailAddress(mailboxAddress))
				{
					Logger.Info("Valid email address ($) read from profile settings. Using this for autodiscover.", mailboxAddress);
					mailaddress = mailboxAddress;
				}
			}
			if (mailaddress == null && settings is IHttpMailboxSettings httpMailboxSettings)
			{
				mailboxAddress = httpMailboxSettings.HttpMailbox;
				if (mailboxAddress != null && EmailValidator.IsEmailAddress(mailboxAddress))
				{
					Logger.Info("The specified mailbox ($) looks like an e-mail address. Using this for autodiscover.", mailboxAddress);
					mailaddress = mailboxAddress;
				}
			}
			if (mailaddress == null && EmailValidator.IsEmailAddress(settings.UserName))
			{
				Logger.Info("The specified user name ($) looks like an e-mail address. Using this for autodiscover.", settings.UserName);
				mailaddress = settings.UserName;
			}
			if (mailaddress == null)
			{
				Logger.Info("No e-mail address which could be used for autodiscover can be found.");
			}

			// Without an address or without ExchangeServiceHolder.Intf, autodiscover is skipped
			// and the method ends in the generic autodiscover failure below.
			if (mailaddress != null && ExchangeServiceHolder.Intf != null)
			{
				ewsUrl = null;

				if (exchangeAutodiscoverV2)
				{
					ewsUrl = ExchangeServiceHolder.Intf.GetExchangeWebServiceUrlV2(mailaddress, exchangeAutodiscoverV2UrlTemplate);
				}

				// Classic autodiscover runs when V2 is off or V2 returned null. Credentials come
				// from the EWS authentication handler when there is one, otherwise from the user
				// name and password.
				if (ewsUrl == null)
				{
					try
					{
						ExchangeCredentials credentials;
						if (ewsAuthentication != null)
						{
							credentials = ewsAuthentication.GetExchangeAutodiscoverCredentials();
						}
						else
						{
							credentials = new NetworkCredential(settings.UserName, settings.Password);
						}

						ewsUrl = ExchangeServiceHolder.Intf.GetExchangeWebServiceUrl(
							mailaddress, credentials, settings.RemoteCertificateValidationCallback, true);

					}
					catch (Exception e)
					{
						Logger.Exception("HttpMailbox.OpenMailbox:ExchangeAutodiscover.Intf.Autodiscover", e);
						// The exception is swallowed here. Only a WebException wrapped as the
						// inner exception is kept, for the trust-failure check.
						webException = e.InnerException as WebException;
						ewsUrl = null;
					}
				}
			}
			else
			{
				ewsUrl = null;
			}
			if (ewsUrl != null && !ewsUrl.StartsWith(settings.Protocol + "://", StringComparison.OrdinalIgnoreCase))
			{
				Logger.Warn("The protocol in the auto-detected EWS URL does not match the specified protocol.");
				ewsUrl = null;
			}

			if (ewsUrl == null)
			{
				if (webException?.Status == System.Net.WebExceptionStatus.TrustFailure)
				{
					throw new RalviRio.Common.Interfaces.UserErrorException(RalviRio.Common.SR.ExTlsTrustFailure);
				}
				else
				{
					throw new RalviRio.Common.Interfaces.UserErrorException(RalviRio.Connectors.Mailboxes.SR.HttpMailboxExchangeAutodiscoverFailed);
				}
			}
		}

		try
		{
			// The first attempt uses impersonation (useDelegateAccess false).
			return OpenMailboxEws((IEwsMailboxSettings)settings, ewsUrl, false);
		}
		catch (ResponseException e)
		{
			Logger.ExceptionInContext("HttpMailbox", e, "OpenMailbox", 148);
			// Only these three response codes trigger the delegate-access retry. If the retry also
			// fails, its exception is only logged, and the bare throw rethrows the original
			// ResponseException with its stack trace.
			if (e.ResponseCode == "ErrorImpersonateUserDenied" || e.ResponseCode == "ErrorImpersonationDenied" || e.ResponseCode == "ErrorImpersonationFailed")
			{
				Logger.Info("Impersonation denied. Trying EWS delegate access...");
				try
				{
					IMessageStore mailbox = OpenMailboxEws((IEwsMailboxSettings)settings, ewsUrl, true);
					Logger.Exception("Uncritical exception - EWS impersonation is not available, but EWS delegate access is.", e);
					return mailbox;
				}
				catch (Exception ex2)
				{
					Logger.Exception("Uncritical exception - we just checked if EWS delegate access is available to be used instead of EWS impersonation.", ex2);
				}
			}
			throw;
		}
		catch (Exception e)
		{
			Logger.ExceptionInContext("HttpMailbox", e, "OpenMailbox", 171);
			throw;
		}
	}

	/// <summary>
	/// Throws if settings, its EwsAuthentication or the URL is null, so callers must resolve the
	/// URL first.
	/// </summary>
	private static IMessageStore OpenMailboxEws(IEwsMailboxSettings settings, string ewsUrl, bool useDelegateAccess)
	{
		if (settings == null)
		{
			throw new ArgumentNullException("settings");
		}
		if (settings.EwsAuthentication == null)
		{
			throw new ArgumentNullException("settings.EwsAuthentication");
		}
		if (ewsUrl == null)
		{
			throw new ArgumentNullException(nameof(ewsUrl));
		}

		// If mailbox and username are the same, do not use mailbox
		string mailbox = settings.HttpMailbox;
		// The comparison ignores case, so mailbox "A@B" and user name "a@b" count as equal and the
		// mailbox becomes null. A null HttpMailbox stays null.
		if (string.Compare(mailbox, settings.UserName, StringComparison.InvariantCultureIgnoreCase) == 0)
		{
			mailbox = null;
		}

		// create mailbox instance
		var authentication = settings.EwsAuthentication;
		bool publicFolders = settings.PublicFolders;
		string mailAddressOrUserIdForAutodiscover = settings.GetEmailAddressForAutoDiscover();

		// The configured seconds are converted to milliseconds, with a default applied for values
		// below 1.
		int timeout = MailboxFactory.GetEffectiveMillisecondsTimeout(settings);

		string hierarchyServerEx = null;
		string hierarchyDN = null;
		// Hierarchy routing is looked up only when public folders are requested. On a failed
		// lookup both values are reset to null, so EwsMailbox never gets values from a failed
		// lookup.
		if (publicFolders && ExchangeServiceHolder.Intf != null)
		{
			ExchangeCredentials credentials1 = authentication.GetExchangeAutodiscoverCredentials();
			if (!ExchangeServiceHolder.Intf.TryGetPublicFolderHierarchyRouting(mailAddressOrUserIdForAutodiscover, credentials1, settings.RemoteCertificateValidationCallback, true, settings.IsMicrosoft365, settings.AutoDiscoverDomainName, out hierarchyServerEx, out hierarchyDN))
			{
				hierarchyServerEx = null;
				hierarchyDN = null;
			}
		}
		return new EwsMailbox(
			ewsUrl, authentication, mailbox, useDelegateAccess,
			publicFolders, settings.ArchiveMailbox, timeout,
			settings.RemoteCertificateValidationCallback,
			settings.WriteConnectionDebugLog,
			null, settings.MailboxCache, hierarchyServerEx, hierarchyDN, settings.IsMicrosoft365, settings.AutoDiscoverDomainName);
	}

	public static IMessageStore OpenMailboxGraph(IGraphMailboxSettings settings)
	{
		if (settings == null)
		{
			throw new ArgumentNullException("settings");
		}

		// The store is initialized before it is returned. No protocol, host or timeout settings
		// are read on this path.
		var microsoftGraphMailbox = new GraphMailboxStore(settings.Mailbox, settings.GraphAuthentication);
		microsoftGraphMailbox.Initialize(settings.WriteConnectionDebugLog);
		return microsoftGraphMailbox;
	}
}
