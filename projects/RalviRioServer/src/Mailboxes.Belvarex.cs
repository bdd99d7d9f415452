/*
 * Forwards archived messages to a hosting region over SMTP instead of storing them: each message
 * passed to CreateMessage is hashed, described by a signed JSON record and mailed as an attachment
 * to the profile's target address. The mailbox only accepts writes, so listing, reading and
 * deleting throw NotSupportedException. Callers construct it, call Connect, build folders with
 * CreateFolder starting from a null parent, pick one with SelectFolder and then write messages.
 * The selected folder supplies the archive name and folder path stamped on each record. Dispose
 * disconnects and releases the SMTP client, debug log and hash algorithm.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using RalviRio.Common.Types;

using Newtonsoft.Json;

using Rebex.Mail;
using Rebex.Net;

using MailboxesSR = RalviRio.Connectors.Mailboxes.SR;

internal sealed class BelvarexMailbox : IMailbox, IDisposable
{
    private readonly UserDirectory users;
    /// <summary>
    /// Serves as the header sender, header recipient and both envelope addresses of every forwarded
    /// message.
    /// </summary>
    private readonly string targetMailAddress;

    private readonly RalviRioCloudExportProfile profile;
    private readonly HostingRegion hostingRegion;

    private Smtp smtp;
    private DebugLog connlog;
    private string welcomeMessage;
    /// <summary>
    /// Created on first use by GetHasher, reused for every message and released in Dispose.
    /// </summary>
    private HashAlgorithm hashAlgorithm;

    private const string ralviRioSignedEnvelopeHeader = "X-RalviRio-SignedEnvelope";

    /// <summary>
    /// Folder key handed back to callers as a plain object. A root carries no archive, its children
    /// name an archive, and deeper levels build up FolderPath.
    /// </summary>
    private sealed class BelvarexFolder
    {
        public string ArchiveName { get; set; }
        public string[] FolderPath { get; set; }
        public bool IsRoot { get; set; }

        /// <summary>
        /// A child of the root takes folderName as its archive name with an empty path; any deeper
        /// child keeps the parent's archive and appends folderName. For example, root, then
        /// "alice", then "Inbox", then "Work" gives archive "alice" with path ["Inbox", "Work"].
        /// </summary>
        public BelvarexFolder AddFolder(string folderName)
        {
            BelvarexFolder folder = new BelvarexFolder
            {
                IsRoot = false,
            };
            if (IsRoot)
            {
                folder.ArchiveName = folderName;
                folder.FolderPath = Array.Empty<string>();
            }
            else
            {
                folder.ArchiveName = this.ArchiveName;
                // A new array is built, so the child never shares the parent's path array.
                folder.FolderPath = new string[this.FolderPath.Length + 1];
                Array.Copy(this.FolderPath, folder.FolderPath, this.FolderPath.Length);
                folder.FolderPath[this.FolderPath.Length] = folderName;
            }
            return folder;
        }
    }

    /// <summary>
    /// Null until SelectFolder runs; CreateMessage reads it for every message, so a folder must be
    /// selected first.
    /// </summary>
    private BelvarexFolder currentFolder;

    public BelvarexMailbox(
        RalviRioCloudExportProfile profile,
        HostingRegion hostingRegion,
        UserDirectory users,
        bool writeConnectionDebugLog)
    {
        this.users = users;
        this.profile = profile;
        this.hostingRegion = hostingRegion;

        targetMailAddress = profile.TargetName + "@" + hostingRegion.SmtpDomain;

        smtp = new Smtp();
        smtp.CommandSent += (sender, e) =>
        {
            Logger.Info("SMTP command sent (Belvarex): $", e.Command);
        };
        // Protocol tracing is opt-in; connlog stays null otherwise, which Dispose tolerates.
        if (writeConnectionDebugLog)
        {
            connlog = new DebugLog();
            smtp.LogWriter = connlog;
        }

        smtp.ClientDomain = GetSafeClientDomain();
    }

    /// <summary>
    /// Builds the name sent as the SMTP client domain by keeping only ASCII letters, digits, dots
    /// and hyphens from the local host name. For example, "my_host 01" becomes "myhost01". The
    /// result is "localhost" when normalization yields null or when every character is filtered
    /// out.
    /// </summary>
    private static string GetSafeClientDomain()
    {
        string raw = StringNormalizer.Normalize(System.Net.Dns.GetHostName());

        if (raw == null)
        {
            return "localhost";
        }

        const string AlphaNumeric =
            "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789.-";

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < raw.Length; i++)
        {
            if (AlphaNumeric.IndexOf(raw[i]) != -1)
            {
                sb.Append(raw[i]);
            }
        }
        if (sb.Length == 0)
        {
            sb.Append("localhost");
        }
        return sb.ToString();
    }

    /// <summary>
    /// None is reported because the mailbox cannot be enumerated or read; it only forwards.
    /// </summary>
    public AccessMode SupportMask
    {
        get { return AccessMode.None; }
    }

    public void Dispose()
    {
        if (smtp != null)
        {
            try
            {
                // The inner try logs disconnect failures so that disposal of the client still
                // runs. The outer catch drops the reference even if disposal itself throws.
                try
                {
                    smtp.Disconnect();
                }
                catch (Exception e)
                {
                    Logger.Exception("BelvarexMailbox.Dispose:Disconnect", e);
                }
                DisposeHelper.DisposeAndNull(ref smtp);
            }
            catch
            {
                smtp = null;
            }
        }

        DisposeHelper.DisposeAndNull(ref connlog);
        DisposeHelper.DisposeAndNull(ref hashAlgorithm);

        GC.SuppressFinalize(this);
    }

    public bool IsReady
    {
        get
        {
            return smtp.State == SmtpState.Ready;
        }
    }

    public void Connect()
    {
        // The verifier is set before Connect so that it applies to the TLS upgrade on this
        // connection.
        smtp.Settings.SslServerCertificateVerifier = CertificateVerifier.Default;
        Logger.Info("Connecting to " + hostingRegion.SmtpHostname + ":25");
        // Explicit mode opens a plain connection on port 25 and then upgrades it to TLS. The
        // server's greeting is kept and logged.
        welcomeMessage = smtp.Connect(hostingRegion.SmtpHostname, 25, SslMode.Explicit);
        Logger.Info("Connected servers welcome message \"" + welcomeMessage + "\"");
    }

    public FolderTree GetFolders()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// A null parent creates the root; otherwise a child of the given folder is returned without
    /// any server call, because folders exist only as fields of the signed record.
    /// </summary>
    public object CreateFolder(object parentKey, string name)
    {
        if (parentKey == null)
        {
            return new BelvarexFolder {
                ArchiveName = string.Empty,
                FolderPath = Array.Empty<string>(),
                IsRoot = true
            };
        }

        return (parentKey as BelvarexFolder).AddFolder(name);
    }

    public void SelectFolder(object key)
    {
        if (key == null)
            throw new ArgumentNullException("key");
        BelvarexFolder folder = key as BelvarexFolder;
        if (folder == null)
            throw new InvalidOperationException(string.Format("{0} is of wrong type {1}", "key", key.GetType()));

        currentFolder = folder;
    }

    public bool IsReadOnlyFolder
    {
        get
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The stream is read three times (for the hash, the headers and the attachment), which is why
    /// it must be seekable. Each pass rewinds it first.
    /// </summary>
    public void CreateMessage(System.IO.Stream stream, DateTime? internalDate)
    {
        if (!stream.CanSeek)
        {
            throw new InvalidOperationException("Stream must be seekable.");
        }

        // Calculate a hash of the complete message.
        stream.Seek(0, System.IO.SeekOrigin.Begin);
        // SHA-256 over the whole raw message, Base64-encoded and stored as ContentHash.
        string messageHash = Convert.ToBase64String(GetHasher().ComputeHash(stream));

        // Get the header info from the message.
        stream.Seek(0, System.IO.SeekOrigin.Begin);
        MessageHeaders header = MessageHeaders.FromStream(stream);
        // The three X-RalviRio headers are mandatory because they fill the record's archive date,
        // message date and sent flag.
        if (!header.XRalviRioArcDate.HasValue) {
            throw new InvalidOperationException(
                "Message must be retrieved with the X-RalviRio-ArcDate header.");
        }
        if (!header.XRalviRioDate.HasValue) {
            throw new InvalidOperationException(
                "Message must be retrieved with the X-RalviRio-Date header.");
        }
        if (!header.XRalviRioFlags.HasValue) {
            throw new InvalidOperationException(
                "Message must be retrieved with the X-RalviRio-Flags header.");
        }

        // Rewound again so that the attachment is taken from the start of the message.
        stream.Seek(0, System.IO.SeekOrigin.Begin);

        SignedArchiveEntry hint = new SignedArchiveEntry
        {
            ArchiveName = currentFolder.ArchiveName,
            ArchiveDate = header.XRalviRioArcDate.Value,
            MessageDate = header.XRalviRioDate.Value,
            Folder = currentFolder.FolderPath,
            Sent = FlagHelper.IsSet<MessageFlags>(header.XRalviRioFlags.Value, MessageFlags.Outgoing),
            ContentHash = messageHash,
        };

        // The archive name is looked up as a user name; when no user matches, PrimaryMailAddress
        // is left unset.
        UserInfo user = users.FindByUserName(currentFolder.ArchiveName);
        if (user != null)
        {
            hint.PrimaryMailAddress = user.GetPrimaryEmailAddress(false);
        }

        // The signature is computed after every other field is set, so the data it covers is in
        // its final state. It is then serialized into the body along with those fields.
        hint.Signature = profile.SignData(hint.GetSignedData());

        MailMessage message = new MailMessage
        {
            From = targetMailAddress,
            To = targetMailAddress,
            Subject = "RalviRio Import Message"
        };

        // Marks the envelope so that the receiving side can tell it apart from ordinary mail.
        message.Headers.Add(ralviRioSignedEnvelopeHeader, "true");

        Attachment messageAttachment = new Attachment(
            stream, "Embedded RalviRio Mail", "application/octet-stream");

        message.Attachments.Add(messageAttachment);

        message.BodyText = JsonConvert.SerializeObject(hint);

        // The envelope sender and recipient are both the target address, matching the From and To
        // headers.
        smtp.Send(message, targetMailAddress, targetMailAddress);
    }

    public int EnumMessages(IMessageCallback callback)
    {
        throw new NotSupportedException();
    }

    public MessageEntry NextMessage()
    {
        throw new NotSupportedException();
    }

    public void GetMessage(object key, Stream stream)
    {
        throw new NotSupportedException();
    }

    public void DeleteMessage(object key)
    {
        throw new NotSupportedException();
    }

    public void Purge()
    {
        throw new NotSupportedException();
    }

    public void SetMessageStoreHint(object key, string storeHint)
    {
        throw new NotSupportedException();
    }

    #region static set up

    /// <summary>
    /// Returns false for anything other than an SmtpException, leaving the caller to handle it;
    /// SMTP errors are turned into display text and never marked critical.
    /// </summary>
    public static bool AnalyzeException(Exception ex, ref string text, ref bool critical)
    {
        SmtpException smtpex = ex as SmtpException;
        if (smtpex == null)
        {
            return false;
        }

        // Protocol errors are wrapped in the generic server-error text; all other SMTP failures
        // show the exception message unchanged.
        if (smtpex.Status == SmtpExceptionStatus.ProtocolError)
        {
            text = MailboxesSR.GenericServerError("SMTP", smtpex.Message);
        }
        else
        {
            text = smtpex.Message;
        }

        critical = false;
        return true;
    }

    #endregion

    public void CancelAsync()
    {
    }

    /// <summary>
    /// Lazily creates the SHA-256 instance so that repeated CreateMessage calls share one hasher.
    /// </summary>
    private HashAlgorithm GetHasher()
    {
        if (hashAlgorithm == null)
        {
            hashAlgorithm = SHA256.Create();
        }
        return hashAlgorithm;
    }
}
