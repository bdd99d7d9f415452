/*
 * Exposes a directory tree or a single file of stored messages as a message store for import.
 * GetFolders builds the folder tree with full paths as keys. SelectFolder picks one, EnumMessages
 * collects its matching files, and NextMessage walks them to produce identity and date data for
 * each. GetMessage later streams a file's content by its path key. Files whose first two bytes
 * match a fixed signature are handled as Outlook MSG files and converted to MIME on read, while
 * other files are parsed as MIME. When signature checking is on, the constructor loads
 * publickey.pem and CheckSignature verifies each file against a sibling .sig file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

internal sealed class FileSystemMailbox : IMessageStore, IDisposable, ISignatureVerifier
{
	public FileSystemMailbox(string path, bool recurse, string[] extensionsLowerCaseNoDot, bool readXRalviRioHeaders, bool checkSignature = false)
	{
		// The path may name a directory or a single file. Extensions must already be lowercase
		// without dots, as GetEffectiveFileExtensions produces them.
		this.path = path ?? throw new ArgumentNullException("path");
		this.extensions = extensionsLowerCaseNoDot ?? throw new ArgumentNullException("extensionsLowerCaseNoDot");
		this.recurse = recurse;
		this._readXRalviRioHeaders = readXRalviRioHeaders;

		// With signature checking requested, publickey.pem must sit inside path, or construction
		// fails with InvalidOperationException. GetSignatureCheckIsActive and CheckSignature
		// depend on the signer loaded here.
		if (checkSignature)
		{
			string nonWhitelistedKeyPath = Path.Combine(path, "publickey.pem");
			if (File.Exists(nonWhitelistedKeyPath))
			{
				mailSigner = new MailSigner();
				mailSigner.LoadPublicKeyFile(nonWhitelistedKeyPath);
				Logger.Info("Loaded public key for import with hash $ from $", mailSigner.GetPublicKeyHash(), nonWhitelistedKeyPath);
			}
			else
			{
				throw new InvalidOperationException(RalviRio.Connectors.Mailboxes.SR.FileSystemPublicKeyFileMissing(nonWhitelistedKeyPath));
			}
		}
	}

	public void Dispose()
	{
		mailSigner?.Dispose();
	}

	public StoreCapabilities SupportMask
	{
		get
		{
			return StoreCapabilities.RandomAccess;
		}
	}

	public bool IsReady
	{
		get
		{
			return true;
		}
	}

	public FolderNode GetFolders()
	{
		FolderNode rootFolder = new FolderNode();
		// A directory yields a node per directory, keyed by full path. A single file yields one
		// child node keyed by the file path. A missing path yields an empty root.
		if (Directory.Exists(path))
		{
			DirectoryInfo dirInfo = new DirectoryInfo(path);
			InternalGetFolders(dirInfo, rootFolder);
		}
		else if (File.Exists(path))
		{
			FolderNode folder = new FolderNode(PathHelper.SafeGetFileName(path), path, rootFolder);
			rootFolder.Folders.Add(folder);
		}
		rootFolder.Sort(true);
		return rootFolder;
	}

	private void InternalGetFolders(DirectoryInfo dirInfo, FolderNode genericFolder)
	{
		if (dirInfo == null)
		{
			throw new ArgumentNullException("dirInfo");
		}

		// The node is attached to its parent only after all its subdirectories were read. A
		// directory whose subdirectories cannot be listed is therefore left out of the tree, with
		// everything below it, while its siblings still appear.
		FolderNode dirGenericFolder = new FolderNode(dirInfo.Name, dirInfo.FullName, genericFolder);

		if (this.recurse)
		{
			try
			{
				foreach (DirectoryInfo subDirInfo in dirInfo.GetDirectories())
				{
					InternalGetFolders(subDirInfo, dirGenericFolder);
				}
			}
			catch (UnauthorizedAccessException unauthorizedAccessException)
			{
				// An access error is reported as a warning to the user and in the log instead of
				// failing the whole listing.
				UserMessageList.Current.Warning(RalviRio.Connectors.Mailboxes.SR.FileSystemFolderAccessException(unauthorizedAccessException.Message), false);
				Logger.Warn(RalviRio.Connectors.Mailboxes.SR.FileSystemFolderAccessException(unauthorizedAccessException.Message));
				return;
			}
		}

		genericFolder.Folders.Add(dirGenericFolder);
	}

	public object CreateFolder(object parentKey, string name)
	{
		throw new NotImplementedException();
	}

	public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		throw new NotImplementedException();
	}

	public void SelectFolder(object key)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}

		// Selecting a folder discards any previous enumeration, and NextMessage returns null until
		// EnumMessages has run.
		currentFolder = (string)key;
		currentMessages = null;
		currentIndex = -1;
	}

	public bool IsReadOnlyFolder
	{
		get
		{
			throw new InvalidOperationException();
		}
	}

	public int EnumMessages(MessageEnumProgressCallback callback)
	{
		currentMessages = new List<FileInfo>();

		// patch for single file import
		FileInfo[] fileInfos;
		bool bNoExt = false;

		// In directory mode, only the files directly inside the selected folder are listed, since
		// subdirectories are separate nodes of the tree.
		if (Directory.Exists(this.path))
		{
			if (!Directory.Exists(currentFolder))
			{
				throw new ArgumentException("currentFolder");
			}

			DirectoryInfo dirInfo = new DirectoryInfo(currentFolder);
			fileInfos = dirInfo.GetFiles();
		}
		else if (File.Exists(this.path))
		{
			fileInfos = new FileInfo[1] { new FileInfo(this.path) };
			// A single-file source takes that file whatever its extension, and a missing path
			// gives no messages.
			bNoExt = true;
		} else
		{
			fileInfos = new FileInfo[0];
			bNoExt = true;
		}

		foreach (FileInfo currentFileInfo in fileInfos)
		{
			// Extensions are compared without the dot and lowercased, so "Mail.EML" matches "eml".
			string fileExtensionString = currentFileInfo.Extension.Trim(new char[] { '.' }).ToLowerInvariant();
			if (bNoExt || Array.IndexOf<string>(extensions, fileExtensionString) != -1)
			{
				currentMessages.Add(currentFileInfo);
			}
		}
		// The index starts before the first entry because NextMessage increments before reading.
		currentIndex = -1;
		return currentMessages.Count;
	}

	public MailboxMessageInfo NextMessage()
	{
		if (currentMessages == null)
		{
			return null;
		}

		while (true)
		{
			// Each pass advances one file. Files that fail with access or I/O errors are skipped
			// and the next one is tried, so null means the list is exhausted.
			currentIndex++;
			if (currentIndex >= currentMessages.Count)
			{
				return null;
			}

			FileInfo currentFileInfo = currentMessages[currentIndex];
			try
			{
				using (Stream stream = FileOpener.OpenRead(currentFileInfo.FullName))
				{
					if (IsOutlookMsg(stream))
					{
						MailboxMessageInfo outMailInfo = new MailboxMessageInfo();
						// An MSG file's message ID comes from a hash of its content joined to a
						// fixed domain suffix, so an unchanged file gets the same ID on every run.
						var outlookMsgHash = StreamCopier.ComputeHash(stream);
						outMailInfo.NormalizedMessageID = outlookMsgHash.ToLowerInvariant() + "@olkmsg-sha1.archiver.example";

						outMailInfo.NormalizedHeaderHash = "0000000000000000000000000000000000000000";

						outMailInfo.IsRead = true;
						try
						{
							// The stream is closed before OutlookMsgReader opens the same file by
							// path. The enclosing using disposes it again, which a stream allows.
							stream.Dispose();
							var outlookMsgParser = new OutlookMsgReader(currentFileInfo.FullName);
							outMailInfo.DisplayName = outlookMsgParser.Subject ?? currentFileInfo.Name;
							// The date falls back from delivery time to last modification time to
							// the file's write time.
							outMailInfo.DateUtc = outlookMsgParser.MessageDeliveryTimeUtc ?? outlookMsgParser.LastModificationTimeUtc ?? currentFileInfo.LastWriteTimeUtc;
							if (outlookMsgParser.ClientSubmitTimeUtc != null)
							{
								// When a client submit time is present,
								// ClientSubmitTimeHelper.Create derives the header hash from it
								// and HeaderHashMapi is set.
								outMailInfo.NormalizedHeaderHash = ClientSubmitTimeHelper.Create(outMailInfo.NormalizedHeaderHash, outlookMsgParser.ClientSubmitTimeUtc.Value);
								outMailInfo.HeaderHashMapi = true;
							}
						}
						catch (Exception e)
						{
							// A parse failure still yields a message, with the file name as title
							// and the file time as date.
							Logger.Exception("FileSystemMailbox.NextMessage:MSG", e);
							outMailInfo.DisplayName = currentFileInfo.Name;
							outMailInfo.DateUtc = currentFileInfo.LastWriteTimeUtc;
						}
						outMailInfo.Key = currentFileInfo.FullName;
						return outMailInfo;
					}
					else
					{
						MailboxMessageInfo outMailInfo = new MailboxMessageInfo();
						// The stream is rewound because IsOutlookMsg has already consumed the
						// first two bytes.
						stream.Seek(0, SeekOrigin.Begin);
						MessageHeader header = MessageHeader.ParseFromStream(stream);
						outMailInfo.NormalizedMessageID = header.NormalizedMessageID;
						outMailInfo.NormalizedHeaderHash = header.NormalizedHeaderHash;
						outMailInfo.IsFlaggedOrFollowUpRequired = false;
						outMailInfo.DisplayName = header.FastDispSubject;
						outMailInfo.IsRead = true;
						outMailInfo.IsSent = false;
						outMailInfo.DateUtc = CalcReceivedDate(header) ?? currentFileInfo.LastWriteTimeUtc;
						outMailInfo.ArcDateUtc = null;
						outMailInfo.Key = currentFileInfo.FullName;
						// The archive date is taken from the header whether or not
						// ReadXRalviRioHeaders is on.
						DateTime? localArcDate = header.XRalviRioArcDate;
						if (localArcDate != null)
						{
							outMailInfo.ArcDateUtc = localArcDate.Value;
						}

						// These headers override the values parsed above. The message ID and
						// header hash are normalised and checked through MessageIdNormalizer, and
						// the flags set IsSent and HeaderHashMapi. localMessageID is reused for
						// the header hash and folder values.
						if (_readXRalviRioHeaders)
						{
							string localMessageID = header.XRalviRioMessageID;
							if (localMessageID != null)
							{
								outMailInfo.NormalizedMessageID = MessageIdNormalizer.NormalizeMessageID(localMessageID);
								MessageIdNormalizer.RequireMessageIDNormalized(outMailInfo.NormalizedMessageID);
							}
							localMessageID = header.XRalviRioHeaderHash;
							if (localMessageID != null)
							{
								outMailInfo.NormalizedHeaderHash = localMessageID;
								MessageIdNormalizer.RequireHeaderHashNormalized(outMailInfo.NormalizedHeaderHash);
							}
							DateTime? localDate = header.XRalviRioDate;
							if (localDate != null)
							{
								outMailInfo.DateUtc = localDate.Value;
							}
							localMessageID = header.XRalviRioFolder;
							if (localMessageID != null)
							{
								outMailInfo.OverrideFolder = localMessageID;
							}
							MessageFlags? localFlags = header.XRalviRioFlags;
							if (localFlags != null)
							{
								outMailInfo.IsSent = FlagsHelper.IsSet(localFlags.Value, MessageFlags.Outgoing);
								outMailInfo.HeaderHashMapi = FlagsHelper.IsSet(localFlags.Value, MessageFlags.HeaderHashMapi);
							}
						}
						return outMailInfo;
					}
				}
			}
			catch (Exception e)
			{
				// Only access and I/O errors become a user-facing error and a log entry. Any other
				// exception propagates and ends the enumeration.
				if (e is UnauthorizedAccessException || e is System.IO.IOException)
				{
					UserMessageList.Current.Error(RalviRio.Connectors.Mailboxes.SR.FileSystemFileAccessException(e.Message), false);
					Logger.Error(RalviRio.Connectors.Mailboxes.SR.FileSystemFileAccessException(e.Message));
				}
				else
				{
					throw;
				}
			}
		}
	}

	public void CheckSignature(MailboxMessageInfo mailInfo)
	{
		Logger.Info("Checking signature of message: $ UTC '$', UID 1: $, UID 2: $", mailInfo.DateUtc, mailInfo.DisplayName, mailInfo.NormalizedMessageID, mailInfo.NormalizedHeaderHash);

		// Without a loaded signer, or with a key that is not a string, nothing is checked and the
		// message passes.
		if (mailSigner != null)
		{
			if (mailInfo.Key is string path)
			{
				try
				{
					// The signature is expected at the message path plus ".sig". A failed check
					// throws FilenameException for the message path.
					if (!mailSigner.Verify(path, path + ".sig"))
					{
						throw new FilenameException(path);
					}
				}
				catch (FileNotFoundException ex) when
					(ex.FileName == path + ".sig")
				{
					// A missing .sig file is reported the same way as a bad signature, while any
					// other missing file propagates unchanged.
					throw new FilenameException(path);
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
		return this.mailSigner != null;
	}

	private DateTime? CalcReceivedDate(MessageHeader header)
	{
		if (header == null)
		{
			throw new ArgumentNullException("header");
		}
		EmailValidator parser = new EmailValidator();
		// The header is turned back into text and EmailValidator picks the date from it. A null
		// result lets NextMessage fall back to the file's write time.
		parser.HeaderString = header.ToString();
		return parser.SupposedDate;
	}

	private static bool IsOutlookMsg(Stream stream)
	{
		if (stream == null)
		{
			throw new ArgumentNullException("stream");
		}

		// The check always reads from the start of the stream. ReadByte returns -1 at the end, so
		// files shorter than two bytes count as non-MSG. The stream is left positioned after the
		// second byte.
		stream.Seek(0, SeekOrigin.Begin);
		int a = stream.ReadByte();
		int b = stream.ReadByte();
		return (a == 0xD0) && (b == 0xCF);
	}

	public void GetMessage(object key, Stream stream)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}

		if (stream == null)
		{
			throw new ArgumentNullException("stream");
		}

		using (Stream fileStream = FileOpener.OpenRead((string)key))
		{
			if (IsOutlookMsg(fileStream))
			{
				// Both branches rewind, since the signature test has moved the position.
				fileStream.Seek(0, SeekOrigin.Begin);
				using (Stream mimeStream = OutlookMsgConverter.FromOutlookMsg(fileStream))
				{
					mimeStream.Seek(0, SeekOrigin.Begin);
					StreamCopier.CopyToEnd(mimeStream, stream);
				}
			}
			else
			{
				fileStream.Seek(0, SeekOrigin.Begin);
				StreamCopier.CopyToEnd(fileStream, stream);
			}
		}
	}

	public void DeleteMessage(object key)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}

		// The key is the full file path set by NextMessage, so deleting a message deletes its
		// file.
		File.Delete((string)key);
	}

	public void Purge()
	{
		throw new NotSupportedException();
	}

	public void SetMessageStoreHint(object key, string storeHint)
	{
		throw new NotSupportedException();
	}

	public void CancelAsync()
	{
	}

	private string path;

	private bool recurse;

	private string[] extensions;

	private bool _readXRalviRioHeaders;

	private MailSigner mailSigner;

	private string currentFolder;

	private List<FileInfo> currentMessages;

	/// <summary>
	/// -1 means no message has been returned yet for the current enumeration.
	/// </summary>
	private int currentIndex = -1;
}
