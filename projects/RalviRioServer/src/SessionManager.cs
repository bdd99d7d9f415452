/*
 * Keeps pending authentication sessions in memory, keyed by session id, for lookup, creation and
 * removal from any thread. A background thread wakes every 60 seconds and drops sessions whose
 * ValidUntil has passed. It keeps doing so until Dispose signals it to stop.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Duende.IdentityModel.Client;
using RalviRio.Core;

internal sealed class SessionManager : ISessionStore, IDisposable
{
	private bool disposedValue;

	private readonly ConcurrentDictionary<MSBinaryString, AuthenticationSession3> sessions = new ConcurrentDictionary<MSBinaryString, AuthenticationSession3>();

	private readonly ManualResetEvent disposedEvent = new ManualResetEvent(initialState: false);

	public SessionManager()
	{
		// A new Thread is a foreground thread, so it keeps the process alive until Dispose sets
		// disposedEvent.
		new Thread(Heartbeat).Start();
	}

	private void Heartbeat()
	{
		while (!disposedEvent.WaitOne(60000))
		{
			// Expired keys are copied to an array before removal; a session removed elsewhere in
			// the meantime is simply skipped by TryRemove.
			foreach (MSBinaryString item in (from x in sessions
				where x.Value.ValidUntil < DateTime.UtcNow
				select x.Key).ToArray())
			{
				sessions.TryRemove(item, out var _);
			}
		}
	}

	public bool TryGetSession(MSBinaryString sessionId, out AuthenticationSession3 session)
	{
		if (sessions.TryGetValue(sessionId, out session))
		{
			return true;
		}
		session = null;
		return false;
	}

	public AuthenticationSession3 CreateOpenIDConnectSession(RemoteClientInfo remoteInfo, string username, string clientCulture, string clientUICulture, string userAgent, string machineName, DiscoveryDocumentResponse discoveryDocumentResponse, string tokenAudience, string webAppRedirectUrl, bool testSession)
	{
		AuthenticationSession3 session = AuthenticationSession3.CreateForOpenIDConnect(remoteInfo, username, clientCulture, clientUICulture, userAgent, machineName, discoveryDocumentResponse, tokenAudience, webAppRedirectUrl, testSession);
		sessions.TryAdd(session.SessionId, session);
		return session;
	}

	public bool TryRemoveSession(MSBinaryString sessionId)
	{
		AuthenticationSession3 value;
		return sessions.TryRemove(sessionId, out value);
	}

	protected void Dispose(bool disposing)
	{
		// Runs only once; setting the event ends Heartbeat's wait and its loop.
		if (!disposedValue)
		{
			if (disposing)
			{
				disposedEvent.Set();
				sessions.Clear();
			}
			disposedValue = true;
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
	}
}
