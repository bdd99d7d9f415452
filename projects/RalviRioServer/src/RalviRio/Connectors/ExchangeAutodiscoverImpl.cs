/*
 * Finds Exchange Web Services connection details for a mailbox. DetermineEWSUrl lets the EWS
 * Managed API run Autodiscover through an ExchangeService, while DetermineEWSUrl2 asks an external
 * HTTP endpoint for a JSON answer instead. TryDeterminePublicFoldersStoreInfo and
 * TryDetermineUserInfo build an AutodiscoverService through CreateAutodiscoverService and read
 * single user settings via TryGetUserSetting. Every Autodiscover path traces into
 * AutodiscoverTracer.Instance, sets WebProxy to null and follows redirects only to absolute HTTPS
 * URLs through IsHttpsRedirectionUrl. The class holds no fields, so the single Instance is shared.
 */
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using RalviRio.Common;
using RalviRio.Core;
using Newtonsoft.Json;
using MSISEnv = RalviRio.Core.MSEnv;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Web;

namespace RalviRio.Connectors
{
	/// Implements functionality for accessing Exchange's Autodiscover service.
	public sealed class ExchangeAutodiscoverImpl : IExchangeAutodiscover
	{
		/// Use this shared instance for all operations since the class is stateless and thread-safe.
		public static readonly ExchangeAutodiscoverImpl Instance = new ExchangeAutodiscoverImpl();

		/// <summary>
		/// The private constructor leaves Instance as the only way to obtain an object.
		/// </summary>
		private ExchangeAutodiscoverImpl() { }

		/// Determines the web service URL to use for accessing EWS of a user's mailbox.
		/// The data below is adapted from the original documentation at
		/// https://msdn.microsoft.com/en-us/library/office/dd633721(v=exchg.80).aspx which has since been removed.
		///
		/// Exchange Web Services Autodiscover protocol automatically discovers and returns information about the
		/// correct server for an Exchange user's mailbox. The steps taken to discover Exchange URLs via the Exchange
		/// Web Services Autodiscover protocol are as follows:
		///
		/// The Autodiscover service executes the following queries against the domain specified in the e-mail address:
		/// https:///autodiscover/autodiscover.xml (which returns a Bad Request response)
		/// http:///Autodiscover/Autodiscover.xml (which redirects to https, thus generating an error page)
		/// http://autodiscover./Autodiscover/Autodiscover.xml
		/// When a valid Exchange URL is detected, the end URL will become the EXPR attribute in the XML returned to the client.
		/// When no valid URL has been discovered, the client automatically polls Active Directory for the Service Connection Point (SCP), which allows the client to discover the Autodiscover endpoint.
		/// Mailbox access credentials.
		/// Optional callback for validating SSL certificates. This can be used to permit HTTPS connections to EWS
		/// endpoints that use unsigned or invalid certificates.
		/// Whether EWS Autodiscover may fall back to using the Service Connection Point instead of only relying on
		/// HTTP (S) requests.
		/// The URL that is suitable to access the user's mailbox, if one could be determined.
		public string DetermineEWSUrl(
			string mailboxAddress, ExchangeCredentials credentials,
			RemoteCertificateValidationCallback certificateValidatorCallback = null,
			bool enableScpLookup = true)
		{
			// Both arguments are checked before any service object is built, so a null value
			// throws ArgumentNullException.
			if (mailboxAddress == null)
			{
				throw new ArgumentNullException(nameof(mailboxAddress));
			}
			if (credentials == null)
			{
				throw new ArgumentNullException(nameof(credentials));
			}

			DebugLog.Write(@"Attempting autodiscover-EWS-URL for mailbox '{0}'.", mailboxAddress);

			// Tracing is fully enabled, so request and response traffic goes to
			// AutodiscoverTracer; the caller's certificate callback, if any, is passed straight
			// through.
			var service = new ExchangeService(ExchangeVersion.Exchange2007_SP1)
			{
				Credentials = credentials,
				TraceEnabled = true,
				TraceEnablePrettyPrinting = true,
				TraceFlags = TraceFlags.All,
				TraceListener = AutodiscoverTracer.Instance,
				EnableScpLookup = enableScpLookup,
				WebProxy = null,
				RemoteCertificateValidationCallback = certificateValidatorCallback
			};
			service.AutodiscoverUrl(mailboxAddress, IsHttpsRedirectionUrl);
			string ewsUrl = service.Url.ToString();

			DebugLog.Write(@"Autodiscover-EWS-URL result: {0}.", ewsUrl);
			return ewsUrl;
		}

		/// <summary>
		/// Skips the EWS Autodiscover protocol and sends one GET with the URL-encoded address and
		/// protocol=EWS, then returns the Url field of the JSON reply. Any failure is logged and
		/// returned as null, including a non-success status raised by EnsureSuccessStatusCode or a
		/// parse error. DetermineEWSUrl, by contrast, lets exceptions through.
		/// </summary>
		public string DetermineEWSUrl2(string mailboxAddress)
		{
			try
			{
				using (var httpClient = new HttpClient())
				{
					httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("RalviRio-Archive/" + MSISEnv.AppVersion);
					httpClient.DefaultRequestHeaders.Accept.Clear();
					httpClient.DefaultRequestHeaders.Accept.ParseAdd("application/json");
					string url = @"https://autodiscover.ralvirio-service.net/autodiscover?email=" +
						HttpUtility.UrlEncode(mailboxAddress) + @"&protocol=EWS";
					var response = httpClient.GetAsync(url).Result;
					response.EnsureSuccessStatusCode();
					var result = response.Content.ReadAsStringAsync().Result;
					// Reply fields that AutodiscoverResponse lacks are ignored, and a reply
					// without a Url field yields null.
					var autodiscResp = JsonConvert.DeserializeObject<AutodiscoverResponse>(result,
							new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore });
					return autodiscResp.Url;
				}

			}
			catch (Exception ex)
			{
				DebugLog.WriteException(nameof(ExchangeAutodiscoverImpl), ex, @"Determine EWS URL");
				return null;
			}
		}
		/// <summary>
		/// JSON shape read by DetermineEWSUrl2. Json.NET matches names without regard to case, so
		/// lowercase url and protocol keys also bind.
		/// </summary>
		internal sealed class AutodiscoverResponse
		{
			public string Protocol { get; set; }

			public string Url { get; set; }
		}

		/// <summary>
		/// Builds the AutodiscoverService used by both Try methods, with the same tracing, proxy
		/// and HTTPS-only redirect rules as DetermineEWSUrl. Only the schema version differs per
		/// caller.
		/// </summary>
		private AutodiscoverService CreateAutodiscoverService(ExchangeVersion exchangeVersion,
			ExchangeCredentials credentials, bool enableScpLookup,
			RemoteCertificateValidationCallback certificateValidatorCallback)
		{
			return new AutodiscoverService(exchangeVersion)
			{
				TraceEnabled = true,
				TraceFlags = TraceFlags.All,
				TraceListener = AutodiscoverTracer.Instance,
				EnableScpLookup = enableScpLookup,
				WebProxy = null,
				RemoteCertificateValidationCallback = certificateValidatorCallback,
				RedirectionUrlValidationCallback = IsHttpsRedirectionUrl,
				Credentials = credentials
			};
		}

		private static bool IsHttpsRedirectionUrl(string redirectionUrl)
		{
			Uri redirectionUri;
			return Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri) &&
				string.Equals(redirectionUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns true only when the response reports NoError and the setting can be read as T;
		/// otherwise value stays default(T). Exceptions from GetUserSettings are not caught here
		/// but in the calling Try method.
		/// </summary>
		private bool TryGetUserSetting<T>(
			AutodiscoverService autodiscoverService, string userAddress, UserSettingName setting, out T value)
		{
			value = default(T);

			var response = autodiscoverService.GetUserSettings(userAddress, setting);
			var errorCode = response.ErrorCode;
			return (errorCode == AutodiscoverErrorCode.NoError) &&
				response.TryGetSettingValue<T>(setting, out value);
		}
		/// Determines the server values required for accessing a public folder store.
		/// Exchange Web Service Autodiscover user settings are retrieved in order to determine settings required to
		/// access a public folders store. These include the public folders mailbox and Exchange server.
		/// Public folders mailbox address of the user for which to determine the server
		public bool TryDeterminePublicFoldersStoreInfo(string mailboxAddress, ExchangeCredentials credentials,
			RemoteCertificateValidationCallback certificateValidatorCallback, bool enableScpLookup,
			out string publicFoldersMailbox, out string exchangeServer)
		{
			if (mailboxAddress == null)
			{
				throw new ArgumentNullException(nameof(mailboxAddress));
			}
			if (credentials == null)
			{
				throw new ArgumentNullException(nameof(credentials));
			}

			try
			{
				var service = CreateAutodiscoverService(
					ExchangeVersion.Exchange2013, credentials, enableScpLookup, certificateValidatorCallback);

				DebugLog.Write(@"Determining public folders store information for mailbox '" +
					mailboxAddress + @"' via Autodiscover-server-settings...");

				// The lookups are chained: the public folders mailbox from the first request
				// becomes the user address of the second, which reads the internal RPC client
				// server. Because of &&, the second request runs only after the first succeeds. If
				// either fails, both outputs are reset to null.
				if (TryGetUserSetting(
					service, mailboxAddress, UserSettingName.PublicFolderInformation, out publicFoldersMailbox) &&
					TryGetUserSetting(
					service, publicFoldersMailbox, UserSettingName.InternalRpcClientServer, out exchangeServer))
				{
					DebugLog.Write(@"Determined public folders store information for mailbox '" +
						mailboxAddress + @"': server '" + publicFoldersMailbox + @"', user '" + exchangeServer + @"'.");
					return true;
				}
				else
				{
					DebugLog.WriteError(@"Failed to determine public folders store information for mailbox '" +
						mailboxAddress + @"' (discovery not supported or incomplete data returned).");
					publicFoldersMailbox = null;
					exchangeServer = null;
				}
			}
			catch (Exception exception)
			{
				// Any exception during discovery is logged and ends in false with both outputs
				// null, so callers only need to check the return value.
				DebugLog.WriteError(@"Failed to determine public folders store information for mailbox '" +
					mailboxAddress + @"'.");
				DebugLog.WriteException(nameof(ExchangeAutodiscoverImpl), exception,
					@"Determine public folders store information");
				publicFoldersMailbox = null;
				exchangeServer = null;
			}

			return false;
		}
		/// Determines the primary SMTP address for a user.
		/// The email address determined for the mailbox.
		public bool TryDetermineUserInfo(string mailboxAddress, ExchangeCredentials credentials,
			RemoteCertificateValidationCallback certificateValidatorCallback, bool enableScpLookup,
			out string emailAddress)
		{
			if (mailboxAddress == null)
			{
				throw new ArgumentNullException(nameof(mailboxAddress));
			}
			if (credentials == null)
			{
				throw new ArgumentNullException(nameof(credentials));
			}

			try
			{
				var service = CreateAutodiscoverService(
					ExchangeVersion.Exchange2007_SP1, credentials, enableScpLookup, certificateValidatorCallback);

				emailAddress = null;

				DebugLog.Write(@"Determining real email address for mailbox '" +
					mailboxAddress + @"' via Autodiscover-settings...");

				bool success = TryGetUserSetting(
					service, mailboxAddress, UserSettingName.AutoDiscoverSMTPAddress, out emailAddress);
				if (success)
				{
					DebugLog.Write(@"Determined email address for mailbox '" +
						mailboxAddress + @"': '" + emailAddress + @"'.");
				}
				else
				{
					DebugLog.WriteError(@"Failed to determine email address for mailbox '" +
						mailboxAddress + @"'.");
				}
				// Success also needs a non-empty address, so a setting returned as an empty string
				// yields false even though the branch above logged it as determined.
				return (success && !string.IsNullOrEmpty(emailAddress));
			}
			catch (Exception exception)
			{
				DebugLog.WriteError(@"Failed to determine email address for mailbox '" +
					mailboxAddress + @"'.");
				DebugLog.WriteException(nameof(ExchangeAutodiscoverImpl), exception, @"Determine user info");
				emailAddress = null;
				return false;
			}
		}
	}
}
