/*
 * Wraps a Rebex Pop3 client as a message store that presents the server as a single Inbox. Callers
 * construct it, then connect and authenticate, then call EnumMessages to load the message list.
 * NextMessage walks that list with a shared cursor and downloads only each message's headers.
 * GetMessage and DeleteMessage take the sequence number handed out as each message key.
 * SelectFolder and EnumMessages reset the list and cursor, and folder creation, uploads, purging
 * and store hints throw NotSupportedException.
 */
using System;
using System.IO;

using RalviRio.Connectors.Mailboxes;
using Rebex;
using Rebex.Net;

internal sealed class Pop3Mailbox : IMessageStore, IDisposable
{
    /// <summary>
    /// Optional. When it is null, no monitored socket factory is installed and commands are only
    /// logged, not counted.
    /// </summary>
    private ConnectionMonitor _connectionMonitor;
    private Pop3 pop3;
    private DebugLog connlog;
    private string welcomeMessage;
    /// <summary>
    /// Clears the list and cursor, so EnumMessages must run again before NextMessage, which reads
    /// messages.Count.
    /// </summary>
    void EnumMessagesReset()
    {
        messages = null;
        messageIndex = -1;
    }
    private Pop3MessageCollection messages;
    /// <summary>
    /// -1 means before the first message. NextMessage increments before reading, so its first call
    /// reads index 0.
    /// </summary>
    private int messageIndex = -1;

    public Pop3Mailbox(bool writeConnectionDebugLog, ConnectionMonitor connectionMonitor)
    {
        _connectionMonitor = connectionMonitor;

        pop3 = new Pop3();

        // Allowed TLS versions are set here, before any connect, so both Connect overloads use
        // them.
        pop3.Settings.SslAllowedVersions = TlsDefaults.DefaultRebexTlsProtocols;

        if (_connectionMonitor != null)
        {
            pop3.SetSocketFactory(new MonitoredSocketFactory(connectionMonitor));
        }

        // Each command sent is logged and counted as one toward the monitor when there is one.
        pop3.CommandSent += Pop3CommandSent;

        // Without the flag connlog stays null, and Authenticate checks for that before changing
        // its level.
        if (writeConnectionDebugLog)
        {
            connlog = new DebugLog();
            pop3.LogWriter = connlog;
        }
    }

    private void Pop3CommandSent(object sender, Pop3CommandSentEventArgs e)
    {
        Logger.Info("POP3 command sent: $", e.Command);
        if (_connectionMonitor != null)
        {
            _connectionMonitor.CommandsSent(1);
        }
    }

    public StoreCapabilities SupportMask
    {
        get { return StoreCapabilities.RandomAccess | StoreCapabilities.InboxFolderDetection; }
    }

    public void SetTimeout(int value)
    {
        pop3.Timeout = value;
    }

    public void Dispose()
    {
        if (pop3 != null)
        {
            // Disconnect errors are only logged so that the client still gets disposed. If
            // disposing throws, pop3 is set to null anyway, so a second Dispose skips this block.
            try
            {
                try
                {
                    pop3.Disconnect(false);
                }
                catch (Exception ex)
                {
                    Logger.Exception("Pop3Mailbox.Dispose:Disconnect", ex);
                }
                DisposeHelper.DisposeAndNull(ref pop3);
            }
            catch
            {
                pop3 = null;
            }
        }
        DisposeHelper.DisposeAndNull(ref connlog);
        GC.SuppressFinalize(this);
    }

    public bool IsReady
    {
        // True only after a successful login. A session that is connected but not authenticated is
        // not ready.
        get { return pop3.State == Pop3State.Authenticated; }
    }

    public void Connect(string hostAndPort, string protocol, ICertificateVerifier certverifier)
    {
        // Format is host[:port], therefore we parse it as a destination with default ports
        int defaultPort = (protocol == "POP3-SSL") ? 995 : 110;
        // 995 is used only when protocol is exactly "POP3-SSL" (case-sensitive), and any other
        // value gets 110. For example, "host" with POP3-SSL yields port 995, while "host:2110"
        // keeps 2110.
        var td = HostPortAddress.Parse(hostAndPort, defaultPort, HostPortAddress.AddressParseMode.Legacy);
        this.Connect(td.Host, td.Port, protocol, certverifier);
    }

    public void Connect(string host, int port, string protocol, ICertificateVerifier certverifier)
    {
        pop3.Settings.SslServerCertificateVerifier = certverifier;
        Logger.Info("Connecting to $:$, protocol: $", host, port, protocol);
        // The server greeting is stored for WelcomeMessage, which stays null until a connect
        // succeeds.
        welcomeMessage = pop3.Connect(host, port, MessageIdNormalizer.GetSslModeFromProtocol(protocol));
    }

    public string WelcomeMessage
    {
        get { return welcomeMessage; }
    }

    public void Authenticate(string userName, string password)
    {
        Logger.Info("Authenticating user $", userName ?? "(NTLM)");
        try
        {
            // The debug log is raised to Info only around the login, and the finally restores the
            // default level even when the login throws.
            if (connlog != null)
            {
                connlog.Level = LogLevel.Info;
            }

            try
            {
                // A null user name selects NTLM, which is called with no user name or password.
                if (userName != null)
                {
                    pop3.Login(userName, password, Pop3Authentication.Auto);
                }
                else
                {
                    pop3.Login(Pop3Authentication.Ntlm);
                }
            }
            finally
            {
                if (connlog != null)
                {
                    connlog.Level = DebugLog.DefaultLogLevel;
                }
            }
        }
        catch (Pop3Exception ex)
        {
            // Protocol errors become an ApplicationException carrying a generic authenticate
            // message. Other Pop3Exception statuses are rethrown unchanged.
            if (ex.Status == Pop3ExceptionStatus.ProtocolError)
            {
                // Shows the plain exception message
                throw new ApplicationException(SR.GenericAuthenticateError(ex.Message));
            }
            else
            {
                throw;
            }
        }
    }

    public FolderNode GetFolders()
    {
        FolderNode result = new FolderNode();
        // A single Inbox node is returned under an empty root. SelectFolder never compares against
        // its key; it only rejects null.
        FolderNode inbox = result.CreateFolder("Inbox");
        inbox.Key = "INBOX";
        inbox.IsInboxFolder = true;
        return result;
    }

    public object CreateFolder(object parentKey, string name)
    {
        throw new NotSupportedException();
    }

    public void SelectFolder(object key)
    {
        if (key == null) throw new ArgumentNullException("key");
        EnumMessagesReset();
    }

    public bool IsReadOnlyFolder
    {
        get { throw new InvalidOperationException(); }
    }

    public void CreateMessage(Stream stream, DateTime? internalDate)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// The callback is not used. Returns the message count: with 3 messages, NextMessage yields
    /// three infos and then null.
    /// </summary>
    public int EnumMessages(MessageEnumProgressCallback callback)
    {
        EnumMessagesReset();
        // The list carries only sequence numbers, and headers are downloaded one message at a time
        // in NextMessage.
        messages = pop3.GetMessageList(Pop3ListFields.SequenceNumber);
        messageIndex = -1;
        return messages.Count;
    }

    private int GetSequenceNumber()
    {
        return messages[messageIndex].SequenceNumber;
    }

    public MailboxMessageInfo NextMessage()
    {
        messageIndex++;
        // Past the end every call returns null, because the index keeps growing.
        if (messageIndex < messages.Count)
        {
            int seq = GetSequenceNumber();

            MemoryStream ms = new MemoryStream();
            pop3.GetMessageHeaders(seq, ms);
            // GetMessageHeaders leaves the stream positioned at its end, so it is rewound before
            // parsing.
            ms.Seek(0, SeekOrigin.Begin);
            var header = MessageHeader.ParseFromStream(ms);

            // Key is the boxed sequence number, which GetMessage and DeleteMessage cast back with
            // (int). DateUtc falls back to the current UTC time when the header yields no date.
            return new MailboxMessageInfo
            {
                Key = seq,
                NormalizedMessageID = header.NormalizedMessageID,
                NormalizedHeaderHash = header.NormalizedHeaderHash,
                IsFlaggedOrFollowUpRequired = false,
                DateUtc = GetReceivedDateFromHeader(header) ?? DateTime.UtcNow,
                DisplayName = header.FastDispSubject,
                IsRead = true // no information available
            };
        }
        else
        {
            return null;
        }
    }

    private static DateTime? GetReceivedDateFromHeader(MessageHeader header)
    {
        // The whole header text is handed to the validator, and its SupposedDate may be null.
        EmailValidator rec = new EmailValidator();
        rec.HeaderString = header.ToString();
        return rec.SupposedDate;
    }

    public void GetMessage(object key, Stream stream)
    {
        // The key must be the int from NextMessage. Any other type throws InvalidCastException,
        // and a null key throws NullReferenceException when unboxed.
        pop3.GetMessage((int)key, stream);
    }

    public void DeleteMessage(object key)
    {
        // Unlike GetMessage, a null key is rejected here, and readiness is checked before the
        // delete is sent.
        if (key == null) throw new ArgumentNullException("key");
        MailboxFactory.RequireReady(this);
        pop3.Delete((int)key);
    }

    public void Purge()
    {
        // not possible
        throw new NotSupportedException();
    }

    public void SetMessageStoreHint(object key, string storeHint)
    {
        throw new NotSupportedException();
    }

    public static bool AnalyzeException(Exception ex, ref string text, ref bool critical)
    {
        // For anything that is not a Pop3Exception, it returns false and leaves text and critical
        // unchanged.
        Pop3Exception e = ex as Pop3Exception;
        if (e == null) return false;

        if (e.Status == Pop3ExceptionStatus.ProtocolError)
        {
            // The exception message is not the best error message in this case
            text = SR.GenericServerError("POP3", e.Message);
        }
        else
        {
            // This is a transport-level error; the exception message is the best
            text = e.Message;
        }

        // POP3 errors are always marked non-critical.
        critical = false;
        return true;
    }

    /// <summary>
    /// Has no effect on this store.
    /// </summary>
    public void CancelAsync()
    {
    }
}
