/*
 * Wraps a remote store session for the IMAP side, and every remote call goes through Invoke with
 * the session ID and client endpoint. A timer sends a keep-alive once a minute until the server
 * rejects the login or Dispose runs. GetFolders lists INBOX plus every folder under the user's
 * root, mapped to IMAP names. GetFolder opens one folder's contents through the provider. After
 * Dispose, Invoke, GetFolders and GetFolder throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;

sealed class StoreSession : IImapConnection, IDisposable {

	private ServiceClient2 serviceClient;
	private MSBinaryString sessionID;
	private bool isDisposed;
	private ConnectionInfo remoteInfo;
	private FolderContentsProvider folderContentsProvider;

	public bool ImapConnectionLogEnabled { get; private set; }

	public StoreSession (ServiceClient2 serviceClient, MSBinaryString sessionID, IPEndPoint remoteEndPoint, FolderContentsProvider folderContentsProvider, bool imapConnectionLogEnabled) {
		if (serviceClient == null) {
			throw new ArgumentNullException ("serviceClient");
		}
		if (sessionID.Equals (Guid.Empty)) {
			throw new ArgumentOutOfRangeException ("sessionID");
		}
		if (remoteEndPoint == null) {
			throw new ArgumentNullException ("remoteEndPoint");
		}
		if (folderContentsProvider == null) {
			throw new ArgumentNullException ("folderContentsProvider");
		}

		this.serviceClient = serviceClient;
		this.sessionID = sessionID;
		this.remoteInfo = new ConnectionInfo () {
			RemoteEndPoint = remoteEndPoint,
		};
		this.folderContentsProvider = folderContentsProvider;

		ImapConnectionLogEnabled = imapConnectionLogEnabled;

		// The first tick comes one interval after construction, then one comes every interval.
		this._keepAliveTimer = new Timer (
			KeepAliveTimerCallBack, 
			null,
			keepAliveInterval,
			keepAliveInterval);

	}
	private Timer _keepAliveTimer;
	/// <summary>
	/// Milliseconds, so one minute.
	/// </summary>
	private const int keepAliveInterval = 60000;
	private bool keepAliveTimerCallBackRunning;

	private void KeepAliveTimerCallBack (object state) {

		// Skips a tick while the previous keep-alive is still running, so slow calls don't pile
		// up.
		if (this.keepAliveTimerCallBackRunning) {
			return;
		}
		this.keepAliveTimerCallBackRunning = true;

		try {
			Invoke ((s) => {
				s.SessionKeepAlive ();
			});
		} catch (ServerLoginFailedException sex) {
			// A rejected login means the session is gone, so the timer is stopped for good instead
			// of retrying every minute.
			DisposeHelper.SafeDisposeAndNull (ref this._keepAliveTimer);
			Logger.Info (
				"Session no longer valid. Stopped KeepAlive", sex
			);
		} catch (Exception ex) {
			Logger.Exception ("Session KeepAlive failed.", ex);
		} finally {
			this.keepAliveTimerCallBackRunning = false;
		}
	}

	public void Dispose () {
		// The timer is stopped before logout so no keep-alive runs against a session being closed;
		// logout failures are logged, not thrown.
		DisposeHelper.SafeDisposeAndNull (ref this._keepAliveTimer);
		if (this.serviceClient != null) {
			try {
				Invoke ((s) => {
					s.SessionLogout ();
				});
			} catch (Exception ex) {
				Logger.Exception ("StoreSession.Dispose:SessionLogout", ex);
			}
		}
		this.serviceClient = null;
		this.isDisposed = true;
	}

	public void Invoke (Action<SessionContext> action) {
		if (this.isDisposed) {
			throw new ObjectDisposedException ("StoreSession");
		}

		this.serviceClient.SessionInvoke (new RemoteClientInfo (this.remoteInfo.RemoteEndPoint), this.sessionID, action);
	}

	public string[] GetFolders () {
		if (this.isDisposed) {
			throw new ObjectDisposedException ("StoreSession");
		}

		try {
			string rootFolderFullName;
			bool userIsAdmin = false;
			string userName = null;
			Invoke ((s) => {
				userIsAdmin = s.SessionGetUserIsAdmin ();
				userName = s.SessionGetUserName ();
			});
			string folderPrefix;
			// Admins list folders under a root named by their encoded user name, and that name
			// plus "/" is prefixed to each child's full name.
			if (userIsAdmin) {
				rootFolderFullName = FolderPath.EncodePart(userName);
				folderPrefix = rootFolderFullName + "/";
			} else {
				rootFolderFullName = null;
				folderPrefix = string.Empty;
			}

			FolderTreeNode folders = null;
			Invoke ((s) => {
				folders = s.FolderGetChildFolders (rootFolderFullName, Int32.MaxValue, true);
			});

			var result = new List<string> ();
			// INBOX is always listed first; GetFolder maps it to an empty folder.
			result.Add ("INBOX");
			foreach (FolderTreeNode folder in folders.GetAllFolders ()) {
				string folderName = folderPrefix + (folder.FullName ?? String.Empty);
				// Drops entries whose prefixed name is empty, such as a node with no full name
				// when there is no prefix.
				if (folderName.Length > 0) {
					result.Add (ImapFolderNames.RalviRioFolderToImapFolder (folderName));
				}
			}

			return result.ToArray ();
		} catch (Exception ex) {
			// Any failure gives an empty list rather than an exception.
			Logger.Exception ("StoreSession.GetFolders", ex);
			return new string[0];
		}
	}

	public IImapFolder GetFolder (string name) {
		if (this.isDisposed) {
			throw new ObjectDisposedException ("StoreSession");
		}

		try {
			// Matches INBOX in any letter case.
			if (String.Compare (name, "INBOX", StringComparison.OrdinalIgnoreCase) == 0) {
				return new EmptyStoreFolder ();
			}

			string folder = ImapFolderNames.ImapFolderToRalviRioFolder (name);
			if (folder == null) {
				// Null means the name does not map to a store folder.
				return null;
			}

			MailboxContext folderContents = null;
			Invoke ((s) => {
				folderContents = this.folderContentsProvider.GetFolderContents (s, folder);
			});
			// The folder keeps this session so its contents can be handed back through
			// ReleaseFolderContents.
			return new StoreFolder (this, folderContents);
		} catch (Exception ex) {
			Logger.Exception ("StoreSession.GetFolder", ex);
			return null;
		}
	}

	public void ReleaseFolderContents (MailboxContext folderContents) {
		this.folderContentsProvider.ReleaseFolderContents (folderContents);
	}

}
