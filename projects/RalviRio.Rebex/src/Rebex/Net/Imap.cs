/*
 * Implements the wire-level side of an IMAP client session: sending tagged command lines, reading
 * response lines whose trailing {n} literals are pulled off the socket as raw byte arrays, opening
 * the connection with optional implicit TLS or STARTTLS, reading the greeting and capabilities,
 * and logging out. Connect overloads funnel into ConnectInternal for argument checks and then
 * ConnectSync, which picks an address, waits for the greeting, parses capabilities and classifies
 * the server. Fetch builds the FETCH item list and optionally streams each message to a receiver
 * as it arrives; FetchMessageList retries missing messages once. FetchViews then issues per-part
 * FETCHes and PopulateViews stores the plain and HTML text bodies on each message info.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;   // Browsable, EditorBrowsable
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;


namespace Rebex.Net
{
	public partial class Imap
	{
		///******************** LOW-LEVEL IMAP PRIMITIVES ********************\\\
		#region Low-level IMAP primitives

		string ReadLineWithLiterals(string command, ArrayList literals)
		{
			// The first line decides whether any literal follows; a line without a trailing '}' is
			// returned as is, and an empty line is a protocol error.
			string line = this.ReadLine();
			if (line.Length < 1)
			{
				throw new ImapException("Invalid IMAP response.", ImapExceptionStatus.ServerProtocolViolation);
			}

			if (!line.EndsWith("}"))
				return line;

			StringBuilder sb = new StringBuilder();

			int index, count;
			bool progress;
			byte[] bytes;

			// Each pass handles one literal: the {n} marker at the end of the current line is
			// replaced by {k}, where k is the literal's index in the caller's list, and the next
			// line read continues the same logical response. For example "* 1 FETCH (BODY[] {342}"
			// with an empty list becomes "* 1 FETCH (BODY[] {0}" plus 342 bytes at literals[0].
			while (line.EndsWith("}"))
			{
				// Searches backwards from before the final '}' so the last '{' on the line is
				// taken, and the check below requires that no other '}' sits between it and the
				// end.
				index = line.LastIndexOf('{', line.Length - 2);
				if (index < 0)
					throw new ImapException("Server response contains invalid literal.", ImapExceptionStatus.ServerProtocolViolation);
				if (line.IndexOf('}', index + 1) != line.Length - 1)
					throw new ImapException("Server response contains invalid literal.", ImapExceptionStatus.ServerProtocolViolation);

				try
				{
					// The digits between the braces give the byte count; a count that does not
					// parse or overflows Int32 falls back to 0 and is treated as an empty literal
					// rather than an error.
					count = int.Parse(line.Substring(index + 1, line.Length - index - 2), CultureInfo.InvariantCulture);
				}
				catch (OverflowException)
				{
					count = 0;
				}
				catch (FormatException)
				{
					count = 0;
				}

				if (count < 0)
					throw new ImapException("Server response contains invalid literal.", ImapExceptionStatus.ServerProtocolViolation);

				if (count > 0)
				{
					// different behavior for message
					progress = false;
					// Progress events are raised only for message downloads (FETCH or UID FETCH)
					// whose literal is larger than 128 bytes, so small header or flag literals do
					// not flood listeners.
					if (command == "FETCH" || command == "UID FETCH")
					{
						if (count > 128)
						{
							progress = true;
						}
					}

					int done = 0;
					if (progress)
					{
						SetTransferState(ImapTransferState.Downloading, count);
					}

					try
					{
						bytes = new byte[count];
						// Reads in chunks of at most 65536 bytes, resetting the timeout before
						// each chunk so a long transfer that keeps moving is not cut off; progress
						// reports the running total, the chunk size and the full count.
						while (done < count)
						{
							this.ResetTimeout();
							int got = _socket.ReceiveData(bytes, done, Math.Min(65536, count - done));
							done += got;
							if (progress)
							{
								RaiseTransferProgress(done, got, count);
							}
						}
					}
					catch (ImapException ex)
					{
						// A closed connection or a socket failure tears the session down before
						// the error propagates; socket errors are rewrapped as ImapException with
						// SocketError status.
						if (ex.Status == ImapExceptionStatus.ConnectionClosed)
							this.Shutdown();
						throw;
					}
					catch (SocketException ex)
					{
						this.Shutdown();
						throw new ImapException(ex.Message, ex, ImapExceptionStatus.SocketError);
					}
					finally
					{
						// Runs in finally so the transfer state always returns to None, even when
						// the read fails part way through.
						if (progress)
						{
							SetTransferState(ImapTransferState.None, 0);
						}
					}

					this.ReportResponseRead(count);
				}
				else
				{
					// A zero-length literal still gets a slot in the list so placeholder indexes
					// stay aligned with list positions.
					bytes = new byte[0];
				}

				line = line.Substring(0, index) + "{" + literals.Count + "}";
				sb.Append(line);
				literals.Add(bytes);

				line = this.ReadLine();
			}

			// The final line has no literal marker and closes the logical response; the parts are
			// joined without any separator.
			sb.Append(line);
			return sb.ToString();
		}

		private void WriteLine(string line)
		{
			// Without a separate report line the full command text is logged as sent.
			WriteLine(line, null);
		}

		/// <summary>
		/// When reportLine is given, the logger hides sensitive data during the send and the report
		/// line is logged instead of the real one, which keeps credentials out of the log.
		/// </summary>
		private void WriteLine(string line, string reportLine)
		{
			try
			{
				this.SetState(ImapState.Sending);

				// update last netActivity
				this.ResetTimeout();

				// Every command is terminated with CRLF and encoded with the session's _encoding.
				byte[] data = _encoding.GetBytes(line + "\r\n");

				using (this.Logger.HideSensitiveData(reportLine != null))
				{
					_socket.SendData(data, 0, data.Length);
				}

				if (reportLine != null)
				{
					ReportCommandSent(reportLine);
				}
				else
				{
					ReportCommandSent(line);
				}

				// After a successful send the state moves to Reading, since a response is expected
				// next.
				this.SetState(ImapState.Reading);
			}
			catch (ImapException ex)
			{
				if (ex.Status == ImapExceptionStatus.ConnectionClosed)
					this.Shutdown();
				throw;
			}
			catch (SocketException ex)
			{
				this.Shutdown();
				throw new ImapException(ex.Message, ex, ImapExceptionStatus.SocketError);
			}
		}

		private string ReadLine()
		{
			try
			{
				// Same error policy as WriteLine: a closed connection or socket error shuts the
				// session down before rethrowing.
				this.SetState(ImapState.Reading);

				// update last netActivity
				this.ResetTimeout();

				// read the line
				int overflow;
				// The overflow value from ReceiveLine is not used here.
				string line = _socket.ReceiveLine(out overflow);

				this.ReportResponseRead(line);

				return line;
			}
			catch (ImapException ex)
			{
				if (ex.Status == ImapExceptionStatus.ConnectionClosed)
					this.Shutdown();
				throw;
			}
			catch (SocketException ex)
			{
				this.Shutdown();
				throw new ImapException(ex.Message, ex, ImapExceptionStatus.SocketError);
			}
		}

		string GetNextCommandId()
		{
			// Tags are "R" followed by the counter in five-digit upper-case hex, and the counter
			// advances after use; for example a counter of 26 yields "R0001A" and then becomes 27.
			return StringUtil.Format("{0}{1:X5}", "R", _currentTag++);
		}

		#endregion


		///*********************** STATE-LESS METHODS ************************\\\
		#region State-less methods

		/// <summary>
		/// Opens connection to the IMAP server.
		/// </summary>
		/// <param name="serverName">The IMAP server host name.</param>
		/// <returns>The welcome message sent by the server.</returns>
		[AsyncMethod]
		public string Connect(string serverName)
		{
			// Uses port 143, the standard unsecured IMAP port, with no TLS.
			return ConnectInternal(serverName, 143, null, SslMode.None);
		}

		/// <summary>
		///  Opens connection to the IMAP server.
		/// </summary>
		/// <param name="serverName">The IMAP server host name.</param>
		/// <param name="serverPort">The IMAP server port.</param>
		/// <returns>The welcome message sent by the server.</returns>
		[AsyncMethod]
		public string Connect(string serverName, int serverPort)
		{
			return ConnectInternal(serverName, serverPort, null, SslMode.None);
		}

		/// <summary>
		///  Opens connection to the IMAP server.
		/// </summary>
		/// <param name="serverName">The IMAP server host name.</param>
		/// <param name="serverPort">The IMAP server port.</param>
		/// <param name="parameters">The TLS parameters for secured connections.</param>
		/// <param name="security">IMAP security.</param>
		/// <returns>The welcome message sent by the server.</returns>
		[AsyncMethod(OldStyleOnly = true)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("This overload of the Connect method has been deprecated and will be removed. Use another variant and specify parameters using Settings object instead.", true)]
		public string Connect(string serverName, int serverPort, TlsParameters parameters, ImapSecurity security)
		{
			// The cast converts ImapSecurity to SslMode by underlying numeric value.
			return ConnectInternal(serverName, serverPort, parameters, (SslMode)security);
		}

		/// <summary>
		/// Opens connection to the IMAP server.
		/// </summary>
		/// <param name="serverName">The IMAP server host name.</param>
		/// <param name="security">IMAP security.</param>
		/// <returns>The welcome message sent by the server.</returns>
		[AsyncMethod]
		public string Connect(string serverName, SslMode security)
		{
			// Port 0 tells ConnectInternal to choose the default port for the given security mode.
			return ConnectInternal(serverName, 0, null, security);
		}

		/// <summary>
		/// Opens connection to the IMAP server.
		/// </summary>
		/// <param name="serverName">The IMAP server host name.</param>
		/// <param name="serverPort">The IMAP server port.</param>
		/// <param name="security">IMAP security.</param>
		/// <returns>The welcome message sent by the server.</returns>
		[AsyncMethod]
		public string Connect(string serverName, int serverPort, SslMode security)
		{
			return ConnectInternal(serverName, serverPort, null, security);
		}

		[AsyncMethod]
		internal string ConnectInternal(string serverName, int serverPort, TlsParameters parameters, SslMode security)
		{
			if (serverName == null)
				throw new ArgumentNullException("serverName");
			serverName = serverName.Trim();
			if (serverName.Length == 0)
				throw new ArgumentException("Hostname cannot be empty.", "serverName");

			// Port 0 becomes 993 for implicit TLS and 143 otherwise; this runs before the range
			// check, so 0 never reaches it.
			if (serverPort == 0)
			{
				if (security != SslMode.Implicit)
					serverPort = 143;
				else
					serverPort = 993;
			}
			// Validation order: null check, trim, empty check, default port, host syntax, port
			// range; only then is the network touched.
			if (!NetworkUtil.IsValidHost(serverName))
			{
				throw new ArgumentException("Hostname is invalid.", "serverName");
			}
			if (serverPort < 1 || serverPort > 65535)
			{
				throw Messages.CreateArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");
			}

			return ConnectSync(serverName, serverPort, parameters, security);
		}

		string ConnectSync(string serverName, int serverPort, TlsParameters parameters, SslMode security)
		{
			// The session stays locked for the whole connect sequence; on success it is unlocked
			// just before returning the welcome text.
			this.Lock();
			try
			{
				try
				{
					this.SetState(ImapState.Connecting);
					this.ResetTimeout();
					this.Log(LogLevel.Info, "Info", "Connecting to {0}:{1} using {2}.",
						serverName, serverPort, "Imap");
					LogInfo(Lib.GetInfo());

					if (_factory != null)
					{
						this.Log(LogLevel.Info, "Info", "Using proxy {0}.", _factory);
					}

					this.ServerName = serverName;
					this.ServerPort = serverPort;

					// Usually a single entry holding the host name; for the hosts GetAddressList
					// resolves it holds every resolved IP, and the loop below tries them in turn.
					IList<string> addresses = GetAddressList(_factory, serverName, serverPort);

					int attempt = 0;
					bool success = false;
					do
					{
						string address = addresses[attempt];

						if (addresses.Count > 0)
						{
							if (attempt == 0)
							{
								this.Log(LogLevel.Info, "Info", "Connecting to {0}.", address);
							}
							else
							{
								this.Log(LogLevel.Info, "Info", "Reconnecting to {0}.", address);
							}
						}

						if (attempt > 0)
							_socket.Dispose();

						_socket = new ImapSocket(this, _factory, address, serverPort);

						attempt++;
						// Only the last candidate address is allowed to fail with a closed
						// connection; earlier ones that the server closes fall through to the next
						// address.
						bool failOnClosed = attempt == addresses.Count;

						// implicit mode negotiates security first
						if (security == SslMode.Implicit)
						{
							// Implicit mode negotiates TLS before any IMAP data is read; a false
							// result means the server closed this address, so the loop moves on.
							if (!TryUpgrade(parameters, failOnClosed))
							{
								this.Log(LogLevel.Info, "Info", "Connection closed by the server.");
								continue;
							}
						}

						// wait for a data - quite clever, isn't it?
						while (true)
						{
							// Polls until greeting data is available; each empty poll gives
							// CheckTimeout a chance to end the wait.
							if (_socket.Poll(1000000))
								break;
							this.CheckTimeout();
						}

						// read data - will get only first chunk of data, which
						// is always enough for IMAP
						try
						{
							// A closed connection here also moves on to the next address unless
							// this was the last one, in which case the error propagates.
							_socket.Receive();
							success = true;
						}
						catch (ImapException ex)
						{
							if (!failOnClosed && ex.Status == ImapExceptionStatus.ConnectionClosed)
								continue;
							throw;
						}
					} while (!success);

					// switch to reading state and read multiline response
					ImapResponse response = this.ReadResponse(null, ImapResponseKind.Available, null, false);

					// process response
					this.ProcessResponse(null, response);

					// A BYE in the greeting means the server refused the session, so the socket is
					// disposed and cleared before reporting ConnectionClosed.
					if (response.FindFirstLine("BYE") != null)
					{
						_socket.Dispose();
						_socket = null;
						throw new ImapException("The server has closed the connection.",
							ImapExceptionStatus.ConnectionClosed);
					}

					// The greeting must contain an OK line; its description or parameters become
					// the welcome message below.
					ImapResponseLine line = response.FindFirstLine("OK");
					if (line == null)
					{
						_socket.Dispose();
						_socket = null;
						throw new ImapException("Unexpected IMAP response.", ImapExceptionStatus.ServerProtocolViolation);
					}

					// A PREAUTH greeting marks the session as already authenticated.
					if (response.FindFirstLine("PREAUTH") != null)
					{
						_authenticated = true;
					}

					this.SetState(ImapState.Ready);

					// look for CAPABILITY
					ImapResponseLine capabilityLine = response.FindFirstLine("OK", "CAPABILITY");

					// if the capabilities are used, store them
					if (capabilityLine != null)
					{
						// Capabilities sent inside the greeting's OK line are used directly;
						// otherwise a separate CAPABILITY command is issued.
						this.Capability(capabilityLine.Parameters);
					}
					else
					{
						// we have to ask the server for the capability
						this.Capability(null);
					}

					// _connected is set before the STARTTLS step because SecureInternal runs
					// commands on the now-open session.
					_connected = true;

					// for explicit connection, secure() must be called right
					// after CAPABILITY but before any authentication attempt
					if (security == SslMode.Explicit)
					{
						// upgrade
						SecureInternal(parameters);
					}

					// determine welcome message
					_welcome = line.Description;
					// Falls back to the line's parameters when the human-readable description is
					// empty.
					if (string.IsNullOrEmpty(_welcome))
						_welcome = line.Parameters;

					// determine server type
					if (_welcome.IndexOf("Microsoft Exchange") >= 0)
					{
						_serverType = ImapServerType.Exchange;
					}
					else if (_welcome.StartsWith("Gimap "))
					{
						_serverType = ImapServerType.Gmail;
					}
					else if (_welcome.IndexOf("QQMail") >= 0)
					{
						_serverType = ImapServerType.QQMail;
					}
					else if (_welcome.IndexOf("David.fx") >= 0)
					{
						_serverType = ImapServerType.TobitDavid;
					}
					else if (_welcome.IndexOf("Outlook.com") >= 0)
					{
						_serverType = ImapServerType.OutlookCom;
					}
					else if (_welcome.IndexOf("Axigen") >= 0)
					{
						_serverType = ImapServerType.Axigen;
					}
					else
					{
						_serverType = ImapServerType.Unknown;
					}

					// UNLOCK
					this.Unlock();

					// pick human readable part as welcome message
					if (line.Description == null || line.Description.Length == 0)
						return line.Parameters;
					// Repeats the description-or-parameters choice made for _welcome.
					return line.Description;
				}
				catch (SocketException ex)
				{
					// Socket failures are mapped to ImapException with SocketError status after
					// shutting down.
					this.Shutdown();
					throw new ImapException(ex.Message, ex, ImapExceptionStatus.SocketError);
				}
				catch (ProxySocketException ex)
				{
					this.Shutdown();
					// Proxy failure statuses are mapped one-to-one onto matching ImapException
					// statuses; any other status becomes SocketError.
					switch (ex.Status)
					{
						case ProxySocketExceptionStatus.ConnectFailure:
							throw new ImapException(ex.Message, ex, ImapExceptionStatus.ConnectFailure);
						case ProxySocketExceptionStatus.NameResolutionFailure:
							throw new ImapException(ex.Message, ex, ImapExceptionStatus.NameResolutionFailure);
						case ProxySocketExceptionStatus.ProxyNameResolutionFailure:
							throw new ImapException(ex.Message, ex, ImapExceptionStatus.ProxyNameResolutionFailure);
						case ProxySocketExceptionStatus.ConnectionClosed:
							throw new ImapException(ex.Message, ex, ImapExceptionStatus.ConnectionClosed);
						default:
							throw new ImapException(ex.Message, ex, ImapExceptionStatus.SocketError);
					}
				}
				catch
				{
					// Any other failure also shuts down the half-open session before rethrowing.
					this.Shutdown();
					throw;
				}
			}
			catch (Exception ex)
			{
				// Every failure path passes through ProcessException before being rethrown
				// unchanged.
				this.ProcessException(ex);
				throw;
			}
		}

		private static string[] GetAddressList(ISocketFactory factory, string serverName, int serverPort)
		{
			// detect Microsoft Hotmail servers, but only if proxy
			// didn't change socket layout
			bool resolve = false;
			// Only host names containing "office365." or ending with "outlook.com" are expanded
			// into their resolved IP addresses, and only when there is no socket factory or the
			// factory is a Proxy of type NoProxy or Http.
			if (serverName.IndexOf("office365.", StringComparison.OrdinalIgnoreCase) >= 0 || serverName.EndsWith("outlook.com", StringComparison.OrdinalIgnoreCase))
			{
				if (factory == null)
				{
					resolve = true;
				}
				else if (factory as Proxy is Proxy proxy
					&& (proxy.ProxyType == ProxyType.NoProxy || proxy.ProxyType == ProxyType.Http))
				{
					resolve = true;
				}
			}

			// create address list
			if (!resolve)
			{
				// In every other case the single entry is the host name itself, left for the
				// socket layer to resolve.
				return new string[] { serverName };
			}
			else
			{
				IList<IPAddress> resolved = NetworkUtilExt.GetAddressList(serverName, serverPort);
				string[] addresses = new string[resolved.Count];
				for (int i = 0; i < addresses.Length; i++)
				{
					// Addresses keep the order returned by NetworkUtilExt.GetAddressList, which is
					// the order ConnectSync tries them in.
					addresses[i] = resolved[i].ToString();
				}
				return addresses;
			}
		}


		private bool TryUpgrade(TlsParameters parameters, bool failOnClosed)
		{
			_socket.SetDebug(_tlsDebugLevel, _tlsDebugEvent);
			// Parameters are copied through the settings before use, so the caller's object is not
			// handed to the socket as given.
			parameters = CopyParameters(parameters);
			try
			{
				_socket.Upgrade(parameters);
			}
			catch (TlsException ex)
			{
				// Returns false only when a closed connection is allowed (not the last address);
				// ConnectSync then tries the next address.
				if (!failOnClosed && ex.Status == NetworkSessionExceptionStatus.ConnectionClosed)
					return false;

				// Plain data received where a TLS handshake was expected is inspected: a line
				// starting "* BY" is reported as a refusal, and any other "* " line means the
				// server speaks plain IMAP, so implicit TLS is the wrong mode.
				string tlsData = ex.Data["TlsData"] as string;
				if (tlsData != null)
				{
					if (tlsData.StartsWith("* BY", StringComparison.Ordinal))
						throw new ImapException("Server refused the connection when SSL negotiation was just about to start.", ex, ImapExceptionStatus.ServerProtocolViolation);
					if (tlsData.StartsWith("* ", StringComparison.Ordinal))
						throw new ImapException("Unable to connect to an ordinary IMAP or explicitly secured IMAP/SSL server using implicit IMAP/SSL. Try using explicit security mode instead.",
							ex, ImapExceptionStatus.ServerProtocolViolation);
				}

				// Other TLS failures are rethrown as a new TlsException that wraps the original.
				throw new TlsException(ex.Message, ex);
			}
			// Reached only after a successful upgrade.
			this._secured = true;
			return true;
		}
		/// <summary>
		/// Disconnects from the IMAP server.
		/// </summary>
		/// <returns>The goodbye message sent by the server.</returns>
		/// <remarks>
		/// If this method fails or the <c>Logout</c> command is not
		/// send for another reason, the connection is closed anyway.
		/// </remarks>
		[AsyncMethod]
		public string Disconnect()
		{
			// Runs synchronously; the async form is produced through the AsyncMethod attribute.
			return DisconnectSync();
		}

		string DisconnectSync()
		{
			this.Lock();
			try
			{
				// Disconnecting an already closed session is a no-op that returns an empty string.
				if (_state == ImapState.Closed)
				{
					this.Unlock();
					return "";
				}

				try
				{
					// LOGOUT is sent only from the Ready state; in any other open state the
					// session is just shut down and "" returned.
					if (_state == ImapState.Ready)
					{
						ImapResponse response = this.Execute("LOGOUT");
						this.ReportNotifications();
						_selectedFolder = null;
						return response.Description;
					}
				}
				catch (InvalidOperationException)
				{
					// ignore errors
				}
				catch (ImapException)
				{
					// ignore errors
				}
				finally
				{
					// Shutdown runs in finally, so the connection is closed even when LOGOUT fails
					// or was never sent, and even on the early return of the goodbye text.
					Shutdown();
				}
				return "";
			}
			catch (Exception ex)
			{
				this.ProcessException(ex);
				throw;
			}
		}

		private string GetExtensionInfo(string extension)
		{
			// Matches the extension as a whole space-separated token, optionally followed by
			// =value, with Multiline and IgnoreCase; callers must pass a regex-escaped name, as
			// "LITERAL\\+" shows. Example: for "IMAP4rev1 AUTH=PLAIN AUTH=LOGIN IDLE", "AUTH"
			// yields "PLAIN LOGIN" and "IDLE" yields "".
			Regex r = new Regex(StringUtil.Format(@"(?:^|\x20){0}(?:$|\x20|=([^\x20]*))", extension),
				RegexOptions.Multiline | RegexOptions.IgnoreCase);
			Match m = r.Match(_extensions);

			// Returns null only when the token is absent; a token without =value still yields a
			// non-null string, which is what the presence checks in Capability rely on.
			if (!m.Success)
				return null;

			StringBuilder sb = new StringBuilder();
			do
			{
				if (sb.Length > 0)
					sb.Append(' ');
				// Values of repeated tokens are joined with single spaces in the order they
				// appear.
				sb.Append(m.Groups[1].Value);
				m = m.NextMatch();
			}
			while (m.Success);

			return sb.ToString();
		}

		/// <summary>
		/// Executes the CAPABILITY command.
		/// </summary>
		/// <param name="extensions">The exact string of the extensions supplied by the server.</param>
		/// <remarks>
		///  This method parses the extensions string (if not provided it is
		///  acquired from the server) and determines which extensions can be used.
		/// </remarks>
		void Capability(string extensions)
		{
			if (extensions == null)
			{
				// With no capability string supplied, the server is asked, and a reply without a
				// CAPABILITY line is a protocol violation.
				ImapResponse response = this.Execute("CAPABILITY");

				ImapResponseLine line = response.FindFirstLine("CAPABILITY");
				if (line == null || line.Parameters == null)
					throw new ImapException(StringUtil.Format("Missing expected '{0}' response.", "CAPABILITY"),
						ImapExceptionStatus.ServerProtocolViolation);

				extensions = line.Parameters;
			}

			// _extensions must be set first because GetExtensionInfo reads it for every test
			// below.
			_extensions = extensions;
			ImapExtensions supportedExtensions = 0;

			if (GetExtensionInfo("UIDPLUS") != null)
				supportedExtensions |= ImapExtensions.UniqueIdPlus;
			if (GetExtensionInfo("IDLE") != null)
				supportedExtensions |= ImapExtensions.Idle;
			if (GetExtensionInfo("LITERAL\\+") != null)
				supportedExtensions |= ImapExtensions.LiteralPlus;
			if (GetExtensionInfo("XLIST") != null)
				supportedExtensions |= ImapExtensions.Xlist;
			if (GetExtensionInfo("STARTTLS") != null)
				supportedExtensions |= ImapExtensions.ExplicitSecurity;
			if (GetExtensionInfo("SPECIAL-USE") != null)
				supportedExtensions |= ImapExtensions.SpecialUse;

			ArrayList auths = new ArrayList();

			// determine supported arguments for LOGIN
			string loginArguments = GetExtensionInfo("LOGINDISABLED");
			// Clear-text LOGIN is offered, and listed first, only when the server does not
			// advertise LOGINDISABLED.
			if (loginArguments != null)
			{
				_loginDisabled = true;
			}
			else
			{
				auths.Add(ImapAuthentication.ClearText);
				_loginDisabled = false;
			}

			// determine supported auth modes
			string authArguments = GetExtensionInfo("AUTH");
			if (authArguments != null)
			{
				// Padding with spaces lets IndexOf match whole mechanism names; for example "PLAIN
				// LOGIN" becomes " PLAIN LOGIN ", which matches " PLAIN " and " LOGIN " but not a
				// longer name that merely contains them.
				authArguments = " " + authArguments.ToUpper(CultureInfo.InvariantCulture) + " ";
				if (authArguments.IndexOf(" CRAM-MD5 ") >= 0)
					auths.Add(ImapAuthentication.CramMD5);
				if (authArguments.IndexOf(" DIGEST-MD5 ") >= 0)
					auths.Add(ImapAuthentication.DigestMD5);
				if (authArguments.IndexOf(" PLAIN ") >= 0)
					auths.Add(ImapAuthentication.Plain);
				if (authArguments.IndexOf(" LOGIN ") >= 0)
					auths.Add(ImapAuthentication.Login);
				if (authArguments.IndexOf(" EXTERNAL ") >= 0)
					auths.Add(ImapAuthentication.External);

				// GSSAPI and NTLM authentication depends on SSPI
				if (Common.IsGssApiSupported)
				{
					if (authArguments.IndexOf(" NTLM ") >= 0)
						auths.Add(ImapAuthentication.Ntlm);

					if (authArguments.IndexOf(" GSSAPI ") >= 0)
						auths.Add(ImapAuthentication.GssApi);
				}

				if (authArguments.IndexOf(" XOAUTH2 ") >= 0)
					auths.Add(ImapAuthentication.OAuth20);
			}

			// determine COMPRESS
			string compressArguments = GetExtensionInfo("COMPRESS");
			if (compressArguments != null)
			{
				compressArguments = " " + compressArguments.ToUpper(CultureInfo.InvariantCulture) + " ";
				// Compression is flagged only when DEFLATE is among the COMPRESS values.
				if (compressArguments.IndexOf(" DEFLATE ") >= 0)
					supportedExtensions |= ImapExtensions.Compression;
			}

			_supportedExtensions = supportedExtensions;

			// _authTypesCopy holds a separate clone of the array, so changing one array does not
			// change the other.
			_authTypes = (ImapAuthentication[])auths.ToArray(typeof(ImapAuthentication));
			_authTypesCopy = (ImapAuthentication[])_authTypes.Clone();

			// determine supported login modes
			if (GetExtensionInfo("PREAUTH") != null)
			{
				_authenticated = true;
			}
		}

		/// <summary>
		/// Upgrades the connection to secured one via STARTTLS operation.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[AsyncMethod(OldStyleOnly = true)]
		[Obsolete("This overload of the Secure method has been deprecated and will be removed. Use another variant and specify parameters using Settings object instead.", false)]
		public void Secure(TlsParameters parameters)
		{
			SecureSync(parameters);
		}

		private void SecureSync(TlsParameters parameters)
		{
			this.Lock();
			try
			{
				// STARTTLS requires an open connection; the lock is released in finally whatever
				// happens.
				this.CheckConnected();

				this.SecureInternal(parameters);
			}
			catch (Exception ex)
			{
				this.ProcessException(ex);
				throw;
			}
			finally
			{
				this.Unlock();
			}
		}

		/// <summary>
		/// Upgrades the connection to secured one via STARTTLS operation.
		/// </summary>
		[AsyncMethod]
		public void Secure()
		{
			SecureSync(null);
		}

		private TlsParameters CopyParameters(TlsParameters parameters)
		{
			// Copying is delegated to the settings object; any error it reports is raised as an
			// ImapException with OperationFailure status.
			return _settings.CopyParameters(parameters, this, ServerName, errorMessage => new ImapException(errorMessage, ImapExceptionStatus.OperationFailure));
		}

		private void SecureInternal(TlsParameters parameters)
		{
			// Order matters: STARTTLS must succeed before the socket is upgraded, and capabilities
			// are read again afterwards because the server may change them once the channel is
			// secured.
			parameters = CopyParameters(parameters);

			// execute command
			this.Execute("STARTTLS");

			// upgrade the connection
			_socket.Upgrade(parameters);

			// determine capability, assume server forgot to sent the
			// unsolicited one
			Capability(null);

			// Reached only after the STARTTLS command, the upgrade and the capability refresh all
			// succeed.
			_secured = true;
		}

		/// <summary>
		/// Executes LIST command for the specified folder.
		/// Returns null if the server returned no matching folder.
		/// </summary>
		ImapFolder ListFolderInternal(string folder, bool throwOnError)
		{
			string command = "LIST";

			// Sends LIST with an empty reference name and the folder name converted to modified
			// UTF-7; throwOnError decides whether a failed reply raises an error.
			ImapResponse response = Execute(throwOnError,
				command,
				"",   // reference_name
				ImapTools.ConvertToModUTF7(folder));

			ImapResponseLine line = response.FindFirstLine(command);
			// Only the first LIST line is used; a reply with no LIST data returns null.
			if (line == null || line.Parameters == null)
				return null;

			ImapNode node = ImapNode.Parse(line.Parameters, response, _encoding);
			return ImapFolder.ParseFolder(node, command, _settings);
		}

		/// <summary>
		/// Executes FETCH or UID FETCH command.
		/// </summary>
		/// <param name="ignoreMissingMessages">Tolerate responses reporting previously expunged messages.</param>
		/// <param name="messageReceiver">If not null, enables streamed grouped message downloading</param>
		ImapResponse Fetch(ImapMessageSet messageSet, ImapListFields fields, uint validity, bool ignoreMissingMessages, string partial, long partialOffset, Action<ImapMessage> messageReceiver)
		{
			// The three flags are tested as bits within fields, while the Preview and FullMessage
			// branches below require fields to equal that value exactly.
			bool isFullMessage = (fields & ImapListFields.FullMessage) == ImapListFields.FullMessage;

			// "Envelope" fields have been enabled - retrieve only certain list of the headers
			bool fullHeaders = (fields & ImapListFields.FullHeaders) == ImapListFields.FullHeaders;
			bool envelope = (fields & ImapListFields.Envelope) == ImapListFields.Envelope;

			bool isUID = (messageSet.Type == ImapIdType.UniqueID);

			StringBuilder plist;
			// An exact Preview request fetches only the header, peeking so the message's flags are
			// not changed.
			if (fields == ImapListFields.Preview)
			{
				if (isUID)
				{
					plist = new StringBuilder("(UID BODY.PEEK[HEADER])");
				}
				else
				{
					plist = new StringBuilder("(BODY.PEEK[HEADER])");
				}
			}
			else if (fields == ImapListFields.FullMessage)
			{
				plist = new StringBuilder();
				plist.Append('(');
				if (isUID)
					plist.Append("UID ");
				plist.Append("BODY");
				if (this.Settings.UsePeekForGetMessage)
				{
					plist.Append(".PEEK");
				}
				plist.Append("[]");
				// A partial range is wrapped in angle brackets after "[]", limiting the transfer
				// to that part of the message.
				if (partial != null)
				{
					plist.Append('<');
					plist.Append(partial);
					plist.Append('>');
				}
				plist.Append(')');
			}
			else
			{
				plist = new StringBuilder();
				plist.Append('(');
				// UID is included when asked for or when the set addresses UIDs, so every reply
				// can be matched by UID.
				if (((fields & ImapListFields.UniqueId) == ImapListFields.UniqueId) || isUID)
					plist.Append("UID ");
				if ((fields & ImapListFields.Length) == ImapListFields.Length)
					plist.Append("RFC822.SIZE ");
				if ((fields & ImapListFields.Flags) == ImapListFields.Flags)
					plist.Append("FLAGS ");
				if ((fields & ImapListFields.ReceivedDate) == ImapListFields.ReceivedDate)
					plist.Append("INTERNALDATE ");

				// Full headers take precedence over ENVELOPE; both are never requested together.
				if (fullHeaders)
					plist.Append("BODY.PEEK[HEADER] ");
				else if (envelope)
					plist.Append("ENVELOPE ");

				if ((fields & ImapListFields.Body) == ImapListFields.Body || (fields & ImapListFields.MessageStructure) == ImapListFields.MessageStructure)
					plist.Append("BODY ");
				if ((fields & ImapListFields.DiGoogleMailLabels) == ImapListFields.DiGoogleMailLabels)
					plist.Append("X-GM-LABELS ");

				// don't start with empty list
				if (plist.Length == 1)
					plist.Append("RFC822.SIZE ");

				if (isFullMessage)
				{
					plist.Append("BODY");
					if (this.Settings.UsePeekForGetMessage)
					{
						plist.Append(".PEEK");
					}
					plist.Append("[] ");
				}
				// Every item ends with a space, and the last one is overwritten with ')'; for
				// example Flags with UniqueId builds "(UID FLAGS " and sends "(UID FLAGS)".
				plist[plist.Length - 1] = ')';
			}

			// compose set
			StringBuilder seq = messageSet.GetSequence(validity);

			string command;
			if (isUID)
			{
				command = "UID FETCH";
			}
			else
			{
				command = "FETCH";
			}

			ArrayList lines = new ArrayList();

			// send command and transfer unchanged lines to the output
			string tag = this.WriteCommand(command, seq, plist);
			// With a receiver, each untagged line is wrapped with a synthetic "<tag> OK" line into
			// a one-line response and parsed at once; when it yields exactly one message with raw
			// data, that message goes to the receiver and the callback returns true, otherwise
			// false.
			ImapResponse response = this.ReadResponse(command, ImapResponseKind.Command, tag, false, messageReceiver == null ? null : new Func<string, ArrayList, bool>((string line, ArrayList literals) =>
			{
				// intercept unsolicited FETCH responses
				if (!line.StartsWith("* "))
					return false;

				// reconstruct the response - simulate tagged response by adding additional line
				lines.Clear();
				lines.Add(line);

				var reply = new ImapResponse(lines, tag + " OK", ImapResponseKind.Command, literals);
				var list = new ImapMessageCollection();
				// The per-line parse also asks for UniqueId on UID fetches and always for
				// Sequence, so a streamed message carries its identifiers.
				var flds = fields | (isUID ? ImapListFields.UniqueId : 0) | ImapListFields.Sequence;
				PopulateCollection(list, reply, flds, validity, _encoding, partialOffset);
				if (list.Count == 1 && list[0].RawMessage != null)
				{
					ImapMessage message = new ImapMessage(list[0], list[0].RawMessage);
					messageReceiver(message);
					return true;
				}

				return false;
			}));

			bool treatAsSuccess = true;
			if (ignoreMissingMessages)
			{
				// The value passed to ProcessResponse is false only when ignoreMissingMessages is
				// set and the reply is NO with this exact description.
				if (response.Code == ImapResponseCode.No
					&& response.Description == "Some messages in the mailbox had previously been expunged and could not be returned.")
				{
					treatAsSuccess = false;
				}
			}

			ProcessResponse(command, response, treatAsSuccess);

			return response;
		}


		/// <summary>
		/// Executes FETCH command, populates the collection and fetches
		/// once more the messages that were missing in the response.
		/// </summary>
		/// <param name="messageReceiver">If not null, enables streamed grouped message downloading</param>
		void FetchMessageList(ImapMessageCollection list, ImapMessageSet messageSet, ImapListFields fields, uint validity, bool ignoreMissingMessages, string partial, long partialOffset, Action<ImapMessage> messageReceiver)
		{
			ImapResponse response = Fetch(messageSet, fields, validity, ignoreMissingMessages, partial, partialOffset, messageReceiver);

			// RemoveMissingMessages returns a set of the messages that received no data, or null
			// when none are missing.
			PopulateCollection(list, response, fields, validity, _encoding, partialOffset);

			messageSet = list.RemoveMissingMessages(fields);
			if (messageSet != null)
			{
				// Missing messages are fetched exactly once more into the same collection.
				response = Fetch(messageSet, fields, validity, ignoreMissingMessages, partial, partialOffset, messageReceiver);
				PopulateCollection(list, response, fields, validity, _encoding, partialOffset);
			}

			messageSet = list.RemoveMissingMessages(fields);
			// Messages still missing after the retry are an error unless the caller tolerates
			// them.
			if (messageSet != null && !ignoreMissingMessages)
			{
				throw new ImapException("One or more messages missing.", ImapExceptionStatus.ParsingError);
			}
		}


		/// <summary>
		/// Fetches the bodies in mail views (TEXT/PLAIN, TEXT/HTML). Requires each
		/// entry in the list to contain valid BodyStructure data.
		/// </summary>
		/// <param name="list">The message collection.</param>
		/// <param name="fields">List of received fields.</param>
		void FetchViews(ImapMessageCollection list, ImapListFields fields)
		{
			// Runs only when Body was requested, since it needs the body structure obtained with
			// it.
			if ((fields & ImapListFields.Body) != ImapListFields.Body)
			{
				return;
			}

			var sb = new StringBuilder();
			for (int i = 0; i < list.Count; i++)
			{
				ImapMessageInfo info = list[i];
				int sequenceNumber = info.SequenceNumber;

				string plain = null;
				string html = null;
				bool missingMessage = false;

				// For each message only the first text/plain part and the first text/html part are
				// fetched; subtypes are compared in lower case and every other part is skipped.
				foreach (ImapMessagePart part in info.GetParts())
				{
					if (part.Kind == ImapMessagePartKind.Text)
					{
						switch (part.Subtype)
						{
							case "plain":
								if (plain != null)
									continue;
								plain = part.Section;
								break;
							case "html":
								if (html != null)
									continue;
								html = part.Section;
								break;
							default:
								continue;
						}

						// build command
						sb.Length = 0;
						sb.Append("(BODY");
						if (this.Settings.UsePeekForGetMessage)
						{
							sb.Append(".PEEK");
						}
						sb.Append("[");
						sb.Append(part.Section);
						sb.Append("])");

						// execute command
						ImapResponse response = Execute(false, "FETCH", sequenceNumber, sb);

						// process response
						switch (response.Code)
						{
							case ImapResponseCode.No:
								// This exact NO description marks the message as missing; any
								// other NO is handled the same way as BAD and throws.
								if (response.Description == "Some messages could not be FETCHed (Failure)")
								{
									missingMessage = true;
									// This break leaves only the switch; the check after it leaves
									// the part loop.
									break;
								}
								goto case ImapResponseCode.Bad;
							case ImapResponseCode.Bad:
								throw new ImapException(response);
						}
						if (missingMessage)
							break;

						PopulateViews(info, part, response, _encoding);
					}
				}
				if (missingMessage)
				{
					// the message could not be fetched, drop it from the list
					list.RemoveAt(i);
					// Stepping the index back keeps the next message, which has shifted into this
					// slot, from being skipped.
					i--;
				}
			}
		}

		/// <summary>
		/// Processes the FETCH response line.
		/// </summary>
		static ImapNode GetNode(ImapResponseLine line, ImapResponse reply, Encoding encoding, out int id)
		{
			// skip other lines
			if (line.Code != "FETCH")
			{
				// Lines other than FETCH are ignored by callers through the null result; id is set
				// to 0 in that case.
				id = 0;
				return null;
			}

			// parse list
			ImapNode node = ImapNode.Parse(line.Parameters, reply, encoding);
			// The parameters must parse into exactly two items: a sequence number of at least 1
			// and a nested attribute list; anything else is a parsing error.
			if (node.Count != 2)
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);

			// get sequence number
			id = ImapTools.ToInt32(node.GetStringNode(0), -1);
			if (id < 1)
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);

			// get node
			node = node.GetNode(1) as ImapNode;
			if (node == null)
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			return node;
		}

		/// <summary>
		/// Populates the data of the ImapMessageInfo object.
		/// </summary>
		/// <param name="info">The message info.</param>
		/// <param name="part">The desired message part.</param>
		/// <param name="reply">The FETCH response.</param>
		/// <param name="encoding">The encoding.</param>
		static void PopulateViews(ImapMessageInfo info, ImapMessagePart part, ImapResponse reply, Encoding encoding)
		{
			// The attribute name is built from the part's section; for example section "1.2" gives
			// "BODY[1.2]".
			string name = "BODY[" + part.Section + "]";
			foreach (ImapResponseLine line in reply.GetLinesInternal())
			{
				int id;
				ImapNode node = GetNode(line, reply, encoding, out id);
				if (node == null)
					continue;

				// walk through attributes
				for (int i = 0, c = node.Count - 1; i < c; i += 2)
				{
					string tag = node.GetStringNode(i);
					if (tag == null)
						continue;

					// The name is compared case-insensitively to the requested section.
					if (string.Compare(tag, name, StringComparison.OrdinalIgnoreCase) == 0)
					{
						object nnode = node.GetNode(i + 1);
						Stream s = part.BuildMessage(nnode);
						if (s != null)
						{
							// The stream is stored under "BODY." plus the upper-cased subtype, so
							// "plain" and "html" become "BODY.PLAIN" and "BODY.HTML"; a null
							// stream stores nothing.
							info.SetParameter("BODY." + part.Subtype.ToUpper(CultureInfo.InvariantCulture), s);
						}
					}
				}
			}
		}

		#endregion

	}
}
