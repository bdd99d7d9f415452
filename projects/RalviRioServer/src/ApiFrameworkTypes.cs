/*
 * Holds the data shapes and per-call state behind API methods. Two settings classes copy selected
 * fields out of an SmtpSettings object into JSON-serializable views, and ApiArgumentAttribute and
 * ApiArgument describe method parameters. ApiCallContext is shared between the thread running an
 * API method and the threads polling it. The running method writes progress, status text, log
 * lines and a final outcome under one lock, and each change raises a version number. Pollers block
 * on that lock until the version moves past the one they last saw. TerminalRunner connects a
 * terminal session to such a context, forwarding its messages into the context while the work
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using RalviRio.Common.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// JSON view of the mail-sender fields of an SmtpSettings: the sender identity, the recipients and
/// a credential ID, with no host or login details.
/// </summary>
internal sealed class Microsoft365MailSettings
{
	private string _authenticationType;
	private long? _microsoft365CredentialId;
	private string _fromDisplayName;
	private string _fromEmailAddress;
	private IEnumerable<string> _recipientEmailAddresses;

	[JsonProperty("authenticationType")]
	public string AuthenticationType
	{
		get { return _authenticationType; }
		set { _authenticationType = value; }
	}

	[JsonProperty("microsoft365CredentialId")]
	public long? Microsoft365CredentialId
	{
		get { return _microsoft365CredentialId; }
		set { _microsoft365CredentialId = value; }
	}

	[JsonProperty("fromDisplayName")]
	public string FromDisplayName
	{
		get { return _fromDisplayName; }
		set { _fromDisplayName = value; }
	}

	[JsonProperty("fromEmailAddress")]
	public string FromEmailAddress
	{
		get { return _fromEmailAddress; }
		set { _fromEmailAddress = value; }
	}

	[JsonProperty("recipientEmailAddresses")]
	public IEnumerable<string> RecipientEmailAddresses
	{
		get { return _recipientEmailAddresses; }
		set { _recipientEmailAddresses = value; }
	}

	/// <summary>
	/// A null argument fails on the first property read in UpdateFromSmtpSettings.
	/// </summary>
	public Microsoft365MailSettings(SmtpSettings smtpSettings)
	{
		UpdateFromSmtpSettings(smtpSettings);
	}

	private void UpdateFromSmtpSettings(SmtpSettings smtpSettings)
	{
		AuthenticationType = smtpSettings.AuthenticationType;
		Microsoft365CredentialId = smtpSettings.Microsoft365CredentialId;
		FromDisplayName = smtpSettings.FromDisplayName;
		FromEmailAddress = smtpSettings.FromEmailAddress;
		RecipientEmailAddresses = smtpSettings.RecipientEmailAddresses;
	}
}

/// <summary>
/// JSON view of SMTP connection settings. It copies the host, port, protocol, SSL and login fields
/// but keeps no password, and Password reports null instead.
/// </summary>
internal sealed class SmtpConnectionSettings
{
	private string _authenticationType;
	private string _hostname;
	private int? _port;
	private string _protocol;
	private bool _ignoreSslPolicyErrors;
	private bool _authenticationRequired;
	private string _username;
	private string _fromDisplayName;
	private string _fromEmailAddress;
	private IEnumerable<string> _recipientEmailAddresses;

	[JsonProperty("authenticationType")]
	public string AuthenticationType
	{
		get { return _authenticationType; }
		set { _authenticationType = value; }
	}

	[JsonProperty("hostname")]
	public string Hostname
	{
		get { return _hostname; }
		set { _hostname = value; }
	}

	[JsonProperty("port")]
	public int? Port
	{
		get { return _port; }
		set { _port = value; }
	}

	[JsonProperty("protocol")]
	public string Protocol
	{
		get { return _protocol; }
		set { _protocol = value; }
	}

	[JsonProperty("ignoreSslPolicyErrors")]
	public bool IgnoreSslPolicyErrors
	{
		get { return _ignoreSslPolicyErrors; }
		set { _ignoreSslPolicyErrors = value; }
	}

	[JsonProperty("authenticationRequired")]
	public bool AuthenticationRequired
	{
		get { return _authenticationRequired; }
		set { _authenticationRequired = value; }
	}

	[JsonProperty("username")]
	public string Username
	{
		get { return _username; }
		set { _username = value; }
	}

	/// <summary>
	/// With Json.NET's default null handling, the serialized output still carries a password key
	/// whose value is null.
	/// </summary>
	[JsonProperty("password")]
	public string Password
	{
		// Always return no password to the client.
		get { return null; }
	}

	[JsonProperty("fromDisplayName")]
	public string FromDisplayName
	{
		get { return _fromDisplayName; }
		set { _fromDisplayName = value; }
	}

	[JsonProperty("fromEmailAddress")]
	public string FromEmailAddress
	{
		get { return _fromEmailAddress; }
		set { _fromEmailAddress = value; }
	}

	[JsonProperty("recipientEmailAddresses")]
	public IEnumerable<string> RecipientEmailAddresses
	{
		get { return _recipientEmailAddresses; }
		set { _recipientEmailAddresses = value; }
	}

	/// <summary>
	/// The settings are read once, when the view is built, and a null argument fails on the first
	/// property read.
	/// </summary>
	public SmtpConnectionSettings(SmtpSettings smtpSettings)
	{
		UpdateFromSmtpSettings(smtpSettings);
	}

	private void UpdateFromSmtpSettings(SmtpSettings smtpSettings)
	{
		AuthenticationType = smtpSettings.AuthenticationType;
		Hostname = smtpSettings.Hostname;
		Port = smtpSettings.Port;
		Protocol = smtpSettings.Protocol;
		IgnoreSslPolicyErrors = smtpSettings.IgnoreSslPolicyErrors;
		AuthenticationRequired = smtpSettings.AuthenticationRequired;
		Username = smtpSettings.Username;
		FromDisplayName = smtpSettings.FromDisplayName;
		FromEmailAddress = smtpSettings.FromEmailAddress;
		RecipientEmailAddresses = smtpSettings.RecipientEmailAddresses;
	}
}

/// <summary>
/// Marks a parameter of an API method with its wire name and, optionally, an explicit argument
/// type, a TypeScript interface name and nullability. Type and Nullable stay null when a
/// constructor omits them, which lets ApiMethodRegistry infer them from the parameter's CLR type.
/// </summary>
internal sealed class ApiArgumentAttribute : Attribute
{
	private string _name;
	private ApiArgumentType? _type;
	private string _typeScriptInterface;
	private bool? _nullable;

	public ApiArgumentAttribute(string name)
	{
		Name = name;
	}

	public ApiArgumentAttribute(string name, ApiArgumentType type)
	{
		Name = name;
		Type = type;
	}

	public ApiArgumentAttribute(string name, ApiArgumentType type, bool nullable)
	{
		Name = name;
		Type = type;
		Nullable = nullable;
	}

	public ApiArgumentAttribute(string name, bool nullable)
	{
		Name = name;
		Nullable = nullable;
	}

	public ApiArgumentAttribute(string name, ApiArgumentType type,
		string typeScriptInterface)
	{
		Name = name;
		Type = type;
		TypeScriptInterface = typeScriptInterface;
	}

	public ApiArgumentAttribute(string name, ApiArgumentType type,
		string typeScriptInterface, bool nullable)
	{
		Name = name;
		Type = type;
		TypeScriptInterface = typeScriptInterface;
		Nullable = nullable;
	}

	public string Name
	{
		get { return _name; }
		private set { _name = value; }
	}

	public ApiArgumentType? Type
	{
		get { return _type; }
		private set { _type = value; }
	}

	public string TypeScriptInterface
	{
		get { return _typeScriptInterface; }
		private set { _typeScriptInterface = value; }
	}

	public bool? Nullable
	{
		get { return _nullable; }
		private set { _nullable = value; }
	}
}

/// <summary>
/// Resolved description of one API argument, built by ApiMethodRegistry once the type and
/// nullability are settled, so unlike the attribute neither of these is left unspecified.
/// </summary>
internal sealed class ApiArgument
{
	private string _name;
	private ApiArgumentType _type;
	private string _typeScriptInterface;
	private bool _nullable;

	public ApiArgument(string name, ApiArgumentType type,
		string typeScriptInterface, bool nullable)
	{
		Name = name;
		Type = type;
		TypeScriptInterface = typeScriptInterface;
		Nullable = nullable;
	}

	public string Name
	{
		get { return _name; }
		private set { _name = value; }
	}

	public ApiArgumentType Type
	{
		get { return _type; }
		private set { _type = value; }
	}

	public string TypeScriptInterface
	{
		get { return _typeScriptInterface; }
		private set { _typeScriptInterface = value; }
	}

	public bool Nullable
	{
		get { return _nullable; }
		private set { _nullable = value; }
	}
}

/// <summary>
/// State of one API call. It is created with the caller's identity, token, method name and raw
/// arguments, then updated by the running method and read by pollers.
/// </summary>
internal sealed class ApiCallContext : ServiceCallBase
{
	private readonly RemoteClientInfo _remoteInfo;
	private readonly object _authInfo;
	private readonly string _token;
	private readonly string _methodName;
	private readonly NameValueCollection _args;

	/// <summary>
	/// Guards every status, progress, result and log field, and is also the monitor that pollers
	/// wait on and writers pulse.
	/// </summary>
	private readonly object _syncObj = new object();
	/// <summary>
	/// Each log line is paired with the status version assigned when it was written, so
	/// GetApiCallStatus can drop lines a client has already seen.
	/// </summary>
	private readonly List<KeyValuePair<int, string>> _logOutput =
		new List<KeyValuePair<int, string>>();

	/// <summary>
	/// Set by CancelAsync and never cleared; the running method learns of it through SafeToCancel
	/// or CancellationPending.
	/// </summary>
	private bool _cancellationPending;

	/// <summary>
	/// Raised by every visible change; a client echoes back the last value it received so that it
	/// waits for newer state.
	/// </summary>
	private int _statusVersion;
	private ApiStatus _statusCode;
	private int? _percentProgress;
	private string _statusText;

	// _result is an untyped field; we must guarantee the type of the stored
	// value (by convention, a JToken or a JsonSerializer-compatible type), which
	// will later become serialized as a JSON response.
	private object _result;

	private string _errorMessage;
	private string _errorDetails;

	/// <summary>
	/// Null until a first status code is set, so HasExpired stays false until then.
	/// </summary>
	private DateTime? _expirationTimeUtc;

	public ApiCallContext(RemoteClientInfo remoteInfo,
		object authInfo, string token, string methodName,
		NameValueCollection args)
	{
		_remoteInfo = remoteInfo;
		_authInfo = authInfo;
		_token = token;
		_methodName = methodName;
		_args = args;
	}

	public RemoteClientInfo RemoteInfo
	{
		get { return _remoteInfo; }
	}

	public object AuthInfo
	{
		get { return _authInfo; }
	}

	public string Token
	{
		get { return _token; }
	}

	public string MethodName
	{
		get { return _methodName; }
	}

	public NameValueCollection Args
	{
		get { return _args; }
	}

	/// <summary>
	/// Only raises a flag; nothing stops unless the running method checks it.
	/// </summary>
	public void CancelAsync()
	{
		_cancellationPending = true;
	}

	public bool CancellationPending
	{
		get { return _cancellationPending; }
	}

	public ApiStatus StatusCode
	{
		get
		{
			lock (_syncObj)
			{
				return _statusCode;
			}
		}
		// Within this class the setter is reached only from the three SetStatus methods, which
		// already hold _syncObj, so re-entering the lock is allowed. The five-minute expiry
		// therefore starts when the call reaches its first final outcome.
		private set
		{
			if (_statusCode != value)
			{
				lock (_syncObj)
				{
					if (_statusCode != value)
					{
						// first status is set: API is running, start the timer
						if ((_statusCode == ApiStatus.Undefined) &&
							(value != ApiStatus.Undefined))
						{
							_expirationTimeUtc = DateTime.UtcNow.AddMinutes(5);
						}

						// Only an actual change of code raises the version.
						_statusVersion++;
						_statusCode = value;
					}
				}
			}
		}
	}

	public int? PercentProgress
	{
		get
		{
			lock (_syncObj)
			{
				return _percentProgress;
			}
		}
		// Setting the same value again neither raises the version nor wakes pollers.
		set
		{
			lock (_syncObj)
			{
				if (_percentProgress != value)
				{
					_percentProgress = value;
					_statusVersion++;
					// Wakes every GetApiCallStatus caller blocked in Monitor.Wait so that it can
					// return the new value.
					System.Threading.Monitor.PulseAll(_syncObj);
				}
			}
		}
	}

	public string StatusText
	{
		get
		{
			lock (_syncObj)
			{
				return _statusText;
			}
		}
		set
		{
			lock (_syncObj)
			{
				if (_statusText != value)
				{
					_statusText = value;
					_statusVersion++;
					System.Threading.Monitor.PulseAll(_syncObj);
				}
			}
		}
	}

	/// <summary>
	/// Cooperative cancellation point: the running method calls it where stopping is acceptable.
	/// Once CancelAsync has been called, the ServerCancelledException unwinds the method.
	/// </summary>
	public void SafeToCancel()
	{
		if (_cancellationPending)
		{
			throw new ServerCancelledException();
		}
	}

	/// <summary>
	/// Converts a completed/total count to a percentage using integer division, clamped to 0..100.
	/// For example, 3 of 8 gives 300/8 = 37, and 9 of 8 gives 112, which is clamped to 100. A total
	/// of 0 reports 0 instead of dividing by zero.
	/// </summary>
	public void SetPercentProgressEx(int completed, int total)
	{
		if (total == 0)
		{
			PercentProgress = 0;
		}
		else
		{
			PercentProgress = Math.Min(Math.Max(completed * 100 / total, 0), 100);
		}
	}

	/// <summary>
	/// Records the outcome and the result together under the lock, so a poller never sees Succeeded
	/// without its result.
	/// </summary>
	public void SetStatusSucceeded(object result)
	{
		lock (_syncObj)
		{
			StatusCode = ApiStatus.Succeeded;
			_result = result;
			// The version is raised here as well, so pollers still wake when the code was already
			// Succeeded and only the result is replaced.
			_statusVersion++;
			System.Threading.Monitor.PulseAll(_syncObj);
		}
	}

	/// <summary>
	/// Stores a formatted message and formatted details taken from the exception; GetApiCallStatus
	/// reports an error object whenever the message is non-null.
	/// </summary>
	public void SetStatusFailed(Exception ex)
	{
		lock (_syncObj)
		{
			StatusCode = ApiStatus.Failed;
			_errorMessage = ExceptionFormatter.Format(ex);
			_errorDetails = ExceptionFormatter.SafeFormatExceptionInfo(ex, 0);
			_statusVersion++;
			System.Threading.Monitor.PulseAll(_syncObj);
		}
	}

	public void SetStatusCancelled()
	{
		lock (_syncObj)
		{
			StatusCode = ApiStatus.Cancelled;
			_statusVersion++;
			System.Threading.Monitor.PulseAll(_syncObj);
		}
	}

	/// <summary>
	/// Appends one log line tagged with a freshly raised version. That version is greater than any
	/// version a client has already received, so the next poll returns the line.
	/// </summary>
	public void WriteLine(string line)
	{
		if (line == null)
		{
			throw new ArgumentNullException("line");
		}

		lock (_syncObj)
		{
			_statusVersion++;
			_logOutput.Add(new KeyValuePair<int, string>(_statusVersion, line));
			System.Threading.Monitor.PulseAll(_syncObj);
		}
	}

	/// <summary>
	/// Becomes true five minutes after the first status code is set. The field is read once into a
	/// local so the null check and the comparison use the same value.
	/// </summary>
	public bool HasExpired
	{
		get
		{
			DateTime? expirationTimeUtc = _expirationTimeUtc;
			return (expirationTimeUtc != null) && (expirationTimeUtc.Value < DateTime.UtcNow);
		}
	}

	/// <summary>
	/// Returns a snapshot of the call's state. If the client's lastKnownStatusVersion still matches
	/// and the timeout is nonzero, it first waits up to that many milliseconds for any pulse, then
	/// returns whatever is current on wake or timeout. A timeout of 0 never waits, and removeStatus
	/// tells the caller that the call has a final status code.
	/// </summary>
	public ApiCallStatus GetApiCallStatus(int lastKnownStatusVersion,
		int millisecondsTimeout, out bool removeStatus)
	{
		lock (_syncObj)
		{
			if ((_statusVersion == lastKnownStatusVersion) && (millisecondsTimeout != 0))
			{
				System.Threading.Monitor.Wait(_syncObj, millisecondsTimeout);
			}

			ApiCallStatus status = new ApiCallStatus();
			status.StatusVersion = _statusVersion;
			status.StatusCode = _statusCode;
			status.PercentProgress = _percentProgress;
			status.StatusText = _statusText;
			// A stored JToken is passed through unchanged; any other result is converted into a
			// token by a fresh JsonSerializer on each poll.
			if (_result != null)
			{
				JToken result = _result as JToken;
				if (result != null)
				{
					status.Result = result;
				}
				else
				{
					JsonSerializer serializer = new JsonSerializer();
					JTokenWriter writer = new JTokenWriter();
					serializer.Serialize(writer, _result);
					status.Result = writer.Token;
				}
			}

			for (int i = _logOutput.Count - 1; i >= 0; i--)
			{
				KeyValuePair<int, string> logExcerpt = _logOutput[i];
				if (logExcerpt.Key <= lastKnownStatusVersion)
				{
					_logOutput.RemoveAt(i);
				}
			}
			// The remaining lines are joined with line breaks, and LogOutput stays unset when
			// there is nothing new.
			if (_logOutput.Count > 0)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				foreach (var kvp in _logOutput)
				{
					sb.AppendLine(kvp.Value);
				}
				status.LogOutput = sb.ToString();
			}

			if (_errorMessage != null)
			{
				ApiError error = new ApiError();
				error.Message = _errorMessage;
				error.Details = _errorDetails;
				status.Error = error;
			}

			removeStatus = (_statusCode != ApiStatus.Undefined);

			return status;
		}
	}
}

/// <summary>
/// Runs work that reports through a terminal session and relays that terminal's messages into an
/// ApiCallContext while the work runs.
/// </summary>
internal static class TerminalRunner
{
	public static void RunWithTerminal(SessionContext service, ApiCallContext context,
		Action<Guid> action)
	{
		// The terminal is created before the work starts, and the finally block closes it even if
		// the action throws.
		Guid terminalID = service.TerminalCreate();
		try
		{
			// The action runs asynchronously with the terminal ID while this thread keeps reading
			// messages; the loop ends once the delegate completes.
			var delegateResult = action.BeginInvoke(terminalID, null, null);
			bool cancelTerminal = false;
			while (!delegateResult.IsCompleted)
			{
				// A pending API cancellation is forwarded to the terminal only once.
				if (!cancelTerminal && context.CancellationPending)
				{
					service.TerminalCancelAsync(terminalID);
					cancelTerminal = true;
				}
				// Passes 1000 as the read wait, which paces the loop between completion checks.
				WriteTerminalMessagesToApiContext(service, context, terminalID, 1000);
			}
			// One final read without waiting picks up messages written just before the action
			// finished.
			WriteTerminalMessagesToApiContext(service, context, terminalID, 0);
			// EndInvoke rethrows any exception from the action on this thread.
			action.EndInvoke(delegateResult);
		}
		finally
		{
			service.TerminalClose(terminalID);
		}
	}

	/// <summary>
	/// Maps each terminal message onto the context. Progress and status text replace the current
	/// values, non-null text becomes a log line, and an end message stops reading the rest of the
	/// batch. Any other message kind is ignored.
	/// </summary>
	private static void WriteTerminalMessagesToApiContext(SessionContext service,
		ApiCallContext context, Guid terminalID, int waitMilliseconds)
	{
		foreach (TerminalMessage message in
			service.TerminalReadMessages(terminalID, waitMilliseconds, true))
		{
			if (message is ProgressTerminalMessage)
			{
				context.PercentProgress =
					((ProgressTerminalMessage)message).ProgressPercentage;
			}
			else if (message is StatusTerminalMessage)
			{
				context.StatusText = ((StatusTerminalMessage)message).StatusText;
			}
			else if (message is TextTerminalMessage)
			{
				string text = ((TextTerminalMessage)message).Text;
				if (text != null)
				{
					context.WriteLine(text);
				}
			}
			else if (message is TerminalEndMessage)
			{
				break;
			}
		}
	}
}
