/*
 * Exposes message retrieval on the IMAP session in two asynchronous styles: internal Begin/End
 * pairs and public Task methods. Both styles only validate arguments and pack them, in a fixed
 * order, into an object array tagged with a MethodId for StartAsync or StartTask. Each End method
 * passes the IAsyncResult to EndAsync together with every MethodId that may have started it, so
 * one End method serves both the sequence-number and unique-ID overloads, and then casts the
 * result. The same partial class also holds an X-MASTERAUTH login exchange, a raw ID command and a
 * debug log line naming the authentication method, all of which write to and read from the session
 * under its command tags.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Rebex.Mail;

namespace Rebex.Net
{
	public partial class Imap : NetworkSession, IValidatingCertificateEvent, IDisposable
	{
		/// <summary>
		/// The unique-ID overload runs under GetMailMessage2, and EndGetMailMessage also accepts
		/// results started under GetMailMessage.
		/// </summary>
		internal IAsyncResult BeginGetMailMessage(string uniqueId, AsyncCallback callback, object state)
		{
			return StartAsync(false, this, MethodId.GetMailMessage2, callback, state, new object[]
			{
				uniqueId
			});
		}

		public Task<Rebex.Mail.MailMessage> GetMailMessageAsync(string uniqueId, object state = null)
		{
			return StartTask<Rebex.Mail.MailMessage>(this, MethodId.GetMailMessage2, state, new object[]
			{
				uniqueId
			});
		}

		internal Rebex.Mail.MailMessage EndGetMailMessage(IAsyncResult asyncResult)
		{
			// EndAsync gets the operation name for its messages and both ids, so a result begun
			// under either id is accepted; the direct cast throws InvalidCastException if the
			// operation produced anything other than a MailMessage or null.
			return (Rebex.Mail.MailMessage)EndAsync(asyncResult, this, "GetMailMessage", new Enum[]
			{
				MethodId.GetMailMessage,
				MethodId.GetMailMessage2
			});
		}

		/// <summary>
		/// The stream is checked before StartAsync, so a null or non-writable stream makes this
		/// call throw before any operation starts.
		/// </summary>
		internal IAsyncResult BeginGetMessageHeaders(int sequenceNumber, Stream output, AsyncCallback callback, object state)
		{
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			return StartAsync(false, this, MethodId.GetMessageHeaders, callback, state, new object[]
			{
				sequenceNumber,
				output
			});
		}

		public Task<long> GetMessageHeadersAsync(int sequenceNumber, Stream output, object state = null)
		{
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			return StartTask<long>(this, MethodId.GetMessageHeaders, state, new object[]
			{
				sequenceNumber,
				output
			});
		}

		/// <summary>
		/// These are the same checks as in the sequence-number overload; the two forms differ only
		/// in MethodId.GetMessageHeaders2, since both pass a two-item array.
		/// </summary>
		internal IAsyncResult BeginGetMessageHeaders(string uniqueId, Stream output, AsyncCallback callback, object state)
		{
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			return StartAsync(false, this, MethodId.GetMessageHeaders2, callback, state, new object[]
			{
				uniqueId,
				output
			});
		}

		public Task<long> GetMessageHeadersAsync(string uniqueId, Stream output, object state = null)
		{
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			return StartTask<long>(this, MethodId.GetMessageHeaders2, state, new object[]
			{
				uniqueId,
				output
			});
		}

		/// <summary>
		/// Both header ids are accepted; the result is unboxed as long, so anything but a boxed
		/// long (including null) throws here.
		/// </summary>
		internal long EndGetMessageHeaders(IAsyncResult asyncResult)
		{
			return (long)EndAsync(asyncResult, this, "GetMessageHeaders", new Enum[]
			{
				MethodId.GetMessageHeaders,
				MethodId.GetMessageHeaders2
			});
		}

		/// <summary>
		/// All GetMessagePart overloads share one MethodId and first turn the number or unique ID
		/// into an ImapMessageSet. The last two items select the mode: null and false here ask for
		/// the part back as a byte array.
		/// </summary>
		internal IAsyncResult BeginGetMessagePart(int sequenceNumber, string partId, AsyncCallback callback, object state)
		{
			return StartAsync(false, this, MethodId.GetMessagePart, callback, state, new object[]
			{
				ImapMessageSet.Build(sequenceNumber),
				partId,
				null,
				false
			});
		}

		public Task<byte[]> GetMessagePartAsync(int sequenceNumber, string partId, object state = null)
		{
			return StartTask<byte[]>(this, MethodId.GetMessagePart, state, new object[]
			{
				ImapMessageSet.Build(sequenceNumber),
				partId,
				null,
				false
			});
		}

		internal IAsyncResult BeginGetMessagePart(string uniqueId, string partId, AsyncCallback callback, object state)
		{
			return StartAsync(false, this, MethodId.GetMessagePart, callback, state, new object[]
			{
				ImapMessageSet.Build(uniqueId),
				partId,
				null,
				false
			});
		}

		public Task<byte[]> GetMessagePartAsync(string uniqueId, string partId, object state = null)
		{
			return StartTask<byte[]>(this, MethodId.GetMessagePart, state, new object[]
			{
				ImapMessageSet.Build(uniqueId),
				partId,
				null,
				false
			});
		}

		/// <summary>
		/// The stream overloads pass the caller's stream and true where the byte-array overloads
		/// pass null and false.
		/// </summary>
		internal IAsyncResult BeginGetMessagePart(int sequenceNumber, string partId, Stream output, AsyncCallback callback, object state)
		{
			return StartAsync(false, this, MethodId.GetMessagePart, callback, state, new object[]
			{
				ImapMessageSet.Build(sequenceNumber),
				partId,
				output,
				true
			});
		}

		/// <summary>
		/// The Task is started as StartTask&lt;object&gt; but returned as a plain Task, so callers
		/// get no result value.
		/// </summary>
		public Task GetMessagePartAsync(int sequenceNumber, string partId, Stream output, object state = null)
		{
			return StartTask<object>(this, MethodId.GetMessagePart, state, new object[]
			{
				ImapMessageSet.Build(sequenceNumber),
				partId,
				output,
				true
			});
		}

		internal IAsyncResult BeginGetMessagePart(string uniqueId, string partId, Stream output, AsyncCallback callback, object state)
		{
			return StartAsync(false, this, MethodId.GetMessagePart, callback, state, new object[]
			{
				ImapMessageSet.Build(uniqueId),
				partId,
				output,
				true
			});
		}

		public Task GetMessagePartAsync(string uniqueId, string partId, Stream output, object state = null)
		{
			return StartTask<object>(this, MethodId.GetMessagePart, state, new object[]
			{
				ImapMessageSet.Build(uniqueId),
				partId,
				output,
				true
			});
		}

		/// <summary>
		/// Every overload ends here because only one id exists for parts; the direct cast lets a
		/// null result through as null and throws InvalidCastException for any other non-byte[]
		/// value.
		/// </summary>
		internal byte[] EndGetMessagePart(IAsyncResult asyncResult)
		{
			return (byte[])EndAsync(asyncResult, this, "GetMessagePart", new Enum[]
			{
				MethodId.GetMessagePart
			});
		}

		/// <summary>
		/// These are the IMAP LIST wildcard characters.
		/// </summary>
		private static readonly char[] FolderSpecials = new char[]
		{
			'*',
			'%'
		};

		private static readonly string[] ImapVersions = new string[]
		{
			"IMAP4",
			"IMAP4rev1"
		};

		/// <summary>
		/// fields is tested before messageSet, so when both are invalid the caller gets
		/// ArgumentException, not ArgumentNullException; a fields value of 0 means no flag is set.
		/// </summary>
		internal IAsyncResult BeginGetMessageList(ImapMessageSet messageSet, ImapListFields fields, AsyncCallback callback, object state)
		{
			if (fields == 0)
			{
				throw new ArgumentException("No fields specified.", "fields");
			}
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			return StartAsync(false, this, MethodId.GetMessageList, callback, state, new object[]
			{
				messageSet,
				fields
			});
		}

		public Task<ImapMessageCollection> GetMessageListAsync(ImapMessageSet messageSet, ImapListFields fields, object state = null)
		{
			if (fields == 0)
			{
				throw new ArgumentException("No fields specified.", "fields");
			}
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			return StartTask<ImapMessageCollection>(this, MethodId.GetMessageList, state, new object[]
			{
				messageSet,
				fields
			});
		}

		/// <summary>
		/// Without a message set the list covers ImapMessageSet.InternalAll, so only fields needs
		/// checking.
		/// </summary>
		internal IAsyncResult BeginGetMessageList(ImapListFields fields, AsyncCallback callback, object state)
		{
			if (fields == 0)
			{
				throw new ArgumentException("No fields specified.", "fields");
			}
			return StartAsync(false, this, MethodId.GetMessageList, callback, state, new object[]
			{
				ImapMessageSet.InternalAll,
				fields
			});
		}

		public Task<ImapMessageCollection> GetMessageListAsync(ImapListFields fields, object state = null)
		{
			if (fields == 0)
			{
				throw new ArgumentException("No fields specified.", "fields");
			}
			return StartTask<ImapMessageCollection>(this, MethodId.GetMessageList, state, new object[]
			{
				ImapMessageSet.InternalAll,
				fields
			});
		}

		internal ImapMessageCollection EndGetMessageList(IAsyncResult asyncResult)
		{
			return (ImapMessageCollection)EndAsync(asyncResult, this, "GetMessageList", new Enum[]
			{
				MethodId.GetMessageList
			});
		}

		/// <summary>
		/// There are no argument checks here; the sequence-number and unique-ID forms run under
		/// GetMessageInfo and GetMessageInfo2, and both end in EndGetMessageInfo.
		/// </summary>
		internal IAsyncResult BeginGetMessageInfo(int sequenceNumber, ImapListFields fields, AsyncCallback callback, object state)
		{
			return StartAsync(false, this, MethodId.GetMessageInfo, callback, state, new object[]
			{
				sequenceNumber,
				fields
			});
		}

		public Task<ImapMessageInfo> GetMessageInfoAsync(int sequenceNumber, ImapListFields fields, object state = null)
		{
			return StartTask<ImapMessageInfo>(this, MethodId.GetMessageInfo, state, new object[]
			{
				sequenceNumber,
				fields
			});
		}

		internal IAsyncResult BeginGetMessageInfo(string uniqueId, ImapListFields fields, AsyncCallback callback, object state)
		{
			return StartAsync(false, this, MethodId.GetMessageInfo2, callback, state, new object[]
			{
				uniqueId,
				fields
			});
		}

		public Task<ImapMessageInfo> GetMessageInfoAsync(string uniqueId, ImapListFields fields, object state = null)
		{
			return StartTask<ImapMessageInfo>(this, MethodId.GetMessageInfo2, state, new object[]
			{
				uniqueId,
				fields
			});
		}

		internal ImapMessageInfo EndGetMessageInfo(IAsyncResult asyncResult)
		{
			return (ImapMessageInfo)EndAsync(asyncResult, this, "GetMessageInfo", new Enum[]
			{
				MethodId.GetMessageInfo,
				MethodId.GetMessageInfo2
			});
		}

		/// <summary>
		/// Applies the two patches in this order by calling their Require methods.
		/// </summary>
		public void DiRequireAllPatches()
		{
			DiRequireLoginInternalPatchForKerioMasterAuth();
			ImapFolder.DiRequireImapInboxFolderNamePatch();
		}

		public void DiYahooHack()
		{
			// The session lock is held for the whole exchange so that no other command can write
			// between this request and its response; finally releases it even when reading fails.
			Lock();
			try
			{
				// The tag comes from GetNextCommandId and the line is written with WriteLine
				// directly, so the tag sent and the tag ReadResponse waits for are the same
				// string.
				string tag = GetNextCommandId();
				WriteLine(tag + " ID (\"GUID\" \"1\")");
				// ImapResponseKind.Command reads up to the tagged completion for this tag, and
				// ProcessResponse then judges that response under the name ID.
				ProcessResponse("ID", ReadResponse("ID", ImapResponseKind.Command, tag, false));
			}
			catch (Exception e)
			{
				// ProcessException sees the error first; the bare throw then rethrows it with its
				// original stack trace.
				ProcessException(e);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Logs in through the X-MASTERAUTH challenge using the given password, then switches to
		/// userName with X-SETUSER and returns the X-SETUSER response. X-SETUSER is sent only after
		/// the first command's tagged response has been processed, so a rejected login stops at
		/// that ProcessResponse call.
		/// </summary>
		private ImapResponse DiAuthenticateKerioMasterAuth(string userName, string password)
		{
			string command = "X-MASTERAUTH";
			string tag = WriteCommand(command);
			// The first reply is read as a continuation, and its Description serves as the nonce.
			ImapResponse response = ReadResponse(command, ImapResponseKind.Continuation, tag, false);
			ProcessResponse(command, response);

			string nonce = response.Description;
			// The answer is the MD5 hash of the nonce followed by the password, encoded with the
			// session's _encoding and written as lower-case hex with no separators. For example,
			// BitConverter renders bytes 0xAB and 0x01 as AB-01, Replace drops the dash, and the
			// invariant-culture ToLower gives ab01; a 16-byte hash yields 32 characters.
			string tag2 = System.BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(_encoding.GetBytes(nonce + password))).Replace("-", "").ToLower(CultureInfo.InvariantCulture);
			// This is written as a bare line with no tag because it answers the continuation.
			WriteLine(tag2);
			// The tagged completion of X-MASTERAUTH still carries the original tag;
			// ProcessResponse gets null as the command name for this step.
			response = ReadResponse(command, ImapResponseKind.Command, tag, false);
			ProcessResponse(null, response);

			command = "X-SETUSER";
			// WriteCommand returns the new tag, so the next read waits for the X-SETUSER
			// completion and not the earlier one.
			tag = WriteCommand(command, userName);
			response = ReadResponse(command, ImapResponseKind.Command, tag, false);
			ProcessResponse(command, response);
			return response;
		}

		private void DiLogAuthenticationMethod(ImapAuthentication method)
		{
			// GetEnumName returns null for a value not defined in ImapAuthentication, which
			// String.Format prints as empty text; the line ends in CRLF and is logged at Debug
			// level as UTF-8 bytes.
			byte[] info = Encoding.UTF8.GetBytes(String.Format("Performing authentication using ImapAuthentication.{0}\r\n", typeof (ImapAuthentication).GetEnumName(method)));
			Log(LogLevel.Debug, "Info", "Debug Info", info, 0, info.Length);
		}

		/// <summary>
		/// Identifies each asynchronous operation for StartAsync, StartTask and EndAsync, with
		/// values assigned implicitly from 0 in declaration order. In the overloads shown in this
		/// class, a suffixed name such as GetMessageHeaders2 marks the unique-ID form of the same
		/// operation.
		/// </summary>
		private enum MethodId
		{
			ExecuteLocked,
			Connect,
			Disconnect,
			Secure,
			Login,
			Login2,
			Login3,
			CheckForUpdates,
			FolderExists,
			GetFolderList,
			UnselectFolder,
			SelectFolder,
			GetFolderInfo,
			RequestCheckpoint,
			Purge,
			Search,
			SetMessageFlags,
			CopyMessage,
			StoreMessage,
			StoreMessage2,
			StoreMessage3,
			StoreMessage4,
			StoreRawMessage,
			StoreMessage5,
			SendCommand,
			ReadResponse,
			GetMessage,
			GetMessage2,
			GetMessage3,
			GetMessage4,
			GetMessage5,
			GetMessage6,
			GetMessages,
			GetMimeMessage,
			GetMimeMessage2,
			GetMailMessage,
			GetMailMessage2,
			GetMessageHeaders,
			GetMessageHeaders2,
			GetMessagePart,
			GetMessageList,
			GetMessageInfo,
			GetMessageInfo2
		}

		/// <summary>
		/// TOutput is covariant, so a delegate returning a derived type can be used where a base
		/// return type is expected.
		/// </summary>
		private delegate TOutput Transform<out TOutput, TInput>(TInput source);
	}
}
