// Stand-in for the Autodiscover part of the EWS Managed API (Microsoft.Exchange.WebServices.Data.ExchangeService's
// AutodiscoverUrl and Microsoft.Exchange.WebServices.Autodiscover.AutodiscoverService's GetUserSettings), which NuGet
// does not serve: only the members the client's ExchangeAutodiscover calls. AutodiscoverUrl sends the POX Autodiscover
// request (autodiscover.xml, Outlook response schema 2006a) to https://<domain>/ and https://autodiscover.<domain>/ and
// reads the EWS URL of the EXCH/EXPR protocol; GetUserSettings sends the SOAP GetUserSettings request
// (autodiscover.svc). The SCP lookup in Active Directory is not made (no directory here): EnableScpLookup is kept only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data {

	public enum ExchangeVersion {
		Exchange2007_SP1,
		Exchange2010,
		Exchange2010_SP1,
		Exchange2010_SP2,
		Exchange2013,
		Exchange2013_SP1
	}

	[Flags]
	public enum TraceFlags : long {
		None = 0,
		AutodiscoverRequest = 1,
		AutodiscoverResponse = 2,
		AutodiscoverConfiguration = 4,
		All = long.MaxValue
	}

	/// <summary>
	/// Says whether Autodiscover may follow a redirection to the given URL.
	/// </summary>
	public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

	/// <summary>
	/// No Autodiscover endpoint answered with the settings asked for.
	/// </summary>
	public class AutodiscoverLocalException : Exception {
		public AutodiscoverLocalException(string message) : base(message) {
		}
	}

	/// <summary>
	/// What ExchangeService and AutodiscoverService share: sign-in, tracing, proxy and certificate check of the requests.
	/// </summary>
	public abstract class ExchangeServiceBase {

		protected ExchangeServiceBase(ExchangeVersion requestedServerVersion) {
			RequestedServerVersion = requestedServerVersion;
		}

		public ExchangeVersion RequestedServerVersion { get; }

		public ExchangeCredentials Credentials { get; set; }

		public bool TraceEnabled { get; set; }

		public TraceFlags TraceFlags { get; set; }

		public ITraceListener TraceListener { get; set; }

		public IWebProxy WebProxy { get; set; }

		public bool EnableScpLookup { get; set; }

		public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

		public int Timeout { get; set; } = 100000;

		internal void Trace(TraceFlags flag, string message) {
			// With no listener set, this stub traces nothing, while the EWS Managed API falls back
			// to its own listener, which writes to the console.
			if (TraceEnabled && TraceListener != null && (TraceFlags & flag) != 0)
				TraceListener.Trace(flag.ToString(), message);
		}

		/// <summary>
		/// POSTs the XML body to the URL; the status and the answer's body (null when the server could not be reached).
		/// A redirection is not followed, its target is returned in location.
		/// </summary>
		internal string Post(string url, string contentType, string body, out HttpStatusCode status, out string location) {
			status = 0;
			location = null;
			Trace(TraceFlags.AutodiscoverRequest, url + Environment.NewLine + body);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = contentType;
			request.AllowAutoRedirect = false;
			// A null WebProxy is set as it is, which turns off any proxy, the system default
			// included. The EWS Managed API sets the proxy only when one is given.
			request.Proxy = WebProxy;
			request.Timeout = Timeout;
			request.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
			Credentials?.PrepareWebRequest(request);
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			HttpWebResponse response;
			try {
				using (Stream stream = request.GetRequestStream())
					stream.Write(bytes, 0, bytes.Length);
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (ex.Response is HttpWebResponse) {
				response = (HttpWebResponse)ex.Response;
			}
			catch (WebException ex) {
				Trace(TraceFlags.AutodiscoverResponse, url + ": " + ex.Message);
				return null;
			}
			using (response) {
				status = response.StatusCode;
				location = response.Headers[HttpResponseHeader.Location];
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					string text = reader.ReadToEnd();
					Trace(TraceFlags.AutodiscoverResponse, url + " " + (int)status + Environment.NewLine + text);
					return text;
				}
			}
		}

		/// <summary>
		/// The Autodiscover endpoints of a domain, in the order Exchange clients try them.
		/// </summary>
		internal static IEnumerable<string> Endpoints(string domain, string file) {
			// Only these two HTTPS endpoints are tried in this stub. When both fail, the EWS
			// Managed API goes on to an unauthenticated HTTP GET at the autodiscover host to look
			// for a redirection, and then to a DNS SRV lookup.
			yield return "https://" + domain + "/autodiscover/" + file;
			yield return "https://autodiscover." + domain + "/autodiscover/" + file;
		}

		internal static string DomainOf(string emailAddress) {
			int at = emailAddress.LastIndexOf('@');
			if (at < 0 || at == emailAddress.Length - 1)
				throw new ArgumentException("The e-mail address is not valid.", nameof(emailAddress));
			return emailAddress.Substring(at + 1);
		}
	}

	/// <summary>
	/// An EWS connection; here only its Autodiscover (AutodiscoverUrl → Url).
	/// </summary>
	public sealed class ExchangeService : ExchangeServiceBase {

		private const string ResponseSchema = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";
		private const int MaxRedirections = 10;

		public ExchangeService(ExchangeVersion requestedServerVersion) : base(requestedServerVersion) {
		}

		public bool TraceEnablePrettyPrinting { get; set; }

		public Uri Url { get; set; }

		public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback) {
			Queue<string> urls = new Queue<string>(Endpoints(DomainOf(emailAddress), "autodiscover.xml"));
			for (int hops = 0; urls.Count > 0 && hops < MaxRedirections + 2; hops++) {
				string url = urls.Dequeue();
				string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Autodiscover xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006\">"
					+ "<Request><EMailAddress>" + System.Security.SecurityElement.Escape(emailAddress) + "</EMailAddress><AcceptableResponseSchema>" + ResponseSchema
					+ "</AcceptableResponseSchema></Request></Autodiscover>";
				string answer = Post(url, "text/xml; charset=utf-8", body, out HttpStatusCode status, out string location);
				if (answer == null)
					continue;
				if ((int)status >= 300 && (int)status < 400 && location != null) {
					// A null callback lets every redirection through in this stub, unlike the EWS
					// Managed API, whose default check throws AutodiscoverLocalException on a
					// redirection. A rejected redirection here is skipped and the endpoints still
					// queued are tried.
					if (validateRedirectionUrlCallback == null || validateRedirectionUrlCallback(location))
						urls = new Queue<string>(new[] { location });
					continue;
				}
				if (status != HttpStatusCode.OK)
					continue;
				XElement account;
				try {
					account = XDocument.Parse(answer).Descendants().FirstOrDefault(e => e.Name.LocalName == "Account");
				}
				catch (System.Xml.XmlException) {
					continue;
				}
				if (account == null)
					continue;
				string action = Child(account, "Action");
				if (string.Equals(action, "redirectAddr", StringComparison.OrdinalIgnoreCase) && Child(account, "RedirectAddr") != null) {
					emailAddress = Child(account, "RedirectAddr");
					urls = new Queue<string>(Endpoints(DomainOf(emailAddress), "autodiscover.xml"));
					continue;
				}
				if (string.Equals(action, "redirectUrl", StringComparison.OrdinalIgnoreCase) && Child(account, "RedirectUrl") != null) {
					string target = Child(account, "RedirectUrl");
					if (validateRedirectionUrlCallback == null || validateRedirectionUrlCallback(target))
						urls = new Queue<string>(new[] { target });
					continue;
				}
				foreach (string type in new[] { "EXCH", "EXPR" }) {
					XElement protocol = account.Elements().FirstOrDefault(e => e.Name.LocalName == "Protocol" && Child(e, "Type") == type && Child(e, "EwsUrl") != null);
					if (protocol != null) {
						Url = new Uri(Child(protocol, "EwsUrl"));
						return;
					}
				}
			}
			throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
		}

		internal static string Child(XElement element, string localName) {
			return element.Elements().FirstOrDefault(e => e.Name.LocalName == localName)?.Value;
		}
	}
}

namespace Microsoft.Exchange.WebServices.Autodiscover {

	using Microsoft.Exchange.WebServices.Data;

	public enum UserSettingName {
		UserDisplayName,
		UserDN,
		ExternalEwsUrl,
		InternalEwsUrl,
		InternalRpcClientServer,
		PublicFolderInformation,
		SmtpAddress
	}

	public enum AutodiscoverErrorCode {
		NoError,
		RedirectAddress,
		RedirectUrl,
		InvalidUser,
		InvalidRequest,
		InvalidSetting,
		SettingIsNotAvailable,
		ServerBusy,
		InvalidDomain,
		NotFederated,
		InternalServerError
	}

	/// <summary>
	/// The answer to GetUserSettings for one user: its error code and the settings the server returned.
	/// </summary>
	public sealed class GetUserSettingsResponse {

		public AutodiscoverErrorCode ErrorCode { get; internal set; }

		public string ErrorMessage { get; internal set; }

		public string RedirectTarget { get; internal set; }

		public IDictionary<UserSettingName, object> Settings { get; } = new Dictionary<UserSettingName, object>();

		public bool TryGetSettingValue<T>(UserSettingName setting, out T value) {
			if (Settings.TryGetValue(setting, out object found) && found is T typed) {
				value = typed;
				return true;
			}
			value = default(T);
			return false;
		}
	}

	/// <summary>
	/// The SOAP Autodiscover service (autodiscover.svc) of a domain.
	/// </summary>
	public sealed class AutodiscoverService : ExchangeServiceBase {

		private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string Ns = "http://schemas.microsoft.com/exchange/2010/Autodiscover";
		private const string Wsa = "http://www.w3.org/2005/08/addressing";

		public AutodiscoverService(ExchangeVersion requestedServerVersion) : base(requestedServerVersion) {
		}

		public string Domain { get; set; }

		public AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback { get; set; }

		public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames) {
			IEnumerable<string> urls = Endpoints(Domain ?? DomainOf(userSmtpAddress), "autodiscover.svc");
			foreach (string start in urls) {
				string url = start;
				for (int hops = 0; hops < 10; hops++) {
					string answer = Post(url, "text/xml; charset=utf-8", Request(url, userSmtpAddress, userSettingNames), out HttpStatusCode status, out string location);
					if (answer == null)
						break;
					if ((int)status >= 300 && (int)status < 400 && location != null && (RedirectionUrlValidationCallback == null || RedirectionUrlValidationCallback(location))) {
						url = location;
						continue;
					}
					if (status != HttpStatusCode.OK)
						break;
					GetUserSettingsResponse response = Parse(answer);
					if (response == null)
						break;
					if (response.ErrorCode == AutodiscoverErrorCode.RedirectAddress && !string.IsNullOrEmpty(response.RedirectTarget)) {
						userSmtpAddress = response.RedirectTarget;
						continue;
					}
					if (response.ErrorCode == AutodiscoverErrorCode.RedirectUrl && !string.IsNullOrEmpty(response.RedirectTarget)
						&& (RedirectionUrlValidationCallback == null || RedirectionUrlValidationCallback(response.RedirectTarget))) {
						url = response.RedirectTarget;
						continue;
					}
					return response;
				}
			}
			throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
		}

		private string Request(string url, string userSmtpAddress, UserSettingName[] names) {
			XNamespace soap = Soap, a = Ns, wsa = Wsa;
			XElement envelope = new XElement(soap + "Envelope",
				new XAttribute(XNamespace.Xmlns + "soap", Soap), new XAttribute(XNamespace.Xmlns + "a", Ns), new XAttribute(XNamespace.Xmlns + "wsa", Wsa),
				new XElement(soap + "Header",
					new XElement(a + "RequestedServerVersion", RequestedServerVersion.ToString()),
					new XElement(wsa + "Action", "http://schemas.microsoft.com/exchange/2010/Autodiscover/Autodiscover/GetUserSettings"),
					new XElement(wsa + "To", url)),
				new XElement(soap + "Body",
					new XElement(a + "GetUserSettingsRequestMessage",
						new XElement(a + "Request",
							new XElement(a + "Users", new XElement(a + "User", new XElement(a + "Mailbox", userSmtpAddress))),
							new XElement(a + "RequestedSettings", names.Select(n => new XElement(a + "Setting", n.ToString())))))));
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting);
		}

		private static GetUserSettingsResponse Parse(string answer) {
			XDocument document;
			try {
				document = XDocument.Parse(answer);
			}
			catch (System.Xml.XmlException) {
				return null;
			}
			XElement user = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "UserResponse");
			if (user == null)
				return null;
			GetUserSettingsResponse response = new GetUserSettingsResponse();
			Enum.TryParse(ExchangeService.Child(user, "ErrorCode"), out AutodiscoverErrorCode code);
			response.ErrorCode = code;
			response.ErrorMessage = ExchangeService.Child(user, "ErrorMessage");
			response.RedirectTarget = ExchangeService.Child(user, "RedirectTarget");
			foreach (XElement setting in user.Descendants().Where(e => e.Name.LocalName == "UserSetting")) {
				if (Enum.TryParse(ExchangeService.Child(setting, "Name"), out UserSettingName name))
					response.Settings[name] = ExchangeService.Child(setting, "Value");
			}
			return response;
		}
	}
}
