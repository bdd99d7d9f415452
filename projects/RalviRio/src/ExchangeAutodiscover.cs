/*
 * Looks up Exchange endpoints for a mailbox in two ways. GetExchangeWebServiceUrl and the
 * public-folder lookups use the EWS Managed API autodiscover. GetExchangeWebServiceUrlV2 sends a
 * plain HTTP GET to a URL built from a template and reads JSON back. Every API-based service is
 * set up the same way: full tracing to ExchangeTraceListener, WebProxy set to null, the caller's
 * certificate callback, and redirections accepted only to absolute HTTPS URLs. The two
 * public-folder lookups first try with the given domain name and, if that fails and a domain was
 * given, try once more without it. Their inner steps catch exceptions and return false with null
 * out values.
 */
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Web;
using RalviRio;
using RalviRio.Core;
// The client has its own ExchangeVersion class (a server version number): the API's enum by its full name.
using EwsVersion = Microsoft.Exchange.WebServices.Data.ExchangeVersion;

internal sealed class ExchangeAutodiscover : IExchangeAutoDiscover
{
	/// <summary>
	/// The shape of the JSON answer that the V2 lookup deserializes. Only Url is returned to the
	/// caller.
	/// </summary>
	internal class AutodiscoverResponse
	{
		public string Protocol { get; set; }

		public string Url { get; set; }
	}

	/// <summary>
	/// The one shared instance, since the constructor is private; the class keeps no per-call
	/// state.
	/// </summary>
	public static readonly ExchangeAutodiscover Instance = new ExchangeAutodiscover();

	private ExchangeAutodiscover()
	{
	}

	/// <summary>
	/// Builds an Exchange2007_SP1 service with the caller's credentials and lets AutodiscoverUrl
	/// find the EWS endpoint. It returns that endpoint's URL as a string. Argument checks aside,
	/// failures during discovery are not caught here and reach the caller as exceptions.
	/// </summary>
	public string GetExchangeWebServiceUrl(string emailAddress, ExchangeCredentials credentials, RemoteCertificateValidationCallback remoteCertificateValidationCallback = null, bool enableScpLookup = true)
	{
		if (emailAddress == null)
		{
			throw new ArgumentNullException("emailAddress");
		}
		if (credentials == null)
		{
			throw new ArgumentNullException("credentials");
		}
		Logger.Info("Exchange Autodiscover will be performed with emailAddress = '$'.", emailAddress);
		ExchangeService exchangeService = new ExchangeService(EwsVersion.Exchange2007_SP1);
		exchangeService.Credentials = credentials;
		exchangeService.TraceEnabled = true;
		exchangeService.TraceEnablePrettyPrinting = true;
		exchangeService.TraceFlags = TraceFlags.All;
		exchangeService.TraceListener = ExchangeTraceListener.Instance;
		exchangeService.EnableScpLookup = enableScpLookup;
		exchangeService.WebProxy = null;
		exchangeService.RemoteCertificateValidationCallback = remoteCertificateValidationCallback;
		// AutodiscoverUrl fills in exchangeService.Url, which the next line reads. Redirections
		// are checked by IsHttpsRedirectionUrl.
		exchangeService.AutodiscoverUrl(emailAddress, IsHttpsRedirectionUrl);
		string ewsUrl = exchangeService.Url.ToString();
		Logger.Info("Exchange Autodiscover result is $", ewsUrl);
		return ewsUrl;
	}

	public string GetExchangeWebServiceUrlV2(string emailAddress, string urlTemplate)
	{
		if (emailAddress == null)
		{
			throw new ArgumentNullException("emailAddress");
		}
		if (urlTemplate == null)
		{
			throw new ArgumentNullException("urlTemplate");
		}
		try
		{
			using (HttpClient httpClient = new HttpClient())
			{
				httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("RalviRioAutoDiscoverClient/" + MSEnv.AppVersion);
				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.ParseAdd("application/json");
				urlTemplate = string.Format(urlTemplate, HttpUtility.UrlEncode(emailAddress));
				HttpResponseMessage httpResponseMessage = AsyncHelper.RunSyncContextFree(httpClient.GetAsync(urlTemplate));
				// Throws on a non-success status, so an error page is never parsed; the catch
				// below turns it into null.
				httpResponseMessage.EnsureSuccessStatusCode();
				string responseJson = AsyncHelper.RunSyncContextFree(httpResponseMessage.Content.ReadAsStringAsync());
				// Extra JSON fields are ignored. A JSON body of "null" yields a null object, and
				// the resulting NullReferenceException is caught as well.
				return JsonConvert.DeserializeObject<AutodiscoverResponse>(responseJson, new JsonSerializerSettings
				{
					MissingMemberHandling = MissingMemberHandling.Ignore
				}).Url;
			}
		}
		catch (Exception ex)
		{
			Logger.ExceptionInContext("ExchangeAutodiscoverImpl", ex);
			return null;
		}
	}

	/// <summary>
	/// Sets up one autodiscover service the same way as the EWS path. A null autoDiscoverDomainName
	/// sets Domain to null.
	/// </summary>
	private AutodiscoverService CreateAutodiscoverService(EwsVersion exchangeVersion, string autoDiscoverDomainName, ExchangeCredentials credentials, bool enableScpLookup, RemoteCertificateValidationCallback remoteCertificateValidationCallback)
	{
		AutodiscoverService autodiscoverService = new AutodiscoverService(exchangeVersion);
		autodiscoverService.TraceEnabled = true;
		autodiscoverService.TraceFlags = TraceFlags.All;
		autodiscoverService.TraceListener = ExchangeTraceListener.Instance;
		autodiscoverService.EnableScpLookup = enableScpLookup;
		autodiscoverService.WebProxy = null;
		autodiscoverService.RemoteCertificateValidationCallback = remoteCertificateValidationCallback;
		autodiscoverService.RedirectionUrlValidationCallback = IsHttpsRedirectionUrl;
		autodiscoverService.Credentials = credentials;
		autodiscoverService.Domain = autoDiscoverDomainName;
		return autodiscoverService;
	}

	private static bool IsHttpsRedirectionUrl(string redirectionUrl)
	{
		Uri uri;
		return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out uri) && uri.Scheme == Uri.UriSchemeHttps;
	}

	/// <summary>
	/// Returns false, with result left at default(T), when the response carries an error code or
	/// lacks the requested setting. Exceptions from GetUserSettings go to the caller, which is why
	/// both Internal methods wrap their calls in try/catch.
	/// </summary>
	private bool TryGetUserSettings<T>(AutodiscoverService service, string userSmtpAddress, UserSettingName userSettings, out T result)
	{
		result = default(T);
		GetUserSettingsResponse response = service.GetUserSettings(userSmtpAddress, userSettings);
		if (response.ErrorCode != AutodiscoverErrorCode.NoError)
		{
			return false;
		}
		if (!response.TryGetSettingValue(userSettings, out result))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The first attempt turns SCP lookup off for Microsoft 365, and it uses the given domain. The
	/// retry drops the domain and passes enableScpLookup unchanged. For example, with SCP enabled,
	/// Microsoft 365 set and domain "corp": the first try has SCP off and Domain "corp", and the
	/// retry has SCP on and no domain. With no domain given, there is only one attempt.
	/// </summary>
	public bool TryGetPublicFolderHierarchyRouting(string emailAddress, ExchangeCredentials credentials, RemoteCertificateValidationCallback remoteCertificateValidationCallback, bool enableScpLookup, bool isMicrosoft365, string autoDiscoverDomainName, out string anchorMailbox, out string publicFolderMailbox)
	{
		if (emailAddress == null)
		{
			throw new ArgumentNullException("emailAddress");
		}
		if (credentials == null)
		{
			throw new ArgumentNullException("credentials");
		}
		if (InternalTryGetPublicFolderHierarchyRouting(emailAddress, credentials, remoteCertificateValidationCallback, enableScpLookup && !isMicrosoft365, autoDiscoverDomainName, out anchorMailbox, out publicFolderMailbox))
		{
			return true;
		}
		if (autoDiscoverDomainName == null)
		{
			return false;
		}
		return InternalTryGetPublicFolderHierarchyRouting(emailAddress, credentials, remoteCertificateValidationCallback, enableScpLookup, null, out anchorMailbox, out publicFolderMailbox);
	}

	private bool InternalTryGetPublicFolderHierarchyRouting(string emailAddress, ExchangeCredentials credentials, RemoteCertificateValidationCallback remoteCertificateValidationCallback, bool enableScpLookup, string autoDiscoverDomainName, out string anchorMailbox, out string publicFolderMailbox)
	{
		try
		{
			if (autoDiscoverDomainName != null)
			{
				Logger.Info("Trying auto-discover with pre-defined domain name " + autoDiscoverDomainName + ".");
			}
			else
			{
				Logger.Info("Trying auto-discover without pre-defined domain name.");
			}
			AutodiscoverService service = CreateAutodiscoverService(EwsVersion.Exchange2013, autoDiscoverDomainName, credentials, enableScpLookup, remoteCertificateValidationCallback);
			Logger.Info("Sending public folder auto-discover requests for user mailbox '" + emailAddress + "' ...");
			// Two requests in a row. The user's PublicFolderInformation gives the anchor mailbox,
			// and that mailbox is then asked for InternalRpcClientServer. The && means the second
			// request runs only if the first one succeeds.
			if (TryGetUserSettings(service, emailAddress, UserSettingName.PublicFolderInformation, out anchorMailbox) && TryGetUserSettings(service, anchorMailbox, UserSettingName.InternalRpcClientServer, out publicFolderMailbox))
			{
				Logger.Info("Public folder auto-discover requests for user mailbox '" + emailAddress + "' have succeeded. X-AnchorMailbox = " + anchorMailbox + ", X-PublicFolderMailbox = " + publicFolderMailbox + ".");
				return true;
			}
			Logger.Warn("Failed to auto-discover the public folder mailbox name for '" + emailAddress + "'.");
			// Both out values are reset here, because a successful first request may already have
			// set anchorMailbox.
			anchorMailbox = null;
			publicFolderMailbox = null;
			return false;
		}
		catch (Exception ex)
		{
			Logger.Warn("Failed to auto-discover the public folder mailbox name for " + emailAddress + ".");
			Logger.ExceptionInContext("ExchangeAutodiscoverImpl", ex);
			anchorMailbox = null;
			publicFolderMailbox = null;
			return false;
		}
	}

	/// <summary>
	/// Uses the same two-attempt pattern as the hierarchy lookup. isMicrosoft365 is passed
	/// unchanged to both attempts, so the version choice and ID prefix stay the same on the retry.
	/// </summary>
	public bool TryGetPublicFolderMailboxSmtpAddress(string publicFolderMailboxId, ExchangeCredentials credentials, RemoteCertificateValidationCallback remoteCertificateValidationCallback, bool enableScpLookup, bool isMicrosoft365, string autoDiscoverDomainName, out string mailboxSmtpAddress)
	{
		if (publicFolderMailboxId == null)
		{
			throw new ArgumentNullException("publicFolderMailboxId");
		}
		if (credentials == null)
		{
			throw new ArgumentNullException("credentials");
		}
		if (InternalTryGetPublicFolderMailboxSmtpAddress(publicFolderMailboxId, credentials, remoteCertificateValidationCallback, enableScpLookup && !isMicrosoft365, isMicrosoft365, autoDiscoverDomainName, out mailboxSmtpAddress))
		{
			return true;
		}
		if (autoDiscoverDomainName == null)
		{
			return false;
		}
		return InternalTryGetPublicFolderMailboxSmtpAddress(publicFolderMailboxId, credentials, remoteCertificateValidationCallback, enableScpLookup, isMicrosoft365, null, out mailboxSmtpAddress);
	}

	private bool InternalTryGetPublicFolderMailboxSmtpAddress(string publicFolderMailboxId, ExchangeCredentials credentials, RemoteCertificateValidationCallback remoteCertificateValidationCallback, bool enableScpLookup, bool isMicrosoft365, string autoDiscoverDomainName, out string mailboxSmtpAddress)
	{
		try
		{
			if (autoDiscoverDomainName != null)
			{
				Logger.Info("Trying auto-discover with pre-defined domain name " + autoDiscoverDomainName + ".");
			}
			else
			{
				Logger.Info("Trying auto-discover without pre-defined domain name.");
			}
			mailboxSmtpAddress = null;
			// On-premises lookups use Exchange2007_SP1 and the bare ID. Microsoft 365 lookups use
			// Exchange2013 and prefix the ID, so "1234" becomes "ExchangeGuid+1234".
			EwsVersion exchangeVersion = EwsVersion.Exchange2007_SP1;
			if (isMicrosoft365)
			{
				exchangeVersion = EwsVersion.Exchange2013;
				publicFolderMailboxId = "ExchangeGuid+" + publicFolderMailboxId;
			}
			Logger.Info("Sending auto-discover request for public folder mailbox ID '" + publicFolderMailboxId + "' ...");
			AutodiscoverService service = CreateAutodiscoverService(exchangeVersion, autoDiscoverDomainName, credentials, enableScpLookup, remoteCertificateValidationCallback);
			bool found = TryGetUserSettings(service, publicFolderMailboxId, UserSettingName.SmtpAddress, out mailboxSmtpAddress);
			if (found)
			{
				Logger.Info("Auto-discover request for public folder mailbox ID  '" + publicFolderMailboxId + "' was successful. X-AnchorMailbox = " + mailboxSmtpAddress + ".");
			}
			else
			{
				Logger.Warn("Failed to auto-discover the public folder mailbox SMTP address for '" + publicFolderMailboxId + "'.");
			}
			// A found but empty address still counts as failure. In that case the out value keeps
			// the empty string.
			return found && !string.IsNullOrEmpty(mailboxSmtpAddress);
		}
		catch (Exception ex)
		{
			Logger.Warn("Failed to auto-discover the public folder mailbox SMTP address for '" + publicFolderMailboxId + "'.");
			Logger.ExceptionInContext("ExchangeAutodiscoverImpl", ex);
			mailboxSmtpAddress = null;
			return false;
		}
	}
}
