/*
 * Starts IMAP client operations in two styles: internal Begin/End pairs that return IAsyncResult,
 * and public methods that return Task. Each starter first checks its arguments on the calling
 * thread. It then hands StartAsync or StartTask a MethodId and a positional object array, and the
 * matching End method passes the accepted ids to EndAsync and casts the object it receives to the
 * result type. Overloads that take a sequence number or a unique ID wrap it with
 * ImapMessageSet.Build, and delete and undelete are both expressed as a SetMessageFlags change to
 * the Deleted flag. A Begin method and its Task twin build the same array for the same MethodId,
 * so a layout change must be made in both.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Net
{
	/// <summary>
	/// Represents the <see href="http://tools.ietf.org/html/rfc3501">IMAP</see> client.
	/// </summary>
	public partial class Imap : NetworkSession, IValidatingCertificateEvent, IDisposable
	{
		/// <summary>
		///  Copies messages to the specified destination mailbox asynchronously.
		/// </summary>
		/// <param name="messageSet"> The set of messages to copy. </param>
		/// <param name="destinationFolder"> The destination mailbox. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when retrieving the result is
		///  completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginCopyMessage(ImapMessageSet messageSet, string destinationFolder, AsyncCallback callback, object state)
		{
			// The checks run before StartAsync, and this method is not itself asynchronous. A null
			// set, a null folder or an empty folder name therefore throws straight to the caller,
			// and no operation is started and no IAsyncResult is returned. Only the set reference
			// is tested, so a set object that selects no messages is not refused here.
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			if (destinationFolder == null)
			{
				throw new ArgumentNullException("destinationFolder");
			}
			// Zero length is tested apart from null so the caller gets ArgumentException rather
			// than ArgumentNullException. Whitespace is not trimmed, so a name such as a single
			// space has Length 1 and passes.
			if (destinationFolder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "destinationFolder");
			}
			// The set is the first element and the folder the second. CopyMessageAsync sends the
			// same two elements under the same MethodId.CopyMessage, so both call styles reach one
			// operation, and reordering this array without changing the Task form would split
			// them.
			return this.StartAsync(false, this, Imap.MethodId.CopyMessage, callback, state, new object[]
			{
				messageSet,
				destinationFolder
			});
		}

		/// <summary>
		///  Copies messages to the specified destination mailbox asynchronously.
		/// </summary>
		/// <param name="messageSet"> The set of messages to copy. </param>
		/// <param name="destinationFolder"> The destination mailbox. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<ImapCopyResult> CopyMessageAsync(ImapMessageSet messageSet, string destinationFolder, object state = null)
		{
			// Repeats the checks of BeginCopyMessage, because each form starts the operation
			// directly instead of calling the other, so the two lists must be kept in step by
			// hand. Since the method is not marked async, a failed check throws from this call
			// itself rather than from awaiting the returned task.
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			if (destinationFolder == null)
			{
				throw new ArgumentNullException("destinationFolder");
			}
			if (destinationFolder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "destinationFolder");
			}
			// StartTask is typed with ImapCopyResult, the same type EndCopyMessage casts to, so
			// both styles deliver the copy result in one shape.
			return this.StartTask<ImapCopyResult>(this, Imap.MethodId.CopyMessage, state, new object[]
			{
				messageSet,
				destinationFolder
			});
		}

		/// <summary>
		///  Copies messages to the specified destination mailbox asynchronously.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to copy. </param>
		/// <param name="destinationFolder"> The destination mailbox. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when retrieving the result is
		///  completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginCopyMessage(int sequenceNumber, string destinationFolder, AsyncCallback callback, object state)
		{
			// Wraps the single number in a set and forwards it, so the folder checks of the
			// message-set overload still apply. For example, sequence number 7 with folder
			// "Archive" becomes BeginCopyMessage(ImapMessageSet.Build(7), "Archive", callback,
			// state). Build runs before those checks, so an exception from Build is raised before
			// the folder is examined.
			return this.BeginCopyMessage(ImapMessageSet.Build(sequenceNumber), destinationFolder, callback, state);
		}

		/// <summary>
		///  Copies messages to the specified destination mailbox asynchronously.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to copy. </param>
		/// <param name="destinationFolder"> The destination mailbox. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<ImapCopyResult> CopyMessageAsync(int sequenceNumber, string destinationFolder, object state = null)
		{
			// Forwards to the message-set overload, so a null or empty destinationFolder is
			// rejected there, after Build has already been called on the number.
			return this.CopyMessageAsync(ImapMessageSet.Build(sequenceNumber), destinationFolder, state);
		}

		/// <summary>
		///  Copies messages to the specified destination mailbox asynchronously.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to copy. </param>
		/// <param name="destinationFolder"> The destination mailbox. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when retrieving the result is
		///  completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginCopyMessage(string uniqueId, string destinationFolder, AsyncCallback callback, object state)
		{
			// The overload is chosen by the static type of the identifier. The string "42" picks
			// this unique-ID form and the int 42 picks the sequence-number form, but both reach
			// MethodId.CopyMessage through Build and differ only in the set they produce.
			return this.BeginCopyMessage(ImapMessageSet.Build(uniqueId), destinationFolder, callback, state);
		}

		/// <summary>
		///  Copies messages to the specified destination mailbox asynchronously.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to copy. </param>
		/// <param name="destinationFolder"> The destination mailbox. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<ImapCopyResult> CopyMessageAsync(string uniqueId, string destinationFolder, object state = null)
		{
			// As with the sequence-number form, any exception from Build on the identifier comes
			// before the folder checks in the forwarded call.
			return this.CopyMessageAsync(ImapMessageSet.Build(uniqueId), destinationFolder, state);
		}

		/// <summary>
		///  Completes an asynchronous operation started by <see cref="M:Rebex.Net.Imap.BeginCopyMessage(Rebex.Net.ImapMessageSet,System.String,System.AsyncCallback,System.Object)"></see>.
		/// </summary>
		/// <param name="asyncResult"> An <see cref="System.IAsyncResult"></see> instance returned by an earlier call to the <see cref="M:Rebex.Net.Imap.BeginCopyMessage(Rebex.Net.ImapMessageSet,System.String,System.AsyncCallback,System.Object)"></see> method. </param>
		/// <returns> An object that contains the result of the <see cref="M:Rebex.Net.Imap.BeginCopyMessage(Rebex.Net.ImapMessageSet,System.String,System.AsyncCallback,System.Object)"></see> operation. </returns>
		internal ImapCopyResult EndCopyMessage(IAsyncResult asyncResult)
		{
			// Accepts only MethodId.CopyMessage, which every copy overload starts with, so any
			// BeginCopyMessage result can be ended here. The returned object is cast, not
			// converted, so anything other than an ImapCopyResult (or null) would raise
			// InvalidCastException at this line.
			return (ImapCopyResult)this.EndAsync(asyncResult, this, "CopyMessage", new Enum[]
			{
				Imap.MethodId.CopyMessage
			});
		}

		/// <summary>
		///  Adds a message to the specified mailbox. The contents is represented by a <see cref="Rebex.Mime.MimeMessage"></see> class.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="message"> The message to store. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreMessage(string folder, MimeMessage message, ImapMessageFlags flags, string[] keywords, AsyncCallback callback, object state)
		{
			// Checks the folder before the message, so when both are null the caller sees the
			// folder error. flags and keywords are not checked, and keywords may be null, which is
			// exactly what the shorter overloads without a keywords parameter pass.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			// A folder of zero length is refused separately from null, mirroring the copy methods,
			// so every starter that takes a mailbox name reports an empty name with
			// ArgumentException.
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			// The four elements are folder, message, flags and keywords, in that order, under
			// MethodId.StoreMessage. The MailMessage overload uses the same order under
			// StoreMessage2, so it is the id, not the array, that tells which message type sits in
			// the second slot.
			return this.StartAsync(false, this, Imap.MethodId.StoreMessage, callback, state, new object[]
			{
				folder,
				message,
				flags,
				keywords
			});
		}

		/// <summary>
		///  Adds a message to the specified mailbox asynchronously . The contents is represented by a <see cref="Rebex.Mime.MimeMessage"></see> class.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="message"> The message to store. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<string> StoreMessageAsync(string folder, MimeMessage message, ImapMessageFlags flags, string[] keywords, object state = null)
		{
			// Same checks in the same order as the Begin form. The task from StartTask is returned
			// without awaiting, so argument errors appear at the call site and not when the task
			// is observed.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			// Typed string to match the cast in EndStoreMessage, so both styles hand back the
			// stored message's identifier in the same form, including the null case.
			return this.StartTask<string>(this, Imap.MethodId.StoreMessage, state, new object[]
			{
				folder,
				message,
				flags,
				keywords
			});
		}

		/// <summary>
		///  Adds a message to the specified mailbox. The contents is represented by a <see cref="Rebex.Mail.MailMessage"></see> class.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="message"> The message to store. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreMessage(string folder, MailMessage message, ImapMessageFlags flags, string[] keywords, AsyncCallback callback, object state)
		{
			// Mirrors the MimeMessage overload check for check. Only the message parameter type
			// and the MethodId differ, so a change to one set of checks should be carried to the
			// other.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			// StoreMessage2 is the id that marks the second element as a MailMessage. Reusing
			// StoreMessage here would pair a MailMessage with the id used for MimeMessage arrays.
			return this.StartAsync(false, this, Imap.MethodId.StoreMessage2, callback, state, new object[]
			{
				folder,
				message,
				flags,
				keywords
			});
		}

		/// <summary>
		///  Adds a message to the specified mailbox asynchronously . The contents is represented by a <see cref="Rebex.Mail.MailMessage"></see> class.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="message"> The message to store. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<string> StoreMessageAsync(string folder, MailMessage message, ImapMessageFlags flags, string[] keywords, object state = null)
		{
			// Task twin of the MailMessage Begin overload, with identical guards, so the two
			// styles refuse the same inputs with the same exception types.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			// Same four-element layout and the same StoreMessage2 id as BeginStoreMessage with a
			// MailMessage, so an awaited call and a Begin/End call start the same operation.
			return this.StartTask<string>(this, Imap.MethodId.StoreMessage2, state, new object[]
			{
				folder,
				message,
				flags,
				keywords
			});
		}

		/// <summary>
		///  Adds a message to the specified mailbox. The method builds a message from the specified parameters.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="from"> One or more e-mail addresses separated by a semicolon. If more than one email address is specified,
		///  MimeException is thrown. </param>
		/// <param name="to"> One or more email addresses separated by semicolons. </param>
		/// <param name="subject"> The subject of message. </param>
		/// <param name="body"> The body text of message. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreMessage(string folder, string from, string to, string subject, string body, ImapMessageFlags flags, string[] keywords, AsyncCallback callback, object state)
		{
			// Only the folder is checked. from, to, subject and body go into the array exactly as
			// given, null included, so this method itself never rejects a sender list with several
			// addresses, whatever later steps do with it.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			// Seven elements in order folder, from, to, subject, body, flags, keywords under
			// StoreMessage3. This is the only store layout that is not four elements long, which
			// is one reason it has an id of its own.
			return this.StartAsync(false, this, Imap.MethodId.StoreMessage3, callback, state, new object[]
			{
				folder,
				from,
				to,
				subject,
				body,
				flags,
				keywords
			});
		}

		/// <summary>
		///  Adds a message to the specified mailbox asynchronously. The method builds a message from the specified parameters.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="from"> One or more email addresses separated by a semicolon. If more than one email address is specified,
		///  MimeException is thrown. </param>
		/// <param name="to"> One or more email addresses separated by semicolons. </param>
		/// <param name="subject"> The subject of the message. </param>
		/// <param name="body"> The body text of the message. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<string> StoreMessageAsync(string folder, string from, string to, string subject, string body, ImapMessageFlags flags, string[] keywords, object state = null)
		{
			// Task form of the message-building store. It keeps the same single folder check, so
			// null or empty from, to, subject or body values pass through here as well.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			// The seven elements must match the Begin form in both count and order, since
			// StoreMessage3 identifies this layout in either call style.
			return this.StartTask<string>(this, Imap.MethodId.StoreMessage3, state, new object[]
			{
				folder,
				from,
				to,
				subject,
				body,
				flags,
				keywords
			});
		}

		/// <summary>
		///  Adds the message to the specified mailbox from the specified stream.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="input"> The source stream. The data starting from the current stream position to the end of the stream will be stored to the destination mailbox. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreMessage(string folder, Stream input, ImapMessageFlags flags, string[] keywords, AsyncCallback callback, object state)
		{
			// The stream is checked only for null. It is not rewound, and its readability and
			// length are not tested here, unlike in StoreRawMessage, so a stream that has already
			// been partly read goes in as it stands.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			// StoreMessage4 marks the second element as a Stream. The caller keeps ownership of
			// input, and nothing in this method closes or disposes it.
			return this.StartAsync(false, this, Imap.MethodId.StoreMessage4, callback, state, new object[]
			{
				folder,
				input,
				flags,
				keywords
			});
		}

		/// <summary>
		///  Adds the message to the specified mailbox from the specified stream asynchronously.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="input"> The source stream. The data starting from the current stream position to the end of the stream will be stored to the destination mailbox. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<string> StoreMessageAsync(string folder, Stream input, ImapMessageFlags flags, string[] keywords, object state = null)
		{
			// Task twin of the stream store with the same three guards, in the same order as the
			// Begin form.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			// Same four-element array under StoreMessage4, so the awaited and Begin/End forms are
			// interchangeable for stream input.
			return this.StartTask<string>(this, Imap.MethodId.StoreMessage4, state, new object[]
			{
				folder,
				input,
				flags,
				keywords
			});
		}

		/// <summary>
		///  Adds the message to the specified mailbox from the specified file.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="path"> The source file containing the message. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreMessage(string folder, string path, ImapMessageFlags flags, string[] keywords, AsyncCallback callback, object state)
		{
			// path is checked for null but, unlike folder, not for zero length, so an empty path
			// gets past this method. Existence of the file is not checked here either.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			// StoreMessage5 marks the second element as a file path string. This is what separates
			// it from the string-built message of StoreMessage3, whose second element is also a
			// string.
			return this.StartAsync(false, this, Imap.MethodId.StoreMessage5, callback, state, new object[]
			{
				folder,
				path,
				flags,
				keywords
			});
		}

		/// <summary>
		///  Adds the message to the specified mailbox from the specified file asynchronously.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="path"> The source file containing the message. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<string> StoreMessageAsync(string folder, string path, ImapMessageFlags flags, string[] keywords, object state = null)
		{
			// Task twin of the file store. The guards are the same, so an empty path passes here
			// too.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			// Four elements under StoreMessage5, matching the Begin form, so the path is read by
			// the same operation in either style.
			return this.StartTask<string>(this, Imap.MethodId.StoreMessage5, state, new object[]
			{
				folder,
				path,
				flags,
				keywords
			});
		}

		/// <summary>
		///  Adds a message to the specified mailbox. The contents is represented by a <see cref="Rebex.Mime.MimeMessage"></see> class.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="message"> The message to store. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreMessage(string folder, MimeMessage message, ImapMessageFlags flags, AsyncCallback callback, object state)
		{
			// Supplies null keywords and forwards to the six-argument MimeMessage overload, which
			// performs every check. The null literal resolves to the string[] keywords slot
			// because message is statically typed MimeMessage.
			return this.BeginStoreMessage(folder, message, flags, null, callback, state);
		}

		/// <summary>
		///  Adds a message to the specified mailbox asynchronously . The contents is represented by a <see cref="Rebex.Mime.MimeMessage"></see> class.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="message"> The message to store. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<string> StoreMessageAsync(string folder, MimeMessage message, ImapMessageFlags flags, object state = null)
		{
			// Same shortcut for the Task style: keywords become null and all checks run in the
			// MimeMessage StoreMessageAsync overload.
			return this.StoreMessageAsync(folder, message, flags, null, state);
		}

		/// <summary>
		///  Adds a message to the specified mailbox. The contents is represented by a <see cref="Rebex.Mail.MailMessage"></see> class.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="message"> The message to store. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreMessage(string folder, MailMessage message, ImapMessageFlags flags, AsyncCallback callback, object state)
		{
			// Because message is typed MailMessage, the call binds to the MailMessage overload and
			// therefore starts StoreMessage2, not StoreMessage.
			return this.BeginStoreMessage(folder, message, flags, null, callback, state);
		}

		/// <summary>
		///  Adds a message to the specified mailbox. The method builds a message from the specified parameters.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="from"> One or more e-mail addresses separated by a semicolon. If more than one email address is specified,
		///  MimeException is thrown. </param>
		/// <param name="to"> One or more email addresses separated by semicolons. </param>
		/// <param name="subject"> The subject of message. </param>
		/// <param name="body"> The body text of message. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreMessage(string folder, string from, string to, string subject, string body, ImapMessageFlags flags, AsyncCallback callback, object state)
		{
			// Passes null keywords into the nine-argument overload. With nine arguments it can
			// only bind to the message-building form, so StoreMessage3 is started after the folder
			// check.
			return this.BeginStoreMessage(folder, from, to, subject, body, flags, null, callback, state);
		}

		/// <summary>
		///  Adds the message to the specified mailbox from the specified stream.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="input"> The source stream. The data starting from the current stream position to the end of the stream will be stored to the destination mailbox. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreMessage(string folder, Stream input, ImapMessageFlags flags, AsyncCallback callback, object state)
		{
			// Forwards with null keywords to the stream overload, which checks folder and input.
			// The Stream type of input selects that overload over the path one.
			return this.BeginStoreMessage(folder, input, flags, null, callback, state);
		}

		/// <summary>
		///  Adds the message to the specified mailbox from the specified file.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="path"> The source file containing the message. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreMessage(string folder, string path, ImapMessageFlags flags, AsyncCallback callback, object state)
		{
			// Here path is typed string, so the six-argument call binds to the file overload
			// (StoreMessage5) and not to the string-built one, which needs more arguments.
			return this.BeginStoreMessage(folder, path, flags, null, callback, state);
		}

		/// <summary>
		///  Completes an asynchronous operation started by any of the <c>BeginStoreMessage()</c> method.
		/// </summary>
		/// <param name="asyncResult"> An <see cref="System.IAsyncResult"></see> instance returned by any of the <c>BeginStoreMessage()</c> methods. </param>
		/// <returns> The unique identifier (<c>UID</c>) of a stored message or <c>null</c> when the message identifier is not available. </returns>
		internal string EndStoreMessage(IAsyncResult asyncResult)
		{
			// Lists all five store ids, so a result from any BeginStoreMessage overload
			// (MimeMessage, MailMessage, built strings, stream or file) can be ended here.
			// StoreRawMessage is not in the list and must be ended with EndStoreRawMessage.
			return (string)this.EndAsync(asyncResult, this, "StoreMessage", new Enum[]
			{
				Imap.MethodId.StoreMessage,
				Imap.MethodId.StoreMessage2,
				Imap.MethodId.StoreMessage3,
				Imap.MethodId.StoreMessage4,
				Imap.MethodId.StoreMessage5
			});
		}

		/// <summary>
		///  Adds a raw message to the specified mailbox from the specified stream.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="input"> The source stream. The data starting from the current stream position to the end of the stream will
		///  be stored to the destination mailbox. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="internalDate"> The date and time to use as the internal date of the message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreRawMessage(string folder, Stream input, ImapMessageFlags flags, MailDateTime internalDate, string[] keywords, AsyncCallback callback, object state)
		{
			// The raw store checks more than the stream store: internalDate is required, and the
			// stream must report a length that fits an int. flags and keywords are still passed
			// unchecked.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			// A null internalDate is refused, so there is no default date, and every raw store
			// call has to supply one.
			if (internalDate == null)
			{
				throw new ArgumentNullException("internalDate");
			}
			// Compares the whole stream Length, not the bytes left after Position, with
			// Int32.MaxValue (2,147,483,647). A 3 GiB stream (3,221,225,472 bytes) throws, and so
			// does a 2,147,483,648-byte stream positioned at 1 even though only 2,147,483,647
			// bytes remain. Because Length is read, a stream that cannot report its length fails
			// at this point instead of inside the operation.
			if (input.Length > 2147483647L)
			{
				throw new InvalidOperationException("Stream is too long.");
			}
			// Five elements, in order folder, input, flags, internalDate, keywords. internalDate
			// sits between flags and keywords, unlike the four-element store layouts.
			return this.StartAsync(false, this, Imap.MethodId.StoreRawMessage, callback, state, new object[]
			{
				folder,
				input,
				flags,
				internalDate,
				keywords
			});
		}

		/// <summary>
		///  Adds a raw message to the specified mailbox from the specified stream asynchronously.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="input"> The source stream. The data starting from the current stream position to the end of the stream will be stored to the destination mailbox. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="internalDate"> The date and time to use as the internal date of the message. </param>
		/// <param name="keywords"> The keywords to associate with the specified message. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<string> StoreRawMessageAsync(string folder, Stream input, ImapMessageFlags flags, MailDateTime internalDate, string[] keywords, object state = null)
		{
			// Task twin of the raw store. All five guards appear in the same order, so the two
			// styles reject the same inputs in the same sequence.
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			if (internalDate == null)
			{
				throw new ArgumentNullException("internalDate");
			}
			// Same Int32.MaxValue limit on the total stream length as the Begin form. For example,
			// a 100-byte stream passes and a 2,147,483,648-byte stream does not.
			if (input.Length > 2147483647L)
			{
				throw new InvalidOperationException("Stream is too long.");
			}
			// Same five-element array under StoreRawMessage, typed string like
			// EndStoreRawMessage's cast.
			return this.StartTask<string>(this, Imap.MethodId.StoreRawMessage, state, new object[]
			{
				folder,
				input,
				flags,
				internalDate,
				keywords
			});
		}

		/// <summary>
		///  Adds a raw message to the specified mailbox from the specified stream.
		/// </summary>
		/// <param name="folder"> The destination mailbox. </param>
		/// <param name="input"> The source stream. The data starting from the current stream position to the end of the stream will
		///  be stored to the destination mailbox. </param>
		/// <param name="flags"> Message flags to set to the newly added message. </param>
		/// <param name="internalDate"> The date and time to use as the internal date of the message. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginStoreRawMessage(string folder, Stream input, ImapMessageFlags flags, MailDateTime internalDate, AsyncCallback callback, object state)
		{
			// Supplies null keywords and forwards. The internalDate and stream-length checks
			// therefore still run in the seven-argument overload.
			return this.BeginStoreRawMessage(folder, input, flags, internalDate, null, callback, state);
		}

		/// <summary>
		///  Completes an asynchronous operation started by the <see cref="M:Rebex.Net.Imap.BeginStoreRawMessage(System.String,System.IO.Stream,Rebex.Net.ImapMessageFlags,Rebex.Mime.Headers.MailDateTime,System.AsyncCallback,System.Object)"></see> method.
		/// </summary>
		/// <param name="asyncResult"> An <see cref="System.IAsyncResult"></see> instance returned by an earlier call to the <see cref="M:Rebex.Net.Imap.BeginStoreRawMessage(System.String,System.IO.Stream,Rebex.Net.ImapMessageFlags,Rebex.Mime.Headers.MailDateTime,System.AsyncCallback,System.Object)"></see> method. </param>
		/// <returns> An unique identifier (<c>UID</c>) of a stored message or <c>null</c> when the message identifier is not available. </returns>
		internal string EndStoreRawMessage(IAsyncResult asyncResult)
		{
			// Accepts only StoreRawMessage. An IAsyncResult from a BeginStoreMessage overload is
			// not covered by this list, and a raw-store result is not covered by EndStoreMessage's
			// list.
			return (string)this.EndAsync(asyncResult, this, "StoreRawMessage", new Enum[]
			{
				Imap.MethodId.StoreRawMessage
			});
		}

		/// <summary>
		///  Sends the raw command. Use this method to send any command that is not supported by other <c>Imap</c> methods.
		/// </summary>
		/// <param name="command"> Command to send. </param>
		/// <param name="parameters"> Parameters to append to the command. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginSendCommand(string command, object[] parameters, AsyncCallback callback, object state)
		{
			// command must be non-null and non-empty, while parameters need only be non-null. An
			// empty array is accepted, so a command without arguments is started by passing new
			// object[0].
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			if (command.Length == 0)
			{
				throw new ArgumentException("Command has zero length.", "command");
			}
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}
			// The whole parameters array travels as a single element, so this argument array
			// always has exactly two entries, however many parameters the command carries.
			return this.StartAsync(false, this, Imap.MethodId.SendCommand, callback, state, new object[]
			{
				command,
				parameters
			});
		}

		/// <summary>
		///  Sends the raw command. Use this method to send any command that is not supported by other <c>Imap</c> methods.
		/// </summary>
		/// <param name="command"> Command to send. </param>
		/// <param name="parameters"> Parameters to append to the command. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task SendCommandAsync(string command, object[] parameters, object state = null)
		{
			// Returns plain Task although it starts an object-typed task, so callers see
			// completion and exceptions but no value. Any reply content has to be obtained with
			// ReadResponseAsync.
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			if (command.Length == 0)
			{
				throw new ArgumentException("Command has zero length.", "command");
			}
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}
			// StartTask<object> is used because SendCommand produces no typed result. The
			// Task<object> converts implicitly to the Task return type.
			return this.StartTask<object>(this, Imap.MethodId.SendCommand, state, new object[]
			{
				command,
				parameters
			});
		}

		/// <summary>
		///  Completes an asynchronous operation started by <see cref="M:Rebex.Net.Imap.BeginSendCommand(System.String,System.Object[],System.AsyncCallback,System.Object)"></see>.
		/// </summary>
		/// <param name="asyncResult"> An <see cref="System.IAsyncResult"></see> instance returned by an earlier call to the <see cref="M:Rebex.Net.Imap.BeginSendCommand(System.String,System.Object[],System.AsyncCallback,System.Object)"></see> method. </param>
		internal void EndSendCommand(IAsyncResult asyncResult)
		{
			// The result of EndAsync is discarded. The call still completes the operation and
			// surfaces its outcome through whatever EndAsync does with the IAsyncResult.
			this.EndAsync(asyncResult, this, "SendCommand", new Enum[]
			{
				Imap.MethodId.SendCommand
			});
		}

		/// <summary>
		///  Reads the raw server response. Use this method after you use <see cref="M:Rebex.Net.Imap.SendCommand(System.String,System.Object[])"></see>.
		/// </summary>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginReadResponse(AsyncCallback callback, object state)
		{
			// Takes no input, so the argument array is empty. Reading is a separate operation from
			// sending, so a caller issues SendCommand first and then this to collect the reply.
			return this.StartAsync(false, this, Imap.MethodId.ReadResponse, callback, state, new object[0]);
		}

		/// <summary>
		///  Reads the raw server response. Use this method after you use <see cref="M:Rebex.Net.Imap.SendCommand(System.String,System.Object[])"></see>.
		/// </summary>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<ImapResponse> ReadResponseAsync(object state = null)
		{
			// Task twin of BeginReadResponse, with the same empty array and the ImapResponse type
			// that EndReadResponse casts to.
			return this.StartTask<ImapResponse>(this, Imap.MethodId.ReadResponse, state, new object[0]);
		}

		/// <summary>
		///  Completes an asynchronous operation started by the <see cref="M:Rebex.Net.Imap.BeginReadResponse(System.AsyncCallback,System.Object)"></see> method.
		/// </summary>
		/// <param name="asyncResult"> An <see cref="System.IAsyncResult"></see> instance returned by an earlier call to the <see cref="M:Rebex.Net.Imap.BeginReadResponse(System.AsyncCallback,System.Object)"></see> method. </param>
		/// <returns> An object that contains the result of the operation. </returns>
		internal ImapResponse EndReadResponse(IAsyncResult asyncResult)
		{
			// Casts to ImapResponse, so both styles return the same response object type for a raw
			// read.
			return (ImapResponse)this.EndAsync(asyncResult, this, "ReadResponse", new Enum[]
			{
				Imap.MethodId.ReadResponse
			});
		}

		/// <summary>
		///  Sets the <c>Deleted</c> flag of messages in the specified message set to mark them for deletion.
		/// </summary>
		/// <param name="messageSet"> The set of messages to delete. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginDeleteMessage(ImapMessageSet messageSet, AsyncCallback callback, object state)
		{
			// Deleting is a flag change. The array is set, ImapFlagAction.Add,
			// ImapMessageFlags.Deleted and a null fourth element under SetMessageFlags. Under IMAP
			// the message stays in the mailbox marked \Deleted, and nothing in this file expunges
			// it.
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			// Add leaves any other flags on the messages unchanged and only adds Deleted. The null
			// fourth element passes no keywords to the flag operation.
			return this.StartAsync(false, this, Imap.MethodId.SetMessageFlags, callback, state, new object[]
			{
				messageSet,
				ImapFlagAction.Add,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Sets the <c>Deleted</c> flag of messages in the specified message set to mark them for deletion asynchronously.
		/// </summary>
		/// <param name="messageSet"> The set of messages to delete. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task DeleteMessageAsync(ImapMessageSet messageSet, object state = null)
		{
			// Task twin of the message-set delete, with the same null guard. The set must be
			// non-null, but it is not otherwise inspected.
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			// Same four elements as the Begin form. Using ImapFlagAction.Remove here instead would
			// turn this into an undelete, since both share SetMessageFlags.
			return this.StartTask<object>(this, Imap.MethodId.SetMessageFlags, state, new object[]
			{
				messageSet,
				ImapFlagAction.Add,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Sets the <c>Deleted</c> flag of a message to mark it for deletion.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to delete. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginDeleteMessage(int sequenceNumber, AsyncCallback callback, object state)
		{
			// Builds the set inline instead of forwarding to the message-set overload, so this
			// path has no argument check of its own before ImapMessageSet.Build.
			return this.StartAsync(false, this, Imap.MethodId.SetMessageFlags, callback, state, new object[]
			{
				ImapMessageSet.Build(sequenceNumber),
				ImapFlagAction.Add,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Sets the <c>Deleted</c> flag of a message to mark it for deletion asynchronously.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to delete. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task DeleteMessageAsync(int sequenceNumber, object state = null)
		{
			// Task form of the sequence-number delete. Build is called while the array is being
			// created, before StartTask, so any exception it raises comes from this call.
			return this.StartTask<object>(this, Imap.MethodId.SetMessageFlags, state, new object[]
			{
				ImapMessageSet.Build(sequenceNumber),
				ImapFlagAction.Add,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Sets the <c>Deleted</c> flag of a message to mark it for deletion.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to delete. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginDeleteMessage(string uniqueId, AsyncCallback callback, object state)
		{
			// Unique-ID delete, built inline like the sequence-number form. The string is handed
			// straight to Build without a check in this method.
			return this.StartAsync(false, this, Imap.MethodId.SetMessageFlags, callback, state, new object[]
			{
				ImapMessageSet.Build(uniqueId),
				ImapFlagAction.Add,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Sets the <c>Deleted</c> flag of a message to mark it for deletion asynchronously.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to delete. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task DeleteMessageAsync(string uniqueId, object state = null)
		{
			// Task form of the unique-ID delete with the same inline Build and the same
			// Add/Deleted pair.
			return this.StartTask<object>(this, Imap.MethodId.SetMessageFlags, state, new object[]
			{
				ImapMessageSet.Build(uniqueId),
				ImapFlagAction.Add,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Completes an asynchronous operation started by any of the <c>BeginDeleteMessage()</c> method.
		/// </summary>
		/// <param name="asyncResult"> An <see cref="System.IAsyncResult"></see> instance returned by any of the <c>BeginDeleteMessage()</c> methods. </param>
		internal void EndDeleteMessage(IAsyncResult asyncResult)
		{
			// Accepts SetMessageFlags, the id every delete overload uses. EndUndeleteMessage
			// accepts the same id, so the end call cannot tell a delete from an undelete; the Add
			// or Remove chosen at start decides the effect.
			this.EndAsync(asyncResult, this, "DeleteMessage", new Enum[]
			{
				Imap.MethodId.SetMessageFlags
			});
		}

		/// <summary>
		///  Removes the <c>Deleted</c> flag from messages in the specified message set to undelete them.
		/// </summary>
		/// <param name="messageSet"> The set of messages to restore. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginUndeleteMessage(ImapMessageSet messageSet, AsyncCallback callback, object state)
		{
			// Undelete mirrors delete with ImapFlagAction.Remove. Only the Deleted flag is
			// cleared, so other flags on the messages are left as they are.
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			// Same layout as BeginDeleteMessage: set, action, flag, null. The only difference is
			// Remove in the second slot.
			return this.StartAsync(false, this, Imap.MethodId.SetMessageFlags, callback, state, new object[]
			{
				messageSet,
				ImapFlagAction.Remove,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Removes the <c>Deleted</c> flag from messages in the specified message set to undelete them asynchronously.
		/// </summary>
		/// <param name="messageSet"> The set of messages to restore. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task UndeleteMessageAsync(ImapMessageSet messageSet, object state = null)
		{
			// Task twin of the message-set undelete, with the same single null guard.
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			// Four elements under SetMessageFlags with Remove. Clearing Deleted on a message that
			// never had it is still sent as a request.
			return this.StartTask<object>(this, Imap.MethodId.SetMessageFlags, state, new object[]
			{
				messageSet,
				ImapFlagAction.Remove,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Removes the <c>Deleted</c> flag from a message to undelete it.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to restore. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginUndeleteMessage(int sequenceNumber, AsyncCallback callback, object state)
		{
			// Inline Build for a sequence number, with no guard in this method, matching the
			// delete counterpart.
			return this.StartAsync(false, this, Imap.MethodId.SetMessageFlags, callback, state, new object[]
			{
				ImapMessageSet.Build(sequenceNumber),
				ImapFlagAction.Remove,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Removes the <c>Deleted</c> flag from a message to undelete it asynchronously.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to restore. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task UndeleteMessageAsync(int sequenceNumber, object state = null)
		{
			// Task form of the sequence-number undelete. The array differs from
			// DeleteMessageAsync(int) only in Remove versus Add.
			return this.StartTask<object>(this, Imap.MethodId.SetMessageFlags, state, new object[]
			{
				ImapMessageSet.Build(sequenceNumber),
				ImapFlagAction.Remove,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Removes the <c>Deleted</c> flag from a message to undelete it.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to restore. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginUndeleteMessage(string uniqueId, AsyncCallback callback, object state)
		{
			// Unique-ID undelete, built inline. The string is not checked here before Build.
			return this.StartAsync(false, this, Imap.MethodId.SetMessageFlags, callback, state, new object[]
			{
				ImapMessageSet.Build(uniqueId),
				ImapFlagAction.Remove,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Removes the <c>Deleted</c> flag from a message to undelete it asynchronously.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to restore. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task UndeleteMessageAsync(string uniqueId, object state = null)
		{
			// Task form of the unique-ID undelete with the same inline set and the Remove action.
			return this.StartTask<object>(this, Imap.MethodId.SetMessageFlags, state, new object[]
			{
				ImapMessageSet.Build(uniqueId),
				ImapFlagAction.Remove,
				ImapMessageFlags.Deleted,
				null
			});
		}

		/// <summary>
		///  Completes an asynchronous operation started by any of the <c>BeginUndeleteMessage()</c> methods.
		/// </summary>
		/// <param name="asyncResult"> An <see cref="System.IAsyncResult"></see> instance returned by any of the <c>BeginUndeleteMessage()</c> method. </param>
		internal void EndUndeleteMessage(IAsyncResult asyncResult)
		{
			// Accepts the same SetMessageFlags id as EndDeleteMessage, so the result of either
			// Begin pair is accepted here. Which flag change happened depends only on how the
			// operation was started.
			this.EndAsync(asyncResult, this, "UndeleteMessage", new Enum[]
			{
				Imap.MethodId.SetMessageFlags
			});
		}

		/// <summary>
		///  Read a portion of the message with the specified sequence number asynchronously and store it to the specified stream. The contents of the first message is returned when the index is omitted.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="output"> The stream for the output. </param>
		/// <param name="remoteOffset"> Offset of the message portion to download from remote location. By default, the whole message is downloaded (remoteOffset = 0). </param>
		/// <param name="length"> Maximum length of the message portion to download. By default, the whole message is downloaded (length =
		///  -1). </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMessage(int sequenceNumber, Stream output, long remoteOffset, int length, AsyncCallback callback, object state)
		{
			// Partial download to a stream by sequence number. output must be non-null and
			// writable, and remoteOffset must be 0 or more. length has no range check here, so any
			// int, including -1, passes through unchanged.
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			// CanWrite is tested up front, so a read-only stream fails with IOException before any
			// request is made. Readability and seekability of output are not required.
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			// Negative offsets are refused here. That keeps -1L, which the whole-message overloads
			// put in the same slot, out of reach of this partial overload.
			if (remoteOffset < 0L)
			{
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			// Example: sequence number 3, offset 100, length 500 gives {3, output, 100L, 500}
			// under GetMessage. The offset goes in as a long and the length as an int, matching
			// the parameter types.
			return this.StartAsync(false, this, Imap.MethodId.GetMessage, callback, state, new object[]
			{
				sequenceNumber,
				output,
				remoteOffset,
				length
			});
		}

		/// <summary>
		///  Read a portion of the message with the specified sequence number asynchronously and store it to the specified stream. The contents of the first message is returned when the index is omitted.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="output"> The stream for the output. </param>
		/// <param name="remoteOffset"> Offset of the message portion to download from remote location. By default, the whole message is downloaded (remoteOffset = 0). </param>
		/// <param name="length"> Maximum length of the message portion to download. By default, the whole message is downloaded (length =
		///  -1). </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<long> GetMessageAsync(int sequenceNumber, Stream output, long remoteOffset, int length, object state = null)
		{
			// Task twin of the partial stream download by sequence number, with the same three
			// guards in the same order.
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			if (remoteOffset < 0L)
			{
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			// Task<long> matches EndGetMessage's long result. For the same arguments, both styles
			// put the same four elements in the array.
			return this.StartTask<long>(this, Imap.MethodId.GetMessage, state, new object[]
			{
				sequenceNumber,
				output,
				remoteOffset,
				length
			});
		}

		/// <summary>
		///  Read a portion of the message with the specified unique identifier asynchronously and store it to the specified stream. The contents of the first message is returned when the index is omitted.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to retrieve. </param>
		/// <param name="output"> The stream for the output. </param>
		/// <param name="remoteOffset"> Offset of the message portion to download from remote location. By default, the whole message is downloaded (remoteOffset = 0). </param>
		/// <param name="length"> Maximum length of the message portion to download. By default, the whole message is downloaded (length =
		///  -1). </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMessage(string uniqueId, Stream output, long remoteOffset, int length, AsyncCallback callback, object state)
		{
			// Same guards as the sequence-number form. uniqueId itself is not checked here, unlike
			// the file overloads, which call ImapMessageSet.Validate.
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			if (remoteOffset < 0L)
			{
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			// GetMessage2 marks the first element as a unique-ID string. The GetMessage array has
			// an int in the same position.
			return this.StartAsync(false, this, Imap.MethodId.GetMessage2, callback, state, new object[]
			{
				uniqueId,
				output,
				remoteOffset,
				length
			});
		}

		/// <summary>
		///  Read a portion of the message with the specified unique identifier asynchronously and store it to the specified stream. The contents of the first message is returned when the index is omitted.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to retrieve. </param>
		/// <param name="output"> The stream for the output. </param>
		/// <param name="remoteOffset"> Offset of the message portion to download from remote location. By default, the whole message is downloaded (remoteOffset = 0). </param>
		/// <param name="length"> Maximum length of the message portion to download. By default, the whole message is downloaded (length =
		///  -1). </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<long> GetMessageAsync(string uniqueId, Stream output, long remoteOffset, int length, object state = null)
		{
			// Task twin of the unique-ID partial stream download. There is no Validate call,
			// matching its Begin form.
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			if (remoteOffset < 0L)
			{
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			// Four elements under GetMessage2, matching the Begin form, with offset and length
			// carried as given.
			return this.StartTask<long>(this, Imap.MethodId.GetMessage2, state, new object[]
			{
				uniqueId,
				output,
				remoteOffset,
				length
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified message number and stores it to the specified stream. This method retrieves the contents of the first message when no index is specified.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="output"> The stream for the output. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMessage(int sequenceNumber, Stream output, AsyncCallback callback, object state)
		{
			// Whole-message download to a stream. There is no offset to validate, so only output
			// is checked.
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			// Fills offset and length with -1L and -1 under the same GetMessage id as the partial
			// overload. -1L cannot come from the partial overloads because they reject negative
			// offsets, so it marks a whole-message request in this shared layout.
			return this.StartAsync(false, this, Imap.MethodId.GetMessage, callback, state, new object[]
			{
				sequenceNumber,
				output,
				-1L,
				-1
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified message number and stores it to the specified stream asynchronously. This method retrieves the contents of the first message when no index is specified.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="output"> The stream for the output. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<long> GetMessageAsync(int sequenceNumber, Stream output, object state = null)
		{
			// Task twin of the whole-message stream download, with the same two guards on output.
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			// Same {sequenceNumber, output, -1L, -1} array as the Begin form. The typed literals
			// matter: -1L boxes as long and -1 as int, as in the partial overload.
			return this.StartTask<long>(this, Imap.MethodId.GetMessage, state, new object[]
			{
				sequenceNumber,
				output,
				-1L,
				-1
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified unique identifier (<c>UID</c>) and stores it to the specified stream. This method retrieves the contents of the first message when no index is specified.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to retrieve. </param>
		/// <param name="output"> The stream for the output. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMessage(string uniqueId, Stream output, AsyncCallback callback, object state)
		{
			// Unique-ID whole-message download to a stream. Only output is checked.
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			// GetMessage2 with -1L and -1 in the offset and length slots, the same markers used
			// for the sequence-number form.
			return this.StartAsync(false, this, Imap.MethodId.GetMessage2, callback, state, new object[]
			{
				uniqueId,
				output,
				-1L,
				-1
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified unique identifier (<c>UID</c>) and stores it to the specified stream asynchronously. This method retrieves the contents of the first message when no index is specified.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to retrieve. </param>
		/// <param name="output"> The stream for the output. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<long> GetMessageAsync(string uniqueId, Stream output, object state = null)
		{
			// Task twin of the unique-ID whole-message stream download, with the same output
			// checks.
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			if (!output.CanWrite)
			{
				throw new IOException("Stream is not writable.");
			}
			// Same four-element array under GetMessage2.
			return this.StartTask<long>(this, Imap.MethodId.GetMessage2, state, new object[]
			{
				uniqueId,
				output,
				-1L,
				-1
			});
		}

		/// <summary>
		///  Read a portion of the message with the specified sequence number asynchronously and save it to the specified file. The contents of the first message is returned when the index is omitted.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="fileName"> The name of the file to save the message to. </param>
		/// <param name="remoteOffset"> Offset of the message portion to download from remote location. By default, the whole message is downloaded (remoteOffset = 0). </param>
		/// <param name="length"> Maximum length of the message portion to download. By default, the whole message is downloaded (length =
		///  -1). </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMessage(int sequenceNumber, string fileName, long remoteOffset, int length, AsyncCallback callback, object state)
		{
			// Partial download to a file by sequence number. fileName must be non-empty, which is
			// stricter than the file store overloads, where only null is refused. Only
			// remoteOffset is range-checked, and length passes unchanged.
			if (fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}
			if (fileName.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "fileName");
			}
			if (remoteOffset < 0L)
			{
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			// Unlike the stream overloads, the file overloads check the identifier with
			// ImapMessageSet.Validate before starting, so a number it refuses fails before any
			// file work begins.
			ImapMessageSet.Validate(sequenceNumber);
			// GetMessage3 marks the second element as a file name. The layout is otherwise the
			// same as GetMessage: identifier, target, long offset, int length.
			return this.StartAsync(false, this, Imap.MethodId.GetMessage3, callback, state, new object[]
			{
				sequenceNumber,
				fileName,
				remoteOffset,
				length
			});
		}

		/// <summary>
		///  Read a portion of the message with the specified sequence number asynchronously and save it to the specified file. The contents of the first message is returned when the index is omitted.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="fileName"> The name of the file to save the message to. </param>
		/// <param name="remoteOffset"> Offset of the message portion to download from remote location. By default, the whole message is downloaded (remoteOffset = 0). </param>
		/// <param name="length"> Maximum length of the message portion to download. By default, the whole message is downloaded (length =
		///  -1). </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<long> GetMessageAsync(int sequenceNumber, string fileName, long remoteOffset, int length, object state = null)
		{
			// Task twin of the partial file download by sequence number, with the guards in the
			// same order: fileName null, fileName empty, offset, then Validate.
			if (fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}
			if (fileName.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "fileName");
			}
			if (remoteOffset < 0L)
			{
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			// Validate runs after the path and offset checks, so when several arguments are bad,
			// the caller sees the fileName or offset error first.
			ImapMessageSet.Validate(sequenceNumber);
			// Four elements under GetMessage3, matching the Begin form.
			return this.StartTask<long>(this, Imap.MethodId.GetMessage3, state, new object[]
			{
				sequenceNumber,
				fileName,
				remoteOffset,
				length
			});
		}

		/// <summary>
		///  Read a portion of the message with the specified unique identifier asynchronously and save it to the specified file. The contents of the first message is returned when the index is omitted.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to retrieve. </param>
		/// <param name="fileName"> The name of the file to save the message to. </param>
		/// <param name="remoteOffset"> Offset of the message portion to download from remote location. By default, the whole message is downloaded (remoteOffset = 0). </param>
		/// <param name="length"> Maximum length of the message portion to download. By default, the whole message is downloaded (length =
		///  -1). </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMessage(string uniqueId, string fileName, long remoteOffset, int length, AsyncCallback callback, object state)
		{
			// Partial download to a file by unique ID. The guards are those of the sequence-number
			// form, applied to a string identifier.
			if (fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}
			if (fileName.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "fileName");
			}
			if (remoteOffset < 0L)
			{
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			// The string overload of Validate is used here, so the unique ID is checked before the
			// operation starts, as the number is in GetMessage3.
			ImapMessageSet.Validate(uniqueId);
			// GetMessage4 pairs a unique-ID string with a file name in the four-element layout.
			return this.StartAsync(false, this, Imap.MethodId.GetMessage4, callback, state, new object[]
			{
				uniqueId,
				fileName,
				remoteOffset,
				length
			});
		}

		/// <summary>
		///  Read a portion of the message with the specified unique identifier asynchronously and save it to the specified file. The contents of the first message is returned when the index is omitted.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to retrieve. </param>
		/// <param name="fileName"> The name of the file to save the message to. </param>
		/// <param name="remoteOffset"> Offset of the message portion to download from remote location. By default, the whole message is downloaded (remoteOffset = 0). </param>
		/// <param name="length"> Maximum length of the message portion to download. By default, the whole message is downloaded (length =
		///  -1). </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<long> GetMessageAsync(string uniqueId, string fileName, long remoteOffset, int length, object state = null)
		{
			// Task twin of the partial unique-ID file download, with the same guards and order.
			if (fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}
			if (fileName.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "fileName");
			}
			if (remoteOffset < 0L)
			{
				throw Messages.CreateArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			ImapMessageSet.Validate(uniqueId);
			// Same {uniqueId, fileName, remoteOffset, length} array under GetMessage4.
			return this.StartTask<long>(this, Imap.MethodId.GetMessage4, state, new object[]
			{
				uniqueId,
				fileName,
				remoteOffset,
				length
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified message number and saves it to the specified file. This method retrieves the contents of the first message when no index is specified.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="fileName"> The name of the file to save the message to. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMessage(int sequenceNumber, string fileName, AsyncCallback callback, object state)
		{
			// Whole-message download to a file by sequence number. There is no offset, so only
			// fileName and the number are checked.
			if (fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}
			if (fileName.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "fileName");
			}
			ImapMessageSet.Validate(sequenceNumber);
			// Only two elements, unlike the whole-message stream overloads, which pad with -1L and
			// -1. The separate GetMessage5 id lets the shorter layout be told apart from
			// GetMessage3.
			return this.StartAsync(false, this, Imap.MethodId.GetMessage5, callback, state, new object[]
			{
				sequenceNumber,
				fileName
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified message number and saves it to the specified file asynchronously. This method retrieves the contents of the first message when no index is specified.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="fileName"> The name of the file to save the message to. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<long> GetMessageAsync(int sequenceNumber, string fileName, object state = null)
		{
			// Task twin of the whole-message file download by sequence number.
			if (fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}
			if (fileName.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "fileName");
			}
			ImapMessageSet.Validate(sequenceNumber);
			// Two-element array under GetMessage5, matching the Begin form.
			return this.StartTask<long>(this, Imap.MethodId.GetMessage5, state, new object[]
			{
				sequenceNumber,
				fileName
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified unique identifier (<c>UID</c>) and saves it to the specified file. This method retrieves the contents of the first message when no index is specified.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to retrieve. </param>
		/// <param name="fileName"> The name of the file to save the message to. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMessage(string uniqueId, string fileName, AsyncCallback callback, object state)
		{
			// Whole-message download to a file by unique ID, with fileName checked and the
			// identifier passed through Validate.
			if (fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}
			if (fileName.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "fileName");
			}
			ImapMessageSet.Validate(uniqueId);
			// GetMessage6 is the two-element unique-ID file layout, the counterpart of
			// GetMessage5.
			return this.StartAsync(false, this, Imap.MethodId.GetMessage6, callback, state, new object[]
			{
				uniqueId,
				fileName
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified unique identifier (<c>UID</c>) and saves it to the specified file asynchronously. This method retrieves the contents of the first message when no index is specified.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to retrieve. </param>
		/// <param name="fileName"> The name of the file to save the message to. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<long> GetMessageAsync(string uniqueId, string fileName, object state = null)
		{
			// Task twin of the unique-ID whole-message file download, with the same guards.
			if (fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}
			if (fileName.Length == 0)
			{
				throw new ArgumentException("Path cannot be empty.", "fileName");
			}
			ImapMessageSet.Validate(uniqueId);
			// Same two elements under GetMessage6.
			return this.StartTask<long>(this, Imap.MethodId.GetMessage6, state, new object[]
			{
				uniqueId,
				fileName
			});
		}

		/// <summary>
		///  Completes an asynchronous operation started by any of the <c>BeginGetMessage()</c> method.
		/// </summary>
		/// <param name="asyncResult"> An <see cref="System.IAsyncResult"></see> instance returned by any of the <c>BeginGetMessage()</c> methods. </param>
		/// <returns> The number of bytes written to the output. </returns>
		internal long EndGetMessage(IAsyncResult asyncResult)
		{
			// Lists all six download ids, so any BeginGetMessage overload can be ended here. The
			// cast to long is an unboxing, so the stored result must be a boxed long: a boxed int
			// would throw InvalidCastException, and null would throw NullReferenceException.
			return (long)this.EndAsync(asyncResult, this, "GetMessage", new Enum[]
			{
				Imap.MethodId.GetMessage,
				Imap.MethodId.GetMessage2,
				Imap.MethodId.GetMessage3,
				Imap.MethodId.GetMessage4,
				Imap.MethodId.GetMessage5,
				Imap.MethodId.GetMessage6
			});
		}

		/// <summary>
		///  Retrieves the specified message fields of the messages in the specified message set and passes them to the specified callback delegate.
		/// </summary>
		/// <param name="messageSet"> The set of messages to retrieve. </param>
		/// <param name="fields"> The fields to retrieve. <c>ImapListFields.Body</c> is not supported in these method. </param>
		/// <param name="messageReceiver"> The delegate to convert results to any class type. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMessages(ImapMessageSet messageSet, ImapListFields fields, Action<ImapMessage> messageReceiver, AsyncCallback callback, object state)
		{
			// Lists message data through a receiver delegate instead of returning a collection.
			// messageSet and messageReceiver are required, and the fields value is screened for
			// Body.
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			if (messageReceiver == null)
			{
				throw new ArgumentNullException("messageReceiver");
			}
			// A bitmask test, so any fields value that includes Body is refused, whatever else it
			// combines with. For example, Body alone or Body together with other flags throws,
			// while a value without the Body bit passes.
			if ((fields & ImapListFields.Body) == ImapListFields.Body)
			{
				throw new ArgumentException("Retrieving message body parts is not supported in this method.", "fields");
			}
			// Three elements in order set, fields, receiver. The receiver is carried inside the
			// array, so the caller's delegate is what the operation receives.
			return this.StartAsync(false, this, Imap.MethodId.GetMessages, callback, state, new object[]
			{
				messageSet,
				fields,
				messageReceiver
			});
		}

		/// <summary>
		///  Retrieves the specified message fields of the messages in the specified message set and passes them to the specified callback delegate asynchronously.
		/// </summary>
		/// <param name="messageSet"> The set of messages to retrieve. </param>
		/// <param name="fields"> The fields to retrieve. <c>ImapListFields.Body</c> is not supported in this method. </param>
		/// <param name="messageReceiver"> The delegate to convert results to any class type. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task GetMessagesAsync(ImapMessageSet messageSet, ImapListFields fields, Action<ImapMessage> messageReceiver, object state = null)
		{
			// Task twin of BeginGetMessages with the same three guards. As in the other starters,
			// they throw before any task exists.
			if (messageSet == null)
			{
				throw new ArgumentNullException("messageSet");
			}
			if (messageReceiver == null)
			{
				throw new ArgumentNullException("messageReceiver");
			}
			// Same Body screen as the Begin form. Keep the two in step, or a Body request could
			// pass through one style and not the other.
			if ((fields & ImapListFields.Body) == ImapListFields.Body)
			{
				throw new ArgumentException("Retrieving message body parts is not supported in this method.", "fields");
			}
			// StartTask<object> with a plain Task return, as for SendCommand, because results
			// arrive through messageReceiver rather than as a task value.
			return this.StartTask<object>(this, Imap.MethodId.GetMessages, state, new object[]
			{
				messageSet,
				fields,
				messageReceiver
			});
		}

		/// <summary>
		///  Completes an asynchronous operation started by <see cref="M:Rebex.Net.Imap.BeginGetMessages(Rebex.Net.ImapMessageSet,Rebex.Net.ImapListFields,System.Action{Rebex.Net.ImapMessage},System.AsyncCallback,System.Object)"></see>.
		/// </summary>
		/// <param name="asyncResult"> An <see cref="System.IAsyncResult"></see> instance returned by an earlier call to the <see cref="M:Rebex.Net.Imap.BeginGetMessages(Rebex.Net.ImapMessageSet,Rebex.Net.ImapListFields,System.Action{Rebex.Net.ImapMessage},System.AsyncCallback,System.Object)"></see> method. </param>
		internal void EndGetMessages(IAsyncResult asyncResult)
		{
			// The result of EndAsync is discarded because GetMessages produces nothing beyond what
			// was already passed to the receiver.
			this.EndAsync(asyncResult, this, "GetMessages", new Enum[]
			{
				Imap.MethodId.GetMessages
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified message number and stores it into a <see cref="Rebex.Mime.MimeMessage"></see> class asynchronously. This method is suitable for accessing the whole contents of the message.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMimeMessage(int sequenceNumber, AsyncCallback callback, object state)
		{
			// No checks are made here. The sequence number goes into a one-element array as given,
			// so any validation of it is left to the operation itself.
			return this.StartAsync(false, this, Imap.MethodId.GetMimeMessage, callback, state, new object[]
			{
				sequenceNumber
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified message number and stores it into a <see cref="Rebex.Mime.MimeMessage"></see> class asynchronously. This method is suitable for accessing the whole contents of the message.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<MimeMessage> GetMimeMessageAsync(int sequenceNumber, object state = null)
		{
			// Task twin under the same GetMimeMessage id, typed MimeMessage to match
			// EndGetMimeMessage's cast.
			return this.StartTask<MimeMessage>(this, Imap.MethodId.GetMimeMessage, state, new object[]
			{
				sequenceNumber
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified unique identifier (<c>UID</c>) and stores it into a <see cref="Rebex.Mime.MimeMessage"></see> class asynchronously. This method is suitable for accessing the whole contents of the message.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to retrieve. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMimeMessage(string uniqueId, AsyncCallback callback, object state)
		{
			// The unique ID is passed as given in a one-element array under GetMimeMessage2. There
			// is no null check or Validate call here, unlike the file download overloads.
			return this.StartAsync(false, this, Imap.MethodId.GetMimeMessage2, callback, state, new object[]
			{
				uniqueId
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified unique identifier (<c>UID</c>) and stores it into a <see cref="Rebex.Mime.MimeMessage"></see> class asynchronously. This method is suitable for accessing the whole contents of the message.
		/// </summary>
		/// <param name="uniqueId"> The unique identifier of the message to retrieve. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<MimeMessage> GetMimeMessageAsync(string uniqueId, object state = null)
		{
			// Task twin under GetMimeMessage2, so the awaited and Begin/End forms fetch by unique
			// ID through the same id.
			return this.StartTask<MimeMessage>(this, Imap.MethodId.GetMimeMessage2, state, new object[]
			{
				uniqueId
			});
		}

		/// <summary>
		///  Completes an asynchronous operation started by any of the <c>BeginGetMimeMessage()</c> methods.
		/// </summary>
		/// <param name="asyncResult"> An <see cref="System.IAsyncResult"></see> instance returned by any of the <c>BeginGetMimeMessage()</c> methods. </param>
		/// <returns> The retrieved message. </returns>
		internal MimeMessage EndGetMimeMessage(IAsyncResult asyncResult)
		{
			// Accepts both GetMimeMessage ids, so either the sequence-number or the unique-ID
			// start can be ended here. It casts to MimeMessage, not MailMessage.
			return (MimeMessage)this.EndAsync(asyncResult, this, "GetMimeMessage", new Enum[]
			{
				Imap.MethodId.GetMimeMessage,
				Imap.MethodId.GetMimeMessage2
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with the specified message number and stores it into a <see cref="Rebex.Mail.MailMessage"></see> class. This method is suitable for accessing the whole contents of the message.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="callback"> An optional callback delegate. This delegate is executed when the operation is completed. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback delegate. </param>
		/// <returns> An <see cref="System.IAsyncResult"></see> instance that can be used to retrieve the result of the operation. </returns>
		internal IAsyncResult BeginGetMailMessage(int sequenceNumber, AsyncCallback callback, object state)
		{
			// Like BeginGetMimeMessage, but under GetMailMessage, so the result type is
			// MailMessage. The number goes in unchecked in a one-element array.
			return this.StartAsync(false, this, Imap.MethodId.GetMailMessage, callback, state, new object[]
			{
				sequenceNumber
			});
		}

		/// <summary>
		///  Retrieves the contents of the message with an specified message number into a <see cref="Rebex.Mail.MailMessage"></see> class asynchronously. This method is suitable for accessing the whole contents of the message.
		/// </summary>
		/// <param name="sequenceNumber"> The sequence number of the message to retrieve. </param>
		/// <param name="state"> An optional object containing state information. This parameter is passed to the callback
		///  delegate. </param>
		/// <returns> An event argument that contains the result of the operation. </returns>
		public Task<MailMessage> GetMailMessageAsync(int sequenceNumber, object state = null)
		{
			// Task twin under GetMailMessage, typed MailMessage.
			return this.StartTask<MailMessage>(this, Imap.MethodId.GetMailMessage, state, new object[]
			{
				sequenceNumber
			});
		}
	}
}
