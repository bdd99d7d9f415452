/*
 * Holds the state of one OpenID Connect sign-in attempt: a random session ID and nonce created on
 * construction, the client details supplied when the attempt starts, and the outcome recorded
 * later. The factory creates it in the in-progress state. SessionError moves it to failed, and
 * SessionSuccess moves it to authenticated with the resulting user and server session. The ID,
 * nonce, type and expiry never change after construction.
 */
using System;
using IdentityModel.Client;
using RalviRio.Common.Communication;
using RalviRio.Core;

namespace RalviRio.ServiceFoundation.Authentication
{
	internal sealed class AuthenticationSession
	{
		private readonly MSBinaryString _sessionId;
		private readonly string _nonce;
		private readonly AuthenticationSessionType _type;
		/// <summary>
		/// Set once to fifteen minutes after construction. This class never checks it;
		/// AuthenticationSessionManager removes the session once that time has passed.
		/// </summary>
		private readonly DateTime _validUntil;
		private AuthenticationSessionState _state;
		private string _username;
		/// <summary>
		/// Null until SessionSuccess records the server session for the signed-in user, and it may
		/// stay null even then because the argument is nullable.
		/// </summary>
		private MSBinaryString? _ralviRioSessionId;
		private RemoteInfo _remoteInfo;
		private string _clientCulture;
		private string _clientUICulture;
		private string _userAgent;
		private string _machineName;
		private string _tokenAudience;
		/// <summary>
		/// One of only two properties with a public setter, so callers can change it after the
		/// session is created.
		/// </summary>
		private string _webAppRedirectUrl;
		private string _openIdError;
		private bool _testSession;
		private DiscoveryDocumentResponse _discoveryDocumentResponse;

		public MSBinaryString SessionId
		{
			get
			{
				return _sessionId;
			}
		}

		public string Nonce
		{
			get
			{
				return _nonce;
			}
		}

		public AuthenticationSessionType Type
		{
			get
			{
				return _type;
			}
		}

		public DateTime ValidUntil
		{
			get
			{
				return _validUntil;
			}
		}

		public AuthenticationSessionState State
		{
			get
			{
				return _state;
			}
			private set
			{
				_state = value;
			}
		}

		public string Username
		{
			get
			{
				return _username;
			}
			private set
			{
				_username = value;
			}
		}

		public MSBinaryString? RalviRioSessionId
		{
			get
			{
				return _ralviRioSessionId;
			}
			private set
			{
				_ralviRioSessionId = value;
			}
		}

		public RemoteInfo RemoteInfo
		{
			get
			{
				return _remoteInfo;
			}
			private set
			{
				_remoteInfo = value;
			}
		}

		public string ClientCulture
		{
			get
			{
				return _clientCulture;
			}
			private set
			{
				_clientCulture = value;
			}
		}

		public string ClientUICulture
		{
			get
			{
				return _clientUICulture;
			}
			private set
			{
				_clientUICulture = value;
			}
		}

		public string UserAgent
		{
			get
			{
				return _userAgent;
			}
			private set
			{
				_userAgent = value;
			}
		}

		public string MachineName
		{
			get
			{
				return _machineName;
			}
			private set
			{
				_machineName = value;
			}
		}

		public string TokenAudience
		{
			get
			{
				return _tokenAudience;
			}
			private set
			{
				_tokenAudience = value;
			}
		}

		public string WebAppRedirectUrl
		{
			get
			{
				return _webAppRedirectUrl;
			}
			set
			{
				_webAppRedirectUrl = value;
			}
		}

		public string OpenIDError
		{
			get
			{
				return _openIdError;
			}
			set
			{
				_openIdError = value;
			}
		}

		public bool TestSession
		{
			get
			{
				return _testSession;
			}
			private set
			{
				_testSession = value;
			}
		}

		public DiscoveryDocumentResponse DiscoveryDocumentResponse
		{
			get
			{
				return _discoveryDocumentResponse;
			}
			private set
			{
				_discoveryDocumentResponse = value;
			}
		}

		public AuthenticationSession(AuthenticationSessionType authenticationSessionType)
		{
			_type = authenticationSessionType;
			// The session ID comes from 20 random bytes and the nonce from a separate 32 random
			// bytes, so neither can be derived from the other. The ID is also the key under which
			// the manager stores the session.
			_sessionId = new MSBinaryString(CryptographyProvider.GenerateRandomData(20));
			_nonce = Common.Tools.BinaryToUrlEncodedBase64String(CryptographyProvider.GenerateRandomData(32));
			_validUntil = DateTime.UtcNow.AddMinutes(15);
		}

		public static AuthenticationSession CreateOpenIDConnectAuthenticationSession(
			RemoteInfo remoteInfo,
			string username,
			string clientCulture,
			string clientUICulture,
			string userAgentDescription,
			string machineName,
			DiscoveryDocumentResponse discoveryDocumentResponse,
			string tokenAudience,
			string webAppRedirectUrl,
			bool testSession)
		{
			// The object initializer uses the private setters, so these values can be set only
			// here and, for state and result, in the two methods below.
			return new AuthenticationSession(AuthenticationSessionType.OpenIDConnect)
			{
				RemoteInfo = remoteInfo,
				State = AuthenticationSessionState.OpenIDConnectInProgress,
				Username = username,
				ClientCulture = clientCulture,
				ClientUICulture = clientUICulture,
				MachineName = machineName,
				UserAgent = userAgentDescription,
				DiscoveryDocumentResponse = discoveryDocumentResponse,
				TokenAudience = tokenAudience,
				WebAppRedirectUrl = webAppRedirectUrl,
				TestSession = testSession
			};
		}

		/// <summary>
		/// Records the failure with a null error text when none is given; Username and
		/// RalviRioSessionId are left as they were.
		/// </summary>
		public void SessionError(string openidError = null)
		{
			State = AuthenticationSessionState.OpenIDConnectFailed;
			OpenIDError = openidError;
		}

		/// <summary>
		/// Username is overwritten with the one established by sign-in, which may differ from the
		/// one given when the session was created.
		/// </summary>
		public void SessionSuccess(string username, MSBinaryString? ralviRioSessionId)
		{
			Username = username;
			RalviRioSessionId = ralviRioSessionId;
			State = AuthenticationSessionState.OpenIDAuthenticated;
		}
	}
}
