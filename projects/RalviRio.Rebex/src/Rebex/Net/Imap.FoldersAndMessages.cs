/*
 * Public surface of an IMAP client: thin overloads check their arguments and forward to private
 * ...Sync methods, which do the work through GetMessageListInternal, SetMessageFlagsSync and other
 * workers of the same class. A download by sequence number or unique ID builds a one-message
 * ImapMessageSet, requests a listing, picks the matching entry and copies its raw bytes to a
 * stream, a file, a MimeMessage or a MailMessage. Connection properties read and write shared
 * fields under the _sync lock, and most connection-dependent getters call CheckConnected first.
 * RunSync maps a MethodId and a boxed argument array back to the matching Sync method, so every
 * Sync signature must stay in step with that switch.
 */
using Rebex;
using Rebex.IO;
using Rebex.Logging;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;
using Rebex.Net;
using Rebex.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Rebex.Net
{
	/// <summary>
	/// <para>IMAP client for accessing e-mail messages.</para>
	/// </summary>
	public partial class Imap : NetworkSession, IValidatingCertificateEvent, IDisposable
	{
		/// <summary>
		/// Lists every folder by passing an empty reference name, ImapFolderListMode.All and false
		/// to the full overload.
		/// </summary>
		public ImapFolderCollection GetFolderList()
		{
			return GetFolderList("", ImapFolderListMode.All, false);
		}

		public void SelectFolder(string folder)
		{
			SelectFolder(folder, false);
		}

		[AsyncMethod] 
		public void UnselectFolder()
		{
			UnselectFolder(false);
		}

		/// <summary>
		/// Searches the whole selected folder through ImapMessageSet.InternalAll and returns only
		/// the fields asked for.
		/// </summary>
		[AsyncMethod] 
		public ImapMessageCollection Search(ImapListFields fields, params ImapSearchParameter[] parameters)
		{
			return this.Search(ImapMessageSet.InternalAll, fields, parameters);
		}

		/// <summary>
		/// Same as the overload above, with ImapListFields.Envelope as the default field set.
		/// </summary>
		public ImapMessageCollection Search(params ImapSearchParameter[] parameters)
		{
			return this.Search(ImapMessageSet.InternalAll, ImapListFields.Envelope, parameters);
		}

		/// <summary>
		/// Shared worker for whole, ranged and header downloads by sequence number. It asks
		/// GetMessageListInternal for a single message, looks that number up in the returned
		/// collection and returns RawHeaders when fields is exactly Header, else RawMessage. A
		/// missing entry and a missing byte array both raise ImapException with OperationFailure,
		/// so callers never receive null.
		/// </summary>
		private byte[] GetMessageInternal(int sequenceNumber, ImapListFields fields, long partialOffset, int partialCount)
		{
			ImapMessageSet messageSet = ImapMessageSet.Build(sequenceNumber);

			// partialOffset and partialCount pass straight through; the whole-message callers pass
			// -1 for both.
			ImapMessageInfo messageInfo = GetMessageListInternal(messageSet, fields, false, partialOffset, partialCount, null).Find(sequenceNumber);

			if (messageInfo == null)
				throw new ImapException("Message not found.", ImapExceptionStatus.OperationFailure);

			byte[] rawMessage;
			// Equality, not a flag test: only a request for Header alone reads RawHeaders.
			if (fields == ImapListFields.Header)
				rawMessage = messageInfo.RawHeaders;
			else
				rawMessage = messageInfo.RawMessage;

			if (rawMessage == null)
				throw new ImapException("No message data found in response.", ImapExceptionStatus.OperationFailure);

			return rawMessage;
		}

		/// <summary>
		/// Unique-ID twin of the method above; a change to either should be made to both.
		/// </summary>
		private byte[] GetMessageInternal(string uniqueId, ImapListFields fields, long partialOffset, int partialCount)
		{
			ImapMessageSet messageSet = ImapMessageSet.Build(uniqueId);

			ImapMessageInfo messageInfo = GetMessageListInternal(messageSet, fields, false, partialOffset, partialCount, null).Find(uniqueId);

			if (messageInfo == null)
				throw new ImapException("Message not found.", ImapExceptionStatus.OperationFailure);

			byte[] rawMessage;
			if (fields == ImapListFields.Header)
				rawMessage = messageInfo.RawHeaders;
			else
				rawMessage = messageInfo.RawMessage;

			if (rawMessage == null)
				throw new ImapException("No message data found in response.", ImapExceptionStatus.OperationFailure);

			return rawMessage;
		}

		/// <summary>
		/// Ranged download. A negative remoteOffset is rejected here, while length is passed on
		/// unchecked as the partial count. The return value is the number of bytes written to
		/// output.
		/// </summary>
		[AsyncMethod]
		public long GetMessage(int sequenceNumber, Stream output, long remoteOffset, int length)
		{
			if (output == null)
				throw new ArgumentNullException("output");

			// Checked before any network traffic, so an unwritable stream fails without fetching
			// the message.
			if (!output.CanWrite)
				throw new IOException("Stream is not writable.");

			if (remoteOffset < 0)
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");

			return this.GetMessageSync(sequenceNumber, output, remoteOffset, length);
		}

		/// <summary>
		/// The whole response is buffered in memory and then written in one call; output is neither
		/// flushed nor closed, so the caller keeps ownership of the stream.
		/// </summary>
		private long GetMessageSync(int sequenceNumber, Stream output, long remoteOffset, int length)
		{
			byte[] rawMessage = GetMessageInternal(sequenceNumber, ImapListFields.Message, remoteOffset, length);
			output.Write(rawMessage, 0, rawMessage.Length);

			return rawMessage.Length;
		}

		[AsyncMethod]
		public long GetMessage(string uniqueId, Stream output, long remoteOffset, int length)
		{
			if (output == null)
				throw new ArgumentNullException("output");

			if (!output.CanWrite)
				throw new IOException("Stream is not writable.");

			if (remoteOffset < 0)
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");

			return this.GetMessageSync(uniqueId, output, remoteOffset, length);
		}

		private long GetMessageSync(string uniqueId, Stream output, long remoteOffset, int length)
		{
			byte[] rawMessage = GetMessageInternal(uniqueId, ImapListFields.Message, remoteOffset, length);
			output.Write(rawMessage, 0, rawMessage.Length);

			return rawMessage.Length;
		}

		/// <summary>
		/// Whole-message form: -1 for both offset and length asks GetMessageInternal for the
		/// complete message.
		/// </summary>
		[AsyncMethod]
		public long GetMessage(int sequenceNumber, Stream output)
		{
			if (output == null)
				throw new ArgumentNullException("output");

			if (!output.CanWrite)
				throw new IOException("Stream is not writable.");

			return this.GetMessageSync(sequenceNumber, output, -1L, -1);
		}

		[AsyncMethod]
		public long GetMessage(string uniqueId, Stream output)
		{
			if (output == null)
				throw new ArgumentNullException("output");

			if (!output.CanWrite)
				throw new IOException("Stream is not writable.");

			return this.GetMessageSync(uniqueId, output, -1L, -1);
		}

		/// <summary>
		/// File form of the ranged download; it returns the number of bytes written to the file.
		/// </summary>
		[AsyncMethod]
		public long GetMessage(int sequenceNumber, string fileName, long remoteOffset, int length)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (fileName.Length == 0)
				throw new ArgumentException("Path cannot be empty.", "fileName");

			if (remoteOffset < 0)
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");

			// Validated before GetMessageSync opens the file, so a bad sequence number fails
			// before fileName is touched.
			ImapMessageSet.Validate(sequenceNumber);

			return this.GetMessageSync(sequenceNumber, fileName, remoteOffset, length);
		}

		/// <summary>
		/// The file comes from FileUtil.CreateFile, which is given
		/// InstantiateFilePathAccessDeniedException to build its access error; the using block
		/// closes the file even when the download throws.
		/// </summary>
		private long GetMessageSync(int sequenceNumber, string fileName, long remoteOffset, int length)
		{
			using (Stream stream = FileUtil.CreateFile(fileName, InstantiateFilePathAccessDeniedException))
			{
				return this.GetMessageSync(sequenceNumber, stream, remoteOffset, length);
			}
		}

		[AsyncMethod]
		public long GetMessage(string uniqueId, string fileName, long remoteOffset, int length)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (fileName.Length == 0)
				throw new ArgumentException("Path cannot be empty.", "fileName");

			if (remoteOffset < 0)
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");

			// Validated before the file is opened, for the same reason as the sequence-number
			// overload.
			ImapMessageSet.Validate(uniqueId);

			return this.GetMessageSync(uniqueId, fileName, remoteOffset, length);
		}

		private long GetMessageSync(string uniqueId, string fileName, long remoteOffset, int length)
		{
			using (Stream stream = FileUtil.CreateFile(fileName, InstantiateFilePathAccessDeniedException))
			{
				return this.GetMessageSync(uniqueId, stream, remoteOffset, length);
			}
		}

		[AsyncMethod]
		public long GetMessage(int sequenceNumber, string fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (fileName.Length == 0)
				throw new ArgumentException("Path cannot be empty.", "fileName");

			ImapMessageSet.Validate(sequenceNumber);

			return this.GetMessageSync(sequenceNumber, fileName);
		}

		/// <summary>
		/// Goes through the public GetMessage(int, Stream) rather than GetMessageSync, so the null
		/// and writability checks run again on the new file stream.
		/// </summary>
		private long GetMessageSync(int sequenceNumber, string fileName)
		{
			using (Stream stream = FileUtil.CreateFile(fileName, InstantiateFilePathAccessDeniedException))
			{
				return this.GetMessage(sequenceNumber, stream);
			}
		}

		[AsyncMethod]
		public long GetMessage(string uniqueId, string fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (fileName.Length == 0)
				throw new ArgumentException("Path cannot be empty.", "fileName");

			ImapMessageSet.Validate(uniqueId);

			return this.GetMessageSync(uniqueId, fileName);
		}

		/// <summary>
		/// Unlike the sequence-number twin above, this calls GetMessageSync directly with -1, -1,
		/// the same whole-message request without the repeated stream checks.
		/// </summary>
		private long GetMessageSync(string uniqueId, string fileName)
		{
			using (Stream stream = FileUtil.CreateFile(fileName, InstantiateFilePathAccessDeniedException))
			{
				return this.GetMessageSync(uniqueId, stream, -1, -1);
			}
		}

		/// <summary>
		/// Defaults to ImapListFields.Envelope for each message handed to messageReceiver.
		/// </summary>
		public void GetMessages(ImapMessageSet messageSet, Action<ImapMessage> messageReceiver)
		{
			this.GetMessages(messageSet, ImapListFields.Envelope, messageReceiver);
		}

		/// <summary>
		/// Delivers messages one by one to messageReceiver instead of building a collection. Any
		/// field combination is accepted unless it includes every bit of Body.
		/// </summary>
		[AsyncMethod]
		public void GetMessages(ImapMessageSet messageSet, ImapListFields fields, Action<ImapMessage> messageReceiver)
		{
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");

			if (messageReceiver == null)
				throw new ArgumentNullException("messageReceiver");

			if ((fields & ImapListFields.Body) == ImapListFields.Body)
				throw new ArgumentException("Retrieving message body parts is not supported in this method.", "fields");

			this.GetMessagesSync(messageSet, fields, messageReceiver);
		}

		private void GetMessagesSync(ImapMessageSet messageSet, ImapListFields fields, Action<ImapMessage> messageReceiver)
		{
			// InternalDateFrom and SequenceNumber are always requested along with the caller's
			// fields; no partial range is asked for, and the callback is passed as the last
			// argument.
			GetMessageListInternal(messageSet, ImapListFields.InternalDateFrom | ImapListFields.SequenceNumber | fields, false, -1, -1, messageReceiver);
		}

		[AsyncMethod]
		public MimeMessage GetMimeMessage(int sequenceNumber)
		{
			return this.GetMimeMessageSync(sequenceNumber);
		}

		/// <summary>
		/// Downloads the full raw message into memory and parses it with MimeMessage.Load. The two
		/// Settings switches are copied into message.Options before Load because parsing happens
		/// inside Load; setting them afterwards would come too late for this parse.
		/// </summary>
		private MimeMessage GetMimeMessageSync(int sequenceNumber)
		{
			MemoryStream mem = new MemoryStream(this.GetMessageInternal(sequenceNumber, ImapListFields.Message, -1, -1));

			MimeMessage message = new MimeMessage();
			if (this.Settings.IgnoreUnparsableHeaders)
				message.Options |= MimeOptions.IgnoreUnparsableHeaders;
			if (this.Settings.IgnoreUnparsableSignatures)
				message.Options |= MimeOptions.IgnoreUnparsableSignatures;

			message.Load(mem);
			return message;
		}

		[AsyncMethod]
		public MimeMessage GetMimeMessage(string uniqueId)
		{
			return this.GetMimeMessageSync(uniqueId);
		}

		private MimeMessage GetMimeMessageSync(string uniqueId)
		{
			// Unique-ID twin of the method above; the option copying must be kept the same in
			// both.
			MemoryStream mem = new MemoryStream(this.GetMessageInternal(uniqueId, ImapListFields.Message, -1, -1));

			MimeMessage message = new MimeMessage();
			if (this.Settings.IgnoreUnparsableHeaders)
				message.Options |= MimeOptions.IgnoreUnparsableHeaders;
			if (this.Settings.IgnoreUnparsableSignatures)
				message.Options |= MimeOptions.IgnoreUnparsableSignatures;

			message.Load(mem);
			return message;
		}

		[AsyncMethod]
		public MailMessage GetMailMessage(int sequenceNumber)
		{
			return this.GetMailMessageSync(sequenceNumber);
		}

		/// <summary>
		/// Goes through the public GetMimeMessage, so parsing honours the same Settings switches,
		/// and wraps the result in a MailMessage.
		/// </summary>
		private MailMessage GetMailMessageSync(int sequenceNumber)
		{
			return new MailMessage(this.GetMimeMessage(sequenceNumber));
		}

		[AsyncMethod]
		public MailMessage GetMailMessage(string uniqueId)
		{
			return this.GetMailMessageSync(uniqueId);
		}

		private MailMessage GetMailMessageSync(string uniqueId)
		{
			return new MailMessage(this.GetMimeMessage(uniqueId));
		}

		/// <summary>
		/// Fetches only the header block, with no range, writes it to output and returns its byte
		/// count. If no header data comes back, GetMessageInternal raises ImapException.
		/// </summary>
		[AsyncMethod]
		public long GetMessageHeaders(int sequenceNumber, Stream output)
		{
			if (output == null)
				throw new ArgumentNullException("output");

			if (!output.CanWrite)
				throw new IOException("Stream is not writable.");

			return this.GetMessageHeadersSync(sequenceNumber, output);
		}

		private long GetMessageHeadersSync(int sequenceNumber, Stream output)
		{
			byte[] rawHeaders = GetMessageInternal(sequenceNumber, ImapListFields.Header, -1, -1);
			output.Write(rawHeaders, 0, rawHeaders.Length);

			return rawHeaders.Length;
		}

		[AsyncMethod]
		public long GetMessageHeaders(string uniqueId, Stream output)
		{
			if (output == null)
				throw new ArgumentNullException("output");

			if (!output.CanWrite)
				throw new IOException("Stream is not writable.");

			return this.GetMessageHeadersSync(uniqueId, output);
		}

		private long GetMessageHeadersSync(string uniqueId, Stream output)
		{
			byte[] rawHeaders = GetMessageInternal(uniqueId, ImapListFields.Header, -1, -1);
			output.Write(rawHeaders, 0, rawHeaders.Length);

			return rawHeaders.Length;
		}

		/// <summary>
		/// Returns the part's bytes, or null when the download reports failure, because failOnError
		/// is false for the byte-array forms.
		/// </summary>
		[AsyncMethod]
		public byte[] GetMessagePart(int sequenceNumber, string partId)
		{
			return GetMessagePartSync(ImapMessageSet.Build(sequenceNumber), partId, null, false);
		}

		[AsyncMethod]
		public byte[] GetMessagePart(string uniqueId, string partId)
		{
			return GetMessagePartSync(ImapMessageSet.Build(uniqueId), partId, null, false);
		}

		/// <summary>
		/// Stream form: writes into output and throws ImapException on failure instead of returning
		/// null. The byte array from GetMessagePartSync is always null on this path.
		/// </summary>
		[AsyncMethod(IgnoreReturnType=true)]
		public void GetMessagePart(int sequenceNumber, string partId, Stream output)
		{
			GetMessagePartSync(ImapMessageSet.Build(sequenceNumber), partId, output, true);
		}

		[AsyncMethod(IgnoreReturnType=true)]
		public void GetMessagePart(string uniqueId, string partId, Stream output)
		{
			GetMessagePartSync(ImapMessageSet.Build(uniqueId), partId, output, true);
		}

		/// <summary>
		/// Common worker for all GetMessagePart overloads. With no output it collects the part in
		/// its own MemoryStream and returns the bytes; with a caller's stream it writes there and
		/// returns null. A false result from the inner call either throws or yields null, depending
		/// on failOnError.
		/// </summary>
		private byte[] GetMessagePartSync(ImapMessageSet messageSet, string partId, Stream output, bool failOnError)
		{
			MemoryStream mem;
			if (output == null)
			{
				output = mem = new MemoryStream();
			}
			else
			{
				mem = null;
			}

			// This four-argument GetMessagePart reports success as a bool instead of throwing.
			if (!GetMessagePart(messageSet, partId, false, output))
			{
				if (failOnError)
				{
					throw new ImapException("Error while downloading message part.", ImapExceptionStatus.OperationFailure);
				}
				else
				{
					return null;
				}
			}

			// mem is non-null only when this method created the buffer, so a caller-supplied
			// stream always yields null.
			return mem == null ? null : mem.ToArray();
		}

		/// <summary>
		/// These overloads pass ImapMessageFlags.None and null keywords to the four-argument forms.
		/// </summary>
		public string StoreMessage(string folder, MimeMessage message)
		{
			return this.StoreMessage(folder, message, ImapMessageFlags.None, null);
		}

		public string StoreMessage(string folder, MailMessage message)
		{
			return this.StoreMessage(folder, message, ImapMessageFlags.None, null);
		}

		public string StoreMessage(string folder, string from, string to, string subject, string body)
		{
			return this.StoreMessage(folder, from, to, subject, body, ImapMessageFlags.None, null);
		}

		public string StoreMessage(string folder, Stream input)
		{
			return this.StoreMessage(folder, input, ImapMessageFlags.None, null);
		}

		public string StoreMessage(string folder, string path)
		{
			return this.StoreMessage(folder, path, ImapMessageFlags.None, null);
		}

		[AsyncMethod] 
		public string StoreMessage(string folder, MimeMessage message, ImapMessageFlags flags)
		{
			return this.StoreMessage(folder, message, flags, null);
		}

		[AsyncMethod(OldStyleOnly = true)] 
		public string StoreMessage(string folder, MailMessage message, ImapMessageFlags flags)
		{
			return this.StoreMessage(folder, message, flags, null);
		}

		[AsyncMethod(OldStyleOnly = true)] 
		public string StoreMessage(string folder, string from, string to, string subject, string body, ImapMessageFlags flags)
		{
			return this.StoreMessage(folder, from, to, subject, body, flags, null);
		}

		[AsyncMethod(OldStyleOnly = true)] 
		public string StoreMessage(string folder, Stream input, ImapMessageFlags flags)
		{
			return this.StoreMessage(folder, input, flags, null);
		}

		[AsyncMethod(OldStyleOnly = true)] 
		public string StoreMessage(string folder, string path, ImapMessageFlags flags)
		{
			return this.StoreMessage(folder, path, flags, null);
		}

		[AsyncMethod(OldStyleOnly = true)]
		public string StoreRawMessage(string folder, Stream input, ImapMessageFlags flags, MailDateTime internalDate)
		{
			return this.StoreRawMessage(folder, input, flags, internalDate, null);
		}

		/// <summary>
		/// Zero fields is rejected before the null check on messageSet, so a call with both missing
		/// reports the fields argument.
		/// </summary>
		[AsyncMethod] 
		public ImapMessageCollection GetMessageList(ImapMessageSet messageSet, ImapListFields fields)
		{
			if (fields == 0)
				throw new ArgumentException("No fields specified.", "fields");

			if (messageSet == null)
				throw new ArgumentNullException("messageSet");

			return GetMessageListSync(messageSet, fields);
		}

		/// <summary>
		/// Envelope is the default field set when none is given.
		/// </summary>
		public ImapMessageCollection GetMessageList(ImapMessageSet messageSet)
		{
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");

			return GetMessageListSync(messageSet, ImapListFields.Envelope);
		}

		/// <summary>
		/// Covers the whole selected folder through ImapMessageSet.InternalAll.
		/// </summary>
		[AsyncMethod] 
		public ImapMessageCollection GetMessageList(ImapListFields fields)
		{
			if (fields == 0)
				throw new ArgumentException("No fields specified.", "fields");

			return GetMessageListSync(ImapMessageSet.InternalAll, fields);
		}

		public ImapMessageCollection GetMessageList()
		{
			return GetMessageListSync(ImapMessageSet.InternalAll, ImapListFields.Envelope);
		}

		/// <summary>
		/// Passes true as the third argument, offset 0 and count -1, then runs ApplyFields with the
		/// requested fields on the collection before returning it.
		/// </summary>
		private ImapMessageCollection GetMessageListSync(ImapMessageSet messageSet, ImapListFields fields)
		{
			ImapMessageCollection result = GetMessageListInternal(messageSet, fields, true, 0L, -1, null);
			result.ApplyFields(fields);
			return result;
		}

		[AsyncMethod] 
		public ImapMessageInfo GetMessageInfo(int sequenceNumber, ImapListFields fields)
		{
			return GetMessageInfoSync(sequenceNumber, fields);
		}
		
		/// <summary>
		/// Single-message lookup: fetches a one-message set, finds the entry by sequence number and
		/// throws ImapException when none is returned. ApplyFields runs only on the found entry.
		/// </summary>
		private ImapMessageInfo GetMessageInfoSync(int sequenceNumber, ImapListFields fields)
		{
			ImapMessageInfo messageInfo = GetMessageListInternal(ImapMessageSet.Build(sequenceNumber), fields, false, 0L, -1, null).Find(sequenceNumber);
			if (messageInfo == null)
			{
				throw new ImapException("Message not found.", ImapExceptionStatus.OperationFailure);
			}
			messageInfo.ApplyFields(fields);
			return messageInfo;
		}

		[AsyncMethod] 
		public ImapMessageInfo GetMessageInfo(string uniqueId, ImapListFields fields)
		{
			return GetMessageInfoSync(uniqueId, fields);
		}

		/// <summary>
		/// Unique-ID twin of the lookup above, with the same not-found handling.
		/// </summary>
		private ImapMessageInfo GetMessageInfoSync(string uniqueId, ImapListFields fields)
		{
			ImapMessageInfo messageInfo = GetMessageListInternal(ImapMessageSet.Build(uniqueId), fields, false, 0L, -1, null).Find(uniqueId);
			if (messageInfo == null)
			{
				throw new ImapException("Message not found.", ImapExceptionStatus.OperationFailure);
			}
			messageInfo.ApplyFields(fields);
			return messageInfo;
		}

		/// <summary>
		/// The old-style overloads pass null keywords; the params forms below let callers add
		/// keyword strings.
		/// </summary>
		[AsyncMethod(OldStyleOnly = true)] 
		public void SetMessageFlags(ImapMessageSet messageSet, ImapFlagAction action, ImapMessageFlags flags)
		{
			this.SetMessageFlags(messageSet, action, flags, null);
		}

		[AsyncMethod(OldStyleOnly = true)] 
		public void SetMessageFlags(int sequenceNumber, ImapFlagAction action, ImapMessageFlags flags)
		{
			this.SetMessageFlags(ImapMessageSet.Build(sequenceNumber), action, flags, null);
		}

		[AsyncMethod(OldStyleOnly = true)] 
		public void SetMessageFlags(string uniqueId, ImapFlagAction action, ImapMessageFlags flags)
		{
			this.SetMessageFlags(ImapMessageSet.Build(uniqueId), action, flags, null);
		}

		[AsyncMethod] 
		public void SetMessageFlags(int sequenceNumber, ImapFlagAction action, ImapMessageFlags flags, params string[] keywords)
		{
			this.SetMessageFlags(ImapMessageSet.Build(sequenceNumber), action, flags, keywords);
		}

		[AsyncMethod] 
		public void SetMessageFlags(string uniqueId, ImapFlagAction action, ImapMessageFlags flags, params string[] keywords)
		{
			this.SetMessageFlags(ImapMessageSet.Build(uniqueId), action, flags, keywords);
		}

		/// <summary>
		/// Only adds the Deleted flag. In IMAP that flag marks the message for removal by a later
		/// expunge, such as Purge, so the message remains until then.
		/// </summary>
		[AsyncMethod] 
		public void DeleteMessage(int sequenceNumber)
		{
			SetMessageFlagsSync(ImapMessageSet.Build(sequenceNumber), ImapFlagAction.Add, ImapMessageFlags.Deleted, null);
		}

		[AsyncMethod] 
		public void DeleteMessage(string uniqueId)
		{
			SetMessageFlagsSync(ImapMessageSet.Build(uniqueId), ImapFlagAction.Add, ImapMessageFlags.Deleted, null);
		}

		/// <summary>
		/// Removes the Deleted flag, which cancels the pending removal as long as no expunge has
		/// run yet.
		/// </summary>
		[AsyncMethod] 
		public void UndeleteMessage(int sequenceNumber)
		{
			SetMessageFlagsSync(ImapMessageSet.Build(sequenceNumber), ImapFlagAction.Remove, ImapMessageFlags.Deleted, null);
		}

		[AsyncMethod] 
		public void UndeleteMessage(string uniqueId)
		{
			SetMessageFlagsSync(ImapMessageSet.Build(uniqueId), ImapFlagAction.Remove, ImapMessageFlags.Deleted, null);
		}

		/// <summary>
		/// Wraps the single id in a message set and uses the set-based CopyMessage.
		/// </summary>
		[AsyncMethod] 
		public ImapCopyResult CopyMessage(int sequenceNumber, string destinationFolder)
		{
			return this.CopyMessage(ImapMessageSet.Build(sequenceNumber), destinationFolder);
		}
		
		[AsyncMethod] 
		public ImapCopyResult CopyMessage(string uniqueId, string destinationFolder)
		{
			return this.CopyMessage(ImapMessageSet.Build(uniqueId), destinationFolder);
		}

		/// <summary>
		/// Throws through CheckConnected when not connected; otherwise reads _selectedFolder under
		/// _sync.
		/// </summary>
		public ImapFolder CurrentFolder
		{
			get
			{
				lock (_sync)
				{
					CheckConnected();

					return _selectedFolder;
				}
			}
		}

		/// <summary>
		/// Proxy and SetSocketFactory share the _factory field. The getter creates a default Proxy
		/// on first use; if SetSocketFactory stored a factory that is not a Proxy, the as cast
		/// makes this getter return null.
		/// </summary>
		public Proxy Proxy
		{
			get
			{
				lock (_sync)
				{
					if (_factory == null)
					{
						_factory = new Proxy();
					}
					return (_factory as Proxy);
				}
			}
			set
			{
				// Null is rejected here, though SetSocketFactory accepts null.
				if(value == null)
					throw new ArgumentNullException("value");

				lock (_sync)
				{
					_factory = value;
				}
			}
		}

		/// <summary>
		/// Uses the class's Lock and Unlock pair rather than the _sync monitor. After a null is
		/// stored, the next Proxy read creates a new Proxy.
		/// </summary>
		public void SetSocketFactory(ISocketFactory factory)
		{
			this.Lock();
			_factory = factory;
			this.Unlock();
		}

		/// <summary>
		/// The getter reads without locking; only the setter takes _sync, and it rejects null.
		/// </summary>
		public Encoding Encoding
		{
			get { return _encoding; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				
				lock (_sync)
				{
					_encoding = value;
				}
			}
		}

		/// <summary>
		/// Deprecated bridge to Settings: a read converts the current settings to ImapOptions, and
		/// a write copies the options into _settings.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("Options property has been deprecated. Please use Settings property instead.", false)]
		public ImapOptions Options
		{
			get
			{
				return _settings.ToOptions();
			}
			set
			{
				// Each assignment through the Settings setter increments ReferenceCounter, so once
				// that counter is above 1 this setter throws instead of writing.
				if (_settings.ReferenceCounter > 1)
					throw new InvalidOperationException("Invalid call of old API. Use the Settings properties instead.");
				lock (_sync)
				{
					_settings.SetOptions(value);
				}
			}
		}

		/// <summary>
		/// The setter increments ReferenceCounter on the newly assigned object, the counter that
		/// the Options setter checks.
		/// </summary>
		public ImapSettings Settings
		{
			get { return _settings; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value", "Value cannot be null.");

				lock (_sync)
				{
					_settings = value;
					_settings.ReferenceCounter++;
				}
			}
		}
        /// <summary>
        /// Hands the same settings to the certificate-validation interface, typed as SslSettings.
        /// </summary>
        SslSettings IValidatingCertificateEvent.Settings { get { return Settings; } }

        /// <summary>
        /// Valid only while connected: CheckConnected runs under _sync before the value is read.
        /// </summary>
        public ImapExtensions SupportedExtensions
		{
			get
			{
				lock (_sync)
				{
					CheckConnected();
					return _supportedExtensions;
				}
			}
		}

		/// <summary>
		/// Unlike SupportedExtensions, this can be read and written without a connection.
		/// </summary>
		public ImapExtensions EnabledExtensions
		{
			get { return _enabledExtensions; }
			set
			{
				lock (_sync)
				{
					_enabledExtensions = value;
				}
			}
		}

		/// <summary>
		/// Returns the _authTypesCopy array itself, so all callers share one array instance.
		/// </summary>
		public ImapAuthentication[] GetSupportedAuthenticationMethods()
		{
			lock (_sync)
			{
				CheckConnected();
				return _authTypesCopy;
			}
		}

		public bool IsSecured
		{
			get
			{
				lock (_sync)
				{
					CheckConnected();

					return _secured;
				}
			}
		}

		/// <summary>
		/// Requires a connection; the socket is read under _sync.
		/// </summary>
		public TlsSocket TlsSocket
		{
			get
			{
				lock (_sync)
				{
					CheckConnected();
					
					return _socket.SecureSocket;
				}
			}
		}
		
		/// <summary>
		/// Normalises the value: below -1 throws, -1 and 0 become -1, and 1 to 999 are raised to
		/// 1000. For example 0 gives -1, 250 gives 1000 and 30000 stays 30000. The getter reads
		/// without locking.
		/// </summary>
		public int Timeout
		{
			get
			{
				return _timeout;
			}
			set
			{
				if (value < -1)
					throw Messages.CreateArgumentOutOfRangeException("value", value, "Timeout is out of range of valid values.");

				if (value < 1)
					value = -1;
				else if (value < 1000)
					value = 1000;

				lock (_sync)
				{
					_timeout = value;
				}
			}
		}

		/// <summary>
		/// Any value under 1000, including zero and negatives, is raised to 1000, so there is no
		/// unlimited setting; -5 and 500 both become 1000.
		/// </summary>
		public int AbortTimeout
		{
			get
			{
				return _abortTimeout;
			}
			set
			{
				if (value < 1000)
					value = 1000;

				lock (_sync)
				{
					_abortTimeout = value;
				}
			}
		}

		/// <summary>
		/// State, IsConnected, IsAuthenticated and IsBusy read their fields without _sync or a
		/// connection check, so they do not wait on a call that holds the lock.
		/// </summary>
		public ImapState State
		{
			get { return _state; }
		}

		/// <summary>
		/// Both endpoint getters require a connection and read from _socket under _sync.
		/// </summary>
		public EndPoint LocalEndPoint
		{
			get
			{
				lock (_sync)
				{
					CheckConnected();

					return _socket.LocalEndPoint;
				}
			}
		}

		public EndPoint RemoteEndPoint
		{
			get
			{
				lock (_sync)
				{
					CheckConnected();

					return _socket.RemoteEndPoint;
				}
			}
		}

		public override bool IsConnected
		{
			get
			{
				return _connected;
			}
		}

		public override bool IsAuthenticated
		{
			get
			{
				return _authenticated;
			}
		}

		/// <summary>
		/// Returns _loginDisabled without a connection check.
		/// </summary>
		public bool ClearTextLoginDisabled
		{
			get
			{
				return this._loginDisabled;
			}
		}

		public bool IsBusy
		{
			get
			{
				return _locked;
			}
		}

		/// <summary>
		/// Read from the assembly that defines Imap.
		/// </summary>
		public static System.Version Version
		{
			get { return Common.GetAssemblyVersion(typeof(Imap)); }
		}

		/// <summary>
		/// Dispatcher for asynchronous calls: it takes the Imap instance as object, a MethodId and
		/// the boxed arguments, and runs the matching Sync method. Arguments are cast by position,
		/// so the packed order must match each Sync signature exactly; a mismatched type throws
		/// InvalidCastException. Methods without a result return null.
		/// </summary>
		private static object RunSync(object obj, Enum id, object[] args)
		{
			Imap _this = (Imap)obj;
			
			switch ((MethodId)id)
			{
				case MethodId.ExecuteLocked:
					return _this.ExecuteLockedSync((string)args[0], (object[])args[1]);
				
				case MethodId.Connect:
					return _this.ConnectSync((string)args[0], (int)args[1], (TlsParameters)args[2], (SslMode)args[3]);
				
				case MethodId.Disconnect:
					return _this.DisconnectSync();
				
				case MethodId.Secure:
					_this.SecureSync((TlsParameters)args[0]);
					return null;
				
				case MethodId.Login:
					_this.LoginSync((ImapAuthentication)args[0]);
					return null;
				
				case MethodId.Login2:
					_this.LoginSync((GssApiProvider)args[0]);
					return null;
				
				case MethodId.Login3:
					_this.LoginSync((string)args[0], (string)args[1], (ImapAuthentication)args[2]);
					return null;
				
				case MethodId.CheckForUpdates:
					return _this.CheckForUpdatesSync((int)args[0]);
				
				case MethodId.FolderExists:
					return _this.FolderExistsSync((string)args[0]);
				
				case MethodId.GetFolderList:
					return _this.GetFolderListSync((string)args[0], (ImapFolderListMode)args[1], (bool)args[2]);
				
				case MethodId.UnselectFolder:
					_this.UnselectFolderSync((bool)args[0]);
					return null;
				
				case MethodId.SelectFolder:
					_this.SelectFolderSync((string)args[0], (bool)args[1]);
					return null;
				
				case MethodId.GetFolderInfo:
					return _this.GetFolderInfoSync((string)args[0]);
				
				case MethodId.RequestCheckpoint:
					_this.RequestCheckpointSync();
					return null;
				
				case MethodId.Purge:
					_this.PurgeSync((ImapMessageSet)args[0]);
					return null;
				
				case MethodId.Search:
					return _this.SearchSync((ImapMessageSet)args[0], (ImapListFields)args[1], (ImapSearchParameter[])args[2]);
				
				case MethodId.SetMessageFlags:
					_this.SetMessageFlagsSync((ImapMessageSet)args[0], (ImapFlagAction)args[1], (ImapMessageFlags)args[2], (string[])args[3]);
					return null;
				
				case MethodId.CopyMessage:
					return _this.CopyMessageSync((ImapMessageSet)args[0], (string)args[1]);
				
				case MethodId.StoreMessage:
					return _this.StoreMessageSync((string)args[0], (MimeMessage)args[1], (ImapMessageFlags)args[2], (string[])args[3]);
				
				case MethodId.StoreMessage2:
					return _this.StoreMessageSync((string)args[0], (MailMessage)args[1], (ImapMessageFlags)args[2], (string[])args[3]);
				
				case MethodId.StoreMessage3:
					return _this.StoreMessageSync((string)args[0], (string)args[1], (string)args[2], (string)args[3], (string)args[4], (ImapMessageFlags)args[5], (string[])args[6]);
				
				case MethodId.StoreMessage4:
					return _this.StoreMessageSync((string)args[0], (Stream)args[1], (ImapMessageFlags)args[2], (string[])args[3]);
				
				case MethodId.StoreRawMessage:
					return _this.StoreRawMessageSync((string)args[0], (Stream)args[1], (ImapMessageFlags)args[2], (MailDateTime)args[3], (string[])args[4]);
				
				case MethodId.StoreMessage5:
					return _this.StoreMessageSync((string)args[0], (string)args[1], (ImapMessageFlags)args[2], (string[])args[3]);
				
				case MethodId.SendCommand:
					_this.SendCommandSync((string)args[0], (object[])args[1]);
					return null;
				
				case MethodId.ReadResponse:
					return _this.ReadResponseSync();
				
				// These two cases accept the -1, -1 whole-message request as well as a range,
				// because both reach the same stream-based GetMessageSync.
				case MethodId.GetMessage:
					return _this.GetMessageSync((int)args[0], (Stream)args[1], (long)args[2], (int)args[3]);
				
				case MethodId.GetMessage2:
					return _this.GetMessageSync((string)args[0], (Stream)args[1], (long)args[2], (int)args[3]);
				
				case MethodId.GetMessage3:
					return _this.GetMessageSync((int)args[0], (string)args[1], (long)args[2], (int)args[3]);
				
				case MethodId.GetMessage4:
					return _this.GetMessageSync((string)args[0], (string)args[1], (long)args[2], (int)args[3]);
				
				case MethodId.GetMessage5:
					return _this.GetMessageSync((int)args[0], (string)args[1]);
				
				case MethodId.GetMessage6:
					return _this.GetMessageSync((string)args[0], (string)args[1]);
				
				case MethodId.GetMessages:
					_this.GetMessagesSync((ImapMessageSet)args[0], (ImapListFields)args[1], (Action<ImapMessage>)args[2]);
					return null;
				
				case MethodId.GetMimeMessage:
					return _this.GetMimeMessageSync((int)args[0]);
				
				case MethodId.GetMimeMessage2:
					return _this.GetMimeMessageSync((string)args[0]);
				
				case MethodId.GetMailMessage:
					return _this.GetMailMessageSync((int)args[0]);
				
				case MethodId.GetMailMessage2:
					return _this.GetMailMessageSync((string)args[0]);
				
				case MethodId.GetMessageHeaders:
					return _this.GetMessageHeadersSync((int)args[0], (Stream)args[1]);
				
				case MethodId.GetMessageHeaders2:
					return _this.GetMessageHeadersSync((string)args[0], (Stream)args[1]);
				
				// Expects an ImapMessageSet that is already built, not a sequence number or unique
				// ID, followed by the output stream and the failOnError flag.
				case MethodId.GetMessagePart:
					return _this.GetMessagePartSync((ImapMessageSet)args[0], (string)args[1], (Stream)args[2], (bool)args[3]);
				
				case MethodId.GetMessageList:
					return _this.GetMessageListSync((ImapMessageSet)args[0], (ImapListFields)args[1]);
				
				case MethodId.GetMessageInfo:
					return _this.GetMessageInfoSync((int)args[0], (ImapListFields)args[1]);
				
				case MethodId.GetMessageInfo2:
					return _this.GetMessageInfoSync((string)args[0], (ImapListFields)args[1]);
				
				// Reached for any id without a case here, including values added to MethodId
				// later.
				default:
					throw new InvalidOperationException("Invalid asynchronous method.");
			}
		}
	}
}
