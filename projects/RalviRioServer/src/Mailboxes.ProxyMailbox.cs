/*
 * Presents a directory of report files as a single-folder mailbox that accepts no new messages.
 * Each '.mpr' report holds delivery data and is paired with a '.eml' file of the same name holding
 * the message. EnumMessages takes a snapshot of the report list and NextMessage walks it, parsing
 * the report and the message headers into a MessageEntry keyed by the report path. GetMessage
 * copies the paired '.eml' into the caller's stream, and DeleteMessage removes both files. When a
 * '.eml' is missing, the key gets a marker prefix so that later calls recognise that entry.
 */
using System;
using System.IO;

internal sealed class ProxyMailbox : IMailbox, IDisposable
{
    private string _path;
    private string[] _reports;
    private int _currentIndex;
    /// <summary>
    /// Prefixed directly onto a report path to form the key of an entry whose '.eml' file is
    /// absent.
    /// </summary>
    private string _missingemlMarker = "missingeml";

    public ProxyMailbox(string path)
    {
        if (path == null)
            throw new ArgumentNullException("path");

        _path = path;
    }

    #region IMailbox Properties

    public AccessMode SupportMask
    {
        get { return AccessMode.RandomAccess; }
    }

    #endregion

    #region IMailbox Methods

    public bool IsReady
    {
        get
        {
            return true;
        }
    }

    public FolderTree GetFolders()
    {
        FolderTree rootCollection = new FolderTree();
        // INBOX is the only folder, and its key is the string that SelectFolder checks.
        rootCollection.CreateFolder("INBOX").Key = "INBOX";
        return rootCollection;
    }

    public object CreateFolder(object parentKey, string name)
    {
        throw new NotSupportedException();
    }

    public void SelectFolder(object key)
    {
        if (key == null)
            throw new ArgumentNullException("key");

        if ((string)key != "INBOX")
            throw new Exception("ProxyMailbox does not support folders other than INBOX.");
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
    /// Takes a snapshot of the top-level '.mpr' files and resets the cursor to -1, so that the
    /// first NextMessage returns index 0. This must run before NextMessage. The callback is not
    /// used.
    /// </summary>
    public Int32 EnumMessages(IMessageCallback callback)
    {
        _reports = Directory.GetFiles(_path, "*.mpr", SearchOption.TopDirectoryOnly);
        _currentIndex = -1;
        return _reports.Length;
    }

    public MessageEntry NextMessage()
    {
        // Returns null once every report in the snapshot has been returned.
        _currentIndex++;
        if (_currentIndex >= _reports.Length)
        {
            return null;
        }

        string report = _reports[_currentIndex];
        string headerFile = Path.ChangeExtension(report, ".eml");

        // A missing '.eml' is logged and still yields an entry, so that the report can be seen and
        // deleted.
        bool headerFileExists = File.Exists(headerFile);
        if(!headerFileExists)
        {
            Logger.Warn("Missing eml for mpr report $.", report);
        }

        string repSmtpMailFrom;
        RecipientList repSmtpRcptTo = new RecipientList();
        string repPop3Recipient;
        DateTime? repDate;

        using (Stream repstream = FileSystem2.OpenRead(report))
            ParseReportStream(repstream, out repSmtpMailFrom, repSmtpRcptTo, out repPop3Recipient, out repDate);

        StringNormalizer.Normalize(ref repSmtpMailFrom);
        if (repSmtpMailFrom != null)
        {
            repSmtpMailFrom = repSmtpMailFrom.ToLowerInvariant();
        }

        // The loop runs backwards so that RemoveAt does not shift entries not yet visited.
        // Recipients that normalize to null are dropped; the rest are lower-cased.
        for (int i = repSmtpRcptTo.Count - 1; i >= 0; i--)
        {
            repSmtpRcptTo[i] = StringNormalizer.Normalize(repSmtpRcptTo[i]);
            if (repSmtpRcptTo[i] != null)
            {
                repSmtpRcptTo[i] = repSmtpRcptTo[i].ToLowerInvariant();
            }
            else
            {
                repSmtpRcptTo.RemoveAt(i);
            }
        }

        StringNormalizer.Normalize(ref repPop3Recipient);
        if (repPop3Recipient != null)
        {
            repPop3Recipient = repPop3Recipient.ToLowerInvariant();
        }

        MessageEntry key = new MessageEntry();
        key.Key = report;
        key.DisplayName = PathHelper.SafeGetFileName(report);
        key.DeliveryInfoAvailable = true;
        // Absent sender or POP3 values become empty arrays rather than null.
        key.DeliverySenderEmailAddresses = repSmtpMailFrom != null ? new string[] { repSmtpMailFrom } : new string[] { };
        key.DeliveryRecipientEmailAddresses = repSmtpRcptTo.ToArray();
        key.DeliveryRecipientPop3UserNames = repPop3Recipient != null ? new string[] { repPop3Recipient } : new string[] { };
        key.IsRead = false;
        key.IsSent = false;
        key.IsFlaggedOrFollowUpRequired = false;

        if (headerFileExists)
        {
            MessageHeaders header;
            using (Stream headerFileStream = FileSystem2.OpenRead(headerFile))
                header = MessageHeaders.FromStream(headerFileStream);

            EmailValidator msg = new EmailValidator();
            msg.HeaderString = header.ToString();

            // The date comes from the message headers if available, otherwise from the report's
            // Date line, otherwise from the current UTC time.
            key.DateUtc = msg.SupposedDate.GetValueOrDefault(repDate.GetValueOrDefault(DateTime.UtcNow));
            key.NormalizedMessageID = header.NormalizedMessageID;
            key.NormalizedHeaderHash = header.NormalizedHeaderHash;
        }
        else
        {
            // For example, "C:\in\a.mpr" becomes "missinglemC:\in\a.mpr"; GetMessage and
            // DeleteMessage strip this prefix again.
            key.Key = _missingemlMarker + report;
            key.DateUtc = DateTime.UtcNow;
            key.NormalizedMessageID = _missingemlMarker;
            key.NormalizedHeaderHash = "0123456789012345678901234567890123456789";
        }

        return key;
    }

    private static void ParseReportStream(Stream repstream, out string smtpMailFrom, RecipientList smtpRcptTo, out string pop3Recipient, out DateTime? date)
    {
        smtpMailFrom = null;
        pop3Recipient = null;
        date = null;
        // Reads "Name: value" lines with case-insensitive names. For the sender, POP3 recipient
        // and Date, the last matching line wins, while every SMTP-Rcpt-To line adds a recipient.
        using (StreamReader reader = new StreamReader(repstream, ArchiveDefaults.Encoding))
        {
            string line = reader.ReadLine();
            while (line != null)
            {
                if (line.StartsWith("SMTP-Mail-From:", StringComparison.OrdinalIgnoreCase))
                    smtpMailFrom = StringNormalizer.Normalize(line.Substring("SMTP-Mail-From:".Length));
                else if (line.StartsWith("SMTP-Rcpt-To:", StringComparison.OrdinalIgnoreCase))
                {
                    string rcptTo = StringNormalizer.Normalize(line.Substring("SMTP-Rcpt-To:".Length));
                    if (rcptTo != null)
                        smtpRcptTo.Add(rcptTo);
                }
                else if (line.StartsWith("POP3-Recipient:", StringComparison.OrdinalIgnoreCase))
                    pop3Recipient = StringNormalizer.Normalize(line.Substring("POP3-Recipient:".Length));
                else if (line.StartsWith("Date:", StringComparison.OrdinalIgnoreCase))
                    date = DateSerializer.Deserialize(line.Substring("Date:".Length).Trim());
                line = reader.ReadLine();
            }
        }
    }

    public void GetMessage(object key, Stream stream)
    {
        string repPath = (string)key;
        string msgPath = Path.ChangeExtension(repPath, ".eml");

        // Marker keys fail with the real path. For example, "missingemlC:\in\a.mpr" changes to
        // "missingemlC:\in\a.eml", and removing the marker's 10 characters leaves "C:\in\a.eml".
        if (repPath.StartsWith(_missingemlMarker))
        {
            throw new Exception(
                $"Missing eml file '{msgPath.Remove(0, _missingemlMarker.Length)}'");
        }

        if (!File.Exists(msgPath))
        {
            throw new Exception(
                $"Missing eml file '{msgPath}'.");
        }

        using (Stream msgstream = FileSystem2.OpenRead(msgPath))
            StreamUtil.CopyToEnd(msgstream, stream);
    }

    public void DeleteMessage(object key)
    {
        string repPath = (string)key;
        // The marker is stripped so that the report of an entry with a missing '.eml' can still be
        // deleted; each file is deleted only if it exists.
        if (repPath.StartsWith(_missingemlMarker))
            repPath = repPath.Remove(0, _missingemlMarker.Length);
        string msgPath = Path.ChangeExtension(repPath, ".eml");

        if (File.Exists(repPath))
            FileSystem2.DeleteFile(repPath);

        if (File.Exists(msgPath))
            FileSystem2.DeleteFile(msgPath);
    }

    public void Purge()
    {
        throw new NotSupportedException();
    }

    public void SetMessageStoreHint(object key, string storeHint)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Only the references are cleared, since files are opened and closed within each call.
    /// </summary>
    public void Dispose()
    {
        _path = null;
        _reports = null;
    }

    #endregion

    public void CancelAsync()
    {
    }
}
