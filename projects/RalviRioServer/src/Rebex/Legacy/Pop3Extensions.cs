/*
 * Exposes the Pop3 client's asynchronous operations as static extension methods following the
 * Begin/End pattern. Each Begin method starts an operation and returns an IAsyncResult. The
 * matching End method, given that same IAsyncResult, completes the operation and returns its
 * result or raises its failure. Every method passes its arguments unchanged to the Pop3 member
 * with the same name and parameter list and keeps no state of its own, so the session lives
 * entirely in the Pop3 instance.
 */
using System;
using Rebex.Net;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Rebex.Mime;
using Rebex.Mail;

namespace Rebex.Legacy
{
	/// <summary>
	/// Contains all extension (new) methods defined for <see cref="Pop3"/>.
	/// </summary>
	[ComVisible(false)]
	public static class Pop3Extensions
	{
		/// <summary>
		/// Asynchronously begins the Connect operation. 
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="serverName">name or an IP address of the server to connect</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndConnect"/>
		/// <remarks>Hostname in the certificate is verified against <paramref name="serverName"/> hostname.</remarks>
		/// <exception cref="ArgumentNullException"><paramref name="serverName"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <overloads>
		/// <summary>
		/// Asynchronously begins Connect operation.
		/// </summary>
		/// <remarks>
		/// Clears session state at the beginning of the operation.
		/// </remarks>
		/// </overloads>
		public static IAsyncResult BeginConnect(this Pop3 instance, string serverName, AsyncCallback callback, object state)
		{
			// Nothing is checked or copied here: serverName, callback and state go straight
			// through. By the Begin/End convention the callback receives the IAsyncResult returned
			// here, state comes back as its AsyncState, and EndConnect must be given that
			// IAsyncResult to get the greeting or see a failure.
			return instance.BeginConnect(serverName, callback, state);
		}

		/// <summary>
		/// Asynchronously begins the Connect operation. 
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="serverName">name or an IP address of the server to connect</param>
		/// <param name="serverPort">port number on the server to connect of</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndConnect"/>
		/// <remarks>Hostname in the certificate is verified against <paramref name="serverName"/> hostname.</remarks>
		/// <exception cref="ArgumentException"><paramref name="serverPort"/> is not in the range 1 to 65535</exception>
		/// <exception cref="ArgumentNullException"><paramref name="serverName"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		public static IAsyncResult BeginConnect(this Pop3 instance, string serverName, int serverPort, AsyncCallback callback, object state)
		{
			// Differs from the two-argument form only by passing serverPort through. The wrapper
			// does no range check, so the documented ArgumentException for a bad port comes from
			// the Pop3 call.
			return instance.BeginConnect(serverName, serverPort, callback, state);
		}

		/// <summary>
		/// Asynchronously begins the Connect operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="serverName">name or an IP address of the server to connect</param>
		/// <param name="serverPort">port number on the server to connect of</param>
		/// <param name="parameters">Advanced controls of the SSL/TLS negotiation. </param>
		/// <param name="security">Determines whether SSL/TLS is used from the start, on demand, or not at all. </param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndConnect"/>
		/// <remarks>Hostname in the certificate is verified against <paramref name="serverName"/> hostname.</remarks>
		/// <exception cref="ArgumentException"><paramref name="serverPort"/> is not in the range 1 to 65535.-or-<paramref name="security"/> is <see cref="Pop3Security.None"/> but the <paramref name="serverPort"/> is 995, which is reserved for POP3S.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="serverName"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("This overload of the Connect method has been deprecated and will be removed. Use another variant and specify parameters using Settings object instead.", true)]
		[Browsable(false)]
		public static IAsyncResult BeginConnect(this Pop3 instance, string serverName, int serverPort, TlsParameters parameters, Pop3Security security, AsyncCallback callback, object state)
		{
			// Because the Obsolete attribute is set with error true, compiling a new call to this
			// overload fails, and the Browsable and EditorBrowsable attributes hide it from
			// designers and IntelliSense. The body still forwards for code that binds to it at run
			// time.
			return instance.BeginConnect(serverName, serverPort, parameters, security, callback, state);
		}

		/// <summary>
		/// Asynchronously begins the Connect operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="serverName">name or an IP address of the server to connect</param>
		/// <param name="security">Determines whether SSL/TLS is used from the start, on demand, or not at all.</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndConnect"/>
		/// <remarks>Hostname in the certificate is verified against <paramref name="serverName"/> hostname.</remarks>
		/// <exception cref="ArgumentNullException"><paramref name="serverName"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		public static IAsyncResult BeginConnect(this Pop3 instance, string serverName, SslMode security, AsyncCallback callback, object state)
		{
			// Takes an SslMode in place of the Pop3Security and TlsParameters pair of the obsolete
			// overload. Which overload runs is decided at compile time by the static types of the
			// arguments.
			return instance.BeginConnect(serverName, security, callback, state);
		}

		/// <summary>
		/// Asynchronously begins the Connect operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="serverName">name or an IP address of the server to connect</param>
		/// <param name="serverPort">port number on the server to connect of</param>
		/// <param name="security">Determines whether SSL/TLS is used from the start, on demand, or not at all.</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndConnect"/>
		/// <remarks>Hostname in the certificate is verified against <paramref name="serverName"/> hostname.</remarks>
		/// <exception cref="ArgumentException"><paramref name="serverPort"/> is not in the range 1 to 65535.-or-<paramref name="security"/> is <see cref="SslMode.None"/> but the <paramref name="serverPort"/> is 995, which is reserved for POP3S.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="serverName"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		public static IAsyncResult BeginConnect(this Pop3 instance, string serverName, int serverPort, SslMode security, AsyncCallback callback, object state)
		{
			// Combines an explicit port with an SslMode. Both values are passed through untouched,
			// including the port-and-security combination that the documentation lists as invalid.
			return instance.BeginConnect(serverName, serverPort, security, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of a <see cref="BeginConnect(string, AsyncCallback, object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>Server's greeting.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginConnect(string, AsyncCallback, object)"/>
		/// <remarks>
		/// Clears session state when the response is processed.
		/// </remarks>
		public static string EndConnect(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Every BeginConnect overload above is completed here. Call it once per IAsyncResult,
			// from the same Pop3 instance that started the operation; the returned greeting is
			// whatever Pop3's EndConnect produces.
			return instance.EndConnect(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the Disconnect operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="rollbackChanges">if set to <b>true</b> all changes made to maildrop are discarded.</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndDisconnect"/>
		public static IAsyncResult BeginDisconnect(this Pop3 instance, bool rollbackChanges, AsyncCallback callback, object state)
		{
			// rollbackChanges is passed as it is; the wrapper does nothing to the maildrop itself.
			return instance.BeginDisconnect(rollbackChanges, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="BeginDisconnect"/> operation.
		/// </summary>
		/// <returns>Server's response.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <param name="instance">this</param>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginDisconnect"/>
		public static string EndDisconnect(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Completes BeginDisconnect and returns the server's response text from Pop3; errors
			// from the disconnect are raised here, not from the Begin call.
			return instance.EndDisconnect(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the Secure operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="parameters">Advanced controls of the SSL/TLS negotiation. </param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndSecure"/>
		/// <remarks>Hostname in the certificate is verified against the client IP address.</remarks>
		/// <exception cref="ArgumentNullException"><paramref name="parameters"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("This overload of the Secure method has been deprecated and will be removed. Use another variant and specify parameters using Settings object instead.", true)]
		[Browsable(false)]
		public static IAsyncResult BeginSecure(this Pop3 instance, TlsParameters parameters, AsyncCallback callback, object state)
		{
			// Obsolete with error true, like the TlsParameters BeginConnect overload; the call
			// still compiles inside this class because the Pop3 member is the one invoked.
			return instance.BeginSecure(parameters, callback, state);
		}

		/// <summary>
		/// Asynchronously begins the Secure operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndSecure"/>
		/// <remarks>Hostname in the certificate is verified against the client IP address.</remarks>
		public static IAsyncResult BeginSecure(this Pop3 instance, AsyncCallback callback, object state)
		{
			// Takes no TLS settings; whatever negotiation options apply come from the Pop3
			// instance.
			return instance.BeginSecure(callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="M:Pop3.BeginSecure(System.AsyncCallback,System.Object)"/> or <see cref="M:Pop3.BeginSecure(Rebex.Net.TlsParameters,System.AsyncCallback,System.Object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>Server's response.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		public static void EndSecure(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Completes either BeginSecure overload. It returns nothing, so the only sign of a
			// failed negotiation is the exception raised from this call.
			instance.EndSecure(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the Login operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="method">Authentication mechanism to be used in the Login operation.</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndLogin"/>
		/// <remarks>The communication must be secure when using <see cref="Pop3Authentication.Plain"/> authentication method.</remarks>
		/// <exception cref="ArgumentException"><paramref name="method"/> is <see cref="Pop3Authentication.Gssapi"/> or <see cref="Pop3Authentication.Auto"/>. Use another variant of <see cref="M:Pop3.BeginLogin(System.AsyncCallback,System.Object)"/> instead.</exception>
		public static IAsyncResult BeginLogin(this Pop3 instance, Pop3Authentication method, AsyncCallback callback, object state)
		{
			// Passes only the authentication method, with no user name or password. Rejecting
			// Gssapi or Auto, as documented, is left to the Pop3 call.
			return instance.BeginLogin(method, callback, state);
		}

		/// <summary>
		/// Asynchronously begins the Login operation using Gssapi authentication.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="provider">Gssapi provider.</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndLogin"/>
		public static IAsyncResult BeginLogin(this Pop3 instance, GssApiProvider provider, AsyncCallback callback, object state)
		{
			// Passes the GssApiProvider object through as it is; the wrapper neither creates nor
			// disposes it.
			return instance.BeginLogin(provider, callback, state);
		}

		/// <summary>
		/// Asynchronously begins the Login operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="userName">name of the user on the POP3 server</param>
		/// <param name="password">password for specified <paramref name="userName"/></param>
		/// <param name="method">Authentication mechanism to be used in the Login operation.</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndLogin"/>
		/// <remarks>The communication must be secure when using <see cref="Pop3Authentication.Plain"/> authentication method.</remarks>
		/// <exception cref="ArgumentException"><paramref name="method"/> is <see cref="Pop3Authentication.Gssapi"/> or <see cref="Pop3Authentication.Auto"/>. Use another variant of <see cref="M:Pop3.BeginLogin(System.AsyncCallback,System.Object)"/> instead.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="password"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic).-or-<paramref name="userName"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="Pop3Exception">Invalid format of POP3 user name.</exception>
		/// <seealso cref="M:Pop3.BeginLogin(System.AsyncCallback,System.Object)"/>
		/// <seealso cref="M:Pop3.BeginLogin(System.Net.ICredentials,System.Boolean,System.AsyncCallback,System.Object)"/>
		public static IAsyncResult BeginLogin(this Pop3 instance, string userName, string password, Pop3Authentication method, AsyncCallback callback, object state)
		{
			// User name, password and method are passed through unchanged, so the documented null
			// checks and user-name validation happen in Pop3.
			return instance.BeginLogin(userName, password, method, callback, state);
		}

		/// <summary>
		/// Asynchronously begins the Login operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="userName">name of the user on the POP3 server</param>
		/// <param name="password">password for specified <paramref name="userName"/></param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndLogin"/>
		/// <exception cref="ArgumentNullException"><paramref name="password"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic).-or-<paramref name="userName"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="Pop3Exception">Invalid format of POP3 user name.</exception>
		/// <seealso cref="M:Pop3.BeginLogin(Rebex.Net.Pop3Authentication,System.AsyncCallback,System.Object)"/>
		/// <seealso cref="M:Pop3.BeginLogin(System.Net.ICredentials,System.Boolean,System.AsyncCallback,System.Object)"/>
		public static IAsyncResult BeginLogin(this Pop3 instance, string userName, string password, AsyncCallback callback, object state)
		{
			// Same as the overload above but without an explicit method; the choice of mechanism
			// is left to Pop3.
			return instance.BeginLogin(userName, password, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="M:Pop3.BeginLogin(System.AsyncCallback,System.Object)"/>, <see cref="M:Pop3.BeginLogin(System.Net.ICredentials,System.Boolean,System.AsyncCallback,System.Object)"/> or <see cref="M:Pop3.BeginLogin(System.String,System.String,Rebex.Net.Pop3Authentication,System.AsyncCallback,System.Object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>Server's response.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		public static void EndLogin(this Pop3 instance, IAsyncResult asyncResult)
		{
			// One EndLogin completes all BeginLogin overloads, since each returns an IAsyncResult
			// that Pop3 tracks itself.
			instance.EndLogin(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the Undelete operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndUndelete"/>
		public static IAsyncResult BeginUndelete(this Pop3 instance, AsyncCallback callback, object state)
		{
			// Takes no message number; the operation applies to the session as a whole.
			return instance.BeginUndelete(callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="BeginUndelete"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginUndelete"/>
		public static void EndUndelete(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Returns nothing; completion without an exception is the only success signal.
			instance.EndUndelete(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the Delete operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="sequenceNumber">sequence number of the message to be deleted</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndDelete"/>
		public static IAsyncResult BeginDelete(this Pop3 instance, int sequenceNumber, AsyncCallback callback, object state)
		{
			// sequenceNumber is passed through unchecked, so validating it is left to Pop3.
			return instance.BeginDelete(sequenceNumber, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="BeginDelete"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginDelete"/>
		public static void EndDelete(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Like EndUndelete, returns nothing and reports failure only through exceptions.
			instance.EndDelete(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the GetMessageList operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="fields">selection of fields to be returned</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndGetMessageList"/>
		public static IAsyncResult BeginGetMessageList(this Pop3 instance, Pop3ListFields fields, AsyncCallback callback, object state)
		{
			// fields selects what Pop3 fetches for each message; the selection is passed through
			// and not checked here.
			return instance.BeginGetMessageList(fields, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of a <see cref="BeginGetMessageList(Rebex.Net.Pop3ListFields,AsyncCallback,object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>List of messages waiting in maildrop.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginGetMessageList(Rebex.Net.Pop3ListFields,AsyncCallback,object)"/>
		public static Pop3MessageCollection EndGetMessageList(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Returns the Pop3MessageCollection built by Pop3 without copying or filtering it.
			return instance.EndGetMessageList(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the GetMessageHeaders operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="sequenceNumber">sequence number of the message</param>
		/// <param name="output">the destination to which the headers will be written</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndGetMessageHeaders"/>
		public static IAsyncResult BeginGetMessageHeaders(this Pop3 instance, int sequenceNumber, Stream output, AsyncCallback callback, object state)
		{
			// The output stream is handed to Pop3 as it is. The header bytes written to it are
			// reported later by EndGetMessageHeaders as a long.
			return instance.BeginGetMessageHeaders(sequenceNumber, output, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="BeginGetMessageHeaders(int, Stream, AsyncCallback, object)"/> or <see cref="BeginGetMessageHeaders(int, string, AsyncCallback, object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>The number of bytes written.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginGetMessageHeaders(int,Stream,AsyncCallback,object)"/>
		/// <seealso cref="BeginGetMessageHeaders(int,string,AsyncCallback,object)"/>
		public static long EndGetMessageHeaders(this Pop3 instance, IAsyncResult asyncResult)
		{
			// The long returned is the byte count Pop3 reports for the headers written to the
			// caller's destination.
			return instance.EndGetMessageHeaders(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the GetMessageInfo operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="sequenceNumber">sequence number of the message</param>
		/// <param name="fields">selection of fields to be returned</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndGetMessageInfo"/>
		public static IAsyncResult BeginGetMessageInfo(this Pop3 instance, int sequenceNumber, Pop3ListFields fields, AsyncCallback callback, object state)
		{
			// Like BeginGetMessageList, but for a single message; sequenceNumber and fields are
			// both passed through unchanged.
			return instance.BeginGetMessageInfo(sequenceNumber, fields, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of a <see cref="BeginGetMessageInfo(int,Rebex.Net.Pop3ListFields,AsyncCallback,object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>A <see cref="Pop3MessageInfo"/> object on success, or when the message doesn't exist <b>null</b> reference (<b>Nothing</b> in Visual Basic).</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginGetMessageInfo(int,Rebex.Net.Pop3ListFields,AsyncCallback,object)"/>
		public static Pop3MessageInfo EndGetMessageInfo(this Pop3 instance, IAsyncResult asyncResult)
		{
			// A missing message gives a null result rather than an exception, as documented, so
			// callers must test the return value.
			return instance.EndGetMessageInfo(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the SendCommand operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="command">command to be sent</param>
		/// <param name="multiline">if <b>true</b> the <paramref name="command"/> is an multiline command</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndSendCommand"/>
		/// <seealso cref="BeginReadResponse(AsyncCallback,object)"/>
		public static IAsyncResult BeginSendCommand(this Pop3 instance, string command, bool multiline, AsyncCallback callback, object state)
		{
			// multiline tells Pop3 whether to expect a multi-line reply. The reply itself is not
			// returned by EndSendCommand; it is read with BeginReadResponse and EndReadResponse.
			return instance.BeginSendCommand(command, multiline, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="BeginSendCommand(string, bool, AsyncCallback, object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginSendCommand(string, bool, AsyncCallback, object)"/>
		public static void EndSendCommand(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Only completes the sending of the command. The server's reply still has to be read
			// through the ReadResponse pair.
			instance.EndSendCommand(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the ReadResponse operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndReadResponse"/>
		/// <seealso cref="BeginSendCommand"/>
		public static IAsyncResult BeginReadResponse(this Pop3 instance, AsyncCallback callback, object state)
		{
			// Used after BeginSendCommand and EndSendCommand to fetch the reply to a raw command.
			return instance.BeginReadResponse(callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="BeginReadResponse(AsyncCallback, object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>Server reponse.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="System.InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="System.ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="System.Net.Sockets.SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:System.Net.Sockets.SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginReadResponse(AsyncCallback, object)"/>
		public static string EndReadResponse(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Returns the reply text from Pop3 as it is, with no parsing.
			return instance.EndReadResponse(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the GetMessage operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="sequenceNumber">sequence number of the message</param>
		/// <param name="output">the stream where the message will be written to.</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndGetMessage"/>
		public static IAsyncResult BeginGetMessage(this Pop3 instance, int sequenceNumber, Stream output, AsyncCallback callback, object state)
		{
			// The message is written to the caller's stream. EndGetMessage later returns the
			// number of bytes written as a long.
			return instance.BeginGetMessage(sequenceNumber, output, callback, state);
		}

		/// <summary>
		/// Asynchronously begins the GetMessage operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="sequenceNumber">sequence number of the message</param>
		/// <param name="fileName">the file where the message will be written to</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndGetMessage"/>
		public static IAsyncResult BeginGetMessage(this Pop3 instance, int sequenceNumber, string fileName, AsyncCallback callback, object state)
		{
			// Same as the stream overload, but Pop3 writes to the named file; no path checks
			// happen here.
			return instance.BeginGetMessage(sequenceNumber, fileName, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="BeginGetMessage(int, Stream, AsyncCallback, object)"/> or <see cref="BeginGetMessage(int, string, AsyncCallback, object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>The number of bytes written.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginGetMessage(int,Stream,AsyncCallback,object)"/>
		/// <seealso cref="BeginGetMessage(int,string,AsyncCallback,object)"/>
		public static long EndGetMessage(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Completes both BeginGetMessage overloads and returns the byte count that Pop3
			// reports.
			return instance.EndGetMessage(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the GetMessageCount operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndGetMessageCount"/>
		/// <remarks>Does not include deleted messages.</remarks>
		public static IAsyncResult BeginGetMessageCount(this Pop3 instance, AsyncCallback callback, object state)
		{
			// Takes only the callback and state; the count itself arrives through
			// EndGetMessageCount.
			return instance.BeginGetMessageCount(callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of a <see cref="BeginGetMessageCount(AsyncCallback,object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>The number of messages in the maildrop.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginGetMessageCount(AsyncCallback,object)"/>
		public static int EndGetMessageCount(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Returns the count as an int straight from Pop3, with no adjustment here.
			return instance.EndGetMessageCount(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the GetMailboxSize operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndGetMailboxSize"/>
		public static IAsyncResult BeginGetMailboxSize(this Pop3 instance, AsyncCallback callback, object state)
		{
			// Like the count request, but the result is a byte total returned as a long.
			return instance.BeginGetMailboxSize(callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of a <see cref="BeginGetMailboxSize(AsyncCallback,object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>The total size of the maildrop in bytes.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginGetMailboxSize(AsyncCallback,object)"/>
		public static long EndGetMailboxSize(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Returns the maildrop size in bytes as Pop3 computes it.
			return instance.EndGetMailboxSize(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the GetMimeMessage operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="sequenceNumber">sequence number of the message</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndGetMimeMessage"/>
		/// <exception cref="ArgumentException"><paramref name="sequenceNumber"/> is less then or equal to zero.</exception>
		public static IAsyncResult BeginGetMimeMessage(this Pop3 instance, int sequenceNumber, AsyncCallback callback, object state)
		{
			// Unlike BeginGetMessage, the message is not written to a caller's stream;
			// EndGetMimeMessage returns it as a MimeMessage.
			return instance.BeginGetMimeMessage(sequenceNumber, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="BeginGetMimeMessage(int, AsyncCallback, object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>A <see cref="MimeMessage"/> object that represents the message.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <exception cref="InvalidDataException">The message data is invalid.-or-message retrieved exceeds <see cref="P:Pop3.MaxMessageLength"/>.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginGetMimeMessage(int,AsyncCallback,object)"/>
		public static MimeMessage EndGetMimeMessage(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Returns the MimeMessage built by Pop3. Data that is invalid or too long is reported
			// here as an InvalidDataException, as documented.
			return instance.EndGetMimeMessage(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the GetMailMessage operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="sequenceNumber">sequence number of the message</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndGetMailMessage"/>
		public static IAsyncResult BeginGetMailMessage(this Pop3 instance, int sequenceNumber, AsyncCallback callback, object state)
		{
			// Same shape as BeginGetMimeMessage, but the End method yields a MailMessage.
			return instance.BeginGetMailMessage(sequenceNumber, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of the <see cref="BeginGetMailMessage(int,AsyncCallback,object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>A <see cref="MailMessage"/> object that represents the message.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <exception cref="InvalidDataException">The message data is invalid.-or-message retrieved exceeds <see cref="P:Pop3.MaxMessageLength"/>.-or-message header parsing failed.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginGetMailMessage(int,AsyncCallback,object)"/>
		public static MailMessage EndGetMailMessage(this Pop3 instance, IAsyncResult asyncResult)
		{
			// Returns the MailMessage built by Pop3, with header parsing failures raised as
			// exceptions from this call.
			return instance.EndGetMailMessage(asyncResult);
		}

		/// <summary>
		/// Asynchronously begins the GetMessageSequenceNumber operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="uniqueId">unique-id of the message</param>
		/// <param name="callback">user-defined callback method</param>
		/// <param name="state">user-defined state object</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that represents the invocation.</returns>
		/// <seealso cref="EndGetMessageSequenceNumber"/>
		/// <remarks>Does not include deleted messages.</remarks>
		public static IAsyncResult BeginGetMessageSequenceNumber(this Pop3 instance, string uniqueId, AsyncCallback callback, object state)
		{
			// uniqueId is passed through unchanged; the lookup and its rules belong to Pop3.
			return instance.BeginGetMessageSequenceNumber(uniqueId, callback, state);
		}

		/// <summary>
		/// Processes the server's reponse of a <see cref="BeginGetMessageSequenceNumber(string,AsyncCallback,object)"/> operation.
		/// </summary>
		/// <param name="instance">this</param>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> instance that represents the operation.</param>
		/// <returns>A sequence number of the requested message. <b>null</b> reference (<b>Nothing</b> in Visual Basic) when the message with specified <b>unique-id</b> is not found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="asyncResult"/> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic)</exception>
		/// <exception cref="InvalidOperationException"><paramref name="asyncResult"/> does not belong to this instance.-or-synchronous operation in progress</exception>
		/// <exception cref="ArgumentException"><paramref name="asyncResult"/> does not appear to be a result of an invocation to this method or corresponding Begin method.-or-function called more than once for the specified <paramref name="asyncResult"/>.</exception>
		/// <exception cref="SocketException">A socket error has occurred during operation.If more information about the error is needed, see <see cref="P:SocketException.SocketErrorCode"/>, which contains specific error code.</exception>
		/// <exception cref="Pop3Exception">The protocol operation has failed. See <see cref="P:Exception.Message"/> for more information.</exception>
		/// <seealso cref="P:Pop3.CommandFailed"/>
		/// <seealso cref="BeginGetMessageSequenceNumber(string,AsyncCallback,object)"/>
		public static int? EndGetMessageSequenceNumber(this Pop3 instance, IAsyncResult asyncResult)
		{
			// The nullable int is null when no message has the given unique ID, so callers check
			// HasValue before using Value.
			return instance.EndGetMessageSequenceNumber(asyncResult);
		}
	}
}
