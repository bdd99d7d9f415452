/*
 * Exposes every mail-server operation in two forms that share one machinery. The Begin/End methods
 * hand an IAsyncResult from StartAsync to EndAsync. The public Async methods return a Task built
 * by StartTask, which starts the same operation with a completion callback and forwards its
 * outcome into a TaskCompletionSource. Each operation is named by a MethodId plus an ordered
 * argument list, and both forms run identical argument checks first, so bad input throws
 * synchronously rather than faulting a Task or surfacing at End. Each End method must receive the
 * IAsyncResult of a matching Begin call, checked against the id, or one of several ids, passed to
 * EndAsync.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.ComponentModel;
using Rebex;
using Rebex.Net;
using Rebex.Mime;
using Rebex.Mime.Headers;
namespace Rebex.Net
{
	/// <summary>
	/// Provides IMAP4rev1 client functionality (RFC 3501, including extensions).
	/// </summary>
	public partial class Imap : NetworkSession, IValidatingCertificateEvent
	{
		/// <summary>
		/// Adapts the callback-based StartAsync/FinishAsync pair to a Task: it creates a
		/// TaskCompletionSource, starts the operation with a completion callback, and returns the
		/// source's Task before the operation finishes. TResult is what the Task exposes, and
		/// TInnerResult is the raw type FinishAsync yields, which the optional transform converts.
		/// Every outcome settles the Task once, as a value, a cancellation or an exception. The
		/// args array is forwarded unchanged, so its order must match what the operation behind the
		/// given MethodId reads.
		/// </summary>
		private static Task<TResult> StartTask<TResult, TInnerResult>(Imap obj, MethodId id, Transform<TResult, TInnerResult> transform, object state, params object[] args)
        {
			// Passing state makes it the Task's AsyncState, matching the state object an
			// IAsyncResult carries, so callers of either form recover it the same way.
			var tcs = new TaskCompletionSource<TResult>(state);

			// if automatic observation of task exceptions is enabled, observe all TaskExceptions, even when they are not handled
			var observeExceptionsAutomatically = AutoObserveTaskExceptions(obj, id);

			// Completion callback for the operation. Every path ends in one of the TrySet calls
			// and the catch blocks swallow everything else, so a failure reaches the caller
			// through the returned Task instead of escaping from the callback.
			AsyncCallback ct = (ar) =>
			{
				// Starts at the default so the variable is assigned on every path; it is only
				// passed on after a successful cast or transform.
				TResult result = default(TResult);

				try
				{
					// FinishAsync reports an operation failure through the out parameter instead
					// of throwing it, so the branches below sort that value. Anything it does
					// throw, along with a failing cast or transform, is caught below.
					var res = FinishAsync(ar, obj, null, out var exception, id);

					// send operation error messages as exceptions ...
					if (exception == null)
					{
						// Without a transform the raw result is cast directly, so TResult must
						// match the runtime type the operation produces. A null result becomes
						// null for reference types, but unboxing null into a value type such as
						// Boolean throws, and the general catch turns that into a faulted Task.
						// For example, CheckForUpdates yields a boxed Boolean that is unboxed
						// here.
						if (transform != null)
							result = transform(((TInnerResult)(res)));
						else
							result = (TResult)res;

						// TrySet is used rather than Set, so if the Task were already settled the
						// call returns false instead of throwing out of the callback.
						tcs.TrySetResult(result);
					}
					// ... except OperationCanceledException, which has its own api
					else if (exception is OperationCanceledException)
						tcs.TrySetCanceled();
					else
						tcs.TrySetException(exception);
				}
				catch (OperationCanceledException)
				{
					// Cancellation that is thrown rather than returned still ends as a cancelled
					// Task, not a faulted one, so an awaiting caller sees TaskCanceledException in
					// both cases.
					tcs.TrySetCanceled();
				}
				catch (Exception ex)
				{
					// send StartAsync or FinishAsync exceptions through TaskCompletionSource
					tcs.TrySetException(ex);
				}
				finally
				{
					// When enabled, reading Task.Exception marks a faulted Task's exception as
					// observed, so it does not raise TaskScheduler.UnobservedTaskException when
					// the Task is collected without anyone looking at it. For a successful or
					// cancelled Task the property is null and reading it changes nothing.
					if (observeExceptionsAutomatically)
					{
						_ = tcs.Task.Exception;
					}
				}
			};

			// start async method
			StartAsync(true, obj, id, ct, state, args);

			// Returned at once; it completes when the callback runs. The public callers validate
			// arguments before reaching StartTask, so their exceptions go straight to the caller
			// instead of faulting this Task.
			return tcs.Task;
		}

		/// <summary>
		/// Shortcut for operations whose raw result already has the Task's type: TInnerResult
		/// equals TResult and no transform is supplied, so the callback simply casts. Callers that
		/// return a plain Task pass object as TResult, and the value is then dropped.
		/// </summary>
		private static Task<TResult> StartTask<TResult>(Imap obj, MethodId id, object state, params object[] args)
		{
			return StartTask<TResult, TResult>(obj, id, null, state, args);
		}

		#region Connect / Disconnect / Secure
		/// <summary>
		/// Connects to an IMAP server and establishes the connection.
		/// </summary>
		/// <param name="serverName">A string containing server name or its IP.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <remarks>
		/// Port <strong>143</strong> is used.
		/// </remarks>
		internal IAsyncResult BeginConnect(string serverName, AsyncCallback callback, object state)
		{
			// Always port 143 without TLS; because the port is not zero, the default-port branch
			// in BeginConnectInternal is skipped, but the host and range checks still run.
			return this.BeginConnectInternal(serverName, 143, null, SslMode.None, callback, state);
		}
		public Task<String> ConnectAsync(string serverName, object state = null)
		{
			// Same fixed port 143 and plain connection as the callback overload; the Task's string
			// is the server response that EndConnect would return.
			return ConnectInternalAsync(serverName, 143, null, SslMode.None, state);
		}

		/// <summary>
		/// Connects to an IMAP server and establishes the connection.
		/// </summary>
		/// <param name="serverName">A string containing server name or its IP.</param>
		/// <param name="serverPort">A number specifying port to connect to.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <remarks>
		/// The time needed to establish the connection depends on the network conditions and may vary in long range.
		/// To determine whether an asynchronous connection has successfully been completed, call the IsConnected method
		/// or inspect the IAsyncResult.Success property. To retrieve a response sent by an IMAP server, call the
		/// EndConnect method.
		/// </remarks>
		internal IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state)
		{
			// An explicit port is used as given with no TLS; a port of 0 still falls into the
			// default-port rule and becomes 143.
			return BeginConnectInternal(serverName, serverPort, null, SslMode.None, callback, state);
		}
		public Task<String> ConnectAsync(string serverName, int serverPort, object state = null)
		{
			return ConnectInternalAsync(serverName, serverPort, null, SslMode.None, state);
		}
		/// <summary>
		/// Connects to an IMAP server and establishes the connection.
		/// </summary>
		/// <param name="serverName">A string containing server name or its IP.</param>
		/// <param name="serverPort">A number specifying port to connect to.</param>
		/// <param name="parameters">Requested security parameters of SSL/TLS connection.</param>
		/// <param name="security">Specifies the desired connection security options.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		[Obsolete("This overload of the Connect method has been deprecated and will be removed. Use another variant and specify parameters using Settings object instead.", true)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		internal IAsyncResult BeginConnect(string serverName, int serverPort, TlsParameters parameters, ImapSecurity security, AsyncCallback callback, object state)
		{
			// Casts the security enum straight to SslMode, so the two enums must share numeric
			// values for the choice to carry over. The Obsolete attribute with true as its second
			// argument makes any compiled call to this overload an error.
			return BeginConnectInternal(serverName, serverPort, parameters, (SslMode)security, callback, state);
		}


		internal IAsyncResult BeginConnect(string serverName, SslMode security, AsyncCallback callback, object state)
		{
			// Port 0 here means choose by security mode: BeginConnectInternal turns it into 993
			// for Implicit and 143 for every other mode.
			return BeginConnectInternal(serverName, 0, null, security, callback, state);
		}
		public Task<String> ConnectAsync(string serverName, SslMode security, object state = null)
		{
			// For example, ConnectAsync(host, SslMode.Implicit) reaches ConnectInternalAsync with
			// port 0 and connects on 993; with SslMode.None it connects on 143.
			return ConnectInternalAsync(serverName, 0, null, security, state);
		}

		internal IAsyncResult BeginConnect(string serverName, int serverPort, SslMode security, AsyncCallback callback, object state)
		{
			// Caller-chosen port combined with a security mode; only a port of 0 is replaced by
			// the mode's default.
			return BeginConnectInternal(serverName, serverPort, null, security, callback, state);
		}
		public Task<String> ConnectAsync(string serverName, int serverPort, SslMode security, object state = null)
		{
			return ConnectInternalAsync(serverName, serverPort, null, security, state);
		}

		/// <summary>
		/// Completes a pending asynchronous connection request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginConnect method.</param>
		/// <returns>A string containing the server's response.</returns>
		internal string EndConnect(IAsyncResult asyncResult)
		{
			// Passes the name EndAsync reports under together with the Connect id, so the
			// IAsyncResult must come from one of the BeginConnect overloads.
			return EndConnectInternal(asyncResult, "Connect");
		}

		internal IAsyncResult BeginConnectInternal(string serverName, int serverPort, TlsParameters parameters, SslMode security, AsyncCallback callback, object state)
		{
			// Validates and normalizes the target before anything starts, so bad input throws here
			// rather than at EndConnect. The order matters: the name is trimmed before the
			// emptiness and host checks, and a zero port is replaced before the range check, which
			// would otherwise reject it.
			if (serverName == null)
				throw new ArgumentNullException("serverName");

			// Trimming first makes a name made only of spaces fail as empty, and keeps surrounding
			// spaces away from IsValidHost and from the connection itself.
			serverName = serverName.Trim();
			if (serverName.Length == 0)
				throw new ArgumentException("Hostname cannot be empty.", "serverName");

			// Zero is the only value treated as a request for the default; any other value,
			// negative ones included, goes on to the range check unchanged.
			if (serverPort == 0)
			{
				if (security == SslMode.Implicit)
					serverPort = 993;
				else
					serverPort = 143;
			}

			// Only the trimmed name reaches this check, so leading or trailing spaces alone never
			// cause a rejection here.
			if (!NetworkUtil.IsValidHost(serverName))
				throw new ArgumentException("Hostname is invalid.", "serverName");

			// Valid ports are 1 through 65535 inclusive. For example, 70000 or -1 throws here,
			// while 0 never reaches this point as 0 because it was already replaced by 143 or 993.
			if (serverPort < 1 || serverPort > 65535)
				throw Messages.CreateArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");

			// The argument order serverName, serverPort, parameters, security is what the Connect
			// operation reads, and ConnectInternalAsync passes the same order, so a change to one
			// must be made in both. The first argument is false here while StartTask passes true.
			return StartAsync(false, this, MethodId.Connect, callback, state, serverName, serverPort, parameters, security);
		}

		/// <summary>
		/// Repeats BeginConnectInternal's checks step for step, so the Task and callback forms
		/// accept and reject the same input; any change to one set of checks must be mirrored in
		/// the other.
		/// </summary>
		internal Task<String> ConnectInternalAsync(string serverName, int serverPort, TlsParameters parameters, SslMode security, object state = null)
		{
			if (serverName == null)
				throw new ArgumentNullException("serverName");

			serverName = serverName.Trim();
			if (serverName.Length == 0)
				throw new ArgumentException("Hostname cannot be empty.", "serverName");

			if (serverPort == 0)
			{
				if (security == SslMode.Implicit)
					serverPort = 993;
				else
					serverPort = 143;
			}

			if (!NetworkUtil.IsValidHost(serverName))
				throw new ArgumentException("Hostname is invalid.", "serverName");

			if (serverPort < 1 || serverPort > 65535)
				throw Messages.CreateArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");

			// The trimmed name and resolved port go to StartTask, so the operation never sees port
			// 0 or padded names.
			return StartTask<String>(this, MethodId.Connect, state, serverName, serverPort, parameters, security);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private string EndConnectInternal(IAsyncResult asyncResult, string name)
		{
			// The name parameter lets each public End method report under its own name, while the
			// id check stays fixed to Connect.
			return (string)EndAsync(asyncResult, this, name, MethodId.Connect);
		}

		/// <summary>
		/// Begins an asynchronous request to disconnect from an IMAP server and close the connection.
		/// </summary>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <remarks>
		/// To determine whether an asynchronous disconnect has successfully been completed, call the IsConnected method
		/// or inspect the IAsyncResult.Success property. To retrieve a response sent by an IMAP server, call the
		/// EndDisconnect method.
		/// </remarks>
		internal IAsyncResult BeginDisconnect(AsyncCallback callback, object state)
		{
			// No arguments are passed; the Disconnect operation acts on the connection held by
			// this instance.
			return StartAsync(false, this, MethodId.Disconnect, callback, state);
		}
		public Task<String> DisconnectAsync(object state = null)
		{
			// The Task's string is the same server response EndDisconnect returns.
			return StartTask<String>(this, MethodId.Disconnect, state);
		}

		/// <summary>
		/// Completes a pending asynchronous disconnect request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginDisconnect method.</param>
		/// <returns>A string containing the server's response.</returns>
		/// <seealso cref="Rebex.Net.Imap.BeginDisconnect">BeginDisconnect</seealso>
		internal string EndDisconnect(IAsyncResult asyncResult)
		{
			// The id must match the one BeginDisconnect started, and the string names the
			// operation for EndAsync.
			return (string)EndAsync(asyncResult, this, "Disconnect", MethodId.Disconnect);
		}

		/// <summary>
		/// Turns on SSL/TLS security on active IMAP connection.
		/// </summary>
		/// <param name="parameters">TLS parameters or null to use defaults.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		[Obsolete("This overload of the Secure method has been deprecated and will be removed. Use another variant and specify parameters using Settings object instead.", false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		internal IAsyncResult BeginSecure(TlsParameters parameters, AsyncCallback callback, object state)
		{
			// Because the argument is typed TlsParameters, the compiler wraps it in a one-element
			// array even when it is null, so this overload sends the same argument shape as the
			// parameterless one. The Obsolete attribute with false only produces a compiler
			// warning.
			return StartAsync(false, this, MethodId.Secure, callback, state, parameters);
		}

		/// <summary>
		/// Starts negotiation of SSL/TLS-secured session on active IMAP connection.
		/// </summary>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <remarks>
		/// <note type="caution">
		/// Synchronous versions of the <strong>BeginSecure</strong> and <strong>Secure</strong> methods
		/// are not thread-safe. A deadlock could occur if there is a simultaneous access to the connection
		/// through a separate thread.
		/// </note>
		/// </remarks>
		internal IAsyncResult BeginSecure(AsyncCallback callback, object state)
		{
			// The explicit one-element array holding null fills the parameters slot with null; a
			// bare null would instead be taken as a null params array, and the operation would
			// receive no argument list at all.
			return StartAsync(false, this, MethodId.Secure, callback, state, new object[] { null });
		}
		public Task SecureAsync(object state = null)
		{
			// Same one-element null argument as BeginSecure; object is given as TResult only
			// because StartTask needs a result type, and the untyped Task drops the value.
			return StartTask<object>(this, MethodId.Secure, state, new object[] { null });
		}
		/// <summary>
		/// Completes a pending asynchronous start of SSL/TLS-secured session request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginSecure method.</param>
		/// <seealso cref="Rebex.Net.Imap.BeginSecure(AsyncCallback, object)">BeginSecure</seealso>
		internal void EndSecure(IAsyncResult asyncResult)
		{
			// Nothing is returned, but EndAsync is still called so the operation started under the
			// Secure id is completed and matched.
			EndAsync(asyncResult, this, "Secure", MethodId.Secure);
		}
		#endregion

		#region Login functions

		#region Login

		/// <summary>
		/// Begins an asynchronous login request using an already chosen <see cref="Rebex.Net.ImapAuthentication">authentication method</see> (no method negotiation).
		/// </summary>
		/// <param name="method">Authentication method.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <seealso cref="Rebex.Net.ImapAuthentication">Authentication method</seealso>
		internal IAsyncResult BeginLogin(ImapAuthentication method, AsyncCallback callback, object state)
		{
			// Starts under the Login id with only the method; no credentials accompany it, unlike
			// the Login3 overloads.
			return StartAsync(false, this, MethodId.Login, callback, state, method);
		}

		public Task LoginAsync(ImapAuthentication method, object state = null)
		{
			// Task form of the method-only login; the same Login id and single argument are used.
			return StartTask<object>(this, MethodId.Login, state, method);
		}

		/// <summary>
		/// Begins an asynchronous login request using a certain arbitrary authentication method.
		/// </summary>
		/// <param name="provider">A <see cref="Rebex.Net.GssApiProvider">GSSAPI authentication provider</see>.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginLogin(GssApiProvider provider, AsyncCallback callback, object state)
		{
			// The GSSAPI provider goes under its own Login2 id, so the operation behind it
			// receives a provider rather than an authentication method.
			return StartAsync(false, this, MethodId.Login2, callback, state, provider);
		}

		public Task LoginAsync(GssApiProvider provider, object state = null)
		{
			// Same Login2 id and provider argument as BeginLogin, so EndLogin and this Task see
			// the same operation.
			return StartTask<object>(this, MethodId.Login2, state, provider);
		}


		/// <summary>
		/// Begins an asynchronous login request using a <see cref="Rebex.Net.ImapAuthentication">specified authentication method</see>.
		/// </summary>
		/// <param name="userName">User's name.</param>
		/// <param name="password">User's password.</param>
		/// <param name="method">Authentication method.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <seealso cref="Rebex.Net.ImapAuthentication">Authentication method</seealso>
		internal IAsyncResult BeginLogin(string userName, string password, ImapAuthentication method, AsyncCallback callback, object state)
		{
			// Credential checks run before starting, so null or blank input throws immediately
			// rather than at EndLogin.
			if (userName == null)
				throw new ArgumentNullException("userName");
			// A user name made only of whitespace is rejected, but a non-blank name with padding
			// is passed on untrimmed, unlike the host name during connect.
			if (userName.Trim().Length == 0)
				throw new ArgumentException("String cannot have zero length.", "userName");

			// Only null is refused for the password; an empty string passes this check.
			if (password == null)
				throw new ArgumentNullException("password");

			// Argument order is userName, password, method; the token overloads reuse this Login3
			// layout with null in the user slot and the token in the password slot.
			return StartAsync(false, this, MethodId.Login3, callback, state, userName, password, method);
		}

		public Task LoginAsync(String userName, String password, ImapAuthentication method, object state = null)
		{
			if (userName == null)
				throw new ArgumentNullException("userName");

			if (userName.Trim().Length == 0)
				throw new ArgumentException("String cannot have zero length.", "userName");
			if (password == null)
				throw new ArgumentNullException("password");

			// Identical checks and Login3 argument order to BeginLogin, so both forms send the
			// same arguments.
			return StartTask<object>(this, MethodId.Login3, state, userName, password, method);
		}

		/// <summary>
		/// Begins an asynchronous login request using a <see cref="Rebex.Net.ImapAuthentication">token-based authentication method</see>.
		/// </summary>
		/// <param name="token">The token to authenticate with.</param>
		/// <param name="method">Authentication method.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <exception cref="Rebex.Net.ImapException">
		/// Authentication method is not token-based. Use <strong>Begin Login</strong> variant with user name and password instead.
		/// </exception>
		/// <seealso cref="Rebex.Net.ImapAuthentication">Authentication method</seealso>
		internal IAsyncResult BeginLogin(string token, ImapAuthentication method, AsyncCallback callback, object state)
		{
			if (token == null)
				throw new ArgumentNullException("token");
			if (token.Trim().Length == 0)
				throw new ArgumentException("String cannot have zero length.", "token");

			// Only OAuth20 counts as token-based; any other method, including Auto, throws
			// ImapException with OperationFailure status before anything starts.
			if (method != ImapAuthentication.OAuth20)
				throw new ImapException(
					string.Format("Authentication method {0} is not token-based.", method),
					ImapExceptionStatus.OperationFailure);

			// The token travels in the password position of Login3 with a null user name. For
			// example, a token with OAuth20 produces the arguments null, token, OAuth20.
			return StartAsync(false, this, MethodId.Login3, callback, state, null, token, method);
		}

		public Task LoginAsync(string token, ImapAuthentication method, object state = null)
		{
			if (token == null)
				throw new ArgumentNullException("token");
			if (token.Trim().Length == 0)
				throw new ArgumentException("String cannot have zero length.", "token");

			if (method != ImapAuthentication.OAuth20)
				throw new ImapException(
					string.Format("Authentication method {0} is not token-based.", method),
					ImapExceptionStatus.OperationFailure);

			// Same token layout as BeginLogin: null user, the token as password, then the method.
			return StartTask<object>(this, MethodId.Login3, state, null, token, method);
		}
		/// <summary>
		/// Begins an asynchronous login request using a <strong>context-dependent authentication method</strong>.
		/// User name and password can be used to authenticate to several authentication services.
		/// Context dependence is specified using <see cref="Rebex.Net.ImapSettings.AutomaticAuthentication">AutomaticAuthentication property</see>.
		/// </summary>
		/// <param name="userName">User's name.</param>
		/// <param name="password">User's password.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginLogin(string userName, string password, AsyncCallback callback, object state)
		{
			// Auto lets the session settings choose the mechanism; the checks of the overload with
			// an explicit method still apply because this call goes through it.
			return BeginLogin(userName, password, ImapAuthentication.Auto, callback, state);
		}

		public Task LoginAsync(String userName, String password, object state = null)
		{
			// Routes through LoginAsync with an explicit method, so the user-name and password
			// checks run there.
			return LoginAsync(userName, password, ImapAuthentication.Auto, state);
		}

		/// <summary>
		/// Completes a pending asynchronous login request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginLogin method.</param>
		/// <seealso cref="Rebex.Net.Imap.BeginLogin(string, string, AsyncCallback, object)">BeginLogin</seealso>
		/// <seealso cref="Rebex.Net.Imap.BeginLogin(string, string, Rebex.Net.ImapAuthentication, AsyncCallback, object)">BeginLogin (ImapAuthentication)</seealso>
		/// <seealso cref="Rebex.Net.Imap.BeginLogin(Rebex.Net.ImapAuthentication, AsyncCallback, object)">BeginLogin (ImapAuthentication, without credentials)</seealso>
		/// <seealso cref="Rebex.Net.Imap.BeginLogin(Rebex.Net.GssApiProvider, AsyncCallback, object)">BeginLogin (GssApiProvider)</seealso>
		/// <seealso cref="Rebex.Net.Imap.BeginLogin(string, Rebex.Net.ImapAuthentication, AsyncCallback, object)">BeginLogin (token-based)</seealso>
		internal void EndLogin(IAsyncResult asyncResult)
		{
			// Accepts results started under any of the three login ids, because the overloads
			// start under Login, Login2 or Login3 and all complete here.
			EndAsync(asyncResult, this, "Login", MethodId.Login, MethodId.Login2, MethodId.Login3);
		}
		#endregion

		#endregion

		#region Mailbox operations

		/// <summary>
		/// Begins an asynchronous request to check for new messages and changes to their flags or permanent identifiers.
		/// </summary>
		/// <remarks>
		/// If this method is called after a successful connection and authentication, it will return <strong>false</strong>.
		/// Calling it after a folder has been selected (e.g. by <see cref="Rebex.Net.Imap.GetMessageList(int, int, int, Rebex.Net.ImapListFields)">GetMessageList</see> method etc.) will
		/// check for updates from the folder in question.
		/// </remarks>
		/// <param name="duration">Maximum duration the process should last, in seconds. This value must be at least 1.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginCheckForUpdates(int duration, AsyncCallback callback, object state)
		{
			// Durations below 1 second throw before starting; 1 is exactly what the parameterless
			// overloads pass, so it always passes this check.
			if (duration < 1)
				throw Messages.CreateArgumentOutOfRangeException("duration", duration, "Argument is out of range of valid values.");

			return StartAsync(false, this, MethodId.CheckForUpdates, callback, state, duration);
		}
		public Task<Boolean> CheckForUpdatesAsync(int duration, object state = null)
		{
			if (duration < 1)
				throw Messages.CreateArgumentOutOfRangeException("duration", duration, "Argument is out of range of valid values.");

			// The Boolean is unboxed straight from the raw result, since no transform is given.
			return StartTask<Boolean>(this, MethodId.CheckForUpdates, state, duration);
		}

		/// <summary>
		/// Begins an asynchronous request to check for new messages and changes to their flags or permanent identifiers.
		/// This variant limits the duration of the check to 1 second.
		/// </summary>
		/// <remarks>
		/// If this method is called after a successful connection and authentication, it will return <strong>false</strong>.
		/// Calling it after a folder has been selected (e.g. by <see cref="Rebex.Net.Imap.GetMessageList(int, int, int, Rebex.Net.ImapListFields)">GetMessageList</see> method etc.) will
		/// check for updates from the folder in question.
		/// </remarks>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginCheckForUpdates(AsyncCallback callback, object state)
		{
			// Fixes the duration at 1, the smallest value the range check allows.
			return BeginCheckForUpdates(1, callback, state);
		}
		public Task<Boolean> CheckForUpdatesAsync(object state = null)
		{
			return CheckForUpdatesAsync(1, state);
		}

		/// <summary>
		/// Completes a pending asynchronous check-for-updates request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginCheckForUpdates method.</param>
		/// <returns>
		/// The return value of this method is <strong>true</strong> if the operation completes successfully and server has some new or modified messages
		/// or message flags. Calling the <strong>CheckForUpdates</strong> method prior to successful connection, prior to successful authentication or
		/// after disconnection will result also in the <see cref="Rebex.Net.ImapException"/> exception being thrown.
		/// </returns>
		/// <seealso cref="Rebex.Net.Imap.BeginCheckForUpdates(int,AsyncCallback,object)">BeginCheckForUpdates</seealso>
		internal bool EndCheckForUpdates(IAsyncResult asyncResult)
		{
			// The unboxing cast requires the operation to produce a boxed Boolean, which matches
			// what the Task form unboxes in StartTask.
			return (Boolean)EndAsync(asyncResult, this, "CheckForUpdates", MethodId.CheckForUpdates);
		}

		/// <summary>
		/// Begins an asynchronous request to check for a folder existence.
		/// </summary>
		/// <param name="folder">Name of the folder to check for.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginFolderExists(String folder, AsyncCallback callback, object state)
		{
			// The folder is not checked here, so a null or empty name reaches the FolderExists
			// operation unchanged, whereas the folder commands below reject both before starting.
			return StartAsync(false, this, MethodId.FolderExists, callback, state, folder);
		}

		public Task<bool> FolderExistsAsync(String folder, object state = null)
		{
			// Same unchecked forwarding as BeginFolderExists; the Task's Boolean is the raw result
			// unboxed.
			return StartTask<Boolean>(this, MethodId.FolderExists, state, folder);
		}

		/// <summary>
		/// Completes a pending asynchronous folder existence checking request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginFolderExists method.</param>
		/// <returns>Bool - does the folder exist?</returns>
		/// <seealso cref="Rebex.Net.Imap.BeginFolderExists(String, AsyncCallback, object)">BeginFolderExists</seealso>
		internal bool EndFolderExists(IAsyncResult asyncResult)
		{
			return (Boolean)EndAsync(asyncResult, this, "FolderExists", MethodId.FolderExists);
		}
		/// <summary>
		/// Begins an asynchronous request to get a list of all IMAP folders available for the user (on the IMAP server).
		/// </summary>
		/// <param name="folder">Path to the top folder which will be used to base search.</param>
		/// <param name="mode">Search mode to use when querying the server.</param>
		/// <param name="recursive">Specifies whether to list all subfolders of the specified folder.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <seealso cref="Rebex.Net.Imap.GetFolderList">GetFolderList</seealso>
		internal IAsyncResult BeginGetFolderList(String folder, ImapFolderListMode mode, bool recursive, AsyncCallback callback, object state)
		{
			// Folder, mode and recursive are forwarded without checks, in that order, so a null
			// folder reaches the GetFolderList operation as given.
			return StartAsync(false, this, MethodId.GetFolderList, callback, state, folder, mode, recursive);
		}

		public Task<ImapFolderCollection> GetFolderListAsync(String folder, ImapFolderListMode mode, bool recursive, object state = null)
		{
			// Cast to ImapFolderCollection happens in StartTask, so the raw result must be that
			// type or null.
			return StartTask<ImapFolderCollection>(this, MethodId.GetFolderList, state, folder, mode, recursive);
		}

		/// <summary>
		/// Completes a pending asynchronous get-folder-list request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginGetFolderList method with appropriate arguments.</param>
		/// <returns>
		/// The return value of this method is a <see cref="Rebex.Net.ImapFolderCollection">collection of <strong>ImapFolder</strong> objects</see>.
		/// </returns>
		/// <seealso cref="Rebex.Net.Imap.BeginGetFolderList(String, ImapFolderListMode, bool, AsyncCallback, object)">BeginGetFolderList</seealso>
		internal ImapFolderCollection EndGetFolderList(IAsyncResult asyncResult)
		{
			return (ImapFolderCollection)EndAsync(asyncResult, this, "GetFolderList", MethodId.GetFolderList);
		}

		/// <summary>
		/// Begins an asynchronous request to unselect (close) the currently selected mailbox (folder), with the option
		/// to also expunge the messaged marked as Deleted.
		/// </summary>
		/// <param name="purgeDeleted">Specifies whether to permanently delete messages marked for deletion as well.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <seealso cref="Rebex.Net.Imap.UnselectFolder()">UnselectFolder</seealso>
		internal IAsyncResult BeginUnselectFolder(Boolean purgeDeleted, AsyncCallback callback, object state)
		{
			// The purge choice travels as a boxed Boolean; the parameterless overloads pass false.
			return StartAsync(false, this, MethodId.UnselectFolder, callback, state, purgeDeleted);
		}

		public Task UnselectFolderAsync(Boolean purgeDeleted, object state = null)
		{
			return StartTask<object>(this, MethodId.UnselectFolder, state, purgeDeleted);
		}

		/// <summary>
		/// Begins an asynchronous request to unselect (close) the currently selected mailbox (folder).
		/// Messages marked as Deleted are not purged.
		/// </summary>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <seealso cref="Rebex.Net.Imap.BeginUnselectFolder(bool, AsyncCallback, object)">BeginUnselectFolder</seealso>
		internal IAsyncResult BeginUnselectFolder(AsyncCallback callback, object state)
		{
			// Delegates with purgeDeleted false, so messages marked deleted stay in the folder.
			return this.BeginUnselectFolder(false, callback, state);
		}

		public Task UnselectFolderAsync(object state = null)
		{
			return UnselectFolderAsync(false, state);
		}

		/// <summary>
		/// Completes a pending asynchronous unselect-folder request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginUnselectFolder method.</param>
		/// <seealso cref="Rebex.Net.Imap.BeginUnselectFolder(AsyncCallback, object)">BeginUnselectFolder</seealso>
		/// <seealso cref="Rebex.Net.Imap.BeginUnselectFolder(bool, AsyncCallback, object)">BeginUnselectFolder (with purging)</seealso>
		internal void EndUnselectFolder(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, this, "UnselectFolder", MethodId.UnselectFolder);
		}

		/// <summary>
		/// Begins an asynchronous request to select a mailbox (folder) for reading or writing.
		/// </summary>
		/// <param name="folder">Name of the folder to be selected.</param>
		/// <param name="readOnly">Decide whether to select folder for reading or also writing.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginSelectFolder(String folder, Boolean readOnly, AsyncCallback callback, object state)
		{
			// Only null is refused; an empty name is passed on, unlike create, delete and rename,
			// which also reject zero length.
			if (folder == null)
				throw new ArgumentNullException("folder");

			// The folder name is passed as given, without the ConvertToModUTF7 step the
			// ExecuteLocked folder commands apply here, followed by the read-only choice.
			return StartAsync(false, this, MethodId.SelectFolder, callback, state, folder, readOnly);
		}

		public Task SelectFolderAsync(String folder, Boolean readOnly, object state = null)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			// Same checks and argument order as BeginSelectFolder.
			return StartTask<object>(this, MethodId.SelectFolder, state, folder, readOnly);
		}

		/// <summary>
		/// Completes a pending asynchronous select-folder request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginSelectFolder method.</param>
		/// <seealso cref="Rebex.Net.Imap.BeginSelectFolder(String, Boolean, AsyncCallback, object)">BeginSelectFolder (with explicit select method selection)</seealso>
		internal void EndSelectFolder(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, this, "SelectFolder", MethodId.SelectFolder);
		}
		/// <summary>
		/// Begins an asynchronous request to create a mailbox (folder) with a specified name.
		/// </summary>
		/// <param name="folder">Name of the folder to be created.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginCreateFolder(String folder, AsyncCallback callback, object state)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			// Length is checked without trimming, so a name made only of spaces passes and is
			// sent.
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			// Folder creation has no dedicated id: ExecuteLocked receives the command word and an
			// object array of arguments. The explicit new object[] keeps the converted name nested
			// as one argument, so the operation sees two arguments, the word and the array, rather
			// than the name spread beside the word. Names go through ConvertToModUTF7, the
			// modified UTF-7 form the protocol uses for mailbox names.
			return StartAsync(false, this, MethodId.ExecuteLocked, callback, state, "CREATE", new object[] { ImapTools.ConvertToModUTF7(folder) });
		}

		public Task CreateFolderAsync(String folder, object state = null)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			// Mirrors BeginCreateFolder's checks and ExecuteLocked layout exactly.
			return StartTask<object>(this, MethodId.ExecuteLocked, state, "CREATE", new object[] { ImapTools.ConvertToModUTF7(folder) });
		}

		/// <summary>
		/// Completes a pending asynchronous create-folder request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginCreateFolder method.</param>
		/// <seealso cref="Rebex.Net.Imap.BeginCreateFolder(String, AsyncCallback, object)">BeginCreateFolder</seealso>
		internal void EndCreateFolder(IAsyncResult asyncResult)
		{
			// Matches on the shared ExecuteLocked id, the same id delete, rename, subscribe and
			// unsubscribe use.
			EndAsync(asyncResult, this, "CreateFolder", MethodId.ExecuteLocked);
		}

		/// <summary>
		/// Begins an asynchronous request to delete a specified mailbox (folder).
		/// </summary>
		/// <param name="folder">Name of the folder to be deleted.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginDeleteFolder(String folder, AsyncCallback callback, object state)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			// Same ExecuteLocked layout as create, with DELETE as the command word and the
			// converted name as the only inner argument.
			return StartAsync(false, this, MethodId.ExecuteLocked, callback, state, "DELETE", new object[] { ImapTools.ConvertToModUTF7(folder) });
		}

		public Task DeleteFolderAsync(String folder, object state = null)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			// Identical checks and argument layout to BeginDeleteFolder.
			return StartTask<object>(this, MethodId.ExecuteLocked, state, "DELETE", new object[] { ImapTools.ConvertToModUTF7(folder) });
		}

		/// <summary>
		/// Completes a pending asynchronous delete-folder request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginDeleteFolder method.</param>
		/// <seealso cref="Rebex.Net.Imap.BeginDeleteFolder(String, AsyncCallback, object)">BeginDeleteFolder</seealso>
		internal void EndDeleteFolder(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, this, "DeleteFolder", MethodId.ExecuteLocked);
		}

		/// <summary>
		/// Begins an asynchronous request to rename a specified mailbox (folder).
		/// </summary>
		/// <remarks>
		/// Using this method, the INBOX folder can only be renamed if the server supports the IMAP4rev1 version
		/// of the protocol, or the IMAP4rev1 extension.
		/// </remarks>
		/// <param name="folder">Name of the folder to be renamed.</param>
		/// <param name="newFolderName">New name of the folder.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginRenameFolder(String folder, String newFolderName, AsyncCallback callback, object state)
		{
			// Both names are validated independently; either one null or empty throws before
			// anything is sent.
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");
			if (newFolderName == null)
				throw new ArgumentNullException("newFolderName");
			if (newFolderName.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "newFolderName");

			// The inner array keeps the order old name, new name, each converted separately. For
			// example, renaming A to B sends RENAME with the inner arguments converted A,
			// converted B; swapping them would rename in the opposite direction.
			return StartAsync(false, this, MethodId.ExecuteLocked, callback, state, "RENAME", new object[] { ImapTools.ConvertToModUTF7(folder), ImapTools.ConvertToModUTF7(newFolderName) });
		}

		public Task RenameFolderAsync(String folder, String newFolderName, object state = null)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");
			if (newFolderName == null)
				throw new ArgumentNullException("newFolderName");
			if (newFolderName.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "newFolderName");

			// Mirrors BeginRenameFolder's checks and argument order exactly.
			return StartTask<object>(this, MethodId.ExecuteLocked, state, "RENAME", new object[] { ImapTools.ConvertToModUTF7(folder), ImapTools.ConvertToModUTF7(newFolderName) });
		}

		/// <summary>
		/// Completes a pending rename-folder request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginRenameFolder method.</param>
		/// <seealso cref="Rebex.Net.Imap.BeginRenameFolder(String, String, AsyncCallback, object)">BeginRenameFolder</seealso>
		internal void EndRenameFolder(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, this, "RenameFolder", MethodId.ExecuteLocked);
		}
		/// <summary>
		/// Begins an asynchronous request to make the specified folder active for the IMAP server.
		/// </summary>
		/// <param name="folder">Name of the folder to be subscribed to.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginSubscribe(String folder, AsyncCallback callback, object state)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			// SUBSCRIBE uses the same single-name layout as create and delete.
			return StartAsync(false, this, MethodId.ExecuteLocked, callback, state, "SUBSCRIBE", new object[] { ImapTools.ConvertToModUTF7(folder) });
		}

		public Task SubscribeAsync(String folder, object state = null)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			// Same checks and layout as BeginSubscribe.
			return StartTask<object>(this, MethodId.ExecuteLocked, state, "SUBSCRIBE", new object[] { ImapTools.ConvertToModUTF7(folder) });
		}

		/// <summary>
		/// Completes a pending subscribe-folder request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginSubscribe method.</param>
		/// <seealso cref="Rebex.Net.Imap.BeginSubscribe(String, AsyncCallback, object)">BeginSubscribe</seealso>
		internal void EndSubscribe(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, this, "Subscribe", MethodId.ExecuteLocked);
		}

		/// <summary>
		/// Begins an asynchronous request to make the specified folder inactive for the IMAP server.
		/// </summary>
		/// <param name="folder">Name of the folder to be unsubscribed from.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginUnsubscribe(String folder, AsyncCallback callback, object state)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			// UNSUBSCRIBE mirrors the subscribe call and differs only in the command word.
			return StartAsync(false, this, MethodId.ExecuteLocked, callback, state, "UNSUBSCRIBE", new object[] { ImapTools.ConvertToModUTF7(folder) });
		}

		public Task UnsubscribeAsync(String folder, object state = null)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			// Same checks and layout as BeginUnsubscribe.
			return StartTask<object>(this, MethodId.ExecuteLocked, state, "UNSUBSCRIBE", new object[] { ImapTools.ConvertToModUTF7(folder) });
		}


		/// <summary>
		/// Completes a pending unsubscribe-folder request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginUnsubscribe method.</param>
		/// <seealso cref="Rebex.Net.Imap.BeginUnsubscribe(String, AsyncCallback, object)">BeginUnsubscribe</seealso>
		internal void EndUnsubscribe(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, this, "Unsubscribe", MethodId.ExecuteLocked);
		}
		/// <summary>
		/// Begins an asynchronous request to read a summary of a specific folder.
		/// </summary>
		/// <param name="folder">Folder path to use as source.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginGetFolderInfo(String folder, AsyncCallback callback, object state)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			// GetFolderInfo has its own id, and the name is forwarded unconverted, unlike the
			// ExecuteLocked commands.
			return StartAsync(false, this, MethodId.GetFolderInfo, callback, state, folder);
		}

		public Task<ImapFolder> GetFolderInfoAsync(String folder, object state = null)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			// Same null and empty checks as BeginGetFolderInfo; the raw result is cast to
			// ImapFolder in StartTask.
			return StartTask<ImapFolder>(this, MethodId.GetFolderInfo, state, folder);
		}

		/// <summary>
		/// Completes a pending asynchronous get-folder-info request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginGetFolderInfo method.</param>
		/// <returns>
		/// The return value of this method is an <see cref="Rebex.Net.ImapFolder">ImapFolder</see> object containing information about the folder in question.
		/// </returns>
		/// <seealso cref="Rebex.Net.Imap.BeginGetFolderInfo(String,AsyncCallback,object)">BeginGetFolderInfo</seealso>
		internal ImapFolder EndGetFolderInfo(IAsyncResult asyncResult)
		{
			return (ImapFolder)EndAsync(asyncResult, this, "GetFolderInfo", MethodId.GetFolderInfo);
		}

		/// <summary>
		/// Begins an asynchronous request to create a checkpoint in the selected folder.
		/// </summary>
		/// <remarks>
		/// Checkpointing means making sure that the changes made in the currently selected folder so far are committed and can be viewed by other users.
		/// </remarks>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginRequestCheckpoint(AsyncCallback callback, object state)
		{
			// No arguments are passed; the checkpoint applies to the folder currently selected on
			// this session.
			return StartAsync(false, this, MethodId.RequestCheckpoint, callback, state);
		}

		public Task RequestCheckpointAsync(object state = null)
		{
			return StartTask<object>(this, MethodId.RequestCheckpoint, state);
		}

		/// <summary>
		/// Completes a pending checkpoint request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginRequestCheckpoint method.</param>
		internal void EndRequestCheckpoint(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, this, "RequestCheckpoint", MethodId.RequestCheckpoint);
		}

		#region		Purge
		/// <summary>
		/// Begins an asynchronous request to permanently remove all (or just one) messages marked for deletion in the selected folder.
		/// </summary>
		/// <remarks>
		/// This is usually done by calling <see cref="ImapMessageBase.Delete">message's Delete method</see> first and then calling Purge method, which
		/// effectively executes the EXPUNGE command. The Purge method can also be used from the <see cref="ImapMessageBase.Purge">ImapMessageBase.Purge method</see>.
		/// </remarks>
		/// <param name="messageSet">Set of messages to be purged.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginPurge(ImapMessageSet messageSet, AsyncCallback callback, object state)
		{
			// A null set or the all-messages set skips both checks and purges everything marked
			// deleted; only a narrower set needs the conditions below.
			if (messageSet != null && !messageSet.IsAll)
			{
				// A partial purge must be expressed by unique IDs; a sequence-number set throws
				// ArgumentException.
				if (!messageSet.IsUniqueIdSet)
					throw new ArgumentException("Purge method only accepts message sets based on unique IDs.", "messageSet");
				// ANDing the three masks leaves the Uid bit only when the server supports it and
				// it is enabled on this client. For example, supported but not enabled gives Uid &
				// 0 & Uid = 0, so the call throws InvalidOperationException.
				if ((_supportedExtensions & _enabledExtensions & ImapExtensions.Uid) == 0)
					throw new InvalidOperationException("Purge method can only accept message sets on servers that support the UIDPLUS extension.");
			}

			// The set itself, possibly null, is the only argument passed on.
			return StartAsync(false, this, MethodId.Purge, callback, state, messageSet);
		}
		public Task PurgeAsync(ImapMessageSet messageSet, object state = null)
		{
			if (messageSet != null && !messageSet.IsAll)
			{
				if (!messageSet.IsUniqueIdSet)
					throw new ArgumentException("Purge method only accepts message sets based on unique IDs.", "messageSet");
				if ((_supportedExtensions & _enabledExtensions & ImapExtensions.Uid) == 0)
					throw new InvalidOperationException("Purge method can only accept message sets on servers that support the UIDPLUS extension.");
			}

			// Same checks and single argument as BeginPurge, so both forms accept the same sets.
			return StartTask<object>(this, MethodId.Purge, state, messageSet);
		}

		/// <summary>
		/// Begins an asynchronous request to permanently remove all messages marked for deletion in the selected folder.
		/// </summary>
		/// <remarks>
		/// This is usually done by calling <see cref="ImapMessageBase.Delete">message's Delete method</see> first and then calling Purge method, which
		/// effectively executes the EXPUNGE command. The Purge method can also be used from the <see cref="ImapMessageBase.Purge">ImapMessageBase.Purge method</see>.
		/// </remarks>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		/// <seealso cref="Rebex.Net.Imap.BeginPurge(Rebex.Net.ImapMessageSet, AsyncCallback, object)">BeginPurge</seealso>
		internal IAsyncResult BeginPurge(AsyncCallback callback, object state)
		{
			// Passes ImapMessageSet.All, which satisfies the IsAll test and therefore never needs
			// the extension.
			return BeginPurge(ImapMessageSet.All, callback, state);
		}
		public Task PurgeAsync(object state = null)
		{
			return PurgeAsync(ImapMessageSet.All, state);
		}

		/// <summary>
		/// Completes a pending asynchronous purge request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginPurge method.</param>
		internal void EndPurge(IAsyncResult asyncResult)
		{
			EndAsync(asyncResult, this, "Purge", MethodId.Purge);
		}
		#endregion

		#region		Search
		/// <summary>
		/// Begins an asynchronous search through a message set by certain criteria.
		/// </summary>
		/// <param name="messageSet">Subset of messages to search in.</param>
		/// <param name="fields">Fields that will be retrieved from the IMAP server.
		/// <note type="caution">The search algorithm is <strong>trying to minimize connection</strong> usage,
		/// so it can end up making <strong>more requests to the IMAP server</strong> (but receives server responses in one piece),
		/// instead of reusing one request and receiving multiple responses.</note> Therefore, if a huge amount of messages
		/// is being requested, it is <strong>more efficient to retrieve less fields in more requests, rather than a lot of fields at once.</strong>
		/// In KB-sized mailboxes these differences are of course negligible.  <seealso cref="Rebex.Net.ImapListFields">ImapListFields documentation</seealso>.
		/// </param>
		/// <param name="parameters">Search parameters.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginSearch(ImapMessageSet messageSet, ImapListFields fields, ImapSearchParameter[] parameters, AsyncCallback callback, object state)
		{
			// All three checks run before starting; an empty parameters array is accepted, and
			// only null is refused.
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");

			if (parameters == null)
				throw new ArgumentNullException("parameters");

			// None on its own is rejected; any other value, including combinations of fields,
			// passes.
			if (fields == ImapListFields.None)
				throw new ArgumentException("No fields specified.", "fields");

			// Argument order messageSet, fields, parameters is what the Search operation reads,
			// and the Task form uses the same order.
			return StartAsync(false, this, MethodId.Search, callback, state, messageSet, fields, parameters);
		}

		public Task<ImapMessageCollection> SearchAsync(ImapMessageSet messageSet, ImapListFields fields, ImapSearchParameter[] parameters, object state = null)
		{
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (fields == ImapListFields.None)
				throw new ArgumentException("No fields specified.", "fields");

			return StartTask<ImapMessageCollection>(this, MethodId.Search, state, messageSet, fields, parameters);
		}

		/// <summary>
		/// Begins an asynchronous search through all messages of the selected folder by certain criteria.
		/// </summary>
		/// <param name="fields">Fields that will be retrieved from the IMAP server.
		/// <note type="caution">The search algorithm is <strong>trying to minimize connection</strong> usage,
		/// so it can end up making <strong>more requests to the IMAP server</strong> (but receives server responses in one piece),
		/// instead of reusing one request and receiving multiple responses.</note> Therefore, if a huge amount of messages
		/// is being requested, it is <strong>more efficient to retrieve less fields in more requests, rather than a lot of fields at once.</strong>
		/// In KB-sized mailboxes these differences are of course negligible.  <seealso cref="Rebex.Net.ImapListFields">ImapListFields documentation</seealso>.
		/// </param>
		/// <param name="parameters">Search parameters.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginSearch(ImapListFields fields, ImapSearchParameter[] parameters, AsyncCallback callback, object state)
		{
			// Uses ImapMessageSet.InternalAll, not the All set Purge uses; the null check in the
			// full overload then always passes.
			return BeginSearch(ImapMessageSet.InternalAll, fields, parameters, callback, state);
		}
		public Task<ImapMessageCollection> SearchAsync(ImapListFields fields, ImapSearchParameter[] parameters, object state = null)
		{
			// Same InternalAll default as the callback overload, so the checks in SearchAsync
			// still apply.
			return SearchAsync(ImapMessageSet.InternalAll, fields, parameters, state);
		}

		/// <summary>
		/// Completes a pending asynchronous search request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginSearch method with appropriate arguments.</param>
		/// <returns>
		/// The return value of this method is an <see cref="Rebex.Net.ImapMessageCollection">ImapMessageCollection</see> object
		/// containing messages that match the given search parameters and contain the preset (per search used) fields.
		/// </returns>
		/// <seealso cref="Rebex.Net.Imap.BeginSearch(ImapMessageSet, ImapListFields, ImapSearchParameter[], AsyncCallback, object)">BeginSearch</seealso>
		/// <seealso cref="Rebex.Net.Imap.BeginSearch(ImapListFields, ImapSearchParameter[], AsyncCallback, object)">BeginSearch (without messageSet parameter)</seealso>
		internal ImapMessageCollection EndSearch(IAsyncResult asyncResult)
		{
			return (ImapMessageCollection)EndAsync(asyncResult, this, "Search", MethodId.Search);
		}
		#endregion

		#region		SetMessageFlags
		/// <summary>
		/// Begins an asynchronous request to set or change the flags of the specified message set.
		/// </summary>
		/// <param name="messageSet">Set of messages to act on.</param>
		/// <param name="action">Type of action.</param>
		/// <param name="flags">Message flags to be set/reset/inverted.</param>
		/// <param name="keywords">Additional keywords to use as flags. Only applicable on servers which support the IMAP4rev1 Character keywords extension.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginSetMessageFlags(ImapMessageSet messageSet, ImapFlagAction action, ImapMessageFlags flags,
			string[] keywords, AsyncCallback callback, object state)
		{
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");

			// Any value with the Recent bit set throws, even when combined with allowed flags. For
			// example, Seen together with Recent is refused as a whole, so nothing is partly
			// applied.
			if ((flags & ImapMessageFlags.Recent) != 0)
				throw new ArgumentException(
					"The 'Recent' flag cannot be set by the client, it is assigned and cleared automatically by the server.",
					"flags");

			// Keyword validation lives in ImapTools.CheckKeywords and runs only after the
			// message-set and flag checks pass; the overloads without keywords pass null into it.
			ImapTools.CheckKeywords(keywords);
			// Argument order messageSet, action, flags, keywords is what SetMessageFlags reads,
			// and the Task form passes the same order.
			return StartAsync(false, this, MethodId.SetMessageFlags, callback, state, messageSet, action, flags, keywords);
		}
		public Task SetMessageFlagsAsync(ImapMessageSet messageSet, ImapFlagAction action, ImapMessageFlags flags,
											string[] keywords, object state = null)
		{
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");

			if ((flags & ImapMessageFlags.Recent) != 0)
				throw new ArgumentException(
					"The 'Recent' flag cannot be set by the client, it is assigned and cleared automatically by the server.",
					"flags");

			ImapTools.CheckKeywords(keywords);
			// Same three checks in the same order as BeginSetMessageFlags, so both forms reject
			// the same input.
			return StartTask<object>(this, MethodId.SetMessageFlags, state, messageSet, action, flags, keywords);
		}

		/// <summary>
		/// Begins an asynchronous request to set or change the flags of the specified message set.
		/// </summary>
		/// <param name="messageSet">Set of messages to act on.</param>
		/// <param name="action">Type of action.</param>
		/// <param name="flags">Message flags to be set/reset/inverted.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginSetMessageFlags(ImapMessageSet messageSet, ImapFlagAction action, ImapMessageFlags flags, AsyncCallback callback, object state)
		{
			// Every narrower overload funnels into the full one, so its null, Recent and keyword
			// checks apply on every path.
			return BeginSetMessageFlags(messageSet, action, flags, null, callback, state);
		}

		/// <summary>
		/// Begins an asynchronous request to set or change the flags of a message with a specified sequence number.
		/// </summary>
		/// <param name="sequenceNumber">Sequence number of the message to act on.</param>
		/// <param name="action">Type of action.</param>
		/// <param name="flags">Message flags to be set/reset/inverted.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginSetMessageFlags(int sequenceNumber, ImapFlagAction action, ImapMessageFlags flags, AsyncCallback callback, object state)
		{
			// The int overload of Build is chosen here, while passing a string selects the
			// unique-identifier overload, so the argument's type decides how the message is
			// addressed.
			return BeginSetMessageFlags(ImapMessageSet.Build(sequenceNumber), action, flags, null, callback, state);
		}
		/// <summary>
		/// Begins an asynchronous request to set or change the flags of a message with a specified unique identifier.
		/// </summary>
		/// <param name="uniqueId">Reference to the message to act on.</param>
		/// <param name="action">Type of action.</param>
		/// <param name="flags">Message flags to be set/reset/inverted.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginSetMessageFlags(string uniqueId, ImapFlagAction action, ImapMessageFlags flags,
													   AsyncCallback callback, object state)
		{
			// Builds the set from the unique identifier and passes null keywords to the full
			// overload.
			return BeginSetMessageFlags(ImapMessageSet.Build(uniqueId), action, flags, null, callback, state);
		}
		/// <summary>
		/// Begins an asynchronous request to set or change the flags of a message with a specified sequence number.
		/// </summary>
		/// <param name="sequenceNumber">Sequence number of the message to act on.</param>
		/// <param name="action">Type of action.</param>
		/// <param name="flags">Message flags to be set/reset/inverted.</param>
		/// <param name="keywords">Additional keywords to use as flags. Only applicable on servers which support the IMAP4rev1 Character keywords extension.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginSetMessageFlags(int sequenceNumber, ImapFlagAction action, ImapMessageFlags flags, string[] keywords, AsyncCallback callback, object state)
		{
			// Sequence-number set plus caller keywords; the full overload still runs CheckKeywords
			// on them.
			return BeginSetMessageFlags(ImapMessageSet.Build(sequenceNumber), action, flags, keywords, callback, state);
		}
		public Task SetMessageFlagsAsync(int sequenceNumber, ImapFlagAction action, ImapMessageFlags flags, string[] keywords, object state = null)
		{
			// Routes through the set-based SetMessageFlagsAsync, so the Recent and keyword checks
			// apply here too.
			return SetMessageFlagsAsync(ImapMessageSet.Build(sequenceNumber), action, flags, keywords, state);
		}
		/// <summary>
		/// Begins an asynchronous request to set or change the flags of a message with a specified unique identifier.
		/// </summary>
		/// <param name="uniqueId">Reference to the message to act on.</param>
		/// <param name="action">Type of action.</param>
		/// <param name="flags">Message flags to be set/reset/inverted.</param>
		/// <param name="keywords">Additional keywords to use as flags. Only applicable on servers which support the IMAP4rev1 Character keywords extension.</param>
		/// <param name="callback">An AsyncCallback delegate.</param>
		/// <param name="state">User defined state object.</param>
		/// <returns>An IAsyncResult object that represents the asynchronous operation.</returns>
		internal IAsyncResult BeginSetMessageFlags(string uniqueId, ImapFlagAction action, ImapMessageFlags flags,
													   string[] keywords, AsyncCallback callback, object state)
		{
			// Unique-identifier set plus caller keywords, handed to the full overload.
			return BeginSetMessageFlags(ImapMessageSet.Build(uniqueId), action, flags, keywords, callback, state);
		}
		public Task SetMessageFlagsAsync(string uniqueId, ImapFlagAction action, ImapMessageFlags flags, string[] keywords, object state = null)
		{
			// The Task forms always take a keywords argument; pass null for none, which the
			// set-based overload hands to CheckKeywords.
			return SetMessageFlagsAsync(ImapMessageSet.Build(uniqueId), action, flags, keywords, state);
		}

		/// <summary>
		/// Completes a pending asynchronous set-message-flags request.
		/// </summary>
		/// <param name="asyncResult">An IAsyncResult object obtained by calling the BeginSetMessageFlags method.</param>
		/// <seealso cref="Rebex.Net.Imap.BeginSetMessageFlags(Rebex.Net.ImapMessageSet, Rebex.Net.ImapFlagAction, Rebex.Net.ImapMessageFlags, AsyncCallback, object)">BeginSetMessageFlags</seealso>
		internal void EndSetMessageFlags(IAsyncResult asyncResult)
		{
			// Every set-flag overload completes here, because they all start under the
			// SetMessageFlags id.
			EndAsync(asyncResult, this, "SetMessageFlags", MethodId.SetMessageFlags);
		}
		#endregion

		#endregion
	}
} //namespace
