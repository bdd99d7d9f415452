// Stands in for the session core of the Rebex IMAP client that the in-tree partial class Imap
// (projects/RalviRio.Rebex/src/Rebex/Net/Imap*.cs) uses but does not carry: its fields and events, the session lock,
// timeouts, state changes, logging, writing tagged commands (atoms, quoted strings and literals), reading and
// processing responses (folder updates, notifications, errors), and the Begin/End and Task plumbing that the
// partial files build on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Rebex.Logging;

namespace Rebex.Net
{
	public partial class Imap
	{
		private static int _instanceCounter;

		private readonly object _sync = new object();
		private readonly List<ImapNotificationEventArgs> _notifications = new List<ImapNotificationEventArgs>();
		private readonly LogWriterHolder _logger;
		private readonly int _instanceId;

		private ImapSocket _socket;
		private Encoding _encoding = new UTF8Encoding(false);
		private ImapSettings _settings;
		private ISocketFactory _factory;
		private ImapFolder _selectedFolder;
		private ImapState _state = ImapState.Closed;
		private ImapServerType _serverType = ImapServerType.Unknown;
		private ImapExtensions _supportedExtensions;
		private ImapExtensions _enabledExtensions = (ImapExtensions)(-1);
		private ImapAuthentication[] _authTypes = new ImapAuthentication[0];
		private ImapAuthentication[] _authTypesCopy = new ImapAuthentication[0];
		private TlsDebugLevel _tlsDebugLevel = TlsDebugLevel.Important;
		private EventHandler<TlsDebugEventArgs> _tlsDebugEvent;

		private bool _connected;
		private bool _authenticated;
		private bool _secured;
		private bool _loginDisabled;
		private bool _locked;
		private bool _aborting;
		private bool _abortingIdle;

		private string _welcome = "";
		private string _extensions = "";
		private string _tag;
		private string _command;
		private int _currentTag = 1;
		private int _timeout = 60000;
		private int _abortTimeout = 5000;
		private int _deadline;

		private ImapTransferState _transferState;
		private long _transferTotal;

		public Imap()
		{
			_instanceId = Interlocked.Increment(ref _instanceCounter);
			_logger = new LogWriterHolder(typeof(Imap), _instanceId, null);
			_settings = new ImapSettings();
			_settings.ReferenceCounter++;
		}

		/// <summary>Raised after each command line is sent.</summary>
		public event EventHandler<ImapCommandSentEventArgs> CommandSent;

		/// <summary>Raised after each response line is read.</summary>
		public event EventHandler<ImapResponseReadEventArgs> ResponseRead;

		public event EventHandler<ImapStateChangedEventArgs> StateChanged;

		public event EventHandler<ImapTransferProgressEventArgs> TransferProgress;

		/// <summary>Raised for the folder changes the server reports (EXISTS, RECENT, EXPUNGE, …).</summary>
		public event EventHandler<ImapNotificationEventArgs> Notification;

		/// <summary>Raised with the TLS negotiation's debug messages.</summary>
		public event EventHandler<TlsDebugEventArgs> TlsDebug
		{
			add { _tlsDebugEvent += value; if (_socket != null) _socket.SetDebug(_tlsDebugLevel, _tlsDebugEvent); }
			remove { _tlsDebugEvent -= value; if (_socket != null) _socket.SetDebug(_tlsDebugLevel, _tlsDebugEvent); }
		}

		public TlsDebugLevel TlsDebugLevel
		{
			get { return _tlsDebugLevel; }
			set { _tlsDebugLevel = value; if (_socket != null) _socket.SetDebug(_tlsDebugLevel, _tlsDebugEvent); }
		}

		public string ServerName { get; private set; }

		public int ServerPort { get; private set; }

		public string UserName { get; private set; }

		/// <summary>The server's greeting text.</summary>
		public string WelcomeMessage { get { return _welcome; } }

		public ImapServerType ServerType { get { return _serverType; } }

		/// <summary>Where the session writes its log; null for none.</summary>
		public ILogWriter LogWriter
		{
			get { return _logger.UserLogWriter; }
			set { _logger.UserLogWriter = value; }
		}

		internal LogWriterHolder Logger { get { return _logger; } }

		internal int InstanceId { get { return _instanceId; } }

		#region Lock, state, timeout

		private void Lock()
		{
			lock (_sync)
			{
				if (_locked)
					throw new InvalidOperationException("Another operation is pending.");
				if (_state == ImapState.Disposed)
					throw new ObjectDisposedException("Imap");
				_locked = true;
				_aborting = false;
			}
		}

		private void Unlock()
		{
			lock (_sync)
			{
				_locked = false;
			}
		}

		/// <summary>Asks a pending operation (such as a wait for updates) to end.</summary>
		public void Abort()
		{
			lock (_sync)
			{
				_aborting = true;
			}
		}

		private void CheckConnected()
		{
			if (_state == ImapState.Disposed)
				throw new ObjectDisposedException("Imap");
			if (!_connected || _socket == null)
				throw new InvalidOperationException("Not connected to the server.");
		}

		private void CheckAuthenticated()
		{
			CheckConnected();
			if (!_authenticated)
				throw new ImapException("Not logged in.", ImapExceptionStatus.LoginRequired);
		}

		internal void ResetTimeout()
		{
			_deadline = Environment.TickCount + (_timeout > 0 ? _timeout : int.MaxValue / 2);
		}

		internal void CheckTimeout()
		{
			lock (_sync)
			{
				if (_aborting && !_abortingIdle)
				{
					_aborting = false;
					Shutdown();
					throw new ImapException("Operation was aborted.", ImapExceptionStatus.OperationAborted);
				}
			}
			if (_timeout > 0 && Environment.TickCount - _deadline > 0)
			{
				Shutdown();
				throw new ImapException("Timeout exceeded.", ImapExceptionStatus.Timeout);
			}
		}

		private void SetState(ImapState state)
		{
			ImapState old = _state;
			if (old == state)
				return;
			_state = state;
			EventHandler<ImapStateChangedEventArgs> handler = StateChanged;
			if (handler != null)
				handler(this, new ImapStateChangedEventArgs(old, state));
		}

		/// <summary>Closes the connection and forgets the session's state.</summary>
		private void Shutdown()
		{
			ImapSocket socket = _socket;
			_socket = null;
			_connected = false;
			_authenticated = false;
			_secured = false;
			_selectedFolder = null;
			if (socket != null)
			{
				try
				{
					socket.Dispose();
				}
				catch (SocketException)
				{
				}
				catch (IOException)
				{
				}
			}
			if (_state != ImapState.Disposed)
				SetState(ImapState.Closed);
		}

		/// <summary>Logs a failed operation and unlocks the session (callers rethrow).</summary>
		private void ProcessException(Exception ex)
		{
			Log(LogLevel.Error, "Info", "{0}", ex);
			if (_state != ImapState.Closed && _state != ImapState.Disposed && _socket != null)
				SetState(ImapState.Ready);
			Unlock();
		}

		protected override void Dispose(bool disposing)
		{
			if (_state == ImapState.Disposed)
				return;
			Shutdown();
			SetState(ImapState.Disposed);
		}

		#endregion

		#region Logging and events

		internal void Log(LogLevel level, string area, string format, params object[] args)
		{
			if (!_logger.IsEnabled(level))
				return;
			string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
			_logger.Write(level, typeof(Imap), _instanceId, area, message);
		}

		internal void Log(LogLevel level, string area, string message, byte[] buffer, int offset, int length)
		{
			if (!_logger.IsEnabled(level))
				return;
			_logger.Write(level, typeof(Imap), _instanceId, area, message, buffer, offset, length);
		}

		private void LogInfo(string info)
		{
			Log(LogLevel.Info, "Info", info);
		}

		private void ReportCommandSent(string line)
		{
			Log(LogLevel.Info, "Command", line);
			EventHandler<ImapCommandSentEventArgs> handler = CommandSent;
			if (handler != null)
				handler(this, new ImapCommandSentEventArgs(line));
		}

		private void ReportResponseRead(string line)
		{
			Log(LogLevel.Info, "Response", line);
			EventHandler<ImapResponseReadEventArgs> handler = ResponseRead;
			if (handler != null)
				handler(this, new ImapResponseReadEventArgs(line));
		}

		private void ReportResponseRead(int literalLength)
		{
			Log(LogLevel.Debug, "Response", "Literal of {0} bytes.", literalLength);
		}

		private void SetTransferState(ImapTransferState state, long total)
		{
			_transferState = state;
			_transferTotal = total;
			EventHandler<ImapTransferProgressEventArgs> handler = TransferProgress;
			if (handler != null)
				handler(this, new ImapTransferProgressEventArgs(state, 0, 0, total));
		}

		private void RaiseTransferProgress(long done, long sinceLast, long total)
		{
			EventHandler<ImapTransferProgressEventArgs> handler = TransferProgress;
			if (handler != null)
				handler(this, new ImapTransferProgressEventArgs(_transferState, done, sinceLast, total));
		}

		/// <summary>Raises the Notification event for each change gathered since the last call.</summary>
		private void ReportNotifications()
		{
			ImapNotificationEventArgs[] pending = _notifications.ToArray();
			_notifications.Clear();
			EventHandler<ImapNotificationEventArgs> handler = Notification;
			if (handler == null)
				return;
			foreach (ImapNotificationEventArgs e in pending)
				handler(this, e);
		}

		#endregion

		#region Commands and responses

		/// <summary>
		/// Sends a tagged command. Parameters: a StringBuilder or ImapSpecialString goes as it is, a string as an
		/// atom when it is one, else quoted, else as a literal; a number as its digits; a byte array or stream as
		/// a literal; an ImapMessageSet as its sequence. Returns the tag.
		/// </summary>
		private string WriteCommand(string command, params object[] parameters)
		{
			return WriteCommandExt(command, null, parameters);
		}

		/// <summary>
		/// Like WriteCommand; when reportLine is given it is logged and reported instead of the real line.
		/// </summary>
		private string WriteCommandExt(string command, string reportLine, params object[] parameters)
		{
			string tag = GetNextCommandId();
			StringBuilder line = new StringBuilder();
			line.Append(tag).Append(' ').Append(command);
			bool literalPlus = (_supportedExtensions & _enabledExtensions & ImapExtensions.LiteralPlus) != 0;
			if (parameters != null)
			{
				foreach (object parameter in parameters)
				{
					line.Append(' ');
					byte[] literal = ToLiteral(parameter, line);
					if (literal == null)
						continue;
					line.Append('{').Append(literal.Length.ToString(CultureInfo.InvariantCulture));
					if (literalPlus)
					{
						line.Append("+}");
						WriteRaw(line.ToString(), reportLine);
					}
					else
					{
						line.Append('}');
						WriteRaw(line.ToString(), reportLine);
						ImapResponse response = ReadResponse(command, ImapResponseKind.Continuation, tag, false);
						if (response.Code != ImapResponseCode.ContinuationRequest)
						{
							SetState(ImapState.Ready);
							throw new ImapException(response);
						}
					}
					SetState(ImapState.Sending);
					ResetTimeout();
					if (literal.Length > 128)
						SetTransferState(ImapTransferState.Uploading, literal.Length);
					try
					{
						int done = 0;
						// a literal of a command with a report line (LOGIN's password) stays out of the log
						using (Logger.HideSensitiveData(reportLine != null))
						{
							while (done < literal.Length)
							{
								int n = Math.Min(65536, literal.Length - done);
								_socket.SendData(literal, done, n);
								done += n;
								ResetTimeout();
								if (literal.Length > 128)
									RaiseTransferProgress(done, n, literal.Length);
							}
						}
					}
					finally
					{
						if (literal.Length > 128)
							SetTransferState(ImapTransferState.None, 0);
					}
					line.Length = 0;
					// the report line has been used for the first part
					reportLine = reportLine == null ? null : "";
				}
			}
			if (line.Length > 0 || parameters == null || parameters.Length == 0)
				WriteLine(line.ToString(), reportLine == "" ? null : reportLine);
			else
				WriteLine("", null);
			return tag;
		}

		private void WriteRaw(string line, string reportLine)
		{
			SetState(ImapState.Sending);
			ResetTimeout();
			byte[] data = _encoding.GetBytes(line + "\r\n");
			using (Logger.HideSensitiveData(reportLine != null))
			{
				_socket.SendData(data, 0, data.Length);
			}
			ReportCommandSent(string.IsNullOrEmpty(reportLine) ? line : reportLine);
		}

		/// <summary>Appends the parameter to the line, or gives its bytes when it must go as a literal.</summary>
		private byte[] ToLiteral(object parameter, StringBuilder line)
		{
			if (parameter == null)
			{
				line.Append("NIL");
				return null;
			}
			byte[] bytes = parameter as byte[];
			if (bytes != null)
				return bytes;
			Stream stream = parameter as Stream;
			if (stream != null)
			{
				MemoryStream m = new MemoryStream();
				stream.CopyTo(m);
				return m.ToArray();
			}
			ImapMessageSet set = parameter as ImapMessageSet;
			if (set != null)
			{
				line.Append(_selectedFolder != null ? set.GetSequence((uint)_selectedFolder.ValidityId) : set.GetSequence());
				return null;
			}
			string s = parameter as string;
			if (s == null)
			{
				if (parameter is IFormattable)
					line.Append(((IFormattable)parameter).ToString(null, CultureInfo.InvariantCulture));
				else
					line.Append(parameter.ToString());
				return null;
			}
			if (IsAtom(s))
			{
				line.Append(s);
				return null;
			}
			bool quotable = true;
			foreach (char c in s)
			{
				if (c == '\r' || c == '\n' || c == '\0' || c > 0x7E)
				{
					quotable = false;
					break;
				}
			}
			if (quotable)
			{
				line.Append('"');
				foreach (char c in s)
				{
					if (c == '"' || c == '\\')
						line.Append('\\');
					line.Append(c);
				}
				line.Append('"');
				return null;
			}
			return _encoding.GetBytes(s);
		}

		private static bool IsAtom(string s)
		{
			if (s.Length == 0 || string.Equals(s, "NIL", StringComparison.OrdinalIgnoreCase))
				return false;
			foreach (char c in s)
			{
				if (c <= 0x20 || c >= 0x7F || c == '(' || c == ')' || c == '{' || c == '%' || c == '*' || c == '"' || c == '\\' || c == ']')
					return false;
			}
			return true;
		}

		/// <summary>
		/// Reads the response to a command. Command waits for the tagged completion, Continuation for a "+"
		/// request, CommandOrContinuation for either; Available reads what the server has sent so far (null when
		/// flush is set and nothing is waiting). Untagged lines are gathered; lineHandler may take a line away.
		/// </summary>
		private ImapResponse ReadResponse(string command, ImapResponseKind kind, string tag, bool flush, Func<string, ArrayList, bool> lineHandler = null)
		{
			ArrayList untagged = new ArrayList();
			ArrayList literals = new ArrayList();
			ResetTimeout();
			if (kind == ImapResponseKind.Available && flush && !_socket.Poll(0))
				return null;
			while (true)
			{
				int literalStart = literals.Count;
				string line = ReadLineWithLiterals(command, literals);
				if (line.StartsWith("+", StringComparison.Ordinal) && (kind == ImapResponseKind.Continuation || kind == ImapResponseKind.CommandOrContinuation))
				{
					string rest = line.Length > 1 ? line.Substring(1).TrimStart(' ') : "";
					return new ImapResponse(untagged, "+ " + rest, ImapResponseKind.Continuation, literals);
				}
				if (tag != null && line.StartsWith(tag + " ", StringComparison.Ordinal))
				{
					SetState(ImapState.Ready);
					return new ImapResponse(untagged, line.Substring(tag.Length + 1), ImapResponseKind.Command, literals);
				}
				if (lineHandler != null && lineHandler(line, literals))
				{
					literals.RemoveRange(literalStart, literals.Count - literalStart);
				}
				else
				{
					untagged.Add(line);
				}
				if (kind == ImapResponseKind.Available && !_socket.Poll(flush ? 0 : 100000))
				{
					SetState(ImapState.Ready);
					return new ImapResponse(untagged, null, ImapResponseKind.Available, literals);
				}
			}
		}

		/// <summary>
		/// Applies the untagged lines to the selected folder and gathers notifications; a NO or BAD completion
		/// throws when flush is set, as does a reply that is not the continuation asked for.
		/// </summary>
		private void ProcessResponse(string command, ImapResponse response, bool flush = true)
		{
			if (response == null)
				return;
			ImapResponseLine[] lines = response.GetLinesInternal();
			for (int i = 0; i < lines.Length; i++)
			{
				ImapResponseLine line = lines[i];
				line.FixResponse(_serverType);
				string code = line.Code;
				if (code == "BYE" && command != "LOGOUT")
				{
					_notifications.Add(new ImapNotificationEventArgs(ImapNotification.Bye, response, i, command != null));
					continue;
				}
				if (code == "OK" && line.OptionalCode == "ALERT")
				{
					_notifications.Add(new ImapNotificationEventArgs(ImapNotification.Alert, response, i, command != null));
					continue;
				}
				if (_selectedFolder == null)
					continue;
				switch (code)
				{
					case "EXISTS":
					case "RECENT":
					case "EXPUNGE":
						_selectedFolder.SetParameter(code, line.Parameters, command);
						ImapNotification n = code == "EXISTS" ? ImapNotification.Exists : code == "RECENT" ? ImapNotification.Recent : ImapNotification.Expunge;
						_notifications.Add(new ImapNotificationEventArgs(n, response, i, command != null && command != "NOOP" && command != "IDLE"));
						break;
					case "FETCH":
						if (command != "FETCH" && command != "UID FETCH")
							_notifications.Add(new ImapNotificationEventArgs(ImapNotification.Fetch, response, i, false));
						break;
					case "FLAGS":
						if (line.Parameters != null)
							_selectedFolder.SetFlags("FLAGS", ImapTools.ParseFlags(ImapNode.Parse(line.Parameters, response, _encoding)));
						break;
					case "OK":
						switch (line.OptionalCode)
						{
							case "UIDVALIDITY":
							case "UIDNEXT":
							case "UNSEEN":
								_selectedFolder.SetParameter(line.OptionalCode, line.Parameters, command);
								break;
							case "PERMANENTFLAGS":
								if (line.Parameters != null)
									_selectedFolder.SetFlags("PERMANENTFLAGS", ImapTools.ParseFlags(ImapNode.Parse(line.Parameters, response, _encoding)));
								break;
						}
						break;
				}
			}

			if (response.FindFirstLine("BYE") != null && command != "LOGOUT" && command != null && response.Code != ImapResponseCode.Ok)
			{
				Shutdown();
				throw new ImapException("The server has closed the connection.", ImapExceptionStatus.ConnectionClosed);
			}

			if (!flush)
				return;
			if (response.Kind == ImapResponseKind.Continuation && response.Code != ImapResponseCode.ContinuationRequest)
				throw new ImapException(response);
			if (response.Code == ImapResponseCode.No || response.Code == ImapResponseCode.Bad || response.Code == ImapResponseCode.Unknown)
				throw new ImapException(response);
		}

		private ImapResponse Execute(string command, params object[] parameters)
		{
			return Execute(true, command, parameters);
		}

		/// <summary>Sends a command, reads its completion and processes it.</summary>
		private ImapResponse Execute(bool throwOnError, string command, params object[] parameters)
		{
			string tag = WriteCommand(command, parameters);
			ImapResponse response = ReadResponse(command, ImapResponseKind.Command, tag, false);
			ProcessResponse(command, response, throwOnError);
			return response;
		}

		/// <summary>Runs one command on an authenticated session under the session lock.</summary>
		private ImapResponse ExecuteLockedSync(string command, params object[] parameters)
		{
			Lock();
			try
			{
				CheckAuthenticated();
				ImapResponse response = Execute(command, parameters);
				ReportNotifications();
				return response;
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		#endregion

		#region Begin/End and Task plumbing

		/// <summary>Carries the method id of an asynchronous operation alongside its result.</summary>
		private sealed class ImapAsyncResult : IAsyncResult
		{
			public ImapAsyncResult(RebexAsyncResult inner, Enum id, object obj)
			{
				Inner = inner;
				Id = id;
				Target = obj;
			}

			public object AsyncState { get { return Inner.AsyncState; } }

			public WaitHandle AsyncWaitHandle { get { return Inner.AsyncWaitHandle; } }

			public bool CompletedSynchronously { get { return false; } }

			public bool IsCompleted { get { return Inner.IsCompleted; } }

			public RebexAsyncResult Inner { get; private set; }

			public Enum Id { get; private set; }

			public object Target { get; private set; }
		}

		private static IAsyncResult StartAsync(bool isTask, Imap obj, MethodId id, AsyncCallback callback, object state, params object[] args)
		{
			ImapAsyncResult result = null;
			AsyncCallback wrapped = callback == null ? null : new AsyncCallback(ar => callback(result));
			RebexAsyncResult inner = new RebexAsyncResult(id.ToString(), new Func<object, Enum, object[], object>(RunSync), wrapped, state, obj, id, args);
			result = new ImapAsyncResult(inner, id, obj);
			inner.Start();
			return result;
		}

		/// <summary>Finishes an operation; its failure comes back in exception instead of being thrown.</summary>
		private static object FinishAsync(IAsyncResult asyncResult, object obj, string name, out Exception exception, params Enum[] ids)
		{
			ImapAsyncResult ar = asyncResult as ImapAsyncResult;
			if (ar == null || ar.Target != obj || Array.IndexOf(ids, ar.Id) < 0)
				throw new ArgumentException(StringUtil.Format("The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.", name ?? ar?.Id.ToString()), "asyncResult");
			object result = ar.Inner.Finish();
			exception = result as Exception;
			if (exception != null)
			{
				TargetInvocationException tie = exception as TargetInvocationException;
				if (tie != null && tie.InnerException != null)
					exception = tie.InnerException;
				return null;
			}
			return result;
		}

		private static object EndAsync(IAsyncResult asyncResult, Imap obj, string name, params Enum[] ids)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");
			Exception exception;
			object result = FinishAsync(asyncResult, obj, name, out exception, ids);
			if (exception != null)
				throw exception;
			return result;
		}

		/// <summary>Faults of Task-based operations are marked observed.</summary>
		private static bool AutoObserveTaskExceptions(Imap obj, MethodId id)
		{
			return true;
		}

		// Instance forms for the calls made through "this."; they hand over to the static ones above.
		internal IAsyncResult StartAsync(bool isTask, object obj, Enum id, AsyncCallback callback, object state, params object[] args)
		{
			return StartAsync(isTask, (Imap)obj, (MethodId)id, callback, state, args);
		}

		internal object EndAsync(IAsyncResult asyncResult, object obj, string name, params Enum[] ids)
		{
			return EndAsync(asyncResult, (Imap)obj, name, ids);
		}

		internal System.Threading.Tasks.Task<TResult> StartTask<TResult>(object obj, Enum id, object state, params object[] args)
		{
			return StartTask<TResult>((Imap)obj, (MethodId)id, state, args);
		}

		#endregion
	}
}
