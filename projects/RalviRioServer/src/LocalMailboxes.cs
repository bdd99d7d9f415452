/*
 * Implements the mailbox interface over local files. EmlMailbox treats a directory tree of message
 * files as folders, and ProfileMailbox reads and appends to the mbox files of a Thunderbird or
 * SeaMonkey profile. MozillaProfiles resolves profile names from profiles.ini, and LocalMessages
 * turns a parsed message into the list entry both mailboxes hand out. Callers select a folder,
 * call EnumMessages to fill a queue of entries, take them with NextMessage and fetch bodies with
 * GetMessage by each entry's key. In EmlMailbox the keys are file paths; in ProfileMailbox they
 * are positions in the last enumerated folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

// The mailboxes of the file-based connectors (the client's FileSystemMailbox, MozillaMailbox and ThunderbirdProfiles):
// a folder of message files, and the mbox folders of a Thunderbird or SeaMonkey profile.

/// <summary>
/// The message files (by extension) of a directory, with its subdirectories as folders when recurse.
/// </summary>
internal sealed class EmlMailbox : IMailbox
{
	/// <summary>
	/// Root directory; folder keys are full directory paths under it.
	/// </summary>
	private readonly string _path;
	private readonly bool _recurse;
	/// <summary>
	/// Extensions without the dot, compared case-insensitively against the ends of file names.
	/// </summary>
	private readonly string[] _extensions;
	private string _currentFolder;
	/// <summary>
	/// Filled by EnumMessages and drained by NextMessage; SelectFolder drops it.
	/// </summary>
	private Queue<MessageEntry> _messages;

	/// <summary>
	/// Throws DirectoryNotFoundException when the path is null or doesn't exist.
	/// </summary>
	public EmlMailbox(string path, bool recurse, string[] extensions, bool readXRalviRioHeaders, bool verifySignature)
	{
		if (path == null || !Directory.Exists(path))
		{
			throw new DirectoryNotFoundException(path);
		}
		_path = path;
		_recurse = recurse;
		_extensions = extensions;
	}

	public AccessMode SupportMask
	{
		get { return AccessMode.RandomAccess; }
	}

	public bool IsReady
	{
		get { return true; }
	}

	public FolderTree GetFolders()
	{
		FolderTree root = new FolderTree();
		AddFolder(root, _path);
		return root;
	}

	private void AddFolder(FolderTree parent, string directory)
	{
		// Trailing separators are trimmed first because Path.GetFileName of a path ending in one
		// returns an empty name.
		FolderTree folder = parent.CreateFolder(Path.GetFileName(directory.TrimEnd(Path.DirectorySeparatorChar)));
		folder.Key = directory;
		if (_recurse)
		{
			// Subdirectories are added recursively in case-insensitive name order, only when
			// recurse was set; otherwise the tree holds the root folder alone.
			foreach (string subdirectory in Directory.GetDirectories(directory).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
			{
				AddFolder(folder, subdirectory);
			}
		}
	}

	public object CreateFolder(object parentKey, string name)
	{
		// A null parent key creates the folder directly under the root, and the name passes
		// through CreateSafeFileName. The new directory's path is the key; CreateDirectory does
		// nothing for an existing directory, so a repeated name returns the same key.
		string directory = Path.Combine((string)parentKey ?? _path, FileNameHelper.CreateSafeFileName(name));
		Directory.CreateDirectory(directory);
		return directory;
	}

	public void SelectFolder(object key)
	{
		_currentFolder = (string)key ?? throw new ArgumentNullException(nameof(key));
		_messages = null;
	}

	public bool IsReadOnlyFolder
	{
		get { return false; }
	}

	public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		// Each message gets a new file with a GUID name and the .eml extension, so stored messages
		// never overwrite each other. The stream is rewound first, so it must be seekable.
		string file = Path.Combine(_currentFolder, Guid.NewGuid().ToString("N") + ".eml");
		stream.Seek(0, SeekOrigin.Begin);
		using (FileStream output = File.Create(file))
		{
			stream.CopyTo(output);
		}
		if (internalDate != null)
		{
			// The file's write time carries the internal date; EnumMessages uses it as the date of
			// a message without a Date header.
			File.SetLastWriteTimeUtc(file, internalDate.Value);
		}
	}

	public int EnumMessages(IMessageCallback callback)
	{
		_messages = new Queue<MessageEntry>();
		// Files are read in case-insensitive name order, and only those ending in a listed
		// extension are loaded. The parsed message isn't kept, since GetMessage rereads the file.
		foreach (string file in Directory.GetFiles(_currentFolder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
		{
			if (_extensions.Any(e => file.EndsWith("." + e, StringComparison.OrdinalIgnoreCase)))
			{
				if (file.EndsWith(".msg", StringComparison.OrdinalIgnoreCase))
				{
					OutlookInstall.RequireOutlook2000OrHigher(); // an Outlook message file is converted through Outlook's MAPI
				}
				using (FileStream stream = File.OpenRead(file))
				{
					_messages.Enqueue(LocalMessages.ReadEntry(MimeMessage.Load(stream), file, File.GetLastWriteTimeUtc(file)));
				}
			}
		}
		return _messages.Count;
	}

	public MessageEntry NextMessage()
	{
		// Returns null when the queue is empty or EnumMessages hasn't run since the last
		// SelectFolder.
		return _messages != null && _messages.Count != 0 ? _messages.Dequeue() : null;
	}

	/// <summary>
	/// Copies the file's raw bytes to the stream; the key is the path from the entry.
	/// </summary>
	public void GetMessage(object key, Stream stream)
	{
		using (FileStream file = File.OpenRead((string)key))
		{
			file.CopyTo(stream);
		}
	}

	public void DeleteMessage(object key)
	{
		File.Delete((string)key);
	}

	public void Purge()
	{
	}

	public void SetMessageStoreHint(object key, string storeHint)
	{
	}

	public void CancelAsync()
	{
	}

	public void Dispose()
	{
	}
}

/// <summary>
/// The mail folders (mbox files) of a Thunderbird or SeaMonkey profile, given by its name or its directory; exported
/// messages go to its local folders.
/// </summary>
internal sealed class ProfileMailbox : IMailbox
{
	/// <summary>
	/// Found from the profile name through profiles.ini, or taken as given when it contains a path
	/// separator.
	/// </summary>
	private readonly string _profileDirectory;
	private string _currentFolder;
	/// <summary>
	/// The messages parsed by the last EnumMessages, in file order; a key from that call is an
	/// index into this list.
	/// </summary>
	private List<MimeMessage> _folderMessages;
	private Queue<MessageEntry> _messages;

	public ProfileMailbox(ClientKind kind, string profile)
	{
		if (profile == null)
		{
			throw new ArgumentNullException(nameof(profile));
		}
		// A value with a slash or backslash is used as the directory itself, without checking that
		// it exists. A plain name is looked up in profiles.ini, and a missing profiles.ini or name
		// throws ApplicationException.
		if (profile.IndexOfAny(new[] { '\\', '/' }) != -1)
		{
			_profileDirectory = profile;
		}
		else
		{
			Dictionary<string, string> profiles = kind == ClientKind.SeaMonkey ? MozillaProfiles.GetSeaMonkeyProfiles() : MozillaProfiles.GetThunderbirdProfiles();
			if (profiles == null || !profiles.TryGetValue(profile, out _profileDirectory))
			{
				throw new ApplicationException("The profile " + profile + " can't be found.");
			}
		}
	}

	public AccessMode SupportMask
	{
		get { return AccessMode.None; }
	}

	public bool IsReady
	{
		get { return true; }
	}

	/// <summary>
	/// The mbox files under Mail and ImapMail (each beside its .msf index); a folder's subfolders are in its ".sbd"
	/// directory.
	/// </summary>
	public FolderTree GetFolders()
	{
		FolderTree root = new FolderTree();
		// Each directory under Mail and ImapMail is one account and becomes a top-level folder
		// holding its mbox folders.
		foreach (string store in new[] { "Mail", "ImapMail" })
		{
			string directory = Path.Combine(_profileDirectory, store);
			if (Directory.Exists(directory))
			{
				foreach (string account in Directory.GetDirectories(directory))
				{
					AddFolders(root.CreateFolder(Path.GetFileName(account)), account);
				}
			}
		}
		return root;
	}

	private static void AddFolders(FolderTree parent, string directory)
	{
		foreach (string index in Directory.GetFiles(directory, "*.msf"))
		{
			// Drops ".msf" to get the mbox path, so "Inbox.msf" gives "Inbox"; an index whose mbox
			// file is absent is skipped.
			string mbox = index.Substring(0, index.Length - 4);
			if (File.Exists(mbox))
			{
				FolderTree folder = parent.CreateFolder(Path.GetFileName(mbox));
				folder.Key = mbox;
				folder.IsInboxFolder = string.Equals(folder.Name, "Inbox", StringComparison.OrdinalIgnoreCase);
				if (Directory.Exists(mbox + ".sbd"))
				{
					AddFolders(folder, mbox + ".sbd");
				}
			}
		}
	}

	public object CreateFolder(object parentKey, string name)
	{
		// A subfolder goes in the parent mbox's ".sbd" directory; with no parent it goes under
		// Mail/Local Folders. Both the empty mbox and its empty .msf are created because
		// AddFolders finds folders through their .msf files. An existing mbox is left as is, and
		// its path is returned.
		string directory = parentKey != null ? (string)parentKey + ".sbd" : Path.Combine(_profileDirectory, "Mail", "Local Folders");
		Directory.CreateDirectory(directory);
		string mbox = Path.Combine(directory, FileNameHelper.CreateSafeFileName(name));
		if (!File.Exists(mbox))
		{
			File.WriteAllBytes(mbox, new byte[0]);
			File.WriteAllBytes(mbox + ".msf", new byte[0]);
		}
		return mbox;
	}

	public void SelectFolder(object key)
	{
		_currentFolder = (string)key ?? throw new ArgumentNullException(nameof(key));
		_folderMessages = null;
		_messages = null;
	}

	public bool IsReadOnlyFolder
	{
		get { return true; }
	}

	/// <summary>
	/// Appends the message to the mbox file, its "From " lines quoted.
	/// </summary>
	public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		stream.Seek(0, SeekOrigin.Begin);
		string message = new StreamReader(stream, Encodings.Encoding).ReadToEnd();
		// The separator line is "From - " followed by the internal date, or the current UTC time,
		// in a fixed invariant format.
		StringBuilder entry = new StringBuilder("From - " + (internalDate ?? DateTime.UtcNow).ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) + "\r\n");
		// Line ends are normalized to CRLF, and each line starting with "From " is written as
		// ">From " so it can't be taken for a separator. A message ending in CRLF splits into a
		// final empty line, so "A\r\nB\r\n" is written as "A\r\nB\r\n\r\n", leaving a blank line
		// before the next entry.
		foreach (string line in message.Replace("\r\n", "\n").Split('\n'))
		{
			entry.Append(line.StartsWith("From ", StringComparison.Ordinal) ? ">" + line : line).Append("\r\n");
		}
		File.AppendAllText(_currentFolder, entry.ToString(), Encodings.Encoding);
	}

	public int EnumMessages(IMessageCallback callback)
	{
		_folderMessages = new List<MimeMessage>();
		_messages = new Queue<MessageEntry>();
		using (FileStream stream = File.OpenRead(_currentFolder))
		{
			// The parser splits the file at its mbox separator lines. Each message gets its
			// position as its key, and the current time as its date when it has no Date header.
			MimeKit.MimeParser parser = new MimeKit.MimeParser(stream, MimeFormat.Mbox);
			while (!parser.IsEndOfStream)
			{
				MimeMessage message = parser.ParseMessage();
				_messages.Enqueue(LocalMessages.ReadEntry(message, _folderMessages.Count, DateTime.UtcNow));
				_folderMessages.Add(message);
			}
		}
		return _messages.Count;
	}

	public MessageEntry NextMessage()
	{
		return _messages != null && _messages.Count != 0 ? _messages.Dequeue() : null;
	}

	public void GetMessage(object key, Stream stream)
	{
		// Needs EnumMessages to have run on the current folder, since the key indexes the list
		// that call filled.
		_folderMessages[(int)key].WriteTo(stream);
	}

	public void DeleteMessage(object key)
	{
		// Messages can't be removed from an mbox file here; the call always throws.
		throw new NotSupportedException();
	}

	public void Purge()
	{
	}

	public void SetMessageStoreHint(object key, string storeHint)
	{
	}

	public void CancelAsync()
	{
	}

	public void Dispose()
	{
	}
}

/// <summary>
/// The Thunderbird and SeaMonkey profiles of the current user (name → directory) as profiles.ini lists them; null
/// when there is no profiles.ini.
/// </summary>
internal static class MozillaProfiles
{
	public static Dictionary<string, string> GetThunderbirdProfiles()
	{
		return ReadProfiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Thunderbird"));
	}

	public static Dictionary<string, string> GetSeaMonkeyProfiles()
	{
		return ReadProfiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "SeaMonkey"));
	}

	/// <summary>
	/// Returns null when profiles.ini is absent. Profiles whose directory doesn't exist are left
	/// out, and a later section with the same name replaces an earlier one.
	/// </summary>
	private static Dictionary<string, string> ReadProfiles(string dataDirectory)
	{
		string ini = Path.Combine(dataDirectory, "profiles.ini");
		if (!File.Exists(ini))
		{
			return null;
		}
		Dictionary<string, string> profiles = new Dictionary<string, string>();
		string name = null, path = null, isRelative = null;
		// A "[" appended to the lines closes the last section, which has no following header. For
		// a section with Name=default, IsRelative=1 and Path=Profiles/x.default, the directory is
		// Profiles\x.default under the data directory; with any other IsRelative, the path is used
		// as written.
		foreach (string line in File.ReadAllLines(ini, Encoding.UTF8).Concat(new[] { "[" }))
		{
			if (line.StartsWith("[", StringComparison.Ordinal))
			{
				if (name != null && path != null)
				{
					string directory = isRelative == "1" ? Path.Combine(dataDirectory, path.Replace('/', Path.DirectorySeparatorChar)) : path;
					if (Directory.Exists(directory))
					{
						profiles[name] = directory;
					}
				}
				// Every section header resets the collected values, so a section without both a
				// name and a path, such as a General section, adds nothing.
				name = path = isRelative = null;
			}
			else if (line.StartsWith("name=", StringComparison.OrdinalIgnoreCase))
				name = line.Substring("name=".Length).Trim();
			else if (line.StartsWith("isrelative=", StringComparison.OrdinalIgnoreCase))
				isRelative = line.Substring("isrelative=".Length).Trim();
			else if (line.StartsWith("path=", StringComparison.OrdinalIgnoreCase))
				path = line.Substring("path=".Length).Trim();
		}
		return profiles;
	}
}

/// <summary>
/// Builds the MessageEntry both mailboxes enqueue; the key is whatever the caller passes.
/// </summary>
internal static class LocalMessages
{
	/// <summary>
	/// A message as a mailbox lists it: its subject, date, Message-ID and the hash of its header; read unless a
	/// Mozilla status header says otherwise.
	/// </summary>
	public static MessageEntry ReadEntry(MimeMessage message, object key, DateTime dateWhenUndated)
	{
		byte[] header;
		using (MemoryStream stream = new MemoryStream())
		{
			message.Headers.WriteTo(stream);
			header = stream.ToArray();
		}
		// X-Mozilla-Status is read as hex flags, and bit 1 marks the message read: "0001" is read
		// and "0000" unread. An unparsable value counts as unread, and a missing header as read.
		string status = message.Headers["X-Mozilla-Status"];
		// A message without a Date header takes dateWhenUndated, which is the file's write time
		// for EmlMailbox and the enumeration time for ProfileMailbox.
		return new MessageEntry
		{
			Key = key,
			DisplayName = message.Subject,
			DateUtc = message.Headers.Contains(HeaderId.Date) ? message.Date.UtcDateTime : dateWhenUndated,
			NormalizedMessageID = HashHelper.NormalizeMessageID(message.Headers["Message-ID"]),
			NormalizedHeaderHash = StreamHelper.ComputeHash(header),
			IsRead = status == null || (int.TryParse(status, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int flags) && (flags & 1) != 0),
		};
	}
}
