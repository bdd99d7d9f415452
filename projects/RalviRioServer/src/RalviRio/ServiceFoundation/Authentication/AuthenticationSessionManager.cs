/*
 * Keeps pending OpenID Connect authentication sessions in a concurrent dictionary keyed by session
 * ID, and runs a thread that drops expired ones. Sessions are added when created, then looked up
 * or removed by callers, and swept once a minute. Dispose stops the sweep and empties the store.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using RalviRio.Common.Communication;
using RalviRio.Core;
using RalviRio.Globalization;

namespace RalviRio.ServiceFoundation.Authentication
{
	internal sealed class AuthenticationSessionManager : IInitializableComponent, IDisposable
	{
		private bool _disposed;
		private readonly ConcurrentDictionary<MSBinaryString, AuthenticationSession> _authenticationSessions = new ConcurrentDictionary<MSBinaryString, AuthenticationSession>();
		private readonly ManualResetEvent _workerShutdownTrigger = new ManualResetEvent(false);

		public AuthenticationSessionManager()
		{
			// The sweep thread starts as soon as the manager is constructed and runs until Dispose
			// sets the shutdown trigger.
			new Thread(WorkerThread).Start();
		}

		private void WorkerThread()
		{
			// WaitOne returns false after each 60-second timeout, which runs a sweep, and true
			// once shutdown is signaled, which ends the loop. A session whose ValidUntil passes
			// just after a sweep therefore stays for almost another minute.
			while (!_workerShutdownTrigger.WaitOne(60 * 1000))
			{
				MSBinaryString[] keys = _authenticationSessions.Where(entry => entry.Value.ValidUntil < DateTime.UtcNow).Select(entry => entry.Key).ToArray();

				foreach (MSBinaryString key in keys)
				{
					AuthenticationSession removedSession;
					_authenticationSessions.TryRemove(key, out removedSession);
				}
			}
		}

		/// <summary>
		/// Expiry is not checked here, so a session past ValidUntil is still returned until the
		/// next sweep removes it.
		/// </summary>
		public bool TryGetAuthenticationSession(MSBinaryString authSessionId, out AuthenticationSession authenticationSession)
		{
			if (_authenticationSessions.TryGetValue(authSessionId, out authenticationSession))
			{
				return true;
			}

			authenticationSession = null;
			return false;
		}

		public AuthenticationSession CreateOpenIDConnectAuthenticationSession(RemoteInfo remoteInfo, string username, string clientCulture, string clientUICulture, string userAgentDescription, string machineName, IdentityModel.Client.DiscoveryDocumentResponse discoveryDocumentResponse, string tokenAudience, string webAppRedirectUrl, bool testSession)
		{
			AuthenticationSession authenticationSession = AuthenticationSession.CreateOpenIDConnectAuthenticationSession(remoteInfo, username, clientCulture, clientUICulture, userAgentDescription, machineName, discoveryDocumentResponse, tokenAudience, webAppRedirectUrl, testSession);

			_authenticationSessions.TryAdd(authenticationSession.SessionId, authenticationSession);

			return authenticationSession;
		}

		public bool RemoveAuthenticationSession(MSBinaryString authenticationSessionId)
		{
			AuthenticationSession authenticationSession;

			return _authenticationSessions.TryRemove(authenticationSessionId, out authenticationSession);
		}

		protected void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					_workerShutdownTrigger.Set();
					_authenticationSessions.Clear();
				}

				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}
}
