// Stand-in for the credentials of the EWS Managed API (Microsoft.Exchange.WebServices.Data), which NuGet does not
// serve: the client's copy, with the members the client's connectors use. No Exchange server can be had here.
using System.Net;

namespace Microsoft.Exchange.WebServices.Data {

	/// <summary>
	/// How a request to Exchange Web Services signs in.
	/// </summary>
	public abstract class ExchangeCredentials {

		/// <summary>
		/// Puts the credentials on a request.
		/// </summary>
		internal abstract void PrepareWebRequest(HttpWebRequest request);

		public static implicit operator ExchangeCredentials(NetworkCredential credentials) {
			return new WebCredentials(credentials);
		}
	}

	/// <summary>
	/// User name and password (basic, NTLM or Negotiate).
	/// </summary>
	public sealed class WebCredentials : ExchangeCredentials {

		public WebCredentials(string username, string password) : this(new NetworkCredential(username, password)) {
		}

		public WebCredentials(string username, string password, string domain) : this(new NetworkCredential(username, password, domain)) {
		}

		public WebCredentials(ICredentials credentials) {
			Credentials = credentials;
		}

		public ICredentials Credentials { get; }

		internal override void PrepareWebRequest(HttpWebRequest request) {
			request.Credentials = Credentials;
		}
	}

	/// <summary>
	/// An OAuth access token, sent as bearer token.
	/// </summary>
	public sealed class OAuthCredentials : ExchangeCredentials {

		private readonly string token;

		public OAuthCredentials(string token) {
			this.token = token;
		}

		internal override void PrepareWebRequest(HttpWebRequest request) {
			request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
		}
	}

	/// <summary>
	/// Receives the trace of the EWS requests and responses.
	/// </summary>
	public interface ITraceListener {
		void Trace(string traceType, string traceMessage);
	}
}
