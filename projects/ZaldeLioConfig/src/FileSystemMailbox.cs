/*
 * Presents a directory tree, or a single file, as a read-only mailbox whose messages are files on
 * disk, with optional checks of detached signatures against a public key. GetFolders builds a
 * folder tree keyed by full paths. SelectFolder stores one of those keys, EnumMessages snapshots
 * the matching files into a list, and NextMessage walks that list with a shared index. NextMessage
 * returns MailInfo objects whose Key is the file's full path, and GetMessage, DeleteMessage and
 * CheckSignature take that path back. Files that IsOutlookMsg accepts are read through a MAPI
 * message reader and converted on output; other files are treated as raw header-and-body text.
 */
using RalviRio.Connectors.Mailboxes;
using RalviRio.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

//----------------------------------------------------------------------------

internal sealed class FileSystemMailbox : MailboxBase, IDisposable, ISignatureCheckable
{
	/// <summary>
	/// Either a directory or a single file; the constructor, GetFolders and EnumMessages branch on
	/// which of the two exists at call time.
	/// </summary>
	private string path;
	private bool recurse;
	private string[] extensions;
	private bool _readXRalviRioHeaders;
	/// <summary>
	/// Set only when the constructor was asked to check signatures and found publickey.pem;
	/// CheckSignature, GetPublicKeyHash and GetSignatureCheckIsActive all depend on whether this is
	/// null.
	/// </summary>
	private PublicKeySigner mailSigner = null;

	private string currentFolder;
	/// <summary>
	/// Built by EnumMessages and read by NextMessage; SelectFolder resets it to null and the index
	/// to -1, so NextMessage returns null until EnumMessages runs again for the new folder.
	/// </summary>
	private List<FileInfo> currentMessages=null;
	private int currentIndex = -1;

	public FileSystemMailbox(string path, bool recurse, string[] extensionsLowerCaseNoDot, bool readXRalviRioHeaders, bool checkSignature = false)
	{
		this.path = path ?? throw new ArgumentNullException("path");
		this.extensions = extensionsLowerCaseNoDot ?? throw new ArgumentNullException("extensionsLowerCaseNoDot");
		this.recurse = recurse;
		this._readXRalviRioHeaders = readXRalviRioHeaders;
		// With checkSignature set, a missing publickey.pem under path fails construction with
		// InvalidOperationException instead of running without checks.
		if (checkSignature)
		{
			string filename = Path.Combine(path, "publickey.pem");
			if(File.Exists(filename))
			{
				mailSigner = new PublicKeySigner();
				mailSigner.LoadPublicKeyFile(filename);
				Logger.Info("Loaded public key for import with hash $ from $", mailSigner.GetPublicKeyHash(), filename);
			}
			else
				throw new InvalidOperationException(SR.FileSystemPublicKeyFileMissing(filename));
		}
	}
	public void Dispose()
	{
		mailSigner?.Dispose();
	}
	override public SupportMask SupportMask
	{
		get { return SupportMask.RandomAccess; }
	}
	override public bool IsReady
	{
		get { return true; }
	}
	override public GenericFolder GetFolders()
	{
		GenericFolder root = new GenericFolder();
		// Root stays empty when path names neither a directory nor a file; for a directory, root
		// gets one child for that directory itself.
		if (Directory.Exists(path))
		{
			DirectoryInfo dirInfo = new DirectoryInfo(path);
			InternalGetFolders(dirInfo, root);
		}
		else if (File.Exists(path))
		{
			GenericFolder rp1 = new GenericFolder(SafeOperation.SafeGetFileName(path), (object)path, root);
			root.Folders.Add(rp1);
		}
		root.Sort(true);
		return root;
	}

	private void InternalGetFolders(DirectoryInfo dirInfo, GenericFolder genericFolder)
	{
		if (dirInfo == null)
			throw new ArgumentNullException("dirInfo");
		GenericFolder child = new GenericFolder(dirInfo.Name, (object)dirInfo.FullName, genericFolder);
		// Without recurse each folder stays a leaf, so only the top directory appears.
		if (recurse)
		{
			try
			{
				foreach (DirectoryInfo dirInfo1 in dirInfo.GetDirectories())
					this.InternalGetFolders(dirInfo1, child);
			}
			catch (UnauthorizedAccessException uaex)
			{
				ErrorLog.Current.Warning(SR.FileSystemFolderAccessException(uaex.Message), false);
				Logger.Warn(SR.FileSystemFolderAccessException(uaex.Message));
				// Returning before the Add drops this folder, together with any subfolders already
				// attached to child, when its subdirectories cannot be listed.
				return;
			}
		}
		genericFolder.Folders.Add(child);
	}

	override public object CreateFolder(object parentKey, string name)
	{
		throw new NotSupportedException();
	}

	override public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		throw new NotSupportedException();
	}

	override public void SelectFolder(object key)
	{
		if (key == null)
			throw new ArgumentNullException("key");
		// The key is the full path stored by GetFolders; a non-string key fails this cast.
		currentFolder = (string)key;
		currentMessages = null;
		currentIndex = -1;
	}
	override public bool IsReadOnlyFolder
	{
		get { throw new InvalidOperationException(); }
	}
	override public int EnumMessages(EnumMessagesCallbackFunction callback)
	{
		// Only files directly inside currentFolder are listed; subdirectories appear as separate
		// folders from GetFolders. In directory mode, calling this before SelectFolder leaves
		// currentFolder null, Directory.Exists returns false and ArgumentException is thrown. In
		// single-file mode the file is taken whatever its extension, and if path has vanished the
		// list is empty.
		currentMessages = new List<FileInfo>();
		bool withoutExtensionWhitelist;
		FileInfo[] files;

		if (Directory.Exists(path))
		{
			if (!Directory.Exists(currentFolder))
				throw new ArgumentException("currentFolder");
			files = new DirectoryInfo(currentFolder).GetFiles();
			withoutExtensionWhitelist = false;
		}
		else if(File.Exists(path))
		{
			files = new FileInfo[] { new FileInfo(path) };
			withoutExtensionWhitelist = true;
		}
		else
		{
			files = new FileInfo[0];
			withoutExtensionWhitelist = true;
		}
		foreach (FileInfo fileInfo in files)
		{
			// Example: "Mail.EML" has Extension ".EML", which becomes "eml" and matches when
			// extensions holds "eml"; the whitelist must therefore be lower case without dots.
			string lowerCaseExt = fileInfo.Extension.Trim('.').ToLowerInvariant();
			if (withoutExtensionWhitelist || Array.IndexOf<string>(extensions, lowerCaseExt) != -1)
				currentMessages.Add(fileInfo);
		}
		currentIndex = -1;
		return currentMessages.Count;
	}

	override public MailInfo NextMessage()
	{
		// Returns null when EnumMessages has not run since the last SelectFolder.
		if (currentMessages == null)
			return null;

		while (true)
		{
			// Each pass moves past one file; files failing with an access or IO error are logged
			// below and skipped, so the loop ends only on a returned MailInfo or at the end of the
			// list.
			++currentIndex;
			if (currentIndex >= currentMessages.Count)
				return null;
			FileInfo fileInfo = currentMessages[currentIndex];
			try
			{
				using (Stream stream = SafeOperation.OpenRead(fileInfo.FullName))
				{
					if (IsOutlookMsg(stream))
					{
						MailInfo mi1 = new MailInfo();
						// The message ID is HashUtility.ComputeHash over the open stream,
						// lower-cased, plus a fixed domain suffix.
						string hash = HashUtility.ComputeHash(stream);
						mi1.NormalizedMessageID = hash.ToLowerInvariant() + "@olkmsg-sha1.archive.example";
						mi1.NormalizedHeaderHash = "0000000000000000000000000000000000000000";
						mi1.IsRead = true;
						try
						{
							// Closes this method's handle on the file before NeutralMessage opens
							// it again by path; the second dispose at the end of the using block
							// is harmless for a stream.
							stream.Dispose();
							Extended46.Net.Mapi.NeutralMessage message = new Extended46.Net.Mapi.NeutralMessage(fileInfo.FullName);
							mi1.DisplayName = message.Subject ?? fileInfo.Name;
							// Date falls back from delivery time to last modification time to the
							// file's last-write time.
							mi1.DateUtc = message.MessageDeliveryTimeUtc ?? message.LastModificationTimeUtc ?? fileInfo.LastWriteTimeUtc;
							if (message.ClientSubmitTimeUtc.HasValue)
							{
								// Only messages with a client submit time get a header hash
								// derived from that time and are marked HeaderHashMapi.
								mi1.NormalizedHeaderHash = NormalizedMailContent.Create(mi1.NormalizedHeaderHash, message.ClientSubmitTimeUtc.Value);
								mi1.HeaderHashMapi = true;
							}
						}
						catch (Exception msgreaderEx)
						{
							RalviRio.Utilities.Logger.Exception("FileSystemMailbox.NextMessage:MSG", msgreaderEx);
							// If the MAPI reader fails, the hash-based ID is kept and the name and
							// date come from the file itself.
							mi1.DisplayName = fileInfo.Name;
							mi1.DateUtc = fileInfo.LastWriteTimeUtc;
						}
						mi1.Key = fileInfo.FullName;
						return mi1;
					}
					MailInfo mi2 = new MailInfo();
					// IsOutlookMsg consumed two bytes, so the header parser must start again from
					// position 0.
					stream.Seek(0L, SeekOrigin.Begin);
					MailHeader mailHeader = MailHeader.FromStream(stream);
					mi2.NormalizedMessageID = mailHeader.NormalizedMessageID;
					mi2.NormalizedHeaderHash = mailHeader.NormalizedHeaderHash;
					mi2.MustNotDelete = false;
					mi2.DisplayName = mailHeader.FastDispSubject;
					mi2.IsRead = true;
					mi2.IsSent = false;
					// When the tolerant parser finds no received date, the file's last-write time
					// is used.
					mi2.DateUtc = CalcReceivedDate(mailHeader) ?? fileInfo.LastWriteTimeUtc;
					mi2.ArcDateUtc = null;
					mi2.Key = fileInfo.FullName;
					// The archive date is taken whether or not readXRalviRioHeaders is set.
					DateTime? xRalviRioArcDate = mailHeader.XRalviRioArcDate;
					if (xRalviRioArcDate.HasValue)
					{
						mi2.ArcDateUtc = new DateTime?(xRalviRioArcDate.Value);
					}
					// These headers override the values parsed from the standard headers; the
					// Require calls check the supplied ID and hash, and any exception they raise
					// that is not an access or IO error propagates out of NextMessage.
					if (_readXRalviRioHeaders)
					{
						string xRalviRioMessageId = mailHeader.XRalviRioMessageID;
						if (xRalviRioMessageId != null)
						{
							mi2.NormalizedMessageID = MailIDNormalizer.NormalizeMessageID(xRalviRioMessageId);
							MailIDNormalizer.RequireMessageIDNormalized(mi2.NormalizedMessageID);
						}
						xRalviRioMessageId = mailHeader.XRalviRioHeaderHash;
						if (xRalviRioMessageId != null)
						{
							mi2.NormalizedHeaderHash = xRalviRioMessageId;
							MailIDNormalizer.RequireHeaderHashNormalized(mi2.NormalizedHeaderHash);
						}
						DateTime? xRalviRioDate = mailHeader.XRalviRioDate;
						if (xRalviRioDate.HasValue)
						{
							mi2.DateUtc = xRalviRioDate.Value;
						}
						xRalviRioMessageId = mailHeader.XRalviRioFolder;
						if (xRalviRioMessageId != null)
						{
							mi2.OverrideFolder = xRalviRioMessageId;
						}
						MailInfoFlags? nullable = mailHeader.XRalviRioFlags;
						if (nullable.HasValue)
						{
							// Only the Outgoing and HeaderHashMapi bits are read from the flags.
							mi2.IsSent = BitFlags.IsSet(nullable.GetValueOrDefault(), MailInfoFlags.Outgoing);
							mi2.HeaderHashMapi = BitFlags.IsSet(nullable.GetValueOrDefault(), MailInfoFlags.HeaderHashMapi);
						}
					}
					return mi2;
				}
			}
			catch (Exception ex)
			{
				// Access and IO errors are logged and the file is skipped; any other exception
				// ends the enumeration by propagating.
				if (ex is UnauthorizedAccessException || ex is IOException)
				{
					ErrorLog.Current.Error(SR.FileSystemFileAccessException(ex.Message), false);
					Logger.Error(SR.FileSystemFileAccessException(ex.Message));
				}
				else
					throw;
			}
		}
	}
	public void CheckSignature(MailInfo mailInfo)
	{
		Logger.Info("Checking signature of message: $ UTC '$', UID 1: $, UID 2: $", mailInfo.DateUtc, mailInfo.DisplayName, mailInfo.NormalizedMessageID, mailInfo.NormalizedHeaderHash);
		// Without a loaded key this only logs, so every message passes.
		if (mailSigner != null)
		{
			if (mailInfo.Key is string filename)
			{
				try
				{
					// The signature is expected at the file path plus ".sig". A false result, or a
					// FileNotFoundException for that exact .sig path, becomes
					// SignatureValidationException; a missing message file propagates unchanged.
					if (!mailSigner.Verify(filename, filename + ".sig"))
						throw new SignatureValidationException(filename);
				}
				catch (FileNotFoundException ex) when (ex.FileName == filename + ".sig")
				{
					throw new SignatureValidationException(filename);
				}
			}
		}
	}
	public string GetPublicKeyHash()
	{
		return mailSigner?.GetPublicKeyHash();
	}
	public bool GetSignatureCheckIsActive()
	{
		return (mailSigner != null);
	}

	private DateTime? CalcReceivedDate(MailHeader header)
	{
		if (header == null)
			throw new ArgumentNullException("header");

		TolerantReceivedDateParser parser = new TolerantReceivedDateParser();
		// The whole header text goes to the parser; SupposedDate is null when no usable date is
		// found.
		parser.HeaderString = header.ToString();
		return parser.SupposedDate;
	}
	private static bool IsOutlookMsg(Stream stream)
	{
		if (stream == null)
			throw new ArgumentNullException("stream");
		stream.Seek(0L, SeekOrigin.Begin);
		// Reads the first two bytes from position 0 and leaves the stream just after them, so
		// callers must seek back before reading further.
		if ((stream.ReadByte() == 208) && (stream.ReadByte() == 207))
			return true;
		return false;
	}
	override public void GetMessage(object key, Stream stream)
	{
		if (key == null)
			throw new ArgumentNullException("key");
		if (stream == null)
			throw new ArgumentNullException("stream");

		using (Stream inputStream = SafeOperation.OpenRead((string)key))
		{
			// Outlook-style files are converted and the converted stream is copied from its start;
			// other files are copied byte for byte from position 0.
			if (IsOutlookMsg(inputStream))
			{
				inputStream.Seek(0L, SeekOrigin.Begin);
				using (Stream eml = ExtendedConvert.FromOutlookMsg(inputStream))
				{
					eml.Seek(0L, SeekOrigin.Begin);
					StreamOperation.CopyToEnd(eml, stream);
				}
			}
			else
			{
				inputStream.Seek(0L, SeekOrigin.Begin);
				StreamOperation.CopyToEnd(inputStream, stream);
			}
		}
	}
	override public void DeleteMessage(object key)
	{
		if (key == null)
			throw new ArgumentNullException("key");
		// Deletes the file itself from disk; key is the full path set by NextMessage.
		File.Delete((string)key);
	}
	override public void Purge()
	{
		throw new NotSupportedException();
	}
	override public void SetMessageStoreHint(object key, string storeHint)
	{
		throw new NotSupportedException();
	}
	public override void CancelAsync()
	{
	}
}

//----------------------------------------------------------------------------
