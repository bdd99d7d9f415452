/*
 * Adds Begin/End method pairs to the Rebex Imap client, so a caller can start each IMAP operation
 * with a callback and a state object and later collect its outcome through the IAsyncResult that
 * the Begin call returned. Every method takes the client as its this argument, passes its other
 * arguments on in the same order and returns what comes back unchanged. No state is kept here, so
 * all connection, session and selected-folder state lives in the client instance. A usual path is
 * connect, optionally secure, log in, select a folder, work on messages, then disconnect, and each
 * Begin is finished by the End of the same name.
 */
using System;
using Rebex.Net;

namespace Rebex.Legacy
{
    /// <summary>
    /// ComVisible(false) hides this static class from COM type exposure, so only managed callers
    /// reach these wrappers.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ImapExtensions
    {
        /// <summary>
        /// C# prefers an applicable instance method over an extension method, so this inner call
        /// binds to an Imap member with the same parameter list whenever one exists. The same rule
        /// applies to every wrapper below. This form sends no port, so the client picks one.
        /// </summary>
        public static IAsyncResult BeginConnect(this Rebex.Net.Imap instance, string serverName, System.AsyncCallback callback, object state)
        {
            return instance.BeginConnect(serverName, callback, state);
        }

        /// <summary>
        /// The port is passed as given. Nothing here checks its range, so a value such as 0 or
        /// 70000 reaches the client unchanged.
        /// </summary>
        public static IAsyncResult BeginConnect(this Rebex.Net.Imap instance, string serverName, int serverPort, System.AsyncCallback callback, object state)
        {
            return instance.BeginConnect(serverName, serverPort, callback, state);
        }

        /// <summary>
        /// Obsolete with true as its second argument makes any source that calls this overload fail
        /// to compile. EditorBrowsable Never hides it from code completion in other assemblies, and
        /// Browsable(false) hides it from designers.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        [System.Obsolete("This overload of the Connect method has been deprecated and will be removed. Use another variant and specify parameters using Settings object instead.", true)]
        public static IAsyncResult BeginConnect(this Rebex.Net.Imap instance, string serverName, int serverPort, Rebex.Net.TlsParameters parameters, Rebex.Net.ImapSecurity security, System.AsyncCallback callback, object state)
        {
            return instance.BeginConnect(serverName, serverPort, parameters, security, callback, state);
        }

        /// <summary>
        /// The SslMode value is passed on without a port, so the client chooses the port for that
        /// mode.
        /// </summary>
        public static IAsyncResult BeginConnect(this Rebex.Net.Imap instance, string serverName, Rebex.Net.SslMode security, System.AsyncCallback callback, object state)
        {
            return instance.BeginConnect(serverName, security, callback, state);
        }

        /// <summary>
        /// This is the fullest connect form that still compiles. Host, explicit port and SslMode
        /// all go to the client exactly as given.
        /// </summary>
        public static IAsyncResult BeginConnect(this Rebex.Net.Imap instance, string serverName, int serverPort, Rebex.Net.SslMode security, System.AsyncCallback callback, object state)
        {
            return instance.BeginConnect(serverName, serverPort, security, callback, state);
        }

        /// <summary>
        /// This accepts the IAsyncResult from any of the BeginConnect forms and returns the
        /// client's string unchanged. Under the Begin/End convention, failures of the attempt show
        /// up at this call rather than at the Begin call.
        /// </summary>
        public static string EndConnect(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndConnect(asyncResult);
        }

        /// <summary>
        /// Only the callback and the state object are sent. Which connection gets closed depends
        /// entirely on the instance.
        /// </summary>
        public static IAsyncResult BeginDisconnect(this Rebex.Net.Imap instance, System.AsyncCallback callback, object state)
        {
            return instance.BeginDisconnect(callback, state);
        }

        /// <summary>
        /// Like EndConnect, this returns a string straight from the client. Nothing is trimmed or
        /// interpreted here.
        /// </summary>
        public static string EndDisconnect(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndDisconnect(asyncResult);
        }

        /// <summary>
        /// This Obsolete attribute has no true flag, unlike the connect overload above, so callers
        /// get a warning but still compile and run. The TlsParameters object is handed on as the
        /// same reference.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [Obsolete("This overload of the Secure method has been deprecated and will be removed. Use another variant and specify parameters using Settings object instead.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static IAsyncResult BeginSecure(this Rebex.Net.Imap instance, Rebex.Net.TlsParameters parameters, System.AsyncCallback callback, object state)
        {
            return instance.BeginSecure(parameters, callback, state);
        }

        /// <summary>
        /// No TLS arguments are sent, so how the existing connection is secured depends only on the
        /// instance.
        /// </summary>
        public static IAsyncResult BeginSecure(this Rebex.Net.Imap instance, System.AsyncCallback callback, object state)
        {
            return instance.BeginSecure(callback, state);
        }

        /// <summary>
        /// EndSecure returns nothing, so the caller learns about a failed upgrade only through this
        /// call, not through a value.
        /// </summary>
        public static void EndSecure(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndSecure(asyncResult);
        }

        /// <summary>
        /// This is the first of five login forms. This one names only an ImapAuthentication method,
        /// with no user name, password or token.
        /// </summary>
        public static IAsyncResult BeginLogin(this Rebex.Net.Imap instance, Rebex.Net.ImapAuthentication method, System.AsyncCallback callback, object state)
        {
            return instance.BeginLogin(method, callback, state);
        }

        /// <summary>
        /// A GssApiProvider object is passed in place of credentials and is neither inspected nor
        /// kept here.
        /// </summary>
        public static IAsyncResult BeginLogin(this Rebex.Net.Imap instance, Rebex.Net.GssApiProvider provider, System.AsyncCallback callback, object state)
        {
            return instance.BeginLogin(provider, callback, state);
        }

        /// <summary>
        /// User name and password are handed on as plain strings. Nothing here keeps, copies into a
        /// field or clears them.
        /// </summary>
        public static IAsyncResult BeginLogin(this Rebex.Net.Imap instance, string userName, string password, Rebex.Net.ImapAuthentication method, System.AsyncCallback callback, object state)
        {
            return instance.BeginLogin(userName, password, method, callback, state);
        }

        /// <summary>
        /// A single token string and an ImapAuthentication method are sent. Because this has a
        /// different parameter count from the user-and-password form, the two overloads never clash
        /// during resolution.
        /// </summary>
        public static IAsyncResult BeginLogin(this Rebex.Net.Imap instance, string token, Rebex.Net.ImapAuthentication method, System.AsyncCallback callback, object state)
        {
            return instance.BeginLogin(token, method, callback, state);
        }

        /// <summary>
        /// This is the only login form with credentials but no ImapAuthentication argument, so the
        /// client decides the method.
        /// </summary>
        public static IAsyncResult BeginLogin(this Rebex.Net.Imap instance, string userName, string password, System.AsyncCallback callback, object state)
        {
            return instance.BeginLogin(userName, password, callback, state);
        }

        /// <summary>
        /// All five BeginLogin forms finish here. It returns nothing, so success is shown only by
        /// this call returning normally.
        /// </summary>
        public static void EndLogin(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndLogin(asyncResult);
        }

        /// <summary>
        /// The int duration goes through untouched. Its unit and allowed range belong to the
        /// client, not to this class.
        /// </summary>
        public static IAsyncResult BeginCheckForUpdates(this Rebex.Net.Imap instance, int duration, System.AsyncCallback callback, object state)
        {
            return instance.BeginCheckForUpdates(duration, callback, state);
        }

        /// <summary>
        /// Without a duration, the client decides how long the check takes.
        /// </summary>
        public static IAsyncResult BeginCheckForUpdates(this Rebex.Net.Imap instance, System.AsyncCallback callback, object state)
        {
            return instance.BeginCheckForUpdates(callback, state);
        }

        /// <summary>
        /// The bool comes back exactly as the client produced it. Nothing is cached, so each check
        /// is a new round trip through Begin and End.
        /// </summary>
        public static bool EndCheckForUpdates(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndCheckForUpdates(asyncResult);
        }

        /// <summary>
        /// The folder name is sent as given. Nothing here escapes or encodes it.
        /// </summary>
        public static IAsyncResult BeginFolderExists(this Rebex.Net.Imap instance, string folder, System.AsyncCallback callback, object state)
        {
            return instance.BeginFolderExists(folder, callback, state);
        }

        public static bool EndFolderExists(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndFolderExists(asyncResult);
        }

        /// <summary>
        /// The three query arguments go through in order: folder, list mode and the recursive flag.
        /// Swapping them is a compile error only where the types differ.
        /// </summary>
        public static IAsyncResult BeginGetFolderList(this Rebex.Net.Imap instance, string folder, Rebex.Net.ImapFolderListMode mode, bool recursive, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetFolderList(folder, mode, recursive, callback, state);
        }

        /// <summary>
        /// The collection is the client's own object, returned without copying or filtering.
        /// </summary>
        public static Rebex.Net.ImapFolderCollection EndGetFolderList(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndGetFolderList(asyncResult);
        }

        /// <summary>
        /// The purgeDeleted flag is passed as given. The overload without it leaves that choice to
        /// the client.
        /// </summary>
        public static IAsyncResult BeginUnselectFolder(this Rebex.Net.Imap instance, bool purgeDeleted, System.AsyncCallback callback, object state)
        {
            return instance.BeginUnselectFolder(purgeDeleted, callback, state);
        }

        public static IAsyncResult BeginUnselectFolder(this Rebex.Net.Imap instance, System.AsyncCallback callback, object state)
        {
            return instance.BeginUnselectFolder(callback, state);
        }

        public static void EndUnselectFolder(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndUnselectFolder(asyncResult);
        }

        /// <summary>
        /// IMAP search, flag, copy, fetch and expunge commands act on the currently selected
        /// mailbox, so this select is expected to finish before the message calls below. The
        /// readOnly flag is passed on without change.
        /// </summary>
        public static IAsyncResult BeginSelectFolder(this Rebex.Net.Imap instance, string folder, bool readOnly, System.AsyncCallback callback, object state)
        {
            return instance.BeginSelectFolder(folder, readOnly, callback, state);
        }

        public static void EndSelectFolder(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndSelectFolder(asyncResult);
        }

        /// <summary>
        /// The create, delete, rename, subscribe and unsubscribe wrappers all send folder names
        /// verbatim and return nothing from their End methods.
        /// </summary>
        public static IAsyncResult BeginCreateFolder(this Rebex.Net.Imap instance, string folder, System.AsyncCallback callback, object state)
        {
            return instance.BeginCreateFolder(folder, callback, state);
        }

        public static void EndCreateFolder(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndCreateFolder(asyncResult);
        }

        public static IAsyncResult BeginDeleteFolder(this Rebex.Net.Imap instance, string folder, System.AsyncCallback callback, object state)
        {
            return instance.BeginDeleteFolder(folder, callback, state);
        }

        public static void EndDeleteFolder(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndDeleteFolder(asyncResult);
        }

        /// <summary>
        /// The argument order matters: the current name comes first and the new name second. Both
        /// are strings, so swapping them compiles and renames in the wrong direction.
        /// </summary>
        public static IAsyncResult BeginRenameFolder(this Rebex.Net.Imap instance, string folder, string newFolderName, System.AsyncCallback callback, object state)
        {
            return instance.BeginRenameFolder(folder, newFolderName, callback, state);
        }

        public static void EndRenameFolder(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndRenameFolder(asyncResult);
        }

        public static IAsyncResult BeginSubscribe(this Rebex.Net.Imap instance, string folder, System.AsyncCallback callback, object state)
        {
            return instance.BeginSubscribe(folder, callback, state);
        }

        public static void EndSubscribe(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndSubscribe(asyncResult);
        }

        public static IAsyncResult BeginUnsubscribe(this Rebex.Net.Imap instance, string folder, System.AsyncCallback callback, object state)
        {
            return instance.BeginUnsubscribe(folder, callback, state);
        }

        public static void EndUnsubscribe(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndUnsubscribe(asyncResult);
        }

        /// <summary>
        /// This asks for a single folder by name. The End call returns the client's ImapFolder
        /// object.
        /// </summary>
        public static IAsyncResult BeginGetFolderInfo(this Rebex.Net.Imap instance, string folder, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetFolderInfo(folder, callback, state);
        }

        public static Rebex.Net.ImapFolder EndGetFolderInfo(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndGetFolderInfo(asyncResult);
        }

        /// <summary>
        /// This takes only a callback and state. Any effect on the selected folder comes from the
        /// client.
        /// </summary>
        public static IAsyncResult BeginRequestCheckpoint(this Rebex.Net.Imap instance, System.AsyncCallback callback, object state)
        {
            return instance.BeginRequestCheckpoint(callback, state);
        }

        public static void EndRequestCheckpoint(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndRequestCheckpoint(asyncResult);
        }

        /// <summary>
        /// One purge form takes an ImapMessageSet and the other takes none, which leaves the scope
        /// to the client. Both finish with EndPurge.
        /// </summary>
        public static IAsyncResult BeginPurge(this Rebex.Net.Imap instance, Rebex.Net.ImapMessageSet messageSet, System.AsyncCallback callback, object state)
        {
            return instance.BeginPurge(messageSet, callback, state);
        }

        public static IAsyncResult BeginPurge(this Rebex.Net.Imap instance, System.AsyncCallback callback, object state)
        {
            return instance.BeginPurge(callback, state);
        }

        public static void EndPurge(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndPurge(asyncResult);
        }

        /// <summary>
        /// The set, the field selection and the search parameter array are sent in that order. The
        /// array is passed as the same reference without any check for null or empty.
        /// </summary>
        public static IAsyncResult BeginSearch(this Rebex.Net.Imap instance, Rebex.Net.ImapMessageSet messageSet, Rebex.Net.ImapListFields fields, Rebex.Net.ImapSearchParameter[] parameters, System.AsyncCallback callback, object state)
        {
            return instance.BeginSearch(messageSet, fields, parameters, callback, state);
        }

        /// <summary>
        /// Without a message set, the client decides which messages the search covers.
        /// </summary>
        public static IAsyncResult BeginSearch(this Rebex.Net.Imap instance, Rebex.Net.ImapListFields fields, Rebex.Net.ImapSearchParameter[] parameters, System.AsyncCallback callback, object state)
        {
            return instance.BeginSearch(fields, parameters, callback, state);
        }

        /// <summary>
        /// The collection returned holds only the fields asked for in the matching Begin call, as
        /// delivered by the client.
        /// </summary>
        public static Rebex.Net.ImapMessageCollection EndSearch(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndSearch(asyncResult);
        }

        /// <summary>
        /// The six flag overloads cover three ways to address messages, each with and without a
        /// keywords array. The three ways are an ImapMessageSet, an int sequence number and a
        /// string unique id. All six share EndSetMessageFlags.
        /// </summary>
        public static IAsyncResult BeginSetMessageFlags(this Rebex.Net.Imap instance, Rebex.Net.ImapMessageSet messageSet, Rebex.Net.ImapFlagAction action, Rebex.Net.ImapMessageFlags flags, string[] keywords, System.AsyncCallback callback, object state)
        {
            return instance.BeginSetMessageFlags(messageSet, action, flags, keywords, callback, state);
        }

        public static IAsyncResult BeginSetMessageFlags(this Rebex.Net.Imap instance, Rebex.Net.ImapMessageSet messageSet, Rebex.Net.ImapFlagAction action, Rebex.Net.ImapMessageFlags flags, System.AsyncCallback callback, object state)
        {
            return instance.BeginSetMessageFlags(messageSet, action, flags, callback, state);
        }

        /// <summary>
        /// In IMAP, sequence numbers are renumbered when messages are expunged, while unique ids
        /// stay fixed. A number saved before a purge can therefore point at a different message
        /// afterward.
        /// </summary>
        public static IAsyncResult BeginSetMessageFlags(this Rebex.Net.Imap instance, int sequenceNumber, Rebex.Net.ImapFlagAction action, Rebex.Net.ImapMessageFlags flags, System.AsyncCallback callback, object state)
        {
            return instance.BeginSetMessageFlags(sequenceNumber, action, flags, callback, state);
        }

        public static IAsyncResult BeginSetMessageFlags(this Rebex.Net.Imap instance, string uniqueId, Rebex.Net.ImapFlagAction action, Rebex.Net.ImapMessageFlags flags, System.AsyncCallback callback, object state)
        {
            return instance.BeginSetMessageFlags(uniqueId, action, flags, callback, state);
        }

        public static IAsyncResult BeginSetMessageFlags(this Rebex.Net.Imap instance, int sequenceNumber, Rebex.Net.ImapFlagAction action, Rebex.Net.ImapMessageFlags flags, string[] keywords, System.AsyncCallback callback, object state)
        {
            return instance.BeginSetMessageFlags(sequenceNumber, action, flags, keywords, callback, state);
        }

        public static IAsyncResult BeginSetMessageFlags(this Rebex.Net.Imap instance, string uniqueId, Rebex.Net.ImapFlagAction action, Rebex.Net.ImapMessageFlags flags, string[] keywords, System.AsyncCallback callback, object state)
        {
            return instance.BeginSetMessageFlags(uniqueId, action, flags, keywords, callback, state);
        }

        public static void EndSetMessageFlags(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndSetMessageFlags(asyncResult);
        }

        /// <summary>
        /// Copy takes the same three address forms as the flag calls, plus a destination folder
        /// string sent verbatim.
        /// </summary>
        public static IAsyncResult BeginCopyMessage(this Rebex.Net.Imap instance, Rebex.Net.ImapMessageSet messageSet, string destinationFolder, System.AsyncCallback callback, object state)
        {
            return instance.BeginCopyMessage(messageSet, destinationFolder, callback, state);
        }

        public static IAsyncResult BeginCopyMessage(this Rebex.Net.Imap instance, int sequenceNumber, string destinationFolder, System.AsyncCallback callback, object state)
        {
            return instance.BeginCopyMessage(sequenceNumber, destinationFolder, callback, state);
        }

        public static IAsyncResult BeginCopyMessage(this Rebex.Net.Imap instance, string uniqueId, string destinationFolder, System.AsyncCallback callback, object state)
        {
            return instance.BeginCopyMessage(uniqueId, destinationFolder, callback, state);
        }

        /// <summary>
        /// The ImapCopyResult is returned as produced by the client, with no mapping of ids here.
        /// </summary>
        public static Rebex.Net.ImapCopyResult EndCopyMessage(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndCopyMessage(asyncResult);
        }

        /// <summary>
        /// The ten store overloads pair five message sources with the presence or absence of a
        /// keywords array. The sources are MimeMessage, MailMessage, separate header strings, a
        /// Stream and a path string. For example, folder "Archive", a Stream and flags with no
        /// keywords bind to the Stream form without keywords.
        /// </summary>
        public static IAsyncResult BeginStoreMessage(this Rebex.Net.Imap instance, string folder, Rebex.Mime.MimeMessage message, Rebex.Net.ImapMessageFlags flags, string[] keywords, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreMessage(folder, message, flags, keywords, callback, state);
        }

        public static IAsyncResult BeginStoreMessage(this Rebex.Net.Imap instance, string folder, Rebex.Mail.MailMessage message, Rebex.Net.ImapMessageFlags flags, string[] keywords, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreMessage(folder, message, flags, keywords, callback, state);
        }

        /// <summary>
        /// The from, to, subject and body strings are passed in that exact order. All four are
        /// strings, so a swap compiles and stores wrong headers.
        /// </summary>
        public static IAsyncResult BeginStoreMessage(this Rebex.Net.Imap instance, string folder, string from, string to, string subject, string body, Rebex.Net.ImapMessageFlags flags, string[] keywords, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreMessage(folder, from, to, subject, body, flags, keywords, callback, state);
        }

        /// <summary>
        /// Nothing here opens, rewinds or disposes the input stream. Its position and lifetime stay
        /// with the caller until the operation ends.
        /// </summary>
        public static IAsyncResult BeginStoreMessage(this Rebex.Net.Imap instance, string folder, System.IO.Stream input, Rebex.Net.ImapMessageFlags flags, string[] keywords, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreMessage(folder, input, flags, keywords, callback, state);
        }

        /// <summary>
        /// This differs from the header-string form only by argument count. (folder, path, flags,
        /// keywords) has four leading arguments and cannot be confused with the seven-argument
        /// form.
        /// </summary>
        public static IAsyncResult BeginStoreMessage(this Rebex.Net.Imap instance, string folder, string path, Rebex.Net.ImapMessageFlags flags, string[] keywords, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreMessage(folder, path, flags, keywords, callback, state);
        }

        public static IAsyncResult BeginStoreMessage(this Rebex.Net.Imap instance, string folder, Rebex.Mime.MimeMessage message, Rebex.Net.ImapMessageFlags flags, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreMessage(folder, message, flags, callback, state);
        }

        public static IAsyncResult BeginStoreMessage(this Rebex.Net.Imap instance, string folder, Rebex.Mail.MailMessage message, Rebex.Net.ImapMessageFlags flags, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreMessage(folder, message, flags, callback, state);
        }

        public static IAsyncResult BeginStoreMessage(this Rebex.Net.Imap instance, string folder, string from, string to, string subject, string body, Rebex.Net.ImapMessageFlags flags, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreMessage(folder, from, to, subject, body, flags, callback, state);
        }

        public static IAsyncResult BeginStoreMessage(this Rebex.Net.Imap instance, string folder, System.IO.Stream input, Rebex.Net.ImapMessageFlags flags, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreMessage(folder, input, flags, callback, state);
        }

        public static IAsyncResult BeginStoreMessage(this Rebex.Net.Imap instance, string folder, string path, Rebex.Net.ImapMessageFlags flags, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreMessage(folder, path, flags, callback, state);
        }

        /// <summary>
        /// Every BeginStoreMessage form finishes here, and the string result is passed back
        /// untouched.
        /// </summary>
        public static string EndStoreMessage(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndStoreMessage(asyncResult);
        }

        /// <summary>
        /// The raw store adds a MailDateTime internalDate after the flags. As with the other Stream
        /// wrappers, the input stream is neither read nor closed here.
        /// </summary>
        public static IAsyncResult BeginStoreRawMessage(this Rebex.Net.Imap instance, string folder, System.IO.Stream input, Rebex.Net.ImapMessageFlags flags, Rebex.Mime.Headers.MailDateTime internalDate, string[] keywords, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreRawMessage(folder, input, flags, internalDate, keywords, callback, state);
        }

        public static IAsyncResult BeginStoreRawMessage(this Rebex.Net.Imap instance, string folder, System.IO.Stream input, Rebex.Net.ImapMessageFlags flags, Rebex.Mime.Headers.MailDateTime internalDate, System.AsyncCallback callback, object state)
        {
            return instance.BeginStoreRawMessage(folder, input, flags, internalDate, callback, state);
        }

        /// <summary>
        /// EndStoreRawMessage is separate from EndStoreMessage and returns its own string. Each
        /// Begin must be paired with the End of the same name.
        /// </summary>
        public static string EndStoreRawMessage(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndStoreRawMessage(asyncResult);
        }

        /// <summary>
        /// The command text and its object array go through unchanged. EndSendCommand returns
        /// nothing; the only wrapper here that yields an ImapResponse is EndReadResponse.
        /// </summary>
        public static IAsyncResult BeginSendCommand(this Rebex.Net.Imap instance, string command, object[] parameters, System.AsyncCallback callback, object state)
        {
            return instance.BeginSendCommand(command, parameters, callback, state);
        }

        public static void EndSendCommand(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndSendCommand(asyncResult);
        }

        public static IAsyncResult BeginReadResponse(this Rebex.Net.Imap instance, System.AsyncCallback callback, object state)
        {
            return instance.BeginReadResponse(callback, state);
        }

        /// <summary>
        /// The ImapResponse object is returned without any parsing or status check here.
        /// </summary>
        public static Rebex.Net.ImapResponse EndReadResponse(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndReadResponse(asyncResult);
        }

        /// <summary>
        /// Delete and undelete take matching address forms: set, sequence number and unique id. A
        /// message addressed one way by delete can be addressed the same way by undelete.
        /// </summary>
        public static IAsyncResult BeginDeleteMessage(this Rebex.Net.Imap instance, Rebex.Net.ImapMessageSet messageSet, System.AsyncCallback callback, object state)
        {
            return instance.BeginDeleteMessage(messageSet, callback, state);
        }

        public static IAsyncResult BeginDeleteMessage(this Rebex.Net.Imap instance, int sequenceNumber, System.AsyncCallback callback, object state)
        {
            return instance.BeginDeleteMessage(sequenceNumber, callback, state);
        }

        public static IAsyncResult BeginDeleteMessage(this Rebex.Net.Imap instance, string uniqueId, System.AsyncCallback callback, object state)
        {
            return instance.BeginDeleteMessage(uniqueId, callback, state);
        }

        public static void EndDeleteMessage(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndDeleteMessage(asyncResult);
        }

        public static IAsyncResult BeginUndeleteMessage(this Rebex.Net.Imap instance, Rebex.Net.ImapMessageSet messageSet, System.AsyncCallback callback, object state)
        {
            return instance.BeginUndeleteMessage(messageSet, callback, state);
        }

        public static IAsyncResult BeginUndeleteMessage(this Rebex.Net.Imap instance, int sequenceNumber, System.AsyncCallback callback, object state)
        {
            return instance.BeginUndeleteMessage(sequenceNumber, callback, state);
        }

        public static IAsyncResult BeginUndeleteMessage(this Rebex.Net.Imap instance, string uniqueId, System.AsyncCallback callback, object state)
        {
            return instance.BeginUndeleteMessage(uniqueId, callback, state);
        }

        public static void EndUndeleteMessage(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndUndeleteMessage(asyncResult);
        }

        /// <summary>
        /// The eight fetch overloads combine three choices. The address is an int or a string, the
        /// target is a Stream or a file name, and the request covers the whole message or a range.
        /// For example, (7, stream, 0, 4096) binds here. Because length is an int, a single range
        /// request can be at most 2,147,483,647.
        /// </summary>
        public static IAsyncResult BeginGetMessage(this Rebex.Net.Imap instance, int sequenceNumber, System.IO.Stream output, long remoteOffset, int length, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessage(sequenceNumber, output, remoteOffset, length, callback, state);
        }

        public static IAsyncResult BeginGetMessage(this Rebex.Net.Imap instance, string uniqueId, System.IO.Stream output, long remoteOffset, int length, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessage(uniqueId, output, remoteOffset, length, callback, state);
        }

        public static IAsyncResult BeginGetMessage(this Rebex.Net.Imap instance, int sequenceNumber, System.IO.Stream output, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessage(sequenceNumber, output, callback, state);
        }

        /// <summary>
        /// A string unique id with a Stream binds here. A string id with a string file name instead
        /// binds to the file form further down, since the second argument type decides.
        /// </summary>
        public static IAsyncResult BeginGetMessage(this Rebex.Net.Imap instance, string uniqueId, System.IO.Stream output, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessage(uniqueId, output, callback, state);
        }

        /// <summary>
        /// The file name is passed as given. Nothing here creates folders, checks for an existing
        /// file or resolves relative paths.
        /// </summary>
        public static IAsyncResult BeginGetMessage(this Rebex.Net.Imap instance, int sequenceNumber, string fileName, long remoteOffset, int length, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessage(sequenceNumber, fileName, remoteOffset, length, callback, state);
        }

        public static IAsyncResult BeginGetMessage(this Rebex.Net.Imap instance, string uniqueId, string fileName, long remoteOffset, int length, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessage(uniqueId, fileName, remoteOffset, length, callback, state);
        }

        public static IAsyncResult BeginGetMessage(this Rebex.Net.Imap instance, int sequenceNumber, string fileName, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessage(sequenceNumber, fileName, callback, state);
        }

        public static IAsyncResult BeginGetMessage(this Rebex.Net.Imap instance, string uniqueId, string fileName, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessage(uniqueId, fileName, callback, state);
        }

        /// <summary>
        /// All eight fetch forms finish here. The long result is returned unchanged, so its meaning
        /// is the same whichever target was used.
        /// </summary>
        public static long EndGetMessage(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndGetMessage(asyncResult);
        }

        /// <summary>
        /// The messageReceiver delegate is handed on as is. This wrapper never invokes it, so when
        /// and on which thread it runs depends on the client.
        /// </summary>
        public static IAsyncResult BeginGetMessages(this Rebex.Net.Imap instance, Rebex.Net.ImapMessageSet messageSet, Rebex.Net.ImapListFields fields, System.Action<Rebex.Net.ImapMessage> messageReceiver, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessages(messageSet, fields, messageReceiver, callback, state);
        }

        public static void EndGetMessages(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            instance.EndGetMessages(asyncResult);
        }

        /// <summary>
        /// The fetch returns a parsed MimeMessage from EndGetMimeMessage. By contrast, the
        /// GetMailMessage pair below yields a MailMessage.
        /// </summary>
        public static IAsyncResult BeginGetMimeMessage(this Rebex.Net.Imap instance, int sequenceNumber, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMimeMessage(sequenceNumber, callback, state);
        }

        public static IAsyncResult BeginGetMimeMessage(this Rebex.Net.Imap instance, string uniqueId, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMimeMessage(uniqueId, callback, state);
        }

        public static Rebex.Mime.MimeMessage EndGetMimeMessage(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndGetMimeMessage(asyncResult);
        }

        /// <summary>
        /// The address forms match GetMimeMessage: an int sequence number or a string unique id.
        /// </summary>
        public static IAsyncResult BeginGetMailMessage(this Rebex.Net.Imap instance, int sequenceNumber, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMailMessage(sequenceNumber, callback, state);
        }

        public static IAsyncResult BeginGetMailMessage(this Rebex.Net.Imap instance, string uniqueId, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMailMessage(uniqueId, callback, state);
        }

        public static Rebex.Mail.MailMessage EndGetMailMessage(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndGetMailMessage(asyncResult);
        }

        /// <summary>
        /// Only headers are written to the output stream. The stream is not flushed, rewound or
        /// disposed here.
        /// </summary>
        public static IAsyncResult BeginGetMessageHeaders(this Rebex.Net.Imap instance, int sequenceNumber, System.IO.Stream output, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessageHeaders(sequenceNumber, output, callback, state);
        }

        public static IAsyncResult BeginGetMessageHeaders(this Rebex.Net.Imap instance, string uniqueId, System.IO.Stream output, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessageHeaders(uniqueId, output, callback, state);
        }

        public static long EndGetMessageHeaders(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndGetMessageHeaders(asyncResult);
        }

        /// <summary>
        /// The four part overloads differ by address type and by whether an output stream is given.
        /// The partId string is sent verbatim.
        /// </summary>
        public static IAsyncResult BeginGetMessagePart(this Rebex.Net.Imap instance, int sequenceNumber, string partId, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessagePart(sequenceNumber, partId, callback, state);
        }

        public static IAsyncResult BeginGetMessagePart(this Rebex.Net.Imap instance, string uniqueId, string partId, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessagePart(uniqueId, partId, callback, state);
        }

        public static IAsyncResult BeginGetMessagePart(this Rebex.Net.Imap instance, int sequenceNumber, string partId, System.IO.Stream output, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessagePart(sequenceNumber, partId, output, callback, state);
        }

        public static IAsyncResult BeginGetMessagePart(this Rebex.Net.Imap instance, string uniqueId, string partId, System.IO.Stream output, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessagePart(uniqueId, partId, output, callback, state);
        }

        /// <summary>
        /// All four part forms finish here with a byte array, including those that wrote to a
        /// stream. What the array holds in that case is decided by the client.
        /// </summary>
        public static byte[] EndGetMessagePart(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndGetMessagePart(asyncResult);
        }

        /// <summary>
        /// The message set limits the listing to the given messages. The form without a set leaves
        /// the range to the client.
        /// </summary>
        public static IAsyncResult BeginGetMessageList(this Rebex.Net.Imap instance, Rebex.Net.ImapMessageSet messageSet, Rebex.Net.ImapListFields fields, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessageList(messageSet, fields, callback, state);
        }

        public static IAsyncResult BeginGetMessageList(this Rebex.Net.Imap instance, Rebex.Net.ImapListFields fields, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessageList(fields, callback, state);
        }

        public static Rebex.Net.ImapMessageCollection EndGetMessageList(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndGetMessageList(asyncResult);
        }

        /// <summary>
        /// This is the single-message counterpart of the list call. It takes an int sequence number
        /// or a string unique id with the same fields selection.
        /// </summary>
        public static IAsyncResult BeginGetMessageInfo(this Rebex.Net.Imap instance, int sequenceNumber, Rebex.Net.ImapListFields fields, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessageInfo(sequenceNumber, fields, callback, state);
        }

        public static IAsyncResult BeginGetMessageInfo(this Rebex.Net.Imap instance, string uniqueId, Rebex.Net.ImapListFields fields, System.AsyncCallback callback, object state)
        {
            return instance.BeginGetMessageInfo(uniqueId, fields, callback, state);
        }

        /// <summary>
        /// The ImapMessageInfo is returned directly and carries only the fields requested in the
        /// matching Begin call.
        /// </summary>
        public static Rebex.Net.ImapMessageInfo EndGetMessageInfo(this Rebex.Net.Imap instance, IAsyncResult asyncResult)
        {
            return instance.EndGetMessageInfo(asyncResult);
        }
    }

}
