/*
 * Provides the older Begin/End asynchronous calls for Smtp as extension methods. Every method
 * passes its arguments unchanged to the method of the same name on the given instance and returns
 * what that call returns, with no logic of its own. Each BeginX returns an IAsyncResult, which the
 * caller later passes to the matching EndX on the same instance to complete the operation.
 * Overloads marked obsolete with the error flag cannot be called from compiled code, and the
 * hidden ones are kept out of editor completion and designers.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Rebex.Mime;
using Rebex.Net;
using MailMessage = Rebex.Mail.MailMessage;

namespace Rebex.Legacy
{
    /// <summary>Legacy Begin/End asynchronous pattern for <see cref="Smtp"/>.</summary>
    [ComVisible(false)]
    public static class SmtpExtensions
    {
        /// <summary>
        /// The connect overloads differ only in what they pass on: a server name alone, a name with
        /// a port, or either of those with an SslMode.
        /// </summary>
        public static IAsyncResult BeginConnect(this Smtp instance, string serverName, AsyncCallback callback, object state)
        {
            return instance.BeginConnect(serverName, callback, state);
        }

        public static IAsyncResult BeginConnect(this Smtp instance, string serverName, int serverPort, AsyncCallback callback, object state)
        {
            return instance.BeginConnect(serverName, serverPort, callback, state);
        }

        /// <summary>
        /// Marked obsolete with the error flag set, so any call to this overload fails to compile.
        /// EditorBrowsable and Browsable hide it from completion lists and property grids.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Obsolete("This overload of the Connect method has been deprecated and will be removed. Use another variant and specify parameters using Settings object instead.", true)]
        public static IAsyncResult BeginConnect(this Smtp instance, string serverName, int serverPort, TlsParameters parameters, SmtpSecurity security, AsyncCallback callback, object state)
        {
            return instance.BeginConnect(serverName, serverPort, parameters, security, callback, state);
        }

        public static IAsyncResult BeginConnect(this Smtp instance, string serverName, int serverPort, SslMode security, AsyncCallback callback, object state)
        {
            return instance.BeginConnect(serverName, serverPort, security, callback, state);
        }

        public static IAsyncResult BeginConnect(this Smtp instance, string serverName, SslMode security, AsyncCallback callback, object state)
        {
            return instance.BeginConnect(serverName, security, callback, state);
        }

        /// <summary>
        /// Takes the IAsyncResult returned by one of the BeginConnect overloads on this same
        /// instance and returns the string result of the instance's EndConnect.
        /// </summary>
        public static string EndConnect(this Smtp instance, IAsyncResult asyncResult)
        {
            return instance.EndConnect(asyncResult);
        }

        /// <summary>
        /// Disconnect follows the same Begin/End pairing, and EndDisconnect also returns a string.
        /// </summary>
        public static IAsyncResult BeginDisconnect(this Smtp instance, AsyncCallback callback, object state)
        {
            return instance.BeginDisconnect(callback, state);
        }

        public static string EndDisconnect(this Smtp instance, IAsyncResult asyncResult)
        {
            return instance.EndDisconnect(asyncResult);
        }

        /// <summary>
        /// Blocked at compile time like the obsolete connect overload; the BeginSecure overload
        /// without TlsParameters below is the callable one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Obsolete("This overload of the Secure method has been deprecated and will be removed. Use another variant and specify parameters using Settings object instead.", true)]
        public static IAsyncResult BeginSecure(this Smtp instance, TlsParameters parameters, AsyncCallback callback, object state)
        {
            return instance.BeginSecure(parameters, callback, state);
        }

        public static IAsyncResult BeginSecure(this Smtp instance, AsyncCallback callback, object state)
        {
            return instance.BeginSecure(callback, state);
        }

        /// <summary>
        /// EndSecure returns nothing.
        /// </summary>
        public static void EndSecure(this Smtp instance, IAsyncResult asyncResult)
        {
            instance.EndSecure(asyncResult);
        }

        /// <summary>
        /// The send overloads take a MimeMessage, a MailMessage, a stream or a file name, each with
        /// or without explicit sender and recipients strings. One more overload takes from, to,
        /// subject and body as plain strings. All of them complete through EndSend.
        /// </summary>
        public static IAsyncResult BeginSend(this Smtp instance, MimeMessage mail, string sender, string recipients, AsyncCallback callback, object state)
        {
            return instance.BeginSend(mail, sender, recipients, callback, state);
        }

        /// <summary>
        /// MailMessage here is Rebex.Mail.MailMessage through the alias at the top, not
        /// System.Net.Mail.MailMessage.
        /// </summary>
        public static IAsyncResult BeginSend(this Smtp instance, MailMessage mail, string sender, string recipients, AsyncCallback callback, object state)
        {
            return instance.BeginSend(mail, sender, recipients, callback, state);
        }

        public static IAsyncResult BeginSend(this Smtp instance, MimeMessage mail, AsyncCallback callback, object state)
        {
            return instance.BeginSend(mail, callback, state);
        }

        public static IAsyncResult BeginSend(this Smtp instance, MailMessage mail, AsyncCallback callback, object state)
        {
            return instance.BeginSend(mail, callback, state);
        }

        public static IAsyncResult BeginSend(this Smtp instance, string from, string to, string subject, string body, AsyncCallback callback, object state)
        {
            return instance.BeginSend(from, to, subject, body, callback, state);
        }

        /// <summary>
        /// The caller's stream is passed straight through; it is not read, copied or closed here.
        /// </summary>
        public static IAsyncResult BeginSend(this Smtp instance, Stream input, string sender, string recipients, AsyncCallback callback, object state)
        {
            return instance.BeginSend(input, sender, recipients, callback, state);
        }

        public static IAsyncResult BeginSend(this Smtp instance, Stream input, AsyncCallback callback, object state)
        {
            return instance.BeginSend(input, callback, state);
        }

        /// <summary>
        /// The file name is passed on as a string, without any check here.
        /// </summary>
        public static IAsyncResult BeginSend(this Smtp instance, string fileName, AsyncCallback callback, object state)
        {
            return instance.BeginSend(fileName, callback, state);
        }

        public static IAsyncResult BeginSend(this Smtp instance, string fileName, string sender, string recipients, AsyncCallback callback, object state)
        {
            return instance.BeginSend(fileName, sender, recipients, callback, state);
        }

        public static void EndSend(this Smtp instance, IAsyncResult asyncResult)
        {
            instance.EndSend(asyncResult);
        }

        /// <summary>
        /// The login overloads pass a method alone, a GssApiProvider, a user name and password with
        /// or without a method, or a single token with a method. All of them finish through
        /// EndLogin.
        /// </summary>
        public static IAsyncResult BeginLogin(this Smtp instance, SmtpAuthentication method, AsyncCallback callback, object state)
        {
            return instance.BeginLogin(method, callback, state);
        }

        public static IAsyncResult BeginLogin(this Smtp instance, GssApiProvider provider, AsyncCallback callback, object state)
        {
            return instance.BeginLogin(provider, callback, state);
        }

        public static IAsyncResult BeginLogin(this Smtp instance, string userName, string password, SmtpAuthentication method, AsyncCallback callback, object state)
        {
            return instance.BeginLogin(userName, password, method, callback, state);
        }

        public static IAsyncResult BeginLogin(this Smtp instance, string token, SmtpAuthentication method, AsyncCallback callback, object state)
        {
            return instance.BeginLogin(token, method, callback, state);
        }

        public static IAsyncResult BeginLogin(this Smtp instance, string userName, string password, AsyncCallback callback, object state)
        {
            return instance.BeginLogin(userName, password, callback, state);
        }

        public static void EndLogin(this Smtp instance, IAsyncResult asyncResult)
        {
            instance.EndLogin(asyncResult);
        }

        /// <summary>
        /// Obsolete without the error flag, so calls still compile but produce a warning. EndVerify
        /// carries the same marking, so the pair stays usable together.
        /// </summary>
        [Obsolete("This method is seldom useful and has been deprecated", false)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IAsyncResult BeginVerify(this Smtp instance, string to, AsyncCallback callback, object state)
        {
            return instance.BeginVerify(to, callback, state);
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is seldom useful and has been deprecated", false)]
        public static SmtpResponse EndVerify(this Smtp instance, IAsyncResult asyncResult)
        {
            return instance.EndVerify(asyncResult);
        }

        /// <summary>
        /// SendCommand and ReadResponse are separate pairs: EndSendCommand returns nothing, and an
        /// SmtpResponse comes only from EndReadResponse.
        /// </summary>
        public static IAsyncResult BeginSendCommand(this Smtp instance, string command, AsyncCallback callback, object state)
        {
            return instance.BeginSendCommand(command, callback, state);
        }

        public static void EndSendCommand(this Smtp instance, IAsyncResult asyncResult)
        {
            instance.EndSendCommand(asyncResult);
        }

        public static IAsyncResult BeginReadResponse(this Smtp instance, AsyncCallback callback, object state)
        {
            return instance.BeginReadResponse(callback, state);
        }

        public static SmtpResponse EndReadResponse(this Smtp instance, IAsyncResult asyncResult)
        {
            return instance.EndReadResponse(asyncResult);
        }

        /// <summary>
        /// KeepAlive follows the same pairing and has no result.
        /// </summary>
        public static IAsyncResult BeginKeepAlive(this Smtp instance, AsyncCallback callback, object state)
        {
            return instance.BeginKeepAlive(callback, state);
        }

        public static void EndKeepAlive(this Smtp instance, IAsyncResult asyncResult)
        {
            instance.EndKeepAlive(asyncResult);
        }

        /// <summary>
        /// Deprecated with a warning only, like Verify, and hidden from editors along with its
        /// EndEnhancedTurn partner.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Obsolete("This method is seldom useful and has been deprecated", false)]
        public static IAsyncResult BeginEnhancedTurn(this Smtp instance, string nodeName, AsyncCallback callback, object state)
        {
            return instance.BeginEnhancedTurn(nodeName, callback, state);
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is seldom useful and has been deprecated", false)]
        public static void EndEnhancedTurn(this Smtp instance, IAsyncResult asyncResult)
        {
            instance.EndEnhancedTurn(asyncResult);
        }
    }
}
