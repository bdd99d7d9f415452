/*
 * Presents a directory of report files as a single-folder message store. Each top-level .mpr file
 * is one message, and the .eml file with the same base name holds its content. EnumMessages lists
 * the reports and resets the cursor that NextMessage advances, so it must be called first.
 * NextMessage parses the report for envelope addresses and date, then reads headers from the .eml.
 * A report without its .eml gets a key prefixed with a marker, which GetMessage turns into an
 * error and DeleteMessage strips before removing files.
 */
using System;
using System.IO;

internal sealed class ProxyMailbox : IMessageStore, IDisposable
{
	private string _path;
	private string[] _reports;
	private int _currentIndex;
	private string _missingemlMarker = "missingeml";

	public ProxyMailbox(string path)
	{
		if (path == null)
			throw new ArgumentNullException("path");

		_path = path;
	}

	public StoreCapabilities SupportMask
	{
		get { return StoreCapabilities.RandomAccess; }
	}

	public bool IsReady
	{
		get { return true; }
	}

	public FolderNode GetFolders()
	{
		FolderNode root = new FolderNode();
		FolderNode inbox = root.CreateFolder("INBOX");
		inbox.Key = "INBOX";
		return root;
	}

	public object CreateFolder(object parentKey, string name)
	{
		throw new NotSupportedException();
	}

	public void SelectFolder(object key)
	{
		if (key == null)
			throw new ArgumentNullException("key");

		// The key is cast to string, so a non-string key throws InvalidCastException. Only INBOX,
		// the one folder GetFolders returns, is accepted.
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

	public int EnumMessages(MessageEnumProgressCallback callback)
	{
		_reports = Directory.GetFiles(_path, "*.mpr", SearchOption.TopDirectoryOnly);
		// Set to -1 so the first NextMessage call moves to index 0.
		_currentIndex = -1;

		return _reports.Length;
	}

	public MailboxMessageInfo NextMessage()
	{
		_currentIndex++;

		// Returns null once every report has been handed out, for example on the third call with
		// two reports.
		if (_currentIndex >= _reports.Length)
			return null;

		string report = _reports[_currentIndex];
		string eml = Path.ChangeExtension(report, ".eml");
		bool isEmlFilePresent = File.Exists(eml);
		if (!isEmlFilePresent)
			Logger.Warn("Missing eml for mpr report $.", report);

		string smtpMailFrom;
		AddressList smtpRcptTo = new AddressList();
		string pop3Recipient;
		DateTime? date;
		using (var s = FileOpener.OpenRead(report))
			ParseReportStream(s, out smtpMailFrom, smtpRcptTo, out pop3Recipient, out date);

		// Normalize and lower all the addresses.
		TextNormalizer.Normalize(ref smtpMailFrom);
		if (smtpMailFrom != null) smtpMailFrom = smtpMailFrom.ToLowerInvariant();
		// Walks backwards so RemoveAt does not shift entries not yet visited. Recipients that
		// normalize to null are dropped.
		for (int i = smtpRcptTo.Count - 1; i >= 0; i--)
		{
			smtpRcptTo[i] = TextNormalizer.Normalize(smtpRcptTo[i]);
			if (smtpRcptTo[i] != null)
				smtpRcptTo[i] = smtpRcptTo[i].ToLowerInvariant();
			else
				smtpRcptTo.RemoveAt(i);
		}
		TextNormalizer.Normalize(ref pop3Recipient);
		if (pop3Recipient != null) pop3Recipient = pop3Recipient.ToLowerInvariant();

		MailboxMessageInfo mi = new MailboxMessageInfo();
		mi.Key = report;
		mi.DisplayName = PathHelper.SafeGetFileName(report);
		mi.DeliveryInfoAvailable = true;
		mi.DeliverySenderEmailAddresses = smtpMailFrom != null ? new string[1] { smtpMailFrom } : new string[0];
		mi.DeliveryRecipientEmailAddresses = smtpRcptTo.ToArray();
		mi.DeliveryRecipientPop3UserNames = pop3Recipient != null ? new string[1] { pop3Recipient } : new string[0];
		mi.IsRead = false;
		mi.IsSent = false;
		mi.IsFlaggedOrFollowUpRequired = false;

		if (isEmlFilePresent)
		{
			MessageHeader hs;
			using (var s = FileOpener.OpenRead(eml))
				hs = MessageHeader.ParseFromStream(s);
			EmailValidator props = new EmailValidator();
			props.HeaderString = hs.ToString();
			// The date falls back from the header date, to the report's Date line, to the current
			// UTC time.
			mi.DateUtc = props.SupposedDate.GetValueOrDefault(date.GetValueOrDefault(DateTime.UtcNow));
			mi.NormalizedMessageID = hs.NormalizedMessageID;
			mi.NormalizedHeaderHash = hs.NormalizedHeaderHash;
		}
		else
		{
			mi.Key = _missingemlMarker + report;
			mi.DateUtc = DateTime.UtcNow;
			mi.NormalizedMessageID = _missingemlMarker;
			mi.NormalizedHeaderHash = "0123456789012345678901234567890123456789";
		}

		return mi;
	}

	/// <summary>
	/// Reads the report line by line, matching prefixes case-insensitively. Later Mail-From,
	/// POP3-Recipient and Date lines overwrite earlier ones, while each Rcpt-To line is appended.
	/// </summary>
	private static void ParseReportStream(Stream repstream, out string smtpMailFrom, AddressList smtpRcptTo, out string pop3Recipient, out DateTime? date)
	{
		smtpMailFrom = null;
		pop3Recipient = null;
		date = null;
		using (StreamReader sr = new StreamReader(repstream, ArchiveNames.Encoding))
		{
			string line = sr.ReadLine();
			while (line != null)
			{
				if (line.StartsWith("SMTP-Mail-From:", StringComparison.OrdinalIgnoreCase))
				{
					smtpMailFrom = TextNormalizer.Normalize(line.Substring("SMTP-Mail-From:".Length));
				}
				else if (line.StartsWith("SMTP-Rcpt-To:", StringComparison.OrdinalIgnoreCase))
				{
					string recipient = TextNormalizer.Normalize(line.Substring("SMTP-Rcpt-To:".Length));
					if (recipient != null)
						smtpRcptTo.Add(recipient);
				}
				else if (line.StartsWith("POP3-Recipient:", StringComparison.OrdinalIgnoreCase))
				{
					pop3Recipient = TextNormalizer.Normalize(line.Substring("POP3-Recipient:".Length));
				}
				else if (line.StartsWith("Date:", StringComparison.OrdinalIgnoreCase))
				{
					date = DateSerializer.Deserialize(line.Substring("Date:".Length).Trim());
				}

				line = sr.ReadLine();
			}
		}
	}

	public void GetMessage(object key, Stream stream)
	{
		string report = (string)key;
		string eml = Path.ChangeExtension(report, ".eml");
		// Removing the marker's length from the derived path recovers the real file name, so
		// 'missingemlD:\in\a.mpr' becomes 'D:\in\a.eml'.
		if (report.StartsWith(_missingemlMarker))
			throw new Exception(string.Format("Missing eml file '{0}'", eml.Remove(0, _missingemlMarker.Length)));

		if (!File.Exists(eml))
			throw new Exception(string.Format("Missing eml file '{0}'.", eml));

		using (var s = FileOpener.OpenRead(eml))
			StreamCopier.CopyToEnd(s, stream);
	}

	public void DeleteMessage(object key)
	{
		string report = (string)key;
		// The marker is removed so that both the report and any .eml can be found and deleted.
		// Each file's existence is checked first, so a file already gone is skipped.
		if (report.StartsWith(_missingemlMarker))
			report = report.Remove(0, _missingemlMarker.Length);
		string eml = Path.ChangeExtension(report, ".eml");
		if (File.Exists(report))
			FileOpener.DeleteFile(report);
		if (File.Exists(eml))
			FileOpener.DeleteFile(eml);
	}

	public void Purge()
	{
		throw new NotSupportedException();
	}

	public void SetMessageStoreHint(object key, string storeHint)
	{
		throw new NotSupportedException();
	}

	public void Dispose()
	{
		_path = null;
		_reports = null;
	}

	public void CancelAsync()
	{ }

}
