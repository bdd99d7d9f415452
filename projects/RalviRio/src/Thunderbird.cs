/*
 * Finds mail profiles for two Mozilla-family clients and walks each profile's account directories
 * to list mailbox files. Profile names are read from profiles.ini, with an older directory layout
 * as a fallback. Account directories and display names come from server entries in prefs.js.
 * ScanDirectory then recurses through ".sbd" subfolders to build FolderMapping entries. MboxReader
 * reads one of those files as a sequence of ReadHeader then ProcessMessage or SkipMessage calls.
 * LengthLimitedStream keeps the reader from reading past the length the file had when it was
 * opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

static class ThunderbirdProfiles
{
	/// <summary>
	/// Returns a map from profile name to existing profile directory, an empty map if no listed
	/// directory exists, or null when profiles.ini is missing.
	/// </summary>
	public static Dictionary<string, string> GetThunderbirdProfiles()
	{
		Logger.Info("Determining Thunderbird profiles directory");

		string thunderbirdDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Thunderbird");
		if (!File.Exists(Path.Combine(thunderbirdDataDir, "profiles.ini")))
		{
			Logger.Error("Unable to determine Thunderbird profiles directory.");
			return null;
		}
		Logger.Info("Thunderbird profiles directory is $", thunderbirdDataDir);

		Logger.Info("Reading profiles.ini");

		Dictionary<string, string> profiles = new Dictionary<string, string>();

		using (StreamReader reader = new StreamReader(Path.Combine(thunderbirdDataDir, "profiles.ini"), Encoding.UTF8))
		{
			string name = null;
			string path = null;
			string isRelative = null;
			// Each "[" section header or end of file commits the name and path gathered so far, so
			// the final section is still recorded when ReadLine returns null.
			while (true)
			{
				string line = reader.ReadLine();

				if (line == null || line.StartsWith("[", StringComparison.Ordinal))
				{
					if (name != null && path != null)
					{
						// With IsRelative=1 the path is relative to the data directory and uses
						// forward slashes, so "Profiles/x.default" becomes
						// "<AppData>\Thunderbird\Profiles\x.default".
						if (isRelative == "1")
							path = Path.Combine(thunderbirdDataDir, path.Replace('/', '\\'));

						if (Directory.Exists(path))
						{
							Logger.Info("Found profile $. Directory: $", name, path);

							// Indexer assignment means a later section with the same name replaces
							// an earlier one instead of throwing.
							profiles[name] = path;
						}
						else
							Logger.Error("Found profile $, but the directory $ can't be found.", name, path);
					}

					if (line == null)
						break;

					if (line.StartsWith("[", StringComparison.Ordinal))
					{
						name = null;
						path = null;
						isRelative = null;
					}
				}

				// Keys are matched case-insensitively; a section header line matches none of them
				// and falls through harmlessly.
				if (line.StartsWith("name=", StringComparison.OrdinalIgnoreCase))
					name = line.Substring("name=".Length).Trim();
				else if (line.StartsWith("isrelative=", StringComparison.OrdinalIgnoreCase))
					isRelative = line.Substring("isrelative=".Length).Trim();
				else if (line.StartsWith("path=", StringComparison.OrdinalIgnoreCase))
					path = line.Substring("path=".Length).Trim();

			}
		}

		return profiles;
	}

	/// <summary>
	/// Input without any slash is treated as a profile name and looked up; input with a slash must
	/// be a rooted directory holding prefs.js, either directly or under Data\profile. A relative
	/// path or an unknown name yields null.
	/// </summary>
	public static string ResolveThunderbirdProfileDirectory(string profileOrDirectory)
	{
		if (profileOrDirectory == null)
			return null;

		if (profileOrDirectory.IndexOfAny(new char[] { '\\', '/' }) == -1)
		{
			Dictionary<string, string> profiles = GetThunderbirdProfiles();

			if (profiles != null && profiles.ContainsKey(profileOrDirectory))
				return profiles[profileOrDirectory];
			else
				return null;
		}
		else
		{
			if (!Path.IsPathRooted(profileOrDirectory))
				return null;

			if (File.Exists(Path.Combine(profileOrDirectory, "prefs.js")))
				return profileOrDirectory;

			string dataDir = Path.Combine(profileOrDirectory, "Data\\profile");
			if (File.Exists(Path.Combine(dataDir, "prefs.js")))
				return dataDir;

			return null;
		}
	}



	/// <summary>
	/// Same profiles.ini parsing as for Thunderbird, but falls back to the older layout when the
	/// ini file is missing or lists no usable profile.
	/// </summary>
	public static Dictionary<string, string> GetSeaMonkeyProfiles()
	{
		Logger.Info("Determining SeaMonkey profiles directory");

		string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\SeaMonkey");
		if (!File.Exists(Path.Combine(dataDir, "profiles.ini")))
		{
			Logger.Error("Unable to determine SeaMonkey profiles directory. Trying old version.");
			return GetSeaMonkeyProfiles_OldSeaMonkeyVersions();
		}
		Logger.Info("SeaMonkey profiles directory is $", dataDir);

		Logger.Info("Reading profiles.ini");

		Dictionary<string, string> profiles = new Dictionary<string, string>();

		using (StreamReader reader = new StreamReader(Path.Combine(dataDir, "profiles.ini"), Encoding.UTF8))
		{
			string name = null;
			string path = null;
			string isRelative = null;
			while (true)
			{
				string line = reader.ReadLine();

				if (line == null || line.StartsWith("[", StringComparison.Ordinal))
				{
					if (name != null && path != null)
					{
						if (isRelative == "1")
							path = Path.Combine(dataDir, path.Replace('/', '\\'));

						if (Directory.Exists(path))
						{
							Logger.Info("Found profile $. Directory: $", name, path);

							profiles[name] = path;
						}
						else
							Logger.Error("Found profile $, but the directory $ can't be found.", name, path);
					}

					if (line == null)
						break;

					if (line.StartsWith("[", StringComparison.Ordinal))
					{
						name = null;
						path = null;
						isRelative = null;
					}
				}

				if (line.StartsWith("name=", StringComparison.OrdinalIgnoreCase))
					name = line.Substring("name=".Length).Trim();
				else if (line.StartsWith("isrelative=", StringComparison.OrdinalIgnoreCase))
					isRelative = line.Substring("isrelative=".Length).Trim();
				else if (line.StartsWith("path=", StringComparison.OrdinalIgnoreCase))
					path = line.Substring("path=".Length).Trim();

			}
		}

		if (profiles.Count == 0) // empty? try alternative location
		{
			Dictionary<string, string> alt = GetSeaMonkeyProfiles_OldSeaMonkeyVersions();
			// The fallback result is used only if it found something, so an empty ini result is
			// otherwise returned as an empty map rather than null.
			if (alt != null && alt.Count > 0)
				return alt;
		}

		return profiles;
	}

	/// <summary>
	/// Returns null when the old Profiles directory is absent. Each subdirectory counts as a
	/// profile only if it holds exactly one "*.slt" directory; subdirectories with zero or several
	/// are skipped.
	/// </summary>
	static Dictionary<string, string> GetSeaMonkeyProfiles_OldSeaMonkeyVersions()
	{
		string seaMonkeyDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\Profiles");
		if (!Directory.Exists(seaMonkeyDataDir))
			return null;

		Dictionary<string, string> profiles = new Dictionary<string, string>();

		DirectoryInfo dirInfo = new DirectoryInfo(seaMonkeyDataDir);
		foreach (DirectoryInfo di in dirInfo.GetDirectories())
		{
			DirectoryInfo[] profileDirs = di.GetDirectories("*.slt");
			if (profileDirs.Length == 1)
				profiles[di.Name] = profileDirs[0].FullName;
		}

		return profiles;
	}

	/// <summary>
	/// Like the Thunderbird resolver but without the Data\profile fallback.
	/// </summary>
	public static string ResolveSeaMonkeyProfileDirectory(string profileOrDirectory)
	{
		if (profileOrDirectory == null)
			return null;

		if (profileOrDirectory.IndexOfAny(new char[] { '\\', '/' }) == -1)
		{
			Dictionary<string, string> profiles = GetSeaMonkeyProfiles();

			if (profiles != null && profiles.ContainsKey(profileOrDirectory))
				return profiles[profileOrDirectory];
			else
				return null;
		}
		else
		{
			if (!Path.IsPathRooted(profileOrDirectory))
				return null;
			if (File.Exists(Path.Combine(profileOrDirectory, "prefs.js")))
				return profileOrDirectory;

			return null;
		}
	}

	/// <summary>
	/// Matches one user_pref line per server property. Group 1 is the server number (1 to 3
	/// digits), group 2 the property, and group 4 the quoted value. For example,
	/// user_pref("mail.server.server2.hostname", "Local Folders"); gives 2, hostname, Local
	/// Folders. Multiline makes ^ and $ apply per line.
	/// </summary>
	static Regex regexPrefsJS = new Regex(@"^\s*user_pref\s*\(\s*""mail\.server\.server(\d{1,3})\.(directory(-rel)?|name|hostname|type)""\s*,\s*""(.+)""\s*\)\s*;\s*$",
		RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);




	/// <summary>
	/// Returns null if prefs.js is missing. Otherwise returns folders from every account whose
	/// directory resolves and exists. The out parameter receives the directory of the account whose
	/// hostname is "Local Folders"; if several match, the last one wins.
	/// </summary>
	public static List<FolderMapping> GetMozillaProfileFolders(string mozappName, string profileDirectory, out string localFoldersRootDirectory)
	{
		localFoldersRootDirectory = null;

		Logger.Info("Reading mail folders in profile directory $", profileDirectory);

		string prefsPath = Path.Combine(profileDirectory, "prefs.js");
		if (!File.Exists(prefsPath))
		{
			Logger.Error("prefs.js can't be found. Full path: $", prefsPath);
			return null;
		}

		List<ServerEntry> accounts = ParsePrefsJS(prefsPath);
		List<string> parsedHostnames = new List<string>();
		List<FolderMapping> folders = new List<FolderMapping>();
		foreach (ServerEntry account in accounts)
		{

			string mailboxType = account.Type;

			// The display name falls back from Name to Hostname to "Folders". It becomes the first
			// segment of every LogicalPath for this account.
			string hostname = account.Name;
			if (hostname == null)
				hostname = account.Hostname;
			if (hostname == null)
				hostname = "Folders";

			// Names are compared lowercased, so two accounts named "Mail" and "mail" become "Mail"
			// and "mail (2)", and a third becomes "mail (3)". A name is reserved even if the
			// account is skipped later.
			if (parsedHostnames.Contains(hostname.ToLowerInvariant()))
			{
				int id = 1;
				string candidate;
				do
				{
					id++;
					candidate = hostname + " (" + id + ")";
				}
				while (parsedHostnames.Contains(candidate.ToLowerInvariant()));
				hostname = candidate;
			}
			parsedHostnames.Add(hostname.ToLowerInvariant());


			string accountDirectory = account.Directory;
			// The absolute directory is preferred. Otherwise directory-rel must start with
			// "[ProfD]", so "[ProfD]Mail/Local Folders" resolves to "<profile>\Mail\Local
			// Folders". Accounts with neither are skipped silently.
			if (accountDirectory == null || !Directory.Exists(accountDirectory))
			{
				accountDirectory = account.DirectoryRel;
				if (accountDirectory == null || !accountDirectory.StartsWith("[ProfD]", StringComparison.OrdinalIgnoreCase))
					continue;

				accountDirectory = accountDirectory.Substring("[ProfD]".Length);
				accountDirectory = accountDirectory.Replace('/', '\\');
				accountDirectory = Path.Combine(profileDirectory, accountDirectory);
			}
			Logger.Info("Found Thunderbird account $. Its root directory is $", hostname, accountDirectory);

			if (!Directory.Exists(accountDirectory))
			{
				Logger.Error("The directory $ can't be found.", accountDirectory);
				continue;
			}



			if (account.Hostname == "Local Folders")
				localFoldersRootDirectory = accountDirectory;

			ScanDirectory(mozappName, folders, accountDirectory, hostname + "/", mailboxType);
		}

		return folders;
	}

	/// <summary>
	/// Groups the matched properties by server number, in order of first appearance. If a property
	/// is repeated for the same server, the last value wins. int.Parse cannot fail because the
	/// regex allows only 1 to 3 digits.
	/// </summary>
	static List<ServerEntry> ParsePrefsJS(string path)
	{
		Logger.Info("Reading prefs.js. Full path: $", path);

		string text = File.ReadAllText(path, Encoding.UTF8);

		List<ServerEntry> accounts = new List<ServerEntry>();
		MatchCollection m = regexPrefsJS.Matches(text);
		foreach (Match match in m)
		{
			int id = int.Parse(match.Groups[1].Value.Trim());
			string property = match.Groups[2].Value.Trim();
			string value = JSUnescape(match.Groups[4].Value.Trim());

			Logger.Info("prefs.js: ID: $, Property: $, Value: $", id, property, value);

			ServerEntry account = accounts.Find((m2) => m2.ID == id);
			if (account == null)
			{
				account = new ServerEntry();
				account.ID = id;
				accounts.Add(account);
			}

			// Group 2 can only be one of the five alternatives in the regex, so every match
			// reaches one of these cases.
			switch (property.ToLowerInvariant())
			{
				case "name":
					account.Name = value;
					break;
				case "hostname":
					account.Hostname = value;
					break;
				case "directory":
					account.Directory = value;
					break;
				case "directory-rel":
					account.DirectoryRel = value;
					break;
				case "type":
					account.Type = value;
					break;
			}
		}
		return accounts;
	}

	/// <summary>
	/// One server's settings from prefs.js; any property absent from the file stays null.
	/// </summary>
	class ServerEntry
	{
		internal int ID;
		internal string Name;
		internal string Hostname;
		internal string Directory;
		internal string DirectoryRel;
		internal string Type;
	}

	/// <summary>
	/// Drops each backslash and keeps the following character literally, so a prefs value written
	/// as C:\\Mail becomes C:\Mail. A lone trailing backslash is kept as is.
	/// </summary>
	static string JSUnescape(string str)
	{
		if (str == null)
			return null;

		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < str.Length; i++)
		{
			if (str[i] == '\\' && i < str.Length - 1)
			{
				sb.Append(str[i + 1]);
				i++;
			}
			else
				sb.Append(str[i]);
		}
		return sb.ToString();
	}

	/// <summary>
	/// Adds one FolderMapping per mailbox file in the directory, then recurses into "X.sbd"
	/// subfolders. The folderPrefix grows with each level, for example "Host/" then "Host/Inbox/".
	/// </summary>
	static void ScanDirectory(string mozappName, List<FolderMapping> folders, string directory, string folderPrefix, string mailboxType)
	{
		Logger.Info("Scanning directory '$'", directory);


		AddressList folderFiles = new AddressList();

		DirectoryInfo dirInfo = new DirectoryInfo(directory);
		foreach (FileInfo file in dirInfo.GetFiles())
			folderFiles.Add(file.Name);

		for (int i = 0; i < folderFiles.Count; i++)
		{
			string fileName = folderFiles[i];

			// An .msf index file whose mailbox also exists is skipped, because the mailbox is
			// listed on its own. An .msf without a mailbox still yields a folder, but with no
			// PhysicalPath.
			if (fileName.EndsWith(".msf", StringComparison.OrdinalIgnoreCase))
			{
				fileName = fileName.Substring(0, fileName.Length - 4);
				if (File.Exists(Path.Combine(directory, fileName)))
					continue;
			}

			string fileNameLower = fileName.ToLowerInvariant();

			// Drafts, Junk, Templates and Trash are still listed but flagged IsAutoExcluded; the
			// comparison ignores case.
			bool isExcluded = false;
			if (fileNameLower == "drafts")
				isExcluded = true;
			else if (fileNameLower == "junk")
				isExcluded = true;
			else if (fileNameLower == "templates")
				isExcluded = true;
			else if (fileNameLower == "trash")
				isExcluded = true;

			if (
				fileNameLower == "junklog.html" ||
				fileNameLower == "filterlog.html" ||
				fileNameLower == "rules.dat" ||
				fileNameLower == "msgfilterrules.dat" ||
				fileNameLower.EndsWith(".rc", StringComparison.Ordinal) ||
				fileNameLower == "hostinfo.dat" ||
				fileNameLower.EndsWith(".dat", StringComparison.Ordinal)

				)
				continue; // non-folder Thunderbird files

			string filePath = Path.Combine(directory, fileName);


			bool exists = File.Exists(filePath);
			// Empty or missing files are accepted. A non-empty file must start with the mbox
			// separator "From ".
			if (exists && new FileInfo(filePath).Length != 0 &&
				!IsValidMboxFile(filePath))
				continue; // file exists, but isn't an mbox format

			Logger.Info("Found Thunderbird folder '$$' located in '$'", folderPrefix, fileName, directory);

			var folder = new FolderMapping();
			folder.LogicalPath = folderPrefix + fileName;
			if (exists)
				folder.PhysicalPath = filePath;
			folder.IsAutoExcluded = isExcluded;
			folder.MailboxType = mailboxType;
			folders.Add(folder);
		}

		dirInfo = new DirectoryInfo(directory);
		foreach (DirectoryInfo di in dirInfo.GetDirectories())
		{
			// A subdirectory counts only if it ends in ".sbd" and a sibling file with the same
			// base name exists, so "Inbox.sbd" needs "Inbox".
			if (!di.Name.EndsWith(".sbd", StringComparison.OrdinalIgnoreCase) || !File.Exists(di.FullName.Substring(0, di.FullName.Length - 4)))
				continue; // non-folder Thunderbird subdirectory

			string subdirFolderPrefix = folderPrefix + di.Name.Substring(0, di.Name.Length - 4) + "/";
			ScanDirectory(mozappName, folders, di.FullName, subdirFolderPrefix, mailboxType);
		}
	}

	/// <summary>
	/// Returns false for files shorter than five characters, as well as for files that do not start
	/// with "From ".
	/// </summary>
	static bool IsValidMboxFile(string path)
	{
		using (StreamReader reader = CreateStreamReader(path, Encoding.Default))
		{
			char[] fromPrefix = new char[5];
			if (reader.Read(fromPrefix, 0, 5) != 5)
				return false;
			if (fromPrefix[0] != 'F' || fromPrefix[1] != 'r' || fromPrefix[2] != 'o' || fromPrefix[3] != 'm' || fromPrefix[4] != ' ')
				return false;

			return true;
		}
	}

	/// <summary>
	/// Retries opening on IOException once a second for about ten seconds, then rethrows the last
	/// error. Other exception types propagate at once.
	/// </summary>
	static StreamReader CreateStreamReader(string path, Encoding encoding)
	{
		Exception lastError = null;
		DateTime deadline = DateTime.UtcNow.AddSeconds(10);

		while (DateTime.UtcNow < deadline)
		{
			try
			{
				return new StreamReader(path, encoding);
			}
			catch (IOException ex)
			{
				lastError = ex;
				System.Threading.Thread.Sleep(1000);
			}
		}

		ExceptionHelper.PreserveStackTraceBeforeRethrow(lastError);
		throw lastError;
	}
}

/// <summary>
/// Use it by calling ReadHeader, then ProcessMessage or SkipMessage, once per message, until
/// ReadHeader returns false. Skipping the body step would make the next ReadHeader parse body
/// lines.
/// </summary>
sealed class MboxReader : IDisposable
{
	public const int MSG_FLAG_READ = 0x0001; // msgHdr flags
	public const int MSG_FLAG_EXPUNGED = 0x0008; // msgHdr flags
	public const int MSG_FLAG_PARTIAL = 0x0400; // msgHdr flags

	string path;
	/// <summary>
	/// Starts at -1 so the first successful ReadHeader gives message index 0.
	/// </summary>
	int currentID = -1;
	public System.IO.FileStream stream;
	StreamReader reader;

	long length;
	string headerString;

	/// <summary>
	/// Set when ProcessMessage has already consumed the next message's "From " line, so ReadHeader
	/// must not read another separator.
	/// </summary>
	bool mboxFromPrefetched;

	int mozillaStatus;
	long mozillaStatus2;

	/// <summary>
	/// The length is captured once at open time. The reading stream allows shared writing, and
	/// anything appended afterwards lies beyond the limit and is not read.
	/// </summary>
	public MboxReader(string path)
	{
		this.path = path;

		// obtain real, current length
		using (FileStream posStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		{
			length = posStream.Length;
		}

		stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

		// text stream used to read headers and message content, limited to the length determined above
		reader = new StreamReader(new LengthLimitedStream(stream, length), ArchiveNames.Encoding);
	}

	#region IDisposable Members
	public void Dispose()
	{
		if (reader != null)
		{
			reader.Close();
			reader = null;
		}
		if (stream != null)
		{
			stream.Close();
			stream = null;
		}

		GC.SuppressFinalize(this);
	}
	#endregion

	public string HeaderString { get { return headerString; } }

	bool LineIsMboxFrom(string line) { return line.StartsWith("From ", StringComparison.Ordinal); }
	/// <summary>
	/// Removes one level of "&gt;" quoting from a "From " line. "&gt;From x" becomes "From x" and
	/// "&gt;&gt;From x" becomes "&gt;From x". A line like "&gt;a From" is returned unchanged
	/// because a non-"&gt;" character appears before "From ".
	/// </summary>
	string MboxFromUnquote(string line)
	{
		if (line == string.Empty || line[0] != '>')
			return line;
		int idx = line.IndexOf("From ", StringComparison.Ordinal);
		if (idx == -1)
			return line;
		for (int i = 1; i < idx; i++)
		{
			if (line[i] != '>')
				return line;
		}
		return line.Substring(1);
	}

	public int MozillaStatus { get { return mozillaStatus; } }

	public long MozillaStatus2 { get { return mozillaStatus2; } }

	/// <summary>
	/// Returns false at end of file, when the next line is not a "From " separator, or when the
	/// file ends before the blank line that closes the header. The separator line itself and both
	/// status headers are left out of HeaderString.
	/// </summary>
	public bool ReadHeader()
	{
		string line;

		if (!mboxFromPrefetched)
		{
			line = reader.ReadLine();
			if (line == null)
				return false;
			if (!LineIsMboxFrom(line))
				return false;
		}
		else
			mboxFromPrefetched = false;

		mozillaStatus = 0;
		mozillaStatus2 = 0;
		StringBuilder header = new StringBuilder();
		while (true)
		{
			line = reader.ReadLine();
			if (line == null)
				return false;
			if (line.Length == 0)
			{
				headerString = header.ToString();
				currentID++;

				return true;
			}

			if (line.StartsWith("X-Mozilla-Status:", StringComparison.Ordinal))
			{
				line = line.Trim();
				// Only the last four characters are parsed as hex, so "X-Mozilla-Status: 0001"
				// gives 1. If parsing fails, the value is reset to 0.
				int.TryParse(line.Substring(line.Length - 4, 4), System.Globalization.NumberStyles.HexNumber, null, out mozillaStatus);
			}
			else if (line.StartsWith("X-Mozilla-Status2:", StringComparison.Ordinal))
			{
				line = line.Trim();
				// Same approach with the last eight hex characters. Status2 is a long so that all
				// eight digits fit without a sign problem.
				long.TryParse(line.Substring(line.Length - 8, 8), System.Globalization.NumberStyles.HexNumber, null, out mozillaStatus2);
			}
			else
				header.AppendLine(MboxFromUnquote(line));
		}
	}


	public void SkipMessage()
	{
		ProcessMessage((StreamWriter)null);
	}
	/// <summary>
	/// The writer is flushed but not disposed, which leaves the caller's stream open.
	/// </summary>
	public void ProcessMessage(System.IO.Stream mimeStream)
	{
		StreamWriter writer = new StreamWriter(mimeStream, ArchiveNames.Encoding);
		ProcessMessage(writer);
		writer.Flush();
	}

	/// <summary>
	/// Combines the file path with the message's index, for example "&lt;path&gt;$0" for the first
	/// message.
	/// </summary>
	public string CurrentUID
	{
		get
		{
			return path + "$" + currentID;
		}
	}

	/// <summary>
	/// headerString already ends with a line break, so WriteLine adds the blank line that separates
	/// header from body. Lines are copied until end of file or the next "From " line. A null writer
	/// only advances the reader.
	/// </summary>
	public void ProcessMessage(StreamWriter writer)
	{
		if (writer != null)
			writer.WriteLine(headerString);
		while (true)
		{
			string line = reader.ReadLine();
			if (line == null)
				break;

			if (LineIsMboxFrom(line))
			{
				mboxFromPrefetched = true;
				break;
			}
			if (writer != null)
				writer.WriteLine(MboxFromUnquote(line));
		}
	}
};

/// <summary>
/// Read-only, forward-only view that reports virtualLength as its length and returns 0 bytes once
/// the inner position reaches it.
/// </summary>
sealed class LengthLimitedStream : Stream
{
	// inner stream - Close() only flushes it, it is not closed here
	Stream innerStream;
	long virtualLength; // length of file on the outside

	/// <summary>
	/// Initializes a new instance of the <see cref="T:LengthLimitedStream"/> class.
	/// </summary>
	/// <param name="innerStream">the stream to read from</param>
	/// <param name="virtualLength">the length beyond which no data is read from the inner stream</param>
	/// <exception cref="ArgumentNullException"></exception>
	public LengthLimitedStream(Stream innerStream, long virtualLength)
	{
		if (innerStream == null)
			throw new ArgumentNullException(nameof(innerStream));

		this.innerStream = innerStream;

		this.virtualLength = virtualLength;
	}

	#region Stream Overrides
	public override bool CanRead
	{
		get { return true; }
	}

	public override bool CanSeek
	{
		get { return false; }
	}

	public override bool CanWrite
	{
		get { return false; }
	}

	public override void Close()
	{
		innerStream.Flush();
	}

	public override void Flush()
	{
		innerStream.Flush();
	}

	public override long Length
	{
		get { return virtualLength; }
	}

	public override long Position
	{
		get { return innerStream.Position; }
		// Positions past the limit are clamped to virtualLength.
		set { innerStream.Position = Math.Min(value, virtualLength); }
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		// Reads are capped at the bytes left before the limit. With a limit of 100, position 90
		// and count 4096, at most 10 bytes are requested.
		long remaining = virtualLength - innerStream.Position;
		if (remaining > count)
			remaining = count;
		if (remaining <= 0)
			return 0;

		return innerStream.Read(buffer, offset, (int)remaining);
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new InvalidOperationException();
	}

	public override void SetLength(long value)
	{
		throw new InvalidOperationException();
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		throw new InvalidOperationException();
	}
	#endregion
};

sealed class MozillaScanException : Exception
{
	public MozillaScanException()
	{
	}
};

sealed class InvalidIndexException : Exception
{
	uint _idx;

	/// <summary>
	/// The index is kept so that Message can report which value was rejected.
	/// </summary>
	public InvalidIndexException(uint idx)
	{
		_idx = idx;
	}

	public override string Message
	{
		get
		{
			return String.Format("Index {0} is not allowed to use for this class.", _idx);
		}
	}
};
