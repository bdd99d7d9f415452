/*
 * Serves one read-only IMAP connection on its own background thread. The constructor wraps the
 * incoming stream in a command reader and a response writer that share a Latin-1 encoding, and Run
 * starts the thread. Runner reads tagged commands, checks each against the session state (not
 * authenticated, authenticated, selected) and dispatches it to a handler that writes untagged data
 * lines and a tagged OK, NO or BAD. Login through IImapLoginClient yields an IImapConnection,
 * whose folder names and selected IImapFolder back LIST, STATUS, SELECT, FETCH and SEARCH. TLS
 * replaces the stream under both reader and writer, and the folder and store are disposed when the
 * loop ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Rebex;
using Rebex.Net;

/// <summary>
/// Represents local IMAP session running over incoming TCP connection.
/// </summary>
internal sealed class ImapSession
{
    private enum SessionState
    {
        NotAuthenticated,
        Authenticated,
        Selected,
    }

    private enum ListScope
    {
        All,
        SubscribedOnly,
    }

    public const string ServerName = "RalviRio IMAP Server";


    private readonly IPEndPoint _remoteEndPoint;
    private readonly X509Certificate _certificate;
    /// <summary>
    /// Maps a message's unique id to its zero-based position in the selected folder. It is the
    /// inverse of _indexToUid, rebuilt on SELECT and cleared on CLOSE.
    /// </summary>
    private readonly Dictionary<int, int> _uidToIndex = new Dictionary<int, int>();
    /// <summary>
    /// Used as sets, with every value null: the folders subscribed in this session, and every
    /// ancestor of them, which LIST consults to mark parents of subscribed folders.
    /// </summary>
    private readonly Dictionary<string, object> _subscribedFolders = new Dictionary<string, object>();
    private readonly Dictionary<string, object> _subscribedParentFolders = new Dictionary<string, object>();

    /// <summary>
    /// Replaced by an SslStream after TLS negotiation. CAPABILITY, LOGIN and AUTHENTICATE test this
    /// field's runtime type to decide whether the connection is encrypted.
    /// </summary>
    private Stream _stream;
    private readonly CommandReader _reader;
    private readonly ImapResponseWriter _writer;
    private readonly Thread _thread;
    private readonly IImapLoginClient _service;
    private IImapConnection _store;
    /// <summary>
    /// Folder names with '/' as separator, read once at login and matched by LIST and SUBSCRIBE.
    /// </summary>
    private string[] _folders;

    private IImapFolder _selectedFolder;
    /// <summary>
    /// Zero-based index to unique id for the selected folder; null before SELECT and after CLOSE.
    /// </summary>
    private int[] _indexToUid;
    /// <summary>
    /// Ends the command loop once set; checked before each read.
    /// </summary>
    private bool _closed;
    private SessionState _state;
    private readonly bool _implicitSsl;
    private bool _connectionDebugLogEnabled;
    /// <summary>
    /// Created when the session starts with debug logging enabled, or later at login when the
    /// user's store asks for it. Disposed when the session thread ends.
    /// </summary>
    internal ConnectionLog _connlog;

    public ImapSession(IPEndPoint remoteEndPoint, Stream stream, X509Certificate certificate, IImapLoginClient service, bool implicitSsl, bool connectionDebugLogEnabled)
    {
        _remoteEndPoint = remoteEndPoint;
        _certificate = certificate;
        _service = service;
        _stream = stream;
        _implicitSsl = implicitSsl;
        _connectionDebugLogEnabled = connectionDebugLogEnabled;

        // ISO-8859-1 maps every byte to exactly one character and back, so raw command bytes pass
        // through the reader and writer unchanged.
        var encoding = Encoding.GetEncoding("iso-8859-1");
        _writer = new ImapResponseWriter(this, _stream, encoding);
        _reader = new CommandReader(this, _stream, encoding, _writer);

        // A background thread does not keep the process alive. All session work runs on this
        // thread once Run starts it.
        _thread = new Thread(DiRunnerWrapper);
        _thread.IsBackground = true;
    }

    public void Run()
    {
        _thread.Start();
    }

    /// <summary>
    /// Any exception escaping the session is logged here instead of ending the process. The
    /// connection log is disposed after Runner returns or throws, and that includes a log first
    /// created during login.
    /// </summary>
    private void DiRunnerWrapper()
    {
        try
        {
            InitConnectionDebugLog();
            try
            {
                Runner();
            }
            finally
            {
                DisposeHelper.DisposeAndNull(ref _connlog);
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(nameof(ImapSession) + "." + nameof(DiRunnerWrapper), ex);
        }
    }

    private void InitConnectionDebugLog()
    {
        if (_connectionDebugLogEnabled)
        {
            _connlog = new ConnectionLog();
        }
    }

    /// <summary>
    /// Sends the greeting, then handles one command per loop pass until the client disconnects or
    /// logs out, or an error without Warning severity occurs. The selected folder and store are
    /// released in the finally block, and the stream is closed after it.
    /// </summary>
    private void Runner()
    {
        try
        {
            try
            {
                // With implicit TLS the handshake comes before any greeting. A failed handshake
                // marks the session closed, so no greeting is sent and the loop never runs.
                if (_implicitSsl)
                {
                    StartSsl();
                }
            }
            catch (CommandException)
            {
                _closed = true;
            }

            if (!_closed)
            {
                _writer.Write(ImapResponseCode.None, null, "OK {0} ready for requests from {1}.", ServerName, _remoteEndPoint);
            }
        }
        catch (Exception ex)
        {
            LogError(ex);
            _closed = true;
        }

        try
        {
            while (!_closed)
            {
                string tag = null;
                try
                {
                    ImapResponseList cmdNode = _reader.ReadCommand();
                    // A null node means the client closed the stream. An empty node means the line
                    // could not be parsed; it has no tag, so the BAD reply is untagged.
                    if (cmdNode == null)
                    {
                        LogInfo("Connection closed by the client.");
                        _closed = true;
                        break;
                    }
                    if (cmdNode.Count == 0)
                    {
                        _writer.Write(ImapResponseCode.None, null, "BAD Unable to parse command.");
                        continue;
                    }
                    tag = cmdNode.GetStringNode(0);
                    if (cmdNode.Count == 1)
                    {
                        _writer.Write(ImapResponseCode.Bad, tag, "Missing command.");
                        continue;
                    }
                    // Once the tag and command name are removed, cmdArgs holds only the arguments;
                    // for example, "a1 LOGIN ann pw" leaves [ann, pw].
                    string cmd = cmdNode.GetStringNode(1).ToUpperInvariant();
                    var cmdArgs = cmdNode;
                    cmdArgs.RemoveRange(0, 2);

                    // A command that belongs to another state is rerouted to the XBADSTATE case,
                    // so SELECT sent before login is answered "Bad state."
                    if (CheckState(cmd) == false)
                    {
                        cmd = "XBADSTATE";
                    }

                    switch (cmd)
                    {
                        #region ANY STATE
                        case "CAPABILITY":
                            string caps = "CAPABILITY IMAP4 IMAP4rev1";
                            // Before login, a TLS connection advertises AUTH=PLAIN and a plain one
                            // LOGINDISABLED, which matches the checks in LOGIN and AUTHENTICATE.
                            // STARTTLS is offered only when a certificate exists and TLS is not
                            // yet active.
                            if (_state == SessionState.NotAuthenticated)
                            {
                                if (_stream is SslStream)
                                {
                                    caps += " AUTH=PLAIN";
                                }
                                else
                                {
                                    caps += " LOGINDISABLED";
                                }
                            }
                            if (_certificate != null && !(_stream is SslStream) && _state == SessionState.NotAuthenticated)
                            {
                                caps += " STARTTLS";
                            }
                            _writer.Write(ImapResponseCode.None, null, caps);
                            // Jumping to the NOOP case writes its tagged OK with cmd still holding
                            // this command's name, e.g. "CAPABILITY completed."
                            goto case "NOOP";

                        case "LOGOUT":
                            _writer.Write(ImapResponseCode.None, null, "BYE {0} server signing off.", ServerName);
                            _writer.Write(ImapResponseCode.Ok, tag, "{0} completed.", cmd);
                            _closed = true;
                            LogInfo("Connection closed.");
                            break;

                        case "STARTTLS":
                            if (_certificate == null)
                            {
                                _writer.Write(ImapResponseCode.No, tag, "Not supported yet.");
                                break;
                            }
                            // The tagged OK has to go out in clear text before the handshake
                            // begins. If the handshake fails, StartSsl throws a CommandException
                            // of Error severity, which ends the session.
                            _writer.Write(ImapResponseCode.Ok, tag, "Begin TLS negotiation now.", cmd);
                            StartSsl();
                            break;
                        #endregion

                        #region NOT AUTHENTICATED STATE
                        case "AUTHENTICATE":
                            if (!(_stream is SslStream))
                                goto case "XSSLREQUIRED";
                            // Only the PLAIN mechanism without an initial response is accepted.
                            // The credentials arrive in the client's next line, read after a
                            // continuation request.
                            if (cmdArgs.Count != 1 || cmdArgs.GetStringNode(0).ToUpperInvariant() != "PLAIN")
                                goto case "XBADARGS";

                            // The connection log runs at Debug only while the credential line is
                            // read. The finally block sets it back to Verbose even if the read
                            // throws.
                            if (_connlog != null)
                                ((Rebex.ILogWriter)_connlog).Level = LogLevel.Debug;
                            string response;
                            try
                            {
                                response = _reader.ReadContinuation(null);
                            }
                            finally
                            {
                                if (_connlog != null)
                                    ((Rebex.ILogWriter)_connlog).Level = LogLevel.Verbose;
                            }

                            byte[] decoded;
                            try
                            {
                                decoded = Convert.FromBase64String(response);
                            }
                            catch
                            {
                                // A reply that is not Base64 raises a Warning-severity
                                // CommandException, which is answered with BAD while the session
                                // stays open.
                                throw new CommandException(LogSeverity.Warning, "Invalid encoding.");
                            }

                            // SASL PLAIN carries authorization id, NUL, user name, NUL, password.
                            // Exactly three parts and an empty authorization id are required, so
                            // "\0ann\0pw" yields user "ann" and password "pw".
                            const int NUL = 0;
                            string[] items = Encoding.UTF8.GetString(decoded).Split((char)NUL);
                            if (items.Length != 3 || items[0].Length != 0)
                            {
                                goto case "XBADARGS";
                            }

                            Authenticate(tag, cmd, cmdArgs.GetStringNode(0), items[1], items[2]);
                            break;

                        case "LOGIN":
                            if (!(_stream is SslStream))
                                goto case "XSSLREQUIRED";
                            if (cmdArgs.Count != 2)
                                goto case "XBADARGS";

                            string userName = cmdArgs.GetStringNode(0);
                            string password = cmdArgs.GetStringNode(1);
                            Authenticate(tag, cmd, "LOGIN", userName, password);
                            break;
                        #endregion

                        #region AUTHENTICATED STATE
                        case "SELECT":
                        case "EXAMINE":
                            if (cmdArgs.Count != 1)
                                goto case "XBADARGS";
                            Select(tag, cmd, cmdArgs.GetStringNode(0));
                            break;

                        case "CREATE":
                        case "DELETE":
                        case "RENAME":
                        case "APPEND":
                            // Every command that would change the folder tree or add a message is
                            // refused with NO.
                            _writer.Write(ImapResponseCode.No, tag, "{0} failed, mailbox is read-only.", cmd);
                            break;

                        case "SUBSCRIBE":
                        case "UNSUBSCRIBE":
                            if (cmdArgs.Count != 1)
                                goto case "XBADARGS";
                            Subscribe(tag, cmd, cmdArgs.GetStringNode(0), cmd == "SUBSCRIBE");
                            break;

                        case "LIST":
                        case "LSUB":
                            if (cmdArgs.Count != 2)
                                goto case "XBADARGS";
                            // List writes the untagged LIST or LSUB lines; the tagged OK comes
                            // from the NOOP case.
                            List(tag, cmd, cmdArgs.GetStringNode(0), cmdArgs.GetStringNode(1), ListScope.All);
                            goto case "NOOP";

                        case "STATUS":
                            if (cmdArgs.Count != 2)
                                goto case "XBADARGS";
                            Status(tag, cmd, cmdArgs.GetStringNode(0), cmdArgs.GetNode(1) as ImapResponseList);
                            break;
                        #endregion

                        #region SELECTED STATE
                        case "CLOSE":
                            // Releases the folder and both index maps and returns to the
                            // authenticated state, after which selected-state commands fail the
                            // state check.
                            if (_selectedFolder != null)
                                _selectedFolder.Dispose();
                            _selectedFolder = null;
                            _indexToUid = null;
                            _uidToIndex.Clear();
                            _state = SessionState.Authenticated;
                            goto case "NOOP";

                        case "EXPUNGE":
                            _writer.Write(ImapResponseCode.Ok, tag, "{0} completed.", cmd);
                            break;

                        case "STORE":
                            _writer.Write(ImapResponseCode.Ok, tag, "{0} completed.", cmd);
                            break;

                        case "COPY":
                            Copy(tag, cmd, false, cmdArgs.GetStringNode(0), cmdArgs.GetStringNode(1));
                            break;

                        case "SEARCH":
                            Search(tag, cmd, cmdArgs);
                            break;

                        case "FETCH":
                            if (cmdArgs.Count != 2)
                                goto case "XBADARGS";
                            Fetch(tag, cmd, false, cmdArgs.GetStringNode(0), cmdArgs, 1);
                            break;

                        case "UID":
                            if (cmdArgs.Count == 0)
                                goto case "XBADARGS";
                            // UID subcommands find their message set at argument 1. cmd stays
                            // "UID", which Search uses to answer with unique ids instead of
                            // sequence numbers.
                            switch (cmdArgs.GetStringNode(0).ToUpperInvariant())
                            {
                                case "COPY":
                                    Copy(tag, cmd, true, cmdArgs.GetStringNode(1), cmdArgs.GetStringNode(2));
                                    break;

                                case "STORE":
                                    _writer.Write(ImapResponseCode.Ok, tag, "{0} completed.", cmd);
                                    break;

                                case "SEARCH":
                                    Search(tag, cmd, cmdArgs);
                                    break;

                                case "FETCH":
                                    // UID FETCH needs exactly a set and an item list; any other
                                    // argument count falls to the default BAD reply.
                                    if (cmdArgs.Count == 3)
                                    {
                                        Fetch(tag, cmd, true, cmdArgs.GetStringNode(1), cmdArgs, 2);
                                        break;
                                    }
                                    goto default;

                                default:
                                    _writer.Write(ImapResponseCode.Bad, tag, "Bad UID arguments.");
                                    break;
                            }
                            break;
                        #endregion

                        #region ERROR RESPONSES
                        case "NOOP":
                        case "CHECK":
                        case "XOK":
                            _writer.Write(ImapResponseCode.Ok, tag, "{0} completed.", cmd);
                            break;

                        case "XBADARGS":
                            _writer.Write(ImapResponseCode.Bad, tag, "Bad arguments.");
                            break;

                        case "XBADSTATE":
                            _writer.Write(ImapResponseCode.Bad, tag, "Bad state.");
                            break;

                        case "XSSLREQUIRED":
                            _writer.Write(ImapResponseCode.No, tag, "Command not supported for unencrypted connections.");
                            break;

                        default:
                            _writer.Write(ImapResponseCode.Bad, tag, "Unknown command.");
                            break;
                            #endregion
                    }
                }
                catch (CommandException ex1)
                {
                    // A failure before the tag is known is reported untagged. Warning severity
                    // keeps the session alive; any other severity, or any other exception, ends
                    // the loop and closes the connection.
                    if (tag != null)
                        _writer.Write(ImapResponseCode.Bad, tag, ex1.Message);
                    else
                        _writer.Write(ImapResponseCode.None, null, "BAD " + ex1.Message);
                    LogError(ex1);
                    if (ex1.Severity == LogSeverity.Warning)
                        continue;
                    break;
                }
                catch (Exception err)
                {
                    LogError(err);
                    break;
                }
            }
        }
        finally
        {
            // Released here whether the loop ended normally or through an error. The stream is
            // closed only after this block.
            if (_selectedFolder != null)
            {
                _selectedFolder.Dispose();
                _selectedFolder = null;
            }
            if (_store != null)
            {
                _store.Dispose();
                _store = null;
            }
        }
        _stream.Close();
    }
    /// <summary>
    /// If Login returns null or throws, the reply is NO and the session stays unauthenticated. Two
    /// exception types get explanatory NO texts, and every other error becomes a plain failure.
    /// </summary>
    private void Authenticate(string tag, string command, string method, string userName, string password)
    {
        LogInfo("Authenticating '{0}'.", userName);
        IImapConnection store = null;
        try
        {
            store = _service.Login(userName, password, _remoteEndPoint);
            if (store == null)
            {
                _writer.Write(ImapResponseCode.No, tag, "{0} failed.", command);
                return;
            }
        }
        catch (RalviRio.Common.Interfaces.ServerLoginOpenIDConnectRequiredException)
        {
            _writer.Write(ImapResponseCode.No, tag, "{0} failed. The server configuration does not support IMAP access for this user.", command);
            return;
        }
        catch (RalviRio.Common.Interfaces.LoginDisabledBySafeModeException)
        {
            _writer.Write(ImapResponseCode.No, tag, "{0} failed. Safe Mode has been activated. You need administrative privileges to log in.", command);
            return;
        }
        catch (Exception)
        {
            _writer.Write(ImapResponseCode.No, tag, "{0} failed.", command);
            return;
        }

        // A store may require connection logging for this user even though the session started
        // without it. The log is then created mid-session and begins with the login line.
        if (_connectionDebugLogEnabled == false && store.ImapConnectionLogEnabled == true)
        {
            _connectionDebugLogEnabled = true;
            InitConnectionDebugLog();
            _connlog.WriteLine($@"Login of user ""{userName}"" using method {method}");
        }

        _store = store;
        // Folder names are fetched once here, and LIST and SUBSCRIBE work from this list for the
        // rest of the session.
        _folders = _store.GetFolders();
        _state = SessionState.Authenticated;
        _writer.Write(ImapResponseCode.Ok, tag, "{0} succeeded.", command);
    }
    /// <summary>
    /// The name is escaped and anchored, so it must equal an existing folder apart from case, and
    /// only the first match is handled. Unsubscribing rebuilds the parent set from the remaining
    /// subscriptions, because a parent may still belong to another subscribed folder.
    /// </summary>
    private void Subscribe(string tag, string command, string folderName, bool subscribe)
    {
        folderName = ImapUtility.ConvertFromModUTF7(folderName);
        folderName = Regex.Escape(folderName);
        folderName = "^" + folderName + "$";

        var reg = new Regex(folderName, RegexOptions.IgnoreCase);
        foreach (string folder in _folders)
        {
            if (reg.IsMatch(folder))
            {
                if (subscribe)
                {
                    SubscribeFolder(folder);
                }
                else
                {
                    if (_subscribedFolders.ContainsKey(folder))
                        _subscribedFolders.Remove(folder);

                    _subscribedParentFolders.Clear();
                    foreach (string f in _subscribedFolders.Keys)
                    {
                        SubscribeFolder(f);
                    }
                }
                _writer.Write(ImapResponseCode.Ok, tag, "{0} completed.", command);
                return;
            }
        }
        _writer.Write(ImapResponseCode.No, tag, "{0} failed, can't {1} that name.", command, command.ToLower());
    }
    /// <summary>
    /// Turns the IMAP reference and mailbox pattern into one anchored, case-insensitive regex,
    /// matched against '/' plus each folder name. Example: reference "" and pattern "Inbox/%"
    /// become reference "/" and ^/Inbox/[^/]*$, which matches "Inbox/Sent" but not "Inbox/A/B". A
    /// '*' becomes .* and so crosses levels.
    /// </summary>
    private void List(string tag, string command, string reference, string folderName, ListScope type)
    {
        // An empty reference and an empty name together ask for the hierarchy delimiter, which is
        // answered with a \NoSelect root line and "/".
        if (reference == "" && folderName == "")
        {
            _writer.Write(ImapResponseCode.None, null, "{0} (\\NoSelect) \"/\" \"\"", command);
            return;
        }
        folderName = ImapUtility.ConvertFromModUTF7(folderName);
        bool listOnlySubscribed = folderName.Contains("%");

        // A pattern starting with '/' ignores the reference. Otherwise the reference gets a
        // trailing '/' and a leading '/', so reference and pattern join into one path.
        if (folderName.StartsWith("/"))
        {
            reference = "";
        }
        else if (!reference.EndsWith("/"))
        {
            reference += "/";
        }
        if (!reference.StartsWith("/"))
        {
            reference = "/" + reference;
        }

        reference = Regex.Escape(reference);
        folderName = Regex.Escape(folderName);
        folderName = folderName.Replace("\\*", ".*");
        folderName = folderName.Replace("%", "[^/]*");
        folderName = "^" + reference + folderName + "$";

        var reg = new Regex(folderName, RegexOptions.IgnoreCase);
        foreach (string folder in _folders)
        {
            if (reg.IsMatch("/" + folder))
            {
                bool indirectAppend = false;
                if (type == ListScope.SubscribedOnly && !_subscribedFolders.ContainsKey(folder))
                {
                    if (listOnlySubscribed && _subscribedParentFolders.ContainsKey(folder))
                    {
                        indirectAppend = true;
                    }
                    else
                    {
                        continue;
                    }
                }

                // A folder has children when another name continues it with '/'. "Inbox/Sent"
                // marks "Inbox", but "Inbox2" does not, because the character at the folder's
                // length must be '/'.
                string info = "\\HasNoChildren";
                foreach (string f in _folders)
                {
                    if (f.Length > folder.Length && f[folder.Length] == '/' && f.StartsWith(folder, StringComparison.Ordinal))
                    {
                        info = "\\HasChildren";
                        break;
                    }
                }
                if (indirectAppend)
                {
                    info += " \\NoSelect";
                }
                _writer.Write(ImapResponseCode.None, null, "{0} ({1}) \"/\" \"{2}\"", command, info, ImapUtility.ConvertToModUTF7(folder));
            }
        }
    }
    /// <summary>
    /// MESSAGES, UIDNEXT and UIDVALIDITY are read from the folder, while RECENT and UNSEEN always
    /// report 0. Any other item aborts with BAD, and the values gathered so far are not sent. The
    /// folder is opened for this command only and disposed in finally.
    /// </summary>
    private void Status(string tag, string command, string folderName, ImapResponseList names)
    {
        folderName = ImapUtility.ConvertFromModUTF7(folderName);
        var folder = _store.GetFolder(folderName);
        if (folder == null)
        {
            _writer.Write(ImapResponseCode.No, tag, "{0} Folder not found.", command);
            return;
        }
        try
        {
            StringBuilder statusValues = new StringBuilder();
            for (int i = 0; i < names.Count; i++)
            {
                string name = names.GetStringNode(i).ToUpperInvariant();
                switch (name)
                {
                    case "MESSAGES":
                        statusValues.AppendFormat("{0} {1} ", name, folder.GetMessageCount());
                        break;

                    case "RECENT":
                        statusValues.AppendFormat("{0} {1} ", name, 0);
                        break;

                    case "UIDNEXT":
                        statusValues.AppendFormat("{0} {1} ", name, folder.GetNextUniqueId());
                        break;

                    case "UIDVALIDITY":
                        statusValues.AppendFormat("{0} {1} ", name, folder.GetUniqueIdValidity());
                        break;

                    case "UNSEEN":
                        statusValues.AppendFormat("{0} {1} ", name, 0);
                        break;

                    default:
                        _writer.Write(ImapResponseCode.Bad, tag, "{0} Invalid status data item.", command);
                        return;
                }
            }
            if (statusValues.Length > 0)
            {
                // Drops the trailing space left by the last item, so "MESSAGES 3 UIDNEXT 9 "
                // becomes "MESSAGES 3 UIDNEXT 9".
                statusValues.Remove(statusValues.Length - 1, 1);
            }

            if (folderName.Contains(" "))
            {
                folderName = "\"" + folderName + "\"";
            }

            _writer.Write(ImapResponseCode.None, null, "STATUS {0} ({1})", ImapUtility.ConvertToModUTF7(folderName), statusValues);
            _writer.Write(ImapResponseCode.Ok, tag, "{0} completed.", command);
        }
        finally
        {
            folder.Dispose();
        }
    }
    /// <summary>
    /// SELECT and EXAMINE share this path. A folder that is not found leaves the previous selection
    /// and state unchanged. The index and unique-id maps built here are what Fetch, Search and
    /// GetMessageList translate through.
    /// </summary>
    private void Select(string tag, string command, string folderName)
    {
        folderName = ImapUtility.ConvertFromModUTF7(folderName);
        var folder = _store.GetFolder(folderName);
        if (folder == null)
        {
            _writer.Write(ImapResponseCode.No, tag, "{0} Folder not found.", command);
            return;
        }

        if (_selectedFolder != null)
            _selectedFolder.Dispose();
        _selectedFolder = folder;
        _indexToUid = _selectedFolder.GetUniqueIdList();
        _uidToIndex.Clear();
        for (int i = 0; i < _indexToUid.Length; i++)
            _uidToIndex.Add(_indexToUid[i], i);
        _state = SessionState.Selected;

        int count = folder.GetMessageCount();
        _writer.Write(ImapResponseCode.None, null, "{0} EXISTS", count);
        _writer.Write(ImapResponseCode.None, null, "{0} RECENT", 0);
        _writer.Write(ImapResponseCode.None, null, "OK [UIDVALIDITY {0}]", folder.GetUniqueIdValidity());
        _writer.Write(ImapResponseCode.None, null, "OK [UIDNEXT {0}]", folder.GetNextUniqueId());
        _writer.Write(ImapResponseCode.None, null, "FLAGS ({0})", "\\Seen");
        // The empty PERMANENTFLAGS list and the READ-ONLY code tell the client that no flag
        // changes persist.
        _writer.Write(ImapResponseCode.None, null, "OK [PERMANENTFLAGS ()]");
        _writer.Write(ImapResponseCode.Ok, tag, "[READ-ONLY] {0} completed.", command);
    }
    /// <summary>
    /// With UID the set holds unique ids, and UID is added to the items so each response carries
    /// it. Without UID, GetMessageList has already turned sequence numbers into zero-based indexes.
    /// In both cases the index and the unique id are looked up through the maps built in Select and
    /// passed on together.
    /// </summary>
    private void Fetch(string tag, string command, bool uid, string messageSet, ImapResponseList args, int argIndex)
    {
        var itemList = args.GetNode(argIndex) as ImapResponseList;
        FetchRequest items = new FetchRequest();
        if (uid)
        {
            items.AddItem("UID");
        }
        // A parenthesized item list arrives as a node list, while a single item arrives as a plain
        // string.
        if (itemList != null)
        {
            items.AddItems(itemList);
        }
        else
        {
            items.AddItem(args.GetStringNode(argIndex));
        }

        foreach (int id in GetMessageList(messageSet, uid))
        {
            int index;
            int uniqueId;
            if (!uid)
            {
                index = id;
                uniqueId = _indexToUid[id];
            }
            else
            {
                index = _uidToIndex[id];
                uniqueId = id;
            }
            items.Fetch(_writer, _selectedFolder, index, uniqueId);
        }
        _writer.Write(ImapResponseCode.Ok, tag, "{0} completed.", command);
    }
    /// <summary>
    /// The executor returns zero-based indexes. Plain SEARCH answers with index plus one, and UID
    /// SEARCH looks up unique ids. Results go out ten per untagged line, so 23 hits give lines of
    /// 10, 10 and 3, and no hits still give one bare SEARCH line.
    /// </summary>
    private void Search(string tag, string command, ImapResponseList args)
    {
        int validity = _selectedFolder.GetUniqueIdValidity();
        var search = SearchQueryParser.Parse(args, validity);

        var srch = new ImapSearchExecutor(this, _selectedFolder, search);
        int[] ids = srch.Search();

        bool uid = command.ToUpperInvariant() == "UID";
        StringBuilder response = new StringBuilder();
        for (int i = 0; i < ids.Length; i++)
        {
            response.Append(' ');
            if (uid)
            {
                response.Append(_indexToUid[ids[i]]);
            }
            else
            {
                response.Append(ids[i] + 1);
            }

            if (i % 10 == 9)
            {
                _writer.Write(ImapResponseCode.None, null, "SEARCH" + response.ToString());
                response.Length = 0;
            }
        }
        if (response.Length > 0 || ids.Length == 0)
        {
            _writer.Write(ImapResponseCode.None, null, "SEARCH" + response.ToString());
        }
        _writer.Write(ImapResponseCode.Ok, tag, "{0} completed.", command);
    }
    private void Copy(string tag, string command, bool uid, string messageSet, string targetFolderName)
    {
        GetMessageList(messageSet, uid);
        _writer.Write(ImapResponseCode.Ok, tag, "{0} completed.", command);
    }
    /// <summary>
    /// Wraps the current stream in a server-side SslStream that uses the configured certificate and
    /// protocols, without requesting a client certificate or checking revocation, and points both
    /// reader and writer at it. If the handshake fails, the stream fields stay unchanged and a
    /// session-ending CommandException is thrown.
    /// </summary>
    private void StartSsl()
    {
        LogInfo("Performing TLS/SSL negotiation.");
        SslStream ssl = new SslStream(_stream);
        try
        {
            ssl.AuthenticateAsServer(_certificate, false, TlsConfiguration.DefaultTlsProtocols, false);
        }
        catch (AuthenticationException e)
        {
            LogError(e);
            throw new CommandException(LogSeverity.Error, "Error while negotiating TLS/SSL.");
        }

        LogDebug("TLS/SSL negotiation was successful.");

        _stream = ssl;
        _writer.SetStream(_stream);
        _reader.SetStream(_stream);
    }


    /// <summary>
    /// Records the folder, then walks up its ancestors and adds each one to the parent set. The
    /// walk stops at the first ancestor already present, because that ancestor's own parents were
    /// added along with it. Example: "A/B/C" adds "A/B" and "A".
    /// </summary>
    private void SubscribeFolder(string folder)
    {
        if (!_subscribedFolders.ContainsKey(folder))
        {
            _subscribedFolders.Add(folder, null);
        }

        folder = GetParentFolder(folder);
        while (folder.Length > 0)
        {
            if (_subscribedParentFolders.ContainsKey(folder)) break;
            _subscribedParentFolders.Add(folder, null);
            folder = GetParentFolder(folder);
        }
    }
    private string GetParentFolder(string folder)
    {
        // "A/B/C" gives "A/B", and "A" gives an empty string. A '/' at position 0 also gives an
        // empty string, which ends the walk in SubscribeFolder.
        int lastPos = folder.LastIndexOf('/');
        if (lastPos > 0) return folder.Substring(0, lastPos);
        return string.Empty;
    }
    /// <summary>
    /// Clips the client's set to messages that exist: positions 1 to count for sequence numbers, or
    /// the folder's actual unique ids for UID commands, so ids outside the folder are dropped
    /// without error. Example without UID: with 5 messages, the set "2:9" intersects to 2..5 and
    /// shifts to indexes 1..4.
    /// </summary>
    private int[] GetMessageList(string messageSet, bool uid)
    {
        int count = _selectedFolder.GetMessageCount();
        // An empty folder returns no ids, and the set is not parsed.
        if (count <= 0)
        {
            return new int[0];
        }

        MessageSet2 ids = CommandReader.ParseMessageSet(messageSet);
        MessageSet2 all = new MessageSet2();

        if (!uid)
        {
            all.AddRange(1, count);
        }
        else
        {
            foreach (int i in _indexToUid)
                all.AddRange(i, i);
        }

        ids = MessageSet2.Intersect(ids, all);

        // correct difference of one-based indexes of IMAP and the actual zero-based indexes of the folder
        if (!uid)
        {
            ids.Move(-1);
            all.Move(-1);
        }

        return ids.ToArray();
    }
    /// <summary>
    /// Maps each command to the state it needs. Commands valid in any state, and unknown names,
    /// pass, so unknown names reach the "Unknown command." reply. Authenticated-state commands are
    /// also allowed while a folder is selected, so LIST works after SELECT, but login commands are
    /// refused once the session is authenticated.
    /// </summary>
    private bool CheckState(string command)
    {
        SessionState commandState;
        switch (command)
        {
            // any state
            case "CAPABILITY":
            case "NOOP":
            case "LOGOUT":
            case "XOK":
            case "XBADARGS":
            case "XBADSTATE":
                return true;

            // not authenticated
            case "STARTTLS":
            case "AUTHENTICATE":
            case "LOGIN":
                commandState = SessionState.NotAuthenticated;
                break;

            // authenticated
            case "LIST":
            case "LSUB":
            case "SELECT":
            case "STATUS":
            case "CREATE":
            case "DELETE":
            case "RENAME":
            case "APPEND":
            case "SUBSCRIBE":
            case "EXAMINE":
            case "UNSUBSCRIBE":
                commandState = SessionState.Authenticated;
                break;

            // selected
            case "COPY":
            case "SEARCH":
            case "UID":
            case "CHECK":
            case "CLOSE":
            case "FETCH":
            case "STORE":
            case "EXPUNGE":
                commandState = SessionState.Selected;
                break;

            default:
                return true;
        }

        if (commandState == SessionState.Authenticated && _state == SessionState.Selected)
            return true;

        return _state == commandState;
    }


    /// <summary>
    /// These logging helpers write to the console only, not to the connection log.
    /// </summary>
    public void LogError(Exception error)
    {
        Console.WriteLine("Error occurred: {0}", error);
    }


    public void LogInfo(string format, params object[] args)
    {
        Console.WriteLine(format, args);
    }


    public void LogDebug(string format, params object[] args)
    {
        Console.WriteLine(format, args);
    }


    /// <summary>
    /// Returns the live index-to-uid array itself, not a copy; null when no folder is selected.
    /// </summary>
    public int[] GetUniqueIds()
    {
        return _indexToUid;
    }


} // class ImapSession
